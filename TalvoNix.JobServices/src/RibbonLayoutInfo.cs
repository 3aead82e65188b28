namespace TalvoNix.JobServices
{
	/// <summary>
	/// One entry of a window's ribbon layout (a page, a group or a button). Its caption, when not
	/// given, is looked up by the window type and <see cref="ID"/>.
	/// </summary>
	public abstract class RibbonLayoutInfo
	{
		public string ID { get; set; }
		public string Caption { get; set; }
	}
}
