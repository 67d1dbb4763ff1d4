/*
 * Exercises penalty table details, the nodes under a table or under another detail that name an
 * account, address or service value, through the create, select, modify, clone and remove windows.
 * A detail's node id is its key chained to its parents' ids, so 6_3_ plus T1 is detail 6 under
 * detail 3 under table 1. Picking the first values under a node also creates a Default detail,
 * which takes the lowest of the new keys. Assertions read PenaltyTableDetail, where Branch is 1
 * for the first level under table 1 and the parent's key below that.
 */
using Xunit;
using static Welririx.Billing.Tests.Harness;

namespace Welririx.Billing.Tests
{
	public class DetailTests
	{
		/// <summary>
		/// A non-default first-level detail shows this full menu. A Default detail shows only
		/// Create and Modify, and a second-level detail has no Create.
		/// </summary>
		private const string Menu = "{Create Penalty Detail, Modify Penalty Detail, Clone Penalty Detail, Remove Penalty Detail}";

		[Fact]
		public void CreatingFirstDetailsNeedsSourceAndModelAndStoresValuesWithDefault()
		{
			using (Harness h = new Harness())
			{
				h.Do("open " + Main);
				h.Code("LATE", "Late fee");
				h.Table(1, "2024-03-01");
				h.On(T1, "OnClickContextMenuCreate");
				// Row 4 here is Service Meter. Under Commercial the Account Type row is dropped,
				// so the same source becomes row 3 there.
				h.Sees("opened modal: Create New Penalty Table Detail", "1. Account Type | Account.AccountType | Customer | ACCOUNTTYPE | Yes | Account",
					"4. Service Meter | Meter.Meter | Customer | SERVICEMETER | No | Service");
				// Saving needs both a source row and a penalty model. A model alone, or a source
				// with the model cleared, gives the same message box.
				h.Do("set rbaPenaltyModel Periodic", "do DefaultSaveRule");
				h.Box("Select an account, address or service, and a penalty model.");
				h.Do("set rbaPenaltyModel", "select gdAccountAddress 1", "do OnSelectAccountAddressGrid", "do DefaultSaveRule");
				h.Box("Select an account, address or service, and a penalty model.");
				h.Do("set rbaPenaltyModel Periodic", "do DefaultSaveRule");
				h.Sees("opened modal: Select Penalty Table Details", "1. Commercial", "2. Government", "3. Industrial", "4. Residential");
				// Rows 1 and 2 are Commercial and Government. With the generated Default they take
				// keys 2, 3 and 4, with Default first.
				h.Do("select gdNodeInfo 1 2", "do DefaultSelectRule");
				string l_sDate = " (" + D("2024-03-01") + ") [";
				h.Sees("closed: Select Penalty Table Details", "closed: Create New Penalty Table Detail",
					"- Commercial" + l_sDate + "3_" + T1 + "] " + Menu, "- Government" + l_sDate + "4_" + T1 + "]",
					"- Default" + l_sDate + "2_" + T1 + "] {Create Penalty Detail, Modify Penalty Detail}");
				// All three rows share table 1, Branch 1, the chosen source and model, and the
				// table's effective date.
				Assert.Equal("Commercial,Default,Government", h.List("NodeName", "PenaltyTableDetail" +
					" WHERE PenaltyTableKey = 1 AND Branch = 1 AND NodeSource = 'ACCOUNTTYPE' AND NodeType = 'Periodic' AND EffectiveDate = '2024-03-01'"));
				// Below Commercial its account type is not offered; a meter is listed once.
				h.On("3_" + T1, "OnClickContextMenuCreate");
				Assert.DoesNotContain("Account Type", h.Out);
				h.Do("select gdAccountAddress 3", "do OnSelectAccountAddressGrid", "set rbaPenaltyModel OneTime", "do DefaultSaveRule");
				h.Sees("gdNodeInfo: gcAcccountAddressOrService", "1. Electric Meter", "2. Gas Meter", "3. Water Meter");
				Assert.DoesNotContain("4. ", h.Out);
				h.Do("select gdNodeInfo 1", "do DefaultSelectRule");
				// Keys continue after 4: Default is 5 and Electric Meter is 6, both with Branch 3.
				h.Sees("- Electric Meter" + l_sDate + "6_3_" + T1 + "] {Modify Penalty Detail, Clone Penalty Detail, Remove Penalty Detail}",
					"- Default" + l_sDate + "5_3_" + T1 + "]");
				Assert.Equal("Default,Electric Meter", h.List("NodeName", "PenaltyTableDetail" +
					" WHERE Branch = 3 AND NodeSource = 'SERVICEMETER' AND NodeType = 'OneTime'"));
			}
		}

