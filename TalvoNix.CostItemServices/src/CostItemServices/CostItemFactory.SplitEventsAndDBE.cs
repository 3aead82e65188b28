using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.ComponentModel;
using System.Linq;
using System.Collections.Generic;

namespace TalvoNix.CostItemServices
{
    /// <summary>
    /// Used to manage CostItem objects in the application.
    /// </summary>
    public partial class CostItemFactory : TalvoNix.JobServices.BusinessObjectFactory, TalvoNix.JobServices.IBareBonesFactory, TalvoNix.JobServices.IDirtyManager, TalvoNix.JobServices.IQuoteableFactory
    {
        #region Methods

        /// <summary>
        /// Return true if at least one CostItem was changed.
        /// </summary>
        /// <param name="costItem"></param>
        /// <param name="costTypesToExclude"></param>
        /// <param name="costTypesInCostItem"></param>
        /// <param name="subCount"></param>
        private bool SplitCostItemByCostTypeWork(CostItem costItem, CostTypes costTypesToExclude, CostTypes costTypesInCostItem, int subCount)
        {
            var modified = false;

            var job = costItem.JobAttachedTo;

            var subQuantity = costItem.TakeOffQuantity;
            var secondaryQuantity = costItem.SecondaryQuantity;

            var movedChildCostItems = new ArrayList();

            // The reproduction state is snapshotted and restored in finally, so that KeepAll and
            // IsInProgress do not outlive this call, even when it throws.
            var previousState = SavedReproductionInfo.Clone();
            try
            {
                using (var fact = new TalvoNix.JobServices.BatchHelper(job, TalvoNix.PayItemServices.PayItemFactory.GetFactory()))
                {
                    SavedReproductionInfo.KeepAll();
                    SavedReproductionInfo.IsInProgress = true;

                    // The child list is copied before anything moves, because MoveTo below changes
                    // costItem.ChildCostItems while the loop is running.
                    var childCostItemList = new ArrayList(costItem.ChildCostItems);

                    CostItem tempCostItem = null;

                    var save = costItem.PayItem != null && !costItem.PayItem.UseDefaultEarningsRules;
                    var savedPercent = costItem.RevenuePercent;

                    // Convert any unconverted billing drivers.
                    var cilist1 = costItem.GetAllChildCostItemsInclusive().Where(ci => ci.CostItemPlug != null);
                    foreach (var ci in cilist1)
                        if (ci.CostItemPlug.BillingInfoDriver != 3)
                        {
                            ci.CostItemPlug.BillingInfoDriver = 3;
                            modified = true;
                        }

                    using (var batch = new TalvoNix.JobServices.BatchHelper(job, EmploymentFactory.GetFactory()))
                    {
                        // If the costItem is a root item/takeoff item, we should be done with
                        // it and replace it with an item that exludes the cost type.

                        // However, if our costItem is not a "root" costitem,
                        // then keep the original cost item as is (many parties rely on the cost item remaining
                        // in place), then add a new cost item with the sub trade part, getting data
                        // from the original one.
                        ArrayList Employments = null;
                        // GetCopyTarget can return a different item. In that case the original
                        // becomes the working item and the returned item becomes the parent the
                        // copies go under. When it returns costItem itself, a childless copy is
                        // made to hold the moved children, and the original stays in place.
                        CostItem newRoot = GetCopyTarget(costItem, ref Employments);

                        if (!ReferenceEquals(newRoot, costItem))
                        {
                            tempCostItem = costItem;
                            costItem = newRoot;
                        }
                        else
                        {
                            // Want a new root item under the project.
                            // ...want to use the subtrade cost type.
                            tempCostItem = costItem.CopyToWithoutChildren(costItem);

                            // Vendor rep should be able to reprice a contract ROOT Costitem that has been suspended - so, when it is "copied", the new item MUST be un-suspended
                            // a subtrade item is not suspended
                            tempCostItem.SetColumnValueDirect("IsSuspendedByUser", false);
                        }

                        if (save)
                        {
                            tempCostItem.RevenuePercent = savedPercent;
                        }

                        // Move all the child cost items.
                        foreach (CostItem childCostItem in childCostItemList)
                        {
                            // The children move under the working item so that each CopyTo below
                            // duplicates the whole subtree into every split item.
                            childCostItem.MoveTo(tempCostItem, (CostItem)null);
                            movedChildCostItems.Add(childCostItem);
                        }

                        // Set the ads and stuff.
                        tempCostItem.SetTakeOffQuantity(subQuantity, true, true, true, false, true);
                        tempCostItem.SecondaryQuantity = secondaryQuantity;
                    }

                    // Figure out what should go into costItem.

                    // List of all CostTypes I need to exclude from the new CI.
                    int[] filtersToExcludeFromNew = (from f in ((CostItemFactory.CostTypes[])Enum.GetValues(typeof(CostItemFactory.CostTypes)))
                                                     where f != CostTypes.None && ((f & costTypesToExclude) == f)
                                                     select (int)f).ToArray();

                    // List of CostTypes I need to exclude from the new CI, that are also in the original.
                    int[] filtersToExclude = (from f in ((CostItemFactory.CostTypes[])Enum.GetValues(typeof(CostItemFactory.CostTypes)))
                                              where f != CostTypes.None && ((f & (costTypesInCostItem & ~costTypesToExclude)) == f)
                                              select (int)f).ToArray();

                    using (var batch = new TalvoNix.JobServices.BatchHelper(job, EmploymentFactory.GetFactory()))
                    {
                        // Each pass of this loop makes one copy, and each copy keeps exactly one
                        // excluded cost type, taken in enum order from filtersToExcludeFromNew.
                        // With subCount 3 that means two copies, for the first and second excluded
                        // types. The last excluded type is then left on tempCostItem below. This
                        // works only if subCount is at most filtersToExcludeFromNew.Length + 1; a
                        // larger value indexes past the end of the array.
                        for (int i = 1; i < subCount; ++i)
                        {
                            CostItem projMade;

                            projMade = tempCostItem.CopyTo(costItem);

                            if (save)
                            {
                                projMade.RevenuePercent = savedPercent;
                            }

                            var indexIntoCostTypeList = i - 1;

                            // This is the cost type to keep in this new CI.
                            CostTypes kernelCostType = (CostTypes)filtersToExcludeFromNew[indexIntoCostTypeList];

                            // This comprises the cost types to remove from this new CI.
                            CostTypes otherCostTypes = (CostTypes)((int)costTypesInCostItem & ~(int)kernelCostType);

                            RemoveCostsByCostType(projMade, otherCostTypes);
                            ModifyCostItemDescriptionAfterCostTypeSplit(projMade, kernelCostType);
                        }

                        // If the original holds no cost type outside the excluded set,
                        // tempCostItem is narrowed to the last excluded type. Otherwise it keeps
                        // the types that were not excluded, and the excluded ones are carried only
                        // by the copies.
                        if (filtersToExclude.Length == 0)
                        {
                            // This is the cost type to keep in this new CI.
                            CostTypes kernelCostType = (CostTypes)filtersToExcludeFromNew.Last();

                            // This comprises the cost types to remove from this new CI.
                            CostTypes otherCostTypes = (CostTypes)((int)costTypesInCostItem & ~(int)kernelCostType);

                            RemoveCostsByCostType(tempCostItem, otherCostTypes);
                            ModifyCostItemDescriptionAfterCostTypeSplit(tempCostItem, kernelCostType);
                        }
                        else
                        {
                            RemoveCostsByCostType(tempCostItem, costTypesToExclude);
                            ModifyCostItemDescriptionAfterCostTypeSplit(tempCostItem, costTypesInCostItem & ~costTypesToExclude);
                        }

                        if (save)
                        {
                            costItem.CalcRevenuePercent();
                        }
                    }

                    // Set the security fields on the cost item.  We need to do this after removing
                    // cost items not of the selected cost type so that if we need to use the paysheet
                    // to determine the default earnings rules we aren't recalculating the earnings rules
                    // base on the paysheet
                    using (var batch = new TalvoNix.JobServices.BatchHelper(job, TalvoNix.PayItemServices.PayItemFactory.GetFactory(), this))
                    {
                        ArrayList CostItemsToDelete = new ArrayList();
                        foreach (CostItem CI_ in costItem.GetAllChildCostItemsInclusive())
                        {
                            // Items that are already deleted or in the middle of deleting are
                            // skipped, so the same object is never passed to the delete call
                            // twice.
                            if ((CI_ != null) && !CI_.IsDeleted && !CI_.IsDeleting && (GetCostTypesFromCostItem(CI_) == CostTypes.None))
                            {
                                CostItemsToDelete.Add(CI_);
                            }
                        }
                        if (CostItemsToDelete.Count > 0)
                        {
                            DeleteBusinessObjects(costItem.JobAttachedTo, CostItemsToDelete);
                        }

                        // Makie damn sure the CostSource is o.k.
                        if (!costItem.CostSource.IsQuote && !costItem.CostSource.IsDetail)
                        {
                            costItem.CostSource = TalvoNix.JobServices.CostSourceFactory.GetFactory().GetDetailCostSource(job);
                        }

                        costItem.PayItem?.RequestEarningsCalculation();

                        costItem.UpdateSecurityFields();
                    }
                }
            }
            finally
            {
                // The move event is raised in finally, after the state is restored. Listeners
                // therefore hear about children that were already moved even if a later step
                // threw.
                SavedReproductionInfo.SetFromOther(previousState);
                var eh = GetCostItemsMovedEventHandler(job);

                if (movedChildCostItems.Count > 0 && eh != null)
                {
                    eh(job, movedChildCostItems);
                }
            }

            return modified;
        }

