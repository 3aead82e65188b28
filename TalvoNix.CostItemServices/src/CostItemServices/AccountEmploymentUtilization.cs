/*
 * Links one employment to one account cost-item utilization and adds the display and
 * quantity-contribution rules for that link. A new row is built from a cost-item utilization and
 * an employment. When that employment has a parent, the constructor points the row at the parent's
 * matching row, so these rows form a tree. A row loaded from stored column values finds its
 * account and employment again from their UIDs. The three quantity-contributor setters each run
 * inside one batch across the account, account utilization, cost-item utilization and employment
 * utilization factories. Each one clears conflicting flags, notifies the account and republishes
 * the account utilization's quantity.
 */
using System;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.DataAccess;
using TalvoNix.CommonStrings;
using System.Data;
using TalvoNix.UtilityServices;
using System.Windows.Forms;

namespace TalvoNix.CostItemServices
{
    [Serializable]
    public class AccountEmploymentUtilization : BusinessObject
    {
        protected internal AccountEmploymentUtilization() { }

        /// <summary>
        /// Builds a new row. The account comes from the cost-item utilization, and the employment
        /// must not be null because its UID is read at once. The parent link is filled in only when
        /// a parent row already exists, so a parent's row has to be created before its children's
        /// rows for the link to be set.
        /// </summary>
        protected internal AccountEmploymentUtilization(Job job, AccountCostItemUtilization costItemUtilization,
            Employment employment, AccountEmploymentUtilizationFactory factory)
            : base(job, factory)
        {
            mAccount = costItemUtilization.Account;
            mEmployment = employment;

            // A cost-item utilization with no account stores Guid.Empty. The AccountUtilization
            // property later maps that case to the unassigned account utilization.
            SetColumnValueDirect("AccountUID", mAccount == null ? Guid.Empty : mAccount.UID);
            SetColumnValueDirect("AccountUtilizationUID", costItemUtilization.AccountUtilizationUID);
            SetColumnValueDirect("AccountCostItemUtilizationUID", costItemUtilization.UID);
            SetColumnValueDirect("EmploymentUID", mEmployment.UID);

            //determine parent utilization if any
            Guid parentEmploymentUID = this.Employment.ParentUID;
            if (Guid.Empty.Equals(parentEmploymentUID) == false)
            {
                Employment parentEmployment = EmploymentFactory.GetFactory().GetEmployment(mJob, parentEmploymentUID);
                if (parentEmployment != null)
                {
                    AccountEmploymentUtilization parent = AccountEmploymentUtilizationFactory.GetFactory().GetAccountEmploymentUtilization(mJob, AccountCostItemUtilization, parentEmployment);
                    if (parent != null)
                    {
                        SetColumnValueDirect("ParentEmploymentUtilizationUID", parent.UID);
                    }
                }
            }
               
        }

        /// <summary>
        /// Rebuilds a stored row. The account and employment references are not stored, so they are
        /// looked up again from the AccountUID and EmploymentUID column values.
        /// </summary>
        protected internal AccountEmploymentUtilization(Job job, object[] columnValues, AccountEmploymentUtilizationFactory factory)
            : base(job, columnValues, factory)
        {
            mAccount = AccountFactory.GetFactory().GetAccount(mJob, AccountUID);
            mEmployment = EmploymentFactory.GetFactory().GetEmployment(mJob, EmploymentUID);
        }

        protected override void Init()
        {
            base.Init();
        }

        protected override void SetDefaultValues()
        {
            base.SetDefaultValues();
        }

        #region Public members

        /// <summary>
        /// The record dialog for this row opens the employment's resource, not this utilization
        /// object.
        /// </summary>
        public override BusinessObject GetRecordDialogBusinessObject()
        {
            return Employment.Resource;
        }

