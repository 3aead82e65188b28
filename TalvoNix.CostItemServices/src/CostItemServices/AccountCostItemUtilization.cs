/*
 * Links one account utilization to one cost item, keeping the account, account-utilization and
 * cost-item UIDs as columns and holding the Account and CostItem objects, taken from the creating
 * arguments or looked up by UID when loaded from column values. Three boolean flags decide whether
 * this row feeds quantity into the account's primary or secondary quantity. Setting a flag true
 * clears the matching flags on the row's employment utilizations and on the other rows for the
 * same cost item. All of this runs inside one batch over four factories, then tells the account
 * and its utilization to update. Each flag is allowed only when the units of measure fit, and the
 * cost item's suspension, level and predefined state drive the display style.
 */
using System;
using System.Linq;
using TalvoNix.JobServices;
using TalvoNix.DataFoundationServices;
using TalvoNix.DataFoundationServices.GUI;

namespace TalvoNix.CostItemServices
{
	/// <summary>
	/// Provides information about the utilization of a CostItem by an Account
	/// </summary>
	[Serializable]
	public class AccountCostItemUtilization : BusinessObject
	{
		#region Class Data

		/// <summary>
		/// Null when the row belongs to no account. AccountUID then holds Guid.Empty, and
		/// AccountUtilization falls back to the unassigned utilization.
		/// </summary>
		private Account mAccount = null;
		private CostItem mCostItem = null;

		#endregion
		#region Class Initialization

		/// <summary>
		/// Parameterless form; the factory passes one of these to Init as the prototype it
		/// registers.
		/// </summary>
		protected internal AccountCostItemUtilization()
		{
		}

		/// <summary>
		/// Builds a new row; accountUtilization and costItem are dereferenced, so both must be
		/// non-null, while the account taken from the utilization may be null.
		/// </summary>
		protected internal AccountCostItemUtilization(Job job, AccountUtilization accountUtilization, CostItem costItem,
			AccountCostItemUtilizationFactory factory)
			: base(job, factory)
		{
            mAccount = accountUtilization.Account;
			mCostItem = costItem;

			SetColumnValueDirect("AccountUtilizationUID", accountUtilization.UID);
            // A missing account is stored as Guid.Empty rather than left unset, so the column
            // always holds a Guid.
            SetColumnValueDirect("AccountUID", mAccount == null ? Guid.Empty : mAccount.UID);
			SetColumnValueDirect("CostItemUID", mCostItem.UID);
		}

		/// <summary>
		/// Loads a stored row; the base constructor fills the columns first, which the UID lookups
		/// below depend on, because AccountUID and CostItemUID read those columns.
		/// </summary>
		protected internal AccountCostItemUtilization(Job job, object[] columnValues, AccountCostItemUtilizationFactory factory)
			: base(job, columnValues, factory)
		{
			mAccount = AccountFactory.GetFactory().GetAccount(mJob, this.AccountUID);
			mCostItem = CostItemFactory.GetFactory().GetCostItem(mJob, this.CostItemUID);
		}

		protected override void Init()
		{
			base.Init();
		}

		protected override void SetDefaultValues()
		{
			base.SetDefaultValues();
		}

		#endregion

		#region Class Methods And Properties

		/// <summary>
		/// Opening the record uses the account dialog type, while GetRecordDialogBusinessObject
		/// hands that dialog the cost item, not this row.
		/// </summary>
		public override Type GetRecordDialogType()
		{
			return typeof(AccountRecordDialog);
		}

		public override BusinessObject GetRecordDialogBusinessObject()
		{
			return CostItem;
		}

