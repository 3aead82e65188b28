using System;
using System.Collections.Generic;
using System.Data;
using System.Collections;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.ActiveDirectoryServices;
using System.Linq;
using System.Xml.Serialization;
using System.ComponentModel;
using TalvoNix.JobServices.GUI;
using TalvoNix.NetworkServices.Common;

namespace TalvoNix.JobServices
{
    /// <summary>
    /// Provides access to role business objects.
    /// </summary>
    public class RoleFactory : BusinessObjectFactory, ICloudLockedFactory
    {
        /// <summary>
        /// Initializes this business object factory.
        /// </summary>
        public static void Initialize()
        {
            RoleFactory.mInstance.Init(new Role(), "Roles");
        }

        /// <summary>
        /// Returns the binary serialized Type of the register dialog.
        /// </summary>
        /// <returns></returns>
        public override Type GetRegisterDialogType()
        {
            return typeof(RoleRegisterDialog);
        }

        /// <summary>
        /// Constructs a new instance of the factory.
        /// </summary>
        private RoleFactory()
            : base()
        {
        }

        /// <summary>
        /// Returns the instance of this factory.
        /// </summary>
        /// <returns></returns>
        public static RoleFactory GetFactory()
        {
            return RoleFactory.mInstance;
        }

        /// <summary>
        /// Creates a business object factory action consumer for the Role business object factory.
        /// </summary>
        /// <returns></returns>
        protected override BusinessObjectFactoryActionConsumer CreateActionConsumer()
        {
            return new RoleFactoryActionConsumer(this);
        }

        /// <summary>
        /// Creates a NULL, transient business object, used to ask the business object about Some storage implementations will implement this with a lazy loading version.
        /// </summary>
        /// <param name="job">The job the object pertains to.</param>
        /// <returns></returns>
        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            // A null role name produces a transient template object used for queries.
            return this.CreateRole(job, null);
        }

        /// <summary>
        /// Creates a business object instance with specified role name.
        /// </summary>
        /// <param name="job">The job attached to.</param>
        /// <param name="roleName">The unique name of the role.</param>
        /// <returns>The business object instance.</returns>
        public Role CreateRole(Job job, string roleName)
        {
            return this.CreateRole(job, roleName, null, null);
        }

        /// <summary>
        /// Creates a business object instance with specified values
        /// </summary>
        /// <param name="job">The job attached to</param>
        /// <param name="roleName">The unique name of the role</param>
        /// <param name="description">The description of the role</param>
        /// <param name="sourceId">The source id of the role</param>
        /// <returns></returns>
        public Role CreateRole(Job job, string roleName, string description, string sourceId)
        {
            // The get command is keyed on RoleName alone, the unique column, so description and
            // source id play no part in matching an existing role.
            return (Role)this.CreateBusinessObject(
                job,
                new CreateCommand(job, roleName, description, sourceId),
                new GetCommand(roleName));
        }

        public void SyncRolesFromElraLiaCore(Job job, Dictionary<string, Tuple<string, string>> rolesToCreateOrUpdate, ArrayList rolesToDelete)
        {
			// The sync is queued as a request for the job and runs later in
			// SyncRolesFromElraLiaCoreWork. The method is named by nameof, so renaming it keeps
			// the link.
			BusinessObjectRequestManager.RequestWork(new[] { job }, this, nameof(SyncRolesFromElraLiaCoreWork), "Sync roles from ElraLia Core", job, rolesToCreateOrUpdate, rolesToDelete);
		}

		private void SyncRolesFromElraLiaCoreWork(Job libraryJob, Dictionary<string, Tuple<string, string>> rolesToCreateOrUpdate, ArrayList rolesToDelete)
		{
			// Deletes and renames run in one batch with constraints disabled for roles, so renames
			// that swap unique names between roles do not collide midway.
			using (BatchHelper batch = new BatchHelper(libraryJob, true, this, RoleAccessibleObjectAssignmentFactory.GetFactory()))
			{
				batch.DisableConstraints(this);

				batch.BeginBatchOperation();

				// Deletes run before renames so that a removed role's name is freed for a
				// surviving role.
				DeleteRolesForSyncRolesFromCore(libraryJob, rolesToDelete);

				UpdateRolesFromCore(libraryJob, rolesToCreateOrUpdate);
			}

			// Creation is a second batch, after the renames are committed, so new roles see the
			// updated names and unique checks pass.
			using (new BatchHelper(libraryJob, this, RoleAccessibleObjectAssignmentFactory.GetFactory()))
			{
				CreateRolesFromCore(libraryJob, rolesToCreateOrUpdate);
			}
		}

