/*
 * Records one budget line's change within a Change: the quantity, man-hour and per-category cost
 * deltas for either a cost-item or an account budget item. Cost edits go through SetTotalCost,
 * which rebuilds the 103 category values, rolls them up with CostCategoryManager.Summarize and
 * writes every cost column. It then refreshes the 10 top-level columns and sets TotalBudgetChange
 * from category 0. The read-only "current" columns come from the linked budget item, which is
 * found lazily from cached lookups keyed by the stored UIDs. Before a change value is stored,
 * PreProcessDataColumnEvent snaps it so that the line's total, or the change's total, lands
 * exactly on zero when it is within display rounding.
 */
using System;
using System.Data;
using TalvoNix.JobServices;
using TalvoNix.CostItemServices;
using TalvoNix.DataFoundationServices;
using TalvoNix.UserInterface;
using TalvoNix.UnitConversionServices;
using TalvoNix.SecurityServices;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using System.Linq;

namespace TalvoNix.PayItemServices.Budget
{
	[Serializable]
	public class BudgetChangeDetail : BusinessObject, ICostItem, IRateDrivenCostItem
	{
		/// <summary>
		/// Each category i has a stored column named TotalCostValueColumnNamePrefix + i, so the
		/// columns run from "_TotalCost@0" to "_TotalCost@102".
		/// </summary>
		internal const int NumberOfCategories = 103;
		internal const string TotalCostValueColumnNamePrefix = "_TotalCost@";
		internal const string CurrentTotalCostValueColumnNamePrefix = "_CurrentTotalCost@";
		/// <summary>
		/// Top-level column i mirrors the category at
		/// CostCategoryManager.TopLevelCategoryIndices[i]; it is derived and not a database column.
		/// </summary>
		internal const int NumberOfTopLevelCostCategories = 10;
		internal const string TopLevelCostValueNamePrefix = "_TopLevelCategoryTotalCost@";
		internal const string CurrentTopLevelCostValueNamePrefix = "_CurrentTopLevelCategoryTotalCost@";

		/// <summary>
		/// Cached owning change; the Change property re-fetches it whenever ChangeUID no longer
		/// matches.
		/// </summary>
		private Change mChange;
		/// <summary>
		/// Scratch arrays reused across calls to avoid reallocating; GetTotalCosts hands
		/// mSummarizedCosts out directly, so callers see it overwritten by later cost calls.
		/// </summary>
		private double[] mImmediateCosts;
		private double[] mSummarizedCosts;
		private double[] mSubjectCosts;

		/// <summary>
		/// Static and shared by every instance; filled once by CacheValues and then indexed by all
		/// cost accessors.
		/// </summary>
		private static string[] mTotalCostColumnNames;
		private static string[] mTopLevelTotalCostColumnNames;

		/// <summary>
		/// Cached budget items, re-fetched by their properties when the stored UID changes.
		/// </summary>
		private CostItemBudgetItem mCostItemBudgetItem;
		private AccountBudgetItem mAccountBudgetItem;

		#region Constructors

		protected internal BudgetChangeDetail()
            : base()
        {
        }

        /// <summary>
        /// Builds a detail from already loaded column values.
        /// </summary>
        protected internal BudgetChangeDetail(Job job, object[] columnValues, BudgetChangeDetailFactory factory)
            : base(job, columnValues, factory)
        {
        }

        /// <summary>
        /// Links a new detail to its change and, when given, to a budget item; only the UID pair
        /// matching the item's concrete type is set, and neither pair is set for null or for
        /// another IBudgetItem type.
        /// </summary>
        public BudgetChangeDetail(Job job, Change change, IBudgetItem budgetItem, BudgetChangeDetailFactory factory)
			: base(job, factory)
		{
			ChangeUID = change.UID;
			if (budgetItem != null)
			{
				CostItemBudgetItem costItemBudgetItem = budgetItem as CostItemBudgetItem;
				AccountBudgetItem accountBudgetItem = budgetItem as AccountBudgetItem;
				if (costItemBudgetItem != null)
				{
					CostItemBudgetItemUID = costItemBudgetItem.UID;
					CostItemUID = costItemBudgetItem.CostItemUID;
				}
				else if (accountBudgetItem != null)
				{
					AccountBudgetItemUID = accountBudgetItem.UID;
					AccountUID = accountBudgetItem.AccountUID;
				}
			}
        }

		#pragma warning disable 618
		/// <summary>
		/// Drops cached related objects and scratch arrays before base disposal; the static name
		/// arrays stay in place for other instances.
		/// </summary>
		protected override void Dispose()
		#pragma warning restore 618
		{
			mChange = null;
			mCostItemBudgetItem = null;
			mAccountBudgetItem = null;

			mImmediateCosts = null;
			mSummarizedCosts = null;
			mSubjectCosts = null;

			base.Dispose();
		}

