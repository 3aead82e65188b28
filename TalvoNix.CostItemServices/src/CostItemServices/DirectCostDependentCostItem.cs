/*
 * Turns the generic dependent cost item into its direct-cost variant: each constructor forwards to
 * DependentCostItem unchanged, while the item type and predefined id are fixed to the direct-cost
 * values.
 */
using TalvoNix.JobServices;

namespace TalvoNix.CostItemServices
{
    public class DirectCostDependentCostItem : DependentCostItem
    {
        protected internal DirectCostDependentCostItem()
        {
        }

        protected internal DirectCostDependentCostItem(Job job, object[] columnValues, CostItemFactory factory)
            : base(job, columnValues, factory)
        {
        }

        protected internal DirectCostDependentCostItem(Job job,
                                                       string wbsCode,
                                                       CostItemFactory factory)
            : base(job, wbsCode, factory)
        {
        }

        protected override CostItemTypes DependentCostItemType
        {
            get { return CostItemTypes.DependentDirectCost; }
        }

        public override PredefinedItemIds PredefinedItemId
        {
            get { return PredefinedItemIds.DependentDirectCost; }
        }

        /// <summary>
        /// Setup default variable values. Upon CostItem GetObjet.  
        /// </summary>
        protected override void SetDefaultValues()
        {
            // Adds nothing beyond the base defaults.
            base.SetDefaultValues();
        }

        public override string ReadableName
        {
            // The name comes from the predefined description for PredefinedItemId, so it is the
            // same for every instance and does not depend on stored data.
            get { return GetPredefinedItemDescription(PredefinedItemId); }
        }
    }
}
