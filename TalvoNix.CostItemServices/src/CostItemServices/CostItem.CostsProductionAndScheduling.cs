using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using System.Data;
using TalvoNix.CostItemServices;
using TalvoNix.DataFoundationServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.ResourceServices;
using TalvoNix.JobServices.BenchmarkServices;
using System.Linq;
using TalvoNix.JobServices.GUI;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.PayItemServices;
using TalvoNix.CommonStrings;
using TalvoNix.ActiveDirectoryServices;
using TalvoNix.UserInterface;
using TalvoNix.SecurityServices;
using TalvoNix.CostItemServices.Parametric;

namespace TalvoNix.CostItemServices
{
    /// <summary>
    /// Business object representing a cost item - the accounting and management
    /// class for units of work that have dollar and hour values. Keeps track of
    /// the information used in the cost loading portion of our system like takeoff
    /// quantities, production rates, and burden.
    /// </summary>
    /// <remarks>
    /// CostItem objects may have duplicate names, so determining if two or more of these
    /// objects are of the same type is not this class's responsibility. For this, use
    /// the CostItemType object/enumeration.  This class is usually managed by CostItemFactory.
    ///
    /// Burden Note: - In attempting to simplify the calculations of Cost Items, we have
    /// been forced to make some concessions on what the values for the cost item represent.
    /// When you look at a cost item, the values that it takes on refer to some total
    /// amount of that quantity of material (Burden) or labor (ManHours) in the Cost Item
    /// (i.e. 5 Labors in 4 Days equals a ManHour value of 5). When you look at a cost item's
    /// productivity (how quickly it gets done), you take the man-hours and divide by the
    /// hours per UM (MAN-HOURS/HOURS-PER-UM = UMs/HOUR) where HOURS-PER-UM is a function
    /// of the properies of the employment/resource (HOURS PER UM == MAN-HOURS / TOTAL EMPLYMENT HOURS).
    ///
    /// So when you look at a single cost item you have some idea of its total amount of a resource,
    /// but not how fast that effort is being exerted by it.  Burden placed on a item is how we
    /// measure the material it has on it, not the rate at which it should be applied - the burden
    /// should be applied at the rate of the Employment/Resource children.
    /// </remarks>
    public partial class CostItem : BusinessObject, ICostItem, TalvoNix.CostItemServices.Parametric.ICostItemAssemblyComponent, IQuoteable, TalvoNix.JobServices.GUI.ICollapsibleItem, ITrackable, IComparable, TalvoNix.JobServices.BenchmarkServices.IBenchmarkedObject, TalvoNix.JobServices.BenchmarkServices.IBenchmarkObjectSettings, IAlternateItem, IAccountUtilizationCostItem, TalvoNix.CostItemServices.Parametric.ICostItemAssemblyEmploymentComponent, DataFoundationServices.IQuantityRollUpItem

    {
        public UnitQuantity GetUnitCost(int scale, int costCategoryIndex)
        {

            // The scale argument has no effect. The unit cost is the category total over the
            // takeoff quantity.
            return GetGoodValue(this.GetTotalCost(costCategoryIndex) / TakeOffQuantity);
        }

        public int GetNumberOfScales()
        {
            return 0;
        }

        /// <summary>
        /// Gets the pay cost of this CostItem without the payment method modifier considered.
        /// </summary>
        /// <param name="costCategoryIndex"></param>
        /// <returns></returns>
        public virtual double GetPayCost(int costCategoryIndex)
        {
            this.CalculatePayCosts(true);
            return mPayTotalCosts[costCategoryIndex];
        }

        /// <summary>
        /// Gets the pay costs per cost category for this CostItem without the payment method modifier considered.
        /// </summary>
        public double[] GetPayCosts()
        {
            return GetPayCosts(true);
        }

        public virtual double[] GetPayCosts(bool clone)
        {
            CalculatePayCosts(true);
            // With clone false the caller gets the live cached array and must not change it. The
            // next recalculation overwrites it in place.
            return clone ? (double[])mPayTotalCosts.Clone() : mPayTotalCosts;
        }

        /// <summary>
        /// Gets the sum of all the pay costs for this CostItem without the payment method modifier considered.
        /// </summary>
        public virtual double PayCost
        {
            get
            {
                double totalPayCost = 0L;

                // A deleted item is not recalculated. It returns the pay cost it held when saved.
                if (IsDeleted)
                {
                    //don't calculate on a deleted obj. just return the pay cost we're saving
                    //just in case someone calls this after the object was deleted
                    totalPayCost = mPayCost;
                }
                else
                {
                    this.CalculatePayCosts(true);

                    // Only the child categories are summed, so the top-level categories, which
                    // roll up the children, are not counted twice.
                    foreach (int costCategoryIndex in CostCategoryManager.ChildCostCategoryIndices)
                    {
                        totalPayCost += mPayTotalCosts[costCategoryIndex];
                    }
                }
                return totalPayCost;
            }
        }

        /// <summary>
        /// Gets the pay costs per cost category for this CostItem without the payment method modifier considered.
        /// </summary>
        public virtual double[] GetPayCostsBilling(bool clone)
        {
            CalculatePayCosts(true);
            // With clone false the caller gets the live billing array, which the next
            // recalculation overwrites.
            return clone ? (double[])mPayTotalCostsBilling.Clone() : mPayTotalCostsBilling;
        }

