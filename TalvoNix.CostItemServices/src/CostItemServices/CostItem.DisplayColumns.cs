/*
 * Decides how a cost item looks and what it shows in grid columns. GetDisplayStyle adds flags to
 * the base style for allocation, suspension, warnings, adjustments, benchmark bands and assembly
 * links, then passes the result to the static overload, which adds predefined and hierarchy-level
 * bands. GetDisplayColumnValueEx filters and substitutes cell values. It returns null to blank a
 * cell for hidden job or predefined columns, budgets that are not yet established, or adjustments
 * the user cannot view, and it sums leaf items for some job-level totals. The visibility checks
 * use name sets kept in fields that are built on first use and then reused. Items sort by their
 * hidden sort text, and parent or pay item quantities can be turned into takeoff quantities.
 */
namespace TalvoNix.CostItemServices
{
    using TalvoNix.CommonStrings;
    using TalvoNix.DataAccess;
    using TalvoNix.DataFoundationServices;
    using TalvoNix.JobServices;
    using TalvoNix.NetworkServices;
    using TalvoNix.PayItemServices;
    using TalvoNix.PayItemServices.Alternates;
    using TalvoNix.ResourceServices;
    using TalvoNix.SecurityServices;
    using TalvoNix.UserInterface;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Runtime.CompilerServices;
    using TalvoNix.JobServices.BenchmarkServices;
    using TalvoNix.CostItemServices.GUI;
    using TalvoNix.ActiveDirectoryServices;
    using System.Windows.Forms;
    using System.Security.Permissions;
    using ClosedXML.Excel;
    using TalvoNix.CostItemServices.Parametric;
    using System.Security;

    public partial class CostItem : BusinessObject, ICostItem, IQuoteable, ITrackable, IComparable, TalvoNix.JobServices.GUI.ICollapsibleItem, IBenchmarkedObject, IBenchmarkObjectSettings, IAlternateItem, IAccountUtilizationCostItem, ICostItemAssemblyComponent, ICostItemAssemblyEmploymentComponent, IQuantityRollUpItem
    {
        /// <summary>
        /// Each step only ORs flags in and none clears one, so a suspended allocated item carries
        /// both Allocated and Strikeout. Row-wide flags apply to every column. Column-specific
        /// flags apply only when the name matches. The level and predefined bands are added last by
        /// the overload.
        /// </summary>
        public override DisplayStyle GetDisplayStyle([ColumnName] string columnName)
        {
            DisplayStyle style = base.GetDisplayStyle(columnName);
            if (IsAllocated)
            {
                style |= DisplayStyle.Allocated;
            }
            if (IsAllocationDistribution)
            {
                style |= DisplayStyle.Distribution;
            }
            if (IsSuspended)
            {
                style |= DisplayStyle.Strikeout;
            }

            // A NaN quantity is the same case that GetDisplayColumnValueEx shows as the variation
            // text, so that cell also gets the warning style.
            if (columnName == "DisplayedAssemblyQuantity" && double.IsNaN(DisplayedAssemblyQuantity))
            {
                style |= DisplayStyle.Warning;
            }

            if (columnName == "HasAdjustmentValues" && HasAdjustmentValues)
            {
                style |= DisplayStyle.Adjustment;
            }

            if (columnName == "HasAdjustmentValuesBilling" && HasAdjustmentValuesBilling)
            {
                style |= DisplayStyle.Adjustment;
            }

            if (columnName == "QuantityFlagWarning" && QuantityFlagWarning)
            {
                style |= DisplayStyle.Warning;
            }

            // Every name starting with "Benchmark" goes to the classifier, but only names ending
            // in Variance or StdDev can get a band there; other benchmark columns get Normal.
            if (columnName.StartsWith("Benchmark"))
            {
                style |= GetBenchmarkClassDisplayStyle(this, columnName);
            }

            if (IsCostItemAssemblyEmployment)
            {
                style |= DisplayStyle.CostItemAssembly;
            }

            // The "== true" comparison treats missing column info as false, so unknown column
            // names skip the link lookup. A link on this item is checked first. For an assembly
            // employment item, a link on its source item also counts.
            if (mFactory.GetColumnInfo(columnName)?.IsCalculationLinkingAllowed == true)  // Condition: bool?== bool
            {
                if (CostItemAssemblyCalculationLinkFactory.GetLink(this, columnName) != null)  // This cost item has a calc link
                {
                    style |= DisplayStyle.CostItemAssembly;
                }
                else if (IsCostItemAssemblyEmployment && CostItemAssemblyCalculationLinkFactory.GetLink(GetCostItemAssemblySourceCostItem(), columnName) != null)
                {
                    style |= DisplayStyle.CostItemAssembly;
                }
            }

            // The value -1 means no adjustment check applies. The total adjustment columns map to
            // index 0. Top-level category adjustment columns map to a category index through their
            // column info.
            int adjustmentIndex = -1;
            if (columnName == "TotalAdjustmentAmount" || columnName == "TotalAdjustmentPercent" ||
                columnName == "TotalAdjustmentAmountBilling" || columnName == "TotalAdjustmentPercentBilling")
            {
                adjustmentIndex = 0;
            }
            else if (columnName.StartsWith("_TopLevelCategoryAdjustment"))
            {
                ColumnInfo columnInfo = CostItemFactory.GetFactory().GetColumnInfo(columnName);
                if (columnInfo != null)
                {
                    // The column's mIndex selects the position in TopLevelCategoryIndices, and
                    // that entry is the category index passed to HasChildAdjustments.
                    adjustmentIndex = CostCategoryManager.TopLevelCategoryIndices[columnInfo.mIndex];
                }
            }

            if (adjustmentIndex > -1)
            {
                // The billing or cost side is chosen by the name, so
                // "TotalAdjustmentPercentBilling" checks billing adjustments at index 0.
                bool onBilling = columnName.Contains("Billing");
                if (HasChildAdjustments(adjustmentIndex, onBilling))
                {
                    style |= DisplayStyle.Adjustment;
                }
            }

            return GetDisplayStyle(style, columnName);
        }

