using System;

namespace TalvoNix.JobServices
{
	/// This is a meta-table that tracks objects removed from the library.
	/// When libraries are merged, all objects in this table are transferred to the job that the library 
	/// is merged to, those objects' library assignment are set to null.
	[Serializable]
	public class DeletedObject : BusinessObject
	{
		protected internal DeletedObject()
			: base ()
		{
		}

		/// <summary>
		/// The factory table name and UID are written straight into the column values, which
		/// together identify which removed record this entry stands for.
		/// </summary>
		protected internal DeletedObject(Job job, string factoryTableName, Guid uid, DeletedObjectFactory factory)
			: base(job, factory)
		{
			SetColumnValueDirect("FactoryTableName", factoryTableName);
			SetColumnValueDirect("BusinessObjectUID", uid);
		}

        /// <summary>
        /// Used when loading an existing row; the column values come from storage in column order.
        /// </summary>
        protected internal DeletedObject(Job job, Object[] columnValues, DeletedObjectFactory factory)
			: base(job, columnValues, factory)
        {
        }

        /// Gets the record BusinessObject type that is referenced by this deleted BusinessObject.
        public override Type GetRecordDialogType()
        {
            // Deleted-object entries have no record dialog, so callers must handle null.
            return null;
        }

		[DatabaseColumn("FactoryTableName", System.Data.SqlDbType.NVarChar, 50)]
		public string FactoryTableName 
		{
			get { return GetColumnString("FactoryTableName"); }
			set { SetColumnValueDirect("FactoryTableName", value); }
		}

		[DatabaseColumn("BusinessObjectUID", System.Data.SqlDbType.UniqueIdentifier, 16)]
		public Guid BusinessObjectUID 
		{
			get 
			{
				return GetColumnGuid("BusinessObjectUID");
			}
			set 
			{
				// Stored through the safe Guid setter, unlike the table name, which is set
				// directly.
				SetSafeDbGuidDirect("BusinessObjectUID", value);
			}
		}
    }

	public class DeletedObjectFactory : BusinessObjectFactory
	{
		private static readonly DeletedObjectFactory mInstance = new DeletedObjectFactory();

		public static void Initialize()
		{
			mInstance.Init(new DeletedObject(), "DeletedObjects");
		}

		private DeletedObjectFactory()
			: base()
		{
		}

		public static DeletedObjectFactory GetFactory()
		{
			return DeletedObjectFactory.mInstance;
		}

		/// <summary>
		/// Not active in the bid master job, so removals are tracked only in other jobs.
		/// </summary>
		public override bool IsActive(Job job)
		{
			return !job.IsBidMaster;
		}

        /// <summary>
        /// No default record exists for this table; entries are only made through
        /// CreateDeletedObject.
        /// </summary>
        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            return null;
        }

		/// Creates a DeletedObject.
		/// The job to associate the DeletedObject to.
		/// The name of the factory table that the DeletedObject was.
		/// The UID of the object that was deleted.
        /// A DeletedObject instance.
        public DeletedObject CreateDeletedObject(Job job, string factoryTableName, Guid uid)
        {
            // Passes null as the last argument and casts the result, which is always a
            // DeletedObject because CreateCommand builds one.
            return (DeletedObject)CreateBusinessObject(job, new CreateCommand(job, factoryTableName, uid), null);
        }

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new DeletedObject(job, columnValues, this);
        }

        protected class CreateCommand : CreateBusinessObjectCommand
        {
            private Job mJob;
            private string mFactoryTableName;
            private Guid mBusinessObjectUid;

            public CreateCommand(Job job, string factoryTableName, Guid businessObjectUid)
                : base()
            {
                this.mJob = job;
                this.mFactoryTableName = factoryTableName;
                this.mBusinessObjectUid = businessObjectUid;
            }

            protected Job GetJob()
            {
                return mJob;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new DeletedObject(mJob, mFactoryTableName, mBusinessObjectUid, (DeletedObjectFactory)factory);
            }

            /// <summary>
            /// Always true, so every deletion adds a new entry rather than reusing a matching one;
            /// the same UID can appear more than once.
            /// </summary>
            public override bool IsAlwaysCreateNew
            {
                get { return true; }
            }
        }
	}
}
