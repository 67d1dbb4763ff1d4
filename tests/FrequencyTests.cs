/*
 * Tests the initial (I) and recurring (R) step grids in a penalty detail window: adding, editing
 * and deleting steps, the limits each penalty model puts on them, and choosing formulas. Each grid
 * command names the grid's own columns, with a gcR prefix on the recurring ones, and is followed
 * by the matching OnClick action. After a refused step, each test closes the window with
 * DefaultCloseRule and reopens it with Reopen before going on. Results are checked in the grid
 * rows and in PenaltyTableFrequency.
 */
using Xunit;
using static Welririx.Billing.Tests.Harness;

namespace Welririx.Billing.Tests
{
	public class FrequencyTests
	{
		private const string Reopen = "do OnClickContextMenuModify";

		[Fact]
		public void PeriodicStepsAreAddedEditedAndDeletedByTheDayAndPercentageRules()
		{
			using (Harness h = new Harness())
			{
				h.Setup();
				h.On("3_" + T1, "OnClickContextMenuModify");
				h.Add(I, "gcNumberOfDays=-1 gcPenaltyPercentage=0.05 gcPenaltyType=IsPenalty");
				h.Box("The number of days is not valid.");
				h.Do("do DefaultCloseRule", Reopen);
				// The recurring grid also refuses 0 days, while an initial step may start at day
				// 0, as the adds below show.
				h.Add(R, "gcRNumberOfDays=0 gcRPenaltyPercentage=0.05 gcRPenaltyType=IsPenalty");
				h.Box("The number of days is not valid.");
				h.Do("do DefaultCloseRule", Reopen);
				// A periodic step without a percentage is refused.
				h.Add(I, "gcNumberOfDays=5 gcPenaltyType=IsPenalty");
				h.Box("The penalty percentage must be greater than zero.");
				h.Do("do DefaultCloseRule", Reopen);
				// None of the refused steps was stored.
				Assert.Equal(0L, h.Count("PenaltyTableFrequency"));
				h.Add(I, "gcNumberOfDays=0 gcPenaltyPercentage=0.05 gcPenaltyType=IsPenalty");
				h.Add(I, "gcNumberOfDays=10 gcPenaltyPercentage=0.1 gcPenaltyType=IsPenalty");
				h.Add(I, "gcNumberOfDays=20 gcPenaltyPercentage=0.2 gcPenaltyType=IsPenalty");
				h.Add(R, "gcRNumberOfDays=30 gcRPenaltyPercentage=0.02 gcRPenaltyType=IsInterest");
				// Grid rows read key | days | percentage | formula | type | sort order. Sort order
				// counts within each grid, so recurring key 4 has order 1.
				h.Sees("1. 1 | 0 | 0.05 |  | IsPenalty | 1", "2. 2 | 10 | 0.1 |  | IsPenalty | 2", "3. 3 | 20 | 0.2 |  | IsPenalty | 3", "1. 4 | 30 | 0.02 |  | IsInterest | 1");
				Assert.Equal("I|0|0.05|IsPenalty|1,I|10|0.1|IsPenalty|2,I|20|0.2|IsPenalty|3,R|30|0.02|IsInterest|1", h.List(
					"FrequencyType || '|' || NumberOfDays || '|' || PenaltyPercentage || '|' || PenaltyType || '|' || SortOrder", "PenaltyTableFrequency WHERE PenaltyTableDetailKey = 3"));
				// Each grid's edit is applied by its own action: the percentage of key 2 and the
				// days of key 4.
				h.Do("edit " + I + " 2 gcPenaltyPercentage=0.15", "do OnClickEditInitial", "edit " + R + " 1 gcRNumberOfDays=60", "do OnClickEditRecurring");
				h.Sees("2. 2 | 10 | 0.15 |  | IsPenalty | 2", "1. 4 | 60 | 0.02 |  | IsInterest | 1");
				Assert.Equal("0.15,60", h.List("CASE FrequencyType WHEN 'I' THEN PenaltyPercentage ELSE NumberOfDays END", "PenaltyTableFrequency WHERE PenaltyTableFrequencyKey IN (2, 4)"));
				// A step used by a line-item stage stays.
				h.Sql("INSERT INTO LineItemPenaltyStage (PenaltyTableFrequencyKey) VALUES (1)");
				// Key 1 is held by the stage, so deleting it is refused.
				h.Do("delete " + I + " 1", "do OnClickDeleteInitial");
				h.Box("This penalty step is used by a line item and cannot be removed.");
				// After keys 2 and 4 are deleted, key 3 moves from sort order 3 to 2.
				h.Do("do DefaultCloseRule", Reopen, "delete " + I + " 2", "do OnClickDeleteInitial", "delete " + R + " 1", "do OnClickDeleteRecurring");
				h.Sees("1. 1 | 0 | 0.05 |  | IsPenalty | 1", "2. 3 | 20 | 0.2 |  | IsPenalty | 2");
				Assert.DoesNotContain("3. ", h.Out);
				Assert.Equal("1|1,3|2", h.List("PenaltyTableFrequencyKey || '|' || SortOrder", "PenaltyTableFrequency"));
			}
		}

