/*
 * Holds the timesheet list filter and stores it as a binary user preference under the key
 * "TimesheetFilter". The filter is either a rolling window of the last N days or a fixed start/end
 * date range, plus a set of job codes, a cap on the timesheet count and a latest-revision flag.
 * Save writes the bytes from Serialize and Restore feeds the stored bytes to Deserialize, so those
 * two methods must write and read the fields in the same order. PeriodStartMin and PeriodStartMax
 * turn either mode into one date range. Equals and GetHashCode compare filters by value, with job
 * codes compared in their joined SQL-ready form.
 */
using System;
using System.Collections.Generic;
using System.IO;

using TalvoNix.DataAccess;
using TalvoNix.UserInterface;

namespace TalvoNix.TimesheetServices
{
    [Serializable]
    public class TimesheetFilterInfo : ICloneable
    {
        #region Fields (7)

        /// <summary>
        /// When true, PeriodStartMin and PeriodStartMax ignore mDateStart and mDateEnd and use a
        /// window that ends at today's midnight.
        /// </summary>
        private bool mShowLastNDays;
        private int mNumOfDays;

        private DateTime mDateStart;
        private DateTime mDateEnd;

        /// <summary>
        /// May be null. Serialize writes a null array as a count of zero, so after a round trip
        /// through Deserialize it becomes an empty array.
        /// </summary>
        private string[] mJobCodes;
        private int mMaxTimesheetCount;

        private bool mShowLatestRevision;

        #endregion Fields

        #region Constructors (1)

        /// <summary>
        /// Defaults are the last 14 days, a cap of 1000 timesheets and no job codes (null). For
        /// example, an instance created on any day at 15:30 gets DateEnd at that day's midnight and
        /// DateStart at midnight 14 days earlier.
        /// </summary>
        public TimesheetFilterInfo()
        {
            mShowLastNDays = true;
            mNumOfDays = 14;
            // compute start from end date
            mDateEnd = DateTime.Now.Date;
            mDateStart = mDateEnd.Subtract(new TimeSpan(14, 0, 0, 0));
            mMaxTimesheetCount = 1000;
            mShowLatestRevision = false;
        }

        #endregion Constructors

        #region Methods (5)

        /// <summary>
        /// Writes ShowLastNDays, NumOfDays, both dates as tick counts, the job-code count followed
        /// by each code, MaxTimesheetCount, then ShowLatestRevision. Deserialize reads them back in
        /// exactly this order, so adding or moving a field means changing both methods together.
        /// </summary>
        public byte[] Serialize()
        {
            byte[] buffer = null;

            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(mShowLastNDays);
                    writer.Write(mNumOfDays);

                    // Only the ticks are stored, so the DateTime Kind is not kept, and Deserialize
                    // rebuilds each date with an unspecified Kind.
                    writer.Write(mDateStart.Ticks);
                    writer.Write(mDateEnd.Ticks);

                    if (mJobCodes == null)
                    {
                        writer.Write(0);
                    }
                    else
                    {
                        writer.Write(mJobCodes.Length);
                        for (int i = 0; i < mJobCodes.Length; ++i)
                        {
                            // BinaryWriter cannot write a null string, so a null entry is written
                            // as an empty string and comes back as "" rather than null.
                            writer.Write(mJobCodes[i] == null ? String.Empty : mJobCodes[i]);
                        }
                    }

                    writer.Write(mMaxTimesheetCount);
                    writer.Write(mShowLatestRevision);
                }

                buffer = stream.GetBuffer();
            }

