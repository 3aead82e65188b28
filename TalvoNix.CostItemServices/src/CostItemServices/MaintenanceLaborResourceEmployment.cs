/*
 * Models one maintenance labor resource that sits under a maintenance assembly employment. Its
 * cost category, utilization account and default shift figures come from the maintenance setup
 * rather than the ordinary labor rules. The category is read from the resource of the owner
 * employment above its parent and is cached once found. Default work hours, pay hours and wage
 * scales come from the job's standard shift, the cost item, or the job's maintenance values,
 * depending on the job's maintenance shift arrangement. Its cost driver can only be set to the
 * job's fixed driver.
 */
using System;

using TalvoNix.JobServices;
using TalvoNix.ResourceServices;

namespace TalvoNix.CostItemServices
{
	public class MaintenanceLaborResourceEmployment : ResourceEmployment
	{
		#region Variables
		/// <summary>
		/// The value -1 means not yet resolved. A found index is kept from then on, while a miss is
		/// retried on each read.
		/// </summary>
		private int mCostCategoryIndex = -1;
		#endregion

		#region Properties

		/// <summary>
		/// Goes from the parent employment to that parent's owner employment and reads the
		/// maintenance labor field name of the owner's resource. A missing link or an empty name
		/// leaves the value at -1.
		/// </summary>
		private int CostCategoryIndex
		{
			get
			{
				if (mCostCategoryIndex < 0)
				{
					Employment subcontract = Parent as Employment;
					if (subcontract != null)
					{
						// need to go up a level to its parent
						Employment ownerEmp = ((EmploymentFactory) mFactory).GetEmployment(mJob, subcontract.OwnerEmploymentUID);
						if (ownerEmp != null)
						{
							Resource res = ownerEmp.Resource;
							if (res != null)
							{
								if (!string.IsNullOrEmpty(res.CostDataMaintenanceLaborFieldName))
								{
									mCostCategoryIndex = CostCategoryManager.GetCostCategoryIndex(res.CostDataMaintenanceLaborFieldName);
								}
							}
						}
					}
				}
				return mCostCategoryIndex;
			}
		}
		
		#endregion
		
		#region Constructors
		protected internal MaintenanceLaborResourceEmployment() : base() {}
		
		protected internal MaintenanceLaborResourceEmployment(Job job, object[] columnValues, EmploymentFactory factory)
			: base(job, columnValues, factory) {}

		protected internal MaintenanceLaborResourceEmployment(Job job, Resource resource,
			CostItem costItem, Employment parent, EmploymentFactory factory)
			: base(job, resource, costItem, parent, factory) {}

		#endregion

		#region Overrides
		public override Employment.EmploymentTypes GetEmploymentType()
		{
			return Employment.EmploymentTypes.MaintenanceLaborResourceEmployment;
		}

		protected override UnitQuantity RecategorizeCost(int scale, int categoryIndex, UnitQuantity cost)
		{
			// Walks from this item's category up through its ancestors; a request for any category
			// on that path returns the full unit cost, and any other category gets zero. Without a
			// category (-1) the cost is left where it is.
			if (CostCategoryIndex < 0)
				return cost;
			// Example: if the request is for the parent of this item's category, the second pass
			// of the loop matches and the resource's stored unit cost is returned.
			for (CostCategory category = CostCategoryManager.GetCostCategory(CostCategoryIndex); category != null; category = category.Parent)
			{
				if (category.Index == categoryIndex)
				{
						return new UnitQuantity(this, Resource.GetUnitCost(scale, (int) ViewDependentValueType.Stored));
				}
			}
			return ZeroUnitQuantityObject;
		}

		/// <summary>
		/// Throws when costs is null or its length differs from the category count, before anything
		/// is moved.
		/// </summary>
		protected override double[] RecategorizeCosts(double[] costs)
		{
			if (costs == null)
				throw new ArgumentNullException("costs");
			if (costs.Length != CostCategoryManager.NumberOfCostCategories)
				throw new ArgumentException(string.Format("Expected: {0} Found: {1}", CostCategoryManager.NumberOfCostCategories, costs.Length));

			// All cost is moved from the total slot into this item's category, and the totals are
			// rebuilt from there. Without a category (-1) the costs are left as they are.
			if (this.CostCategoryIndex < 0)
				return costs;
			// Example: with costs[0] = 100, the array becomes all zeros except 100 at this item's
			// category index, and Summarize then fills in the totals.
			double cost = costs[0];
			Array.Clear(costs, 0, costs.Length);
			costs[this.CostCategoryIndex] = cost;
			CostCategoryManager.Summarize(costs);
			return costs;
		}

		protected override bool CanHaveWorkerComp
		{
			get { return false; }
		}

		/// <summary>
		/// Any value other than the job's fixed cost driver UID is ignored, so the driver stays
		/// fixed.
		/// </summary>
		public override Guid CostDriverUID
		{
			get 
			{ 
				return base.CostDriverUID;
			}
			set
			{
				if (Guid.Equals(value, CostDriverFactory.GetFactory().GetFixedCostDriver(mJob).UID))
					base.CostDriverUID = value;
			}
		}

