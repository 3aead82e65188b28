/*
 * Creates, inserts, restores and saves timesheet detail line items, each tied to a Timesheet and
 * an ActualResource, through one shared factory instance. Inserts run in stages:
 * GetAllowedInsertAction picks the insert kind, PreInsertBusinessObjects expands dropped Groups
 * into member resources plus a parallel list of group IDs stored in userResponses, and
 * InsertBusinessObjects creates or clones details into pending Timesheets inside a batch. When a
 * library job loads, the factory subscribes to changes in resource costs, actual resources,
 * add-ons, Timesheets and object UIDs, then marks affected Timesheets dirty or refreshes their
 * details. Those handlers are removed when the job closes. Deleted details are restored with their
 * EmployeeTime children, and after a save a stored procedure renumbers rows when details were
 * added, deleted or had their row number changed.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using System.Linq;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;
using TalvoNix.TimesheetServices.GUI;
using TalvoNix.DataAccess;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.TimesheetServices
{
	#region Timesheet Detail Factory
	public class TimesheetDetailFactory : TSFactory, ITimesheetChildFactory, ICloudObsoleteFactory
	{
		#region Fields
		/// <summary>
		/// The single instance every static member hands out; GetFactory returns it and Initialize
		/// configures it.
		/// </summary>
		private static readonly TimesheetDetailFactory mInstance = new TimesheetDetailFactory();

		/// <summary>
		/// Used for Restore functionality only
		/// </summary>
		private Dictionary<Guid, Guid> mCostItemProgressUidMap;

		/// <summary>
		/// Controls whether to create matching EmployeeTime records for Employee Timesheet Details.
		/// </summary>
		private bool mSkipEmployeeTimeCreation;
		#endregion

		#region Initialization
		/// <summary>
		/// Must run before the factory is used, because Init binds it to the TimesheetDetail table
		/// and the localized values depend on that setup.
		/// </summary>
		public static void Initialize()
		{
			mInstance.Init(new TimesheetDetail(), "TimesheetDetail");

			// Pairs are read two at a time, so an odd count would shift every stored value onto
			// the wrong display text; the last pair maps an empty value to empty text.
			mInstance.AddLocalizedColumnValues( "DetailType", new string[] {  
                // For localization purposes, this MUST alternate non-translated and then translated values
                "Employee",			UIContent.TimesheetDetailTypeEmployee,
                "Machine",			UIContent.TimesheetDetailTypeMachine,
                string.Empty,		string.Empty} );
		}
		#endregion

		#region Private Variables
		private ArrayList mDirtyDetails = new ArrayList ();
		/// <summary>
		/// Stays -1 until the first PostSave that receives updates finds the RowNumber column among
		/// DatabaseCommandColumnInfos; after that the cached index is reused.
		/// </summary>
		private int mRowNumberIndex = -1;
		#endregion

		#region Private Constructors
		private TimesheetDetailFactory ()
		{
		}
		#endregion

		#region Methods
		public override bool AlwaysRequestColumnChange(ColumnInfo columnInfo)
		{
			// When a user picks a new value from the Actual Resource drop-down, I need
			// to be able to allow the change to commit even though the value is the same.
			// AlwaysRequestColumnChange allows us to do this.
			return ( columnInfo.mColumnName == "ActualResourceUID" ||
				columnInfo.mColumnName == "ActualResource1UID" );
		}

		/// <summary>
		/// Only the EditNew action is hidden; every other action keeps whatever visibility the
		/// caller passed in through isVisible.
		/// </summary>
		protected override void VerifyIsActionVisible(TalvoNix.SecurityServices.Action action, bool isDetail, TalvoNix.SecurityServices.InterfaceFlags chosenInterface, ref bool isVisible)
		{
			if (action.Identifier == "EditNew")
			{
				isVisible = false;
			}
		}

		/// <summary>
		/// Fills the static column map that links detail columns to EmployeeTime columns, before
		/// base.PostInit runs.
		/// </summary>
		protected override void PostInit()
		{
			foreach (ColumnInfo columnInfo in ReadableColumns)
			{
				if (columnInfo.mColumnName == "TotalCost")
				{
					// This is the lone naming exception of this type of column. Note that there is no TotalCost column
					// this column simply allows us to associate "DetailTotalCost" with EmployeeTime's TotalCost.
					TimesheetDetail.mEmployeeTimeColumnMap.Add(columnInfo.mColumnName, "DetailTotalCost");
				}
				else if (EmployeeTimeFactory.GetFactory().GetColumnInfo(columnInfo.mColumnName) != null)
				{
					TimesheetDetail.mEmployeeTimeColumnMap.Add(columnInfo.mColumnName, columnInfo.mColumnName);
				}
			}
			base.PostInit();
		}

        protected override void CacheColumnIndices()
        {
            // The base call fills mColumnValueIndices first, so the TimesheetUID lookup after it
            // can find its index.
            base.CacheColumnIndices ();
			mTimesheetUIDColumnIndex = (int)mColumnValueIndices[ "TimesheetUID"];
        }

		/// <summary>
		/// Controls whether to create matching EmployeeTime records for Employee Timesheet Details.
		/// </summary>
		protected internal bool SkipEmployeeTimeCreation
		{
			get
			{
				return mSkipEmployeeTimeCreation;
			}
			set
			{
				mSkipEmployeeTimeCreation = value;
			}
		}
		#endregion

		#region Factory Functions
		public static TimesheetDetailFactory GetFactory ()
		{
			return mInstance;
		}
		#endregion

		#region Public Methods
		#region Overrides
		protected override JobServices.GUI.BusinessObjectFactoryActionConsumer CreateActionConsumer()
		{
			return new TimesheetDetailFactoryActionConsumer( this );
		}

		/// <summary>
		/// The base filter applies to every column; only the two actual-resource columns get it
		/// wrapped by ActualResourceFactory's filter, which narrows the drop-down choices.
		/// </summary>
		public override DataAccess.Filter GetValidChoicesFilter(Job job, ColumnInfo columnInfo)
		{
			Filter filterFromBase = base.GetValidChoicesFilter (job, columnInfo);
			if (columnInfo.mColumnName == "ActualResource1UID" || columnInfo.mColumnName == "ActualResourceUID")
			{
				filterFromBase = ActualResourceFactory.GetFactory().CreateValidActualResourceFilter (filterFromBase);
			}

			return filterFromBase;
		}
		#endregion

		public TimesheetDetail GetTimesheetDetail ( Job job, Guid UID)
		{
			return (TimesheetDetail)GetBusinessObject ( job, UID);
		}

		// Get Timesheet Detail line items for a given Timesheet
		public ArrayList GetTimesheetDetails ( Job job, Timesheet timesheet)
		{
			return GetTimesheetDetails (job,timesheet, true);
		}

		/// <summary>
		/// GetBusinessObjects returns the details in its own order; when sort is true they are
		/// copied into a new list and ordered by row number, so the list that was returned is not
		/// reordered.
		/// </summary>
		public ArrayList GetTimesheetDetails ( Job job, Timesheet timesheet, bool sort)
		{
			ArrayList allItems = GetBusinessObjects ( job, "TimesheetUID" , timesheet.UID);
            if (sort)
            {
                allItems = new ArrayList(allItems);
                allItems.Sort(BusinessObjectFieldComparer.RowNumberComparer);
            }
           
			return allItems;
		}
		#endregion

		#region Protected Methods
		#region Overrides
        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new TimesheetDetail (job, columnValues, this);
		}

		/// <summary>
		/// A CreateCommand built from the job alone has no Timesheet or ActualResource, so it
		/// yields a bare TimesheetDetail.
		/// </summary>
		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return (TimesheetDetail)CreateBusinessObject ( job, new CreateCommand ( job ), new GetCommand ());
		}

		public TimesheetDetail CreateTimesheetDetail( Job job, Timesheet timesheet, ActualResource actualResource, bool validateIsActive)
		{
			return (TimesheetDetail)CreateBusinessObject ( job, new CreateCommand ( job ,timesheet, actualResource, validateIsActive), new GetCommand ());
		}

		/// <summary>
		/// Default is to abort. Creation goes ahead only when an actual-resource column gets a Guid
		/// that resolves to an ActualResource with a Resource. Any other column, a non-Guid value,
		/// or an unknown UID keeps aborted true. The method always returns null.
		/// </summary>
		protected override List<BusinessObject> PreCreateBusinessObjects(Job job, ArrayList defaultParents, string columnName, ref object proposedValue, out bool aborted)
		{
			aborted = true;
			if (columnName == "ActualResourceUID" || columnName == "ActualResource1UID")
			{
				if (proposedValue is Guid)
				{
					ActualResource resource = ActualResourceFactory.GetFactory().GetActualResource(job, (Guid)proposedValue);
					if ( resource != null && resource.Resource != null )
					{
						aborted = false;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The destination Timesheet is taken from a Timesheet or from a detail's parent; any other
		/// destination leaves the action at None.
		/// </summary>
		public override BusinessObjectFactory.InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
		{
			// Establish destination Timesheet.
			BusinessObjectFactory.InsertActionFlags action = BusinessObjectFactory.InsertActionFlags.None;
			Timesheet timesheet = null;

			if (dest is Timesheet)
			{
				timesheet = (Timesheet)dest;
			}
			else if (dest is TimesheetDetail)
			{
				timesheet = ((TimesheetDetail)dest).Timesheet;
			}

			if (timesheet != null)
			{
				// The checks run in order and the first match wins. A detail source checks
				// "different Timesheet" before "same Timesheet", so Clone is chosen over
				// CloneSource whenever the Timesheets differ.
				if (source is Group)
				{
					// If the destination is a detail, then it doesn't matter which
					// Timesheet it refers to.
					action = BusinessObjectFactory.InsertActionFlags.CreateFromParent;
				}
				else if (source is ActualResource && ((ActualResource)source).Resource != null && ((ActualResource)source).IsActive)
				{
					// As long as the destination Timesheet is pending, we allow 
					// the insert.
					action = BusinessObjectFactory.InsertActionFlags.CreateFromParent;
				}
				else if (source is TimesheetDetail && ((TimesheetDetail)source).ActualResource != null && ((TimesheetDetail)source).ActualResource.IsActive && ((TimesheetDetail)source).Timesheet != timesheet )
				{
					// A detail coming from another Timesheet is cloned into
					// the destination Timesheet.
					action = BusinessObjectFactory.InsertActionFlags.Clone;
				}
				else if (source is TimesheetDetail && ((TimesheetDetail)source).ActualResource != null && ((TimesheetDetail)source).ActualResource.IsActive)
				{
					// A detail moved within the same Timesheet is reused
					// rather than cloned.
					action = BusinessObjectFactory.InsertActionFlags.CloneSource;
				}
			}

			return action;
		}

		protected override bool PreInsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, BusinessObjectFactory.InsertActionFlags action, Hashtable userResponses)
		{
			// Group expansion runs only when the base checks pass and the first dropped object is
			// a Group; after that the loop casts every object to Group.
			bool doorGood = base.PreInsertBusinessObjects (job, parentObjects, objects, action, userResponses);

            // We are inserting an Group.
			if (doorGood && objects.Count > 0 && objects[0] is Group)
			{
                // The same Group can arrive twice in a pair; dropping the duplicate stops its
                // members from being inserted twice.
                if (objects.Count == 2 && ((BusinessObject)objects[0]).UID == ((BusinessObject)objects[1]).UID)
                {
                    objects.RemoveAt(1);
                }
                Hashtable groupResourceIds = new Hashtable();
                foreach (Group group in objects)
                {
                    // Each call adds entries to the shared groupResourceIds table, keyed by group
                    // UID, with a list of member items as the value.
                    GroupFactory.GetFactory().GetGroupMembers(group, groupResourceIds);
                }

                //Expand the base groups.
                ArrayList resources = new ArrayList();
                ArrayList groupIds = new ArrayList();
                // resources and groupIds grow in step, one group ID for each member. This keeps
                // index N of groupIds matched to object N, which InsertBusinessObjects relies on
                // when it reads them by position.
                foreach (Guid resourceUid in groupResourceIds.Keys)
                {
                    Group baseGroup = GroupFactory.GetFactory().GetGroup(job, resourceUid);
                    foreach (object item in (ArrayList)groupResourceIds[baseGroup.UID])
                    {
                        resources.Add(item);
                        groupIds.Add(baseGroup.ID);
                    }
                }

                // The Groups are replaced in place by their members, so InsertBusinessObjects sees
                // ActualResource-style sources, not Groups.
                objects.Clear();
                objects.AddRange(resources);
                userResponses.Add("GroupIDs", groupIds);
                // If the Resources group didn't contain anything, we
                // abort the insertion.
                doorGood = (resources.Count > 0);

            }

			return doorGood;
		}


		/// <summary>
		/// Runs every creation inside one batch on this factory. Only the last destination
		/// Timesheet seen is marked dirty at the end.
		/// </summary>
		protected override System.Collections.ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, BusinessObjectFactory.InsertActionFlags action, Hashtable userResponses)
		{
			ArrayList createdObjects = new ArrayList();
			// CloneSource means the existing detail is moved rather than copied, so such details
			// are not added to the returned list of created objects.
			bool doNotClone = ( ( action & BusinessObjectFactory.InsertActionFlags.CloneSource ) > 0);
			int rowNumber = -1;
			base.BeginBatchOperation(job);

			Timesheet lastTimesheet = null;
            ArrayList groupIds = userResponses["GroupIDs"] as ArrayList;
            int j = 0;

            // We will never have multiple destinations and multiple sources for a given
            // paste operation.  So, we just cycle through sources, doing each once, and then
            // cycle through the destinations.

            foreach (object source in objects)
            {
                // groupIds is present only after a Group expansion, and j advances once per
                // source, so the Nth source gets the Nth group ID.
                string groupID = groupIds == null ? null : groupIds[j++] as string;
                foreach (object dest in parentObjects)
                {
                    lastTimesheet = dest as Timesheet;

                    if (dest is TimesheetDetail)
                    {
                        lastTimesheet = ((TimesheetDetail)dest).Timesheet;
                        // rowNumber is read again from the destination detail on each pass; with a
                        // Timesheet destination it keeps its last value, and -1 leaves the item's
                        // row number untouched.
                        rowNumber = ((TimesheetDetail)dest).RowNumber;
                    }

                    // Details are only placed into pending Timesheets; other destinations are
                    // skipped without error.
                    if (lastTimesheet != null && lastTimesheet.IsPending)
                    {
                        TimesheetDetail bo = null;
                        if ((action & BusinessObjectFactory.InsertActionFlags.CreateFromParent) > 0)
                        {
                            if (source is ActualResource && ((ActualResource)source).Resource != null)
                            {
                                bo = CreateTimesheetDetail(job, lastTimesheet, (ActualResource)source, true);
                            }
                        }
                        else if (source is TimesheetDetail)
                        {
                            TimesheetDetail sourceDetail = ((TimesheetDetail)source);
                            // When moving within the same Timesheet, the source detail itself is
                            // reused and no clone is made.
                            if (doNotClone && lastTimesheet == sourceDetail.Timesheet)
                            {
                                bo = sourceDetail;
                            }
                            else
                            {
                                bool cloneCreated;
                                // CloneTo writes the destination Timesheet into the TimesheetUID
                                // column of the copy, which attaches it to the target Timesheet.
                                bo = sourceDetail.CloneTo(job, doNotClone, out cloneCreated, "TimesheetUID", lastTimesheet) as TimesheetDetail;
                            }
                        }

                        if (bo != null)
                        {
                            if (rowNumber != -1)
                            {
                                // Example: a destination detail at row 4 gives the new item row 4,
                                // and rowNumber becomes 5.
                                bo.RowNumber = rowNumber++;
                            }

                            if (groupID != null)
                            {
                                // The group ID recorded during expansion is stamped on the detail
                                // as its group code.
                                bo.GroupCode = groupID;
                            }

                            if (!doNotClone)
                            {
                                createdObjects.Add(bo);
                            }
                        }
                    }
                }
            }

			if (lastTimesheet != null)
			{
				TimesheetFactory.GetFactory().SetTimesheetDirty(lastTimesheet);
			}
			
			base.EndBatchOperation(job);

			return createdObjects;
		}

		/// <summary>
		/// Subscriptions are made only for library jobs. Each one added here is removed in
		/// HandleJobClosing, and the UID map created here is what the restore path reads.
		/// </summary>
		public override void PostJobLoaded(Job job)
		{
			base.PostJobLoaded (job);

			if ( job.IsLibraryJob )
			{
				// Listen for Resource Cost changes.
				((BusinessObjectFactory)ResourceCostFactory.GetFactory()).AddBusinessObjectsUpdatedEventHandler(job, new BusinessObjectFactory.BusinessObjectsUpdatedEventHandler(HandleResourceCostsUpdated));

				// Listen for Actual Resource changes
				ActualResourceFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(job, new BusinessObjectFactory.BusinessObjectsUpdatedEventHandler(HandleActualResourcesUpdated));

				// Listen for Add On changes
				((BusinessObjectFactory)TimesheetAddOnFactory.GetFactory()).AddBusinessObjectsUpdatedEventHandler(job, new BusinessObjectFactory.BusinessObjectsUpdatedEventHandler(HandleTimesheetAddOnsUpdated));

				// Listen for Timesheet changes
				TimesheetFactory.GetFactory().AddBusinessObjectsChangedEventHandler(job, new BusinessObjectFactory.BusinessObjectsChangedEventHandler(HandleTimesheetsChanged));

				// Listen for CostItemProgress UID changes
				BusinessObjectFactory.BusinessObjectUidChanged += HandleBusinessObjectUidChanged;
				mCostItemProgressUidMap = new Dictionary<Guid, Guid>();
			}
		}

		/// <summary>
		/// Removes the same handlers PostJobLoaded added, before the base close logic runs, and
		/// drops the UID map.
		/// </summary>
		public override void HandleJobClosing(Job job)
		{
			if (job.IsLibraryJob)
			{
				((BusinessObjectFactory)ResourceCostFactory.GetFactory()).RemoveBusinessObjectsUpdatedEventHandler(job, new BusinessObjectFactory.BusinessObjectsUpdatedEventHandler(HandleResourceCostsUpdated));
				ActualResourceFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(job, new BusinessObjectFactory.BusinessObjectsUpdatedEventHandler(HandleActualResourcesUpdated));
				((BusinessObjectFactory)TimesheetAddOnFactory.GetFactory()).RemoveBusinessObjectsUpdatedEventHandler(job, new BusinessObjectFactory.BusinessObjectsUpdatedEventHandler(HandleTimesheetAddOnsUpdated));
				TimesheetFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(job, new BusinessObjectFactory.BusinessObjectsChangedEventHandler(HandleTimesheetsChanged));
				BusinessObjectFactory.BusinessObjectUidChanged -= HandleBusinessObjectUidChanged;
				mCostItemProgressUidMap = null;
			}

			base.HandleJobClosing(job);
		}

		/// <summary>
		/// Records each CostItemProgress UID change of a library job so a restored EmployeeTime can
		/// find its CostItemProgress under the new UID. A repeated old UID overwrites the earlier
		/// entry.
		/// </summary>
		void HandleBusinessObjectUidChanged(Job job, BusinessObjectFactory factory, Guid oldUID, Guid newUID)
		{
			// For Fixed Budget Jobs we want create a map of CostItemProgress oldUIDs to newUIDs. This is necessary when we restore a detail that 
			// contained a link to a CostItemProgress.
			if (job.IsLibraryJob && factory.Equals(CostItemProgressFactory.GetFactory()) && newUID != oldUID)
			{
				mCostItemProgressUidMap[oldUID] = newUID;
			}
		}

		private void HandleActualResourcesUpdated( BusinessObjectsUpdatedEventArgs e)
		{
			if (!e.Job.IsLibraryJob)
			{
				return;
			}

			// BatchHelper batches both the Timesheet factory and this factory until the using
			// block ends, so all detail refreshes run as one batch.
			using (new BatchHelper(e.Job, new BusinessObjectFactory[]{ TimesheetFactory.GetFactory(), this}))
			{
				foreach (BusinessObjectUpdatedEventArgs updatedArgs in e.UpdatedArgsList)
				{
					ActualResource updatedResource = updatedArgs.UpdatedObject as ActualResource;
					// Deleted resources are skipped; only details that still point at a live
					// ActualResource are told to refresh.
					if (updatedResource != null && !updatedResource.IsDeleted)
					{
						foreach (TimesheetDetail timesheetDetail in GetBusinessObjects(e.Job, "ActualResourceUID", updatedResource.UID))
						{
							timesheetDetail.HandleActualResourceUpdated();
						}
					}
				}
			}
		}

		private void HandleTimesheetAddOnsUpdated(BusinessObjectsUpdatedEventArgs e)
		{
			if (!e.Job.IsLibraryJob)
			{
				return;
			}

			using (new BatchHelper(e.Job, new BusinessObjectFactory[]{ TimesheetFactory.GetFactory() }))
			{
				foreach (BusinessObjectUpdatedEventArgs updatedArgs in e.UpdatedArgsList)
				{
					TimesheetAddOn updatedObject = updatedArgs.UpdatedObject as TimesheetAddOn;
					if (updatedObject != null && !updatedObject.IsDeleted)
					{
                        // Gathers details that reference the add-on in any of the three add-on
                        // slots and maps them to their Timesheets. Distinct ensures a Timesheet
                        // that uses the add-on in several details or slots is marked dirty only
                        // once.
                        IEnumerable<Timesheet> timesheets = GetBusinessObjects(e.Job, "TimesheetAddOn1UID", updatedObject.UID).OfType<TimesheetDetail>().Concat(GetBusinessObjects(e.Job, "TimesheetAddOn2UID", updatedObject.UID).OfType<TimesheetDetail>()).Concat(GetBusinessObjects(e.Job, "TimesheetAddOn3UID", updatedObject.UID).OfType<TimesheetDetail>()).Select(x => x.Timesheet).Distinct();
                        foreach (Timesheet timesheet in timesheets)
					    {
						    TimesheetFactory.GetFactory().SetTimesheetDirty(timesheet);
					    }
					}
				}
			}
		}

		private void HandleResourceCostsUpdated(BusinessObjectsUpdatedEventArgs e)
		{
			if (e.Job.IsLibraryJob)
			{
				ArrayList updatedResources = new ArrayList();

				foreach (BusinessObjectUpdatedEventArgs updatedArgs in e.UpdatedArgsList)
				{
					// Each updated object is cast to ResourceCost, and its Resource is collected.
					// The list can hold the same Resource more than once; the overload below copes
					// with that.
					updatedResources.Add(((ResourceCost)updatedArgs.UpdatedObject).Resource );
				}

				HandleResourceCostsUpdated(e.Job, updatedResources);
			}
		}

		private void HandleResourceCostsUpdated(Job job, ArrayList updatedResources)
		{
			// Nothing happens while a unit-of-measure or currency conversion factor is being
			// handled.
			if (! IsHandlingUMConversionFactor(job) && !IsHandlingCurrencyConversionFactor(job))
			{
				// The Timesheet factory batch is opened before this factory's batch and closed
				// after it, so the two batches nest.
				TimesheetFactory.GetFactory().BeginBatchOperation(job);
				BeginBatchOperation(job);

				int insertIndex = -1;
				ArrayList timesheets = null;

				// The resources have changed.  We need to mark the Timesheets dirty.  However,
				// we only want to do so ONCE for each Timesheet.
				foreach (Resource resource in updatedResources)
				{
					foreach (TimesheetDetail timesheetDetail in GetBusinessObjects(job, "ResourceUID", resource.UID))
					{
						if (timesheets == null)
						{
							timesheets = new ArrayList();
						}

						// The list stays sorted and holds no duplicates. BinarySearch gives a
						// negative value when the Timesheet is missing, and its complement is the
						// insert position. For a Timesheet already present the search gives an
						// index of 0 or more, its complement is negative, and nothing is inserted.
						// Example: a miss that returns -3 means insert at index 2.
						insertIndex =  ~timesheets.BinarySearch(timesheetDetail.Timesheet);

						if (insertIndex > -1)
						{
							timesheets.Insert(insertIndex, timesheetDetail.Timesheet);
						}
					}
				}

				if ( timesheets != null )
				{
					foreach (Timesheet timesheet in timesheets)
					{
						TimesheetFactory.GetFactory().SetTimesheetDirty(timesheet);
					}
				}

				EndBatchOperation(job);

				TimesheetFactory.GetFactory().EndBatchOperation(job);
			}
		}

		/// <summary>
		/// Deleted Timesheets are ignored; only created ones, or updates to the listed header
		/// columns, cause their details to refresh.
		/// </summary>
		private void HandleTimesheetsChanged ( BusinessObjectsChangedEventArgs e )
		{
			if (e.CreatedArgsList.Count == 0 && e.UpdatedArgsList.Count == 0 )
			{
				return;
			}

			System.Collections.ArrayList detailsStale = new ArrayList();
			ArrayList details;
			foreach (BusinessObjectCreatedEventArgs createArgs in e.CreatedArgsList )
			{
				details = GetBusinessObjects(e.Job, "TimesheetUID", createArgs.CreatedObject.UID );
				detailsStale.AddRange (details);
			}

			foreach (BusinessObjectUpdatedEventArgs updatedArgs in e.UpdatedArgsList)
			{
				// Only these Timesheet columns feed values that the details pull in; changes to
				// other columns leave the details alone.
				if ( updatedArgs.Contains ( "Week" ) || 
					updatedArgs.Contains ( "PeriodStart" ) ||
					updatedArgs.Contains ( "PeriodEnd" ) ||
					updatedArgs.Contains ( "PublishedTime" ) ||
					updatedArgs.Contains ( "ForemanUID" ) ||
					updatedArgs.Contains ( "PreparedByUID" ) ||
					updatedArgs.Contains ( "Approved" ) )
				{
					details = GetBusinessObjects ( e.Job, "TimesheetUID", updatedArgs.UpdatedObject.UID );
                    detailsStale.AddRange(details);
				}
			}

			if (detailsStale.Count > 0)
			{
				// The timesheet was updated.  Just force an update of the data.
                
				BeginBatchOperation(e.Job);
     		    if (detailsStale.Count > 0)
                {
                    // Sorted insertion through BinarySearch removes details that were collected
                    // more than once, for example when a Timesheet is both created and updated in
                    // the same event, so each detail refreshes once.
                    System.Collections.ArrayList sorted = new ArrayList();
                    foreach (object o in detailsStale)
                    {
                        int index = sorted.BinarySearch(o);

                        if (index < 0)
                        {
                            sorted.Insert(~index, o);
                        }
                    }

                    // Cause this detail to pull the latest timesheet information
                    // and update is values accordingly.
                    foreach (TimesheetDetail detail in sorted)
                    {
                        // Assigning the Timesheet UID to itself makes the detail reload values
                        // from its Timesheet, as the comment above says.
                        detail.TimesheetUID = detail.TimesheetUID;
                    }
                }

                EndBatchOperation ( e.Job );
			}
		}

		/// <summary>
		/// The batch uses the job of the first entry, so the list must hold at least one item. The
		/// finally block closes both batches, in reverse order, even when a restore throws.
		/// </summary>
		protected override void RestoreDeletedObjects(System.Collections.ArrayList undeleteInfos)
		{
			Job job = ((UndeleteInfo)undeleteInfos[0]).Job;

			try
			{
				base.BeginBatchOperation(job);
				EmployeeTimeFactory.GetFactory().BeginBatchOperation(job);
				foreach (UndeleteInfo info in undeleteInfos)
				{
					RestoreDeletedTimesheetDetail( info );
				}
			}
			finally
			{
				EmployeeTimeFactory.GetFactory().EndBatchOperation(job);
				base.EndBatchOperation(job);
			}
		}

		private void RestoreDeletedTimesheetDetail(UndeleteInfo undeleteInfo)
		{
			Job job = undeleteInfo.Job;
			object[] columnValues = undeleteInfo.ColumnValues;
			// The parent Timesheet and the ActualResource are found from the stored column values,
			// through the factory's column index map.
			Timesheet timesheet = TimesheetFactory.GetFactory().GetTimesheet(job, (Guid)columnValues[(int)mColumnValueIndices["TimesheetUID"]]);

			ActualResource actualResource = ActualResourceFactory.GetFactory().GetActualResource(job, (Guid)columnValues[(int)mColumnValueIndices["ActualResourceUID"]]);
			// If the ActualResource cannot be found, the detail and all of its EmployeeTime
			// children are skipped; an error is shown only when user interaction is allowed.
			if ( actualResource == null )
			{
				// we weren't able to restore the batch's Actual Resource
				if (UIHelper.IsUserInteractionAllowed)
					ErrorHandler.Instance.ShowError(UIContent.TimesheetDetailFactoryErrorCannotRestoreDeleted, null);
				return;
			}

			// A new detail is created for the Timesheet and resource, and then
			// RestoreDeletedObjectCore applies the saved values to it.
			TimesheetDetail detail = this.CreateTimesheetDetail(job, timesheet, actualResource, true);
			this.RestoreDeletedObjectCore(detail, undeleteInfo, false);
			EmployeeTimeFactory employeeTimeFactory = EmployeeTimeFactory.GetFactory();

			foreach (UndeleteInfo child in undeleteInfo.ChildUndeleteInfos)
			{
				// Each child EmployeeTime gets its CostItemProgress UID passed through the UID
				// map, then is restored under the Timesheet UID and the UID of the newly created
				// detail.
				Guid costItemProgressUid = BusinessObjectFactory.RestoreParentObjectUID(mCostItemProgressUidMap, child, employeeTimeFactory, "CostItemProgressUID");
				employeeTimeFactory.RestoreDeletedObject( job, child, timesheet.UID, detail.UID, costItemProgressUid);
			}
		}

		protected override bool IsRestorableColumn(ColumnInfo columnInfo)
		{
			// ActualResource1UID column should not be restored because the underplaced resource may have
			// been removed by user at some point.
			return (columnInfo.mColumnName != "ActualResource1UID" && base.IsRestorableColumn(columnInfo));
		}

		/// <summary>
		/// Does nothing unless an updated list is passed in; given that list, added or deleted rows
		/// always force a renumbering.
		/// </summary>
		protected internal override void PostSave( SqlConnection connection, TransactionWrapper transaction, ArrayList addedBusinessObjectDataStates, 
			ArrayList updatedBusinessObjectDataStates, ArrayList deletedBusinessObjectUids)
		{
			if (updatedBusinessObjectDataStates != null )
			{
				// Cache the index of the Row Number column so we don't have to look thru
				// the list of columns for every operation.
				if (mRowNumberIndex < 0 )
				{
					for (int i = 0; mRowNumberIndex < 0 && i < DatabaseCommandColumnInfos.Length; i ++)
					{
						if (DatabaseCommandColumnInfos[i].mColumnName == "RowNumber")
						{
							mRowNumberIndex = i;
						}
					}
				}

				// If we've added, deleted, or updated the row number on in a timesheet's detail,
				// we force a renumbering.
				bool renumber = false;
				if ( (addedBusinessObjectDataStates != null && addedBusinessObjectDataStates.Count > 0) || 
					 ( deletedBusinessObjectUids != null && deletedBusinessObjectUids.Count > 0 ))
				{
					// If something has been added, deleted, then
					// we need to renumber all the details.
					renumber = true;
				}
				else
				{
					foreach (BusinessObjectDataState dataState in updatedBusinessObjectDataStates)
					{
						// GetColumnStates expands the saved state into one flag per column, and
						// the flag at the cached RowNumber index tells whether the row number
						// changed. The first changed row is enough to stop the scan.
						if (BusinessObject.GetColumnStates( mColumnValueIndices.Count, dataState.ColumnStates)[mRowNumberIndex])
						{
							renumber = true;
							break;
						}
					}
				}

				if ( renumber )
				{
					// At this point, we have a pending change to the database for either
					// the row number or Timesheet, so we need to renumber all the details
					// and get them up to date.

					using ( SqlCommand command = DataAccessManager.CreateSqlCommand() )
					{
						// The stored procedure is called with no parameters on the save's
						// connection, joining the save transaction when there is one.
						command.CommandText = "spRenumberTimesheetDetails";
						command.CommandType = CommandType.StoredProcedure;
						command.Connection = connection;

						if ( transaction != null )
						{
							transaction.Assign(command);
						}

						command.ExecuteNonQuery();
					}
				}
			}
		}

		protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, System.Data.DataTable table)
		{
			// Data from versions before the first threshold loses detail rows that have an empty
			// ResourceUID or ActualResourceUID. Deleted and detached rows are not checked.
			if (BidBuildVersion.IsVersionOlder(originalVersionNumber,"2005.1"))
			{
				// Bad / Incomplete data.  We removed it.
				ArrayList badRowList = new ArrayList();

				foreach (DataRow row in table.Rows)
				{
					if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
					{
						if(DataAccessManager.GetSafeDbGuid(row["ResourceUID"]) == Guid.Empty ||
							DataAccessManager.GetSafeDbGuid(row["ActualResourceUID"]) == Guid.Empty )
						{
							badRowList.Add(row);
						}
					}
				}

				// Rows are gathered first and deleted afterwards, so the Rows collection is not
				// changed while it is being enumerated.
				foreach (DataRow badRow in badRowList)
				{
					badRow.Delete();
				}
			}

			if ( BidBuildVersion.IsVersionOlder(originalVersionNumber, "2005.2") )
			{
				// If any detail of a timesheet lacks a row number, we number
				// all the details of that timesheet.
				foreach (DataRow timesheetRow in table.DataSet.Tables[ TimesheetFactory.GetFactory().TableName ].Rows )
				{
					if ( timesheetRow.RowState != DataRowState.Deleted && timesheetRow.RowState != DataRowState.Detached )
					{
						// Selects the details of one Timesheet row by matching its UID text in a
						// DataTable filter expression.
						DataRow[] details = table.Select("TimesheetUID='" + timesheetRow["UID"].ToString() + "'");

                        bool hasNumbers = false;
						// The loop stops at the first live detail whose RowNumber is null; one
						// such detail is enough to renumber the whole Timesheet.
						for (int j = 0; !hasNumbers && j < details.Length; j++)
						{
                            if (details[j].RowState != DataRowState.Deleted && details[j].RowState != DataRowState.Detached)
                            {
                                if (Convert.IsDBNull( details[j]["RowNumber"]))
                                {
                                    hasNumbers = true;
                                }
                            }
                        }

                        if ( hasNumbers )
                        {
                            int i = 0;
                            int rowNumber = 1;
                            // Live details are numbered from 1 in the order Select returned them,
                            // and deleted ones are skipped. Example: numbers 3, null and 7 become
                            // 1, 2 and 3.
                            for (; i < details.Length; i++)
                            {
                                if ( details[i].RowState != DataRowState.Deleted && details[i].RowState != DataRowState.Detached )
                                {
                                    details[i]["RowNumber"] = rowNumber++;
                                }
                            }
                        }
					}
				}
			}
		}
		#endregion

		public override bool HasSecurityFields
		{
			get
			{
				return true;
			}
		}

		public override bool IsDefaultDragMove(BusinessObject source, BusinessObject dest)
		{
            // The source is cast to TimesheetDetail. A drop counts as a move by default when the
            // destination is not the source detail's own Timesheet.
            return source != null && dest != null && ((TimesheetDetail)source).Timesheet != dest;
		}

        protected override string InsertUpdateCommandTextWhereClause
        {
            get
            {
                // Limits the insert and update command to details whose TimesheetUID matches an
                // existing Timesheet row.
                return "TimesheetUID in (select UID from Timesheet)";
            }
        }
		#endregion

		#region "Command" Classes
		#region CreateCommand
		/// <summary>
		/// Carries the creation arguments to NewBusinessObject, which chooses the TimesheetDetail
		/// constructor.
		/// </summary>
		protected class CreateCommand : BusinessObjectFactory.CreateBusinessObjectCommand
		{
			private Job mJob;
			private Timesheet mTimesheet;
			private ActualResource mActualResource;
			private bool mValidateIsActive;

			public CreateCommand ( Job job) : this ( job, null, null, true)
			{
			}

			public CreateCommand ( Job job, Timesheet timesheet, ActualResource actualResource, bool validateIsActive)
			{
				mJob = job;
				mTimesheet = timesheet;
				mActualResource = actualResource;
				mValidateIsActive = validateIsActive;
			}

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				// The full constructor is used only when both a Timesheet and an ActualResource
				// were given; otherwise a bare detail is built.
				if ( mTimesheet != null && mActualResource != null )
				{
					return new TimesheetDetail ( mJob, mTimesheet, mActualResource, mValidateIsActive, (TimesheetDetailFactory)factory);
				}

				return new TimesheetDetail ( mJob, (TimesheetDetailFactory)factory);
			}

            public override string AlreadyExistsExceptionMessage(BusinessObject businessObject)
            {
                // never can have alreadyExistsException
                return null;
            }

            public override bool IsAlwaysCreateNew
            {
                // Every create makes a new object, which is why AlreadyExistsExceptionMessage can
                // return null.
                get { return true; }
            }
		}
		#endregion

		#region GetCommand
		protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
		{
			#region Internal Functions
			public GetCommand()
			{
			}
			#endregion
		}
		#endregion
		#endregion
	}
	#endregion // Timesheet Detail Factory
}
