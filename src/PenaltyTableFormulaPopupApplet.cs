using System;
using System.Data;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.Billing
{
	/// <summary>
	/// Modal list of the formulas registered for a moniker and event; the chosen row goes back to
	/// the caller as the grid's state (key and column gcDispName).
	/// </summary>
	public class PenaltyTableFormulaPopupApplet : ChildVisualApplet
	{
		#region Constants
		private const string m_FORMULAGrid = "gdFormula";

		private const string m_SVMoniker = "Moniker";
		private const string m_SVEventName = "EventName";

		private const string m_FORMULAPage = "PenaltyTableFormulaPopup.aspx";

		public struct ResultCodesApplet
		{
			public const long NOControlFound = 0x0000000000000000;
			public const long FAILEDLoad = 0x0000000000000001;
		}
		#endregion Constants

		protected override string PageUrl
		{ get { return PagePath + "/" + m_FORMULAPage; } }

		protected override void CleanUpStateSettings()
		{
			this.ClearStateValue(m_SVMoniker);
			this.ClearStateValue(m_SVEventName);

			base.CleanUpStateSettings();
		}

		/// <summary>
		/// Keeps the moniker and event for InitialLoad and opens the list. The three numbers the
		/// caller passes (all zero) are not used.
		/// </summary>
		public Result InitView(string p_sMoniker, string p_sEventName, string p_sTitle, int p_iParam1, int p_iParam2, int p_iParam3)
		{
			Result l_rResult = Result.Success;

			SaveStateValue(m_SVMoniker, p_sMoniker);
			SaveStateValue(m_SVEventName, p_sEventName);
			l_rResult += base.OpenModalWindow(this.PageUrl, 360, 400, p_sTitle);

			return l_rResult;
		}

		/// <summary>
		/// Fills the grid with the formulas registered for the saved moniker and event, by display
		/// name.
		/// </summary>
		protected override Result InitialLoad()
		{
			Result l_rResult = Result.Success;

			l_rResult += base.InitialLoad();
			if (l_rResult.IsSuccess)
			{
				Grid l_gdFormula = FindControl(m_FORMULAGrid) as Grid;
				if (l_gdFormula != null)
				{
					try
					{
						DataTable l_dtFormulas = Database.Query(
							"SELECT FormulaHandlerKey, DisplayName AS gcDispName FROM FormulaHandler " +
							"WHERE Moniker = @p0 AND EventName = @p1 ORDER BY DisplayName",
							Converter.CastToString(GetStateValue(m_SVMoniker)),
							Converter.CastToString(GetStateValue(m_SVEventName)));
						l_rResult += l_gdFormula.AddData(l_dtFormulas);
					}
					catch (Exception l_eError)
					{
						l_rResult += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error,
							"Unable to load the formulas in InitialLoad(): " + l_eError.Message);
					}
				}
				else
				{
					l_rResult += new Result(this, ResultCodesApplet.NOControlFound, ResultSeverity.Error,
						"Unable to find the formula grid in InitialLoad().");
				}
			}

			return l_rResult;
		}

		/// <summary>
		/// Closes with the grid's state; the caller reads its SelectedKey and gcDispName.
		/// </summary>
		public override Result DefaultSelectRule()
		{
			Result l_rResult = Result.Success;

			GridState l_gsFormula = GetControlValueContaining(m_FORMULAGrid) as GridState;
			if (l_gsFormula != null)
			{
				l_rResult += this.CloseModalView(true, l_gsFormula);
			}
			else
			{
				l_rResult += new Result(this, ResultCodesApplet.NOControlFound, ResultSeverity.Error,
					"Unable to find the formula grid in DefaultSelectRule().");
			}

			return l_rResult;
		}

		/// <summary>
		/// Closes without a formula; the caller leaves its cell as it is.
		/// </summary>
		public override Result DefaultCloseRule()
		{
			Result l_rResult = Result.Success;

			l_rResult += this.CloseModalView(true);

			return l_rResult;
		}
	}
}