		[Fact]
		public void AddingMoreDetailsOffersOnlyValuesNotYetAdded()
		{
			using (Harness h = new Harness())
			{
				h.Setup();
				h.On(T1, "OnClickContextMenuCreate");
				// After Setup, Commercial and Government already exist under table 1, so only
				// Industrial and Residential are offered, numbered 1 and 2.
				h.Sees("opened modal: Select Penalty Table Details", "1. Industrial", "2. Residential");
				Assert.DoesNotContain("3. ", h.Out);
				// Confirming with nothing selected is refused with a message box.
				h.Do("do DefaultSelectRule");
				h.Box("Select at least one item from the list.");
				h.Do("select gdNodeInfo 2", "do DefaultSelectRule");
				// Row 2 is Residential, which takes the next free key, 5. No second Default is
				// made, as the list below shows.
				h.Sees("closed: Select Penalty Table Details", "- Residential (" + D("2024-03-01") + ") [5_" + T1 + "]");
				Assert.Equal("Commercial,Default,Government,Residential", h.List("NodeName", "PenaltyTableDetail WHERE Branch = 1"));
			}
		}

		[Fact]
		public void ModifyingADetailStoresItsValuesButNotADateItsNameAlreadyUses()
		{
			using (Harness h = new Harness())
			{
				h.Setup();
				// Source 3 with row 1 under Commercial gives Default 5 and a OneTime Electric
				// Meter 6.
				h.Details("3_" + T1, 3, "OneTime", 1);
				h.On("6_3_" + T1, "OnClickContextMenuModify");
				// A OneTime detail loads the one-time user control into the detail container, with
				// daily interest off and the maximum amount at 0.
				h.Sees("opened modal: Modify Existing Penalty Detail [PenaltyDetailContainer.aspx]", "uccPeriodicInfo: [PenaltyTableDetailOneTime.ascx]",
					"ebEffectiveDate = 2024-03-01", "cbIsDailyInterest = False", "ebMaxAmount = 0");
				h.Do("set ebEffectiveDate 2024-05-01", "set cbIsDailyInterest true", "set ebMaxAmount 100", "set ebMinAmount 5", "do DefaultSaveRule");
				h.Sees("closed: Modify Existing Penalty Detail", "- Electric Meter (" + D("2024-05-01") + ") [6_3_" + T1 + "]");
				// The saved row reads back with IsDailyInterest as 1 and the amounts stored as
				// reals.
				Assert.Equal("2024-05-01|1|100.0|5.0", h.Scalar("SELECT EffectiveDate || '|' || IsDailyInterest || '|' || MaxAmount || '|' || MinAmount" +
					" FROM PenaltyTableDetail WHERE PenaltyTableDetailKey = 6"));
				// A second Electric Meter, dated today, may not take the first one's date.
				h.On("6_3_" + T1, "OnClickContextMenuClone");
				h.On("7_3_" + T1, "OnClickContextMenuModify");
				h.Do("set ebEffectiveDate 2024-05-01", "do DefaultSaveRule");
				h.Sees("window: Modify Existing Penalty Detail");
				// The clash is reported in a message box, and detail 7 keeps today's date.
				h.Box("A penalty detail with this name and effective date already exists.");
				Assert.Equal(Today, h.Scalar("SELECT EffectiveDate FROM PenaltyTableDetail WHERE PenaltyTableDetailKey = 7"));
				// Nor an emptied date.
				h.Do("set ebEffectiveDate ", "do DefaultSaveRule");
				// Unlike the name-and-date clash, this message appears under the date field.
				h.SeesUnder("ebEffectiveDate", "Invalid Effective Date.");
				Assert.Equal(Today, h.Scalar("SELECT EffectiveDate FROM PenaltyTableDetail WHERE PenaltyTableDetailKey = 7"));
			}
		}

