/*
 * Makes a dynamic PBS item whose only own behavior is writing the IndependentCostItem type code
 * into PBSItemType during default setup. Its constructors pass their arguments straight to
 * PBSItemDynamic.
 */
using TalvoNix.CostItemServices;
using TalvoNix.JobServices;
using TalvoNix.NetworkServices;
using TalvoNix.SecurityServices;
using System.Windows.Forms;
using TalvoNix.UserInterface;

namespace TalvoNix.PayItemServices
{
    public class PBSItemIndependentCostItem : PBSItemDynamic
    {
        protected internal PBSItemIndependentCostItem() { }
        protected internal PBSItemIndependentCostItem(Job job, PBSItem parent, CostItem costItem, PBSItemFactory factory) : base(job, parent, costItem, factory) { }
        protected internal PBSItemIndependentCostItem(Job job, object[] columnValues, PBSItemFactory factory) : base(job, columnValues, factory) { }

        protected override void SetDefaultValues()
        {
            // The base defaults run first, so the type code set next overwrites any type the base
            // assigns.
            base.SetDefaultValues();
            this.PBSItemType = (int)PBSItemFactory.PBSItemType.IndependentCostItem;
        }
    }
}