        /// <summary>
        /// Updates the pay costs per cost category for this CostItem without the payment method modifier considered.
        /// </summary>
        protected internal virtual void CalculatePayCosts(bool force)
        {
            if (mPayCostsAreDirty)
            {
                // On a non-BO thread nothing is recalculated. The cached arrays are returned as
                // they are and mPayCostsAreDirty stays set, so a later BO-thread call does the
                // work.
                if(!BusinessObjectFactory.IsBusinessObjectThread)
                {
                    //if our arrays were null, then we must be in the middle of creation, which can occur in the DataManager,
                    //which occurs on a non-BO thread, which would be invalid. It could also be an invalid thread if the manager other doesn't have permissions
                    //to get to the grid. In the latter case, we don't know how to catch the issue. We don't want to allow non-BO threads to
                    //attempt to refresh the cached info; only a BO thread should be concerned with updating the cached totals.
                    if (mPayTotalCosts == null)
                    {
                        throw new ApplicationException("CalculatePayCosts encountered mPayTotalCosts == null in a non-BO thread");
                    }
                }
                else
                {

                // During a batch on this job an unforced call only records the state change with
                // the factory and leaves the costs dirty. Every caller shown here passes force =
                // true and so always recalculates.
                if (!force && mFactory.IsBatchOperationInProgress(mJob))
                {
                    ((CostItemFactory)mFactory).CacheStateChange(this, CostItemFactory.StateChange.PayCosts);
                    return;
                }

                // Both arrays are reset before they are refilled, so no value from an earlier pass
                // carries over into categories that the copy below leaves unset.
                CostCategoryManager.InitializeCostsArray(ref mPayTotalCosts);
                CostCategoryManager.InitializeCostsArray(ref mPayTotalCostsBilling);

                // The unforced total cost arrays serve as the base. The pay proration below is
                // applied on top of them.
                double[] totalCosts = GetTotalCosts(false);
                double[] totalCostsBilling = GetTotalCostsBilling(false);

                foreach (CostCategory costCategory in CostCategoryManager.CostCategories)
                {
                    mPayTotalCosts[costCategory.Index] = totalCosts[costCategory.Index];
                    mPayTotalCostsBilling[costCategory.Index] = totalCostsBilling[costCategory.Index];
                }

                // Share of the takeoff that is paid. For example, a pay quantity of 80 on a
                // takeoff of 100 gives 0.8. A fixed final pay method always pays in full (1.0).
                // The second GetGoodValue argument sets the fallback to 0.0 when the division has
                // no usable value.
                double percentOfTakeOff = (PayItem == null || !PayItem.PaymentMethod.IsFixedFinalPay) ? GetGoodValue(PayQuantity / TakeOffQuantity, 0.0d) : 1.0d;

                // A share of exactly 1.0 leaves the copied totals unchanged, so the fixed resource
                // pass is skipped.
                if (percentOfTakeOff != 1.0d)
                {
                    #region Fixed Resource Pay Quantity logic

                    //Let's see if any of my resources are fixed and prorated costs for pay quantities accordingly
                    //We will need the Cost Contributions for resource from the pass above, meanwhile,
                    //we will sum total the cost contributions and the pay billing cost contributions
                    double[] findFixedSums = null;
                    double[] findFixedSumsBilling = null;

                    if (CostSource.IsDetail)
                    {
                        bool isPayQuantitiesArrayGenerated = false;

                        foreach (Employment employment in ImmediateEmployments)
                        {
                            if (employment is ResourceEmployment && employment.CostDriver != null && employment.CostDriver.IsFixed)//we want only employment with fixed cost drivers
                            {
                                // The sum arrays are created once, on the first fixed resource
                                // employment, and every later fixed employment adds into the same
                                // arrays.
                                if (!isPayQuantitiesArrayGenerated)
                                {
                                    findFixedSums = CostCategoryManager.CreateCostsArray();
                                    findFixedSumsBilling = CostCategoryManager.CreateCostsArray();
                                }

                                //only calc cost contributions if pay and take off quantities are not zero
                                if (!IsPayQuantityZero && !IsTakeOffQuantityZero)
                                {
                                    employment.GetCostContribution(findFixedSums, true, false, null); //resources have cost drivers, percent of quantity category is passed in as true, percent of quantity is calculated in resource empl calcs
                                    employment.GetCostContribution(findFixedSumsBilling, true, true, null); //resources have cost drivers, percent of quantity category is passed in as true, percent of quantity is calculated in resource empl calcs
                                }

                                // This is set even when the contributions were skipped for a zero
                                // quantity. The arrays then stay zero and the plain proration
                                // still runs through the fixed branch.
                                isPayQuantitiesArrayGenerated = true;
                            }
                        }

                        //Yea .. there's a fixed resource employment, let's update the maintenance costs when needed
                        if (isPayQuantitiesArrayGenerated)
                        {
                            UpdateMaintenanceLaborEmploymentCosts();
                        }
                    }
                    //Finished with the Fixed Resource Pay Quantity logic

                    for (int i = 0; i < MaxNumberOfCategories; ++i)
                    {
                        if (findFixedSums != null)
                        {
                            // The fixed resource part stays whole and only the rest is prorated.
                            // For example, a total of 1000 with 200 fixed at 0.8 gives (1000 -
                            // 200) * 0.8 + 200 = 840, not 800.
                            mPayTotalCosts[i] = (mPayTotalCosts[i] - findFixedSums[i]) * percentOfTakeOff + findFixedSums[i];

                            mPayTotalCostsBilling[i] = (mPayTotalCostsBilling[i] - findFixedSumsBilling[i]) * percentOfTakeOff + findFixedSumsBilling[i];
                        }
                        else
                        {
                            // No fixed resource employment was found, so the whole category is
                            // prorated. For example, 1000 * 0.8 = 800.
                            mPayTotalCosts[i] = mPayTotalCosts[i] * percentOfTakeOff;
                            mPayTotalCostsBilling[i] = mPayTotalCostsBilling[i] * percentOfTakeOff;
                        }
                    }

                    #endregion
                }
                
                // The flag is cleared before the factory is notified, so a read of the pay costs
                // during HandleCostChanged sees them as clean and does not recalculate again.
                mPayCostsAreDirty = false;

                // The factory is not notified again while it is already handling a cost change.
                if (!mFactoryHandlingCostChanged)
                {
                    ((CostItemFactory)mFactory).HandleCostChanged(mJob, this);
                }
            }
        }
    }

