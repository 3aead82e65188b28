using TalvoNix.SecurityServices;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// A ribbon button (or check box, toggle, label, editor) bound to the action
	/// <see cref="ActionID"/>; a button with a <see cref="ParentItemInfo"/> drops down from it.
	/// </summary>
	public class RibbonActionInfo : RibbonLayoutInfo
	{
		public string ActionID { get; set; }
		public RibbonGroupInfo GroupInfo { get; set; }
		public RibbonActionInfo ParentItemInfo { get; set; }
		public string ImageName { get; set; }
		public IconSize IconSize { get; set; }
		public ControlType ControlOption { get; set; }
		public bool IsVisibleByDefault { get; set; } = true;
		public bool BeginGroup { get; set; }

		public RibbonPageType PageType
		{
			get { return GroupInfo?.PageInfo?.PageType ?? RibbonPageType.Default; }
		}
	}
}
