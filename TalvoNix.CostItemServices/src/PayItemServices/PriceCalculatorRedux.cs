using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using TalvoNix;
using TalvoNix.CostItemServices;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices;
using System.Data.SqlTypes;
using TalvoNix.UtilityServices.Configuration;


namespace TalvoNix.PayItemServices
{
	public class PriceCalculatorRedux
	{
		/// <summary>
		/// These are the cap on variance-spreading passes, the cap on finance-settling passes, the
		/// finance-cost change that forces another pass, and a further overhead tolerance.
		/// </summary>
		private const int VarianceIterationCountMax = 400;
		private const int FinanceIterationCountMax = 10;
		private const double FinanceCostEpsilon = .001;
		private const double OverheadEpsilon = 0.1D;

		private Job mJob;

		private PayItemFactory mPayItemFactory;
		private CostItemFactory mCostItemFactory;
		private PBSItemFactory mPbsItemFactory;

		#region Member Variables  [add each new member variable to the Context])

		//Used in multi-autopricing
		private bool mCustomProcessing;
		private AutoPriceCustomPreferences mCustomSpreadPreferences;

		//Cost item
		private CostItem mDirectMarkup;
		private CostItem mIndirectMarkup;
		private CostItem mFinanceExpense;
		private DependentCostItemBase[] mDependentsWithUndistributed;

		//Pbs item cost
		private PBSItem mPBSItemDirectCost;
		private PBSItem mPBSItemDirectCostList;
		private PBSItem mPBSItemJobOverhead;
		private PBSItem mPBSItemJobOverheadList;
		private PBSItem mPBSItemBusinessOverhead;
		private PBSItem mPBSItemBusinessOverheadList;
		private PBSItem mPBSItemDirectMarkup;
		private PBSItem mPBSItemIndirectMarkup;

		//PBS used for target price
		private PBSItem mPBSItemTargetPrice;

		private ArrayList mPayItems;

		//summaries of costs
		private double[] mAssignedCostTotals;
		private double[] mUnassignedDirectCostTotals;
		private double[] mUnassignedBusinessOverheadTotals;
		private double[] mUnassignedJobOverheadTotals;
		private double[] mDirectProfitTotals;
		private double[] mIndirectProfitTotals;

		//by pay item
		private Dictionary<PayItem, double[]> mAssignedCostsByPayItem;
		private Dictionary<PayItem, double[]> mAssignedMarkupsByPayItem;

		//result
		private Dictionary<PayItem, double[]> mUnassignedDirectCostsByPayItem;
		private Dictionary<PayItem, double[]> mUnassignedBusinessOverheadsByPayItem;
		private Dictionary<PayItem, double[]> mUnassignedJobOverheadsByPayItem;
		private Dictionary<PayItem, double[]> mDirectProfitsByPayItem;
		private Dictionary<PayItem, double[]> mIndirectProfitsByPayItem;

		//undistributed
		private Dictionary<PayItem, double[]> mUndistributedBusinessOverheadsByPayItem;
		private Dictionary<PayItem, double[]> mUndistributedDirectProfitsByPayItem;
		private Dictionary<PayItem, double[]> mUndistributedIndirectProfitsByPayItem;

		//used in AutoPrice bidqty
		private Dictionary<PayItem, double> mSubcontractCostsByPayItem;

		//saved between iterations if an iteration is needed
		//key is pay item UID, value contains adjusted weight for overhead removal (when pay item costs change, the weight changes too)
		private Dictionary<PayItem, double[]> mOverheadWeightsByPayItem;


		//Set up in ProcessPayItem, reset in CalculateUnitPrices
		private double mBidQtyCalculatedUnitPriceSummation;
		private bool mIgnoreSubcontractExclusion;

		//cached subcategories for a section
		private Dictionary<int, int[]> mSubcategoryMap;
		private List<CostCategory[]> mPriceCategories;

		private int mCategoryIndexSubcontract = -1;

		//result from autopricing process
		private Result mResult;
		//set to true when time to overwrite locked items
		internal bool mOverwriteLockedItems;
		private bool mForceProcessAll;

		private UnassignedFilter mUnassignedFilter = UnassignedFilter.ALL;
		private PayItemFilter mPayItemFilter = PayItemFilter.ALL;

		#endregion  [add to the context !!!]

		public PriceCalculatorRedux(Job job)
		{
			this.mJob = job;

			mPayItemFactory = PayItemFactory.GetFactory();
			mCostItemFactory = CostItemFactory.GetFactory();
			mPbsItemFactory = PBSItemFactory.GetFactory();
			this.mResult = new Result();

			RefreshStoredCostItems();

			this.mCategoryIndexSubcontract = CostCategoryManager.GetCostCategory("Subcontract").Index;

			this.mSubcategoryMap = new Dictionary<int, int[]>();
		}

		/// <summary>
		/// (Re)sets cost items that are committed to a field (mDirectMarkup and mDependentsWithUndistributed).
		/// This method does not refresh cost items that are fetched to calculate (such as mFinanceExpense).
		/// </summary>
		internal void RefreshStoredCostItems()
		{
			//cost items team highlander
			this.mDirectMarkup = this.mCostItemFactory.GetCostItemFromPredefinedId(this.mJob, CostItem.PredefinedItemIds.DirectCostMarkup);
			this.mIndirectMarkup = this.mCostItemFactory.GetCostItemFromPredefinedId(this.mJob, CostItem.PredefinedItemIds.IndirectCostMarkup);
			this.mFinanceExpense = this.mCostItemFactory.GetCostItemFromPredefinedId(this.mJob, CostItem.PredefinedItemIds.Finance);
			// This is null unless dependent markup is kept with its source. It is only read when
			// that flag is set.
			this.mDependentsWithUndistributed = !mJob.IsDependentMarkupKeptWithSource ? null :
				mCostItemFactory.GetDependentCostItems(mJob).Where(ci => ci.IsLeaf && !ci.HasPayItemAssignment && !ci.IsDisconnected && (ci is MarkupCostItem || (mJob.IsBusinessOverheadMarkup && ci.IsBusinessOverhead))).ToArray();

			//pbs items team highlander
			this.mPBSItemJobOverhead = this.mPbsItemFactory.GetPBSItem(this.mJob, PBSItemFactory.PredefinedID.JobOverhead);
			this.mPBSItemJobOverheadList = this.mPbsItemFactory.GetPBSItem(this.mJob, PBSItemFactory.PredefinedID.JobOverheadList);
			this.mPBSItemBusinessOverhead = this.mPbsItemFactory.GetPBSItem(this.mJob, PBSItemFactory.PredefinedID.BusinessOverhead);
			this.mPBSItemBusinessOverheadList = this.mPbsItemFactory.GetPBSItem(this.mJob, PBSItemFactory.PredefinedID.BusinessOverheadList);
			this.mPBSItemDirectCost = this.mPbsItemFactory.GetPBSItem(this.mJob, PBSItemFactory.PredefinedID.DirectCost);
			this.mPBSItemDirectCostList = this.mPbsItemFactory.GetPBSItem(this.mJob, PBSItemFactory.PredefinedID.DirectCostList);
			this.mPBSItemDirectMarkup = this.mPbsItemFactory.GetPBSItem(this.mJob, PBSItemFactory.PredefinedID.DirectCostMarkup);
			this.mPBSItemIndirectMarkup = this.mPbsItemFactory.GetPBSItem(this.mJob, PBSItemFactory.PredefinedID.IndirectCostMarkup);
			this.mPBSItemTargetPrice = this.mPbsItemFactory.GetPBSItem(this.mJob, PBSItemFactory.PredefinedID.TargetPrice);

			//cost categories team highlander
			this.mPriceCategories = new List<CostCategory[]>();
			foreach (PriceCategory c in PriceCategoryFactory.GetFactory().GetPriceCategories(this.mJob))
			{
				this.mPriceCategories.Add(c.GetCostCategories());
			}

			// The list is padded with empty category sets up to FinanceIterationCountMax entries.
			// Each top-level array is sized from this count.
			while (this.mPriceCategories.Count < FinanceIterationCountMax)
			{
				mPriceCategories.Add(new CostCategory[0]);
			}
		}

		private void ResetPayItems(bool resetCurrentPrices)
		{
			this.mPayItems = new ArrayList(this.mPayItemFactory.GetBusinessObjects(this.mJob).OfType<PayItem>().Where(pi => !pi.HasChildren).ToArray());

			//sorting the pay items is required when processing the undistributed costs
			this.mPayItems.Sort(new BusinessObjectFieldComparer(new string[] { "DirectCost" }));

			foreach (PayItem pi in this.mPayItems)
			{
				if (ProcessPayItem(pi))
				{
					pi.BalancedUnitPrice = (UnitQuantity)pi.CreateViewDependentValue("BalancedUnitPrice", 0D, ViewDependentValueType.Stored);
					pi.BalancedDirectProfit = pi.BalancedIndirectProfit = pi.UnassignedBusinessOverhead = pi.UnassignedJobOverhead = pi.AssignedDirectCost = pi.AssignedJobOverhead = pi.AssignedBusinessOverhead = pi.UnassignedDirectCost = 0;
					if (resetCurrentPrices)
					{
						pi.CurrentMarkup = 0;
					}
				}
			}
		}

