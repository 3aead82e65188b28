using System.Drawing;
using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Designer base of the employee time register (EmployeeTimeRegisterDialog): one grid of
	/// employee times, and a button that opens the timesheet filter.
	/// </summary>
	public class EmployeeTimeRegisterForm : SelectionRegister
	{
		protected GridControlEx gridEmployeeTime;
		protected Button btnTimesheetFilter;

		public EmployeeTimeRegisterForm()
		{
			Name = "EmployeeTimeRegisterForm";
			ClientSize = new Size(800, 500);
			Panel top = new Panel { Dock = DockStyle.Top, Height = 32 };
			btnTimesheetFilter = new Button { Name = "btnTimesheetFilter", Text = "Timesheet Filter...", Location = new Point(6, 4), AutoSize = true };
			top.Controls.Add(btnTimesheetFilter);
			gridEmployeeTime = new GridControlEx { Name = "gridEmployeeTime", Dock = DockStyle.Fill };
			Controls.Add(gridEmployeeTime);
			Controls.Add(top);
			gridEmployeeTime.BringToFront();
			SetGridView(gridEmployeeTime.PrimaryView);
		}
	}
}
