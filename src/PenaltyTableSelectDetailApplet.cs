/*
 * Drives a modal popup where the user picks penalty table detail nodes from a list and saves them
 * as children of a penalty table. SetDefaultValues places one PenaltyTableDetail template
 * component in CompList. One of the two InitView overloads then fills its keys, records in page
 * state whether the list comes from the table's saved children (HasChildren true) or from a node
 * source passed in (false), and opens the select page. When that page loads, InitialLoad uses the
 * state to build a one-column DataTable of candidate names, drops names already stored, and binds
 * it to the grid; DefaultSelectRule then reads the selected rows, and SavePenaltyTableDetailNodes
 * clones the template once per selection, saves the collection and closes the popup. Each step
 * adds to a Result, and later steps run only while it is still a success.
 */
using System;
using System.Data;
using System.Collections;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web;

namespace Welririx.Billing
{	
    /// <summary>
    /// Applet Class for the maintenance of Penalty Table Detail.
    /// </summary>
    public class PenaltyTableSelectDetailApplet : Welririx.UI.Web.ChildVisualApplet
    {
        #region Constructors/Destructors
        
        public PenaltyTableSelectDetailApplet()
        {
        }
        #endregion

        #region Private Constants
        
        /// <summary>
        /// ObjBilling component constants.
        /// </summary>
        private const string _PenaltyTableDETAIL = "PenaltyTableDetail";
        /// <summary>
        /// Moniker passed to NewComponent for every single detail component: the template kept in
        /// CompList and each clone built when saving.
        /// </summary>
        private const string _PenaltyTableDETAILMoniker = "Welririx.Billing.PenaltyTableDetail";
        /// <summary>
        /// Moniker for the detail collection. A new collection is created for each load and each
        /// save, so nothing loaded to build the list is carried into the save.
        /// </summary>
        private const string _PenaltyTableDETAILSMoniker = "Welririx.Billing.PenaltyTableDetailCollection";
        
        /// <summary>
        /// Session variables.
        /// </summary>
        private const string _SVNodeSource = "NodeSource";
        /// <summary>
        /// State key holding a bool written by both InitView overloads.
        /// LoadChildGridForAccountAddressOrServices and DefaultSelectRule unbox it with a direct
        /// cast, so they rely on an InitView call having stored it after the last
        /// CleanUpStateSettings.
        /// </summary>
        private const string _SVHasChildren = "HasChildren";
        
        /// <summary>
        /// URL constants.
        /// </summary>
        private const string _PenaltyTableDETAIL_CREATEPage = "PenaltyTableCreateDetail.aspx";
        /// <summary>
        /// Both InitView overloads open this page as the modal popup, while PageUrl returns the
        /// create-detail page.
        /// </summary>
        private const string _PenaltyTableDETAIL_ACCOUNTSERVICEPage = "PenaltyTableSelectDetail.aspx";
        
        /// <summary>
        /// Element constants.
        /// </summary>
        private const string _ACCOUNTADDRESSElement = "PenaltyInfo";
        private const string _UOMLENGTHElement = "length";
        /// <summary>
        /// ID of the popup grid. BindChildGrid uses it to find the control, and DefaultSelectRule
        /// uses it to read the posted grid state.
        /// </summary>
        private const string _NODEDETAILSGrid = "gdNodeInfo";

        /// <summary>
        /// Struct.
        /// </summary>
        public struct ACCOUNTADDRESS_SERVICE_TYPE
        {
            /// <summary>
            /// These three fields are set either from InitView parameters 3 to 5 or from the first
            /// qualifying row found by ValidatesNodeSource. QualifiedColumn is expected as
            /// table.column, because the loader splits it on '.' and reads both parts.
            /// </summary>
            public string ProductFamily;
            public string QualifiedColumn;
            public string DisplayName;
        }

        #endregion

        #region Public Constants

        /// <summary>
        /// Result codes for the current context (static).
        /// </summary>
        public struct ResultCodesApplet
        {
            /// <summary>
            /// Codes attached to error Results: NULLComponent when a component is missing from
            /// CompList or can't be created, FAILEDLoad when loading data or the node source fails,
            /// and FAILEDOperation for the remaining failures.
            /// </summary>
            public const long NULLComponent = 0x0000000000000000;
            public const long FAILEDLoad = 0x0000000000000001;
            public const long FAILEDOperation = 0x0000000000000002;
        }

        #endregion

        #region Overridden Components/Properties
        
        /// <summary>
        /// Returns the URL of the maintenance matrix screen.
        /// </summary>
        protected override string PageUrl
        {
            // Built from the base page path plus the create-detail page name.
            get { return base.PagePath + "/" + _PenaltyTableDETAIL_CREATEPage; }
        }

