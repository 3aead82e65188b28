/*
 * Keeps one AccountBudgetItem per Account in each job and keeps those items in step with accounts
 * and budget change details. A single static instance subscribes, after a job loads, to change
 * events from the account and budget change detail factories, and removes those subscriptions when
 * the job closes. Deleted accounts lose their budget item, new accounts get one once the original
 * budget is established, and relevant account column changes are forwarded to the budget item or
 * its change details. Recalculations are queued per job in a sorted list and run in
 * EndBatchOperationEx.
 */
using TalvoNix.CostItemServices;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace TalvoNix.PayItemServices.Budget
{
    /// <summary>
    /// Factory for the BudgetItem business object.
    /// </summary>
    public class AccountBudgetItemFactory : TalvoNix.JobServices.BusinessObjectFactory, TalvoNix.DataFoundationServices.IAccountBudgetItemFactory, TalvoNix.JobServices.ICloudObsoleteFactory
    {
        /// <summary>
        /// The constructor is private, so this is the factory's only instance, and its
        /// constructor's event subscription happens exactly once.
        /// </summary>
        private static readonly AccountBudgetItemFactory mInstance = new AccountBudgetItemFactory();
        /// <summary>
        /// Account columns whose changes are pushed to every BudgetChangeDetail of that account.
        /// The array is sorted because HandleAccountsChanged looks names up with
        /// Array.BinarySearch, which gives wrong answers on unsorted input.
        /// </summary>
        private static readonly string[] mDetailColumnNames = new string[]
        {
            // From Account
            "WbsCode", "PhaseCode", "Description", "HiddenSort", "AccountUID", "UnitOfMeasureUID", "AlternateUnitOfMeasureUID", "CurrencyUID"
        }.OrderBy(s => s).ToArray();
        /// <summary>
        /// Account columns whose changes are pushed to the account's budget item itself. It is
        /// sorted for the same binary search; all three names also appear in mDetailColumnNames, so
        /// such a change goes to both targets.
        /// </summary>
        private static readonly string[] mBudgetItemColumnNames = new string[]
        {
            // From Detail
            "UnitOfMeasureUID", "AlternateUnitOfMeasureUID", "CurrencyUID"
        }.OrderBy(s => s).ToArray();
        /// <summary>
        /// Per-job queue of budget items waiting for recalculation. Each list is kept sorted so
        /// RequestRecalculation can binary-search it and skip duplicates, which relies on
        /// AccountBudgetItem being comparable for ArrayList.Sort and BinarySearch.
        /// </summary>
        private Dictionary<Job, ArrayList> mBudgetItemsToRecalculate = new Dictionary<Job, ArrayList>();
        /// <summary>
        /// Initializes the factory.
        /// </summary>
        public static void Initialize()
        {
            // Passes a prototype item and the name string to the base factory's Init.
            mInstance.Init(new AccountBudgetItem(), "AccountBudgetItems");
        }

        private AccountBudgetItemFactory()
        {
            // The handler is attached to a static event once for the process and serves every job;
            // it is never detached.
            BusinessObjectFactory.IsUsedInBudget += HandleIsUsedInBudget;
        }

        /// <summary>
        /// Gets an instance of AccountBudgetItemFactory.
        /// </summary>
        /// <returns>An instance of AccountBudgetItemFactory</returns>
        public static AccountBudgetItemFactory GetFactory()
        {
            return mInstance;
        }

        /// <inheritdoc />
        public override void HandleJobClosing(Job job)
        {
            // Drops any queued recalculations so the dictionary keeps no entry for a closed job.
            mBudgetItemsToRecalculate.Remove(job);

            // Undoes the two subscriptions made in PostJobLoaded.
            BudgetChangeDetailFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(job, HandleBudgetChangeDetailsChanged);
            AccountFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(job, HandleAccountsChanged);

            base.HandleJobClosing(job);
        }

        /// <inheritdoc />
        public override void PostJobLoaded(Job job)
        {
            // Relinks each account to its budget item by writing BudgetItemUID, which
            // HandleIsUsedInBudget later tests against Guid.Empty. The writes are grouped in one
            // batch on the account factory.
            if (job.IsOriginalBudgetEstablished)
            {
                using (new BatchHelper(job, AccountFactory.GetFactory()))
                {
                    foreach (AccountBudgetItem budgetItem in base.GetBusinessObjects(job).OfType<AccountBudgetItem>())
                    {
                        budgetItem.Account.BudgetItemUID = budgetItem.UID;
                    }
                }
            }
            base.PostJobLoaded(job);

            // Subscriptions are made only after the relinking loop, so the BudgetItemUID writes
            // above do not reach HandleAccountsChanged for this job.
            BudgetChangeDetailFactory.GetFactory().AddBusinessObjectsChangedEventHandler(job, HandleBudgetChangeDetailsChanged);
            AccountFactory.GetFactory().AddBusinessObjectsChangedEventHandler(job, HandleAccountsChanged);
        }

        /// <inheritdoc />
        public override void HandleJobReady(Job job)
        {
            // Read before base.HandleJobReady runs.
            string origVer = job.OriginalVersionNumber;
            bool isUpgrading = BusinessObjectManager.Instance.IsJobUpgrading(job.Code);

            if (isUpgrading)
            {
                RequestRecalculation(job);
            }

            base.HandleJobReady(job);

            if (!isUpgrading && UtilityServices.Configuration.BidBuildVersion.IsVersionOlder(origVer, "12.1.0.3"))
            {
                RequestRecalculation(job);
            }
        }

        /// <inheritdoc />
        protected override void EndBatchOperationEx(Job job)
        {
            ArrayList budgetItems;
            // A missing or null entry means nothing is pending for this job.
            if (mBudgetItemsToRecalculate.TryGetValue(job, out budgetItems) && budgetItems != null)
            {
                // Items are recalculated in descending sort order because the loop runs from the
                // last index down. Employment changes from the calculation are grouped in the same
                // batch.
                budgetItems.Sort();
                using (new BatchHelper(job, this, EmploymentFactory.GetFactory()))
                {
                    for (int i = budgetItems.Count - 1; i >= 0; i--)
                    {
                        ((AccountBudgetItem)budgetItems[i]).RequestCalculation(false);
                    }
                }
                // Clearing rather than removing keeps the list in the dictionary, so later
                // requests reuse it.
                budgetItems.Clear();
            }
        }

        /// <inheritdoc />
        public override bool IsAllowedToCloneRelation(Job job, BusinessObject bo, BusinessObject existingParent, string columnName)
        {
            // A cloned budget item never copies its account or parent link; every other column is
            // left to the base rule.
            if (columnName == "AccountUID" || columnName == "ParentUID")
            {
                return false;
            }
            return base.IsAllowedToCloneRelation(job, bo, existingParent, columnName);
        }

        private void HandleAccountsChanged(BusinessObjectsChangedEventArgs args)
        {
            Job job = args.Job;
            // Account events are ignored until the job is ready, so changes made while loading do
            // nothing here.
            if (job.IsJobReady)
            {
                if (args.DeletedArgsList.Count > 0)
                {
                    // Deleting a budget item can affect change details, so both factories share
                    // the batch.
                    using (new BatchHelper(job, this, BudgetChangeDetailFactory.GetFactory()))
                    {
                        foreach (BusinessObjectDeletedEventArgs e in args.DeletedArgsList.OfType<BusinessObjectDeletedEventArgs>())
                        {
                            Account account = e.DeletedObject as Account;
                            if (account != null)
                            {
                                AccountBudgetItem budgetItem = GetBudgetItem(job, account);
                                if (budgetItem != null)
                                {
                                    budgetItem.Delete();
                                }
                            }
                        }
                    }
                }

                // Items for new accounts are created only after the original budget is
                // established. Accounts already deleted are skipped, and the rest are handled in
                // HiddenSort order, so items are created in that order.
                if (args.CreatedArgsList.Count > 0 && job.IsOriginalBudgetEstablished)
                {
                    using (new BatchHelper(job, this, AccountFactory.GetFactory()))
                    {
                        foreach (Account account in args.CreatedArgsList.OfType<BusinessObjectCreatedEventArgs>().Select(e => e.CreatedObject as Account).Where(ci => ci != null && !ci.IsDeleted).OrderBy(ci => ci.HiddenSort))
                        {
                            // The existence check keeps an account from getting a second budget
                            // item.
                            if (GetBudgetItem(job, account) == null)
                            {
                                CreateBudgetItem(job, account, false);
                                account.OnBudgetUpdated(true, true);
                            }
                        }
                    }
                }

                {
                    if (args.UpdatedArgsList.Count > 0)
                    {
                        BudgetChangeDetailFactory bcdFactory = BudgetChangeDetailFactory.GetFactory();
                        using (new BatchHelper(job, this, bcdFactory))
                        {
                            foreach (BusinessObjectUpdatedEventArgs e in args.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>())
                            {
                                Account account = e.UpdatedObject as Account;
                                if (account != null && !account.IsDeleted)
                                {
                                    // Keeps only changed columns that matter here. For example, a
                                    // change to CurrencyUID and to Notes yields one entry for
                                    // CurrencyUID, flagged as both budget item and detail because
                                    // the name is in both arrays, while Notes matches nothing and
                                    // is dropped. BinarySearch returns a negative number when the
                                    // name is absent, hence the > -1 test. The query is lazy and
                                    // is re-run by each Any and Where below.
                                    var cols = e.Columns.OfType<BusinessObjectUpdatedEventArgs.Column>().Where(column => column.IsChanged)
                                        .Select(column => new { Column = column, IsCode = column.ColumnName == "Code", IsParent = column.ColumnName == "ParentUID", IsBudgetItem = (Array.BinarySearch(mBudgetItemColumnNames, column.ColumnName) > -1), IsDetail = (Array.BinarySearch(mDetailColumnNames, column.ColumnName) > -1) })
                                        .Where(x => x.IsCode || x.IsParent || x.IsBudgetItem || x.IsDetail);

                                    if (cols.Any())
                                    {
                                        AccountBudgetItem budgetItem = GetBudgetItem(job, account);
                                        if (budgetItem != null && !budgetItem.IsDeleted)
                                        {
                                            // A code change only queues the item; the work happens
                                            // when the batch ends.
                                            if (cols.Any(c => c.IsCode))
                                            {
                                                RequestRecalculation(budgetItem);
                                            }

                                            if (cols.Any(c => c.IsParent))
                                            {
                                                // The budget item follows the account's new parent.
                                                // If that parent is deleted, the item's parent is
                                                // left as it was; if the account has no Account
                                                // parent, the item's parent is cleared.
                                                // GetBudgetItem may return null, which also clears
                                                // it.
                                                Account parent = account.Parent as Account;
                                                if (parent != null)
                                                {
                                                    if (!parent.IsDeleted)
                                                    {
                                                        budgetItem.Parent = GetBudgetItem(job, parent);
                                                    }
                                                }
                                                else
                                                {
                                                    budgetItem.Parent = null;
                                                }
                                            }

                                            foreach (var col in cols.Where(c => c.IsBudgetItem))
                                            {
                                                budgetItem.OnBusinessObjectUpdated(col.Column.ColumnName, col.Column.OldValue, col.Column.NewValue, false);
                                            }

                                            if (cols.Any(c => c.IsDetail))
                                            {
                                                // Every change detail that references this account
                                                // receives every changed detail column.
                                                foreach (BudgetChangeDetail bciDetail in bcdFactory.GetBusinessObjects(job, "AccountUID", account.UID).OfType<BudgetChangeDetail>())
                                                {
                                                    foreach (var col in cols.Where(c => c.IsDetail))
                                                    {
                                                        bciDetail.OnBusinessObjectUpdated(col.Column.ColumnName, col.Column.OldValue, col.Column.NewValue, true);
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

        private void HandleBudgetChangeDetailsChanged(BusinessObjectsChangedEventArgs args)
        {
            Job job = args.Job;
            if (job.IsJobReady)
            {
                // Collects the budget item UIDs of details that were deleted, created or updated.
                // Because && binds tighter than ||, an update counts when ChangeStatus changed, or
                // the detail is approved (whatever changed), or it is rejected and a quantity,
                // man-hour or total change was edited. Distinct leaves one UID per budget item.
                var updated = args.DeletedArgsList.OfType<BusinessObjectDeletedEventArgs>().Where(e => e.DeletedObject is BudgetChangeDetail).Select(e => ((BudgetChangeDetail)e.DeletedObject).AccountBudgetItemUID)
                    .Concat(args.CreatedArgsList.OfType<BusinessObjectCreatedEventArgs>().Where(e => e.CreatedObject is BudgetChangeDetail).Select(e => ((BudgetChangeDetail)e.CreatedObject).AccountBudgetItemUID))
                    .Concat(args.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>()
                            .Where(e => e.UpdatedObject is BudgetChangeDetail && (e.IsChanged("ChangeStatus") || ((BudgetChangeDetail)e.UpdatedObject).IsApproved || ((BudgetChangeDetail)e.UpdatedObject).IsRejected && (e.IsChanged("QuantityChange") || e.IsChanged("ManHourChange") || e.IsChanged("TotalBudgetChange"))))
                            .Select(e => ((BudgetChangeDetail)e.UpdatedObject).AccountBudgetItemUID)).Distinct().ToList();

                if (updated.Any())
                {
                    // Sorting the Guids gives a fixed order of calculation.
                    updated.Sort();
                    using (new BatchHelper(job, this))
                    {
                        foreach (Guid uid in updated)
                        {
                            // A UID with no matching item in this factory is skipped.
                            AccountBudgetItem budgetItem = GetBudgetItem(job, uid);
                            if (budgetItem != null)
                            {
                                budgetItem.RequestCalculation();
                            }
                        }
                    }
                }
            }
        }

        /// <inheritdoc />
        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            // Rebuilds an item that already exists from its stored column values.
            return new AccountBudgetItem(job, columnValues, this);
        }

        /// <inheritdoc />
        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            // No default item is offered; budget items come only from CreateBudgetItem, which
            // needs an account.
            return null;
        }

        /// <summary>
        /// Create and insert a default BudgetItem into a job if a matching BudgetItem doesn't already exist.
        /// </summary>
        /// <param name="job">The job to add the default BudgetItem to</param>
        /// <param name="account">The related account.</param>
        /// <param name="isOriginal">Whether the item is original</param>
        /// <returns>The new BudgetItem, or an existing one if one already exists.</returns>
        public AccountBudgetItem CreateBudgetItem(Job job, Account account, bool isOriginal)
        {
            // GetCommand keys the lookup on the account's UID, and CreateCommand builds the new
            // item from the job, account and original flag.
            return (AccountBudgetItem)CreateBusinessObject(job, new CreateCommand(job, account, isOriginal), new GetCommand(account));
        }

        /// <inheritdoc />
        public IAccountBudgetItem GetIAccountBudgetItem(Job job, Account account)
        {
            return GetBudgetItem(job, account);
        }

        /// <summary>
        /// Gets an account budget item
        /// </summary>
        public AccountBudgetItem GetBudgetItem(Job job, Account account)
        {
            // Looks up by the AccountUID column, so account must not be null.
            return (AccountBudgetItem)GetBusinessObject(job, "AccountUID", account.UID);
        }

        /// <summary>
        /// Gets an account budget item
        /// </summary>
        public AccountBudgetItem GetBudgetItem(Job job, Guid uid)
        {
            // Looks up by the budget item's own UID.
            return (AccountBudgetItem)GetBusinessObject(job, uid);
        }

        private void HandleIsUsedInBudget(IsUsedInBudgetEventArgs args)
        {
            // A currency or unit of measure counts as used in the budget when some account
            // referencing it has a non-empty BudgetItemUID. The handler only ever sets IsUsed to
            // true, so a true result from another handler is never overwritten.
            if (args.BusinessObject is UnitConversionServices.Currency)
            {
                if (AccountFactory.GetFactory().GetBusinessObjects(args.BusinessObject.JobAttachedTo, "CurrencyUID", args.BusinessObject.UID).OfType<Account>().Any(x => x.BudgetItemUID != Guid.Empty))
                {
                    args.IsUsed = true;
                }
            }
            else if (args.BusinessObject is UnitConversionServices.UnitOfMeasure)
            {
                // A unit of measure is checked against both the primary and the alternate unit
                // columns.
                if (AccountFactory.GetFactory().GetBusinessObjects(args.BusinessObject.JobAttachedTo, "UnitOfMeasureUID", args.BusinessObject.UID).OfType<Account>().Any(x => x.BudgetItemUID != Guid.Empty))
                {
                    args.IsUsed = true;
                }
                else if (AccountFactory.GetFactory().GetBusinessObjects(args.BusinessObject.JobAttachedTo, "AlternateUnitOfMeasureUID", args.BusinessObject.UID).OfType<Account>().Any(x => x.BudgetItemUID != Guid.Empty))
                {
                    args.IsUsed = true;
                }
            }
        }

        internal void RequestRecalculation(Job job)
        {
            // A null predicate selects every budget item in the job.
            RequestRecalculation(job, null);
        }

        internal void RequestRecalculation(Job job, Func<AccountBudgetItem, bool> predicate)
        {
            // Sorted so that later binary-search inserts in
            // RequestRecalculation(AccountBudgetItem) stay correct.
            ArrayList pendingBudgetItems = new ArrayList(base.GetBusinessObjects(job).OfType<AccountBudgetItem>().Where(bi => predicate == null || predicate(bi)).ToList());
            pendingBudgetItems.Sort();
            // We need to cause unsaved structural changes on Employment in order to have the calculation refreshed after budget items are recalculated
            using (new BatchHelper(job, this, EmploymentFactory.GetFactory()))
            {
                // Replaces any list already queued for the job, so earlier entries that fail the
                // predicate are dropped.
                mBudgetItemsToRecalculate[job] = pendingBudgetItems;
            }
        }

        /// <inheritdoc cref="AccountBudgetItem.RequestCalculation" />
        public void RequestRecalculation(AccountBudgetItem budgetItem)
        {
            // The job the item belongs to picks which queue it joins.
            Job job = budgetItem.JobAttachedTo;
            ArrayList pendingBudgetItems;
            // If we don't have any pending calculations, or null, then we need to hook up the objects
            if (!mBudgetItemsToRecalculate.TryGetValue(job, out pendingBudgetItems) || pendingBudgetItems == null)
            {
                pendingBudgetItems = new ArrayList();
                mBudgetItemsToRecalculate[job] = pendingBudgetItems;
            }
            // Optimize so that we only queue the object up once.
            int index = pendingBudgetItems.BinarySearch(budgetItem);
            // If this budget item already exists, then silently ignore.
            // Use a binsearch implementation of SortedList so that we can iterate over the budget items in order
            if (index < 0)
            {
                // BinarySearch returns the bitwise complement of the insertion point when the item
                // is absent. For example, with [A, C] a search for B returns ~1, which is -2;
                // ~(-2) is 1, so B goes between A and C and the list stays sorted.
                pendingBudgetItems.Insert(~index, budgetItem);
            }
        }

        /// <summary>
        /// Finds an existing budget item by the account it belongs to.
        /// </summary>
        protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
        {
            public GetCommand(Account account)
            {
                mColumnValues["AccountUID"] = account.UID;
            }
        }

        /// <summary>
        /// Holds the arguments until the base factory calls NewBusinessObject, which builds the
        /// item and casts the factory back to this type.
        /// </summary>
        protected class CreateCommand : BusinessObjectFactory.CreateBusinessObjectCommand
        {
            private Job mJob;
            private Account mAccount;
            private bool mIsOriginal;

            public CreateCommand(Job job, Account account, bool isOriginal)
            {
                mJob = job;
                mAccount = account;
                mIsOriginal = isOriginal;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new AccountBudgetItem(mJob, mAccount, mIsOriginal, (AccountBudgetItemFactory)factory);
            }

            public override bool IsAlwaysCreateNew
            {
                get { return true; }
            }
        }
    }
}