		private void CreateRolesFromCore(Job libraryJob, Dictionary<string, Tuple<string, string>> rolesToCreateOrUpdate)
		{
			// Ordering by core id gives a deterministic creation order.
			foreach (var rolesToCreateOrUpdateEntry in rolesToCreateOrUpdate.OrderBy(entry => entry.Key))
			{
				string coreId = rolesToCreateOrUpdateEntry.Key;
				string name = rolesToCreateOrUpdateEntry.Value.Item1;
				string description = rolesToCreateOrUpdateEntry.Value.Item2;

				// A role is created only when no role already carries this SourceId. Existing ones
				// were updated in the earlier batch.
				if (GetBusinessObjects(libraryJob, "SourceId", coreId).OfType<Role>().FirstOrDefault() == null)
				{
					CreateRole(libraryJob, name, description, coreId);
				}
			}
		}

		private void UpdateRolesFromCore(Job libraryJob, Dictionary<string, Tuple<string, string>> rolesToCreateOrUpdate)
		{
			foreach (var rolesToCreateOrUpdateEntry in rolesToCreateOrUpdate.OrderBy(entry => entry.Key))
			{
				string coreId = rolesToCreateOrUpdateEntry.Key;
				string name = rolesToCreateOrUpdateEntry.Value.Item1;
				string description = rolesToCreateOrUpdateEntry.Value.Item2;

				// A role with no matching SourceId is skipped here and created later by
				// CreateRolesFromCore.
				Role role = GetBusinessObjects(libraryJob, "SourceId", coreId).OfType<Role>().FirstOrDefault();
				
				if (role != null)
				{
					role.RoleName = name;
					role.Description = description;
				}
			}
		}

		private void DeleteRolesForSyncRolesFromCore(Job libraryJob, ArrayList rolesToDelete)
		{
			// The access assignments of every doomed role are collected first, so they are deleted
			// before the roles they reference.
			List<RoleAccessibleObjectAssignment> assignmentsToDelete = new List<RoleAccessibleObjectAssignment>();
			foreach (Role role in rolesToDelete)
			{
				assignmentsToDelete.AddRange(RoleAccessibleObjectAssignmentFactory.GetFactory().GetBusinessObjects(libraryJob, "RoleUID", role.UID).Cast<RoleAccessibleObjectAssignment>());
			}

			// The same boolean flags are passed to both delete calls.
			RoleAccessibleObjectAssignmentFactory.GetFactory().DeleteBusinessObjects(libraryJob, new ArrayList(assignmentsToDelete), false, true);
			DeleteBusinessObjects(libraryJob, rolesToDelete, false, true);
		}

		/// <summary>
		/// Returns the specified role.
		/// </summary>
		/// <param name="job">The job attached to.</param>
		/// <param name="roleName">The name of the role.</param>
		/// <returns>The specified role if existent otherwise null.</returns>
		public Role GetRole(Job job, string roleName)
        {
            // This looks up by the unique RoleName and returns null when absent.
            return (Role)this.GetBusinessObject(job, "RoleName", roleName);
        }

        /// <summary>
        /// Returns the specified record.
        /// </summary>
        /// <param name="job">The job attached to.</param>
        /// <param name="UID">The UID of the record.</param>
        /// <returns>The specified record if existent otherwise null.</returns>
        public Role GetRole(Job job, Guid UID)
        {
            return (Role)this.GetBusinessObject(job, UID);
        }

