/*
 * Keeps one add-on's cost for each cost category, split by the IsBilling flag. Each category has a
 * stored amount and an IsPercent flag in indexed columns. SummarizeValues turns these into
 * absolute costs (mCosts) and percentages (mPercents), measured against the subject costs that the
 * CostItemAddOn reports. Child categories are computed from their own amounts, and parent
 * categories are rolled up and written back as fixed amounts. The public setters change amounts
 * inside a batch and an edit, then summarize again. CacheValues must fill the static column-index
 * tables before any amount or flag is read or written.
 */
using System;
using System.Data;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;

namespace TalvoNix.CostItemServices
{
	[Serializable]
	public class AddOnCost : BusinessObject, IRateDrivenCostItem, ICostItem
	{
		/// <summary>
		/// Length of every per-category array and of the indexed _Amount@ and _IsPercent@ column
		/// sets. Category indices from CostCategoryManager are used directly as positions in them.
		/// </summary>
		private const int NumberOfCategories = 103;
		private bool mIsInitialized;
		private DependentCostItem mCostItem;
		/// <summary>
		/// Derived values that are not stored in columns. They stay at zero until SummarizeValues
		/// runs, through Init, UpdateCosts or one of the public setters.
		/// </summary>
		private double[] mCosts = new double[NumberOfCategories];
		private double[] mPercents = new double[NumberOfCategories];

		internal double TotalSubjectCost { get; private set; }

		#region Constructors

		protected internal AddOnCost() { }
		
		protected override void Dispose()
		{
			mCosts = null;
			mPercents = null;
			mCostItem = null;
			base.Dispose();
		}

		protected internal AddOnCost(Job job, AddOnCostFactory factory)
			: base(job, factory) { }

		protected internal AddOnCost(Job job, CostItemAddOn addon, bool isBilling, AddOnCostFactory factory)
			: base(job, factory)
		{
			Init(addon, isBilling);
		}

		/// <summary>
		/// Used for rows loaded or created from column values. A new record with no add-on takes
		/// the factory's first default parent as its add-on and initializes as non-billing. Any
		/// other record whose parent cost item cannot be resolved deletes itself, through its
		/// add-on when one exists.
		/// </summary>
		protected internal AddOnCost(Job job, object[] columnValues, AddOnCostFactory factory)
			: base(job, columnValues, factory)
		{
			var addon = CostItemAddOn;
			if (addon == null && IsNew && mFactory.DefaultParentBusinessObjects != null)
			{
				addon = (CostItemAddOn) mFactory.DefaultParentBusinessObjects[0];
				Init(addon, false);
			}
			else if (CostItem == null)
			{
				if (addon != null)
					addon.Delete(this);
				else
					Delete();
			}
		}

		/// <summary>
		/// Shared by every instance and filled only once, so all AddOnCost objects must use the
		/// same factory column layout.
		/// </summary>
		private static int[] mAmountColumnIndices, mIsPercentColumnIndices;

		protected override void CacheValues()
		{
			if (mAmountColumnIndices == null)
			{
				mAmountColumnIndices = new int[NumberOfCategories];
				mIsPercentColumnIndices = new int[NumberOfCategories];
				for (int x = 0; x < NumberOfCategories; x++)
				{
					mAmountColumnIndices[x] = (int)mFactory.mColumnValueIndices["_Amount@" + x];
					mIsPercentColumnIndices[x] = (int)mFactory.mColumnValueIndices["_IsPercent@" + x];
				}
			}
		}

		protected void Init(CostItemAddOn addOn, bool isBilling)
		{
			CostItemAddOn = addOn;
			IsBilling = isBilling;
			UpdateCosts();
		}

		#endregion

		#region MeasurementSystem Interface Implementation

        public override BusinessObject DefaultCurrencyProvider
        {
            get { return CostItem; }
        }
	 
        protected override bool IsConvertCurrencyValueRequired(ColumnInfo info, BusinessObject currencyProvider)
        {
            // A percent amount is a rate, not money, so currency conversion skips it and the value
            // stays, for example, 15.
            if (info.mColumnName.StartsWith("_Amount@") && GetIsPercent(info.mIndex)) return false;
            return base.IsConvertCurrencyValueRequired(info, currencyProvider);
        }

        protected override void ConvertCurrencyDependentColumnValues(BusinessObject currencyProvider, double factor)
        {
            // Marks the record dirty so that the converted amounts are saved.
            IsDirty = true;
            base.ConvertCurrencyDependentColumnValues(currencyProvider, factor);
        }
		#endregion

		#region Overridden Methods

		public override void UpdateSecurityFields(string userName, DateTime time)
		{
			base.UpdateSecurityFields(userName, time);
			if (CostItemAddOn != null)
				CostItemAddOn.UpdateSecurityFields(userName, time);
		}

		protected override void CreateChildren()
		{
			UpdateSecurityFields(BusinessObjectFactory.CurrentBusinessRequest.UserName, BusinessObjectFactory.CurrentRequest.Time);
		}