        /// <summary>
        /// Modifies CostItem.Description after CostType split
        /// </summary>
        /// <param name="costItem"></param>
        /// <param name="costType"></param>
        private void ModifyCostItemDescriptionAfterCostTypeSplit(CostItem costItem, CostTypes costType)
        {
            // None adds nothing to the description, so an item whose split kept no type keeps its
            // text unchanged.
            if (costType == CostTypes.None) return;

            string newDescPostfix = costType.ToString();

            if (costType.HasFlag(CostTypes.Other))
            {
                // Flags enums format combined values as "A, B", so Other is replaced inside that
                // text. Labor|Other, for example, becomes "Labor, Subcontract / Other".
                newDescPostfix = newDescPostfix.Replace(CostTypes.Other.ToString(), "Subcontract / Other");
            }

            if (string.IsNullOrEmpty(costItem.Description))
            {
                costItem.Description = newDescPostfix ?? "";
            }
            else
            {
                costItem.Description += " - " + newDescPostfix;
            }
        }


        /// <summary>
        /// Removes costs in a given Cost Item by cost type
        /// </summary>
        /// <param name="costItem"></param>
        /// <param name="costType"></param>
        private void RemoveCostsByCostType(CostItem costItem, CostTypes costType)
        {
            // The list is materialised with ToArray because the deletes inside this loop change
            // the item's employments and children.
            foreach (CostItem ci in costItem.GetAllChildCostItemsInclusive().ToArray()) // Removing a cost item from the batch does not remove it from the Cost Item ArrayList we are using here
            {
                if (costType.HasFlag(CostTypes.Labor)) // Labor
                {
                    // Auto-changing days is switched off while labor employments are removed, so
                    // that dropping crew members does not rewrite durations; the flag is restored
                    // afterwards.
                    var changeDaysWhenManCountChanges = ci.ChangeDaysWhenManCountChanges;

                    ci.ChangeDaysWhenManCountChanges = false;

                    // Resource type ids 1 through 7 are grouped by cost type here: 1 goes with
                    // labor, 2 and 7 with equipment, 3, 6 and 4 with material, and 5 with other.
                    // The category names below must match the names CostCategoryManager knows.
                    RemoveEmploymentsForCostType(ci, 1);
                    RemoveCategoryCostsForCostType(ci, TalvoNix.JobServices.CostCategoryManager.GetCostCategoryIndex("Labor"));

                    ci.ChangeDaysWhenManCountChanges = changeDaysWhenManCountChanges;
                }

                if (costType.HasFlag(CostTypes.Equipment)) // Equipment
                {
                    RemoveEmploymentsForCostType(ci, 2);
                    RemoveEmploymentsForCostType(ci, 7);
                    RemoveCategoryCostsForCostType(ci, TalvoNix.JobServices.CostCategoryManager.GetCostCategoryIndex("Owned Equipment"));
                    RemoveCategoryCostsForCostType(ci, TalvoNix.JobServices.CostCategoryManager.GetCostCategoryIndex("Rented Equipment"));
                }

                if (costType.HasFlag(CostTypes.Material)) // Material
                {
                    RemoveEmploymentsForCostType(ci, 3);
                    RemoveEmploymentsForCostType(ci, 6);
                    RemoveEmploymentsForCostType(ci, 4);
                    RemoveCategoryCostsForCostType(ci, TalvoNix.JobServices.CostCategoryManager.GetCostCategoryIndex("Supplies"));
                    RemoveCategoryCostsForCostType(ci, TalvoNix.JobServices.CostCategoryManager.GetCostCategoryIndex("Materials"));
                }

                if (costType.HasFlag(CostTypes.Other)) // Subcontract/Other
                {
                    RemoveEmploymentsForCostType(ci, 5);
                    // Employments that have no resource are counted as subcontract/other.
                    // Employments from the job's default maintenance labor assembly are always
                    // kept, here and in RemoveEmploymentsForCostType.
                    RemoveAdHocEmploymentsForCostType(ci);
                    RemoveCategoryCostsForCostType(ci, TalvoNix.JobServices.CostCategoryManager.GetCostCategoryIndex("Subcontract"));
                    RemoveCategoryCostsForCostType(ci, TalvoNix.JobServices.CostCategoryManager.GetCostCategoryIndex("Fees"));
                    RemoveCategoryCostsForCostType(ci, TalvoNix.JobServices.CostCategoryManager.GetCostCategoryIndex("Allowance"));
                    RemoveCategoryCostsForCostType(ci, TalvoNix.JobServices.CostCategoryManager.GetCostCategoryIndex("Custom Category1"));
                    RemoveCategoryCostsForCostType(ci, TalvoNix.JobServices.CostCategoryManager.GetCostCategoryIndex("Undefined Total"));
                }

                // Empty assemblies are removed only after their member employments are gone, so
                // this call must come after the removals above.
                RemoveResourceAssembliesThatAreEmpty(ci);

                ci.SetCostsDirty();
            }
        }

