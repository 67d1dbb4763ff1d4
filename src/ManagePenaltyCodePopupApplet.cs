/*
 * Runs a search popup for penalty codes. InitView stores an optional starting code in state and
 * opens the search page, and InitialLoad copies that code into the code search box. PerformSearch
 * then turns the code and description boxes into Like filters for the base search.
 * CleanUpStateSettings clears the saved code again.
 */
using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web.Controls;
using Welririx.Search;

namespace Welririx.Billing
{
	public class ManagePenaltyCodePopupApplet : SearchApplet
	{
		#region Constants
		private const string m_BILLING_ProductFamily = "Billing";
		private const string m_PenaltyCodeMoniker = "Welririx.Billing.PenaltyCode";
		private const string m_PenaltyCodeSMoniker = "Welririx.Billing.PenaltyCodeCollection";

		private const string m_SVPenaltyCode = "PenaltyCode";

		private const string m_PenaltyCodeSearchPage = "ManagePenaltyCodePopup.ascx";
		private const string m_PenaltyCodeGridControl = "gdPenaltyCode";

		/// <summary>
		/// Codes attached to the error Results this applet builds; the shown methods raise only
		/// FAILEDOperation.
		/// </summary>
		public struct ResultCodesApplet
		{
			public const long NULLComponent = 0x0000000000000000;
			public const long FAILEDLoad = 0x0000000000000001;
			public const long NOTFOUNDData = 0x0000000000000002;
			public const long FAILEDOperation = 0x0000000000000003;
		}
		#endregion Constants

		public ManagePenaltyCodePopupApplet()
			: base()
		{ }

		protected override string PageUrl
		{ get { return PagePath + "/" + m_PenaltyCodeSearchPage; } }

		protected override void CleanUpStateSettings()
		{
			ClearStateValue(m_SVPenaltyCode);
			base.CleanUpStateSettings();
		}

		public Result InitView(string p_sPenaltyCode)
		{
			Result l_rResult = Result.Success;
			// Saved before base.InitView so that InitialLoad can read it back when the page loads.
			this.SaveStateValue(m_SVPenaltyCode, p_sPenaltyCode);

			l_rResult += base.InitView(true, true, PageUrl);
			return l_rResult;
		}

		protected override Result InitialLoad()
		{
			Result l_rResult = Result.Success;

			Object l_oPenaltyCode = GetStateValue(m_SVPenaltyCode);
			// With no saved code the search box is left as the page gives it.
			if (l_oPenaltyCode != null)
			{
				l_rResult += base.SetControlValue("SearchEdit_ebPenaltyCode", Converter.CastToString(l_oPenaltyCode));
			}

			l_rResult += base.InitialLoad();
			return l_rResult;
		}

		private Result DisplayMessage(string p_strMsgID, string p_strControlID)
		{
			Result l_rResult = Result.Success;
			string l_strMessage = NullDefault.StringDefault;

			// If the text cannot be loaded, a FAILEDOperation error is added and nothing is shown.
			// A control ID equal to NullDefault.StringDefault opens a message box, and any other
			// ID gets the text as its validation message, using the ID as given.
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
					l_rResult += this.Page.AddCommand(new CmdSetValidationMsg(p_strControlID, l_strMessage));
				}

				if (!l_rResult.IsSuccess)
				{
					l_rResult += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, ServerApplication.Strings.LoadLocalString("DisplayMessageFailedDisplayMessage", this));
				}
			}
			else
			{
				l_rResult += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, ServerApplication.Strings.LoadLocalString("DisplayMessageUnabletoReadFile", this));
			}

			return l_rResult;
		}

		protected override Result PerformSearch(DBOperativeCollection wheres, bool substitute)
		{
			Result l_rResult = Result.Success;
			// Both start at NullDefault.StringDefault, and an empty value from the base lookup
			// leaves them there, so such a field adds no criterion.
			string l_sPenaltyCode = NullDefault.StringDefault;
			string l_sDescription = NullDefault.StringDefault;

			l_rResult += GetFormControlValue("SearchEdit_ebPenaltyCode", ref l_sPenaltyCode);
			l_rResult += GetFormControlValue("SearchEdit_ebDescription", ref l_sDescription);

			// The filter is rebuilt from the two boxes, and the incoming wheres and substitute
			// arguments are not passed on. For example, code "PX" with no description gives one
			// Like criterion on PenaltyCode.Code.
			DBOperativeCollection l_colPenaltyCodeDBOperCol = new DBOperativeCollection();

			// To determine whether the critieria is set
			if (l_sPenaltyCode != NullDefault.StringDefault)
			{
				l_colPenaltyCodeDBOperCol.Add(
					new IDOperativeByCommonID(m_BILLING_ProductFamily, "PenaltyCode.Code", ComparisonOperator.Like, l_sPenaltyCode));
			}

			if (l_sDescription != NullDefault.StringDefault)
			{
				l_colPenaltyCodeDBOperCol.Add(
					new IDOperativeByCommonID(m_BILLING_ProductFamily, "PenaltyCode.Description", ComparisonOperator.Like, l_sDescription));
			}

			l_rResult += base.PerformSearch(l_colPenaltyCodeDBOperCol, false);

			return l_rResult;
		}

		private Result GetFormControlValue(string p_ControlName, ref string p_ControlValue)
		{
			Result l_rResult = Result.Success;

			// The base lookup by partial name comes first. Only when it returns null is the
			// EditBox found by decorated name, and its Text is then used as is. If neither finds
			// the control, an error naming it is returned and p_ControlValue is unchanged.
			Object l_oControlValue = base.GetControlValueContaining(p_ControlName);
			if (l_oControlValue != null)
			{
				if (Converter.CastToString(l_oControlValue).Length > 0)
				{
					p_ControlValue = Converter.CastToString(l_oControlValue);
				}
			}
			else
			{
				EditBox l_objControl = FindControl(GetDecoratedName(p_ControlName)) as EditBox;
				if (l_objControl != null)
				{
					p_ControlValue = l_objControl.Text;
				}
				else
				{
					l_rResult += new Result(
						this,
						ResultCodesApplet.FAILEDOperation,
						ResultSeverity.Error,
						ServerApplication.Strings.LoadLocalString("GetFormControlValueUnabletoGetControlValue", this, p_ControlName));
				}
			}

			return l_rResult;
		}

	}
}