        /// <summary>
        /// Calculates immediateCost, totalCosts, costsBilling, standardCostRate, totalCost, totalCostBilling, unitCost, 
        /// productionRate, timing stats, and the cost item specific properties through a virtual function.
        /// </summary>
        /// <remarks>
        /// Whenever we calculate costs we recaculate all these tier 2 and tier 3
        /// properties so that we can be assured they are up to date as soon as we are calculating costs
        /// and will be available immediately.
        /// </remarks>
        protected virtual void CalculateCosts()
        {
            // The cost flag is cleared first, so calls made during this pass do not start a second
            // cost calculation.
            mIsCostDirty = false;
            SetCostCalculatorsDirty();

            CalculateCanHaveHours();

            // Dirtiness cascades downward from here: unadjusted costs lead to immediate cost, then
            // total cost, then unit cost. A stage that recalculates marks every later stage dirty.
            if (mImmediateUnadjustedCostsAreDirty)	//Calculate the costs of the immediate children unless no resources were added or are non-zero
            {
                mImmediateCostIsDirty = true;
                mTotalCostIsDirty = true;	//if ImmediateCosts are dirty, then the TotalCost is dirty too. No need to do checks inside
                mUnitCostIsDirty = true;
                CalculateImmediateUnadjustedCosts();			//Fills mImmediateUnadjustedCosts and mStandardImmediateCostRate

                CalculateUnadjustedBillingRateCosts();
                mImmediateUnadjustedCostsAreDirty = false;
            }

            if (mImmediateCostIsDirty)
            {
                mTotalCostIsDirty = true;
                mUnitCostIsDirty = true;
                double immediateCost = 0.0d;

                // With a zero takeoff quantity the immediate cost stays 0 and the adjustments are
                // not added.
                if (!IsTakeOffQuantityZero)
                {
                    double[] immediateAfterExt = GetImmediateCosts();
                    double[] adjAmounts = GetAdjustmentAmounts();

                    // Only the child categories are summed, together with any adjustment amounts
                    // for each category.
                    foreach (int categoryIndex in CostCategoryManager.ChildCostCategoryIndices)
                    {
                        immediateCost += immediateAfterExt[categoryIndex];

                        if (adjAmounts != null)
                            immediateCost += adjAmounts[categoryIndex];
                    }
                }

                SetColumnValueDirect(ImmediateCostField, immediateCost);

                mImmediateCostIsDirty = false;
            }

            if (mTotalCostIsDirty) //Loop through all the children of this object and add their TotalCosts to ImmediateCosts and set the result to TotalCost.
            {
                mUnitCostIsDirty = true;
                mTotalCostsIsDirty = true;

                 // A dependent item has its by-cost-source values marked dirty whenever its total
                 // changes.
                 if (this is DependentCostItem)
                    ((DependentCostItem)this).SetByCostSourceDirty();

                double newTotalCost = ImmediateCost;

                // Child totals are added only for a detail cost source with a non-zero takeoff.
                // Otherwise the total is the immediate cost alone.
                if (!IsTakeOffQuantityZero && CostSource.IsDetail)
                {
                    foreach (CostItem childCostItem in ChildCostItemsToSummarize)
                    {
                        newTotalCost += childCostItem.TotalCost;
                    }
                }

                // SetTotalCost is called with false, then the per-category and billing totals and
                // the top-level categories are rebuilt from the new total.
                SetTotalCost(newTotalCost, false);
                mTotalCostIsDirty = false;
                CalculateTotalCosts();
                CalculateBillingRateTotalCosts();
                UpdateTopLevelCategoryCosts();
            }

            if (mUnitCostIsDirty) //If TotalCost = 0, UnitCost = 0, otherwise UnitCost = TotalCost/TakeOffQuantity;
            {
                // The unit cost is 0 when either the total or the takeoff is 0. For example, 5000
                // over a takeoff of 250 gives 20 per UM.
                SetColumnValueDirect(UnitCostField, ((TotalCost == 0.0d || TakeOffQuantity.Value == 0.0d) ? ZeroUnitQuantityObject : TotalCost / TakeOffQuantity), true);
                mUnitCostIsDirty = false;
            }

            // Production is requested on every cost pass, even when no cost stage was dirty.
            RequestUpdateProduction(false);
            UpdateHasPeriodCountMismatch();
        }

        #region calculated costs

        protected internal virtual UnitQuantity GetCalculatedUnitCost(CostSource costSource)
        {
            // There is one calculator per cost source. Each is created on first use and kept in
            // mCostCalculators.
            CostCalculator costCalculator = (CostCalculator)mCostCalculators[costSource];

            if (costCalculator == null)
            {
                costCalculator = new CostCalculator(this, costSource);
                mCostCalculators[costSource] = costCalculator;
            }

            return costCalculator.UnitCost;
        }
        #endregion

        #region Revenue Percent

        internal void SetRevenuePercent(double percent, bool alwaysCalcParent)
        {
            // The change and any parent recalculation run inside a single batch.
            using (BatchHelper batch = new BatchHelper(mJob, mFactory))
            {
                if (SetColumnValueDirect(RevenuePercentField, percent))
                {
                    // The parent is recalculated only when the value changed, and only from a leaf
                    // unless alwaysCalcParent is set.
                    if (alwaysCalcParent || IsLeaf)
                    {
                        // A parent whose own Parent is null is the summary item, and its revenue
                        // percent is never recalculated.
                        if (Parent != null && mParent.Parent != null)//don't calc revenue for Summary item
                            mParent.CalcRevenuePercent();
                    }
                }
            }
        }

        internal void CalcRevenuePercent()
        {
            double percent = 0d;
            if (PayItem != null) // if this is not adjustment summary item
            {
                // Only non-suspended children on the same pay item count. For example, children at
                // 30 and 45 give 75.
                foreach (CostItem childCI in Children)
                {
                    if (childCI.PayItemUID == PayItemUID && !childCI.IsSuspended)
                    {
                        percent += childCI.RevenuePercent;
                    }
                }
            }
            // The sum moves upward one level at a time and stops at a level whose value did not
            // change, or at the summary item.
            if (SetColumnValueDirect(RevenuePercentField, percent) && Parent != null && mParent.Parent != null)//if Parent is Summary don't calc percent
                mParent.CalcRevenuePercent();
        }

        #endregion Revenue Percent

        #region days/shifts/man/equip hours updating

        /// <summary>
        /// Gets or sets whether man and equipment count changes are deferred. Sets are nested;
        /// pending work runs once the last one is released.
        /// </summary>
        internal bool IgnoreManEquipCountChanged
        {
            get { return mIgnoreManEquipCountChanged; }
            set
            {
                // Sets are counted. For example, two sets of true need two sets of false before
                // the pending work runs. A false set with the count already at 0 does nothing.
                if (value)
                {
                    mIgnoreManEquipCountChangedLevel++;
                    mIgnoreManEquipCountChanged = true;
                }
                else if (!value && mIgnoreManEquipCountChangedLevel > 0)
                {
                    if (--mIgnoreManEquipCountChangedLevel == 0)
                    {
                        mIgnoreManEquipCountChanged = false;

                        // Pending work runs in this order: man count handling, then production,
                        // then the displayed counts.
                        if (mIsHandleManCountChangedPending)
                        {
                            HandleManCountChanged(false);
                            mIsHandleManCountChangedPending = false;
                        }

                        if (mIsUpdateProductionPending)
                        {
                            RequestUpdateProduction(true);
                        }

                        if (mIsUpdateDisplayedCountsPending)
                        {
                            UpdateDisplayedManAndEquipmentCount();
                        }
                    }
                }
            }
        }

