using System;
using System.Collections.Generic;
using TalvoNix.JobServices;

namespace TalvoNix.TimesheetServices
{
	/// <summary>
	/// The view of the timesheet register: the timesheets of the library job that the user's
	/// filter (period, jobs, latest revision, maximum count) selects. Setting the filter or
	/// RefreshList loads them from the library (with their details when the register asks for
	/// them through IsTimesheetDetaisLoadRequested) and raises TimesheetFactory.RefreshComplete.
	/// </summary>
	public class TimesheetView : BusinessObjectView
	{
		public delegate void IsTimesheetDetaisLoadRequestedHandler(TimesheetView view, IsTimesheetDetaisLoadRequestedEventArgs e);

		public event IsTimesheetDetaisLoadRequestedHandler IsTimesheetDetaisLoadRequested;

		private TimesheetFilterInfo mTimesheetFilterInfo;

		public TimesheetView(Job job, TimesheetFilterInfo filterInfo)
			: base(job, TimesheetFactory.GetFactory(), true)
		{
			mTimesheetFilterInfo = filterInfo ?? new TimesheetFilterInfo();
			RefreshList();
		}

		public TimesheetFilterInfo TimesheetFilterInfo
		{
			get { return mTimesheetFilterInfo; }
			set
			{
				mTimesheetFilterInfo = value ?? new TimesheetFilterInfo();
				RefreshList();
			}
		}

		/// <summary>
		/// True when the last load also loaded the details of the timesheets.
		/// </summary>
		public bool AreTimesheetDetailsLoaded { get; private set; }

		/// <summary>
		/// True when the filter selected more timesheets than its maximum count.
		/// </summary>
		public bool IsMaxNumberOfTimesheetsExceeded { get; private set; }

		public int MaxTimesheetCount
		{
			get { return mTimesheetFilterInfo.MaxTimesheetCount; }
		}

		/// <summary>
		/// Reloads the timesheets the filter selects, newest first.
		/// </summary>
		public void RefreshList()
		{
			IsTimesheetDetaisLoadRequestedEventArgs args = new IsTimesheetDetaisLoadRequestedEventArgs();
			if (IsTimesheetDetaisLoadRequested != null)
			{
				IsTimesheetDetaisLoadRequested(this, args);
			}

			TimesheetFactory factory = TimesheetFactory.GetFactory();
			Dictionary<string, List<TSObject>> result = factory.GetTimesheetData(
				Job, RowFilter, mTimesheetFilterInfo, "TimesheetNumber DESC", Guid.Empty,
				args.RecordTimesheetUids, args.LoadAllDetails);

			List<TSObject> timesheets;
			IsMaxNumberOfTimesheetsExceeded = result != null && result.TryGetValue(factory.TableName, out timesheets) &&
				timesheets != null && timesheets.Count > mTimesheetFilterInfo.MaxTimesheetCount;
			AreTimesheetDetailsLoaded = args.LoadAllDetails;

			factory.RaiseRefreshComplete(this, args.LoadAllDetails);
		}

		/// <summary>
		/// The distinct values of a column among the timesheets the filter selects, for the
		/// grid's filter drop-down.
		/// </summary>
		public object[] GetUniqueColumnValues(string columnName)
		{
			return TimesheetFactory.GetFactory().GetUniqueColumnValues(columnName, RowFilter, mTimesheetFilterInfo);
		}
	}
}
