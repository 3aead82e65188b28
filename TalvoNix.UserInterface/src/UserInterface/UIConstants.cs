namespace TalvoNix.UserInterface
{
	/// <summary>Layout measures shared by the windows.</summary>
	public static class UIConstants
	{
		/// <summary>The space kept between a control and the edge of its container, in pixels.</summary>
		public const int EdgeOffset = 8;
	}
}
