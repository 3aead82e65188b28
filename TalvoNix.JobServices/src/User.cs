/*
 * Holds a directory user as a job-scoped business object whose Name, ObjectType, ObjectGuid and
 * ObjectSID are kept as database columns through the base class's column accessors. Instances are
 * made by a UserFactory, either from the four directory values or from a row of column values.
 * GetLikeInstance asks that factory for the same SID in another job, and GetDirectoryEntryInfo
 * rebuilds a directory entry from the stored columns.
 */
using System;
using System.Data;

using TalvoNix.UserInterface;
using TalvoNix.ActiveDirectoryServices;

namespace TalvoNix.JobServices
{
    [Serializable]
    public class User : BusinessObject
    {        

        /// <summary>
        /// Sets no columns and passes no job or factory to the base.
        /// </summary>
        protected internal User()
            : base()
        { 
        }

        protected internal User(Job job, string name, string objectType, Guid objectGuid, string objectSID, UserFactory factory)
            : base(job, factory)
        {
            // The four values are written with SetColumnValueDirect, the same call the property
            // setters use.
            SetColumnValueDirect("Name", name);
            SetColumnValueDirect("ObjectType", objectType);
            SetColumnValueDirect("ObjectGuid", objectGuid);
            SetColumnValueDirect("ObjectSID", objectSID);
        }

        /// <summary>
        /// columnValues is handed to the base unchanged; nothing here checks its length or order.
        /// </summary>
        protected internal User(Job job, object[] columnValues, UserFactory factory)
            : base(job, columnValues, factory)
        {
        }

        /// <summary>
        /// Users have no record dialog, so null is returned.
        /// </summary>
        public override Type GetRecordDialogType()
        {
            return null;
        }

        /// <summary>
        /// Finds the matching user in the given job by ObjectSID. A deleted user never has a like
        /// instance, and null is returned.
        /// </summary>
        public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
        {
            User like = null; 

            if (IsDeleted == false)
            {
                // The cast needs mFactory to be a UserFactory, which the constructors taking a
                // factory require.
                like = ((UserFactory) mFactory).GetUser(job, ObjectSID);
            }
            
            return like;
        }

        public DirectoryEntryInfo GetDirectoryEntryInfo()
        {
            // Built only from this record's stored Name, ObjectType, ObjectGuid and ObjectSID.
            return new DirectoryEntryInfo(1, this.Name, null, null, null, this.ObjectType, this.ObjectGuid, this.ObjectSID);
        }

        /// <summary>
        /// Marked read-only and as the display field, and ToString returns it too.
        /// </summary>
        [DatabaseColumn("Name", SqlDbType.NVarChar, 100, IsReadOnly=true, IsDisplayField=true)]
        public string Name
        {
            get
            {
                return GetColumnString("Name");
            }
            set
            {
                SetColumnValueDirect("Name", value);
            }
        }

        [DatabaseColumn("ObjectType", SqlDbType.NVarChar, 50)]
        public string ObjectType
        {
            get
            {
                return GetColumnString("ObjectType");
            }
            set
            {
                SetColumnValueDirect("ObjectType", value);
            }
        }

        [DatabaseColumn("ObjectGuid", SqlDbType.UniqueIdentifier, 16)]
        public Guid ObjectGuid
        {
            get
            {
                return GetColumnGuid("ObjectGuid");
            }
            set
            {
                SetColumnValueDirect("ObjectGuid", value);
            }
        }

        /// <summary>
        /// Unique and nullable; GetLikeInstance matches users across jobs on this value.
        /// </summary>
        [DatabaseColumn("ObjectSID", SqlDbType.NVarChar, 200, IsUnique=true, IsNullAllowed=true)]
        public string ObjectSID
        {
            get
            {
                return GetColumnString("ObjectSID");
            }
            set
            {
                SetColumnValueDirect("ObjectSID", value);
            }
        }

        public override string ToString()
        {
            // The text shown for a user is its Name column, so it matches the display field.
            return Name;
        }
    }
}
