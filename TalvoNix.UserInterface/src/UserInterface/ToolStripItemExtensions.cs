using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Visibility and tag of menu and tool bar items. Visibility is the item's own setting
	/// (<see cref="ToolStripItem.Available"/>), not whether it shows at the moment: a hidden
	/// drop-down's items keep the value they were given.
	/// </summary>
	public static class ToolStripItemExtensions
	{
		public static void SetVisible(this ToolStripItem item, bool visible)
		{
			item.Available = visible;
		}

		public static bool IsVisible(this ToolStripItem item)
		{
			return item.Available;
		}

		public static object GetTag(this ToolStripItem item)
		{
			return item.Tag;
		}

		public static void SetTag(this ToolStripItem item, object tag)
		{
			item.Tag = tag;
		}
	}
}
