using System;
using System.Globalization;
using System.Windows.Forms;
using TalvoNix.UserInterface;

namespace TalvoNix.TimesheetServices.GUI
{
	/// <summary>
	/// The status line of the timesheet register: when the list was last loaded, and a warning
	/// when the filter selected more timesheets than its maximum, so that only that many are shown.
	/// </summary>
	public class TimesheetRegisterStatus : StatusStrip
	{
		private readonly ToolStripStatusLabel mRefreshed = new ToolStripStatusLabel { Name = "lblRefreshed" };
		private readonly ToolStripStatusLabel mMaximum = new ToolStripStatusLabel { Name = "lblMaximum", Visible = false };

		public TimesheetRegisterStatus()
		{
			SizingGrip = false;
			Items.Add(mRefreshed);
			Items.Add(mMaximum);
		}

		/// <summary>
		/// Shows the load time and, when the maximum was exceeded, the maximum; the bubble help
		/// under helpKey then tells the user to narrow the filter.
		/// </summary>
		public void UpdateStatus(DateTime refreshed, bool isMaxExceeded, int maxCount, string helpKey)
		{
			mRefreshed.Text = refreshed.ToString("g", CultureInfo.CurrentCulture);
			mMaximum.Text = string.Format(CultureInfo.CurrentCulture, UIContent.TimesheetWarehouseMaxTimesheetCountExceeded, maxCount);
			mMaximum.Visible = isMaxExceeded;
			if (isMaxExceeded)
			{
				BubbleHelp.Show(helpKey, mMaximum.Text, this);
			}
		}
	}
}
