using System;
using System.Data;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;
using Welririx.Core.Data;

namespace Welririx.Billing
{
	/// <summary>
	/// ManagePenaltyTableDetailApplet manages the tree of penalty codes, penalty tables and penalty table details.
	/// </summary>
	public class ManagePenaltyTableDetailApplet : VisualApplet
	{
		/// <summary>
		/// Constants for product family
		/// </summary>
		private const string m_sProductFamily = "Billing";
		public struct ResultCodesApplet
		{
			//if Business method fail		
			public const long NULLComponent		= 0;
			public const long NOTreeState		= 1;
			public const long FAILEDLoad		= 2;
			public const long NOTFOUNDData		= 3;
			public const long FAILEDOperation	= 4;
			//when cannot find control
			public const long NOControlFound	= 5;
		}  
		//Not Used to verify weather the UI XML is getting a reference to Billing
		private const string m_BILLING_ProductFamily = "Billing";

		/// <summary>
		/// Constants for the session variables at the applet level.
		/// </summary>
		private const string m_PenaltyCODE			= "PenaltyCode";
		private const string m_PenaltyCODES			= "PenaltyCodeCollection";
		private const string m_PenaltyTABLE			= "PenaltyTable";
		private const string m_PenaltyTABLES		= "PenaltyTableCollection";
		private const string m_PenaltyTableDETAIL	= "PenaltyTableDetail";
		private const string m_PenaltyDETAILS		= "PenaltyTableDetailCollection";
		private const string m_PenaltyDetailFREQ	= "PenaltyTableFrequency";
		private const string m_PenaltyDetailFreqINITIALS	= "PenaltyTableFrequencyInitialCollection";
		private const string m_PenaltyDetailFreqRECURRS		= "PenaltyTableFrequencyRecurrCollection";

		/// <summary>
		/// Constants for monikers
		/// </summary>
		private const string m_PenaltyCodeMoniker			= "Welririx.Billing.PenaltyCode";
		private const string m_PenaltyCodeSMoniker			= "Welririx.Billing.PenaltyCodeCollection";
		private const string m_PenaltyTableMoniker			= "Welririx.Billing.PenaltyTable";
		private const string m_PenaltyTableSMoniker			= "Welririx.Billing.PenaltyTableCollection";
		private const string m_PenaltyTableDETAILMoniker		= "Welririx.Billing.PenaltyTableDetail";
		private const string m_PenaltyTableDETAILSMoniker		= "Welririx.Billing.PenaltyTableDetailCollection";
		private const string m_PenaltyTableFREQMoniker			= "Welririx.Billing.PenaltyTableFrequency";
		private const string m_PenaltyTableFREQSMoniker			= "Welririx.Billing.PenaltyTableFrequencyCollection";

		//for checking if code is used
		private const string m_LineItemSETUPSMoniker			= "Welririx.Billing.LineItemSetupCollection";

		/// <summary>
		/// Constants for the Applet IDs for child applgets.
		/// </summary>
		private const string m_PenaltyTable_CODEApplet			= "Welririx.Billing.PenaltyCodeApplet";
		private const string m_PenaltyTable_TABLEApplet			= "Welririx.Billing.PenaltyTableApplet";
		private const string m_PenaltyTableDETAIL_CREATEApplet	= "Welririx.Billing.PenaltyTableCreateDetailApplet";
		private const string m_PenaltyTable_DETAILApplet		= "Welririx.Billing.PenaltyTableDetailApplet";
		private const string m_PenaltyDETAILFREQ_FORMULAApplet	= "Welririx.Billing.PenaltyTableFormulaPopupApplet";
		private const string m_PenaltyTableDETAIL_SELECTApplet	= "Welririx.Billing.PenaltyTableSelectDetailApplet";

		//Constants for Controls
		private const string m_TREEControl						= "trPenaltyTableTree";
		private const string m_NODEDETAILContainer				= "uccDetailInfo";
		private const string m_CODEControl						= "ebPenaltyCode";
		private const string m_DESCRIPTIONControl				= "ebDescription";
		private const string m_EFFECTIVEDATEControl				= "ebEffectiveDate";
		private const string m_DAILYINTERESTControl				= "cbIsDailyInterest";
		private const string m_MAXAMOUNTControl					= "ebMaxAmount";
		private const string m_MINAMOUNTControl					= "ebMinAmount";

		/// <summary>
		/// Constants for the grid controls in the applet UI XML.
		/// </summary>
		private const string m_InitialDETAILFREQ_GRIDControl	= "gdInitialPenaltyTableFreq";
		private const string m_RecurringDETAILFREQ_GRIDControl	= "gdRecurringPenaltyTableFreq";
		//column heading for the grid of initial details pages.
		private const string m_FORMULAInitial					= "gdInitialPenaltyTableFreq!gcFormula";
		//column heading for the grid of recurring details pages.
		private const string m_FORMULARecurring					= "gdRecurringPenaltyTableFreq!gcFormula";
		private const string m_PERCENTInitial					= "gdInitialPenaltyTableFreq!gcPenaltyPercentage";
		private const string m_TYPEInitial						= "gdInitialPenaltyTableFreq!gcPenaltyType";

		//Constants for nav bar
		private const string m_NAVBAR							= "ManageNavBar";
		private const string m_DetailGROUPAREA					= "gaPenaltyDetailInformation";

		//Constants for state variables
		private const string m_SVPenaltyCode					= "PenaltyCode";
		private const string m_SVPenaltyTable					= "PenaltyTable";
		private const string m_SVNodeID							= "NodeID";
		private const string m_SVYear							= "Eff";
		private const string m_SVPenaltyMode					= "PenaltyCodeMode";

		//Constants for Pages
		private const string m_PenaltyTable_MANAGEPage			= "ManagePenaltyTableDetail.aspx";
		private const string m_PenaltyTable_CODEINFOPage		= "PenaltyCodeInfo.ascx";
		private const string m_PenaltyTable_TABLEINFOPage		= "PenaltyTableInfo.ascx";
		private const string m_PenaltyTableDETAIL_BLANKPage		= "PenaltyTableBlank.ascx";
		private const string m_PenaltyTableDETAIL_PERIODICPage	= "PenaltyTableDetailPeriodic.ascx";
		private const string m_PenaltyTableDETAIL_MONTHLYPage	= "PenaltyTableDetailMonthly.ascx";
		private const string m_PenaltyTableDETAIL_ONETIMEPage	= "PenaltyTableDetailOneTime.ascx";

		// dimensions of the window
		private const int m_WIDTH = 850;
		private const int m_HEIGHT = 700;
		private const string m_TITLE = "Penalty Table Setup";

		//for processing
		private const string m_ACCOUNTADDRESSElement			= "PenaltyInfo";
		//NodeType and Mode variable
		private int m_nPenaltyNodeType								= NullDefault.IntDefault;
		private int m_nPenaltyCodeKey								= NullDefault.IntDefault;
		private int m_nPenaltyTableKey								= NullDefault.IntDefault;
		private string m_sPenaltyCode								= NullDefault.StringDefault;
		private string m_sPenaltyDescription						= NullDefault.StringDefault;

		protected override string PageUrl
		{
			get
			{
				return base.PagePath + "/" + m_PenaltyTable_MANAGEPage;
			}
		}
		protected string PenaltyCode
		{
			get { return m_sPenaltyCode; }
			set { m_sPenaltyCode = value; }
		}
		protected string PenaltyDescription
		{
			get { return m_sPenaltyDescription; }
			set { m_sPenaltyDescription = value; }
		}
		protected int PenaltyNodeType
		{
			get { return m_nPenaltyNodeType; }
			set { m_nPenaltyNodeType = value; }
		}
		protected int PenaltyCodeKey
		{
			get { return m_nPenaltyCodeKey; }
			set { m_nPenaltyCodeKey = value; }
		}
		protected int PenaltyTableKey
		{
			get { return m_nPenaltyTableKey; }
			set { m_nPenaltyTableKey = value; }
		}

		/// <summary>
		/// These values are stored as int in PenaltyNodeType and cast back. The numbering must stay
		/// in step with any stored value.
		/// </summary>
		private enum TreeNodeType
		{
			Root			= 1,
			Code			= 2,
			Table			= 3,
			Detail			= 4
		}

		private enum Penalty_MODE
		{
			Add				= 1,
			Edit			= 2
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public ManagePenaltyTableDetailApplet()
		{
		}

		/// <summary>
		/// Override the SetDefaultValues method to get a reference to the Component.
		/// </summary>
		/// <returns>Result</returns>
		protected override Result SetDefaultValues()
		{
			Result result = Result.Success;

			result += base.SetDefaultValues();

			if(result.IsSuccess)
			{
				// for IPenaltyCode
				IPenaltyCode penCode = (IPenaltyCode)this.NewComponent(m_PenaltyCodeMoniker, base.CurrentUser);

				if(penCode!=null)
					CompList.Add(penCode,  m_PenaltyCODE);

				// for IPenaltyCodeCollection
				IPenaltyCodeCollection penCodeS = this.NewComponent( m_PenaltyCodeSMoniker, base.CurrentUser ) as IPenaltyCodeCollection;
			
				if( penCodeS != null )				
					CompList.Add( penCodeS, m_PenaltyCODES );


				// for IPenaltyTable
				IPenaltyTable penTable = (IPenaltyTable)this.NewComponent(m_PenaltyTableMoniker, base.CurrentUser);

				if(penTable!=null)
					CompList.Add(penTable,  m_PenaltyTABLE );

				// for IPenaltyTableCollection
				IPenaltyTableCollection penTableS = this.NewComponent( m_PenaltyTableSMoniker, base.CurrentUser ) as IPenaltyTableCollection;
			
				if( penTableS != null )				
					CompList.Add( penTableS, m_PenaltyTABLES );


				// for IPenaltyTableDetail
				IPenaltyTableDetail penDetail = (IPenaltyTableDetail)this.NewComponent(m_PenaltyTableDETAILMoniker, base.CurrentUser);

				if(penDetail != null)
					CompList.Add( penDetail, m_PenaltyTableDETAIL );

				// for IPenaltyTableDetailCollection
				IPenaltyTableDetailCollection penDetailS = this.NewComponent( m_PenaltyTableDETAILSMoniker, base.CurrentUser ) as IPenaltyTableDetailCollection;
			
				if( penDetailS != null )				
					CompList.Add( penDetailS, m_PenaltyDETAILS );

				// for IPenaltyTableFrequency
				IPenaltyTableFrequency penFreq = (IPenaltyTableFrequency)this.NewComponent(m_PenaltyTableFREQMoniker, base.CurrentUser);

				if(penFreq != null)
					CompList.Add( penFreq, m_PenaltyDetailFREQ );

				// for Initial IPenaltyTableFrequencyCollection
				IPenaltyTableFrequencyCollection penFreqI = (IPenaltyTableFrequencyCollection)this.NewComponent(m_PenaltyTableFREQSMoniker, base.CurrentUser);

				if(penFreqI != null)
					CompList.Add( penFreqI, m_PenaltyDetailFreqINITIALS );

				// for Recurring IPenaltyTableFrequencyCollection
				IPenaltyTableFrequencyCollection penFreqR = (IPenaltyTableFrequencyCollection)this.NewComponent(m_PenaltyTableFREQSMoniker, base.CurrentUser);

				if(penFreqR != null)
					CompList.Add( penFreqR, m_PenaltyDetailFreqRECURRS );

			}

			return result;
		}

