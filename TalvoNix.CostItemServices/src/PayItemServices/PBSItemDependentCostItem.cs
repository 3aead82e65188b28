/*
 * Defines the dependent-cost-item level of the pay item hierarchy: its constructors only forward
 * to the dynamic base, and its defaults add the dependent-cost-item type.
 */
using System;

using TalvoNix;
using TalvoNix.JobServices;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.CostItemServices;
using TalvoNix.ResourceServices;
using System.Windows.Forms;

using EstimateValue = System.Double;

namespace TalvoNix.PayItemServices
{
    public class PBSItemDependentCostItem : PBSItemDynamic
    {
        protected internal PBSItemDependentCostItem() : base()
        {
        }

        protected internal PBSItemDependentCostItem(Job job, PBSItem parent, CostItem costItem, PBSItemFactory factory)
            :
            base(job, parent, costItem, factory)
        {
        }

        protected internal PBSItemDependentCostItem(Job job, object[] columnValues, PBSItemFactory factory) : base(job, columnValues, factory)
        {
        }

        protected override void SetDefaultValues()
        {
            base.SetDefaultValues();
            // Bond and business-tax items call this first and then overwrite the type, so this
            // value does not survive for them.
            PBSItemType = (int)PBSItemFactory.PBSItemType.DependentCostItem;
        }
    }
}
