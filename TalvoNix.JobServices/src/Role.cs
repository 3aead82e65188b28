using System;
using System.Data.SqlTypes;
using System.Windows.Forms;
using TalvoNix.UserInterface;
using TalvoNix.JobServices;
using System.Collections;
using TalvoNix.SecurityServices;
using TalvoNix.ActiveDirectoryServices;
using System.Data;
using TalvoNix.JobServices.GUI;

namespace TalvoNix.JobServices
{
    /// <summary>
    /// Role business object. A role is a container for <see cref="UserAccountRoleAssignment"/>
    /// business objects.
    /// </summary>
    [Serializable()]
    public class Role : BusinessObject
    {
        #region Constants

        /// <summary>
        /// Role description for old roles in older databases.
        /// </summary>
        public static readonly string AutomaticallyCreatedDuringUpgrade = "Automatically created during upgrade";

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an empty business object.
        /// </summary>
        protected internal Role()
            : base()
        {
        }

        /// <summary>
        /// Creates a business object with the specified name.
        /// </summary>
        /// <param name="job">The job attached to.</param>
        /// <param name="roleName">The unique name of the role.</param>
        /// <param name="factory">The role factory.</param>
        protected internal Role(Job job, string roleName, RoleFactory factory)
            : this(job, roleName, null, null, factory)
        {
        }

        /// <summary>
        /// Creates a new instance of the <see cref="Role"/> class
        /// </summary>
        /// <param name="job">The job owning the record</param>
        /// <param name="roleName">The value of the RoleName column</param>
        /// <param name="description">The value of the Description column</param>
        /// <param name="sourceId">The value of the SourceId column</param>
        /// <param name="factory">The factory object</param>
        protected internal Role(Job job, string roleName, string description, string sourceId, RoleFactory factory)
            : base(job, factory)
        {
            // Direct sets write the initial values without going through data column event
            // processing.
            this.SetColumnValueDirect("RoleName", roleName);
            this.SetColumnValueDirect("Description", description);
            this.SetColumnValueDirect("SourceId", sourceId);
        }

        /// <summary>
        /// Creates a business object that already exists, using the supplied column values,
        /// which are loaded from the data store.
        /// </summary>
        /// <param name="job">The job attached to.</param>
        /// <param name="columnValues">The table column values representing the role.</param>
        /// <param name="factory">The role factory.</param>
        protected internal Role(Job job, object[] columnValues, RoleFactory factory)
            : base(job, columnValues, factory)
        {
        }

        #endregion

        #region BusinessObject Members

        /// <summary>
        /// Returns the Type of the record dialog.
        /// </summary>
        /// <returns></returns>
        public override Type GetRecordDialogType()
        {
            return typeof(RoleRecordDialog);
        }

        /// <summary>
        /// Called immediately prior to deleting business object from the database. Allows business object to
        /// delete any dependent business objects first, to satisfy FK constraints.
        /// </summary>
        /// <param name="caller">The caller.</param>
        /// <returns></returns>
        protected override object[] DeleteEx(object caller)
        {
            // Assignments are deleted in one batch before the role row itself, because they
            // reference RoleUID.
            using (new BatchHelper(this.mJob, UserAccountRoleAssignmentFactory.GetFactory()))
            {
                ArrayList assignments = UserAccountRoleAssignmentFactory.GetFactory().GetBusinessObjects(this.mJob, "RoleUID", this.UID);

                // ToArray copies the list because deleting can change the collection being
                // iterated.
                foreach (UserAccountRoleAssignment assignment in assignments.ToArray())
                {
                    assignment.Delete(this);
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a business object having the same content or this object if the content is the same as this object.
        /// </summary>
        /// <param name="job"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
        {
            Role newInstance = null;

            if (!this.IsDeleted)
            {
                // The match is by RoleName, the unique descriptor, so a deleted role or a name
                // missing in the target job yields null.
                newInstance = ((RoleFactory)this.mFactory).GetRole(job, this.RoleName);
            }

            return newInstance;
        }

        public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
        {
            // Every column is read-only while the factory is cloud-locked, whatever the base rules
            // say.
            return this.mFactory.IsCloudLockedFactory || base.IsColumnReadOnly(columnName, inputSource);
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// RoleName is unique and is the display and descriptor field, so GetRole by name and
        /// GetCommand depend on that uniqueness.
        /// </summary>
        [DatabaseColumn("RoleName", SqlDbType.NVarChar, 100, IsDisplayField = true, IsUnique = true, IsUniqueDescriptor = true, HumanReadableIndex = 0)]
        public string RoleName
        {
            get
            {
                return this.GetColumnString("RoleName");
            }
            set
            {
                this.SetColumnValueDirect("RoleName", value);
            }
        }

        [DatabaseColumn("Description", SqlDbType.NVarChar, 100, HumanReadableIndex = 1)]
        public string Description
        {
            get
            {
                return this.GetColumnString("Description");
            }
            set
            {
                this.SetColumnValueDirect("Description", value);
            }
        }

        /// <summary>
        /// SourceId may be null for roles not tied to the identity service. When it is set it is
        /// unique, and the core sync looks roles up by it.
        /// </summary>
        [DatabaseColumn("SourceId", SqlDbType.NVarChar, 100, IsUnique = true, IsUniqueDescriptor = true, IsNullAllowed = true)]
        public string SourceId
        {
            get
            {
                return this.GetColumnString("SourceId");
            }
            set
            {
                this.SetColumnValueDirect("SourceId", value);
            }
        }

        #endregion

        #region Public Methods

        public UserAccountRoleAssignment AssignUserAccount(Guid userAccountUID)
        {
            return UserAccountRoleAssignmentFactory.GetFactory().CreateUserAccountRoleAssignment(this.mJob, this.UID, userAccountUID);
        }

        /// <summary>
        /// Returns the string representation of this object.
        /// </summary>
        /// <returns>The string representation of this object.</returns>
        public override string ToString()
        {
            return this.RoleName;
        }

        #endregion
    }
}
