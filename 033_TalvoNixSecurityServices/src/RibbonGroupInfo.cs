namespace TalvoNix.SecurityServices
{
	/// <summary>A group of buttons on a ribbon page.</summary>
	public class RibbonGroupInfo : RibbonLayoutInfo
	{
		public RibbonPageInfo PageInfo { get; set; }
	}
}
