/*
 * Holds the parts of a cost item that deal with suspension and locking, awarding quotes, choosing
 * a cost source, cost segments, filter columns, tree searches, displayed cost arrays, auto-include
 * and the subject cost type. Awarding runs inside one batch: QuotableObjectUtils.Award applies the
 * quote, then CalculateQuotedCosts writes the four quoted stored values into their category slots
 * and summarizes them into mQuotedCosts, which GetQuotedValue and GetQuotedValues read. Category
 * indices, the cost source and the cost segment are cached in fields on first use, and the
 * CostSegmentUID setter clears the cached segment. IsAutoInclude and UpdateIsAutoInclude share a
 * flag so that a value pushed down from a parent does not start a second walk over the children.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.Linq;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.DataFoundationServices;
using TalvoNix.DataAccess;
using TalvoNix.ResourceServices;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.CommonStrings;
using TalvoNix.UnitConversionServices;
using TalvoNix.PayItemServices;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.CostItemServices.Parametric;
using TalvoNix.ActiveDirectoryServices;
using DevExpress.XtraBars;

namespace TalvoNix.CostItemServices
{
    public partial class CostItem : BusinessObject, ICostItem, IQuoteable, ITrackable, IComparable, ICollapsibleItem, IBenchmarkedObject, IBenchmarkObjectSettings, IAlternateItem, IAccountUtilizationCostItem, ICostItemAssemblyComponent, ICostItemAssemblyEmploymentComponent, IQuantityRollUpItem
    {

        #region Properties

        #region Suspended and Locked

        /// <summary>
        /// Computed rather than stored. Allocation distributions and merge previews can never be
        /// suspended. Assembly-employment items can be suspended only on a business-object thread
        /// while their employment is in progress. Predefined items can be suspended only when their
        /// CostItemType is one of the listed types.
        /// </summary>
        [DatabaseColumn("CanSuspend", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool CanSuspend
        {
            get
            {
                return !IsAllocationDistribution && !IsMergePreview &&
                    (!IsCostItemAssemblyEmployment || (BusinessObjectFactory.IsBusinessObjectThread && IsCostItemAssemblyEmploymentInProgress)) &&
                    (!IsPredefined ||
                     CostItemType == (int)CostItemTypes.CostItem ||
                     CostItemType == (int)CostItemTypes.Dependent ||
                     CostItemType == (int)CostItemTypes.BusinessTax ||
                     CostItemType == (int)CostItemTypes.Bond ||
                     CostItemType == (int)CostItemTypes.Finance ||
                     CostItemType == (int)CostItemTypes.DependentDirectCost ||
                     CostItemType == (int)CostItemTypes.DependentIndirectCost ||
                     CostItemType == (int)CostItemTypes.DependentManHours ||
                     CostItemType == (int)CostItemTypes.DependentEquipHours ||
                     CostItemType == (int)CostItemTypes.DependentResourceUtilization ||
                     CostItemType == (int)CostItemTypes.DependentAssemblyUtilization);
            }
        }

        [DatabaseColumn("IsSuspendedByUser", SqlDbType.Bit, 1, HumanReadableIndex = 22.9f, IsDisplayedInLookUpEdit = false, DisplayColumnName = "IsSuspended")]
        public virtual bool IsSuspendedByUser
        {
            get
            {
                return GetColumnBool(mIsSuspendedByUserIndex);
            }
            set
            {
                // When the parent is suspended the whole assignment is ignored, so a child's user
                // flag cannot change under a suspended parent.
                if (Parent == null || !((CostItem)Parent).IsSuspended)
                {
                    // The batch groups the pay item and employment updates that unsuspending or
                    // suspending triggers.
                    using (new BatchHelper(mJob, PayItemFactory.GetFactory(), EmploymentFactory.GetFactory()))
                    {
                        // Captured so costs are marked dirty only when the roll-up suspension
                        // state actually flips; writing the same value again leaves it unchanged
                        // and causes no recalculation.
                        bool oldIsSuspendedForRollUp = IsSuspendedForRollUp;

                        // This needs to be called before SetCostsDirty.  If it is not, SetCostsDirty won't care when the cost items
                        // are loading, because IsSuspended is also a parent column.  So, nothing will be recalcualted, even though
                        // the cost items really are being unsuspended.
                        SetColumnValueDirect("IsSuspendedByUser", value, false, true, true);
                        UpdateIsSuspended();
                        if (oldIsSuspendedForRollUp != IsSuspendedForRollUp)
                        {
                            SetCostsDirty();
                        }

                        // Runs after the suspension state and costs are updated, still inside the
                        // batch.
                        LinkCheck("IsSuspendedByUser");
                    }
                }
            }
        }

        [DatabaseColumn("IsLocked", SqlDbType.Bit, 1)]
        public virtual bool IsLocked
        {
            get
            {
                return GetColumnBool(mIsLockedColumnIndex);
            }
            set
            {
                SetColumnValueDirect("IsLocked", value);
            }
        }

        #endregion

        #region General

        [DatabaseColumn("HasExcelLinks", SqlDbType.Bit, 1, IsDatabaseColumn = false, IsReadOnly = true, HumanReadableIndex = 2000f,
            IsDisplayedInLookUpEdit = false)]
        public bool HasExcelLinks
        {
            get
            {
                // Read-only and not a database column; the value always comes from the base class.
                return base.GetHasExcelLinks();
            }
        }

        [DatabaseColumn("AwardeeUID", SqlDbType.UniqueIdentifier, 16, IsCloneable = false)]
        public virtual Guid AwardeeUID
        {
            get
            {
                return GetColumnGuid(mAwardeeUIDColumnIndex);
            }
            set
            {
                // SetColumnValueDirect reports whether the stored value changed, and only a real
                // change marks DBE costs dirty.
                bool updated = false;
                if (value == Guid.Empty)
                {
                    updated = SetColumnValueDirect("AwardeeUID", Guid.Empty);
                }
                else
                {
                    updated = SetColumnValueDirect("AwardeeUID", value);
                }

                if (updated)
                {
                    SetDBECostsDirty();
                }
            }
        }

        [DatabaseColumn("AwardeeDBEType", SqlDbType.Int, 4, IsCloneable = false, IsEnumeration = true)]
        public int AwardeeDBEType
        {
            get
            {
                return GetColumnInt("AwardeeDBEType");
            }
            set
            {
                // As with AwardeeUID, DBE costs are marked dirty only when the stored type really
                // changes.
                if (SetColumnValueDirect("AwardeeDBEType", value))
                {
                    SetDBECostsDirty();
                }
            }
        }

        public bool IsWhollySubcontracted
        {
            get
            {
                // An item whose cost source is a quote always counts as wholly subcontracted,
                // whatever its category costs are.
                if (CostSource.IsQuote)
                {
                    return true;
                }

                // -1 means not yet looked up; the Subcontract index is resolved by name once and
                // then cached.
                if (mCategoryIndexSubcontract == -1)
                {
                    mCategoryIndexSubcontract = CostCategoryManager.GetCostCategory("Subcontract").Index;
                }

                // Every top-level category must be zero except Subcontract, which must be nonzero.
                // Example: Subcontract 5 with all others 0 gives true, Subcontract 5 with another
                // category at 2 gives false, and all zero gives false. If Subcontract is not a
                // top-level category, all zero gives true.
                for (int i = 0; i < CostCategoryManager.TopLevelCategoryIndices.Length; i++)
                {
                    if (CostCategoryManager.TopLevelCategoryIndices[i] == mCategoryIndexSubcontract)
                    {
                        if (GetTopLevelCategoryUnitCost(i) == 0)
                        {
                            return false;
                        }
                    }
                    else if (GetTopLevelCategoryUnitCost(i) != 0)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        public double GetQuotedValue(int costCategoryIndex)
        {
            // Returns 0 when no quoted costs have been calculated for this item.
            return mQuotedCosts == null ? 0 : mQuotedCosts[costCategoryIndex];
        }

        internal double[] GetQuotedValues(double factor)
        {
            // Returns a scaled copy, so the stored array is never changed; the result is null when
            // there are no quoted costs. Example: [10, 0, 4] with factor 0.5 gives [5, 0, 2].
            double[] values = mQuotedCosts;
            if (values != null)
            {
                values = (double[])values.Clone();
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] *= factor;
                }
            }
            return values;
        }

        public void ChangeCurrency(Guid currencyUid)
        {
            // Does nothing for an empty UID or the current currency.
            if (currencyUid != Guid.Empty && currencyUid != CurrencyUID)
            {
                using (new BatchHelper(mJob, mFactory))
                {
                    // The current currency is recorded before the new one is checked, so
                    // OriginalCurrencyUID is updated even when the lookup finds nothing and the
                    // currency stays the same.
                    OriginalCurrencyUID = CurrencyUID; // Remember

                    if (CurrencyFactory.GetFactory().GetCurrency(mJob, currencyUid) != null)
                    {
                        SetCurrencyUID(currencyUid, false);
                    }
                }
            }
        }

        public void RestoreCurrency()
        {
            // Reverts only when the remembered currency can still be found for this job.
            if (CurrencyFactory.GetFactory().GetCurrency(mJob, OriginalCurrencyUID) != null)
            {
                SetCurrencyUID(OriginalCurrencyUID, false);
            }
        }

        public void Award(IQuoteItem quoteItem, Guid currencyUid)
        {
            // A null quote item or one with an empty QuoteUID leaves the item unchanged.
            if (quoteItem != null && quoteItem.QuoteUID != Guid.Empty)
            {
                using (new BatchHelper(mJob, mFactory))
                {
                    QuotableObjectUtils.Award(this, quoteItem, currencyUid);
                    // The order matters: the quoted costs are rebuilt from the values the award
                    // just set, leaf flags are recalculated, and then costs are marked dirty, all
                    // in the same batch.
                    CalculateQuotedCosts();
                    RecurseCalculateIsLeaf();
                    SetCostsDirty();
                }
            }
        }

        private void CalculateQuotedCosts()
        {
            // Only quote-sourced items recompute; for other sources mQuotedCosts keeps its current
            // value.
            if (mCostSource.IsQuote)
            {
                // The immediate array is passed back in so it is reused between calls instead of
                // reallocated.
                mImmediateQuotedCosts = CalculateImmediateQuotedCosts(mImmediateQuotedCosts, mCostSource);
                if (mImmediateQuotedCosts != null)
                {
                    // Passed by reference, so the manager may supply a new array before the
                    // immediate values are summarized into it.
                    CostCategoryManager.InitializeCostsArray(ref mQuotedCosts);
                    CostCategoryManager.Summarize(mImmediateQuotedCosts, mQuotedCosts);
                }
                else
                {
                    // No immediate array yet means the item has no quoted costs at all.
                    mQuotedCosts = null;
                }
            }
        }

        private double[] CalculateImmediateQuotedCosts(double[] immediateQuotedCosts, CostSource costSource)
        {
            // All four indices are resolved together, so checking the bond index alone shows
            // whether the lookup has been done.
            if (mCategoryIndexQuotedBond == -1)
            {
                mCategoryIndexQuotedBond = CostCategoryManager.GetCostCategory("Subcontract Bond").Index;
                mCategoryIndexQuotedTaxes = CostCategoryManager.GetCostCategory("Subcontract Taxes").Index;
                mCategoryIndexQuotedPrice = CostCategoryManager.GetCostCategory("Subcontract Price").Index;
                mCategoryIndexQuotedConditions = CostCategoryManager.GetCostCategory("Subcontract Conditions").Index;
            }

            // Slots are written only for a quote source with at least one nonzero quoted value.
            // Example: QuotedBond 100 with the other three at 0 puts 100 in the bond slot and 0 in
            // the tax, price and conditions slots.
            if (costSource.IsQuote && (QuotedBond.StoredValue != 0 || QuotedTaxes.StoredValue != 0 || QuotedPrice.StoredValue != 0 || QuotedConditions.StoredValue != 0))
            {
                CostCategoryManager.InitializeCostsArray(ref immediateQuotedCosts);
                immediateQuotedCosts[mCategoryIndexQuotedBond] = QuotedBond.StoredValue;
                immediateQuotedCosts[mCategoryIndexQuotedTaxes] = QuotedTaxes.StoredValue;
                immediateQuotedCosts[mCategoryIndexQuotedPrice] = QuotedPrice.StoredValue;
                immediateQuotedCosts[mCategoryIndexQuotedConditions] = QuotedConditions.StoredValue;
            }
            else if (immediateQuotedCosts != null)
            {
                // Otherwise an existing array is zeroed rather than dropped, so a quote whose
                // values all became zero yields zeros, not null.
                Array.Clear(immediateQuotedCosts, 0, immediateQuotedCosts.Length);
            }

            return immediateQuotedCosts;
        }

        public CostSource CostSource
        {
            get
            {
                if (mCostSource == null)
                {
                    // Loaded from the factory on first access and cached in mCostSource.
                    mCostSource = (CostSource)CostSourceFactory.GetFactory().GetCostSource(mJob, CostSourceUID);
                }

                return mCostSource;
            }
            set
            {
                // Assignments through the property always pass fromAward as true.
                SetCostSource(value, true);
            }
        }

        private void SetCostSource(CostSource costSource, bool fromAward)
        {
            if (costSource == null)
            {
                // Null clears the cost source UID.
                SetCostSourceUID(Guid.Empty, fromAward);
            }
            else
            {
                SetCostSourceUID(costSource.UID, fromAward);
                // Switching to a plug or detail source removes any quote award.
                if (CostSource.IsPlug || CostSource.IsDetail)
                {
                    QuotableObjectUtils.Unaward(this);
                }
            }
        }

        public bool HasQuotes
        {
            get
            {
                // Counts quote links for this UID through the QuoteCostItems factory each time it
                // is read; nothing is cached.
                return BusinessObjectManager.Instance.GetFactory("QuoteCostItems").GetBusinessObjectsCount(mJob, "ItemUID", UID) > 0;
            }
        }

        public bool IsQuoteable
        {
            get
            {
                // Predefined items, assembly employments and allocation distributions cannot
                // receive quotes.
                return !IsPredefined && !IsCostItemAssemblyEmployment && !IsAllocationDistribution;
            }
        }

        public string ItemCode
        {
            get
            {
                // The WBS code is used as the item code for quote handling.
                return WbsCode;
            }
        }

        public UnitQuantity GetUnitCostValue(CostSource costSource)
        {
            // Picks the unit cost that matches the source: quoted for quotes, plug for plugs, and
            // detail for any other source.
            if (costSource.IsQuote)
            {
                return QuotedUnitCost;
            }
            else if (costSource.IsPlug)
            {
                return PlugUnitCost;
            }
            else
            {
                return DetailUnitCost;
            }
        }

        private bool IsCostItemAssemblyReadOnlyComponent(string columnName)
        {
            // Only assembly components have read-only columns; for every other item this method
            // returns false.
            if (IsCostItemAssemblyComponent)
            {
                switch (columnName)
                {
                    // Schedule, pay item, phase code and allocation columns belong to the
                    // assembly, so a component cannot edit them itself.
                    case "AllowAsBuiltChoice":
                    case "IsScheduleRolledUp":
                    case "PayItemUID":
                    case "IsScheduleWBS":
                    case "SchedulePlugDays":
                    case "PlugDays":
                    case "IsAllocationEnabled":
                    case "ScheduleID":
                    case "EarlyStart":
                    case "LateFinish":
                    case "PhaseCode":
                    case "LateStart":
                    case "IsScheduled":
                    case "EarlyFinish":
                    case "ActualStart":
                    case "IsScheduleWbsByUser":
                    case "Start":
                    case "Finish":
                    case "ActualFinish":
                    case "IsAllocationTypePercentage":
                    case "IsAllocationTypeQuantity":
                    case "IsAllocationTypeUnitCost":
                    case "IsAllocationTypeProportionately":
                    case "AllocationProportionField":
                        {
                            return true;
                        }
                }
            }

            return false;
        }

        public override bool IsOkToAskWhenChangingUnitOfMeasure
        {
            get
            {
                // Asking is skipped only when all four unit costs are zero and no saved quantity
                // ratio is in use on this item, a direct child or an employment. One nonzero unit
                // cost, or one child using a saved ratio, is enough to ask.
                if (IsZero(UnitCost) && IsZero(DetailUnitCost) && IsZero(PlugUnitCost) && IsZero(QuotedUnitCost) && !IsUsingSavedQuantityRatio &&
                    !ChildCostItems.Any<CostItem>(ch => { return ch.IsUsingSavedQuantityRatio; }) &&
                    !Employments.OfType<Employment>().Any<Employment>(emp => { return emp.IsUsingSavedQuantityRatio; }))
                {
                    return false;
                }

                return true;
            }
        }

        public override bool IsOkToAskWhenChangingCurrency
        {
            get
            {
                // Asking is needed when any unit cost is nonzero or any cost or billing adjustment
                // exists.
                return !IsZero(UnitCost) || !IsZero(DetailUnitCost) || !IsZero(PlugUnitCost) || !IsZero(QuotedUnitCost) || HasAdjustmentValues || HasAdjustmentValuesBilling;
            }
        }

        #endregion

        #region Cost Categories

        [DatabaseColumn("CostSegmentUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.CostSegmentFactory",
            HumanReadableIndex = 24.1f,
            IsDisplayedInLookUpEdit = false)]
        public Guid CostSegmentUID
        {
            get
            {
                return GetColumnGuid("CostSegmentUID");
            }
            set
            {
                using (new BatchHelper(mJob, mFactory, PayItemFactory.GetFactory()))
                {
                    // ConvertGuid normalizes the value before it is stored.
                    bool updated = SetColumnValueDirect("CostSegmentUID", ConvertGuid(value));
                    if (updated)
                    {
                        // Clearing the cached segment makes the CostSegment getter reload it, and
                        // subject items are reloaded for the new segment.
                        mCostSegment = null;
                        FactoryLoadSubjectItems();
                    }
                }
            }
        }

        public CostSegment CostSegment
        {
            get
            {
                if (mCostSegment == null)
                {
                    // Lazily resolved from CostSegmentUID and cached until the UID changes.
                    mCostSegment = CostSegmentFactory.GetFactory().GetCostSegment(mJob, CostSegmentUID);
                }

                return mCostSegment;
            }
            set
            {
                // Assigning null clears the segment UID.
                CostSegmentUID = (value != null) ? value.UID : Guid.Empty;
            }
        }

        [DatabaseColumn("IsDirectCost", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool IsDirectCost
        {
            get
            {
                // With no cost segment each segment flag below reads false.
                return this.CostSegment != null ? this.CostSegment.IsDirectCost : false;
            }
        }

        [DatabaseColumn("IsJobOverhead", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool IsJobOverhead
        {
            get
            {
                return this.CostSegment != null ? this.CostSegment.IsJobOverhead : false;
            }
        }

        [DatabaseColumn("IsBusinessOverhead", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool IsBusinessOverhead
        {
            get
            {
                return this.CostSegment != null ? this.CostSegment.IsBusinessOverhead : false;
            }
        }

        #endregion

        #region Filtering

        /// <summary>
        /// The filter columns are read-only, non-stored columns: each getter returns an empty
        /// string and each setter discards its value.
        /// </summary>
        [TalvoNix.JobServices.DatabaseColumn("FilterByResource", System.Data.SqlDbType.NVarChar, 50, IsDatabaseColumn = false, IsReadOnly = true, IsDisplayedInLookUpEdit = false,
            HumanReadableIndex = 99999)]
        public string FilterByResource
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        [DatabaseColumn("FilterByAssembly", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, IsReadOnly = true, IsDisplayedInLookUpEdit = false,
            HumanReadableIndex = 99999)]
        public string FilterByAssembly
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        [DatabaseColumn("FilterByResourceType", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, IsReadOnly = true, IsDisplayedInLookUpEdit = false,
            HumanReadableIndex = 99999)]
        public string FilterByResourceType
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        [DatabaseColumn("FilterByResourceAccount", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, IsReadOnly = true, IsDisplayedInLookUpEdit = false,
            HumanReadableIndex = 99999)]
        public string FilterByResourceAccount
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        [DatabaseColumn("FilterByEmploymentIsDelta", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, IsReadOnly = true, IsDisplayedInLookUpEdit = false,
            HumanReadableIndex = 99999)]
        public string FilterByEmploymentIsDelta
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        [DatabaseColumn("FilterByCostItemIsDelta", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, IsReadOnly = true, IsDisplayedInLookUpEdit = false,
            HumanReadableIndex = 99999)]
        public string FilterByCostItemIsDelta
        {
            get
            {
                return string.Empty;
            }
            set
            {
            }
        }

        [DatabaseColumn("FilterByResourcesWithWastePercentage", SqlDbType.Bit, 1, IsDatabaseColumn = false, IsReadOnly = true, IsDisplayedInLookUpEdit = false,
            HumanReadableIndex = 99999)]
        public bool FilterByResourcesWithWastePercentage
        {
            get
            {
                // True when any employment on this item has a waste percentage above zero.
                return EmploymentsArray.Any(employment => employment.WastePercent > 0.0) ? true : false;
            }
            set
            {
            }
        }

        private IEnumerable<Employment> GetNonDeltaEmployments()
        {
            // Keeps employments that take their pay rules from this cost item and have no unique
            // pay rules; ToList returns a snapshot, not a live query.
            return Employments.OfType<Employment>().Where(e => e.IsPayRulesFromCostItem && !e.HasUniquePayRules).ToList();
        }

        #endregion

        #endregion

        #region CostItem methods

        public override void UpdateSecurityFields(string userName, System.DateTime time)
        {
            base.UpdateSecurityFields(userName, time);

            // An assembly component also stamps the user and time on its owning assembly.
            if (IsCostItemAssemblyComponent)
            {
                CostItemAssembly costItemAssembly = GetCostItemAssembly();
                if (costItemAssembly != null)
                {
                    costItemAssembly.UpdateSecurityFields(userName, time);
                }
            }
        }

        public override string ToString()
        {
            // Predefined items shown on top are named by description, all others by readable WBS
            // code, and components get " on" followed by their assembly.
            StringBuilder sb = new StringBuilder(string.Format("{0} '{1}'", ReadableName, IsPredefinedOnTop ? Description : ReadableWbsCode));
            if (IsCostItemAssemblyComponent)
            {
                var costItemAssembly = GetCostItemAssembly();
                if (costItemAssembly != null)
                {
                    sb.AppendFormat(" on {0}", costItemAssembly);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// BinarySearch needs the list sorted in this item's IComparable order, or matches can be
        /// missed. Ancestors are searched, then descendants; the item itself is not checked.
        /// </summary>
        public bool FindInTree(ArrayList costItems)
        {
            return FindParent(costItems) || FindChild(costItems);
        }

        public bool FindParent(ArrayList costItems)
        {
            CostItem parent = (CostItem)Parent;
            // Walks up the parent chain and stops at the first ancestor found in the list.
            return parent != null && (costItems.BinarySearch(parent) >= 0 || parent.FindParent(costItems));
        }

        public bool FindChild(ArrayList costItems)
        {
            bool found = false;

            CostItem[] children = ChildCostItems;
            // Depth-first over direct children; the loop stops at the first match in any subtree.
            for (int i = 0; !found && i < children.Length; i++)
            {
                if (costItems.BinarySearch(children[i]) >= 0)
                {
                    found = true;
                }
                else
                {
                    found = children[i].FindChild(costItems);
                }
            }

            return found;
        }

        public CostItem FindChildInclusive(Func<CostItem, bool> predicate)
        {
            // Pre-order search that checks this item before its children and returns the first
            // match, or null.
            if (predicate(this))
            {
                return this;
            }
            else
            {
                foreach (CostItem ch in Children)
                {
                    CostItem result = ch.FindChildInclusive(predicate);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same search as the ArrayList overloads, with the same requirement that the list be
        /// sorted.
        /// </summary>
        public bool FindInTree(List<CostItem> costItems)
        {
            return FindParent(costItems) || FindChild(costItems);
        }

        public bool FindParent(List<CostItem> costItems)
        {
            CostItem parent = (CostItem)Parent;
            return parent != null && (costItems.BinarySearch(parent) >= 0 || parent.FindParent(costItems));
        }

        public bool FindChild(List<CostItem> costItems)
        {
            bool found = false;

            CostItem[] children = ChildCostItems;
            for (int i = 0; !found && i < children.Length; i++)
            {
                if (costItems.BinarySearch(children[i]) >= 0)
                {
                    found = true;
                }
                else
                {
                    found = children[i].FindChild(costItems);
                }
            }

            return found;
        }

        private bool AnyChildren(Func<CostItem, bool> predicate)
        {
            // Tests only descendants; this item itself is not passed to the predicate.
            return Children.OfType<CostItem>().Any<CostItem>(child => AnyChildrenInclusive(child, predicate));
        }

        public static bool AnyChildrenInclusive(CostItem costItem, Func<CostItem, bool> predicate)
        {
            // Tests the item first and then its subtree, stopping as soon as the predicate is
            // true.
            return predicate(costItem) ||
                costItem.Children.OfType<CostItem>().Any<CostItem>(child => AnyChildrenInclusive(child, predicate));
        }

        public static bool AnyParentInclusive(CostItem costItem, Func<CostItem, bool> predicate)
        {
            // Tests the item and then each ancestor up to the root.
            return predicate(costItem) ||
                costItem.Parent != null && AnyParentInclusive((CostItem)costItem.Parent, predicate);
        }

        public static IEnumerable<T> AccumulateChildrenInclusive<T>(CostItem costItem, Func<CostItem, IEnumerable<T>> accumulator)
        {
            IEnumerable<T> result = accumulator(costItem);
            foreach (CostItem child in costItem.Children)
            {
                // Union drops duplicates and runs lazily when enumerated. Example: an item
                // yielding {a, b} with a child yielding {b, c} gives {a, b, c}.
                result = result.Union(AccumulateChildrenInclusive(child, accumulator));
            }
            return result;
        }

        #endregion

        #region ICollapsibleItem implementation

        public ArrayList Children
        {
            get
            {
                // Queries the factory by ParentUID with the raw key column value on every read, so
                // the list is never cached.
                return CostItemFactory.GetFactory().GetBusinessObjects(mJob, "ParentUID", ((object[])mCurrentColumnValues)[mFactory.mKeyColumnIndex]);
            }
        }

        ArrayList ICollapsibleItem.Children
        {
            get
            {
                // Non-job items show all children; job items show only children that are CBS
                // items.
                if (!IsJobItem)
                {
                    return CostItemFactory.GetFactory().GetBusinessObjects(mJob, "ParentUID", UID);
                }

                IEnumerable<object> enumerable = CostItemFactory.GetFactory().GetBusinessObjects(mJob, "ParentUID", UID).OfType<CostItem>().Where(x => x.IsCBSItem);
                return new ArrayList(enumerable.ToArray<object>());
            }
        }

        public double[] GetDisplayedTotalCosts(int scale = -1)
        {
            // Entries whose total is zero keep the value CreateCostsArray gave them and are never
            // converted for display.
            double[] displayedCosts = CostCategoryManager.CreateCostsArray();

            double[] totalCosts = GetTotalCosts();
            for (int i = 0; i < displayedCosts.Length; i++)
            {
                if (!IsZero(totalCosts[i]))
                {
                    displayedCosts[i] = GetDisplayedTotalCostValue(totalCosts[i]);
                }
            }

            return displayedCosts;
        }

        public double[] GetDisplayedUnitCosts(int scale = -1)
        {
            double[] displayedCosts = CostCategoryManager.CreateCostsArray();

            // With a zero take-off quantity no unit costs are derived. Example: a total of 500 and
            // a quantity of 20 give 25 before display conversion.
            if (!IsZero(TakeOffQuantity.StoredValue))
            {
                double[] totalCosts = GetTotalCosts();
                for (int i = 0; i < displayedCosts.Length; i++)
                {
                    if (!IsZero(totalCosts[i]))
                    {
                        displayedCosts[i] = GetDisplayedUnitCostValue(totalCosts[i] / TakeOffQuantity);
                    }
                }
            }

            return displayedCosts;
        }

        private static HashSet<string> SumDetailOnlyColumnNames
        {
            get
            {
                // Built once and shared by every cost item: column names containing Days, Shifts,
                // Hours or Count, except those starting with OriginalBudget or CurrentBudget.
                // Example: ManHours is included, CurrentBudgetManHours is not.
                if (mSumDetailOnlyColumnNames == null)
                {
                    mSumDetailOnlyColumnNames = new HashSet<string>();
                    foreach (string columnName in CostItemFactory.GetFactory().ColumnNames)
                    {
                        if (columnName.IndexOf("Days") >= 0 ||
                            columnName.IndexOf("Shifts") >= 0 ||
                            columnName.IndexOf("Hours") >= 0 ||
                            columnName.IndexOf("Count") >= 0)
                        {
                            if (!columnName.StartsWith("OriginalBudget") && !columnName.StartsWith("CurrentBudget"))
                            {
                                mSumDetailOnlyColumnNames.Add(columnName);
                            }
                        }
                    }
                }
                return mSumDetailOnlyColumnNames;
            }
        }

        public override bool IsReadyForCustomSummary(string columnName, bool isUnitOfMeasureDependent, bool isCollapsed)
        {
            if (columnName == // Base
                "PercentOfQuantity" || columnName == "PercentOfTotalCost" || columnName == "AllocationQuantity"
                || columnName == "AllocationTotalCost") // Calculated
            {
                // The percentage and allocation columns are ready unless the item is suspended or
                // not a detail item.
                return !IsSuspendedOrNonDetail;
            }
            else if (!IsCBSItem && !IsCostItemAssemblyComponent && !IsCostItemAssemblyEmploymentPreview && !IsMergePreview)
            {
                // Apart from those columns, only CBS items, assembly components, assembly
                // employment previews and merge previews take part.
                return false;
            }

            // Leaves are always ready. A parent is ready only when it is collapsed, not suspended
            // and the column does not depend on the unit of measure.
            bool isReady = IsLeaf || (isCollapsed && !isUnitOfMeasureDependent && !IsSuspended);

            // Time and count columns are withheld for items whose cost source is not detail.
            if (isReady && !CostSource.IsDetail && SumDetailOnlyColumnNames.Contains(columnName))
            {
                isReady = false;
            }

            return isReady;
        }

        #endregion

        #region Eligibility

        [DatabaseColumn("IsAutoInclude", SqlDbType.Bit, 1,
            HumanReadableIndex = 22.9f, IsDisplayedInLookUpEdit = false)]
        public bool IsAutoInclude
        {
            get
            {
                return GetColumnBool("IsAutoInclude");
            }
            set
            {
                // Writing the same value does nothing.
                if (GetColumnBool("IsAutoInclude") != value)
                {
                    using (new BatchHelper(mJob, Factory))
                    {
                        SetColumnValueDirect("IsAutoInclude", value);
                        // A direct change makes each child copy the new value and pass it on down;
                        // during UpdateIsAutoInclude the flag stops this so the tree is walked
                        // only once.
                        if (!mIsUpdatingAutoInclude)
                        {
                            foreach (CostItem child in ChildCostItems)
                            {
                                child.UpdateIsAutoInclude();
                            }
                        }
                    }
                }
            }
        }

        private void UpdateIsAutoInclude()
        {
            // Always updates the whole subtree.
            UpdateIsAutoInclude(true);
        }

        #region IAlternateItem implementation

        internal void UpdateIsAutoInclude(bool updateChildren)
        {
            // The flag stays set while the property is assigned below, so the setter does not walk
            // the children itself.
            mIsUpdatingAutoInclude = true;
            try
            {
                // A root item becomes true; any other item copies its parent's flag. Example: a
                // parent set to false makes the child and, with updateChildren, every descendant
                // false.
                IsAutoInclude = Parent == null || Parent.GetColumnBool("IsAutoInclude");
                if (updateChildren)
                {
                    foreach (CostItem child in ChildCostItems)
                    {
                        child.UpdateIsAutoInclude(updateChildren);
                    }
                }
            }
            finally
            {
                // Cleared in finally, so an exception cannot leave the setter's child walk
                // switched off.
                mIsUpdatingAutoInclude = false;
            }
        }
        #endregion

        #endregion

        #region Multiple Subjects

        [DatabaseColumn("HasSubjectUtilizationFromDependents", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public virtual bool HasSubjectUtilizationFromDependents
        {
            get
            {
                // Not a database column; the bit exists only in memory.
                return GetColumnBool("HasSubjectUtilizationFromDependents");
            }
            set
            {
                SetColumnValueDirect("HasSubjectUtilizationFromDependents", value);
            }
        }

        #endregion

        #region Cost Categorization

        [DatabaseColumn("UseCustomCostCategorization", SqlDbType.Bit, 1)]
        public virtual bool UseCustomCostCategorization
        {
            get
            {
                return GetColumnBool("UseCustomCostCategorization");
            }
            set
            {
                SetColumnValueDirect("UseCustomCostCategorization", value);
            }
        }

        [DatabaseColumn("TargetCostCategoryIndex", SqlDbType.Int, 4)]
        public virtual int TargetCostCategoryIndex
        {
            get
            {
                return GetColumnInt("TargetCostCategoryIndex");
            }
            set
            {
                SetColumnValueDirect("TargetCostCategoryIndex", value);
            }
        }

        public virtual int DefaultTargetCostCategoryIndex
        {
            get
            {
                // -1 marks that there is no default target category.
                return -1;
            }
        }

        [DatabaseColumn("TargetCostCategoryName", SqlDbType.NVarChar, 100, IsDatabaseColumn = false, IsReadOnly = true)]
        public string TargetCostCategoryName
        {
            get
            {
                // Returns null unless custom categorization is on and the index is within 0 to
                // MaxNumberOfCategories - 1. Example: with index 3 and custom categorization on,
                // it returns the caption of category 3.
                if (!UseCustomCostCategorization || TargetCostCategoryIndex < 0 || TargetCostCategoryIndex >= MaxNumberOfCategories)
                {
                    return null;
                }
                return CostCategoryManager.GetCostCategory(TargetCostCategoryIndex).Caption;
            }
        }

        #endregion

        #region Subject Cost Type

        [DatabaseColumn("SubjectCostTypeId", SqlDbType.Int, 4, IsEnumeration = true)]
        public virtual int SubjectCostTypeId
        {
            get
            {
                return GetColumnInt("SubjectCostTypeId");
            }
            set
            {
                SetColumnValueDirect("SubjectCostTypeId", value);
            }
        }

        [DatabaseColumn("SubjectCostType", SqlDbType.NVarChar, 50, IsDatabaseColumn = false, UsePredefinedValues = true, IsNullAllowed = false, IsLocalized = true)]
        public string SubjectCostType
        {
            get
            {
                // Enum.GetName returns null when the stored id is not a defined SubjectCostTypes
                // value.
                return Enum.GetName(typeof(SubjectCostTypes), (SubjectCostTypes)SubjectCostTypeId);
            }
            set
            {
                string oldValue = SubjectCostType;
                SubjectCostTypes enumValue;
                // Parsing is case-sensitive, and a name that does not parse is ignored with no
                // update raised. Enum.TryParse also accepts numeric strings.
                if (Enum.TryParse<SubjectCostTypes>(value, false, out enumValue))
                {
                    SubjectCostTypeId = (int)enumValue;
                    // The update notification carries the old and new names, not the numeric ids.
                    OnBusinessObjectUpdated("SubjectCostType", oldValue, SubjectCostType);
                }
            }
        }
        #endregion
    }
}
