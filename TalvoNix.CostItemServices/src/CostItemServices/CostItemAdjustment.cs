/*
 * Stores per-category cost adjustments for one cost item, as a business object owned by that item
 * through CostItemUID. Each of the 103 categories has an adjustment value, a percent flag and a
 * saved unit cost, kept once for cost and once for billing, in numbered columns. CacheValues looks
 * up the positions of those columns once and keeps them in static arrays that every instance
 * shares. The accessors read or write through those arrays, and setters get the column name back
 * from the factory. Currency conversion rescales only the non-percent values, and the read-only
 * columns take their values from the linked cost item.
 */
using System;
using System.Data;
using TalvoNix.JobServices;

namespace TalvoNix.CostItemServices
{
	public class CostItemAdjustment : BusinessObject
	{
		#region Member Variables

		/// <summary>
		/// Count of categories used by every index array and per-category loop, so any index passed
		/// to the getters and setters must be from 0 to 102.
		/// </summary>
		private const int NumberOfCategories = 103;

		/// <summary>
		/// Column positions per category, filled by CacheValues and shared by all instances; until
		/// then they are null, and any accessor throws NullReferenceException.
		/// </summary>
		private static int[] mAdjustmentValueColumnIndices;
		private static int[] mAdjustmentIsPercentColumnIndices;
		private static int[] mAdjustmentValueBillingColumnIndices;
		private static int[] mAdjustmentIsPercentBillingColumnIndices;
		private static int[] mSavedUnitCostColumnIndices;
		private static int[] mSavedUnitCostBillingColumnIndices;

		/// <summary>
		/// Cache for the linked cost item, refreshed by the CostItem getter.
		/// </summary>
		private CostItem mCostItem = null;

		#endregion

		#region Construction

		protected internal CostItemAdjustment()
		{
		}

		protected override void Dispose()
		{
			mCostItem = null;

			base.Dispose();
		}

		protected internal CostItemAdjustment(Job job, CostItemAdjustmentFactory factory)
			: base(job, factory)
		{
		}

		protected internal CostItemAdjustment(Job job, CostItem costItem, CostItemAdjustmentFactory factory)
			: base(job, factory)
		{
			// Only the owner UID is stored here; the CostItem getter resolves the object itself on
			// first use.
			CostItemUID = costItem.UID;
		}

		protected internal CostItemAdjustment(Job job, object[] columnValues, CostItemAdjustmentFactory factory)
			: base(job, columnValues, factory)
		{
		}

		public override Type GetRecordDialogType()
		{
			return null;
		}

		#endregion

		#region Caching

		protected override void CacheValues()
		{
			// Runs only for the first instance that has a factory, and later calls skip it.
			// Testing one array is enough because all six are assigned together.
			if (mAdjustmentValueColumnIndices == null && mFactory != null)
			{
				mAdjustmentValueColumnIndices = CreateIndexArray("_AdjustmentValue@");
				mAdjustmentIsPercentColumnIndices = CreateIndexArray("_AdjustmentIsPercent@");
				mAdjustmentValueBillingColumnIndices = CreateIndexArray("_AdjustmentValueBilling@");
				mAdjustmentIsPercentBillingColumnIndices = CreateIndexArray("_AdjustmentIsPercentBilling@");
				mSavedUnitCostColumnIndices = CreateIndexArray("_SavedUnitCost@");
				mSavedUnitCostBillingColumnIndices = CreateIndexArray("_SavedUnitCostBilling@");
			}
		}

		/// <summary>
		/// Appends each index to the base name, so "_AdjustmentValue@" with index 5 becomes
		/// "_AdjustmentValue@5", then reads that name's position from the factory's table. Every
		/// name from 0 to 102 must be present there for the cast to succeed.
		/// </summary>
		private int[] CreateIndexArray(string baseFieldName)
		{
			int[] indexArray = new int[NumberOfCategories];
			for (int index = 0; index < NumberOfCategories; index++)
				indexArray[index] = (int)mFactory.mColumnValueIndices[baseFieldName + index.ToString()];
			return indexArray;
		}

		public override BusinessObject DefaultCurrencyProvider
		{
			// Currency follows the owning cost item.
			get { return CostItem; }
		}

