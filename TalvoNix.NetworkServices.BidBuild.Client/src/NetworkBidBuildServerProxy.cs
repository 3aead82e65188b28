using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Security.Cryptography;
using TalvoNix.DataAccess;
using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.NetworkServices.Client;
using TalvoNix.NetworkServices.Common;
using TalvoNix.CommonStrings;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.NetworkServices.BidBuild.Client
{
    /// <summary>
    /// Used to allow generic NetworkServices to interface with estimate.
    /// </summary>
    public class NetworkBidBuildServerProxy : NetworkServerProxy, IBidBuildServerProxy
    {
        /// <summary>
        /// Called when various high-level dependancy objected contained within (read 'passed') the client proxy
        /// are requried to determine application state (e.g. is UI allowed?)
        /// </summary>
        public delegate bool BooleanHandler();

        #region NetworkProxyLogConsumer class

        /// <summary>
        /// Runs on a background thread when the server broadcasts a LogOptionsChangedNotification.
        /// It only empties the cache, so each option is fetched from the server again the next time
        /// it is queried.
        /// </summary>
        private class LogOptionsChangedConsumer : BaseRequestConsumer
        {
            public LogOptionsChangedConsumer(IBidBuildServerProxy parent) : base(ThreadingModel.MultipleSeparateBackgroundThreads)
            {
                mParent = parent;
            }

            public override string[] GetTypesConsumed()
            {
                return new string[] { "LogOptionsChangedNotification" };
            }

            protected override bool ProcessRequest(IRequest request, out IRequest response, out object result)
            {
                // No reply is sent for the notification; returning true reports it as handled.
                response = null;
                result = null;

                // Clear all cached logging options
                mParent.ClearLoggingOptions();

                return true;
            }

            private IBidBuildServerProxy mParent;
        }

        #endregion

        private BooleanHandler mIsUiAllowedHandler;
        private string mLibraryJobCode;
        private LogOptionsChangedConsumer mLogConsumer;

        /// <summary>
        /// Constructor for ClientProxy. Connects to the server described by the
        /// connection string.
        /// </summary>
        public NetworkBidBuildServerProxy(ConnectionString bidBuildServerConnectionString, BooleanHandler isUiAllowedHandler, string libraryJobCode)
            : base(bidBuildServerConnectionString)
        {
            // Prime the request logging option
            IsLoggingEnabled("LogRequests");

            mIsUiAllowedHandler = isUiAllowedHandler;
            mLibraryJobCode = libraryJobCode;
            mLogConsumer = new LogOptionsChangedConsumer(this);

            // Must exist before RegisterConsumers is called, because it is added to every consumer
            // list.
            mRemoteExecutionClient = new RemoteExecutionClient(this);

            // These handlers are attached after construction of the base, so a connection loss
            // during the base constructor does not reach them.
            ServerConnectionLost += new ServerConnectionLostHandler(HandleServerConnectionLost);
            ServerConnectionReconnectComplete += new ServerConnectionReconnectCompleteHandler(HandleServerConnectionReconnectComplete);
        }

        /// <summary>
        /// Registers the new set of consumers with the client proxy.
        /// </summary>
        /// <param name="consumers">an array of IRequestConsumers</param>
        public override void RegisterConsumers(params IRequestConsumer[] consumers)
        {
            // The log options consumer and the remote execution client are always appended to the
            // caller's list. Callers cannot leave them out, and passing them in as well would add
            // them twice.
            ArrayList consumerList = new ArrayList(consumers);
            consumerList.Add(mLogConsumer);
            consumerList.Add(mRemoteExecutionClient);

            consumers = consumerList.ToArray(typeof(IRequestConsumer)) as IRequestConsumer[];

            base.RegisterConsumers(consumers);
        }

        /// <summary>
        /// Shuts down the ClientProxy. The caller must know the ConnectionId for
        /// this session for the shutdown to be successful.
        /// </summary>
        /// <param name="timeout">milliseconds to wait</param>
        public override void Shutdown(int timeout)
        {
            // The connection status form is hidden before the base shutdown so it is not left on
            // screen after the connection closes.
            ConnectionStatusForm.HideStatus();

            base.Shutdown(timeout);
        }

        /// <summary>
        /// Runs on every failed reconnect attempt. The handler sets retry and the next timeout
        /// through the ref parameters. Retry stays on until the proxy is shut down.
        /// </summary>
        private void HandleServerConnectionLost(string msg, int disconnectedTimeMilliseconds, ref bool retry, ref int timeoutMilliseconds)
        {
            // Reset timeout at five seconds if nothing is wrong
            timeoutMilliseconds = 5000;
            retry = !IsShutDown;

            // The first 5000 ms of disconnection retry silently. After that an interactive client
            // shows the status form and lets it decide retry. A non-interactive client keeps
            // retrying until 30000 ms and then gives up.
            if (retry && disconnectedTimeMilliseconds > timeoutMilliseconds)
            {
                if (IsUserInteractionAllowed)
                {
                    ConnectionStatusForm.ShowStatus(disconnectedTimeMilliseconds, out retry);
                }
                else if (disconnectedTimeMilliseconds > 30000)
                {
                    retry = false;
                }
            }
            // When retrying stops, the proxy shuts itself down unless it is already shut down. The
            // IsShutDown check keeps Shutdown from running a second time.
            if (!retry && !IsShutDown)
            {
                Shutdown(5000);
            }
            // Each retry is throttled by 2000 ms on the calling thread.
            if (retry)
            {
                // Sleep a little so the client doesn't keep trying to reconnect
                // pointlessly if the server is down
                Thread.Sleep(2000);
            }
        }

        private void HandleServerConnectionReconnectComplete(bool isReconnectAllowed)
        {
            // The status form is only hidden when UI is allowed, matching where
            // HandleServerConnectionLost shows it.
            if (IsUserInteractionAllowed)
            {
                ConnectionStatusForm.HideStatus();
            }
            
            // A rejected reconnect is delivered locally as a ReconnectRejectedNotification before
            // shutdown. This lets registered consumers react while the proxy is still running.
            if (!isReconnectAllowed)
            {
                Request request = new Request(ClientUID, "ReconnectRejectedNotification", false,
                    null, null, null, null);
                ReceiveInbound(request);

                Shutdown(5000);
            }
        }

        /// <summary>
        /// Work requests of this type are addressed to this client's own uid. The server runs the
        /// named method of BidBuildServerProxyUtility with the given arguments, and the result of
        /// Send is returned uncast.
        /// </summary>
        private object RequestServerUtilityWork(string methodName, params object[] args)
        {
            Request request = new Request(ClientUID, "ServerUtilityWorkRequest", true,
                null, new Guid[] { ClientUID }, null, null);
            request.Data = new WorkRequest(typeof(BidBuildServerProxyUtility), methodName, null, null, args);

            return Send(request, false);
        }

        /// <summary>
        /// All database members below go through RequestDatabaseWork with the DatabaseServer type.
        /// Whether they run locally or on the server is therefore decided by
        /// IsDatabaseConnectionAllowed.
        /// </summary>
        private object RequestDatabaseWorkInternal(string methodName, params object[] args)
        {
            // We really want to check if IsDatabaseConnectionAllowed here and execute locally or remotely but
            // things like migration constantly disable the functionality and I'm not sure it would be 
            // possible to track down all of those places, so I'm being conservative and only asking
            // the server when requested explicitly, but still calling through this code path in scenarios
            // like upgrades that won't break with the change.
            return RequestDatabaseWork(typeof(DatabaseServer), methodName, args);
        }

        #region IClientProxy Members

        private bool IsUserInteractionAllowed
        {
            get
            {
                // With no handler supplied, user interaction is treated as not allowed, so errors
                // are never shown.
                return mIsUiAllowedHandler != null && mIsUiAllowedHandler();
            }
        }

        #region IServerUtilityProxy Members

        /// <summary>
        /// Get the FMW server version
        /// </summary>
        /// <returns>version string</returns>
        public string GetVersion()
        {
            return (string)RequestServerUtilityWork("GetVersionWork");
        }

        /// <summary>
        /// Gets information about the state of the server
        /// </summary>
        public ServerConfiguration GetServerConfiguration()
        {
            return (ServerConfiguration)RequestServerUtilityWork("GetServerConfigurationWork");
        }

        /// <summary>
        /// Checks to see if there is any consumer connected that can process the processType
        /// </summary>
        public int CheckForConnectedConsumers(string requestType)
        {
            return (int)RequestServerUtilityWork("CheckForConnectedConsumersWork", requestType);
        }

        public bool CheckForConnectedConsumer(Guid clientUid)
        {
            return (bool)RequestServerUtilityWork("CheckForConnectedConsumerWork", clientUid);
        }

        #endregion

        #region ILockableProxy Members

        /// <summary>
        /// Lock the server
        /// </summary>
        /// <param name="taskName">server task to lock</param>
        /// <returns>lock response from the server</returns>
        public string RequestTaskLock(string taskName)
        {
            return (string)RequestServerUtilityWork("RequestTaskLockWork",
                new LockInfo(taskName, NetworkUserInfo.GetNetworkUserInfo(this), null));
        }

        /// <summary>
        /// Unlock the server
        /// </summary>
        /// <param name="taskName">server task to unlock</param>
        public void UnlockTask(string taskName)
        {
            RequestServerUtilityWork("UnlockTaskWork",
                new LockInfo(taskName, NetworkUserInfo.GetNetworkUserInfo(this), null));
        }

        #endregion

        /// <summary>
        /// Retrieve the current user list for the current job.
        /// </summary>
        public string[] GetUsersInJob(Guid jobUid, string reasonToDropDisconnectedUsers)
        {
            NetworkUserInfo[] userInfos;
            // A null reason is replaced by the typeof(string) object, so the argument array sent
            // to the server never holds a null in this position.
            userInfos = (NetworkUserInfo[])RequestServerUtilityWork("GetUsersInJobWork", jobUid, reasonToDropDisconnectedUsers ?? (object)typeof(string));

            // A null reply from the server yields an empty array, never null.
            if (userInfos == null)
            {
                return new string[0];
            }

            string[] users = new string[userInfos.Length];
            for (int i = 0; i < userInfos.Length; i++)
                users[i] = userInfos[i].ToUserString();

            return users;
        }

        /// <summary>
        /// Lock an estimate job
        /// </summary>
        /// <param name="jobCode">the code of the job</param>
        /// <param name="jobUid">the uid of hte job</param>
        /// <param name="reason">reason flag</param>
        /// <param name="isInternalUpgrade">true if this job lock is for the sole purpose of updating internal schema</param>
        /// <returns>true if the lock was granted, false otherwise</returns>
        public bool RequestJobLock(string jobCode, Guid jobUid, string reason, bool isInternalUpgrade)
        {
            // Returns true when the server response is null. Without UI the refusal is reported
            // only through the return value.
            bool locked = true;

            JobLockInfo lockInfo = new JobLockInfo(jobCode, jobUid, NetworkUserInfo.GetNetworkUserInfo(this), reason, isInternalUpgrade);
            string respString = (string)RequestServerUtilityWork("RequestJobLockWork", lockInfo);

            // Any non-null response from the server means the lock was refused; the string is
            // shown to the user as the lock holder information.
            if (respString != null)
            {
                locked = false;
                if (IsUserInteractionAllowed)
                {
                    // The library job gets its own in-use messages; it is recognised only by an
                    // exact match with the library job code passed to the constructor.
                    if (jobCode == mLibraryJobCode)
                    {
                        ErrorHandler.Instance.ShowError(UIContent.LibraryInUse, UIContent.LibraryUsedByOther, respString);
                    }
                    else
                    {
                        ErrorHandler.Instance.ShowError(UIContent.JobInUse, UIContent.JobUsedByOther, respString);
                    }
                }
            }

            return locked;
        }

        /// <summary>
        /// Query if the indicated job is locked
        /// </summary>
        /// <param name="jobCode">the code of hte job to check for a lock</param>
        /// <returns>the user name (first_space_last) of the current job holder, if the job is loced. null otherwise</returns>
        public string IsJobLocked(string jobCode)
        {
            // The status queries and the unlock send an empty job uid and no reason; only the job
            // code and user info identify the lock.
            JobLockInfo lockInfo = new JobLockInfo(jobCode, Guid.Empty, NetworkUserInfo.GetNetworkUserInfo(this), null, false);
            return (string)RequestServerUtilityWork("IsJobLockedWork", lockInfo);
        }

        /// <summary>
        /// Query if the job is locked for an internal upgrade
        /// </summary>
        /// <param name="jobCode">the job code used to check for the lock</param>
        /// <returns>true if the job lock was for an internal upgrade, false otherwise</returns>
        public bool IsJobLockedForInternalUpgrade(string jobCode)
        {
            JobLockInfo lockInfo = new JobLockInfo(jobCode, Guid.Empty, NetworkUserInfo.GetNetworkUserInfo(this), null, false);
            return (bool)RequestServerUtilityWork("IsJobLockedForInternalUpgradeWork", lockInfo);
        }

        /// <summary>
        /// Query if the user has the lock for the indicated job
        /// </summary>
        /// <param name="jobCode">the code of the job to check</param>
        /// <returns>true if the user has the lock, false otherwise</returns>
        public bool HasJobLock(string jobCode)
        {
            JobLockInfo lockInfo = new JobLockInfo(jobCode, Guid.Empty, NetworkUserInfo.GetNetworkUserInfo(this), null, false);
            return (bool)RequestServerUtilityWork("HasJobLockWork", lockInfo);
        }

        /// <summary>
        /// Unlock a job that has previously been locked
        /// </summary>
        /// <param name="jobCode">the code of the job to unlock</param>
        public void UnlockJob(string jobCode)
        {
            JobLockInfo lockInfo = new JobLockInfo(jobCode, Guid.Empty, NetworkUserInfo.GetNetworkUserInfo(this), null, false);
            RequestServerUtilityWork("UnlockJobWork", lockInfo);
        }

        /// <summary>
        /// Get a list of consumers with a job lock on the indicated job
        /// </summary>
        /// <param name="jobUid">the uid of the job to retrieve IRequestConsumers for</param>
        /// <returns>an array of IRequestConsumers who have a job lock on the indicated job</returns>
        public IRequestConsumer[] GetConsumersInJob(Guid jobUid)
        {
            // Job membership is only queried from the server here, through GetUsersInJob.
            throw new NotSupportedException("This operation is not supported on the client.");
        }

        /// <summary>
        /// Drop the disconnected consumers off of the specified job.
        /// </summary>
        public void DropDisconnectedConsumers(Guid jobUid, string reason)
        {
            // Dropping consumers is done by the server; client calls always throw.
            throw new NotSupportedException("This operation cannot be directly initiated by the client.");
        }

        /// <summary>
        /// Drop the indicated IRequestConsumer from whatever job it is in.
        /// </summary>
        /// <param name="clientUid">the unique id of the client to drop</param>
        /// <param name="reason">the reason this client is being dropped from the job</param>
        public void DropDisconnectedConsumer(Guid clientUid, string reason)
        {
            throw new NotSupportedException("This operation cannot be directly initiated by the client.");
        }

        #region IClientTimeProxy Members

        /// <summary>
        /// Get the local time
        /// </summary>
        /// <returns>Local time</returns>
        public DateTime GetTime()
        {
            return (DateTime)RequestServerUtilityWork("GetTimeWork");
        }

        /// <summary>
        /// Get the UTC time
        /// </summary>
        /// <returns>UTC time</returns>
        public DateTime GetUtcTime()
        {
            return (DateTime)RequestServerUtilityWork("GetUtcTimeWork");
        }

        /// <summary>
        /// Get the UTC date
        /// </summary>
        /// <returns>UTC date</returns>
        public DateTime GetUtcDate()
        {
            return (DateTime)RequestServerUtilityWork("GetUtcDateWork");
        }

        public TimeZone GetTimeZone()
        {
            return (TimeZone)RequestServerUtilityWork("GetTimeZoneWork");
        }

        #endregion

        #region IUidGeneratorProxy Members

        private Dictionary<Guid, Dictionary<Guid, int>> mWorkRequestGuidIndices = new Dictionary<Guid, Dictionary<Guid, int>>();
        private Dictionary<Guid, Dictionary<Guid, List<Guid>>> mClientGuids = new Dictionary<Guid, Dictionary<Guid, List<Guid>>>();

        /// <summary>
        /// Get the next UID for a requested BusinessObject
        /// </summary>
        /// <returns>the next new/valid UID</returns>
        public Guid GetNextBusinessObjectUID(Guid networkRequestUid, Guid jobUid)
        {
            // if the requesting consumer doesn't know what the current work request is, it means the target businessobject has no need for a managed guid
            // this will be the 'normal' case when we start caching uids, so we don't want to throw an exception; instead we'll just avoid caching and just send
            // back a new guid and move on
            if (networkRequestUid == Guid.Empty)
            {
                return Guid.NewGuid();
            }

            // Starts at zero for a request and job pair not seen before; TryGetValue below
            // overwrites it with the stored position when one exists.
            int index = 0;

            // this lets us track the index of the next needed uid based on the network request we're working for
            // and the job we're working on, since the same request id could require uids on different jobs
            Dictionary<Guid, int> clientRequestIndices;
            if (!mWorkRequestGuidIndices.TryGetValue(networkRequestUid, out clientRequestIndices))
            {
                clientRequestIndices = new Dictionary<Guid, int>();
                mWorkRequestGuidIndices.Add(networkRequestUid, clientRequestIndices);
            }

            // The index is the position of the next unused cached uid for this request and job. A
            // new job starts at 0 and is registered so the assignment near the end can update it.
            if (!clientRequestIndices.TryGetValue(jobUid, out index))
            {
                clientRequestIndices.Add(jobUid, index);
            }

            // this is the structure we use to retrieve our guid cache; indexed by the request id (for looking up related responses in the network pipeline), then the
            // job id (since guids generated on a job db need to be managed later on to fix up references), then the list of uids we've cached for that job
            Dictionary<Guid, List<Guid>> guidDictionary;
            List<Guid> guidList = null;
            // Indices and cached uids are keyed the same way, by request uid and then job uid.
            // ClearClientCachedUids removes both maps for a request together, so they stay in
            // step.
            if (mClientGuids.TryGetValue(networkRequestUid, out guidDictionary))
            {
                guidDictionary.TryGetValue(jobUid, out guidList);
            }
            else
            {
                guidDictionary = new Dictionary<Guid, List<Guid>>();
                mClientGuids.Add(networkRequestUid, guidDictionary);
            }

            // if we don't have any guids cached for this job or we just ran out, we need to send a request to the server to get some more
            if (null == guidList || index > guidList.Count - 1)
            {
                // since we don't have a list to store the server response in, create it now
                if (null == guidList)
                {
                    guidList = new List<Guid>();
                    guidDictionary.Add(jobUid, guidList);
                }

                // go to the server and get a batch of guids specific to the job we want
                Guid[] guids = (Guid[])RequestServerUtilityWork("GetGuidsForWorkRequest", networkRequestUid, index, jobUid);
                guidList.AddRange(guids);
            }

            // finally, update the client-side index counter for this job and return the cached uid
            clientRequestIndices[jobUid] = index + 1;
            return guidList[index];
        }

        /// <summary>
        /// Clear the indexing data relating to our cached guids
        /// </summary>
        /// <param name="requestUid">the request that originated the client-server call</param>
        public void ClearClientCachedUids(Guid requestUid)
        {
            // Removing both maps for a request ends its uid sequence. A later call with the same
            // request uid starts again at index 0 and asks the server again.
            mWorkRequestGuidIndices.Remove(requestUid);
            mClientGuids.Remove(requestUid);
        }

        #endregion

        #region IFileManagementProxy Members

        /// <summary>
        /// The client uid is sent so the server can answer for this client's copy of the workbook.
        /// </summary>
        public bool IsWorkbookDirty(string jobCode)
        {
            return (bool)RequestServerUtilityWork("IsWorkbookDirtyWork", jobCode, this.ClientUID);
        }

        /// <summary>
        /// Determine if there is a job file resident on the server
        /// </summary>
        /// <param name="jobCode">the code of the job</param>
        /// <param name="fileName">the name of the file in the job directory</param>
        public bool JobFileExists(string jobCode, string fileName)
        {
            return (bool)RequestServerUtilityWork("JobFileExistsWork", jobCode, fileName);
        }

        /// <summary>
        /// Download a file to the jobs directory indicated by the code passed in.
        /// This will create the directory if it doesn't exist.
        /// This is synchronous operation and thus may bocke for a couple of moments depending on
        /// the file size
        /// </summary>
        /// <param name="jobCode">the code of the job to downlaod the file for</param>
        /// <param name="fileName">the name of the file to download</param>
        /// <returns>true if the file was succesfull downloaded, false otherwise</returns>
        public bool DownloadJobFile(string jobCode, string fileName)
        {
            return DownloadJobFile(jobCode, fileName, null, null);
        }

        public bool DownloadJobFile(string sourceJobCode, string sourceFileName, string destinationJobCode, string destinationFileName)
        {
            bool retValue = false;

            // The client uid travels with the request so the server knows which client is
            // downloading.
            byte[] fileContents = (byte[])RequestServerUtilityWork("DownloadJobFileWork", ClientUID, sourceJobCode, sourceFileName);
            // A null reply counts as a failed download; nothing is written and false is returned.
            if (fileContents == null)
            {
                if (IsUserInteractionAllowed)
                {
                    ErrorHandler.Instance.ShowError(UIContent.ErrorDownloadFailedTitle,
                        String.Format(UIContent.ErrorDownloadFailed, sourceFileName, Tokens.Components.ProductNameEstimate), null);
                }
            }
            else
            {
                try
                {
                    // Null destination code or file name defaults to the source values, so the
                    // two-argument overload saves into the same job and file name locally.
                    if (destinationJobCode == null)
                    {
                        destinationJobCode = sourceJobCode;
                    }
                    if (destinationFileName == null)
                    {
                        destinationFileName = sourceFileName;
                    }

                    // Save the contents out to the expected job folder
                    string jobPath = BidBuildServerProxyUtility.GetJobFolder(destinationJobCode);

                    // create the directory if it doesn't exist
                    Directory.CreateDirectory(jobPath);

                    // the path to the completed file
                    string filePath = Path.Combine(jobPath, destinationFileName);

                    // save the contents to disk
                    File.WriteAllBytes(filePath, fileContents);

                    retValue = true;
                }
                catch (Exception ex)
                {
                    LogManager.Log(ex);

                    if (IsUserInteractionAllowed)
                    {
                        ErrorHandler.Instance.ShowError(UIContent.ErrorDownloadFailedTitle,
                            String.Format(UIContent.ErrorDownloadFailedCouldNotBeWritten, Tokens.Components.ProductNameEstimate, destinationFileName), null);
                    }
                }
            }

            return retValue;
        }

        public void UploadJobFile(string jobCode, string fileName)
        {
            // define the full path
            string jobPath = BidBuildServerProxyUtility.GetJobFolder(jobCode);

            try
            {
                // read local file
                byte[] fileContents = DataAccessManager.ReadFile(jobPath + "\\" + fileName);

                // if the file existed
                if (fileContents != null)
                {
                    // upload contents
                    RequestServerUtilityWork("UploadJobFileWork", ClientUID, jobCode, fileName, fileContents);

                    // release the contents
                    fileContents = null;
                    // A forced collection follows each upload to release the file buffer.
                    GC.Collect();
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
            }
        }

        /// <summary>
        /// Sync a folder so that is has equal content to the server
        /// </summary>
        /// <param name="serverRelativePath">The folder on the server</param>
        /// <param name="localRelativePath">The local folder, relative to the install path</param>
        /// <returns>Always true</returns>
        public bool SyncFolder(string serverRelativePath, string localRelativePath)
        {
            // Download the files from the server
            string[] relativeFilenames = (string[])this.RequestServerUtilityWork("GetFileListWork", serverRelativePath);
            // An empty server list leaves the local folder untouched, and no folder is created.
            // Local files that are not on the server are never deleted.
            if (relativeFilenames.Length > 0)
            {
                // calculate the local folder
                string localPath = AppConfiguration.Instance.InstallPath + localRelativePath;

                // create the directory if it doesn't exist
                if (!Directory.Exists(localPath))
                {
                    Directory.CreateDirectory(localPath);
                }

                foreach (string filename in relativeFilenames)
                {
                    // the paths to the local and remote copies of the file
                    string serverPath = Path.Combine(serverRelativePath, filename);
                    string localFilename = Path.Combine(localPath, filename);

                    // Only files that resolve inside the local folder are synced
                    if (!IsPathWithinFolder(localFilename, localPath))
                    {
                        continue;
                    }

                    // Create the directory if it doesn't exist for this file
                    // the file could be more then 1 directory deep
                    DataAccessManager.CreateParentDirectory(localFilename);

                    // See if we need to sync this file
                    bool syncFile = !File.Exists(localFilename);

                    if (!syncFile)
                    {
                        // Get the md5 hash from both the local and remote copies of the file
                        MD5 md5 = MD5.Create();

                        byte[] hashLocal;
                        using (FileStream stream = new FileStream(localFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            hashLocal = md5.ComputeHash(stream);
                        }

                        byte[] hashServer = (byte[])this.RequestServerUtilityWork("GetFileHashWork", serverPath);

                        // See if we need to sync the file
                        bool filesAreEqual = false;
                        // Hashes of different length count as different. Otherwise the bytes are
                        // compared until the first mismatch, and the files are equal only if every
                        // byte matched.
                        if (hashServer.Length == hashLocal.Length)
                        {
                            int i = 0;
                            while (i < hashServer.Length && hashServer[i] == hashLocal[i])
                            {
                                i++;
                            }

                            if (i == hashServer.Length)
                            {
                                // if we get here both arrays are the same, so both files are the same
                                filesAreEqual = true;
                            }
                        }
                        syncFile = !filesAreEqual;
                    }

                    // Download and save to the local file...
                    if (syncFile)
                    {
                        // The local copy is deleted before the download, so a failed download
                        // leaves no stale file behind.
                        File.Delete(localFilename);

                        // The file is different on the server, so download it and
                        // save it out
                        byte[] fileContents = (byte[])this.RequestServerUtilityWork("GetFileContentsWork", serverPath);
                        File.WriteAllBytes(localFilename, fileContents);
                    }
                }
            }

            return true;
        }

        private static bool IsPathWithinFolder(string path, string folder)
        {
            string fullFolder = Path.GetFullPath(folder);
            // A trailing separator is added so a sibling folder sharing the prefix, such as
            // "data2" against "data", does not match. The comparison ignores case, as Windows
            // paths do.
            if (!fullFolder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                fullFolder += Path.DirectorySeparatorChar;
            }
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Get the path that the AttachmentDataAccess should use to 
        /// upload/download file attachments
        /// </summary>
        /// <returns>the path to a server-accessible directory</returns>
        public string GetAttachmentsPath()
        {
            return (string)RequestServerUtilityWork("GetAttachmentsSharePathWork");
        }
        
        /// <summary>
        /// Returns wether or not the user opted to use attachments or file storage
        /// </summary>
        /// <returns>True if attachments has been enabled, false otherwise</returns>
        public bool GetAttachmentsEnabled()
        {
            return (bool)RequestServerUtilityWork("GetAttachmentsEnabledWork");
        }

        #endregion

        #region ILoggingOptionsProxy Members

        /// <summary>
        /// Cached logging options from one query to the next
        /// </summary>
        private ListDictionary mIsLoggingByKey = new ListDictionary();

        /// <summary>
        /// Get the current state of a logging option
        /// </summary>
        /// <param name="key">the logging option to get</param>
        /// <returns>true if logging is enabled for the option, false otherwise</returns>
        public bool IsLoggingEnabled(string key)
        {
            // Check for a cached copy before querying the server
            bool found;

            // The cache is read, filled and read again in three separate locks. The server call
            // happens outside any lock, so two threads can both query the server for the same key;
            // the later write wins.
            lock (mIsLoggingByKey.SyncRoot)
            {
                found = mIsLoggingByKey.Contains(key);
            }

            // When disconnected, nothing is fetched, and an uncached key falls back to
            // LogManager's local setting.
            if (!found && Connected)
            {
                // Get the value by hitting the server
                bool value = (bool)RequestServerUtilityWork("IsLoggingEnabledWork", key);

                lock (mIsLoggingByKey.SyncRoot)
                {
                    mIsLoggingByKey[key] = value;
                }
            }

            // Return cached copy
            lock (mIsLoggingByKey.SyncRoot)
            {
                bool logValue = mIsLoggingByKey.Contains(key) ? (bool)mIsLoggingByKey[key] : LogManager.IsLoggingEnabled(key);

                // For LogRequests, request logging is also turned on when the app setting is
                // exactly the lowercase string "true", whatever the server says. The key
                // comparison ignores case.
                if (String.Compare(key, "LogRequests", true) == 0)
                {
                    LogManager.IsRequestLoggingEnabled = logValue ||
                        ConfigurationManager.AppSettings[Tokens.EstimateAppSettingKeys.IsRequestLoggingEnabledKey] == "true";
                }

                return logValue;
            }
        }

        /// <summary>
        /// Clear the cached logging options
        /// </summary>
        public void ClearLoggingOptions()
        {
            // Clearing does not reset LogManager.IsRequestLoggingEnabled; that only changes on the
            // next LogRequests query.
            lock (mIsLoggingByKey.SyncRoot)
            {
                mIsLoggingByKey.Clear();
            }
        }

        #endregion

        #region IRemoteExecutionProxy Members

        private RemoteExecutionClient mRemoteExecutionClient = null;

        /// <summary>
        /// Execute a method on the server
        /// </summary>
        /// <param name="timeoutMilliseconds">the duration to wait if the method takes a long time (not implemented)</param>
        /// <param name="targetType">the type to search for methodName</param>
        /// <param name="staticMethodName">the name of the method to execute</param>
        /// <param name="serializableParameters">the arguments needed by staticMethodName</param>
        /// <returns>the return value of the method</returns>
        public object ExecuteMethodRemotely(int timeoutMilliseconds, Type targetType, string staticMethodName, params object[] serializableParameters)
        {
            // Delegates to the remote execution client registered as a consumer in
            // RegisterConsumers.
            return mRemoteExecutionClient.ExecuteMethodRemotely(timeoutMilliseconds, targetType, staticMethodName, serializableParameters);
        }

        #endregion

        #region IDatabaseServerProxy Members

        /// <summary>
        /// Get the MS SQL Server version this DatabaseServer is connected to
        /// </summary>
        /// <returns>the MS SQL Server version powering this DatabaseServer</returns>
        public MSSqlServerVersion GetSqlServerVersion()
        {
            return (MSSqlServerVersion)RequestDatabaseWorkInternal("GetSqlServerVersion");
        }

        /// <summary>
        /// Get the names of all the databases residing on this DatabaseServer
        /// </summary>
        /// <param name="dbServerPathOnly">(DATABASE WORK ONLY) if this is true only those databases with the
        /// same db server path as this DatabaseServer will be returned</param>
        /// <returns>a list containing the names of all databases on this DatabaseServer</returns>
        public string[] GetAllDatabaseNames(bool dbServerPathOnly)
        {
            return (string[])RequestDatabaseWorkInternal("GetAllDatabaseNames", dbServerPathOnly);
        }


        private bool mIsDatabaseConnectionAllowed = false;

        /// <summary>
        /// Determines if this client proxy is allowed to have an IDatabaseServerProxy (e.g. can have an open connection).
        /// This must be enabled for this to allow arbitrary work requests on the database
        /// </summary>
        public bool IsDatabaseConnectionAllowed
        {
            get { return mIsDatabaseConnectionAllowed; }
            // Callers toggle this to switch database work between local invocation and server
            // requests; the setting is read on every call.
            set { mIsDatabaseConnectionAllowed = value; }
        }

        /// <summary>
        /// Request a work request on the database server
        /// </summary>
        /// <param name="target">the target object for the work request</param>
        /// <param name="methodName">the name of the method to invoke</param>
        /// <param name="args">the arguments needed by methodName</param>
        /// <returns>the return value of the method</returns>
        public object RequestDatabaseWork(object target, string methodName, params object[] args)
        {
            if (IsDatabaseConnectionAllowed)
            {
                // Passing the DatabaseServer type means calling the singleton instance when
                // running locally. Other targets are invoked as given.
                if (typeof(DatabaseServer).Equals(target))
                {
                    target = DatabaseServer.Instance;
                }
                
                // Invoke service locally since this client is a server and we have a db connection
                return new WorkRequest(target, methodName, null, null, args).Invoke();
            }
            else
            {
                // The remote path sends the target unchanged, so a type target is resolved on the
                // server side.
                Request request = new Request(ClientUID, "DatabaseServerWorkRequest", true,
                    null, new Guid[] { ClientUID }, null, null);
                request.Data = new WorkRequest(target, methodName, null, null, args);

                return Send(request, false);
            }
        }


        /// <summary>
        /// Upgrades the template job database to the current schema version
        /// of this version of estimate.
        /// </summary>
        public void UpgradeTemplateJob()
        {
            RequestDatabaseWorkInternal("UpgradeTemplateJob");
        }

        /// <summary>
        /// Detaches all of the user's databases from the database server.
        /// </summary>
        public bool DetachAllDatabases()
        {
            return (bool)RequestDatabaseWorkInternal("DetachAllDatabases");
        }

        /// <summary>
        /// Detaches the specified database from the database server.
        /// </summary>
        /// <param name="databaseName">The database to detach</param>
        /// <returns>Flag indicating whether or not the database was successfully detached.</returns>
        public bool DetachDatabase(string databaseName)
        {
            return (bool)RequestDatabaseWorkInternal("DetachDatabase", databaseName);
        }

        public bool ValidateDatabaseAccess()
        {
            return (bool)RequestDatabaseWorkInternal("ValidateDatabaseAccess");
        }

        /// <summary>
        /// Removes the directory for the specified job code from the filesystem.
        /// </summary>
        /// <param name="jobCode">The job Guid. Does not include temp prefix or the leading '\'</param>
        /// <param name="isTemp">Flag indicating whether or not this is a temp job. This must be set correctly or the directory will not be removed.</param>
        public void RemoveJobDirectory(string jobCode, bool isTemp)
        {
            RequestDatabaseWorkInternal("RemoveJobDirectory", jobCode, isTemp);
        }

        /// <summary>
        /// Writes the folder directory to a byte array and closes the file.
        /// </summary>        
        /// <param name="jobCode">The name of the job or template folder.</param>  
        /// <param name="destFilePath">The destination file for the zip.</param>        
        /// <param name="properties">The properties for the job.</param>
        /// <param name="jobArchiveType">The archiving options (e.g. RevisePriced, CopyUnpriced...)</param>
        /// <param name="includeAttachments">Flag indicating whether or not attached files should be included in the zip.</param>
        /// <param name="isTempJob">Flag indicating whether or not this is a temp job.</param>              
        public byte[] ZipJobFolder(string jobCode, string destFilePath, Hashtable properties, JobArchiveType jobArchiveType, bool includeAttachments, bool includeTimesheets, bool isTempJob)
        {
            // A null destination path is sent as an empty string.
            return (byte[])RequestDatabaseWorkInternal("ZipJobFolder", jobCode, destFilePath ?? String.Empty, properties, jobArchiveType, includeAttachments, includeTimesheets, isTempJob);
        }

        /// <summary>
        /// Attaches the specified database to the database server.
        /// </summary>
        /// <param name="databaseName">The database to be attached.</param>      
        /// <returns>Flag indicating whether or not the database was successfully attached.</returns>       
        public bool AttachDatabase(string databaseName, bool isTempDatabase)
        {
            return (bool)RequestDatabaseWorkInternal("AttachDatabase", databaseName, isTempDatabase);
        }

        /// <summary>
        ///  Determines if the specified database is attached or not.
        /// </summary>
        /// <param name="databaseName">The database to verify.</param>
        /// <returns>Flag indicating whether or not the database is attached.</returns>        
        public bool IsDatabaseAttached(string databaseName)
        {
            return (bool)RequestDatabaseWorkInternal("IsDatabaseAttached", databaseName);
        }

        public void RemovePhysicalDatabase(string databaseName, bool isTempDatabase)
        {
            RequestDatabaseWorkInternal("RemovePhysicalDatabase", databaseName, isTempDatabase);
        }

        /// <summary>
        /// Creates a template database with no tables.
        /// </summary>
        public bool CreateTemplateDatabase(string databaseName)
        {
            return (bool)RequestDatabaseWorkInternal("CreateTemplateDatabase", databaseName);
        }


        /// <summary>
        /// Creates a blank database using the specified databaseName;
        /// </summary>
        /// <param name="databaseName">The name of the database to create.</param>
        /// <returns>0 on success, otherwise the SQL error code</returns>
        public int CreateDatabase(string databaseName)
        {
            return (int)RequestDatabaseWorkInternal("CreateDatabase", databaseName);
        }

        /// <summary>
        /// Converts a byte array to a file stream and extracts the directory.
        /// </summary>
        public Hashtable UnzipJobFolder(byte[] buffer, string newCode, bool isTempOnly, bool includeAttachments)
        {
            return (Hashtable)RequestDatabaseWorkInternal("UnzipJobFolder", buffer, newCode, isTempOnly, includeAttachments);
        }

        #endregion

        #region IBidBuildDatabaseManagementProxy Members
        
        /// <summary>
        /// Zips the bidbuild data folder ("/data/bidbuild/")
        /// </summary>
        /// <returns>a byte array containing the zipped data</returns>
        public byte[] ZipBidBuildFolder()
        {
            return (byte[])RequestDatabaseWorkInternal("ZipBidBuildFolder");
        }

        /// <summary>
        /// Unzip the bid build folder from a zip file, which contains the entire startup and customer folders
        /// </summary>
        /// <param name="zipBytes">the zip file as a byte array</param>
        /// <returns>the root-level file extraction path</returns>
        public string UnzipBidBuildFolder(byte[] zipBytes)
        {
            return (string)RequestDatabaseWorkInternal("UnzipBidBuildFolder", zipBytes);
        }

        /// <summary>
        /// Copy a job folder from the source location to the output location
        /// </summary>
        /// <param name="sourceJobCode">the job code of the input job to copy</param>
        /// <param name="destinationJobCode">the job code of the output job location</param>
        /// <returns>true if the copy was succesful, false otherwise</returns>
        public bool CopyJobFolder(string sourceJobCode, string destinationJobCode)
        {
            return (bool)RequestDatabaseWorkInternal("CopyJobFolder", sourceJobCode, destinationJobCode);
        }

        /// <summary>
        /// Copy the indicated job folder and keep it in quarantine
        /// </summary>
        /// <param name="code">the jobCode to backup</param>
        public void BackupJobFolder(string code)
        {
            RequestDatabaseWorkInternal("BackupJobFolder", code);
        }

        /// <summary>
        /// Restore the indicated job folder from quarantine
        /// </summary>
        /// <param name="code">the jobCode to restore</param>
        public void RestoreJobFolder(string code)
        {
            RequestDatabaseWorkInternal("RestoreJobFolder", code);
        }

        /// <summary>
        /// Remove the specified job folder backup from quarantine
        /// </summary>
        /// <param name="jobCode">the job code</param>
        public void RemoveJobFolderBackup(string jobCode)
        {
            RequestDatabaseWorkInternal("RemoveJobFolderBackup", jobCode);
        }

        /// <summary>
        /// Check to see if the indicated job is a store database attachment, or a stored block workbook job
        /// </summary>
        /// <param name="code">the job code to check</param>
        /// <returns>true if this is a knowledge resources job, false otherwise</returns>
        public bool IsStorehouseJob(string code)
        {
            return (bool)RequestDatabaseWorkInternal("IsStorehouseJob", code);
        }

        /// <summary>
        /// Wake all recently worked on jobs
        /// </summary>
        public void WakeRecentJobs()
        {
            RequestDatabaseWorkInternal("WakeRecentJobs");
        }

        #endregion
        #endregion
    }
}
