/*
 * Computes a dependent cost item's costs from its add-ons, which turn the costs of a set of other
 * cost items (its subject items) into this item's own cost. The subject list is rebuilt from a
 * dependence filter or from static assignments, kept sorted by UID for binary search, and guarded
 * by a lock because other threads read it. Add-on create and delete events, and cost changes of
 * subject items, mark the item dirty or request a recalculation. Separate per-cost-source caches
 * (detail, quote, plug) are built on the business object thread and feed pay item calculations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TalvoNix.CostItemServices.GUI;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UnitConversionServices;

namespace TalvoNix.CostItemServices
{
    /// <summary>
    /// Implements logical behavior expected from a dependent cost item.
    /// </summary>
    public class DependentCostItem : DependentCostItemBase
    {
        #region Fields

        /// <summary>
        /// Guards mSubjectItems; the list is read from threads other than the business object
        /// thread.
        /// </summary>
        private object mSubjectItemsLock = new object();
        /// <summary>
        /// Subject cost items, kept sorted by mFactory.mUidComparer so BinarySearch can be used on
        /// it; only leaf items are stored.
        /// </summary>
        private ArrayList mSubjectItems = new ArrayList();
        /// <summary>
        /// Items whose dependence is being checked during a recursive IsDependentOn call, kept
        /// sorted by UID; it stops the recursion from looping when items depend on each other in a
        /// cycle.
        /// </summary>
        private ArrayList mDependentsSearched = new ArrayList();
        /// <summary>
        /// Guards the mCosts* arrays and mByCostSourceIsDirty.
        /// </summary>
        private object mCostsLock = new object();
        /// <summary>
        /// Set when the per-cost-source arrays must be rebuilt before they are next read.
        /// </summary>
        private bool mByCostSourceIsDirty = false;
        /// <summary>
        /// Cached costs per cost category, one array per cost source, filled by
        /// LoadSubjectCostsByCostSource and copied out by GetPayCost and GetPayCosts.
        /// </summary>
        private double[] mCostsDetail;
        private double[] mCostsQuote;
        private double[] mCostsPlug;
        /// <summary>
        /// Scratch arrays for the rebuild, filled without holding mCostsLock and then copied into
        /// the cached arrays under the lock.
        /// </summary>
        private double[] mTempCostsDetail;
        private double[] mTempCostsQuote;
        private double[] mTempCostsPlug;

        /// <summary>
        /// Column names shown for predefined items, built on first use; they must stay in ascending
        /// order because IsColumnVisibleForPredefined binary searches them.
        /// </summary>
        private static string[] mVisibleColumnNames;

        #endregion // Fields

        #region Constructors, destructor, Init

        /// <summary>
        /// Initializes an empty newly created instance of the <see cref="DependentCostItem"/> class.
        /// </summary>
        protected internal DependentCostItem()
        {
        }

        /// <summary>
        /// Initializes a newly created instance of the <see cref="DependentCostItem"/> class from database.
        /// </summary>
        /// <param name="job">A job that contains cost item.</param>
        /// <param name="columnValues">Column values array to initialize the instance with.</param>
        /// <param name="factory">A factory that creates cost items.</param>
        protected internal DependentCostItem(Job job, object[] columnValues, CostItemFactory factory)
            : base(job, columnValues, factory)
        {
        }

        /// <summary>
        /// Initializes a newly created instance of the <see cref="DependentCostItem"/> class with unique code for specified job.
        /// </summary>
        /// <param name="job">A job that contains cost item.</param>
        /// <param name="wbsCode">WBS code which that is used to find a parent code part in.</param>
        /// <param name="factory">A factory that creates cost items.</param>
        protected internal DependentCostItem(Job job, string wbsCode, CostItemFactory factory)
            : base(job, wbsCode, factory)
        {
        }

        /// <summary>
        /// Releases unmanaged resources held by current instance.
        /// </summary>
        protected override void Dispose()
        {
            // Removes the same handlers that Init added; a delegate built from the same instance
            // and method compares equal, so the removal matches.
            CostItemAddOnFactory.GetFactory().RemoveBusinessObjectsCreatedEventHandler(mJob, new BusinessObjectFactory.BusinessObjectsCreatedEventHandler(HandleAddOnsCreated));
            CostItemAddOnFactory.GetFactory().RemoveBusinessObjectsDeletedEventHandler(mJob, new BusinessObjectFactory.BusinessObjectsDeletedEventHandler(HandleAddOnsDeleted));

            // Cleared under the lock so that a reader on another thread never sees the list half
            // changed.
            lock (mSubjectItemsLock)
                mSubjectItems = null;

            base.Dispose();
        }

        protected override object[] DeleteEx(object caller)
        {
            // Deletes every add-on before the item itself; the loop always takes element 0 and
            // ends only when deleting removes that entry from this list.
            ArrayList addOns = CostItemAddOnFactory.GetFactory().GetCostItemAddOns(mJob, this);
            while (addOns.Count > 0)
                ((CostItemAddOn)addOns[0]).Delete(this);

            return base.DeleteEx(caller);
        }

        internal static bool IgnoreSubjectCosts { get; set; }

        /// <summary>
        /// Returns a boolean indicating whether this cost item's total cost attributes should be calculated using
        /// the <see cref="CostItem.IncrementalCost"/> and <see cref="CostItem.IncrementalBillingCost"/> attributes.
        /// </summary>
        public override bool CalculateIsDelta()
        {
            return false;
        }

        /// <summary>
        /// Returns the type of this cost item.
        /// </summary>
        protected override CostItemTypes DependentCostItemType
        {
            get { return CostItemTypes.Dependent; }
        }

        public virtual bool CanAddCosts
        {
            get { return true; }
        }

        public override Type GetRecordDialogType()
        {
            // An item with children has no record dialog.
            if (ChildCostItems.Length > 0)
                return (null);
            else
                return (typeof(DependentCostItemDialog));
        }

        /// <summary>
        /// Clones this cost item to the specified job.
        /// </summary>
        /// <param name="job">A job to clone this cost item into.</param>
        /// <param name="isMove">Indicates whether the object is already cloned and it will be moved to the new job.</param>
        /// <param name="cloneDependants">When overridden in derived class returns True if any dependant objects should be cloned, otherwise returns False. It is supposed that for the move operation this method always returns value for which all depentants will be cloned.</param>
        /// <param name="parentColumnName">The name of column in the depentant object that contains a reference to this object.</param>
        /// <param name="newParent">The new parent business object.</param>
        public override BusinessObject CloneTo(Job job, bool isMove, out bool cloneDependants, string parentColumnName, BusinessObject newParent)
        {
            // The add-ons are cloned only when the base clone asks for dependants to be cloned;
            // each one is re-parented to the new clone through its CostItemUID column.
            DependentCostItem clone = (DependentCostItem)base.CloneTo(job, isMove, out cloneDependants, parentColumnName, newParent);

            if (cloneDependants)
            {
                ArrayList addOns = AddOns;

                if (addOns.Count > 0)
                {
                    // The batch wraps all add-on clones in a single factory batch.
                    using (new BatchHelper(job, CostItemAddOnFactory.GetFactory()))
                    {
                        bool cloneAddOnDependants;
                        foreach (CostItemAddOn addOn in addOns)
                            addOn.CloneTo(job, isMove, out cloneAddOnDependants, "CostItemUID", clone);
                    }
                }
            }

            return (clone);
        }

        /// <summary>
        /// Initializes members of the class. No other calls to virtual methods are allowed.
        /// </summary>
        protected override void Init()
        {
            // The events fire for add-ons of any cost item in the job; the handlers filter for
            // add-ons whose parent is this item.
            CostItemAddOnFactory.GetFactory().AddBusinessObjectsCreatedEventHandler(mJob, new BusinessObjectFactory.BusinessObjectsCreatedEventHandler(HandleAddOnsCreated));
            CostItemAddOnFactory.GetFactory().AddBusinessObjectsDeletedEventHandler(mJob, new BusinessObjectFactory.BusinessObjectsDeletedEventHandler(HandleAddOnsDeleted));

            base.Init();
        }

        protected internal void PostJobLoaded()
        {
        }

        /// <summary>
        /// Returns the array list with business objects that should be linked with the same currency as this cost item.
        /// </summary>
        protected override ArrayList GetCurrencyLinkedObjects()
        {
            // The base list is copied rather than changed, and the add-ons are added so that they
            // carry the same currency as this item; null is returned when there is nothing to
            // link.
            ArrayList currencyLinkedObjects = base.GetCurrencyLinkedObjects();

            currencyLinkedObjects = currencyLinkedObjects != null ? new ArrayList(currencyLinkedObjects) : new ArrayList();

            currencyLinkedObjects.AddRange(AddOns);

            return (currencyLinkedObjects.Count > 0 ? currencyLinkedObjects : null);
        }

        public override Guid CurrencyUID
        {
            get
            {
                // the cost item is the parent of the group of disconnected cost items
                // the currency uid of the parent of all child cost items must be the same as the cost items in the group

                if (HasChildren)
                {
                    CostItem[] children = ChildCostItems;
                    if (children.Length > 0)
                    {
                        Guid parentCurrencyUID = children[0].CurrencyUID;

                        for (int i = 1; i < children.Length; i++)
                        {
                            if (children[i].CurrencyUID != parentCurrencyUID)
                                return (CurrencyFactory.GetFactory().GetDefaultCurrency(mJob).UID);
                        }
                        return (parentCurrencyUID);
                    }
                }

                return (base.CurrencyUID);
            }
            set { base.CurrencyUID = value; }
        }

        #endregion // Constructors, destructor

        #region Methods: Predicates

        private void HandleAddOnsCreated(BusinessObjectsCreatedEventArgs listArgs)
        {
            // Marks costs dirty only when at least one of the created add-ons belongs to this
            // item.
            if (listArgs.CreatedArgsList.OfType<BusinessObjectCreatedEventArgs>().Any(args => ((CostItemAddOn)args.CreatedObject).ParentItem == this))
                SetCostsDirty();
        }

        private void HandleAddOnsDeleted(BusinessObjectsDeletedEventArgs listArgs)
        {
            if (listArgs.DeletedArgsList.OfType<BusinessObjectDeletedEventArgs>().Any(args => ((CostItemAddOn)args.DeletedObject).ParentItem == this))
                SetCostsDirty();
        }

        /// <summary>
        /// This function is intentinonally empty to avoid updating production!
        /// </summary>
        protected override void UpdateProduction()
        {
        }

        public override void RemoveSubjectItem(BusinessObject bo)
        {
            CostItem ci = bo as CostItem;
            if (ci != null)
            {
                int index;
                lock (mSubjectItemsLock)
                {
                    // The binary search relies on mSubjectItems being sorted by the same UID
                    // comparer; a negative index means the item is not a subject.
                    index = mSubjectItems.BinarySearch(ci, mFactory.mUidComparer);
                    if (index > -1)
                        mSubjectItems.RemoveAt(index);
                }

                // The recalculation is requested outside the lock, and only when an item was
                // actually removed.
                if (index > -1)
                    RequestRecalcCost();
            }
        }
        #endregion // Methods

        #region Methods: implementation of CostItem

        public override void RecalcCost()
        {
            // The flag is cleared first, so a recalculation requested while this one runs is not
            // lost.
            NeedsRecalc = false;

            // Costs are refreshed even when the job is not yet ready while labor rates are
            // pending, the job is being upgraded, or an import is running.
            bool refreshCosts = mJob.NeedsLaborRatesRecalculated || BusinessObjectManager.Instance.IsJobUpgrading(mJob.Code) || JobFactory.GetFactory().IsImporting;

            if (mJob.IsJobReady || refreshCosts)
            {
                // Any add-on at all forces SetCostsDirty; the argument passed is whether this item
                // is a MarkupCostItem.
                foreach (CostItemAddOn addOn in AddOns)
                {
                    addOn.HandleCostItemChanged();
                    refreshCosts = true;
                }

                if (refreshCosts)
                    SetCostsDirty(this is MarkupCostItem);
            }
            else
            {
                // While the job is still loading, the add-on cost objects are updated and marked
                // initialized directly instead of marking this item dirty.
                foreach (CostItemAddOn addOn in AddOns)
                {
                    addOn.AddOnCost.UpdateCosts();
                    addOn.AddOnCost.IsInitialized = true;
                    addOn.AddOnCostBilling.UpdateCosts();
                    addOn.AddOnCostBilling.IsInitialized = true;
                }
            }

            // Written without mCostsLock, so the per-cost-source arrays are rebuilt the next time
            // they are read.
            mByCostSourceIsDirty = true;
        }

        public override void HandleCostChanged(CostItem costItem)
        {
            if (HasSubjectItem(costItem))
            {
                // Recalculation follows a subject's change when the job is ready, when the subject
                // is itself a dependent item, or during the refresh conditions also used in
                // RecalcCost.
                var cond1 = mJob.IsJobReady || costItem is DependentCostItemBase;
                var cond2 = mJob.NeedsLaborRatesRecalculated || BusinessObjectManager.Instance.IsJobUpgrading(mJob.Code) || JobFactory.GetFactory().IsImporting;

                if (cond1 || cond2)
                {
                    // A change to this item itself does not trigger a recalculation of itself.
                    if ((costItem != this) == true)
                        RequestRecalcCost();
                }
            }
        }

        #endregion // Methods

        #region ADD ON Treatment

        public ArrayList AddOns
        {
            // Fetched from the add-on factory on every access, so each read returns the current
            // add-ons rather than a cached list.
            get { return (CostItemAddOnFactory.GetFactory().GetCostItemAddOns(mJob, this)); }
        }

        protected override void CalculateImmediateUnadjustedCosts()
        {
            // The array is reset, then each add-on adds its non-billing share into it.
            CostCategoryManager.InitializeCostsArray(ref mImmediateUnadjustedCosts);
            foreach (CostItemAddOn addOn in AddOns)
                addOn.GetCostContribution(mImmediateUnadjustedCosts, false);

            // With custom categorization the whole amount in slot 0 is moved to the target
            // category; for example [500, 300, 200] becomes all zeros with 500 at
            // TargetCostCategoryIndex, and Summarize then rebuilds the parent totals.
            if (UseCustomCostCategorization)
            {
                double baseCategoryCost = mImmediateUnadjustedCosts[0];
                Array.Clear(mImmediateUnadjustedCosts, 0, mImmediateUnadjustedCosts.Length);

                mImmediateUnadjustedCosts[TargetCostCategoryIndex] = baseCategoryCost;

                CostCategoryManager.Summarize(mImmediateUnadjustedCosts);
            }
        }

        protected override void CalculateUnadjustedBillingRateCosts()
        {
            // Same steps as CalculateImmediateUnadjustedCosts, but each add-on contributes its
            // billing share.
            CostCategoryManager.InitializeCostsArray(ref mUnadjustedBillingRateCosts);
            foreach (CostItemAddOn addOn in AddOns)
                addOn.GetCostContribution(mUnadjustedBillingRateCosts, true);

            if (UseCustomCostCategorization)
            {
                double baseCategoryCost = mUnadjustedBillingRateCosts[0];
                Array.Clear(mUnadjustedBillingRateCosts, 0, mUnadjustedBillingRateCosts.Length);

                mUnadjustedBillingRateCosts[TargetCostCategoryIndex] = baseCategoryCost;

                CostCategoryManager.Summarize(mUnadjustedBillingRateCosts);
            }
        }

        #endregion //ADD ON Treatment

        #region Methods: Dependence

        public override bool IsDependentOn(BusinessObject bo)
        {
            CostItem ci = bo as CostItem;
            if (ci == null)
                return false;

            int index;

            lock (mSubjectItemsLock)
            {
                // A direct subject means this item depends on ci.
                if (mSubjectItems.BinarySearch(ci, mFactory.mUidComparer) > -1)
                    return true;
            }

            // When ci is already being searched higher up in the recursion, true is returned at
            // once so the recursion stops; otherwise ci is inserted at the position given by
            // ~index to keep the list sorted.
            index = mDependentsSearched.BinarySearch(ci, mFactory.mUidComparer);
            if (index > -1)
                return true;

            mDependentsSearched.Insert(~index, ci);

            try
            {
                // Otherwise dependence is looked for through every subject that is itself a
                // dependent item, recursively.
                lock (mSubjectItemsLock)
                    return mSubjectItems.OfType<DependentCostItem>().Any(child => child.IsDependentOn(ci));
            }
            finally
            {
                // The guard entry is removed again whether the search returns or throws.
                mDependentsSearched.RemoveAt(~index);
            }
        }

        protected override void LoadSubjectItems(DependentCostItemFilter filter, bool keepExisting)
        {
            // Without an explicit filter the first of the item's filters is used.
            if (filter == null)
                filter = GetFilters().FirstOrDefault();

            ArrayList items = new ArrayList();

            if (UseFilter && filter.DependenceFilter != null)
            {
                // In this branch items that are already assigned are kept even when the filter
                // would reject them; disallowed dependent items are unassigned.
                if (keepExisting)
                {
                    foreach (CostItem ci in mFactory.GetBusinessObjects(mJob))
                    {
                        if (IsAssignmentAllowed(ci))
                        {
                            if (ci is DependentCostItem)
                            {
                                if (IsAssigned(ci, false)) items.Add(ci);
                                else if (filter.DependenceFilter.Evaluate(ci))
                                {
                                    items.Add(ci);
                                    SetIsAssigned(ci, true, false);
                                }
                            }
                            else if (filter.DependenceFilter.Evaluate(ci))
                                items.Add(ci);
                        }
                        else if (ci is DependentCostItem)
                            SetIsAssigned(ci, false, false);
                    }
                }
                else
                {
                    // In this branch every dependent item is unassigned first, so only items that
                    // pass the filter end up assigned.
                    foreach (CostItem ci in mFactory.GetBusinessObjects(mJob))
                    {
                        if (ci is DependentCostItem)
                            SetIsAssigned(ci, false, false);

                        if (IsAssignmentAllowed(ci) && filter.DependenceFilter.Evaluate(ci))
                        {
                            items.Add(ci);
                            if (ci is DependentCostItem)
                                SetIsAssigned(ci, true, false);
                        }
                    }
                }
            }
            else
            {
                // Without a filter only static assignments supply the subjects.
                foreach (DependentAssignment da in GetDependentAssignments().Where(da => da.IsStatic))
                {
                    CostItem ci = da.SubjectItem as CostItem;
                    if (ci != null)
                        items.Add(ci);
                }
            }

            // Only leaf items are stored, and the list is sorted so that the binary searches
            // elsewhere work.
            lock (mSubjectItemsLock)
            {
                mSubjectItems.Clear();
                foreach (CostItem ci in items)
                {
                    if (ci.IsDependentSubjectItemLeaf) 
                        mSubjectItems.Add(ci);
                }
                mSubjectItems.Sort(mFactory.mUidComparer);
            }

            RequestRecalcCost();
        }

        protected override void StoreSnapshotEx(Guid snapshotId)
        {
            base.StoreSnapshotEx(snapshotId);

            foreach (CostItemAddOn addOn in AddOns)
                addOn.StoreSnapshot(snapshotId);
        }

        protected override void RestoreSnapshotEx(Guid snapshotId)
        {
            // Add-on restores run in a single batch together with the base restore.
            using (new BatchHelper(mJob, CostItemAddOnFactory.GetFactory()))
            {
                base.RestoreSnapshotEx(snapshotId);

                foreach (CostItemAddOn addOn in AddOns)
                    addOn.RestoreSnapshot(snapshotId);
            }
        }

        public override void RemoveSnapshot(Guid snapshotId)
        {
            // Add-on snapshots are removed before the base snapshot, the reverse of the order used
            // when storing.
            foreach (CostItemAddOn addOn in AddOns)
                addOn.RemoveSnapshot(snapshotId);

            base.RemoveSnapshot(snapshotId);
        }

        protected override bool CanHaveAdjustments
        {
            get { return false; }
        }

        public FilterComposite DependenceFilter
        {
            get { return GetDependenceFilter(mFactory); }
            set { SetDependenceFilter(mFactory, value, true); }
        }

        #endregion // Methods: Dependence

        #region PayItem Related Methods

        internal void SetByCostSourceDirty()
        {
            // Only the business object thread may mark the caches dirty; any other caller gets an
            // ApplicationException.
            if (!BusinessObjectFactory.IsBusinessObjectThread)
                throw new ApplicationException("Attempt to call DependentCostItem.SetByCostSourceDirty() from the thread other than Business Object Thread");

            lock (mCostsLock)
                mByCostSourceIsDirty = true;
        }

        public double GetPayCost(int costCategoryIndex, CostSource subjectCostSource)
        {
            // Rebuilds the cached arrays first when they are missing or dirty; a cost source that
            // is not detail, quote or plug yields 0.
            PreparePayCostArrays();

            double cost = 0.0;
            lock (mCostsLock)
            {
                if (subjectCostSource.IsDetail)
                    cost = mCostsDetail[costCategoryIndex];
                else if (subjectCostSource.IsQuote)
                    cost = mCostsQuote[costCategoryIndex];
                else if (subjectCostSource.IsPlug)
                    cost = mCostsPlug[costCategoryIndex];
            }

            return (cost);
        }

        public double[] GetPayCosts(CostSource subjectCostSource)
        {
            return (GetPayCosts(subjectCostSource, false));
        }

        /// <summary>
        /// When localCopy is true the cached array itself is returned, which avoids a copy when
        /// summing children; otherwise the caller gets a clone.
        /// </summary>
        private double[] GetPayCosts(CostSource subjectCostSource, bool localCopy)
        {
            PreparePayCostArrays();

            double[] costs = null;
            lock (mCostsLock)
            {
                if (subjectCostSource.IsDetail)
                    costs = localCopy ? mCostsDetail : (double[])mCostsDetail.Clone();
                else if (subjectCostSource.IsQuote)
                    costs = localCopy ? mCostsQuote : (double[])mCostsQuote.Clone();
                else if (subjectCostSource.IsPlug)
                    costs = localCopy ? mCostsPlug : (double[])mCostsPlug.Clone();
            }

            return (costs);
        }

        private void PreparePayCostArrays()
        {
            bool recalcCosts = false;

            // The check is done under the lock, but the rebuild runs outside it; off the business
            // object thread the rebuild is only queued, not awaited.
            lock (mCostsLock)
                recalcCosts = mCostsDetail == null || mByCostSourceIsDirty;

            if (recalcCosts)
                LoadSubjectCostsByCostSource();
        }

        protected internal void LoadSubjectCostsByCostSource()
        {
            // Work off the business object thread is queued back to that thread under this
            // method's name.
            if (BusinessObjectFactory.IsBusinessObjectThread)
            {
                int numOfCostCategories = CostCategoryManager.NumberOfCostCategories;
                CostCategoryManager.InitializeCostsArray(ref mTempCostsDetail);
                CostCategoryManager.InitializeCostsArray(ref mTempCostsPlug);
                CostCategoryManager.InitializeCostsArray(ref mTempCostsQuote);

                lock (mCostsLock)
                {
                    // The cached arrays are created once and afterwards only overwritten by
                    // Array.Copy.
                    if (mCostsDetail == null)
                        mCostsDetail = CostCategoryManager.CreateCostsArray();

                    if (mCostsPlug == null)
                        mCostsPlug = CostCategoryManager.CreateCostsArray();

                    if (mCostsQuote == null)
                        mCostsQuote = CostCategoryManager.CreateCostsArray();
                }

                CostSource detailCS = CostSourceFactory.GetFactory().GetDetailCostSource(mJob);
                CostSource plugCS = CostSourceFactory.GetFactory().GetPlugCostSource(mJob);
                CostSource quoteCS = CostSourceFactory.GetFactory().GetQuoteCostSource(mJob);

                if (IsLeaf)
                {
                    #region if (IsLeaf)

                    // For a leaf, each add-on adds a share in every category that has no children:
                    // a percent share of each source's reported subject cost (5% of detail 1000
                    // adds 50), or a fixed cost, which is added to plug only.
                    foreach (CostItemAddOn addOn in AddOns)
                    {
                        double[] reportedDetailCosts = addOn.GetSubjectCosts(detailCS, false);
                        double[] reportedQuoteCosts = addOn.GetSubjectCosts(quoteCS, false);
                        double[] reportedPlugCosts = addOn.GetSubjectCosts(plugCS, false);

                        foreach (CostCategory cc in CostCategoryManager.CostCategories)
                        {
                            int i = cc.Index;
                            if (!cc.HasChildren)
                            {
                                if (addOn.GetIsPercent(i))
                                {
                                    double percentValue = addOn.GetPercent(i);

                                    mTempCostsDetail[i] += percentValue * reportedDetailCosts[i] / 100.0;
                                    mTempCostsQuote[i] += percentValue * reportedQuoteCosts[i] / 100.0;
                                    mTempCostsPlug[i] += percentValue * reportedPlugCosts[i] / 100.0;
                                }
                                else
                                {
                                    double cost = addOn.GetCost(i);

                                    mTempCostsPlug[i] += cost;
                                }
                            }
                        }
                    }

                    // Summarize gets a copy as input and writes the rolled-up totals back into the
                    // scratch array.
                    CostCategoryManager.Summarize((double[])mTempCostsDetail.Clone(), mTempCostsDetail);
                    CostCategoryManager.Summarize((double[])mTempCostsQuote.Clone(), mTempCostsQuote);
                    CostCategoryManager.Summarize((double[])mTempCostsPlug.Clone(), mTempCostsPlug);

                    #endregion
                }
                else
                {
                    #region if (not IsLeaf)

                    // Children are reloaded first so that their caches are current before they are
                    // summed.
                    foreach (CostItem ci in Children)
                    {
                        if (ci is DependentCostItem)
                            ((DependentCostItem)ci).LoadSubjectCostsByCostSource();
                    }

                    foreach (CostItem ci in Children)
                    {
                        if (ci is DependentCostItem)
                        {
                            DependentCostItem dci = ci as DependentCostItem;
                            // The children's cached arrays are read directly without cloning,
                            // since they are only summed.
                            double[] childDetailCosts = dci.GetPayCosts(detailCS, true);
                            double[] childQuoteCosts = dci.GetPayCosts(quoteCS, true);
                            double[] childPlugCosts = dci.GetPayCosts(plugCS, true);

                            for (int i = 0; i < numOfCostCategories; i++)
                            {
                                mTempCostsDetail[i] += childDetailCosts[i];
                                mTempCostsQuote[i] += childQuoteCosts[i];
                                mTempCostsPlug[i] += childPlugCosts[i];
                            }
                        }
                    }

                    #endregion
                }

                // The scratch results are published under the lock, and the dirty flag is cleared
                // only after the copy.
                lock (mCostsLock)
                {
                    Array.Copy(mTempCostsDetail, mCostsDetail, numOfCostCategories);
                    Array.Copy(mTempCostsQuote, mCostsQuote, numOfCostCategories);
                    Array.Copy(mTempCostsPlug, mCostsPlug, numOfCostCategories);
                    mByCostSourceIsDirty = false;
                }
            }
            else
            {
                BusinessObjectFactory.RequestWork(new Job[] { mJob }, this, "LoadSubjectCostsByCostSource", true, false);
            }
        }

        /// <summary>
        /// Hook for derived items to change the subject costs for an add-on; it does nothing here.
        /// </summary>
        public virtual void AdjustAddOnSubjectCosts(CostItemAddOn addOn, CostSource costSource, double[] subjectCosts, bool isBilling)
        {
        }

        #endregion

        #region Methods: Filters

        protected override void CreateFilters()
        {
            DependentCostItemFilterFactory.GetFactory().CreateDependentCostItemFilter(mJob, this, mFactory);
        }

        #endregion // Methods: Filters

        #region Methods: Column treatment

        public override IEnumerable<BusinessObject> SubjectItems
        {
            get 
            {
                lock (mSubjectItemsLock)
                {
                    // On the business object thread a lazy view over the live list is returned; on
                    // other threads the list is copied while the lock is held, so the caller
                    // iterates over a snapshot.
                    IEnumerable<BusinessObject> items = mSubjectItems.OfType<BusinessObject>();
                    if (!BusinessObjectRequestProcessor.IsBusinessObjectThread)
                        items = items.ToList();

                    return items;
                }
            }
        }

        public override bool HasSubjectItem(BusinessObject subjectItem)
        {
            if (subjectItem is CostItem)
            {
                lock (mSubjectItemsLock)
                    return mSubjectItems.BinarySearch(subjectItem, mFactory.mUidComparer) > -1;
            }

            return (false);
        }

        public override bool IsAssignmentAllowed(BusinessObject bo)
        {
            if (base.IsAssignmentAllowed(bo))
            {
                CostItem subject = bo as CostItem;
                // Rejects subjects that already depend on this item, which would form a cycle, and
                // disconnected items.
                return subject != null &&
                    !subject.IsDependentOn(this) &&
                    !subject.IsDisconnected;
            }

            return false;
        }

        public override void SetIsAssigned(BusinessObject bo, bool value, bool isStatic)
        {
            // will have no effect if bo is not a cost item

            if (bo is CostItem)
            {
                // Assignment is applied to each descendant of the item too, through recursion.
                base.SetIsAssigned(bo, value, isStatic);

                // connect/disconnect children as well

                foreach (CostItem child in ((CostItem)bo).ChildCostItems)
                    SetIsAssigned(child, value, isStatic);
            }
        }

        public override bool IsColumnVisibleForPredefined(string columnName)
        {
            if (mVisibleColumnNames == null)
            {
                mVisibleColumnNames = new string[]
                    {
                    "DependentSubjectBillingAmount", 
                    "DependentSubjectBillingAmountRate",
                    "DependentSubjectCost",
                    "DependentSubjectCostRate",
                    };
            }

            return Array.BinarySearch<string>(mVisibleColumnNames, columnName) > -1 || base.IsColumnVisibleForPredefined(columnName);
        }

        protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
        {
            object value = base.GetDisplayColumnValueEx(info, columnName);

            if (columnName == "DependentSubjectBillingAmount" ||
                columnName == "DependentSubjectBillingAmountRate" ||
                columnName == "DependentSubjectCost" ||
                columnName == "DependentSubjectCostRate")
            {
                // The dependent hours items show no value in these columns, and NaN, which signals
                // conflicting date ranges, is shown as empty.
                if (this.PredefinedID == (int)PredefinedItemIds.DependentManHours || this.PredefinedID == (int)PredefinedItemIds.DependentEquipHours || double.NaN.Equals(value))
                    return null;
            }

            return value;
        }

        /// <summary>
        /// True when the add-ons do not all share the same RangeFrom or the same RangeTo; no
        /// add-ons or a single add-on gives false.
        /// </summary>
        private bool HasMultipleDateFilters(IEnumerable<CostItemAddOn> addOns)
        {
            CostItemAddOn[] addOnArray = addOns.ToArray();

            if (addOnArray.Select(x => x.RangeFrom).Distinct().Count() > 1)
                return true;
            if (addOnArray.Select(x => x.RangeTo).Distinct().Count() > 1)
                return true;

            return false;
        }

        public override double DependentSubjectCost
        {
            get
            {
                var addOns = AddOns.OfType<CostItemAddOn>();

                if (HasMultipleDateFilters(addOns))
                    return double.NaN;

                // Taken from the first add-on only; with no add-on the value is 0.
                return addOns.FirstOrDefault()?.AddOnCost?.TotalSubjectCost ?? 0;
            }
        }

        public override double DependentSubjectCostRate
        {
            get
            {
                double depCost = DependentSubjectCost;
                // double.Equals treats NaN as equal to NaN, unlike the == operator, so the NaN
                // signal passes through unchanged.
                if (depCost.Equals(double.NaN))
                    return depCost;

                // The total cost divided by the subject cost is passed through GetGoodValue and
                // then scaled to a percentage.
                return GetGoodValue(TotalCost / depCost) * 100;
            }
        }

        public override double DependentSubjectBillingAmount
        {
            get
            {
                var addOns = AddOns.OfType<CostItemAddOn>();

                if (HasMultipleDateFilters(addOns))
                    return double.NaN;

                return addOns.FirstOrDefault()?.AddOnCostBilling?.TotalSubjectCost ?? 0;
            }
        }

        public override double DependentSubjectBillingAmountRate
        {
            get
            {
                double depCost = DependentSubjectBillingAmount;
                if (depCost.Equals(double.NaN))
                    return depCost;

                return (GetGoodValue(TotalCostBilling / depCost) * 100);
            }
        }

        /// <summary>
        /// Costs are split per pay item by grouping the subject items on their PayItemUID column;
        /// groups with no resulting costs are left out, and null is returned when there are no
        /// add-ons.
        /// </summary>
        public override Dictionary<Guid, double[]> GetCostsForPayItems(bool isBilling)
        {
            ArrayList addOns = AddOns;
            if (addOns.Count == 0)
                return null;

            IEnumerable<IGrouping<object, CostItem>> payItemGroups;
            lock (mSubjectItemsLock)
                payItemGroups = mSubjectItems.Cast<CostItem>().GroupBy(ci => ci.GetColumnValue("PayItemUID"));

            Dictionary<Guid, double[]> payCostsDictionary = new Dictionary<Guid, double[]>();
            foreach (IGrouping<object, CostItem> payGroup in payItemGroups.OrderBy(g => g.Key))
            {
                CostItem[] cis = payGroup.ToArray();
                double[] finalCosts = null;

                // Items that cannot add costs split their total costs by hours instead: for
                // example, 40 hours in a group against 160 add-on hours gives a ratio of 0.25, so
                // each category cost is multiplied by 0.25.
                if (!CanAddCosts)
                {
                    double totalHrs = 0;
                    double addOnHrs = 0;

                    if (this is ManHoursDependentCostItem)
                    {
                        totalHrs = cis.Sum(c => c.ManHoursSummary);
                        addOnHrs = ((CostItemAddOn)addOns[0]).TotalManHours;
                    }
                    else if (this is EquipHoursDependentCostItem)
                    {
                         totalHrs = cis.Sum(c => c.EquipHoursSummary);
                         addOnHrs = ((CostItemAddOn)addOns[0]).TotalEquipHours;
                    }

                    if (addOnHrs != 0)
                    {
                        double hrsRatio = totalHrs / addOnHrs;
                        // A ratio of exactly 1 takes the total costs as they are; a ratio of 0
                        // leaves the group without costs.
                        if (hrsRatio == 1)
                            finalCosts = isBilling ? GetTotalCostsBilling(true) : GetTotalCosts(true);
                        else if (hrsRatio != 0)
                        {
                            double[] costs = isBilling ? GetTotalCostsBilling(false) : GetTotalCosts(false);
                            finalCosts = CostCategoryManager.CreateCostsArray();
                            for (int i = 0; i < costs.Length; i++)
                                finalCosts[i] = hrsRatio * costs[i];
                        }
                    }
                }
                else 
                {
                    finalCosts = CostCategoryManager.CreateCostsArray();

                    // Each subject item with a positive weight adds weight × cost × percent / 100
                    // for each child category; for example, weight 1, cost 200 and 10% add 20.
                    foreach (CostItemAddOn addOn in addOns)
                    {
                        foreach (CostItem item in cis)
                        {
                            double itemWeight = addOn.GetSubjectItemWeight(item);

                            if (itemWeight > 0)
                            {
                                double[] itemCosts = UsesPayCost ? 
                                                     (isBilling ? item.GetPayCostsBilling(false) : item.GetPayCosts(false)) :
                                                     (isBilling ? item.GetTotalCosts(false) : item.GetPayCosts(false));

                                foreach (int childCostCategoryIndex in CostCategoryManager.ChildCostCategoryIndices)
                                {
                                    if (itemCosts[childCostCategoryIndex] != 0)
                                    {
                                        double addOnPercent = isBilling ? 
                                                              addOn.AddOnCostBilling.GetPercent(childCostCategoryIndex) :
                                                              addOn.AddOnCost.GetPercent(childCostCategoryIndex);

                                        if (addOnPercent != 0)
                                        {
                                            if (finalCosts == null)
                                                finalCosts = CostCategoryManager.CreateCostsArray();

                                            finalCosts[childCostCategoryIndex] += itemWeight * itemCosts[childCostCategoryIndex] * addOnPercent / 100.0;
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // The parent category totals are rolled up from the child category sums.
                    if (finalCosts != null)
                        CostCategoryManager.Summarize(finalCosts);
                }

                // The key is cast to Guid to index the dictionary; a later group with the same key
                // would overwrite the earlier entry.
                if (finalCosts != null)
                    payCostsDictionary[(Guid)payGroup.Key] = finalCosts;
            }

            return (payCostsDictionary);
        }

        #endregion // Methods: Column treatment
    }
}