        /// <summary>
        /// A contributor flag that is set but no longer allowed shows as blank. For example, if the
        /// account's unit of measure stops matching, a true IsQuantityContributorPrimary displays
        /// as null while the stored value stays true.
        /// </summary>
        protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
        {
            if (columnName == "IsQuantityContributorPrimary" && IsQuantityContributorPrimaryAllowed == false && IsQuantityContributorPrimary == true)
            {
                return null;
            }
            if (columnName == "IsQuantityContributorPrimaryToSecondary" && IsQuantityContributorPrimaryToSecondaryAllowed == false && IsQuantityContributorPrimaryToSecondary == true)
            {
                return null;
            }
            if (columnName == "AccountUID")
            {
                // The account is shown as the employment displays its own AccountUID, not from
                // this row's copy.
                return Employment.GetDisplayColumnValue("AccountUID");
            }
            return base.GetDisplayColumnValueEx(info, columnName);
        }

        /// <summary>
        /// Hides a column from list views by adding OnlyRecord when its cost group is turned off.
        /// Columns whose names start with "Fuel" (case-sensitive) follow IncludeFuelCost, RowNumber
        /// shows if either group is on, and every other column follows IncludeNonFuelCost. Example:
        /// with fuel on and non-fuel off, "FuelCost" and "RowNumber" stay visible but
        /// "AccountTotalCost" becomes record-only.
        /// </summary>
        public override DisplayStyle GetDisplayStyle(string columnName)
        {
            DisplayStyle displayStyle = base.GetDisplayStyle(columnName);

            bool includeNonFuelCost = IncludeNonFuelCost;
            bool includeFuelCost = IncludeFuelCost;

            bool includeColumn;
            if (columnName == "RowNumber")
            {
                includeColumn = includeFuelCost || includeNonFuelCost;
            }
            else if (columnName.StartsWith("Fuel", StringComparison.Ordinal))
            {
                includeColumn = includeFuelCost;
            }
            else
            {
                includeColumn = includeNonFuelCost;
            }

            if (includeColumn == false)
            {
                displayStyle = displayStyle | DisplayStyle.OnlyRecord;
            }

            return displayStyle;
        }

        #endregion

        #region Public Properties

        public Account Account
        {
            get { return mAccount; }
        }

        public Employment Employment
        {
            get { return mEmployment; }
        }

        /// <summary>
        /// Looked up through the factory on each read, so there is no cached reference. An account
        /// that is null maps to the job's unassigned account utilization.
        /// </summary>
        public AccountUtilization AccountUtilization
        {
            get
            {
                if (mAccount != null)
                {
                    return AccountUtilizationFactory.GetFactory().GetAccountUtilization(mJob, mAccount);
                }
                else
                {
                    return AccountUtilizationFactory.GetFactory().GetAccountUtilizationUnassigned(mJob);
                }
            }
        }

        /// <summary>
        /// Resolved from this row's account utilization and the employment's cost item, not from
        /// the stored AccountCostItemUtilizationUID.
        /// </summary>
        public AccountCostItemUtilization AccountCostItemUtilization
        {
            get
            {
                return AccountCostItemUtilizationFactory.GetFactory().GetAccountCostItemUtilization(mJob, AccountUtilization, Employment.CostItem);
            }
        }

        [DatabaseColumn("AccountUtilizationUID", SqlDbType.UniqueIdentifier, 16,
            FactoryName = "TalvoNix.CostItemServices.AccountUtilizationFactory",
            IsOwner = true)]
        public Guid AccountUtilizationUID
        {
            get { return GetColumnGuid("AccountUtilizationUID"); }
            set { SetColumnValueDirect("AccountUtilizationUID", value); }
        }

        /// <summary>
        /// This is the main relation, so the row is listed under its cost-item utilization.
        /// </summary>
        [DatabaseColumn("AccountCostItemUtilizationUID", SqlDbType.UniqueIdentifier, 16,
            FactoryName = "TalvoNix.CostItemServices.AccountCostItemUtilizationFactory",
            IsMainRelation = true,
            IsOwner = true)]
        public Guid AccountCostItemUtilizationUID
        {
            get { return GetColumnGuid("AccountCostItemUtilizationUID"); }
            set { SetColumnValueDirect("AccountCostItemUtilizationUID", value); }
        }

