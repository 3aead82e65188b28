/*
 * Defines the dependent cost item that charges its add-ons by man hours. Production is the sum of
 * man hours from subject items whose cost source is detail, and that sum is stored on every
 * add-on. AdjustAddOnSubjectCosts turns an add-on's total man hours times its per-man-hour rate
 * into a cost breakdown that keeps only labor. Costs cannot be added to this item directly.
 */
using System;
using System.Collections;
using System.Linq;

using TalvoNix.JobServices;
using TalvoNix.ResourceServices;

namespace TalvoNix.CostItemServices
{
	public class ManHoursDependentCostItem : DependentCostItem
	{
		#region Constructors
		protected internal ManHoursDependentCostItem() : base() {}
		protected internal ManHoursDependentCostItem(Job job, object[] columnValues, CostItemFactory factory)
				: base(job, columnValues, factory) { }
		protected internal ManHoursDependentCostItem(Job job, string wbsCode, CostItemFactory factory)
				: base(job, wbsCode, factory) { }
		#endregion

		#region Methods
		protected override CostItemTypes DependentCostItemType
		{
			get
			{
				return CostItemTypes.DependentManHours;
			}
		}

		public override PredefinedItemIds PredefinedItemId
		{
			get
			{
				return PredefinedItemIds.DependentManHours;
			}
		}

		public override bool CanAddCosts
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// Children are removed from the sorted subject list before summing. The add-on updates
		/// then run in one batch on the add-on factory.
		/// </summary>
		protected override void UpdateProduction()
		{
			ArrayList subjectArray = new ArrayList(SubjectItems.ToList());
			subjectArray.Sort();

			BusinessObjectFactory.RemoveChildren(subjectArray);
			
			double totalManHours = 0.0;
			foreach (CostItem subject in subjectArray)
			{
				if (subject.CostSource.IsDetail)
					totalManHours += subject.ManHoursSummary;
			}

			using (new BatchHelper(mJob, CostItemAddOnFactory.GetFactory()))
			{
				foreach (CostItemAddOn addOn in AddOns)
					addOn.TotalManHours = totalManHours;
			}
		}

		/// <summary>
		/// A zero cost or a non-detail cost source clears every slot. Otherwise non-labor
		/// categories are zeroed, the totals are rebuilt, and every slot is scaled by totalCost /
		/// labor total. Example: labor of 200 and a target of 50 multiply each slot by 0.25. With
		/// no labor left, the whole amount goes to the root's Other category and the root total.
		/// </summary>
		public override void AdjustAddOnSubjectCosts(CostItemAddOn addOn, CostSource costSource, double[] subjectCosts, bool isBilling)
		{
			if (addOn == null)
				throw new ArgumentNullException("addOn");
			if (subjectCosts == null)
				throw new ArgumentNullException("subjectCosts");
			
			double totalCost = addOn.TotalManHours *
				(isBilling ? addOn.BillingPerManHour : addOn.CostPerManHour);
			
			if (IsZero(totalCost) || (costSource != null && !costSource.IsDetail))
			{
				Array.Clear(subjectCosts, 0, subjectCosts.Length);
				return;
			}

			// Kill all costs except labor..
			foreach (CostCategory category in CostCategoryManager.GetCostCategory(0).Children)
			{
				if (category.Name != "Labor")
				{
					if (category.HasChildren)
					{
						CostCategoryManager.ClearChildCosts(subjectCosts, category);
					}
					else
					{
						subjectCosts[category.Index] = 0;
					}
				}
			}
			CostCategoryManager.Summarize(subjectCosts);
			double origTotalCost = subjectCosts[0];
			if (origTotalCost == 0)
			{
				CostCategory category = CostCategoryManager.GetCostCategory(0);
				subjectCosts[category.Other.Index] = totalCost;
				subjectCosts[category.Index] = totalCost;
			}
			else
			{
				for (int i = 0; i < subjectCosts.Length; ++i)
				{
					subjectCosts[i] = subjectCosts[i] * totalCost / origTotalCost;
				}
			}
		}

		public override int DefaultTargetCostCategoryIndex
		{
			get
			{
				return CostCategoryManager.GetCostCategoryIndex("Undefined Labor");
			}
		}

		public override string ReadableName
		{
			get
			{
				return GetPredefinedItemDescription(PredefinedItemId);
			}
		}
		#endregion Methods
	}
}
