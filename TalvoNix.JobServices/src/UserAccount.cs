/*
 * Represents one directory account as a business object. Its name, object type, object GUID and
 * SID, five user tag references and five user-defined text values are stored as database columns
 * and read or written through the base column helpers. Changes to the name, tag or user-defined
 * columns are passed on to every role assignment in the same job that points at this account
 * through its UserAccountUID. Instances are matched across jobs by SID, can be turned into a
 * DirectoryEntryInfo, and can delete themselves when the base delete check allows it.
 */
using System;
using System.Data;

using TalvoNix;
using TalvoNix.UtilityServices;
using TalvoNix.UserInterface;
using TalvoNix.ActiveDirectoryServices;

namespace TalvoNix.JobServices
{
    [Serializable]
    public class UserAccount : BusinessObject
    {
        protected internal UserAccount()
            : base()
        {
        }

        /// <summary>
        /// Sets the four identity columns directly from the given values; the tag and user-defined
        /// columns are not set here.
        /// </summary>
        protected internal UserAccount(Job job, string name, string objectType, Guid objectGuid, string objectSID, UserAccountFactory factory)
            : base (job, factory)
        {
            SetColumnValueDirect("Name", name);
            SetColumnValueDirect("ObjectType", objectType);
            SetColumnValueDirect("ObjectGuid", objectGuid);
            SetColumnValueDirect("ObjectSID", objectSID);
        }

        /// <summary>
        /// Builds the account from an array of column values passed straight to the base
        /// constructor.
        /// </summary>
        protected internal UserAccount(Job job, object[] columnValues, UserAccountFactory factory)
            : base(job, columnValues, factory)
        {
        }

        /// <summary>
        /// Returns null, so no record dialog type is given for accounts.
        /// </summary>
        public override Type GetRecordDialogType()
        {
            return null;
        }

        /// <summary>
        /// Finds the account with the same ObjectSID through this object's factory in the given
        /// job; a deleted account always yields null.
        /// </summary>
        public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
        {
            UserAccount like = null; 

            if (IsDeleted == false)
            {
                like = ((UserAccountFactory) mFactory).GetUserAccount(job, ObjectSID);
            }

            return like;
        }

        /// <summary>
        /// Builds the entry from the account's name, type, GUID and SID, with the remaining
        /// arguments fixed as shown.
        /// </summary>
        public DirectoryEntryInfo GetDirectoryEntryInfo()
        {
            return new DirectoryEntryInfo(1, this.Name, null, null, null, this.ObjectType, this.ObjectGuid, this.ObjectSID);
        }

        /// <summary>
        /// Deletes the account only when VerifyCanBeDeleted passes; a BusinessObjectDeleteException
        /// ends the call quietly, while any other exception propagates.
        /// </summary>
        public void DeleteIfUnused()
        {
            try
            {
                VerifyCanBeDeleted();
            }
            catch (BusinessObjectDeleteException)
            {
                return;
            }

            Delete(this, true);
        }

        protected override void OnBusinessObjectUpdatedEx(string columnName, object oldValue, object newValue, bool alwaysFireEvent)
        {
            // The base handling runs first, and only then is the change forwarded to role
            // assignments.
            base.OnBusinessObjectUpdatedEx(columnName, oldValue, newValue, alwaysFireEvent);

            switch (columnName)
            {
                // A name change reaches assignments as "AccountName"; the tag and user-defined
                // columns keep their own names, and changes to ObjectType, ObjectGuid and
                // ObjectSID are not forwarded.
                case "Name":
                    UpdateAccountRoleAssignmentsColumn("AccountName", oldValue, newValue, alwaysFireEvent);  // Not a column name.
                    break;
                case "UserTag1UID":
                case "UserTag2UID":
                case "UserTag3UID":
                case "UserTag4UID":
                case "UserTag5UID":
                case "UserDefined1":
                case "UserDefined2":
                case "UserDefined3":
                case "UserDefined4":
                case "UserDefined5":
                    UpdateAccountRoleAssignmentsColumn(columnName, oldValue, newValue, alwaysFireEvent);
                    break;
            }
        }

        /// <summary>
        /// Looks up the assignments in this account's job whose UserAccountUID equals this UID, and
        /// calls OnBusinessObjectUpdated on each with the old value, new value and fire flag as
        /// received; as a virtual method, a subclass can change this forwarding.
        /// </summary>
        protected virtual void UpdateAccountRoleAssignmentsColumn(string columnName, object oldValue, object newValue, bool alwaysFireEvent)
        {
            foreach (UserAccountRoleAssignment roleAssignment in UserAccountRoleAssignmentFactory.GetFactory().GetBusinessObjects(mJob, "UserAccountUID", UID))
            {                
                roleAssignment.OnBusinessObjectUpdated(columnName, oldValue, newValue, alwaysFireEvent);
            }
        }