        /// <summary>
        /// Removes Employments in a given Cost Item by resource type
        /// </summary>
        /// <param name="costItem"></param>
        /// <param name="resourceTypeId"></param>
        private void RemoveEmploymentsForCostType(CostItem costItem, int resourceTypeId)
        {
            // Matches on resource type id only. An employment with no assembly is included; one
            // belonging to the job default maintenance labor assembly never is.
            ResourceEmployment[] resourceEmploymentsToDelete = (from re in costItem.Employments.OfType<ResourceEmployment>()
                                                                where re.ResourceTypeUID == resourceTypeId &&
                                                                      (re.ResourceAssembly == null ||
                                                                       !re.ResourceAssembly
                                                                           .IsJobDefaultMaintenanceLaborAssembly)
                                                                select re).ToArray();

            if (resourceEmploymentsToDelete.Length != 0)
            {
                EmploymentFactory.GetFactory().DeleteBusinessObjects(costItem.JobAttachedTo, new ArrayList(resourceEmploymentsToDelete));
            }
        }

        /// <summary>
        /// Removes Ad-hoc Employments in a given Cost Item
        /// </summary>
        /// <param name="costItem"></param>
        private void RemoveAdHocEmploymentsForCostType(CostItem costItem)
        {
            var resourceEmploymentsToDelete = (from re in costItem.Employments.OfType<ResourceEmployment>()
                                               where re.Resource == null &&
                                                       (re.ResourceAssembly == null ||
                                                         !re.ResourceAssembly.IsJobDefaultMaintenanceLaborAssembly)
                                               select re).ToArray();

            if (resourceEmploymentsToDelete.Length != 0)
            {
                EmploymentFactory.GetFactory().DeleteBusinessObjects(costItem.JobAttachedTo, new ArrayList(resourceEmploymentsToDelete));
            }
        }


