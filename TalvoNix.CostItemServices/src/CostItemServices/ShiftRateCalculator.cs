/*
 * Keeps a weekly schedule of three shifts over seven days and derives totals, averages and
 * percentage splits from it; each day-shift cell holds one work-hour figure and three pay-hour
 * figures. Every value is a named column read and written through the BusinessObject column
 * helpers. Each input property writes through SetCalculatorValue, which opens a factory batch,
 * stores the value and, when the store returns true, calls SetCalculatorDirty. That method either
 * hands the calculator to the factory while a batch is in progress or runs Recalculate at once.
 * Recalculate writes the derived columns directly, so those writes do not start another
 * recalculation.
 */
using System;
using System.Data;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices
{
    #region BusinessObjectCategory ShiftRateCalculator

    /// <summary>
    /// Wage Determination ShiftRateCalculator.
    /// </summary>
    public class ShiftRateCalculator : BusinessObject
    {
        #region Construction

        #region Private

        #endregion

        #region Protected internal

        /// <summary>
        /// Takes no job or factory, unlike the other constructors, so nothing is passed to the base
        /// and no column is set here.
        /// </summary>
        protected internal ShiftRateCalculator()
        {
        }

        /// <summary>
        /// Creates a calculator in a job with only its Name set. CostItemUID stays unset until a
        /// caller assigns it.
        /// </summary>
        protected internal ShiftRateCalculator(Job job, string name, ShiftRateCalculatorFactory factory)
            : base(job, factory)
        {
            // Name is written straight to its column. No input cell changes, so no recalculation
            // is triggered.
            base.SetColumnValueDirect("Name", name);
        }

        /// <summary>
        /// Same as the name-only constructor, but it also fills CostItemUID, the column whose
        /// attribute marks it as the owner link to a cost item.
        /// </summary>
        protected internal ShiftRateCalculator(Job job, string name, Guid costItemUid, ShiftRateCalculatorFactory factory)
            : base(job, factory)
        {
            base.SetColumnValueDirect("Name", name);
            // The Guid is stored exactly as given, without the ConvertGuid step that the
            // CostItemUID property setter applies.
            base.SetColumnValueDirect("CostItemUID", costItemUid);
        }

        /// <summary>
        /// Builds a calculator from an array of column values handed straight to the base.
        /// Recalculate does not run here, so the derived columns hold whatever the array supplies.
        /// </summary>
        protected internal ShiftRateCalculator(Job job, object[] columnValues, ShiftRateCalculatorFactory factory)
            : base(job, columnValues, factory)
        {
        }

        #endregion

        #region Public

        #endregion

        #endregion

        #region Miscellaneous

        #region Private

        #endregion

        #region Protected internal

        #endregion

        #region Public

        /// <summary>
        /// Tells the user-interface layer which dialog type edits one record of this kind.
        /// </summary>
        public override Type GetRecordDialogType()
        {
            return typeof(GUI.ShiftRateCalculatorDialog);
        }

        /// <summary>
        /// Finds the calculator in the given job whose Name matches this one, using the factory
        /// that created this instance. The parent argument plays no part in the lookup. Name is
        /// declared unique, so the name alone identifies the counterpart.
        /// </summary>
        public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
        {
            // The cast of mFactory succeeds only when the instance was built with a
            // ShiftRateCalculatorFactory. Every constructor here that takes a factory requires
            // one; the parameterless constructor sets none.
            return ((ShiftRateCalculatorFactory)mFactory).GetShiftRateCalculator(job, this.Name);
        }

        /// <summary>
        /// Copies or moves this calculator into another job. The cloned flag is passed back from
        /// whichever base overload runs.
        /// </summary>
        public override BusinessObject CloneTo(Job job, bool isMove, out bool cloned)
        {
            // When the target is a library job, the base overload gets the CostItemUID column name
            // and a null value. A clone into a library job therefore treats the owner link
            // differently from a clone into an ordinary job.
            if (job.IsLibraryJob)
                return base.CloneTo(job, isMove, out cloned, "CostItemUID", null);
            else
                return base.CloneTo(job, isMove, out cloned);
        }

        /// <summary>
        /// Rebuilds every derived column from the 84 input cells and overwrites any earlier
        /// results. The order of the blocks matters. Shift totals come first because the grand
        /// totals are summed from them. The per-day totals follow, then the grand totals, then the
        /// loop that counts worked days and cells. The averages and percentages come last and need
        /// both the grand totals and the counts.
        /// </summary>
        public void Recalculate()
        {
            // A shift total sums one shift across days 0 to 6. For example, 8 work hours on Day0
            // through Day4 and nothing on Day5 and Day6 gives Shift1TotalWorkHours = 40.
            Shift1TotalWorkHours = 
                Shift1Day0WorkHours + Shift1Day1WorkHours + Shift1Day2WorkHours + Shift1Day3WorkHours + 
                Shift1Day4WorkHours + Shift1Day5WorkHours + Shift1Day6WorkHours;
            
            // Each Scale column is a separate pay-hour figure per cell and is totaled on its own.
            // The three scales are only combined later, in totalPayHours.
            Shift1TotalScale1 = 
                Shift1Day0Scale1 + Shift1Day1Scale1 + Shift1Day2Scale1 + Shift1Day3Scale1 + 
                Shift1Day4Scale1 + Shift1Day5Scale1 + Shift1Day6Scale1;
            
            Shift1TotalScale2 = 
                Shift1Day0Scale2 + Shift1Day1Scale2 + Shift1Day2Scale2 + Shift1Day3Scale2 + 
                Shift1Day4Scale2 + Shift1Day5Scale2 + Shift1Day6Scale2;
            
            Shift1TotalScale3 = 
                Shift1Day0Scale3 + Shift1Day1Scale3 + Shift1Day2Scale3 + Shift1Day3Scale3 + 
                Shift1Day4Scale3 + Shift1Day5Scale3 + Shift1Day6Scale3;
            
            // Shift 2 is totaled with the same pattern as shift 1, one sum of seven day cells per
            // value kind.
            Shift2TotalWorkHours = 
                Shift2Day0WorkHours + Shift2Day1WorkHours + Shift2Day2WorkHours + Shift2Day3WorkHours + 
                Shift2Day4WorkHours + Shift2Day5WorkHours + Shift2Day6WorkHours;
            
            Shift2TotalScale1 = 
                Shift2Day0Scale1 + Shift2Day1Scale1 + Shift2Day2Scale1 + Shift2Day3Scale1 + 
                Shift2Day4Scale1 + Shift2Day5Scale1 + Shift2Day6Scale1;
            
            Shift2TotalScale2 = 
                Shift2Day0Scale2 + Shift2Day1Scale2 + Shift2Day2Scale2 + Shift2Day3Scale2 + 
                Shift2Day4Scale2 + Shift2Day5Scale2 + Shift2Day6Scale2;
            
            Shift2TotalScale3 = 
                Shift2Day0Scale3 + Shift2Day1Scale3 + Shift2Day2Scale3 + Shift2Day3Scale3 + 
                Shift2Day4Scale3 + Shift2Day5Scale3 + Shift2Day6Scale3;
            
            // Shift 3 is totaled the same way, completing the per-shift totals that the grand
            // totals depend on.
            Shift3TotalWorkHours =
                Shift3Day0WorkHours + Shift3Day1WorkHours + Shift3Day2WorkHours + Shift3Day3WorkHours +
                Shift3Day4WorkHours + Shift3Day5WorkHours + Shift3Day6WorkHours;

            Shift3TotalScale1 =
                Shift3Day0Scale1 + Shift3Day1Scale1 + Shift3Day2Scale1 + Shift3Day3Scale1 +
                Shift3Day4Scale1 + Shift3Day5Scale1 + Shift3Day6Scale1;

            Shift3TotalScale2 =
                Shift3Day0Scale2 + Shift3Day1Scale2 + Shift3Day2Scale2 + Shift3Day3Scale2 +
                Shift3Day4Scale2 + Shift3Day5Scale2 + Shift3Day6Scale2;

            Shift3TotalScale3 =
                Shift3Day0Scale3 + Shift3Day1Scale3 + Shift3Day2Scale3 + Shift3Day3Scale3 +
                Shift3Day4Scale3 + Shift3Day5Scale3 + Shift3Day6Scale3;

            // A per-day total sums the three shifts on one day. Recalculate writes these columns
            // but does not read them again.
            TotalDay0WorkHours = Shift1Day0WorkHours + Shift2Day0WorkHours + Shift3Day0WorkHours;
            TotalDay0Scale1 = Shift1Day0Scale1 + Shift2Day0Scale1 + Shift3Day0Scale1;
            TotalDay0Scale2 = Shift1Day0Scale2 + Shift2Day0Scale2 + Shift3Day0Scale2;
            TotalDay0Scale3 = Shift1Day0Scale3 + Shift2Day0Scale3 + Shift3Day0Scale3;

            // Day1 through Day6 repeat the Day0 pattern. Each day gets four sums, one for
            // WorkHours and one for each Scale.
            TotalDay1WorkHours = Shift1Day1WorkHours + Shift2Day1WorkHours + Shift3Day1WorkHours;
            TotalDay1Scale1 = Shift1Day1Scale1 + Shift2Day1Scale1 + Shift3Day1Scale1;
            TotalDay1Scale2 = Shift1Day1Scale2 + Shift2Day1Scale2 + Shift3Day1Scale2;
            TotalDay1Scale3 = Shift1Day1Scale3 + Shift2Day1Scale3 + Shift3Day1Scale3;

            TotalDay2WorkHours = Shift1Day2WorkHours + Shift2Day2WorkHours + Shift3Day2WorkHours;
            TotalDay2Scale1 = Shift1Day2Scale1 + Shift2Day2Scale1 + Shift3Day2Scale1;
            TotalDay2Scale2 = Shift1Day2Scale2 + Shift2Day2Scale2 + Shift3Day2Scale2;
            TotalDay2Scale3 = Shift1Day2Scale3 + Shift2Day2Scale3 + Shift3Day2Scale3;

            TotalDay3WorkHours = Shift1Day3WorkHours + Shift2Day3WorkHours + Shift3Day3WorkHours;
            TotalDay3Scale1 = Shift1Day3Scale1 + Shift2Day3Scale1 + Shift3Day3Scale1;
            TotalDay3Scale2 = Shift1Day3Scale2 + Shift2Day3Scale2 + Shift3Day3Scale2;
            TotalDay3Scale3 = Shift1Day3Scale3 + Shift2Day3Scale3 + Shift3Day3Scale3;

            TotalDay4WorkHours = Shift1Day4WorkHours + Shift2Day4WorkHours + Shift3Day4WorkHours;
            TotalDay4Scale1 = Shift1Day4Scale1 + Shift2Day4Scale1 + Shift3Day4Scale1;
            TotalDay4Scale2 = Shift1Day4Scale2 + Shift2Day4Scale2 + Shift3Day4Scale2;
            TotalDay4Scale3 = Shift1Day4Scale3 + Shift2Day4Scale3 + Shift3Day4Scale3;

            TotalDay5WorkHours = Shift1Day5WorkHours + Shift2Day5WorkHours + Shift3Day5WorkHours;
            TotalDay5Scale1 = Shift1Day5Scale1 + Shift2Day5Scale1 + Shift3Day5Scale1;
            TotalDay5Scale2 = Shift1Day5Scale2 + Shift2Day5Scale2 + Shift3Day5Scale2;
            TotalDay5Scale3 = Shift1Day5Scale3 + Shift2Day5Scale3 + Shift3Day5Scale3;

            // Day6 is the highest day index. The counting loop below also stops at 6, so adding a
            // day would need new columns, a new block here and a new loop bound.
            TotalDay6WorkHours = Shift1Day6WorkHours + Shift2Day6WorkHours + Shift3Day6WorkHours;
            TotalDay6Scale1 = Shift1Day6Scale1 + Shift2Day6Scale1 + Shift3Day6Scale1;
            TotalDay6Scale2 = Shift1Day6Scale2 + Shift2Day6Scale2 + Shift3Day6Scale2;
            TotalDay6Scale3 = Shift1Day6Scale3 + Shift2Day6Scale3 + Shift3Day6Scale3;
            
            // The grand totals are summed from the shift totals written above, which is why those
            // blocks must run first. The per-day totals cover the same 84 cells grouped the other
            // way.
            TotalTotalWorkHours = Shift1TotalWorkHours + Shift2TotalWorkHours + Shift3TotalWorkHours;
            TotalTotalScale1 = Shift1TotalScale1 + Shift2TotalScale1 + Shift3TotalScale1;
            TotalTotalScale2 = Shift1TotalScale2 + Shift2TotalScale2 + Shift3TotalScale2;
            TotalTotalScale3 = Shift1TotalScale3 + Shift2TotalScale3 + Shift3TotalScale3;

            // days counts days on which at least one shift has work hours. shifts counts every
            // worked day-shift cell, so one day can add up to three.
            int days = 0;
            int shifts = 0;

            // i is the day index 0 to 6 and j is the shift number 1 to 3. Together they rebuild
            // column names such as Shift2Day4WorkHours. Renaming a column without changing this
            // string would make the loop stop matching it.
            for (int i = 0; i < 7; i++)
            {
                // Reset for each day, so a worked shift on one day does not count toward the next
                // day.
                bool hadHours = false;

                for (int j = 1; j <= 3; j++)
                {
                    // Only WorkHours decides whether a cell is a worked shift. A cell with pay
                    // hours in a Scale column but zero work hours is not counted here. Its pay
                    // hours still go into totalPayHours below.
                    if (GetColumnDouble("Shift" + j.ToString() + "Day" + i.ToString() + "WorkHours") != 0.0)
                    {
                        shifts++;
                        hadHours = true;
                    }
                }

                // A day is counted once, however many of its shifts had hours. Work on all three
                // shifts of Day0 adds 3 to shifts but only 1 to days.
                if (hadHours)
                    days++;
            }

            // The integer count (0 to 7) is stored in a float column.
            DaysPerWeek = days;
            // Reads DaysPerWeek back from the column just written. For example, 10 worked cells
            // over 5 days gives ShiftsPerDay = 2, and 7 cells over 5 days gives 1.4. With no
            // worked cell both counts are 0, and the result is set to 0 instead of dividing.
            ShiftsPerDay = DaysPerWeek == 0.0 ? 0.0 : (double)shifts / DaysPerWeek;

            // Averages total work hours over the worked cells. Two shifts of 8 hours on Day0
            // through Day4 give 80 hours over 10 cells, so WorkHoursPerShift = 8. With no worked
            // cell the value is 0, which Validate later reports.
            WorkHoursPerShift = shifts == 0 ? 0.0 : TotalTotalWorkHours / shifts;
            // Pay hours from all three scales are combined here. This is the denominator for the
            // percentages and the numerator for PayHoursPerShift.
            double totalPayHours = TotalTotalScale1 + TotalTotalScale2 + TotalTotalScale3;
            // Divides by the same worked-cell count as the work hours. Continuing the example, if
            // each of the 10 cells has 8 Scale1 and 0.5 Scale2 hours, totalPayHours is 85 and
            // PayHoursPerShift is 8.5. If shifts is 0, the result is 0 even when some Scale cells
            // hold hours.
            PayHoursPerShift = shifts == 0 ? 0.0 : totalPayHours / shifts;

            // Scale1 to Scale3 hold each scale's share of all pay hours as a percentage. In the
            // example, Scale1 = 100 × 80 / 85 ≈ 94.118, Scale2 ≈ 5.882 and Scale3 = 0. When there
            // are no pay hours all three are set to 0 instead of dividing by zero.
            Scale1 = totalPayHours == 0.0 ? 0.0 : 100.0 * TotalTotalScale1 / totalPayHours;
            Scale2 = totalPayHours == 0.0 ? 0.0 : 100.0 * TotalTotalScale2 / totalPayHours;
            Scale3 = totalPayHours == 0.0 ? 0.0 : 100.0 * TotalTotalScale3 / totalPayHours;
        }

        /// <summary>
        /// Called after an input cell changes. While a batch operation is in progress for this job,
        /// the calculator is registered with the factory instead of being recalculated here, so a
        /// run of edits need not recalculate after each one. Outside a batch, Recalculate runs at
        /// once.
        /// </summary>
        public void SetCalculatorDirty()
        {
            // The job passed to the batch check is the one this calculator was constructed with. A
            // calculator whose mJob is unset cannot make this check meaningfully.
            if (Factory.IsBatchOperationInProgress(this.mJob))
                ((ShiftRateCalculatorFactory)Factory).SetCalculatorDirty(this);
            else
                Recalculate();
        }

        #endregion

        #endregion

        #region Data

        #region Private

        #endregion

        #region Protected internal

        #endregion

        #region Public

        /// <summary>
        /// Screens a proposed column value before it is stored. Returning false rejects the value,
        /// and the reasons are added to validationResult. The base check runs first, and the rules
        /// here apply only when the base accepted the value.
        /// </summary>
        public override bool PreProcessDataColumnEvent(string columnName, InputSource inputSource, ref object proposedValue, ref ValidationResult validationResult)
        {
            bool ret = base.PreProcessDataColumnEvent(columnName, inputSource, ref proposedValue, ref validationResult);

            if (ret)
            {
                // Any column whose name ends in WorkHours falls into this branch, whether an input
                // cell or a total column. The allowed range is 0 to 24 inclusive, so 24 passes and
                // 24.5 or -1 is rejected.
                if (columnName.EndsWith("WorkHours"))
                {
                    // This unboxing cast expects the proposed value to be a boxed double. Unlike
                    // the branch below, it does not test the type with is first.
                    double d = (double)proposedValue;

                    if (d < 0.0 || d > 24.0)
                    {
                        // The error is labelled with the column's human-readable name rather than
                        // its raw column name.
                        string humanReadableName = GetHumanReadableName(columnName);
                        // The range message is formatted with 0 and 24 as its two arguments,
                        // matching the bounds tested above.
                        validationResult.AddError(columnName, humanReadableName, 
                            string.Format(UIContent.ValidateNumericRange, 0, 24));
                        ret = false;
                    }
                }
                else if (proposedValue is double && (double)proposedValue < 0.0)
                {
                    // Reached for any other column when the proposed value is a negative double,
                    // which covers the Scale cells and the derived values. Non-double values such
                    // as Name, the Guid columns and LastChanged skip this check.
                    validationResult.AddError(columnName, GetHumanReadableName(columnName), UIContent.ValidateNumericNegative);
                    ret = false;
                }
            }

            // The value is true only when the base accepted it and none of the rules above
            // rejected it.
            return ret;
        }

        /// <summary>
        /// Reports the inherited mIsValidated flag unchanged. Nothing in this class sets that flag.
        /// </summary>
        public override bool IsValidated
        {
            get { return mIsValidated; }
        }

        /// <summary>
        /// Adds calculator-level errors after the base checks. Jobs marked as library jobs skip
        /// them, so a calculator there passes with an empty schedule.
        /// </summary>
        public override void Validate(ValidationResult result)
        {
            base.Validate(result);

            if (!mJob.IsLibraryJob)
            {
                // The check reads the stored column, so it depends on Recalculate having run since
                // the last input change. After a recalculation the value is 0 when no cell has
                // work hours.
                if (WorkHoursPerShift == 0.0)
                {
                    result.AddError(
                        "WorkHoursPerShift",
                        GetHumanReadableName("WorkHoursPerShift"),
                        UIContent.ValidateNumericZero);
                }

                // After a recalculation, PayHoursPerShift is 0 when no shift was worked or when no
                // Scale cell holds hours. It gets its own message, separate from the work-hours
                // error.
                if (PayHoursPerShift == 0.0)
                {
                    result.AddError(
                        "PayHoursPerShift",
                        GetHumanReadableName("PayHoursPerShift"),
                        UIContent.ShiftRateCalculatorValidatePayHoursZero);
                }
            }
        }

        #region Column accessors

        /// <summary>
        /// The owning cost item's id. The attribute names CostItemFactory and marks the column as
        /// the owner link. The setter passes the Guid through ConvertGuid before storing it.
        /// </summary>
        [DatabaseColumn("CostItemUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.CostItemFactory", IsOwner = true)]
        public Guid CostItemUID
        {
            get { return GetColumnGuid("CostItemUID"); }
            set { SetColumnValueDirect("CostItemUID", ConvertGuid(value)); }
        }

        /// <summary>
        /// Up to 50 characters, declared unique, non-null and the display field, and first in
        /// human-readable order. GetLikeInstance uses this value to find the counterpart calculator
        /// in another job.
        /// </summary>
        [DatabaseColumn("Name", SqlDbType.NVarChar, 50, HumanReadableIndex = 0, IsDisplayField = true, IsNullAllowed = false, IsUnique = true, IsUniqueDescriptor = true)]
        public virtual string Name
        {
            get { return GetColumnString("Name"); }
            set { SetColumnValueDirect("Name", value); }
        }

        /// <summary>
        /// Optional free text of up to 300 characters, second in human-readable order.
        /// </summary>
        [DatabaseColumn("Comments", SqlDbType.NVarChar, 300, HumanReadableIndex = 1)]
        public virtual string Comments
        {
            get { return GetColumnString("Comments"); }
            set { SetColumnValueDirect("Comments", value); }
        }

        /// <summary>
        /// Declared read-only and defaulting to the current time. The setter converts its argument
        /// to UTC before storing, so a caller may pass local time. The getter returns whatever the
        /// column holds.
        /// </summary>
        [DatabaseColumn("LastChanged", SqlDbType.DateTime, 8, IsDateDefaultNow = true, IsReadOnly = true, HumanReadableIndex = 30)]
        public DateTime LastChanged
        {
            get { return GetColumnDateTime("LastChanged"); }
            set { SetColumnValueDirect("LastChanged", value.ToUniversalTime()); }
        }

        /// <summary>
        /// Read-only audit column of up to 50 characters, shown after LastChanged in human-readable
        /// order.
        /// </summary>
        [DatabaseColumn("LastChangedBy", SqlDbType.NVarChar, 50, IsReadOnly = true, HumanReadableIndex = 31)]
        public string LastChangedBy
        {
            get { return GetColumnString("LastChangedBy"); }
            set { SetColumnValueDirect("LastChangedBy", value); }
        }

        /// <summary>
        /// UserTag1UID to UserTag3UID each reference a tag through UserTagFactory and are hidden
        /// from lookup-edit lists. The three differ only in column name and in human-readable
        /// order, 40 to 42.
        /// </summary>
        [DatabaseColumn("UserTag1UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 40, IsDisplayedInLookUpEdit = false)]
        public Guid UserTag1UID
        {
            get { return GetColumnGuid("UserTag1UID"); }
            set { SetColumnValueDirect("UserTag1UID", ConvertGuid(value)); }
        }

        [DatabaseColumn("UserTag2UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 41, IsDisplayedInLookUpEdit = false)]
        public Guid UserTag2UID
        {
            get { return GetColumnGuid("UserTag2UID"); }
            set { SetColumnValueDirect("UserTag2UID", ConvertGuid(value)); }
        }

        [DatabaseColumn("UserTag3UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 42, IsDisplayedInLookUpEdit = false)]
        public Guid UserTag3UID
        {
            get { return GetColumnGuid("UserTag3UID"); }
            set { SetColumnValueDirect("UserTag3UID", ConvertGuid(value)); }
        }

        /// <summary>
        /// Derived summary columns from here through Scale3 are declared read-only. In this class
        /// only Recalculate writes them, through SetColumnValueDirect, so storing them does not
        /// start another recalculation. HumanReadableIndex 11 to 17 places them after Name and
        /// Comments.
        /// </summary>
        [DatabaseColumn("WorkHoursPerShift", SqlDbType.Float, 8, IsReadOnly = true, HumanReadableIndex = 11, DecimalPrecision = DecimalPrecision.Two)]
        public double WorkHoursPerShift
        {
            get { return GetColumnDouble("WorkHoursPerShift"); }
            set { SetColumnValueDirect("WorkHoursPerShift", value); }
        }

        /// <summary>
        /// Total pay hours across all scales divided by the number of worked cells, with two
        /// decimals. Validate rejects 0 for non-library jobs.
        /// </summary>
        [DatabaseColumn("PayHoursPerShift", SqlDbType.Float, 8, IsReadOnly = true, HumanReadableIndex = 12, DecimalPrecision = DecimalPrecision.Two)]
        public double PayHoursPerShift
        {
            get { return GetColumnDouble("PayHoursPerShift"); }
            set { SetColumnValueDirect("PayHoursPerShift", value); }
        }

        /// <summary>
        /// A ratio of worked cells to worked days, so it can be fractional: 7 cells over 5 days
        /// gives 1.4. It can be at most 3, since a day has three shifts.
        /// </summary>
        [DatabaseColumn("ShiftsPerDay", SqlDbType.Float, 8, IsReadOnly = true, HumanReadableIndex = 13, DecimalPrecision = DecimalPrecision.Two)]
        public double ShiftsPerDay
        {
            get { return GetColumnDouble("ShiftsPerDay"); }
            set { SetColumnValueDirect("ShiftsPerDay", value); }
        }

        /// <summary>
        /// Holds a whole count from 0 to 7 in a float column. It is also read back by Recalculate
        /// to compute ShiftsPerDay.
        /// </summary>
        [DatabaseColumn("DaysPerWeek", SqlDbType.Float, 8, IsReadOnly = true, HumanReadableIndex = 14, DecimalPrecision = DecimalPrecision.Two)]
        public double DaysPerWeek
        {
            get { return GetColumnDouble("DaysPerWeek"); }
            set { SetColumnValueDirect("DaysPerWeek", value); }
        }

        /// <summary>
        /// Scale1 to Scale3 are percentages kept to three decimals. When any pay hours exist the
        /// three add up to 100; otherwise all are 0.
        /// </summary>
        [DatabaseColumn("Scale1", SqlDbType.Float, 8, IsReadOnly = true, HumanReadableIndex = 15, DecimalPrecision = DecimalPrecision.Three)]
        public double Scale1
        {
            get { return GetColumnDouble("Scale1"); }
            set { SetColumnValueDirect("Scale1", value); }
        }

        [DatabaseColumn("Scale2", SqlDbType.Float, 8, IsReadOnly = true, HumanReadableIndex = 16, DecimalPrecision = DecimalPrecision.Three)]
        public double Scale2
        {
            get { return GetColumnDouble("Scale2"); }
            set { SetColumnValueDirect("Scale2", value); }
        }

        [DatabaseColumn("Scale3", SqlDbType.Float, 8, IsReadOnly = true, HumanReadableIndex = 17, DecimalPrecision = DecimalPrecision.Three)]
        public double Scale3
        {
            get { return GetColumnDouble("Scale3"); }
            set { SetColumnValueDirect("Scale3", value); }
        }

        /// <summary>
        /// Input cells follow the pattern Shift{1..3}Day{0..6} with WorkHours, Scale1, Scale2 or
        /// Scale3. Each setter goes through SetCalculatorValue, so a stored change marks the
        /// calculator dirty instead of only writing the column. The WorkHours cells are limited to
        /// 0 to 24 by PreProcessDataColumnEvent.
        /// </summary>
        [DatabaseColumn("Shift1Day0WorkHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day0WorkHours
        {
            get { return GetColumnDouble("Shift1Day0WorkHours"); }
            set { SetCalculatorValue("Shift1Day0WorkHours", value); }
        }

        /// <summary>
        /// A pay-hour figure for one scale. It counts toward the pay totals and percentages but not
        /// toward the shift and day counts, which look only at WorkHours.
        /// </summary>
        [DatabaseColumn("Shift1Day0Scale1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day0Scale1
        {
            get { return GetColumnDouble("Shift1Day0Scale1"); }
            set { SetCalculatorValue("Shift1Day0Scale1", value); }
        }

        [DatabaseColumn("Shift1Day0Scale2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day0Scale2
        {
            get { return GetColumnDouble("Shift1Day0Scale2"); }
            set { SetCalculatorValue("Shift1Day0Scale2", value); }
        }

        [DatabaseColumn("Shift1Day0Scale3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day0Scale3
        {
            get { return GetColumnDouble("Shift1Day0Scale3"); }
            set { SetCalculatorValue("Shift1Day0Scale3", value); }
        }

        /// <summary>
        /// Shift 1, Day1 cells have the same four-value shape as Day0. The counting loop reaches
        /// them as i = 1, j = 1.
        /// </summary>
        [DatabaseColumn("Shift1Day1WorkHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day1WorkHours
        {
            get { return GetColumnDouble("Shift1Day1WorkHours"); }
            set { SetCalculatorValue("Shift1Day1WorkHours", value); }
        }

        [DatabaseColumn("Shift1Day1Scale1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day1Scale1
        {
            get { return GetColumnDouble("Shift1Day1Scale1"); }
            set { SetCalculatorValue("Shift1Day1Scale1", value); }
        }

        [DatabaseColumn("Shift1Day1Scale2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day1Scale2
        {
            get { return GetColumnDouble("Shift1Day1Scale2"); }
            set { SetCalculatorValue("Shift1Day1Scale2", value); }
        }

        [DatabaseColumn("Shift1Day1Scale3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day1Scale3
        {
            get { return GetColumnDouble("Shift1Day1Scale3"); }
            set { SetCalculatorValue("Shift1Day1Scale3", value); }
        }

        /// <summary>
        /// Shift 1, Day2 cells. Like every input cell, a negative Scale value here is rejected by
        /// PreProcessDataColumnEvent.
        /// </summary>
        [DatabaseColumn("Shift1Day2WorkHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day2WorkHours
        {
            get { return GetColumnDouble("Shift1Day2WorkHours"); }
            set { SetCalculatorValue("Shift1Day2WorkHours", value); }
        }

        [DatabaseColumn("Shift1Day2Scale1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day2Scale1
        {
            get { return GetColumnDouble("Shift1Day2Scale1"); }
            set { SetCalculatorValue("Shift1Day2Scale1", value); }
        }

        [DatabaseColumn("Shift1Day2Scale2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day2Scale2
        {
            get { return GetColumnDouble("Shift1Day2Scale2"); }
            set { SetCalculatorValue("Shift1Day2Scale2", value); }
        }

        [DatabaseColumn("Shift1Day2Scale3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day2Scale3
        {
            get { return GetColumnDouble("Shift1Day2Scale3"); }
            set { SetCalculatorValue("Shift1Day2Scale3", value); }
        }

        /// <summary>
        /// Shift 1, Day3 cells feed both Shift1Total and TotalDay3.
        /// </summary>
        [DatabaseColumn("Shift1Day3WorkHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day3WorkHours
        {
            get { return GetColumnDouble("Shift1Day3WorkHours"); }
            set { SetCalculatorValue("Shift1Day3WorkHours", value); }
        }

        [DatabaseColumn("Shift1Day3Scale1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day3Scale1
        {
            get { return GetColumnDouble("Shift1Day3Scale1"); }
            set { SetCalculatorValue("Shift1Day3Scale1", value); }
        }

        [DatabaseColumn("Shift1Day3Scale2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day3Scale2
        {
            get { return GetColumnDouble("Shift1Day3Scale2"); }
            set { SetCalculatorValue("Shift1Day3Scale2", value); }
        }

        [DatabaseColumn("Shift1Day3Scale3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day3Scale3
        {
            get { return GetColumnDouble("Shift1Day3Scale3"); }
            set { SetCalculatorValue("Shift1Day3Scale3", value); }
        }

        /// <summary>
        /// Shift 1, Day4 cells feed both Shift1Total and TotalDay4.
        /// </summary>
        [DatabaseColumn("Shift1Day4WorkHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day4WorkHours
        {
            get { return GetColumnDouble("Shift1Day4WorkHours"); }
            set { SetCalculatorValue("Shift1Day4WorkHours", value); }
        }

        [DatabaseColumn("Shift1Day4Scale1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day4Scale1
        {
            get { return GetColumnDouble("Shift1Day4Scale1"); }
            set { SetCalculatorValue("Shift1Day4Scale1", value); }
        }

        [DatabaseColumn("Shift1Day4Scale2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day4Scale2
        {
            get { return GetColumnDouble("Shift1Day4Scale2"); }
            set { SetCalculatorValue("Shift1Day4Scale2", value); }
        }

        [DatabaseColumn("Shift1Day4Scale3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day4Scale3
        {
            get { return GetColumnDouble("Shift1Day4Scale3"); }
            set { SetCalculatorValue("Shift1Day4Scale3", value); }
        }

        /// <summary>
        /// Shift 1, Day5 cells feed both Shift1Total and TotalDay5.
        /// </summary>
        [DatabaseColumn("Shift1Day5WorkHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day5WorkHours
        {
            get { return GetColumnDouble("Shift1Day5WorkHours"); }
            set { SetCalculatorValue("Shift1Day5WorkHours", value); }
        }

        [DatabaseColumn("Shift1Day5Scale1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day5Scale1
        {
            get { return GetColumnDouble("Shift1Day5Scale1"); }
            set { SetCalculatorValue("Shift1Day5Scale1", value); }
        }

        [DatabaseColumn("Shift1Day5Scale2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day5Scale2
        {
            get { return GetColumnDouble("Shift1Day5Scale2"); }
            set { SetCalculatorValue("Shift1Day5Scale2", value); }
        }

        [DatabaseColumn("Shift1Day5Scale3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day5Scale3
        {
            get { return GetColumnDouble("Shift1Day5Scale3"); }
            set { SetCalculatorValue("Shift1Day5Scale3", value); }
        }

        /// <summary>
        /// Shift 1, Day6 is the last day cell of shift 1. It is the highest day index the counting
        /// loop visits.
        /// </summary>
        [DatabaseColumn("Shift1Day6WorkHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day6WorkHours
        {
            get { return GetColumnDouble("Shift1Day6WorkHours"); }
            set { SetCalculatorValue("Shift1Day6WorkHours", value); }
        }

        [DatabaseColumn("Shift1Day6Scale1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day6Scale1
        {
            get { return GetColumnDouble("Shift1Day6Scale1"); }
            set { SetCalculatorValue("Shift1Day6Scale1", value); }
        }

        [DatabaseColumn("Shift1Day6Scale2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day6Scale2
        {
            get { return GetColumnDouble("Shift1Day6Scale2"); }
            set { SetCalculatorValue("Shift1Day6Scale2", value); }
        }

        [DatabaseColumn("Shift1Day6Scale3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift1Day6Scale3
        {
            get { return GetColumnDouble("Shift1Day6Scale3"); }
            set { SetCalculatorValue("Shift1Day6Scale3", value); }
        }

		/// <summary>
		/// Shift 1 totals are read-only sums of the seven shift 1 day cells, written by
		/// Recalculate. A direct set bypasses SetCalculatorValue and is overwritten by the next
		/// recalculation.
		/// </summary>
		[DatabaseColumn("Shift1TotalWorkHours", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
		public double Shift1TotalWorkHours
		{
			get { return GetColumnDouble("Shift1TotalWorkHours"); }
			set { SetColumnValueDirect("Shift1TotalWorkHours", value); }
		}

		[DatabaseColumn("Shift1TotalScale1", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
		public double Shift1TotalScale1
		{
			get { return GetColumnDouble("Shift1TotalScale1"); }
			set { SetColumnValueDirect("Shift1TotalScale1", value); }
		}

		[DatabaseColumn("Shift1TotalScale2", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
		public double Shift1TotalScale2
		{
			get { return GetColumnDouble("Shift1TotalScale2"); }
			set { SetColumnValueDirect("Shift1TotalScale2", value); }
		}

		[DatabaseColumn("Shift1TotalScale3", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
		public double Shift1TotalScale3
		{
			get { return GetColumnDouble("Shift1TotalScale3"); }
			set { SetColumnValueDirect("Shift1TotalScale3", value); }
		}

		/// <summary>
		/// Shift 2 input cells follow the shift 1 pattern. They feed the Shift2Total columns, the
		/// per-day totals and the counting loop as j = 2.
		/// </summary>
		[DatabaseColumn("Shift2Day0WorkHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day0WorkHours
        {
            get { return GetColumnDouble("Shift2Day0WorkHours"); }
            set { SetCalculatorValue("Shift2Day0WorkHours", value); }
        }

        [DatabaseColumn("Shift2Day0Scale1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day0Scale1
        {
            get { return GetColumnDouble("Shift2Day0Scale1"); }
            set { SetCalculatorValue("Shift2Day0Scale1", value); }
        }

        [DatabaseColumn("Shift2Day0Scale2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day0Scale2
        {
            get { return GetColumnDouble("Shift2Day0Scale2"); }
            set { SetCalculatorValue("Shift2Day0Scale2", value); }
        }

        [DatabaseColumn("Shift2Day0Scale3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day0Scale3
        {
            get { return GetColumnDouble("Shift2Day0Scale3"); }
            set { SetCalculatorValue("Shift2Day0Scale3", value); }
        }

        /// <summary>
        /// Shift 2, Day1 cells.
        /// </summary>
        [DatabaseColumn("Shift2Day1WorkHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day1WorkHours
        {
            get { return GetColumnDouble("Shift2Day1WorkHours"); }
            set { SetCalculatorValue("Shift2Day1WorkHours", value); }
        }

        [DatabaseColumn("Shift2Day1Scale1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day1Scale1
        {
            get { return GetColumnDouble("Shift2Day1Scale1"); }
            set { SetCalculatorValue("Shift2Day1Scale1", value); }
        }

        [DatabaseColumn("Shift2Day1Scale2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day1Scale2
        {
            get { return GetColumnDouble("Shift2Day1Scale2"); }
            set { SetCalculatorValue("Shift2Day1Scale2", value); }
        }

        [DatabaseColumn("Shift2Day1Scale3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day1Scale3
        {
            get { return GetColumnDouble("Shift2Day1Scale3"); }
            set { SetCalculatorValue("Shift2Day1Scale3", value); }
        }

        [DatabaseColumn("Shift2Day2WorkHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day2WorkHours
        {
            get { return GetColumnDouble("Shift2Day2WorkHours"); }
            set { SetCalculatorValue("Shift2Day2WorkHours", value); }
        }

        [DatabaseColumn("Shift2Day2Scale1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day2Scale1
        {
            get { return GetColumnDouble("Shift2Day2Scale1"); }
            set { SetCalculatorValue("Shift2Day2Scale1", value); }
        }

        [DatabaseColumn("Shift2Day2Scale2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day2Scale2
        {
            get { return GetColumnDouble("Shift2Day2Scale2"); }
            set { SetCalculatorValue("Shift2Day2Scale2", value); }
        }

        [DatabaseColumn("Shift2Day2Scale3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day2Scale3
        {
            get { return GetColumnDouble("Shift2Day2Scale3"); }
            set { SetCalculatorValue("Shift2Day2Scale3", value); }
        }

        /// <summary>
        /// Shift 2, Day3 cells. As with every WorkHours cell, any nonzero value makes this
        /// day-shift count as worked.
        /// </summary>
        [DatabaseColumn("Shift2Day3WorkHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day3WorkHours
        {
            get { return GetColumnDouble("Shift2Day3WorkHours"); }
            set { SetCalculatorValue("Shift2Day3WorkHours", value); }
        }

        [DatabaseColumn("Shift2Day3Scale1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day3Scale1
        {
            get { return GetColumnDouble("Shift2Day3Scale1"); }
            set { SetCalculatorValue("Shift2Day3Scale1", value); }
        }

        [DatabaseColumn("Shift2Day3Scale2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day3Scale2
        {
            get { return GetColumnDouble("Shift2Day3Scale2"); }
            set { SetCalculatorValue("Shift2Day3Scale2", value); }
        }

        [DatabaseColumn("Shift2Day3Scale3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day3Scale3
        {
            get { return GetColumnDouble("Shift2Day3Scale3"); }
            set { SetCalculatorValue("Shift2Day3Scale3", value); }
        }

        [DatabaseColumn("Shift2Day4WorkHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day4WorkHours
        {
            get { return GetColumnDouble("Shift2Day4WorkHours"); }
            set { SetCalculatorValue("Shift2Day4WorkHours", value); }
        }

        [DatabaseColumn("Shift2Day4Scale1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day4Scale1
        {
            get { return GetColumnDouble("Shift2Day4Scale1"); }
            set { SetCalculatorValue("Shift2Day4Scale1", value); }
        }

        [DatabaseColumn("Shift2Day4Scale2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day4Scale2
        {
            get { return GetColumnDouble("Shift2Day4Scale2"); }
            set { SetCalculatorValue("Shift2Day4Scale2", value); }
        }

        [DatabaseColumn("Shift2Day4Scale3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day4Scale3
        {
            get { return GetColumnDouble("Shift2Day4Scale3"); }
            set { SetCalculatorValue("Shift2Day4Scale3", value); }
        }

        [DatabaseColumn("Shift2Day5WorkHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day5WorkHours
        {
            get { return GetColumnDouble("Shift2Day5WorkHours"); }
            set { SetCalculatorValue("Shift2Day5WorkHours", value); }
        }

        [DatabaseColumn("Shift2Day5Scale1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day5Scale1
        {
            get { return GetColumnDouble("Shift2Day5Scale1"); }
            set { SetCalculatorValue("Shift2Day5Scale1", value); }
        }

        [DatabaseColumn("Shift2Day5Scale2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day5Scale2
        {
            get { return GetColumnDouble("Shift2Day5Scale2"); }
            set { SetCalculatorValue("Shift2Day5Scale2", value); }
        }

        [DatabaseColumn("Shift2Day5Scale3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day5Scale3
        {
            get { return GetColumnDouble("Shift2Day5Scale3"); }
            set { SetCalculatorValue("Shift2Day5Scale3", value); }
        }

        /// <summary>
        /// Shift 2, Day6 is the last day cell of shift 2.
        /// </summary>
        [DatabaseColumn("Shift2Day6WorkHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day6WorkHours
        {
            get { return GetColumnDouble("Shift2Day6WorkHours"); }
            set { SetCalculatorValue("Shift2Day6WorkHours", value); }
        }

        [DatabaseColumn("Shift2Day6Scale1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day6Scale1
        {
            get { return GetColumnDouble("Shift2Day6Scale1"); }
            set { SetCalculatorValue("Shift2Day6Scale1", value); }
        }

        [DatabaseColumn("Shift2Day6Scale2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day6Scale2
        {
            get { return GetColumnDouble("Shift2Day6Scale2"); }
            set { SetCalculatorValue("Shift2Day6Scale2", value); }
        }

        [DatabaseColumn("Shift2Day6Scale3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2Day6Scale3
        {
            get { return GetColumnDouble("Shift2Day6Scale3"); }
            set { SetCalculatorValue("Shift2Day6Scale3", value); }
        }

        /// <summary>
        /// Shift 2 totals are recomputed on every Recalculate, just like the shift 1 totals.
        /// </summary>
        [DatabaseColumn("Shift2TotalWorkHours", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2TotalWorkHours
        {
            get { return GetColumnDouble("Shift2TotalWorkHours"); }
            set { SetColumnValueDirect("Shift2TotalWorkHours", value); }
        }

        [DatabaseColumn("Shift2TotalScale1", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2TotalScale1
        {
            get { return GetColumnDouble("Shift2TotalScale1"); }
            set { SetColumnValueDirect("Shift2TotalScale1", value); }
        }

        [DatabaseColumn("Shift2TotalScale2", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2TotalScale2
        {
            get { return GetColumnDouble("Shift2TotalScale2"); }
            set { SetColumnValueDirect("Shift2TotalScale2", value); }
        }

        [DatabaseColumn("Shift2TotalScale3", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift2TotalScale3
        {
            get { return GetColumnDouble("Shift2TotalScale3"); }
            set { SetColumnValueDirect("Shift2TotalScale3", value); }
        }

        /// <summary>
        /// Shift 3 input cells follow the same pattern and are read by the counting loop as j = 3.
        /// </summary>
        [DatabaseColumn("Shift3Day0WorkHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day0WorkHours
        {
            get { return GetColumnDouble("Shift3Day0WorkHours"); }
            set { SetCalculatorValue("Shift3Day0WorkHours", value); }
        }

        [DatabaseColumn("Shift3Day0Scale1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day0Scale1
        {
            get { return GetColumnDouble("Shift3Day0Scale1"); }
            set { SetCalculatorValue("Shift3Day0Scale1", value); }
        }

        [DatabaseColumn("Shift3Day0Scale2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day0Scale2
        {
            get { return GetColumnDouble("Shift3Day0Scale2"); }
            set { SetCalculatorValue("Shift3Day0Scale2", value); }
        }

        [DatabaseColumn("Shift3Day0Scale3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day0Scale3
        {
            get { return GetColumnDouble("Shift3Day0Scale3"); }
            set { SetCalculatorValue("Shift3Day0Scale3", value); }
        }

        /// <summary>
        /// Shift 3, Day1 cells.
        /// </summary>
        [DatabaseColumn("Shift3Day1WorkHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day1WorkHours
        {
            get { return GetColumnDouble("Shift3Day1WorkHours"); }
            set { SetCalculatorValue("Shift3Day1WorkHours", value); }
        }

        [DatabaseColumn("Shift3Day1Scale1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day1Scale1
        {
            get { return GetColumnDouble("Shift3Day1Scale1"); }
            set { SetCalculatorValue("Shift3Day1Scale1", value); }
        }

        [DatabaseColumn("Shift3Day1Scale2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day1Scale2
        {
            get { return GetColumnDouble("Shift3Day1Scale2"); }
            set { SetCalculatorValue("Shift3Day1Scale2", value); }
        }

        [DatabaseColumn("Shift3Day1Scale3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day1Scale3
        {
            get { return GetColumnDouble("Shift3Day1Scale3"); }
            set { SetCalculatorValue("Shift3Day1Scale3", value); }
        }

        [DatabaseColumn("Shift3Day2WorkHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day2WorkHours
        {
            get { return GetColumnDouble("Shift3Day2WorkHours"); }
            set { SetCalculatorValue("Shift3Day2WorkHours", value); }
        }

        [DatabaseColumn("Shift3Day2Scale1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day2Scale1
        {
            get { return GetColumnDouble("Shift3Day2Scale1"); }
            set { SetCalculatorValue("Shift3Day2Scale1", value); }
        }

        [DatabaseColumn("Shift3Day2Scale2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day2Scale2
        {
            get { return GetColumnDouble("Shift3Day2Scale2"); }
            set { SetCalculatorValue("Shift3Day2Scale2", value); }
        }

        [DatabaseColumn("Shift3Day2Scale3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day2Scale3
        {
            get { return GetColumnDouble("Shift3Day2Scale3"); }
            set { SetCalculatorValue("Shift3Day2Scale3", value); }
        }

        [DatabaseColumn("Shift3Day3WorkHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day3WorkHours
        {
            get { return GetColumnDouble("Shift3Day3WorkHours"); }
            set { SetCalculatorValue("Shift3Day3WorkHours", value); }
        }

        [DatabaseColumn("Shift3Day3Scale1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day3Scale1
        {
            get { return GetColumnDouble("Shift3Day3Scale1"); }
            set { SetCalculatorValue("Shift3Day3Scale1", value); }
        }

        [DatabaseColumn("Shift3Day3Scale2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day3Scale2
        {
            get { return GetColumnDouble("Shift3Day3Scale2"); }
            set { SetCalculatorValue("Shift3Day3Scale2", value); }
        }

        [DatabaseColumn("Shift3Day3Scale3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day3Scale3
        {
            get { return GetColumnDouble("Shift3Day3Scale3"); }
            set { SetCalculatorValue("Shift3Day3Scale3", value); }
        }

        /// <summary>
        /// Shift 3, Day4 cells.
        /// </summary>
        [DatabaseColumn("Shift3Day4WorkHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day4WorkHours
        {
            get { return GetColumnDouble("Shift3Day4WorkHours"); }
            set { SetCalculatorValue("Shift3Day4WorkHours", value); }
        }

        [DatabaseColumn("Shift3Day4Scale1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day4Scale1
        {
            get { return GetColumnDouble("Shift3Day4Scale1"); }
            set { SetCalculatorValue("Shift3Day4Scale1", value); }
        }

        [DatabaseColumn("Shift3Day4Scale2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day4Scale2
        {
            get { return GetColumnDouble("Shift3Day4Scale2"); }
            set { SetCalculatorValue("Shift3Day4Scale2", value); }
        }

        [DatabaseColumn("Shift3Day4Scale3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day4Scale3
        {
            get { return GetColumnDouble("Shift3Day4Scale3"); }
            set { SetCalculatorValue("Shift3Day4Scale3", value); }
        }

        [DatabaseColumn("Shift3Day5WorkHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day5WorkHours
        {
            get { return GetColumnDouble("Shift3Day5WorkHours"); }
            set { SetCalculatorValue("Shift3Day5WorkHours", value); }
        }

        [DatabaseColumn("Shift3Day5Scale1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day5Scale1
        {
            get { return GetColumnDouble("Shift3Day5Scale1"); }
            set { SetCalculatorValue("Shift3Day5Scale1", value); }
        }

        [DatabaseColumn("Shift3Day5Scale2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day5Scale2
        {
            get { return GetColumnDouble("Shift3Day5Scale2"); }
            set { SetCalculatorValue("Shift3Day5Scale2", value); }
        }

        [DatabaseColumn("Shift3Day5Scale3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day5Scale3
        {
            get { return GetColumnDouble("Shift3Day5Scale3"); }
            set { SetCalculatorValue("Shift3Day5Scale3", value); }
        }

        /// <summary>
        /// Shift 3, Day6 WorkHours is the last cell the counting loop checks, at i = 6 and j = 3.
        /// </summary>
        [DatabaseColumn("Shift3Day6WorkHours", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day6WorkHours
        {
            get { return GetColumnDouble("Shift3Day6WorkHours"); }
            set { SetCalculatorValue("Shift3Day6WorkHours", value); }
        }

        [DatabaseColumn("Shift3Day6Scale1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day6Scale1
        {
            get { return GetColumnDouble("Shift3Day6Scale1"); }
            set { SetCalculatorValue("Shift3Day6Scale1", value); }
        }

        [DatabaseColumn("Shift3Day6Scale2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day6Scale2
        {
            get { return GetColumnDouble("Shift3Day6Scale2"); }
            set { SetCalculatorValue("Shift3Day6Scale2", value); }
        }

        [DatabaseColumn("Shift3Day6Scale3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3Day6Scale3
        {
            get { return GetColumnDouble("Shift3Day6Scale3"); }
            set { SetCalculatorValue("Shift3Day6Scale3", value); }
        }

        /// <summary>
        /// Shift 3 totals are written by Recalculate. Together with the shift 1 and 2 totals they
        /// form the grand totals.
        /// </summary>
        [DatabaseColumn("Shift3TotalWorkHours", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3TotalWorkHours
        {
            get { return GetColumnDouble("Shift3TotalWorkHours"); }
            set { SetColumnValueDirect("Shift3TotalWorkHours", value); }
        }

        [DatabaseColumn("Shift3TotalScale1", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3TotalScale1
        {
            get { return GetColumnDouble("Shift3TotalScale1"); }
            set { SetColumnValueDirect("Shift3TotalScale1", value); }
        }

        [DatabaseColumn("Shift3TotalScale2", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3TotalScale2
        {
            get { return GetColumnDouble("Shift3TotalScale2"); }
            set { SetColumnValueDirect("Shift3TotalScale2", value); }
        }

        [DatabaseColumn("Shift3TotalScale3", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double Shift3TotalScale3
        {
            get { return GetColumnDouble("Shift3TotalScale3"); }
            set { SetColumnValueDirect("Shift3TotalScale3", value); }
        }

        /// <summary>
        /// Per-day totals sum the three shifts on one day, for Day0 through Day6. They are stored
        /// for display and play no part in the counts, averages or percentages.
        /// </summary>
        [DatabaseColumn("TotalDay0WorkHours", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay0WorkHours
        {
            get { return GetColumnDouble("TotalDay0WorkHours"); }
            set { SetColumnValueDirect("TotalDay0WorkHours", value); }
        }

        [DatabaseColumn("TotalDay0Scale1", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay0Scale1
        {
            get { return GetColumnDouble("TotalDay0Scale1"); }
            set { SetColumnValueDirect("TotalDay0Scale1", value); }
        }

        [DatabaseColumn("TotalDay0Scale2", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay0Scale2
        {
            get { return GetColumnDouble("TotalDay0Scale2"); }
            set { SetColumnValueDirect("TotalDay0Scale2", value); }
        }

        [DatabaseColumn("TotalDay0Scale3", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay0Scale3
        {
            get { return GetColumnDouble("TotalDay0Scale3"); }
            set { SetColumnValueDirect("TotalDay0Scale3", value); }
        }

        /// <summary>
        /// Day1 totals.
        /// </summary>
        [DatabaseColumn("TotalDay1WorkHours", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay1WorkHours
        {
            get { return GetColumnDouble("TotalDay1WorkHours"); }
            set { SetColumnValueDirect("TotalDay1WorkHours", value); }
        }

        [DatabaseColumn("TotalDay1Scale1", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay1Scale1
        {
            get { return GetColumnDouble("TotalDay1Scale1"); }
            set { SetColumnValueDirect("TotalDay1Scale1", value); }
        }

        [DatabaseColumn("TotalDay1Scale2", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay1Scale2
        {
            get { return GetColumnDouble("TotalDay1Scale2"); }
            set { SetColumnValueDirect("TotalDay1Scale2", value); }
        }

        [DatabaseColumn("TotalDay1Scale3", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay1Scale3
        {
            get { return GetColumnDouble("TotalDay1Scale3"); }
            set { SetColumnValueDirect("TotalDay1Scale3", value); }
        }

        [DatabaseColumn("TotalDay2WorkHours", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay2WorkHours
        {
            get { return GetColumnDouble("TotalDay2WorkHours"); }
            set { SetColumnValueDirect("TotalDay2WorkHours", value); }
        }

        [DatabaseColumn("TotalDay2Scale1", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay2Scale1
        {
            get { return GetColumnDouble("TotalDay2Scale1"); }
            set { SetColumnValueDirect("TotalDay2Scale1", value); }
        }

        [DatabaseColumn("TotalDay2Scale2", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay2Scale2
        {
            get { return GetColumnDouble("TotalDay2Scale2"); }
            set { SetColumnValueDirect("TotalDay2Scale2", value); }
        }

        [DatabaseColumn("TotalDay2Scale3", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay2Scale3
        {
            get { return GetColumnDouble("TotalDay2Scale3"); }
            set { SetColumnValueDirect("TotalDay2Scale3", value); }
        }

        /// <summary>
        /// Day3 totals.
        /// </summary>
        [DatabaseColumn("TotalDay3WorkHours", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay3WorkHours
        {
            get { return GetColumnDouble("TotalDay3WorkHours"); }
            set { SetColumnValueDirect("TotalDay3WorkHours", value); }
        }

        [DatabaseColumn("TotalDay3Scale1", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay3Scale1
        {
            get { return GetColumnDouble("TotalDay3Scale1"); }
            set { SetColumnValueDirect("TotalDay3Scale1", value); }
        }

        [DatabaseColumn("TotalDay3Scale2", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay3Scale2
        {
            get { return GetColumnDouble("TotalDay3Scale2"); }
            set { SetColumnValueDirect("TotalDay3Scale2", value); }
        }

        [DatabaseColumn("TotalDay3Scale3", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay3Scale3
        {
            get { return GetColumnDouble("TotalDay3Scale3"); }
            set { SetColumnValueDirect("TotalDay3Scale3", value); }
        }

        [DatabaseColumn("TotalDay4WorkHours", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay4WorkHours
        {
            get { return GetColumnDouble("TotalDay4WorkHours"); }
            set { SetColumnValueDirect("TotalDay4WorkHours", value); }
        }

        [DatabaseColumn("TotalDay4Scale1", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay4Scale1
        {
            get { return GetColumnDouble("TotalDay4Scale1"); }
            set { SetColumnValueDirect("TotalDay4Scale1", value); }
        }

        [DatabaseColumn("TotalDay4Scale2", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay4Scale2
        {
            get { return GetColumnDouble("TotalDay4Scale2"); }
            set { SetColumnValueDirect("TotalDay4Scale2", value); }
        }

        [DatabaseColumn("TotalDay4Scale3", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay4Scale3
        {
            get { return GetColumnDouble("TotalDay4Scale3"); }
            set { SetColumnValueDirect("TotalDay4Scale3", value); }
        }

        [DatabaseColumn("TotalDay5WorkHours", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay5WorkHours
        {
            get { return GetColumnDouble("TotalDay5WorkHours"); }
            set { SetColumnValueDirect("TotalDay5WorkHours", value); }
        }

        [DatabaseColumn("TotalDay5Scale1", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay5Scale1
        {
            get { return GetColumnDouble("TotalDay5Scale1"); }
            set { SetColumnValueDirect("TotalDay5Scale1", value); }
        }

        [DatabaseColumn("TotalDay5Scale2", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay5Scale2
        {
            get { return GetColumnDouble("TotalDay5Scale2"); }
            set { SetColumnValueDirect("TotalDay5Scale2", value); }
        }

        [DatabaseColumn("TotalDay5Scale3", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay5Scale3
        {
            get { return GetColumnDouble("TotalDay5Scale3"); }
            set { SetColumnValueDirect("TotalDay5Scale3", value); }
        }

        /// <summary>
        /// Day6 totals are the last per-day group.
        /// </summary>
        [DatabaseColumn("TotalDay6WorkHours", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay6WorkHours
        {
            get { return GetColumnDouble("TotalDay6WorkHours"); }
            set { SetColumnValueDirect("TotalDay6WorkHours", value); }
        }

        [DatabaseColumn("TotalDay6Scale1", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay6Scale1
        {
            get { return GetColumnDouble("TotalDay6Scale1"); }
            set { SetColumnValueDirect("TotalDay6Scale1", value); }
        }

        [DatabaseColumn("TotalDay6Scale2", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay6Scale2
        {
            get { return GetColumnDouble("TotalDay6Scale2"); }
            set { SetColumnValueDirect("TotalDay6Scale2", value); }
        }

        [DatabaseColumn("TotalDay6Scale3", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalDay6Scale3
        {
            get { return GetColumnDouble("TotalDay6Scale3"); }
            set { SetColumnValueDirect("TotalDay6Scale3", value); }
        }

        /// <summary>
        /// Grand totals over all shifts and days. TotalTotalWorkHours is the numerator of
        /// WorkHoursPerShift. TotalTotalScale1 to TotalTotalScale3 add up to totalPayHours and are
        /// each the numerator of one Scale percentage.
        /// </summary>
        [DatabaseColumn("TotalTotalWorkHours", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalTotalWorkHours
        {
            get { return GetColumnDouble("TotalTotalWorkHours"); }
            set { SetColumnValueDirect("TotalTotalWorkHours", value); }
        }

        [DatabaseColumn("TotalTotalScale1", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalTotalScale1
        {
            get { return GetColumnDouble("TotalTotalScale1"); }
            set { SetColumnValueDirect("TotalTotalScale1", value); }
        }

        [DatabaseColumn("TotalTotalScale2", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalTotalScale2
        {
            get { return GetColumnDouble("TotalTotalScale2"); }
            set { SetColumnValueDirect("TotalTotalScale2", value); }
        }

        [DatabaseColumn("TotalTotalScale3", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two)]
        public double TotalTotalScale3
        {
            get { return GetColumnDouble("TotalTotalScale3"); }
            set { SetColumnValueDirect("TotalTotalScale3", value); }
        }

        /// <summary>
        /// The write path shared by all 84 input setters. It stores the value inside a factory
        /// batch for this job so that SetCalculatorDirty can see a batch in progress when it
        /// checks.
        /// </summary>
        private void SetCalculatorValue(string columnName, double value)
        {
            try
            {
                // The batch is opened before the write. Any dirty handling therefore happens while
                // the batch is in effect, not as a separate immediate recalculation outside it.
                Factory.BeginBatchOperation(mJob);
                // SetCalculatorDirty runs only when SetColumnValueDirect returns true. A false
                // return skips the dirty mark and leaves the derived columns as they were.
                if (SetColumnValueDirect(columnName, value))
                    SetCalculatorDirty();
            }
            finally
            {
                // Runs in finally so that each BeginBatchOperation is matched by an
                // EndBatchOperation, even when the write or the dirty handling throws.
                Factory.EndBatchOperation(mJob);
            }        
        }

        #endregion

        #endregion

        #endregion
    }

    #endregion
}
