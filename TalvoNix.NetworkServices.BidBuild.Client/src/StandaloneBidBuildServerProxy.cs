/*
 * Runs the bid-build server inside the client process. The constructor sets up the standard SQL
 * database server and creates a BidBuildServerProcessor that points back at this proxy. Outgoing
 * requests go straight into the processor's queue instead of crossing a network. The processor
 * hands server requests back through this class's IRequestConsumer members, which pass them to the
 * base inbound handling. Lock, download and upload members return fixed values or do nothing. The
 * database members forward to DatabaseServer.Instance. Logging flags are cached per key after the
 * first lookup.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;

using static TalvoNix.CommonStrings.Tokens;
using TalvoNix.DataAccess;
using TalvoNix.DataAccessStandardSql;
using TalvoNix.Hosting;
using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.NetworkServices.BidBuild.Client
{
    public class StandaloneBidBuildServerProxy : BaseServerProxy, IBidBuildServerProxy, IServerProxy, IDatabaseServerProxy, IRequestConsumer
    {
        /// <summary>
        /// Set by the constructor; outgoing requests, consumer registration, job consumer lookup
        /// and shutdown all depend on it, so it must exist before any of those are called.
        /// </summary>
        private BidBuildServerProcessor mServerProcessor;
        /// <summary>
        /// Cache of logging flags. ListDictionary does a linear search and, with no comparer given,
        /// matches keys case-sensitively, so "LogRequests" and "logrequests" are cached as separate
        /// entries.
        /// </summary>
        private ListDictionary mIsLoggingByKey = new ListDictionary();

        public StandaloneBidBuildServerProxy(Guid bidMasterJobUid, BidBuildServerProcessor.CreateStoredJobStateHandler createStoredJobStateHandler)
        {
            // Called only for its side effect: it sets LogManager.IsRequestLoggingEnabled before
            // any request reaches EnqueueOutgoing, which checks that flag.
            IsLoggingEnabled("LogRequests"); // Load persisted value for request logging

            //-- Check Operating Environment
            if (HostingUtils.IsAzureSqlServer)
            {
                // Azure SQL hosting is not supported here, so construction fails before the
                // database server or processor is created.
                throw new NotImplementedException();
            }
            else
            {
                // The database server gets this proxy, a predicate that tests one job code for an
                // internal-upgrade lock, and a provider of all such locked codes. The lock info
                // carries an empty Guid and this proxy's network user info.
                DatabaseServer.Initialize<DatabaseServerStandardSql>(this,
                jobCode => BidBuildServerProxyUtility.IsJobLockedForInternalUpgradeWork(new JobLockInfo(jobCode, Guid.Empty, NetworkUserInfo.GetNetworkUserInfo(this), null, false)),
                BidBuildServerProxyUtility.GetJobCodesLockedForInternalUpgrade);
            }

            // The processor receives this proxy as its server-side link, which is how server
            // requests come back through the IRequestConsumer members below.
            mServerProcessor = new BidBuildServerProcessor(this, bidMasterJobUid, false, createStoredJobStateHandler);

        }

        public override void Shutdown(int timeout)
        {
            // The processor and the base class each get half the budget, and they shut down one
            // after the other. For example, 1001 becomes 500 for each; integer division turns 1
            // into 0.
            timeout = (timeout / 2);

            mServerProcessor.ShutDown(timeout);

            base.Shutdown(timeout);
        }

        public override void RegisterConsumers(params IRequestConsumer[] consumers)
        {
            // The caller's consumers register with the base class, so inbound requests are
            // dispatched to them.
            base.RegisterConsumers(consumers);

			// Only processor will receive server requests
			IRequestConsumer[] serverRequestConsumer = new IRequestConsumer[] { this };
			// The processor gets this proxy as its only consumer of server requests; the first
			// argument is passed as null.
			mServerProcessor.RegisterConsumers(null, serverRequestConsumer);
        }

		protected override void EnqueueOutgoing(IRequest request, bool isLocal)
        {
            if (LogManager.IsRequestLoggingEnabled)
            {
                LogManager.Log(Level.Debug, "EnqueueOutgoing isLocal={0}, {1}", isLocal, request);
            }

            // The request is handed straight to the processor's queue; isLocal only shows up in
            // the log line above.
            mServerProcessor.Enqueue(request);
        }


        #region IBidBuildServerProxy members
        public string GetVersion()
        {
            return BidBuildServerProxyUtility.GetVersionWork();
        }

        public ServerConfiguration GetServerConfiguration()
        {
            // Standalone mode has no server configuration, so callers must handle null.
            return null;
        }
        
        public int CheckForConnectedConsumers(string requestType)
        {
            return BidBuildServerProxyUtility.CheckForConnectedConsumersWork(requestType);
        }

        public bool CheckForConnectedConsumer(Guid clientUid)
        {
            return BidBuildServerProxyUtility.CheckForConnectedConsumerWork(clientUid);
        }

        public string RequestTaskLock(string taskName)
        {
            return null;
        }

        public void UnlockTask(string taskName)
        {
            // Nothing to do in standalone
        }

        public string[] GetUsersInJob(Guid jobUid, string reasonToDropDisconnectedUsers)
		{
			return new string[0];
		}

        /// <summary>
        /// Job locking is not enforced in standalone mode: a lock request returns true, IsJobLocked
        /// returns null and HasJobLock returns false.
        /// </summary>
        public bool RequestJobLock(string jobCode, Guid jobUid, string reason, bool isInternalUpgrade)
        {
            return true;
        }

        public string IsJobLocked(string jobCode)
        {
            return null;
        }

        public bool IsJobLockedForInternalUpgrade(string jobCode)
        {
            return false;
        }

        public bool HasJobLock(string jobCode)
        {
            return false;
        }
       
        public void UnlockJob(string jobCode)
        {
        }

		public void DropDisconnectedConsumers(Guid jobUid, string reason)
		{
			// Nothing to do in standalone
		}

		public void DropDisconnectedConsumer(Guid clientUid, string reason)
		{
			// Nothing to do in standalone
		}

        public IRequestConsumer[] GetConsumersInJob(Guid jobUid)
        {
            // GetJobConsumers can yield null, and that is passed through as null, not as an empty
            // array. ToArray with a type throws InvalidCastException if any element is not an
            // IRequestConsumer.
            ArrayList consumers = mServerProcessor.GetJobConsumers(jobUid);
            if (consumers != null)
            {
                return (IRequestConsumer[])consumers.ToArray(typeof(IRequestConsumer));
            }
            return null;
        }

        public DateTime GetTime()
        {
            return BidBuildServerProxyUtility.GetTimeWork();
        }

        public DateTime GetUtcTime()
        {
            return BidBuildServerProxyUtility.GetUtcTimeWork();
        }

        public DateTime GetUtcDate()
        {
            return BidBuildServerProxyUtility.GetUtcDateWork();
        }

        public TimeZone GetTimeZone()
        {
            return BidBuildServerProxyUtility.GetTimeZoneWork();
        }

        public Guid GetNextBusinessObjectUID(Guid networkRequestUid, Guid jobUid)
        {
            // Both arguments are ignored. Each call returns a fresh random Guid created locally.
            return Guid.NewGuid();
        }

        public void ClearClientCachedUids(Guid requestUid)
        {
        }

        public bool IsWorkbookDirty(string jobCode)
        {
            return false;
        }

        public bool JobFileExists(string jobCode, string fileName)
		{
			return BidBuildServerProxyUtility.JobFileExistsWork(jobCode, fileName);
		}

		public bool DownloadJobFile(string jobCode, string fileName)
		{
			// Nothing to do in standalone
			return false;
		}

		public bool DownloadJobFile(string sourceJobCode, string sourceFileName, string destinationJobCode, string destinationFileName)
		{
			return false;
		}

		public void UploadJobFile(string jobCode, string fileName)
		{
			// Nothing to do in standalone
		}

		public bool SyncFolder(string serverRelativePath, string localRelativePath)
		{
			// Nothing to do in standalone
			return false;
		}

		public string GetAttachmentsPath()
		{
            // Read from the application configuration singleton on each call.
            return AppConfiguration.Instance.AttachmentsPath;
		}

		public bool GetAttachmentsEnabled()
		{
            return BidBuildServerProxyUtility.GetAttachmentsEnabledWork();
		}

		public bool IsLoggingEnabled(string key)
        {
            // Only the first query for a key reads LogManager. Later queries return the cached
            // value until ClearLoggingOptions empties the cache.
            if (!mIsLoggingByKey.Contains(key))
            {
                mIsLoggingByKey[key] = LogManager.IsLoggingEnabled(key);

                // The key is compared case-insensitively, so any spelling of LogRequests also
                // recomputes the global request-logging flag.
                if (string.Compare(key, "LogRequests", true) == 0)
                {
                    // Set Request Logging Enabled depending on value of System config and external network value
                   LogManager.IsRequestLoggingEnabled = LogManager.IsLoggingEnabled(key) || ConfigurationManager.AppSettings[EstimateAppSettingKeys.IsRequestLoggingEnabledKey] == "true";
                }
            }
			// The unboxing cast is safe because the branch above stores a bool for every new key.
			return (bool)mIsLoggingByKey[key];
		}

		public void ClearLoggingOptions()
		{
			// Clearing forces a reload on the next query. It does not reset
			// LogManager.IsRequestLoggingEnabled, which is recomputed only when LogRequests is
			// queried again.
			mIsLoggingByKey.Clear();
		}

        public object ExecuteMethodRemotely(int timeoutMilliseconds, Type targetType, string staticMethodName, params object[] serializableParameters)
        {
            // Remote execution is not offered by this proxy, so any call throws.
            throw new NotSupportedException();
        }

        public void WakeRecentJobs()
        {
        }


        #endregion

        #region IDatabaseServerProxy
        public MSSqlServerVersion GetSqlServerVersion()
        {
            return DatabaseServer.Instance.GetSqlServerVersion();
        }

        public string[] GetAllDatabaseNames(bool dbServerPathOnly)
        {
            return DatabaseServer.Instance.GetAllDatabaseNames(dbServerPathOnly);
        }

        /// <summary>
        /// Connections are reported as always allowed, and assigning the property throws.
        /// </summary>
        public bool IsDatabaseConnectionAllowed { get { return true; } set { throw new NotSupportedException(); } }


        public object RequestDatabaseWork(object target, string methodName, params object[] args)
        {
            // Unlike in EnqueueOutgoing, the work is not queued: the request is built and invoked
            // right here, and its result is returned to the caller.
            WorkRequest request = new WorkRequest(target, methodName, null, null, args);
            return request.Invoke();
        }

		public bool ValidateDatabaseAccess()
        {
            return DatabaseServer.Instance.ValidateDatabaseAccess();
        }

        public bool DetachDatabase(string databaseName)
        {
            return DatabaseServer.Instance.DetachDatabase(databaseName);
        }

        public bool DetachAllDatabases()
        {
            return DatabaseServer.Instance.DetachAllDatabases();
        }

        public void UpgradeTemplateJob()
        {
           DatabaseServer.Instance.UpgradeTemplateJob();
        }

        public bool CreateTemplateDatabase(string name)
        {
            return DatabaseServer.Instance.CreateTemplateDatabase(name);
        }

        public int CreateDatabase(string name)
        {
            return DatabaseServer.Instance.CreateDatabase(name);
        }

        public byte[] ZipJobFolder(string jobCode, string destFilePath, System.Collections.Hashtable properties, JobArchiveType jobArchiveType, bool includeAttachments, bool includeTimesheets, bool isTempJob)
        {
            return DatabaseServer.Instance.ZipJobFolder(jobCode, destFilePath, properties, jobArchiveType, includeAttachments, includeTimesheets, isTempJob);
        }
        public byte[] ZipBidBuildFolder()
        {
            return DatabaseServer.Instance.ZipBidBuildFolder();
        }

        public string UnzipBidBuildFolder(byte[] zipBytes)
        {
            return DatabaseServer.Instance.UnzipBidBuildFolder(zipBytes);
        }

        public System.Collections.Hashtable UnzipJobFolder(byte[] buffer, string newCode, bool isTempOnly, bool includeAttachments)
        {
            return DatabaseServer.Instance.UnzipJobFolder(buffer, newCode, isTempOnly, includeAttachments);
        }

        public bool AttachDatabase(string databaseName, bool isTempDatabase)
        {
            return DatabaseServer.Instance.AttachDatabase(databaseName, isTempDatabase);
        }

        public bool IsDatabaseAttached(string databaseName)
        {
            return DatabaseServer.Instance.IsDatabaseAttached(databaseName);
        }

        public void RemovePhysicalDatabase(string dbName, bool isTempDatabase)
        {
            DatabaseServer.Instance.RemovePhysicalDatabase(dbName, isTempDatabase);
        }

        public void RemoveJobDirectory(string jobCode, bool isTemp)
        {
            DatabaseServer.Instance.RemoveJobDirectory(jobCode, isTemp);
        }

        public void RemoveJobFolderBackup(string jobCode)
        {
            DatabaseServer.Instance.RemoveJobFolderBackup(jobCode);
        }

        public bool CopyJobFolder(string sourceJobCode, string destinationJobCode)
        {
            return DatabaseServer.Instance.CopyJobFolder(sourceJobCode, destinationJobCode);
        }

        public void BackupJobFolder(string code)
        {
            DatabaseServer.Instance.BackupJobFolder(code);
        }

        public void RestoreJobFolder(string code)
        {
            DatabaseServer.Instance.RestoreJobFolder(code);
        }

        public bool IsStorehouseJob(string code)
        {
            return DatabaseServer.Instance.IsStorehouseJob(code);
        }
        #endregion

        #region IRequestConsumer Members

        /// <summary>
        /// The proxy registers with the processor under the same identity as its own client, so the
        /// processor sees one participant.
        /// </summary>
        Guid IRequestConsumer.UID {  get { return base.ClientUID; } }

        /// <summary>
        /// Reported as connected because the processor and this proxy share one process.
        /// </summary>
        bool IRequestConsumer.IsConnected { get { return true; } }

        string[] IRequestConsumer.GetTypesConsumed()
        {
            return base.RequestTypesConsumed;
        }

        void IRequestConsumer.Shutdown(int timeout)
        {
            //Nothing to do in standalone mode, server thread is in process with client
        }

        void IRequestConsumer.Enqueue(IRequest request)
        {
            // Requests from the processor enter the same base inbound path that dispatches to the
            // consumers registered through RegisterConsumers.
            base.ReceiveInbound(request);
        }

        void IRequestConsumer.ReleaseWait(IRequest request)
        {
            // The release is fanned out to every consumer registered for the request's type; if
            // none is registered, nothing happens.
            ArrayList consumers = base.GetConsumers(request.Type);
            if (consumers != null)
            {
                foreach (IRequestConsumer consumer in consumers)
                {
                    consumer.ReleaseWait(request);
                }
            }
        }

        void IRequestConsumer.PulseQueue()
        {
            // Pulsing the queue is not handled in standalone mode and throws if the processor
            // calls it.
            throw new NotImplementedException();
        }

        #endregion
    }
}
