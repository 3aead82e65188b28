/*
 * Builds a ModifiedJobState describing a job's changes, and keeps a lock-guarded table of such
 * states keyed by request Guid. CreateModifiedJobState raises BeforeModifiedJobStateCreated and
 * has every factory that can save the job run PrepareToSave. It then goes factory by factory,
 * gathering per-table object data states, deleted UIDs and per-object snapshots into the state,
 * and finally raises ModifiedJobStateCreated. When built for a new user, it also attaches pending
 * save data from PendingSaveStateManager; for a bid master it asks for full values and adds the
 * last-saved states of the child jobs.
 */
using System;
using System.Collections;

using TalvoNix.NetworkServices.BidBuild.Common;

namespace TalvoNix.JobServices
{
	public class ModifiedJobStateLoader
	{
		/// <summary>
		/// Maps a request Guid to a ModifiedJobState. The three accessors below all lock its
		/// SyncRoot, and looking up an unknown Guid returns null.
		/// </summary>
		private static Hashtable mModifiedStates = new Hashtable();
		public delegate void ModifiedJobStateCreatedEventHandler(Job job, ModifiedJobState state, bool isForNewUser);
		public static event ModifiedJobStateCreatedEventHandler ModifiedJobStateCreated;
		public static event ModifiedJobStateCreatedEventHandler BeforeModifiedJobStateCreated;

		#region Static Methods
		internal static ModifiedJobState GetModifiedState(Guid requestUid)
		{
			lock (mModifiedStates.SyncRoot)
			{
				return (ModifiedJobState)mModifiedStates[requestUid];
			}
		}
		internal static void SetModifiedState(Guid requestUid, ModifiedJobState state)
		{
			lock (mModifiedStates.SyncRoot)
			{
				mModifiedStates[requestUid] = state;
			}
		}
		internal static void ClearModifiedState(Guid requestUid)
		{
			lock (mModifiedStates.SyncRoot)
			{
				mModifiedStates.Remove(requestUid);
			}
		}

		/// <summary>
		/// Returns null and raises no events when job is null. isModifiedValuesOnly stays true
		/// unless the job is a bid master built for a new user, in which case objects are asked for
		/// full values rather than only modified ones.
		/// </summary>
		internal static ModifiedJobState CreateModifiedJobState(Job job, bool isForNewUser)
		{
			ModifiedJobState state = null;
			if (job != null)
			{
				bool isModifiedValuesOnly = true;
                state = new ModifiedJobState(job.Code);
				if (isForNewUser)
				{
					if (job.IsBidMaster)
					{
						isModifiedValuesOnly = false;
						Hashtable lastSavedStatesByJobUID = new Hashtable();
						// Child jobs with no last-saved state are skipped; a UID seen twice would
						// make Hashtable.Add throw.
						foreach (Job childJob in JobFactory.GetFactory().GetBusinessObjects((Job)BidMaster.Instance))
						{
							if (childJob.mLastSavedState != null)
							{
								lastSavedStatesByJobUID.Add(childJob.UID, childJob.mLastSavedState);
							}
						}
						state.SetLastSavedJobStates(lastSavedStatesByJobUID);
					}

					// need to send pending save data to new users
					PendingSaveStateManager.StorePendingData(job.Code, state);
				}

				state.SetIsModifiedValuesOnly(isModifiedValuesOnly);
                state.SaveID = job.SaveID;
                // Handlers run after the flags and SaveID are set, but before any factory has been
                // prepared or asked for objects.
                if (BeforeModifiedJobStateCreated != null)
				{
					BeforeModifiedJobStateCreated(job, state, isForNewUser);
				}
				ArrayList factories = new ArrayList();
				foreach (BusinessObjectFactory factory in BusinessObjectManager.Instance.GetAllFactories())
				{
					if (factory.CanSave(job))
					{
						factories.Add(factory);
					}
				}
				// All qualifying factories finish PrepareToSave before the gathering loop below
				// reads objects from any of them.
				foreach (BusinessObjectFactory factory in factories)
				{
                    factory.PrepareToSave(job);
                }
				foreach (BusinessObjectFactory factory in factories)
                {
                    // Get appropriate hashtable based on table name
                    Hashtable businessObjectsByTableName = new Hashtable();
                    Hashtable snapshotsByBusinessObjectUID = null;
                    Hashtable dbBusinessObjectsToSaveByTable = factory.GetBusinessObjectsToSave(job);

                    foreach (DictionaryEntry dbEntry in dbBusinessObjectsToSaveByTable)
                    {
                        string tableName = (string)dbEntry.Key;
                        ArrayList businessObjects = (ArrayList)dbEntry.Value;
                        ArrayList businessObjectDataStates = new ArrayList();
                        // Registered before its list fills, so a table whose objects all return a
                        // null data state still gets an empty list in the state.
                        businessObjectsByTableName.Add(tableName, businessObjectDataStates);
                        foreach (BusinessObject businessObject in businessObjects)
                        {
                            Hashtable snapshotValuesByColumnIndex;
                            BusinessObjectDataState objectDataState =
                                businessObject.GetModifiedObjectState(state, isModifiedValuesOnly, isForNewUser,
                                out snapshotValuesByColumnIndex);
                            if (objectDataState != null)
                            {
                                businessObjectDataStates.Add(objectDataState);
                            }
                            if (snapshotValuesByColumnIndex != null)
                            {
                                // Created lazily, so a factory whose objects produce no snapshots
                                // passes null to SetSnapshots. A UID appearing in two of the
                                // factory's tables would make Add throw.
                                if (snapshotsByBusinessObjectUID == null)
                                {
                                    snapshotsByBusinessObjectUID = new Hashtable();
                                }
                                snapshotsByBusinessObjectUID.Add(businessObject.UID, snapshotValuesByColumnIndex);
                            }
                        }
                    }

                    foreach (DictionaryEntry entry in businessObjectsByTableName)
                    {
                        state.SetBusinessObjectValues((string)entry.Key, (ArrayList)entry.Value);
                    }

                    Hashtable deletedObjectUidsByTable = factory.GetDeletedBusinessObjectUIDs(job);
                    if (deletedObjectUidsByTable != null)
                    {
                        foreach (DictionaryEntry entry in deletedObjectUidsByTable)
                        {
                            state.SetDeletedObjectUids((string)entry.Key, (ArrayList)entry.Value);
                        }
                    }

                    // Snapshots from all of this factory's tables are stored together under the
                    // factory's TableName, not under each table key.
                    state.SetSnapshots(factory.TableName, snapshotsByBusinessObjectUID);
                }

                // Raised last, once every factory's data is in the state.
                if (ModifiedJobStateCreated != null)
				{
					ModifiedJobStateCreated(job, state, isForNewUser);
				}
			}
			return state;
		}
		#endregion
	}
}
