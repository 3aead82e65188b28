/*
 * Links a source cost item to a target cost item and holds how much of the source's quantity goes
 * to that target. The source's allocation type chooses how values are derived: proportionately
 * from a proportion field, or by quantity or unit cost from the target's quantity.
 * PercentOfQuantity and AllocationQuantity each recompute the other when set. A change then marks
 * the source's distributions dirty and can recalculate its allocated state or quantity. Deleting
 * an assignment removes its distribution cost items and then updates the source in PostDelete.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TalvoNix.JobServices;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices
{
	[Serializable]
	public class AllocationAssignment : BusinessObject
    {
		/// <summary>
		/// Cached on first use from the stored UIDs and cleared in Dispose.
		/// </summary>
		private CostItem mAllocationSource;
		private CostItem mAllocationTarget;

		#region Constructors

        protected internal AllocationAssignment() { }
 
        protected internal AllocationAssignment(Job job, CostItem allocationSource, CostItem allocationTarget, AllocationAssignmentFactory factory)
            : base(job, factory)
        {
            SetColumnValueDirect("SourceCostItemUID", allocationSource.UID);
            SetColumnValueDirect("TargetCostItemUID", allocationTarget.UID);
        }
		
        protected internal AllocationAssignment(Job job, object[] columnValues, AllocationAssignmentFactory factory)
            : base(job, columnValues, factory) { }
 
        protected override void CreateChildren()
        {
			// The default quantity is set first, so the source's allocated state and distributions
			// are refreshed against it.
			SetDefaultQuantity();

            AllocationSource.SetIsAllocatedDirty();
			AllocationAssignmentFactory.GetFactory().SetAllocationDistributionsDirty(AllocationSource);
        }

	    protected override void Dispose()
		{
			mAllocationSource = null;
			mAllocationTarget = null;
			base.Dispose();
		}

		#endregion

    	public override Type GetRecordDialogType()
    	{
    		return null;
    	}

		#region Interface Implementations

		public override BusinessObject DefaultCurrencyProvider
		{
			get { return AllocationSource; }
		}

		public override BusinessObject DefaultUnitOfMeasureProvider
		{
			get { return AllocationSource; }
		}

		#endregion

		#region Public Properties

		public CostItem AllocationSource
		{
			get { return mAllocationSource ?? (mAllocationSource = CostItemFactory.GetFactory().GetCostItem(mJob, SourceCostItemUID)); }
		}

		public CostItem AllocationTarget
		{
			get { return mAllocationTarget ?? (mAllocationTarget = CostItemFactory.GetFactory().GetCostItem(mJob, TargetCostItemUID)); }
		}

		public List<CostItem> GetDistributions()
		{
			// Distributions are cost items that point at this target and also name this source.
			return CostItemFactory.GetFactory().GetBusinessObjects(mJob, "AllocationTargetCostItemUID", TargetCostItemUID).OfType<CostItem>()
				.Where(x => x.AllocationSourceCostItemUID == SourceCostItemUID)
				.ToList();
		}

		public override void VerifyCanBeDeleted()
		{
			base.VerifyCanBeDeleted();
		}

		/// <summary>
		/// Deletes every distribution of this pair. If the source survives, it is marked dirty, and
		/// it is passed to PostDelete through the returned array.
		/// </summary>
		protected override object[] DeleteEx(object caller)
		{
			using (new BatchHelper(mJob, EmploymentFactory.GetFactory()))
			{
				foreach (CostItem distribution in GetDistributions())
				{
					distribution.Delete(this, true);
				}
			}

			CostItem source = AllocationSource;
			if (!source.IsDeleted && !source.IsDeleting)
			{
				source.SetIsAllocatedDirty();
				AllocationAssignmentFactory.GetFactory().SetAllocationDistributionsDirty(source);
			}

			return new object[] { source };
		}

		protected override void PostDelete(object caller, object[] args)
		{
			CostItem source = (CostItem)args[0];
			// A unit-cost source recalculates its quantity once this assignment is gone.
			if (!source.IsDeleted && !source.IsDeleting && source.IsAllocationTypeUnitCost)
			{
				source.CalculateQuantityFromAllocationTargets();
			}
		}

        private void SetAllocationDistributionsDirty()
        {
            // Nothing is marked before the object is ready.
            if (!IsReady) return;

			AllocationAssignmentFactory.GetFactory().SetAllocationDistributionsDirty(AllocationSource);
        }

		/// <summary>
		/// Sets the PercentOfQuantity by dividing it's value by the
		/// sum of all percent of quantity values.
		/// On any allocation assignment where PercentOfQuantity field was changed this method must be called if the allocation is Proportionately
		/// This method must also be called to set a good default value when the assignment is created
		/// </summary>
		internal void SetDefaultQuantity()
		{
            // Proportionately: the target's share of the proportion-field sum across targets that
            // are not suspended or non-detail. For example, values of 20 and 60 give 20 a share of
            // 25 percent, so a take-off of 400 gives 100. When the share and the sum are both
            // zero, every counted target gets an equal share. A suspended or non-detail target
            // gets 0.
            if (AllocationSource.IsAllocationTypeProportionately)
			{
				double val = 0;
				if (!AllocationTarget.IsSuspendedOrNonDetail)
				{
					IEnumerable<AllocationAssignment> assignments = AllocationSource.GetAllocationSourceAssignments()
						.Where(x => !x.AllocationTarget.IsSuspendedOrNonDetail);
					double dSumOfProportionFields = assignments.Sum(x => GetAllocationProportionFieldValue(x.AllocationTarget)),
						dProportionFieldValue = GetAllocationProportionFieldValue(AllocationTarget);
					val = GetGoodValue(dProportionFieldValue / dSumOfProportionFields) * 100;
					if (IsZero(val) && IsZero(dSumOfProportionFields))
					{
						val = 100.0 / assignments.Count();
					}
				}
				AllocationQuantity = AllocationSource.TakeOffQuantity * val / 100;
			}
			else if (AllocationSource.IsAllocationTypeQuantity || AllocationSource.IsAllocationTypeUnitCost)
			{
                // For quantity and unit cost, the target's take-off quantity is copied only when
                // both use the same measurement type. Otherwise a stored 0 is used.
                if (AllocationTarget.UnitOfMeasure.MeasurementTypeUID == AllocationSource.UnitOfMeasure.MeasurementTypeUID)
				{
					AllocationQuantity = new Quantity(this, AllocationTarget.TakeOffQuantity);
				}
				else
				{
				    AllocationQuantity = new Quantity(this, 0, ViewDependentValueType.Stored);
				}
			}
		}

		private double GetAllocationProportionFieldValue(CostItem costItem)
		{
			return GetAllocationProportionFieldValue(costItem, true);
		}

	    private double GetAllocationProportionFieldValue(CostItem costItem, bool subtractChildDistributions)
	    {
			double val = 0;
			// An empty field name gives 0.
			string proportionField = AllocationSource.AllocationProportionField;
			if (!string.IsNullOrEmpty(proportionField))
			{
				object objValue = costItem.GetColumnValue(proportionField);
				if (objValue is IViewDependentValue)
				{
                    if (costItem.UnitOfMeasure.MeasurementTypeUID == AllocationSource.UnitOfMeasure.MeasurementTypeUID)
					{
						val = ((IViewDependentValue)objValue).StoredValue;
					}
					else
					{
						// A value in a different measurement type counts as 0, and no child
						// distributions are subtracted from it.
						subtractChildDistributions = false;
					}
				}
				else
				{
					// A field that is not view-dependent is cast directly to double.
					val = (double)objValue;
				}

				//quantity proportion fields are rollups of source quantity and distributed quantity
				//we need to subtract the quantity of child distributions
				if (subtractChildDistributions && CostItemFactory.GetFactory().IsAllocationProportionFieldRolledUp(proportionField))
				{
				    IEnumerable<CostItem> childDistributions = costItem.Children.OfType<CostItem>().Where(x => x.IsAllocationDistribution);
					foreach (CostItem childDistribution in childDistributions)
					{
						// Children are read without a further subtraction, so only one level of
						// distributions is removed.
						val -= GetAllocationProportionFieldValue(childDistribution, false);
					}
				}
			}
			return val;
	    }

	    #endregion
        #region Column Methods

        [DatabaseColumn("SourceCostItemUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.CostItemFactory", IsOwner = true)]
		public Guid SourceCostItemUID
		{
			get { return GetColumnGuid("SourceCostItemUID"); }
            set { SetColumnValueDirect("SourceCostItemUID", value); }
		}

        [DatabaseColumn("TargetCostItemUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.CostItemFactory", IsOwner = true)]
		public Guid TargetCostItemUID
		{
			get { return GetColumnGuid("TargetCostItemUID"); }
            set { SetColumnValueDirect("TargetCostItemUID", value); }
		}

        [DatabaseColumn("PercentOfTotalCost", SqlDbType.Float, 8, IsDatabaseColumn = false)]
        public double PercentOfTotalCost
        {
            get { return GetColumnDouble("PercentOfTotalCost"); }
            set { SetColumnValueDirect("PercentOfTotalCost", value); }
        }

		[DatabaseColumn("PercentOfQuantity", SqlDbType.Float, 8)]
		public double PercentOfQuantity
		{
			get { return GetColumnDouble("PercentOfQuantity"); }
			set 
			{ 
				// Writes the quantity directly instead of through its setter, which avoids the two
				// setters triggering each other again. For example, 25 percent of 400 gives 100.
				SetColumnValueDirect("PercentOfQuantity", value);
				if (CalculateAllocationQuantity())
				{
					HandleAllocationQuantityChanged();
				}
			}
		}

		[DatabaseColumn("AllocationQuantity", SqlDbType.Float, 8)]
		[ViewDependentColumn("AllocationQuantity", ViewDependency.UnitOfMeasure)]
		public Quantity AllocationQuantity
		{
			get { return GetColumnQuantity("AllocationQuantity"); }
			set 
			{
				// Recomputes the percent directly from the new quantity, so the PercentOfQuantity
				// setter does not run.
				bool changed = SetColumnValueDirect("AllocationQuantity", value);
				CalculateAllocationPercent();
				if(changed)
				{
					HandleAllocationQuantityChanged();
				}
			}
		}

		private void HandleAllocationQuantityChanged()
		{
			SetAllocationDistributionsDirty();

			Quantity allocationQuantity = AllocationQuantity;
			// Recalculates the source only when its allocated flag disagrees with whether this
			// quantity is non-zero.
			if ((!AllocationSource.IsAllocated && !IsZero(allocationQuantity))
				|| (AllocationSource.IsAllocated && IsZero(allocationQuantity)))
			{
				AllocationSource.CalculateIsAllocated();
			}

			if (AllocationSource.IsAllocationTypeUnitCost)
			{
				AllocationSource.CalculateQuantityFromAllocationTargets();
			}
		}

		[DatabaseColumn("AllocationTotalCost", SqlDbType.Float, 8, IsDatabaseColumn = false)]
        [ViewDependentColumn("AllocationTotalCost", ViewDependency.Currency)]
		public double AllocationTotalCost
		{
            // For example, 25 percent of a total cost of 8000 gives 2000.
            get { return PercentOfTotalCost / 100 * AllocationSource.TotalCost; }
		}

		public override ICurrency GetDisplayedCurrency(string columnName)
		{
			// This total is shown in the target's currency, not the source's.
			if (columnName == "AllocationTotalCost")
				return AllocationTarget.DisplayedCurrency;
			return base.GetDisplayedCurrency(columnName);
		}
	    #endregion
        #region Calculation methods

	    internal void CalculatePercentOfTotalCost(List<AllocationAssignment> targetAssignments)
	    {
			// Sets this assignment's share of the source's total cost. A suspended or non-detail
			// target gets 0 under proportionate allocation. Unit cost uses the quantity ratio.
			if (AllocationSource.IsAllocationTypeProportionately && AllocationTarget.IsSuspendedOrNonDetail)
			{
				PercentOfTotalCost = 0;
			}
			else if (AllocationSource.IsAllocationTypeUnitCost)
            {
                PercentOfTotalCost = GetGoodValue(AllocationQuantity / AllocationSource.TakeOffQuantity) * 100;
            }
			else
			{
				if (targetAssignments == null)
				{
					targetAssignments = AllocationSource.GetAllocationSourceAssignments();
				}
				// Other assignments whose targets are suspended or non-detail are left out of the
				// sum, but this assignment is always counted.
				double dSumOfPercents = targetAssignments.Sum(x => x != this && x.AllocationTarget.IsSuspendedOrNonDetail ? 0 : x.PercentOfQuantity);
				if (IsZero(dSumOfPercents))
				{
				    int count = targetAssignments.Where(x => x == this || !x.AllocationTarget.IsSuspendedOrNonDetail).Count();
				    // With no percentages to go on, the share is split evenly. Three counted
				    // assignments get 33.33 each.
				    PercentOfTotalCost = count == 0 ? 0 : GetGoodValue((double)(100f / count));
				}
				else
				{
					// For example, a percent of 30 out of a sum of 120 gives 25.
					PercentOfTotalCost = GetGoodValue(PercentOfQuantity / dSumOfPercents * 100);
				}
			}
	    }

	    internal bool CalculateAllocationQuantity()
		{
			return SetColumnValueDirect("AllocationQuantity", GetGoodValue(PercentOfQuantity * AllocationSource.TakeOffQuantity) / 100);
		}

		internal void CalculateAllocationPercent()
		{
			SetColumnValueDirect("PercentOfQuantity", GetGoodValue(AllocationQuantity / AllocationSource.TakeOffQuantity) * 100);
		}

        public override string ToString()
        {
            try
            {
                // If building the text throws, the error is logged and only the readable name is
                // returned.
                return $"{ReadableName} '{AllocationTarget.WbsCode}' on {AllocationSource}";
            }
            catch (Exception e)
            {
                LogManager.Log(e);
                return ReadableName;
            }
        }
        #endregion
    }
}
