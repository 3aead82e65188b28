/*
 * Finishes batch operations on cost items and supports the swap, delete and dependency tools that
 * run inside such batches. During a batch, CacheStateChange records one entry per cost item per
 * job, with accumulated StateChange flags. EndBatchOperationEx replays those flags in two ordered
 * passes, or, while a job is importing, recalculates every cost item instead. It then repeats
 * dependent-cost recalculation until nothing changes, ends the batches of related factories, and
 * shows messages queued by AddDeletedExcelLinkColumnName and AddUnRolledUpCostItem. All shared
 * state is held in per-job collections, and each one is cleared when the batch ends. The swap and
 * remove methods place their edits between BeginBatchOperation and EndBatchOperation calls, unless
 * they only inspect.
 */
#region usings
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using TalvoNix.CostItemServices.Parametric;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;
using TalvoNix.NetworkServices;
using TalvoNix.PayItemServices;
using TalvoNix.CommonStrings;
using TalvoNix.PayItemServices.Budget;

#endregion

namespace TalvoNix.CostItemServices
{
    public partial class CostItemFactory : BusinessObjectFactory, IBareBonesFactory, IDirtyManager, IQuoteableFactory
    {
        //Do this work to make sure all CostItems are in order before doing work on them.
        protected override void EndBatchOperationEx(Job job)
        {
            //so we know if the CostItem has pay costs to remove them.
            CalculateDirtySuspendedPayItems(job);
            // This employment batch is closed at the end of the method, after all cost item work,
            // so employment changes caused by the updates below are grouped into one batch.
            EmploymentFactory.GetFactory().BeginBatchOperation(job);

            // While importing, CacheStateChange records nothing, so the cached list cannot
            // describe the work. The import branch below therefore processes every cost item in
            // the job.
            bool notifyCostChanged = JobFactory.GetFactory().IsImporting;
            // This is null when no state change has been cached for the job since the list was
            // created.
            ArrayList changedItems = (ArrayList)mCachedCostItemStateChanges[job];

            // The cast list may be null here only on the import path, and that path guards its own
            // use of it.
            if (changedItems != null || notifyCostChanged)
            {
                //we sort this ArrayList because some operations require following a CostItem's Parent
                if (!notifyCostChanged)
                {
                    // Deleted items are dropped before any work is done. The i-- undoes the shift
                    // caused by RemoveAt. For example, with [A(deleted), B], i=0 removes A, i
                    // becomes -1 and then 0, so B is checked next.
                    for (int i = 0; i < changedItems.Count; i++)
                        if (((CachedCostItemStateChange)changedItems[i]).CostItem.IsDeleted)
                            changedItems.RemoveAt(i--);
                }

                // If every cached item was deleted, the list is now empty, and only the
                // dependent-cost recalculation and batch endings below still run.
                if (notifyCostChanged || changedItems.Count > 0)
                {
                    if (!notifyCostChanged)
                    {
                        // BinarySearch at the parent lookup below needs the list ordered by this
                        // same comparer. Entries inserted by CacheStateChange were ordered by
                        // default comparison instead.
                        changedItems.Sort(CachedCostItemStateChangeSortComparer.Instance);

                        //update wbs codes in "depth-first" order: parents are updated before the children,
                        //but their sibling cost item processing is done in reverse order; this is so the new
                        //child cost item doesn't get created by operations on their (unchanged) parents
                        for (int i = 0; i < changedItems.Count; i++)
                        {
                            CachedCostItemStateChange changedItem = (CachedCostItemStateChange)changedItems[i];
                            CachedCostItemStateChange parent = null;
                            // The cost item's Parent, not a cached entry, is passed to the
                            // comparer. A negative result means the parent has no cached change in
                            // this batch.
                            int parentIndex = changedItems.BinarySearch(changedItem.CostItem.Parent, CachedCostItemStateChangeSortComparer.Instance);
                            if (parentIndex > -1)
                                parent = (CachedCostItemStateChange)changedItems[parentIndex];

                            // WBS renumbering is started only when the direct parent is not also
                            // flagged CBSCodeObsolete. This way a flagged chain of parent and
                            // child is renumbered from its topmost flagged member in the list.
                            if (changedItem.IsStateChanged(StateChange.CBSCodeObsolete))
                                if (parent == null || !parent.IsStateChanged(StateChange.CBSCodeObsolete))
                                {
                                    // A cost item with no parent gets an extra
                                    // UpdateChildWbsCodes(true, 0) call before the usual false
                                    // call. The import branch gives the root item the same pair of
                                    // calls.
                                    if (changedItem.CostItem.Parent == null)
                                        changedItem.CostItem.UpdateChildWbsCodes(true, 0);
                                    changedItem.CostItem.UpdateChildWbsCodes(false, 0);
                                }
                        }

                        // The list is sorted again after WBS renumbering, so the reverse pass
                        // below follows the order as it stands after the codes were updated.
                        changedItems.Sort(CachedCostItemStateChangeSortComparer.Instance);
                        //now do the rest of the cost item updates depth-last
                        for (int i = changedItems.Count - 1; i > -1; i--)
                        {
                            // The loop runs from the end of the sorted list toward the start.
                            // Within one item, the flags are handled in a fixed order: source
                            // items, allocation, costs, pay costs, production, quantity warning,
                            // plug days, schedule IDs, schedule dates, counts.
                            CachedCostItemStateChange changedItem = (CachedCostItemStateChange)changedItems[i];

                            // The two source-item flags are independent. If both are set,
                            // LoadSubjectItems runs twice, first with false and then with true.
                            if (changedItem.IsStateChanged(StateChange.SourceItems) && changedItem.CostItem is DependentCostItemBase)
                            {
                                ((DependentCostItemBase)changedItem.CostItem).LoadSubjectItems(false);
                            }

                            if (changedItem.IsStateChanged(StateChange.SourceItemsKeepExisting) && changedItem.CostItem is DependentCostItemBase)
                            {
                                ((DependentCostItemBase)changedItem.CostItem).LoadSubjectItems(true);
                            }

                            // Allocation is recalculated before costs are cleared of their dirty
                            // state and pay costs are calculated, because those later steps run
                            // after it for the same item.
                            if (changedItem.IsStateChanged(StateChange.Allocated))
                            {
                                changedItem.CostItem.CalculateIsAllocated();
                            }

                            if (changedItem.IsStateChanged(StateChange.CostsDirty))
                            {
                                changedItem.CostItem.SetCostsDirty(false);
                            }

                            if (changedItem.IsStateChanged(StateChange.PayCosts))
                            {
                                // Pay costs are calculated here with true. Dirty suspended pay
                                // items were already worked out at the start of the method.
                                changedItem.CostItem.CalculatePayCosts(true);
                            }

                            if (changedItem.IsStateChanged(StateChange.UpdateProduction))
                            {
                                changedItem.CostItem.RequestUpdateProduction(false);
                            }

                            if (changedItem.IsStateChanged(StateChange.QuantityFlag))
                            {
                                changedItem.CostItem.UpdateQuantityFlagWarningWork();
                            }

                            //InitialPlugDays needs to be reset on a batch level rather than on an individual cost item
                            if (changedItem.IsStateChanged(StateChange.PlugDaysRecalcChildren))
                            {
                                // Both plug-day flags can be set on one item. In that case,
                                // ResetPlugDays(true) runs and then ResetPlugDays() runs as well,
                                // unlike the import branch, which runs only one of them.
                                changedItem.CostItem.ResetPlugDays(true);
                            }

                            if (changedItem.IsStateChanged(StateChange.PlugDays))
                            {
                                changedItem.CostItem.ResetPlugDays();
                            }

                            // Making child schedule IDs unique happens after plug days, in the
                            // same reverse pass, so parents later in the list are handled before
                            // earlier ones.
                            if (changedItem.IsStateChanged(StateChange.ScheduleID))
                                changedItem.CostItem.MakeChildScheduleIdsUnique();

                            if (changedItem.IsStateChanged(StateChange.ScheduleDates))
                                changedItem.CostItem.SetManualScheduleDatesDirty(false);

                            if (changedItem.IsStateChanged(StateChange.ManAndEquipmentCount))
                                changedItem.CostItem.UpdateDisplayedManAndEquipmentCount(false);
                        }

                        // Clearing empties the list but leaves it registered for the job, so
                        // CacheStateChange reuses it in the next batch.
                        changedItems.Clear();
                    }
                    else //we are importing do only what we absolutely have to
                    {
                        //sort by order and call needs update on every cost item.
                        ArrayList costItems = GetBusinessObjects(job);
                        // A job with no cost items skips the whole recalculation, including the
                        // root WBS update.
                        if (costItems.Count > 0)
                        {
                            // This uses the cost items' own default comparison. Reversing the
                            // result means items are processed from the last in that order to the
                            // first.
                            costItems.Sort();
                            costItems.Reverse();
                            CostItem rootCostItem = this.GetRootCostItem(job);
                            // The root's children are renumbered once, with true and then false,
                            // instead of once per changed item as in the non-import branch.
                            rootCostItem.UpdateChildWbsCodes(true, 0);
                            rootCostItem.UpdateChildWbsCodes(false, 0);
                            foreach (CostItem costItem in costItems)
                            {
                                // On import, subject items are always loaded with true, so
                                // existing subject items are kept.
                                if (costItem is DependentCostItemBase)
                                {
                                    ((DependentCostItemBase)costItem).LoadSubjectItems(true);
                                }
                                costItem.CalculateIsAllocated();
                                costItem.SetCostsDirty(false);
                                costItem.CalculatePayCosts(true);
                                // On import, UpdateQuantityFlagWarning is called. The non-import
                                // branch calls UpdateQuantityFlagWarningWork. Production updates
                                // and plug days are not handled in this loop.
                                costItem.UpdateQuantityFlagWarning();
                                costItem.MakeChildScheduleIdsUnique();
                                costItem.SetManualScheduleDatesDirty(false);
                                costItem.UpdateDisplayedManAndEquipmentCount(false);
                            }
                        }

                        //Sort by WBS Code and call needs update for CostItem's that have to update their children (like resource rate)
                        ArrayList changedItemsForRetroGrowthPlugDays = new ArrayList();
                        // changedItems can be null here because nothing may have been cached
                        // before importing began. The null check sits in the loop condition for
                        // that reason.
                        for (int i = 0; changedItems != null && i < changedItems.Count; i++)
                        {
                            CachedCostItemStateChange costItemStateChange = (CachedCostItemStateChange)changedItems[i];
                            // Deleted items are filtered here because the RemoveAt filter above
                            // ran only outside import.
                            if (!costItemStateChange.CostItem.IsDeleted)
                            {
                                if (costItemStateChange.IsStateChanged(CostItemFactory.StateChange.PlugDaysRecalcChildren) ||
                                    costItemStateChange.IsStateChanged(CostItemFactory.StateChange.PlugDays))
                                {
                                    changedItemsForRetroGrowthPlugDays.Add(costItemStateChange);
                                }
                            }
                        }

                        // Sorting with the shared comparer and walking backward gives the same
                        // order as the non-import reverse pass.
                        changedItemsForRetroGrowthPlugDays.Sort(CachedCostItemStateChangeSortComparer.Instance);
                        for (int i = changedItemsForRetroGrowthPlugDays.Count - 1; i > -1; --i)
                        {
                            CachedCostItemStateChange changedItem = (CachedCostItemStateChange)changedItemsForRetroGrowthPlugDays[i];
                            // On this path, PlugDaysRecalcChildren takes precedence. An item with
                            // both plug-day flags gets only ResetPlugDays(true).
                            if (changedItem.IsStateChanged(StateChange.PlugDaysRecalcChildren))
                            {
                                changedItem.CostItem.ResetPlugDays(true);
                            }
                            else if (changedItem.IsStateChanged(StateChange.PlugDays))
                            {
                                changedItem.CostItem.ResetPlugDays();
                            }
                        }
                    }

                    // DBE totals are recalculated only when the job has a key in
                    // mDBECostsDirtyByJob. This is reached only when there was work in the block
                    // above.
                    if (AreDBECostsDirty(job))
                        CalculateDBETotalCosts(job, true);
                }
            }

            // This runs after every batch, whether or not any change was cached, so dependent
            // items flagged NeedsRecalc are always brought up to date.
            CalculateDependentCostItemCosts(job);

            // This resets the per-batch counter used by GetNextDefaultScheduleID, so the next
            // batch starts searching from 1 again.
            mBatchScheduleID.Remove(job);
            // The employment batch begun at the top ends first. The pay item and account factory
            // batches end afterward, so they see the final cost item state.
            EmploymentFactory.GetFactory().EndBatchOperation(job);
            TalvoNix.PayItemServices.PayItemFactory.GetFactory().EndBatchOperation(job);
            ((BusinessObjectFactory)DataFoundationServices.AccountFactory.GetFactory()).EndBatchOperation(job);
            // Queued messages are shown last, after all recalculation. Both helpers discard their
            // per-job queue even when user interaction is not allowed.
            ShowExcelLinkDeletedBubbleHelp(job);
            ShowUnRolledUpItemsMessage(job);
        }

