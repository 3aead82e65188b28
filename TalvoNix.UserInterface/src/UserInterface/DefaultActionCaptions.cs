using System.Globalization;
using System.Resources;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The captions of commands, by consumer and action, kept in DefaultActionCaptions.resx and read for the current UI culture.
	/// </summary>
	public static class DefaultActionCaptions
	{
		public static ResourceManager ResourceManager { get; } = new ResourceManager("TalvoNix.UserInterface.DefaultActionCaptions", typeof(DefaultActionCaptions).Assembly);

		public static CultureInfo Culture { get; set; }

		public static string frmMainDialog_ReportExternal => ResourceManager.GetString("frmMainDialog_ReportExternal", Culture);
	}
}
