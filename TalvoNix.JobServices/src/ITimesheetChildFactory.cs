namespace TalvoNix.JobServices
{
	/// <summary>
	/// Marks a factory of timesheet details, saved with the timesheets and never sent as part of the job state.
	/// </summary>
	public interface ITimesheetChildFactory
	{
	}
}
