/*
 * Keeps one budget item per cost item in each job and keeps those items in step with their cost
 * items and with budget change details. It is a single shared instance. PostJobLoaded attaches
 * change handlers for each job and HandleJobClosing detaches them. The handlers only act once the
 * job is ready. Items waiting for recalculation are kept in a sorted list for each job. The
 * RequestRecalculation overloads fill that list, and EndBatchOperationEx empties it by asking each
 * item to calculate. UpgradeData fixes stored rows from older versions before any objects exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using TalvoNix.CostItemServices;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using Configuration = TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.PayItemServices.Budget
{
    public class CostItemBudgetItemFactory : BusinessObjectFactory, ICloudObsoleteFactory
    {
        /// <summary>
        /// The instance is built when the type is first used, but Initialize must still be called
        /// to give the base factory its prototype object and table name.
        /// </summary>
        static CostItemBudgetItemFactory mInstance = new CostItemBudgetItemFactory();

        public static void Initialize()
        {
            mInstance.Init(new CostItemBudgetItem(), "CostItemBudgetItems");
        }

        /// <summary>
        /// Pending recalculations for each job. Each list is kept sorted by the items' own ordering
        /// so that RequestRecalculation(CostItemBudgetItem) can binary-search it. The entry is
        /// dropped when the job closes.
        /// </summary>
        Dictionary<Job, ArrayList> mBudgetItemsToRecalculate = new Dictionary<Job, ArrayList>();

        private CostItemBudgetItemFactory()
        {
            // The constructor runs once for the singleton, so the handler is subscribed only once.
            IsUsedInBudget += HandleIsUsedInBudget;
        }

        public static CostItemBudgetItemFactory GetFactory()
        {
            return mInstance;
        }

        public override void HandleJobClosing(Job job)
        {
            // Removes the job's pending list and both per-job handlers before the base close.
            // Otherwise the dictionary would keep a reference to the closed job and its handlers
            // could still fire.
            mBudgetItemsToRecalculate.Remove(job);
            BudgetChangeDetailFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(job, HandleBudgetChangeDetailsChanged);
            CostItemFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(job, HandleCostItemsChanged);
            base.HandleJobClosing(job);
        }

        public override void PostJobLoaded(Job job)
        {
            // BudgetItemUID on a cost item is how HandleIsUsedInBudget tells whether the cost item
            // is in the budget. It is only restored when an original budget exists, and it is
            // written inside a CostItemFactory batch.
            if (job.IsOriginalBudgetEstablished)
            {
                using (new BatchHelper(job, CostItemFactory.GetFactory()))
                {
                    foreach (CostItemBudgetItem budgetItem in GetBusinessObjects(job).OfType<CostItemBudgetItem>())
                    {
                        budgetItem.CostItem.BudgetItemUID = budgetItem.UID;
                    }
                }
            }

            base.PostJobLoaded(job);

            // These handlers are paired with the removals in HandleJobClosing. They ignore events
            // until job.IsJobReady is true.
            BudgetChangeDetailFactory.GetFactory().AddBusinessObjectsChangedEventHandler(job, HandleBudgetChangeDetailsChanged);
            CostItemFactory.GetFactory().AddBusinessObjectsChangedEventHandler(job, HandleCostItemsChanged);
        }

        public override void HandleJobReady(Job job)
        {
            var origVerNum = job.OriginalVersionNumber;
            var wasUpgraded = BusinessObjectManager.Instance.IsJobUpgrading(job.Code);

            // The two recalculation branches cannot both run. An upgraded job queues every item
            // before the base ready step. A job that was not upgraded queues every item
            // afterwards, but only if it was saved by a version older than 12.1.0.3.
            if (wasUpgraded)
            {
                RequestRecalculation(job);
            }

            base.HandleJobReady(job);

            if (!wasUpgraded && Configuration.BidBuildVersion.IsVersionOlder(origVerNum, "12.1.0.3"))
            {
                RequestRecalculation(job);
            }

            if (wasUpgraded)
            {
                // Finds suspended CBS cost items that still have a current budget and orders them
                // by HiddenSort so the warning lists them in a stable order. Null cost items are
                // skipped.
                var affectedCostItems = GetBusinessObjects(job)
                    .Cast<CostItemBudgetItem>()
                    .Select(b => b.CostItem)
                    .Where(c => c != null && c.IsCBSItem && c.IsSuspended && c.HasCurrentBudget)
                    .OrderBy(c => c.HiddenSort)
                    .ToArray();

                if (affectedCostItems.Length > 0)
                {
                    // A failure while building or showing the warning is only logged, so it cannot
                    // stop the job from becoming ready.
                    try
                    {
                        var summary = UIContent.WarningUpgradedSuspendedCostItemsInBudget;
                        var details = string.Format(UIContent.WarningUpgradedSuspendedCostItemsInBudgetDetails,
                                                    job.ReadableCode, string.Join("\r\n", affectedCostItems.Select(c => c.ToString()).ToArray()));

                        // In interactive use the warning is either queued with the other upgrade
                        // messages, when upgrade confirmation is suppressed, or shown at once.
                        // Without user interaction only the summary is logged, not the list of
                        // items.
                        if (UIHelper.IsUserInteractionAllowed)
                        {
                            if (JobFactory.GetFactory().SuppressJobUpgradeConfirmation)
                            {
                                JobFactory.GetFactory().AddUpgradeMessage(summary, details);
                            }
                            else
                            {
                                ErrorHandler.Instance.ShowError(UIContent.Attention, summary, details);
                            }
                        }
                        else
                        {
                            Configuration.LogManager.Log(Configuration.Level.Warning, summary);
                        }
                    }
                    catch (Exception ex)
                    {
                        Configuration.LogManager.Log(Configuration.Level.Warning, "Error displaying suspended cost items in budget warning for job '{0}':{1}{2}", job.Code, Environment.NewLine, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Empties the job's pending list. The list is sorted first and then walked from last to
        /// first, so items are calculated in descending order. Each calculation runs inside one
        /// batch over this factory and EmploymentFactory. The list is cleared but stays in the
        /// dictionary for later requests.
        /// </summary>
        protected override void EndBatchOperationEx(Job job)
        {
            ArrayList list;
            if (mBudgetItemsToRecalculate.TryGetValue(job, out list) && list != null)
            {
                list.Sort();
                using (new BatchHelper(job, this, EmploymentFactory.GetFactory()))
                {
                    for (var i = list.Count - 1; i >= 0; i--)
                    {
                        ((CostItemBudgetItem)list[i]).RequestCalculation(false);
                    }
                }
                list.Clear();
            }
        }

        public override bool IsAllowedToCloneRelation(Job job, BusinessObject bo, BusinessObject existingParent, string columnName)
        {
            // A budget item's cost item link and parent link are never cloned. Every other
            // relation is decided by the base factory.
            if (columnName == "CostItemUID" || columnName == "ParentUID")
            {
                return false;
            }
            return base.IsAllowedToCloneRelation(job, bo, existingParent, columnName);
        }

        /// <summary>
        /// Handles deleted, created and updated cost items, in that order, each group in its own
        /// batch. Events that arrive before the job is ready are ignored.
        /// </summary>
        void HandleCostItemsChanged(BusinessObjectsChangedEventArgs args)
        {
            var job = args.Job;
            if (job.IsJobReady)
            {
                // Deleting a cost item deletes its budget item. The batch also covers
                // BudgetChangeDetailFactory because the delete can touch change details.
                if (args.DeletedArgsList.Count > 0)
                {
                    using (new BatchHelper(job, this, BudgetChangeDetailFactory.GetFactory()))
                    {
                        foreach (var e in args.DeletedArgsList.OfType<BusinessObjectDeletedEventArgs>())
                        {
                            var costItem = e.DeletedObject as CostItem;
                            if (costItem != null)
                            {
                                var budgetItem = GetBudgetItem(job, costItem);
                                if (budgetItem != null)
                                {
                                    budgetItem.Delete();
                                }
                            }
                        }
                    }
                }

                // New cost items get budget items only after the original budget is established.
                // Disconnected or already deleted items are skipped. Items are handled in
                // HiddenSort order. The GetBudgetItem check stops a second budget item from being
                // made for the same cost item. New items are created as not original.
                if (args.CreatedArgsList.Count > 0 && job.IsOriginalBudgetEstablished)
                {
                    using (new BatchHelper(job, this, CostItemFactory.GetFactory()))
                    {
                        foreach (CostItem costItem in args.CreatedArgsList
                                                          .OfType<BusinessObjectCreatedEventArgs>()
                                                          .Select(e => e.CreatedObject as CostItem)
                                                          .Where(ci => ci != null && !ci.IsDisconnected && !ci.IsDeleted)
                                                          .OrderBy(ci => ci.HiddenSort))
                        {
                            if (GetBudgetItem(job, costItem) == null)
                            {
                                CreateBudgetItem(job, costItem, false);
                                costItem.OnBudgetUpdated(true, true);
                            }
                        }
                    }
                }

                // Each changed column is sorted into up to three groups. ParentUID moves the
                // budget item under a new parent, columns in mCostItemToBudgetItemColumnNames go
                // to the budget item, and columns in mCostItemToDetailColumnNames go to its change
                // details. For example, a Description change reaches only the details, while a
                // CurrencyUID change reaches both the budget item and the details.
                if (args.UpdatedArgsList.Count > 0)
                {
                    var budgetDetailFactory = BudgetChangeDetailFactory.GetFactory();
                    using (new BatchHelper(job, this, budgetDetailFactory))
                    {
                        foreach (var e in args.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>())
                        {
                            var costItem = e.UpdatedObject as CostItem;
                            if (costItem != null && !costItem.IsDisconnected && !costItem.IsDeleted)
                            {
                                // The query is deferred, so each later Any or Where runs it again
                                // over e.Columns.
                                var query = e.Columns
                                    .OfType<BusinessObjectUpdatedEventArgs.Column>()
                                    .Where(column => column.IsChanged)
                                    .Select(column => new { Column = column, IsParent = column.ColumnName == "ParentUID", IsBudgetItem = (Array.BinarySearch(mCostItemToBudgetItemColumnNames, column.ColumnName) > -1), IsDetail = (Array.BinarySearch(mCostItemToDetailColumnNames, column.ColumnName) > -1) })
                                    .Where(x => x.IsParent || x.IsBudgetItem || x.IsDetail);

                                if (query.Any())
                                {
                                    var budgetItem = GetBudgetItem(job, costItem);
                                    if (budgetItem != null && !budgetItem.IsDeleted)
                                    {
                                        if (query.Any(c => c.IsParent))
                                        {
                                            // The budget parent is only reassigned when the new
                                            // parent is a live CostItem. If that parent has no
                                            // budget item, GetBudgetItem yields null and the
                                            // budget item loses its parent.
                                            var parent = costItem.Parent as CostItem;
                                            if (parent != null && !parent.IsDeleted)
                                            {
                                                budgetItem.Parent = GetBudgetItem(job, parent);
                                            }
                                        }

                                        foreach (var change in query.Where(c => c.IsBudgetItem))
                                        {
                                            budgetItem.OnBusinessObjectUpdated(change.Column.ColumnName, change.Column.OldValue, change.Column.NewValue, false);
                                        }

                                        if (query.Any(c => c.IsDetail))
                                        {
                                            // Only change details whose CostItemUID matches this
                                            // cost item receive the detail column changes.
                                            foreach (BudgetChangeDetail changeDetail in budgetDetailFactory.GetBusinessObjects(job, "CostItemUID", costItem.UID).OfType<BudgetChangeDetail>())
                                            {
                                                foreach (var change in query.Where(c => c.IsDetail))
                                                {
                                                    changeDetail.OnBusinessObjectUpdated(change.Column.ColumnName, change.Column.OldValue, change.Column.NewValue, true);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects the budget items affected by change detail events. These come from deleted
        /// details, created details, and updated details whose ChangeStatus changed or which are
        /// approved and had QuantityChange, ManHourChange or TotalBudgetChange altered. For
        /// example, an unapproved detail whose only change is TotalBudgetChange is ignored.
        /// Distinct means each budget item is asked to calculate once.
        /// </summary>
        void HandleBudgetChangeDetailsChanged(BusinessObjectsChangedEventArgs args)
        {
            var job = args.Job;
            if (job.IsJobReady)
            {
                var budgetItemUIDs = args.DeletedArgsList.OfType<BusinessObjectDeletedEventArgs>().Where(e => e.DeletedObject is BudgetChangeDetail).Select(e => ((BudgetChangeDetail)e.DeletedObject).CostItemBudgetItemUID)
                   .Concat(
                        args.CreatedArgsList.OfType<BusinessObjectCreatedEventArgs>().Where(e => e.CreatedObject is BudgetChangeDetail).Select(e => ((BudgetChangeDetail)e.CreatedObject).CostItemBudgetItemUID)
                           .Concat(
                                args.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>()
                                    .Where(e => e.UpdatedObject is BudgetChangeDetail && (e.IsChanged("ChangeStatus") || ((BudgetChangeDetail)e.UpdatedObject).IsApproved && (e.IsChanged("QuantityChange") || e.IsChanged("ManHourChange") || e.IsChanged("TotalBudgetChange"))))
                                    .Select(e => ((BudgetChangeDetail)e.UpdatedObject).CostItemBudgetItemUID)))
                    .Distinct()
                    .ToList();

                if (budgetItemUIDs.Any())
                {
                    // Sorted by Guid so the items are calculated in a fixed order inside a single
                    // batch. UIDs that no longer resolve to a budget item are skipped.
                    budgetItemUIDs.Sort();
                    using (new BatchHelper(job, this))
                    {
                        foreach (Guid budgetItemUID in budgetItemUIDs)
                        {
                            var budgetItem = GetBudgetItem(job, budgetItemUID);
                            if (budgetItem != null)
                            {
                                budgetItem.RequestCalculation();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds a budget item from stored column values when a job is loaded.
        /// </summary>
        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new CostItemBudgetItem(job, columnValues, this);
        }

        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            // There is no default budget item. Budget items are only made through CreateBudgetItem
            // for a given cost item.
            return null;
        }

        /// <summary>
        /// A lookup keyed on the cost item's UID, given to CreateBusinessObject together with the
        /// create command.
        /// </summary>
        protected class GetCommand : GetBusinessObjectCommand
        {
            public GetCommand(CostItem costItem)
            {
                mColumnValues["CostItemUID"] = costItem.UID;
            }
        }

        /// <summary>
        /// Holds the job, cost item and original flag until the base factory asks for the new
        /// object. IsAlwaysCreateNew returns true.
        /// </summary>
        protected class CreateCommand : CreateBusinessObjectCommand
        {
            Job mJob;
            CostItem mCostItem;
            bool mIsOriginal;

            public CreateCommand(Job job, CostItem costItem, bool isOriginal)
            {
                mJob = job;
                mCostItem = costItem;
                mIsOriginal = isOriginal;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new CostItemBudgetItem(mJob, mCostItem, mIsOriginal, (CostItemBudgetItemFactory)factory);
            }

            public override bool IsAlwaysCreateNew
            {
                get
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Callers in this factory check GetBudgetItem first, as HandleCostItemsChanged does,
        /// before creating a budget item.
        /// </summary>
        public CostItemBudgetItem CreateBudgetItem(Job job, CostItem costItem, bool isOriginal)
        {
            return (CostItemBudgetItem)CreateBusinessObject(job, new CreateCommand(job, costItem, isOriginal), new GetCommand(costItem));
        }

        /// <summary>
        /// Finds the budget item through its CostItemUID column. Callers here treat a null result
        /// as no budget item.
        /// </summary>
        public CostItemBudgetItem GetBudgetItem(Job job, CostItem costItem)
        {
            return (CostItemBudgetItem)GetBusinessObject(job, "CostItemUID", costItem.UID);
        }

        /// <summary>
        /// Finds the budget item by its own UID rather than its cost item's UID.
        /// </summary>
        public CostItemBudgetItem GetBudgetItem(Job job, Guid uid)
        {
            return (CostItemBudgetItem)GetBusinessObject(job, uid);
        }

        /// <summary>
        /// A Currency counts as used when any cost item that references it has a budget item. A
        /// UnitOfMeasure counts as used when it is a cost item's primary or alternate unit and that
        /// cost item has a budget item. This handler only ever sets IsUsed to true and leaves other
        /// object types alone.
        /// </summary>
        void HandleIsUsedInBudget(IsUsedInBudgetEventArgs args)
        {
            if (args.BusinessObject is Currency)
            {
                if (CostItemFactory.GetFactory().GetBusinessObjects(args.BusinessObject.JobAttachedTo, "CurrencyUID", args.BusinessObject.UID).OfType<CostItem>().Any(x => x.BudgetItemUID != Guid.Empty))
                {
                    args.IsUsed = true;
                    return;
                }
            }
            else if (args.BusinessObject is UnitOfMeasure)
            {
                if (CostItemFactory.GetFactory().GetBusinessObjects(args.BusinessObject.JobAttachedTo, "UnitOfMeasureUID", args.BusinessObject.UID).OfType<CostItem>().Any(x => x.BudgetItemUID != Guid.Empty))
                {
                    args.IsUsed = true;
                    return;
                }

                if (CostItemFactory.GetFactory().GetBusinessObjects(args.BusinessObject.JobAttachedTo, "AlternateUnitOfMeasureUID", args.BusinessObject.UID).OfType<CostItem>().Any(x => x.BudgetItemUID != Guid.Empty))
                {
                    args.IsUsed = true;
                    return;
                }
            }
        }

        internal void RequestRecalculation(Job job)
        {
            RequestRecalculation(job, null);
        }

        internal void RequestRecalculation(Job job, Func<CostItemBudgetItem, bool> predicate)
        {
            // Replaces the job's whole pending list with the matching items, sorted, so any
            // single-item requests queued earlier are dropped. A null predicate selects every
            // budget item. The assignment runs inside a batch over the same two factories that
            // EndBatchOperationEx uses.
            var list = new ArrayList(GetBusinessObjects(job).OfType<CostItemBudgetItem>().Where(bi => predicate == null || predicate(bi)).ToList());
            list.Sort();
            using (new BatchHelper(job, this, EmploymentFactory.GetFactory()))
            {
                mBudgetItemsToRecalculate[job] = list;
            }
        }

        /// <summary>
        /// Adds one item to its job's pending list, creating the list if it is missing. The list
        /// stays sorted and never holds duplicates.
        /// </summary>
        internal void RequestRecalculation(CostItemBudgetItem budgetItem)
        {
            ArrayList list;
            if (!mBudgetItemsToRecalculate.TryGetValue(budgetItem.JobAttachedTo, out list) || list == null)
            {
                list = new ArrayList();
                mBudgetItemsToRecalculate[budgetItem.JobAttachedTo] = list;
            }

            // BinarySearch returns the bitwise complement of the insertion point when the item is
            // missing. For example, inserting B into [A, C] returns -2, ~(-2) is 1, and the list
            // becomes [A, B, C]. An item already in the list returns a non-negative index and is
            // not added again.
            var index = list.BinarySearch(budgetItem);
            if (index < 0)
            {
                list.Insert(~index, budgetItem);
            }
        }

        /// <summary>
        /// Both arrays are sorted because HandleCostItemsChanged looks them up with
        /// Array.BinarySearch. Three columns appear in both arrays, so changes to them reach the
        /// budget item and its details.
        /// </summary>
        private static readonly string[] mCostItemToDetailColumnNames = new[] { "WbsCode", "PhaseCode", "Description", "UnitOfMeasureUID", "AlternateUnitOfMeasureUID", "CurrencyUID" }.OrderBy(s => s).ToArray();
        private static readonly string[] mCostItemToBudgetItemColumnNames = new[] { "UnitOfMeasureUID", "AlternateUnitOfMeasureUID", "CurrencyUID" }.OrderBy(s => s).ToArray();

        /// <summary>
        /// Three upgrade steps run on the raw rows, one for each version threshold, and an old
        /// enough job gets all three in order. The third step reads IsOriginalLeaf and
        /// IsOriginalWithEmployments, which the first two steps set. Deleted and detached rows are
        /// never touched.
        /// </summary>
        protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, System.Data.DataTable table)
        {
            // Fills IsOriginalLeaf only where it is null. It becomes true only for an original row
            // whose cost item row can be found by primary key and is a leaf. Any other row gets
            // false.
            if (Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "12.0.0.20"))
            {
                var costItemTable = table.DataSet.Tables[CostItemFactory.GetFactory().TableName];
                foreach (DataRow r in table.Rows)
                {
                    if (r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached && DataAccessManager.IsNullValue(r["IsOriginalLeaf"]))
                    {
                        var isOriginalLeaf = false;
                        if (DataAccessManager.GetSafeDbBool(r["IsOriginal"]))
                        {
                            var costItemUID = DataAccessManager.GetSafeDbGuid(r["CostItemUID"]);
                            if (!costItemUID.Equals(Guid.Empty))
                            {
                                var cir = costItemTable.Rows.Find(costItemUID);
                                if (cir != null && DataAccessManager.GetSafeDbBool(cir["IsLeaf"]))
                                {
                                    isOriginalLeaf = true;
                                }
                            }
                        }

                        r["IsOriginalLeaf"] = isOriginalLeaf;
                    }
                }
            }

            // For original rows with a cost item, copies the cost item's schedule dates into the
            // Original columns. It also records whether any employment row points at that cost
            // item. Unlike the first step, this step overwrites IsOriginalWithEmployments on every
            // live row.
            if (Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "12.0.0.32"))
            {
                var costItemTable = table.DataSet.Tables[CostItemFactory.GetFactory().TableName];
                var employmentTable = table.DataSet.Tables[EmploymentFactory.GetFactory().TableName];
                foreach (DataRow r in table.Rows)
                {
                    if (r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached)
                    {
                        var isOriginalWithEmployments = false;
                        if (DataAccessManager.GetSafeDbBool(r["IsOriginal"]))
                        {
                            var costItemUID = DataAccessManager.GetSafeDbGuid(r["CostItemUID"]);
                            if (!costItemUID.Equals(Guid.Empty))
                            {
                                var cir = costItemTable.Rows.Find(costItemUID);
                                if (cir != null)
                                {
                                    r["OriginalStart"] = cir["Start"];
                                    r["OriginalFinish"] = cir["Finish"];
                                    r["OriginalEarlyStart"] = cir["EarlyStart"];
                                    r["OriginalEarlyFinish"] = cir["EarlyFinish"];
                                    r["OriginalLateStart"] = cir["LateStart"];
                                    r["OriginalLateFinish"] = cir["LateFinish"];
                                    r["OriginalActualStart"] = cir["ActualStart"];
                                    r["OriginalActualFinish"] = cir["ActualFinish"];

                                    // The filter string uses PrepForSql to format the Guid for a
                                    // DataTable.Select expression.
                                    isOriginalWithEmployments = employmentTable.Select(string.Format("CostItemUID = {0}", DataAccessManager.PrepForSql(costItemUID))).Any();
                                }
                            }
                        }

                        r["IsOriginalWithEmployments"] = isOriginalWithEmployments;
                    }
                }
            }

            // Clears IsOriginalLeaf when the cost item is no longer a leaf, or when it has no
            // employments and its original unit cost is zero by BusinessObject.IsZero. For
            // example, a leaf with no employments and OriginalUnitCost 0 becomes false, while one
            // with OriginalUnitCost 12.5 stays true.
            if (Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber, "12.1.0.3"))
            {
                var costItemTable = table.DataSet.Tables[CostItemFactory.GetFactory().TableName];
                foreach (DataRow r in table.Rows)
                {
                    if (r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached && DataAccessManager.GetSafeDbBool(r["IsOriginalLeaf"]))
                    {
                        var costItemUID = DataAccessManager.GetSafeDbGuid(r["CostItemUID"]);
                        if (!costItemUID.Equals(Guid.Empty))
                        {
                            var cir = costItemTable.Rows.Find(costItemUID);
                            if (cir != null && (!DataAccessManager.GetSafeDbBool(cir["IsLeaf"]) || (!DataAccessManager.GetSafeDbBool(r["IsOriginalWithEmployments"]) && BusinessObject.IsZero(DataAccessManager.GetSafeDbDouble(r["OriginalUnitCost"])))))
                            {
                                r["IsOriginalLeaf"] = false;
                            }
                        }
                    }
                }
            }
        }
    }
}
