using System.Drawing;
using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Designer base of the timesheet expense register (TimesheetExpenseRegisterDialog): one grid
	/// of expenses with their details.
	/// </summary>
	public class TimesheetExpenseRegisterForm : SelectionRegister
	{
		protected GridControlEx gridTimesheetExpenses;

		public TimesheetExpenseRegisterForm()
		{
			Name = "TimesheetExpenseRegisterForm";
			ClientSize = new Size(800, 500);
			gridTimesheetExpenses = new GridControlEx { Name = "gridTimesheetExpenses", Dock = DockStyle.Fill };
			Controls.Add(gridTimesheetExpenses);
			gridTimesheetExpenses.BringToFront();
			SetGridView(gridTimesheetExpenses.PrimaryView);
		}
	}
}
