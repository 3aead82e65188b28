using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Data;
using TalvoNix.ActiveDirectoryServices;
using TalvoNix.DataAccess;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// This factory is used to create, get, and remove User objects, as well as add or remove users from the user list.
	/// </summary>
	public class UserFactory : BusinessObjectFactory
	{

		#region Static Variables/Constants

		/// <summary>
		/// Appended to a name that could not be resolved in the directory. The refresh strips
		/// exactly this suffix before retrying the lookup, so its text must stay identical in both
		/// places.
		/// </summary>
		internal const string UserNotFoundText = " (Not Found)";

		//Set while the users are being refreshed so that no additional prompts are shown
		private static bool mIsRefreshingUsers = false;

		//Class instance
		private static readonly UserFactory mInstance = new UserFactory();
		
		#endregion


		#region Initialization

		/// <summary>
		/// This must run before any job is loaded or removed. It registers the table and hooks job
		/// removal so that the users on a removed job get deleted.
		/// </summary>
		public static void Initialize()
		{
			mInstance.Init( new User(), "Users" );
			//Sign up to get notified when a job is being removed so we can clean up stuff.
			JobFactory.GetFactory().RemoveUsers += new JobEventHandler( mInstance.HandleRemoveUsers );
		}

		public override Type GetRegisterDialogType()
		{
			return typeof( GUI.StandardRegisterDialog );
		}

		#endregion


		#region Constructors

		private UserFactory()
		{
		}
		#endregion


		#region Public Methods

		/// <summary>
		/// Accesses the singleton of this factory
		/// </summary>
		/// <returns></returns>
		public static UserFactory GetFactory()
		{
			return mInstance;
		}

		public override bool IsDataCopiedToNewJobs
		{
			get { return true; }
		}

		protected override BusinessObject CreateDefaultBusinessObject( Job job )
		{
			return CreateUser( job, string.Empty, string.Empty, Guid.Empty, string.Empty );
		}

		/// <summary>
		/// Creates a User object.
		/// </summary>
		/// <param name="job">The job that this object should be attached to.</param>
		/// <param name="name">The name of the given user.</param>
		/// <param name="objectType">The object type of the given user.</param>
		/// <param name="objectGuid">The object guid of the given user.</param>
		/// <param name="objectSID">This object's SID.</param>
		/// <returns>The newly-created User object.</returns>
		public User CreateUser( Job job, string name, string objectType, Guid objectGuid, string objectSID )
		{
			// The SID doubles as the lookup key for the get command. An empty SID, as the default
			// object uses, therefore never matches an existing user.
			return (User)CreateBusinessObject( job, new CreateCommand( job, name, objectType, objectGuid, objectSID ), new GetCommand( objectSID ) );
		}

		/// <summary>
		/// Gets the User object whose SID equals the specified SID.
		/// If not found, this method returns null.
		/// </summary>
		/// <param name="job"></param>
		/// <param name="objectSID"></param>
		/// <returns></returns>
		public User GetUser( Job job, string objectSID )
		{
			// Users not yet upgraded have no SID, so an empty SID yields null rather than matching
			// every unresolved row.
			if( string.IsNullOrEmpty( objectSID ) )
				return null;

			ArrayList objs = GetBusinessObjects( job, "ObjectSID", objectSID );

			if( objs == null || objs.Count <= 0 )
				return null;

			// If duplicate SIDs exist, only the first match is returned.
			return (User)objs[0];
		}

		public User GetUser( Job job, Guid UID )
		{
			return (User)GetBusinessObject( job, UID );
		}

		protected override BusinessObject CreateExistingBusinessObject( Job job, object[] columnValues )
		{
			return new User( job, columnValues, this );
		}

		public override InsertActionFlags GetAllowedInsertAction( Job job, object source, object dest )
		{
			InsertActionFlags action = InsertActionFlags.None;

			if( source is User )
			{
				// Dropping a user onto its own job duplicates it. Dropping it from another job
				// moves it there.
				if( ( (User)source ).JobAttachedTo == job )
					action = InsertActionFlags.Copy;
				else
					action = InsertActionFlags.Move;
			}

			return action;
		}

		protected override ArrayList InsertBusinessObjects( Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses )
		{
			object newObject = null;
			ArrayList newObjects = new ArrayList();

			BeginBatchOperation( job );

			foreach( object obj in objects )
			{
				if( obj is User )
				{
					// Any set Copy bit means clone. Otherwise the clone is treated as a move, as
					// decided in GetAllowedInsertAction.
					newObject = ( (User)obj ).CloneTo( job, ( ( action & InsertActionFlags.Copy ) > 0 ) );

					if( newObject != null )
						newObjects.Add( newObject );
				}
			}

			EndBatchOperation( job );

			return newObjects;
		}

		/// <summary>
		/// Adds a user for each user entry/SID combination, unless the SID is found on the given job.
		/// </summary>
		/// <param name="job">The job on which to operate.</param>
		/// <param name="entries">The domain user entries to add.</param>
		/// <param name="localUserEntry">The local user entry for this computer.</param>
		/// <returns>A request object for undo/redo.</returns>
		public IRequest AddUsers( Job job, DirectoryEntryInfo[] entries, DirectoryEntryInfo localUserEntry )
		{
			// Directory users are not managed in cloud deployments, so the caller gets no undo
			// request.
			if( AppConfiguration.Instance.IsCloudDeployment )
			{
				return null;
			}

			IRequest request = null;

			// When called from the UI thread, this queues itself as a request, and the same method
			// re-runs on the business object thread.
			if (!IsBusinessObjectThread)
			{
				request = (IRequest)RequestWork(job, this, "AddUsers", true, job, entries, localUserEntry);
			}
			else if (job.IsLoaded)
			{
				// Only entries actually created are recorded, so undo removes exactly those and
				// not users who were already present.
				List<DirectoryEntryInfo> addedEntries = new List<DirectoryEntryInfo>();

				this.BeginBatchOperation(job);
				
				foreach (DirectoryEntryInfo entry in entries)
				{
					//Only create a user for entries with a SID that isn't on this job yet
					if (!string.IsNullOrEmpty(entry.ObjectSID) && this.GetUser(job, entry.ObjectSID) == null && this.CreateUser(job, entry.Name, entry.ObjectType, entry.ObjectGuid, entry.ObjectSID) != null)
					{
						addedEntries.Add(entry);
					}
				}

				this.EndBatchOperation(job);

				//Save this request to use for undo
				request = GetWorkRequest(job, this, "RemoveUsers", false, true, false, false, null, null, job, addedEntries.ToArray(), localUserEntry);

				((IBusinessObjectRequestData)request.Data).UndoOfRequestUID = BusinessObjectRequestProcessor.CurrentRequest.UID;
			}

			//Return this request so that we can get the results
			return request;
		}

		/// <summary>
		/// Removes a user for each user entry/SID combination found on the given job.
		/// </summary>
		/// <param name="job">The job on which to operate.</param>
		/// <param name="entries">The user entries to remove.</param>
		/// <param name="localUserEntry">The user entry for this computer.</param>
		/// <returns>A request object for undo/redo.</returns>
		public IRequest RemoveUsers( Job job, DirectoryEntryInfo[] entries, DirectoryEntryInfo localUserEntry )
		{
			IRequest request = null;

			//If not on a business object thread, kick off a request to do the work
			if( !IsBusinessObjectThread )
				request = (IRequest)RequestWork( job, this, "RemoveUsers", true, job, entries, localUserEntry );
			else if( job.IsLoaded )
			{
				List<DirectoryEntryInfo> removedEntries = new List<DirectoryEntryInfo>();
				bool restrictAccess = job.RestrictAccess;

				this.BeginBatchOperation(job);

				foreach( DirectoryEntryInfo entry in entries )
				{
					//If the job is restricting access, don't remove self (i.e., locking oneself out)
					if (restrictAccess && entry.ObjectSID == localUserEntry.ObjectSID)
					{
						continue;
					}

					User user = null;

					if( !string.IsNullOrEmpty( entry.ObjectSID ) )
						user = this.GetUser( job, entry.ObjectSID );
					else
					{
						//If this is an old user without ObjectSID set yet, find user by name
						ArrayList arrayList = this.GetBusinessObjects( job, "Name", entry.Name );
						if (arrayList.Count > 0)
						{
							user = (User)arrayList[ 0 ];
						}
					}

					if( user != null )
					{
						try
						{
							user.Delete();

							removedEntries.Add( entry );
						}
						catch( BusinessObjectDeleteException boe )
						{
							//Error removing from a linked job.  Cannot remove from jobs that are linked to this job.
							LogManager.Log(Level.Warning, boe);
						}
					}
				}
				//If local user was removed, add back in (just won't show up in the grid if denied access)
				if (restrictAccess && removedEntries.Count > 0 && this.GetBusinessObjects(job).Count == 0)
				{
					this.AddUsers(job, new DirectoryEntryInfo[] { localUserEntry }, localUserEntry);
				}

				this.EndBatchOperation(job);

				//Save this request to use for undo
				request = GetWorkRequest(job, this, "AddUsers", false, true, false, false, null, null, job, removedEntries.ToArray(), localUserEntry);

				((IBusinessObjectRequestData)request.Data).UndoOfRequestUID = BusinessObjectRequestProcessor.CurrentRequest.UID;
			}

			return request;
		}

		protected override void UpgradeData( Job job, string originalVersionNumber, bool isInternalRelease, DataTable table )
		{
			if( BidBuildVersion.IsVersionOlder( originalVersionNumber, "10.3" ) )
				UpgradeUserTable( table );
		}

		public override void PostJobLoaded( Job job )
		{
			base.PostJobLoaded( job );

			// This only happens on the load that performs the upgrade from before 10.3. It
			// completes what UpgradeUserTable could not resolve.
			if( BusinessObjectManager.Instance.IsJobUpgrading( job.Code ) && BidBuildVersion.IsVersionOlder( job.OriginalVersionNumber, "10.3" ) )
				FinishSecurityUpgrade( job, this );
		}

		internal static void FinishSecurityUpgrade( Job job, BusinessObjectFactory factory )
		{
			try
			{
				if( !AppConfiguration.Instance.IsStandaloneDeployment )
				{
					string domain = AppConfiguration.Instance.SecurityDomain;

					if( !string.IsNullOrEmpty( domain ) && ActiveDirectoryUtility.CheckDomain( domain ) )
					{
						Dictionary<string, DirectoryEntryInfo> entriesByName = new Dictionary<string, DirectoryEntryInfo>();
						Dictionary<string, DirectoryEntryInfo> entriesBySid = new Dictionary<string, DirectoryEntryInfo>();

						// Passing true for the missing-only flag limits lookups to rows still
						// lacking a SID. Users who already have one are not renamed here.
						GetRefreshInfo( job, factory, domain, true, entriesByName, entriesBySid );

						RefreshUsersWork( job, factory, entriesByName, entriesBySid );
					}
				}
			}
			finally
			{
				// This runs in finally, so the user is still warned about unresolved users even
				// when the domain check or a lookup throws.
				NotifyMissingUsersPostUpgrade( job, factory );
			}
		}

		private static void NotifyMissingUsersPostUpgrade( Job job, BusinessObjectFactory factory )
		{
			//If the refresh users method was already prompting the user, don't prompt again.
			if( mIsRefreshingUsers )
				return;
			//If user can't interact, don't prompt
			if( UIHelper.IsUserInteractionAllowed == false )
				return;
			//Don't prompt if the job doesn't restrict access unless its a library job
			if( !job.RestrictAccess && !( factory is UserAccountFactory && job.IsLibraryJob ) )
				return;

			// One message is enough. The loop returns at the first user that has no SID.
			foreach( BusinessObject bo in factory.GetBusinessObjects( job ) )
			{
				//A user without a SID could not be resolved during the upgrade
				if (string.IsNullOrEmpty(bo.GetColumnString("ObjectSID")))
				{
					string msg = UIContent.UserFactoryErrorUpgradeUserNotFound;

					ErrorHandler.Instance.ShowError(UIContent.Attention, msg, null);

					return;
				}
			}
		}

		internal static void UpgradeUserTable( DataTable table )
		{
			// Only tables in the old name-based layout, with a UserName column, need upgrading. An
			// empty table has nothing to convert.
			if( !table.Columns.Contains( "UserName" ) || table.Rows.Count == 0 )
				return;

			string domain = AppConfiguration.Instance.SecurityDomain;
			bool hasValidDomain = ( !string.IsNullOrEmpty( domain ) && ActiveDirectoryUtility.CheckDomain( domain ) );
			// When the configured domain is this machine, the users are local accounts and are
			// looked up without a domain controller.
			bool isLocal = ( string.Compare( domain, Environment.MachineName, true ) == 0 );
			bool connectionError = false;

			//The user is known by his/her name and the domain, not by SID.  This is for backwards compatibility.
			foreach( DataRow row in table.Rows )
			{
				//Only try to upgrade rows that need upgrading (don't have ObjectSID), skip records that won't persist
				if( row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached && DataAccessManager.IsNullValue( row[ "ObjectSID" ] ) )
				{
					string userName = DataAccessManager.GetSafeDbString( row[ "UserName" ] );

					DirectoryEntryInfo entryInfo = null;
					try
					{
						if( hasValidDomain )
							entryInfo = ActiveDirectoryUtility.CreateDirectoryEntryInfo( domain, userName );
						else if( isLocal )
							//If we are not logged into a domain, the user belongs to the local domain which is also the machine name
							entryInfo = ActiveDirectoryUtility.CreateDirectoryEntryInfoForLocalUser( userName );
					}
					catch (Exception ex)
					{
						LogManager.Log(ex);
					}

					if( entryInfo == null )
					{
						//Couldn't find the user on this domain.  Indicate that.
						connectionError = true;
						// An unresolved row keeps the old user name plus the marker. The SID stays
						// null, so a later refresh retries it by name.
						row[ "Name" ] = string.Format( "{0}{1}", userName, UserNotFoundText );
						row[ "ObjectType" ] = "User";
						row[ "ObjectGuid" ] = Guid.Empty;
						row[ "ObjectSID" ] = null;
					}	
					else
					{
						row[ "Name" ] = entryInfo.Name;
						row[ "ObjectType" ] = entryInfo.ObjectType;
						row[ "ObjectGuid" ] = entryInfo.ObjectGuid;
						row[ "ObjectSID" ] = entryInfo.ObjectSID;
					}
				}
			}

			// One warning is written per table rather than one per row.
			if( connectionError )
				LogManager.Log( Level.Warning, "Entries in the '{0}' table could not be resolved:  {1}", table.TableName, string.Format( "Unable to connect to Active Directory for the domain '{0}'.", domain ) );
		}

		#endregion


		#region Refresh Methods

		/// <summary>
		/// Refreshes the user names for those users with SIDs that may no longer exist with the current name.
		/// </summary>
		/// <param name="jobs"></param>
		public void RefreshUsers( ArrayList jobs )
		{
			// This method prompts and shows dialogs, so it must start on the UI thread. The
			// per-job work is dispatched to the business object thread below.
			if( IsBusinessObjectThread )
				throw new InvalidOperationException();

			string domain = null;

			//If the users were never resolved, we need to prompt for a domain
			if( ContainsUnresolvedObjects( jobs ) )
			{
				// A domain is only needed for rows without a SID. SID lookups do not need one, so
				// domain stays null when every row is resolved.
				domain = PromptForDomain( jobs );

				if( string.IsNullOrEmpty( domain ) )
					return;

				bool isLocal = ( string.Compare( domain, Environment.MachineName, true ) == 0 );

				//Don't bother validating that this computer is the local machine because it cannot connect to itself as a user
				bool locationIsValid = ( isLocal || ActiveDirectoryUtility.CheckDomain( domain ) );

				//If domain is invalid, return
				if( !locationIsValid )
				{
					ErrorHandler.Instance.ShowError( string.Format( UIContent.UserFactoryErrorDomainNotValid, domain ), null );

					return;
				}
			}

			int numJobsUpdated = 0;

			using( WaitCursor waitCursor = new WaitCursor() )
			{
				bool showProgressDialog = ( jobs.Count > 1 );
				//Don't show the progress dialog if only doing a single job
				if( showProgressDialog )
					ProgressBarDialog.Instance.Init( jobs.Count, UIContent.UserFactoryProgressRefreshUsersTitle );

				try
				{
					mIsRefreshingUsers = true;

					// These caches are shared across all jobs, so a SID or name is looked up in
					// the directory once per refresh. For example, the same user on five jobs
					// costs one query.
					Dictionary<string, DirectoryEntryInfo> entriesByName = new Dictionary<string, DirectoryEntryInfo>();
					Dictionary<string, DirectoryEntryInfo> entriesBySid = new Dictionary<string, DirectoryEntryInfo>();

					foreach( Job job in jobs )
					{
						if( showProgressDialog )
							ProgressBarDialog.Instance.Step( UIContent.UserFactoryProgressRefreshUsersStep, job.ReadableCode );

						bool wasLoaded = job.IsLoaded;

						try
						{
							// The normal cursor is shown during Load, which may show its own
							// prompts. The wait cursor comes back afterwards.
							waitCursor.SetDefaultCursor();

							// A job that fails to load is skipped. Jobs that were not open
							// beforehand are closed again below.
							if (!wasLoaded && job.Load(false, false) == null)
							{
								continue;
							}
						}
						finally
						{
							waitCursor.SetWaitCursor();
						}
					
						try
						{
							GetRefreshInfo(job, GetFactory(), domain, false, entriesByName, entriesBySid);

							//If this is a library job, also refresh library user accounts
							if (job.IsLibraryJob)
							{
								GetRefreshInfo(job, UserAccountFactory.GetFactory(), domain, false, entriesByName, entriesBySid);
							}

							// RefreshUsersWork changes business objects, so it runs as a request
							// on the business object thread. It returns whether anything changed.
							bool jobNeedsSaving = (bool)BusinessObjectRequestManager.RequestWork(job, typeof(UserFactory), "RefreshUsersWork", null, job, GetFactory(), entriesByName, entriesBySid);

							if (job.IsLibraryJob && (bool)BusinessObjectRequestManager.RequestWork(job, typeof(UserFactory), "RefreshUsersWork", null, job, UserAccountFactory.GetFactory(), entriesByName, entriesBySid))
							{
								jobNeedsSaving = true;
							}

							if (jobNeedsSaving)
							{
								// Jobs are saved only when a name or SID actually changed. Only
								// saved jobs are counted in the summary.
								job.Save();

								numJobsUpdated++;
							}
						}
						finally
						{
							if (!wasLoaded)
							{
								job.Close();
							}
						}
					}
				}
				finally
				{
					mIsRefreshingUsers = false;

					if( showProgressDialog )
						ProgressBarDialog.Instance.WorkCompleted();
				}
			}

			string result = UIContent.UserFactoryNoUsersRefreshed;

			if( numJobsUpdated > 0 )
			{
				string jobLabel = ( numJobsUpdated == 1 ? UIContent.JobSingular : UIContent.JobPlural );

				result = string.Format( UIContent.UserFactoryUsersRefreshed, numJobsUpdated, jobLabel );
			}

			//Show results now
			Utility.MessageBoxShow( result, UIContent.Attention );
		}

		private bool ContainsUnresolvedObjects( ArrayList jobs )
		{
			// Despite its name, this flag is true when some job has a user without a SID. That is
			// what the method returns.
			bool allResolved = false;

			foreach( Job job in jobs )
			{
				try
				{
					//Check if we have any users on this job that don't have SIDs (meaning they were never actually resolved)
					using( DataTable unresolvedUsers = DataAccessManager.LoadTable( job.Code, TableName, "ObjectSID is NULL", KeyColumnName ) )
					{
						if( unresolvedUsers.Rows.Count > 0 )
						{
							allResolved = true;
							break;
						}
					}

					//If job is library job, also check the library user accounts for unresolved statuses
					if( job.IsLibraryJob )
					{
						using( DataTable unresolvedUsers = DataAccessManager.LoadTable( job.Code, UserAccountFactory.GetFactory().TableName, "ObjectSID is NULL", KeyColumnName ) )
						{
							if(unresolvedUsers.Rows.Count > 0)
							{
								allResolved = true;
								break;
							}
						}
					}
				}
				catch( Exception e )
				{
					//If we do have some unresolved users, this should trigger the prompt for the domain.
					if( e.Message.IndexOf( "Invalid column name 'ObjectSID'" ) > -1 )
						allResolved = true;
					else
						LogManager.Log( e );
				}
			}

			return allResolved;
		}

		private string PromptForDomain( ArrayList jobs )
		{
			string message = UIContent.UserFactoryPromptActiveDirectoryDomain;
			// The configured security domain is preferred. The machine's joined domain is only a
			// suggestion when none is configured.
			string initText = ( string.IsNullOrEmpty( AppConfiguration.Instance.SecurityDomain ) ? ActiveDirectoryUtility.GetJoinedDomain() : AppConfiguration.Instance.SecurityDomain );

			InputBoxResult result = InputBox.Show( null, message, UIContent.Attention, initText );

			if( !result.OK )
				return null;

			return result.Text;
		}

		/// <summary>
		/// This fills the shared caches with directory lookups, done off the business object
		/// thread. A null entry means not found.
		/// </summary>
		private static void GetRefreshInfo( Job job, BusinessObjectFactory factory, string domain, bool missingEntriesOnly, Dictionary<string, DirectoryEntryInfo> entriesByName, Dictionary<string, DirectoryEntryInfo> entriesBySid )
		{
			bool isLocal = (string.Compare(domain, Environment.MachineName, true) == 0);
			
			foreach( BusinessObject bo in factory.GetBusinessObjects( job ) )
			{
				string objSid = bo.GetColumnString("ObjectSID");
				string objName = bo.GetColumnString("Name");

				bool hasSid = !string.IsNullOrEmpty(objSid);
				if( missingEntriesOnly && hasSid )
					continue;

                DirectoryEntryInfo entry = null;

                /*
				 * If user has an ObjectSID, try to do the refresh via SID.  If
				 * not, do the refresh solely by username.  If the user was never
				 * resolved, they will have a label like "CORP\username (Not Found)",
				 * so just trim and do the name lookup as usual.
				 */
				if( hasSid )
				{
					if( !entriesBySid.TryGetValue( objSid, out entry ) )
					{
						try
						{
							entry = ActiveDirectoryUtility.CreateDirectoryEntryInfo( objSid );
						}
						catch
						{
							//Just assume there is no entry
						}
						// Lookup failures are cached too, so a missing SID is not queried again
						// for later jobs.
						entriesBySid.Add( objSid, entry );
					}
				}
				else if( !entriesByName.TryGetValue( objName, out entry ) )
				{
					try
					{
						//If user wasn't resolved, there may be a trailing " (Not Found)" - remove this
						string userName = ( objName.EndsWith( UserNotFoundText ) ? objName.Substring( 0, objName.Length - UserNotFoundText.Length ) : objName );

						if (isLocal)
						{
							entry = ActiveDirectoryUtility.CreateDirectoryEntryInfoForLocalUser(userName);
						}
						else
						{
							entry = ActiveDirectoryUtility.CreateDirectoryEntryInfo(domain, userName);
						}
					}
					catch
					{
						//Just assume there is no entry.
					}
					entriesByName.Add( objName, entry );
				}
			}
		}

		/// <summary>
		/// This must run on the business object thread. It applies cached lookups to one factory's
		/// rows and returns true when any row changed.
		/// </summary>
		private static bool RefreshUsersWork( Job job, BusinessObjectFactory factory, Dictionary<string, DirectoryEntryInfo> entriesByName, Dictionary<string, DirectoryEntryInfo> entriesBySid )
		{
			bool refreshed = false;
			ArrayList usersToDelete = new ArrayList();

			factory.BeginBatchOperation( job );

			foreach( BusinessObject bo in factory.GetBusinessObjects( job ) )
			{
				string objSid = bo.GetColumnString("ObjectSID");
				string objName = bo.GetColumnString("Name");

				bool hasSid = !string.IsNullOrEmpty(objSid);

				DirectoryEntryInfo entry = null;

				if (hasSid)
				{
					// The cached entry is compared against this row's name, so each job's row is
					// renamed only when its own name differs.
					entriesBySid.TryGetValue(objSid, out entry);

					//See if the found user name has changed.
					if( entry != null && string.Compare( entry.Name, objName, true ) != 0 )
					{
						//SID already existed but the name is reporting a different name.
						bo.SetColumnValueDirect( "Name", entry.Name );
						refreshed = true;
					}
				}
				else
				{
					// Refresh non-SID user
					entriesByName.TryGetValue(objName, out entry);

					if (entry != null)
					{
						// try to retrieve the SID user
						System.Collections.ArrayList sidUsers = factory.GetBusinessObjects(job, "ObjectSID", entry.ObjectSID ?? string.Empty);
						
						//if the user has a corresponding SID object, delete this entry as the SID object should be used when refreshed
						if (sidUsers != null && sidUsers.Count > 0)
						{
							User existingSidUser = ((User) sidUsers[0]);	

							// delete it later so as not to alter the business object collection
							usersToDelete.Add(bo);

							// if the assignment is for a user account, update the namenotfound role name
							if(factory is UserAccountFactory)
							{
								RefreshRoleNotFoundNameWork(job, bo.UID,existingSidUser.UID,entry.Name);
							}
						}
						else
						{
							// no SID user exists yet, so resolve this user in place
							bo.SetColumnValueDirect("Name", entry.Name);
							bo.SetColumnValueDirect("ObjectType", entry.ObjectType);
							bo.SetColumnValueDirect("ObjectGuid", entry.ObjectGuid);
							bo.SetColumnValueDirect("ObjectSID", entry.ObjectSID);

							// if the assignment is for a user account, update the namenotfound role name
							if(factory is UserAccountFactory)
							{
								// An empty Guid tells the role helper not to move any assignments,
								// only to rename roles.
								RefreshRoleNotFoundNameWork(job, bo.UID,Guid.Empty ,entry.Name);
							}
						}

						refreshed = true;

					} // not found
				}
			} // foreach

			if( usersToDelete.Count > 0 )
			{
				factory.DeleteBusinessObjects( job, usersToDelete );
			}

			factory.EndBatchOperation( job );

			return refreshed;
		}

		/// <summary>
		/// Assigns any role assignments to a new sid user if available
		/// Assigns any roles with the not found name, to the user that is from the CRLI
		/// </summary>
		/// <param name="job"></param>
		/// <param name="userAccountUID"></param>
		/// <param name="newUserAccountUID"></param>
		/// <param name="name"></param>
		private static void RefreshRoleNotFoundNameWork(Job job, Guid userAccountUID, Guid newUserAccountUID, string name)
		{
			ArrayList roleAssignmentsToDelete = new ArrayList();

			// retrieve all roles from the existing not found user name
			ArrayList existingUserRoleAssignments = UserAccountRoleAssignmentFactory.GetFactory().GetBusinessObjects(job, "UserAccountUID", userAccountUID);

			if (existingUserRoleAssignments != null && existingUserRoleAssignments.Count > 0)
			{
				foreach (UserAccountRoleAssignment userAccountRoleAssignment in existingUserRoleAssignments)
				{
					// Assignments move to the SID user unless that user already has the role. In
					// that case the duplicate is deleted instead.
					if (!newUserAccountUID.Equals(Guid.Empty))
					{
						// if the sid user of the new role doesn't have this role, update the NotFound user with the new sid user
						if (UserAccountRoleAssignmentFactory.GetFactory().GetUserAccountRoleAssignment(job, userAccountRoleAssignment.RoleUID, newUserAccountUID) == null)
						{
							userAccountRoleAssignment.UserAccountUID = newUserAccountUID;
						}
						else
						{
							// the new sid user already has this role, delete the not found user version of it
							roleAssignmentsToDelete.Add(userAccountRoleAssignment);
						}
					}

					Role role = RoleFactory.GetFactory().GetRole(job, userAccountRoleAssignment.RoleUID);

					// set the name for the not found role
					if (role != null && string.Compare(role.Description, Role.AutomaticallyCreatedDuringUpgrade, true) == 0 && role.RoleName != null && role.RoleName.EndsWith(UserNotFoundText))
					{
						role.RoleName = name;
					}
				}
			}

			// delete all not found user role assignments
			if (roleAssignmentsToDelete.Count > 0)
			{
				UserAccountRoleAssignmentFactory.GetFactory().DeleteBusinessObjects(job, roleAssignmentsToDelete);
			}

		}

		#endregion


		#region Event Handling

		private void HandleRemoveUsers( Job job )
		{
			//Request a work to remove users from this job
			BusinessObjectRequestManager.RequestWork( job, this, "RemoveUsersWork", null, job );
		}

		private void RemoveUsersWork( Job job )
		{
			//Don't do this method if this job or this factory isn't loaded
			if( !job.IsLoaded )
				return;

			ArrayList users = this.GetBusinessObjects( job );

			// This passes extra flags to the delete that differ from the refresh path's plain
			// delete.
			if( users.Count > 0 )
				this.DeleteBusinessObjects( job, users, false, true );
		}

		#endregion

        #region Inner Classes

        protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
        {

            public GetCommand(string objectSID)
            {
                mColumnValues["ObjectSID"] = objectSID;
            }
        }

        protected class CreateCommand : BusinessObjectFactory.CreateBusinessObjectCommand
        {

            private Job mJob;
            private string mName;
            private string mObjectType;
            private Guid mObjectGuid;
            private string mObjectSID;

            public CreateCommand(Job job, string name, string objectType, Guid objectGuid, string objectSID)
            {
                mJob = job;
                mName = name;
                mObjectType = objectType;
                mObjectGuid = objectGuid;
                mObjectSID = objectSID;
            }

            protected Job GetJob()
            {
                return mJob;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new User(mJob, mName, mObjectType, mObjectGuid, mObjectSID, (UserFactory)factory);
            }
        }
        #endregion
    }
}
