/*
 * Singleton factory for role-to-account assignments; Initialize hands Init a prototype instance
 * and the "UserAccountRoleAssignments" table name. New assignments go through
 * CreateBusinessObject, paired with a CreateCommand that builds the object and a GetCommand keyed
 * on the role and account UIDs. CreateExistingBusinessObject turns stored rows into objects.
 * Lookups work either by UID or by the role and account pair. Access control is reported as not
 * allowed for this type.
 */
using System;
using System.Collections;
using TalvoNix.DataAccess;

namespace TalvoNix.JobServices
{
	public class UserAccountRoleAssignmentFactory : BusinessObjectFactory, ICloudObsoleteFactory
    {
        public static void Initialize()
        {
            mInstance.Init(new UserAccountRoleAssignment(), "UserAccountRoleAssignments");
        }

        private static readonly UserAccountRoleAssignmentFactory mInstance = new UserAccountRoleAssignmentFactory();

        public override Type GetRegisterDialogType()
		{
			return typeof(TalvoNix.JobServices.GUI.StandardRegisterDialog);
		}

		private UserAccountRoleAssignmentFactory() {}

		public override bool IsAccessControlAllowed
		{
			get
			{
				return false;
			}
		}

		public static UserAccountRoleAssignmentFactory GetFactory()
		{
			return mInstance ;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job) 
		{
			// The default assignment has both UIDs set to Guid.Empty.
			return CreateUserAccountRoleAssignment(job, Guid.Empty, Guid.Empty);
		}

		public UserAccountRoleAssignment CreateUserAccountRoleAssignment(Job job, Guid roleUID, Guid userAccountUID)
		{
			// The GetCommand's column values are the role and account UIDs, the same pair that
			// GetUserAccountRoleAssignment matches on.
			return (UserAccountRoleAssignment)CreateBusinessObject(job, 
				new CreateCommand(job, roleUID, userAccountUID), new GetCommand(roleUID, userAccountUID));
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(Guid roleUID, Guid userAccountUID)
			{
				mColumnValues["RoleUID"] = roleUID;
				mColumnValues["UserAccountUID"] = userAccountUID;
			}
		} 

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;
			private Guid mRoleUID;
			private Guid mUserAccountUID;

			public CreateCommand(Job job, Guid roleUID, Guid userAccountID)
			{
				mJob = job;
				mRoleUID = roleUID;
				mUserAccountUID = userAccountID;
			}

			protected Job GetJob()
			{
				return mJob;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new UserAccountRoleAssignment(mJob, mRoleUID, mUserAccountUID, (UserAccountRoleAssignmentFactory)factory);
			}
		}

		/// <summary>
		/// Fetches every assignment for the role, then scans for the first one whose account UID
		/// matches; the loop condition stops at the first match.
		/// </summary>
		public UserAccountRoleAssignment GetUserAccountRoleAssignment(Job job, Guid roleUID, Guid userAccountUID)
		{
			UserAccountRoleAssignment userAccountRoleAssignment = null;
			ArrayList userAccountRoleAssignments = GetBusinessObjects(job, "RoleUID", roleUID);
			// A null list, an empty list or no match all leave the result null.
			if (userAccountRoleAssignments != null)
			{
				for (int i = 0 ; i < userAccountRoleAssignments.Count && userAccountRoleAssignment == null ; i++)
				{
					UserAccountRoleAssignment ura = (UserAccountRoleAssignment)userAccountRoleAssignments[i];
					if (ura.UserAccountUID == userAccountUID)
						userAccountRoleAssignment = ura;
				}
			}
			return userAccountRoleAssignment;
		}

		public UserAccountRoleAssignment GetUserAccountRoleAssignment(Job job, Guid UID)
		{
			return (UserAccountRoleAssignment)GetBusinessObject(job, UID);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new UserAccountRoleAssignment(job, columnValues, this);
        }
    }
}
