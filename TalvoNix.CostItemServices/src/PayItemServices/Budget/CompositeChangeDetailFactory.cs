/*
 * Keeps a derived set of CompositeChangeDetail objects for each job that mirrors its Change,
 * BudgetChangeDetail and ContractChangeDetail objects. Initialize registers one shared instance.
 * When a job loads, PostJobLoaded replays every existing source object as a creation and then
 * subscribes HandleObjectsChanged to all three source factories; HandleJobClosing removes those
 * subscriptions. Inside one batch, HandleObjectsChanged deletes composites whose source was
 * deleted, creates composites for new sources, forwards changed column values, and re-raises
 * IsVisible for each affected change. The factory never saves or builds its own objects, and it
 * redirects deletes to the owning Change objects.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.ResourceServices;
using TalvoNix.PayItemServices.Budget.GUI;

namespace TalvoNix.PayItemServices.Budget {
    public class CompositeChangeDetailFactory : BusinessObjectFactory, ICloudObsoleteFactory {
        /// <summary>
        /// The private constructor means this field holds the only instance, and every static entry
        /// point works through it.
        /// </summary>
        private static readonly CompositeChangeDetailFactory mInstance = new CompositeChangeDetailFactory();

        private CompositeChangeDetailFactory() {
        }

        public static void Initialize() {
            // Init must come before the localized values are added, since it registers the
            // prototype object and the table name those columns belong to.
            mInstance.Init(new CompositeChangeDetail(), "CompositeChangeDetails");

            // The array alternates an enum name with its display text, so each added entry must be
            // a pair and the length must stay even.
            mInstance.AddLocalizedColumnValues("ChangeType", new string[] {
                Enum.GetName(typeof(Change.ChangeTypes), Change.ChangeTypes.BudgetMove), UIContent.ChangeTypeBudgetMove,
                Enum.GetName(typeof(Change.ChangeTypes), Change.ChangeTypes.ContractChange), UIContent.ChangeTypeContractChange,
                Enum.GetName(typeof(Change.ChangeTypes), Change.ChangeTypes.QuantityChange), UIContent.ChangeTypeQuantityChange,
                Enum.GetName(typeof(Change.ChangeTypes), Change.ChangeTypes.ContractUnitPriceChange), UIContent.ChangeTypeContractUnitPriceChange,
            });
            mInstance.AddLocalizedColumnValues("ChangeStatus", new string[] {
                Enum.GetName(typeof(Change.ChangeStatuses), Change.ChangeStatuses.Pending), UIContent.ChangeStatusPending,
                Enum.GetName(typeof(Change.ChangeStatuses), Change.ChangeStatuses.Approved), UIContent.ChangeStatusApproved,
                Enum.GetName(typeof(Change.ChangeStatuses), Change.ChangeStatuses.Rejected), UIContent.ChangeStatusRejected,
            });
            // ChangeFactory captions are reloaded only after the manager has finished
            // initializing, not at the point this factory is initialized.
            BusinessObjectManager.Instance.Initialized += BusinessObjectManagerInitialized;
        }
        private static void BusinessObjectManagerInitialized(object sender, EventArgs e) {
            ChangeFactory.GetFactory().ReloadCaptions();
        }

        public static CompositeChangeDetailFactory GetFactory() {
            return mInstance;
        }

        protected override TalvoNix.JobServices.GUI.BusinessObjectFactoryActionConsumer CreateActionConsumer() {
            return new TalvoNix.PayItemServices.Budget.GUI.CompositeChangeDetailFactoryActionConsumer(this);
        }

        /// <summary>
        /// Both columns reuse ChangeFactory's predefined arrays, so the composite's choices stay
        /// identical to those of Change.
        /// </summary>
        protected override object[] GetPredefinedValuesInternal(string columnName) {
            if (columnName == "ChangeStatus") {
                return ChangeFactory.mPredefinedChangeStatuses;
            }
            if (columnName == "ChangeType") {
                return ChangeFactory.mPredefinedChangeTypes;
            }
            return base.GetPredefinedValuesInternal(columnName);
        }

        public override Type GetRegisterDialogType() {
            return typeof(BudgetAndContractChangesRegisterDialog);
        }

        /// <summary>
        /// These objects are built from other objects at load time, so the factory reports itself
        /// as inactive and as not upgradable or savable.
        /// </summary>
        public override bool IsActive(Job job) {
            return false;
        }
        public override bool CanUpgrade(Job job) {
            return false;
        }
        public override bool CanSave(Job job) {
            return false;
        }
        public override bool IsExcelLinkingAllowed {
            get {
                return false;
            }
        }

        public override void PostJobLoaded(Job job) {
            // Changes are replayed first, then budget and contract details. A replayed Change
            // yields a composite with no detail parts, while a replayed detail yields a composite
            // that carries the detail and its Change. The handlers are attached only after this
            // replay.
            LoadExistingObjects(job, ChangeFactory.GetFactory());
            LoadExistingObjects(job, BudgetChangeDetailFactory.GetFactory());
            LoadExistingObjects(job, ContractChangeDetailFactory.GetFactory());
            base.PostJobLoaded(job);

            //We need to hook up deleted event handlers because when a Change is delete,
            //the composite details are also deleted, but because they are deleted,
            //we've already been removed from the events.
            ChangeFactory.GetFactory().AddBusinessObjectsChangedEventHandler(job,
                HandleObjectsChanged);

            BudgetChangeDetailFactory.GetFactory().AddBusinessObjectsChangedEventHandler(job,
                HandleObjectsChanged);

            ContractChangeDetailFactory.GetFactory().AddBusinessObjectsChangedEventHandler(job,
                HandleObjectsChanged);
        }
        /// <summary>
        /// Wraps every current object of the factory in a created-event entry, leaving the updated
        /// and deleted lists empty, so loading follows the same path as live notifications.
        /// </summary>
        private void LoadExistingObjects(Job job, BusinessObjectFactory factory) {
            BusinessObjectsChangedEventArgs args = new BusinessObjectsChangedEventArgs(job, factory,
                new ArrayList(factory.GetBusinessObjects(job).OfType<BusinessObject>().Select(
                    bo => new BusinessObjectCreatedEventArgs(bo)).ToArray()),
                new ArrayList(), new ArrayList());
            HandleObjectsChanged(args);
        }

        public override void HandleJobClosing(Job job) {
            ChangeFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(job, HandleObjectsChanged);
            BudgetChangeDetailFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(job, HandleObjectsChanged);
            ContractChangeDetailFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(job, HandleObjectsChanged);
            base.HandleJobClosing(job);
        }
        private void HandleObjectsChanged(BusinessObjectsChangedEventArgs args) {
            Job job = args.Job;
            //Changes that were deleted
            IEnumerable<Guid> deletedUIDs = args.DeletedArgsList.OfType<BusinessObjectDeletedEventArgs>().Select(e => e.UID);
            //Changes that were created
            IEnumerable<Guid> createdUIDs = args.CreatedArgsList.OfType<BusinessObjectCreatedEventArgs>().Select(
                e => e.CreatedObject.UID).Except(deletedUIDs);
            //Changes that were updated
            Dictionary<Guid, IEnumerable<BusinessObjectUpdatedEventArgs.Column>> updatedUIDs =
                args.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().ToDictionary(e => e.UpdatedObject.UID,
                    e => e.Columns.OfType<BusinessObjectUpdatedEventArgs.Column>().Where(c => c.IsChanged));

            // pkName names the composite column that holds the source object's UID. For any other
            // factory it stays null.
            string pkName = null;
            if (args.Factory == ChangeFactory.GetFactory()) {
                pkName = "ChangeUID";
            }
            else if (args.Factory == BudgetChangeDetailFactory.GetFactory()) {
                pkName = "BudgetChangeDetailUID";
            }
            else if (args.Factory == ContractChangeDetailFactory.GetFactory()) {
                pkName = "ContractChangeDetailUID";
            }

            using (BatchHelper batch = new BatchHelper(job, this)) {
                // allChanges is kept sorted and free of duplicates. For example, with [A, C],
                // searching for B returns ~1, so B is inserted at index 1, and searching for C
                // again leaves the list unchanged.
                List<Guid> allChanges = new List<Guid>();

                foreach (Guid uid in deletedUIDs) {
                    // The matches are copied to a list before Delete runs, so deleting does not
                    // disturb the sequence being enumerated.
                    foreach (CompositeChangeDetail detail in GetBusinessObjects(job, pkName, uid).OfType<CompositeChangeDetail>().ToList()) {
                        int index = allChanges.BinarySearch(detail.ChangeUID);
                        if (index < 0) {
                            allChanges.Insert(~index, detail.ChangeUID);
                        }

                        detail.Delete();
                    }
                }
                foreach (Guid uid in createdUIDs) {
                    Change change = null;
                    BudgetChangeDetail budgetDetail = null;
                    ContractChangeDetail contractDetail = null;

                    // A created UID whose object can no longer be found is skipped.
                    BusinessObject bo = args.Factory.GetBusinessObject(job, uid);
                    if (bo == null) {
                        continue;
                    }

                    // Only the part that matches the source factory is set. The other detail stays
                    // null, and a detail without a Change produces no composite.
                    if (args.Factory == ChangeFactory.GetFactory()) {
                        change = bo as Change;
                    }
                    else if (args.Factory == BudgetChangeDetailFactory.GetFactory()) {
                        budgetDetail = bo as BudgetChangeDetail;
                        if (budgetDetail != null) {
                            change = budgetDetail.Change;
                        }
                    }
                    else if (args.Factory == ContractChangeDetailFactory.GetFactory()) {
                        contractDetail = bo as ContractChangeDetail;
                        if (contractDetail != null) {
                            change = contractDetail.Change;
                        }
                    }
                    if (change != null) {
                        int index = allChanges.BinarySearch(change.UID);
                        if (index < 0) {
                            allChanges.Insert(~index, change.UID);
                        }
                        CreateCompositeChangeDetail(change, budgetDetail, contractDetail);
                    }
                }

                if (updatedUIDs.Any()) { //We must preserve order
                    List<Guid> uidList = updatedUIDs.Keys.ToList();
                    // Sorting the keys applies updates in a fixed GUID order instead of the
                    // dictionary's enumeration order.
                    uidList.Sort();
                    foreach (Guid uid in uidList) {
                        IEnumerable<CompositeChangeDetail> details = null;
                        foreach (BusinessObjectUpdatedEventArgs.Column col in updatedUIDs[uid]) {
                            // Columns this factory doesn't define are ignored. The matching
                            // composites are looked up once per UID, at the first column that
                            // applies.
                            if (GetColumnInfo(col.ColumnName) == null) {
                                continue;
                            }
                            if (details == null) {
                                details = GetBusinessObjects(job, pkName, uid).OfType<CompositeChangeDetail>();
                            }
                            foreach (CompositeChangeDetail detail in details) {
                                detail.OnBusinessObjectUpdated(col.ColumnName, col.OldValue, col.NewValue, false);
                            }
                        }
                    }
                }

                // Only changes touched by deletes or creates are collected here; updates alone add
                // nothing to allChanges.
                foreach (Guid uid in allChanges) {
                    foreach (CompositeChangeDetail detail in GetBusinessObjects(job, "ChangeUID", uid).OfType<CompositeChangeDetail>()) {
                        //If one of the changes is now hidden/unhidden, we need to update ALL the details,
                        //so we need to raise the update event
                        detail.OnBusinessObjectUpdated("IsVisible", detail.IsVisible);
                    }
                }
            }           
        }

        /// <summary>
        /// Returning null here means composites are built only through CreateCompositeChangeDetail.
        /// </summary>
        protected override BusinessObject CreateDefaultBusinessObject(Job job) {
            return null;
        }

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues) {
            return null;
        }

        /// <summary>
        /// The composite is created in the Change's job, so change must not be null even when only
        /// a detail is supplied.
        /// </summary>
        internal CompositeChangeDetail CreateCompositeChangeDetail(Change change, BudgetChangeDetail budgetDetail, ContractChangeDetail contractDetail) {
            return (CompositeChangeDetail)CreateBusinessObject(change.JobAttachedTo, new CreateCommand(change, budgetDetail, contractDetail), null);
        }

        /// <summary>
        /// Holds the three source objects until the base factory asks for the new object.
        /// </summary>
        private class CreateCommand : CreateBusinessObjectCommand {
            private Change mChange;
            private BudgetChangeDetail mBudgetDetail;
            private ContractChangeDetail mContractDetail;

            public CreateCommand(Change change, BudgetChangeDetail budgetDetail, ContractChangeDetail contractDetail) {
                mChange = change;
                mBudgetDetail = budgetDetail;
                mContractDetail = contractDetail;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory) {
                return new CompositeChangeDetail(mChange, mBudgetDetail, mContractDetail,
                    (CompositeChangeDetailFactory)factory);
            }

            /// <summary>
            /// Returning true tells the base factory to always build a new object for this command.
            /// </summary>
            public override bool IsAlwaysCreateNew {
                get {
                    return true;
                }
            }
        }

        public override bool CanRemoveAttentionFromDisplayStyle {
            get {
                return false;
            }
        }

        /// <summary>
        /// Deleting composites is carried out by deleting their Change objects through
        /// ChangeFactory.
        /// </summary>
        public override BusinessObjectFactory GetBusinessObjectFactoryToDelete() {
            return ChangeFactory.GetFactory();
        }
        public override ArrayList GetBusinessObjectsToDelete(Job job, ArrayList businessObjects) {
            ChangeFactory changeFactory = ChangeFactory.GetFactory();

            // Several composites of one Change collapse to a single UID. Each UID is resolved to
            // its Change object, and the result is ordered by those objects; the lambda parameter
            // named uid holds a Change.
            return new ArrayList(businessObjects.OfType<CompositeChangeDetail>().Select(d => d.ChangeUID).Distinct().Select(
                uid => changeFactory.GetChange(job, uid)).OrderBy(uid => uid).ToList());
        }

        public override string GetCaption(Job job, string baseColumnName, int index) {
            string caption = null;
            // For TopLevelCategoryTotalCost, index selects a top-level cost category and the
            // caption is formatted with that category's caption. When no categories exist, or for
            // any other column, the base caption is used.
            if (CostCategoryManager.NumberOfCostCategories > 0 && baseColumnName == "TopLevelCategoryTotalCost") {
                CostCategory category = CostCategoryManager.GetCostCategory(CostCategoryManager.TopLevelCategoryIndices[index]);
                caption = string.Format(UIContent.BudgetChangeDetailColumnCaptionCostCategoryTotalCost, category.Caption);
            }

            return caption ?? base.GetCaption(job, baseColumnName, index);
        }
    }
}
