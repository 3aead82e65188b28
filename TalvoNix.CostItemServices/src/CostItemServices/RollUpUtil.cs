/*
 * Recomputes the take-off quantity of roll-up cost items whenever cost items are created, deleted
 * or have TotalCost updated. AfterCostItemsChanged picks the affected roll-up items and hands them
 * to CalculateQuantities in descending HiddenSort order. CalculateQuantities then writes each new
 * total inside one batch. CalculateQuantity sums employments or child items and recurses through
 * child QuantityRollUps, converting units on the way. IsContributing answers separately whether
 * one roll-up item feeds another, by walking up the source's roll-up parent chain. The static
 * mIsCalculating flag is shared state that keeps the writes made here from starting a nested
 * recalculation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices;
using TalvoNix.UtilityServices;

namespace TalvoNix.CostItemServices
{
    public static class RollUpUtil
    {
        private static bool mIsCalculating;

        internal static void AfterCostItemsChanged(BusinessObjectsChangedEventArgs args)
        {
            // The quantity writes made by CalculateQuantities raise change events that come back
            // here, so this guard drops them instead of recursing.
            if (mIsCalculating)
                return;

            //we want to calculate the quantities of the items in the hierarchy that changed
            //we want this calculation to happen from the bottom up

            //create, delete, and update events must all start the calculation

            var changedArgs =
                args.CreatedArgsList.OfType<BusinessObjectEventArgs>()
                    .Concat(
                        args.DeletedArgsList.OfType<BusinessObjectEventArgs>()
                            .Concat(args.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>()
                                        .Where(arg => arg.Contains("TotalCost"))));

            // The query is lazy, so it is only evaluated inside CalculateQuantities, after
            // mIsCalculating has been set.
            CalculateQuantities(args.Job, changedArgs.Select(arg => arg.AffectedBusinessObject).OfType<CostItem>().Where(ci => ci.QuantityDriver.IsRollUp).OrderByDescending(ci => ci.HiddenSort));
        }

        /// <summary>
        /// Calculate quantities.
        /// </summary>
        private static void CalculateQuantities(Job job, IEnumerable<CostItem> items)
        {
            try
            {
                mIsCalculating = true;

                // All cost item, employment and pay item changes in the loop are grouped into one
                // batch, which ends when the using block is disposed.
                using (BatchHelper helper = new BatchHelper(job, true,
                    CostItemFactory.GetFactory(),
                    EmploymentFactory.GetFactory(),
                    PayItemFactory.GetFactory()))
                {
                    foreach (var item in items)
                    {
                        // An item whose roll-up is missing or cannot roll up keeps the value 0, so
                        // its quantity is driven toward zero.
                        double rolledUpQuantity = 0;

                        QuantityRollUp rollUp = item.QuantityRollUp;
                        if (rollUp != null && rollUp.CanRollUp(item))
                            rolledUpQuantity = CalculateQuantity(rollUp, item);

                        // If the stored value is 10 and the rolled-up value is also 10, the
                        // difference counts as zero and the item is left alone.
                        if (BusinessObject.IsZero(item.TakeOffQuantity.StoredValue - rolledUpQuantity))
                            continue; // they are approximately the same, no need to change

                        helper.BeginBatchOperation();
                        // A total the item cannot hold, such as zero when zero is not allowed,
                        // means the item is recorded through AddUnRolledUpCostItem and switched to
                        // the fixed quantity driver instead of being given a value.
                        if ((rolledUpQuantity == 0 && !item.CanHaveZeroTakeOffQuantity)
                            || (rolledUpQuantity != 0 && !item.CanHaveNonZeroTakeOffQuantity))
                        {
                            //it can't be rolled up,
                            //force the quantity driver to the fixed type
                            CostItemFactory.GetFactory().AddUnRolledUpCostItem(item);
                            item.SetQuantityDriverUID(QuantityDriverFactory.GetFactory().GetFixedQuantityDriver(job).UID, true);
                        }
                        else
                        {
                            item.SetTakeOffQuantity(new Quantity(item, rolledUpQuantity, ViewDependentValueType.Stored));
                        }
                    }
                }
            }
            finally
            {
                mIsCalculating = false;
            }
        }

        private static double CalculateQuantity(QuantityRollUp rollUp, CostItem costItem)
        {
            double quantity = 0d;

            // Employments take precedence: child cost items are only summed when the item has no
            // employments.
            if (costItem.Employments.Count > 0)
            {
                foreach (Employment employment in costItem.Employments)
                {
                    if (rollUp.CanRollUp(employment))
                        quantity += employment.QuantityLessWaste.StoredValue;
                }
            }
            else
            {
                foreach (CostItem child in costItem.ChildCostItems)
                {
                    // A child counts only when its IsSuspendedForRollUp state matches the
                    // parent's, so suspended and active branches never mix.
                    if (rollUp.CanRollUp(child) && child.IsSuspendedForRollUp == costItem.IsSuspendedForRollUp)
                        quantity += child.TakeOffQuantity.StoredValue;
                }
            }

            foreach (QuantityRollUp grandChild in rollUp.Children)
            {
                // With different measurement types, a parent unit factor of 1000 and a child
                // factor of 1 give a multiplier of 1000 on the child's sum.
                double factor = rollUp.UnitOfMeasure.MeasurementTypeUID == grandChild.UnitOfMeasure.MeasurementTypeUID
                    ? 1 // if the measurement types match, no need to convert
                    : rollUp.UnitOfMeasure.Factor / grandChild.UnitOfMeasure.Factor; // convert from child to parent
                // The recursion keeps the same cost item and only changes the roll-up, so each
                // nested QuantityRollUp sums that item's own employments or children again.
                quantity += factor * CalculateQuantity(grandChild, costItem);
            }

            return quantity;
        }

        /// <summary>
        /// A null target or source, or one whose roll-up cannot roll up, gives false. After the
        /// type-specific checks, the result is true only if the target's roll-up is the source's
        /// roll-up or one of its ancestors.
        /// </summary>
        internal static bool IsContributing(IQuantityRollUpItem target, IQuantityRollUpItem source)
        {
            //are these things rolled up?
            QuantityRollUp rollTarget = target?.QuantityRollUp;
            if (rollTarget == null || !rollTarget.CanRollUp(target))
                return false;
            QuantityRollUp rollSource = source?.QuantityRollUp;
            if (rollSource == null || !rollSource.CanRollUp(source))
                return false;

            if (target is CostItem costItem)
            {
                if (costItem.QuantityDriver?.IsRollUp != true)
                    return false;

                if (source is CostItem childCostItem && childCostItem.IsSuspendedForRollUp != costItem.IsSuspendedForRollUp)
                    return false;
            }
            else if (target is WbsDetail wbsDetail)
            {
                if (!wbsDetail.IsQuantityRolledUp)
                    return false;

                // A WbsDetail only takes cost items that are leaf CBS items.
                if (source is CostItem childCostItem && (!childCostItem.IsLeaf || !childCostItem.IsCBSItem))
                    return false;
            }

            //will the source roll up to target ?
            while (true)
            {
                if (rollTarget == rollSource)
                    return true;

                rollSource = rollSource.ParentQuantityRollUp;
                if (rollSource == null)
                    break;
            }
            return false;
        }
    }
}
