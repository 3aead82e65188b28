using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using TalvoNix.JobServices;
using TalvoNix.DataFoundationServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.CostItemServices;
using TalvoNix.ResourceServices;
using TalvoNix.SecurityServices;

namespace TalvoNix.PayItemServices.Budget {
	/// <summary>
	/// Budget item business object associated with a cost item.
	/// </summary>
	[Serializable]
	public class CostItemBudgetItem: BusinessObject, IBudgetItem
	{
		private const int NumberOfCategories = 103;

		private const string OriginalCostValueColumnNamePrefix = "_OriginalCostValue@";
		private const string CurrentCostValueColumnNamePrefix = "_CurrentCostValue@";

		private const int NumberOfTopLevelCostCategories = 10;

		private const string CurrentTopLevelCostValueNamePrefix = "_CurrentTopLevelCategoryTotalCost@";

		private static string[] mOriginalCostColumnNames;
		private static string[] mCurrentCostColumnNames;
		private static string[] mCurrentTopLevelTotalCostColumnNames;

		private CostItem mCostItem;
		private CostItemBudgetItem mParent;
		private bool mIsCalculationRequested;

		/// <summary>
		/// Gets a boolean indicating whether this budget object recalculation is in progress
		/// </summary>
		public bool IsCalculating { get; private set; }

		/// <summary>
		/// Constructs an empty CostItemBudgetItem for internal usage only.
		/// </summary>
		protected internal CostItemBudgetItem() {
		}

		/// <summary>
		/// Constructs a CostItemBudgetItem based on sql results.
		/// </summary>
		/// <param name="job"></param>
		/// <param name="columnValues"></param>
		/// <param name="factory"></param>
		protected internal CostItemBudgetItem(Job job, object[] columnValues, CostItemBudgetItemFactory factory) : base(job, columnValues, factory) {
			// The cost item is linked back to the loaded row. The top-level totals are not stored
			// columns, so they are rebuilt from the category values without refreshing the
			// details.
			if(CostItem != null) {
				CostItem.BudgetItemUID = UID;
			}

			UpdateCurrentTopLevelCategoryCosts(false);
		}

        /// <summary>
        /// Constructs a new BudgetItem instance for a given cost item. Initial values are converted from the
        /// cost item. If this budget is an original budget item, original budget values are set from cost item's values.
        /// </summary>
        /// <remarks>
        /// Note that the new child is implicitly parented to a provided cost item's parent.
        /// </remarks>
        /// <param name="job">Current job</param>
        /// <param name="costItem">Cost item</param>
        /// <param name="isOriginal">If <b><c>true</c></b> constructs an original budget items</param>
        /// <param name="factory">Object factory responsible for this business object materialization</param>
        public CostItemBudgetItem(Job job, CostItem costItem, bool isOriginal, CostItemBudgetItemFactory factory)
            : base(job, factory) {
			CostItemUID = costItem.UID;

			IsOriginal = isOriginal;
			IsOriginalLeaf = false;
			IsOriginalWithEmployments = false;
			if(IsOriginal) {
				OriginalQuantity = new Quantity(this, costItem.TakeOffQuantity);
				CurrentQuantity = new Quantity(this, costItem.TakeOffQuantity);

				OriginalStart = costItem.Start;
				OriginalFinish = costItem.Finish;

				OriginalEarlyStart = costItem.EarlyStart;
				OriginalEarlyFinish = costItem.EarlyFinish;

				OriginalLateStart = costItem.LateStart;
				OriginalLateFinish = costItem.LateFinish;

				OriginalActualStart = costItem.ActualStart;
				OriginalActualFinish = costItem.ActualFinish;

				if(costItem.IsLeaf) {
					var costsTotal = costItem.GetTotalCosts();
					// This reads CostItem, which resolves through CostItemUID set above, so the
					// UID assignment must come first.
					var manHours = GetCurrentEstimateManHours();

					OriginalManHours = manHours;
					OriginalUnitCost = new UnitQuantity(this, costItem.UnitCost);
					OriginalTotalCost = costItem.TotalCost;
					for(var i = 0; i < NumberOfCategories; ++i) {
						SetOriginalTotalCostValue(i, costsTotal[i]);
					}

					CurrentManHours = manHours;
					CurrentUnitCost = new UnitQuantity(this, costItem.UnitCost);
					CurrentTotalCost = costItem.TotalCost;
					for(var i = 0; i < NumberOfCategories; ++i) {
						SetCurrentTotalCostValue(i, costsTotal[i]);
					}

					IsOriginalWithEmployments = costItem.HasEmployments;
					// An item counts as an original leaf when it has employments or a non-zero
					// unit cost. Only original leaves keep their own original values in
					// ChangeValues and Calculate.
					IsOriginalLeaf = costItem.HasEmployments || !IsZero(OriginalUnitCost);
				}

				UpdateCurrentTopLevelCategoryCosts(false);
			}

			// The new item is attached under the budget item of the cost item's parent. Assigning
			// Parent goes through MoveTo, which recalculates both the old and the new parent.
			if(CostItem != null) {
				CostItem parent = (CostItem)CostItem.Parent;
				if(parent != null) {
					Parent = ((CostItemBudgetItemFactory)mFactory).GetBudgetItem(mJob, parent);
				}
			}

			// The cost item gets this item's UID at the end, after parenting.
			costItem.BudgetItemUID = UID;
		}

