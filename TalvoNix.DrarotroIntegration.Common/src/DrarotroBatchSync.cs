/*
 * Tracks a batch of per-job synchronization requests in memory and mirrors each state change into
 * two status tables, one row per batch and one per job. DrarotroBatchSync holds the batch and its
 * DrarotroBatchSyncDetail entries; Submit, Start, FetchNextDetail and End move them from InQueue
 * through Processing to a final status. DrarotroBatchSyncDataUtility wraps each transition: it
 * first changes the in-memory object, then passes the name of a private ...Work method and its
 * arguments to DataAccessManager.RequestDatabaseWork, which writes the new values inside a
 * transaction. InitializeBatchStatusTables is the only code that creates the tables, so it has to
 * have run before any other write. Status and timing fields are excluded from XML, so only the
 * request itself travels through SerializeToXML and DeserializeFromXML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using DataAccess = TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using ADS = TalvoNix.ActiveDirectoryServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.DrarotroIntegration.Common
{
	/// <summary>
	/// A batch keyed by RequestUID; its status fields change only through Submit, Start and End, so
	/// callers move it forward in that order.
	/// </summary>
	[Serializable]
	public class DrarotroBatchSync
	{
		/// <summary>
		/// Must be set before Submit, which copies its Name into SubmittedBy; it is not serialized,
		/// so a batch rebuilt from XML has it null until reassigned.
		/// </summary>
		[XmlIgnore]
		public ADS.DirectoryEntryInfo Requestor { get; set; }
		/// <summary>
		/// Written to the batch row by SubmitBatchWork, with null stored as DBNull.
		/// </summary>
		[XmlIgnore]
		public string ScheduleServerInstanceName { get; set; }

		/// <summary>
		/// Primary key of the batch table and the link column on every detail row, so it must stay
		/// unchanged after SubmitBatch.
		/// </summary>
		public Guid RequestUID { get; set; }
		public string Label { get; set; }
		public List<DrarotroBatchSyncDetail> Details { get; set; }

		/// <summary>
		/// These fields are XmlIgnore, so a deserialized batch starts with the enum's default
		/// status and zero timestamps until Submit is called on it.
		/// </summary>
		[XmlIgnore]
		public DrarotroSyncStatus Status { get; private set; }
		[XmlIgnore]
		public string StatusDescription { get; private set; }
		[XmlIgnore]
		public string SubmittedBy { get; private set; }
		[XmlIgnore]
		public DateTime SubmittedOn { get; private set; }
		[XmlIgnore]
		public DateTime StartTime { get; private set; }
		[XmlIgnore]
		public DateTime EndTime { get; private set; }

		/// <summary>
		/// Generates a fresh RequestUID; when the XML serializer uses this constructor, the value
		/// it reads replaces the generated one.
		/// </summary>
		public DrarotroBatchSync() : this(Guid.NewGuid())
		{
		}

		public DrarotroBatchSync(Guid requestUid)
		{
			RequestUID = requestUid;
			Details = new List<DrarotroBatchSyncDetail>();
		}

		/// <summary>
		/// Builds one detail per job code that is not already in Details, copying Direction, Flags
		/// and UsePlugDays from template, and returns only the new ones. Example: with Details
		/// holding "A", AddDetails(t, "A", "B") adds and returns just "B". Detail rows are later
		/// matched by RequestUID and JobCode, so this check keeps those updates hitting a single
		/// row.
		/// </summary>
		public DrarotroBatchSyncDetail[] AddDetails(DrarotroBatchSyncDetail template, params string[] jobCodes)
		{
			var newDetails = new List<DrarotroBatchSyncDetail>();
			jobCodes.ToList().ForEach(jobCode =>
				{
					if (!Details.Exists(existingDetail => (existingDetail.JobCode == jobCode)))
					{
						newDetails.Add(new DrarotroBatchSyncDetail(jobCode, template));
					}
				}
			);

			// Appended after the loop, so Details is not modified while the lambda reads it.
			Details.AddRange(newDetails);

			return newDetails.ToArray();
		}

		/// <summary>
		/// Fails before changing anything if Requestor is null; otherwise stamps the submitter and
		/// moves the batch and every detail to InQueue, the status FetchNextDetail looks for.
		/// </summary>
		public void Submit()
		{
			if (Requestor == null)
			{
				throw new InvalidOperationException("DrarotroBatchSync.Requestor must be assigned before Submit() is called.");
			}
			
			SubmittedBy = Requestor.Name;
			// Equivalent to DateTime.UtcNow; all timestamps here are kept in UTC and turned back
			// into local time by LoadStatusData.
			SubmittedOn = DateTime.Now.ToUniversalTime();
			Status = DrarotroSyncStatus.InQueue;

			Details.ForEach(x => x.Submit());
		}

		public void Start()
		{
			StartTime = DateTime.Now.ToUniversalTime();
			Status = DrarotroSyncStatus.Processing;
		}

		/// <summary>
		/// Derives the final status from the details: the first Error detail wins and its
		/// description becomes the batch's; otherwise any Warning gives Warning with no
		/// description; otherwise Success. Example: details Success, Warning, Error give Error with
		/// the error detail's text. Details still InQueue or Processing match neither test and
		/// count as Success.
		/// </summary>
		public void End()
		{
			var status = DrarotroSyncStatus.Success;
			var statusDescription = (string)null;

			var errorDetail = Details.FirstOrDefault(x => (x.Status == DrarotroSyncStatus.Error));
			if (errorDetail != null)
			{
				status = DrarotroSyncStatus.Error;
				statusDescription = errorDetail.StatusDescription;
			}
			else if (Details.Exists(x => (x.Status == DrarotroSyncStatus.Warning)))
			{
				status = DrarotroSyncStatus.Warning;
			}

			End(status, statusDescription);
		}

		/// <summary>
		/// Records a status chosen by the caller instead of one derived from the details.
		/// </summary>
		public void End(DrarotroSyncStatus status, string statusDescription)
		{
			EndTime = DateTime.Now.ToUniversalTime();
			Status = status;
			StatusDescription = statusDescription;
		}

		/// <summary>
		/// Shared by every caller of FetchNextDetail so two threads cannot both find the same
		/// InQueue detail and start it.
		/// </summary>
		private object mNextDetailLock = new object();

		/// <summary>
		/// Returns the first InQueue detail in list order and marks it Processing under the lock,
		/// or null once none are queued. Only the object changes; StartBatchDetail writes the row.
		/// </summary>
		public DrarotroBatchSyncDetail FetchNextDetail()
		{
			lock (mNextDetailLock)
			{
				var detail = Details.Find(x => x.Status == DrarotroSyncStatus.InQueue);
				if (detail != null)
				{
					detail.Start();
				}

				return detail;
			}
		}

		/// <summary>
		/// Reads the UTF-8 XML form produced by SerializeToXML; status fields come back at their
		/// defaults.
		/// </summary>
		public static DrarotroBatchSync DeserializeFromXML(string xml)
		{
			return ConfigUtils.DeserializeFromUTF8<DrarotroBatchSync>(xml);
		}

		public string SerializeToXML()
		{
			return ConfigUtils.SerializeToUTF8(this);
		}
	}

	/// <summary>
	/// One job within a batch; JobCode identifies its row together with the batch's RequestUID.
	/// </summary>
	[Serializable]
	public class DrarotroBatchSyncDetail
	{
		public string JobCode { get; set; }
		public string JobDescription { get; set; }
		public DrarotroSyncDirection Direction { get; set; }
		public DrarotroSyncFlags Flags { get; set; }
		public bool UsePlugDays { get; set; }

		[XmlIgnore]
		public DrarotroSyncStatus Status { get; private set; }
		[XmlIgnore]
		public string StatusDescription { get; private set; }
		[XmlIgnore]
		public DateTime StartTime { get; private set; }
		[XmlIgnore]
		public DateTime EndTime { get; private set; }

		protected DrarotroBatchSyncDetail()
		{
		}

		/// <summary>
		/// Defaults to the HDtoP6 direction, the CostItems flag and no plug days.
		/// </summary>
		public DrarotroBatchSyncDetail(string jobCode) :
			this(jobCode, DrarotroSyncDirection.HDtoP6, DrarotroSyncFlags.CostItems, false)
		{
		}

		/// <summary>
		/// Copies the settings of template, so template must not be null.
		/// </summary>
		public DrarotroBatchSyncDetail(string jobCode, DrarotroBatchSyncDetail template) :
			this(jobCode, template.Direction, template.Flags, template.UsePlugDays)
		{
		}

		public DrarotroBatchSyncDetail(string jobCode, DrarotroSyncDirection direction, DrarotroSyncFlags flags, bool usePlugDays)
		{
			JobCode = jobCode;
			Direction = direction;
			Flags = flags;
			UsePlugDays = usePlugDays;
		}

		/// <summary>
		/// True when Flags and checkFor share at least one set bit, so passing several flags tests
		/// for any of them, not all.
		/// </summary>
		public bool CheckFlag(DrarotroSyncFlags checkFor)
		{
			return ((Flags & checkFor) > 0);
		}

		/// <summary>
		/// Internal so that only the batch's Submit queues a detail.
		/// </summary>
		internal void Submit()
		{
			Status = DrarotroSyncStatus.InQueue;
		}

		/// <summary>
		/// Called from FetchNextDetail under its lock, and again by StartBatchDetail.
		/// </summary>
		internal void Start()
		{
			StartTime = DateTime.Now.ToUniversalTime();
			Status = DrarotroSyncStatus.Processing;
		}

		/// <summary>
		/// Maps the server result to Error with the failure's message, Warning with the warnings
		/// text, or Success; on Success StatusDescription keeps whatever it held before.
		/// </summary>
		public void End(DrarotroServerResult result)
		{
			EndTime = DateTime.Now.ToUniversalTime();
			if (result.IsFailure)
			{
				Status = DrarotroSyncStatus.Error;
				StatusDescription = result.ReasonForFailure.Message;
			}
			else if (result.HasWarnings)
			{
				Status = DrarotroSyncStatus.Warning;
				StatusDescription = result.WarningsText;
			}
			else
			{
				Status = DrarotroSyncStatus.Success;
			}
		}
	}

	/// <summary>
	/// Every public method here changes the object first and then dispatches a private ...Work
	/// method by its string name, so that name must match the method exactly.
	/// </summary>
	public class DrarotroBatchSyncDataUtility
	{
		public static readonly string DatabaseName = DataAccess.DatabaseServer.BidMasterDatabaseName;
		public static readonly string BatchStatusTableName = "DrarotroBatchStatus";
		public static readonly string BatchStatusDetailTableName = "DrarotroBatchStatusDetail";

		/// <summary>
		/// Serializes table setup so concurrent calls cannot both try to create the same table.
		/// </summary>
		private static object mInitializationLock = new object();
		/// <summary>
		/// Creates missing tables, adds the ScheduleServerInstanceName column to an older batch
		/// table, and marks every unfinished batch and detail row as terminated.
		/// </summary>
		public static void InitializeBatchStatusTables()
		{
			RequestDatabaseWork("InitializeBatchStatusTablesWork");
		}
		private static void InitializeBatchStatusTablesWork()
		{
			// do initialization work with the lock to ensure that concurrent calls do not interfere with each other
			lock (mInitializationLock)
			{
				using (var conn = DataAccess.DataAccessManager.GetDatabaseConnection(DatabaseName))
				{
					var trans = DataAccess.DataAccessManager.BeginTransaction(conn);
					try
					{
						// COL_LENGTH returns NULL when the column is absent, which is the case
						// that triggers the ALTER TABLE in the else branch.
						if (!DataAccess.DataAccessManager.IsTablePresent(DatabaseName, BatchStatusTableName, conn, trans))
						{
							var sql =
								String.Format("CREATE TABLE [dbo].[{0}] (" +
									"[RequestUID] [uniqueidentifier] NOT NULL, " +
									"[Label] [nvarchar] (200) NULL , " +
									"[SubmittedBy] [nvarchar] (200) NULL, " +
									"[SubmittedOn] [datetime] NULL , " +
									"[StartTime] [datetime] NULL , " +
									"[EndTime] [datetime] NULL , " +
									"[Status] [int] NULL, " +
									"[StatusDescription] [nvarchar] (2000) NULL , " +
									"[ScheduleServerInstanceName] [nvarchar] (100) NULL , " +
									"CONSTRAINT [PK_{0}] PRIMARY KEY CLUSTERED ([RequestUID]) ON [PRIMARY]" +
								") ON [PRIMARY] ", BatchStatusTableName);

							DataAccess.DataAccessManager.ExecuteScalar(DatabaseName, sql);
						}
						else if (Convert.DBNull.Equals(
							DataAccess.DataAccessManager.ExecuteScalar(DatabaseName,
								String.Format("SELECT COL_LENGTH('{0}', '{1}')", BatchStatusTableName, "ScheduleServerInstanceName"))))
						{
							DataAccess.DataAccessManager.ExecuteScalar(DatabaseName,
								String.Format("ALTER TABLE {0} ADD {1} nvarchar(100) NULL", BatchStatusTableName, "ScheduleServerInstanceName"));
						}

						if (!DataAccess.DataAccessManager.IsTablePresent(DatabaseName, BatchStatusDetailTableName, conn, trans))
						{
							var sql =
								String.Format(
								"CREATE TABLE [dbo].[{0}] (" +
									"[ID] int PRIMARY KEY IDENTITY, " +
									"[RequestUID] [uniqueidentifier] NOT NULL, " +
									"[JobCode] [nvarchar] (200) NULL, " +
									"[JobDescription] [nvarchar] (300) NULL , " +
									"[Direction] [int] NULL, " +
									"[Flags] [int] NULL, " +
									"[UsePlugDays] [bit] NULL, " +
									"[StartTime] [datetime] NULL , " +
									"[EndTime] [datetime] NULL , " +
									"[Status] [int] NULL, " +
									"[StatusDescription] [nvarchar] (2000) NULL" +
								") ", BatchStatusDetailTableName);

							DataAccess.DataAccessManager.ExecuteScalar(DatabaseName, sql);
						}

						// The text is embedded directly in the SQL below after PrepForSql, not
						// passed as a parameter.
						var statusDescription = DataAccess.DataAccessManager.PrepForSql(new DrarotroServerTerminatedException().Message);
						// Both updates rely on every unfinished status ranking below Success in
						// the enum, so Status<Success picks rows that were never ended; batch and
						// detail rows get the same text.
						var cmd = DataAccess.DataAccessManager.CreateSqlCommand(null, conn, trans);

						// change any pending or in-progress items to failed
						cmd.CommandText =
							String.Format("UPDATE {0} SET Status={1}, StatusDescription={3} WHERE Status<{2}",
								BatchStatusTableName, (int)DrarotroSyncStatus.Error, (int)DrarotroSyncStatus.Success, statusDescription);
						cmd.ExecuteNonQuery();

						cmd.CommandText =
							String.Format("UPDATE {0} SET Status={1}, StatusDescription={3} WHERE Status<{2}",
								BatchStatusDetailTableName, (int) DrarotroSyncStatus.Error, (int) DrarotroSyncStatus.Success, statusDescription);
						cmd.ExecuteNonQuery();
						
						DataAccess.DataAccessManager.CommitTransaction(trans);
					}
					catch
					{
						DataAccess.DataAccessManager.RollbackTransaction(trans);
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Submit runs first, so a missing Requestor throws before anything is written; the batch
		/// row and all detail rows are then inserted in one transaction.
		/// </summary>
		public static void SubmitBatch(DrarotroBatchSync sync)
		{
			sync.Submit();
			RequestDatabaseWork("SubmitBatchWork", sync);
		}
		private static void SubmitBatchWork(DrarotroBatchSync sync)
		{
			using (var conn = DataAccess.DataAccessManager.GetDatabaseConnection(DatabaseName))
			using (var trans = DataAccess.DataAccessManager.BeginTransaction(conn))
			{
				try
				{
					var cmd = DataAccess.DataAccessManager.CreateSqlCommand(null, conn, trans);
					cmd.CommandText =
						String.Format("INSERT INTO {0} (RequestUID, Label, SubmittedBy, SubmittedOn, Status, ScheduleServerInstanceName) " +
						              "VALUES (@RequestUID, @Label, @SubmittedBy, @SubmittedOn, @Status, @ScheduleServerInstanceName)",
							BatchStatusTableName);

					cmd.Parameters.AddWithValue("@RequestUID", sync.RequestUID);
					cmd.Parameters.AddWithValue("@Label", (sync.Label == null) ? (object)DBNull.Value : (object)sync.Label);
					cmd.Parameters.AddWithValue("@SubmittedBy", sync.SubmittedBy);
					cmd.Parameters.AddWithValue("@SubmittedOn", sync.SubmittedOn);
					cmd.Parameters.AddWithValue("@Status", (int)sync.Status);
					cmd.Parameters.AddWithValue("@ScheduleServerInstanceName",
						(sync.ScheduleServerInstanceName == null) ? (object) DBNull.Value : (object) sync.ScheduleServerInstanceName);

					cmd.ExecuteNonQuery();
					// Clears the batch parameters so the same command can be reused for the detail
					// inserts.
					cmd.Parameters.Clear();

					cmd.CommandText =
						String.Format("INSERT INTO {0} (RequestUID, JobCode, JobDescription, Direction, Flags, UsePlugDays, Status) " +
						              "VALUES (@RequestUID, @JobCode, @JobDescription, @Direction, @Flags, @UsePlugDays, @Status)",
							BatchStatusDetailTableName);

					// Parameters are declared once with explicit types and only their values
					// change per detail row.
					cmd.Parameters.Add("@RequestUID", System.Data.SqlDbType.UniqueIdentifier);
					cmd.Parameters.Add("@JobCode", System.Data.SqlDbType.NVarChar);
					cmd.Parameters.Add("@JobDescription", System.Data.SqlDbType.NVarChar);
					cmd.Parameters.Add("@Direction", System.Data.SqlDbType.Int);
					cmd.Parameters.Add("@Flags", System.Data.SqlDbType.Int);
					cmd.Parameters.Add("@UsePlugDays", System.Data.SqlDbType.Bit);
					cmd.Parameters.Add("@Status", System.Data.SqlDbType.Int);

					// With no details only the batch row is inserted.
					foreach (var detail in sync.Details)
					{
						cmd.Parameters["@RequestUID"].Value = sync.RequestUID;
						cmd.Parameters["@JobCode"].Value = detail.JobCode;
						cmd.Parameters["@JobDescription"].Value = DBNull.Value;
						cmd.Parameters["@Direction"].Value = (int) detail.Direction;
						cmd.Parameters["@Flags"].Value = (int) detail.Flags;
						cmd.Parameters["@UsePlugDays"].Value = detail.UsePlugDays;
						cmd.Parameters["@Status"].Value = (int) detail.Status;

						cmd.ExecuteNonQuery();
					}

					DataAccess.DataAccessManager.CommitTransaction(trans);
				}
				catch
				{
					DataAccess.DataAccessManager.RollbackTransaction(trans);
					throw;
				}
			}
		}

		/// <summary>
		/// Writes the Processing status and StartTime set by Start to the batch row.
		/// </summary>
		public static void StartBatch(DrarotroBatchSync sync)
		{
			sync.Start();
			RequestDatabaseWork("StartBatchWork", sync);
		}
		private static void StartBatchWork(DrarotroBatchSync sync)
		{
			using (var conn = DataAccess.DataAccessManager.GetDatabaseConnection(DatabaseName))
			using (var trans = DataAccess.DataAccessManager.BeginTransaction(conn))
			{
				try
				{
					var cmd = DataAccess.DataAccessManager.CreateSqlCommand(null, conn, trans);
					cmd.CommandText =
						String.Format("Update {0} SET Status=@Status, StartTime=@StartTime WHERE RequestUID=@RequestUID",
							BatchStatusTableName);

					cmd.Parameters.AddWithValue("@RequestUID", sync.RequestUID);
					cmd.Parameters.AddWithValue("@Status", (int)sync.Status);
					cmd.Parameters.AddWithValue("@StartTime", sync.StartTime);

					cmd.ExecuteNonQuery();

					DataAccess.DataAccessManager.CommitTransaction(trans);
				}
				catch
				{
					DataAccess.DataAccessManager.RollbackTransaction(trans);
					throw;
				}
			}
		}

		/// <summary>
		/// Derives the final status from the details, then writes it with EndTime to the batch row.
		/// </summary>
		public static void EndBatch(DrarotroBatchSync sync)
		{
			sync.End();
			RequestDatabaseWork("EndBatchWork", sync);
		}

		/// <summary>
		/// Writes a status and description chosen by the caller instead of deriving one.
		/// </summary>
		public static void EndBatch(DrarotroBatchSync sync, DrarotroSyncStatus status, string statusDescription)
		{
			sync.End(status, statusDescription);
			RequestDatabaseWork("EndBatchWork", sync);
		}

		private static void EndBatchWork(DrarotroBatchSync sync)
		{
			using (var conn = DataAccess.DataAccessManager.GetDatabaseConnection(DatabaseName))
			using (var trans = DataAccess.DataAccessManager.BeginTransaction(conn))
			{
				try
				{
					var cmd = DataAccess.DataAccessManager.CreateSqlCommand(null, conn, trans);
					cmd.CommandText =
						String.Format("Update {0} SET Status=@Status, StatusDescription=@StatusDescription, EndTime=@EndTime WHERE RequestUID=@RequestUID",
							BatchStatusTableName);

					cmd.Parameters.AddWithValue("@RequestUID", sync.RequestUID);
					cmd.Parameters.AddWithValue("@Status", (int)sync.Status);
					// Typed to the column's 2000-character width; null becomes DBNull.
					cmd.Parameters.Add("@StatusDescription", System.Data.SqlDbType.NVarChar, 2000).Value =
						(sync.StatusDescription == null) ? DBNull.Value : (object) sync.StatusDescription;
					cmd.Parameters.AddWithValue("@EndTime", sync.EndTime);

					cmd.ExecuteNonQuery();

					DataAccess.DataAccessManager.CommitTransaction(trans);
				}
				catch
				{
					DataAccess.DataAccessManager.RollbackTransaction(trans);
					throw;
				}
			}
		}

		/// <summary>
		/// A detail returned by FetchNextDetail is already Processing; Start runs again here and
		/// re-stamps its StartTime before the row is updated.
		/// </summary>
		public static void StartBatchDetail(DrarotroBatchSync sync, DrarotroBatchSyncDetail detail)
		{
			detail.Start();
			RequestDatabaseWork("StartBatchDetailWork", sync, detail);
		}

		private static void StartBatchDetailWork(DrarotroBatchSync sync, DrarotroBatchSyncDetail detail)
		{
			using (var conn = DataAccess.DataAccessManager.GetDatabaseConnection(DatabaseName))
			using (var trans = DataAccess.DataAccessManager.BeginTransaction(conn))
			{
				try
				{
					var cmd = DataAccess.DataAccessManager.CreateSqlCommand(null, conn, trans);
					// Matches the row by RequestUID and JobCode, which relies on each job code
					// appearing once per batch.
					cmd.CommandText =
						String.Format("Update {0} SET Status=@Status, StartTime=@StartTime WHERE RequestUID=@RequestUID AND JobCode=@JobCode",
							BatchStatusDetailTableName);

					cmd.Parameters.AddWithValue("@RequestUID", sync.RequestUID);
					cmd.Parameters.AddWithValue("@JobCode", detail.JobCode);
					cmd.Parameters.AddWithValue("@Status", (int)detail.Status);
					cmd.Parameters.AddWithValue("@StartTime", detail.StartTime);

					cmd.ExecuteNonQuery();

					DataAccess.DataAccessManager.CommitTransaction(trans);
				}
				catch
				{
					DataAccess.DataAccessManager.RollbackTransaction(trans);
					throw;
				}
			}
		}

		/// <summary>
		/// Sets the detail's final status from result, then writes status, description and EndTime
		/// to its row.
		/// </summary>
		public static void EndBatchDetail(DrarotroBatchSync sync, DrarotroBatchSyncDetail detail, DrarotroServerResult result)
		{
			detail.End(result);
			RequestDatabaseWork("EndBatchDetailWork", sync, detail);
		}

		private static void EndBatchDetailWork(DrarotroBatchSync sync, DrarotroBatchSyncDetail detail)
		{
			using (var conn = DataAccess.DataAccessManager.GetDatabaseConnection(DatabaseName))
			using (var trans = DataAccess.DataAccessManager.BeginTransaction(conn))
			{
				try
				{
					var cmd = DataAccess.DataAccessManager.CreateSqlCommand(null, conn, trans);
					cmd.CommandText =
						String.Format("Update {0} SET Status=@Status, StatusDescription=@StatusDescription, EndTime=@EndTime WHERE RequestUID=@RequestUID AND JobCode=@JobCode",
							BatchStatusDetailTableName);

					cmd.Parameters.AddWithValue("@RequestUID", sync.RequestUID);
					cmd.Parameters.AddWithValue("@JobCode", detail.JobCode);
					cmd.Parameters.AddWithValue("@Status", (int) detail.Status);
					cmd.Parameters.Add("@StatusDescription", System.Data.SqlDbType.NVarChar, 2000).Value =
						(detail.StatusDescription == null) ? DBNull.Value : (object)detail.StatusDescription;
					cmd.Parameters.AddWithValue("@EndTime", detail.EndTime);

					cmd.ExecuteNonQuery();

					DataAccess.DataAccessManager.CommitTransaction(trans);
				}
				catch
				{
					DataAccess.DataAccessManager.RollbackTransaction(trans);
					throw;
				}
			}
		}

		/// <summary>
		/// Deletes the batch rows and their detail rows for the given ids in one transaction.
		/// </summary>
		public static void DeleteBatches(params Guid[] requestUids)
		{
			RequestDatabaseWork("DeleteBatchesWork", requestUids);
		}
		private static void DeleteBatchesWork(Guid[] requestUids)
		{
			using (var conn = DataAccess.DataAccessManager.GetDatabaseConnection(DatabaseName))
			using (var trans = DataAccess.DataAccessManager.BeginTransaction(conn))
			{
				try
				{
					var cmd = DataAccess.DataAccessManager.CreateSqlCommand(null, conn, trans);
					// Each Guid becomes a quoted literal, so two ids give 'id1','id2' inside the
					// IN list.
					var uidsListInSql = String.Join(",", requestUids.Select(x => ("'" + x.ToString() + "'")).ToArray());

					cmd.CommandText =
						String.Format("DELETE FROM {0} WHERE RequestUID in ({1})",
							BatchStatusTableName, uidsListInSql);
					cmd.ExecuteNonQuery();

					cmd.CommandText =
						String.Format("DELETE FROM {0} WHERE RequestUID in ({1})",
							BatchStatusDetailTableName, uidsListInSql);
					cmd.ExecuteNonQuery();

					DataAccess.DataAccessManager.CommitTransaction(trans);
				}
				catch
				{
					DataAccess.DataAccessManager.RollbackTransaction(trans);
					throw;
				}
			}
		}

		/// <summary>
		/// RequestDatabaseWork can hand back an Exception object instead of throwing; it is
		/// rethrown here. DateTime values are then shifted to local time with milliseconds dropped:
		/// in a UTC+2 zone, 12:00:00.750 becomes 14:00:00.000. Anything other than a DataSet or
		/// Exception yields null.
		/// </summary>
		public static System.Data.DataSet LoadStatusData()
		{
			var results = RequestDatabaseWork("LoadStatusDataWork");
			if (results is Exception)
			{
				throw (Exception)results;
			}

			if (results is System.Data.DataSet)
			{
				// to overcome the fact that condensed mode sql server connections are always UTC...
				// need to convert all datetimes into local time before storing into the dataset
				foreach (System.Data.DataTable table in ((System.Data.DataSet)results).Tables)
				{
					var dateTimeColumns = (from x in table.Columns.OfType<System.Data.DataColumn>()
					                       where (x.DataType == typeof(DateTime))
					                       select x);
					    

					// Suspends notifications, index upkeep and constraints while values are
					// rewritten; EndLoadData restores them.
					table.BeginLoadData();
					foreach (System.Data.DataRow row in table.Rows)
					{
						foreach (var dateTimeColumn in dateTimeColumns)
						{
							if (!row.IsNull(dateTimeColumn))
							{
								// remove milliseconds too because sql server can't handle ticks
								var timestamp = (DateTime) row[dateTimeColumn];
								timestamp = timestamp.ToLocalTime();
								timestamp = timestamp.AddMilliseconds(-timestamp.Millisecond);

								row[dateTimeColumn] = timestamp;
							}
						}
					}
					table.EndLoadData();
				}
			}

			return results as System.Data.DataSet;
		}
		/// <summary>
		/// Loads both tables on one connection, keys them and links details to batches by
		/// RequestUID.
		/// </summary>
		private static System.Data.DataSet LoadStatusDataWork()
		{
			System.Data.DataSet ds = null;

			using (var conn = DataAccess.DataAccessManager.GetDatabaseConnection(DatabaseName))
			{
				var batchTable = DataAccess.DataAccessManager.LoadTable(DatabaseName, BatchStatusTableName, null, conn, null, true);
				var batchDetailTable = DataAccess.DataAccessManager.LoadTable(DatabaseName, BatchStatusDetailTableName, null, conn, null, true);

				// must set table names so that relationships will work below
				batchTable.TableName = BatchStatusTableName;
				batchDetailTable.TableName = BatchStatusDetailTableName;

				// Batch rows are keyed by RequestUID and detail rows by the identity column ID.
				batchTable.PrimaryKey = new[] { batchTable.Columns["RequestUID"] };
				batchDetailTable.PrimaryKey = new[] { batchDetailTable.Columns["ID"] };

				ds = new System.Data.DataSet();
				ds.Tables.Add(batchTable);
				ds.Tables.Add(batchDetailTable);
				// The last argument skips creating constraints, so detail rows with no matching
				// batch row still load.
				ds.Relations.Add("MainRelation", batchTable.Columns["RequestUID"], batchDetailTable.Columns["RequestUID"], false);

				foreach (System.Data.DataColumn dataColumn in from System.Data.DataTable x in ds.Tables from System.Data.DataColumn y in x.Columns select y)
				{
					if (dataColumn.DataType == typeof(DateTime))
					{
						// for some reason, converting datetimes to UTC while serializing makes it impossible to work with the DataTable later on
						// because the DataTable converts the value back to local time... so just always use unspecified. Since it was converted to
						// local time before going into the dataset, this produces the correct results
						dataColumn.DateTimeMode = System.Data.DataSetDateTime.Unspecified;
					}
				}
			}

			return ds;
		}

		/// <summary>
		/// Dispatches by name to a method of this class; every target here is a private static
		/// ...Work method whose parameters match args.
		/// </summary>
		private static object RequestDatabaseWork(string methodName, params object[] args)
		{
			return DataAccess.DataAccessManager.RequestDatabaseWork(typeof(DrarotroBatchSyncDataUtility), methodName, args);
		}
	}
}