        /// <summary>
        /// Removes empty Assemblies in a given Cost Item
        /// </summary>
        /// <param name="costItem"></param>
        private void RemoveResourceAssembliesThatAreEmpty(CostItem costItem)
        {
            var assemblyEmploymentsToDelete = (from ae in costItem.Employments.OfType<AssemblyEmployment>()
                                               where ae.MemberEmployments.Count == 0
                                               select ae).ToArray();

            if (assemblyEmploymentsToDelete.Length != 0)
            {
                EmploymentFactory.GetFactory().DeleteBusinessObjects(costItem.JobAttachedTo, new ArrayList(assemblyEmploymentsToDelete));
            }
        }

        /// <summary>
        /// Remove cost item cost by cost category
        /// </summary>
        /// <param name="costItem"></param>
        /// <param name="costCategoryIndex"></param>
        private static void RemoveCategoryCostsForCostType(CostItem costItem, int costCategoryIndex)
        {
            // Set Total column to $0 for input CostItem. Using SetPluggedValue since
            // SetColumnValue throws exception for Plugged categories.
            if (costItem.CostItemPlug != null)
            {
                // Plugged items must be zeroed through SetPluggedValue, because SetColumnValue
                // throws on plugged categories.
                costItem.SetPluggedValue(costCategoryIndex, 0);
            }

            var hasAdjValues = costItem.HasAdjustmentValues;
            var hasAdjValues_b = costItem.HasAdjustmentValuesBilling;

            // An item with no adjustment values has nothing left to clear, so the method returns
            // early.
            if (!hasAdjValues && !hasAdjValues_b)
            {
                return;
            }

            var terminalCostCategories = GetAllTerminalCostCategories(costCategoryIndex);

            var isPercents = costItem.GetAdjustmentIsPercents();
            var isPercents_b = costItem.GetAdjustmentIsPercentsBilling();

            // Go through children of input CostCategory to find which ones have adjustment
            // values - plugs or marks. For percent adjustments, these values need to be
            // made all $0.
            foreach (var tCostCategory in terminalCostCategories)
            {
                // Only update adj factor if value is not a percent
                if (hasAdjValues && !isPercents[tCostCategory.Index])
                {
                    costItem.SetAdjustmentAmount(tCostCategory.Index, 0);
                }

                // Only update adj factor if value is not a percent
                if (hasAdjValues_b && !isPercents_b[tCostCategory.Index])
                {
                    costItem.SetAdjustmentAmountBilling(tCostCategory.Index, 0);
                }
            }
        }

        /// <summary>
        /// Get list of terminal and non-terminal cost categories by a given top-level cost
        /// category. Caches results.
        /// </summary>
        /// <param name="costCategoryIndex"></param>
        /// <returns></returns>
        internal static List<TalvoNix.JobServices.CostCategory> GetAllTerminalCostCategories(int costCategoryIndex)
        {
            // The cache is filled lazily and is static, so it is shared across jobs. It assumes
            // the category tree for an index never changes while the process runs.
            if (!mTerminalCostCategoriesDictionary.TryGetValue(costCategoryIndex, out List<TalvoNix.JobServices.CostCategory> result))
            {
                mTerminalCostCategoriesDictionary[costCategoryIndex] =
                    result = GetTerminalCostCategories(TalvoNix.JobServices.CostCategoryManager.GetCostCategory(costCategoryIndex));
            }

            return result;
        }

        /// <summary>
        /// Get all non-terminal cost categories by given cost category.
        /// </summary>
        /// <param name="costCategory"></param>
        /// <returns></returns>
        private static List<TalvoNix.JobServices.CostCategory> GetTerminalCostCategories(TalvoNix.JobServices.CostCategory costCategory)
        {
            // A category with no children counts as its own single leaf. Otherwise the leaves are
            // collected depth-first, in child order.
            if (!costCategory.HasChildren)
            {
                return new List<TalvoNix.JobServices.CostCategory> { costCategory };
            }
            var result = new List<TalvoNix.JobServices.CostCategory>();
            foreach (var category in costCategory.Children)
            {
                if (!category.HasChildren)
                {
                    result.Add(category);
                }
                else
                {
                    result.AddRange(GetTerminalCostCategories(category));
                }
            }
            return result;
        }