        [DatabaseColumn("EmploymentUID", SqlDbType.UniqueIdentifier, 16,
            FactoryName = "TalvoNix.CostItemServices.EmploymentFactory",
            IsOwner = true)]
        public Guid EmploymentUID
        {
            get { return GetColumnGuid("EmploymentUID"); }
            set { SetColumnValueDirect("EmploymentUID", value); }
        }

        /// <summary>
        /// Marked read-only because it is copied from the cost-item utilization's account when the
        /// row is created.
        /// </summary>
        [DatabaseColumn("AccountUID", SqlDbType.UniqueIdentifier, 16,
            FactoryName = "TalvoNix.DataFoundationServices.AccountFactory",
            IsOwner = true,
            IsReadOnly = true)]
        public Guid AccountUID
        {
            get { return GetColumnGuid("AccountUID"); }
            set { SetColumnValueDirect("AccountUID", value); }
        }

        /// <summary>
        /// Points at the row for the parent employment under the same cost-item utilization. It
        /// stays empty for top-level employments.
        /// </summary>
        [DatabaseColumn("ParentEmploymentUtilizationUID", SqlDbType.UniqueIdentifier, 16,
            FactoryName = "TalvoNix.CostItemServices.AccountEmploymentUtilizationFactory",
            IsOwner = true)]
        public Guid ParentEmploymentUtilizationUID
        {
            get { return GetColumnGuid("ParentEmploymentUtilizationUID"); }
            set { SetColumnValueDirect("ParentEmploymentUtilizationUID", value); }
        }

        /// <summary>
        /// Not stored. It is read live from the employment and mapped to Employment.EmploymentTypes
        /// by the factory's GetEnumeration.
        /// </summary>
        [DatabaseColumn("EmploymentType", SqlDbType.Int, 4,
            IsEnumeration = true,
            IsDatabaseColumn = false)]
        public int EmploymentType
        {
            get { return Employment.EmploymentType; }
        }

        [DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16,
            FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory",
            IsNullAllowed = false,
            IsCurrencyColumn = true,
            IsReadOnly = true,
            IsDatabaseColumn = false)]
        public override Guid CurrencyUID
        {
            // Falls back to the job's default currency when no employment is attached, for example
            // when a stored row's employment cannot be found.
            get
            {
                if (Employment != null)
                {
                    return Employment.CurrencyUID;
                }
                return mJob.DefaultCurrencyUID;
            }
        }        
		
        /// <summary>
        /// Not stored in the database. The totals are held only in the row's column values and must
        /// be set from outside, so they read whatever was last assigned.
        /// </summary>
        [DatabaseColumn("AccountTotalCost", SqlDbType.Float, 8,
        HumanReadableIndex = 8.3f,
        IsReadOnly = true,
        IsDatabaseColumn = false,
        DecimalPrecision = DecimalPrecision.CostSummary,
        FieldFormat = FieldFormat.Currency)]
        [ViewDependentColumn("AccountTotalCost", ViewDependency.Currency)]
        public double AccountTotalCost
        {
            get { return GetColumnDouble("AccountTotalCost"); }
            set { SetColumnValueDirect("AccountTotalCost", value); }
        }
        																					
        [DatabaseColumn("AccountTotalManHours", SqlDbType.Float, 8,
        HumanReadableIndex = 8.5f,
        IsReadOnly = true,
        IsDatabaseColumn = false,
        DecimalPrecision = DecimalPrecision.Three,
        FieldFormat = FieldFormat.Number)]
        public double AccountTotalManHours
        {
            get { return GetColumnDouble("AccountTotalManHours"); }
            set { SetColumnValueDirect("AccountTotalManHours", value); }
        }								
				
