/*
 * Represents one named per-job setting stored as a row with Category, Name and Value columns, each
 * read and written directly through the base column accessors.
 */
using System.Data;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Summary description for JobSetting.
	/// </summary>
	public class JobSetting : BusinessObject
	{
		public JobSetting()
		{
		}

		protected internal JobSetting(Job job, object[] columnValues, JobSettingFactory factory) : base(job, columnValues, factory)
		{
		}

		[DatabaseColumn("Category", SqlDbType.NVarChar, 200)]
		public string Category
		{
			get { return GetColumnString("Category"); }
			set { SetColumnValueDirect("Category", value); }
		}

		[DatabaseColumn("Name", SqlDbType.NVarChar, 200)]
		public string Name
		{
			get { return GetColumnString("Name"); }
			set { SetColumnValueDirect("Name", value); }
		}

		[DatabaseColumn("Value", SqlDbType.NVarChar, 2000)]
		public string Value
		{
			get { return GetColumnString("Value"); }
			set { SetColumnValueDirect("Value", value); }
		}


		public override string ToString()
		{
			// Null parts print as empty, so a Name of "Tax" with a null Value gives "Tax=".
			return string.Format("{0}={1}", Name ?? "", Value ?? "");
		}
	}
}
