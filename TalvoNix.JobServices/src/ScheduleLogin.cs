/*
 * Represents one stored database login as a business object whose properties each map to a named
 * column through the base class's GetColumnString and SetColumnValueDirect helpers. The
 * DatabaseColumn attributes give each column's SQL type, length, nullability and display order.
 * DisplayName is not stored; it is built on each read from three of the stored columns.
 */
using System;
using System.Data;
using System.Diagnostics.CodeAnalysis;

using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
    [Serializable]
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class ScheduleLogin : BusinessObject, IScheduleLogin
    {
        protected internal ScheduleLogin() { }

        protected internal ScheduleLogin(Job job, ScheduleLoginFactory factory)
            : base(job, factory) { }

        protected internal ScheduleLogin(Job job, object[] columnValues, ScheduleLoginFactory factory)
            : base(job, columnValues, factory) { }

        /// <summary>
        /// Marked as not a database column and read-only, so it has no backing value and is always
        /// recomputed from the other columns.
        /// </summary>
        [DatabaseColumn("DisplayName", SqlDbType.NVarChar, 100, IsDisplayField = true, IsReadOnly = true, IsDatabaseColumn = false)]
        public string DisplayName
        {
            get
            {
                // A null instance name drops the first segment. For example, DatabaseName "Sales"
                // and UserName "ops" give "Sales - ops", and instance "SRV1" gives "SRV1 - Sales -
                // ops".
                if (ScheduleServerInstanceName == null)
                {
                    return string.Format("{0} - {1}", DatabaseName, UserName);
                }
                else
                {
                    return string.Format("{0} - {1} - {2}", ScheduleServerInstanceName, DatabaseName, UserName);
                }
            }
        }

        [DatabaseColumn("ScheduleServerInstanceName", SqlDbType.NVarChar, 100,
			HumanReadableIndex = 0, UsePredefinedValues = true, IsLimitedToPredefinedValues = false, IsLocalized = true)]
		public string ScheduleServerInstanceName
		{
			get { return GetColumnString("ScheduleServerInstanceName"); }
			set { SetColumnValueDirect("ScheduleServerInstanceName", value); }
		}

		[DatabaseColumn("DatabaseName", SqlDbType.NVarChar, 100,
			HumanReadableIndex = 1, IsNullAllowed = false, UsePredefinedValues = true, IsLimitedToPredefinedValues = false, IsRowSpecificPredefinedValues = true)]
		public string DatabaseName
		{
			get { return GetColumnString("DatabaseName"); }
			set { SetColumnValueDirect("DatabaseName", value); }
		}

        [DatabaseColumn("UserName", SqlDbType.NVarChar, 20,
			HumanReadableIndex = 2, IsNullAllowed = false, IsDefaultSearchColumn = true)]
		public string UserName
		{
			get { return GetColumnString("UserName"); }
			set { SetColumnValueDirect("UserName", value); }
		}

        [DatabaseColumn("Password", SqlDbType.NVarChar, 75,
			HumanReadableIndex = 3, IsDisplayedInLookUpEdit = false, IsPassword = true)]
		public string Password
		{
			// The column holds the encrypted text, and each read decrypts it. Encrypt and decrypt
			// pass the same key string, so changing one without the other would stop stored
			// passwords from reading back correctly.
			get { return ConfigUtils.Decrypt(GetColumnString("Password"), "<ENCRYPTION_KEY_PLACEHOLDER>"); }
			set
			{
				string encrypted = ConfigUtils.Encrypt(value, "<ENCRYPTION_KEY_PLACEHOLDER>");
				SetColumnValueDirect("Password", encrypted);
			}
		}

        [DatabaseColumn("Comment", SqlDbType.NVarChar, 2000, HumanReadableIndex = 4)]
        public string Comment
        {
            get { return GetColumnString("Comment"); }
            set { SetColumnValueDirect("Comment", value); }
        }

        /// <summary>
        /// Adds no column-specific rules and returns exactly what the base class decides.
        /// </summary>
        public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
        {
            return base.IsColumnReadOnly(columnName, inputSource);
        }
    }
}
