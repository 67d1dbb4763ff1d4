/*
 * Checks the penalty code search popup: a code passed when it opens fills the code search box, and
 * a search by description alone finds a different code.
 */
using Xunit;
using static Welririx.Billing.Tests.Harness;

namespace Welririx.Billing.Tests
{
	public class SearchTests
	{
		[Fact]
		public void CodePopupSearchesByCodeFromTheCallerThenByDescription()
		{
			using (Harness h = new Harness())
			{
				h.Do("open " + Main);
				h.Code("LATE", "Late fee");
				h.Code("RET", "Returned check");
				h.Do("open Welririx.Billing.ManagePenaltyCodePopupApplet LATE");
				h.Sees("SearchEdit_ebPenaltyCode = LATE");
				h.Do("do DefaultSearchRule");
				h.Sees("1. LATE | Late fee");
				Assert.DoesNotContain("RET", h.Out);
				// The code box is set with no value, so only the description text filters and RET
				// is the only match.
				h.Do("set SearchEdit_ebPenaltyCode", "set SearchEdit_ebDescription check", "do DefaultSearchRule");
				h.Sees("1. RET | Returned check");
				Assert.DoesNotContain("LATE", h.Out);
				h.Do("select gdPenaltyCode 1", "do DefaultSelectRule");
				h.Sees("closed: Search", "window: Penalty Tables");
			}
		}
	}
}