        public void HandleManCountChanged(bool updateProduction)
        {
            // When days follow the man count, the hours are recalculated from the man hours.
            // Otherwise, only production is refreshed.
            if (ChangeDaysWhenManCountChanges)
            {
                if (!mIgnoreManEquipCountChanged)
                {
                    // The hours are the man hours over the duration count. For example, 40
                    // man-hours with a duration of 5 gives 8 hours. A zero duration leaves the
                    // hours unchanged.
                    if (ManHours > 0)
                    {
                        Count manHourPriority = ManCount;

                        if (manHourPriority.Duration != 0)
                        {
                            //We are about to call SetHours() which will eventually call Employment.UpdateHours();
                            //This SetHours() method factors the hours for each individual employment (depending on the priority), so we don't need to pass in manHourPriority
                            SetHours(ManHours / manHourPriority.Duration);
                        }
                    }

                    // This is set by a deferred call. When the deferral ends, the employment hours
                    // and CanHaveHours are refreshed in one employment batch.
                    if (mIsHandleManCountChangedPending)
                    {
                        using (new BatchHelper(mJob, EmploymentFactory.GetFactory()))
                        {
                            //The man hours were potentially changed for all the mans because they were set to 0. Update the hours
                            UpdateEmploymentHours();

                            CalculateCanHaveHours();
                        }
                        mIsHandleManCountChangedPending = false;
                        return;
                    }
                }
                else
                {
                    //The count changes are ignored for now; they are handled once they are no longer ignored.
                    mIsHandleManCountChangedPending = true;
                    return;
                }
            }
            else if (updateProduction)
            {
                if (!mIgnoreManEquipCountChanged)
                {
                    RequestUpdateProduction(true);
				}
                else
                {
                    // The production update is recorded and replayed when the last hold is
                    // released.
                    mIsUpdateProductionPending = true;
                }
            }
        }

        public void HandleEquipmentCountChanged(bool updateProduction)
        {
            if (updateProduction)
            {
                if (!mIgnoreManEquipCountChanged)
                {
                    RequestUpdateProduction(true);
                }
                else
                {
                    mIsUpdateProductionPending = true;
                }
            }
        }

        private void SetWageScale(int index, double newValue)
        {
            // The current scales are taken before the change, so the undo request below stores the
            // old values.
            double[] wageScales = new double[]{ DefaultScale1Composite, DefaultScale2Composite, DefaultScale3Composite };

            // The undo step is recorded only for a column change request that is not itself an
            // undo.
            if (BusinessObjectFactory.CurrentColumnChangeRequest != null && BusinessObjectFactory.CurrentColumnChangeRequest.UndoOfRequestUID == Guid.Empty)
            {
                mFactory.OnUndoCustomWorkRequest(mJob, BusinessObjectFactory.CurrentRequest.UID, 
                    BusinessObjectFactory.GetWorkRequest(new Job[] { mJob }, this, "SetWageScales", false, true, false, false, "Undo setting Wage Scales on " + this,
                        null, new object[] { wageScales }));
            }

            // An index outside 0 to 2 changes no value, but the scales are still validated and
            // reapplied.
            if (index >= 0 && index < 3)
                wageScales[index] = newValue;

            JobValidationUtilities.ValidateWageScale(index, wageScales);
            SetWageScales(index, wageScales);
        }

        protected internal void SetWageScales(double[] wageScales)
        {
            // An index of -1 is passed through to each employment's SetScaleComposites.
            SetWageScales(-1, wageScales);
        }

        private void SetWageScales(int index, double[] wageScales)
        {
            // Only an array of exactly three scales is applied. Anything else, including null, is
            // ignored.
            if (wageScales != null && wageScales.Length == 3)
            {
                using (new BatchHelper(mJob, EmploymentFactory.GetFactory()))
                {
                    // The employments are collected before the scale columns change.
                    IEnumerable<Employment> employments = GetNonDeltaEmployments();

                    SetColumnValueDirect(DefaultScale1CompositeField, wageScales[0]);
                    SetColumnValueDirect(DefaultScale2CompositeField, wageScales[1]);
                    SetColumnValueDirect(DefaultScale3CompositeField, wageScales[2]);

                    foreach (Employment employment in employments)
                        employment.SetScaleComposites(index, wageScales);

                    // In a maintenance shift arrangement job each immediate employment also
                    // refreshes its maintenance labor setup after the new scales are in place.
                    if (mJob.IsMaintenanceShiftArrangementsCostItem)
                    {
                        foreach (Employment employment in ImmediateEmployments)
                        {
                            employment.UpdateMaintenanceLaborSetup(); //this is made to get the effect that SetWageScale() fires off 'Work Actions | Recalculate Contractor Hourly Rates'
                        }
                    }

                    UpdateIsDelta();
                }
            }
        }

        public ArrayList AssemblyEmployments
        {
            get
            {
                ArrayList allEmployments = new ArrayList(this.Employments);

                for (int i = 0; i < allEmployments.Count; i++)
                {
                    if (!(allEmployments[i] is AssemblyEmployment))
                    {
                        // The index is stepped back after each removal, so the element that shifts
                        // into the removed slot is still checked.
                        allEmployments.RemoveAt(i--);
                    }
                }

                return allEmployments;
            }
        }

        public ArrayList Employments
        {
            get
            {
                // A fresh list is fetched from the employment factory on every read.
                return ((EmploymentFactory)(EmploymentFactory.GetFactory())).GetBusinessObjects(mJob, "CostItemUID", UID);
            }
        }

        public bool HasEmployments
        {
            get
            {
                return Employments.Count > 0;
            }
        }

        public ArrayList ImmediateEmployments
        {
            get
            {
                return EmploymentFactory.GetFactory().GetEmployments(mJob, this, null);
            }
        }

        public List<Employment> GetImmediateVisibleEmployments(bool sort)
        {
            return this.GetEmployments(true, true, sort);
        }

        public List<Employment> GetEmployments(bool immediateOnly, bool visibleOnly, bool sort)
        {
            var employments =
                (immediateOnly ? ImmediateEmployments : Employments)
                .OfType<Employment>()
                .Where(e => !visibleOnly || (!e.IsDependentEmployment))
                .ToList();
            
            if (sort)
                employments.Sort((e1, e2) => e1.CompareTo(e2));

            return employments;
        }