        [DatabaseColumn("AccountTotalManHoursMaintenance", SqlDbType.Float, 8,
        HumanReadableIndex = 8.6f,
        IsReadOnly = true,
        IsDatabaseColumn = false,
        DecimalPrecision = DecimalPrecision.Three,
        FieldFormat = FieldFormat.Number)]
        public double AccountTotalManHoursMaintenance
        {
            get { return GetColumnDouble("AccountTotalManHoursMaintenance"); }
            set { SetColumnValueDirect("AccountTotalManHoursMaintenance", value); }
        }								
				
        [DatabaseColumn("AccountTotalManHoursWithMaintenance", SqlDbType.Float, 8,
        HumanReadableIndex = 8.7f,
        IsReadOnly = true,
        IsDatabaseColumn = false,
        DecimalPrecision = DecimalPrecision.Three,
        FieldFormat = FieldFormat.Number)]
        public double AccountTotalManHoursWithMaintenance
        {
            get { return GetColumnDouble("AccountTotalManHoursWithMaintenance"); }
            set { SetColumnValueDirect("AccountTotalManHoursWithMaintenance", value); }
        }

        /// <summary>
        /// These two switches drive GetDisplayStyle. With both false, every column, including
        /// RowNumber, becomes record-only.
        /// </summary>
        internal bool IncludeFuelCost { get; set; }
        internal bool IncludeNonFuelCost { get; set; }
		
        [DatabaseColumn("IsQuantityContributorPrimary", SqlDbType.Bit, 1,
            Fixed = FixedColumn.DefaultGroup,
            HumanReadableIndex = 99f,
            EnablingProperty = "IsQuantityContributorPrimaryAllowed")]
        public bool IsQuantityContributorPrimary
        {
	        get { return GetColumnBool("IsQuantityContributorPrimary"); }
	        set
	        {
                // The batch groups the flag change, the cost-item update and the account
                // notifications across all four factories into one operation.
                using (new BatchHelper(mJob, AccountFactory.GetFactory(), AccountUtilizationFactory.GetFactory(), AccountCostItemUtilizationFactory.GetFactory(), AccountEmploymentUtilizationFactory.GetFactory()))
                {
                    // Turning this on clears the cost-item utilization's own primary flag, so the
                    // cost item and one of its employments are not both primary contributors. The
                    // clearing happens only when SetColumnValueDirect returns true and the new
                    // value is true. Turning the flag off clears nothing.
                    if (SetColumnValueDirect("IsQuantityContributorPrimary", value) && value)
                    {
                        AccountCostItemUtilization.IsQuantityContributorPrimary = false;
                    }

                    if (Account != null)
                    {
                        Account.OnUtilizationUpdated(true, false);

                        // While the account utilization factory is refreshing, the Quantity update
                        // is not raised. Only the account notification above still runs.
                        if (!AccountUtilizationFactory.GetFactory().IsRefreshing)
                        {
                            AccountUtilization.OnBusinessObjectUpdated("Quantity", AccountUtilization.Quantity);
                        }
                    }
                }
	        }
        }
		
        [DatabaseColumn("IsQuantityContributorPrimaryToSecondary", SqlDbType.Bit, 1,
            Fixed = FixedColumn.DefaultGroup,
            HumanReadableIndex = 99.1f,
            EnablingProperty = "IsQuantityContributorPrimaryToSecondaryAllowed")]
        public bool IsQuantityContributorPrimaryToSecondary
        {
	        get { return GetColumnBool("IsQuantityContributorPrimaryToSecondary"); }
	        set
	        {
                using (new BatchHelper(mJob, AccountFactory.GetFactory(), AccountUtilizationFactory.GetFactory(), AccountCostItemUtilizationFactory.GetFactory(), AccountEmploymentUtilizationFactory.GetFactory()))
                {
                    // On this row, PrimaryToSecondary and Secondary exclude each other. Setting
                    // one clears the other here and clears both on the cost-item utilization.
                    if (SetColumnValueDirect("IsQuantityContributorPrimaryToSecondary", value) && value)
                    {
                        SetColumnValueDirect("IsQuantityContributorSecondary", false);
                        AccountCostItemUtilization acu = AccountCostItemUtilization;
                        acu.IsQuantityContributorSecondary = false;
                        acu.IsQuantityContributorPrimaryToSecondary = false;
                    }

                    if (Account != null)
                    {
                        Account.OnUtilizationUpdated(true, false);

                        if (!AccountUtilizationFactory.GetFactory().IsRefreshing)
                        {
                            AccountUtilization.OnBusinessObjectUpdated("SecondaryQuantity", AccountUtilization.SecondaryQuantity);
                        }
                    }
                }
	        }
        }
		
