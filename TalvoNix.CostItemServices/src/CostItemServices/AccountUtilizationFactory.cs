/*
 * Keeps one AccountUtilization for each account that is used by the CBS or has tracking progress,
 * plus one for work with no account, and computes account quantities for AccountFactory. The
 * single shared instance hooks AccountFactory's quantity event in its constructor, and Initialize
 * hooks modified-job-state loading. Refresh queues RefreshWork through the request manager.
 * RefreshWork runs as one batch over four factories: it matches utilizations to accounts, deletes
 * those left over, links parents and refreshes each one. HandleCalculateAccountQuantity adds up
 * employment, fuel, cost item and child-account quantities for an account's primary or secondary
 * quantity column.
 */
namespace TalvoNix.CostItemServices {

    using System;
    using JetBrains.Annotations;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using TalvoNix.CostItemServices.BenchmarkServices;
    using TalvoNix.CostItemServices.GUI;
    using TalvoNix.DataFoundationServices;
    using TalvoNix.JobServices;
    using TalvoNix.JobServices.BenchmarkServices;
    using TalvoNix.JobServices.GUI;
    using TalvoNix.ResourceServices;
    using TalvoNix.UnitConversionServices;
    using TalvoNix.UtilityServices.Configuration;

    public class AccountUtilizationFactory : BusinessObjectFactory, ILockedFactory {

        //Factory
        private static readonly AccountUtilizationFactory mInstance = new AccountUtilizationFactory();

        /// <summary>
        /// Registers the factory with a template object and table name, builds the column index
        /// caches, then subscribes so that utilizations are rebuilt before a modified job state is
        /// created.
        /// </summary>
        [UsedImplicitly]
        public static void Initialize() {
            mInstance.Init(new AccountUtilization(), "AccountUtilizations");
            AccountUtilization.InitColumnIndexCaches();
            ModifiedJobStateLoader.BeforeModifiedJobStateCreated += HandleBeforeModifiedJobStateCreated;
        }

        /// <summary>
        /// Calls RefreshWork directly instead of queuing it, so the work is done before the state
        /// is built. Nothing runs for new users, jobs not yet loaded or bid master jobs, and this
        /// call never computes all cost categories or pay costs.
        /// </summary>
        private static void HandleBeforeModifiedJobStateCreated(Job job, ModifiedJobState state,
            bool isForNewUser) {
            if (!isForNewUser && job.IsLoaded && !job.IsBidMaster) {
                mInstance.RefreshWork(job, false, false);
            }
        }

        /// <summary>
        /// Builds a flat array of pairs: the field name, then its clean caption. For example,
        /// fields A and B give [A, captionA, B, captionB]. The same list is cleared and reused for
        /// the Y axis.
        /// </summary>
        internal void AddLocalizedBenchmarkValues() {
            var localizedValues = new List<string>();
            foreach (var value in BenchmarkSettingsHelper.GetXAxisFields()) {
                localizedValues.Add(value);
                localizedValues.Add(AccountDataPointFactory.GetFactory().GetColumnInfo(value).CleanCaption);
            }

            AddLocalizedColumnValues(AccountDataPoint.BenchmarkXAxisField, localizedValues.ToArray());

            localizedValues.Clear();
            foreach (var value in BenchmarkSettingsHelper.GetYAxisFields()) {
                localizedValues.Add(value);
                localizedValues.Add(AccountDataPointFactory.GetFactory().GetColumnInfo(value).CleanCaption);
            }

            AddLocalizedColumnValues(AccountDataPoint.BenchmarkYAxisField, localizedValues.ToArray());
        }

        /// <summary>
        /// Only mInstance is ever built through this private constructor, so the quantity handler
        /// is attached once.
        /// </summary>
        private AccountUtilizationFactory() {
            AccountFactory.GetFactory().CalculateAccountQuantity += HandleCalculateAccountQuantity;
        }

        public static AccountUtilizationFactory GetFactory() {
            return mInstance;
        }

        public override Type GetRegisterDialogType() {
            return typeof(AccountUtilizationRegisterDialog);
        }

        /// <summary>
        /// User tags for utilizations are handled by the account factory.
        /// </summary>
        public override BusinessObjectFactory FactoryForUserTags {
            get { return AccountFactory.GetFactory(); }
        }

