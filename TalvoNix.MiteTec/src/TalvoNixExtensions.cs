/*
 * Extension helpers over cost items, resource employments, resources, units of measure and dates,
 * most of which return null or zero for a null receiver. GetEmployedCosts is the heaviest: it
 * fills a caller-supplied array by combining per-scale unit costs, scale weights and a quantity
 * chosen by pay basis. The other members walk the cost item tree, fetch factory objects by UID,
 * count hours, or pick a metric or English unit.
 */
using TalvoNix.CostItemServices;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices;
using TalvoNix.QuoteServices;
using TalvoNix.ResourceServices;
using TalvoNix.UnitConversionServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TalvoNix
{
    public static class TalvoNixExtensions
    {
        /// <summary>
        /// Returns only direct children that are CostItems, ordered by HiddenSort. A null filter
        /// keeps them all, and a null item gives null rather than an empty sequence.
        /// </summary>
        public static IEnumerable<CostItem> GetChildren(this CostItem costItem, Func<CostItem, bool> filter)
        {
            if (costItem == null)
                return null;

            return costItem.Children.OfType<CostItem>()
                .Where(filter ?? (ci => true))
                .OrderBy(ci => ci.HiddenSort);
        }

        public static RevenueTiming GetRevenueTiming(this CostItem costItem)
        {
            if (costItem != null)
                return RevenueTimingFactory.GetFactory().GetRevenueTiming(costItem.JobAttachedTo, costItem.RevenueTimingUID);

            return null;
        }

        public static CostCurve GetCostCurve(this ResourceEmployment employment)
        {
            if (employment != null)
                return CostCurveFactory.GetFactory().GetCostCurve(employment.JobAttachedTo, employment.CostCurveUID);

            return null;
        }

        public static void GetEmployedCosts(this ResourceEmployment employment, double[] costs)
        {
            // Quantity depends on pay basis. Hourly employments use actual pay hours.
            // Duration-driven ones multiply stored quantity by item hours and the composite
            // man-hour factor, e.g. 2 × 40 × 1.5 = 120. All others use the stored quantity.
            double quantity;
            if (employment.IsHourly)
                quantity = employment.ActualPayHours;
            else
                if (employment.CostDriver.IsDuration)
                quantity = employment.Quantity.StoredValue * employment.CostItem.Hours * employment.CostItem.ManHourFactorComposite;
            else
                quantity = employment.Quantity.StoredValue;

            // The caller owns costs. It is zeroed first because the loop only adds into it, and it
            // must be at least as long as each unit cost array.
            Array.Clear(costs, 0, costs.Length);
            var weights = employment.GetScaleWeights();
            double[] unitCosts;
            // Without a resource, one scale is assumed. GetDisplayedUnitCosts takes a 1-based
            // scale, hence scale + 1, while weights is indexed from 0.
            int numScales = employment.Resource?.NumberOfScales ?? 1;
            for (int scale = 0; scale < numScales; scale++)
            {
                unitCosts = (employment.GetDisplayedUnitCosts(scale + 1)).Select(item => employment.GetStoredUnitCostValue(item)).ToArray();
                // Each slot sums unit cost × weight × quantity. For example, unit costs 10 and 12,
                // weights 0.5 and 0.5, and quantity 8 give 40 + 48 = 88.
                for (int i = 0; i < unitCosts.Length; i++)
                    costs[i] += (unitCosts[i] * weights[scale]) * quantity;
            }

            // Stored-value sums are converted to as-entered totals only after all scales have been
            // added.
            for (int i = 0; i < costs.Length; i++)
                costs[i] = employment.GetAsEnteredTotalCostValue(costs[i]);
        }

        public static double GetCount(this ResourceEmployment employment, Func<ResourceEmployment, bool> filter)
        {
            if (employment == null || (filter != null && !filter(employment)))
                return 0;
            // The count is work hours over hours per day, e.g. 24 / (1 × 8) = 3. The quotient
            // passes through GetGoodValue.
            return employment.GetGoodValue(employment.ActualWorkHours / (employment.CostItem.ShiftsPerDay * employment.CostItem.HoursPerShift));                
        }

        public static double GetHours(this ResourceEmployment employment, Func<ResourceEmployment, bool> filter)
        {
            if (employment == null || (filter != null && !filter(employment)))
                return 0;
            return employment.ActualWorkHours;
        }

        public static UnitOfMeasure GetUnitOfMeasure(this ResourceEmployment employment)
        {
            if (employment == null)
                return null;

            // Count contributors report the resource's unit, and GetQuantity returns 0 for them.
            if (employment.IsManOrEquipmentCountContributor)
                return employment.Resource.UnitOfMeasure;
            else
                return employment.UnitOfMeasure;
        }

        public static double GetQuantity(this ResourceEmployment employment)
        {
            if (employment == null || employment.IsManOrEquipmentCountContributor)
                return 0;
            else
                return employment.Quantity.Value;
        }

        public static string GetResourceTypeEx(this Resource resource)
        {            
            // The ?. chain gives null for a null resource or factory. A map entry that is not a
            // ResourceType also gives null through the as cast.
            return (((ResourceFactory)resource?.Factory)?.GetResourceTypesMap()[resource.ResourceType] as ResourceType)
                ?.Name;
        }

        public static UnitOfMeasure GetMetricUnitOfMeasure(this UnitOfMeasure unitOfMeasure)
        {
            if (unitOfMeasure == null)
                return null;

            // Unit types are returned unchanged. Otherwise the default alternate is tried, and
            // null means neither unit is metric.
            if (unitOfMeasure.IsUnitType || unitOfMeasure.MeasurementSystem.IsMetric)
                return unitOfMeasure;

            if (unitOfMeasure.DefaultAlternate.MeasurementSystem.IsMetric)
                return unitOfMeasure.DefaultAlternate;

            return null;
        }

        public static UnitOfMeasure GetEnglishUnitOfMeasure(this UnitOfMeasure unitOfMeasure)
        {
            if (unitOfMeasure != null)
            {
                if (unitOfMeasure.IsUnitType || unitOfMeasure.MeasurementSystem.IsEnglish)
                    return unitOfMeasure;

                if (unitOfMeasure.DefaultAlternate.MeasurementSystem.IsEnglish)
                    return unitOfMeasure.DefaultAlternate;
            }
            return null;
        }

        public static bool IsEmpty(this DateTime dt)
        {
            // True only when dt equals the DataAccessManager.EmptyDateTime value.
            return DataAccessManager.EmptyDateTime.Equals(dt);
        }

        public static CostItem GetScheduleWbsParent(this CostItem costItem)
        {
            CostItem parentCostItem = null;
            if (costItem != null)
            {
                // The walk starts at the parent, so the item itself is never tested. It stops at
                // the first IsScheduleWBS ancestor or at a parent that is not a CostItem.
                for (var parent = costItem.Parent as CostItem;
                    parentCostItem == null && parent != null; parent = parent.Parent as CostItem)
                {
                    if(parent.IsScheduleWBS)
                    {
                        parentCostItem = parent;
                    }
                }
            }
            return parentCostItem;
        }
    }
}