        /// <summary>
        /// Bands are tested from high to low with strict comparisons, so at most one band is set.
        /// For example, a variance of -12 with thresholds 20/10/5 gives an absolute value of 12,
        /// which is above the medium threshold of 10, so the result is Medium. A value exactly at a
        /// threshold drops to the next band, and values at or below the low threshold get no band.
        /// The job's flag mode must be on, ShowBenchmark must be true, and the display value must
        /// be non-null.
        /// </summary>
        internal static DisplayStyle GetBenchmarkClassDisplayStyle(BusinessObject businessObject, string columnName)
        {
            Job job = businessObject.JobAttachedTo;
            // This cast requires the passed object to implement IBenchmarkedObject.
            IBenchmarkedObject benchmarkedObj = (IBenchmarkedObject)businessObject;
            DisplayStyle st = DisplayStyle.Normal;
            if ((columnName.EndsWith("Variance")) &&
                job.IsBenchmarkFlagPercent && benchmarkedObj.ShowBenchmark &&
                (businessObject.GetDisplayColumnValue(columnName) != null))
            {
                // The property value is unboxed straight to double, so the column's property must
                // hold a double. The null guard above checks the display value, not this property
                // value.
                double value = Math.Abs((double)businessObject.GetPropertyValue(businessObject.Factory.GetColumnInfo(columnName)));
                if (value > job.BenchmarkFlagPercentHigh)
                {
                    st |= DisplayStyle.BenchmarkClassHigh;
                }
                else if (value > job.BenchmarkFlagPercentMed)
                {
                    st |= DisplayStyle.BenchmarkClassMedium;
                }
                else if (value > job.BenchmarkFlagPercentLow)
                {
                    st |= DisplayStyle.BenchmarkClassLow;
                }
            }
            else if (columnName.EndsWith("StdDev") &&
                job.IsBenchmarkFlagStandardDeviation && benchmarkedObj.ShowBenchmark &&
                (businessObject.GetDisplayColumnValue(columnName) != null))
            {
                double value = Math.Abs((double)businessObject.GetPropertyValue(businessObject.Factory.GetColumnInfo(columnName)));
                if (value > job.BenchmarkFlagStdDevHigh)
                {
                    st |= DisplayStyle.BenchmarkClassHigh;
                }
                else if (value > job.BenchmarkFlagStdDevMed)
                {
                    st |= DisplayStyle.BenchmarkClassMedium;
                }
                else if (value > job.BenchmarkFlagStdDevLow)
                {
                    st |= DisplayStyle.BenchmarkClassLow;
                }
            }
            return st;
        }

