/*
 * Exposes a cost item's budget record as read-only grid columns, raises UI update events when
 * budget values change, recalculates maintenance labor costs on resource employments, and sets the
 * allow-as-built choice with undo support. Nearly every budget getter goes through BudgetItem.
 * BudgetItem caches a CostItemBudgetItem and fetches it again from its factory when the cache is
 * empty or its UID no longer matches BudgetItemUID. When there is no budget item, the getters fall
 * back to zero, empty or the item's own values. OnBudgetUpdated re-reads those getters and raises
 * one event per column, with per-category columns named through the cached static name arrays.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;
using TalvoNix.JobServices;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.PayItemServices.Budget;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.UserInterface;
using TalvoNix.UnitConversionServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.NetworkServices.Common;
using TalvoNix.CostItemServices.Parametric;

namespace TalvoNix.CostItemServices
{
    /// <summary>
    /// This object represents a CostItem in the client application.
    /// </summary>
    public partial class CostItem : BusinessObject, ICostItem, IQuoteable, ITrackable, IComparable, ICollapsibleItem, IBenchmarkedObject, IBenchmarkObjectSettings, IAlternateItem, IAccountUtilizationCostItem, ICostItemAssemblyComponent, ICostItemAssemblyEmploymentComponent, IQuantityRollUpItem
    {
        #region Protected Read-Only Properties

        /// <summary>
        /// Runs only when the job's AutoCalcMaintenanceLaborManHours flag is set. For each
        /// qualifying resource employment, it rebuilds the maintenance labor total and unit cost
        /// from the maintenance labor employments nested under its dependents.
        /// </summary>
        private void UpdateMaintenanceLaborEmploymentCosts()
        {
            if (mJob.AutoCalcMaintenanceLaborManHours)
            {
                // All employment updates below happen inside one BatchHelper scope for the job and
                // the employment factory, which is disposed when the loop ends.
                using (new BatchHelper(mJob, EmploymentFactory.GetFactory()))
                {
                    // Keeps only ResourceEmployment instances whose Resource is non-null and has
                    // its own auto-calc flag set. Employments without a resource are skipped
                    // rather than reset.
                    foreach (ResourceEmployment resourceEmployment1 in Enumerable.Where(Enumerable.OfType<ResourceEmployment>(GetEmployments(false, true, true)), (ResourceEmployment e) => e.Resource != null && e.Resource.AutoCalcMaintenanceLaborManHours))
                    {
                        double costFactor = resourceEmployment1.GetCostFactor();

                        // A zero cost factor would make the division below meaningless, so both
                        // values are reset to zero instead.
                        if (costFactor == 0)
                        {
                            resourceEmployment1.MaintenanceLaborTotalCost = 0;
                            resourceEmployment1.MaintenanceLaborUnitCost = resourceEmployment1.ZeroUnitQuantityObject;
                        }
                        else
                        {
                            // Sums TotalCost over every MaintenanceLaborResourceEmployment that is
                            // a member of a MaintenanceLaborAssemblyEmployment among the
                            // dependents; other employment types are ignored. For example, members
                            // costing 300 and 200 with a cost factor of 4 give a total of 500 and
                            // a unit cost of 125.
                            double totalCost = 0;

                            foreach (MaintenanceLaborAssemblyEmployment maintenanceLaborAssemblyEmployment in Enumerable.OfType<MaintenanceLaborAssemblyEmployment>(resourceEmployment1.DependentEmployments))
                            {
                                foreach (MaintenanceLaborResourceEmployment maintenanceLaborResourceEmployment in Enumerable.OfType<MaintenanceLaborResourceEmployment>(maintenanceLaborAssemblyEmployment.MemberEmployments))
                                {
                                    totalCost += maintenanceLaborResourceEmployment.TotalCost;
                                }
                            }

                            //the order of these two assingments is important - the second triggers an update event using the

                            //newly updated total cost
                            resourceEmployment1.MaintenanceLaborTotalCost = totalCost;
                            // The unit cost is the total divided by the cost factor, marked as a
                            // stored value.
                            resourceEmployment1.MaintenanceLaborUnitCost = new UnitQuantity(resourceEmployment1, totalCost / costFactor, ViewDependentValueType.Stored);
                        }
                    }
                }
            }
        }

        #endregion

        #region Budget Item Properties

        /// <summary>
        /// False when the cost item has no budget item at all.
        /// </summary>
        public bool HasOriginalBudget
        {
            get { return BudgetItem != null && BudgetItem.IsOriginal; }
        }

        public bool IsOriginalBudgetLeaf
        {
            get { return BudgetItem != null && BudgetItem.IsOriginalLeaf; }
        }

        public bool HasCurrentBudget
        {
            // A current budget exists once the item is part of the original budget or has recorded
            // changes; either condition is enough.
            get { return BudgetItem != null && (BudgetItem.IsOriginal || BudgetItem.HasChangesRecorded); }
        }

        public bool HasChildrenWithCurrentBudget
        {
            get
            {
                // True as soon as any child passes the predicate.
                return AnyChildren(childItem => childItem.HasCurrentBudget);
            }
        }
        /// <summary>
        /// Job items can never have a zero take-off quantity. Any other item is blocked by a child
        /// that has a current budget and a nonzero take-off quantity, if that child's quantity
        /// driver is not a superior cost item, or the factory reports it was contributing to a
        /// rollup, or RollUpUtil says it contributes to this item.
        /// </summary>
        public bool CanHaveZeroTakeOffQuantity
        {
            get
            {
                return !IsJobItem
                       &&
                       !AnyChildren(
                           childItem => childItem.HasCurrentBudget
                                        && (!childItem.IsTakeOffQuantityZero)
                                        && ((!childItem.QuantityDriver.IsSuperiorCI)
                                            || ((CostItemFactory)mFactory).WasContributingToRollup(childItem)
                                            || RollUpUtil.IsContributing(this, childItem)
                                           )
                          );

            }
        }

        public bool CanHaveNonZeroTakeOffQuantity
        {
            get
            {
                // Before the original budget is established, a nonzero quantity is always allowed.
                // After that, it is refused only when the parent exists and has a zero take-off
                // quantity; an item with no parent is always allowed.
                if (mJob.IsOriginalBudgetEstablished)
                {
                    CostItem parent = ParentCostItem;
                    return !(parent?.IsTakeOffQuantityZero ?? false);
                }
                return true;
            }
        }
        /// <summary>
        /// Walks the tree depth-first and yields this item before its descendants. Children that
        /// are not CostItem instances are skipped, along with their subtrees. Results are produced
        /// lazily as the caller enumerates.
        /// </summary>
        public IEnumerable<CostItem> GetCostItemsWithCurrentBudget()
        {
            if (HasCurrentBudget)
                yield return this;
            foreach (CostItem grandChild in Children.OfType<CostItem>().SelectMany(ci => ci.GetCostItemsWithCurrentBudget()))
                yield return grandChild;
        }
        public bool HasChangesRecorded
        {
            get { return BudgetItem != null && BudgetItem.HasChangesRecorded; }
        }

        public bool HasBudgetChangeDetailsThatAreNotQuantityChanges
        {
            get
            {
                Guid uid = BudgetItemUID;
                // An empty UID means no budget item is linked, so the factory query is skipped.
                if (Guid.Empty.Equals(uid))
                    return false;
                // Loads the change details recorded against this budget item UID and reports true
                // if any of their changes has a type other than "QuantityChange".
                return BudgetChangeDetailFactory.GetFactory().GetBusinessObjects(mJob, "CostItemBudgetItemUID", uid).OfType<BudgetChangeDetail>().Select(bcd => bcd.Change).Where(c => c.ChangeType != "QuantityChange").Any();
            }
        }
        /// <summary>
        /// Lazily resolved and cached in mBudgetItem. A deleted budget item is treated as missing,
        /// so every getter that checks for null falls back to its default.
        /// </summary>
        public CostItemBudgetItem BudgetItem
        {
            get
            {
                if (mBudgetItem == null || !mBudgetItem.UID.Equals(BudgetItemUID))
                    mBudgetItem = CostItemBudgetItemFactory.GetFactory().GetBudgetItem(mJob, this);
                if (mBudgetItem != null && mBudgetItem.IsDeleted)
                    mBudgetItem = null;
                return mBudgetItem;
            }
            set
            {
                // The setter stores only the UID and clears the cache, so the next get fetches
                // again. Setting null writes Guid.Empty.
                mBudgetItem = null;
                BudgetItemUID = value != null ? value.UID : Guid.Empty;
            }
        }

        /// <summary>
        /// Marked as not a database column, but its value is held in the object's column storage
        /// and read back through GetColumnGuid. IsOwner links it to the budget item factory.
        /// </summary>
        [DatabaseColumn("BudgetItemUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, FactoryName = "TalvoNix.PayItemServices.Budget.CostItemBudgetItemFactory", IsOwner = true)]
        public Guid BudgetItemUID
        {
            get { return GetColumnGuid("BudgetItemUID"); }
            set { SetColumnValueDirect("BudgetItemUID", value); }
        }

        /// <summary>
        /// From here on, the Original and Current budget columns are computed, read-only and not
        /// stored. Each reads from BudgetItem and, when it is null, returns a zero quantity, 0, the
        /// item's own unit or currency, or DataAccessManager.EmptyDateTime.
        /// </summary>
        [DatabaseColumn("OriginalBudgetQuantity", SqlDbType.Float, 8, HumanReadableIndex = 10000f, IsDisplayedInLookUpEdit = false,
        IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Four, SummaryFormat = "{0:n}", IsCustomSummary = true)]
        [ViewDependentColumn("OriginalBudgetQuantity", ViewDependency.UnitOfMeasure)]
        public Quantity OriginalBudgetQuantity
        {
            get
            {
                if (BudgetItem == null)
                    return ZeroQuantityObject;

                return BudgetItem.OriginalQuantity;
            }
        }

        [DatabaseColumn("OriginalBudgetUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 10000.1f,
        IsDatabaseColumn = false, IsReadOnly = true, DisplayColumnName = "UnitOfMeasureUID", FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory")]
        public Guid OriginalBudgetUnitOfMeasureUID
        {
            get
            {
                // Without a budget item this falls back to the cost item's own unit of measure.
                if (BudgetItem == null)
                    return UnitOfMeasureUID;

                return BudgetItem.UnitOfMeasureUID;
            }
        }

        [DatabaseColumn("OriginalBudgetManHours", SqlDbType.Float, 8, HumanReadableIndex = 10000.2f, IsDisplayedInLookUpEdit = false,
        IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Four, SummaryFormat = "{0:n}", IsCustomSummary = true)]
        public double OriginalBudgetManHours
        {
            get
            {
                if (BudgetItem == null)
                    return 0;

                return BudgetItem.OriginalManHours;
            }
        }

        [DatabaseColumn("OriginalBudgetUnitCost", SqlDbType.Float, 8, HumanReadableIndex = 10000.3f, IsDisplayedInLookUpEdit = false,
        IsDatabaseColumn = false, IsReadOnly = true, FieldFormat = FieldFormat.Currency)]
        [ViewDependentColumn("OriginalBudgetUnitCost", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
        public UnitQuantity OriginalBudgetUnitCost
        {
            get
            {
                if (BudgetItem == null)
                    return ZeroUnitQuantityObject;
                return BudgetItem.OriginalUnitCost;
            }
        }

        [DatabaseColumn("OriginalBudgetTotalCost", SqlDbType.Float, 8, HumanReadableIndex = 10000.4f, IsDisplayedInLookUpEdit = false,
        IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true)]
        [ViewDependentColumn("OriginalBudgetTotalCost", ViewDependency.Currency)]
        public double OriginalBudgetTotalCost
        {
            get
            {
                if (BudgetItem == null)
                    return 0;

                return BudgetItem.OriginalTotalCost;
            }
        }

        /// <summary>
        /// A per-category column: the trailing @ and NumberOfIndices produce MaxNumberOfCategories
        /// columns, indexed from 0. Their names match the entries built by
        /// OriginalBudgetTotalCostNames.
        /// </summary>
        [DatabaseColumn("_OriginalBudgetTotalCostValue@", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, NumberOfIndices = MaxNumberOfCategories, FieldFormat = FieldFormat.Currency)]
        [ViewDependentColumn("_OriginalBudgetTotalCostValue@", ViewDependency.Currency, NumberOfIndices = MaxNumberOfCategories)]
        public double GetOriginalBudgetTotalCost(int categoryIndex)
        {
            if (BudgetItem == null)
                return 0.0;
            return BudgetItem.GetOriginalTotalCostValue(categoryIndex);
        }

        [DatabaseColumn("OriginalBudgetCurrencyUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 10000.5f,
        IsDatabaseColumn = false, IsReadOnly = true, DisplayColumnName = "CurrencyUID", FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory")]
        public Guid OriginalBudgetCurrencyUID
        {
            // Always the cost item's own currency; the budget item is not consulted.
            get { return CurrencyUID; }
        }

        /// <summary>
        /// The date columns below follow one pattern: each passes a budget item date through, with
        /// an empty date when there is no budget item.
        /// </summary>
        [DatabaseColumn("OriginalBudgetStart", SqlDbType.DateTime, 8,
        IsDatabaseColumn = false, IsReadOnly = true, IsDateOnly = true)]
        public DateTime OriginalBudgetStart
        {
            get
            {
                if (BudgetItem == null)
                    return DataAccessManager.EmptyDateTime;

                return BudgetItem.OriginalStart;
            }
        }

        [DatabaseColumn("OriginalBudgetFinish", SqlDbType.DateTime, 8,
        IsDatabaseColumn = false, IsReadOnly = true, IsDateOnly = true)]
        public DateTime OriginalBudgetFinish
        {
            get
            {
                if (BudgetItem == null)
                    return DataAccessManager.EmptyDateTime;

                return BudgetItem.OriginalFinish;
            }
        }

        [DatabaseColumn("OriginalBudgetEarlyStart", SqlDbType.DateTime, 8,
            IsDatabaseColumn = false, IsReadOnly = true, IsDateOnly = true)]
        public DateTime OriginalBudgetEarlyStart
        {
            get
            {
                if (BudgetItem == null)
                    return DataAccessManager.EmptyDateTime;

                return BudgetItem.OriginalEarlyStart;
            }
        }

        [DatabaseColumn("OriginalBudgetEarlyFinish", SqlDbType.DateTime, 8,
            IsDatabaseColumn = false, IsReadOnly = true, IsDateOnly = true)]
        public DateTime OriginalBudgetEarlyFinish
        {
            get
            {
                if (BudgetItem == null)
                    return DataAccessManager.EmptyDateTime;

                return BudgetItem.OriginalEarlyFinish;
            }
        }

        [DatabaseColumn("OriginalBudgetLateStart", SqlDbType.DateTime, 8,
            IsDatabaseColumn = false, IsReadOnly = true, IsDateOnly = true)]
        public DateTime OriginalBudgetLateStart
        {
            get
            {
                if (BudgetItem == null)
                    return DataAccessManager.EmptyDateTime;

                return BudgetItem.OriginalLateStart;
            }
        }

        [DatabaseColumn("OriginalBudgetLateFinish", SqlDbType.DateTime, 8,
            IsDatabaseColumn = false, IsReadOnly = true, IsDateOnly = true)]
        public DateTime OriginalBudgetLateFinish
        {
            get
            {
                if (BudgetItem == null)
                    return DataAccessManager.EmptyDateTime;

                return BudgetItem.OriginalLateFinish;
            }
        }

        [DatabaseColumn("OriginalBudgetActualStart", SqlDbType.DateTime, 8,
            IsDatabaseColumn = false, IsReadOnly = true, IsDateOnly = true)]
        public DateTime OriginalBudgetActualStart
        {
            get
            {
                if (BudgetItem == null)
                    return DataAccessManager.EmptyDateTime;

                return BudgetItem.OriginalActualStart;
            }
        }

        [DatabaseColumn("OriginalBudgetActualFinish", SqlDbType.DateTime, 8,
            IsDatabaseColumn = false, IsReadOnly = true, IsDateOnly = true)]
        public DateTime OriginalBudgetActualFinish
        {
            get
            {
                if (BudgetItem == null)
                    return DataAccessManager.EmptyDateTime;

                return BudgetItem.OriginalActualFinish;
            }
        }

        [DatabaseColumn("CurrentBudgetQuantity", SqlDbType.Float, 8, HumanReadableIndex = 10000.6f, IsDisplayedInLookUpEdit = false,
        IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Four, SummaryFormat = "{0:n}", IsCustomSummary = true)]
        [ViewDependentColumn("CurrentBudgetQuantity", ViewDependency.UnitOfMeasure)]
        public Quantity CurrentBudgetQuantity
        {
            get
            {
                if (BudgetItem == null)
                    return ZeroQuantityObject;

                return BudgetItem.CurrentQuantity;
            }
        }

        [DatabaseColumn("CurrentBudgetUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 10000.7f,
        IsDatabaseColumn = false, IsReadOnly = true, DisplayColumnName = "UnitOfMeasureUID", FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory")]
        public Guid CurrentBudgetUnitOfMeasureUID
        {
            get
            {
                // Unlike the original budget unit, the current budget unit is always the cost
                // item's own unit of measure, whether or not a budget item exists.
                return UnitOfMeasureUID;
            }
        }

        [DatabaseColumn("CurrentBudgetManHours", SqlDbType.Float, 8, HumanReadableIndex = 10000.8f, IsDisplayedInLookUpEdit = false,
        IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Four, SummaryFormat = "{0:n}", IsCustomSummary = true)]
        public double CurrentBudgetManHours
        {
            get
            {
                if (BudgetItem == null)
                    return 0;

                return BudgetItem.CurrentManHours;
            }
        }

        [DatabaseColumn("CurrentBudgetUnitCost", SqlDbType.Float, 8, HumanReadableIndex = 10000.9f, IsDisplayedInLookUpEdit = false,
        IsDatabaseColumn = false, IsReadOnly = true, FieldFormat = FieldFormat.Currency)]
        [ViewDependentColumn("CurrentBudgetUnitCost", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
        public UnitQuantity CurrentBudgetUnitCost
        {
            get
            {
                if (BudgetItem == null)
                    return ZeroUnitQuantityObject;
                return BudgetItem.CurrentUnitCost;
            }
        }

        [DatabaseColumn("CurrentBudgetTotalCost", SqlDbType.Float, 8, HumanReadableIndex = 10000.1f, IsDisplayedInLookUpEdit = false,
        IsDatabaseColumn = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true)]
        [ViewDependentColumn("CurrentBudgetTotalCost", ViewDependency.Currency)]
        public double CurrentBudgetTotalCost
        {
            get
            {
                if (BudgetItem == null)
                    return 0;

                return BudgetItem.CurrentTotalCost;
            }
        }

        /// <summary>
        /// The current-budget counterpart of the per-category original column; its names come from
        /// CurrentBudgetTotalCostNames.
        /// </summary>
        [DatabaseColumn("_CurrentBudgetTotalCostValue@", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, NumberOfIndices = MaxNumberOfCategories, FieldFormat = FieldFormat.Currency)]
        [ViewDependentColumn("_CurrentBudgetTotalCostValue@", ViewDependency.Currency, NumberOfIndices = MaxNumberOfCategories)]
        public double GetCurrentBudgetTotalCost(int categoryIndex)
        {
            if (BudgetItem == null)
                return 0.0;
            return BudgetItem.GetCurrentTotalCostValue(categoryIndex);
        }

        [DatabaseColumn("CurrentBudgetCurrencyUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 10000.11f,
        IsDatabaseColumn = false, IsReadOnly = true, DisplayColumnName = "CurrencyUID", FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory")]
        public Guid CurrentBudgetCurrencyUID
        {
            get { return CurrencyUID; }
        }

        [DatabaseColumn("IsCurrentBudgetQuantityDelta", SqlDbType.Bit, 1,  IsDatabaseColumn = false)]
        public bool IsCurrentBudgetQuantityDelta
        {
            // Uses an absolute tolerance of 1e-08 on the stored value, so a delta of 5e-09 counts
            // as no change and 2e-08 counts as a change.
            get { return BudgetItem != null && Math.Abs(BudgetItem.GetCurrentBudgetQuantityDelta().StoredValue) > 1e-08; }
        }

        [DatabaseColumn("IsCurrentBudgetManHoursDelta", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool IsCurrentBudgetManHoursDelta
        {
            // Same 1e-08 absolute tolerance as the quantity delta, applied to man hours.
            get { return BudgetItem != null && Math.Abs(BudgetItem.GetCurrentBudgetManHoursDelta())  > 1e-08; }
        }

        [DatabaseColumn("IsCurrentBudgetTotalCostDelta", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool IsCurrentBudgetTotalCostDelta
        {
            get
            {
                if (BudgetItem == null)
                    return false;

                // Reports a delta if the item's live TotalCost differs from the current budget
                // total by more than ZeroEpsilonForBudgetChange. If it does not, it checks whether
                // any per-category budget delta exceeds that same epsilon.
                if(Math.Abs(TotalCost - CurrentBudgetTotalCost) > BudgetChangeDetail.ZeroEpsilonForBudgetChange)
                    return true;

                return BudgetItem.GetCurrentBudgetTotalCostDelta().Any(d => Math.Abs(d) > BudgetChangeDetail.ZeroEpsilonForBudgetChange);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// This method needs to be called when the budget item is updated so that we can notify GUI
        /// to update calcluated cimmity column values.
        /// </summary>
        public void OnBudgetUpdated(bool original, bool current)
        {
            // Does nothing when both flags are false. Each event carries the freshly computed
            // getter value, so BudgetItem must already reflect the update when this is called.
            if (original || current)
            {
                if (original)
                {
                    OnBusinessObjectUpdated("OriginalBudgetQuantity", OriginalBudgetQuantity);
                    OnBusinessObjectUpdated("OriginalBudgetManHours", OriginalBudgetManHours);
                    OnBusinessObjectUpdated("OriginalBudgetUnitCost", OriginalBudgetUnitCost);
                    OnBusinessObjectUpdated("OriginalBudgetTotalCost", OriginalBudgetTotalCost);
                    // Raises one event per cost category, using the name at the same index so each
                    // event targets the matching indexed column.
                    for (int n = 0; n < MaxNumberOfCategories; ++n)
                        OnBusinessObjectUpdated(OriginalBudgetTotalCostNames[n], GetOriginalBudgetTotalCost(n));
                    OnBusinessObjectUpdated("OriginalBudgetStart", OriginalBudgetStart);
                    OnBusinessObjectUpdated("OriginalBudgetFinish", OriginalBudgetFinish);
                    OnBusinessObjectUpdated("OriginalBudgetEarlyStart", OriginalBudgetEarlyStart);
                    OnBusinessObjectUpdated("OriginalBudgetEarlyFinish", OriginalBudgetEarlyFinish);
                    OnBusinessObjectUpdated("OriginalBudgetLateStart", OriginalBudgetLateStart);
                    OnBusinessObjectUpdated("OriginalBudgetLateFinish", OriginalBudgetLateFinish);
                    OnBusinessObjectUpdated("OriginalBudgetActualStart", OriginalBudgetActualStart);
                    OnBusinessObjectUpdated("OriginalBudgetActualFinish", OriginalBudgetActualFinish);
                }

                if (current)
                {
                    OnBusinessObjectUpdated("CurrentBudgetQuantity", CurrentBudgetQuantity);
                    OnBusinessObjectUpdated("CurrentBudgetManHours", CurrentBudgetManHours);
                    OnBusinessObjectUpdated("CurrentBudgetUnitCost", CurrentBudgetUnitCost);
                    OnBusinessObjectUpdated("CurrentBudgetTotalCost", CurrentBudgetTotalCost);
                    for (int n = 0; n < MaxNumberOfCategories; ++n)
                        OnBusinessObjectUpdated(CurrentBudgetTotalCostNames[n], GetCurrentBudgetTotalCost(n));
                    // The delta flags are refreshed only with the current budget, because they
                    // compare current values.
                    OnBusinessObjectUpdated("IsCurrentBudgetQuantityDelta", IsCurrentBudgetQuantityDelta);
                    OnBusinessObjectUpdated("IsCurrentBudgetManHoursDelta", IsCurrentBudgetManHoursDelta);
                    OnBusinessObjectUpdated("IsCurrentBudgetTotalCostDelta", IsCurrentBudgetTotalCostDelta);
                }
            }
        }

        /// <summary>
        /// The caller may pass null, in which case a new array is allocated and written back
        /// through the ref parameter. Otherwise the given array is filled in place and returned.
        /// </summary>
        public double[] GetOriginalBudgetTotalCosts(ref double[] costs)
        {
            return GetBudgetTotalCosts(ref costs, (budgetItem, index) => budgetItem.GetOriginalTotalCostValue(index));
        }

        public double[] GetCurrentBudgetTotalCosts(ref double[] costs)
        {
            return GetBudgetTotalCosts(ref costs, (budgetItem, index) => budgetItem.GetCurrentTotalCostValue(index));
        }

        /// <summary>
        /// Fills one slot per category from the getter. When no budget item exists, it logs a
        /// warning and points both costs and the return value at the shared mDummyCostArray; the
        /// caller's array is left unfilled.
        /// </summary>
        private double[] GetBudgetTotalCosts(ref double[] costs, Func<CostItemBudgetItem, int, double> getter)
        {
            CostItemBudgetItem budgetItem = BudgetItem;
            if (budgetItem != null)
            {
                // A caller-supplied array must hold at least MaxNumberOfCategories entries,
                // because the loop writes that many slots.
                if (costs == null)
                    costs = CostCategoryManager.CreateCostsArray();
                for (int n = 0; n < MaxNumberOfCategories; ++n)
                    costs[n] = getter(budgetItem, n);
                return costs;
            }
            else
            {
                LogManager.Log(TalvoNix.UtilityServices.Configuration.Level.Warning, "** MISSING BUDGET ITEM ** no corresponding BudgetItem for CostItem: " + WbsCode);
                costs = mDummyCostArray;
                return mDummyCostArray;
            }
        }

        /// <summary>
        /// Built once and cached statically. Each entry is the column name prefix plus the index,
        /// so index 2 gives "_OriginalBudgetTotalCostValue@2", matching the indexed DatabaseColumn
        /// name. The array length comes from CostCategoryManager.CreateArray.
        /// </summary>
        public static string[] OriginalBudgetTotalCostNames
        {
            get
            {
                if (mOriginalBudgetTotalCostNames == null)
                {
                    mOriginalBudgetTotalCostNames = CostCategoryManager.CreateArray<string>();
                    for (int n = 0; n < mOriginalBudgetTotalCostNames.Length; ++n)
                        mOriginalBudgetTotalCostNames[n] = "_OriginalBudgetTotalCostValue@" + n;
                }
                return mOriginalBudgetTotalCostNames;
            }
        }

        /// <summary>
        /// Built the same way as the original names, with the "_CurrentBudgetTotalCostValue@"
        /// prefix.
        /// </summary>
        public static string[] CurrentBudgetTotalCostNames
        {
            get
            {
                if (mCurrentBudgetTotalCostNames == null)
                {
                    mCurrentBudgetTotalCostNames = CostCategoryManager.CreateArray<string>();
                    for (int n = 0; n < mCurrentBudgetTotalCostNames.Length; ++n)
                        mCurrentBudgetTotalCostNames[n] = "_CurrentBudgetTotalCostValue@" + n;
                }
                return mCurrentBudgetTotalCostNames;
            }
        }

        #endregion

        #region as-built related properties


        /// <summary>
        /// gets or sets the AllowAsBuiltChoiceId property.
        /// </summary>
        /// <returns>The AllowAsBuiltChoiceId property value</returns>
        [DatabaseColumn("AllowAsBuiltChoiceId", SqlDbType.Int, 4, IsEnumeration = true)]
        public int AllowAsBuiltChoiceId
        {
            // Holds the enum as an integer column; AllowAsBuiltChoice below is its string view.
            get { return GetColumnInt("AllowAsBuiltChoiceId"); }
            set
            {
                // After storing the id, raises an update for the string column too, so displays
                // bound to AllowAsBuiltChoice refresh.
                SetColumnValueDirect("AllowAsBuiltChoiceId", value);
                OnBusinessObjectUpdated("AllowAsBuiltChoice", AllowAsBuiltChoice);
            }
        }

        /// <summary>
        /// gets or sets the AllowAsBuiltChoice property.
        /// </summary>
        /// <returns>The AllowAsBuiltChoice property value</returns>
        [DatabaseColumn("AllowAsBuiltChoice", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, HumanReadableIndex = 99999.1f, IsDisplayedInLookUpEdit = false, UsePredefinedValues = true, IsNullAllowed = false, IsLocalized = true)]
        public string AllowAsBuiltChoice
        {
            // Converts the stored id to its AllowAsBuiltChoices member name; an id with no
            // matching member yields null.
            get { return Enum.GetName(typeof(AllowAsBuiltChoices), (AllowAsBuiltChoices)AllowAsBuiltChoiceId); }
            set
            {
                AllowAsBuiltChoices allowAsBuiltChoices;
                // Parsing is case-sensitive, and a string that does not parse is ignored without
                // error. A parsed value always goes through SetAllowAsBuiltChoice with isByUser
                // set to true.
                if( Enum.TryParse(value, false, out allowAsBuiltChoices ))
                {
                    AllowAsBuiltChoices aAllowAsBuiltChoice = allowAsBuiltChoices;
                    SetAllowAsBuiltChoice( aAllowAsBuiltChoice, true );
                }
            }
        }


        /// <summary>
        /// gets or sets the IsAllowAsBuiltChoiceByUser.
        /// </summary>
        /// <returns>The IsAllowAsBuiltChoiceByUser value</returns>
        [DatabaseColumn("IsAllowAsBuiltChoiceByUser", SqlDbType.Bit, 1)]
        public bool IsAllowAsBuiltChoiceByUser
        {
            get { return GetColumnBool("IsAllowAsBuiltChoiceByUser"); }
            // Written directly to the column with no update event; SetAllowAsBuiltChoiceInternal
            // receives the by-user flag separately.
            set { SetColumnValueDirect("IsAllowAsBuiltChoiceByUser", value); }
        }

        #endregion

        #region Edit Operations

        /// <summary>
        /// The old choice and by-user flag are captured before any change, so the undo request can
        /// restore both.
        /// </summary>
        internal void SetAllowAsBuiltChoice(AllowAsBuiltChoices choice, bool isByUser)
        {
            AllowAsBuiltChoices oldChoice = (AllowAsBuiltChoices)AllowAsBuiltChoiceId;
            bool oldByUser = IsAllowAsBuiltChoiceByUser;

            // An undo request is registered only while a column change request is in progress and
            // that request is not itself an undo. Replaying an undo therefore records no further
            // undo. The undo calls this same method with the old values.
            if (BusinessObjectFactory.CurrentColumnChangeRequest != null
                && (BusinessObjectFactory.CurrentColumnChangeRequest.UndoOfRequestUID == Guid.Empty))
            {
                mFactory.OnUndoCustomWorkRequest(mJob, BusinessObjectFactory.CurrentRequest.UID,
                                                 BusinessObjectRequestManager.CreateWorkRequest(new[] { mJob }, new[] { mJob },
                                                                                                this, "SetAllowAsBuiltChoice",
                                                                                                false, true, false, false,
                                                                                                "Undo setting Allow As-Built on " + this,
                                                                                                oldChoice, oldByUser));
            }

            // A non-None choice is applied to every ancestor first, walking up through Parent
            // until it is null, and then to this item with different flags, all inside one batch.
            // None is applied to this item alone, and ancestors keep their choice.
            if (choice != AllowAsBuiltChoices.None)
            {
                using (new BatchHelper(mJob, mFactory))
                {
                    for (CostItem curr = (CostItem)Parent; curr != null; curr = (CostItem)curr.Parent)
                        curr.SetAllowAsBuiltChoiceInternal(choice, true, false, false);
                    SetAllowAsBuiltChoiceInternal(choice, false, true, isByUser);
                }
            }
            else
            {
                SetAllowAsBuiltChoiceInternal(choice, false, false, isByUser);
            }
        }
        #endregion

    }
}