		/// <summary>
		///  Clean up properties that would have been added to session.
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			ClearStateValue(m_SVPenaltyTable);
			ClearStateValue(m_SVNodeID);
			ClearStateValue(m_SVYear);
			ClearStateValue(m_SVPenaltyCode);
			ClearStateValue(m_SVPenaltyMode);
			base.CleanUpStateSettings();
		}

		/// <summary>
		/// Initializes the View by Setting Page URL
		/// </summary>
		/// <returns>Success</returns>
		public override Result InitView()
		{
			Result result = Result.Success;

			if(result.IsSuccess)
			{
				result += SetViewPage(PageUrl);
			}

			return result;
		}

		/// <summary>
		/// Opens the screen as a modal window. A table key passed in is stored so that later
		/// actions start from that table. NullDefault.IntDefault stores nothing.
		/// </summary>
		public Result InitView(int p_iPenaltyTableKey)
		{
			Result result = Result.Success;

			result += OpenModalWindow(this.PageUrl, m_WIDTH, m_HEIGHT, m_TITLE);

			//for detail creation through billing contract
			if (result.IsSuccess)
			{
				if (p_iPenaltyTableKey != NullDefault.IntDefault)
				{
					SaveStateValue(m_SVPenaltyTable, p_iPenaltyTableKey);
				}
			}
			return result;
		}

		/// <summary>
		/// Primary display loaded first time when the page is accessed. Override the InitView to 
		/// set the page and set the Tab title
		/// </summary>
		/// <returns>Success</returns>
		protected override Result InitialLoad()
		{
			Result result = Result.Success;

			result += base.InitialLoad();		

			if(result.IsSuccess)
			{
				//This code will set the tab title
				result += SetViewTabTitle( ServerApplication.Strings.LoadLocalString(m_PenaltyTABLE, this) );

				//load the tree based on penalty codes
				if (result.IsSuccess)
				{
					// The tree loads only after the tab title is set successfully. The blank
					// detail page is swapped in either way.
					result += LoadTree();
				}

				//change navigation bar
				result += SwapBlank();
			}
			return result;
		}

		/// <summary>
		/// As user clicks on any node to expand, the respective children are gotten from client
		/// and added to the node populating the entire tree
		/// Supports Lazy Loading
		/// </summary>
		/// <returns>Success</returns>
		public Result OnExpandNode()
		{
			Result result = Result.Success;

			//get the selected node
			result += GetSelectedNodeTypeAndKey();

			if (result.IsSuccess)
			{
				string strNodeId = Converter.CastToString(GetStateValue(m_SVNodeID));

				// Code nodes load their tables. Every other type, including root, is treated as a
				// table or detail and loads the detail children of the table in state.
				TreeNodeType iSelNodeType = (TreeNodeType) PenaltyNodeType;
		
				switch (iSelNodeType)
				{	
					case TreeNodeType.Code:

						//if the selected node is penalty code; load tables
						result += LoadPenaltyTables (strNodeId);

						break;

					default:

						//if the selected node is penalty table or penalty detail; load the children
						result += LoadChildrenForNode(Converter.CastToInt(GetStateValue(m_PenaltyTABLE)), strNodeId);

						break;
				}
			}
			return result;
		}

		/// <summary>
		/// Used to display additional info about the node clicked
		/// </summary>
		/// <returns>Success</returns>
		public Result OnClickNode()
		{
			Result result = Result.Success;

			//get the selected node
			result += GetSelectedNodeTypeAndKey();

			if (result.IsSuccess)
			{
				//get model type during display.
				PenaltyModelType pmNodeType;

				// Clicking the root shows the blank page. Each other type shows its own read-only
				// view.
				switch ((TreeNodeType) PenaltyNodeType)
				{
					case TreeNodeType.Root:

						//show the root selection
						result += SwapBlank();

						break;

					case TreeNodeType.Code:

						//show the info of code
						result += ShowPenaltyCode ();
						
						break;

					case TreeNodeType.Table:

						//show the info of table
						result += ShowPenaltyTable ();
						
						break;

					default:

						//show the info of selected node (detail)
						result += ShowPenaltyDetail(out pmNodeType);
						
						break;
				}
			}
			return result;
		}

		#region *** functions for tree ***

		/// <summary>
		/// This gets the penalty tree | penalty code --> penalty table -->penalty detail
		/// </summary>
		/// <returns>Success</returns>
		private Result LoadTree()
		{
			Result result = Result.Success;

			//Load from penalty codes
			result += LoadPenaltyCodes();

			//add root clickable node
			if (result.IsSuccess)
			{
				// The root node receives only the create-code menu item.
				result += ResetContextMenu(PenaltyTableRootNode.NodeID, NullDefault.StringDefault, NullDefault.StringDefault, false, NullDefault.IntDefault);
			}
			return result;
		}

		private Result LoadPenaltyCodes()
		{
			Result result = Result.Success;

			IPenaltyCodeCollection penCodeS;

			penCodeS = (IPenaltyCodeCollection)this.CompList.GetByID(m_PenaltyCODES);
			
			if (penCodeS != null)
			{
				//load from database
				result += penCodeS.Load();
				
				//at the start the root will be blank
				if (result.IsSuccess)
				{
					// The root is reset before the codes are re-added. This keeps a reload from
					// duplicating code nodes.
					result += this.Page.AddCommand(new CmdResetNode(m_TREEControl, PenaltyTableRootNode.NodeID));
				
					// Each call overwrites PenaltyCode and PenaltyDescription, so after the loop
					// they hold the last code. AddSelectedItemAsNode reads PenaltyCode for the
					// node label.
					foreach (IPenaltyCode penCode in penCodeS)					
						result += LoadTreeAndPenaltyCode (penCode.PenaltyCodeKey, penCode.Code, penCode.Description);
				}
				else
					result += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error,
						ServerApplication.Strings.LoadLocalString("LoadPenaltyCodesUnabletoLoadPenaltyCodes", this));
			}
			else
				result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
					ServerApplication.Strings.LoadLocalString("LoadPenaltyCodesUnabletoCreateCollection", this));

