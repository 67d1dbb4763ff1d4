/*
 * Drives the penalty tree through the Harness shell and checks node labels, keys, context menus,
 * expansion and the info page each click loads. Each test builds its own database, so keys follow
 * creation order.
 */
using Xunit;
using static Welririx.Billing.Tests.Harness;

namespace Welririx.Billing.Tests
{
	public class TreeTests
	{
		[Fact]
		public void OpeningAsTabOrModalShowsRootAndEachCodeWithItsMenu()
		{
			using (Harness h = new Harness())
			{
				h.Do("open " + Main);
				h.Code("LATE", "Late fee");
				h.Table(1, "2024-03-01");
				h.Code("FEE", "Other fee");
				// The same checks run after a plain open and after an open with an argument; Sees
				// reads only the last output.
				foreach (string l_sOpen in new[] { "open " + Main, "open " + Main + " 1" })
				{
					h.Do(l_sOpen);
					h.Sees("+ Penalty Codes [Root] {Create Penalty Code}",
						"+ LATE [Code:1] {Create Penalty Table, Modify Penalty Code, Remove Penalty Code}",
						"- FEE [Code:2] {Create Penalty Table, Modify Penalty Code, Remove Penalty Code}",
						"uccDetailInfo: [PenaltyTableBlank.ascx]");
				}
				// This matches only the second open's output, which is the modal one.
				h.Sees("opened modal: Penalty Table Setup [ManagePenaltyTableDetail.aspx]");
			}
		}

		[Fact]
		public void ExpandingShowsTablesByDateThenDetailsThenChildren()
		{
			using (Harness h = new Harness())
			{
				h.Setup();
				h.Details("3_" + T1, 2, "Periodic", 1, 2);
				h.Table(1, "2025-01-01");
				h.Details("Table:2_Code:1", 1, "Periodic", 4);
				// Reopening the screen collapses the tree before the expansion checks.
				h.Do("open " + Main);
				h.On("Code:1", "OnExpandNode");
				h.Sees("+ LATE (" + D("2024-03-01") + ") [Table:1_Code:1] {Create Penalty Detail, Modify Penalty Table, Remove Penalty Table}",
					"+ LATE (" + D("2025-01-01") + ") [Table:2_Code:1]");
				// Detail labels show their table's effective date, so this fragment is built once.
				string l_sDate = " (" + D("2024-03-01") + ") [";
				h.On(T1, "OnExpandNode");
				h.Sees("+ Commercial" + l_sDate + "3_" + T1 + "] {Create Penalty Detail, Modify Penalty Detail, Clone Penalty Detail, Remove Penalty Detail}",
					"- Government" + l_sDate + "4_" + T1 + "]",
					"- Default" + l_sDate + "2_" + T1 + "] {Create Penalty Detail, Modify Penalty Detail}");
				h.On("Table:2_Code:1", "OnExpandNode");
				h.Sees("- Residential (" + D("2025-01-01") + ") [9_Table:2_Code:1]");
				// A detail of the first table, after the second table was expanded.
				h.On("3_" + T1, "OnExpandNode");
				h.Sees("- Electric" + l_sDate + "6_3_" + T1 + "]", "- Gas" + l_sDate + "7_3_" + T1 + "]");
			}
		}

		[Fact]
		public void ClickingCodeTableOrDetailShowsItsReadOnlyInfoPage()
		{
			using (Harness h = new Harness())
			{
				h.Setup();
				h.Details("3_" + T1, 3, "OneTime", 1);
				h.Details("4_" + T1, 2, "Monthly", 1);
				// One initial and one recurring step are added to Commercial, so its read-only
				// info page has a row in each grid.
				h.On("3_" + T1, "OnClickContextMenuModify");
				h.Add(I, "gcNumberOfDays=0 gcPenaltyPercentage=0.05 gcPenaltyType=IsPenalty");
				h.Add(R, "gcRNumberOfDays=30 gcRPenaltyPercentage=0.02 gcRPenaltyType=IsInterest");
				h.Do("do DefaultCloseRule");
				h.On("Code:1", "OnClickNode");
				h.Sees("uccDetailInfo: [PenaltyCodeInfo.ascx]", "ebPenaltyCode = LATE (disabled)", "ebDescription = Late fee (disabled)");
				h.On(T1, "OnClickNode");
				h.Sees("uccDetailInfo: [PenaltyTableInfo.ascx]", "ebPenaltyCode = LATE (disabled)", "ebEffectiveDate = 2024-03-01 (disabled)");
				h.On("3_" + T1, "OnClickNode");
				h.Sees("uccDetailInfo: [PenaltyTableDetailPeriodic.ascx]", "ebEffectiveDate = 2024-03-01 (disabled)", "cbIsDailyInterest = False (disabled)",
					I + ": gcPenaltyTableFrequencyKey | gcNumberOfDays | gcPenaltyPercentage | gcFormula | gcPenaltyType | gcSortOrder (disabled)",
					"1. 1 | 0 | 0.05 |  | IsPenalty | 1",
					R + ": gcRPenaltyTableFrequencyKey | gcRNumberOfDays | gcRPenaltyPercentage | gcRFormula | gcRPenaltyType | gcRSortOrder (disabled)",
					"1. 2 | 30 | 0.02 |  | IsInterest | 1");
				// The Monthly page has the initial grid but no recurring grid.
				h.On("8_4_" + T1, "OnClickNode");
				h.Sees("uccDetailInfo: [PenaltyTableDetailMonthly.ascx]", I + ": gcPenaltyTableFrequencyKey");
				Assert.DoesNotContain(R, h.Out);
				h.On("6_3_" + T1, "OnClickNode");
				h.Sees("uccDetailInfo: [PenaltyTableDetailOneTime.ascx]", "ebMaxAmount = 0 (disabled)", "ebMinAmount = 0 (disabled)", "| gcPenaltyFlat |");
				h.On("Root", "OnClickNode");
				h.Sees("uccDetailInfo: [PenaltyTableBlank.ascx]");
			}
		}
	}
}
