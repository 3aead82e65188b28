/*
 * Computes a cost item's billing-rate costs for each cost category and publishes them to display
 * columns, and holds its productivity factors, parent reassignment and quantity-driver rules.
 * Unadjusted billing costs come from the item's employments, its plug or its quote. Adjusted costs
 * then add per-category adjustments, or, for a detail summary without immediate costs, sum the
 * children's adjusted arrays. Both arrays are allocated lazily and then overwritten in place, so
 * the unadjusted array must exist before adjustments are read or set. Children must be calculated
 * before their parent, or the parent skips them. Changing the parent refreshes leaf status,
 * dependent assignments and cost dirtiness on both the old and the new parent.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using TalvoNix.CostItemServices.Parametric;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices
{
	public partial class CostItem : BusinessObject, ICostItem, IQuoteable, ITrackable, IComparable, ICollapsibleItem, IBenchmarkedObject, IBenchmarkObjectSettings, IAlternateItem, IAccountUtilizationCostItem, ICostItemAssemblyComponent, ICostItemAssemblyEmploymentComponent, IQuantityRollUpItem
	{
		#region TakeOff Costs - Billing Rate

		/// <summary>
		/// Fills mUnadjustedBillingRateCosts according to the cost source. A detail item clears the
		/// array and lets each immediate employment add its contribution. A plug or quote copies
		/// the values computed for the stored take-off quantity, or zeros when there are none. Any
		/// other source leaves the previous contents in place.
		/// </summary>
		protected virtual void CalculateUnadjustedBillingRateCosts()
		{
			// The array is created once and then reused, so each later call overwrites the same
			// instance.
			if (mUnadjustedBillingRateCosts == null) mUnadjustedBillingRateCosts = CostCategoryManager.CreateCostsArray();

			if (CostSource.IsDetail)
			{
				Array.Clear(mUnadjustedBillingRateCosts, 0, mUnadjustedBillingRateCosts.Length);
				// With a zero take-off quantity the employments get a null target, so the cleared
				// array stays all zeros even though every employment is still visited.
				double[] costs = this.IsTakeOffQuantityZero ? null : mUnadjustedBillingRateCosts;
				foreach (Employment emp in this.ImmediateEmployments) emp.GetCostContribution(costs, true, true, null);
			}
			else
			{
				if (CostSource.IsPlug)
				{
					// Array.Copy takes exactly this array's length, so the plug values must be at
					// least that long.
					if (CostItemPlug != null) Array.Copy(CostItemPlug.GetPlugValuesBilling(TakeOffQuantity.StoredValue), mUnadjustedBillingRateCosts, mUnadjustedBillingRateCosts.Length);
					else Array.Clear(mUnadjustedBillingRateCosts, 0, mUnadjustedBillingRateCosts.Length);
				}
				else if (CostSource.IsQuote)
				{
					if (this.GetQuotedValues(this.TakeOffQuantity.StoredValue) != null) Array.Copy(this.GetQuotedValues(this.TakeOffQuantity.StoredValue), mUnadjustedBillingRateCosts, mUnadjustedBillingRateCosts.Length);
					else Array.Clear(mUnadjustedBillingRateCosts, 0, mUnadjustedBillingRateCosts.Length);
				}

				// Non-detail items still call each employment, but with a null target, so nothing
				// they produce is added to these costs.
				foreach (Employment emp in this.ImmediateEmployments) emp.GetCostContribution(null, true, true, null);
			}
		}

		/// <summary>
		/// Builds mAdjustedBillingRateCosts and then writes the top-level, total, unit, markup and
		/// adjustment columns. A detail item without immediate costs sums its children's adjusted
		/// arrays. Any other item adds its own adjustment amounts to its unadjusted costs category
		/// by category.
		/// </summary>
		internal void CalculateBillingRateTotalCosts()
		{
			// The unadjusted costs are computed only when missing; values that already exist are
			// used as they stand and are not refreshed here.
			if (mUnadjustedBillingRateCosts == null) CalculateUnadjustedBillingRateCosts();

			if (mAdjustedBillingRateCosts == null) mAdjustedBillingRateCosts = CostCategoryManager.CreateCostsArray();
			else Array.Clear(mAdjustedBillingRateCosts, 0, mAdjustedBillingRateCosts.Length);

			double adjustmentValue = 0;

			// A zero take-off quantity skips both paths, so every adjusted cost and the adjustment
			// value stay at zero.
			if (!this.IsTakeOffQuantityZero)
			{
				if (CostSource.IsDetail && !HasImmediateCosts)
				{
					foreach (CostItem costItem in this.ChildCostItemsToSummarize)
					{
						double[] childCosts = costItem.mAdjustedBillingRateCosts;
						// A child whose array is still null adds nothing, including no adjustment,
						// so the total depends on children being calculated first.
						if (childCosts != null) // The childCosts may not be calculated yet
						{
							for (int i = 0; i < childCosts.Length; i++) mAdjustedBillingRateCosts[i] += childCosts[i];

							// For a summary item the adjustment is the sum of its children's
							// index-0 adjustments.
							adjustmentValue += costItem.BillingRateAdjustment;
						}
					}
				}
				else
				{
					double[] unadjustedCosts = mUnadjustedBillingRateCosts;

					if (HasAdjustments)
					{
						using (new BatchHelper(mJob, mFactory, CostItemAdjustmentFactory.GetFactory()))
						{
							// Parent-category adjustment values are rewritten from the leaf
							// amounts before the amounts are read, so summary categories agree
							// with their leaves.
							SummarizeAdjustmentValuesBilling(unadjustedCosts);
						}
					}

					double[] adjustmentAmounts = GetAdjustmentAmountsBilling(unadjustedCosts);

					for (int i = 0; i < MaxNumberOfCategories; i++)
					{
						mAdjustedBillingRateCosts[i] += unadjustedCosts[i];
						mAdjustedBillingRateCosts[i] += adjustmentAmounts[i];
					}

					// Index 0 is the overall category: it also supplies TotalCostBilling, so
					// BillingRateAdjustment is the total adjustment amount.
					adjustmentValue = adjustmentAmounts[0];
				}
			}

			// TopLevelCategoryIndices and mTopLevelTotalCostBillingNames are parallel by position
			// i, which maps each top-level category onto its own column.
			for (int i = 0; i < CostCategoryManager.TopLevelCategoryIndices.Length; i++)
			{
				int topLevelIndex = CostCategoryManager.TopLevelCategoryIndices[i];
				SetColumnValueDirect(mTopLevelTotalCostBillingNames[i], mAdjustedBillingRateCosts[topLevelIndex]);
			}

			BillingRateAdjustment = adjustmentValue;

			TotalCostBilling = mAdjustedBillingRateCosts[0];

			// A zero take-off quantity uses ZeroUnitQuantityObject instead of dividing.
			UnitCostBilling = this.IsTakeOffQuantityZero ? ZeroUnitQuantityObject : TotalCostBilling / Quantity;

			BillingRateMarkup = TotalCostBilling - TotalCost;
			// For example, TotalCost 200 and TotalCostBilling 250 give a markup of 50 and a
			// percent of 0.25 × ValidateMaxRevenuePercent. A zero TotalCost yields 0 instead of a
			// division by zero.
			BillingRateMarkupPercent = IsZero(TotalCost) ? 0 : (TotalCostBilling - TotalCost) / TotalCost * ValidateMaxRevenuePercent;
		}

		/// <summary>
		/// A percent adjustment is turned into an amount as unadjusted cost × value /
		/// ValidateMaxRevenuePercent, using the stored unadjusted array. A flat adjustment returns
		/// its value unchanged.
		/// </summary>
		public double GetAdjustmentAmountBilling(int index)
		{
			if (!HasAdjustments) return 0;

			CostItemAdjustment adj = Adjustment;
			double val = adj.GetAdjustmentValueBilling(index);
			if (adj.GetAdjustmentIsPercentBilling(index)) return mUnadjustedBillingRateCosts[index] * val / ValidateMaxRevenuePercent;
			else return val;
		}

		public double[] GetAdjustmentAmountsBilling()
		{
			return GetAdjustmentAmountsBilling(mUnadjustedBillingRateCosts);
		}

		/// <summary>
		/// Returns a new array that stays all zeros when the item has no adjustments, so callers
		/// can always add it element by element.
		/// </summary>
		private double[] GetAdjustmentAmountsBilling(double[] unadjustedCosts)
		{
			double[] adjustmentAmounts = CostCategoryManager.CreateCostsArray();
			if (HasAdjustments)
			{
				CostItemAdjustment adj = Adjustment;
				for (int index = 0; index < MaxNumberOfCategories; index++)
				{
					double val = adj.GetAdjustmentValueBilling(index);
					if (adj.GetAdjustmentIsPercentBilling(index))
						adjustmentAmounts[index] = unadjustedCosts[index] * val / ValidateMaxRevenuePercent;
					else
						adjustmentAmounts[index] = val;
				}
			}
			return adjustmentAmounts;
		}

		/// <summary>
		/// A percent category returns its stored rate. A flat amount is turned back into a rate as
		/// ValidateMaxRevenuePercent × amount / unadjusted cost, passed through GetGoodValue.
		/// </summary>
		public double GetAdjustmentRateBilling(int index)
		{
			if (!HasAdjustments) return 0;

			CostItemAdjustment adj = Adjustment;
			if (adj.GetAdjustmentIsPercentBilling(index)) return adj.GetAdjustmentValueBilling(index);
			else return GetGoodValue(ValidateMaxRevenuePercent * GetAdjustmentAmountBilling(index) / mUnadjustedBillingRateCosts[index]);
		}

		public double[] GetAdjustmentRatesBilling()
		{
			return GetAdjustmentRatesBilling(mUnadjustedBillingRateCosts);
		}

		/// <summary>
		/// Works like the single-index version for every category, except that a flat amount
		/// against an unadjusted cost of exactly 0 gives a rate of 0.
		/// </summary>
		private double[] GetAdjustmentRatesBilling(double[] unadjustedCosts)
		{
			double[] adjustmentRates = CostCategoryManager.CreateCostsArray();
			if (HasAdjustments)
			{
				CostItemAdjustment adj = Adjustment;
				double[] adjustmentAmounts = GetAdjustmentAmountsBilling(unadjustedCosts);
				for (int index = 0; index < MaxNumberOfCategories; index++)
				{
					if (adj.GetAdjustmentIsPercentBilling(index))
					{
						adjustmentRates[index] = adj.GetAdjustmentValueBilling(index);
					}
					else
					{
						adjustmentRates[index] = unadjustedCosts[index] == 0 ? 0 : ValidateMaxRevenuePercent * adjustmentAmounts[index] / unadjustedCosts[index];
					}
				}
			}
			return adjustmentRates;
		}

		/// <summary>
		/// Returns false when the item cannot have adjustments or has none, before any adjustment
		/// is touched.
		/// </summary>
		public bool GetAdjustmentIsPercentBilling(int index)
		{
			if (!CanHaveAdjustments || !HasAdjustments) return false;
			return Adjustment.GetAdjustmentIsPercentBilling(index);
		}

		public bool[] GetAdjustmentIsPercentsBilling()
		{
			bool[] adjustmentsAsPercent = new bool[MaxNumberOfCategories];
			if (HasAdjustments)
			{
				CostItemAdjustment adj = Adjustment;
				for (int index = 0; index < adjustmentsAsPercent.Length; index++) adjustmentsAsPercent[index] = adj.GetAdjustmentIsPercentBilling(index);
			}
			return adjustmentsAsPercent;
		}

		/// <summary>
		/// Unadjusted costs are made to exist first because the summarize step multiplies percent
		/// categories by them. A zero value on an item without adjustments returns early, so no
		/// adjustment object is created just to hold zero.
		/// </summary>
		public void SetAdjustmentAmountBilling(int index, double val)
		{
			if (mUnadjustedBillingRateCosts == null) CalculateUnadjustedBillingRateCosts();

			if (!CanHaveAdjustments) return;

			if (!HasAdjustments && val == 0) return;

			// Create the necessary adjustment item if it doesn't already exist and set its values.
			using (new BatchHelper(mJob, mFactory, CostItemAdjustmentFactory.GetFactory()))
			{
				// BeginEdit and EndEdit bracket the adjustment creation, the value change and the
				// re-summarize as one edit on this item.
				this.BeginEdit();

				InitAdjustments();

				CostCategory category = CostCategoryManager.GetCostCategory(index);
				SetAdjustmentAmountBilling(category, val);
				SummarizeAdjustmentValuesBilling(mUnadjustedBillingRateCosts);

				this.EndEdit();
			}
		}

		/// <summary>
		/// Stores a flat amount, clearing the percent flag for that category. A summary category
		/// that has an Other category has its own values cleared and the whole amount placed on
		/// Other, so its children's rates no longer contribute.
		/// </summary>
		private void SetAdjustmentAmountBilling(CostCategory category, double val)
		{
			CostCategory otherCategory = category.Other;
			if (otherCategory != null)
			{
				// Marking a summary category as not a percent is the same as marking the Other category not a percent.
				Adjustment.ClearAdjustmentValuesBilling(category);
				category = otherCategory;
			}

			Adjustment.SetAdjustmentIsPercentBilling(category.Index, false);
			Adjustment.SetAdjustmentValueBilling(category.Index, val);
		}

		/// <summary>
		/// Unlike the amount setter, this does not compute the unadjusted costs first. A zero rate
		/// on an item without adjustments still returns early.
		/// </summary>
		public void SetAdjustmentRateBilling(int index, double val)
		{
			if (!CanHaveAdjustments) return;

			if (!HasAdjustments && val == 0) return;

			// Create the necessary adjustment item if it doesn't already exist and set its values.
			using (new BatchHelper(mJob, mFactory, CostItemAdjustmentFactory.GetFactory()))
			{
				this.BeginEdit();

				InitAdjustments();

				SetAdjustmentRateBilling(CostCategoryManager.GetCostCategory(index), val);
				SummarizeAdjustmentValuesBilling(mUnadjustedBillingRateCosts);

				this.EndEdit();
			}
		}

		/// <summary>
		/// A percent is stamped on every leaf below the category and never on a parent. For
		/// example, 5 on a parent with two leaves marks both leaves as 5 percent, and the parent's
		/// value then comes from summarizing.
		/// </summary>
		private void SetAdjustmentRateBilling(CostCategory category, double val)
		{
			if (category.HasChildren)
			{
				foreach (CostCategory subCat in category.Children) SetAdjustmentRateBilling(subCat, val);
			}
			else
			{
				Adjustment.SetAdjustmentIsPercentBilling(category.Index, true);
				Adjustment.SetAdjustmentValueBilling(category.Index, val);
			}
		}

		/// <summary>
		/// Computes the leaf amounts, lets CostCategoryManager.Summarize fill the parent entries,
		/// and writes back only the parent values that differ from what is stored.
		/// </summary>
		private void SummarizeAdjustmentValuesBilling(double[] unadjustedCosts)
		{
			if (HasAdjustments)
			{
				CostItemAdjustment adj = Adjustment;
				double[] adjustmentAmounts = GetAdjustmentAmountsBilling(unadjustedCosts);
				CostCategoryManager.Summarize(adjustmentAmounts);
				foreach (int index in CostCategoryManager.ParentCategories)
				{
					if (adj.GetAdjustmentValueBilling(index) != adjustmentAmounts[index])
						adj.SetAdjustmentValueBilling(index, adjustmentAmounts[index]);
				}
			}
		}

		/// <summary>
		/// Returns 0 when nothing has been calculated yet, without starting a calculation.
		/// </summary>
		public double GetTotalCostBilling(int index)
		{
			if (mAdjustedBillingRateCosts != null) return mAdjustedBillingRateCosts[index];
			else return 0;
		}

		public double[] GetUnadjustedTotalCostsBilling()
		{
			return (double[])mUnadjustedBillingRateCosts.Clone();
		}

		public double[] GetTotalCostsBilling()
		{
			return GetTotalCostsBilling(true);
		}

		/// <summary>
		/// Calculates on first use, which is allowed only on the business object thread. With clone
		/// false the caller gets the live array, which later calculations overwrite in place.
		/// </summary>
		public virtual double[] GetTotalCostsBilling(bool clone)
		{
			if (mAdjustedBillingRateCosts == null)
			{
				if (!BusinessObjectFactory.IsBusinessObjectThread) throw new ApplicationException("Attempt to initialize billing rate values from a thread other than the business object thread");

				CalculateBillingRateTotalCosts();
			}

			if (!clone) return mAdjustedBillingRateCosts;

			return (double[])mAdjustedBillingRateCosts.Clone();
		}

		[DatabaseColumn("UnitCostBilling", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 40.6f, IsReadOnly = true, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("UnitCostBilling", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
		public UnitQuantity UnitCostBilling
		{
			get { return GetColumnUnitQuantity("UnitCostBilling"); }
			set { SetColumnValueDirect("UnitCostBilling", value); }
		}

		[DatabaseColumn("TotalCostBilling", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 40.61f, IsReadOnly = true, DecimalPrecision = DecimalPrecision.None, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("TotalCostBilling", ViewDependency.Currency)]
		public double TotalCostBilling
		{
			get { return GetColumnDouble("TotalCostBilling"); }
			set { SetColumnValueDirect("TotalCostBilling", value); }
		}

		[DatabaseColumn("BillingRateMarkup", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 40.62f, IsReadOnly = true, DecimalPrecision = DecimalPrecision.None, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("BillingRateMarkup", ViewDependency.Currency)]
		public double BillingRateMarkup
		{
			get { return GetColumnDouble("BillingRateMarkup"); }
			set { SetColumnValueDirect("BillingRateMarkup", value); }
		}

		[DatabaseColumn("BillingRateMarkupPercent", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 40.63f, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Three, FieldFormat = FieldFormat.Percent, IsDisplayedInLookUpEdit = false)]
		public double BillingRateMarkupPercent
		{
			get { return GetColumnDouble("BillingRateMarkupPercent"); }
			set { SetColumnValueDirect("BillingRateMarkupPercent", value); }
		}

		/// <summary>
		/// The per-unit value divides the stored top-level total by TakeOffQuantity through
		/// GetGoodValue.
		/// </summary>
		[DatabaseColumn("_TopLevelCategoryUnitCostBilling@", SqlDbType.Float, 8, IsDatabaseColumn = false, NumberOfIndices = 10, HumanReadableIndex = 40.64f, IsReadOnly = true, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("_TopLevelCategoryUnitCostBilling@", ViewDependency.Currency, NumberOfIndices = 10)]
		public UnitQuantity GetTopLevelCategoryUnitCostBilling(int index)
		{
			return GetGoodValue(GetTopLevelCategoryTotalCostBilling(index) / TakeOffQuantity);
		}

		public void SetTopLevelCategoryUnitCostBilling(int index)
		{
		}

		[DatabaseColumn("_TopLevelCategoryTotalCostBilling@", SqlDbType.Float, 8, IsDatabaseColumn = false, NumberOfIndices = 10, HumanReadableIndex = 40.65f, IsReadOnly = true, DecimalPrecision = DecimalPrecision.None, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("_TopLevelCategoryTotalCostBilling@", ViewDependency.Currency, NumberOfIndices = 10)]
		public double GetTopLevelCategoryTotalCostBilling(int index)
		{
			return GetColumnDouble(mTopLevelTotalCostBillingNames[index]);
		}

		public void SetTopLevelCategoryTotalCostBilling(int index, double value)
		{
		}

		[DatabaseColumn("BillingRateAdjustment", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 40.611f, IsReadOnly = true, DecimalPrecision = DecimalPrecision.None, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("BillingRateAdjustment", ViewDependency.Currency)]
		public double BillingRateAdjustment
		{
			get { return GetColumnDouble("BillingRateAdjustment"); }
			set { SetColumnValueDirect("BillingRateAdjustment", value); }
		}

		/// <summary>
		/// The getter reads the stored column. Setting it applies a flat amount to category 0, the
		/// overall category, and marks the immediate costs dirty.
		/// </summary>
		[DatabaseColumn("TotalAdjustmentAmountBilling", SqlDbType.Float, 8, IsDatabaseColumn = false, EnablingProperty = "CanEditAdjustmentAmounts", HumanReadableIndex = 61.5f, IsVisibleByDefault = false, DecimalPrecision = DecimalPrecision.None, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("TotalAdjustmentAmountBilling", ViewDependency.Currency)]
		public double TotalAdjustmentAmountBilling
		{
			get { return GetColumnDouble("TotalAdjustmentAmountBilling"); }
			set
			{
				SetAdjustmentAmountBilling(0, value);
				SetImmediateCostDirty();
			}
		}

		/// <summary>
		/// Setting applies the rate to category 0, which spreads it as a percent to every leaf
		/// category.
		/// </summary>
		[DatabaseColumn("TotalAdjustmentPercentBilling", SqlDbType.Float, 8, IsDatabaseColumn = false, EnablingProperty = "CanEditAdjustmentRates", HumanReadableIndex = 62.5f, IsVisibleByDefault = false, DecimalPrecision = DecimalPrecision.Three, IsDisplayedInLookUpEdit = false)]
		public double TotalAdjustmentPercentBilling
		{
			get { return GetColumnDouble("TotalAdjustmentPercentBilling"); }
			set
			{
				SetAdjustmentRateBilling(0, value);
				SetImmediateCostDirty();
			}
		}

		[DatabaseColumn("_TopLevelCategoryAdjustmentAmountBilling@", SqlDbType.Float, 8, IsDatabaseColumn = false, NumberOfIndices = 10, EnablingProperty = "CanEditAdjustmentAmounts", HumanReadableIndex = 63.5f, IsVisibleByDefault = false, DecimalPrecision = DecimalPrecision.None, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true, IsDisplayedInLookUpEdit = false)]
		[ViewDependentColumn("_TopLevelCategoryAdjustmentAmountBilling@", ViewDependency.Currency, NumberOfIndices = 10)]
		public double GetTopLevelCategoryAdjustmentAmountBilling(int index)
		{
			return GetColumnDouble(mTopLevelAdjustmentAmountsBillingNames[index]);
		}

		/// <summary>
		/// The column index is mapped through TopLevelCategoryIndices to the real category index
		/// before the amount is set.
		/// </summary>
		public void SetTopLevelCategoryAdjustmentAmountBilling(int index, double value)
		{
			SetAdjustmentAmountBilling(CostCategoryManager.TopLevelCategoryIndices[index], value);
			SetImmediateCostDirty();
		}

		[DatabaseColumn("_TopLevelCategoryAdjustmentPercentBilling@", SqlDbType.Float, 8, IsDatabaseColumn = false, NumberOfIndices = 10, EnablingProperty = "CanEditAdjustmentRates", HumanReadableIndex = 64.5f, IsVisibleByDefault = false, DecimalPrecision = DecimalPrecision.Three, IsDisplayedInLookUpEdit = false)]
		public double GetTopLevelCategoryAdjustmentPercentBilling(int index)
		{
			return GetColumnDouble(mTopLevelAdjustmentRatesBillingNames[index]);
		}

		/// <summary>
		/// The rate goes to every leaf below the chosen top-level category.
		/// </summary>
		public void SetTopLevelCategoryAdjustmentPercentBilling(int index, double value)
		{
			SetAdjustmentRateBilling(CostCategoryManager.TopLevelCategoryIndices[index], value);
			SetImmediateCostDirty();
		}

		#endregion

		#region Productivity Factors

		/// <summary>
		/// The non-delta employments are gathered before the column changes, so which employments
		/// follow the item is decided while the old value is still in place. They then receive the
		/// new value as DaysPerWeek.
		/// </summary>
		[DatabaseColumn("DaysPerPeriod", SqlDbType.Float, 8, HumanReadableIndex = 33, IsDisplayedInLookUpEdit = false)]
		public double DaysPerPeriod
		{
			get
			{
				return GetColumnDouble("DaysPerPeriod");
			}
			set
			{
				IEnumerable<Employment> nonDeltaEmployments = GetNonDeltaEmployments();
				SetColumnValueDirect("DaysPerPeriod", value);
				foreach (Employment emp in nonDeltaEmployments) emp.DaysPerWeek = value;
				UpdateIsDelta();
			}
		}

		/// <summary>
		/// Same order as DaysPerPeriod, plus a production update request before the employments are
		/// changed.
		/// </summary>
		[DatabaseColumn("ShiftsPerDay", SqlDbType.Float, 8, HumanReadableIndex = 32, IsDisplayedInLookUpEdit = false)]
		public double ShiftsPerDay
		{
			get
			{
				return GetColumnDouble("ShiftsPerDay");
			}
			set
			{
				IEnumerable<Employment> nonDeltaEmployments = GetNonDeltaEmployments();
				SetColumnValueDirect("ShiftsPerDay", value);
				RequestUpdateProduction(true);
				foreach (Employment emp in nonDeltaEmployments) emp.ShiftsPerDay = value;
				UpdateIsDelta();
			}
		}

		/// <summary>
		/// Reacts only when SetColumnValueDirect reports a change, and does not push the value to
		/// employments.
		/// </summary>
		[DatabaseColumn("HoursPerShift", SqlDbType.Float, 8, HumanReadableIndex = 31, IsDisplayedInLookUpEdit = false)]
		public double HoursPerShift
		{
			get
			{
				return GetColumnDouble("HoursPerShift");
			}
			set
			{
				if (SetColumnValueDirect("HoursPerShift", value))
				{
					RequestUpdateProduction(true);
					UpdateIsDelta();
				}
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// The setter records the old parent first, because afterwards Parent resolves to the new
		/// one. Attaching to a parent refreshes the flags, assignments, leaf status, dirtiness and
		/// schedule state. The old parent is dirtied even when the new UID is empty.
		/// </summary>
		[DatabaseColumn("ParentUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.CostItemFactory", IsOwner = true)]
		public Guid ParentUID
		{
			get
			{
				return GetColumnGuid("ParentUID");
			}
			set
			{
				CostItem oldParent = (CostItem)Parent;
				// This is true only when the old parent is a detail item whose single indexed
				// child is this item; it is taken before the move changes the count.
				bool wasOnlyDetailChild = oldParent?.CostSource.IsDetail == true && oldParent.IndexedChildCostItems.Count == 1;

				SetColumnValueDirect("ParentUID", ConvertGuid(value));

				if (!value.Equals(Guid.Empty))
				{
					UpdateIsScheduled();
					UpdateIsSuspended();

					// Auto-include is updated only in library jobs, and only for items that are
					// neither predefined nor dependent cost items.
					if (mJob.IsLibraryJob && !IsPredefined && !(this is DependentCostItemBase))
					{
						UpdateIsAutoInclude();
					}

					UpdateDependentAssignments();

					CostItem newParent = (CostItem)Parent;
					// recalculate the parent's leaf status, this is to handle when a cost item gets added to a non detail leaf
					// we need to set this parent to not be a leaf and when a detail cost item gets added to a leaf we need to set this
					// cost item to be a leaf as well.
					if (newParent.IsLeaf)
					{
						newParent.RecurseCalculateIsLeaf();
					}
					else
					{
						if (newParent.IsDependentSubjectItemLeaf)
							newParent.CalculateIsDependentSubjectItemLeaf();

						this.RecurseCalculateIsLeaf();
					}

					newParent.SetCostsDirty();
					newParent.UpdateQuantityFlagWarning();

					if (mJob.IsManualSchedule) newParent.SetManualScheduleDatesDirty(true);

					ResetPlugDaysOnParentIfNeeded();

					CalcIsScheduleWBS();
					ValidateScheduleID();

					SetIsAllocatedDirty();
				}

				// The old parent's IsLeaf is recalculated only when this item was its only detail
				// child and its WbsCode is not "0". Its costs and quantity warning are refreshed
				// either way.
				if (oldParent != null)
				{
					if (wasOnlyDetailChild && oldParent.WbsCode != "0")
					{
						// Recalcualte the parent's IsLeaf value since it doesn't have any more children.
						oldParent.CalculateIsLeaf();
					}

					oldParent.SetCostsDirty();
					oldParent.UpdateQuantityFlagWarning();
				}
			}
		}

		/// <summary>
		/// Runs only when the item sits below level one, meaning the parent is not empty and has a
		/// parent of its own. Each non-filter dependent assigned to the new parent gets an
		/// assignment to this item if missing. This item's assignments to dependents the parent
		/// lacks are deleted. The same steps are then applied to the children.
		/// </summary>
		private void UpdateDependentAssignments()
		{
			Guid oneLevelGuid = Guid.Empty;
			if (!oneLevelGuid.Equals(ParentUID) && Parent.Parent != null) // only look for assignments if the assigned cost item is moving to level > 1
			{
				List<DependentCostItemBase> dependentCostItems = ((CostItemFactory)mFactory).GetDependentCostItems(mJob);
				//remove any dependent CI's which are being updated by a formula.  Dependent CI formula is coded to
				//update all dependent CI's so they should not be added/removed automatically
				for (int idx = 0; idx < dependentCostItems.Count; idx++)
				{
					if (dependentCostItems[idx].UseFilter)
					{
						// Stepping idx back after RemoveAt keeps the loop on the element that
						// moved into the removed slot.
						dependentCostItems.RemoveAt(idx--);
					}
				}
				if (dependentCostItems.Count > 0)
				{
					IEnumerable<DependentAssignment> cisCurrentAssignedDeps =
						DependentAssignmentFactory.GetFactory().GetBusinessObjects(mJob, "SubjectItemUID", ParentUID).OfType<DependentAssignment>()
						.Where(da => da.SubjectTableName == mFactory.TableName);
					IEnumerable<DependentAssignment> ciAssignedDeps =
						DependentAssignmentFactory.GetFactory().GetBusinessObjects(mJob, "SubjectItemUID", UID).OfType<DependentAssignment>()
						.Where(da => da.SubjectTableName == mFactory.TableName);
					// find any already existing assignment within the parent so we know not to regenerate them
					foreach (DependentAssignment da in cisCurrentAssignedDeps)
					{
						DependentCostItemBase dependentCostItem = ((DependentCostItemBase)mFactory.GetBusinessObject(mJob, da.DependentCostItemUID));
						// Removing the parent's dependents leaves in the list only those the
						// parent is not assigned to, which the delete step below uses.
						dependentCostItems.Remove(dependentCostItem);
						// make sure we don't already have an assignment for this dependent that belongs to the cost item being moved
						if (!ciAssignedDeps.Any(assigned => assigned.DependentCostItemUID == dependentCostItem.UID))
						{
							(DependentAssignmentFactory.GetFactory()).CreateDependentAssignment(mJob, dependentCostItem, this, true);

							// The bubble help appears only when this is not an allocation
							// distribution and user interaction is allowed.
							if (!IsAllocationDistribution && UIHelper.IsUserInteractionAllowed) BubbleHelp.Show("CostItemDependentAssignmentCreated", UIContent.CostItemBubbleHelpDependentAssignmentCreated, null);
						}
					}
					// remove any left over dependent cost items that are assigned to the item being moved but need to be deleted.
					if (dependentCostItems.Count > 0 && ciAssignedDeps.Any())
					{
						// ciAssignedDeps is a lazy query, so it is copied to a list before
						// deleting from the source it reads.
						foreach (DependentAssignment da in ciAssignedDeps.ToList())
						{
							if (dependentCostItems.Contains(((DependentCostItemBase)mFactory.GetBusinessObject(mJob, da.DependentCostItemUID))))
							{
								da.Delete();
								if (da.IsDeleted && UIHelper.IsUserInteractionAllowed) BubbleHelp.Show("CostItemDependentAssignmentDeleted", UIContent.CostItemBubbleHelpDependentAssignmentDeleted, null);
							}
						}
					}
				}
				// Recursion gives every descendant the same check. It sits inside the level test,
				// so moving to level one skips the descendants too.
				foreach (CostItem ci in this.ChildCostItems)
				{
					ci.UpdateDependentAssignments();
				}
			}
		}

		[DatabaseColumn("QuantityDriverUID", SqlDbType.UniqueIdentifier, 16, FactoryName="TalvoNix.CostItemServices.QuantityDriverFactory", HumanReadableIndex = 39, IsDisplayedInLookUpEdit = false, EnablingProperty = "CanChangeQuantityDriver")]
		public Guid QuantityDriverUID
		{
			get { return GetColumnGuid("QuantityDriverUID"); }
			set { SetQuantityDriverUID(value, false); }
		}

		/// <summary>
		/// The driver is loaded once into mQuantityDriver. Setting null stores Guid.Empty, and this
		/// setter passes true where QuantityDriverUID passes false.
		/// </summary>
		public QuantityDriver QuantityDriver
		{
			get
			{
				if (mQuantityDriver == null) mQuantityDriver = QuantityDriverFactory.GetFactory().GetQuantityDriver(mJob, this.QuantityDriverUID);
				return mQuantityDriver;
			}
			set
			{
				if (value == null) SetQuantityDriverUID(Guid.Empty, true);
				else SetQuantityDriverUID(value.UID, true);
			}
		}

		/// <summary>
		/// True when the unit is not lump sum and the item is not owned by a pay item, or when the
		/// current driver is not allowed by CanHaveQuantityDriver.
		/// </summary>
		public bool CanChangeQuantityDriver
		{
			get
			{
				return (this.UnitOfMeasure?.IsLumpSum != true && !this.IsOwnedByPayItem) || !CanHaveQuantityDriver(this.QuantityDriver);
			}
		}

		/// <summary>
		/// The first matching branch wins. For example, a pay-item-owned lump-sum item in a locked
		/// job needs a pay-item driver, not a fixed one. A null driver is never allowed.
		/// </summary>
		public bool CanHaveQuantityDriver(QuantityDriver qd)
		{
			if (qd == null) return false;

			if (mJob.PayItemLocked && this.IsOwnedByPayItem)
				// In a job with PayItemsLocked = 1, PayItems can only use PayItem drivers
				return qd.IsPayItem;
			else if (this.UnitOfMeasure?.IsLumpSum == true)
				// Lumpsum UMs require a fixed driver
				return qd.IsFixed;
			else if (mJob.PayItemLocked && !this.IsOwnedByPayItem)
				// In a job with PayItemsLocked = 1, detail items can't use PayItem drivers.
				return !qd.IsPayItem;
			else
				// It's a detail item in a job with PayItemsLocked = 0.  Whatever it has, it can keep.
				return this.PayItem != null || qd.IsPayItem == false;
		}

		public QuantityDriver GetDefaultQuantityDriver()
		{
			return GetDefaultQuantityDriver(mJob.PayItemLocked);
		}

		/// <summary>
		/// A locked job gives pay-item-owned items the pay-item driver. An unlocked job gives it to
		/// level-one items that have a PayItemUID. Lump sum takes the fixed driver. During
		/// reproduction a current non-pay-item driver is kept. Anything else falls back to the
		/// superior cost item driver.
		/// </summary>
		public QuantityDriver GetDefaultQuantityDriver(bool isPayItemLockedJob)
		{
			QuantityDriver defaultQD = null;
			var currentQuantityDriver = QuantityDriver;

			if (isPayItemLockedJob)
			{

				if (IsOwnedByPayItem) defaultQD = QuantityDriverFactory.GetFactory().GetPayItemQuantityDriver(mJob);
				else if (UnitOfMeasure != null && UnitOfMeasure.IsLumpSum) defaultQD = QuantityDriverFactory.GetFactory().GetFixedQuantityDriver(mJob);
				else if (IsReproductionInProgress && currentQuantityDriver != null && !currentQuantityDriver.IsPayItem) defaultQD = currentQuantityDriver;
				else defaultQD = QuantityDriverFactory.GetFactory().GetSuperiorCIQuantityDriver(mJob);
			}
			else
			{
				if (UnitOfMeasure != null && UnitOfMeasure.IsLumpSum) defaultQD = QuantityDriverFactory.GetFactory().GetFixedQuantityDriver(mJob);
				else if (this.PayItemUID != Guid.Empty && this.IsLevelOne) defaultQD = QuantityDriverFactory.GetFactory().GetPayItemQuantityDriver(mJob);
				else if (IsReproductionInProgress && currentQuantityDriver != null && !currentQuantityDriver.IsPayItem) defaultQD = currentQuantityDriver;
				else defaultQD = QuantityDriverFactory.GetFactory().GetSuperiorCIQuantityDriver(mJob);
			}

			return defaultQD;
		}

		public void SetDefaultQuantityDriver()
		{
			SetDefaultQuantityDriver(mJob.PayItemLocked);
		}

		/// <summary>
		/// Goes through the QuantityDriver setter, so the chosen driver's UID is stored and a null
		/// default becomes Guid.Empty.
		/// </summary>
		public void SetDefaultQuantityDriver(bool isPayItemLockedJob)
		{
			this.QuantityDriver = this.GetDefaultQuantityDriver(isPayItemLockedJob);
		}

		#endregion
	}
}
