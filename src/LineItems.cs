using Welririx.Billing.Common.Components;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Billing
{
	/// <summary>
	/// A line item setup (row of LineItemSetup), as far as penalties see it: the code it uses.
	/// </summary>
	public class LineItemSetup : BusinessComponent
	{
		public LineItemSetup()
			: base("LineItemSetup", "LineItemSetupKey", "PenaltyCodeKey", typeof(int))
		{
		}
	}

	/// <summary>
	/// Line item setups.
	/// </summary>
	public class LineItemSetupCollection : BusinessCollection<LineItemSetup>, ILineItemSetupCollection
	{
		/// <summary>
		/// Loads the setups that use the penalty code.
		/// </summary>
		public Result LoadPenaltyCodes(int p_iPenaltyCodeKey)
		{
			return LoadWhere("PenaltyCodeKey = @p0", p_iPenaltyCodeKey);
		}
	}

	/// <summary>
	/// A penalty stage of a line item (row of LineItemPenaltyStage): the step it uses.
	/// </summary>
	public class LineItemPenaltyStage : BusinessComponent
	{
		public LineItemPenaltyStage()
			: base("LineItemPenaltyStage", "LineItemPenaltyStageKey", "PenaltyTableFrequencyKey", typeof(int))
		{
		}
	}

	/// <summary>
	/// Line item penalty stages.
	/// </summary>
	public class LineItemPenaltyStageCollection : BusinessCollection<LineItemPenaltyStage>, ILineItemPenaltyStageCollection
	{
		/// <summary>
		/// Loads the stages that use the step.
		/// </summary>
		public Result LoadPenaltyTableFrequencies(int p_iPenaltyTableFrequencyKey)
		{
			return LoadWhere("PenaltyTableFrequencyKey = @p0", p_iPenaltyTableFrequencyKey);
		}
	}
}
