/*
 * Manages the pay items of each job through a single shared instance: column captions and
 * editability rules, creation, insertion, moving and copying of pay items, assignment of cost
 * items to them, file import and merge, and renumbering of position codes. Much of the work is
 * deferred while a batch is open: reorder, proposal recalculation, total-price refresh, earnings
 * and suspension requests are recorded in per-job collections and drained together in
 * HandleBatchOperationFinished. PostJobLoaded subscribes per-job handlers for cost items,
 * employments, price categories and the factory's own pay items, and HandleJobClosing removes them
 * along with most per-job state. For price-locked jobs, FindPayItemsRecursive pairs each pay item
 * with one cost item; the pairing both vetoes a lock request and enforces the lock once set.
 * Several bulk setters re-queue themselves through RequestWork when called off the business object
 * thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using TalvoNix.CostItemServices;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.NetworkServices.Common;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.PayItemServices.GUI;
using TalvoNix.PayItemServices.ImportExport;
using TalvoNix.ResourceServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.PayItemServices {
    public partial class PayItemFactory : BusinessObjectFactory, IDirtyManager {
        public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.PayItemServices.PayItemFactory";
        /// <summary>
        /// The dialog type returned here is the registered editor for pay items.
        /// </summary>
        public override Type GetRegisterDialogType() {
            return typeof(TalvoNix.PayItemServices.GUI.PayItemDialog);
        }

        /// <summary>
        /// Sets up the shared instance: registers a PayItem prototype and the PayItems table, maps
        /// stored QtyVarianceGroup values to localized texts, and subscribes the handler that
        /// drains deferred per-job work when a batch ends.
        /// </summary>
        public static void Initialize() {
            mInstance.Init(new PayItem(), "PayItems");
            // Arguments come in pairs of stored value and localized caption, so each of the three
            // run kinds shows its translated text.
            mInstance.AddLocalizedColumnValues("QtyVarianceGroup",
                "Even Run", UIContent.PayItemQuantityVarianceEven,
                "Over Run", UIContent.PayItemQuantityVarianceOver,
                "Under Run", UIContent.PayItemQuantityVarianceUnder);
            // Without this subscription the per-job collections filled during batches (reorder,
            // proposal, total price, earnings and suspension requests) would never be processed.
            mInstance.BatchOperationFinished += mInstance.HandleBatchOperationFinished;
        }

        /// <summary>
        /// Only the static mInstance field calls this, so the job-factory subscriptions below are
        /// made once, when the type is first initialized.
        /// </summary>
        private PayItemFactory() {
            mCostItemFilter = new Filter();
            // NOT_BLANK needs no comparison value, hence the null argument; the filter matches
            // cost items that carry a PayItemCreatorUID.
            mCostItemFilter.AddCondition("PayItemCreatorUID", Condition.OperatorType.NOT_BLANK, Condition.BooleanType.AND, null);
            // HandleJobsUpdated reacts to job setting changes such as PayItemLocked and
            // PricePrecision; HandlePayItemLockedChanging can veto a lock by returning a message.
            JobFactory.GetFactory().BusinessObjectsUpdated += HandleJobsUpdated;
            JobFactory.GetFactory().PayItemLockedChanging += HandlePayItemLockedChanging;
        }

        protected override BusinessObjectFactoryActionConsumer CreateActionConsumer() {
            return new PayItemFactoryActionConsumer(this);
        }

        /// <summary>
        /// Each AddEnablingDependency call names a controlling column first and then the columns
        /// whose editability follows it.
        /// </summary>
        protected override void PostInit() {
            base.PostInit();
            // Columns that become uneditable when price locked is on
            AddEnablingDependency("PriceLocked", "UnitPrice", "TotalPrice", "Margin", "OriginalPayQuantity", "OriginalForecastQuantity", "RoundingPrecision");

            // Columns that become uneditable when quantity locked is on
            AddEnablingDependency("QuantityLocked", "OriginalPayQuantity", "OriginalForecastQuantity", "RoundingPrecision");

            // The four earnings split columns follow both TotalPrice and UseDefaultEarningsRules;
            // the unassigned pair further follows the assigned percent and amount entered by the
            // user.
            AddEnablingDependency("TotalPrice", "AssignedEarningsPercent", "AssignedEarningsAmount", "UnassignedEarningsPercent", "UnassignedEarningsAmount");
            AddEnablingDependency("UseDefaultEarningsRules", "AssignedEarningsPercent", "AssignedEarningsAmount", "UnassignedEarningsPercent", "UnassignedEarningsAmount");
            AddEnablingDependency("AssignedEarningsPercent", "UnassignedEarningsPercent", "UnassignedEarningsAmount");
            AddEnablingDependency("AssignedEarningsAmount", "UnassignedEarningsPercent", "UnassignedEarningsAmount");

            // The subtotal amount, running subtotal and subtotal description follow the
            // ProposalSubtotal flag of the row.
            AddEnablingDependency("ProposalSubtotal", "SubtotalAmount", "RunningSubtotalAmount", "ProposalSubtotalDescription");
        }

        protected override string[] GetUnavailableColumnNames() {
            // Budget columns are hidden only in cloud deployments.
            if (!AppConfiguration.Instance.IsCloudDeployment) {
                return null;
            }
            // Both name lists are built lazily from ColumnNames by prefix, so the result covers
            // every column starting with OriginalBudget or CurrentBudget.
            return OriginalBudgetColumnNames.Concat(CurrentBudgetColumnNames).ToArray();
        }

        /// <summary>
        /// Handlers are stored per job in an EventHandlerList, which combines delegates added under
        /// the same key, so several listeners can watch one job's current price.
        /// </summary>
        public void AddCurrentPriceChangedEventHandler(Job job, CurrentPriceChangedEventHandler handler) {
            mCurrentPricesChangedEvents.AddHandler(job, handler);
        }

        public void RemoveCurrentPriceChangedEventHandler(Job job, CurrentPriceChangedEventHandler handler) {
            mCurrentPricesChangedEvents.RemoveHandler(job, handler);
        }

        /// <summary>
        /// The indexer yields the combined delegate for the job, or null when nothing is
        /// registered.
        /// </summary>
        private CurrentPriceChangedEventHandler GetCurrentPriceChangedEventHandler(Job job) {
            return mCurrentPricesChangedEvents[job] as CurrentPriceChangedEventHandler;
        }

        /// <summary>
        /// The allowed list is built once on first call: 12 fixed column names plus UserTag1UID to
        /// UserTag10UID and UserDefined1 to UserDefined10, 32 names in all, then sorted so
        /// BinarySearch can be used. Any column not in the list is treated as locked once a budget
        /// exists.
        /// </summary>
        public bool IsColumnNameEditableWhenBudgetExists(string columnName) {
            if (mColumnNamesEditableWhenBudgetExists == null) {
                mColumnNamesEditableWhenBudgetExists = "PayItemID;PositionCode;LineID;Description;AlertJobMin;AlertJobMax;AlertPriceMin;AlertPriceMax;PaymentMethodUID;AccountUID;UseDefaultEarningsRules;Notes".Split(';');
                mColumnNamesEditableWhenBudgetExists = mColumnNamesEditableWhenBudgetExists.Concat(Enumerable.Range(1, 10).Select(i => string.Format("UserTag{0}UID", i))).Concat(
                    Enumerable.Range(1, 10).Select(i => string.Format("UserDefined{0}", i))).OrderBy(name => name).ToArray();
            }

            // The array was sorted ordinally by OrderBy, so BinarySearch finds exact matches; a
            // negative result means the name is not in the list.
            return Array.BinarySearch(mColumnNamesEditableWhenBudgetExists, columnName) > -1;
        }

        public string[] CurrentBudgetColumnNames {
            get {
                if (mCurrentBudgetColumns == null) {
                    // The set is filled once from ColumnNames and reused by IsCurrentBudgetColumn,
                    // so columns added to the factory later are not picked up.
                    mCurrentBudgetColumns = new LinkedHashSet<string>(ColumnNames.Where(name => name.StartsWith("CurrentBudget")));
                }
                return mCurrentBudgetColumns.ToArray();
            }
        }

        public bool IsCurrentBudgetColumn(string columnName) {
            if (mCurrentBudgetColumns == null) {
                // Shares the lazily built set with CurrentBudgetColumnNames; whichever runs first
                // fills it.
                mCurrentBudgetColumns = new LinkedHashSet<string>(ColumnNames.Where(name => name.StartsWith("CurrentBudget")));
            }
            // A null column name returns false before the set lookup.
            return columnName != null && mCurrentBudgetColumns.Contains(columnName);
        }

        public string[] OriginalBudgetColumnNames {
            get {
                if (mOriginalBudgetColumns == null) {
                    // Same lazy caching as the current budget columns, with the OriginalBudget
                    // prefix; IsOriginalBudgetColumn fills the same field.
                    mOriginalBudgetColumns = new LinkedHashSet<string>(ColumnNames.Where(name => name.StartsWith("OriginalBudget")));
                }
                return mOriginalBudgetColumns.ToArray();
            }
        }

        public bool IsOriginalBudgetColumn(string columnName) {
            if (mOriginalBudgetColumns == null) {
                mOriginalBudgetColumns = new LinkedHashSet<string>(ColumnNames.Where(name => name.StartsWith("OriginalBudget")));
            }
            return columnName != null && mOriginalBudgetColumns.Contains(columnName);
        }

        /// <summary>
        /// The contact is always looked up in the library job; without a library job the name is an
        /// empty string, and a contact that is not found gives null.
        /// </summary>
        public string GetCompetitorName(Job job, Guid contactUID) {
            if (JobFactory.LibraryJob != null) {
                var contact = ContactFactory.GetFactory().GetContact(JobFactory.LibraryJob, contactUID);
                return contact?.CompanyName;
            } else {
                return string.Empty;
            }
        }

        /// <summary>
        /// Captions for indexed columns are resolved in a fixed order: price-category and
        /// alternate-scenario columns only when cost categories exist, then competitor columns,
        /// then the base caption. For example, base "TopLevelCategoryMarkup" at index 2 with only
        /// two price categories formats "3" into the PayItems_TopLevelCategoryMarkup resource
        /// string.
        /// </summary>
        public override string GetCaption(Job job, string baseColumnName, int index) {
            if (CostCategoryManager.NumberOfCostCategories > 0) {
                if (baseColumnName.StartsWith("TopLevelCategory")) {
                    // With no job the category array is empty, so every index falls back to its
                    // 1-based number.
                    PriceCategory[] priceCategories = (job == null) ? new PriceCategory[0] : PriceCategoryFactory.GetFactory().GetPriceCategories(job);
                    // When there are fewer price categories than the index, the caption uses the
                    // 1-based index instead.
                    return string.Format(UIContent.ResourceManager.GetString("PayItems_" + baseColumnName), (index < priceCategories.Length) ? priceCategories[index].Description : (index + 1).ToString());
                } else if (job != null) {
                    // The scenario is resolved from the column index; when none is found the code
                    // falls through to the competitor check and then the base caption.
                    if (baseColumnName == "AlternateScenarioTotalPrice") {
                        var alternateScenario = PayItem.GetAlternateScenarioFromColumnIndex(job, index);
                        if (alternateScenario != null) {
                            return string.Format(DefaultColumnCaptions.PayItems_AlternateScenarioTotalPrice, alternateScenario.Code);
                        }
                    } else if (baseColumnName == "AlternateScenarioUnitPrice") {
                        var alternateScenario = PayItem.GetAlternateScenarioFromColumnIndex(job, index);
                        if (alternateScenario != null) {
                            return string.Format(DefaultColumnCaptions.PayItems_AlternateScenarioUnitPrice, alternateScenario.Code);
                        }
                    }
                }
            }

            // Competitors are indexed in the order GetBusinessObjects returns them, so column
            // index 0 is the first competitor in that list.
            if (PayItem.IsCompetitorPayItemColumn(baseColumnName) && job != null) {
                var factory = CompetitorFactory.GetFactory();
                var competitors = factory.GetBusinessObjects(job).OfType<Competitor>().ToList();
                // An index beyond the competitor count gives an empty caption.
                if (index < competitors.Count) {
                    var competitor = competitors[index];
                    // The column name is tested for UnitPrice, then TotalPrice, then Variance; the
                    // caption is the competitor's company name, a line break and the localized
                    // label, and a name with none of these falls through to the base caption.
                    if (baseColumnName.Contains("UnitPrice")) {
                        return String.Format("{0}{1}{2}", GetCompetitorName(job, competitor.ContactUID), "\n", UIContent.CompetitorPayItmUnitPrice);
                    }
                    if (baseColumnName.Contains("TotalPrice")) {
                        return String.Format("{0}{1}{2}", GetCompetitorName(job, competitor.ContactUID), "\n", UIContent.CompetitorPayItemTotalPrice);
                    }
                    if (baseColumnName.Contains("Variance")) {
                        return String.Format("{0}{1}{2}", GetCompetitorName(job, competitor.ContactUID), "\n", UIContent.CompetitorPayItemVariance);
                    }
                } else { return string.Empty; }
            }
            return base.GetCaption(job, baseColumnName, index);
        }

        /// <summary>
        /// The base result decides whether extra checks run at all; each extra check replaces the
        /// result, so a false from any step is what the caller receives.
        /// </summary>
        protected override bool PreProcessDataColumnEvents(Job job, string columnName, ArrayList columnChangeInfos) {
            //perform validation asynchrously by default
            bool asyncValidation = base.PreProcessDataColumnEvents(job, columnName, columnChangeInfos);
            if (asyncValidation) {
                if (columnName == "IsSuspendedByUser") {
                    // Every cost item of each affected pay item is gathered so suspending the pay
                    // item can be validated against all of them at once.
                    List<CostItem> costItems = columnChangeInfos.OfType<ColumnChangeInfo>().Select(x => GetPayItem(job, x.mBusinessObjectUID)).ToList().SelectMany(x => x.CostItems.OfType<CostItem>()).ToList();
                    // Prompts are allowed only when not on the business object thread, where a
                    // user can answer them.
                    asyncValidation = CostItemFactory.GetFactory().ValidateSuspendCostItems(costItems, false, !IsBusinessObjectThread);
                } else if (columnName == "OriginalForecastQuantity" && !IsBusinessObjectThread && UIHelper.IsUserInteractionAllowed) {
                    bool hasCostItems = false;
                    foreach (ColumnChangeInfo info in columnChangeInfos) {
                        // Only a change to zero forecast quantity on an item with working leaf
                        // cost items prompts the user.
                        if ((info.mProposedValue as Quantity) is Quantity { StoredValue: 0 }) {
                            PayItem payItem = GetPayItem(job, info.mBusinessObjectUID);
                            if (payItem is not null) {
                                // An affected cost item must be driven by the pay item's quantity,
                                // be a leaf and have non-zero hours; the first such item ends the
                                // scan.
                                if (payItem.CostItems.OfType<CostItem>().Any(ci => ci.QuantityDriver.IsPayItem && ci.IsLeaf && ci.Hours != 0)) {
                                    hasCostItems = true;
                                    break;
                                }
                            }
                        }
                    }
                    if (hasCostItems) {
                        // The user's answer becomes the returned value, so declining the zero
                        // quantity turns the change down.
                        asyncValidation = CostItemFactory.PromptSetZeroQuantity();
                    }
                }
            }
            return asyncValidation;
        }

        public void SetPayItemOrderDirty(Job job) {
            // Inside a batch the reorder is deferred and done once when the batch finishes.
            if (!IsBatchOperationInProgress(job)) {
                ReorderPayItems(job);
            } else {
                // mJobsToReorder is a set, so many requests during one batch collapse into a
                // single ReorderPayItems when the batch finishes.
                mJobsToReorder.Add(job);
            }
        }

        /// <summary>
        /// Collects pay items whose suspension must be recalculated, per job; the set ignores
        /// repeats, and CalculateDirtySuspendedPayItems processes it when the batch ends.
        /// </summary>
        internal void BatchIsSuspendedDirty(PayItem payItem) {
            LinkedHashSet<PayItem> suspendedItems;
            if (!mDirtySuspendedItems.TryGetValue(payItem.JobAttachedTo, out suspendedItems)) {
                suspendedItems = new LinkedHashSet<PayItem>();
                mDirtySuspendedItems.Add(payItem.JobAttachedTo, suspendedItems);
            }
            suspendedItems.Add(payItem);
        }

        protected override void BeginBatchOperationEx(Job job) {
            // Each batch start replaces the job's earnings list with an empty one, discarding
            // entries from an earlier batch.
            mDirtyEarningsPayItems[job] = new ArrayList();
        }

        internal void CalculateDirtySuspendedPayItems(Job job) {
            if (mDirtySuspendedItems.TryGetValue(job, out LinkedHashSet<PayItem> suspendedItems)) {
                // The recalculation runs inside an employment batch so the employment changes it
                // causes are published together.
                using (new BatchHelper(job, EmploymentFactory.GetFactory())) {

                    // This needs to be done going bottom up
                    foreach (PayItem payItem in suspendedItems.OrderByDescending(p => p.HiddenSort)) {
                        payItem.CalculateIsSuspended();
                    }
                }
                // The job's entry is removed after processing; when no entry exists nothing is
                // done.
                mDirtySuspendedItems.Remove(job);
            }
        }

        public override bool IsAllowedToCloneRelation(Job job, BusinessObject bo, BusinessObject existingParent, string columnName) {
            // Budget links and hierarchy parents are not cloned with a pay item.
            if (columnName == "BudgetItemUID" || columnName == "ParentUID") {
                return false;
            } else {
                return base.IsAllowedToCloneRelation(job, bo, existingParent, columnName);
            }
        }

        internal void RequestOnTotalPriceUpdated(Job job) {
            // Inside a batch the update is recorded and processed when the batch finishes.
            if (IsBatchOperationInProgress(job)) {
                // mIsTotalPriceUpdated is a set, so several updates during one batch lead to one
                // refresh in HandleBatchOperationFinished.
                mIsTotalPriceUpdated.Add(job);
            } else {
                OnTotalPriceUpdated(job);
            }
        }

        /// <summary>
        /// A null pay item is ignored. The per-job list normally comes from BeginBatchOperationEx,
        /// but a missing or null entry is replaced here, so a request is kept until the job's next
        /// batch finishes.
        /// </summary>
        protected internal void RequestEarningsCalculation(PayItem payItem) {
            if (payItem != null) {
                if (!mDirtyEarningsPayItems.TryGetValue(payItem.JobAttachedTo, out ArrayList dirtyEarningPayItems) || dirtyEarningPayItems == null) {
                    dirtyEarningPayItems = new ArrayList();
                    mDirtyEarningsPayItems[payItem.JobAttachedTo] = dirtyEarningPayItems;
                }

                // The list is kept sorted by the pay item's default comparison so BinarySearch
                // both detects duplicates and gives the insertion point (~index) for new entries.
                int insertionIndex = dirtyEarningPayItems.BinarySearch(payItem);
                if (insertionIndex < 0) {
                    dirtyEarningPayItems.Insert(~insertionIndex, payItem);
                }
            }
        }

        /// <summary>
        /// Runs only for data saved before the given version, and only touches live rows that lack
        /// a PositionCode while the table still has a PayItemOrder column.
        /// </summary>
        protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table) {
            if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "21.1.0.3")) {
                foreach (DataRow dataRow in table.Rows) {
                    if (dataRow.RowState != DataRowState.Deleted && dataRow.RowState != DataRowState.Detached && table.Columns.Contains("PayItemOrder") && dataRow.IsNull("PositionCode")) {
                        // Older data kept the position in PayItemOrder; it is copied over and
                        // HiddenSort derived from it.
                        string positionCode = dataRow["PayItemOrder"]?.ToString() ?? "";
                        dataRow["PositionCode"] = positionCode;
                        dataRow["HiddenSort"] = HiddenSortHelper.GetSortableCode(positionCode);
                    }
                }
            }
        }

        protected override string StoredUnitOfMeasureColumnName {
            get {
                return "StoredUoMUID";
            }
        }

        public override bool HasDisplayLevels {
            get {
                return true;
            }
        }

        protected override void GetUserResponsesEx(ColumnChangeRequest request) {
            if (request.mColumnName == "OriginalForecastQuantity") {
                // Forecast quantity changes reuse the cost item factory's take-off quantity
                // response, so the same question covers both objects.
                CostItemFactory.GetFactory().GetTakeOffQuantityChangingResponse(request);
            }
        }

        /// <summary>
        /// Returns a message blocking the lock, or null when locking may proceed. A pay item with
        /// two level-one cost items cannot map to a single locked cost item. A zero forecast
        /// quantity is rejected unless the cost item allows zero take-off.
        /// </summary>
        private string HandlePayItemLockedChanging(Job job) {
            // Pay items are walked in HiddenSort order, so the first offending item in position
            // order is the one reported.
            foreach (PayItem payItem in GetPayItems(job, true)) {
                CostItem levelOneCostItem = null;
                foreach (CostItem costItem in payItem.CostItems) {
                    if (costItem.IsLevelOne) {
                        // A second level-one cost item under the same pay item blocks the lock
                        // immediately with the job code and position code.
                        if (levelOneCostItem != null) {
                            return string.Format(UIContent.UnableToLockJob, job.Code, payItem.PositionCode);
                        } else {
                            levelOneCostItem = costItem;
                        }
                    }
                }
                // The zero test only applies when exactly one level-one cost item was found for
                // the pay item.
                if (levelOneCostItem != null && payItem.OriginalForecastQuantity.Value == 0 && !levelOneCostItem.CanHaveZeroTakeOffQuantity) {
                    return string.Format(UIContent.UnableToLockJob2, job.Code, payItem.PositionCode);
                }

                List<CostItem> errorCostItems = new List<CostItem>();
                Dictionary<PayItem, CostItem> costItemsByPayItem = new Dictionary<PayItem, CostItem>();
                // The hierarchy check does not depend on the current pay item, yet it runs inside
                // the loop; the first pay item returns its result.
                FindPayItemsRecursive(job, null, null, costItemsByPayItem, errorCostItems);

                if (errorCostItems.Any()) {
                    // Error cost items are listed one per line in HiddenSort order, using each
                    // item's ToString.
                    return string.Format(UIContent.UnableToLockJob_Hierarchy, job.Code, string.Join(Environment.NewLine, errorCostItems.OrderBy(c => c.HiddenSort).Select(ci => ci.ToString()).ToArray()));
                } else {
                    // A parent pay item whose matched cost item is not a detail source would lose
                    // its children's costs once locked.
                    List<CostItem> missingCostItems = costItemsByPayItem.Where(kvp => kvp.Value != null && kvp.Key.HasChildren && !kvp.Value.CostSource.IsDetail).Select(kvp => kvp.Value).OrderBy(c => c.HiddenSort).ToList();

                    if (missingCostItems.Any()) {
                        return string.Format(UIContent.UnableToLockJob_PlugQuote, job.Code, string.Join(Environment.NewLine, missingCostItems.Select(ci => ci.ToString()).ToArray()));
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Called from HandleJobsUpdated after PayItemLocked changes. When the job is locked, each
        /// pay item is paired with one cost item; if the pairing reports errors no changes are
        /// made. When unlocked, parent pay items lose their CBS cost item assignments.
        /// </summary>
        private void EnforcePayItemLockedJobRules(Job job) {
            if (job.PayItemLocked) {
                // One batch spans cost items and pay items so the many assignment changes are
                // published together when it ends.
                using (new BatchHelper(job, CostItemFactory.GetFactory(), this)) {
                    Dictionary<PayItem, CostItem> costItemsByPayItem = new Dictionary<PayItem, CostItem>();
                    List<CostItem> errorCostItems = new List<CostItem>();
                    FindPayItemsRecursive(job, null, null, costItemsByPayItem, errorCostItems);

                    if (errorCostItems.Count == 0) {
                        // Unmatched pay items contribute null values to this set, which does not
                        // affect Contains checks on real cost items.
                        HashSet<CostItem> assignedCostItems = new HashSet<CostItem>(costItemsByPayItem.Values);
                        // Clears assignments from CBS items that the pairing did not claim, so
                        // each locked pay item owns exactly one cost item.
                        foreach (CostItem costItem in CostItemFactory.GetFactory().GetBusinessObjects(job).Cast<CostItem>().Where(costItem =>
                            costItem.IsCBSItem && costItem.PayItemUID != Guid.Empty && !assignedCostItems.Contains(costItem)).ToList()) {
                            costItem.ClearPayItemAssignment(false);
                        }
                        //iterate in the order of the PositionCode to ensure the PayItems are attached to the CostItem in the correct order
                        foreach (KeyValuePair<PayItem, CostItem> kvp in costItemsByPayItem.OrderBy(p => p.Key.HiddenSort)) {
                            bool costSegmentUpdated = false;
                            // Unmatched pay items get a newly created locked cost item, and only
                            // those need their cost segment refreshed.
                            if (kvp.Value == null) {
                                // A null template means the locked cost item is created without
                                // copying from another item.
                                kvp.Key.CreateLockedCostItem(null);
                                costSegmentUpdated = true;
                            } else {
                                kvp.Key.AttachCostItem(kvp.Value);
                            }
                            // Every pair, matched or newly created, has its locked cost item
                            // refreshed after attachment.
                            kvp.Key.UpdateLockedCostItem();
                            if (costSegmentUpdated) {
                                kvp.Key.UpdateCostSegment();
                            }
                        }
                        // A final full reorder renumbers position codes and, in a locked job,
                        // refreshes the locked cost items again.
                        ReorderPayItems(job);
                    }
                }

            } else {
                using (new BatchHelper(job, CostItemFactory.GetFactory(), this)) {
                    foreach (CostItem costItem in CostItemFactory.GetFactory().GetBusinessObjects(job)) {
                        if (costItem.IsCBSItem) {
                            // When unlocking, parent pay items cannot hold cost items, so their
                            // CBS assignments are cleared.
                            if (costItem.PayItem?.HasChildren ?? false) {
                                costItem.ClearPayItemAssignment(true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pairs each pay item with one cost item: first by PayItemCreatorUID, else by a unique
        /// candidate at the matching level. Child cost items of the parent that no pay item claims
        /// are reported as errors. A pay item left unmatched maps to null.
        /// </summary>
        private void FindPayItemsRecursive(Job job, PayItem parentPayItem, CostItem parentCostItem, Dictionary<PayItem, CostItem> costItemsByPayItem, List<CostItem> errorCostItems) {
            // Children of parentPayItem come sorted by HiddenSort; a null parent gives the
            // top-level items, whose ParentUID is Guid.Empty.
            ArrayList payItems = GetPayItems(job, parentPayItem);
            if (payItems.Count > 0) {
                //clone into a new list so that the foreach can safely remove items
                List<CostItem> attachableCostItems = parentCostItem?.ChildCostItems.ToList() ?? new List<CostItem>();

                foreach (PayItem payItem in payItems) {
                    // A creator match is searched in the whole job, not only under parentCostItem,
                    // so it wins even across branches.
                    CostItem costItem = CostItemFactory.GetFactory().GetBusinessObjects(job, "PayItemCreatorUID", payItem.UID).OfType<CostItem>().FirstOrDefault();
                    if (costItem == null) {
                        //for predefined items the CostItem.LineID, PayItem.PositionCode, and the order in the hierarchy are always the same
                        //but those items are already associated via the PayItemCreatorUID
                        //for standard items the order in the hierarchy is used
                        CostItem[] candidateCostItems;
                        if (parentPayItem == null) {
                            // At the top level the candidates are the pay item's level-one cost
                            // items.
                            candidateCostItems = payItem.LevelOneCostItems.Cast<CostItem>().ToArray();
                        } else if (parentCostItem != null) {
                            // Below the top level the candidates are the pay item's cost items
                            // that sit directly under the cost item matched to its parent pay
                            // item.
                            candidateCostItems = payItem.CostItems.Cast<CostItem>().Where(ci => ci.ParentCostItem == parentCostItem).ToArray();
                        } else {
                            // When the parent pay item found no cost item, the child can still be
                            // matched by creator UID but not by position.
                            candidateCostItems = Array.Empty<CostItem>();
                        }
                        // With zero or several candidates no match is made, so ambiguity is not
                        // guessed.
                        if (candidateCostItems.Length == 1) {
                            costItem = candidateCostItems[0];
                        }
                    }
                    if (costItem != null) {
                        // Remove is a no-op for a cost item that is not a child of parentCostItem,
                        // such as one matched by creator UID elsewhere.
                        attachableCostItems.Remove(costItem);
                    }

                    if (costItemsByPayItem != null) {
                        costItemsByPayItem.Add(payItem, costItem);
                    }


                    // Recursion runs depth first, so a whole branch is paired before the next
                    // sibling. For example, pay item 1 matched to cost item A with children A1,
                    // A2, A3, and pay items 1.1 and 1.2 matched to A1 and A2, leaves A3 reported.
                    FindPayItemsRecursive(job, payItem, costItem, costItemsByPayItem, errorCostItems);
                }

                //payItem not attached to costItem
                errorCostItems.AddRange(attachableCostItems);
            }
        }

        /// <summary>
        /// Off the business object thread the call is queued with its arguments and returns at
        /// once; the queued run then takes the other branch.
        /// </summary>
        public void SetAllPriceLock(Job job, bool locked) {
            if (!IsBusinessObjectThread) {
                RequestWork(new Job[] { job }, this, "SetAllPriceLock", true, false, "", new object[] { job, locked });
                return;
            }

            // The filter is lazy: Any checks for work, and the loop re-evaluates it, checking each
            // item just before it is set, so only items that differ are changed.
            IEnumerable<PayItem> payItems = GetBusinessObjects(job).OfType<PayItem>().Where(pi => pi.PriceLocked != locked);
            if (payItems.Any()) {
                using (new BatchHelper(job, this)) {
                    foreach (PayItem payItem in payItems) {
                        payItem.PriceLocked = locked;
                    }
                    // The running work request is renamed to describe the toggle, using the
                    // column's caption and the factory's readable name.
                    if (CurrentWorkRequest != null) {
                        ((WorkRequest)CurrentWorkRequest).TaskName = string.Format("Toggle '{0}' = '{1}' for all {2}", GetColumnInfo("PriceLocked").CleanCaption, locked, HumanReadableName);
                    }
                }
            }
        }

        public void SetAllQuantityLock(Job job, bool locked) {
            if (!IsBusinessObjectThread) {
                RequestWork(new Job[] { job }, this, "SetAllQuantityLock", true, false, "", new object[] { job, locked });
                return;
            }

            // Same lazy filter as SetAllPriceLock: only pay items whose QuantityLocked differs
            // from the target are touched.
            IEnumerable<PayItem> payItems = GetBusinessObjects(job).OfType<PayItem>().Where(pi => pi.QuantityLocked != locked);

            if (payItems.Any()) {

                using (new BatchHelper(job, this)) {
                    foreach (PayItem payItem in payItems) {
                        payItem.QuantityLocked = locked;
                    }
                    if (CurrentWorkRequest != null) {
                        ((WorkRequest)CurrentWorkRequest).TaskName = string.Format("Toggle '{0}' = '{1}' for all {2}", GetColumnInfo("QuantityLocked").CleanCaption, locked, HumanReadableName);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the lock setters, every pay item is set to the job's PricePrecision whether or
        /// not it already matches.
        /// </summary>
        public void ResetRoundingPrecision(Job job) {
            if (!IsBusinessObjectThread) {
                // The task name is built on the caller's thread so the queued request already
                // carries a readable description.
                string taskName = string.Format("Reset '{0}' = '{1}' for all {2}", GetColumnInfo("RoundingPrecision").CleanCaption, job.PricePrecision, HumanReadableName);
                RequestWork(new Job[] { job }, this, "ResetRoundingPrecision", true, false, taskName, new object[] { job });
                return;
            }

            using (new BatchHelper(job, this)) {
                foreach (PayItem payItem in GetBusinessObjects(job)) {
                    payItem.RoundingPrecision = job.PricePrecision;
                }
            }
        }

        /// <summary>
        /// Clears the per-job entries and unsubscribes the handlers that PostJobLoaded added, so
        /// callbacks no longer reach a closed job; the base handler runs last.
        /// </summary>
        public override void HandleJobClosing(Job job) {
            mPriceCalculators.Remove(job);
            mDirtyProposalJobs.Remove(job);
            mDirtyEarningsPayItems.Remove(job);
            mIsTotalPriceUpdated.Remove(job);
            mCurrentPrices.Remove(job);
            mIsEnforcingPayItemLockedJobRules.Remove(job);
            mDirtySuspendedItems.Remove(job);
            CostItemFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(job, HandleCostItemsUpdated);
            EmploymentFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(job, HandleEmploymentsUpdated);
            PriceCategoryFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(job, HandlePriceCategoriesChanged);

            RemoveBusinessObjectsChangedEventHandler(job, HandlePayItemsChanged);
            RemoveCurrentPriceChangedEventHandler(job, CompetitorFactory.GetFactory().HandlePriceUpdated);

            base.HandleJobClosing(job);
        }

        /// <summary>
        /// One calculator per job is created on first use and kept until HandleJobClosing removes
        /// it; a null entry is replaced.
        /// </summary>
        public PriceCalculatorRedux GetPriceCalculatorRedux(Job job) {
            if (!mPriceCalculators.TryGetValue(job, out PriceCalculatorRedux priceCalculator) || priceCalculator == null) {
                priceCalculator = new PriceCalculatorRedux(job);
                mPriceCalculators[job] = priceCalculator;
            }
            return priceCalculator;
        }

        internal void CalculateBalancedUnitPrice(Job job) {
            GetPriceCalculatorRedux(job).CalculateBalancedUnitPrice();
        }

        /// <summary>
        /// Outside a batch the balanced unit price is calculated at once; inside, the job is
        /// recorded in mDirtyProposalJobs and handled when the batch finishes.
        /// </summary>
        internal void RequestRecalcProposal(Job job) {
            if (!IsBatchOperationInProgress(job)) {
                CalculateBalancedUnitPrice(job);
            } else {
                mDirtyProposalJobs.Add(job);
            }
        }

        public override void PostCurrencyExchangeRateUpdated(Job job, Guid currencyUid) {
            // An exchange rate change can alter converted prices, so the proposal is recalculated,
            // deferred if a batch is open.
            RequestRecalcProposal(job);
        }

        /// <summary>
        /// Each auto-price method forwards to the job's cached calculator and returns its result;
        /// overwriteLockedItems is passed through unchanged.
        /// </summary>
        public PriceCalculatorRedux.Result AutoPriceUnitPricesBasedOnDirectCosts(Job job, bool overwriteLockedItems) {
            PriceCalculatorRedux priceCalculator = GetPriceCalculatorRedux(job);
            return priceCalculator.AutoPriceUnitPricesBasedOnDirectCosts(overwriteLockedItems);
        }

        public PriceCalculatorRedux.Result AutoPriceUnitPricesBasedOnAllCosts(Job job, bool overwriteLockedItems) {
            PriceCalculatorRedux priceCalculator = GetPriceCalculatorRedux(job);
            return priceCalculator.AutoPriceUnitPricesBasedOnAllCosts(overwriteLockedItems);
        }

        public PriceCalculatorRedux.Result AutoPriceUnitPricesBasedOnHighQuantity(Job job, bool overwriteLockedItems) {
            PriceCalculatorRedux priceCalculator = GetPriceCalculatorRedux(job);
            return priceCalculator.AutoPriceUnitPricesBasedOnHighQuantity(overwriteLockedItems);
        }

        public PriceCalculatorRedux.Result AutoPriceUnitPricesBasedOnUnbalancedMethod(Job job, bool overwriteLockedItems) {
            PriceCalculatorRedux priceCalculator = GetPriceCalculatorRedux(job);
            return priceCalculator.AutoPriceUnitPricesBasedOnUnbalancedMethod(overwriteLockedItems);
        }

        public PriceCalculatorRedux.Result AutoPriceUnitPricesCustom(Job job, bool overwriteLockedItems) {
            PriceCalculatorRedux priceCalculator = GetPriceCalculatorRedux(job);
            return priceCalculator.AutoPriceUnitPricesCustom(overwriteLockedItems);
        }

        public double GetCurrentPrice(Job job) {
            // Uses the cached price when one exists for the job.
            return GetCurrentPrice(job, true);
        }

        /// <summary>
        /// NaN marks a missing cache entry; the fallback sums total prices of non-suspended leaf
        /// items only, so parents are not counted twice.
        /// </summary>
        public double GetCurrentPrice(Job job, bool useCache) {
            double currentPrice = double.NaN;
            if (useCache) {
                // mCurrentPrices is written under the same lock in HandleBatchOperationFinished,
                // so readers never see a half-updated entry.
                lock (mCurrentPrices) {
                    if (mCurrentPrices.ContainsKey(job)) {
                        currentPrice = mCurrentPrices[job];
                    }
                }
            }
            // Example: leaf items priced 100 and 250 plus a suspended leaf priced 50 give 350;
            // parent items are skipped.
            if (double.IsNaN(currentPrice)) {
                currentPrice = 0;
                foreach (PayItem payItem in GetBusinessObjects(job)) {
                    if (!payItem.IsSuspended && payItem.IsLeaf) {
                        currentPrice += payItem.TotalPrice;
                    }
                }
            }
            return currentPrice;
        }

        /// <summary>
        /// Always summed fresh with no cache. Example: a leaf with forecast quantity 10, pay
        /// quantity 8 and unit price 5 adds 50, or 40 if its payment method is fixed final pay.
        /// Stored values are used, so the total is in stored units.
        /// </summary>
        public double GetForecastPrice(Job job) {
            double forecastPrice = 0;
            double cost = 0;
            foreach (PayItem payItem in GetBusinessObjects(job)) {
                if (payItem.IsLeaf && !payItem.IsSuspended) {
                    // Fixed final pay items are priced on pay quantity; others on forecast
                    // quantity.
                    cost = (payItem.PaymentMethod.IsFixedFinalPay) ? payItem.OriginalPayQuantity.StoredValue : payItem.OriginalForecastQuantity.StoredValue;
                    forecastPrice += cost * payItem.UnitPrice.StoredValue;
                }
            }
            return forecastPrice;
        }

        public static PayItemFactory GetFactory() {
            return mInstance;
        }

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues) {
            return new PayItem(job, columnValues, this);
        }

        protected override BusinessObject CreateDefaultBusinessObject(Job job) {
            return CreatePayItem(job);
        }

        /// <summary>
        /// Creation goes through the base CreateBusinessObject with command objects; CreateCommand
        /// builds the PayItem bound to the job.
        /// </summary>
        public PayItem CreatePayItem(Job job) {
            return (PayItem)CreateBusinessObject(job, new CreateCommand(job), new GetCommand());
        }

        /// <summary>
        /// Created at type initialization, which also runs the private constructor's job-factory
        /// subscriptions.
        /// </summary>
        private static readonly PayItemFactory mInstance = new PayItemFactory();
        private EventHandlerList mCurrentPricesChangedEvents = new EventHandlerList();
        /// <summary>
        /// Price calculators per job, created lazily by GetPriceCalculatorRedux.
        /// </summary>
        private Dictionary<Job, PriceCalculatorRedux> mPriceCalculators = new Dictionary<Job, PriceCalculatorRedux>();
        /// <summary>
        /// Jobs whose balanced unit price must be recalculated when their batch finishes.
        /// </summary>
        private HashSet<Job> mDirtyProposalJobs = new HashSet<Job>();
        /// <summary>
        /// Per-job list of pay items awaiting earnings calculation, kept sorted so each item
        /// appears once.
        /// </summary>
        private Dictionary<Job, ArrayList> mDirtyEarningsPayItems = new Dictionary<Job, ArrayList>();
        private Dictionary<Job, LinkedHashSet<PayItem>> mDirtySuspendedItems = new Dictionary<Job, LinkedHashSet<PayItem>>(); // keeping track of what is isSuspended, instead of scanning through all PayItems repeatedly
        /// <summary>
        /// Jobs whose total price changed during a batch; the change is processed in
        /// HandleBatchOperationFinished.
        /// </summary>
        private HashSet<Job> mIsTotalPriceUpdated = new HashSet<Job>();
        /// <summary>
        /// Last computed current price per job; a missing entry makes GetCurrentPrice sum the items
        /// fresh.
        /// </summary>
        private Dictionary<Job, double> mCurrentPrices = new Dictionary<Job, double>();
        /// <summary>
        /// Only the key matters to IsEnforcingPayItemLockedJobRules; the job code stored as value
        /// is not read here.
        /// </summary>
        private Dictionary<Job, string> mIsEnforcingPayItemLockedJobRules = new Dictionary<Job, string>();
        /// <summary>
        /// Jobs whose position codes must be renumbered when their batch finishes.
        /// </summary>
        private HashSet<Job> mJobsToReorder = new HashSet<Job>();
        /// <summary>
        /// Lazily built, sorted list of columns that stay editable once a budget exists.
        /// </summary>
        private string[] mColumnNamesEditableWhenBudgetExists;
        private LinkedHashSet<string> mCurrentBudgetColumns;
        private LinkedHashSet<string> mOriginalBudgetColumns;
        private Filter mCostItemFilter;
        /// <summary>
        /// Counts entries into HandleBatchOperationFinished; reset to zero on every exit.
        /// </summary>
        private int mDepth;
        /// <summary>
        /// Keys for stored user decisions and for entries in the userResponses table shared across
        /// the insert and copy steps.
        /// </summary>
        private const string PayItemInsertionResponseCode = "PayItemInsertionDecision";
        private const string MakePayItemBranchResponseCode = "MakePayItemBranch";
        private const string CostItemAssignToPayItemResponseCode = "AssignCostItemToPayItemDecision";
        private const string CostItemCopyKey = "CopyCostItemDialog";
        private const string PayItemCopyKey = "CopyPayItemDialog";
        private const string CostItemDetailKey = "CostItemDetailKey";
        private const string CostItemPlugKey = "CostItemPlugKey";

        protected class GetCommand : GetBusinessObjectCommand {
            public GetCommand() {
            }
        }

        /// <summary>
        /// Keeps the job because NewBusinessObject receives only the factory.
        /// </summary>
        protected class CreateCommand : CreateBusinessObjectCommand {
            public CreateCommand(Job job) {
                mJob = job;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory) {
                return new PayItem(mJob, (PayItemFactory)factory);
            }

            private Job mJob;
        }

        /// <summary>
        /// Orders pay items by HiddenSort using invariant-culture comparison; any argument that is
        /// not a PayItem, including null, throws ArgumentException.
        /// </summary>
        internal class PayItemOrderComparer : IComparer {
            public int Compare(object a, object b) {
                PayItem payItemA = a as PayItem;
                if (payItemA != null) {
                    PayItem payItemB = b as PayItem;
                    if (payItemB != null) {
                        return Comparer.DefaultInvariant.Compare(payItemA.HiddenSort, payItemB.HiddenSort);
                    }
                }
                throw new ArgumentException();
            }

            public static PayItemOrderComparer Instance = new PayItemOrderComparer();
        }

        public delegate void CurrentPriceChangedEventHandler(Job job, double currentPrice);

        /// <summary>
        /// This overload sorts the list returned by GetBusinessObjects itself, while the parent
        /// overload sorts a copy.
        /// </summary>
        public System.Collections.ArrayList GetPayItems(Job job, bool sort) {
            ArrayList payItems = GetBusinessObjects(job);
            if (sort && payItems.Count > 0) {
                payItems.Sort(PayItemOrderComparer.Instance);
            }
            return payItems;
        }

        public System.Collections.ArrayList GetPayItems(Job job, PayItem parent) {
            // A null parent queries ParentUID equal to Guid.Empty, giving the top-level pay items.
            ArrayList payItems = new ArrayList(GetBusinessObjects(job, "ParentUID", (parent?.UID ?? Guid.Empty)));
            if (payItems.Count > 0) {
                payItems.Sort(PayItemOrderComparer.Instance);
            }
            return payItems;
        }

        public PayItem GetPayItem(Job job, Guid UID) {
            return (PayItem)GetBusinessObject(job, UID);
        }

        /// <summary>
        /// Runs when a value is typed into a new row before any object exists. Setting aborted
        /// tells the caller that the value was rejected or that objects were created here; a
        /// returned list holds those objects.
        /// </summary>
        protected override List<BusinessObject> PreCreateBusinessObjects(Job job, ArrayList defaultParents, string columnName, ref object proposedValue, out bool aborted) {
            aborted = false; //Assumes unless the subclass changes it
            if (columnName == "OriginalPayQuantity" || columnName == "OriginalForecastQuantity") {
                string error = null;
                // Quantity columns reject negative values here before any objects are created;
                // zero is allowed.
                if ((double)proposedValue < 0) {
                    error = UIContent.ValidateNumericNegative;
                }
                if (error != null) {
                    aborted = true;
                    ErrorHandler.Instance.ShowError(error);
                }
            } else if (columnName == "PositionCode") {
                // If the cleaned code is already taken, a new item is inserted at that position.
                // For example, typing "3" while "3" exists inserts a new item before it; after
                // renumbering the new item is "3" and the old one "4".
                if (proposedValue is string positionCode && ValidatePositionCode(positionCode, out string cleanedCode)) {
                    PayItem existingPayItem = (PayItem)GetBusinessObject(job, "PositionCode", proposedValue);
                    if (existingPayItem != null) {
                        aborted = true;
                        PayItem insertedPayItem = (PayItem)RequestWork(new Job[] { job }, this, "InsertPayItem", true, false, "Insert Pay Item", new object[] { job, existingPayItem });
                        return new List<BusinessObject> { insertedPayItem };
                    } else {
                        // A code like "3.2" splits into parent "3" and index "2"; a code without a
                        // dot (index 0 from LastIndexOf would also fail the > 0 test) is handled
                        // as top level.
                        int lastIndexOfDot = cleanedCode.LastIndexOf(".");
                        if (lastIndexOfDot > 0) {
                            string parentPositionCode = cleanedCode.Substring(0, lastIndexOfDot);
                            PayItem parentPayItem = (PayItem)GetBusinessObject(job, "PositionCode", parentPositionCode);
                            if (parentPayItem != null) {
                                // A trailing part that is not an integer skips the
                                // insert-before-first-child case and goes straight to the branch
                                // decision.
                                if (int.TryParse(cleanedCode.Substring(lastIndexOfDot + 1), out int index)) {
                                    // An index of 0 means "insert before the first child", so a
                                    // new item is inserted ahead of the existing ".1" sibling.
                                    if (index < 1) {
                                        // Example: typing "3.0" under an existing "3" inserts the
                                        // new item ahead of "3.1".
                                        PayItem otherPayItem = GetBusinessObject(job, "PositionCode", parentPositionCode + ".1") as PayItem;
                                        if (otherPayItem != null) {
                                            aborted = true;
                                            PayItem insertedPayItem = (PayItem)RequestWork(new Job[] { job }, this, "InsertPayItem", true, false, "Insert Pay Item", new object[] { job, otherPayItem });
                                            return new List<BusinessObject> { insertedPayItem };
                                        }
                                    }
                                }
                                // When the parent exists and the code is free, e.g. "3.5" under
                                // "3" with two children, the user may accept making it a branch; a
                                // new child is then appended and numbered "3.3" by the reorder.
                                if (GetBranchDecision(new PayItem[] { parentPayItem })) {
                                    aborted = true;
                                    return ((ArrayList)RequestWork(new Job[] { job }, this, "CreateSubordinates", true, false, null, new object[] { new ArrayList { parentPayItem } })).OfType<BusinessObject>().ToList();
                                }
                            }
                        } else { //non-negative number less than 1
                            // A top-level code other than 0, or one that is not found, falls
                            // through and is created normally at the end.
                            if (int.TryParse(cleanedCode, out int index)) {
                                if (index < 1) {
                                    // Top-level code 0 inserts ahead of the existing item "1".
                                    PayItem otherPayItem = GetBusinessObject(job, "PositionCode", "1") as PayItem;
                                    if (otherPayItem != null) {
                                        aborted = true;
                                        PayItem insertedPayItem = (PayItem)RequestWork(new Job[] { job }, this, "InsertPayItem", true, false, null, new object[] { job, otherPayItem });
                                        return new List<BusinessObject> { insertedPayItem };
                                    }
                                }
                            }
                        }
                    }
                }
                // The typed position code is never stored directly; numbering is always assigned
                // by reordering.
                proposedValue = null;
            }
            return null;
        }

        /// <summary>
        /// Normalizes each dot-separated segment through int parsing, e.g. " 01.002 " becomes
        /// "1.2". Any non-integer segment, including an empty one from "1..2", fails validation.
        /// Negative segments parse and are kept.
        /// </summary>
        public static bool ValidatePositionCode(string positionCode, out string cleanedCode) {
            // On any failure cleanedCode stays null.
            cleanedCode = null;
            if (string.IsNullOrWhiteSpace(positionCode)) {
                return false;
            }

            var builder = new System.Text.StringBuilder();
            foreach (string s in positionCode.Trim().Split('.')) {
                // int.TryParse accepts surrounding spaces and a sign in each segment, so " 01 . 2"
                // also cleans to "1.2".
                if (!int.TryParse(s, out int value)) {
                    return false;
                }
                if (builder.Length > 0) {
                    builder.Append('.');
                }
                builder.Append(value);
            }
            cleanedCode = builder.ToString();
            return true;
        }

        public override InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest) {
            InsertActionFlags actionFlags = InsertActionFlags.None;
            // No insert of any kind is allowed once the job's original budget is established.
            if (!job.IsOriginalBudgetEstablished) {
                if (dest is PayItem destinationPayItem) {
                    if (source is PayItem sourcePayItem) { //don't paste the same or any ancestor
                        if (sourcePayItem != destinationPayItem && !sourcePayItem.IsParentOf(destinationPayItem)) {
                            // A pay item dropped on another pay item can be cut or replace; when
                            // the destination cannot take subordinates, the Sibling flag is added
                            // as well.
                            actionFlags = InsertActionFlags.Cut | InsertActionFlags.Replace;
                            if (!destinationPayItem.CanInsertSubordinate) {
                                actionFlags |= InsertActionFlags.Sibling; //cause basicallly a sibling is created
                            }
                        }
                    } else if (source is CostItem costItem) {
                        // A cost item may only be assigned within its own job, to a pay item that
                        // accepts cost items, and only if the cost item allows reassignment.
                        if (destinationPayItem.CanInsertCostItem && costItem.JobAttachedTo.Equals(destinationPayItem.JobAttachedTo) && costItem.CanBeReassignedToPayItem) {
                            actionFlags = InsertActionFlags.Insert;
                        }

                    }
                } else {
                    // A drop onto anything other than a pay item allows only a cut.
                    actionFlags = InsertActionFlags.Cut;
                }
            }
            return actionFlags;
        }

        /// <summary>
        /// Asks the user to confirm an insert before InsertBusinessObjects runs; false aborts it.
        /// The type of the first object decides the path for the whole list.
        /// </summary>
        protected override bool PreInsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses) {
            bool allowCopy = true;
            var message = new System.Text.StringBuilder(string.Format(UIContent.YouHaveOrdered, ((BusinessObject)objects[0]).PluralReadableName));
            Job sourceJob = ((BusinessObject)objects[0]).JobAttachedTo;
            if (objects[0] is PayItem) {
                BusinessObjectFactory.RemoveChildren(objects);
                bool displayedMessage = false;
                if (DragDropHelper.IsActionActive(InsertActionFlags.Cut, action) || DragDropHelper.IsActionActive(InsertActionFlags.Paste, action)) {
                    // Moving or pasting from an unlocked job into a locked one shows a warning
                    // first; cancel aborts, and OK records a setup-data-only copy and suppresses
                    // the later copy dialog.
                    if (job != sourceJob && !sourceJob.PayItemLocked && job.PayItemLocked) {
                        if (DisplayExcludingCostItemsMessage(sourceJob, job, userResponses, DragDropHelper.IsActionActive(InsertActionFlags.Paste, action))) {
                            displayedMessage = true;
                        } else {
                            return false;
                        }
                    }
                    // Inserting under parents, rather than replacing, needs locked cost item
                    // checks in a locked job and then the user's branch decision.
                    if (parentObjects != null && !DragDropHelper.IsActionActive(InsertActionFlags.Replace, action)) {
                        allowCopy = job.PayItemLocked ?
                            ValidateLockedCostItemsMove(sourceJob, job, parentObjects, objects, true)
                            : true;
                        if (!allowCopy || !GetBranchDecision(parentObjects.OfType<PayItem>().ToArray())) {
                            return false;
                        }
                    }
                }

                // Pasting into a locked job that maintains its CBS structure is stopped within the
                // same job when the message returns OK.
                if (DragDropHelper.IsActionActive(InsertActionFlags.Paste, action) && job.IsMaintainingCBSStructure && job.PayItemLocked) {
                    if (job == sourceJob) {
                        if (Utility.MessageBoxShow(UIContent.JobMainatinCBSStructureCopyPayItems, UIContent.Attention, MessageBoxButtons.OK) == DialogResult.OK) {
                            return false;
                        }
                    } else {
                        var builder = new StringBuilder();
                        // Lists each pasted pay item whose locked cost item has a like cost item
                        // in the target job; if any are listed, the paste stops when the message
                        // returns OK.
                        foreach (PayItem pi in objects) {
                            CostItem sourceLci = pi.LockedCostItem;
                            if (sourceLci != null) {
                                CostItem targetCi = sourceLci.GetLikeCostItem(job);
                                if (targetCi != null) {
                                    builder.AppendFormat("{0} '{1}': {2} => {3}\n", pi.ToString(), pi.PayItemID, sourceLci.ToString(), targetCi.ToString());
                                }
                            }
                        }
                        if (builder.Length > 0) {
                            builder.Insert(0, UIContent.JobMaintainCBSStructureCopyPayItemsLevelOne);
                            if (Utility.MessageBoxShow(builder.ToString(), UIContent.Attention, MessageBoxButtons.OK) == DialogResult.OK) {
                                return false;
                            }
                        }
                    }
                }
                // A cut within the same job asks a plain move confirmation; across jobs, and for
                // every copy, the copy options dialog is used unless the warning was already
                // shown.
                if (DragDropHelper.IsActionActive(InsertActionFlags.Cut, action)) {
                    if (job == sourceJob) {
                        message.AppendFormat("{0}.", UIContent.VerbMoved);
                        message.Append(UIContent.IsContinue);
                        allowCopy = GetInsertionConfirmation(PayItemInsertionResponseCode, message.ToString(), objects, null);
                    } else if (!displayedMessage) {
                        allowCopy = GetPayItemCopyResponse(job, objects, userResponses, PayItemCopyConfirmationDialog.MessageStyle.Move);
                    }
                } else if (!displayedMessage) {
                    allowCopy = GetPayItemCopyResponse(job, objects, userResponses, PayItemCopyConfirmationDialog.MessageStyle.Copy);
                }
            } else if (objects[0] is CostItem) { // Move/Copy CostItem
                // Cost items need at least one destination, and every destination pay item must
                // accept cost items.
                if (parentObjects == null || parentObjects.Count == 0 || parentObjects.OfType<PayItem>().Any(pi => !pi.CanInsertCostItem)) {
                    allowCopy = false;
                } else {
                    message.AppendFormat("{0}.", UIContent.VerbAssigned);
                    message.Append(UIContent.IsContinue);
                    allowCopy = GetInsertionConfirmation(CostItemAssignToPayItemResponseCode, message.ToString(), objects, null);

                    if (allowCopy) {
                        // Assigning cost items that have allocation enabled needs an extra
                        // confirmation.
                        if (objects.OfType<CostItem>().Any(x => x.IsAllocationEnabled)) {
                            allowCopy = BusinessObjectManager.Instance.GetConfirmationFromUser(UIContent.CostItemPromptAssignPayItemToAllocationItem, null);
                        }
                    }
                    if (allowCopy) {
                        //If we are assigning CostItems (including Unit) to a suspended PayItem, we only suspend the Resource (including Unit) CostItem through ValidateSuspendCostItems
                        if (parentObjects.OfType<PayItem>().Any(x => x.IsSuspended)) {
                            if (objects.OfType<CostItem>().Any(x => !x.IsSuspended)) {
                                allowCopy = CostItemFactory.GetFactory().ValidateSuspendCostItems(objects.OfType<CostItem>(), false, true);
                            }
                        }
                    }
                }
            }
            return allowCopy;
        }

        /// <summary>
        /// Decides whether pay items in a locked job may be moved under the given parents; prompts
        /// and errors are shown only when showPromptsAndErrors is true.
        /// </summary>
        public bool ValidateLockedCostItemsMove(Job srcJob, Job job, ArrayList parentObjects, ArrayList objects, bool showPromptsAndErrors) {
            bool allowCopy = true;
            // Moving locked pay items to the top level is refused.
            if (parentObjects == null || parentObjects.Count == 0) {
                //Don't allow them to move it up to the top even if the source has a few miscellaneous costitems because this would be too risky
                return false;
            }
            // Only pay items that have a locked cost item take part in the checks; the others are
            // skipped.
            var movingCostItems = objects.OfType<PayItem>().Select(pi => pi.LockedCostItem).Where(lci => lci != null).ToArray();
            var targetCostItems = parentObjects.OfType<PayItem>().Select(pi => pi.LockedCostItem).Where(lci => lci != null).ToArray();
            // Moving under a suspended or non-detail target requires the moving cost items to be
            // suspended as well.
            if (targetCostItems.Any(x => x.IsSuspended) || targetCostItems.Any(x => !x.CostSource.IsDetail)) {
                if (movingCostItems.Any(x => !x.IsSuspended)) {
                    allowCopy = CostItemFactory.GetFactory().ValidateSuspendCostItems(movingCostItems, false, showPromptsAndErrors);
                }
            }
            // The cost item factory makes the final decision on the move across jobs, using the
            // moving and target locked cost items.
            if (allowCopy && !CostItemFactory.GetFactory().OnIsMoveAllowed(srcJob, job, movingCostItems.OfType<ITrackable>(), targetCostItems.OfType<ITrackable>())) {
                allowCopy = false;
            }
            return allowCopy;
        }

        /// <summary>
        /// The first pay item's job decides the locking mode for the whole set.
        /// </summary>
        internal bool GetBranchDecision(PayItem[] payItems) {
            // Empty input or any item that cannot take subordinates is refused outright.
            if (payItems.Length == 0 || payItems.Any(pi => !pi.CanInsertSubordinate)) {
                return false;
            }
            if (!payItems[0].JobAttachedTo.PayItemLocked) { //If PayItemLocked, PayItems are always a branch
                // In an unlocked job the user is asked only when some item already holds cost
                // items; the wording differs for one or several items, and without cost items the
                // answer is true.
                if (payItems.Any(pi => pi.CostItems.Count > 0)) { //For both Costs/Prices and Quantities, need to direct user whether to insert.
                    if (payItems.Length == 1) {
                        return BusinessObjectManager.Instance.GetConfirmationFromUser(MakePayItemBranchResponseCode, string.Format(UIContent.ConfirmationGetPayItemBranchDecisionSingle, payItems[0].PositionCode), payItems[0], false, true);
                    } else {
                        return BusinessObjectManager.Instance.GetConfirmationFromUser(MakePayItemBranchResponseCode, UIContent.ConfirmationGetPayItemBranchDecisionMultiple, payItems[0], false, true);
                    }
                }
            }
            if (payItems[0].JobAttachedTo.PayItemLocked) {
                // In a locked job the decision is passed to the cost item factory for the locked
                // cost items.
                var lockedCostItems = payItems.Select(pi => pi.LockedCostItem).Where(lci => lci != null).ToArray();
                return CostItemFactory.GetFactory().GetBranchDecision(new ArrayList(lockedCostItems), false);
            }
            return true;
        }

        /// <summary>
        /// The message names both jobs with their lock states; its text depends on whether the
        /// operation is a copy or a move.
        /// </summary>
        private bool DisplayExcludingCostItemsMessage(Job sourceJob, Job destinationJob, Hashtable userResponses, bool isCopy) {
            string sourceCaption = sourceJob.PayItemLocked ? UIContent.PayItemLocked : UIContent.PayItemUnlocked;
            string destinationCaption = destinationJob.PayItemLocked ? UIContent.PayItemLocked : UIContent.PayItemUnlocked;
            if (Utility.MessageBoxShow(
                string.Format(isCopy ? UIContent.PayItemFactoryErrorUnlockedCostItemsNotCopied : UIContent.PayItemFactoryErrorUnlockedCostItemsNotMoved,
                    sourceJob.Code, sourceCaption, destinationJob.Code, destinationCaption),
                ErrorHandler.BidBuildMessageCaption, MessageBoxButtons.OKCancel) == DialogResult.Cancel) {
                return false;
            } else {
                // After the warning, only setup data is copied from an unlocked source into a
                // locked job.
                userResponses.Add(PayItemCopyKey, PayItemCopyConfirmationDialog.CopyOptions.SetupDataOnly);
                return true;
            }
        }

        /// <summary>
        /// The pay item copy dialog comes first; cost item copy options are only asked when
        /// everything is copied, and cancel at either step returns false.
        /// </summary>
        private bool GetPayItemCopyResponse(Job job, ArrayList objects, Hashtable userResponses, PayItemCopyConfirmationDialog.MessageStyle messageStyle) {
            if (!GetPayItemCopyConfirmation(userResponses, objects, messageStyle)) {
                return false;
            }
            // Cost item copy options are asked only when everything is copied.
            if (((PayItemCopyConfirmationDialog.CopyOptions)userResponses[PayItemCopyKey]).Equals(PayItemCopyConfirmationDialog.CopyOptions.All)) {
                return GetCopyConfirmation(userResponses);
            }
            return true;
        }

        /// <summary>
        /// The dialog's Name is the preference key for its "never ask again" choice; a cancel
        /// stores nothing and returns false.
        /// </summary>
        private bool GetPayItemCopyConfirmation(Hashtable userResponses, ArrayList sourceObjects, PayItemCopyConfirmationDialog.MessageStyle messageStyle) {
            bool allowCopy = true;
            bool isSourceJobPayItemLocked = false;

            if (sourceObjects.Count > 0) {
                // The source job's lock state tailors the dialog's message.
                isSourceJobPayItemLocked = ((PayItem)sourceObjects[0]).JobAttachedTo.PayItemLocked;
            }
            using (PayItemCopyConfirmationDialog copyOptionsDialog = new PayItemCopyConfirmationDialog()) {
                string userResponseKey = copyOptionsDialog.Name;
                var userResponse = UserPreferences.GetUserResponse(userResponseKey);
                bool showCopyOptions = true;
                // The dialog shows unless the user has saved "never ask again".
                if (userResponse == null || userResponse.Length == 0 || (userResponse.Length != 0 && !userResponse[0])) {
                    copyOptionsDialog.NeverAskAgain = false;
                    copyOptionsDialog.SetMessageStyle(messageStyle, isSourceJobPayItemLocked);
                    if (copyOptionsDialog.ShowDialog() == DialogResult.Cancel) {
                        allowCopy = false;
                        showCopyOptions = false;
                    } else {
                        UserPreferences.SaveUserResponse(userResponseKey, copyOptionsDialog.NeverAskAgain);
                    }
                }
                if (showCopyOptions) {
                    // These three keys are read later by CopyRescursive and CopyCostItem.
                    userResponses.Add(PayItemCopyKey, copyOptionsDialog.CopyOption);
                    userResponses.Add(CostItemDetailKey, copyOptionsDialog.CopyCostItemDetail);
                    userResponses.Add(CostItemPlugKey, copyOptionsDialog.CopyCostItemPlug);
                }
            }
            // Repaints the main window after the modal dialog closes.
            DialogManager.Instance.ActiveMdiParent?.Refresh();
            return allowCopy;
        }

        private bool GetCopyConfirmation(Hashtable userResponses) {
            bool allowCopy = true;
            using (CopyCostItemDialog copyDialog = new CopyCostItemDialog()) {
                // When the dialog reports NeverAskAgain, its current CopyOption is stored without
                // showing it.
                if (!copyDialog.NeverAskAgain) {
                    if (copyDialog.ShowDialog() == DialogResult.Cancel) {
                        allowCopy = false;
                    } else {
                        userResponses.Add(CostItemCopyKey, copyDialog.CopyOption);
                    }
                } else {
                    userResponses.Add(CostItemCopyKey, copyDialog.CopyOption);
                }
            }
            DialogManager.Instance.ActiveMdiParent?.Refresh();
            return allowCopy;
        }

        /// <summary>
        /// When the base refuses, a pay item with a locked cost item follows that cost item's
        /// answer, so both stay in step.
        /// </summary>
        protected override bool IsOkToAskWhenChangingUnitOfMeasure(BusinessObject businessObject) {
            bool allowsUoMCurrencyChange = base.IsOkToAskWhenChangingUnitOfMeasure(businessObject);
            if (!allowsUoMCurrencyChange) {
                if (businessObject is PayItem payItem) {
                    if (payItem.LockedCostItem is CostItem lockedCostItem) {
                        allowsUoMCurrencyChange = lockedCostItem.IsOkToAskWhenChangingUnitOfMeasure;
                    }
                }
            }
            return allowsUoMCurrencyChange;
        }

        /// <summary>
        /// Same rule as for units of measure: the locked cost item can allow the currency question
        /// when the base does not.
        /// </summary>
        protected override bool IsOkToAskWhenChangingCurrency(BusinessObject businessObject) {
            bool allowsUoMCurrencyChange = base.IsOkToAskWhenChangingCurrency(businessObject);
            if (!allowsUoMCurrencyChange) {
                if (businessObject is PayItem payItem) {
                    if (payItem.LockedCostItem is CostItem lockedCostItem) {
                        allowsUoMCurrencyChange = lockedCostItem.IsOkToAskWhenChangingCurrency;
                    }
                }
            }
            return allowsUoMCurrencyChange;
        }

        /// <summary>
        /// Factors are keyed by pay item UID. Example: {P: 0.5} for a pay item P whose locked cost
        /// item is C becomes {P: 0.5, C: 0.5}.
        /// </summary>
        protected override System.Collections.Hashtable ModifyConversionFactors(Job job, Hashtable factors) {
            Hashtable modifiedFactors = null;
            foreach (Guid uid in factors.Keys) {
                CostItem costItem = GetPayItem(job, uid)?.LockedCostItem;
                if (costItem != null) {
                    if (modifiedFactors == null) {
                        modifiedFactors = (Hashtable)factors.Clone();
                    }
                    // A pay item's conversion factor is also applied to its locked cost item.
                    modifiedFactors[costItem.UID] = factors[uid];
                }
            }
            // The factors table is cloned only when a locked cost item needs an entry, otherwise
            // the original is returned.
            if (modifiedFactors == null) {
                return factors;
            } else {
                return modifiedFactors;
            }
        }

        /// <summary>
        /// Runs after PreInsertBusinessObjects has approved the insert; the type of the first
        /// object picks the path, and a null result means nothing was inserted.
        /// </summary>
        protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses) {
            ArrayList inserted = null;

            // A null destination represents the top level when no parent is given.
            PayItem[] destinationPayItems = (parentObjects == null || parentObjects.Count == 0) ? new PayItem[] { null } : parentObjects.Cast<PayItem>().ToArray();

            // Move/Copy PayItem
            if (objects[0] is PayItem) {
                // The target price is read before the insert so it can be compared afterwards.
                PBSItem targetPrice = PBSItemFactory.GetFactory().GetPBSItem(job, PBSItemFactory.PredefinedID.TargetPrice);
                double priceBeforeInsertion = targetPrice.TotalCost;
                ArrayList payItems = new ArrayList(objects);
                // Sorting first keeps the relative order of the sources at the new location.
                payItems.Sort(PayItemOrderComparer.Instance); //Copy objects to a new location in the same order as the source
                bool replace = DragDropHelper.IsActionActive(InsertActionFlags.Replace, action);
                if (DragDropHelper.IsActionActive(InsertActionFlags.Cut, action)) {
                    // A move uses only the first destination, while a copy is repeated for every
                    // destination.
                    inserted = MovePayItems(job, payItems, destinationPayItems[0], replace, userResponses);
                } else {
                    inserted = CopyPayItems(job, payItems, destinationPayItems, replace, userResponses);
                }
                // Balanced prices are recalculated only when the target price is unchanged by the
                // insertion.
                if (priceBeforeInsertion == PBSItemFactory.GetFactory().GetPBSItem(job, PBSItemFactory.PredefinedID.TargetPrice).TotalCost) {
                    //This triggers because we don't know if the contingency factor is the same in the source as the destination
                    CalculateBalancedUnitPrice(job);
                }
            } else if (objects[0] is CostItem && (destinationPayItems[0] is not null) && !destinationPayItems[0].HasChildren) {
                inserted = InsertCostItems(job, destinationPayItems[0], objects);
            }
            return inserted;
        }

        private ArrayList MovePayItems(Job job, ArrayList sourcePayItems, PayItem destinationPayItem, bool insert, Hashtable userResponses) {
            if (sourcePayItems.Count > 0) {
                // The first item's job decides whether this is a same-job move or a move across
                // jobs.
                if (((PayItem)sourcePayItems[0]).JobAttachedTo.Equals(job)) {
                    return MovePayItemsSameJob(job, sourcePayItems, destinationPayItem, insert);
                } else {
                    return MovePayItemsDifferentJob(job, sourcePayItems, destinationPayItem, insert, userResponses);
                }
            } else {
                // An empty selection returns the shared empty list.
                return BusinessObjectFactory.mEmptyArrayList;
            }
        }

        /// <summary>
        /// With insert set, the items become siblings placed just before destinationPayItem;
        /// otherwise they are appended as children of destinationPayItem, or at the top level when
        /// it is null.
        /// </summary>
        private ArrayList MovePayItemsSameJob(Job job, ArrayList sourcePayItems, PayItem destinationPayItem, bool insert) {
            using (new BatchHelper(job, this)) {
                PayItem destinationParentPayItem = insert ? (PayItem)destinationPayItem?.Parent : destinationPayItem;

                ArrayList destinationPayItems = GetPayItems(job, destinationParentPayItem);

                foreach (PayItem payItem in sourcePayItems) {
                    // Moved items are first removed from the target sibling list so they are not
                    // counted twice when re-inserted.
                    destinationPayItems.Remove(payItem);
                }

                // Moving items can leave gaps in their old parent's numbering, so the whole job is
                // marked for renumbering as well as the local reorder below.
                SetPayItemOrderDirty(job);

                // Example: siblings A, B, C numbered 1, 2, 3 and an insert before B gives count 1,
                // so moved item X lands at index 1 and the result is A 1, X 2, B 3, C 4.
                int count = destinationPayItems.Count;
                if (insert && destinationPayItem != null) {
                    // BinarySearch needs the list sorted by HiddenSort, which GetPayItems
                    // guarantees. If the destination is not found, items are appended at the end.
                    int index = destinationPayItems.BinarySearch(destinationPayItem, PayItemOrderComparer.Instance);
                    if (index >= 0) {
                        count = index;
                    }
                }
                // A pay item that receives children can no longer hold cost items directly, so its
                // assignments are cleared.
                destinationParentPayItem?.ClearAssignedCostItems();

                Guid parentUID = destinationParentPayItem?.UID ?? Guid.Empty;
                foreach (PayItem payItem in sourcePayItems) {
                    // Reparenting happens before insertion into the ordered list, so
                    // ReorderPayItems numbers them under the new parent.
                    payItem.ParentUID = parentUID;
                    destinationPayItems.Insert(count++, payItem);
                }
                // Renumbers only the destination siblings and their descendants, with locked cost
                // items refreshed.
                ReorderPayItems(job, destinationPayItems, true);
                return new ArrayList(sourcePayItems);
            }
        }

        private ArrayList MovePayItemsDifferentJob(Job destinationJob, ArrayList sourcePayItems, PayItem destinationPayItem, bool insert, Hashtable userResponses) {
            Job sourceJob = ((PayItem)sourcePayItems[0]).JobAttachedTo;
            // A move to another job is a copy into the destination followed by deletion from the
            // source; the source deletions run in the source job's own batch.
            ArrayList inserted = CopyPayItems(destinationJob, sourcePayItems, new PayItem[] { destinationPayItem }, insert, userResponses);
            using (new BatchHelper(sourceJob, this)) {
                // The caller's list is emptied as each source item is deleted.
                while (sourcePayItems.Count > 0) {
                    ((PayItem)sourcePayItems[0]).Delete();
                    sourcePayItems.RemoveAt(0);
                }
            }
            return inserted;
        }

        private ArrayList CopyPayItems(Job job, ArrayList sourcePayItems, PayItem[] destinationPayItems, bool insert, Hashtable userResponses) {
            // One batch spans pay items, employments and cost item plugs, since copying can create
            // all three.
            using (new BatchHelper(job, this, EmploymentFactory.GetFactory(), CostItemPlugFactory.GetFactory())) {
                var insertedObjects = new ArrayList();
                // Each destination receives its own copy of every source item, so two destinations
                // give two copies.
                foreach (PayItem destinationPayItem in destinationPayItems) {
                    PayItem destinationParentPayItem = insert ? destinationPayItem?.ParentPayItem : destinationPayItem;
                    ArrayList currentDestinationRecordings = GetPayItems(job, destinationParentPayItem);
                    int count = currentDestinationRecordings.Count;
                    if (insert && destinationPayItem != null) {
                        int index = currentDestinationRecordings.BinarySearch(destinationPayItem, PayItemOrderComparer.Instance);
                        if (index >= 0) {
                            count = index;
                        }
                    }
                    // A parent that receives children can no longer hold cost items directly, so
                    // its assignments are cleared.
                    destinationParentPayItem?.ClearAssignedCostItems();

                    Guid parentUID = destinationParentPayItem?.UID ?? Guid.Empty;
                    foreach (PayItem sourcePayItem in sourcePayItems) {
                        PayItem newPayItem = CopyRescursive(job, sourcePayItem, parentUID, insertedObjects, userResponses);
                        // Copies are inserted at the computed position in source order, then the
                        // sibling list is renumbered.
                        currentDestinationRecordings.Insert(count++, newPayItem);
                        insertedObjects.Add(newPayItem);
                    }
                    ReorderPayItems(job, currentDestinationRecordings, true);
                }
                return insertedObjects;
            }
        }

        /// <summary>
        /// The clone excludes children, which are copied by the recursion below under the new
        /// item's UID. DataSource records the source job's readable code and ReferenceNumber the
        /// source PayItemID.
        /// </summary>
        private PayItem CopyRescursive(Job job, PayItem sourcePayItem, Guid parentUID, ArrayList insertedObjects, Hashtable userResponses) {
            PayItem newPayItem = (PayItem)sourcePayItem.CloneTo(job, false, out bool _);
            newPayItem.SetColumnValueDirect("DataSource", Job.GetReadableCode(sourcePayItem.JobAttachedTo));
            newPayItem.SetColumnValueDirect("ReferenceNumber", sourcePayItem.PayItemID);
            newPayItem.ParentUID = parentUID;
            // Rounding precision cannot exceed the destination job's price precision, so it is
            // clamped down; a lower precision is kept.
            if (newPayItem.RoundingPrecision > job.PricePrecision) {
                newPayItem.RoundingPrecision = job.PricePrecision;
            }

            // Cost items are copied only when the user chose to copy everything.
            if (((PayItemCopyConfirmationDialog.CopyOptions)userResponses[PayItemCopyKey]).Equals(PayItemCopyConfirmationDialog.CopyOptions.All)) {
                PrepCostItemCopy(job, newPayItem, sourcePayItem, userResponses);
            }
            insertedObjects?.Add(newPayItem);

            // In a locked job every pay item needs a locked cost item; the source's locked cost
            // item is used as the template.
            if (job.PayItemLocked && newPayItem.LockedCostItem == null) {
                newPayItem.CreateLockedCostItem(sourcePayItem.LockedCostItem);
                newPayItem.UpdateLockedCostItem();
            }

            // Children are copied depth first, each under its new parent's UID.
            foreach (PayItem child in sourcePayItem.ChildPayItems) {
                CopyRescursive(job, child, newPayItem.UID, insertedObjects, userResponses);
            }
            return newPayItem;
        }

        /// <summary>
        /// Creates a blank pay item and moves it in front of destinationPayItem, so it takes that
        /// position. Null userResponses is accepted only because the new item is in the same job,
        /// where MovePayItemsSameJob does not read them.
        /// </summary>
        public PayItem InsertPayItem(Job job, PayItem destinationPayItem) {
            PayItem payItem = null;
            using (new BatchHelper(job, this)) {
                payItem = CreatePayItem(job);
                var list = MovePayItems(job, new ArrayList { payItem }, destinationPayItem, true, null).OfType<PayItem>().ToList();

                // LineID mirrors the position code assigned by the reorder.
                list.ForEach(pi => pi.LineID = pi.PositionCode);
            }
            // The cost segment is updated after the batch ends.
            payItem.UpdateCostSegment();
            return payItem;
        }

        /// <summary>
        /// The job of the first pay item is used for all; items that cannot take subordinates are
        /// skipped, and each new item is appended as the last child of its superior.
        /// </summary>
        public ArrayList CreateSubordinates(ArrayList superiorPayItems) {
            var createdPayItems = new ArrayList();
            Job job = superiorPayItems.OfType<PayItem>().FirstOrDefault()?.JobAttachedTo;
            if (job != null) {
                using (new BatchHelper(job, this)) {
                    foreach (PayItem destinationPayItem in superiorPayItems) {
                        if (destinationPayItem.CanInsertSubordinate) {
                            PayItem newPayItem = CreatePayItem(job);

                            ArrayList created = MovePayItemsSameJob(job, new ArrayList { newPayItem }, destinationPayItem, false);
                            newPayItem.UpdateCostSegment();

                            if (created != null && created.Count > 0) {
                                PayItem createdPayItem = (PayItem)created[0];
                                // The position code read here was already set by the reorder
                                // inside MovePayItemsSameJob.
                                createdPayItem.LineID = createdPayItem.PositionCode;
                                createdPayItems.Add(createdPayItem);
                            }
                        }
                    }
                }
            }
            return createdPayItems;
        }

        private void PrepCostItemCopy(Job job, PayItem newPayItem, PayItem copyFromPayItem, Hashtable userResponses) {
            // Copied cost items go under the new parent's locked cost item when there is one,
            // otherwise under the job's root cost item.
            CostItem root = newPayItem.ParentPayItem?.LockedCostItem ?? CostItemFactory.GetFactory().GetRootCostItem(job);
            Dictionary<CostItem, CostItem> copiedToCostItemsByCopiedFromCostItem = new Dictionary<CostItem, CostItem>();
            bool isFirstCostItem = true;
            // Works on a snapshot of the source pay item's cost items, so changes to that
            // collection during copying do not affect the loop.
            foreach (CostItem copyFromCostItem in new ArrayList(copyFromPayItem.CostItems)) {
                CostItem costItemParent;
                // Cost items are copied parent-first, so a child's parent is usually already in
                // the map; a parent outside this pay item falls back to the destination root or
                // locked cost item.
                if (!copiedToCostItemsByCopiedFromCostItem.TryGetValue(copyFromCostItem.ParentCostItem, out costItemParent)) {
                    if (job.PayItemLocked) {
                        costItemParent = newPayItem.ParentPayItem?.LockedCostItem ?? root;
                    } else {
                        costItemParent = root;
                    }
                }
                // The copy is created under the chosen parent and assigned to the new pay item.
                CostItem copyToCostItem = CopyCostItem(copyFromCostItem, newPayItem, costItemParent, userResponses);
                copiedToCostItemsByCopiedFromCostItem.Add(copyFromCostItem, copyToCostItem);
                // In an unlocked job the copied cost items carry no creator UID.
                if (!job.PayItemLocked) {
                    copyToCostItem.PayItemCreatorUID = Guid.Empty; //CBS CostItems don't have the PayItemCreatorUID; taken care of in PrepCostItemCopyJobLocked
                } else {
                    // Only the first copied cost item receives the creator UID, which
                    // FindPayItemsRecursive uses to pair it with this pay item.
                    if (isFirstCostItem) {
                        isFirstCostItem = false;
                        copyToCostItem.PayItemCreatorUID = newPayItem.UID; //CostItems under the PayItem may not have the PayItemCreatorUID; markup levels exception for example
                    }
                }
            }
        }

        /// <summary>
        /// Copies one cost item under costItemParent with every reproduction setting kept, then
        /// applies pay rules, the delta flag and the detail and plug choices.
        /// </summary>
        private CostItem CopyCostItem(CostItem copyFromCostItem, PayItem payItem, CostItem costItemParent, Hashtable userResponses) {
            CostItem newCostItem = null;
            // The shared reproduction settings are saved and restored in finally, so a failing
            // copy cannot leave KeepAll in effect for later copies.
            var savedInfo = CostItemFactory.GetFactory().SavedReproductionInfo.Clone();
            try {
                CostItemFactory.GetFactory().SavedReproductionInfo.IsInProgress = true;
                CostItemFactory.GetFactory().SavedReproductionInfo.KeepAll();
                newCostItem = CostItemFactory.GetFactory().CopyCostItem(costItemParent.JobAttachedTo, copyFromCostItem, false, false, costItemParent);
                // The ownership flag is taken from the source cost item.
                newCostItem.AssignToPayItem(payItem, copyFromCostItem.IsOwnedByPayItem);
                // CostItemCopyKey is stored only by GetCopyConfirmation, which
                // GetPayItemCopyResponse calls exactly when the pay item option is All, the same
                // condition that leads here through PrepCostItemCopy.
                if (((CopyCostItemDialog.CopyOptions)userResponses[CostItemCopyKey]).Equals(CopyCostItemDialog.CopyOptions.CurrentJob)) {
                    // The CurrentJob option gives the copy default pay rules; any other option
                    // copies the rules from the source cost item.
                    newCostItem.SetPayRulesDefaultValues();
                } else {
                    newCostItem.SetPayRulesBasedOnAnotherCostItem(copyFromCostItem);
                }
                newCostItem.UpdateIsDelta();
                if (((PayItemCopyConfirmationDialog.CopyOptions)userResponses[PayItemCopyKey]).Equals(PayItemCopyConfirmationDialog.CopyOptions.All)) {
                    // The stored responses are compared with object.Equals so a missing key (null)
                    // keeps the detail and plug data.
                    if (object.Equals(userResponses[CostItemDetailKey], false)) {
                        ClearCostItemDetailData(newCostItem);
                    }
                    if (object.Equals(userResponses[CostItemPlugKey], false)) {
                        ClearCostItemPlugData(newCostItem);
                    }
                }
            } finally {
                CostItemFactory.GetFactory().SavedReproductionInfo.SetFromOther(savedInfo);
            }
            return newCostItem;
        }

        private void OverrideCostItemDefaults(CostItem copyFromCostItem, CostItem copyToCostItem) {
            copyToCostItem.TakeOffQuantity = copyFromCostItem.TakeOffQuantity;
        }

        /// <summary>
        /// Zeros the plugged value for each cost category index, 0 to NumberOfCostCategories minus
        /// 1.
        /// </summary>
        private void ClearCostItemPlugData(CostItem newCostItem) {
            for (int i = 0; i < CostCategoryManager.NumberOfCostCategories; i++) {
                newCostItem.SetPluggedValue(i, 0);
            }
        }

        private void ClearCostItemDetailData(CostItem newCostItem) {
            // Works on a copy of the employment list because each Delete can change the cost
            // item's collection.
            foreach (Employment copyEmployment in new ArrayList(newCostItem.Employments)) {
                copyEmployment.Delete(); //Sets all columns to null for pay rule defaults instead of staff hour calcuations
            }
        }

        /// <summary>
        /// Each cost item is reassigned to the destination in list order, inside one cost item
        /// batch; the same items are returned.
        /// </summary>
        private ArrayList InsertCostItems(Job job, PayItem destinationPayItem, ArrayList costItems) {
            using (new BatchHelper(job, CostItemFactory.GetFactory())) {
                ArrayList inserted = new ArrayList();

                foreach (CostItem costItem in costItems) {
                    costItem.AssignToPayItem(destinationPayItem, false);
                    inserted.Add(costItem);
                }

                return inserted;
            }
        }

        internal void ReorderPayItems(Job job) {
            // Starting from the sorted top-level list, the recursion renumbers every pay item in
            // the job.
            ReorderPayItems(job, GetPayItems(job, null), true);
        }

        internal void ReorderPayItems(Job job, ArrayList payItems, bool updateLockedCostItem) {
            if (payItems.Count == 0) {
                return;
            }

            // Constraints are disabled so position codes can temporarily collide while items are
            // renumbered one by one.
            using (var batchHelper = new BatchHelper(job, true, this, CostItemFactory.GetFactory())) {
                batchHelper.DisableConstraints(this);
                batchHelper.DisableConstraints(CostItemFactory.GetFactory());

                batchHelper.BeginBatchOperation();

                List<CostItem> cbsSuffixItems = null;
                // Suffix items only apply when reordering the top level of a locked job; nested
                // reorders leave them alone.
                if (job.PayItemLocked && ((PayItem)payItems[0]).HierarchyLevel == 1) {
                    // Selects the root's level-one CBS cost items that no pay item owns and that
                    // are not predefined on top.
                    cbsSuffixItems = CostItemFactory.GetFactory().GetRootCostItem(job).ChildCostItems.Where(ci => ci.IsCBSItem && ci.IsLevelOne && ci.PayItemUID == Guid.Empty && !ci.IsPredefinedOnTop).ToList();
                }

                // The parent is taken from the first item, so every item in the list must share
                // that parent for the codes to be correct.
                ReorderPayItemsCore(job, ((PayItem)payItems[0]).ParentPayItem, payItems, updateLockedCostItem);

                //Shift the predefinedbottom PayItem SUFFIX costitems to align with the end of the PositionCodes because some LineIDs may have been blank and caused predefinedbottom costitems to be above the standard costitems.
                if (cbsSuffixItems is not null) {
                    // Unassigned level-one CBS items are numbered after the last pay item, e.g.
                    // with 5 pay items they become 6, 7, 8, keeping them below the standard items.
                    int i = payItems.Count;
                    foreach (CostItem costItem in cbsSuffixItems) {
                        costItem.SetWbsCode((++i).ToString(), false, true);
                    }
                }
            }
        }

        private void ReorderPayItemsCore(Job job, PayItem parent, IList payItems, bool updateLockedCostItem) {
            // Top-level items get no prefix, so their codes are plain "1", "2" and so on.
            var sb = new StringBuilder(parent == null ? "" : parent.PositionCode + ".");
            var count = 1;
            foreach (PayItem payItem in payItems) {
                // Position codes are renumbered 1, 2, 3 under the parent's code, e.g. children of
                // "2.3" become "2.3.1", "2.3.2". Recursion renumbers every descendant with the new
                // prefix.
                payItem.PositionCode = sb + (count++).ToString();
                // Locked cost items are refreshed only in a locked job and when the caller asks
                // for it.
                if (job.PayItemLocked && updateLockedCostItem) {
                    payItem.UpdateLockedCostItem();
                }
                if (payItem.HasChildren) {
                    ReorderPayItemsCore(job, payItem, payItem.ChildPayItems, updateLockedCostItem);
                }
            }
        }

        protected internal bool IsAnyPayItemPriceLocked(Job job) {
            // True when at least one pay item of the job has PriceLocked set.
            return GetBusinessObjects(job, "PriceLocked", true).Count > 0;
        }

        public override void DeleteBusinessObjects(Job job, ArrayList businessObjects, bool safely, bool force) {
            // The batch spans cost items too, so changes caused by deleting pay items are
            // published together.
            using (new BatchHelper(job, this, CostItemFactory.GetFactory())) {
                base.DeleteBusinessObjects(job, businessObjects, safely, force);
            }
        }

        /// <summary>
        /// Only loaded, ready jobs are handled. Each changed setting maps to a flag, and work is
        /// done only when at least one flag is set.
        /// </summary>
        private void HandleJobsUpdated(BusinessObjectsUpdatedEventArgs arg) {
            foreach (BusinessObjectUpdatedEventArgs args in arg.UpdatedArgsList) {
                Job job = (Job)args.UpdatedObject;
                if (job.IsLoaded && job.IsJobReady) {
                    bool recalcBalancedUnitPrice = args.IsChanged("IsBusinessOverheadMarkup") || args.IsChanged("IsDependentMarkupKeptWithSource") || args.IsChanged("IsPriceCalcUsingBillingRates");
                    bool roundingPrecisionChanged = args.IsChanged("PricePrecision");
                    bool payItemLockedChanged = args.IsChanged("PayItemLocked"); //Force a recalc regardless because it could be changed from locked to unlocked with the same columnvalue, claiming order it would have to occur later in the JobOpened event.
                    // Any setting that needs a balanced unit price recalculation also counts here,
                    // through recalcBalancedUnitPrice.
                    bool recalcLockedCostItems = (args.IsChanged("IsForecastProfitBasedOnCurrentUnitProfits") || args.IsChanged("IsForecastProfitBasedOnForecastPrice") ||
                        args.IsChanged("IsSpreadingIndirectCostsByIndividualCostCategory") || args.IsChanged("IsSpreadingIndirectCostsByTopLevelCostCategory") || args.IsChanged("IsSpreadingIndirectCostsByDirectCostContribution")) ||
                        recalcBalancedUnitPrice;

                    bool isOriginalBudgetEstablishedChanged = args.IsChanged("IsOriginalBudgetEstablished");

                    Dictionary<PayItem, int> payItemsWithInvalidPrecisionByPayItem = new Dictionary<PayItem, int>();
                    ArrayList allPayItems = GetBusinessObjects(job);

                    // Example: with a new precision of 2, an item at precision 4 is lowered to 2
                    // and an item at 2 or 1 is left alone.
                    if (roundingPrecisionChanged) {
                        int precision = (int)args.GetNewValue("PricePrecision");
                        foreach (PayItem payItem in allPayItems) {
                            // Only items above the new precision are lowered; items already at or
                            // below it are unchanged.
                            if (payItem.RoundingPrecision > precision) {
                                payItemsWithInvalidPrecisionByPayItem[payItem] = precision;
                            }
                        }
                    }
                    if ((recalcLockedCostItems || payItemsWithInvalidPrecisionByPayItem.Count > 0) || payItemLockedChanged || isOriginalBudgetEstablishedChanged) {
                        using (BatchHelper batchHelper = new BatchHelper(job, CostItemFactory.GetFactory(), this)) {
                            try {
                                if (payItemLockedChanged) {
                                    // Marks the job while the lock rules run so other code can
                                    // query IsEnforcingPayItemLockedJobRules; removal in finally
                                    // keeps the flag from sticking after an exception.
                                    mIsEnforcingPayItemLockedJobRules[job] = job.Code;
                                    EnforcePayItemLockedJobRules(job);
                                }

                                if (payItemsWithInvalidPrecisionByPayItem.Count > 0) {
                                    ArrayList payItems = new ArrayList(payItemsWithInvalidPrecisionByPayItem.Keys);
                                    // Sorting uses PayItem's own comparison, so precision changes
                                    // are applied in a stable order.
                                    payItems.Sort();
                                    foreach (PayItem payItem in payItems) {
                                        payItem.RoundingPrecision = payItemsWithInvalidPrecisionByPayItem[payItem];
                                    }
                                }

                                // The budget state change affects every budget column and every
                                // column not editable under a budget.
                                if (isOriginalBudgetEstablishedChanged && allPayItems.Count > 0) {
                                    string[] columnNames = ColumnNames;
                                    foreach (string columnName in columnNames) {
                                        if (IsCurrentBudgetColumn(columnName) || IsOriginalBudgetColumn(columnName) || !IsColumnNameEditableWhenBudgetExists(columnName)) {
                                            foreach (PayItem payItem in allPayItems) {
                                                object columnValue = payItem.GetColumnValue(columnName);
                                                // Raising an update with the same old and new value
                                                // refreshes editability of budget-dependent columns
                                                // after the budget state changes.
                                                payItem.OnBusinessObjectUpdated(columnName, columnValue, columnValue, true);
                                            }
                                        }
                                    }
                                }
                            } finally {
                                if (payItemLockedChanged) {
                                    mIsEnforcingPayItemLockedJobRules.Remove(job);
                                }
                            }
                            // Called inside the batch, so the recalculation is deferred until that
                            // batch finishes.
                            if (recalcLockedCostItems) {
                                RequestRecalcProposal(job);
                            }
                        }
                    }
                }
            }
        }

        internal bool IsEnforcingPayItemLockedJobRules(Job job) {
            return job != null && mIsEnforcingPayItemLockedJobRules.ContainsKey(job);
        }

        /// <summary>
        /// Copies selected cost items of the source job under the destination's predefined Job item
        /// and returns a map from source UID to destination UID. Reproduction settings are saved
        /// before each copy and restored in finally.
        /// </summary>
        public Dictionary<Guid, Guid> CopyStandardCostItems(Job destinationJob, Job sourceJob, bool copyMarkup, bool copyUnassigned, bool copyCustomDependents, bool copyDetails, bool keepPayRules) {
            var costItemUidByCostItemUid = new Dictionary<Guid, Guid>();
            using (BatchHelper helper = new BatchHelper(destinationJob, true, CostItemFactory.GetFactory())) {
                helper.DisableConstraints(CostItemFactory.GetFactory());
                helper.BeginBatchOperation();

                CostItem destinationParent = CostItemFactory.GetFactory().GetCostItemFromPredefinedId(destinationJob, CostItem.PredefinedItemIds.Job);

                Filter filter = new Filter();

                // Without copyUnassigned only predefined items qualify; a library source adds the
                // auto-include condition.
                if (!copyUnassigned) {
                    filter.AddCondition("PredefinedID", Condition.OperatorType.NOT_EQUAL, (int)CostItem.PredefinedItemIds.None);
                }
                if (sourceJob.IsLibraryJob) {
                    filter.AddCondition("IsAutoInclude", Condition.OperatorType.EQUAL, Condition.BooleanType.AND, 1);
                }

                Filter templateTypeFilter = new Filter();
                // Template type is matched by a bitwise test on CostItemType; with copyMarkup,
                // leaf items also qualify through the OR condition.
                templateTypeFilter.AddCondition("CostItemType", Condition.OperatorType.BitwiseAnd, (int)CostItem.StandardOrBTType.Template);
                if (copyMarkup) {
                    templateTypeFilter.AddCondition("IsLeaf", Condition.OperatorType.EQUAL, Condition.BooleanType.OR, 1);
                }
                // When other conditions exist, the type filter is joined to them with AND;
                // otherwise it becomes the whole filter.
                if (filter.Conditions.Count > 0) {
                    templateTypeFilter.BooleanOp = Condition.BooleanType.AND;
                    filter.AddFilter(templateTypeFilter);
                } else {
                    filter = templateTypeFilter;
                }

                ArrayList costItems = CostItemFactory.GetFactory().GetBusinessObjects(sourceJob, filter);
                // Sorting by HiddenSort copies items in outline order.
                costItems.Sort(new BusinessObjectFieldComparer("HiddenSort"));
                foreach (CostItem sourceCostItem in costItems) {
                    // Level-one items are always copied; markup items at other levels only when
                    // copyMarkup is set.
                    if (sourceCostItem.IsLevelOne || (copyMarkup && sourceCostItem is MarkupCostItem)) {
                        //Always copy level 1 (any level 1 could become a level 2 once copied to a CBS Item)
                        if (copyCustomDependents || !CostItemFactory.GetFactory().IsCustomDependentCostItem(sourceCostItem)) {
                            if (!sourceCostItem.IsDisconnected) { //This is to protect against copying cbs items with no parent, for some unknown reason when calling the merge scripts.
                                LogManager.Log(Level.Debug, "CopyStandardCostItems: {0}", sourceCostItem);
                                CostItem destinationCostItem = null;
                                var savedInfo = CostItemFactory.GetFactory().SavedReproductionInfo.Clone();
                                try {
                                    CostItemFactory.GetFactory().SavedReproductionInfo.IsInProgress = true;
                                    CostItemFactory.GetFactory().SavedReproductionInfo.KeepAll();
                                    CostItemFactory.GetFactory().SavedReproductionInfo.KeepPayRules = keepPayRules;
                                    // Dependent and business tax items are cloned into the
                                    // destination job; bond and other items are copied under
                                    // destinationParent.
                                    if (sourceCostItem is DependentCostItemBase sourceDependentCostItem) {
                                        destinationCostItem = (CostItem)sourceDependentCostItem.CloneTo(destinationJob, false);
                                    } else if (sourceCostItem is BusinessTaxCostItem sourceBusinessTaxCostItem) {
                                        destinationCostItem = (CostItem)sourceBusinessTaxCostItem.CloneTo(destinationJob, false);
                                    } else if (sourceCostItem is BondCostItem sourceBondCostItem) {
                                        destinationCostItem = CostItemFactory.GetFactory().CopyCostItem(destinationJob, sourceBondCostItem, true, false, destinationParent);
                                        destinationCostItem.UpdateIsDelta();
                                        // The destination needs a "No Bond Required" rate; it is
                                        // cloned from the source when missing.
                                        RateMaster noBondRequiredRate = RateMasterFactory.GetFactory().GetRateMaster(destinationJob, "No Bond Required");
                                        if (noBondRequiredRate == null) {
                                            noBondRequiredRate = (RateMaster)RateMasterFactory.GetFactory().GetRateMaster(sourceJob, "No Bond Required").CloneTo(destinationJob, false);
                                        }
                                        if (!copyDetails) {
                                            // Without details, the bond item falls back to the
                                            // destination's "No Bond Required" rate as its default
                                            // table.
                                            CostItemFactory.GetFactory().SetDefaultBondTableUid(destinationJob, noBondRequiredRate.UID, sourceBondCostItem);
                                        }
                                    } else {
                                        destinationCostItem = CostItemFactory.GetFactory().CopyCostItem(destinationJob, sourceCostItem, true, false, destinationParent);
                                    }
                                    // Non-markup items are moved to the end of the parent, placed
                                    // on top only when the source was predefined on top.
                                    if (!(sourceCostItem is MarkupCostItem)) { //Move to the end so that it ignores the Predefined Items order.
                                        destinationCostItem.MoveTo(destinationParent, default, sourceCostItem.IsPredefinedOnTop);
                                    }
                                    // Only items whose copy succeeded get a map entry.
                                    costItemUidByCostItemUid[sourceCostItem.UID] = destinationCostItem.UID;
                                } finally {
                                    CostItemFactory.GetFactory().SavedReproductionInfo.SetFromOther(savedInfo);
                                }

                                // Without details, a dependent item loses its add-ons, a standard
                                // cost item its employments and a business tax item its tax
                                // add-ons; each list is cloned before deleting.
                                if (!copyDetails) {
                                    if (destinationCostItem is DependentCostItem destinationDependent) {
                                        foreach (CostItemAddOn addOn in (ArrayList)destinationDependent.AddOns.Clone()) {
                                            addOn.Delete();
                                        }
                                    } else if (destinationCostItem.CostItemType == (int)CostItem.CostItemTypes.CostItem) {
                                        //we are copying Standard cost item but not its details. So delete the employments and sub-employments.
                                        foreach (Employment employment in (ArrayList)destinationCostItem.Employments.Clone()) {
                                            employment.Delete();
                                        }
                                    } else if (destinationCostItem is BusinessTaxCostItem destinationBusinessTax) {
                                        //we are copying Business Tax cost item but not its details. So delete the tax add ons.
                                        foreach (TaxAddOn taxAddOn in (ArrayList)destinationBusinessTax.TaxAddOns.Clone()) {
                                            taxAddOn.Delete();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                LogManager.Log(Level.Debug, "CopyStandardCostItems: Finished");
            }
            return costItemUidByCostItemUid;
        }

        /// <summary>
        /// All factories begin their batches before any cloning and end after all cloning, so
        /// cross-factory references resolve inside one batch.
        /// </summary>
        public void CopyFactoriesForWizard(Job destinationJob, Job sourceJob, params BusinessObjectFactory[] factories) {
            // Every factory's batch opens before any cloning and closes after all of it.
            foreach (BusinessObjectFactory f in factories) {
                f.BeginBatchOperation(destinationJob, true);
            }

            foreach (BusinessObjectFactory f in factories) {
                f.CloneTo(sourceJob, destinationJob, false, false);
            }

            foreach (BusinessObjectFactory f in factories) {
                f.EndBatchOperation(destinationJob);
            }
        }

        /// <summary>
        /// Returns true whenever it returns normally; a failing Delete propagates its exception.
        /// </summary>
        public bool DeletePayItems(Job job, ArrayList payItems) {
            bool success = false;
            using (new BatchHelper(job, this, CostItemFactory.GetFactory())) {
                foreach (PayItem pi in payItems) {
                    LogManager.Log(Level.Debug, "Merge: Deleting " + pi.LineID + " " + pi.PayItemID);
                    pi.Delete();
                }
                success = true;
            }
            return success;
        }

        /// <summary>
        /// Merge update of existing pay items found by ExistingUID. Missing units of measure are
        /// created with creatorForUM as owner, and their names are returned once each.
        /// </summary>
        public ArrayList ModifyPayItems(Job job, ArrayList modifiedItemInfoList, string creatorForUM) {
            ArrayList umCreatedList = new ArrayList();
            bool success = false;

            using (new BatchHelper(job, this, CostItemFactory.GetFactory()))
            {
                foreach (PayItemImportInfo newInfo in modifiedItemInfoList)
                {
                    LogManager.Log(Level.Debug, "Merge: updating:  " + newInfo.mLineNumber + " " + newInfo.mItemCode);
                    PayItem pi = GetPayItem(job, newInfo.ExistingUID);
                    pi.LineID = newInfo.mLineNumber;
                    pi.PayItemID = newInfo.mItemCode;
                    pi.Description = newInfo.mDescription;

                    // Unit names are compared exactly; a unit is looked up or created only when
                    // the name differs.
                    if (pi.UnitOfMeasure.Name != newInfo.mUnitOfMeasure)
                    {
                        UnitOfMeasure unitOfMeasure = UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(job, newInfo.mUnitOfMeasure);
                        if (unitOfMeasure == null)
                        {
                            unitOfMeasure = UnitOfMeasureFactory.GetFactory().CreateUnitOfMeasure(job, newInfo.mUnitOfMeasure, creatorForUM);
                            if (umCreatedList.IndexOf(newInfo.mUnitOfMeasure) < 0)
                            {
                                umCreatedList.Add(newInfo.mUnitOfMeasure);
                            }
                        }
                        pi.UnitOfMeasureUID = unitOfMeasure.UID;
                        pi.AlternateUnitOfMeasureUID = unitOfMeasure.DefaultAlternateUID;
                    }
                    // Quantities within 0.00001 count as unchanged, so float noise from the file
                    // does not overwrite both quantities.
                    if (Math.Abs(pi.OriginalPayQuantity.Value - newInfo.mQuantity) > .00001)
                    {
                        // Both pay and forecast quantities take the file's quantity. Example:
                        // existing 10 and file value 10.000004 leave the item unchanged.
                        pi.OriginalPayQuantity = (Quantity)pi.CreateViewDependentValue("OriginalPayQuantity", newInfo.mQuantity, ViewDependentValueType.Normal);
                        pi.OriginalForecastQuantity = (Quantity)pi.CreateViewDependentValue("OriginalForecastQuantity", newInfo.mQuantity, ViewDependentValueType.Normal);
                    }

                }
                success = true;
            }
            if (!success)
            {
                return null;
            }
            return umCreatedList;
        }

        /// <summary>
        /// Creates pay items from parsed import rows in batches over pay items, cost items and
        /// units of measure. Validation errors from all rows collect in one result; once any error
        /// is recorded, later rows still create units but no pay items. On errors every created pay
        /// item is deleted and null is returned; otherwise the names of created units are returned.
        /// </summary>
        public ArrayList ImportPayItems(Job job, string origFile, string ownerSelection, ArrayList payItemImportInfoList) {
            ArrayList umCreatedList = new ArrayList();
            UserInterface.ValidationResult validationResult = new UserInterface.ValidationResult();

            ArrayList createdPayItems = new ArrayList();
            bool success = true;
            bool showProgress = UIHelper.IsUserInteractionAllowed;
            try {
                // The importing flag is reset in the inner finally block, even when the import
                // throws.
                JobFactory.GetFactory().IsImporting = true;
                // Reordering is suppressed while items are created and done once in the finally
                // block.
                PayItem.SkipPayItemReordering = true;
                GetFactory().BeginBatchOperation(job);
                CostItemFactory.GetFactory().BeginBatchOperation(job);
                UnitOfMeasureFactory.GetFactory().BeginBatchOperation(job);
                if (showProgress) {
                    // The progress bar is used only when user interaction is allowed.
                    ProgressBarDialog.Instance.Init(payItemImportInfoList.Count, "Loading Pay Items");
                }

                var unitOfMeasureFactory = UnitOfMeasureFactory.GetFactory();
                var alternateFactory = AlternateFactory.GetFactory();
                for (int i = 0; i < payItemImportInfoList.Count; i++) {
                    PayItemImportInfo pi = (PayItemImportInfo)payItemImportInfoList[i];
                    if (showProgress) {
                        ProgressBarDialog.Instance.Step(pi.mItemCode);
                    }
                    string unitOfMeasureStr = pi.mUnitOfMeasure;
                    // Units are looked up by name and created with ownerSelection as owner when
                    // missing, before the validation check.
                    UnitOfMeasure unitOfMeasure = unitOfMeasureFactory.GetUnitOfMeasure(job, unitOfMeasureStr);
                    if (unitOfMeasure == null) {
                        unitOfMeasure = unitOfMeasureFactory.CreateUnitOfMeasure(job, unitOfMeasureStr, ownerSelection);
                        if (umCreatedList.IndexOf(unitOfMeasureStr) < 0) {
                            umCreatedList.Add(unitOfMeasureStr);
                        }
                    }
                    if (!validationResult.ContainsErrors) {
                        PayItem payItem = GetFactory().CreatePayItem(job);
                        // UIDs are recorded so the cleanup can delete the created items if
                        // validation fails.
                        createdPayItems.Add(payItem.UID);
                        payItem.BeginEdit();
                        if (pi.mLineNumber != null && pi.mLineNumber.Trim().Length > 0) {
                            // A blank line number leaves the default LineID.
                            payItem.LineID = pi.mLineNumber;
                        }
                        payItem.PayItemID = pi.mItemCode;
                        payItem.Description = pi.mDescription;
                        payItem.UnitOfMeasureUID = unitOfMeasure.UID;
                        payItem.AlternateUnitOfMeasureUID = unitOfMeasure.DefaultAlternateUID;

                        if (!string.IsNullOrWhiteSpace(pi.mAltCode)) {
                            // The alternate is found by code or created when missing.
                            payItem.Alternate = alternateFactory.GetAlternate(job, pi.mAltCode) ?? alternateFactory.CreateAlternate(job, pi.mAltCode);
                        }

                        payItem.OriginalPayQuantity = (Quantity)payItem.CreateViewDependentValue("OriginalPayQuantity", pi.mQuantity, ViewDependentValueType.Normal);
                        // DataSource records the import owner selection and ReferenceNumber
                        // mirrors the PayItemID.
                        payItem.SetColumnValueDirect("DataSource", ownerSelection);
                        payItem.SetColumnValueDirect("ReferenceNumber", payItem.PayItemID);
                        payItem.EndEdit();
                        // These are new columns and are not written to the file by the export, they were appended at the end.
                        // Extra columns might not be in the file, so can't flag an error
                        if (pi.ExtraFields) {
                            // A forecast quantity of NaN or infinity is treated as absent and the
                            // pay quantity is used instead.
                            if (!Double.IsNaN(pi.mForecastQuantity) && !Double.IsInfinity(pi.mForecastQuantity)) {
                                payItem.OriginalForecastQuantity = (Quantity)payItem.CreateViewDependentValue("OriginalForecastQuantity", pi.mForecastQuantity, ViewDependentValueType.Normal);
                            } else {
                                payItem.OriginalForecastQuantity = (Quantity)payItem.CreateViewDependentValue("OriginalForecastQuantity", pi.mQuantity, ViewDependentValueType.Normal);
                            }
                        } else {
                            payItem.OriginalForecastQuantity = (Quantity)payItem.CreateViewDependentValue("OriginalForecastQuantity", pi.mQuantity, ViewDependentValueType.Normal);
                        }
                        // A zero unit price in the file leaves the item's default price.
                        if (pi.mUnitPrice != 0) {
                            payItem.UnitPrice = new UnitQuantity(payItem, pi.mUnitPrice, ViewDependentValueType.Normal);
                        }
                        if (pi.mFixedFinalPay) {
                            // The fixed final pay flag switches the payment method to the job's
                            // fixed final pay method.
                            payItem.PaymentMethod = PaymentMethodFactory.GetFactory().GetFixedFinalPayPaymentMethod(job);
                        }
                        if (pi.ExtraFields) {
                            if (pi.mSubtotalAfter) {
                                payItem.ProposalSubtotal = true;
                                payItem.ProposalSubtotalDescription = pi.mSubtotalDescription;
                            }
                            // Zero alert values are treated as not provided.
                            if (!Double.IsNaN(pi.mAlertJobMin) && !Double.IsInfinity(pi.mAlertJobMin) && pi.mAlertJobMin != 0) {
                                payItem.AlertJobMin = pi.mAlertJobMin;
                            }
                            if (!Double.IsNaN(pi.mAlertJobMax) && !Double.IsInfinity(pi.mAlertJobMax) && pi.mAlertJobMax != 0) {
                                payItem.AlertJobMax = pi.mAlertJobMax;
                            }
                            if (!Double.IsNaN(pi.mAlertUnitPriceMin) && !Double.IsInfinity(pi.mAlertUnitPriceMin) && pi.mAlertUnitPriceMin != 0) {
                                payItem.AlertPriceMin = (UnitQuantity)payItem.CreateViewDependentValue("AlertPriceMin", pi.mAlertUnitPriceMin, ViewDependentValueType.Normal);
                            }
                            if (!Double.IsNaN(pi.mAlertUnitPriceMax) && !Double.IsInfinity(pi.mAlertUnitPriceMax) && pi.mAlertUnitPriceMax != 0) {
                                payItem.AlertPriceMax = (UnitQuantity)payItem.CreateViewDependentValue("AlertPriceMax", pi.mAlertUnitPriceMax, ViewDependentValueType.Normal);
                            }
                            if (pi.mAccountCode != null) {
                                Account account = AccountFactory.GetFactory().GetAccount(job, pi.mAccountCode);
                                if (account != null) {
                                    payItem.AccountUID = account.UID;
                                }
                            }
                        }
                        // Each tag entry's key is the column name, Item1 the tag code and Item2
                        // the description used only when a new tag is created.
                        if (pi.mTagValues != null) {
                            var factory = FactoryFactory.GetFactory().GetFactory(job, TableName);
                            foreach (var kvp in pi.mTagValues) {
                                UserTag userTag = null;
                                if (!string.IsNullOrEmpty(kvp.Value.Item1)) {
                                    userTag = UserTagFactory.GetFactory().GetUserTag(job, kvp.Value.Item1, TableName, kvp.Key);
                                    if (userTag is null) {
                                        // A new tag is bound to this factory and to the field of
                                        // the column the entry names.
                                        userTag = UserTagFactory.GetFactory().CreateUserTag(job, kvp.Value.Item1, factory.UID, FieldFactory.GetFactory().GetField(job, factory.UID, kvp.Key).UID);
                                        userTag.Description = kvp.Value.Item2;
                                    }
                                }
                                // An empty tag code clears the tag column to Guid.Empty.
                                payItem.SetColumnValueDirect(kvp.Key, userTag == null ? Guid.Empty : userTag.UID);
                            }
                        }
                        if (pi.mUdfValues != null) {
                            foreach (var kvp in pi.mUdfValues) {
                                // User-defined values are written directly to their named columns.
                                payItem.SetColumnValueDirect(kvp.Key, kvp.Value);
                            }
                        }
                        if (pi.mNotes != null) {
                            payItem.Notes = pi.mNotes;
                        }
                        // Validation adds to the shared result, so one bad row stops creation of
                        // the rows after it.
                        payItem.Validate(validationResult);
                    }
                }

                if (validationResult.ContainsErrors) {
                    if (showProgress) {
                        // Errors are shown only when user interaction is allowed; otherwise the
                        // caller only sees the null result.
                        ErrorHandler.Instance.ShowValidationError(validationResult);
                    }
                    success = false;
                }

            } catch {
                throw;
            } finally {
                try {
                    if (showProgress) {
                        ProgressBarDialog.Instance.WorkCompleted();
                    }

                    // On validation errors every pay item created so far is deleted; individual
                    // delete failures are ignored so the rest still run.
                    if (!success) {
                        foreach (Guid uid in createdPayItems) {
                            try {
                                PayItem payItem = PayItemFactory.GetFactory().GetPayItem(job, uid);
                                payItem.Delete();
                            } catch (Exception) { }
                        }
                    }
                } finally {
                    // Cleanup order reverses the batch order: pay item reordering and the batches
                    // close even when the import throws.
                    PayItem.SkipPayItemReordering = false;
                    ReorderPayItems(job);
                    UnitOfMeasureFactory.GetFactory().EndBatchOperation(job);
                    CostItemFactory.GetFactory().EndBatchOperation(job);
                    GetFactory().EndBatchOperation(job);
                    JobFactory.GetFactory().IsImporting = false;
                }
            }

            if (!success) {
                return null;
            }

            return umCreatedList;
        }

        /// <summary>
        /// For older jobs being upgraded, an active alternate scenario is ensured and, if no
        /// scenario pay item rows exist yet, seeded from each pay item. The subscriptions below
        /// match the removals in HandleJobClosing.
        /// </summary>
        public override void PostJobLoaded(Job job) {
            if (BusinessObjectManager.Instance.IsJobUpgrading(job.Code)) {
                if (BidBuildVersion.IsVersionOlder(job.OriginalVersionNumber, "15.0.0.9")) {
                    AlternateScenarioFactory.GetFactory().GetOrCreateActiveAlternateScenario(job);   //Make sure one is active and loaded before adding columns
                    if (AlternateScenarioPayItemFactory.GetFactory().GetBusinessObjectsCount(job) == 0) {
                        using (new BatchHelper(job, AlternateScenarioPayItemFactory.GetFactory())) {
                            foreach (PayItem payItem in GetBusinessObjects(job)) {
                                payItem.SetAlternateScenarioPrice();
                            }
                        }
                    }
                }
            }
            CostItemFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(job, HandleCostItemsUpdated);
            EmploymentFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(job, HandleEmploymentsUpdated);
            PriceCategoryFactory.GetFactory().AddBusinessObjectsChangedEventHandler(job, HandlePriceCategoriesChanged);
            AddBusinessObjectsChangedEventHandler(job, HandlePayItemsChanged);
            AddCurrentPriceChangedEventHandler(job, CompetitorFactory.GetFactory().HandlePriceUpdated);
            // Competitors receive the job's starting current price, summed fresh when no cached
            // value exists.
            CompetitorFactory.GetFactory().HandlePriceUpdated(job, GetCurrentPrice(job));
            base.PostJobLoaded(job);
        }

        public override void HandleJobReady(Job job) {
            //update subtotals when subtotal display is turned on/off
            RecalculateSubtotals(job, true);   //CAN set mIsSubtotalCurrencyMixed, doesn't INVOLVEPARENTS
            base.HandleJobReady(job);
        }

        internal void RestoreActiveScenarioPrices(Job job) {
            // One batch wraps restoring the active scenario's prices on every pay item.
            using (new BatchHelper(job, this)) {
                foreach (PayItem payItem in GetBusinessObjects(job)) {
                    payItem.RestoreAlternateScenarioPrice();
                }
            }
        }

        private void HandlePriceCategoriesChanged(BusinessObjectsChangedEventArgs args) {
            if (args.Job.IsJobReady) {
                // The batch makes RequestRecalcProposal defer, so the recalculation runs once when
                // this batch finishes.
                using (new BatchHelper(args.Job, this)) {
                    RequestRecalcProposal(args.Job);
                }
            }
        }

        private void HandleEmploymentsUpdated(BusinessObjectsUpdatedEventArgs args) {
            if (args.Job.IsJobReady) {
                // Only a cost driver change on an employment whose pay item has differing forecast
                // and pay quantities affects the proposal.
                if (args.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Any(e => e.UpdatedObject is ResourceEmployment costItemResEmployment && !costItemResEmployment.IsDeleted && e.IsChanged("CostDriverUID") && costItemResEmployment.CostItem.PayItem is not null && costItemResEmployment.CostItem.PayItem.OriginalForecastQuantity != costItemResEmployment.CostItem.PayItem.OriginalPayQuantity)) { //CostDriverUID processes after originalforecastquantity only if quantity was changed before or at the same time as costdriveruid
                    RequestRecalcProposal(args.Job);
                }
            }
        }

        /// <summary>
        /// Gathers pay items whose cost items changed total cost, for earnings recalculation, and
        /// decides whether the proposal must be recalculated. Deleted and disconnected cost items
        /// are ignored.
        /// </summary>
        private void HandleCostItemsUpdated(BusinessObjectsUpdatedEventArgs args) {
            if (args.Job.IsJobReady) {
                bool forceUpdateOnTotalPrice = false;
                ArrayList payItemsWithSuspentionChanged = new ArrayList();
                foreach (BusinessObjectUpdatedEventArgs eArgs in args.UpdatedArgsList) {
                    CostItem costItem = eArgs.UpdatedObject as CostItem;
                    if (costItem != null && !costItem.IsDeleted && !costItem.IsDisconnected) {
                        if (!forceUpdateOnTotalPrice) {
                            forceUpdateOnTotalPrice = eArgs.IsChanged("TotalCost") || eArgs.IsChanged("TotalCostBilling") || eArgs.IsChanged("PayItemUID") || eArgs.IsChanged("ManHoursFactored") || eArgs.IsChanged("ManHoursQuantity") || eArgs.IsChanged("IsSuspended");
                        }
                        //Always affects the ParentPayItem's OriginalBudgetTotalCost.
                        if (!forceUpdateOnTotalPrice && costItem.TotalCost != 0) {
                            // Pay quantity and cost segment changes matter only when the cost item
                            // carries cost.
                            forceUpdateOnTotalPrice = eArgs.IsChanged("PayQuantity") || eArgs.IsChanged("CostSegmentUID");
                            if (!forceUpdateOnTotalPrice) {
                                if (costItem.PayItem is not null && costItem.PayItem.PaymentMethod.IsFixedFinalPay) {
                                    forceUpdateOnTotalPrice = eArgs.IsChanged("TakeOffQuantity");
                                }
                            }
                        }
                        if (costItem.PayItem != null) {
                            if (eArgs.IsChanged("TotalCost") || eArgs.IsChanged("TotalCostBilling")) {
                                // Same sorted-insert pattern as RequestEarningsCalculation: each
                                // pay item is recorded once, in comparer order.
                                int insertionIndex = payItemsWithSuspentionChanged.BinarySearch(costItem.PayItem);
                                if (insertionIndex < 0) {
                                    payItemsWithSuspentionChanged.Insert(~insertionIndex, costItem.PayItem); //Don't sort, need to preserve this order for performance and correctness.
                                }
                            }
                        }
                    }
                }
                if (payItemsWithSuspentionChanged.Count > 0 || forceUpdateOnTotalPrice) {
                    // Requests are made inside a new batch; when it begins, BeginBatchOperationEx
                    // gives the job a fresh earnings list, and the requests are drained when the
                    // batch finishes.
                    using (new BatchHelper(args.Job, this, CostItemFactory.GetFactory())) {
                        foreach (PayItem payItem in payItemsWithSuspentionChanged) {
                            RequestEarningsCalculation(payItem);   //IsSuspended calculated, CAN set IsManuallyRouted/IsAutomaticallyRouted, PayItemFactory
                        }
                        if (forceUpdateOnTotalPrice) {
                            RequestRecalcProposal(args.Job);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only records that the total price cache is stale; the refresh happens in
        /// HandleBatchOperationFinished.
        /// </summary>
        private void HandlePayItemsChanged(BusinessObjectsChangedEventArgs e) {
            bool forceUpdateTotalPriceCache = false;
            // Creation or deletion always changes the total, so the cache is flagged without
            // checking columns.
            if (e.CreatedArgsList.Count > 0 || e.DeletedArgsList.Count > 0) {
                forceUpdateTotalPriceCache = true;
            } else {
                foreach (BusinessObjectUpdatedEventArgs args in e.UpdatedArgsList) {
                    // Changes to price, suspension, subtotal flag, position code or currency all
                    // alter totals or subtotals.
                    if (args.IsChanged("TotalPrice") || args.IsChanged("IsSuspended") || args.IsChanged("ProposalSubtotal") || args.IsChanged("PositionCode") || args.IsChanged("CurrencyUID")) {
                        forceUpdateTotalPriceCache = true;
                        break;
                    }
                }
            }
            if (forceUpdateTotalPriceCache) {
                mIsTotalPriceUpdated.Add(e.Job);
            }
        }

        /// <summary>
        /// Drains deferred work in a fixed order: suspension, earnings, reorder, balanced unit
        /// price, then total price, subtotals and listener notification. Each flag is removed
        /// before its work, so a re-entrant call during that work does not repeat it.
        /// </summary>
        private void HandleBatchOperationFinished(Job job, BusinessObjectFactory factory) {
            bool recalcBalancedUnitPrice = mDirtyProposalJobs.Contains(job);
            bool totalPriceUpdated = mIsTotalPriceUpdated.Contains(job);

            // The earnings list may be missing, hence the null checks below.
            mDirtyEarningsPayItems.TryGetValue(job, out ArrayList dirtyEarningPayItems);

            mDepth++;
            // Guards against HandleBatchOperationFinished re-entering itself through nested
            // batches; beyond 20 levels the work is skipped and only a warning is logged. The
            // depth is reset to zero on every exit, not decremented.
            if (mDepth > 20) {
                //This should never happen - I have seen a lot of recursive crashes because of this (13.0.9). Aggressively kill the recursion.
                LogManager.Log(Level.Warning, "PayItemFactory.HandleBatchOperationFinished max recursion depth exceeded: " + job.Code);
            } else if (totalPriceUpdated || recalcBalancedUnitPrice || mDirtySuspendedItems.ContainsKey(job) || dirtyEarningPayItems?.Count > 0) {
                using (new BatchHelper(job, this, EmploymentFactory.GetFactory())) {
                    CalculateDirtySuspendedPayItems(job);

                    if (dirtyEarningPayItems is not null) {
                        for (int i = 0; i < dirtyEarningPayItems.Count; i++) {
                            // Walk with a decremented index so removing a deleted pay item does
                            // not skip the next entry.
                            if (((PayItem)dirtyEarningPayItems[i]).IsDeleted) {
                                dirtyEarningPayItems.RemoveAt(i--);
                            }
                        }
                        if (dirtyEarningPayItems.Count > 0) {
                            using (new BatchHelper(job, CostItemFactory.GetFactory())) {
                                if (dirtyEarningPayItems is not null && dirtyEarningPayItems.Count > 0) {
                                    // Sorting uses PayItem's own comparison before earnings are
                                    // calculated.
                                    dirtyEarningPayItems.Sort();
                                    // Earnings are calculated from the end of the sorted list back
                                    // to the start.
                                    for (int i = dirtyEarningPayItems.Count - 1; i >= 0; i--) {
                                        ((PayItem)dirtyEarningPayItems[i]).CalculateEarnings();
                                    }
                                    dirtyEarningPayItems.Clear();
                                }
                            }
                        }
                    }

                    if (mJobsToReorder.Contains(job)) {
                        mJobsToReorder.Remove(job);
                        ReorderPayItems(job);
                    }

                    if (recalcBalancedUnitPrice) {
                        mDirtyProposalJobs.Remove(job);
                        CalculateBalancedUnitPrice(job);
                    }

                    if (totalPriceUpdated) {
                        mIsTotalPriceUpdated.Remove(job);
                        bool notify = false;
                        // The cache is bypassed so the new price is summed from the items.
                        double currentPrice = GetCurrentPrice(job, false);
                        double oldCurrentPrice = double.NaN;
                        lock (mCurrentPrices) {
                            if (mCurrentPrices.ContainsKey(job)) {
                                oldCurrentPrice = mCurrentPrices[job];
                            }
                            // NaN never equals anything, so the first computation for a job always
                            // stores the price and notifies listeners.
                            if (currentPrice != oldCurrentPrice) {
                                mCurrentPrices[job] = currentPrice;
                                notify = true;
                            }
                        }

                        // Total prices are refreshed first, then subtotals, and listeners are told
                        // only when the current price actually changed.
                        OnTotalPriceUpdated(job);
                        RecalculateSubtotals(job, false); //UOM makes it variable
                        if (notify) {
                            OnCurrentPriceChanged(job, currentPrice);
                        }

                        // Finance costs are requested only when the cost item factory has no
                        // extended batch in progress.
                        if (!CostItemFactory.GetFactory().IsBatchOperationExInProgress(job)) {
                            CostItemFactory.GetFactory().RequestRecalcFinanceCost(job); //Best way to update the load on the finance costs. Not related to the other update mechanisms in this loop.
                        }
                    }
                }
            }
            mDepth = 0;
        }

        //The Subtotal pay item will have false for premium to mean the premium is mixed; or the subtotal or running subtotal will be NaN
        //Subtotal items are constantly auto-updated. People can add a row above a premium to make all the premiums mixed, the subtotal is transformed to a footing in the
        //spreadsheet control. Premium calculation would have to be based on the position of the subtotal row to avoid this which is not what's desired.
        //The next subtotal item is searched unconditionally after each subtotal to allow a footing to be recalculated.
        private void RecalculateSubtotals(Job job, bool updateMixedCurrencyFlagOnly) {
            // When only the mixed-currency flag is updated, no batch operation is begun and only
            // that field is written.
            using (BatchHelper batchHelper = new BatchHelper(job, true, this)) {
                if (!updateMixedCurrencyFlagOnly) {
                    batchHelper.BeginBatchOperation();
                }

                // Items are walked in HiddenSort order across all levels, which is the order
                // subtotals accumulate in.
                ArrayList payItems = GetPayItems(job, true);
                Guid currency = Guid.Empty;
                bool isMixed = false;
                double subtotal = 0;
                double runningSubtotal = 0;
                // Example: leaves A 100 and B 50 then subtotal row C 30 give C a subtotal and
                // running subtotal of 180; next D 20 and subtotal row E 10 give E a subtotal of 30
                // and a running subtotal of 210.
                foreach (PayItem payItem in payItems) {
                    if (payItem.IsLeaf) {
                        Guid newCurrency = payItem.DisplayedCurrencyUID;
                        // Guid.Empty means no currency seen yet since the last subtotal row.
                        if (currency == Guid.Empty) {
                            currency = newCurrency;
                        } else if (currency != newCurrency) {
                            isMixed = true;
                        }
                        if (!updateMixedCurrencyFlagOnly) {
                            // Suspended items are left out of the sums but still count for the
                            // currency check.
                            if (!payItem.IsSuspended) {
                                subtotal += payItem.TotalPrice;
                                runningSubtotal += payItem.TotalPrice;
                            }
                        }
                        //if this is a subtotal item, store the subtotal values and start them over again
                        if (payItem.ProposalSubtotal) {
                            payItem.mIsSubtotalCurrencyMixed = isMixed;

                            if (!updateMixedCurrencyFlagOnly) {
                                // Can still get recursive events on currency exchange
                                payItem.SubtotalAmount = subtotal;
                                payItem.RunningSubtotalAmount = runningSubtotal;
                            }

                            //set so that the next subtotal will be calculated
                            subtotal = 0;
                            isMixed = false;
                            currency = Guid.Empty;

                        } else if (!updateMixedCurrencyFlagOnly){
                            // Can still get recursive events on currency exchange
                            payItem.SubtotalAmount = 0;
                            payItem.RunningSubtotalAmount = 0;
                        }


                    } else if (!updateMixedCurrencyFlagOnly) {
                        // Parent items carry no subtotal values.
                        payItem.ClearSubtotal();
                    }
                }
            }
        }

        private void OnCurrentPriceChanged(Job job, double currentPrice) {
            // Invokes the combined handlers registered for the job, if any.
            CurrentPriceChangedEventHandler handler = GetCurrentPriceChangedEventHandler(job);
            if (handler != null) {
                handler(job, currentPrice);
            }
        }

        public override string ToString() {
            return "Pay Item";
        }

        //Most code uses the Round(double expression, double numDigitsAfterDecimal) method except
        //SpreadSheetDialog which will take in mSpreadsheet.DataSource which is 14.
        internal UnitQuantity Round(UnitQuantity unitPrice, int roundingPrecision) {
            return Round(unitPrice, roundingPrecision, null);
        }

        internal UnitQuantity Round(UnitQuantity unitPrice, int roundingPrecision, Rounder rounder) {
            // Example: an as-entered unit price of 12.3456 at precision 2 rounds to 12.35, which
            // is converted back to a stored value and wrapped in a new UnitQuantity.
            BusinessObject provider = unitPrice.ParentObject.DefaultCurrencyProvider;
            // Rounding is applied to the as-entered currency value and then converted back to
            // stored value.
            double value = Round(provider.GetAsEnteredUnitCostValue(unitPrice), roundingPrecision, rounder);
            value = CurrencyValue.GetStoredValue(value, provider, ViewDependentValueType.Normal);
            return new UnitQuantity(unitPrice.ParentObject, value, ViewDependentValueType.Normal);
        }

        internal double Round(double unitPrice, int roundingPrecision) {
            return Round(unitPrice, roundingPrecision, null);
        }

        private double Round(double unitPrice, int roundingPrecision, Rounder rounder) {
            // Without a rounder the regular one is used.
            if (rounder == null) {
                rounder = Rounder.RegularRounder;
            }

            return rounder.Round(unitPrice, roundingPrecision);
        }

        /// <summary>
        /// Refreshes prices for every pay item in one batch; parents are set to the sum of their
        /// non-suspended children's total prices, and leaves keep their own.
        /// </summary>
        internal void OnTotalPriceUpdated(Job job) {
            using (new BatchHelper(job, this)) {
                //To assist in efficiency, do the bottom up calculate first (the maintaining cascade
                //feature prevents it from initially taking a big performance hit
                foreach (PayItem payItem in GetBusinessObjects(job).Cast<PayItem>().OrderByDescending(pi => pi.HiddenSort)) {
                    if (payItem.HasChildren) {
                        payItem.UpdatePrices("TotalPrice", payItem.ChildPayItems.Where(c => !c.IsSuspended).Sum(c => c.TotalPrice), false);
                    } else {
                        payItem.UpdatePrices("TotalPrice", payItem.TotalPrice, false);
                    }
                    payItem.UpdatePriceComponents(false);
                    // The update is raised with an old value of 0 so listeners always refresh the
                    // current price percent.
                    payItem.OnBusinessObjectUpdated("CurrentPricePercent", 0, payItem.CurrentPricePercent, true);
                    payItem.OnAlertValuesUpdated();
                }
            }
        }
    }
}
