using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using TalvoNix.CommonStrings;
using TalvoNix.DataAccess;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Text helpers and the BidMaster settings the job services read through the user interface:
	/// the system base currency (ApplicationSettings 'Base Currency'), the last timesheet download
	/// times and the predefined grid views of the library job.
	/// </summary>
	public static partial class Utility
	{
		private const string BaseCurrencySettingName = "Base Currency";
		private const string BaseCurrencySettingCategory = "Currency";
		private const string PredefinedViewsFileName = "PredefinedViews.xml";

		private static readonly object mBaseCurrencyLock = new object();
		private static CurrencyInfo mBaseCurrencyInfo;

		/// <summary>
		/// A name written in Pascal case as words: "CostItemType" becomes "Cost Item Type".
		/// </summary>
		public static string FormatWord(string word)
		{
			if (string.IsNullOrEmpty(word))
				return word;

			StringBuilder sb = new StringBuilder(word.Length + 8);
			for (int i = 0; i < word.Length; i++)
			{
				char c = word[i];
				if (c == '_')
				{
					sb.Append(' ');
					continue;
				}
				if (i > 0 && char.IsUpper(c) && word[i - 1] != '_' &&
					(char.IsLower(word[i - 1]) || (i + 1 < word.Length && char.IsLower(word[i + 1]) && char.IsUpper(word[i - 1]))))
				{
					sb.Append(' ');
				}
				sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// The text on one line: each line break becomes a space.
		/// </summary>
		public static string RemoveLineFeedCarriageReturn(string text)
		{
			if (text == null)
				return null;
			return text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
		}

		/// <summary>
		/// The text cut to at most maxLength characters, ending in "..." when it was cut.
		/// </summary>
		public static string AddEllipses(string text, int maxLength)
		{
			if (text == null || text.Length <= maxLength)
				return text;
			return maxLength > 3 ? text.Substring(0, maxLength - 3) + "..." : text.Substring(0, maxLength);
		}

		/// <summary>
		/// True for an absolute URI (http, mailto, file, ...) or a rooted file path.
		/// </summary>
		public static bool IsValidHyperlink(string link)
		{
			if (string.IsNullOrWhiteSpace(link))
				return false;

			Uri uri;
			if (Uri.TryCreate(link.Trim(), UriKind.Absolute, out uri))
				return true;

			try
			{
				return Path.IsPathRooted(link.Trim());
			}
			catch (ArgumentException)
			{
				return false;
			}
		}

		/// <summary>
		/// Checks the path of a job's auto archive file. An empty path turns auto archiving off
		/// (null). Otherwise the path is trimmed and must be a full file path whose folder
		/// and name hold no invalid characters; the job archive extension is added when missing.
		/// </summary>
		public static bool ValidateAutoArchiveFilename(string jobCode, ref string path, ValidationResult validationResult, bool mustExist)
		{
			if (string.IsNullOrWhiteSpace(path))
			{
				path = null;
				return true;
			}

			path = path.Trim();
			string message = UIContent.BidWizardErrorInvalidAutoArchiveFileName ?? "Invalid auto archive file name.";

			if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || !Path.IsPathRooted(path))
			{
				validationResult?.AddError("AutoArchiveFilename", message);
				return false;
			}

			string fileName = Path.GetFileName(path);
			if (string.IsNullOrEmpty(fileName) || fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
			{
				validationResult?.AddError("AutoArchiveFilename", message);
				return false;
			}

			if (string.IsNullOrEmpty(Path.GetExtension(fileName)))
				path += Tokens.FoldersAndFiles.FileExtensionJobArchive;

			if (mustExist && !Directory.Exists(Path.GetDirectoryName(path)))
			{
				validationResult?.AddError("AutoArchiveFilename", message);
				return false;
			}

			return true;
		}

		/// <summary>
		/// The system base currency, kept in the BidMaster table ApplicationSettings. Setting it
		/// stores the new currency there.
		/// </summary>
		public static CurrencyInfo BaseCurrencyInfo
		{
			get
			{
				lock (mBaseCurrencyLock)
				{
					if (mBaseCurrencyInfo == null)
						mBaseCurrencyInfo = GetBaseCurrencyInfo(null, null);
					return mBaseCurrencyInfo;
				}
			}
			set
			{
				lock (mBaseCurrencyLock)
				{
					SaveBaseCurrencyInfo(value);
					mBaseCurrencyInfo = value;
				}
			}
		}

		/// <summary>
		/// Reads the system base currency through the given connection and transaction (a new
		/// BidMaster connection when none is given); null when none is stored.
		/// </summary>
		public static CurrencyInfo GetBaseCurrencyInfo(SqlConnection connection, TransactionWrapper transaction)
		{
			using (ConnectionContext context = DataAccessManager.GetConnectionContext(DatabaseServer.BidMasterDatabaseName, connection, transaction))
			using (SqlCommand command = DataAccessManager.CreateSqlCommand(
				"SELECT SettingBinary FROM " + context.TablePrefix + "ApplicationSettings WHERE Name=@Name AND Category=@Category", context))
			{
				command.Parameters.Add(new SqlParameter("@Name", SqlDbType.NVarChar, 200)).Value = BaseCurrencySettingName;
				command.Parameters.Add(new SqlParameter("@Category", SqlDbType.NVarChar, 100)).Value = BaseCurrencySettingCategory;

				byte[] data = command.ExecuteScalar() as byte[];
				return data == null ? null : CurrencyInfo.Deserialize(data);
			}
		}

		private static void SaveBaseCurrencyInfo(CurrencyInfo currency)
		{
			using (ConnectionContext context = DataAccessManager.GetConnectionContext(DatabaseServer.BidMasterDatabaseName, null))
			using (SqlCommand command = DataAccessManager.CreateSqlCommand(
				"UPDATE " + context.TablePrefix + "ApplicationSettings SET Setting=@Setting, SettingBinary=@SettingBinary WHERE Name=@Name AND Category=@Category", context))
			{
				command.Parameters.Add(new SqlParameter("@Name", SqlDbType.NVarChar, 200)).Value = BaseCurrencySettingName;
				command.Parameters.Add(new SqlParameter("@Category", SqlDbType.NVarChar, 100)).Value = BaseCurrencySettingCategory;
				command.Parameters.Add(new SqlParameter("@Setting", SqlDbType.NVarChar, 2000)).Value = (object)currency?.Name ?? DBNull.Value;
				command.Parameters.Add(new SqlParameter("@SettingBinary", SqlDbType.Image, 0)).Value = (object)currency?.Serialize() ?? DBNull.Value;

				if (command.ExecuteNonQuery() < 1)
				{
					command.CommandText = "INSERT INTO " + context.TablePrefix + "ApplicationSettings (Name, Category, Setting, SettingBinary) VALUES (@Name, @Category, @Setting, @SettingBinary)";
					command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>
		/// Forgets when timesheets were last downloaded for the job (BidMaster table
		/// LastTimesheetDownloadTimes). A failure is shown to the user when user interaction is
		/// allowed, else logged.
		/// </summary>
		public static void ClearLastTimesheetDownloadTime(string jobCode, bool isUserInteractionAllowed)
		{
			try
			{
				using (ConnectionContext context = DataAccessManager.GetConnectionContext(DatabaseServer.BidMasterDatabaseName, null))
				using (SqlCommand command = DataAccessManager.CreateSqlCommand(
					"DELETE FROM " + context.TablePrefix + "LastTimesheetDownloadTimes WHERE JobCode=@JobCode", context))
				{
					command.Parameters.Add(new SqlParameter("@JobCode", SqlDbType.NVarChar, 200)).Value = jobCode;
					command.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
				if (isUserInteractionAllowed)
					ErrorHandler.Instance.HandleException(ex);
				else
					LogManager.Log(ex);
			}
		}

		/// <summary>
		/// Loads the predefined grid views shipped in PredefinedViews.xml (a GridLayouts table
		/// written by DataTable.WriteXml, in the install folder) into the GridLayouts table of the
		/// library job, replacing the views of the same table and name.
		/// </summary>
		public static void LoadPredefinedViewsFromXml(SqlConnection connection, TransactionWrapper transaction)
		{
			string path = Path.Combine(AppConfiguration.Instance.InstallPath ?? AppDomain.CurrentDomain.BaseDirectory, PredefinedViewsFileName);
			if (!File.Exists(path))
			{
				LogManager.Log(Level.Information, "No predefined views file at " + path);
				return;
			}

			DataSet views = new DataSet();
			views.ReadXml(path, XmlReadMode.ReadSchema);
			if (views.Tables.Count == 0)
				return;
			DataTable table = views.Tables[0];

			using (SqlCommand command = DataAccessManager.CreateSqlCommand(
				"DELETE FROM GridLayouts WHERE TableName=@TableName AND ViewName=@ViewName", connection, transaction))
			{
				command.Parameters.Add(new SqlParameter("@TableName", SqlDbType.NVarChar, 200));
				command.Parameters.Add(new SqlParameter("@ViewName", SqlDbType.NVarChar, 200));
				foreach (DataRow row in table.Rows)
				{
					command.Parameters[0].Value = row["TableName"];
					command.Parameters[1].Value = row["ViewName"];
					command.ExecuteNonQuery();
				}
			}

			using (SqlBulkCopy bcp = new SqlBulkCopy(connection, SqlBulkCopyOptions.Default, transaction?.GetExplicitTransaction()))
			{
				bcp.DestinationTableName = "GridLayouts";
				foreach (DataColumn column in table.Columns)
					bcp.ColumnMappings.Add(column.ColumnName, column.ColumnName);
				bcp.WriteToServer(table);
			}
		}
	}
}