        /// <summary>
        /// Overrides on the SetDefaultValues().
        /// Creates PenaltyTableDetail ObjBilling component.
        /// </summary>
        protected override Result SetDefaultValues()
        {
            // Base defaults run first, and the detail component is created only if they succeed. A
            // null component is skipped without an error here; the methods that later look it up
            // in CompList report NULLComponent instead.
            Result result = Result.Success;
            result += base.SetDefaultValues();
            if (result.IsSuccess)
            {
                IPenaltyTableDetail s_objPenaltyTableDetail = 
                    (IPenaltyTableDetail)base.NewComponent(_PenaltyTableDETAILMoniker, this.CurrentUser);
                if( s_objPenaltyTableDetail != null)
                {
                    // Registered under the PenaltyTableDetail ID, which the other methods use to
                    // fetch this same template instance.
                    base.CompList.Add(s_objPenaltyTableDetail, _PenaltyTableDETAIL);
                }
            }
            return result;
        }

		/// <summary>
		/// Overrides on the CleanUpStateSettings().
		/// cleans up ObjBilling session variables.
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			// Base cleanup runs before this class's own keys are cleared.
			base.CleanUpStateSettings();

            // After both keys are cleared, a load or select needs a new InitView call to store
            // HasChildren again.
            this.ClearStateValue(_SVNodeSource);
            this.ClearStateValue(_SVHasChildren);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Sets/Initializes the required screen variables (if any) and brings up the screen.
        /// This overloaded method was created to pass the appropriate parameters
        /// when loading for the top PenaltyTableDetail level.
        /// </summary>
        /// <param name="p_iPenaltyTableKey">Penalty Table key</param>
        /// <param name="p_iBranchKey">Branch key</param>
        public Result InitView(int p_iPenaltyTableKey, int p_iBranchKey)
        {
            Result result = Result.Success;
            
            // The component comes from CompList, so SetDefaultValues must have run before this
            // overload is called.
            IPenaltyTableDetail s_objPenaltyTableDetail 
                = (IPenaltyTableDetail)CompList.GetByID(_PenaltyTableDETAIL);
            if (s_objPenaltyTableDetail != null)
            {
                // Table key and branch on the template are later read by GetNodeSource to load
                // existing children and by the save to store the new nodes.
                s_objPenaltyTableDetail.PenaltyTable.PenaltyTableKey = p_iPenaltyTableKey;
                s_objPenaltyTableDetail.Branch = p_iBranchKey;
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                    "Unable to retrieve PenaltyTableDetail component from complist in InitView()."); 
            }
                
            if (result.IsSuccess)                
            {
                // True makes the load list the table's saved children and makes the save skip the
                // default node. No NodeSource is stored here because it is recovered from the
                // saved children.
                this.SaveStateValue(_SVHasChildren, true);

                // The popup is opened with 400 and 536 as size arguments and a localized title.
                // Its grid is filled later by InitialLoad when the popup page loads.
                result += base.OpenModalWindow( 
                    base.PagePath + "/" + _PenaltyTableDETAIL_ACCOUNTSERVICEPage,
                    400, 536,
                    ServerApplication.Strings.LoadLocalString("SelectPenaltyTableDetail",this) );
            }
            
            return result;
        }

        /// <summary>
        /// Sets/Initializes the required screen variables (if any) and brings up the screen.
        /// This overloaded method was created to pass the appropriate parameters
        /// when loading for a child PenaltyTableDetail level.
        /// </summary>
        /// <param name="p_parameters">Parameters</param>
        public Result InitView(params object[] p_parameters)
        {
            Result result = Result.Success;

            // Parameters are positional: 0 table key, 1 branch, 2 node source, 3 product family, 4
            // qualified column such as Task.Column, 5 display name, and 6 the name of a
            // PenaltyModelType member.
            ACCOUNTADDRESS_SERVICE_TYPE s_oNodeSource = new ACCOUNTADDRESS_SERVICE_TYPE();

            s_oNodeSource.ProductFamily = Converter.CastToString(p_parameters[3]);
            s_oNodeSource.QualifiedColumn = Converter.CastToString(p_parameters[4]);
            s_oNodeSource.DisplayName = Converter.CastToString(p_parameters[5]);

            IPenaltyTableDetail s_objPenaltyTableDetail
                = (IPenaltyTableDetail)CompList.GetByID(_PenaltyTableDETAIL);
            if (s_objPenaltyTableDetail != null)
            {
                s_objPenaltyTableDetail.PenaltyTable.PenaltyTableKey = Converter.CastToInt(p_parameters[0]);
                s_objPenaltyTableDetail.Branch = Converter.CastToInt(p_parameters[1]);
                s_objPenaltyTableDetail.NodeSource = Converter.CastToString(p_parameters[2]);
                // Enum.Parse needs parameter 6 to match a PenaltyModelType member name, and it
                // throws otherwise instead of returning an error Result.
                s_objPenaltyTableDetail.NodeType = (PenaltyModelType) Enum.Parse(typeof(PenaltyModelType), Converter.CastToString(p_parameters[6]));
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                    "Unable to retrieve PenaltyTableDetail component from complist in InitView().");
            }

