/*
 * Keeps a disk cache of job state with one folder per job. Each table is stored in a file named
 * after the table and the MD5 of its contents. An index file records the version, job descriptor,
 * job identifier, SaveID and the list of table files. Every read, write and delete of a job folder
 * is serialized across processes by a global named mutex built from the root path and folder name;
 * each caller here takes it with AcquireJobCacheMutex and passes it back to CloseJobCacheMutex in
 * a finally block. Reads check checksums and the index, and any failure gives a negative SaveID
 * and deletes the folder.
 */
using TalvoNix.NetworkServices.Common;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Apart from the shared MD5 instance, all state lives on disk under RootCachePath, one
	/// subfolder per job folder name; subclasses supply the mapping, serialization and validation
	/// through the overrides below.
	/// </summary>
	public abstract class BaseCachedJobStateManager
	{
		#region Overrides

		protected const string FileNameIndex = "Index";
		protected const string FileExtension = ".dat";
		protected const string InvalidCacheFileName = "_Reload"; // Don't change this!!
		/// <summary>
		/// GetCachedJobState uses the read timeout only when it loads values; every other lock in
		/// this class uses the write timeout.
		/// </summary>
		protected const int CacheReadTimeOut = 5 * 60 * 1000; // 5 mins
		protected const int CacheWriteTimeOut = 5 * 60 * 1000; // 5 mins
		protected const int MaxMutexNameLength = 260;

		public abstract BaseJobState Update(Guid jobUniqueIdentifier, BaseJobState deltaState);

		/// <summary>
		/// CleanUp maps a folder name to a descriptor, while every other path maps a descriptor to
		/// its folder name, so the two must round-trip.
		/// </summary>
		protected abstract object GetJobDescriptor(string jobFolderName);
		protected abstract string GetJobFolderName(object jobDescriptor);
		protected abstract Guid GetJobUID(object jobDescriptor);

		protected abstract string RootCachePath { get; }
		protected abstract string FolderName { get; }
		protected abstract Guid MutexID { get; }

		protected abstract bool IsCleanUpRequired(object jobDescriptor);
		protected abstract BaseJobState CreateStoredJobState(object jobDescriptor);
		protected abstract void DeserializeObjectValueList(Stream stream, BaseJobState destinationState);
		protected abstract RequestDataObjectStream SerializeObjectValueList(string tableName, BaseJobState state);

		/// <summary>
		/// IsJobDescriptorValid must consume exactly what WriteJobDescriptor wrote, because the
		/// reader continues with the job identifier bytes right after it.
		/// </summary>
		protected abstract bool IsJobDescriptorValid(BinaryReader reader, object jobDescriptor);
		protected abstract void WriteJobDescriptor(BinaryWriter writer, object jobDescriptor);
		/// <summary>
		/// UpdateCachedJobState writes nothing for states for which this returns true.
		/// </summary>
		protected abstract bool IsBidMaster(BaseJobState state);

		#endregion Overrides

		#region Public Members

		public void CleanUp()
		{
			CleanUp(false);
		}

		/// <summary>
		/// Deletes each subfolder of RootCachePath when forceDeleteAll is set or IsCleanUpRequired
		/// says so, taking that folder's own mutex first. A failure on one folder is logged and the
		/// loop moves on; a missing root does nothing.
		/// </summary>
		public void CleanUp(bool forceDeleteAll)
		{
			Log(Level.Information, true, "{0}.CleanUp({1})", GetType().Name, forceDeleteAll);

			try
			{
				if (Directory.Exists(RootCachePath))
				{
					DirectoryInfo di = new DirectoryInfo(RootCachePath);
					foreach (DirectoryInfo jobDI in di.GetDirectories())
					{
						string jobFolderName = jobDI.Name;
						object jobDescriptor = GetJobDescriptor(jobFolderName);

						bool mutexAcquired = false;
						Mutex jobCacheMutex = null;
						try
						{
							if (forceDeleteAll || IsCleanUpRequired(jobDescriptor))
							{
								jobCacheMutex = AcquireJobCacheMutex(jobFolderName, CacheWriteTimeOut, out mutexAcquired);
								if (mutexAcquired)
									jobDI.Delete(true);
								else
									Log(Level.Error, "Unable to clean up (delete) cache for '{0}': Couldn't acquire mutex.", jobFolderName);
							}
						}
						catch (Exception e)
						{
							Log(Level.Error, "Unable to clean up (delete) cache for '{0}': {1}", jobFolderName, e.Message);
						}
						finally
						{
							// Runs even when nothing was acquired: a null mutex is tolerated and
							// the release happens only when mutexAcquired is true.
							CloseJobCacheMutex(jobCacheMutex, mutexAcquired);
						}
					}
				}
			}
			catch (Exception ex)
			{
				LogManager.Log(ex);
			}
		}


		/// <summary>
		/// Removes the job's whole folder under its mutex; a missing folder is not an error and a
		/// lock timeout only logs.
		/// </summary>
		public void Delete(object jobDescriptor)
		{
			Log(Level.Information, true, "{0}.Delete({1})", GetType().Name, jobDescriptor);

			bool mutexAcquired = false;
			string jobFolderName = GetJobFolderName(jobDescriptor);
			Mutex jobCacheMutex = null;

			try
			{
				jobCacheMutex = AcquireJobCacheMutex(jobFolderName, CacheWriteTimeOut, out mutexAcquired);
				if (mutexAcquired)
				{
					// RootCachePath is expected to end with a backslash, as every value from
					// GetRootCachePath does, so plain concatenation forms the folder path.
					string jobCachePath = RootCachePath + jobFolderName;
					if (Directory.Exists(jobCachePath))
						Directory.Delete(jobCachePath, true);
				}
				else
				{
					Log(Level.Error, "Unable to delete cache for '{0}': Couldn't acquire mutex.", jobFolderName);
				}
			}
			catch (Exception ex)
			{
				Log(Level.Error, "Unable to delete cache for '{0}': {1}", jobFolderName, ex.ToString());
				try
				{
					// If deletion throws, a marker file is dropped in the folder instead. On the
					// next read, "_Reload" minus four characters is "_Re", which has no '-', so
					// parsing its name throws and that read deletes the folder.
					using (File.Create(RootCachePath + jobFolderName + @"\" + InvalidCacheFileName)) { }
				}
				catch (Exception invalidateEx)
				{
					Log(Level.Error, "Unable to invalidate cache for '{0}': {1}", jobFolderName, invalidateEx.ToString());
				}
			}
			finally
			{
				CloseJobCacheMutex(jobCacheMutex, mutexAcquired);
			}
		}

		protected virtual string GetHumanReadableTableName(string tableName)
		{
			return tableName;
		}

		/// <summary>
		/// Returns the named mutex, or null if it couldn't be created or opened, and sets acquired
		/// when this thread owns it. The same thread must later hand both to CloseJobCacheMutex,
		/// since only the owner can release a mutex.
		/// </summary>
		protected Mutex AcquireJobCacheMutex(string jobFolderName, int timeOut, out bool acquired)
		{
			Log(Level.Information, true, "AcquireJobCacheMutex('{0}', {1}, ...)", jobFolderName, timeOut);
			acquired = false;

			// Only the root is uppercased, so case variants of the root share a lock; e.g. root
			// C:\Cache\Jobs with folder Job1 becomes C:|CACHE|JOBS|Job1 before hashing.
			string mutexName = RootCachePath.Replace('\\', '|').ToUpperInvariant();
			if (!mutexName.EndsWith("|"))
				mutexName += "|";
			mutexName += jobFolderName;
			// The MD5 hex digest gives a fixed 32-character name whatever the path length, and the
			// Global\ prefix puts it in the machine-wide namespace so processes in other sessions
			// contend for the same lock.
			mutexName = CalculateChecksum(mutexName);
			mutexName = String.Format(@"Global\{0}", mutexName);
			if (mutexName.Length > MaxMutexNameLength)
				mutexName = mutexName.Substring(0, MaxMutexNameLength);

			MutexSecurity security = null;
			try
			{
				// Grants everyone Modify and Synchronize so a process running as another user can
				// open and wait on the mutex; if building the rule fails, the mutex gets default
				// security.
				MutexAccessRule rule = new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.Modify | MutexRights.Synchronize, AccessControlType.Allow);
				security = new MutexSecurity();
				security.SetAccessRule(rule);
			}
			catch (System.Exception e)
			{
				LogManager.LogThread(Level.Information, e);
				security = null;
			}

			bool createdNew;
			Mutex jobCacheMutex = null;
			try
			{
				try
				{
					jobCacheMutex = new Mutex(false, mutexName, out createdNew, security);
				}
				catch (UnauthorizedAccessException)
				{
					// The mutex exists but refuses the access requested at creation, so it is
					// opened asking only for the rights needed to wait on and release it.
					jobCacheMutex = Mutex.OpenExisting(mutexName, MutexRights.Modify | MutexRights.Synchronize);
				}
				// An abandoned mutex makes WaitOne throw, but this thread then owns it, so it
				// counts as acquired.
				try
				{
					acquired = jobCacheMutex.WaitOne(timeOut, false);
				}
				catch (AbandonedMutexException)
				{
					acquired = true;
				}
			}
			catch (Exception ex)
			{
				// Any other failure leaves acquired false, and the returned mutex may be null;
				// callers treat that like a timeout.
				LogManager.LogThread(ex);
			}

			Log(Level.Information, true, "AcquireJobCacheMutex('{0}', {1}, ...) - done", jobFolderName, timeOut);

			return jobCacheMutex;
		}

		/// <summary>
		/// ReleaseMutex throws on a thread that doesn't own the mutex, so it runs only when release
		/// is true; the handle is closed either way.
		/// </summary>
		protected void CloseJobCacheMutex(Mutex jobCacheMutex, bool release)
		{
			Log(Level.Information, true, "CloseJobCacheMutex({0}, {1})", jobCacheMutex != null ? jobCacheMutex.ToString() : "null", release);

			if (jobCacheMutex != null)
			{
				if (release)
					jobCacheMutex.ReleaseMutex();

				jobCacheMutex.Close();
			}

			Log(Level.Information, true, "CloseJobCacheMutex({0}, {1}) - done", jobCacheMutex != null ? jobCacheMutex.ToString() : "null", release);
		}

		#endregion Public Members

		#region Private Members

		/// <summary>
		/// Guards the lazily created MD5 instance shared by both checksum overloads, since one hash
		/// object cannot compute two hashes at once.
		/// </summary>
		object mMD5LockObject = new object();

		System.Security.Cryptography.MD5 mMD5 = null;
		/// <summary>
		/// Hashes the whole stream from its start and returns uppercase hex with the dashes
		/// removed, the form used in cache file names; the stream is left read through.
		/// </summary>
		private string CalculateChecksum(Stream stream)
		{
			string checksum = string.Empty;
			lock (mMD5LockObject)
			{
				if (mMD5 == null)
				{
					mMD5 = System.Security.Cryptography.MD5.Create();
				}

				stream.Position = 0;
				checksum = BitConverter.ToString(mMD5.ComputeHash(stream)).Replace("-", string.Empty);
			}
			return checksum;
		}

		/// <summary>
		/// Hashes the UTF-8 bytes of value; here it is used only to build mutex names.
		/// </summary>
		private string CalculateChecksum(string value)
		{
			string checksum = string.Empty;
			lock (mMD5LockObject)
			{
				if (mMD5 == null)
				{
					mMD5 = System.Security.Cryptography.MD5.Create();
				}

				Byte[] byteValue = Encoding.UTF8.GetBytes(value);
				checksum = BitConverter.ToString(mMD5.ComputeHash(byteValue)).Replace("-", string.Empty);
			}
			return checksum;
		}

		/// <summary>
		/// Starts from InstallPath + FolderName + "\" and adds one more level depending on where
		/// the install lives and whether caches are isolated per user. Every result ends with a
		/// backslash.
		/// </summary>
		protected string GetRootCachePath()
		{
			var endpoint = new Uri(AppConfiguration.Instance.BidServerConnectionString["Endpoint"]);
			string rootCachePath = AppConfiguration.Instance.InstallPath + FolderName + @"\";
			if (!AppConfiguration.Instance.IsolateUserCaches || IsInstalledToUserFolder())
			{
				if (AppConfiguration.Instance.IsCloudDeployment)
				{
					// On a cloud deployment, the machine name is added only when no user
					// interaction is allowed and the install is outside the user profile.
					if (!UIHelper.IsUserInteractionAllowed && !IsInstalledToUserFolder())
					{
						rootCachePath += Environment.MachineName + @"\";
					}

					return rootCachePath;
				}
				else
				{
					// Shared on-premise cache, e.g. InstallPath C:\P\, FolderName Jobs and host
					// srv1 give C:\P\Jobs\srv1\.
					return rootCachePath + endpoint.Host + @"\";
				}
			}
			else
			{
				// Per-user isolation with an install outside the profile puts the user's SID
				// directly before the host.
				return rootCachePath + GetUserFolderName() + endpoint.Host + @"\";
			}
		}

		/// <summary>
		/// True when InstallPath lies under the local application data folder; a path that can't be
		/// parsed logs and counts as false.
		/// </summary>
		private bool IsInstalledToUserFolder()
		{
			try
			{
				var profileFolderUri = new Uri(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
				var installedFolderUri = new Uri(AppConfiguration.Instance.InstallPath);

				return profileFolderUri.IsBaseOf(installedFolderUri);
			}
			catch (Exception ex)
			{
				LogManager.Log(Level.Information, ex);
			}

			return false;
		}

		private string GetUserFolderName()
		{
			return ActiveDirectoryServices.DirectoryEntryInfo.GetCurrentUser().ObjectSID;
		}

		/// <summary>
		/// Returns just the SaveID from an index-only read: -2 on a lock timeout and -3 when the
		/// cache was invalid and has been deleted.
		/// </summary>
		protected int GetCacheStateId(Guid jobUniqueIdentifier, object jobDescriptor)
		{
			return GetCacheStateId(jobUniqueIdentifier, jobDescriptor, true);
		}

		protected int GetCacheStateId(Guid jobUniqueIdentifier, object jobDescriptor, bool verifyChecksums)
		{
			return GetCachedJobState(jobUniqueIdentifier, jobDescriptor, false, verifyChecksums).SaveID;
		}

		/// <summary>
		/// Fills a new state from the job folder under its mutex. The index must appear exactly
		/// once and match the current version, the descriptor and jobUniqueIdentifier, and every
		/// file it lists must exist. All files are checksum-checked when readValues or
		/// verifyChecksums is set; otherwise only the index is. A lock timeout gives SaveID -2 and
		/// leaves the folder in place.
		/// </summary>
		protected BaseJobState GetCachedJobState(Guid jobUniqueIdentifier, object jobDescriptor, bool readValues, bool verifyChecksums)
		{
			Log(Level.Information, true, "{0}.GetCachedJobState({1}, {2}, {3}, {4})", GetType().Name, jobUniqueIdentifier, jobDescriptor, readValues, verifyChecksums);

			bool mutexAcquired = false;
			Mutex jobCacheMutex = null;

			BaseJobState state = CreateStoredJobState(jobDescriptor);

			string jobFolderName = GetJobFolderName(jobDescriptor);
			Guid jobUID = readValues ? GetJobUID(jobDescriptor) : Guid.Empty;

			try
			{
				jobCacheMutex = AcquireJobCacheMutex(jobFolderName, readValues ? CacheReadTimeOut : CacheWriteTimeOut, out mutexAcquired);
				if (!mutexAcquired)
				{
					state.SaveID = -2;
				}
				else
				{
					string jobCachePath = RootCachePath + jobFolderName;
					if (Directory.Exists(jobCachePath))
					{
						DirectoryInfo di = new DirectoryInfo(jobCachePath);
						FileInfo[] cacheFilesInfo = di.GetFiles();
						if (cacheFilesInfo.Length > 0)
						{
							bool foundIndex = false;
							List<string> indexedCacheFileNames = new List<string>();
							foreach (FileInfo cacheFileInfo in cacheFilesInfo)
							{
								string cacheFileName = cacheFileInfo.Name;
								// Names have the form table-checksum.dat, so Index-<32 hex
								// digits>.dat yields table Index and its stored checksum; a name
								// without '-' makes the [1] access throw, which the catch treats
								// as an invalid cache.
								cacheFileName = cacheFileName.Substring(0, cacheFileName.Length - FileExtension.Length);
								string[] cacheFileNameParts = cacheFileName.Split(new char[] { '-' });
								string tableName = cacheFileNameParts[0];
								string storedChecksum = cacheFileNameParts[1];
								if (readValues || verifyChecksums || tableName == FileNameIndex)
								{
									using (FileStream fileStream = cacheFileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.Read))
									{
										string calculatedChecksum = CalculateChecksum(fileStream);
										if (!storedChecksum.Equals(calculatedChecksum))
											throw new InvalidCacheException(true, String.Format("Cache file '{0}' has an invalid checksum. Stored: '{1}' Calculated: '{2}' Created: {3} Last written: {4} Last accessed: {5}", cacheFileInfo.FullName, storedChecksum,
												calculatedChecksum, File.GetCreationTime(cacheFileInfo.FullName), File.GetLastWriteTime(cacheFileInfo.FullName), File.GetLastAccessTime(cacheFileInfo.FullName)));

										// Hashing read the stream to its end, so it is rewound
										// before the index or table data is parsed.
										fileStream.Position = 0;

										if (tableName == FileNameIndex)
										{
											if (foundIndex)
												throw new InvalidCacheException(true, String.Format("Invalid cache found at '{0}'. More than one index.", jobCachePath));

											// index file provides the following properties for the state:
											// JobDescriptor (validated in IsJobDescriptorValid vs. jobDescriptor necessary to get folder name)
											// SaveID
											// TableNames - This is used to determine what cache files should be present besides the index; 
											// the caches checksum was verified above, so it is what is expected to be there.
											// Therefore these do not need to be verified here. 
											BinaryReader reader = new BinaryReader(fileStream);
											string version = reader.ReadString();
											if (version != AppConfiguration.CurrentVersion)
												throw new InvalidCacheException(true, String.Format("Cache at '{0}' is from a previous version ({1}).", jobCachePath, version));

											if (!IsJobDescriptorValid(reader, jobDescriptor))
											{
												throw new InvalidCacheException(true, String.Format("Invalid cache found at '{0}'. Job Descriptor ('{1}') is invalid.", jobCachePath, jobDescriptor));
											}

											// These are the 16 bytes written by Guid.ToByteArray;
											// a mismatch deletes the cache without logging an
											// error.
											byte[] jobUIDBytes = reader.ReadBytes(16);
											if (!jobUniqueIdentifier.Equals(new Guid(jobUIDBytes)))
											{
												// Clearing state to signal that the jobUniqueIdentifier doesn't match the cache version. 
												throw new InvalidCacheException(false, null);
											}
											state.SaveID = reader.ReadInt32();

											int indexedFileCount = reader.ReadInt32();
											for (int i = 0; i < indexedFileCount; i++)
											{
												indexedCacheFileNames.Add(reader.ReadString());
											}
											foundIndex = true;
										}
										else if (readValues)
										{
											DeserializeObjectValueList(fileStream, state);
										}
									}
								}
							}

							// Striking each existing file from the indexed list leaves only names
							// the index expects but the folder lacks; the index file itself is
							// never listed because the list is taken before it is written.
							foreach (FileInfo cacheFileInfo in cacheFilesInfo)
							{
								indexedCacheFileNames.Remove(cacheFileInfo.Name);
							}
							if (!foundIndex)
								throw new InvalidCacheException(true, String.Format("Invalid cache found at '{0}'. Index was not present.", jobCachePath));
							if (indexedCacheFileNames.Count > 0)
								throw new InvalidCacheException(true, String.Format("Invalid cache found at '{0}'. indexedCacheFileNames: {1}", jobCachePath, indexedCacheFileNames.Count));
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any failure sets SaveID -3, clears the values and deletes the folder. The mutex
				// is still held here, and Delete reacquires it on the same thread, which a Windows
				// mutex allows for its owner.
				if (state != null)
				{
					state.SaveID = -3;
					state.ClearBusinessObjectValues();

					if (!(e is InvalidCacheException) || ((InvalidCacheException)e).LogError)
					{
						Log(Level.Error, "{0}.GetCachedJobState: Unable to read cache for '{1}': {2}", this.GetType().FullName, state.JobDescriptor, e.ToString());
						Log(Level.Error, "Deleting cache for {0}.", state.JobDescriptor);
					}

					Delete(state.JobDescriptor);
				}

				// Index-only callers get the -3 state instead of an exception.
				if (readValues)
					throw;
			}
			finally
			{
				CloseJobCacheMutex(jobCacheMutex, mutexAcquired);
			}

			return state;
		}

		/// <summary>
		/// Writes the chosen tables, which is all of state.TableNames when dirtyTableNames is null,
		/// then a new index listing every file in the folder. Each table's old files go before its
		/// new one is written, and the old index goes only after all tables. So a write cut off
		/// partway leaves a missing or mismatched index, and the next read discards the folder. Any
		/// failure, including a lock timeout, logs and deletes the whole cache.
		/// </summary>
		protected void UpdateCachedJobState(Guid jobUniqueIdentifier, BaseJobState state, ArrayList dirtyTableNames)
		{
			if (IsBidMaster(state)) return;

			Log(Level.Information, true, "{0}.UpdateCachedJobState({1}, {2}: {3} (SaveID: {4}), [{5}])", GetType().Name, jobUniqueIdentifier, state.GetType().Name, state.JobDescriptor, state.SaveID, dirtyTableNames == null ? "null" : String.Join(", ", (string[])dirtyTableNames.ToArray(typeof(string))));

			bool mutexAcquired = false;
			string jobFolderName = GetJobFolderName(state.JobDescriptor);
			Mutex jobCacheMutex = null;

			try
			{
				jobCacheMutex = AcquireJobCacheMutex(jobFolderName, CacheWriteTimeOut, out mutexAcquired);
				if (mutexAcquired)
				{
					string jobCachePath = RootCachePath + jobFolderName;
					string cacheFileFormat = jobCachePath + @"\{0}-{1}" + FileExtension;

					DirectoryInfo dirInfo = Directory.CreateDirectory(jobCachePath);

					ArrayList tablesToUpdate = dirtyTableNames ?? new ArrayList(state.TableNames);
					// For a partial update, the existing cache must be readable. A SaveID below 0
					// (no cache, lock timeout or invalid cache) means the dirty tables alone can't form a
					// complete cache, so nothing is written.
					if (dirtyTableNames != null && GetCacheStateId(jobUniqueIdentifier, state.JobDescriptor) < 0)
					{
						tablesToUpdate.Clear();
					}
					if (tablesToUpdate.Count > 0)
					{

						// Sort the table list to be predictable
						tablesToUpdate.Sort();

						// delete the old cache files first, then rebuild them new
						foreach (string tableName in tablesToUpdate)
						{
							// The wildcard removes every earlier checksum version of this table,
							// e.g. all Orders-*.dat files.
							FileInfo[] oldFiles = dirInfo.GetFiles(tableName + "-*" + FileExtension);
							if (oldFiles != null)
								foreach (FileInfo fi in oldFiles) fi.Delete();

							RequestDataObjectStream stream = SerializeObjectValueList(tableName, state);
							// A null stream means the table has nothing to cache, so it is left
							// without a file.
							if (stream != null)
							{
								stream.Position = 0;
								string checksum = CalculateChecksum(stream);
								// The checksum becomes part of the file name, which is what
								// GetCachedJobState compares against.
								using (FileStream fastream = new FileStream(String.Format(cacheFileFormat, tableName, checksum), FileMode.Create, FileAccess.Write, FileShare.None))
									stream.Storage.CopyTo(fastream);
							}
						}

						// Delete the old index here, after the new caches were built, because if the reload is
						// cancelled at some point (e.g. server going down), we should get get rid of the old 
						// cache anyway
						FileInfo[] oldIndexFiles = dirInfo.GetFiles(FileNameIndex + "-*" + FileExtension);
						if (oldIndexFiles != null)
							foreach (FileInfo fi in oldIndexFiles) fi.Delete();

						// Then create a new index
						FileInfo[] cacheFilesInfo = dirInfo.GetFiles();
						RequestDataObjectStream indexStream = new RequestDataObjectStream(new RequestDataObjectStreamStore());
						BinaryWriter writer = new BinaryWriter(indexStream);
						writer.Write(AppConfiguration.CurrentVersion);
						WriteJobDescriptor(writer, state.JobDescriptor);
						writer.Write(jobUniqueIdentifier.ToByteArray());
						writer.Write(state.SaveID); // Keep this after jobUniqueIdentifier. If it fails, the cache will be thrown out anyway.

						writer.Write(cacheFilesInfo.Length);
						foreach (FileInfo fi in cacheFilesInfo)
							writer.Write(fi.Name);

						indexStream.Position = 0;

						string indexChecksum = CalculateChecksum(indexStream);
						using (FileStream fastream = new FileStream(String.Format(cacheFileFormat, FileNameIndex, indexChecksum), FileMode.Create, FileAccess.Write, FileShare.None))
							indexStream.Storage.CopyTo(fastream);
					}
				}
				else
				{
					// A lock timeout is thrown into the catch below so it is handled like any
					// other write failure.
					throw new Exception(String.Format("Could not acquire mutex for '{0}'", jobFolderName));
				}
			}
			catch (Exception ex)
			{
				Log(Level.Error, "Unable to create cache for '{0}': {1}", state.JobDescriptor, ex.ToString());
				Delete(state.JobDescriptor);
			}
			finally
			{
				CloseJobCacheMutex(jobCacheMutex, mutexAcquired);
			}
		}
		/// <summary>
		/// With LogError false, the cache is discarded without an error log, as when the job
		/// identifier no longer matches.
		/// </summary>
		private class InvalidCacheException : Exception
		{
			public bool LogError;
			public InvalidCacheException(bool logError, string message) : base(message)
			{
				LogError = logError;
			}
		}
		private static void Log(Exception ex)
		{
			LogManager.LogThread(ex);
		}

		protected static void Log(Level level, string message, params object[] stringParams)
		{
			Log(level, false, message, stringParams);
		}

		/// <summary>
		/// Messages flagged isExtra are dropped; only the others reach LogManager.
		/// </summary>
		protected static void Log(Level level, bool isExtra, string message, params object[] stringParams)
		{
			if (!isExtra)
			{
				LogManager.LogThread(level, message, stringParams);
			}
		}
		#endregion Private Members
	}
}
