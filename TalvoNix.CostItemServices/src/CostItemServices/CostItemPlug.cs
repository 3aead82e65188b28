/*
 * Keeps one amount per cost category for a single cost item, plus billing rate, markup and markup
 * percent figures, all held as columns of a business object. Plug amounts are written through
 * SetPlugAmount or SetPlugAmounts, which first turn display values into stored ones. They may move
 * the amount onto the category's Other category, and then call SummarizePlugs, which hands the
 * immediate values to CostCategoryManager.Summarize and writes the results back. SetBillingInfo
 * takes plug 0 as the budgeted cost and, from whichever billing field drives, works out the other
 * two. Every plug access goes through a static column-name table that CacheValues fills.
 */
using System;
using System.Data;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices
{
	public class CostItemPlug : BusinessObject
	{
		/// <summary>
		/// Sizes the static column-name table; the attributes on GetPlugValue repeat 103, so the
		/// two counts must stay equal.
		/// </summary>
		private const int NumberOfCategories = 103;

		/// <summary>
		/// Cached owning cost item, reloaded by the CostItem property when CostItemUID changes.
		/// </summary>
		private CostItem mCostItem;
		/// <summary>
		/// Scratch buffers for SummarizePlugs, created lazily on first use and reused on later
		/// calls.
		/// </summary>
		private double [] mImmediatePlugs;
		private double [] mSummarizedPlugs;

		/// <summary>
		/// Static and shared by every instance; GetPlugValue and SetPlugValue index into it, so
		/// they depend on CacheValues having run at least once.
		/// </summary>
		private static string[] mPlugValueColumnNames;

		#region Instance creation, RecordDialog, BackgroundThread

		protected internal CostItemPlug()
		{
			// no-op
		}

		// If you override this method, you must call the parent to dispose off the common instance refs
		protected override void Dispose() 
		{
			// Drops the cached cost item and the scratch buffers before the base class releases
			// its shared references.
			mCostItem = null;
			mImmediatePlugs = null;
			mSummarizedPlugs = null;
			base.Dispose();
		}

		protected internal CostItemPlug(Job job, CostItemPlugFactory factory)
			: base(job, factory)
		{
		}

		protected internal CostItemPlug(Job job, CostItem costItem, CostItemPlugFactory factory)
			: base(job, factory)
		{
			// Only the UID is stored; the CostItem property loads the object when it is first
			// read.
			this.CostItemUID = costItem.UID;
		}

		protected internal CostItemPlug(Job job, object[] columnValues, CostItemPlugFactory factory)
			: base(job, columnValues, factory)
		{
		}

		public override Type GetRecordDialogType()
		{
			// Plugs provide no record dialog type.
			return null;
		}

		protected override void CacheValues()
		{
			// Built once for all instances, giving names "_PlugValue@0" to "_PlugValue@102", which
			// match the indexed column prefix declared on GetPlugValue.
			if (mPlugValueColumnNames == null)
			{
				mPlugValueColumnNames = new string [NumberOfCategories];
				for(int i = 0 ; i < NumberOfCategories ; i++)
				{
					mPlugValueColumnNames[i] = "_PlugValue@" + i.ToString();
				}
			}
		}
		#endregion

		#region properties
		/// <summary>
		/// Units and currency come from the owning cost item, so both providers are null when
		/// CostItemUID is empty.
		/// </summary>
		public override BusinessObject DefaultUnitOfMeasureProvider
		{
			get
			{
				return this.CostItem;
			}
		}

		
		public override BusinessObject DefaultCurrencyProvider
		{
			get
			{
				return this.CostItem;
			}
		}
		#endregion

		#region Property and Object Accessors

		[DatabaseColumn("CostItemUID", SqlDbType.UniqueIdentifier, 16,
			 FactoryName="TalvoNix.CostItemServices.CostItemFactory",IsUnique=true, IsOwner=true)]
		public Guid CostItemUID
		{
			get
			{
				return GetColumnGuid("CostItemUID");
			}
			set
			{
				SetColumnValueDirect("CostItemUID",ConvertGuid(value));
			}
		}


		public CostItem CostItem
		{
			get
			{
				// Loads again when nothing is cached or the cached item's UID differs; an empty
				// UID skips the factory lookup.
				if (mCostItem == null || !mCostItem.UID.Equals(this.CostItemUID))
				{
					if (!this.CostItemUID.Equals(Guid.Empty))
						mCostItem = CostItemFactory.GetFactory().GetCostItem(mJob, this.CostItemUID);
				}
				return mCostItem;
			}
		}
	
		/// <summary>
		/// Makes a like instance of the cost item for the target job and parent, then asks the
		/// factory for that item's plug; gives null when there is no cost item or its copy is null.
		/// </summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			CostItemPlug costItemPlug = null;
			CostItem costItem = CostItem == null ? null : (CostItem)CostItem.GetLikeInstance(job, parent);
			
			if(costItem != null)
			{
				costItemPlug = ((CostItemPlugFactory)mFactory).GetCostItemPlug(job, costItem);
			}
			
			return costItemPlug;
		}

		public override bool AllowCloneOverwrite
		{
			get
			{
				// Clone overwrite follows the owning cost item and is false when there is none.
				return CostItem != null && CostItem.AllowCloneOverwrite;
			}
		}
		#endregion

		#region Utility and validation routines
		/// <summary>
		/// One attribute declares all 103 indexed "_PlugValue@" columns, with each value treated as
		/// a unit value that depends on unit of measure and currency.
		/// </summary>
		[DatabaseColumn("_PlugValue@", SqlDbType.Float, 8, NumberOfIndices=103, 
			 FieldFormat=FieldFormat.Currency)]
		[ViewDependentColumn("_PlugValue@", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true, NumberOfIndices = 103)]
		public double GetPlugValue(int index)
		{
			return GetColumnDouble(mPlugValueColumnNames[index]);
		}

		public void SetPlugValue(int index, double newValue)
		{
			SetColumnValueDirect(mPlugValueColumnNames[index], newValue);
		}

		/// <summary>
		/// A display value is converted to its stored unit cost, but zero stays 0.0 without
		/// conversion. When the category has an Other category, its own slot and all descendants
		/// are zeroed and the value lands on Other. Summarizing then recomputes the other slots,
		/// all inside one BeginEdit/EndEdit.
		/// </summary>
		internal void SetPlugAmount(int categoryIndex, double value, bool isDisplayValue)
		{
			BeginEdit();
			if (isDisplayValue)
			{
				if (!IsZero(value))
					value = GetStoredUnitCostValue(value);
				else
					value = 0.0;
			}
			CostCategory category = CostCategoryManager.GetCostCategory(categoryIndex);
			CostCategory otherCategory = category.Other;
			if (otherCategory != null)
			{
				SetPlugValue(categoryIndex, 0.0);
				ClearChildPlugs(category);
				SetPlugValue(otherCategory.Index, value);
			}
			else
				SetPlugValue(categoryIndex, value);
			
			SummarizePlugs();
			EndEdit();
		}

		/// <summary>
		/// Clears every descendant of the root category first, then writes values[i] into category
		/// i with the same display conversion and Other redirection as SetPlugAmount; with null
		/// values only the clearing and summarizing happen.
		/// </summary>
		internal void SetPlugAmounts(double[] values, bool isDisplayValue)
		{
			BeginEdit();
			CostCategory rootCategory = CostCategoryManager.GetCostCategory(0);
			ClearChildPlugs(rootCategory);
			if (values != null)
			{
				for(int i = 0; i < values.Length; i++)
				{
					double value = values[i];
					if (isDisplayValue)
					{
						if (!IsZero(value))
							value = GetStoredUnitCostValue(value);
						else
							value = 0.0;
					}
					CostCategory category = CostCategoryManager.GetCostCategory(i);
					CostCategory otherCategory = category.Other;
					if (otherCategory != null)
					{
						SetPlugValue(i, 0.0);
						ClearChildPlugs(category);
						SetPlugValue(otherCategory.Index, value);
					}
					else
						SetPlugValue(i, value);
				}
			}
			
			SummarizePlugs();
			EndEdit();
		}

		/// <summary>
		/// Reads the stored plug and converts it to the displayed unit cost, the reverse of the
		/// conversion in SetPlugAmount.
		/// </summary>
		public double GetDisplayedPlugValue(int index)
		{
			double value = GetPlugValue(index);
			return GetDisplayedUnitCostValue(value);
		}

		/// <summary>
		/// Depth-first recursion that zeroes every descendant but leaves the parent's own slot
		/// unchanged.
		/// </summary>
		private void ClearChildPlugs(CostCategory parent)
		{
			foreach(CostCategory child in parent.Children)
			{
				SetPlugValue(child.Index, 0.0);
				ClearChildPlugs(child);
			}
		}

		/// <summary>
		/// Copies every plug into the immediate buffer, lets CostCategoryManager.Summarize fill the
		/// summarized buffer and writes each summarized slot back. The caller's array receives a
		/// copy only when it is non-null and has the same length; otherwise it is left untouched.
		/// </summary>
		public void SummarizePlugs(double [] summarizedPlugs)
		{
			if (mImmediatePlugs == null)
				mImmediatePlugs = CostCategoryManager.CreateCostsArray();
			if (mSummarizedPlugs == null)
				mSummarizedPlugs = CostCategoryManager.CreateCostsArray();
			for(int i = 0; i < mImmediatePlugs.Length;i++)
			{
				mImmediatePlugs[i] = GetPlugValue(i);
			}
			
			CostCategoryManager.Summarize(mImmediatePlugs, mSummarizedPlugs);
			
			for(int i = 0; i < mSummarizedPlugs.Length; i++)
			{
				SetPlugValue(i, mSummarizedPlugs[i]);
			}

			if (summarizedPlugs != null && summarizedPlugs.Length == mSummarizedPlugs.Length)
				mSummarizedPlugs.CopyTo(summarizedPlugs, 0);
		}
		
		public void SummarizePlugs()
		{
			SummarizePlugs(null);
		}

		/// <summary>
		/// Plug columns get a caption built from their category's caption; other columns, negative
		/// indices or unknown categories fall back to the base alias.
		/// </summary>
		public override string GetHumanReadableColumnAlias(ColumnInfo columnInfo)
		{
			if (columnInfo.mIndex >= 0 && columnInfo.mColumnName.StartsWith("_PlugValue@"))
			{
				CostCategory category = CostCategoryManager.GetCostCategory(columnInfo.mIndex);
				if (category != null)
				{
					return string.Format(UIContent.CostItemPlugValueColumnCaption, category.Caption);
				}
			}
			return base.GetHumanReadableColumnAlias(columnInfo);
		}
		#endregion

		public override bool UseSnapshots
		{
			get { return true; }
		}

		/// <summary>
		/// Returns a fresh copy, so changing the array does not touch the columns.
		/// </summary>
		public double [] GetPlugValues()
		{
			double [] plugValues = CostCategoryManager.CreateCostsArray();
			for(int i = 0; i < plugValues.Length; i++)
			{
				plugValues[i] = GetPlugValue(i);	
			}
			return plugValues;
		}

		/// <summary>
		/// A zero factor returns an all-zero array without reading any column; factor 2 with plug
		/// 150 gives 300.
		/// </summary>
		public double [] GetPlugValues(double factor)
		{
			double [] plugValues = CostCategoryManager.CreateCostsArray();
			if(!IsZero(factor))
			{
				for(int i = 0; i < plugValues.Length; i++)
				{
					plugValues[i] = GetPlugValue(i) * factor;	
				}
			}
			return plugValues;
		}

		/// <summary>
		/// With a non-zero scaled total at index 0, every entry is scaled by 1 + percent/100, so
		/// percent 25 turns 400 into 500. Otherwise only slot 0 and the "Undefined Total" category
		/// get BillingRateMarkup's stored value times factor, for example 10 × 3 = 30, and the rest
		/// stay zero.
		/// </summary>
		public double [] GetPlugValuesBilling(double factor)
		{
			double [] plugValues = CostCategoryManager.CreateCostsArray();
			double [] tempPlugValues = GetPlugValues(factor);
			if(tempPlugValues[0] != 0)
			{
				double markupFactor = 1 + BillingRateMarkupPercent/100.0;
				for(int i = 0; i < plugValues.Length; i++)
				{
					plugValues[i] = tempPlugValues[i] * markupFactor;	
				}
			}
			else
			{
				plugValues[0] = 
					plugValues[CostCategoryManager.GetCostCategory("Undefined Total").Index] = 
					BillingRateMarkup.StoredValue * factor;
			}
			return plugValues;
		}

		#region Billing Info

		[DatabaseColumn("BillingRate", SqlDbType.Float, 8, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("BillingRate", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity BillingRate
		{
			get
			{
				return GetColumnUnitQuantity("BillingRate");
			}
			set
			{
				SetColumnValueDirect("BillingRate", value);
			}
		}

		[DatabaseColumn("BillingRateMarkup", SqlDbType.Float, 8, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("BillingRateMarkup", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity BillingRateMarkup
		{
			get
			{
				return base.GetColumnUnitQuantity("BillingRateMarkup");
			}
			set
			{
				SetColumnValueDirect("BillingRateMarkup", value);
			}
		}

		[DatabaseColumn("BillingRateMarkupPercent", SqlDbType.Float, 8, FieldFormat = FieldFormat.Currency, DecimalPrecision = DecimalPrecision.GrossMargin, IsDisplayedInLookUpEdit = false)]
		public double BillingRateMarkupPercent
		{
			get
			{
				return GetColumnDouble("BillingRateMarkupPercent");
			}
			set
			{
				SetColumnValueDirect("BillingRateMarkupPercent", value);
			}
		}

		[DatabaseColumn("BillingInfoDriver", SqlDbType.Int, 4, IsEnumeration=true)]
		public int BillingInfoDriver
		{
			get
			{
				return GetColumnInt("BillingInfoDriver");
			}
			set
			{
				SetColumnValueDirect("BillingInfoDriver", value);
			}
		}

		/// <summary>
		/// Replays the saved driver with no new value, so the driving field is kept and the other
		/// two are recomputed against the current plug 0.
		/// </summary>
		internal void RefreshBillingInfo()
		{
			SetBillingInfo((BillingInfoDrivers)BillingInfoDriver, null);
		}

		internal void SetBillingInfo(BillingInfoDrivers driver, object columnValue)
		{
			// Make sure a background thread is not trying to modify this field
			if (!BusinessObjectFactory.IsBusinessObjectThread)
				throw new ApplicationException("Attempt to call CostItemPlug.SetBillingInfo() from non-BO thread");

			// Brackets the column writes below in one batch, closed after the driver is saved.
			mFactory.BeginBatchOperation(mJob);

			string rateColumnName = "BillingRate";
			string markupColumnName = "BillingRateMarkup";
			string markupPercentColumnName = "BillingRateMarkupPercent";
			
			// Get the cost 
			UnitQuantity budgetedCost = new UnitQuantity(this, GetPlugValue(0)
				, ViewDependentValueType.Stored);

			switch (driver)
			{
				// The rate is set equal to the cost, so a cost of 200 gives rate 200, markup 0 and
				// percent 0.
				case BillingInfoDrivers.BudgetedCost:
				{
					UnitQuantity newRate = (UnitQuantity)budgetedCost.Clone();				
					UnitQuantity newMarkup = newRate - budgetedCost;
					double newPercent = ((Quantity)budgetedCost).StoredValue != 0 ? (newMarkup / budgetedCost * 100.0) : 0.0;

					SetColumnValueDirect(rateColumnName, newRate);
					SetColumnValueDirect(markupColumnName, newMarkup);
					SetColumnValueDirect(markupPercentColumnName, newPercent);
					break;
				}
				
				// A markup given as its stored value, or worked out from the billing total.
				case BillingInfoDrivers.StoredValue:
				case BillingInfoDrivers.Total:
				case BillingInfoDrivers.MarkupAmount:
				{
					// We're editing the markup so rate has to be computed
					if(columnValue != null)
					{
						SetColumnValueDirect(markupColumnName, columnValue);
					}

					// A markup of 50 on a cost of 200 gives rate 250 and percent 25; a stored cost
					// of zero gives percent 0 and avoids dividing by zero.
					UnitQuantity newMarkup = GetColumnUnitQuantity(markupColumnName);
					UnitQuantity newRate = newMarkup + budgetedCost;
					double newPercent = budgetedCost.StoredValue != 0 ? (newMarkup / budgetedCost * 100.0) : 0.0;

					// Just out of kindness, recompute and set the value for the other two fields
					SetColumnValueDirect(rateColumnName, newRate);
					SetColumnValueDirect(markupPercentColumnName, newPercent);
					break;
				}

				case BillingInfoDrivers.Rate:
				{
					if(columnValue != null)
					{
						// We're editing the rate, so markup has to be computed
						SetColumnValueDirect(rateColumnName, columnValue);
					}
					// A rate of 260 on a cost of 200 gives markup 60 and percent 30.
					UnitQuantity newRate = GetColumnUnitQuantity(rateColumnName);
					UnitQuantity newMarkup = newRate - budgetedCost;
					double newPercent = budgetedCost.StoredValue != 0 ? (newMarkup / budgetedCost * 100.0) : 0.0;

					// Just out of kindness, recompute and set the value for the other two fields
					SetColumnValueDirect(markupColumnName, newMarkup);
					SetColumnValueDirect(markupPercentColumnName, newPercent);
					break;
				}

				case BillingInfoDrivers.MarkupPercent:
				{
					if(columnValue != null)
					{
						// We're editing the percentMarkup, so markup and rate has to be computed
						SetColumnValueDirect(markupPercentColumnName, columnValue);
					}
					// Percent 10 on a cost of 200 gives markup 20 and rate 220.
					double newPercent = GetColumnDouble(markupPercentColumnName);
					UnitQuantity newMarkup = budgetedCost * (newPercent / 100.0);
					UnitQuantity newRate = newMarkup + budgetedCost;
					SetColumnValueDirect(rateColumnName, newRate);
					SetColumnValueDirect(markupColumnName, newMarkup);
					break;
				}

			}

			// Saving the driver lets RefreshBillingInfo replay the same calculation later.
			BillingInfoDriver = (int)driver;

			mFactory.EndBatchOperation(mJob);
		}

		/// <summary>
		/// Returns the rate or markup Value, or the raw percent; BudgetedCost, StoredValue, Total
		/// and any other driver give 0.
		/// </summary>
		internal double GetBillingValue(BillingInfoDrivers billingInfoDriver)
		{
			switch (billingInfoDriver)
			{
				case BillingInfoDrivers.Rate:
					return BillingRate.Value;
				case BillingInfoDrivers.MarkupAmount:
					return BillingRateMarkup.Value;
				case BillingInfoDrivers.MarkupPercent:
					return BillingRateMarkupPercent;
				default:
					return 0;
			}
		}

		#endregion
	}
}