            return buffer;
        }

        /// <summary>
        /// If the stored bytes are null or empty, Deserialize hands back a filter with the
        /// constructor defaults.
        /// </summary>
        public static TimesheetFilterInfo Restore()
        {
            return Deserialize(UserInterface.UserPreferences.GetBinaryUserPreference("TimesheetFilter"));
        }

        public void Save()
        {
            UserInterface.UserPreferences.SaveBinaryUserPreference("TimesheetFilter", Serialize());
        }

        /// <summary>
        /// Starts from a default instance and overwrites its fields only when the buffer has data,
        /// so a null or empty buffer yields the constructor defaults. Some values read back are
        /// replaced: a negative day count becomes 14, and a timesheet cap of zero or less becomes
        /// 2000 instead of the constructor's 1000. For example, a stored cap of 0 restores as 2000.
        /// </summary>
        public static TimesheetFilterInfo Deserialize(byte[] buffer)
        {
            TimesheetFilterInfo info = new TimesheetFilterInfo();

            if ((buffer != null) && (buffer.Length > 0))
            {
                using (MemoryStream stream = new MemoryStream(buffer, false))
                {
                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        info.mShowLastNDays = reader.ReadBoolean();
                        info.mNumOfDays = reader.ReadInt32();
                        if (info.mNumOfDays < 0)
                        {
                            info.mNumOfDays = 14;
                        }

                        info.mDateStart = new DateTime(reader.ReadInt64());
                        info.mDateEnd = new DateTime(reader.ReadInt64());

                        // The stored count sizes the array, so a filter saved with null job codes
                        // restores with an empty array, not null.
                        info.mJobCodes = new string[reader.ReadInt32()];
                        for (int i = 0; i < info.mJobCodes.Length; ++i)
                        {
                            info.mJobCodes[i] = reader.ReadString();
                        }

                        info.mMaxTimesheetCount = reader.ReadInt32();
                        if (info.mMaxTimesheetCount <= 0)
                        {
                            info.mMaxTimesheetCount = 2000;
                        }

                        info.mShowLatestRevision = reader.ReadBoolean();
                    }
                }
            }

            return info;
        }

        /// <summary>
        /// Exact, case-sensitive match through Array.IndexOf. Returns false when either the code or
        /// the job-code list is null.
        /// </summary>
        public bool IsJobCodeFound(string jobCode)
        {
            return (mJobCodes == null) ? false : ((jobCode == null) ? false : (Array.IndexOf(mJobCodes, jobCode) >= 0));
        }

        #endregion Methods

        #region Properties (12)

        public bool ShowLastNDays
        {
            get
            {
                return mShowLastNDays;
            }
            set
            {
                mShowLastNDays = value;
            }
        }

        public int NumOfDays
        {
            get
            {
                return mNumOfDays;
            }
            set
            {
                mNumOfDays = value;
            }
        }

        public string[] JobCodes
        {
            get
            {
                return mJobCodes;
            }
            set
            {
                mJobCodes = value;
            }
        }

        public DateTime DateStart
        {
            get
            {
                return mDateStart;
            }
            set
            {
                mDateStart = value;
            }
        }

        public DateTime DateEnd
        {
            get
            {
                return mDateEnd;
            }
            set
            {
                mDateEnd = value;
            }
        }

        /// <summary>
        /// Lower bound of the period. In fixed-range mode it is DateStart; otherwise it is today's
        /// midnight minus NumOfDays. For example, with NumOfDays 14 on the 20th of a month it
        /// returns midnight on the 6th. It reads the clock on every call, unlike the dates the
        /// constructor stores.
        /// </summary>
        public DateTime PeriodStartMin
        {
            get
            {
                if (ShowLastNDays == false)
                {
                    return DateStart;
                }
                else
                {
                    DateTime date = DateTime.Now;
                    date = date.Date; // round down to midnight
                    return date.Subtract(new TimeSpan(NumOfDays, 0, 0, 0));
                }
            }
        }

        /// <summary>
        /// Upper bound. In fixed-range mode it is DateEnd; otherwise it is today's midnight, so the
        /// rolling window ends at the start of today.
        /// </summary>
        public DateTime PeriodStartMax
        {
            get
            {
                if (ShowLastNDays == false)
                {
                    return DateEnd;
                }
                else
                {
                    return DateTime.Now.Date;
                }
            }
        }

        public int MaxTimesheetCount
        {
            get
            {
                return mMaxTimesheetCount;
            }
            set
            {
                mMaxTimesheetCount = value;
            }
        }

        /// <summary>
        /// Returns an empty string when there are no codes. Otherwise each code is passed through
        /// DataAccessManager.PrepForSql and the results are joined with commas, so two codes give
        /// the two prepared values separated by one comma. The work is done on a copied list, so
        /// the JobCodes array itself is not changed.
        /// </summary>
        public string GetSqlReadyJobCodes()
        {
            if ((JobCodes == null) || (JobCodes.Length == 0))
            {
                return String.Empty;
            }

            List<string> codes = new List<string>(JobCodes);
            for (int i = 0; i < codes.Count; ++i)
            {
                codes[i] = DataAccessManager.PrepForSql(codes[i]);
            }

            return String.Join(",", codes.ToArray());
        }

        public bool ShowLatestRevision
        {
            get
            {
                return mShowLatestRevision;
            }
            set
            {
                mShowLatestRevision = value;
            }
        }

        /// <summary>
        /// A reference match returns true without comparing fields. Job codes are compared through
        /// GetSqlReadyJobCodes, so a null list and an empty list count as equal, and the order of
        /// the codes matters.
        /// </summary>
        public override bool Equals(object obj)
        {
            TimesheetFilterInfo info = obj as TimesheetFilterInfo;
            if (info == null)
            {
                return false;
            }

            if (info == this)
            {
                return true;
            }

            return this.ShowLastNDays == info.ShowLastNDays
                    && this.NumOfDays == info.NumOfDays
                    && this.DateStart == info.DateStart
                    && this.DateEnd == info.DateEnd
                    && this.MaxTimesheetCount == info.MaxTimesheetCount
                    && this.ShowLatestRevision == info.ShowLatestRevision
                    && this.GetSqlReadyJobCodes() == info.GetSqlReadyJobCodes();
        }

        /// <summary>
        /// Hashes the same fields that Equals compares, in the same form, so equal filters give
        /// equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return (((((((unchecked(17 * 23) + ShowLastNDays.GetHashCode()) * 23 + NumOfDays.GetHashCode()) * 23 +
                DateStart.GetHashCode()) * 23 + DateEnd.GetHashCode()) * 23 + MaxTimesheetCount.GetHashCode()) * 23 +
                ShowLatestRevision.GetHashCode()) * 23 + (GetSqlReadyJobCodes() ?? "").GetHashCode());
        }

        #endregion Properties

        #region ICloneable Members

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares the same job-code array.
        /// Changing an element through one instance shows in the other, but assigning a new array
        /// through JobCodes does not.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion ICloneable Members
    }
}
