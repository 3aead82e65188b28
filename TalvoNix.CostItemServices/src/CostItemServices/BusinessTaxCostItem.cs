/*
 * Represents a cost item whose business tax amount, loaded from the total cost column, is charged
 * to the Business Taxes category, with pay and billing costs equal to its total costs. Its rate
 * comes from tax add-on records kept per job and cost item; their rates are summed and validated
 * against a range of 0 to 90. Once the job is ready, creation and deletion of this item's add-ons
 * refresh the job's bond and mark the business tax pricing item dirty. Cloning copies the add-ons
 * along with the item, and deleting removes them first.
 */
using System;
using System.Collections;
using System.Linq;
using TalvoNix.CostItemServices.GUI;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices
{
	public class BusinessTaxCostItem : CostItem
	{
		// Business tax range
		private const double MinTotalTaxRate = 0.0;
		/// <summary>
		/// Inclusive bounds for the summed add-on rates checked in Validate.
		/// </summary>
		private const double MaxTotalTaxRate = 90.0;
		private double mBusinessTaxCost;
		private int mBusinessTaxCategoryIndex;

		/// <summary>
		/// Cached pricing items, fetched lazily and cleared on Dispose.
		/// </summary>
		private PBSItemBond mPBSItemBond;
		private PBSItem mPBSItemBusinessTax;

		#region Constructors

		protected internal BusinessTaxCostItem()
		{
		}

		protected internal BusinessTaxCostItem(Job job, string wbsCode, CostItemFactory factory)
			: base(job, wbsCode, factory)
		{
		}

		protected internal BusinessTaxCostItem(Job job, object[] columnValues, CostItemFactory factory)
			: base(job, columnValues, factory)
		{
			// Seeded from the stored total cost on load; otherwise zero until BusinessTaxCost is
			// set.
			mBusinessTaxCost = (double)columnValues[(int)factory.mColumnValueIndices[COL_TotalCost]];
		}

		#endregion

		#region Initialization

		public override Type GetRecordDialogType()
		{
			return typeof(BusinessTaxDialog);
		}

		#endregion

		#region PredefinedItemId

		public override PredefinedItemIds PredefinedItemId
		{
			get { return PredefinedItemIds.BusinessTax; }
		}

		#endregion

		#region Clone/Move

		public override BusinessObject CloneTo(Job job, bool isMove, out bool cloneDependants, string parentColumnName,
											   BusinessObject newParent)
		{
			var clone = (BusinessTaxCostItem)base.CloneTo(job, isMove, out cloneDependants, parentColumnName, newParent);

			// Add-ons are copied only when the base clone copies dependants. Each one is
			// re-parented to the clone through the cost item UID column, inside one batch on the
			// add-on factory.
			if (cloneDependants)
			{
				((CostItemFactory)mFactory).SetCostItemCloned(clone);

				if (TaxAddOns.Count > 0)
				{
					// The add-on's own clone-dependants flag is discarded.
					bool dummy;
					using (new BatchHelper(job, TaxAddOnFactory.GetFactory()))
					{
						foreach (TaxAddOn taxAddOn in TaxAddOns)
						{
							taxAddOn.CloneTo(job, isMove, out dummy, TaxAddOn.COL_CostItemUID, clone);
						}
					}
				}
			}
			return clone;
		}

		#endregion

		#region Init

		protected override void Init()
		{
			mBusinessTaxCategoryIndex = CostCategoryManager.GetCostCategory("Business Taxes").Index;

			// Subscriptions are per job and are removed in Dispose with the same handlers.
			TaxAddOnFactory.GetFactory().AddBusinessObjectsCreatedEventHandler(mJob, HandleTaxAddOnsCreated);
			TaxAddOnFactory.GetFactory().AddBusinessObjectsDeletedEventHandler(mJob, HandleTaxAddOnsDeleted);
		}

		#endregion

		#region Dispose

		protected override void Dispose()
		{
			mPBSItemBond = null;
			mPBSItemBusinessTax = null;

			TaxAddOnFactory.GetFactory().RemoveBusinessObjectsCreatedEventHandler(mJob, HandleTaxAddOnsCreated);
			TaxAddOnFactory.GetFactory().RemoveBusinessObjectsDeletedEventHandler(mJob, HandleTaxAddOnsDeleted);

			base.Dispose();
		}

		#endregion

		#region CalculateIsDelta

		public override bool CalculateIsDelta()
		{
			return false;
		}

		#endregion

		#region UpdateProduction

		protected override void UpdateProduction()
		{
		}

		#endregion

		#region ReadableName

		public override string ReadableName
		{
			// Both ReadableName and ToString show the description.
			get { return Description; }
		}

		#endregion

		#region GetCurrencyLinkedObjects

		protected override ArrayList GetCurrencyLinkedObjects()
		{
			ArrayList currencyLinkedObjects = base.GetCurrencyLinkedObjects();
			// Copies the base list before adding, so the list returned by the base call is never
			// altered; an empty result comes back as null.
			currencyLinkedObjects = currencyLinkedObjects != null ? new ArrayList(currencyLinkedObjects) : new ArrayList();
			currencyLinkedObjects.AddRange(TaxAddOns);

			return currencyLinkedObjects.Count > 0 ? currencyLinkedObjects : null;
		}

		#endregion

		#region PBSItemBond

		private PBSItemBond PBSItemBond
		{
			get
			{
				if (mPBSItemBond == null)
				{
					mPBSItemBond =
						(PBSItemBond)
						PBSItemFactory.GetFactory().GetPBSItem(mJob, PBSItemFactory.PredefinedID.PrimeBond);
				}
				// A cached item that has since been deleted is dropped and null is returned; the
				// next access fetches it again.
				if (mPBSItemBond != null && mPBSItemBond.IsDeleted)
				{
					mPBSItemBond = null;
				}
				return mPBSItemBond;
			}
		}

		#endregion

		#region PBSItemBusinessTax

		private PBSItem PBSItemBusinessTax
		{
			get
			{
				if (mPBSItemBusinessTax == null)
				{
					mPBSItemBusinessTax =
						(PBSItemBusinessTax)
						PBSItemFactory.GetFactory().GetPBSItem(mJob, PBSItemFactory.PredefinedID.PriceAddOn);
				}
				if (mPBSItemBusinessTax != null && mPBSItemBusinessTax.IsDeleted)
				{
					mPBSItemBusinessTax = null;
				}
				return mPBSItemBusinessTax;
			}
		}

		#endregion

		#region TotalBusinessTaxRate

		public double TotalBusinessTaxRate
		{
			get
			{
				double totalRate = 0.0;

				// Sums every add-on rate; add-ons of 5 and 2.5 give 7.5, and no add-ons give 0.
				foreach (TaxAddOn taxAddOn in TaxAddOns)
				{
					totalRate += taxAddOn.Rate;
				}

				return totalRate;
			}
		}
		#endregion

		#region CalculatePayCost

		protected internal override void CalculatePayCosts(bool force)
		{
		}

		#endregion

		#region GetPayCosts

		public override double GetPayCost(int costCategoryIndex)
		{
			return GetTotalCost(costCategoryIndex);
		}

		public override double[] GetPayCosts(bool clone)
		{
			return GetTotalCosts(clone);
		}

		public override double PayCost
		{
			get { return TotalCost; }
		}

		#endregion

		#region GetPayCostsBilling

		public override double[] GetPayCostsBilling(bool clone)
		{
			return GetTotalCostsBilling(clone);
		}

		#endregion

		#region CalculateUnadjustedBillingRateCosts

		protected override void CalculateUnadjustedBillingRateCosts()
		{
			CostCategoryManager.SummarizeOneValue(mBusinessTaxCategoryIndex, mBusinessTaxCost,
												  ref mUnadjustedBillingRateCosts);
		}

		#endregion

		#region HandleTaxAddOnsCreated
		private void HandleTaxAddOnsCreated(BusinessObjectsCreatedEventArgs listArgs)
		{
			// Reacts only when the job is ready and at least one created add-on belongs to this
			// item, so creations for other cost items do nothing here.
			if (mJob.IsJobReady &&
				listArgs.CreatedArgsList.OfType<BusinessObjectCreatedEventArgs>().Any(args => ((TaxAddOn)args.CreatedObject).CostItem == this))
			{
				HandleTaxAddOnChanged();
			}
		}
		#endregion
		
		#region HandleTaxAddOnsDeleted
		private void HandleTaxAddOnsDeleted(BusinessObjectsDeletedEventArgs listArgs)
		{
			if (mJob.IsJobReady &&
				listArgs.DeletedArgsList.OfType<BusinessObjectDeletedEventArgs>().Any(args => ((TaxAddOn)args.DeletedObject).CostItem == this))
			{
				HandleTaxAddOnChanged();
			}
		}
		#endregion

		#region TaxAddOns

		public ArrayList TaxAddOns
		{
			get { return TaxAddOnFactory.GetFactory().GetTaxAddOns(mJob, this); }
		}

		#endregion

		#region HandleTaxAddOnChanged

		internal protected void HandleTaxAddOnChanged()
		{
			// The bond is updated first and the business tax pricing item's costs are then marked
			// dirty. If that item is missing or deleted, only the bond update runs.
			PBSItemFactory.GetFactory().UpdateBond(mJob);
			if (PBSItemBusinessTax != null)
			{
				PBSItemBusinessTax.SetCostsDirty();
			}
		}

		#endregion

		#region IsDependentOn

		public override bool IsDependentOn(BusinessObject bo)
		{
			return bo is CostItem;
		}

		#endregion
		#region BusinessTaxCategoryIndex

		public int BusinessTaxCategoryIndex
		{
			get { return mBusinessTaxCategoryIndex; }
		}
		#endregion

		#region BusinessTaxCost

		internal double BusinessTaxCost
		{
			get { return mBusinessTaxCost; }
			set
			{
				if (value != mBusinessTaxCost)
				{
					mBusinessTaxCost = value;
					// Only a real change marks costs dirty.
					SetCostsDirty();
				}
			}
		}
		#endregion

		#region IsValidated

		public override bool IsValidated
		{
			get { return mIsValidated; }
		}
		#endregion

		#region Validate

		public override void Validate(ValidationResult result)
		{
			base.Validate(result);

			// A total of exactly 0 or 90 passes; 90.5 or any negative total adds an error on the
			// total rate column.
			if (MaxTotalTaxRate < TotalBusinessTaxRate || TotalBusinessTaxRate < MinTotalTaxRate)
			{
				result.AddError(COL_TotalBusinessTaxRate, UIContent.BusinessTaxCostItemColumnTotalTaxRate,
								string.Format(UIContent.BusinessTaxCostItemValidateTotalTaxRate, MinTotalTaxRate,
											  MaxTotalTaxRate));
			}
		}
		#endregion

		#region CalculateImmediateUnadjustedCosts

		protected override void CalculateImmediateUnadjustedCosts()
		{
			// Immediate and billing cost summaries both post the whole business tax amount to the
			// one category index.
			CostCategoryManager.SummarizeOneValue(mBusinessTaxCategoryIndex, mBusinessTaxCost,
												  ref mImmediateUnadjustedCosts);
		}

		#endregion

		#region DeleteEx

		protected override object[] DeleteEx(object caller)
		{
			// Deletes each add-on from a copy of the list before the item itself is deleted, so
			// the loop does not enumerate a list that the deletions may change.
			foreach (TaxAddOn taxAddOn in (ArrayList)TaxAddOns.Clone())
			{
				taxAddOn.Delete();

			}

			return base.DeleteEx(caller);
		}

		#endregion

		#region CanHaveAdjustments

		protected override bool CanHaveAdjustments
		{
			get { return false; }
		}

		#endregion

		#region IsColumnReadOnly

		public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
		{
			// Unlike the bond item, every predefined restriction applies here with no column
			// exempted.
			return IsColumnReadOnlyForPredefined(columnName, inputSource) || base.IsColumnReadOnly(columnName, inputSource);
		}
		#endregion

		#region ToString

		public override string ToString()
		{
			return ReadableName;
		}

		#endregion

		#region UseSnapshots

		public override bool UseSnapshots
		{
			get { return false; }
		}

		#endregion
	}
}