        /// <summary>
        /// Recalculates dependent cost items repeatedly until a full backward pass finds no item
        /// with NeedsRecalc set. A recalculation can make another dependent item need
        /// recalculating, which forces another pass. If nothing needs recalculation on entry, the
        /// loop runs exactly once.
        /// </summary>
        private void CalculateDependentCostItemCosts(Job job)
        {
            bool isDirty = false;
            // This starts as true only so that the while loop runs its first pass.
            bool hasCostChanged = true;
            List<DependentCostItemBase> costItems = GetDependentCostItems(job);
            // Counts passes until the circular threshold is crossed. It is then set to -1, which
            // turns counting off for the rest of the loop.
            int passCount = 0;
            while (hasCostChanged)
            {
                hasCostChanged = false;

                //important to iterate backwards since higher level cost items may recalc children cost so they
                //wouldnt need to do this
                for (int i = costItems.Count - 1; i > -1; i--)
                {
                    // A recalculated item has its costs marked clean at once, so it is not
                    // recalculated again in later passes unless something sets NeedsRecalc again.
                    if (costItems[i].NeedsRecalc)
                    {
                        costItems[i].RecalcCost();
                        costItems[i].SetCostsDirty(false);
                        hasCostChanged = true;
                        isDirty = true;
                    }
                }

                if (passCount > -1)
                {
                    passCount++;
                    // After more than DependentCostItemCircularThreshold passes, circular
                    // descriptions are checked once. If any exist, the loop stops with whatever
                    // values it has. Otherwise, counting stops and passes continue until the costs
                    // settle.
                    if (passCount > DependentCostItemCircularThreshold)
                    {
                        //may be circular dependencies - stop cause exception will stop
                        if (GetCircularDependencyDescriptions(costItems).Count > 0)
                            break;

                        //otherwise, its just a deep level of depencies so keep calculating!
                        passCount = -1;
                    }
                }
            }

            // The finance item is handled once, after the dependent loop. It reads the
            // mNeedsRecalc field directly rather than a property.
            FinanceCostItem financeCostItem = GetFinanceCostItem(job);
            if (financeCostItem != null)
            {
                if (financeCostItem.mNeedsRecalc)
                {
                    financeCostItem.RecalcCost();
                    financeCostItem.SetCostsDirty(false);
                    isDirty = true;
                }
            }

            // If any dependent or finance item was recalculated, the root's costs are marked clean
            // as well.
            if (isDirty)
            {
                GetRootCostItem(job).SetCostsDirty(false);
            }
        }

