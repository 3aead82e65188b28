using System.Globalization;
using System.IO;
using System.Threading;

namespace TalvoNix.UserInterface.Tests
{
	/// <summary>
	/// Keeps the user preferences in a temporary folder and uses en-US number formats.
	/// </summary>
	internal static class TestEnvironment
	{
		private static readonly object mLock = new object();

		public static void Start()
		{
			lock (mLock)
			{
				Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
				UserPreferences.FilePath = Path.Combine(Path.GetTempPath(), "TalvoNix.UserInterface.Tests", "UserPreferences.xml");
			}
		}
	}
}