        /// <summary>
        /// Returns new business object instance populated with specified column values.
        /// </summary>
        /// <param name="columnValues">Column values to initialize the business object.</param>
        /// <returns>New business object instance populated with specified column values.</returns>
        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new Role(job, columnValues, this);
        }



        /// <summary>
        /// When overridden provides a specific method to determine if the specified source object can be dropped on the destination object.
        /// </summary>
        /// <param name="job">The job attached to.</param>
        /// <param name="source">The source object.</param>
        /// <param name="dest">The target object on which the user wants to drop the source.</param>
        /// <returns>The type of insert that is allowed, or none if not allowed.</returns>
        public override InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
        {
            // Only user assignments dropped on a role are accepted, and they are copied.
            if ((source is UserAccountRoleAssignment) && (dest is Role))
            {
                return InsertActionFlags.Copy;
            }

            return InsertActionFlags.None;
        }

        /// <summary>
        /// An array of objects to be inserted into the parent objects.
        /// </summary>
        /// <param name="job">job</param>
        /// <param name="parentObjects">parentObjects</param>
        /// <param name="objects">objects</param>
        /// <param name="action">action</param>
        /// <param name="userResponses">userResponses</param>
        /// <returns>InsertBusinessObjects</returns>
        protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
        {
            ArrayList newRoleUserAccounts = new ArrayList();

			// Batching over all role and user pairs is ended in finally, so an exception does not
			// leave the batch open.
			this.BeginBatchOperation(job);

			try
			{
				foreach (UserAccountRoleAssignment userAccountRoleAssignment in objects)
				{
					foreach (Role role in parentObjects)
					{
						// Existing pairs are skipped, so dropping the same user twice creates no
						// duplicate assignment.
						UserAccountRoleAssignment existingRoleUser = UserAccountRoleAssignmentFactory.GetFactory().GetUserAccountRoleAssignment(job, role.UID, userAccountRoleAssignment.UserAccountUID);

						if (existingRoleUser == null)
						{
							UserAccountRoleAssignment newRoleUserAccount = role.AssignUserAccount(userAccountRoleAssignment.UserAccountUID);
							if (newRoleUserAccount != null)
							{
								newRoleUserAccounts.Add(newRoleUserAccount);
							}
						}
					}
				}
			}
			finally
			{
				this.EndBatchOperation(job);
			}

            return newRoleUserAccounts;
        }



        /// <summary>
        /// A directory entry whose account is unknown by SID gets a new user account first, and
        /// that account is then assigned to every given role.
        /// </summary>
        private void AddUsersOrGroupsWork(Job job, ArrayList roles, DirectoryEntryInfo[] entries)
        {
            using (new BatchHelper(job, this, UserAccountFactory.GetFactory(), UserAccountRoleAssignmentFactory.GetFactory()))
            {
                foreach (DirectoryEntryInfo entry in entries)
                {
					UserAccount userAccount = UserAccountFactory.GetFactory().GetUserAccount(job, entry.ObjectSID);
					if (userAccount == null)
					{
						userAccount = UserAccountFactory.GetFactory().CreateUserAccount(job, entry.Name, entry.ObjectType, entry.ObjectGuid, entry.ObjectSID);
					}

                    foreach (Role role in roles)
                    {
                        role.AssignUserAccount(userAccount.UID);
                    }
                }
            }
        }

        #region Command Sub-classes Needed To Create Or Get A Business Object

        /// <summary>
        /// Manages retrieving the business object.
        /// </summary>
        protected class GetCommand : GetBusinessObjectCommand
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="GetCommand"/> class.
            /// </summary>
            /// <param name="roleName">The role name.</param>
            public GetCommand(string roleName)
            {
                mColumnValues["RoleName"] = roleName;
            }
        }

        /// <summary>
        /// Manages creating a role business object.
        /// </summary>
        protected class CreateCommand : CreateBusinessObjectCommand
        {
            private readonly Job mJob;
            private readonly string mRoleName;
            private readonly string mDescription;
            private readonly string mSourceId;

            /// <summary>
            /// Initializes a new instance of the <see cref="CreateCommand"/> class.
            /// </summary>
            public CreateCommand(Job job, string roleName, string description, string sourceId)
            {
                mJob = job;
                mRoleName = roleName;
                mDescription = description;
                mSourceId = sourceId;
            }

            /// <summary>
            /// Returns the job.
            /// </summary>
            /// <returns></returns>
            protected Job GetJob()
            {
                return mJob;
            }

            /// <summary>
            /// Returns the role name.
            /// </summary>
            /// <returns></returns>
            protected string GetRoleName()
            {
                return mRoleName;
            }

            /// <summary>
            /// Returns the role description
            /// </summary>
            /// <returns></returns>
            protected string GetDescription()
            {
                return mDescription;
            }

            /// <summary>
            /// Returns the source id
            /// </summary>
            /// <returns></returns>
            protected string GetSourceId()
            {
                return mSourceId;
            }

            /// <summary>
            /// Returns the business object.
            /// </summary>
            /// <param name="factory">The factory.</param>
            /// <returns></returns>
            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                // This uses the four-argument Role constructor, so description and source id are
                // set at creation.
                return new Role(mJob, mRoleName, mDescription, mSourceId, (RoleFactory)factory);
            }
        }

        #endregion

        #region Static Data

        /// <summary>
        /// This is an eagerly created singleton reached through GetFactory.
        /// </summary>
        private static readonly RoleFactory mInstance = new RoleFactory();

        #endregion Static Data
    }
}