        public DisplayStyle GetDisplayStyle(DisplayStyle style, [ColumnName] string columnName)
        {
            // Passes this item's predefined flag, WBS code and hierarchy level, read through the
            // explicit interface, to the static overload.
            return GetDisplayStyle(style, columnName, IsPredefined, WbsCode, ((TalvoNix.JobServices.GUI.ICollapsibleItem)this).HierarchyLevel);
        }

        /// <summary>
        /// Level bands repeat every five levels. Levels 1 to 4 map to Level1 to Level4, level 5
        /// maps to Level5 through the 0 case, and level 7 becomes 2 and gets Level2. Predefined
        /// items get Predefined and no level band. A non-predefined level-1 item gets both
        /// Predefined and Level1. A negative level leaves a negative remainder that matches no
        /// case, so no band is added.
        /// </summary>
        public static DisplayStyle GetDisplayStyle(DisplayStyle style, [ColumnName] string columnName,
            bool isPredefined, string wbsCode, int level)
        {
            if (isPredefined || level == 1)
            {
                style |= DisplayStyle.Predefined;
            }

            if (!isPredefined)
            {
                level = level % 5;
                switch (level)
                {
                    case 1: style |= DisplayStyle.Level1; break;
                    case 2: style |= DisplayStyle.Level2; break;
                    case 3: style |= DisplayStyle.Level3; break;
                    case 4: style |= DisplayStyle.Level4; break;
                    case 0: style |= DisplayStyle.Level5; break;
                }
            }
            return style;
        }

        #region Display column visibilitiy / summary

        /// <summary>
        /// A column is visible for the job item if it is in the fixed set or if the factory reports
        /// it as a schedule date column. The set is created once, on the first call.
        /// </summary>
        public bool IsColumnVisibleForJob(string columnName)
        {
            if (mVisibleColumnNamesForJob == null)
            {
                mVisibleColumnNamesForJob = new HashSet<string>
                {
                    "CurrencyUID",
                    "PlugDays",
                    "IsScheduled",
                    "ScheduleID",
                    "IsScheduleRolledUp",
                    "IsScheduleWbsByUser",
                    "SchedulePlugDays",
                    "AlternateUID",
                    "AlternateDescription",
                    "LaborCostPerManHour",
                    "TotalCostPerManHour",
                    "TakeOffQuantity",
                    "UnitOfMeasureUID",
                    "UnitCost",
                    "OriginalBudgetQuantity",
                    "CurrentBudgetQuantity",
                    "HasExcelLinks",
                };
            }
            return ((CostItemFactory)mFactory).IsScheduleDateColumn(columnName) || mVisibleColumnNamesForJob.Contains(columnName);
        }

        /// <summary>
        /// Total columns visible for the job item are those with a summary format that are not
        /// unit-of-measure dependent. The set is built once from the factory's column infos.
        /// </summary>
        public bool IsTotalColumnVisibleForJob(string columnName)
        {
            if (mVisibleTotalColumnNamesForJob == null)
            {
                mVisibleTotalColumnNamesForJob = new HashSet<string>();
                foreach (ColumnInfo info in mFactory.ColumnInfos)
                {
                    if (!string.IsNullOrEmpty(info.SummaryFormat) && !info.mIsUnitOfMeasureDependentColumn)
                    {
                        mVisibleTotalColumnNamesForJob.Add(info.mColumnName);
                    }
                }
            }
            return mVisibleTotalColumnNamesForJob.Contains(columnName);
        }