		[Fact]
		public void CloningADetailCopiesItsStepsAndChildrenAsANewVersionDatedToday()
		{
			using (Harness h = new Harness())
			{
				h.Do("open " + Main);
				h.Code("LATE", "Late fee");
				h.Table(1, "2024-03-01");
				// This gives Default 2, Commercial 3, Government 4 and Industrial 5. The next line
				// adds Default 6 and Electric 7 under Commercial.
				h.Details(T1, 1, "Periodic", 1, 2, 3);
				h.Details("3_" + T1, 2, "Periodic", 1);
				h.On("3_" + T1, "OnClickContextMenuModify");
				// Commercial gets one initial step, which the clone must carry to detail 8.
				h.Add(I, "gcNumberOfDays=0 gcPenaltyPercentage=0.05 gcPenaltyType=IsPenalty");
				h.Do("do DefaultCloseRule");
				// From the tree: Commercial (3) becomes 8, its children Default and Electric 9 and 10.
				h.On("3_" + T1, "OnClickContextMenuClone");
				h.Sees("+ Commercial (" + D(Today) + ") [8_" + T1 + "] " + Menu);
				Assert.Equal("Commercial|1|" + Today, h.Scalar("SELECT NodeName || '|' || Branch || '|' || EffectiveDate FROM PenaltyTableDetail WHERE PenaltyTableDetailKey = 8"));
				Assert.Equal("Default,Electric", h.List("NodeName", "PenaltyTableDetail WHERE Branch = 8"));
				Assert.Equal(1L, h.Count("PenaltyTableFrequency WHERE PenaltyTableDetailKey = 8 AND NumberOfDays = 0 AND PenaltyPercentage = 0.05"));
				// A second clone today would repeat both name and date, so it is refused and two
				// Commercial rows remain.
				h.On("3_" + T1, "OnClickContextMenuClone");
				h.Box("A penalty detail with this name and effective date already exists.");
				Assert.Equal(2L, h.Count("PenaltyTableDetail WHERE NodeName = 'Commercial'"));
				// From the detail window with unsaved edits: Yes keeps them.
				h.On("4_" + T1, "OnClickContextMenuModify");
				h.Do("set cbIsDailyInterest true", "do OnClonePenaltyTableDetail");
				h.Sees("message box (YesNo, default Yes): This penalty detail has unsaved changes. Save them before cloning?");
				h.Do("answer Yes");
				h.Sees("closed: Modify Existing Penalty Detail");
				// The original Government row keeps daily interest off, and the new row dated
				// today has it on, so the unsaved edit ends up only in the clone.
				Assert.Equal("2024-03-01|0," + Today + "|1", h.List("EffectiveDate || '|' || IsDailyInterest", "PenaltyTableDetail WHERE NodeName = 'Government'"));
				// Yes is refused when the edited date is today; No drops the edits.
				h.On("5_" + T1, "OnClickContextMenuModify");
				// With the edited date set to today, saving and then cloning would put two
				// Industrial rows on the same date.
				h.Do("set ebEffectiveDate " + Today, "set cbIsDailyInterest true", "do OnClonePenaltyTableDetail", "answer Yes");
				h.Box("This penalty detail is dated today, so its changes cannot be saved and cloned today.");
				// The refused Yes cloned nothing.
				Assert.Equal(1L, h.Count("PenaltyTableDetail WHERE NodeName = 'Industrial'"));
				h.Do("do OnClonePenaltyTableDetail", "answer No");
				h.Sees("closed: Modify Existing Penalty Detail");
				// After No, the clone copies the stored row, so both Industrial rows have daily
				// interest off.
				Assert.Equal("2024-03-01|0," + Today + "|0", h.List("EffectiveDate || '|' || IsDailyInterest", "PenaltyTableDetail WHERE NodeName = 'Industrial'"));
			}
		}

		[Fact]
		public void RemovingADetailTakesItsSubtreeUnlessItIsInUse()
		{
			using (Harness h = new Harness())
			{
				h.Setup();
				// Under Commercial (3) this adds Default 5 and its sibling 6.
				h.Details("3_" + T1, 2, "Periodic", 1);
				// Steps go first on detail 6 and then on Government (4), so they get frequency
				// keys 1 and 2 in that order.
				foreach (string l_sNode in new[] { "6_3_" + T1, "4_" + T1 })
				{
					h.On(l_sNode, "OnClickContextMenuModify");
					h.Add(I, "gcNumberOfDays=0 gcPenaltyPercentage=0.05 gcPenaltyType=IsPenalty");
					h.Do("do DefaultCloseRule");
				}
				// Frequency key 2 is Government's step, so this stage blocks removing detail 4.
				h.Sql("INSERT INTO LineItemPenaltyStage (PenaltyTableFrequencyKey) VALUES (2)");
				h.On("4_" + T1, "OnClickContextMenuRemove");
				h.Do("answer Yes");
				h.Box("This penalty detail is used by a line item and cannot be removed.");
				Assert.Equal(1L, h.Count("PenaltyTableDetail WHERE PenaltyTableDetailKey = 4"));
				// A stage on a child's step keeps the parent: nothing of the subtree goes.
				h.Sql("INSERT INTO LineItemPenaltyStage (PenaltyTableFrequencyKey) VALUES (1)");
				h.On("3_" + T1, "OnClickContextMenuRemove");
				h.Do("answer Yes");
				h.Box("This penalty detail is used by a line item and cannot be removed.");
				// The refusal leaves details 3, 5 and 6, both steps and both stages in place.
				Assert.Equal(3L, h.Count("PenaltyTableDetail WHERE PenaltyTableDetailKey IN (3, 5, 6)"));
				Assert.Equal(2L, h.Count("PenaltyTableFrequency"));
				Assert.Equal(2L, h.Count("LineItemPenaltyStage"));
				h.Sql("DELETE FROM LineItemPenaltyStage WHERE PenaltyTableFrequencyKey = 1");
				// With the stage on key 1 gone, removing Commercial deletes it together with
				// details 5 and 6 and detail 6's step.
				h.On("3_" + T1, "OnClickContextMenuRemove");
				h.Sees("message box (YesNo, default No): Are you sure you want to delete this record?");
				h.Do("answer Yes");
				h.Sees("- Government (" + D("2024-03-01") + ") [4_" + T1 + "]");
				Assert.DoesNotContain("[3_" + T1, h.Out);
				Assert.Equal(0L, h.Count("PenaltyTableDetail WHERE PenaltyTableDetailKey IN (3, 5, 6)"));
				Assert.Equal(0L, h.Count("PenaltyTableFrequency WHERE PenaltyTableDetailKey = 6"));
			}
		}
	}
}
