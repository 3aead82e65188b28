using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.DataAccess;

namespace TalvoNix.NetworkServices.BidBuild.Common
{
	/// <summary>
	/// A wrapper around a server proxy object that gives access to various methods useful for a BidBuild server proxy
	/// </summary>
	public class BidBuildServerProxyUtility : BaseRequestConsumer
	{
		#region Constants
		const int GuidChunkSize = 250;
		/// <summary>
		/// The server utility work requests are sometimes chunked, which means a chunk of
		/// newly allocated Guids are only valid on that server for a certain time frame.  That
		/// time frame is defined by the mWorkRequestGuidCleanupThread, which cleans up Guids
		/// after a certain time interval.  This time interval value should be great enough that
		/// the chunk of newly-allocated Guids last a long time, but not so long that Guids aren't
		/// cleaning up properly.
		/// </summary>
		static readonly TimeSpan CleanWorkRequestGuidsInterval = new TimeSpan(3 * 24, 0, 0);
		#endregion Constants

		#region Singleton
		static BidBuildServerProxyUtility mInstance;

		/// <summary>
		/// The singleton access point.
		/// </summary>
		/// <remarks><see cref="Initialize"/> must be called first.</remarks>
		public static BidBuildServerProxyUtility Instance { get { return mInstance; } }
		#endregion Singleton

		#region Variables
		/// <summary>
		/// The interface to the server proxy.
		/// </summary>
		static IBidBuildServerProxy mServerProxy;
		/// <summary>
		/// The key is a SingleUseData.UID Guid and the value is the last DateTime requested.
		/// This is used to clean up old Guids stored in mServerGuidLockObject to limit
		/// the number of available Guids and keep the memory usage low.
		/// </summary>
		static Hashtable mServerGuidRequestTimes = new Hashtable();
		/// <summary>
		/// The locker for mServerGuids.
		/// </summary>
		static object mServerGuidLockObject = new object();
		/// <summary>
		/// The server Guids that have been allocated to clients.
		/// The key is a SingleUseData.UID.  The value is a Dictionary of Job Uid Guids to Guid Lists.
		/// </summary>
		static Dictionary<Guid,Dictionary<Guid,List<Guid>>> mServerGuids = new Dictionary<Guid,Dictionary<Guid,List<Guid>>>();
		/// <summary>
		/// Current locks on arbitrary tasks.
		/// </summary>
		static Hashtable mTaskLockInfos = new Hashtable();
		/// <summary>
		/// Current locks on jobs.
		/// </summary>
		static Hashtable mJobLockInfos = new Hashtable();
		/// <summary>
		/// Indicates if a workbook is dirty, and conversely if a client needs to download the latest
		/// job database to get changes from other clients.
		/// </summary>
		static Hashtable mWorkbookDirtyFlags = new Hashtable();
		/// <summary>
		/// This is a thread that cleans up the Guids that have been provided to clients
		/// for use in creating temporary database objects.
		/// </summary>
		static Thread mWorkRequestGuidCleanupThread;
		#endregion Variables

		#region Properties
		#endregion Properties

		#region Events
		/// <summary>
		/// Notifies listeners that blocking consumers are being queried.
		/// </summary>
		public static event CheckForConnectedConsumersHandler AreConsumersConnected;
		/// <summary>
		/// A delegate for <see cref="AreConsumersConnected"/>.
		/// </summary>
		public delegate int CheckForConnectedConsumersHandler(string requestType);
		/// <summary>
		/// Notifies listeners that a specific consumer is being queried.
		/// </summary>
		public static event CheckForConnectedConsumerHandler IsConsumerConnected;
		/// <summary>
		/// A delegate for <see cref="IsConsumerConnected"/>.
		/// </summary>
		public delegate bool CheckForConnectedConsumerHandler(Guid clientUid);
		/// <summary>
		/// Notifies listeners that the users for a job are being requested.
		/// </summary>
		public static event GetJobUsersHandler GetJobUsers;
		/// <summary>
		/// A delegate for <see cref="GetJobUsers"/>.
		/// </summary>
		public delegate NetworkUserInfo[] GetJobUsersHandler(Guid jobUid);
		/// <summary>
		/// Notifies listeners that the temp status of a job is being requested.
		/// </summary>
		public static event IsTempJobHandler IsTempJob;
		/// <summary>
		/// A delegate for <see cref="IsTempJob"/>.
		/// </summary>
		public delegate bool IsTempJobHandler(string jobCode);
		#endregion Events

		#region Methods
		#region Public Methods
		/// <summary>
		/// Initializes this singleton class.
		/// </summary>
		public static void Initialize(IBidBuildServerProxy serverProxy)
		{
			if (mInstance == null)
			{
				mServerProxy = serverProxy;
				mInstance = new BidBuildServerProxyUtility();
			}
		}
		#endregion Public Methods

		#region Protected Methods
		/// <summary>
		/// Initializes a new instance of the <see cref="BidBuildServerProxyUtility"/> class.
		/// </summary>
		BidBuildServerProxyUtility()
			: base(ThreadingModel.MultipleThreads)
		{
		}

