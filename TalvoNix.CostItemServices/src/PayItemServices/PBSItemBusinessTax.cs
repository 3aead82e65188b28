/*
 * Defines a business-tax pay item on the dependent-cost-item base that defaults to the
 * business-tax type and the price-add-on predefined ID, and that ignores cost-item change
 * notifications.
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
    public class PBSItemBusinessTax : PBSItemDependentCostItem
    {
        protected internal PBSItemBusinessTax() : base()
        {
        }

        protected internal PBSItemBusinessTax(Job job, PBSItem parent, CostItem costItem, PBSItemFactory factory)
            :
            base(job, parent, costItem, factory)
        {
        }

        protected internal PBSItemBusinessTax(Job job, object[] columnValues, PBSItemFactory factory) : base(job, columnValues, factory)
        {
        }

        protected override void SetDefaultValues()
        {
            // Called first so that the type set below replaces the one the base assigns.
            base.SetDefaultValues();
            PBSItemType = (int)PBSItemFactory.PBSItemType.BusinessTax;
            PredefinedID = (int)PBSItemFactory.PredefinedID.PriceAddOn;
        }

        /// <summary>
        /// The override is empty, so changes to cost items trigger no work for this item and
        /// whatever the base type would do is replaced.
        /// </summary>
        protected internal override void HandleCostItemsChanged(BusinessObjectsChangedEventArgs args)
        {
        }
    }
}