		#endregion

		#region Public Methods and Properties

		public void UpdateCosts()
		{
			SummarizeValues(GetSubjectCosts());
		}

		private void SummarizeValues(double[] subjectCosts)
		{
			// When there is no cost item, splitting is allowed. When the cost item cannot add
			// costs, every child category is forced to 100 percent of its subject cost, whatever
			// was stored before.
			bool allowSplit = CostItem?.CanAddCosts ?? true;
			foreach (int x in CostCategoryManager.ChildCostCategoryIndices)
			{
				if (!allowSplit)
				{
					mCosts[x] = subjectCosts[x];
					SetIsPercent(x, true);
					mPercents[x] = 100;
				}
				else
				{
					double dAmount = GetAmount(x);
					if (GetIsPercent(x))
					{
						// Percent amount: a subject of 2000 with an amount of 15 gives a cost of
						// 300 and a percent of 15. Fixed amount: 300 on a subject of 2000 gives 15
						// percent, and a zero subject gives 0 instead of dividing by zero.
						mCosts[x] = subjectCosts[x] * dAmount / 100;
						mPercents[x] = dAmount;
					}
					else
					{
						mCosts[x] = dAmount;
						mPercents[x] = subjectCosts[x] == 0 ? 0 : 100 * dAmount / subjectCosts[x];
					}
				}
			}

			// Parents are handled after Summarize, so their cost comes from their children's
			// mCosts. Each parent is then stored as a fixed amount equal to that cost, and its
			// percent is derived from its subject cost.
			CostCategoryManager.Summarize(mCosts);
			foreach (int x in CostCategoryManager.ParentCategories)
			{
				double dAmount = mCosts[x];
				mPercents[x] = subjectCosts[x] == 0 ? 0 : 100 * dAmount / subjectCosts[x];
				SetAmount(x, dAmount);
				SetIsPercent(x, false);
			}

			// Takes the subject cost at category index 0.
			TotalSubjectCost = subjectCosts[0];
		}

		public DependentCostItem CostItem
		{
			get
			{
				// Resolved from the add-on on first use and cached. Dispose clears the cache.
				if (mCostItem == null && CostItemAddOn != null)
					mCostItem = CostItemAddOn.ParentItem;
				return mCostItem;
			}
		}

		/// <summary>
		/// Returns the costs at index (i)
		/// </summary>
		public double GetTotalCost(int scale, int costCategoryIndex)
		{
			return mCosts[costCategoryIndex];
		}

		/// <summary>
		/// Returns the costs
		/// </summary>
		internal double[] GetTotalCosts()
		{
			// Returns a copy, so callers cannot change the internal costs.
			return (double[])mCosts.Clone();
		}

		/// <summary>
		/// Wraps the change in a batch and an edit so that amounts and derived costs change
		/// together. Summarizing again updates parents and percentages.
		/// </summary>
		public void SetTotalCost(int index, double val)
		{
			using (new BatchHelper(mJob, mFactory))
			{
				BeginEdit();
				CostCategory oCat = CostCategoryManager.GetCostCategory(index);
				SetTotalCost(oCat, val);
				SummarizeValues(GetSubjectCosts());
				EndEdit();
			}
		}

		/// <summary>
		/// Sets the category and all its descendants, recursively, to a fixed amount of 0.
		/// </summary>
		internal void ClearValues(CostCategory parent)
		{
			SetIsPercent(parent.Index, false);
			SetAmount(parent.Index, 0);
			foreach (CostCategory child in parent.Children)
			{
				ClearValues(child);
			}
		}

		/// <summary>
		/// If the category has an Other category, the category's own subtree is cleared and the
		/// value is stored on Other as a fixed amount. Otherwise the value is stored on the
		/// category itself.
		/// </summary>
		private void SetTotalCost(CostCategory category, double val)
		{
			CostCategory other = category.Other;
			if (other != null)
			{
				ClearValues(category);
				category = other;
			}
			SetIsPercent(category.Index, false);
			SetAmount(category.Index, val);
		}

		/// <summary>
		/// Returns the percent of the subject to which the cost is proportioned
		/// </summary>
		public double GetPercent(int categoryIndex)
		{
			return mPercents[categoryIndex];
		}

		public void SetPercent(int index, double val)
		{
			using (new BatchHelper(mJob, mFactory))
			{
				BeginEdit();
				CostCategory oCat = CostCategoryManager.GetCostCategory(index);
				SetPercent(oCat, val);
				SummarizeValues(GetSubjectCosts());
				EndEdit();
			}
		}

		/// <summary>
		/// A percent given to a parent is copied to every leaf below it. Parents get their values
		/// only from SummarizeValues.
		/// </summary>
		private void SetPercent(CostCategory category, double val)
		{
			if (category.HasChildren)
			{
				foreach (CostCategory child in category.Children)
				{
					SetPercent(child, val);
				}
			}
			else
			{
				SetIsPercent(category.Index, true);
				SetAmount(category.Index, val);
			}
		}