		#region BaseRequestConsumer Implementation
		/// <summary>
		/// Returns the types of requests that this consumer can consume.
		/// </summary>
		/// <returns>A string array of request types that this consumer implementation can consume.</returns>
		public override string[] GetTypesConsumed()
		{
			return new string[] { "ServerUtilityWorkRequest", "UnregisterRemoteConsumerNotification" };
		}

		/// <summary>
		/// Handles a single request and returns the appropriate repsonse.
		/// </summary>
		/// <param name="request">The request to process.</param>
		/// <param name="response">The response to return.  Set to null if no response is needed.</param>
		/// <param name="result">The result from processing the request.</param>
		/// <returns><c>true</c> if a response is needed, <c>false</c> if no response is needed.</returns>
		protected override bool ProcessRequest(IRequest request, out IRequest response, out object result)
		{
			result = null;
			response = null;

			if (request.Type == "ServerUtilityWorkRequest")
			{
				response = request.CreateResponse("ServerUtilityWorkResponse");
				WorkRequest lookup = (WorkRequest)request.Data;
				response.Data = lookup.Invoke();
			}
			else if (request.Type == "UnregisterRemoteConsumerNotification")
			{
				NetworkUserInfo netUserInfo = request.Data as NetworkUserInfo;
				if (netUserInfo != null)
				{
					DropUser(netUserInfo);
				}
			}

			return true;
		}
		#endregion BaseRequestConsumer Implementation
		#endregion Protected Methods

		#region Work Request Methods
		/// <summary>
		/// Gets the job folder path for a job on the server.
		/// </summary>
		/// <param name="jobCode">The job code of the job.</param>
		/// <returns>The full path to the folder of the job specified, or <c>null</c> if there was a problem determining the path.</returns>
		public static string GetJobFolder(string jobCode)
		{
			string search = AppConfiguration.Instance.InstallPath + @"Jobs\";
			var isTemp = GetIsTempJob(jobCode);
			return isTemp
				? $@"{search}{DatabaseServer.FolderNameTempDatabases}\{jobCode}\"
				: $@"{search}{jobCode}\";
		}

		/// <summary>
		/// Gets the database reference that points to the specified job.
		/// </summary>
		/// <param name="jobCode">The job code of the job to point to.</param>
		/// <returns>The <see cref="JobDatabaseReference"/> object.</returns>
		public static JobDatabaseReference GetJobDatabaseReference(string jobCode)
		{
			var isTemp = GetIsTempJob(jobCode);
			return DatabaseServer.Instance.GetJobDatabaseReference(jobCode, isTemp);
		}

		/// <summary>
		/// Gets if a given job is a temporary job.
		/// </summary>
		/// <param name="jobCode">The job to check if it is temporary.</param>
		/// <returns><c>true</c> if the job is temporary, <c>false</c> if it is not.</returns>
		public static bool GetIsTempJob(string jobCode)
		{
			var isTemp = false;
			if (IsTempJob != null)
			{
				isTemp = IsTempJob.Invoke(jobCode);
			}
			return isTemp;
		}

		/// <summary>
		/// Gets the version of the server.
		/// </summary>
		/// <returns>The version of the server.</returns>
		public static string GetVersionWork()
		{
			return AppConfiguration.DisplayVersionExtended;
		}

		/// <summary>
		/// Gets the specified server configuration.
		/// </summary>
		/// <returns>A ServerConfiguration object or null if the server configuraiton does not exist.</returns>
		public static ServerConfiguration GetServerConfigurationWork()
		{
			return new ServerConfiguration(
				AppConfiguration.Instance.SecurityDomain,
				AppConfiguration.Instance.UseRoles,
				AppConfiguration.Instance.UsersGroup,
				AppConfiguration.Instance.AdminsGroup,
				AppConfiguration.Instance.JobDeletersGroup,
				AppConfiguration.Instance.ForceSaveIntervalMinutes,
				AppConfiguration.Instance.LongRunningRequestLogThresholdSeconds,
				AppConfiguration.Instance.CustomSupportPhoneNumber,
				AppConfiguration.Instance.IsolateUserCaches,
				AppConfiguration.Instance.DefaultArchiveFormat,
				AppConfiguration.Instance.SpreadsheetApplication);
		}

		/// <summary>
		/// Determines whether there are any consumers connected that can handle the specified request type.
		/// </summary>
		/// <param name="requestType">The request to check for.</param>
		/// <returns>The number of consumers connected that can handle the request specified.</returns>
		public static int CheckForConnectedConsumersWork(string requestType)
		{
			// The event isn't wired up if the server is remoting instead of running on the same machine
			if (AreConsumersConnected == null)
			{
				return 0;
			}

			return AreConsumersConnected.Invoke(requestType);
		}

