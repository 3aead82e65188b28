/*
 * Handles requests for one job UID on a dedicated thread: loading stored job state so a client can
 * open or refresh a job, and saving a client's modified job state. Loading compares the caller's
 * cached SaveID with the job's current SaveID in the bid master Jobs table. It then reads rows
 * only for active non-timesheet factories that are stale or uncachable, opening the job database
 * lazily through a connection passed by ref between helpers. Saving writes every table's changes
 * inside a single transaction. It may then update saved-job history and send a saved notification,
 * and for deletes it removes the job's database, directory and snapshots. A last-user-closed
 * request detaches the job database and deletes snapshot jobs.
 */
namespace TalvoNix.JobServices
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.SqlClient;
	using System.Diagnostics;
	using System.Linq;
	using TalvoNix.CommonLogging;
	using TalvoNix.DataAccess;
	using TalvoNix.NetworkServices.BidBuild.Common;
	using TalvoNix.NetworkServices.Common;
	using TalvoNix.UserInterface;
	using TalvoNix.UtilityServices.Configuration;
	using OperationFlags = TalvoNix.NetworkServices.BidBuild.Common.JobOperationStatus.OperationFlags;

	public class StoredJobStateManager : BaseRequestConsumer
	{
		private const int NetworkProgressSteps = 6;
		/// <summary>
		/// Maps each table name to its SQL query for extra bid master tables; the map is built on
		/// the first access to CostCategoryLoadCommands and then reused by all instances.
		/// </summary>
		private static Hashtable mCostCategoryLoadCommands;
		/// <summary>
		/// Holds the job whose state is loaded; it is also the job named in every finish
		/// notification this instance posts.
		/// </summary>
		private Guid mJobUid;

		public StoredJobStateManager(Guid jobUid) : base(ThreadingModel.DedicatedThread)
		{
			this.mJobUid = jobUid;
		}

		/// <summary>
		/// Lists the request types routed to this consumer; ProcessRequest matches on the same
		/// strings.
		/// </summary>
		public override string[] GetTypesConsumed()
		{
			return new[] {
				"GetStoredJobStateRequest",
				"StoreJobStateRequest"
			};
		}

		protected override bool ProcessRequest(IRequest request, out IRequest response, out object result)
		{
			response = null;
			result = null;
			if (request.Type == "GetStoredJobStateRequest")
			{
				// A missing cached id becomes -1, which means the caller holds no cached state, so
				// no SaveID filter is applied to any factory.
				object cachedJobStateId = request.GetDataValue("GetCachedJobStateIdResponse");
				int saveId = ((cachedJobStateId == null) ? -1 : ((int) cachedJobStateId));
				Guid[] recipientUids = (Guid[]) request.GetDataValue("ProgressRecipientUIDs");
				// Comparing with true.Equals treats a missing or non-boolean value as false.
				bool isAdditionalDataOnly = true.Equals(request.GetDataValue("IsAdditionalDataOnly"));
				bool isLiveUser = true.Equals(request.GetDataValue("IsLiveUser"));
				StoredJobState storedState = this.LoadStoredJobState(recipientUids, saveId, isAdditionalDataOnly, isLiveUser, out bool isJobPresent);
				response = request.CreateResponse("GetStoredJobStateResponse");
				// The response carries the state when the job exists and the boolean false
				// otherwise, so the caller can tell a missing job from an empty state.
				response.Data = isJobPresent ? ((object) storedState) : ((object) false);
			}
			else if (request.Type == "StoreJobStateRequest")
			{
				string jobCode = (string) request.GetDataValue("JobCode");
				Guid jobUid = (Guid) request.GetDataValue("JobUID");
				Guid jobUniqueIdentifier = (Guid) request.GetDataValue("JobUniqueIdentifier");
				Guid requestorUid = (Guid) request.GetDataValue("RequestorUID");
				bool isDeleteJob = true.Equals(request.GetDataValue("IsDeleteJob"));
				bool isTempJob = true.Equals(request.GetDataValue("IsTempJob"));
				bool sendJobSavedNotification = true.Equals(request.GetDataValue("SendJobSavedNotification"));
				Guid[] requestorUids = new[] {
					requestorUid
				};
				// Outside a standalone deployment, the save-database finish notification reaches
				// the requestor before the save runs, so it is sent even if the save then fails.
				if (!AppConfiguration.Instance.IsStandaloneDeployment)
				{
					this.PostJobOperationFinishNotification(OperationFlags.SaveDatabase, requestorUids);
				}
				ModifiedJobState modifiedState = (ModifiedJobState) request.GetDataValue("GetModifiedJobStateResponse");
				response = request.CreateResponse("SaveJobResponse");
				IRequest affectedResponse = response;
				IRequest requiredResponse = response;
				// The response names the bid master as both the required and the affected job,
				// whichever job was saved.
				Guid[] bidMasterUids = new[] {
					BidMaster.StaticUID
				};
				bool isSaved;
				Guid[] affectedUids = bidMasterUids;
				requiredResponse.JobsRequired = bidMasterUids;
				affectedResponse.JobsAffected = affectedUids;
				isSaved = this.SaveModifiedJobState(modifiedState, requestorUids);
				if (isSaved)
				{
					// Saved-job history is updated only for ordinary saves; a failure there is
					// logged and does not change the reported result.
					if (!(isDeleteJob))
					{
						try
						{
							JobFactory.GetFactory().UpdateSavedJobHistoryWork(jobCode);
						}
						catch (Exception ex)
						{
							LogManager.Log(ex);
						}
					}
					if (sendJobSavedNotification)
					{
						BusinessObjectRequestManager.BeginSendJobSavedNotification(jobUniqueIdentifier, jobUid, jobCode);
					}
					// Deletion cleanup runs only after a successful save, so a failed save leaves
					// the job's database and files in place.
					if (isDeleteJob)
					{
						this.FinishDeleteJob(jobUid, jobCode, isTempJob);
					}
				}
				// These values are appended whether or not the save succeeded;
				// StoreJobStateResponse holds the outcome.
				response.AppendDataValue("StoreJobStateResponse", isSaved);
				response.AppendDataValue("RequestorUID", requestorUid);
				response.AppendDataValue("IsDeleteJob", isDeleteJob);
				response.AppendDataValue("JobUID", jobUid);
			}
			else if (request.Type == "LastUserClosedJobRequest")
			{
				// Uses the first required job UID, so the request must list at least one.
				this.HandleLastUserClosedJob(request.JobsRequired[0]);
				response = request.CreateResponse("LastUserClosedJobResponse");
				response.AppendDataValue("JobUID", request.JobsRequired[0]);
			}
			// Always reports the request as processed, including unrecognized types, which get a
			// null response.
			return true;
		}

		private void PostJobOperationFinishNotification(OperationFlags operation, Guid[] recipientUids)
		{
			BusinessObjectRequestManager.PostJobOperationFinishNotification(this.mJobUid, operation, recipientUids);
		}

		/// <summary>
		/// Runs the delete steps in order: recent and saved history first, then database detach,
		/// physical removal and directory removal, then snapshots. The first exception is logged
		/// and skips every later step.
		/// </summary>
		private void FinishDeleteJob(Guid jobUid, string jobCode, bool isTempJob)
		{
			try
			{
				Utility.ClearLastTimesheetDownloadTime(jobCode, UIHelper.IsUserInteractionAllowed);
				JobFactory.GetFactory().RemoveFromRecentJobsWork(jobCode, true, string.Empty);
				JobFactory.GetFactory().RemoveFromSavedJobHistoryWork(jobCode);

				DataAccessManager.DetachDatabase(jobCode);
				DataAccessManager.RemovePhysicalDatabase(jobCode, isTempJob);
				DataAccessManager.RemoveJobDirectory(jobCode, isTempJob);

				JobSnapshotManager.DeleteAllJobSnapshotsWork(jobCode);
			}
			catch (Exception ex)
			{
				LogManager.Log(ex);
			}
			finally
			{
				// The deleted notification is sent in finally, so non-temporary jobs announce the
				// deletion even when cleanup failed partway.
				if (!(isTempJob))
				{
					BusinessObjectRequestManager.BeginSendJobDeletedNotification(jobUid, jobCode);
				}
			}
		}

		/// <summary>
		/// Returns a null state with isJobPresent false when the job is unknown. Otherwise it
		/// returns a state whose table values cover only the factories that must be reread. The
		/// connection starts null and is opened only by the first helper that needs the database.
		/// </summary>
		private StoredJobState LoadStoredJobState(Guid[] progressRecipientUids, int saveId, bool isAdditionalDataOnly, bool isLiveUser, out bool isJobPresent)
		{
			using (HDMethodDependencyLogger dependencyLogger = new HDMethodDependencyLogger("StoredJobStateManager.LoadStoredJobState", "Code"))
			{
				// Success is set only when the method reaches its return, so an exception leaves
				// the dependency logged as failed.
				dependencyLogger.Success = false;
				dependencyLogger.CustomProperties["JobUID"] = this.mJobUid;
				Job job = JobFactory.GetFactory().GetJob(this.mJobUid);
				isJobPresent = job != null;
				Stopwatch stopwatch = null;
				SqlConnection connection = null;
				try
				{
					StoredJobState state = null;
					if (isJobPresent)
					{
						stopwatch = new Stopwatch();
						stopwatch.Start();
						dependencyLogger.CustomProperties["JobCode"] = job.Code;
						dependencyLogger.CustomProperties["SaveID"] = saveId;
						dependencyLogger.CustomProperties["IsAdditionalDataOnly"] = isAdditionalDataOnly;
						state = new StoredJobState(job.Code, isAdditionalDataOnly, saveId > -1);
						int currentSaveId = 0;
						// A job other than the bid master reads its current SaveID from the bid
						// master Jobs table; the bid master itself keeps 0.
						if (job.IsBidMaster == false)
						{
							currentSaveId = DataAccessManager.GetSafeDbInt(DataAccessManager.ExecuteScalar(
								DatabaseServer.BidMasterDatabaseName,
								string.Format("SELECT SaveID From Jobs WHERE UID={0}", DataAccessManager.PrepForSql(this.mJobUid))));
						}
						state.SaveID = currentSaveId;
						// Example: the caller cached SaveID 5 and the database is now at 7, so the
						// state is stale and every eligible factory is reread. With a cached 7,
						// only factories that disallow caching are reread. With no cache, -1
						// against 0 is also stale.
						bool isStale = saveId < currentSaveId;
						bool isBidMaster = job.IsBidMaster;
						if (isAdditionalDataOnly == false)
						{
							ICollection factories = BusinessObjectManager.Instance.GetAllFactories();
							ArrayList factoriesToSave = new ArrayList();
							foreach (BusinessObjectFactory factory in factories)
							{
								if (factory.IsActive(job))
								{
									// Timesheet factories and their child factories are never
									// loaded here.
									if (!(factory is ITimesheetFactory) && !(factory is ITimesheetChildFactory))
									{
										// if a stored state for this factory is uncachable or if the state
										// has been cached but it is older than the user's, add to the list of factories
										// to be loaded using live data
										if (isStale || !factory.IsJobStateCachingAllowed)
										{
											factoriesToSave.Add(factory);
										}
									}
								}
							}

							foreach (BusinessObjectFactory factory in factoriesToSave)
							{
								Stopwatch factoryStopwatch = new Stopwatch();
								factoryStopwatch.Start();

								ArrayList values = this.LoadStoredBusinessObjectValues(
									job,
									state,
									factory,
									saveId,
									ref connection,
									progressRecipientUids);
								factoryStopwatch.Stop();
								if (values != null)
								{
									state.SetBusinessObjectValues(factory.TableName, values);

									LogManager.LogImportant(Level.Debug, string.Format("Database: '{0}' - reading {1} rows from {2} took {3} ms.",
										job.Code, values.Count, factory.TableName, factoryStopwatch.ElapsedMilliseconds));
								}
							}
						}
						if (isBidMaster)
						{
							this.LoadAdditionalBidMasterData(job, state, ref connection, progressRecipientUids);
						}
						// When no helper opened the database, the quick-open notification is
						// posted here instead, so recipients get it once in either case.
						if (connection == null)
						{
							this.PostJobOperationFinishNotification(
								OperationFlags.QuickOpen, progressRecipientUids);
						}
					}
					dependencyLogger.Success = true;
					return state;
				}
				finally
				{
					DataAccessManager.CloseDatabaseConnection(connection);

					// The variable still references the closed connection. So this detaches only
					// when this call opened the database, the caller is not a live user, and
					// nobody has the job open.
					if (isLiveUser == false && job != null && connection != null && job.NumberOfUsersInJob == 0)
					{
						this.DetachIfNeeded(job);
					}
					if (stopwatch != null)
					{
						stopwatch.Stop();
						LogManager.LogImportant(Level.Debug, string.Format("Database: '{0}' ({1}) - reading job state since SaveID {2} took {3} ms.",
							job.Code, job.UID, saveId, stopwatch.ElapsedMilliseconds));
					}
				}
			}
		}

		/// <summary>
		/// Opens the connection if needed, runs the factory's select against its table, and returns
		/// one unchanged data state per row. Bid master tables are read from the bid master
		/// database; others are read from the database the connection points to.
		/// </summary>
		private ArrayList LoadStoredBusinessObjectValues(Job job, StoredJobState state, BusinessObjectFactory factory, int saveId, ref SqlConnection connection, Guid[] progressRecipientUids)
		{
			this.InitializeConnection(job, ref connection, progressRecipientUids);

			ArrayList values = new ArrayList();
			string databaseName = factory.TablePrefix == DataAccessManager.BidMasterTablePrefix ?
				DatabaseServer.BidMasterDatabaseName : connection.Database;

			using (ConnectionContext cx = DataAccessManager.GetConnectionContext(databaseName, connection))
			{
				using (SqlCommand cmd = DataAccessManager.CreateSqlCommand(string.Format(factory.SelectCommandText, cx.TablePrefix + factory.TableName), cx.Connection))
				{
					this.ModifySelectCommand(cmd, job, factory, saveId);

					try
					{
						using (SqlDataReader reader = cmd.ExecuteReader())
						{
							ColumnInfo[] columnInfos = null;
							while (reader.Read())
							{
								// Row arrays are sized by the factory's column index count, so the
								// loop below needs the reader to return no more columns than that.
								object[] rowValues = new object[factory.mColumnValueIndices.Count];
								reader.GetValues(rowValues);
								// Column metadata is looked up by name once, from the first row,
								// and reused for every later row.
								if (columnInfos == null)
								{
									columnInfos = new ColumnInfo[reader.FieldCount];
									for (int i = 0; i < reader.FieldCount; i++)
									{
										columnInfos[i] = factory.GetColumnInfo(reader.GetName(i));
									}
								}
								for (int i = 0; i < reader.FieldCount; i++)
								{
									object val = rowValues[i];
									ColumnInfo columnInfo = columnInfos[i];
									// DBNull becomes the column's default value, and a value equal
									// to the default is replaced by that default value itself.
									if (val == DBNull.Value || object.Equals(val, columnInfo.DefaultValue))
									{
										val = columnInfo.DefaultValue;
									}
									rowValues[i] = val;
								}
								values.Add(new BusinessObjectDataState(rowValues, BusinessObjectState.Unchanged, null));
							}
						}
					}
					catch (Exception ex)
					{
						LogManager.Log(Level.Error, "Error reading values from table '{0}':",
							factory.TablePrefix + factory.TableName);
						LogManager.Log(ex);
						// Wraps and rethrows after logging the table name, so one failed table
						// aborts the whole load.
						throw new ApplicationException(ex.Message, ex);
					}
				}
			}
			return values;
		}

		/// <summary>
		/// Copies each cost category table present in the bid master database into the state's
		/// additional data, keyed by table name, after replacing {tablePrefix} in its query with
		/// the context's prefix. Absent tables are skipped.
		/// </summary>
		private void LoadAdditionalBidMasterData(Job job, StoredJobState state, ref SqlConnection connection, Guid[] progressRecipientUids)
		{
			this.InitializeConnection(job, ref connection, progressRecipientUids);

			foreach (DictionaryEntry entry in StoredJobStateManager.CostCategoryLoadCommands)
			{
				string tableName = (string) entry.Key;
				if (DataAccessManager.IsTablePresent(DatabaseServer.BidMasterDatabaseName, tableName, connection, null))
				{
					using (ConnectionContext cx = DataAccessManager.GetConnectionContext(DatabaseServer.BidMasterDatabaseName, connection))
					{
						using (SqlDataAdapter adapter = new SqlDataAdapter(((string) entry.Value).Replace("{tablePrefix}", cx.TablePrefix), cx.Connection))
						{
							DataTable data = new DataTable(tableName);
							adapter.Fill(data);
							state.SetAdditionalData(tableName, data);
						}
					}
				}
			}
		}

		/// <summary>
		/// Opens the job database at most once per load: it attaches the database, gets a
		/// connection and posts the quick-open notification. The notification is posted before the
		/// null check, so recipients hear of it even when connecting fails.
		/// </summary>
		private void InitializeConnection(Job job, ref SqlConnection connection, Guid[] progressRecipientUids)
		{
			if (connection == null)
			{
				DataAccessManager.AttachDatabase(job.Code, job.IsTempJob);
				connection = job.GetDatabaseConnection();
				this.PostJobOperationFinishNotification(
					OperationFlags.QuickOpen, progressRecipientUids);
				if (connection == null)
				{
					throw new Exception(string.Format("Error reading values from database '{0}':  Could not connect to database.", job.Code));
				}
			}
		}

		public static Hashtable CostCategoryLoadCommands
		{
			get
			{
				if (StoredJobStateManager.mCostCategoryLoadCommands == null)
				{
					StoredJobStateManager.mCostCategoryLoadCommands = new Hashtable();
					StoredJobStateManager.mCostCategoryLoadCommands.Add(
						"ResourceTypes",
						"SELECT * FROM {tablePrefix}ResourceTypes");
					StoredJobStateManager.mCostCategoryLoadCommands.Add(
						"ResourceCategoryMap",
						"SELECT * FROM {tablePrefix}ResourceCategoryMap RCM INNER JOIN {tablePrefix}CostCategoriesAndDeterminants CCD on RCM.CategoryUID = CCD.UID");
					StoredJobStateManager.mCostCategoryLoadCommands.Add(
						"ResourceDeterminantMap",
						"SELECT * FROM {tablePrefix}ResourceDeterminantMap RDM INNER JOIN {tablePrefix}CostCategoriesAndDeterminants CCD on RDM.DeterminantUID = CCD.UID");
				}
				return StoredJobStateManager.mCostCategoryLoadCommands;
			}
		}

		/// <summary>
		/// Turns a full read into an incremental one only for cachable factories when the caller
		/// has a cached SaveID. Example: saveId 5 appends WHERE SaveID &gt; 5, returning rows
		/// written by saves 6 and later.
		/// </summary>
		private void ModifySelectCommand(SqlCommand command, Job job, BusinessObjectFactory factory, int saveId)
		{
			if (factory.IsJobStateCachingAllowed &&
				saveId > -1)
			{
				command.CommandText += " WHERE SaveID > @SaveID";
				command.Parameters.AddWithValue("@SaveID", saveId);
			}
		}

		/// <summary>
		/// Picks the database to connect to for a save. The first table name without a dot returns
		/// the state's job code at once; otherwise the text before the dot in the last table name
		/// wins. Example: ["A.X", "Tasks"] gives the state's code, ["A.X", "B.Y"] gives "B", and an
		/// empty list gives null.
		/// </summary>
		private string GetConnectionJobCode(string stateJobCode, ArrayList tableNameList)
		{
			string jobCode = null;
			foreach (string tableName in tableNameList)
			{
				if (tableName.IndexOf('.') > -1)
				{
					jobCode = tableName.Substring(0, tableName.IndexOf('.'));
				}
				else
				{
					jobCode = stateJobCode;
					break;
				}
			}
			return jobCode;
		}

		/// <summary>
		/// Returns true only after the commit. A null state or a failed connection returns false,
		/// and any failure during the save rolls back and returns false.
		/// </summary>
		private bool SaveModifiedJobState(ModifiedJobState state, Guid[] progressRecipientUids)
		{
			Stopwatch stopwatch = new Stopwatch();
			bool isSaved = false;
			if (state != null)
			{
				stopwatch.Start();
				ArrayList tableNames = new ArrayList(state.BusinessObjectValuesByTableName.Keys);
				tableNames.AddRange(state.DeletedBusinessObjectUidsByTableName.Keys);
				string connectionJobCode = this.GetConnectionJobCode(state.JobCode, tableNames);
				SqlConnection connection = DataAccessManager.GetDatabaseConnection(connectionJobCode, true, false);
				if (connection == null)
				{
					LogManager.Log(
						Level.FatalError,
						"An unexpected error occurred while attempting to save '{0}':  Could not connect to database.",
						connectionJobCode);
				}
				else
				{
					TransactionWrapper transaction = null;

					try
					{
						transaction = DataAccessManager.BeginTransaction(connection);
						// Tables without the bid master prefix save first, then prefixed ones,
						// each group in name order: a prefixed key sorts as "1" plus its name and
						// any other key as "0" plus its name.
						foreach (KeyValuePair<string, ModifiedJobState.SaveHelper> entry in state.GetSaveHelpersByTableName().OrderBy(x => x.Key.StartsWith(DataAccessManager.BidMasterTablePrefix, StringComparison.InvariantCultureIgnoreCase) ? "1" + x.Key : "0" + x.Key))
						{
							string tableName = entry.Key;

							string ignored; // not needed
							BusinessObjectFactory factory = BusinessObjectManager.Instance.GetFactory(tableName, out ignored);

							ModifiedJobState.SaveHelper helper = entry.Value;
							factory.SaveData(
								state.JobCode,
								tableName,
								helper.mBusinessObjectValues,
								helper.mDeletedBusinessObjectUids,
								connection,
								transaction);
						}
						DataAccessManager.CommitTransaction(transaction);
						isSaved = true;
					}
					catch (Exception ex)
					{
						LogManager.Log(
							Level.FatalError,
							"An unexpected error occurred while attempting to save '{0}':  {1}",
							state.JobCode,
							ex);
						try
						{
							// A rollback failure is logged separately, so it cannot replace the
							// original save error.
							DataAccessManager.RollbackTransaction(transaction);
						}
						catch (Exception rollbackEx)
						{
							LogManager.Log(rollbackEx);
						}
					}
					finally
					{
						// The transaction is disposed and the connection closed on every path,
						// including failure and a null transaction.
						if (transaction != null)
						{
							transaction.Dispose();
						}
						
						DataAccessManager.CloseDatabaseConnection(connection);

						stopwatch.Stop();
						LogManager.LogImportant(Level.Debug, string.Format("Database: {0} - saving modified job state took {1} ms. Success={2}",
							state.JobCode, stopwatch.ElapsedMilliseconds, isSaved));
					}
				}
			}
			return isSaved;
		}

		/// <summary>
		/// Detaches the job database when the job is known, and for a snapshot job also requests
		/// deletion of the job itself.
		/// </summary>
		private void HandleLastUserClosedJob(Guid jobUid)
		{
			Job job = JobFactory.GetFactory().GetJob(jobUid);
			if (job != null)
			{
				this.DetachIfNeeded(job);
				if (job.IsSnapshot)
				{
					BusinessObjectRequestManager.RequestDeleteJob(job);
				}
			}
		}

		private void DetachIfNeeded(Job job)
		{
			// The bid master, library jobs and storehouse jobs stay attached, and any error while
			// detaching is swallowed.
			if (job.IsBidMaster == false && job.IsLibraryJob == false && DataAccessManager.IsStorehouseJob(job.Code) == false)
			{
				try
				{
					DataAccessManager.DetachDatabase(job.Code);
				}
				catch
				{
				}
			}
		}
	}
}
