/*
 * Keeps a job's pay-item budget items in step with its pay items, pay item candidates and contract
 * change details, through one shared factory instance. When a job loads, it first writes each
 * budget item's UID back onto its current pay item if the original budget is established. It then
 * subscribes to the change events of three other factories. Those handlers delete, create or
 * update budget items and the contract change details that point at them, and they request
 * recalculation. RequestRecalculation collects pending recalculations per job, and
 * EndBatchOperationEx runs them and empties the queue. The factory also reports whether a currency
 * or unit of measure is used by the budget, and it fills take-off quantities when data from older
 * versions is upgraded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using TalvoNix.CostItemServices;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices.Budget.GUI;
using System.Diagnostics.CodeAnalysis;
using TalvoNix;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.PayItemServices.Budget
{
    /// <summary>
    /// Singleton: the constructor is private and the only instance lives in mInstance. Callers
    /// reach it through GetFactory.
    /// </summary>
    public class PayItemBudgetItemFactory : BusinessObjectFactory, ICloudObsoleteFactory
    {
        /// <summary>
        /// Registers a prototype PayItemBudgetItem and the table name "PayItemBudgetItems" with the
        /// shared instance. mInstance is set by the static initializer before any static method
        /// runs, so it is not null here.
        /// </summary>
        public static void Initialize()
        {
            mInstance.Init(new PayItemBudgetItem(), "PayItemBudgetItems");
        }

        /// <summary>
        /// Built once when the type is initialized, so the IsUsedInBudget subscription in the
        /// constructor is made exactly once.
        /// </summary>
        private static readonly PayItemBudgetItemFactory mInstance = new PayItemBudgetItemFactory();
        /// <summary>
        /// Pending recalculations, keyed by job and then by budget item. The bool is true if any
        /// request for that item in the current batch asked for a status change.
        /// RequestRecalculation fills it, EndBatchOperationEx empties each job's inner dictionary,
        /// and HandleJobClosing drops the job's entry.
        /// </summary>
        private Dictionary<Job, Dictionary<PayItemBudgetItem, bool>> mBudgetItemsToRecalculate =
            new Dictionary<Job, Dictionary<PayItemBudgetItem, bool>>();

        private PayItemBudgetItemFactory()
        {
            // Subscribes to IsUsedInBudget so that currency and unit-of-measure usage checks also
            // look at pay items that already have a budget item.
            IsUsedInBudget += HandleIsUsedInBudget;
        }

        public static PayItemBudgetItemFactory GetFactory()
        {
            return mInstance;
        }

        public override Type GetRegisterDialogType()
        {
            return typeof(PayItemBudgetItemRegisterDialog);
        }

        /// <summary>
        /// Undoes what PostJobLoaded set up. It discards the job's pending recalculations and
        /// removes the three change handlers, so a closed job keeps no references here. The base
        /// class runs last.
        /// </summary>
        public override void HandleJobClosing(Job job)
        {
            mBudgetItemsToRecalculate.Remove(job);
            ContractChangeDetailFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(job, HandleContractChangeDetailsChanged);
            PayItemFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(job, HandlePayItemsChanged);
            PayItemCandidateFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(job, HandlePayItemCandidatesChanged);
            base.HandleJobClosing(job);
        }

        /// <summary>
        /// Runs after a job's data has loaded. The BudgetItemUID back-references on pay items are
        /// stamped before the base class runs and before the change handlers are attached. The
        /// handlers are attached per job, and HandleJobClosing removes them again.
        /// </summary>
        public override void PostJobLoaded(Job job)
        {
            // Only jobs with an established original budget get the back-reference. For other
            // jobs, the pay items' BudgetItemUID is left as loaded.
            if (job.IsOriginalBudgetEstablished)
            {
                // Opens a batch on the cost item factory for the job while every budget item's UID
                // is copied onto its current pay item.
                using (new BatchHelper(job, CostItemFactory.GetFactory()))
                {
                    foreach (PayItemBudgetItem budgetItem in GetBusinessObjects(job).OfType<PayItemBudgetItem>())
                    {
                        budgetItem.CurrentPayItem.BudgetItemUID = budgetItem.UID;
                    }
                }
            }

            base.PostJobLoaded(job);

            ContractChangeDetailFactory.GetFactory().AddBusinessObjectsChangedEventHandler(job, HandleContractChangeDetailsChanged);
            PayItemFactory.GetFactory().AddBusinessObjectsChangedEventHandler(job, HandlePayItemsChanged);
            PayItemCandidateFactory.GetFactory().AddBusinessObjectsChangedEventHandler(job, HandlePayItemCandidatesChanged);
        }

        /// <summary>
        /// Runs when a batch ends and drains that job's recalculation queue. Nothing happens if the
        /// job has no entry, a null entry or an empty entry.
        /// </summary>
        protected override void EndBatchOperationEx(Job job)
        {
            Dictionary<PayItemBudgetItem, bool> budgetItemsToRecalculate;
            if (mBudgetItemsToRecalculate.TryGetValue(job, out budgetItemsToRecalculate) && budgetItemsToRecalculate != null && budgetItemsToRecalculate.Any())
            {
                // Works on a copy of the keys, so the dictionary itself is not being enumerated
                // while budget items recalculate.
                ArrayList bidItemsToSort = new ArrayList(budgetItemsToRecalculate.Keys);
                // ArrayList.Sort uses the default comparer, so PayItemBudgetItem must implement
                // IComparable, or the sort throws.
                bidItemsToSort.Sort();
                // Opens one batch on this factory, the pay item factory and the employment factory
                // for all the recalculations.
                using (new BatchHelper(job, this, PayItemFactory.GetFactory(), EmploymentFactory.GetFactory()))
                {
                    // Walks the sorted list from the end. For sorted items A < B < C, C is
                    // recalculated first, then B, then A.
                    for (int i = bidItemsToSort.Count - 1; i >= 0; i--)
                    {
                        PayItemBudgetItem budgetItem = (PayItemBudgetItem) bidItemsToSort[i];
                        // The flag merged by RequestRecalculation: true if any request for this
                        // item asked for a status change.
                        bool isChangingStatus = budgetItemsToRecalculate[budgetItem];
                        budgetItem.RequestCalculation(isChangingStatus);
                    }
                }

                // Empties the job's queue after the batch scope has closed. The inner dictionary
                // stays in mBudgetItemsToRecalculate and is reused by the next batch.
                budgetItemsToRecalculate.Clear();
            }
        }

        #region isAllowedToCloneRelation
        /// <summary>
        /// A cloned budget item must not copy its link to a pay item or pay item candidate. For
        /// example, "PayItemUID" returns false whatever the other arguments are. Every other column
        /// is decided by the base class.
        /// </summary>
        public override bool IsAllowedToCloneRelation(Job job, BusinessObject bo, BusinessObject existingParent, string columnName)
        {
            if (columnName == "PayItemUID" || columnName == "PayItemCandidateUID")
            {
                return false;
            }

            return base.IsAllowedToCloneRelation(job, bo, existingParent, columnName);
        }
        #endregion isAllowedToCloneRelation

        #region Handle Changes
        /// <summary>
        /// Reacts to pay item candidate changes once the job is ready. Unlike
        /// HandlePayItemsChanged, it does not require the original budget to be established. A
        /// deleted candidate deletes its budget item. A changed candidate passes its relevant
        /// column changes to the budget item and to the contract change details linked to it.
        /// </summary>
        private void HandlePayItemCandidatesChanged(BusinessObjectsChangedEventArgs args)
        {
            Job job = args.Job;
            if (job.IsJobReady)
            {
                if (args.DeletedArgsList.Count > 0)
                {
                    // Deleting budget items can cascade to contract change details, so the batch
                    // covers both factories.
                    using (new BatchHelper(job, this, ContractChangeDetailFactory.GetFactory()))
                    {
                        foreach (BusinessObjectDeletedEventArgs eventArgs in args.DeletedArgsList.OfType<BusinessObjectDeletedEventArgs>())
                        {
                            PayItemCandidate payItemCandidate = eventArgs.DeletedObject as PayItemCandidate;
                            if (payItemCandidate != null)
                            {
                                PayItemBudgetItem candidateBudgetItem = GetBudgetItem(job, payItemCandidate);
                                // Skips budget items that are already deleted or are being
                                // deleted, so the same item is not deleted twice when a deletion
                                // is still in progress.
                                if (candidateBudgetItem != null && !candidateBudgetItem.IsDeleted && !candidateBudgetItem.IsDeleting)
                                {
                                    candidateBudgetItem.Delete();
                                }
                            }
                        }
                    }
                }

                if (args.UpdatedArgsList.Count > 0)
                {
                    // args.Factory is the factory that raised the event, the candidate factory.
                    // All three factories that may change are batched together.
                    BusinessObjectFactory payItemCandidateFactory = args.Factory;
                    BusinessObjectFactory budgetItemFactory = this;
                    ContractChangeDetailFactory contractChangeDetailFactory = ContractChangeDetailFactory.GetFactory();
                    using (new BatchHelper(job, payItemCandidateFactory, budgetItemFactory, contractChangeDetailFactory))
                    {
                        foreach (BusinessObjectUpdatedEventArgs eventArgs in args.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>())
                        {
                            PayItemCandidate payItemCandidate = eventArgs.UpdatedObject as PayItemCandidate;
                            if (payItemCandidate != null && !payItemCandidate.IsDeleted)
                            {
                                // Tags each changed column. Array.BinarySearch returns a
                                // non-negative index only when the name is found, and it needs the
                                // arrays sorted, which their OrderBy initializers ensure. The
                                // query is deferred, so it runs again each time it is enumerated
                                // below.
                                var changedColumns =
                                    from column in eventArgs.Columns.OfType<BusinessObjectUpdatedEventArgs.Column>().Where(column => column.IsChanged)
                                    select new
                                    {
                                        Column = column,
                                        IsBudgetItem = Array.BinarySearch(mPayItemToBudgetItemColumnNames, column.ColumnName) > -1,
                                        IsDetail = Array.BinarySearch(mPayItemToDetailColumnNames, column.ColumnName) > -1,
                                        IsQuantity = column.ColumnName == "OriginalPayQuantity",
                                        IsTakeOffQuantity = column.ColumnName == "OriginalForecastQuantity",
                                        IsTotalPrice = column.ColumnName == "TotalPrice"
                                    };
                                // Keeps only columns that matter to a budget item or a detail.
                                // "OriginalForecastQuantity" passes through IsBudgetItem, because
                                // it is in the budget-item column list. IsTakeOffQuantity is not
                                // part of this filter.
                                changedColumns =
                                    from c in changedColumns
                                    where c.IsBudgetItem || c.IsDetail || c.IsQuantity || c.IsTotalPrice
                                    select c;
                                if (changedColumns.Any())
                                {
                                    // A candidate without a budget item is ignored, even if
                                    // relevant columns changed.
                                    PayItemBudgetItem payItemBudgetItem = GetBudgetItem(job, payItemCandidate);
                                    if (payItemBudgetItem != null)
                                    {
                                        // Set once any detail, quantity or price column has
                                        // changed. The linked contract change details are then
                                        // loaded a single time for this candidate.
                                        bool mustProcessContractChangeDetails = false;
                                        foreach (var columnInfo in changedColumns)
                                        {
                                            if (columnInfo.IsBudgetItem)
                                            {
                                                // Passes the old and new values on to the budget
                                                // item with false as the last argument. Contract
                                                // change details get the same call with true.
                                                payItemBudgetItem.OnBusinessObjectUpdated(columnInfo.Column.ColumnName, columnInfo.Column.OldValue, columnInfo.Column.NewValue, false);
                                            }

                                            if (columnInfo.IsDetail || columnInfo.IsQuantity || columnInfo.IsTakeOffQuantity || columnInfo.IsTotalPrice)
                                            {
                                                mustProcessContractChangeDetails = true;
                                            }
                                        }

                                        if (mustProcessContractChangeDetails)
                                        {
                                            // Visits each contract change detail whose
                                            // BudgetItemUID points at this budget item. Each
                                            // detail is checked against every relevant changed
                                            // column.
                                            foreach (ContractChangeDetail contractChangeDetail in contractChangeDetailFactory.GetBusinessObjects(job, "BudgetItemUID", payItemBudgetItem.UID).OfType<ContractChangeDetail>())
                                            {
                                                foreach (var columnInfo in changedColumns)
                                                {
                                                    // Quantity and price changes are written only to
                                                    // details that own the pay item. The values are read
                                                    // from the candidate's current properties, not from
                                                    // the event's NewValue.
                                                    if (contractChangeDetail.IsPayItemOwner)
                                                    {
                                                        if (columnInfo.IsQuantity)
                                                        {
                                                            // Wraps the raw quantity in a Quantity with the
                                                            // detail as its owner before it is written directly
                                                            // to the column.
                                                            contractChangeDetail.SetColumnValueDirect("QuantityChange", new Quantity(contractChangeDetail, payItemCandidate.OriginalPayQuantity));
                                                        }

                                                        if (columnInfo.IsTakeOffQuantity)
                                                        {
                                                            contractChangeDetail.SetColumnValueDirect("TakeOffQuantityChange", new Quantity(contractChangeDetail, payItemCandidate.OriginalForecastQuantity));
                                                        }

                                                        if (columnInfo.IsTotalPrice)
                                                        {
                                                            contractChangeDetail.SetColumnValueDirect("TotalPriceChange", payItemCandidate.TotalPrice);
                                                        }
                                                    }

                                                    if (columnInfo.IsDetail)
                                                    {
                                                        // A PayItemID change is reported to the detail as a
                                                        // BudgetItemUID update that carries the budget
                                                        // item's UID. Other detail columns are forwarded
                                                        // with their old and new values.
                                                        if (columnInfo.Column.ColumnName == "PayItemID")
                                                        {
                                                            contractChangeDetail.OnBusinessObjectUpdated("BudgetItemUID", payItemBudgetItem.UID);
                                                        }
                                                        else
                                                        {
                                                            contractChangeDetail.OnBusinessObjectUpdated(
                                                                columnInfo.Column.ColumnName,
                                                                columnInfo.Column.OldValue,
                                                                columnInfo.Column.NewValue,
                                                                true);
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
            }
        }

        /// <summary>
        /// Reacts to pay item changes, but only when the job is ready and its original budget is
        /// established. It deletes the budget item of a deleted pay item and creates one for each
        /// new pay item that has none. For updated pay items, it forwards column changes to the
        /// budget item and its linked contract change details.
        /// </summary>
        private void HandlePayItemsChanged(BusinessObjectsChangedEventArgs args)
        {
            Job job = args.Job;
            if (job.IsJobReady && job.IsOriginalBudgetEstablished)
            {
                if (args.DeletedArgsList.Count > 0)
                {
                    using (new BatchHelper(job, this, ContractChangeDetailFactory.GetFactory()))
                    {
                        foreach (BusinessObjectDeletedEventArgs eventArgs in args.DeletedArgsList.OfType<BusinessObjectDeletedEventArgs>())
                        {
                            PayItem payItem = eventArgs.DeletedObject as PayItem;
                            if (payItem != null)
                            {
                                // Unlike the candidate path, the budget item is deleted without
                                // checking IsDeleted or IsDeleting first.
                                PayItemBudgetItem payItemBudgetItem = GetBudgetItem(job, payItem);
                                if (payItemBudgetItem != null)
                                {
                                    payItemBudgetItem.Delete();
                                }
                            }
                        }
                    }
                }

                if (args.CreatedArgsList.Count > 0)
                {
                    using (new BatchHelper(job, this))
                    {
                        // Takes only the created objects that are PayItem instances and are not
                        // already deleted.
                        foreach (PayItem payItem in args.CreatedArgsList.OfType<BusinessObjectCreatedEventArgs>().Select(e => e.CreatedObject as PayItem).Where(pi => pi != null && !pi.IsDeleted))
                        {
                            // Avoids a second budget item for the same pay item. New budget items
                            // are created with isOriginal false.
                            if (GetBudgetItem(job, payItem) == null)
                            {
                                CreateBudgetItem(job, payItem, false);
                            }
                        }
                    }
                }

                if (args.UpdatedArgsList.Count > 0)
                {
                    ContractChangeDetailFactory contractChangeDetailFactory = ContractChangeDetailFactory.GetFactory();
                    // Batches the pay item factory, this factory and the contract change detail
                    // factory for all updates in this event.
                    using (new BatchHelper(job, PayItemFactory.GetFactory(), this, contractChangeDetailFactory))
                    {
                        foreach (BusinessObjectUpdatedEventArgs eventArgs in args.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>())
                        {
                            PayItem payItem = eventArgs.UpdatedObject as PayItem;
                            if (payItem != null && !payItem.IsDeleted)
                            {
                                // Same tagging as for candidates, but without the quantity and
                                // price flags. Pay item quantity and price columns reach the
                                // budget item only through the budget-item column list.
                                var changedColumns =
                                    from column in eventArgs.Columns.OfType<BusinessObjectUpdatedEventArgs.Column>().Where(column => column.IsChanged)
                                    select new
                                    {
                                        Column = column,
                                        IsBudgetItem = Array.BinarySearch(mPayItemToBudgetItemColumnNames, column.ColumnName) > -1,
                                        IsDetail = Array.BinarySearch(mPayItemToDetailColumnNames, column.ColumnName) > -1
                                    };
                                changedColumns =
                                    from c in changedColumns
                                    where c.IsBudgetItem || c.IsDetail
                                    select c;
                                if (changedColumns.Any())
                                {
                                    PayItemBudgetItem payItemBudgetItem = GetBudgetItem(job, payItem);
                                    if (payItemBudgetItem != null)
                                    {
                                        bool mustProcessContractChangeDetails = false;
                                        foreach (var columnInfo in changedColumns)
                                        {
                                            if (columnInfo.IsBudgetItem)
                                            {
                                                payItemBudgetItem.OnBusinessObjectUpdated(columnInfo.Column.ColumnName, columnInfo.Column.OldValue, columnInfo.Column.NewValue, false);
                                            }

                                            if (columnInfo.IsDetail)
                                            {
                                                mustProcessContractChangeDetails = true;
                                            }
                                        }

                                        // Only detail columns are forwarded to contract change
                                        // details. Nothing is written directly to their quantity
                                        // or price columns on this path.
                                        if (mustProcessContractChangeDetails)
                                        {
                                            foreach (ContractChangeDetail contractChangeDetail in contractChangeDetailFactory.GetBusinessObjects(job, "BudgetItemUID", payItemBudgetItem.UID).OfType<ContractChangeDetail>())
                                            {
                                                foreach (var columnInfo in changedColumns)
                                                {
                                                    if (columnInfo.IsDetail)
                                                    {
                                                        // As for candidates, a PayItemID change becomes a
                                                        // BudgetItemUID update carrying this budget item's
                                                        // UID.
                                                        if (columnInfo.Column.ColumnName == "PayItemID")
                                                        {
                                                            contractChangeDetail.OnBusinessObjectUpdated("BudgetItemUID", payItemBudgetItem.UID);
                                                        }
                                                        else
                                                        {
                                                            contractChangeDetail.OnBusinessObjectUpdated(
                                                                columnInfo.Column.ColumnName,
                                                                columnInfo.Column.OldValue,
                                                                columnInfo.Column.NewValue,
                                                                true);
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
            }
        }

        /// <summary>
        /// Works out which budget items and which changes must recalculate after contract change
        /// details are created, deleted or updated. Budget items are recalculated in one batch on
        /// this factory. Changes are recalculated in a batch on the change factory.
        /// </summary>
        private void HandleContractChangeDetailsChanged(BusinessObjectsChangedEventArgs args)
        {
            Job job = args.Job;
            if (job.IsJobReady)
            {
                // Although named after changes, this list holds BudgetItemUID values. It takes
                // every created or deleted detail, plus updated details that pass the test below.
                // Because && binds tighter than ||, an update counts if ChangeStatus changed, or
                // the detail is approved, or it is rejected and QuantityChange or TotalPriceChange
                // changed. For example, an approved detail with only a description edit counts,
                // but a rejected one with the same edit does not.
                List<Guid> recalculateChangeUIDs =
                    (from e
                     in args.DeletedArgsList.OfType<BusinessObjectDeletedEventArgs>()
                     where e.DeletedObject is ContractChangeDetail
                     select ((ContractChangeDetail)e.DeletedObject).BudgetItemUID).
                     Concat(
                        from e
                        in args.CreatedArgsList.OfType<BusinessObjectCreatedEventArgs>()
                        where e.CreatedObject is ContractChangeDetail
                        select ((ContractChangeDetail)e.CreatedObject).BudgetItemUID).
                     Concat(
                        from e
                        in args.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>()
                        where
                        e.UpdatedObject is ContractChangeDetail &&
                        (e.IsChanged("ChangeStatus") || ((ContractChangeDetail)e.UpdatedObject).IsApproved ||
                         ((ContractChangeDetail)e.UpdatedObject).IsRejected &&
                         (e.IsChanged("QuantityChange") || e.IsChanged("TotalPriceChange")))
                        select ((ContractChangeDetail)e.UpdatedObject).BudgetItemUID).Distinct().ToList();

                // Collects the ChangeUID of each updated detail whose IsPayItemOwner,
                // QuantityChange or TotalPriceChange changed. The query is deferred, so it is
                // evaluated once for Any and again for the loop.
                IEnumerable<Guid> recalculateOwners =
                    (from e
                     in args.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>()
                     where
                     e.UpdatedObject is ContractChangeDetail &&
                        (e.IsChanged("IsPayItemOwner") || e.IsChanged("QuantityChange") || e.IsChanged("TotalPriceChange"))
                     select ((ContractChangeDetail)e.UpdatedObject).ChangeUID).
                    Distinct();

                if (recalculateChangeUIDs.Any())
                {
                    // Sorting by Guid makes the recalculation order fixed for a given set of UIDs.
                    recalculateChangeUIDs.Sort();
                    using (new BatchHelper(job, this))
                    {
                        foreach (Guid changeUID in recalculateChangeUIDs)
                        {
                            // Looks up by UID with a direct cast to PayItemBudgetItem. A value
                            // that is not a PayItemBudgetItem would make the cast throw.
                            PayItemBudgetItem payItemBudgetItem = GetBudgetItem(job, changeUID);
                            if (payItemBudgetItem != null)
                            {
                                // Recalculation triggered by detail changes never marks a status
                                // change.
                                payItemBudgetItem.RequestCalculation(false);
                            }
                        }
                    }
                }

                if (recalculateOwners.Any())
                {
                    ChangeFactory changeFactory = ChangeFactory.GetFactory();
                    using (new BatchHelper(job, changeFactory))
                    {
                        foreach (Guid changeUID in recalculateOwners)
                        {
                            Change change = changeFactory.GetChange(job, changeUID);
                            if (change != null)
                            {
                                // Raises an IsPayItemOwner update on the change with its current
                                // value, then asks the change to recalculate.
                                change.OnBusinessObjectUpdated("IsPayItemOwner", change.IsPayItemOwner);
                                change.RequestCalculation();
                            }
                        }
                    }
                }
            }
        }
        #endregion Handle Changes

        /// <summary>
        /// Wraps a row of column values loaded from storage into a PayItemBudgetItem that belongs
        /// to this factory.
        /// </summary>
        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new PayItemBudgetItem(job, columnValues, this);
        }

        /// <summary>
        /// There is no default budget item. New items come only from the CreateBudgetItem
        /// overloads, which supply a pay item or a candidate.
        /// </summary>
        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            return null;
        }

        /// <summary>
        /// Creates a budget item for a pay item. The CreateCommand builds the object and the
        /// GetCommand carries the PayItemUID to match on. isOriginal is passed through to the
        /// PayItemBudgetItem constructor.
        /// </summary>
        public PayItemBudgetItem CreateBudgetItem(Job job, PayItem payItem, bool isOriginal)
        {
            return (PayItemBudgetItem)
                CreateBusinessObject(job, new CreateCommand(job, payItem, isOriginal),
                                     new GetCommand(payItem));
        }

        /// <summary>
        /// Candidate overload. It takes no isOriginal flag, and its GetCommand matches on
        /// PayItemCandidateUID.
        /// </summary>
        public PayItemBudgetItem CreateBudgetItem(Job job, PayItemCandidate payItem)
        {
            return (PayItemBudgetItem)
                CreateBusinessObject(job, new CreateCommand(job, payItem),
                                     new GetCommand(payItem));
        }

        /// <summary>
        /// Holds one key column value, PayItemUID or PayItemCandidateUID, depending on the
        /// constructor used.
        /// </summary>
        protected class GetCommand : GetBusinessObjectCommand
        {
            public GetCommand(PayItem payItem)
            {
                mColumnValues["PayItemUID"] = payItem.UID;
            }

            public GetCommand(PayItemCandidate payItem)
            {
                mColumnValues["PayItemCandidateUID"] = payItem.UID;
            }
        }

        /// <summary>
        /// Holds either a pay item with its isOriginal flag or a pay item candidate, depending on
        /// the constructor used.
        /// </summary>
        protected class CreateCommand : CreateBusinessObjectCommand
        {
            private Job mJob;
            private PayItem mPayItem;
            private PayItemCandidate mPayItemCandidate;
            private bool mIsOriginal;

            public CreateCommand(Job job, PayItem payItem, bool isOriginal)
            {
                mJob = job;
                mPayItem = payItem;
                mIsOriginal = isOriginal;
            }

            public CreateCommand(Job job, PayItemCandidate payItem)
            {
                mJob = job;
                mPayItemCandidate = payItem;
            }

            /// <summary>
            /// A candidate takes precedence when it is set. Otherwise the pay item constructor is
            /// used. The factory is cast directly to PayItemBudgetItemFactory, so any other factory
            /// type would throw.
            /// </summary>
            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                if (mPayItemCandidate != null)
                {
                    return new PayItemBudgetItem(mJob, mPayItemCandidate, (PayItemBudgetItemFactory)factory);
                }
                return new PayItemBudgetItem(mJob, mPayItem, mIsOriginal, (PayItemBudgetItemFactory)factory);
            }

            /// <summary>
            /// Always true: the command asks for a new object rather than reuse of an existing one.
            /// </summary>
            public override bool IsAlwaysCreateNew
            {
                get
                {
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns null for a null pay item or when no budget item has a matching PayItemUID. If
        /// several match, the first one is returned.
        /// </summary>
        public PayItemBudgetItem GetBudgetItem(Job job, PayItem payItem)
        {
            if (payItem == null)
            {
                return null;
            }

            return GetBusinessObjects(job, "PayItemUID", payItem.UID).OfType<PayItemBudgetItem>().FirstOrDefault();
        }

        /// <summary>
        /// Same as the pay item lookup, but matches on PayItemCandidateUID.
        /// </summary>
        public PayItemBudgetItem GetBudgetItem(Job job, PayItemCandidate payItem)
        {
            if (payItem == null)
            {
                return null;
            }

            return GetBusinessObjects(job, "PayItemCandidateUID", payItem.UID).OfType<PayItemBudgetItem>().FirstOrDefault();
        }

        /// <summary>
        /// Looks up by the budget item's own UID and casts the result directly.
        /// </summary>
        public PayItemBudgetItem GetBudgetItem(Job job, Guid uid)
        {
            return (PayItemBudgetItem)GetBusinessObject(job, uid);
        }

        #region IsUsedInBudget
        /// <summary>
        /// Marks a currency or unit of measure as used when a pay item refers to it and already has
        /// a budget item, meaning its BudgetItemUID is not Guid.Empty. It only ever sets IsUsed to
        /// true, so a true set by another handler is never reset. Other object types are ignored.
        /// </summary>
        private void HandleIsUsedInBudget(IsUsedInBudgetEventArgs args)
        {
            if (args.BusinessObject is TalvoNix.UnitConversionServices.Currency)
            {
                if (PayItemFactory.GetFactory().GetBusinessObjects(args.BusinessObject.JobAttachedTo, "CurrencyUID",
                    args.BusinessObject.UID).OfType<PayItem>().Any(x => x.BudgetItemUID != Guid.Empty))
                {
                    args.IsUsed = true;
                }
            }
            else if (args.BusinessObject is TalvoNix.UnitConversionServices.UnitOfMeasure)
            {
                if (PayItemFactory.GetFactory().GetBusinessObjects(args.BusinessObject.JobAttachedTo, "UnitOfMeasureUID",
                    args.BusinessObject.UID).OfType<PayItem>().Any(x => x.BudgetItemUID != Guid.Empty))
                {
                    args.IsUsed = true;
                }
                else
                {
                    // The alternate unit is checked only when no pay item uses the unit as its
                    // main unit of measure.
                    if (PayItemFactory.GetFactory().GetBusinessObjects(args.BusinessObject.JobAttachedTo, "AlternateUnitOfMeasureUID",
                        args.BusinessObject.UID).OfType<PayItem>().Any(x => x.BudgetItemUID != Guid.Empty))
                    {
                        args.IsUsed = true;
                    }
                }
            }
        }
        #endregion IsUsedInBudget

        /// <summary>
        /// Adds a budget item to its job's pending set, creating that set the first time. Repeated
        /// requests for one item collapse into one entry, and a true flag is never lowered. For
        /// example, false then true stores true, true then false keeps true, and a single false
        /// stores false.
        /// </summary>
        internal void RequestRecalculation(PayItemBudgetItem budgetItem, bool isChangingStatus)
        {
            Dictionary<PayItemBudgetItem, bool> budgetItemsToRecalculate;
            if (!mBudgetItemsToRecalculate.TryGetValue(budgetItem.JobAttachedTo, out budgetItemsToRecalculate) || budgetItemsToRecalculate == null)
            {
                budgetItemsToRecalculate = new Dictionary<PayItemBudgetItem, bool>();
                mBudgetItemsToRecalculate[budgetItem.JobAttachedTo] = budgetItemsToRecalculate;
            }

            if (!budgetItemsToRecalculate.ContainsKey(budgetItem) || !budgetItemsToRecalculate[budgetItem])
            {
                budgetItemsToRecalculate[budgetItem] = isChangingStatus;
            }
        }

        /// <summary>
        /// Pay item columns whose changes are passed on to contract change details. The array is
        /// sorted once at type initialization, because Array.BinarySearch relies on that order.
        /// </summary>
        private static readonly string[] mPayItemToDetailColumnNames = new[]
                                                                           {
                                                                               "Description", "PayItemID",
                                                                               "UnitPrice",
                                                                               "UnitOfMeasureUID",
                                                                               "AlternateUnitOfMeasureUID",
                                                                               "CurrencyUID",
                                                                               "PayItemQuantity",
                                                                               "PayItemTotalPrice", "AccountUID",
                                                                               "UserTag1UID",
                                                                               "UserTag2UID",
                                                                               "UserTag3UID"
                                                                           }.OrderBy(s => s).ToArray();

        /// <summary>
        /// Pay item columns whose changes are passed on to the budget item. It is sorted at type
        /// initialization for the same BinarySearch reason.
        /// </summary>
        private static readonly string[] mPayItemToBudgetItemColumnNames = new[]
                                                                           {
                                                                               "Description", "PayItemID", "LineID",
                                                                               "Margin",
                                                                               "OriginalForecastQuantity",
                                                                               "OriginalPayQuantity", "QtyVariance",
                                                                               "QtyVarianceGroup",
                                                                               "QtyVariancePercentage",
                                                                               "PaymentMethodUID",
                                                                               "PriceLocked", "QuantityLocked",
                                                                               "RoundingPrecision",
                                                                               "TotalPrice", "UnitPrice",
                                                                               "UnitOfMeasureUID",
                                                                               "AlternateUnitOfMeasureUID",
                                                                               "CurrencyUID",
                                                                               "AccountUID",
                                                                               "UserTag1UID", "UserTag2UID",
                                                                               "UserTag3UID"
                                                                           }.OrderBy(s => s).ToArray();

        protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
        {
            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "15.0.0.13"))
            {
                // Snapshots the live rows of the pay item, cost item and cost item budget tables
                // from the same DataSet, skipping deleted and detached rows.
                DataRow[] payItemTable = table.DataSet.Tables[PayItemFactory.GetFactory().TableName].Rows.Cast<DataRow>().Where(r =>
                    r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached).ToArray();
                DataRow[] costItemTable = table.DataSet.Tables[CostItemFactory.GetFactory().TableName].Rows.Cast<DataRow>().Where(r =>
                    r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached).ToArray();
                DataRow[] budgetTable = table.DataSet.Tables[CostItemBudgetItemFactory.GetFactory().TableName].Rows.Cast<DataRow>().Where(r =>
                    r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached).ToArray();

                bool isPayItemLocked = job.PayItemLocked;
                // By default both quantities take the pay item's OriginalForecastQuantity. For
                // example, 120 gives 120 and 120. If the job's pay items are locked and a cost
                // item budget row is found with OriginalQuantity 100 and CurrentQuantity 110,
                // those give 100 and 110 instead.
                foreach (DataRow dr in table.Rows.Cast<DataRow>().Where(r => r.RowState != DataRowState.Deleted && r.RowState != DataRowState.Detached))
                {
                    Guid payItemUID = DataAccessManager.GetSafeDbGuid(dr["PayItemUID"]);
                    DataRow payItemRow = payItemTable.Where(r => DataAccessManager.GetSafeDbGuid(r["UID"]) == payItemUID).FirstOrDefault();
                    if (payItemRow != null)
                    {
                        double originalQuantity = DataAccessManager.GetSafeDbDouble(payItemRow["OriginalForecastQuantity"]);
                        double currentQuantity = originalQuantity;
                        if (isPayItemLocked)
                        {
                            // Finds the first cost item whose PayItemCreatorUID is this pay item.
                            // Its UID is then used to find that cost item's budget row.
                            DataRow costItemRow = costItemTable.Where(r => DataAccessManager.GetSafeDbGuid(r["PayItemCreatorUID"]) == payItemUID).FirstOrDefault();
                            if (costItemRow != null)
                            {
                                Guid costItem = DataAccessManager.GetSafeDbGuid(costItemRow["UID"]);
                                DataRow costItemQtysRow = budgetTable.Where(r =>
                                    DataAccessManager.GetSafeDbGuid(r["CostItemUID"]) == costItem).FirstOrDefault();
                                if (costItemQtysRow != null)
                                {
                                    originalQuantity = DataAccessManager.GetSafeDbDouble(costItemQtysRow["OriginalQuantity"]);
                                    currentQuantity = DataAccessManager.GetSafeDbDouble(costItemQtysRow["CurrentQuantity"]);
                                }
                            }
                        }

                        dr["OriginalTakeOffQuantity"] = originalQuantity;
                        dr["CurrentTakeOffQuantity"] = currentQuantity;
                    }
                }
            }
        }
    }
}
