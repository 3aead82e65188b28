/*
 * Defines a bond pay item that takes its defaults from the dependent-cost-item chain and then
 * marks itself as a bond with the prime-bond predefined ID. It counts every cost item as linked,
 * and it prices the bond with a layered rate lookup on a named table against a subtotal.
 */
using System;

using TalvoNix;
using TalvoNix.JobServices;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.CostItemServices;
using TalvoNix.ResourceServices;

using EstimateValue = System.Double;

namespace TalvoNix.PayItemServices
{
    public class PBSItemBond : PBSItemDependentCostItem
    {
        public string BondTableName { get; set; }

        protected internal PBSItemBond() : base()
        {
        }

        protected internal PBSItemBond(Job job, PBSItem parent, CostItem costItem, PBSItemFactory factory)
            :
            base(job, parent, costItem, factory)
        {
        }

        protected internal PBSItemBond(Job job, object[] columnValues, PBSItemFactory factory) : base(job, columnValues, factory)
        {
        }

        protected override void SetDefaultValues()
        {
            // Base defaults run first, so the bond type and ID set below overwrite the
            // dependent-cost-item type.
            base.SetDefaultValues();
            PBSItemType = (int)PBSItemFactory.PBSItemType.Bond;
            PredefinedID = (int)PBSItemFactory.PredefinedID.PrimeBond;
        }

        protected internal override bool IsLinkedItem(CostItem costItem)
        {
            return true;
        }

        public double GetBondAmount(double subtotal)
        {
            try
            {
                return RateMasterFactory.GetFactory().GetRateLayerCost(mJob, this.BondTableName, subtotal);
            }
            catch
            {
                // Any exception from the rate lookup is swallowed and reported as a zero bond
                // amount.
                return 0;
            }
        }
    }
}