		protected override void Dispose() {
			this.mCostItem = null;
			this.mParent = null;

			base.Dispose();
		}

		/// <summary>
		/// Caches the indexed column names
		/// </summary>
		protected override void CacheValues() {
			// The column-name arrays are static and shared by every instance. They are built once,
			// lazily, before the default values and the indexed getters use them.
			if(mOriginalCostColumnNames == null) {
				mOriginalCostColumnNames = new string[NumberOfCategories];
				for(var i = 0; i < NumberOfCategories; ++i) {
					mOriginalCostColumnNames[i] = OriginalCostValueColumnNamePrefix + i;
				}
			}

			if(mCurrentCostColumnNames == null) {
				mCurrentCostColumnNames = new string[NumberOfCategories];
				for(var i = 0; i < NumberOfCategories; ++i) {
					mCurrentCostColumnNames[i] = CurrentCostValueColumnNamePrefix + i;
				}
			}

			if(mCurrentTopLevelTotalCostColumnNames == null) {
				mCurrentTopLevelTotalCostColumnNames = new string[NumberOfTopLevelCostCategories];
				for(var i = 0; i < NumberOfTopLevelCostCategories; ++i) {
					mCurrentTopLevelTotalCostColumnNames[i] = CurrentTopLevelCostValueNamePrefix + i;
				}
			}
		}

		/// <summary>
		/// Sets a business object's values to defaults.
		/// </summary>
		protected override void SetDefaultValues() {
			base.SetDefaultValues();

			for(var i = 0; i < NumberOfCategories; ++i) {
				SetColumnValueDirect(mOriginalCostColumnNames[i], 0);
			}

			for(var i = 0; i < NumberOfCategories; ++i) {
				SetColumnValueDirect(mCurrentCostColumnNames[i], 0);
			}

			for(var i = 0; i < NumberOfTopLevelCostCategories; ++i) {
				SetColumnValueDirect(mCurrentTopLevelTotalCostColumnNames[i], 0);
			}
		}

		/// <summary>
		/// Provides a string description of this CostItemBudgetItem
		/// </summary>
		public override string ToString() {
			return CostItem != null ? string.Format("{0} '{1}'", ReadableName, CostItem.IsPredefined? CostItem.Description: CostItem.WbsCode) : base.ToString();
		}

		/// <summary>UID of a cost item associated with this budget item.</summary>
		[DatabaseColumn("CostItemUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.CostItemFactory", IsUnique = true, IsNullAllowed = false, IsOwner = true)]
		public Guid CostItemUID {
			get { return GetColumnGuid("CostItemUID"); }
			set { SetColumnValueDirect("CostItemUID", value); }
		}

		/// <summary>UID of a cost item's parent associated with this budget item's parent.</summary>
		[DatabaseColumn("ParentUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.PayItemServices.Budget.CostItemBudgetItemFactory", IsOwner = true)]
		public Guid ParentUID {
			get { return GetColumnGuid("ParentUID"); }
			set { SetColumnValueDirect("ParentUID", value); }
		}

		/// <summary>A boolean indicating whether this budget item is original.</summary>
		[DatabaseColumn("IsOriginal", SqlDbType.Bit, 1)]
		public bool IsOriginal {
			get { return GetColumnBool("IsOriginal"); }
			set { SetColumnValueDirect("IsOriginal", value); }
		}

		/// <summary>A boolean indicating whether this budget item was a leaf node originally.</summary>
		[DatabaseColumn("IsOriginalLeaf", SqlDbType.Bit, 1)]
		public bool IsOriginalLeaf {
			get { return GetColumnBool("IsOriginalLeaf"); }
			set { SetColumnValueDirect("IsOriginalLeaf", value); }
		}

		/// <summary>A boolean indicating whether this budget item's cost item had employments originally.</summary>
		[DatabaseColumn("IsOriginalWithEmployments", SqlDbType.Bit, 1)]
		public bool IsOriginalWithEmployments {
			get { return GetColumnBool("IsOriginalWithEmployments"); }
			set { SetColumnValueDirect("IsOriginalWithEmployments", value); }
		}

		/// <summary>
		/// Gets the object providing the default unit of measure
		/// </summary>
		public override BusinessObject DefaultUnitOfMeasureProvider {
			get { return CostItem; }
		}

		/// <summary>
		/// Gets or sets Unit of measure UID
		/// </summary>
		[DatabaseColumn("UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", IsUnitOfMeasureColumn = true)]
		public override Guid UnitOfMeasureUID {
			get { return CostItem != null ? CostItem.UnitOfMeasureUID : Guid.Empty; }
			set { base.UnitOfMeasureUID = value; }
		}

		/// <summary>
		/// Gets job alternate unit of measure UID held by this object
		/// </summary>
		[DatabaseColumn("AlternateUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory")]
		public override Guid AlternateUnitOfMeasureUID {
			get { return CostItem != null ? CostItem.AlternateUnitOfMeasureUID : Guid.Empty; }
			set { base.AlternateUnitOfMeasureUID = value; }
		}


