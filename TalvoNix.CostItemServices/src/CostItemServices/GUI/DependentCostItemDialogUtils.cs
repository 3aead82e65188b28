/*
 * Sets the detail-method radio buttons of a dependent cost item setup control from a group of cost
 * items. Each button is checked when at least one item matches its kind: layered table, dependent
 * man hours, dependent equipment hours, resource utilization, or one of four breakdown types.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalvoNix.CostItemServices.GUI
{
    public static class DependentCostItemDialogUtils
    {
        public static void UpdateDetailMethod(this TalvoNix.UserInterface.DependentCostItemSetupControl setupControl, IEnumerable<CostItem> costItems)
        {
            if (setupControl == null)
            {
                throw new ArgumentNullException("setupControl");
            }
            // A null sequence leaves every button as it was. An empty sequence unchecks all five,
            // because Any returns false for each.
            if (costItems != null)
            {
                setupControl.rbLayeredTable.Checked = costItems.Any(ci => ci.UsesLayeredTable);
                setupControl.rbManHours.Checked = costItems.Any(ci => ci.CostItemType == (int)TalvoNix.CostItemServices.CostItem.CostItemTypes.DependentManHours);
                setupControl.rbEquipHours.Checked = costItems.Any(ci => ci.CostItemType == (int)TalvoNix.CostItemServices.CostItem.CostItemTypes.DependentEquipHours);
                setupControl.rbResourceUtilization.Checked = costItems.Any(ci => ci is UtilizationDependentCostItemBase);
                // A breakdown item that uses a layered table counts only toward the layered-table
                // button, not this one.
                setupControl.rbCostBreakdown.Checked = costItems.Any(ci => ((ci.CostItemType == (int)TalvoNix.CostItemServices.CostItem.CostItemTypes.UNION_BREAKDOWN
                    || ci.CostItemType == (int)TalvoNix.CostItemServices.CostItem.CostItemTypes.ADDITIVE_COST_BREAKDOWN
                    || ci.CostItemType == (int)TalvoNix.CostItemServices.CostItem.CostItemTypes.RATEED_QUANTITY_COST_BREAKDOWN
                    || ci.CostItemType == (int)TalvoNix.CostItemServices.CostItem.CostItemTypes.CONTINGENCY_COST_BREAKDOWN)
                    && !ci.UsesLayeredTable));
            }
        }
    }
}