        /// <summary>
        /// Recalculates the days, shifts, hours and their per-UM rates, either summarized from the
        /// children or derived from the hours and the man and equipment counts.
        /// </summary>
        protected virtual void UpdateProduction()
        {
            // All column writes below happen inside one edit, which ends before the employments
            // are updated.
            base.BeginEdit();

            // The request flag is cleared first, so a production request made during this pass is
            // recorded again.
            mIsUpdateProductionRequested = false;

            //summarize all the values available - if there are no children, set them to the default values
            double days; //Work days
            double shifts;
            double manHours; //Standard + non-duration, but these are the summarized values
            double equipHours; //Standard + non-duration, but these are the summarized values
            double hours;
            double hoursQty = 0L;
            double manHoursQty = 0L;
            double equipHoursQty = 0L;
            double hoursSummary;
            double manHoursSummary; //non-duration + standard
            double equipHoursSummary; //non-duration + standard
            double daysQty = 0L;
            double shiftsQty = 0L;
            double daysSummary;
            double shiftsSummary;
            double hoursFactored;
            double daysFactored;
            double shiftsFactored;
            double manHoursFactored;
            double equipHoursFactored;
            double manHoursMaintenance;
            double manHoursSummaryWithMaintenance;

            // When any children are present, the values come only from children. Own hours and
            // counts are not used in that case.
            CostItem[] childrenToSummarize = ChildCostItemsToSummarize.ToArray();

            // only detail, non-suspended children are summarized
            if (childrenToSummarize.Length > 0)
            {
                days = 0L;
                shifts = 0L;
                manHours = 0L;
                equipHours = 0L;
                hours = 0L;
                hoursQty = 0L;
                manHoursQty = 0L;
                equipHoursQty = 0L;
                hoursSummary = 0L;
                manHoursSummary = 0L;
                equipHoursSummary = 0L;
                daysQty = 0L;
                shiftsQty = 0L;
                daysSummary = 0L;
                shiftsSummary = 0L;
                hoursFactored = 0L;
                daysFactored = 0L;
                shiftsFactored = 0L;
                manHoursFactored = 0L;
                equipHoursFactored = 0L;
                manHoursMaintenance = 0L;
                manHoursSummaryWithMaintenance = 0L;

                foreach (CostItem ci in childrenToSummarize)
                {
                    // Suspended children, and children without a detail cost source, add nothing.
                    if (!ci.IsSuspended && ci.CostSource.IsDetail)
                    {
                        hours += ci.Hours;
                        manHours += ci.ManHours;
                        equipHours += ci.EquipHours;
                        hoursQty += ci.HoursQuantity;
                        manHoursQty += ci.ManHoursQuantity;
                        equipHoursQty += ci.EquipHoursQuantity;
                        hoursSummary += ci.HoursSummary;
                        manHoursSummary += ci.ManHoursSummary;
                        equipHoursSummary += ci.EquipHoursSummary;

                        days += ci.Days;
                        shifts += ci.Shifts;
                        daysQty += ci.DaysQuantity;
                        shiftsQty += ci.ShiftsQuantity;
                        daysSummary += ci.DaysSummary;
                        shiftsSummary += ci.ShiftsSummary;
                        hoursFactored += ci.HoursFactored;
                        daysFactored += ci.DaysFactored;
                        shiftsFactored += ci.ShiftsFactored;
                        manHoursFactored += ci.ManHoursFactored;
                        equipHoursFactored += ci.EquipHoursFactored;
                        manHoursMaintenance += ci.ManHoursMaintenance;
                        manHoursSummaryWithMaintenance += ci.ManHoursSummaryWithMaintenance;
                    }
                }

                // In the summary case only the hours are written here. Everything else is written
                // in the shared block below.
                SetColumnValueDirect(HoursField, GetGoodValue(hours));
            }
            else
            {
                #region get relevant data

                // get the ctor values to use in calculations
                var hoursPerShift = HoursPerShift;
                var shiftsPerDay = ShiftsPerDay;
                var manCount = ManCount;
                var equipCount = EquipmentCount;

                //get the base value to work with
                hours = Hours;

                // The saved rate is taken from the hours before any reset for CanHaveHours.
                if (hours != 0 && !IsTakeOffQuantityZero)
                {
                    SavedUMPerHour = GetGoodValue(
                        TakeOffQuantity / hours
                    );
                }

                //if we can't have hours, set the hours back to 0
                if (hours != 0 && !CanHaveHours)
                {
                    hours = 0L;
                    SetColumnValueDirect(HoursField, hours);
                }

                //calculate the man and equip hours
                manHours = hours * manCount.Duration;
                equipHours = hours * equipCount.Duration;

                //calculate the days and shifts
                days = hours / hoursPerShift / shiftsPerDay;
                shifts = shiftsPerDay * days;

                //factored values
                hoursFactored = hours * ManHourFactorComposite;
                // The factored man and equipment hours come from the counts' own totals, not from
                // hours times the factor.
                manHoursFactored = manCount.TotalHours;
                equipHoursFactored = equipCount.TotalHours;

                daysFactored = days * ManHourFactorComposite;
                shiftsFactored = shifts * ManHourFactorComposite;

                // With a zero takeoff the quantity-based values stay 0.
                if (!IsTakeOffQuantityZero)
                {
                    //calculate the values based upon quantity/time units
                    manHoursQty = manCount.NonDurationHours;
                    equipHoursQty = equipCount.NonDurationHours;
                    // The quantity-driven hours are the longer of the man and equipment
                    // non-duration hours, not their sum.
                    hoursQty = Math.Max(manCount.NonDurationMaxHours, equipCount.NonDurationMaxHours);
                    daysQty = hoursQty / hoursPerShift / shiftsPerDay;
                    shiftsQty = shiftsPerDay * daysQty;
                }

                //hours summarized
                hoursSummary = GetGoodValue(Math.Max(hoursFactored, hoursQty));
                manHoursSummary = manHoursFactored + manHoursQty;
                equipHoursSummary = equipHoursFactored + equipHoursQty;

                //days,shifts summarized
                daysSummary = hoursSummary / hoursPerShift / shiftsPerDay;
                shiftsSummary = shiftsPerDay * daysSummary;

                var manCountMaint = ManCountMaintenance;
                // The maintenance man-hours add the duration part, which is hours times count, to
                // the non-duration hours.
                manHoursMaintenance = hours * manCountMaint.Duration + manCountMaint.NonDurationHours;
                manHoursSummaryWithMaintenance = manHoursSummary + manHoursMaintenance;

                #endregion
            }

            #region set values

            SetColumnValueDirect(DaysField, GetGoodValue(days));

            // Plug days are reset here unless the schedule uses plug days.
            if (!SchedulePlugDays)
                ResetPlugDays();

            SetColumnValueDirect(ShiftsField, GetGoodValue(shifts));
            SetColumnValueDirect(ManHoursField, GetGoodValue(manHours));
            SetColumnValueDirect(EquipHoursField, GetGoodValue(equipHours));
            // Each rate divides by the takeoff or by a time value. Every result goes through
            // GetGoodValue before it is stored.
            SetColumnValueDirect(HoursPerUMField, GetGoodValue(hours / TakeOffQuantity));
            SetColumnValueDirect(UMPerDayField, GetGoodValue(TakeOffQuantity / days));
            SetColumnValueDirect(UMPerShiftField, GetGoodValue(TakeOffQuantity / shifts));
            SetColumnValueDirect(UMPerHourField, GetGoodValue(TakeOffQuantity / hours));
            SetColumnValueDirect(DaysPerUMField, GetGoodValue(days / TakeOffQuantity));
            SetColumnValueDirect(ShiftsPerUMField, GetGoodValue(shifts / TakeOffQuantity));
            SetColumnValueDirect(UMPerManHourField, GetGoodValue(TakeOffQuantity / manHours));
            SetColumnValueDirect(UMPerEquipHourField, GetGoodValue(TakeOffQuantity / equipHours));
            SetColumnValueDirect(ManHoursPerUMField, GetGoodValue(manHours / TakeOffQuantity));
            SetColumnValueDirect(EquipHoursPerUMField, GetGoodValue(equipHours / TakeOffQuantity));
            SetColumnValueDirect("WorkHoursPerDay", GetGoodValue(hours / days));
            SetColumnValueDirect(DaysFactoredField, GetGoodValue(daysFactored));
            SetColumnValueDirect(ShiftsFactoredField, GetGoodValue(shiftsFactored));
            SetColumnValueDirect(HoursFactoredField, GetGoodValue(hoursFactored));
            SetColumnValueDirect(ManHoursFactoredField, GetGoodValue(manHoursFactored));
            SetColumnValueDirect(EquipHoursFactoredField, GetGoodValue(equipHoursFactored));
            SetColumnValueDirect(DaysPerUMFactoredField, GetGoodValue(daysFactored / TakeOffQuantity));
            SetColumnValueDirect(EquipHoursPerUMFactoredField, GetGoodValue(equipHoursFactored / TakeOffQuantity));
            SetColumnValueDirect(HoursPerUMFactoredField, GetGoodValue(hoursFactored / TakeOffQuantity));
            SetColumnValueDirect(ManHoursPerUMFactoredField, GetGoodValue(manHoursFactored / TakeOffQuantity));
            SetColumnValueDirect(ShiftsPerUMFactoredField, GetGoodValue(shiftsFactored / TakeOffQuantity));
            SetColumnValueDirect(UMPerDayFactoredField, GetGoodValue(TakeOffQuantity / daysFactored));
            SetColumnValueDirect(UMPerEquipHourFactoredField, GetGoodValue(TakeOffQuantity / equipHoursFactored));
            SetColumnValueDirect(UMPerHourFactoredField, GetGoodValue(TakeOffQuantity / hoursFactored));
            SetColumnValueDirect(UMPerManHourFactoredField, GetGoodValue(TakeOffQuantity / manHoursFactored));
            SetColumnValueDirect(UMPerShiftFactoredField, GetGoodValue(TakeOffQuantity / shiftsFactored));
            SetColumnValueDirect(DaysQuantityField, GetGoodValue(daysQty));
            SetColumnValueDirect(ShiftsQuantityField, GetGoodValue(shiftsQty));
            SetColumnValueDirect(HoursQuantityField, GetGoodValue(hoursQty));
            SetColumnValueDirect(ManHoursQuantityField, GetGoodValue(manHoursQty));
            SetColumnValueDirect(EquipHoursQuantityField, GetGoodValue(equipHoursQty));
            SetColumnValueDirect(DaysPerUMQuantityField, GetGoodValue(daysQty / TakeOffQuantity));
            SetColumnValueDirect(EquipHoursPerUMQuantityField, GetGoodValue(equipHoursQty / TakeOffQuantity));
            SetColumnValueDirect(HoursPerUMQuantityField, GetGoodValue(hoursQty / TakeOffQuantity));
            SetColumnValueDirect(ManHoursPerUMQuantityField, GetGoodValue(manHoursQty / TakeOffQuantity));
            SetColumnValueDirect(ShiftsPerUMQuantityField, GetGoodValue(shiftsQty / TakeOffQuantity));
            SetColumnValueDirect(UMPerDayQuantityField, GetGoodValue(TakeOffQuantity / daysQty));
            SetColumnValueDirect(UMPerEquipHourQuantityField, GetGoodValue(TakeOffQuantity / equipHoursQty));
            SetColumnValueDirect(UMPerHourQuantityField, GetGoodValue(TakeOffQuantity / hoursQty));
            SetColumnValueDirect(UMPerManHourQuantityField, GetGoodValue(TakeOffQuantity / manHoursQty));
            SetColumnValueDirect(UMPerShiftQuantityField, GetGoodValue(TakeOffQuantity / shiftsQty));
            SetColumnValueDirect(DaysSummaryField, GetGoodValue(daysSummary));
            SetColumnValueDirect(ShiftsSummaryField, GetGoodValue(shiftsSummary));
            SetColumnValueDirect(HoursSummaryField, GetGoodValue(hoursSummary));
            SetColumnValueDirect(ManHoursSummaryField, GetGoodValue(manHoursSummary));
            SetColumnValueDirect(EquipHoursSummaryField, GetGoodValue(equipHoursSummary));
            SetColumnValueDirect(DaysPerUMSummaryField, GetGoodValue(daysSummary / TakeOffQuantity));
            SetColumnValueDirect(EquipHoursPerUMSummaryField, GetGoodValue(equipHoursSummary / TakeOffQuantity));
            SetColumnValueDirect(HoursPerUMSummaryField, GetGoodValue(hoursSummary / TakeOffQuantity));
            SetColumnValueDirect(ManHoursPerUMSummaryField, GetGoodValue(manHoursSummary / TakeOffQuantity));
            SetColumnValueDirect(ShiftsPerUMSummaryField, GetGoodValue(shiftsSummary / TakeOffQuantity));
            SetColumnValueDirect(UMPerDaySummaryField, GetGoodValue(TakeOffQuantity / daysSummary));
            SetColumnValueDirect(UMPerEquipHourSummaryField, GetGoodValue(TakeOffQuantity / equipHoursSummary));
            SetColumnValueDirect(UMPerHourSummaryField, GetGoodValue(TakeOffQuantity / hoursSummary));
            SetColumnValueDirect(UMPerManHourSummaryField, GetGoodValue(TakeOffQuantity / manHoursSummary));
            SetColumnValueDirect(UMPerShiftSummaryField, GetGoodValue(TakeOffQuantity / shiftsSummary));
            SetColumnValueDirect(ManHoursMaintenanceField, GetGoodValue(manHoursMaintenance));
            SetColumnValueDirect(ManHoursSummaryWithMaintenanceField, GetGoodValue(manHoursSummaryWithMaintenance));

            #endregion

            base.EndEdit();

            // The assembly employments' resource utilization counts are refreshed only after the
            // production values are final.
            using (new BatchHelper(mJob, EmploymentFactory.GetFactory()))
            {
                foreach (AssemblyEmployment employment in EmploymentFactory.GetFactory().GetBusinessObjects(mJob, "CostItemUID", UID).OfType<AssemblyEmployment>())
                    employment.UpdateResourceUtilizationCount();
            }

            // This clears any production update deferred by IgnoreManEquipCountChanged.
            mIsUpdateProductionPending = false;
        }