		/// <summary>
		/// Determines whether a given consumer is connected.
		/// </summary>
		/// <param name="clientUid">The client to check for.</param>
		/// <returns><c>true</c> if the client is connected, <c>false</c> if the client is not connected or this function is not supported.</returns>
		public static bool CheckForConnectedConsumerWork(Guid clientUid)
		{
			return IsConsumerConnected?.Invoke(clientUid) ?? false;
		}

		/// <summary>
		/// Requests a general lock to perform a given task.
		/// </summary>
		/// <param name="requestedLockInfo">The task lock information.</param>
		/// <returns><c>null</c> if the lock was obtained, a string containing the information on the lock that is preventing the task from running.</returns>
		public static string RequestTaskLockWork(LockInfo requestedLockInfo)
		{
			string reasonOperationIsLocked = null;
			var disconnectedClient = Guid.Empty;
			lock (mTaskLockInfos.SyncRoot)
			{
				LockInfo existingLockInfo = (LockInfo)mTaskLockInfos[requestedLockInfo.Key];
				if (existingLockInfo != null
					&& existingLockInfo.ClientUID != requestedLockInfo.ClientUID)
				{
					reasonOperationIsLocked = existingLockInfo.User.ToString();
					disconnectedClient = existingLockInfo.ClientUID;
				}
				else
				{
					if (existingLockInfo == null)
					{
						mTaskLockInfos.Add(requestedLockInfo.Key, requestedLockInfo);
					}
				}
			}

			if (disconnectedClient != Guid.Empty)
			{
				// Don't call DropDisconnectedConsumer inside a lock
				mServerProxy.DropDisconnectedConsumer(disconnectedClient, requestedLockInfo.ToString());
			}

			return reasonOperationIsLocked;
		}

		/// <summary>
		/// Releases the lock on a job.
		/// </summary>
		/// <param name="unlockInfo">The task lock information.</param>
		public static void UnlockTaskWork(LockInfo unlockInfo)
		{
			lock (mTaskLockInfos.SyncRoot)
			{
				LockInfo existingLockInfo = (LockInfo)mTaskLockInfos[unlockInfo.Key];
				if (existingLockInfo != null
					&& existingLockInfo.ClientUID == unlockInfo.ClientUID)
				{
					mTaskLockInfos.Remove(unlockInfo.Key);
				}
			}
		}

		/// <summary>
		/// Gets the users currently in the given job.
		/// </summary>
		/// <param name="jobUid">The job to check for users in.</param>
		/// <param name="reasonToDropDisconnectedUsers">The reason to place in the drop users log.</param>
		/// <returns>An array of <see cref="NetworkUserInfo"/> objects that represent the users in the specified job.</returns>
		public static NetworkUserInfo[] GetUsersInJobWork(Guid jobUid, string reasonToDropDisconnectedUsers)
		{
			// Drop any disconnected before getting the list
			mServerProxy.DropDisconnectedConsumers(jobUid, reasonToDropDisconnectedUsers);
			NetworkUserInfo[] users = null;
			if (GetJobUsers != null)
			{
				users = GetJobUsers(jobUid);
			}

			return users;
		}

		/// <summary>
		/// Requests a job lock.
		/// </summary>
		/// <param name="requestedLockInfo">The job lock information.</param>
		/// <returns><c>null</c> if the lock was obtained, a string containing the information the user of the job that has locked the job.</returns>
		public static string RequestJobLockWork(JobLockInfo requestedLockInfo)
		{
			// Drop the disconnected consumers of this job
			mServerProxy.DropDisconnectedConsumers(requestedLockInfo.JobUID, requestedLockInfo.ToString());

			var disconnectedClient = Guid.Empty;
			string bidUsers = null;
			lock (mJobLockInfos.SyncRoot)
			{
				// See if this is already locked
				JobLockInfo existingLockInfo = (JobLockInfo)mJobLockInfos[requestedLockInfo.Key];
				if (existingLockInfo != null)
				{
					// Is this our lock already?
					if (existingLockInfo.ClientUID == requestedLockInfo.ClientUID)
					{
						// yes, so add one to the counter and fall through
						existingLockInfo.Counter++;
					}
					else
					{
						// someone else has obtained this lock in the time since the last check
						bidUsers = existingLockInfo.ToString();
						disconnectedClient = existingLockInfo.ClientUID;
					}
				}
				else
				{
					// Not locked by anybody, so grab it
					NetworkUserInfo[] users = GetUsersInJobWork(requestedLockInfo.JobUID, requestedLockInfo.ToString());

					// Check for these conditions that allow for the job to be
					// locked by this client:
					// 1. There are no users in the job
					// 2. There is 1 user in the job and the user is the same as requestedLockInfo.User
					if (users == null
						|| users.Length == 0
						|| (users.Length == 1
						&& users[0].ClientUID == requestedLockInfo.ClientUID))
					{
						mJobLockInfos.Add(requestedLockInfo.Key, requestedLockInfo);
					}
					else
					{
						// At least one other user has the job, so return the list
						bidUsers = FormatBidUsers(users, requestedLockInfo.User);
					}
				}
			}

			if (disconnectedClient != Guid.Empty)
			{
				// Don't call DropDisconnectedConsumer inside a lock
				mServerProxy.DropDisconnectedConsumer(disconnectedClient, requestedLockInfo.ToString());
			}

			return bidUsers;
		}