		/// <summary>
		/// Without a resource the quantity driver is returned, and with one the fixed driver, which
		/// is the only value CostDriverUID accepts.
		/// </summary>
		protected override CostDriver GetDefaultCostDriver()
		{
			if (Resource == null)
				return CostDriverFactory.GetFactory().GetQuantityCostDriver(mJob);
			else
				return CostDriverFactory.GetFactory().GetFixedCostDriver(mJob);
		}

		/// <summary>
		/// The order of checks matters: a standard arrangement wins even if the cost item flag is
		/// also set, then comes the cost item's value, and otherwise the job's maintenance value.
		/// The pay hour and wage scale defaults below use the same order.
		/// </summary>
		protected override double GetDefaultWorkHours(CostItem costItem)
		{
			if (mJob.IsMaintenanceShiftArrangementsStandard)
				return mJob.WorkHoursPerShift;
			if (mJob.IsMaintenanceShiftArrangementsCostItem)
				return costItem.DefaultWorkHours;
			else 
				return mJob.MaintenanceWorkHoursPerShift;
		}

		protected override double GetDefaultPayHours(CostItem costItem)
		{
			if (mJob.IsMaintenanceShiftArrangementsStandard)
				return mJob.PayHoursPerShift;
			if (mJob.IsMaintenanceShiftArrangementsCostItem)
				return costItem.DefaultPayHours;
			else 
				return mJob.MaintenancePayHoursPerShift;
		}

		protected override double GetDefaultScale1Composite(CostItem costItem)
		{
			if (mJob.IsMaintenanceShiftArrangementsStandard)
				return mJob.WageScale1;
			if (mJob.IsMaintenanceShiftArrangementsCostItem)
				return costItem.DefaultScale1Composite;
			else 
				return mJob.MaintenanceWageScale1;
		}

		protected override double GetDefaultScale2Composite(CostItem costItem)
		{
			if (mJob.IsMaintenanceShiftArrangementsStandard)
				return mJob.WageScale2;
			if (mJob.IsMaintenanceShiftArrangementsCostItem)
				return costItem.DefaultScale2Composite;
			else 
				return mJob.MaintenanceWageScale2;
		}

		protected override double GetDefaultScale3Composite(CostItem costItem)
		{
			if (mJob.IsMaintenanceShiftArrangementsStandard)
				return mJob.WageScale3;
			if (mJob.IsMaintenanceShiftArrangementsCostItem)
				return costItem.DefaultScale3Composite;
			else 
				return mJob.MaintenanceWageScale3;
		}

		protected override bool IsCostDriverDelta()
		{
			return false;
		}

		/// <summary>
		/// True only when a cost item is attached and the job takes maintenance shift rules from
		/// the cost item.
		/// </summary>
		public override bool IsPayRulesFromCostItem
		{
			get { return CostItem != null && mJob.IsMaintenanceShiftArrangementsCostItem; }
		}
		#endregion

		#region public Can you Rebuild the setup?
		/// <summary>
		/// Writes the defaults straight to the columns while IgnoreUpdateDefaultSetup is held true.
		/// Pay hours fall back to work hours when this employment is not a man count contributor.
		/// Actual pay hours are actual work hours times PayHoursRatio, for example 10 × 1.25 =
		/// 12.5. The finally block restores the flag and then calls UpdateIsDelta, even if a step
		/// throws.
		/// </summary>
		public override void UpdateMaintenanceLaborSetup()
		{
			using (new BatchHelper(mJob, mFactory))
			{
				bool origIgnoreUpdateDefaultSetup = IgnoreUpdateDefaultSetup;
				try
				{
					IgnoreUpdateDefaultSetup = true;

					SetColumnValueDirect("WorkHours", GetDefaultWorkHours(CostItem));
					if (IsManCountContributor)
						SetColumnValueDirect("PayHours", GetDefaultPayHours(CostItem));
					else
						SetColumnValueDirect("PayHours", GetDefaultWorkHours(CostItem));
					SetColumnValueDirect("ActualPayHours", ActualWorkHours * PayHoursRatio);
					SetScalesFromCostItem(CostItem);
					SetCostsDirty();
				}
				finally
				{
					IgnoreUpdateDefaultSetup = origIgnoreUpdateDefaultSetup;
					UpdateIsDelta();
				}
			}
		}

        /// <summary>
        /// When the job summarizes maintenance to the employment account, the account of the
        /// parent's owner employment is used. A missing parent or owner falls back to the base
        /// account.
        /// </summary>
        public override Guid GetUtilizationAccountUID()
        {
			if (mJob.IsMaintenanceSummarizedToEmploymentAccount)
			{
				Employment parent = (Employment) Parent;
				Employment ownerEmp = parent == null ? null :
					EmploymentFactory.GetFactory().GetEmployment(mJob, parent.OwnerEmploymentUID);
				if (ownerEmp != null)
				{
					return ownerEmp.GetUtilizationAccountUID();
				}
			}
			return base.GetUtilizationAccountUID();
        }
        #endregion

    }
}