        /// <summary>
        /// Does the cost item have children that are scheduled
        /// </summary>
        public bool IsScheduleLeaf
        {
            get
            {
                return IsScheduled && IsScheduleTerminal;
            }
        }

        [DatabaseColumn(IsScheduleRolledUpField, SqlDbType.Bit, 1, IsDisplayedInLookUpEdit = false, HumanReadableIndex = 44.01f)]
        public bool IsScheduleRolledUp
        {
            get
            {
                return GetColumnBool(IsScheduleRolledUpField);
            }
            set
            {
                // Everything that follows runs only when the stored flag actually changed.
                if (SetColumnValueDirect(IsScheduleRolledUpField, value))
                {
                    // notify any OBs of a change to the PlugDays on YES change, because we will auto calc it in that case
                    OnBusinessObjectUpdated(PlugDaysField, PlugDays, PlugDays, true);
                    // The current IsScheduled value is reapplied so that the schedule state of
                    // this item and its children follows the new roll-up state.
                    SetIsScheduled(-1, IsScheduled, false, true);

                    if (IsPlugDaysAutoCalculated)
                        ResetPlugDays();

                    CalcIsScheduleWBS();
                    RefreshUsePeriodQuantitiesEnabled();
                }
            }
        }

        [DatabaseColumn(IsScheduledField, SqlDbType.Bit, 1, IsDisplayedInLookUpEdit = false, HumanReadableIndex = 44.00f)]
        public bool IsScheduled
        {
            get
            {
                return GetColumnBool(IsScheduledField);
            }
            set
            {
                SetIsScheduled(-1, value, true, true);
            }
        }

