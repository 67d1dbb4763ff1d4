/*
 * Runs a modal page for creating one penalty table detail under a given branch of a penalty table.
 * InitView saves the table and branch keys in session state and opens the page. InitialLoad then
 * fills the account/address grid, leaving out node sources already used by that branch and its
 * ancestors. Selecting a grid row saves the row's fields in state. Saving needs that selection and
 * a penalty model choice, and passes both to a select applet. When that applet reports
 * "ChildSave", this page closes with the same result.
 */
using System;
using System.Data;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Process;
using Welririx.Core.Utility;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.Billing
{
	/// <summary>
	/// A child applet shown in a modal window. Its state lives in session values keyed by the
	/// constants below, so it survives postbacks.
	/// </summary>
	public class PenaltyTableCreateDetailApplet : ChildVisualApplet
	{
		#region Variable containing Page Information
		/// <summary>
		/// Monikers passed to NewComponent to create a single detail component or a detail
		/// collection component.
		/// </summary>
		const string m_PenaltyTableDETAILMoniker			= "Welririx.Billing.PenaltyTableDetail";
		const string m_PenaltyTableDETAILSMoniker 			= "Welririx.Billing.PenaltyTableDetailCollection";
		#endregion

		#region Variable storing Page innformation
		protected override string PageUrl
		{
			get { return PagePath + @"/PenaltyTableCreateDetail.aspx"; }
		}

		const string m_PenaltyTableDETAIL_SELECTApplet		= "Welririx.Billing.PenaltyTableSelectDetailApplet";
		const string m_PenaltyTableDETAIL_CREATEPage		= "PenaltyTableCreateDetail.aspx";
		#endregion

		#region Session Variables Names
		/// <summary>
		/// Session keys used by this applet. CleanUpStateSettings clears each one, so a later run
		/// starts with empty state.
		/// </summary>
		const string m_SVPenaltyTable						= "PenaltyTableKey";
		const string m_SVBranchKey							= "BranchKey";
		const string m_SVNodeSource							= "NodeSource";
		const string m_SVAccountServiceGridsLoaded			= "AccountServiceGridsLoaded";
		const string m_SVHasChildren						= "HasChildren";
		const string m_SVPenaltyType						= "PenaltyType";
		const string m_SVAlreadyAddedNodes					= "AlreadyAddedNodes";
		#endregion
						
		#region Control Names
		/// <summary>
		/// The account/address grid's cell order must match the column order built in
		/// LoadAccountAddressGrid. ProcessAccountServiceGridSelection reads the cells by index 0 to
		/// 3.
		/// </summary>
		const string m_ACCOUNT_ADDRESSGrid					= "gdAccountAddress";
		const string m_SERVICEGrid							= "gdService";

		const string m_PENALTYTYPERadioButtonArray			= "rbaPenaltyModel";

		const string m_ACCOUNTADDRESSElement				= "PenaltyInfo";
		#endregion

		#region Structure
		/// <summary>
		/// Holds the selected grid row between postbacks. It is stored under the NodeSource state
		/// key and later unboxed by DefaultSaveRule.
		/// </summary>
		public struct ACCOUNTADDRESS_SERVICE_TYPE
		{
			public string	ProductFamily;
			public string	QualifiedColumn;
			public string	NodeSource;
			public string	DisplayName;
		}
		#endregion

		#region Local Result Codes
		/// <summary>
		/// Error codes attached to the failure Results this applet creates.
		/// </summary>
		public struct ResultCodesApplet
		{
			public const Int64	NULLComponent = 0L;
			public const Int64	FAILEDLoad = 1L;
			public const Int64	FAILEDOperation = 2L;
		}
		#endregion

		#region overriding CleanUpStateSettings
		protected override void CleanUpStateSettings()
		{
			ClearStateValue( m_SVPenaltyTable );
			ClearStateValue( m_SVBranchKey );
			ClearStateValue( m_SVNodeSource );
			ClearStateValue( m_SVAccountServiceGridsLoaded );
			ClearStateValue( m_SVHasChildren );
			ClearStateValue( m_SVPenaltyType );
			ClearStateValue( m_SVAlreadyAddedNodes );
			base.CleanUpStateSettings();
		}
		#endregion

		#region InitView
		/// <summary>
		/// Both keys must be saved before the window opens, because InitialLoad on the new page
		/// reads the branch key back from state.
		/// </summary>
		public Result InitView( int p_iPenaltyTableKey, int p_iBranchKey )
		{
			Result result = Result.Success;
			SaveStateValue( m_SVPenaltyTable, p_iPenaltyTableKey );
			SaveStateValue( m_SVBranchKey, p_iBranchKey );
			result += OpenModalWindow( PageUrl, 476, 476, "Create New Penalty Table Detail" );
			return result;
		}
		#endregion

		#region overriding InitialLoad
		protected override Result InitialLoad()
		{
			Result result = Result.Success;
			// The base load runs first. The grids are only filled if it succeeds, and its failure
			// is passed back unchanged.
			result += base.InitialLoad();
			if ( result.IsSuccess )
			{
				result += LoadAccountAddressAndServiceGrids();
			}
			return result;
		}
		#endregion

		#region overriding DefaultSave (rule set)
		public override Result DefaultSaveRule()
		{
			Result result = Result.Success;

			// A node source is present only after a grid row is selected, since
			// ProcessAccountServiceGridSelection clears it and then sets it again only when a row
			// is selected.
			object nodeSource = GetStateValue( m_SVNodeSource );
			object penaltyModel = GetControlValueContaining( m_PENALTYTYPERadioButtonArray );
			if ( ( nodeSource != null ) && ( penaltyModel != null ) )
			{
				int penaltyTableKey = Converter.CastToInt( GetStateValue( m_SVPenaltyTable ) ); 
				int branchKey = Converter.CastToInt( GetStateValue( m_SVBranchKey ) ); 
				// Unboxing works because the state value is always saved as this struct.
				ACCOUNTADDRESS_SERVICE_TYPE nodeSourceAccountAddressOrService = (ACCOUNTADDRESS_SERVICE_TYPE)nodeSource;
				// The radio value must be a name or numeric value of PenaltyModelType, or
				// Enum.Parse throws.
				PenaltyModelType penaltyModelType = (PenaltyModelType)Enum.Parse( typeof( PenaltyModelType ), 
					Converter.CastToString( penaltyModel ) ); 
				// The select applet does the actual save. Its close callback decides whether this
				// modal closes too.
				result += CallChildApplet( m_PenaltyTableDETAIL_SELECTApplet, new EventDelegate( OnSelectPenaltyTableDetailPopupClose ), 
					penaltyTableKey, branchKey, nodeSourceAccountAddressOrService.NodeSource,
					nodeSourceAccountAddressOrService.ProductFamily, nodeSourceAccountAddressOrService.QualifiedColumn,   
					nodeSourceAccountAddressOrService.DisplayName, penaltyModelType );
			}
			else 
			{
				result += DisplayMessage( "SELECTAccountOrService", NullDefault.StringDefault );				
			}
			return result;
		}
		#endregion

		#region OnSelectAccountAddressGrid		
		public Result OnSelectAccountAddressGrid()
		{
			Result result = Result.Success;
			// The account/address grid is the selected grid, so any selection in the service grid
			// is cleared.
			result += ProcessAccountServiceGridSelection( m_ACCOUNT_ADDRESSGrid, m_SERVICEGrid );
			if ( !result.IsSuccess )
			{
				result += new Result( this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, 
					"Unable to open detailed popup for Account/Address List in OnSelectAccountAddressGrid()." );
			}
		 	return result;
		}
		#endregion

		#region OnSelectPenaltyTableDetailPopupClose
		public Result OnSelectPenaltyTableDetailPopupClose( params object[] p_parameters )
		{
			Result result = Result.Success;
			// The modal closes only when the child reports "ChildSave". Any other close, or one
			// with no parameters, leaves this page open.
			if ( ( p_parameters != null ) && ( p_parameters.Length > 0 ) && 
				Converter.CastToString( p_parameters[0] ).Equals( "ChildSave" ) )
			{
				result += CloseModalView( true, "ChildSave" );
			}			
			return result;
		}
		#endregion

		#region DisplayMessage
		private Result DisplayMessage( string p_strMsgID, string p_strControlID )
		{
			Result result = Result.Success;
			string strMsgValue = NullDefault.StringDefault;
			result += ServerApplication.Strings.LoadLocalString( 
				ref strMsgValue,
				this,
				p_strMsgID );
			if ( result.IsSuccess )
			{
				// The control ID decides the output: the default value shows a message box, and
				// any other ID sets a validation message on that control.
				if ( p_strControlID.Equals( NullDefault.StringDefault ) )
				{
					result += OpenMessageBox( strMsgValue, CmdShowMessageBox.MessageBoxType.OK );
				}
				else
				{
					result += Page.AddCommand( new CmdSetValidationMsg( p_strControlID, strMsgValue ) );
				}
				if ( !result.IsSuccess )
				{
					result += new Result( this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, 
						"Display Message failed in DisplayMessage()." );
				}
			}
			else
			{
				result += new Result( this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, 
					"Unable to read resource file in DisplayMessage()." );
			}
			return result;
		}
		#endregion

		#region GetNodeSourceForNode 
		/// <summary>
		/// Walks up the tree from the given detail. Each detail adds its NodeSource, then the walk
		/// recurses on its Branch (parent key). For example, detail 7 with Branch 3, whose own
		/// Branch is the root key, adds the node sources of 7 and then 3, and the walk stops.
		/// </summary>
		private Result GetNodeSourceForNode( int p_iPenaltyTableDetailKey, ref DataTable p_dtAlreadyAddedNodeSource )
		{
			Result result = Result.Success;
			IPenaltyTableDetail dtlComponent = (IPenaltyTableDetail)NewComponent( m_PenaltyTableDETAILMoniker, CurrentUser );
			if ( dtlComponent != null )
			{
				dtlComponent.PenaltyTableDetailKey = p_iPenaltyTableDetailKey;
				result += dtlComponent.LoadByKey();
				if ( result.IsSuccess )
				{
					// A key with no stored detail ends the walk quietly and still counts as
					// success.
					if ( !result.IsNoDataFound )
					{
						int branch = dtlComponent.Branch;
						p_dtAlreadyAddedNodeSource.Rows.Add( new object[] { dtlComponent.NodeSource } );
						// The walk stops at the root key, so the root itself never adds a node
						// source.
						if ( branch > PenaltyTableRootNode.BranchKey )
						{
							result += GetNodeSourceForNode( branch, ref p_dtAlreadyAddedNodeSource );
						}
					}
				}
				else
				{	
					result += new Result( this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error, 
						"Unable to load PenaltyTableDetail component in GetNodeSourceForNode()." );
				}
			}
			else
			{
				result += new Result( this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, 
					"Unable to create PenaltyTableDetail component in GetNodeSourceForNode()." );
			}	
			return result;
		}
		#endregion

		#region LoadAccountAddressAndServiceGrids
		private Result LoadAccountAddressAndServiceGrids()
		{
			Result result = Result.Success;

			object branchKey = GetStateValue( m_SVBranchKey );

			// Create and Populate Already Added Node List
			DataTable dtAlreadyAddedNodeSource = new DataTable();
			dtAlreadyAddedNodeSource.Columns.Add( "gcNodeSource", typeof( string ) );
			if ( branchKey != null )
			{
				int iBranchKey = Converter.CastToInt( branchKey );

				// A branch key at or below the root branch key adds no nodes and filters nothing, so every item stays
				// available. Any larger key starts the ancestor walk.
				if ( iBranchKey > PenaltyTableRootNode.BranchKey )
				{
					result += GetNodeSourceForNode( iBranchKey, ref dtAlreadyAddedNodeSource );
				}
			}
			else
			{
				// With no branch key in state, the grid is not loaded at all.
				result += new Result( this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, 
					"Unable to retrieve PenaltyTableDetailKey from Session in LoadAccountAddressAndServiceGrids()." );
			}

			// Load Account Address Grid
			if ( result.IsSuccess )
			{
				// The table passes through to LoadAccountAddressGrid as the list of node sources
				// to remove.
				result += LoadAccountAddressGrid( ref dtAlreadyAddedNodeSource );
			}

			return result;
		}
		#endregion 

		#region LoadAccountAddressGrid 
		private Result LoadAccountAddressGrid( ref DataTable p_dtAlreadyAddedNodeSource )
		{
			Result result = Result.Success;
			Grid gdAccountAddress = null;
			// If the grid control is missing, no data is loaded and an error Result is returned.
			object gdAccountAddressControl = FindControl( m_ACCOUNT_ADDRESSGrid );
			if ( gdAccountAddressControl != null )
			{
				gdAccountAddress = (Grid)gdAccountAddressControl;
			}
			else
			{
				result += new Result( this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, 
					"Unable to find Account/Address Grid in LoadAccountAddressGrid()." );
			}

			if ( result.IsSuccess )
			{
				// Column order here sets the cell indices: 0 display name, 1 qualified column, 2
				// product family, 3 node source.
				DataTable dtAccountAddress = new DataTable();
				dtAccountAddress.Columns.Add( "gcAccountAddress", typeof( string ) );
				dtAccountAddress.Columns.Add( "gcAccountAddressQualifiedColumn", typeof( string ) );
				dtAccountAddress.Columns.Add( "gcAccountAddressProductFamily", typeof( string ) );
				dtAccountAddress.Columns.Add( "gcAccountAddressNodeSource", typeof( string ) );
				dtAccountAddress.Columns.Add( "gcAccountAddressCanHaveChildren", typeof( string ) );
				dtAccountAddress.Columns.Add( "gcAccountAddressPenaltyType", typeof( string ) );

				IPenaltyTableDetailCollection dtlCollection = (IPenaltyTableDetailCollection)NewComponent( m_PenaltyTableDETAILSMoniker, CurrentUser );
				if ( dtlCollection != null )
				{
					// The collection fills the table with the items listed under the PenaltyInfo
					// element.
					result += dtlCollection.LoadAccountAddressOrServiceList( m_ACCOUNTADDRESSElement, ref dtAccountAddress );
					if ( result.IsSuccess )
					{
						try
						{
							foreach ( DataRow dr in p_dtAlreadyAddedNodeSource.Rows )
							{
								DataRow[] selectedRows;
								// Single quotes are doubled so the value stays one string literal
								// in the filter. For example, O'Neil becomes 'O''Neil'.
								selectedRows = dtAccountAddress.Select( "gcAccountAddressNodeSource = '" + Converter.CastToString( dr[0] ).Replace( "'", "''" ) + "'" );
								foreach ( DataRow dr1 in selectedRows )
								{
									dtAccountAddress.Rows.Remove( dr1 );
								}
							}
							// Commits the removals, so the grid receives only the remaining rows.
							dtAccountAddress.AcceptChanges();
						}
						catch ( Exception e )
						{
							// An exception during filtering becomes an error Result holding the
							// exception text, which also stops the grid from being filled.
							result += new Result( this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, 
								e.ToString() );
						}

						if ( result.IsSuccess )
						{
							result += gdAccountAddress.AddData( dtAccountAddress );
						}
					}
					else
					{
						result += new Result( this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, 
							"Unable to load Account/Address List from the config file in LoadAccountAddressGrid()." );
					}
				}
				else
				{
					result += new Result( this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, 
						"Unable to create PenaltyTableDetailCollection component in LoadAccountAddressGrid()." );
				}
			}

			return result;
		}
		#endregion 

		#region ProcessAccountServiceGridSelection
		private Result ProcessAccountServiceGridSelection( string p_SelectedGrid, string p_NonSelectedGrid )
		{
			Result result = Result.Success;
			object selectedGrid = GetControlValueContaining( p_SelectedGrid );
			object nonSelectedGrid = GetControlValueContaining( p_NonSelectedGrid );

			if ( selectedGrid != null )
			{
				// Cleared first, so an empty selection leaves no stale selection for
				// DefaultSaveRule to use.
				ClearStateValue( m_SVNodeSource );

				GridState gdsSelectedGrid = (GridState)selectedGrid;

				// Only the first selected row is used.
				if ( gdsSelectedGrid.SelectedRows.Count > 0 ) 
				{
					ACCOUNTADDRESS_SERVICE_TYPE accountAddressOrService = new ACCOUNTADDRESS_SERVICE_TYPE();
					accountAddressOrService.NodeSource = Converter.CastToString( 
						gdsSelectedGrid.SelectedRows[0].Cells[3].Value );
					accountAddressOrService.QualifiedColumn = Converter.CastToString( 
						gdsSelectedGrid.SelectedRows[0].Cells[1].Value ); 
					accountAddressOrService.ProductFamily = Converter.CastToString( 
						gdsSelectedGrid.SelectedRows[0].Cells[2].Value );
					accountAddressOrService.DisplayName = Converter.CastToString( 
						gdsSelectedGrid.SelectedRows[0].Cells[0].Value );

					// Only one grid keeps a selection at a time, which keeps the saved node source
					// matched to the grid that was last clicked.
					if ( nonSelectedGrid != null )
					{
						GridState gdsNonSelectedGrid = (GridState)nonSelectedGrid;
						result += gdsNonSelectedGrid.ClearSelections();
					}

					// If clearing the other grid fails, no selection is saved and saving shows the
					// select-account message.
					if ( result.IsSuccess ) 
					{
						SaveStateValue( m_SVNodeSource, accountAddressOrService );
					} 
				}
			}
			return result;
		}
		#endregion
	}
}