        /// <summary>
        /// Shows one message per queued deleted Excel link column, for each cost item that still
        /// exists. Items are handled in their default sort order, and columns in alphabetical
        /// order.
        /// </summary>
        private void ShowExcelLinkDeletedBubbleHelp(Job job)
        {
            if (UIHelper.IsUserInteractionAllowed)
            {
                Dictionary<Guid, List<string>> columnNamesByItemID;
                // The job entry may exist with a null or empty dictionary. Both cases skip the
                // messages.
                if (mDeletedExcelLinkColumnNames.TryGetValue(job, out columnNamesByItemID) &&
                    columnNamesByItemID != null &&
                    columnNamesByItemID.Count > 0)
                {
                    List<CostItem> costItems = new List<CostItem>();
                    foreach (Guid uid in columnNamesByItemID.Keys)
                    {
                        // Items removed since the column name was queued are no longer found by
                        // UID, and are skipped.
                        CostItem costItem = GetCostItem(job, uid);
                        if (costItem != null)
                        {
                            costItems.Add(costItem);
                        }
                    }

                    if (costItems.Count > 0)
                    {
                        costItems.Sort();

                        foreach (CostItem costItem in costItems)
                        {
                            // The column list was kept sorted without duplicates by
                            // AddDeletedExcelLinkColumnName, so each column name gets one message.
                            foreach (string columnName in columnNamesByItemID[costItem.UID])
                            {
                                costItem.ShowExcelLinkDeletedMessage(columnName);
                            }
                        }
                    }
                }
            }

            // The queue is dropped whether or not messages were shown, so names queued while user
            // interaction was not allowed are never shown later.
            mDeletedExcelLinkColumnNames.Remove(job);
        }

