namespace TalvoNix.TimesheetServices
{
	/// <summary>
	/// The wage scale (1 based, as Resource.GetUnitCost takes it) that each hour type of a
	/// timesheet detail is costed at: straight time at scale 1, overtime at 2, double time at 3.
	/// </summary>
	public enum TimesheetPeriodOrIndex
	{
		DetailSTRatePeriod = 1,
		DetailOTRatePeriod = 2,
		DetailDTRatePeriod = 3,
	}
}