		#endregion

		#region Record Selection Valid

		public override bool CanBeDisplayedInRecord
		{
			get
			{
				return true;
			}
		}

		public override Type GetRecordDialogType()
		{
			return typeof(GUI.BudgetChangeDetailRecordDialog);
		}

		#endregion

		#region Global Column / Cached Value Handling

		/// <summary>
		/// Builds the column name arrays only on the first call; because they are static, later
		/// instances skip the loops.
		/// </summary>
		protected override void CacheValues()
		{
			if (mTotalCostColumnNames == null)
			{
				mTotalCostColumnNames = new string[NumberOfCategories];
				for (int i = 0; i < NumberOfCategories; i++)
				{
					mTotalCostColumnNames[i] = BudgetChangeDetail.TotalCostValueColumnNamePrefix + i;
				}
			}

			// Cache the names of the top level category cost columns.
			if (mTopLevelTotalCostColumnNames == null)
			{
				mTopLevelTotalCostColumnNames = new string[NumberOfTopLevelCostCategories];
				for (int i = 0; i < NumberOfTopLevelCostCategories; i++)
				{
					mTopLevelTotalCostColumnNames[i] = BudgetChangeDetail.TopLevelCostValueNamePrefix + i;
				}
			}
		}

		/// <summary>
		/// Zeroes all 103 category and 10 top-level cost columns after the base defaults; this
		/// depends on CacheValues having filled the name arrays.
		/// </summary>
		protected override void SetDefaultValues()
		{
			base.SetDefaultValues();
			for (int i = 0; i < NumberOfCategories; i++)
			{
				SetColumnValueDirect(mTotalCostColumnNames[i], 0);
			}
			// Set the default values of the top level category cost columns to 0.
			for (int i = 0; i < NumberOfTopLevelCostCategories; i++)
			{
				SetColumnValueDirect(mTopLevelTotalCostColumnNames[i], 0);
			}
		}

		#endregion

		#region Snapshot Supert

		public override bool UseSnapshots
		{
			get { return true; }
		}

		/// <summary>
		/// The top-level columns are not database columns, so after a restore they and
		/// TotalBudgetChange are recomputed from the restored category columns; setting
		/// TotalBudgetChange requests a change recalculation only if the value differs.
		/// </summary>
		protected override void RestoreSnapshotEx(Guid snapshotId)
		{
			base.RestoreSnapshotEx(snapshotId);
			UpdateTopLevelCategoryCosts();
			TotalBudgetChange = GetTotalCost(0);
		}

		#endregion

		#region Delete Support

		/// <summary>
		/// Captures the owning Change before deletion so that PostDelete can still reach it
		/// afterwards.
		/// </summary>
		protected override object[] DeleteEx(object caller)
		{
			return new object[] { Change };
		}

		/// <summary>
		/// Asks the parent change to recalculate its totals, unless that change is itself deleted
		/// or being deleted.
		/// </summary>
		protected override void PostDelete(object caller, object[] args)
		{
			if (args != null && args.Length > 0)
			{
				Change change = args[0] as Change;
				if (change != null)
				{
					if (change.IsDeleted == false && change.IsDeleting == false)
					{
						change.RequestCalculation();
					}
				}
			}
		}

		#endregion

		#region Columns

		/// <summary>
		/// Owner link to the cost item; its setter refreshes the derived display columns only when
		/// SetColumnValueDirect reports a real change.
		/// </summary>
		[DatabaseColumn("CostItemUID", SqlDbType.UniqueIdentifier, 16,
			HumanReadableIndex = 1f, Fixed = FixedColumn.Left, FactoryName = "TalvoNix.CostItemServices.CostItemFactory", IsNullAllowed = false, IsOwner = true,
			PickRegisterImageName = "CBS.svg", IsPickSettingColumnValue = true)]
		public Guid CostItemUID
		{
			get
			{
				return GetColumnGuid("CostItemUID");
			}
			set
			{
				if (SetColumnValueDirect("CostItemUID", value))
				{
					UpdateDisplayFields();
				}
			}
		}

		/// <summary>
		/// Raises update notifications for every column derived from the budget item inside one
		/// batch, so listeners receive them together.
		/// </summary>
		private void UpdateDisplayFields()
		{
			using (new BatchHelper(mJob, mFactory))
			{
				OnBusinessObjectUpdated("WbsCode", WbsCode);
				OnBusinessObjectUpdated("PhaseCode", PhaseCode);
				OnBusinessObjectUpdated("AccountUID", AccountUID);
				OnBusinessObjectUpdated("Description", Description);
				OnBusinessObjectUpdated("UnitOfMeasureUID", UnitOfMeasureUID);
				OnBusinessObjectUpdated("AlternateUnitOfMeasureUID", AlternateUnitOfMeasureUID);
				OnBusinessObjectUpdated("CurrencyUID", CurrencyUID);
			}
		}

