/*
 * Keeps the values of a cost item consistent with its place in the cost item tree. Setting
 * man-hour factors rebuilds their product and recomputes hours and costs. A take-off quantity
 * change is pushed to child items by ratio, and pay quantity is worked out and pushed down to
 * children. Column captions, formats and read-only rules are decided per column and input source.
 * Suspension is worked out from the item's own flags and its parent's state. Three nullable caches
 * hold the derived suspension flags until SetIsSuspendedCachedValuesDirty clears them, and
 * mIsUpdatingSuspended stops the IsSuspended setter from walking the children a second time while
 * UpdateIsSuspended does it.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using System.Linq;

using TalvoNix.CostItemServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.ResourceServices.GUI;
using TalvoNix.CostItemServices.Parametric;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.PayItemServices;
using TalvoNix.PayItemServices.Alternates;

using TalvoNix.UtilityServices.Configuration;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices
{
    #region Publics
    public partial class CostItem : BusinessObject, ICostItem, IQuoteable, ITrackable, IComparable, ICollapsibleItem, IBenchmarkedObject, IBenchmarkObjectSettings, IAlternateItem, IAccountUtilizationCostItem, ICostItemAssemblyComponent, ICostItemAssemblyEmploymentComponent, IQuantityRollUpItem
    {
        #region Hours properties
        /// <summary>
        /// Read-only column holding the product of the ten ManHourFactor columns; SetManHourFactor
        /// and SetManHourFactors write it after changing a factor.
        /// </summary>
        [DatabaseColumn("ManHourFactorComposite", SqlDbType.Float, 8, IsReadOnly = true, HumanReadableIndex = 10.03f, DecimalPrecision = (DecimalPrecision)23, IsDisplayedInLookUpEdit = false)]
        public double ManHourFactorComposite
        {
            get
            {
                return GetColumnDouble("ManHourFactorComposite");
            }
            set
            {
                // The follow-up work runs only when the write reports a change and plug days are
                // not scheduled, so writing the same composite again does not reset plug days on
                // the parent or raise the negative-duration warning.
                if (SetColumnValueDirect("ManHourFactorComposite", value) && SchedulePlugDays == false)
                {
                    ResetPlugDaysOnParentIfNeeded();
                    ShowNegativeDurationScheduleWarningIfNeeded();
                }
            }
        }
        #endregion Hours properties

        #region To/From another CostItem

        /// <summary>
        /// Writes one factor column, then rebuilds the composite from all ten factors and
        /// re-applies the current Hours so that hours and costs follow the new composite. All of
        /// this runs inside one BatchHelper scope on the job and factory. Example: factor 1 at 1.1,
        /// factor 2 at 0.9 and the rest at 1 gives a composite of 0.99.
        /// </summary>
        public void SetManHourFactor(string factorColumnName, double value)
        {
            using (new BatchHelper(mJob, mFactory))
            {
                SetColumnValueDirect(factorColumnName, value);
                // A plain product, so a single factor of zero makes the composite zero.
                ManHourFactorComposite = ManHourFactor1 * ManHourFactor2 * ManHourFactor3 * ManHourFactor4 * ManHourFactor5 * ManHourFactor6 * ManHourFactor7 * ManHourFactor8 * ManHourFactor9 * ManHourFactor10;
                SetHours(Hours, CanHaveHours, /* reset costs */ true);
                SetCostsDirty();
            }
        }

        /// <summary>
        /// Copies ManHourFactor1 through ManHourFactor10 from another cost item by building each
        /// column name from its index, then recomputes the composite, hours and costs in the same
        /// order as SetManHourFactor.
        /// </summary>
        public void SetManHourFactors(CostItem sourceCostItem)
        {
            using (new BatchHelper(mJob, mFactory))
            {
                for (int factorIndex = 1; factorIndex <= 10; factorIndex++)
                {
                    string manHourFactorColumnName = "ManHourFactor" + factorIndex;
                    SetColumnValueDirect(manHourFactorColumnName, sourceCostItem.GetColumnDouble(manHourFactorColumnName));
                }
                ManHourFactorComposite = ManHourFactor1 * ManHourFactor2 * ManHourFactor3 * ManHourFactor4 * ManHourFactor5 * ManHourFactor6 * ManHourFactor7 * ManHourFactor8 * ManHourFactor9 * ManHourFactor10;
                SetHours(Hours, CanHaveHours, /* reset costs */ true);
                SetCostsDirty();
            }
        }

        /// <summary>
        /// Scales the child items' take-off quantities by the ratio of this item's new take-off
        /// quantity to originalQuantity. It does nothing when the quantity did not change. When the
        /// parent drops to zero, each child's old share is saved so it can be restored later.
        /// </summary>
        private void SetTakeOffQuantityOnChildren(Quantity originalQuantity, bool changeTotalCost, bool keepSubordinateQuantitiesWhenUnitCostChanges, bool changeLumpSumSubordinateQuantities)
        {
            if (originalQuantity != TakeOffQuantity)
            {
                using (new BatchHelper(mJob, mFactory))
                {
                    // NaN marks a zero original quantity, where scaling is impossible. Example:
                    // original 100 and new 150 give a ratio of 1.5, and a child at 20 becomes 30.
                    double ratio = originalQuantity.StoredValue == 0 ? double.NaN : TakeOffQuantity / originalQuantity;
                    
                    foreach (CostItem subordinate in ChildCostItems)
                    {
                        // Allocation distribution children keep their quantities whatever the
                        // parent does.
                        if (subordinate.IsAllocationDistribution) continue; // Allocation distributions not affected

                        // A child is changed when the caller forces lump-sum children to change.
                        // Otherwise it is changed only if it is driven by its superior item and
                        // neither was nor is contributing to this item's roll-up.
                        if (changeLumpSumSubordinateQuantities || (subordinate.QuantityDriver.IsSuperiorCI && !(mFactory as CostItemFactory).WasContributingToRollup(subordinate) && !RollUpUtil.IsContributing(this, subordinate)))
                        {
                            Quantity newQuantity = null;
                            Quantity newRatio = null;
                            if (!double.IsNaN(ratio))
                            {
                                // The share of the original parent quantity held by this child.
                                // Example: a child at 20 under an original 100 gives 0.2.
                                newRatio = subordinate.TakeOffQuantity / originalQuantity.StoredValue;
                                newQuantity = subordinate.TakeOffQuantity * ratio;
                            }
                            else if (subordinate.HasSavedQuantityRatio && subordinate.IsTakeOffQuantityZero)
                            {
                                // Restores a child that was zeroed earlier from its saved share.
                                // Example: a saved share of 0.2 and a new parent quantity of 150
                                // give 30.
                                newQuantity = subordinate.SavedQuantityRatio * TakeOffQuantity.StoredValue;
                            }

                            if (newQuantity != null)
                            {
                                // Passes the caller's flags through unchanged, so the child
                                // applies the same cost and lump-sum rules to its own update.
                                subordinate.SetTakeOffQuantity(newQuantity, changeTotalCost, true, true, keepSubordinateQuantitiesWhenUnitCostChanges, changeLumpSumSubordinateQuantities);
                            }
                            // Only a child that ended at zero stores its share. Example: a parent
                            // going from 100 to 0 gives a ratio of 0, so a child at 20 becomes 0
                            // and saves 0.2 for the later restore.
                            if (newRatio != null && subordinate.IsTakeOffQuantityZero) // We've just put it to zero
                            {
                                subordinate.SavedQuantityRatio = newRatio;
                            }
                        }
                    }
                }
            }
        }
        #endregion To/From another CostItem

        #region Pay Item Properties and Methods

        /// <summary>
        /// Computes PayQuantity based on TakeOffQuantity.
        /// </summary>
        public void SetPayQuantity()
        {
            // Guid.Empty means no particular pay item is being applied, so every child item is
            // recomputed by the loop in the private overload.
            SetPayQuantity(Guid.Empty);
        }

        /// <summary>
        /// Picks the ratio used to turn take-off quantity into pay quantity. Fixed-driver and job
        /// items use a ratio of 1. Superior-driven items with no pay item use the parent's
        /// pay/take-off ratio. All others use their pay item's original pay/forecast ratio, or 1
        /// when there is no pay item.
        /// </summary>
        public void SetPayQuantity(Guid payItemUid)
        {
            if (QuantityDriver.IsFixed || IsJobItem)
            {
                SetPayQuantity(TakeOffQuantity, payItemUid);
            }
            else if (QuantityDriver.IsSuperiorCI && PayItemUID.Equals(Guid.Empty))
            {
                CostItem parentCostItem = Parent as CostItem;
                // When the parent is not a CostItem, no branch sets a pay quantity and the column
                // keeps its old value.
                if (parentCostItem != null)
                {
                    // Example: a parent with pay 80 and take-off 100 gives 0.8, so a child with
                    // take-off 50 gets a pay quantity of 40.
                    double ratio = parentCostItem.PayQuantity / parentCostItem.TakeOffQuantity;
                    // A zero parent take-off gives NaN or infinity, so the ratio falls back to 1
                    // and pay quantity equals take-off.
                    if (double.IsNaN(ratio) || double.IsInfinity(ratio))
                    {
                        ratio = 1;
                    }
                    SetPayQuantity(TakeOffQuantity * ratio, payItemUid);
                }
            }
            else
            {
                double ratio = 1;
                if (PayItem != null)
                {
                    // The ratio comes from the pay item's original quantities, not its current
                    // ones; a zero forecast also falls back to 1.
                    ratio = PayItem.OriginalPayQuantity / PayItem.OriginalForecastQuantity;
                    if (double.IsNaN(ratio) || double.IsInfinity(ratio))
                    {
                        ratio = 1;
                    }
                }

                SetPayQuantity(TakeOffQuantity * ratio, payItemUid);
            }
        }

        /// <summary>
        /// Writes the pay quantity, recomputes it down the child tree and then recalculates pay
        /// costs. The dirty flag is set before anything else so that the recalculation at the end
        /// sees it.
        /// </summary>
        private void SetPayQuantity(Quantity quantity, Guid payItemUid)
        {
            mPayCostsAreDirty = true;

            SetColumnValueDirect("PayQuantity", quantity, true);
            
            foreach (CostItem subordinateCI in ChildCostItems)
            {
                // A child is skipped only when a specific pay item is being applied, the child has
                // that same pay item and the child's quantity is driven by its pay item. Every
                // other child is recomputed from its own take-off quantity.
                if (payItemUid.Equals(Guid.Empty) || subordinateCI.PayItemUID.Equals(Guid.Empty) || !payItemUid.Equals(subordinateCI.PayItemUID) || !subordinateCI.QuantityDriver.IsPayItem)
                {
                    subordinateCI.SetPayQuantity(payItemUid);
                }
            }

            CalculatePayCosts(false); /* redistribute is false because we (the CostItem) know better than the detail costs themselves. */
        }
        #endregion Pay Item Properties and Methods

        #region Costitem settings depending on Hourly

        /// <summary>
        /// These three overloads return the value run through GetGoodValue when the item can have
        /// hours, and the zero of that value's type when it cannot.
        /// </summary>
        private double GetActualHourlyValue(double val, bool canHaveHours)
        {
            return canHaveHours ? GetGoodValue(val) : 0;
        }
        private Quantity GetActualHourlyValue(Quantity value, bool canHaveHours)
        {
            return canHaveHours ? GetGoodValue(value) : ZeroQuantityObject;
        }
        private UnitQuantity GetActualHourlyValue(UnitQuantity value, bool canHaveHours)
        {
            return canHaveHours ? GetGoodValue(value) : ZeroUnitQuantityObject;
        }
        // The following methods return the actual value stored in the column if the canHaveHours object parameter is true
        // else it returns the "zero" value for that kind of object (0, Quantity.Zero, or UnitQuantity.Zero)
        private double SetHourlyColumnValueDirect(string columnName, double columnValue, out bool canHaveHours)
        {
            // The out parameter lets the caller reuse the CanHaveHours value read here instead of
            // reading it again.
            canHaveHours = CanHaveHours;
            double actualValue = GetActualHourlyValue(columnValue, canHaveHours);
            // An item that cannot have hours always stores zero, whatever value was passed in.
            SetColumnValueDirect(columnName, actualValue, !canHaveHours);

            // Unless plug days are scheduled, any change to an hourly column resets plug days.
            if (!SchedulePlugDays)
            {
                ResetPlugDays();
            }

            return actualValue;
        }
        /// <summary>
        /// Same steps as the double overload, for Quantity values.
        /// </summary>
        private Quantity SetHourlyColumnValueDirect(string columnName, Quantity columnValue, out bool canHaveHours)
        {
            canHaveHours = CanHaveHours;
            Quantity actualValue = GetActualHourlyValue(columnValue, canHaveHours);
            SetColumnValueDirect(columnName, actualValue, !canHaveHours);

            if (!SchedulePlugDays)
            {
                ResetPlugDays();
            }

            return actualValue;
        }
        /// <summary>
        /// Same steps as the double overload, for UnitQuantity values.
        /// </summary>
        private UnitQuantity SetHourlyColumnValueDirect(string columnName, UnitQuantity columnValue, out bool canHaveHours)
        {            
            canHaveHours = CanHaveHours;
            UnitQuantity actualValue = GetActualHourlyValue(columnValue, canHaveHours);
            SetColumnValueDirect(columnName, actualValue, !canHaveHours);

            if (!SchedulePlugDays)
            {
                ResetPlugDays();
            }

            return actualValue;
        }

        #endregion Costitem settings depending on Hourly

        #region DBE Cost Calculation
        /// <summary>
        /// Returns the cost credited to DBE participation for this item and, on the detail path,
        /// its subtree. Suspended items count nothing. An awarded item counts its own total cost
        /// when its awardee matches. A non-awarded item with a detail cost source sums its matching
        /// awarded employments (if it is a leaf) or its children (if not). Any other item returns
        /// 0.
        /// </summary>
        protected internal double GetDBETotalCost(MinorityTypes minorityType, bool useTakeOffQuantity)
        {
            if (IsSuspended)
            {
                return 0;
            }

            double dbeTotalCost = 0;

            if (IsAwarded)
            {

                // MinorityTypes.None counts every awardee. Otherwise the item counts when
                // AwardeeDBEType shares at least one bit with the requested type.
                if (minorityType == MinorityTypes.None || (AwardeeDBEType & (int)minorityType) != 0)
                {
                    // With pay quantities, cost is scaled by pay/take-off. Example: pay 90 over
                    // take-off 100 scales TotalCost by 0.9; a zero take-off goes through
                    // GetGoodValue.
                    double qtyRatio = useTakeOffQuantity ? 1 : GetGoodValue(PayQuantity / TakeOffQuantity);
                    dbeTotalCost = TotalCost * qtyRatio * MinorityGoalAllowance / ValidateMaxRevenuePercent;
                }

            }
            else
            {
                CostSource costSource = CostSource;
                
                if (costSource != null && costSource.IsDetail)
                {
                    if (IsLeaf)
                    {
                        foreach (Employment employee in Employments)
                        {
                            Resource resource = employee.Resource;
                            if (resource != null && resource.IsAwarded)
                            {
                                if (minorityType == MinorityTypes.None || (resource.AwardeeDBEType & (int)minorityType) != 0)
                                {
                                    // Each matching employment adds its own total cost times its
                                    // resource's DBE allowance, divided by
                                    // ValidateMaxRevenuePercent.
                                    dbeTotalCost += employee.TotalCost * resource.DbeAllowance / ValidateMaxRevenuePercent;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (CostItem subordinateCI in ChildCostItems)
                        {
                            // Recursion down the child tree; each child applies the suspension and
                            // award checks above to itself.
                            dbeTotalCost += subordinateCI.GetDBETotalCost(minorityType, useTakeOffQuantity);
                        }
                    }
                }
            }

            return dbeTotalCost;
        }
        #endregion DBE Cost Calculation
        #region Get MetaData
        /// <summary>
        /// Return humanly readable aliases for columns
        /// </summary>
        /// <param name="columnInfo"></param>
        /// <returns></returns>
        public override string GetHumanReadableColumnAlias(ColumnInfo columnInfo)
        {
            // Adjustment-value columns carry a cost category index in mIndex, and their caption is
            // built from that category's caption. If no category is found, the base alias is used.
            if (columnInfo.mIndex >= 0 && columnInfo.mColumnName.StartsWith("_AdjustmentValue@"))
            {
                CostCategory category = CostCategoryManager.GetCostCategory(columnInfo.mIndex);
                if (category != null)
                {
                    return String.Format(UIContent.CostItemAdjustmentValueColumnCaption, category.Caption);
                }
            }
            return base.GetHumanReadableColumnAlias(columnInfo);
        }

        /// <summary>
        /// Determines the precision you want for reading this column.  Greater than or equal to the precision
        /// used for input.
        /// </summary>
        /// <param name="columnInfo">The column to retrieve a precision from</param>
        /// <returns>The decimal precision for the column</returns>
        public override DecimalPrecision GetDecimalPrecision(ColumnInfo columnInfo)
        {
            // Precision for an adjustment column depends on whether that category's adjustment is
            // a percentage or an amount.
            if (columnInfo.mIndex >= 0 && columnInfo.mColumnName.StartsWith("_AdjustmentValue@"))
            {
                if (!GetAdjustmentIsPercent(columnInfo.mIndex))
                {
                    return DecimalPrecision.CostSummary;
                }
                else
                {
                    return DecimalPrecision.ShortPercent;
                }
            }
            return columnInfo.DecimalPrecision;
        }

        /// <summary>
        /// Determines the field format for this column
        /// </summary>
        /// <param name="columnInfo">The column to retrieve a format from</param>
        /// <returns>The fieldformat for the column</returns>
        public override FieldFormat GetFieldFormat(ColumnInfo columnInfo)
        {
            // Same percent-or-amount choice as GetDecimalPrecision, giving Percent or Currency
            // format.
            if (columnInfo.mIndex >= 0 && columnInfo.mColumnName.StartsWith("_AdjustmentValue@"))
            {
                if (!GetAdjustmentIsPercent(columnInfo.mIndex))
                {
                    return FieldFormat.Currency;
                }
                else
                {
                    return FieldFormat.Percent;
                }
            }
            return columnInfo.FieldFormat;
        }
        #endregion Get MetaData
        #region UI column read/write-ability methods

        ///<summary>
        ///IsColumnReadOnly is overridden so that CostItem default values are set correctly.
        ///The values set should mirror any overridden IsColumnReadOnly implementations at derived levels.
        ///This is mainly due to multi-editing where we have to get all default column values in
        ///one shot before notifying the user about columns that can't be edited.
        ///</summary>
        internal static bool IsColumnReadOnlyForPredefined(string columnName, InputSource inputSource)
        {
            // Schedule date columns are editable for normal input before any other rule is
            // checked.
            if (inputSource == InputSource.Normal && CostItemFactory.GetFactory().IsScheduleDateColumn(columnName))
            {
                return false;
            }

            // The whitelist is built on the first call and then reused.
            if (mEditableColumnNamesForPredefined == null)
            {
                mEditableColumnNamesForPredefined = new HashSet<string>(new string[] {"AllowAsBuiltChoice","AlternateUID",
                                                                                          "Code",
                                                                                          "CostSegmentUID", 
                                                                                          "CurrencyUID", 
                                                                                          "DefaultAccountUID",
                                                                                          "DefaultCostCurveUID",
                                                                                          "Description", 
                                                                                          "Include",
                                                                                          "IsAutoInclude",
                                                                                          "IsScheduled", 
                                                                                          "IsSuspendedByUser",
                                                                                          "Notes", 
                                                                                          "PayItemUID", 
                                                                                          "PlugDays", 
                                                                                          "PhaseCode", 
                                                                                          "ScheduleID", 
                                                                                          "SchedulePlugDays",
                                                                                          "UseCustomCostCategorization",
                                                                                          "UsesPayCost",
                                                                                          "SubjectCostType",
                                                                                          "BondAdjustmentAmount"});
            }
            if (mEditableColumnNamesForPredefined.Contains(columnName))
            {
                return false;
            }

            // Name patterns that stay editable. Any column name containing "Allocation" passes
            // except IsAllocationTypeUnitCost. Every column not matched here or above is read-only
            // for predefined items.
            if (columnName.StartsWith("UserTag") || columnName.StartsWith("UserDefined") || (columnName.Contains("Allocation") && columnName != "IsAllocationTypeUnitCost") /*Allocation Target and Source UIDs*/|| CostItemFactory.GetFactory().IsScheduleDateColumn(columnName) || CostItemGUIUtils.IsWbsUIDColumn(columnName))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Determines if the given column is read-only for the CostItemFactory
        /// in the context of the given inputsource
        /// </summary>
        /// <param name="columnName">the name of the column to check</param>
        /// <param name="inputSource">the context from where we're getting
        /// editability information (e.g. GUI)</param>
        /// <returns></returns>
        public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
        {
            // Allocation distributions are fully read-only. The checks below run in order, so an
            // earlier return wins over a later rule.
            if (IsAllocationDistribution)
            {
                return true;
            }

            // Assembly employment items accept changes only from calculations.
            if (IsCostItemAssemblyEmployment && inputSource != InputSource.Calculation)
            {
                return true;
            }

            bool isCICalculationLinkingAllowed = true;
            // Equals against the column info's nullable flag is true only when column info exists
            // and allows calculation linking. A column linked to an assembly calculation can then
            // be changed only by calculation input.
            if (isCICalculationLinkingAllowed.Equals(mFactory.GetColumnInfo(columnName)?.IsCalculationLinkingAllowed) && inputSource != InputSource.Calculation && CostItemAssemblyCalculationLinkFactory.GetLink(this, columnName) != null)
            {
                return true;
            }

            // This comes before the job item rule and before the later schedule-date branch, so
            // that branch only applies to non-normal input.
            if (inputSource == InputSource.Normal && (mFactory as CostItemFactory).IsScheduleDateColumn(columnName))
            {
                return false;
            }
            // Job items allow only ScheduleID, Description, TakeOffQuantity and UnitOfMeasureUID,
            // plus PlugDays for normal input.
            if (IsJobItem && columnName != "ScheduleID" && columnName != "Description" && columnName != "TakeOffQuantity" && columnName != "UnitOfMeasureUID")
            {
                if (inputSource == InputSource.Normal && columnName == "PlugDays")
                {
                    return false;
                }
                return true;
            }

            if (columnName == "TakeOffQuantity")
            {
                // Take-off quantity is locked under unit-cost allocation or a roll-up quantity
                // driver. It is also locked when the item cannot have a non-zero quantity and is
                // already zero.
                if ((IsAllocationEnabled && IsAllocationTypeUnitCost) || this.QuantityDriver?.IsRollUp == true)
                {
                    return true;
                }
                if (!CanHaveNonZeroTakeOffQuantity && IsTakeOffQuantityZero)
                {
                    return true;
                }
            }
            else if (columnName == "IsScheduled" && Parent.GetColumnString("WbsCode") != "0")
            {
                return true;
            }
            else if (columnName == "PlugDays")
            {
                // PlugDays is locked for non-normal input on a non-leaf item that is not rolled up
                // and has no rolled-up parent, or when the base class locks it.
                return (!IsLeaf && !IsScheduleRolledUp && GetParentScheduleRolledUpTo() == null && inputSource != InputSource.Normal) || base.IsColumnReadOnly(columnName, inputSource);
            }
            else if (columnName == "SchedulePlugDays")
            {
                // Plug-day scheduling can only be switched on leaf items.
                return (!IsLeaf || base.IsColumnReadOnly(columnName, inputSource));
            }
            else if (columnName == "WorkHoursPerDaySchedule" && inputSource != InputSource.Normal)
            {
                return true;
            }
            else if (columnName == "IsScheduleRolledUp" && GetParentScheduleRolledUpTo() != null)
            {
                return true;
            }
            else if (columnName == "IsScheduleWbsByUser" && mJob.Schedule == JobFactory.GetFactory().DefaultSchedule)
            {
                return true;
            }
            else if (columnName == "ScheduleID" && mJob.Schedule == JobFactory.GetFactory().DefaultSchedule)
            {
                return true;
            }
            else if (columnName == "UsePeriodQuantities" && !GetCanHavePeriodQuantities())
            {
                return true;
            }
            else if (columnName == "PhaseCode")
            {
                if (mJob.IsPhaseCodeAutoGenerated)
                {
                    return true;
                }

                if (mJob.IsPhaseCodeReadOnlyWhenAsBuilt && !mJob.IsTrackingByAccount)
                {
                    // Only the first progress item returned for this cost item is checked. Its
                    // completed quantity or actual cost must exceed 1e-8 for the phase code to
                    // lock, so floating-point residue near zero does not count as progress.
                    ArrayList progessItems = BusinessObjectManager.Instance.GetFactory("ProgressItems").GetBusinessObjects(mJob, "CostItemUID", UID);
                    BusinessObject progressItem = progessItems.Count == 0 ? null : (BusinessObject)progessItems[0];
                    if (progressItem != null && (progressItem.GetColumnQuantity("QuantityComplete").Value > 1e-8 || progressItem.GetColumnDouble("TotalCostActual") > 1e-8))
                    {
                        return true;
                    }
                }
            }
            else if (columnName == "Days" && inputSource == InputSource.Normal && IsLeaf && !CanHaveHours)
            {
                return true;
            }
            else if (columnName == "UnitCost" || columnName == "TotalCost")
            {
                return (!CanEditUnitAndTotalCosts) || base.IsColumnReadOnly(columnName, inputSource);
            }
            else if (columnName == "IsSuspendedByUser")
            {
                // The user flag can be toggled only when the item can be suspended and its parent
                // is not suspended. On top of that, the item must be either unsuspended or
                // suspended by the user; an item suspended for any other reason cannot be toggled.
                if (CanSuspend)
                {
                    if (Parent == null || !(Parent as CostItem).IsSuspended)
                    {
                        if (!IsSuspended || IsSuspendedByUser)
                        {
                            return base.IsColumnReadOnly(columnName, inputSource);
                        }
                    }
                }
                return true;
            }
            else if (columnName == "IsAutoInclude")
            {
                // Auto-include is editable only on library jobs, for items with a parent whose own
                // auto-include is on.
                if (Parent != null && JobAttachedTo.IsLibraryJob)
                {
                    if (Parent == null || (Parent as CostItem).IsAutoInclude)
                    {
                        return base.IsColumnReadOnly(columnName, inputSource);
                    }
                }
                return true;
            }
            else if (columnName == "QuoteGroupUID")
            {
                return IsPredefined || base.IsColumnReadOnly(columnName, inputSource);
            }
            else if (columnName == "DisplayedAssemblyQuantity")
            {
                // Locked unless at least one assembly employment is not a dependent employment.
                return !AssemblyEmployments.OfType<AssemblyEmployment>().Any(ae => !ae.IsDependentEmployment) || base.IsColumnReadOnly(columnName, inputSource);
            }
            else if (columnName.StartsWith("ManHourFactor"))
            {
                // Man-hour factors can only be edited on items without children.
                return HasChildren || base.IsColumnReadOnly(columnName, inputSource);
            }
            else if (columnName == "RevenuePercent" || columnName == "RevenueTimingUID")
            {
                // Revenue settings are editable only on leaves whose pay item exists and does not
                // use default earnings rules.
                return !IsLeaf || PayItem == null || PayItem.UseDefaultEarningsRules || base.IsColumnReadOnly(columnName, inputSource);
            }
            else if (columnName == "UseCustomCostCategorization")
            {
                // Editable only for custom-dependent or predefined-dependent cost items.
                return (!(mFactory as CostItemFactory).IsCustomDependentCostItem(this)) && (!(mFactory as CostItemFactory).IsPredefinedDependentCostItem(this)) || base.IsColumnReadOnly(columnName, inputSource);
            }
            else if ((mFactory as CostItemFactory).IsScheduleDateColumn(columnName))
            {
                // Reached only for non-normal input; schedule dates need a manual schedule and a
                // scheduled item.
                return (!mJob.IsManualSchedule || !IsScheduled || base.IsColumnReadOnly(columnName, inputSource));
            }
            else if(columnName == "DefaultCostCurveUID")
            {
                if (IsUsingCostItemPeriods)
                {
                    return true;
                }
            }
            else if (columnName == "SecondaryUnitOfMeasureUID")
            {
                // Secondary UOM available only in Non-Converted ViewMode
                if (BusinessObjectFactory.CurrentViewMode == UnitOfMeasureViewMode.Dual || BusinessObjectFactory.CurrentViewMode == UnitOfMeasureViewMode.Converted)
                {
                    return true;
                }       
            }
            else if (columnName == "CurrencyUID")
            {
                // The currency is locked once the item has a current budget.
                return HasCurrentBudget || base.IsColumnReadOnly(columnName, inputSource);
            }
            else if (columnName == "AllowAsBuiltChoice" && mJob.IsTrackingAllowedForAnyItem)
            {
                return true;
            }
            else if (columnName == "AlternateUID")
            {
                // An alternate can be assigned only to CBS items that can be suspended.
                if (!IsCBSItem || !CanSuspend)
                {
                    return true;
                }
            }

            // Top-level category costs can be typed only when take-off quantity is non-zero and
            // the cost source exists and is neither detail nor quote.
            if (columnName.StartsWith("_TopLevelCategoryTotalCost@") || columnName.StartsWith("_TopLevelCategoryUnitCost@"))
            {
                return IsTakeOffQuantityZero || CostSource == null || CostSource.IsDetail || CostSource.IsQuote || base.IsColumnReadOnly(columnName, inputSource);
            }

            // Assembly read-only components are checked after every per-column branch that did not
            // return.
            if (IsCostItemAssemblyReadOnlyComponent(columnName))
            {
                return true;
            }

            return base.IsColumnReadOnly(columnName, inputSource);
        }
        #endregion UI column read/write-ability methods

        public UnitQuantity QuotedUnitCost
        {
            // Unit cost as calculated from the job's quote cost source, whatever source the item
            // currently uses.
            get { return GetCalculatedUnitCost(CostSourceFactory.GetFactory().GetQuoteCostSource(mJob)); }
        }

        /// <summary>
        /// Display forms of the calculated unit costs, each passed through
        /// GetDisplayedUnitCostValue.
        /// </summary>
        public double DisplayedDetailUnitCost
        {
            get { return GetDisplayedUnitCostValue(DetailUnitCost); }
        }

        public double DisplayedPlugUnitCost
        {
            get { return GetDisplayedUnitCostValue(PlugUnitCost); }
        }

        public double DisplayedQuotedUnitCost
        {
            get { return GetDisplayedUnitCostValue(QuotedUnitCost); }
        }

        #region Reproduce costitems

        /// <summary>
        /// These flags come from the factory's saved reproduction info, so every item of that
        /// factory reads the same values.
        /// </summary>
        protected bool KeepPayRules
        {
            get { return (mFactory as CostItemFactory).SavedReproductionInfo.KeepPayRules; }
        }

        protected bool KeepQuantity
        {
            get { return (mFactory as CostItemFactory).SavedReproductionInfo.KeepQuantity; }
        }

        protected bool KeepDefaultProperties
        {
            get { return (mFactory as CostItemFactory).SavedReproductionInfo.KeepDefaultProperties; }
        }

        protected bool IsReproductionInProgress
        {
            get { return (mFactory as CostItemFactory).SavedReproductionInfo.IsInProgress; }
        }
        #endregion Reproduce costitems

        #region Suspended methods

        /// <summary>
        /// Calculated, not stored. The value is cached until SetIsSuspendedCachedValuesDirty clears
        /// it, and UpdateIsSuspended publishes it through OnBusinessObjectUpdated.
        /// </summary>
        [DatabaseColumn("IsSuspendedInQuotes", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool IsSuspendedInQuotes
        {
            get
            {
                if (!mIsSuspendedInQuotes.HasValue)
                {
                    // The parent term walks up the tree, because CausesChildSuspensionInQuotes
                    // reads the parent's own IsSuspendedInQuotes.
                    mIsSuspendedInQuotes = IsSuspendedByUser || (ParentCostItem?.CausesChildSuspensionInQuotes ?? false)
                                           || IsPayItemSuspended || !(Alternate.IsActive) || IsOverriddenByAlternate;
                }

                return mIsSuspendedInQuotes.Value;
            }
        }

        /// <summary>
        /// Clears the three cached suspension flags. The recursive form also clears the whole
        /// subtree, since each child's cached value is built from its parent's.
        /// </summary>
        private void SetIsSuspendedCachedValuesDirty(bool recursive)
        {
            mIsSuspendedInQuotes = null;
            mIsSuspendedForRollup = null;
            mIsSuspendedForDetailCost = null;

            if (recursive)
            {
                foreach (CostItem existingChild in Children)
                {
                    existingChild.SetIsSuspendedCachedValuesDirty(recursive);
                }
            }
        }

        /// <summary>
        /// Same own reasons as IsSuspended, without the parent cost source or quantity rules. Only
        /// a parent that is itself suspended for roll-up passes suspension down.
        /// </summary>
        public bool IsSuspendedForRollUp
        {
            get
            {
                if (!mIsSuspendedForRollup.HasValue)
                {
                    var isSuspended = IsSuspendedByUser || IsAllocated || IsPayItemSuspended || !(Alternate.IsActive) || IsOverriddenByAlternate;

                    if (!isSuspended)
                    {
                        isSuspended = ParentCostItem?.IsSuspendedForRollUp ?? false;
                    }

                    mIsSuspendedForRollup = isSuspended;
                }

                return mIsSuspendedForRollup.Value;
            }
        }

        /// <summary>
        /// Like IsSuspendedForRollUp, except that a parent with zero take-off quantity also
        /// suspends this item for detail cost.
        /// </summary>
        public bool IsSuspendedForDetailCost
        {
            get
            {
                if (!mIsSuspendedForDetailCost.HasValue)
                {
                    var isSuspended = IsSuspendedByUser || IsAllocated || IsPayItemSuspended || !(Alternate.IsActive) || IsOverriddenByAlternate;

                    if (!isSuspended)
                    {
                        var parent = ParentCostItem;

                        // Both comparisons use == true, so a missing parent leaves the item
                        // unsuspended.
                        isSuspended = parent?.IsSuspendedForDetailCost == true || parent?.IsTakeOffQuantityZero == true;
                    }

                    mIsSuspendedForDetailCost = isSuspended;
                }

                return mIsSuspendedForDetailCost.Value;
            }
        }

        /// <summary>
        /// The item is a leaf for quotes only when it is a leaf and unsuspended on its own account,
        /// and no ancestor up to the root is a leaf, suspended by the user, pay-item suspended,
        /// inactive or overridden by an alternate, or at zero quantity.
        /// </summary>
        public bool IsLeafInQuotes
        {
            get
            {
                var isLeafForDetailCost = IsLeaf; // only calculate once

                var isLeaf = GetIsLeaf() && !IsSuspendedByUser && !IsPayItemSuspended
                                            && Alternate.IsActive && !IsOverriddenByAlternate;

                if (isLeaf)
                {
                    // we're a leaf by ourselves but that's just it, we're
                    // the only one, so check if some parent up in the
                    // CostItem tree is also a leaf.
                    for (CostItem parent = (CostItem)Parent; parent != null; parent = (CostItem)parent.Parent)
                    {
                        if (parent.IsLeaf || parent.IsSuspendedByUser || parent.IsPayItemSuspended || !(parent.Alternate.IsActive)
                            || parent.IsOverriddenByAlternate || parent.IsTakeOffQuantityZero)
                        {
                            isLeaf = false;
                            break;
                        }
                    }
                }

                return isLeaf;
            }
        }
        #endregion Suspended methods

        #region Calculated Cost Sources

        public virtual UnitQuantity PlugUnitCost
        {
            get { return GetCalculatedUnitCost(CostSourceFactory.GetFactory().GetPlugCostSource(mJob)); }
        }

        public virtual UnitQuantity DetailUnitCost
        {
            get { return GetCalculatedUnitCost(CostSourceFactory.GetFactory().GetDetailCostSource(mJob)); }
        }

        /// <summary>
        /// Returns null when the item is not suspended. Otherwise it returns one line per reason
        /// that applies, so several reasons can be listed together.
        /// </summary>
        public string SuspendedReasons
        {
            get
            {
                if (IsSuspended == false)
                {
                    return null;
                }
                StringBuilder reasonsBuilder = new StringBuilder();

                if (IsSuspendedByUser)
                {
                    reasonsBuilder.AppendLine(UIContent.CostItemSuspendedReasonManual);
                }

                if (Parent != null)
                {
                    CostItem parentCostItem = Parent as CostItem;
                    if (parentCostItem.IsSuspended)
                    {
                        reasonsBuilder.AppendLine(UIContent.CostItemSuspendedReasonParentSuspended);
                    }
                    // A parent whose cost source is set but not detail is reported as a reason
                    // here.
                    if (parentCostItem.CostSource != null && !parentCostItem.CostSource.IsDetail)
                    {
                        reasonsBuilder.AppendLine(UIContent.CostItemSuspendedReasonParentNotDetail);
                    }
                    if (parentCostItem.IsTakeOffQuantityZero)
                    {
                        reasonsBuilder.AppendLine(UIContent.CostItemSuspendedReasonParentZeroQuantity);
                    }
                }

                if (IsPayItemSuspended)
                {
                    reasonsBuilder.AppendLine(UIContent.CostItemSuspendedReasonPayItemSuspended);
                }

                if (IsAllocated)
                {
                    reasonsBuilder.AppendLine(UIContent.CostItemSuspendedReasonIsAllocated);
                }

                if (IsOverriddenByAlternate)
                {
                    reasonsBuilder.AppendLine(UIContent.CostItemSuspendedReasonOverriddenByOtherAlternate);
                }

                if (Alternate != null && !Alternate.IsActive)
                {
                    reasonsBuilder.AppendLine(UIContent.CostItemSuspendedReasonAlternateNotActive);
                }

                return reasonsBuilder.ToString();
            }
        }

        /// <summary>
        /// The getter reads by the stored column index. The setter does nothing unless the value
        /// changes, and then runs the dependent updates inside one batch over the job, pay item and
        /// employment factories.
        /// </summary>
        [DatabaseColumn("IsSuspended", SqlDbType.Bit, 1)]
        public bool IsSuspended
        {
            get
            {
                return GetColumnBool(mIsSuspendedIndex);
            }
            set
            {
                if (GetColumnBool("IsSuspended") != value)
                {
                    using (new BatchHelper(mJob, PayItemFactory.GetFactory(), EmploymentFactory.GetFactory()))
                    {
                        SetColumnValueDirect("IsSuspended", value);

                        OnEmploymentsUpdated();

                        // While UpdateIsSuspended is running on this item, it handles the children
                        // itself, so the setter skips them to avoid visiting them twice.
                        if (!mIsUpdatingSuspended)
                        {
                            foreach (CostItem childCostItem in ChildCostItems)
                            {
                                childCostItem.UpdateIsSuspended();
                            }
                        }

                        RecurseCalculateIsLeaf();
                        // UpdateIsScheduled and ResetScheduleDates may change roll-up state, so
                        // the value is captured here and written back afterwards.
                        bool isScheduleRolledUp = IsScheduleRolledUp;
                        UpdateIsScheduled();
                        if (IsSuspendedInSchedule)
                        {
                            ResetScheduleDates();
                        }
                        IsScheduleRolledUp = isScheduleRolledUp;

                        RecurseSetCostsDirty();
                        UpdateAccountQuantity(false);
                        ResetPlugDaysOnParentIfNeeded();
                        UpdateDisplayedManAndEquipmentCount();
                        CalculateAllocationSourceQuantityFromTarget();
                    }
                }
            }
        }

        /// <summary>
        /// Default form: recomputes this item and then every descendant.
        /// </summary>
        internal void UpdateIsSuspended()
        {
            UpdateIsSuspended(/*updateChildren*/true);
        }

        /// <summary>
        /// A parent suspends a child when the parent is suspended, or its cost source is missing or
        /// not detail, or the parent has zero take-off while the child does not. Example: parent 0
        /// and child 5 suspends the child; parent 0 and child 0 does not suspend it by this rule.
        /// </summary>
        private bool CausesChildSuspension(CostItem child)
        {
            return IsSuspended || CostSource?.IsDetail != true || (IsTakeOffQuantityZero && !child.IsTakeOffQuantityZero);
        }

        private bool CausesChildSuspensionInQuotes
        {
            get
            {
                // Unlike CausesChildSuspension, zero take-off on the parent alone suspends
                // children in quotes.
                return IsSuspendedInQuotes || CostSource?.IsDetail != true || IsTakeOffQuantityZero;
            }
        }

        internal void UpdateIsSuspended(bool updateChildren)
        {
            // Marks this item as updating so that the IsSuspended setter does not recurse into
            // children. The finally block clears the mark even if a step throws.
            mIsUpdatingSuspended = true;

            try
            {
                // When children will be updated, each one clears its own caches. When they will
                // not, this item clears the whole subtree so that no stale value survives.
                SetIsSuspendedCachedValuesDirty(/*recursive*/ !updateChildren);

                // Assigning triggers the setter's dependent updates only when the result differs
                // from the stored value.
                IsSuspended = IsSuspendedByUser || ((Parent as CostItem)?.CausesChildSuspension(this) ?? false) || IsAllocated ||
                               IsPayItemSuspended || !(Alternate.IsActive) || IsOverriddenByAlternate;

                CalculateIsDependentSubjectItemLeaf();

                // IsSuspendedInQuotes has no setter, so a change notification is raised here with
                // its freshly computed value.
                OnBusinessObjectUpdated("IsSuspendedInQuotes", IsSuspendedInQuotes);
                UpdateQuantityFlagWarning();

                if (updateChildren)
                {
                    foreach (CostItem childCostItem in ChildCostItems)
                    {
                        childCostItem.UpdateIsSuspended(updateChildren);
                    }
                }
            }
            finally
            {
                mIsUpdatingSuspended = false;
            }
        }

        internal bool IsPayItemSuspended
        {
            get
            {
                // Items without a pay item are never pay-item suspended, and PayItem is read only
                // when a UID is set.
                return !PayItemUID.Equals(Guid.Empty) && PayItem.IsSuspended;
            }
        }
        #endregion

        #region ICostItem Members

        public bool IsDisconnected
        {
            get
            {
                // Five predefined IDs count as disconnected; IsDisconnectedRoot matches only the
                // Disconnected ID.
                return PredefinedID == (int)PredefinedItemIds.Disconnected || PredefinedID == (int)PredefinedItemIds.ForecastDetail || PredefinedID == (int)PredefinedItemIds.AssemblyComponent || PredefinedID == (int)PredefinedItemIds.AssemblyEmploymentPreview || PredefinedID == (int)PredefinedItemIds.MergePreview;
            }
        }
        public bool IsDisconnectedRoot
        {
            get
            {
                return PredefinedID == (int)PredefinedItemIds.Disconnected;
            }
        }

        public virtual Quantity Quantity
        {
            // The generic quantity for a cost item is its take-off quantity; QuantityColumnName
            // names the same column.
            get
            {
                return TakeOffQuantity;
            }
        }

        public virtual string QuantityColumnName
        {
            get
            {
                return "TakeOffQuantity";
            }
        }

        public virtual double DisplayedQuantity
        {
            get
            {
                return DisplayedTakeOffQuantity;
            }
        }

        /// <summary>
        /// The DBE allowance is the item's MinorityGoalAllowance, and the tax rate is the job's
        /// standard tax.
        /// </summary>
        public virtual double DbeAllowance
        {
            get
            {
                return MinorityGoalAllowance;
            }
        }

        public virtual double TaxRate
        {
            get
            {
                return mJob.StandardTax;
            }
        }

        public virtual bool IsAwardable(out string reasonWhyNot)
        {
            // ValidateCostSource returns null when the quote cost source is valid. Any other value
            // is passed back as the reason.
            reasonWhyNot = ValidateCostSource(CostSourceFactory.GetFactory().GetQuoteCostSource(mJob));
            return reasonWhyNot == null;
        }

        public virtual bool IsAwarded
        {
            get
            {
                // Any non-empty awardee UID counts as awarded.
                return AwardeeUID != Guid.Empty;
            }
        }
        #endregion
    }
    #endregion Publics
}
