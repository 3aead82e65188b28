namespace TalvoNix.JobServices
{
	/// <summary>A group of buttons on a ribbon page.</summary>
	public class RibbonGroupInfo : RibbonLayoutInfo
	{
		public RibbonPageInfo PageInfo { get; set; }

		/// <summary>How many rows of buttons the group shows.</summary>
		public DevExpress.XtraBars.Ribbon.GroupLayoutOption NumberOfRows { get; set; }
	}
}
