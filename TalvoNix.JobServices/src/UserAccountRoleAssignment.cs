/*
 * Links one role to one user account through the RoleUID and UserAccountUID columns. Most other
 * properties are not stored on the assignment. Each access looks the account up through
 * UserAccountFactory and reads or writes that account's fields, so those values are shared by
 * every assignment of the same account. Deletion runs in two steps: VerifyCanBeDeleted refuses to
 * remove a role's only account assignment while the role still has accessible-object assignments,
 * and PostDelete then asks the account to delete itself if it is no longer used.
 * UserAccountRoleAssignmentFactory builds the instances.
 */
using System;
using System.Data;
using System.Collections;
using TalvoNix.DataAccess;
using TalvoNix.JobServices.GUI;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	[Serializable()]
	public class UserAccountRoleAssignment : BusinessObject
	{
		#region Constructors

		/// <summary>
		/// Parameterless constructor; the factory's Initialize passes an instance built this way to
		/// Init.
		/// </summary>
		protected internal UserAccountRoleAssignment() {}

		/// <summary>
		/// Used by the factory's CreateCommand for a new assignment; both key columns are set
		/// directly from the given UIDs.
		/// </summary>
		protected internal UserAccountRoleAssignment(Job job, Guid roleUID, Guid userAccountUID, 
			UserAccountRoleAssignmentFactory factory) : base(job, factory)
		{
			SetColumnValueDirect("RoleUID", roleUID);
			SetColumnValueDirect("UserAccountUID", userAccountUID);
		}

		/// <summary>
		/// Rebuilds an assignment from a stored row's column values; the factory's
		/// CreateExistingBusinessObject calls this.
		/// </summary>
		protected internal UserAccountRoleAssignment(Job job, object[] columnValues, 
			UserAccountRoleAssignmentFactory factory) : base(job, columnValues, factory) {}
		#endregion

		public override Type GetRecordDialogType()
		{
			return null; 
		}

		/// <summary>
		/// Matches a foreign assignment by its role and account UIDs rather than by its own UID.
		/// Returns null when foreignObject is not an assignment or when job has no assignment with
		/// that pair.
		/// </summary>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject foreignObject)
		{
			UserAccountRoleAssignment foreignAssignment = foreignObject as UserAccountRoleAssignment;
			if(foreignAssignment != null)
				foreignAssignment = ((UserAccountRoleAssignmentFactory)mFactory).
					GetUserAccountRoleAssignment(job, foreignAssignment.RoleUID, foreignAssignment.UserAccountUID);
			return foreignAssignment;
		}

        //This is also called by the client-server replication code when it detects that an assignment is being deleted.
        public override void VerifyCanBeDeleted()
		{
			base.VerifyCanBeDeleted();
            // Accessible-object assignments made to this role; a non-empty list means the role
            // still grants access to something.
            ArrayList roleAssignmentsWithGroupAccess = RoleAccessibleObjectAssignmentFactory.GetFactory().GetBusinessObjects(mJob, "RoleUID", RoleUID);

			// Blocks the delete only when the role grants access and this is its single account
			// assignment. For example, 3 object assignments and 1 account assignment throws, while
			// 2 account assignments lets this one be removed.
			if (roleAssignmentsWithGroupAccess.Count > 0 &&
				mFactory.GetBusinessObjects(mJob, "RoleUID", RoleUID).Count == 1)
			{
				string errorMessage = UIContent.UserAccountRoleAssignmentErrorDeleteInUse;
				System.Text.StringBuilder detailMessage = new System.Text.StringBuilder(); 
				detailMessage.AppendFormat("{0}\n", UIContent.UserAccountRoleAssignmentErrorDeleteInUseDetail);
				// Lists each accessible object on its own line of the detail text; object UIDs
				// that no longer resolve are left out.
				foreach (RoleAccessibleObjectAssignment roleAssignment in roleAssignmentsWithGroupAccess)
				{
					AccessibleObject accessibleObject = AccessibleObjectFactory.GetFactory().
						GetAccessibleObject(mJob, roleAssignment.AccessibleObjectUID);
					if (accessibleObject != null)
					{
						detailMessage.Append(accessibleObject.ToString()).Append("\n");
					}
				}
				throw new BusinessObjectDeleteException(errorMessage, detailMessage.ToString());
			}
		}

        //NEW in 18.0 - EVERY time a role assignment is deleted, the account it was for is checked to see if it's still
        //used for anything else. If not, the account is removed. This covers accounts that were created for cloud usage
        //of units rates and order sets.
        protected override void PostDelete(object caller, object[] args)
        {
            // Runs after the delete. The null-conditional skips DeleteIfUnused when the account
            // can no longer be found.
            UserAccountFactory.GetFactory().GetUserAccount(mJob, UserAccountUID)?.DeleteIfUnused();
        }

        #region Database columns
        /// <summary>
        /// Gets/sets the role that this assignment is for.
        /// </summary>
		[DatabaseColumn("RoleUID", SqlDbType.UniqueIdentifier, 16, IsMainRelation = true,
			FactoryName="TalvoNix.JobServices.RoleFactory", IsNullAllowed = false)]
		public Guid RoleUID
		{
			get 
			{
				return GetColumnGuid("RoleUID");
			}
			set
			{
				SetColumnValueDirect("RoleUID", value);
			}
		}

        /// <summary>
        /// Gets/sets the user account that this assignment is for.
        /// </summary>
		[DatabaseColumn("UserAccountUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName="TalvoNix.JobServices.UserAccountFactory", IsNullAllowed = false)]
		public Guid UserAccountUID
		{
			get 
			{
				return GetColumnGuid("UserAccountUID");
			}
			set
			{
				SetColumnValueDirect("UserAccountUID", value);
			}
        }

        /// <summary>
        /// Gets the name for this user account.
        /// </summary>
        [DatabaseColumn("AccountName", SqlDbType.NVarChar, 100, IsReadOnly = true, HumanReadableIndex = 0, IsDatabaseColumn = false, IsDisplayField = true)]
        public string AccountName
        {
            // Display-only values, not stored on the assignment (IsDatabaseColumn = false); each
            // one is read from the linked account and is null when no account is found.
            get { return GetUserAccount()?.Name; }
        }
        
        /// <summary>
        /// Gets the object type for this user account.
        /// </summary>
        [DatabaseColumn("AccountObjectType", SqlDbType.NVarChar, 100, IsReadOnly = true, HumanReadableIndex = 1, IsDatabaseColumn = false, IsDisplayField = true)]
        public string AccountObjectType
        {
            get { return GetUserAccount()?.ObjectType; }
        }

        /// <summary>
        /// The five tag properties are not stored on the assignment; the getter reads the linked
        /// account and gives Guid.Empty when no account is found.
        /// </summary>
        [DatabaseColumn("UserTag1UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 2.01f, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false)]
        public Guid  UserTag1UID
        {
            get { return GetUserAccount()?.UserTag1UID ?? Guid.Empty; }
            // Writes through to the account, so the new value shows on every assignment of that
            // account. The account must exist, because GetUserAccount's result is used without a
            // null check.
            set { GetUserAccount().UserTag1UID = value; }
        }

        [DatabaseColumn("UserTag2UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 2.02f, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false)]
        public Guid  UserTag2UID
        {
            get { return GetUserAccount()?.UserTag2UID ?? Guid.Empty; }
            set { GetUserAccount().UserTag2UID = value; }
        }

        [DatabaseColumn("UserTag3UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 2.03f, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false)]
        public Guid  UserTag3UID
        {
            get { return GetUserAccount()?.UserTag3UID ?? Guid.Empty; }
            set { GetUserAccount().UserTag3UID = value; }
        }

        [DatabaseColumn("UserTag4UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 2.04f, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false)]
        public Guid  UserTag4UID
        {
            get { return GetUserAccount()?.UserTag4UID ?? Guid.Empty; }
            set { GetUserAccount().UserTag4UID = value; }
        }

        [DatabaseColumn("UserTag5UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory", HumanReadableIndex = 2.05f, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false)]
        public Guid  UserTag5UID
        {
            get { return GetUserAccount()?.UserTag5UID ?? Guid.Empty; }
            set { GetUserAccount().UserTag5UID = value; }
        }

        /// <summary>
        /// UserDefined1 to UserDefined5 follow the same pattern as the tags, except that the getter
        /// gives null when no account is found.
        /// </summary>
        [DatabaseColumn("UserDefined1", SqlDbType.NVarChar, 250, HumanReadableIndex = 3.01f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false)]
        public string UserDefined1
        {
            get { return GetUserAccount()?.UserDefined1; }
            set { GetUserAccount().UserDefined1 = value; }
        }

        [DatabaseColumn("UserDefined2", SqlDbType.NVarChar, 250, HumanReadableIndex = 3.02f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false)]
        public string UserDefined2
        {
            get { return GetUserAccount()?.UserDefined2; }
            set { GetUserAccount().UserDefined2 = value; }
        }

        [DatabaseColumn("UserDefined3", SqlDbType.NVarChar, 250, HumanReadableIndex = 3.03f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false)]
        public string UserDefined3
        {
            get { return GetUserAccount()?.UserDefined3; }
            set { GetUserAccount().UserDefined3 = value; }
        }

        [DatabaseColumn("UserDefined4", SqlDbType.NVarChar, 250, HumanReadableIndex = 3.04f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false)]
        public string UserDefined4
        {
            get { return GetUserAccount()?.UserDefined4; }
            set { GetUserAccount().UserDefined4 = value; }
        }

        [DatabaseColumn("UserDefined5", SqlDbType.NVarChar, 250, HumanReadableIndex = 3.05f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false)]
        public string UserDefined5
        {
            get { return GetUserAccount()?.UserDefined5; }
            set { GetUserAccount().UserDefined5 = value; }
        }

        /// <summary>
        /// Nothing is cached, so every access to an account-backed property does a fresh factory
        /// lookup by UserAccountUID.
        /// </summary>
        private UserAccount GetUserAccount()
        {
            return UserAccountFactory.GetFactory().GetUserAccount(mJob, UserAccountUID);
        }

        #endregion
    }
}