		/// <summary>
		/// Checks to see if a job is locked.
		/// </summary>
		/// <param name="info">The job information.</param>
		/// <returns>A string containing job lock information, or <c>null</c> if the job is not locked.</returns>
		public static string IsJobLockedWork(JobLockInfo info)
		{
			var disconnectedClient = Guid.Empty;
			string reasonOperationIsLocked = null;
			lock (mJobLockInfos.SyncRoot)
			{
				// Look up this consumer
				JobLockInfo existingLockInfo = (JobLockInfo)mJobLockInfos[info.Key];
				if (existingLockInfo != null
					&& existingLockInfo.ClientUID != info.ClientUID)
				{
					reasonOperationIsLocked = existingLockInfo.ToString();
					disconnectedClient = existingLockInfo.ClientUID;
				}
			}

			if (disconnectedClient != Guid.Empty)
			{
				// Don't call DropDisconnectedConsumer inside a lock
				mServerProxy.DropDisconnectedConsumer(disconnectedClient, info.ToString());
			}

			return reasonOperationIsLocked;
		}

		/// <summary>
		/// Query to see if a job is locked for internal upgrade.
		/// </summary>
		/// <param name="info">The job information.</param>
		/// <returns>Returns true if a job is locked for internal upgrade by another user.</returns>
		public static bool IsJobLockedForInternalUpgradeWork(JobLockInfo info)
		{
			var disconnectedClient = Guid.Empty;
			var isLockedForInternalUpgrade = false;
			lock (mJobLockInfos.SyncRoot)
			{
				// Look up this consumer
				if (mJobLockInfos[info.Key] is JobLockInfo existingLockInfo
					&& existingLockInfo.ClientUID != info.ClientUID
					&& existingLockInfo.IsInternalUpgrade)
				{
					isLockedForInternalUpgrade = true;
					disconnectedClient = existingLockInfo.ClientUID;
				}
			}

			if (disconnectedClient != Guid.Empty)
			{
				// Don't call DropDisconnectedConsumer inside a lock
				mServerProxy.DropDisconnectedConsumer(disconnectedClient, info.ToString());
			}

			return isLockedForInternalUpgrade;
		}

		/// <summary>
		/// Gets job codes of jobs currently locked for internal upgrade.
		/// </summary>
		/// <returns>Returns an array of job codes currently locked for internal upgrade.</returns>
		public static string[] GetJobCodesLockedForInternalUpgrade()
		{
			lock (mJobLockInfos.SyncRoot)
			{
				return mJobLockInfos.Values
					.OfType<JobLockInfo>()
					.Where(info => info.IsInternalUpgrade)
					.Select(info => info.JobCode)
					.ToArray();
			}
		}

		/// <summary>
		/// Query to see if a job has a lock.
		/// </summary>
		/// <param name="info">The job information.</param>
		/// <returns>Returns true if another user has a lock on a job.</returns>
		public static bool HasJobLockWork(JobLockInfo info)
		{
			// Look up this consumer
			bool hasLock = false;
			lock (mJobLockInfos.SyncRoot)
			{
				JobLockInfo existingLockInfo = (JobLockInfo)mJobLockInfos[info.Key];
				if (existingLockInfo != null
					&& existingLockInfo.ClientUID == info.ClientUID)
				{
					hasLock = true;
				}
			}
			return hasLock;
		}

		/// <summary>
		/// Releases the lock on a job.
		/// </summary>
		/// <param name="unlockInfo">The job lock information.</param>
		public static void UnlockJobWork(JobLockInfo unlockInfo)
		{
			lock (mJobLockInfos.SyncRoot)
			{
				JobLockInfo existingLockInfo = (JobLockInfo)mJobLockInfos[unlockInfo.Key];
				if (existingLockInfo != null
					&& existingLockInfo.ClientUID == unlockInfo.ClientUID)
				{
					existingLockInfo.Counter--;
					if (existingLockInfo.Counter == 0)
					{
						mJobLockInfos.Remove(unlockInfo.Key);
					}
				}
			}
		}

		/// <summary>
		/// Gets the time from the server machine.
		/// </summary>
		/// <returns>A <see cref="DateTime"/> object representing the local time on the server machine.</returns>
		public static DateTime GetTimeWork()
		{
			return DateTime.Now;
		}

		/// <summary>
		/// Gets the UTC time from the server machine.
		/// </summary>
		/// <returns>A <see cref="DateTime"/> object representing the UTC time on the server machine.</returns>
		public static DateTime GetUtcTimeWork()
		{
			return DateTime.UtcNow;
		}

		/// <summary>
		/// Gets the UTC date from the server machine.
		/// </summary>
		/// <returns>A <see cref="DateTime"/> object representing the UTC date on the server machine.</returns>
		public static DateTime GetUtcDateWork()
		{
			return DateTime.UtcNow.Date;
		}

