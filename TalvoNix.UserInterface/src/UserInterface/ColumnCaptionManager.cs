using System;
using System.Collections.Generic;
using System.Data;
using TalvoNix.DataAccess;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Column captions. A caption a company renamed is a custom caption, kept in the BidMaster
	/// table ColumnCaptions (ColumnKey, Caption, CanBeDeleted) under the key built by
	/// <see cref="GetCustomColumnCaptionKey"/>; the other captions come from
	/// <see cref="DefaultColumnCaptions"/> ("Table_Column") or, when none is there, from the column
	/// name. Both are cached until <see cref="ClearCachedCaptions"/>.
	/// </summary>
	public static class ColumnCaptionManager
	{
		private const string ColumnCaptionsTableName = "ColumnCaptions";

		private static readonly object mLock = new object();
		private static Dictionary<string, string> mCustomCaptions;
		private static readonly Dictionary<string, string> mDefaultCaptions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public static void Init()
		{
			ClearCachedCaptions();
		}

		public static void ClearCachedCaptions()
		{
			lock (mLock)
			{
				mCustomCaptions = null;
				mDefaultCaptions.Clear();
			}
		}

		/// <summary>
		/// The ColumnCaptions key of a column: "COLUMN" + table + column, upper case.
		/// </summary>
		public static string GetCustomColumnCaptionKey(string tableName, string columnName)
		{
			return ("COLUMN" + tableName + columnName).ToUpperInvariant();
		}

		/// <summary>
		/// The custom caption stored under the key; null when there is none.
		/// </summary>
		public static string GetCustomCaption(string columnKey)
		{
			if (columnKey == null)
				return null;

			lock (mLock)
			{
				if (mCustomCaptions == null)
					mCustomCaptions = LoadCustomCaptions();

				string caption;
				return mCustomCaptions.TryGetValue(columnKey.ToUpperInvariant(), out caption) ? caption : null;
			}
		}

		/// <summary>
		/// The caption of a column as the program names it (the custom caption aside). With
		/// formatColumnName the column name is written as words when there is no default
		/// caption.
		/// </summary>
		public static string GetColumnCaption(string tableName, string columnName, bool formatColumnName)
		{
			string key = tableName + "_" + columnName;
			lock (mLock)
			{
				string caption;
				if (!mDefaultCaptions.TryGetValue(key, out caption))
				{
					caption = GetDefaultCaption(tableName, columnName, formatColumnName);
					mDefaultCaptions[key] = caption;
				}
				return caption;
			}
		}

		public static string GetColumnCaption(string tableName, string columnName)
		{
			return GetColumnCaption(tableName, columnName, true);
		}

		/// <summary>
		/// The default caption of a column, read from DefaultColumnCaptions.
		/// </summary>
		public static string GetDefaultCaption(string tableName, string columnName, bool formatColumnName)
		{
			string caption = null;
			if (tableName != null && columnName != null)
				caption = DefaultColumnCaptions.ResourceManager.GetString(tableName + "_" + columnName, DefaultColumnCaptions.Culture);

			if (caption == null)
				caption = formatColumnName ? Utility.FormatWord(columnName) : columnName;

			return caption;
		}

		private static Dictionary<string, string> LoadCustomCaptions()
		{
			Dictionary<string, string> captions = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			try
			{
				DataTable table = DataAccessManager.LoadTable(DatabaseServer.BidMasterDatabaseName, ColumnCaptionsTableName);
				if (table != null)
				{
					foreach (DataRow row in table.Rows)
					{
						if (row["ColumnKey"] is string key && row["Caption"] is string caption)
							captions[key.ToUpperInvariant()] = caption;
					}
				}
			}
			catch (Exception ex)
			{
				// Without the BidMaster database the program's own captions are used.
				LogManager.Log(ex, "Custom column captions could not be read");
			}
			return captions;
		}
	}
}