		protected override void ConvertCurrencyDependentColumnValues(BusinessObject currencyProvider, double factor)
		{
			base.ConvertCurrencyDependentColumnValues(currencyProvider, factor);

			// Percent adjustments are ratios and stay as they are, while absolute amounts are
			// scaled. For example, with factor 1.1 a fixed 50 becomes 55 but a 10 percent stays
			// 10. Cost and billing have separate flags, so each set is checked on its own.
			for (int index = 0; index < NumberOfCategories; index++)
			{
				if (!GetAdjustmentIsPercent(index))
					SetAdjustmentValue(index, GetAdjustmentValue(index) * factor);
				if (!GetAdjustmentIsPercentBilling(index))
					SetAdjustmentValueBilling(index, GetAdjustmentValueBilling(index) * factor);
			}
		}
		#endregion

		#region Database Columns

		[DatabaseColumn("CostItemUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.CostItemFactory", IsUnique = true, IsOwner = true)]
		public Guid CostItemUID
		{
			get { return GetColumnGuid("CostItemUID"); }
			set { SetColumnValueDirect("CostItemUID", ConvertGuid(value)); }
		}

		public CostItem CostItem
		{
			get
			{
				// Fetches again when nothing is cached or the cached item's UID no longer matches
				// CostItemUID. When CostItemUID is empty, the cache is left unchanged and may stay
				// null.
				if (mCostItem == null || !mCostItem.UID.Equals(CostItemUID))
					if (!CostItemUID.Equals(Guid.Empty))
						mCostItem = CostItemFactory.GetFactory().GetCostItem(mJob, CostItemUID);

				return mCostItem;
			}
		}
		#endregion

		#region Overriden Methods

		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			CostItemAdjustment costItemAdjustment = null;

			// Finds the matching cost item in the target job, then asks the factory for that
			// item's adjustment. Returns null when this adjustment has no cost item or no match is
			// found.
			CostItem costItem = CostItem == null ? null : (CostItem)CostItem.GetLikeInstance(job, parent);

			if (costItem != null)
				costItemAdjustment = ((CostItemAdjustmentFactory)mFactory).GetCostItemAdjustment(job, costItem);
			return costItemAdjustment;
		}

		public override bool AllowCloneOverwrite
		{
			// Overwriting on clone follows the cost item's setting and is refused when there is no
			// cost item.
			get { return CostItem != null && CostItem.AllowCloneOverwrite; }
		}

		public override BusinessObject GetUnitOfMeasureProvider(string columnName)
		{
			// Every column takes its unit of measure from the cost item, whatever columnName is.
			return CostItem;
		}
		#endregion

		#region Adjustment

		[DatabaseColumn("_AdjustmentValue@", SqlDbType.Float, 8, NumberOfIndices = NumberOfCategories)]
		public double GetAdjustmentValue(int index)
		{
			// An index outside 0 to 102 throws IndexOutOfRangeException from the position array.
			return (double)GetColumnDouble(mAdjustmentValueColumnIndices[index]);
		}

		public void SetAdjustmentValue(int index, double newValue)
		{
			// SetColumnValueDirect works by name, so the cached position is turned back into its
			// column name.
			SetColumnValueDirect(mFactory.mColumnValueNames[mAdjustmentValueColumnIndices[index]], newValue);
		}

		[DatabaseColumn("_AdjustmentIsPercent@", SqlDbType.Bit, 1, NumberOfIndices = NumberOfCategories)]
		public bool GetAdjustmentIsPercent(int index)
		{
			return GetColumnBool(mAdjustmentIsPercentColumnIndices[index]);
		}

		public void SetAdjustmentIsPercent(int index, bool newIsPercent)
		{
			SetColumnValueDirect(mFactory.mColumnValueNames[mAdjustmentIsPercentColumnIndices[index]], newIsPercent);
		}

		/// <summary>
		/// Sets the AdjustmentIsPercent to false and AdjustmentValue to zero for the cost
		/// category, and it's children, recursively
		/// </summary>
		/// <param name="parent">The parent cost category to start with</param>
		internal void ClearAdjustmentValues(CostCategory parent)
		{
			SetAdjustmentIsPercent(parent.Index, false);
			SetAdjustmentValue(parent.Index, 0.0D);
			// Each child category's Index must also lie from 0 to 102, and the recursion goes as
			// deep as the category tree.
			foreach (var child in parent.Children)
				ClearAdjustmentValues(child);
		}

		[DatabaseColumn("_SavedUnitCost@", SqlDbType.Float, 8, NumberOfIndices = NumberOfCategories)]
		[ViewDependentColumn("_SavedUnitCost@", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true, NumberOfIndices = NumberOfCategories)]
		public UnitQuantity GetSavedUnitCost(int index)
		{
			return GetColumnUnitQuantity(mSavedUnitCostColumnIndices[index]);
		}

