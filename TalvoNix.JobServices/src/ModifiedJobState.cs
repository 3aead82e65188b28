/*
 * Holds a job's changed business object values together with save bookkeeping: deleted uids,
 * per-table snapshots, nested last-saved states keyed by Guid, and optional pending save data.
 * Serialize writes, in order, the job code, save ID, values-only flag, per-table value lists,
 * deleted uids, snapshots and nested states, then flagged pending and additional-data sections.
 * The stream constructor reads them back in that same order. Clone makes a deep copy by sending
 * the object through a memory stream. The setters fill the bookkeeping, CopyTo hands it to a
 * CompleteJobState, and the save helpers regroup values and deletions by table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

using TalvoNix.UtilityServices.Configuration;
using TalvoNix.UserInterface;
using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.NetworkServices.Common;

namespace TalvoNix.JobServices
{
	public class ModifiedJobState : BaseJobState, IRequestData
	{
		/// <summary>
		/// Stored in the stream and passed to each list's serialization, so writing and reading use
		/// the same layout.
		/// </summary>
		private bool mIsModifiedValuesOnly;
		protected Hashtable mSnapshots = new Hashtable();
		protected Hashtable mLastSavedJobStates = new Hashtable();
		/// <summary>
		/// These three stay null until SetPendingSaveData gets a request list; a null request list
		/// makes Serialize mark the pending section absent.
		/// </summary>
		protected Hashtable mPendingSaveStates;
		protected ArrayList mPendingSaveRequestUids;
		protected Hashtable mPendingLastSavedJobStates;

		/// <summary>
		/// Built lazily and not reset in this class, so a table added later gets no helper.
		/// </summary>
		private Dictionary<string, SaveHelper> mSaveHelpersByTableName;

		#region Construction

		public ModifiedJobState(string jobCode)
			: base(jobCode)
		{
		}

		internal void SetIsModifiedValuesOnly(bool isModifiedValuesOnly)
		{
			mIsModifiedValuesOnly = isModifiedValuesOnly;
		}

		#endregion

		#region Serialization
		/// <summary>
		/// Any change to the field order here must be matched in Serialize.
		/// </summary>
		internal ModifiedJobState(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			BinaryFormatter binaryFormatter = new BinaryFormatter();
			binaryFormatter.Binder = new JobStateBinder();

			mJobCode = reader.ReadString();
			mSaveID = reader.ReadInt32();
			mIsModifiedValuesOnly = reader.ReadBoolean();

			int count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				DeserializeBusinessObjectDataList(stream, reader, mIsModifiedValuesOnly, false);
			}
			mDeletedObjectUids = (Hashtable)binaryFormatter.Deserialize(stream);
			mSnapshots = (Hashtable)binaryFormatter.Deserialize(stream);

			count = reader.ReadInt32();
			for (int i = 0; i < count; i++)
			{
				Guid uid = new Guid(reader.ReadBytes(16));
				ModifiedJobState state = new ModifiedJobState(stream);
				mLastSavedJobStates.Add(uid, state);
			}

			if (reader.ReadBoolean())
			{
				mPendingSaveRequestUids = (ArrayList)binaryFormatter.Deserialize(stream);
				mPendingSaveStates = (Hashtable)binaryFormatter.Deserialize(stream);
				mPendingLastSavedJobStates = (Hashtable)binaryFormatter.Deserialize(stream);
			}

			if (reader.ReadBoolean())
			{
				mAdditionalData = (Hashtable)binaryFormatter.Deserialize(stream);
			}
		}

		public virtual void Serialize(Stream stream)
		{
			BinaryWriter writer = new BinaryWriter(stream);
			BinaryFormatter binaryFormatter = new BinaryFormatter();

			writer.Write(mJobCode);
			writer.Write(mSaveID);
			writer.Write(mIsModifiedValuesOnly);


			writer.Write(mBusinessObjectDataLists.Count);
			foreach (DictionaryEntry entry in mBusinessObjectDataLists)
			{
				string tableName = (string)entry.Key;
				ArrayList modifiedBusinessObjects = (ArrayList)entry.Value;
				string prefix;
				// The factory found for the table name supplies the column infos that shape how
				// the list is written.
				BusinessObjectFactory factory = BusinessObjectManager.Instance.GetFactory(tableName, out prefix);
				ColumnInfo[] columnInfos = factory.DatabaseCommandColumnInfos;

				SerializeBusinessObjectDataList(stream, writer, mIsModifiedValuesOnly, false,
					factory, tableName, modifiedBusinessObjects, columnInfos);
			}
			binaryFormatter.Serialize(stream, mDeletedObjectUids);
			binaryFormatter.Serialize(stream, mSnapshots);

			// Each nested state is written as its 16-byte Guid followed by its own full layout,
			// which the stream constructor reads back recursively.
			writer.Write(mLastSavedJobStates.Count);
			foreach (DictionaryEntry entry in mLastSavedJobStates)
			{
				writer.Write(((Guid)entry.Key).ToByteArray());
				((ModifiedJobState)entry.Value).Serialize(stream);
			}
			bool hasPendingData = mPendingSaveRequestUids != null;
			writer.Write(hasPendingData);
			if (hasPendingData)
			{
				binaryFormatter.Serialize(stream, mPendingSaveRequestUids);
				binaryFormatter.Serialize(stream, mPendingSaveStates);
				binaryFormatter.Serialize(stream, mPendingLastSavedJobStates);
			}
			bool hasAdditionalData = mAdditionalData != null;
			writer.Write(hasAdditionalData);
			if (hasAdditionalData)
			{
				binaryFormatter.Serialize(stream, mAdditionalData);
			}
		}
		#endregion
		/// <summary>
		/// The round trip gives independent tables and nested states, and the result is a plain
		/// ModifiedJobState unless this method is overridden.
		/// </summary>
		public virtual object Clone()
		{
			MemoryStream stream = new MemoryStream();
			Serialize(stream);
			stream.Position = 0;
			return new ModifiedJobState(stream);
		}

		#region Save Data Setting
		public void SetSnapshots(string tableName, Hashtable snapshotsByBusinessObjectUID)
		{
			// Hashtable.Add throws if snapshots for this table name were already set.
			mSnapshots.Add(tableName, snapshotsByBusinessObjectUID);
		}
		public void SetLastSavedJobStates(Hashtable modifiedJobStateByUID)
		{
			foreach (DictionaryEntry entry in modifiedJobStateByUID)
			{
				// Each state is cloned so later changes to the caller's states don't reach this
				// one; a Guid that is already present throws.
				mLastSavedJobStates.Add(entry.Key, ((ModifiedJobState)entry.Value).Clone());
			}
		}
		public void SetPendingSaveData(ArrayList pendingSaveRequestUids, Hashtable pendingSaveStates,
			Hashtable pendingLastSavedJobStates)
		{
			// A null request list leaves every pending field as it was.
			if (pendingSaveRequestUids != null)
			{
				mPendingSaveRequestUids = (ArrayList)pendingSaveRequestUids.Clone();
				mPendingSaveStates = GetDeepHashtableClone(pendingSaveStates);
				mPendingLastSavedJobStates = new Hashtable();
				if (pendingLastSavedJobStates != null)
				{
					foreach (DictionaryEntry entry in pendingLastSavedJobStates)
					{
						// Null entries stay null instead of being cloned.
						mPendingLastSavedJobStates.Add(entry.Key, entry.Value == null ? null : ((ModifiedJobState)entry.Value).Clone());
					}
				}
			}
		}
		#endregion

		internal void CopyTo(CompleteJobState state, bool copyBusinessObjectValues)
		{
			if (copyBusinessObjectValues)
			{
				// The values are prepared with no stored lists, then the same table and save ID
				// are shared with the target rather than copied.
				PrepareDeltaValuesForMerge(null, mBusinessObjectDataLists);
				state.mBusinessObjectDataLists = mBusinessObjectDataLists;
				state.mSaveID = mSaveID;
			}
			// Only the deleted uids are cloned; snapshots, last-saved states and pending data are
			// shared by reference, so a change through either object shows in both.
			state.mDeletedObjectUids = GetDeepHashtableClone(mDeletedObjectUids);
			state.mSnapshots = mSnapshots;
			state.mLastSavedJobStates = mLastSavedJobStates;
			state.mPendingSaveStates = mPendingSaveStates;
			state.mPendingSaveRequestUids = mPendingSaveRequestUids;
			state.mPendingLastSavedJobStates = mPendingLastSavedJobStates;
		}

		#region Used for Save
		public Dictionary<string, SaveHelper> GetSaveHelpersByTableName()
		{
			if (mSaveHelpersByTableName == null)
			{
				mSaveHelpersByTableName = new Dictionary<string, ModifiedJobState.SaveHelper>();

				foreach (DictionaryEntry entry in mBusinessObjectDataLists)
				{
					SaveHelper helper = new SaveHelper();
					helper.mPrefixedTableName = (string)entry.Key;
					helper.mBusinessObjectValues = (ArrayList)entry.Value;
					mSaveHelpersByTableName.Add(helper.mPrefixedTableName, helper);
				}

				// A table that has deletions but no value list gets a helper whose value list is
				// empty; the deletion list replaces the empty default.
				foreach (DictionaryEntry entry in mDeletedObjectUids)
				{
					SaveHelper helper;
					if (!mSaveHelpersByTableName.TryGetValue((string)entry.Key, out helper))
					{
						helper = new SaveHelper();
						helper.mPrefixedTableName = (string)entry.Key;
						mSaveHelpersByTableName.Add(helper.mPrefixedTableName, helper);
					}
					helper.mDeletedBusinessObjectUids = (ArrayList)entry.Value;
				}
			}
			return mSaveHelpersByTableName;
		}

		/// <summary>
		/// Resolves each helper's name to a factory and compares it by reference; the first match
		/// in enumeration order wins, and no match gives null and a null name.
		/// </summary>
		public SaveHelper GetSaveHelper(BusinessObjectFactory factory, out string prefixedTableName)
		{
			foreach (KeyValuePair<string, SaveHelper> entry in GetSaveHelpersByTableName())
			{
				prefixedTableName = entry.Key;
				string groupPrefix;
				BusinessObjectFactory testFactory = BusinessObjectManager.Instance.GetFactory(prefixedTableName, out groupPrefix);
				if (factory == testFactory)
				{
					return entry.Value;
				}
			}
			prefixedTableName = null;
			return null;
		}

		/// <summary>
		/// Both lists start empty, so a table with only values or only deletions still has non-null
		/// lists.
		/// </summary>
		public class SaveHelper
		{
			public string mPrefixedTableName;
			public ArrayList mBusinessObjectValues = new ArrayList();
			public ArrayList mDeletedBusinessObjectUids = new ArrayList();
		}
		#endregion
	}
}