		/// <summary>
		/// Each check fires only when a flag is stored true but is no longer allowed. The cell then
		/// shows blank, and the stored value stays as it is. For example, with Account null,
		/// IsQuantityContributorAllowed is false, so a stored true shows as blank. Every other
		/// column, or any flag that is still allowed, goes to the base.
		/// </summary>
		protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
		{
			if (columnName == "IsQuantityContributorPrimary" && !IsQuantityContributorPrimaryAllowed && IsQuantityContributorPrimary)
			{
				// special case for orphaned, when account has been removed
				// want it to revert to not being a contributor, but can't call
				// using set because that causes a db write and the object's already gone
				return null;
			}
			if (columnName == "IsQuantityContributorPrimaryToSecondary" && !IsQuantityContributorPrimaryToSecondaryAllowed && IsQuantityContributorPrimaryToSecondary)
			{
				// special case for orphaned, when account has been removed
				// want it to revert to not being a contributor, but can't call
				// using set because that causes a db write and the object's already gone
				return null;
			}
			if (columnName == "IsQuantityContributorSecondary" && !IsQuantityContributorSecondaryAllowed && IsQuantityContributorSecondary)
			{
				// special case for orphaned, when account has been removed
				// want it to revert to not being a contributor, but can't call
				// using set because that causes a db write and the object's already gone
				return null;
            }
            return base.GetDisplayColumnValueEx(info, columnName);
        }

		/// <summary>
		/// CostItem is dereferenced unconditionally, so the row must have a cost item. Italic from
		/// suspension is added first, so it survives the OR branch below.
		/// </summary>
		public override DisplayStyle GetDisplayStyle(string columnName)
		{
			var style = base.GetDisplayStyle(columnName);

			if (CostItem.IsSuspended)
			{
				style = style | DisplayStyle.Italic;
			}

            // if the column is costitem column, the passed tag identifies whether the item
            // is predefined or not
            if (mFactory.GetColumnInfo(columnName) == null)
            {
                style |= CostItem.GetDisplayStyle(columnName);
            }
            else
            {
                style = CostItem.GetDisplayStyle(style, columnName, CostItem.IsPredefined, null, CostItem.Level);
            }

			return style;
		}

		public Account Account
		{
			get { return mAccount; }
		}

		public CostItem CostItem
		{
			get { return mCostItem; }
		}

		public AccountUtilization AccountUtilization
		{
			get
			{
				// Looked up on every read, not cached. With an account this is that account's
				// utilization; without one it is the job's unassigned utilization.
				if (mAccount != null)
				{
					return AccountUtilizationFactory.GetFactory().GetAccountUtilization(mJob, mAccount);
				}
				return AccountUtilizationFactory.GetFactory().GetAccountUtilizationUnassigned(mJob);
			}
		}

		public AccountEmploymentUtilization[] EmploymentUtilizations
		{
			get
			{
				// Queries the employment-utilization factory for rows whose
				// AccountCostItemUtilizationUID is this row's UID. OfType drops any other type,
				// and each read builds a new array.
				return AccountEmploymentUtilizationFactory.GetFactory().GetBusinessObjects(mJob,
					"AccountCostItemUtilizationUID", UID).OfType<AccountEmploymentUtilization>().ToArray();
			}
		}

		#endregion

		#region Region Columns
		#region Guids

		/// <summary>
		/// The main owning relation; marked read-only for editing, but the setter still writes the
		/// column directly.
		/// </summary>
		[DatabaseColumn("AccountUtilizationUID", System.Data.SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.CostItemServices.AccountUtilizationFactory",
			IsMainRelation = true, IsOwner = true, IsReadOnly = true)]
		public Guid AccountUtilizationUID
		{
			get { return GetColumnGuid("AccountUtilizationUID"); }
			set { SetColumnValueDirect("AccountUtilizationUID", value); }
		}

		[DatabaseColumn("CostItemUID", System.Data.SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.CostItemServices.CostItemFactory",
			IsOwner = true, IsReadOnly = true)]
		public Guid CostItemUID
		{
			get { return GetColumnGuid("CostItemUID"); }
			set { SetColumnValueDirect("CostItemUID", value); }
		}