        public bool IsSuspendedInSchedule
        {
            get
            {
                // An item counts as suspended in the schedule when it is suspended and the job
                // does not schedule suspended items, or when its parent's cost source is not
                // detail.
                return (IsSuspended && !(mJob.GetIsScheduleSuspendedItems())) || ((Parent != null) && (!((CostItem)Parent).CostSource.IsDetail));
            }
        }

        internal void SetIsScheduled(int scheduleAtLevel, bool isScheduled, bool updateSiblings, bool updateChildren)
        {
            // default to TRUE if in rolled up state
            // Note: there are two places to check in this method if this init logic changes
            bool isRootInSchedule = IsScheduleRolledUp;
            bool suspended = this.IsSuspendedInSchedule;

            // default to FALSE if we're SUSPENDED (or subordinate to suspended item)
            if (isScheduled)
            {
                // Suspended items and items that are not CBS items are never scheduled, whatever
                // value is requested.
                if (suspended || !IsCBSItem)
                    isScheduled = false;
            }

            // don't update siblings if we are scheduled AND we're SUSPENDED - the only way
            // updateSialblings would be true here is if we were manually setting the value of the
            // IsScheduled column.  Now, if we try and set an item that is suspended and
            // part of the level two rollups as IsScheduled = TRUE, then all of the level
            // two items WOULD be set, which is wrong.  Suspended is a special case in maual
            // mode.
            if (suspended)
                updateSiblings = false;

            // A value of -1 means no rolled-up ancestor is given. Otherwise, it is the level of
            // the item the schedule rolls up to.
            if (scheduleAtLevel != -1)
            {
                //default to false in rolled up state
                int level = Level;

                //isRootInSchedule is only TRUE when this level is the same as the scheduleAtLevel
                //otherwise, this item was selected in the schedule and rolled up, so after toggling to
                //manual, all the items would never be reset for scheduling and we wouldn't know which items to return
                //The root (where the toggle takes place) is the only item that will be not rolled up after the toggle
                isRootInSchedule = (level == scheduleAtLevel);

                //check for mismatch between parent/child rolled up state
                if (isScheduled && level > scheduleAtLevel)
                {
                    isScheduled = false;
                }
            }

            if (!IsCBSItem)
            {
                isRootInSchedule = false;
            }
            else if (!isScheduled && isRootInSchedule && this.GetParentScheduleRolledUpTo() != null)
                isRootInSchedule = false;

            bool rolledUpValChanged = SetColumnValueDirect(IsScheduleRolledUpField, isRootInSchedule);

            if (rolledUpValChanged)
            {
                CalcIsScheduleWBS();
            }

            bool scheduledValChanged = (IsScheduled != isScheduled);

            if (scheduledValChanged)
            {
                BeginEdit();
                SetColumnValueDirect(IsScheduledField, isScheduled);

                if (mJob.IsManualSchedule)
                {
                    foreach (string dateColumnName in CostItemFactory.GetFactory().ScheduleDateColumnNames)
                    {
                        DateTime columnValue = GetColumnDateTime(dateColumnName);
                        // In a manual schedule the dates are reported as updated, with the same
                        // old and new values, so observers redraw them.
                        OnBusinessObjectUpdated(dateColumnName, columnValue, columnValue, true);
                    }
                }

                if (IsScheduled)
                {
                    SchedulePlugDaysIfNeeded();
                    ShowNegativeDurationScheduleWarningIfNeeded();
                }

                EndEdit();
            }

            // This runs on every unscheduled call, whether or not the value changed. It clears the
            // schedule dates.
            if (!isScheduled)
            {
                SchedulePlugDaysIfNeeded();

                ResetScheduleDates();
            }

            if (updateSiblings)
            {
                CostItem parent = (CostItem)Parent;

                // When the parent is the root, which has no parent of its own, the siblings are
                // left alone.
                if (parent != null && parent.Parent != null)
                {
                    foreach (CostItem child in parent.ChildCostItems)
                    {
                        // always push false here cause we want to search hierarchy from bottom up
                        child.SetIsScheduled(scheduleAtLevel, isScheduled, false, true);
                    }
                }
            }

            if (updateChildren)
            {
                foreach (CostItem child in ChildCostItems)
                {
                    // Under a roll-up root the children are unscheduled, because the root item
                    // stands for them in the schedule.
                    child.SetIsScheduled(scheduleAtLevel, (isRootInSchedule) ? false : isScheduled,
                        false, true);
                }
            }

            // Plug days are reset after the children are updated, so the auto-calculated value
            // uses the new child states.
            if (rolledUpValChanged && IsPlugDaysAutoCalculated)
                ResetPlugDays();

            if (scheduledValChanged || rolledUpValChanged)
            {
                // Schedule IDs are checked again for this item and, when scheduling changed, for
                // its parent.
                ValidateScheduleID();

                if (scheduledValChanged)
                {
                    CostItem parent = (CostItem)Parent;

                    if (parent != null)
                        parent.ValidateScheduleID();
                }
            }

            UpdateEmploymentPeriodDerivedValues();
        }

