/*
 * Inserts, creates and registers business objects for a factory and routes their change
 * notifications to listeners, with all state kept per job. Inserts enter through
 * InsertBusinessObjectsEx, which either runs InsertBusinessObjectsWork directly on the
 * business-object thread or hands it to RequestWork with a readable description and the jobs to
 * lock. New objects go into a per-job UID table, a UID-sorted list and per-column fast lookup
 * caches, and the factory subscribes to each object's update and delete events. Batch operations
 * are counted per job. While a batch is open, created-object notifications are queued, and the
 * outermost EndBatchOperation runs the finishing hooks and raises the queued events. Update and
 * delete dispatch is gated by a per-job enabled flag that the handler add and remove methods
 * maintain.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data.Filtering;
using TalvoNix.DataAccess;
using TalvoNix.SecurityServices;
using TalvoNix.UtilityServices.Configuration;
using System.Windows.Forms;
using System.Diagnostics;

#endregion

using BusinessObjectUpdatedEventHandler = TalvoNix.JobServices.BusinessObject.BusinessObjectUpdatedEventHandler;
using BusinessObjectDeletedEventHandler = TalvoNix.JobServices.BusinessObject.BusinessObjectDeletedEventHandler;

namespace TalvoNix.JobServices
{
    /// <summary>
    /// Provides support for managing business objects including event handling,
    /// CRUD operations and integrity within an object model.
    /// </summary>
    public abstract partial class BusinessObjectFactory : IComparable, ICaptionProvider
    {
        #region Insert Functionality

        /// <summary>
        /// Runs a pre-insert hook and validity checks, then performs the insert either inline or
        /// through RequestWork. Afterwards it calls PostInsertBusinessObjects on the created
        /// BusinessObject entries unless suppressPostInsertBusinessObjects is set. When any check
        /// fails, it returns the shared empty list.
        /// </summary>
        public ArrayList InsertBusinessObjectsEx(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses, bool suppressPostInsertBusinessObjects = false)
        {
            ArrayList newObjects = null;

            // A null response table is replaced so the hooks and the work method always receive a
            // table they can read answers from and add answers to.
            if (userResponses == null)
                userResponses = new Hashtable();

            // Short-circuit order matters: if PreInsertBusinessObjects returns false, neither list
            // is verified. VerifyObjects fails on any null entry or deleted BusinessObject in
            // either list.
            if (PreInsertBusinessObjects(job, parentObjects, objects, action, userResponses) && VerifyObjects(parentObjects) && VerifyObjects(objects))
            {
                // On the business-object thread the work can run at once; from any other thread it
                // is requested through RequestWork together with the jobs to lock.
                if (IsBusinessObjectThread)
                {
                    newObjects = InsertBusinessObjectsWork(job, parentObjects, objects, action, userResponses);
                }
                else
                {
                    // Builds a human-readable description of the operation for RequestWork. The
                    // flag checks are ordered, so Copy wins over Link, and Link wins over Insert
                    // or Move. With none of these set the verb stays null, and the later
                    // concatenations then start from an empty string.
                    string verb = null;
                    if ((action & InsertActionFlags.Copy) != 0)
                        verb = "Copy ";
                    else if ((action & InsertActionFlags.Link) != 0)
                        verb = "Assign ";
                    else if ((action & InsertActionFlags.Insert) != 0 || (action & InsertActionFlags.Move) != 0)
                        verb = "Move ";

                    // A single item, or a first item that is not a BusinessObject, is described by
                    // its own ToString. Several business objects are described by their factory
                    // plus "s"; for example, Copy with two objects whose factory prints as "Task"
                    // gives "Copy Tasks". This path reads objects[0], so objects must hold at
                    // least one item here.
                    if (objects.Count == 1 || !(objects[0] is BusinessObject))
                        verb += objects[0].ToString();
                    else
                        verb += ((BusinessObject)objects[0]).Factory + "s";

                    // Names the source job when the first object belongs to a different job than
                    // the target, for example "Move Task from 'J2'".
                    if (objects[0] is BusinessObject && ((BusinessObject)objects[0]).JobAttachedTo != job)
                        verb += " from '" + ((BusinessObject)objects[0]).JobAttachedTo.ReadableCode + "'";

                    if (parentObjects != null && parentObjects.Count > 0)
                    {
                        // Only linking, inserting or moving mention the destination. A plain copy
                        // gets no " to ..." suffix.
                        if ((action & InsertActionFlags.Link) != 0
                            || (action & InsertActionFlags.Insert) != 0
                            || (action & InsertActionFlags.Move) != 0)
                        {
                            verb += " to " + parentObjects[0];
                        }
                    }

                    // A move takes its objects out of their current job, so both the target job
                    // and the source job of the first object are locked. Every other action locks
                    // only the target job.
                    Job[] jobsLocked =
                        ((action & InsertActionFlags.Move) != 0 && objects[0] is BusinessObject)
                            ? new Job[] { job, ((BusinessObject)objects[0]).JobAttachedTo }
                            : new Job[] { job };

                    // The work method is named as a string, which must stay in step with
                    // InsertBusinessObjectsWork. A null parent list is replaced by the Type object
                    // for ArrayList so that a non-null value is passed in that position. The
                    // trailing arguments line up with the work method's parameters.
                    newObjects = (ArrayList)RequestWork(jobsLocked, this, "InsertBusinessObjectsWork", true, IsLocalOnly, verb, null, job, parentObjects ?? (object)typeof(ArrayList), objects, action, userResponses);
                }

                // Post-processing sees only the BusinessObject entries of the result; items of
                // other types returned by an override are skipped by OfType.
                if (!suppressPostInsertBusinessObjects && newObjects != null)
                    PostInsertBusinessObjects(newObjects.OfType<BusinessObject>());
            }
            else
            {
                // On a failed check the shared mEmptyArrayList instance is returned, so callers
                // should treat the result as read-only.
                newObjects = mEmptyArrayList;
            }

            return newObjects;
        }

        /// <summary>
        /// Target of the RequestWork call above and of the direct call on the business-object
        /// thread. The lists are checked again at the point the work runs, so an object deleted
        /// after the check in InsertBusinessObjectsEx still stops the insert.
        /// </summary>
        protected ArrayList InsertBusinessObjectsWork(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
        {
            ArrayList newObjects;

            if (VerifyObjects(parentObjects) && VerifyObjects(objects))
                newObjects = InsertBusinessObjects(job, parentObjects, objects, action, userResponses);
            else
                newObjects = mEmptyArrayList;

            return newObjects;
        }

        /// <summary>
        /// The default does nothing and returns the shared empty list. Factories that support
        /// inserting override this to carry out the action flags.
        /// </summary>
        protected virtual ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
        {
            return mEmptyArrayList;
        }

        /// <summary>
        /// A null collection counts as valid. Any null element, or any BusinessObject whose
        /// IsDeleted is true, fails the whole collection at once. Elements of other types are
        /// accepted without checks.
        /// </summary>
        protected bool VerifyObjects(System.Collections.IEnumerable businessObjects)
        {
            if (businessObjects != null)
            {
                foreach (object businessObject in businessObjects)
                {
                    if (businessObject == null || (businessObject is BusinessObject && ((BusinessObject)businessObject).IsDeleted))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// By default no insert action is allowed at all; overrides decide which flags apply for a
        /// given source and destination.
        /// </summary>
        public virtual InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
        {
            return InsertActionFlags.None;
        }

        /// <summary>
        /// By default the isCopy overload ignores the flag and falls back to the three-argument
        /// version, so overriding only that one covers both.
        /// </summary>
        public virtual InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest, bool isCopy)
        {
            return GetAllowedInsertAction(job, source, dest);
        }

        public virtual bool UseArrayListInGetAllowedInsertAction
        {
            get { return false; }
        }

        public virtual bool UseInsertWhenDragDrop(BusinessObject source, BusinessObject dest, bool isCopy)
        {
            return false;
        }

        public virtual bool UseInsertWhenPaste(ArrayList clipboardObjects, BusinessObject destObj, bool isCopy)
        {
            return false;
        }

        public virtual bool ExpandDetailsWhenInserting(ArrayList objects)
        {
            return true;
        }

        /// <summary>
        /// The prompt is shown against dest when one is given, otherwise against the first object.
        /// Objects must therefore be non-empty and start with a BusinessObject, or the cast throws.
        /// </summary>
        protected bool GetInsertionConfirmation(string responseCode, string question, ArrayList objects, BusinessObject dest)
        {
            BusinessObject businessObject = (BusinessObject)objects[0];
            return BusinessObjectManager.Instance.GetConfirmationFromUser(responseCode, question.ToString(), (dest == null) ? businessObject : dest, true, true);
        }

        public virtual bool AllowSelectionRegisterMultiSelect(ArrayList parentObjects, BusinessObjectFactory selectionRegisterFactory)
        {
            return true;
        }

        /// <summary>
        /// Creates one object with the given default parents in place, inside a batch with
        /// constraints disabled. The Pre and Post hooks run around the single-argument overload,
        /// and the value returned by PreCreateDefaultBusinessObject is handed unchanged to
        /// PostCreateDefaultBusinessObject.
        /// </summary>
        public BusinessObject CreateDefaultBusinessObject(Job job, ArrayList defaultParentBusinessObjects)
        {
            BusinessObject businessObject = null;
            // The current default parents are saved so the finally block can restore them. Nested
            // calls thus see their own parents, and the outer value comes back afterwards, even
            // after an exception.
            ArrayList currentBuildParentObjects = DefaultParentBusinessObjects;
            bool batchOperationInProgress = false;

            try
            {
                this.mDefaultParentBusinessObjects = defaultParentBusinessObjects;
                BeginBatchOperation(job, true);
                // The flag marks a batch that is open and not yet ended, so the finally block ends
                // it only when an exception skipped the normal EndBatchOperation.
                batchOperationInProgress = true;
                object args = PreCreateDefaultBusinessObject(job);
                businessObject = CreateDefaultBusinessObject(job);
                PostCreateDefaultBusinessObject(job, args);
                // Cleared before the normal end so the batch is not ended twice, which would lower
                // the job's batch depth once more than it was raised.
                batchOperationInProgress = false;
                EndBatchOperation(job);
            }
            finally
            {
                if (batchOperationInProgress)
                    EndBatchOperation(job);

                this.mDefaultParentBusinessObjects = currentBuildParentObjects;
            }

            return businessObject;
        }

        protected virtual object PreCreateDefaultBusinessObject(Job job)
        {
            return null;
        }

        protected virtual void PostCreateDefaultBusinessObject(Job job, object args)
        {
        }

        /// <summary>
        /// Create an object from array of column values
        /// </summary>
        /// <param name="job">Parent job of the object</param>
        /// <param name="columnValues">array of object containing ordered column values or null to use default</param>
        /// <returns>new business object</returns>
        protected internal BusinessObject CreateBusinessObject(Job job, object[] columnValues)
        {
           return CreateBusinessObject(job, columnValues, null, null, null);
        }

        /// <summary>
        /// Builds an object either from an ordered column array or from a fresh array holding only
        /// the proposed value for columnName. The proposed value is then routed through
        /// RequestColumnChange so it is applied as a normal column change.
        /// </summary>
        protected internal virtual BusinessObject CreateBusinessObject(Job job, object[] columnValues, ArrayList defaultParents, string columnName, object proposedValue)
        {
            ArrayList currentBuildParentObjects = DefaultParentBusinessObjects;
            BusinessObject businessObject = null;
            bool batchOperationInProgress = false;

            try
            {
                this.mDefaultParentBusinessObjects = defaultParents;

                if (columnValues == null)
                {
                    // The array is sized to the factory's column count and left null except at the
                    // proposed column's index. A proposed value equal to typeof(object) is stored
                    // there as null.
                    columnValues = new object[GetNumberOfColumns()];
                    if (columnName != null)
                        columnValues[(int)this.mColumnValueIndices[columnName]] = object.Equals(proposedValue, typeof(object)) ? null : proposedValue;
                }

                // A batch is opened only when the job is ready; otherwise the object is created
                // without batch bookkeeping.
                if (job.IsJobReady)
                {
                    BeginBatchOperation(job);
                    batchOperationInProgress = true;
                }

                businessObject = CreateExistingBusinessObject(job, columnValues);
                if (businessObject != null && !businessObject.IsReady)
                {
                    businessObject.FinishCreation();
                }

                // The batch is closed here, before the column change below is requested, and the
                // flag is cleared so the finally block does not end it a second time.
                if (job.IsJobReady)
                {
                    EndBatchOperation(job);
                    batchOperationInProgress = false;
                }

                // NOTE: Convert useful number to stored value...
                if (businessObject != null && columnName != null)
                {
                    // Only runs when a column was proposed. A double proposed for a view-dependent
                    // column is taken as a display value and converted to its stored form before
                    // the change is requested.
                    ArrayList columnChangeInfos = new ArrayList();
                    var columnInfo = GetColumnInfo(columnName);
                    // Currency conversion comes first, then either the view-dependent value or the
                    // unit-of-measure quantity. A column flagged as both a view-dependent value
                    // and unit-of-measure dependent takes only the view-dependent path.
                    if (columnInfo != null && columnInfo.IsViewDependentColumn && proposedValue is double)
                    {
                        if (columnInfo.mIsCurrencyDependentColumn)
                            proposedValue = CurrencyValue.GetStoredValue((double)proposedValue, businessObject.DefaultCurrencyProvider, ViewDependentValueType.Display);
                        if (columnInfo.mIsViewDependentValue)
                            proposedValue = businessObject.CreateViewDependentValue(columnInfo, (double)proposedValue, ViewDependentValueType.Display);
                        else if (columnInfo.mIsUnitOfMeasureDependentColumn)
                            proposedValue = Quantity.GetStoredValue((double)proposedValue, businessObject.DefaultUnitOfMeasureProvider, businessObject.IsUnitValue(columnInfo), ViewDependentValueType.Display);
                    }
                    // The single change entry carries the object's UID, its current value for the
                    // column and the new value.
                    columnChangeInfos.Add(new ColumnChangeInfo(businessObject.UID, businessObject.GetColumnValue(columnInfo.mColumnIndex), proposedValue));

                    // GetBaseColumnName fills baseColumnIndex through its out parameter; the name
                    // it returns is not used here.
                    int baseColumnIndex = -1;
                    GetBaseColumnName(columnName, out baseColumnIndex);
                    // Applies the value for the base column index with the normal input source, as
                    // part of the current request.
                    RequestColumnChange(job, InputSource.Normal, columnName, baseColumnIndex, columnChangeInfos, true, CurrentRequest);
                }

                return businessObject;
            }
            finally
            {
                // Reached with the flag set only when an exception left the batch open. The
                // default parents are restored in every case.
                if (batchOperationInProgress)
                {
                    EndBatchOperation(job);
                }

                this.mDefaultParentBusinessObjects = currentBuildParentObjects;
            }
        }

        /// <summary>
        /// Unless the command always creates a new object, it first looks up an existing match
        /// through getCommand. If a match exists and AlreadyExistsExceptionMessage returns a
        /// message, creation fails with BusinessObjectAlreadyExistsException. If that method
        /// returns null, the existing object is returned instead of a new one.
        /// </summary>
        protected virtual BusinessObject CreateBusinessObject(Job job, CreateBusinessObjectCommand createCommand, GetBusinessObjectCommand getCommand)
        {
            BusinessObject businessObject = null;

            if (!createCommand.IsAlwaysCreateNew)
            {
                businessObject = GetBusinessObject(job, getCommand);

                if (businessObject != null)
                {
                    string message = createCommand.AlreadyExistsExceptionMessage(businessObject);
                    if (message != null)
                    {
                        throw new BusinessObjectAlreadyExistsException(businessObject, this, message);
                    }
                }
            }

            // Reached with null when nothing matched or the lookup was skipped; the command builds
            // the object and FinishCreation completes it.
            if (businessObject == null)
            {
                businessObject = createCommand.NewBusinessObject(this);
                businessObject.FinishCreation();
            }

            return businessObject;
        }


        //---------------------------------------------------------------------------------
        // BusinessObjectFactory.RegisterNewBusinessObjects [private]
        /// <summary>
        /// Registers multiple new instances with instance and fast lookup cache dictionaries.
        /// </summary>
        /// <param name="objects"> The <see cref="System.Collections.Generic.List{T}"/> of new
        /// instances to register. Don't pass null for this parameter.
        /// </param>
        /// <remarks>
        /// This is similar to RegisterNewBusinessObject, except it does the registering for
        /// a list of new instances instead of just one.
        /// </remarks>
        private void RegisterNewBusinessObjects(Job job, List<BusinessObject> objects)
        {
            // The per-job instance table must already exist for this job. Hashtable.Add throws on
            // a UID that is already registered, so the list must not contain objects that are
            // already in the table.
            Hashtable instances = (Hashtable)this.mInstances[job];

            foreach (BusinessObject businessObject in objects)
            {
                instances.Add(businessObject.UID, businessObject);
                // The factory's update and delete handlers are attached to each object, the same
                // as RegisterNewBusinessObject does for a single object.
                businessObject.BusinessObjectUpdated += new BusinessObjectUpdatedEventHandler(this.BusinessObjectUpdatedHandler);
                businessObject.BusinessObjectDeleted += new BusinessObjectDeletedEventHandler(this.BusinessObjectDeletedHandler);
            }

            // For a list, everything is appended and the sorted list is re-sorted once by UID,
            // instead of one binary insertion per object. The list is locked while it changes, and
            // a job without a sorted list is skipped.
            ArrayList sortedInstances = (ArrayList)this.mSortedInstances[job];
            if (sortedInstances != null)
            {
                lock (sortedInstances.SyncRoot)
                {
                    sortedInstances.AddRange(objects);
                    sortedInstances.Sort(this.mUidComparer);
                }
            }

            // May need to update key lookup caches
            foreach (string columnName in mFastLookupColumnNames)
            {
                // Each fast lookup column keeps a table per job, which is refilled for the whole
                // column through CacheAllForFastRetrieval instead of entry by entry.
                var instancesForColumn = (Hashtable)((Hashtable)mFastInstances[columnName])[job];
                CacheAllForFastRetrieval(job, GetColumnInfo(columnName), instancesForColumn);
            }

            // PostRegistration runs only after every object is in all tables and caches, so one
            // object's post-registration step can already find the others from the same list.
            objects.ForEach(bo => bo.PostRegistration());
        }

        /// <summary>
        /// While this is true, RegisterNewBusinessObject returns without doing anything. Only the
        /// factory itself can set it.
        /// </summary>
        public bool IsLoadingBusinessObjects { get; private set; }

        /// <summary>
        /// Registers one object in its job's UID table, sorted list and fast caches, and subscribes
        /// to its events. Objects are skipped during loading and when they are BidMaster instances.
        /// </summary>
        internal void RegisterNewBusinessObject(BusinessObject bo)
        {
            if (IsLoadingBusinessObjects)
                return;

            if (bo is BidMaster)
                return;

            // add to the instances by UID hashtable
            ((Hashtable)this.mInstances[bo.JobAttachedTo]).Add(bo.UID, bo);

            // update the sorted list in memory for this type, and re-index it...
            // this is for speed in reading back the business objects
            ArrayList sortedInstances = (ArrayList)this.mSortedInstances[bo.JobAttachedTo];
            if (sortedInstances != null)
            {
                lock (sortedInstances.SyncRoot)
                {
                    // When the UID is absent, BinarySearch returns the bitwise complement of the
                    // insertion point, and ~index turns it back. Example: with three entries and a
                    // new UID sorting between the first and second, BinarySearch gives -2 and
                    // ~(-2) is 1, so the list stays ordered.
                    int index = sortedInstances.BinarySearch(bo, this.mUidComparer);
                    sortedInstances.Insert(~index, bo);
                }
            }

            // may need to update key lookup caches
            foreach (string fastColumnName in this.mFastLookupColumnNames)
            {
                // Each fast lookup column files the object under its current value for that
                // column.
                this.CacheForFastRetrieval(fastColumnName, bo.GetColumnValue(fastColumnName), bo);
            }

            //listen for any updates to the BO so we can figure out if the key caches were updated...
            bo.BusinessObjectUpdated += new BusinessObjectUpdatedEventHandler(this.BusinessObjectUpdatedHandler);
            bo.BusinessObjectDeleted += new BusinessObjectDeletedEventHandler(this.BusinessObjectDeletedHandler);
        }

        /// <summary>
        /// Removal mirrors registration: fast cache entries go first, then the UID entry, then the
        /// sorted-list entry. The caches are cleaned using the object's current column values, so
        /// those must still match the values it was cached under. The uid parameter is the key used
        /// for the instance table.
        /// </summary>
        protected internal void UnregisterBusinessObjectInstance(BusinessObject bo, Guid uid)
        {
            // cleans up the instances hashtable
            foreach (string fastColumnName in this.mFastLookupColumnNames)
            {
                this.RemoveFromFastRetrievalCache(fastColumnName, bo.GetColumnValue(fastColumnName), bo);
            }
            ((Hashtable)this.mInstances[bo.JobAttachedTo]).Remove(uid);

            // cleans up the sorted instance list
            ArrayList sortedInstances = (ArrayList)this.mSortedInstances[bo.JobAttachedTo];
            if (sortedInstances != null)
            {
                lock (sortedInstances.SyncRoot)
                {
                    // The sorted list is searched with the same UID comparer used to build it.
                    int index = sortedInstances.BinarySearch(bo, this.mUidComparer);
                    sortedInstances.RemoveAt(index);
                }
            }
        }

        protected void UnregisterAllBusinessObjectInstances(Job job)
        {
            UnregisterAllBusinessObjectInstances(job, true);
        }

        /// <summary>
        /// Clears every fast cache for the job, optionally disposes every object of the job, then
        /// empties the UID table and drops the sorted list. The parameterless overload always
        /// disposes. Registration and unregistration skip the sorted-list step for a job whose list
        /// is missing.
        /// </summary>
        protected void UnregisterAllBusinessObjectInstances(Job job, bool dispose)
        {
            // cleans up the fast lookup caches
            foreach (string fastColumnName in this.mFastLookupColumnNames)
            {
                ((Hashtable)((Hashtable)this.mFastInstances[fastColumnName])[job]).Clear();
            }

            if (dispose)
            {
                foreach (BusinessObject bo in GetBusinessObjects(job))
                {
                    bo.Dispose();
                }
            }

            // Cleans up the instances hashtable
            ((Hashtable)this.mInstances[job]).Clear();
            this.mSortedInstances.Remove(job);
        }

        /// <summary>
        /// Encapsulate adding an object to the deleted access intersection list as opposed 
        /// to adding it directly to the ArrayList via GetDeletedBusinessObjectUIDs().
        /// </summary>
        /// <param name="job">The job attaching the deleted object to the intersection list.</param>
        /// <param name="bo">The business object that is actually deleted.</param>
        protected internal virtual void AddBusinessObjectToDeletedList(Job job, BusinessObject bo)
        {
            // The entry is keyed by TablePrefix joined to TableName, together with the object's
            // UID.
            AddBusinessObjectToDeletedList(job, TablePrefix + TableName, bo.UID);
        }

        /// <summary>
        /// Keeps, per job, a table from prefixed table name to a sorted list of deleted UIDs,
        /// creating both levels on first use.
        /// </summary>
        internal void AddBusinessObjectToDeletedList(Job job, string prefixedTableName, Guid uid)
        {
            Hashtable tables = this.GetDeletedBusinessObjectUIDs(job);
            if (tables == null)
            {
                tables = new Hashtable();
                this.mDeletedBusinessObjectUids.Add(job, tables);
            }

            ArrayList uids = (ArrayList)tables[prefixedTableName];
            if (uids == null)
            {
                uids = new ArrayList();
                tables.Add(prefixedTableName, uids);
            }

            // Duplicate UIDs are ignored. A new UID is inserted at its sorted position; for
            // example, a BinarySearch result of -3 inserts it at index 2.
            int index = uids.BinarySearch(uid);
            if (index < 0)
                uids.Insert(~index, uid);
        }

        /// <summary>
        /// Detaches the factory's update and delete handlers from the business object.
        /// </summary>
        /// <param name="bo"> <see cref="BusinessObject"/> whose events are detached</param>
        protected internal void UnregisterBusinessObjectEvents(BusinessObject bo)
        {
            // Unsubscribing with freshly created delegates works because delegates compare equal
            // when they have the same target and method.
            bo.BusinessObjectUpdated -= new BusinessObjectUpdatedEventHandler(this.BusinessObjectUpdatedHandler);
            bo.BusinessObjectDeleted -= new BusinessObjectDeletedEventHandler(this.BusinessObjectDeletedHandler);
        }

        /// <summary>
        /// Both cache methods queue the object in a per-job list, one list for updates and one for
        /// deletions.
        /// </summary>
        internal void CacheBusinessObjectUpdatedEvent(BusinessObject bo)
        {
            AddEventToCache(bo, this.mCachedUpdatedObjects);
        }

        internal void CacheBusinessObjectDeletedEvent(BusinessObject bo)
        {
            AddEventToCache(bo, this.mCachedDeletedObjects);
        }

        /// <summary>
        /// Does nothing unless handlers are enabled for the object's job. If any global, per-job or
        /// combined listener exists, it wraps the single event args in a one-entry list. It then
        /// raises BusinessObjectsUpdated, then the per-job handler, then the combined changed
        /// handler.
        /// </summary>
        internal void HandleBusinessObjectUpdated(BusinessObjectUpdatedEventArgs e)
        {
            Job job = e.UpdatedObject.JobAttachedTo;

            // A job without an entry in the enabled table counts as disabled, so even the global
            // BusinessObjectsUpdated event is not raised for it.
            if (this.IsBusinessObjectEventHandlersEnabled(job))
            {
                BusinessObjectsUpdatedEventHandler perJobHandler = this.GetBusinessObjectsUpdatedEventHandler(job);
                BusinessObjectsChangedEventHandler combinedEventsHandler = this.GetBusinessObjectsChangedEventHandler(job);

                if (perJobHandler != null || combinedEventsHandler != null || this.BusinessObjectsUpdated != null)
                {
                    ArrayList updatedEvents = new ArrayList(1);
                    updatedEvents.Add(e);
                    BusinessObjectsUpdatedEventArgs args = new BusinessObjectsUpdatedEventArgs(job, this, updatedEvents);

                    if (this.BusinessObjectsUpdated != null)
                        this.BusinessObjectsUpdated(args);

                    if (perJobHandler != null)
                        perJobHandler(args);

                    if (combinedEventsHandler != null)
                    {
                        // The created and deleted slots share the empty list instance, so handlers
                        // must not add to them.
                        ArrayList createdEvents = mEmptyArrayList;
                        ArrayList deletedEvents = mEmptyArrayList;

                        BusinessObjectsChangedEventArgs changedArgs
                            = new BusinessObjectsChangedEventArgs(job, this, createdEvents, deletedEvents, updatedEvents);
                        
                        combinedEventsHandler(changedArgs);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same dispatch and enabled-flag check as HandleBusinessObjectUpdated, but for a
        /// single deleted object.
        /// </summary>
        public void HandleBusinessObjectDeleted(BusinessObjectDeletedEventArgs e)
        {
            Job job = e.DeletedObject.JobAttachedTo;

            if (this.IsBusinessObjectEventHandlersEnabled(job))
            {
                BusinessObjectsDeletedEventHandler perJobHandler = this.GetBusinessObjectsDeletedEventHandler(job);
                BusinessObjectsChangedEventHandler combinedEventsHandler = this.GetBusinessObjectsChangedEventHandler(job);

                if (perJobHandler != null || combinedEventsHandler != null || this.BusinessObjectsDeleted != null)
                {

                    ArrayList deletedEvents = new ArrayList(1);
                    deletedEvents.Add(e);
                    BusinessObjectsDeletedEventArgs args = new BusinessObjectsDeletedEventArgs(job, this, deletedEvents);

                    if (this.BusinessObjectsDeleted != null)
                        this.BusinessObjectsDeleted(args);

                    if (perJobHandler != null)
                        perJobHandler(args);

                    if (combinedEventsHandler != null)
                    {
                        ArrayList createdEvents = mEmptyArrayList;
                        ArrayList updatedEvents = mEmptyArrayList;

                        BusinessObjectsChangedEventArgs changedArgs
                            = new BusinessObjectsChangedEventArgs(job, this, createdEvents, deletedEvents, updatedEvents);

                        combinedEventsHandler(changedArgs);
                    }
                }
            }
        }

        /// <summary>
        /// The single-object BusinessObjectCreated event fires at once, but only when the job is
        /// loaded. The list-based notifications are queued while a batch runs for the job and are
        /// raised immediately otherwise.
        /// </summary>
        protected internal void OnBusinessObjectCreated(BusinessObject bo)
        {
            if (this.BusinessObjectCreated != null && bo.JobAttachedTo.IsLoaded)
                BusinessObjectCreated(this, new BusinessObjectCreatedEventArgs(bo));

            // Queued objects wait for the outermost EndBatchOperation of the job, which calls
            // RaiseCachedEvents.
            if (IsBatchOperationInProgress(bo.JobAttachedTo))
                AddEventToCache(bo, mCachedCreatedObjects);
            else
                RaiseBusinessObjectsCreated(bo);
        }

        protected internal virtual void OnRecordDirtied(BusinessObject businessObject)
        {
            
        }

        /// <summary>
        /// Lets listeners veto deleting the given objects. A veto is reported by throwing
        /// BusinessObjectDeleteException, with the listener's message when one was given. With no
        /// listeners, no check is made.
        /// </summary>
        protected internal void OnBusinessObjectsVerifyCanBeDeleted(Job job, System.Collections.ArrayList businessObjects)
        {
            if (this.BusinessObjectsVerifyCanBeDeleted != null)
            {
                BusinessObjectsVerifyCanBeDeletedEventArgs args
                    = new BusinessObjectsVerifyCanBeDeletedEventArgs(job, businessObjects);

                BusinessObjectsVerifyCanBeDeleted(args);

                if (!args.CanBeDeleted)
                {
                    if (!string.IsNullOrEmpty(args.Message))
                        throw new BusinessObjectDeleteException(args.Message);

                    throw new BusinessObjectDeleteException(true);
                }
            }
        }

        /// <summary>
        /// The factory-wide handler runs first; the per-job handler runs only when that one left
        /// IsHandled false. The args are returned so the caller can read the outcome.
        /// </summary>
        protected internal BusinessObjectCanBeDeletedEventArgs OnBusinessObjectCanBeDeleted(BusinessObject bo)
        {
            BusinessObjectCanBeDeletedEventArgs args = new BusinessObjectCanBeDeletedEventArgs(bo);

            if (this.BusinessObjectCanBeDeleted != null)
                this.BusinessObjectCanBeDeleted(this, args);

            if (!args.IsHandled)
            {
                // NOTE: Prohibiting BO deletetion is probably related to something in CheckConstraints()...  I think the logic probably 
                // should be in CheckConstraints() or should be executed by CheckConstraints()...  It's all kind of misleading.

                EventHandler<BusinessObjectCanBeDeletedEventArgs> perJobHandler = this.GetBusinessObjectCanBeDeletedEventHandler(bo.JobAttachedTo);
                if (perJobHandler != null)
                    perJobHandler(this, args);
            }

            return args;
        }

        /// <summary>
        /// Lists are created lazily per job. The same object may be queued more than once, because
        /// no duplicate check is made.
        /// </summary>
        private void AddEventToCache(BusinessObject bo, Hashtable cachedEventsByJob)
        {
            ArrayList cachedEvents = (ArrayList)cachedEventsByJob[bo.JobAttachedTo];
            if (cachedEvents == null)
            {
                cachedEvents = new ArrayList();
                cachedEventsByJob[bo.JobAttachedTo] = cachedEvents;
            }
            cachedEvents.Add(bo);
        }

        /// <summary>
        /// Mirrors the updated and deleted dispatch for one created object, but does not consult
        /// the per-job enabled flag.
        /// </summary>
        private void RaiseBusinessObjectsCreated(BusinessObject bo)
        {
            Job job = bo.JobAttachedTo;

            BusinessObjectsCreatedEventHandler perJobHandler = this.GetBusinessObjectsCreatedEventHandler(job);
            BusinessObjectsChangedEventHandler eventsHandler = this.GetBusinessObjectsChangedEventHandler(job);

            if (perJobHandler != null || eventsHandler != null || this.BusinessObjectsCreated != null)
            {
                BusinessObjectCreatedEventArgs creationArgs = new BusinessObjectCreatedEventArgs(bo);

                ArrayList createdEvents = new ArrayList(1);
                createdEvents.Add(creationArgs);

                BusinessObjectsCreatedEventArgs args = new BusinessObjectsCreatedEventArgs(job, this, createdEvents);

                if (this.BusinessObjectsCreated != null)
                    this.BusinessObjectsCreated(args);

                if (perJobHandler != null)
                    perJobHandler(args);

                if (eventsHandler != null)
                {
                    ArrayList updatedEvents = mEmptyArrayList;
                    ArrayList deletedEvents = mEmptyArrayList;

                    BusinessObjectsChangedEventArgs changedArgs
                        = new BusinessObjectsChangedEventArgs(job, this, createdEvents, updatedEvents, deletedEvents);

                    eventsHandler(changedArgs);
                }
            }
        }

        /// <summary>
        /// Adding a per-job handler of any of the four list kinds marks the job enabled. Removing
        /// one recomputes the flag from the subscriptions that remain.
        /// </summary>
        public void AddBusinessObjectsCreatedEventHandler(Job job, BusinessObjectsCreatedEventHandler handler)
        {
            this.mBusinessObjectsCreatedEvents.AddHandler(job, handler);
            this.mBusinessObjectEventHandlersEnabled[job] = true;
        }

        public void RemoveBusinessObjectsCreatedEventHandler(Job job, BusinessObjectsCreatedEventHandler handler)
        {
            this.mBusinessObjectsCreatedEvents.RemoveHandler(job, handler);
            UpdateBusinessObjectEventHandlersEnabled(job);
        }

        // Safe unboxing of the object property into an actual handler.
        protected BusinessObjectsCreatedEventHandler GetBusinessObjectsCreatedEventHandler(Job job)
        {
            return (BusinessObjectsCreatedEventHandler)(this.mBusinessObjectsCreatedEvents[job]);
        }

        public void AddBusinessObjectsChangedEventHandler(Job job, BusinessObjectsChangedEventHandler handler)
        {
            this.mBusinessObjectsChangedEvents.AddHandler(job, handler);
            this.mBusinessObjectEventHandlersEnabled[job] = true;
        }

        public void RemoveBusinessObjectsChangedEventHandler(Job job, BusinessObjectsChangedEventHandler handler)
        {
            this.mBusinessObjectsChangedEvents.RemoveHandler(job, handler);
            UpdateBusinessObjectEventHandlersEnabled(job);
        }

        // Safe unboxing of the object property into an actual handler.
        protected BusinessObjectsChangedEventHandler GetBusinessObjectsChangedEventHandler(Job job)
        {
            return (BusinessObjectsChangedEventHandler)(this.mBusinessObjectsChangedEvents[job]);
        }

        public void AddBusinessObjectsUpdatedEventHandler(Job job, BusinessObjectsUpdatedEventHandler handler)
        {
            this.mBusinessObjectsUpdatedEvents.AddHandler(job, handler);
            this.mBusinessObjectEventHandlersEnabled[job] = true;
        }

        public void RemoveBusinessObjectsUpdatedEventHandler(Job job, BusinessObjectsUpdatedEventHandler handler)
        {
            this.mBusinessObjectsUpdatedEvents.RemoveHandler(job, handler);
            UpdateBusinessObjectEventHandlersEnabled(job);
        }

        // Safe unboxing of the object property into an actual handler.
        protected BusinessObjectsUpdatedEventHandler GetBusinessObjectsUpdatedEventHandler(Job job)
        {
            return (BusinessObjectsUpdatedEventHandler)(this.mBusinessObjectsUpdatedEvents[job]);
        }

        public void AddBusinessObjectsDeletedEventHandler(Job job, BusinessObjectsDeletedEventHandler handler)
        {
            this.mBusinessObjectsDeletedEvents.AddHandler(job, handler);
            this.mBusinessObjectEventHandlersEnabled[job] = true;
        }

        public void RemoveBusinessObjectsDeletedEventHandler(Job job, BusinessObjectsDeletedEventHandler handler)
        {
            this.mBusinessObjectsDeletedEvents.RemoveHandler(job, handler);
            UpdateBusinessObjectEventHandlersEnabled(job);
        }

        // Safe unboxing of the object property into an actual handler.
        protected BusinessObjectsDeletedEventHandler GetBusinessObjectsDeletedEventHandler(Job job)
        {
            return (BusinessObjectsDeletedEventHandler)(this.mBusinessObjectsDeletedEvents[job]);
        }

        /// <summary>
        /// Can-be-deleted handlers do not touch the enabled flag, and OnBusinessObjectCanBeDeleted
        /// does not consult it either.
        /// </summary>
        public void AddBusinessObjectCanBeDeletedEventHandler(Job job, EventHandler<BusinessObjectCanBeDeletedEventArgs> handler)
        {
            this.mBusinessObjectCanBeDeletedEvents.AddHandler(job, handler);
        }

        public void RemoveBusinessObjectCanBeDeletedEventHandler(Job job, EventHandler<BusinessObjectCanBeDeletedEventArgs> handler)
        {
            this.mBusinessObjectCanBeDeletedEvents.RemoveHandler(job, handler);
        }

        // Safe unboxing of the object property into an actual handler.
        protected EventHandler<BusinessObjectCanBeDeletedEventArgs> GetBusinessObjectCanBeDeletedEventHandler(Job job)
        {
            return (EventHandler<BusinessObjectCanBeDeletedEventArgs>)(this.mBusinessObjectCanBeDeletedEvents[job]);
        }

        /// <summary>
        /// Turns dispatch off for the job until a handler is added or
        /// UpdateBusinessObjectEventHandlersEnabled recomputes the flag.
        /// </summary>
        internal void DisableBusinessObjectEventHandlers(Job job)
        {
            this.mBusinessObjectEventHandlersEnabled[job] = false;
        }

        /// <summary>
        /// The flag is true when any factory-wide created, deleted or updated event has
        /// subscribers, or when any per-job changed, updated, created or deleted handler is still
        /// stored for the job.
        /// </summary>
        internal void UpdateBusinessObjectEventHandlersEnabled(Job job)
        {
            this.mBusinessObjectEventHandlersEnabled[job] =
                (this.BusinessObjectsCreated != null || this.BusinessObjectsDeleted != null || this.BusinessObjectsUpdated != null
                 || this.mBusinessObjectsChangedEvents[job] != null || this.mBusinessObjectsUpdatedEvents[job] != null 
                 || this.mBusinessObjectsCreatedEvents[job] != null || this.mBusinessObjectsDeletedEvents[job] != null);
        }

        /// <summary>
        /// Stored inverted, in mIsRaiseCachedEventsDisabled.
        /// </summary>
        internal void SetRaiseCachedEventsEnabled(bool enabled)
        {
            mIsRaiseCachedEventsDisabled = !enabled;
        }

        /// <summary>
        /// A job with no entry reads as false.
        /// </summary>
        private bool IsBusinessObjectEventHandlersEnabled(Job job)
        {
            return this.mBusinessObjectEventHandlersEnabled.Contains(job) && (bool)this.mBusinessObjectEventHandlersEnabled[job];
        }

        /// <summary>
        /// A column with no ColumnInfo, or one marked cloneable, allows the relation to be cloned.
        /// </summary>
        public virtual bool IsAllowedToCloneRelation(Job job, BusinessObject bo, BusinessObject existingParent, string columnName)
        {
            ColumnInfo columnInfo = GetColumnInfo(columnName);
            return (columnInfo == null || columnInfo.IsCloneable);
        }

        public BusinessObjectRelation[] ParentRelations
        {
            get { return this.mParentRelations; }
        }

        public BusinessObjectRelation[] ChildRelations
        {
            get { return this.mChildRelations; }
        }

        public BusinessObjectRelation GetParentRelation(string relationName)
        {
            return (BusinessObjectRelation)this.mParentRelationsByName[relationName];
        }

        public BusinessObjectRelation GetChildRelation(string relationName)
        {
            return (BusinessObjectRelation)this.mChildRelationsByName[relationName];
        }

        /// <summary>
        /// Used to indicate beginning of a batch mode operation
        /// </summary>
        public void BeginBatchOperation(Job job)
        {
            this.BeginBatchOperation(job, false);
        }

        public void BeginBatchOperation(Job job, bool disableConstraints)
        {
            this.BeginBatchOperation(job, disableConstraints, false);
        }

        /// <summary>
        /// Must run on the business-object thread. Only the outermost call in a nesting opens the
        /// batch: it raises BatchOperationStarting, starts a fresh clone-tracking dictionary when
        /// tracking is on, and calls BeginBatchOperationEx. Inner calls only raise the depth.
        /// </summary>
        public void BeginBatchOperation(Job job, bool disableConstraints, bool ignoreUpdateables)
        {
            if (!IsBusinessObjectThread)
                throw CreateBOThreadException("Attempt to begin batch operation from non-BO thread", job, this, null);

            // BeforeBeginBatchOperation runs on every call, including nested calls and calls
            // ignored while EndBatchOperationEx runs.
            BeforeBeginBatchOperation(job);

            // While EndBatchOperationEx is running for the job, begin calls are not counted, so
            // batches opened and closed inside that hook do not run the finishing steps again.
            bool batchOperationExInProgress = IsBatchOperationExInProgress(job);

            if (!batchOperationExInProgress)
            {
                if (!mBatchOperationDepthsByJob.Contains(job))
                {
                    mBatchOperationDepthsByJob[job] = 1;
                }
                else
                {
                    // The variable is reused here to mean a batch is already open. Example: the
                    // first call sets depth 1 and starts the batch; a second call reads 1, sees an
                    // open batch and stores 2 without starting again.
                    int depth = (int)mBatchOperationDepthsByJob[job];
                    batchOperationExInProgress = (0 < depth);
                    mBatchOperationDepthsByJob[job] = depth + 1;
                }

                // Constraints are recorded as disabled with the value 1, and only if not already
                // recorded. They therefore stay disabled until the outermost batch ends, even when
                // only an inner call asked for it.
                if (disableConstraints && !mBatchConstraintsDisabledDepthsByJob.ContainsKey(job))
                    mBatchConstraintsDisabledDepthsByJob[job] = 1;

                if (!batchOperationExInProgress)
                {
                    // Signal the BusinessObjectManager FIRST before we enter the batch operation
                    // in case the BOM wants to temporarily clear state for that job!
                    if (BatchOperationStarting != null)
                        BatchOperationStarting(job, this);

                    if (this.IsTrackingObjectsClonedInBatch)
                        this.mObjectsClonedInBatch[job] = new Dictionary<BusinessObject, BusinessObject>();

                    BeginBatchOperationEx(job);
                }
            }
        }

        protected virtual void BeginBatchOperationEx(Job job)
        {
        }

        /// <summary>
        /// Used to terminate a batch mode operation
        /// </summary>
        public void EndBatchOperation(Job job)
        {
            // Must run on the business-object thread. Calls made outside a batch, or while
            // EndBatchOperationEx is running, change nothing, though AfterEndBatchOperation still
            // runs.
            if (!IsBusinessObjectThread)
                throw CreateBOThreadException("Attempt to end batch operation from non-BO thread", job, this, null);

            if (IsBatchOperationInProgress(job) && !IsBatchOperationExInProgress(job))
            {
                int depth = (int)mBatchOperationDepthsByJob[job];
                if (0 < depth)
                {
                    bool isLocalOnlyJob = false;

                    // Example: ending at depth 2 stores 1 and skips the finishing steps; ending at
                    // depth 1 stores 0 and runs them.
                    mBatchOperationDepthsByJob[job] = depth - 1;
                    if (depth == 1)
                    {
                        // The result of Add records whether this call put the job into the ending
                        // set, and only in that case does this call take it out again below.
                        isLocalOnlyJob = this.mJobsEndingBatchOperation.Add(job);

                        // Marks the job so that Begin and End calls made from inside
                        // EndBatchOperationEx are ignored. The mark is cleared right after the
                        // hook returns.
                        mBatchOperationExInProgressByJob[job] = true;
                        EndBatchOperationEx(job);
                        mBatchOperationExInProgressByJob[job] = false;

                        // The clone-tracking dictionary lives only as long as the outermost batch.
                        this.mObjectsClonedInBatch.Remove(job);
                    }
                    
                    // The recorded value is always 1, so this matches only when the outermost
                    // batch ends, with depth 1 before the decrement. The unique fast caches are
                    // then rebuilt once, after constraints are back on.
                    if (this.mBatchConstraintsDisabledDepthsByJob.ContainsKey(job) && this.mBatchConstraintsDisabledDepthsByJob[job].Equals(depth))
                    {
                        this.mBatchConstraintsDisabledDepthsByJob.Remove(job);

                        // NOTE: When deleting an extremely large number of business objects/rows with unique constraints disabled,
                        // the unique constraints still need clean up executed after they're reenabled...  If there is a better 
                        // placement for the calls to do this clean-up work then this logic could probably make its way into
                        // Unregsiter logic...
                        RebuildUniqueFastCaches(job);
                    }

                    if (depth == 1)
                    {
                        // The manager is told first, then queued events are raised, then the job
                        // leaves the ending set, and BatchOperationFinished fires last.
                        BusinessObjectManager.Instance.HandleFactoryBatchComplete(job, this);
                        RaiseCachedEvents(job);

                        if (isLocalOnlyJob)
                            this.mJobsEndingBatchOperation.Remove(job);

                        if (BatchOperationFinished != null)
                            BatchOperationFinished(job, this);
                    }
                }
                else
                {
                    LogManager.Log(Level.JobServices, "ERROR: Attempt to end batch operation but no operation was begun at \n" + new Exception().StackTrace);
                }
            }

            // Runs on every call, whether or not the depth changed.
            AfterEndBatchOperation(job);
        }

        /// <summary>
        /// True from the start of the outermost end's finishing steps until the queued events have
        /// been raised.
        /// </summary>
        public bool IsEndBatchOperationInProgress(Job job)
        {
            return this.mJobsEndingBatchOperation.Contains(job);
        }

        protected virtual void EndBatchOperationEx(Job job)
        {
        }

        /// <summary>
        /// A job with no entry reads as false.
        /// </summary>
        public bool IsBatchOperationExInProgress(Job job)
        {
            return this.mBatchOperationExInProgressByJob.Contains(job) && (bool)mBatchOperationExInProgressByJob[job];
        }

        /// <summary>
        /// A job with no depth entry, or with depth 0, is not in a batch.
        /// </summary>
        public bool IsBatchOperationInProgress(Job job)
        {
            bool isBatch = false;

            if (this.mBatchOperationDepthsByJob.Contains(job))
                isBatch = 0 < (int)mBatchOperationDepthsByJob[job];

            return isBatch;
        }

        protected virtual void BeforeBeginBatchOperation(Job job)
        {
        }

        protected virtual void AfterEndBatchOperation(Job job)
        {
        }

        /// <summary>
        /// True from a begin call that asked to disable constraints until the outermost end of that
        /// batch.
        /// </summary>
        public bool IsBatchDisablingContraints(Job job)
        {
            return mBatchConstraintsDisabledDepthsByJob.ContainsKey(job);
        }
        #endregion
    }
}
