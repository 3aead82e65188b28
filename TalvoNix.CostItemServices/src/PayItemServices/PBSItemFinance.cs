/*
 * Makes a PBS item that stands for job financing. On default setup it writes the Finance type code
 * and the JobFinancing predefined ID after the base defaults, so those values overwrite any the
 * base may set. When a batch of changed cost items includes a FinanceCostItem whose CostSourceUID
 * changed, it raises one update notification for IsPlug.
 */
using TalvoNix.CostItemServices;
using TalvoNix.JobServices;
using TalvoNix.NetworkServices;
using TalvoNix.SecurityServices;
using System.Windows.Forms;
using TalvoNix.UserInterface;

namespace TalvoNix.PayItemServices
{
    public class PBSItemFinance : PBSItemDependentCostItem
    {
        protected internal PBSItemFinance() { }
        protected internal PBSItemFinance(Job job, PBSItem parent, CostItem costItem, PBSItemFactory factory)
            : base(job, parent, costItem, factory) { }
        protected internal PBSItemFinance(Job job, object[] columnValues, PBSItemFactory factory) : base(job, columnValues, factory) { }


        protected override void SetDefaultValues()
        {
            base.SetDefaultValues();
            this.PBSItemType = (int)PBSItemFactory.PBSItemType.Finance;
            this.PredefinedID = (int)PBSItemFactory.PredefinedID.JobFinancing;
        }

        protected internal override void HandleJobReady()
        {
            base.HandleJobReady();
        }

        protected internal override void HandleCostItemsChanged(BusinessObjectsChangedEventArgs args)
        {
            base.HandleCostItemsChanged(args);

            // special rules for finance items
            foreach (TalvoNix.JobServices.BusinessObjectUpdatedEventArgs changedArgs in args.UpdatedArgsList)
            {
                // Only a FinanceCostItem whose CostSourceUID changed matters here. IsPlug is
                // passed as both the old and the new value, so the event reports that it may need
                // re-evaluating rather than giving a new value. The break means it fires at most
                // once per batch, even if several finance items match.
                if (changedArgs.UpdatedObject is FinanceCostItem && changedArgs.IsChanged("CostSourceUID"))
                {
                    this.OnBusinessObjectUpdated("IsPlug", this.IsPlug, this.IsPlug, true);
                    break;
                }
            }
        }
    }
}
