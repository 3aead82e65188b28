/*
 * Fills the approval dialog's list with one row per timesheet in the passed ArrayList, showing its
 * number, period start and period end.
 */
using TalvoNix.UserInterface;
using System.Windows.Forms;

namespace TalvoNix.TimesheetServices.GUI
{
	public class ApproveTimesheetsDialog : ApproveTimesheetsForm
	{
        private System.Collections.ArrayList timesheets;

		public ApproveTimesheetsDialog(System.Collections.ArrayList timesheets)
		{
            this.timesheets = timesheets;

            Init();
		}

        private void Init()
        {
            // The foreach casts every element to Timesheet, so the list must hold only Timesheet
            // objects.
            foreach (Timesheet timesheet in timesheets)
            {
                ListViewItem item = lvTimesheets.Items.Add(timesheet.TimesheetNumber.ToString());

                item.SubItems.Add(timesheet.PeriodStart.ToString());
                item.SubItems.Add(timesheet.PeriodEnd.ToString());
            }
        }
    }
}
