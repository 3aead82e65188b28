/*
 * Builds the equipment-hours cost for its add-ons. UpdateProduction sums EquipHoursSummary over
 * the subject items whose cost source is detail, then writes that total onto every add-on inside
 * one batch. AdjustAddOnSubjectCosts later turns an add-on's hours times its rate into a cost. It
 * removes every category under category 0 except Owned and Rented Equipment, then scales what is
 * left so the array's first entry equals that cost.
 */
using System;
using System.Collections;
using System.Linq;
using TalvoNix.JobServices;

namespace TalvoNix.CostItemServices
{
	// Equip Hours Task Type
	public class EquipHoursDependentCostItem : DependentCostItem
    {
		#region construction

		protected internal EquipHoursDependentCostItem() {}

		protected internal EquipHoursDependentCostItem(Job job, object [] columnValues, CostItemFactory factory) 
			: base(job, columnValues, factory) {}

		protected internal EquipHoursDependentCostItem(Job job, string wbsCode, CostItemFactory factory) :
			base(job, wbsCode, factory) {}

		#endregion

		#region runtime properties

		protected override CostItem.CostItemTypes DependentCostItemType
		{
			get { return CostItemTypes.DependentEquipHours; }
		}

		public override CostItem.PredefinedItemIds PredefinedItemId
		{
			get { return PredefinedItemIds.DependentEquipHours; }
		}

		public override bool CanAddCosts
		{
			get { return false; }
		}

		#endregion

		/// <summary>
		/// The subject items are sorted and passed to BusinessObjectFactory.RemoveChildren before
		/// the hours are summed. Items whose cost source is not detail add nothing.
		/// </summary>
		protected override void UpdateProduction()
		{
			ArrayList children = new ArrayList(SubjectItems.ToList());
			children.Sort();
			BusinessObjectFactory.RemoveChildren(children);

			double totalEh = 0;
			foreach (CostItem salItem in children)
			{
				if (salItem.CostSource.IsDetail)
					totalEh += salItem.EquipHoursSummary;
			}

			// The add-on updates run inside a BatchHelper for the add-on factory, so all the
			// TotalEquipHours assignments happen in one batch.
			using (new BatchHelper(mJob, new BusinessObjectFactory[] { CostItemAddOnFactory.GetFactory() }))
			{
				foreach (CostItemAddOn ao in AddOns)
					ao.TotalEquipHours = totalEh;
			}
		}

		public override void AdjustAddOnSubjectCosts(CostItemAddOn addOn, CostSource costSource, double[] subjectCosts, bool isBilling)
		{
			if (addOn == null)
				throw new ArgumentNullException("addOn");
			if (subjectCosts == null)
				throw new ArgumentNullException("subjectCosts");

			// For example, 10 hours at a CostPerEquipHour of 25 gives 250. When isBilling is true,
			// BillingPerEquipHour is used as the rate instead.
			double cost = addOn.TotalEquipHours * (isBilling ? addOn.BillingPerEquipHour : addOn.CostPerEquipHour);

			// A zero cost, or a supplied cost source that is not detail, leaves every entry at
			// zero.
			if (BusinessObject.IsZero(cost) || (costSource != null && !costSource.IsDetail))
			{
				Array.Clear(subjectCosts, 0, subjectCosts.Length);
			}
			else
			{
				// Equip Hours are only applicable to Owned and Rented Equipment. Clear all other categories.
				var equipCostCategories = CostCategoryManager.GetCostCategory(0);
				foreach (var costCategory in equipCostCategories.Children)
				{
					if (costCategory.Name != "Owned Equipment" && costCategory.Name != "Rented Equipment")
					{
						if (costCategory.HasChildren)
							CostCategoryManager.ClearChildCosts(subjectCosts, costCategory);
						else
							subjectCosts[costCategory.Index] = 0.0;
					}
				}

				// alignment of total with column subtotals
				CostCategoryManager.Summarize(subjectCosts);

				// make sure subjectCosts[0] != 0, or else we'll divide by 0; odds are
				// that the divisor will tell us something about the proportions
				double divisor = subjectCosts[0];
				// Each entry is scaled by cost/divisor, which keeps the proportions. For example,
				// with Owned 300 and Rented 100 summarizing to 400, and a cost of 250, the entries
				// become 187.5, 62.5 and 250.
				if (divisor != 0)
				{
					for (int pos = 0; pos < subjectCosts.Length; pos++)
						subjectCosts[pos] = subjectCosts[pos] * cost / divisor;
				}
				else
				{
					// With nothing left to scale by, the whole cost goes to category 0's Other
					// slot and to its total.
					CostCategory costCat = CostCategoryManager.GetCostCategory(0);
					subjectCosts[costCat.Other.Index] = cost;
					subjectCosts[costCat.Index] = cost;
				}
			}
		}

		// If no equipment was selected, use the undefined owned equipment category.
		public override int DefaultTargetCostCategoryIndex 
		{
			get { return CostCategoryManager.GetCostCategoryIndex("Undefined Owned Equipment"); }
		}			
		
		#region ICategory Members

		public override string ReadableName 
		{
			get {return GetPredefinedItemDescription(this.PredefinedItemId);} 
		}

		#endregion
	}
}
