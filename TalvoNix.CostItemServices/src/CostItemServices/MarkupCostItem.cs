/*
 * Defines markup cost items, which can form a tree whose children are MarkupCostItems. Leaves
 * report the subject totals held in the internal fields, parents sum their children, and rates and
 * surface costs are pushed down to the leaves. The item also keeps its parent cost item's currency
 * in step with the direct and indirect cost markups. If those markups differ, the job's default
 * currency is used.
 */
using System;

using TalvoNix.JobServices;

using TalvoNix.PayItemServices;
using TalvoNix.UnitConversionServices;

namespace TalvoNix.CostItemServices
{
	#region class MarkupCostItem

	public class MarkupCostItem : DependentCostItem
	{
		#region Constructors
		protected internal MarkupCostItem() : base() {}
		protected internal MarkupCostItem(Job job, object[] columnValues, CostItemFactory factory)
				:base(job, columnValues, factory) {  }

		#endregion

		#region Properties
		#region protected DependentCostItemType
		protected override CostItemTypes DependentCostItemType
		{
			get
			{
				return CostItemTypes.Markup;
			}
		}
		#endregion protected DependentCostItemType
		#endregion Properties

		#region public IsColumnReadOnly
		/// <summary>
		/// The plug day columns are always read-only on a markup, and other columns follow the base
		/// rules.
		/// </summary>
		public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
		{
			bool readOnly = false;

			if (columnName == "SchedulePlugDays" || columnName=="PlugDays")
				readOnly = true;
			else
				readOnly = base.IsColumnReadOnly(columnName, inputSource);

			return readOnly;
		}
		#endregion public IsColumnReadOnly

		#region protected GetDisplayColumnValueEx
		/// <summary>
		/// The cost segment is never shown for a markup.
		/// </summary>
		protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
		{
			if (columnName == "CostSegmentUID")
				return null;

			return base.GetDisplayColumnValueEx(info, columnName);
		}
		#endregion protected GetDisplayColumnValueEx

		#region public GetTotalSubjectCost(bool isBilling) 
		/// <summary>
		/// Recurses down to the leaves, and each child must be a MarkupCostItem or the cast in the
		/// loop throws.
		/// </summary>
		public double GetTotalSubjectCost(bool isBilling)
		{
			double totalCost = 0;

			if (ChildCostItems.Length == 0)
				totalCost = isBilling ? mSubjectTotalCostBilling : mSubjectTotalCost;
			else
			{
				foreach (MarkupCostItem child in ChildCostItems)
					totalCost += child.GetTotalSubjectCost(isBilling);
			}
			return totalCost;
		}
		#endregion public GetTotalSubjectCost(bool isBilling) 

		#region internal mSubjectTotalCost
		internal double mSubjectTotalCost;
		internal double mSubjectTotalCostBilling;
		#endregion

		#region public ForceAllRates
		/// <summary>
		/// Spreads the rate over the add-ons by their share of total cost: a rate of 10 with an
		/// add-on cost of 30 out of 120 gives 2.5. A zero total makes the share NaN or infinite, so
		/// each add-on then gets rate / add-on count. Only changed rates are written, and
		/// afterwards the costs are marked dirty.
		/// </summary>
		public void ForceAllRates(double rate)
		{
			foreach (CostItemAddOn addOn in AddOns)
			{
				double newRate = rate * addOn.TotalCost/this.TotalCost;
				if (double.IsNaN(newRate) || double.IsInfinity(newRate))
					newRate = rate / AddOns.Count;
				if (addOn.GetPercent(RateHierarchy.Index.Original) != newRate)
					addOn.SetPercentFromMarkup(newRate, false);
			}
			this.SetCostsDirty();
		}
		#endregion

		#region public IsDependentOn
		/// <summary>
		/// A parent markup depends on every cost item, while a leaf depends only on those the base
		/// accepts.
		/// </summary>
		public override bool IsDependentOn(BusinessObject bo)
		{
			return bo is CostItem 
				&& (ChildCostItems.Length != 0 || base.IsDependentOn(bo));
		}
		#endregion public IsDependentOn

