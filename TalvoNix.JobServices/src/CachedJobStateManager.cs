/*
 * Caches job state per string job descriptor, which also serves as the job's folder name, through
 * one shared instance. Update reads the full cached state and checks that a modified delta follows
 * the cached SaveID. It then merges the delta and writes back only the changed tables, all while
 * holding the job's mutex. The overrides connect the base cache flow to JobFactory for job lookup
 * and to BusinessObjectManager factories for table serialization.
 */
using System;
using System.Collections;
using System.IO;
using System.Security.AccessControl;
using System.Threading;
using TalvoNix.CommonStrings;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	public class CachedJobStateManager : BaseCachedJobStateManager
	{
		#region Constructors

		private CachedJobStateManager()
			: base()
		{
		}

		#endregion Constructors

		#region Public Methods

		#region IStateManager Members

		/// <summary>
		/// A non-delta StoredJobState replaces the cache: the folder is deleted first, so the read
		/// finds nothing and starts from a fresh state. Delete and GetCachedJobState reacquire the
		/// mutex taken here on the same thread, and read failures propagate because values are
		/// read.
		/// </summary>
		public override BaseJobState Update(Guid jobUniqueIdentifier, BaseJobState deltaState)
		{
			Log(Level.Information, true, "{0}.Update({1}, {2} (SaveID: {3}))", GetType().Name, jobUniqueIdentifier, deltaState, deltaState.SaveID);

			StoredJobState fullState = null;
			Mutex jobCacheMutex = null;

			bool mutexAcquired = false;

			try
			{
				string jobFolderName = GetJobFolderName(deltaState.JobDescriptor);
				jobCacheMutex = AcquireJobCacheMutex(jobFolderName, CacheWriteTimeOut, out mutexAcquired);
				if ((deltaState is StoredJobState) && !((StoredJobState)deltaState).IsDeltaState)
					Delete(deltaState.JobDescriptor);

				fullState = (StoredJobState)GetCachedJobState(jobUniqueIdentifier, deltaState.JobDescriptor, true, true);

				// On a lock timeout, the state read above is returned and nothing is written.
				if (!mutexAcquired)
				{
					Log(Level.Error, "CachedJobStateManager.Update() could not acquire mutex for '{0}'.", jobFolderName);
					return fullState;
				}

				if (deltaState is StoredJobState || fullState.SaveID > -1)
				{
					// A modified delta must be exactly one save ahead: with a cached SaveID of 4,
					// only SaveID 5 is merged, and 4 or 6 leaves the cache as it is.
					if (deltaState is ModifiedJobState && deltaState.SaveID != fullState.SaveID + 1)
					{
						LogManager.Log(Level.Warning, "Modified state for '{0}' has a SaveID of '{1}'.  Cache has a SaveID of '{2}'.  Cache will not be updated.",
							fullState.JobDescriptor, deltaState.SaveID, fullState.SaveID);
						return fullState;
					}

					// Merge returns the table names it changed, so only those files are rewritten.
					ArrayList dirtyTableNames = fullState.Merge(deltaState);
					UpdateCachedJobState(jobUniqueIdentifier, fullState, dirtyTableNames);
				}
			}
			finally
			{
				CloseJobCacheMutex(jobCacheMutex, mutexAcquired);
			}

			return fullState;
		}

		#endregion IStateManager Members

		#endregion Public Methods
		#region Overrides

		protected override String RootCachePath
		{
			get
			{
				// Computed on first access and kept in a static field for the life of the process.
				if (mRootCachePath == null)
				{
					mRootCachePath = GetRootCachePath();
				}

				return mRootCachePath;
			}
		}

		protected override String FolderName
		{
			get
			{
				return Tokens.FoldersAndFiles.FolderNameCachedJobs;
			}
		}

		protected override Guid MutexID
		{
			get
			{
				return new Guid("6F6D5C76-E67D-4220-8DA9-47754092E1E7");
			}
		}

		protected override object GetJobDescriptor(string jobFolderName)
		{
			return jobFolderName;
		}

		protected override string GetJobFolderName(object jobDescriptor)
		{
			return jobDescriptor as string;
		}

		/// <summary>
		/// Empty when the descriptor isn't a string or JobFactory finds no job for it.
		/// </summary>
		protected override Guid GetJobUID(object jobDescriptor)
		{
			Guid uniqueIdentifier = Guid.Empty;
			if (jobDescriptor is string)
			{
				Job job = JobFactory.GetFactory().GetJob((string)jobDescriptor);
				if (job != null)
					uniqueIdentifier = job.UID;
			}

			return uniqueIdentifier;
		}

		protected override BaseJobState CreateStoredJobState(object jobDescriptor)
		{
			if (!(jobDescriptor is string))
				return null;

			return new StoredJobState((string)jobDescriptor, false, false);
		}

		protected override string GetHumanReadableTableName(string tableName)
		{
			return BusinessObjectManager.Instance.GetFactory(tableName).HumanReadableName;
		}

		protected override bool IsCleanUpRequired(object jobDescriptor)
		{
			if (jobDescriptor is string)
			{
				Job job = JobFactory.GetFactory().GetJob((string)jobDescriptor);
				// A folder is stale when its job is gone or its cached SaveID is higher than the
				// job's; only the index checksum is checked here.
				return job == null || GetCacheStateId(job.UniqueIdentifier, jobDescriptor, false) > job.SaveID;
			}
			return false;
		}

		protected override RequestDataObjectStream SerializeObjectValueList(string tableName, BaseJobState state)
		{
			RequestDataObjectStream stream = null;
			ArrayList businessObjectDataList = state.GetBusinessObjectDataList(tableName);
			if (businessObjectDataList != null)
			{
				BusinessObjectFactory factory = BusinessObjectManager.Instance.GetFactory(tableName);
				// Returns null for a table with no data list or whose factory disallows caching,
				// which leaves that table without a file.
				if (factory.IsJobStateCachingAllowed)
				{
					stream = new RequestDataObjectStream(new RequestDataObjectStreamStore());
					state.SerializeBusinessObjectDataList(stream, null, false, true, factory, tableName, businessObjectDataList, factory.DatabaseCommandColumnInfos);
				}
			}
			return stream;
		}

		protected override void DeserializeObjectValueList(Stream stream, BaseJobState destinationState)
		{
			destinationState.DeserializeBusinessObjectDataList(stream, null, false, true);
		}

		protected override bool IsJobDescriptorValid(BinaryReader reader, object jobDescriptor)
		{
			// Must read exactly the one string written by WriteJobDescriptor.
			return object.Equals(reader.ReadString(), jobDescriptor);
		}

		protected override void WriteJobDescriptor(BinaryWriter writer, object jobDescriptor)
		{
			writer.Write((string)jobDescriptor);
		}

		protected override bool IsBidMaster(BaseJobState state)
		{
			// The job whose descriptor equals BidMaster.StaticCode is never written to the cache.
			return object.Equals((object)BidMaster.StaticCode, state.JobDescriptor);
		}

		#endregion Overrides

		#region Public Fields

		/// <summary>
		/// The private constructor makes this the only instance.
		/// </summary>
		public static readonly CachedJobStateManager Instance = new CachedJobStateManager();

		#endregion Public Fields
		private static string mRootCachePath = null;
	}
}
