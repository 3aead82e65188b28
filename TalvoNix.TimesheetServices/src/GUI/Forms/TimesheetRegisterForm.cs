using System.Drawing;
using System.Windows.Forms;
using TalvoNix.TimesheetServices.GUI;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Designer base of the timesheet register (TimesheetRegisterDialog): the grid of timesheets
	/// (details under each), a button that opens the timesheet filter, and a status line.
	/// </summary>
	public class TimesheetRegisterForm : SelectionRegister
	{
		protected GridControlEx gridTimesheets;
		protected Button btnTimesheetFilter;
		protected TimesheetRegisterStatus status;

		public TimesheetRegisterForm()
		{
			Name = "TimesheetRegisterForm";
			ClientSize = new Size(900, 560);
			Panel top = new Panel { Dock = DockStyle.Top, Height = 32 };
			btnTimesheetFilter = new Button { Name = "btnTimesheetFilter", Text = "Timesheet Filter...", Location = new Point(6, 4), AutoSize = true };
			top.Controls.Add(btnTimesheetFilter);
			status = new TimesheetRegisterStatus { Name = "status" };
			gridTimesheets = new GridControlEx { Name = "gridTimesheets", Dock = DockStyle.Fill };
			Controls.Add(gridTimesheets);
			Controls.Add(top);
			Controls.Add(status);
			gridTimesheets.BringToFront();
			SetGridView(gridTimesheets.PrimaryView);
		}
	}
}
