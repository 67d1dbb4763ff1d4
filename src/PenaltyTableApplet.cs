/*
 * Runs the modal add/edit dialog for a penalty table entry that belongs to a penalty code.
 * InitView stores the code key, table key and mode in state and opens the container page.
 * InitialLoad either loads the existing table by key or attaches the code key to a new table, then
 * swaps in the info page. DefaultSaveRule routes by mode to AddPenaltyTable or UpdatePenaltyTable.
 * These require an effective date, refuse a code/date pair that ValidatePenaltyTableExists reports
 * as taken, and close the dialog themselves after a successful write.
 */
using System;
using System.Diagnostics;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
	public class PenaltyTableApplet : ChildVisualApplet
	{
		#region Constants
		/// <summary>
		/// Edit (2) means update in InitialLoad and DefaultSaveRule; any other non-null saved value
		/// is treated as add.
		/// </summary>
		private enum Penalty_MODE { Add = 1, Edit = 2 };

		private const string m_BILLING_ProductFamily = "Billing";
		private const string m_PenaltyTABLE = "PenaltyTable";
		private const string m_PenaltyTABLES = "PenaltyTableCollection";

		private const string m_PenaltyTableMoniker = "Welririx.Billing.PenaltyTable";
		private const string m_PenaltyTableSMoniker = "Welririx.Billing.PenaltyTableCollection";

		private const string m_TABLEINFOContainer = "uccTableInfo";
		private const string m_CODEControl = "ebPenaltyCode";
		private const string m_DESCRIPTIONControl = "ebDescription";
		private const string m_EFFECTIVEDATEControl = "ebEffectiveDate";

		private const string m_SVCodeKey = "CodeKey";
		private const string m_SVTableKey = "TableKey";
		private const string m_SVMODE = "Mode";

		private const string m_PenaltyTable_TABLEPage = "PenaltyTableContainer.aspx";
		private const string m_PenaltyTable_TABLEINFOPage = "PenaltyTableInfo.ascx";

		protected override string PageUrl
		{ get { return PagePath + "/" + m_PenaltyTable_TABLEPage; } }
		#endregion

		public PenaltyTableApplet()
			: base()
		{}

		/// <SUMMARY>
		/// Supply the default values. 
		/// </SUMMARY>
		protected override Result SetDefaultValues()
		{
			Result l_rResult = Result.Success;

			l_rResult += base.SetDefaultValues();
			if (l_rResult.IsSuccess)
			{
				// The IDs used here are how InitialLoad, the save methods and the exists check
				// find these components. A null component is not registered; the first uses a hard
				// cast, which throws on another type, and the second uses as.
				IPenaltyTable l_objPenaltyTable = (IPenaltyTable)this.NewComponent(m_PenaltyTableMoniker, this.CurrentUser);
				if (l_objPenaltyTable != null)
				{
					this.CompList.Add(l_objPenaltyTable, m_PenaltyTABLE);
				}

				IPenaltyTableCollection l_objPenaltyTables = this.NewComponent(m_PenaltyTableSMoniker, this.CurrentUser) as IPenaltyTableCollection;
				if (l_objPenaltyTables != null)
				{
					this.CompList.Add(l_objPenaltyTables, m_PenaltyTABLES);
				}
			}

			return l_rResult;
		}

		protected override void CleanUpStateSettings()
		{
			// Clears all three values InitView saved.
			this.ClearStateValue(m_SVCodeKey);
			this.ClearStateValue(m_SVTableKey);
			this.ClearStateValue(m_SVMODE);

			base.CleanUpStateSettings();
		}

		/// <SUMMARY>
		/// Called by the outside to initialize the Penalty Table View
		/// </SUMMARY>
		public Result InitView(int p_iPenaltyCodeKey, int p_iPenaltyTableKey, Object p_objTableMode, string p_sTitle)
		{
			Result l_rResult = Result.Success;

			// Save the settings
			SaveStateValue(m_SVMODE, p_objTableMode);
			// Both keys are saved, but InitialLoad uses only one per mode: the table key in edit
			// mode and the code key in add mode.
			SaveStateValue(m_SVCodeKey, p_iPenaltyCodeKey);
			SaveStateValue(m_SVTableKey, p_iPenaltyTableKey);

			// Open the Modal Window
			l_rResult += base.OpenModalWindow(this.PageUrl, 540, 340, p_sTitle);

			return l_rResult;
		}

		/// <SUMMARY>
		/// Switch the view based on the Parent's page state.
		/// Initialize the Child Applet with the parent's state values.
		/// </SUMMARY>
		protected override Result InitialLoad()
		{
			Result l_rResult = Result.Success;

			l_rResult += base.InitialLoad();
			if (l_rResult.IsSuccess)
			{
				IPenaltyTable l_PenaltyTable = (IPenaltyTable)CompList.GetByID(m_PenaltyTABLE);

				// With no saved mode nothing is loaded and the info page is not swapped in, yet
				// the Result stays successful.
				Object l_objTableMode = GetStateValue(m_SVMODE);
				if (l_objTableMode != null)
				{
					if (Penalty_MODE.Edit == (Penalty_MODE)l_objTableMode)
					{
						// Example: mode 2 with table key 15 loads table 15. Mode 1 with code key 7
						// skips loading and sets the new table's PenaltyCode.PenaltyCodeKey to 7
						// for the later Add.
						l_PenaltyTable.PenaltyTableKey = Converter.CastToInt(GetStateValue(m_SVTableKey));
						l_rResult += l_PenaltyTable.LoadByKey();
					}
					else
					{
						l_PenaltyTable.PenaltyCode.PenaltyCodeKey = Converter.CastToInt(GetStateValue(m_SVCodeKey));
					}

					// Focus goes to the effective date box, the field that both save paths
					// require.
					if (l_rResult.IsSuccess)
					{
						l_rResult += this.SwapPageInContainer(m_TABLEINFOContainer, m_PenaltyTable_TABLEINFOPage);
						l_rResult += this.Page.AddCommand(new CmdSetFocus(m_EFFECTIVEDATEControl));
					}
				}
			}

			return l_rResult;
		}

		public override Result DefaultSaveRule()
		{
			Result l_rResult = Result.Success;

			// Validate the fields
			if (this.ValidatePageControls())
			{
				// Closing happens inside AddPenaltyTable and UpdatePenaltyTable. Here a failed
				// page validation or missing mode just returns Success with no write.
				Object l_objTableMode = GetStateValue(m_SVMODE);
				if (l_objTableMode != null)
				{
					if (Penalty_MODE.Edit == (Penalty_MODE)l_objTableMode)
					{
						l_rResult += UpdatePenaltyTable();
					}
					else
					{
						l_rResult += AddPenaltyTable();
					}
				}
			}
			return l_rResult;
		}

		private Result AddPenaltyTable()
		{
			Result l_rResult = Result.Success;

			// Get the Penalty Table component
			IPenaltyTable l_objPenaltyTable = (IPenaltyTable)CompList.GetByID(m_PenaltyTABLE);
			if (l_objPenaltyTable != null)
			{
				// A date equal to NullDefault.DateTimeDefault counts as missing: the
				// VALIDATEEffectiveDate message is shown under the date box and nothing is saved.
				if (l_objPenaltyTable.EffectiveDate != NullDefault.DateTimeDefault)
				{
					// l_rResult is passed by ref, so errors from the check land in this method's
					// Result. A true return skips the Add, and the dialog stays open because
					// closing only follows a successful Add.
					if (!this.ValidatePenaltyTableExists(ref l_objPenaltyTable, ref l_rResult))
					{
						l_rResult += l_objPenaltyTable.Add();
						if (l_rResult.IsSuccess)
						{
							// Close the View
							l_rResult += this.CloseModalView(true, new object[2] { false, l_objPenaltyTable.PenaltyTableKey });
						}
						else
						{
							l_rResult += new Result(
								this,
								ResultCodesApplet.FAILEDOperation,
								ResultSeverity.Error,
								"Unable to Add Penalty Table in UpdatePenaltyTable().");
						}
					}
				}
				else
				{
					l_rResult += this.DisplayMessage("VALIDATEEffectiveDate", m_EFFECTIVEDATEControl);
				}

			}
			else
			{
				l_rResult += new Result(
					this,
					ResultCodesApplet.NULLComponent,
					ResultSeverity.Error,
					"Unable to create Penalty Table component in AddPenaltyTable().");
			}

			return l_rResult;
		}

		private Result UpdatePenaltyTable()
		{
			Result l_rResult = Result.Success;

			// Get the Penalty Table component
			IPenaltyTable l_objPenaltyTable = (IPenaltyTable)CompList.GetByID(m_PenaltyTABLE);
			if (l_objPenaltyTable != null)
			{
				// Same checks as the add path, ending in Update.
				if (l_objPenaltyTable.EffectiveDate != NullDefault.DateTimeDefault)
				{
					if (!this.ValidatePenaltyTableExists(ref l_objPenaltyTable, ref l_rResult))
					{
						l_rResult += l_objPenaltyTable.Update();
						if (l_rResult.IsSuccess)
						{
							// Close the View
							l_rResult += this.CloseModalView(true, new object[2] { true, l_objPenaltyTable.PenaltyTableKey });
						}
						else
						{
							l_rResult += new Result(
								this,
								ResultCodesApplet.FAILEDOperation,
								ResultSeverity.Error,
								"Unable to Update Penalty Table in UpdatePenaltyTable().");
						}
					}
				}
				else
				{
					l_rResult += this.DisplayMessage("VALIDATEEffectiveDate", m_EFFECTIVEDATEControl);
				}
			}
			else
			{
				l_rResult += new Result(
					this,
					ResultCodesApplet.NULLComponent,
					ResultSeverity.Error,
					"Unable to create Penalty Table component in UpdatePenaltyTable().");
			}

			return l_rResult;
		}

		/// <summary>
		/// Shows the duplicate message itself and returns true when the code/date pair is taken; a
		/// failed check adds its error Result to p_rResult and returns true as well.
		/// </summary>
		private Boolean ValidatePenaltyTableExists(ref IPenaltyTable p_objPenaltyTable, ref Result p_rResult)
		{
			Result l_rResult = Result.Success;
			Boolean l_Exists = false;

			// Get the Penalty Table collection component
			IPenaltyTableCollection l_objTables = (IPenaltyTableCollection)CompList.GetByID(m_PenaltyTABLES);
			if (l_objTables != null)
			{
				// Check if combination of PenaltyCode and EffectiveDate exists
				l_rResult += l_objTables.CheckPenaltyCodeAndEffectiveDate(
					p_objPenaltyTable.PenaltyTableKey,
					p_objPenaltyTable.PenaltyCode.Code.Trim(),
					p_objPenaltyTable.EffectiveDate,
					ref l_Exists);

				// The check receives the table's own key, the trimmed code and the date, and
				// reports through l_Exists. The duplicate message is shown here under the date
				// box, so callers add none.
				if (l_rResult.IsSuccess)
				{
					if (l_Exists)
					{
						l_rResult += this.DisplayMessage("ALREADYExists", m_EFFECTIVEDATEControl);
					}
				}
				else
				{
					l_rResult += new Result(
						this,
						ResultCodesApplet.FAILEDOperation,
						ResultSeverity.Error,
						"Unable to check Penalty Tables in ValidatePenaltyTableExists().");
				}
			}
			else
			{
				l_rResult += new Result(
					this,
					ResultCodesApplet.NULLComponent,
					ResultSeverity.Error,
					"Unable to create Penalty Table Collection in ValidatePenaltyTableExists().");
			}

			p_rResult += l_rResult;
			// Merges into the caller's Result. Any failure, including a failed DisplayMessage,
			// also makes it return true.
			return l_Exists || !l_rResult.IsSuccess;
		}

		private Result SwapPageInContainer(string p_sUCC, string p_sPageName)
		{
			Result l_rResult = Result.Success;

			// Builds the control path under PagePath; for example, uccTableInfo gets PagePath +
			// "/PenaltyTableInfo.ascx".
			l_rResult += this.SwapView(p_sUCC, PagePath + "/" + p_sPageName);

			return l_rResult;
		}

		private Result DisplayMessage(string p_strMsgID, string p_strControlID)
		{
			Result l_rResult = Result.Success;
			string l_strMessage = NullDefault.StringDefault;

			// The message text is loaded by ID. An ID equal to NullDefault.StringDefault opens an
			// OK box, and any other ID is decorated and gets the text as its validation message. A
			// failed load or display adds a FAILEDOperation error.
			l_rResult += ServerApplication.Strings.LoadLocalString(ref l_strMessage, this, p_strMsgID);
			if (l_rResult.IsSuccess)
			{
				if (p_strControlID.Equals(NullDefault.StringDefault))
				{
					// Display the message in a message box.
					l_rResult += base.OpenMessageBox(l_strMessage, CmdShowMessageBox.MessageBoxType.OK);
				}
				else
				{
					// Display the message below the control.
					l_rResult += this.Page.AddCommand(new CmdSetValidationMsg(GetDecoratedName(p_strControlID), l_strMessage));
				}

				if (!l_rResult.IsSuccess)
				{
					l_rResult += new Result(
						this,
						ResultCodesApplet.FAILEDOperation,
						ResultSeverity.Error,
						"Display Message failed in DisplayMessage().");
				}
			}
			else
			{
				l_rResult += new Result(
					this,
					ResultCodesApplet.FAILEDOperation,
					ResultSeverity.Error,
					"Unable to read resource file in DisplayMessage().");

			}

			return l_rResult;
		}

		/// <summary>
		/// Codes attached to the error Results raised here; the shown methods use NULLComponent and
		/// FAILEDOperation.
		/// </summary>
		public struct ResultCodesApplet
		{
			// For any Penalty Table Error.
			public const long NULLComponent = 0x0000000000000000;
			public const long NOTreeState = 0x0000000000000001;
			public const long FAILEDLoad = 0x0000000000000002;
			public const long NOTFOUNDData = 0x0000000000000003;
			public const long FAILEDOperation = 0x0000000000000004;
			public const long NOControlFound = 0x0000000000000005;
		}
	}
}
