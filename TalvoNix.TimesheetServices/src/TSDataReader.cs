/*
 * Feeds business object data states to a bulk copy as the rows of a data reader, with the column
 * layout taken from a TSFactory's bulk copy columns. The constructor copies the states into a
 * private list and fixes the field count. GetValue maps each reader column to a value in the
 * current state, converts it with GetSqlValue, and fills the final column with the transaction
 * UID. Close drops the factory and the states, and IsClosed checks for exactly that.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;

namespace TalvoNix.TimesheetServices
{
	#region TSDataReader

	public class TSDataReader : BaseDataReader
	{
		/// <summary>
		/// A null objectDataStates gives a reader with zero records. FieldCount is read once from
		/// the factory's column array, and its last entry is the column that receives the
		/// transaction UID.
		/// </summary>
		public TSDataReader(ICollection objectDataStates, TSFactory factory, Guid transactionUid)
		{
			this.mFactory = factory;
			this.mTransactionUid = transactionUid;
			this.mObjectDataStates = new List<BusinessObjectDataState>();
			if (objectDataStates != null)
			{
				foreach (BusinessObjectDataState state in objectDataStates)
				{
					this.mObjectDataStates.Add(state);
				}
			}
			this.mFieldCount = this.mFactory.BulkCopyColumns.Length;
		}

		public override void Close()
		{
			this.mFactory = null;
			this.mObjectDataStates = null;
			base.Close();
		}

		public override bool IsClosed
		{
			get { return (this.mObjectDataStates == null); }
		}

		public override int FieldCount
		{
			get { return this.mFieldCount; }
		}

		public override string GetDataTypeName(int i)
		{
			return Enum.GetName(typeof(SqlDbType), this.Columns[i].Type);
		}

		public override Type GetFieldType(int i)
		{
			return (this.Columns[i].mDotNetType);
		}

		public override string GetName(int i)
		{
			return this.ColumnNames[i];
		}

		/// <summary>
		/// Unknown names return -1 instead of throwing.
		/// </summary>
		public override int GetOrdinal(string name)
		{
			return !this.mFactory.BulkCopyColumnIndexes.ContainsKey(name) ? -1 : this.mFactory.BulkCopyColumnIndexes[name];
		}

		/// <summary>
		/// The last ordinal always yields the transaction UID, and every other ordinal is mapped
		/// through GetStateColumnIndex into the current state's ColumnValues. With five columns,
		/// ordinal 4 returns the transaction UID and ordinals 0 to 3 come from the state.
		/// </summary>
		public override object GetValue(int i)
		{
			return (i == this.mFieldCount - 1) ? GetSqlValue(Columns[i],mTransactionUid) :
				GetSqlValue(Columns[i], GetCurrentObjectState().ColumnValues[GetStateColumnIndex(i)]);
		}

		public override int GetValues(object[] values)
		{
			// Copies at most as many values as the array holds. Five fields into a three-slot
			// array fills slots 0 to 2 and returns 3.
			int count = Math.Min(this.mFieldCount, values.Length);

			if (count > 0)
			{
				// Each slot i gets the converted value of column i as returned by GetValue.
				for (int i = 0; i < count; i++)
				{
					values[i] = GetValue(i);
				}
			}

			return count;
		}

		private BusinessObjectDataState GetCurrentObjectState()
		{
			// The state is chosen by the base reader's CurrentPosition, so each row read moves to
			// the state at that index.
			return this.mObjectDataStates[this.CurrentPosition];
		}
		
		private ColumnInfo[] Columns
		{
			get { return this.mFactory.BulkCopyColumns; }
		}

		private string[] ColumnNames
		{
			get { return this.mFactory.BulkCopyColumnNames; }
		}

		protected override int RecordCount
		{
			get { return this.mObjectDataStates.Count; }
		}

		/// <summary>
		/// Empty values become DBNull for reference-type, GUID and DateTime columns, and a value
		/// equal to the column's DefaultValue also counts as empty. Strings in NVarChar or Char
		/// columns are cut to the column length, so a 13-character value in a 10-length column
		/// keeps its first 10 characters. For other value-type columns a null becomes DefaultValue,
		/// and a null info passes the value through unchanged.
		/// </summary>
		private object GetSqlValue(ColumnInfo info, object columnValue)
		{
			object sqlValue = columnValue;

			if (info != null)
			{
				if (IsEmptyValueStoredAsNull(info))
				{
					if (sqlValue == null || object.Equals(sqlValue, info.DefaultValue)) sqlValue = DBNull.Value;
					else if (sqlValue is string && (info.Type == SqlDbType.NVarChar || info.Type == SqlDbType.Char) && ((string)sqlValue).Length > info.Length)
					{
						sqlValue = ((string)sqlValue).Substring(0, info.Length);
					}
				}
				else if (sqlValue == null) sqlValue = info.DefaultValue;
			}

			return sqlValue;
		}

		private bool IsEmptyValueStoredAsNull(ColumnInfo info)
		{
			return (info != null && (!info.mDotNetType.IsValueType || info.Type == SqlDbType.UniqueIdentifier || info.Type == SqlDbType.DateTime));
		}

		/// <summary>
		/// Translates a database column ordinal to a position in the state's ColumnValues through
		/// the factory's second index map, giving -1 when the ordinal has no entry.
		/// </summary>
		private int GetStateColumnIndex(int dbColumnIndex)
		{
			return !this.mFactory.BulkCopyColumnIndexes2.ContainsKey(dbColumnIndex) ? -1 : this.mFactory.BulkCopyColumnIndexes2[dbColumnIndex];
		}

		private List<BusinessObjectDataState> mObjectDataStates;
		
		private TSFactory mFactory;
		
		private int mFieldCount;

		private Guid mTransactionUid;
	}

	#endregion
}
