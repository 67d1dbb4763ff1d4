/*
 * Drives the penalty code and penalty table screens through a fresh Harness per test, checking
 * both the scripted screen output and the database rows behind each step. Every test relies on
 * keys starting at 1, so the first code created is Code:1 and its first table is Table:1. Beyond
 * the normal create, modify and remove paths, the tests cover the refusals: a duplicate code, a
 * code another row already uses, a second table with the same effective date for one code, and a
 * removal while something still depends on the row.
 */
using Xunit;
using static Welririx.Billing.Tests.Harness;

namespace Welririx.Billing.Tests
{
	public class CodeAndTableTests
	{
		[Fact]
		public void CreatingACodeStoresItAndADuplicateKeepsTheWindowOpen()
		{
			using (Harness h = new Harness())
			{
				h.Do("open " + Main);
				h.Code("LATE", "Late fee");
				// The leading dash marks a node with no children. Once a table is added under it,
				// the same code is expected with a plus.
				h.Sees("closed: Create New Penalty Code", "- LATE [Code:1] {Create Penalty Table, Modify Penalty Code, Remove Penalty Code}");
				Assert.Equal("Late fee", h.Scalar("SELECT Description FROM PenaltyCode WHERE Code = 'LATE'"));
				// A second code with the same text must keep the window open with the message
				// under the code field. The count of 1 shows nothing was inserted.
				h.Code("LATE", "Again");
				h.Sees("window: Create New Penalty Code");
				h.SeesUnder("ebPenaltyCode = LATE", "This penalty code already exists.");
				Assert.Equal(1L, h.Count("PenaltyCode"));
			}
		}

		[Fact]
		public void ModifyingACodeStoresItButNotAnotherCodesValue()
		{
			using (Harness h = new Harness())
			{
				h.Do("open " + Main);
				h.Code("LATE", "Late fee");
				h.Code("FEE", "Other fee");
				// Code:2 is FEE. Typing LATE into it must be refused, so the stored code of key 2
				// stays FEE.
				h.On("Code:2", "OnClickContextMenuModifyCode");
				h.Sees("opened modal: Modify Existing Penalty Code", "ebPenaltyCode = FEE", "ebDescription = Other fee");
				h.Do("set ebPenaltyCode LATE", "do DefaultSaveRule");
				h.Sees("window: Modify Existing Penalty Code");
				h.SeesUnder("ebPenaltyCode = LATE", "Another penalty code already uses this code.");
				Assert.Equal("FEE", h.Scalar("SELECT Code FROM PenaltyCode WHERE PenaltyCodeKey = 2"));
				// Changing both fields to an unused code saves them to the same key 2 and closes
				// the window.
				h.Do("set ebPenaltyCode RET", "set ebDescription Returned check", "do DefaultSaveRule");
				h.Sees("closed: Modify Existing Penalty Code", "- RET [Code:2]", "- LATE [Code:1]");
				Assert.Equal("RET|Returned check", h.Scalar("SELECT Code || '|' || Description FROM PenaltyCode WHERE PenaltyCodeKey = 2"));
			}
		}

		[Fact]
		public void RemovingACodeAsksFirstAndIsRefusedWhenItHasTablesOrIsUsed()
		{
			using (Harness h = new Harness())
			{
				h.Do("open " + Main);
				h.Code("LATE", "Late fee");
				// LATE (key 1) gets a table, FEE (key 2) nothing, and RET (key 3) a line-item
				// setup row, so each removal below meets a different case.
				h.Table(1, "2024-03-01");
				h.Code("FEE", "Other fee");
				h.Code("RET", "Returned check");
				h.Sql("INSERT INTO LineItemSetup (PenaltyCodeKey) VALUES (3)");
				h.On("Code:2", "OnClickContextMenuRemoveCode");
				// Removal asks first with No as the default, and answering No must leave the code
				// alone.
				h.Sees("message box (YesNo, default No): Are you sure you want to delete this record?");
				h.Do("answer No");
				h.On("Code:1", "OnClickContextMenuRemoveCode");
				h.Do("answer Yes");
				h.Box("This item has entries under it and cannot be removed.");
				h.On("Code:3", "OnClickContextMenuRemoveCode");
				h.Do("answer Yes");
				h.Box("This penalty code is used by a line item and cannot be removed.");
				Assert.Equal(3L, h.Count("PenaltyCode"));
				h.On("Code:2", "OnClickContextMenuRemoveCode");
				h.Do("answer Yes");
				// Only the unreferenced code goes. Its node gets a delete command, while LATE and
				// RET stay in the tree.
				h.Sees("CmdTreeDeleteNode(\"trPenaltyTableTree\", \"Code:2\")", "+ LATE [Code:1]", "- RET [Code:3]");
				Assert.DoesNotContain("[Code:2]", h.Out);
				Assert.Equal(0L, h.Count("PenaltyCode WHERE PenaltyCodeKey = 2"));
			}
		}

