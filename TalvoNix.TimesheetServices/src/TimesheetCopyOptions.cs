/*
 * Bit flags picking which parts of a timesheet are copied; values combine with bitwise OR, and All
 * sets all eight bits (255).
 */
using System;



namespace TalvoNix.TimesheetServices
{
	[Flags]
	public enum TimesheetCopyOptions
	{
		None = 0,
		TrackingCodes = 1 << 0,
		QuantitiesComplete = 1 << 1,
		TrackingCodeNotes = 1 << 2,
		EmployeesMachines = 1 << 3,
		Expenses = 1 << 4,
		TimesheetNotes = 1 << 5,
		StatusNotes = 1 << 6,
		Tags = 1 << 7,
		All = TrackingCodes | QuantitiesComplete | TrackingCodeNotes | EmployeesMachines | Expenses | TimesheetNotes | StatusNotes | Tags,
	}
}
