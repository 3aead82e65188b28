/*
 * Keeps a cost item's labour and equipment rates and totals in columns and keeps them in step with
 * its take-off quantity. The rate setters (per-UM rates and UM-per-period rates) store the entered
 * value, derive a total from TakeOffQuantity, pass it to SetHours or to the Days, Shifts, ManHours
 * or EquipHours properties, and finally record themselves in ProductionDriver. The ManHours setter
 * turns man hours into hours by dividing by the crew's man count. Man count is summed from the
 * employments of leaf items, or from detail children for parents, and cached in a field where NaN
 * means "recompute". UpdateDisplayedManAndEquipmentCount clears that cache, raises update
 * notifications and walks up the parent chain, or defers the work while counts are ignored or a
 * batch operation runs.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Windows.Forms;

using TalvoNix.CostItemServices.Parametric;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.PayItemServices;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.UserInterface;
using TalvoNix;



namespace TalvoNix.CostItemServices
{
    /// <summary>
    /// Class to wrap cost items.
    /// </summary>
    public partial class CostItem : BusinessObject, ICostItem, IQuoteable, ITrackable, IComparable, ICollapsibleItem, IBenchmarkedObject, IBenchmarkObjectSettings, IAlternateItem, IAccountUtilizationCostItem, ICostItemAssemblyComponent, ICostItemAssemblyEmploymentComponent, IQuantityRollUpItem
    {
        #region manhours / equipment hours


        /// <summary>
        /// Equipment hours factored.
        /// </summary>
        [DatabaseColumn("EquipHoursFactored", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
        public double EquipHoursFactored
        {
            // Returns the raw column value; only the setter passes the value through GetGoodValue
            // before it is written.
            get { return GetColumnDouble("EquipHoursFactored"); }
            set { SetColumnValueDirect("EquipHoursFactored", GetGoodValue(value)); }
        }


        /// <summary>
        /// Equipment hours per cost item quantity (Driver).
        /// </summary>
        [DatabaseColumn("EquipHoursPerUM", SqlDbType.Float, 8, HumanReadableIndex = 21, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Two, EnablingProperty = "CanHaveHours")]
        [ViewDependentColumn("EquipHoursPerUM", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
        public UnitQuantity EquipHoursPerUM
        {
            // The getter wraps the column read in GetGoodValue, unlike the Factored variants,
            // which return the raw column.
            get { return GetGoodValue(GetColumnUnitQuantity("EquipHoursPerUM")); }
            set
            {
                bool hasChanged = false;
                // SetHourlyColumnValueDirect writes the rate column and returns the value that the
                // derived total is computed from; hasChanged comes back as an out flag.
                UnitQuantity unitQuantity = this.SetHourlyColumnValueDirect("EquipHoursPerUM", value, out hasChanged);
                // Equipment hours are rate times take-off quantity, e.g. 0.5 hours per UM × 200 =
                // 100 equipment hours; the product is assigned through the EquipHours property
                // rather than written to a column.
                this.EquipHours = unitQuantity * this.TakeOffQuantity;
                // The driver is assigned after the derived total is written, so this property is
                // the driver left in place when the setter returns.
                this.ProductionDriver = (int)ProductionDrivers.EquipHoursPerUM;

            }
        }

        /// <summary>
        /// Equipment hours per UM for quantity.
        /// </summary>
        [DatabaseColumn("EquipHoursPerUMQuantity", SqlDbType.Float, 8)]
        [ViewDependentColumn("EquipHoursPerUMQuantity", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
        public UnitQuantity EquipHoursPerUMQuantity
        {
            get { return GetGoodValue(GetColumnUnitQuantity("EquipHoursPerUMQuantity")); }
            set { SetColumnValueDirect("EquipHoursPerUMQuantity", GetGoodValue(value)); }
        }

        /// <summary>
        /// Equipment hours per UM for summary.
        /// </summary>
        [DatabaseColumn("EquipHoursPerUMSummary", SqlDbType.Float, 8)]
        [ViewDependentColumn("EquipHoursPerUMSummary", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
        public UnitQuantity EquipHoursPerUMSummary
        {
            get { return GetGoodValue(GetColumnUnitQuantity("EquipHoursPerUMSummary")); }
            set { SetColumnValueDirect("EquipHoursPerUMSummary", GetGoodValue(value)); }
        }

        /// <summary>
        /// Equipment hours per UM for factored.
        /// </summary>
        [DatabaseColumn("EquipHoursPerUMFactored", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("EquipHoursPerUMFactored", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
        public UnitQuantity EquipHoursPerUMFactored
        {
            // Unlike the other three EquipHoursPerUM variants, the getter returns the column as
            // stored, without GetGoodValue.
            get { return GetColumnUnitQuantity("EquipHoursPerUMFactored"); }
            set { SetColumnValueDirect("EquipHoursPerUMFactored", GetGoodValue(value)); }
        }


        /// <summary>
        /// Hours per cost item quantity (Driver).
        /// </summary>
        [DatabaseColumn("HoursPerUM", SqlDbType.Float, 8, HumanReadableIndex = 19, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Two, EnablingProperty = "CanHaveHours")]
        [ViewDependentColumn("HoursPerUM", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
        public UnitQuantity HoursPerUM
        {
            // As with the other driver rates, reads are passed through GetGoodValue.
            get { return GetGoodValue(GetColumnUnitQuantity("HoursPerUM")); }
            set
            {
                bool hasChanged = false;

                // The out flag is passed on to SetHours below, so SetHours learns whether this
                // write changed the stored rate.
                UnitQuantity unitQuantity = this.SetHourlyColumnValueDirect("HoursPerUM", value, out hasChanged);

                // Hours are rate times take-off quantity, e.g. 0.25 hours per UM × 40 = 10 hours,
                // and they go to SetHours rather than to a property.
                SetHours(unitQuantity * this.TakeOffQuantity, hasChanged);

                // Set last, after SetHours has run, so HoursPerUM is the driver recorded for this
                // edit.
                this.ProductionDriver = (int)ProductionDrivers.HoursPerUM;

            }
        }

        /// <summary>
        /// Hours per UM for quantity.
        /// </summary>
        [DatabaseColumn("HoursPerUMQuantity", SqlDbType.Float, 8)]
        [ViewDependentColumn("HoursPerUMQuantity", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
        public UnitQuantity HoursPerUMQuantity
        {
            get { return GetGoodValue(GetColumnUnitQuantity("HoursPerUMQuantity")); }
            // The Quantity, Summary and Factored rate variants are plain column wrappers; their
            // setters start no recalculation and never change ProductionDriver.
            set { SetColumnValueDirect("HoursPerUMQuantity", GetGoodValue(value)); }
        }

        /// <summary>
        /// Hours per UM for summary.
        /// </summary>
        [DatabaseColumn("HoursPerUMSummary", SqlDbType.Float, 8)]
        [ViewDependentColumn("HoursPerUMSummary", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
        public UnitQuantity HoursPerUMSummary
        {
            get { return GetGoodValue(GetColumnUnitQuantity("HoursPerUMSummary")); }
            set { SetColumnValueDirect("HoursPerUMSummary", GetGoodValue(value)); }
        }

        /// <summary>
        /// Hours per UM for factored.
        /// </summary>
        [DatabaseColumn("HoursPerUMFactored", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("HoursPerUMFactored", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
        public UnitQuantity HoursPerUMFactored
        {
            // Returned without GetGoodValue, matching the other Factored getters in this file.
            get { return GetColumnUnitQuantity("HoursPerUMFactored"); }
            set { SetColumnValueDirect("HoursPerUMFactored", GetGoodValue(value)); }
        }

        /// <summary>
        /// Working hours per day.
        /// </summary>
        [DatabaseColumn("WorkHoursPerDay", SqlDbType.Float, 8, HumanReadableIndex = 19.1f, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Two, IsReadOnly=true)]
        public Double WorkHoursPerDay
        {
            // Stored exactly as given, with no GetGoodValue pass; the attribute marks the column
            // read-only, but the setter still writes it.
            get {return GetColumnDouble("WorkHoursPerDay");}
            // Nothing else in this file reads WorkHoursPerDay, so setting it starts no
            // recalculation of hours or days.
            set { SetColumnValueDirect("WorkHoursPerDay", value); }
        }


        /// <summary>
        /// Working hours per day.
        /// </summary>
        [DatabaseColumn("WorkHoursPerDaySchedule", SqlDbType.Float, 8, HumanReadableIndex = 19.2f, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Two)]
        public Double WorkHoursPerDaySchedule
        {
            // The attribute leaves this column editable, unlike WorkHoursPerDay; the value is
            // again stored as-is.
            get { return GetColumnDouble("WorkHoursPerDaySchedule"); }
            set { SetColumnValueDirect("WorkHoursPerDaySchedule", value); }
        }


        #endregion // manhours / equipment hours

        #region man count

        /// <summary>
        /// Man count.
        /// </summary>
        public Count ManCount => GetCount(re => re.IsManCountContributor && !(re.IsDependentEmployment));

        /// <summary>
        /// Man count of dependent employments.
        /// </summary>
        public Count ManCountMaintenance => GetCount(re => re.IsManCountContributor && re.IsDependentEmployment);
        

        /// <summary>
        /// Get count filtered using <paramref name="predicate"/>.
        /// </summary>
        /// <param name="predicate">Apply this function for each employment.</param>
        /// <returns>Count of Employements.</returns>
        public Count GetCount(Func<Employment, bool> predicate)
        {
            // A new Count is built on each call, and every employment the predicate accepts is
            // added to it; with no employments the result is an empty Count, and the predicate is
            // never called.
            Count count = new Count();
            foreach (Employment e in Employments)
                if (predicate(e))
                    count.AddEmployment(e);
            return count;
        }

        /// <summary>
        /// Get mancount or equipmentcount quantity for this item.
        /// </summary>
        /// <param name="predicate">Apply this function for each employment.</param>
        /// <param name="count">Auxillary storage Double.NaN means that count quantity has to be calculated.</param>
        /// <returns>Count.</returns>
        public double GetCountQuantity(Func<Employment, bool> predicate, ref double count)
        {
            // NaN is the sentinel for "not yet computed"; any other value in count is returned as
            // the cached result, and because count is passed by ref, the computed sum is written
            // back into the caller's field.
            if (double.IsNaN(count))
            {
                count = 0;
                // Leaf items sum their own employments; items with children ignore their own
                // employments and sum the children instead.
                ArrayList children = Children;
                if (children.Count == 0)
                {
                    // Each matching employment adds its Quantity.StoredValue, e.g. matching
                    // employments with stored values 2 and 3 give 5.
                    foreach (Employment e in Employments)
                        if (predicate(e))
                            count += e.Quantity.StoredValue;
                }
                else
                {
                    foreach (CostItem child in children)
                        if (!child.IsSuspended && child.CostSource.IsDetail)
                        {
                            // A fresh NaN local makes each child recompute from scratch on every
                            // call; the child's own cache field is neither read nor updated by the
                            // parent's roll-up.
                            double d = double.NaN;
                            count += child.GetCountQuantity(predicate, ref d);
                        }
                }
            }
            return count;
        }

        /// <summary>
        /// Update displayed man and equipment count field (mManCountQuantity or mEquipCountQuantity) for this cost item. 
        /// This function will be invoked in two ways:
        /// 1) when change is signaled from the employment list invoke this function for parent cost item;
        /// 2) when change is signaled for cost item, this function will invoke parent UpdateDisplayedManAndEquipmentCount.
        /// While a batch operation is in progress the change is cached by the factory instead of being published immediately.
        /// </summary>
        internal void UpdateDisplayedManAndEquipmentCount()
        {
            // The parameterless form always asks for propagation, so one call refreshes this item
            // and then every ancestor up to the root.
            UpdateDisplayedManAndEquipmentCount(true);
        }

        /// <summary>
        /// Update Displayed counts for parents.
        /// </summary>
        /// <param name="updateParent">When set to true, it will progress up the hierarchy tree.</param>
        internal void UpdateDisplayedManAndEquipmentCount(bool updateParent)
        {
            try
            {
                // While count changes are being ignored, the item only marks the update as
                // pending; the early return still runs the finally block, so ancestors are still
                // told to refresh.
                if (mIgnoreManEquipCountChanged)
                {
                    mIsUpdateDisplayedCountsPending = true;
                    return;
                }

                // During a batch operation on this job, the change is handed to the factory's
                // state-change cache under ManAndEquipmentCount; the pending flag is not cleared
                // on this path.
                if (mFactory.IsBatchOperationInProgress(mJob))
                {
                    CostItemFactory.GetFactory().CacheStateChange(this, CostItemFactory.StateChange.ManAndEquipmentCount);
                    return;
                }

                // Deleted items, and items being deleted, raise no notifications, but the pending
                // flag below is still cleared for them.
                if (!IsDeleted && !IsDeleting)
                {
                    // A NaN cache (never computed, or already invalidated) is reported as 0, so
                    // the old value in the notification is always a number.
                    double oldManCount = double.IsNaN(mManCountQuantity) ? 0 : mManCountQuantity;
                    double oldEquipCount = double.IsNaN(mEquipCountQuantity) ? 0 : mEquipCountQuantity;
                    // Both caches are reset before the notifications, so reading ManCountQuantity
                    // in the next line recomputes it through GetCountQuantity instead of returning
                    // the stale total.
                    mManCountQuantity = double.NaN;
                    mEquipCountQuantity = double.NaN;
                    // Old and recomputed man count are published under the column name, e.g. 0 → 4
                    // when a four-person crew is first added.
                    OnBusinessObjectUpdated("ManCountQuantity", oldManCount, ManCountQuantity);
                    OnBusinessObjectUpdated("EquipCountQuantity", oldEquipCount, EquipCountQuantity);
                }

                // Reached only when neither the ignore flag nor a batch operation deferred the
                // work, so a pending update is considered done.
                mIsUpdateDisplayedCountsPending = false;
            }
            finally
            {
                // Placed in finally, so the parent is refreshed after a normal return, after a
                // deferred early return and after an exception; the recursion stops at the top
                // item, where ParentCostItem is null.
                if (updateParent)
                {
                    // The parent is called through the parameterless overload, so propagation
                    // keeps climbing past it to every further ancestor.
                    ParentCostItem?.UpdateDisplayedManAndEquipmentCount();
                }
            }
        }

        /// <summary>
        /// Man count quantity.
        /// </summary>
        [DatabaseColumn("ManCountQuantity", SqlDbType.Float, 8, HumanReadableIndex = 9.9f, IsDatabaseColumn = false, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Two, SummaryFormat = "{0:n}", IsCustomSummary = true, IsReadOnly = true)]
        public double ManCountQuantity
        {
            // Uses the same filter as ManCount (man count contributors that are not dependent
            // employments), with mManCountQuantity as the NaN-keyed cache; the attribute marks
            // this as not a database column, so the value exists only in that field.
            get { return GetCountQuantity(re => re.IsManCountContributor && !(re.IsDependentEmployment), ref mManCountQuantity); }
        }


        #endregion // man count

        #region secondary quantity

        #region manhours

        /// <summary>
        /// Manhours quantity.
        /// </summary>
        [DatabaseColumn("ManHours", SqlDbType.Float, 8, HumanReadableIndex = 10, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Two, SummaryFormat = "{0:n}", IsCustomSummary = true, EnablingProperty = "CanHaveHours")]
        public double ManHours
        {
            get
            {
                // Man hours are read straight from the column; no crew size or production driver
                // is involved on read.
                return GetColumnDouble("ManHours");
            }
            set
            {
                bool hasChanged = false;

                // The value returned by SetHourlyColumnValueDirect is the one divided by the crew
                // size below.
                double oldValue = SetHourlyColumnValueDirect("ManHours", value, out hasChanged);

                // The crew size is the Duration of the same man count used by ManCount, so
                // dependent employments are not counted.
                double manCount = this.ManCount.Duration;

                // The zero check avoids dividing by an empty crew: with a returned value of 80 and
                // a man count of 4, SetHours gets 20 hours.
                if (manCount != 0)
                {
                    SetHours(oldValue / manCount, hasChanged);
                }
                else
                {
                    // With no crew, hours cannot be derived from man hours, so a production update
                    // is requested instead.
                    RequestUpdateProduction(true);
                }
                // When this setter is reached from the ManHoursPerUM or UMPerManHour setters,
                // those callers overwrite this driver value right after it returns.
                this.ProductionDriver = (int)ProductionDrivers.ManHours;
            }
        }

        /// <summary>
        /// Manhours of dependent maintenance employments.
        /// </summary>
        [DatabaseColumn("ManHoursMaintenance", SqlDbType.Float, 8, HumanReadableIndex = 10.001f, DecimalPrecision = DecimalPrecision.Two, IsReadOnly = true, IsDisplayedInLookUpEdit = false, SummaryFormat = "{0:n}", IsCustomSummary = true)]
        public double ManHoursMaintenance
        {
            get { return GetColumnDouble("ManHoursMaintenance"); }
            // Maintenance man hours are stored separately from ManHours, and writing them runs
            // none of the ManHours recalculation.
            set { SetColumnValueDirect("ManHoursMaintenance", GetGoodValue(value)); }
        }

        /// <summary>
        /// Manhours quantity for quantity.
        /// </summary>
        [DatabaseColumn("ManHoursQuantity", SqlDbType.Float, 8, HumanReadableIndex = 10.01f, DecimalPrecision = DecimalPrecision.Two, SummaryFormat="{0:n}", IsCustomSummary=true, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
        public double ManHoursQuantity
        {
            get { return GetColumnDouble("ManHoursQuantity"); }
            // ManHoursQuantity and ManHoursSummary are stored exactly as given, while the
            // maintenance and factored totals pass through GetGoodValue first.
            set { SetColumnValueDirect("ManHoursQuantity", value); }
        }

        /// <summary>
        /// Manhours quantity for summary.
        /// </summary>
        [DatabaseColumn("ManHoursSummary", SqlDbType.Float, 8, HumanReadableIndex = 10.02f, DecimalPrecision = DecimalPrecision.Two, SummaryFormat = "{0:n}", IsCustomSummary=true, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
        public double ManHoursSummary
        {
            get { return GetColumnDouble("ManHoursSummary"); }
            set { SetColumnValueDirect("ManHoursSummary", value); }
        }


        /// <summary>
        /// Manhours quantity for summary + dependent maintenance.
        /// </summary>
        [DatabaseColumn("ManHoursSummaryWithMaintenance", SqlDbType.Float, 8, HumanReadableIndex = 10.021f, DecimalPrecision = DecimalPrecision.Two, IsReadOnly = true, IsDisplayedInLookUpEdit = false, SummaryFormat = "{0:n}", IsCustomSummary = true)]
        public double ManHoursSummaryWithMaintenance
        {
            get { return GetColumnDouble("ManHoursSummaryWithMaintenance"); }
            // Written without any recalculation; nothing in this file derives it from
            // ManHoursSummary and ManHoursMaintenance.
            set { SetColumnValueDirect("ManHoursSummaryWithMaintenance", GetGoodValue(value)); }
        }


        /// <summary>
        /// Manhours quantity for factored.
        /// </summary>
        [DatabaseColumn("ManHoursFactored", SqlDbType.Float, 8, HumanReadableIndex = 10.04f, DecimalPrecision = DecimalPrecision.Two, IsReadOnly = true, IsDisplayedInLookUpEdit = false, SummaryFormat = "{0:n}", IsCustomSummary=true)]
        public double ManHoursFactored
        {
            get { return GetColumnDouble("ManHoursFactored"); }
            set { SetColumnValueDirect("ManHoursFactored", GetGoodValue(value)); }
        }


        /// <summary>
        /// Manhours per cost item quantity (Driver).
        /// </summary>
        [DatabaseColumn("ManHoursPerUM", SqlDbType.Float, 8, HumanReadableIndex = 20, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Two, EnablingProperty = "CanHaveHours")]
        [ViewDependentColumn("ManHoursPerUM", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
        public UnitQuantity ManHoursPerUM
        {
            get { return GetGoodValue(GetColumnUnitQuantity("ManHoursPerUM")); }
            set
            {
                bool hasChanged = false;

                // The rate column is written first, and the returned value is multiplied by the
                // take-off quantity.
                UnitQuantity unitQuantity = this.SetHourlyColumnValueDirect("ManHoursPerUM", value, out hasChanged);

                // Assigning through the ManHours property runs its full logic, e.g. 2 man hours
                // per UM × 50 = 100 man hours, then 100 ÷ a man count of 4 gives 25 hours for
                // SetHours.
                this.ManHours = unitQuantity * this.TakeOffQuantity;

                // Must stay after the ManHours assignment, because the ManHours setter records
                // ManHours as the driver and this line replaces it with ManHoursPerUM.
                this.ProductionDriver = (int)ProductionDrivers.ManHoursPerUM;
            }
        }

        /// <summary>
        /// Manhours per UM for quantity.
        /// </summary>
        [DatabaseColumn("ManHoursPerUMQuantity", SqlDbType.Float, 8)]
        [ViewDependentColumn("ManHoursPerUMQuantity", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
        public UnitQuantity ManHoursPerUMQuantity
        {
            get { return GetGoodValue(GetColumnUnitQuantity("ManHoursPerUMQuantity")); }
            // The Quantity, Summary and Factored man-hour rates are plain stored values; changing
            // them does not touch ManHours.
            set { SetColumnValueDirect("ManHoursPerUMQuantity", GetGoodValue(value)); }
        }

        /// <summary>
        /// Manhours per UM for summary.
        /// </summary>
        [DatabaseColumn("ManHoursPerUMSummary", SqlDbType.Float, 8)]
        [ViewDependentColumn("ManHoursPerUMSummary", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
        public UnitQuantity ManHoursPerUMSummary
        {
            get { return GetGoodValue(GetColumnUnitQuantity("ManHoursPerUMSummary")); }
            set { SetColumnValueDirect("ManHoursPerUMSummary", GetGoodValue(value)); }
        }

        /// <summary>
        /// Manhours per UM for factored.
        /// </summary>
        [DatabaseColumn("ManHoursPerUMFactored", SqlDbType.Float, 8, HumanReadableIndex = 10.041f, DecimalPrecision = DecimalPrecision.Two, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("ManHoursPerUMFactored", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
        public UnitQuantity ManHoursPerUMFactored
        {
            // Returned as stored, without GetGoodValue, like the other Factored rate getters.
            get { return GetColumnUnitQuantity("ManHoursPerUMFactored"); }
            set { SetColumnValueDirect("ManHoursPerUMFactored", GetGoodValue(value)); }
        }

        #endregion // manhours

        #region shifts

        /// <summary>
        /// Shifts per cost item quantity (Driver).
        /// </summary>
        [DatabaseColumn("ShiftsPerUM", SqlDbType.Float, 8, HumanReadableIndex = 18, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Two, EnablingProperty = "CanHaveHours")]
        [ViewDependentColumn("ShiftsPerUM", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
        public UnitQuantity ShiftsPerUM
        {
            get { return GetGoodValue(GetColumnUnitQuantity("ShiftsPerUM")); }
            set 
            {
                // ShiftsPerUM is the one driver here that goes to base.SetColumnValueDirect
                // directly instead of SetHourlyColumnValueDirect, and it checks the change flag
                // itself.
                UnitQuantity patchedValue = GetGoodValue(value);
                bool hasChanged = base.SetColumnValueDirect("ShiftsPerUM", patchedValue);

                // Shifts are recomputed only when the stored rate actually changed, e.g. 0.1
                // shifts per UM × 30 = 3 shifts; writing the same rate again leaves Shifts
                // untouched.
                if (hasChanged)
                {
                    this.Shifts = patchedValue * this.TakeOffQuantity;
                }
                // The driver is recorded even when the value was unchanged, so re-entering the
                // same rate still makes ShiftsPerUM the driver.
                this.ProductionDriver = (int)ProductionDrivers.ShiftsPerUM;
                
            }
        }

        /// <summary>
        /// Shifts per UM for quantity.
        /// </summary>
        [DatabaseColumn("ShiftsPerUMQuantity", SqlDbType.Float, 8)]
        [ViewDependentColumn("ShiftsPerUMQuantity", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
        public UnitQuantity ShiftsPerUMQuantity
        {
            get { return GetGoodValue(GetColumnUnitQuantity("ShiftsPerUMQuantity")); }
            // The Quantity, Summary and Factored shift rates are plain column wrappers that leave
            // Shifts alone.
            set { SetColumnValueDirect("ShiftsPerUMQuantity", GetGoodValue(value)); }
        }

        /// <summary>
        /// Shifts per UM for summary.
        /// </summary>
        [DatabaseColumn("ShiftsPerUMSummary", SqlDbType.Float, 8)]
        [ViewDependentColumn("ShiftsPerUMSummary", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
        public UnitQuantity ShiftsPerUMSummary
        {
            get { return GetGoodValue(GetColumnUnitQuantity("ShiftsPerUMSummary")); }
            set { SetColumnValueDirect("ShiftsPerUMSummary", GetGoodValue(value)); }
        }

        /// <summary>
        /// Shifts per UM for factored.
        /// </summary>
        [DatabaseColumn("ShiftsPerUMFactored", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("ShiftsPerUMFactored", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
        public UnitQuantity ShiftsPerUMFactored
        {
            get { return GetColumnUnitQuantity("ShiftsPerUMFactored"); }
            set { SetColumnValueDirect("ShiftsPerUMFactored", GetGoodValue(value)); }
        }

        #endregion // shifts

        #region days

        /// <summary>
        /// UM per day (Driver).
        /// </summary>
        [DatabaseColumn("UMPerDay", SqlDbType.Float, 8, HumanReadableIndex = 12, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Two, EnablingProperty = "CanHaveHours")]
        [ViewDependentColumn("UMPerDay", ViewDependency.UnitOfMeasure)]
        public Quantity UMPerDay
        {
            get { return GetGoodValue(GetColumnQuantity("UMPerDay")); }
            set 
            {
                bool hasChanged = false;

                // The rate column is written first; the returned quantity is the divisor for the
                // day count below.
                Quantity quantity = this.SetHourlyColumnValueDirect("UMPerDay", value, out hasChanged);

                // Days are take-off quantity divided by the daily rate, e.g. 120 ÷ 40 per day = 3
                // days; unlike the multiplying setters, the quotient is wrapped in GetGoodValue
                // before it is assigned, and the divisor can be a zero rate.
                this.Days = GetGoodValue(this.TakeOffQuantity / quantity);

                // Recorded after Days has been assigned, so UMPerDay is the driver left in place
                // by this edit.
                this.ProductionDriver = (int)ProductionDrivers.UMPerDay;
            }
        }

        /// <summary>
        /// UM per day for quantity.
        /// </summary>
        [DatabaseColumn("UMPerDayQuantity", SqlDbType.Float, 8)]
        [ViewDependentColumn("UMPerDayQuantity", ViewDependency.UnitOfMeasure)]
        public Quantity UMPerDayQuantity
        {
            get { return GetGoodValue(GetColumnQuantity("UMPerDayQuantity")); }
            // These daily-rate variants only store values; none of them recomputes Days or changes
            // ProductionDriver.
            set { SetColumnValueDirect("UMPerDayQuantity", GetGoodValue(value)); }
        }

        /// <summary>
        /// UM per day for summary.
        /// </summary>
        [DatabaseColumn("UMPerDaySummary", SqlDbType.Float, 8)]
        [ViewDependentColumn("UMPerDaySummary", ViewDependency.UnitOfMeasure)]
        public Quantity UMPerDaySummary
        {
            get { return GetGoodValue(GetColumnQuantity("UMPerDaySummary")); }
            set { SetColumnValueDirect("UMPerDaySummary", GetGoodValue(value)); }
        }

        /// <summary>
        /// UM per day for factored.
        /// </summary>
        [DatabaseColumn("UMPerDayFactored", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("UMPerDayFactored", ViewDependency.UnitOfMeasure)]
        public Quantity UMPerDayFactored
        {
            get { return GetColumnQuantity("UMPerDayFactored"); }
            set { SetColumnValueDirect("UMPerDayFactored", GetGoodValue(value)); }
        }

        #endregion // days

        #region equipment hours

        /// <summary>
        /// UM per equipment hour (Driver).
        /// </summary>
        [DatabaseColumn("UMPerEquipHour", SqlDbType.Float, 8, HumanReadableIndex = 16, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Two, EnablingProperty = "CanHaveHours")]
        [ViewDependentColumn("UMPerEquipHour", ViewDependency.UnitOfMeasure)]
        public Quantity UMPerEquipHour
        {
            get { return GetGoodValue(GetColumnQuantity("UMPerEquipHour")); }
            set
            {
                bool hasChanged = false;
                // The entered rate is stored first and then used as the divisor for equipment
                // hours.
                Quantity quantity = this.SetHourlyColumnValueDirect("UMPerEquipHour", value, out hasChanged);
                // Equipment hours are take-off quantity divided by the rate, e.g. 300 ÷ 25 UM per
                // equipment hour = 12, wrapped in GetGoodValue and assigned through the EquipHours
                // property.
                this.EquipHours = GetGoodValue(this.TakeOffQuantity / quantity);
                // Set last, so this rate is the driver left in place after the EquipHours
                // assignment.
                this.ProductionDriver = (int)ProductionDrivers.UMPerEquipHour;

            }
        }

        /// <summary>
        /// UM per equipment hour for quantity.
        /// </summary>
        [DatabaseColumn("UMPerEquipHourQuantity", SqlDbType.Float, 8)]
        [ViewDependentColumn("UMPerEquipHourQuantity", ViewDependency.UnitOfMeasure)]
        public Quantity UMPerEquipHourQuantity
        {
            get { return GetGoodValue(GetColumnQuantity("UMPerEquipHourQuantity")); }
            // The equipment-rate variants are storage only and do not feed back into EquipHours.
            set { SetColumnValueDirect("UMPerEquipHourQuantity", GetGoodValue(value)); }
        }

        /// <summary>
        /// UM per equipment hour for summary.
        /// </summary>
        [DatabaseColumn("UMPerEquipHourSummary", SqlDbType.Float, 8)]
        [ViewDependentColumn("UMPerEquipHourSummary", ViewDependency.UnitOfMeasure)]
        public Quantity UMPerEquipHourSummary
        {
            get { return GetGoodValue(GetColumnQuantity("UMPerEquipHourSummary")); }
            set { SetColumnValueDirect("UMPerEquipHourSummary", GetGoodValue(value)); }
        }

        /// <summary>
        /// UM per equipment hour for factored.
        /// </summary>
        [DatabaseColumn("UMPerEquipHourFactored", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("UMPerEquipHourFactored", ViewDependency.UnitOfMeasure)]
        public Quantity UMPerEquipHourFactored
        {
            get { return GetColumnQuantity("UMPerEquipHourFactored"); }
            set { SetColumnValueDirect("UMPerEquipHourFactored", GetGoodValue(value)); }
        }

        #endregion // equipment hours

        #region hours

        /// <summary>
        /// UM per hour (Driver).
        /// </summary>
        [DatabaseColumn("UMPerHour", SqlDbType.Float, 8, HumanReadableIndex = 14, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Two, EnablingProperty = "CanHaveHours")]
        [ViewDependentColumn("UMPerHour", ViewDependency.UnitOfMeasure)]
        public Quantity UMPerHour
        {
            get { return GetGoodValue(GetColumnQuantity("UMPerHour")); }
            set
            {
                bool hasChanged = false;

                // The out flag from this write goes on to SetHours together with the derived
                // hours.
                Quantity quantity = this.SetHourlyColumnValueDirect("UMPerHour", value, out hasChanged);

                // Hours are take-off quantity divided by the rate, e.g. 60 ÷ 15 UM per hour = 4
                // hours, wrapped in GetGoodValue; the same SetHours path is used by HoursPerUM
                // and, through crew division, by ManHours.
                SetHours(GetGoodValue(this.TakeOffQuantity / quantity), hasChanged);

                // Recorded after SetHours has run, so UMPerHour is the driver this edit leaves
                // behind.
                this.ProductionDriver = (int)ProductionDrivers.UMPerHour;

            }
        }

        /// <summary>
        /// UM per hour for quantity.
        /// </summary>
        [DatabaseColumn("UMPerHourQuantity", SqlDbType.Float, 8)]
        [ViewDependentColumn("UMPerHourQuantity", ViewDependency.UnitOfMeasure)]
        public Quantity UMPerHourQuantity
        {
            get { return GetGoodValue(GetColumnQuantity("UMPerHourQuantity")); }
            // The UM-per-hour variants store values only and trigger no SetHours call.
            set { SetColumnValueDirect("UMPerHourQuantity", GetGoodValue(value)); }
        }

        /// <summary>
        /// UM per hour for summary.
        /// </summary>
        [DatabaseColumn("UMPerHourSummary", SqlDbType.Float, 8)]
        [ViewDependentColumn("UMPerHourSummary", ViewDependency.UnitOfMeasure)]
        public Quantity UMPerHourSummary
        {
            get { return GetGoodValue(GetColumnQuantity("UMPerHourSummary")); }
            set { SetColumnValueDirect("UMPerHourSummary", GetGoodValue(value)); }
        }

        /// <summary>
        /// UM per hour for factored.
        /// </summary>
        [DatabaseColumn("UMPerHourFactored", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("UMPerHourFactored", ViewDependency.UnitOfMeasure)]
        public Quantity UMPerHourFactored
        {
            get { return GetColumnQuantity("UMPerHourFactored"); }
            set { SetColumnValueDirect("UMPerHourFactored", GetGoodValue(value)); }
        }

        #endregion // hours

        #region man hours

        /// <summary>
        /// UM per man hour (Driver).
        /// </summary>
        [DatabaseColumn("UMPerManHour", SqlDbType.Float, 8, HumanReadableIndex = 15, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Two, EnablingProperty = "CanHaveHours")]
        [ViewDependentColumn("UMPerManHour", ViewDependency.UnitOfMeasure)]
        public Quantity UMPerManHour
        {
            get { return GetGoodValue(GetColumnQuantity("UMPerManHour")); }
            set
            {
                bool hasChanged = false;
                // The entered rate is written first and returned as the divisor for man hours.
                Quantity quantity = this.SetHourlyColumnValueDirect("UMPerManHour", value, out hasChanged);
                // Man hours are take-off quantity divided by the rate, e.g. 200 ÷ 10 = 20, and
                // assigning ManHours then divides by the crew, so with a man count of 2, SetHours
                // gets 10 hours.
                this.ManHours = GetGoodValue(this.TakeOffQuantity / quantity);
                // Must follow the ManHours assignment, whose setter records ManHours as the
                // driver; this line replaces it with UMPerManHour.
                this.ProductionDriver = (int)ProductionDrivers.UMPerManHour;

            }
        }

        /// <summary>
        /// UM per man hour for quantity.
        /// </summary>
        [DatabaseColumn("UMPerManHourQuantity", SqlDbType.Float, 8)]
        [ViewDependentColumn("UMPerManHourQuantity", ViewDependency.UnitOfMeasure)]
        public Quantity UMPerManHourQuantity
        {
            get { return GetGoodValue(GetColumnQuantity("UMPerManHourQuantity")); }
            // Plain storage for the man-hour rate variants; none of them recomputes ManHours.
            set { SetColumnValueDirect("UMPerManHourQuantity", GetGoodValue(value)); }
        }

        /// <summary>
        /// UM per man hour for summary.
        /// </summary>
        [DatabaseColumn("UMPerManHourSummary", SqlDbType.Float, 8)]
        [ViewDependentColumn("UMPerManHourSummary", ViewDependency.UnitOfMeasure)]
        public Quantity UMPerManHourSummary
        {
            get { return GetGoodValue(GetColumnQuantity("UMPerManHourSummary")); }
            set { SetColumnValueDirect("UMPerManHourSummary", GetGoodValue(value)); }
        }

        /// <summary>
        /// UM per man hour for factored.
        /// </summary>
        [DatabaseColumn("UMPerManHourFactored", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("UMPerManHourFactored", ViewDependency.UnitOfMeasure)]
        public Quantity UMPerManHourFactored
        {
            get { return GetColumnQuantity("UMPerManHourFactored"); }
            // The Factored setter passes the value through GetGoodValue, but the getter above
            // returns the column unmodified.
            set { SetColumnValueDirect("UMPerManHourFactored", GetGoodValue(value)); }
        }

        #endregion // man hours

        #endregion // secondary quantity
    }
}
