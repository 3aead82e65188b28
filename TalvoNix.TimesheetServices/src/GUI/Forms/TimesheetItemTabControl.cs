using System;
using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The page a TimesheetItemTabControl has selected.
	/// </summary>
	public class TabPageEventArgs : EventArgs
	{
		public TabPageEventArgs(TabPageEx page)
		{
			Page = page;
		}

		public TabPageEx Page { get; }
	}

	public delegate void TabPageEventHandler(object sender, TabPageEventArgs e);

	/// <summary>
	/// The tab strip of the timesheet window with a tab per tracking item (cost item progress);
	/// Selected tells which item's tab was chosen.
	/// </summary>
	public class TimesheetItemTabControl : TabControlEx
	{
		public new event TabPageEventHandler Selected;

		protected override void OnSelected(TabControlEventArgs e)
		{
			base.OnSelected(e);
			Selected?.Invoke(this, new TabPageEventArgs(e.TabPage as TabPageEx));
		}
	}
}