        /// <summary>
        /// Split this costitem into multiple costitems any creates employments and less quantitie to maintain the total on it.
        /// </summary>
        /// <param name="costItem">the cost item you wish to split</param>
        /// <param name="numberOfParts">the number of parts to split it into</param>
        internal void SplitCostItem(CostItem costItem, int numberOfParts)
        {
            var job = costItem.JobAttachedTo;

            var subQuantity = costItem.TakeOffQuantity;
            var secondaryQuantity = costItem.SecondaryQuantity;

            ArrayList movedChildCostItems = new ArrayList();

            var previousState = SavedReproductionInfo.Clone();
            try
            {
                using (new TalvoNix.JobServices.BatchHelper(job, TalvoNix.PayItemServices.PayItemFactory.GetFactory()))
                {
                    SavedReproductionInfo.KeepAll();
                    SavedReproductionInfo.IsInProgress = true;

                    // The list is captured before the move. It includes grandchildren so their
                    // rollup drivers can be swapped, but only direct children are moved.
                    ArrayList childCostItemList = GetAllChildCostItems(costItem, false, false);

                    CostItem tempCostItem = null;

                    var save = costItem.PayItem != null && !costItem.PayItem.UseDefaultEarningsRules;
                    // The revenue percent is divided evenly across the parts; 30% split into 3
                    // parts gives each part 10%.
                    var savedPercent = costItem.RevenuePercent / numberOfParts;

                    // For a budget leaf the children are not moved, so they stay under the
                    // original item and no move event is raised for them.
                    var isLeaf = costItem.IsOriginalBudgetLeaf;

                    using (new TalvoNix.JobServices.BatchHelper(job, EmploymentFactory.GetFactory()))
                    {
                        // If the costItem is a root item/takeoff item, we should be done with
                        // it and replace it with an item that exludes the cost type.

                        // However, if our costItem is not a "root" costitem,
                        // then keep the original cost item as is (many parties rely on the cost item remaining
                        // in place), then add a new cost item with the sub trade part, getting data
                        // from the original one.
                        ArrayList Employments = null;
                        List<CostItem> rollupCostItems = new List<CostItem>();
                        CostItem newRoot = GetCopyTarget(costItem, ref Employments);

                        if (!ReferenceEquals(newRoot, costItem))
                        {
                            tempCostItem = costItem;
                            costItem = newRoot;
                        }
                        else
                        {
                            // Want a new root item under the project.
                            // ...want to use the subtrade cost type.
                            tempCostItem = costItem.CopyToWithoutChildren(costItem);

                            // Vendor rep should be able to reprice a contract ROOT Costitem that has been suspended - so, when it is "copied", the new item MUST be un-suspended
                            // a subtrade item is not suspended
                            tempCostItem.SetColumnValueDirect("IsSuspendedByUser", false);
                        }
                        // While splitting, rollup items temporarily take the superior driver, so
                        // that quantity changes do not roll up partway through. They are restored
                        // to the rollup driver once the quantities are set.
                        var superiorDriver = QuantityDriverFactory.GetFactory().GetSuperiorCIQuantityDriver(job);
                        void SetQuantityDriver(CostItem rollUpCI)
                        {
                            if (rollUpCI.QuantityDriver.IsRollUp)
                                rollupCostItems.Add(rollUpCI);
                            rollUpCI.QuantityDriver = superiorDriver;
                        }

                        if (tempCostItem.QuantityDriver.IsRollUp)
                            SetQuantityDriver(tempCostItem);

                        if (save)
                        {
                            tempCostItem.RevenuePercent = savedPercent;
                        }

                        foreach (CostItem childCi in childCostItemList)
                        {
                            if (childCi.QuantityDriver.IsRollUp)
                                SetQuantityDriver(childCi);

                            // Descendants deeper than the first level were only visited to swap
                            // their drivers; they move along with their parents.
                            if (childCi.ParentUID != costItem.UID)
                            {
                                continue;
                            }

                            if (!isLeaf)
                            {
                                childCi.MoveTo(tempCostItem, (CostItem)null);
                            }

                            // Non-short-circuit & is used; both operands have no side effects, so
                            // the result is the same as with &&.
                            if ((numberOfParts > 1) & save)
                            {
                                childCi.RevenuePercent = childCi.RevenuePercent / numberOfParts;
                            }

                            if (!isLeaf)
                            {
                                movedChildCostItems.Add(childCi);
                            }
                        }

                        // Rollup contribution flags are cleared and saved again after the driver
                        // swap and the moves, so they reflect the new structure.
                        ClearWasContributingToRollup(job);
                        SaveIsContributingToRollUp(job);

                        if (numberOfParts > 1)
                        {
                            // Each part gets an equal share of the quantity. A quantity of 100
                            // split into 4 parts gives 25 per part, and the total across the parts
                            // is kept the same.
                            var newQty = subQuantity / (double)numberOfParts;
                            tempCostItem.SetTakeOffQuantity(newQty, true, true, true, false, true);
                            var newSecondaryQty = secondaryQuantity / (double)numberOfParts;
                            tempCostItem.SecondaryQuantity = newSecondaryQty;
                        }

                        if (rollupCostItems.Any())
                        {
                            var rollupDriver = QuantityDriverFactory.GetFactory().GetRollUpQuantityDriver(job);
                            rollupCostItems.ForEach(rollupCostItem => { rollupCostItem.QuantityDriver = rollupDriver; });
                        }

                        // With a single part nothing is copied, so the revenue percent is
                        // recalculated here instead of in the copy batch.
                        if ((numberOfParts == 1) & save)
                        {
                            costItem.CalcRevenuePercent();
                        }
                    }

                    using (new TalvoNix.JobServices.BatchHelper(job, TalvoNix.PayItemServices.PayItemFactory.GetFactory(), EmploymentFactory.GetFactory()))
                    {
                        if (numberOfParts > 1)
                        {
                            // The working item already counts as one part, so numberOfParts - 1
                            // copies are added.
                            for (int i = 1; i < numberOfParts; ++i)
                            {
                                CostItem newCi = tempCostItem.CopyTo(costItem);

                                if (save)
                                {
                                    newCi.RevenuePercent = savedPercent;
                                }
                            }

                            if (save)
                            {
                                costItem.CalcRevenuePercent();
                            }
                        }

                        // Unlike the cost-type split, a quote cost source is also replaced by
                        // detail here.
                        if (!costItem.CostSource.IsDetail)
                        {
                            costItem.CostSource = TalvoNix.JobServices.CostSourceFactory.GetFactory().GetDetailCostSource(job);

                        }

                        costItem.PayItem?.RequestEarningsCalculation();
                        costItem.UpdateSecurityFields();

                    }
                }
            }
            finally
            {
                SavedReproductionInfo.SetFromOther(previousState);

                if (movedChildCostItems.Count > 0)
                {
                    var eh = GetCostItemsMovedEventHandler(job);

                    if (eh != null)
                    {
                        eh(job, movedChildCostItems);
                    }
                }
            }
        }

