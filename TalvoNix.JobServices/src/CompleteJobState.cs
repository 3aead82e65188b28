/*
 * Combines a stored job state with an optional modified state into one state that can be written
 * to and read from a stream. If the stored state holds only additional data, the modified state
 * supplies the values. Otherwise the stored values are kept and the modified state's changes are
 * merged into them. Serialize writes the base layout and then a flagged additional-data table,
 * which the stream constructor reads back in the same order.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using TalvoNix.NetworkServices.Common;

namespace TalvoNix.JobServices
{
	public class CompleteJobState : ModifiedJobState, IRequestData
	{
		public CompleteJobState(StoredJobState storedState, ModifiedJobState modifiedState) : base(storedState.JobCode)
		{
			mAdditionalData = storedState.AdditionalData;
			// With only additional data stored, CopyTo with true takes the values and save ID from
			// the modified state; a null modified state leaves them unset.
			if (storedState.IsAdditionalDataOnly)
			{
				if (modifiedState != null)
					modifiedState.CopyTo(this, true);
				return;
			}
			mSaveID = storedState.SaveID;
			mBusinessObjectDataLists = storedState.BusinessObjectValuesByTableName;
			if (modifiedState != null)
			{
				// CopyTo with false copies the bookkeeping but keeps the stored values and save
				// ID, ready for the merge that follows.
				modifiedState.CopyTo(this, false);
				PrepareDeltaValuesForMerge(mBusinessObjectDataLists, modifiedState.BusinessObjectValuesByTableName);
				Merge(modifiedState);
			}
		}

		protected CompleteJobState(Stream stream) : base(stream)
		{
			// Matches the flag that Serialize writes after the base layout.
			if (new BinaryReader(stream).ReadBoolean())
			{
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				binaryFormatter.Binder = new JobStateBinder();
				mAdditionalData = (Hashtable)binaryFormatter.Deserialize(stream);
			}
		}

		public override void Serialize(Stream stream)
		{
			base.Serialize(stream);

			BinaryWriter writer = new BinaryWriter(stream);
			bool hasAdditionalData = mAdditionalData != null;
			writer.Write(hasAdditionalData);
			if (hasAdditionalData)
			{
				BinaryFormatter binaryFormatter = new BinaryFormatter();
				binaryFormatter.Serialize(stream, mAdditionalData);
			}
		}

		public Hashtable GetSnapshotsByUID(string tableName)
		{
			// Yields null for a table name with no snapshots set.
			return (Hashtable)mSnapshots[tableName];
		}

		public Hashtable LastSavedJobStates
		{
			get { return mLastSavedJobStates; }
		}

		public void PopulatePendingSaveData(Hashtable pendingSaveRequestUids, Hashtable pendingSaveStates,
			Hashtable pendingLastSavedJobStates)
		{
			// Entries overwrite same-key entries in the caller's tables.
			if (mPendingSaveRequestUids != null)
			{
				pendingSaveRequestUids[JobCode] = mPendingSaveRequestUids;
				foreach (DictionaryEntry entry in mPendingSaveStates)
				{
					pendingSaveStates[entry.Key] = entry.Value;
				}
				foreach (DictionaryEntry entry in mPendingLastSavedJobStates)
				{
					pendingLastSavedJobStates[entry.Key] = entry.Value;
				}
			}
		}
	}
}