        /// <summary>
        /// Queues a deleted Excel link column name under the cost item's job and UID. The message
        /// is shown when the batch ends. Missing or null dictionaries and lists are created on
        /// demand, and a null cost item is ignored.
        /// </summary>
        internal void AddDeletedExcelLinkColumnName(CostItem costItem, string columnName)
        {
            if (costItem != null)
            {
                Dictionary<Guid, List<string>> columnNamesByItemID;
                if (!mDeletedExcelLinkColumnNames.TryGetValue(costItem.JobAttachedTo, out columnNamesByItemID) ||
                    columnNamesByItemID == null)
                {
                    columnNamesByItemID = new Dictionary<Guid, List<string>>();
                    mDeletedExcelLinkColumnNames[costItem.JobAttachedTo] = columnNamesByItemID;
                }

                List<string> columnNames;
                if (!columnNamesByItemID.TryGetValue(costItem.UID, out columnNames) ||
                    columnNames == null)
                {
                    columnNames = new List<string>();
                    columnNamesByItemID[costItem.UID] = columnNames;
                }

                // The list is kept sorted so a duplicate name is found and skipped. For ["A","C"],
                // searching "B" returns ~1, and ~(~1) is 1, so "B" is inserted between them.
                int index = columnNames.BinarySearch(columnName);
                if (index < 0)
                {
                    columnNames.Insert(~index, columnName);
                }
            }
        }

        /// <summary>
        /// Shows an accumulated message for each cost item queued by AddUnRolledUpCostItem that
        /// still exists, ordered by WbsCode. The job's queue is then discarded.
        /// </summary>
        private void ShowUnRolledUpItemsMessage(Job job)
        {
            if (UIHelper.IsUserInteractionAllowed)
            {
                HashSet<Guid> ids;
                if (mUnRolledUpCostItems.TryGetValue(job, out ids))
                {
                    // This query runs lazily during the foreach, so GetCostItem is called while
                    // the messages are being produced.
                    var unRolledUpCostItems = ids
                        .Select(id => GetCostItem(job, id))
                        .Where(costItem => costItem != null)
                        .OrderBy(costItem => costItem.WbsCode);

                    foreach (CostItem costItem in unRolledUpCostItems)
                    {
                        // Every message uses the key "UnRolledUp". The text is built by a lambda,
                        // and each lambda captures its own loop item, because a foreach variable
                        // is new for each iteration.
                        ErrorHandler.Instance.AccumulateMessage("UnRolledUp", UIContent.Attention, UIContent.RollUpCalcChangedQuantityDriver,
                            () => string.Format(UIContent.CostItemFactoryRollupUnRolledUpItems, costItem.WbsCode));
                    }
                }
            }

            mUnRolledUpCostItems.Remove(job);
        }

        /// <summary>
        /// Records a cost item's UID for the unrolled-up message. The HashSet keeps one entry per
        /// item, however often it is added.
        /// </summary>
        internal void AddUnRolledUpCostItem(CostItem costItem)
        {
            if (costItem != null)
            {
                HashSet<Guid> ids;
                if (!mUnRolledUpCostItems.TryGetValue(costItem.JobAttachedTo, out ids))
                {
                    ids = new HashSet<Guid>();
                    mUnRolledUpCostItems[costItem.JobAttachedTo] = ids;
                }

                ids.Add(costItem.UID);
            }
        }

        /// <summary>
        /// Builds an ID from ScheduleIdPrefix and the number formatted with
        /// ScheduleIdNumericFormat.
        /// </summary>
        private string GetDefaultScheduleID(int i)
        {
            return String.Format("{0}{1}", ScheduleIdPrefix, i.ToString(ScheduleIdNumericFormat));
        }

        /// <summary>
        /// Returns null for items that are not CBS items. Otherwise it returns the first prefixed
        /// number not already used as a ScheduleID in the job.
        /// </summary>
        internal string GetNextDefaultScheduleID(Job job, CostItem costItem)
        {
            string newDefaultScheduleID = null;
            if (costItem.IsCBSItem)
            {
                int i = 0;
                // Inside a batch, the search continues from the last number handed out in this
                // batch, which mBatchScheduleID holds. Outside a batch, it always starts from 1.
                // TryGetValue leaves i at 0 when the job has no entry yet.
                bool batchInProgress = IsBatchOperationInProgress(job) || IsBatchOperationExInProgress(job);
                if (batchInProgress)
                    mBatchScheduleID.TryGetValue(job, out i);

                i++;
                newDefaultScheduleID = GetDefaultScheduleID(i);
                // Numbers are skipped while an existing cost item already has that ScheduleID. For
                // example, if 5 was stored and 6 is taken, the result uses 7, and 7 is stored.
                while (GetBusinessObjects(job, "ScheduleID", newDefaultScheduleID).Count > 0)
                {
                    i++;
                    newDefaultScheduleID = GetDefaultScheduleID(i);
                }

                if (batchInProgress)
                    mBatchScheduleID[job] = i;
            }

            return newDefaultScheduleID;
        }

        /// <summary>
        /// Returns the same ArrayList instance it received, after RemoveChildren has worked on it.
        /// </summary>
        public override ArrayList GetBusinessObjectsToDelete(Job job, ArrayList businessObjects)
        {
            BusinessObjectFactory.RemoveChildren(businessObjects);
            return businessObjects;
        }

        protected override void VerifyingCanBeDeleted(Job job, System.Collections.ArrayList businessObjects)
        {
            // Only the first allocated item in the list drives the prompt. If the user declines,
            // deletion is stopped with an exception flagged as needing no further message, and
            // base verification is skipped.
            CostItem allocatedCostItem = businessObjects.OfType<CostItem>().FirstOrDefault(x => x.IsAllocated);
            if (allocatedCostItem != null)
                if (!BusinessObjectManager.Instance.GetConfirmationFromUser(UIContent.CostItemPromptDeleteAllocationItem, allocatedCostItem))
                    throw new BusinessObjectDeleteException(true); //its ok, no need for messages.

            base.VerifyingCanBeDeleted(job, businessObjects);
        }

        /// <summary>
        /// Creates a BatchHelper over five related factories. It is handed back as the args object
        /// and disposed in PostDeleteBusinessObjects, so its lifetime covers the deletion.
        /// </summary>
        protected override object PreDeleteBusinessObjects(Job job, System.Collections.ArrayList businessObjects)
        {
            BusinessObjectFactory[] factories =
					{
						TalvoNix.PayItemServices.PayItemFactory.GetFactory(),
						TalvoNix.ResourceServices.ResourceFactory.GetFactory(),
						EmploymentFactory.GetFactory(),
                        CostItemBudgetItemFactory.GetFactory(),
                        BudgetChangeDetailFactory.GetFactory()
					};

            return new BatchHelper(job, factories);
        }

