/*
 * Holds per-user UI settings (language, maximized flag and window rectangle) and reads or writes
 * them as UTF-8 text through ConfigUtils. The thread is switched to the invariant culture during
 * each read and write, so the stored text does not depend on the OS culture.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;

namespace TalvoNix.UtilityServices.Configuration
{
	[Serializable]
	public class UserConfig
	{
		private const string DefaultLanguage = "en-US";
		private const bool DefaultIsMaximized = false;
		private static readonly Rectangle DefaultWindowPosition = new Rectangle(-1, -1, 0, 0);

		public UserConfig()
		{
			Language = DefaultLanguage;
			IsMaximized = DefaultIsMaximized;
			WindowPosition = DefaultWindowPosition;
		}

		#region Public Properties
		public string Language { get; set; }
		public bool IsMaximized { get; set; }
		public Rectangle WindowPosition { get; set; }
		#endregion

		/// <summary>
		/// Never returns null. A missing file, a read error or a null result from deserializing all
		/// give a new instance with the defaults, and errors are only logged.
		/// </summary>
		public static UserConfig Load(string filePath)
		{
			UserConfig config = null;
			try
			{
				if (File.Exists(filePath))
				{
					using (new ThreadCultureHelper(true))
					{
						using (StreamReader reader = File.OpenText(filePath))

						{
							config = ConfigUtils.DeserializeFromUTF8<UserConfig>(reader.ReadToEnd());
						}
					}
				}
			}
			catch (Exception e)
			{
				LogManager.Log(e);
			}
			finally
			{
				if (config == null)
				{
					config = new UserConfig();
				}
			}
			return config;
		}

		/// <summary>
		/// Creates the target directory first and overwrites any existing file. Failures are logged
		/// and not thrown.
		/// </summary>
		public void Save(string filePath)
		{
			try
			{
				using (new ThreadCultureHelper(true))
				{
					Directory.CreateDirectory(Path.GetDirectoryName(filePath));

					using (StreamWriter writeFile = new StreamWriter(filePath, false, Encoding.UTF8))
					{
						writeFile.Write(ConfigUtils.SerializeToUTF8<UserConfig>(this));
					}
				}
			}
			catch (Exception e)
			{
				LogManager.Log(e);
			}
		}
	}
}
