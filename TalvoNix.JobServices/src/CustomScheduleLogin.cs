/*
 * Carries a fixed set of schedule-login values (server instance, database, user name and
 * password), all supplied once to the constructor and then only readable through getter-only
 * properties, so an instance never changes after it is built.
 */
namespace TalvoNix.JobServices
{
	/// <summary>
	/// Custom login credentials for scheduling.
	/// </summary>
	public class CustomScheduleLogin : IScheduleLogin
	{
		private string mScheduleServerInstanceName;
		private string mDatabaseName;
		private string mUserName;
		private string mPassword;

		/// <summary>
		/// Constructor for custom schedule login credentials.
		/// </summary>
		public CustomScheduleLogin(string scheduleServerInstanceName, string databaseName, string userName, string password)
		{
			// Arguments are stored as given, with no check for null or empty values.
			mScheduleServerInstanceName = scheduleServerInstanceName;
			mDatabaseName = databaseName;
			mUserName = userName;
			mPassword = password;
		}

		public string ScheduleServerInstanceName
		{
			get { return mScheduleServerInstanceName; }
		}

		public string DatabaseName
		{
			get { return mDatabaseName; }
		}

		public string UserName
		{
			get { return mUserName; }
		}

		public string Password
		{
			get { return mPassword; }
		}
	}
}
