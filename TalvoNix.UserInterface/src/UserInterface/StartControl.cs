using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils.Svg;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The Start page of the File view: the commands that make a new job on the left, the
	/// recently opened jobs on the right.
	/// </summary>
	public class StartControl : UserControl, IBackstageViewContentContainer
	{
		private readonly FlowLayoutPanel mNewItemsPanel;
		private readonly FlowLayoutPanel mMRUItemsPanel;

		public StartControl()
		{
			mNewItemsPanel = new FlowLayoutPanel { Dock = DockStyle.Left, Width = 320, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
			mMRUItemsPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoScroll = true };
			Controls.Add(mMRUItemsPanel);
			Controls.Add(mNewItemsPanel);
		}

		public Control AddNewItem(string name, string caption, SvgImage image)
		{
			Button button = BackstageViewContentPanel.CreateButton(name, caption, image);
			mNewItemsPanel.Controls.Add(button);
			return button;
		}

		public Control AddMRUItem(string name, string caption, SvgImage image)
		{
			Button button = BackstageViewContentPanel.CreateButton(name, caption, image);
			mMRUItemsPanel.Controls.Add(button);
			return button;
		}

		public void ClearMRUItems()
		{
			foreach (Control item in mMRUItemsPanel.Controls.Cast<Control>().ToList())
				item.Dispose();
			mMRUItemsPanel.Controls.Clear();
		}

		/// <summary>The new-job commands (the recent jobs are always available).</summary>
		public IEnumerable<Control> GetButtons()
		{
			return mNewItemsPanel.Controls.Cast<Control>().ToList();
		}
	}
}