        /// <summary>
        /// Register an event handler for when cost items are moved.
        /// </summary>
        public void AddCostItemsMovedEventHandler(TalvoNix.JobServices.Job job, CostItemsMovedEventHandler handler)
        {
            mCostItemsMovedEvents.AddHandler(job, handler);
        }

        /// <summary>
        /// Removes a previously registered event delegate.
        /// </summary>
        public void RemoveCostItemsMovedEventHandler(TalvoNix.JobServices.Job job, CostItemsMovedEventHandler handler)
        {
            mCostItemsMovedEvents.RemoveHandler(job, handler);
        }

        /// <summary>
        /// Get the handler if any for the cost items moved job attached event.
        /// Compare this to AddCostItemsMovedEventHandler.
        /// </summary>
        /// <returns></returns>
        protected CostItemsMovedEventHandler GetCostItemsMovedEventHandler(TalvoNix.JobServices.Job job)
        {
            return (CostItemsMovedEventHandler)mCostItemsMovedEvents[job];
        }

        /// <summary>
        /// Register and event handler for EditCBSStructure
        /// </summary>
        public void AddMaintainCBSStructureChangedEventHandler(TalvoNix.JobServices.Job job, MaintainCBSStructureChangedEventHandler handler)
        {
            mMaintainCBSStructureChangedEvents.AddHandler(job, handler);
        }

        /// <summary>
        /// Removes a previously registered event delegate.
        /// </summary>
        public void RemoveMaintainCBSStructureChangedEventHandler(TalvoNix.JobServices.Job job, MaintainCBSStructureChangedEventHandler handler)
        {
            mMaintainCBSStructureChangedEvents.RemoveHandler(job, handler);
        }

        /// <summary>
        /// Get the hanlder if any for the MaintainCBSStructure form.
        /// Compare this to AddMaintainCBSStructureChangedEventHandler
        /// </summary>
        public MaintainCBSStructureChangedEventHandler GetMaintainCBSStructureChangedEventHandler(TalvoNix.JobServices.Job job)
        {
            return (MaintainCBSStructureChangedEventHandler)mMaintainCBSStructureChangedEvents[job];
        }

        /// <summary>
        /// Register an event handler for after level of cost item changes (indented/un-indented).
        /// </summary>
        /// <param name="handler"></param>
        public void AddCostItemLevelChangedEventHandler(TalvoNix.JobServices.Job job, CostItemLevelChangedEventHandler handler)
        {
            mCostItemLevelChangedEvents.AddHandler(job, handler);
        }

        /// <summary>
        /// Removes a previously registered event delegate.
        /// </summary>
        public void RemoveCostItemLevelChangedEventHandler(TalvoNix.JobServices.Job job, CostItemLevelChangedEventHandler handler)
        {
            mCostItemLevelChangedEvents.RemoveHandler(job, handler);
        }

        /// <summary>
        /// Get the handler if any for CostItemLevelChanged (indent/un-indent).
        /// Compare this to AddCostItemLevelChangedEventHandler.
        /// </summary>
        /// <returns></returns>
        protected CostItemLevelChangedEventHandler GetCostItemLevelChangedEventHandler(TalvoNix.JobServices.Job job)
        {
            return (CostItemLevelChangedEventHandler)mCostItemLevelChangedEvents[job];
        }

        /// <summary>
        /// Can be called by derived code to raise level chaning event.
        /// </summary>
        /// <param name="costItem"></param>
        /// <param name="indent"></param>
        protected internal void RaiseLevelChanged(CostItem costItem, bool indent)
        {
            var handler = GetCostItemLevelChangedEventHandler(costItem.JobAttachedTo);

            if (handler != null)
            {
                handler(costItem, indent);
            }
        }

        /// <summary>
        /// Register an event handler for when the MBE/WBE/DBE total changes.
        /// </summary>
        public void AddDBETotalCostChangedEventHandler(TalvoNix.JobServices.Job job, DBETotalCostChangedEventHandler handler)
        {
            mDBETotalCostChangedEvents.AddHandler(job, handler);
        }

        /// <summary>
        /// Removes a previously registered event delegate.
        /// </summary>
        public void RemoveDBETotalCostChangedEventHandler(TalvoNix.JobServices.Job job, DBETotalCostChangedEventHandler handler)
        {
            mDBETotalCostChangedEvents.RemoveHandler(job, handler);
        }

        /// <summary>
        /// Get the handler for when the MBE/WBE/DBE total changes.
        /// Compare this to AddDBETotalCostChangedEventHandler.
        /// </summary>
        /// <returns></returns>
        protected DBETotalCostChangedEventHandler GetDBETotalCostChangedEventHandler(TalvoNix.JobServices.Job job)
        {
            return (DBETotalCostChangedEventHandler)mDBETotalCostChangedEvents[job];
        }

        /// <summary>
        /// Can be called by derived code to raise the DBE total cost change event.
        /// </summary>
        protected internal void RaiseDBETotalCostChanged(DBETotalCostChangedEventArgs e)
        {
            var method = GetDBETotalCostChangedEventHandler(e.Job);

            if (method != null)
            {
                method(e);
            }
        }

