/*
 * Keeps one shared factory for timesheets and drives their child factories through
 * TimesheetBatchHelper.GetFactoriesInOrder when loading, saving, deleting and removing.
 * GetTimesheetData moves the work to the business-object thread and runs spGetTimesheetData. A
 * full load first removes existing instances, apart from the kept ones, and then builds objects
 * table by table. Changes are tracked in two places: mDirtyTimesheets queues cost updates for
 * EndBatchOperationEx, and a per-timesheet map collects changed child UIDs from created and
 * deleted events on library jobs. Save narrows timesheets to the dirty ones, builds insert, update
 * and delete lists per table and writes them in one transaction, through staging tables when
 * timesheet inserts plus deletes exceed 50. Revisions share a reference number and carry the
 * revision in the hundredths of the timesheet number; approval, publishing and the download into
 * job tracking work on the newest revision of each reference.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using TalvoNix.DataAccess;
using static TalvoNix.DataAccess.Condition;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.NetworkServices.Common;
using TalvoNix.ResourceServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using Configuration = TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.TimesheetServices
{
    /// <summary>
    /// The private constructor means the only instance is the one built by the static field below
    /// and returned by GetFactory. The factory joins the timesheet-specific work (revisions,
    /// publishing, bulk loading and saving the timesheet family) to the base business-object
    /// factory behaviour it inherits from TSFactory.
    /// </summary>
    public class TimesheetFactory : TSFactory, 
        ITimesheetFactory, ICloudObsoleteFactory
    {
        #region Static Members

        /// <summary>
        /// Built during type initialization, so the constructor and its currency event subscription
        /// run no later than the first use of a static member of this class.
        /// </summary>
        private static readonly TimesheetFactory mInstance = new TimesheetFactory();

        public static void Initialize()
        {
            // Binds the shared instance to a prototype Timesheet and the name "Timesheet" before
            // the localized values below are attached to its columns.
            mInstance.Init(new Timesheet(), "Timesheet");

            // The array alternates a stored value with its display text, so it holds four pairs
            // for the LatestRevisionStatus column, which UpdateLatestRevision fills with the
            // status description of the newest revision.
            mInstance.AddLocalizedColumnValues("LatestRevisionStatus", new[]
            {
                "Approved", UIContent.TimesheetRevisionStatusApproved,
                "Pending", UIContent.TimesheetRevisionStatusPending,
                "Rejected", UIContent.TimesheetRevisionStatusRejected,
                "Submitted", UIContent.TimesheetRevisionStatusSubmitted
            });
        }

        /// <summary>
        /// Signature used by RefreshComplete; listeners receive the view and the details flag
        /// exactly as passed to RaiseRefreshComplete.
        /// </summary>
        public delegate void RefreshCompleteHandler(TimesheetView view, bool details);

        /// <summary>
        /// Raised with empty event args by RaiseRefreshRequested; the factory itself never
        /// subscribes to it.
        /// </summary>
        public event EventHandler RefreshRequested;

        public event RefreshCompleteHandler RefreshComplete;

        /// <summary>
        /// Raised by CustomValidate with the UIDs about to be saved; a handler that sets Cancel on
        /// the args stops the whole save.
        /// </summary>
        public event EventHandler<TimesheetValidatingEventArgs> CustomTimesheetsValidating;

        /// <summary>
        /// Raised only after a handler of CustomTimesheetsValidating has cancelled, and with the
        /// same args object, so listeners see which UIDs were refused.
        /// </summary>
        public event EventHandler<TimesheetValidatingEventArgs> CustomTimesheetsValidated;

        #endregion

        #region Fields

        /// <summary>
        /// Set at the end of BeginDownloadIntoJobTracking and cleared by
        /// EndDownloadIntoJobTracking; while it is set, another BeginDownloadIntoJobTracking call
        /// does nothing and returns an empty result.
        /// </summary>
        private bool mIsTimesheetDownloadInProgress;
        internal DayOfWeek mDayOfWeek;
        /// <summary>
        /// True only while RemoveAllInstancesWork is removing instances, so the child created and
        /// deleted handlers do not record those removals as dirty children; it is reset in a
        /// finally block.
        /// </summary>
        private bool mIsRemoveAllInProgress;
        /// <summary>
        /// Holds the context created by CreateWarehouseContext when a download begins;
        /// EndDownloadIntoJobTracking restores it and sets this back to null.
        /// </summary>
        private TimesheetWarehouseContext mWarehouseContext;

        /// <summary>
        /// Column positions filled by CacheColumnIndices; each stays -1 until that method has run.
        /// </summary>
        internal int mReferenceNumberColumnIndex = -1;
        internal int mTimesheetNumberColumnIndex = -1;
        internal int mRevisionNumberColumnIndex = -1;

        /// <summary>
        /// Timesheets queued for a cost update, kept sorted by BinarySearch insertion so each
        /// appears once; EndBatchOperationEx recomputes their costs and empties the list, but only
        /// for library jobs.
        /// </summary>
        private ArrayList mDirtyTimesheets = new ArrayList();
        /// <summary>
        /// Snapshot, per table name, of the instance UIDs kept by the last remove-all, written by
        /// RemoveAllInstancesWork and read by CreateObjects through GetInstanceUids2Keep; every
        /// access takes mLock.
        /// </summary>
        private Dictionary<string, List<Guid>> mInstanceUids2KeepByTable =
            new Dictionary<string, List<Guid>>();
        /// <summary>
        /// Guards only mInstanceUids2KeepByTable; the dirty-children map and mDirtyTimesheets are
        /// read and written without it.
        /// </summary>
        private object mLock = new object();
        /// <summary>
        /// Maps timesheet UID to child table name to a sorted list of changed child UIDs.
        /// AddDirtyChild fills it, and PrepareListOfTimesheetsToSave and GetObjectStates read it to
        /// find what to write. An entry stays until ClearDirtyChildren removes it.
        /// </summary>
        private Dictionary<Guid, Dictionary<string, List<Guid>>> mDirtyChildrenUidsByTableNameByTimesheetUid =
            new Dictionary<Guid, Dictionary<string, List<Guid>>>();

        #endregion

        #region Constructor

        /// <summary>
        /// The subscription lasts for the life of the process: the instance is held in a static
        /// readonly field and no code here removes the handler.
        /// </summary>
        private TimesheetFactory()
        {
            CurrencyFactory.GetFactory().JobDefaultCurrencyChanged +=
                HandleJobDefaultCurrencyChanged;
        }

        #endregion

        #region Functions

        /// <summary>
        /// Raises RefreshComplete only if a handler is attached, so a call with no listeners does
        /// nothing instead of throwing.
        /// </summary>
        public void RaiseRefreshComplete(TimesheetView view, bool details)
        {
            if (RefreshComplete != null)
            {
                RefreshComplete(view, details);
            }
        }

        /// <summary>
        /// Same pattern as RaiseRefreshComplete, with this factory as sender and empty args.
        /// </summary>
        public void RaiseRefreshRequested()
        {
            if (RefreshRequested != null)
            {
                RefreshRequested(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Returns true when no handler is attached or none sets Cancel. When one cancels,
        /// CustomTimesheetsValidated is raised with the same args and false is returned, which
        /// makes the Save overload with customValidate skip the whole list rather than part of it.
        /// </summary>
        public bool CustomValidate(IEnumerable<Guid> timesheetUids)
        {
            if (CustomTimesheetsValidating != null)
            {
                var args = new TimesheetValidatingEventArgs(timesheetUids);
                CustomTimesheetsValidating(this, args);

                if (args.Cancel)
                {
                    if (CustomTimesheetsValidated != null)
                    {
                        CustomTimesheetsValidated(this, args);
                    }

                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The base caching runs first, then three timesheet columns are looked up by name. Each
        /// must exist in the factory's columns, since mColumnIndex is read from the returned info
        /// without a null check.
        /// </summary>
        protected override void CacheColumnIndices()
        {
            base.CacheColumnIndices();

            mReferenceNumberColumnIndex = GetColumnInfo("ReferenceNumber").mColumnIndex;
            mTimesheetNumberColumnIndex = GetColumnInfo("TimesheetNumber").mColumnIndex;
            mRevisionNumberColumnIndex = GetColumnInfo("Revision").mColumnIndex;
        }

        #endregion

        #region TimesheetFactory Interface members

        /// <summary>
        /// Gets the <see cref="Timesheet"/> TSFactory static (shared) instance.
        /// </summary>
        /// <returns>Returns the <see cref="Timesheet"/> instance.</returns>
        /// <remarks>
        /// </remarks>
        public static TimesheetFactory GetFactory()
        {
            return mInstance;
        }

        /// <summary>
        /// Supplies the GUI action consumer for this factory, built around the shared instance.
        /// </summary>
        protected override BusinessObjectFactoryActionConsumer CreateActionConsumer()
        {
            return new TimesheetServices.GUI.TimesheetFactoryActionConsumer(this);
        }

        /// <summary>
        /// Called after the job has been load and its indexes have been built and all items are
        /// mutable.
        /// </summary>
        /// <param name="job">The job has just been loaded.</param>
        /// <returns>None.</returns>
        public override void PostJobLoaded(Job job)
        {
            base.PostJobLoaded(job);

            // Only library jobs get child tracking: every factory from GetFactoriesInOrder(true)
            // reports created and deleted objects to the two handlers. Their UIDs then land in the
            // dirty-children map that Save uses to include timesheets whose only change is in a
            // child.
            if (job.IsLibraryJob)
            {
                TimesheetBatchHelper.GetFactoriesInOrder(true).ForEach(tf =>
                {
                    tf.AddBusinessObjectsCreatedEventHandler(
                        job, HandleTimesheetChildrenCreated);

                    tf.AddBusinessObjectsDeletedEventHandler(
                        job, HandleTimesheetChildrenDeleted);
                });
            }
        }

        /// <summary>
        /// Handles the closing of the specified <see cref="Job"/>.
        /// </summary>
        /// <param name="job">The job being closed.</param>
        /// <returns></returns>
        public override void HandleJobClosing(Job job)
        {
            base.HandleJobClosing(job);

            // Detaches the handlers attached in PostJobLoaded, again only for library jobs,
            // walking GetFactoriesInOrder() with no argument rather than the child list used when
            // attaching.
            if (job.IsLibraryJob)
            {
                TimesheetBatchHelper.GetFactoriesInOrder().ForEach(tf =>
                {
                    tf.RemoveBusinessObjectsCreatedEventHandler(
                        job, HandleTimesheetChildrenCreated);

                    tf.RemoveBusinessObjectsDeletedEventHandler(
                        job, HandleTimesheetChildrenDeleted);
                });
            }
        }

        public override bool AllowSelectionRegisterMultiSelect(ArrayList parentObjects, 
            BusinessObjectFactory selectionRegisterFactory)
        {
            // Always false, whatever the parents or register factory, so a selection register
            // opened from this factory does not allow multi-select.
            return false;
        }

        public override bool CanRefreshCurrencyDependentColumnValuesWhenRateChanges
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Reacts to every job's default currency change but touches only library jobs that are
        /// loaded. Each timesheet of that job receives the new currency UID as both the old and the
        /// new value of CurrencyUID. The updates happen inside one BatchHelper scope for the job
        /// and this factory.
        /// </summary>
        void HandleJobDefaultCurrencyChanged(Job job)
        {
            if (job.IsLibraryJob && job.IsLoaded)
            {
                // Read once before the loop, so every timesheet gets the same currency UID; the
                // job is expected to have a default currency, since its UID is read without a null
                // check.
                Currency newDefaultCurrency =
                    CurrencyFactory.GetFactory().GetDefaultCurrency(job);

                using (new BatchHelper(job, this))
                {

                    foreach (Timesheet timesheet in GetBusinessObjects(job))
                    {
                        timesheet.OnBusinessObjectUpdated(
                            "CurrencyUID",
                            newDefaultCurrency.UID,
                            newDefaultCurrency.UID,
                            true);
                    }

                }
            }
        }

        /// <summary>
        /// Handles the created event of child timesheet
        /// based objects, including subsidiary objects.
        /// </summary>
        /// <param name="arg">The created objects.</param>
        /// <returns></returns>
        void HandleTimesheetChildrenCreated(BusinessObjectsCreatedEventArgs arg)
        {
            // Skipped entirely while a remove-all runs. Otherwise each created object that is a
            // TSObject is recorded under the UID of the timesheet it belongs to; objects of other
            // types are ignored.
            if (!mIsRemoveAllInProgress)
            {
                foreach (BusinessObjectCreatedEventArgs created in arg.CreatedArgsList)
                {
                    TSObject child = created.CreatedObject as TSObject;

                    if (child != null)
                    {
                        AddDirtyChild(child.GetTimesheetUID(), child);
                    }
                }
            }
        }

        /// <summary>
        /// Handles the deleted event of child timesheet
        /// based objects, including subsidiary objects.
        /// </summary>
        /// <param name="arg">The deleted objects.</param>
        /// <returns></returns>
        void HandleTimesheetChildrenDeleted(BusinessObjectsDeletedEventArgs arg)
        {
            // Deleted children are recorded exactly like created ones. Save therefore still visits
            // a timesheet whose only change is a removed child, and the deletion itself comes from
            // the child factory's deleted-UID list.
            if (!mIsRemoveAllInProgress)
            {
                foreach (BusinessObjectDeletedEventArgs deleted in arg.DeletedArgsList)
                {
                    TSObject child = deleted.DeletedObject as TSObject;

                    if (child != null)
                    {
                        AddDirtyChild(child.GetTimesheetUID(), child);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the timesheet with the specified <i>UID</i>.
        /// </summary>
        /// <returns>Returns the <see cref="Timesheet"/> instance.</returns>
        /// <remarks>
        /// </remarks>
        public Timesheet GetTimesheet(Job job, Guid UID)
        {
            // Casts the base lookup result to Timesheet; a null result stays null.
            return (Timesheet)this.GetBusinessObject(job, UID);
        }

        protected override BusinessObject CreateExistingBusinessObject(
            Job job, object[] columnValues)
        {
            // Used when rows are turned into objects: the column values and this factory go
            // straight to the Timesheet constructor, with no numbering applied.
            return new Timesheet(job, columnValues, this);
        }

        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            // Default objects are made through CreateTimesheet with reference 0, so they follow
            // the CreateCommand path instead of the column-value path below.
            return this.CreateTimesheet(job);
        }

        /// <summary>
        /// Creates a <see cref="Timesheet"/> in the specified <see cref="Job"/>, 
        /// assigning a generated number when created through the UI.
        /// </summary>
        /// <param name="job">The <see cref="Job"/>.</param>
        /// <returns></returns>
        protected override BusinessObject CreateBusinessObject(Job job, 
            object[] columnValues, 
            ArrayList defaultParents, 
            string columnName,
            object proposedValue)
        {
            // The base creates and fills the instance first; numbering is applied afterwards, and
            // only on the UI path.
            Timesheet instance = 
                (Timesheet)base.CreateBusinessObject(
                    job, columnValues, defaultParents, columnName, proposedValue);

            // Is it a new timesheet being created via the UI and an
            // auto-generated number should be assigned?
            if (columnName != null && instance.TimesheetNumber == 0)
            {
                // GetNextTimesheetNumber(job) passes -1, which the work method sends to
                // spGetNextTimesheetNumber as reference 0. The number is set directly, while the
                // reference number derived from it goes through the property setter so both stay
                // consistent.
                instance.SetColumnValueDirect("TimesheetNumber",
                    GetNextTimesheetNumber(job));

                // Once we have the generated number, derive the reference number
                // for consistency.
                instance.ReferenceNumber = Timesheet.GetReferenceNumber(
                    instance.TimesheetNumber);
            }

            return instance;
        }

        /// <summary>
        /// Creates a new timesheet with the tiemzone as the job.
        /// </summary>
        /// <param name="job">The job that we want the timesheet to be created</param>
        /// <returns>Returns a new Timesheet taking the job file's 
        /// timezone as the timezone for the timesheet.</returns>
        public Timesheet CreateTimesheet(Job job)
        {
            // Delegates with a reference number of 0.
            return this.CreateTimesheet(job, 0);
        }

        /// <summary>
        /// Creates a new timesheet with the tiemzone as the job.
        /// </summary>
        /// <param name="job">The job that we want the timesheet to be created</param>
        /// <param name="reference">The initial reference number for 
        /// timesheet being created</param>
        /// <returns>Returns a new Timesheet taking the job file's 
        /// timezone as the timezone for the timesheet.</returns>
        public Timesheet CreateTimesheet(Job job, int reference)
        {
            // Creation runs through CreateCommand, whose IsAlwaysCreateNew is true, so a new
            // Timesheet is built rather than an already-exists exception raised. GetCommand adds
            // nothing to the base lookup command.
            return (Timesheet)this.CreateBusinessObject(
                job,
                new CreateCommand(job, reference),
                new GetCommand());
        }

        /// <summary>
        /// Adds nothing to GetBusinessObjectCommand; it only supplies the lookup command that
        /// CreateTimesheet passes to CreateBusinessObject.
        /// </summary>
        protected class GetCommand : GetBusinessObjectCommand
        {
            public GetCommand()
            {
            }
        }

        /// <summary>
        /// Carries the job and reference number through the base creation path so NewBusinessObject
        /// can build the Timesheet with them.
        /// </summary>
        protected class CreateCommand : CreateBusinessObjectCommand
        {
            private Job mJob;
            private int mReference = 0;

            public CreateCommand(Job job, int reference)
            {
                this.mJob = job;
                this.mReference = reference;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                // The factory passed in is cast to TimesheetFactory, so the command works only
                // with this factory.
                return new Timesheet(this.mJob, this.mReference, (TimesheetFactory)factory);
            }


            public override string AlreadyExistsExceptionMessage(
                BusinessObject businessObject)
            {
                return null;
            }

            /// <summary>
            /// Indicates that instances should always be created when the <see cref="BusinessObject.UID"/>
            /// does not exist rather than making a <see cref="BusinessObjectAlreadyExistsException"/>.
            /// </summary>
            public override bool IsAlwaysCreateNew
            {
                get
                {
                    return true;
                }
            }
        }

        public override System.Type GetRegisterDialogType()
        {
            return typeof(TalvoNix.TimesheetServices.GUI.TimesheetRegisterDialog);
        }

        /// <summary>
        /// Restricts the valid choices for the foreman column
        /// to valid actual resources.
        /// </summary>
        /// <param name="job"></param>
        /// <param name="columnInfo"></param>
        /// <returns></returns>
        public override Filter GetValidChoicesFilter(Job job, ColumnInfo columnInfo)
        {
            // Starts from the base filter; only ForemanUID is narrowed further, through the actual
            // resource factory, and every other column keeps the base filter unchanged.
            Filter filter = base.GetValidChoicesFilter(job, columnInfo);

            if (columnInfo.mColumnName == "ForemanUID")
            {
                filter = ActualResourceFactory.GetFactory()
                              .CreateValidActualResourceFilter(filter);
            }

            return filter;
        }

        protected override void EndBatchOperationEx(Job job)
        {
            // update only library job based timesheets
            if (job.IsLibraryJob && mDirtyTimesheets.Count > 0)
            {
                // Each queued timesheet has its costs recomputed inside one TimesheetBatchHelper,
                // and the queue is emptied only after all of them have been updated. For jobs that
                // are not library jobs the queue is left untouched.
                using (new TimesheetBatchHelper(job))
                {
                    foreach (Timesheet ts in mDirtyTimesheets)
                    {
                        ts.UpdateCosts(true);
                    }
                    mDirtyTimesheets.Clear();
                }
            }
        }

        /// <summary>
        /// Resets views of the timesheet factory family; onlyChildren limits this to the child
        /// factories. GetTimesheetDataWork pairs it with OnViewsSuspendedAll around the bulk load.
        /// </summary>
        void OnViewsResetAll(Job job, bool onlyChildren)
        {
            TimesheetBatchHelper.GetFactoriesInOrder(onlyChildren, true)
                                .ForEach(tf => tf.OnViewsReset(job));
        }

        /// <summary>
        /// Counterpart of OnViewsResetAll that suspends views before bulk changes. It passes false
        /// where the reset passes true as the second argument to GetFactoriesInOrder.
        /// </summary>
        void OnViewsSuspendedAll(Job job, bool onlyChildren)
        {
            TimesheetBatchHelper.GetFactoriesInOrder(onlyChildren, false)
                                .ForEach(tf => tf.OnViewsSuspended(job));
        }

        /// <summary>
        /// Null is ignored. The insert at the complement of the BinarySearch result keeps the list
        /// sorted and free of duplicates; for an empty list the search returns -1 and ~(-1) is 0.
        /// ArrayList.BinarySearch uses each element's IComparable, so Timesheet must be comparable.
        /// The work happens inside a BatchHelper scope for the timesheet's job.
        /// </summary>
        internal void SetTimesheetDirty(Timesheet timesheet)
        {
            if (timesheet == null) return;

            using (new BatchHelper(timesheet.JobAttachedTo, this))
            {
                int i = mDirtyTimesheets.BinarySearch(timesheet);
                if (i < 0)
                {
                    mDirtyTimesheets.Insert(~i, timesheet);
                }
            }
        }

        /// <summary>
        /// Takes the highest revision among loaded timesheets with this reference number and the
        /// highest stored one, then adds one. Example: loaded revisions 0 and 1 with a stored
        /// maximum of 2 give 3. With nothing loaded and no stored rows the stored query returns 0,
        /// so the result is 1, never 0.
        /// </summary>
        internal int GetNextRevision(Job job, int reference)
        {
            int maxRevision = -1;

            foreach (Timesheet ts in GetBusinessObjects(
                job, "ReferenceNumber", reference))
            {
                if (maxRevision < ts.Revision) maxRevision = ts.Revision;
            }

            // there might be timesheets in the revision, but which happen to be
            // deleted in the client BO layer because a subset is being downloaded
            int storedRevision = this.GetMaxStoredRevision(job, reference);

            maxRevision = Math.Max(storedRevision, maxRevision);

            return 1 + maxRevision;
        }

        /// <summary>
        /// Updates the latest revision number for the specified set of
        /// reference numbers across all revisions.
        /// </summary>
        /// <param name="job">The job that contains the timesheet(s).</param>
        /// <param name="referenceNumbers">The reference numbers of the timesheet(s)
        /// for which to update the latest revision number.</param>
        public void UpdateLatestRevision(Job job, ICollection<int> referenceNumbers)
        {
            // Null or empty input does nothing. All reference numbers are handled inside one
            // BatchHelper scope, and each group is updated as in the single-reference overload.
            if (referenceNumbers != null && referenceNumbers.Count > 0)
            {
                using (new BatchHelper(job, this))
                {
                    foreach (int referenceNumber in referenceNumbers)
                    {
                        ArrayList list =
                          new ArrayList(
                              this.GetBusinessObjects(job, "ReferenceNumber", referenceNumber));

                        // Sort by timesheet number.
                        list.Sort(new BusinessObjectFieldComparer(new string[] { "TimesheetNumber" }));

                        // Sorted ascending by TimesheetNumber, so the last element is the newest
                        // revision. Example: 1250, 1250.01 and 1250.02 all get LatestRevision
                        // 1250.02, which GetQuery later compares against when showing only the
                        // latest revisions.
                        if (list.Count > 0)
                        {
                            Timesheet latestRevision = (Timesheet)list[list.Count - 1];
                            foreach (Timesheet timesheet in list)
                            {
                                timesheet.LatestRevision = latestRevision.TimesheetNumber;
                                // The status is taken from the newest revision, not from the
                                // timesheet being updated, so every revision shows the newest
                                // one's status description, or an empty string when it has no
                                // status.
                                TimesheetStatus status = latestRevision.Status;
                                timesheet.LatestRevisionStatus = status != null
                                                                    ? status.Description 
                                                                    : string.Empty;
                                // Revised is refreshed from IsRevised after LatestRevision has
                                // been set on the same timesheet.
                                timesheet.Revised = timesheet.IsRevised;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the latest revision number for the specified reference number
        /// across all revisions.
        /// </summary>
        /// <param name="job">The job that contains the timesheet.</param>
        /// <param name="reference">The reference number of the timesheet
        /// for which to update the latest revision number.</param>
        public void UpdateLatestRevision(Job job, int reference)
        {
            // Same update as the collection overload for one reference number, except that the
            // BatchHelper scope is opened only when at least one timesheet with that number is
            // loaded.
            ArrayList list =
              new ArrayList(
                  this.GetBusinessObjects(job, "ReferenceNumber", reference));

            // Sort by timesheet number.
            list.Sort(new BusinessObjectFieldComparer(new string[] { "TimesheetNumber" }));

            if (list.Count > 0)
            {
                using (new BatchHelper(job, this))
                {
                    Timesheet latestRevision = (Timesheet)list[list.Count - 1];
                    foreach (Timesheet timesheet in list)
                    {
                        timesheet.LatestRevision = latestRevision.TimesheetNumber;
                        TimesheetStatus status = latestRevision.Status;
                        timesheet.LatestRevisionStatus = status != null
                                                            ? status.Description
                                                            : string.Empty;
                        timesheet.Revised = timesheet.IsRevised;
                    }
                }
            }
        }

        /// <summary>
        /// Changes the <see cref="TimesheetStatus"/> of the given <see cref="Timesheet"/>.
        /// </summary>
        /// <param name="newStatus">The <see cref="TimesheetStatus"/> to which all supplied <see cref="Timesheet"/>s should be updated.</param>
        /// <param name="timesheets">The <see cref="ArrayList"/> 
        /// containing one or more <see cref="Timesheet"/> instances.</param>
        public void ChangeStatus(TimesheetStatus newStatus, ArrayList timesheets)
        {
            // newStatus must not be null, since its job is read first. That job is also the one
            // saved in finally, so all timesheets are expected to belong to it.
            using (new BatchHelper(newStatus.JobAttachedTo, this))
            {
                try
                {
                    // For each timesheet: the status UID is set, the security fields are filled
                    // from the current request's user and local time, ApprovedBy is set for an
                    // approved status, and DateSubmitted is taken from the request time for a
                    // submitted status. Last, the latest-revision fields of its reference group
                    // are refreshed.
                    foreach (Timesheet timesheet in timesheets)
                    {
                        timesheet.TimesheetStatusUID = newStatus.UID;

                        timesheet.UpdateSecurityFields(
                             BusinessObjectRequestProcessor.CurrentRequestData.UserName,
                             BusinessObjectRequestProcessor.CurrentRequest.LocalTime);

                        if (newStatus.IsApproved)
                        {
                            timesheet.ApprovedBy =
                                BusinessObjectRequestProcessor
                                    .CurrentRequestData
                                    .UserName;
                        }

                        if (newStatus.IsSubmitted)
                        {
                            timesheet.DateSubmitted =
                                BusinessObjectRequestProcessor.CurrentRequest.Time;
                        }

                        //set latest revision fname
                        this.UpdateLatestRevision(timesheet.JobAttachedTo, timesheet.ReferenceNumber);
                    }
                }
                finally
                {
                    // The save sits in finally, so timesheets already changed are written even
                    // when a later one throws; the exception still propagates after the save.
                    this.Save(newStatus.JobAttachedTo, false);
                }
            }
        }

        /// <summary>
        /// Returns null when the timesheet cannot be revised. The error is shown only when user
        /// interaction is allowed; otherwise the refusal is silent and the caller sees only the
        /// null.
        /// </summary>
        public Timesheet CreateRevision(Timesheet timesheet)
        {
            Timesheet newRevision = null;

            // Check if the timesheet can be revised.
            if (!timesheet.CanCreateRevision)
            {
                if (UIHelper.IsUserInteractionAllowed)
                {
                    // The message is formatted with 99, the same number CanCreateRevisionWork
                    // compares the stored maximum revision against.
                    ErrorHandler.Instance.ShowError(string.Format(
                      UIContent.TimesheetFactoryErrorCannotRevise,
                      99));
                }
            }
            else
            {
                Job job = timesheet.JobAttachedTo;

                using (new BatchHelper(job, this))
                {
                    try
                    {
                        // Increment the revision count.
                        int revision = this.GetNextRevision(job, timesheet.ReferenceNumber);

                        // Calculate the new timesheet number.
                        double newTimesheetNumber = 
                            revision / 100.0 + timesheet.ReferenceNumber;

                        // Make a copy of the instance.
                        bool changined;
                        // The revision goes into the hundredths: reference 1250 with next revision
                        // 2 gives 2 / 100.0 + 1250 = 1250.02. CloneTo copies the timesheet into
                        // the job under that number. The copy then keeps the sequence number of
                        // the timesheet being revised, the latest-revision fields are recomputed
                        // with it included, and the source is flagged as revised.
                        newRevision =
                            timesheet.CloneTo(job, false, newTimesheetNumber, out changined);

                        // Keep the same sequence number.
                        newRevision.SequenceNumber = timesheet.SequenceNumber;

                        // Update the latest revision.
                        this.UpdateLatestRevision(job, newRevision.ReferenceNumber);

                        //for the original timesheet being revised
                        timesheet.Revised = true;
                    }
                    finally
                    {
                        // Only the new revision is passed to Save. The Revised flag and
                        // latest-revision fields changed above on the other revisions stay in
                        // memory until they are saved some other way.
                        this.Save(job, new ArrayList(new object[]{newRevision}), false);
                    }
                }
            }

            return newRevision;
        }

        /// <summary>
        /// For every column, LIKE is accepted and less-than and greater-than are rejected; only
        /// other operators reach the base rules.
        /// </summary>
        public override bool IsValidConditionOperator(string columnName, OperatorType operatorType)
        {
            if (operatorType == OperatorType.LIKE)
            {
                return true;
            }

            if (operatorType == OperatorType.LESS_THAN ||
                operatorType == OperatorType.GREATER_THAN)
            {
                return false;
            }

            return base.IsValidConditionOperator(columnName, operatorType);
        }

        /// <summary>
        /// Decides what a drag-and-drop does. Dragging a timesheet returns MoveRequired wherever it
        /// goes. Dropping onto a timesheet works only when the target is pending. A detail needs an
        /// active actual resource and an expense needs a target that can create expenses. An actual
        /// resource needs a resource and must be active. Every other pairing gives None.
        /// </summary>
        public override BusinessObjectFactory.InsertActionFlags GetAllowedInsertAction(
            Job job, object source, object dest)
        {
            BusinessObjectFactory.InsertActionFlags action =
                BusinessObjectFactory.InsertActionFlags.None;

            if (source is Timesheet)
            {
                action = BusinessObjectFactory.InsertActionFlags.MoveRequired;
            }
            else if (dest is Timesheet)
            {
                Timesheet ts = (Timesheet)dest;

                if (!ts.IsPending)
                {
                    // only Pending timesheets should allow drag-n-drop
                    action = BusinessObjectFactory.InsertActionFlags.None;
                }
                else if (source is TimesheetDetail)
                {
                    // the detail must have an Actual - reproduce results in an exception
                    // if it is null (timesheet is incomplete)
                    action = ((TimesheetDetail)source).ActualResource == null ||
                                !((TimesheetDetail)source).ActualResource.IsActive
                                    ? BusinessObjectFactory.InsertActionFlags.None
                                    : BusinessObjectFactory.InsertActionFlags.MoveRequired;
                }
                else if (source is TimesheetExpense)
                {
                    action = ts.CanCreateExpenses
                                 ? BusinessObjectFactory.InsertActionFlags.MoveRequired
                                 : BusinessObjectFactory.InsertActionFlags.None;
                }
                else if (source is ActualResource)
                {
                    // the Actual must have a Resource - reproduce results in an exception
                    // if it is null
                    action = ((ActualResource)source).Resource == null ||
                                !((ActualResource)source).IsActive
                                    ? BusinessObjectFactory.InsertActionFlags.None
                                    : BusinessObjectFactory.InsertActionFlags.NoActionRequired;
                }
            }

            return action;
        }

        /// <summary>
        /// Reproduces dropped or pasted objects under the parents. CopyRequired in action makes
        /// newInstance true, and then nothing is added to the returned list; without that flag each
        /// created object or detail is returned.
        /// </summary>
        protected override ArrayList InsertBusinessObjects(
            Job job,
            ArrayList parentObjects,
            ArrayList objects, 
            BusinessObjectFactory.InsertActionFlags action,
            Hashtable userResponses)
        {
            BusinessObject newBusinessObject = null;
            ArrayList results = new ArrayList();

            // The progress dialog appears only for more than 10 objects, and the finally block
            // closes it even when cloning throws.
            bool showProgress = objects.Count > 10;

            using (new TimesheetBatchHelper(job))
            {
                try
                {
                    if (showProgress)
                    {
                        ProgressBarDialog.Instance.Init(
                            objects.Count,
                            UIContent.TimesheetFactoryProgressInitReproducingDetails);
                    }

                    bool newInstance = 
                        ((action & BusinessObjectFactory.InsertActionFlags.CopyRequired) > 0);

                    // Parents load their children first so clones and inserted details join fully
                    // loaded timesheets. The type of the first parent decides how the whole list
                    // is cast, so mixing timesheets and details in parentObjects fails the cast.
                    if (parentObjects != null && parentObjects.Count > 0)
                    {
                        if (parentObjects[0] is Timesheet)
                        {
                            foreach (Timesheet ts in parentObjects)
                            {
                                ts.LoadChildren();
                            }
                        }
                        else if (parentObjects[0] is TimesheetDetail)
                        {
                            foreach (TimesheetDetail td in parentObjects)
                            {
                                td.Timesheet.LoadChildren();
                            }
                        }
                    }

                    foreach (BusinessObject obj in objects)
                    {
                        if (showProgress)
                        {
                            ProgressBarDialog.Instance.Step(
                                string.Format(UIContent.Reproducing, obj.ToString()));
                        }

                        // A whole timesheet loads its own children before cloning, so the copy
                        // includes them.
                        if (obj is Timesheet)
                        {
                            ((Timesheet)obj).LoadChildren();

                            newBusinessObject = ((Timesheet)obj).CloneTo(job, newInstance);

                            if (newBusinessObject != null && !newInstance)
                            {
                                results.Add(newBusinessObject);
                            }
                        }
                        else if (obj is TimesheetDetail)
                        {
                            bool changed;
                            // Details and expenses are attached through their TimesheetUID column
                            // to the first parent, which must be a Timesheet; a detail as first
                            // parent would fail that cast.
                            newBusinessObject = ((TimesheetDetail)obj).CloneTo(
                                                    job,
                                                    newInstance,
                                                    out changed,
                                                    "TimesheetUID",
                                                    (Timesheet)parentObjects[0]);

                            if (newBusinessObject != null && !newInstance)
                            {
                                results.Add(newBusinessObject);
                            }
                        }
                        else if (obj is TimesheetExpense)
                        {
                            bool changed;
                            newBusinessObject = ((TimesheetExpense)obj).CloneTo(
                                                    job,
                                                    newInstance,
                                                    out changed,
                                                    "TimesheetUID",
                                                    (Timesheet)parentObjects[0]);

                            if (newBusinessObject != null && !newInstance)
                            {
                                results.Add(newBusinessObject);
                            }
                        }
                        else if (obj is ActualResource)
                        {
                            // An actual resource becomes a new detail in every parent timesheet,
                            // or in the timesheet of each parent detail, so one resource dropped
                            // on three timesheets gives three details.
                            foreach (object parentObj in parentObjects)
                            {
                                TimesheetDetail newTimesheetDetail = null;

                                if (parentObj is Timesheet)
                                {
                                    newTimesheetDetail = ((Timesheet)parentObj).InsertDetail(
                                      (ActualResource)obj, true);
                                }
                                else if (parentObj is TimesheetDetail)
                                {
                                    newTimesheetDetail =
                                      ((TimesheetDetail)parentObj).Timesheet.InsertDetail(
                                        (ActualResource)obj, true);

                                }

                                if (newTimesheetDetail != null && !newInstance)
                                {
                                    results.Add(newTimesheetDetail);
                                }
                            }
                        }
                    }
                }
                finally
                {
                    if (showProgress)
                    {
                        ProgressBarDialog.Instance.WorkCompleted();
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Delete the specified <see cref="Timesheet"/>'s from their <see cref="Job"/>
        /// container.
        /// </summary>
        /// <param name="job">The <see cref="Job"/> containing the <see cref="Timesheet"/>.</param>
        /// <param name="businessObjects">The <see cref="ArrayList"/> containing the 
        /// <see cref="Timesheet"/> objects to remove.</param>
        /// <param name="safely">A boolean indicating if dependent checking 
        /// should be performed before deleting the specified objects.</param>
        /// <param name="force">A boolean indicating that locks if any should be overridden
        /// in order to delete the specified objects.</param>
        /// <remarks>
        /// <para>The objects that don't succeed in being removed will be returned on
        /// a collection using the GetFailedDeleteObjects with a specific message.</para>
        /// </remarks>
        public override void DeleteBusinessObjects(
            Job job,
            ArrayList businessObjects,
            bool safely,
            bool force)
        {
            // After the base deletion, SaveDelete removes the rows and their child rows from the
            // database right away and accepts the changes, instead of leaving them for a later
            // save.
            base.DeleteBusinessObjects(job, businessObjects, safely, force);

            this.SaveDelete(job, businessObjects);
        }

        public override bool CanExpandAllLevels
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns null for null input rather than an empty list; every element must be a
        /// Timesheet, or the cast in the loop throws.
        /// </summary>
        private List<Timesheet> ConvertTimesheetList(ArrayList businessObjects)
        {
            List<Timesheet> timesheets = null;

            if (businessObjects != null)
            {
                timesheets = new List<Timesheet>();
                foreach (Timesheet timesheet in businessObjects)
                {
                    timesheets.Add(timesheet);
                }
            }

            return timesheets;
        }

        /// <summary>
        /// Skips null, deleted and already loaded timesheets. A new timesheet has nothing stored,
        /// so it is only flagged as loaded. Otherwise its data is fetched by UID: the non-empty UID
        /// keeps GetTimesheetDataWork from removing existing instances, and the null filter info
        /// makes GetQuery return an empty query.
        /// </summary>
        internal void LoadTimesheetChildren(Timesheet timesheet)
        {
            if (timesheet != null && !timesheet.IsDeleted && !timesheet.AreChildrenLoaded)
            {
                if (!timesheet.IsNew)
                {
                    this.GetTimesheetData(
                            timesheet.JobAttachedTo,
                            null,
                            null,
                            null,
                            timesheet.UID,
                            true);
                }

                timesheet.AreChildrenLoaded = true;
            }
        }

        internal void LoadTimesheetChildren(ICollection timesheets)
        {
            if (timesheets != null && timesheets.Count > 0)
            {
                // By default do one query to load the details of all timesheets 
                // that need it. Fall back to one by one if 10 or fewer timesheets have 
                // to be loaded. The limit could be as high as the
                // command timeout permits, it all depends on the complexity of the
                // query and the time to build the timesheet for each record.
                bool loadIndividually = true;
                if (timesheets.Count > 10)
                {
                    List<Guid> timesheetUids = new List<Guid>();
                    Job lastJob = null;

                    foreach (Timesheet timesheet in timesheets)
                    {
                        // Only stored, live timesheets without loaded children are gathered,
                        // without duplicates and in sorted order. The job of the first one found
                        // is used for the whole query, so all of them are expected to share it.
                        if (timesheet != null && !timesheet.IsDeleted && !timesheet.IsNew && !timesheet.AreChildrenLoaded)
                        {
                            if (lastJob == null)
                            {
                                lastJob = timesheet.JobAttachedTo;
                            }
                            int i = timesheetUids.BinarySearch(timesheet.UID);
                            if (i < 0)
                            {
                                timesheetUids.Insert(~i, timesheet.UID);
                            }
                        }
                    }

                    // The bulk path needs more than 10 UIDs after filtering, not merely more than
                    // 10 inputs: 12 timesheets of which 5 are already loaded fall back to loading
                    // one by one. A fresh random UID is passed as the single-timesheet UID, so it
                    // is non-empty and GetTimesheetDataWork does not remove existing instances,
                    // while the list goes to the staging tables.
                    if (timesheetUids.Count > 10)
                    {
                        loadIndividually = false;
                        this.GetTimesheetData(
                            lastJob,
                            null,
                            System.Guid.NewGuid(),
                            timesheetUids.ToArray(),
                            true);
                    }
                }

                if (loadIndividually)
                {
                    foreach (Timesheet timesheet in timesheets)
                    {
                        LoadTimesheetChildren(timesheet);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the specified <see cref="Timesheet"/>s <i>Status</i> to "Approved"
        /// and publishes them to be used by the Field.
        /// </summary>
        /// <param name="job">The job that contains the timesheets.</param>
        /// <param name="timesheets">The timesheet(s) to approve and publish.</param>
        public void ApproveAndPublishTimesheets(Job job, ArrayList timesheets)
        {
            // Null or empty lists do nothing. Off the business-object thread the work is queued by
            // method name, so ApproveAndPublishTimesheetsWork must keep its name and parameter
            // order.
            if (timesheets != null && timesheets.Count > 0)
            {
                if (BusinessObjectFactory.IsBusinessObjectThread)
                {
                    this.ApproveAndPublishTimesheetsWork(job, timesheets);
                }
                else
                {
                    BusinessObjectFactory.RequestWork(
                        new Job[] { job },
                        this,
                        "ApproveAndPublishTimesheetsWork",
                        true,
                        true,
                        "Approve and Publish Timesheets", new object[] {
                        job,
                        timesheets });
                }
            }
        }

        private void ApproveAndPublishTimesheetsWork(Job job, ArrayList timesheets)
        {
            // Approval goes through ChangeStatus, which also saves. Every given timesheet is then
            // published with all three filters off, since each has just been approved.
            using (new BatchHelper(job, this))
            {
                ChangeStatus(
                    TimesheetStatusFactory.GetFactory().GetApprovedTimesheetStatus(job),
                    timesheets);
                this.PublishTimesheetsWork(job, timesheets, false, false, false);
            }
        }

        /// <summary>
        /// Publishes the specified timesheet(s) to be used by the Field.
        /// </summary>
        /// <param name="job">The job that contains the timesheets.</param>
        /// <param name="timesheets">The timesheet(s) to publish.</param>
        public IRequest PublishTimesheets(
            Job job, ArrayList timesheets, bool onlyApproved, bool onlyUnpublished, bool onlyFlagged)
        {
            // Null for an empty list; otherwise the undo request from PublishTimesheetsWork, got
            // either directly or as the queued work returns it.
            IRequest request = null;

            if (timesheets != null && timesheets.Count > 0)
            {
                if (BusinessObjectFactory.IsBusinessObjectThread)
                {
                    request = this.PublishTimesheetsWork(job, timesheets, onlyApproved, onlyUnpublished, onlyFlagged);
                }
                else
                {
                    request = (IRequest)BusinessObjectFactory.RequestWork(
                        new Job[] { job },
                        this,
                        "PublishTimesheetsWork",
                        true,
                        true,
                        "Publish Timesheets", new object[] {
                        job,
                        timesheets,
                        onlyApproved,
                        onlyUnpublished,
                        onlyFlagged });
                }
            }

            return request;
        }

        /// <summary>
        /// Publishes the newest revision of each reference number among the given timesheets and
        /// unpublishes every other loaded revision of those numbers. It then saves, runs
        /// spUnpublishTimesheets, and returns a request that can undo the change. Example: given
        /// 1250.01 and 1300 with 1250 also loaded, 1250.01 and 1300 are published and 1250 is
        /// unpublished.
        /// </summary>
        private IRequest PublishTimesheetsWork(
            Job job, ArrayList timesheets, bool onlyApproved, bool onlyUnpublished, bool onlyFlagged)
        {
            List<Timesheet.PublicationInfo> timesheetFieldPublishInfo = new List<Timesheet.PublicationInfo>();

            using (new TimesheetBatchHelper(job))
            {
                //generate a new published time but internal
                DateTime publishedTime = BusinessObjectFactory.GetUTCTime();

                // 1) Get list of timesheets to be published.
                ArrayList publishableTimesheets = new ArrayList();
                // Each flag narrows the list on its own: only approved timesheets, only
                // never-published ones (PublishedTime equal to the empty date), only ones flagged
                // as delta. With all three false every timesheet is kept.
                foreach (Timesheet timesheet in timesheets)
                {
                    if (!onlyApproved || timesheet.Approved)
                    {
                        if (!onlyUnpublished || timesheet.PublishedTime == DataAccessManager.EmptyDateTime)
                        {
                            if (!onlyFlagged || timesheet.IsDelta)
                            {
                                publishableTimesheets.Add(timesheet);
                            }
                        }
                    }
                }

                //higher up, the tree timesheets are sorted by time, but the timesheets here
                //will be sorted by referencenumber and timesheetnumber, we publish largest timesheetnumber
                //so we will be sorting to the opposite what the tree timesheets are sorting
                publishableTimesheets.Sort(new BusinessObjectFieldComparer(new string[] { "ReferenceNumber", "TimesheetNumber" }));
                // Reversing the ascending sort puts the highest timesheet number of each reference
                // first, and equal references stay next to each other. Example: 1250, 1250.01,
                // 1300 becomes 1300, 1250.01, 1250, so the loop below keeps 1300 and 1250.01.
                publishableTimesheets.Reverse();

                // 2) Remove older timesheets with same reference number as newer timesheets
                List<Guid> reprocessedReferenceTimesheetUids = new List<Guid>();

                ArrayList latestTimesheetsToPublish = new ArrayList();
                ArrayList oldTimesheetsToUnpublish = new ArrayList();
                // Starts at -1, so the first timesheet opens a group unless its own reference
                // number is -1.
                int currentReferenceNumber = -1;

                foreach (Timesheet pubTimesheet in publishableTimesheets)
                {
                    if (pubTimesheet.ReferenceNumber != currentReferenceNumber)
                    {
                        latestTimesheetsToPublish.Add(pubTimesheet);

                        reprocessedReferenceTimesheetUids.Add(pubTimesheet.UID);

                        currentReferenceNumber = pubTimesheet.ReferenceNumber;
                    }
                }

                foreach (Timesheet publishedTimesheet in latestTimesheetsToPublish)
                {
                    // Every loaded timesheet with the same reference number is unpublished except
                    // the one being published, including revisions that were not in the input or
                    // failed the filters.
                    ArrayList otherTimesheets = new ArrayList(GetBusinessObjects(
                        job, "ReferenceNumber", publishedTimesheet.ReferenceNumber));

                    // Remove the considered timesheet from the list.
                    for (int i = 0; i < otherTimesheets.Count; i++)
                    {
                        // Compared by reference, so only that exact instance is dropped from the
                        // list.
                        if ((Timesheet)otherTimesheets[i] == publishedTimesheet)
                        {
                            otherTimesheets.RemoveAt(i);
                            break;
                        }
                    }

                    oldTimesheetsToUnpublish.AddRange(otherTimesheets);
                }                

                // Children are loaded before Publish, in one bulk query when more than 10 still
                // need it.
                LoadTimesheetChildren(latestTimesheetsToPublish);

                // Publish and Unpublish each return the publication info they produce, collected
                // so the undo request can restore it. All published timesheets share the one UTC
                // time taken at the start.
                foreach (Timesheet latestTimesheet in latestTimesheetsToPublish)
                {
                    // publish the latest timesheets
                    timesheetFieldPublishInfo.Add(latestTimesheet.Publish(publishedTime));
                }

                foreach (Timesheet oldTimesheet in oldTimesheetsToUnpublish)
                {
                    // unpublish the old timesheets
                    timesheetFieldPublishInfo.Add(oldTimesheet.Unpublish());
                }

                //3) Save job.
                Save(job, false);

                // 4) Communicate the latest timesheet UID then unpublish remaining timesheet copies.
                UnpublishTimesheets(job, reprocessedReferenceTimesheetUids.ToArray()); //must happen after SAVE since Save, undoes the timesheet UID policy technique
            }

            // 5) Return an undo request.
            IRequest request = BusinessObjectFactory.GetWorkRequest(
                job,
                this,
                "UndoPublishTimesheetsWork",
                false,
                true,  // is global
                this.IsLocalOnly, // with no network requests to Field
                false,
                null,
                null,
                job, timesheetFieldPublishInfo); // List of Field Infos
            ((IBusinessObjectRequestData)request.Data).UndoOfRequestUID =
                BusinessObjectRequestProcessor.CurrentRequest.UID;

            // The undo request marks itself as the undo of the current request through
            // UndoOfRequestUID and runs UndoPublishTimesheetsWork with the collected infos.
            return request;
        }

        /// <summary>
        /// Target of the undo request built above. Each saved PublicationInfo is applied to the
        /// timesheet with its UID, using a new UTC time, and then the job's dirty timesheets are
        /// saved.
        /// </summary>
        private void UndoPublishTimesheetsWork(
            Job job, List<Timesheet.PublicationInfo> publicationInfoList)
        {
            using (new BatchHelper(job, this))
            {
                // Regenerate a new published time but internal.
                DateTime publishedTime = BusinessObjectFactory.GetUTCTime();

                // Update each timesheet with the backed-up data.
                foreach (Timesheet.PublicationInfo info in publicationInfoList)
                {
                    info.Update(GetTimesheet(job, info.TimesheetUid), publishedTime);
                }

                // Save job.
                this.Save(job, false);
            }
        }

        /// <summary>
        /// Null input gives null. CloneTo receives -1 as the timesheet number together with the
        /// copy data, whereas CreateRevision passes a computed number.
        /// </summary>
        public Timesheet CopyTimesheet(Job job, Timesheet timesheet, TimesheetCopyData copyData)
        {
            if (timesheet == null) return null;

            bool changined;
            return timesheet.CloneTo(job, false, -1d, copyData, out changined);
        }

        internal static void IncrementOpenFormsCount()
        {
            ++mOpenFormsCount;
        }

        /// <summary>
        /// Never goes below zero, so an extra close cannot make IsAnyTimesheetFormOpen report false
        /// while a counted form is still open.
        /// </summary>
        internal static void DecrementOpenFormsCount()
        {
            if (mOpenFormsCount > 0)
            {
                --mOpenFormsCount;
            }
        }

        /// <summary>
        /// Shared by all timesheet forms; incremented and decremented by the two methods above and
        /// read by IsAnyTimesheetFormOpen.
        /// </summary>
        static int mOpenFormsCount = 0;

        /// <summary>
        /// Gets a value indicating whether one of the forms managed by the
        /// <see cref="TimesheetFactory"/> is open.
        /// </summary>
        public static bool IsAnyTimesheetFormOpen
        {
            get
            {
                return mOpenFormsCount > 0;
            }
        }

        /// <summary>
        /// Pairs ReferenceNumber with OriginalTimesheetNumber for the base column upgrade; a new
        /// table is built on every read.
        /// </summary>
        protected override Hashtable UpgradedColumnNames
        {
            get
            {
                return new Hashtable
                    {
                        {"ReferenceNumber", "OriginalTimesheetNumber"}
                    };
            }
        }

        /// <summary>
        /// Gets the data being upgraded.
        /// </summary>
        /// <param name="job">The job being loaded.</param>
        /// <param name="originalVersionNumber">The version number of the original
        /// data being upgraded.</param>
        /// <param name="table">The <see cref="System.Data.DataTable"/> containing
        /// the upgraded data.</param>
        /// <remarks>
        /// <para>This method is called to update data that is backward incompatible
        /// and could not simply be renamed or removed or to fill the newly added column
        /// with data.</para>
        /// </remarks>
        protected override void UpgradeData(
            Job job, 
            string originalVersionNumber,
            bool isInternalRelease,
            DataTable table)
        {
            // Each block runs only when the data comes from a version older than the one named, so
            // data already at that version is left alone. Deleted and detached rows are skipped;
            // reading the current values of a deleted DataRow throws.
            if (Configuration.BidBuildVersion.IsVersionOlder(
                originalVersionNumber, 
                "2004.3"))
            {
                foreach (DataRow row in table.Rows)
                {
                    if (row.RowState != DataRowState.Deleted &&
                        row.RowState != DataRowState.Detached)
                    {
                        // A row with any published time is flagged as IsDelta; rows with the empty
                        // date keep their value.
                        if (DataAccessManager.GetSafeDbDateTime(row["PublishedTime"], true) !=
                            DataAccessManager.EmptyDateTime)
                        {
                            row["IsDelta"] = true;
                        }
                    }
                }
            }

            //timesheet no longer cares about a UID and needs to be copied to "OriginalUID"
            if (Configuration.BidBuildVersion.IsVersionOlder(originalVersionNumber,
                "2006.1"))
            {

                foreach (DataRow row in table.Rows)
                {
                    if (row.RowState != DataRowState.Deleted &&
                        row.RowState != DataRowState.Detached)
                    {
                        // OriginalUID takes the row's own UID.
                        row["OriginalUID"] = row["UID"];

                        //We need to rebuild the Username management
                        string name = "";
                        // PreparedByUser is rebuilt as the Name of the ActualResources row whose
                        // UID equals PreparedByUID. An empty or blank UID, or no matching row,
                        // gives an empty name. The ActualResources table must be in the same
                        // DataSet.
                        string preparedByUid = Convert.ToString(row["PreparedByUID"]);
                        if (preparedByUid != null 
                            && preparedByUid.Trim().Length > 0)
                        {
                            DataRow[] foundRows = table.DataSet.Tables["ActualResources"].Select("UID = '" + preparedByUid + "'");
                            if (foundRows.Length != 0)
                            {
                                name = Convert.ToString(foundRows[0]["Name"]);
                            }
                        }
                        row["PreparedByUser"] = name;
                    }

                }
            }
        }

        /// <summary>
        /// Any failure is logged and reported as true, so callers treat an unknown state as having
        /// saved timesheets.
        /// </summary>
        public bool HasSavedTimesheets
        {
            get
            {
                try
                {
                    return
                        (bool)DataAccessManager.RequestDatabaseWork(
                            typeof(TimesheetFactory), "HasSavedTimesheetsWork");
                }
                catch (Exception exp)
                {
                    Configuration.LogManager.Log(exp);
                    return true;
                }
            }
        }

        /// <summary>
        /// Starts true and becomes false only when the EXISTS query returns 0; a missing connection
        /// or any error leaves it true. It runs against the database named by mDatabaseName, not a
        /// job's code.
        /// </summary>
        static bool HasSavedTimesheetsWork()
        {
            bool hasSavedTimesheets = true;
            SqlConnection con = null;

            try
            {
                con = DataAccessManager.GetDatabaseConnection(mDatabaseName, true, false);

                if (con != null)
                {
                    SqlCommand com = DataAccessManager.CreateSqlCommand();
                    com.CommandText = string.Format(
                        "SELECT CASE WHEN EXISTS(SELECT * FROM {0}) THEN 1 ELSE 0 END",
                        mInstance.TableName);
                    com.Connection = con;
                    if (Equals(com.ExecuteScalar(), 0))
                    {
                        hasSavedTimesheets = false;
                    }
                }
            }
            catch (Exception exp)
            {
                Configuration.LogManager.Log(exp);
            }
            finally
            {
                DataAccessManager.CloseDatabaseConnection(con);
            }

            return hasSavedTimesheets;
        }

        /// <summary>
        /// Gets a value indicating if the <see cref="TimesheetFactory"/>'s have
        /// security related fields (<b>CreatedBy</b>, <b>CreatedDate</b>, <b>LastModifiedBy</b>,
        /// <b>LastModifiedDate</b>).
        /// </summary>
        /// <returns>A value indicating if the factory has security related fields.</returns>
        /// <remarks>
        /// <para>If the returned value is <b>false</b>, the above mentioned fields will not be validated,
        /// will automatically be filled with empty values and will not impede saving the business
        /// objects.</para>
        /// </remarks>
        public override bool HasSecurityFields
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// False for null; otherwise the same check by UID.
        /// </summary>
        public bool HasDirtyChildren(Timesheet timesheet)
        {
            return timesheet != null && HasDirtyChildren(timesheet.UID);
        }

        /// <summary>
        /// True from the first AddDirtyChild call for the UID until ClearDirtyChildren removes the
        /// entry.
        /// </summary>
        public bool HasDirtyChildren(Guid timesheetUid)
        {
            return mDirtyChildrenUidsByTableNameByTimesheetUid.ContainsKey(timesheetUid);
        }

        /// <summary>
        /// Returns the live inner dictionary, not a copy, or null when nothing is recorded for the
        /// UID.
        /// </summary>
        public IDictionary<string, List<Guid>> GetDirtyChildren(Guid timesheetUid)
        {
            return mDirtyChildrenUidsByTableNameByTimesheetUid.ContainsKey(timesheetUid)
                       ? mDirtyChildrenUidsByTableNameByTimesheetUid[timesheetUid]
                       : null;
        }

        /// <summary>
        /// Null when either the timesheet or the table has no entry; otherwise a read-only wrapper
        /// around the sorted UID list, which still shows later additions.
        /// </summary>
        public IList<Guid> GetDirtyChildren(Guid timesheetUid, string tableName)
        {
            IDictionary<string, List<Guid>> uidsByTableName = this.GetDirtyChildren(timesheetUid);

            return uidsByTableName != null &&
                   uidsByTableName.ContainsKey(tableName)
                       ? uidsByTableName[tableName].AsReadOnly()
                       : null;
        }

        /// <summary>
        /// Returns the live key collection. Adding a dirty child for a new table of the same
        /// timesheet while it is being enumerated would invalidate the enumeration.
        /// </summary>
        public ICollection<string> GetDirtyChildTables(Guid timesheetUid)
        {
            IDictionary<string, List<Guid>> uidsByTableName = this.GetDirtyChildren(timesheetUid);

            return uidsByTableName != null ? uidsByTableName.Keys : null;
        }

        public void AddDirtyChild(Timesheet timesheet, TSObject child)
        {
            if (timesheet != null)
            {
                this.AddDirtyChild(timesheet.UID, child);
            }
        }

        /// <summary>
        /// Empty timesheet UIDs and null children are ignored. Children are grouped by their
        /// factory's table name, and each list stays sorted with no duplicates, so recording the
        /// same child twice changes nothing.
        /// </summary>
        public void AddDirtyChild(Guid timesheetUid, TSObject child)
        {
            if (timesheetUid != Guid.Empty && child != null)
            {
                Dictionary<string, List<Guid>> childUidsByTableName;
                // An absent or null inner dictionary is replaced by a new one stored under the
                // UID; the same is done for the table's list below.
                if (!mDirtyChildrenUidsByTableNameByTimesheetUid.TryGetValue(timesheetUid, out childUidsByTableName) ||
                    childUidsByTableName == null)
                {
                    childUidsByTableName = new Dictionary<string, List<Guid>>();
                    mDirtyChildrenUidsByTableNameByTimesheetUid[timesheetUid] = childUidsByTableName;
                }

                List<Guid> childUids;
                if (!childUidsByTableName.TryGetValue(child.Factory.TableName, out childUids) || childUids == null)
                {
                    childUids = new List<Guid>();
                    childUidsByTableName[child.Factory.TableName] = childUids;
                }

                int i = childUids.BinarySearch(child.UID);
                if (i < 0)
                {
                    childUids.Insert(~i, child.UID);
                }
            }
        }

        public void ClearDirtyChildren(Guid timesheetUid)
        {
            mDirtyChildrenUidsByTableNameByTimesheetUid.Remove(timesheetUid);
        }

        /// <summary>
        /// Off the business-object thread the work is queued by name with batch set to true; on
        /// that thread it runs directly with the same arguments.
        /// </summary>
        public void RemoveAllInstances(Job job, bool dispose)
        {
            if (!BusinessObjectFactory.IsBusinessObjectThread)
            {
                BusinessObjectFactory.RequestWork(
                    new Job[] { job },
                    this,
                    "RemoveAllInstancesWork",
                    true,
                    true,
                    job, true, dispose);
            }
            else
            {
                this.RemoveAllInstancesWork(job, true, dispose);
            }
        }

        /// <summary>
        /// Removes every instance of the timesheet family from the job except those to keep. Each
        /// factory returns its keep list and may add timesheet UIDs through the ref list. Each of
        /// those timesheets found in the job is added, with all of its children, to the keep lists.
        /// The additions use BinarySearch, so the lists the factories return must already be
        /// sorted.
        /// </summary>
        private void RemoveAllInstancesWork(Job job, bool batch, bool dispose)
        {
            Dictionary<string, List<Guid>> instanceUids2KeepByTable =
                new Dictionary<string, List<Guid>>();
            List<Guid> timesheetUids2Keep = new List<Guid>();

            // The indexers below expect an entry for this factory's table and for every child
            // table, so each of those factories must be in the full order used here.
            TimesheetBatchHelper.GetFactoriesInOrder().ForEach(
                tf => instanceUids2KeepByTable[tf.TableName] =
                    tf.GetInstanceUidsToKeep(job, ref timesheetUids2Keep));

            List<Guid> instanceUids2Keep = instanceUids2KeepByTable[base.TableName];

            foreach (Guid timesheetUid in timesheetUids2Keep)
            {
                Timesheet timesheet = this.GetTimesheet(job, timesheetUid);

                if (timesheet != null)
                {
                    // Only timesheets newly added here have their children added; timesheets
                    // already in the keep list are left as their factory reported them.
                    int i = instanceUids2Keep.BinarySearch(timesheet.UID);
                    if (i < 0)
                    {
                        instanceUids2Keep.Insert(~i, timesheet.UID);

                        // child tables
                        TimesheetBatchHelper.GetFactoriesInOrder(true).ForEach(tf =>
                        {
                            List<Guid> childUids2Keep = instanceUids2KeepByTable[tf.TableName];
                            foreach (TSObject child in
                                tf.GetBusinessObjects(job, "TimesheetUID", timesheetUid))
                            {
                                int j = childUids2Keep.BinarySearch(child.UID);
                                if (j < 0)
                                {
                                    childUids2Keep.Insert(~j, child.UID);
                                }
                            }
                            instanceUids2KeepByTable[tf.TableName] = childUids2Keep;
                        });
                    }
                }
            }

            instanceUids2KeepByTable[base.TableName] = instanceUids2Keep;

            // A copy of each list is stored under the lock, replacing the previous snapshot.
            // CreateObjects reads it later, and changes to the local lists do not reach it.
            lock (mLock)
            {
                mInstanceUids2KeepByTable.Clear();
                foreach (string tableName in instanceUids2KeepByTable.Keys)
                {
                    mInstanceUids2KeepByTable[tableName] =
                        new List<Guid>(instanceUids2KeepByTable[tableName]);
                }
            }

            try
            {
                // Set before removal and reset in finally, so a failed removal does not leave
                // dirty-child tracking switched off.
                mIsRemoveAllInProgress = true;

                using (new TimesheetBatchHelper(job, !batch))
                {
                    // Each factory removes its own instances except the UIDs kept for its table,
                    // in the order given by GetFactoriesInOrder(false, true).
                    TimesheetBatchHelper.GetFactoriesInOrder(false, true).ForEach(
                        tf => tf.RemoveAllInstancesWork(
                            job, instanceUids2KeepByTable[tf.TableName], dispose));
                }
            }
            finally
            {
                mIsRemoveAllInProgress = false;
            }

            instanceUids2KeepByTable.Clear();
            instanceUids2KeepByTable = null;
        }

        /// <summary>
        /// Empties the snapshot, so GetInstanceUids2Keep returns null for every table until the
        /// next remove-all; CreateWarehouseContext calls this.
        /// </summary>
        public void ClearInstanceUids2Keep()
        {
            lock (mLock)
            {
                mInstanceUids2KeepByTable.Clear();
            }
        }

        /// <summary>
        /// Returns a copy made under the lock, or null for an empty name or for a table with no
        /// snapshot.
        /// </summary>
        private List<Guid> GetInstanceUids2Keep(string tableName)
        {
            if (string.IsNullOrEmpty(tableName))
            {
                return null;
            }

            lock (mLock)
            {
                return mInstanceUids2KeepByTable.ContainsKey(tableName)
                        ? new List<Guid>(mInstanceUids2KeepByTable[tableName])
                        : null;
            }
        }

        /// <summary>
        /// Removes, in place, timesheets that are neither dirty nor have dirty children recorded.
        /// The index steps back after each removal so the element that moved into the slot is
        /// checked too: for [clean A, dirty B], A is removed at 0, i returns to 0 and B is examined
        /// next.
        /// </summary>
        private void PrepareListOfTimesheetsToSave(ArrayList timesheets)
        {
            if (timesheets == null || timesheets.Count == 0) return;

            for (int i = 0; i < timesheets.Count; ++i)
            {
                if (!((Timesheet)timesheets[i]).IsDirty &&
                    !this.HasDirtyChildren((Timesheet)timesheets[i]))
                {
                    timesheets.RemoveAt(i--);
                }
            }
        }

        /// <summary>
        /// Saves dirty timesheets.
        /// </summary>
        public void Save(Job job, bool deleteNonSavableChildren)
        {
            this.Save(job, deleteNonSavableChildren, false);
        }

        /// <summary>
        /// All timesheets of the job are considered and then narrowed to those that need saving;
        /// nothing happens when none remain.
        /// </summary>
        public void Save(Job job, bool deleteNonSavableChildren,
            bool customValidate)
        {
            ArrayList timesheets = new ArrayList(this.GetBusinessObjects(job));

            this.PrepareListOfTimesheetsToSave(timesheets);

            if (timesheets.Count > 0)
            {
                this.Save(job, timesheets, deleteNonSavableChildren, customValidate);
            }
        }

        /// <summary>
        /// Saves dirty timesheets.
        /// </summary>
        public void Save(Job job, List<Guid> timesheetUids, bool deleteNonSavableChildren)
        {
            this.Save(job, timesheetUids, deleteNonSavableChildren, false);
        }

        public void Save(Job job, List<Guid> timesheetUids, bool deleteNonSavableChildren,
            bool customValidate)
        {
            // Null or empty lists do nothing, and UIDs not found in the job are skipped silently.
            if (timesheetUids == null || timesheetUids.Count == 0) return;

            ArrayList timesheets = new ArrayList();
            foreach (Guid timesheetUid in timesheetUids)
            {
                Timesheet timesheet = this.GetTimesheet(job, timesheetUid);
                if (timesheet != null)
                {
                    timesheets.Add(timesheet);
                }
            }

            this.PrepareListOfTimesheetsToSave(timesheets);

            if (timesheets.Count > 0)
            {
                this.Save(job, timesheets, deleteNonSavableChildren, customValidate);
            }
        }

        public void Save(Job job, ArrayList timesheets, bool deleteNonSavableChildren)
        {
            this.Save(job, timesheets, deleteNonSavableChildren, false);
        }

        /// <summary>
        /// Central save path. With customValidate set, the whole list is saved only if
        /// CustomValidate passes. Off the business-object thread the work is queued by name.
        /// Afterwards, when user interaction is allowed and the job is dirty, the job itself is
        /// saved through the GUI thread invoker.
        /// </summary>
        public void Save(Job job, ArrayList timesheets, bool deleteNonSavableChildren, 
            bool customValidate)
        {
            if (timesheets == null || timesheets.Count == 0) return;

            if (!customValidate ||
                CustomValidate(
                    timesheets.OfType<Timesheet>().Select(t => t.UID)))
            {
                if (!BusinessObjectFactory.IsBusinessObjectThread)
                {
                    BusinessObjectFactory.RequestWork(
                      new Job[] { job },
                      this,
                      "SaveTimesheetsWork",
                      true,
                      true,
                      job, timesheets, deleteNonSavableChildren);
                }
                else
                {
                    this.SaveTimesheetsWork(job, timesheets, deleteNonSavableChildren);
                }

                if (UIHelper.IsUserInteractionAllowed && job.IsJobDirty)
                {
                    // if big job, then do sync save, otherwise bad if complete updates are
                    // followed by save of all jobs
                    GuiThreadInvoker.InvokeOrBeginInvoke(new Func<bool>(job.Save));
                }
            }
        }

        /// <summary>
        /// The order matters: non-savable children are deleted first, then each factory prepares,
        /// and only then are the object states captured, so the states include those changes.
        /// AcceptChanges runs whenever SaveWork returns a result, including when some timesheets
        /// failed.
        /// </summary>
        private void SaveTimesheetsWork(Job job, ArrayList timesheets, bool deleteNonSavableChildren)
        {
            this.DeleteNonSavableChildren(job, timesheets, deleteNonSavableChildren);

            this.PrepareToSaveTimesheets(job);

            bool useStaging;
            Dictionary<string, ArrayList[]> objectStatesByTableName =
                this.GetObjectStates(job, timesheets, out useStaging);

            if (objectStatesByTableName != null &&
                objectStatesByTableName.Count > 0)
            {
                Dictionary<string, Dictionary<Guid, BusinessObjectState>> failedChangeRequestsByTableName =
                    this.SaveWork(job, null, null, objectStatesByTableName,
                                                            useStaging);

                if (failedChangeRequestsByTableName != null)
                {
                    Dictionary<Guid, BusinessObjectState> failedChangeRequests;

                    // Only timesheet rows that failed while in the Modified state are reported.
                    // Failures in other states or on child tables produce no message here.
                    if (failedChangeRequestsByTableName.Count > 0 &&
                        failedChangeRequestsByTableName.TryGetValue(
                            this.TableName, out failedChangeRequests) &&
                        failedChangeRequests != null &&
                        failedChangeRequests.Count > 0)
                    {
                        List<Guid> failedChangeRequestUids = new List<Guid>();
                        foreach (Guid failedTimesheetUid in failedChangeRequests.Keys)
                        {
                            if (failedChangeRequests[failedTimesheetUid] == BusinessObjectState.Modified)
                            {
                                failedChangeRequestUids.Add(failedTimesheetUid);
                            }
                        }

                        if (failedChangeRequestUids.Count > 0)
                        {
                            if (UIHelper.IsUserInteractionAllowed)
                            {
                                ErrorHandler.Instance.ShowMessage(
                                    UIContent.TimesheetFactoryErrorEditingDeletedTimesheet);
                            }
                            else
                            {
                                Configuration.LogManager.Log(Configuration.Level.Information,
                                    UIContent.TimesheetFactoryErrorEditingDeletedTimesheet);
                            }
                        }
                    }

                    this.AcceptChanges(job, timesheets);
                }
            }
        }

        /// <summary>
        /// Deletes the specified <see cref="Timesheet"/>s from the underlying database.
        /// </summary>
        public void SaveDelete(Job job, ArrayList timesheets)
        {
            // Null or empty lists do nothing, and every element must be a Timesheet. The database
            // work runs directly where connections are allowed; otherwise it is queued by name.
            if (timesheets == null || timesheets.Count == 0) return;

            List<Guid> uids = new List<Guid>();

            foreach (Timesheet timesheet in timesheets)
            {
                uids.Add(timesheet.UID);
            }

            if (!DataAccessManager.IsDatabaseConnectionAllowed)
            {
                DataAccessManager.RequestDatabaseWork(
                  this, "SaveDeleteWork", job, uids.ToArray());
            }
            else
            {
                this.SaveDeleteWork(job, uids.ToArray());
            }

            // Changes are accepted after the database deletes. The job is then saved through the
            // GUI thread whenever user interaction is allowed, whether or not it is dirty, unlike
            // Save, which also checks IsJobDirty.
            this.AcceptChanges(job, timesheets);

            if (UIHelper.IsUserInteractionAllowed)
            {
                // if big job, then do sync save, otherwise bad if complete updates are
                // followed by save of all jobs
                GuiThreadInvoker.InvokeOrBeginInvoke(new Func<bool>(job.Save));
            }
        }

        /// <summary>
        /// Deletes the timesheets and their child rows in one transaction. Any failure rolls the
        /// transaction back, is logged, and is rethrown wrapped in an ApplicationException.
        /// </summary>
        private void SaveDeleteWork(Job job, Guid[] timesheetUids)
        {
            if (timesheetUids == null || timesheetUids.Length == 0) return;

            using (SqlConnection conn =
              DataAccessManager.GetDatabaseConnection(job.Code, true, false))
            {
                TransactionWrapper transaction = DataAccessManager.BeginTransaction(conn);
                try
                {
                    // More than 50 UIDs go through staging: they are copied in under a new
                    // transaction UID, each child table deletes the rows that match the staged
                    // UIDs, and CopyFromStagingTable then applies the timesheet deletes. 50 or
                    // fewer run one DELETE per UID per factory.
                    if (timesheetUids.Length > 50)
                    {
                        Guid transactionUid = Guid.NewGuid();

                        // NOTE: there is no check for failed because deletes are always forced regardless of 
                        // check outs and it is assumed that job locks guarantee the deletes will work
                        bool deleteTables;
                        bool insertTables;
                        this.CopyIntoStagingTables(conn, transaction, transactionUid, null, timesheetUids,
                                out deleteTables, out insertTables);

                        if (deleteTables)
                        {
                            using (SqlCommand command = DataAccessManager.CreateSqlCommand())
                            {
                                command.Connection = conn;
                                if (transaction != null)
                                {
                                    transaction.Assign(command);
                                }
                                command.Parameters.Add("@TransactionUID", SqlDbType.UniqueIdentifier, 16).Value = transactionUid;

                                TimesheetBatchHelper.GetFactoriesInOrder(true).ForEach(tf =>
                                {
                                    // Child rows are removed by joining TimesheetUID to the staged
                                    // delete table of this transaction, before the timesheet rows
                                    // themselves are deleted.
                                    command.CommandText = string.Format(
                                        "DELETE {0} FROM {0} x INNER JOIN _TW_D_{1} t ON x.TimesheetUID = t.UID WHERE t.TransactionUID = @TransactionUID",
                                        tf.TableName, this.TableName);
                                    command.ExecuteNonQuery();
                                });
                            }

                            // Called with delete true and insert false, so only the staged deletes
                            // are applied.
                            this.CopyFromStagingTable(conn, transaction, transactionUid, true, false);

                            // Requested only when staging wrote delete rows; the commit follows in
                            // either case.
                            this.RequestCleanup(transactionUid);
                        }

                        DataAccessManager.CommitTransaction(transaction);
                    }
                    else
                    {
                        using (SqlCommand command = DataAccessManager.CreateSqlCommand())
                        {
                            command.Connection = conn;
                            if (transaction != null)
                            {
                                transaction.Assign(command);
                            }

                            // Factories run in the full order, and each prepares its statement
                            // once and runs it for every UID, so 3 UIDs across 4 factories give 12
                            // statements. Child factories match on TimesheetUID and the rest on
                            // UID.
                            TimesheetBatchHelper.GetFactoriesInOrder().ForEach(tf =>
                            {
                                // Cleared for each factory because the name of the single
                                // parameter changes between child and non-child factories;
                                // Parameters[0] is then always that parameter.
                                command.Parameters.Clear();

                                if (tf is ITimesheetChildFactory)
                                {
                                    command.Parameters.Add("@TimesheetUID", SqlDbType.UniqueIdentifier, 16);

                                    command.CommandText = string.Format(
                                      "DELETE FROM {0} WHERE TimesheetUID = @TimesheetUID",
                                      tf.TableName);
                                }
                                else
                                {
                                    command.Parameters.Add("@UID", SqlDbType.UniqueIdentifier, 16);

                                    command.CommandText = string.Format(
                                      "DELETE FROM {0} WHERE UID = @UID",
                                      tf.TableName);
                                }

                                foreach (Guid timesheetUid in timesheetUids)
                                {
                                    command.Parameters[0].Value = timesheetUid;
                                    command.ExecuteNonQuery();
                                }
                            });

                            DataAccessManager.CommitTransaction(transaction);
                        }
                    }
                }
                catch (Exception exp)
                {
                    DataAccessManager.RollbackTransaction(transaction);
                    Configuration.LogManager.Log(exp);
                    throw new ApplicationException("SaveDeleteWork failed.", exp);
                }
            }
        }

        /// <summary>
        /// Each child factory deletes its own non-savable children, all inside one batch; the
        /// timesheet table itself is not touched here.
        /// </summary>
        protected internal override void DeleteNonSavableChildren(
            Job job,
            ArrayList timesheets,
            bool forceDelete)
        {
            using (new TimesheetBatchHelper(job))
            {
                TimesheetBatchHelper.GetFactoriesInOrder(true).ForEach(
                    tf => tf.DeleteNonSavableChildren(job, timesheets, forceDelete));
            }
        }

        /// <summary>
        /// Builds, per table name, three lists in a fixed order: inserted states, modified states
        /// and deleted UIDs, which SaveWork reads as indexes 0, 1 and 2. The timesheet table gets
        /// an entry only when something needs saving, and child tables only through timesheets with
        /// dirty children.
        /// </summary>
        private Dictionary<string, ArrayList[]> GetObjectStates(
            Job job,
            ArrayList timesheets,
            out bool useStaging)
        {
            useStaging = false;

            Dictionary<string, ArrayList[]> result = new Dictionary<string, ArrayList[]>();

            ArrayList deletedObjects = null;
            // Only the first entry of the deleted-UID batches is used; any further batches are not
            // looked at here.
            Hashtable batches = this.GetDeletedBusinessObjectUIDs(job);
            if (batches != null)
            {
                foreach (DictionaryEntry entry in batches)
                {
                    deletedObjects = (ArrayList)entry.Value;
                    break;
                }
            }

            if (deletedObjects == null) deletedObjects = new ArrayList();

            // Build up a list of timesheets the need saving. Make entries for
            // the deleted timesheets in the same order that they would normally
            // as part of the procedure. Sorting is essential for
            // proper insertion later.
            List<Guid> timesheetUids2Save = new List<Guid>();
            foreach (Guid deletedObjectUid in deletedObjects)
            {
                timesheetUids2Save.Add(deletedObjectUid);
            }
            // Deleted UIDs are copied into a separate list and sorted so the BinarySearch inserts
            // below keep it ordered; the deleted list itself keeps its own order.
            timesheetUids2Save.Sort();

            // Collect inserted objects and modified objects
            ArrayList inserts = new ArrayList();
            ArrayList updates = new ArrayList();

            Hashtable itemUids = null;
            foreach (Timesheet timesheet in timesheets)
            {
                // Timesheets that cannot be saved are skipped along with their children. A changed
                // timesheet goes into the inserts or the updates by its record state. A timesheet
                // with only dirty children is still listed, so its children are visited.
                if (timesheet.CanBeSaved)
                {
                    BusinessObjectDataState modifiedState =
                        timesheet.GetModifiedObjectState(
                            null,
                            true,
                            false, out itemUids
                            );

                    if (modifiedState != null)
                    {
                        ArrayList objectsList = null;

                        if (modifiedState.RecordState == BusinessObjectState.Added)
                        {
                            objectsList = inserts;
                        }
                        else if (modifiedState.RecordState == BusinessObjectState.Modified)
                        {
                            objectsList = updates;
                        }

                        if (objectsList != null)
                        {
                            objectsList.Add(modifiedState);
                        }

                        int i = timesheetUids2Save.BinarySearch(timesheet.UID);
                        if (i < 0)
                        {
                            timesheetUids2Save.Insert(~i, timesheet.UID);
                        }
                    }
                    else if (timesheet.HasDirtyChildren)
                    {
                        int i = timesheetUids2Save.BinarySearch(timesheet.UID);
                        if (i < 0)
                        {
                            timesheetUids2Save.Insert(~i, timesheet.UID);
                        }
                    }
                }
            }

            Hashtable childItemUids = null;

            // Filter objects details of non-changed timesheets
            if (timesheetUids2Save != null && timesheetUids2Save.Count > 0)
            {
                // Staging depends only on the timesheet table's inserts plus deletes, counted
                // before the child lists are built: 40 inserts and 11 deletes give 51 and turn
                // staging on. Updates never count.
                useStaging =
                    inserts.Count + deletedObjects.Count > 50;

                result[this.TableName] = new ArrayList[] { inserts, updates, deletedObjects };

                foreach (Guid timesheetUid in timesheetUids2Save)
                {
                    // Child tables are visited in the order of the dirty map's keys. The first
                    // visit to a table creates its three lists and loads that factory's deleted
                    // UIDs; later visits reuse them. The inserts, updates and deletedObjects
                    // variables are reassigned for each table.
                    if (this.HasDirtyChildren(timesheetUid))
                    {
                        foreach (string tableName in
                            this.GetDirtyChildTables(timesheetUid))
                        {
                            IList<Guid> childUids =
                                this.GetDirtyChildren(timesheetUid, tableName);

                            if (childUids != null && childUids.Count > 0)
                            {
                                TSFactory tsFactory =
                                    BusinessObjectManager.Instance.GetFactory(tableName)
                                        as TSFactory;

                                if (tsFactory != null)
                                {
                                    ArrayList[] objectsLists;
                                    if (!result.TryGetValue(tableName, out objectsLists) ||
                                        objectsLists == null)
                                    {
                                        objectsLists = new ArrayList[3];
                                        result[tableName] = objectsLists;

                                        deletedObjects = null;
                                        batches = tsFactory.GetDeletedBusinessObjectUIDs(job);
                                        if (batches != null)
                                        {
                                            foreach (DictionaryEntry entry in batches)
                                            {
                                                deletedObjects = (ArrayList)entry.Value;
                                                break;
                                            }
                                        }

                                        if (deletedObjects == null)
                                        {
                                            deletedObjects = new ArrayList();
                                        }
                                        else
                                        {
                                            // Child deletions are sorted in place, while the
                                            // timesheet table's deletions are passed on in the
                                            // order they arrived.
                                            deletedObjects.Sort();
                                        }

                                        inserts = new ArrayList();
                                        updates = new ArrayList();
                                        objectsLists[0] = inserts;
                                        objectsLists[1] = updates;
                                        objectsLists[2] = deletedObjects;
                                    }
                                    else
                                    {
                                        inserts = objectsLists[0];
                                        updates = objectsLists[1];
                                        deletedObjects = objectsLists[2];
                                    }

                                    foreach (Guid uid in childUids)
                                    {
                                        TSObject tsObject =
                                            (TSObject)tsFactory.GetBusinessObject(job, uid);

                                        // A UID with no object in the factory, or one that cannot
                                        // be saved, adds nothing. A child table gets its deleted
                                        // UIDs only when at least one of its children is recorded
                                        // as dirty.
                                        if (tsObject != null && tsObject.CanBeSaved)
                                        {
                                            BusinessObjectDataState modifiedState =
                                                tsObject.GetModifiedObjectState(
                                                    null,
                                                    true,
                                                    false, out childItemUids
                                                    );

                                            if (modifiedState != null)
                                            {
                                                if (modifiedState.RecordState == BusinessObjectState.Added)
                                                {
                                                    inserts.Add(modifiedState);
                                                }
                                                else if (modifiedState.RecordState == BusinessObjectState.Modified)
                                                {
                                                    updates.Add(modifiedState);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Sets the shared static flag while each factory runs PrepareToSave and clears it in
        /// finally, so it is not left set after an exception.
        /// </summary>
        private void PrepareToSaveTimesheets(Job job)
        {
            try
            {
                TSFactory.mIsPreparingToSave = true;
                TimesheetBatchHelper.GetFactoriesInOrder()
                    .ForEach(tf => tf.PrepareToSave(job));
            }
            finally
            {
                TSFactory.mIsPreparingToSave = false;
            }
        }

        /// <summary>
        /// Writes the collected states for every factory and returns the failures per table. When
        /// no connection is passed it opens its own connection and transaction and commits them.
        /// When one is passed, the caller's transaction is used and left uncommitted.
        /// </summary>
        private Dictionary<string, Dictionary<Guid, BusinessObjectState>> SaveWork(
            Job job,
            SqlConnection connection,
            TransactionWrapper transaction,
            Dictionary<string, ArrayList[]> objectStatesByTableName,
            bool useStaging)
        {
            // On a thread without database access the same call is queued by name with these
            // arguments, and its result is returned.
            if (!DataAccessManager.IsDatabaseConnectionAllowed)
            {
                return (Dictionary<string, Dictionary<Guid, BusinessObjectState>>)
                  DataAccessManager.RequestDatabaseWork(
                    this,
                    "SaveWork",
                    job,
                    connection == null ? typeof(SqlConnection) : (object)connection,
                    transaction == null ? typeof(TransactionWrapper) : (object)transaction,
                    objectStatesByTableName == null
                        ? typeof(Dictionary<string, ArrayList[]>)
                        : (object)objectStatesByTableName,
                    useStaging);
            }

            Dictionary<string, Dictionary<Guid, BusinessObjectState>> failedChangeRequestsByTableName =
              new Dictionary<string, Dictionary<Guid, BusinessObjectState>>();

            bool owned = (connection == null);
            if (owned)
            {
                connection = DataAccessManager.GetDatabaseConnection(job.Code, true, false);
            }

            try
            {
                if (owned)
                {
                    transaction = DataAccessManager.BeginTransaction(connection);
                }

                // Staging path, in two passes. First every factory copies its inserts and deletes
                // into staging under one transaction UID. Then every factory, in the same order,
                // applies its staged rows and saves its updates row by row through SaveData.
                if (useStaging)
                {
                    Guid transactionUid = Guid.NewGuid();

                    // NOTE: there is no check for failed because deletes are always forced regardless of 
                    // check outs and it is assumed that job locks guarantee the deletes will work
                    ISet<string> deleteTableNames = new HashSet<string>();
                    ISet<string> insertTableNames = new HashSet<string>();

                    TimesheetBatchHelper.GetFactoriesInOrder().ForEach(tf =>
                    {
                        if (objectStatesByTableName.ContainsKey(tf.TableName))
                        {
                            ArrayList insertList = objectStatesByTableName[tf.TableName][0];
                            ArrayList deleteList = objectStatesByTableName[tf.TableName][2];

                            bool deleteTable;
                            bool insertTable;

                            // 1 - Populate Temp Tables (inserted and deleted)
                            // 2 - TransactionUID added to stag table columns values
                            #region Copy Into Staging Tables Stage
                            tf.CopyIntoStagingTables(connection, transaction, transactionUid, insertList, deleteList,
                                    out deleteTable, out insertTable);

                            if (deleteTable)
                            {
                                deleteTableNames.Add(tf.TableName);
                            }
                            if (insertTable)
                            {
                                insertTableNames.Add(tf.TableName);
                            }
                            #endregion
                        }

                    });

                    TimesheetBatchHelper.GetFactoriesInOrder().ForEach(tf =>
                    {
                        bool deleteTable = deleteTableNames.Contains(tf.TableName);
                        bool insertTable = insertTableNames.Contains(tf.TableName);

                        if (deleteTable || insertTable)
                        {
                            #region Copy From Staging Table
                            // 3 - Copy into target table
                            tf.CopyFromStagingTable(connection, transaction, transactionUid,
                                                deleteTable, insertTable);
                            #endregion
                        }

                        if (objectStatesByTableName.ContainsKey(tf.TableName))
                        {
                            ArrayList modifyArray = objectStatesByTableName[tf.TableName][1];

                            if (modifyArray != null && modifyArray.Count > 0)
                            {
                                Dictionary<Guid, BusinessObjectState> failedByRecordUid =
                                  new Dictionary<Guid, BusinessObjectState>();

                                tf.SaveData(
                                  job.Code, tf.TableName, modifyArray,
                                  null,
                                  connection, transaction,
                                  ref failedByRecordUid);
                                // A table's failures are recorded only when it had updates; in
                                // staging mode, inserts and deletes report no failures.
                                failedChangeRequestsByTableName[tf.TableName] = failedByRecordUid;
                            }
                        }
                    });

                    // Cleanup is requested only when some table actually wrote staging rows.
                    if (deleteTableNames.Any() || insertTableNames.Any())
                    {
                        this.RequestCleanup(transactionUid);
                    }
                }
                else
                {

                    // Non-staging path: each factory saves its inserts and updates together,
                    // passes its deletes separately, and records its own failures.
                    TimesheetBatchHelper.GetFactoriesInOrder().ForEach(tf =>
                    {
                        if (objectStatesByTableName.ContainsKey(tf.TableName))
                        {
                            ArrayList insertArray = objectStatesByTableName[tf.TableName][0];
                            ArrayList modifyArray = objectStatesByTableName[tf.TableName][1];
                            ArrayList deleteArray = objectStatesByTableName[tf.TableName][2];

                            ArrayList changes = new ArrayList(insertArray);
                            changes.AddRange(modifyArray);
                            #region SaveData
                            Dictionary<Guid, BusinessObjectState> failedByRecordUid =
                              new Dictionary<Guid, BusinessObjectState>();
                            tf.SaveData(
                              job.Code, tf.TableName, changes,
                              deleteArray,
                              connection, transaction,
                              ref failedByRecordUid);
                            failedChangeRequestsByTableName[tf.TableName] = failedByRecordUid;
                            #endregion
                        }
                    });
                }
                #region Post Save Stage

                // PostSave runs for every factory that has states, on both paths, inside the same
                // transaction and before the commit.
                TimesheetBatchHelper.GetFactoriesInOrder()
                    .ForEach(tf =>
                    {
                        if (objectStatesByTableName.ContainsKey(tf.TableName))
                        {
                            ArrayList insertArray = objectStatesByTableName[tf.TableName][0];
                            ArrayList modifyArray = objectStatesByTableName[tf.TableName][1];
                            ArrayList deleteArray = objectStatesByTableName[tf.TableName][2];

                            tf.PostSave(
                              connection, transaction,
                              insertArray, modifyArray, deleteArray);
                        }
                    });
                #endregion

                if (owned)
                {
                    DataAccessManager.CommitTransaction(transaction);
                }
            }
            catch (Exception exp)
            {
                // The error is logged, an owned transaction is rolled back and the exception is
                // rethrown wrapped with the same message; a caller's transaction is left for the
                // caller to roll back.
                Configuration.LogManager.Log(exp);
                if (owned)
                {
                    DataAccessManager.RollbackTransaction(transaction);
                }
                throw new ApplicationException(exp.Message, exp);
            }
            finally
            {
                if (owned)
                {
                    DataAccessManager.CloseDatabaseConnection(connection);
                }
            }

            return failedChangeRequestsByTableName;
        }

        /// <summary>
        /// Sends a TimesheetWasteManagerRequest carrying the transaction UID through the server
        /// proxy's BeginSend; it is called after each use of staging tables under that UID.
        /// </summary>
        private void RequestCleanup(Guid transactionUid)
        {
            Request request = new Request(
              BusinessObjectFactory.ServerProxy.ClientUID,
              "TimesheetWasteManagerRequest",
              false,
              null, null, null, null);
            request.Data = transactionUid;
            BusinessObjectFactory.ServerProxy.BeginSend(request, false, null, null);
        }

        /// <summary>
        /// Gets timesheet data from the library based on the given filter.
        /// </summary>
        /// <param name="job">The job instance into which the timesheet data should be loaded.</param>
        /// <param name="filter">A previously created and cached <see cref="Filter"/> object that
        /// filters timesheets and details according to its rules.</param>
        /// <param name="filterInfo">Represents user interface filter values provided by the user.</param>
        /// <param name="sort">A comma-separated list of one or more column names on which to sort the
        /// resultset. Descending order is indicated by the use of " DESC" after a column name. The column
        /// name can be a simple column on a table, or it can be a column on a sub-table, e.g.,
        /// ForemanName or ForemanUID.</param>
        /// <param name="timesheetUid">Optionally, this is the UID of a single timesheet for which to fetch
        /// data.  A specific UID should only be used on the initial load when fetching publicly published
        /// timesheets only.</param>
        /// <param name="includeDetails">Optionally, false if only top-level timesheet data should be fetched,
        /// default is true to retrieve all timesheet and associated detail data.</param>
        public Dictionary<string, List<TSObject>> GetTimesheetData(
            Job job,
            Filter filter,
            TimesheetFilterInfo filterInfo,
            string sort,
            Guid timesheetUid,
            bool includeDetails)
        {
            return this.GetTimesheetData(job, filter, filterInfo, sort, timesheetUid, null, includeDetails);
        }

        /// <summary>
        /// Gets timesheet data from the library based on the given filter.
        /// </summary>
        /// <param name="job">The job instance into which the timesheet data should be loaded.</param>
        /// <param name="filter">A previously created and cached <see cref="Filter"/> object that
        /// filters timesheets and details according to its rules.</param>
        /// <param name="filterInfo">Represents user interface filter values provided by the user.</param>
        /// <param name="sort">A comma-separated list of one or more column names on which to sort the
        /// resultset. Descending order is indicated by the use of " DESC" after a column name. The column
        /// name can be a simple column on a table, or it can be a column on a sub-table, e.g.,
        /// ForemanName or ForemanUID.</param>
        /// <param name="timesheetUid">Optionally, this is the UID of a single timesheet for which to fetch
        /// data.  A specific UID should only be used on the initial load when fetching publicly published
        /// timesheets only.</param>
        /// <param name="recordTimesheetUids">Optionally, the set of timesheet UIDs to record into the 
        /// staging tables for the query.</param>        
        /// <param name="includeDetails">Optionally, false if only top-level timesheet data should be fetched,
        /// default is true to retrieve all timesheet and associated detail data.</param>
        public Dictionary<string, List<TSObject>> GetTimesheetData(
            Job job,
            Filter filter,
            TimesheetFilterInfo filterInfo,
            string sort,
            Guid timesheetUid,
            Guid[] recordTimesheetUids,
            bool includeDetails)
        {
            string query = this.GetQuery(filterInfo, sort, filter);
            // GetQuery turns the filter and sort into a UID query. Without filter info the limit
            // is -1, so every created timesheet may be flagged as having its children loaded.
            return this.GetTimesheetData(job, query, timesheetUid, recordTimesheetUids, includeDetails, filterInfo != null ? filterInfo.MaxTimesheetCount : -1);
        }

        /// <summary>
        /// Gets timesheet data from the library based on the given filter.
        /// </summary>
        /// <param name="job">The job instance into which the timesheet data should be loaded.</param>
        /// <param name="query">A SQL string of timesheet UIDs to query.</param>
        /// <param name="timesheetUid">Optionally, this is the UID of a single timesheet for which to fetch
        /// data.  A specific UID should only be used on the initial load when fetching publicly published
        /// timesheets only.</param>
        /// <param name="includeDetails">Optionally, false if only top-level timesheet data should be fetched,
        /// default is true to retrieve all timesheet and associated detail data.</param>
        public Dictionary<string, List<TSObject>> GetTimesheetData(
            Job job,
            string query,
            Guid timesheetUid,
            bool includeDetails)
        {
            return this.GetTimesheetData(job, query, timesheetUid, null, includeDetails);
        }

        /// <summary>
        /// Gets timesheet data from the library based on the given filter.
        /// </summary>
        /// <param name="job">The job instance into which the timesheet data should be loaded.</param>
        /// <param name="query">A SQL string of timesheet UIDs to query.</param>
        /// <param name="timesheetUid">Optionally, this is the UID of a single timesheet for which to fetch
        /// data.</param>
        /// <param name="recordTimesheetUids">Optionally, the set of timesheet UIDs to record into the 
        /// staging tables for the query.</param>
        /// <param name="includeDetails">Optionally, false if only top-level timesheet data should be fetched,
        /// default is true to retrieve all timesheet and associated detail data.</param>
        public Dictionary<string, List<TSObject>> GetTimesheetData(
            Job job,
            string query,
            Guid timesheetUid,
            Guid[] recordTimesheetUids,
            bool includeDetails)
        {
            // -1 places no limit on how many created timesheets are flagged as having their
            // children loaded.
            return this.GetTimesheetData(job, query, timesheetUid, recordTimesheetUids, includeDetails, -1);
        }

        /// <summary>
        /// Gets timesheet data from the library based on the given filter.
        /// </summary>
        /// <param name="job">The job instance into which the timesheet data should be loaded.</param>
        /// <param name="query">A SQL string of timesheet UIDs to query.</param>
        /// <param name="timesheetUid">Optionally, this is the UID of a single timesheet for which to fetch
        /// data.  A specific UID should only be used on the initial load when fetching publicly published
        /// timesheets only.</param>
        /// <param name="recordTimesheetUids">Optionally, the set of timesheet UIDs to record into the 
        /// staging tables for the query.</param>        
        /// <param name="includeDetails">Optionally, false if only top-level timesheet data should be fetched,
        /// default is true to retrieve all timesheet and associated detail data.</param>
        /// <param name="maxTimesheetCount">The maximum number of timesheets to include, with child
        /// objects to be loaded.</param>
        public Dictionary<string, List<TSObject>> GetTimesheetData(
            Job job, 
            string query, 
            Guid timesheetUid, 
            Guid[] recordTimesheetUids, 
            bool includeDetails,
            int maxTimesheetCount)
        {
            // With no job and off the business-object thread, the library job is used when the
            // database named by mDatabaseName loads; if the job is still null, null is returned.
            if (job == null &&
                !BusinessObjectFactory.IsBusinessObjectThread &&
                Job.LoadJob(mDatabaseName, true, false, false) != null)
            {
                job = JobFactory.LibraryJob;
            }

            if (job == null)
            {
                return null;
            }

            // A null list becomes an empty array, so the queued and the direct calls receive the
            // same shape.
            if (recordTimesheetUids == null)
            {
                recordTimesheetUids = new Guid[0];
            }

            // Off the business-object thread the work is queued by name and a null query is sent
            // as an empty string.
            if (!BusinessObjectFactory.IsBusinessObjectThread)
            {
                return (Dictionary<string, List<TSObject>>)BusinessObjectFactory.RequestWork(
                        new Job[] { job },
                        this,
                        "GetTimesheetDataWork",
                        true,
                        true,
                        job,
                        query ?? string.Empty,
                        timesheetUid,
                        recordTimesheetUids,
                        includeDetails,
                        maxTimesheetCount);
            }
            else
            {
                return this.GetTimesheetDataWork(
                            job,
                            query,
                            timesheetUid,
                            recordTimesheetUids,
                            includeDetails,
                            maxTimesheetCount);
            }
        }

        /// <summary>
        /// Runs the distinct-values query directly where connections are allowed, otherwise queued
        /// by name. It then converts date-time values of columns that are not date-only with
        /// ToLocalTime, which treats the unspecified kind returned by SQL reads as UTC.
        /// </summary>
        public virtual object[] GetUniqueColumnValues(
            string columnName, Filter filter, TimesheetFilterInfo filterInfo)
        {            
            string query = this.GetUniqueColumnValuesQuery(columnName, filter, filterInfo);

            object[] result = null;
            if (!DataAccessManager.IsDatabaseConnectionAllowed)
            {
                result = (object[])DataAccessManager.RequestDatabaseWork(
                  this, "GetUniqueColumnValuesWork", query, columnName);
            }
            else
            {
                result = this.GetUniqueColumnValuesWork(query, columnName);
            }

            ColumnInfo ci = GetColumnInfo(columnName);
            // A column with no ColumnInfo skips the conversion; the work method has already
            // returned an empty array for it.
            if (ci != null && ci.Type == SqlDbType.DateTime && !ci.IsDateOnly)
            {
                for (int i = 0; i < result.Length; ++i)
                {
                    if (result[i] is DateTime)
                    {
                        result[i] = ((DateTime)result[i]).ToLocalTime();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Only one download runs at a time; while one is in progress this returns an empty result
        /// and changes nothing. Otherwise it saves and warehouses, loads the matching published
        /// timesheets with an empty UID (which removes other instances except the kept ones),
        /// recomputes costs, builds one info per relevant cost item progress, and saves the changed
        /// timesheets.
        /// </summary>
        public DownloadedTimesheetData BeginDownloadIntoJobTracking(
            Job libraryJob, string jobCode, DateTime startPublishedTime)
        {
            DownloadedTimesheetData results = new DownloadedTimesheetData();

            // WARNING: expects that the raw timesheets are downloaded in published time order
            if (!mIsTimesheetDownloadInProgress)
            {
                // Create warehouse.
                mWarehouseContext = this.CreateWarehouseContext(libraryJob);

                // Load timesheets
                string query = this.GetDownloadQuery(jobCode, startPublishedTime);

                // check thread
                if (!BusinessObjectFactory.IsBusinessObjectThread)
                {
                    BusinessObjectFactory.RequestWork(
                        new Job[] { libraryJob },
                        this,
                        "GetTimesheetDataWork",
                        true,
                        true,
                        libraryJob,
                        query,
                        Guid.Empty,
                        new Guid[] { },
                        true,
                        -1);
                }
                else
                {
                    this.GetTimesheetDataWork(
                        libraryJob, query, Guid.Empty, new Guid[] {}, true, -1);
                }

                // Update costs (and make copies if needed) => returns changed original timesheet 
                // instances with final costings.
                List<Guid> changedTimesheetUids = this.UpdateTimesheetCosts(
                    libraryJob, jobCode, startPublishedTime);

                // Format up results
                if (changedTimesheetUids != null && changedTimesheetUids.Count > 0)
                {
                    foreach (Guid timesheetUid in changedTimesheetUids)
                    {
                        Timesheet timesheet = GetTimesheet(libraryJob, timesheetUid);
                        if (timesheet != null)
                        {
                            // A timesheet whose cost item progresses give no info for this job
                            // still gets an entry holding just its UID, so every changed timesheet
                            // appears in the result.
                            bool anyRelevantCipUids = false;
                            ArrayList cips = 
                                CostItemProgressFactory.GetFactory().GetCostItemProgresses(libraryJob, timesheet);

                            foreach (CostItemProgress cip in cips)
                            {
                                DownloadedTimesheetInfo info =
                                    DownloadedTimesheetInfo.CreateTimesheetInfo(null, cip, timesheet, jobCode);

                                if (info != null)
                                {
                                    results.Add(info);
                                    anyRelevantCipUids = true;
                                }
                            }

                            // In case a child of a revision has no costs affecting the job being downloaded,
                            // just add an empty one.
                            if (!anyRelevantCipUids)
                            {
                                results.Add(new DownloadedTimesheetInfo(timesheet.UID));
                            }
                        }
                    }
                }

                // Changed timesheets are saved by UID list, and the in-progress flag is set last,
                // after the save.
                this.Save(libraryJob, changedTimesheetUids, false);

                mIsTimesheetDownloadInProgress = true;
            }

            return results;
        }

        /// <summary>
        /// Does nothing unless a download is in progress. It restores the warehouse context created
        /// at the start, refreshes the active MDI parent and forgets the context.
        /// </summary>
        public void EndDownloadIntoJobTracking(Job libraryJob)
        {
            if (mIsTimesheetDownloadInProgress)
            {
                // Restore warehouse.
                if (mWarehouseContext != null)
                {
                    mWarehouseContext.Restore();

                    // refresh countes and filter results
                    DialogManager.Instance.ActiveMdiParent?.Refresh();

                    mWarehouseContext = null;
                }

                mIsTimesheetDownloadInProgress = false;
            }
        }

        /// <summary>
        /// Saves dirty timesheets before the context is created, refreshes the active MDI parent,
        /// and clears the kept-instance snapshot, so the next load has nothing kept for any table.
        /// </summary>
        public TimesheetWarehouseContext CreateWarehouseContext(Job libraryJob)
        {
            // Ensure dirty timesheets are saved before the warehousing operation!!!
            this.Save(libraryJob, false);

            TimesheetWarehouseContext results = new TimesheetWarehouseContext(libraryJob, true);

            // refresh countes and filter results
            DialogManager.Instance.ActiveMdiParent?.Refresh();

            this.ClearInstanceUids2Keep();

            return results;
        }

        /// <summary>
        /// Recomputes costs for the highest-numbered relevant revision of each reference number and
        /// returns their UIDs sorted. With revisions below 100, a descending sort keeps each
        /// reference's revisions together: 1300, 1250.02, 1250.01 costs 1300 and 1250.02. If the
        /// newest revision is not relevant, the next relevant one of that reference is costed,
        /// because the group marker moves only on relevant timesheets.
        /// </summary>
        private List<Guid> UpdateTimesheetCosts(Job job, string jobCode, DateTime startPublishedTime)
        {
            // Off the business-object thread the method queues itself by name and returns the
            // result of the queued run.
            if (!BusinessObjectFactory.IsBusinessObjectThread)
            {
                return (List<Guid>)BusinessObjectFactory.RequestWork(
                        new Job[] { job },
                        this,
                        "UpdateTimesheetCosts",
                        true,
                        true,
                        job,
                        jobCode,
                        startPublishedTime);
            }
            else
            {
                using (new TimesheetBatchHelper(job))
                {
                    // 1) Get List of timesheets related to the job
                    List<Guid> results = new List<Guid>();

                    // Sort timesheets by TimesheetNumber, descending
                    ArrayList timesheets = GetFactory().GetBusinessObjects(job);
                    timesheets.Sort(new BusinessObjectFieldComparer(new string[] { "TimesheetNumber" }));
                    timesheets.Reverse();

                    // Only consider those timesheets that are relevant and only consider the 
                    // latest revision of a timesheet.
                    int referenceNumber = -1;

                    foreach (Timesheet timesheet in timesheets)
                    {
                        if (this.IsTimesheetRelevant(timesheet, jobCode, startPublishedTime))
                        {
                            if (timesheet.ReferenceNumber != referenceNumber)
                            {
                                // 2) Recompute the costing.
                                timesheet.UpdateCosts(true, true);

                                // With the cost update complete, add this to the changed timesheet list.
                                results.Add(timesheet.UID);

                                referenceNumber = timesheet.ReferenceNumber;
                            }
                        }
                    }

                    results.Sort();

                    return results;
                }
            }
        }

        /// <summary>
        /// Relevant means published strictly after the start time and having at least one cost item
        /// progress for jobCode; a timesheet published exactly at the start time is excluded.
        /// </summary>
        private bool IsTimesheetRelevant(Timesheet timesheet, string jobCode, DateTime startPublishedTime)
        {
            // Step 0) Skip timesheets published before the start published time
            if (timesheet.PublishedTime <= startPublishedTime)
            {
                return false;
            }

            // Step 1) Does this timesheet have any cost item progresses in the current loaded job?
            bool hasCost = false;
            ArrayList costItemProgresses =
              CostItemProgressFactory.GetFactory().GetCostItemProgresses(timesheet.JobAttachedTo, timesheet);
            for (int i = 0; i < costItemProgresses.Count && !hasCost; ++i)
            {
                if (((CostItemProgress)costItemProgresses[i]).JobCode == jobCode)
                {
                    // Set global has cost flag to true...
                    hasCost = true;
                }
            }

            // If the timesheet does not have any cost item progresses for the downloadable job,
            // don't go any further - go on to the next timesheet.
            if (!hasCost) return false;

            return true;
        }

        /// <summary>
        /// Passes -1, which GetNextTimesheetNumberWork sends to the procedure as reference 0.
        /// </summary>
        public static double GetNextTimesheetNumber(Job job)
        {
            return GetNextTimesheetNumber(job, -1);
        }

        /// <summary>
        /// Queries directly where connections are allowed; otherwise the static work method is
        /// queued by name on the type.
        /// </summary>
        public static double GetNextTimesheetNumber(Job job, int referenceNumber)
        {
            if (!DataAccessManager.IsDatabaseConnectionAllowed)
            {
                return (double)DataAccessManager.RequestDatabaseWork(
                        typeof(TimesheetFactory), "GetNextTimesheetNumberWork", job, referenceNumber);
            }
            else
            {
                return GetNextTimesheetNumberWork(job, referenceNumber);
            }
        }

        /// <summary>
        /// Same dispatch as GetNextTimesheetNumber, for the revision check.
        /// </summary>
        public static bool CanCreateRevision(Job job, double timesheetNumber)
        {
            if (!DataAccessManager.IsDatabaseConnectionAllowed)
            {
                return (bool)DataAccessManager.RequestDatabaseWork(
                    typeof(TimesheetFactory), "CanCreateRevisionWork", job, timesheetNumber);
            }
            else
            {
                return CanCreateRevisionWork(job, timesheetNumber);
            }
        }

        #endregion

        #region Functions

        /// <summary>
        /// Reads the first column of each row. DBNull and values equal to the column default become
        /// null, except booleans, which are kept as read. A column name with no ColumnInfo returns
        /// an empty array without querying.
        /// </summary>
        private object[] GetUniqueColumnValuesWork(string query, string columnName)
        {
            List<object> results = new List<object>();

            ColumnInfo ci = GetColumnInfo(columnName);

            if (ci != null)
            {
                using (SqlConnection conn = DataAccessManager.GetDatabaseConnection(mDatabaseName, true, false))
                {
                    using (SqlCommand command = DataAccessManager.CreateSqlCommand(query, conn))
                    {
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                object val = reader.GetValue(0);
                                if (Convert.IsDBNull(val) ||
                                    (!(val is bool) &&
                                     Equals(val, ci.DefaultValue)))
                                {
                                    val = null;
                                }

                                results.Add(val);
                            }
                        }
                    }
                }
            }

            return results.ToArray();
        }

        /// <summary>
        /// Runs spGetTimesheetData and reads its result sets into a TimesheetJobState. Any UIDs to
        /// record are first copied into staging under a new transaction UID, which is passed to the
        /// procedure, and a cleanup is requested once reading ends.
        /// </summary>
        private TimesheetJobState GetObjectColumnValuesWork(
            Job job, string query, Guid timesheetUid, Guid[] recordTimesheetUids, bool includeDetails)
        {
            TimesheetJobState jobState = new TimesheetJobState();

            using (SqlConnection conn = DataAccessManager.GetDatabaseConnection(job.Code, true, false))
            {
                Guid transactionUid = Guid.Empty;
                bool recordedFailed, recordedUpdate;
                if (recordTimesheetUids != null && recordTimesheetUids.Length > 0)
                {
                    transactionUid = Guid.NewGuid();

                    this.CopyIntoStagingTables(
                            conn, null /*transaction*/, transactionUid, null, recordTimesheetUids,
                            out recordedFailed, out recordedUpdate
                            );
                }

                using (SqlParameterBuilder parmBuilder = new SqlParameterBuilder())
                {
                    // Empty values reach the procedure as NULL. includeTimesheets is true only
                    // when no single timesheet UID is given, so both the single-timesheet and the
                    // bulk child loads pass false.
                    parmBuilder.AddInputParameter(
                                "@query",
                                SqlDbType.NVarChar,
                                4000,
                                string.IsNullOrEmpty(query) ? DBNull.Value : (object)query);
                    parmBuilder.AddInputParameter(
                                "@timesheetUid",
                                SqlDbType.UniqueIdentifier, 16,
                                Guid.Empty.Equals(timesheetUid) ? DBNull.Value : (object)timesheetUid);
                    parmBuilder.AddInputParameter(
                                "@transactionUid",
                                SqlDbType.UniqueIdentifier, 16,
                                Guid.Empty.Equals(transactionUid) ? DBNull.Value : (object)transactionUid);
                    parmBuilder.AddInputParameter(
                                "@includeTimesheets",
                                SqlDbType.Bit, 1,
                                Guid.Empty.Equals(timesheetUid));
                    parmBuilder.AddInputParameter(
                                "@includeDetails",
                                SqlDbType.Bit, 1,
                                includeDetails);

                    using (SqlCommand command = DataAccessManager.CreateSqlCommand())
                    {
                        command.CommandText = "spGetTimesheetData";
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Connection = conn;

                        parmBuilder.AddToCommand(command);

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            // The procedure's output alternates a result set naming a table with a
                            // result set holding that table's rows. An unknown table name stops
                            // reading. Each name's rows are read and stored, then NextResult moves
                            // on to the next name, and reading stops when no sets remain.
                            while (reader.Read())
                            {
                                string tableName = reader.GetString(0);
                                if (!string.IsNullOrEmpty(tableName))
                                {
                                    BusinessObjectFactory factory =
                                        BusinessObjectManager.Instance.GetFactory(tableName);

                                    ArrayList listOfColumnValues =
                                        new ArrayList();

                                    if (factory == null)
                                    {
                                        break;
                                    }
                                    if (reader.NextResult())
                                    {
                                        ColumnInfo[] cis = null;
                                        while (reader.Read())
                                        {
                                            // Column infos are resolved once per table, on its
                                            // first row, by matching the reader's column names;
                                            // columns the factory does not know stay null and are
                                            // dropped.
                                            if (cis == null)
                                            {
                                                cis = new ColumnInfo[reader.FieldCount];
                                                for (int i = 0; i < cis.Length; ++i)
                                                {
                                                    cis[i] = factory.GetColumnInfo(reader.GetName(i));
                                                }
                                            }

                                            object[] columnValues =
                                                new object[factory.ColumnInfos.Length];

                                            object[] tmpColumnValues =
                                                new object[cis.Length];
                                            reader.GetValues(tmpColumnValues);
                                            for (int ci = 0; ci < cis.Length; ++ci)
                                            {
                                                ColumnInfo columnInfo = cis[ci];
                                                if (columnInfo != null)
                                                {
                                                    object val = tmpColumnValues[ci];
                                                    // DBNull and values equal to the default both become
                                                    // the default. Columns absent from the result stay
                                                    // null in the full-width array, which is indexed by
                                                    // each column's mColumnIndex.
                                                    if (Convert.IsDBNull(val) ||
                                                        Equals(val, columnInfo.DefaultValue))
                                                    {
                                                        val = columnInfo.DefaultValue;
                                                    }

                                                    columnValues[columnInfo.mColumnIndex] = val;
                                                }
                                            }

                                            // Each row is stored as an Unchanged state, since it
                                            // matches the database.
                                            listOfColumnValues.Add(
                                              new BusinessObjectDataState(
                                                columnValues,
                                                BusinessObjectState.Unchanged,
                                                null));
                                        }

                                        jobState.SetBusinessObjectValues(tableName, listOfColumnValues);
                                    }
                                }

                                if (!reader.NextResult())
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                if (!Guid.Empty.Equals(transactionUid))
                {
                    this.RequestCleanup(transactionUid);
                }
            }

            return jobState;
        }

        /// <summary>
        /// Must run on the business-object thread. It reads the data first, then inside one batch
        /// removes instances when no single UID was given, creates objects, and creates missing
        /// employee times. Child factory views are suspended before the batch and reset after it.
        /// </summary>
        private Dictionary<string, List<TSObject>> GetTimesheetDataWork(
            Job job, string query, Guid timesheetUid, Guid[] recordTimesheetUids, bool includeDetails, int maxTimesheetCount)
        {
            if (!BusinessObjectFactory.IsBusinessObjectThread)
            {
                throw new ApplicationException(
                  "Attempt to call GetTimesheetDataWork() from a non-BO thread");
            }

            // An empty UID means a full load, which replaces everything except the kept instances;
            // any other UID adds to what is loaded.
            bool deleteAll = Guid.Empty.Equals(timesheetUid);

            TimesheetJobState jobState = null;
            if (!DataAccessManager.IsDatabaseConnectionAllowed)
            {
                jobState = (TimesheetJobState)DataAccessManager.RequestDatabaseWork(
                  this, "GetObjectColumnValuesWork", job, query ?? string.Empty, timesheetUid, recordTimesheetUids, includeDetails);
            }
            else
            {
                jobState = this.GetObjectColumnValuesWork(
                  job, query, timesheetUid, recordTimesheetUids, includeDetails);
            }

            this.OnViewsSuspendedAll(job, true);

            Dictionary<string, List<TSObject>> result = null;

            using (new TimesheetBatchHelper(job))
            {
                if (deleteAll)
                {
                    this.RemoveAllInstancesWork(job, false, false);
                }

                // Employee time creation is switched off while objects are built and done
                // afterwards, per timesheet, with that timesheet's cost item progresses fetched
                // once.
                TimesheetDetailFactory.GetFactory().SkipEmployeeTimeCreation = true;

                result = this.CreateObjects(
                    job, jobState, recordTimesheetUids, includeDetails, maxTimesheetCount);

                TimesheetDetailFactory.GetFactory().SkipEmployeeTimeCreation = false;

                // Create missing employee times
                List<TSObject> timesheetDetailObjects;
                if (result.TryGetValue(TimesheetDetailFactory.GetFactory().TableName,
                    out timesheetDetailObjects) && timesheetDetailObjects != null &&
                    timesheetDetailObjects.Count > 0)
                {
                    // Details are grouped by TimesheetUID so each timesheet and its cost item
                    // progresses are looked up only once.
                    Dictionary<Guid, List<TimesheetDetail>> detailListsByTimesheetUid =
                        new Dictionary<Guid, List<TimesheetDetail>>();
                    foreach (TimesheetDetail timesheetDetail in timesheetDetailObjects)
                    {
                        List<TimesheetDetail> detailList;
                        if (!detailListsByTimesheetUid.TryGetValue(timesheetDetail.TimesheetUID, out detailList) || detailList == null)
                        {
                            detailList = new List<TimesheetDetail>();
                            detailListsByTimesheetUid[timesheetDetail.TimesheetUID] = detailList;
                        }

                        detailList.Add(timesheetDetail);
                    }

                    foreach (KeyValuePair<Guid, List<TimesheetDetail>> pair in detailListsByTimesheetUid)
                    {
                        bool setTimesheetDirty = false;

                        Timesheet timesheet = this.GetTimesheet(job, pair.Key);
                        if (timesheet != null)
                        {
                            ArrayList costItemProgresses =
                                CostItemProgressFactory.GetFactory().GetBusinessObjects(job, "TimesheetUID", pair.Key);

                            foreach (TimesheetDetail timesheetDetail in pair.Value)
                            {
                                // A detail with any of the three add-on UIDs set marks its
                                // timesheet: its children are flagged as loaded and it is queued
                                // in mDirtyTimesheets for a cost update.
                                if (!Guid.Empty.Equals(timesheetDetail.TimesheetAddOn1UID) ||
                                    !Guid.Empty.Equals(timesheetDetail.TimesheetAddOn2UID) ||
                                    !Guid.Empty.Equals(timesheetDetail.TimesheetAddOn3UID))
                                {
                                    setTimesheetDirty = true;
                                }

                                timesheetDetail.CreateMissingEmployeeTimes(
                                  timesheet, costItemProgresses);
                            }

                            if (setTimesheetDirty)
                            {
                                timesheet.AreChildrenLoaded = true;
                                this.SetTimesheetDirty(timesheet);
                            }
                        }
                    }
                }

            }

            this.OnViewsResetAll(job, true);

            return result;
        }

        /// <summary>
        /// Builds objects factory by factory and returns them per table. The timesheet branch fills
        /// timesheetUids with the recorded UIDs and, when details were included, the first
        /// maxTimesheetCount created timesheets (all of them when it is negative), flagging those
        /// as loaded; child factories receive that list. Example: maxTimesheetCount 2 with 5
        /// timesheets flags the first two.
        /// </summary>
        private Dictionary<string, List<TSObject>> CreateObjects(Job job, TimesheetJobState jobState, Guid[] recordTimesheetUids, bool detailsIncluded, int maxTimesheetCount)
        {
            Dictionary<string, List<TSObject>> objectsByTable = new Dictionary<string, List<TSObject>>();

            if (jobState != null)
            {
                // create objects
                List<Guid> timesheetUids = null;

                TimesheetBatchHelper.GetFactoriesInOrder().ForEach(tf =>
                {
                    // Only factories that the job state maps to by table name take part; factories
                    // with no data in this load are skipped.
                    if (jobState.GetFactory(tf.TableName) == tf)
                    {
                        if (tf == this)
                        {
                            timesheetUids = new List<Guid>();

                            if (recordTimesheetUids != null)
                            {
                                for (int i = 0; i < recordTimesheetUids.Length; ++i)
                                {
                                    int j = timesheetUids.BinarySearch(recordTimesheetUids[i]);
                                    if (j < 0)
                                    {
                                        timesheetUids.Insert(~j, recordTimesheetUids[i]);
                                    }
                                }
                            }

                            ArrayList jsonDataList =
                                jobState.GetBusinessObjectDataList(this.TableName);

                            if (jsonDataList != null && jsonDataList.Count > 0)
                            {
                                // Create the timesheets.
                                List<TSObject> timeshetObjects = tf.CreateObjects(
                                    job, jsonDataList, this.GetInstanceUids2Keep(this.TableName), timesheetUids);

                                if (detailsIncluded)
                                {
                                    for (int i = 0; (maxTimesheetCount < 0 || i < maxTimesheetCount) && i < timeshetObjects.Count; ++i)
                                    {
                                        int j = timesheetUids.BinarySearch(timeshetObjects[i].UID);
                                        if (j < 0)
                                        {
                                            timesheetUids.Insert(~j, timeshetObjects[i].UID);

                                            ((Timesheet)timeshetObjects[i]).AreChildrenLoaded = true;
                                        }
                                    }
                                }

                                objectsByTable[this.TableName] = timeshetObjects;
                            }
                        }
                        else
                        {
                            ArrayList jsonDataList = jobState.GetBusinessObjectDataList(tf.TableName);

                            if (jsonDataList != null && jsonDataList.Count > 0)
                            {
                                // Create the timesheet child objects.
                                List<TSObject> detailObjects = tf.CreateObjects(
                                    job, jsonDataList, GetInstanceUids2Keep(tf.TableName), timesheetUids);

                                objectsByTable[tf.TableName] = detailObjects;
                            }
                        }
                    }

                });

                // After creation, every factory gets the keys of the current timesheets through
                // RemoveOrphans, so objects are checked against the timesheets that still exist.
                Guid[] existingTimesheetUids = base.GetBusinessObjectKeys(job, true);
                TimesheetBatchHelper.GetFactoriesInOrder().ForEach(
                    tf => tf.RemoveOrphans(job, existingTimesheetUids));
            }

            return objectsByTable;
        }

        /// <summary>
        /// Runs spUnpublishTimesheets once per non-empty UID inside one transaction; empty UIDs are
        /// skipped and null or empty input does nothing. Where connections are not allowed it
        /// queues itself by name.
        /// </summary>
        protected void UnpublishTimesheets(
            Job job, Guid[] referenceTimesheetUids)
        {
            if (referenceTimesheetUids == null || referenceTimesheetUids.Length == 0) return;

            if (!DataAccessManager.IsDatabaseConnectionAllowed)
            {
                DataAccessManager.RequestDatabaseWork(
                  this,
                  "UnpublishTimesheets",
                  job, referenceTimesheetUids);
            }
            else
            {
                using (SqlConnection conn = DataAccessManager.GetDatabaseConnection(job.Code, true, false))
                {
                    using (TransactionWrapper transaction = DataAccessManager.BeginTransaction(conn))
                    {
                        using (SqlCommand command = DataAccessManager.CreateSqlCommand())
                        {
                            command.CommandText = "spUnpublishTimesheets";
                            command.CommandType = System.Data.CommandType.StoredProcedure;
                            command.Connection = conn;
                            if (transaction != null)
                            {
                                transaction.Assign(command);
                            }

                            command.Parameters.Add("@TimesheetUID", SqlDbType.UniqueIdentifier, 16);

                            foreach (Guid referenceTimesheetUid in referenceTimesheetUids)
                            {
                                if (!Guid.Empty.Equals(referenceTimesheetUid))
                                {
                                    command.Parameters[0].Value = referenceTimesheetUid;
                                    command.ExecuteNonQuery();
                                }
                            }
                        }

                        DataAccessManager.CommitTransaction(transaction);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the SQL that selects timesheet UIDs for a filtered load, or returns an empty
        /// string without filter info. It asks for one row more than MaxTimesheetCount: a limit of
        /// 100 gives select top 101. Date bounds go through PrepForSql, job codes come already
        /// prepared from the filter info, and the helper supplies the joins, the where clause and
        /// the order.
        /// </summary>
        protected string GetQuery(TimesheetFilterInfo filterInfo, string orderBy, Filter filter)
        {
            if (filterInfo == null) return string.Empty;

            DateTime periodStartMin = filterInfo.PeriodStartMin;
            DateTime periodStartMax = filterInfo.PeriodStartMax;
            string jobCodes = filterInfo.GetSqlReadyJobCodes();
            bool showLatestRevision = filterInfo.ShowLatestRevision;

            StringBuilder query = new StringBuilder();

            using (TSQueryHelper helperQuery = new TSQueryHelper(this, orderBy, filter))
            {
                orderBy = helperQuery.OrderBy;
                string whereClause = helperQuery.WhereClause;
                string lookupSubQuery = helperQuery.LookupSubQuery;

                query.AppendFormat("select top {0} t.UID from {1} t",
                    filterInfo.MaxTimesheetCount + 1, this.TableName);

                if (!string.IsNullOrEmpty(lookupSubQuery))
                {
                    query.AppendFormat(" {0}", lookupSubQuery);
                }

                query.AppendFormat(" where t.PeriodStart between {0} and {1}",
                                DataAccessManager.PrepForSql(periodStartMin),
                                DataAccessManager.PrepForSql(periodStartMax));

                if (!string.IsNullOrEmpty(jobCodes))
                {
                    query.AppendFormat(" and exists(select * from CostItemProgress ci where ci.TimesheetUID = t.UID and ci.JobCode in ({0}))",
                      jobCodes);
                }

                if (!string.IsNullOrEmpty(whereClause))
                {
                    query.AppendFormat(" and {0}", whereClause);
                }

                if (showLatestRevision)
                {
                    // The latest-revision filter depends on UpdateLatestRevision having stored the
                    // newest timesheet number of each reference in LatestRevision.
                    query.Append(" and t.TimesheetNumber=t.LatestRevision");
                }

                if (!string.IsNullOrEmpty(orderBy))
                {
                    query.AppendFormat(" order by {0}", orderBy);
                }
            }

            return query.ToString();
        }

        /// <summary>
        /// Gets a SQL query that can be run to obtain a set of unique column values.
        /// </summary>
        /// <param name="columnName">
        /// The name of the column for which to find unique values.  If the column is
        /// a foreign key column, e.g. ForemanUID, then the actual key will be returned
        /// unless the column name ends with "Name", in which case the columns indicating 
        /// the related value is returned instead.
        /// </param>
        /// <param name="filter">A filter that would restrict the results.</param>
        /// <param name="filterInfo">The filter information from the user selection, which can return 
        /// ranges that need to be filtered out from timesheets.</param>
        protected string GetUniqueColumnValuesQuery(string columnName, Filter filter, TimesheetFilterInfo filterInfo)
        {
            // filterInfo must not be null here, unlike in GetQuery, since it is read straight
            // away.
            DateTime periodStartMin = filterInfo.PeriodStartMin;
            DateTime periodStartMax = filterInfo.PeriodStartMax;
            string jobCodes = filterInfo.GetSqlReadyJobCodes();
            string databaseColumnName = GetDatabaseColumnName(columnName);

            StringBuilder query = new StringBuilder();

            using (TSQueryHelper helperQuery = new TSQueryHelper(this, databaseColumnName, filter))
            {

                string baseOrderBy = helperQuery.OrderBy;
                string baseWhereClause = helperQuery.WhereClause;
                string baseLookupSubQuery = helperQuery.LookupSubQuery;
                string[] baseSortColumnNames = helperQuery.SortColumnNames;
                // Unqualified sort columns get the t. alias so they match the selected column
                // names.
                for (int i = 0; i < baseSortColumnNames.Length; ++i)
                {
                    if (baseSortColumnNames[i].IndexOf(".") < 0)
                    {
                        baseSortColumnNames[i] = string.Format("t.{0}", baseSortColumnNames[i]);
                    }
                }

                databaseColumnName = string.Format("t.{0}", databaseColumnName);

                // SQL Server requires ORDER BY items to appear in the select list of SELECT
                // DISTINCT, so the sort columns are selected as well, and the target column moves
                // last whenever there are other columns. Example: target ForemanUID with sort
                // PeriodStart gives t.PeriodStart, t.ForemanUID.
                List<string> success = new List<string>();
                success.Add(databaseColumnName);
                for (int i = 0; i < baseSortColumnNames.Length; ++i)
                {
                    if (success.IndexOf(baseSortColumnNames[i]) < 0)
                    {
                        success.Add(baseSortColumnNames[i]);
                    }
                }

                if (success.Count > 1)
                {
                    success.RemoveAt(0);
                    success.Add(databaseColumnName);
                }

                string sortedColumnValues = string.Join(",", success.ToArray());

                // We need the returned filter values to be restricted based on
                // the currently selected filter values timesheet ranges.

                query.AppendFormat("select distinct {0} from {1} t {2}",
                  sortedColumnValues, this.TableName, baseLookupSubQuery);

                query.AppendFormat(" where t.PeriodStart between {0} and {1}",
                                DataAccessManager.PrepForSql(periodStartMin),
                                DataAccessManager.PrepForSql(periodStartMax));

                if (!string.IsNullOrEmpty(jobCodes))
                {
                    query.AppendFormat(" and exists(select * from CostItemProgress ci where ci.TimesheetUID = t.UID and ci.JobCode in ({0}))",
                      jobCodes);
                }

                if (!string.IsNullOrEmpty(baseWhereClause))
                {
                    query.AppendFormat(" and {0}", baseWhereClause);
                }

                if (!string.IsNullOrEmpty(baseOrderBy))
                {
                    query.AppendFormat(" order by {0}", baseOrderBy);
                }
            }
            return query.ToString();
        }

        /// <summary>
        /// Selects published timesheet UIDs that have a cost item progress for jobCode, published
        /// strictly after the start time unless that time is the empty date, ordered by
        /// PeriodStart. The job code and the time are embedded through PrepForSql.
        /// </summary>
        private string GetDownloadQuery(string jobCode, DateTime startPublishedTime)
        {
            StringBuilder query =
                new StringBuilder("select t.UID from Timesheet t where t.PublishedTime is not null");
            query.AppendFormat(
                " and exists(select * from CostItemProgress ci where ci.TimesheetUID = t.UID and ci.JobCode = {0})",
                DataAccessManager.PrepForSql(jobCode));
            if (!DataAccessManager.EmptyDateTime.Equals(startPublishedTime))
            {
                query.AppendFormat(" and t.PublishedTime > {0}",
                    DataAccessManager.PrepForSql(startPublishedTime));
            }
            query.Append(" order by t.PeriodStart");

            return query.ToString();
        }

        /// <summary>
        /// Calls spGetNextTimesheetNumber with the reference number, or 0 when it is not positive,
        /// and reads the output parameter. That parameter is Parameters[1] because the input was
        /// added first. A result that is not a double, such as NULL, gives 0.
        /// </summary>
        private static double GetNextTimesheetNumberWork(Job job, int referenceNumber)
        {
            using (SqlConnection conn = DataAccessManager.GetDatabaseConnection(job.Code, true, false))
            {
                using (SqlParameterBuilder parmBuilder = new SqlParameterBuilder())
                {
                    parmBuilder.AddInputParameter("@ReferenceNumber", SqlDbType.Int, 4, referenceNumber > 0 ? referenceNumber : 0);
                    parmBuilder.AddOutputParameter("@TimesheetNumber", SqlDbType.Float, 8);

                    using (SqlCommand command = DataAccessManager.CreateSqlCommand())
                    {
                        command.CommandText = "spGetNextTimesheetNumber";
                        command.CommandType = System.Data.CommandType.StoredProcedure;
                        command.Connection = conn;

                        parmBuilder.AddToCommand(command);

                        command.ExecuteNonQuery();

                        object result = command.Parameters[1].Value;
                        if (result is double)
                        {
                            return (double)result;
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Allows a revision only while the stored maximum revision for the reference number, taken
        /// as the floor of the timesheet number, is below 99, counting no rows as 0. Example:
        /// 1250.02 checks reference 1250. Returns true only when the scalar is the integer 1.
        /// </summary>
        private static bool CanCreateRevisionWork(Job job, double timesheetNumber)
        {
            using (SqlConnection conn = DataAccessManager.GetDatabaseConnection(job.Code, true, false))
            {
                using (SqlCommand command = DataAccessManager.CreateSqlCommand())
                {
                    command.CommandText = string.Format(
                      "SELECT CASE WHEN COALESCE(MAX(Revision), 0) < {0} THEN 1 ELSE 0 END FROM Timesheet WHERE ReferenceNumber = FLOOR(@TimesheetNumber)",
                      99);
                    command.Parameters.Add("@TimesheetNumber", SqlDbType.Float).Value = timesheetNumber;
                    command.Connection = conn;

                    return Equals(1, command.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// Highest stored revision for the reference number, or 0 when none exist or the result is
        /// not an int. Where connections are not allowed it queues itself by name. GetNextRevision
        /// combines it with the revisions already loaded.
        /// </summary>
        public int GetMaxStoredRevision(Job job, int referenceNumber)
        {
            if (!DataAccessManager.IsDatabaseConnectionAllowed)
            {
                return (int)DataAccessManager.RequestDatabaseWork(
                  this, "GetMaxStoredRevision", job, referenceNumber);
            }

            using (SqlConnection conn = DataAccessManager.GetDatabaseConnection(job.Code, true, false))
            {
                using (SqlParameterBuilder parmBuilder = new SqlParameterBuilder())
                {
                    parmBuilder.AddInputParameter("@ReferenceNumber", SqlDbType.Int, 4, referenceNumber);
                    using (SqlCommand command = DataAccessManager.CreateSqlCommand())
                    {
                        command.CommandText = string.Format(
                          "SELECT COALESCE(MAX(Revision), 0) FROM {0} WHERE ReferenceNumber = @ReferenceNumber",
                          this.TableName);
                        command.Connection = conn;
                        parmBuilder.AddToCommand(command);

                        object result = command.ExecuteScalar();
                        if (result is int)
                        {
                            return (int)result;
                        }
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Gets a list of timesheet numbers associated with the specified timesheet
        /// UID ordered by <see cref="Timesheet.TimesheetNumber"/>.
        /// </summary>
        /// <param name="job">The job containing the revisions.</param>
        /// <param name="originalUid">The UID of the original timesheet.</param>
        /// <param name="maxCount">The maximum number of descriptions to include in the returned list.</param>
        /// <returns>An array of revisions descriptions.</returns>
        public double[] GetDuplicateTimesheetNumbers(Job job, Guid originalUid, int maxCount)
        {
            // A null job or an empty UID gives an empty array without querying.
            if (job == null || Guid.Empty.Equals(originalUid))
                return new double[0];

            if (!DataAccessManager.IsDatabaseConnectionAllowed)
            {
                return (double[])DataAccessManager.RequestDatabaseWork(
                  this, "GetDuplicateTimesheetNumbers", job, originalUid, maxCount);
            }

            using (SqlConnection conn = DataAccessManager.GetDatabaseConnection(job.Code, true, false))
            {
                using (SqlParameterBuilder parmBuilder = new SqlParameterBuilder())
                {
                    parmBuilder.AddInputParameter("@OriginalUID", SqlDbType.UniqueIdentifier, 16, originalUid);
                    using (SqlCommand command = DataAccessManager.CreateSqlCommand())
                    {
                        // A maxCount above zero limits the rows with TOP, and zero or less returns
                        // them all; values that are not doubles are skipped while reading.
                        if (maxCount > 0)
                        {
                            command.CommandText = string.Format(
                              "SELECT TOP {0} TimesheetNumber FROM {1} WHERE OriginalUID = @OriginalUID ORDER BY TimesheetNumber",
                              maxCount, this.TableName);
                        }
                        else
                        {
                            command.CommandText = string.Format(
                              "SELECT TimesheetNumber FROM {0} WHERE OriginalUID = @OriginalUID ORDER BY TimesheetNumber",
                              this.TableName);
                        }
                        command.Connection = conn;
                        parmBuilder.AddToCommand(command);

                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            List<double> timesheetNumbers = new List<double>();

                            while (reader.Read())
                            {
                                object val = reader.GetValue(0);
                                if (val is double)
                                {
                                    timesheetNumbers.Add((double)val);
                                }
                            }

                            return timesheetNumbers.ToArray();
                        }
                    }
                }
            }
        }
        #endregion
    }
}