        public override bool IsExcelLinkingAllowed {
            get { return false; }
        }

        public override bool HasDisplayLevels {
            get { return true; }
        }

        protected override BusinessObjectFactoryActionConsumer CreateActionConsumer() {
            return new AccountUtilizationFactoryConsumer(this);
        }

        /// <summary>
        /// Returning null means no utilization is created by default for a job.
        /// </summary>
        protected override BusinessObject CreateDefaultBusinessObject(Job job) {
            // no default AccountUtilizations
            return null;
        }

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues) {
            return new AccountUtilization(job, columnValues, this);
        }

        /// <summary>
        /// GetCommand matches on the account UID, and CreateCommand builds the object. A null
        /// account creates the unassigned utilization, whose account UID is Guid.Empty.
        /// </summary>
        public AccountUtilization CreateAccountUtilization(Job job, Account account) {
            return (AccountUtilization) CreateBusinessObject(job, new CreateCommand(job, account), new GetCommand(account));
        }

        public AccountUtilization GetAccountUtilization(Job job, Guid UID) {
            return (AccountUtilization) GetBusinessObject(job, UID);
        }

        public AccountUtilization GetAccountUtilization(Job job, Account account) {
            return (AccountUtilization) GetBusinessObject(job, AccountUtilization.AccountUIDColumnName,
                account.UID);
        }

        /// <summary>
        /// The unassigned utilization is the row whose account UID column holds Guid.Empty.
        /// </summary>
        public AccountUtilization GetAccountUtilizationUnassigned(Job job) {
            return (AccountUtilization) GetBusinessObject(job, AccountUtilization.AccountUIDColumnName,
                Guid.Empty);
        }

        /// <summary>
        /// Keeps the unassigned utilization and those whose account is utilized by the CBS
        /// recursively. Utilizations kept by RefreshWork only because of tracking progress are left
        /// out here.
        /// </summary>
        public ArrayList GetDisplayedAccountUtilizations(Job job) {
            return new ArrayList(GetBusinessObjects(job).OfType<AccountUtilization>()
                .Where(au => au.Account == null || au.Account.IsUtilizedByCbsRecursive).ToList());
        }

        /// <summary>
        /// These lifecycle overrides only pass the call on to the base factory.
        /// </summary>
        protected override void BeginBatchOperationEx(Job job) {
            base.BeginBatchOperationEx(job);
        }

        protected override void EndBatchOperationEx(Job job) {
            base.EndBatchOperationEx(job);
        }

        protected override void HandleJobLoadedEx(Job job, CompleteJobState jobState) {
            base.HandleJobLoadedEx(job, jobState);
        }

        public override void PostJobLoaded(Job job) {
            base.PostJobLoaded(job);
        }

        public override void HandlePostJobReady(Job job) {
            base.HandlePostJobReady(job);
        }

        public override void HandleJobClosing(Job job) {
            base.HandleJobClosing(job);
        }

        /// <summary>
        /// A column of this factory that has a dynamic caption and no stored index (-1) counts as
        /// consuming captions from AccountFactory for the same column name.
        /// </summary>
        protected override bool IsCaptionConsumer(BusinessObjectFactory providerFactory,
            string providerColumnName) {
            if (providerFactory == AccountFactory.GetFactory() && providerColumnName != null) {
                var cInfo = GetColumnInfo(providerColumnName);
                // When cInfo is null the comparison is false, so IsCaptionDynamic is never read on
                // null.
                if (cInfo?.mIndex == -1 && cInfo.IsCaptionDynamic) {
                    return true;
                }
            }

            return base.IsCaptionConsumer(providerFactory, providerColumnName);
        }

        /// <summary>
        /// Follows the same rule as IsCaptionConsumer: dynamic, unindexed columns take their
        /// caption from the account factory.
        /// </summary>
        public override string GetCaption(Job job, string columnName) {
            var cInfo = GetColumnInfo(columnName);
            if (cInfo?.mIndex == -1 && cInfo.IsCaptionDynamic) {
                return AccountFactory.GetFactory().GetCaption(job, columnName);
            }

            return base.GetCaption(job, columnName);
        }

        /// <summary>
        /// Indexed captions always come from the cost item factory, whatever this factory's columns
        /// hold.
        /// </summary>
        public override string GetCaption(Job job, string baseColumnName, int index) {
            return CostItemFactory.GetFactory().GetCaption(job, baseColumnName, index);
        }