		private void SummarizeJob()
		{
			// we can get 'Finance' halfway through iteration (for some reason)
			this.RefreshStoredCostItems();

			this.mDirectProfitTotals = CostCategoryManager.CreateCostsArray();
			this.mIndirectProfitTotals = CostCategoryManager.CreateCostsArray();
			this.mUnassignedJobOverheadTotals = CostCategoryManager.CreateCostsArray();
			this.mUnassignedBusinessOverheadTotals = CostCategoryManager.CreateCostsArray();
			this.mUnassignedDirectCostTotals = CostCategoryManager.CreateCostsArray();
			this.mAssignedCostTotals = CostCategoryManager.CreateCostsArray();

			this.mAssignedCostsByPayItem = new Dictionary<PayItem, double[]>();
			this.mAssignedMarkupsByPayItem = new Dictionary<PayItem, double[]>();

			this.mUndistributedDirectProfitsByPayItem = new Dictionary<PayItem, double[]>();
			this.mUndistributedIndirectProfitsByPayItem = new Dictionary<PayItem, double[]>();
			this.mUndistributedBusinessOverheadsByPayItem = new Dictionary<PayItem, double[]>();

			foreach (PayItem pi in this.mPayItems)
			{
				if (ProcessPayItem(pi))
				{
					GatherAssignedDirectCost(pi);
				}
			}

			if (IsUnassignedIncluded(UnassignedFilter.PROFIT))
			{
				if (!this.mCustomProcessing || IsAutoPriceSubcontractOnly || mPBSItemDirectMarkup == null || mPBSItemDirectMarkup.IncludeWhenAutoPricing)
				{
					GatherPayCosts(this.mDirectMarkup, this.mDirectProfitTotals, IsAutoPriceSubcontractOnly);
				}
				if (!this.mCustomProcessing || IsAutoPriceSubcontractOnly || mPBSItemIndirectMarkup == null || mPBSItemIndirectMarkup.IncludeWhenAutoPricing)
				{
					GatherPayCosts(this.mIndirectMarkup, this.mIndirectProfitTotals, IsAutoPriceSubcontractOnly);
				}
			}

			LoadUnassigned(UnassignedFilter.JOB_OVERHEAD, CostSegmentFactory.GetFactory().GetJobOverheadSegment(this.mJob), this.mPBSItemJobOverhead, this.mPBSItemJobOverheadList, this.mUnassignedJobOverheadTotals);
			LoadUnassigned(UnassignedFilter.BUSINESS_OVERHEAD, CostSegmentFactory.GetFactory().GetBusinessOverheadSegment(this.mJob), this.mPBSItemBusinessOverhead, this.mPBSItemBusinessOverheadList, this.mUnassignedBusinessOverheadTotals);
			LoadUnassigned(UnassignedFilter.UNASSIGNED_DIRECT, CostSegmentFactory.GetFactory().GetDirectCostSegment(this.mJob), this.mPBSItemDirectCost, this.mPBSItemDirectCostList, this.mUnassignedDirectCostTotals);

			// Dependent markup or overhead that is kept with its source is moved out of the job
			// totals into per-item undistributed buckets. This keeps it from being spread across
			// all items, and SpreadUnassignedCosts adds it back to the same item afterward.
			if (mJob.IsDependentMarkupKeptWithSource)
			{
				foreach (DependentCostItemBase ci in this.mDependentsWithUndistributed)
				{
					var upCosts = ci.GetCostsForPayItems(this.mJob.IsPriceCalcUsingBillingRates);
					if (upCosts != null)
					{
						foreach (PayItem pi in this.mPayItems)
						{
							double[] ppCosts;
							if (upCosts.TryGetValue(pi.UID, out ppCosts))
							{
								double[] bucket;
								Dictionary<PayItem, double[]> undistributedMap;
								// The direct and indirect markup items go to the profit buckets.
								// Any other dependent item in the list is business overhead.
								if (ci == mDirectMarkup)
								{
									bucket = mDirectProfitTotals;
									undistributedMap = mUndistributedDirectProfitsByPayItem;
								}
								else if (ci == mIndirectMarkup)
								{
									bucket = mIndirectProfitTotals;
									undistributedMap = mUndistributedIndirectProfitsByPayItem;
								}
								else
								{
									bucket = mUnassignedBusinessOverheadTotals;
									undistributedMap = mUndistributedBusinessOverheadsByPayItem;
								}
								double[] undistributed;
								if (!undistributedMap.TryGetValue(pi, out undistributed))
								{
									undistributedMap[pi] = undistributed = CostCategoryManager.CreateCostsArray();
								}
								for (int i = 0; i < ppCosts.Length; ++i)
								{
									undistributed[i] += ppCosts[i];
									bucket[i] -= ppCosts[i];
								}
							}
						}
					}
				}
			}

			//Summarize these individual basic cost types
			double sumDirectProfit = 0;
			double sumIndirectProfit = 0;
			double sumJobOverhead = 0;
			double sumBusinessOverhead = 0;
			double sumDirectCost = 0;

			foreach (int catIndex in CostCategoryManager.ChildCostCategoryIndices)
			{
				sumDirectProfit += this.mDirectProfitTotals[catIndex];
				sumIndirectProfit += this.mIndirectProfitTotals[catIndex];
				sumJobOverhead += this.mUnassignedJobOverheadTotals[catIndex];
				sumBusinessOverhead += this.mUnassignedBusinessOverheadTotals[catIndex];
				sumDirectCost += this.mUnassignedDirectCostTotals[catIndex];
			}

			// In subcontract-only pricing, the profit on the subcontract category that belongs to
			// items which are not wholly subcontracted is taken out. The share is that item's
			// subcontract cost over all subcontract cost. For example, 30 of 120 removes 25% of
			// the saved profit.
			if (IsAutoPriceSubcontractOnly)
			{
				//copy the profit totals
				double[] savedDirectProfitTotals = (double[])this.mDirectProfitTotals.Clone();
				double[] savedIndirectProfitTotals = (double[])this.mIndirectProfitTotals.Clone();

				//sum up and save total subcontract costs for pay item
				double totalSubcontractCost = 0;
				this.mSubcontractCostsByPayItem = new Dictionary<PayItem, double>();

				foreach (PayItem pi in mPayItems)
				{
					totalSubcontractCost += GatherSubcontractCost(pi);
				}

				foreach (PayItem pi in mPayItems)
				{
					if (!IsWhollySubcontractedPayItem(pi))
					{
						double payItemSubcontractCost = this.mSubcontractCostsByPayItem[pi];

						if (payItemSubcontractCost != 0)
						{
							// This gives 0 when there is no subcontract cost anywhere.
							double payItemProportion = PriceCalculatorRedux.CalculateSafeDivision(payItemSubcontractCost, totalSubcontractCost);

							//restore profit (onlly for subcontracts category) and reupdate totals
							foreach (int index in CostCategoryManager.ChildCostCategoryIndices)
							{
								if (IsSubcontractCategory(index))
								{
									double totalProfit = this.mDirectProfitTotals[index];
									totalProfit -= (payItemProportion * savedDirectProfitTotals[index]);
									this.mDirectProfitTotals[index] = totalProfit;

									double totalIndirectProfit = this.mIndirectProfitTotals[index];
									totalIndirectProfit -= (payItemProportion * savedIndirectProfitTotals[index]);
									this.mIndirectProfitTotals[index] = totalIndirectProfit;
								}
							}
						}
					}
				}
			}

			//BillingRedux:Remove business overhead from UnitPrice

			//Loop through pay items - remove the overheads of the pay items that are not going to be processed
			foreach (PayItem pi in this.mPayItems)
			{
				// Outside custom processing the price lock is ignored here, so that locked items
				// reach the removal check below.
				if (ProcessPayItem(pi, !mCustomProcessing))
				{
					// Locked items, and items filtered out when the subcontract exclusion is
					// ignored, keep their price. Their share of profit and overhead is therefore
					// taken out of the totals, so the items being priced do not carry it a second
					// time.
					if ((!mForceProcessAll && pi.PriceLocked) || (mIgnoreSubcontractExclusion && ((!IsIncluded(PayItemFilter.EVEN_RUNS) && pi.IsEvenRun) || (!IsIncluded(PayItemFilter.UNDER_RUNS) && pi.IsUnderRun) || (!IsIncluded(PayItemFilter.OVER_RUNS) && pi.IsOverRun))))
					{
						//Cost distribution - remove overheads and migrate to profit or saved up overheads (accumulated savings)
						//Only move cost categories that closely match source overhead (e.g. JobOverhead in BudgetJobOverhead, etc...)

						//Accumulate unassigned - single summation per pay item so that we don't end up removing totals more than once
						double totalRemovedDirectProfit = 0.0;
						double totalRemovedIndirectProfit = 0.0;
						double totalRemovedJobOverhead = 0.0;
						double totalRemovedBusinessOverhead = 0.0;
						double totalRemovedDirectCost = 0.0;

						double[] payItemOverheadWeights = null;
						// Weights come from the previous SpreadUnassignedCosts(false). If there
						// are none, an all-zero array makes the removal a no-op.
						if (mOverheadWeightsByPayItem == null || !mOverheadWeightsByPayItem.TryGetValue(pi, out payItemOverheadWeights) || payItemOverheadWeights == null)
						{
							payItemOverheadWeights = CostCategoryManager.CreateCostsArray();
						}
						int[] costCategoriesToSpreadUnassigned = GetCostCategoriesToSpreadUnassigned();

						double payItemDirectProfit = pi.BalancedDirectProfit;
						// Indirect profit is whatever the current price holds above cost and
						// direct profit. When business overhead is treated as markup, that
						// overhead is taken out of it as well.
						double payItemIndirectProfit = pi.TotalPrice - (pi.TotalCost + payItemDirectProfit);

						if (mJob.IsBusinessOverheadMarkup)
						{
							payItemIndirectProfit -= pi.UnassignedBusinessOverhead;
						}

						double[] undistributedDirectProfits;
						mUndistributedDirectProfitsByPayItem.TryGetValue(pi, out undistributedDirectProfits);
						double[] undistributedIndirectProfits;
						mUndistributedIndirectProfitsByPayItem.TryGetValue(pi, out undistributedIndirectProfits);
						double[] undistributedBusinessOverheads;
						mUndistributedBusinessOverheadsByPayItem.TryGetValue(pi, out undistributedBusinessOverheads);

						foreach (int child in costCategoriesToSpreadUnassigned)
						{
							//Contribution ratio of direct costs within this TopLevel category
							double weight = payItemOverheadWeights[child];

							totalRemovedDirectProfit += RemoveOverhead(child, this.mDirectProfitTotals, weight, undistributedDirectProfits, payItemDirectProfit);
							totalRemovedIndirectProfit += RemoveOverhead(child, this.mIndirectProfitTotals, weight, undistributedIndirectProfits, payItemIndirectProfit);
							totalRemovedJobOverhead += RemoveOverhead(child, this.mUnassignedJobOverheadTotals, weight, null, pi.UnassignedJobOverhead);
							totalRemovedBusinessOverhead += RemoveOverhead(child, this.mUnassignedBusinessOverheadTotals, weight, undistributedBusinessOverheads, pi.UnassignedBusinessOverhead);
							totalRemovedDirectCost += RemoveOverhead(child, this.mUnassignedDirectCostTotals, weight, null, pi.UnassignedDirectCost);
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds the direct costs in the costItem to the proper "CostCategory" bucket in the summary array "costBuckets"
		/// </summary>
		private void GatherPayCosts(CostItem ci, double[] costBuckets)
		{
			GatherPayCosts(ci, costBuckets, false);
		}

		private void LoadUnassigned(UnassignedFilter unassignedFilter, CostSegment costSegment, PBSItem parentPbsItem, PBSItem regularBucketPbsItem, double[] totals)
		{
			if (IsUnassignedIncluded(unassignedFilter))
			{
				bool isParentIncluded = !this.mCustomProcessing || parentPbsItem.IncludeWhenAutoPricing;
				// A missing regular-bucket PBS item counts as included.
				bool isRegularIncluded = !this.mCustomProcessing || (regularBucketPbsItem?.IncludeWhenAutoPricing ?? true);
				foreach (CostItem ci in mCostItemFactory.GetCostItems(mJob, costSegment))
				{
					if (ci.IsLeaf && !ci.HasPayItemAssignment && !ci.IsDisconnected && !(ci is MarkupCostItem))
					{
						// With the parent PBS item excluded, a cost item is still gathered if it
						// is a regular item (predefined ID 0) while the regular bucket is
						// included, or if some PBS item linked to it is included.
						if (!isParentIncluded
							&& (ci.PredefinedID != 0 || !isRegularIncluded)
							&& !mPbsItemFactory.GetBusinessObjects(mJob, "LinkedCostItemUID", ci.UID).Cast<PBSItem>().Any(p => p.IncludeWhenAutoPricing))
						{
							continue;
						}
						GatherPayCosts(ci, totals);
					}
				}
			}
		}

		private double RemoveOverhead(int categoryIndex, double[] totals, double weight, double[] undistributed, double payItemCurrentOverheadValue)
		{
			double removedOverhead = 0;
			// Removal is skipped when the item has no value or no weight. On the first pass the
			// weights are all zero, so nothing is removed then.
			if (payItemCurrentOverheadValue != 0 && weight != 0)
			{
				// The amount removed is this item's value for the bucket, less the part already
				// held for the item as undistributed, times the item's weight for the category
				// from the previous spread. For example, a weight of 0.25 on a value of 400 with
				// 100 undistributed removes 75.
				removedOverhead = weight * (payItemCurrentOverheadValue - (undistributed == null ? 0 : undistributed[0]));
				totals[categoryIndex] -= removedOverhead;
			}
			return removedOverhead;
		}

		private bool ProcessPayItem(PayItem pi)
		{
			return ProcessPayItem(pi, false);
		}

		private bool ProcessPayItem(PayItem pi, bool ignorePriceLock)
		{
			bool process = true;
			if (!this.mForceProcessAll)
			{
				if (this.IsAutoPriceSubcontractOnly)
				{
					// In subcontract-only pricing, only wholly subcontracted items are processed,
					// whatever their lock.
					process = IsWhollySubcontractedPayItem(pi);
				}
				else
				{
					if (!ignorePriceLock)
					{
						if (this.mCustomProcessing)
						{
							if (!mCustomSpreadPreferences.OverwriteLockedItems && pi.PriceLocked)
							{
								process = false;
							}
						}
						else if (!this.mOverwriteLockedItems)
						{
							process = !pi.PriceLocked;
						}
					}
					if (process && mPayItemFilter != PayItemFilter.ALL)
					{
						if ((!IsIncluded(PayItemFilter.EVEN_RUNS) && pi.IsEvenRun)
							|| (!IsIncluded(PayItemFilter.OVER_RUNS) && pi.IsOverRun)
							|| (!IsIncluded(PayItemFilter.UNDER_RUNS) && pi.IsUnderRun)
							|| (!IsIncluded(PayItemFilter.SUBCONTRACT) && IsWhollySubcontractedPayItem(pi))
							|| (!IsIncluded(PayItemFilter.NONSUBCONTRACT) && !IsWhollySubcontractedPayItem(pi)))
						{
							process = false;
						}
					}
				}
			}
			return process;
		}

		private bool IsWhollySubcontractedPayItem(PayItem pi)
		{
			// An item with no leaf cost items counts as wholly subcontracted.
			foreach (CostItem ci in pi.CostItems)
				if (ci.IsLeaf && !ci.IsWhollySubcontracted)
					return false;

			return true;
		}

		private bool IsSubcontractCategory(int categoryIndex)
		{
			return (categoryIndex == mCategoryIndexSubcontract);
		}

		private bool IsAutoPriceSubcontractOnly
		{
			get
			{
				return (this.mCustomProcessing && this.mCustomSpreadPreferences != null && this.mCustomSpreadPreferences.UseQuotedPrice);
			}
		}

		#region Reporting

		public Dictionary<PayItem, double[]> AssignedCostsByPayItem
		{
			get
			{
				return this.mAssignedCostsByPayItem;
			}
		}

		public Dictionary<PayItem, double[]> UnassignedDirectCostsByPayItem
		{
			get
			{
				return this.mUnassignedDirectCostsByPayItem;
			}
		}

		public Dictionary<PayItem, double[]> UnassignedBusinessOverheadsByPayItem
		{
			get
			{
				return this.mUnassignedBusinessOverheadsByPayItem;
			}
		}

		public Dictionary<PayItem, double[]> UnassignedJobOverheadsByPayItem
		{
			get
			{
				return this.mUnassignedJobOverheadsByPayItem;
			}
		}

		public Dictionary<PayItem, double[]> DirectProfitsByPayItem
		{
			get
			{
				return this.mDirectProfitsByPayItem;
			}
		}

		public Dictionary<PayItem, double[]> IndirectProfitsByPayItem
		{
			get
			{
				return this.mIndirectProfitsByPayItem;
			}
		}

		#endregion Reporting

		/// <summary>
		/// Adds the direct costs in the costItem to the proper "CostCategory" bucket in the summary array "costBuckets"
		/// </summary>
		private void GatherPayCosts(CostItem ci, double[] costBuckets, bool subcontractOnly)
		{
			if (ci != null && !ci.IsDeleted && ci.IsLeaf && !ci.IsDisconnected)
			{
				double[] payCosts = GetPayCosts(ci);
				for (int costCatIndex = 0; costCatIndex < payCosts.Length; costCatIndex++)
				{
					if (!subcontractOnly || this.IsSubcontractCategory(costCatIndex))
						costBuckets[costCatIndex] += payCosts[costCatIndex];
				}
			}
		}

		private void GatherAssignedDirectCost(PayItem payItem)
		{
			double[] totals = CostCategoryManager.CreateCostsArray();
			double[] markups = CostCategoryManager.CreateCostsArray();
			double[] unassigned = CostCategoryManager.CreateCostsArray();
			double totDurationMhrs = 0, totQtyMhrs = 0, totFacteredMhrs = 0, totSummaryMhrs = 0;
			double totDirectCost = 0;
			double totJobOverhead = 0, totBusinessOverhead = 0;
			foreach (CostItem ci in payItem.CostItems)
			{

				if (ci.IsLeaf)
				{
					double[] costs = GetPayCosts(ci);
					if (ci.IsJobOverhead)
					{
						// costs[0] is used as the item's total.
						totJobOverhead += costs[0];
					}
					else if (ci.IsBusinessOverhead)
					{
						totBusinessOverhead += costs[0];
					}
					else
					{
						totDirectCost += costs[0];
					}

					// Assigned business overhead is held as markup when the job treats business
					// overhead as markup. It then stays out of the assigned totals that drive the
					// spread ratios.
					bool asMarkup = (ci.IsBusinessOverhead && mJob.IsBusinessOverheadMarkup);
					for (int costCatIndex = 0; costCatIndex < costs.Length; costCatIndex++)
					{
						if (asMarkup)
						{
							markups[costCatIndex] += costs[costCatIndex];
						}
						else
						{
							totals[costCatIndex] += costs[costCatIndex];
							mAssignedCostTotals[costCatIndex] += costs[costCatIndex];
						}
					}

					if (ci.CostSource.IsDetail)
					{
						totDurationMhrs += ci.ManHours;
						totQtyMhrs += ci.ManHoursQuantity;
						totFacteredMhrs += ci.ManHoursFactored;
						totSummaryMhrs += ci.ManHoursSummary;
					}
				}
			}
			mAssignedCostsByPayItem[payItem] = totals;
			mAssignedMarkupsByPayItem[payItem] = markups;
			payItem.AssignedDirectCost = totDirectCost;
			payItem.AssignedJobOverhead = totJobOverhead;
			payItem.AssignedBusinessOverhead = totBusinessOverhead;
			payItem.AssignedManHoursDuration = totDurationMhrs;
			payItem.AssignedManHoursQuantity = totQtyMhrs;
			payItem.AssignedManHoursFactored = totFacteredMhrs;
			payItem.AssignedManHoursSummary = totSummaryMhrs;
			double[] topLevelAssigned = new double[this.mPriceCategories.Count];
			for (int i = 0; i < topLevelAssigned.Length; ++i)
			{
				foreach (CostCategory c in this.mPriceCategories[i])
				{
					topLevelAssigned[i] += totals[c.Index];
				}
			}
			payItem.TopLevelAssigned = topLevelAssigned;
		}

		/// <summary>
		/// Calculate and save total subcontract cost for pay item
		/// This is required in order to normalize the profit amounts if this is to be a sub-only price
		/// </summary>
		private double GatherSubcontractCost(PayItem pi)
		{
			double totalCost = 0;
			double[] payItemCosts = CostCategoryManager.CreateCostsArray();

			foreach (CostItem ci in pi.CostItems)
			{
				if (ci.IsLeaf)
				{
					double[] costs = GetPayCosts(ci);
					for (int costCatIndex = 0; costCatIndex < costs.Length; costCatIndex++)
					{
						if (this.IsSubcontractCategory(costCatIndex))
							payItemCosts[costCatIndex] += costs[costCatIndex];
					}
				}
			}

			//save only the total subcontract cost for pay item
			totalCost = payItemCosts[mCategoryIndexSubcontract];
			mSubcontractCostsByPayItem[pi] = totalCost;

			return totalCost;
		}

		private void SpreadUnassignedCosts(bool updateCurrentPrices)
		{
			if (mPayItems.Count > 0)
			{
				// The per-item maps are rebuilt only on reporting runs. Runs that update prices
				// leave the previous maps and weights in place.
				if (!updateCurrentPrices)
				{
					//These results are only provided for reporting, the only ones used are Sub vs. Detail
					this.mDirectProfitsByPayItem = new Dictionary<PayItem, double[]>();
					this.mIndirectProfitsByPayItem = new Dictionary<PayItem, double[]>();
					this.mUnassignedJobOverheadsByPayItem = new Dictionary<PayItem, double[]>();
					this.mUnassignedBusinessOverheadsByPayItem = new Dictionary<PayItem, double[]>();
					this.mUnassignedDirectCostsByPayItem = new Dictionary<PayItem, double[]>();
				}

				// To mimic price calc's sum the pay item direct cost by category, multiply it then sum by the categories, we can just use the Summary Category
				// as unassigned, mark-up, and profit are all overwritten and what is left over is just the Summary Category
				int[] categories = GetCostCategoriesToSpreadUnassigned();

				//Perform spreading
				SpreadUnassignedCosts(categories, updateCurrentPrices);

				if (!updateCurrentPrices)
				{
					//Save these off for use in next iteration to remove overheads that may have changed (apply same proportion to new amount as well)
					this.mOverheadWeightsByPayItem = new Dictionary<PayItem, double[]>();
					foreach (PayItem pi in mPayItems)
					{
						if (ProcessPayItem(pi))
						{
							double[] payItemDirectProfits = this.mDirectProfitsByPayItem[pi];
							double[] payItemIndirectProfits = this.mIndirectProfitsByPayItem[pi];
							double[] payItemJobOverhead = this.mUnassignedJobOverheadsByPayItem[pi];
							double[] payItemBusinessOverhead = this.mUnassignedBusinessOverheadsByPayItem[pi];
							double[] payItemDirectCost = this.mUnassignedDirectCostsByPayItem[pi];

							double[] payItemOverheadWeights = CostCategoryManager.CreateCostsArray();
							this.mOverheadWeightsByPayItem[pi] = payItemOverheadWeights;
							// This saves each category's share of everything spread to the item,
							// for use by the removal step in the next SummarizeJob. For example,
							// 50 out of a total of 200 gives a weight of 0.25. An item with
							// nothing spread keeps all-zero weights.
							double payItemTotalIncomeAssigned = pi.BalancedDirectProfit + pi.BalancedIndirectProfit + pi.UnassignedJobOverhead + pi.UnassignedBusinessOverhead + pi.UnassignedDirectCost;

							if (payItemTotalIncomeAssigned != 0)
							{
								foreach (int cIndex in categories)
								{
									payItemOverheadWeights[cIndex] = (payItemDirectProfits[cIndex] + payItemIndirectProfits[cIndex] + payItemJobOverhead[cIndex] + payItemBusinessOverhead[cIndex] + payItemDirectCost[cIndex]) / payItemTotalIncomeAssigned;
								}
							}
						}
					}
				}
			}
		}

		private void SpreadUnassignedCosts(int[] costCategories, bool updateCurrentPrices)
		{
			foreach (PayItem pi in this.mPayItems)
			{
				if (ProcessPayItem(pi))
				{
					double[] spreadDirectProfit = CostCategoryManager.CreateCostsArray();
					double[] spreadIndirectProfit = CostCategoryManager.CreateCostsArray();
					double[] spreadJobOverhead = CostCategoryManager.CreateCostsArray();
					double[] spreadBusinessOverhead = CostCategoryManager.CreateCostsArray();
					double[] spreadDirectCost = CostCategoryManager.CreateCostsArray();

					double[] allPayItemAssigned = this.mAssignedCostsByPayItem[pi];

					double[][] spread = new double[][]
                    {
                        spreadDirectProfit,
                        spreadIndirectProfit,
                        spreadJobOverhead,
                        spreadBusinessOverhead,
                        spreadDirectCost
                    };

					//Spread the Overhead and Profit
					foreach (int child in costCategories)
					{
						double assigned = mAssignedCostTotals[child];

						double ratio = 0;
						// Overhead and profit in a category go to items in proportion to their
						// assigned cost in that category. If nobody has cost there, the share
						// falls back to the item's share of total assigned cost at index 0, but
						// only when all unassigned kinds are included or pricing is
						// subcontract-only. Otherwise that category's amount is not spread.
						if (assigned != 0)
						{
							ratio = CalculateSafeDivision(allPayItemAssigned[child], assigned);
						}
						else if (mUnassignedFilter == UnassignedFilter.ALL || this.IsAutoPriceSubcontractOnly)
						{
							ratio = CalculateSafeDivision(allPayItemAssigned[0], mAssignedCostTotals[0]);
						}

						spreadDirectProfit[child] = ratio * mDirectProfitTotals[child];
						spreadIndirectProfit[child] = ratio * mIndirectProfitTotals[child];
						spreadJobOverhead[child] = ratio * mUnassignedJobOverheadTotals[child];
						spreadBusinessOverhead[child] = ratio * mUnassignedBusinessOverheadTotals[child];
						spreadDirectCost[child] = ratio * mUnassignedDirectCostTotals[child];

						// When not spreading by individual category, a parent category's spread is
						// split over its leaf subcategories in proportion to the item's assigned
						// cost in each. For example, 60 spread against 300 assigned gives 0.2
						// times each leaf's cost.
						if (!mJob.IsSpreadingIndirectCostsByIndividualCostCategory)
						{
							int[] subcategories = GetSubcategories(child);
							if (subcategories.Length > 0)
							{
								foreach (double[] summary in spread)
								{
									if (allPayItemAssigned[child] != 0)
									{
										double indirectSubcategoryRatio = summary[child] / allPayItemAssigned[child];
										foreach (int sub in GetSubcategories(child))
										{
											summary[sub] = indirectSubcategoryRatio * allPayItemAssigned[sub];
										}
									}
									else if (summary[child] != 0)
									{
										// When the item has no assigned cost in the parent, the
										// whole amount goes to the last leaf subcategory, so
										// nothing is lost.
										summary[subcategories[subcategories.Length - 1]] = summary[child];
									}
								}
							}
						}
					}

					//Process dependent markup or dependent overheads from pay item save-up
					if (mJob.IsDependentMarkupKeptWithSource)
					{
						double[] updDirectProfit;
						double[] updIndirectProfit;
						double[] updBusinessOverhead;
						mUndistributedDirectProfitsByPayItem.TryGetValue(pi, out updDirectProfit);
						mUndistributedIndirectProfitsByPayItem.TryGetValue(pi, out updIndirectProfit);
						mUndistributedBusinessOverheadsByPayItem.TryGetValue(pi, out updBusinessOverhead);
						// The undistributed buckets kept with their source are added back here on
						// top of the spread amounts.
						for (int i = 0; i < 103; ++i)
						{
							if (updDirectProfit != null)
							{
								spreadDirectProfit[i] += updDirectProfit[i];
							}
							if (updIndirectProfit != null)
							{
								spreadIndirectProfit[i] += updIndirectProfit[i];
							}
							if (updBusinessOverhead != null)
							{
								spreadBusinessOverhead[i] += updBusinessOverhead[i];
							}
						}
					}

					// Summarize runs after all the writes, so that index 0 and the parent
					// categories reflect the leaf values. The pay item fields below read index 0
					// as the total.
					foreach (double[] summary in spread)
					{
						CostCategoryManager.Summarize(summary);
					}

					if (!updateCurrentPrices)
					{
						this.mDirectProfitsByPayItem[pi] = spreadDirectProfit;
						this.mIndirectProfitsByPayItem[pi] = spreadIndirectProfit;
						this.mUnassignedJobOverheadsByPayItem[pi] = spreadJobOverhead;
						this.mUnassignedBusinessOverheadsByPayItem[pi] = spreadBusinessOverhead;
						this.mUnassignedDirectCostsByPayItem[pi] = spreadDirectCost;
					}

					pi.BalancedDirectProfit = spreadDirectProfit[0];
					pi.BalancedIndirectProfit = spreadIndirectProfit[0];
					pi.UnassignedJobOverhead = spreadJobOverhead[0];
					pi.UnassignedBusinessOverhead = spreadBusinessOverhead[0];
					pi.UnassignedDirectCost = spreadDirectCost[0];
					if (updateCurrentPrices)
					{
						// The current markup is copied only when the current prices are being
						// updated. Otherwise only the balanced values change.
						pi.CurrentMarkup = pi.BalancedMarkup;
					}

					double[] topLevelDist;
					double[] topLevelMrk;
					//This is done after this process to avoid any issues with recursion (both use the same method)
					{
						topLevelDist = new double[this.mPriceCategories.Count];
						topLevelMrk = new double[this.mPriceCategories.Count];
						for (int i = 0; i < this.mPriceCategories.Count; ++i)
						{
							foreach (CostCategory c in this.mPriceCategories[i])
							{
								// Business overhead counts as distributed cost, or as markup when
								// the job treats it as markup. The same split is used in
								// GatherAssignedDirectCost.
								topLevelDist[i] += spreadJobOverhead[c.Index] + spreadDirectCost[c.Index];
								if (!this.mJob.IsBusinessOverheadMarkup)
								{
									topLevelDist[i] += spreadBusinessOverhead[c.Index];
								}
								topLevelMrk[i] += spreadDirectProfit[c.Index] + spreadIndirectProfit[c.Index];
								if (this.mJob.IsBusinessOverheadMarkup)
								{
									topLevelMrk[i] += spreadBusinessOverhead[c.Index];
								}
							}
						}
					}
					double[] assignedMarkups;
					// Assigned business overhead that GatherAssignedDirectCost held as markup is
					// added to the item's top-level markup here.
					if (this.mAssignedMarkupsByPayItem.TryGetValue(pi, out assignedMarkups))
					{
						for (int i = 0; i < this.mPriceCategories.Count; ++i)
						{
							foreach (CostCategory c in this.mPriceCategories[i])
							{
								topLevelMrk[i] += assignedMarkups[c.Index];
							}
						}
					}
					pi.TopLevelDistributed = topLevelDist;
					pi.TopLevelMarkup = topLevelMrk;
					pi.UpdateTopLevelCurrent();
				}
			}
		}

		private int[] GetSubcategories(int index)
		{
			int[] result;
			if (!this.mSubcategoryMap.TryGetValue(index, out result))
			{
				List<int> indexes = new List<int>();

				this.GetSubcategoriesRecursive(CostCategoryManager.GetCostCategory(index), indexes);
				this.mSubcategoryMap[index] = result = indexes.ToArray();
			}
			return result;
		}

		private void GetSubcategoriesRecursive(CostCategory category, List<int> result)
		{
			if (!category.HasChildren)
			{
				result.Add(category.Index);
				return;
			}

			foreach (CostCategory child in category.Children)
			{
				this.GetSubcategoriesRecursive(child, result);
			}
		}

		/// <summary>
		/// Returns the cost categories to use when spreading an unassigned cost.
		/// </summary>
		/// <returns>If mJob.IsSpreadingIndirectCostsByTopLevelCostCategory is true, an array containing every top level
		/// cost category index.</returns>
		private int[] GetCostCategoriesToSpreadUnassigned()
		{
			int[] categories;
			// Spreading by direct-cost contribution uses only index 0, the summary total.
			if (this.mJob.IsSpreadingIndirectCostsByDirectCostContribution)
			{
				categories = new int[1];
			}
			else if (this.mJob.IsSpreadingIndirectCostsByTopLevelCostCategory)
			{
				categories = CostCategoryManager.TopLevelCategoryIndices;
			}
			else
			{
				categories = CostCategoryManager.ChildCostCategoryIndices;
			}
			return categories;
		}

		private void CalculateUnitPrices(bool updateCurrentPrice)
		{
			// Reset Bid qty calculated unit price - to be calc within this iteration
			this.mBidQtyCalculatedUnitPriceSummation = 0;

			foreach (PayItem pi in this.mPayItems)
			{
				if (ProcessPayItem(pi))
				{
					double balancedMarkup = pi.BalancedMarkup;
					double totalCost = pi.TotalCost;
					double priceBalancedTotalPrice = balancedMarkup + totalCost;

					mBidQtyCalculatedUnitPriceSummation += priceBalancedTotalPrice;

					pi.CalculatedBalancedPrice = CalculateSafeDivision(priceBalancedTotalPrice, pi.OriginalPayQuantity);
					pi.BalancedUnitPrice = this.mPayItemFactory.Round(pi.CalculatedBalancedPrice, pi.RoundingPrecision);

					if (updateCurrentPrice)
					{
						double priceTotalPrice = pi.CurrentMarkup + totalCost;
						pi.CalculatedUnitPrice = CalculateSafeDivision(priceTotalPrice, pi.OriginalPayQuantity);
						pi.UnitPrice = this.mPayItemFactory.Round(pi.CalculatedUnitPrice, pi.RoundingPrecision);
					}
				}
			}
		}

		private double SpreadVariance(ArrayList processPayItems, double totalVariance, double jobTargetPrice, double processPayItemsBalancedTotalPrice, Dictionary<PayItem, double> maxUnitPricesByPayItem, Dictionary<PayItem, double> minUnitPricesByPayItem, double minVariance, out int numberOfIterations)
		{
			// Reset Variance value
			double lastTotalVariance = double.MaxValue;

			int variancePayItemIterationIndex = 0;

			// The loop stops at the pass cap, or once the variance is within the tolerance. After
			// the first two passes it also stops as soon as the variance no longer shrinks in
			// absolute value, so a diverging spread cannot run the full 400 passes.
			while (variancePayItemIterationIndex < VarianceIterationCountMax && (Math.Abs(totalVariance) > minVariance) && (variancePayItemIterationIndex <= 1 || Math.Abs(totalVariance) < Math.Abs(lastTotalVariance)))
			{
				// Save the last Total Variance for comparison
				lastTotalVariance = totalVariance;

				// Reset Bid qty calculated unit price - to be calc within this iteration
				this.mBidQtyCalculatedUnitPriceSummation = 0;

				double payItemsBalancedTotalPriceWorkingValue = processPayItemsBalancedTotalPrice;

				// This is new so that we don't effect the incoming array list, just a subset
				ArrayList processPayItemsClone = new ArrayList(processPayItems);

				//refresh the MarginMin and MarginMax for each spread
				bool removed = true;
				while (removed)
				{
					// The scan restarts after every removal because removing an item shrinks the
					// working total, and that raises every other item's share. An item that was
					// stuck before may now move, and one that moved may now be stuck.
					removed = false;
					for (int index = 0; !removed && index < processPayItemsClone.Count; index++)
					{
						PayItem payItem = (PayItem)processPayItemsClone[index];

						// An item takes a share of the variance in proportion to its balanced
						// total price. For example, a balanced price of 200 out of a working total
						// of 1000, with a variance of 50, shifts this item's total by 10.
						double varianceManipulation = CalculateSafeDivision(((double)payItem.BalancedTotalPrice), payItemsBalancedTotalPriceWorkingValue) * totalVariance;
						double variance = payItem.UnitPrice.StoredValue * payItem.OriginalPayQuantity.StoredValue + varianceManipulation;

						double unitPriceMaxValue = maxUnitPricesByPayItem[payItem];
						double unitPriceMinValue = minUnitPricesByPayItem[payItem];

						double newValue = mPayItemFactory.Round(CalculateSafeDivision(variance, payItem.OriginalPayQuantity), payItem.RoundingPrecision).StoredValue;
						//price could have changed slightly during rounding, so double-check to make sure the original order still stands.
						if (newValue > unitPriceMaxValue)
						{
							newValue = unitPriceMaxValue;
						}
						if (newValue < unitPriceMinValue)
						{
							newValue = unitPriceMinValue;
						}

						// An item whose rounded and clamped price would not move drops out of this
						// pass. Its balanced total also leaves the working denominator, so the
						// remaining items absorb the whole variance between them.
						if (BusinessObject.IsZero(newValue - payItem.UnitPrice.StoredValue))
						{
							payItemsBalancedTotalPriceWorkingValue -= payItem.BalancedTotalPrice;
							processPayItemsClone.RemoveAt(index);
							removed = true;
						}
					}
				}


				for (int index = 0; index < processPayItemsClone.Count; index++)
				{
					// Items still in the clone move by their share and are clamped to their margin
					// band.
					PayItem payItem = (PayItem)processPayItemsClone[index];

					// The bid-quantity sum uses the current markup plus cost, before this pass
					// changes the price.
					double priceBalancedTotalPrice = payItem.CurrentMarkup + payItem.TotalCost;
					mBidQtyCalculatedUnitPriceSummation += priceBalancedTotalPrice;
					// Get the variance info for the roundPerc
					double varianceManipulation = CalculateSafeDivision(((double)payItem.BalancedTotalPrice), payItemsBalancedTotalPriceWorkingValue) * totalVariance;

					// Get the Unit Price of the current Pay Item
					double variantUnitPrice = payItem.UnitPrice.StoredValue * payItem.OriginalPayQuantity.StoredValue;

					double variance = variantUnitPrice + varianceManipulation;

					{
						double unitPriceMaxValue = maxUnitPricesByPayItem[payItem];
						double unitPriceMinValue = minUnitPricesByPayItem[payItem];

						payItem.CalculatedUnitPrice = CalculateSafeDivision(variance, payItem.OriginalPayQuantity);
						var unitPrice = mPayItemFactory.Round(payItem.CalculatedUnitPrice, payItem.RoundingPrecision);
						if (unitPrice.StoredValue > unitPriceMaxValue)
						{
							unitPrice = new UnitQuantity(payItem, unitPriceMaxValue, ViewDependentValueType.Stored);
						}
						if (unitPrice.StoredValue < unitPriceMinValue)
						{
							unitPrice = new UnitQuantity(payItem, unitPriceMinValue, ViewDependentValueType.Stored);
						}

						double modifiedVariantUnitPrice = unitPrice.StoredValue * payItem.OriginalPayQuantity.StoredValue;

						payItem.UnitPrice = unitPrice;
					}
				}

				// The variance is measured over all the items passed in, not just the ones still
				// moving, so items that dropped out still count toward the job price.
				totalVariance = jobTargetPrice - GetCurrentPrice(processPayItems);
				variancePayItemIterationIndex++;
			}
			numberOfIterations = variancePayItemIterationIndex;
			return totalVariance;
		}

		private double GetPbsItemCost(PBSItem pbsItem, bool isBilling)
		{
			double result = 0;
			if (pbsItem != null && !pbsItem.IsDeleted)
			{
				// When a PBS item is excluded from custom pricing, the costs of its included
				// descendants are still summed, by walking the whole subtree.
				if (!this.mCustomProcessing || pbsItem.IncludeWhenAutoPricing)
				{
					result = isBilling ? pbsItem.TotalCostBilling : pbsItem.TotalCost;
				}
				else
				{
					//When performing custom pricing, even if the parent is not included, some of the children might be included.
					//As far as the pbs tree summation following AP: Sum is ok, though it doesn't follow the usual "delegate to parent" action of BusinessObject
					foreach (PBSItem child in pbsItem.Children)
					{
						result += this.GetPbsItemCost(child, isBilling);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns the direct costs of the cost item. Direct costs are the sum of every cost
		/// category, except for job and business overhead. For example, job overhead on direct costs is calculated
		/// using the direct cost so the returned array has a 0 on the job and business overhead indexes. This is particularly
		/// useful for cost item's with a Weight assignment type (eg the job overhead surcharge).
		/// </summary>
		private double[] GetPayCosts(CostItem costItem)
		{
			if (!this.mJob.IsPriceCalcUsingBillingRates)
			{
				return costItem.GetPayCosts();
			}
			else
			{
				return costItem.GetPayCostsBilling(true);
			}
		}

		private void CalculateUnitPricesBySpreadingVariance()
		{
			// Calc the Original Target Price Of Job
			double jobTargetPrice;
			{
				//Target the Pbs Item
				jobTargetPrice = this.GetPbsItemCost(this.mPBSItemTargetPrice, this.mJob.IsPriceCalcUsingBillingRates);
			}

			// Rounding Precision
			int minRoundingPrecision = Int32.MinValue;
			int maxRoundingPrecision = Int32.MinValue;

			// Used in later calcs to determine the % to massage
			double processPayItemsBalancedTotalPrice = 0.0;

			// Calculate our Current Price and Balanced Total Price
			double initialVariance = jobTargetPrice;
			ArrayList processPayItems = new ArrayList();

			foreach (PayItem pi in this.mPayItems)
			{
				//Pricing was made that resulted in a cost >= 0.  Carry on as expected
				if (ProcessPayItem(pi) && pi.TotalCost >= 0)
				{
					// Accumulate our Current Price and Balanced Total Price over a processPayItems
					initialVariance -= pi.BalancedTotalPrice;
					processPayItemsBalancedTotalPrice += pi.BalancedTotalPrice;

					// Get the Rounding Precision
					if (minRoundingPrecision == Int32.MinValue)
					{
						minRoundingPrecision = pi.RoundingPrecision;
					}
					else if (pi.RoundingPrecision > minRoundingPrecision)
					{
						minRoundingPrecision = pi.RoundingPrecision;
					}
					if (maxRoundingPrecision == Int32.MinValue)
					{
						maxRoundingPrecision = pi.RoundingPrecision;
					}
					else if (pi.RoundingPrecision < maxRoundingPrecision)
					{
						maxRoundingPrecision = pi.RoundingPrecision;
					}

					// Add the Pay item for a variance spread
					processPayItems.Add(pi);
				}
				else if (!this.mCustomProcessing)
				{
					initialVariance -= pi.UnitPrice.StoredValue * pi.OriginalPayQuantity.StoredValue;
				}
			}

			//Track original total variance
			double totalVariance = initialVariance;
			// Despite its name, minRoundingPrecision holds the largest rounding precision seen, so
			// the tolerance is the finest price step among the items. Precisions of 2 and 3 give
			// 0.001. With no items it falls back to 0.01.
			double varianceMin = (minRoundingPrecision == Int32.MinValue) ? .01 : Math.Pow(10, -minRoundingPrecision);

			this.mResult.OriginalJobPriceVariance = initialVariance;

			var maxUnitPricesByPayItem = new Dictionary<PayItem, double>();
			var minUnitPricesByPayItem = new Dictionary<PayItem, double>();
			var overridenMinMarginBy100 = new Dictionary<PayItem, double>();

			// Only do if variance is nonzero and we have processPayItems
			if (Math.Abs(initialVariance) > 0 && processPayItems.Count > 0)
			{
				// The items are sorted by balanced total price, largest first. Equal prices are
				// ordered by rounding precision, and items with the smaller precision come first.
				processPayItems.Sort(BalancedTotalPriceComparer.Instance);

				double balancedMarginMax = 0;
				foreach (PayItem pi in processPayItems)
				{
					double margin = this.GetBalancedMargin(pi);
					if (margin > balancedMarginMax)
					{
						balancedMarginMax = margin;
					}
					overridenMinMarginBy100[pi] = margin;
				}

				double minStdDev = double.MaxValue;
				double minStdDevVariance = double.MaxValue;
				double maxMargin = 99.9;
				double minStdDevSpread = maxMargin - balancedMarginMax;
				double lastSpread = 0;
				double marginSpread = minStdDevSpread;
				bool stopIterating = true;
				bool lastWasGood = false;
				// This is an outer search over how far margins may spread from each item's
				// balanced margin. It keeps the spread that gives the smallest remaining variance
				// together with the smallest margin standard deviation, and it halves toward the
				// last spread until two tries are within 0.2 of each other.
				for (int i = 0; i < VarianceIterationCountMax && stopIterating && marginSpread >= 0; ++i)
				{
					if (lastWasGood)
					{
						stopIterating = false;
					}
					foreach (PayItem pi in processPayItems)
					{
						double pmin = overridenMinMarginBy100[pi];
						double max;
						double min;
						if (pmin >= maxMargin)
						{
							// Items already at or above the margin ceiling are pinned to their
							// current total price.
							max = min = pi.TotalPrice;
						}
						else
						{
							// A margin m percent on cost c gives the total price c / (1 - m/100).
							// For example, a cost of 80 at a 20% margin gives 100. If the widened
							// margin would pass the 99.9% ceiling, the upper bound stays at the
							// item's own balanced margin.
							max = pmin + marginSpread > maxMargin ?
								PriceCalculatorRedux.CalculateSafeDivision(pi.TotalCost, 1 - pmin / 100D)
								: PriceCalculatorRedux.CalculateSafeDivision(pi.TotalCost, 1 - Math.Min(maxMargin, pmin + marginSpread) / 100D);
							min = PriceCalculatorRedux.CalculateSafeDivision(pi.TotalCost, 1 - (pmin - marginSpread) / 100D);
						}
						// The upper bound is rounded down and the lower bound rounded up, so a
						// rounded unit price stays inside the margin band.
						var maxUp = mPayItemFactory.Round(PriceCalculatorRedux.CalculateSafeDivision(max, pi.OriginalPayQuantity), pi.RoundingPrecision, Rounder.FloorRounder);
						var minUp = mPayItemFactory.Round(PriceCalculatorRedux.CalculateSafeDivision(min, pi.OriginalPayQuantity), pi.RoundingPrecision, Rounder.CeilingRounder);
						maxUnitPricesByPayItem[pi] = maxUp.StoredValue;
						// Rounding can push the lower bound above the upper bound. The lower bound
						// is then capped at the upper bound so the clamps in SpreadVariance never
						// cross.
						minUnitPricesByPayItem[pi] = minUp.StoredValue > maxUp.StoredValue ? maxUp.StoredValue : minUp.StoredValue;
						// From the second pass on, each item's price starts again from its
						// balanced unit price, so every margin band is tried from the same
						// starting point.
						if (i > 0)
						{
							pi.UnitPrice = pi.BalancedUnitPrice;
						}
					}

					int varianceIterations;
					totalVariance = this.SpreadVariance(processPayItems, initialVariance, jobTargetPrice, processPayItemsBalancedTotalPrice, maxUnitPricesByPayItem, minUnitPricesByPayItem, varianceMin, out varianceIterations);

					var stdDev = this.CalculateStandardDeviationMargin(processPayItems);
					LogAutoPrice("*** Iteration: {0} Margin Range: {1} Total Variance (after {2} iterations): {3} Std Deviation: {4}", i, marginSpread, varianceIterations, totalVariance, stdDev);

					// Outside custom processing, when any item rounds to 2 or more decimals, a
					// single pass over the widest spread is used.
					if (!this.mCustomProcessing && maxRoundingPrecision >= 2)
					{
						stopIterating = false;
					}
					else if (Math.Abs(totalVariance) <= Math.Abs(minStdDevVariance) && Math.Abs(stdDev) <= Math.Abs(minStdDev))
					{
						minStdDevVariance = totalVariance;
						minStdDev = stdDev;
						minStdDevSpread = marginSpread;
						if (i > 0)
						{
							//Make sure there's another iteration that tries spreading the margins further
							if (Math.Abs(minStdDevSpread - lastSpread) < .2)
							{
								stopIterating = false;
							}
						}
						// This sets the next spread to the midpoint between the best spread so far
						// and the last spread that did worse.
						marginSpread = (minStdDevSpread + lastSpread) / 2;
					}
					else if (i > 1)
					{
						// After a worse pass, the search returns to the best spread. If that
						// spread is within 0.2 of the one just tried, one more pass runs and then
						// the search stops.
						lastSpread = marginSpread;
						if (Math.Abs(minStdDevSpread - lastSpread) < .2)
						{
							lastWasGood = true;
						}
						marginSpread = minStdDevSpread;
					}
				}
			}

			foreach (object item in this.mPayItems)
			{
				((PayItem)item).UpdatePriceComponents(true);
			}

			// Get the final variance and results
			this.mResult.CurrentJobPriceVariance = totalVariance;
			this.mResult.IsWarningNeeded = !this.mCustomProcessing && Math.Abs(totalVariance) > varianceMin;
			this.mResult.DecimalPrecision = (minRoundingPrecision == Int32.MinValue) ? 2 : minRoundingPrecision;
		}

		/// <summary>
		/// This is a statistical method (sum of the squares of the distance from the mean) to determine
		/// how flat is the distribution of margins across the task orders (or pay items).
		/// A standard deviation of zero means that every task order's final, adjusted margin equals the same value.
		/// The margins are absolute or real, but there are multiple calculations still which can drive it to some unreal number.
		/// </summary>
		/// <param name="processPayItems">This the list of pay items that are in the process of being adjusted by variance.</param>
		/// <returns>
		/// </returns>
		private double CalculateStandardDeviationMargin(ArrayList processPayItems)
		{
			double result = 0.0;
			if (processPayItems != null && processPayItems.Count > 0)
			{
				double mean = 0.0;
				foreach (PayItem pi in processPayItems)
				{
					mean += pi.Margin;
				}
				mean /= processPayItems.Count;

				double sumMean = 0.0;
				foreach (PayItem pi in processPayItems)
				{
					sumMean += Math.Pow(pi.Margin - mean, 2);
				}
				// This is the population standard deviation, which divides by the item count
				// rather than by count minus one.
				result = Math.Sqrt(sumMean / processPayItems.Count);
			}
			return result;
		}

		private double GetBalancedMargin(PayItem pi)
		{
			// The balanced margin is a percentage of the balanced price, rounded to 3 decimals.
			// For example, a price of 100 and a cost of 80 give 20.000. A zero price gives 0.
			return Math.Round((PriceCalculatorRedux.CalculateSafeDivision(pi.BalancedTotalPrice - pi.TotalCost, pi.BalancedTotalPrice)) * 100, 3);
		}

		private double GetCurrentPrice(ArrayList processPayItems)
		{
			double result = 0;
			if (this.mCustomProcessing)
			{
				foreach (PayItem pi in processPayItems)
				{
					result += pi.TotalPrice;
				}
			}
			else
			{
				result = this.mPayItemFactory.GetCurrentPrice(this.mJob, false);
			}
			return result;
		}
		private void CalculateUnitPricesBasedOnUnbalancedMethod()
		{
			double fixedTotalPrices = 0;
			double evenTotalPrices = 0;
			double underrunCalculatedTotalPrices = 0;
			double fixedRunCalculatedPrice = 0;

			foreach (PayItem pi in this.mPayItems)
			{
				if (ProcessPayItem(pi))
				{
					// In the unbalanced method, fixed-final and even-run items keep their
					// calculated price. Under-run items are priced at assigned direct cost only.
					// Over-run items absorb the rest of the bid total in proportion to their
					// calculated totals.
					if (IsFixedFinalPayItem(pi) || pi.IsEvenRun)
					{
						evenTotalPrices += pi.CalculatedUnitPrice * pi.OriginalPayQuantity;
						pi.UnitPrice = this.mPayItemFactory.Round(pi.CalculatedUnitPrice, pi.RoundingPrecision);
					}
					else if (pi.IsUnderRun)
					{
						//direct costs / qty
						pi.UnitPrice = PriceCalculatorRedux.CalculateSafeDivision(pi.AssignedDirectCost, pi.OriginalPayQuantity);

						//sum of all direct costs / qty
						fixedTotalPrices += pi.UnitPrice * pi.OriginalPayQuantity;

						pi.UnitPrice = this.mPayItemFactory.Round(pi.UnitPrice, pi.RoundingPrecision);
					}
					else
					{
						// Despite its name, this sums the calculated totals of the over-run items,
						// which are used as the weights below.
						underrunCalculatedTotalPrices += pi.CalculatedUnitPrice * pi.OriginalPayQuantity;
					}
				}
			}

			// This is what the over-run items must cover. For example, a bid total of 1000 less
			// 300 of under-run cost and 200 of even-run price leaves 500.
			fixedRunCalculatedPrice = mBidQtyCalculatedUnitPriceSummation - fixedTotalPrices - evenTotalPrices;

			foreach (PayItem pi in this.mPayItems)
			{
				if (ProcessPayItem(pi))
				{
					if (!IsFixedFinalPayItem(pi) && pi.IsOverRun)
					{
						// For example, an over-run item calculated at 250 out of 500 over-run
						// total receives half of the remainder.
						double balancedAddendum = PriceCalculatorRedux.CalculateSafeDivision(pi.CalculatedUnitPrice * pi.OriginalPayQuantity, underrunCalculatedTotalPrices) * fixedRunCalculatedPrice;
						pi.UnitPrice = this.mPayItemFactory.Round(PriceCalculatorRedux.CalculateSafeDivision(balancedAddendum, pi.OriginalPayQuantity), pi.RoundingPrecision);
					}
					pi.UpdatePriceComponents(true);
				}
			}
		}

		public void CalculateBalancedUnitPrice()
		{
			this.CalculateBalancedUnitPrice(true);
		}

		private void CalculateBalancedUnitPrice(bool alwaysUpdatePriceComponents)
		{
			// The balanced calculation processes every pay item regardless of lock or filters, so
			// balanced values always cover the whole job.
			this.mForceProcessAll = true;
			this.mUnassignedFilter = UnassignedFilter.ALL;
			this.mPayItemFilter = PayItemFilter.ALL;
			this.mCustomProcessing = false;

			this.mPayItemFactory.BeginBatchOperation(this.mJob, true);

			// Reset and gather assigned direct cost - for allocating out pbs item distributions
			this.mPayItems = new ArrayList(this.mPayItemFactory.GetBusinessObjects(this.mJob).OfType<PayItem>().Where(pi => !pi.HasChildren).ToArray());

			//sorting the pay items is required when processing the undistributed costs
			this.mPayItems.Sort(new BusinessObjectFieldComparer(new string[] { "DirectCost" }));

			this.SummarizeJob();
			this.SpreadUnassignedCosts(false);
			this.CalculateUnitPrices(false);

			foreach (PayItem pi in this.mPayItems)
			{
				if (alwaysUpdatePriceComponents || pi.HasPriceComponentError) pi.UpdatePriceComponents(false);
				pi.UpdateMargin();
			}


			// BID ITEM SUMMARIZATION

			// This is needed to provide accurate summations of pay items from multiple identical final quantity pay items. The unit price
			// *does not add up* to the proper balanced unit price that comes out of the CBS. It is the result of the last spread amongst the pay items so the summations, which add up the unit prices through
			// the roll up, yield an incorrect total unit price and an incorrect balanced unit price . Normally, fixing this would be a simple matter of replacing 
			// these values by multiplying the balanced unit price times the quantity from the summation and then dividing by the summation (normal treatment for weighted average) but this won't work entirely 
			// because of the possibility of rounding.
			// The correct distributions will already exist from the roll up, if you simply sum them and don't attempt to recalculate the balanced unit price. Any division or multiplication 
			// will nullify their proper values. However, there is no place to sometimes show the correct balanced unit price and sometimes show the average balanced unit price
			// without removing one of the distributions and using it as the basis for the other.
			// If the sums were simply replaced by the values given by balanced unit price * qty / qty, the distributions would need to be normalized to the new total. Since they were already assuming
			// the balanced unit price as a unit, this would not cause any other issues. Assuming that this method is generally more correct as it results in a totals match to 
			// the target price, the Balanced Unit Price as averaged unit price is chosen here by simply replacing the roll up sums by the normalized values (OTP * Qty / Qty). 
			// And there may be no benefit to showing the actual sum of the unit prices.

			foreach (PayItem pi in PayItemFactory.GetFactory().GetBusinessObjects(this.mJob).OfType<PayItem>().Where(pi => pi.HasChildren).OrderByDescending(pi => pi.HiddenSort))
			{
				double assignedDirectCost = 0;
				double assignedJobOverhead = 0;
				double assignedBusinessOverhead = 0;

				double manhoursDurationTotal = 0;
				double manhoursQtyTotal = 0;
				double manhoursFactoredTotal = 0;
				double manhoursSummaryTotal = 0;

				double balancedDirectProfit = 0;
				double balancedIndirectProfit = 0;

				double unassignedJobOverhead = 0;
				double unassignedBusinessOverhead = 0;
				double unassignedDirectCost = 0;

				double balancedTotalPrice = 0;

				double[] topLevelAssigned = new double[this.mPriceCategories.Count];
				double[] topLevelDistributed = new double[this.mPriceCategories.Count];
				double[] topLevelMarkup = new double[this.mPriceCategories.Count];

				foreach (PayItem child in pi.Children)
				{
					if (!child.IsSuspended)
					{
						assignedDirectCost += child.AssignedDirectCost;
						assignedJobOverhead += child.AssignedJobOverhead;
						assignedBusinessOverhead += child.AssignedBusinessOverhead;

						manhoursDurationTotal += child.AssignedManHoursDuration;
						manhoursQtyTotal += child.AssignedManHoursQuantity;
						manhoursFactoredTotal += child.AssignedManHoursFactored;
						manhoursSummaryTotal += child.AssignedManHoursSummary;

						balancedDirectProfit += child.BalancedDirectProfit;
						balancedIndirectProfit += child.BalancedIndirectProfit;

						unassignedJobOverhead += child.UnassignedJobOverhead;
						unassignedBusinessOverhead += child.UnassignedBusinessOverhead;
						unassignedDirectCost += child.UnassignedDirectCost;

						balancedTotalPrice += child.BalancedTotalPrice;

						// The children's top-level arrays are read up to the parent's length,
						// which is mPriceCategories.Count.
						for (int i = 0; i < topLevelAssigned.Length; ++i)
						{
							topLevelAssigned[i] += child.TopLevelAssigned[i];
							topLevelDistributed[i] += child.TopLevelDistributed[i];
							topLevelMarkup[i] += child.TopLevelMarkup[i];
						}
					}
				}

				pi.AssignedDirectCost = assignedDirectCost;
				pi.AssignedJobOverhead = assignedJobOverhead;
				pi.AssignedBusinessOverhead = assignedBusinessOverhead;

				pi.AssignedManHoursDuration = manhoursDurationTotal;
				pi.AssignedManHoursQuantity = manhoursQtyTotal;
				pi.AssignedManHoursFactored = manhoursFactoredTotal;
				pi.AssignedManHoursSummary = manhoursSummaryTotal;

				pi.BalancedDirectProfit = balancedDirectProfit;
				pi.BalancedIndirectProfit = balancedIndirectProfit;

				pi.UnassignedJobOverhead = unassignedJobOverhead;
				pi.UnassignedBusinessOverhead = unassignedBusinessOverhead;
				pi.UnassignedDirectCost = unassignedDirectCost;

				// The balanced unit price is set to the summed balanced total over the parent
				// quantity, not the sum of the child unit prices. This keeps totals matching the
				// target.
				pi.BalancedUnitPrice = CalculateSafeDivision(balancedTotalPrice, pi.OriginalPayQuantity);

				pi.TopLevelAssigned = topLevelAssigned;
				pi.TopLevelDistributed = topLevelDistributed;
				pi.TopLevelMarkup = topLevelMarkup;
			}

			this.mPayItemFactory.RequestOnTotalPriceUpdated(this.mJob);
			this.mPayItemFactory.EndBatchOperation(this.mJob);
			this.mForceProcessAll = false;
		}

		public Result AutoPriceUnitPricesBasedOnDirectCosts(bool overwriteLockedItems)
		{
			this.mResult.Reset();
			this.mOverwriteLockedItems = overwriteLockedItems;

			this.mUnassignedFilter = UnassignedFilter.ALL;
			this.mPayItemFilter = PayItemFilter.ALL;
			this.mCustomProcessing = false;

			bool again = true;
			for (int count = 0; again && count < FinanceIterationCountMax; ++count)
			{
				PayItem.SuppressPriceComponentRecalc = true;
				this.RecalculateCBS();
				this.mPayItemFactory.BeginBatchOperation(this.mJob, true);

				// Only assigned costs are gathered here, with no spread, so the unit price is
				// built from direct costs plus the current markup.
				this.ResetPayItems(true);

				this.SummarizeJob();
				this.CalculateUnitPrices(true);

				//try another iteration
				again = EndBatchOperation(count);

				PayItem.SuppressPriceComponentRecalc = false;
				// A full balanced pass runs after every iteration, and it always ends with
				// mForceProcessAll false.
				this.CalculateBalancedUnitPrice(false);
			}

			return this.mResult;
		}

		public Result AutoPriceUnitPricesBasedOnAllCosts(bool overwriteLockedItems)
		{

			this.mResult.Reset();
			this.mOverwriteLockedItems = overwriteLockedItems;

			this.mUnassignedFilter = UnassignedFilter.ALL;
			this.mPayItemFilter = PayItemFilter.ALL;
			this.mCustomProcessing = false;

			bool again = true;
			for (int count = 0; again && count < FinanceIterationCountMax; ++count)
			{
				PayItem.SuppressPriceComponentRecalc = true;
				this.RecalculateCBS();

				this.mPayItemFactory.BeginBatchOperation(this.mJob, true);

				//BR - Accomodating for Remove Business overhead from unit price
				using (new Context(this))
				{
					this.ResetPayItems(false);
					if (this.AnyOverheadToRemove())
					{
						//overrun/evens/underruns need unit prices to estimate additional costs
						this.CalculateBalancedUnitPrice(false);
					}
				}

				// The items are reset a second time so that the pricing run starts from cleared
				// values, now with the current markups cleared too.
				this.ResetPayItems(true);

				this.SummarizeJob();
				this.SpreadUnassignedCosts(true);
				this.CalculateUnitPrices(true);

				again = EndBatchOperation(count);

				PayItem.SuppressPriceComponentRecalc = false;
				//Needed always so that GUI updates:
				this.CalculateBalancedUnitPrice(false);
			}

			return this.mResult;
		}

		public Result AutoPriceUnitPricesBasedOnHighQuantity(bool overwriteLockedItems)
		{
			this.mResult.Reset();
			this.mOverwriteLockedItems = overwriteLockedItems;

			this.mUnassignedFilter = UnassignedFilter.ALL;
			this.mPayItemFilter = PayItemFilter.ALL;
			this.mCustomProcessing = false;

			bool again = true;
			for (int count = 0; again && count < FinanceIterationCountMax; ++count)
			{
				PayItem.SuppressPriceComponentRecalc = true;
				this.RecalculateCBS();

				this.mPayItemFactory.BeginBatchOperation(this.mJob, true);

				//BR - Accomodating for Remove Business overhead from unit price
				using (new Context(this))
				{
					this.ResetPayItems(false);
					if (this.AnyOverheadToRemove())
					{
						//overrun/evens/underruns need unit prices to estimate additional costs
						this.CalculateBalancedUnitPrice(false);
					}
				}

				this.ResetPayItems(true);
				this.SummarizeJob();
				this.SpreadUnassignedCosts(true);
				this.CalculateUnitPrices(true);
				this.CalculateUnitPricesBySpreadingVariance();

				again = EndBatchOperation(count);
				PayItem.SuppressPriceComponentRecalc = false;
				//Needed always so that GUI updates:
				this.CalculateBalancedUnitPrice(false);
			}

			return this.mResult;
		}

		public Result AutoPriceUnitPricesBasedOnUnbalancedMethod(bool overwriteLockedItems)
		{
			this.mResult.Reset();
			this.mOverwriteLockedItems = overwriteLockedItems;
			this.mUnassignedFilter = UnassignedFilter.ALL;
			this.mPayItemFilter = PayItemFilter.ALL;
			this.mCustomProcessing = false;

			bool again = true;
			for (int count = 0; again && count < FinanceIterationCountMax; ++count)
			{
				PayItem.SuppressPriceComponentRecalc = true;

				this.RecalculateCBS();

				this.mPayItemFactory.BeginBatchOperation(this.mJob, true);

				//BR Accomodating for Remove Business overhead from unit price
				using (new Context(this))
				{
					this.ResetPayItems(false);
					if (this.AnyOverheadToRemove())
					{
						//overrun/evens/underruns need unit prices to estimate additional costs
						this.CalculateBalancedUnitPrice(false);
					}
				}

				this.ResetPayItems(true);

				this.SummarizeJob();
				this.SpreadUnassignedCosts(true);
				this.CalculateUnitPrices(true);

				this.CalculateUnitPricesBasedOnUnbalancedMethod();

				again = EndBatchOperation(count);

				PayItem.SuppressPriceComponentRecalc = false;
				//Needed always so that GUI updates:
				this.CalculateBalancedUnitPrice(false);
			}

			return this.mResult;
		}

		public Result AutoPriceUnitPricesCustom(bool overwriteLockedItems)
		{
			this.mResult.Reset();
			this.mCustomSpreadPreferences = AutoPriceCustomPreferencesFactory.GetFactory().GetAutoPriceCustomPreferences(this.mJob);

			bool again = true;
			for (int count = 0; again && count < FinanceIterationCountMax; ++count)
			{
				this.mCustomProcessing = true;
				PayItem.SuppressPriceComponentRecalc = true;
				this.RecalculateCBS();

				this.mPayItemFactory.BeginBatchOperation(this.mJob, true);

				// Quoted-price mode only spreads profit, and only onto subcontract items. It
				// overwrites locks for the items it processes.
				if (this.mCustomSpreadPreferences.UseQuotedPrice)
				{
					this.mUnassignedFilter = UnassignedFilter.PROFIT;
					this.mPayItemFilter = PayItemFilter.SUBCONTRACT | PayItemFilter.EVEN_RUNS | PayItemFilter.UNDER_RUNS | PayItemFilter.OVER_RUNS;
					this.mIgnoreSubcontractExclusion = true;
					this.mOverwriteLockedItems = true;

					//BR Accomodating for Remove Business overhead from unit price
					using (new Context(this))
					{
						this.ResetPayItems(false);
						if (this.AnyOverheadToRemove())
						{
							//overrun/evens/underruns need unit prices to estimate additional costs
							this.CalculateBalancedUnitPrice(false);
						}
					}

					this.ResetPayItems(true);
					this.SummarizeJob();
					this.SpreadUnassignedCosts(true);
					this.CalculateUnitPrices(true);

					// The subcontract-exclusion flag is not restored by Context, so it is cleared
					// by hand.
					this.mIgnoreSubcontractExclusion = false;
				}
				else
				{
					this.mUnassignedFilter = UnassignedFilter.ALL;
					this.mPayItemFilter = PayItemFilter.ALL;
					if (!this.mCustomSpreadPreferences.IncludeEvenRuns)
						this.mPayItemFilter &= ~PayItemFilter.EVEN_RUNS;
					if (!this.mCustomSpreadPreferences.IncludeUnderRuns)
						this.mPayItemFilter &= ~PayItemFilter.UNDER_RUNS;
					if (!this.mCustomSpreadPreferences.IncludeOverRuns)
						this.mPayItemFilter &= ~PayItemFilter.OVER_RUNS;
					this.mOverwriteLockedItems = mCustomSpreadPreferences.OverwriteLockedItems;

					//BR Accomodating for Remove Business overhead from unit price
					//Don't process overheadless UPs as they only distort results
					//Sometime uneven results with these were acceptable, but mislabeling items as 'Skip/Price Locked' should frown that behavior
					//At that point a user will opt to cost out and fix the UP manually when they have interest
					using (new Context(this))
					{
						this.ResetPayItems(false);
						if (this.AnyOverheadToRemove())
						{
							//overrun/evens/underruns need unit prices to estimate additional costs
							this.CalculateBalancedUnitPrice(false);
						}
					}

					this.ResetPayItems(true);
					this.SummarizeJob();
					this.SpreadUnassignedCosts(true);
					this.CalculateUnitPrices(true);

					if (this.mCustomSpreadPreferences.UseCostsAsWeight)
					{
						this.CalculateUnitPricesBySpreadingVariance();
					}

					//Re-summarize, with adjusted unit prices
					this.ResetPayItems(false);
					this.mCustomProcessing = false;
					this.SummarizeJob();
					this.SpreadUnassignedCosts(false);
					this.CalculateUnitPrices(false);
				}

				again = EndBatchOperation(count);
				PayItem.SuppressPriceComponentRecalc = false;
				//Needed always so that GUI updates:
				this.CalculateBalancedUnitPrice(false);
			}
			return this.mResult;
		}

		private bool EndBatchOperation(int iteration)
		{
			// The finance cost is read before and after the batch ends. The auto-price loops
			// repeat while it moves by more than 0.001, up to FinanceIterationCountMax passes.
			var oldFinCost = this.mFinanceExpense != null ? this.mFinanceExpense.TotalCost : 0;
			this.mPayItemFactory.EndBatchOperation(this.mJob);
			var newFinCost = this.mFinanceExpense != null ? this.mFinanceExpense.TotalCost : 0;
			var moreGood = Math.Abs(newFinCost - oldFinCost) > FinanceCostEpsilon;
			LogAutoPrice("*** Iteration: {0} Old Finance Cost: {1} New Finance Cost: {2} Variance: {3} Will repeat: {4}", iteration, oldFinCost, newFinCost, newFinCost - oldFinCost, moreGood);
			return moreGood;
		}

		private void RecalculateCBS()
		{
		}

		#region Support Methods

		/// <summary>
		/// A zero denominator gives 0 instead of infinity or NaN.
		/// </summary>
		public static double CalculateSafeDivision(double numerator, double denominator)
		{
			double result = 0;
			if (denominator != 0)
			{
				result = numerator / denominator;
			}
			return result;
		}

		public static UnitQuantity CalculateSafeDivision(double numerator, Quantity denominator)
		{
			UnitQuantity result;
			if (denominator.StoredValue == 0)
			{
				// With a zero quantity, the result is the quantity's default unit value.
				result = denominator.CreateDefaultUnitQuantity();
			}
			else
			{
				result = numerator / denominator;
			}
			return result;
		}

		private bool IsUnassignedIncluded(UnassignedFilter option)
		{
			// Both filters are bit flags, so any overlapping bit counts as included. ALL sets
			// every bit.
			return (this.mUnassignedFilter & option) > 0;
		}

		private bool IsIncluded(PayItemFilter option)
		{
			return (this.mPayItemFilter & option) > 0;
		}

		private bool IsFixedFinalPayItem(PayItem payItem)
		{
			return payItem.PaymentMethod.IsFixedFinalPay;
		}

		private bool AnyOverheadToRemove()
		{
			foreach (PayItem pi in this.mPayItems)
			{
				if (ProcessPayItem(pi, !this.mCustomProcessing))
				{
					// This is the same test SummarizeJob uses for items whose overhead is removed.
					// A balanced pre-pass is needed only if at least one such item exists.
					if ((!this.mForceProcessAll && pi.PriceLocked) || this.mIgnoreSubcontractExclusion && ((!IsIncluded(PayItemFilter.EVEN_RUNS) && pi.IsEvenRun) || (!IsIncluded(PayItemFilter.UNDER_RUNS) && pi.IsUnderRun) || (!IsIncluded(PayItemFilter.OVER_RUNS) && pi.IsOverRun)))
					{
						return true; // found at least one pay item which needs recalculation because we are not including it.
					}
				}
			}
			return false;
		}
		#endregion  // Support Methods

		private void LogAutoPrice(string text, params object[] args)
		{
			if (BusinessObjectFactory.IsLoggingEnabled("LogAutoPrice"))
			{
				LogManager.Log(LogManager.Group.ApplicationCore, text, args);
			}
		}

		private class BalancedTotalPriceComparer : IComparer
		{
			public static BalancedTotalPriceComparer Instance = new BalancedTotalPriceComparer();

			public int Compare(object x, object y)
			{
				// Comparing a non-PayItem gives -1.
				int result = -1;
				if (x == y)
				{
					result = 0;
				}
				else
				{
					PayItem px = x as PayItem;
					PayItem py = y as PayItem;
					if (px != null && py != null)
					{
						result = py.BalancedTotalPrice.CompareTo(px.BalancedTotalPrice);
						if (result == 0)
						{
							//Pay items with smaller precision should have price changes made first
							result = py.RoundingPrecision.CompareTo(px.RoundingPrecision);
						}
					}
				}
				return result;
			}
		}

		[Flags]
		private enum UnassignedFilter
		{
			PROFIT = 1,
			JOB_OVERHEAD = 2,
			BUSINESS_OVERHEAD = 4,
			UNASSIGNED_DIRECT = 8,
			ALL = 15,
		};
		[Flags]
		private enum PayItemFilter
		{
			SUBCONTRACT = 1,
			NONSUBCONTRACT = 2,
			EVEN_RUNS = 4,
			UNDER_RUNS = 8,
			OVER_RUNS = 16,
			ALL = 31,
		}

		#region Balancing
		[Serializable]
		public class Result
		{
			private double mOriginalJobPriceVariance;
			private double mCurrentJobPriceVariance;
			private bool mIsWarningNeeded;
			private int mDecimalPrecision;

			public Result()
			{
				this.Reset();
			}

			#region Properties
			public double OriginalJobPriceVariance
			{
				set
				{
					this.mOriginalJobPriceVariance = value;
				}
				get
				{
					return this.mOriginalJobPriceVariance;
				}
			}

			public double CurrentJobPriceVariance
			{
				set
				{
					this.mCurrentJobPriceVariance = value;
				}
				get
				{
					return this.mCurrentJobPriceVariance;
				}
			}

			public bool IsWarningNeeded
			{
				set
				{
					this.mIsWarningNeeded = value;
				}
				get
				{
					return this.mIsWarningNeeded;
				}
			}

			public int DecimalPrecision
			{
				get
				{
					return this.mDecimalPrecision;
				}
				set
				{
					this.mDecimalPrecision = value;
				}
			}

			#endregion  // Properties

			#region Methods

			public void Reset()
			{
				this.mOriginalJobPriceVariance = 0;
				this.mCurrentJobPriceVariance = 0;
				this.mIsWarningNeeded = false;
				this.mDecimalPrecision = 2;
			}

			#endregion  // Methods
		}
		/// <summary>
		/// Needed for JobService classes because of recursive GetBusinessObjects locking.
		/// </summary>
		private class Context : IDisposable
		{
			private PriceCalculatorRedux mCalculator;

			//Add each new member variable here.
			private bool mOverwriteLockedItems;
			private bool mSuppressPriceComponentRecalc;
			private UnassignedFilter mOverheadFilter;
			private PayItemFilter mPayItemFilter;
			private bool mCustomProcessing;

			public Context(PriceCalculatorRedux calculator)
			{
				this.mCalculator = calculator;

				//Save each member variable and assign private variables here.
				this.mOverwriteLockedItems = this.mCalculator.mOverwriteLockedItems;
				this.mSuppressPriceComponentRecalc = PayItem.SuppressPriceComponentRecalc;
				this.mOverheadFilter = this.mCalculator.mUnassignedFilter;
				this.mPayItemFilter = this.mCalculator.mPayItemFilter;
				this.mCustomProcessing = this.mCalculator.mCustomProcessing;
			}

			public void Dispose()
			{
				//Restore each member variable here.
				this.mCalculator.mOverwriteLockedItems = this.mOverwriteLockedItems;
				PayItem.SuppressPriceComponentRecalc = this.mSuppressPriceComponentRecalc;
				this.mCalculator.mUnassignedFilter = this.mOverheadFilter;
				this.mCalculator.mPayItemFilter = this.mPayItemFilter;
				this.mCalculator.mCustomProcessing = this.mCustomProcessing;
			}
		}
		#endregion balancing

	}
}