		/// <summary>
		/// This and the following code and description columns read through BudgetItem and are null
		/// when no budget item resolves.
		/// </summary>
		[DatabaseColumn("WbsCode", SqlDbType.NVarChar, 50,
			IsDatabaseColumn = false, IsReadOnly = true)]
		public string WbsCode
		{
			get
			{
				return BudgetItem == null ? null : BudgetItem.WbsCode;
			}
		}

		[DatabaseColumn("HiddenSort", SqlDbType.NVarChar, 100,
			IsDatabaseColumn = false)]
		public string HiddenSort
		{
			get
			{
				return BudgetItem == null ? null : BudgetItem.HiddenSort;
			}
		}

		[DatabaseColumn("PhaseCode", SqlDbType.NVarChar, 50,
			IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 1.1f, Fixed = FixedColumn.Left)]
		public string PhaseCode
		{
			get
			{
				return BudgetItem == null ? null : BudgetItem.PhaseCode;
			}
		}

		/// <summary>
		/// The getter takes the account from the budget item, Guid.Empty without one; the setter
		/// writes the column and refreshes the display fields on change.
		/// </summary>
		[DatabaseColumn("AccountUID", SqlDbType.UniqueIdentifier, 16,
			IsDatabaseColumn = false, HumanReadableIndex = 1.2f, Fixed = FixedColumn.Left, FactoryName = "TalvoNix.DataFoundationServices.AccountFactory",
			PickRegisterImageName = "FoundationSetupData.svg", IsPickSettingColumnValue = true)]
		public Guid AccountUID
		{
			get
			{
				return BudgetItem == null ? Guid.Empty : BudgetItem.AccountUID;
			}
			set
			{
				if (SetColumnValueDirect("AccountUID", value))
				{
					UpdateDisplayFields();
				}
			}
		}

		[DatabaseColumn("AccountCode", SqlDbType.NVarChar, 50,
			IsDatabaseColumn = false, IsReadOnly = true)]
		public string AccountCode
		{
			get
			{
				return BudgetItem == null ? null : BudgetItem.AccountCode;
			}
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 300,
			IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 1.3f, Fixed = FixedColumn.Left)]
		public string Description
		{
			get
			{
				return BudgetItem == null ? null : BudgetItem.Description;
			}
		}

		/// <summary>
		/// Owner link used by the Change property to find the parent change.
		/// </summary>
		[DatabaseColumn("ChangeUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.PayItemServices.Budget.ChangeFactory", IsNullAllowed = false, IsOwner = true)]
		public Guid ChangeUID
		{
			get
			{
				return GetColumnGuid("ChangeUID");
			}
			set
			{
				SetColumnValueDirect("ChangeUID", value);
			}
		}

		[DatabaseColumn("CostItemBudgetItemUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.PayItemServices.Budget.CostItemBudgetItemFactory", IsOwner = true)]
		public Guid CostItemBudgetItemUID
		{
			get
			{
				return GetColumnGuid("CostItemBudgetItemUID");
			}
			set
			{
				SetColumnValueDirect("CostItemBudgetItemUID", value);
			}
		}

		[DatabaseColumn("AccountBudgetItemUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.PayItemServices.Budget.AccountBudgetItemFactory", IsOwner = true)]
		public Guid AccountBudgetItemUID
		{
			get
			{
				return GetColumnGuid("AccountBudgetItemUID");
			}
			set
			{
				SetColumnValueDirect("AccountBudgetItemUID", value);
			}
		}

		/// <summary>
		/// Quantity delta in view-dependent units; an actual change asks the parent change to
		/// recalculate.
		/// </summary>
		[DatabaseColumn("QuantityChange", SqlDbType.Float, 8,
			 HumanReadableIndex = 2, DecimalPrecision = DecimalPrecision.Two,
			SummaryFormat = "{0:n}", IsCustomSummary = true)]
		[ViewDependentColumn("QuantityChange", ViewDependency.UnitOfMeasure)]
		public Quantity QuantityChange
		{
			get
			{
				return GetColumnQuantity("QuantityChange");
			}
			set
			{
				if (SetColumnValueDirect("QuantityChange", value))
				{
					Change.RequestCalculation();
				}
			}
		}