		public void SetSavedUnitCost(int index, UnitQuantity value)
		{
			SetColumnValueDirect(mFactory.mColumnValueNames[mSavedUnitCostColumnIndices[index]], value);
		}

		/// <summary>
		/// Computed rather than stored: the cost item's adjustment amount for the category, or 0
		/// when there is no cost item.
		/// </summary>
		[DatabaseColumn("_Cost@", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, NumberOfIndices = NumberOfCategories)]
		public double GetCost(int index)
		{
			var costItem = this.CostItem;
			return costItem == null ? 0.0 : costItem.GetAdjustmentAmount(index);
		}

		[DatabaseColumn("IsActiveCostSource", SqlDbType.Bit, 1, IsReadOnly = true, IsDatabaseColumn = false)]
		public bool IsActiveCostSource
		{
			get
			{
				var costItem = this.CostItem;
				// Only a leaf cost item counts as an active cost source.
				return costItem != null && costItem.IsLeaf;
			}
		}

		[DatabaseColumn("CostItemAccountCode", SqlDbType.NVarChar, 50, IsReadOnly = true, IsDatabaseColumn = false)]
		public string CostItemAccountCode
		{
			get
			{
				var costItem = this.CostItem;
				// Null when there is no cost item or it has no default account.
				return costItem == null || costItem.DefaultAccount == null ? null : costItem.DefaultAccount.Code;
			}
		}
		#endregion

		#region Overriden Methods

		public override bool UseSnapshots
		{
			get { return true; }
		}

		#endregion

		#region Public Methods

		public bool[] GetAdjustmentIsPercents()
		{
			// Returns a new 103-element copy of the cost-side flags; the billing flags are not
			// included.
			bool[] isPercents = new bool[NumberOfCategories];

			for (int index = 0; index < isPercents.Length; index++)
				isPercents[index] = GetAdjustmentIsPercent(index);

			return isPercents;
		}
		#endregion

		#region Adjustment Billing

		/// <summary>
		/// The billing set mirrors the cost set but uses its own columns, so changing one set
		/// leaves the other as it is.
		/// </summary>
		[DatabaseColumn("_AdjustmentValueBilling@", SqlDbType.Float, 8, NumberOfIndices = NumberOfCategories)]
		public double GetAdjustmentValueBilling(int index)
		{
			return (double)GetColumnDouble(mAdjustmentValueBillingColumnIndices[index]);
		}

		public void SetAdjustmentValueBilling(int index, double newValue)
		{
			SetColumnValueDirect(mFactory.mColumnValueNames[mAdjustmentValueBillingColumnIndices[index]], newValue);
		}

		[DatabaseColumn("_AdjustmentIsPercentBilling@", SqlDbType.Bit, 1, NumberOfIndices = NumberOfCategories)]
		public bool GetAdjustmentIsPercentBilling(int index)
		{
			return GetColumnBool(mAdjustmentIsPercentBillingColumnIndices[index]);
		}

		public void SetAdjustmentIsPercentBilling(int index, bool newIsPercent)
		{
			SetColumnValueDirect(mFactory.mColumnValueNames[mAdjustmentIsPercentBillingColumnIndices[index]], newIsPercent);
		}

		/// <summary>
		/// Sets the AdjustmentIsPercentBilling to false and AdjustmentValueBilling to zero for the cost
		/// category, and it's children, recursively
		/// </summary>
		/// <param name="parent">The parent cost category to start with</param>
		internal void ClearAdjustmentValuesBilling(CostCategory parent)
		{
			SetAdjustmentIsPercentBilling(parent.Index, false);
			SetAdjustmentValueBilling(parent.Index, 0.0D);
			foreach (var child in parent.Children)
				ClearAdjustmentValuesBilling(child);
		}

		[DatabaseColumn("_SavedUnitCostBilling@", SqlDbType.Float, 8, NumberOfIndices = NumberOfCategories)]
		[ViewDependentColumn("_SavedUnitCostBilling@", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true, NumberOfIndices = NumberOfCategories)]
		public UnitQuantity GetSavedUnitCostBilling(int index)
		{
			return GetColumnUnitQuantity(mSavedUnitCostBillingColumnIndices[index]);
		}

		public void SetSavedUnitCostBilling(int index, UnitQuantity value)
		{
			SetColumnValueDirect(mFactory.mColumnValueNames[mSavedUnitCostBillingColumnIndices[index]], value);
		}
		#endregion
	}
}
