/*
 * Tracks saves that have started but are not yet confirmed, so that a failed save can put the job
 * back as it was. PrepareForSave records, per save request Guid, the job, a clone of its
 * last-saved state, the ModifiedJobState built for the save, and each dirty or deleted object's
 * pre-save record and column states; it then accepts the changes. SaveComplete either updates the
 * cache or rolls those states back, and then drops every entry for the request. Requests for one
 * job code are kept in start order, and a failed request that is not the latest hands its rollback
 * data to the next request instead of the job. Object UIDs held in pending data are re-keyed when
 * BusinessObjectUidChanged fires.
 */
using System;
using System.Collections;

using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	public class PendingSaveStateManager
	{
		/// <summary>
		/// Maps save request Guid to table name, then to object UID, then to object[] { record
		/// state before save, compressed column states, or null for deletes }.
		/// </summary>
		private static Hashtable mPendingSaveStates;
		/// <summary>
		/// Maps job code to an ArrayList of its pending save request Guids, in the order
		/// PrepareForSave added them; the entry is removed when the list empties.
		/// </summary>
		private static Hashtable mPendingSaveRequestUids;
		private static Hashtable mJobBySaveRequestUid;
		/// <summary>
		/// Maps save request Guid to a clone of the job's last-saved state as it stood when that
		/// save began; there is no entry if the job had none.
		/// </summary>
		private static Hashtable mLastSavedStateBySaveRequestUid;
		private static Hashtable mModifiedJobStateBySaveRequestUid;

		static PendingSaveStateManager()
		{
			mPendingSaveStates = new Hashtable();
			mPendingSaveRequestUids = new Hashtable();
			mJobBySaveRequestUid = new Hashtable();
			mLastSavedStateBySaveRequestUid = new Hashtable();
			mModifiedJobStateBySaveRequestUid = new Hashtable();

			// A static constructor runs once, so this handler is attached a single time.
			BusinessObjectFactory.BusinessObjectUidChanged += new BusinessObjectFactory.BusinessObjectUidChangedHandler(
				HandleBusinessObjectUidChanged);
		}

		/// <summary>
		/// Re-keys the first pending entry found under oldUID to newUID and returns at once. If the
		/// same UID is pending in several requests or tables, only one entry is moved.
		/// </summary>
		private static void HandleBusinessObjectUidChanged(Job job, BusinessObjectFactory factory, Guid oldUID, Guid newUID)
		{
			foreach (Hashtable saveRequestStatesByTableName in mPendingSaveStates.Values)
			{
				foreach (Hashtable objectStatesByUid in saveRequestStatesByTableName.Values)
				{
					object objectState = objectStatesByUid[oldUID];
					if (objectState != null)
					{
						objectStatesByUid.Remove(oldUID);
						objectStatesByUid.Add(newUID, objectState);
						return;
					}
				}
			}
		}

		#region Internal Methods
		/// <summary>
		/// Copies this job's pending states and last-saved clones into new tables, but passes the
		/// request list itself. When no save is pending for the job code, the list is null and both
		/// tables are empty; a request with no clone contributes a null value.
		/// </summary>
		internal static void StorePendingData(string jobCode, ModifiedJobState state)
		{
			ArrayList saveRequestUids = (ArrayList)mPendingSaveRequestUids[jobCode];
			Hashtable pendingSaveStates = new Hashtable();
			Hashtable pendingLastSavedStates = new Hashtable();
			if (saveRequestUids != null)
			{
				foreach (Guid uid in saveRequestUids)
				{
					pendingSaveStates.Add(uid, mPendingSaveStates[uid]);
					pendingLastSavedStates.Add(uid, mLastSavedStateBySaveRequestUid[uid]);
				}
			}
			state.SetPendingSaveData(saveRequestUids, pendingSaveStates, pendingLastSavedStates);
		}
		internal static void RestorePendingData(CompleteJobState state)
		{
			// Passes the live static tables, not copies.
			state.PopulatePendingSaveData(mPendingSaveRequestUids, mPendingSaveStates, mLastSavedStateBySaveRequestUid);
		}
		internal static Job GetJob(Guid saveRequestUid)
		{
			return (Job)mJobBySaveRequestUid[saveRequestUid];
		}
		#endregion

		#region Private Methods
		private static ModifiedJobState PrepareForSave(Job job, Guid saveRequestUid, bool postSaveOperationFinishedNotification)
		{
			try
			{
				// Recorded first so GetJob can resolve the request while the save is pending.
				mJobBySaveRequestUid[saveRequestUid] = job;
				ArrayList saveRequestUids = (ArrayList)mPendingSaveRequestUids[job.Code];
				if (saveRequestUids == null)
				{
					// No pending save has been called on this job yet.  Start Fresh.
					saveRequestUids = new ArrayList();
					mPendingSaveRequestUids[job.Code] = saveRequestUids;
				}
				saveRequestUids.Add(saveRequestUid);
				if (job.mLastSavedState != null)
				{
					// Kept so SaveComplete can give this baseline back to the job or to the next
					// request on failure.
					mLastSavedStateBySaveRequestUid[saveRequestUid] = job.mLastSavedState.Clone();
				}
				// Raised before CreateModifiedJobState copies job.SaveID into the state, so a job
				// at 4 sends 5.
				job.SaveID++;
				job.LastSaved = BusinessObjectRequestProcessor.CurrentRequest.Time;

				// Built with isForNewUser false (modified values only), before any AcceptChanges
				// call below.
				ModifiedJobState modifiedState = ModifiedJobStateLoader.CreateModifiedJobState(job, false);
				mModifiedJobStateBySaveRequestUid[saveRequestUid] = modifiedState;

				job.AcceptChanges();

				Hashtable pendingSaveStatesByTable = new Hashtable();
				// Registered before it fills, so a request with nothing dirty or deleted still has
				// an empty entry for SaveComplete.
				mPendingSaveStates[saveRequestUid] = pendingSaveStatesByTable;

				ArrayList factories = new ArrayList();
				foreach (BusinessObjectFactory factory in BusinessObjectManager.Instance.GetAllFactories())
				{
					if (factory.CanSave(job))
					{
						factories.Add(factory);
					}
				}
				foreach (BusinessObjectFactory factory in factories)
				{
					foreach (DictionaryEntry entry in factory.GetBusinessObjectsToSave(job))
					{
						Hashtable pendingSaveStatesByUid = new Hashtable();
						pendingSaveStatesByTable[entry.Key] = pendingSaveStatesByUid;
						foreach (BusinessObject businessObject in (ArrayList)entry.Value)
						{
							if (businessObject.IsDirty)
							{
								// Captured before AcceptChanges so that SaveComplete can return
								// the object to this record state and these column states if the
								// save fails. Clean objects get no entry.
								pendingSaveStatesByUid[businessObject.UID] = new object[] { businessObject.RecordState, businessObject.GetColumnStatesCompressed(true) };
								businessObject.AcceptChanges();
							}
						}
					}
					Hashtable objectsToDelete = factory.GetDeletedBusinessObjectUIDs(job);
					if (objectsToDelete != null)
					{
						foreach (DictionaryEntry entry in objectsToDelete)
						{
							Hashtable pendingSaveStatesByUid = (Hashtable)pendingSaveStatesByTable[entry.Key];
							if (pendingSaveStatesByUid == null)
							{
								pendingSaveStatesByUid = new Hashtable();
								pendingSaveStatesByTable[entry.Key] = pendingSaveStatesByUid;
							}
							foreach (Guid uid in (ArrayList)entry.Value)
							{
								// A delete carries no column states and replaces any dirty entry
								// for the same UID in that table.
								pendingSaveStatesByUid[uid] = new object[] { BusinessObjectState.Deleted, null };
							}
						}
					}
					// After this, the factory's deleted list is empty; on failure, SaveComplete
					// re-adds these UIDs from the pending data or passes them to the next request.
					factory.ClearDeletedBusinessObjectUids(job);
				}
				return modifiedState;
			}
			finally
			{
				if (postSaveOperationFinishedNotification)
				{
					// Inside finally, so when requested the notification is posted even if a step
					// above throws.
					BusinessObjectRequestManager.PostLocalJobOperationFinishNotification(job.UID, JobOperationStatus.OperationFlags.JobStateSaved);
				}
			}
		}

		private static bool SaveComplete(Job job, Guid saveRequestUid, bool wasSaveSuccessful, bool isDeleteJob, bool isFromLocalClient)
		{
			// Looked up before the try so the finally block can remove this request from the job's
			// list whatever the outcome.
			ArrayList saveRequestUids = (ArrayList)mPendingSaveRequestUids[job.Code];
			try
			{
				if (wasSaveSuccessful)
				{
					if (isDeleteJob)
					{
						CachedJobStateManager.Instance.Delete(job.Code);
						JobFactory.GetFactory().OnRecentJobsChanged();
					}
					else
					{
						JobFactory.GetFactory().OnJobSaved(job);
						// Only a loaded live job has its cache entry updated, using the
						// ModifiedJobState stored for this request. If that update throws, the job
						// code's cache is deleted and completion continues.
						if (job.IsLoaded && job.IsLiveJob)
						{
							try
							{
								ModifiedJobState state = (ModifiedJobState)mModifiedJobStateBySaveRequestUid[saveRequestUid];
								CachedJobStateManager.Instance.Update(job.UniqueIdentifier, state);
							}
							catch (Exception exception)
							{
								LogManager.Log(exception);
								LogManager.Log(Level.Error, "Deleting cache for {0}.", job.Code);
								// Try to continue after cleaning out the cache.
								CachedJobStateManager.Instance.Delete(job.Code);
							}
						}
					}
				}
				else
				{
					if (UIHelper.IsUserInteractionAllowed)
					{
						string jobName = (job.IsLibraryJob) ? UIContent.PendingSaveStateManagerLibraryText :
							string.Format(UIContent.PendingSaveStateManagerJobText, job.ReadableCode);
						ErrorHandler.Instance.ShowError(string.Format("An unexpected error occurred while saving {0}, view the {1} for details.", 
							jobName, AppConfiguration.Instance.IsNetworkDeployment ? UIContent.PendingSaveStateManagerLogServer :
							UIContent.PendingSaveStateManagerLogClient));
					}

					// Rollback depends on position in the job's list. With requests [A, B, C], a
					// failed C (index 2 == Count - 1) gives the job its baseline back and restores
					// objects directly. A failed A hands its baseline and per-object entries to B,
					// so they are applied only if B fails in turn.
					int indexOfSaveRequestUid = saveRequestUids.IndexOf(saveRequestUid);
					Hashtable saveStatesByTableName = (Hashtable)mPendingSaveStates[saveRequestUid];
					// Null when the job had no last-saved state at prepare time, and that null is
					// then what gets restored.
					ModifiedJobState lastSavedJobState = (ModifiedJobState)mLastSavedStateBySaveRequestUid[saveRequestUid];
					Hashtable nextRequestStatesByTableName = null;
					if (indexOfSaveRequestUid == saveRequestUids.Count - 1)
					{
						// If entry is last, must be restored to the job.
						job.mLastSavedState = lastSavedJobState;
					}
					else
					{
						// Move the pendingSaveStates to the next pending request and restore LS to it.
						// Get this save's next request
						Guid nextRequestUid = (Guid)saveRequestUids[indexOfSaveRequestUid + 1];
						// Get its save states
						nextRequestStatesByTableName = (Hashtable)mPendingSaveStates[nextRequestUid];
						// Restore LS to it
						mLastSavedStateBySaveRequestUid[nextRequestUid] = lastSavedJobState;
					}

					foreach (DictionaryEntry tableEntry in saveStatesByTableName)
					{
						// Get a factory to restore the data back to it's pre-save condition
						string tableName = (string)tableEntry.Key;
						string prefix;
						BusinessObjectFactory factory = BusinessObjectManager.Instance.GetFactory(tableName, out prefix);
						// Only factories that can save this job restore entries, the same test
						// PrepareForSave used when recording them.
						if (factory.CanSave(job))
						{
							Hashtable saveStatesByUid = (Hashtable)tableEntry.Value;
							// Null both when this is the last request and when the next request
							// has no entry for this table. Moving an entry overwrites the next
							// request's own entry for that object, so its later rollback restores
							// the state from before this earlier save.
							Hashtable nextSaveStatesByUid = (nextRequestStatesByTableName == null) ? null :
								(Hashtable)nextRequestStatesByTableName[tableName];

							foreach (DictionaryEntry tableInfo in saveStatesByUid)
							{
								Guid buid = (Guid)tableInfo.Key;
								object[] stateInfo = (object[])tableInfo.Value;
								BusinessObjectState stateBeforeSave = (BusinessObjectState)stateInfo[0];
								if (stateBeforeSave == BusinessObjectState.Deleted)
								{
									if (nextSaveStatesByUid == null)
									{
										// no more pending requests for this table, restore to the deleted objects uid list.
										factory.AddBusinessObjectToDeletedList(job, tableName, buid);
									}
									else
									{
										// Move the pending delete entry to the next pending request
										nextSaveStatesByUid[buid] = stateInfo;
									}
								}
								else
								{
									// An object that can no longer be found is skipped: its state
									// is neither restored nor passed on.
									BusinessObject businessObject = factory.GetBusinessObject(job, buid);
									if (businessObject != null)
									{
										if (nextSaveStatesByUid == null)
										{
											// restore the record to whatever state it was in before saving
											businessObject.SetRecordState(stateBeforeSave, (ulong[])stateInfo[1]);
										}
										else
										{
											// Move the flag to the next request
											nextSaveStatesByUid[buid] = stateInfo;
										}
									}
								}
							}
						}
					}
				}
			}
			finally
			{
				// Runs on success and failure alike, so every table forgets the request; the job
				// code entry goes once its last pending request is removed.
				mModifiedJobStateBySaveRequestUid.Remove(saveRequestUid);
				saveRequestUids.Remove(saveRequestUid);
				if (saveRequestUids.Count == 0)
				{
					mPendingSaveRequestUids.Remove(job.Code);
				}
				mLastSavedStateBySaveRequestUid.Remove(saveRequestUid);
				mPendingSaveStates.Remove(saveRequestUid);
				mJobBySaveRequestUid.Remove(saveRequestUid);
			}
			return wasSaveSuccessful;
		}
		#endregion
	}
}