        /// <summary>
        /// Subtracts the markup predefined item's value for the same column, so job-level figures
        /// leave markup out. For example, a TotalCost of 1,100 with a markup item of 100 gives
        /// 1,000. Without a markup item the total is returned unchanged.
        /// </summary>
        private double GetJobItemTotalWithoutMarkup(string columnName)
        {
            double total = GetColumnDouble(columnName);
            CostItem markupItem = CostItemFactory.GetFactory().GetCostItemFromPredefinedId(mJob, PredefinedItemIds.Markup);
            if (markupItem != null)
            {
                total -= markupItem.GetColumnDouble(columnName);
            }
            return total;
        }

        public override object GetPropertyValueForCustomSummary(ColumnInfo info, bool isCollapsed)
        {

            // The job item skips the base summary logic and reports its own display value, so leaf
            // sums and totals without markup appear in the summary.
            if (IsJobItem)
            {
                return GetDisplayColumnValue(info, info.mColumnName);
            }
            return base.GetPropertyValueForCustomSummary(info, isCollapsed);
        }

        /// <summary>
        /// The per-man-hour test runs before the job-visibility test, so these two columns stay
        /// hidden on predefined rows even though the job set lists them. After that, job-visible
        /// and budget columns are shown, and then the lazily built predefined set is checked.
        /// </summary>
        public virtual bool IsColumnVisibleForPredefined(string columnName)
        {
            if (columnName == "TotalCostPerManHour" ||
                columnName == "LaborCostPerManHour")
            {
                return false;
            }
            if (IsColumnVisibleForJob(columnName) ||
                ((CostItemFactory)mFactory).IsCurrentBudgetColumn(columnName) ||
                ((CostItemFactory)mFactory).IsOriginalBudgetColumn(columnName))
            {
                return true;
            }
            if (mVisibleColumnNamesForPredefined == null)
            {
                // Names starting with "_TopLevelCategoryAdjustment" also start with
                // "_TopLevelCategory", so the second Where removes them and adjustment columns
                // stay out of this set.
                mVisibleColumnNamesForPredefined = new HashSet<string>(
                    mFactory.ReadableColumnNames.OfType<string>().Where(name => name.StartsWith("UserTag") || name.StartsWith("UserDefined") || name.StartsWith("_TopLevelCategory") || CostItemGUIUtils.IsWbsColumn(name)).Where((name) => { return !name.StartsWith("_TopLevelCategoryAdjustment"); })
                    .Concat(new string[] {
                        "Code",
                        "WbsCode",
                        "Description",
                        "TotalCost",
                        "TotalCostBilling",
                        "TakeOffQuantity",
                        "UnitOfMeasureUID",
                        "Notes",
                        "DefaultAccountUID",
                        "DefaultAccountDescription",
                        "DefaultCostCurveUID",
                        "IsLeaf",
                        "QuoteGroupUID",
                        "PhaseCode",
                        "CostSegmentUID",
                        "DataSource",
                        "ReferenceNumber",
                        "LastChanged",
                        "LastChangedBy",
                        "IsAutoInclude",
                        "AllowAsBuiltChoice",
                        "IsAllocated",
                        "IsSuspendedByUser",
                        "AlternateUID",
                        "AlternateDescription",
                        "IsOverriddenByAlternate",
                        "HasExcelLinks",
                        "PayItemUID",
                        "PayItemLineNumber",
                        "PayItemPositionCode",
                        "PayItemDescription",
                        "PayQuantity",
                        "RevenuePercent",
                        "RevenueTimingUID",
                        "RevenueTotal",
                        })
                    );
            }
            return mVisibleColumnNamesForPredefined.Contains(columnName);
        }