        /// <summary>
        /// args must be the BatchHelper returned by PreDeleteBusinessObjects. Any other object
        /// fails the cast.
        /// </summary>
        protected override void PostDeleteBusinessObjects(Job job, object args)
        {
            ((BatchHelper)args).Dispose();
        }

        /// <summary>
        /// Removes references of a given Resource and/or Assembly from Employments
        /// </summary>
        /// <param name="originalResource">Resource that will be REMOVED</param>
        /// <param name="removeUnique">delete unique positions</param>
        /// <param name="removeAssemblyMembers">delete resources containing assembly linking</param>
        /// <param name="inspectionOnly">just return CostItems that would be affected</param>
        /// <param name="affectedItems">ArrayList of CostItem's to be affected (null means all)</param>
        public ArrayList RemoveResourceEmployment(Resource originalResource, bool removeUnique, bool removeAssemblyMembers, bool inspectionOnly, ArrayList affectedItems, CostItemAssembly ciAssembly)
        {
            // Removal is a swap with no new resource and useDefault set to false.
            return (ArrayList)SwapResourceEmployment(originalResource, null, removeUnique, false, removeAssemblyMembers, inspectionOnly, affectedItems, ciAssembly);
        }

        /// <summary>
        /// Swaps references of a given Resource with another on CostItems
        /// </summary>
        /// <param name="originalResource">Resource that will be REMOVED</param>
        /// <param name="replaceUnique">replace unique positions</param>
        /// <param name="replaceAssemblyMembers">delete resources containing assembly linking</param>
        /// <param name="inspectionOnly">just return CostItems that would be affected</param>
        /// <param name="affectedItems">ArrayList of CostItem's to be affected (null means all)</param>
        public ArrayList SwapResourceEmployment(Resource originalResource, Resource newResource, bool replaceUnique, bool useDefault, bool replaceAssemblyMembers, bool inspectionOnly, ArrayList affectedItems, CostItemAssembly ciAssembly)
        {
            // Sorted by the cost items' default comparison, and holding each affected cost item
            // once. It is returned in both inspection and real runs.
            var affectedCostItems = new ArrayList();
            // The job comes from the resource being replaced, so originalResource must not be
            // null.
            Job job = originalResource.JobAttachedTo;
            if (!inspectionOnly) {
                BeginBatchOperation(job);
                EmploymentFactory.GetFactory().BeginBatchOperation(job);
            }

            // GetEmployments returns a new list, so deleting employments inside this loop does not
            // change the collection being enumerated.
            foreach (Employment employment in GetEmployments(job, affectedItems))
            {
                CostItem ci = employment.CostItem;
                // An employment qualifies only if all of these hold. Its cost item must be neither
                // an allocation distribution nor an assembly employment item. It must be in the
                // given assembly, or be a CBS item when no assembly is given. It must use
                // originalResource and not be maintenance labour. Delta employments need
                // replaceUnique. Assembly members need replaceAssemblyMembers. A real swap also
                // needs the item to accept the new resource.
                if (ci != null && !ci.IsAllocationDistribution && !ci.IsCostItemAssemblyEmployment
                    //ignore the distribution record of an assembly, because the actual CostItem's employment may be removed by users who wants to keep employment for summary assembly.
                    //and the distribution record will be automatically removed when we need so.
                    && ((ciAssembly == null || ci.CostItemAssemblyUID == ciAssembly.UID) //remove employments only for the included CostItemAssemblies if any.
                            //if no CostItemAssembly is specified, delete only from the "Estimate" CostItems
                            && (ciAssembly != null || ci.IsCBSItem))
                    && (employment.Resource == originalResource && !(employment is MaintenanceLaborResourceEmployment))// we do not want to swap out the maintenance employment with a swap tool
                    && (replaceUnique || !employment.IsDelta)
                    && (replaceAssemblyMembers || (!(employment.Parent is AssemblyEmployment)))
                    && (inspectionOnly || newResource == null || ci.VerifyEmployability(true, newResource)))
                {
                    int indexInserted = affectedCostItems.BinarySearch(ci);
                    if (indexInserted < 0) {
                        //in case the removed employment was not the last employment, for example, when an "Equipment Operator" employment was replaced by a "Crane Operator" employment which is FailOnError=true,
                        //validation of FailOnError=true property was failed because adding the FailOnError=true employment first, at this time, there are both "Equipment Operator" and "Crane Operator" positions;
                        affectedCostItems.Insert(~indexInserted, ci);
                        if (!inspectionOnly) {
                            // The flag is set when an item is first found and cleared after every
                            // employment has been changed. Per-change count handling is therefore
                            // held back until the swap finishes.
                            ci.IgnoreManEquipCountChanged = true;
                        }
                    }

                    if (!inspectionOnly)
                    {
                        // A null newResource deletes the employment through its own factory.
                        // Otherwise the resource UID is replaced, and the delta state is kept.
                        if (newResource == null)
                            employment.Factory.DeleteBusinessObjects(employment.JobAttachedTo, new ArrayList { employment });
                        else
                            employment.SetResourceUID(newResource.UID, employment.IsDelta, useDefault);

                        employment.UpdateSecurityFields();

                    }
                }
            }

            if (!inspectionOnly) {
                // Flags are cleared from a reversed copy, so items are handled from last to first
                // in sorted order.
                if (affectedCostItems.Count > 0) {
                    ArrayList ciList = new ArrayList(affectedCostItems);
                    ciList.Reverse();
                    foreach (object obj in ciList) {
                        ((CostItem)obj).IgnoreManEquipCountChanged = false;
                    }
                }
                // Total quantity is refreshed only for originalResource. The employment batch is
                // ended before this factory's batch.
                EmploymentFactory.GetFactory().UpdateTotalEmploymentQuantity(job, originalResource);
                EmploymentFactory.GetFactory().EndBatchOperation(job);
                EndBatchOperation(job);
            }

            return affectedCostItems;
        }