        /// <summary>
        /// Can be called by derived code to (re)calculate the DBE total cost.
        /// </summary>
        protected internal void CalculateDBETotalCosts(TalvoNix.JobServices.Job job)
        {
            CalculateDBETotalCosts(job, false);
        }

        /// <summary>
        /// Can be called by derived code to (re)calculate the DBE total cost.
        /// </summary>
        private void CalculateDBETotalCosts(TalvoNix.JobServices.Job job, bool force)
        {
            if (!force)
            {
                // Don't put in batch loop!

                if (IsBatchOperationInProgress(job) || IsBatchOperationExInProgress(job))
                {
                    // During a batch the job is only marked dirty, and the totals are recalculated
                    // after the batch finishes. force skips this check.
                    mDBECostsDirtyByJob[job] = job; // Do this after batch is done.

                    return;
                }
            }

            // Don't put in batch loop!
            // Don't use GetSecondaryEditor (see BudgetQuoteEditView.ImportBudgetFromETC (QDJOB_SP_COBJ_UPD289 2010 12 03); also, tons of recursive crashes and work lost.

            CostItemFactory.DBETotalCosts costs = (CostItemFactory.DBETotalCosts)mDBETotalCostsByJob[job];

            if (costs == null)
            {
                costs = new CostItemFactory.DBETotalCosts();

                mDBETotalCostsByJob[job] = costs;
            }

            // Just use the root cost item.
            // ...see GetNetDBETotalCost.

            CostItem costItem = GetRootCostItem(job);
             
            // The totals are read from the root item, because it covers the whole job.
            double mbeTotal = costItem.GetDBETotalCost(TalvoNix.JobServices. MinorityTypes.MBE, true);
            double wbeTotal = costItem.GetDBETotalCost(TalvoNix.JobServices.MinorityTypes.WBE, true);
            double dbeTotal = costItem.GetDBETotalCost(TalvoNix.JobServices.MinorityTypes.DBE, true);
            double obe1Total = costItem.GetDBETotalCost(TalvoNix.JobServices.MinorityTypes.OBE1, true);
            double obe2Total = costItem.GetDBETotalCost(TalvoNix.JobServices.MinorityTypes.OBE2, true);
            double obe3Total = costItem.GetDBETotalCost(TalvoNix.JobServices.MinorityTypes.OBE3, true);
            double obe4Total = costItem.GetDBETotalCost(TalvoNix.JobServices.MinorityTypes.OBE4, true);
            double obe5Total = costItem.GetDBETotalCost(TalvoNix.JobServices.MinorityTypes.OBE5, true);
            double obe6Total = costItem.GetDBETotalCost(TalvoNix.JobServices.MinorityTypes.OBE6, true);
            double obe7Total = costItem.GetDBETotalCost(TalvoNix.JobServices.MinorityTypes.OBE7, true);

            CostItemFactory.DBETotalCostChangedEventArgs e = new CostItemFactory.DBETotalCostChangedEventArgs(job);

            // Only the types whose total changed are added to the event args, and the event is
            // raised only if at least one changed. Exact double comparison means any difference,
            // however small, counts as a change.
            if (costs.mMbeTotal != mbeTotal)
            {
                costs.mMbeTotal = mbeTotal;

                e.AddCost(  TalvoNix.JobServices. MinorityTypes.MBE, mbeTotal);
            }

            if (costs.mWbeTotal != wbeTotal)
            {
                costs.mWbeTotal = wbeTotal;

                e.AddCost(TalvoNix.JobServices. MinorityTypes.WBE, wbeTotal);
            }

            if (costs.mDbeTotal != dbeTotal)
            {
                costs.mDbeTotal = dbeTotal;

                e.AddCost( TalvoNix.JobServices. MinorityTypes.DBE, dbeTotal);
            }

            if (costs.mObe1Total != obe1Total)
            {
                costs.mObe1Total = obe1Total;

                e.AddCost( TalvoNix.JobServices. MinorityTypes.OBE1, obe1Total);
            }

            if (costs.mObe2Total != obe2Total)
            {
                costs.mObe2Total = obe2Total;

                e.AddCost(TalvoNix.JobServices. MinorityTypes.OBE2, obe2Total);
            }

            if (costs.mObe3Total != obe3Total)
            {
                costs.mObe3Total = obe3Total;

                e.AddCost( TalvoNix.JobServices.MinorityTypes.OBE3, obe3Total);
            }

            if (costs.mObe4Total != obe4Total)
            {
                costs.mObe4Total = obe4Total;

                e.AddCost( TalvoNix.JobServices. MinorityTypes.OBE4, obe4Total);
            }

            if (costs.mObe5Total != obe5Total)
            {
                costs.mObe5Total = obe5Total;

                e.AddCost( TalvoNix.JobServices. MinorityTypes.OBE5, obe5Total);
            }

            if (costs.mObe6Total != obe6Total)
            {
                costs.mObe6Total = obe6Total;

                e.AddCost(  TalvoNix.JobServices.MinorityTypes.OBE6, obe6Total);
            }

            if (costs.mObe7Total != obe7Total)
            {
                costs.mObe7Total = obe7Total;

                e.AddCost( TalvoNix.JobServices. MinorityTypes.OBE7, obe7Total);
            }

            if (e.ChangedMinorityTypes != TalvoNix.JobServices.MinorityTypes.None)
            {
                RaiseDBETotalCostChanged(e);
            }

            // The dirty mark is cleared only after a successful recalculation. If any step above
            // throws, the job stays dirty.
            mDBECostsDirtyByJob.Remove(job); // Clear out the dirty job, done.
        }