		/// <summary>
		/// Gets the server machine's local time zone information.
		/// </summary>
		public static TimeZone GetTimeZoneWork()
		{
			return TimeZone.CurrentTimeZone;
		}
		#endregion Work Request Methods

		#region Work Request Guid Provider
		/// <summary>
		/// Starts the thread that cleans up Guids that have been provided to clients
		/// for use in creating temporary database objects.
		/// </summary>
		public static void StartWorkRequestGuidCleanupThread()
		{
			mWorkRequestGuidCleanupThread = new Thread(CleanServerGuidsThreadProc);
			mWorkRequestGuidCleanupThread.IsBackground = true;
			mWorkRequestGuidCleanupThread.Name = "Work Request Guid Cleanup Thread";
			mWorkRequestGuidCleanupThread.Priority = ThreadPriority.BelowNormal;
			mWorkRequestGuidCleanupThread.Start();
		}

		/// <summary>
		/// A thread that cleans up Guids that have been provided to clients
		/// for use in creating temporary database objects.
		/// </summary>
		static void CleanServerGuidsThreadProc()
		{
			while (true)
			{
				Thread.Sleep(CleanWorkRequestGuidsInterval);
				try
				{
					var serverGuidsToRemove = new ArrayList();
					lock (mServerGuidRequestTimes.SyncRoot)
					{
						foreach (DictionaryEntry de in mServerGuidRequestTimes)
						{
							Guid serverGuid = (Guid)de.Key;
							DateTime requestTime = (DateTime)de.Value;
							DateTime now = DateTime.Now;
							TimeSpan span = now.Subtract(requestTime);
							if (span > CleanWorkRequestGuidsInterval)
							{
								serverGuidsToRemove.Add(serverGuid);
							}
						}
						foreach (Guid serverGuid in serverGuidsToRemove)
						{
							mServerGuidRequestTimes.Remove(serverGuid);
						}
					}
					// As a slight optimizaton we only lock if we have guids to cleanup
					if (serverGuidsToRemove.Count > 0)
					{
						lock (mServerGuidLockObject)
						{
							foreach (Guid serverGuid in serverGuidsToRemove)
							{
								mServerGuids.Remove(serverGuid);
							}
						}
					}
				}
				catch (Exception ex)
				{
					LogManager.Log(ex);
				}
			}
		}

		/// <summary>
		/// Gets the Guids needed to satisfy a work request.
		/// The Guids are cached per request on the server so that if the internet connection
		/// is intermittent the Guids will be returned consistently.
		/// </summary>
		/// <param name="requestUid">The Guid of the request.</param>
		/// <param name="index">The index to start returning Guids from.</param>
		/// <param name="jobUid">The uid of the job.</param>
		/// <returns>An array of Guids.</returns>
		public static Guid[] GetGuidsForWorkRequest(Guid requestUid, int index, Guid jobUid)
		{
			// Update the last time this Guid was requested
			lock (mServerGuidRequestTimes.SyncRoot)
			{
				mServerGuidRequestTimes[requestUid] = DateTime.Now;
			}

			// Guids are locked outside of the loops in the event that the Guids are lost due
			// to a cacheing of the Guids on either the client or the server, we wouldn't have
			// duplicates (at least on the server).  It doesn't matter if the client still thinks
			// it has a cache.
			lock (mServerGuidLockObject)
			{
				List<Guid> result = null;
				if (mServerGuids.TryGetValue(requestUid, out var jobUidDict))
				{
					jobUidDict.TryGetValue(jobUid, out result);
				}
				else
				{
					jobUidDict = new Dictionary<Guid,List<Guid>>();
					mServerGuids.Add(requestUid, jobUidDict);
				}

				// If we don't have a list for the job, create a new one.
				if (result == null)
				{
					result = new List<Guid>();
					jobUidDict.Add(jobUid, result);
				}

				// The index is where the client is currently, so if the index is out of range
				// the client doesn't need those Guids anymore.  Unless
				// they are requested again, in which case this value will be incorrect and the same
				// Guids will be handed out again.  Cleanup periodically removes not requested Guids.
				if (index < result.Count)
				{
					// don't return fewer than GuidChunkSize or the client will come back for
					// more too soon and the Guids will become stale
					while (result.Count - index < GuidChunkSize)
					{
						result.Add(Guid.NewGuid());
					}
					return result.GetRange(index, GuidChunkSize).ToArray();
				}
				var guids = new Guid[GuidChunkSize];
				for (int i = 0; i < GuidChunkSize; i++)
				{
					guids[i] = Guid.NewGuid();
				}
				result.AddRange(guids);

				return guids;
			}
		}
		#endregion Work Request Guid Provider

		#region Remote File Methods
		/// <summary>
		/// Returns true if the workbook is dirty.
		/// </summary>
		/// <returns>A bool indicating whether the workbook is dirty.</returns>
		public static bool IsWorkbookDirtyWork(string jobCode, Guid clientUid)
		{
			bool dirty = true;
			string workbookKey = CreateWorkbookKey(jobCode, clientUid);
			lock (mWorkbookDirtyFlags.SyncRoot)
			{
				if (mWorkbookDirtyFlags.Contains(workbookKey))
				{
					dirty = (bool)mWorkbookDirtyFlags[workbookKey];
				}
			}

			return dirty;
		}

