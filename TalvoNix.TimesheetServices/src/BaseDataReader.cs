using System;
using System.Data;

namespace TalvoNix.TimesheetServices
{
	/// <summary>
	/// Forward-only reader over an in-memory list of rows, for SqlBulkCopy (TSDataReader,
	/// DeletedTSDataReader). Read moves CurrentPosition from -1 through RecordCount - 1; a
	/// subclass gives the count, the field metadata and the values of the current row.
	/// </summary>
	public abstract class BaseDataReader : IDataReader
	{
		private int mCurrentPosition = -1;

		protected abstract int RecordCount { get; }

		/// <summary>
		/// The index of the current row; -1 before the first Read.
		/// </summary>
		protected int CurrentPosition
		{
			get { return mCurrentPosition; }
		}

		public abstract int FieldCount { get; }

		public abstract bool IsClosed { get; }

		public abstract string GetDataTypeName(int i);

		public abstract Type GetFieldType(int i);

		public abstract string GetName(int i);

		public abstract int GetOrdinal(string name);

		public abstract object GetValue(int i);

		public abstract int GetValues(object[] values);

		public virtual void Close()
		{
			mCurrentPosition = -1;
		}

		public bool Read()
		{
			if (IsClosed || mCurrentPosition + 1 >= RecordCount)
			{
				return false;
			}
			mCurrentPosition++;
			return true;
		}

		public int Depth
		{
			get { return 0; }
		}

		public int RecordsAffected
		{
			get { return -1; }
		}

		public bool NextResult()
		{
			return false;
		}

		public DataTable GetSchemaTable()
		{
			throw new NotSupportedException();
		}

		public object this[int i]
		{
			get { return GetValue(i); }
		}

		public object this[string name]
		{
			get { return GetValue(GetOrdinal(name)); }
		}

		public bool IsDBNull(int i)
		{
			object value = GetValue(i);
			return value == null || value is DBNull;
		}

		public bool GetBoolean(int i) { return (bool)GetValue(i); }
		public byte GetByte(int i) { return (byte)GetValue(i); }
		public char GetChar(int i) { return (char)GetValue(i); }
		public DateTime GetDateTime(int i) { return (DateTime)GetValue(i); }
		public decimal GetDecimal(int i) { return (decimal)GetValue(i); }
		public double GetDouble(int i) { return (double)GetValue(i); }
		public float GetFloat(int i) { return (float)GetValue(i); }
		public Guid GetGuid(int i) { return (Guid)GetValue(i); }
		public short GetInt16(int i) { return (short)GetValue(i); }
		public int GetInt32(int i) { return (int)GetValue(i); }
		public long GetInt64(int i) { return (long)GetValue(i); }
		public string GetString(int i) { return (string)GetValue(i); }

		public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
		{
			byte[] data = (byte[])GetValue(i);
			if (buffer == null)
			{
				return data.Length;
			}
			int count = (int)Math.Max(0, Math.Min(length, data.Length - fieldOffset));
			Array.Copy(data, fieldOffset, buffer, bufferoffset, count);
			return count;
		}

		public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
		{
			string data = GetString(i);
			if (buffer == null)
			{
				return data.Length;
			}
			int count = (int)Math.Max(0, Math.Min(length, data.Length - fieldoffset));
			data.CopyTo((int)fieldoffset, buffer, bufferoffset, count);
			return count;
		}

		public IDataReader GetData(int i)
		{
			throw new NotSupportedException();
		}

		public void Dispose()
		{
			Close();
		}
	}
}
