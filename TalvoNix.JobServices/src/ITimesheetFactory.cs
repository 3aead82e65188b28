namespace TalvoNix.JobServices
{
	/// <summary>
	/// Marks the timesheet factory, whose data is saved on its own path and never sent as part of the job state.
	/// </summary>
	public interface ITimesheetFactory
	{
	}
}
