/*
 * Keeps a job's business object data as per-table lists of record states, along with per-table
 * deleted UIDs, a save ID and a free-form additional-data table, and converts all of it to a
 * compact binary stream and back. SerializeBusinessObjectDataList and
 * DeserializeBusinessObjectDataList handle one table at a time. Each table holds a header and
 * column names, then, for deltas, run-length record states and column-state words, then each
 * column's values down all rows, run-length encoded by WriteValue and ReadValue. Merge folds a
 * delta job state into this one, removing keys and overwriting whole rows or only flagged columns.
 * StoredJobState wraps the tables in a header and uses BinaryFormatter, limited on read by
 * JobStateBinder, for deleted UIDs and additional data. Its stream constructor must read fields in
 * exactly the order Serialize writes them.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using TalvoNix;
using TalvoNix.NetworkServices.Common;
using System.Collections.Generic;

namespace TalvoNix.JobServices
{
	//=================================================================================
	public abstract class BaseJobState
	{
		public enum FixedCacheID
		{
			Invalid = -3,
			NotAccessible = -2,
			NotPresent = -1
		}

		/// <summary>
		/// Leading byte of every value ReadValue reads. 0x01 to 0xF0 are the run length itself, and
		/// 0x00 marks one empty value with nothing after it. 0xFE is an empty run followed by an
		/// Int32 count, and 0xFD a longer run followed by an Int32 count and the value. NoRepeat is
		/// never written; it only tells WriteValue to leave out the flag byte.
		/// </summary>
		protected enum RepeatFlag : byte
		{
			SingleNull = 0x00,
			SmallRepeatMax = 0xF0,
			LargeRepeat = 0xFD,
			NullRepeat = 0xFE,
			NoRepeat = 0xFF
		}

		protected string mJobCode;
		/// <summary>
		/// Starts at -1 until set; Merge keeps whichever of the two states' save IDs is larger.
		/// </summary>
		protected int mSaveID = -1;
		/// <summary>
		/// Created lazily by SetAdditionalData, so it stays null until the first key is added.
		/// Serialize records that null as a false flag, and the stream constructor then leaves it
		/// null.
		/// </summary>
		protected Hashtable mAdditionalData;
		/// <summary>
		/// Maps a table name to an ArrayList of BusinessObjectDataState, one per record.
		/// Serialization and Merge both read and replace lists here by that name.
		/// </summary>
		protected Hashtable mBusinessObjectDataLists = new Hashtable();
		/// <summary>
		/// Maps a table name to an ArrayList of key values of deleted records. Merge removes those
		/// keys from this state's list for the same table.
		/// </summary>
		protected Hashtable mDeletedObjectUids = new Hashtable();

		protected BaseJobState()
		{
		}

		protected BaseJobState(string jobCode)
		{
			mJobCode = jobCode;
		}

		public override string ToString()
		{
			return string.Format("{0} ({1})", this.GetType().Name, mJobCode);
		}

		#region Properties

		public virtual object JobDescriptor
		{
			get { return mJobCode; }
		}

		public string JobCode
		{
			get { return mJobCode; }
		}

		public int SaveID
		{
			get { return mSaveID; }
			set { mSaveID = value; }
		}

		public virtual void SetBusinessObjectValues(string prefixedTableName, ArrayList businessObjectValues)
		{
			// Hashtable.Add throws ArgumentException when the name is already present, so each
			// table name can be registered only once this way; Merge replaces lists through the
			// indexer instead.
			mBusinessObjectDataLists.Add(prefixedTableName, businessObjectValues);
		}

		public Hashtable BusinessObjectValuesByTableName
		{
			get { return mBusinessObjectDataLists; }
		}

		public ArrayList GetBusinessObjectDataList(string prefixedTableName)
		{
			// Returns null when no list is registered for the name, which
			// DeserializeBusinessObjectDataList and Merge both test for.
			return (ArrayList)mBusinessObjectDataLists[prefixedTableName];
		}

		public ICollection TableNames
		{
			// Live key collection of the table map; it reflects lists added or cleared later.
			get { return mBusinessObjectDataLists.Keys; }
		}

		public virtual void ClearBusinessObjectValues()
		{
			mBusinessObjectDataLists.Clear();
		}

		public void SetDeletedObjectUids(string prefixedTableName, ArrayList deletedObjectUids)
		{
			// Same Add behaviour: a second call for a table name throws rather than appending.
			mDeletedObjectUids.Add(prefixedTableName, deletedObjectUids);
		}

		public Hashtable DeletedBusinessObjectUidsByTableName
		{
			get { return mDeletedObjectUids; }
		}

        public ArrayList GetDeletedBusinessObjectUids(string prefixedTableName)
        {
            // Null when no deleted UIDs are recorded for the table.
            return (ArrayList)mDeletedObjectUids[prefixedTableName];
        }

		public virtual void SetAdditionalData(string key, object value)
		{
			// The table is created on first use. A repeated key throws from Hashtable.Add, while
			// Merge overwrites keys through the indexer.
			if (mAdditionalData == null)
			{
				mAdditionalData = new Hashtable();
			}
			mAdditionalData.Add(key, value);
		}

		public virtual Hashtable AdditionalData
		{
			get { return mAdditionalData; }
		}

		public virtual object GetAdditionalData(string key)
		{
			// Returns null both when no additional data exists and when the key is absent.
			if (mAdditionalData != null)
			{
				return mAdditionalData[key];
			}
			return null;
		}

		#endregion


		#region Abstract members

		/// <summary>
		/// These defaults resolve everything from the BusinessObjectManager factory, and the ones
		/// below ignore their tableName argument. They are virtual so a subclass can answer per
		/// table. The prefixed name returned through the out parameter is discarded here.
		/// </summary>
		public virtual BusinessObjectFactory GetFactory(string prefixedTableName)
		{
			string xx;
			return BusinessObjectManager.Instance.GetFactory( prefixedTableName, out xx );
		}

		public virtual ColumnInfo GetColumnInfo(BusinessObjectFactory factory, string tableName, string columnName)
		{
			return factory.GetColumnInfo(columnName);
		}

		public virtual int GetNumberOfColumns(BusinessObjectFactory factory, string tableName)
		{
			return factory.GetNumberOfColumns();
		}

		public virtual bool IsKeyColumnIndex(BusinessObjectFactory factory, string tableName, int columnIndex)
		{
			// A column counts as the key when its index equals the factory's mKeyColumnIndex. Key
			// columns are written and read for every row even in modified-values-only mode.
			return (columnIndex == factory.mKeyColumnIndex);
		}

		public virtual ColumnInfo[] GetDatabaseCommandColumns(BusinessObjectFactory factory, string tableName)
		{
			// SerializeBusinessObjectDataList compares this array's length with the columns passed
			// in whenever it is not writing stored state.
			return factory.DatabaseCommandColumnInfos;
		}

		public virtual BusinessObjectDataState CreateObjectDataState(BusinessObjectFactory factory, string tableName, int columnCount, BusinessObjectState recordState)
		{
			// Creates a row with columnCount null slots and the given record state;
			// deserialization then fills the slots column by column.
			return new BusinessObjectDataState(new object[columnCount], recordState, null);
		}

		#endregion


		#region Custom Serialization Helpers

		/// <summary>
		/// Only lets the types of a job state's formatted parts (deleted UIDs, snapshots, pending
		/// save states and additional data) through deserialization.
		/// </summary>
		protected sealed class JobStateBinder : SerializationBinder
		{
			/// <summary>
			/// Deserialization fails unless every type in the stream is one of these; the formatter
			/// writes strings, numbers, dates and their arrays without asking for a type. Snapshot
			/// column values may be quantities, the additional data's tables bring their Version,
			/// and the bond cost item's snapshot is named because its assembly builds on this one.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				// Type.GetType with throwOnError false yields null for a name it cannot resolve.
				// Null matches none of the checks below, so an unresolvable type also ends in the
				// SerializationException.
				Type type = Type.GetType(typeName + ", " + assemblyName, false);
				// Quantity is tested with IsAssignableFrom, so any derived quantity type passes.
				// The bond snapshot is matched by the start of its assembly-qualified name, which
				// leaves the version and key parts of that name free.
				if (type == typeof(Hashtable) || type == typeof(ArrayList) || type == typeof(object[]) ||
					type == typeof(Guid) || type == typeof(BusinessObjectState) || type == typeof(Snapshot) ||
					type == typeof(Snapshot[]) || type == typeof(DataTable) || type == typeof(Version) ||
					(type != null && typeof(Quantity).IsAssignableFrom(type)) ||
					(type != null && type.AssemblyQualifiedName.StartsWith("TalvoNix.CostItemServices.BondCostItem+BondSnapshot, TalvoNix.CostItemServices,")))
				{
					return type;
				}

				throw new SerializationException("Unexpected type in job state: " + typeName);
			}
		}

		/// <summary>
		/// Encodes one run of repeatCount equal values of the given SQL type, using emptyValue as
		/// the column's empty marker so empty runs cost only a flag and count. Three rows of Int 7
		/// give 0x03 then Int32 7, and 300 rows of 7 give 0xFD, Int32 300, Int32 7. Five empty rows
		/// give 0xFE and Int32 5, and one empty row gives the single byte 0x00. A repeatCount of -1
		/// writes the bare value with no flag.
		/// </summary>
		protected static void WriteValue(BinaryWriter writer, SqlDbType dbType, object emptyValue, int repeatCount, object value)
		{
			try
			{
				RepeatFlag repeatFlag;

				if (repeatCount == -1)
				{
					repeatFlag = RepeatFlag.NoRepeat;
				}
				else if ((repeatCount == 1) && object.Equals(value, emptyValue))
				{
					repeatFlag = RepeatFlag.SingleNull;
				}
				else if (object.Equals(value, emptyValue))
				{
					// Any other empty run, including one longer than 240, uses NullRepeat, which
					// carries its count as an Int32 and no value.
					repeatFlag = RepeatFlag.NullRepeat;
				}
				else if (repeatCount > (byte)RepeatFlag.SmallRepeatMax)
				{
					repeatFlag = RepeatFlag.LargeRepeat;
				}
				else
				{
					// Counts from 1 to 240 are stored in the flag byte itself.
					repeatFlag = (RepeatFlag)repeatCount;
				}

				if (repeatFlag != RepeatFlag.NoRepeat)
				{
					writer.Write((byte)repeatFlag);
				}

				// NullRepeat and LargeRepeat are the only flags followed by an explicit Int32
				// count.
				if ((repeatFlag == RepeatFlag.NullRepeat) || (repeatFlag == RepeatFlag.LargeRepeat))
				{
					writer.Write(repeatCount);
				}

				// SingleNull and NullRepeat carry no value; ReadValue returns the column's empty
				// value for them.
				if ((repeatFlag != RepeatFlag.NullRepeat) && (repeatFlag != RepeatFlag.SingleNull))
				{
					if (dbType == SqlDbType.Bit)
					{
						writer.Write((bool)value);
					}
					else if (dbType == SqlDbType.TinyInt)
					{
						writer.Write((byte)value);
					}
					else if ((dbType == SqlDbType.Char) || (dbType == SqlDbType.NChar) || (dbType == SqlDbType.VarChar)
						|| (dbType == SqlDbType.NVarChar) || (dbType == SqlDbType.Text))
					{
						// A null string is written as empty, and ReadValue turns an empty string
						// back into the column's empty value, so null and empty text do not come
						// back as distinct values.
						writer.Write((value == null) ? string.Empty : (string)value);
					}
					else if (dbType == SqlDbType.Float)
					{
						writer.Write((double)value);
					}
					else if (dbType == SqlDbType.DateTime)
					{
						// Only the tick count is kept; DateTime.Kind is not written, and values
						// come back as Unspecified.
						writer.Write(((DateTime)value).Ticks);
					}
					else if (dbType == SqlDbType.Decimal)
					{
						writer.Write((decimal)value);
					}
					else if (dbType == SqlDbType.Int)
					{
						writer.Write((int)value);
					}
					else if (dbType == SqlDbType.UniqueIdentifier)
					{
						// Always 16 bytes, which ReadValue reads back with a fixed ReadBytes(16).
						writer.Write(((Guid)value).ToByteArray());
					}
					else if (dbType == SqlDbType.Image)
					{
						// Length-prefixed so the reader knows how many bytes belong to this value.
						byte[] data = (byte[])value;
						writer.Write(data.Length);
						writer.Write(data);
					}
					else
					{
						// Caught below and rewrapped with just its message.
						throw (new NotSupportedException("WriteValue() does not support " + dbType.ToString()));
					}
				}
			}
			catch (NotSupportedException ee)
			{
				throw (new ApplicationException(ee.Message, ee));
			}
			catch (Exception ee)
			{
				// Any other failure, such as an invalid cast when the value's runtime type does
				// not match dbType, is rewrapped with the type, empty value, count and value to
				// locate the bad cell.
				throw (new ApplicationException(
					string.Format("dbType: {0} emptyValue: <{1}> repeatCount: {2} value: <{3}>",
					dbType,
					(emptyValue == null) ? "null" : emptyValue.ToString(),
					repeatCount,
					(value == null) ? "null" : value.ToString()),
					ee));
			}
		}

		/// <summary>
		/// Reverse of WriteValue: reads the flag byte, sets repeatCount to the run length and
		/// returns the value, or emptyValue for the two empty flags. It always reads a flag byte
		/// first. Reading 0x03 then Int32 7 for an Int column returns 7 with repeatCount 3.
		/// </summary>
		protected static object ReadValue(BinaryReader reader, SqlDbType dbType, object emptyValue, out int repeatCount)
		{
			RepeatFlag repeatFlag = (RepeatFlag)reader.ReadByte();

			if (repeatFlag == RepeatFlag.NullRepeat)
			{
				repeatCount = reader.ReadInt32();
				return emptyValue;
			}

			if (repeatFlag == RepeatFlag.SingleNull)
			{
				repeatCount = 1;
				return emptyValue;
			}

			if (repeatFlag == RepeatFlag.LargeRepeat)
			{
				repeatCount = reader.ReadInt32();
			}
			else
			{
				// Any other flag byte is taken as the literal run length.
				repeatCount = (byte)repeatFlag;
			}

			if (dbType == SqlDbType.Bit)
			{
				return reader.ReadBoolean();
			}
			else if (dbType == SqlDbType.TinyInt)
			{
				return reader.ReadByte();
			}
			else if ((dbType == SqlDbType.Char) || (dbType == SqlDbType.NChar) || (dbType == SqlDbType.VarChar)
				|| (dbType == SqlDbType.NVarChar) || (dbType == SqlDbType.Text))
			{
				string s = reader.ReadString();
				// Empty text maps back to the column's empty value.
				return (s == string.Empty) ? emptyValue : s;
			}
			else if (dbType == SqlDbType.Float)
			{
				return reader.ReadDouble();
			}
			else if (dbType == SqlDbType.DateTime)
			{
				// Rebuilt from ticks, so the result has Unspecified kind.
				return new DateTime(reader.ReadInt64());
			}
			else if (dbType == SqlDbType.Decimal)
			{
				return reader.ReadDecimal();
			}
			else if (dbType == SqlDbType.Int)
			{
				return reader.ReadInt32();
			}
			else if (dbType == SqlDbType.UniqueIdentifier)
			{
				return new Guid(reader.ReadBytes(16));
			}
			else if (dbType == SqlDbType.Image)
			{
				int dataLength = reader.ReadInt32();
				return reader.ReadBytes(dataLength);
			}
			else
			{
				throw (new NotSupportedException("ReadValue() does not support " + dbType.ToString()));
			}
		}

		#endregion


		/// <summary>
		/// Reads one table written by SerializeBusinessObjectDataList with the same flags and
		/// returns its table name. Stored-state streams carry no record or column states, so rows
		/// are Unchanged and every serialized column value is read. Delta streams rebuild rows from
		/// record-state runs, then column-state words for Modified rows, then the values. Column
		/// names are mapped back through GetColumnInfo, so values land at each ColumnInfo's
		/// mColumnIndex even if the stream's column order differs from the factory's.
		/// </summary>
		public string DeserializeBusinessObjectDataList(Stream stream, BinaryReader reader, bool isModifiedValuesOnly, bool isStoredState)
		{
			string tableName = null;
			BusinessObjectDataState objectDataState;
			int repeatCount;

			if (isStoredState && isModifiedValuesOnly)
			{
				throw (new Exception("The isModifiedValues and isStoredState parameters are mutually exclusive."));
			}

			// A caller can pass its own reader so that consecutive tables are read from one stream
			// position, as the StoredJobState stream constructor does.
			if (reader == null)
			{
				reader = new BinaryReader(stream);
			}

			//
			// Get the table name, which will identify the type of objects
			//
			tableName = reader.ReadString();

			//
			// Get the number of columns and the number of rows
			//
			int serializedColumnCount = reader.ReadInt32();
			int rowCount = reader.ReadInt32();
			int i;

			// May be null. For stored state an existing list is filled in place, row by row in
			// list order.
			ArrayList businessObjectDataList = GetBusinessObjectDataList(tableName);
			BusinessObjectFactory factory = GetFactory(tableName);

			// An empty table carries no column names or values, so only the list is ensured here.
			if (rowCount == 0)
			{
				if (businessObjectDataList == null)
				{
					businessObjectDataList = new ArrayList();
					SetBusinessObjectValues(tableName, businessObjectDataList);
				}
			}
			else
			{
				///////////////////////////////////////////////////////////////////////////////////////
				// Now start deserializing
				///////////////////////////////////////////////////////////////////////////////////////
				//
				// Don't cache the Hashtable as it can be rebuilt depending on GetColumnInfo()
				//
				ColumnInfo[] serializedColumns = new ColumnInfo[serializedColumnCount];
				for (i = 0; i < serializedColumnCount; i++)
				{
					// Each name resolves to the current ColumnInfo, which supplies the index, SQL
					// type and empty value used to read that column.
					serializedColumns[i] = GetColumnInfo(factory, tableName, reader.ReadString());
				}

				// Rows are sized to the factory's full column count, not the serialized count, so
				// columns absent from the stream stay null.
				int actualColumnCount = GetNumberOfColumns(factory, tableName);
				ArrayList columnStatesByRecord = new ArrayList();
				int objectNumber = 0;

				if (isStoredState)
				{
					// An existing list is reused as is; only when none exists are rowCount
					// Unchanged rows created for the values to fill.
					if (businessObjectDataList == null)
					{
						businessObjectDataList = new ArrayList();
						SetBusinessObjectValues(tableName, businessObjectDataList);
						for (i = 0; i < rowCount; i++)
						{
							businessObjectDataList.Add(CreateObjectDataState(factory, tableName, actualColumnCount, BusinessObjectState.Unchanged));
						}
					}
				}
				else
				{
					// A delta always starts from a fresh list, added under the table name through
					// SetBusinessObjectValues.
					businessObjectDataList = new ArrayList();
					SetBusinessObjectValues(tableName, businessObjectDataList);

					//////////////////////////////////////////////////////////////////////////////////
					// Read in the record states first
					//////////////////////////////////////////////////////////////////////////////////
					while (objectNumber < rowCount)
					{
						// Record states come as runs with Unchanged as the empty value, so a run
						// of Unchanged rows is only a flag and count. Each run creates that many
						// rows with the run's state.
						BusinessObjectState recordState = (BusinessObjectState)ReadValue(reader, SqlDbType.Int, BusinessObjectState.Unchanged, out repeatCount);
						for (int objectRepeatCount = 0; objectRepeatCount < repeatCount; objectRepeatCount++)
						{
							businessObjectDataList.Add(CreateObjectDataState(factory, tableName, actualColumnCount, recordState));
							objectNumber++;
						}
					}

					//////////////////////////////////////////////////////////////////////////////////
					// Then read in the per-record column states
					//////////////////////////////////////////////////////////////////////////////////
					int stateColumnCount = (int)Math.Ceiling((double)actualColumnCount / 64.0);
					for (i = 0; i < businessObjectDataList.Count; i++)
					{
						BusinessObjectDataState objectDataState2 = (BusinessObjectDataState)businessObjectDataList[i];
						if (objectDataState2.RecordState != BusinessObjectState.Modified)
						{
							// Null means every serialized column of this row is read.
							columnStatesByRecord.Add(null);
						}
						else
						{
							ulong[] tmpStates = new ulong[stateColumnCount];

							for (int stateColumn = 0; stateColumn < stateColumnCount; stateColumn++)
							{
								tmpStates[stateColumn] = reader.ReadUInt64();
							}

							objectDataState2.SetColumnStates(tmpStates);

							// Decoded flags are kept per row for the value pass, where they are
							// indexed by each column's mColumnIndex.
							columnStatesByRecord.Add(BusinessObject.GetColumnStates(serializedColumnCount, tmpStates));
						}
					}
				}

				///////////////////////////////////////////////////////////////////////////////////
				// Read the values for each column across each row in the business object data list
				///////////////////////////////////////////////////////////////////////////////////
				for (int c = 0; c < serializedColumnCount; c++)
				{
					ColumnInfo insertCol = serializedColumns[c];
					int columnValueIndex = insertCol.mColumnIndex;
					SqlDbType dbType = insertCol.Type;
					object emptyValue = insertCol.DefaultValue;

					// The value stream is column-major, holding all rows of one column before the
					// next. objectNumber advances by whole runs.
					for (objectNumber = 0; objectNumber < rowCount; )
					{
						// In modified-values-only mode, a non-key column has values only for rows
						// without decoded flags or with this column's flag set. Other rows are
						// skipped before the next run is read.
						if (isModifiedValuesOnly && !IsKeyColumnIndex(factory, tableName, columnValueIndex))
						{
							for (; objectNumber < rowCount; objectNumber++)
							{
								bool[] changedColumns = (bool[])columnStatesByRecord[objectNumber];
								if ((changedColumns == null) || changedColumns[columnValueIndex])
								{
									break;
								}
							}
						}

						// If every remaining row was skipped, nothing more was written for this
						// column.
						if (objectNumber < rowCount)
						{
							object value = ReadValue(reader, dbType, emptyValue, out repeatCount);

							// The run is applied to consecutive rows, and the objectNumber bound
							// stops a run from reaching past the last row.
							for (int index = 0; (index < repeatCount) && (objectNumber < rowCount); index++, objectNumber++)
							{
								objectDataState = (BusinessObjectDataState)businessObjectDataList[objectNumber];
								bool[] changedColumns = null;
								if (!isStoredState && isModifiedValuesOnly && !IsKeyColumnIndex(factory, tableName, columnValueIndex))
								{
									changedColumns = (bool[])columnStatesByRecord[objectNumber];
								}
								// Rows whose column is not flagged keep their existing value.
								if ((changedColumns == null) || changedColumns[columnValueIndex])
								{
									objectDataState.ColumnValues[columnValueIndex] = value;
								}
							}
						}
					}
				}
			}

			return tableName;
		}

		/// <summary>
		/// Writes one table in the layout DeserializeBusinessObjectDataList reads, which must be
		/// called with the same isModifiedValuesOnly and isStoredState flags. Stored state writes
		/// only the header, column names and values; otherwise record states and column-state words
		/// come first. In modified-values-only mode, a non-key column's value is written only for
		/// rows whose decoded flags are absent or set for that column.
		/// </summary>
		public void SerializeBusinessObjectDataList(Stream stream, BinaryWriter writer, bool isModifiedValuesOnly, bool isStoredState,
			BusinessObjectFactory factory, string prefixedTableName, ArrayList businessObjectDataList, ColumnInfo[] columns)
		{
			int i;

			if (isStoredState && isModifiedValuesOnly)
			{
				throw (new Exception("The isModifiedValues and isStoredState parameters are mutually exclusive."));
			}

			// Only stored state may use a subset of columns; other output must include every
			// database command column.
			if (!isStoredState && columns.Length != GetDatabaseCommandColumns(factory, prefixedTableName).Length)
			{
				throw (new Exception("Cannot serialize modified values without all database columns."));
			}

			if (writer == null)
			{
				writer = new BinaryWriter(stream);
			}

			////////////////////////////////////////////////////////////////////////
			//
			// Line 1: tableName columnCount rowCount
			// Line 2: columnName, columnName ...
			// For each row:
			// 	  Line 3: RecordState stream
			//    For each modified column, a columnState stream
			// Line 4: column values
			//
			////////////////////////////////////////////////////////////////////////
			//
			// Get the number of columns and the number of rows
			//
			int columnCount = columns.Length;
			// The reader uses the column count written here to know how many column names follow.
			int rowCount = businessObjectDataList.Count;

			//
			// Write out the table name, as it identifies the business object class.
			//
			writer.Write(prefixedTableName);

			//
			// Write out the column count and row count.
			//
			writer.Write(columnCount);
			writer.Write(rowCount);

			// An empty table is just the header: name, column count and a zero row count.
			if (rowCount > 0)
			{
				//
				// Now we need to write out the column values, column names first
				//
				foreach (ColumnInfo info in columns)
				{
					writer.Write(info.mColumnName);
				}

				int repeatCount;

				//
				// We'll need this information later when we write out the column values
				//
				ArrayList columnStatesByRecord = new ArrayList();

				//
				// Used to compare against instead of null, since null is a valid value to compare.
				//
				object someThingThatCanNeverBeInTheList = new object();

				/////////////////////////////////////////////////////////////////////////
				//
				// Then serialize the record states
				//
				/////////////////////////////////////////////////////////////////////////
				repeatCount = 0;
				// Stored state writes no record states; the reader creates Unchanged rows itself.
				if (isStoredState)
				{
					;		// Nothing to write
				}
				else
				{
					// Consecutive rows with the same record state share a run, so states A, A, B
					// write a run of 2 for A then a run of 1 for B.
					BusinessObjectState currentState = BusinessObjectState.Unchanged;
					for (i = 0; i < rowCount; i++)
					{
						BusinessObjectDataState objectDataState = (BusinessObjectDataState)businessObjectDataList[i];

						//
						// The modified column values will be determined from the BusinessObjectDataState column
						// states and will be serialized after the record states
						//
						if (isModifiedValuesOnly)
						{
							// Decoded once per row here and used in the value pass to skip
							// unflagged columns.
							columnStatesByRecord.Add(BusinessObject.GetColumnStates(columnCount, objectDataState.ColumnStates));
						}

						//
						// Get the record state for the row
						//
						BusinessObjectState state = objectDataState.RecordState;

						if (i == 0)
						{
							currentState = state;
						}

						//
						// We have some repeat logic to shrink this
						//
						if (currentState == state)
						{
							repeatCount++;
						}
						else
						{
							WriteValue(writer, SqlDbType.Int, BusinessObjectState.Unchanged, repeatCount, currentState);
							currentState = state;
							repeatCount = 1;
						}
					}

					// Flushes the final run, which holds at least one row because rowCount is
					// positive here.
					WriteValue(writer, SqlDbType.Int, BusinessObjectState.Unchanged, repeatCount, currentState);
					//////////////////////////
					// Write column states
					//////////////////////////
					for (i = 0; i < rowCount; i++)
					{
						BusinessObjectDataState objectDataState = (BusinessObjectDataState)businessObjectDataList[i];

						// Full column-state words are written only for Modified rows, matching the
						// reader, which reads ceil(columns/64) words for each such row.
						if (objectDataState.RecordState == BusinessObjectState.Modified)
						{
							// Column states for modified objects must be serialized in their entirety.
							foreach (ulong stateWord in objectDataState.ColumnStates)
							{
								writer.Write(stateWord);
							}
						}
					}
				}

				//
				// Now serialize the actual column values by iterating through the column
				// infos, serializing each column value as we go
				//
				for (int c = 0; c < columnCount; c++)
				{
					ColumnInfo col = columns[c];
					int columnValueIndex = col.mColumnIndex;
					SqlDbType dbType = col.Type;
					object emptyValue = col.DefaultValue;

					try
					{
						repeatCount = 0;
						object value = null;

						// Builds runs of equal values down the column. Each run is written when
						// the value changes, and the last run once after the final row.
						for (i = 0; i < rowCount; i++)
						{
							//
							// If we just want modified values (or in a later call we just want the DatabaseCommand values),
							// we just look up the stored column states to see which column values have been modified
							//
							bool[] changedColumns = null;
							if (!isStoredState && isModifiedValuesOnly && !IsKeyColumnIndex(factory, prefixedTableName, columnValueIndex))
							{
								changedColumns = (bool[])columnStatesByRecord[i];
							}

							BusinessObjectDataState objectDataState = (BusinessObjectDataState)businessObjectDataList[i];
							// Rows whose value is not written get a fresh object that equals
							// nothing else. Consecutive rows like that form their own run, which
							// is dropped instead of written, matching the reader's skip.
							object valueToWrite = (((changedColumns == null) || changedColumns[columnValueIndex]))
								? objectDataState.ColumnValues[columnValueIndex]
								: someThingThatCanNeverBeInTheList;

							if (i == 0)
							{
								value = valueToWrite;
							}

							// Image values compare byte by byte, so identical blobs held in
							// separate arrays still join one run.
							if (AreColumnValuesEqual(dbType, value, valueToWrite))
							{
								repeatCount++;
							}
							else
							{
								if (value != someThingThatCanNeverBeInTheList)
								{
									WriteValue(writer, dbType, emptyValue, repeatCount, value);
								}
								value = valueToWrite;
								repeatCount = 1;
							}
						}

						if (value != someThingThatCanNeverBeInTheList)
						{
							WriteValue(writer, dbType, emptyValue, repeatCount, value);
						}
					}
					catch (Exception e)
					{
						// Wraps failures with the table, column name and index so the column that
						// failed can be found.
						throw (new ApplicationException(
							string.Format("tableName: {0} columnName: {1} columnIndex: {2}",
							prefixedTableName, col.mColumnName, columnValueIndex), e));
					}
				}
			}
		}

		/// <summary>
		/// object.Equals compares boxed numbers, strings and Guids by value but byte arrays by
		/// reference. So for Image columns, two arrays of equal length are also compared element by
		/// element. Two nulls count as equal.
		/// </summary>
		protected static bool AreColumnValuesEqual(SqlDbType dbType, object value1, object value2)
		{
			bool equal = object.Equals(value1, value2);

			if ((equal == false) && (dbType == SqlDbType.Image) && (value1 is byte[]) && (value2 is byte[])
				&& (((byte[])value1).Length == ((byte[])value2).Length))
			{
				equal = true;
				for (int i = 0; equal && (i < ((byte[])value1).Length); i++)
				{
					if (((byte[])value1)[i] != ((byte[])value2)[i])
					{
						equal = false;
					}
				}
			}

			return equal;
		}

		/// <summary>
		/// Makes an independent copy by a BinaryFormatter round trip through memory, so every key
		/// and value must be serializable; null in gives null out.
		/// </summary>
		internal static Hashtable GetDeepHashtableClone(Hashtable ht)
		{
			Hashtable retVal = null;
			if (ht != null)
			{
				MemoryStream memoryStream = new MemoryStream();
				BinaryFormatter formatter = new BinaryFormatter();
				formatter.Serialize(memoryStream, ht);
				memoryStream.Position = 0;
				retVal = (Hashtable)formatter.Deserialize(memoryStream);
				memoryStream.Close();
			}

			return retVal;
		}

		/// <summary>
		/// Folds deltaState into this state and returns the names of the tables it changed. Delta
		/// additional-data keys override, and the save ID rises to the larger one. For each
		/// registered factory's table, the stored list is either replaced by the delta list when
		/// empty, or rebuilt from a key-indexed table after removals and delta rows are applied.
		/// </summary>
		public virtual ArrayList Merge(BaseJobState deltaState)
		{
			ArrayList updatedTablesInfo = new ArrayList();
			// Keys taken from the delta's DeletedObjectFactory rows, grouped by the table name
			// each row names.
			Hashtable insertedValuesToRemoveBeforeMerge = GetPreviouslyDeletedUids( deltaState );

			/////////////////////////////////////////////////////////////////////////////////
			// Merge additional data
			/////////////////////////////////////////////////////////////////////////////////
			if (deltaState.mAdditionalData != null)
			{
				if (mAdditionalData == null)
				{
					// The delta's table is adopted by reference rather than copied, so both states
					// then share one additional-data table.
					mAdditionalData = deltaState.mAdditionalData;
				}
				else
				{
					foreach (DictionaryEntry deltaAdditionalEntry in deltaState.mAdditionalData)
					{
						mAdditionalData[deltaAdditionalEntry.Key] = deltaAdditionalEntry.Value;
					}
				}
			}

			// Keeps the higher save ID, so merging an older delta never lowers it.
			if (deltaState.mSaveID > mSaveID)
			{
				mSaveID = deltaState.mSaveID;
			}

			/////////////////////////////////////////////////////////////////////////////////
			// Merge tables
			/////////////////////////////////////////////////////////////////////////////////
			foreach (BusinessObjectFactory deltaFactory in BusinessObjectManager.Instance.GetAllFactories())
			{
				// Only tables with a registered factory are merged; lists under other names are
				// left as they are.
				ArrayList storedValueList = GetBusinessObjectDataList( deltaFactory.TableName );
				ArrayList deltaValueList = deltaState.GetBusinessObjectDataList( deltaFactory.TableName );
				ArrayList deltaDeletedValues = deltaState.GetDeletedBusinessObjectUids( deltaFactory.TableName );
				ArrayList tempNewValues = (ArrayList)insertedValuesToRemoveBeforeMerge[deltaFactory.TableName];

				// Empty or missing stored list: the delta list is taken by reference, and this
				// table's deleted UIDs and removal keys are not applied.
				if ((storedValueList == null) || (storedValueList.Count == 0))
				{
					// Object type is not in the stored state list
					//		Copy the delta list as is to the stored list (and overwrite any existing data)
					if (deltaValueList != null)
					{
						updatedTablesInfo.Add(deltaFactory.TableName);

						mBusinessObjectDataLists[deltaFactory.TableName] = deltaValueList;
					}
				}
				else if (((deltaValueList != null) && (deltaValueList.Count > 0))
					|| ((deltaDeletedValues != null) && (deltaDeletedValues.Count > 0))
                    || ((tempNewValues != null) && (tempNewValues.Count > 0)))
				{

					// A non-empty delta list, deleted UID list or removal list for the table
					// triggers a rebuild.
					updatedTablesInfo.Add(deltaFactory.TableName);

					// The rebuilt list comes from Hashtable values, so its row order need not
					// match the stored order.
					int keyColumnIndex = deltaFactory.mKeyColumnIndex;

					// Build index of objects currently in stored state
					Hashtable mergeValues = new Hashtable();
					foreach (BusinessObjectDataState dataState in storedValueList)
					{
						// Rows are indexed by key column value; Hashtable.Add throws if two stored
						// rows share a key.
						mergeValues.Add( dataState.ColumnValues[keyColumnIndex], dataState );
					}

					// Remove deleted objects
					if (deltaDeletedValues != null)
					{
						foreach (object deletedIndex in deltaDeletedValues)
						{
							mergeValues.Remove( deletedIndex );
						}
					}

                    // Remove objects inserted but later deleted
                    if (tempNewValues != null)
                    {
                        foreach (object deletedIndex in tempNewValues)
                        {
                            mergeValues.Remove(deletedIndex);
                        }
                    }

					// Add new objects or replace existing objects that were changed
					if (deltaValueList != null)
					{
						foreach (BusinessObjectDataState dataState in deltaValueList)
						{
							object idValue = dataState.ColumnValues[keyColumnIndex];
							bool[] tmpColumnStates = BusinessObject.GetColumnStates( dataState.ColumnValues.Length, dataState.ColumnStates );

							if (tmpColumnStates == null)
							{
								// General case - object is new or a complete replacement
								mergeValues[idValue] = dataState;
							}
							else
							{
								// Merge with state to override modified columns

								BusinessObjectDataState tmpRow = (BusinessObjectDataState)mergeValues[idValue];

								// A partial update uses the stored row with this key directly, so
								// that row must exist. The delta's record state and column-state
								// words replace the stored ones before the flagged values are
								// copied.
								tmpRow.SetRecordState( dataState.RecordState );
								tmpRow.SetColumnStates( dataState.ColumnStates );

								for (int i = 0; i < tmpColumnStates.Length; i++)
								{
									if (tmpColumnStates[i])
									{
										tmpRow.ColumnValues[i] = dataState.ColumnValues[i];
									}
								}
							}
						}
					}

					// Set merged object list to job context
					mBusinessObjectDataLists[deltaFactory.TableName] = new ArrayList(mergeValues.Values);
				}
			}

			// Each changed table's name appears once, in factory enumeration order.
			return updatedTablesInfo;
		}

		/// <summary>
		/// Scans the given state's DeletedObjectFactory list and groups each row's
		/// BusinessObjectUID under its FactoryTableName value. For example, rows (T, u1), (T, u2),
		/// (S, u3) give T mapped to [u1, u2] and S to [u3]. Returns an empty table, not null, when
		/// that list is absent.
		/// </summary>
		private Hashtable GetPreviouslyDeletedUids( BaseJobState jobState )
		{
			Hashtable retVal = new Hashtable();

            ArrayList dataStates = jobState.GetBusinessObjectDataList( DeletedObjectFactory.GetFactory().TableName );

			if (dataStates != null)
			{
				// Column positions are looked up by name in the factory's index map.
				int iTableNameIndex = (int)DeletedObjectFactory.GetFactory().mColumnValueIndices["FactoryTableName"];
				int iUidIndex = (int)DeletedObjectFactory.GetFactory().mColumnValueIndices["BusinessObjectUID"];

				foreach (BusinessObjectDataState tmpState in dataStates)
				{
					ArrayList uidList = (ArrayList)retVal[tmpState.ColumnValues[iTableNameIndex]];

					if (uidList == null)
					{
						uidList = new ArrayList();
						retVal.Add( tmpState.ColumnValues[iTableNameIndex], uidList );
					}

					// Add the UID to the list of entities for the table being deleted
					uidList.Add( tmpState.ColumnValues[iUidIndex] );
				}
			}
			return retVal;
		}

		/// <summary>
		/// Renames delta table keys to their unqualified form, the text after the last dot, and
		/// drops delta tables whose unqualified name is not in the stored map. With a stored map
		/// holding Items, delta key s.Items becomes Items and s.Other is removed. A qualified key
		/// stays as is when the delta already holds its unqualified name, and with a null stored
		/// map nothing is dropped.
		/// </summary>
		protected void PrepareDeltaValuesForMerge( Hashtable storedValuesByTableName, Hashtable deltaValuesByTableName )
		{
			ArrayList removeList = new ArrayList();
			ArrayList addList = new ArrayList();

			// Look at all tables in the delta, to see if they qualified table names
			foreach (DictionaryEntry deltaValuesEntry in deltaValuesByTableName)
			{
				string unqualifiedTableName = (string)deltaValuesEntry.Key;

                if (unqualifiedTableName.IndexOf('.') > -1)
                {
                    unqualifiedTableName = unqualifiedTableName.Substring(unqualifiedTableName.LastIndexOf('.') + 1);
                }

				if (storedValuesByTableName != null && storedValuesByTableName[unqualifiedTableName] == null)
				{
					// The table does not exist in stored state
					removeList.Add( deltaValuesEntry.Key );
				}
				else if (unqualifiedTableName.Equals(deltaValuesEntry.Key) == false)
				{
					// No unqualified version exists in the delta state, so move it
					if (deltaValuesByTableName.ContainsKey( unqualifiedTableName ) == false)
					{
						removeList.Add( deltaValuesEntry.Key );
						addList.Add( new DictionaryEntry( unqualifiedTableName, deltaValuesEntry.Value ) );
					}
				}
			}

			// Now do the actual move
			foreach (string s in removeList)
			{
				// Changes are applied after the loop because a Hashtable cannot be modified while
				// it is being enumerated.
				deltaValuesByTableName.Remove(s);
			}

			foreach (DictionaryEntry e in addList)
			{
				deltaValuesByTableName.Add(e.Key, e.Value);
			}
		}
	}

	/// <summary>
	/// Base class for job state that will be saved. Supports delta updates and
	/// consistent binary serialization of the saved state
	/// </summary>
	//=================================================================================
	public class StoredJobState : BaseJobState, IRequestData
	{
		/// <summary>
		/// When true, the stream holds only the header and additional data, with no tables or
		/// deleted UIDs.
		/// </summary>
		private bool mIsAdditionalDataOnly = false;
		/// <summary>
		/// Carried through the stream and exposed by IsDeltaState.
		/// </summary>
		private bool mIsDeltaState = false;

		public StoredJobState(string jobCode, bool isAdditionalDataOnly, bool isDeltaState)
			: base(jobCode)
		{
			mIsAdditionalDataOnly = isAdditionalDataOnly;
			mIsDeltaState = isDeltaState;
		}

		/// <summary>
		/// This constructor is used to get Stored State information back after
		/// binary serialization
		/// </summary>
		/// <param name="stream"></param>
		protected StoredJobState(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);
			BinaryFormatter formatter = new BinaryFormatter();
			// Only the formatter-written parts go through JobStateBinder; the tables use the
			// hand-written format.
			formatter.Binder = new JobStateBinder();

			mJobCode = reader.ReadString();
			mSaveID = reader.ReadInt32();
			mIsAdditionalDataOnly = reader.ReadBoolean();
			mIsDeltaState = reader.ReadBoolean();

			if (!mIsAdditionalDataOnly)
			{
				int tableCount = reader.ReadInt32();
				int i;
				for (i = 0; i < tableCount; i++)
				{
					// Tables are read as stored state, so each becomes a new list of Unchanged
					// rows filled with values; record and column states are not in the stream.
					DeserializeBusinessObjectDataList(stream, reader, false, true);
				}

                // For an additional-data-only stream this field keeps its initial empty table.
                mDeletedObjectUids = (Hashtable)formatter.Deserialize(stream);
            }

			bool hasAdditionalData = reader.ReadBoolean();
			if (hasAdditionalData)
			{
				// Otherwise mAdditionalData stays null, as it was when serialized.
				mAdditionalData = (Hashtable)formatter.Deserialize(stream);
			}
		}

		/// <summary>
		/// Writes the header, then, unless additional-data-only, the table count and each table in
		/// stored-state form. The deleted UIDs follow through BinaryFormatter, and last a presence
		/// flag and the additional data. Record and column states are not written, so a reloaded
		/// state has all rows Unchanged.
		/// </summary>
		public virtual void Serialize(Stream stream)
		{
			BinaryWriter writer = new BinaryWriter(stream);
			BinaryFormatter formatter = new BinaryFormatter();

			writer.Write(mJobCode);
			writer.Write(mSaveID);
			writer.Write(mIsAdditionalDataOnly);
			writer.Write(mIsDeltaState);

			if (!mIsAdditionalDataOnly)
			{
				writer.Write(mBusinessObjectDataLists.Count);

				foreach (DictionaryEntry valuesEntry in mBusinessObjectDataLists)
				{
					string tableName = (string)valuesEntry.Key;
					ArrayList businessObjectDataList = (ArrayList)(valuesEntry.Value);

					string prefixedTableName;
					// The factory is looked up by the map key, which is also the name written into
					// the stream, so every table key must resolve to a factory.
					BusinessObjectFactory factory = BusinessObjectManager.Instance.GetFactory( tableName, out prefixedTableName );
					// Only the database command columns are written, so any other column comes
					// back null after reloading.
					ColumnInfo[] columns = factory.DatabaseCommandColumnInfos;

					SerializeBusinessObjectDataList(stream, writer, false, true, factory, tableName,
						businessObjectDataList, columns);
				}
                
                // The deleted UID table must contain only types JobStateBinder accepts, or reading
                // it back fails.
                formatter.Serialize(stream, mDeletedObjectUids);
            }

			bool hasAdditionalData = (mAdditionalData != null);
			writer.Write(hasAdditionalData);
			if (hasAdditionalData)
			{
				// The same applies here: additional data must hold only binder-accepted types,
				// such as nested Hashtables, ArrayLists, DataTables or primitive values.
				formatter.Serialize(stream, mAdditionalData);
			}
		}

        public bool IsAdditionalDataOnly
        {
            get{ return mIsAdditionalDataOnly; }
        }


		public bool IsDeltaState
		{
			get { return mIsDeltaState; }
		}
	}
}
