/*
 * Defines the dependent cost item for indirect costs. It reports the DependentIndirectCost type
 * and predefined id, and takes its readable name from the description for that id. All calculation
 * is left to DependentCostItem.
 */
using TalvoNix.JobServices;

namespace TalvoNix.CostItemServices
{
	public class IndirectCostDependentCostItem : DependentCostItem
	{
		#region Properties
		protected override CostItemTypes DependentCostItemType
		{
			get
			{
				return CostItemTypes.DependentIndirectCost;
			}
		}
		#endregion

		#region Constructors
		protected internal IndirectCostDependentCostItem() : base() {}
		protected internal IndirectCostDependentCostItem(Job job, object[] columnValues, CostItemFactory factory)
				:base(job, columnValues, factory) {}
		protected internal IndirectCostDependentCostItem(Job job, string wbsCode, CostItemFactory factory)
				:base(job, wbsCode, factory) {  }

		#endregion

		#region Public Methods
		public override CostItem.PredefinedItemIds PredefinedItemId
		{
			get
			{
				return PredefinedItemIds.DependentIndirectCost;
			}
		}

		public override string ReadableName
		{
			get
			{
				return GetPredefinedItemDescription(PredefinedItemId);
			}
		}

		#endregion
	}
}