        /// <summary>
        /// Removes references of a given ResourceAssembly from AssemblyEmployments
        /// </summary>
        /// <param name="originalAssembly">ResourceAssembly that will be REMOVED</param>
        /// <param name="removeUnique">delete unique aassemblies</param>
        /// <param name="inspectionOnly">just return CostItems that would be affected</param>
        /// <param name="affectedItems">ArrayList of CostItem's to be affected (null means all)</param>
        public ArrayList RemoveAssemblyEmployment(TalvoNix.ResourceServices.ResourceAssembly originalAssembly, bool removeUnique, bool inspectionOnly, ArrayList affectedItems, CostItemAssembly ciAssembly)
        {
            // Removal passes null as the new assembly, and adjustMemberQuantities as false.
            return (ArrayList)SwapAssemblyEmployment(originalAssembly, null, removeUnique, inspectionOnly, false, affectedItems, ciAssembly);
        }

        /// <summary>
        /// Swaps references of a given ResourceAssembly with another on AssemblyEmployments
        /// </summary>
        /// <param name="originalAssembly">ResourceAssembly that will be REMOVED</param>
        /// <param name="newAssembly">ResourceAssembly that will be USED INSTEAD</param>
        /// <param name="replaceUnique">replace unique aassemblies</param>
        /// <param name="inspectionOnly">just return CostItems that would be affected</param>
        /// <param name="adjustMemberQuantities">When true the assign quantities for each employment will be scaled by the ratio of the new assign quantity to the old</param>
        /// <param name="affectedItems">ArrayList of CostItem's to be affected (null means all)</param>
        public ArrayList SwapAssemblyEmployment(TalvoNix.ResourceServices.ResourceAssembly originalAssembly, TalvoNix.ResourceServices.ResourceAssembly newAssembly, bool replaceUnique, bool inspectionOnly, bool adjustMemberQuantities, ArrayList affectedItems, CostItemAssembly ciAssembly)
        {
            var affectedCostItems = new ArrayList();
            // As with resources, the job comes from originalAssembly, so it must not be null.
            Job job = originalAssembly.JobAttachedTo;
            if (!inspectionOnly)
            {
                BeginBatchOperation(job);
                EmploymentFactory.GetFactory().BeginBatchOperation(job);
            }

            foreach (Employment employment in GetEmployments(job, affectedItems))
            {
                CostItem ci = employment.CostItem;
                // These are the same filters as the resource swap, but only assembly employments
                // of originalAssembly qualify. Maintenance labour assembly employments are
                // excluded, and there is no assembly-member filter.
                if (ci != null && !ci.IsAllocationDistribution && !ci.IsCostItemAssemblyEmployment
                    //ignore the distribution record of an assembly, because the actual CostItem's employment may be removed by users who wants to keep employment for summary assembly.
                    //and the distribution record will be automatically removed when we need so.
                    && ((ciAssembly == null || ci.CostItemAssemblyUID == ciAssembly.UID) //remove employments only for the included CostItemAssemblies if any.
                            //if no CostItemAssembly is specified, delete only from the "Estimate" CostItems
                            && (ciAssembly != null || ci.IsCBSItem))
                    && (employment is AssemblyEmployment && employment.ResourceAssembly == originalAssembly && !(employment is MaintenanceLaborAssemblyEmployment)) // we do not want to swap out the maintenance employment with a swap tool
                    && (replaceUnique || !employment.IsDelta)
                    && (inspectionOnly || newAssembly == null || ci.VerifyEmployability(true, newAssembly)))
                {
                    int indexInserted = affectedCostItems.BinarySearch(ci);
                    if (indexInserted < 0) {
                        //in case the removed employment was not the last employment, for example, when an "Equipment Operator" employment was replaced by a "Crane Operator" employment which is FailOnError=true,
                        //validation of FailOnError=true property was failed because adding the FailOnError=true employment first, at this time, there are both "Equipment Operator" and "Crane Operator" positions;
                        affectedCostItems.Insert(~indexInserted, ci);
                        if (!inspectionOnly) {
                            ci.IgnoreManEquipCountChanged = true;
                        }
                    }

                    if (!inspectionOnly)
                    {
                        // adjustMemberQuantities is passed for both quantity options. The final
                        // argument is always true.
                        if (newAssembly != null)
                            ((AssemblyEmployment)employment).SetResourceAssemblyUID(newAssembly.UID, adjustMemberQuantities, adjustMemberQuantities, true);
                        else
                            employment.Factory.DeleteBusinessObjects(employment.JobAttachedTo, new ArrayList { employment });

                        employment.UpdateSecurityFields();

                    }
                }
            }

            if (!inspectionOnly) {
                if (affectedCostItems.Count > 0) {
                    ArrayList ciList = new ArrayList(affectedCostItems);
                    ciList.Reverse();
                    foreach (object obj in ciList) {
                        ((CostItem)obj).IgnoreManEquipCountChanged = false;
                    }
                }
                // Totals are refreshed for each member resource of originalAssembly, looked up by
                // UID, before both batches end.
                foreach (ResourceAssemblyMember ram in originalAssembly.Members)
                {
                    Resource resource = ResourceFactory.GetFactory().GetResource(job, ram.ResourceUID);
                    EmploymentFactory.GetFactory().UpdateTotalEmploymentQuantity(job, resource);
                }
                EmploymentFactory.GetFactory().EndBatchOperation(job);
                EndBatchOperation(job);
            }

            return affectedCostItems;
        }

