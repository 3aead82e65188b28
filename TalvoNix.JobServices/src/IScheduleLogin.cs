namespace TalvoNix.JobServices
{
	// Interface to a login GUI that is returned by a scheduling interface during synchronization.
	public interface IScheduleLogin
	{
		/// <summary>
		/// Values entered in the login window for connecting to the schedule server.
		/// </summary>
		string ScheduleServerInstanceName { get; }
		string DatabaseName { get; }
		string UserName { get; }
		string Password { get; }
	}
}
