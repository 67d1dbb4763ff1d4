using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Welririx.Core.Data;
using Welririx.Core.Utility;
using Welririx.UI.Web.Layout;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welririx.Billing.Tests
{
	/// <summary>
	/// A fresh database made from the shipped schema files and a shell that plays the browser;
	/// fixtures are built through the screens, as a user would.
	/// </summary>
	public class Harness : IDisposable
	{
		public const string Main = "Welririx.Billing.ManagePenaltyTableDetailApplet";
		public const string T1 = "Table:1_Code:1";
		public const string I = "gdInitialPenaltyTableFreq", R = "gdRecurringPenaltyTableFreq";
		private readonly string m_sFile = Path.GetTempFileName();
		private readonly Shell m_objShell = new Shell();

		/// <summary>What the browser showed after the last line.</summary>
		public string Out;

		public Harness()
		{
			Settings.ConnectionString = "Data Source=" + m_sFile;
			foreach (string l_sSchema in new[] { "Modules.sql", "Billing.sql" })
			{
				Database.Execute(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, l_sSchema)));
			}
		}

		public void Dispose()
		{
			File.Delete(m_sFile);
		}

		/// <summary>
		/// Runs the lines; none may end in an error or an exception. Gives the last output.
		/// </summary>
		public string Do(params string[] p_aLines)
		{
			foreach (string l_sLine in p_aLines)
			{
				Out = m_objShell.Execute(l_sLine);
				Assert.DoesNotMatch("(?m)^  (exception|error): ", Out);
			}
			return Out;
		}

		/// <summary>
		/// Asserts that the output shows every text.
		/// </summary>
		public void Sees(params string[] p_aTexts)
		{
			foreach (string l_sText in p_aTexts)
			{
				Assert.Contains(l_sText, Out);
			}
		}

		/// <summary>
		/// Asserts that the line showing p_sControl has the validation message p_sMessage under it.
		/// </summary>
		public void SeesUnder(string p_sControl, string p_sMessage)
		{
			Assert.Matches(Regex.Escape(p_sControl) + @"[^\n]*\n *! " + Regex.Escape(p_sMessage), Out.Replace("\r", ""));
		}

		/// <summary>
		/// Asserts that a message box shows p_sText, then answers OK to every open box.
		/// </summary>
		public void Box(string p_sText)
		{
			Assert.Contains("): " + p_sText + Environment.NewLine, Out);
			while (Out.Contains("message box ("))
			{
				Do("answer OK");
			}
		}

		/// <summary>
		/// Sets the tree's action node and raises the rule on it.
		/// </summary>
		public string On(string p_sNode, string p_sRule)
		{
			return Do("tree trPenaltyTableTree " + p_sNode, "do " + p_sRule);
		}

		public object Scalar(string p_sSql, params object[] p_aArgs)
		{
			return Database.Scalar(p_sSql, p_aArgs);
		}

		public void Sql(string p_sSql, params object[] p_aArgs)
		{
			Database.Execute(p_sSql, p_aArgs);
		}

		/// <summary>
		/// The values of p_sColumn in the rows, sorted and joined by commas.
		/// </summary>
		public string List(string p_sColumn, string p_sTableWhere, params object[] p_aArgs)
		{
			return Convert.ToString(Scalar("SELECT group_concat(v) FROM (SELECT " + p_sColumn + " AS v FROM " + p_sTableWhere + " ORDER BY 1)", p_aArgs));
		}

		public long Count(string p_sTableWhere, params object[] p_aArgs)
		{
			return Convert.ToInt64(Scalar("SELECT COUNT(*) FROM " + p_sTableWhere, p_aArgs));
		}

		/// <summary>
		/// A tree label's date, as the tree shows it.
		/// </summary>
		public static string D(string p_sDate)
		{
			return DateTime.Parse(p_sDate).ToShortDateString();
		}

		public static string Today
		{
			get { return DateTime.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); }
		}

		public void Code(string p_sCode, string p_sDescription)
		{
			On("Root", "OnClickContextMenuCreateCode");
			Do("set ebPenaltyCode " + p_sCode, "set ebDescription " + p_sDescription, "do DefaultSaveRule");
		}

		public void Table(int p_iCodeKey, string p_sDate)
		{
			On("Code:" + p_iCodeKey, "OnClickContextMenuCreateTable");
			Do("set ebEffectiveDate " + p_sDate, "do DefaultSaveRule");
		}

		/// <summary>
		/// Creates the first details under a node: the source's row, the model, the values' rows.
		/// </summary>
		public void Details(string p_sNode, int p_iSource, string p_sModel, params int[] p_aRows)
		{
			On(p_sNode, "OnClickContextMenuCreate");
			Do("select gdAccountAddress " + p_iSource, "do OnSelectAccountAddressGrid", "set rbaPenaltyModel " + p_sModel,
				"do DefaultSaveRule", "select gdNodeInfo " + string.Join(" ", p_aRows), "do DefaultSelectRule");
		}

		/// <summary>
		/// Opens the screen with code LATE (key 1), its table 1 of 2024-03-01 and the periodic
		/// account types Default (2), Commercial (3) and Government (4) under it.
		/// </summary>
		public void Setup()
		{
			Do("open " + Main);
			Code("LATE", "Late fee");
			Table(1, "2024-03-01");
			Details(T1, 1, "Periodic", 1, 2);
		}

		/// <summary>
		/// Adds a step to a grid of the open detail window and raises its add rule.
		/// </summary>
		public string Add(string p_sGrid, string p_sCells)
		{
			return Do("add " + p_sGrid + " " + p_sCells, p_sGrid == R ? "do OnClickAddRecurring" : "do OnClickAddInitial");
		}
	}
}