        [DatabaseColumn("AccountUID", System.Data.SqlDbType.UniqueIdentifier, 16,
            FactoryName = "TalvoNix.DataFoundationServices.AccountFactory",
            IsOwner = true, IsReadOnly = true)]
        public Guid AccountUID
        {
            get { return GetColumnGuid("AccountUID"); }
            set { SetColumnValueDirect("AccountUID", value); }
        }

        /// <summary>
        /// Not stored: it follows the cost item's currency and falls back to the job's default
        /// currency only when no cost item is attached.
        /// </summary>
        [DatabaseColumn("CurrencyUID", System.Data.SqlDbType.UniqueIdentifier, 16,
            FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory",
            IsNullAllowed = false, IsCurrencyColumn = true, IsReadOnly = true,
            IsDatabaseColumn = false)]
        public override Guid CurrencyUID
        {
            get
            {
                if (CostItem != null) return CostItem.CurrencyUID;
                return mJob.DefaultCurrencyUID;
            }
        }

        #endregion
		#region Doubles

        /// <summary>
        /// This total and the man-hour totals below are read-only columns that are not in the
        /// database, so each getter returns only what its setter last put in the column.
        /// </summary>
        [DatabaseColumn("AccountTotalCost", System.Data.SqlDbType.Float, 8,
            HumanReadableIndex = 6.0001f,
            IsReadOnly = true, IsDatabaseColumn = false,
            DecimalPrecision = TalvoNix.UserInterface.DecimalPrecision.CostSummary,
            FieldFormat = TalvoNix.UserInterface.FieldFormat.Currency)]
        [ViewDependentColumn("AccountTotalCost", TalvoNix.JobServices.ViewDependency.Currency)]
        public double AccountTotalCost
        {
            get { return GetColumnDouble("AccountTotalCost"); }
            set { SetColumnValueDirect("AccountTotalCost", value); }
        }

        [DatabaseColumn("AccountTotalManHours", System.Data.SqlDbType.Float, 8,
            HumanReadableIndex = 6.0005f,
            IsReadOnly = true, IsDatabaseColumn = false, 
            DecimalPrecision = TalvoNix.UserInterface.DecimalPrecision.Quantity,
            FieldFormat = TalvoNix.UserInterface.FieldFormat.Number)]
        public double AccountTotalManHours
        {
            get { return GetColumnDouble("AccountTotalManHours"); }
            set { SetColumnValueDirect("AccountTotalManHours", value); }
        }

        [DatabaseColumn("AccountTotalManHoursMaintenance", System.Data.SqlDbType.Float, 8,
            HumanReadableIndex = 6.0006f,
            IsReadOnly = true, IsDatabaseColumn = false,
            DecimalPrecision = TalvoNix.UserInterface.DecimalPrecision.Quantity,
            FieldFormat = TalvoNix.UserInterface.FieldFormat.Number)]
        public double AccountTotalManHoursMaintenance
        {
            get { return GetColumnDouble("AccountTotalManHoursMaintenance"); }
            set { SetColumnValueDirect("AccountTotalManHoursMaintenance", value); }
        }

        [DatabaseColumn("AccountTotalManHoursWithMaintenance", System.Data.SqlDbType.Float, 8,
            HumanReadableIndex = 6.0007f,
            IsReadOnly = true, IsDatabaseColumn = false, 
            DecimalPrecision = TalvoNix.UserInterface.DecimalPrecision.Quantity,
            FieldFormat = TalvoNix.UserInterface.FieldFormat.Number)]
        public double AccountTotalManHoursWithMaintenance
        {
            get { return GetColumnDouble("AccountTotalManHoursWithMaintenance"); }
            set { SetColumnValueDirect("AccountTotalManHoursWithMaintenance", value); }
        }

        #endregion
        #region Booleans

