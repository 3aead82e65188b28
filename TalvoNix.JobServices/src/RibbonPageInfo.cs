namespace TalvoNix.JobServices
{
	/// <summary>A ribbon page of a window's ribbon layout.</summary>
	public class RibbonPageInfo : RibbonLayoutInfo
	{
		public RibbonPageType PageType { get; set; }
	}
}