        /// <summary>
        /// The display field, and first in HumanReadableIndex order; ToString returns its value,
        /// and a change to it is forwarded as "AccountName".
        /// </summary>
        [DatabaseColumn("Name", SqlDbType.NVarChar, 100, IsReadOnly=true, HumanReadableIndex=0, IsDisplayField=true)]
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

        [DatabaseColumn("ObjectType", SqlDbType.NVarChar, 50, HumanReadableIndex=1, IsReadOnly=true)]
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
        /// The only column here marked both unique and nullable; GetLikeInstance matches on it.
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

        /// <summary>
        /// The five tag columns refer to UserTagFactory objects and take HumanReadableIndex 2.01 to
        /// 2.05, after Name at 0 and ObjectType at 1.
        /// </summary>
        [DatabaseColumn("UserTag1UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 2.01F, IsDisplayedInLookUpEdit = false)]
        public Guid UserTag1UID
        {
            get
            {
                return GetColumnGuid("UserTag1UID");
            }
            set
            {
                SetColumnValueDirect("UserTag1UID", value);
            }
        }

        [DatabaseColumn("UserTag2UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 2.02F, IsDisplayedInLookUpEdit = false)]
        public Guid UserTag2UID
        {
            get
            {
                return GetColumnGuid("UserTag2UID");
            }
            set
            {
                SetColumnValueDirect("UserTag2UID", value);
            }
        }

        [DatabaseColumn("UserTag3UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex=2.03F, IsDisplayedInLookUpEdit = false)]
        public Guid UserTag3UID
        {
            get
            {
                return GetColumnGuid("UserTag3UID");
            }
            set
            {
                SetColumnValueDirect("UserTag3UID", value);
            }
        }

        [DatabaseColumn("UserTag4UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex=2.04F, IsDisplayedInLookUpEdit = false)]
        public Guid UserTag4UID
        {
            get
            {
                return GetColumnGuid("UserTag4UID");
            }
            set
            {
                SetColumnValueDirect("UserTag4UID", value);
            }
        }

        [DatabaseColumn("UserTag5UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex=2.05F, IsDisplayedInLookUpEdit = false)]
        public Guid UserTag5UID
        {
            get
            {
                return GetColumnGuid("UserTag5UID");
            }
            set
            {
                SetColumnValueDirect("UserTag5UID", value);
            }
        }

        /// <summary>
        /// The five user-defined columns are 250-character text fields with hyperlinking allowed,
        /// indexed 3.01 to 3.05 after the tags.
        /// </summary>
        [DatabaseColumn("UserDefined1", SqlDbType.NVarChar, 250, HumanReadableIndex=3.01F, IsHyperlinkingAllowed=true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined1
        {
            get
            {
                return GetColumnString("UserDefined1");
            }
            set
            {
                SetColumnValueDirect("UserDefined1", value);
            }
        }

        [DatabaseColumn("UserDefined2", SqlDbType.NVarChar, 250, HumanReadableIndex=3.02F, IsHyperlinkingAllowed=true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined2
        {
            get
            {
                return GetColumnString("UserDefined2");
            }
            set
            {
                SetColumnValueDirect("UserDefined2", value);
            }
        }

        [DatabaseColumn("UserDefined3", SqlDbType.NVarChar, 250, HumanReadableIndex=3.03F, IsHyperlinkingAllowed=true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined3
        {
            get
            {
                return GetColumnString("UserDefined3");
            }
            set
            {
                SetColumnValueDirect("UserDefined3", value);
            }
        }

        [DatabaseColumn("UserDefined4", SqlDbType.NVarChar, 250, HumanReadableIndex=3.04F, IsHyperlinkingAllowed=true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined4
        {
            get
            {
                return GetColumnString("UserDefined4");
            }
            set
            {
                SetColumnValueDirect("UserDefined4", value);
            }
        }

        [DatabaseColumn("UserDefined5", SqlDbType.NVarChar, 250, HumanReadableIndex=3.05F, IsHyperlinkingAllowed=true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined5
        {
            get
            {
                return GetColumnString("UserDefined5");
            }
            set
            {
                SetColumnValueDirect("UserDefined5", value);
            }
        }

        /// <summary>
        /// Shows the account by its Name column.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