        /// <summary>
        /// Its enabled state is tied to IsQuantityContributorPrimaryAllowed, and display is blanked
        /// by GetDisplayColumnValueEx when that turns false.
        /// </summary>
        [DatabaseColumn("IsQuantityContributorPrimary", System.Data.SqlDbType.Bit, 1,
			EnablingProperty = "IsQuantityContributorPrimaryAllowed",
			Fixed=FixedColumn.Right, HumanReadableIndex=99.0f)]
		public bool IsQuantityContributorPrimary
		{
			get { return GetColumnBool("IsQuantityContributorPrimary"); }
			set
			{
				// Everything inside, including the nested setters run on other rows, happens while
				// this BatchHelper exists; the using block disposes it on exit, even after an
				// exception.
				using (new BatchHelper(mJob, AccountFactory.GetFactory(),
					AccountUtilizationFactory.GetFactory(), AccountCostItemUtilizationFactory.GetFactory(),
					AccountEmploymentUtilizationFactory.GetFactory()))
				{
					// Clearing runs only when the write reports true and the new value is true.
					// With rows for accounts A and B on one cost item and B primary, setting A
					// true sets B false through B's own setter. That false call clears nothing
					// further but still notifies B's account, leaving at most one primary
					// contributor per cost item.
					if (SetColumnValueDirect("IsQuantityContributorPrimary", value) && value)
					{
						foreach (AccountEmploymentUtilization aeu in EmploymentUtilizations)
						{
							aeu.IsQuantityContributorPrimary = false;
						}
						foreach (AccountCostItemUtilization aciu in mFactory.GetBusinessObjects(mJob,
							"CostItemUID", CostItemUID))
						{
							if (aciu != this)
							{
								aciu.IsQuantityContributorPrimary = false;
							}
						}
					}
					// Runs whether or not the value changed or is true, but only when there is an
					// account. The utilization's Quantity update is skipped while the utilization
					// factory is refreshing.
					if (Account != null)
					{
						Account.OnUtilizationUpdated(true, false);
						if (!AccountUtilizationFactory.GetFactory().IsRefreshing)
						{
							AccountUtilization.OnBusinessObjectUpdated(
								"Quantity", AccountUtilization.Quantity);
						}
					}
				}
			}
		}

        /// <summary>
        /// This flag and IsQuantityContributorSecondary exclude each other on a row, and across all
        /// rows for the cost item only one row may hold either of them.
        /// </summary>
        [DatabaseColumn("IsQuantityContributorPrimaryToSecondary", System.Data.SqlDbType.Bit, 1,
			EnablingProperty = "IsQuantityContributorPrimaryToSecondaryAllowed",
			Fixed=FixedColumn.Right, HumanReadableIndex=99.1f)]
		public bool IsQuantityContributorPrimaryToSecondary
		{
			get { return GetColumnBool("IsQuantityContributorPrimaryToSecondary"); }
			set
			{
				using (new BatchHelper(mJob, AccountFactory.GetFactory(),
					AccountUtilizationFactory.GetFactory(), AccountCostItemUtilizationFactory.GetFactory(),
					AccountEmploymentUtilizationFactory.GetFactory()))
				{
					if (SetColumnValueDirect("IsQuantityContributorPrimaryToSecondary", value) && value)
					{
						// Written directly, so the other flag's setter, with its batch, clearing
						// and notifications, does not run recursively.
						SetColumnValueDirect("IsQuantityContributorSecondary", false);
						foreach (AccountEmploymentUtilization aeu in EmploymentUtilizations)
						{
							// Employment utilizations lose only this flag here; their secondary
							// flag is left unchanged.
							aeu.IsQuantityContributorPrimaryToSecondary = false;
						}
						foreach (AccountCostItemUtilization aciu in mFactory.GetBusinessObjects(mJob,
							"CostItemUID", CostItemUID))
						{
							if (aciu != this)
							{
								// Other rows lose both secondary-side flags through their setters,
								// so each of those rows also notifies its own account.
								aciu.IsQuantityContributorPrimaryToSecondary = false;
								aciu.IsQuantityContributorSecondary = false;
							}
						}
					}
					if (Account != null)
					{
						Account.OnUtilizationUpdated(true, false);
						if (!AccountUtilizationFactory.GetFactory().IsRefreshing)
						{
							// Secondary-side changes refresh SecondaryQuantity, where the primary
							// flag refreshes Quantity.
							AccountUtilization.OnBusinessObjectUpdated(
								"SecondaryQuantity", AccountUtilization.SecondaryQuantity);
						}
					}
				}
			}
		}

