/*
 * Keeps a cost item's quantity, unit-of-measure, currency and cost-curve columns, and spreads each
 * change to the objects that depend on it. Setters write through SetColumnValueDirect and, usually
 * only when the value changed, update employments, the owning pay item, adjustments, plugs, child
 * items and the quantity-flag warning. Most of this runs inside BatchHelper scopes over the
 * employment or pay item factories. TakeOffQuantity is the main path: its setter reads two stored
 * user responses and calls the widest SetTakeOffQuantity overload. That overload rescales hours,
 * employments and fixed adjustments by the new/old ratio, or divides plug values, then refreshes
 * pay quantity, children, account quantity, the flag warning and suspension. Flag-warning work
 * climbs the parent chain and is handed to the factory while a batch is in progress.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Collections;

using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.ResourceServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices
{
	public partial class CostItem : BusinessObject, ICostItem, IQuoteable, ITrackable, IComparable, JobServices.GUI.ICollapsibleItem,
        JobServices.BenchmarkServices.IBenchmarkedObject, JobServices.BenchmarkServices.IBenchmarkObjectSettings, IAlternateItem, IAccountUtilizationCostItem,
        Parametric.ICostItemAssemblyComponent, Parametric.ICostItemAssemblyEmploymentComponent, IQuantityRollUpItem
    {
        #region Properties - Data Columns

        /// <summary>
        /// Changing the default curve moves some employments to the new curve, inside an employment
        /// batch. Employments that have their own curve or a matching resource curve are left
        /// alone.
        /// </summary>
        [DatabaseColumn("DefaultCostCurveUID", SqlDbType.UniqueIdentifier, 16,
            FactoryName = "TalvoNix.ResourceServices.CostCurveFactory", IsNullAllowed = false,
            IsDisplayedInLookUpEdit = false,
            HumanReadableIndex = 35)]
        public Guid DefaultCostCurveUID
        {
            get => GetColumnGuid("DefaultCostCurveUID");
            set
            {
                // The picks must be made before the column is written, because the test on the
                // next lines compares against the old default.
                ArrayList employmentsToRetarget = Employments;

                ArrayList deferredEmployments = new ArrayList();
                foreach (Employment employment in employmentsToRetarget)
                {
                    // An employment qualifies if it is not a delta, or if its curve still equals
                    // the old default. It must also have no resource, a resource with no curve, or
                    // a curve that differs from its resource's curve.
                    if (!employment.IsDelta || employment.CostCurveUID == DefaultCostCurveUID)
                    {
                        if (employment.Resource == null || employment.Resource.CostCurveUID == Guid.Empty ||
                            employment.CostCurveUID != employment.Resource.CostCurveUID)
                        {
                            deferredEmployments.Add(employment);
                        }
                    }
                }

                // The column is written only after the old value has been used to choose which
                // employments to move.
                SetColumnValueDirect("DefaultCostCurveUID", ConvertGuid(value));

                // The chosen employments are a subset of all employments, so this block runs
                // whenever the item has any employments at all, even if none are moved.
                if (deferredEmployments.Count > 0 || employmentsToRetarget.Count > 0)
                {
                    using (new BatchHelper(mJob, new[] { EmploymentFactory.GetFactory() }))
                    {
                        foreach (Employment employment in deferredEmployments)
                            employment.CostCurveUID = value;
                        // UpdateIsDelta is called inside the batch, after the retargeting, so
                        // delta state reflects the new curves.
                        UpdateIsDelta();
                    }
                }
            }
        }

        /// <summary>
        /// Only a real change to the override does anything. Each employment then refreshes its
        /// workers comp values and costs are marked dirty, all inside one employment batch.
        /// </summary>
        [DatabaseColumn("WorkersCompOverrideUID", SqlDbType.UniqueIdentifier, 16,
            FactoryName = "TalvoNix.ResourceServices.WorkersCompOverrideFactory", IsDisplayedInLookUpEdit = false,
            HumanReadableIndex = 35.1f)]
        public Guid WorkersCompOverrideUID
        {
            get
            {
                return GetColumnGuid("WorkersCompOverrideUID");
            }
            set
            {
                if (SetColumnValueDirect("WorkersCompOverrideUID", ConvertGuid(value)))
                {
                    ArrayList employments = Employments;
                    if (employments.Count > 0)
                    {
                        using (new BatchHelper(mJob, new[] { EmploymentFactory.GetFactory() }))
                        {
                            foreach (Employment employment in employments)
                                employment.RefreshWorkersCompValues();
                            SetCostsDirty();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the default cost curve of this cost item.
        /// </summary>
        public CostCurve DefaultCostCurve
        {
            // An empty UID maps to null, and setting null stores Guid.Empty. Both directions go
            // through DefaultCostCurveUID, so its retargeting also runs.
            get
            {
                if (DefaultCostCurveUID == Guid.Empty)
                    return null;
                return CostCurveFactory.GetFactory().GetCostCurve(mJob, DefaultCostCurveUID);
            }
            set
            {
                if (value == null)
                    DefaultCostCurveUID = Guid.Empty;
                else
                    DefaultCostCurveUID = value.UID;
            }
        }

        /// <summary>
        /// The grid shows this column as read-only. A changed value from code marks pay costs dirty
        /// and recalculates them right away.
        /// </summary>
        [DatabaseColumn("PayQuantity", SqlDbType.Float, 8, HumanReadableIndex = 22, IsReadOnly = true,
            DecimalPrecision = UserInterface.DecimalPrecision.Average, IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("PayQuantity", ViewDependency.UnitOfMeasure)]
        public Quantity PayQuantity
        {
            get => GetColumnQuantity("PayQuantity");
            set
            {
                if (SetColumnValueDirect("PayQuantity", value))
                {
                    mPayCostsAreDirty = true;
                    CalculatePayCosts(false);
                }
            }
        }

        [DatabaseColumn("ChangeDaysWhenManCountChanges", SqlDbType.Bit, 1)]
        public bool ChangeDaysWhenManCountChanges
        {
            get
            {
                return GetColumnBool("ChangeDaysWhenManCountChanges");
            }
            set
            {
                SetColumnValueDirect("ChangeDaysWhenManCountChanges", value);
            }
        }

        /// <summary>
        /// SecondaryQuantity gets its unit from the secondary unit provider, not the item's primary
        /// unit. Every other column uses the base lookup.
        /// </summary>
        public override BusinessObject GetUnitOfMeasureProvider(string columnName)
        {
            return columnName == "SecondaryQuantity" ? mSecondaryUmProvider : base.GetUnitOfMeasureProvider(columnName);
        }

        public SecondaryUnit SecondaryUmProvider => mSecondaryUmProvider;

        /// <summary>
        /// The secondary unit column has its own alternate unit column. Every other name falls
        /// through to the base lookup.
        /// </summary>
        public override Guid GetAlternateUnitOfMeasureUID(string unitOfMeasureColumnName)
        {
            switch (unitOfMeasureColumnName)
            {
                case "SecondaryUnitOfMeasureUID":
                    return AlternateSecondaryUnitOfMeasureUID;
            }

            return base.GetAlternateUnitOfMeasureUID(unitOfMeasureColumnName);
        }

        /// <summary>
        /// Values of the SecondaryQuantity column are wrapped in SecondaryQuantity objects bound to
        /// this item. That ties them to the secondary unit provider.
        /// </summary>
        protected override IViewDependentValue CreateViewDependentValue(ColumnInfo info, double columnValue, ViewDependentValueType valueType)
        {
            switch (info.mColumnName)
            {
                case "SecondaryQuantity":
                    return
                        new SecondaryQuantity(this, columnValue, valueType, info.mColumnName);
            }

            return base.CreateViewDependentValue(info, columnValue, valueType);
        }

        /// <summary>
        /// Writes to SecondaryUnitOfMeasureUID by name are sent to the provider's UnitOfMeasureUID
        /// column. They return without calling the base SetColumnValue.
        /// </summary>
        public override void SetColumnValue(string columnName, object newValue, int index, bool handleViewColumn, bool requireAsEnteredMode)
        {
            switch (columnName)
            {
                case "SecondaryUnitOfMeasureUID":
                    mSecondaryUmProvider.SetColumnValue("UnitOfMeasureUID", newValue, index, handleViewColumn, requireAsEnteredMode);
                    return;
            }

            base.SetColumnValue(columnName, newValue, index, handleViewColumn, requireAsEnteredMode);
        }

        /// <summary>
        /// A changed secondary quantity can change the parent's remainder, so the flag-warning
        /// chain is re-run.
        /// </summary>
        [DatabaseColumn("SecondaryQuantity", SqlDbType.Float, 8, HumanReadableIndex = 90, IsDisplayedInLookUpEdit = false,
            DecimalPrecision = UserInterface.DecimalPrecision.Average, SummaryFormat = "{0:n}", IsCustomSummary = true)]
        [ViewDependentColumn("SecondaryQuantity", ViewDependency.UnitOfMeasure)]
        public Quantity SecondaryQuantity
        {
            get
            {
                return GetColumnQuantity("SecondaryQuantity");
            }
            set
            {
                if (SetColumnValueDirect("SecondaryQuantity", value))
                    UpdateQuantityFlagWarning();
            }
        }

        [DatabaseColumn("SecondaryUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16,
            FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", HumanReadableIndex = 91)]
        public Guid SecondaryUnitOfMeasureUID
        {
            get => GetColumnGuid("SecondaryUnitOfMeasureUID");
            set
            {
                if (SetColumnValueDirect("SecondaryUnitOfMeasureUID", value))
                    UpdateQuantityFlagWarning();
            }
        }

        [DatabaseColumn("AlternateSecondaryUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16,
            FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory")]
        public Guid AlternateSecondaryUnitOfMeasureUID
        {
            get => GetColumnGuid("AlternateSecondaryUnitOfMeasureUID");
            set => SetColumnValueDirect("AlternateSecondaryUnitOfMeasureUID", value);
        }

        /// <summary>
        /// Whether the flag can be edited depends on IsQuantityFlagEnabled.
        /// </summary>
        [DatabaseColumn("QuantityFlag", SqlDbType.Bit, 1, HumanReadableIndex = 92, IsDisplayedInLookUpEdit = false,
            EnablingProperty = "IsQuantityFlagEnabled")]
        public bool QuantityFlag
        {
            get => GetColumnBool("QuantityFlag");
            set
            {
                if (SetColumnValueDirect("QuantityFlag", value))
                    UpdateQuantityFlagWarning();
            }
        }

        /// <summary>
        /// Read-only in the grid. Its value is written by UpdateQuantityFlagWarningWork.
        /// </summary>
        [DatabaseColumn("QuantityFlagWarning", SqlDbType.Bit, 1, HumanReadableIndex = 93,
                IsDisplayedInLookUpEdit = false, IsReadOnly = true)]
        public bool QuantityFlagWarning
        {
            get => GetColumnBool("QuantityFlagWarning");
            set => SetColumnValueDirect("QuantityFlagWarning", value);
        }

        /// <summary>
        /// The flag needs the job-level feature and a level below the top, which is why Parent is
        /// cast to CostItem. Both of this item's quantities must also agree with the parent's in
        /// IsUnitValue and be compatible with them.
        /// </summary>
        public bool IsQuantityFlagEnabled
        {
            get
            {
                bool isQuantityFlagEnabled = mJob.IsQuantityFlagActive && Level > 1;
                if (isQuantityFlagEnabled)
                {
                    Quantity primaryCostItemQuantity = TakeOffQuantity;
                    Quantity secondaryCostItemQuantity = SecondaryQuantity;

                    CostItem parentCostItem = (CostItem)Parent;
                    // For example, a child whose take-off is a unit value under a parent whose
                    // take-off is not loses the option. A child with an incompatible secondary
                    // quantity loses it too.
                    if (primaryCostItemQuantity.IsUnitValue != parentCostItem.TakeOffQuantity.IsUnitValue
                        || secondaryCostItemQuantity.IsUnitValue != parentCostItem.SecondaryQuantity.IsUnitValue)
                    {
                        isQuantityFlagEnabled = false;
                    }
                    else if (!primaryCostItemQuantity.IsCompatible(parentCostItem.TakeOffQuantity)
                             || !secondaryCostItemQuantity.IsCompatible(parentCostItem.SecondaryQuantity))
                    {
                        isQuantityFlagEnabled = false;
                    }
                }

                return isQuantityFlagEnabled;
            }
        }

        /// <summary>
        /// The parent is refreshed first, and that recursion climbs to the item just below a
        /// non-CostItem parent. So an item with no CostItem parent returns at once and is never
        /// re-evaluated here.
        /// </summary>
        internal void UpdateQuantityFlagWarning()
        {
            if (!(Parent is CostItem parentCostItem))
                return;
            parentCostItem.UpdateQuantityFlagWarning();

            // A leaf item without its own flag has nothing to check, so it stops after notifying
            // its parents.
            if ((Children.Count == 0) && (!QuantityFlag))
                return;

            // The dirty flag lets several calls inside a batch collapse into one recompute. The
            // factory replays the cached QuantityFlag state change later.
            mIsQuantityFlagDirty = true;
            if (mFactory.IsBatchOperationInProgress(mJob))
                ((CostItemFactory)mFactory).CacheStateChange(this, CostItemFactory.StateChange.QuantityFlag);
            else
            {
                UpdateQuantityFlagWarningWork();
            }
        }

        /// <summary>
        /// The dirty flag is cleared before computing, so a repeat call does nothing until
        /// UpdateQuantityFlagWarning marks the item again.
        /// </summary>
        internal void UpdateQuantityFlagWarningWork()
        {
            if (!mIsQuantityFlagDirty)
                return;

            mIsQuantityFlagDirty = false;

            Quantity primaryRemaining;
            Quantity secondaryRemaining;

            QuantityFlagWarning = HasQuantityFlagWarning(out primaryRemaining, out secondaryRemaining);
        }

        /// <summary>
        /// Adds up the quantities of flagged children that are not suspended, or that are
        /// allocated, and compares them with this item's own quantities. Both remainders stay null
        /// when the job feature is off or there are no children.
        /// </summary>
        internal bool HasQuantityFlagWarning(out Quantity primaryRemaining, out Quantity secondaryRemaining)
        {
            primaryRemaining = secondaryRemaining = null;

            bool newQuantityFlagWarning = false;
            if (mJob.IsQuantityFlagActive && HasChildren)
            {
                bool anyQuantity = false;

                Quantity primaryCostItemQuantity = TakeOffQuantity;
                Quantity secondaryCostItemQuantity = SecondaryQuantity;

                // Clone(0) gives zero totals in the same unit setup as this item's quantities, so
                // children can be added into them.
                Quantity primaryChildrenTotal = (Quantity)primaryCostItemQuantity.Clone(0);
                Quantity secondaryChildrenTotal = (Quantity)secondaryCostItemQuantity.Clone(0);

                foreach (CostItem childCostItem in Children)
                    if (childCostItem.QuantityFlag && (!childCostItem.IsSuspended || childCostItem.IsAllocated))
                    {
                        if (primaryCostItemQuantity.IsUnitValue != childCostItem.TakeOffQuantity.IsUnitValue
                            || secondaryCostItemQuantity.IsUnitValue !=
                            childCostItem.SecondaryQuantity.IsUnitValue)
                        {
                            // A mismatched child has its flag turned off through the property
                            // setter. That can re-enter UpdateQuantityFlagWarning for this item
                            // while the loop is running.
                            childCostItem.QuantityFlag = false;
                        }
                        else if (!primaryCostItemQuantity.IsCompatible(childCostItem.TakeOffQuantity)
                                 || !secondaryCostItemQuantity.IsCompatible(childCostItem.SecondaryQuantity))
                        {
                            childCostItem.QuantityFlag = false;
                        }
                        else
                        {
                            anyQuantity = true;
                            primaryChildrenTotal.Add(childCostItem.TakeOffQuantity);
                            secondaryChildrenTotal.Add(childCostItem.SecondaryQuantity);
                        }
                    }

                // Example: parent take-off 100 with flagged children of 60 and 30 leaves a primary
                // remainder of 10. That remainder raises the warning.
                primaryRemaining = primaryCostItemQuantity - primaryChildrenTotal;
                secondaryRemaining = secondaryCostItemQuantity - secondaryChildrenTotal;

                if (anyQuantity && !newQuantityFlagWarning)
                {
                    // A warning needs at least one counted child and a nonzero remainder on either
                    // quantity. If no child is counted, there is never a warning.
                    if (!IsZero(primaryRemaining.Value) || !IsZero(secondaryRemaining.Value))
                    {
                        newQuantityFlagWarning = true;
                    }
                }
            }

            return newQuantityFlagWarning;
        }

        /// <summary>
        /// Raises an update for the derived column, with 0 as the old value. It passes the deferral
        /// flag so a link check can wait until a bulk set finishes.
        /// </summary>
        internal void UpdateDisplayedAssemblyQuantity()
        {
            OnBusinessObjectUpdated("DisplayedAssemblyQuantity", 0d, DisplayedAssemblyQuantity, true, mIsDisplayedAssemblyQuantityLinkCheckDeferred);
        }

        /// <summary>
        /// Not stored in the database. It is derived from the assembly employments that are not
        /// dependent employments.
        /// </summary>
        [DatabaseColumn("DisplayedAssemblyQuantity", SqlDbType.Float, 8, IsDatabaseColumn = false, IsDisplayedInLookUpEdit = false, HumanReadableIndex = 6.9f,
            DecimalPrecision = UserInterface.DecimalPrecision.Average)]
        public double DisplayedAssemblyQuantity
        {
            get
            {
                IEnumerable<AssemblyEmployment> assemblyEmployments = AssemblyEmployments.OfType<AssemblyEmployment>().Where(ae => !ae.IsDependentEmployment);

                AssemblyEmployment firstAssemblyEmployment = assemblyEmployments.FirstOrDefault();

                // Returns 0 when there is no independent assembly employment.
                if (firstAssemblyEmployment == null)
                    return 0;

                double firstQty = firstAssemblyEmployment.Quantity.DisplayValue;
                // Mixed display values give NaN. For example, 5 and 5 show 5, but 5 and 7 show
                // NaN.
                if (assemblyEmployments.Any(ae => ae.Quantity.DisplayValue != firstQty))
                    return double.NaN;

                return firstQty;
            }
            set
            {
                IEnumerable<AssemblyEmployment> assemblyEmployments = AssemblyEmployments.OfType<AssemblyEmployment>().Where(ae => !ae.IsDependentEmployment);

                // With no independent assembly employments the set is ignored.
                if (assemblyEmployments.Any())
                {
                    // The link check is deferred while every employment gets the same display
                    // value in one batch. It then runs once, for the combined column.
                    mIsDisplayedAssemblyQuantityLinkCheckDeferred = true;
                    using (new BatchHelper(mJob, new BusinessObjectFactory[] { EmploymentFactory.GetFactory() }))
                    {
                        foreach (AssemblyEmployment assemblyEmployment in assemblyEmployments)
                            assemblyEmployment.Quantity = new Quantity(assemblyEmployment, value, ViewDependentValueType.Display);
                    }
                    mIsDisplayedAssemblyQuantityLinkCheckDeferred = false;
                    LinkCheck("DisplayedAssemblyQuantity");
                }
            }
        }

        [DatabaseColumn("TakeOffQuantity", SqlDbType.Float, 8, HumanReadableIndex = 4,
            DecimalPrecision = UserInterface.DecimalPrecision.Average, SummaryFormat = "{0:n}", IsCustomSummary = true)]
        [ViewDependentColumn("TakeOffQuantity", ViewDependency.UnitOfMeasure)]
        public Quantity TakeOffQuantity
        {
            get => GetColumnQuantity("TakeOffQuantity");
            set
            {
                // A missing response counts as true, for both the cost change and keeping
                // subordinate quantities.
                object userResponse =
                    BusinessObjectFactory.GetUserResponse(ChangeTotalCostWhenTakeOffQuantityChangesCode);

                bool changeTotalCost = userResponse == null || (bool) userResponse;

                object userResponse2 =
                    BusinessObjectFactory.GetUserResponse(KeepSubordinateQuantityWhenUnitCostChangesCode);

                bool keepSubordinateQuantities = userResponse2 == null || (bool) userResponse2;

                // Pay quantity and adjustment amounts are always updated from this setter. The
                // chain passes false for changing lump-sum subordinate quantities.
                SetTakeOffQuantity(value, changeTotalCost, true, true, keepSubordinateQuantities);
            }
        }

        public double DisplayedTakeOffQuantity => TakeOffQuantity.DisplayValue;

        public void SetTakeOffQuantity(Quantity newValue)
        {
            // Defaults to changing total cost.
            SetTakeOffQuantity(newValue, true);
        }

        public void SetTakeOffQuantity(Quantity newValue, bool changeTotalCost)
        {
            SetTakeOffQuantity(newValue, changeTotalCost, true);
        }

        public void SetTakeOffQuantity(Quantity newValue, bool changeTotalCost, bool updatePayQuantity)
        {
            // Adjustment amounts follow changeTotalCost when the caller does not say otherwise.
            SetTakeOffQuantity(newValue, changeTotalCost, updatePayQuantity, changeTotalCost);
        }

        public void SetTakeOffQuantity(Quantity newValue, bool changeTotalCost, bool updatePayQuantity, bool updateAdjustmentAmounts)
        {
            // Defaults to keeping subordinate quantities when unit cost changes.
            SetTakeOffQuantity(newValue, changeTotalCost, updatePayQuantity, updateAdjustmentAmounts, true);
        }

        public void SetTakeOffQuantity(Quantity newValue, bool changeTotalCost, bool updatePayQuantity, bool updateAdjustmentAmounts, bool keepSubordinateQuantitiesWhenUnitCostChanges)
        {
            // Defaults to not changing lump-sum subordinate quantities.
            SetTakeOffQuantity(newValue, changeTotalCost, updatePayQuantity, updateAdjustmentAmounts, keepSubordinateQuantitiesWhenUnitCostChanges, false);
        }

        public void SetTakeOffQuantity(Quantity newValue, bool changeTotalCost, bool updatePayQuantity, bool updateAdjustmentAmounts,
            bool keepSubordinateQuantitiesWhenUnitCostChanges, bool changeLumpSumSubordinateQuantities)
        {
            // The old quantity is cloned before the column is overwritten, because it is needed
            // for every ratio computed below.
            Quantity oldTakeOffQuantity = (Quantity) GetColumnQuantity("TakeOffQuantity").Clone();

            // When the value is unchanged all cascading is skipped. The prorated Excel link checks
            // at the end still run.
            if (SetColumnValueDirect("TakeOffQuantity", newValue, true))
            {
                // Job items keep total cost and subordinate quantities. The zero rule below still
                // overrides this and forces a cost change.
                if (IsJobItem)
                {
                    changeTotalCost = false;
                    keepSubordinateQuantitiesWhenUnitCostChanges = true;
                }

                if (newValue.StoredValue == 0 || oldTakeOffQuantity.StoredValue == 0)
                {
                    //always change cost when changing to or from zero quantity
                    //otherwise the costs will appear seriously broken
                    changeTotalCost = true;
                    keepSubordinateQuantitiesWhenUnitCostChanges = true;

                    // Crossing zero can change whether the item counts as suspended, so the cached
                    // suspension values are invalidated.
                    SetIsSuspendedCachedValuesDirty(true);
                }

                bool wasZero = oldTakeOffQuantity.StoredValue == 0;

                using (new BatchHelper(mJob, new BusinessObjectFactory[] { PayItemFactory.GetFactory(), EmploymentFactory.GetFactory() }))
                {
                    // From here on the code uses the value as the column now holds it, not the
                    // argument.
                    newValue = TakeOffQuantity;

                    // A pay-item-owned cost item pushes its new quantity to the pay item as the
                    // original forecast quantity.
                    if (IsOwnedByPayItem)
                        PayItem.SetOriginalForecastQuantity(
                            new Quantity(PayItem, newValue),
                            false);

                    // Example: old 200 and new 250 give a ratio of 1.25, so 40 hours become 50.
                    // Starting from zero the ratio stays 1 and hours are rebuilt instead.
                    double ratio = 1;

                    if (!wasZero)
                        ratio = newValue / oldTakeOffQuantity;

                    if (changeTotalCost)
                    {
                        //if he entered a quantity, then we need to update his hours...

                        if (!wasZero)
                            SetHours(Hours * ratio);

                        ArrayList employments = Employments;
                        // True when the quantity moved to or from zero. Only then does each
                        // employment recount its resource utilization.
                        bool wasZeroOrNot = wasZero != IsTakeOffQuantityZero;
                        using (new EmploymentSetupUpdater(this, true))
                        {
                            foreach (Employment employment in employments)
                            {
                                UpdateEmploymentQuantity(employment, oldTakeOffQuantity, newValue);
                                if (wasZeroOrNot)
                                    employment.UpdateResourceUtilizationCount();
                            }
                        }

                        // Coming back from zero, hours come from the saved quantity per hour. For
                        // example, 300 units at 12 per hour gives 25 hours.
                        if (wasZero && SavedUMPerHour.StoredValue != 0)
                        {
                            CalculateCanHaveHours();

                            SetHours(TakeOffQuantity / SavedUMPerHour);
                        }


                        // Only fixed-amount adjustments are scaled; percent adjustments are left
                        // as they are. Example: 1000 on an old quantity of 200 saves a unit cost
                        // of 5 and becomes 1250 at 250. From zero, an empty amount is rebuilt as
                        // saved unit cost times the new quantity.
                        if (updateAdjustmentAmounts && HasAdjustments)
                            for (int i = 0; i < MaxNumberOfCategories; i++)
                            {
                                if (!Adjustment.GetAdjustmentIsPercent(i))
                                {
                                    mIsDirty = true;
                                    UnitQuantity ratioBasedUnitCost = null;
                                    double value = Adjustment.GetAdjustmentValue(i);
                                    if (!wasZero)
                                    {
                                        ratioBasedUnitCost = value / oldTakeOffQuantity;
                                        Adjustment.SetAdjustmentValue(i, value * ratio);
                                    }
                                    else if (value == 0)
                                        Adjustment.SetAdjustmentValue(i, Adjustment.GetSavedUnitCost(i) * TakeOffQuantity);

                                    if (ratioBasedUnitCost != null)
                                        Adjustment.SetSavedUnitCost(i, ratioBasedUnitCost);
                                }

                                // Billing adjustments follow the same rule as the cost adjustments
                                // above, using their own saved unit costs.
                                if (!Adjustment.GetAdjustmentIsPercentBilling(i))
                                {
                                    mIsDirty = true;
                                    UnitQuantity ratioBasedUnitCost = null;
                                    double value = Adjustment.GetAdjustmentValueBilling(i);
                                    if (!wasZero)
                                    {
                                        ratioBasedUnitCost = value / oldTakeOffQuantity;
                                        Adjustment.SetAdjustmentValueBilling(i, value * ratio);
                                    }
                                    else if (value == 0)
                                        Adjustment.SetAdjustmentValueBilling(i, Adjustment.GetSavedUnitCostBilling(i) * TakeOffQuantity);

                                    if (ratioBasedUnitCost != null)
                                        Adjustment.SetSavedUnitCostBilling(i, ratioBasedUnitCost);
                                }
                            }
                    }
                    else if (CostSource.IsPlug && CostItemPlug != null)
                    {
                        for (int i = 0; i < MaxNumberOfCategories; i++)
                        {
                            double value = CostItemPlug.GetPlugValue(i) / ratio;
                            CostItemPlug.SetPlugValue(i, value);
                        }

                        if (CostItemPlug.BillingInfoDriver == (int)BillingInfoDrivers.MarkupAmount)
                            CostItemPlug.SetBillingInfo(BillingInfoDrivers.MarkupAmount, CostItemPlug.BillingRateMarkup / ratio);
                        else if (CostItemPlug.BillingInfoDriver == (int)BillingInfoDrivers.Rate)
                            CostItemPlug.SetBillingInfo(BillingInfoDrivers.Rate, CostItemPlug.BillingRate / ratio);

                        CostItemPlug.RefreshBillingInfo();
                    }

                    SetCostsDirty();

                    // Children are touched when total cost changes or when the caller does not
                    // keep subordinate quantities.
                    bool updateSubordinateItems = changeTotalCost || !keepSubordinateQuantitiesWhenUnitCostChanges;

                    if (updatePayQuantity)
                        SetPayQuantity();

                    if (updateSubordinateItems)
                        SetTakeOffQuantityOnChildren(oldTakeOffQuantity, changeTotalCost, keepSubordinateQuantitiesWhenUnitCostChanges, changeLumpSumSubordinateQuantities);

                    UpdateAccountQuantity(false);
                    UpdateQuantityFlagWarning();
                    UpdateIsSuspended();

                    // Any saved quantity ratio is reset to the zero quantity once a take-off
                    // quantity has been set.
                    SavedQuantityRatio = base.ZeroQuantityObject;

                    OnEmploymentsUpdated();
                }
            }

            // These checks run on every call, even when the quantity was unchanged.
            foreach (CostItem childCostItem in ChildCostItems)
                childCostItem.CheckProratedExcelLinks();
            foreach (Employment re in Employments)
                re.CheckProratedExcelLinks();
        }

        [DatabaseColumn("SavedQuantityRatio", SqlDbType.Float, 8)]
        [ViewDependentColumn("SavedQuantityRatio", ViewDependency.UnitOfMeasure)]
        public Quantity SavedQuantityRatio
        {
            get
            {
                return GetColumnQuantity("SavedQuantityRatio");
            }
            set
            {
                SetColumnValueDirect("SavedQuantityRatio", value);
            }
        }

        internal bool HasSavedQuantityRatio => SavedQuantityRatio.StoredValue != 0;

        /// <summary>
        /// The saved ratio is only in use while the take-off quantity is zero and a nonzero ratio
        /// is stored.
        /// </summary>
        internal bool IsUsingSavedQuantityRatio => HasSavedQuantityRatio && IsTakeOffQuantityZero;

        [DatabaseColumn("SavedUMPerHour", SqlDbType.Float, 8)]
        [ViewDependentColumn("SavedUMPerHour", ViewDependency.UnitOfMeasure)]
        public Quantity SavedUMPerHour
        {
            get
            {
                return GetColumnQuantity("SavedUMPerHour");
            }
            set
            {
                SetColumnValueDirect("SavedUMPerHour", value);
            }
        }

        public bool IsTakeOffQuantityZero => TakeOffQuantity.StoredValue == 0;

        public bool IsPayQuantityZero => PayQuantity.StoredValue == 0;

        /// <summary>
        /// Rescales a cloned employment from the quantity of its source employment's cost item to
        /// this item's quantity. For assembly clones it also rescales member employments when
        /// asked, then refreshes the clone's delta state. With keepQuantity, only the Excel link
        /// check runs.
        /// </summary>
        internal void UpdateEmploymentQuantity(Employment employment, Employment clonedEmployment, bool keepQuantity, bool adjustAssemblyQuantities)
        {
            if (!keepQuantity)
            {
                UpdateEmploymentQuantity(clonedEmployment, employment.CostItem.TakeOffQuantity, TakeOffQuantity);
                if (clonedEmployment is AssemblyEmployment clonedAssemblyEmployment && adjustAssemblyQuantities)
                {
                    foreach (Employment memberEmployment in clonedAssemblyEmployment.MemberEmployments)
                        UpdateEmploymentQuantity(memberEmployment, employment.CostItem.TakeOffQuantity, TakeOffQuantity);
                    clonedEmployment.UpdateIsDelta();
                }
            }
            else
            {
                clonedEmployment.CheckProratedExcelLinks();
            }
        }

        /// <summary>
        /// Only quantity-driven employments that do not contribute to a roll-up, now or per the
        /// factory's record, are rescaled. Every employment gets the Excel link check at the end.
        /// </summary>
        internal void UpdateEmploymentQuantity(Employment re, Quantity originalCostItemQuantity, Quantity newCostItemQuantity)
        {
            if (re.CostDriver.IsQuantity && !CostItemFactory.GetFactory().WasContributingToRollup(re) && !RollUpUtil.IsContributing(this, re))
            {
                // Coming from zero, an employment whose hours or quantity is still zero is rebuilt
                // from its saved ratio. For example, 0.5 hours per unit at 80 units gives 40
                // hours.
                if (originalCostItemQuantity.StoredValue == 0)
                {
                    if (newCostItemQuantity.StoredValue != 0)
                    {
                        if (re.IsHourly)
                        {
                            if (re.ActualWorkHours == 0)
                                re.ActualWorkHours = re.SavedQuantityRatio.StoredValue * newCostItemQuantity.StoredValue;
                        }
                        else if (re.QuantityLessWaste.StoredValue == 0)
                            re.QuantityLessWaste = re.SavedQuantityRatio * newCostItemQuantity.StoredValue;
                    }
                }
                else
                {
                    Quantity savedQuantityRatio = null;
                    double ratio = 1;
                    if (originalCostItemQuantity.StoredValue != 0)
                        ratio = newCostItemQuantity / originalCostItemQuantity;

                    // The per-unit amount is saved before scaling, so a later move back from zero
                    // can restore it. Going from 80 to 0 units saves 0.5 hours per unit and sets
                    // the hours to 0.
                    if (ratio != 1)
                    {
                        if (re.IsHourly)
                        {
                            savedQuantityRatio = new Quantity(re, re.ActualWorkHours / originalCostItemQuantity.StoredValue, ViewDependentValueType.Stored);
                            re.ActualWorkHours = re.ActualWorkHours * ratio;
                        }
                        else
                        {
                            savedQuantityRatio = re.QuantityLessWaste / new Quantity(this, originalCostItemQuantity).StoredValue;
                            re.QuantityLessWaste = re.QuantityLessWaste * ratio;
                            re.UpdateResourceUtilizationCount();
                        }
                    }

                    if (savedQuantityRatio != null)
                        re.SavedQuantityRatio = savedQuantityRatio;
                }
            }

            re.CheckProratedExcelLinks();
        }

        /// <summary>
        /// The getter reads by the factory's cached column index rather than by name.
        /// </summary>
        [DatabaseColumn("UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16,
            FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", HumanReadableIndex = 3,
            IsNullAllowed = false, EnablingProperty = "IsUnitOfMeasureUIDEnabled", IsUnitOfMeasureColumn = true)]
        public override Guid UnitOfMeasureUID
        {
            get => GetColumnGuid(mFactory.mUnitOfMeasureColumnIndex);
            set
            {
                UnitOfMeasure unitOfMeasureBefore = UnitOfMeasure;

                bool changed = SetColumnValueDirect("UnitOfMeasureUID", ConvertGuid(value));

                UnitOfMeasure unitOfMeasureAfter = UnitOfMeasure;

                // The quantity driver is reset to its default when either unit is missing or the
                // item moves into or out of lump sum. Changes between two ordinary units keep the
                // driver.
                if (unitOfMeasureBefore == null || unitOfMeasureAfter == null)
                    SetDefaultQuantityDriver();
                else if (unitOfMeasureBefore.IsLumpSum && !unitOfMeasureAfter.IsLumpSum)
                    SetDefaultQuantityDriver();
                else if (unitOfMeasureAfter.IsLumpSum && !unitOfMeasureBefore.IsLumpSum)
                    SetDefaultQuantityDriver();

                // The owning pay item is kept on the same unit.
                if (IsOwnedByPayItem)
                {
                    PayItem payItem = PayItemFactory.GetFactory().GetPayItem(mJob, PayItemCreatorUID);
                    if (!Equals(UnitOfMeasureUID, payItem.UnitOfMeasureUID))
                        payItem.SetUnitOfMeasureColumnValue(UnitOfMeasureUID);
                }

                // Account quantity and the flag warning are refreshed even when the unit did not
                // change. Costs and employment notifications follow only a real change.
                UpdateAccountQuantity(false);
                UpdateQuantityFlagWarning();

                if (changed)
                {
                    SetCostsDirty();

                    OnEmploymentsUpdated();
                }
            }
        }

        [DatabaseColumn("AlternateUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16,
            FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory")]
        public override Guid AlternateUnitOfMeasureUID
        {
            get => GetColumnGuid("AlternateUnitOfMeasureUID");
            set
            {
                SetColumnValueDirect("AlternateUnitOfMeasureUID", ConvertGuid(value));
                // The account quantity depends on the alternate unit as well, so it is refreshed
                // on every set.
                UpdateAccountQuantity(false);
            }
        }

        [DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16,
            FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", HumanReadableIndex = 3,
            IsNullAllowed = false, EnablingProperty = "IsCurrencyUIDEnabled", IsCurrencyColumn = true)]
        public override Guid CurrencyUID
        {
            get => GetColumnGuid(mCurrencyUIDColumnIndex);
            // Setting the property also records the value as OriginalCurrencyUID.
            set => SetCurrencyUID(value, true);
        }

        /// <summary>
        /// Employments with no resource and no resource assembly follow the item's currency,
        /// provided they are not deltas or still use the old currency. They are picked before the
        /// column is written, so the comparison sees the old value. Passing false leaves
        /// OriginalCurrencyUID unchanged.
        /// </summary>
        protected virtual void SetCurrencyUID(Guid value, bool updateOriginalCurrencyUid)
        {
            using (new BatchHelper(mJob, new BusinessObjectFactory[] { EmploymentFactory.GetFactory() }))
            {
                ArrayList employmentsToRetarget = new ArrayList();
                foreach (Employment employment in Employments)
                {
                    if (!employment.IsDelta || employment.CurrencyUID == CurrencyUID)
                    {
                        if (employment.ResourceAssemblyUID == Guid.Empty && employment.ResourceUID == Guid.Empty)
                            employmentsToRetarget.Add(employment);
                    }
                }

                SetColumnValueDirect("CurrencyUID", value);

                foreach (Employment employment in employmentsToRetarget)
                    employment.CurrencyUID = value;
                if (IsOwnedByPayItem)
                {
                    // The owning pay item is kept on the same currency as the item.
                    PayItem payItem = PayItemFactory.GetFactory().GetPayItem(mJob, PayItemCreatorUID);
                    if (!Equals(CurrencyUID, payItem.CurrencyUID))
                        payItem.SetCurrencyColumnValue(CurrencyUID);
                }

                if (updateOriginalCurrencyUid)
                {
                    OriginalCurrencyUID = value;
                }

                SetCostsDirty();
            }
        }
        #endregion Properties - Data Columns

    }
}