        /// <summary>
        /// The benchmark axis columns offer the helper's field lists as their choices. All other
        /// columns use the base lookup.
        /// </summary>
        protected override object[] GetPredefinedValuesInternal(string columnName) {
            if (columnName == AccountDataPoint.BenchmarkXAxisField) {
                return BenchmarkSettingsHelper.GetXAxisFields();
            }

            if (columnName == AccountDataPoint.BenchmarkYAxisField) {
                return BenchmarkSettingsHelper.GetYAxisFields();
            }

            return base.GetPredefinedValuesInternal(columnName);
        }

        /// <summary>
        /// For data saved before the checked version, copies the single legacy job filter override
        /// into the AsEstimated and/or AsBuilt column. Each copy happens only when that side's data
        /// source is one of the two data warehouse sources. For example, a warehouse AsEstimated
        /// source with another AsBuilt source copies only into AsEstimated. The target columns must
        /// exist, because assigning an unknown DataRow column throws.
        /// </summary>
        protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease,
            DataTable table) {
            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "18.3.0.0")) {
                var useCostItemDataAsEstimated = job.BenchmarkDataSourceAsEstimated ==
                                                 BenchmarkSettingsHelper.DataSource.DATA_WAREHOUSE ||
                                                 job.BenchmarkDataSourceAsEstimated ==
                                                 BenchmarkSettingsHelper.DataSource.HD_DATA_WAREHOUSE;
                var useCostItemDataAsBuilt = job.BenchmarkDataSourceAsBuilt ==
                                             BenchmarkSettingsHelper.DataSource.DATA_WAREHOUSE ||
                                             job.BenchmarkDataSourceAsBuilt ==
                                             BenchmarkSettingsHelper.DataSource.HD_DATA_WAREHOUSE;
                if (table.Columns.Contains("BenchmarkJobFilterOverride")) {
                    foreach (DataRow row in table.Rows) {
                        if (useCostItemDataAsEstimated) {
                            row["BenchmarkJobFilterOverrideAsEstimated"] = row["BenchmarkJobFilterOverride"];
                        }

                        if (useCostItemDataAsBuilt) {
                            row["BenchmarkJobFilterOverrideAsBuilt"] = row["BenchmarkJobFilterOverride"];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Refreshes without computing all cost categories or pay costs.
        /// </summary>
        public void Refresh(Job job) {
            Refresh(job, false, false);
        }

        /// <summary>
        /// One flag drives both calculations.
        /// </summary>
        public void Refresh(Job job, bool calculatePayCostsAndAllCostCategories) {
            Refresh(job, calculatePayCostsAndAllCostCategories, calculatePayCostsAndAllCostCategories);
        }

        /// <summary>
        /// The work is queued rather than run here. The request manager calls RefreshWork by name
        /// with the job and both flags, so the method's name and parameter order must match these
        /// arguments.
        /// </summary>
        public void Refresh(Job job, bool calculateAllCostCategories, bool calculatePayCosts) {
            BusinessObjectRequestManager.RequestWork(new[] {job}, this, nameof(RefreshWork), null, job,
                calculateAllCostCategories, calculatePayCosts);
        }

        /// <summary>
        /// True only while RefreshWork runs, and reset in its finally block even if the work
        /// throws.
        /// </summary>
        internal bool IsRefreshing { get; private set; }

        public void RefreshWork(Job job, bool calculateAllCostCategories, bool calculatePayCosts) {
            try {
                IsRefreshing = true;
                // Turns off progress display for the deletions below; the finally block turns it
                // back on.
                ShowDeleteProgress = false;
                // The batch spans accounts, utilizations and both child utilization factories, so
                // changes made in all four are grouped until the using block ends.
                using (new BatchHelper(job, AccountFactory.GetFactory(), GetFactory(),
                           AccountCostItemUtilizationFactory.GetFactory(), AccountEmploymentUtilizationFactory.GetFactory())) {
                    // Starts with every existing utilization. Each one matched to an account, plus
                    // the unassigned one, is removed from the set, and whatever remains is
                    // deleted.
                    var accountUtilizationsLeftover = new LinkedHashSet<AccountUtilization>(GetBusinessObjects(job).OfType<AccountUtilization>());

                    // Has to run before the filter below, which reads IsUtilizedByCbsRecursive.
                    AccountFactory.GetFactory().RefreshIsUtilized(job);

                    // ToList takes a snapshot of the matching accounts before any utilizations are
                    // created in the loop.
                    foreach (var account in AccountFactory.GetFactory().GetBusinessObjects(job).OfType<Account>()
                        .Where(x => x.IsUtilizedByCbsRecursive || x.HasTrackingProgressRecordedRecursive).ToList()) {
                        var au = GetAccountUtilization(job, account);

                        if (au != null) {
                            accountUtilizationsLeftover.Remove(au);
                            continue;
                        }

                        // Accounts that had no utilization get a new one. New ones were never in
                        // the leftover set, so they are not deleted.
                        au = CreateAccountUtilization(job, account);
                    }

                    // The unassigned utilization is made sure to exist so that the refresh can
                    // give it cost item utilizations. The end of the block removes it again if it
                    // has none.
                    var auUnassigned = GetAccountUtilizationUnassigned(job);
                    if (auUnassigned == null) {
                        auUnassigned = CreateAccountUtilization(job, null);
                    } else {
                        accountUtilizationsLeftover.Remove(auUnassigned);
                    }

                    DeleteBusinessObjects(job, new ArrayList(accountUtilizationsLeftover.ToArray()), false, true);

                    // This is a deferred query ordered by Code, descending. Each foreach below
                    // enumerates it again, so both loops see the set as it stands after the
                    // deletions above.
                    var accountUtilizations =
                        GetBusinessObjects(job).OfType<AccountUtilization>()
                            .OrderByDescending(x => x.Code);
                    
                    foreach (var accountUtilization in accountUtilizations) {
                        var account = accountUtilization.Account;
                        // A utilization whose account has no Account parent, including the
                        // unassigned one, gets Guid.Empty. Otherwise the parent account must have
                        // its own utilization, or reading .UID on a null result throws.
                        var parentAccount = account?.Parent as Account;
                        accountUtilization.ParentUID = parentAccount == null
                            ? Guid.Empty
                            : GetAccountUtilization(job, parentAccount).UID;
                    }

                    foreach (var accountUtilization in accountUtilizations) {
                        accountUtilization.Refresh(calculateAllCostCategories, calculatePayCosts);
                    }

                    // Drops the unassigned utilization when nothing ended up under it after the
                    // refresh.
                    if (auUnassigned.CostItemUtilizations.Length == 0) {
                        auUnassigned.Delete(null, true);
                    }
                }
            } finally {
                ShowDeleteProgress = true;
                IsRefreshing = false;
            }
        }

        /// <summary>
        /// Returns zero when the account has no unit of measure. Contributions whose unit cannot
        /// add into the account's unit are skipped and set hasMismatchedUnits. Column names other
        /// than the primary and secondary quantity columns add nothing.
        /// </summary>
        private Quantity HandleCalculateAccountQuantity(Account account, UnitOfMeasure accountUnitOfMeasure,
            string accountQuantityColumnName, out bool hasMismatchedUnits) {
            hasMismatchedUnits = false;
            var job = account.JobAttachedTo;
            // The secondary column gets a SecondaryQuantity starting at a stored 0. Any other
            // column gets a plain Quantity for the account.
            Quantity quantity = accountQuantityColumnName == Account.SecondaryQuantityColumnName
                ? new SecondaryQuantity(account, 0d, ViewDependentValueType.Stored, accountQuantityColumnName)
                : new Quantity(account);
            if (accountUnitOfMeasure != null) {
                var accountUnitOfMeasureUID = accountUnitOfMeasure.UID;
                var accountMeasurementTypeUid = accountUnitOfMeasure.MeasurementTypeUID;
                var isValidMeasurementType = accountUnitOfMeasure.MeasurementType.IsUnit;
                var au = GetAccountUtilization(job, account);
                // Starts as the cost items whose default account is this one. The employment loop
                // below inserts more cost items whose utilization marks them as contributors.
                var cis = new ArrayList(
                    CostItemFactory.GetFactory().GetBusinessObjects(job, CostItem.DefaultAccountUIDColumnName, account.UID));
                // Holds employments assigned to this account directly, plus resource employments
                // of those cost items that have no account and are not dependent.
                var emps = new ArrayList(
                    EmploymentFactory.GetFactory().GetBusinessObjects(job, Employment.AccountUIDColumnName,
                        account.UID));
                foreach (var c in cis.Cast<CostItem>()) {
                    foreach (Employment e in c.Employments.OfType<ResourceEmployment>().Where(x => x.AccountUID == Guid.Empty && !x.IsDependentEmployment)) {
                        emps.Add(e);
                    }
                }

                // Employments that use this account as their fuel account; they add fuel quantity
                // only to the primary quantity column.
                var autoAccountEmps =
                    new ArrayList(EmploymentFactory.GetFactory().GetBusinessObjects(job, Employment.FuelAccountUIDColumnName,account.UID));
                
                // Only employments of cost items that are not suspended and belong to the CBS
                // count.
                foreach (Employment e in emps) {
                    var ci = e.CostItem;
                    if (!ci.IsSuspended && ci.IsCBSItem) {
                        var acu = AccountCostItemUtilizationFactory.GetFactory().GetAccountCostItemUtilization(
                            job, au, ci);
                        var aem = AccountEmploymentUtilizationFactory.GetFactory().GetAccountEmploymentUtilization(
                            job, acu, e);

                        if (accountQuantityColumnName == Account.QuantityColumnName) {
                            // With no employment utilization, an employment adds its own quantity
                            // when its account differs from the cost item's default account. An
                            // employment utilization marked primary also adds it. Only cost items
                            // with a detail cost source add employment quantity.
                            if ((aem == null && e.AccountUID != ci.DefaultAccountUID) ||
                                aem != null && aem.IsQuantityContributorPrimary) {
                                if (ci.CostSource.IsDetail) {
                                    if (Account.CanContributeQuantity(accountUnitOfMeasure, e.UnitOfMeasure)) {
                                        quantity.Add(e.Quantity);
                                    } else {
                                        hasMismatchedUnits = true;
                                    }
                                }
                            } else if (acu != null && acu.IsQuantityContributorPrimary) {
                                // Otherwise, when the cost item's utilization is primary, the cost
                                // item is queued for the take-off pass. A negative index means it
                                // is not yet in the list, and ~idx is where it goes (for example,
                                // -3 gives 2), so it is not added twice.
                                var idx = cis.BinarySearch(ci,
                                    CostItemFactory.GetFactory().mUidComparer);
                                if (idx < 0) {
                                    cis.Insert(~idx, ci);
                                }
                            }
                        } else if (accountQuantityColumnName == Account.SecondaryQuantityColumnName) {
                            // For the secondary column an employment adds its quantity only when
                            // its utilization marks it primary-to-secondary. Otherwise the cost
                            // item is queued when its utilization is primary-to-secondary or
                            // secondary.
                            if (aem != null && aem.IsQuantityContributorPrimaryToSecondary) {
                                if (ci.CostSource.IsDetail) {
                                    if (Account.CanContributeQuantity(accountUnitOfMeasure, e.UnitOfMeasure)) {
                                        quantity.Add(e.Quantity);
                                    } else {
                                        hasMismatchedUnits = true;
                                    }
                                }
                            } else if (acu != null) {
                                if (acu.IsQuantityContributorPrimaryToSecondary ||
                                    acu.IsQuantityContributorSecondary) {
                                    var idx = cis.BinarySearch(ci,
                                        CostItemFactory.GetFactory().mUidComparer);
                                    if (idx < 0) {
                                        cis.Insert(~idx, ci);
                                    }
                                }
                            }
                        }
                    }
                }
                
                foreach (Employment e in autoAccountEmps) {
                    var ci = e.CostItem;
                    if (!ci.IsSuspended && ci.IsCBSItem) {
                        // A fuel employment with no matching fuel cost adds nothing. Otherwise its
                        // employed fuel quantity is checked against the fuel cost's unit.
                        var fuelCost = FuelCostFactory.GetFactory().GetFuelCost(job, e.FuelCostUID);
                        if (fuelCost != null) {
                            var autoAccountUnitOfMeasure = fuelCost.UnitOfMeasure;

                            var quantityValue = e.GetEmployedFuelQuantity();

                            if (accountQuantityColumnName == Account.QuantityColumnName) {
                                if (ci.CostSource.IsDetail) {
                                    if (Account.CanContributeQuantity(accountUnitOfMeasure,
                                        autoAccountUnitOfMeasure)) {
                                        quantity.Add(quantityValue);
                                    } else {
                                        hasMismatchedUnits = true;
                                    }
                                }
                            }
                        }
                    }
                }
                
                foreach (CostItem ci in cis) {
                    // Only leaf cost items add their own quantities, so parent items in the list
                    // add nothing here.
                    if (ci.IsLeaf && !ci.IsSuspended && ci.IsCBSItem) {
                        var acu = AccountCostItemUtilizationFactory.GetFactory().GetAccountCostItemUtilization(
                            job, au, ci);
                        if (accountQuantityColumnName == Account.QuantityColumnName) {
                            // For the primary column a cost item adds its take-off quantity when
                            // this is its default account and it has no utilization, or when its
                            // utilization is primary.
                            if ((acu == null && ci.DefaultAccountUID == account.UID) ||
                                acu != null && acu.IsQuantityContributorPrimary) {
                                if (Account.CanContributeQuantity(accountUnitOfMeasure, ci.UnitOfMeasure)) {
                                    quantity.Add(ci.GetColumnQuantity(CostItem.TakeOffQuantityColumnName));
                                } else {
                                    hasMismatchedUnits = true;
                                }
                            }
                        } else if (accountQuantityColumnName == Account.SecondaryQuantityColumnName) {
                            // For the secondary column the secondary quantity is checked against
                            // the cost item's secondary unit. A primary-to-secondary utilization
                            // also adds the take-off quantity, so one cost item can add both.
                            if ((acu == null && ci.DefaultAccountUID == account.UID) ||
                                acu != null && acu.IsQuantityContributorSecondary) {
                                if (Account.CanContributeQuantity(accountUnitOfMeasure,
                                    UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(job,
                                        ci.SecondaryUnitOfMeasureUID))) {
                                    quantity.Add(ci.GetColumnQuantity(CostItem.SecondaryQuantityColumnName));
                                } else {
                                    hasMismatchedUnits = true;
                                }
                            }

                            if (acu != null && acu.IsQuantityContributorPrimaryToSecondary) {
                                if (Account.CanContributeQuantity(accountUnitOfMeasure, ci.UnitOfMeasure)) {
                                    quantity.Add(ci.GetColumnQuantity(CostItem.TakeOffQuantityColumnName));
                                } else {
                                    hasMismatchedUnits = true;
                                }
                            }
                        }
                    }
                }

                // Child accounts add their quantities only when the child is marked as a
                // contributor and that contribution is allowed. For the secondary column, one
                // child can add both its primary and its secondary quantity.
                foreach (Account child in account.Children) {
                    if (accountQuantityColumnName == Account.QuantityColumnName) {
                        if (child.IsQuantityContributorPrimary && child.IsQuantityContributorPrimaryAllowed) {
                            quantity.Add(child.Quantity);
                        }
                    } else if (accountQuantityColumnName == Account.SecondaryQuantityColumnName) {
                        if (child.IsQuantityContributorPrimaryToSecondary &&
                            child.IsQuantityContributorPrimaryToSecondaryAllowed) {
                            quantity.Add(child.Quantity);
                        }

                        if (child.IsQuantityContributorSecondary && child.IsQuantityContributorSecondaryAllowed) {
                            quantity.Add(child.SecondaryQuantity);
                        }
                    }
                }
            }
            return quantity;
        }

        /// <summary>
        /// Looks up a utilization by account UID, using Guid.Empty for a null account, which
        /// matches the unassigned utilization.
        /// </summary>
        protected class GetCommand : GetBusinessObjectCommand {
            public GetCommand(Account account) {
                mColumnValues[AccountUtilization.AccountUIDColumnName] = account == null
                    ? Guid.Empty
                    : account.UID;
            }
        }

        /// <summary>
        /// Builds the AccountUtilization directly from the stored job and account;
        /// IsAlwaysCreateNew is set to true.
        /// </summary>
        protected class CreateCommand : CreateBusinessObjectCommand {
            Job mJob;
            Account mAccount;

            public CreateCommand(Job job, Account account) {
                mJob = job;
                mAccount = account;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory) {
                return new AccountUtilization(mJob, mAccount, (AccountUtilizationFactory) factory);
            }

            public override bool IsAlwaysCreateNew => true;
        }
    }
}
