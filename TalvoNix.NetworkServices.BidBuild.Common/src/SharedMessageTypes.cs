/*
 * Holds the message-type names shared by client and server, the client timing values, and the
 * contract for the server proxy. Each timing property calls GetTimeout on every read with a
 * default in seconds and a registry value name. GetTimeout looks that value up under the company
 * subkey of the local-machine registry and reads it as whole seconds. It keeps the default when
 * the value is absent, blank, negative or cannot be read. The proxy interface adds job, file,
 * logging, lock and consumer operations on top of IServerProxy and
 * DataAccess.IDatabaseServerProxy.
 */
using System;
using System.Xml.Serialization;
using TalvoNix.NetworkServices.Common;
using TalvoNix.CommonStrings;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.NetworkServices.BidBuild.Common
{
	/// <summary>
	/// Each constant's value is spelled exactly as its name, so a message type written as text
	/// stays the same as the identifier used in code. Many come in Request/Response pairs, and the
	/// Notification entries have no reply constant.
	/// </summary>
	public class SharedRequestTypes
	{
		public const string BusinessObjectWorkRequest = "BusinessObjectWorkRequest";
		public const string ColumnChangeRequest = "ColumnChangeRequest";
		public const string FlushBusinessObjectThreadRequest = "FlushBusinessObjectThreadRequest";
		public const string FlushBusinessObjectThreadResponse = "FlushBusinessObjectThreadResponse";
		public const string ServerUtilityWorkRequest = "ServerUtilityWorkRequest";
		public const string ServerUtilityWorkResponse = "ServerUtilityWorkResponse";
		public const string DatabaseServerWorkRequest = "DatabaseServerWorkRequest";
		public const string DatabaseServerWorkResponse = "DatabaseServerWorkResponse";
		public const string CreateJobRequest = "CreateJobRequest";
		public const string CreateJobResponse = "CreateJobResponse";
		public const string LoadJobRequest = "LoadJobRequest";
		public const string LoadJobResponse = "LoadJobResponse";
		public const string PrepareForSaveJobRequest = "PrepareForSaveJobRequest";
		public const string SaveJobRequest = "SaveJobRequest";
		public const string SaveJobResponse = "SaveJobResponse";
		public const string CloseJobRequest = "CloseJobRequest";
		public const string CloseJobResponse = "CloseJobResponse";
		public const string DeleteJobRequest = "DeleteJobRequest";
		public const string DeleteJobResponse = "DeleteJobResponse";
		public const string ForceSaveJobRequest = "ForceSaveJobRequest";
		public const string ForceSaveJobResponse = "ForceSaveJobResponse";
		public const string GetModifiedJobStateRequest = "GetModifiedJobStateRequest";
		public const string GetModifiedJobStateResponse = "GetModifiedJobStateResponse";
		public const string ModifiedJobStateReadyNotification = "ModifiedJobStateReadyNotification";
		public const string GatherModifiedJobStateRequest = "GatherModifiedJobStateRequest";
		public const string ClearModifiedJobStateRequest = "ClearModifiedJobStateRequest";
		public const string GetStoredJobStateRequest = "GetStoredJobStateRequest";
		public const string GetStoredJobStateResponse = "GetStoredJobStateResponse";
		public const string StoreJobStateRequest = "StoreJobStateRequest";
		public const string StoreJobStateResponse = "StoreJobStateResponse";
		public const string GetCachedJobStateIdRequest = "GetCachedJobStateIdRequest";
		public const string GetCachedJobStateIdResponse = "GetCachedJobStateIdResponse";
		public const string IncrementUserCounterRequest = "IncrementUserCounterRequest";
		public const string DecrementUserCounterRequest = "DecrementUserCounterRequest";
		public const string FirstUserOpenedJobNotification = "FirstUserOpenedJobNotification";
		public const string LastUserClosedJobNotification = "LastUserClosedJobNotification";
		public const string LastUserClosedJobRequest = "LastUserClosedJobRequest";
		public const string LastUserClosedJobResponse = "LastUserClosedJobResponse";
		public const string LogOptionsChangedNotification = "LogOptionsChangedNotification";
		public const string ReconnectRejectedNotification = "ReconnectRejectedNotification";
		public const string JobOperationStatusNotification = "JobOperationStatusNotification";
		public const string UpgradeJobRequest = "UpgradeJobRequest";
		public const string UpgradeJobResponse = "UpgradeJobResponse";
		public const string JobsPublishedNotification = "JobsPublishedNotification";
		public const string JobsUnpublishedNotification = "JobsUnpublishedNotification";
		public const string JobSavingNotification = "JobSavingNotification";
		public const string JobSavedNotification = "JobSavedNotification";
		public const string JobDeletedNotification = "JobDeletedNotification";
		public const string NetworkClientSyncRequest = "NetworkClientSyncRequest";
		public const string NetworkClientSyncResponse = "NetworkClientSyncResponse";
		public const string JobConsolidationServerRequest = "JobConsolidationServerRequest";
		public const string TenantStorageConnStrRequest = "TenantStorageConnStrRequest";
		public const string TenantStorageConnStrResponse = "TenantStorageConnStrResponse";
	}
	/// <summary>
	/// Nothing is cached here: each property read opens the registry again. A changed registry
	/// value therefore applies from the next read onward, with no restart needed.
	/// </summary>
	public class Timeouts
	{
		/// <summary>
		/// Names of values under the company subkey; each one, when set, overrides the matching
		/// default below.
		/// </summary>
		private const string RegistryValueClientGetCachedStateIdTimeout = "ClientGetCachedStateIdTimeout";
		private const string RegistryValueClientGetModifiedStatePingInterval = "ClientGetModifiedStatePingInterval";
		private const string RegistryValueClientGetModifiedStatePingTimeout = "ClientGetModifiedStatePingTimeout";

		/// <summary>
		/// Default durations in whole seconds, turned into spans by the properties below: 120 is
		/// two minutes, 60 is one minute, 5 is five seconds.
		/// </summary>
		private const int DefaultClientGetCachedStateIdTimeout = 120;
		private const int DefaultClientGetModifiedStatePingInterval = 60;
		private const int DefaultClientGetModifiedStatePingTimeout = 5;

		public static TimeSpan ClientGetCachedStateIdTimeout
		{
			get
			{
				// TimeSpan(days, hours, minutes, seconds) with only seconds set, so 120 gives
				// 00:02:00.
				return GetTimeout(new TimeSpan(0, 0, 0, DefaultClientGetCachedStateIdTimeout), RegistryValueClientGetCachedStateIdTimeout);
			}
		}
		public static TimeSpan ClientGetModifiedStatePingInterval
		{
			get
			{
				return GetTimeout(new TimeSpan(0, 0, 0, DefaultClientGetModifiedStatePingInterval), RegistryValueClientGetModifiedStatePingInterval);
			}
		}
		public static TimeSpan ClientGetModifiedStatePingTimeout
		{
			get
			{
				return GetTimeout(new TimeSpan(0, 0, 0, DefaultClientGetModifiedStatePingTimeout), RegistryValueClientGetModifiedStatePingTimeout);
			}
		}
		/// <summary>
		/// Starts from the default and replaces it only once a registry value has been read and
		/// parsed. Any failure along the way leaves the default in place, so callers always get a
		/// span and never see an exception.
		/// </summary>
		private static TimeSpan GetTimeout(TimeSpan defaultTimeout, string registryValueName)
		{
			var timeout = defaultTimeout;

			try
			{
				// When the subkey does not exist, OpenSubKey returns null and the null-conditional
				// call passes null on instead of throwing. The using block disposes the key when
				// it was opened.
				using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Tokens.Registry.SubKeyCompany))
				{
					var value = ConfigUtils.ConvertToString(key?.GetValue(registryValueName)).Trim();

					// A missing or whitespace-only value falls through with the default unchanged.
					if (!string.IsNullOrWhiteSpace(value))
					{
						// Convert.ToInt32 throws on text such as "abc" or on numbers outside the
						// int range. The timeout has not been reassigned at that point, so the
						// catch below returns the default. A value of "30" gives a 30-second span.
						var intValue = Convert.ToInt32(value);
						timeout = new TimeSpan(0, 0, 0, intValue);

						// A negative entry such as "-5" is rejected in favour of the default. Zero
						// passes this check, so "0" yields a zero-length span.
						if (timeout.TotalSeconds < 0)
						{
							timeout = defaultTimeout;
						}
					}
				}
			}
			catch (Exception ex)
			{
				// The failure is only logged, and execution continues to return whatever timeout
				// holds, which is the default in every throwing case.
				LogManager.Log(Level.Error, ex.ToString());
			}

			return timeout;
		}

	}
	/// <summary>
	/// Server operations a client can call through the proxy, covering job files, logging options,
	/// task and job locks, and connected consumers. These come in addition to the members inherited
	/// from the two base proxy interfaces.
	/// </summary>
	public interface IBidBuildServerProxy : IServerProxy, DataAccess.IDatabaseServerProxy
	{

		string GetVersion();
		DateTime GetTime();
		DateTime GetUtcTime();
		DateTime GetUtcDate();
		TimeZone GetTimeZone();
		ServerConfiguration GetServerConfiguration();
		string[] GetUsersInJob(Guid jobUid, string reasonToDropDisconnectedUsers);
		Guid GetNextBusinessObjectUID(Guid networkRequestUid, Guid jobUid);
		void ClearClientCachedUids(Guid requestUid);
		bool IsWorkbookDirty(string jobCode);
		bool JobFileExists(string jobCode, string fileName);
		bool DownloadJobFile(string jobCode, string fileName);
		/// <summary>
		/// Overload naming both a source and a destination job code and file name, in contrast to
		/// the two-argument form above, which takes one of each.
		/// </summary>
		bool DownloadJobFile(string sourceJobCode, string sourceFileName, string destinationJobCode,
		  string destinationFileName);
		void UploadJobFile(string jobCode, string fileName);
		string GetAttachmentsPath();
		bool GetAttachmentsEnabled();
		bool IsLoggingEnabled(string key);
		void ClearLoggingOptions();
		bool SyncFolder(string serverRelativePath, string localRelativePath);
		IRequestConsumer[] GetConsumersInJob(Guid jobUid);
		/// <summary>
		/// The target is given as a type plus the name of a static method on it, with a timeout in
		/// milliseconds and the arguments as a params array.
		/// </summary>
		object ExecuteMethodRemotely(int timeoutMilliseconds, Type targetType, string staticMethodName, params object[] serializableParameters);
		int CheckForConnectedConsumers(string requestType);
		bool CheckForConnectedConsumer(Guid clientUid);
		string RequestTaskLock(string taskName);
		void UnlockTask(string taskName);
		bool RequestJobLock(string jobCode, Guid jobUid, string reason, bool isInternalUpgrade);
		string IsJobLocked(string jobCode);
		bool HasJobLock(string jobCode);
		void UnlockJob(string jobCode);
		void DropDisconnectedConsumer(Guid clientUid, string reason);
		void DropDisconnectedConsumers(Guid jobUid, string reason);
	}
}