            if (result.IsSuccess)
            {
                // The struct is boxed into state so that the one-argument GetNodeSource can read
                // it back when the popup loads. False makes the load use this struct instead of
                // the saved children, and it makes the save add the default node ahead of the
                // selections.
                this.SaveStateValue(_SVNodeSource, s_oNodeSource);
                this.SaveStateValue(_SVHasChildren, false);

                result += base.OpenModalWindow(
                    base.PagePath + "/" + _PenaltyTableDETAIL_ACCOUNTSERVICEPage,
                    400, 536,
                    ServerApplication.Strings.LoadLocalString("SelectPenaltyTableDetail", this));
            }
            
            return result;
        }
        
        #endregion

        #region Overridden Methods

        /// <summary>
        /// On InitialLoad, loads the grid in the popup list with  
        /// the list of available account address or services..
        /// </summary>
        protected override Result InitialLoad()
        {
            Result result = Result.Success;
            
            // When the base load fails, the grid is not filled and only the base error is
            // returned.
            result += base.InitialLoad();
            
            if (result.IsSuccess)
            {
                // Builds and binds the candidate list using the HasChildren flag that InitView
                // stored.
                result += LoadChildGridForAccountAddressOrServices();
            }
            
            return result;
        }

        /// <summary>
        /// Default rule for the Close event.
        /// Declaration made since there is no definition for this rule in the HTML.
        /// </summary>
        public override Result DefaultCloseRule()
        {
            Result result = Result.Success;
            // Closes without saving anything. The true and null arguments are passed through to
            // CloseView unchanged.
            result += this.CloseView(true, null);

            return result;
        }

        /// <summary>
        /// Default rule for the Select event.
        /// Declaration made since there is no definition for this rule in the HTML.
        /// </summary>
        public override Result DefaultSelectRule()
        {
            Result result = Result.Success;
            ArrayList al_selectedNodes = new ArrayList();
            
            // Reads the posted state of the grid whose ID contains gdNodeInfo. A null result means
            // the control wasn't found and is reported as FAILEDOperation.
            object o_alGrid = GetControlValueContaining(_NODEDETAILSGrid);
            
            if (o_alGrid != null)
            {
                GridState o_gridState = (GridState)o_alGrid;
                // One name is collected per selected row, so three selected rows give three names
                // in SelectedRows order.
                if (o_gridState.SelectedRows.Count > 0)
                {
                    foreach (GridState.GridRow s_GridRow in o_gridState.SelectedRows)
                    {
                        // Get only the first cell value found since the data bound in the popup
                        // has only one column.
                        foreach (GridState.GridCell s_GridCell in s_GridRow.Cells)
                        {
                            al_selectedNodes.Add(Converter.CastToString(s_GridCell.Value));
                            break;
                        }
                    }
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                    "Unable to find popup list control in DefaultSelectRule().");
            }
            
            if (result.IsSuccess)
            {
                // The flag stored by InitView decides whether an empty selection is rejected.
                bool s_hasChildren = (bool)this.GetStateValue(_SVHasChildren);
                // if there are child nodes
                if (s_hasChildren)
                {
                    // Make sure something is selected first
                    // otherwise display error message.
                    if (al_selectedNodes.Count > 0)
                    {
                        result += SavePenaltyTableDetailNodes(s_hasChildren, al_selectedNodes);
                    }
                    else
                    {
                        // Passing StringDefault as the control ID makes DisplayMessage show a
                        // message box rather than set a validation message on a control.
                        result += DisplayMessage(
                            "SELECTAccountAddressOrServiceChilds", NullDefault.StringDefault);
                    }
                }
                else
                {
                    // In the child case even an empty selection is saved. With zero names, the
                    // save adds only the default node.
                    result += SavePenaltyTableDetailNodes(s_hasChildren, al_selectedNodes);
                }
            }

            return result;
        }

        #endregion

        #region Private Methods
        
        /// <summary>
        /// Calls all the PenaltyTableDetail methods needed to populate the Detail Nodewindow. 
        /// This method will be called if there are child PenaltyTableDetail Nodes. 
        /// It will populate the Detail Nodewindow with a list containing the actual child 
        /// nodes available for association.
        /// </summary>
        private Result LoadChildGridForAccountAddressOrServices()
        {
            Result result = Result.Success;
            
            // This flag decides where the node source comes from and whether names that are
            // already stored are removed from the list.
            bool s_hasChildren = (bool)this.GetStateValue(_SVHasChildren);
            
            IPenaltyTableDetailCollection s_objPenaltyTableDetails 
                = (IPenaltyTableDetailCollection)NewComponent(_PenaltyTableDETAILSMoniker, CurrentUser);
            
            if (s_objPenaltyTableDetails != null)
            {
                // A single string column. Its name is reused in every filter expression and as the
                // grid column binding.
                DataTable s_dtAccountAddressOrServiceDetails = new DataTable();
                s_dtAccountAddressOrServiceDetails.Columns.Add("gcAcccountAddressOrService", typeof(string));
                
                ACCOUNTADDRESS_SERVICE_TYPE s_oNodeSource = new ACCOUNTADDRESS_SERVICE_TYPE();
                
                // Filled only in the has-children branch, with the names of nodes already stored
                // under the default node.
                ArrayList al_alreadyAddedNodes = new ArrayList();
                
                // If we have child nodes, we must 
                // get the node source from the parent node and validate it
                if (s_hasChildren)
                {
                    // Besides filling the struct, this loads the existing children into the same
                    // collection object that the list builders then call.
                    result += GetNodeSource(ref al_alreadyAddedNodes, ref s_oNodeSource, ref s_objPenaltyTableDetails);
                }
                // else get the node source from the state
                else
                {
                    result += GetNodeSource(ref s_oNodeSource);
                }
                
                if (result.IsSuccess)
                {
                    // Does a split on the Qualified column (taskname.columnname)
                    string[] a_qualifiedColumn = s_oNodeSource.QualifiedColumn.Split('.');
                    
                    // Compare the display name to figure out how
                    // to get the node detail list
                    if (s_oNodeSource.DisplayName.ToUpper().IndexOf("METER") > -1)
                    {
                        // For a column named Meter, the loader is asked for Meter and MeterUOM,
                        // and only the first of the two is kept in the list.
                        result += BuildNodeListForMeters(
                            s_oNodeSource.ProductFamily, 
                            a_qualifiedColumn[0], 
                            a_qualifiedColumn[1], 
                            // The Meters are distinguished by the Meter column,
                            // while their unit of measure is held in the UOM column.
                            a_qualifiedColumn[1] + "UOM",
                            ref s_objPenaltyTableDetails, ref s_dtAccountAddressOrServiceDetails);
                    }
                    else
                    {
                        result += BuildNodeList(
                            s_oNodeSource.ProductFamily, 
                            a_qualifiedColumn[0], 
                            a_qualifiedColumn[1],
                            ref s_objPenaltyTableDetails, ref s_dtAccountAddressOrServiceDetails);
                    }
                }
                
                if (result.IsSuccess)
                {
                    // When child nodes are available
                    if (s_hasChildren)
                    {
                        // Removing the stored names then binds the grid, so both branches bind
                        // exactly once per load.
                        result += RemoveAlreadyAddedNodes(
                            s_oNodeSource.DisplayName, 
                            al_alreadyAddedNodes, ref s_dtAccountAddressOrServiceDetails);
                    }
                    // When NO Child Nodes are available
                    else
                    {
                        result += this.BindChildGrid(s_oNodeSource.DisplayName, 
                            ref s_dtAccountAddressOrServiceDetails);
                    }
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, 
                    "Unable to create PenaltyTableDetailCollection component in LoadChildGridForAccountAddressOrServices().");
            }
            
            return result;
        }

        /// <summary>
        /// Remove already added nodes from the grid.
        /// </summary>
        private Result RemoveAlreadyAddedNodes(string p_columnName, ArrayList p_alreadyAddedNodes, 
            ref DataTable p_accountAddressOrServiceDetails)
        {
            Result result = Result.Success;

            // Filter out already existing PenaltyTableDetails nodes
            for (int i = 0; i < p_alreadyAddedNodes.Count; i++)
            {
                // Builds a filter such as gcAcccountAddressOrService = 'A''B' for the name A'B.
                // Every matching row, duplicates included, is removed.
                DataRow[] dr = p_accountAddressOrServiceDetails.Select(
                    p_accountAddressOrServiceDetails.Columns[0].ColumnName + " = '" +
                    EscapeFilterValue(Converter.CastToString(p_alreadyAddedNodes[i])) + "'");
                foreach (DataRow drRow in dr)
                {
                    p_accountAddressOrServiceDetails.Rows.Remove(drRow);
                }
            }
            // Accept changes after deleting rows from the popup.
            p_accountAddressOrServiceDetails.AcceptChanges();
            
            if (result.IsSuccess)
            {
                // Result is still Success at this point, so binding always follows the removal.
                result += BindChildGrid(p_columnName, ref p_accountAddressOrServiceDetails);
            }

            return result;
        }

        /// <summary>
        /// Binds the data to the grid.
        /// </summary>
        private Result BindChildGrid(string p_sColumnName, 
            ref DataTable p_dtAccountAddressOrServiceDetails)
        {
            Result result = Result.Success;
            
            // Get the Grid from the page.
            Object o_Grid = this.FindControl(_NODEDETAILSGrid);
            
            if (o_Grid != null)
            {
                // Each call adds one more grid column, bound to the table's only column, with the
                // display name passed as the second argument. Binding is therefore done once per
                // load.
                Grid s_Grid = (Grid)o_Grid;
                s_Grid.Columns.Add(new GridColumn(
                    p_dtAccountAddressOrServiceDetails.Columns[0].ColumnName, p_sColumnName));
                
                // When AddData fails, its own Result is kept and a FAILEDOperation error is added
                // to it.
                result += s_Grid.AddData(p_dtAccountAddressOrServiceDetails);
                if (!result.IsSuccess)
                {
                    result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, 
                        "Unable to add data to detailed list popup in LoadChildGridForAccountAddressOrServices().");
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                    "Unable to find grid in the detailed list popup in LoadChildGridForAccountAddressOrServices().");
            }

            return result;
        }
        
        /// <summary>
        /// Retrieves the Node source for the current node (in case it has children) or
        /// for the parent node (in case the current node has no children).
        /// </summary>
        private Result GetNodeSource(ref ACCOUNTADDRESS_SERVICE_TYPE p_oNodeSource)
        {
            Result result = Result.Success;
            
            // Reads the struct saved by the params InitView. Missing state gives FAILEDOperation
            // and leaves p_oNodeSource unchanged.
            object o_AccServiceParams = this.GetStateValue(_SVNodeSource);
            
            if (o_AccServiceParams != null)
            {
                p_oNodeSource = (ACCOUNTADDRESS_SERVICE_TYPE) o_AccServiceParams;
            }
            else
            {
                result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, 
                    "Unable to retrieve Session values in GetNodeSource().");
            }

            return result;
        }

        /// <summary>
        /// This methods gets the node source for the current node only when
        /// child nodes where added already to the tree.
        /// </summary>
        private Result GetNodeSource(ref ArrayList p_arrAlreadyAddedNodes, ref ACCOUNTADDRESS_SERVICE_TYPE p_oNodeSource, 
            ref IPenaltyTableDetailCollection p_objPenaltyTableDetails)
        {
            Result result = Result.Success;
            
            // Both locals start at their defaults so that the loop and the check below can tell
            // whether a value was found.
            string s_NodeSource = NullDefault.StringDefault;

            PenaltyModelType s_penaltyModelType = PenaltyModelType.NONE;

            IPenaltyTableDetail s_objPenaltyTableDetail
                = (IPenaltyTableDetail)CompList.GetByID(_PenaltyTableDETAIL);
            if (s_objPenaltyTableDetail != null)
            {
                // Loads the children stored under the default node for this table and branch into
                // the passed collection, which the caller then uses to build the list.
                result += p_objPenaltyTableDetails.LoadChildPenaltyTableDetails(
                    s_objPenaltyTableDetail.PenaltyTable.PenaltyTableKey, 
                    s_objPenaltyTableDetail.Branch, PenaltyTableDefaultNode.NodeName);
                if (result.IsSuccess)
                {
                    // Loop thru collection to get nanme, nodesource, and load already added nodes
                    foreach (IPenaltyTableDetail s_apPenaltyTableDetail in p_objPenaltyTableDetails)
                    {
                        // Every child name is recorded, duplicates included, for
                        // RemoveAlreadyAddedNodes to filter out.
                        p_arrAlreadyAddedNodes.Add(s_apPenaltyTableDetail.NodeName);
                        // NodeSource and NodeType are copied from a child only while both locals
                        // still hold their defaults. For children A and B that both carry source
                        // X, A supplies X and the type, and B only adds its name.
                        if (s_NodeSource == NullDefault.StringDefault && s_penaltyModelType == PenaltyModelType.NONE)
                        {
                            s_NodeSource = s_apPenaltyTableDetail.NodeSource;
                            s_penaltyModelType = s_apPenaltyTableDetail.NodeType;
                        }
                    }

                    // When there are no children, or none carries a node source, there is nothing
                    // to validate, and FAILEDLoad is reported.
                    if (s_NodeSource != NullDefault.StringDefault)
                    {
                        // Copies the source and type onto the CompList template, so the clones
                        // made when saving carry them too.
                        s_objPenaltyTableDetail.NodeSource = s_NodeSource;
                        s_objPenaltyTableDetail.NodeType = s_penaltyModelType;
                        // Fills p_oNodeSource with the product family, qualified column and
                        // display name that match this node source.
                        result += ValidatesNodeSource(s_NodeSource, ref p_oNodeSource, ref p_objPenaltyTableDetails);
                    }
                    else
                    {
                        result += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error,
                            "Unable to get NodeSource in GetNodeSource().");
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error,
                        "Unable to load PenaltyTableDetail component in GetNodeSource().");
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                    "Unable to retrieve PenaltyTableDetail component from complist in GetNodeSource().");
            }

            return result;
        }

        /// <summary>
        /// Gets the data to bind to the popup.
        /// </summary>
        private Result BuildNodeList(string p_productFamily, string p_tableName, string p_columnName, 
            ref IPenaltyTableDetailCollection p_penaltyTableDetails, ref DataTable p_accountAddressOrServiceDetails)
        {
            Result result = Result.Success;

            DataSet s_ds = null;

            // The loader fills s_ds. Only column 0 of its first table is read below.
            result += p_penaltyTableDetails.LoadNodeDetailList(p_productFamily, p_tableName, 
                p_columnName, ref s_ds);

            if (result.IsSuccess)
            {
                foreach (DataRow dr in s_ds.Tables[0].Rows)
                {
                    // Can not add if it is a PenaltyTableDefaultNode
                    if (!Converter.CastToString(dr[0]).ToUpper().Equals(PenaltyTableDefaultNode.NodeName.ToUpper()))
                    {
                        p_accountAddressOrServiceDetails.Rows.Add(new object[] { Converter.CastToString(dr[0]) });
                    }
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error,
                        "Unable to load popup list in BuildNodeList().");
            }
            
            return result;
        }
        
        /// <summary>
        /// METERS require special handling, A list view is required so there are two
        /// columns: meters name and their unit of measure as child type.
        /// The other columns found inside are repeated.
        /// This method eliminates repetitions.
        /// </summary>
        private Result BuildNodeListForMeters(string p_sProductFamily, string p_sTableName, 
            string p_sColumnName1, string p_sColumnName2, 
            ref IPenaltyTableDetailCollection p_objPenaltyTableDetails, 
            ref DataTable p_dtAccountAddressOrServiceDetails)
        {
            Result result = Result.Success;

            DataSet ds = null;
            // Both column names are sent as one comma-separated column argument, so each returned
            // row has the meter first.
            result += p_objPenaltyTableDetails.LoadNodeDetailList(p_sProductFamily, p_sTableName, 
                p_sColumnName1 + ", " + p_sColumnName2, ref ds);
            
            if (result.IsSuccess)
            {
                // Eliminate Repetitions
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // The value is trimmed before comparing, so M1 with a trailing space and M1
                    // count as one. For rows (M1, kWh), (M1, kVA) and (M2, kWh), the list gets M1
                    // and M2.
                    string s_strMeter = Converter.CastToString(dr[0]).Trim();
                    DataRow[] arrRow = p_dtAccountAddressOrServiceDetails.Select(
                        p_dtAccountAddressOrServiceDetails.Columns[0].ColumnName +
                        " = '" + EscapeFilterValue(s_strMeter) + "'"
                        );
                    // A row is added only when the filter found no row with the same name already
                    // in the table.
                    if (arrRow.Length < 1)
                    {
                        p_dtAccountAddressOrServiceDetails.Rows.Add(new object[] { s_strMeter });
                    }
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error,
                        "Unable to load popup list in BuildNodeListForMeters().");
            }
            
            return result;
        }

        /// <summary>
        /// Validates the NodeSource (tablename.columnName) against the account address and service list.
        /// </summary>
        private Result ValidatesNodeSource(string p_sNodeSource, ref ACCOUNTADDRESS_SERVICE_TYPE p_oNodeSource, ref IPenaltyTableDetailCollection p_objPenaltyTableDetails)
        {
            Result result = Result.Success;

            // These column names must match what LoadAccountAddressOrServiceList fills, because
            // the matching rows are read back by name.
            DataTable dtPropertyElements = new DataTable();
            dtPropertyElements.Columns.Add("gcName", typeof(string));
            dtPropertyElements.Columns.Add("gcQualifiedColumn", typeof(string));
            dtPropertyElements.Columns.Add("gcProductFamily", typeof(string));
            dtPropertyElements.Columns.Add("gcNodeSource", typeof(string));
            dtPropertyElements.Columns.Add("gcCanHaveChildren", typeof(string));
            dtPropertyElements.Columns.Add("gcPenaltyType", typeof(string));

            // A failed load returns its Result without touching p_oNodeSource.
            result += p_objPenaltyTableDetails.LoadAccountAddressOrServiceList(_ACCOUNTADDRESSElement, ref dtPropertyElements);
            if (result.IsSuccess)
            {
                string s_productFamily;
                string s_columnName;
                string s_displayedName;

                // Selects every row whose gcNodeSource equals the given node source, with single
                // quotes doubled.
                DataRow[] arrRow = dtPropertyElements.Select("gcNodeSource = '" + EscapeFilterValue(p_sNodeSource) + "'");
                foreach (DataRow dr in arrRow)
                {
                    s_productFamily = Converter.CastToString(dr["gcProductFamily"]);
                    s_columnName = Converter.CastToString(dr["gcQualifiedColumn"]);
                    s_displayedName = Converter.CastToString(dr["gcName"]);

                    // The first matching row that has all three values non-empty wins. If no row
                    // qualifies, p_oNodeSource keeps its earlier values and Success is still
                    // returned.
                    if (s_productFamily.Length > 0 && s_columnName.Length > 0 && s_displayedName.Length > 0)
                    {
                        p_oNodeSource.QualifiedColumn = s_columnName;
                        p_oNodeSource.ProductFamily = s_productFamily;
                        p_oNodeSource.DisplayName = s_displayedName;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Escapes single quotes in a value used inside a DataTable filter expression.
        /// </summary>
        private static string EscapeFilterValue(string p_value)
        {
            // Doubling single quotes keeps the value inside a quoted filter literal: A'B becomes
            // A''B. A null value is returned as null.
            return p_value == null ? p_value : p_value.Replace("'", "''");
        }
        
        /// <summary>
        /// Adds the selected Penaly Table Details nodes into the collection.
        /// </summary>
        private Result AddPenaltyTableDetailNode(bool p_addDefaultNode,
            ref IPenaltyTableDetail p_penaltyTableDetail, 
            ref IPenaltyTableDetailCollection p_penaltyTableDetails, 
            ref ArrayList p_selectedNodes)
        {
            Result result = Result.Success;
            
            // The default node is added before the selected nodes, so it comes first in the
            // collection.
            if (p_addDefaultNode)
            {
                result += AddDefaultNode(ref p_penaltyTableDetail, ref p_penaltyTableDetails);
            }
            
            // Two selected names with p_addDefaultNode true give three added components: the
            // default node plus two named ones.
            for (int i = 0; i < p_selectedNodes.Count; i++)
            {
                IPenaltyTableDetail s_objPenaltyTableDetail
                    = (IPenaltyTableDetail)NewComponent(_PenaltyTableDETAILMoniker, CurrentUser);
                
                if (s_objPenaltyTableDetail != null)
                {
                    // Each clone copies the template, including the table key, branch, node source
                    // and type set earlier, then gets its own name and the parent table's
                    // effective date.
                    result += s_objPenaltyTableDetail.CopyFrom(p_penaltyTableDetail);
                    
                    if (result.IsSuccess)
                    {
                        s_objPenaltyTableDetail.NodeName
                            = Converter.CastToString(p_selectedNodes[i]);
                        
                        // Set the effective date.
                        s_objPenaltyTableDetail.EffectiveDate 
                            = p_penaltyTableDetail.PenaltyTable.EffectiveDate;
                        
                        // Results accumulate across iterations, and the loop runs for every name
                        // even after an error.
                        result += p_penaltyTableDetails.Add(s_objPenaltyTableDetail);
                        if (!result.IsSuccess)
                        {
                            result += new Result(this, ResultCodesApplet.FAILEDOperation,
                                ResultSeverity.Error, "Unable to add PenaltyTableDetail class " +
                                "to the collection in AddPenaltyTableDetailNode().");
                        }
                    }
                    else
                    {
                        result += new Result(this, ResultCodesApplet.FAILEDOperation,
                                ResultSeverity.Error, "Unable to copy PenaltyTableDetail " +
                                "component in AddPenaltyTableDetailNode().");
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                                "Unable to create PenaltyTableDetail component in AddPenaltyTableDetailNode().");
                }
            }
            
            return result;
        }
        
        /// <summary>
        /// Adds the Penalty Table Detail default node, 
        /// when the node source has no children.
        /// </summary>
        private Result AddDefaultNode(ref IPenaltyTableDetail p_penaltyTableDetail, 
            ref IPenaltyTableDetailCollection p_PenaltyTableDetails)
        {
            Result result = Result.Success;
            IPenaltyTableDetail s_objPenaltyTableDetail 
                = (IPenaltyTableDetail)NewComponent(_PenaltyTableDETAILMoniker, CurrentUser);

            if (s_objPenaltyTableDetail != null)
            {
                // The default node is built like the selected ones, but it takes the fixed default
                // node name.
                result += s_objPenaltyTableDetail.CopyFrom(p_penaltyTableDetail);
                if (result.IsSuccess)
                {
                    s_objPenaltyTableDetail.NodeName = PenaltyTableDefaultNode.NodeName;
                    s_objPenaltyTableDetail.EffectiveDate 
                        = p_penaltyTableDetail.PenaltyTable.EffectiveDate;
                    result += p_PenaltyTableDetails.Add(s_objPenaltyTableDetail);
                    if (!result.IsSuccess)
                    {
                        result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                            "Unable to add PenaltyTableDetail class to the collection in AddDefaultNode().");
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                                "Unable to copy PenaltyTableDetail component in AddDefaultNode().");
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                                "Unable to create PenaltyTableDetail component in AddDefaultNode().");
            }

            return result;
        }
        
        /// <summary>
        /// Displays the messages, e.g. when there are no child nodes available
        /// or the user tries to select a child node when there are none available.
        /// </summary>
        private Result DisplayMessage(string p_strMsgID, string p_strControlID)
        {
            Result result = Result.Success;

            string s_strMessage = NullDefault.StringDefault;
            // The message text is loaded from the local strings by ID. If it can't be loaded,
            // FAILEDOperation is returned and nothing is shown.
            result += ServerApplication.Strings.LoadLocalString(ref s_strMessage, this, p_strMsgID);
            
            if (result.IsSuccess)
            {
                // An empty control ID (StringDefault) gives a message box with only an OK button.
                // Any other ID sends the text as a validation message for that control.
                if (p_strControlID.Equals(NullDefault.StringDefault))
                {
                    result += base.OpenMessageBox(s_strMessage, 
                        Welririx.UI.Web.Controls.CmdShowMessageBox.MessageBoxType.OKOnly);
                }
                else
                {
                    result += base.Page.AddCommand(new Welririx.UI.Web.Controls.CmdSetValidationMsg(
                        p_strControlID, s_strMessage));
                }

                // Both display paths share this check, so either failure gets the same
                // FAILEDOperation error.
                if (!result.IsSuccess)
                {
                    result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                        "Display Message failed in DisplayMessage().");
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                    "Unable to read resource file in DisplayMessage().");
            }

            return result;
        }
        
        /// <summary>
        /// Saves the Nodes into the collection.
        /// </summary>
        private Result SavePenaltyTableDetailNodes(bool p_hasChildren, ArrayList p_selectedNodes)
        {
            Result result = Result.Success;

            // A new, empty collection holds only the nodes added here, which are then saved
            // together in a single call.
            IPenaltyTableDetailCollection s_objPenaltyTableDetails
                    = (IPenaltyTableDetailCollection)NewComponent(_PenaltyTableDETAILSMoniker, CurrentUser);
                
            if (s_objPenaltyTableDetails != null)
            {
                // The CompList template, with the keys set by InitView and possibly the node
                // source set by GetNodeSource, is the source every new node is copied from.
                IPenaltyTableDetail s_objPenaltyTableDetail
                    = (IPenaltyTableDetail)CompList.GetByID(_PenaltyTableDETAIL);
                
                if (s_objPenaltyTableDetail != null)
                {
                    if (result.IsSuccess)
                    {
                        // Negate, because if the top node has no children 
                        // there is no need to add the Default node.
                        result += AddPenaltyTableDetailNode(!p_hasChildren, ref s_objPenaltyTableDetail,
                            ref s_objPenaltyTableDetails, ref p_selectedNodes);
                    }
                    
                    if (result.IsSuccess)
                    {
                        // Saves the added nodes for the table key, passing the default node name.
                        // The popup is closed with ChildSave only when this succeeds.
                        result += s_objPenaltyTableDetails.AddPenaltyTableDetailNodes(
                            s_objPenaltyTableDetail.PenaltyTable.PenaltyTableKey, 
                            PenaltyTableDefaultNode.NodeName);
                        
                        if (result.IsSuccess)
                        {
                            result += this.CloseModalView(true, "ChildSave");
                        }
                        else
                        {
                            result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                                        "Unable to add selected PenaltyTableDetails nodes in " +
                                        "SavePenaltyTableDetailNodes().");
                        }
                    }
                }
                else
                {
                    result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                            "Unable to retrieve PenaltyTableDetail component from complist in " +
                            "AddPenaltyTableDetailNode().");
                }
            }
            else
            {
                result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                        "Unable to create PenaltyTableDetailCollection component in " +
                        "SavePenaltyTableDetailNodes().");
            }
        
            return result;
        }
        #endregion     
    }
}
