/*
 * Holds the target period and foreman for copying a timesheet, plus bit flags choosing what to
 * copy, which IsOptionSet and SetOption test and change.
 */
using System;

namespace TalvoNix.TimesheetServices
{
	[Serializable]
	public class TimesheetCopyData
	{
		private DateTime	mPeriodStart;
		private DateTime	mPeriodEnd;
		private Guid		mForemanUid;
		private TimesheetCopyOptions	mCopyOptions;

		#region Constructor
		public TimesheetCopyData()
			: this(null, TimesheetCopyOptions.All)
		{ }

		/// <summary>
		/// With a null timesheet both period dates become today's date, without time, and the
		/// foreman is Guid.Empty; the parameterless constructor takes this path with
		/// TimesheetCopyOptions.All.
		/// </summary>
		public TimesheetCopyData(Timesheet timesheet, TimesheetCopyOptions copyOptions)
		{
			if (timesheet != null)
			{
				mPeriodStart = timesheet.PeriodStart;
				mPeriodEnd = timesheet.PeriodEnd;
				mForemanUid = timesheet.ForemanUID;
			}
			else
			{
				mPeriodStart = mPeriodEnd = DateTime.Now.Date;
				mForemanUid = Guid.Empty;
			}

			mCopyOptions = copyOptions;
		}
		#endregion Constructor

		public DateTime PeriodStart
		{
			get { return mPeriodStart; }
			set { mPeriodStart = value; }
		}

		public DateTime PeriodEnd
		{
			get { return mPeriodEnd; }
			set { mPeriodEnd = value; }
		}

		public Guid ForemanUid
		{
			get { return mForemanUid; }
			set { mForemanUid = value; }
		}

		public TimesheetCopyOptions CopyOptions
		{
			get { return mCopyOptions; }
			set { mCopyOptions = value; }
		}

		public bool IsOptionSet(TimesheetCopyOptions option)
		{
			// True only when every bit of option is set, so a combined option needs all its bits.
			return ((mCopyOptions & option) == option);
		}

		public void SetOption(TimesheetCopyOptions option, bool value)
		{
			if (value)
			{
				mCopyOptions |= option;
			}
			else
			{
				// Clears only option's bits and leaves the other flags unchanged.
				mCopyOptions &= ~option;
			}
		}
	}
}