		/// <summary>
		/// Returns a value indicating if a job file exists in a job's database.
		/// </summary>
		/// <param name="jobCode"> Code of the job to check.</param>
		/// <param name="fileName">The file name to check.</param>
		/// <returns>Bool value indicating if the file exists.</returns>
		public static bool JobFileExistsWork(string jobCode, string fileName)
		{
			FileReference fileReference = GetFileReference(jobCode, fileName);
			return fileReference.Exists;
		}

		/// <summary>
		/// Returns an array of bytes containing the file contents of the file specified.
		/// </summary>
		/// <param name="clientUid">The client uid.</param>
		/// <param name="jobCode"> Code of the job to grab.</param>
		/// <param name="fileName">The file name to fetch from the database.</param>
		/// <returns>An array of bytes containing the file contents.</returns>
		public static byte[] DownloadJobFileWork(Guid clientUid, string jobCode, string fileName)
		{
			byte[] fileBytes = null;
			try
			{
				// Download the file
				using (var file = GetFileReference(jobCode, fileName).OpenRead())
				using (var fileMemoryStream = new MemoryStream())
				{
					file.CopyTo(fileMemoryStream);
					fileBytes = fileMemoryStream.ToArray();
				}

				// If this is a spreadsheet file, mark the workbook as not dirty
				if (Path.GetExtension(fileName.ToLower()).StartsWith(".xls"))
				{
					string workbookKey = CreateWorkbookKey(jobCode, clientUid);
					lock (mWorkbookDirtyFlags.SyncRoot)
					{
						mWorkbookDirtyFlags[workbookKey] = false;
					}
				}
			}
			catch (Exception ex)
			{
				LogManager.Log(ex);
			}

			return fileBytes;
		}

		static FileReference GetFileReference(string jobCode, string fileName)
		{
			return GetJobDatabaseReference(jobCode).GetJobFileReference(fileName);
		}

