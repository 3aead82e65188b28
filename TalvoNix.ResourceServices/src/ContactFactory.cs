/*
 * Manages Contact business objects: it creates and looks them up, supplies captions for
 * certification columns, imports contacts from other jobs or from OutlookContact entries, and
 * upgrades old contact rows. It also keeps contacts in the "HDLibrary" library job and in other
 * loaded live jobs in step with each other. The OutlookEntryID column links a contact to its
 * counterpart in the other job. Changes are gathered on the calling thread, passed to the GUI
 * thread, and then applied through the request manager's work queue by UpdateObjectsWork: the
 * library is updated first, then the job. UpdateObjectsWork returns a map of new library UIDs that
 * is used to rewrite the job's links.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;

using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

using ProgressBarDialog = TalvoNix.JobServices.ProgressBarDialog;
using UIContent = TalvoNix.UserInterface.UIContent;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Singleton factory for contacts. The constructor is private, so the only instance is
	/// mInstance, which callers reach through GetFactory.
	/// </summary>
	public class ContactFactory : BusinessObjectFactory
	{
		private static readonly ContactFactory mInstance = new ContactFactory();

		private const string JobObjectUid = "JobObjectUid";

		/// <summary>
		/// Boolean certification flag columns whose captions come from the minority setup captions
		/// rather than from the base factory's captions.
		/// </summary>
		private static readonly HashSet<string> mMinorityCertificationColumnNames = new HashSet<string>()
			{ "IsDBE", "IsMBE", "IsWBE", "IsOtherCertification1", "IsOtherCertification2", "IsOtherCertification3", "IsOtherCertification4", "IsOtherCertification5", "IsOtherCertification6", "IsOtherCertification7" };

		/// <summary>
		/// Certification number columns that belong to the flags above. Their captions are built
		/// from the matching certification's setup caption.
		/// </summary>
		private static readonly HashSet<string> mMinorityCertificationNumberColumnNames = new HashSet<string>()
			{ "DBENumber", "MBENumber", "WBENumber", "OtherCertification1Number", "OtherCertification2Number", "OtherCertification3Number", "OtherCertification4Number", "OtherCertification5Number", "OtherCertification6Number", "OtherCertification7Number" };


		public enum ContactActions
		{
			Add,
			Merge,
			Error
		}


		/// <summary>
		/// Must run before the factory is used. It pairs the stored value "Unknown" in CompanyName
		/// with its localized display text.
		/// </summary>
		public static void Initialize()		
		{
			mInstance.Init(new Contact(), "Contacts");

			mInstance.AddLocalizedColumnValues("CompanyName", new[] {"Unknown", UIContent.ContactCompanyNameUnknown});
		}


		public override Type GetRegisterDialogType()
		{
			return typeof(GUI.ContactRegisterDialog);
		}


		private ContactFactory()
		{
		}


		public static ContactFactory GetFactory()
		{
			Debug.Assert(mInstance != null);
			return mInstance;
		}


		/// <summary>
		/// Each call links an Is… flag column to the detail columns listed with it. For example,
		/// IsBonded governs the four bond columns.
		/// </summary>
		protected override void PostInit()
		{
			base.PostInit();

			AddEnablingDependency("IsBonded", new String[] { "BondAgent", "BondCompany", "BondPhoneNumber", "BondRate" });
			AddEnablingDependency("IsDBE", new String[] { "DBENumber" });
			AddEnablingDependency("IsInsured", new String[] { "InsuranceAgent", "InsuranceCompany", "InsurancePhoneNumber" });
			AddEnablingDependency("IsLicensed", new String[] { "LicenseClass", "LicenseID", "Licensor" });
			AddEnablingDependency("IsMBE", new String[] { "MBENumber" });
			AddEnablingDependency("IsOtherCertification1", new String[] { "OtherCertification1Number" });
			AddEnablingDependency("IsOtherCertification2", new String[] { "OtherCertification2Number" });
			AddEnablingDependency("IsOtherCertification3", new String[] { "OtherCertification3Number" });
			AddEnablingDependency("IsOtherCertification4", new String[] { "OtherCertification4Number" });
			AddEnablingDependency("IsOtherCertification5", new String[] { "OtherCertification5Number" });
			AddEnablingDependency("IsOtherCertification6", new String[] { "OtherCertification6Number" });
			AddEnablingDependency("IsOtherCertification7", new String[] { "OtherCertification7Number" });
			AddEnablingDependency("IsWBE", new String[] { "WBENumber" });
		}


		/// <summary>
		/// A default contact has a null OutlookEntryID, so it is not linked to any counterpart.
		/// </summary>
		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return CreateContact(job, (string) null);
		}


		/// <summary>
		/// CreateCommand builds the new Contact, and GetCommand carries the OutlookEntryID that the
		/// base factory uses for lookup.
		/// </summary>
		public Contact CreateContact(Job job, string outlookEntryID)
		{
			return (Contact) CreateBusinessObject(job, new CreateCommand(job, outlookEntryID), new GetCommand(outlookEntryID));
		}


		/// <summary>
		/// Creates the contact under the entry ID of outlookContact and then copies the fields of
		/// outlookContact onto it.
		/// </summary>
		public Contact CreateContact(Job job, OutlookContact outlookContact)
		{
			var bo = (Contact) CreateBusinessObject(job, new CreateCommand(job, outlookContact.mOutlookEntryID),new GetCommand(outlookContact.mOutlookEntryID));
			bo.PopulateFields(outlookContact);
			return bo;
		}


		/// <summary>
		/// Returns the first contact whose OutlookEntryID matches, or null when no contact matches.
		/// </summary>
		public Contact GetContact(Job job, string outlookEntryID)
		{
			Contact bo = null;

			var contacts = GetBusinessObjects(job, "OutlookEntryID", outlookEntryID);
			if (contacts.Count > 0)
			{
				bo = (Contact) contacts[0];
			}

			return bo;
		}


		public Contact GetContact(Job job, Guid UID)
		{
			return (Contact) GetBusinessObject(job, UID);
		}


		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new Contact(job, columnValues, this);
		}


		/// <summary>
		/// Flags drop the "Is" prefix, and "OtherCertification" becomes "OBE". For example,
		/// "IsOtherCertification3" gives "OBE3" and "IsDBE" gives "DBE". Number columns are cut at
		/// "Number", so "OtherCertification2Number" gives "OBE2", and that caption is put into the
		/// number caption format.
		/// </summary>
		public override string GetCaption(Job job, string columnName)
		{
			if (mMinorityCertificationColumnNames.Contains(columnName))
			{
				var certificationName = columnName.Substring("Is".Length).Replace("OtherCertification", "OBE");
				return CustomTitlesManager.GetMinoritySetupCaption(certificationName);
			}
			else if (mMinorityCertificationNumberColumnNames.Contains(columnName))
			{
				var certificationName = CustomTitlesManager.GetMinoritySetupCaption(columnName.Remove(columnName.IndexOf("Number")).Replace("OtherCertification", "OBE"));
				return string.Format(DefaultColumnCaptions.Contacts_MinorityCertificationNumber, certificationName);
			}

			return base.GetCaption(job, columnName);
		}


		/// <summary>
		/// Inactive contacts, and objects that are not contacts, cannot be chosen in find mode even
		/// when the base check passes.
		/// </summary>
		public override bool IsValidInFindMode(Job job, BusinessObject bo)
		{
			bool isValid = base.IsValidInFindMode(job, bo);

			return isValid && (bo is Contact) && ((Contact) bo).IsActive;
		}

		#region Insert Objects

		public override bool UseArrayListInGetAllowedInsertAction => true;


		/// <summary>
		/// Only the first item of the list decides the action. A contact from the same job is
		/// copied, and one from another job is imported. If the first item is not a contact but the
		/// destination is, the default seller setting factory decides. Anything else gives None.
		/// </summary>
		public override BusinessObjectFactory.InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
		{
			var retVal = InsertActionFlags.None;

			ArrayList sourceList = source as ArrayList;

			if (sourceList != null && sourceList.Count > 0)
			{
				if (sourceList[0] is Contact)
				{
					if (ReferenceEquals(((Contact) sourceList[0]).JobAttachedTo, job))
					{
						retVal = InsertActionFlags.Copy;
					}
					else
					{
						retVal = InsertActionFlags.Import;
					}
				}
				else if (dest is Contact)
				{
					retVal = DefaultSellerSettingFactory.GetFactory().GetAllowedInsertAction(job, source, dest);
				}
			}

			return retVal;
		}


		/// <summary>
		/// Returns true without checking when there are no parent objects or when the
		/// InsertUnderParent flag is clear. Otherwise the default seller setting factory runs its
		/// pre-insert checks.
		/// </summary>
		protected override bool PreInsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, BusinessObjectFactory.InsertActionFlags action, Hashtable userResponses)
		{
			return (parentObjects == null) || ((action & BusinessObjectFactory.InsertActionFlags.InsertUnderParent) <= 0) ||
			       DefaultSellerSettingFactory.GetFactory().PreInsertObjects(job, parentObjects, objects, action, userResponses);
		}


		/// <summary>
		/// Contacts are cloned into the job; IsMove is passed on. An OutlookContact updates the
		/// contact that has the same entry ID, or creates a new one when there is none.
		/// </summary>
		protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, BusinessObjectFactory.InsertActionFlags action, Hashtable userResponses)
		{
			var insertedBusinessObjects = new ArrayList();
			Contact bo = null;

			// The progress dialog is used only for more than ten objects: 11 objects show it, 10
			// do not.
			var showProgressBar = (objects.Count > 10);
			if (showProgressBar)
			{
				ProgressBarDialog.Instance.Init(objects.Count, UIContent.ContactFactoryProgressInitImporting);
			}

			// Both factories are put into batch mode before any inserts. They are closed in
			// reverse order further down.
			BeginBatchOperation(job);
			DefaultSellerSettingFactory.GetFactory().BeginBatchOperation(job);

			// Inserts under parents are passed whole to the default seller setting factory instead
			// of creating contacts here.
			if ((parentObjects != null) && ((action & BusinessObjectFactory.InsertActionFlags.InsertUnderParent) > 0))
			{
				insertedBusinessObjects = DefaultSellerSettingFactory.GetFactory().InsertObjects(job, parentObjects, objects, action, userResponses);
			}
			else
			{
				foreach (object contactBase in objects)
				{
					if (contactBase is Contact)
					{
						bo = (Contact) ((Contact) contactBase).CloneTo(job, ((action & BusinessObjectFactory.InsertActionFlags.IsMove) > 0));
						if (bo != null)
						{
							insertedBusinessObjects.Add(bo);
						}
					}
					else if (contactBase is OutlookContact)
					{
						var outlookEntryID = ((OutlookContact) contactBase).mOutlookEntryID;
						// A null or empty entry ID cannot match an existing contact, so a new
						// contact is always created for it.
						if ((outlookEntryID == null) || (outlookEntryID == string.Empty))
						{
							bo = null;
						}
						else
						{
							bo = GetContact(job, outlookEntryID);
						}

						if (bo == null)
						{
							bo = CreateContact(job, (OutlookContact)contactBase);
						}
						else
						{
							// An existing match is refreshed from the OutlookContact values and
							// made active again, so an earlier deactivation is undone.
							bo.PopulateFields((OutlookContact)contactBase);
							bo.IsActive = true;
						}

						insertedBusinessObjects.Add(bo);
					}
					else
					{
						// this is an error since we don't know how to handle the object
						Debug.Fail("Don't know how to handle type " + contactBase.GetType().ToString());
					}

					if (showProgressBar)
					{
						ProgressBarDialog.Instance.Step(String.Format(UIContent.ContactFactoryProgressStepImported, bo?.GetFullName(true)));
					}
				}
			}

			DefaultSellerSettingFactory.GetFactory().EndBatchOperation(job);
			EndBatchOperation(job);

			if (showProgressBar)
			{
				ProgressBarDialog.Instance.WorkCompleted();
			}

			return insertedBusinessObjects;
		}

		#endregion


		/// <summary>
		/// In the library job, the filter given by the caller (if it has conditions) and an
		/// IsActive equal to true condition are both added to a new filter. Other jobs use the base
		/// behavior.
		/// </summary>
		public override Filter ModifySelectionRegisterFilter(Job job, Filter filter)
		{
			if (job.IsLibraryJob)
			{
				// show active Contacts only from Library Job, since we hide inactive ones from "relationship" Registers, like Agents
				var newFilters = new Filter();
				if ((filter != null) && (filter.Conditions.Count > 0))
				{
					newFilters.AddFilter(filter);
				}

				var showAllFilter = new Filter();
				showAllFilter.AddCondition("IsActive", Condition.OperatorType.EQUAL, true);

				newFilters.AddFilter(showAllFilter);

				return newFilters;
			}

			return base.ModifySelectionRegisterFilter(job, filter);
		}
		#region data upgrade

		/// <summary>
		/// Version checks compare the version the data was saved with. Data older than "2004.1"
		/// gets ContactDescriptor rebuilt from the company name, first name and last name. Data
		/// older than "10.0" gets IsActive set to true.
		/// </summary>
		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
		{
			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "2004.1"))
			{
				foreach (DataRow row in table.Rows)
				{
					var companyName = DataAccessManager.GetSafeDbString(row["CompanyName"]);
					var firstName = DataAccessManager.GetSafeDbString(row["FirstName"]);
					var lastName = DataAccessManager.GetSafeDbString(row["LastName"]);

					row["ContactDescriptor"] = Contact.GetContactDescriptor(companyName, firstName, lastName, true);
				}
			}

			if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "10.0"))
			{
				foreach (DataRow row in table.Rows)
				{
					// Deleted and detached rows are skipped when IsActive is set.
					if (!((row.RowState == DataRowState.Deleted) || (row.RowState == DataRowState.Detached)))
					{
						row["IsActive"] = true;
					}
				}
			}
		}


		#endregion

		#region Synchronization

		/// <summary>
		/// Loading the library subscribes to its updates and runs a full comparison against every
		/// loaded job. Loading any other job while "HDLibrary" is loaded runs a full comparison for
		/// that one job only.
		/// </summary>
		public override void PostJobLoaded(Job job)
		{
			// We need to be responsive to changes in the Library Job

			if (job.IsLibraryJob)
			{
				AddBusinessObjectsUpdatedEventHandler(job, HandleLibraryObjectsUpdated);

				// since the library job was just loaded, check for changes on any already loaded jobs
				HandleUpdateCommon(job, null, null); //just for the new library objects (not what's in the database)
			}
			else if (JobFactory.GetFactory().IsLoaded("HDLibrary"))
			{
				// Our job was just added to LiveJobs so we can check for changes on this job
				HandleUpdateCommon(JobFactory.LibraryJob, new[]{job}, null);
			}

			base.PostJobLoaded(job);
		}


		/// <summary>
		/// Removes the handler that was added in PostJobLoaded, so a closed library no longer sends
		/// updates.
		/// </summary>
		public override void HandleJobClosing(Job job)
		{
			if (job.IsLibraryJob)
			{
				RemoveBusinessObjectsUpdatedEventHandler(job, HandleLibraryObjectsUpdated);
			}

			base.HandleJobClosing(job);
		}


		/// <summary>
		/// Passes on only the library objects changed in this event, so the comparison is
		/// incremental instead of full.
		/// </summary>
		protected virtual void HandleLibraryObjectsUpdated(BusinessObjectsUpdatedEventArgs e)
		{
			HandleUpdateCommon(e.Job, null, e.UpdatedArgsList);
		}


		/// <summary>
		/// A null jobsToRefresh means every loaded job. A null updatedArgsList means a full
		/// comparison. Library jobs, thin jobs and jobs that are not live are never refreshed.
		/// </summary>
		private void HandleUpdateCommon(Job libraryJob, ICollection jobsToRefresh, ArrayList updatedArgsList)
		{
			if (libraryJob.IsLiveJob == false)
			{
				return;
			}

			if (jobsToRefresh == null)
				jobsToRefresh = JobFactory.GetFactory().GetLoadedJobs();

			foreach (Job job in jobsToRefresh)
			{
				if (!job.IsLibraryJob && !job.IsThin && job.IsLiveJob)
					UpdateJobObjects(libraryJob, job, updatedArgsList);
			}
		}


		/// <summary>
		/// The OutlookEntryID column holds the UID of the linked contact in the other job.
		/// </summary>
		protected string LikeInstanceField => "OutlookEntryID";


		/// <summary>
		/// Stores the UID as a string when the column is a string column, and as a Guid otherwise.
		/// </summary>
		protected object ConvertToLikeInstanceValue(Guid uid)
		{
			return GetColumnInfo(LikeInstanceField).mDotNetType == typeof(string) ?
				(object) uid.ToString() :
				uid;
		}


		/// <summary>
		/// Anything that does not parse, including null, gives Guid.Empty. For example, "abc" gives
		/// Guid.Empty.
		/// </summary>
		protected Guid ConvertFromLikeInstanceValue(object value)
		{
			var likeInstanceValueAsString = value?.ToString() ?? "";
			return Guid.TryParse(likeInstanceValueAsString, out var uid) ?
				uid :
				Guid.Empty;
		}


		/// <summary>
		/// Library objects that have a like instance in the job are queued to update the job. Only
		/// in a full comparison, job objects with no library like instance are queued to be added
		/// to the library. Nothing is posted to the GUI thread when both lists are empty.
		/// </summary>
		private void UpdateJobObjects(Job libraryJob, Job job, ArrayList updatedArgsList)
		{
			var processedLibraryUids = new HashSet<Guid>();
			var updateReferencedObjects = false;
			var updateJobList = new List<Dictionary<string, object>>();

			// AddToUpdateList is called here with a null replacement, so this map is still empty
			// when it is posted. RequestUpdateAddressBookItems fills it.
			var newLibraryObjectUidMap = new Dictionary<Guid, Guid> ();

			//For any object in the library that has a like instance in the job, queue the job object for update
			var libObjects = updatedArgsList == null ? GetBusinessObjects(libraryJob).Cast<BusinessObject>().ToList() : updatedArgsList.Cast<BusinessObjectUpdatedEventArgs>().Select(a => a.AffectedBusinessObject).ToList();
			foreach (var libObject in libObjects.OrderBy(o => o.UID)) //must preserve order so parent objects appear before child
			{
				var jobObject = libObject.GetLikeInstance(job, null);
				if (jobObject != null)
				{
					AddToUpdateList(jobObject, libObject, null, ref updateJobList, ref processedLibraryUids, ref newLibraryObjectUidMap, ref updateReferencedObjects);
				}
			}

			//Objects in the job that are not in the library are added to the library update list
			var updateLibraryList = new List<Dictionary<string, object>>();

			if (updatedArgsList == null)
				foreach (BusinessObject jobObject in GetBusinessObjects(job))
				{
					// Only objects in both the job and library which are the same object have the same AddressBookItemId
					if (jobObject.GetLikeInstance(libraryJob, null) == null)
					{
						updateLibraryList.Add(jobObject.GetColumnValuesByName());
					}
				}

			if (updateJobList.Count > 0 || updateLibraryList.Count > 0)
			{
				GuiThreadInvoker.BeginInvoke(new Action<Job, Job, Dictionary<string, object>[], bool, Dictionary<string, object>[], Dictionary<Guid, Guid>>(RequestUpdateAddressBookItems),
				                                       libraryJob,
				                                       job,
				                                       updateJobList.ToArray(),
				                                       updateReferencedObjects,
				                                       updateLibraryList.ToArray(),
												       newLibraryObjectUidMap);
			}
		}


		/// <summary>
		/// The library update runs synchronously, and the UID map it returns is merged in before
		/// the job update is queued, so the job can point its links at the new library contacts. If
		/// the library must change but is not loaded, the job update is skipped as well.
		/// </summary>
		private void RequestUpdateAddressBookItems(Job libraryJob, Job jobToRefresh, Dictionary<string, object>[] sourceValuesList, bool updateReferencedObjects,
		                                           Dictionary<string, object>[] updateLibraryList, Dictionary<Guid, Guid> newLibraryObjectUidMap)
		{
			//Update the library first so that shared objects have the correct value and the calls next to run on the work queue.
			if (updateLibraryList.Length > 0)
			{
				if (!libraryJob.IsLoaded)
				{
					LogManager.LogImportant(Level.Warning, "RequestUpdateAddressBookItems: Library is not loaded.");
					return;
				}

				foreach (var kvp in (Dictionary <Guid, Guid>)BusinessObjectRequestManager.RequestWork(new[] { libraryJob },
				                                                                                      this, "UpdateObjectsWork", null,
				                                                                                      libraryJob, updateLibraryList, false, new Dictionary<Guid, Guid> { }))
				{
					newLibraryObjectUidMap[kvp.Key] = kvp.Value;
				}
			}

			// A library target, or an update without reference changes, is queued with
			// BeginRequestWork. Otherwise a work request naming both the library and the job is
			// built and sent.
			if (jobToRefresh.IsLibraryJob || !updateReferencedObjects) //no need to transfer ids because no update of references
			{
				BusinessObjectRequestManager.BeginRequestWork(new[] { jobToRefresh },
				                                              this, "UpdateObjectsWork", null,
				                                              null, null,
				                                              jobToRefresh, sourceValuesList, updateReferencedObjects, newLibraryObjectUidMap);
			}
			else
			{
				var req = BusinessObjectRequestManager.CreateWorkRequest(new[] { jobToRefresh }, new[] { libraryJob, jobToRefresh }, this, "UpdateObjectsWork", false, false, false, true, null,
				                                                         jobToRefresh, sourceValuesList, updateReferencedObjects, newLibraryObjectUidMap);
				BusinessObjectRequestManager.SendRequestCommon(req, null, null);
			}
		}


		/// <param name="updateReferencedObjects">If we are updating a noShared object to a referenced object that can be updated instead of replaced.</param>
		private Dictionary<Guid, Guid> UpdateObjectsWork(Job dstJob, Dictionary<string, object>[] sourceValuesList, bool updateReferencedObjects, Dictionary<Guid, Guid> newObjectUidMap)
		{
			// Maps the like-instance UID of each source contact to the UID of the library contact
			// created for it. Only library targets add entries.
			var newJobContacts = new Dictionary<Guid, Guid> ();
			if (sourceValuesList.Length > 0 || newObjectUidMap.Count > 0)
			{
				using (new BatchHelper(dstJob, this))
				{
					// The remap runs before the source values are applied. Contacts,
					// Competitor.ContactUID and TrenchCalcs ContactUID values found as keys are
					// replaced with the new UIDs.
					if (newObjectUidMap.Count > 0)
					{
						//Update the contact object that are related to the updated library contact

						foreach (Contact contact in GetBusinessObjects(dstJob))
						{
							var value = ConvertFromLikeInstanceValue(contact.GetColumnValue(LikeInstanceField));
							if (newObjectUidMap.TryGetValue(value, out var newId))
								contact.SetColumnValueDirect(LikeInstanceField, ConvertToLikeInstanceValue(newId));
						}

						//Update all the contact objects that are referenced in the reference factories. The referenced objects aren't dependent on new like instance values so don't
						//need to be handled at the beginning.
						if (this != null)
						{
							foreach (Competitor competitor in CompetitorFactory.GetFactory().GetBusinessObjects(dstJob))
							{
								if (newObjectUidMap.TryGetValue(competitor.ContactUID, out var newId))
									competitor.ContactUID = newId;
							}

							foreach (BusinessObject contact in BusinessObjectManager.Instance.GetFactory("TrenchCalcs").GetBusinessObjects(dstJob))
							{
								var contactUID = contact.GetColumnGuid("ContactUID");
								if (newObjectUidMap.TryGetValue(contactUID, out var newId))
									contact.SetColumnValueDirect("ContactUID", newId);
							}
						}
					}

					foreach (var sourceColumnValues in sourceValuesList)
					{
						Contact dstObject = null;
						// The target is found by the JobObjectUid that AddToUpdateList stored.
						// Source values without it look for no existing object.
						if (sourceColumnValues.TryGetValue(JobObjectUid, out var uidObj) && uidObj is Guid)
						{
							var uid = (Guid) uidObj;
							dstObject = (Contact) GetBusinessObject(dstJob, uid);
						}

						// A contact the library lacks is created inactive. Its references to other
						// factories are cleared first, so copying the values fires no reference
						// changes there.
						if (dstObject == null && dstJob.IsLibraryJob)
						{
							dstObject = (Contact)CreateDefaultBusinessObject(dstJob, null);

							//Clear the reference fields and then the change events on these references won't do anything
							var id = ConvertFromLikeInstanceValue(sourceColumnValues[LikeInstanceField]);
							newJobContacts[id] = dstObject.UID;
							dstObject.IsActive = false;
							// ResourceServices And Project services are two independent entities on one library, if one entity is missing then
							// no point of updating references in other entity, this case needed for not purchased modules for other clients
							foreach (var info in ColumnInfos.Where(info => info.Factory != null && info.Factory is ContactFactory == false))
							{
								dstObject.SetColumnValueDirect(info.mColumnName, Guid.Empty);
							}
						}

						SynchronizeBusinessObject(sourceColumnValues, dstJob, dstObject, updateReferencedObjects);
					}
				}
			}

			return newJobContacts;
		}


		/// <summary>
		/// Copies the source values onto dstObject in column name order. UID, the link column,
		/// SaveID, IsActive and JobObjectUid are skipped. Then the link column is set to the source
		/// UID.
		/// </summary>
		private void SynchronizeBusinessObject(Dictionary<string, object> sourceColumnValues, Job dstJob, BusinessObject dstObject, bool updateReferencedObjects)
		{
			var uid = (Guid)sourceColumnValues["UID"];

			foreach (var columnName in sourceColumnValues.Keys.OfType<string>().OrderBy(s => s)) //must preserve order so parent objects appear before child
			{
				if (columnName == "UID" || columnName == LikeInstanceField || columnName == "SaveID" || columnName == "IsActive" || columnName == JobObjectUid)
					continue;

				var columnValue = sourceColumnValues[columnName];

				var columnInfo = dstObject.Factory.GetColumnInfo(columnName);

				// A non-empty reference Guid is used only when updateReferencedObjects is set and
				// the library holds the target. It is then replaced by the target's like instance
				// in this job, which is cloned if it is missing. Otherwise the current value is
				// kept. Empty Guids are always copied.
				if (columnInfo?.Factory != null && columnValue is Guid)
				{
					var targetGuid = (Guid)columnValue;
					if (targetGuid != Guid.Empty)
					{
						var foundReference = false;
						if (updateReferencedObjects)
						{
							var libraryJob = JobFactory.GetFactory().GetJob("HDLibrary");
							var libraryObject = columnInfo.Factory.GetBusinessObject(libraryJob, targetGuid);
							if (libraryObject != null)
							{
								var jobObject = libraryObject.GetLikeInstance(dstObject.JobAttachedTo, null);
								if (jobObject == null)
								{
									//This won't be updated again because it notifies everyone who needs to know.
									jobObject = libraryObject.CloneTo(dstObject.JobAttachedTo, false);
								}

								targetGuid = jobObject?.UID ?? Guid.Empty;
								foundReference = true;
							}
						}

						if (!foundReference)
						{
							//keep the value
							continue;
						}

						columnValue = targetGuid;
					}
				}

				dstObject.SetColumnValueDirect(columnName, columnValue);
			}

			// When setting the link returns true, every factory except JobFactory that has columns
			// referencing contacts is searched. Each object in it that points at this contact is
			// notified, with one batch per factory.
			if (dstObject.SetColumnValueDirect(LikeInstanceField, ConvertToLikeInstanceValue(uid)))
			{
				var referencedUid = dstObject.UID;

				foreach (BusinessObjectFactory factory in BusinessObjectManager.Instance.GetAllFactories())
					if (!(factory is JobFactory))
					{
						//It is only possible for a factory to reference a contact if it references no other objects so we don't need to recurse search
						var columnInfos = factory.ColumnInfos.Where(i => i.Factory == this).ToArray();
						if (columnInfos.Any())
						{
							using (new BatchHelper(dstObject.JobAttachedTo, factory))
							{
								foreach (var columnInfo in columnInfos)
								{
									// The filter lookup reads unique columns (a competitor's contact) and lists alike.
									var referencingFilter = new Filter();
									referencingFilter.AddCondition(columnInfo.mColumnName, Condition.OperatorType.EQUAL, referencedUid);
									foreach (BusinessObject businessObject in factory.GetBusinessObjects(dstObject.JobAttachedTo, referencingFilter))
									{
										businessObject.OnBusinessObjectUpdated(columnInfo.mColumnName, referencedUid);
									}
								}
							}
						}
					}
			}
		}


		//If a referenced object is different recursively update the reference instead of replacing the reference with a different version of the object.
		private bool ReferencedObjectsAreDifferent(BusinessObject libraryObject, BusinessObject jobObject)
		{
			if (jobObject == null)
				return true;

			foreach (var columnInfo in libraryObject.Factory.ColumnInfos.Where(info => info.Factory != null && info.Factory is ContactFactory == false))
			{
				var refUID = libraryObject.GetColumnGuid(columnInfo.mColumnName);
				if (refUID != Guid.Empty)
				{
					var libraryReferencedObject = columnInfo.Factory.GetBusinessObject(libraryObject.JobAttachedTo, refUID);
					if (libraryReferencedObject != null)
					{
						var jobReferencedObject = libraryReferencedObject.GetLikeInstance(jobObject.JobAttachedTo, null);
						if (jobReferencedObject == null || jobReferencedObject.UID != jobObject.GetColumnGuid(columnInfo.mColumnName))
							return true;

					}
				}
			}

			return false;
		}

		/// <summary>
		/// Each library object is queued once, no matter how many times it is offered. The job UID
		/// is added under JobObjectUid. updateReferencedObjects stays true once it is set, so the
		/// costly comparison stops after its first true result.
		/// </summary>
		private void AddToUpdateList(BusinessObject jobObject, BusinessObject libraryObject, BusinessObject replacement,
		                             ref List<Dictionary<string, object>> updateJobList,
		                             ref HashSet<Guid> processedLibraryUids, ref Dictionary<Guid, Guid> newLibraryObjectUidMap,
		                             ref bool updateReferencedObjects)
		{
			bool added = processedLibraryUids.Add(libraryObject.UID);
			if (added)
			{
				var columns = libraryObject.GetColumnValuesByName();
				if (jobObject != null)
					columns[JobObjectUid] = jobObject.UID;

				updateJobList.Add(columns);

				if (!updateReferencedObjects)
					updateReferencedObjects = ReferencedObjectsAreDifferent(libraryObject, jobObject); //check only once because ReferencedObjectsAreDifferent is linear
			}

			if (replacement != null)
			{
				newLibraryObjectUidMap[libraryObject.UID] = replacement.UID;
			}
		}

		#endregion

		#region internal command classes


		/// <summary>
		/// Looks up the contact by its OutlookEntryID column.
		/// </summary>
		protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
		{
			public GetCommand(string outlookEntryID)
			{
				mColumnValues[ "OutlookEntryID"] = outlookEntryID;
			}
		}


		/// <summary>
		/// Creates a new Contact in the stored job with the stored entry ID. IsAlwaysCreateNew is
		/// true.
		/// </summary>
		protected class CreateCommand : BusinessObjectFactory.CreateBusinessObjectCommand
		{
			private Job mJob;
			private string mOutlookEntryID;


			public CreateCommand(Job job, string outlookEntryID)
			{
				mJob = job;
				mOutlookEntryID = outlookEntryID;
			}


			protected Job GetJob()
			{
				return mJob;
			}


			protected string GetOutlookEntryID()
			{
				return mOutlookEntryID;
			}


			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new Contact(mJob, mOutlookEntryID, (ContactFactory)factory);
			}


			public override bool IsAlwaysCreateNew => true;
		}

		#endregion
	}
}