		[Fact]
		public void CreatingATableNeedsAnEffectiveDateNotTakenForTheCode()
		{
			using (Harness h = new Harness())
			{
				h.Do("open " + Main);
				h.Code("LATE", "Late fee");
				h.On("Code:1", "OnClickContextMenuCreateTable");
				h.Sees("opened modal: Create New Penalty Table", "ebPenaltyCode = LATE", "ebDescription = Late fee");
				// Saving with an empty effective date keeps the window open with the validation
				// message under the date field.
				h.Do("do DefaultSaveRule");
				h.SeesUnder("ebEffectiveDate = ", "Enter a valid effective date.");
				h.Do("set ebEffectiveDate 2024-03-01", "do DefaultSaveRule");
				h.Sees("closed: Create New Penalty Table", "+ LATE [Code:1]");
				Assert.Equal("1|2024-03-01", h.Scalar("SELECT PenaltyCodeKey || '|' || EffectiveDate FROM PenaltyTable"));
				// This repeats the first date for code key 1, which must be refused with the table
				// count still 1.
				h.Table(1, "2024-03-01");
				h.Sees("window: Create New Penalty Table");
				h.SeesUnder("ebEffectiveDate = 2024-03-01", "A penalty table with this effective date already exists for this penalty code.");
				Assert.Equal(1L, h.Count("PenaltyTable"));
			}
		}

		[Fact]
		public void ModifyingATableStoresItsNewEffectiveDate()
		{
			using (Harness h = new Harness())
			{
				h.Do("open " + Main);
				h.Code("LATE", "Late fee");
				h.Table(1, "2024-03-01");
				// T1 is the node of table 1 under code 1. Modifying it opens the table container
				// page with the stored date.
				h.On(T1, "OnClickContextMenuModifyTable");
				h.Sees("opened modal: Modify Existing Penalty Table [PenaltyTableContainer.aspx]", "ebEffectiveDate = 2024-03-01");
				h.Do("set ebEffectiveDate 2024-04-01", "do DefaultSaveRule");
				h.Sees("closed: Modify Existing Penalty Table", "- LATE (" + D("2024-04-01") + ") [Table:1_Code:1]");
				Assert.Equal("2024-04-01", h.Scalar("SELECT EffectiveDate FROM PenaltyTable WHERE PenaltyTableKey = 1"));
			}
		}

		[Fact]
		public void RemovingATableIsRefusedWhileItHasDetails()
		{
			using (Harness h = new Harness())
			{
				// After Setup, table 1 has entries under it, so its removal is refused. The table
				// added here is key 2 and has none.
				h.Setup();
				h.Table(1, "2025-01-01");
				h.On(T1, "OnClickContextMenuRemoveTable");
				h.Do("answer Yes");
				h.Box("This item has entries under it and cannot be removed.");
				Assert.Equal(2L, h.Count("PenaltyTable"));
				h.On("Table:2_Code:1", "OnClickContextMenuRemoveTable");
				h.Sees("message box (YesNo, default No): Are you sure you want to delete this record?");
				h.Do("answer Yes");
				// With table 2 gone, the code node still has children because table 1 remains.
				h.Sees("+ LATE (" + D("2024-03-01") + ") [" + T1 + "]");
				Assert.DoesNotContain("[Table:2_Code:1]", h.Out);
				Assert.Equal(0L, h.Count("PenaltyTable WHERE PenaltyTableKey = 2"));
			}
		}
	}
}
