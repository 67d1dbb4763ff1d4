/*
 * Drives a modal web applet that edits one penalty table detail node and its lists of initial and
 * recurring frequency rows. InitView stores the detail key in applet state and opens the modal
 * page. InitialLoad reads that key back, loads the detail and its frequency collections, and swaps
 * in the sub-page that matches the node's model type. Grid add, edit and delete handlers turn each
 * changed grid row into a frequency component, check it against the rest of its collection and
 * write it at once, while the save command writes the detail's own fields after an effective-date
 * check. A clone command, optionally preceded by a yes/no prompt, copies the node. A formula
 * picker popup writes the chosen formula name back into the grid cell that opened it, and all
 * handlers share components through the component list filled in SetDefaultValues.
 */
using System;
using System.Web;
using System.Collections;
using System.ComponentModel;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.IO;

using Welririx.Core;
using Welririx.Core.Security;
using Welririx.Core.Data;
using Welririx.UI.Adapter;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Adapter;
using Welririx.UI.Web.Layout;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Billing.Common.Components;
using Welririx.Billing.Common.Data;
using Welririx.UI.Web.Controls.XWidgets;

namespace Welririx.Billing
{
    public class PenaltyTableDetailApplet : ChildVisualApplet
    {
        #region Constants
        // PRODUCT FAMILY
        private const string m_sProductFamily = "Billing";

        // Applet Components - Complist

        private const string m_PenaltyTableDETAIL = "PenaltyTableDetail";
        /// <summary>
        /// These are the IDs under which SetDefaultValues registers components in CompList. Every
        /// later GetByID uses the same strings, so a renamed ID has to change in both places.
        /// </summary>
        private const string m_PenaltyDETAILS = "PenaltyTableDetailCollection";
        private const string m_PenaltyDetailFREQ = "PenaltyTableFrequency";
        /// <summary>
        /// The initial and recurring grids each get their own collection instance, stored under
        /// these two IDs. LoadCollectionForGrid fills the first with frequency type "I" and
        /// LoadRecurringCollection fills the second with "R".
        /// </summary>
        private const string m_PenaltyDetailFreqINITIALS = "PenaltyTableFrequencyInitialCollection";
        private const string m_PenaltyDetailFreqRECURRS = "PenaltyTableFrequencyRecurrCollection";
        private const string m_LineItemPenaltyS = "LineItemPenaltyCollection";
        private const string m_LineItemPenaltyStageS = "LineItemPenaltyStageCollection";

        // Applet Monikers

        private const string m_PenaltyTableDETAILMoniker = "Welririx.Billing.PenaltyTableDetail";
        private const string m_PenaltyTableDETAILSMoniker = "Welririx.Billing.PenaltyTableDetailCollection";
        private const string m_PenaltyTableFREQMoniker = "Welririx.Billing.PenaltyTableFrequency";
        /// <summary>
        /// SetDefaultValues builds both the initial and the recurring collection from this one
        /// moniker, as two separate objects.
        /// </summary>
        private const string m_PenaltyTableFREQSMoniker = "Welririx.Billing.PenaltyTableFrequencyCollection";
        private const string m_PenaltyTableLIPMoniker = "Welririx.Billing.LineItemPenaltyCollection";
        /// <summary>
        /// ValidateForRemoval creates a stage collection from this moniker to find line items that
        /// still use a frequency before it may be deleted.
        /// </summary>
        private const string m_PenaltyTableLIPSMoniker = "Welririx.Billing.LineItemPenaltyStageCollection";

        // CHILD APPLETS

        private const string m_PenaltyDETAILFREQ_FORMULAApplet = "Welririx.Billing.PenaltyTableFormulaPopupApplet";

        // APPLET CONTROLS

        private const string m_NODEDETAILContainer = "uccPeriodicInfo";
        /// <summary>
        /// Control IDs are bare names, and reads and writes pass them through GetDecoratedName
        /// first. ValidatePenaltyTableDetailNode is the exception: it finds the effective-date
        /// control with GetControlValueContaining.
        /// </summary>
        private const string m_EFFECTIVEDATEControl = "ebEffectiveDate";
        private const string m_DAILYINTERESTControl = "cbIsDailyInterest";
        /// <summary>
        /// SavePenaltyDetail reads the max and min amount controls and stores them only for
        /// one-time nodes.
        /// </summary>
        private const string m_MAXAMOUNTControl = "ebMaxAmount";
        private const string m_MINAMOUNTControl = "ebMinAmount";

        // Frequency Collection Grids

        private const string m_InitialDETAILFREQ_GRIDControl = "gdInitialPenaltyTableFreq";
        /// <summary>
        /// Both grids post a GridState as their control value, and the add, edit and delete
        /// handlers read their changed rows and deleted keys from it.
        /// </summary>
        private const string m_RecurringDETAILFREQ_GRIDControl = "gdRecurringPenaltyTableFreq";
        /// <summary>
        /// These grid-column addresses take the form grid!column. ParsePenaltyFormula and
        /// ValidateMonthlyType decorate them to attach a validation message to one column of one
        /// grid.
        /// </summary>
        private const string m_FORMULAInitial = "gdInitialPenaltyTableFreq!gcFormula";
        private const string m_FORMULARecurring = "gdRecurringPenaltyTableFreq!gcFormula";
        private const string m_PERCENTInitial = "gdInitialPenaltyTableFreq!gcPenaltyPercentage";
        private const string m_TYPEInitial = "gdInitialPenaltyTableFreq!gcPenaltyType";

        // NAVIGATION CONTROL
        private const string m_NAVBAR = "nbModifyDetail";
        private const string m_DetailGROUPAREA = @"gaPenaltyDetailInformation";
        /// <summary>
        /// These are the column name prefixes for SetFrequencyValues: initial grid columns are "gc"
        /// plus a field name and recurring grid columns are "gcR" plus it. So NumberOfDays is read
        /// from gcNumberOfDays or gcRNumberOfDays.
        /// </summary>
        private const string m_INIT = "gc";
        private const string m_RECURR = "gcR";

        // PAGES
        private const string m_PenaltyTable_DETAILPage = @"PenaltyDetailContainer.aspx";
        /// <summary>
        /// LoadCollectionForGrid swaps one of these sub-pages into the uccPeriodicInfo container,
        /// chosen by penalty model type. The periodic page is the fallback for any type other than
        /// monthly or one-time.
        /// </summary>
        private const string m_PenaltyTableDETAIL_PERIODICPage = @"PenaltyTableDetailPeriodic.ascx";
        private const string m_PenaltyTableDETAIL_MONTHLYPage = @"PenaltyTableDetailMonthly.ascx";
        private const string m_PenaltyTableDETAIL_ONETIMEPage = @"PenaltyTableDetailOneTime.ascx";

        // OPERATIVE MANAGER
        private const string m_EVTNAME = "PenaltyTableFrequencyValueFormula"; 
        
        // Applet Session variables
        private const string m_SVTableDetailKey = "PenaltyTableDetailKey";
        /// <summary>
        /// InitView saves the detail key under the first state key and InitialLoad reads it back.
        /// CleanUpStateSettings clears both keys before the base cleanup.
        /// </summary>
        private const string m_SVFreqType = "FreqType";

        private enum Penalty_MODE : int
        {
            Add = 1,
            Edit = 2
        }

        #endregion
        #region ResultCodes

        // Applet results
        public struct ResultCodesApplet
        {
            /// <summary>
            /// These are the codes attached to Results this applet raises itself, so a missing
            /// component, a failed load, a missing row, a failed operation and a null grid value
            /// can be told apart by code.
            /// </summary>
            public const long NULLComponent = 0;
            public const long FAILEDLoad = 1;
            public const long NOTFOUNDData = 2;
            public const long FAILEDOperation = 3;
            public static long ObjectIsNull = 4;
        }
        #endregion
        #region Member Variables

        /// <summary>
        /// Builds the URL of the modal container page from PagePath, and InitView opens it. For
        /// example, a PagePath of /Billing gives /Billing/PenaltyDetailContainer.aspx.
        /// </summary>
        protected override string PageUrl
        {
            get
            {
                return PagePath + "/" + m_PenaltyTable_DETAILPage;
            }
        }
        /// <summary>
        /// This session key holds the control that opened the formula popup. It is scoped by applet
        /// instance, so instance id X gives the key X_SOURCE.
        /// </summary>
        protected string SessionPopupSource
        {
            get
            {
                return VContext.InstanceId + "_SOURCE";
            }
        }
        #endregion
        #region Constructor

        public PenaltyTableDetailApplet()
        {
        }
        #endregion

        //-----------------------------------------------------------------------------
        // Defines the components needed on the applet
        //-----------------------------------------------------------------------------
        #region CreateComponents

        protected override Result SetDefaultValues()
        {
            Result rReturn = Result.Success;

            rReturn += base.SetDefaultValues();

            // Components are created only after the base defaults succeed. If the base fails,
            // nothing is registered and every later lookup finds no component.
            if (rReturn.IsSuccess)
            {
                // Each component is registered only when NewComponent returned non-null. A failed
                // creation is not reported here; the later methods that look the ID up check for
                // null and add their own NULLComponent or FAILEDLoad result.
                IPenaltyTableDetail objPenaltyTableDetail = (IPenaltyTableDetail)NewComponent(m_PenaltyTableDETAILMoniker, CurrentUser);
                if (objPenaltyTableDetail != null)
                {
                    CompList.Add(objPenaltyTableDetail, m_PenaltyTableDETAIL);
                }
                IPenaltyTableDetailCollection objPenaltyTableDetailCollection = NewComponent(m_PenaltyTableDETAILSMoniker, CurrentUser) as IPenaltyTableDetailCollection;
                if (objPenaltyTableDetailCollection != null)
                {
                    CompList.Add(objPenaltyTableDetailCollection, m_PenaltyDETAILS);
                }
                IPenaltyTableFrequency objPenaltyTableDetailFreq = (IPenaltyTableFrequency)NewComponent(m_PenaltyTableFREQMoniker, CurrentUser);
                if (objPenaltyTableDetailFreq != null)
                {
                    CompList.Add(objPenaltyTableDetailFreq, m_PenaltyDetailFREQ);
                }
                // Both frequency collections come from the same moniker but are distinct objects.
                // The first holds initial rows and the second recurring rows, so grid handlers
                // must pick the matching ID.
                IPenaltyTableFrequencyCollection objPenaltyTableDetailFreqCollINIT = (IPenaltyTableFrequencyCollection)NewComponent(m_PenaltyTableFREQSMoniker, CurrentUser);
                if (objPenaltyTableDetailFreqCollINIT != null)
                {
                    CompList.Add(objPenaltyTableDetailFreqCollINIT, m_PenaltyDetailFreqINITIALS);
                }
                IPenaltyTableFrequencyCollection objPenaltyTableDetailFreqCollRECURR = (IPenaltyTableFrequencyCollection)NewComponent(m_PenaltyTableFREQSMoniker, CurrentUser);
                if (objPenaltyTableDetailFreqCollRECURR != null)
                {
                    CompList.Add(objPenaltyTableDetailFreqCollRECURR, m_PenaltyDetailFreqRECURRS);
                }
            }
            return rReturn;
        }