        [DatabaseColumn("IsQuantityContributorSecondary", System.Data.SqlDbType.Bit, 1,
			EnablingProperty = "IsQuantityContributorSecondaryAllowed",
			Fixed=FixedColumn.Right, HumanReadableIndex=99.2f)]
		public bool IsQuantityContributorSecondary
		{
			get { return GetColumnBool("IsQuantityContributorSecondary"); }
			set
			{
				using (new BatchHelper(mJob, AccountFactory.GetFactory(),
					AccountUtilizationFactory.GetFactory(), AccountCostItemUtilizationFactory.GetFactory(),
					AccountEmploymentUtilizationFactory.GetFactory()))
				{
					if (SetColumnValueDirect("IsQuantityContributorSecondary", value) && value)
					{
						// Mirrors the other secondary-side setter: the competing flag on this row
						// is cleared directly, and employment utilizations again lose only
						// IsQuantityContributorPrimaryToSecondary.
						SetColumnValueDirect("IsQuantityContributorPrimaryToSecondary", false);
						foreach (AccountEmploymentUtilization aeu in EmploymentUtilizations)
						{
							aeu.IsQuantityContributorPrimaryToSecondary = false;
						}
						foreach (AccountCostItemUtilization aciu in mFactory.GetBusinessObjects(mJob,
							"CostItemUID", CostItemUID))
						{
							if (aciu != this)
							{
								aciu.IsQuantityContributorPrimaryToSecondary = false;
								aciu.IsQuantityContributorSecondary = false;
							}
						}
					}
					if (Account != null)
					{
						Account.OnUtilizationUpdated(true, false);
						if (!AccountUtilizationFactory.GetFactory().IsRefreshing)
						{
							AccountUtilization.OnBusinessObjectUpdated(
								"SecondaryQuantity", AccountUtilization.SecondaryQuantity);
						}
					}
				}
			}
		}

		public bool IsQuantityContributorPrimaryAllowed
		{
			// Requires the shared conditions and that the account can take quantity from the cost
			// item's unit into the account's primary unit.
			get { return IsQuantityContributorAllowed &&
				Account.CanContributeQuantity(Account.UnitOfMeasure, CostItem.UnitOfMeasure); }
		}

		public bool IsQuantityContributorPrimaryToSecondaryAllowed
		{
			// Same check, but into the account's secondary unit, still from the cost item's
			// primary unit.
			get { return IsQuantityContributorAllowed &&
				Account.CanContributeQuantity(Account.SecondaryUnitOfMeasure, CostItem.UnitOfMeasure); }
		}

		public bool IsQuantityContributorSecondaryAllowed
		{
			get
			{
				// Uses the cost item's secondary unit, looked up by UID through the
				// unit-of-measure factory, against the account's secondary unit.
				return IsQuantityContributorAllowed &&
					Account.CanContributeQuantity(Account.SecondaryUnitOfMeasure,
					UnitConversionServices.UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(
					mJob, CostItem.SecondaryUnitOfMeasureUID));
			}
		}

		#endregion
		#endregion

		private bool IsQuantityContributorAllowed
		{
			// Account is tested first, so the Allowed properties never dereference a null Account.
			// The cost item must be a leaf with a non-empty default account, and CostItem itself
			// must be non-null.
			get { return Account != null && CostItem.DefaultAccountUID != Guid.Empty && CostItem.IsLeaf; }
		}
	}
}
