/*
 * Exposes a set of deleted object UIDs, all stamped with one transaction UID, as a data reader
 * with two uniqueidentifier columns, UID and TransactionUID, plus matching SqlBulkCopy column
 * mappings. The constructor turns each UID into a DeletedObject row. Schema calls read static
 * lists that DeletedObject builds on first use, and value calls read the row at the base class's
 * CurrentPosition. Close drops the rows, after which IsClosed is true.
 */
namespace TalvoNix.TimesheetServices
{
	#region Using Directives

	using System;
	using System.Collections;
	using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Data;
	using DataAccess;

	#endregion Using Directives

	public class DeletedTSDataReader : BaseDataReader
	{
		#region Fields (2) 

		private List<DeletedObject> mDeletedObjects;

		#endregion Fields 

		#region Constructors and Destructors (1) 

		/// <summary>
		/// A null collection gives an empty reader; each element must be a Guid for the foreach
		/// cast, and duplicates are kept as separate rows.
		/// </summary>
		public DeletedTSDataReader(ICollection deletedBusinessObjectUids, Guid transactionUid)
		{
			mDeletedObjects = new List<DeletedObject>();
			if (deletedBusinessObjectUids != null)
			{
				foreach (Guid uid in deletedBusinessObjectUids)
				{
					mDeletedObjects.Add(new DeletedObject(uid, transactionUid));
				}
			}
		}

		#endregion Constructors and Destructors 

		#region Properties (2) 

		public override int FieldCount
		{
			get { return DeletedObject.FieldCount; }
		}

		public override bool IsClosed
		{
			// Closed means the row list is null, which only Close sets.
			get { return mDeletedObjects == null; }
		}

		protected override int RecordCount
		{
			// Reading this after Close throws NullReferenceException, since the list is then null.
			get { return mDeletedObjects.Count; }
		}

		#endregion Properties 

		#region Methods (8) 

		// Public Methods (5) 

		public override void Close()
		{
			mDeletedObjects = null;
			base.Close();
		}

		public override string GetDataTypeName(int i)
		{
			return DeletedObject.DataTypeNames[i];
		}

		public override Type GetFieldType(int i)
		{
			return DeletedObject.FieldTypes[i];
		}

		public override string GetName(int i)
		{
			return DeletedObject.FieldNames[i];
		}

		public override int GetOrdinal(string name)
		{
			// Returns -1 for an unknown name; the match is exact and case-sensitive.
			return DeletedObject.FieldNames.IndexOf(name);
		}

		public override object GetValue(int i)
		{
			// A new value array is built for each call and then indexed.
			return GetCurrentRecord().GetValues()[i];
		}

		public override int GetValues(object[] values)
		{
			// At most FieldCount values are copied: a one-element array gets only the UID and
			// returns 1, and an empty array copies nothing and returns 0.
			int count = Math.Min(FieldCount, values.Length);
			if (count > 0)
			{
				Array.Copy(GetCurrentRecord().GetValues(), values, count);
			}
			return count;
		}

		// Private Methods (2) 

		private DeletedObject GetCurrentRecord()
		{
			// CurrentPosition comes from the base reader and must lie between 0 and the row count
			// minus 1.
			return mDeletedObjects[CurrentPosition];
		}

		#endregion Methods 
        /// <summary>
        /// A shared static list in which each field name maps to a destination column of the same
        /// name.
        /// </summary>
        public static List<SqlBulkCopyColumnMapping> BulkCopyColumnMappings
        {
            get
            {
                return DeletedObject.BulkCopyColumnMappings;
            }
        }

    #region Class DeletedObject (2)

        private class DeletedObject
        {

            #region Fields (3)

            private static List<string> mFieldNames;
            private static List<string> mDataTypeNames;
            private static List<Type> mFieldTypes;
            private static List<SqlBulkCopyColumnMapping> mBulkCopyColumnMappings;

            public Guid Uid;
            public Guid TransactionUid;

            #endregion Fields

            #region Constructors (1)

            public DeletedObject(Guid uid, Guid transactionUid)
            {
                this.Uid = uid;
                this.TransactionUid = transactionUid;
            }

            #endregion Constructors

            #region Methods (1)

            // Public Methods (1)

            public object[] GetValues()
            {
                // Guid.Empty in either field is returned as DBNull.Value, so it is written as a
                // database NULL.
                return new object[] {Guid.Empty.Equals(Uid) ? Convert.DBNull : Uid,
                                     Guid.Empty.Equals(TransactionUid) ? Convert.DBNull : TransactionUid
                                    };
                                     
            }

            #endregion Methods

            #region Properties (3)

            public static int FieldCount
            {
                // Must equal the number of entries in FieldNames, DataTypeNames and FieldTypes,
                // since the reader indexes all of them by the same ordinal.
                get { return 2; }
            }

            public static List<string> FieldNames
            {
                get
                {
                    // Built on first access and shared by all readers afterwards.
                    if (mFieldNames == null)
                    {
                        mFieldNames = new List<string>();
                        mFieldNames.Add("UID");
                        mFieldNames.Add("TransactionUID");
                    }

                    return mFieldNames;
                }
            }

            public static List<string> DataTypeNames
            {
                get
                {
                    if (mDataTypeNames == null)
                    {
                        mDataTypeNames = new List<string>();
                        // Both columns report the SqlDbType name UniqueIdentifier.
                        mDataTypeNames.Add(Enum.GetName(typeof(System.Data.SqlDbType), SqlDbType.UniqueIdentifier));
                        mDataTypeNames.Add(Enum.GetName(typeof(System.Data.SqlDbType), SqlDbType.UniqueIdentifier));
                    }

                    return mDataTypeNames;
                }
            }

            public static List<Type> FieldTypes
            {
                get
                {
                    if (mFieldTypes == null)
                    {
                        mFieldTypes = new List<Type>();
                        mFieldTypes.Add(typeof(System.Guid));
                        mFieldTypes.Add(typeof(System.Guid));
                    }

                    return mFieldTypes;
                }
            }

            public static List<SqlBulkCopyColumnMapping> BulkCopyColumnMappings
            {
                get
                {
                    if (mBulkCopyColumnMappings == null)
                    {
                        mBulkCopyColumnMappings = new List<SqlBulkCopyColumnMapping>();
                        foreach (string fieldName in FieldNames)
                        {
                            mBulkCopyColumnMappings.Add(new SqlBulkCopyColumnMapping(fieldName, fieldName));
                        }
                    }
                    return mBulkCopyColumnMappings;
                }
            }


            #endregion Properties
        }
        #endregion Class DeletedObject (2)
	}
}
