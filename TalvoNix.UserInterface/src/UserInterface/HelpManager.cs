using System;
using System.Diagnostics;
using System.IO;

namespace TalvoNix.UserInterface
{
	/// <summary>The help topics the windows open.</summary>
	public enum HelpIdentifier
	{
		CustomMenuItemManagement
	}

	/// <summary>
	/// Opens the help page of a topic: Help\&lt;topic&gt;.htm beside the program (with
	/// showContents, or when the topic has no page, the contents page Help\index.htm).
	/// </summary>
	public static class HelpManager
	{
		private const string HelpFolderName = "Help";
		private const string ContentsPageName = "index.htm";

		public static void Show(HelpIdentifier topic, bool showContents)
		{
			string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, HelpFolderName);
			string page = Path.Combine(folder, topic + ".htm");
			if (showContents || !File.Exists(page))
				page = Path.Combine(folder, ContentsPageName);

			if (!File.Exists(page))
			{
				ErrorHandler.Instance.ShowError(string.Format(UIContent.HelpNotFound, page));
				return;
			}

			try
			{
				Process.Start(page);
			}
			catch (Exception ex)
			{
				ErrorHandler.Instance.ShowError(ex.Message);
			}
		}
	}
}