		/// <summary>
		/// Returns an array of known file names in the install path folder.
		/// </summary>
		/// <param name="folderRelativePath">The relative path to the folder to get the file list for.</param>
		/// <returns>An array of file names.</returns>
		public static string[] GetFileListWork(string folderRelativePath)
		{
			string folderPath = GetInstallFilePath(folderRelativePath);
			if (!folderPath.EndsWith(@"\"))
			{
				folderPath += @"\";
			}

			List<string> files = new List<string>();
			if (Directory.Exists(folderPath))
			{
				foreach (string file in
					Directory.GetFiles(folderPath, "*", SearchOption.AllDirectories))
				{
					// Note that we are removing the install path here so that callers only need
					// the app relative file paths (e.g. .\StandardDataSchema.bod and not c:\program files\...\StandardDataSchema.bod)
					files.Add(file.Substring(folderPath.Length));
				}
			}
			files.Sort();

			// Can't use System.IO.File in a WebService so we marshall the string array for
			// the web service consumer to recreate a remote file if necessary
			string[] fileArray = new string[files.Count];
			for (int fileCount = 0; fileCount < files.Count; ++fileCount)
			{
				fileArray[fileCount] = files[fileCount];
			}

			return fileArray;
		}

		/// <summary>
		/// Returns a <see cref="FileInfo"/> object for the specified file in the install path folder.
		/// </summary>
		/// <param name="relativePath">The file name.  (App relative path.)</param>
		/// <returns>A <see cref="FileInfo"/> object.</returns>
		public static FileInfo GetFileInfoWork(string relativePath)
		{
			return new FileInfo(GetInstallFilePath(relativePath));
		}

		/// <summary>
		/// Returns an MD5 hash for the specified file in the install path folder.
		/// </summary>
		/// <param name="relativePath">The file name.  (App relative path.)</param>
		/// <returns>An MD5 hash of the file.</returns>
		public static byte[] GetFileHashWork(string relativePath)
		{
			byte[] hash = null;

			try
			{
				string filePath = GetInstallFilePath(relativePath);
				MD5 md5 = MD5.Create();
				using (FileStream fileStream = new FileStream(filePath,
					FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					hash = md5.ComputeHash(fileStream);
				}
			}
			catch (Exception ex)
			{
				LogManager.Log(ex);
			}

			return hash;
		}

		/// <summary>
		/// Returns an array of bytes containing the file contents of the specified file in the install path folder.
		/// </summary>
		/// <param name="relativePath">The file name.  (App relative path.)</param>
		/// <returns>An array of bytes containing the file contents.</returns>
		public static byte[] GetFileContentsWork(string relativePath)
		{
			byte[] result = null;
			try
			{
				result = DataAccessManager.ReadFile(GetInstallFilePath(relativePath));
			}
			catch (Exception ex)
			{
				LogManager.Log(ex);
			}

			return result;
		}

		/// <summary>
		/// Uploads a file from the client to the server using the specified client uid, job code,
		/// and file name.
		/// </summary>
		/// <param name="clientUid">The unique identifier of the client.</param>
		/// <param name="jobCode">The unique identifier of the job.</param>
		/// <param name="fileName">The file to store the data in.</param>
		/// <param name="rawFile">An array of bytes containing the raw contents of the file.</param>
		public static void UploadJobFileWork(Guid clientUid, string jobCode, string fileName, byte[] rawFile)
		{
			JobDatabaseReference jobDatabaseRef = GetJobDatabaseReference(jobCode);

			try
			{
				FileReference jobFileReference = jobDatabaseRef.GetJobFileReference(fileName);
				using (var jobFileWriteStream = jobFileReference.OpenWrite())
				using (var memrawFile = new MemoryStream(rawFile))
				{
					memrawFile.CopyTo(jobFileWriteStream);
				}

				// If this is a spreadsheet file, mark all other clients as dirty
				// and mark the client as not dirty after the file uploads
				if (Path.GetExtension(fileName.ToLower()).StartsWith(".xls"))
				{
					lock (mWorkbookDirtyFlags.SyncRoot)
					{
						ArrayList workbooksToMarkDirty = new ArrayList();
						// Find all of the workbooks for this job excluding the client
						// that uploaded this file
						foreach (string key in mWorkbookDirtyFlags.Keys)
						{
							string jobCodeInfo;
							Guid clientUidInfo;
							ParseWorkbookKey(key, out jobCodeInfo, out clientUidInfo);

							if (jobCode == jobCodeInfo && clientUid != clientUidInfo)
							{
								workbooksToMarkDirty.Add(key);
							}
						}

						// Mark them dirty now
						foreach (string key in workbooksToMarkDirty)
						{
							mWorkbookDirtyFlags[key] = true;
						}

						// And mark this client not dirty
						string workbookKey = CreateWorkbookKey(jobCode, clientUid);
						mWorkbookDirtyFlags[workbookKey] = false;
					}
				}
			}
			catch (Exception ex)
			{
				LogManager.Log(ex);
				throw;
			}
		}
		#endregion Remote File Methods

		#region Remote File Helper Methods
		/// <summary>
		/// Combines the install path with an app relative path and makes sure the result
		/// stays inside the install path folder.
		/// </summary>
		/// <param name="relativePath">The app relative path.</param>
		/// <returns>The combined path.</returns>
		static string GetInstallFilePath(string relativePath)
		{
			string installPath = AppConfiguration.Instance.InstallPath;
			string path = installPath + relativePath;
			char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
			string basePath = Path.GetFullPath(string.IsNullOrEmpty(installPath) ? "." : installPath).TrimEnd(separators);
			string fullPath = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path).TrimEnd(separators);
			if (!fullPath.Equals(basePath, StringComparison.OrdinalIgnoreCase)
				&& !fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
			{
				throw new UnauthorizedAccessException("The path is outside the install folder.");
			}

			return path;
		}

		/// <summary>
		/// Returns the attachments share path for the BidBuild Attachments folder.
		/// </summary>
		/// <returns>A string containing the attachments share path for the BidBuild Attachments folder.</returns>
		public static string GetAttachmentsSharePathWork()
		{
			// Get the attachments folder path from the database
			string attachmentsFolderPath = DatabaseServer.AttachmentsRootFolderPath;

			// If azure url return it
			if (AppConfiguration.IsAzureBlobStorage(attachmentsFolderPath))
			{
				return attachmentsFolderPath;
			}

			string shareName = null;

			if (attachmentsFolderPath.StartsWith(@"\\"))
			{
				shareName = attachmentsFolderPath;
			}
			else
			{
				// Get the root of the given path
				DirectoryInfo dirInfo = new DirectoryInfo(attachmentsFolderPath);
				var rootFolderPath = dirInfo.Root.Name;

				// Check for network mapped drives.  Sometimes we get passed these
				// (e.g. if the path isn't a UNC path because site tech's and upgrade
				// tool's setups don't need a UNC path).
				if (NetApiWrapper.IsNetworkDrive(rootFolderPath))
				{
					shareName = attachmentsFolderPath;
				}
				else
				{
					// Call netapi to get the Share Name
					try
					{
						string serverName = Environment.MachineName;
						shareName = NetApiWrapper.GetShareName(serverName, attachmentsFolderPath);
						if (shareName != null)
						{
							shareName = @"\\" + serverName + @"\" + shareName;
						}
					}
					catch (NetApiWrapperException ex)
					{
						// Ignore network shares not found exceptions, it's business as usual
						// if we can't share the attachments folder, other messages will
						// make sure everybody is kosher
						if (ex.Message == null ||
							!ex.Message.StartsWith("A network share") ||
							!ex.Message.EndsWith("was not found."))
						{
							LogManager.Log(ex);
						}
					}
				}
			}

			if (shareName != null
				&& !shareName.EndsWith(@"\"))
			{
				shareName += @"\";
			}

			return shareName;
		}

		/// <summary>
		/// Get the Attachments Enable flag value from the registry
		/// </summary>
		/// <returns>A Bool value that represents the Attachments Enable flag from the registry.</returns>
		public static bool GetAttachmentsEnabledWork()
		{
			return AppConfiguration.Instance.AttachmentsEnabled;
		}
		#endregion Remote File Helper Methods

		#region Logging Methods
		/// <summary>
		/// Determines if logging is enabled.
		/// </summary>
		/// <param name="registryKey">The logging to check.</param>
		/// <returns>A bool value representing whether logging is enabled.</returns>
		public static bool IsLoggingEnabledWork(string registryKey)
		{
			return LogManager.IsLoggingEnabled(registryKey);
		}
		#endregion Logging Methods

		#region Private Methods
		/// <summary>
		/// This function turns an array of users into a nice string that the dialogs can display.
		/// </summary>
		/// <returns>A string containing usernames of all users.</returns>
		static string FormatBidUsers(NetworkUserInfo[] users)
		{
			return FormatBidUsers(users, null);
		}

		/// <summary>
		/// This function turns an array of users into a nice string that the dialogs can display,
		/// except for the user specified.
		/// </summary>
		/// <param name="users">Array of users who have the job</param>
		/// <param name="except">User to exclude from the list</param>
		/// <returns>A string containing usernames of all users except the user specified.</returns>
		static string FormatBidUsers(NetworkUserInfo[] users, NetworkUserInfo except)
		{
			StringBuilder userList = new StringBuilder();

			foreach (NetworkUserInfo userInfo in users)
			{
				// if this user is to be excluded, skip this iteration
				// if except is null, we don't want to skip, so we don't even check users
				if (except != null && userInfo.ClientUID == except.ClientUID)
				{
					continue;
				}

				if (userList.Length != 0)
				{
					userList.Append("\n");
				}

				userList.Append(userInfo.ToUserString());
			}

			return userList.ToString();
		}

		/// <summary>
		/// Drops a user from internal structures.
		/// </summary>
		/// <param name="userInfo">The user to drop.</param>
		static void DropUser(NetworkUserInfo userInfo)
		{
			Guid clientUid = userInfo.ClientUID;

			RemoveLocks(mTaskLockInfos, clientUid);
			RemoveLocks(mJobLockInfos, clientUid);

			// Remove the workbook dirty flags of all workbooks for this user.
			lock (mWorkbookDirtyFlags.SyncRoot)
			{
				ArrayList workbooksToMarkDirty = new ArrayList();
				foreach (DictionaryEntry de in mWorkbookDirtyFlags)
				{
					string key = (string)de.Key;
					string jobCode;
					Guid clientUidInfo;
					ParseWorkbookKey(key, out jobCode, out clientUidInfo);
					if (clientUidInfo == clientUid)
					{
						workbooksToMarkDirty.Add(key);
					}
				}

				foreach (string workbookKey in workbooksToMarkDirty)
				{
					mWorkbookDirtyFlags.Remove(workbookKey);
				}
			}
		}

		/// <summary>
		/// Removes locks in a given hash table for a given user.
		/// </summary>
		static void RemoveLocks(Hashtable locks, Guid clientUid)
		{
			// Get rid of all existing locks for the user if they have them
			lock (locks.SyncRoot)
			{
				ArrayList keysToRemove = new ArrayList();
				foreach (DictionaryEntry de in locks)
				{
					LockInfo lockInfo = (LockInfo)de.Value;
					if (lockInfo.User.ClientUID == clientUid)
					{
						keysToRemove.Add(de.Key);
					}
				}

				foreach (object key in keysToRemove)
				{
					locks.Remove(key);
				}
			}
		}

		/// <summary>
		/// Creates a workbook key, which is a string representation of a job code and a client.
		/// </summary>
		/// <param name="jobCode">The job code.</param>
		/// <param name="clientUid">The client id.</param>
		static string CreateWorkbookKey(string jobCode, Guid clientUid)
		{
			return jobCode + "|" + clientUid;
		}

		/// <summary>
		/// Parses a workbook key constructed with CreateWorkbookKey into its components.
		/// </summary>
		/// <param name="key">The workbook key string.</param>
		/// <param name="jobCode">The out value for the job code.</param>
		/// <param name="clientUid">The out value for the client id.</param>
		static void ParseWorkbookKey(string key, out string jobCode, out Guid clientUid)
		{
			jobCode = null;
			clientUid = Guid.Empty;

			if (key != null)
			{
				int jobCodeLen = key.IndexOf("|");
				if (jobCodeLen > -1)
				{
					jobCode = key.Substring(0, jobCodeLen);
					try
					{
						clientUid = new Guid(key.Substring(jobCodeLen + 1, key.Length - jobCodeLen - 1));
					}
					catch
					{
						// don't blow up if the Guid is bad, just assign an empty Guid
					}
				}
			}
		}
		#endregion Private Methods
		#endregion Methods
	}
}