		internal double[] GetSubjectCosts()
		{
			// IsBilling decides which subject costs the add-on returns. This throws if there is no
			// add-on.
			return CostItemAddOn.GetSubjectCosts((CostSource)null, IsBilling);
		}

		protected internal bool IsInitialized
		{
			get { return mIsInitialized; }
			set { mIsInitialized = value; }
		}

		#endregion

		#region Column Definitions

		//_Amount@0
		[DatabaseColumn("_Amount@", SqlDbType.Float, 8, NumberOfIndices = NumberOfCategories)]
		[ViewDependentColumn("_Amount@", ViewDependency.Currency, NumberOfIndices = NumberOfCategories)]
		public double GetAmount(int index)
		{
			// Depends on CacheValues having filled mAmountColumnIndices.
			return GetColumnDouble(mAmountColumnIndices[index]);
		}

		public void SetAmount(int index, double newValue)
		{
			SetColumnValueDirect(mFactory.mColumnValueNames[mAmountColumnIndices[index]], newValue);
		}

		//_IsPercent@0
		[DatabaseColumn("_IsPercent@", SqlDbType.Bit, 1, NumberOfIndices = NumberOfCategories)]
		public bool GetIsPercent(int index)
		{
			return GetColumnBool(mIsPercentColumnIndices[index]);
		}

		public void SetIsPercent(int index, bool newValue)
		{
			SetColumnValueDirect(mFactory.mColumnValueNames[mIsPercentColumnIndices[index]], newValue);
		}

		public CostItemAddOn CostItemAddOn
		{
			// Looked up through the add-on factory by UID on every read. Setting null stores
			// Guid.Empty.
			get { return CostItemAddOnFactory.GetFactory().GetCostItemAddOn(mJob, CostItemAddOnUID); }
			set
			{
				if (value == null)
					CostItemAddOnUID = Guid.Empty;
				else
					CostItemAddOnUID = value.UID;
			}
		}

		[DatabaseColumn("CostItemAddOnUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.CostItemAddOnFactory", IsOwner = true)]
		public Guid CostItemAddOnUID
		{
			get { return GetColumnGuid("CostItemAddOnUID"); }
			set { SetSafeDbGuidDirect("CostItemAddOnUID", value); }
		}

		[DatabaseColumn("LastChanged", SqlDbType.DateTime, 8, IsDateDefaultNow = true, IsDatabaseColumn = false)]
		public DateTime LastChanged
		{
			get { return DataAccessManager.EmptyDateTime; }
			set { }
		}

		[DatabaseColumn("LastChangedBy", SqlDbType.NVarChar, 50, IsDatabaseColumn = false)]
		public string LastChangedBy
		{
			get { return null; }
			set { }
		}

        [DatabaseColumn("IsBilling", SqlDbType.Bit, 1, IsDelta = true)]
        public bool IsBilling
        {
            get { return GetColumnBool("IsBilling"); }
            set { SetColumnValueDirect("IsBilling", value); }
        }

        [DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", IsReadOnly = true, IsNullAllowed = false, IsCurrencyColumn = true)]
        public override Guid CurrencyUID
        {
            // The currency always follows the add-on's currency. Assignments are ignored.
            get { return CostItemAddOn == null ? Guid.Empty : CostItemAddOn.CurrencyUID; }
            set { }
        }

		public override bool UseSnapshots { get { return true; } }

        public bool[] GetIsPercents()
        {
            bool[] isPercents = new bool[NumberOfCategories];
            for (int i = 0; i < isPercents.Length; i++)
            {
                isPercents[i] = GetIsPercent(i);
            }
            return isPercents;
        }

        public double[] GetPercents()
        {
            return (double[])mPercents.Clone();
        }


        /// <summary>
        /// Each subject cost is converted for display in place, in the array that GetSubjectCosts
        /// returned.
        /// </summary>
        public double[] GetDisplayedSubjectCosts()
        {
            double[] subjectCosts = GetSubjectCosts();
            for (int i = 0; i < subjectCosts.Length; i++)
            {
                subjectCosts[i] = GetDisplayedTotalCostValue(subjectCosts[i]);
            }
            return subjectCosts;
        }

        /// <summary>
        /// Add-on costs have no scales, so callers get 0.
        /// </summary>
        public int GetNumberOfScales()
        {
            return 0;
        }

        /// <summary>
        /// Converts a copy of mCosts for display and leaves the stored costs unchanged.
        /// </summary>
        public double[] GetDisplayedTotalCosts(int scale)
        {
            double[] costs = (double[]) mCosts.Clone();
            for (int i = 0; i < costs.Length; i++)
            {
                costs[i] = GetDisplayedTotalCostValue(costs[i]);
            }
            return costs;
        }

        // An add-on is a rate on its subject costs and has no unit costs (as BudgetChangeDetail).
        double[] ICostItem.GetDisplayedUnitCosts(int scale)
        {
            throw new NotImplementedException();
        }
		#endregion
	}
}
