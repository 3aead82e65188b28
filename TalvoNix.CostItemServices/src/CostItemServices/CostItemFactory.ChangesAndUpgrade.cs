/*
 * Keeps a job's cost items consistent after edits, loading, upgrading and cloning.
 * HandleCostItemsChanged sorts created, deleted and updated cost items into flags. It then acts on
 * them in a fixed order: it refreshes the markup currency, rebuilds or selectively recalculates
 * dependent cost items, and finally requests one finance recalculation. HandleJobReady recomputes
 * every item's totals inside a batch and then loads dependent subject items. On an upgrading job
 * it also compares each dependency against the snapshots in mUpgradeOldDependencies and
 * mUpgradeOldIsDependentSubjectItemLeaf, then clears both. UpgradeData and the filter and
 * production helpers rewrite raw DataRows from older files, while BeginCloneTo and FinishCloneTo
 * bracket a copy by suppressing and then reproducing dependent assignments.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using TalvoNix.CostItemServices;
using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices
{
    public partial class CostItemFactory : BusinessObjectFactory, IBareBonesFactory, IDirtyManager, IQuoteableFactory
    {
        /// <summary>
        /// Decides which follow-up work a batch of cost item changes needs, using four flags so
        /// that each costly step runs at most once per event, however many items changed. The order
        /// matters: the markup currency is refreshed before dependents are reloaded, and the
        /// finance recalculation comes last because both dependent branches can switch it on.
        /// </summary>
        private void HandleCostItemsChanged(BusinessObjectsChangedEventArgs args)
        {
            // Roll-ups are updated before any flag is computed, so every later step sees current
            // rolled-up values.
            RollUpUtil.AfterCostItemsChanged(args);
            bool requiresDependentSubjectItemReconstruction = false;
            // Holds cost items whose schedule changed, kept sorted and without duplicates. It
            // drives a targeted recalculation when no full rebuild is needed.
            ArrayList dependentSubjectItemChangedCostItems = new ArrayList();
            bool requiresFinanceCostRecalc = false;
            bool requiresMarkupCostItemRecalc = false;

            if (args.DeletedArgsList.Count > 0)
            {
                // Deleting any connected cost item forces a full rebuild and a finance
                // recalculation. Deleting only disconnected items leaves both flags false.
                requiresDependentSubjectItemReconstruction = args.DeletedArgsList.OfType<BusinessObjectDeletedEventArgs>().Select(arg => arg.DeletedObject).OfType<CostItem>().Any(x => !x.IsDisconnected);
                requiresFinanceCostRecalc = requiresDependentSubjectItemReconstruction;

                // Markup checks are skipped for library jobs. One deleted direct or indirect
                // markup item is enough to require the markup refresh, so the loop stops at the
                // first one.
                if (!args.Job.IsLibraryJob)
                {
                    foreach (BusinessObjectDeletedEventArgs arg in args.DeletedArgsList)
                    {
                        if (((CostItem)arg.DeletedObject).PredefinedID == (int)CostItem.PredefinedItemIds.DirectCostMarkup || ((CostItem)arg.DeletedObject).PredefinedID == (int)CostItem.PredefinedItemIds.IndirectCostMarkup)
                        {
                            requiresMarkupCostItemRecalc = true;
                            break;
                        }
                    }
                }
            }
           
            // The created list is scanned only for non-library jobs, and only while at least one
            // of the two flags is still false; when both are already true, nothing new could be
            // learned.
            if (!args.Job.IsLibraryJob && (!requiresMarkupCostItemRecalc || !requiresDependentSubjectItemReconstruction))
            {
                if (args.CreatedArgsList.Count > 0)
                {
                    foreach (BusinessObjectCreatedEventArgs arg in args.CreatedArgsList)
                    {
                        CostItem ci = (CostItem)arg.CreatedObject;

                        // For a created markup item, the markup check takes precedence, so the
                        // dependent check is not reached for that same item.
                        if (ci.PredefinedID == (int)CostItem.PredefinedItemIds.DirectCostMarkup || ci.PredefinedID == (int)CostItem.PredefinedItemIds.IndirectCostMarkup)
                        {
                            requiresMarkupCostItemRecalc = true;
                        }
                        else if (IsCustomDependentCostItem(ci))
                        {
                            requiresDependentSubjectItemReconstruction = true;
                        }

                        // Once both flags are set, the remaining created items cannot change the
                        // outcome.
                        if (requiresMarkupCostItemRecalc && requiresDependentSubjectItemReconstruction)
                            break;
                    }
                }
            }

            // Updates are examined only when no full rebuild is pending, because a rebuild reloads
            // every dependency and makes the per-column checks below unnecessary.
            if (!requiresDependentSubjectItemReconstruction && args.UpdatedArgsList.Count > 0)
            {
                foreach (BusinessObjectUpdatedEventArgs arg in args.UpdatedArgsList)
                {
                    // Disconnected items are ignored here, matching the deletion check above.
                    if (!((CostItem)arg.UpdatedObject).IsDisconnected)
                    {
                        if (!requiresDependentSubjectItemReconstruction)
                        {
                            string[] keys = arg.ColumnNames.Cast<string>().ToArray();

                            foreach (string key in keys)
                            {
                                if (arg.IsChanged(key))
                                {
                                    // A changed column that appears in a dependence filter forces
                                    // a full rebuild. The break leaves this item's remaining keys
                                    // unchecked, which is harmless: the rebuild branch ignores the
                                    // targeted list and sets the finance flag itself.
                                    if (!requiresDependentSubjectItemReconstruction && IsColumnNameUsedInDependenceFilter(args.Job, this, key))
                                    {
                                        requiresDependentSubjectItemReconstruction = true;
                                        break;
                                    }

                                    // A schedule column change does not force a rebuild; instead
                                    // the item is collected for the targeted recalculation of the
                                    // dependents that rely on it.
                                    if (key == "IsScheduled" || key == "Start" || key == "Finish")
                                    {
                                        // ArrayList.BinarySearch uses the items' IComparable
                                        // ordering and returns the bitwise complement of the
                                        // insertion point when the item is absent. For the list
                                        // [A, C] and item B it returns ~1, so Insert(~pos) puts B
                                        // at index 1, keeping the list sorted and each item listed
                                        // once.
                                        int pos = dependentSubjectItemChangedCostItems.BinarySearch(arg.UpdatedObject);

                                        if (pos < 0)
                                        {
                                            dependentSubjectItemChangedCostItems.Insert(~pos, arg.UpdatedObject);
                                        }
                                    }

                                    // Any of these scheduling, curve or revenue columns switches
                                    // on the finance recalculation. The flag is tested first so
                                    // that the string comparisons stop once it is set.
                                    if (!requiresFinanceCostRecalc)
                                    {
                                        if (key == "IsScheduled" || key == "EarlyStart" || key == "EarlyFinish" || key == "CostCurveUID" || key == "RevenueTimingUID" || key == "RevenuePercent" || key == "RevenueTotal" || key == "UsePeriodQuantities" || key == "PeriodQuantityText")
                                        {
                                            requiresFinanceCostRecalc = true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The Markup item's currency is reset from MarkupCostItem.GetMarkupCurrencyUid and its
            // costs are marked dirty. If the job has no Markup item, nothing happens.
            if (requiresMarkupCostItemRecalc)
            {
                CostItem ci = GetCostItemFromPredefinedId(args.Job, CostItem.PredefinedItemIds.Markup);

                if (ci != null)
                {
                    bool requiresFormatting;
                    Guid markupCurrencyUid = MarkupCostItem.GetMarkupCurrencyUid(args.Job, out requiresFormatting);

                    // The direct column write and the dirty marking happen inside one BatchHelper
                    // scope, like the other multi-item updates in this file.
                    using (BatchHelper batchHelper = new BatchHelper(args.Job, this))
                    {
                        ci.SetColumnValueDirect("CurrencyUID", markupCurrencyUid);
                        ci.SetCostsDirty();
                    }
                }
            }

            // A full rebuild reloads subject items for all dependencies and always implies a
            // finance recalculation; the targeted list is not used on this path.
            if (requiresDependentSubjectItemReconstruction)
            {
                requiresFinanceCostRecalc = true;
                LoadSubjectItems(args.Job, null, true);
            }
            else if (dependentSubjectItemChangedCostItems.Count > 0)
            {
                // On the targeted path, every dependent cost item is tested against every
                // schedule-changed item, so the work grows with the product of the two counts.
                // Each matching dependent is added once through the same sorted binary-search
                // insert.
                List<DependentCostItemBase> ldcis = GetDependentCostItems(args.Job);
                List<DependentCostItemBase> ldcisRequiringCalc = new List<DependentCostItemBase>();

                foreach (CostItem ci in dependentSubjectItemChangedCostItems)
                {
                    foreach (DependentCostItemBase ldci in ldcis)
                    {
                        if (ldci.IsDependentOn(ci))
                        {
                            int pos = ldcisRequiringCalc.BinarySearch(ldci);

                            if (pos < 0)
                            {
                                ldcisRequiringCalc.Insert(~pos, ldci);
                            }
                        }
                    }
                }

                // The finance flag is set here only if some dependent relies on a changed item,
                // although an IsScheduled change may already have set it through the column list
                // above.
                if (ldcisRequiringCalc.Count > 0)
                {
                    requiresFinanceCostRecalc = true;

                    using (BatchHelper batchHelper = new BatchHelper(args.Job, this))
                    {
                        foreach (DependentCostItemBase ldci in ldcisRequiringCalc)
                        {
                            // Each dependent only requests its recalculation here, and all the
                            // requests are made within one batch scope.
                            ldci.RequestRecalcCost();
                        }
                    }
                }
            }

            // A single finance recalculation serves every branch above.
            if (requiresFinanceCostRecalc)
            {
                RequestRecalcFinanceCost(args.Job);
            }
        }

        /// <summary>
        /// Marks the costs of every cost item in the job dirty within one batch, passing false to
        /// each item's SetCostsDirty.
        /// </summary>
        public void SetCostsDirty(Job job)
        {
            using (new BatchHelper(job, this))
            {
                foreach (CostItem ci in GetBusinessObjects(job))
                {
                    ci.SetCostsDirty(false);
                }
            }
        }

        /// <summary>
        /// Runs once a job is loaded. It computes each item's derived costs, then loads dependent
        /// subject items, then handles upgrade bookkeeping, and finally computes subject
        /// utilization for utilization dependents.
        /// </summary>
        public override void HandleJobReady(Job job)
        {
            ArrayList cis = GetBusinessObjects(job);
            // Items are processed in the reverse of their sorted order. ArrayList.Sort requires
            // the elements to be comparable and throws InvalidOperationException otherwise.
            cis.Sort();
            cis.Reverse();

            using (BatchHelper batchHelper = new BatchHelper(job, this))
            {
                foreach (CostItem ci in cis)
                {
                    // For each item, the five calculations run in this fixed order before the next
                    // item is visited, all within one batch.
                    ci.CalculateIsDelta();
                    ci.CalculateTotalCosts();
                    ci.CalculateBillingRateTotalCosts();
                    ci.CalculatePayCosts(false);
                    ci.UpdateTopLevelCategoryCosts();
                }
            }

            // Dependent subject items are loaded only after every item's totals have been
            // calculated above.
            InitializeDependentSubjectItems(job);

            // Upgrade handling runs only while the job is upgrading, and never for a bid master
            // job.
            if (BusinessObjectManager.Instance.IsJobUpgrading(job.Code) && !job.IsBidMaster)
            {
                if (BidBuildVersion.IsVersionOlder(job.OriginalVersionNumber, "19.1.0.0"))
                {
                    EmploymentFactory.GetFactory().UpdateAllUtilization(job);
                }
                else
                {
                    using (BatchHelper batchHelper = new BatchHelper(job, EmploymentFactory.GetFactory()))
                    {
                        GetRootCostItem(job).RecurseUpdateResourceUtilizationCount();
                    }
                }

                // When snapshots are present, each dependency's old total and old subject items
                // are compared with its state after InitializeDependentSubjectItems has run above.
                if (mUpgradeOldDependencies != null)
                {
                    foreach (var depPair in mUpgradeOldDependencies)
                    {
                        var ldci = depPair.Key;
                        var oldTotalCost = depPair.Value.Item1;
                        var oldSubjectItems = depPair.Value.Item2;
                        var newSubjectItems = ldci.SubjectItems.OfType<CostItem>().ToHashSet();
                        var newTotalCost = ldci.TotalCost;
                        // A subject item counts as removed or added only if its membership changed
                        // and its IsDependentSubjectItemLeaf value also differs from the snapshot.
                        // A membership change with an unchanged leaf flag is not reported.
                        var removedCis = oldSubjectItems.Where(ci => !newSubjectItems.Contains(ci) && mUpgradeOldIsDependentSubjectItemLeaf[ci] != ci.IsDependentSubjectItemLeaf).ToList();
                        var addedCis = newSubjectItems.Where(ci => !oldSubjectItems.Contains(ci) && mUpgradeOldIsDependentSubjectItemLeaf[ci] != ci.IsDependentSubjectItemLeaf).ToList();
                        var curr = ldci.GetDisplayedCurrency(nameof(CostItem.TotalCost));
                        // Totals are compared as text formatted with CostSummary precision in the
                        // displayed currency, so differences below the displayed precision are not
                        // reported. For example, with two displayed decimals, 100.001 and 100.004
                        // format alike and count as unchanged.
                        var oldFormattedTotalCost = DecimalPrecisionController.FormatValue(DecimalPrecision.CostSummary, FieldFormat.Number, curr, oldTotalCost);
                        var newFormattedTotalCost = DecimalPrecisionController.FormatValue(DecimalPrecision.CostSummary, FieldFormat.Number, curr, newTotalCost);

                        if (oldFormattedTotalCost != newFormattedTotalCost || removedCis.Count > 0 || addedCis.Count > 0)
                        {
                            // Each reported change goes to the PBSItemFactory list as one tuple:
                            // the dependency, its old and new totals, and the removed and added
                            // items.
                            PBSItemFactory.GetFactory().mUpgradedAllocationDependencyChanges.Add((ldci, oldTotalCost, newTotalCost, removedCis, addedCis));
                        }
                    }

                    // Both snapshots are cleared so that the comparison runs only once per
                    // upgrade.
                    mUpgradeOldDependencies = null;
                    mUpgradeOldIsDependentSubjectItemLeaf = null;
                }
            }

            // Subject utilization is computed last, after subject items and utilization counts are
            // up to date.
            foreach (var ci in cis.OfType<UtilizationDependentCostItemBase>())
            {
                ci.CalculateSubjectUtilization();
            }
        }

        /// <summary>
        /// Loads subject items for all dependent cost items in two passes with the same list and
        /// flag; only DependentCostItem.IgnoreSubjectCosts differs, being true in the first pass
        /// and false in the second.
        /// </summary>
        private void InitializeDependentSubjectItems(Job job)
        {
            // True when DependentAssignmentFactory reports a nonzero count for IsStatic with the
            // value false. The same value is passed to both loads.
            bool moreThanNStatic = DependentAssignmentFactory.GetFactory().GetBusinessObjectsCount(job, nameof(DependentAssignment.IsStatic), false) > 0;
            var ldcis = GetDependentCostItems(job);

            try
            {
                // IgnoreSubjectCosts is read through the type name, so it is static and applies to
                // every dependent cost item while it is set.
                DependentCostItem.IgnoreSubjectCosts = true;
                LoadSubjectItems(job, ldcis, moreThanNStatic);
                DependentCostItem.IgnoreSubjectCosts = false;
                LoadSubjectItems(job, ldcis, moreThanNStatic);
            }
            finally
            {
                // Resetting the flag in finally means it cannot stay true if the first load
                // throws; otherwise later cost calculations would keep ignoring subject costs.
                DependentCostItem.IgnoreSubjectCosts = false;

                // Circular dependencies are reported only when user interaction is allowed, with
                // one description per line. Because this sits in finally, the warning also appears
                // after a failed load.
                if (UIHelper.IsUserInteractionAllowed)
                {
                    List<string> circularDependencyDescriptions = GetCircularDependencyDescriptions(ldcis);

                    if (circularDependencyDescriptions.Count > 0)
                    {
                        string message = string.Format(UIContent.DependentCircularWarning, job.ReadableCode);
                        ErrorHandler.Instance.ShowError(UIContent.WarningMessage, message, string.Join(Environment.NewLine, circularDependencyDescriptions.ToArray()));
                    }
                }
            }
        }

        /// <summary>
        /// Gives a predefined cost item the shared match identifier for its PredefinedID and
        /// returns whether that branch ran. Items not flagged IsUniqueIdentifierPredefined return
        /// false unchanged.
        /// </summary>
        private bool SetPredefinedUniqueIdentifier(CostItem ci)
        {
            bool changesMade = false;

            if (!ci.IsUniqueIdentifierPredefined)
            {
                return false;
            }

            // Reassignment happens only while the identifier is still the item's own UID or unset,
            // so an identifier already set to something else is kept. The method returns true once
            // this branch is entered, whether or not one of the listed IDs matched.
            if (ci.UniqueIdentifier == ci.UID || ci.UniqueIdentifier == Guid.Empty)
            {
                if (ci.PredefinedID == (int)CostItem.PredefinedItemIds.BusinessTax)
                    ci.UniqueIdentifier = mBusinessTaxMatchUID; 
                else if (ci.PredefinedID == (int)CostItem.PredefinedItemIds.DirectCostAddOn)
                    ci.UniqueIdentifier = mDirectCostAddOnMatchUID;
                else if (ci.PredefinedID == (int)CostItem.PredefinedItemIds.DirectCostEscalation)
                    ci.UniqueIdentifier = mDirectCostEscalationMatchUID;
                else if (ci.PredefinedID == (int)CostItem.PredefinedItemIds.DirectCostMarkup)
                    ci.UniqueIdentifier = mDirectCostMarkupMatchUID;
                else if (ci.PredefinedID == (int)CostItem.PredefinedItemIds.Finance)
                    ci.UniqueIdentifier = mFinanceExpenseMatchUID;
                else if (ci.PredefinedID == (int)CostItem.PredefinedItemIds.GeneralExpense)
                    ci.UniqueIdentifier = mGeneralExpenseMatchUID;
                else if (ci.PredefinedID == (int)CostItem.PredefinedItemIds.IndirectCostAddOn)
                    ci.UniqueIdentifier = mIndirectCostAddOnMatchUID;
                else if (ci.PredefinedID == (int)CostItem.PredefinedItemIds.IndirectCostMarkup)
                    ci.UniqueIdentifier = mIndirectCostMarkupMatchUID;
                else if (ci.PredefinedID == (int)CostItem.PredefinedItemIds.Job)
                    ci.UniqueIdentifier = mJobMatchUID;
                else if (ci.PredefinedID == (int)CostItem.PredefinedItemIds.JobManagement)
                    ci.UniqueIdentifier = mJobManagementMatchUID;
                else if (ci.PredefinedID == (int)CostItem.PredefinedItemIds.IndirectCostEscalation)
                    ci.UniqueIdentifier = mJobOverheadEscalationMatchUID;
                else if (ci.PredefinedID == (int)CostItem.PredefinedItemIds.Markup)
                    ci.UniqueIdentifier = mMarkupMatchUID;

                changesMade = true;
            }

            return changesMade;
        }

        /// <summary>
        /// Forwards a cost change to every dependent cost item, then to the Finance item only when
        /// its cost source is detail. Without a Finance item, only the dependents are notified.
        /// </summary>
        internal void HandleCostChanged(Job job, CostItem costItem)
        {
            List<DependentCostItemBase> ldcis = GetDependentCostItems(job);

            if (ldcis.Count > 0)
            {
                foreach (DependentCostItemBase ldci in ldcis)
                {
                    ldci.HandleCostChanged(costItem);
                }
            }

            FinanceCostItem finanCi = (FinanceCostItem)GetCostItemFromPredefinedId(job, CostItem.PredefinedItemIds.Finance);

            if (finanCi != null && finanCi.CostSource.IsDetail)
            {
                finanCi.HandleCostChanged(costItem);
            }
        }

        /// <summary>
        /// Migrates the cost item table for files saved by older versions. Each block is gated by
        /// BidBuildVersion.IsVersionOlder against one threshold, and the blocks appear in ascending
        /// threshold order, so an old file passes through every applicable step. Deleted rows are
        /// skipped, because reading a deleted row's current values throws
        /// DeletedRowInaccessibleException.
        /// </summary>
        protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
        {
            DataSet dataSet = table.DataSet;
            // Library jobs keep their IsAutoInclude values; only non-library jobs have the flag
            // cleared.
            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "12.0.0.3") && !job.IsLibraryJob)
            {
                foreach (DataRow row in table.Rows)
                {
                    if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached) row["IsAutoInclude"] = false;
                }
            }

            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "12.0.0.23"))
            {
                foreach (DataRow row in table.Rows.OfType<DataRow>())
                {
                    if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached) row["IsAllowAsBuiltChoiceByUser"] = false;
                }
            }

            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "14.0.0.6"))
            {
                // Requires the quantity driver table to contain a row described as Fixed; if there
                // is none, the [0] index throws IndexOutOfRangeException. Every allocated row
                // receives that driver.
                Guid quantityDriverUid = (Guid)dataSet.Tables[QuantityDriverFactory.GetFactory().TableName].Select("Description=" + DataAccessManager.PrepForSql("Fixed"))[0]["UID"];
                bool locked = job.PayItemLocked;
                IEnumerable<DataRow> rows = table.Rows.OfType<DataRow>().Where(row => row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached && DataAccessManager.GetSafeDbBool(row["IsAllocated"]));

                foreach (DataRow row in rows)
                {
                    row["QuantityDriverUID"] = quantityDriverUid;

                    // The cost segment is moved to the job overhead segment only when pay items
                    // are not locked.
                    if (!locked)
                    {
                        row["CostSegmentUID"] = CostSegmentFactory.JobOverheadUid;
                    }
                }
            }

            // Applies only to jobs with locked pay items. Rows with no
            // IsAllocationPayItemInherited value get true, and existing values are kept.
            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "18.0.0.0") && job.PayItemLocked)
            {
                foreach (DataRow row in table.Rows)
                {
                    if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
                    {
                        if (row.IsNull("IsAllocationPayItemInherited"))
                        {
                            row["IsAllocationPayItemInherited"] = true;
                        }
                    }
                }
            }

            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "18.3.0.0"))
            {
                // The job's benchmark sources decide which of the two new override columns receive
                // a copy of BenchmarkJobFilterOverride. A job using neither source copies nothing,
                // and tables without the old column are left unchanged.
                bool wasUsingDWToSetEstimatedGeneralConditions = (job.BenchmarkDataSourceAsEstimated == "Data Warehouse" || job.BenchmarkDataSourceAsEstimated == "HD Data Warehouse");
                bool wasUsingDWToSetAsBuiltGeneralConditions = (job.BenchmarkDataSourceAsBuilt == "Data Warehouse" || job.BenchmarkDataSourceAsBuilt == "HD Data Warehouse");

                if (table.Columns.Contains("BenchmarkJobFilterOverride"))
                {
                    foreach (DataRow row in table.Rows)
                    {
                        if (row.RowState == DataRowState.Deleted || row.RowState == DataRowState.Detached)
                            continue;

                        if (wasUsingDWToSetEstimatedGeneralConditions)
                            row["BenchmarkJobFilterOverrideAsEstimated"] = row["BenchmarkJobFilterOverride"];

                        if (wasUsingDWToSetAsBuiltGeneralConditions)
                            row["BenchmarkJobFilterOverrideAsBuilt"] = row["BenchmarkJobFilterOverride"];
                    }
                }
            }

            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "21.1.0.3"))
            {
                // DataTable.Select returns current rows only, so deleted rows are not enumerated.
                // Rows marked as PBS items that have no predefined ID are unmarked.
                foreach (DataRow row in table.Select("IsPBSItem=1"))
                {
                    if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached && DataAccessManager.GetSafeDbInt(row["PredefinedID"]) == (int)CostItem.PredefinedItemIds.None)
                    {
                        row["IsPBSItem"] = 0;
                    }
                }
            }

            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "21.1.0.6"))
            {
                // Only non-empty period quantity strings are rewritten by
                // PeriodQuantityUtil.FixDecimalSeparator; null and empty values are left as they
                // are.
                foreach (DataRow row in table.Select("PeriodQuantityText IS NOT NULL"))
                {
                    if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
                    {
                        if (row["PeriodQuantityText"] is string value && value.Length > 0)
                        {
                            row["PeriodQuantityText"] = PeriodQuantityUtil.FixDecimalSeparator(value);
                        }
                    }
                }
            }

            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "21.5.0.1"))
            {
                // If the RevenueTimings table has a Percent Complete row, its UID fills every row
                // without a revenue timing. If no such row exists, this step does nothing.
                if (table.DataSet.Tables["RevenueTimings"].Select("Description = 'Percent Complete'").FirstOrDefault() is DataRow row1)
                {
                    object uid = row1["UID"];

                    foreach (DataRow row in table.Select("RevenueTimingUID IS NULL"))
                    {
                        if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
                        {
                            row["RevenueTimingUID"] = uid;
                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// Replaces a row's Filter image with the new default when its stored filter equals the old
        /// default, compared by ToString. Customised filters, empty images, a missing column, or a
        /// null old or new default leave the row untouched.
        /// </summary>
        private void RebuildDefaultDependency(DataRow row, FilterComposite oldDefaultFilter, FilterComposite newDefaultFilter)
        {
            if (!row.Table.Columns.Contains("Filter"))
            {
                return;
            }

            byte[] featuresCodesFilterImage = DataAccessManager.GetSafeDbImage(row["Filter"]);

            if (featuresCodesFilterImage != null && featuresCodesFilterImage.Length != 0)
            {
                FilterComposite filterComposite = FilterComposite.ConstructFromImage(featuresCodesFilterImage);

                if (filterComposite != null && oldDefaultFilter != null && newDefaultFilter != null && filterComposite.ToString() == oldDefaultFilter.ToString())
                {
                    row["Filter"] = newDefaultFilter.GetImage();
                }
            }
        }

        private FilterComposite UpgradeFilter(FilterComposite oldFilterComposite, int predefinedID, out bool upgraded)
        {
            // Only a composite that has an entry under the empty key and no column filter is
            // converted. The upgraded flag tells the caller whether conversion happened; any other
            // composite is returned unchanged.
            if (oldFilterComposite != null && oldFilterComposite[string.Empty] != null && !oldFilterComposite.HasColumnFilter)
            {
                upgraded = true;
                return UpgradeFilter(oldFilterComposite[string.Empty].Filter, predefinedID);
            }

            upgraded = false;
            return oldFilterComposite;
        }

        /// <summary>
        /// Turns a plain Filter into a FilterComposite, and a null filter yields null. A filter
        /// equal to the predefined filter for predefinedID, compared by ToString, is wrapped whole.
        /// </summary>
        private FilterComposite UpgradeFilter(Filter filter, int predefinedID)
        {
            FilterComposite filterComposite = null;

            if (filter != null)
            {
                Filter predefinedFilter = DependentCostItemBase.GetPredefinedFilter(predefinedID, false, false, false, false);

                if (filter.ToString() != predefinedFilter.ToString())
                {
                    bool assumeColumnFilters = true;
                    filterComposite = new FilterComposite();

                    // When every condition is a simple Condition joined by AND, each one becomes
                    // its own column filter keyed by its field name. For example, Code = X AND
                    // Type = Y becomes a Code entry and a Type entry.
                    foreach (ICondition iCondition in filter.Conditions)
                    {
                        if (iCondition is Condition condition && condition.BooleanOp == Condition.BooleanType.AND)
                        {
                            Filter singleConditionFilter = new Filter();
                            singleConditionFilter.AddCondition(condition);
                            string fieldName = ((Condition)iCondition).FieldName;
                            filterComposite[fieldName] = new ColumnFilterDescriptor(fieldName, singleConditionFilter, false);
                        }
                        else
                        {
                            // Any other condition, such as one joined by OR or an ICondition that
                            // is not a Condition, stops the split. The whole filter is then stored
                            // under the Code column, so its combined logic is kept as one unit.
                            assumeColumnFilters = false;
                            break;
                        }
                    }

                    if (!assumeColumnFilters)
                    {
                        filterComposite = new FilterComposite();
                        filterComposite["Code"] = new ColumnFilterDescriptor("Code", filter, false);
                    }
                }
                else
                {
                    filterComposite = new FilterComposite(filter);
                }
            }

            return filterComposite;
        }

        /// <summary>
        /// Recomputes a parent row's production values bottom-up from its children. Each
        /// non-suspended child is upgraded first, then its hours, quantity and summary totals are
        /// added into this row; rows without children keep their stored values.
        /// </summary>
        private void UpgradeProductionValues(DataRow ciRow)
        {
            Guid uid = (Guid)ciRow["UID"];
            // Children are found by ParentUID through DataTable.Select, which yields current rows
            // only.
            DataRow[] childRows = ciRow.Table.Select("ParentUID=" + DataAccessManager.PrepForSql(uid));

            if (childRows.Length > 0)
            {
                double hoursPerShift = DataAccessManager.GetSafeDbDouble(ciRow["HoursPerShift"]);
                double shiftsPerDay = DataAccessManager.GetSafeDbDouble(ciRow["ShiftsPerDay"]);
                double umQty = DataAccessManager.GetSafeDbDouble(ciRow["TakeOffQuantity"]);
                double childHours = 0;
                double childManHours = 0;
                double childEquipHours = 0;
                double childHoursQuantity = 0;
                double childManHoursQuantity = 0;
                double childEquipHoursQuantity = 0;
                double childHoursSummary = 0;
                double childManHoursSummary = 0;
                double childEquipHoursSummary = 0;
                foreach (DataRow childRow in childRows)
                {
                    // A null IsSuspended value counts as not suspended.
                    if (Convert.IsDBNull(childRow["IsSuspended"]) || !(bool)childRow["IsSuspended"])
                    {
                        UpgradeProductionValues(childRow);
                        childHours += DataAccessManager.GetSafeDbDouble(childRow["Hours"]);
                        childManHours += DataAccessManager.GetSafeDbDouble(childRow["ManHours"]);
                        childEquipHours += DataAccessManager.GetSafeDbDouble(childRow["EquipHours"]);
                        childHoursQuantity += DataAccessManager.GetSafeDbDouble(childRow["HoursQuantity"]);
                        childManHoursQuantity += DataAccessManager.GetSafeDbDouble(childRow["ManHoursQuantity"]);
                        childEquipHoursQuantity += DataAccessManager.GetSafeDbDouble(childRow["EquipHoursQuantity"]);
                        childHoursSummary += DataAccessManager.GetSafeDbDouble(childRow["HoursSummary"]);
                        childManHoursSummary += DataAccessManager.GetSafeDbDouble(childRow["ManHoursSummary"]);
                        childEquipHoursSummary += DataAccessManager.GetSafeDbDouble(childRow["EquipHoursSummary"]);
                    }
                }
                // Example: children totalling 80 hours, with 8 hours per shift and 2 shifts per
                // day, give 5 days and 10 shifts. With a takeoff quantity of 100, HoursPerUM is
                // 0.8, UMPerDay is 20 and UMPerShift is 10. Shifts therefore reduce to hours
                // divided by hours per shift.
                double days = childHours / hoursPerShift / shiftsPerDay;
                double shifts = shiftsPerDay * days;
                ciRow["Hours"] = childHours;
                // Double division by zero yields infinity or NaN rather than throwing, so a zero
                // count of hours, shifts or quantity reaches GetGoodValue as such a value.
                ciRow["Days"] = GetGoodValue(days);
                ciRow["Shifts"] = GetGoodValue(shifts);
                ciRow["ManHours"] = GetGoodValue(childManHours);
                ciRow["EquipHours"] = GetGoodValue(childEquipHours);
                ciRow["HoursPerUM"] = GetGoodValue(childHours / umQty);
                ciRow["UMPerDay"] = GetGoodValue(umQty / days);
                ciRow["UMPerShift"] = GetGoodValue(umQty / shifts);
                ciRow["UMPerHour"] = GetGoodValue(umQty / childHours);
                ciRow["DaysPerUM"] = GetGoodValue(days / umQty);
                ciRow["ShiftsPerUM"] = GetGoodValue(shifts / umQty);
                ciRow["UMPerManHour"] = GetGoodValue(umQty / childManHours);
                ciRow["UMPerEquipHour"] = GetGoodValue(umQty / childEquipHours);
                ciRow["ManHoursPerUM"] = GetGoodValue(childManHours / umQty);
                ciRow["EquipHoursPerUM"] = GetGoodValue(childEquipHours / umQty);
                // The Quantity group here and the Summary group below repeat the same derivation,
                // each from its own child totals.
                double daysQuantity = childHoursQuantity / hoursPerShift / shiftsPerDay;
                double shiftsQuantity = shiftsPerDay * daysQuantity;
                ciRow["HoursQuantity"] = GetGoodValue(childHoursQuantity);
                ciRow["ManHoursQuantity"] = GetGoodValue(childManHoursQuantity);
                ciRow["EquipHoursQuantity"] = GetGoodValue(childEquipHoursQuantity);
                ciRow["DaysPerUMQuantity"] = GetGoodValue(daysQuantity / umQty);
                ciRow["EquipHoursPerUMQuantity"] = GetGoodValue(childEquipHoursQuantity / umQty);
                ciRow["HoursPerUMQuantity"] = GetGoodValue(childHoursQuantity / umQty);
                ciRow["ManHoursPerUMQuantity"] = GetGoodValue(childManHoursQuantity / umQty);
                ciRow["ShiftsPerUMQuantity"] = GetGoodValue(shiftsQuantity / umQty);
                ciRow["UMPerDayQuantity"] = GetGoodValue(umQty / daysQuantity);
                ciRow["UMPerEquipHourQuantity"] = GetGoodValue(umQty / childEquipHoursQuantity);
                ciRow["UMPerHourQuantity"] = GetGoodValue(umQty / childHoursQuantity);
                ciRow["UMPerManHourQuantity"] = GetGoodValue(umQty / childManHoursQuantity);
                ciRow["UMPerShiftQuantity"] = GetGoodValue(umQty / shiftsQuantity);
                double daysSummary = childHoursSummary / hoursPerShift / shiftsPerDay;
                double shiftsSummary = shiftsPerDay * daysSummary;
                ciRow["HoursSummary"] = GetGoodValue(childHoursSummary);
                ciRow["ManHoursSummary"] = GetGoodValue(childManHoursSummary);
                ciRow["EquipHoursSummary"] = GetGoodValue(childEquipHoursSummary);
                ciRow["DaysPerUMSummary"] = GetGoodValue(daysSummary / umQty);
                ciRow["EquipHoursPerUMSummary"] = GetGoodValue(childEquipHoursSummary / umQty);
                ciRow["HoursPerUMSummary"] = GetGoodValue(childHoursSummary / umQty);
                ciRow["ManHoursPerUMSummary"] = GetGoodValue(childManHoursSummary / umQty);
                ciRow["ShiftsPerUMSummary"] = GetGoodValue(shiftsSummary / umQty);
                ciRow["UMPerDaySummary"] = GetGoodValue(umQty / daysSummary);
                ciRow["UMPerEquipHourSummary"] = GetGoodValue(umQty / childEquipHoursSummary);
                ciRow["UMPerHourSummary"] = GetGoodValue(umQty / childHoursSummary);
                ciRow["UMPerManHourSummary"] = GetGoodValue(umQty / childManHoursSummary);
                ciRow["UMPerShiftSummary"] = GetGoodValue(umQty / shiftsSummary);
            }
        }

        /// <summary>
        /// Dependent assignment reproduction is suppressed on the destination job for the duration
        /// of the clone.
        /// </summary>
        protected override void BeginCloneTo(Job sourceJob, Job destinationJob, bool bareBones, bool overwrite)
        {
            IsDependentAssignmentReproductionSuppressed(destinationJob, true);
        }

        /// <summary>
        /// Finishes a clone. For a library source, WBS codes are renumbered from the root; then
        /// each destination item, in sorted order, gets pay rule defaults and updated delta and
        /// leaf flags.
        /// </summary>
        protected override void FinishCloneTo(Job sourceJob, Job destinationJob, bool bareBones, bool overwrite)
        {
            try
            {
                if (sourceJob.IsLibraryJob)
                {
                    GetRootCostItem(destinationJob).UpdateChildWbsCodes(false, 0);
                }

                var cis = GetBusinessObjects(destinationJob);
                cis.Sort();

                foreach (CostItem ci in cis)
                {
                    ci.SetPayRulesDefaultValues();
                    ci.UpdateIsDelta();
                    ci.CalculateIsLeaf();
                }
            }
            finally
            {
                // Running in finally guarantees that suppression is lifted. Dependent assignments
                // are reproduced unless bareBones is set, and the message appears only when
                // reproduction returns true, the destination differs from the source and the UI
                // allows interaction. Because of short-circuit order, reproduction still runs when
                // source and destination are the same job.
                IsDependentAssignmentReproductionSuppressed(destinationJob, false);
                if (!bareBones && DependentAssignmentFactory.GetFactory().ReproduceDependentAssignments(sourceJob, destinationJob) && destinationJob != sourceJob && UIHelper.IsUserInteractionAllowed)
                {
                    ErrorHandler.Instance.ShowError(UIContent.Attention, GetCopyDependentCustomMessage(destinationJob), null);
                }
            }
        }

        /// <summary>
        /// Collects the affected objects whose update arguments report a change for
        /// UnitOfMeasureUID and Code through IsChanged, and passes them to the overload that takes
        /// a job and a list; that list may be empty.
        /// </summary>
        void HandleQuantityRollUpsUpdated(BusinessObjectsUpdatedEventArgs args)
        {
            List<BusinessObject> tempList = args.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Where(arg => arg.IsChanged(nameof(CostItem.UnitOfMeasureUID), nameof(CostItem.Code))).Select(arg => arg.AffectedBusinessObject).ToList();
            HandleQuantityRollUpsUpdated(args.Job, tempList);
        }
    }
}
