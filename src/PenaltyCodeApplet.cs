/*
 * Runs the modal add/edit dialog for one penalty code. InitView saves the code key and mode in
 * state and opens the container page. SetDefaultValues registers a penalty code component and a
 * collection under fixed IDs, and InitialLoad loads the code by the saved key before swapping in
 * the info page. On save, DefaultSaveRule uses the saved mode to choose AddPenaltyCode or
 * UpdatePenaltyCode, and both skip the write when ValidatePenaltyCodeExists reports a match or a
 * failed check. The dialog closes only after a successful, non-duplicate save.
 */
using System;
using System.Collections;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
	public class PenaltyCodeApplet : ChildVisualApplet
	{
		#region Constants
		/// <summary>
		/// Saved mode values are compared against this enum; DefaultSaveRule treats Edit (2) as
		/// update and any other non-null value as add.
		/// </summary>
		private enum Penalty_MODE { Add = 1, Edit = 2 };

		private const string m_BILLING_ProductFamily = "Billing";
		private const string m_PenaltyCODE = "PenaltyCode";
		private const string m_PenaltyCODES = "PenaltyCodeCollection";

		private const string m_PenaltyCodeMoniker = "Welririx.Billing.PenaltyCode";
		private const string m_PenaltyCodeSMoniker = "Welririx.Billing.PenaltyCodeCollection";

		private const string m_CODEINFOContainer = "uccCodeInfo";
		private const string m_CODEControl = "ebPenaltyCode";
		private const string m_DESCRIPTIONControl = "ebDescription";

		private const string m_SVCodeKey = "CodeKey";
		private const string m_SVMODE = "Mode";

		private const string m_PenaltyTable_CODEPage = "PenaltyCodeContainer.aspx";
		private const string m_PenaltyTable_CODEINFOPage = "PenaltyCodeInfo.ascx";

		/// <summary>
		/// Codes attached to the error Results this applet builds; the shown methods raise
		/// NULLComponent and FAILEDOperation.
		/// </summary>
		public struct ResultCodesApplet
		{
			// For any Penalty Code Error.
			public const long NULLComponent = 0x0000000000000000;
			public const long NOTreeState = 0x0000000000000001;
			public const long FAILEDLoad = 0x0000000000000002;
			public const long NOTFOUNDData = 0x0000000000000003;
			public const long FAILEDOperation = 0x0000000000000004;
			public const long NOControlFound = 0x0000000000000005;
		}
		#endregion Constants

		ArrayList arReturnParams;

		public PenaltyCodeApplet()
			: base()
		{
			arReturnParams = new ArrayList();
		}

		protected override string PageUrl
		{ get { return PagePath + "/" + m_PenaltyTable_CODEPage; } }

		protected override Result SetDefaultValues()
		{
			Result l_rResult = Result.Success;

			l_rResult += base.SetDefaultValues();
			if (l_rResult.IsSuccess)
			{
				// InitialLoad, the save methods and the exists check fetch these components by the
				// IDs used here; a null component is not registered. The first uses a hard cast,
				// which throws if the moniker yields another type, while the second uses as and
				// gives null.
				IPenaltyCode l_objPenaltyCode = (IPenaltyCode)this.NewComponent(m_PenaltyCodeMoniker, this.CurrentUser);
				if (l_objPenaltyCode != null)
				{
					this.CompList.Add(l_objPenaltyCode, m_PenaltyCODE);
				}

				IPenaltyCodeCollection l_objPenaltyCodes = this.NewComponent(m_PenaltyCodeSMoniker, this.CurrentUser) as IPenaltyCodeCollection;
				if (l_objPenaltyCodes != null)
				{
					this.CompList.Add(l_objPenaltyCodes, m_PenaltyCODES);
				}
			}

			return l_rResult;
		}

		protected override void CleanUpStateSettings()
		{
			// Clears both values InitView saved.
			this.ClearStateValue(m_SVCodeKey);
			this.ClearStateValue(m_SVMODE);

			base.CleanUpStateSettings();
		}

		/// <SUMMARY>
		/// Called by the outside to initialize the Penalty Code View
		/// </SUMMARY>
		public Result InitView(int p_iPenaltyCodeKey, Object p_objCodeMode, string p_sTitle)
		{
			Result l_rResult = Result.Success;

			// Open the Modal Window
			SaveStateValue(m_SVMODE, p_objCodeMode);
			// Mode and key go into state before the window opens, because InitialLoad and
			// DefaultSaveRule read them from state, not from these arguments.
			SaveStateValue(m_SVCodeKey, p_iPenaltyCodeKey);
			l_rResult += base.OpenModalWindow(this.PageUrl, 460, 240, p_sTitle);

			return l_rResult;
		}

		protected override Result InitialLoad()
		{
			Result l_rResult = Result.Success;

			l_rResult += base.InitialLoad();
			if (l_rResult.IsSuccess)
			{
				// The saved key is loaded whatever the mode. The info page is swapped in and focus
				// moved to the code box only when base.InitialLoad and LoadByKey both succeed.
				IPenaltyCode l_PenaltyCode = (IPenaltyCode)CompList.GetByID(m_PenaltyCODE);
				l_PenaltyCode.PenaltyCodeKey = Converter.CastToInt(GetStateValue(m_SVCodeKey));
				l_rResult += l_PenaltyCode.LoadByKey();

				if (l_rResult.IsSuccess)
				{
					l_rResult += this.SwapPageInContainer(m_CODEINFOContainer, m_PenaltyTable_CODEINFOPage);
					l_rResult += this.Page.AddCommand(new CmdSetFocus(m_CODEControl));
				}
			}

			return l_rResult;
		}

		public override Result DefaultSaveRule()
		{
			// When page validation fails, or no mode is in state, nothing is written, Success is
			// returned and the window stays open.
			Result l_rResult = Result.Success;

			// Validate the fields
			if (this.ValidatePageControls())
			{
				// Get the Penalty Code component
				IPenaltyCode l_objPenaltyCode = (IPenaltyCode)CompList.GetByID(m_PenaltyCODE);
				if (l_objPenaltyCode != null)
				{
					Object l_objCODEMode = GetStateValue(m_SVMODE);
					if (l_objCODEMode != null)
					{
						Boolean l_blnIsValid = true;

						// Example: a saved mode of 2 unboxes to Edit and runs UpdatePenaltyCode,
						// while 1 runs AddPenaltyCode.
						if (Penalty_MODE.Edit == (Penalty_MODE)l_objCODEMode)
						{
							l_rResult += UpdatePenaltyCode(out l_blnIsValid);
						}
						else
						{
							l_rResult += AddPenaltyCode(out l_blnIsValid);
						}

						// Close the View
						// Only close the modal window if IsValid = true (validation passes)
						// When IsValid = false, validation failed or duplicate found, don't need to close the window
						if (l_rResult.IsSuccess)
						{
							// Closing needs both a successful Result and l_blnIsValid. A duplicate
							// keeps the Result successful but clears l_blnIsValid, and a failed
							// check or write fails the Result, so either way the dialog stays
							// open. The close passes false and the component's key back.
							if (l_blnIsValid)
								l_rResult += CloseModalView(true, new object[2] { false, l_objPenaltyCode.PenaltyCodeKey });
						}
					}
				}
				else
				{
					l_rResult += new Result(
						this,
						ResultCodesApplet.NULLComponent,
						ResultSeverity.Error,
						"Unable to create Penalty Code component in AddPenaltyCode().");
				}
			}

			return l_rResult;
		}

		private Result AddPenaltyCode(out Boolean p_IsValid)
		{
			Result l_rResult = Result.Success;
			Boolean l_blnIsValid = true;

			// Get the Penalty Code component
			IPenaltyCode l_objPenaltyCode = (IPenaltyCode)CompList.GetByID(m_PenaltyCODE);
			if (l_objPenaltyCode != null)
			{
				// When Code equals NullDefault.StringDefault, nothing is checked or added and
				// p_IsValid stays true, so DefaultSaveRule still closes the window.
				if (l_objPenaltyCode.Code != NullDefault.StringDefault)
				{
					// A true return covers both a match and a failed check. The duplicate message
					// appears only while the merged Result is still successful, which is what
					// separates the two cases.
					if (!ValidatePenaltyCodeExists(ref l_objPenaltyCode, ref l_rResult))
					{
						l_rResult += l_objPenaltyCode.Add();
						if (!l_rResult.IsSuccess)
						{
							l_rResult += new Result(
								this,
								ResultCodesApplet.FAILEDOperation,
								ResultSeverity.Error,
								"Unable to Add Penalty Code in AddPenaltyCode().");
						}
					}
					else if (l_rResult.IsSuccess)
					{
						l_rResult += this.DisplayMessage("CODEALREADYExists", m_CODEControl);
						l_blnIsValid = false;
					}
				}
			}
			else
			{
				l_rResult += new Result(
					this,
					ResultCodesApplet.NULLComponent,
					ResultSeverity.Error,
					"Unable to create Penalty Code component in AddPenaltyCode().");
			}

			p_IsValid = l_blnIsValid;
			return l_rResult;
		}

		private Result UpdatePenaltyCode(out Boolean p_IsValid)
		{
			Result l_rResult = Result.Success;
			Boolean l_blnIsValid = true;

			// Get the Penalty Code component
			IPenaltyCode l_objPenaltyCode = (IPenaltyCode)CompList.GetByID(m_PenaltyCODE);
			if (l_objPenaltyCode != null)
			{
				if (l_objPenaltyCode.Code != NullDefault.StringDefault)
				{
					// Same flow as AddPenaltyCode, except that a match shows the VALIDATECode
					// message and the write is Update.
					if (!ValidatePenaltyCodeExists(ref l_objPenaltyCode, ref l_rResult))
					{
						l_rResult += l_objPenaltyCode.Update();
						if (!l_rResult.IsSuccess)
						{
							l_rResult += new Result(
								this,
								ResultCodesApplet.FAILEDOperation,
								ResultSeverity.Error,
								"Unable to Update Penalty Code in UpdatePenaltyCode().");
						}
					}
					else if (l_rResult.IsSuccess)
					{
						l_rResult += this.DisplayMessage("VALIDATECode", m_CODEControl);
						l_blnIsValid = false;
					}
				}
			}
			else
			{
				l_rResult += new Result(
					this,
					ResultCodesApplet.NULLComponent,
					ResultSeverity.Error,
					"Unable to create Penalty Code component in AddPenaltyCode().");
			}

			p_IsValid = l_blnIsValid;
			return l_rResult;
		}

		/// <summary>
		/// Returns true when the collection load yields any rows; a failed load adds its error
		/// Result to p_rResult and returns true as well.
		/// </summary>
		private Boolean ValidatePenaltyCodeExists(ref IPenaltyCode p_objPenaltyCode, ref Result p_rResult)
		{
			Result l_rResult = Result.Success;
			Boolean l_Exists = false;

			// Get the Penalty Code collection component
			IPenaltyCodeCollection l_objPenaltyCodes = (IPenaltyCodeCollection)CompList.GetByID(m_PenaltyCODES);
			if (l_objPenaltyCodes != null)
			{
				// Check if combination of PenaltyCode and any active penalty table exists
				l_rResult += l_objPenaltyCodes.LoadPenaltyCodes(p_objPenaltyCode.PenaltyCodeKey, p_objPenaltyCode.Code.Trim());
				// The collection is loaded with the component's key and its trimmed code, so " A1
				// " is looked up as "A1". Any returned row counts as a match.
				if (l_rResult.IsSuccess)
				{
					if (l_objPenaltyCodes.Count > 0)
					{
						l_Exists = true;
					}
				}
				else
				{
					l_rResult += new Result(
						this,
						ResultCodesApplet.FAILEDOperation,
						ResultSeverity.Error,
						"Unable to load Penalty Codes in ValidatePenaltyCodeExists().");
				}
			}
			else
			{
				l_rResult += new Result(
					this,
					ResultCodesApplet.NULLComponent,
					ResultSeverity.Error,
					"Unable to create Penalty Codes Collection in ValidatePenaltyCodeExists().");
			}

			// Errors are merged into the caller's Result. A failure also forces a true return, so
			// no write follows a failed check.
			p_rResult += l_rResult;
			return l_Exists || !l_rResult.IsSuccess;
		}

		private Result SwapPageInContainer(string p_sUCC, string p_sPageName)
		{
			Result l_rResult = Result.Success;

			// Builds the control path under PagePath; for example, uccCodeInfo gets PagePath +
			// "/PenaltyCodeInfo.ascx".
			l_rResult += this.SwapView(p_sUCC, PagePath + "/" + p_sPageName);

			return l_rResult;
		}

		private Result DisplayMessage(string p_strMsgID, string p_strControlID)
		{
			Result l_rResult = Result.Success;
			string l_strMessage = NullDefault.StringDefault;

			// Text comes from the string resources by message ID. An ID equal to
			// NullDefault.StringDefault opens an OK message box, and any other ID is decorated
			// with GetDecoratedName and gets the text as its validation message. A failed load or
			// display adds a FAILEDOperation error.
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


	}
}
