/*
 * Pages through a job's timesheets in ascending TimesheetNumber order, a fixed number at a time.
 * Next builds a query with GetQuery, runs it through the timesheet factory, and asks for one row
 * beyond the page size. If that extra row arrives, its number becomes the starting point for the
 * following call. Timesheets exposes the current page after a successful Next.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;

namespace TalvoNix.TimesheetServices
{

  public class TimesheetExportHelper : IDisposable
  {

    /// <summary>
    /// Page size. The query asks for one more row so the code can tell whether another page
    /// follows.
    /// </summary>
    private const int MaxTimesheetCount = 1000;

    private bool mHasMore;
    private double mMinTimesheetNumber;
    private Job mJob;
    private DateTime mBeginDate;
    private DateTime mEndDate;
    private bool mOnlyApproved;

    private List<Timesheet> mTimesheets;

    public TimesheetExportHelper(Job job, DateTime beginDate, DateTime endDate, bool onlyApproved)
    {

      // Starting with mHasMore true lets the first Next run the query. A minimum of 0 adds no
      // number filter.
      mHasMore = true;
      mMinTimesheetNumber = 0;

      mJob = job;
      mBeginDate = beginDate;
      mEndDate = endDate;
      mOnlyApproved = onlyApproved;
    }

    public bool Next()
    {

      // Once a page comes back short, every later call stops here.
      if (!mHasMore)
        return false;

      string query = GetQuery(mBeginDate, mEndDate, mOnlyApproved, MaxTimesheetCount, mMinTimesheetNumber);

      Dictionary<string, List<TSObject>> hash = TimesheetFactory.GetFactory().GetTimesheetData(
        mJob, query, Guid.Empty, null, true, MaxTimesheetCount);

      List<TSObject> list;
      // If the result has no rows under the factory's table, Next returns false and Timesheets
      // keeps the previous page.
      if (!hash.TryGetValue(TimesheetFactory.GetFactory().TableName, out list))
        return false;

      if (list == null || list.Count == 0)
        return false;

      // Any item that is not a Timesheet becomes null in the list.
      mTimesheets = list.ConvertAll<Timesheet>(t => t as Timesheet);

      // For example, with 1000 as the page size the query asks for 1001 rows. If 1001 come back,
      // the number of the row at index 1000 becomes the new minimum.
      if (mTimesheets.Count > MaxTimesheetCount)
      {
        // last one is the "more" record.
        mMinTimesheetNumber = mTimesheets[MaxTimesheetCount].TimesheetNumber;
        // Only the extra final row is dropped, leaving the first 1000.
        mTimesheets = mTimesheets.GetRange(0, mTimesheets.Count - 1);
      }
      else
        mHasMore = false;

      return true;
    }

    public IList<Timesheet> Timesheets
    {
      get
      {
        // Stays null until a Next call succeeds.
        if (mTimesheets == null)
          return null;

        return mTimesheets.AsReadOnly();
      }
    }

    public static string GetQuery(DateTime beginDate, DateTime endDate, bool onlyApproved,
      int maxCount, double minTimesheetNumber)
    {
      // A date counts as given only if it is not MinValue, MaxValue or the data layer's empty
      // date.
      bool inputBeginDate = (!DateTime.MinValue.Equals(beginDate) &&
        !DateTime.MaxValue.Equals(beginDate) &&
        !DataAccessManager.EmptyDateTime.Equals(beginDate));

      bool inputEndDate = (!DateTime.MinValue.Equals(endDate) &&
        !DateTime.MaxValue.Equals(endDate) &&
        !DataAccessManager.EmptyDateTime.Equals(endDate));

      List<string> wheres = new List<string>();
      if (inputBeginDate && inputEndDate)
        wheres.Add(string.Format(
          "(t.PeriodStart >= {0} and t.PeriodEnd <= {1})",
          DataAccessManager.PrepForSql(beginDate),
          DataAccessManager.PrepForSql(endDate)));
      else if (inputBeginDate)
        wheres.Add(string.Format(
          "t.PeriodStart >= {0}",
          DataAccessManager.PrepForSql(beginDate)));
      else if (inputEndDate)
        wheres.Add(string.Format(
          "t.PeriodEnd <= {0}",
          DataAccessManager.PrepForSql(endDate)));

      // The condition uses >=, so the withheld row becomes the first row of the next page.
      if (minTimesheetNumber > 0)
        wheres.Add(string.Format(
          "t.TimesheetNumber >= {0}", minTimesheetNumber));

      StringBuilder builder = new StringBuilder();
      builder.AppendFormat("select top {0} t.UID from Timesheet t", (maxCount + 1));

      if (onlyApproved)
      {
        // When approval is required, the status condition and all other filters go into a
        // subquery. It keeps the highest TimesheetNumber per ReferenceNumber, and the outer join
        // returns only those rows.
        wheres.Add("ts.Description='Approved'");
        StringBuilder subBuilder = new StringBuilder();
        subBuilder.Append("select t.ReferenceNumber, max(t.TimesheetNumber) as TimesheetNumber from Timesheet t");
        subBuilder.Append(" inner join TimesheetStatuses ts on t.TimesheetStatusUID = ts.UID");
        if (wheres.Count > 0)
          subBuilder.AppendFormat(" where {0}", string.Join(" and ", wheres.ToArray()));
        subBuilder.Append(" group by t.ReferenceNumber");

        builder.AppendFormat(" inner join ({0}) x on t.TimesheetNumber = x.TimesheetNumber", subBuilder);
      }
      else if (wheres.Count > 0)
        builder.AppendFormat(" where {0}", string.Join(" and ", wheres.ToArray()));

      // This ordering is what makes the TimesheetNumber cursor valid across pages.
      builder.Append(" order by t.TimesheetNumber");

      return builder.ToString();
    }

    public void Dispose()
    {
      mTimesheets = null;
      mJob = null;
    }

  }
}