        /// <summary>
        /// Covers the four total adjustment columns plus every factory column with the category
        /// adjustment prefix. It is used to blank these values when CanViewAdjustments is false.
        /// </summary>
        private bool IsAdjustmentColumn(string columnName)
        {
            if (mAdjustmentColumns == null)
            {
                mAdjustmentColumns = new HashSet<string>
                        {
                            "TotalAdjustmentAmount",
                            "TotalAdjustmentAmountBilling",
                            "TotalAdjustmentPercent",
                            "TotalAdjustmentPercentBilling"
                        };
                mAdjustmentColumns.UnionWith(mFactory.ColumnNames.Where(c => c.StartsWith("_TopLevelCategoryAdjustment")));
            }
            return mAdjustmentColumns.Contains(columnName);
        }
        #endregion

        /// <summary>
        /// Rules run in order and the first that returns wins; null blanks the cell. A new rule
        /// placed after the visibility block is never reached for columns that block hides.
        /// Anything left unmatched falls through to the base class.
        /// </summary>
        protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
        {
            bool isJobItem = IsJobItem;

            switch (columnName)
            {
                // A zero dependent-subject amount or rate shows as blank. A non-zero value breaks
                // out and continues through the later rules.
                case "DependentSubjectBillingAmount":
                    if (IsZero(DependentSubjectBillingAmount))
                    {
                        return null;
                    }
                    break;

                case "DependentSubjectBillingAmountRate":
                    if (IsZero(DependentSubjectBillingAmountRate))
                    {
                        return null;
                    }
                    break;

                case "DependentSubjectCost":
                    if (IsZero(DependentSubjectCost))
                    {
                        return null;
                    }
                    break;

                case "DependentSubjectCostRate":
                    if (IsZero(DependentSubjectCostRate))
                    {
                        return null;
                    }
                    break;
            }

            if (columnName == "RevenueTotal")
            {
                // For the job item, revenue is the sum of RevenueTotal over the job's leaf items
                // only. Other items format their own RevenueTotal.
                return GetDisplayedTotalCostValue(isJobItem ? Factory.GetBusinessObjects(mJob).Cast<CostItem>().Where(c => c.IsLeaf).Sum(c => c.RevenueTotal) : RevenueTotal);
            }

            if (columnName == "SecondaryUnitOfMeasureUID")
            {
                // The secondary unit column shows the secondary provider's UnitOfMeasureUID value.
                return mSecondaryUmProvider.GetDisplayColumnValue("UnitOfMeasureUID");
            }

            if ((columnName == "DefaultCostCurveUID") && IsUsingCostItemPeriods)
            {
                // When cost item periods are in use, the job's periods cost curve UID is shown in
                // place of the item's own curve.
                return CostCurveFactory.GetFactory().GetCostItemPeriodsCostCurve(mJob).UID;
            }

            // no budget available until after original budget is established
            if (((CostItemFactory)mFactory).IsCurrentBudgetColumn(columnName) || ((CostItemFactory)mFactory).IsOriginalBudgetColumn(columnName))
            {
                if (!mJob.IsOriginalBudgetEstablished)
                {
                    return null;
                }
            }

            // When tracking is allowed for any item in the job, the as-built choice cell is
            // blanked.
            if (columnName == "AllowAsBuiltChoice" && mJob.IsTrackingAllowedForAnyItem)
            {
                return null;
            }

            if (MultiLevelGroupUtil.IsMultiLevelColumnName(columnName))
            {
                return GetLevelDisplayValue(columnName);
            }

            // Adjustment values are blanked for users who cannot view adjustments. This applies
            // even while seeking filter values, because this check comes before the
            // IsSeekingFilterValue test.
            if (IsAdjustmentColumn(columnName) && CanViewAdjustments == false)
            {
                return null;
            }

            // The visibility rules below are skipped while filter values are being gathered, so
            // filtering still sees the real values behind blank cells.
            if (IsSeekingFilterValue == false)
            {
                if (columnName == "IsScheduled")
                {
                    // An unscheduled, unsuspended item whose rolled-up parent is scheduled shows
                    // blank here instead of false.
                    if ((IsScheduled == false) && (IsSuspended == false))
                    {
                        CostItem costItem = GetParentScheduleRolledUpTo();
                        if ((costItem != null) && (costItem.IsScheduled == true))
                        {
                            return null;
                        }
                    }
                }
                if (isJobItem)
                {
                    // Short-circuit when the column is description (a common needed value).
                    if (columnName == "Description")
                    {
                        return Description;
                    }
                    // Only human-readable columns are filtered. A column is blanked only if it is
                    // in neither the job-visible set nor the total-visible set.
                    if (info.IsHumanReadable && IsColumnVisibleForJob(columnName) == false && IsTotalColumnVisibleForJob(columnName) == false)
                    {
                        return null;
                    }
                }
                else if (IsPredefined)
                {
                    if (columnName == "WbsCode")
                    {
                        if (IsPredefinedOnTop)
                        {
                            return null;
                        }
                    }

                    // This filter applies only to subclasses. A plain predefined CostItem keeps
                    // every column, except WbsCode when it is predefined on top.
                    if (GetType() != typeof(CostItem) &&
                        info.IsHumanReadable &&
                        IsColumnVisibleForPredefined(columnName) == false)
                    {
                        return null;
                    }
                }
                else if (columnName == "HasAdjustmentValues" && SubsHaveAdjustmentValues)
                {
                    // Ordinary items whose sub-items carry adjustment values show this flag blank.
                    return null;
                }
            }

            if (columnName == "Include" && ViewContext is IDependentCostItem)
            {
                // When viewed from a dependent cost item, Include shows whether that context
                // includes this item.
                return ((IDependentCostItem)ViewContext).IsIncluded(this);
            }

            // Allocation columns read the assignment between the viewing cost item and this item.
            // If there is no assignment, evaluation falls through to the later rules.
            if (CostItemAllocationController.CustomColumnNames.Contains(columnName) && ViewContext is CostItem)
            {
                CostItem viewContext = (CostItem)ViewContext;
                if (columnName == "IncludeAllocationTarget")
                {
                    return AllocationAssignmentFactory.GetFactory().GetIsAssigned(mJob, viewContext, this);
                }
                AllocationAssignment assignment = AllocationAssignmentFactory.GetFactory().GetAllocationAssignment(mJob, viewContext, this);
                if (assignment != null)
                {
                    return assignment.GetDisplayColumnValue(columnName);
                }
            }

            if (columnName == "DisplayedAssemblyQuantity")
            {
                double quantity = DisplayedAssemblyQuantity;
                // NaN shows as the variation text in the grid, but the raw NaN is returned while
                // filter values are gathered.
                if (double.IsNaN(quantity) && !IsSeekingFilterValue)
                {
                    return Variation.VariationText;
                }
                return quantity;
            }

            if (columnName == "UsePeriodQuantities" && !GetCanHavePeriodQuantities())
            {
                return null;
            }
            if (columnName == "ManCountQuantity")
            {
                // The job item's man count sums only leaf detail CBS items. The equipment count
                // below uses the same filter.
                return isJobItem ? Factory.GetBusinessObjects(mJob).Cast<CostItem>().Where(c => c.IsLeaf && c.CostSource.IsDetail && c.IsCBSItem).Sum(c => c.ManCountQuantity) : ManCountQuantity;
            }
            if (columnName == "EquipCountQuantity")
            {
                return isJobItem ? Factory.GetBusinessObjects(mJob).Cast<CostItem>().Where(c => c.IsLeaf && c.CostSource.IsDetail && c.IsCBSItem).Sum(c => c.EquipCountQuantity) : EquipCountQuantity;
            }

            if (isJobItem && columnName == "TotalCost")
            {
                return GetDisplayedTotalCostValue(GetJobItemTotalWithoutMarkup(columnName));
            }
            else if (isJobItem && columnName == "UnitCost")
            {
                // For example, a total of 1,000 without markup over a takeoff display value of 50
                // gives a unit cost of 20. A zero takeoff gives infinity or NaN in double
                // arithmetic, which is passed to GetGoodValue.
                return GetGoodValue(GetDisplayedTotalCostValue(GetJobItemTotalWithoutMarkup("TotalCost")) / TakeOffQuantity.DisplayValue);
            }

            // The lookup sets are built from the name lists on first use. The billing set also
            // gets three extra names that are not in its source list.
            if (mTopLevelUnitCostNamesFast == null)
            {
                mTopLevelUnitCostNamesFast = new HashSet<string>(mTopLevelUnitCostNames);
            }
            if (mTopLevelTotalCostNamesFast == null)
            {
                mTopLevelTotalCostNamesFast = new HashSet<string>(mTopLevelTotalCostNames);
            }
            if (mTopLevelTotalCostBillingNamesFast == null)
            {
                mTopLevelTotalCostBillingNamesFast = new HashSet<string>(mTopLevelTotalCostBillingNames);
                mTopLevelTotalCostBillingNamesFast.Add("TotalCostBilling");
                mTopLevelTotalCostBillingNamesFast.Add("BillingRateAdjustment");
                mTopLevelTotalCostBillingNamesFast.Add("BillingRateMarkup");
            }

            if (mTopLevelUnitCostNamesFast.Contains(columnName))
            {
                return GetDisplayedUnitCostValue(GetColumnDouble(columnName));
            }

            if (mTopLevelTotalCostNamesFast.Contains(columnName) || mTopLevelTotalCostBillingNamesFast.Contains(columnName))
            {
                // The job item also excludes markup for these columns. For example, its
                // BillingRateMarkup is reduced by the markup item's BillingRateMarkup.
                return GetDisplayedTotalCostValue(isJobItem ? GetJobItemTotalWithoutMarkup(columnName) : GetColumnDouble(columnName));
            }

            return base.GetDisplayColumnValueEx(info, columnName);
        }