		/// <summary>
		/// Current budget quantity of the linked item, or the base zero quantity when no item
		/// resolves.
		/// </summary>
		[DatabaseColumn("CurrentBudgetQuantity", SqlDbType.Float, 8,
			HumanReadableIndex = 2.1f, IsDatabaseColumn = false, IsReadOnly = true, CaptionFactoryName = "TalvoNix.CostItemServices.CostItemFactory",
			DecimalPrecision = DecimalPrecision.Two)]
		[ViewDependentColumn("CurrentBudgetQuantity", ViewDependency.UnitOfMeasure)]
		public Quantity CurrentBudgetQuantity
		{
			get
			{
				return BudgetItem == null ? base.ZeroQuantityObject : BudgetItem.CurrentQuantity;
			}
		}

		/// <summary>
		/// Uses the budget item's unit-of-measure provider when one exists, so quantities display
		/// in the item's units.
		/// </summary>
		public override BusinessObject DefaultUnitOfMeasureProvider
		{
			get
			{
				return BudgetItem != null ? BudgetItem.DefaultUnitOfMeasureProvider : base.DefaultUnitOfMeasureProvider;
			}
		}

		/// <summary>
		/// Unit and currency columns are read-only views of the budget item and return Guid.Empty
		/// without one.
		/// </summary>
		[DatabaseColumn("UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16,
			IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 3, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory",
			IsUnitOfMeasureColumn = true)]
		public override Guid UnitOfMeasureUID
		{
			get { return BudgetItem == null ? Guid.Empty : BudgetItem.UnitOfMeasureUID; }
			set { base.UnitOfMeasureUID = value; }
		}