        protected override void CleanUpStateSettings()
        {
            // Both applet state keys are removed before the base cleanup runs, so a later InitView
            // starts without the previous detail key.
            ClearStateValue(m_SVTableDetailKey);
            ClearStateValue(m_SVFreqType);
            base.CleanUpStateSettings();
        }
        #endregion

        public Result InitView(int p_iPenaltyTableDetailKey, string p_sTitle)
        {
            Result objResult = Result.Success;

            // The key must be in state before the modal opens, because InitialLoad takes the
            // record to load from this state value and not from a parameter.
            SaveStateValue(m_SVTableDetailKey, p_iPenaltyTableDetailKey);

            // Opens PageUrl as a modal window, 710 by 836, with the caller's title. Any failure
            // from opening is merged into the returned Result.
            objResult += OpenModalWindow(PageUrl, 710, 836, p_sTitle);

            return objResult;
        }

        //-----------------------------------------------------------------------------
        // Initialization tasks when the page is displayed for the first time.
        //-----------------------------------------------------------------------------
        protected override Result InitialLoad()
        {
            Result objResult = Result.Success;

            objResult += base.InitialLoad();
            
            if (objResult.IsSuccess == true)
            {
                // The detail key that InitView saved is cast to int and loaded. The loaded node's
                // name and model type then decide the clone button state, the sub-page and which
                // collections get filled.
                IPenaltyTableDetail objPenaltyTableDetail = (IPenaltyTableDetail)CompList.GetByID(m_PenaltyTableDETAIL);

                if (objPenaltyTableDetail != null)
                {
                    // Retrieving Key
                    objPenaltyTableDetail.PenaltyTableDetailKey = Converter.CastToInt(GetStateValue(m_SVTableDetailKey));

                    // Retrieving Data
                    objResult += objPenaltyTableDetail.LoadByKey();
                    if(objResult.IsSuccess)
                    {
                        // Enable or disbale the Clone button based on the node name
                        if (objPenaltyTableDetail.NodeName == PenaltyTableDefaultNode.NodeName)
                        {
                            // The default node cannot be cloned from this view.
                            // DisableDetailControls, reached through LoadCollectionForGrid, also
                            // hides that node's effective date.
                            objResult += Page.AddCommand(new CmdSetInternalButtonDisabled("btnClonePenaltyTableDetail", true));
                        }

                        // Loadning the frequency collection based on the node type
                        objResult += LoadCollectionForGrid(objPenaltyTableDetail.PenaltyTableDetailKey, objPenaltyTableDetail.NodeType);
                    }
                    else
                    {
                        // A failed load skips loading the collections and swapping the page, so
                        // the modal shows no frequency rows and no type-specific sub-page.
                        objResult += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error, "Unable to load PenaltyTableDetail in InitialLoad().");
                    }
                }
                else
                {
                    objResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "NULL component PenaltyTableDetail in InitialLoad().");
                }
            }			

