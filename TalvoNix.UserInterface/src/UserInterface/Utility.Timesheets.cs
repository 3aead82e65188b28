using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using TalvoNix.DataAccess;

namespace TalvoNix.UserInterface
{
	public static partial class Utility
	{
		/// <summary>
		/// When timesheets were last downloaded for the job, in UTC (BidMaster table
		/// LastTimesheetDownloadTimes); the empty date when never.
		/// </summary>
		public static DateTime GetLastTimesheetDownloadTime(string jobCode)
		{
			using (ConnectionContext context = DataAccessManager.GetConnectionContext(DatabaseServer.BidMasterDatabaseName, null))
			using (SqlCommand command = DataAccessManager.CreateSqlCommand(
				"SELECT DownloadTime FROM " + context.TablePrefix + "LastTimesheetDownloadTimes WHERE JobCode=@JobCode", context))
			{
				command.Parameters.Add(new SqlParameter("@JobCode", SqlDbType.NVarChar, 200)).Value = jobCode;
				object value = command.ExecuteScalar();
				return value is DateTime ? DateTime.SpecifyKind((DateTime)value, DateTimeKind.Utc) : DataAccessManager.EmptyDateTime;
			}
		}

		/// <summary>
		/// Makes each column of a details list view as wide as the wider of its header and its
		/// widest item.
		/// </summary>
		public static void AutoResizeListViewColumns(ListView listView)
		{
			foreach (ColumnHeader column in listView.Columns)
			{
				column.AutoResize(ColumnHeaderAutoResizeStyle.ColumnContent);
				int contentWidth = column.Width;
				column.AutoResize(ColumnHeaderAutoResizeStyle.HeaderSize);
				column.Width = Math.Max(contentWidth, column.Width);
			}
		}
	}
}
