/*
 * Converts between dates and cash-flow period numbers for weekly, monthly, quarterly and yearly
 * periods, treating any other period type as single days. Per-period quantities are read and
 * written as semicolon-separated number text. GetDistribution is the core step: it spreads value
 * percentages across the periods between two dates, then divides each period's share evenly over
 * that period's days. It uses GetPeriodNumber for the period count and GetPeriodEnd for each
 * period's last day. The employment, cost item and cost curve overloads differ only in where their
 * percentages come from.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using SystemMath = System.Math;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;

namespace TalvoNix.CostItemServices
{
    public static class PeriodQuantityUtil
    {
        /// <summary>
        /// Separates per-period values; parsing, counting and formatting all rely on this one
        /// character.
        /// </summary>
        private const char DELIMITER = ';';

        public static int GetPeriodEnd(Job job, DateTime referenceDate, int periodNumber)
        {
            // Reads the period type from the job's CashFlowPeriodID.
            return GetPeriodEnd((CashFlowPeriodType) job.CashFlowPeriodID, referenceDate, periodNumber);
        }

        /// <summary>
        /// Returns the zero-based day offset, counted from referenceDate's date, of the last day of
        /// the given period; period 0 is the calendar period containing referenceDate. Weeks run
        /// Sunday to Saturday: with a Wednesday reference (day 3), period 0 ends at 7*1-3-1 = 3,
        /// the Saturday. Month example: a 10 March reference gives 1 April minus 10 March, 22 days,
        /// minus 1 = 21, which is 31 March. Other period types treat each day as a period, so the
        /// result is periodNumber itself.
        /// </summary>
        public static int GetPeriodEnd(CashFlowPeriodType periodType, DateTime referenceDate, int periodNumber)
        {
            if (periodType == CashFlowPeriodType.Week)
            {
                return 7*(periodNumber + 1) - GetDayOfWeek(referenceDate) - 1;
            }
            if (periodType == CashFlowPeriodType.Month)
            {
                DateTime date = new DateTime(referenceDate.Year, referenceDate.Month, 1).AddMonths(periodNumber + 1);
                return date.Subtract(referenceDate.Date).Days - 1;
            }
            if (periodType == CashFlowPeriodType.Quarter)
            {
                // The quarter's first month is 3*((month-1)/3)+1, so May gives April; adding
                // 3*(periodNumber+1) months reaches the start of the following quarter.
                return
                    new DateTime(referenceDate.Year, 3*((referenceDate.Month - 1)/3) + 1, 1).AddMonths(3*
                                                                                                        (periodNumber + 1)).
                        Subtract(referenceDate.Date).Days - 1;
            }
            if (periodType == CashFlowPeriodType.Year)
            {
                DateTime date = new DateTime(referenceDate.Year + periodNumber + 1, 1, 1);
                return date.Subtract(referenceDate.Date).Days - 1;
            }
            return periodNumber;
        }

        /// <summary>
        /// Sunday is 0 through Saturday 6, which makes Sunday the first day of a weekly period.
        /// </summary>
        public static int GetDayOfWeek(DateTime date)
        {
            return (int) date.DayOfWeek;
        }

        public static int GetPeriodNumber(Job job, DateTime referenceDate, DateTime date)
        {
            return GetPeriodNumber((CashFlowPeriodType) job.CashFlowPeriodID, referenceDate, date);
        }

        /// <summary>
        /// Inverse of GetPeriodEnd: gives the index of the period holding date, relative to the
        /// period holding referenceDate. Week example: a Wednesday reference and the following
        /// Sunday give (4+3)/7 = 1. Month, quarter and year compare calendar fields only, so 31
        /// January and 1 February are one month apart. Other types return the whole-day difference.
        /// </summary>
        public static int GetPeriodNumber(CashFlowPeriodType periodType, DateTime referenceDate, DateTime date)
        {
            if (periodType == CashFlowPeriodType.Week)
            {
                return (date.Subtract(referenceDate).Days + GetDayOfWeek(referenceDate))/7;
            }
            if (periodType == CashFlowPeriodType.Month)
            {
                return 12*(date.Year - referenceDate.Year) + (date.Month) - (referenceDate.Month);
            }
            if (periodType == CashFlowPeriodType.Quarter)
            {
                return 4*(date.Year - referenceDate.Year) + ((date.Month - 1)/3 - (referenceDate.Month - 1)/3);
            }
            if (periodType == CashFlowPeriodType.Year)
            {
                return date.Year - referenceDate.Year;
            }
            return date.Subtract(referenceDate).Days;
        }

        /// <summary>
        /// The start is the day after the previous period's end. For period 0 this is the calendar
        /// start of the period, which can lie before startDate: weekly periods with a Wednesday
        /// startDate give offset -4+1 = -3, the preceding Sunday. startDate's time of day is kept.
        /// </summary>
        public static DateTime GetPeriodStartDate(CashFlowPeriodType periodType, DateTime startDate, int periodNumber)
        {
            int lastDayHourNumber = GetPeriodEnd(periodType, startDate, periodNumber - 1) + 1;
            return startDate.AddDays(lastDayHourNumber);
        }

        public static DateTime GetPeriodEndDate(CashFlowPeriodType periodType, DateTime startDate, int periodNumber)
        {
            int lastDayHourNumber = GetPeriodEnd(periodType, startDate, periodNumber);
            return startDate.AddDays(lastDayHourNumber);
        }

        /// <summary>
        /// Each part is parsed with the invariant culture; a part that fails to parse, such as the
        /// empty part written for a zero, becomes 0. Example: "0.2;;.3" gives [0.2, 0, 0.3]. Null
        /// or empty text gives an empty array.
        /// </summary>
        public static double[] GetPeriodQuantityValues(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new double[0];
            }
            string[] strs = text.Split(DELIMITER);
            double[] results = new double[strs.Length];
            for (int i = 0; i < strs.Length; i++)
            {
                double.TryParse(strs[i], NumberStyles.Any, CultureInfo.InvariantCulture, out results[i]);
            }
            return results;
        }

        public static double[] GetPeriodQuantityValues(string text, double adjustedTotal)
        {
            // Values are rescaled in place so they sum to adjustedTotal.
            double[] results = GetPeriodQuantityValues(text);
            AdjustTotal(results, adjustedTotal);
            return results;
        }

        /// <summary>
        /// Scales every value proportionally so the array sums to adjustedTotal: [1, 3] with 1
        /// becomes [0.25, 0.75]. Values that sum to zero are left unchanged, which avoids dividing
        /// by zero.
        /// </summary>
        private static void AdjustTotal(double[] results, double adjustedTotal)
        {
            double total = results.Sum();
            if (total != 0)
            {
                for (int i = 0; i < results.Length; i++)
                {
                    results[i] = adjustedTotal*results[i]/total;
                }
            }
        }

        /// <summary>
        /// Counts delimiters plus one, the same length GetPeriodQuantityValues returns, without
        /// parsing: "1;;2" gives 3.
        /// </summary>
        public static int GetPeriodQuantityValuesCount(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return 0;
            }
            int count = 1;
            foreach (char c in text)
            {
                if (c == DELIMITER)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Values are joined by the delimiter with round-trip formatting in the invariant culture.
        /// Zeros (per BusinessObject.IsZero) are written as empty parts, and a leading "0." is
        /// shortened to ".". Example: [0.5, 0, 2] gives ".5;;2". Null gives an empty string.
        /// </summary>
        public static string GetPeriodQuantityText(double[] values)
        {
            StringBuilder text = new StringBuilder();
            if (values != null)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (i > 0)
                    {
                        text.Append(DELIMITER);
                    }
                    if (!BusinessObject.IsZero(values[i]))
                    {
                        string val = values[i].ToString("R", CultureInfo.InvariantCulture);
                        if (val.StartsWith("0."))
                        {
                            val = val.Substring(1);
                        }
                        text.Append(val);
                    }
                }
            }
            return text.ToString();
        }

        internal static string FixDecimalSeparator(string periodQuantityText)
        {
            // Commas and apostrophes become dots, so the invariant-culture parsing above reads
            // them as the decimal point.
            periodQuantityText = periodQuantityText.Replace(',', '.');
            periodQuantityText = periodQuantityText.Replace('\'', '.');
            return periodQuantityText;
        }

        /// <summary>
        /// Uses the status date set by the "Cash Flow Date Type" setting to define dates for cash flow distribution 
        /// based on resource quantities rather then duration
        /// </summary>
        /// <param name="costItem"></param>
        /// <param name="startDate"></param>
        /// <param name="finishDate"></param>
        public static void GetDatesForCashFlow(CostItem costItem, out DateTime startDate, out DateTime finishDate)
        {
            // Any date type other than Actual or Late falls through to the early dates.
            if (costItem.JobAttachedTo.CashFlowDateTypeID == (int)CashFlowDateType.Actual)
            {
                startDate = costItem.Start;
                finishDate = costItem.Finish;
            }
            else if (costItem.JobAttachedTo.CashFlowDateTypeID == (int)CashFlowDateType.Late)
            {
                startDate = costItem.LateStart;
                finishDate = costItem.LateFinish;
            }
            else
            {
                startDate = costItem.EarlyStart;
                finishDate = costItem.EarlyFinish;	
            }
        }

        public static double[] GetPeriodQuantityDistribution(Employment employment, DateTime start, DateTime finish)
        {
            if (start > finish)
            {
                // if the dates are reversed then use the start value to make it zero length
                finish = start;
            }
            // The span from start to finish sets the period count. The employment's values fill
            // the first slots: extra values are dropped, missing ones stay 0, and the result is
            // rescaled to sum to 1. Example: three periods with text "1;1" give [0.5, 0.5, 0].
            // Without text each period gets an equal share. Because the array length equals the
            // period count, each value covers exactly one period in GetDistribution.
            double[] results = new double[GetPeriodNumber((CashFlowPeriodType)employment.JobAttachedTo.CashFlowPeriodID,
                                                          start, finish) + 1];
            if (!string.IsNullOrEmpty(employment.PeriodQuantityText))
            {
                double[] percents = GetPeriodQuantityValues(employment.PeriodQuantityText);
                for (int i = 0; i < SystemMath.Min(results.Length, percents.Length); i++)
                {
                    results[i] = percents[i];
                }
                // Copied values that sum to zero stay zero, so the employment then distributes
                // nothing.
                AdjustTotal(results, 1);
            }
            else
            {
                for (int i = 0; i < results.Length; i++)
                {
                    results[i] = 1.0/results.Length;
                }
            }
            return GetDistribution(employment.JobAttachedTo, start, finish, null, results);
        }

        public static double[] GetPeriodQuantityDistribution(CostItem costItem, DateTime start, DateTime finish)
        {
            // Unlike the employment overload, the number of values is not matched to the period
            // count; GetDistribution stretches them evenly over the span. Example: "1;3" over four
            // periods spreads 0.25 over periods 0-1 and 0.75 over periods 2-3. Empty text gives an
            // all-zero result.
            double[] valuePercents = GetPeriodQuantityValues(costItem.PeriodQuantityText, 1);
            return GetDistribution(costItem.JobAttachedTo, start, finish, null, valuePercents);
        }

        public static double[] GetCostCurveDistribution(CostCurve costCurve, DateTime start, DateTime finish)
        {
            CostCurvePoint[] points = costCurve.GetPoints();
            // Duration percents act as cumulative end points of each curve segment, as fractions
            // of the whole span, while value percents give each segment's share.
            var durationPercents = points.Select(p => p.DurationPercent).ToArray();
            var valuePercents = points.Select(p => p.ValuePercent).ToArray();
            return GetDistribution(costCurve.JobAttachedTo, start, finish, durationPercents, valuePercents);
        }

        public static double[] GetDistribution(Job job, DateTime start, DateTime finish, double[] durationPercents, double[] valuePercents)
        {
            return GetDistribution((CashFlowPeriodType)job.CashFlowPeriodID, start, finish, durationPercents, valuePercents);
        }
        
        /// <summary>
        /// Reversed dates become a zero-length span at start. The result has one entry per day from
        /// start to finish inclusive, and its entries add up to the value percents placed in the
        /// periods.
        /// </summary>
        public static double[] GetDistribution(CashFlowPeriodType periodType, DateTime start, DateTime finish, double[] durationPercents, double[] valuePercents)
        {
            if (start > finish)
            {
                // if the dates are reversed then use the start value to make it zero length
                finish = start;
            }
            // calculate the number of time periods that we need to put them in
            int periodCount = GetPeriodNumber(periodType, start, finish) + 1;

            double[] periodPercents = new double[periodCount];

            double previous = 0;
            // calculate the percentages to put into each period number
            // NOTE: if durationPercents is not null, then the length must equal the length of valuePercents
            // NOTE: valuePercents determines the number of iterations
            for (int i = 0; i < valuePercents.Length; i++)
            {
                //fraction of duration due to this point
                double valuePercent = valuePercents[i];
                // Each value covers the interval [start2, finish2) measured in periods; without
                // duration percents the span is split into equal slices, so two values over four
                // periods cover [0, 2) and [2, 4).
                double start2 = previous;
                double finish2 = (durationPercents == null)
                                     ? (((double) periodCount*(i + 1))/(double) valuePercents.Length)
                                     : (durationPercents[i]*periodCount);

                double duration = finish2 - start2;
                // A zero value adds nothing, but previous still advances so later segments keep
                // their positions.
                if (valuePercent != 0)
                {
                    // the above if takes care of the divide by zero case
                    if (duration == 0)
                    {
                        // A zero-width segment puts its whole value into the period where it sits,
                        // clamped to the last period because start2 can equal periodCount.
                        int periodNumber = SystemMath.Min(periodPercents.Length - 1, (int) SystemMath.Floor(start2));
                        periodPercents[periodNumber] += valuePercent;
                    }
                    else
                    {
                        // Each overlapped period receives the part of the segment that falls
                        // inside it. Example: value 0.6 over [0.5, 2.0) gives period 0 a share of
                        // 0.5/1.5, which is 0.2, and period 1 a share of 1.0/1.5, which is 0.4.
                        int f2 = (int)SystemMath.Ceiling(finish2);
                        for (int j = (int)SystemMath.Floor(start2); j < f2; j++)
                        {
                            //calculate the actual start value
                            double start3 = SystemMath.Max((double)j, start2);
                            //duration percentage of this interval
                            double percent = (SystemMath.Min((double)(j + 1), finish2) - start3)/duration;
                            // do the add only if we are adding something
                            if (percent > 0)
                            {
                                periodPercents[j] += percent*valuePercent;
                            }
                        }
                    }
                }
                previous = finish2;
            }
            // we now have the values that we have to distribute over intervals... such as
            // [0]=.4 [1]=.3 [2]=.3 [3]=0 ... but the intervals are unrelated to the items that we are
            // trying to distribute.  So we need to figure out those values...
            int totalDays = finish.Subtract(start).Days + 1;
            double[] periodQuantityValues = new double[totalDays];
            // dayOfWeek holds the index of the last day, so the final period is cut off at finish
            // rather than at its calendar end.
            int dayOfWeek = totalDays - 1;
            int lastDayHourNumber = -1;
            for (int i = 0; i < periodCount; i++)
            {
                // number of last day of previous interval is lastDayHourNumber
                int firstDayHourNumber = lastDayHourNumber + 1;
                // Period 0 starts at day 0 (start itself) and inner periods end at GetPeriodEnd,
                // so the first and last periods can be shorter than a calendar period. Example
                // with months, 10 March to 20 April: 42 days, period 0 covers days 0-21 (22 days)
                // and period 1 covers days 22-41 (20 days). Each day of period 0 receives
                // periodPercents[0]/22.
                lastDayHourNumber = i == (periodCount - 1)
                                        ? (dayOfWeek)
                                        : GetPeriodEnd(periodType, start, i);
                int totalDaysHoursPerPeriod = lastDayHourNumber - firstDayHourNumber + 1;
                double value = periodPercents[i]/totalDaysHoursPerPeriod;
                for (int j = firstDayHourNumber; j <= lastDayHourNumber; j++)
                {
                    // spread the quantity over the item based on the time period
                    // distribution
                    periodQuantityValues[j] = value;
                }
            }
            return periodQuantityValues;
        }
    }
}
