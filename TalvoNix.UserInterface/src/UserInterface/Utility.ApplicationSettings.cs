/*
 * Reads and writes rows of the ApplicationSettings table in the BidMaster database, and shows the
 * folder and archive file pickers. GetApplicationSetting reads one row by name into an
 * ApplicationSetting. SaveApplicationSetting updates that row and inserts it when no row matched.
 * SaveApplicationSettingText reads the current row first, so its category and binary value are
 * kept, then replaces only the text and the change stamp. The typed properties go through these
 * methods and fall back to defaults when nothing is read. Both dialogs return null when cancelled.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Windows.Forms;
using TalvoNix.CommonStrings;
using TalvoNix.DataAccess;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The installation-wide settings kept in the BidMaster table ApplicationSettings, and the
	/// folder and archive file prompts of the options and job dialogs.
	/// </summary>
	public static partial class Utility
	{
		/// <summary>
		/// The setting of the given name; null when none is stored, or when no connection could be
		/// opened (as DataAccessManager's ExecuteScalar and LoadTable give null then).
		/// </summary>
		public static ApplicationSetting GetApplicationSetting(string name)
		{
			// The context supplies the table prefix that is joined to the table name; only the
			// name is sent as a parameter.
			using (ConnectionContext context = DataAccessManager.GetConnectionContext(DatabaseServer.BidMasterDatabaseName, null))
			using (SqlCommand command = DataAccessManager.CreateSqlCommand(
				"SELECT Name, Category, Setting, SettingBinary, LastChangedBy, LastChanged FROM " + context.TablePrefix + "ApplicationSettings WHERE Name=@Name", context))
			{
				command.Parameters.Add(new SqlParameter("@Name", SqlDbType.NVarChar, 200)).Value = name;
				// A null connection means none could be opened, so the method returns null without
				// running the query and callers see the same result as for a missing row.
				if (command.Connection == null)
					return null;
				using (SqlDataReader reader = command.ExecuteReader())
				{
					// Only the first matching row is read.
					if (!reader.Read())
						return null;
					// Nullable columns become null, except LastChanged, which becomes
					// DateTime.MinValue; SaveApplicationSetting turns that value back into the
					// current UTC time.
					return new ApplicationSetting
					{
						Name = reader.GetString(0),
						Category = reader.IsDBNull(1) ? null : reader.GetString(1),
						Setting = reader.IsDBNull(2) ? null : reader.GetString(2),
						SettingBinary = reader.IsDBNull(3) ? null : (byte[])reader.GetValue(3),
						LastChangedBy = reader.IsDBNull(4) ? null : reader.GetString(4),
						LastChanged = reader.IsDBNull(5) ? DateTime.MinValue : reader.GetDateTime(5),
					};
				}
			}
		}

		/// <summary>Stores the setting (replacing the one of the same name).</summary>
		public static void SaveApplicationSetting(ApplicationSetting setting)
		{
			using (ConnectionContext context = DataAccessManager.GetConnectionContext(DatabaseServer.BidMasterDatabaseName, null))
			using (SqlCommand command = DataAccessManager.CreateSqlCommand(
				"UPDATE " + context.TablePrefix + "ApplicationSettings SET Category=@Category, Setting=@Setting, SettingBinary=@SettingBinary, LastChangedBy=@LastChangedBy, LastChanged=@LastChanged WHERE Name=@Name", context))
			{
				command.Parameters.Add(new SqlParameter("@Name", SqlDbType.NVarChar, 200)).Value = setting.Name;
				command.Parameters.Add(new SqlParameter("@Category", SqlDbType.NVarChar, 100)).Value = (object)setting.Category ?? DBNull.Value;
				// A size of -1 makes this parameter nvarchar(max), so long texts are not cut off.
				command.Parameters.Add(new SqlParameter("@Setting", SqlDbType.NVarChar, -1)).Value = (object)setting.Setting ?? DBNull.Value;
				command.Parameters.Add(new SqlParameter("@SettingBinary", SqlDbType.Image, 0)).Value = (object)setting.SettingBinary ?? DBNull.Value;
				command.Parameters.Add(new SqlParameter("@LastChangedBy", SqlDbType.NVarChar, 100)).Value = (object)setting.LastChangedBy ?? DBNull.Value;
				// A setting built without a date is stored with the current UTC time rather than
				// DateTime.MinValue.
				command.Parameters.Add(new SqlParameter("@LastChanged", SqlDbType.DateTime)).Value = setting.LastChanged == DateTime.MinValue ? DateTime.UtcNow : setting.LastChanged;

				// Zero rows updated means no row has this name yet, so the same command and its
				// parameters are reused for an INSERT.
				if (command.ExecuteNonQuery() < 1)
				{
					command.CommandText = "INSERT INTO " + context.TablePrefix + "ApplicationSettings (Name, Category, Setting, SettingBinary, LastChangedBy, LastChanged) VALUES (@Name, @Category, @Setting, @SettingBinary, @LastChangedBy, @LastChanged)";
					command.ExecuteNonQuery();
				}
			}
		}

		private static void SaveApplicationSettingText(string name, string category, string value)
		{
			// The category argument is used only for a new row; an existing row keeps its own
			// category and binary value.
			ApplicationSetting setting = GetApplicationSetting(name) ?? new ApplicationSetting { Name = name, Category = category };
			setting.Setting = value;
			setting.LastChanged = DateTime.UtcNow;
			setting.LastChangedBy = Environment.UserName;
			SaveApplicationSetting(setting);
		}

		/// <summary>The day timesheet weeks start on (setting TimesheetsWeekStartDay, Sunday when not set).</summary>
		public static DayOfWeek TimesheetsWeekStartDay
		{
			get
			{
				DayOfWeek day;
				ApplicationSetting setting = GetApplicationSetting("TimesheetsWeekStartDay");
				// A missing row, null text or text that Enum.TryParse rejects all give Sunday; for
				// example, "Monday" parses to DayOfWeek.Monday.
				return setting != null && Enum.TryParse(setting.Setting, out day) ? day : DayOfWeek.Sunday;
			}
			// The day is stored by its enum name, such as "Friday", which the getter parses back.
			set { SaveApplicationSettingText("TimesheetsWeekStartDay", "Timesheets", Enum.GetName(typeof(DayOfWeek), value)); }
		}

		/// <summary>The character that separates the levels of account codes (setting AccountHierarchySeparator).</summary>
		public static string AccountHierarchySeparator
		{
			// A missing row and null text both read as empty, and the setter stores null as empty,
			// so the two cases look alike.
			get { return GetApplicationSetting("AccountHierarchySeparator")?.Setting ?? string.Empty; }
			set { SaveApplicationSettingText("AccountHierarchySeparator", "Account Codes", value ?? string.Empty); }
		}

		/// <summary>Lets the user pick a folder; null when cancelled.</summary>
		public static string PromptFolderPath(IWin32Window owner, string description, string initialPath)
		{
			using (FolderBrowserDialog dialog = new FolderBrowserDialog { Description = description ?? string.Empty, ShowNewFolderButton = true })
			{
				// Only an existing folder is preselected; otherwise the dialog starts where it
				// would by default.
				if (!string.IsNullOrEmpty(initialPath) && Directory.Exists(initialPath))
					dialog.SelectedPath = initialPath;
				return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.SelectedPath : null;
			}
		}

		/// <summary>Lets the user pick the file a job is archived to automatically; null when cancelled.</summary>
		public static string PromptForAutoArchivePath(IWin32Window owner, string currentPath)
		{
			string extension = Tokens.FoldersAndFiles.FileExtensionJobArchive;
			// The filter shows only files with the job archive extension, and with OverwritePrompt
			// off an existing file is returned without asking.
			using (SaveFileDialog dialog = new SaveFileDialog { DefaultExt = extension, Filter = "*" + extension + "|*" + extension, OverwritePrompt = false })
			{
				if (!string.IsNullOrWhiteSpace(currentPath))
				{
					// The current path is split so that the dialog shows the file name and opens
					// in its folder, provided that folder still exists.
					dialog.FileName = Path.GetFileName(currentPath);
					string folder = Path.GetDirectoryName(currentPath);
					if (!string.IsNullOrEmpty(folder) && Directory.Exists(folder))
						dialog.InitialDirectory = folder;
				}
				return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.FileName : null;
			}
		}
	}
}
