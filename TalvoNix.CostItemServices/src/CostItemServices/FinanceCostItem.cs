/*
 * Holds one finance expense amount, first read from the ImmediateCost column. That amount is
 * placed into the "Finance Expense" category for both immediate and billing costs, and the pay
 * figures simply return the total figures. When another cost item changes, the amount is
 * recalculated through a cash-flow calculator. If a batch operation is running, the recalculation
 * is deferred by setting mNeedsRecalc instead. ChangeToPlug switches the item to the "Plug" cost
 * source and fixes the current amount as the plugged value.
 */
using System;
using TalvoNix.JobServices;
namespace TalvoNix.CostItemServices
{
	public class FinanceCostItem : CostItem
	{
		#region construction

		private double					mFinanceCost;
		private int						mFinanceCategoryIndex;
		/// <summary>
		/// Set by RequestRecalcCost while a batch is in progress and cleared by RecalcCost.
		/// </summary>
		internal bool					mNeedsRecalc;
		/// <summary>
		/// Created lazily on the first calculation that has a non-zero rate, then reused for this
		/// item.
		/// </summary>
		private ICashFlowCalculator		mCalculator;

		protected internal FinanceCostItem() {}

		protected internal FinanceCostItem(Job job, string wbsCode, CostItemFactory factory) : base(job, wbsCode, factory) {}

		protected internal FinanceCostItem(Job job, object [] columnValues, CostItemFactory factory) : base(job, columnValues, factory) {}

		public override Type GetRecordDialogType()
		{
			return null; //record dlg set on the job statmentrevenue row
		}
		
		public override bool CanBeDisplayedInRecord
		{
			get { return true; }
		}
		#endregion

		#region runtime properties

		public override PredefinedItemIds PredefinedItemId
		{
			get { return PredefinedItemIds.Finance; }
		}

		#endregion

		protected override void Init()
		{
			// The category index is looked up once here and used by every later summarize or plug
			// call.
			mFinanceCategoryIndex = CostCategoryManager.GetCostCategory("Finance Expense").Index;
			mFinanceCost = GetColumnDouble("ImmediateCost");
		}

		// Detail category only.
		public override bool CalculateIsDelta()
		{
			return false;
		}

		protected override void UpdateProduction() {}

		// PAY
		protected internal override void CalculatePayCosts(bool force) {} // n/a

		public override double GetPayCost(int costCategoryIndex)
		{
			return GetTotalCost(costCategoryIndex);
		}

		public override double [] GetPayCosts(bool clone)
		{
			return GetTotalCosts(clone);
		}

		public override double PayCost
		{
			get { return TotalCost; }
		}

		public override double [] GetPayCostsBilling(bool clone)
		{
			return GetTotalCostsBilling(clone);
		}

		// BILLING
		protected override void CalculateUnadjustedBillingRateCosts()
		{
			// Builds the billing costs from the single finance amount in the finance category.
			CostCategoryManager.SummarizeOneValue(mFinanceCategoryIndex, mFinanceCost, ref mUnadjustedBillingRateCosts);
		}

		public override bool IsDependentOn(BusinessObject bo)
		{
			return bo is CostItem;
		}

		/// <summary>
		/// Passing the current value does nothing. For a plug source, the new value is also written
		/// as the plugged value before the costs are marked dirty.
		/// </summary>
		public void SetFinanceCost(double cost)
		{
			if (cost != mFinanceCost)
			{
				mFinanceCost = cost;
				if (CostSource.IsPlug)
					SetPluggedValue(mFinanceCategoryIndex, mFinanceCost);
				SetCostsDirty();
			}
		}

		public void ChangeToPlug()
		{
			// The cost-source switch and the plugged value are set within one batch operation.
			Factory.BeginBatchOperation(mJob);
			CostSourceUID = ((CostSource)CostSourceFactory.GetFactory().GetCostSource(mJob, "Plug")).UID;
			SetPluggedValue(mFinanceCategoryIndex, mFinanceCost);
			Factory.EndBatchOperation(mJob);
		}

		protected internal void HandleCostChanged(CostItem ci)
		{
			// Recalculation is requested only while the job is ready, its labor rates need
			// recalculating, it is upgrading, or jobs are importing. A change to this item itself
			// never requests one.
			if (mJob.IsJobReady || mJob.NeedsLaborRatesRecalculated || BusinessObjectManager.Instance.IsJobUpgrading(mJob.Code) || JobFactory.GetFactory().IsImporting)
			{
				if (ci != this)
					RequestRecalcCost();
			}
		}

		protected internal void RequestRecalcCost()
		{
			if (mFactory.IsBatchOperationInProgress(mJob) || mFactory.IsBatchOperationExInProgress(mJob))
				mNeedsRecalc = true;
			else
				RecalcCost();
		}

		protected internal void RecalcCost()
		{
			mNeedsRecalc = false;
			// Only a detail cost source is recalculated, so plugged amounts stay as entered.
			if (CostSource.IsDetail)
				SetFinanceCost(CalculateFinanceCost(false));
		}

		internal double CalculateFinanceCost(bool converge)
		{
			double immediateCost = 0.0;
			// When both BorrowRate and EarnRate are zero, the result is 0 and no calculator is
			// created. The converge flag selects Converge over Calculate.
			if (mJob.BorrowRate != 0.0 || mJob.EarnRate != 0.0)
			{
				if (mCalculator == null)
					mCalculator = JobFactory.GetFactory().GetCashFlowController().CreateCashFlowCalculator(mJob);
				if (converge)
					immediateCost = mCalculator.Converge();
				else
					immediateCost = mCalculator.Calculate();
			}
			return immediateCost;
		}

		protected override void CalculateImmediateUnadjustedCosts()
		{
			CostCategoryManager.SummarizeOneValue(mFinanceCategoryIndex, mFinanceCost, ref mImmediateUnadjustedCosts);
		}

		protected override bool CanHaveAdjustments
		{
			get { return false; }
		}

		public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
		{
			return IsColumnReadOnlyForPredefined(columnName, inputSource) || base.IsColumnReadOnly(columnName, inputSource);
		}

		public override bool UseSnapshots
		{
			get { return false; }
		}

	}
}
