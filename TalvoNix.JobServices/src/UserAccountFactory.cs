using System;
using System.Data;
using System.Collections;
using TalvoNix.DataAccess;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Singleton factory for user accounts stored in the "UserAccounts" table; accounts are looked
	/// up by their ObjectSID.
	/// </summary>
	public class UserAccountFactory : BusinessObjectFactory, ILockedFactory, ICloudObsoleteFactory
	{
		public static void Initialize() 
		{ 			
			// Must run before the factory is used, since Init binds the factory to its prototype
			// object and table name.
			mInstance.Init(new UserAccount(), "UserAccounts");
		}

		private static readonly UserAccountFactory	mInstance = new UserAccountFactory();

		private UserAccountFactory() {}
		
		public static UserAccountFactory GetFactory()
		{
			return mInstance ;
		}

		public override Type GetRegisterDialogType()
		{
			return typeof(TalvoNix.JobServices.GUI.UserAccountRegisterDialog);
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job) 
		{
			return CreateUserAccount(job, string.Empty, string.Empty, Guid.Empty, string.Empty);
		}

		public UserAccount CreateUserAccount(Job job, string name, string objectType, Guid objectGuid, string objectSID)
		{
			// The GetCommand keys on ObjectSID alone, so the lookup side of creation matches an
			// account by SID only.
			return (UserAccount)CreateBusinessObject(job, new CreateCommand(job, name, objectType, objectGuid, objectSID), new GetCommand(objectSID));
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(string objectSID)
			{
				mColumnValues["ObjectSID"] = objectSID;
			}
		} 

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private Job mJob;
			private string mName;
			private string mObjectType;
			private Guid mObjectGuid;
			private string mObjectSID ;

			public CreateCommand(Job job, string name, string objectType, Guid objectGuid, string objectSID)
			{
				mJob = job;
				mName = name;
				mObjectType = objectType;
				mObjectGuid = objectGuid;
				mObjectSID = objectSID ;
			}

			protected Job GetJob()
			{
				return mJob;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new UserAccount(mJob, mName, mObjectType, mObjectGuid, mObjectSID, (UserAccountFactory)factory);
			}
		}

		public UserAccount GetUserAccount(Job job, string objectSID)
		{
			// A null or empty SID never matches an account, so default accounts created with an
			// empty SID cannot be found this way.
			if (string.IsNullOrEmpty(objectSID))
				return null;

			ArrayList userAccounts = GetBusinessObjects(job, "ObjectSID", objectSID);
			if(userAccounts != null && userAccounts.Count > 0)
				return (UserAccount)userAccounts[0];
			return null;
		}

		public UserAccount GetUserAccount(Job job, Guid UID)
		{
			return (UserAccount)GetBusinessObject(job, UID);
		}

        protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
        {
            // Only jobs saved before 10.3 are trimmed; later jobs keep accounts even when they
            // have no role assignment.
            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "10.3"))
            {
                //delete all user accounts that do not have a role assignment - this is to remove any SHARED workingset and system worksets.
                DataTable roleAssignmentTable = table.DataSet.Tables[UserAccountRoleAssignmentFactory.GetFactory().TableName];
                // Rows are collected first and deleted afterwards so the Rows collection is not
                // changed while it is being enumerated.
                ArrayList accountsToDelete = new ArrayList();
                //First, step through all the useraccounts and find the ones that don't have any role assignments
                foreach (DataRow row in table.Rows)
                {
                    Guid uid = DataAccessManager.GetSafeDbGuid(row[KeyColumnName]);

                    // An account with no row in the role assignment table is treated as unused
                    // here.
                    if (roleAssignmentTable.Select("UserAccountUID=" + DataAccessManager.PrepForSql(uid)).Length == 0)
                    {
                        accountsToDelete.Add(row);
                    }
                }

                //Then delete each one.
                foreach(DataRow row in accountsToDelete)
                {
                    row.Delete();
                }

                // Runs after the deletions so only the accounts that remain are passed to the user
                // table upgrade.
                UserFactory.UpgradeUserTable(table);
            }
        }

        public override void PostJobLoaded(Job job)
		{
            //Ensure we can access the jobs business objects (which we need to do).
            base.PostJobLoaded(job);

            //Only do this it we are loading a job because it's being upgraded.
            if (!BusinessObjectManager.Instance.IsJobUpgrading(job.Code))
                return;

            //Complete the user security upgrade if we are upgrading from a pre-security version.
            if (BidBuildVersion.IsVersionOlder(job.OriginalVersionNumber, "10.3"))
            {
                UserFactory.FinishSecurityUpgrade(job, this);
            }

            //NEW 18.1 upgrade routine to remove all the UNUSED user-accounts from library jobs. Previously,
            //these were not removed and the library jobs became polluted with the user accounts. Since these
            //accounts are created when doing cloud work, this is safe since they'll be re-created when needed.
            if (job.IsLibraryJob && BidBuildVersion.IsVersionOlder(job.OriginalVersionNumber, "18.1.0.1"))
            {
                // The deletions are grouped in one batch for this factory.
                using (new BatchHelper(job, this))
                {
                    //Check/fix all user accounts
                    foreach (UserAccount account in GetBusinessObjects(job).ToArray())
                    {
                        account.DeleteIfUnused();
                    }
                }
            }
        }

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new UserAccount(job, columnValues, this);
        }
    }
}