		[Fact]
		public void MonthlyStepsStayWithin100PercentAndOneTimeStepsTakeAFlatAmountOncePerType()
		{
			using (Harness h = new Harness())
			{
				h.Setup();
				// Detail 6 is a OneTime Electric Meter under Commercial, and detail 8 is a Monthly
				// child under Government.
				h.Details("3_" + T1, 3, "OneTime", 1);
				h.Details("4_" + T1, 2, "Monthly", 1);
				h.On("8_4_" + T1, "OnClickContextMenuModify");
				h.Add(I, "gcNumberOfDays=0 gcPenaltyPercentage=0.6 gcPenaltyType=IsPenalty");
				h.Add(I, "gcNumberOfDays=10 gcPenaltyPercentage=0.5 gcPenaltyType=IsPenalty");
				// 0.6 plus 0.5 is 1.1, over 100%, so the second step is refused with an inline
				// message.
				h.Sees("  ! The initial penalty percentages cannot add up to more than 100%.");
				h.Do("do DefaultCloseRule", Reopen);
				// 0.6 plus 0.4 comes to exactly 1.0, which is accepted, so both steps are stored.
				h.Add(I, "gcNumberOfDays=10 gcPenaltyPercentage=0.4 gcPenaltyType=IsPenalty");
				Assert.Equal("0.4,0.6", h.List("PenaltyPercentage", "PenaltyTableFrequency WHERE PenaltyTableDetailKey = 8"));
				h.Do("do DefaultCloseRule");
				h.On("6_3_" + T1, "OnClickContextMenuModify");
				h.Add(I, "gcNumberOfDays=0 gcPenaltyType=IsPenalty");
				// A one-time step needs either a percentage or a flat amount.
				h.Box("Enter a penalty percentage or a flat amount.");
				h.Do("do DefaultCloseRule", Reopen);
				h.Add(I, "gcNumberOfDays=0 gcPenaltyFlat=25 gcPenaltyType=IsPenalty");
				h.Add(I, "gcNumberOfDays=5 gcPenaltyPercentage=0.01 gcPenaltyType=IsInterest");
				h.Add(I, "gcNumberOfDays=10 gcPenaltyFlat=5 gcPenaltyType=IsPenalty");
				// The flat-amount penalty and the percentage interest step are accepted. A second
				// IsPenalty step is refused, so two rows remain.
				h.Box("A one-time penalty detail can have only one penalty step and one interest step.");
				Assert.Equal("0.01|0.0|IsInterest,0.0|25.0|IsPenalty", h.List("PenaltyPercentage || '|' || FlatAmount || '|' || PenaltyType",
					"PenaltyTableFrequency WHERE PenaltyTableDetailKey = 6"));
			}
		}

		[Fact]
		public void FormulasArePickedFromThePopupOrTypedByName()
		{
			using (Harness h = new Harness())
			{
				h.Setup();
				h.On("3_" + T1, "OnClickContextMenuModify");
				// The step is typed into the initial grid but not yet added, and its formula cell
				// is given as the popup's source.
				h.Do("add " + I + " gcNumberOfDays=0 gcPenaltyPercentage=0.05 gcPenaltyType=IsPenalty", "source " + I + "!gcFormula", "do OnFormulaPopupOpen");
				h.Sees("opened modal: Formula Popup [PenaltyTableFormulaPopup.aspx]", "1. Daily Compound", "2. Prime Rate Plus Two", "3. Tiered Balance");
				h.Do("select gdFormula 2", "do DefaultSelectRule");
				// The picked formula fills the pending row, which still shows its percentage
				// before it is added.
				h.Sees("closed: Formula Popup", "added: 0 | 0 | 0.05 | Prime Rate Plus Two | IsPenalty | 0");
				h.Do("do OnClickAddInitial");
				// Once added, the stored percentage is 0, so a formula takes the place of the
				// percentage.
				h.Sees("1. 1 | 0 | 0 | Prime Rate Plus Two | IsPenalty | 1");
				// Typed with underscores as Daily_Compound, the name still matches Daily Compound.
				h.Add(R, "gcRNumberOfDays=30 gcRPenaltyPercentage=0.02 gcRFormula=Daily_Compound gcRPenaltyType=IsInterest");
				h.Sees("1. 2 | 30 | 0 | Daily Compound | IsInterest | 1");
				Assert.Equal("I|2|Prime Rate Plus Two|0.0,R|3|Daily Compound|0.0", h.List(
					"FrequencyType || '|' || FormulaHandlerKey || '|' || FormulaDisplayName || '|' || PenaltyPercentage", "PenaltyTableFrequency"));
				h.Add(R, "gcRNumberOfDays=60 gcRPenaltyPercentage=0.02 gcRFormula=Bogus gcRPenaltyType=IsInterest");
				// An unknown formula name gives an inline error, and no row is stored.
				h.Sees("  ! Invalid Formula Name.");
				Assert.Equal(0L, h.Count("PenaltyTableFrequency WHERE FormulaDisplayName = 'Bogus'"));
			}
		}
	}
}