        private void ShowNegativeDurationScheduleWarningIfNeeded()
        {
            if (UIHelper.IsUserInteractionAllowed && IsScheduled && !IsSuspended)
            {
                // Get the duration of the record multiplied by man hour factor composite.
                 double duration = ManHourFactorComposite * (SchedulePlugDays ? PlugDays : Days);

                // If the Value is less than zero and the record is scheduled and user interaction is allowed, show a balloon tip
                if (duration < 0)
                {
                    UserInterface.BubbleHelp.Show("NDBHSchedulePlugDaysNegativeDuration", UIContent.CostItemBubbleHelpScheduleNegativeDuration);
                }
            }
        }

        internal void UpdateIsScheduled()
        {
            // While suppressed, the scheduled state is not derived from the parents at all.
            if (mIsUpdateIsScheduledSuppressed)
                return;

            CostItem parent = (CostItem)Parent;

            // The root item has no parent and is never updated here.
            if (parent != null)
            {
                CostItem rootCostItem = CostItemFactory.GetFactory().GetRootCostItem(mJob);
                int scheduleAtLevel = -1;
                // Only a direct child of the root keeps its own IsScheduled value. Deeper items
                // start from false.
                bool isScheduled = (ReferenceEquals(parent, rootCostItem) && IsScheduled);
                bool isScheduleRolledUpInParent;
                CostItem rolledUpTo = GetParentScheduleRolledUpTo(parent, out isScheduleRolledUpInParent);

                if (rolledUpTo != null)
                    scheduleAtLevel = rolledUpTo.Level;

                // When any ancestor below the root is scheduled, the item starts as scheduled.
                // SetIsScheduled then clears this below a rolled-up level.
                if (isScheduleRolledUpInParent)
                    isScheduled = true;

                SetIsScheduled(scheduleAtLevel, isScheduled, false, true);
            }
        }

        public CostItem GetLevelOneParentCostItem()
        {
            // The level-one parent is looked up by the WBS prefix before the first dot. For
            // example, "3.2.1" gives "3". A code without a dot is itself level one, so its direct
            // parent is returned.
            int firstDotIndex = WbsCode.IndexOf('.');

            if (firstDotIndex < 0)
            {
                return Parent as CostItem;
            }
            else
            {
                return CostItemFactory.GetFactory().GetCostItem(mJob, WbsCode.Substring(0, firstDotIndex));
            }
        }

        /// <summary>
        /// Find the parent cost item that has the yes ScheduleRolledUp flag set and return it
        /// </summary>
        /// <returns></returns>
        public CostItem GetParentScheduleRolledUpTo()
        {
            bool ignore;
            return GetParentScheduleRolledUpTo(Parent as CostItem, out ignore);
        }

        public CostItem GetParentScheduleRolledUpTo(CostItem parent, out bool isAnyParentScheduled)
        {
            isAnyParentScheduled = false;
            CostItem rolledUpParent = null;

            // The walk stops at the item with WBS code "0" and never checks it for the roll-up
            // flag.
            while (parent != null && parent.WbsCode != "0")
            {
                // The out flag reports a scheduled ancestor met before the first rolled-up one, or
                // on the whole chain when none is rolled up.
                if (parent.IsScheduled)
                    isAnyParentScheduled = true;

                if (parent.IsScheduleRolledUp)
                {
                    rolledUpParent = parent;
                    break;
                }

                parent = (CostItem)parent.Parent;
            }

            return rolledUpParent;
        }

        /// <summary>
        /// Returns TRUE when the user has not toggled the RolledUp = NO and user setting IsScheduleRollUpPlugDaysAutoCalculate is TRUE
        /// </summary>
        public bool IsPlugDaysAutoCalculated
        {
            get
            {
                // Leaves are never auto-calculated. Otherwise, the job setting must be on and this
                // item or an ancestor must be rolled up.
                return !IsLeaf && mJob.IsScheduleRollUpPlugDaysAutoCalculate && (this.IsScheduleRolledUp || this.GetParentScheduleRolledUpTo() != null);
            }
        }

        private void ResetPlugDaysOnParentIfNeeded()
        {
            CostItem parent = (CostItem)this.Parent;

            // Reset the parent's PlugDays when they are calculated automatically
            if (parent != null && parent.IsPlugDaysAutoCalculated)
                parent.ResetPlugDays();
        }

        #endregion
    }
}
