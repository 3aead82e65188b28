/*
 * Builds the settings page in code, with no designer: labelled week-start and date-format combo
 * boxes and a group box, stacked top to bottom in a flow panel that fills the control. The editors
 * stay public fields so that code outside this class can reach them.
 */
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace TalvoNix.JobServices.GUI
{
	/// <summary>
	/// The timesheets page of the options dialog: week start day and date format.
	/// Its controls are read and filled by OptionsDialogEx.
	/// </summary>
	public class TimesheetWarehouseSettingsControl : UserControl
	{
		public ComboBoxEdit cboWeekStartDay;
		public ComboBoxEdit cboDateFormat;
		public GroupBox groupBox2;

		public TimesheetWarehouseSettingsControl()
		{
			// A flow panel keeps each child's own size, so these fixed widths set how wide the
			// editors appear.
			cboWeekStartDay = new ComboBoxEdit { Name = "cboWeekStartDay", Width = 300 };
			cboDateFormat = new ComboBoxEdit { Name = "cboDateFormat", Width = 300 };
			groupBox2 = new GroupBox { Name = "groupBox2", Text = "2", Width = 400, Height = 24 };
			// With WrapContents off, every control stays in one column, and AutoScroll adds a
			// scroll bar once they outgrow the page's height.
			FlowLayoutPanel layout = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true, Padding = new Padding(8) };
			layout.Controls.Add(new Label { Text = "Week Start Day:", AutoSize = true });
			layout.Controls.Add(cboWeekStartDay);
			layout.Controls.Add(new Label { Text = "Date Format:", AutoSize = true });
			layout.Controls.Add(cboDateFormat);
			layout.Controls.Add(groupBox2);
			Controls.Add(layout);
			Name = "TimesheetWarehouseSettingsControl";
			Size = new Size(460, 420);
		}
	}
}