        /// <summary>
        /// Gets the not/net DBE cost for all cost types.
        /// </summary>
        public double GetDBETotalCost(TalvoNix.JobServices.Job job)
        {
            // None is passed on as the "all types" value. The root item interprets it.
            return GetDBETotalCost(job, TalvoNix.JobServices.MinorityTypes.None);
        }

        /// <summary>
        /// Gets the not/net DBE cost for the specified MinorityTypes.
        /// </summary>
        public double GetDBETotalCost(TalvoNix.JobServices.Job job, TalvoNix.JobServices.MinorityTypes minorityType)
        {
            return GetDBETotalCost(job, minorityType, true);
        }

        /// <summary>
        /// Gets the not/net DBE cost for the specified MinorityTypes.
        /// </summary>
        /// <param name="minorityType"></param>
        /// <param name="useTakeOffQuantity"></param>
        /// <returns></returns>
        public double GetDBETotalCost(TalvoNix.JobServices.Job job, TalvoNix.JobServices.MinorityTypes minorityType, bool useTakeOffQuantity)
        {
            return GetRootCostItem(job).GetDBETotalCost(minorityType, useTakeOffQuantity);
        }

        /// <summary>
        /// Returns the name of this BusinessObject.
        /// </summary>
        public override string ToString()
        {
            return "Cost Item";
        }

        public double GetCbsTotalCost(TalvoNix.JobServices.Job job, bool isBilling = false)
        {
            var rootCI = GetRootCostItem(job);
            var result = (isBilling) ? rootCI.TotalCostBilling : rootCI.TotalCost;
            // The predefined markup item, if present, is taken out of the root total, so the
            // result is the cost before markup.
            var markupCI = GetCostItemFromPredefinedId(job, CostItem.PredefinedItemIds.Markup);
            if (markupCI != null)
            {
                result -= (isBilling) ? markupCI.TotalCostBilling : markupCI.TotalCost;
            }

            return result;
        }

        /// <summary>
        /// Set the bond rate table for the bond CIs till that rate table has been changed
        /// </summary>
        /// <param name="job"></param>
        /// <param name="newTable"></param>
        /// <param name="bondItem"></param>
        public void SetDefaultBondTableUid(TalvoNix.JobServices.Job job, Guid newTable, CostItem bondItem)
        {
            if (bondItem != null)
            {
                bondItem.DefaultBondRateTable = newTable;
            }

        }
        /// <summary>
        /// Both decisions are kept in BusinessObjectManager's update-from-links cache under fixed
        /// keys. The string must match everywhere else the value is read.
        /// </summary>
        private bool? CachedChangeTotalCostDecision
        {
            get { return TalvoNix.JobServices.BusinessObjectManager.Instance.GetCachedSettingForUpdateFromLinks<bool?>("CachedChangeTotalCostDecision"); }

            set { TalvoNix.JobServices.BusinessObjectManager.Instance.SetCachedSettingForUpdateFromLinks<bool?>("CachedChangeTotalCostDecision", value); }
        }

        private bool? CachedKeepSubQuantitiesDecision
        {
            get { return TalvoNix.JobServices.BusinessObjectManager.Instance.GetCachedSettingForUpdateFromLinks<bool?>("CachedKeepSubQuantitiesDecision"); }

            set { TalvoNix.JobServices.BusinessObjectManager.Instance.SetCachedSettingForUpdateFromLinks<bool?>("CachedKeepSubQuantitiesDecision", value); }
        }

        // This is necessary because the following call order is possible:
        //
        // - QDJOB.OnAfterAcceptChanges
        // - DataFoundationGlobalResources.SetGlobalCapions (hooked into DataManager.CommitAll.
        // - QDJOB.Connect
        // - GlobalCostCategoryManager.LoadManager
        //
        // Basically, sometimes the OnCostCategoriesLoaded event was hooked too late to catch the loaded event.
        // So, we're using a special event that will also get invoked on connect.

        private static void HandleJobCostCategoriesLoaded(object sender, EventArgs e)
        {
            // Just call some code in here after all categories are loaded, or if a job connect is in process
            // so they are about to be loaded.
            GetFactory().ReloadCaptions();
        }

        public override void ReloadCaptions(TalvoNix.JobServices.BusinessObjectFactory providerFactory, string specificColumnName)
        {
            // A non-null specificColumnName skips the loop completely. Only the ten ManHourFactor
            // columns are refreshed before the base reload.
            for (int i = 1; specificColumnName == null && i <= 10; ++i) // Not FreeStaticUserColumnsFirstI
            {
                var mhFactorName = "ManHourFactor" + (i);
                TalvoNix.JobServices.ColumnInfo ci = GetColumnInfo(mhFactorName);
                ci.mCaption = TalvoNix.UserInterface.ColumnCaptionManager.GetColumnCaption(mTableName, mhFactorName, true);
            }

            base.ReloadCaptions(providerFactory, specificColumnName);
        }

        private string GetTopLevelCostCategoryCaption(int index)
        {
            // index is a position in TopLevelCategoryIndices, not a category index, and it must be
            // within that array's range.
            return TalvoNix.JobServices.CostCategoryManager.GetCostCategory(TalvoNix.JobServices.CostCategoryManager.TopLevelCategoryIndices[index]).Caption;
        }

        #endregion Methods
    }
}