        /// <summary>
        /// Returns all Employments for a CostItem ArrayList (faster)
        /// </summary>
        private ArrayList GetEmployments(Job job, ArrayList costItems)
        {
            // When costItems is null, the result holds every employment in the job. Otherwise, it
            // holds the employments of the listed cost items, in list order.
            ArrayList results = new ArrayList();

            if (costItems == null)
                //if costItems is null, get all from Job
                results.AddRange(EmploymentFactory.GetFactory().GetBusinessObjects(job));
            else
                //otherwise get only relevant Employments
                foreach (CostItem ci in costItems)
                    results.AddRange(ci.Employments);

            return results;
        }

        /// <summary>
        /// Checks if user will be deleting hours from a scheduled item
        /// </summary>
        /// <returns>true if OK</returns>
        internal bool PromptSuspendScheduledCostItem(Job job)
        {
            //if we are supressing e.g. during the import
            if (CostItemFactory.SuppressSuspendScheduledCostItemWarning)
                return true;

            //only prompt for first suspension (not if already suspended)
            if (job.GetIsScheduleSuspendedItems())
                return true;

            // A stored response of any non-empty value for this code skips the prompt and allows
            // the suspension.
            if (UserPreferences.GetUserResponse(SuspendScheduledCostItemResponseCode).Length != 0)
                return true;

            CostItem rootCostItem = GetRootCostItem(job);
            // The root cost item is passed as the subject of the confirmation. The result is the
            // user's answer.
            return BusinessObjectManager.Instance.GetConfirmationFromUser(
                SuspendScheduledCostItemResponseCode, UIContent.CostItemFactoryBubbleHelpSuspendScheduled, rootCostItem, false, true, false);
        }

        private bool AreDBECostsDirty(Job job)
        {
            // Only the presence of the job key counts. Any stored value is ignored.
            return mDBECostsDirtyByJob.ContainsKey(job);
        }

        protected override bool IsTrackingObjectsClonedInBatch { get { return true; } }

        /// <summary>
        /// The job must already have a list in mItemsBeingCloned. Otherwise the cast yields null
        /// and Add throws.
        /// </summary>
        protected internal void SetCostItemCloned(CostItem costItem)
        {
            ((ArrayList)mItemsBeingCloned[costItem.JobAttachedTo]).Add(costItem);
        }

        protected internal bool IsCostAlreadyCloned(CostItem costItem)
        {
            ArrayList costItems = (ArrayList)mItemsBeingCloned[costItem.JobAttachedTo];
            // A job with no list counts as not cloned. Contains is a linear search.
            return costItems != null && costItems.Contains(costItem);
        }

        /// <summary>
        /// Records a flag for a cost item so the work is deferred to EndBatchOperationEx. Each cost
        /// item has one entry per job, and repeated calls merge their flags into it.
        /// </summary>
        public void CacheStateChange(CostItem costItem, StateChange stateChangeType)
        {
            // Nothing is recorded during import, because the import path in EndBatchOperationEx
            // processes every cost item anyway.
            if (JobFactory.GetFactory().IsImporting)
                return;

            ArrayList changedCostItems = (ArrayList)mCachedCostItemStateChanges[costItem.JobAttachedTo];
            if (changedCostItems == null)
            {
                changedCostItems = new ArrayList();
                mCachedCostItemStateChanges[costItem.JobAttachedTo] = changedCostItems;
            }

            CachedCostItemStateChange cachedCostItemStateChange = null;
            // The list is searched with the cost item itself. It relies on the default comparison
            // between cached entries and cost items, and keeps the list sorted by inserting at
            // ~index.
            int index = changedCostItems.BinarySearch(costItem);
            if (index < 0)
            {
                cachedCostItemStateChange = new CachedCostItemStateChange(costItem, stateChangeType);
                changedCostItems.Insert(~index, cachedCostItemStateChange);
            }
            else
            {
                cachedCostItemStateChange = (CachedCostItemStateChange)changedCostItems[index];
                if (!cachedCostItemStateChange.IsStateChanged(stateChangeType))
                    cachedCostItemStateChange.SetStateChanged(stateChangeType);
            }
        }

        /// <summary>
        /// A job with no entry is treated as not dirty.
        /// </summary>
        private bool IsFilterColumnNamesDirty(Job job)
        {
            if (!mIsFilterColumnNamesDirtyByJob.Contains(job))
            {
                return false;
            }

            return (bool)mIsFilterColumnNamesDirtyByJob[job];
        }

        /// <summary>
        /// The flag is set only on the business object thread. From any other thread, the call is
        /// forwarded to that thread by method name, with the same job.
        /// </summary>
        internal void SetFilterColumnNamesDirty(Job job)
        {
            if (IsBusinessObjectThread)
            {
                mIsFilterColumnNamesDirtyByJob[job] = true;
            }
            else
            {
                RequestWork(new Job[] { job }, this, "SetFilterColumnNamesDirty", true, false, "", new object[] { job });
            }
        }

        /// <summary>
        /// Returns true when the job's filter map lists columnName for the given factory. The map
        /// is built on first use if the job is ready. If the job is not ready, the result is false.
        /// BinarySearch assumes each column list is sorted.
        /// </summary>
        private bool IsColumnNameUsedInDependenceFilter(Job job, BusinessObjectFactory factory, string columnName)
        {
            Dictionary<BusinessObjectFactory, List<string>> filters = mDependenceFilterColumnNames.ContainsKey(job) ? mDependenceFilterColumnNames[job] : null;
            if (filters == null && job.IsJobReady)
            {
                UpdateDependenceFilterColumnNames(job);
                filters = mDependenceFilterColumnNames.ContainsKey(job) ? mDependenceFilterColumnNames[job] : null;
            }

            List<string> columns;
            return filters != null && filters.TryGetValue(factory, out columns) && columns != null && columns.BinarySearch(columnName) >= 0;
        }

        /// <summary>
        /// Runs the lookup on the business object thread, through RequestWork when called from
        /// elsewhere. Either way, the ArrayList result is narrowed to dependent cost items.
        /// </summary>
        internal IEnumerable<DependentCostItemBase> GetDependentCostItemsByFilterColumnName(Job job, BusinessObjectFactory factory, string columnName)
        {
            return IsBusinessObjectThread ? 
                GetDependentCostItemsByFilterColumnNameWork(job, factory, columnName).OfType<DependentCostItemBase>() :
                ((ArrayList)RequestWork(new Job[] { job }, this, "GetDependentCostItemsByFilterColumnNameWork", true, false, "", new object[] { job, factory, columnName })).OfType<DependentCostItemBase>();
        }