        /// <summary>
        /// Compares the hidden sorting text.
        /// </summary>
        /// <param name="obj">The obj.</param>
        /// <returns></returns>
        public override int CompareTo(object obj)
        {
            // A null or non-CostItem object returns -1. Ties on HiddenSort are broken by the
            // temporary helper index only when mUseHelperIndex is set.
            int result = -1;
            CostItem other = obj as CostItem;
            if (other != null)
            {
                result = HiddenSort.CompareTo(other.HiddenSort);

                if (result == 0 && mUseHelperIndex)
                {
                    result = mTempHelperIndex.CompareTo(other.mTempHelperIndex);
                }
            }
            return result;
        }

        /// <summary>
        /// Converts the parent method to a takeoff of just 1 variation.
        /// </summary>
        /// <returns>A takeoff of the parent quantity.</returns>
        private Quantity ConvertParentQuantity()
        {
            // With no parent, a stored quantity of 1 is used. Otherwise the parent's takeoff
            // quantity is wrapped for this item.
            if (Parent == null)
            {
                return new Quantity(this, 1, ViewDependentValueType.Stored);
            }
            return new Quantity(this, ((CostItem)Parent).TakeOffQuantity);
        }

        /// <summary>
        /// Converts the pay item method to a takeoff of just 1 variation.
        /// </summary>
        /// <returns>A takeoff of the pay item quantity.</returns>
        private Quantity ConvertPayItemQuantity()
        {
            // With no pay item, a stored quantity of 1 is used. Otherwise the pay item's original
            // forecast quantity is wrapped for this item.
            if (PayItem == null)
            {
                return new Quantity(this, 1, ViewDependentValueType.Stored);
            }
            return new Quantity(this, PayItem.OriginalForecastQuantity);
        }

        #region Cloning

        public override bool AllowCloneOverwrite
        {
            get
            {
                // Overwriting a clone is allowed only while a current allocation assignment
                // exists.
                return (CurrentAllocationAssignment != null);
            }
        }

        protected override void OnCloneOverwrite()
        {

        }

        #endregion
    }
}