		#region surface costs

		/// <summary>
		/// Recurses to the leaf markups inside batches on PBSItemFactory and this factory, which
		/// end in reverse order. For each leaf add-on, every category without children has its
		/// total cost read and written back at the -1 scale.
		/// </summary>
		public void SetIsCost()
		{
			PBSItemFactory.GetFactory().BeginBatchOperation( mJob );
			mFactory.BeginBatchOperation( mJob );

			if (HasChildren)
			{
				foreach (CostItem child in ChildCostItems)
				{
					((MarkupCostItem) child).SetIsCost();
				}
			}
			else
			{
				foreach (CostItemAddOn addOn in this.AddOns)
				{
					for (int categoryIndex = 0; 
						categoryIndex < CostCategoryManager.NumberOfCostCategories; ++categoryIndex)
					{
						CostCategory category = CostCategoryManager.GetCostCategory(categoryIndex);
						if (category.HasChildren)
							continue;

						double cost = addOn.GetTotalCost(-1, categoryIndex);
						addOn.SetTotalCost(-1, categoryIndex, cost);
					}
				}
			}

			mFactory.EndBatchOperation( mJob );
			PBSItemFactory.GetFactory().EndBatchOperation( mJob );
		}
		#endregion surface costs

		#region Billing Currency
		/// <summary>
		/// For the direct or indirect cost markup, this also sets the parent cost item's currency
		/// to the combined markup currency and marks its costs dirty, all in one batch. Other
		/// markups only store the value.
		/// </summary>
		protected override void SetCurrencyUID(Guid value, bool updateOriginalCurrencyUid)
		{
			if (PredefinedID == (int) PredefinedItemIds.DirectCostMarkup
				|| PredefinedID == (int) PredefinedItemIds.IndirectCostMarkup)
			{
				mFactory.BeginBatchOperation(mJob);
				SetColumnValueDirect("CurrencyUID", value);
				CostItem costItem = (CostItem) Parent;
				if (costItem != null)
				{
					bool mixed;
					Guid markupCurrencyUid = GetMarkupCurrencyUid(mJob, out mixed);
					costItem.SetColumnValueDirect("CurrencyUID", markupCurrencyUid);
					costItem.SetCostsDirty();
				}
				mFactory.EndBatchOperation(mJob);
			}
			else
			{
				SetColumnValueDirect("CurrencyUID", value);
			}
		}

		/// <summary>
		/// Returns the currency shared by whichever of the direct and indirect cost markups exist.
		/// If they differ, mixed is set and the job's default currency is returned instead. With
		/// neither present the default is also used, and Guid.Empty is returned if there is no
		/// default.
		/// </summary>
		public static Guid GetMarkupCurrencyUid(Job job, out bool mixed)
		{
			mixed = false;
			Guid uid = Guid.Empty;
			foreach (CostItem.PredefinedItemIds markupCode in 
				new PredefinedItemIds[] {PredefinedItemIds.DirectCostMarkup, PredefinedItemIds.IndirectCostMarkup})
			{
				CostItem markupItem = CostItemFactory.GetFactory().GetCostItemFromPredefinedId(job, markupCode);
				if (markupItem != null)
				{
					if (Guid.Empty.Equals(uid))
					{
						uid = markupItem.CurrencyUID;
					}
					else if (!uid.Equals(markupItem.CurrencyUID))
					{
						mixed = true;
						uid = Guid.Empty;
						break;
					}
				}
			}
			// STILL EMPTY
			if (Guid.Empty.Equals(uid))
			{
				Currency defaultCurrency = CurrencyFactory.GetFactory().GetDefaultCurrency(job);
				if (defaultCurrency != null)
				{
					uid = defaultCurrency.UID;
				}
			}
			return uid;
		}
		#endregion

	}
	#endregion MarkupCostItem
}
