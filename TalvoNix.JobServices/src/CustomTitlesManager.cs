using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using TalvoNix.DataAccess;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// The titles a company may rename: the control budget titles (original budget, current
	/// budget, current estimate), the minority certification names, the job tag captions and the
	/// descriptions of the price breakdown (PBS) items. Renamed titles are kept as custom captions
	/// (see <see cref="ColumnCaptionManager"/>); PBS descriptions in the BidMaster table
	/// PBSDescriptions.
	/// </summary>
	public static class CustomTitlesManager
	{
		private const string CustomTitlesTableName = "CustomTitles";
		private const string MinoritySetupTableName = "MinoritySetup";
		private const string PbsDescriptionsTableName = "PBSDescriptions";

		private static readonly Dictionary<string, string> mDefaultControlBudgetCaptions = new Dictionary<string, string>
		{
			{ "OriginalBudget", "Original Budget" },
			{ "CurrentBudget", "Current Budget" },
			{ "CurrentBudgetAbbreviated", "Curr. Budget" },
			{ "CurrentEstimate", "Current Estimate" },
		};

		private static readonly object mLock = new object();
		private static DataTable mPbsDescriptions;

		/// <summary>
		/// Brings the rows of the PBSDescriptions table in line with the price breakdown of the
		/// program (set by the PBS item factory).
		/// </summary>
		public static Action<DataTable> UpdatePbsDescriptionRows;

		#region Control budget titles

		/// <summary>The columns whose titles name the control budgets.</summary>
		public static string[] ControlBudgetCustomTitleColumnNames
		{
			get { return mDefaultControlBudgetCaptions.Keys.ToArray(); }
		}

		public static string GetControlBudgetCaptionKey(string columnName)
		{
			return ColumnCaptionManager.GetCustomColumnCaptionKey(CustomTitlesTableName, columnName);
		}

		public static string GetDefaultControlBudgetCaption(string columnName)
		{
			string caption;

			return mDefaultControlBudgetCaptions.TryGetValue(columnName, out caption) ? caption : columnName;
		}

		private static string GetControlBudgetCaption(string columnName)
		{
			string caption = ColumnCaptionManager.GetCustomCaption(GetControlBudgetCaptionKey(columnName));

			return string.IsNullOrEmpty(caption) ? GetDefaultControlBudgetCaption(columnName) : caption;
		}

		public static string OriginalBudgetTitle
		{
			get { return GetControlBudgetCaption("OriginalBudget"); }
		}

		public static string CurrentBudgetTitle
		{
			get { return GetControlBudgetCaption("CurrentBudget"); }
		}

		public static string CurrentBudgetAbbreviatedTitle
		{
			get { return GetControlBudgetCaption("CurrentBudgetAbbreviated"); }
		}

		public static string CurrentEstimateTitle
		{
			get { return GetControlBudgetCaption("CurrentEstimate"); }
		}

		#endregion

		#region Minority certifications and job tags

		/// <summary>The title of a minority certification (DBE, MBE, WBE, OBE1-7); its name unless renamed.</summary>
		public static string GetMinoritySetupCaption(string certificationName)
		{
			string caption = ColumnCaptionManager.GetCustomCaption(ColumnCaptionManager.GetCustomColumnCaptionKey(MinoritySetupTableName, certificationName));

			return string.IsNullOrEmpty(caption) ? certificationName : caption;
		}

		/// <summary>The caption of an optional job tag column of the Jobs table.</summary>
		public static string GetJobTagCaption(string columnName)
		{
			JobFactory factory = JobFactory.GetFactory();
			string caption = ColumnCaptionManager.GetCustomCaption(ColumnCaptionManager.GetCustomColumnCaptionKey(factory.TableName, columnName));

			if (string.IsNullOrEmpty(caption))
			{
				ColumnInfo info = factory.GetColumnInfo(columnName);
				caption = info != null && info.mCaption != null ? info.mCaption : columnName;
			}

			return caption;
		}

		#endregion

		#region PBS descriptions

		/// <summary>The description of the PBS item with the given predefined id; its default unless renamed.</summary>
		public static string GetPbsDescription(int predefinedId)
		{
			DataRow row = GetPbsDescriptionsTable().AsEnumerable()
				.FirstOrDefault(r => DataAccessManager.GetSafeDbInt(r["PredefinedID"]) == predefinedId);

			if (row == null)
				return null;

			string description = row["Description"] as string;

			return string.IsNullOrEmpty(description) ? row["DefaultDescription"] as string : description;
		}

		/// <summary>Reads the descriptions again, after they were changed.</summary>
		public static void RefreshPBSDescriptions(Job job)
		{
			lock (mLock)
			{
				mPbsDescriptions = null;
			}
		}

		private static DataTable GetPbsDescriptionsTable()
		{
			lock (mLock)
			{
				if (mPbsDescriptions == null)
					mPbsDescriptions = GetPBSDescriptionsTableWork();

				return mPbsDescriptions;
			}
		}

		/// <summary>Reads the PBSDescriptions table (reached by name through DataAccessManager.RequestDatabaseWork).</summary>
		private static DataTable GetPBSDescriptionsTableWork()
		{
			DataTable table = DataAccessManager.LoadTable(DatabaseServer.BidMasterDatabaseName, PbsDescriptionsTableName);
			table.PrimaryKey = new DataColumn[] { table.Columns["UID"] };

			return table;
		}

		/// <summary>
		/// Writes the changed rows of the descriptions table back: added rows whole, changed rows
		/// in the given columns, deleted rows by key.
		/// </summary>
		public static void UpdatePBSDescriptions(DataTable table, string[] columnNames)
		{
			using (SqlConnection connection = DataAccessManager.GetBidMasterConnection())
			{
				string tableName = DataAccessManager.BidMasterTablePrefix + PbsDescriptionsTableName;

				foreach (DataRow row in table.Rows)
				{
					if (row.RowState == DataRowState.Unchanged || row.RowState == DataRowState.Detached)
						continue;

					using (SqlCommand command = DataAccessManager.CreateSqlCommand(null, connection))
					{
						if (row.RowState == DataRowState.Deleted)
						{
							command.CommandText = "DELETE FROM " + tableName + " WHERE UID = @UID";
							command.Parameters.AddWithValue("@UID", row["UID", DataRowVersion.Original]);
						}
						else if (row.RowState == DataRowState.Added)
						{
							string[] all = table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray();
							command.CommandText = "INSERT INTO " + tableName + " (" + string.Join(", ", all.Select(c => "[" + c + "]").ToArray())
								+ ") VALUES (" + string.Join(", ", all.Select((c, i) => "@p" + i).ToArray()) + ")";
							for (int i = 0; i < all.Length; i++)
								command.Parameters.AddWithValue("@p" + i, row[all[i]]);
						}
						else
						{
							command.CommandText = "UPDATE " + tableName + " SET " + string.Join(", ", columnNames.Select((c, i) => "[" + c + "] = @p" + i).ToArray())
								+ " WHERE UID = @UID";
							for (int i = 0; i < columnNames.Length; i++)
								command.Parameters.AddWithValue("@p" + i, row[columnNames[i]]);
							command.Parameters.AddWithValue("@UID", row["UID"]);
						}

						command.ExecuteNonQuery();
					}
				}
			}

			table.AcceptChanges();
			RefreshPBSDescriptions(null);
		}

		#endregion
	}
}
