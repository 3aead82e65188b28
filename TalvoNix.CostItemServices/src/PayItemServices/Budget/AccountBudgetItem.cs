/*
 * Holds one account's budget within a job: original and current quantity, man hours, total cost
 * and 103 per-category costs, all kept as columns on a BusinessObject. Items form a tree through
 * ParentUID that follows the account hierarchy. RequestCalculation either runs Calculate at once
 * or, while the factory reports a batch operation in progress, queues the item with the factory;
 * it then walks up to the parent. Calculate adds the item's own snapshot and approved change
 * details to the children's rolled-up values, writes the results, derives unit costs, refreshes
 * the top-level category copies and notifies the Account. The static column-name arrays must be
 * built by CacheValues before any indexed accessor or SetDefaultValues runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.DataFoundationServices;
using TalvoNix.CostItemServices;
using System.Data;

namespace TalvoNix.PayItemServices.Budget
{
	/// <summary>
	/// Budget record for a single account. Most descriptive values (units, currency, codes,
	/// description) are read live from the linked Account rather than stored here.
	/// </summary>
	[Serializable]
	public class AccountBudgetItem : BusinessObject, IBudgetItem, IAccountBudgetItem
	{
		/// <summary>
		/// Link to the budgeted account, unique per item and required; the Account property
		/// resolves and caches the object from this value.
		/// </summary>
		[DatabaseColumn("AccountUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.DataFoundationServices.AccountFactory", IsUnique = true, IsNullAllowed = false, IsOwner = true)]
		public Guid AccountUID
		{
			get { return GetColumnGuid("AccountUID"); }
			set { SetColumnValueDirect("AccountUID", value); }
		}

		/// <summary>
		/// Link to the parent budget item; Children queries on this column, and MoveTo is the path
		/// that changes it so both parents get recalculated.
		/// </summary>
		[DatabaseColumn("ParentUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.PayItemServices.Budget.AccountBudgetItemFactory", IsOwner = true)]
		public Guid ParentUID
		{
			get { return GetColumnGuid("ParentUID"); }
			set { SetColumnValueDirect("ParentUID", value); }
		}

		/// <summary>
		/// Marks an item created with an original-budget snapshot; ChangeValues only seeds from
		/// original values when this is set.
		/// </summary>
		[DatabaseColumn("IsOriginal", SqlDbType.Bit, 1)]
		public bool IsOriginal
		{
			get { return GetColumnBool("IsOriginal"); }
			set { SetColumnValueDirect("IsOriginal", value); }
		}

		#region IUnitOfMeasureProvider Members

		/// <summary>
		/// Unit-of-measure lookups for this item fall back to its Account.
		/// </summary>
		public override BusinessObject DefaultUnitOfMeasureProvider
		{
			get { return this.Account; }
		}

		[DatabaseColumn("UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true,
			FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", IsUnitOfMeasureColumn = true)]
		public override Guid UnitOfMeasureUID
		{
			// Derived from the account, so it is Guid.Empty whenever the account is missing or
			// deleted, since Account returns null for deleted accounts.
			get { return (this.Account == null) ? Guid.Empty : this.Account.UnitOfMeasureUID; }
			set { base.UnitOfMeasureUID = value; }
		}

		[DatabaseColumn("AlternateUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true,
			FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory")]
		public override Guid AlternateUnitOfMeasureUID
		{
			get { return (this.Account == null) ? Guid.Empty : this.Account.AlternateUnitOfMeasureUID; }
			set { base.AlternateUnitOfMeasureUID = value; }
		}

		[DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true,
			FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", IsCurrencyColumn = true)]
		public override Guid CurrencyUID
		{
			get { return (this.Account == null) ? Guid.Empty : this.Account.CurrencyUID; }
			set { base.CurrencyUID = value; }
		}

		#endregion // IUnitOfMeasureProvider Members

		/// <summary>
		/// For original items this is copied from the account's quantity in the creating
		/// constructor; Calculate divides OriginalTotalCost by it to get OriginalUnitCost.
		/// </summary>
		[DatabaseColumn("OriginalQuantity", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Quantity)]
		[ViewDependentColumn("OriginalQuantity", ViewDependency.UnitOfMeasure)]
		public Quantity OriginalQuantity
		{
			get { return GetColumnQuantity("OriginalQuantity"); }
			set { SetColumnValueDirect("OriginalQuantity", value); }
		}

		[DatabaseColumn("OriginalManHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Quantity)]
		public double OriginalManHours
		{
			get { return GetColumnDouble("OriginalManHours"); }
			set { SetColumnValueDirect("OriginalManHours", value); }
		}

		[DatabaseColumn("OriginalUnitCost", SqlDbType.Float, 8, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("OriginalUnitCost", ViewDependency.OnUnitAndUnitOfMeasure, IsUnitValue = true)]
		public UnitQuantity OriginalUnitCost
		{
			get { return GetColumnUnitQuantity("OriginalUnitCost"); }
			set { SetColumnValueDirect("OriginalUnitCost", value); }
		}

		[DatabaseColumn("OriginalTotalCost", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("OriginalTotalCost", ViewDependency.Currency)]
		public double OriginalTotalCost
		{
			get { return GetColumnDouble("OriginalTotalCost"); }
			set { SetColumnValueDirect("OriginalTotalCost", value); }
		}

		/// <summary>
		/// Size of every per-category column group below; valid category indices are 0 to 102.
		/// </summary>
		const int NumberOfCategories = 103;
		/// <summary>
		/// Shared column names "_OriginalCostValue@0" to "_OriginalCostValue@102", filled once by
		/// CacheValues.
		/// </summary>
		static string[] mOriginalCostColumnNames;
		const string OriginalCostValueColumnNamePrefix = "_OriginalCostValue@";
		/// <summary>
		/// Reads one category of the rolled-up original cost. An index outside 0..102 throws
		/// IndexOutOfRangeException, and calling it before CacheValues has run fails on the null
		/// array.
		/// </summary>
		[DatabaseColumn("_OriginalCostValue@", SqlDbType.Float, 8, NumberOfIndices = NumberOfCategories, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("_OriginalCostValue@", ViewDependency.Currency, NumberOfIndices = NumberOfCategories)]
		public double GetOriginalTotalCostValue(int index)
		{
			return GetColumnDouble(mOriginalCostColumnNames[index]);
		}

		public void SetOriginalTotalCostValue(int index, double newValue)
		{
			SetColumnValueDirect(mOriginalCostColumnNames[index], newValue);
		}

		[DatabaseColumn("OriginalStart", SqlDbType.DateTime, 8, IsDateOnly = true)]
		public DateTime OriginalStart
		{
			get { return GetColumnDateTime("OriginalStart"); }
			set { SetColumnValueDirect("OriginalStart", value); }
		}

		[DatabaseColumn("OriginalFinish", SqlDbType.DateTime, 8, IsDateOnly = true)]
		public DateTime OriginalFinish
		{
			get { return GetColumnDateTime("OriginalFinish"); }
			set { SetColumnValueDirect("OriginalFinish", value); }
		}

		[DatabaseColumn("OriginalEarlyStart", SqlDbType.DateTime, 8, IsDateOnly = true)]
		public DateTime OriginalEarlyStart
		{
			get { return GetColumnDateTime("OriginalEarlyStart"); }
			set { SetColumnValueDirect("OriginalEarlyStart", value); }
		}

		[DatabaseColumn("OriginalEarlyFinish", SqlDbType.DateTime, 8, IsDateOnly = true)]
		public DateTime OriginalEarlyFinish
		{
			get { return GetColumnDateTime("OriginalEarlyFinish"); }
			set { SetColumnValueDirect("OriginalEarlyFinish", value); }
		}

		[DatabaseColumn("OriginalLateStart", SqlDbType.DateTime, 8, IsDateOnly = true)]
		public DateTime OriginalLateStart
		{
			get { return GetColumnDateTime("OriginalLateStart"); }
			set { SetColumnValueDirect("OriginalLateStart", value); }
		}

		[DatabaseColumn("OriginalLateFinish", SqlDbType.DateTime, 8, IsDateOnly = true)]
		public DateTime OriginalLateFinish
		{
			get { return GetColumnDateTime("OriginalLateFinish"); }
			set { SetColumnValueDirect("OriginalLateFinish", value); }
		}

		[DatabaseColumn("OriginalActualStart", SqlDbType.DateTime, 8, IsDateOnly = true)]
		public DateTime OriginalActualStart
		{
			get { return GetColumnDateTime("OriginalActualStart"); }
			set { SetColumnValueDirect("OriginalActualStart", value); }
		}

		[DatabaseColumn("OriginalActualFinish", SqlDbType.DateTime, 8, IsDateOnly = true)]
		public DateTime OriginalActualFinish
		{
			get { return GetColumnDateTime("OriginalActualFinish"); }
			set { SetColumnValueDirect("OriginalActualFinish", value); }
		}

		#region Node Original Values

		// Nodes may not have the same values as leaves, in the event that
		// node-level costing take place. These values capture node budgets.

		[DatabaseColumn("NodeOriginalManHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Quantity)]
		public double NodeOriginalManHours
		{
			get { return GetColumnDouble("NodeOriginalManHours"); }
			set { SetColumnValueDirect("NodeOriginalManHours", value); }
		}

		static string[] mNodeOriginalCostColumnNames;
		const string NodeOriginalCostValueColumnNamePrefix = "_NodeOriginalCostValue@";
		[DatabaseColumn("_NodeOriginalCostValue@", SqlDbType.Float, 8, NumberOfIndices = NumberOfCategories, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("_NodeOriginalCostValue@", ViewDependency.Currency, NumberOfIndices = NumberOfCategories)]
		public double GetNodeOriginalTotalCostValue(int index)
		{
			return GetColumnDouble(mNodeOriginalCostColumnNames[index]);
		}

		public void SetNodeOriginalTotalCostValue(int index, double newValue)
		{
			SetColumnValueDirect(mNodeOriginalCostColumnNames[index], newValue);
		}

		[DatabaseColumn("IsNodeOriginal", SqlDbType.Bit, 1)]
		public bool IsNodeOriginal
		{
			get { return GetColumnBool("IsNodeOriginal"); }
			set { SetColumnValueDirect("IsNodeOriginal", value); }
		}

		/// <summary>
		/// Gives the current cost of this item alone. It takes the rolled-up value and subtracts
		/// every child's rolled-up value; e.g. own total 500 with children at 200 and 120 gives
		/// 180.
		/// </summary>
		public double GetNodeCurrentTotalCostValue(int index)
		{
			double result = GetCurrentTotalCostValue(index);
			foreach (AccountBudgetItem child in this.Children)
				result -= child.GetCurrentTotalCostValue(index);
			return result;
		}

		/// <summary>
		/// Same subtraction for man hours: rolled-up 90 with children at 30 and 25 gives 35 for
		/// this node.
		/// </summary>
		public double GetNodeCurrentManHours()
		{
			double result = this.CurrentManHours;
			foreach (AccountBudgetItem child in this.Children)
				result -= child.CurrentManHours;
			return result;
		}

		#endregion

		[DatabaseColumn("CurrentQuantity", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Quantity)]
		[ViewDependentColumn("CurrentQuantity", ViewDependency.UnitOfMeasure)]
		public Quantity CurrentQuantity
		{
			get { return GetColumnQuantity("CurrentQuantity"); }
			set { SetColumnValueDirect("CurrentQuantity", value); }
		}

		[DatabaseColumn("CurrentManHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Quantity)]
		public double CurrentManHours
		{
			get { return GetColumnDouble("CurrentManHours"); }
			set { SetColumnValueDirect("CurrentManHours", value); }
		}

		[DatabaseColumn("CurrentUnitCost", SqlDbType.Float, 8, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("CurrentUnitCost", ViewDependency.OnUnitAndUnitOfMeasure, IsUnitValue = true)]
		public UnitQuantity CurrentUnitCost
		{
			get { return GetColumnUnitQuantity("CurrentUnitCost"); }
			set { SetColumnValueDirect("CurrentUnitCost", value); }
		}

		[DatabaseColumn("CurrentTotalCost", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("CurrentTotalCost", ViewDependency.Currency)]
		public double CurrentTotalCost
		{
			get { return GetColumnDouble("CurrentTotalCost"); }
			set { SetColumnValueDirect("CurrentTotalCost", value); }
		}

		static string[] mCurrentCostColumnNames;
		const string CurrentCostValueColumnNamePrefix = "_CurrentCostValue@";
		[DatabaseColumn("_CurrentCostValue@", SqlDbType.Float, 8, NumberOfIndices = NumberOfCategories, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("_CurrentCostValue@", ViewDependency.Currency, NumberOfIndices = NumberOfCategories)]
		public double GetCurrentTotalCostValue(int index)
		{
			return GetColumnDouble(mCurrentCostColumnNames[index]);
		}

		public void SetCurrentTotalCostValue(int index, double newValue)
		{
			SetColumnValueDirect(mCurrentCostColumnNames[index], newValue);
		}

		/// <summary>
		/// Number of top-level categories that get their own computed column copies.
		/// </summary>
		const int NumberOfTopLevelCostCategories = 10;
		static string[] mCurrentTopLevelTotalCostColumnNames;
		const string CurrentTopLevelCostValueNamePrefix = "_CurrentTopLevelCategoryTotalCost@";
		/// <summary>
		/// Not stored in the database. Slot i mirrors the current cost at category
		/// CostCategoryManager.TopLevelCategoryIndices[i], refreshed by
		/// UpdateCurrentTopLevelCategoryCosts.
		/// </summary>
		[DatabaseColumn("_CurrentTopLevelCategoryTotalCost@", SqlDbType.Float, 8, IsDatabaseColumn = false,
			NumberOfIndices = NumberOfTopLevelCostCategories, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("_CurrentTopLevelCategoryTotalCost@", ViewDependency.Currency,
			NumberOfIndices = NumberOfTopLevelCostCategories)]
		public double GetCurrentTopLevelCategoryTotalCost(int index)
		{
			return GetColumnDouble(mCurrentTopLevelTotalCostColumnNames[index]);
		}

		public void SetCurrentTopLevelCategoryTotalCost(int index, double value)
		{
			SetColumnValueDirect(mCurrentTopLevelTotalCostColumnNames[index], value);
		}

		/// <summary>
		/// Copies each top-level category's current cost into its computed slot. The return of
		/// SetColumnValueDirect serves as a changed flag, so change details are refreshed only when
		/// refreshDetails is set and at least one slot actually moved, inside one BatchHelper.
		/// </summary>
		internal void UpdateCurrentTopLevelCategoryCosts(bool refreshDetails)
		{
			bool any = false;
			for (int i = 0; i < NumberOfTopLevelCostCategories; i++)
			{
				int index = CostCategoryManager.TopLevelCategoryIndices[i];
				if (base.SetColumnValueDirect(mCurrentTopLevelTotalCostColumnNames[i], GetCurrentTotalCostValue(index)))
					any = true;
			}
			if (refreshDetails && any)
			{
				using (new BatchHelper(mJob, BudgetChangeDetailFactory.GetFactory()))
				{
					foreach (BudgetChangeDetail detail in this.Details)
						detail.RefreshCurrentTopLevelCategoryTotalCostColumns();
				}
			}
		}

		/// <summary>
		/// Sort key taken from the account; CompareTo orders items by it, and it is null without an
		/// account.
		/// </summary>
		[DatabaseColumn("HiddenSort", SqlDbType.NVarChar, 100, IsDatabaseColumn = false)]
		public string HiddenSort { get { return (this.Account == null) ? null : this.Account.HiddenSort; } }

		/// <summary>
		/// Drops the cached account and parent references before the base disposal.
		/// </summary>
		protected override void Dispose()
		{
			mAccount = null;
			mParent = null;
			base.Dispose();
		}

		/// <summary>
		/// Builds the four static name arrays on first use only, as prefix plus index, e.g.
		/// "_CurrentCostValue@42" or "_CurrentTopLevelCategoryTotalCost@3". Later instances reuse
		/// them.
		/// </summary>
		protected override void CacheValues()
		{
			if (mOriginalCostColumnNames == null)
			{
				mOriginalCostColumnNames = new string[NumberOfCategories];
				for (int i = 0; i < NumberOfCategories; i++)
					mOriginalCostColumnNames[i] = OriginalCostValueColumnNamePrefix + i.ToString();
			}
			if (mNodeOriginalCostColumnNames == null)
			{
				mNodeOriginalCostColumnNames = new string[NumberOfCategories];
				for (int i = 0; i < NumberOfCategories; i++)
					mNodeOriginalCostColumnNames[i] = NodeOriginalCostValueColumnNamePrefix + i.ToString();
			}
			if (mCurrentCostColumnNames == null)
			{
				mCurrentCostColumnNames = new string[NumberOfCategories];
				for (int i = 0; i < NumberOfCategories; i++)
					mCurrentCostColumnNames[i] = CurrentCostValueColumnNamePrefix + i.ToString();
			}
			if (mCurrentTopLevelTotalCostColumnNames == null)
			{
				mCurrentTopLevelTotalCostColumnNames = new string[NumberOfTopLevelCostCategories];
				for (int i = 0; i < NumberOfTopLevelCostCategories; i++)
					mCurrentTopLevelTotalCostColumnNames[i] = CurrentTopLevelCostValueNamePrefix + i.ToString();
			}
		}

		/// <summary>
		/// Zeroes every indexed cost column (three groups of 103 plus 10 top-level slots) after the
		/// base defaults. It indexes the static arrays, so CacheValues must already have filled
		/// them.
		/// </summary>
		protected override void SetDefaultValues()
		{
			base.SetDefaultValues();

			for (int i = 0; i < NumberOfCategories; i++)
			{
				SetColumnValueDirect(mOriginalCostColumnNames[i], 0);
				SetColumnValueDirect(mNodeOriginalCostColumnNames[i], 0);
				SetColumnValueDirect(mCurrentCostColumnNames[i], 0);
			}

			for (int i = 0; i < NumberOfTopLevelCostCategories; i++)
				SetColumnValueDirect(mCurrentTopLevelTotalCostColumnNames[i], 0);
		}

		public override string ToString()
		{
			if (Account != null)
				return string.Format("{0} '{1}'", ReadableName, Account.Code);

			return base.ToString();
		}

		/// <summary>
		/// Parameterless constructor with no initialisation of its own.
		/// </summary>
		protected internal AccountBudgetItem()
		{
		}

		/// <summary>
		/// Loading path from stored column values: it points the account back at this item and
		/// rebuilds the computed top-level slots without touching change details.
		/// </summary>
		protected internal AccountBudgetItem(Job job, object[] columnValues, AccountBudgetItemFactory factory) :
			base(job, columnValues, factory)
		{
			if (this.Account != null)
				this.Account.BudgetItemUID = this.UID;

			UpdateCurrentTopLevelCategoryCosts(false);
		}

		/// <summary>
		/// Creation path. The caller's account sets AccountUID, and for original items it seeds the
		/// snapshot before the first calculation.
		/// </summary>
		public AccountBudgetItem(Job job, Account account, bool isOriginal, AccountBudgetItemFactory factory) :
			base(job, factory)
		{
			this.AccountUID = account.UID;
			this.IsOriginal = isOriginal;

			// The original snapshot takes the account quantity. Only when at least one cost item
			// using the account is a leaf does it also take schedule dates, node man hours and
			// node category costs, and set IsNodeOriginal.
			if (this.IsOriginal)
			{
				Quantity budget = account.Quantity;
				this.OriginalQuantity = new Quantity(this, budget);

				AccountUtilization utilization = AccountUtilizationFactory.GetFactory().GetAccountUtilization(mJob, account);
				if (utilization != null)
				{
					if (utilization.CostItemUtilizations.Any(u => u.CostItem.IsLeaf))
					{
						this.OriginalStart = utilization.Start;
						this.OriginalFinish = utilization.Finish;

						this.OriginalEarlyStart = utilization.EarlyStart;
						this.OriginalEarlyFinish = utilization.EarlyFinish;
						this.OriginalLateStart = utilization.LateStart;
						this.OriginalLateFinish = utilization.LateFinish;
						this.OriginalActualStart = utilization.ActualStart;
						this.OriginalActualFinish = utilization.ActualFinish;

						this.IsNodeOriginal = true;
						// The array is created by GetNodeCurrentEstimateTotalCosts through the ref
						// argument, and the loop then reads indices 0 to 102 from it.
						double[] view = null;
						utilization.GetNodeCurrentEstimateTotalCosts(ref view);
						this.NodeOriginalManHours = utilization.GetNodeCurrentEstimateManHours(mJob.ExcludeMaintenanceFromPlannedManHours);
						for (int i = 0; i < NumberOfCategories; i++)
							this.SetNodeOriginalTotalCostValue(i, view[i]);
					}
				}

				UpdateCurrentTopLevelCategoryCosts(false);
			}

			// Calculates first, then attaches to the budget item of the parent account. Assigning
			// Parent goes through MoveTo, which also requests recalculation of the new parent.
			if (this.Account != null)
			{
				RequestCalculation();

				Account parentAccount = (Account)this.Account.Parent;
				if (parentAccount != null)
				{
					this.Parent = ((AccountBudgetItemFactory)mFactory).GetBudgetItem(mJob, parentAccount);
				}
			}

			// Uses the passed account, so the back-link is set even when the Account property
			// resolved to null.
			account.BudgetItemUID = this.UID;
		}

		/// <summary>
		/// Orders by HiddenSort, invariant culture and ignoring case; null keys sort first. Any
		/// object that is not an AccountBudgetItem makes this item compare as smaller.
		/// </summary>
		public override int CompareTo(object obj)
		{
			AccountBudgetItem item = obj as AccountBudgetItem;
			if (item == null)
				return -1;
			return string.Compare(this.HiddenSort, item.HiddenSort, StringComparison.InvariantCultureIgnoreCase);
		}

		#region Methods

		/// <summary>
		/// Captures account and parent before deletion and hands them to PostDelete as the
		/// two-element result. The details are copied to a list first because Details is a live
		/// query, so deleting while enumerating it is avoided.
		/// </summary>
		protected override Object[] DeleteEx(object caller)
		{
			object[] parameters = new object[] { this.Account, this.Parent };

			List<BudgetChangeDetail> details = this.Details.ToList();
			while (details.Count > 0)
			{
				details[0].Delete(this);
				details.RemoveAt(0);
			}

			return parameters;
		}

		/// <summary>
		/// After deletion, clears the surviving account's link and recalculates the surviving
		/// parent and its ancestors so their roll-ups drop this item.
		/// </summary>
		protected override void PostDelete(object caller, object[] args)
		{
			if (args != null && args.Length == 2)
			{
				Account account = args[0] as Account;
				if (account != null && !account.IsDeleted)
					account.BudgetItemUID = Guid.Empty;

				AccountBudgetItem parent = args[1] as AccountBudgetItem;
				if (parent != null && !parent.IsDeleted)
					parent.RequestCalculation(true);
			}
		}

		/// <summary>
		/// Re-fetches the parent when none is cached or ParentUID has moved on. A deleted item
		/// keeps its last cached parent. The setter casts to AccountBudgetItem, so any other type
		/// throws.
		/// </summary>
		public override BusinessObject Parent
		{
			get
			{
				if (mParent == null || (!this.IsDeleted && mParent.UID != this.ParentUID))
					mParent = AccountBudgetItemFactory.GetFactory().GetBudgetItem(this.JobAttachedTo, this.ParentUID);
				return mParent;
			}
			set	{ this.MoveTo((AccountBudgetItem)value); }
		}

		/// <summary>
		/// Does nothing when the new parent's UID already equals ParentUID (Guid.Empty stands for
		/// no parent). Otherwise it works inside a batch with constraints disabled. The old parent
		/// is read before ParentUID changes, because the Parent getter follows ParentUID.
		/// </summary>
		public AccountBudgetItem MoveTo(AccountBudgetItem parent)
		{
			AccountBudgetItem item = this;
			Guid parentUID = (parent == null) ? Guid.Empty : parent.UID;
			if (!parentUID.Equals(this.ParentUID))
			{
				using (BatchHelper helper = new BatchHelper(mJob, true, mFactory, AccountFactory.GetFactory()))
				{
					helper.DisableConstraints(mFactory);
					helper.BeginBatchOperation();

					AccountBudgetItem oldParent = this.Parent as AccountBudgetItem;

					item.ParentUID = parentUID;

					if (oldParent != null)
						oldParent.RequestCalculation(true);

					if (parent != null)
						parent.RequestCalculation(true);
				}
			}
			return item;
		}

		/// <summary>
		/// Re-resolves whenever the cached account does not match AccountUID, and returns null for
		/// a deleted account. Many getters here depend on that null.
		/// </summary>
		public Account Account
		{
			get
			{
				if (mAccount == null || !mAccount.UID.Equals(this.AccountUID))
					mAccount = AccountFactory.GetFactory().GetAccount(mJob, this.AccountUID);
				if (mAccount != null && mAccount.IsDeleted)
					mAccount = null;
				return mAccount;
			}
		}

		/// <summary>
		/// True when at least one BudgetChangeDetail row references this item.
		/// </summary>
		public bool HasChangesRecorded
		{
			get { return BudgetChangeDetailFactory.GetFactory().GetBusinessObjectsCount(mJob, "AccountBudgetItemUID", this.UID) > 0; }
		}

		/// <summary>
		/// Queries the factory again on every access; nothing is cached.
		/// </summary>
		internal IEnumerable<BudgetChangeDetail> Details
		{
			get { return BudgetChangeDetailFactory.GetFactory().GetBusinessObjects(mJob, "AccountBudgetItemUID", this.UID).OfType<BudgetChangeDetail>(); }
		}

		BusinessObject[] IAccountBudgetItem.GetDetails()
		{
			return this.Details.Cast<BusinessObject>().ToArray();
		}

		/// <summary>
		/// All items whose ParentUID equals this item's UID, fetched again on each access.
		/// </summary>
		internal IEnumerable<AccountBudgetItem> Children
		{
			get { return mFactory.GetBusinessObjects(mJob, "ParentUID", this.UID).OfType<AccountBudgetItem>(); }
		}

		/// <summary>
		/// Accumulator for a budget's quantity, man hours, total cost and per-category costs. It
		/// remembers its starting values so that changes can be checked against them.
		/// </summary>
		[Serializable]
		public class ChangeValues : ICloneable
		{
			/// <summary>
			/// Deep copy taken at the end of the constructor; IsValid and GetViolationMessage
			/// compare against it.
			/// </summary>
			private ChangeValues mOriginalValues;

			public double Quantity { get; set; }
			public double ManHours { get; set; }
			public double TotalCost { get; set; }
			public double[] TotalCostsByCategory { get; private set; }

			/// <summary>
			/// Maps property names to BudgetChangeDetail column names, used only to look up
			/// captions and formats for messages.
			/// </summary>
			private static readonly Dictionary<string, string> mColumnNameByPropertyName = new Dictionary<string, string>
            {
                 { "Quantity" , "CurrentBudgetQuantity"},
                 { "ManHours" , "CurrentBudgetManHours"},
                 { "TotalCost" , "CurrentBudgetTotalCost"},
            };

			/// <summary>
			/// Starts from a zeroed category array. An original item contributes its original
			/// quantity, and a node-original item also contributes its node man hours and node
			/// costs, with TotalCost taken from category 0.
			/// </summary>
			public ChangeValues(AccountBudgetItem budgetItem)
			{
				this.TotalCostsByCategory = CostCategoryManager.CreateCostsArray();

				if (budgetItem != null && budgetItem.IsOriginal)
				{
					this.Quantity = budgetItem.OriginalQuantity.StoredValue;
					if (budgetItem.IsNodeOriginal)
					{
						this.ManHours = budgetItem.NodeOriginalManHours;
						this.TotalCost = budgetItem.GetNodeOriginalTotalCostValue(0);
						for (int i = 0; i < this.TotalCostsByCategory.Length; i++)
							this.TotalCostsByCategory[i] = budgetItem.GetNodeOriginalTotalCostValue(i);
					}
				}

				mOriginalValues = (ChangeValues)this.Clone();
			}

			/// <summary>
			/// A value passes if it is zero within IsZero, positive, or not below its starting
			/// value, so only a negative value that fell below its start fails. E.g. start -5 and
			/// now -3 passes; start 0 and now -2 fails. Categories are checked only at index 0 and
			/// the top-level indices.
			/// </summary>
			public bool IsValid
			{
				get
				{
					bool result = (IsZero(this.Quantity) || this.Quantity > 0 || this.Quantity >= mOriginalValues.Quantity)
						&& (IsZero(this.ManHours) || this.ManHours > 0 || this.ManHours >= mOriginalValues.ManHours)
						&& (IsZero(this.TotalCost) || this.TotalCost > 0 || this.TotalCost >= mOriginalValues.TotalCost);
					for (int i = 0; result && i < this.TotalCostsByCategory.Length; i++)
					{
						if (!IsZero(this.TotalCostsByCategory[i]) && this.TotalCostsByCategory[i] < 0 && this.TotalCostsByCategory[i] < mOriginalValues.TotalCostsByCategory[i]
							&& IsTopLevelCostCategoryIndex(i))
								result = false;
					}
					return result;
				}
			}

			/// <summary>
			/// Snaps values that IsZero treats as zero to exactly 0, so rounding residue from
			/// summing is not written to columns.
			/// </summary>
			public void Normalize()
			{
				if (IsZero(this.Quantity))
					this.Quantity = 0;
				if (IsZero(this.ManHours))
					this.ManHours = 0;
				if (IsZero(this.TotalCost))
					this.TotalCost = 0;

				for (int i = 0; i < this.TotalCostsByCategory.Length; i++)
				{
					if (IsZero(this.TotalCostsByCategory[i]))
						this.TotalCostsByCategory[i] = 0;
				}
			}

			private bool IsTopLevelCostCategoryIndex(int index)
			{
				return index == 0 || Array.IndexOf(CostCategoryManager.TopLevelCategoryIndices, index) >= 0;
			}

			/// <summary>
			/// Returns null for names without a mapping or without column info in the
			/// BudgetChangeDetail factory.
			/// </summary>
			private ColumnInfo GetColumnInfo(string propertyName)
			{
				string columnName;
				if (propertyName != null && mColumnNameByPropertyName.TryGetValue(propertyName, out columnName) &&
					columnName != null)
				{
					ColumnInfo info = BudgetChangeDetailFactory.GetFactory().GetColumnInfo(columnName);
					if (info != null)
						return info;
				}
				return null;
			}

			/// <summary>
			/// Lists only quantity and man hours violations, as lines like "\tCaption: value" under
			/// the account's text. It returns null when the values are valid, when the account is
			/// null or deleted, or when only costs are violated.
			/// </summary>
			public string GetViolationMessage(Account account)
			{
				if (account != null && !account.IsDeleted && !this.IsValid)
				{
					List<string> violations = new List<string>();
					foreach(var item in new[]
					{
						new { Name="Quantity",Value=this.Quantity,OrigValue=this.mOriginalValues.Quantity},
						new { Name="ManHours",Value=this.ManHours,OrigValue=this.mOriginalValues.ManHours},
					})
					{
						if (!IsZero(item.Value) && item.Value < 0 && item.Value < item.OrigValue)
						{
							ColumnInfo info = GetColumnInfo(item.Name);
							violations.Add(string.Format("\t{0}: {1}", info.CleanCaption, FormatValue(account, info, item.Value)));
						}
					}
					if (violations.Count == 0)
						return null;
					return string.Format("{0}:\n{1}", account.ToString(), string.Join("\n", violations.ToArray()));
				}
				return null;
			}

			/// <summary>
			/// Converts unit-of-measure-dependent stored values for display. A value smaller than
			/// the column's last shown digit, e.g. -0.004 at precision 2, is formatted with
			/// DecimalPrecision.Calculated instead of the column's own precision.
			/// </summary>
			private string FormatValue(Account account, ColumnInfo info, double value)
			{
				if (info.mIsUnitOfMeasureDependentColumn)
					value = JobServices.Quantity.GetDisplayValue(value, account, account.IsUnitValue(info), ViewDependentValueType.Stored);

				FieldFormat format;
				int precision = DecimalPrecisionController.FormatInfo.GetPrecision(info.DecimalPrecision, info.FieldFormat, out format);
				if (Math.Abs(value) < Math.Pow(10, -precision))
					return DecimalPrecisionController.FormatValue(DecimalPrecision.Calculated, info.FieldFormat, account.DisplayedCurrency, value);
				else
					return DecimalPrecisionController.FormatValue(info.DecimalPrecision, info.FieldFormat, account.DisplayedCurrency, value);
			}

			/// <summary>
			/// MemberwiseClone shares arrays, so the category array is copied explicitly. Without
			/// that copy, accumulating into this instance would also change the baseline snapshot.
			/// </summary>
			public object Clone()
			{
				ChangeValues item = (ChangeValues)this.MemberwiseClone();

				item.TotalCostsByCategory = (double[])this.TotalCostsByCategory.Clone();

				return item;
			}
		}

		#endregion Methods 

		/// <summary>
		/// True only while Calculate runs; the finally block resets it even if Calculate throws.
		/// </summary>
		public bool IsCalculating { get; private set; }

		/// <summary>
		/// Set when a calculation is pending and cleared at the start of Calculate. It stops an
		/// item from being queued twice in one batch.
		/// </summary>
		bool mIsCalculationRequested;
		/// <summary>
		/// If the item is already pending during a batch, it only makes sure the parent is pending.
		/// Otherwise it marks itself and either queues with the factory or, outside a batch and
		/// when not deleted, calculates at once. The parent call uses the overload that sets
		/// updateParent, so the request climbs to the root.
		/// </summary>
		internal void RequestCalculation(bool updateParent)
		{
			if (mIsCalculationRequested && mFactory.IsBatchOperationInProgress(mJob))
			{
				if (updateParent && this.Parent != null && !((AccountBudgetItem)this.Parent).mIsCalculationRequested)
					((AccountBudgetItem)this.Parent).RequestCalculation();
				return;
			}

			mIsCalculationRequested = true;
			if (mFactory.IsBatchOperationInProgress(mJob))
			{
				((AccountBudgetItemFactory)mFactory).RequestRecalculation(this);
			}
			else if (!this.IsDeleted)
			{
				Calculate();
			}

			if (updateParent && this.Parent != null)
				((AccountBudgetItem)this.Parent).RequestCalculation();
		}

		/// <summary>
		/// Same as requesting with parent propagation enabled.
		/// </summary>
		public void RequestCalculation()
		{
			this.RequestCalculation(true);
		}

		/// <summary>
		/// Recomputes this item from its own snapshot, approved change details and its children,
		/// which must already be calculated because their stored roll-ups are read directly.
		/// </summary>
		internal void Calculate()
		{
			try
			{
				mIsCalculationRequested = false;
				IsCalculating = true;
				bool plannedViewChanged = false;
				bool currentViewChanged = false;
				bool quantityZero = false;

				List<AccountBudgetItem> children = this.Children.ToList();

				// Original view: the snapshot plus each child's rolled-up original values. E.g.
				// own snapshot of 100 man hours with children at 40 and 60 gives OriginalManHours
				// 200.
				ChangeValues originalViewValues = new ChangeValues(this);
				if (children.Any())
				{
					originalViewValues = children.Aggregate(originalViewValues, (total, child) =>
					{
						for (int i = 0; i < total.TotalCostsByCategory.Length; i++)
							total.TotalCostsByCategory[i] += child.GetOriginalTotalCostValue(i);
						total.ManHours += child.OriginalManHours;
						total.TotalCost += child.OriginalTotalCost;
						return total;
					});
				}

				// Current view: the snapshot plus approved change details (no pending change is
				// included), then plus each child's rolled-up current values.
				ChangeValues currentViewValues = GetChangeValues(null);
				if (children.Any())
				{
					currentViewValues = children.Aggregate(currentViewValues, (total, child) =>
					{
						for (int i = 0; i < total.TotalCostsByCategory.Length; i++)
							total.TotalCostsByCategory[i] += child.GetCurrentTotalCostValue(i);
						total.ManHours += child.CurrentManHours;
						total.TotalCost += child.CurrentTotalCost;
						return total;
					});
				}

				originalViewValues.Normalize();
				// Only the scalar setters feed the changed flags reported to the account; the
				// per-category setters below do not.
				if (this.SetColumnValueDirect("OriginalManHours", originalViewValues.ManHours))
					plannedViewChanged = true;
				if (this.SetColumnValueDirect("OriginalTotalCost", originalViewValues.TotalCost))
					plannedViewChanged = true;
				// Avoids division by zero. Otherwise unit cost is total over quantity, e.g. 1200 /
				// 40 = 30 per unit.
				if (IsZero(this.OriginalQuantity))
				{
					if (this.SetColumnValueDirect("OriginalUnitCost", this.ZeroUnitQuantityObject))
						plannedViewChanged = true;
				}
				else if (this.SetColumnValueDirect("OriginalUnitCost", this.OriginalTotalCost / this.OriginalQuantity))
					plannedViewChanged = true;

				for (int i = 0; i < originalViewValues.TotalCostsByCategory.Length; i++)
					this.SetOriginalTotalCostValue(i, originalViewValues.TotalCostsByCategory[i]);

				currentViewValues.Normalize();
				if (quantityZero || IsZero(this.OriginalQuantity))
				{
					if (this.SetColumnValueDirect("CurrentQuantity", new Quantity(this, currentViewValues.Quantity, ViewDependentValueType.Stored)))
						currentViewChanged = true;
				}
				else
				{
					if (this.SetColumnValueDirect("CurrentQuantity",
						new Quantity(this, currentViewValues.Quantity, ViewDependentValueType.Stored)))
						currentViewChanged = true;
				}
				if (this.SetColumnValueDirect("CurrentManHours", currentViewValues.ManHours))
					currentViewChanged = true;
				if (this.SetColumnValueDirect("CurrentTotalCost", currentViewValues.TotalCost))
					currentViewChanged = true;
				// Same zero-quantity guard for the current unit cost, using the quantity just
				// written.
				if (IsZero(this.CurrentQuantity))
				{
					if (this.SetColumnValueDirect("CurrentUnitCost", this.ZeroUnitQuantityObject))
						currentViewChanged = true;
				}
				else if (this.SetColumnValueDirect("CurrentUnitCost", this.CurrentTotalCost / this.CurrentQuantity))
					currentViewChanged = true;

				for (int i = 0; i < currentViewValues.TotalCostsByCategory.Length; i++)
					this.SetCurrentTotalCostValue(i, currentViewValues.TotalCostsByCategory[i]);

				// Refreshes the top-level copies and, when any changed, the change details too.
				UpdateCurrentTopLevelCategoryCosts(true);

				Account account = this.Account;
				// Tells the account which views changed so it can react.
				if (account != null)
					account.OnBudgetUpdated(plannedViewChanged, currentViewChanged);
			}
			finally
			{
				IsCalculating = false;
			}
		}

		/// <summary>
		/// Read-only display columns taken from the account. They are null without an account;
		/// PhaseCode is always null.
		/// </summary>
		[DatabaseColumn("Description", SqlDbType.NVarChar, 300, IsDatabaseColumn = false, IsReadOnly = true)]
		public string Description
		{
			get { return (this.Account == null) ? null : this.Account.Description; }
		}

		[DatabaseColumn("WbsCode", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, IsReadOnly = true)]
		public string WbsCode
		{
			get { return (this.Account == null) ? null : this.Account.Code; }
		}

		[DatabaseColumn("PhaseCode", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, IsReadOnly = true)]
		public string PhaseCode { get { return null; } }

		[DatabaseColumn("AccountCode", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, IsReadOnly = true)]
		public string AccountCode { get { return (this.Account == null) ? null : this.Account.Code; } }

		Account mAccount;
		AccountBudgetItem mParent;

		/// <summary>
		/// Every account budget item accepts cost changes.
		/// </summary>
		[DatabaseColumn("CanHaveCostChange", SqlDbType.Bit, 1, IsReadOnly = true, IsDatabaseColumn = false)]
		public bool CanHaveCostChange { get { return true; } }

		private AccountUtilization GetAccountUtilization()
		{
			return AccountUtilizationFactory.GetFactory().GetAccountUtilization(mJob, this.Account);
		}

		/// <summary>
		/// Checks validity as if the given change were applied on top of all approved ones.
		/// </summary>
		public bool GetChangeIsValid(Change change)
		{
			return this.GetChangeValues(change).IsValid;
		}

		/// <summary>
		/// Starts from the snapshot and adds every detail that is approved or belongs to the given
		/// change. With null it adds only approved details. Each detail's cost array is read for as
		/// many categories as the accumulator holds.
		/// </summary>
		internal ChangeValues GetChangeValues(Change change)
		{
			return this.Details.Where(d => (change != null && d.ChangeUID == change.UID) || d.IsApproved).Aggregate(
				new ChangeValues(this), (total, d) =>
				{
					double[] values = d.GetTotalCosts();
					for (int i = 0; i < total.TotalCostsByCategory.Length; i++)
					{
						total.TotalCostsByCategory[i] += values[i];
					}
					total.Quantity += d.QuantityChange.StoredValue;
					total.ManHours += d.ManHourChange;
					total.TotalCost += d.TotalBudgetChange;
					return total;
				});
		}

		#region IBudgetItem Members

		#region Budget Deltas

		/// <summary>
		/// Deltas within 1e-8 in magnitude count as no difference.
		/// </summary>
		[DatabaseColumn("IsCurrentBudgetQuantityDelta", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsCurrentBudgetQuantityDelta
		{
			get { return Math.Abs(this.GetCurrentBudgetQuantityDelta().StoredValue) > 0.00000001; }
		}

		/// <summary>
		/// Account quantity minus current budget quantity; e.g. account 120 and current 100 gives
		/// 20. Zero without an account.
		/// </summary>
		public Quantity GetCurrentBudgetQuantityDelta()
		{
			if (this.Account == null)
				return this.ZeroQuantityObject;

			Quantity budget = this.Account.Quantity;
			Quantity quantity = this.CurrentQuantity;
			return budget - quantity;
		}

		[DatabaseColumn("IsCurrentBudgetManHoursDelta", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsCurrentBudgetManHoursDelta
		{
			get { return Math.Abs(this.GetCurrentBudgetManHoursDelta()) > 0.00000001; }
		}

		/// <summary>
		/// Node estimate man hours from the account utilization minus this node's own current man
		/// hours (children excluded); e.g. 320 - 300 = 20. It returns 0 without a utilization.
		/// </summary>
		public double GetCurrentBudgetManHoursDelta()
		{
			AccountUtilization utilization = GetAccountUtilization();
			if (utilization == null)
				return 0;

			double manHours = utilization.GetNodeCurrentEstimateManHours(mJob.ExcludeMaintenanceFromPlannedManHours);
			double manHoursLessChange = this.GetNodeCurrentManHours();

			return manHours - manHoursLessChange;
		}

		[DatabaseColumn("IsCurrentBudgetTotalCostDelta", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsCurrentBudgetTotalCostDelta
		{
			get
			{
				double[] changeByCategory = this.GetCurrentBudgetTotalCostDelta();
				return changeByCategory.Any(c => Math.Abs(c) > BudgetChangeDetail.ZeroEpsilonForBudgetChange);
			}
		}

		/// <summary>
		/// For each child category, the utilization's node cost minus this node's own current cost.
		/// CostCategoryManager.Summarize then processes the array in place. Without a utilization
		/// the array stays zeroed but is still summarised.
		/// </summary>
		public double[] GetCurrentBudgetTotalCostDelta()
		{
			double[] change = new double[CostCategoryManager.NumberOfCostCategories];
			AccountUtilization utilization = GetAccountUtilization();
			if (utilization != null)
			{
				foreach (int index in CostCategoryManager.ChildCostCategoryIndices)
				{
					double budget = utilization.GetNodeCategoryTotalCost(index);
					double budgetLessChange = this.GetNodeCurrentTotalCostValue(index);
					change[index] = budget - budgetLessChange;
				}
			}
			CostCategoryManager.Summarize(change);
			return change;
		}

		#endregion

		/// <summary>
		/// Explicit interface implementations that forward to the inherited IsDeleted.
		/// </summary>
		bool IBudgetItem.IsDeleted
		{
			get { return this.IsDeleted; }
		}

		#endregion
		
		bool IAccountBudgetItem.IsDeleted
		{
			get { return IsDeleted; }
		}
	}
}