            return objResult;
        }

        //-----------------------------------------------------------------------------
        // This defines all the actions that are default to the a save command set.
        //-----------------------------------------------------------------------------
        public override Result DefaultSaveRule()
        {
            Result objResult = Result.Success;

            // Save the Penalty Table Detail component
            objResult += SavePenaltyDetail();

            return objResult;
        }
        public Result OnClickAddInitial()
        {
            Result rReturn = Result.Success;

            // Reads the posted state of the initial grid and processes each row in AddedRows in
            // order. The loop stops at the first non-success result, and rows handled before that
            // point have already been added.
            object oValue = GetControlValue(GetDecoratedName(m_InitialDETAILFREQ_GRIDControl));
            if (oValue != null)
            {
                GridState myGrid = (GridState)oValue;

                foreach (GridState.GridRow myRow in myGrid.AddedRows)
                {
                    rReturn += ProcessAddInitial(ref myGrid, myRow);
                    if (!rReturn.IsSuccess)
                    {
                        break;
                    }
                }
            }
            else
            {
                rReturn += new Result(this, ResultCodesApplet.ObjectIsNull, ResultSeverity.Error, "Grid control value is null in OnClickAddInitial");
            }

            // A combined result carrying code 6011 or 6007 is logged and then replaced by Success,
            // so the page does not report it as a failure.
            if (rReturn.Code == 6011L ||
                rReturn.Code == 6007L)
            {
                // This is not an error
                ServerApplication.LogEntry("OnClickAddInitial", rReturn);
                rReturn = Result.Success;
            }
            return rReturn;
        }

        public Result OnClickAddRecurring()
        {
            Result rReturn = Result.Success;

            // This follows the same flow as OnClickAddInitial, but against the recurring grid and
            // ProcessAddRecurring, including the stop at the first failing row and the treatment
            // of codes 6011 and 6007.
            object oValue = GetControlValue(GetDecoratedName(m_RecurringDETAILFREQ_GRIDControl));
            if (oValue != null)
            {
                GridState myGrid = (GridState)oValue;

                foreach (GridState.GridRow myRow in myGrid.AddedRows)
                {
                    rReturn += ProcessAddRecurring(ref myGrid, myRow);
                    if (!rReturn.IsSuccess)
                    {
                        break;
                    }
                }
            }
            else
            {
                rReturn += new Result(this, ResultCodesApplet.ObjectIsNull, ResultSeverity.Error, "Grid control value is null in OnClickAddRecurring");
            }

            // As in the other grid handlers, these two codes are logged under this handler's name
            // and turned into Success.
            if (rReturn.Code == 6011L ||
                rReturn.Code == 6007L)
            {
                // This is not an error
                ServerApplication.LogEntry("OnClickAddRecurring", rReturn);
                rReturn = Result.Success;
            }
            return rReturn;
        }

        public Result OnClickEditInitial()
        {
            Result rReturn = Result.Success;

            // Each row in UpdatedRows goes to ProcessEditInitial, which finds the stored frequency
            // by its key cell and updates it. The loop ends at the first failing result.
            object oValue = GetControlValue(GetDecoratedName(m_InitialDETAILFREQ_GRIDControl));
            if (oValue != null)
            {
                GridState myGrid = (GridState)oValue;

                foreach (GridState.GridRow myRow in myGrid.UpdatedRows)
                {
                    rReturn += ProcessEditInitial(ref myGrid, myRow);

                    if (!rReturn.IsSuccess)
                    {
                        break;
                    }
                }
            }
            else
            {
                rReturn += new Result(this, ResultCodesApplet.ObjectIsNull, ResultSeverity.Error, "Grid control value is null in OnClickEditInitial");
            }

            if (rReturn.Code == 6011L ||
                rReturn.Code == 6007L)
            {
                // This is not an error
                ServerApplication.LogEntry("OnClickEditInitial", rReturn);
                rReturn = Result.Success;
            }
            return rReturn;
        }

        public Result OnClickEditRecurring()
        {
            Result rReturn = Result.Success;

            // This mirrors OnClickEditInitial for the recurring grid, with the gcR-prefixed cells
            // and the recurring collection.
            object oValue = GetControlValue(GetDecoratedName(m_RecurringDETAILFREQ_GRIDControl));
            if (oValue != null)
            {
                GridState myGrid = (GridState)oValue;

                foreach (GridState.GridRow myRow in myGrid.UpdatedRows)
                {
                    rReturn += ProcessEditRecurring(ref myGrid, myRow);

                    if (!rReturn.IsSuccess)
                    {
                        break;
                    }
                }
            }
            else
            {
                rReturn += new Result(this, ResultCodesApplet.ObjectIsNull, ResultSeverity.Error, "Grid control value is null in OnClickEditRecurring");
            }

            if (rReturn.Code == 6011L ||
               rReturn.Code == 6007L)
            {
                // This is not an error
                ServerApplication.LogEntry("OnClickEditRecurring", rReturn);
                rReturn = Result.Success;
            }
            return rReturn;
        }

        public Result OnClickDeleteInitial()
        {
            Result objResult = Result.Success;

            // DeletedKeys holds the frequency keys of rows removed in the grid. Each key is
            // checked for line-item use and, when free, removed from the initial collection and
            // deleted.
            object objGridState = GetControlValue(GetDecoratedName(m_InitialDETAILFREQ_GRIDControl));

            if (objGridState != null)
            {
                GridState objGrid = (GridState)objGridState;
                ArrayList objDeletedKeys = objGrid.DeletedKeys;

                foreach (int iDelKey in objDeletedKeys)
                {
                    // A key at or below NullDefault.IntDefault has no stored record, so an error
                    // is added. The loop still goes on to the remaining keys.
                    if (iDelKey > NullDefault.IntDefault)
                    {
                        objResult += ValidateRemoveFrequencyItem(iDelKey, m_PenaltyDetailFreqINITIALS);
                    }
                    else
                    {
                        objResult += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                                                "No key found, delete of PenaltyTableFrequency cancelled in OnClickDeleteInitial().");
                    }
                }
                // Renumbering and the grid refresh run only when every key succeeded. A frequency
                // held back by ValidateForRemoval adds no error, so it does not block this step.
                // Deletions already made for earlier keys stay in place when a later key fails.
                if (objResult.IsSuccess)
                {
                    // ReSortOrder writes consecutive sort orders over what is left in the
                    // collection, closing the gaps the deletions opened.
                    objResult += ReSortOrder(m_PenaltyDetailFreqINITIALS);
                    objResult += objGrid.Refresh(true);
                }
            }
            else
            {
                objResult += new Result(this, ResultCodesApplet.ObjectIsNull, ResultSeverity.Error, "Grid control value is null in OnClickDeleteInitial");
            }

            return objResult;
        }

        public Result OnClickDeleteRecurring()
        {
            Result objResult = Result.Success;

            // This is the recurring counterpart of OnClickDeleteInitial: the same key checks,
            // removal, renumbering and refresh, applied to the recurring collection.
            object objGridState = GetControlValue(GetDecoratedName(m_RecurringDETAILFREQ_GRIDControl));

            if (objGridState != null)
            {
                GridState objGrid = (GridState)objGridState;
                ArrayList objDeletedKeys = objGrid.DeletedKeys;

                foreach (int iDelKey in objDeletedKeys)
                {
                    if (iDelKey > NullDefault.IntDefault)
                    {
                        objResult += ValidateRemoveFrequencyItem(iDelKey, m_PenaltyDetailFreqRECURRS);
                    }
                    else
                    {
                        objResult += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                                                "No key found, delete of PenaltyTableFrequency cancelled in OnClickDeleteInitial().");
                    }
                }
                if (objResult.IsSuccess)
                {
                    // The remaining recurring rows are renumbered and saved before the grid is
                    // refreshed.
                    objResult += ReSortOrder(m_PenaltyDetailFreqRECURRS);
                    objResult += objGrid.Refresh(true);
                }
            }
            else
            {
                objResult += new Result(this, ResultCodesApplet.ObjectIsNull, ResultSeverity.Error, "Grid control value is null in OnClickEditRecurring");
            }
            return objResult;
        }
        public Result OnFormulaPopupOpen()
        {
            Result rReturn = Result.Success;

            // The current SourceID is stored in session before the child applet opens.
            // OnFormulaPopupClose runs later as the close delegate and needs it to know which
            // control receives the chosen formula.
            VContext.Session[SessionPopupSource] = VContext.SourceID;
            // Opens the formula picker as a child applet and names OnFormulaPopupClose as its
            // close delegate. It passes the frequency moniker and the event name that
            // ParsePenaltyFormula also hands to ValidateFormula.
            rReturn += base.CallChildApplet(m_PenaltyDETAILFREQ_FORMULAApplet, new EventDelegate(this.OnFormulaPopupClose), m_PenaltyTableFREQMoniker, m_EVTNAME, "Formula Popup", 0, 0, 0);

            if (!rReturn.IsSuccess)
            {
                rReturn += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Unable to open the formula window in OnFormulaPopupOpen().");
            }

            return rReturn;
        }

        public Result OnFormulaPopupClose(params object[] p_objSelectedFormula)
        {
            Result objResult = Result.Success;

            // Nothing happens unless a popup source is stored. The key is removed as soon as a
            // non-null parameter array arrives, even if the payload is not a GridState, so a
            // repeated callback finds no key and does nothing.
            if (VContext.Session[SessionPopupSource] != null)
            {
                if (p_objSelectedFormula != null)
                {
                    string sSource = (string)VContext.Session[SessionPopupSource];
                    VContext.Session.Remove(SessionPopupSource);

                    // Only a GridState with a selected key writes back. The display name comes
                    // from the gcDispName cell of the first selected row and goes into the control
                    // saved when the popup opened; ParsePenaltyFormula later resolves that name
                    // into a handler key.
                    if (p_objSelectedFormula.Length > 0 && p_objSelectedFormula[0] is GridState)
                    {
                        GridState objGridState = (GridState)p_objSelectedFormula[0];
                        if (objGridState != null)
                        {
                            if (objGridState.SelectedKey != null)
                            {
                                int idKey = Converter.CastToInt(objGridState.SelectedKey);
                                string strDispName = Converter.CastToString(objGridState.SelectedRows[0].Cells["gcDispName"].Value);

                                objResult += SetControlValue(sSource, strDispName);
                            }
                        }
                        else
                        {
                            objResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                                                  "Null Grid State in OnFormulaPopupClose().");
                        }
                    }
                }
                else
                {
                    objResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                                            "Null Parameter object in OnFormulaPopupClose().");
                }
            }

            return objResult;
        }

        public Result OnClonePenaltyTableDetail ()
        {
            Result objResult = Result.Success;
            IPenaltyTableDetail objPenaltyTableDetail = (IPenaltyTableDetail)CompList.GetByID(m_PenaltyTableDETAIL);

            if (objPenaltyTableDetail != null)
            {
                // Cloning needs a stored detail, meaning a key above NullDefault.IntDefault.
                // Otherwise the command does nothing and returns Success.
                if (objPenaltyTableDetail.PenaltyTableDetailKey > NullDefault.IntDefault)
                {
                    // SavePenaltyDetail copies control values onto this component before it
                    // validates, so a rejected save leaves unsaved values on it. In that case the
                    // user is asked, with Yes as the default button, whether to update the node
                    // first, and OnDetailClonePopupClose continues with the answer.
                    if (objPenaltyTableDetail.IsDirty())
                    {
                        string strMessage = NullDefault.StringDefault;

                        objResult += LoadLocalString(ref strMessage, @"UPDATEBeforeCloning");
                        objResult += OpenMessageBox(strMessage, CmdShowMessageBox.MessageBoxType.YesNo, new EventDelegate(this.OnDetailClonePopupClose), CmdShowMessageBox.MessageBoxButton.Yes);
                    }
                    else
                    {
                        // A component with no pending changes is cloned at once, with no node
                        // update before the copy.
                        bool bUpdateNodeBeforeClone = false;

                        objResult += CloneDetail(bUpdateNodeBeforeClone, ref objPenaltyTableDetail);
                    }
                }
            }
            else
            {
                objResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Unable to retrieve PenaltyTableDetail component from complist in OnCloneDetail().");
            }

            return objResult;
        }

        public Result OnDetailClonePopupClose (params object[] p_parameters)
        {
            Result objResult = Result.Success;

            // The first parameter is the text of the pressed button. An empty answer, or any
            // answer other than Yes or No, leaves the component untouched and clones nothing.
            if (p_parameters != null && p_parameters.Length > 0)
            {
                if (Converter.CastToString(p_parameters[0]).Equals(NullDefault.StringDefault) == false)
                {
                    if (Converter.CastToString(p_parameters[0]).Equals("Yes") || Converter.CastToString(p_parameters[0]).Equals("No"))
                    {
                        IPenaltyTableDetail objPenaltyTableDetail = (IPenaltyTableDetail)CompList.GetByID(m_PenaltyTableDETAIL);

                        if (objPenaltyTableDetail != null)
                        {
                            bool bValidationOKToContinue = true;
                            bool bUpdateNodeBeforeClone = false;

                            // Yes means the pending values are written as part of the clone. No
                            // reloads the stored values first, so the clone starts from what is
                            // saved.
                            if (Converter.CastToString(p_parameters[0]).Equals("Yes"))
                            {
                                bUpdateNodeBeforeClone = true;

                                // CompareTo on the full DateTime returns zero only for an exact
                                // match with the value GetDateToday returns. On a match the
                                // duplicate-date message box is shown and cloning stops;
                                // CloneDetail itself checks for overlaps against today's date.
                                if (objPenaltyTableDetail.EffectiveDate.CompareTo(ServerApplication.GetDateToday()) == 0)
                                {
                                    objResult += base.OpenMessageBox(ServerApplication.Strings.LoadLocalString("DUPLICATEDATEPenaltyTableDetail", this), CmdShowMessageBox.MessageBoxType.OK);
                                    bValidationOKToContinue = false;
                                }
                            }
                            else
                            {
                                // Reload the component (remove the temporarily updated values)
                                objResult += objPenaltyTableDetail.LoadByKey();
                            }

                            if (bValidationOKToContinue)
                            {
                                // Cloning logic
                                objResult += CloneDetail(bUpdateNodeBeforeClone, ref objPenaltyTableDetail);
                            }
                        }
                        else
                        {
                            objResult += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error, "Unable to create PenaltyTableDetail component from complist in OnDetailClonePopupClose().");
                        }
                    }
                }
            }

            return objResult;
        }

        //---------------------------------
        // Business Rules on Page Commands
        //---------------------------------

        #region Process Grid

        //---------------------------------------
        // Process Adding an INITIAL grid entry
        //---------------------------------------
        private Result ProcessAddInitial(ref GridState p_gState, GridState.GridRow p_gRow)
        {
            Result objResult = Result.Success;

            int iSortOrder = NullDefault.IntDefault;
            bool bisValid = false;

            // A new frequency component is created for every added row. The loaded detail supplies
            // the key the row is linked to and the model type that decides how it is validated.
            IPenaltyTableDetail objPenaltyTableDetail = (IPenaltyTableDetail)CompList.GetByID(m_PenaltyTableDETAIL);
            IPenaltyTableFrequency objPenaltyTableDetailFreq = (IPenaltyTableFrequency)NewComponent(m_PenaltyTableFREQMoniker,CurrentUser);

            if (objPenaltyTableDetailFreq != null && objPenaltyTableDetail != null)
            {
                // One-time nodes use the overload that also takes the flat amount, so a row may
                // carry a flat amount in place of a percentage. Convert.ToDecimal turns a null
                // cell into 0 before validation. Initial rows accept zero days.
                if (objPenaltyTableDetail.NodeType == PenaltyModelType.OneTime )
                {
                    bisValid = ValidateGridEntry(true, Converter.CastToInt(p_gRow.Cells["gcNumberOfDays"].Value),
                                                Convert.ToDecimal(p_gRow.Cells["gcPenaltyPercentage"].Value),
                                                Convert.ToDecimal(p_gRow.Cells["gcPenaltyFlat"].Value),
                                                Converter.CastToString(p_gRow.Cells["gcFormula"].Value)
                                                );
                }
                else
                {
                    bisValid = ValidateGridEntry(true, Converter.CastToInt(p_gRow.Cells["gcNumberOfDays"].Value),
                                                Convert.ToDecimal(p_gRow.Cells["gcPenaltyPercentage"].Value),
                                                Converter.CastToString(p_gRow.Cells["gcFormula"].Value)
                                                );
                }

                if (objResult.IsSuccess)
                {
                    // An invalid row has already shown its messages in ValidateGridEntry and is
                    // skipped without adding an error. The loop in OnClickAddInitial therefore
                    // moves on to the next added row.
                    if (bisValid)
                    {
                        // set values for new row
                        // ----------------------
                        objPenaltyTableDetailFreq.PenaltyTableDetail.PenaltyTableDetailKey = objPenaltyTableDetail.PenaltyTableDetailKey;
                        // The link and frequency type are set before SetFrequencyValues because
                        // ParsePenaltyFormula reads FrequencyType to decide which grid column gets
                        // an invalid-formula message.
                        objPenaltyTableDetailFreq.FrequencyType = PenaltyFrequencyType.Initial;

                        // Set the sort order (set to incremented row count)
                        // ------------------

                        objResult += GetFrequencySortOrder(ref iSortOrder, m_PenaltyDetailFreqINITIALS);

                        // The sort order above was taken before the new item joins the collection.
                        // With three initial items loaded, the new row gets 4. A failed type check
                        // below adds no error here, unlike in ProcessAddRecurring, so only the
                        // validator's message reports it.
                        if (objResult.IsSuccess)
                        {
                            // Set the values in the component
                            // -------------------------------

                            objResult += SetFrequencyValues(objPenaltyTableDetailFreq, p_gRow, iSortOrder, m_INIT);

                            // Validate the Frequency to make sure everything checks out
                            // ---------------------------------------------------------

                            if (objResult.IsSuccess && ValidateFrequencyByType(objPenaltyTableDetailFreq, objPenaltyTableDetail.NodeType))
                            {
                                // Add the new row
                                objResult += objPenaltyTableDetailFreq.Add();

                                if (objResult.IsSuccess)
                                {
                                    // The saved item is also added to the in-memory collection.
                                    // Later sort-order, monthly percentage and one-time count
                                    // checks read that collection, so they see this row.
                                    IPenaltyTableFrequencyCollection objCollection = (IPenaltyTableFrequencyCollection)CompList.GetByID(m_PenaltyDetailFreqINITIALS);

                                    if (objCollection != null)
                                    {
                                        objCollection.Add(objPenaltyTableDetailFreq);
                                    }
                                    // AcceptEdits and Refresh(true) run after each successful Add,
                                    // inside the loop over AddedRows.
                                    p_gState.AcceptEdits();
                                    objResult += p_gState.Refresh(true);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                objResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, 
                                        "NULL component PenaltyTableDetail or Frequency in ProcessAddInitial");
            }
            return objResult;
        }

        private Result ProcessAddRecurring(ref GridState p_gState, GridState.GridRow p_gRow)
        {
            Result objResult = Result.Success;
            int iSortOrder = NullDefault.IntDefault;
            bool bisValid = false;

            IPenaltyTableDetail objPenaltyTableDetail = (IPenaltyTableDetail)CompList.GetByID(m_PenaltyTableDETAIL);
            IPenaltyTableFrequency objPenaltyTableDetailFreq = (IPenaltyTableFrequency)NewComponent(m_PenaltyTableFREQMoniker, CurrentUser);

            if (objPenaltyTableDetailFreq != null && objPenaltyTableDetail != null)
            {
                // Recurring rows read the gcR-prefixed cells and are validated as non-initial. The
                // number of days must be at least 1, and without a formula a percentage above
                // NullDefault.DecimalDefault is needed; flat amounts are not checked on this path.
                bisValid = ValidateGridEntry(false, Converter.CastToInt(p_gRow.Cells["gcRNumberOfDays"].Value),
                                            Convert.ToDecimal(p_gRow.Cells["gcRPenaltyPercentage"].Value),
                                            Converter.CastToString(p_gRow.Cells["gcRFormula"].Value)
                                            );

                if (objResult.IsSuccess)
                {
                    if (bisValid)
                    {
                        // set values for new row
                        // ----------------------
                        objPenaltyTableDetailFreq.PenaltyTableDetail.PenaltyTableDetailKey = objPenaltyTableDetail.PenaltyTableDetailKey;
                        // The recurring type is set before SetFrequencyValues so that an invalid
                        // formula is flagged on the recurring grid's formula column.
                        objPenaltyTableDetailFreq.FrequencyType = PenaltyFrequencyType.Recurring;


                        // Set the sort order (set to incremented row count)
                        // ------------------
                        objResult += GetFrequencySortOrder(ref iSortOrder, m_PenaltyDetailFreqRECURRS);
                        
                        // The sort order was taken as the recurring collection's count plus one,
                        // before the new row is added to it.
                        if (objResult.IsSuccess)
                        {
                            // Set the values in the component
                            // -------------------------------
                            objResult += SetFrequencyValues(objPenaltyTableDetailFreq, p_gRow, iSortOrder, m_RECURR);

                            // ValidateFrequencyByType checks only monthly and one-time nodes, and
                            // both of those checks read the initial collection whichever grid the
                            // row came from. Unlike the initial path, a failure here adds a
                            // FAILEDOperation error, which stops the add loop.
                            if (objResult.IsSuccess)
                            {
                                // Validate the Frequency to make sure everything checks out
                                // ---------------------------------------------------------
                                if (ValidateFrequencyByType(objPenaltyTableDetailFreq, objPenaltyTableDetail.NodeType))
                                {
                                    // Add the new row
                                    objResult += objPenaltyTableDetailFreq.Add();

                                    if (objResult.IsSuccess)
                                    {
                                        // The new row joins the recurring collection so that the
                                        // next added row gets the following sort order.
                                        IPenaltyTableFrequencyCollection objCol = (IPenaltyTableFrequencyCollection)CompList.GetByID(m_PenaltyDetailFreqRECURRS);

                                        if (objCol != null)
                                        {
                                            objCol.Add(objPenaltyTableDetailFreq);
                                        }
                                        p_gState.AcceptEdits();
                                        objResult += p_gState.Refresh(true);
                                    }
                                }
                                else
                                {
                                    objResult += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, 
                                                            "Validation failed in ProcessAddRecurring().");
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                objResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, 
                                        "NULL component PenaltyTableDetail or Frequency in ProcessAddRecurring()");
            }

            return objResult;
        }

        //---------------------------------------
        // Process Editing an Initial grid entry
        //---------------------------------------
        private Result ProcessEditInitial(ref GridState p_gState, GridState.GridRow p_gRow)
        {
            Result objResult = Result.Success;

            int iSortOrder = NullDefault.IntDefault;
            bool bisValid = false;

            // Edits work on the component already in the initial collection, so no new frequency
            // is created. Validation of the grid values matches ProcessAddInitial.
            IPenaltyTableFrequencyCollection objPenaltyTableDetailFreqCollection = (IPenaltyTableFrequencyCollection)CompList.GetByID(m_PenaltyDetailFreqINITIALS);
            IPenaltyTableDetail objPenaltyTableDetail = (IPenaltyTableDetail)CompList.GetByID(m_PenaltyTableDETAIL);

            if (objPenaltyTableDetailFreqCollection != null && objPenaltyTableDetail != null)
            {
                // One-time nodes validate flat amount and percentage together, and other node
                // types require a percentage unless a formula is given.
                if (objPenaltyTableDetail.NodeType == PenaltyModelType.OneTime)
                {
                    bisValid = ValidateGridEntry(true, Converter.CastToInt(p_gRow.Cells["gcNumberOfDays"].Value),
                                                Convert.ToDecimal(p_gRow.Cells["gcPenaltyPercentage"].Value),
                                                Convert.ToDecimal(p_gRow.Cells["gcPenaltyFlat"].Value),
                                                Converter.CastToString(p_gRow.Cells["gcFormula"].Value)
                                                );
                }
                else
                {
                    bisValid = ValidateGridEntry(true, Converter.CastToInt(p_gRow.Cells["gcNumberOfDays"].Value),
                                                Convert.ToDecimal(p_gRow.Cells["gcPenaltyPercentage"].Value),
                                                Converter.CastToString(p_gRow.Cells["gcFormula"].Value)
                                                );
                }

                if (objResult.IsSuccess)
                {
                    if (bisValid)
                    {
                        // Retrieving the corresponding row
                        IComponent objCompBase = null;

                        // The row's key cell, gcPenaltyTableFrequencyKey, locates the stored
                        // frequency in the initial collection, and the new values are set on the
                        // component FindByKey returns.
                        objResult += objPenaltyTableDetailFreqCollection.FindByKey(
                            Converter.CastToInt(p_gRow.Cells["gcPenaltyTableFrequencyKey"].Value),
                            out objCompBase);

                        // A key with no matching collection entry is reported as NOTFOUNDData,
                        // which stops the loop in OnClickEditInitial.
                        if (objResult.IsSuccess && !objResult.IsNoDataFound)
                        {
                            IPenaltyTableFrequency objPenaltyTableDetailFreq = (IPenaltyTableFrequency)objCompBase;

                            // Setting the values coming from grid
                            objPenaltyTableDetailFreq.FrequencyType = PenaltyFrequencyType.Initial;

                            // An edited row keeps the sort order shown in its gcSortOrder cell and
                            // does not take a new one.
                            iSortOrder = Converter.CastToInt(p_gRow.Cells["gcSortOrder"].Value);

                            objResult += SetFrequencyValues(objPenaltyTableDetailFreq, p_gRow, iSortOrder, m_INIT);

                            // The type check uses the frequency's own PenaltyTableDetail node
                            // type. ValidateMonthlyType and ValidateOneTimeType skip the
                            // collection entry with this frequency's key, so the edited row is not
                            // counted twice.
                            if (objResult.IsSuccess)
                            {
                                // Validating the Frequency value before updating
                                if (ValidateFrequencyByType(objPenaltyTableDetailFreq, objPenaltyTableDetailFreq.PenaltyTableDetail.NodeType))
                                {

                                    // Updating the PenaltyTableDetailFreq component
                                    objResult += objPenaltyTableDetailFreq.Update();

                                    if (objResult.IsSuccess)
                                    {
                                        p_gState.AcceptEdits();
                                        objResult += p_gState.Refresh(true);
                                    }
                                }
                                else
                                {
                                    objResult += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                                                             "Validation failed in ProcessEditInitial().");
                                }
                            }
                        }
                        else
                        {
                            objResult += new Result(this, ResultCodesApplet.NOTFOUNDData, ResultSeverity.Error, 
                                                    "Unable to find component PenaltyTableFrequency in ProcessEditInitial().");
                        }
                    }
                }
            }
            else
            {
                objResult += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error, 
                                        "NULL component PenaltyTableDetail or Frequency in ProcessEditInitial()");
            }

            return objResult;
        }

        private Result ProcessEditRecurring(ref GridState p_gState, GridState.GridRow p_gRow)
        {
            Result objResult = Result.Success;

            int iSortOrder = NullDefault.IntDefault;
            bool bisValid = false;
            IPenaltyTableFrequencyCollection objPenaltyTableDetailFreqCollection = (IPenaltyTableFrequencyCollection)CompList.GetByID(m_PenaltyDetailFreqRECURRS);

            if ( objPenaltyTableDetailFreqCollection != null)
            {
                // No detail component is fetched here. The row gets the non-initial grid rule, so
                // it needs at least 1 day, and the later type check reads the frequency's own
                // detail.
                bisValid = ValidateGridEntry(false, Converter.CastToInt(p_gRow.Cells["gcRNumberOfDays"].Value),
                                            Convert.ToDecimal(p_gRow.Cells["gcRPenaltyPercentage"].Value),
                                            Converter.CastToString(p_gRow.Cells["gcRFormula"].Value)
                                            );

                if (objResult.IsSuccess)
                {
                    if (bisValid)
                    {
                        // Retrieving the corresponding row
                        IComponent objCompBase = null;

                        // The recurring key cell, gcRPenaltyTableFrequencyKey, finds the stored
                        // frequency in the recurring collection.
                        objResult += objPenaltyTableDetailFreqCollection.FindByKey(
                            Converter.CastToInt(p_gRow.Cells["gcRPenaltyTableFrequencyKey"].Value),
                            out objCompBase);

                        if (objResult.IsSuccess && !objResult.IsNoDataFound)
                        {
                            IPenaltyTableFrequency objPenaltyTableDetailFreq = (IPenaltyTableFrequency)objCompBase;

                            // Setting the values coming from grid
                            objPenaltyTableDetailFreq.FrequencyType = PenaltyFrequencyType.Recurring;

                            // The sort order comes from the row's gcRSortOrder cell and is left as
                            // the grid shows it.
                            iSortOrder = Converter.CastToInt(p_gRow.Cells["gcRSortOrder"].Value);

                            objResult += SetFrequencyValues(objPenaltyTableDetailFreq, p_gRow, iSortOrder, m_RECURR);

                            if (objResult.IsSuccess)
                            {
                                // Validating the Frequency value before updating
                                if (ValidateFrequencyByType(objPenaltyTableDetailFreq, objPenaltyTableDetailFreq.PenaltyTableDetail.NodeType))
                                {
                                    // Updating the PenaltyTableDetailFreq component
                                    objResult += objPenaltyTableDetailFreq.Update();

                                    if (objResult.IsSuccess)
                                    {
                                        p_gState.AcceptEdits();
                                        objResult += p_gState.Refresh(true);
                                    }
                                }
                                else
                                {
                                    objResult += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                                                             "Validation failed in ProcessEditRecurring().");
                                }
                            }
                        }
                        else
                        {
                            objResult += new Result(this, ResultCodesApplet.NOTFOUNDData, ResultSeverity.Error, 
                                                     "Unable to find component PenaltyTableFrequency in ProcessEditRecurring().");
                        }
                    }
                }
            }
            else
            {
                objResult += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error, "NULL component PenaltyTableDetail or Frequency in ProcessEditRecurring()");
            }

            return objResult;
        }
        #endregion

        #region Save and Validate PenaltyDetail

        private Result SavePenaltyDetail()
        {
            Result objResult = Result.Success;
           
            bool bValidateControls = true;
            // The daily-interest flag and effective date are copied from the page controls onto
            // the component first. ValidateEffectiveDate later reads the date from the component,
            // so this order is required.
            IPenaltyTableDetail objPenaltyTableDetail = (IPenaltyTableDetail)CompList.GetByID(m_PenaltyTableDETAIL);

            if (objPenaltyTableDetail != null)
            {
                // Set the Penalty Table Detail values from Grid generated IF CRITERIA
                objPenaltyTableDetail.IsDailyInterest = Convert.ToBoolean(GetControlValue(GetDecoratedName(m_DAILYINTERESTControl)));
                objPenaltyTableDetail.EffectiveDate = Convert.ToDateTime(GetControlValue(GetDecoratedName(m_EFFECTIVEDATEControl)));

                // Max and min amounts exist only on one-time pages, so other node types keep their
                // stored values.
                if (objPenaltyTableDetail.NodeType == PenaltyModelType.OneTime)
                {
                    objPenaltyTableDetail.MaxAmount = Convert.ToDecimal(GetControlValue(GetDecoratedName(m_MAXAMOUNTControl)));
                    objPenaltyTableDetail.MinAmount = Convert.ToDecimal(GetControlValue(GetDecoratedName(m_MINAMOUNTControl)));
                }

                // Validate the period rule and effective date rule for the detail
                objResult += ValidatePenaltyTableDetailNode(ref bValidateControls);

                // The update runs only when no error came back and bValidateControls stayed true.
                // A rejected effective date leaves the copied values on the component without
                // saving them.
                if (objResult.IsSuccess)
                {
                    if (bValidateControls)
                    {
                        objResult += objPenaltyTableDetail.Update();

                        if (objResult.IsSuccess)
                        {
                            // A successful update closes the modal view and passes the Refresh
                            // argument back to the opener.
                            objResult += CloseModalView(true, "Refresh");
                        }
                        else
                        {
                            objResult += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Unable to Update Penalty Detail in SavePenaltyDetail().");
                        }
                    }
                }
            }
            else
            {
                objResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Unable get PenaltyTableDetail component in SavePenaltyDetail().");
            }
            
            return objResult;
        }

        //Grid Case
        private bool ValidateGridEntry(bool p_bIsInitial, int p_nNumberDays, decimal p_dPercentage, string formula)
        {
            // Each failed rule shows its own message box through DisplayMessage and clears bValid.
            // The caller gets only the bool, and the messages are a side effect.
            Result objResult = Result.Success;

            bool bValid = true;

            // When initial, the number of days = 0 is ok. Otherwise it is not.
            if (p_bIsInitial)
            {
                if (p_nNumberDays < 0)
                {
                    objResult += DisplayMessage(@"INVALIDNumberOfDays", NullDefault.StringDefault);
                    bValid = false;
                }
            }
            else if (p_nNumberDays < 1)
            {
                objResult += DisplayMessage(@"INVALIDNumberOfDays", NullDefault.StringDefault);
                bValid = false;
            }

            // The percentage is required only when the formula is null, empty or whitespace. With
            // a non-blank formula, even a percentage at NullDefault.DecimalDefault passes, and a
            // valid formula then replaces the percentage in ParsePenaltyFormula.
            if (formula == null || formula.Trim() == string.Empty)
            {
                if (p_dPercentage <= NullDefault.DecimalDefault)
                {
                    objResult += DisplayMessage(@"INVALIDPenaltyPercentage", NullDefault.StringDefault);
                    bValid = false;
                }
            }

            return bValid;
        }

        //Grid OneTime Enhancement
        private bool ValidateGridEntry(bool p_bIsInitial, int p_nNumberDays, decimal p_dPercentage, decimal p_dFlatAmount, string formula)
        {
            // This is the one-time variant. The days rule is the same, but without a formula
            // either the percentage or the flat amount may carry the penalty.
            Result objResult = Result.Success;

            bool bValid = true;

            // When initial, the number of days = 0 is ok. Otherwise it is not.
            if (p_bIsInitial)
            {
                if (p_nNumberDays < 0)
                {
                    objResult += DisplayMessage(@"INVALIDNumberOfDays", NullDefault.StringDefault);
                    bValid = false;
                }
            }
            else if (p_nNumberDays < 1)
            {
                objResult += DisplayMessage(@"INVALIDNumberOfDays", NullDefault.StringDefault);
                bValid = false;
            }

            // Without a formula, percentage and flat amount may not both equal
            // NullDefault.DecimalDefault, and neither may be below it. For example, a percentage
            // at the default with a flat amount above it passes, while both at the default fails
            // with INVALIDPenaltyPercentageFlatAmount.
            if (formula == null || formula.Trim() == string.Empty)
            {
                if (p_dFlatAmount == NullDefault.DecimalDefault && p_dPercentage == NullDefault.DecimalDefault)
                {
                    objResult += DisplayMessage(@"INVALIDPenaltyPercentageFlatAmount", NullDefault.StringDefault);
                    bValid = false;
                }
                else
                {
                    if (p_dPercentage < NullDefault.DecimalDefault)
                    {
                        objResult += DisplayMessage(@"INVALIDPenaltyPercentage", NullDefault.StringDefault);
                        bValid = false;
                    }
                    if (p_dFlatAmount < NullDefault.DecimalDefault)
                    {
                        objResult += DisplayMessage(@"INVALIDPenaltyFlatAmount", NullDefault.StringDefault);
                        bValid = false;
                    }
                }
            }
            return bValid;
        }
        
        /// <summary>
        /// Runs the overlap check for today, then asks the detail component to clone itself and
        /// re-sort the tree, passing the default node name. On success it closes the modal with a
        /// Refresh.
        /// </summary>
        private Result CloneDetail (bool bUpdateNodeBeforeClone, ref IPenaltyTableDetail objPenaltyTableDetail)
        {
            Result objResult = Result.Success;
            bool bValidationOKToContinue = true;

            // The root key is passed with today's date to check that no node with this name and
            // branch already has an effective date that overlaps today. This happens before the
            // node is cloned.
            objResult += ValidateEffectiveDate(PenaltyTableRootNode.BranchKey, objPenaltyTableDetail.Branch, objPenaltyTableDetail.NodeName, ServerApplication.GetDateToday(), ref bValidationOKToContinue);

            if (objResult.IsSuccess)
            {
                // When the date check fails, ValidateEffectiveDate has already shown its message
                // and adds no error. The command then ends with the modal still open.
                if (bValidationOKToContinue)
                {
                    // bUpdateNodeBeforeClone tells the component whether to write the current
                    // values to the node before cloning. It is true only after a Yes answer in
                    // OnDetailClonePopupClose.
                    objResult += objPenaltyTableDetail.CloneNodeAndSortTree(bUpdateNodeBeforeClone, PenaltyTableDefaultNode.NodeName);

                    if (objResult.IsSuccess)
                    {
                        objResult += CloseModalView(true, "Refresh");
                    }
                    else
                    {
                        objResult += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Cound not clone the PenaltyTableDetail node in OnCloneDetail().");
                    }
                }
            }

            return objResult;
        }

        /// <summary>
        /// Asks the detail collection whether another node of the same penalty table, branch and
        /// name overlaps the given date. The penalty table key comes from the shared detail
        /// component. The first argument is PenaltyTableRootNode.BranchKey when cloning and the
        /// node's own detail key when saving.
        /// </summary>
        private Result ValidateEffectiveDate(int p_iPenaltyTableDetailKey, int p_iBranchKey, string p_sNodeName, DateTime p_dEffectiveDate, ref bool p_bValidatePageControls)
        {
            Result objResult = Result.Success;

            IPenaltyTableDetailCollection objPenaltyTableDetailColl = (IPenaltyTableDetailCollection)CompList.GetByID(m_PenaltyDETAILS);

            // Check for collection - Indicator for getting to Add Mode
            if (objPenaltyTableDetailColl != null)
            {
                bool bValidationFailed = false;

                objResult += objPenaltyTableDetailColl.ValidateNodeNameAndEffectiveDate(
                                        ((IPenaltyTableDetail)CompList.GetByID(m_PenaltyTableDETAIL)).PenaltyTable.PenaltyTableKey,
                                        p_iPenaltyTableDetailKey, p_iBranchKey, p_sNodeName, p_dEffectiveDate, 
                                        ref bValidationFailed);

                if (objResult.IsSuccess)
                {
                    // An overlap opens the ALREADYEXISTS message box and clears the caller's flag,
                    // but the Result stays a success. Callers must therefore check the flag and
                    // not only the Result.
                    if (bValidationFailed)
                    {
                        // We found an overlap trigger the error message
                        objResult += OpenMessageBox(ServerApplication.Strings.LoadLocalString("ALREADYEXISTSPenaltyTableDetail", this), CmdShowMessageBox.MessageBoxType.OK);
                        p_bValidatePageControls = false;
                    }
                }
                else
                {
                    objResult += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Unable to validate the node name and effective date in ValidateEffectiveDate().");
                }
            }
            else
            {
                objResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Unable to create PenaltyTableDetailCollection component in ValidateEffectiveDate().");
            }

            return objResult;
        }
        /// <summary>
        /// Runs the model-type check first and the effective-date check second. Both share the
        /// flag, so any step that clears it stops SavePenaltyDetail from updating.
        /// </summary>
        private Result ValidatePenaltyTableDetailNode (ref bool p_bValidatePageControls)
        {
            Result objResult = Result.Success;

            IPenaltyTableDetail objPenaltyTableDetail = (IPenaltyTableDetail)CompList.GetByID(m_PenaltyTableDETAIL);

            if (objPenaltyTableDetail != null)
            {
                if (objPenaltyTableDetail.NodeType == PenaltyModelType.Periodic)
                {
                    objResult += ValidatePeriodicPenaltyTypeNode(ref objPenaltyTableDetail, ref p_bValidatePageControls);
                }
                else if (objPenaltyTableDetail.NodeType == PenaltyModelType.Monthly)
                {
                    objResult += ValidateMonthlyPenaltyTypeNode(ref objPenaltyTableDetail, ref p_bValidatePageControls);
                }
                else if (objPenaltyTableDetail.NodeType == PenaltyModelType.OneTime)
                {
                    objResult += ValidateOneTimePenaltyTypeNode(ref objPenaltyTableDetail, ref p_bValidatePageControls);
                }
                else
                {
                    // A node type other than periodic, monthly or one-time is an error, and it
                    // also clears the flag so the save is blocked.
                    objResult += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Could not get the Penalty Model for the PenaltyTableDetail node in ValidatePenaltyTableDetailNode().");
                    p_bValidatePageControls = false;
                }

                if (p_bValidatePageControls == true)
                {
                    // The control is found by partial ID, and its value is compared as a string
                    // against NullDefault.StringDefault. The date checked is the one
                    // SavePenaltyDetail already copied onto the component.
                    string sCheckEffectiveDate = Converter.CastToString(GetControlValueContaining(m_EFFECTIVEDATEControl));
                    // An empty effective-date control gets a validation message and clears the
                    // flag, so SavePenaltyDetail does not save.
                    if (sCheckEffectiveDate != NullDefault.StringDefault)
                    {
                        objResult += ValidateEffectiveDate(objPenaltyTableDetail.PenaltyTableDetailKey, objPenaltyTableDetail.Branch, objPenaltyTableDetail.NodeName, objPenaltyTableDetail.EffectiveDate, ref p_bValidatePageControls);
                    }
                    else
                    {
                        objResult += Page.AddCommand(new CmdSetValidationMsg(GetDecoratedName(m_EFFECTIVEDATEControl), "Invalid Effective Date."));
                        p_bValidatePageControls = false;
                    }
                }
            }
            else
            {
                objResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Unable to retrieve RateTableDetail component from complist in DefaultSaveRule().");
            }

            return objResult;
        }

        private Result ValidatePeriodicPenaltyTypeNode (ref IPenaltyTableDetail p_objPenaltyTableDetail, ref bool p_bValidatePageControls)
        {
            Result objResult = Result.Success;

            return objResult;
        }

        private Result ValidateMonthlyPenaltyTypeNode (ref IPenaltyTableDetail p_objPenaltyTableDetail, ref bool p_bValidatePageControls)
        {
            Result objResult = Result.Success;

            return objResult;
        }

        private Result ValidateOneTimePenaltyTypeNode(ref IPenaltyTableDetail p_objPenaltyTableDetail, ref bool p_bValidatePageControls)
        {
            Result objResult = Result.Success;

            return objResult;
        }
        #endregion
        #region Grid Frequency Utility Functions

        //-----------------------------------------------------------------------------
        // Load Grid with Frequency Collection Information
        //-----------------------------------------------------------------------------
        private Result LoadCollectionForGrid(int p_nPenaltyTableDetailKey, PenaltyModelType p_enNodeType)
        {
            Result objResult = Result.Success;
            string sPage = NullDefault.StringDefault;

            // Initial frequencies are always loaded into the initial collection, whatever the node
            // type.
            IPenaltyTableFrequencyCollection objPenaltyTableFrequencyCollection = (IPenaltyTableFrequencyCollection)CompList.GetByID(m_PenaltyDetailFreqINITIALS);

            if (objPenaltyTableFrequencyCollection != null)
            {
                DBOperativeCollection operatives = new DBOperativeCollection();

                // Set which Penalty Table Collection to display
                operatives.Add(new IDOperativeByCommonID(m_sProductFamily, @"PenaltyTableFrequency.PenaltyTableDetail.PenaltyTableDetailKey", ComparisonOperator.Equal, p_nPenaltyTableDetailKey));
                // The filters select the rows of this detail key with frequency type "I".
                // LoadRecurringCollection uses "R" for the other list.
                operatives.Add(new IDOperativeByCommonID(m_sProductFamily, @"PenaltyTableFrequency.FrequencyType", ComparisonOperator.Equal, "I"));

                // SetOrderBy comes before Load so the rows arrive sorted by NumberOfDays
                // ascending. Enumeration of the collection, and so ReSortOrder, starts from this
                // order.
                objResult += objPenaltyTableFrequencyCollection.SetOrderBy("NumberOfDays", OrderByDirection.Ascending);
                objResult += objPenaltyTableFrequencyCollection.Load(operatives);

                if (objResult.IsSuccess)
                {
                    // The node type picks the sub-page. The default branch covers periodic and any
                    // other value, and it is the only branch that also loads the recurring rows.
                    switch (p_enNodeType)
                    {
                        case PenaltyModelType.Monthly:
                            sPage = m_PenaltyTableDETAIL_MONTHLYPage;
                            break;
                        case PenaltyModelType.OneTime:
                            sPage = m_PenaltyTableDETAIL_ONETIMEPage;
                            break;
                        default:
                            sPage = m_PenaltyTableDETAIL_PERIODICPage;
                            objResult += LoadRecurringCollection(p_nPenaltyTableDetailKey);
                            break;
                    }

                    // The chosen page is swapped into uccPeriodicInfo after the data loads.
                    // DisableDetailControls runs only when the swap succeeded.
                    objResult += SwapPageInContainer(m_NODEDETAILContainer, sPage);

                    if (objResult.IsSuccess)
                    {
                        objResult += DisableDetailControls();
                    }
                }
                else
                {
                    objResult += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error,
                                            "Could not load IPenaltyTableFrequencyCollection in LoadCollectionForGrid().");
                }
            }
            else
            {
                objResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                                        "NULL component IPenaltyTableFrequencyCollection in LoadCollectionForGrid().");
            }
            return objResult;
        }

        private Result LoadRecurringCollection(int p_nPenaltyTableDetailKey)
        {
            Result objResult = Result.Success;
            // Fills the recurring collection with rows of type "R" for the detail, ordered by
            // NumberOfDays ascending. A failed load adds a FAILEDLoad error on top of the load's
            // own result.
            IPenaltyTableFrequencyCollection objPenaltyTableFrequencyCollection = (IPenaltyTableFrequencyCollection)CompList.GetByID(m_PenaltyDetailFreqRECURRS);

            if (objPenaltyTableFrequencyCollection != null)
            {
                DBOperativeCollection operatives = new DBOperativeCollection();

                // Set which Penalty Table collection to display
                operatives.Add(new IDOperativeByCommonID(m_sProductFamily, @"PenaltyTableFrequency.PenaltyTableDetail.PenaltyTableDetailKey", ComparisonOperator.Equal, p_nPenaltyTableDetailKey));
                operatives.Add(new IDOperativeByCommonID(m_sProductFamily, @"PenaltyTableFrequency.FrequencyType", ComparisonOperator.Equal, "R"));

                objResult += objPenaltyTableFrequencyCollection.SetOrderBy("NumberOfDays", OrderByDirection.Ascending);
                objResult += objPenaltyTableFrequencyCollection.Load(operatives);

                if (!objResult.IsSuccess)
                {
                    objResult += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error,
                                            "Could not load IPenaltyTableFrequencyCollection in LoadRecurringCollection().");
                }
            }
            else
            {
                objResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                                        "NULL component IPenaltyTableFrequencyCollection in LoadRecurringCollection().");
            }
            return objResult;
        }

        private Result DisableDetailControls()
        {
            Result objResult = Result.Success;

            // For the default node the effective-date control is hidden. Other nodes keep their
            // controls as they are.
            IPenaltyTableDetail objPenaltyTableDetail = (IPenaltyTableDetail)CompList.GetByID(m_PenaltyTableDETAIL);

            //Original Detail Node Value Coming from GRID
            if (objPenaltyTableDetail != null)
            {
                if (objPenaltyTableDetail.NodeName.Equals(PenaltyTableDefaultNode.NodeName))
                {
                    objResult += SetControlAttribute(GetDecoratedName(m_EFFECTIVEDATEControl), "Visible", false);
                }
            }
            else
            {
                objResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
                                        "NULL PenaltyTableDetail component in DisableDetailControls().");
            }
            
            return objResult;
        }

        /// <summary>
        /// Copies one grid row into a frequency component. p_sColLead is the column prefix and
        /// p_nItemsInGrid is the sort order to store; for example, with prefix gcR the days come
        /// from gcRNumberOfDays.
        /// </summary>
        private Result SetFrequencyValues(IPenaltyTableFrequency p_oFreq, GridState.GridRow p_gRow, int p_nItemsInGrid, string p_sColLead)
        {
            Result objResult = Result.Success;

            p_oFreq.NumberOfDays = Converter.CastToInt(p_gRow.Cells[p_sColLead + "NumberOfDays"].Value);
            // The percentage and flat amount are cast directly from the cell, so the cell must
            // hold a boxed decimal; any other type, including null, throws. Earlier,
            // ValidateGridEntry read the same cells with Convert.ToDecimal.
            p_oFreq.PenaltyPercentage = (decimal)p_gRow.Cells[p_sColLead + "PenaltyPercentage"].Value;

            //If Model type is OneTime, retrieve the FlatEntry
            if (p_oFreq.PenaltyTableDetail.NodeType == PenaltyModelType.OneTime)
            {
                p_oFreq.FlatAmount = (decimal)p_gRow.Cells[p_sColLead + "PenaltyFlat"].Value;
            }

            // The PenaltyType cell text must match a PenaltyInterest member name, or Enum.Parse
            // throws.
            p_oFreq.PenaltyType = (PenaltyInterest)Enum.Parse(typeof(PenaltyInterest), Converter.CastToString(p_gRow.Cells[p_sColLead + "PenaltyType"].Value));
            p_oFreq.SortOrder = p_nItemsInGrid;


            // The formula is parsed last because a valid formula sets PenaltyPercentage to
            // NullDefault.DecimalDefault, overriding the value copied above.
            objResult += ParsePenaltyFormula(Converter.CastToString(p_gRow.Cells[p_sColLead + "Formula"].Value), ref p_oFreq);
            

            return objResult;
        }

        //-----------------------------------------------------------------------------
        // Return the New SortOrder either from collection (max +1)
        //-----------------------------------------------------------------------------
        private Result GetFrequencySortOrder(ref int p_iItemsInGrid, string p_sGridID)
        {
            Result objResult = Result.Success;

            // The next sort order is the collection count plus one, so an empty collection gives 1
            // and five items give 6. If the collection is missing, NullDefault.IntDefault is
            // returned along with an error.
            int nNextSortNumber = NullDefault.IntDefault;
            IPenaltyTableFrequencyCollection objPenaltyTableDetailFreqCollection = (IPenaltyTableFrequencyCollection)CompList.GetByID(p_sGridID);

            if (objPenaltyTableDetailFreqCollection != null)
            {
                nNextSortNumber = objPenaltyTableDetailFreqCollection.Count + 1;
            }
            else
            {
                objResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Unable get PenaltyTableFrequencyCollection component in GetFrequencySortOrder().");
            }

            p_iItemsInGrid = nNextSortNumber;

            return objResult;
        }
        #endregion

        #region Validation of Frequency Functions

        //-----------------------------------------------------------------------------
        // Validate Frequency By Type
        //-----------------------------------------------------------------------------
        private bool ValidateFrequencyByType(IPenaltyTableFrequency p_oFreq, PenaltyModelType p_eNodeType)
        {
            Result objResult = Result.Success;
            // This flag starts as true, and only the monthly or one-time validators can clear it,
            // so periodic and other node types always pass. The Results built here stay local, and
            // callers see only the bool.
            bool bValidated = true;

            if (p_oFreq != null)
            {
                if (p_eNodeType == PenaltyModelType.Monthly)
                {
                    objResult += ValidateMonthlyType(ref p_oFreq, ref bValidated);
                }
                else if (p_eNodeType == PenaltyModelType.OneTime)
                {
                    objResult += ValidateOneTimeType(ref p_oFreq, ref bValidated);
                }
            }
            else
            {
                objResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "NULL component PenaltyTableFrequency in ValidateFrequencyByType().");
            }

            
            return bValidated;
        }

        //-----------------------------------------------------------------------------
        // Validation rules for Monthly Type
        //-----------------------------------------------------------------------------
        private Result ValidateMonthlyType(ref IPenaltyTableFrequency p_oFreq, ref bool p_bValidates)
        {
            Result objResult = Result.Success;
            decimal dTotalPercent = NullDefault.DecimalDefault;

            bool bValid = true;
            // Sums the percentages of every initial frequency except the one sharing this
            // frequency's key, then adds this frequency's own percentage. A total above 1 is
            // rejected with a message on the initial grid's percentage column.
            IPenaltyTableFrequencyCollection objPenaltyTableDetailFreqCollection = (IPenaltyTableFrequencyCollection)CompList.GetByID(m_PenaltyDetailFreqINITIALS);

            if (objPenaltyTableDetailFreqCollection != null)
            {
                // Iterate through collection of Frequencies, sum all Initial percentages (but skip this one..also make sure IF criteria)
                foreach (IPenaltyTableFrequency objFrequency in objPenaltyTableDetailFreqCollection)
                {
                    // Skipping by key keeps an edited row from being counted with both its old and
                    // its new percentage.
                    if (objFrequency.PenaltyTableFrequencyKey != p_oFreq.PenaltyTableFrequencyKey)
                    {
                        dTotalPercent += objFrequency.PenaltyPercentage;
                    }
                }
            }
            else
            {
                objResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Unable get PenaltyTableFrequencyCollection component in ValidateMonthlyType().");
            }

            // Only the initial collection is summed, even when the row under check came from the
            // recurring grid. For example, stored rows of 0.40 and 0.50 plus a new 0.20 add 1.10
            // to the starting value NullDefault.DecimalDefault.
            dTotalPercent += p_oFreq.PenaltyPercentage;
            if (dTotalPercent > 1)
            {
                objResult += DisplayMessage(@"PERCENTExceedsMax", m_PERCENTInitial);
                bValid = false;
            }
            p_bValidates = bValid;
            return objResult;
        }

        //-----------------------------------------------------------------------------
        // Validation rules for OneTime Type
        //-----------------------------------------------------------------------------
        private Result ValidateOneTimeType(ref IPenaltyTableFrequency p_oFreq, ref bool p_bValidates)
        {
            Result objResult = Result.Success;
            int nPenCount = NullDefault.IntDefault;
            int nInterCount = NullDefault.IntDefault;
            bool bValid = true;

            // Counts initial frequencies by kind, interest or not, skipping the entry with this
            // frequency's key, and then counts this one. Each counter starts at
            // NullDefault.IntDefault, and if either ends above 1 the ONEPenaltyInterest message is
            // shown and the frequency fails.
            IPenaltyTableFrequencyCollection objPenaltyTableDetailFreqCollection = (IPenaltyTableFrequencyCollection)CompList.GetByID(m_PenaltyDetailFreqINITIALS);

            if (objPenaltyTableDetailFreqCollection != null)
            {
                // Iterate collection of Frequencies, count types, but skip current one
                foreach (IPenaltyTableFrequency objFrequency in objPenaltyTableDetailFreqCollection)
                {
                    if (objFrequency.PenaltyTableFrequencyKey != p_oFreq.PenaltyTableFrequencyKey)
                    {
                        if (objFrequency.PenaltyType == PenaltyInterest.IsInterest)
                        {
                            nInterCount++;
                        }
                        else
                        {
                            nPenCount++;
                        }
                    }
                }
            }
            else
            {
                objResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Unable get PenaltyTableFrequencyCollection component in ValidateOneTimeType().");
            }

            // count the passed type
            if (p_oFreq.PenaltyType == PenaltyInterest.IsInterest)
            {
                nInterCount++;
            }
            else
            {
                nPenCount++;
            }

            // Validate counters
            if (nPenCount > 1 || nInterCount > 1)
            {
                objResult += DisplayMessage("ONEPenaltyInterest", NullDefault.StringDefault);
                bValid = false;
            }

            p_bValidates = bValid;
            return objResult;
        }
        #endregion

        #region Frequency Removal Functions

        private bool ValidateForRemoval(int p_nFreqKey)
        {
            Result objResult = Result.Success;
            bool breturn = true;

            // A key equal to NullDefault.IntDefault skips every check and is allowed. Otherwise
            // the frequency component registered under PenaltyTableFrequency is reloaded with this
            // key, which overwrites whatever it held. If the stage collection then counts above
            // NullDefault.IntDefault, FREQISUSED is shown and removal is refused.
            if (p_nFreqKey != NullDefault.IntDefault)
            {
                IPenaltyTableFrequency objPenaltyTableDetailFreq = (IPenaltyTableFrequency)CompList.GetByID(m_PenaltyDetailFREQ);
                ILineItemPenaltyStageCollection objLineItemPenaltyStageColl = (ILineItemPenaltyStageCollection)NewComponent(m_PenaltyTableLIPSMoniker, CurrentUser);
                if (objPenaltyTableDetailFreq != null && objLineItemPenaltyStageColl != null)
                {
                    objPenaltyTableDetailFreq.PenaltyTableFrequencyKey = p_nFreqKey;

                    objResult += objPenaltyTableDetailFreq.LoadByKey();

                    if (objResult.IsSuccess && !objResult.IsNoDataFound)
                    {
                        objResult += objLineItemPenaltyStageColl.LoadPenaltyTableFrequencies(p_nFreqKey);

                        if (objLineItemPenaltyStageColl.Count > NullDefault.IntDefault)
                        {
                            objResult += DisplayMessage("FREQISUSED", NullDefault.StringDefault);
                            breturn = false;
                        }
                    }
                    else
                    {
                        objResult += new Result(this, ResultCodesApplet.NOTFOUNDData, ResultSeverity.Error, "Counld not find PenaltyFerquency record in RemoveFrequencyItem().");
                    }
                }
                else
                {
                    objResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Unable to retrieve PenaltyFerquency component from complist in RemoveFrequencyItem().");
                }
            }
            return breturn;
        }

        private Result ValidateRemoveFrequencyItem(int p_nItemKey, string p_sCollectionID)
        {
            Result objResult = Result.Success;

            IPenaltyTableFrequencyCollection objPenaltyTableDetailFreqCollection = (IPenaltyTableFrequencyCollection)CompList.GetByID(p_sCollectionID);

            if (objPenaltyTableDetailFreqCollection != null)
            {
                // When ValidateForRemoval refuses, removal is skipped without adding an error, and
                // the message it showed is the only feedback.
                if (ValidateForRemoval(p_nItemKey))
                {
                    // Get the selected piece to be removed
                    IComponent objCompBase = null;
                    
                    objResult += objPenaltyTableDetailFreqCollection.FindByKey(p_nItemKey, out objCompBase);

                    if (objResult.IsSuccess && !objResult.IsNoDataFound)
                    {
                        // Create a temporary record to cascade the deletion
                        IPenaltyTableFrequency objPenaltyTableDetailFreq = (IPenaltyTableFrequency)NewComponent(m_PenaltyTableFREQMoniker, CurrentUser);
                        // Delete runs on the new component filled by CopyFrom, after the entry has
                        // left the collection. If RemoveByKey fails, Delete is not called.
                        objResult += objPenaltyTableDetailFreq.CopyFrom((IPenaltyTableFrequency)objCompBase);

                        if (objResult.IsSuccess)
                        {
                            // Remove the item from the collection
                            objResult += objPenaltyTableDetailFreqCollection.RemoveByKey(p_nItemKey);

                            if (objResult.IsSuccess)
                            {
                                // Call the component to cascade the deleting of information involved
                                objResult += objPenaltyTableDetailFreq.Delete();
                            }
                            else
                            {
                                objResult += new Result(this, ResultCodesApplet.NOTFOUNDData, ResultSeverity.Error, "Unable to remove component from PenaltyTableFrequencyCollection in ValidateRemoveFrequencyItem().");
                            }
                        }
                    }
                    else
                    {
                        objResult += new Result(this, ResultCodesApplet.NOTFOUNDData, ResultSeverity.Error, "Unable to find component PenaltyTableFrequency in ValidateRemoveFrequencyItem().");
                    }
                }
            }
            else
            {
                objResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "NULL component PenaltyTableFrequencyCollection in ValidateRemoveFrequencyItem");
            }
            return objResult;
        }

        /// <summary>
        /// Renumbers every frequency left in the collection in enumeration order, starting at
        /// NullDefault.IntDefault plus one, and saves each one. A failed update adds an error but
        /// the loop carries on, so three remaining items always get three consecutive sort orders
        /// in memory.
        /// </summary>
        private Result ReSortOrder(string p_sCollectionID)
        {
            Result objResult = Result.Success;

            int iSortOrder = NullDefault.IntDefault;
            IPenaltyTableFrequencyCollection objPenaltyTableDetailFreqCollection = (IPenaltyTableFrequencyCollection)CompList.GetByID(p_sCollectionID);
            
            if (objPenaltyTableDetailFreqCollection != null)
            {
                foreach (IPenaltyTableFrequency objTableDetailFreq in objPenaltyTableDetailFreqCollection)
                {
                    iSortOrder++;
                    objTableDetailFreq.SortOrder = iSortOrder;
                    
                    Result objUpdateResult = objTableDetailFreq.Update();
                    objResult += objUpdateResult;
                    
                    if (!objUpdateResult.IsSuccess)
                    {
                        objResult += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
                                                 "Unable to update PenaltyFerquency record in ReSortOrder().");
                    }
                }
            }
            else
            {
                objResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Unable get PenaltyTableFrequencyCollection component in ReSortOrder().");
            }

            return objResult;
        }


        #endregion

        // ------------------------------------
        // The More Generic Page Changer
        // ------------------------------------
        #region Page Input Swapping for Tables 2nd level is GRID
        private Result SwapPageInContainer(string p_sUCC, string p_sPageName)
        {
            Result objResult = Result.Success;

            // The page name is resolved under PagePath before swapping, so
            // PenaltyTableDetailMonthly.ascx becomes PagePath/PenaltyTableDetailMonthly.ascx
            // inside the given container.
            objResult += SwapView(p_sUCC, PagePath + @"/" + p_sPageName);

            return objResult;
        }
        #endregion

        // ------------------------------------
        // Additions for Formula Popup and Parsing
        // ------------------------------------
        #region Parse Formula
        private Result ParsePenaltyFormula(string p_sFormulaName, ref IPenaltyTableFrequency p_objFreqType)
        {
            Result objResult = Result.Success;

            if (p_objFreqType != null)
            {
                // A blank or whitespace-only name clears any formula on the frequency. Otherwise
                // the name is resolved through AppletUtilities.ValidateFormula, with the same
                // moniker and event name the popup was opened with.
                if (p_sFormulaName.Trim().Length > 0)
                {
                    int iParseKey = NullDefault.IntDefault;
                    string sParseDispName = NullDefault.StringDefault;

                    AppletUtilities objAppletUtilities = new AppletUtilities();

                    objResult += objAppletUtilities.ValidateFormula(CurrentUser, m_PenaltyTableFREQMoniker,m_EVTNAME, p_sFormulaName, out iParseKey, out sParseDispName);

                    if (objResult.IsSuccess)
                    {
                        // Only a returned key above 1 is accepted. It sets the handler key and
                        // display name and resets the percentage to NullDefault.DecimalDefault.
                        // Any other key queues an Invalid Formula Name message on the formula
                        // column of the grid that matches FrequencyType, without adding an error
                        // to the result.
                        if (iParseKey > 1)
                        {
                            p_objFreqType.Formula.HandlerKey = iParseKey;
                            p_objFreqType.Formula.HandlerDisplayName = sParseDispName;
                            p_objFreqType.PenaltyPercentage = NullDefault.DecimalDefault;
                        }
                        else
                        {
                            if (PenaltyFrequencyType.Initial == p_objFreqType.FrequencyType)
                            {
                                objResult += Page.AddCommand(new CmdSetValidationMsg(GetDecoratedName(m_FORMULAInitial), "Invalid Formula Name."));
                            }
                            else
                            {
                                objResult += Page.AddCommand(new CmdSetValidationMsg(GetDecoratedName(m_FORMULARecurring), "Invalid Formula Name."));
                            }
                        }
                    }
                    else
                    {
                        objResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Could not validate the formula name in ParsePenaltyFormula().");
                    }
                }
                else
                {
                    objResult += p_objFreqType.Formula.Clear();
                }
            }
            else
            {
                objResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Null PENALTYTABLEDETAILFREQ component in CompList in ParsePenaltyFormula().");
            }
            return objResult;
        }
        #endregion

        // ------------------------------------
        // Error Condition Display
        // ------------------------------------
        #region Display Message
        private Result DisplayMessage(string p_strMsgID, string p_strControlID)
        {
            Result objResult = Result.Success;
            string strMsg = NullDefault.StringDefault;

            // Load Validation Message from Resource File
            objResult += ServerApplication.Strings.LoadLocalString(ref strMsg, this, p_strMsgID);

            // An empty control ID, equal to NullDefault.StringDefault, opens an OK message box.
            // Any other ID is decorated and gets an inline validation message, as
            // ValidateMonthlyType does with the grid!column address of the percentage column.
            if(objResult.IsSuccess)
            {
                // Check for Global Messagebox or Control Validation(via validation error)
                if (p_strControlID.Equals(NullDefault.StringDefault))
                {
                    objResult += OpenMessageBox(strMsg, CmdShowMessageBox.MessageBoxType.OK);
                }
                else
                {
                    objResult += Page.AddCommand(new CmdSetValidationMsg(GetDecoratedName(p_strControlID), strMsg));
                }

                if (!objResult.IsSuccess)
                {
                    objResult += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Display Message failed in DisplayMessage().");
                }
            }
            else
            {
                objResult += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Unable to read resource file in DisplayMessage().");
            }

            return objResult;
        }

        #endregion
    }
}
