using System;
using System.Data;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.Security;

namespace Welririx.Billing.Common.Components
{
	/// <summary>
	/// Helpers that applets share.
	/// </summary>
	public class AppletUtilities
	{
		/// <summary>
		/// Gives the key and display name of the formula handler registered for the moniker and
		/// event under the display name p_sFormulaName; the key stays 0 when there is none.
		/// </summary>
		public Result ValidateFormula(User p_objUser, string p_sMoniker, string p_sEventName, string p_sFormulaName, out int p_iHandlerKey, out string p_sHandlerDisplayName)
		{
			Result result = Result.Success;
			p_iHandlerKey = NullDefault.IntDefault;
			p_sHandlerDisplayName = NullDefault.StringDefault;
			try
			{
				DataTable l_dtHandlers = Database.Query(
					"SELECT FormulaHandlerKey, DisplayName FROM FormulaHandler WHERE Moniker = @p0 AND EventName = @p1 AND DisplayName = @p2",
					p_sMoniker, p_sEventName, p_sFormulaName.Trim());
				if (l_dtHandlers.Rows.Count > 0)
				{
					p_iHandlerKey = Converter.CastToInt(l_dtHandlers.Rows[0]["FormulaHandlerKey"]);
					p_sHandlerDisplayName = Converter.CastToString(l_dtHandlers.Rows[0]["DisplayName"]);
				}
			}
			catch (Exception l_objException)
			{
				result += new Result(this, 2, ResultSeverity.Error, l_objException.Message);
			}
			return result;
		}
	}
}
