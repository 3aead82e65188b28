/*
 * Writes a timesheet job's state to a stream and rebuilds it in the same order: job code, save ID,
 * list count, each business-object data list, then the deleted-object UID table. Serialize and the
 * stream constructor must change together.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;

namespace TalvoNix.TimesheetServices
{
	public class TimesheetJobState : BaseJobState, IRequestData
	{
		#region Constructors (2)

		public TimesheetJobState()
			: base("HDLibrary")
		{
		}

		protected TimesheetJobState(Stream stream)
		{
			// Disposing the BinaryReader also closes the stream passed in, so the caller cannot
			// reuse it afterward.
			using (BinaryReader reader = new BinaryReader(stream))
			{
				BinaryFormatter bf = new BinaryFormatter();
				bf.Binder = new JobStateBinder();
				mJobCode = reader.ReadString();
				mSaveID = reader.ReadInt32();

				int numLists = reader.ReadInt32();
				for (int i = 0; i < numLists; i++)
				{
					// Uses the same false, true flags that Serialize passes.
					DeserializeBusinessObjectDataList(stream, reader, false, true);
				}

				mDeletedObjectUids = (Hashtable)bf.Deserialize(stream);
			}
		}

		#endregion Constructors

		#region IRequestData Members

		public void Serialize(Stream stream)
		{
			BinaryWriter writer = new BinaryWriter(stream);
			BinaryFormatter bf = new BinaryFormatter();

			writer.Write(mJobCode);
			writer.Write(mSaveID);

			writer.Write(mBusinessObjectDataLists.Count);
			foreach (DictionaryEntry de in mBusinessObjectDataLists)
			{
				string tableName = (string)de.Key;
				ArrayList list = (ArrayList)de.Value;

				string prefix = null;
				// The factory supplies each table's column layout for writing its list.
				BusinessObjectFactory factory = BusinessObjectManager.Instance.GetFactory(tableName,
					out prefix);

				ColumnInfo[] columnInfos = factory.DatabaseCommandColumnInfos;

				SerializeBusinessObjectDataList(stream, writer, false, true, factory, tableName, list,
					columnInfos);
			}

			// Written last because the constructor reads it only after every list.
			bf.Serialize(stream, mDeletedObjectUids);
		}

        #endregion
	}
}
