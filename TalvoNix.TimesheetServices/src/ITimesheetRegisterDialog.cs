namespace TalvoNix.TimesheetServices
{

	
	/// <summary>
	/// Interface for Timesheet Register
	/// </summary>                    
	public interface ITimesheetRegisterDialog
	{
		/// <summary>
		/// Reloads the register's list of timesheets.
		/// </summary>
		void RefreshList();
	}
}