        private ArrayList GetDependentCostItemsByFilterColumnNameWork(Job job, BusinessObjectFactory factory, string columnName)
        {
            var dependentCostItems = new ArrayList();
            // The filter map is rebuilt first if SetFilterColumnNamesDirty marked it.
            if (IsFilterColumnNamesDirty(job))
            {
                UpdateDependenceFilterColumnNames(job);
            }

            // The factory-level map is checked first, so the per-item scan runs only when some
            // filter uses the column.
            if (IsColumnNameUsedInDependenceFilter(job, factory, columnName))
            {
                foreach (var dependentCostItem in GetDependentCostItems(job))
                {
                    if (dependentCostItem.IsColumnNameUsedInDependenceFilter(columnName))
                    {
                        dependentCostItems.Add(dependentCostItem);
                    }
                }
            }
            return dependentCostItems;
        }

        /// <summary>
        /// Rebuilds the job's factory-to-column-name map from every dependent cost item, then marks
        /// it clean.
        /// </summary>
        internal void UpdateDependenceFilterColumnNames(Job job)
        {
            // One flag, shared by all jobs, makes any call that arrives during a rebuild return
            // without doing anything.
            if (!mIsUpdatingDependenceFilterColumnNames)
            {
                mIsUpdatingDependenceFilterColumnNames = true;
                if (!mDependenceFilterColumnNames.TryGetValue(job, out Dictionary<BusinessObjectFactory, List<string>> filters) ||
                    filters == null)
                {
                    // The existing dictionary is cleared and reused, rather than replaced, when
                    // the job already has one.
                    mDependenceFilterColumnNames[job] = filters = new Dictionary<BusinessObjectFactory, List<string>>();
                }
                else
                {
                    filters.Clear();
                }

                foreach (var dependentCostItemBase in GetDependentCostItems(job).OfType<DependentCostItemBase>())
                {
                    // Each item adds its own column names into the shared map, which is passed by
                    // ref.
                    dependentCostItemBase.GetDependenceFilterColumnNames(ref filters);
                }

                mIsFilterColumnNamesDirtyByJob[job] = false;
                mIsUpdatingDependenceFilterColumnNames = false;
            }
        }

        /// <summary>
        /// Adjusts a proposed WbsCode before a cost item is created. It may redirect the code into
        /// a cost item assembly, clear the proposed value, or abort and return items created
        /// through the parent's branch decision. In all other cases it returns null.
        /// </summary>
        protected override List<BusinessObject> PreCreateBusinessObjects(Job job, ArrayList defaultParents, string columnName, ref object proposedValue, out bool aborted)
        {
            aborted = false;

            // Only the WbsCode column with a string value is handled. Every other case returns
            // null without changes.
            if (columnName == CommonStrings.Constants.WbsCode)
            {
                string wbsCode = proposedValue as string;

                if (wbsCode != null)
                {
                    string parentWbsCode = null;

                    if (defaultParents != null && defaultParents.Count > 0)
                    {
                        CostItemAssembly costItemAssembly = defaultParents[0] as CostItemAssembly;
                        if (costItemAssembly != null)
                        {
                            CostItem rootCostItem = costItemAssembly.GetRootCostItem();

                            if (!wbsCode.StartsWith("1."))
                                wbsCode = null;
                            else
                            {
                                string tail = wbsCode.Substring(1);
                                wbsCode = costItemAssembly.GetRootCostItem().WbsCode + tail;

                                int lastIndex = wbsCode.ToString().LastIndexOf('.');
                                string newParentWbsCode = wbsCode.Substring(0, lastIndex);
                                // The rewritten code is rejected when its parent code, such as
                                // "4.2.3", does not exist, or when the code is already used.
                                if (GetCostItem(job, newParentWbsCode) == null || GetCostItem(job, wbsCode) != null)
                                    wbsCode = null;
                            }

                            // The fallback appends the next child number to the root. A root "4.2"
                            // with 3 children gives "4.2.4".
                            if (wbsCode == null)
                                wbsCode = String.Format("{0}.{1}", rootCostItem.WbsCode, rootCostItem.Children.Count + 1);

                            proposedValue = wbsCode;
                        }
                    }

                    // From here the code is never null on the assembly path. Outside it, the
                    // caller's code is used unchanged.
                    parentWbsCode = GetParentWbsCode(job, wbsCode);
                    if (wbsCode != parentWbsCode)
                    {
                        CostItem parentCostItem = GetCostItem(job, parentWbsCode);
                        if (parentCostItem != null)
                        {
                            // A parent that cannot take subordinates clears the proposed value,
                            // and aborted stays false.
                            if (!parentCostItem.CanInsertSubordinate)
                            {
                                proposedValue = null;
                            }
                            else if (!parentCostItem.IsReadyToBranch)
                            {
                                // Creation is aborted whenever the parent is not ready to branch,
                                // whatever the user decides next.
                                aborted = true;

                                if (parentCostItem.GetBranchDecision(true))
                                {
                                    // CreateSubordinate runs on the business object thread through
                                    // RequestWork, with the parent as its argument.
                                    CostItem newCostItem = (CostItem)RequestWork(new Job[] { job }, this, "CreateSubordinate", true, parentCostItem);
                                    if (newCostItem != null)
                                    {
                                        // When the new item's parent is not parentCostItem, that
                                        // parent is returned ahead of the new item.
                                        if (newCostItem.Parent != parentCostItem)
                                        {
                                            return new List<BusinessObject> { newCostItem.Parent, newCostItem };
                                        }
                                        else
                                        {
                                            return new List<BusinessObject> { newCostItem };
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // null is returned when this method creates nothing itself.
            return null;
        }
    }
}
