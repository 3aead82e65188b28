/*
 * Keeps allocation assignments, which link an allocation source cost item to target cost items,
 * together with the distribution cost items built under each target. Initialize wires the
 * singleton to batch-finished events of related factories and to cost item move and column-change
 * checks. PostJobLoaded hooks per-job change handlers and runs upgrade repairs. The change
 * handlers collect affected sources and pass them to SetAllocationDistributionsDirty. That method
 * rebuilds at once or queues the sources per job in mDirtyAllocations while any related batch
 * runs, and HandleBatchOperationFinished drains the queue. Rebuilds recalculate percentages for
 * every source first, then delete obsolete distributions and recreate the rest through Allocate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using TalvoNix.JobServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.PayItemServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices
{
    /// <summary>
    /// Business object factory responsible for creating, deleting, and maintaining <see cref="AllocationAssignment"/> objects for a particular job.
    /// </summary>
    public partial class AllocationAssignmentFactory : BusinessObjectFactory
    {
        #region Public Static Methods

        /// <summary>
        /// Must run before the factory is used. It registers the prototype object and table name,
        /// then subscribes one handler, HandleBatchOperationFinished, to the batch-finished events
        /// of this factory and four others, so queued dirty sources are rebuilt when any of those
        /// batches ends. Each call adds every subscription again, so a second call would run each
        /// handler twice.
        /// </summary>
        public static void Initialize()
        {
            mInstance.Init(new AllocationAssignment(), "AllocationAssignments");
            mInstance.BatchOperationFinished += new BatchOperationFinishedHandler(mInstance.HandleBatchOperationFinished);

            EmploymentFactory.GetFactory().BatchOperationFinished += new BatchOperationFinishedHandler(mInstance.HandleBatchOperationFinished);
            CostItemAddOnFactory.GetFactory().BatchOperationFinished += new BatchOperationFinishedHandler(mInstance.HandleBatchOperationFinished);
            PayItemFactory.GetFactory().BatchOperationFinished += new BatchOperationFinishedHandler(mInstance.HandleBatchOperationFinished);
            CostItemFactory.GetFactory().BatchOperationFinished += new BatchOperationFinishedHandler(mInstance.HandleBatchOperationFinished);
            // IsMoveAllowed is subscribed on the CostItemFactory type rather than on an instance,
            // unlike the events around it.
            CostItemFactory.IsMoveAllowed += mInstance.HandleCostItemFactoryIsMoveAllowed;
            CostItemFactory.GetFactory().PreProcessDataColumnChanges += mInstance.HandlePreProcessCostItemDataColumnChanges;
            // Job updates are watched for every job, not per job, so HandleJobsUpdated filters out
            // jobs that are not loaded.
            JobFactory.GetFactory().BusinessObjectsUpdated += mInstance.HandleJobsUpdated;
        }

        #endregion

        #region Protected Members

        /// <summary>
        /// No register dialog exists for allocation assignments.
        /// </summary>
        public override System.Type GetRegisterDialogType()
        {
            return null;
        }

        #endregion

        #region Delayed Distribution Update

        /// <summary>
        /// Per-job queue of allocation sources whose distributions need rebuilding.
        /// SetAllocationDistributionsDirty fills it while a related batch runs, and
        /// UpdateAllocationDistributionsCached removes a job's entry before rebuilding it.
        /// </summary>
        private Dictionary<Job, LinkedHashSet<CostItem>> mDirtyAllocations = new Dictionary<Job, LinkedHashSet<CostItem>>();

        #endregion

        #region Construction and Destruction

        /// <summary>
        /// Preference key under which the user's answer to the split-target prompt in
        /// ValidateAllocationAssignment is stored; while a response is stored the prompt is
        /// skipped.
        /// </summary>
        private const string ConfirmSplitAllocationTargetResponseCode = "ConfirmSplitAllocationTarget";

        /// <summary>
        /// Single shared instance; the constructor is private, so GetFactory and the static members
        /// are the only way in.
        /// </summary>
        static readonly AllocationAssignmentFactory mInstance = new AllocationAssignmentFactory();

        private AllocationAssignmentFactory()
        { }

        public static AllocationAssignmentFactory GetFactory()
        {
            return mInstance;
        }

        #endregion

        #region BusinessObjectFactory

        /// <summary>
        /// Suppresses updating allocation distributions during a data transfer, copy, or job upgrade.
        /// </summary>
        public override bool IsDataCopiedToNewJobs
        {
            get { return false; }
        }

        /// <summary>
        /// Finishes the restore and upgrade process on a job.  Allocation distributions are not updated during data transfer, copy, or upgrade
        /// and must be updated after loading a job.
        /// </summary>
        public override void PostJobLoaded(Job job)
        {
            // The base load step runs before the per-job handlers are attached, so changes made
            // while loading never reach HandleCostItemsChanged, HandleEmploymentsChanged or
            // HandleAddOnsChanged.
            base.PostJobLoaded(job);

            // These three subscriptions are removed again in HandleJobClosing; both lists must
            // stay in step or a closed job keeps firing handlers.
            CostItemFactory.GetFactory().AddBusinessObjectsChangedEventHandler(job, HandleCostItemsChanged);
            EmploymentFactory.GetFactory().AddBusinessObjectsChangedEventHandler(job, HandleEmploymentsChanged);
            CostItemAddOnFactory.GetFactory().AddBusinessObjectsChangedEventHandler(job, HandleAddOnsChanged);

            // Calculate allocation percents
            using (new BatchHelper(job, this))
            {
                var assignments = GetBusinessObjects(job);
                foreach (AllocationAssignment assignment in assignments)
                {
                    // Null is passed where UpdateAllocationTargetPercentages passes the full list
                    // of the source's assignments.
                    assignment.CalculatePercentOfTotalCost(null);
                }
            }

            // Read once and reused by all three upgrade steps below; each step also requires the
            // job's original version to be older than its own threshold.
            var isCurrentlyUpgrading = BusinessObjectManager.Instance.IsJobUpgrading(job.Code);



            if (isCurrentlyUpgrading && BidBuildVersion.IsVersionOlder(job.OriginalVersionNumber, "17.0.0.9"))
            {
                 var allUpgradedChildDistributions = CostItemFactory.GetFactory()
                    .GetBusinessObjects(job).OfType<CostItem>()
                    .Where(x => x.IsAllocationDistribution && x.DistributionSourceCostItem.IsAwarded && !x.IsRootAllocationDistribution)
                    .OrderBy(x => x.HiddenSort).ToList();

                if (allUpgradedChildDistributions.Any())
                {
                    // The repairs run in a batch on the employment factory, since they delete
                    // child cost items and reset plugged values.
                    using (new BatchHelper(job, EmploymentFactory.GetFactory()))
                    {
                        foreach (var childDistribution in allUpgradedChildDistributions)
                        {
                            RepairAwardedChildAllocationDistributionForUpgrade(childDistribution);
                        }
                    }
                    // Keep track of all repaired distributions so that we can log them after the job has been ready.
                    mUpgradedAwardedChildAllocationDistributions = allUpgradedChildDistributions.Select(x => x.ReadableWbsCode).ToArray();
                }
            }


            
            if (isCurrentlyUpgrading && BidBuildVersion.IsVersionOlder(job.OriginalVersionNumber, "19.2.0.24"))
            {
                IEnumerable<DependentCostItemBase> allocatedDependents =
                    CostItemFactory.GetFactory().GetDependentCostItems(job).Where(x => x.IsAllocated);
                // ToDictionary throws if one distribution is returned for two dependents, so each
                // distribution must belong to a single dependent.
                Dictionary<CostItem, PayItem> originalPayItemAssignmentByDistribution =
                    allocatedDependents.SelectMany((DependentCostItemBase dependent) => dependent.GetAllocationSourceDistributions())
                    .ToDictionary((CostItem distribution) => distribution, (CostItem distribution) => distribution.PayItem);

                // Adds the sources of indirect-cost distributions that carry a pay item, each
                // source once.
                IEnumerable<CostItem> payItemDistributions = CostItemFactory.GetFactory().GetBusinessObjects(job)
                                                      .OfType<CostItem>().Where(costItem =>
                                                                                costItem.IsAllocationDistribution &&
                                                                                !Guid.Empty.Equals(costItem.PayItemUID) &&
                                                                                !costItem.CostSegment.IsDirectCost).Select(distribution => distribution.AllocationSourceCostItem).Distinct();

                // Union and Distinct drop repeats, and the order comes from CostItem's default
                // comparison.
                List<CostItem> allocatedCostItemsToMarkDirty = allocatedDependents.Union(payItemDistributions).Distinct().OrderBy(x => x).ToList();
                // With no related batch running, the rebuild happens inside this call, and the
                // comparison below sees the new pay items. If a batch is running the rebuild is
                // only queued, and the comparison sees the pay items unchanged, so nothing is
                // reported.
                SetAllocationDistributionsDirty(allocatedCostItemsToMarkDirty);

                ShowAllocationDistributionPayItemAssignmentChangedOnUpgrade(job, originalPayItemAssignmentByDistribution);
            }

            if (isCurrentlyUpgrading && BidBuildVersion.IsVersionOlder(job.OriginalVersionNumber, "21.10.0.1"))
            {
                List<CostItem> allocatedCostItemsToMarkDirty = CostItemFactory.GetFactory().GetBusinessObjects(job)
                                                                    .OfType<CostItem>().Where(costItem =>
                                                                                costItem.IsAllocationDistribution &&
                                                                                !Guid.Empty.Equals(costItem.PayItemUID) &&
                                                                                costItem.CostSegmentUID != costItem.AllocationSourceCostItem.CostSegmentUID)
                                                                    .Select(distribution => distribution.AllocationSourceCostItem)
                                                                    .Distinct().ToList();
                SetAllocationDistributionsDirty(allocatedCostItemsToMarkDirty);
            }
        }

        /// <summary>
        /// Lists every distribution whose pay item differs from the one recorded before the
        /// rebuild. It reports them once, in one of three ways chosen by the UI state: a log entry,
        /// an upgrade message, or an error dialog.
        /// </summary>
        private void ShowAllocationDistributionPayItemAssignmentChangedOnUpgrade(Job job, Dictionary<CostItem, PayItem> originalPayItemAssignmentByDistribution)
        {
            StringBuilder reversedDistributions = new StringBuilder();

            foreach (KeyValuePair<CostItem, PayItem> originalPayItemAssignment in originalPayItemAssignmentByDistribution)
            {
                // PayItem values are compared by reference; either side may be null, which the ?.
                // accesses below allow for.
                if (originalPayItemAssignment.Key.PayItem != originalPayItemAssignment.Value)
                {
                    reversedDistributions.AppendLine(string.Format(UIContent.WarningUpgradedPayItemAssignmentDistributionsDetail, originalPayItemAssignment.Key,
                                                                  UIContent.ReadableNamePayItem,
                                                                  originalPayItemAssignment.Value?.PositionCode, originalPayItemAssignment.Key.PayItem?.PositionCode));
                }
            }

            // With no changed assignments nothing is shown or logged.
            if (reversedDistributions.Length == 0) return;

            try
            {
                // Without user interaction the text goes to the log. When job upgrade
                // confirmations are suppressed it joins the job's upgrade messages. Otherwise a
                // dialog is shown.
                if (!UIHelper.IsUserInteractionAllowed)
                {
                    LogManager.Log(Level.Important, UIContent.WarningUpgradedPayItemAssignmentDistributions);
                    LogManager.Log(Level.Important, reversedDistributions.ToString());
                }
                else if (JobFactory.GetFactory().SuppressJobUpgradeConfirmation)
                {
                    JobFactory.GetFactory().AddUpgradeMessage(UIContent.WarningUpgradedPayItemAssignmentDistributions, reversedDistributions.ToString());
                }
                else
                {
                    ErrorHandler.Instance.ShowError(UIContent.Attention, UIContent.WarningUpgradedPayItemAssignmentDistributions,
                                                    reversedDistributions.ToString());
                }
            }
            catch (Exception e)
            {
                // A failure while reporting is logged with the job code and swallowed, so
                // PostJobLoaded still completes.
                LogManager.Log(Level.Important,
                                             "Error displaying upgraded allocation distribution pay item assignments for job '{0}':{1}{2}",
                                             job.Code, Environment.NewLine, e);
            }
        }

        public override string ToString()
        {
            return "Cost Item Allocation Assignment";
        }

        #endregion

        #region Upgrade Messaging

        string[] mUpgradedAwardedChildAllocationDistributions;

        /// <summary>
        /// Gets the list of ReadableWbsCode of the upgraded awarded child allocation distributions.
        /// </summary>
        internal string[] GetUpgradedAwardedChildAllocationDistributions()
        {
            // Read-and-clear: a second call returns null until another upgrade repair fills the
            // field again.
            string[] result = this.mUpgradedAwardedChildAllocationDistributions;
            this.mUpgradedAwardedChildAllocationDistributions = null;
            return result;
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Removes the event handlers hooked on before a job is closed.
        /// </summary>
        /// <param name="job">The job closing.</param>
        public override void HandleJobClosing(Job job)
        {
            // Undoes the three per-job subscriptions made in PostJobLoaded before the base class
            // finishes closing the job.
            EmploymentFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(job, HandleEmploymentsChanged);
            CostItemFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(job, HandleCostItemsChanged);
            CostItemAddOnFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(job, HandleAddOnsChanged);

            base.HandleJobClosing(job);
        }

        /// <summary>
        /// Prepares a job for tracking.
        /// </summary>
        /// <param name="job">The job to be tracked.</param>
        /// <returns>True if the job can be tracked, false if the job is prohibited from tracking.</returns>
        public bool CanActivateJobTracking(Job job)
        {
            // Tracking is allowed outright only when no cost item in the job has
            // IsAllocationEnabled set.
            var canTrack = CostItemFactory.GetFactory().GetBusinessObjectsCount(job, "IsAllocationEnabled", true) == 0;
            if (!canTrack)
            {
                // Breaking the links is the default, and it is what happens when no user can be
                // asked.
                var breakLink = true;

                // Without user interaction, tracking always proceeds and every link is broken.
                if (!UIHelper.IsUserInteractionAllowed)
                {
                    canTrack = true;
                }
                else
                {
                    using (var promptForm = new AllocationActivateJobTrackingPromptForm())
                    {
                        // Any result other than Cancel accepts, and the form's choice picks
                        // between breaking links and unallocating.
                        if (DialogResult.Cancel != promptForm.ShowDialog())
                        {
                            canTrack = true;
                            breakLink = promptForm.IsBreakAllocationLinkSelected;
                        }
                    }
                }

                // If the user cancelled, nothing is requested and false is returned.
                if (canTrack)
                {
                    using (new WaitCursor())
                    {
                        if (breakLink)
                        {
                            // This overload covers the whole job; BreakAllocationLink loads every
                            // allocation-enabled cost item when it receives no list.
                            RequestBreakAllocationLink(job);
                        }
                        else
                        {
                            RequestUnallocate(job);
                        }
                    }
                }
            }

            return canTrack;
        }

        /// <summary>
        /// Updates allocation distributions when valid <see cref="CostItemAddOn"/> modifications occur.
        /// </summary>
        /// <param name="e">The event args that contain details of the modification.</param>
        void HandleAddOnsChanged(BusinessObjectsChangedEventArgs e)
        {
            // Skipped while distributions are being rebuilt, so the rebuild does not re-mark its
            // own changes. Also skipped while the job is not ready, unless it is upgrading.
            if (IsIgnoringDirtyAllocationDistributions(e.Job))
            {
                return;
            }

            // Created and deleted add-ons always count. Updated ones count only if some column
            // other than LastChanged or LastChangedBy changed. Each counted add-on gives its
            // parent item, which is kept if allocated. For example, an update that only touches
            // LastChangedBy adds nothing.
            List<CostItem> allocatedCostItems = e.CreatedArgsList.OfType<BusinessObjectEventArgs>()
                .Concat(e.DeletedArgsList.OfType<BusinessObjectEventArgs>())
                .Concat(e.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Where(x => x.ColumnNames.OfType<string>().Any(columnName => columnName != "LastChanged" && columnName != "LastChangedBy")).OfType<BusinessObjectEventArgs>())
                .Select(boArgs => ((CostItemAddOn)boArgs.AffectedBusinessObject).ParentItem)
                .Distinct()
                .Where(affectedCostItem => affectedCostItem.IsAllocated)
                .Cast<CostItem>().ToList();

            // The parent items themselves are marked here, whereas the employment and cost item
            // handlers mark the level-one parent.
            SetAllocationDistributionsDirty(allocatedCostItems);
        }

        /// <summary>
        /// Updates allocation distributions when valid <see cref="Employment"/> modifications occur.
        /// </summary>
        /// <param name="e">The event args that contain details of the modification.</param>
        void HandleEmploymentsChanged(BusinessObjectsChangedEventArgs e)
        {
            if (IsIgnoringDirtyAllocationDistributions(e.Job))
            {
                return;
            }

            // Same filtering as for add-ons. Each employment's cost item is kept only if allocated
            // and is then replaced by its level-one parent cost item, so several employments under
            // one source mark that source once.
            List<CostItem> allocationSources = e.CreatedArgsList.OfType<BusinessObjectEventArgs>()
                .Concat(e.DeletedArgsList.OfType<BusinessObjectEventArgs>())
                .Concat(e.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Where(x => x.ColumnNames.OfType<string>().Any(columnName => columnName != "LastChanged" && columnName != "LastChangedBy")).OfType<BusinessObjectEventArgs>())
                .Select(boArgs => ((Employment)boArgs.AffectedBusinessObject).CostItem)
                .Distinct()
                .Where(affectedCostItem => affectedCostItem.IsAllocated)
                .Select(allocatedCostItem => allocatedCostItem.GetLevelOneParentCostItem())
                .Distinct().ToList();

            SetAllocationDistributionsDirty(allocationSources);
        }

        /// <summary>
        /// Updates allocation distributions when valid <see cref="CostItem"/> modifications occur.
        /// </summary>
        /// <param name="e">The event args that contain details of the modification.</param>
        void HandleCostItemsChanged(BusinessObjectsChangedEventArgs e)
        {
            if (IsIgnoringDirtyAllocationDistributions(e.Job))
            {
                return;
            }

            // Created or deleted allocated items mark their level-one parent. Parents that are
            // null or already deleted are dropped, since deleting a subtree can report a parent
            // that is itself going away.
            LinkedHashSet<CostItem> allocationSources = new LinkedHashSet<CostItem>(e.CreatedArgsList.OfType<BusinessObjectEventArgs>()
                                     .Concat(e.DeletedArgsList.OfType<BusinessObjectEventArgs>())
                                     .Select(boArgs => (CostItem)boArgs.AffectedBusinessObject)
                                     .Where(affectedCostItem => affectedCostItem.IsAllocated)
                                     .Select(allocatedCostItem => allocatedCostItem.GetLevelOneParentCostItem())
                                     .Where(allocatedCostItem => allocatedCostItem != null && !allocatedCostItem.IsDeleted)
                                     .Distinct()
                                     .ToList());

            // Updates that change only LastChanged, LastChangedBy or IsVisible are ignored; for
            // the others the item is marked at most once.
            foreach (BusinessObjectUpdatedEventArgs updatedArgs in e.UpdatedArgsList)
            {
                if (updatedArgs.ColumnNames.OfType<string>().Any(columnName => columnName != "LastChanged" && columnName != "LastChangedBy" && columnName != "IsVisible"))
                {
                    CostItem affectedCostItem = (CostItem)updatedArgs.AffectedBusinessObject;

                    if (!allocationSources.Contains(affectedCostItem))
                    {
                        // A change to IsAllocationEnabled marks the item itself, whether it was
                        // turned on or off. When it is no longer allocated,
                        // DeleteObsoleteDistributions removes all its distributions.
                        if (updatedArgs.Contains("IsAllocationEnabled"))
                        {
                            allocationSources.Add(affectedCostItem);
                        }
                        else if (affectedCostItem.IsAllocationEnabled || affectedCostItem.IsAllocated)
                        {
                            // An enabled source marks itself; an allocated item below a source
                            // marks its level-one parent.
                            allocationSources.Add(affectedCostItem.IsAllocationEnabled ? affectedCostItem : affectedCostItem.GetLevelOneParentCostItem());
                        }
                        else
                        {
                            // Any other item may be an allocation target, so each source it is
                            // assigned to is checked for whether this change affects it.
                            foreach (AllocationAssignment allocationAssignment in affectedCostItem.GetAllocationTargetAssignments())
                            {
                                CostItem allocationSource = allocationAssignment.AllocationSource;
                                // Suspension and cost source changes always affect the source. A
                                // pay item change matters only when the source inherits its pay
                                // item from the target, as SetCommonDistributionProperties does.
                                if (updatedArgs.Contains("IsSuspended") || updatedArgs.Contains("CostSourceUID") || (updatedArgs.Contains("PayItemUID") && allocationSource.IsAllocationPayItemInherited))
                                {
                                    allocationSources.Add(allocationSource);
                                }
                                else if (allocationSource.IsAllocated && allocationSource.IsAllocationTypeProportionately &&
                                    !string.IsNullOrEmpty(allocationSource.AllocationProportionField))
                                {
                                    // A proportional source is marked when its proportion field
                                    // itself changed. It is also marked when that field is not a
                                    // database column, since then it cannot be seen in the changed
                                    // column list.
                                    if (updatedArgs.Contains(allocationSource.AllocationProportionField) || !CostItemFactory.GetFactory().GetColumnInfo(allocationSource.AllocationProportionField).IsDatabaseColumn)
                                    {
                                        allocationSources.Add(allocationSource);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            SetAllocationDistributionsDirty(allocationSources);
        }

        /// <summary>
        /// Updates allocation distributions when <see cref="Job.PayItemLocked"/> property changes.
        /// </summary>
        /// <param name="e">The event args that contain details of the modification.</param>
        void HandleJobsUpdated(BusinessObjectsUpdatedEventArgs e)
        {
            // When a loaded job's PayItemLocked changes, every allocated item is marked, because
            // SetCommonDistributionProperties writes distribution pay items only while the job is
            // unlocked.
            foreach (BusinessObjectUpdatedEventArgs updateEventArg in e.UpdatedArgsList)
            {
                Job affectedJob = (Job)updateEventArg.UpdatedObject;
                if (affectedJob.IsLoaded && updateEventArg.IsChanged("PayItemLocked"))
                {
                    List<CostItem> allocatedCostItems = CostItemFactory.GetFactory().GetBusinessObjects(affectedJob, "IsAllocated", true).OfType<CostItem>().ToList();
                    SetAllocationDistributionsDirty(allocatedCostItems);
                }
            }
        }

        #endregion

        #region Instantiation

        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            // Assignments need a source and a target, so the only way to create one is
            // CreateAllocationAssignment.
            throw new NotSupportedException("AllocationAssignments should never be created as 'default' bo's");
        }

        public AllocationAssignment CreateAllocationAssignment(Job job, CostItem allocationSource, CostItem allocationTarget)
        {
            // The create command carries the job, source and target until the base factory asks it
            // for the new object.
            return (AllocationAssignment)CreateBusinessObject(job, new CreateCommand(job, allocationSource, allocationTarget), new GetCommand());
        }

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            // Builds an assignment from stored column values when a job is loaded.
            return new AllocationAssignment(job, columnValues, this);
        }

        protected class GetCommand : GetBusinessObjectCommand
        { }

        /// <summary>
        /// Holds the constructor arguments for one new assignment; NewBusinessObject passes them to
        /// AllocationAssignment along with this factory.
        /// </summary>
        protected class CreateCommand : CreateBusinessObjectCommand
        {
            private Job mJob;
            private CostItem mAllocationSource;
            private CostItem mAllocationTarget;

            public CreateCommand(Job job, CostItem allocationSource, CostItem allocationTarget)
            {
                mJob = job;
                mAllocationSource = allocationSource;
                mAllocationTarget = allocationTarget;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new AllocationAssignment(mJob, mAllocationSource, mAllocationTarget, (AllocationAssignmentFactory)factory);
            }

            public override bool IsAlwaysCreateNew
            {
                get { return true; }
            }
        }

        #endregion

        #region Get

        public AllocationAssignment GetAllocationAssignment(Job job, System.Guid UID)
        {
            return (AllocationAssignment) GetBusinessObject(job, UID);
        }

        /// <summary>
        /// Loads the source's assignments and returns the first one whose target UID matches, or
        /// null if none matches. No uniqueness of source-target pairs is enforced here.
        /// </summary>
        public AllocationAssignment GetAllocationAssignment(Job job, CostItem allocationSource, CostItem allocationTarget)
        {
            var assignments = GetBusinessObjects(job, "SourceCostItemUID", allocationSource.UID);

            foreach (AllocationAssignment assignment in assignments)
            {
                if (assignment.TargetCostItemUID == allocationTarget.UID)
                {
                    return assignment;
                }
            }

            return null;
        }

        public List<AllocationAssignment> GetAllocationAssignmentsBySource(CostItem allocationSource)
        {
            return GetBusinessObjects(allocationSource.JobAttachedTo, "SourceCostItemUID", allocationSource.UID).OfType<AllocationAssignment>().ToList();
        }

        public List<AllocationAssignment> GetAllocationAssignmentsByTarget(CostItem allocationTarget)
        {
            return GetBusinessObjects(allocationTarget.JobAttachedTo, "TargetCostItemUID", allocationTarget.UID).OfType<AllocationAssignment>().ToList();
        }

        /// <summary>
        /// Counts rather than loading the assignments; true when the item is the target of at least
        /// one source.
        /// </summary>
        public bool IsAllocationTarget(CostItem allocationTarget)
        {
            return GetBusinessObjectsCount(allocationTarget.JobAttachedTo, "TargetCostItemUID", allocationTarget.UID) > 0;
        }

        public bool GetIsAssigned(Job job, CostItem allocationSource, CostItem allocationTarget)
        {
            return GetAllocationAssignment(job, allocationSource, allocationTarget) != null;
        }

        #endregion

        #region Public methods.

        /// <summary>
        /// Assigns or removes an allocation target for the specified <see cref="AllocationAssignment"/>.
        /// </summary>
        /// <param name="job">The job to which the <see cref="CostItem"/>s belong.</param>
        /// <param name="allocationSource">The source <see cref="CostItem"/> of the allocation assignment.</param>
        /// <param name="allocationTarget">The target <see cref="CostItem"/> of the allocation assignment.</param>
        /// <param name="isAssigned">
        /// <c>true</c> if the specified <paramref name="allocationSource"/> is to have the specified <paramref name="allocationTarget"/>; otherwise, <c>false</c>.
        /// </param>
        public IRequest RequestSetIsAssigned(Job job, CostItem allocationSource, CostItem allocationTarget, bool isAssigned)
        {
            // Validation runs before queuing, so a rejected assignment returns null and no request
            // is made; callers must allow for null. SetIsAssigned repeats the check when the
            // request runs.
            if (isAssigned && !ValidateAllocationAssignment(allocationSource, allocationTarget))
            {
                return null;
            }

            // Predefined-on-top sources are named by description, others by WBS code; the same
            // naming is used for the undo request in SetIsAssigned.
            var requestName = string.Format("Set Allocation Target '{0}' on Allocation Source '{1}'",
                allocationTarget.WbsCode, (allocationSource.IsPredefinedOnTop ? allocationSource.Description : allocationSource.WbsCode));
            
            // The method name and trailing arguments match the private SetIsAssigned(job, source,
            // target, isAssigned) overload.
            return (IRequest)BusinessObjectRequestManager.RequestWork(new[] { job }, this, "SetIsAssigned", requestName, job, allocationSource, allocationTarget, isAssigned);
        }

        public void RequestUnallocate(Job job)
        {
            BusinessObjectRequestManager.RequestWork(new[] { job }, this, "Unallocate", "Unallocate All Cost Allocation Links for Job Tracking", job);
        }

        public void RequestBreakAllocationLink(Job job)
        {
            // The cost item list argument is typed but empty, so BreakAllocationLink treats it as
            // every allocation-enabled item in the job.
            BusinessObjectRequestManager.RequestWork(new[] { job }, this, "BreakAllocationLink", "Break All Cost Allocation Links for Job Tracking", job, typeof(ArrayList));
        }

        public void RequestBreakAllocationLink(Job job, ArrayList costItems)
        {
            // costItems must not be null here because Count is read. A list of one uses that
            // item's name; any other count, zero included, reads "multiple Cost Items".
            var requestName = string.Format("Break Cost Allocation Link on {0}",
                                            costItems.Count == 1 ? costItems[0].ToString() : "multiple Cost Items");

            BusinessObjectRequestManager.RequestWork(new[] { job }, this, "BreakAllocationLink", requestName, job, costItems);
        }

        #endregion

        #region Event Handling

        void HandleCostItemFactoryIsMoveAllowed(object sender, IsMoveAllowedEventArgs e)
        {
            // A move is refused only when some moved item has proportional allocation targets
            // below it and some destination parent has one above it. The message is the same-leg
            // error used for proportional allocation.
            if (e.Children.OfType<CostItem>().Any(x => x.HasProportionalAllocationTargetChildrenRecursive))
            {
                if (e.Parents.OfType<CostItem>().Any(x => x.HasProportionalAllocationTargetParentRecursive))
                {
                    e.AddErrorMessage(UIContent.CostItemAllocation_ErrorProportionalSameLeg);
                    e.IsAllowed = false;
                }
            }
        }

        /// <summary>
        /// Checks proposed changes to one column across many cost items before they apply. Setting
        /// e.Cancel and breaking stops the whole change. The four flags ensure each confirmation is
        /// asked at most once per call, and after the first acceptance later items pass without
        /// asking.
        /// </summary>
        void HandlePreProcessCostItemDataColumnChanges(Job job, string columnName, ArrayList columnChangeInfos, CancelEventArgs e)
        {
            var isPayItemConfirmedOrDenied = false;
            var isProportionalAllocationRollupConfirmedOrDenied = false;
            var isUnitCostAllocationConfirmedOrDenied = false;
            var isSuspendChangedConfirmedOrDenied = false;
            foreach (ColumnChangeInfo columnChangeInfo in columnChangeInfos)
            {
                var proposedValue = columnChangeInfo.mProposedValue;

                var costItem = CostItemFactory.GetFactory().GetCostItem(job, columnChangeInfo.mBusinessObjectUID);

                // Changes for UIDs that are not cost items in this job are ignored.
                if (costItem != null)
                {
                    if (columnName == "IsAllocationEnabled")
                    {
                        // Only turning allocation on is validated. Dialogs are shown only off the
                        // business object thread; on that thread invalid targets are tolerated,
                        // and a failure in the basic checks still cancels silently.
                        if (true.Equals(proposedValue))
                        {
                            var validation = new AllocationAssignmentsValidationResult(costItem);
                            if (validation.Validate(!IsBusinessObjectThread))
                            {
                                continue;
                            }

                            e.Cancel = true;
                            break;
                        }
                    }

                    if (columnName == "PayItemUID")
                    {
                        // Assigning a non-empty pay item to an allocation-enabled item needs
                        // confirmation, asked once. Clearing the pay item or changing it on other
                        // items is never questioned.
                        if (!Guid.Empty.Equals(proposedValue) && costItem.IsAllocationEnabled)
                        {
                            if (isPayItemConfirmedOrDenied)
                            {
                                continue;
                            }
                            isPayItemConfirmedOrDenied = true;

                            if (BusinessObjectManager.Instance.GetConfirmationFromUser(UIContent.CostItemPromptAssignPayItemToAllocationItem, costItem))
                            {
                                continue;
                            }

                            e.Cancel = true;
                            break;
                        }
                    }

                    if (columnName == "IsAllocationTypeProportionately")
                    {
                        if (true.Equals(proposedValue))
                        {
                            // Switching to proportional allocation checks this source's targets
                            // against every other proportional target in the job for same-leg
                            // conflicts.
                            var validation = ValidateProportionalAllocationSource(costItem);
                            if (!validation)
                            {
                                e.Cancel = true;
                                break;
                            }
                        }
                    }

                    // Applying allocation by proportionately allocation rollup must validate the existing allocation targets and
                    //   changes must be accepted by the user if the hours or percent are to be overwritten.
                    if (columnName == "AllocationProportionField" || (columnName == "IsAllocationTypeProportionately" && true.Equals(proposedValue)))
                    {
                        // For a proportion field change the proposed value is checked; when
                        // proportional allocation is switched on, the item's current field is
                        // checked instead.
                        var proportionalField = columnName == "AllocationProportionField" ? proposedValue as string : costItem.AllocationProportionField;
                        if (!ValidateProportionalAllocationSourceForTargetRollups(costItem, proportionalField))
                        {
                            e.Cancel = true;
                            break;
                        }

                        if (isProportionalAllocationRollupConfirmedOrDenied)
                        {
                            continue;
                        }

                        // The overwrite prompt appears only if some existing assignment has a
                        // non-zero percent; with all percents zero nothing is asked and the flag
                        // stays unset. Only an answer of No cancels.
                        if (GetAllocationAssignmentsBySource(costItem).Any(x => !BusinessObject.IsZero(x.PercentOfQuantity)))
                        {
                            isProportionalAllocationRollupConfirmedOrDenied = true;
                            if (Utility.MessageBoxShow(UIContent.CostItemAllocation_PromptOverwriteAllocationPercent, UIContent.Attention, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.No)
                            {
                                continue;
                            }

                            e.Cancel = true;
                            break;
                        }
                    }

                    if (columnName == "IsAllocationTypeUnitCost")
                    {
                        if (true.Equals(proposedValue))
                        {
                            // Unit cost allocation is refused outright, with no prompt, on an item
                            // whose quantity driver is a roll-up.
                            if (costItem.QuantityDriver.IsRollUp)
                            {
                                Utility.MessageBoxShow(UIContent.CostItemAllocation_ErrorUnitCostWithRollUp, UIContent.Attention);
                                e.Cancel = true;
                                break;
                            }

                            // OK to change the unit cost type, except for if this is a roll-up quantity driver.
                            if (isUnitCostAllocationConfirmedOrDenied)
                            {
                                continue;
                            }
                            isUnitCostAllocationConfirmedOrDenied = true;

                            // A stored response for this prompt code skips the question and
                            // accepts the change.
                            var hiddenAllocationPromptUserResponses = UserPreferences.GetUserResponse(CostItem.PromptAllocateByUnitCostResponseCode);
                            if ((hiddenAllocationPromptUserResponses != null && hiddenAllocationPromptUserResponses.Length > 0) || BusinessObjectManager.Instance.GetConfirmationFromUser(CostItem.PromptAllocateByUnitCostResponseCode, UIContent.CostItemAllocation_PromptAllocateByUnitPrice, costItem, false, true))
                            {
                                continue;
                            }

                            e.Cancel = true;
                            break;
                        }
                    }

                    if (columnName == "QuantityDriverUID" && (proposedValue is Guid))
                    {
                        var proposedQuantityDriverUID = (Guid)proposedValue;
                        var quantityDriver = QuantityDriverFactory.GetFactory().GetQuantityDriver(job, proposedQuantityDriverUID);
                        // Only roll-up drivers are checked, and a UID not found as a quantity
                        // driver counts as not a roll-up.
                        if (quantityDriver?.IsRollUp ?? false)
                        {
                            // Cannot set a roll-up quantity driver on an allocated cost item with unit cost allocation.
                            if (costItem.IsAllocated)
                            {
                                // The unit cost rule is read from the level-one source, whether
                                // the edited item is that source or an item below it.
                                var topLevelCostItem = (costItem.IsLevelOne ? costItem : costItem.GetLevelOneParentCostItem());
                                if (topLevelCostItem != null && topLevelCostItem.IsAllocationEnabled && topLevelCostItem.IsAllocationTypeUnitCost)
                                {
                                    Utility.MessageBoxShow(UIContent.CostItemAllocation_ErrorRollUpWithUnitCost, UIContent.Attention);
                                    e.Cancel = true;
                                    break;
                                }
                            }

                            // Cannot set a roll-up quantity driver on an allocated cost item target that is proportional to the 
                            //   allocation source takeoff quantity.
                            if (costItem.IsAllocationTarget)
                            {
                                // Only the first source targeting this item is checked, and it
                                // must be proportional, enabled and proportioned by
                                // TakeOffQuantity for the change to be refused.
                                var allocationSource = GetFactory().GetAllocationAssignmentsByTarget(costItem)
                                                                        .Select(t => t.AllocationSource)
                                                                        .FirstOrDefault();

                                if (allocationSource != null && allocationSource.IsAllocationTypeProportionately && allocationSource.IsAllocationEnabled &&
                                    allocationSource.AllocationProportionField == "TakeOffQuantity")
                                {
                                    Utility.MessageBoxShow(UIContent.CostItemAllocation_ErrorAllocationTargetRollUp, UIContent.Attention);
                                    e.Cancel = true;
                                    break;
                                }
                            }
                        }
                    }

                    if (columnName == "IsSuspendedByUser")
                    {
                        // Suspending an item that has allocation targets anywhere below it asks
                        // once, unless a response for this prompt is stored. Un-suspending is
                        // never checked.
                        if (true.Equals(proposedValue) && !isSuspendChangedConfirmedOrDenied && costItem.HasAllocationTargetsRecursive)
                        {
                            isSuspendChangedConfirmedOrDenied = true;
                            var hiddenAllocationPromptUserResponses = UserPreferences.GetUserResponse(CostItem.PromptSuspendAllocationTargetResponseCode);
                            if ((hiddenAllocationPromptUserResponses == null || hiddenAllocationPromptUserResponses.Length == 0) && !BusinessObjectManager.Instance.GetConfirmationFromUser(CostItem.PromptSuspendAllocationTargetResponseCode, UIContent.CostItemPromptSuspendAllocationTarget, costItem, false, true))
                            {
                                e.Cancel = true;
                                break;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        #region Helper methods.

        /// <summary>
        /// Checks run in order and stop at the first failure. Targets that enable allocation
        /// themselves or are distributions fail silently; the other failures show an error through
        /// ShowValidationError. A leaf target that holds employments or adjustments, or cannot take
        /// a subordinate, must be splittable, because PrepareAllocationTarget splits it when
        /// allocating.
        /// </summary>
        private bool ValidateAllocationAssignment(CostItem allocationSource, CostItem allocationTarget)
        {
            // Validate allocation target against source.
            if (allocationTarget.IsAllocationEnabledRecursive)
            {
                return false;
            }

            if (allocationTarget.IsAllocationDistribution)
            {
                return false;
            }

            if (allocationTarget.HasOriginalBudget)
            {
                ShowValidationError(string.Format(UIContent.CostItemAllocation_ErrorAllocationTargetOriginalBudgetExists, CustomTitlesManager.OriginalBudgetTitle));
                return false;
            }

            // Validate the target is a lowest-level child.
            if (!allocationTarget.HasChildren)
            {
                // if this is the lowest level item, it may be split automatically if there are no dependents.
                if (allocationTarget.HasEmployments || allocationTarget.HasAdjustmentValues || allocationTarget.HasAdjustmentValuesBilling || !allocationTarget.CanInsertSubordinate)
                {
                    if (!allocationTarget.CanSplit)
                    {
                        ShowValidationError(UIContent.CostItemAllocation_ErrorAssignCannotSplit);
                        return false;
                    }

                    // Additional split target validation
                    if (UIHelper.IsUserInteractionAllowed && !GuiThreadInvoker.InvokeRequired && UserPreferences.GetUserResponse(ConfirmSplitAllocationTargetResponseCode).Length == 0)
                    {
                        if (!BusinessObjectManager.Instance.GetConfirmationFromUser(ConfirmSplitAllocationTargetResponseCode, UIContent.CostItemAllocation_PromptIncludeTerminal, allocationTarget, true, true))
                        {
                            return false;
                        }
                    }
                }
            }
            else if (!allocationTarget.CanInsertSubordinate)
            {
                ShowValidationError(UIContent.CostItemAllocation_ErrorAssignCannotInsertAnotherSubordinate);
                return false;
            }

            // Proportional sources also run the same-leg and roll-up checks for this one target.
            if (allocationSource.IsAllocationTypeProportionately)
            {
                if (!ValidateProportionalAllocationTarget(allocationSource, allocationTarget))
                {
                    return false;
                }
            }

            return true;
        }

        private void ShowValidationError(string error)
        {
            ShowValidationError(error, null);
        }

        private void ShowValidationError(string error, string detail)
        {
            // Errors are not shown off the GUI thread, without user interaction, or while an undo
            // request runs; the caller still gets false, so in those cases the rejection is
            // silent.
            if (GuiThreadInvoker.InvokeRequired ||
                !UIHelper.IsUserInteractionAllowed ||
                BusinessObjectRequestProcessor.IsCurrentRequestUndoRequest)
            { return; }

            ErrorHandler.Instance.ShowError(string.Format("{0}.  {1}", UIContent.OperationProhibited, error), detail);
        }

        /// <summary>
        /// Lazy query over every assignment whose source is both proportional and
        /// allocation-enabled. Each enumeration re-reads the factory.
        /// </summary>
        private static IEnumerable<AllocationAssignment> GetAllProportionalAllocationAssignments(Job job)
        {
            return mInstance.GetBusinessObjects(job).OfType<AllocationAssignment>()
                .Where(x => x.AllocationSource.IsAllocationTypeProportionately && x.AllocationSource.IsAllocationEnabled);

        }

        /// <summary>
        /// Compares the WBS codes of targets held by other proportional sources with this source's
        /// own targets for same-leg conflicts. If none are found, it also checks that no target has
        /// a roll-up driver when the proportion field is TakeOffQuantity.
        /// </summary>
        internal bool ValidateProportionalAllocationSource(CostItem allocationSource)
        {
            var existingTargets = GetAllProportionalAllocationAssignments(allocationSource.JobAttachedTo)
                .Where(x => x.AllocationSource != allocationSource)
                .Select(x => x.AllocationTarget.WbsCode).Distinct().ToList();

            var proposedTargets = GetAllocationAssignmentsBySource(allocationSource).Select(x => x.AllocationTarget.WbsCode).ToList();

            var validation = ValidateProportionalAllocation(existingTargets, proposedTargets);
            if (validation)
            {
                // Check the allocation proportional field.  allocations with multiple allocation targets can not
                //  allocated to rolled up quantity drivers
                validation = ValidateProportionalAllocationSourceForTargetRollups(allocationSource, allocationSource.AllocationProportionField);
            }

            return validation;
        }

        private bool ValidateProportionalAllocationSourceForTargetRollups(CostItem allocationSource, string proposedProportionField)
        {
            // Only proportioning by TakeOffQuantity conflicts with roll-up quantity drivers on
            // targets; any other field passes.
            if (proposedProportionField == "TakeOffQuantity")
            {
                if (GetAllocationAssignmentsBySource(allocationSource).Any(a => a.AllocationTarget.QuantityDriver.IsRollUp))
                {
                    Utility.MessageBoxShow(UIContent.CostItemAllocation_ErrorAllocationTargetRollUp, UIContent.Attention);
                    return false;
                }
            }

            return true;
        }

        private bool ValidateProportionalAllocationTarget(CostItem allocationSource, CostItem allocationTarget)
        {
            // The existing list may already contain this target's code. Equal codes never
            // conflict, so re-adding an existing target is not rejected on that ground.
            var existingTargets = GetAllProportionalAllocationAssignments(allocationTarget.JobAttachedTo)
                .Select(x => x.AllocationTarget.WbsCode).Distinct().ToList();

            var proposedTargets = new List<string> { allocationTarget.WbsCode };

            var validation = ValidateProportionalAllocation(existingTargets, proposedTargets);

            if (validation && allocationSource.AllocationProportionField == "TakeOffQuantity" && allocationTarget.QuantityDriver.IsRollUp)
            {
                Utility.MessageBoxShow(UIContent.CostItemAllocation_ErrorAllocationTargetRollUp, UIContent.Attention);
                validation = false;
            }

            return validation;
        }

        /// <summary>
        /// True when no conflicting codes are found; the error is always shown when there are
        /// conflicts.
        /// </summary>
        private bool ValidateProportionalAllocation(List<string> existingTargetWbsCodes, List<string> proposedTargetWbsCodes)
        {
            return !ValidateProportionalAllocation(existingTargetWbsCodes, proposedTargetWbsCodes, true).Any();
        }

        private string[] ValidateProportionalAllocation(List<string> existingTargetWbsCodes, List<string> proposedTargetWbsCodes, bool showValidationError)
        {
            // An existing code is invalid when some different proposed code is on the same leg per
            // CostItem.IsSameLeg. Proposed codes are also checked against each other, and
            // identical codes never count as conflicting. Results are distinct and sorted, so the
            // error detail lists each code once in order.
            var invalidTargetWbsCodes = existingTargetWbsCodes.Where(x => proposedTargetWbsCodes.Any(y => x != y && CostItem.IsSameLeg(x, y)))
                .Union(proposedTargetWbsCodes.Where(x => proposedTargetWbsCodes.Any(y => x != y && CostItem.IsSameLeg(x, y))))
                .Distinct().OrderBy(x => x).ToArray();

            if (showValidationError && invalidTargetWbsCodes.Any())
            {
                ShowValidationError(UIContent.CostItemAllocation_ErrorProportionalSameLeg, string.Join(Environment.NewLine, invalidTargetWbsCodes));
            }

            return invalidTargetWbsCodes;
        }

        /// <summary>
        /// Turns allocation off on every enabled item in one batch across this, cost item and
        /// employment factories. Unlike BreakAllocationLink, it neither clears distribution
        /// properties nor suspends the sources.
        /// </summary>
        private void Unallocate(Job job)
        {
            var allocatedCostItems = CostItemFactory.GetFactory().GetBusinessObjects(job, "IsAllocationEnabled", true).OfType<CostItem>().ToList();
            using (new BatchHelper(job, this, CostItemFactory.GetFactory(), EmploymentFactory.GetFactory()))
            {
                foreach (var costItem in allocatedCostItems)
                {
                    costItem.IsAllocationEnabled = false;
                }
            }
        }

        private void BreakAllocationLink(Job job, ArrayList costItems)
        {
            // A null list means every allocation-enabled cost item in the job.
            if (costItems == null)
            {
                costItems = CostItemFactory.GetFactory().GetBusinessObjects(job, "IsAllocationEnabled", true);
            }

            // Items that are not allocation-enabled are dropped from a supplied list.
            var allocatedCostItems = costItems.OfType<CostItem>().Where(x => x.IsAllocationEnabled).ToList();
            using (new BatchHelper(job, this, CostItemFactory.GetFactory(), EmploymentFactory.GetFactory()))
            {
                foreach (var costItem in allocatedCostItems)
                {
                    // The core distribution properties of each distribution are cleared before the
                    // source is disabled, since the distributions are found through the source.
                    foreach (var distribution in costItem.GetAllocationSourceDistributions())
                    {
                        CostItem.ClearCoreDistributionProperties(distribution, true);
                    }

                    costItem.IsAllocationEnabled = false;
                    // The former source is suspended by the user after its links are broken.
                    costItem.IsSuspendedByUser = true;
                }
            }
        }

        private IRequest SetIsAssigned(Job job, CostItem allocationSource, CostItem allocationTarget, bool isAssigned)
        {
            // NaN and null mean leave the percent and quantity at their defaults on a new
            // assignment.
            return SetIsAssigned(job, allocationSource, allocationTarget, isAssigned, double.NaN, null);
        }

        /// <summary>
        /// Validation repeats when the request runs. Unassigning deletes the assignment and returns
        /// an undo that recreates it; assigning creates it and returns an undo that removes it.
        /// When the state already matches, nothing changes and null is returned.
        /// </summary>
        private IRequest SetIsAssigned(Job job, CostItem allocationSource, CostItem allocationTarget, bool isAssigned, double allocationPercent, Quantity allocationQuantity)
        {
            if (isAssigned && !ValidateAllocationAssignment(allocationSource, allocationTarget))
            {
                return null;
            }

            IRequest undoRequest = null;
            using (new BatchHelper(job, this, CostItemFactory.GetFactory(), EmploymentFactory.GetFactory()))
            {
                var allocationAssignment = GetAllocationAssignment(job, allocationSource, allocationTarget);

                if (!isAssigned && allocationAssignment != null)
                {
                    undoRequest = GetDeleteAssignmentUndoRequest(allocationAssignment);
                    allocationAssignment.Delete();
                }
                else if (isAssigned && allocationAssignment == null)
                {
                    allocationAssignment = CreateAllocationAssignment(job, allocationSource, allocationTarget);

                    // NaN never equals itself with ==, so double.NaN.Equals is used, which does
                    // treat NaN as equal to NaN.
                    if (!double.NaN.Equals(allocationPercent))
                    {
                        allocationAssignment.PercentOfQuantity = allocationPercent;
                    }

                    if (allocationQuantity != null)
                    {
                        allocationAssignment.AllocationQuantity = allocationQuantity;
                    }

                    var undoRequestName = string.Format("Set Allocation Target '{0}' on Allocation Source '{1}'",
                                                        allocationTarget.WbsCode,
                                                        (allocationSource.IsPredefinedOnTop ? allocationSource.Description : allocationSource.WbsCode));
                    // The undo request calls this method with isAssigned false, so undoing the
                    // assignment deletes it.
                    undoRequest = BusinessObjectRequestManager.CreateWorkRequest(new[] { job }, new[] { job }, this, "SetIsAssigned", false, false, false, false, undoRequestName, job, allocationSource, allocationTarget, false, double.NaN, typeof(Quantity));
                }
            }

            return undoRequest;
        }

        internal IRequest GetDeleteAssignmentUndoRequest(AllocationAssignment assignment)
        {
            var job = assignment.JobAttachedTo;
            var allocationSource = assignment.AllocationSource;
            var allocationTarget = assignment.AllocationTarget;
            // The percent is kept only for percentage allocation and the quantity only for
            // quantity or unit cost allocation. For other types the recreated assignment gets NaN
            // and no quantity, leaving those values to be recalculated.
            var percentOfQuantity = allocationSource.IsAllocationTypePercentage ? assignment.PercentOfQuantity : double.NaN;
            var quantity = allocationSource.IsAllocationTypeQuantity || allocationSource.IsAllocationTypeUnitCost ? assignment.AllocationQuantity : (object)typeof(Quantity);

            return BusinessObjectRequestManager.CreateWorkRequest(new[] { job }, new[] { job }, this, "SetIsAssigned", false, false, false, false, "Set Allocation Target", job, allocationSource, allocationTarget, true, percentOfQuantity, quantity);
        }

        #endregion

        #region Allocation Distributions

        internal void SetAllocationDistributionsDirty(CostItem allocationSource)
        {
            SetAllocationDistributionsDirty(new[] { allocationSource });
        }

        internal void SetAllocationDistributionsDirty(ICollection<CostItem> allocationSources)
        {
            // Marking is ignored while a rebuild runs, so changes made by the rebuild do not queue
            // the same sources again.
            if (mIsUpdatingAllocationDistributions) return;

            if (!allocationSources.Any()) return;
            // Null, deleted and deleting sources are dropped. If none remain, nothing happens.
            allocationSources = allocationSources.Where(x => x != null && !x.IsDeleted && !x.IsDeleting).ToList();
            if (!allocationSources.Any()) return;

            // The job is taken from the first source, so every source in one call must belong to
            // the same job.
            var job = allocationSources.First().JobAttachedTo;
            // With no related batch running, the rebuild runs now; otherwise the sources join the
            // job's queue and are rebuilt when the last related batch finishes.
            if (!IsRelatedBatchInProgress(job))
            {
                UpdateAllocationDistributions(job, allocationSources);
                return;
            }

            LinkedHashSet<CostItem> dirtyAllocations;
            if (!mDirtyAllocations.TryGetValue(job, out dirtyAllocations))
            {
                dirtyAllocations = new LinkedHashSet<CostItem>();
                mDirtyAllocations.Add(job, dirtyAllocations);
            }

            foreach (var allocationSource in allocationSources)
            {
                dirtyAllocations.Add(allocationSource);
            }
        }

        /// <summary>
        /// True only while UpdateAllocationDistributions runs; reset in its finally block.
        /// </summary>
        bool mIsUpdatingAllocationDistributions;

        bool IsIgnoringDirtyAllocationDistributions(Job job)
        {
            // Upgrading jobs are not ignored even before they are ready, so the upgrade steps in
            // PostJobLoaded can trigger rebuilds.
            return mIsUpdatingAllocationDistributions ||
                (!job.IsJobReady && !BusinessObjectManager.Instance.IsJobUpgrading(job.Code));
        }

        void HandleBatchOperationFinished(Job job, BusinessObjectFactory factory)
        {
            // The same handler serves all five factories, so whichever batch ends last triggers
            // the rebuild.
            UpdateAllocationDistributionsCached(job);
        }

        bool IsRelatedBatchInProgress(Job job)
        {
            // A batch of either kind on any of the five factories delays rebuilding, including the
            // rebuild's own batch on this factory.
            return IsBatchOperationInProgress(job) ||
                IsBatchOperationExInProgress(job) ||
                CostItemFactory.GetFactory().IsBatchOperationInProgress(job) ||
                CostItemFactory.GetFactory().IsBatchOperationExInProgress(job) ||
                EmploymentFactory.GetFactory().IsBatchOperationInProgress(job) ||
                EmploymentFactory.GetFactory().IsBatchOperationExInProgress(job) ||
                CostItemAddOnFactory.GetFactory().IsBatchOperationInProgress(job) ||
                CostItemAddOnFactory.GetFactory().IsBatchOperationExInProgress(job) ||
                PayItemFactory.GetFactory().IsBatchOperationInProgress(job) ||
                PayItemFactory.GetFactory().IsBatchOperationExInProgress(job);
        }

        void UpdateAllocationDistributionsCached(Job job)
        {
            // While any related batch is still running the queue is kept. The entry is removed
            // before rebuilding, so sources lost to an exception during the rebuild are not queued
            // again.
            if (IsRelatedBatchInProgress(job)) return;

            LinkedHashSet<CostItem> dirtyAllocationSources;
            if (!mDirtyAllocations.TryGetValue(job, out dirtyAllocationSources)) return;
            mDirtyAllocations.Remove(job);

            UpdateAllocationDistributions(job, dirtyAllocationSources);
        }

        void UpdateAllocationDistributions(Job job, IEnumerable<CostItem> allocationSources)
        {
            try
            {
                // Set before the batch begins and cleared in finally, so change events raised by
                // the rebuild are ignored even if it throws.
                mIsUpdatingAllocationDistributions = true;

                // Ignore all factories but allocation assignments, cost items, and employments
                using (var batchHelper = new BatchHelper(job, true, this, CostItemFactory.GetFactory(), EmploymentFactory.GetFactory()))
                {
                    // Cost item constraints are disabled for the rebuild's batch, and the batch is
                    // started explicitly after that.
                    batchHelper.DisableConstraints(CostItemFactory.GetFactory());
                    batchHelper.BeginBatchOperation();

                    // First, update allocation percents
                    foreach (var allocationSource in allocationSources)
                    {
                        // Every source's percentages are settled before any distribution is
                        // touched, so the second pass works from updated assignments. The
                        // assignments are fetched again for that pass.
                        UpdateAllocationTargetPercentages(allocationSource, allocationSource.GetAllocationSourceAssignments());
                    }

                    // Next, incrementally update allocation distributions
                    foreach (var allocationSource in allocationSources)
                    {
                        // Obsolete distributions are removed before Allocate recreates or updates
                        // the current ones.
                        DeleteObsoleteDistributions(allocationSource);
                        UpdateAllocationDistributions(allocationSource, allocationSource.GetAllocationSourceAssignments());
                    }
                }
            }
            finally
            {
                mIsUpdatingAllocationDistributions = false;
            }
        }

        void UpdateAllocationTargetPercentages(CostItem allocationSource, List<AllocationAssignment> targetAssignments)
        {
            // Validation performed in HandlePreProcessCostItemDataColumnChanges().
            if (allocationSource.IsAllocationTypeProportionately)
            {
                foreach (AllocationAssignment targetAssignment in targetAssignments)
                {
                    targetAssignment.SetDefaultQuantity();
                }
            }
            else if (allocationSource.IsAllocationTypePercentage)
            {
                targetAssignments.ForEach(x => x.CalculateAllocationQuantity());
            }
            else
            {
                targetAssignments.ForEach(x => x.CalculateAllocationPercent());
            }

            // Must be done in a separate operation because Take-off quantity or drivers may have changed.
            targetAssignments.ForEach(x => x.CalculatePercentOfTotalCost(targetAssignments));
        }

        void UpdateAllocationDistributions(CostItem allocationSource, List<AllocationAssignment> targetAssignments)
        {
            // Non-allocated sources get no distributions; DeleteObsoleteDistributions has already
            // deleted theirs.
            if (!allocationSource.IsAllocated) return;

            foreach (AllocationAssignment targetAssignment in targetAssignments)
            {
                Allocate(targetAssignment);
            }
        }

        void DeleteObsoleteDistributions(CostItem allocationSource)
        {
            var distributions = allocationSource.GetAllocationSourceDistributions();

            // A source that is no longer allocated loses every distribution.
            if (!allocationSource.IsAllocated)
            {
                distributions.ForEach(x => x.Delete(allocationSource, true));
                return;
            }

            foreach (CostItem distribution in distributions)
            {
                var sourceCostItem = distribution.DistributionSourceCostItem;
                var targetCostItem = distribution.AllocationTargetCostItem;
                // A distribution is kept only if it still has a source and target, and its source
                // is the allocation source itself. For a detail cost source, an item under the
                // same level-one parent is also accepted. For example, a distribution copied from
                // a child of the source survives only when the source's cost source is detail.
                if (sourceCostItem == null || targetCostItem == null || ((sourceCostItem != allocationSource) && (!allocationSource.CostSource.IsDetail || sourceCostItem.GetLevelOneParentCostItem() != allocationSource)))
                {
                    distribution.Delete(this, true);
                }
            }
        }

        #endregion

        #region Allocation Processing

        private void Allocate(AllocationAssignment targetAssignment)
        {
            // A zero allocation quantity removes the assignment's distributions and creates
            // nothing.
            if (BusinessObject.IsZero(targetAssignment.AllocationQuantity))
            {
                foreach (CostItem distribution in targetAssignment.GetDistributions())
                {
                    distribution.Delete(this, true);
                }

                return;
            }

            CostItem allocationSource = targetAssignment.AllocationSource;
            CostItem allocationTarget = targetAssignment.AllocationTarget;

            // If the target needs splitting but cannot be split, allocation for this assignment is
            // skipped and its existing distributions stay as they are.
            if (!PrepareAllocationTarget(allocationTarget))
            {
                return;
            }

            // Dependent sources are handled first, then awarded ones; all others copy the source,
            // with children only when its cost source is detail.
            if (allocationSource is DependentCostItem)
            {
                CreateDependentDistribution(targetAssignment);
            }
            else if (allocationSource.IsAwarded)
            {
                CreateQuoteDistribution(targetAssignment);
            }
            else
            {
                CreateNormalDistribution(targetAssignment, allocationSource.CostSource.IsDetail);
            }
        }

        private bool PrepareAllocationTarget(CostItem allocationTarget)
        {
            // Only leaf targets are checked. A leaf holding employments or adjustments, or unable
            // to take a subordinate, is split with SplitCostItem so the distribution can be placed
            // under it. This matches the check in ValidateAllocationAssignment.
            if (allocationTarget.Children.Count == 0)
            {
                if (allocationTarget.HasEmployments || allocationTarget.HasAdjustmentValues || allocationTarget.HasAdjustmentValuesBilling || !allocationTarget.CanInsertSubordinate)
                {
                    if (!allocationTarget.CanSplit) { return false; }
                    CostItemFactory.GetFactory().SplitCostItem(allocationTarget, 1);
                }
            }

            return true;
        }

        private CostItem CreateNormalDistribution(AllocationAssignment targetAssignment, bool includeChildren)
        {
            var allocationSource = targetAssignment.AllocationSource;
            // The source is copied under the target, then every distribution of the assignment is
            // scaled from its own distribution source.
            var dupedSource = allocationSource.CopyToAllocationTarget(targetAssignment, includeChildren);

            IEnumerable<CostItem> targets = targetAssignment.GetDistributions().OrderBy(x => x.HiddenSort);

            foreach (var target in targets)
            {
                // Distributions already deleted, for example by the copy, are skipped.
                if (target.IsDeleted) continue;

                SetCommonDistributionProperties(allocationSource, targetAssignment.AllocationTarget, target);

                // Quantities scale by the quantity percent, while hours, amounts, plugs and
                // employments scale by the share of total cost. For example, PercentOfQuantity 25
                // on a source takeoff of 80 gives a takeoff of 20.
                var propValue = targetAssignment.PercentOfQuantity / 100;
                var totalCostProp = targetAssignment.PercentOfTotalCost / 100;
                var allocationSourceDistributionSource = target.DistributionSourceCostItem;
                
                target.SetTakeOffQuantity(new Quantity(target, allocationSourceDistributionSource.TakeOffQuantity * propValue), true, true, false, true, false);

                // The secondary quantity is scaled only when non-zero.
                if (!BusinessObject.IsZero(target.SecondaryQuantity.Value))
                {
                    target.SecondaryQuantity = target.SecondaryQuantity * propValue;
                }

                target.Hours = allocationSourceDistributionSource.Hours * totalCostProp;

                if (allocationSourceDistributionSource.HasLeafAdjustmentValues)
                {
                    var valueIsPercents = allocationSourceDistributionSource.GetAdjustmentIsPercents();
                    var values = allocationSourceDistributionSource.GetAdjustmentAmounts();

                    foreach (var i in CostCategoryManager.ChildCostCategoryIndices)
                    {
                        // Only fixed-amount adjustments are scaled; percentage adjustments are
                        // left as copied.
                        if (!valueIsPercents[i])
                        {
                            target.SetAdjustmentAmount(i, values[i] * totalCostProp);
                        }
                    }
                }

                if (allocationSourceDistributionSource.HasLeafAdjustmentValuesBilling)
                {
                    var valueIsPercents = allocationSourceDistributionSource.GetAdjustmentIsPercentsBilling();
                    var values = allocationSourceDistributionSource.GetAdjustmentAmountsBilling();

                    foreach (var i in CostCategoryManager.ChildCostCategoryIndices)
                    {
                        if (!valueIsPercents[i])
                        {
                            target.SetAdjustmentAmountBilling(i, values[i] * totalCostProp);
                        }
                    }
                }

                if (allocationSourceDistributionSource.CostItemPlug != null)
                {
                    // Plug values scale by the cost share times the ratio of source takeoff to
                    // distribution takeoff. For example, a 50 percent share, a source takeoff of
                    // 100 and a distribution takeoff of 25 give 0.5 * 4 = 2, when GetGoodValue
                    // passes the ratio through.
                    var marker = totalCostProp * GetGoodValue(allocationSourceDistributionSource.TakeOffQuantity.Value / target.TakeOffQuantity.Value);
                    var plugValues = allocationSourceDistributionSource.CostItemPlug.GetPlugValues();
                    for (var i = 0; i < plugValues.Length; i++)
                    {
                        plugValues[i] *= marker;
                    }

                    target.SetPluggedValues(plugValues);

                    // Awarded sources keep their billing driver with a zero value. Markup amount
                    // and rate drivers are scaled by the same factor, and other drivers are left
                    // as copied.
                    if (allocationSourceDistributionSource.IsAwarded)
                    {
                        target.CostItemPlug.SetBillingInfo((BillingInfoDrivers)allocationSourceDistributionSource.CostItemPlug.BillingInfoDriver, 0.0);
                    }
                    else if (allocationSourceDistributionSource.CostItemPlug.BillingInfoDriver == (int)BillingInfoDrivers.MarkupAmount)
                    {
                        target.CostItemPlug.SetBillingInfo(BillingInfoDrivers.MarkupAmount, allocationSourceDistributionSource.CostItemPlug.BillingRateMarkup * marker);
                    }
                    else if (allocationSourceDistributionSource.CostItemPlug.BillingInfoDriver == (int)BillingInfoDrivers.Rate)
                    {
                        target.CostItemPlug.SetBillingInfo(BillingInfoDrivers.Rate, allocationSourceDistributionSource.CostItemPlug.BillingRate * marker);
                    }
                }
                
                // Duration-driven employments are left alone. Hourly ones take the source
                // employment's actual hours times the cost share; the others take its quantity
                // less waste times the cost share.
                foreach (var employment in target.Employments.OfType<ResourceEmployment>().ToList())
                {
                    if (!employment.CostDriver.IsDuration)
                    {
                        var assignedEmployment = EmploymentFactory.GetFactory().GetEmployment(allocationSourceDistributionSource.JobAttachedTo, employment.DistributionSourceEmploymentUID);

                        if (employment.IsHourly)
                        {
                            employment.ActualWorkHours = assignedEmployment.ActualWorkHours * totalCostProp;
                        }
                        else
                        {
                            employment.QuantityLessWaste = new Quantity(employment, assignedEmployment.QuantityLessWaste * totalCostProp);
                        }
                    }
                }
                
                // Awarded distributions lose their children and are reset to quoted values scaled
                // by the same factor, with the job's plug cost source.
                if (allocationSourceDistributionSource.IsAwarded)
                {
                    foreach (var childCostItem in target.ChildCostItems)
                    {
                        childCostItem.Delete(target, true);
                    }

                    var marker = totalCostProp * GetGoodValue(allocationSourceDistributionSource.TakeOffQuantity.Value / target.TakeOffQuantity.Value);
                    var toValues = allocationSourceDistributionSource.GetQuotedValues(marker);
                    target.SetPluggedValues(toValues, false);
                    target.CostSource = CostSourceFactory.GetFactory().GetPlugCostSource(target.JobAttachedTo);
                }
            }

            return dupedSource;
        }

        private void SetCommonDistributionProperties(CostItem allocationSource, CostItem allocationTarget, CostItem distribution)
        {
            var distributionSource = distribution.DistributionSourceCostItem;

            // Pay items are written only while the job's pay items are unlocked; an inherited pay
            // item comes from the target, otherwise from the distribution source.
            if (!distribution.JobAttachedTo.PayItemLocked)
            {
                if (allocationSource.IsAllocationPayItemInherited)
                {
                    distribution.PayItemUID = allocationTarget.PayItemUID;
                }
                else
                {
                    distribution.PayItemUID = distributionSource.PayItemUID;
                }
            }

            // A roll-up quantity driver is replaced with the job's fixed quantity driver; any
            // other driver is copied as is.
            distribution.QuantityDriverUID = distributionSource.QuantityDriver.IsRollUp ? QuantityDriverFactory.GetFactory().GetFixedQuantityDriver(distribution.JobAttachedTo).UID : distributionSource.QuantityDriverUID;
            distribution.CostSegmentUID = distributionSource.CostSegmentUID;
        }
        private void RepairAwardedChildAllocationDistributionForUpgrade(CostItem distribution)
        {
            // Delete any existing children to repair a BidBuild bug -- this should be done by the update distribution step,
            //   but the bug causes the deletion fail.
            var allChildrenCanBeDeleted = false;
            // All children are checked first, and the first VerifyCanBeDeleted failure stops the
            // check. Children are deleted only if all can be, so a partial deletion never happens.
            try
            {
                foreach (var childDistribution in distribution.ChildCostItems)
                {
                    childDistribution.VerifyCanBeDeleted();
                }

                allChildrenCanBeDeleted = true;
            }
            catch (BusinessObjectDeleteException)
            {
            }

            if (allChildrenCanBeDeleted)
            {
                foreach (var childCostItem in distribution.ChildCostItems)
                {
                    childCostItem.Delete(distribution, true);
                }
            }

            // The assignment is the first one on the distribution's target whose source UID
            // matches the distribution's allocation source.
            var targetAssignment = GetFactory().GetAllocationAssignmentsByTarget(distribution.AllocationTargetCostItem).FirstOrDefault(x => x.SourceCostItemUID == distribution.AllocationSourceCostItemUID);
            var allocationSourceDistributionSource = distribution.DistributionSourceCostItem;
            // Same scaling as for awarded distributions in CreateNormalDistribution: the cost
            // share times the source-to-distribution takeoff ratio.
            var marker = (targetAssignment.PercentOfTotalCost / 100) * GetGoodValue(allocationSourceDistributionSource.TakeOffQuantity.Value / distribution.TakeOffQuantity.Value);
            var toValues = allocationSourceDistributionSource.GetQuotedValues(marker);
            distribution.SetPluggedValues(toValues, false);
            distribution.CostSource = CostSourceFactory.GetFactory().GetPlugCostSource(distribution.JobAttachedTo);
        }

        private void CreateQuoteDistribution(AllocationAssignment targetAssignment)
        {
            // The source is copied without children, then its plugged values are replaced by
            // quoted values scaled by the cost share times the ratio of stored takeoff values.
            var asSource = CreateNormalDistribution(targetAssignment, false);

            var marker = (targetAssignment.PercentOfTotalCost / 100) * GetGoodValue(targetAssignment.AllocationSource.TakeOffQuantity.StoredValue / asSource.TakeOffQuantity.StoredValue);
            var toValues = targetAssignment.AllocationSource.GetQuotedValues(marker);
            asSource.SetPluggedValues(toValues, false);
            asSource.CostSource = CostSourceFactory.GetFactory().GetPlugCostSource(asSource.JobAttachedTo);
        }

        private void CreateDependentDistribution(AllocationAssignment targetAssignment)
        {
            // The reproduction settings are cloned and restored in finally.
            // CurrentAllocationAssignment is set for the duration, so both are back to their prior
            // state even if an exception is thrown.
            CostItemFactory.ReproductionInfo originalSettings = CostItemFactory.GetFactory().SavedReproductionInfo.Clone();
            try
            {
                CostItem.CurrentAllocationAssignment = targetAssignment;
                CostItemFactory.GetFactory().SavedReproductionInfo.KeepAll();
                CostItemFactory.GetFactory().SavedReproductionInfo.IsInProgress = true;

                var costItem = (DependentCostItem)targetAssignment.AllocationSource;
                // An existing distribution is found by distribution source UID and target UID; if
                // none exists, a subordinate is created under the target and given the core
                // distribution properties.
                var asTargetCostItem = CostItemFactory.GetFactory().GetBusinessObjects(costItem.JobAttachedTo, "DistributionSourceCostItemUID", costItem.UID).OfType<CostItem>().FirstOrDefault(x => x.AllocationTargetCostItemUID == targetAssignment.TargetCostItemUID);

                if (asTargetCostItem == null)
                {
                    asTargetCostItem = CostItemFactory.GetFactory().CreateSubordinate(targetAssignment.AllocationTarget);
                    CostItem.SetCoreDistributionProperties(targetAssignment, costItem.UID, asTargetCostItem);
                }

                asTargetCostItem.Code = costItem.Code;
                asTargetCostItem.Description = costItem.Description;
                asTargetCostItem.UnitOfMeasureUID = costItem.UnitOfMeasureUID;
                asTargetCostItem.CurrencyUID = costItem.CurrencyUID;
                asTargetCostItem.DefaultAccountUID = costItem.DefaultAccountUID;
                asTargetCostItem.DefaultCostCurveUID = costItem.DefaultCostCurveUID;
                asTargetCostItem.AlternateUID = costItem.AlternateUID;
                asTargetCostItem.IsSuspendedByUser = costItem.IsSuspendedByUser;
                asTargetCostItem.Notes = costItem.Notes;
                asTargetCostItem.SetUserTagsBasedOnAnotherCostItem(costItem);
                asTargetCostItem.SetUserDefinedBasedOnAnotherCostItem(costItem);
                asTargetCostItem.SetDefaultPropertiesBasedOnAnotherCostItem(costItem);
                asTargetCostItem.CopyWbsDetailFromAnotherCostItem(costItem);

                SetCommonDistributionProperties(costItem, targetAssignment.AllocationTarget, asTargetCostItem);

                var marker = targetAssignment.PercentOfQuantity / 100;

                // The takeoff is the dependent's takeoff times the quantity percent.
                asTargetCostItem.SetTakeOffQuantity(new Quantity(asTargetCostItem, costItem.TakeOffQuantity * marker), true, true, false, true, false);

                var healthyEmployments = new HashSet<Guid>(costItem.AddOns.OfType<CostItemAddOn>().Select(addOn => addOn.UID));
                // Employments whose source add-on no longer exists are deleted. Because
                // HashSet.Remove succeeds only once per UID, a second employment copied from the
                // same add-on is deleted too.
                foreach (var employment in asTargetCostItem.Employments.OfType<Employment>().Where(x => !healthyEmployments.Remove(x.DistributionSourceEmploymentUID)).ToList())
                {
                    employment.Delete(asTargetCostItem, true);
                }

                // Per-unit share of the add-on costs. For example, a 40 percent share on a takeoff
                // of 8 gives 0.05. An add-on total of 1000 then becomes a unit cost of 50, which
                // over a quantity of 8 is 400.
                var totalCostProp = GetGoodValue(targetAssignment.PercentOfTotalCost / 100 / asTargetCostItem.TakeOffQuantity.Value);
                foreach (CostItemAddOn addOn in costItem.AddOns)
                {
                    // Each add-on gets one resource employment, matched by
                    // DistributionSourceEmploymentUID and created when missing.
                    var employment = asTargetCostItem.Employments.OfType<ResourceEmployment>().FirstOrDefault(x => x.DistributionSourceEmploymentUID == addOn.UID);
                    if (employment == null)
                    {
                        employment = EmploymentFactory.GetFactory().CreateEmployment(asTargetCostItem.JobAttachedTo, addOn.Description, asTargetCostItem);
                        employment.DistributionSourceEmploymentUID = addOn.UID;
                    }

                    employment.Quantity = new Quantity(employment, asTargetCostItem.Quantity);
                    employment.Description = addOn.Description;
                    employment.AccountUID = addOn.AccountUID;
                    employment.CostCurveUID = addOn.CostCurveUID;
                    employment.UserTag1UID = addOn.UserTag1UID;
                    employment.UserTag2UID = addOn.UserTag2UID;
                    employment.UserTag3UID = addOn.UserTag3UID;

                    var unitCosts = addOn.GetTotalCosts();
                    for (var j = 0; j < unitCosts.Length; j++)
                    {
                        unitCosts[j] *= totalCostProp;
                    }
                    employment.SetUnitCosts(1, unitCosts);

                    // Billing uses the add-on's billing total scaled by the same per-unit share,
                    // set as a rate.
                    var billingAmount = addOn.TotalCostBilling * totalCostProp;
                    employment.SetBillingInfo(1, BillingInfoDrivers.Rate, billingAmount);
                }
            }
            finally
            {
                CostItemFactory.GetFactory().SavedReproductionInfo.SetFromOther(originalSettings);
                // Cleared in finally, so cost item code running after this reproduction never sees
                // the assignment.
                CostItem.CurrentAllocationAssignment = null;
            }            
        }
        #endregion

        #region Validation Result

        /// <summary>
        /// Validates an allocation source and its allocation targets before allocation is enabled.
        /// </summary>
        internal class AllocationAssignmentsValidationResult
        {
            /// <summary>
            /// Holds the source under validation and the invalid targets found by Validate.
            /// </summary>
            public CostItem AllocationSource { get; private set; }

            /// <summary>
            /// Null until Validate passes the basic source checks; it stays null after an early
            /// failure.
            /// </summary>
            public List<AllocationAssignment> InvalidTargets { get; private set; }

            public AllocationAssignmentsValidationResult(CostItem allocationSource)
            {
                AllocationSource = allocationSource;
            }

            /// <summary>
            /// Basic source checks fail first, with a message only when prompting. The invalid
            /// target groups are collected next. Without prompting, Validate returns true even if
            /// InvalidTargets is non-empty. When prompting, it returns true only if there are no
            /// invalid targets or the user answers Yes.
            /// </summary>
            public bool Validate(bool promptAcceptErrors)
            {
                // A source that cannot allocate fails with no message.
                if (!AllocationSource.CanAllocate)
                {
                    return false;
                }

                if (AllocationSource.JobAttachedTo.IsJobTrackingActive)
                {
                    if (promptAcceptErrors)
                    {
                        Utility.MessageBoxShow(UIContent.CostItemAllocation_ErrorAllocateJobTracking, UIContent.Attention);
                    }
                    return false;
                }

                if (AllocationSource.HasOriginalBudget)
                {
                    if (promptAcceptErrors)
                    {
                        Utility.MessageBoxShow(string.Format(UIContent.CostItemAllocation_ErrorAllocateOriginalBudgetExists, CustomTitlesManager.OriginalBudgetTitle), UIContent.Attention);
                    }
                    return false;
                }

                if (AllocationSource.HasAllocationTargetsRecursive)
                {
                    if (promptAcceptErrors)
                    {
                        Utility.MessageBoxShow(UIContent.CostItemAllocation_ErrorAllocateTarget, UIContent.Attention);
                    }
                    return false;
                }

                if (AllocationSource.HasAssignedPayItemsRecursive)
                {
                    if (promptAcceptErrors)
                    {
                        Utility.MessageBoxShow(UIContent.CostItemAllocation_ErrorAllocatePayItemAssigned, UIContent.Attention);
                    }
                    return false;
                }

                if (AllocationSource.HasRolledUpItemsRecursive && AllocationSource.IsAllocationTypeUnitCost)
                {
                    if (promptAcceptErrors)
                    {
                        Utility.MessageBoxShow(UIContent.CostItemAllocation_ErrorUnitCostWithRollUp, UIContent.Attention);
                    }
                    return false;
                }

                var assignments = AllocationSource.GetAllocationSourceAssignments();

                var originalBudgetTargets = assignments.Where(x => x.AllocationTarget.HasOriginalBudget).ToList();
                var allocationSourceTargets = assignments.Where(x => x.AllocationTarget.IsAllocationEnabled).ToList();
                var childTargets = assignments.Where(x => AllocationSource.IsParentOf(x.AllocationTarget)).ToList();
                var cannotSplitTargets = assignments.Where(x => !x.AllocationTarget.HasChildren && !x.AllocationTarget.CanSplit).ToList();
                var cannotInsertTargets = assignments.Where(x => x.AllocationTarget.HasChildren && !x.AllocationTarget.CanInsertSubordinate).ToList();
                var rollUpTargets = assignments.Where(x => x.AllocationTarget.QuantityDriver.IsRollUp).ToList();
                var sameLegTargets = new List<AllocationAssignment>();

                // The source's own assignments are added because
                // GetAllProportionalAllocationAssignments requires IsAllocationEnabled, which is
                // only being proposed for this source.
                if (AllocationSource.IsAllocationTypeProportionately)
                {
                    var allProportionalAllocationTargets = GetAllProportionalAllocationAssignments(AllocationSource.JobAttachedTo)
                        .Union(AllocationSource.GetAllocationSourceAssignments()).ToList();

                    sameLegTargets = assignments.Where(x => allProportionalAllocationTargets.Any(y =>
                        x.AllocationTarget != y.AllocationTarget && x.AllocationTarget.IsSameLeg(y.AllocationTarget))).ToList();
                }

                // Union compares the assignment objects, so a target in several groups appears
                // once; each group still lists it in the message.
                InvalidTargets = originalBudgetTargets
                    .Union(allocationSourceTargets)
                    .Union(childTargets)
                    .Union(cannotSplitTargets)
                    .Union(cannotInsertTargets)
                    .Union(rollUpTargets)
                    .Union(sameLegTargets)
                    .Distinct().ToList();

                if (!promptAcceptErrors || InvalidTargets.Count == 0)
                {
                    return true;
                }

                var message = new StringBuilder();
                message.AppendLine(UIContent.CostItemAllocation_ErrorInvalidAllocationTargets);
                message.AppendLine();
                AppendErrorSection(message, originalBudgetTargets, string.Format(UIContent.CostItemAllocation_ErrorAllocationTargetOriginalBudgetExists, CustomTitlesManager.OriginalBudgetTitle));
                AppendErrorSection(message, allocationSourceTargets, UIContent.CostItemAllocation_ErrorAssignAllocationSource);
                AppendErrorSection(message, childTargets, UIContent.CostItemAllocation_ErrorAssignChild);
                AppendErrorSection(message, cannotSplitTargets, UIContent.CostItemAllocation_ErrorAssignCannotSplit);
                AppendErrorSection(message, cannotInsertTargets, UIContent.CostItemAllocation_ErrorAssignCannotInsertAnotherSubordinate);
                AppendErrorSection(message, sameLegTargets, UIContent.CostItemAllocation_ErrorProportionalSameLeg);
                AppendErrorSection(message, rollUpTargets, UIContent.CostItemAllocation_ErrorAllocationTargetRollUp);
                // The message ends with the cannot-undo prompt, and only Yes lets allocation be
                // enabled.
                message.Append(UIContent.CannotUndoPromptToContinue);

                return DialogResult.Yes == Utility.MessageBoxShow(message.ToString(), UIContent.Attention, MessageBoxButtons.YesNo);
            }

            private void AppendErrorSection(StringBuilder message, List<AllocationAssignment> invalidAssignments, string errorMessage)
            {
                // Groups without entries add nothing, so the message lists only the failing
                // checks.
                if (!invalidAssignments.Any())
                {
                    return;
                }

                // Target names are sorted by HiddenSort and each is printed on its own line,
                // indented by two spaces.
                var targetNames = invalidAssignments
                    .OrderBy(x => x.AllocationTarget.HiddenSort)
                    .Select(x => x.AllocationTarget.ToString())
                    .ToArray();

                message.AppendLine(errorMessage);
                message.AppendLine("  " + string.Join(Environment.NewLine + "  ", targetNames));
                message.AppendLine();
            }
        }

        #endregion
    }
}