		[DatabaseColumn("AlternateUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16,
			IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory")]
		public override Guid AlternateUnitOfMeasureUID
		{
			get
			{
				return BudgetItem == null ? Guid.Empty : BudgetItem.AlternateUnitOfMeasureUID;
			}
			set
			{
				base.AlternateUnitOfMeasureUID = value;
			}
		}

		/// <summary>
		/// Man-hour delta; like QuantityChange, an actual change triggers change recalculation.
		/// </summary>
		[DatabaseColumn("ManHourChange", SqlDbType.Float, 8,
			HumanReadableIndex = 4, DecimalPrecision = DecimalPrecision.Two, SummaryFormat = "{0:n}", IsCustomSummary = true)]
		public double ManHourChange
		{
			get
			{
				return GetColumnDouble("ManHourChange");
			}
			set
			{
				if (SetColumnValueDirect("ManHourChange", value))
				{
					Change.RequestCalculation();
				}
			}
		}

		[DatabaseColumn("CurrentBudgetManHours", SqlDbType.Float, 8,
			HumanReadableIndex = 4.1f, IsDatabaseColumn = false, IsReadOnly = true, CaptionFactoryName = "TalvoNix.CostItemServices.CostItemFactory",
			DecimalPrecision = DecimalPrecision.Two)]
		public double CurrentBudgetManHours
		{
			get
			{
				return BudgetItem == null ? 0 : BudgetItem.CurrentManHours;
			}
		}

		/// <summary>
		/// Kept equal to category 0's summarized total by SetTotalCost and RestoreSnapshotEx.
		/// </summary>
		[DatabaseColumn("TotalBudgetChange", SqlDbType.Float, 8,
			IsReadOnly = true, HumanReadableIndex = 5, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true)]
		[ViewDependentColumn("TotalBudgetChange", ViewDependency.Currency)]
		public double TotalBudgetChange
		{
			get
			{
				return GetColumnDouble("TotalBudgetChange");
			}
			set
			{
				if (SetColumnValueDirect("TotalBudgetChange", value))
				{
					Change.RequestCalculation();
				}
			}
		}

		[DatabaseColumn("CurrentBudgetTotalCost", SqlDbType.Float, 8,
			HumanReadableIndex = 5.1f, IsDatabaseColumn = false, IsReadOnly = true, CaptionFactoryName = "TalvoNix.CostItemServices.CostItemFactory",
			DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true)]
		[ViewDependentColumn("CurrentBudgetTotalCost", ViewDependency.Currency)]
		public double CurrentBudgetTotalCost
		{
			get
			{
				return BudgetItem == null ? 0 : BudgetItem.CurrentTotalCost;
			}
		}

		[DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16,
			IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 6, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory",
			IsCurrencyColumn = true)]
		public override Guid CurrencyUID
		{
			get { return BudgetItem == null ? Guid.Empty : BudgetItem.CurrencyUID; }
			set { base.CurrencyUID = value; }
		}

		/// <summary>
		/// Indexed, non-stored column; index runs from 0 to 9.
		/// </summary>
		[DatabaseColumn("_TopLevelCategoryTotalCost@", SqlDbType.Float, 8,
			IsDatabaseColumn = false, NumberOfIndices = NumberOfTopLevelCostCategories, HumanReadableIndex = 60,
			DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true)]
		[ViewDependentColumn("_TopLevelCategoryTotalCost@", ViewDependency.Currency, NumberOfIndices = NumberOfTopLevelCostCategories)]
		public double GetTopLevelCategoryTotalCost(int index)
		{
			// The cost for each of the top level categories is stored in a separate column.
			// This allows us to sum the Cost Change column without having to calculate the cost
			// of the 103 child categories in the database.
			return GetColumnDouble(mTopLevelTotalCostColumnNames[index]);
		}

		/// <summary>
		/// Maps top-level index to its category index, e.g. index 2 becomes
		/// TopLevelCategoryIndices[2], and routes through SetTotalCost so the same rollup and
		/// Other-category handling apply.
		/// </summary>
		public void SetTopLevelCategoryTotalCost(int index, double value)
		{
			using (new BatchHelper(mJob, mFactory))
			{
				int categoryIndex = CostCategoryManager.TopLevelCategoryIndices[index];
				SetTotalCost(categoryIndex, value);
			}
		}

		/// <summary>
		/// Current budget value of a top-level category, taken from the budget item and 0 without
		/// one.
		/// </summary>
		[DatabaseColumn("_CurrentTopLevelCategoryTotalCost@", SqlDbType.Float, 8,
			IsDatabaseColumn = false, NumberOfIndices = NumberOfTopLevelCostCategories, HumanReadableIndex = 60.1f, IsReadOnly = true,
			DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("_CurrentTopLevelCategoryTotalCost@", ViewDependency.Currency, NumberOfIndices = NumberOfTopLevelCostCategories)]
		public double GetCurrentTopLevelCategoryTotalCost(int index)
		{
			return BudgetItem == null ? 0 : BudgetItem.GetCurrentTopLevelCategoryTotalCost(index);
		}

		public void SetCurrentTopLevelCategoryTotalCost(int index, double value)
		{
		}

		/// <summary>
		/// Raises notifications for the 10 current top-level columns so views refresh them when the
		/// budget item's values move.
		/// </summary>
		internal void RefreshCurrentTopLevelCategoryTotalCostColumns()
		{
			for (int i = 0; i < BudgetChangeDetail.NumberOfTopLevelCostCategories; i++)
			{
				OnBusinessObjectUpdated(BudgetChangeDetail.CurrentTopLevelCostValueNamePrefix + i,
					GetCurrentTopLevelCategoryTotalCost(i));
			}
		}

		/// <summary>
		/// Stored per-category change; index must be 0 to 102.
		/// </summary>
		[DatabaseColumn("_TotalCost@", SqlDbType.Float, 8,
			NumberOfIndices = BudgetChangeDetail.NumberOfCategories, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("_TotalCost@", ViewDependency.Currency, NumberOfIndices = BudgetChangeDetail.NumberOfCategories)]
		public double GetTotalCost(int index)
		{
			return GetColumnDouble(mTotalCostColumnNames[index]);
		}

		/// <summary>
		/// Sets one category's change and recomputes the rest. The stored, already summarized
		/// values are loaded as the starting immediate costs. If the category has an Other child,
		/// its own slot and its children are cleared and the whole value is placed on the Other
		/// category; otherwise only its slot is replaced. Summarize then rebuilds the rolled-up
		/// array, all 103 columns are written, the top-level columns are refreshed and
		/// TotalBudgetChange takes category 0.
		/// </summary>
		public void SetTotalCost(int index, double value)
		{
			using (new BatchHelper(mJob, mFactory))
			{
				if (mImmediateCosts == null)
				{
					mImmediateCosts = CostCategoryManager.CreateCostsArray();
				}
				if (mSummarizedCosts == null)
				{
					mSummarizedCosts = CostCategoryManager.CreateCostsArray();
				}

				for (int i = 0; i < NumberOfCategories; i++)
				{
					mImmediateCosts[i] = GetTotalCost(i);
				}

				CostCategory cc = CostCategoryManager.GetCostCategory(index);
				CostCategory ec = cc.Other;
				if (ec != null)
				{
					mImmediateCosts[index] = 0;
					CostCategoryManager.ClearChildCosts(mImmediateCosts, cc);
					mImmediateCosts[ec.Index] = value;
				}
				else
				{
					mImmediateCosts[index] = value;
				}

				CostCategoryManager.Summarize(mImmediateCosts, mSummarizedCosts);

				for (int i = 0; i < NumberOfCategories; i++)
				{
					// Writes through SetTotalCostDirect so that storing the summarized values does
					// not re-enter SetTotalCost.
					SetTotalCostDirect(i, mSummarizedCosts[i]);
				}

				UpdateTopLevelCategoryCosts();
				// Assigning through the property requests a change recalculation when the total
				// moved.
				TotalBudgetChange = GetTotalCost(0);
			}
		}

		/// <summary>
		/// Reloads all stored category totals into the shared scratch array and returns that same
		/// array, not a copy.
		/// </summary>
		public double[] GetTotalCosts()
		{
			if (mSummarizedCosts == null)
			{
				mSummarizedCosts = CostCategoryManager.CreateCostsArray();
			}

			for (int i = 0; i < NumberOfCategories; i++)
			{
				mSummarizedCosts[i] = GetTotalCost(i);
			}

			return mSummarizedCosts;
		}

		/// <summary>
		/// Set the total cost value for this budget change detail, without trigering the update of the
		/// implicit cost values.
		/// </summary>
		private void SetTotalCostDirect(int index, double newValue)
		{
			SetColumnValueDirect(mTotalCostColumnNames[index], newValue);
		}

		/// <summary>
		/// Copies each mapped category total into its top-level column; needed after any category
		/// change or restore so the two stay in step.
		/// </summary>
		internal void UpdateTopLevelCategoryCosts()
		{
			// Update the top level category costs.
			for (int i = 0; i < NumberOfTopLevelCostCategories; i++)
			{
				int categoryIndex = CostCategoryManager.TopLevelCategoryIndices[i];
				SetColumnValueDirect(mTopLevelTotalCostColumnNames[i], GetTotalCost(categoryIndex));
			}
		}

		[DatabaseColumn("_CurrentTotalCost@", SqlDbType.Float, 8,
			IsDatabaseColumn = false, NumberOfIndices = BudgetChangeDetail.NumberOfCategories, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("_CurrentTotalCost@", ViewDependency.Currency, NumberOfIndices = BudgetChangeDetail.NumberOfCategories)]
		public double GetCurrentTotalCost(int index)
		{
			return BudgetItem == null ? 0 : BudgetItem.GetCurrentTotalCostValue(index);
		}

		public void SetCurrentTotalCost(int index, double value)
		{
		}

		#endregion

		#region Column Adjustment and Readonly

		/// <summary>
		/// Rules apply in order. CostItemUID is locked once set or when the change budgets
		/// accounts, and AccountUID is locked once set or when it does not. An approved or rejected
		/// change then locks every column. Man-hour and cost columns are locked for quantity-only
		/// changes, when the change is missing, or when the budget item is missing or disallows
		/// cost changes.
		/// </summary>
		public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
		{
			// This reads the change through the Change property, so the cached field is loaded
			// first when needed.
			if ((columnName == "CostItemUID") && (Guid.Empty.Equals(CostItemUID) == false || Change.BudgetItemsAreAccounts))
			{
				return true;
			}

			if ((columnName == "AccountUID") && (Guid.Empty.Equals(AccountUID) == false || Change.BudgetItemsAreAccounts == false))
			{
				return true;
			}

			if (IsApproved)
			{
				return true;
			}

			if (IsRejected)
			{
				return true;
			}

			// The "_TotalCost@" prefix check does not match "_CurrentTotalCost@" columns, which
			// are read-only by their attributes.
			if (columnName == "ManHourChange" || columnName.StartsWith(BudgetChangeDetail.TopLevelCostValueNamePrefix) || columnName.StartsWith(BudgetChangeDetail.TotalCostValueColumnNamePrefix))
			{
				if (Change == null || Change.IsQuantityChange)
				{
					return true;
				}
				if (BudgetItem == null || BudgetItem.CanHaveCostChange == false)
				{
					return true;
				}
			}
			return base.IsColumnReadOnly(columnName, inputSource);
		}

		/// <summary>
		/// Passes each editable change column through AdjustProposedValue, along with its current
		/// budget value, the budget item's delta from current estimate and a getter that reads the
		/// same column on the sibling details. Quantity is adjusted in display units and wrapped
		/// back as a display-type value.
		/// </summary>
		public override bool PreProcessDataColumnEvent(string columnName, InputSource inputSource, ref object proposedValue, ref ValidationResult validationResult)
		{
			if (BudgetItem != null)
			{
				if (columnName == "QuantityChange")
				{
					proposedValue = CreateViewDependentValue(columnName, AdjustProposedValue(columnName, -1, ((IViewDependentValue)proposedValue).DisplayValue,
						CurrentBudgetQuantity.DisplayValue, BudgetItem.GetCurrentBudgetQuantityDelta().DisplayValue,
						delegate(BudgetChangeDetail d, int i) { return d.QuantityChange.DisplayValue; }), ViewDependentValueType.Display);
				}
				else if (columnName == "ManHourChange")
				{
					proposedValue = AdjustProposedValue(columnName, -1, (double)proposedValue, CurrentBudgetManHours, BudgetItem.GetCurrentBudgetManHoursDelta(),
						delegate(BudgetChangeDetail d, int i) { return d.ManHourChange; });
				}
				else
				{
					int index;
					// For indexed columns GetBaseColumnName returns the base name and a
					// non-negative index; other columns give a negative index and are left
					// unadjusted.
					string baseName = base.mFactory.GetBaseColumnName(columnName, out index);
					if (index >= 0)
					{
						if (baseName == "TopLevelCategoryTotalCost")
						{
							// The delta array is indexed by category, so the top-level index is
							// mapped through TopLevelCategoryIndices first.
							proposedValue = AdjustProposedValue(columnName, index, (double)proposedValue, GetCurrentTopLevelCategoryTotalCost(index),
                                BudgetItem.GetCurrentBudgetTotalCostDelta()[CostCategoryManager.TopLevelCategoryIndices[index]],
								delegate(BudgetChangeDetail d, int i) { return d.GetTopLevelCategoryTotalCost(i); });
						}
						else if (baseName == "TotalCost")
						{
							proposedValue = AdjustProposedValue(columnName, index, (double)proposedValue, GetCurrentTotalCost(index),
                                BudgetItem.GetCurrentBudgetTotalCostDelta()[index],
								delegate(BudgetChangeDetail d, int i) { return d.GetTotalCost(i); });
						}
					}
				}
			}

			return base.PreProcessDataColumnEvent(columnName, inputSource, ref proposedValue, ref validationResult);
		}

		/// <summary>
		/// Snaps the proposed value in three stages. First, the current budget value plus the other
		/// details on the same budget item; second, all other details in the change; third, the
		/// negated delta from current estimate. The first stage whose total with the proposal
		/// rounds to zero fixes the result. Example: current 1000, another detail on the line -600,
		/// proposal -400.3 at zero decimals rounds to 0, so the result is exactly -400.
		/// </summary>
		private double AdjustProposedValue(string columnName, int index, double proposedValue, double currentBudgetValue,
			double deltaFromCurrentEstimate, Func<BudgetChangeDetail, int, double> changeValueGetter)
		{
			double adjustedProposedValue = proposedValue;
			// index is passed to the getter for indexed columns; for quantity and man-hours it is
			// -1 and those getters ignore it.
			double otherChangeDetailsTotal = this.Change.GetBudgetChangeDetails().Where(d => d != this &&
				d.BudgetItem == this.BudgetItem).Aggregate(0.0, (v, d) => v + changeValueGetter(d, index));

			bool theOnlyChangeForLine = AdjustProposedValue(columnName, ref adjustedProposedValue, currentBudgetValue, otherChangeDetailsTotal);

			if (!theOnlyChangeForLine)
			{
				otherChangeDetailsTotal = this.Change.GetBudgetChangeDetails().Where(d => d != this).Aggregate(0.0,
					(v, d) => v + changeValueGetter(d, index));
                theOnlyChangeForLine = AdjustProposedValue(columnName, ref adjustedProposedValue, otherChangeDetailsTotal);
			}

			if (!theOnlyChangeForLine)
			{
				// Attempting to set the cost to zero, but there are not any changes.
                theOnlyChangeForLine = AdjustProposedValue(columnName, ref adjustedProposedValue, -deltaFromCurrentEstimate);
			}

			return adjustedProposedValue;
		}

		/// <summary>
		/// Sums the other values, converts currency-dependent columns to their display value, and
		/// rounds with the column's display precision. If the result counts as zero, the proposal
		/// is replaced by -sum so the exact total becomes zero. Example: precision 0, sum 500,
		/// proposal -500.3 gives -0.3, which rounds to 0, so the proposal becomes -500.
		/// </summary>
		private bool AdjustProposedValue(string columnName, ref double proposedValue, params double[] otherValues)
		{
			double sum = otherValues.Sum();
			ColumnInfo columnInfo = base.mFactory.GetColumnInfo(columnName);
            double currencyValue = columnInfo.mIsCurrencyDependentColumn ?
				CurrencyValue.GetDisplayValue(sum + proposedValue, this, ViewDependentValueType.Stored) : sum + proposedValue;
            // Account for currency display rounding error when determining whether we're close to zero.  Also handle
			// zero display formats (e.g. negative currency).
			int precision = DecimalPrecisionController.FormatInfo.GetPrecision(columnInfo.DecimalPrecision, columnInfo.FieldFormat, out FieldFormat fieldFormat);
            if (IsZero(Rounder.RegularRounder.Round(currencyValue, precision)))
			{
				proposedValue = -sum;
				return true;
			}
			return false;
		}

		#endregion

		#region Support Properties

		public static double ZeroEpsilonForBudgetChange = .0001;

		[DatabaseColumn("IsApproved", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsApproved
		{
			// Approved and rejected are the parent change's status ids 1 and 2; both are false
			// when the change does not resolve.
			get { return Change != null && Change.ChangeStatusId == 1; }
		}

		[DatabaseColumn("IsRejected", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
		public bool IsRejected
		{
			get { return Change != null && Change.ChangeStatusId == 2; }
		}

		/// <summary>
		/// Lazily fetches the change and refetches it whenever the cached one's UID differs from
		/// ChangeUID, so reassigning ChangeUID is picked up on the next read.
		/// </summary>
		public Change Change
		{
			get
			{
				if (mChange == null || mChange.UID.Equals(ChangeUID) == false)
				{
					mChange = ChangeFactory.GetFactory().GetChange(mJob, ChangeUID);
				}
				return mChange;
			}
		}

		private CostItemBudgetItem CostItemBudgetItem
		{
			get
			{
				if (mCostItemBudgetItem == null || mCostItemBudgetItem.UID.Equals(CostItemBudgetItemUID) == false)
				{
					mCostItemBudgetItem = CostItemBudgetItemFactory.GetFactory().GetBudgetItem(mJob, CostItemBudgetItemUID);
				}
				return mCostItemBudgetItem;
			}
		}

		private AccountBudgetItem AccountBudgetItem
		{
			get
			{
				if (mAccountBudgetItem == null || mAccountBudgetItem.UID.Equals(AccountBudgetItemUID) == false)
				{
					mAccountBudgetItem = AccountBudgetItemFactory.GetFactory().GetBudgetItem(mJob, AccountBudgetItemUID);
				}
				return mAccountBudgetItem;
			}
		}

		/// <summary>
		/// A resolved cost-item budget item takes precedence; otherwise the account budget item is
		/// returned, which may be null.
		/// </summary>
		public IBudgetItem BudgetItem
		{
			get
			{
				IBudgetItem budgetItem = CostItemBudgetItem;
				return budgetItem == null ? AccountBudgetItem : budgetItem;
			}
		}

		#endregion

		#region Other

		/// <summary>
		/// Re-raises notifications for the quantity, man-hour, all 103 category and 10 top-level
		/// change columns in one batch.
		/// </summary>
		internal void RefreshChangeColumns()
		{
			using (new BatchHelper(mJob, mFactory))
			{
				OnBusinessObjectUpdated("QuantityChange", QuantityChange);
				OnBusinessObjectUpdated("ManHourChange", ManHourChange);
				for (int i = 0; i < BudgetChangeDetail.NumberOfCategories; i++)
				{
					OnBusinessObjectUpdated(mTotalCostColumnNames[i], GetTotalCost(i));
				}
				for (int i = 0; i < BudgetChangeDetail.NumberOfTopLevelCostCategories; i++)
				{
					OnBusinessObjectUpdated(mTopLevelTotalCostColumnNames[i], GetTopLevelCategoryTotalCost(i));
				}
			}
		}

		#endregion

		#region ICostItem Members

		/// <summary>
		/// Only one scale exists, and GetDisplayedTotalCosts ignores the scale argument.
		/// </summary>
		int ICostItem.GetNumberOfScales()
		{
			return 1;
		}

		double[] ICostItem.GetDisplayedTotalCosts(int scale)
		{
			// Converts each stored category total to its displayed value into a new array, leaving
			// the shared scratch array unchanged.
			return GetTotalCosts().Select(v => GetDisplayedTotalCostValue(v)).ToArray();
		}

		double[] ICostItem.GetDisplayedUnitCosts(int scale)
		{
			throw new NotImplementedException();
		}

		#endregion

		#region IRateDrivenCostItem Members

		bool[] IRateDrivenCostItem.GetIsPercents()
		{
			throw new NotImplementedException();
		}

		double[] IRateDrivenCostItem.GetPercents()
		{
			throw new NotImplementedException();
		}

		/// <summary>
		/// Subject costs are the budget item's current category totals in displayed form, or all
		/// zeros without an item; the same cached array is returned on each call.
		/// </summary>
		double[] IRateDrivenCostItem.GetDisplayedSubjectCosts()
		{
			if (mSubjectCosts == null)
			{
				mSubjectCosts = CostCategoryManager.CreateCostsArray();
			}

			if (BudgetItem != null)
			{
				for (int i = 0; i < NumberOfCategories; ++i)
				{
					mSubjectCosts[i] = GetDisplayedTotalCostValue(BudgetItem.GetCurrentTotalCostValue(i));
				}
			}
			else
			{
				Array.Clear(mSubjectCosts, 0, NumberOfCategories);
			}

			return mSubjectCosts;
		}

		#endregion
	}
}