        [DatabaseColumn("IsQuantityContributorSecondary", SqlDbType.Bit, 1,
            Fixed = FixedColumn.DefaultGroup,
            HumanReadableIndex = 99.2f,
            IsReadOnly = true)]
        public bool IsQuantityContributorSecondary
        {
	        get { return GetColumnBool("IsQuantityContributorSecondary"); }
	        set
	        {
                using (new BatchHelper(mJob, AccountFactory.GetFactory(), AccountUtilizationFactory.GetFactory(), AccountCostItemUtilizationFactory.GetFactory(), AccountEmploymentUtilizationFactory.GetFactory()))
                {
                    // Mirrors the PrimaryToSecondary setter with the roles swapped: this row's
                    // PrimaryToSecondary flag is cleared, along with both secondary flags on the
                    // cost-item utilization.
                    if (SetColumnValueDirect("IsQuantityContributorSecondary", value) && value)
                    {
                        SetColumnValueDirect("IsQuantityContributorPrimaryToSecondary", false);
                        AccountCostItemUtilization acu = AccountCostItemUtilization;
                        acu.IsQuantityContributorSecondary = false;
                        acu.IsQuantityContributorPrimaryToSecondary = false;
                    }

                    if (Account != null)
                    {
                        Account.OnUtilizationUpdated(true, false);

                        if (!AccountUtilizationFactory.GetFactory().IsRefreshing)
                        {
                            AccountUtilization.OnBusinessObjectUpdated("SecondaryQuantity", AccountUtilization.SecondaryQuantity);
                        }
                    }
                }
	        }
        }

        /// <summary>
        /// True only for equipment employments on a row that has an account, where the employment
        /// is either unbound (Guid.Empty) or bound to this same account. It also needs the account
        /// to accept the employment's unit against the account's primary unit of measure. This
        /// value also enables and disables the matching column through EnablingProperty.
        /// </summary>
        public bool IsQuantityContributorPrimaryAllowed
        {
            get
            {
                if (Account != null && EmploymentType == (int)Employment.EmploymentTypes.equipment)
                {
                    if (Employment.AccountUID == Guid.Empty || Employment.AccountUID == AccountUID)
                    {
                        return Account.CanContributeQuantity(Account.UnitOfMeasure, Employment.UnitOfMeasure);
                    }
                }
                return false;
            }
        }
        public bool IsQuantityContributorPrimaryToSecondaryAllowed
        {
            get
            {
                // Same checks as IsQuantityContributorPrimaryAllowed, except the employment's unit
                // is tested against the account's secondary unit of measure.
                if (Account != null && EmploymentType == (int)Employment.EmploymentTypes.equipment)
                {
                    if (Employment.AccountUID == Guid.Empty || Employment.AccountUID == AccountUID)
                    {
                        return Account.CanContributeQuantity(Account.SecondaryUnitOfMeasure, Employment.UnitOfMeasure);
                    }
                }
                return false;
            }
        }

        #endregion

        #region Private member variables

        /// <summary>
        /// Set by the constructors and never reassigned, so they always reflect the account and
        /// employment found when the row was built or loaded.
        /// </summary>
        private Account mAccount;
        private Employment mEmployment;

        #endregion
    }
}