		/// <summary>
		/// Gets or sets Currency UID
		/// </summary>
		[DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", IsCurrencyColumn = true)]
		public override Guid CurrencyUID {
			get { return CostItem != null ? CostItem.CurrencyUID: Guid.Empty; }
			set { base.CurrencyUID = value; }
		}

        /// <summary>
        /// Gets or sets original budget quantity.
        /// </summary>
        [DatabaseColumn("OriginalQuantity", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Quantity)]
		[ViewDependentColumn("OriginalQuantity", ViewDependency.UnitOfMeasure)]
		public Quantity OriginalQuantity {
			get { return GetColumnQuantity("OriginalQuantity"); }
			set { SetColumnValueDirect("OriginalQuantity", value); }
		}

		/// <summary>
		/// Gets or sets original man-hours.
		/// </summary>
		[DatabaseColumn("OriginalManHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Quantity)]
		public double OriginalManHours {
			get { return GetColumnDouble("OriginalManHours"); }
			set { SetColumnValueDirect("OriginalManHours", value); }
		}

		/// <summary>
		/// Gets or sets original unit cost.
		/// </summary>
		[DatabaseColumn("OriginalUnitCost", SqlDbType.Float, 8, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("OriginalUnitCost", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity OriginalUnitCost {
			get { return GetColumnUnitQuantity("OriginalUnitCost"); }
			set { SetColumnValueDirect("OriginalUnitCost", value); }
		}

		/// <summary>
		/// Gets or sets original total cost.
		/// </summary>
		[DatabaseColumn("OriginalTotalCost", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("OriginalTotalCost", ViewDependency.Currency)]
		public double OriginalTotalCost {
			get { return GetColumnDouble("OriginalTotalCost"); }
			set { SetColumnValueDirect("OriginalTotalCost", value); }
		}

		/// <summary>
		/// Gets value of the original cost value specified by an index.
		/// </summary>
		[DatabaseColumn("_OriginalCostValue@", SqlDbType.Float, 8, NumberOfIndices = NumberOfCategories, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("_OriginalCostValue@", ViewDependency.Currency, NumberOfIndices = NumberOfCategories)]
		public double GetOriginalTotalCostValue(int index) {
			return GetColumnDouble(mOriginalCostColumnNames[index]);
		}

		/// <summary>
		/// Sets original total cost by category specified by an index.
		/// </summary>
		public void SetOriginalTotalCostValue(int index, double newValue) {
			SetColumnValueDirect(mOriginalCostColumnNames[index], newValue);
		}

		/// <summary>
		/// Gets or sets an original start date.
		/// </summary>
		[DatabaseColumn("OriginalStart", SqlDbType.DateTime, 8, IsDateOnly = true)]
		public DateTime OriginalStart {
			get { return GetColumnDateTime("OriginalStart"); }
			set { SetColumnValueDirect("OriginalStart", value); }
		}

		/// <summary>
		/// Gets or sets an original finish date.
		/// </summary>
		[DatabaseColumn("OriginalFinish", SqlDbType.DateTime, 8, IsDateOnly = true)]
		public DateTime OriginalFinish {
			get { return GetColumnDateTime("OriginalFinish"); }
			set { SetColumnValueDirect("OriginalFinish", value); }
		}

		/// <summary>gets or sets an original early start date.</summary>
		[DatabaseColumn("OriginalEarlyStart", SqlDbType.DateTime, 8, IsDateOnly = true)]
		public DateTime OriginalEarlyStart {
			get { return GetColumnDateTime("OriginalEarlyStart"); }
			set { SetColumnValueDirect("OriginalEarlyStart", value); }
		}

		/// <summary>Gets or sets an early finish date.</summary>
		[DatabaseColumn("OriginalEarlyFinish", SqlDbType.DateTime, 8, IsDateOnly = true)]
		public DateTime OriginalEarlyFinish {
			get { return GetColumnDateTime("OriginalEarlyFinish"); }
			set { SetColumnValueDirect("OriginalEarlyFinish", value); }
		}

		/// <summary>Gets or sets an original late start date.</summary>
		[DatabaseColumn("OriginalLateStart", SqlDbType.DateTime, 8, IsDateOnly = true)]
		public DateTime OriginalLateStart {
			get { return GetColumnDateTime("OriginalLateStart"); }
			set { SetColumnValueDirect("OriginalLateStart", value); }
		}

		/// <summary>Gets or sets an original late finish date.</summary>
		[DatabaseColumn("OriginalLateFinish", SqlDbType.DateTime, 8, IsDateOnly = true)]
		public DateTime OriginalLateFinish {
			get { return GetColumnDateTime("OriginalLateFinish"); }
			set { SetColumnValueDirect("OriginalLateFinish", value); }
		}

		/// <summary>Gets or sets an original actual start date.</summary>
		[DatabaseColumn("OriginalActualStart", SqlDbType.DateTime, 8, IsDateOnly = true)]
		public DateTime OriginalActualStart {
			get { return GetColumnDateTime("OriginalActualStart"); }
			set { SetColumnValueDirect("OriginalActualStart", value); }
		}


		/// <summary>Gets or sets an actual finish date.</summary>
		[DatabaseColumn("OriginalActualFinish", SqlDbType.DateTime, 8, IsDateOnly = true)]
		public DateTime OriginalActualFinish {
			get { return GetColumnDateTime("OriginalActualFinish"); }
			set { SetColumnValueDirect("OriginalActualFinish", value); }
		}

		/// <summary>
		/// Gets or sets current budget quantity.
		/// </summary>
		[DatabaseColumn("CurrentQuantity", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Quantity)]
		[ViewDependentColumn("CurrentQuantity", ViewDependency.UnitOfMeasure)]
		public Quantity CurrentQuantity {
			get { return GetColumnQuantity("CurrentQuantity"); }
			set { SetColumnValueDirect("CurrentQuantity", value); }
		}

		/// <summary>
		/// Gets or sets current budget man-hours.
		/// </summary>
		[DatabaseColumn("CurrentManHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Quantity)]
		public double CurrentManHours {
			get { return GetColumnDouble("CurrentManHours"); }
			set { SetColumnValueDirect("CurrentManHours", value); }
		}

		/// <summary>
		/// Gets or sets current unit cost.
		/// </summary>
		[DatabaseColumn("CurrentUnitCost", SqlDbType.Float, 8, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("CurrentUnitCost", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity CurrentUnitCost {
			get { return GetColumnUnitQuantity("CurrentUnitCost"); }
			set { SetColumnValueDirect("CurrentUnitCost", value); }
		}

		/// <summary>
		/// Gets or sets current total cost.
		/// </summary>
		[DatabaseColumn("CurrentTotalCost", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("CurrentTotalCost", ViewDependency.Currency)]
		public double CurrentTotalCost {
			get { return GetColumnDouble("CurrentTotalCost"); }
			set { SetColumnValueDirect("CurrentTotalCost", value); }
		}

		/// <summary>
		/// Gets value of the current cost value specified by an index.
		/// </summary>
		[DatabaseColumn("_CurrentCostValue@", SqlDbType.Float, 8, NumberOfIndices = NumberOfCategories, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("_CurrentCostValue@", ViewDependency.Currency, NumberOfIndices = NumberOfCategories)]
		public double GetCurrentTotalCostValue(int index) {
			return GetColumnDouble(mCurrentCostColumnNames[index]);
		}

		/// <summary>
		/// Sets current total cost by category specified by an index.
		/// </summary>
		public void SetCurrentTotalCostValue(int index, double newValue) {
			SetColumnValueDirect(mCurrentCostColumnNames[index], newValue);
		}

		/// <summary>
		/// Gets current top level category total cost value specified by an index.
		/// </summary>
		[DatabaseColumn("_CurrentTopLevelCategoryTotalCost@", SqlDbType.Float, 8, IsDatabaseColumn = false, NumberOfIndices = NumberOfTopLevelCostCategories, DecimalPrecision = DecimalPrecision.CostSummary, FieldFormat = FieldFormat.Currency)]
		[ViewDependentColumn("_CurrentTopLevelCategoryTotalCost@", ViewDependency.Currency, NumberOfIndices = NumberOfTopLevelCostCategories)]
		public double GetCurrentTopLevelCategoryTotalCost(int index) {
			return GetColumnDouble(mCurrentTopLevelTotalCostColumnNames[index]);
		}

		/// <summary>
		/// Sets current top level category total cost value specified by an index.
		/// </summary>
		public void SetCurrentTopLevelCategoryTotalCost(int index, double value) {
			SetColumnValueDirect(mCurrentTopLevelTotalCostColumnNames[index], value);
		}

		internal void UpdateCurrentTopLevelCategoryCosts(bool refreshDetails) {
			bool updated = false;
			for(var i = 0; i < NumberOfTopLevelCostCategories; ++i) {
				// Slot i holds the category cost at the manager's i-th top-level index, not at
				// index i.
				var topLevelIndex = CostCategoryManager.TopLevelCategoryIndices[i];
				if(SetColumnValueDirect(mCurrentTopLevelTotalCostColumnNames[i], GetCurrentTotalCostValue(topLevelIndex))) {
					updated = true;
				}
			}

			if(refreshDetails && updated) {
				// if budget values changed
				using(new BatchHelper(mJob, new BusinessObjectFactory[] { 
					BudgetChangeDetailFactory.GetFactory()
				})) {
					// update details based on them
					foreach(var detail in Details) {
						detail.RefreshCurrentTopLevelCategoryTotalCostColumns();
					}
				}
			}
		}

		/// <summary>
		/// Gets a sort string.
		/// </summary>
		[DatabaseColumn("HiddenSort", SqlDbType.NVarChar, 100, IsDatabaseColumn = false)]
		public string HiddenSort {
			get { return CostItem == null ? null : CostItem.HiddenSort; }
		}

		protected override object[] DeleteEx(object caller) {
			var args = new object[2] { CostItem, Parent };

			// The details are copied first because deleting them changes the query result. The
			// cost item and parent are captured before deletion for PostDelete.
			var details = Details.ToList();
			while(details.Count > 0) {
				details[0].Delete(this);
				details.RemoveAt(0);
			}

			return args;
		}

		protected override void PostDelete(object caller, object[] args) {
			if(args != null && args.Length == 2) {
				var costItem = args[0] as CostItem;
				if(costItem != null && !costItem.IsDeleted) {
					// The back-link is cleared only on a cost item that still exists, and the
					// surviving parent is recalculated without this child.
					costItem.BudgetItemUID = Guid.Empty;
				}

				var parentBudgetItem = args[1] as CostItemBudgetItem;
				if(parentBudgetItem != null && !parentBudgetItem.IsDeleted) {
					parentBudgetItem.RequestCalculation();
				}
			}
		}

		public override int CompareTo(object obj) {
			var other = obj as CostItemBudgetItem;
			if(other == null) {
				// Anything that is not a budget item sorts first. Budget items are ordered by
				// HiddenSort, case-insensitive and independent of culture.
				return -1;
			}

			return String.Compare(HiddenSort, other.HiddenSort, StringComparison.InvariantCultureIgnoreCase);
		}

		public override BusinessObject Parent {
			get {
				// The cached parent is reloaded when ParentUID changes. A deleted item keeps its
				// last parent, so PostDelete can still reach it.
				if(mParent == null || (!IsDeleted && mParent.UID != ParentUID)) {
					mParent = CostItemBudgetItemFactory.GetFactory().GetBudgetItem(JobAttachedTo, ParentUID);
				}

				return mParent;
			}

			set { MoveTo((CostItemBudgetItem)value); }
		}

		/// <summary>
		/// Moves this cost item under a different parent
		/// </summary>
		/// <param name="parent"></param>
		/// <returns></returns>
		public CostItemBudgetItem MoveTo(CostItemBudgetItem parent) {
			var costItem = this;
			// Moving to the current parent or to null does nothing. Constraints are disabled for
			// the batch so the UID change is not rejected midway.
			if(parent != null && !parent.UID.Equals(ParentUID)) {
				using(var batch = new BatchHelper(mJob, true, new BusinessObjectFactory[] { mFactory, CostItemFactory.GetFactory() })) {
					batch.DisableConstraints(mFactory);
					batch.BeginBatchOperation();

					// The old parent is read before ParentUID changes, since Parent resolves
					// through that UID.
					var prevParentBudgetItem = Parent as CostItemBudgetItem;

					costItem.ParentUID = parent.UID;

					if(prevParentBudgetItem != null) {
						prevParentBudgetItem.RequestCalculation();
					}

					parent.RequestCalculation();
				}
			}

			return costItem;
		}

		/// <summary>
		/// Gets associated cost item
		/// </summary>
		public CostItem CostItem {
			get {
				if(mCostItem == null || !mCostItem.UID.Equals(CostItemUID)) {
					mCostItem = CostItemFactory.GetFactory().GetCostItem(mJob, CostItemUID);
				}

				// A deleted cost item is treated as absent, so the dependent properties fall back
				// to empty values.
				if(mCostItem != null && mCostItem.IsDeleted) {
					mCostItem = null;
				}

				return mCostItem;
			}
		}

		/// <summary>
		/// Indicates whether there's a non-original change associated with this budget item
		/// </summary>
		internal bool HasChangesRecorded {
			get {
				return BudgetChangeDetailFactory.GetFactory().GetBusinessObjectsCount(mJob, "CostItemBudgetItemUID", UID) > 0;
			}
		}

		internal IEnumerable<BudgetChangeDetail> Details {
			get {
				return
					BudgetChangeDetailFactory.GetFactory().GetBusinessObjects(mJob, "CostItemBudgetItemUID", UID).OfType<BudgetChangeDetail>();
			}
		}

		internal IEnumerable<CostItemBudgetItem> Children {
			get {
				return mFactory.GetBusinessObjects(mJob, "ParentUID", UID).OfType<CostItemBudgetItem>();
			}
		}


		internal ChangeValues GetChangeValues(Change change) {
			// Approved changes are always included. The pending change given is added on top, so
			// the validity check sees the result as if that change were applied. When change is
			// null, only approved changes count.
			return Details.Where(d => (change != null && d.ChangeUID == change.UID) || d.IsApproved).Aggregate(new ChangeValues(this), (total, d) => {
				var costsByCategoryChange = d.GetTotalCosts();
				for(var i = 0; i < total.TotalCostsByCategory.Length; ++i) {
					total.TotalCostsByCategory[i] += costsByCategoryChange[i];
				}

				total.Quantity += d.QuantityChange.StoredValue;
				total.ManHours += d.ManHourChange;
				total.TotalCost += d.TotalBudgetChange;

				return total;
			});
		}

		public bool GetChangeIsValid(Change change) {
			return GetChangeValues(change).IsValid;
		}

		/// <summary>
		/// Requests recalculation for current cost item. Takes update mode into account.
		/// Calculations are requested for the whole hierarchy up the chain.
		/// </summary>
		public void RequestCalculation() {
			RequestCalculation(true);
		}

		/// <summary>
		/// Requests calculation for current cost item. Requested changes are propagated to the parent budget item only if <paramref name="updateParent"/> is set.
		/// </summary>
		internal void RequestCalculation(bool updateParent) {
			// Outside a batch, every request calculates at once. Inside a batch, a second request
			// for the same item is ignored, and the item is queued once with the factory for later
			// recalculation.
			if(!mIsCalculationRequested || !mFactory.IsBatchOperationInProgress(mJob)) {
				mIsCalculationRequested = true;

				if(mFactory.IsBatchOperationInProgress(mJob)) {
					((CostItemBudgetItemFactory)mFactory).RequestRecalculation(this);
				} else {
					if(!IsDeleted) {
						Calculate();
					}
				}

				// The parent chain is always walked, so every ancestor recalculates after this
				// item. Outside a batch, the parent calculates after this item has finished.
				if(updateParent && Parent != null) {
					((CostItemBudgetItem)Parent).RequestCalculation();
				}
			} else {
				// When this item is already queued, the request still reaches a parent that is not
				// yet flagged, so the ancestors are not left stale.
				if(updateParent && Parent != null && !((CostItemBudgetItem)Parent).mIsCalculationRequested) {
					((CostItemBudgetItem)Parent).RequestCalculation();
				}
			}
		}

		/// <summary>
		/// Calculates budget item values including cross-dependencies (parent and child)
		/// </summary>
		internal void Calculate() {
			try {
				// The flag is cleared first, so a request raised during this calculation is queued
				// again rather than dropped.
				mIsCalculationRequested = false;
				IsCalculating = true;

				var calculatedValueChanged = false;
				var currentValueChanged = false;

				var isCurrentEqualOriginal = false;

				ChangeValues originalValues = null;
				ChangeValues currentValues = null;

				// Collect children budget item info
				var childrenBudgetItems = Children.Where(child => child.CostItem == null || CostItem.IsCBSItem == child.CostItem.IsCBSItem);

				// Three cases take the roll-up branch: any matching child exists, the item is
				// original but not an original leaf, or the item is neither original nor has
				// children. Only an original leaf without children keeps its own values, adjusted
				// by its changes.
				if(childrenBudgetItems.Any() || (IsOriginal && !IsOriginalLeaf) || (!childrenBudgetItems.Any() && !IsOriginal)) {
					//If it has children or it is not an original leaf item or is not original at all
					//Sum children wbs budget items
					originalValues = childrenBudgetItems.Aggregate(new ChangeValues(null), (total, child) => {
						for(var i = 0; i < total.TotalCostsByCategory.Length; ++i) {
							total.TotalCostsByCategory[i] += child.GetOriginalTotalCostValue(i);
						}
						total.ManHours += child.OriginalManHours;
						total.TotalCost += child.OriginalTotalCost;

						return total;
					});

					//Take also current into account if children are WBS (present item is at least WBS)
					if(childrenBudgetItems.Any
                        ()) {
						currentValues = childrenBudgetItems.Aggregate(new ChangeValues(null), (total, child) => {
							for(var i = 0; i < total.TotalCostsByCategory.Length; ++i) {
								total.TotalCostsByCategory[i] += child.GetCurrentTotalCostValue(i);
							}
							total.ManHours += child.CurrentManHours;
							total.TotalCost += child.CurrentTotalCost;

							return total;
						});

						currentValues = Details.Where(d => d.IsApproved).Aggregate(currentValues, (total, d) => {
							total.Quantity += d.QuantityChange.StoredValue;

							return total;
						});
					} else {
						//Otherwise take only changes in and total cost with those of children
						currentValues = GetChangeValues(null);
						isCurrentEqualOriginal = IsOriginal;
					}
				} else {
					//This item does not have children. It should just take its changes into account.
					if(Details.Any()) {
						//At least one change - take it into account
						currentValues = GetChangeValues(null);
						isCurrentEqualOriginal = true;
					} else {
						//No changes and no children - copy of the original
						currentValues = new ChangeValues(this);
						isCurrentEqualOriginal = IsOriginal;
					}
				}

				if(originalValues != null) {
					originalValues.Normalize();

					if(SetColumnValueDirect("OriginalManHours", originalValues.ManHours)) {
						calculatedValueChanged = true;
					}

					if(SetColumnValueDirect("OriginalTotalCost", originalValues.TotalCost)) {
						calculatedValueChanged = true;
					}

					// A zero quantity would make the division below meaningless, so the unit cost
					// is set to the zero unit quantity instead. The quantity is tested through
					// IsZero rather than an exact comparison with 0.
					if(IsZero(OriginalQuantity)) {
						if(SetColumnValueDirect("OriginalUnitCost", ZeroUnitQuantityObject)) {
							calculatedValueChanged = true;
						}
					} else {
						// The unit cost is derived from the rolled-up total. Example: 1200 total
						// over a quantity of 40 gives 30 per unit. The original quantity itself is
						// not rolled up from the children.
						if(SetColumnValueDirect("OriginalUnitCost", OriginalTotalCost / OriginalQuantity)) {
							calculatedValueChanged = true;
						}
					}

					for(var i = 0; i < originalValues.TotalCostsByCategory.Length; ++i) {
						SetOriginalTotalCostValue(i, originalValues.TotalCostsByCategory[i]);
					}
				}

				currentValues.Normalize();

				// When isCurrentEqualOriginal is set, currentValues already includes the original
				// quantity, so adding it again would count it twice. Example: original 100 with an
				// approved change of +20 gives 120, not 220.
				if(isCurrentEqualOriginal || IsZero(OriginalQuantity)) {
					//Original leaf or zero original quantity -> current quantity = changes total
					if(SetColumnValueDirect("CurrentQuantity", new Quantity(this, currentValues.Quantity, ViewDependentValueType.Stored))) {
						currentValueChanged = true;
					}
				} else {
					//Not original leaf -> current quantity = original + changes total
					if(SetColumnValueDirect("CurrentQuantity", new Quantity(this, OriginalQuantity.StoredValue + currentValues.Quantity, ViewDependentValueType.Stored))) {
						currentValueChanged = true;
					}
				}

				if(SetColumnValueDirect("CurrentManHours", currentValues.ManHours)) {
					currentValueChanged = true;
				}

				if(SetColumnValueDirect("CurrentTotalCost", currentValues.TotalCost)) {
					currentValueChanged = true;
				}

				// The same zero guard as above, applied to the current quantity just set. Example:
				// 900 over 30 gives 30.
				if(IsZero(CurrentQuantity)) {
					if(SetColumnValueDirect("CurrentUnitCost", ZeroUnitQuantityObject)) {
						currentValueChanged = true;
					}
				} else {
					if(SetColumnValueDirect("CurrentUnitCost", CurrentTotalCost / CurrentQuantity)) {
						currentValueChanged = true;
					}
				}

				for(var i = 0; i < currentValues.TotalCostsByCategory.Length; ++i) {
					SetCurrentTotalCostValue(i, currentValues.TotalCostsByCategory[i]);
				}

				// This must run after the category costs are written, because it copies the
				// top-level slots from them. Passing true refreshes the change details only when a
				// top-level value actually moved.
				UpdateCurrentTopLevelCategoryCosts(true);

				// The cost item is told about the update only when a tracked column changed. The
				// per-category writes above do not set either flag.
				if(calculatedValueChanged || currentValueChanged) {
					var costItem = CostItem;
					if(costItem != null) {
						costItem.OnBudgetUpdated(calculatedValueChanged, currentValueChanged);
					}
				}
			} finally {
				IsCalculating = false;
			}
		}

		/// <summary>Gets associated cost item description.</summary>
		[DatabaseColumn("Description", SqlDbType.NVarChar, 5000, IsDatabaseColumn = false, IsReadOnly = true, UseMemoEditor = false)]
		public string Description {
			get { return CostItem == null ? null : CostItem.Description; }
		}

		/// <summary>Gets associated cost item WBS Code.</summary>
		[DatabaseColumn("WbsCode", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, IsReadOnly = true)]
		public string WbsCode {
			get { return CostItem == null ? null : CostItem.WbsCode; }
		}

		/// <summary>Gets associated cost's phase code.</summary>
		[DatabaseColumn("PhaseCode", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, IsReadOnly = true)]
		public string PhaseCode {
			get { return CostItem == null ? null : CostItem.PhaseCode; }
		}

		/// <summary>Gets associates cost item account UID.</summary>
		[DatabaseColumn("AccountUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, IsReadOnly = true, FactoryName = "TalvoNix.DataFoundationServices.AccountFactory", PickRegisterImageName = "FoundationSetupData.svg", IsPickSettingColumnValue = true)]
		public Guid AccountUID {
			get { return CostItem == null ? Guid.Empty : CostItem.DefaultAccountUID; }
		}

		/// <summary>Gets associated account code.</summary>
		[DatabaseColumn("AccountCode", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, IsReadOnly = true)]
		public string AccountCode {
			get { return CostItem == null || CostItem.DefaultAccount == null ? null : CostItem.DefaultAccount.Code; }
		}

		[DatabaseColumn("CanHaveCostChange", SqlDbType.Bit, 1, IsReadOnly = true, IsDatabaseColumn = false)]
		public bool CanHaveCostChange {
			get { return CostItem != null && CostItem.IsLeaf; }
		}

		public Quantity GetCurrentBudgetQuantityDelta() {
			if(CostItem == null) {
				return ZeroQuantityObject;
			}

			// The delta is the takeoff quantity minus the current budget. Example: a takeoff of
			// 120 against a budget of 100 gives 20.
			return CostItem.TakeOffQuantity - CurrentQuantity;
		}

		private double GetCurrentEstimateManHours() {
			// Only a detail cost source supplies man-hours. Maintenance hours are included unless
			// the job excludes them.
			if(CostItem == null || !CostItem.CostSource.IsDetail) {
				return 0;
			}

			if(!mJob.ExcludeMaintenanceFromPlannedManHours) {
				return CostItem.ManHoursSummaryWithMaintenance;
			}

			return CostItem.ManHoursSummary;
		}

		public double GetCurrentBudgetManHoursDelta() {
			// Note: Only cost item manhours that come from detail cost source can be applied to changes. Other type of
			// sources uses either 'plan' (Note: in this case cost changes need to be authorized inside chnage processing
			// module by the user) or 'none' that also does not take electronic takeoff's man-hours into account.
			return GetCurrentEstimateManHours() - CurrentManHours;
		}

		public double[] GetCurrentBudgetTotalCostDelta() {

			var totals = new double[CostCategoryManager.NumberOfCostCategories];

			var costItem = CostItem;
			if(costItem != null) {
				// Only the child categories are differenced. Summarize then fills the parent
				// totals from them, so the top-level slots are derived here rather than read.
				foreach(var i in CostCategoryManager.ChildCostCategoryIndices) {

					// Note: assumes that budget item detail has a compatible category structure as
					// original cost item. If not, that costs are lost in this calculation. Forbit
					// doing that to reduce this level of complexity.
					totals[i] = costItem.GetTotalCost(i) - GetCurrentTotalCostValue(i);
				}
			}

			CostCategoryManager.Summarize(totals);

			return totals;
		}

		bool IBudgetItem.IsDeleted {
			get { return this.IsDeleted; }
		}

		[Serializable]
		public class ChangeValues: ICloneable {
			private ChangeValues mOriginalValues;

			public double Quantity { get; set; }
			public double ManHours { get; set; }
			public double TotalCost { get; set; }
			public double[] TotalCostsByCategory { get; private set; }

			public ChangeValues(CostItemBudgetItem budgetItem) {
				TotalCostsByCategory = CostCategoryManager.CreateCostsArray();

				// A null or non-original item seeds every value with zero. An original item that
				// is not an original leaf seeds only its quantity, because its costs come from its
				// children.
				if(budgetItem != null && budgetItem.IsOriginal) {
					Quantity = budgetItem.OriginalQuantity.StoredValue;

					if(budgetItem.IsOriginalLeaf) {
						ManHours = budgetItem.OriginalManHours;
						TotalCost = budgetItem.OriginalTotalCost;
						for(var i = 0; i < TotalCostsByCategory.Length; ++i) {
							TotalCostsByCategory[i] = budgetItem.GetOriginalTotalCostValue(i);
						}
					}
				}

				// A snapshot of the seed values is taken before any changes are aggregated, and
				// IsValid compares against it. Clone copies the category array so later additions
				// do not alter the snapshot.
				mOriginalValues = (ChangeValues)Clone();
			}

			public bool IsValid {
				get {
					// A value fails only when it is below zero and also lower than its starting
					// value. An item that already started negative may stay at or above that
					// level.
					var valid = (IsZero(Quantity) || Quantity > 0 || Quantity >= mOriginalValues.Quantity)
						     && (IsZero(ManHours) || ManHours > 0 || ManHours >= mOriginalValues.ManHours)
						     && (IsZero(TotalCost) || TotalCost > 0 || TotalCost >= mOriginalValues.TotalCost);

					for(int i = 0; valid && i < TotalCostsByCategory.Length; ++i) {
						// Among the category costs, only index 0 and the top-level categories are
						// checked, so a negative subcategory cost alone never invalidates a
						// change.
						if(!IsZero(TotalCostsByCategory[i]) && TotalCostsByCategory[i] < 0 && TotalCostsByCategory[i] < mOriginalValues.TotalCostsByCategory[i] && IsTopLevelCostCategoryIndex(i)) {
							valid = false;
						}
					}
					return valid;
				}
			}

			public void Normalize() {
				if(IsZero(Quantity)) {
					Quantity = 0;
				}
				if(IsZero(ManHours)) {
					ManHours = 0;
				}
				if(IsZero(TotalCost)) {
					TotalCost = 0;
				}
				for(int i = 0; i < TotalCostsByCategory.Length; ++i) {
					if(IsZero(TotalCostsByCategory[i])) {
						TotalCostsByCategory[i] = 0;
					}
				}
			}

			private bool IsTopLevelCostCategoryIndex(int index) {
				return index == 0 || Array.IndexOf(CostCategoryManager.TopLevelCategoryIndices, index) >= 0;
			}

			#region Set Errors

			private static readonly Dictionary<string, string> mColumnNameByPropertyName = new Dictionary<string, string>() {
				{"Quantity", "CurrentBudgetQuantity"},
				{"ManHours", "CurrentBudgetManHours"},
				{"TotalCost", "CurrentBudgetTotalCost"}
			};

			private ColumnInfo GetColumnInfo(string propertyName) {
				string columnName = null;
				if(propertyName != null && mColumnNameByPropertyName.TryGetValue(propertyName, out columnName) && columnName != null) {
					var info = BudgetChangeDetailFactory.GetFactory().GetColumnInfo(columnName);
					if(info != null) {
						return info;
					}
				}
				return null;
			}

			public string GetViolationMessage(CostItem costItem) {
				if(costItem != null && !costItem.IsDeleted) {
					if(!IsValid) {
						var errorsList = new List<string>();
						var valuesToTest = new[] {
													  new {Name = "Quantity", Value = Quantity, OrigValue = mOriginalValues.Quantity},
													  new {Name = "ManHours", Value = ManHours, OrigValue = mOriginalValues.ManHours},
												  };
						foreach(var val in valuesToTest) {
							// The messages cover only quantity and man-hours, using the same test
							// as IsValid. When the only failure is a cost, null is returned even
							// though the values are invalid.
							if(!IsZero(val.Value) && val.Value < 0 && val.Value < val.OrigValue) {
								var info = GetColumnInfo(val.Name);
								errorsList.Add(string.Format("\t{0}: {1}", info.CleanCaption, FormatValue(costItem, info, val.Value)));
							}
						}
						if(errorsList.Count == 0) {
							return null;
						}
						return String.Format("{0}:\n{1}", costItem.ToString(), string.Join("\n", errorsList.ToArray()));
					}
				}
				return null;
			}

			private string FormatValue(CostItem costItem, ColumnInfo info, double value) {
				if(info.mIsUnitOfMeasureDependentColumn) {
					value = JobServices.Quantity.GetDisplayValue(value, costItem, costItem.IsUnitValue(info), ViewDependentValueType.Stored);
				}
				FieldFormat format;
				var precision = DecimalPrecisionController.FormatInfo.GetPrecision(info.DecimalPrecision, info.FieldFormat, out format);
				// A value too small to show at the column's precision would display as zero, so it
				// is formatted at maximum precision. Example: at 2 decimals, 0.004 is below 0.01.
				if(Math.Abs(value) < Math.Pow(10, -precision)) {
					return DecimalPrecisionController.FormatValue(DecimalPrecision.Calculated, info.FieldFormat, costItem.DisplayedCurrency, value);
				}
				else {
					return DecimalPrecisionController.FormatValue(info.DecimalPrecision, info.FieldFormat, costItem.DisplayedCurrency, value);
				}
			}

			#endregion

			#region ICloneable Members

			public object Clone() {
				var that = (ChangeValues)this.MemberwiseClone();
				that.TotalCostsByCategory = (double[])this.TotalCostsByCategory.Clone();

				return that;
			}

			#endregion
		}
	}
}
