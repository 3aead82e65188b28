/*
 * Tracks a cost item's allocation state: whether allocation is enabled, which method it uses
 * (percentage, quantity, proportional or unit cost), and whether the item counts as allocated. It
 * also holds the links that mark an item as a distribution and the item's alternate assignment.
 * Setting IsAllocationEnabled or AllocationType starts a recalculation. CalculateIsAllocated
 * decides the flag from the assignments the allocation assignment factory returns and from the
 * item's ancestors, then pushes the flag down the subtree with RecurseSetIsAllocated, and
 * unit-cost sources pull their take-off quantity from their targets. Distribution items are found
 * through CostItemFactory by three UID columns, and the alternate properties defer to the
 * distribution source when the item is a distribution.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TalvoNix.CostItemServices.Parametric;
using TalvoNix.JobServices;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.NetworkServices.Common;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.UserInterface;
using TalvoNix.DataFoundationServices;

namespace TalvoNix.CostItemServices
{
    public partial class CostItem : BusinessObject, ICostItem, IQuoteable, ITrackable, IComparable, ICollapsibleItem,
                                    IBenchmarkedObject, IBenchmarkObjectSettings, IAlternateItem,
                                    IAccountUtilizationCostItem, ICostItemAssemblyComponent,
                                    ICostItemAssemblyEmploymentComponent, IQuantityRollUpItem
    {
        /// <summary>
        /// An item is allocated when allocation is enabled and at least one of its source
        /// assignments has a non-zero percent and a target that is neither suspended nor
        /// non-detail. Failing that, a non-distribution item takes the flag from its nearest
        /// allocated ancestor. For example, enabled with two assignments at 0% and 40%, where the
        /// 40% target is suspended, gives false on its own. The loop then checks the parent, the
        /// grandparent and so on.
        /// </summary>
        internal void CalculateIsAllocated()
        {
            var allocated = IsAllocationEnabled &&
                            GetAllocationSourceAssignments()
                                .Any(x => !IsZero(x.PercentOfQuantity) && !x.AllocationTarget.IsSuspendedOrNonDetail);
            // Distribution items never take the flag from ancestors; only their own enabled state
            // and assignments count.
            if (!IsAllocationDistribution)
            {
                // mini inheritance
                for (var costItem = this; !allocated && costItem != null && costItem.ParentUID != Guid.Empty;)
                {
                    // The cast assumes every parent in the tree is a CostItem, and each ancestor's
                    // already stored IsAllocated is trusted rather than recomputed.
                    costItem = (CostItem) costItem.Parent;
                    allocated = costItem.IsAllocated;
                }
            }

            // Nothing happens when the computed value equals the stored one, so repeated calls are
            // cheap and do not dirty descendants or costs.
            if (IsAllocated != allocated)
            {
                // The batch groups the subtree update, the quantity pull and the cost dirtying
                // into one unit of work.
                using (new BatchHelper(mJob, mFactory))
                {
                    // Since this item's IsAllocated changed, everyone below it must also
                    RecurseSetIsAllocated(allocated);
                    // A unit-cost source that just became allocated takes its take-off quantity
                    // from its targets' allocation quantities.
                    if (allocated && IsAllocationTypeUnitCost)
                        CalculateQuantityFromAllocationTargets();

                    // Items that lose allocation get their costs marked dirty down the tree.
                    if (!allocated)
                        RecurseSetCostsDirty();
                }
            }
        }

        /// <summary>
        /// Adds up the AllocationQuantity of every source assignment whose target is active detail,
        /// starting from an empty Quantity bound to this item. For example, targets at 10, 5
        /// (suspended) and 3 give 13. A zero total leaves the existing take-off quantity untouched
        /// instead of clearing it.
        /// </summary>
        internal void CalculateQuantityFromAllocationTargets()
        {
            var quantity = new Quantity(this);
            foreach (var assignment in GetAllocationSourceAssignments())
            {
                if (assignment.AllocationTarget.IsSuspendedOrNonDetail)
                    continue;

                quantity.Add(assignment.AllocationQuantity);
            }

            if (IsZero(quantity))
                return;

            SetTakeOffQuantity(quantity, true, true, true, true);
        }

        /// <summary>
        /// Runs from the target side: for each assignment that targets this item, the source's
        /// IsAllocated is marked dirty. A unit-cost source also recomputes its quantity, because
        /// this target's allocation quantity feeds that sum.
        /// </summary>
        private void CalculateAllocationSourceQuantityFromTarget()
        {
            foreach (var assignment in GetAllocationTargetAssignments())
            {
                assignment.AllocationSource.SetIsAllocatedDirty();
                if (assignment.AllocationSource.IsAllocationTypeUnitCost)
                    assignment.AllocationSource.CalculateQuantityFromAllocationTargets();
            }
        }

        /// <summary>
        /// Writes the flag on this item and every descendant. Only items whose value actually
        /// changes update their suspended state and leaf flag, but recursion continues through all
        /// children either way, so a child that already held the value still passes it on.
        /// </summary>
        private void RecurseSetIsAllocated(bool isAllocated)
        {
            if (isAllocated != IsAllocated)
            {
                IsAllocated = isAllocated;
                UpdateIsSuspended(false);
                CalculateIsLeaf();
            }

            foreach (CostItem child in Children)
                child.RecurseSetIsAllocated(isAllocated);
        }

        /// <summary>
        /// Raises the CanAllocate update on this item and, when updateParent is true, on each
        /// ancestor in turn up to the root.
        /// </summary>
        private void OnCanAllocateUpdated(bool updateParent)
        {
            // Lock down the columns
            OnBusinessObjectUpdated("CanAllocate", CanAllocate);

            // Propagate in case parent loses allocation rights
            if (updateParent)
            {
                var parent = (CostItem) Parent;
                if (parent != null)
                    parent.OnCanAllocateUpdated(true);
            }
        }

        #region CostItemAllocator

        /// <summary>
        /// Computed, not stored: allocation is possible only for level-1 items whose type is plain
        /// cost item or one of the three dependent types.
        /// </summary>
        [DatabaseColumn("CanAllocate", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool CanAllocate => this.Level == 1 &&
                                   (this.CostItemType == (int)CostItemTypes.CostItem ||
                                    this.CostItemType == (int)CostItemTypes.DependentDirectCost ||
                                    this.CostItemType == (int)CostItemTypes.DependentIndirectCost ||
                                    this.CostItemType == (int)CostItemTypes.Dependent);

        /// <summary>
        /// Enabling runs the assignment validation first. If Validate(false) fails, the value is
        /// not stored at all. If it passes, invalid target assignments are deleted in one batch
        /// before the flag is written. Disabling skips validation. CalculateIsAllocated runs only
        /// when the column write reports a change.
        /// </summary>
        [DatabaseColumn("IsAllocationEnabled", SqlDbType.Bit, 1,
                        EnablingProperty = "CanAllocate", IsCloneable = false)]
        public bool IsAllocationEnabled
        {
            get
            {
                return GetColumnBool("IsAllocationEnabled");
            }
            set
            {
                if (value)
                {
                    var validationResult = new AllocationAssignmentFactory.AllocationAssignmentsValidationResult(this);
                    if (!validationResult.Validate(false))
                        return;

                    if (validationResult.InvalidTargets.Any())
                    {
                        using (new BatchHelper(mJob, mFactory, AllocationAssignmentFactory.GetFactory()))
                            validationResult.InvalidTargets.ForEach(assignment => assignment.Delete(this, true));
                    }
                }

                // Lock down the columns and recurse the bool
                if (SetColumnValueDirect("IsAllocationEnabled", value))
                    CalculateIsAllocated();
            }
        }

        /// <summary>
        /// Read-only to the user; CalculateIsAllocated and RecurseSetIsAllocated are what write it.
        /// </summary>
        [DatabaseColumn("IsAllocated", SqlDbType.Bit, 1, IsCloneable = false, IsReadOnly = true,
                        HumanReadableIndex = 6.5f, IsDisplayedInLookUpEdit = false)]
        public bool IsAllocated
        {
            get { return GetColumnBool("IsAllocated"); }
            set { SetColumnValueDirect("IsAllocated", value); }
        }

        [DatabaseColumn("AllocationType", SqlDbType.Int, 4)]
        public AllocationTypes AllocationType
        {
            get { return (AllocationTypes) GetColumnInt("AllocationType"); }
            set
            {
                // A unit-cost request on anything but a plain cost item is ignored silently, and
                // the previous type stays.
                if (value == AllocationTypes.UnitCost && CostItemType != (int)CostItemTypes.CostItem)
                    return;

                // Proportional allocation is accepted only if the assignment factory validates
                // this item as a proportional source; otherwise the set is ignored.
                if (value == AllocationTypes.Proportionately && !AllocationAssignmentFactory.GetFactory().ValidateProportionalAllocationSource(this))
                    return;

                // The old type is captured before the write because the undo decision below
                // depends on what the item is switching from.
                var oldAllocationType = AllocationType;
                // Everything below runs only when the column write reports a change, so setting
                // the same type again has no side effects.
                if (SetColumnValueDirect("AllocationType", (int) value))
                {
                    // The four derived boolean columns are re-announced because they all read
                    // AllocationType and act like one radio group in the grid.
                    OnBusinessObjectUpdated("IsAllocationTypePercentage", IsAllocationTypePercentage);
                    OnBusinessObjectUpdated("IsAllocationTypeQuantity", IsAllocationTypeQuantity);
                    OnBusinessObjectUpdated("IsAllocationTypeProportionately", IsAllocationTypeProportionately);
                    OnBusinessObjectUpdated("IsAllocationTypeUnitCost", IsAllocationTypeUnitCost);

                    // Despite its name, this becomes true only when switching to Quantity and the
                    // user answers yes to the reset prompt.
                    bool resetAllocationQuantitiesForPercentageType = false;

                    if (IsAllocationTypeQuantity)
                    {
                        // A null answer, or any answer other than true, keeps the existing target
                        // quantities.
                        object val = BusinessObjectFactory.GetUserResponse(ResetAllocationQuantityWhenAllocatingByQuantity);
                        resetAllocationQuantitiesForPercentageType = (val != null) && (bool)val;
                    }

                    // Assignment should always get new quantity when switching to/from Proportional
                    if (oldAllocationType != AllocationTypes.Proportionately)
                    {
                        // When switching away from a non-proportional type, an undo work request
                        // is registered if quantities are about to be reset or the new type is
                        // proportional. The request carries a snapshot of the current target
                        // quantities.
                        if (resetAllocationQuantitiesForPercentageType || this.IsAllocationTypeProportionately)
                        {
                            // The method is named by string, so renaming
                            // RestoreAllocationTargetQuantities breaks undo. The snapshot is taken
                            // here, before CalculateDefaultAllocationPercentages overwrites the
                            // quantities.
                            var request = BusinessObjectRequestManager.CreateWorkRequest(new [] {mJob}, new [] { mJob },
                                                                                 this,
                                                                                 "RestoreAllocationTargetQuantities",
                                                                                 false, false, false, false,
                                                                                 "Undo Allocation Target Percentage Calculation",
                                                                                 GetAllocationTargetQuantities());
                            mFactory.OnUndoCustomWorkRequest(mJob, BusinessObjectFactory.CurrentRequest.UID, request);
                        }
                    }
                    // Default quantities are applied only after the undo snapshot has been
                    // recorded.
                    if (resetAllocationQuantitiesForPercentageType)
                    {
                        CalculateDefaultAllocationPercentages();
                    }

                    // Entering unit-cost mode immediately pulls the take-off quantity from the
                    // targets.
                    if (IsAllocationTypeUnitCost)
                        CalculateQuantityFromAllocationTargets();
                }
            }
        }

        [DatabaseColumn("IsAllocationPayItemInherited", SqlDbType.Bit, 1,
                        EnablingProperty = "IsAllocationPayItemInheritedEnabled",
                        DisplayColumnName = "DisplayedIsAllocationPayItemInherited")]
        public bool IsAllocationPayItemInherited
        {
            get { return GetColumnBool("IsAllocationPayItemInherited"); }
            set { SetColumnValueDirect("IsAllocationPayItemInherited", value); }
        }

        [DatabaseColumn("DisplayedIsAllocationPayItemInherited", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool DisplayedIsAllocationPayItemInherited
        {
            // Shown as checked whenever the job's pay items are locked, whatever the stored value
            // is.
            get { return mJob.PayItemLocked || IsAllocationPayItemInherited; }
        }

        public bool IsAllocationPayItemInheritedEnabled
        {
            // Editable only while allocation is enabled and pay items are not locked; this is the
            // enabling property of the inherited pay item column.
            get { return IsAllocationEnabled && !mJob.PayItemLocked; }
        }

        /// <summary>
        /// Snapshot of stored quantities keyed by target cost item UID. ToDictionary throws if two
        /// source assignments share a target UID.
        /// </summary>
        private Dictionary<Guid, double> GetAllocationTargetQuantities()
        {
            return GetAllocationSourceAssignments().ToDictionary(x => x.TargetCostItemUID, x => x.AllocationQuantity.StoredValue);
        }

        /// <summary>
        /// Undo target for the work request above. Assignments added after the snapshot are skipped
        /// because their UID is absent, and snapshot entries with no matching assignment are
        /// ignored. Values are restored as stored quantities in one batch.
        /// </summary>
        private void RestoreAllocationTargetQuantities(Dictionary<Guid, double> quantityByTargetCostItemUid)
        {
            using (new BatchHelper(mJob, AllocationAssignmentFactory.GetFactory()))
            {
                foreach (var assignment in GetAllocationSourceAssignments())
                {
                    if (!quantityByTargetCostItemUid.TryGetValue(assignment.TargetCostItemUID, out var existingQuantity))
                        continue;

                    assignment.AllocationQuantity =
                        new Quantity(assignment, existingQuantity, ViewDependentValueType.Stored);
                }
            }
        }

        /// <summary>
        /// Each source assignment resets its own quantity through SetDefaultQuantity, inside one
        /// batch.
        /// </summary>
        private void CalculateDefaultAllocationPercentages()
        {
            using (new BatchHelper(mJob, AllocationAssignmentFactory.GetFactory()))
            {
                foreach (var assignment in GetAllocationSourceAssignments())
                    assignment.SetDefaultQuantity();
            }
        }

        /// <summary>
        /// Setting false does nothing; only true selects a type. A type is cleared by setting
        /// another one true.
        /// </summary>
        [DatabaseColumn("IsAllocationTypePercentage", SqlDbType.Bit, 1, IsDatabaseColumn = false,
                        EnablingProperty = "IsAllocationEnabled")]
        public bool IsAllocationTypePercentage
        {
            get { return AllocationType == AllocationTypes.Percentage; }
            set
            {
                if (value)
                    AllocationType = AllocationTypes.Percentage;
            }
        }

        [DatabaseColumn("IsAllocationTypeQuantity", SqlDbType.Bit, 1, IsDatabaseColumn = false,
                        EnablingProperty = "IsAllocationEnabled")]
        public bool IsAllocationTypeQuantity
        {
            get { return AllocationType == AllocationTypes.Quantity; }
            set
            {
                if (value)
                    AllocationType = AllocationTypes.Quantity;
            }
        }

        [DatabaseColumn("IsAllocationTypeProportionately", SqlDbType.Bit, 1, IsDatabaseColumn = false,
                        EnablingProperty = "IsAllocationEnabled")]
        public bool IsAllocationTypeProportionately
        {
            get { return AllocationType == AllocationTypes.Proportionately; }
            set
            {
                if (value)
                    AllocationType = AllocationTypes.Proportionately;
            }
        }

        [DatabaseColumn("IsAllocationTypeUnitCost", SqlDbType.Bit, 1, IsDatabaseColumn = false,
                        EnablingProperty = "IsAllocationEnabled")]
        public bool IsAllocationTypeUnitCost
        {
            get { return AllocationType == AllocationTypes.UnitCost; }
            set
            {
                if (value)
                    AllocationType = AllocationTypes.UnitCost;
            }
        }

        /// <summary>
        /// Enables the proportion field only for an enabled item using proportional allocation.
        /// </summary>
        public bool IsAllocationProportionFieldEnabled => IsAllocationTypeProportionately && IsAllocationEnabled;

        /// <summary>
        /// Names the field whose values drive proportional allocation; the allowed values come from
        /// a predefined list.
        /// </summary>
        [DatabaseColumn("AllocationProportionField", SqlDbType.NVarChar, 100,
                        UsePredefinedValues = true, IsLocalized = true,
                        EnablingProperty = "IsAllocationProportionFieldEnabled")]
        public string AllocationProportionField
        {
            get { return GetColumnString("AllocationProportionField"); }
            set { SetColumnValueDirect("AllocationProportionField", value); }
        }

        /// <summary>
        /// Together with the target and distribution source UIDs, this marks a cost item as a
        /// distribution. SetCoreDistributionProperties and ClearCoreDistributionProperties set and
        /// clear all three at once.
        /// </summary>
        [DatabaseColumn("AllocationSourceCostItemUID", SqlDbType.UniqueIdentifier, 16,
                        FactoryName = "TalvoNix.CostItemServices.CostItemFactory",
                        IsOwner = true, IsCloneable = false)]
        public Guid AllocationSourceCostItemUID
        {
            get { return GetColumnGuid("AllocationSourceCostItemUID"); }
            set { SetColumnValueDirect("AllocationSourceCostItemUID", value); }
        }

        [DatabaseColumn("AllocationTargetCostItemUID", SqlDbType.UniqueIdentifier, 16,
                        FactoryName = "TalvoNix.CostItemServices.CostItemFactory",
                        IsOwner = true, IsCloneable = false)]
        public Guid AllocationTargetCostItemUID
        {
            get { return GetColumnGuid("AllocationTargetCostItemUID"); }
            set { SetColumnValueDirect("AllocationTargetCostItemUID", value); }
        }

        [DatabaseColumn("DistributionSourceCostItemUID", SqlDbType.UniqueIdentifier, 16,
                        FactoryName = "TalvoNix.CostItemServices.CostItemFactory",
                        IsOwner = true, IsCloneable = false)]
        public Guid DistributionSourceCostItemUID
        {
            // The getter reads through a cached column index while the setter goes by column name.
            get { return GetColumnGuid(mDistributionSourceCostItemUIDColumnIndex); }
            set { SetColumnValueDirect("DistributionSourceCostItemUID", value); }
        }

        /// <summary>
        /// Copies the source and target UIDs from the assignment onto the distribution and records
        /// which item it was distributed from. The values are written directly, without the
        /// setters' extra handling.
        /// </summary>
        internal static void SetCoreDistributionProperties(AllocationAssignment targetAssignment, Guid distributionSourceCostItemUID, CostItem distribution)
        {
            distribution.SetColumnValueDirect("AllocationSourceCostItemUID", targetAssignment.SourceCostItemUID);
            distribution.SetColumnValueDirect("AllocationTargetCostItemUID", targetAssignment.TargetCostItemUID);
            distribution.SetColumnValueDirect("DistributionSourceCostItemUID", distributionSourceCostItemUID);

            // We know correct value here, since IsLeaf calc is so expensive
            distribution.CalculateIsDependentSubjectItemLeaf();
        }

        /// <summary>
        /// Clears all core distribution settings in one place so that callers stay in sync.
        /// </summary>
        internal static void ClearCoreDistributionProperties(CostItem distribution, bool clearEmployments)
        {
            distribution.SetColumnValueDirect("AllocationSourceCostItemUID", Guid.Empty);
            distribution.SetColumnValueDirect("AllocationTargetCostItemUID", Guid.Empty);
            distribution.SetColumnValueDirect("DistributionSourceCostItemUID", Guid.Empty);

            // Employment links are cleared only when asked; they are written directly without
            // being marked dirty.
            if (clearEmployments)
            {
                // Do not mark this dirty, since we are clearing the properties during deletion
                foreach (Employment employment in distribution.Employments)
                    employment.SetColumnValueDirect("DistributionSourceEmploymentUID", Guid.Empty);
            }
            
            // We know correct value here, since IsLeaf calc is so expensive
            distribution.CalculateIsDependentSubjectItemLeaf();
        }

        /// <summary>
        /// True when the allocation source and the distribution source are the same item. Both UIDs
        /// are empty on an ordinary item, which also yields true, so
        /// IsAllocationDistributionSubordinate checks IsAllocationDistribution first.
        /// </summary>
        public bool IsRootAllocationDistribution => AllocationSourceCostItemUID == DistributionSourceCostItemUID;

        /// <summary>
        /// A non-empty distribution source UID is what makes an item a distribution;
        /// CalculateIsAllocated and the alternate properties branch on this.
        /// </summary>
        [DatabaseColumn("IsAllocationDistribution", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool IsAllocationDistribution => DistributionSourceCostItemUID != Guid.Empty;

        [DatabaseColumn("IsAllocationDistributionSubordinate", SqlDbType.Bit, 1, IsDisplayedInLookUpEdit = false, 
                        HumanReadableIndex = 100, IsReadOnly = true, IsDatabaseColumn = false )]
        public bool IsAllocationDistributionSubordinate => IsAllocationDistribution && !IsRootAllocationDistribution;

        /// <summary>
        /// Asks the assignment factory on every read rather than storing a value.
        /// </summary>
        [DatabaseColumn("IsAllocationTarget", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool IsAllocationTarget => AllocationAssignmentFactory.GetFactory().IsAllocationTarget(this);

        [DatabaseColumn("AllocationSourceCostItemText", SqlDbType.NVarChar, 500, IsDatabaseColumn = false,
                        IsReadOnly = true, IsCustomHyperlink = true, HumanReadableIndex = 6.51f,
                        UseMemoEditor = false, IsDisplayedInLookUpEdit = false)]
        public string AllocationSourceCostItemText
        {
            // Builds the link text from the source item. It uses "WbsCode - Description" when both
            // are non-empty, otherwise WbsCode if not null, otherwise Description, otherwise Code,
            // then ScheduleID. With no source UID it returns null.
            get
            {
                var sourceCostItem = AllocationSourceCostItem;
                if (sourceCostItem is null)
                    return null;

                var wbsCode = sourceCostItem.GetDisplayColumnValue("WbsCode") as string;
                var description = sourceCostItem.GetDisplayColumnValue("Description") as string;
                if (!string.IsNullOrEmpty(wbsCode) && !string.IsNullOrEmpty(description))
                    return $"{wbsCode} - {description}";

                if (wbsCode != null)
                    return wbsCode;

                if (description != null)
                    return description;

                return sourceCostItem.Code ?? sourceCostItem.ScheduleID;
            }
        }

        public CostItem AllocationSourceCostItem
        {
            // An empty UID returns null without a factory call; otherwise the item is looked up in
            // this job on each read.
            get
            {
                var sourceCostItemUid = AllocationSourceCostItemUID;
                return sourceCostItemUid == Guid.Empty ? null : CostItemFactory.GetFactory().GetCostItem(mJob, sourceCostItemUid);
            }
        }

        public CostItem AllocationTargetCostItem
        {
            get
            {
                var targetCostItemUid = this.AllocationTargetCostItemUID;
                return targetCostItemUid == Guid.Empty ? null : CostItemFactory.GetFactory().GetCostItem(mJob, targetCostItemUid);
            }
        }

        public CostItem DistributionSourceCostItem
        {
            get
            {
                var distributionSourceCostItemUid = this.DistributionSourceCostItemUID;
                return distributionSourceCostItemUid == Guid.Empty ? null : CostItemFactory.GetFactory().GetCostItem(mJob, distributionSourceCostItemUid);
            }
        }

        /// <summary>
        /// Inclusive: true if this item or any ancestor has allocation enabled.
        /// </summary>
        public bool IsAllocationEnabledRecursive => AnyParentInclusive(this, x => x.IsAllocationEnabled);

        /// <summary>
        /// True if this item or any descendant is the target of at least one source that has
        /// allocation enabled.
        /// </summary>
        public bool HasAllocationTargetsRecursive =>
            AnyChildrenInclusive(this,
                                 x => x.IsAllocationTarget && x.GetAllocationTargetAssignments().Any(y => y.AllocationSource.IsAllocationEnabled));

        /// <summary>
        /// Same as the previous check, but the source must also be using proportional allocation.
        /// </summary>
        public bool HasProportionalAllocationTargetChildrenRecursive =>
            AnyChildrenInclusive(this, x => x.IsAllocationTarget && x.GetAllocationTargetAssignments().Any(y => y.AllocationSource.IsAllocationEnabled && y.AllocationSource.IsAllocationTypeProportionately));

        /// <summary>
        /// Ancestor-side counterpart of the check above, including this item.
        /// </summary>
        public bool HasProportionalAllocationTargetParentRecursive =>
            AnyParentInclusive(this, x => x.IsAllocationTarget && x.GetAllocationTargetAssignments().Any(y => y.AllocationSource.IsAllocationEnabled && y.AllocationSource.IsAllocationTypeProportionately));

        public bool HasAllocationDistributionsRecursive => AnyChildrenInclusive(this, x => x.IsAllocationDistribution);

        /// <summary>
        /// Counts distributions whose allocation source is not a plain cost item, that is,
        /// distributions coming from dependent types.
        /// </summary>
        public bool HasDependentCostItemAllocationDistributionsRecursive => AnyChildrenInclusive(this, x => x.IsAllocationDistribution && x.AllocationSourceCostItem?.CostItemType != (int)CostItemTypes.CostItem);

        #endregion

        public bool HasAssignedPayItemsRecursive => AnyChildrenInclusive(this, x => x.PayItemUID != Guid.Empty);

        public bool HasRolledUpItemsRecursive => AnyChildrenInclusive(this, x => x.QuantityDriver.IsRollUp);

        public bool IsSuspendedOrNonDetail
        {
            // The test used to exclude allocation targets from the allocated check and the
            // quantity sum: suspended items and items whose cost source is not detail.
            get { return IsSuspended || !CostSource.IsDetail; }
        }

        /// <summary>
        /// Collects the enabled sources of every assignment that targets this item or a descendant,
        /// then orders them by HiddenSort.
        /// </summary>
        public CostItem[] GetAllocationSourcesRecursive()
        {
            Func<CostItem, IEnumerable<CostItem>> getSources = costItem => costItem.GetAllocationTargetAssignments()
                                                                                   .Select(assignment => assignment.AllocationSource)
                                                                                   .Where(source => source.IsAllocationEnabled);
            return AccumulateChildrenInclusive(this, getSources).OrderBy(x => x.HiddenSort).ToArray();
        }

        public string[] GetAllocationSourceDescriptorsRecursive()
        {
            return GetAllocationSourcesRecursive().Select(x => x.ToString()).ToArray();
        }

        /// <summary>
        /// Assignments where this item is the source; each one points at a target.
        /// </summary>
        internal List<AllocationAssignment> GetAllocationSourceAssignments()
        {
            return AllocationAssignmentFactory.GetFactory().GetAllocationAssignmentsBySource(this);
        }

        /// <summary>
        /// Assignments where this item is the target; each one points at a source.
        /// </summary>
        internal List<AllocationAssignment> GetAllocationTargetAssignments()
        {
            return AllocationAssignmentFactory.GetFactory().GetAllocationAssignmentsByTarget(this);
        }

        /// <summary>
        /// These three lookups find distribution cost items by the UID column that references this
        /// item: as allocation source, as allocation target, or as distribution source.
        /// </summary>
        internal List<CostItem> GetAllocationSourceDistributions()
        {
            return CostItemFactory.GetFactory().GetBusinessObjects(mJob, "AllocationSourceCostItemUID", UID).Cast<CostItem>().ToList();
        }

        internal List<CostItem> GetAllocationTargetDistributions()
        {
            return CostItemFactory.GetFactory().GetBusinessObjects(mJob, "AllocationTargetCostItemUID", UID).Cast<CostItem>().ToList();
        }

        internal List<CostItem> GetAllocationDetailDistributions()
        {
            return CostItemFactory.GetFactory().GetBusinessObjects(mJob, "DistributionSourceCostItemUID", UID).Cast<CostItem>().ToList();
        }

        [DatabaseColumn("IncludeAllocationTarget", SqlDbType.Bit, 1, IsDatabaseColumn = false,
                IsViewContextRequired = true)]
        public bool IncludeAllocationTarget
        {
            get
            {
                // Always false on the cost item; the column exists only so views that need a view
                // context can show it.
                return false;
            }
            set
            {
                // Do not remove or rename this method, it's used to define a database column for a BO that doesn't actually have it
            }
        }

        [DatabaseColumn("AllocationQuantity", SqlDbType.Float, 8, IsDatabaseColumn = false,
                DecimalPrecision = DecimalPrecision.Zero, IsCaptionDynamic = true,
                IsViewContextRequired = true)]
        [ViewDependentColumn("AllocationQuantity", ViewDependency.UnitOfMeasure)]
        public double AllocationQuantity
        {
            get
            {
                // Always 0 here; the view-dependent attribute ties its display to the unit of
                // measure.
                return 0;
            }
            set
            {
                // Do not remove or rename this method, it's used to define a database column for a BO that doesn't actually have it
            }
        }

        [DatabaseColumn("PercentOfQuantity", SqlDbType.Float, 8, IsDatabaseColumn = false,
                DecimalPrecision = DecimalPrecision.ShortPercent, IsViewContextRequired = true)]
        public double PercentOfQuantity
        {
            get
            {
                // Always 0 on the cost item itself; it only defines the column for the view.
                return 0;
            }
            set
            {
                // Do not remove or rename this method, it's used to define a database column for a BO that doesn't actually have it
            }
        }

        [DatabaseColumn("PercentOfTotalCost", SqlDbType.Float, 8, IsDatabaseColumn = false,
                DecimalPrecision = DecimalPrecision.ShortPercent, IsViewContextRequired = true)]
        public double PercentOfTotalCost
        {
            get
            {
                // Always 0 on the cost item itself; it only defines the column for the view.
                return 0;
            }
            set
            {
                // Do not remove or rename this method, it's used to define a database column for a BO that doesn't actually have it
            }
        }

        [DatabaseColumn("AllocationTotalCost", SqlDbType.Float, 8, IsDatabaseColumn = false,
                DecimalPrecision = DecimalPrecision.None, FieldFormat = FieldFormat.Currency,
                IsViewContextRequired = true)]
        [ViewDependentColumn("AllocationTotalCost", ViewDependency.Currency)]
        public double AllocationTotalCost
        {
            get
            {
                // Always 0; the column is shown as currency in views that need a view context.
                return 0;
            }
            set
            {
                // Do not remove or rename this method, it's used to define a database column for a BO that doesn't actually have it
            }
        }

        [DatabaseColumn("AlternateUID", SqlDbType.UniqueIdentifier, 16,
                FactoryName = "TalvoNix.PayItemServices.Alternates.AlternateFactory",
                IsNullAllowed = false, HumanReadableIndex = 40.5f, IsDisplayedInLookUpEdit = false)]
        public Guid AlternateUID
        {
            get { return GetColumnGuid("AlternateUID"); }
            set
            {
                // The factory validates the assignment and is told whether it is running off the
                // business-object thread. A rejected value leaves the UID unchanged without error.
                if(!AlternateFactory.GetFactory().ValidateAlternateAssignment(value, this, !BusinessObjectFactory.IsBusinessObjectThread))
                    return;

                // A changed alternate refreshes the suspended state and dirties costs through
                // SetAlternateStatusDirty.
                if (SetColumnValueDirect("AlternateUID", value))
                {
                    SetAlternateStatusDirty();
                }
            }
        }

        [DatabaseColumn("AlternateDescription", SqlDbType.NVarChar, 1000, IsReadOnly = true, IsDatabaseColumn = false,
                        HumanReadableIndex = 40.51f, IsDisplayedInLookUpEdit = false, UseMemoEditor = false)]
        public string AlternateDescription
        {
            get
            {
                // Read once into a local so the factory lookup is not repeated for the null check
                // and the description.
                Alternate alternate = Alternate;
                return alternate is null ? null : alternate.Description;
            }
        } 

        [DatabaseColumn("IsOverriddenByAlternate", SqlDbType.Bit, 1, IsReadOnly = true, IsDatabaseColumn = false,
                        HumanReadableIndex = 40.52f, IsDisplayedInLookUpEdit = false)]
        public bool IsOverriddenByAlternate
        {
            get
            {
                // A distribution reports its distribution source's state. Any other item is
                // overridden when at least one of its override items has an active alternate.
                return IsAllocationDistribution
                    ? DistributionSourceCostItem.IsOverriddenByAlternate
                    : AlternateOverrideCostItemFactory.GetFactory().GetAlternateOverrideItems(this).Any(x => x.Alternate.IsActive);
            }
        }

        public bool IsAlternateOverride
        {
            get
            {
                // No alternate means false. Otherwise the item is an override if any override cost
                // item or override pay item in the job references the same alternate.
                var alternateUid = AlternateUID;
                if (Guid.Empty.Equals(alternateUid))
                    return false;

                return AlternateOverrideCostItemFactory.GetFactory().GetBusinessObjectsCount(mJob, "AlternateUID", alternateUid) > 0 ||
                       AlternateOverridePayItemFactory.GetFactory().GetBusinessObjectsCount(mJob, "AlternateUID", alternateUid) > 0;
            }
        }

        public Alternate Alternate
        {
            get { return AlternateFactory.GetFactory().GetAlternate(mJob, AlternateUID); }
            // Goes through AlternateUID, so the same validation and dirtying apply.
            set { AlternateUID = value.UID; }
        }

        public void SetAlternateStatusDirty()
        {
            // Does nothing until the item is ready; after that it updates the suspended state and
            // marks costs dirty down the tree.
            if (!IsReady) return;
            UpdateIsSuspended();
            RecurseSetCostsDirty();
        }

        public bool HasOverridingAlternateUIDs
        {
            get
            {
                // Like IsOverriddenByAlternate, but counts override items whether or not their
                // alternate is active.
                return IsAllocationDistribution
                    ? DistributionSourceCostItem.HasOverridingAlternateUIDs
                    : AlternateOverrideCostItemFactory.GetFactory().GetAlternateOverrideItems(this).Any();
            }
        }

        public Guid[] GetOverridingAlternateUIDs()
        {
            // Returns the alternate UIDs of the override items, taken from the distribution source
            // when this item is a distribution.
            return IsAllocationDistribution
                ? DistributionSourceCostItem.GetOverridingAlternateUIDs()
                : AlternateOverrideCostItemFactory.GetFactory().GetAlternateOverrideItems(this).Select(x => x.AlternateUID).ToArray();
        }

        /// <summary>
        /// Owner link to a parametric assembly, set directly without extra handling.
        /// </summary>
        [DatabaseColumn("CostItemAssemblyUID", SqlDbType.UniqueIdentifier, 16,
                FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemAssemblyFactory",
                IsOwner = true)]
        public Guid CostItemAssemblyUID
        {
            get { return GetColumnGuid("CostItemAssemblyUID"); }
            set { SetColumnValueDirect("CostItemAssemblyUID", value); }
        }
    }
}