			return result;
		}
		
		/// <summary>
		/// Adds penalty code nodes to the root
		/// </summary>
		/// <param name="p_iPenaltyCodeKey">PenaltyCode Key</param>
		/// <returns>Success</returns>
		private Result LoadTreeAndPenaltyCode (int p_iPenaltyCodeKey, string p_sPenaltyCode, string p_sDescription)
		{
			Result result = Result.Success;
			
			PenaltyCode = p_sPenaltyCode;
			PenaltyDescription = p_sDescription;

			string strCodeNodeID = PenaltyTableRootNode.NodeCodeID + ":" + p_iPenaltyCodeKey;

			result += InitalTreeLoad (p_iPenaltyCodeKey, strCodeNodeID);
			if (result.IsSuccess)
				result += SwapBlank();

			return result;
		}

		private Result LoadPenaltyTables (string p_sNodeID)
		{
			Result result = Result.Success;

			// The code key comes from state, not from p_sNodeID. GetSelectedNodeTypeAndKey or
			// ExpandTree must have stored it first. A key of zero or less loads nothing and still
			// succeeds.
			int iPenaltyCodeKey = Converter.CastToInt(GetStateValue(m_PenaltyCODE));

			if (iPenaltyCodeKey > 0)
			{
				IPenaltyCode penCode = (IPenaltyCode)this.CompList.GetByID(m_PenaltyCODE);

				if (penCode != null)
				{
					penCode.PenaltyCodeKey = iPenaltyCodeKey;
					result += penCode.LoadByKey();
				
					if (result.IsSuccess)
					{
						foreach(IPenaltyTable penTable in penCode.PenaltyTables)						
							result += LoadTablesToTree(p_sNodeID, penCode.PenaltyTables.Count, penTable);
					}
					else
						result += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error,
							ServerApplication.Strings.LoadLocalString("LoadPenaltyTablesUnableLoadPenaltyTables", this) );
				}
				else
					result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
						ServerApplication.Strings.LoadLocalString("LoadPenaltyTablesUnabletoCreateCollection", this));
			}
			return result;
		}

		/// <summary>
		/// Adds penalty table nodes to the page on expansion
		/// </summary>
		/// <param name="p_sParentNodeID">ParentNode</param>
		/// <param name="p_iSiblingsCount">No of Children for the node parent</param>
		/// <returns>Success</returns>
		private Result LoadTablesToTree(string p_sParentNodeID, int p_iSiblingsCount, IPenaltyTable p_objPenaltyTable)
		{
			Result result = Result.Success;

			int iCodeKey	= p_objPenaltyTable.PenaltyCode.PenaltyCodeKey;
			int iTableKey	= p_objPenaltyTable.PenaltyTableKey;
			string strEffectiveDate = NullDefault.StringDefault;
			string strChildNodeName = NullDefault.StringDefault;
			string strChildNodeID = NullDefault.StringDefault;
			string strNodeIcon = NullDefault.StringDefault;

			// A table node is labelled "<code> (<effective date>)", for example "LATE1
			// (3/1/2024)", using the server culture's short date format.
			strEffectiveDate = p_objPenaltyTable.EffectiveDate.ToShortDateString(); // CP Approved
			strChildNodeName = p_objPenaltyTable.PenaltyCode.Code;
			// Table IDs embed the parent code ID after '_', so the same table key cannot collide
			// across codes and ExpandTree can rebuild the path.
			strChildNodeID = PenaltyTableRootNode.NodeTableID + ":" + iTableKey + "_" + p_sParentNodeID;
			strNodeIcon = "page";

			if (strEffectiveDate != NullDefault.StringDefault)
				strChildNodeName = strChildNodeName + " (" + strEffectiveDate + ")";

			result += AddNodeToTree(strChildNodeID, strChildNodeName, p_sParentNodeID, strNodeIcon);

			if (result.IsSuccess)
			{
				bool bNodeHasChildren = false;

				// The expand marker is removed right away for tables with no details, so the user
				// is not offered an expansion that would load nothing.
				if (p_objPenaltyTable.PenaltyTableDetails.Count > 0)
					bNodeHasChildren = true;

				// The node is reset before the children marker and the context menu are applied,
				// so that a reload replaces earlier state rather than adding to it.
				result += this.Page.AddCommand(new CmdResetNode(m_TREEControl, strChildNodeID));

				//remove the children option
				if (result.IsSuccess)
				{
					if (!bNodeHasChildren)
						result += RemoveChildrenForNode(strChildNodeID);
				}

				//adds context menu to the node
				if (result.IsSuccess)
					result += ResetContextMenu(strChildNodeID,  strChildNodeName, NullDefault.StringDefault, bNodeHasChildren, p_iSiblingsCount);
			}
			return result;
		}
		
		/// <summary>
		/// Loads initial record to initialize the tree
		/// </summary>
		/// <param name="p_iPenaltyCodeKey">PenaltyCode Key</param>
		/// <param name="p_sCodeNodeID">Node ID for code</param>
		/// <returns>Success</returns>
		private Result InitalTreeLoad(int p_iPenaltyCodeKey, string p_sCodeNodeID)
		{
			Result result = Result.Success;
			bool bIsChildrenPresent = false;

			//Load selected default node
			result += AddSelectedItemAsNode(p_iPenaltyCodeKey, p_sCodeNodeID);
			if (result.IsSuccess)
			{
				IPenaltyCode penCode = (IPenaltyCode) this.CompList.GetByID(m_PenaltyCODE);

				if (penCode != null)
				{
					penCode.PenaltyCodeKey = p_iPenaltyCodeKey;
					result += penCode.LoadByKey();
				
					if (result.IsSuccess)
					{
						//remove the children option of the node not possible to have children
						if (penCode.PenaltyTables.Count == 0)
						{
							bIsChildrenPresent = true;
							result += RemoveChildrenForNode(p_sCodeNodeID);
						}

						//adds context menu to the node
						result += ResetContextMenu(p_sCodeNodeID, NullDefault.StringDefault, NullDefault.StringDefault, bIsChildrenPresent, NullDefault.IntDefault);
					}
					else
						result += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error,
							ServerApplication.Strings.LoadLocalString("InitalTreeLoadUnabletoLoadPenaltyCode", this));
				}
				else
					result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
						ServerApplication.Strings.LoadLocalString("InitalTreeLoadUnabletoCreateComponent", this));
			}
			else
				result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
					ServerApplication.Strings.LoadLocalString("InitalTreeLoadUnabletoAddItemtoTree", this));

			return result;
		}

		/// <summary>
		/// all operations that modifies the tree should be followed by this function to reload
		/// track of state values and create node tree
		/// </summary>
		/// <param name="IsExpand">Expand the tree to the selected node after reloading</param>
		/// <returns>Success</returns>
		private Result ReloadTree(bool IsExpand)
		{
			Result result = Result.Success;

			// Rebuilds the tree from the codes. With IsExpand set, it then reopens the path stored
			// under NodeID and PenaltyTable state, so callers must update those values before
			// calling.
			result += LoadTree();

			if (result.IsSuccess)
			{
				if (IsExpand)
					result += ExpandTree(Converter.CastToInt(GetStateValue(m_SVPenaltyTable)), Converter.CastToString(GetStateValue(m_SVNodeID)));
			}
			else
				result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
					ServerApplication.Strings.LoadLocalString("DefaultSaveRuleUnabletoReloadTree", this));

			return result;
		}

		/// <summary>
		///  Expands Tree
		/// </summary>
		/// <param name="p_iPenaltyTableKey">Penalty Table Key</param>
		/// <param name="p_sNodeID">node ID that is used for expansion</param>
		/// <returns>Success</returns>
		private Result ExpandTree(int p_iPenaltyTableKey, string p_sNodeID)
		{
			Result result = Result.Success;

			string[] strNodeValues;
			string strSubNodeID;
			string strCombineID;
			int iNodeLength;
			int iNodeCount;

			strCombineID = p_sNodeID;
			//this is for processing multiple parent nodes
			strNodeValues = strCombineID.Split('_');
			iNodeLength = strNodeValues.Length;

			//run for each so that the combined id becomes unique node
			if (result.IsSuccess)
			{
				strSubNodeID = NullDefault.StringDefault;

				for(iNodeCount = iNodeLength - 1; iNodeCount > -1; iNodeCount--)
				{
					// The last segment is always the code node. Its key is stored first because
					// LoadPenaltyTables reads the code key from state, not from the ID it is
					// given.
					if (iNodeCount == (iNodeLength - 1))
					{
						strSubNodeID = strNodeValues[iNodeLength - 1];
						
						//code key
						SaveStateValue(m_PenaltyCODE, SplitSelectedNode(strSubNodeID, false));

					}
					else
					{
						// Prepending the next segment rebuilds the full ID of the next level down.
						// The suffix alone would not match any node in the tree.
						strSubNodeID = strNodeValues[iNodeCount] + "_" + strSubNodeID;
					}

					if (strSubNodeID.StartsWith(PenaltyTableRootNode.NodeCodeID))
					{
						result += LoadPenaltyTables (strSubNodeID);
					}
					else
					{
						result += LoadChildrenForNode(p_iPenaltyTableKey, strSubNodeID);
					}

					// Stops at the first failing level, because deeper levels cannot be attached
					// once their parent was not loaded.
					if (!result.IsSuccess)
						break;
				}
			}

			return result;
		}

		/// <summary>
		///  Gets children for def node
		/// </summary>
		/// <param name="p_iPenaltyTableKey">Penalty Table Key</param>
		/// <param name="p_sNodeID">Node ID for loading children for the node</param>
		/// <returns>Success</returns>
		private Result LoadChildrenForNode(int p_iPenaltyTableKey, string p_sNodeID)
		{
			Result result = Result.Success;

			int			iAboveNode						= NullDefault.IntDefault;
			IPenaltyTableDetail penDetail		= (IPenaltyTableDetail) this.CompList.GetByID(m_PenaltyTableDETAIL);

			if (penDetail != null)
			{
				result += GetPenaltyTableDetailKey (p_sNodeID, ref penDetail);

				if (result.IsSuccess)
				{
					// A detail key of zero or less means the expanded node is a table, so its
					// children are the top-level branch (PenaltyTableRootNode.BranchKey).
					// Otherwise they are the detail's own node.
					// Its children are loaded with the detail's own table key.
					if (penDetail.PenaltyTableDetailKey > 0)
					{
						iAboveNode = penDetail.Node;
						p_iPenaltyTableKey = penDetail.PenaltyTable.PenaltyTableKey;
					}
					else
						iAboveNode = PenaltyTableRootNode.BranchKey;

					IPenaltyTableDetailCollection penDetailS	= (IPenaltyTableDetailCollection)CompList.GetByID(m_PenaltyDETAILS);

					if (penDetailS != null)
					{
						result += penDetailS.LoadChildPenaltyTableDetails(p_iPenaltyTableKey, iAboveNode, PenaltyTableDefaultNode.NodeName);

						if (result.IsSuccess)
						{
							foreach(IPenaltyTableDetail penDetailC in penDetailS)							
								result += LoadChildNodeForParent(p_sNodeID, penDetailS.Count, penDetailC);
						}
						else
							result += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error,
								"Unable to load PenaltyTableDetailCollection in LoadChildrenForNode().");
					}
					else
						result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
							"Unable to create PenaltyTableDetailCollection component in LoadChildrenForNode().");
				}
			}
			else
				result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
					"NULL PenaltyTableDetail component in LoadChildrenForNode().");

			return result;
		}

		/// <summary>
		/// This loads single node object traversing thru the array and loads into the tree
		/// </summary>
		/// <param name="p_sParentNodeID">Parent Node</param>
		/// <param name="p_iSiblingsCount">Number of children of the node Parent</param>
		/// <param name="p_objPenaltyTableDetail">Business Object containing details loaded from database</param>
		/// <returns>Success</returns>
		private Result LoadChildNodeForParent(string p_sParentNodeID, int p_iSiblingsCount, IPenaltyTableDetail p_objPenaltyTableDetail)
		{
			Result result = Result.Success;

			int			iPenaltyTableKey							= p_objPenaltyTableDetail.PenaltyTable.PenaltyTableKey;
			int			iNode										= p_objPenaltyTableDetail.Node;
			int			iPenaltyDetailKey							= p_objPenaltyTableDetail.PenaltyTableDetailKey;
			string		strPenaltyDetailName						= p_objPenaltyTableDetail.NodeName;
			string		strNodeSource								= p_objPenaltyTableDetail.NodeSource;
			DateTime	dEffectiveDate								= p_objPenaltyTableDetail.EffectiveDate;
			string		strChildNodeID								= NullDefault.StringDefault;
			string		strChildNodeName							= NullDefault.StringDefault;
			string		strNodeIcon									= NullDefault.StringDefault;

			//set node values; for folder icon do folder;
			strChildNodeID	= Converter.CastToString(iPenaltyDetailKey) + "_" + p_sParentNodeID;
			strChildNodeName = strPenaltyDetailName;

			//get the extra meta data for the node
			if (dEffectiveDate != NullDefault.DateTimeDefault)
				strChildNodeName = strChildNodeName + " (" + dEffectiveDate.ToShortDateString() + ")"; // CP Approved

			//check for the mode (service, account or address) for icon
			if (strNodeSource.ToUpper().IndexOf("SERVICE") > -1)
				strNodeIcon = "page";
			else
				strNodeIcon = "page";

			result += AddNodeToTree(strChildNodeID, strChildNodeName, p_sParentNodeID, strNodeIcon);

			if (result.IsSuccess)
			{
				bool bNodeHasChildren = false;

				//check for children of the node
				result += p_objPenaltyTableDetail.CheckForChildren(iPenaltyTableKey, iNode, ref bNodeHasChildren);
				if (result.IsSuccess)
				{
					result += this.Page.AddCommand(new CmdResetNode(m_TREEControl, strChildNodeID));

					//remove the expand control
					if (result.IsSuccess)
					{
						if (!bNodeHasChildren)
							result += RemoveChildrenForNode(strChildNodeID);
					}

					//set the context menu for tree node
					if (result.IsSuccess)
						result += ResetContextMenu(strChildNodeID, strPenaltyDetailName, strNodeSource, bNodeHasChildren, p_iSiblingsCount);
				}
				else
					result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
						"Unable to load child nodes for the node in LoadChildNodeForParent().");
			}
			return result;
		}

		#region *** context menu ***
		private class MenuRightsManager
		{
			private const string m_TREEControl							= "trPenaltyTableTree";

			#region context menu consts for DEFAULT

			private const string m_CREATECODEContextMenu				= "Create Penalty Code";
			private const string m_MODIFYCODEContextMenu				= "Modify Penalty Code";
			private const string m_REMOVECODEContextMenu				= "Remove Penalty Code";
			//for penalty table goes into code node
			private const string m_CREATETABLEContextMenu				= "Create Penalty Table";
			private const string m_MODIFYTABLEContextMenu				= "Modify Penalty Table";
			private const string m_REMOVETABLEContextMenu				= "Remove Penalty Table";
			private const string m_CLONETABLEContextMenu				= "Clone Penalty Table";

			private const string m_CREATEContextMenu					= "Create Penalty Detail";
			private const string m_MODIFYContextMenu					= "Modify Penalty Detail";
			private const string m_REMOVEContextMenu					= "Remove Penalty Detail";
			private const string m_CLONEContextMenu						= "Clone Penalty Detail";
			#endregion

			#region access rights
			/// <summary>
			/// Each menu item is shown according to these view access IDs. Clone deliberately
			/// shares the create right, so anyone who can create can clone.
			/// </summary>
			private const int m_CREATERights							= 12270;
			private const int m_MODIFYRights							= 12271;
			private const int m_REMOVERights							= 12272;
			private const int m_CLONERights								= m_CREATERights;			
			#endregion

			private MenuCommandCollection mcCommands;

			public MenuRightsManager(MenuCommandCollection p_mcCommands)
			{
				this.mcCommands = p_mcCommands;
			}

			public Result ValidateRootRights()
			{
				Result result = Result.Success;

				result += CreateCodeItem();
				
				return result;
			}

			public Result ValidateCodeRights()
			{
				Result result = Result.Success;

				result += CreateTableItem();

				if (result.IsSuccess)
				{
					result += ModifyCodeItem();

					if (result.IsSuccess)
						result += RemoveCodeItem();
				}
				
				return result;
			}
			public Result ValidateTableRights()
			{
				Result result = Result.Success;

				result += CreateDetailItem();

				// Modify and remove are added only after create succeeds. A failure in an earlier
				// item therefore leaves the later ones off the menu.
				if (result.IsSuccess)
				{
					result += ModifyTableItem();

					if (result.IsSuccess)
						result += RemoveTableItem();
				}
				
				return result;
			}
			public Result ValidateDetailRights(bool p_bIsCreateAllowed)
			{
				Result result = Result.Success;

				if (p_bIsCreateAllowed)
					result += CreateDetailItem();

				if (result.IsSuccess)
				{
					result += ModifyDetailItem();

					if (result.IsSuccess)
					{
						result += CloneDetailItem();

						if (result.IsSuccess)
							result += RemoveDetailItem();
					}
				}

				return result;
			}
			public Result ValidateDefaultRights(int p_iSiblingsCount)
			{
				Result result = Result.Success;

				if (PenaltyTableDefaultNode.IsChildrenAllowed)
				{
					result += CreateDetailItem();

					if (result.IsSuccess)
					{						
						result += ModifyDetailItem();

						// Remove is offered on the default node only when it has at most one
						// sibling and the default node allows removal. For example, with a sibling
						// count of 2 only create and modify are added.
						if ((p_iSiblingsCount <= 1) && (PenaltyTableDefaultNode.IsRemovalAllowed))
							result += RemoveDetailItem();
					}
				}
				return result;
			}

			private Result CreateCodeItem()
			{
				Result result	= Result.Success;

				MenuCommand myMcCommand = new MenuCommand(m_CREATECODEContextMenu, "OnClickContextMenuCreateCode");
				
				if (myMcCommand != null)
				{
					myMcCommand.ViewAccessId = m_CREATERights;
					myMcCommand.ServerRuleParameter = m_CREATECODEContextMenu;
				}

				mcCommands.Add(myMcCommand);

				return result;
			}
			private Result ModifyCodeItem()
			{
				Result result	= Result.Success;

				MenuCommand myMcCommand = new MenuCommand(m_MODIFYCODEContextMenu, "OnClickContextMenuModifyCode");

				if (myMcCommand != null)
				{
					myMcCommand.ViewAccessId = m_MODIFYRights;
					myMcCommand.ServerRuleParameter = m_MODIFYCODEContextMenu;
				}

				mcCommands.Add(myMcCommand);

				return result;
			}
			private Result RemoveCodeItem()
			{
				Result result	= Result.Success;

				MenuCommand myMcCommand = new MenuCommand(m_REMOVECODEContextMenu, "OnClickContextMenuRemoveCode");

				if (myMcCommand != null)
				{
					myMcCommand.ViewAccessId = m_REMOVERights;
					myMcCommand.ServerRuleParameter = m_REMOVECODEContextMenu;
				}

				mcCommands.Add(myMcCommand);

				return result;
			}

			private Result CreateTableItem()
			{
				Result result	= Result.Success;

				MenuCommand myMcCommand = new MenuCommand(m_CREATETABLEContextMenu, "OnClickContextMenuCreateTable");

				if (myMcCommand != null)
				{
					myMcCommand.ViewAccessId = m_CREATERights;
					myMcCommand.ServerRuleParameter = m_CREATETABLEContextMenu;
				}

				mcCommands.Add(myMcCommand);

				return result;
			}
			private Result ModifyTableItem()
			{
				Result result	= Result.Success;

				MenuCommand myMcCommand = new MenuCommand(m_MODIFYTABLEContextMenu, "OnClickContextMenuModifyTable");

				if (myMcCommand != null)
				{
					myMcCommand.ViewAccessId = m_MODIFYRights;
					myMcCommand.ServerRuleParameter = m_MODIFYTABLEContextMenu;
				}

				mcCommands.Add(myMcCommand);

				return result;
			}
			private Result RemoveTableItem()
			{
				Result result	= Result.Success;

				MenuCommand myMcCommand = new MenuCommand(m_REMOVETABLEContextMenu, "OnClickContextMenuRemoveTable");

				if (myMcCommand != null)
				{
					myMcCommand.ViewAccessId = m_REMOVERights;
					myMcCommand.ServerRuleParameter = m_REMOVETABLEContextMenu;
				}

				mcCommands.Add(myMcCommand);

				return result;
			}

			private Result CreateDetailItem()
			{
				Result result	= Result.Success;

				MenuCommand myMcCommand = new MenuCommand(m_CREATEContextMenu, "OnClickContextMenuCreate");

				if (myMcCommand != null)
				{
					myMcCommand.ViewAccessId = m_CREATERights;
					myMcCommand.ServerRuleParameter = m_CREATEContextMenu;
				}
					
				mcCommands.Add(myMcCommand);

				return result;
			}
			private Result ModifyDetailItem()
			{
				Result result	= Result.Success;

				MenuCommand myMcCommand = new MenuCommand(m_MODIFYContextMenu, "OnClickContextMenuModify");

				if (myMcCommand != null)
				{
					myMcCommand.ViewAccessId = m_MODIFYRights;
					myMcCommand.ServerRuleParameter = m_MODIFYContextMenu;
				}

				mcCommands.Add(myMcCommand);

				return result;
			}
			private Result RemoveDetailItem()
			{
				Result result	= Result.Success;

				MenuCommand myMcCommand = new MenuCommand(m_REMOVEContextMenu, "OnClickContextMenuRemove");

				if (myMcCommand != null)
				{
					myMcCommand.ViewAccessId = m_REMOVERights;
					myMcCommand.ServerRuleParameter = m_REMOVEContextMenu;
				}

				mcCommands.Add(myMcCommand);

				return result;
			}
			private Result CloneDetailItem()
			{
				Result result	= Result.Success;

				MenuCommand myMcCommand = new MenuCommand(m_CLONEContextMenu, "OnClickContextMenuClone");

				if (myMcCommand != null)
				{
					myMcCommand.ViewAccessId = m_CREATERights;
					myMcCommand.ServerRuleParameter = m_CLONEContextMenu;
				}

				mcCommands.Add(myMcCommand);

				return result;
			}
		}

		
		/// <summary>
		/// for initializing context menu options. It doesnt validate at the client as the 
		/// aspx.ocx uses a complex frame using single xml tag for both tree and context menu
		/// </summary>
		/// <param name="p_sNodeID">Tree NodeID</param>
		/// <param name="p_sNodeName">Name shown to the user</param>
		/// <param name="p_sNodeSource">If account, address or service</param>
		/// <param name="p_bHasChildren">Node has children or not</param>
		/// <param name="p_iSiblingsCount">No Of Siblings for the node</param>
		/// <returns>Success</returns>
		private Result ResetContextMenu(string p_sNodeID, string p_sNodeName, string p_sNodeSource,
			bool p_bHasChildren, int p_iSiblingsCount)
		{
			Result result = Result.Success;

			//to load various context menu items
			MenuCommandCollection mcCommands = new MenuCommandCollection();
			
			MenuRightsManager cmMenuManager = new MenuRightsManager(mcCommands);

			//for root
			if (p_sNodeID.Equals(PenaltyTableRootNode.NodeID))
			{
				result += cmMenuManager.ValidateRootRights();
			}

			//for code
			else if (p_sNodeID.StartsWith(PenaltyTableRootNode.NodeCodeID))
			{
				result += cmMenuManager.ValidateCodeRights();
			}

			//for table
			else if (p_sNodeID.StartsWith(PenaltyTableRootNode.NodeTableID))
			{
				bool bIsCreateAllowed = true;

				// Table nodes are given no node source by LoadTablesToTree, so for them create is
				// always allowed unless a source is passed.
				if (!p_sNodeSource.Equals(NullDefault.StringDefault))
					result += ValidatesNodeSource(p_sNodeSource, ref bIsCreateAllowed);

				if (result.IsSuccess)
				{
					if (bIsCreateAllowed)
						result += cmMenuManager.ValidateTableRights();
				}
			}

			//for default
			else if (p_sNodeName.Equals(PenaltyTableDefaultNode.NodeName))
			{
				result += cmMenuManager.ValidateDefaultRights(p_iSiblingsCount);
			}

			//for detail
			else
			{
				//initalize defaults with edit and remove for menu component
				bool bIsCreateAllowed = true;

				//get create rights for the Penalty table detail
				if (!p_sNodeSource.Equals(NullDefault.StringDefault))
					result += ValidatesNodeSource(p_sNodeSource, ref bIsCreateAllowed);

				//Determine on which to display the Create option - alloed only for service else not
				if (result.IsSuccess)
				{
					result += cmMenuManager.ValidateDetailRights(bIsCreateAllowed);
				}
			}
			//Update the menu
			result +=  this.Page.AddCommand(new CmdAddTreeContextMenuCommands(m_TREEControl,  p_sNodeID, true, mcCommands));
			
			return result;
		}

		/// <summary>
		/// for processing PenaltyTableDetailPeriodic with expected values
		/// </summary>
		/// <param name="p_NodeType">node type</param>
		/// <returns>Success</returns>
		private Result SwapSelectedContainer (PenaltyModelType p_NodeType)
		{
			// Monthly and one-time details have their own pages. Every other model type falls back
			// to the periodic page.
			Result result = Result.Success;

			if (p_NodeType == PenaltyModelType.Monthly)
				result += SwapPageInContainer(m_NODEDETAILContainer, m_PenaltyTableDETAIL_MONTHLYPage);

			else if (p_NodeType == PenaltyModelType.OneTime)
				result += SwapPageInContainer(m_NODEDETAILContainer, m_PenaltyTableDETAIL_ONETIMEPage);

			else
				result += SwapPageInContainer(m_NODEDETAILContainer, m_PenaltyTableDETAIL_PERIODICPage);

			return result;
		}

		/// <summary>
		/// This verifies the NodeSource attribute - returns the properties based on the
		/// NodeSource so that the create is suppressed as required. The properties are encoded
		/// in the node source attribute in the tree to optimize. 
		/// </summary>
		/// <param name="p_sNodeSource">Node Source</param>
		/// <param name="p_bIsCreateAllowed">is create allowed or not</param>
		/// <returns>Success</returns>
		private Result ValidatesNodeSource (string p_sNodeSource, ref bool p_bIsCreateAllowed)
		{
			Result result = Result.Success;

			IPenaltyTableDetailCollection penDetailS	= (IPenaltyTableDetailCollection)CompList.GetByID(m_PenaltyDETAILS);

			if (penDetailS != null)
			{
				DataTable dtAccountAddress = new DataTable();

				dtAccountAddress.Columns.Add("gcName");
				dtAccountAddress.Columns.Add("gcQualifiedColumn");
				dtAccountAddress.Columns.Add("gcProductFamily");
				dtAccountAddress.Columns.Add("gcNodeSource");
				dtAccountAddress.Columns.Add("gcCanHaveChildren");
				dtAccountAddress.Columns.Add("gcPenaltyType");

				result += penDetailS.LoadAccountAddressOrServiceList(m_ACCOUNTADDRESSElement, ref dtAccountAddress);

				if (result.IsSuccess)
				{
					try
					{
						// Single quotes are doubled so a node source that contains an apostrophe
						// still forms a valid DataTable.Select filter instead of throwing.
						DataRow[] drTemp = dtAccountAddress.Select("gcNodeSource = '" + p_sNodeSource.Replace("'", "''") + "'");

						foreach(DataRow drRow in drTemp)
						{
							//get the canhavechildren
							if (Converter.CastToString(drRow["gcCanHaveChildren"]).ToUpper().Equals("NO"))
							{
								p_bIsCreateAllowed = false;
								break;
							}
						}
					}
					catch(Exception exExp)
					{
						result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
							exExp.ToString());
					}
				}
			}
			else
				result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
					"Unable to create component of PenaltyTableDetailCollection in SortChildPenaltyTableDetailNodes().");

			return result;
		}
		
		/// <summary>
		///  Used as information to add node in the tree.
		/// </summary>
		/// <param name="p_sChildNodeID">param name="p_sChildNodeID"></param>
		/// <param name="p_sChildNodeName">param name="p_sChildNodeName"></param>
		/// <param name="p_sParentNodeID">param name="p_sParentNodeID"></param>
		/// <param name="p_sNodeIcon">param name="p_sNodeIcon"></param>
		/// <returns>Success</returns>
		private Result AddNodeToTree(string p_sChildNodeID, string p_sChildNodeName, 
			string p_sParentNodeID, string p_sNodeIcon)
		{
			Result result = Result.Success;

			TreeNodeWeb myTreeNode = new TreeNodeWeb(p_sChildNodeID, p_sChildNodeName);

			if (myTreeNode != null)
			{
				//if everything is fine
				if (result.IsSuccess)
				{
					//adds the node to the tree
					result += this.Page.AddCommand (new CmdAddTreeNode(m_TREEControl, p_sParentNodeID, myTreeNode));
					if (result.IsSuccess)
					{
						result += this.Page.AddCommand (new CmdSetTreeNodeIcon(m_TREEControl, p_sChildNodeID, p_sNodeIcon));
					}
					else
						result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
							"Unable to add tree node in AddNodeToTree().");
				}
			}
			else
				result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
					"Unable to create tree node in AddNodeToTree().");

			return result;
		}
		
		/// <summary>
		/// Render Blank Page on the container
		/// </summary>
		/// <returns>Success</returns>
		private Result SwapBlank()
		{
			Result result = Result.Success;

			result += SwapPageInContainer(m_NODEDETAILContainer, m_PenaltyTableDETAIL_BLANKPage);

			return result;
		}
		#endregion

		#endregion

		#region *** functions for everything else excepty tree ***

		/// <summary>
		/// Method to be called on receiving an event to create a new Code
		/// </summary>
		/// <returns>Success</returns>
		public Result OnClickContextMenuCreateCode()
		{
			Result result = Result.Success;

			string strTitle = "Create New Penalty Code";
			
			// Child Window Launch
			result +=
				CallChildApplet(m_PenaltyTable_CODEApplet,
				new EventDelegate(OnPenaltyCodePopupClose), NullDefault.IntDefault, Penalty_MODE.Add, strTitle);

			return result;
		}

		public Result OnClickContextMenuModifyCode()
		{
			Result result = Result.Success;

			string strTitle = "Modify Existing Penalty Code";
			
			result += GetSelectedNodeTypeAndKey();
			if (result.IsSuccess)
			{
				// Child Window Launch
				result +=
					CallChildApplet(m_PenaltyTable_CODEApplet,
					new EventDelegate(OnPenaltyCodePopupClose), Converter.CastToInt(GetStateValue(m_PenaltyCODE)), Penalty_MODE.Edit, strTitle);
			}
			return result;
		}
		/// <summary>
		/// Refreshes the screen when the penalty code popup dialog is closed
		/// </summary>
		/// <param name="p_parameters">Expand flag and penalty code key returned by the child screen</param>
		/// <returns>Success</returns>
		public Result OnPenaltyCodePopupClose(params object[] p_parameters)
		{
			Result result = Result.Success;

			if (p_parameters != null && p_parameters.Length > 0)
			{
				// The child window is expected to return two values: the expand flag first, then
				// the saved key.
				bool bIsExpand = System.Convert.ToBoolean(p_parameters[0]);
				int iNodeID = Converter.CastToInt(p_parameters[1]);
				
				// The returned key goes into the same state entry that is read as the code key, so
				// the reload can find the code.
				SaveStateValue(m_SVPenaltyCode, iNodeID);
				result += ReloadTree(bIsExpand);
			}
			return result;
		}
		/// <summary>
		/// Allows the user to remove an existing penalty code
		/// </summary>
		/// <returns>Success</returns>
		public Result OnClickContextMenuRemoveCode()
		{
			Result result = Result.Success;

			string strMsg = NullDefault.StringDefault;

			result += GetSelectedNodeTypeAndKey();

			if (result.IsSuccess)
			{
				//load local string means message to be used with string; MsgBox shows the message
				result += LoadLocalString(ref strMsg, "DELETERecord");

				//opens a dialog box to remove the code
				if (result.IsSuccess && Converter.CastToString(GetStateValue(m_SVNodeID)) != NullDefault.StringDefault)
				{
					result += OpenMessageBox(
						strMsg, CmdShowMessageBox.MessageBoxType.YesNo,
						new EventDelegate(OnPenaltyCodeRemovePopupClose),
						CmdShowMessageBox.MessageBoxButton.No);
				}
			}

			return result;
		}

		/// <summary>
		/// This method is called when the dialog box is closed
		/// </summary>
		/// <param name="p_parameters">The button clicked in the dialog</param>
		/// <returns>Success</returns>
		public Result OnPenaltyCodeRemovePopupClose(params object[] p_parameters)
		{
			Result result = Result.Success;

			//to check if the button clicked is yes or no value
			if (p_parameters != null && p_parameters.Length > 0 && Converter.CastToString(p_parameters[0]).Equals("Yes"))
			{
				bool bIsContinue = true;

				result += RemovePenaltyCode(ref bIsContinue);

				if (result.IsSuccess)
				{
					if (bIsContinue)
					{
						string strNodeID = Converter.CastToString(GetStateValue(m_SVNodeID));
						this.Page.AddCommand(new CmdTreeDeleteNode(m_TREEControl, strNodeID));

						// Strips the removed code's "<NodeCodeID>:<key>" from the stored ID so
						// that no later action targets the deleted node.
						strNodeID = strNodeID.Replace(PenaltyTableRootNode.NodeCodeID + 
							":" + Converter.CastToString(GetStateValue(m_SVPenaltyCode)),"");

						//since the node is removed and its unavalailable in the tree
						//so removing from state value as well to avoid sharing modification
						//with other table
						SaveStateValue(m_SVNodeID, strNodeID);

						result += ReloadTree(false);
					}
				}
				else
					result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
						"Cound not remove the PenaltyCode node in OnPenaltyCodeRemovePopupClose().");
			}
		
			return result;
		}

		private Result ShowPenaltyCode ()
		{
			Result result = Result.Success;

			IPenaltyCode penCode = (IPenaltyCode) this.CompList.GetByID(m_PenaltyCODE);
			
			if (penCode != null)
			{
				penCode.PenaltyCodeKey = Converter.CastToInt(GetStateValue(m_PenaltyCODE));
				result += penCode.LoadByKey();
				
				if (result.IsSuccess)
				{
					result += SwapPageInContainer(m_NODEDETAILContainer, m_PenaltyTable_CODEINFOPage);

					if (result.IsSuccess)
						result += DisableCodeTableControls(false);
				}
			}

			return result;
		}


		private Result AddSelectedItemAsNode(int p_iPenaltyCodeKey, string p_sCodeNodeID)
		{
			Result result = Result.Success;

			string strNodeName = PenaltyCode;

			TreeNodeWeb myTreeNode = new TreeNodeWeb(p_sCodeNodeID, strNodeName);

			if (myTreeNode != null)
			{
				myTreeNode.IconUrl					= "folder";
				result += this.Page.AddCommand(new CmdAddTreeNode(m_TREEControl, PenaltyTableRootNode.NodeID, myTreeNode, true));
			}
			else
				result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
					"Unable to add node in LoadTreeAndPenaltyCode().");

			return result;
		}
		
		/// <summary>
		/// This is used to remove the penalty code. The code is only removed when it has no
		/// penalty tables and is not used by any line item setup; otherwise the user is
		/// shown a message
		/// </summary>
		/// <param name="p_bIsContinue">Process further or not</param>
		/// <returns>Success</returns>
		private Result RemovePenaltyCode(ref bool p_bIsContinue)
		{
			Result result = Result.Success;

			p_bIsContinue = true;

			IPenaltyCode penCode = (IPenaltyCode) this.CompList.GetByID(m_PenaltyCODE);
			ILineItemSetupCollection liSetupS = (ILineItemSetupCollection) this.NewComponent(m_LineItemSETUPSMoniker, base.CurrentUser);

			if (penCode != null && liSetupS != null)
			{
				//get the code details
				penCode.PenaltyCodeKey = Converter.CastToInt(GetStateValue(m_PenaltyCODE));
				result += penCode.LoadByKey();

				if (result.IsSuccess && !result.IsNoDataFound)
				{
					//once it is loaded this cant be empty, if its child found throw error
					if (penCode.PenaltyTables.Count > NullDefault.IntDefault)
					{
						result += DisplayMessage("CHILDExists", NullDefault.StringDefault);
						p_bIsContinue = false;
					}
					else
					{
						//code is used as line item
						result += liSetupS.LoadPenaltyCodes(Converter.CastToInt(GetStateValue(m_PenaltyCODE)));
						if (liSetupS.Count > NullDefault.IntDefault)
						{
							result += DisplayMessage("ISUSED", NullDefault.StringDefault);
							p_bIsContinue = false;
						}
						else
						{
							result += penCode.Delete();

							if (result.IsSuccess)
							{
								// The shared component is cleared after deletion, so a later read
								// does not see the removed code.
								result += penCode.Clear();
							}
							else
								result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
									"Unable to delete PenaltyCode record in RemovePenaltyCode().");
						}
					}
				}
				else
					result += new Result(this, ResultCodesApplet.NOTFOUNDData, ResultSeverity.Error,
						"Counld not find PenaltyCode record in RemovePenaltyCode().");
			}
			else
				result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
					"Unable to retrieve PenaltyCode component from complist in RemovePenaltyCode().");

			return result;
		}

		/// <summary>
		/// Method to be called on receiving an event to create a new Penalty child node
		/// </summary>
		/// <returns>Success</returns>
		public Result OnClickContextMenuCreateTable()
		{
			Result result = Result.Success;
			string strTitle = "Create New Penalty Table";
			

			result += GetSelectedNodeTypeAndKey();
			if (result.IsSuccess)
			{
				// Child Window Launch parent code is selected and not row 
				result +=
					CallChildApplet(m_PenaltyTable_TABLEApplet,
					new EventDelegate(OnPenaltyTablePopupClose), Converter.CastToInt(GetStateValue(m_PenaltyCODE)), NullDefault.IntDefault, Penalty_MODE.Add, strTitle);
			}
			return result;
		}
		
		/// <summary>
		/// Method to be called on receiving an event to modify a  Penalty child node
		/// </summary>
		/// <returns>Success</returns>
		public Result OnClickContextMenuModifyTable()
		{
			Result result = Result.Success;

			string strTitle = "Modify Existing Penalty Table";
			
			// Child Window Launch parent node is selected
			result += GetSelectedNodeTypeAndKey();
			if (result.IsSuccess)
			{
				result +=
					CallChildApplet(m_PenaltyTable_TABLEApplet,
					new EventDelegate(OnPenaltyTablePopupClose), Converter.CastToInt(GetStateValue(m_PenaltyCODE)), Converter.CastToInt(GetStateValue(m_PenaltyTABLE)), Penalty_MODE.Edit, strTitle);
			}
			return result;
		}

		/// <summary>
		/// Refreshes the screen when the penalty table popup dialog is closed. When new penalty node is added
		/// reload and fire expand
		/// </summary>
		/// <param name="p_parameters">Expand flag and penalty table key returned by the child screen</param>
		/// <returns>Success</returns>
		public Result OnPenaltyTablePopupClose(params object[] p_parameters)
		{
			Result result = Result.Success;

			if (p_parameters != null && p_parameters.Length > 0)
			{
				bool bIsExpand = System.Convert.ToBoolean(p_parameters[0]);
				int iNodeID = Converter.CastToInt(p_parameters[1]);

				SaveStateValue(m_SVPenaltyTable, iNodeID);
				result += ReloadTree(bIsExpand);
			}

			return result;
		}

		public Result OnClickContextMenuRemoveTable()
		{
			Result result = Result.Success;

			string strMsg = NullDefault.StringDefault;

			result += GetSelectedNodeTypeAndKey();

			if (result.IsSuccess)
			{
				//load local string means message to be used with string; MsgBox shows the message
				result += LoadLocalString(ref strMsg, "DELETERecord");

				//Launches the confirmation message dialog to remove the penalty table
				if (result.IsSuccess && Converter.CastToString(GetStateValue(m_SVNodeID)) != NullDefault.StringDefault)
				{
					result += OpenMessageBox(
						strMsg, CmdShowMessageBox.MessageBoxType.YesNo,
						new EventDelegate(OnPenaltyTableRemovePopupClose),
						CmdShowMessageBox.MessageBoxButton.No);
				}
			}

			return result;
		}

		public Result OnPenaltyTableRemovePopupClose(params object[] p_parameters)
		{
			Result result = Result.Success;

			//to check if the button clicked is yes or no value
			if (p_parameters != null && p_parameters.Length > 0 && Converter.CastToString(p_parameters[0]).Equals("Yes"))
			{
				bool bIsContinue = true;

				result += RemovePenaltyTable(ref bIsContinue);

				if (result.IsSuccess)
				{
					if (bIsContinue)
					{
						string strNodeID = Converter.CastToString(GetStateValue(m_SVNodeID));
						this.Page.AddCommand(new CmdTreeDeleteNode(m_TREEControl, strNodeID));

						// Removing "<NodeTableID>:<key>" leaves the parent code ID with a leading
						// "_". For example, "<NodeTableID>:7_<NodeCodeID>:3" becomes
						// "_<NodeCodeID>:3". The empty first segment is skipped by StartsWith when
						// expanding.
						strNodeID = strNodeID.Replace(PenaltyTableRootNode.NodeTableID +
								":" +  Converter.CastToInt(GetStateValue(m_SVPenaltyTable)),"");

						//since the node is removed and its unavalailable in the tree
						//so removing from state value as well to avoid sharing modification
						//with other table
						SaveStateValue(m_SVNodeID, strNodeID);
						result += ReloadTree(true);
					}
				}
				else
					result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
						"Could not remove the PenaltyTable node in OnPenaltyTableRemovePopupClose().");
			}
		
			return result;
		}

		private Result ShowPenaltyTable ()
		{
			Result result = Result.Success;

			IPenaltyTable penTable = (IPenaltyTable) this.CompList.GetByID(m_PenaltyTABLE);
			
			if (penTable != null)
			{
				penTable.PenaltyTableKey = Converter.CastToInt(GetStateValue(m_PenaltyTABLE));
				result += penTable.LoadByKey();
				
				if (result.IsSuccess)
				{
					result += SwapPageInContainer(m_NODEDETAILContainer, m_PenaltyTable_TABLEINFOPage);

					if (result.IsSuccess)
						result += DisableCodeTableControls(true);
				}
			}

			return result;
		}
		
		/// <summary>
		/// Allows the user to remove an existing penalty table
		/// </summary>
		/// <param name="p_bIsContinue">Should continute to remove the penalty table</param>
		/// <returns>Success</returns>
		private Result RemovePenaltyTable(ref bool p_bIsContinue)
		{
			Result result = Result.Success;

			p_bIsContinue = true;

			IPenaltyTable penTable = (IPenaltyTable) this.CompList.GetByID(m_PenaltyTABLE);

			if (penTable != null)
			{
				//get the table details
				penTable.PenaltyTableKey = Converter.CastToInt(GetStateValue(m_PenaltyTABLE));
				result += penTable.LoadByKey();

				if (result.IsSuccess && !result.IsNoDataFound)
				{
					//once it is loaded this cant be empty, if its child found throw error
					if (penTable.PenaltyTableDetails.Count > NullDefault.IntDefault)
					{
						result += DisplayMessage("CHILDExists", NullDefault.StringDefault);
						p_bIsContinue = false;
					}
					else
					{
						result += penTable.Delete();

						if (result.IsSuccess)
						{
							result += penTable.Clear();
						}
						else
							result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
								"Unable to delete PenaltyTable record in RemovePenaltyTable().");
					}
				}
				else
					result += new Result(this, ResultCodesApplet.NOTFOUNDData, ResultSeverity.Error,
						"Counld not find PenaltyTable record in RemovePenaltyTable().");
			}
			else
				result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
					"Unable to retrieve PenaltyTable component from complist in RemovePenaltyTable().");

			return result;
		}

		/// <summary>
		/// Fills the code and description controls from the code key in state.
		/// </summary>
		private Result CheckTableInUse()
		{
			Result result = Result.Success;

			//set state values for selected node
			IPenaltyCode penCode = (IPenaltyCode) this.CompList.GetByID(m_PenaltyCODE);
			penCode.PenaltyCodeKey = Converter.CastToInt(GetStateValue(m_PenaltyCODE));
			penCode.LoadByKey();
			
			if (penCode != null)
			{
				result += SetControlValue(GetDecoratedName(m_CODEControl),  penCode.Code);

				if (result.IsSuccess)
				{
					result += SetControlValue(GetDecoratedName(m_DESCRIPTIONControl), penCode.Description);
				}
			}
			return result;
		}
		#endregion
		
		#region *** functions for detail ***

		/// <summary>
		/// Method to be called on receiving an event to create a new Penalty child node
		/// </summary>
		/// <returns>Success</returns>
		public Result OnClickContextMenuCreate()
		{
			Result result = Result.Success;

			int iAboveNode = NullDefault.IntDefault;

			//get the selected node
			result += GetSelectedNodeTypeAndKey();

			if (result.IsSuccess)
			{
				//get the data for the selected node
				IPenaltyTableDetail penDetail	= (IPenaltyTableDetail)this.CompList.GetByID(m_PenaltyTableDETAIL);
				if (penDetail != null)
				{
					//get the key; and populate the component detail of the selected node in tree
					result += GetPenaltyTableDetailKey (Converter.CastToString(GetStateValue(m_SVNodeID)), ref penDetail);

					if (result.IsSuccess)
					{
						// As in LoadChildrenForNode, a missing detail key means a table is
						// selected and the new detail goes under the top-level branch.
						if (penDetail.PenaltyTableDetailKey > 0)
							iAboveNode = penDetail.Node;
						else
							iAboveNode = PenaltyTableRootNode.BranchKey;

						//to validate the node level rules
						bool bIsChildrenPresent = false;
						int iPenaltyTableKey = Converter.CastToInt(GetStateValue(m_SVPenaltyTable));
						result += penDetail.CheckForChildren(iPenaltyTableKey, iAboveNode, ref bIsChildrenPresent);

						if (result.IsSuccess)
						{
							//display this when no children is present for the selected node; otherwise not needed
							if (bIsChildrenPresent)
							{
								// Child popup (for selecting tax range) Window Launch
								result +=
									CallChildApplet(m_PenaltyTableDETAIL_SELECTApplet,
									new EventDelegate(OnPenaltyDetailPopupClose), iPenaltyTableKey, iAboveNode);
							}
							else
							{
								// Child popup Window Launch
								result +=
									CallChildApplet(m_PenaltyTableDETAIL_CREATEApplet,
									new EventDelegate(OnPenaltyDetailPopupClose), iPenaltyTableKey, iAboveNode);
							}

							if (!result.IsSuccess)
								result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
									"Unable to open the child window in OnClickContextMenuCreate().");
						}
					}
					else
						result += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error,
							"Unable to load PenaltyTableDetail component in OnClickContextMenuCreate().");
				}
				else
					result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
						"NULL PenaltyTableDetail component in OnClickContextMenuCreate().");
			}

			return result;
		}

		/// <summary>
		/// Method to be called on receiving an event to modify a  Penalty child node
		/// </summary>
		/// <returns>Success</returns>
		public Result OnClickContextMenuModify()
		{
			Result result = Result.Success;

			string strTitle = "Modify Existing Penalty Detail";

			result += GetSelectedNodeTypeAndKey();

			if (result.IsSuccess)
			{
				IPenaltyTableDetail penDetail	= (IPenaltyTableDetail)this.CompList.GetByID(m_PenaltyTableDETAIL);
				if (penDetail != null)
				{
					//get the key; and populate the component detail of the selected node in tree
					result += GetPenaltyTableDetailKey (Converter.CastToString(GetStateValue(m_SVNodeID)), ref penDetail);

					// Modify needs a real detail key. A table or code selection reports a failed
					// operation.
					if (result.IsSuccess && penDetail.PenaltyTableDetailKey > NullDefault.IntDefault)
					{
						// Child window Launch is only for selected node
						result +=
							CallChildApplet(m_PenaltyTable_DETAILApplet,
							new EventDelegate(OnPenaltyDetailPopupClose), penDetail.PenaltyTableDetailKey, strTitle);
					}
					else
						result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
							"No PenaltyTableDetailKey found in OnClickContextMenuModify().");
				}
				else
					result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
						"NULL PenaltyTableDetail component in CompList in OnClickContextMenuModify().");
			}

			return result;
		}

		/// <summary>
		/// Refreshes the screen when the popup dialog is closed
		/// </summary>
		/// <param name="p_parameters">Any parameter returned by the chid screen. Not used here</param>
		/// <returns>Success</returns>
		public Result OnPenaltyDetailPopupClose(params object[] p_parameters)
		{
			Result result = Result.Success;

			if (p_parameters != null && p_parameters.Length > 0)
			{
				result += ReloadTree(true);
			}
			return result;
		}
		
		/// <summary>
		/// Allows the user to remove an existing penalty table detail
		/// </summary>
		/// <returns>Success</returns>
		public Result OnClickContextMenuRemove()
		{
			Result result = Result.Success;

			string strMsg = NullDefault.StringDefault;

			result += GetSelectedNodeTypeAndKey();

			if (result.IsSuccess)
			{
				//load local string means message to be used with string; MsgBox shows the message
				result += LoadLocalString(ref strMsg, "DELETERecord");

				//Launches the confirmation message dialog to remove the penalty table detail
				if (result.IsSuccess && Converter.CastToString(GetStateValue(m_SVNodeID)) != NullDefault.StringDefault)
				{
					result += OpenMessageBox(
						strMsg, CmdShowMessageBox.MessageBoxType.YesNo,
						new EventDelegate(OnPenaltyTableDetailRemovePopupClose),
						CmdShowMessageBox.MessageBoxButton.No);
				}
			}

			return result;
		}

		public Result OnPenaltyTableDetailRemovePopupClose(params object[] p_parameters)
		{
			Result result = Result.Success;

			//to check if the button clicked is yes or no value
			if (p_parameters != null && p_parameters.Length > 0 && Converter.CastToString(p_parameters[0]).Equals("Yes"))
			{
				int iPenaltyDetailKey = NullDefault.IntDefault;
				bool bIsContinue = true;

				// The in-use check runs before removal. A used detail, or one the check failed on,
				// is never passed to RemovePenaltyDetail; the user sees DETAILISUSED or the error.
				result += CheckDetailInUse (ref bIsContinue);

				if (!bIsContinue)
				{
					result += DisplayMessage("DETAILISUSED", NullDefault.StringDefault);
				}
				else if (result.IsSuccess)
				{
					result += RemovePenaltyDetail (out iPenaltyDetailKey, ref bIsContinue);

					if (result.IsSuccess)
					{
						if (bIsContinue)
						{
							string strNodeID = Converter.CastToString(GetStateValue(m_SVNodeID));
							this.Page.AddCommand(new CmdTreeDeleteNode(m_TREEControl, strNodeID));

							// Dropping "<detailKey>_" turns the stored ID into the parent's ID, so
							// ReloadTree(true) expands back to the parent. For example,
							// "42_<NodeTableID>:7_<NodeCodeID>:3" becomes
							// "<NodeTableID>:7_<NodeCodeID>:3".
							strNodeID = strNodeID.Replace(iPenaltyDetailKey +
								"_","");

							//since the node is removed and its unavalailable in the tree
							//so removing from state value as well to avoid sharing modification
							//with other table
							SaveStateValue(m_SVNodeID, strNodeID);

							result += ReloadTree(true);
						}
					}
					else
						result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
							"Could not remove the PenaltyTable node in OnPenaltyTableDetailRemovePopupClose().");
				}
			}
		
			return result;
		}

		/// <summary>
		/// Clone the node of the table
		/// </summary>
		/// <returns>Success</returns>
		public Result OnClickContextMenuClone()
		{
			Result result = Result.Success;

			result += GetSelectedNodeTypeAndKey();

			if (result.IsSuccess)
			{
				IPenaltyTableDetail penDetail	= (IPenaltyTableDetail)this.CompList.GetByID(m_PenaltyTableDETAIL);
				if (penDetail != null)
				{
					//get the key; and populate the component detail of the selected node in tree
					result += GetPenaltyTableDetailKey (Converter.CastToString(GetStateValue(m_SVNodeID)), ref penDetail);

					if (result.IsSuccess)
					{
						// Clone runs only for a loaded detail. When a table or code is selected it
						// does nothing and reports nothing.
						if (penDetail.PenaltyTableDetailKey > NullDefault.IntDefault)
						{
							bool bUpdateNodeBeforeClone = false;
							result += CloneDetail (bUpdateNodeBeforeClone, ref penDetail);
						}
					}
				}
				else
					result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
						"Unable to retrieve PenaltyTableDetail component from complist in OnCloneDetail().");
			}

			return result;
		}

		/// <summary>
		/// used to modify the selected node and show on the screen
		/// </summary>
		/// <param name="p_pmType">type of the node displayed</param>
		/// <returns>Success</returns>
		private Result ShowPenaltyDetail (out PenaltyModelType p_pmType)
		{
			Result result = Result.Success;

			p_pmType = PenaltyModelType.OTHER;
			// Reads the same shared component that GetPenaltyTableDetailKey loads. The returned
			// model type therefore comes from the selected detail.
			IPenaltyTableDetail penDetail	= (IPenaltyTableDetail)this.CompList.GetByID(m_PenaltyTableDETAIL);
			
			if (penDetail != null)
			{
				//get the key; and populate the component detail of the selected node in tree
				result += GetPenaltyTableDetailKey (Converter.CastToString(GetStateValue(m_SVNodeID)), ref penDetail);

				if (result.IsSuccess && !result.IsNoDataFound)
				{
					//displays data on the screen
					result += LoadCollectionForGrid(penDetail.PenaltyTableDetailKey, penDetail.NodeType);
				}
				else
					result += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error,
						"Unable to load PenaltyTableDetail in ShowPenaltyDetail().");
			}
			else
				result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
					"NULL component PenaltyTableDetail and/or PenaltyTableFrequencyCollection in ShowPenaltyDetail().");

			p_pmType = penDetail.NodeType;

			return result;
		}

		/// <summary>
		/// this method loads the business component the collection with details
		/// </summary>
		/// <param name="p_nPenaltyTableDetailKey">Key to be processed</param>
		/// <param name="p_enNodeType">node type</param>
		/// <returns>Success</returns>
		private Result LoadCollectionForGrid(int p_nPenaltyTableDetailKey, PenaltyModelType p_enNodeType)
		{
			Result result = Result.Success;

			IPenaltyTableFrequencyCollection penFreqS = (IPenaltyTableFrequencyCollection)this.CompList.GetByID(m_PenaltyDetailFreqINITIALS);
			
			if (penFreqS != null)
			{
				DBOperativeCollection dbOPs = new DBOperativeCollection();

				//to avoid frequency type and mention the item
				dbOPs.Add(new IDOperativeByCommonID(m_sProductFamily, m_PenaltyDetailFREQ + "." + m_PenaltyTableDETAIL + ".PenaltyTableDetailKey",
					ComparisonOperator.EqualsTo, p_nPenaltyTableDetailKey));

				dbOPs.Add(new IDOperativeByCommonID(m_sProductFamily, m_PenaltyDetailFREQ + ".FrequencyType",
					ComparisonOperator.EqualsTo, "I"));
			
				result += penFreqS.Load(dbOPs);

				if (result.IsSuccess)
				{
					// Recurring frequencies (type "R") exist only for periodic details. For other
					// models the recurring collection is left as it was.
					if (p_enNodeType == PenaltyModelType.Periodic)
						result += LoadRecurringCollection(p_nPenaltyTableDetailKey);

					result += ProcessSelectedNode(p_enNodeType);
				}
				else
					result += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error,
						"Could not load IPenaltyTableFrequencyCollection in LoadCollectionForGrid().");
			}
			else
				result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
					"NULL component IPenaltyTableFrequencyCollection in LoadCollectionForGrid().");

			return result;
		}

		/// <summary>
		/// loads the recurring frequency
		/// </summary>
		/// <param name="p_nPenaltyTableDetailKey">key to load</param>
		/// <returns>Success</returns>
		private Result LoadRecurringCollection(int p_nPenaltyTableDetailKey)
		{
			Result result = Result.Success;

			IPenaltyTableFrequencyCollection penFreqS = (IPenaltyTableFrequencyCollection)this.CompList.GetByID(m_PenaltyDetailFreqRECURRS);
			
			if (penFreqS != null)
			{
				DBOperativeCollection dbOPs = new DBOperativeCollection();

				dbOPs.Add(new IDOperativeByCommonID(m_sProductFamily, m_PenaltyDetailFREQ + "." + m_PenaltyTableDETAIL + ".PenaltyTableDetailKey",
					ComparisonOperator.EqualsTo, p_nPenaltyTableDetailKey));

				dbOPs.Add(new IDOperativeByCommonID(m_sProductFamily, m_PenaltyDetailFREQ + ".FrequencyType",
					ComparisonOperator.EqualsTo, "R"));
			
				result += penFreqS.Load(dbOPs);

				if (!result.IsSuccess)
				{
					result += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error,
						"Could not load IPenaltyTableFrequencyCollection in LoadRecurringCollection().");
				}
			}
			else
				result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
					"NULL component IPenaltyTableFrequencyCollection in LoadRecurringCollection().");

			return result;
		}

		/// <summary>
		/// actual process for display
		/// </summary>
		/// <param name="p_pmNodeType">node type</param>
		/// <returns>Success</returns>
		private Result ProcessSelectedNode (PenaltyModelType p_pmNodeType)
		{
			Result result = Result.Success;

			// The page for the model type must be loaded before its controls are disabled, or the
			// controls would not exist yet.
			result += SwapSelectedContainer(p_pmNodeType);

			if (result.IsSuccess)
			{
				result += DisableDetailControls (p_pmNodeType);
			}

			return result;
		}


		/// <summary>
		/// This will remove the selected Penalty Table Detail. The selected node is shared by the
		/// DB component and the state value. This method will determine if the details are
		/// used else it will prompt message or remove and refresh the screen
		/// </summary>
		/// <param name="p_iPenaltyDetailKey">Penalty detail Key</param>
		/// <param name="p_bIsContinue">Should continue to remove</param>
		/// <returns>Success</returns>
		private Result RemovePenaltyDetail (out int p_iPenaltyDetailKey, ref bool p_bIsContinue)
		{
			Result result = Result.Success;
			p_bIsContinue = true;
			
			IPenaltyTableDetail penDetail	= (IPenaltyTableDetail)this.CompList.GetByID(m_PenaltyTableDETAIL);
			
			if (penDetail != null)
			{
				//get the key; and populate the component detail of the selected node in tree
				result += GetPenaltyTableDetailKey (Converter.CastToString(GetStateValue(m_SVNodeID)), ref penDetail);

				if (result.IsSuccess)
				{
					IPenaltyTableDetailCollection penDetailS	= (IPenaltyTableDetailCollection)CompList.GetByID(m_PenaltyDETAILS);

					if (penDetailS != null && penDetail.PenaltyTableDetailKey > 0)
					{
						// Removal goes through the collection with the table key and the default
						// node name, so the detail's subtree is handled by that method rather than
						// by a single-row delete.
						result += penDetailS.RemovePenaltyTableDetailNodes(Converter.CastToInt(GetStateValue(m_PenaltyTABLE)), 
							penDetail.PenaltyTableDetailKey, PenaltyTableDefaultNode.NodeName);
					}
					else
						result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
							"Unable to retrieve the PenaltyTableDetail Key or create component for PenaltyTableDetail in RemovePenaltyDetail().");
				}
			}
			else
				result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
					"NULL PenaltyTableDetail component in CompList in RemovePenaltyDetail().");

			// The key is read after the branches, and it is the loaded key only when
			// GetPenaltyTableDetailKey found a detail.
			p_iPenaltyDetailKey = penDetail.PenaltyTableDetailKey;
		
			return result;
		}

		/// <summary>
		/// This method clones node from a design view - by copying the child and all its children
		/// </summary>
		/// <param name="bUpdateNodeBeforeClone">Update the node before cloning</param>
		/// <param name="objPenaltyTableDetail">Object containing node to clone</param>
		/// <returns>Success</returns>
		private Result CloneDetail(bool bUpdateNodeBeforeClone, ref IPenaltyTableDetail objPenaltyTableDetail)
		{
			Result result = Result.Success;

			//validates the effective date - this cannot be before the next effective dates
			bool bValidatePageControls = true;
			// Before cloning, the node name and today's date are checked for a duplicate in the
			// same branch. If one exists, the user gets a message box and no clone is made.
			result += ValidateEffectiveDate(PenaltyTableRootNode.BranchKey, objPenaltyTableDetail.Branch,
				objPenaltyTableDetail.NodeName, ServerApplication.GetDateToday(), ref bValidatePageControls);
			if (result.IsSuccess)
			{
				if (bValidatePageControls)
				{
					// The component already holds the selected detail, loaded by
					// GetPenaltyTableDetailKey, so the clone copies that node and its children.
					result += objPenaltyTableDetail.CloneNodeAndSortTree(bUpdateNodeBeforeClone, PenaltyTableDefaultNode.NodeName);

					if (result.IsSuccess)
						result += ReloadTree(true);

					else
						result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
							"Cound not clone the PenaltyTableDetail node in OnCloneDetail().");
				}
			}
			return result;
		}

		private Result CheckDetailInUse (ref bool p_bIsContinue)
		{
			Result result = Result.Success;

			p_bIsContinue = true;
			bool bIsUsed = false;

			//set state values for selected node
			string strNodeID = Converter.CastToString(GetStateValue(m_SVNodeID));

			IPenaltyTableDetail penDetail	= (IPenaltyTableDetail)this.CompList.GetByID(m_PenaltyTableDETAIL);
			if (penDetail != null)
			{
				//get the key; and populate the component detail of the selected node in tree
				result += GetPenaltyTableDetailKey (strNodeID, ref penDetail);
					
				if (result.IsSuccess)
				{
					result += penDetail.CheckIfUsed (ref bIsUsed);
					if (bIsUsed)
						p_bIsContinue = false;
				}
			}
			else
				result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
					"NULL PenaltyTableDetail component in CompList in CheckDetailInUse().");
			return result;
		}

		/// <summary>
		/// Validate if the record already exists for a particular node name with a particular effective date
		/// </summary>
		/// <param name="p_iPenaltyTableDetailKey">PenaltyTableDetail primary key</param>
		/// <param name="p_iBranchKey">Branch Key</param>
		/// <param name="p_sNodeName">Node Name</param>
		/// <param name="p_dEffectiveDate">Effective date</param>
		/// <param name="p_bValidatePageControls">Page Controls are validated if true</param>
		/// <returns>Success</returns>
		private Result ValidateEffectiveDate(int p_iPenaltyTableDetailKey, int p_iBranchKey, string p_sNodeName, 
			DateTime p_dEffectiveDate, ref bool p_bValidatePageControls)
		{
			Result result = Result.Success;
			
			IPenaltyTableDetail penDetail	= (IPenaltyTableDetail)this.CompList.GetByID(m_PenaltyTableDETAIL);
			IPenaltyTableDetailCollection penDetailS	= (IPenaltyTableDetailCollection)this.CompList.GetByID(m_PenaltyDETAILS);

			if (penDetail != null && penDetailS != null)
			{
				bool bIsDuplicate = false;

				// The table key comes from the shared detail component. This means a detail must
				// have been loaded into it before validating.
				result += penDetailS.ValidateNodeNameAndEffectiveDate (penDetail.PenaltyTable.PenaltyTableKey, p_iPenaltyTableDetailKey, p_iBranchKey, 
					p_sNodeName, p_dEffectiveDate, ref bIsDuplicate);

				if (result.IsSuccess)
				{
					if (bIsDuplicate)
					{
						result += OpenMessageBox(ServerApplication.Strings.LoadLocalString("ALREADYEXISTSPenaltyTableDetail", this), CmdShowMessageBox.MessageBoxType.Error);
						p_bValidatePageControls = false;
					}
				}
				else
					result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
						"Unable to validate the node name and effective date in ValidateEffectiveDate().");
			}
			else
				result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error,
					"Unable to create PenaltyTableDetailCollection component in ValidateEffectiveDate().");

			return result;
		}
		#endregion
		
		#region *** using functions ***

		/// <summary>
		/// Gets the nodeID and the unique primary key for the tree node and assigns to global variable
		/// </summary>
		/// <returns>Success</returns>
		private Result GetSelectedNodeTypeAndKey()
		{
			Result result = Result.Success;

			string strNodeID				= NullDefault.StringDefault;
			// Detail is the fallback type. Any ID without the root, code or table prefix, and any
			// failed tree-state read, is handled as a detail.
			TreeNodeType enSelNodeType  = TreeNodeType.Detail;

			result += GetNodeIDForSelectedNode (out strNodeID);

			if (result.IsSuccess)
			{
				SaveStateValue(m_SVNodeID, strNodeID);

				//for root
				if (strNodeID.StartsWith(PenaltyTableRootNode.NodeID))
				{
					// Selecting the root clears the table key, so a later expand or reload does
					// not reuse a previously selected table.
					SaveStateValue(m_SVPenaltyTable, NullDefault.IntDefault);
					enSelNodeType  = TreeNodeType.Root;
				}

				//for code
				else if (strNodeID.StartsWith(PenaltyTableRootNode.NodeCodeID))
				{
					SaveStateValue(m_SVPenaltyCode, SplitSelectedNode(strNodeID, false));
					enSelNodeType  = TreeNodeType.Code;
				}
				
				//for table
				else if (strNodeID.StartsWith(PenaltyTableRootNode.NodeTableID))
				{
					SaveStateValue(m_SVPenaltyTable, SplitSelectedNode(strNodeID, false));
					enSelNodeType  = TreeNodeType.Table;
				}
			}

			PenaltyNodeType = (int) enSelNodeType;

			return result;
		}

		/// <summary>
		/// Gets the selected node key and uses the same component to load the underlying data
		/// </summary>
		/// <param name="p_sNodeID">NodeID Selected By User</param>
		/// <param name="p_objPenaltyTableDetail">IPenaltyTableDetail Business Component</param>
		/// <returns>Success</returns>
		private Result GetPenaltyTableDetailKey (string p_sNodeID, ref IPenaltyTableDetail p_objPenaltyTableDetail)
		{
			Result result = Result.Success;

			// Loads the shared detail component when the ID carries a detail key. Otherwise it
			// clears the component, so callers can test PenaltyTableDetailKey > 0 to tell details
			// from tables.
			int iPenaltyTableDetailKey	= SplitSelectedNode (p_sNodeID, true);

			if (p_objPenaltyTableDetail != null && iPenaltyTableDetailKey > 0)
			{
				int iPenaltyTableKey = Converter.CastToInt(GetStateValue(m_SVPenaltyTable));
				//loads node details for the node through its key
				p_objPenaltyTableDetail.PenaltyTableDetailKey	= iPenaltyTableDetailKey;
				result += p_objPenaltyTableDetail.LoadByKey();

				//default value for components
				if (result.IsSuccess)
				{
					//save the table of the node being selected in state - could change with rslevel
					if (iPenaltyTableKey == NullDefault.IntDefault || iPenaltyTableKey != p_objPenaltyTableDetail.PenaltyTable.PenaltyTableKey)
						SaveStateValue(m_SVPenaltyTable, p_objPenaltyTableDetail.PenaltyTable.PenaltyTableKey);
				}
			}
			else
				p_objPenaltyTableDetail.Clear();

			return result;
		}

		/// <summary>
		/// Gets the Dispaly Node ID off the tree
		/// </summary>
		/// <param name="p_sNodeID">Out parameter - Copies selected Node ID into this param</param>
		/// <returns>Success</returns>
		private Result GetNodeIDForSelectedNode(out string p_sNodeID)
		{
			Result result = Result.Success;

			p_sNodeID = NullDefault.StringDefault;

			string strNodeID = NullDefault.StringDefault;
						
			//Don't use the values sent by the caller!!. Use the hiddden treeview state
			TreeSelectionState tsState	= (TreeSelectionState)this.GetControlValue(m_TREEControl);

			if (tsState != null)
			{
				strNodeID = tsState.ActionNodeId;
			}
			else
				result += new Result(this, ResultCodesApplet.NOTreeState, ResultSeverity.Error,
					"Tree State couldnot be get in GetNodeIDForSelectedNode().");
		
			p_sNodeID = strNodeID;

			return result;
		}

		/// <summary>
		/// Splits the NodeID and gets the Key for selected Node
		/// </summary>
		/// <param name="p_sNodeID">NodeId of the selected tree node</param>
		/// <param name="p_bIsDetail">If its detail</param>
		/// <returns>Key of the node</returns>
		private int SplitSelectedNode(string p_sNodeID, bool p_bIsDetail)
		{
			int iResult = NullDefault.IntDefault;

			string[] strNodeKey;

			strNodeKey = p_sNodeID.Split('_');

			//if its table or code
			if (!p_bIsDetail)
			{
				// Only the head segment is looked at, so "<NodeTableID>:7_<NodeCodeID>:3" yields
				// 7, not the parent code's 3. When there is no ':' the result stays
				// NullDefault.IntDefault.
				string[] strHeadKey = strNodeKey[0].Split(':');
				
				if (strHeadKey.Length > 1)
					iResult = Converter.CastToInt(strHeadKey[1]);
			}

			//its detail
			else
			{
				//for the child node with detail key; first node contains node ID
				if (strNodeKey.Length > 1 && int.TryParse(strNodeKey[0], out iResult))
				{
					return iResult;
				}
			}

			return iResult;
		}

		
		/// <summary>
		/// Method disables controls for code table
		/// </summary>
		/// <returns>Result</returns>
		private Result DisableCodeTableControls(bool p_bIsTable)
		{
			Result result = Result.Success;

			result += this.Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(m_CODEControl), "enabled", false));
			result += this.Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(m_DESCRIPTIONControl), "enabled", false));

			if (p_bIsTable)
				result += this.Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(m_EFFECTIVEDATEControl), "enabled", false));

			return result;
		}
		/// <summary>
		/// Method disables controls in 3 pages
		/// </summary>
		/// <param name="p_pmType">Type to disable for</param>
		/// <returns>Result</returns>
		private Result DisableDetailControls(PenaltyModelType p_pmType)
		{
			Result result = Result.Success;

			IPenaltyTableDetail penDetail	= (IPenaltyTableDetail)this.CompList.GetByID(m_PenaltyTableDETAIL);
			if (penDetail != null)
			{
				// The default node has no effective date of its own, so the field is hidden for
				// it.
				if (penDetail.NodeName.Equals(PenaltyTableDefaultNode.NodeName))
				{
					// hide the effective date
					result +=  SetControlAttribute(GetDecoratedName(m_EFFECTIVEDATEControl), "Visible", false);
				}

				// Detail pages are display only. Grids and inputs are disabled for all models, and
				// model-specific fields are disabled as well.
				Grid grid = (Grid)FindControl(m_InitialDETAILFREQ_GRIDControl);
				grid.Enabled	= false;

				//daily interest not for all
				result += this.Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(m_DAILYINTERESTControl), "enabled", false));
				result += this.Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(m_EFFECTIVEDATEControl), "enabled", false));

				//which model for which disable function and page processing
				if (p_pmType == PenaltyModelType.Periodic)
				{
					Grid recurringGrid = (Grid)FindControl(m_RecurringDETAILFREQ_GRIDControl);
					recurringGrid.Enabled = false;
				}
				else if (p_pmType == PenaltyModelType.OneTime)
				{
					result += this.Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(m_MAXAMOUNTControl), "enabled", false));
					result += this.Page.AddCommand(new CmdSetControlAttribute(GetDecoratedName(m_MINAMOUNTControl), "enabled", false));
				}
			}
			else
				result += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "NULL PenaltyTableDetail component in DisableDetailControls().");

			return result;
		}

		/// <summary>
		/// Removes any node children - used when the node is a last level node and hence does not
		/// have any underlying children
		/// Add the CmdNoMoreTreeNodes command to the page to remove the node
		/// </summary>
		/// <param name="p_sNodeID">NodeID</param>
		/// <returns>Success</returns>
		private Result RemoveChildrenForNode(string p_sNodeID)
		{
			Result result = Result.Success;

			// Tells the client tree that this node has no children, so its expand marker
			// disappears.
			result +=  this.Page.AddCommand (new CmdNoMoreTreeNodes(m_TREEControl, p_sNodeID));

			return result;
		}

		/// <summary>
		/// Swaps the container control with the respective page.
		/// </summary>
		/// <param name="p_sUCC">UCC on the page</param>
		/// <param name="p_sPageName">Page to bind on UCC</param>
		/// <returns>Success</returns>
		private Result SwapPageInContainer(string p_sUCC, string p_sPageName)
		{
			Result result = Result.Success;

			result +=  SwapView(p_sUCC,  this.PagePath + "/" + p_sPageName );

			return result;
		}

		/// <summary>
		/// Display Message to user
		/// </summary>
		/// <param name="p_strMsgID">MessageID hardcoded in the resource</param>
		/// <param name="p_strControlID">Control to show the message at; empty for a message box</param>
		/// <returns>Success</returns>
		private Result DisplayMessage(string p_strMsgID, string p_strControlID)
		{
			Result result = Result.Success;

			string strMsgText = NullDefault.StringDefault;

			result += ServerApplication.Strings.LoadLocalString(ref strMsgText, this, p_strMsgID);

			//load the resource text for display
			if (result.IsSuccess)
			{
				//for code and table since the node is highlighted display at message box
				if (p_strControlID.Equals(NullDefault.StringDefault))
					result += OpenMessageBox(strMsgText, CmdShowMessageBox.MessageBoxType.Error);
				//for detail show at the control
				else
					result += this.Page.AddCommand(new CmdSetValidationMsg(GetDecoratedName(p_strControlID), strMsgText));
				
				if (!result.IsSuccess)
					result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
						"Display Message failed in DisplayMessage().");
			}
			else
				result += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error,
					"Unable to read resource file in DisplayMessage().");
			
			return result;
		}
		#endregion
	}
}
