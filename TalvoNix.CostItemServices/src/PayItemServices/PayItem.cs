/*
 * Represents one pay item: a hierarchical row (linked by ParentUID) whose quantity, unit price,
 * total price, margin and cost columns are kept consistent with each other, and which mirrors
 * itself into a "locked" cost item when the job is pay-item locked. Column setters write through
 * SetColumnValueDirect and then cascade: price edits go through RoundUnitPrice and UpdatePrices,
 * cost-component edits re-announce every composite column through UpdateDisplayFields, and
 * quantity edits reach the attached cost items. UpdatePrices guards against re-entry with
 * mUpdatePricesMode, because the UnitPrice and TotalPrice setters it calls lead back into it. Most
 * cascades run inside BatchHelper scopes, and work such as suspension and earnings is queued on
 * the factory while a batch is in progress. The rest of the class covers alternates and scenario
 * prices, competitor prices, earnings spread over cost items, column validation, read-only rules,
 * and the checks and clean-up done on delete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TalvoNix.CostItemServices;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.NetworkServices.Common;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.PayItemServices.Budget;
using TalvoNix.PayItemServices.GUI;
using TalvoNix.ResourceServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.PayItemServices
{
    /// <summary>
    /// An implementation of <see cref="BusinessObject"/> that represents Line Item
    /// </summary>
    [Serializable]
    public partial class PayItem : BusinessObject, IPayItem, IAlternateItem, ICollapsibleItem
    {
        /// <summary>
        /// A constant for ordering new PayItems
        /// </summary>
        public static readonly int PayItemOrderDefault = -1;

        /// <summary>
        /// Used as NumberOfIndices on the indexed alternate scenario price columns, so it caps how
        /// many "_AlternateScenario...@n" columns are declared for a pay item.
        /// </summary>
        public const int MaxNumberOfAlternatesToCompare = 1000;
        /// <summary>
        /// Used as NumberOfIndices on the indexed competitor columns, so it caps how many
        /// competitor unit price, total price and variance columns exist.
        /// </summary>
        public const int MaxNumberOfCompetitors = 50;

        /// <summary>
        /// Set from outside this class. When it is true and the item is a proposal subtotal,
        /// GetDisplayedCurrency shows the subtotal amounts in the job's displayed currency instead
        /// of the column's own currency.
        /// </summary>
        internal bool mIsSubtotalCurrencyMixed;

        protected internal PayItem()
        { }

        /// <summary>
        /// Drops the cached budget item before the base disposal runs. If BudgetItem is read
        /// afterwards, its getter fetches the item again from the budget factory.
        /// </summary>
        protected override void Dispose()
        {
            mBudgetItem = null;

            base.Dispose();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="job">The Job that this PayItem will belong to</param>
        /// <param name="factory">The PayItemFactory that manages this PayItem</param>
        protected internal PayItem(Job job, PayItemFactory factory)
            : base(job, factory)
        { }

        /// <summary>
        /// Constructor to use when creating a new PayItem based upon an existing data set
        /// </summary>
        /// <param name="job">The Job that this PayItem will belong to</param>
        /// <param name="columnValues">The current field values of the PayItem</param>
        /// <param name="factory">The PayItemFactory that manages this PayItem</param>
        protected internal PayItem(Job job, object[] columnValues, PayItemFactory factory)
            : base(job, columnValues, factory)
        { }

        /// <summary>
        /// Returns the type of the <see cref="PayItemRecordDialog"/> dialog used in record maintenance
        /// </summary>
        /// <returns>The Type of the record dialog</returns>
        public override Type GetRecordDialogType()
        {
            return typeof(PayItemRecordDialog);
        }

        /// <summary>
        /// Determines if the cell representing the value in this column and row should be displayed using a special format
        /// </summary>
        /// <param name="columnName">The name of the column in question</param>
        /// <returns>The <see cref="DisplayStyle"/> that should be used to format the cell</returns>
        public override DisplayStyle GetDisplayStyle(string columnName)
        {
            // Starts from the base style and adds flags to it. Competitor columns get the base
            // style unchanged, so they never show price warnings, run flags, bold, italic or level
            // bands.
            DisplayStyle style = base.GetDisplayStyle(columnName);

            if (IsCompetitorPayItemColumn(columnName))
                return style;

            // Price alerts apply only to leaf items. A positive AlertPriceMax selects a unit price
            // range check. Otherwise a positive AlertJobMax selects a check of the total price
            // against a percentage band of the job's current price.
            if (IsLeaf)
            {
                // AlertPriceMin may be zero, which makes the lower bound zero. Example: with a
                // minimum of 2 and a maximum of 10, a unit price of 12 gets the Warning flag and a
                // unit price of 5 does not.
                if (AlertPriceMax.StoredValue > 0 && (UnitPrice < AlertPriceMin || UnitPrice > AlertPriceMax))
                {
                    style |= DisplayStyle.Warning;
                }
                else if (AlertPriceMax.StoredValue <= 0 && AlertJobMax > 0)
                {
                    // The job-wide current price is the 100% base for AlertJobMin and AlertJobMax.
                    // Example: with minimum 5, maximum 20 and a current price of 100000, a total
                    // price outside 5000..20000 gets the Warning flag.
                    var currPrice = ((PayItemFactory)mFactory).GetCurrentPrice(mJob);
                    
                    if (TotalPrice < (AlertJobMin / 100d) * currPrice || TotalPrice > (AlertJobMax / 100d) * currPrice)
                        style |= DisplayStyle.Warning;
                }
            }

            // Both unassigned earnings columns are flagged whenever any earnings percentage is
            // left unassigned, that is, whenever AssignedEarningsPercent is below 100.
            if (columnName == "UnassignedEarningsAmount" ||
                columnName == "UnassignedEarningsPercent")
            {
                if (UnassignedEarningsPercent > 0d)
                    style |= DisplayStyle.Warning;
            }

            // IsOverRun and IsUnderRun are true only for leaves, so parent rows never get Overrun
            // or Underrun. An even leaf gets neither flag.
            if (IsOverRun)
                style |= DisplayStyle.Overrun;
            else if (IsUnderRun)
                style |= DisplayStyle.Underrun;

            // HierarchyLevel is 1 for an item with no parent, so only top-level rows are bold.
            if (HierarchyLevel == 1)
                style |= DisplayStyle.Bold;

            if (IsSuspended)
                style |= DisplayStyle.Italic;

            // The static overload adds the level band flag. The explicit cast calls the same
            // HierarchyLevel property through the ICollapsibleItem interface.
            return GetDisplayStyle(style, columnName, PositionCode, ((ICollapsibleItem)this).HierarchyLevel);
        }

        /// <summary>
        /// The band depends only on the level, which cycles through five bands. Example: level 1
        /// gives Level1, level 5 gives 5 % 5 = 0 and so Level5, and level 6 wraps back to Level1.
        /// </summary>
        public static DisplayStyle GetDisplayStyle(DisplayStyle style, string columnName, string positionCode, int level)
        {
            level %= 5;

            if (level == 1)
                style |= DisplayStyle.Level1;
            else if (level == 2)
                style |= DisplayStyle.Level2;
            else if (level == 3)
                style |= DisplayStyle.Level3;
            else if (level == 4)
                style |= DisplayStyle.Level4;
            else if (level == 0)
                style |= DisplayStyle.Level5;

            return style;
        }
        /// <summary>
        /// Gets the value from this BusinessObject based upon the field path passed in
        /// </summary>
        /// <param name="info">The name of the field path, relative to this BusinessObject</param>
        /// <param name="columnName">The name of the column</param>
        /// <returns>The value for the field, or null if no object is found</returns>
        protected override object GetDisplayColumnValueEx(ColumnInfo info, string columnName)
        {
            // The subtotal columns are blank (null) unless this item is flagged as a proposal
            // subtotal.
            if (columnName == "SubtotalAmount" || columnName == "RunningSubtotalAmount" || columnName == "ProposalSubtotalDescription")
            {
                if (!ProposalSubtotal)
                    return null;
            }

            // Both current and original budget columns stay blank until the job's original budget
            // has been established.
            if (((PayItemFactory)mFactory).IsCurrentBudgetColumn(columnName) ||
                ((PayItemFactory)mFactory).IsOriginalBudgetColumn(columnName))
            {
                if (!mJob.IsOriginalBudgetEstablished)
                    return null;
            }

            // Parent rows blank out the columns listed by IsColumnVisibleForSuperior.
            // IsColumnReadOnly uses the same test, so these cells are both empty and locked on
            // parents.
            if (HasChildren && !IsColumnVisibleForSuperior(columnName))
                return null;

            return base.GetDisplayColumnValueEx(info, columnName);
        }

        /// <summary>
        /// This set is static, so it is shared by every pay item. It is built once, on the first
        /// call, from the column infos of the factory of whichever instance makes that call.
        /// </summary>
        private static HashSet<string> mHiddenColumnNamesForForSuperior;

        /// <summary>
        /// Returns false for columns that do not apply to parent items. The result is used both to
        /// blank a value and to make a column read-only.
        /// </summary>
        private bool IsColumnVisibleForSuperior(string columnName)
        {
            if (mHiddenColumnNamesForForSuperior == null)
            {
                // Picks every displayed column (HumanReadableIndex zero or more) that depends on
                // the unit of measure, so per-unit values are hidden on parent rows.
                mHiddenColumnNamesForForSuperior = new HashSet<string>(
                    from info in mFactory.ColumnInfos
                    where info.HumanReadableIndex >= 0 && info.mIsUnitOfMeasureDependentColumn
                    select info.mColumnName);

                // These explicitly named columns are added on top of the unit-dependent ones: the
                // lock flags, unit, payment method, alerts, account, subtotal fields, margin,
                // quantity variance fields and rounding precision.
                mHiddenColumnNamesForForSuperior.Add("PriceLocked");
                mHiddenColumnNamesForForSuperior.Add("QuantityLocked");
                mHiddenColumnNamesForForSuperior.Add("UnitOfMeasureUID");
                mHiddenColumnNamesForForSuperior.Add("PaymentMethodUID");
                mHiddenColumnNamesForForSuperior.Add("CurrentPricePercent");
                mHiddenColumnNamesForForSuperior.Add("AlertJobMin");
                mHiddenColumnNamesForForSuperior.Add("AlertJobMax");
                mHiddenColumnNamesForForSuperior.Add("AlertPriceMin");
                mHiddenColumnNamesForForSuperior.Add("AlertPriceMax");
                mHiddenColumnNamesForForSuperior.Add("AccountUID");
                mHiddenColumnNamesForForSuperior.Add("ProposalSubtotal");
                mHiddenColumnNamesForForSuperior.Add("ProposalSubtotalDescription");
                mHiddenColumnNamesForForSuperior.Add("SubtotalAmount");
                mHiddenColumnNamesForForSuperior.Add("RunningSubtotalAmount");
                mHiddenColumnNamesForForSuperior.Add("Margin");
                mHiddenColumnNamesForForSuperior.Add("QtyVariance");
                mHiddenColumnNamesForForSuperior.Add("QtyVariancePercentage");
                mHiddenColumnNamesForForSuperior.Add("QtyVarianceGroup");
                mHiddenColumnNamesForForSuperior.Add("RoundingPrecision");
            }

            return !mHiddenColumnNamesForForSuperior.Contains(columnName);
        }

        /// <summary>
        /// If no specific currency is specified, the currency would be the currency column that the grid is showing.
        /// </summary>
        /// <param name="columnName">The name of the known Currency column</param>
        /// <returns>The ICurrency of the column value, or null if there is no column with that name</returns>
        public override ICurrency GetDisplayedCurrency(string columnName)
        {
            // Starts from the base currency. Only the two subtotal amount columns can be
            // redirected to the job's currency.
            ICurrency displayedCurrency = base.GetDisplayedCurrency(columnName);

            if (columnName == "SubtotalAmount" || columnName == "RunningSubtotalAmount")
            {
                // Both conditions must hold. A proposal subtotal whose amounts share one currency
                // keeps its own column currency.
                if (mIsSubtotalCurrencyMixed && ProposalSubtotal)
                    displayedCurrency = ((BusinessObject)mJob).DisplayedCurrency;
            }

            return displayedCurrency;
        }

        /// <summary>
        /// Called when requesting values for a specific PropertyDescriptor. This method is responsible for taking the PropertyDescriptor
        /// and returning a value that fits the presentation mode of the grid
        /// </summary>
        /// <param name="info">The PropertyDescriptor in question</param>
        /// <param name="isCollapsed">True if the grid is collapsed, false if it isn't</param>
        /// <returns>The value in the format needed by the grid</returns>
        public override object GetPropertyValueForCustomSummary(ColumnInfo info, bool isCollapsed)
        {
            // Alternate scenario price columns need a valid index (mIndex above -1) and get their
            // own handling. Every other column on a suspended item returns null, so it is left out
            // of custom summaries.
            if (info != null && info.mIndex > -1 && IsAlternateScenarioPriceColumn(info.mColumnName))
            {
                // Suspension here is worked out per scenario column, so an item can show a price
                // in one scenario and be blank in another.
                if (IsSuspendedForAlternateScenarioPriceColumn(info))
                    return null;

                // A collapsed parent shows the sum of its children, found recursively through this
                // same method. Values that are not doubles, such as null from a suspended child,
                // are skipped. Example: children giving 100, null and 50 sum to 150.
                if (isCollapsed && HasChildren)
                {
                    double value = 0;

                    foreach (PayItem child in ChildPayItems)
                    {
                        object obj = child.GetPropertyValueForCustomSummary(info, isCollapsed);

                        if (obj is double)
                        {
                            var childValue = (double)obj;
                            value += childValue;
                        }
                    }

                    return value;
                }
            }
            else if (IsSuspended)
                return null;

            // Leaves, expanded parents and all other columns use the base behavior.
            return base.GetPropertyValueForCustomSummary(info, isCollapsed);
        }

        /// <summary>
        /// Executed when the object should check it's fields and set any required fields with a valid value
        /// </summary>
        /// <param name="columnName">The name of the required column</param>
        protected override void PopulateRequiredField(string columnName)
        {
            // A new record's PayItemID gets a visible placeholder text instead of the base
            // default.
            if (columnName == "PayItemID")
            {
                SetColumnValueDirect(columnName, "[Enter Pay Item Number]", true);
                // The early return keeps the base from setting its own value for this column.
                return;
            }

            base.PopulateRequiredField(columnName);
        }

        /// <summary>
        /// True when this item contributes nothing to the given scenario's price column. That is
        /// the case when the user suspended it, when the scenario does not exist or does not
        /// contain this item's alternate, when an override record for this item uses an alternate
        /// of that scenario, or when any ancestor is suspended for the same column.
        /// </summary>
        private bool IsSuspendedForAlternateScenarioPriceColumn(ColumnInfo info)
        {
            if (IsSuspendedByUser)
                return true;

            // The column index is a position in the list of priced scenarios. An index past the
            // end gives a null scenario, which makes the next check report the item as suspended.
            AlternateScenario scenario = GetAlternateScenarioFromColumnIndex(mJob, info.mIndex);

            var scenarioAlternates = scenario?.GetAlternates().ToList();

            // Comparing with "!= true" treats a missing scenario (null list) the same as an
            // alternate that is not in the scenario.
            if (scenarioAlternates?.Contains(Alternate) != true)
                return true;

            // Any override record whose alternate belongs to this scenario replaces this item
            // within that scenario.
            if (AlternateOverridePayItemFactory.GetFactory().GetAlternateOverrideItems(this).Any(x => scenarioAlternates.Contains(x.Alternate)))
                return true;

            // The check goes up the parent chain, so suspending a parent for a scenario blanks its
            // whole subtree in that column.
            if (ParentPayItem?.IsSuspendedForAlternateScenarioPriceColumn(info) ?? false)
                return true;

            return false;
        }

        /// <summary>
        /// Determines if the custom total property from this BusinessObject should be used in totals calculation when custom totals are requested
        /// </summary>
        /// <param name="columnName">The column name of the property to possibly include in the totals</param>
        /// <param name="isUnitOfMeasureDependent">True if this column value is dependent on the UnitOfMeasure. A column is UnitOfMeasure dependent even if that particular column doesn't have the UnitOfMeasure attribute, if the column name is a calculation dependent on a UnitOfMeasure column</param>
        /// <param name="isCollapsed">True if the grid is collapsed, false otherwise</param>
        /// <returns>True to use the value in totals calculation, false to exclude this value in totals calculation</returns>
        public override bool IsReadyForCustomSummary(string columnName, bool isUnitOfMeasureDependent, bool isCollapsed)
        {
            // Leaves always count toward custom totals. Parents count only when the grid is
            // collapsed and the column is not unit-of-measure dependent. Example: a collapsed
            // parent's TotalPrice counts, but its UnitPrice does not.
            return IsLeaf || (isCollapsed && !isUnitOfMeasureDependent);
        }

        /// <summary>
        /// True if this Item can be 'moved' using a drag-drop operation. Default behavior is <c>false</c>,
        /// this method needs to be overridden to enable moving for an item type
        /// </summary>
        public override bool IsDefaultDragMove
        {
            get { return true; }
        }

        public override bool CanBeInserted
        {
            get { return true; }
        }

        /// <summary>
        /// Sets the default values for all columns
        /// </summary>
        protected override void SetDefaultValues()
        {
            // BeginEdit and EndEdit wrap all defaults, so they are applied as one edit.
            BeginEdit();

            // A new item starts with its forecast quantity linked to its pay quantity. The
            // OriginalPayQuantity setter copies the pay quantity into the forecast while this
            // field is true.
            mAreQuantitiesLinked = IsNew;

            // Direct writes bypass the property setters. This avoids the price, cost item and
            // notification cascades while the item is still incomplete.
            SetColumnValueDirect("OriginalPayQuantity", 1);
            SetColumnValueDirect("OriginalForecastQuantity", 1);

            SetColumnValueDirect("UnitPrice", 0);
            SetColumnValueDirect("TotalPrice", 0);
            // The item's rounding precision starts at the job's price precision. That is also the
            // highest value ValidateRoundingPrecision accepts.
            SetColumnValueDirect("RoundingPrecision", mJob.PricePrecision);
            SetColumnValueDirect("Margin", 0);
            // Uses the "each" unit, or the lump sum unit when the job has no "each" unit.
            UnitOfMeasure = UnitOfMeasureFactory.GetFactory().GetEachUM(mJob) ?? UnitOfMeasureFactory.GetFactory().GetLumpSumUM(mJob);
            Currency = CurrencyFactory.GetFactory().GetDefaultCurrency(mJob);

            Alternate = AlternateFactory.GetFactory().GetBaseAlternate(mJob);

            // The payment method is filled in only when it is still empty, so a value already
            // present is kept.
            if (PaymentMethodUID.Equals(Guid.Empty))
                PaymentMethodUID = PaymentMethodFactory.GetFactory().GetUnitCostPaymentMethod(mJob).UID;

            // assign the position code
            PositionCode = ((PayItemFactory)mFactory).GetPayItems(mJob, null).Count.ToString();

            // LineID falls back to the position code only when it is empty. Its setter then
            // notifies any attached cost items.
            if (string.IsNullOrEmpty(LineID))
                LineID = PositionCode;

            // Each lock flag's current value is written back through its own setter.
            PriceLocked = PriceLocked;
            QuantityLocked = QuantityLocked;
            // New items start with the default earnings rules, 100% assigned, and an assigned
            // amount of zero.
            SetColumnValueDirect("UseDefaultEarningsRules", true);
            SetColumnValueDirect("AssignedEarningsPercent", 100);
            SetColumnValueDirect("AssignedEarningsAmount", 0);

            // The base defaults run after the pay-item-specific ones.
            base.SetDefaultValues();

            // With both quantities at 1, the variance starts at 0, the group at "Even Run" and the
            // percentage at 0.
            UpdateQtyVariance();

            EndEdit();
        }

        /// <summary>
        /// Creates the children BusinessObjects needed by the BusinessObject. Used to create related
        /// BusinessObjects that are "data managed" by the parent object
        /// </summary>
        protected override void CreateChildren()
        {
            // All three steps run in one cost item batch. The order matters: the cost item is
            // created, then synced and placed under the correct parent, and only then is its cost
            // segment taken from that parent.
            using (new BatchHelper(mJob, CostItemFactory.GetFactory()))
            {
                CreateLockedCostItem(null);
                UpdateLockedCostItem();
                UpdateCostSegment();
            }
        }

        /// <summary>
        /// Retrieves all objects that are linked using the UnitOfMeasureUID.
        /// </summary>
        /// <returns>An ArrayList containing all BusinessObjects that are linked to this one by virtue of a shared UnitOfMeasureUID</returns>
        protected override ArrayList GetUnitOfMeasureLinkedObjects()
        {
            // When a budget item exists, the budget item and its details are the only objects that
            // follow this item's unit changes, and the base list is not used.
            if (BudgetItem != null)
            {
                ArrayList list = new ArrayList { BudgetItem };
                list.AddRange(BudgetItem.Details.ToArray());
                return list;
            }

            return base.GetUnitOfMeasureLinkedObjects();
        }

        /// <summary>
        /// Retrieves all objects that are linked using the CurrencyUID.
        /// </summary>
        /// <returns>An ArrayList containing all BusinessObjects that are linked to this one by virtue of a shared CurrencyUID</returns>
        protected override ArrayList GetCurrencyLinkedObjects()
        {
            // Collects the base currency-linked objects plus this item's scenario rows and budget
            // objects, so they follow a currency change on this pay item.
            ArrayList list = base.GetCurrencyLinkedObjects();

            if (list == null)
                list = new ArrayList();

            // The active scenario row is fetched first and then removed from the list, so it is
            // left out of the currency follow-up.
            AlternateScenarioPayItem baseScenarioPayItem = AlternateScenarioPayItemFactory.GetFactory().GetActiveScenarioPayItem(mJob, this);

            list.AddRange(AlternateScenarioPayItemFactory.GetFactory().GetBusinessObjects(mJob, "PayItemUID", UID));
            list.Remove(baseScenarioPayItem);

            if (BudgetItem != null)
            {
                list.Add(BudgetItem);
                list.AddRange(BudgetItem.Details.ToArray());
            }

            // An empty result is returned as null, not as an empty list.
            return list.Count == 0 ? null : list;
        }

        public override string ToString()
        {
            // Used as the record label in validation errors. Example: position "1.2" with ID
            // "A-100" gives "<ReadableName> 1.2 'A-100'".
            return string.Format("{0} {1} '{2}'", ReadableName, PositionCode, PayItemID);
        }

        /// <summary>
        /// This switch is static, so setting it turns off locked cost item creation for every pay
        /// item until it is cleared.
        /// </summary>
        internal static bool SkipLockedCostItemCreation = false;

        /// <summary>
        /// Creates the locked CostItem, if the Job is locked and if it doesn't already exist
        /// </summary>
        /// <returns>The locked CostItem if the job is locked, or an existing CostItem, if the job isn't locked</returns>
        internal CostItem CreateLockedCostItem(CostItem srcCostItem)
        {
            // Creates a locked cost item only when the switch is off, none exists yet, and the job
            // is pay-item locked. The method returns LockedCostItem either way, which is null when
            // the job is not locked.
            if (!SkipLockedCostItemCreation && LockedCostItem == null && mJob.PayItemLocked)
            {
                CostItem costItem;

                // When the job keeps a CBS structure and the source cost item comes from another
                // job, the matching cost item in this job is reused if there is one.
                if (mJob.IsMaintainingCBSStructure && srcCostItem != null && mJob != srcCostItem.JobAttachedTo)
                {
                    costItem = srcCostItem.GetLikeCostItem(mJob);

                    if (costItem == null)
                    {
                        // When no matching cost item exists, a new one is made and given the
                        // source's UniqueIdentifier, so later look-ups can pair them.
                        costItem = CostItemFactory.GetFactory().CreateCostItem(mJob, null);
                        costItem.UniqueIdentifier = srcCostItem.UniqueIdentifier;
                    }
                }
                else
                    costItem = CostItemFactory.GetFactory().CreateCostItem(mJob, null);

                // Assigns the cost item, recursively, to this pay item. LockedCostItem then finds
                // it through its PayItemCreatorUID.
                AttachCostItem(costItem);
            }

            return LockedCostItem;
        }

        /// <summary>
        /// Updates the locked CostItem belonging to this PayItem, if the Job is locked
        /// </summary>
        internal void UpdateLockedCostItem()
        {
            // Copies the pay item's fields onto its locked cost item. Each field is assigned only
            // when it differs, so unchanged fields do not trigger cost item setters and their
            // cascades.
            if (mJob.PayItemLocked)
            {
                CostItem lockedCostItem = LockedCostItem;

                // The locked cost item can still be null here if SkipLockedCostItemCreation is
                // set. In that case nothing is synced.
                if (lockedCostItem == null)
                    lockedCostItem = CreateLockedCostItem(null);

                if (lockedCostItem != null)
                {
                    if (!Equals(lockedCostItem.Code, PayItemID))
                        lockedCostItem.Code = PayItemID;

                    if (!Equals(lockedCostItem.Description, Description))
                        lockedCostItem.Description = Description;

                    if (!Equals(lockedCostItem.UnitOfMeasureUID, UnitOfMeasureUID))
                        lockedCostItem.UnitOfMeasureUID = UnitOfMeasureUID;

                    if (!Equals(lockedCostItem.AlternateUnitOfMeasureUID, AlternateUnitOfMeasureUID))
                        lockedCostItem.AlternateUnitOfMeasureUID = AlternateUnitOfMeasureUID;

                    if (!Equals(lockedCostItem.CurrencyUID, CurrencyUID))
                        lockedCostItem.CurrencyUID = CurrencyUID;

                    // The forecast quantity drives the cost item's take-off quantity, and the pay
                    // quantity drives its pay quantity.
                    if (lockedCostItem.TakeOffQuantity != OriginalForecastQuantity)
                        lockedCostItem.SetTakeOffQuantity(OriginalForecastQuantity);

                    if (lockedCostItem.PayQuantity != OriginalPayQuantity)
                        lockedCostItem.PayQuantity = OriginalPayQuantity;

                    // Sets the cost item's back reference to this pay item if it points elsewhere.
                    if (!Equals(lockedCostItem.PayItem, this))
                        lockedCostItem.PayItem = this;

                    // Repositions the cost item when its WBS code no longer equals the position
                    // code, or when a nested item's locked cost item sits under something other
                    // than the parent pay item's locked cost item. This keeps the cost tree shaped
                    // like the pay item tree.
                    if (!Equals(lockedCostItem.WbsCode, PositionCode) ||
                        (HierarchyLevel > 1 && ((ParentPayItem)?.LockedCostItem != lockedCostItem.ParentCostItem)))
                    {
                        // Top-level pay items have no parent pay item, so their locked cost item
                        // goes under the job's root cost item.
                        CostItem parent = ((ParentPayItem)?.LockedCostItem ?? CostItemFactory.GetFactory().GetRootCostItem(mJob));
                        int index = -1;

                        // An insert index is used only when the target parent already has indexed
                        // children. Otherwise the cost item is simply re-parented.
                        if (parent.GetIndexedChildCostItems(false).Count > 0)
                        {
                            // The last dotted segment of the position code gives a 1-based slot.
                            // Example: "3.2.5" gives 5, so index 4. A null or non-numeric segment
                            // fails TryParse and leaves the index at -1.
                            if (int.TryParse(PositionCode?.Substring(PositionCode.LastIndexOf('.') + 1), out var result))
                                index = result - 1;
                        }

                        // A valid index moves the cost item into that slot. An index of -1 only
                        // changes its parent.
                        if (index >= 0)
                            lockedCostItem.MoveTo(parent, index, false);
                        else
                            lockedCostItem.Parent = parent;
                    }
                }
            }
        }

        /// <summary>
        /// Gives the locked cost item the job's direct cost segment when its parent is the job
        /// item, and otherwise copies the parent cost item's segment. It expects ParentCostItem to
        /// be set already, which UpdateLockedCostItem does.
        /// </summary>
        internal void UpdateCostSegment()
        {
            CostItem lockedCostItem = LockedCostItem;

            if (lockedCostItem != null)
            {
                lockedCostItem.CostSegmentUID = (lockedCostItem.ParentCostItem.IsJobItem) ? CostSegmentFactory.GetFactory().GetDirectCostSegment(mJob).UID : lockedCostItem.ParentCostItem.CostSegmentUID;
            }
        }
        /// <summary>
        /// Resets the subtotal flag, its description and both amounts.
        /// </summary>
        internal void ClearSubtotal()
        {
            ProposalSubtotal = false;
            ProposalSubtotalDescription = null;
            SubtotalAmount = 0;
            RunningSubtotalAmount = 0;
        }

        /// <summary>
        /// Maps pay item column names to the matching column names on this item's "PaymentStatuses"
        /// record. Example: a change to OriginalPayQuantity is forwarded as "Quantity", and a
        /// change to UserTag1UID as "Tag1".
        /// </summary>
        private static Dictionary<string, string> mPayRequestColumnMap = new Dictionary<string, string>
                                                                             {
                                                                                 { "PositionCode", "PositionCode" },
                                                                                 { "LineID", "LineID" },
                                                                                 { "Description", "Description" },
                                                                                 { "PaymentMethodUID", "PaymentMethod" },
                                                                                 { "OriginalPayQuantity", "Quantity" },
                                                                                 { "TotalPrice", "TotalPrice" },
                                                                                 { "UnitOfMeasureUID", "UnitOfMeasureUID" },
                                                                                 { "UserTag1UID", "Tag1" },
                                                                                 { "UserTag2UID", "Tag2" },
                                                                                 { "UserTag3UID", "Tag3" },
                                                                                 { "IsLeaf", "IsLeaf" }
                                                                             };

        /// <summary>
        /// A method that gets called whenever a field has been modified
        /// </summary>
        /// <param name="columnName">The name of the column in question</param>
        /// <param name="oldValue">The field's old value</param>
        /// <param name="newValue">The field's new value</param>
        /// <param name="alwaysFireEvent">False if 'observers' should only be updated when the column's value is not equal to the object's current value</param>
        protected override void OnBusinessObjectUpdatedEx(string columnName, object oldValue, object newValue, bool alwaysFireEvent)
        {
            // Only mapped columns are forwarded. Changes to any other column are not passed on
            // from here.
            if (mPayRequestColumnMap.ContainsKey(columnName))
            {
                // The payment status record is looked up by factory name and PayItemUID on each
                // change. When none exists, nothing is forwarded.
                BusinessObject objToUpdate = BusinessObjectManager.Instance.GetFactory("PaymentStatuses").GetBusinessObject(mJob, "PayItemUID", UID);

                if (objToUpdate != null)
                    objToUpdate.OnBusinessObjectUpdated(mPayRequestColumnMap[columnName], oldValue, newValue, alwaysFireEvent);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the price related columns are locked against editing.
        /// </summary>
        /// <value><c>true</c> if the price is locked; otherwise, <c>false</c>.</value>
        [DatabaseColumn("PriceLocked", SqlDbType.Bit, 1, HumanReadableIndex = 0.10f, IsDisplayedInLookUpEdit = false)]
        public bool PriceLocked
        {
            get { return GetColumnBool("PriceLocked"); }
            set { SetColumnValueDirect("PriceLocked", value); }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the pay and forecast quantities are locked against editing.
        /// </summary>
        /// <value><c>true</c> if the quantities are locked; otherwise, <c>false</c>.</value>
        [DatabaseColumn("QuantityLocked", SqlDbType.Bit, 1, HumanReadableIndex = 0.05f, IsDisplayedInLookUpEdit = false)]
        public bool QuantityLocked
        {
            get { return GetColumnBool("QuantityLocked"); }
            set { SetColumnValueDirect("QuantityLocked", value); }
        }

        /// <summary>
        /// Like PayItemID and Description, this column is NVarChar(100) and cannot be null.
        /// </summary>
        [DatabaseColumn("LineID", SqlDbType.NVarChar, 100, HumanReadableIndex = 2, IsNullAllowed = false)]
        public string LineID
        {
            get { return GetColumnString("LineID"); }
            set
            {
                // After storing the value, every attached cost item (not just the locked one) is
                // told about the new line number as "PayItemLineNumber".
                SetColumnValueDirect("LineID", value);

                // CostItems returns the shared empty list once this item is deleted, so a deleted
                // item notifies nothing.
                ArrayList lockedCostItems = CostItems;
                if (lockedCostItems.Count > 0)
                {
                    using (new BatchHelper(mJob, CostItemFactory.GetFactory()))
                    {
                        foreach (CostItem costItem in lockedCostItems)
                        {
                            costItem.OnBusinessObjectUpdated("PayItemLineNumber", value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the "Payment Item ID". This value identifies the PayItem.
        /// </summary>
        /// <value>The pay item ID.</value>
        [DatabaseColumn("PayItemID", SqlDbType.NVarChar, 100, IsNullAllowed = false, HumanReadableIndex = 3, IsDisplayField = true)]
        public string PayItemID
        {
            get { return GetColumnString("PayItemID"); }
            set
            {
                // The locked cost item's code follows the pay item ID on every assignment, without
                // the equality check UpdateLockedCostItem uses.
                SetColumnValueDirect("PayItemID", value);

                CostItem co = LockedCostItem;

                if (co != null)
                    co.Code = value;
            }
        }

        /// <summary>
        /// Gets or sets the "Payment Item Description". This value describes the PayItem and appears on the proposal.
        /// </summary>
        /// <value>The pay item description.</value>
        [DatabaseColumn("Description", SqlDbType.NVarChar, 5000, HumanReadableIndex = 4, UseMemoEditor = false)]
        public string Description
        {
            get { return GetColumnString("Description"); }
            set
            {
                // The locked cost item's description is changed only when it differs. Every
                // attached cost item is then sent a "PayItemDescription" update in the same batch.
                SetColumnValueDirect("Description", value);

                using (new BatchHelper(mJob, CostItemFactory.GetFactory()))
                {
                    CostItem co = LockedCostItem;

                    if (co != null)
                    {
                        if (co.Description != value)
                            co.Description = value;
                    }

                    foreach (CostItem costItem in CostItems)
                    {
                        costItem.OnBusinessObjectUpdated("PayItemDescription", value);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the "Notes" associated with this PayItem.
        /// </summary>
        /// <value>The PayItem's notes.</value>
        [DatabaseColumn("Notes", SqlDbType.NVarChar, 4000, HumanReadableIndex = 3009, IsDisplayedInLookUpEdit = false)]
        public string Notes
        {
            get { return GetColumnString("Notes"); }
            set { SetColumnValueDirect("Notes", value); }
        }

        /// <summary>
        /// Gets or sets the UID of the <see cref="UnitOfMeasure"/> used to define a unit for this PayItem
        /// </summary>
        [DatabaseColumn("UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16,
                        HumanReadableIndex = 07, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory",
                        EnablingProperty = "IsUnitOfMeasureUIDEnabled", IsNullAllowed = false, IsUnitOfMeasureColumn = true)]
        public override Guid UnitOfMeasureUID
        {
            get { return GetColumnGuid("UnitOfMeasureUID"); }
            set
            {
                // ConvertGuid normalizes the value before it is stored.
                SetColumnValueDirect("UnitOfMeasureUID", ConvertGuid(value));

                CostItem co = LockedCostItem;

                if (co != null)
                {
                    // The comparison uses the value just read back from the column, so the cost
                    // item is checked against what was actually stored.
                    if (!Equals(co.UnitOfMeasureUID, UnitOfMeasureUID))
                        co.SetUnitOfMeasureColumnValue(UnitOfMeasureUID);
                }
            }
        }

        /// <summary>
        /// Gets or sets the UID of the alternate unit of measure.
        /// </summary>
        /// <value>The UID of the alternate unit of measure.</value>
        [DatabaseColumn("AlternateUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory")]
        public override Guid AlternateUnitOfMeasureUID
        {
            get { return GetColumnGuid("AlternateUnitOfMeasureUID"); }
            // Only stored here. UpdateLockedCostItem copies it to the locked cost item.
            set { SetColumnValueDirect("AlternateUnitOfMeasureUID", ConvertGuid(value)); }
        }

        /// <summary>
        /// Gets the UID of the <see cref="Currency"/> used to define a currency for this PayItem
        /// </summary>
        [DatabaseColumn("CurrencyUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory",
                        HumanReadableIndex = 7.1f, IsNullAllowed = false, EnablingProperty = "IsCurrencyUIDEnabled", IsCurrencyColumn = true)]
        public override Guid CurrencyUID
        {
            get { return GetColumnGuid("CurrencyUID"); }
            set
            {
                // Unlike the unit column, the currency is stored without ConvertGuid. The locked
                // cost item then follows it through SetCurrencyColumnValue.
                SetColumnValueDirect("CurrencyUID", value);

                CostItem co = LockedCostItem;

                if (co != null)
                {
                    if (!Equals(co.CurrencyUID, CurrencyUID))
                        co.SetCurrencyColumnValue(CurrencyUID);
                }
            }
        }

        /// <summary>
        /// Gets or sets the original pay quantity.
        /// </summary>
        /// <value>The original pay quantity.</value>
        [DatabaseColumn("OriginalPayQuantity", SqlDbType.Float, 8, HumanReadableIndex = 5, DecimalPrecision = DecimalPrecision.Two)]
        [ViewDependentColumn("OriginalPayQuantity", ViewDependency.UnitOfMeasure)]
        public Quantity OriginalPayQuantity
        {
            get { return GetColumnQuantity("OriginalPayQuantity"); }
            set
            {
                // The whole quantity cascade runs in one batch covering pay items and cost items.
                // The order is: store the value, recompute prices, update the locked cost item,
                // update the forecast or the cost items, then the variance, then the
                // notifications.
                using (new BatchHelper(mJob, mFactory, CostItemFactory.GetFactory()))
                {
                    // The returned flag is true only when the stored value actually changed. It
                    // gates the notifications at the end.
                    bool changed = SetColumnValueDirect("OriginalPayQuantity", value);

                    // Recomputes TotalPrice as the new quantity times the unit price. Example: a
                    // unit price of 5 and a new quantity of 20 give a TotalPrice of 100.
                    UpdatePrices("OriginalPayQuantity", OriginalPayQuantity);

                    CostItem lockedCostItem = LockedCostItem;
                    if (mJob.PayItemLocked && lockedCostItem != null)
                        lockedCostItem.PayQuantity = new Quantity(lockedCostItem, OriginalPayQuantity);

                    // While linked, the forecast follows the pay quantity. The assignment goes
                    // through SetOriginalForecastQuantity, which clears mAreQuantitiesLinked
                    // whenever the forecast value actually changes.
                    if (mAreQuantitiesLinked)
                        OriginalForecastQuantity = (Quantity)OriginalPayQuantity.Clone(this, true);
                    else
                        UpdateCostItemQuantities(false);

                    // The variance must be rebuilt because its base, the pay quantity, changed.
                    UpdateQtyVariance();

                    // Every per-unit column divides by the pay quantity, so all of them are
                    // re-announced with force set to true. The zero old values are only
                    // placeholders.
                    if (changed)
                    {
                        OnBusinessObjectUpdated("BalancedUnitMarkup", ZeroUnitQuantityObject, BalancedUnitMarkup, true);
                        OnBusinessObjectUpdated("BalancedTotalPrice", 0, BalancedTotalPrice, true);
                        OnBusinessObjectUpdated("UnitCost", ZeroUnitQuantityObject, UnitCost, true);
                        OnBusinessObjectUpdated("DirectUnitCost", ZeroUnitQuantityObject, DirectUnitCost, true);
                        OnBusinessObjectUpdated("IndirectUnitCost", ZeroUnitQuantityObject, IndirectUnitCost, true);
                        OnBusinessObjectUpdated("CurrentUnitMarkup", ZeroUnitQuantityObject, CurrentUnitMarkup, true);
                        OnBusinessObjectUpdated("UnassignedJobOverheadUnitCost", ZeroUnitQuantityObject, UnassignedJobOverheadUnitCost, true);
                        OnBusinessObjectUpdated("UnassignedBusinessOverheadUnitCost", ZeroUnitQuantityObject, UnassignedBusinessOverheadUnitCost, true);
                        OnBusinessObjectUpdated("UnassignedDirectUnitCost", ZeroUnitQuantityObject, UnassignedDirectUnitCost, true);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the original forecast quantity.
        /// </summary>
        /// <value>The original forecast quantity.</value>
        [DatabaseColumn("OriginalForecastQuantity", SqlDbType.Float, 8, HumanReadableIndex = 6, DecimalPrecision = DecimalPrecision.Two)]
        [ViewDependentColumn("OriginalForecastQuantity", ViewDependency.UnitOfMeasure)]
        public Quantity OriginalForecastQuantity
        {
            get { return GetColumnQuantity("OriginalForecastQuantity"); }
            set
            {
                // Property assignments always push the new forecast on to the cost items.
                SetOriginalForecastQuantity(value, true);
            }
        }

        /// <summary>
        /// Callers can pass false to skip the cost item update.
        /// </summary>
        public void SetOriginalForecastQuantity(Quantity newValue, bool updateCostItemQuantities)
        {
            using (new BatchHelper(mJob, mFactory))
            {
                // Work happens only when the stored value changes. Any manual forecast change
                // breaks the link to the pay quantity.
                if (SetColumnValueDirect("OriginalForecastQuantity", newValue))
                {
                    mAreQuantitiesLinked = false;

                    if (updateCostItemQuantities)
                    {
                        // A null result means a negative forecast is not recorded as an error. It
                        // only stops the cost item update.
                        if (ValidateOriginalForecastQuantity(OriginalForecastQuantity, null))
                            UpdateCostItemQuantities(true);
                    }
                }

                // The variance is rebuilt even when the value did not change.
                UpdateQtyVariance();
            }
        }

        /// <summary>
        /// Scales or refreshes the attached cost items' quantities. With updateForecast true,
        /// take-off quantities follow the forecast. Otherwise only pay quantities are recomputed.
        /// </summary>
        private void UpdateCostItemQuantities(bool updateForecast)
        {
            using (new BatchHelper(mJob, CostItemFactory.GetFactory()))
            {
                CostItem lockedCostItem = LockedCostItem;
                // The forecast-to-pay ratio scales cost item quantities. Example: pay 100 and
                // forecast 120 give 1.2.
                double payItemForecastRatio = OriginalForecastQuantity / OriginalPayQuantity;

                // A pay quantity of zero gives a NaN or infinite ratio, which falls back to 1.
                if (IsBadValue(payItemForecastRatio))
                    payItemForecastRatio = 1;

                // When the user has not been asked (a null response), the answer counts as yes.
                object response = BusinessObjectFactory.GetUserResponse(CostItem.ChangeTotalCostWhenTakeOffQuantityChangesCode);
                bool resetTotalCost = response == null || (bool)response;

                response = BusinessObjectFactory.GetUserResponse(CostItem.KeepSubordinateQuantityWhenUnitCostChangesCode);
                bool recalcSubForUnitCost = response == null || (bool)response;

                // The starting quantities for all cost items are captured before the second loop
                // changes any of them. Example: with a ratio of 1.2, a cost item with pay quantity
                // 50 starts at 60.
                Dictionary<CostItem, Quantity> costItemStarterQuantities = new Dictionary<CostItem, Quantity>();

                foreach (CostItem costItem in CostItems)
                    costItemStarterQuantities[costItem] = costItem.PayQuantity * payItemForecastRatio;

                // The pay item's UID is passed to SetPayQuantity only on forecast updates in an
                // unlocked job. Otherwise Guid.Empty is passed.
                Guid paymentRatio = updateForecast && !mJob.PayItemLocked ? UID : Guid.Empty;

                foreach (CostItem costItem in CostItems)
                {
                    // Cost items whose quantity driver is the pay item get new take-off
                    // quantities. The locked cost item takes the forecast directly, and the others
                    // take their scaled starting quantity only when the job is not pay-item
                    // locked.
                    if (updateForecast && costItem.QuantityDriver.IsPayItem)
                    {
                        if (costItem == lockedCostItem)
                        {
                            costItem.SetTakeOffQuantity(OriginalForecastQuantity,
                                resetTotalCost, true, true, recalcSubForUnitCost);
                        }
                        else if (!mJob.PayItemLocked)
                        {
                            costItem.SetTakeOffQuantity(costItemStarterQuantities[costItem],
                                resetTotalCost, false, true, recalcSubForUnitCost);
                        }
                    }
                    else if (costItem != lockedCostItem)
                    {
                       // Every other cost item except the locked one has its pay quantity
                       // recomputed.
                       costItem.SetPayQuantity(paymentRatio);
                    }
                }
            }
        }

        public bool IsEvenRun
        {
            // Parent items always count as an even run. Leaves compare their forecast and pay
            // quantities exactly, with no tolerance.
            get { return !IsLeaf || OriginalForecastQuantity.Value == OriginalPayQuantity.Value; }
        }

        public bool IsUnderRun
        {
            // Only leaves can be under run: forecast below pay quantity.
            get { return IsLeaf && OriginalForecastQuantity.Value < OriginalPayQuantity.Value; }
        }

        public bool IsOverRun
        {
            // Only leaves can be over run: forecast above pay quantity.
            get { return IsLeaf && OriginalForecastQuantity.Value > OriginalPayQuantity.Value; }
        }

        /// <summary>
        /// Gets or sets the Item's Unit Price.
        /// </summary>
        /// <value>The unit price.</value>
        [DatabaseColumn("UnitPrice", SqlDbType.Float, 8, HumanReadableIndex = 8, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency)]
        [ViewDependentColumn("UnitPrice", ViewDependency.Unit, IsUnitValue = true)]
        public UnitQuantity UnitPrice
        {
            get { return GetColumnUnitQuantity("UnitPrice"); }
            set
            {
                // Within one batch, the setter rounds and stores the price (which also recomputes
                // TotalPrice), refreshes CurrentMarkup and Margin, and then re-announces the
                // variance and alert columns.
                using (new BatchHelper(mJob, mFactory))
                {
                    RoundUnitPrice(value);

                    UpdatePriceComponents(false);
                    UpdateMargin();
                    OnBusinessObjectUpdated("UnitPriceVariance", ZeroUnitQuantityObject, UnitPriceVariance, true);
                    OnAlertValuesUpdated();
                }
            }
        }

        /// <summary>
        /// Re-announces the four alert columns with force set to true. Their values are unchanged,
        /// but their warning style in GetDisplayStyle depends on the price that just changed.
        /// </summary>
        internal void OnAlertValuesUpdated()
        {
            OnBusinessObjectUpdated("AlertJobMin", 0, AlertJobMin, true);
            OnBusinessObjectUpdated("AlertJobMax", 0, AlertJobMax, true);
            OnBusinessObjectUpdated("AlertPriceMin", 0, AlertPriceMin, true);
            OnBusinessObjectUpdated("AlertPriceMax", 0, AlertPriceMax, true);
        }

        /// <summary>
        /// Gets or sets the Item's Total Price. This should equal [OriginalPayQuantity]*[UnitPrice].
        /// </summary>
        /// <value>The Total Price.</value>
        [DatabaseColumn("TotalPrice", SqlDbType.Float, 8,
                        HumanReadableIndex = 8.1f, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}")]
        [ViewDependentColumn("TotalPrice", ViewDependency.Currency)]
        public double TotalPrice
        {
            get { return GetColumnDouble("TotalPrice"); }
            set
            {
                using (new BatchHelper(mJob, mFactory))
                {
                    // Nothing cascades when the total is unchanged.
                    if (SetColumnValueDirect("TotalPrice", value))
                    {
                        // Derives the unit price from the new total and rewrites the total from
                        // the rounded unit price. Example: a quantity of 3 and a total of 100 give
                        // 33.33 if rounding to RoundingPrecision 2 yields that, and the total then
                        // becomes 99.99.
                        UpdatePrices("TotalPrice", value);
                        OnBusinessObjectUpdated("TotalPriceVariance", 0, TotalPriceVariance, true);
                        OnAlertValuesUpdated();
                        ((PayItemFactory)mFactory).RequestOnTotalPriceUpdated(mJob);
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the PaymentMethodUID.
        /// </summary>
        /// <value>The Payment Method UID.</value>
        [DatabaseColumn("PaymentMethodUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 10, FactoryName = "TalvoNix.PayItemServices.PaymentMethodFactory",
                        IsDisplayedInLookUpEdit = false, IsNullAllowed = false)]
        public Guid PaymentMethodUID
        {
            get { return GetColumnGuid("PaymentMethodUID"); }
            set
            {
                // After storing, every attached cost item recomputes its pay quantity, since that
                // depends on the payment method.
                SetColumnValueDirect("PaymentMethodUID", ConvertGuid(value));

                using (new BatchHelper(mJob, CostItemFactory.GetFactory()))
                {
                    foreach (CostItem costItem in CostItems)
                        costItem.SetPayQuantity();
                }

                // The proposal is recalculated only when the item reports IsReady.
                if (IsReady)
                    ((PayItemFactory)mFactory).RequestRecalcProposal(mJob);
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="PaymentMethod"/> that this PayItem applies
        /// </summary>
        public PaymentMethod PaymentMethod
        {
            get
            {
                // An empty UID means there is no payment method, so the getter returns null
                // without asking the factory.
                if (PaymentMethodUID.Equals(Guid.Empty))
                    return null;

                return PaymentMethodFactory.GetFactory().GetPaymentMethod(mJob, PaymentMethodUID);
            }
            set
            {
                // Assigning null clears the UID to Guid.Empty.
                if (value == null)
                {
                    PaymentMethodUID = Guid.Empty;
                    return;
                }

                PaymentMethodUID = value.UID;
            }
        }

        /// <summary>
        /// Gets or sets the alert min.
        /// </summary>
        /// <value>The alert min.</value>
        [DatabaseColumn("AlertJobMin", SqlDbType.Float, 8, HumanReadableIndex = 11,
                        IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Four,
                        FieldFormat =  FieldFormat.Percent)]
        public double AlertJobMin
        {
            get { return GetColumnDouble("AlertJobMin"); }
            set { SetColumnValueDirect("AlertJobMin", value); }
        }

        /// <summary>
        /// Gets or sets the alert max.
        /// </summary>
        /// <value>The alert max.</value>
        [DatabaseColumn("AlertJobMax", SqlDbType.Float, 8, HumanReadableIndex = 12,
                        IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Four,
                        FieldFormat = FieldFormat.Percent)]
        public double AlertJobMax
        {
            get { return GetColumnDouble("AlertJobMax"); }
            set { SetColumnValueDirect("AlertJobMax", value); }
        }

        /// <summary>
        /// Gets or sets the alert min.
        /// </summary>
        /// <value>The alert min.</value>
        [DatabaseColumn("AlertPriceMin", SqlDbType.Float, 8, HumanReadableIndex = 13,
                        IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.One,
                        FieldFormat = FieldFormat.Currency)]
        [ViewDependentColumn("AlertPriceMin", ViewDependency.Unit, IsUnitValue = true)]
        public UnitQuantity AlertPriceMin
        {
            get { return GetColumnUnitQuantity("AlertPriceMin"); }
            set { SetColumnValueDirect("AlertPriceMin", value); }
        }

        /// <summary>
        /// Gets or sets the alert max.
        /// </summary>
        /// <value>The alert max.</value>
        [DatabaseColumn("AlertPriceMax", SqlDbType.Float, 8, HumanReadableIndex = 14,
                        IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.One,
                        FieldFormat = FieldFormat.Currency)]
        [ViewDependentColumn("AlertPriceMax", ViewDependency.Unit, IsUnitValue = true)]
        public UnitQuantity AlertPriceMax
        {
            get { return GetColumnUnitQuantity("AlertPriceMax"); }
            set { SetColumnValueDirect("AlertPriceMax", value); }
        }

        /// <summary>
        /// Gets or sets the AccountUID.
        /// </summary>
        /// <value>The AccountUID.</value>
        [DatabaseColumn("AccountUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 15,
                        FactoryName = "TalvoNix.DataFoundationServices.AccountFactory",
                        PickRegisterImageName = "FoundationSetupData.svg",
                        IsPickSettingColumnValue = true, IsDisplayedInLookUpEdit = false)]
        public Guid AccountUID
        {
            get { return GetColumnGuid("AccountUID"); }
            set
            {
                // Both the old and the new account are notified of the utilization change. Empty
                // UIDs are skipped, and an unchanged account is notified twice.
                Guid origAccountUID = AccountUID;
                SetColumnValueDirect("AccountUID", ConvertGuid(value));
                Guid newAccountUID = AccountUID;

                if (origAccountUID != Guid.Empty)
                    AccountFactory.GetFactory().GetAccount(mJob, origAccountUID).OnUtilizationUpdated(false, true);

                if (newAccountUID != Guid.Empty)
                    AccountFactory.GetFactory().GetAccount(mJob, newAccountUID).OnUtilizationUpdated(false, true);
            }
        }

        /// <summary>
        /// Gets or sets the account for this PayItem.
        /// </summary>
        /// <value>The PayItem account.</value>
        public Account Account
        {
            get
            {
                // An empty UID returns null without a factory look-up.
                if (AccountUID.Equals(Guid.Empty))
                    return null;

                return AccountFactory.GetFactory().GetAccount(mJob, AccountUID);
            }
            set
            {
                // Assigning null clears the account UID.
                if (value == null)
                {
                    AccountUID = Guid.Empty;
                    return;
                }

                AccountUID = value.UID;
            }
        }

        /// <summary>
        /// The ten user tag columns all work alike: ConvertGuid normalizes the value, it is stored,
        /// and nothing cascades. Of these, only the first three are forwarded to the payment status
        /// record.
        /// </summary>
        [DatabaseColumn("UserTag1UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 16.01f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDisplayedInLookUpEdit = false)]
        public Guid UserTag1UID
        {
            get { return GetColumnGuid("UserTag1UID"); }
            set { SetColumnValueDirect("UserTag1UID", ConvertGuid(value)); }
        }

        [DatabaseColumn("UserTag2UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 16.02f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDisplayedInLookUpEdit = false)]
        public Guid UserTag2UID
        {
            get { return GetColumnGuid("UserTag2UID"); }
            set { SetColumnValueDirect("UserTag2UID", ConvertGuid(value)); }
        }

        [DatabaseColumn("UserTag3UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 16.03f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDisplayedInLookUpEdit = false)]
        public Guid UserTag3UID
        {
            get { return GetColumnGuid("UserTag3UID"); }
            set { SetColumnValueDirect("UserTag3UID", ConvertGuid(value)); }
        }

        [DatabaseColumn("UserTag4UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 16.04f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDisplayedInLookUpEdit = false)]
        public Guid UserTag4UID
        {
            get { return GetColumnGuid("UserTag4UID"); }
            set { SetColumnValueDirect("UserTag4UID", ConvertGuid(value)); }
        }

        [DatabaseColumn("UserTag5UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 16.05f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDisplayedInLookUpEdit = false)]
        public Guid UserTag5UID
        {
            get { return GetColumnGuid("UserTag5UID"); }
            set { SetColumnValueDirect("UserTag5UID", ConvertGuid(value)); }
        }

        [DatabaseColumn("UserTag6UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 16.06f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDisplayedInLookUpEdit = false)]
        public Guid UserTag6UID
        {
            get { return GetColumnGuid("UserTag6UID"); }
            set { SetColumnValueDirect("UserTag6UID", ConvertGuid(value)); }
        }

        [DatabaseColumn("UserTag7UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 16.07f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDisplayedInLookUpEdit = false)]
        public Guid UserTag7UID
        {
            get { return GetColumnGuid("UserTag7UID"); }
            set { SetColumnValueDirect("UserTag7UID", ConvertGuid(value)); }
        }

        [DatabaseColumn("UserTag8UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 16.08f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDisplayedInLookUpEdit = false)]
        public Guid UserTag8UID
        {
            get { return GetColumnGuid("UserTag8UID"); }
            set { SetColumnValueDirect("UserTag8UID", ConvertGuid(value)); }
        }

        [DatabaseColumn("UserTag9UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 16.09f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDisplayedInLookUpEdit = false)]
        public Guid UserTag9UID
        {
            get { return GetColumnGuid("UserTag9UID"); }
            set { SetColumnValueDirect("UserTag9UID", ConvertGuid(value)); }
        }

        [DatabaseColumn("UserTag10UID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 16.1f, FactoryName = "TalvoNix.JobServices.UserTagFactory", IsDisplayedInLookUpEdit = false)]
        public Guid UserTag10UID
        {
            get { return GetColumnGuid("UserTag10UID"); }
            set { SetColumnValueDirect("UserTag10UID", ConvertGuid(value)); }
        }

        /// <summary>
        /// The ten user-defined text columns are stored as given, up to 250 characters each, with
        /// no cascade.
        /// </summary>
        [DatabaseColumn("UserDefined1", SqlDbType.NVarChar, 250, HumanReadableIndex = 18.01f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined1
        {
            get { return GetColumnString("UserDefined1"); }
            set { SetColumnValueDirect("UserDefined1", value); }
        }

        [DatabaseColumn("UserDefined2", SqlDbType.NVarChar, 250, HumanReadableIndex = 18.02f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined2
        {
            get { return GetColumnString("UserDefined2"); }
            set { SetColumnValueDirect("UserDefined2", value); }
        }

        [DatabaseColumn("UserDefined3", SqlDbType.NVarChar, 250, HumanReadableIndex = 18.03f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined3
        {
            get { return GetColumnString("UserDefined3"); }
            set { SetColumnValueDirect("UserDefined3", value); }
        }

        [DatabaseColumn("UserDefined4", SqlDbType.NVarChar, 250, HumanReadableIndex = 18.04f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined4
        {
            get { return GetColumnString("UserDefined4"); }
            set { SetColumnValueDirect("UserDefined4", value); }
        }

        [DatabaseColumn("UserDefined5", SqlDbType.NVarChar, 250, HumanReadableIndex = 18.05f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined5
        {
            get { return GetColumnString("UserDefined5"); }
            set { SetColumnValueDirect("UserDefined5", value); }
        }

        [DatabaseColumn("UserDefined6", SqlDbType.NVarChar, 250, HumanReadableIndex = 18.06f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined6
        {
            get { return GetColumnString("UserDefined6"); }
            set { SetColumnValueDirect("UserDefined6", value); }
        }

        [DatabaseColumn("UserDefined7", SqlDbType.NVarChar, 250, HumanReadableIndex = 18.07f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined7
        {
            get { return GetColumnString("UserDefined7"); }
            set { SetColumnValueDirect("UserDefined7", value); }
        }

        [DatabaseColumn("UserDefined8", SqlDbType.NVarChar, 250, HumanReadableIndex = 18.08f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined8
        {
            get { return GetColumnString("UserDefined8"); }
            set { SetColumnValueDirect("UserDefined8", value); }
        }

        [DatabaseColumn("UserDefined9", SqlDbType.NVarChar, 250, HumanReadableIndex = 18.09f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined9
        {
            get { return GetColumnString("UserDefined9"); }
            set { SetColumnValueDirect("UserDefined9", value); }
        }

        [DatabaseColumn("UserDefined10", SqlDbType.NVarChar, 250, HumanReadableIndex = 18.1f, IsHyperlinkingAllowed = true, IsDisplayedInLookUpEdit = false)]
        public string UserDefined10
        {
            get { return GetColumnString("UserDefined10"); }
            set { SetColumnValueDirect("UserDefined10", value); }
        }

        /// <summary>
        /// Turns the subtotal columns on or off. GetDisplayColumnValueEx blanks them and
        /// IsColumnReadOnly locks the description while this is false.
        /// </summary>
        [DatabaseColumn("ProposalSubtotal", SqlDbType.Bit, 1, HumanReadableIndex = 19, IsDisplayedInLookUpEdit = false, IsExcelLinkingAllowed = false, OverrideFixed = false)]
        public bool ProposalSubtotal
        {
            get { return GetColumnBool("ProposalSubtotal"); }
            set { SetColumnValueDirect("ProposalSubtotal", value); }
        }

        [DatabaseColumn("ProposalSubtotalDescription", SqlDbType.NVarChar, 100, HumanReadableIndex = 20, IsDisplayedInLookUpEdit = false, OverrideFixed = false)]
        public string ProposalSubtotalDescription
        {
            get { return GetColumnString("ProposalSubtotalDescription"); }
            set { SetColumnValueDirect("ProposalSubtotalDescription", value); }
        }

        /// <summary>
        /// This column is read-only in the grid and is filled elsewhere. ClearSubtotal sets it to
        /// zero.
        /// </summary>
        [DatabaseColumn("SubtotalAmount", SqlDbType.Float, 8, HumanReadableIndex = 20.10f, IsDisplayedInLookUpEdit = false, OverrideFixed = false, IsReadOnly = true,
                        DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency)]
        [ViewDependentColumn("SubtotalAmount", ViewDependency.Currency)]
        public double SubtotalAmount
        {
            get { return GetColumnDouble("SubtotalAmount"); }
            set { SetColumnValueDirect("SubtotalAmount", value); }
        }

        [DatabaseColumn("RunningSubtotalAmount", SqlDbType.Float, 8, HumanReadableIndex = 20.20f, IsDisplayedInLookUpEdit = false, OverrideFixed = false, IsReadOnly = true,
                        DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency)]
        [ViewDependentColumn("RunningSubtotalAmount", ViewDependency.Currency)]
        public double RunningSubtotalAmount
        {
            get { return GetColumnDouble("RunningSubtotalAmount"); }
            set { SetColumnValueDirect("RunningSubtotalAmount", value); }
        }

        /// <summary>
        /// Gets or sets the rounding precision.
        /// </summary>
        /// <value>The rounding precision.</value>
        [DatabaseColumn("RoundingPrecision", SqlDbType.Int, 4,
                        HumanReadableIndex = 21, IsDisplayedInLookUpEdit = false)]
        public int RoundingPrecision
        {
            get { return GetColumnInt("RoundingPrecision"); }
            set
            {
                // Changing the precision re-rounds both this item's price and every competitor's
                // price for this item, all in one batch.
                using (new BatchHelper(mJob, mFactory, CompetitorPayItemFactory.GetFactory()))
                {
                    SetColumnValueDirect("RoundingPrecision", value);

                    // Assigning the unit price to itself reruns RoundUnitPrice with the new
                    // precision, which also recomputes TotalPrice.
                    UnitPrice = UnitPrice;

                    ArrayList competitors = CompetitorFactory.GetFactory().GetBusinessObjects(mJob);
                    // Competitor positions in the job's competitor list match the indexed
                    // competitor column numbers.
                    for (int competitorIndex = 0; competitorIndex < competitors.Count; ++competitorIndex)
                    {
                        UnitQuantity unitPrice = GetCompetitorPayItemUnitPrice(competitorIndex);
                        // Zero-priced competitors are skipped, so no competitor pay item is
                        // created for them. SetCompetitorPayItemUnitPrice would otherwise create
                        // one.
                        if (unitPrice != UnitQuantity.Zero)
                        {
                            SetCompetitorPayItemUnitPrice(competitorIndex, unitPrice);
                        }
                    }

                    ((PayItemFactory)mFactory).RequestRecalcProposal(mJob);
                }
            }
        }

        /// <summary>
        /// Gets or sets the margin.
        /// </summary>
        /// <value>The margin.</value>
        [DatabaseColumn("Margin", SqlDbType.Float, 8,
                        HumanReadableIndex = 22, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Four, FieldFormat = FieldFormat.Number)]
        public double Margin
        {
            get { return GetColumnDouble("Margin"); }
            set
            {
                // The incoming margin is a percentage. SetMargin receives a fraction and
                // multiplies it by 100 again, so the stored column is the percentage rounded to
                // three decimals.
                using (new BatchHelper(mJob, mFactory))
                {
                    if (value == 0)
                        SetMargin(0);
                    else
                        SetMargin(value / 100);

                    // A margin above ValidateMarginMax (93) resets the unit price to zero instead
                    // of solving for a price.
                    if (value > ValidateMarginMax)
                        RoundUnitPrice(ZeroUnitQuantityObject);
                    else
                    {
                        // CurrentMarkup is first refreshed from the current price, unless
                        // recalculation is suppressed.
                        UpdatePriceComponents(false);
                        double totalCost = TotalCost;
                        // Solves the price for the wanted margin on price. Example: a cost of 900
                        // at 10% gives a price of 1000 and a margin amount of 100.
                        double totalPrice = (totalCost / (1.0 - value / 100.0));
                        double margin = totalPrice - totalCost;

                        // A pay quantity whose magnitude is 1e-05 or less would make the unit
                        // price blow up, so the price is set to zero instead. Example: a quantity
                        // of 4 with total 1000 gives a unit price of 250 before rounding.
                        if (Math.Abs(OriginalPayQuantity.Value) > 1e-05)
                            RoundUnitPrice((totalCost + margin) / OriginalPayQuantity);
                        else
                            RoundUnitPrice(ZeroUnitQuantityObject);

                        // CurrentMarkup is set last, to the solved margin amount.
                        CurrentMarkup = margin;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the balanced unit markup.
        /// </summary>
        /// <value>The balanced unit markup.</value>
        [DatabaseColumn("BalancedUnitMarkup", SqlDbType.Float, 8, HumanReadableIndex = 8.2f, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("BalancedUnitMarkup", ViewDependency.Unit, IsUnitValue = true)]
        public UnitQuantity BalancedUnitMarkup
        {
            get
            {
                // Every per-unit column in this class follows this guard: a stored pay quantity of
                // zero yields the shared zero unit quantity instead of dividing.
                if (OriginalPayQuantity.StoredValue == 0)
                    return ZeroUnitQuantityObject;

                return BalancedMarkup / OriginalPayQuantity;
            }
        }

        /// <summary>
        /// Gets the balanced markup.
        /// </summary>
        /// <value>The balanced markup.</value>
        [DatabaseColumn("BalancedMarkup", SqlDbType.Float, 8, HumanReadableIndex = 8.21f, IsReadOnly = true, IsDatabaseColumn = false,
                        DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("BalancedMarkup", ViewDependency.Currency)]
        public double BalancedMarkup
        {
            // Business overhead counts as markup only when the job treats it as markup. Otherwise
            // IndirectCost includes it, so it is counted exactly once.
            get { return BalancedDirectProfit + BalancedIndirectProfit + (mJob.IsBusinessOverheadMarkup ? UnassignedBusinessOverhead + AssignedBusinessOverhead : 0); }
        }

        [DatabaseColumn("BalancedDirectProfit", SqlDbType.Float, 8)]
        [ViewDependentColumn("BalancedDirectProfit", ViewDependency.Currency)]
        public double BalancedDirectProfit
        {
            get { return GetColumnDouble("BalancedDirectProfit"); }
            set { SetColumnValueDirect("BalancedDirectProfit", value); }
        }

        [DatabaseColumn("BalancedIndirectProfit", SqlDbType.Float, 8)]
        [ViewDependentColumn("BalancedIndirectProfit", ViewDependency.Currency)]
        public double BalancedIndirectProfit
        {
            get { return GetColumnDouble("BalancedIndirectProfit"); }
            set { SetColumnValueDirect("BalancedIndirectProfit", value); }
        }

        /// <summary>
        /// Gets the direct unit cost.
        /// </summary>
        /// <value>The direct unit cost.</value>
        [DatabaseColumn("DirectUnitCost", SqlDbType.Float, 8,
                        HumanReadableIndex = 8.5f, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency,
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("DirectUnitCost", ViewDependency.Unit, IsUnitValue = true)]
        public UnitQuantity DirectUnitCost
        {
            get
            {
                if (OriginalPayQuantity.StoredValue == 0)
                    return ZeroUnitQuantityObject;

                return DirectCost / OriginalPayQuantity;
            }
        }

        /// <summary>
        /// Gets the direct cost.
        /// </summary>
        /// <value>The direct cost.</value>
        [DatabaseColumn("DirectCost", SqlDbType.Float, 8,
                        HumanReadableIndex = 8.51f, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.Zero,
                        FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("DirectCost", ViewDependency.Currency)]
        public double DirectCost
        {
            // Direct cost is the assigned plus the unassigned direct cost.
            get { return AssignedDirectCost + UnassignedDirectCost; }
        }

        /// <summary>
        /// Gets the assigned direct unit cost.
        /// </summary>
        /// <value>The assigned direct unit cost.</value>
        [DatabaseColumn("AssignedDirectUnitCost", SqlDbType.Float, 8,
                        HumanReadableIndex = 8.52f, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency,
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("AssignedDirectUnitCost", ViewDependency.Unit, IsUnitValue = true)]
        public UnitQuantity AssignedDirectUnitCost
        {
            get
            {
                if (OriginalPayQuantity.StoredValue == 0)
                    return ZeroUnitQuantityObject;

                return AssignedDirectCost / OriginalPayQuantity;
            }
        }

        /// <summary>
        /// Gets the assigned direct cost.
        /// </summary>
        /// <value>The assigned direct cost.</value>
        [DatabaseColumn("AssignedDirectCost", SqlDbType.Float, 8,
                        HumanReadableIndex = 8.53f, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}",
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("AssignedDirectCost", ViewDependency.Currency)]
        public double AssignedDirectCost
        {
            get { return GetColumnDouble("AssignedDirectCost"); }
            set
            {
                // A changed direct cost component re-announces every composite cost and price
                // column. The other overhead components below do the same.
                if (SetColumnValueDirect("AssignedDirectCost", value))
                    UpdateDisplayFields();
            }
        }

        /// <summary>
        /// Gets the unassigned direct unit cost.
        /// </summary>
        /// <value>The unassigned direct unit cost.</value>
        [DatabaseColumn("UnassignedDirectUnitCost", SqlDbType.Float, 8,
                        HumanReadableIndex = 8.54f, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency,
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("UnassignedDirectUnitCost", ViewDependency.Unit, IsUnitValue = true)]
        public UnitQuantity UnassignedDirectUnitCost
        {
            get
            {
                if (OriginalPayQuantity.StoredValue == 0)
                    return ZeroUnitQuantityObject;

                return UnassignedDirectCost / OriginalPayQuantity;
            }
        }

        /// <summary>
        /// Gets the unassigned direct cost.
        /// </summary>
        /// <value>The unassigned direct  cost.</value>
        [DatabaseColumn("UnassignedDirectCost", SqlDbType.Float, 8,
                        HumanReadableIndex = 8.55f, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}",
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("UnassignedDirectCost", ViewDependency.Currency)]
        public double UnassignedDirectCost
        {
            get { return GetColumnDouble("UnassignedDirectCost"); }
            set
            {
                if (SetColumnValueDirect("UnassignedDirectCost", value))
                    UpdateDisplayFields();
            }
        }

        /// <summary>
        /// Gets the assigned job overhead unit cost.
        /// </summary>
        /// <value>The assigned job overhead unit cost.</value>
        [DatabaseColumn("AssignedJobOverheadUnitCost", SqlDbType.Float, 8, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency,
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("AssignedJobOverheadUnitCost", ViewDependency.Unit, IsUnitValue = true)]
        public UnitQuantity AssignedJobOverheadUnitCost
        {
            get
            {
                if (OriginalPayQuantity.StoredValue == 0)
                    return ZeroUnitQuantityObject;

                return AssignedJobOverhead / OriginalPayQuantity;
            }
        }

        /// <summary>
        /// Gets or sets the assigned job overhead.
        /// </summary>
        /// <value>The assigned job overhead.</value>
        [DatabaseColumn("AssignedJobOverhead", SqlDbType.Float, 8, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}",
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("AssignedJobOverhead", ViewDependency.Currency)]
        public double AssignedJobOverhead
        {
            get { return GetColumnDouble("AssignedJobOverhead"); }
            set
            {
                if (SetColumnValueDirect("AssignedJobOverhead", value))
                    UpdateDisplayFields();
            }
        }

        /// <summary>
        /// Gets the unassigned job overhead unit cost.
        /// </summary>
        /// <value>The unassigned job overhead unit cost.</value>
        [DatabaseColumn("UnassignedJobOverheadUnitCost", SqlDbType.Float, 8,
                        HumanReadableIndex = 8.62f, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency,
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("UnassignedJobOverheadUnitCost", ViewDependency.Unit, IsUnitValue = true)]
        public UnitQuantity UnassignedJobOverheadUnitCost
        {
            get
            {
                if (OriginalPayQuantity.StoredValue == 0)
                    return ZeroUnitQuantityObject;

                return UnassignedJobOverhead / OriginalPayQuantity;
            }
        }

        /// <summary>
        /// Gets or sets the unassigned job overhead.
        /// </summary>
        /// <value>The unassigned job overhead.</value>
        [DatabaseColumn("UnassignedJobOverhead", SqlDbType.Float, 8,
                        HumanReadableIndex = 8.621f, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}",
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("UnassignedJobOverhead", ViewDependency.Currency)]
        public double UnassignedJobOverhead
        {
            get { return GetColumnDouble("UnassignedJobOverhead"); }
            set
            {
                if (SetColumnValueDirect("UnassignedJobOverhead", value))
                    UpdateDisplayFields();
            }
        }

        /// <summary>
        /// Gets the assigned business overhead unit cost.
        /// </summary>
        /// <value>The assigned business overhead unit cost.</value>
        [DatabaseColumn("AssignedBusinessOverheadUnitCost", SqlDbType.Float, 8,
                        IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency,
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("AssignedBusinessOverheadUnitCost", ViewDependency.Unit, IsUnitValue = true)]
        public UnitQuantity AssignedBusinessOverheadUnitCost
        {
            get
            {
                if (OriginalPayQuantity.StoredValue == 0)
                    return ZeroUnitQuantityObject;

                return AssignedBusinessOverhead / OriginalPayQuantity;
            }
        }

        /// <summary>
        /// Gets or sets the assigned business overhead.
        /// </summary>
        /// <value>The assigned business overhead.</value>
        [DatabaseColumn("AssignedBusinessOverhead", SqlDbType.Float, 8,
                        IsReadOnly = true, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}",
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("AssignedBusinessOverhead", ViewDependency.Currency)]
        public double AssignedBusinessOverhead
        {
            get { return GetColumnDouble("AssignedBusinessOverhead"); }
            set
            {
                if (SetColumnValueDirect("AssignedBusinessOverhead", value))
                    UpdateDisplayFields();
            }
        }

        /// <summary>
        /// Gets the unassigned business overhead unit cost.
        /// </summary>
        /// <value>The unassigned business overhead unit cost.</value>
        [DatabaseColumn("UnassignedBusinessOverheadUnitCost", SqlDbType.Float, 8,
                        HumanReadableIndex = 8.64f, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency,
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("UnassignedBusinessOverheadUnitCost", ViewDependency.Unit, IsUnitValue = true)]
        public UnitQuantity UnassignedBusinessOverheadUnitCost
        {
            get
            {
                if (OriginalPayQuantity.StoredValue == 0)
                    return ZeroUnitQuantityObject;

                return UnassignedBusinessOverhead / OriginalPayQuantity;
            }
        }

        /// <summary>
        /// Gets or sets the unassigned business overhead.
        /// </summary>
        /// <value>The unassigned business overhead.</value>
        [DatabaseColumn("UnassignedBusinessOverhead", SqlDbType.Float, 8,
                        HumanReadableIndex = 8.641f, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}",
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("UnassignedBusinessOverhead", ViewDependency.Currency)]
        public double UnassignedBusinessOverhead
        {
            get { return GetColumnDouble("UnassignedBusinessOverhead"); }
            set
            {
                if (SetColumnValueDirect("UnassignedBusinessOverhead", value))
                    UpdateDisplayFields();
            }
        }

        /// <summary>
        /// Gets the indirect unit cost.
        /// </summary>
        /// <value>The indirect unit cost.</value>
        [DatabaseColumn("IndirectUnitCost", SqlDbType.Float, 8,
                        HumanReadableIndex = 8.65f, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency,
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("IndirectUnitCost", ViewDependency.Unit, IsUnitValue = true)]
        public UnitQuantity IndirectUnitCost
        {
            get
            {
                if (OriginalPayQuantity.StoredValue == 0)
                    return ZeroUnitQuantityObject;

                return IndirectCost / OriginalPayQuantity;
            }
        }

        /// <summary>
        /// Gets the indirect cost.
        /// </summary>
        /// <value>The indirect cost.</value>
        [DatabaseColumn("IndirectCost", SqlDbType.Float, 8,
                        HumanReadableIndex = 8.651f, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency,
                        SummaryFormat = "{0:C}", IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("IndirectCost", ViewDependency.Currency)]
        public double IndirectCost
        {
            // Example: job overhead 50 + 30 and business overhead 20 + 10 give 80 when business
            // overhead is markup, and 110 otherwise.
            get { return AssignedJobOverhead + UnassignedJobOverhead + (mJob.IsBusinessOverheadMarkup ? 0 : AssignedBusinessOverhead + UnassignedBusinessOverhead); }
        }

        /// <summary>
        /// Gets the assigned unit cost.
        /// </summary>
        /// <value>The assigned unit cost.</value>
        [DatabaseColumn("AssignedUnitCost", SqlDbType.Float, 8, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency,
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("AssignedUnitCost", ViewDependency.Unit, IsUnitValue = true)]
        public UnitQuantity AssignedUnitCost
        {
            get
            {
                if (OriginalPayQuantity.StoredValue == 0)
                    return ZeroUnitQuantityObject;

                return AssignedCost / OriginalPayQuantity;
            }
        }

        /// <summary>
        /// Gets the assigned cost.
        /// </summary>
        /// <value>The assigned cost.</value>
        [DatabaseColumn("AssignedCost", SqlDbType.Float, 8, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}",
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("AssignedCost", ViewDependency.Currency)]
        public double AssignedCost
        {
            // Assigned cost is the assigned direct cost plus the assigned job overhead, plus the
            // assigned business overhead only when business overhead is not markup.
            get { return AssignedDirectCost + AssignedJobOverhead + (mJob.IsBusinessOverheadMarkup ? 0 : AssignedBusinessOverhead); }
        }

        /// <summary>
        /// Gets the unassigned unit cost.
        /// </summary>
        /// <value>The unassigned unit cost.</value>
        [DatabaseColumn("UnassignedUnitCost", SqlDbType.Float, 8,
                        HumanReadableIndex = 8.67f, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency,
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("UnassignedUnitCost", ViewDependency.Unit, IsUnitValue = true)]
        public UnitQuantity UnassignedUnitCost
        {
            get
            {
                if (OriginalPayQuantity.StoredValue == 0)
                    return ZeroUnitQuantityObject;

                return UnassignedCost / OriginalPayQuantity;
            }
        }

        /// <summary>
        /// Gets the unassigned cost.
        /// </summary>
        /// <value>The unassigned cost.</value>
        [DatabaseColumn("UnassignedCost", SqlDbType.Float, 8,
                        HumanReadableIndex = 8.671f, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency,
                        SummaryFormat = "{0:C}", IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("UnassignedCost", ViewDependency.Currency)]
        public double UnassignedCost
        {
            // Unassigned cost is built the same way from the unassigned parts.
            get { return UnassignedDirectCost + UnassignedJobOverhead + (mJob.IsBusinessOverheadMarkup ? 0 : UnassignedBusinessOverhead); }
        }

        /// <summary>
        /// Gets the unit distribution.
        /// </summary>
        /// <value>The unit distribution.</value>
        [DatabaseColumn("UnitDistribution", SqlDbType.Float, 8, HumanReadableIndex = 8.31f, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency,
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("UnitDistribution", ViewDependency.UnitOfMeasure, IsUnitValue = true)]
        public UnitQuantity UnitDistribution
        {
            get
            {
                if (OriginalPayQuantity.StoredValue == 0)
                    return ZeroUnitQuantityObject;

                return TotalDistribution / OriginalPayQuantity;
            }
        }

        /// <summary>
        /// Gets the distribution.
        /// </summary>
        /// <value>The distribution.</value>
        [DatabaseColumn("TotalDistribution", SqlDbType.Float, 8, HumanReadableIndex = 8.32f, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}",
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("TotalDistribution", ViewDependency.Currency)]
        public double TotalDistribution
        {
            // Adds the unassigned business overhead back in markup mode, because UnassignedCost
            // leaves it out in that mode.
            get { return UnassignedCost + BalancedDirectProfit + BalancedIndirectProfit + (mJob.IsBusinessOverheadMarkup ? UnassignedBusinessOverhead : 0); }
        }

        /// <summary>
        /// Gets the total unit cost.
        /// </summary>
        /// <value>The total unit cost.</value>
        [DatabaseColumn("UnitCost", SqlDbType.Float, 8, HumanReadableIndex = 8.7f, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("UnitCost", ViewDependency.Unit, IsUnitValue = true)]
        public UnitQuantity UnitCost
        {
            get
            {
                if (OriginalPayQuantity.StoredValue == 0)
                    return ZeroUnitQuantityObject;

                return TotalCost / OriginalPayQuantity;
            }
        }

        /// <summary>
        /// Gets the total cost.
        /// </summary>
        /// <value>The total cost.</value>
        [DatabaseColumn("TotalCost", SqlDbType.Float, 8,
                        HumanReadableIndex = 8.71f, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}",
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("TotalCost", ViewDependency.Currency)]
        public double TotalCost
        {
            // Total cost excludes business overhead when the job treats it as markup, because
            // IndirectCost does.
            get { return DirectCost + IndirectCost; }
        }

        /// <summary>
        /// Gets the price variance per unit.
        /// </summary>
        /// <value>The price variance per unit.</value>
        [DatabaseColumn("UnitPriceVariance", SqlDbType.Float, 8, HumanReadableIndex = 8.8f, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency,
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("UnitPriceVariance", ViewDependency.Unit, IsUnitValue = true)]
        public UnitQuantity UnitPriceVariance
        {
            // A positive value means the unit price is above the balanced unit price.
            get { return UnitPrice - BalancedUnitPrice; }
        }

        /// <summary>
        /// Gets the total price variance.
        /// </summary>
        /// <value>The total price variance.</value>
        [DatabaseColumn("TotalPriceVariance", SqlDbType.Float, 8,
                        HumanReadableIndex = 8.81f, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}",
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("TotalPriceVariance", ViewDependency.Currency)]
        public double TotalPriceVariance
        {
            // The total price minus the balanced total (balanced unit price times pay quantity).
            get { return TotalPrice - BalancedTotalPrice; }
        }

        /// <summary>
        /// Gets the current price percent.
        /// </summary>
        /// <value>The current price percent.</value>
        [DatabaseColumn("CurrentPricePercent", SqlDbType.Float, 8, HumanReadableIndex = 8.9f, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.Four,
                        FieldFormat = FieldFormat.Number, IsDisplayedInLookUpEdit = false)]
        public double CurrentPricePercent
        {
            // This item's share of the job's current price, in percent. Example: 25000 of 100000
            // gives 25. GetGoodValue handles a current price of zero.
            get { return GetGoodValue(TotalPrice / ((PayItemFactory)mFactory).GetCurrentPrice(mJob)) * 100; }
        }

        /// <summary>
        /// Gets or sets the balanced unit price.
        /// </summary>
        /// <value>The balanced unit price.</value>
        [DatabaseColumn("BalancedUnitPrice", SqlDbType.Float, 8,
                        HumanReadableIndex = 7.5f, IsReadOnly = true, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("BalancedUnitPrice", ViewDependency.Unit, IsUnitValue = true)]
        public UnitQuantity BalancedUnitPrice
        {
            get { return GetColumnUnitQuantity("BalancedUnitPrice"); }
            set
            {
                // When the balanced unit price changes, the balanced total and both variance
                // columns are re-announced.
                if (SetColumnValueDirect("BalancedUnitPrice", value))
                {
                    OnBusinessObjectUpdated("BalancedTotalPrice", 0, BalancedTotalPrice, true);
                    OnBusinessObjectUpdated("UnitPriceVariance", ZeroUnitQuantityObject, UnitPriceVariance, true);
                    OnBusinessObjectUpdated("TotalPriceVariance", 0, TotalPriceVariance, true);
                }
            }
        }

        /// <summary>
        /// Gets the value of assigned + distributed costs balanced to the total price.
        /// </summary>
        /// <value>The balanced total price.</value>
        [DatabaseColumn("BalancedTotalPrice", SqlDbType.Float, 8,
                        HumanReadableIndex = 7.6f, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}",
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("BalancedTotalPrice", ViewDependency.Currency)]
        public double BalancedTotalPrice
        {
            // Multiplies the raw stored values, not display-converted ones.
            get { return BalancedUnitPrice.StoredValue * OriginalPayQuantity.StoredValue; }
        }

        /// <summary>
        /// These ten-slot arrays, one slot per top-level price category, are null until assigned.
        /// The indexed getters then return 0.
        /// </summary>
        public double[] TopLevelAssigned { get; internal set; }
        public double[] TopLevelDistributed { get; internal set; }
        public double[] TopLevelMarkup { get; internal set; }
        public double[] TopLevelCurrent { get; internal set; }

        /// <summary>
        /// Gets the Top Level Category Current.
        /// </summary>
        /// <value>The Top Level Category Current for the requested index.</value>
        [DatabaseColumn("_TopLevelCategoryCurrent@", SqlDbType.Float, 8, HumanReadableIndex = 4005f,
                        IsVisibleByDefault = false, IsDatabaseColumn = false, NumberOfIndices = 10, IsCaptionDynamic = true,
                        DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}",
                        IsDisplayedInLookUpEdit = false, IsReadOnly = true)]
        [ViewDependentColumn("_TopLevelCategoryCurrent@", ViewDependency.Currency, NumberOfIndices = 10)]
        public double GetTopLevelCategoryCurrent(int index)
        {
            // Indices run from 0 to 9 (NumberOfIndices 10). A null array reads as 0.
            return TopLevelCurrent?[index] ?? 0;
        }

        /// <summary>
        /// Gets the Top Level Category Assigned.
        /// </summary>
        /// <value>The Top Level Category Assigned for the requested index.</value>
        [DatabaseColumn("_TopLevelCategoryAssigned@", SqlDbType.Float, 8, HumanReadableIndex = 4000f,
                        IsVisibleByDefault = false, IsDatabaseColumn = false, NumberOfIndices = 10, IsCaptionDynamic = true,
                        DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}",
                        IsDisplayedInLookUpEdit = false, IsReadOnly = true)]
        [ViewDependentColumn("_TopLevelCategoryAssigned@", ViewDependency.Currency, NumberOfIndices = 10)]
        public double GetTopLevelCategoryAssigned(int index)
        {
            return TopLevelAssigned?[index] ?? 0;
        }

        /// <summary>
        /// Gets the Top Level Category Distributed.
        /// </summary>
        /// <value>The Top Level Category Distributed for the requested index.</value>
        [DatabaseColumn("_TopLevelCategoryDistributed@", SqlDbType.Float, 8, HumanReadableIndex = 4001f,
                        IsVisibleByDefault = false, IsDatabaseColumn = false, NumberOfIndices = 10, IsCaptionDynamic = true,
                        DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}",
                        IsDisplayedInLookUpEdit = false, IsReadOnly = true)]
        [ViewDependentColumn("_TopLevelCategoryDistributed@", ViewDependency.Currency, NumberOfIndices = 10)]
        public double GetTopLevelCategoryDistributed(int index)
        {
            return TopLevelDistributed?[index] ?? 0;
        }

        /// <summary>
        /// Gets the Top Level Category Markup.
        /// </summary>
        /// <value>The Top Level Category Markup for the requested index.</value>
        [DatabaseColumn("_TopLevelCategoryMarkup@", SqlDbType.Float, 8, HumanReadableIndex = 4002f,
                        IsVisibleByDefault = false, IsDatabaseColumn = false, NumberOfIndices = 10, IsCaptionDynamic = true,
                        DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}",
                        IsDisplayedInLookUpEdit = false, IsReadOnly = true)]
        [ViewDependentColumn("_TopLevelCategoryMarkup@", ViewDependency.Currency, NumberOfIndices = 10)]
        public double GetTopLevelCategoryMarkup(int index)
        {
            return TopLevelMarkup?[index] ?? 0;
        }

        /// <summary>
        /// Gets the Top Level Category Markup Percent.
        /// </summary>
        /// <value>The Top Level Category Markup Percent for the requested index.</value>
        [DatabaseColumn("_TopLevelCategoryMarkupPercent@", SqlDbType.Float, 8, HumanReadableIndex = 4003f,
                        IsVisibleByDefault = false, IsDatabaseColumn = false, NumberOfIndices = 10, IsCaptionDynamic = true,
                        DecimalPrecision = DecimalPrecision.Three, FieldFormat = FieldFormat.Percent,
                        IsDisplayedInLookUpEdit = false, IsReadOnly = true)]
        [ViewDependentColumn("_TopLevelCategoryMarkupPercent@", ViewDependency.None, NumberOfIndices = 10)]
        public double GetTopLevelCategoryMarkupPercent(int index)
        {
            // Markup as a percentage of the assigned amount. Example: a markup of 50 on an
            // assigned amount of 200 gives 25. GetGoodValue handles an assigned amount of zero.
            return GetGoodValue(GetTopLevelCategoryMarkup(index) / GetTopLevelCategoryAssigned(index)) * 100;
        }

        /// <summary>
        /// Gets the Top Level Category Balanced Total Price.
        /// </summary>
        /// <value>The Top Level Category Balanced Total Price for the requested index.</value>
        [DatabaseColumn("_TopLevelCategoryBalancedTotalPrice@", SqlDbType.Float, 8, HumanReadableIndex = 4004f,
                        IsVisibleByDefault = false, IsDatabaseColumn = false, NumberOfIndices = 10, IsCaptionDynamic = true,
                        DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}",
                        IsDisplayedInLookUpEdit = false, IsReadOnly = true)]
        [ViewDependentColumn("_TopLevelCategoryBalancedTotalPrice@", ViewDependency.Currency, NumberOfIndices = 10)]
        public double GetTopLevelCategoryBalancedTotalPrice(int index)
        {
            // The balanced price of one category is its assigned, distributed and markup amounts
            // added together, with each missing array counting as zero.
            return (TopLevelAssigned?[index] ?? 0) + (TopLevelDistributed?[index] ?? 0) + (TopLevelMarkup?[index] ?? 0);
        }

        /// <summary>
        /// The man-hour columns are stored in the row but are not database columns, and they use
        /// custom summaries. Their values are set from outside.
        /// </summary>
        [DatabaseColumn("AssignedManHoursDuration", SqlDbType.Float, 8, HumanReadableIndex = 4050f, IsVisibleByDefault = false, IsReadOnly = true, IsDatabaseColumn = false,
                        DecimalPrecision = DecimalPrecision.Two, SummaryFormat = "{0:n}", IsCustomSummary = true, IsDisplayedInLookUpEdit = false)]
        public double AssignedManHoursDuration
        {
            get { return GetColumnDouble("AssignedManHoursDuration"); }
            set { SetColumnValueDirect("AssignedManHoursDuration", value); }
        }

        [DatabaseColumn("AssignedManHoursQuantity", SqlDbType.Float, 8, HumanReadableIndex = 4051f, IsReadOnly = true, IsDatabaseColumn = false,
                        DecimalPrecision = DecimalPrecision.Two, SummaryFormat = "{0:n}", IsCustomSummary = true, IsDisplayedInLookUpEdit = false)]
        public double AssignedManHoursQuantity
        {
            get { return GetColumnDouble("AssignedManHoursQuantity"); }
            set { SetColumnValueDirect("AssignedManHoursQuantity", value); }
        }

        [DatabaseColumn("AssignedManHoursFactored", SqlDbType.Float, 8, HumanReadableIndex = 4052f, IsReadOnly = true, IsDatabaseColumn = false,
                        DecimalPrecision = DecimalPrecision.Two, SummaryFormat = "{0:n}", IsCustomSummary = true, IsDisplayedInLookUpEdit = false)]
        public double AssignedManHoursFactored
        {
            get { return GetColumnDouble("AssignedManHoursFactored"); }
            set { SetColumnValueDirect("AssignedManHoursFactored", value); }
        }

        [DatabaseColumn("AssignedManHoursSummary", SqlDbType.Float, 8, HumanReadableIndex = 4053f, IsReadOnly = true, IsDatabaseColumn = false,
                        DecimalPrecision = DecimalPrecision.Two, SummaryFormat = "{0:n}", IsCustomSummary = true, IsDisplayedInLookUpEdit = false)]
        public double AssignedManHoursSummary
        {
            get { return GetColumnDouble("AssignedManHoursSummary"); }
            set { SetColumnValueDirect("AssignedManHoursSummary", value); }
        }

        /// <summary>
        /// The two calculated price columns have no display index and are only stored here.
        /// </summary>
        [DatabaseColumn("CalculatedBalancedPrice", SqlDbType.Float, 8)]
        [ViewDependentColumn("CalculatedBalancedPrice", ViewDependency.Unit, IsUnitValue = true)]
        public UnitQuantity CalculatedBalancedPrice
        {
            get { return GetColumnUnitQuantity("CalculatedBalancedPrice"); }
            set { SetColumnValueDirect("CalculatedBalancedPrice", value); }
        }

        [DatabaseColumn("CalculatedUnitPrice", SqlDbType.Float, 8)]
        [ViewDependentColumn("CalculatedUnitPrice", ViewDependency.Unit, IsUnitValue = true)]
        public UnitQuantity CalculatedUnitPrice
        {
            get { return GetColumnUnitQuantity("CalculatedUnitPrice"); }
            set { SetColumnValueDirect("CalculatedUnitPrice", value); }
        }

        /// <summary>
        /// Gets the Projected Unit Markup.
        /// </summary>
        /// <value>The Projected Unit Markup.</value>
        [DatabaseColumn("CurrentUnitMarkup", SqlDbType.Float, 8, HumanReadableIndex = 8.4f, IsReadOnly = true, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency,
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("CurrentUnitMarkup", ViewDependency.Unit, IsUnitValue = true)]
        public UnitQuantity CurrentUnitMarkup
        {
            get
            {
                if (OriginalPayQuantity.StoredValue == 0)
                    return ZeroUnitQuantityObject;

                return CurrentMarkup / OriginalPayQuantity;
            }
        }

        [DatabaseColumn("CurrentMarkup", SqlDbType.Float, 8,
                        HumanReadableIndex = 8.41f, IsReadOnly = true,
                        DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}",
                        IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("CurrentMarkup", ViewDependency.Currency)]
        public double CurrentMarkup
        {
            get { return GetColumnDouble("CurrentMarkup"); }
            set
            {
                using (new BatchHelper(mJob, mFactory))
                {
                    // A changed markup re-announces the per-unit markup.
                    if (SetColumnValueDirect("CurrentMarkup", value))
                        OnBusinessObjectUpdated("CurrentUnitMarkup", ZeroUnitQuantityObject, CurrentUnitMarkup, true);
                }
            }
        }

        /// <summary>
        /// Updates the fields that have a composite relationship to one of the price components
        /// </summary>
        private void UpdateDisplayFields()
        {
            // Re-announces every composite cost and price column with force set to true, because
            // each one is computed from the component that just changed. The zero old values are
            // only placeholders.
            OnBusinessObjectUpdated("AssignedCost", 0, AssignedCost, true);
            OnBusinessObjectUpdated("AssignedUnitCost", ZeroUnitQuantityObject, AssignedUnitCost, true);
            OnBusinessObjectUpdated("UnassignedCost", 0, UnassignedCost, true);
            OnBusinessObjectUpdated("UnassignedUnitCost", ZeroUnitQuantityObject, UnassignedUnitCost, true);
            OnBusinessObjectUpdated("IndirectCost", 0, IndirectCost, true);
            OnBusinessObjectUpdated("IndirectUnitCost", ZeroUnitQuantityObject, IndirectUnitCost, true);
            OnBusinessObjectUpdated("DirectCost", 0, DirectCost, true);
            OnBusinessObjectUpdated("DirectUnitCost", ZeroUnitQuantityObject, DirectUnitCost, true);
            OnBusinessObjectUpdated("BalancedMarkup", 0, BalancedMarkup, true);
            OnBusinessObjectUpdated("BalancedUnitMarkup", ZeroUnitQuantityObject, BalancedUnitMarkup, true);
            OnBusinessObjectUpdated("TotalDistribution", 0, TotalDistribution, true);
            OnBusinessObjectUpdated("UnitDistribution", ZeroUnitQuantityObject, UnitDistribution, true);
            OnBusinessObjectUpdated("BalancedTotalPrice", 0, BalancedTotalPrice, true);
            OnBusinessObjectUpdated("BalancedUnitPrice", ZeroUnitQuantityObject, BalancedUnitPrice, true);
            OnBusinessObjectUpdated("TotalCost", 0, TotalCost, true);
            OnBusinessObjectUpdated("UnitCost", ZeroUnitQuantityObject, UnitCost, true);
        }

        /// <summary>
        /// The quantity variance columns are read-only and are written only by UpdateQtyVariance.
        /// </summary>
        [DatabaseColumn("QtyVariance", SqlDbType.Float, 8,
                        HumanReadableIndex = 23, IsDisplayedInLookUpEdit = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Two,
                        IsExcelLinkingAllowed = false)]
        [ViewDependentColumn("QtyVariance", ViewDependency.UnitOfMeasure)]
        public Quantity QtyVariance
        {
            get { return GetColumnQuantity("QtyVariance"); }
            set { SetColumnValueDirect("QtyVariance", value); }
        }

        [DatabaseColumn("QtyVariancePercentage", SqlDbType.Float, 8,
                        HumanReadableIndex = 24, IsDisplayedInLookUpEdit = false, IsReadOnly = true,
                        DecimalPrecision = DecimalPrecision.Four, FieldFormat = FieldFormat.Number, IsExcelLinkingAllowed = false)]
        public double QtyVariancePercentage
        {
            get { return GetColumnDouble("QtyVariancePercentage"); }
            set { SetColumnValueDirect("QtyVariancePercentage", value); }
        }

        [DatabaseColumn("QtyVarianceGroup", SqlDbType.NVarChar, 10,
                        HumanReadableIndex = 25, IsDisplayedInLookUpEdit = false, IsReadOnly = true,
                        IsExcelLinkingAllowed = false, IsLocalized = true)]
        public string QtyVarianceGroup
        {
            get { return GetColumnString("QtyVarianceGroup"); }
            set { SetColumnValueDirect("QtyVarianceGroup", value); }
        }

        /// <summary>
        /// The highest margin percentage accepted by validation, and the point above which the
        /// Margin setter zeroes the price.
        /// </summary>
        internal const double ValidateMarginMax = 93.0;
        /// <summary>
        /// These values are stored in QtyVarianceGroup, which is a localized column.
        /// </summary>
        internal const string QuantityVarianceEven = "Even Run";
        internal const string QuantityVarianceOver = "Over Run";
        internal const string QuantityVarianceUnder = "Under Run";
        /// <summary>
        /// True while the forecast quantity follows the pay quantity. SetDefaultValues sets it for
        /// new items, and it is cleared by any forecast change or by CopyValuesFrom.
        /// </summary>
        internal bool mAreQuantitiesLinked;

        [DatabaseColumn("UseDefaultEarningsRules", SqlDbType.Bit, 1)]
        public bool UseDefaultEarningsRules
        {
            get { return GetColumnBool("UseDefaultEarningsRules"); }
            set
            {
                // Turning default earnings on overwrites the cost items' revenue settings. During
                // a user change that is not itself an undo, the old settings are saved first and
                // registered for undo.
                using (new BatchHelper(mJob, mFactory, CostItemFactory.GetFactory()))
                {
                    ArrayList costItems = null;
                    ArrayList origRevenueTimingUIDs = null;
                    ArrayList origRevenuePercents = null;

                    // An empty UndoOfRequestUID marks the current request as a normal change, not
                    // an undo.
                    if (value && BusinessObjectFactory.CurrentColumnChangeRequest != null && 
                        BusinessObjectFactory.CurrentColumnChangeRequest.UndoOfRequestUID == Guid.Empty)
                    {
                        // Includes parent cost items, so the snapshot covers more items than
                        // CalculateEarnings changes.
                        costItems = GetRevenueDrivingCostItems(true);
                        origRevenueTimingUIDs = new ArrayList(costItems.Count);
                        origRevenuePercents = new ArrayList(costItems.Count);

                        for (int i = 0; i < costItems.Count; ++i)
                        {
                            CostItem costItem = (CostItem)costItems[i];
                            origRevenueTimingUIDs.Add(costItem.RevenueTimingUID);
                            origRevenuePercents.Add(costItem.RevenuePercent);
                        }
                    }

                    // Earnings are recalculated only when the flag actually changes.
                    if (SetColumnValueDirect("UseDefaultEarningsRules", value))
                        RequestEarningsCalculation();

                    if (value && BusinessObjectFactory.CurrentColumnChangeRequest != null && 
                        BusinessObjectFactory.CurrentColumnChangeRequest.UndoOfRequestUID == Guid.Empty)
                    {
                        const string logDescTemplate = "Unchecked 'Use Default Earnings Rules' for {0}";
                        string logDescription = string.Format(logDescTemplate, BusinessObjectFactory.ConstructLogDescriptor(this));
                        string logEntry = BusinessObjectFactory.ConstructFormattedLogEntry(mFactory.ToString(), logDescription, null, null, null, null);
                        // The work request calls RestoreRevenueValues by name, with the three
                        // saved lists as arguments, so the method's name and parameters must stay
                        // as they are.
                        IRequest workReq = BusinessObjectFactory.GetWorkRequest(new [] { mJob }, this, "RestoreRevenueValues", 
                            false, true, false, false, logEntry, null, new object[] { costItems, origRevenueTimingUIDs, origRevenuePercents });

                        // Attached to the current request's undo, so undoing the change restores
                        // the saved revenue values.
                        mFactory.OnUndoCustomWorkRequest(mJob, BusinessObjectFactory.CurrentRequest.UID, workReq);
                    }
                }
            }
        }

        /// <summary>
        /// The three lists run in parallel by index. Deleted cost items are skipped. Values are
        /// written directly, so no revenue setter cascades run.
        /// </summary>
        private void RestoreRevenueValues(ArrayList costItems, ArrayList revenueTimingUIDs, ArrayList revenuePercents)
        {
            using (BatchHelper bh = new BatchHelper(mJob, true, mFactory, CostItemFactory.GetFactory()))
            {
                for (int i = 0; i < costItems.Count; ++i)
                {
                    CostItem costItem = (CostItem)costItems[i];

                    if (!costItem.IsDeleted)
                    {
                        bh.BeginBatchOperation();

                        costItem.SetColumnValueDirect("RevenueTimingUID", (Guid)revenueTimingUIDs[i]);
                        costItem.SetColumnValueDirect("RevenuePercent", (double)revenuePercents[i]);
                    }
                }
            }
        }

        /// <summary>
        /// Written by CalculateEarnings. Default rules store 100 here.
        /// </summary>
        [DatabaseColumn("AssignedEarningsPercent", SqlDbType.Float, 8,
                        DecimalPrecision = DecimalPrecision.Three, FieldFormat = FieldFormat.Percent)]
        public double AssignedEarningsPercent
        {
            get { return GetColumnDouble("AssignedEarningsPercent"); }
            set { SetColumnValueDirect("AssignedEarningsPercent", value); }
        }

        [DatabaseColumn("AssignedEarningsAmount", SqlDbType.Float, 8,
                        DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency)]
        [ViewDependentColumn("AssignedEarningsAmount", ViewDependency.Currency)]
        public double AssignedEarningsAmount
        {
            get { return GetColumnDouble("AssignedEarningsAmount"); }
            set { SetColumnValueDirect("AssignedEarningsAmount", value); }
        }

        [DatabaseColumn("UnassignedEarningsPercent", SqlDbType.Float, 8, IsDatabaseColumn = false,
                        DecimalPrecision = DecimalPrecision.Three, FieldFormat = FieldFormat.Percent)]
        public double UnassignedEarningsPercent
        {
            // Example: 75% assigned leaves 25% unassigned, which gives the earnings columns the
            // Warning style.
            get { return 100.0d - AssignedEarningsPercent; }
        }

        [DatabaseColumn("UnassignedEarningsAmount", SqlDbType.Float, 8, IsDatabaseColumn = false,
                        DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency)]
        [ViewDependentColumn("UnassignedEarningsAmount", ViewDependency.Currency)]
        public double UnassignedEarningsAmount
        {
            // Earnings are measured against the forecast price (forecast quantity times unit
            // price), not against TotalPrice.
            get { return GetForecastTotalPrice() - AssignedEarningsAmount; }
        }

        [DatabaseColumn("DataSource", SqlDbType.NVarChar, 200, IsReadOnly = true, HumanReadableIndex = 1000, IsDisplayedInLookUpEdit = false)]
        public string DataSource
        {
            get { return GetColumnString("DataSource"); }
            set { SetColumnValueDirect("DataSource", value); }
        }

        [DatabaseColumn("ReferenceNumber", SqlDbType.NVarChar, 100, IsReadOnly = true, HumanReadableIndex = 1001, IsDisplayedInLookUpEdit = false)]
        public string ReferenceNumber
        {
            get { return GetColumnString("ReferenceNumber"); }
            set { SetColumnValueDirect("ReferenceNumber", value); }
        }

        [DatabaseColumn("IsSuspendedByUser", SqlDbType.Bit, 1, HumanReadableIndex = 3008, IsDisplayedInLookUpEdit = false, DisplayColumnName = "IsSuspended")]
        public virtual bool IsSuspendedByUser
        {
            get { return GetColumnBool("IsSuspendedByUser"); }
            set
            {
                // A changed user flag re-derives IsSuspended, either at once or when the batch
                // ends.
                if (SetColumnValueDirect("IsSuspendedByUser", value))
                {
                    SetIsSuspendedDirty();
                }
            }
        }

        [DatabaseColumn("IsSuspended", SqlDbType.Bit, 1)]
        public virtual bool IsSuspended
        {
            get { return GetColumnBool("IsSuspended"); }
            set
            {
                // The cascade runs only when the value changes.
                if (IsSuspended != value)
                {
                    using (new BatchHelper(mJob, PayItemFactory.GetFactory(), EmploymentFactory.GetFactory()))
                    {
                        SetColumnValueDirect("IsSuspended", value);

                        // The copied list is passed through BusinessObjectFactory.RemoveChildren,
                        // and each cost item left in it then recomputes its own suspension.
                        ArrayList children = new ArrayList(CostItems);
                        BusinessObjectFactory.RemoveChildren(children);

                        foreach (CostItem costItem in children)
                        {
                            costItem.UpdateIsSuspended();
                        }
                    }

                    // Competitor bid amounts are recalculated after the batch closes.
                    CompetitorPayItemFactory.GetFactory().RecalcBidAmount(mJob);
                }
            }
        }

        internal void SetIsSuspendedDirty()
        {
            // During a batch the item is queued on the factory. Outside one, suspension is
            // recomputed immediately.
            if (mFactory.IsBatchOperationInProgress(mJob))
            {
                PayItemFactory.GetFactory().BatchIsSuspendedDirty(this);
            }
            else
            {
                CalculateIsSuspended();
            }
        }

        internal void CalculateIsSuspended()
        {
            // An item is suspended when the user suspended it, its alternate is inactive, an
            // active alternate overrides it, or its parent is suspended. The parent is worked out
            // before its children, so they read its new state.
            IsSuspended = IsSuspendedByUser || !Alternate.IsActive || IsOverriddenByAlternate || (ParentPayItem?.IsSuspended ?? false);

            foreach (PayItem payItem in ChildPayItems)
            {
                payItem.CalculateIsSuspended();
            }
        }

        public string SuspendedReasons
        {
            get
            {
                // An item that is not suspended has no reasons, so the getter returns null.
                if (!IsSuspended)
                    return null;

                // One line is added for each reason that applies, in a fixed order.
                StringBuilder suspendedReasonBuilder = new StringBuilder();

                if (IsSuspendedByUser)
                    suspendedReasonBuilder.AppendLine(UIContent.CostItemSuspendedReasonManual);

                if (ParentPayItem?.IsSuspended ?? false)
                    suspendedReasonBuilder.AppendLine(UIContent.CostItemSuspendedReasonParentSuspended);

                if (IsOverriddenByAlternate)
                    suspendedReasonBuilder.AppendLine(UIContent.CostItemSuspendedReasonOverriddenByOtherAlternate);

                if (Alternate?.IsActive == false)
                    suspendedReasonBuilder.AppendLine(UIContent.CostItemSuspendedReasonAlternateNotActive);

                return suspendedReasonBuilder.ToString();
            }
        }

        protected internal void RequestEarningsCalculation()
        {
            // Deferred to the factory during a batch. Otherwise earnings are calculated
            // immediately.
            if (Factory.IsBatchOperationInProgress(mJob))
                ((PayItemFactory)mFactory).RequestEarningsCalculation(this);
            else
                CalculateEarnings();
        }

        /// <summary>
        /// Spreads earnings over the leaf cost items and stores the assigned percent and amount.
        /// With no leaf cost items, both become 0.
        /// </summary>
        internal void CalculateEarnings()
        {
            double tempPercent = 0;
            double tempAmount = 0;

            using (BatchHelper bh = new BatchHelper(mJob, true, mFactory, CostItemFactory.GetFactory()))
            {
                ArrayList costItems = GetRevenueDrivingCostItems(false);
                double forecastPrice = GetForecastTotalPrice();

                if (costItems.Count > 0)
                {
                    bh.BeginBatchOperation();

                    if (UseDefaultEarningsRules)
                    {
                        Guid percentCompleteRevTimingUID = RevenueTimingFactory.GetFactory().GetPercentCompleteRevenueTiming(mJob).UID;
                        double totalCostItemCost = 0.0;

                        foreach (CostItem costItem in costItems)
                        {
                            totalCostItemCost += costItem.TotalCost;
                        }

                        // Used only when the cost items' total cost is zero. Example: four cost
                        // items get 25% each.
                        double equalPercent = 100.0 / costItems.Count;

                        foreach (CostItem costItem in costItems)
                        {
                            // The percent is proportional to cost. Example: costs of 300 and 100
                            // give 75% and 25%.
                            double percent = totalCostItemCost == 0 ? equalPercent : (100.0 * costItem.TotalCost / totalCostItemCost);

                            // Written only when the timing or the percent differs. The percent is
                            // compared exactly.
                            if (costItem.RevenueTimingUID != percentCompleteRevTimingUID || costItem.RevenuePercent != percent)
                            {
                                costItem.RevenueTimingUID = percentCompleteRevTimingUID;
                                costItem.SetRevenuePercent(percent, false);
                            }
                        }

                        tempPercent = 100.0;
                        tempAmount = forecastPrice;
                    }
                    else
                    {
                        // Without default rules, the cost items' own percentages are summed.
                        // Example: 40 + 30 = 70 on a forecast price of 2000 gives 1400.
                        foreach (CostItem costItem in costItems)
                        {
                            tempPercent += costItem.RevenuePercent;
                        }

                        tempAmount = forecastPrice * tempPercent / 100.0;
                    }

                }

                // The third argument (true) is passed only for the percent column.
                SetColumnValueDirect("AssignedEarningsPercent", tempPercent, true);
                SetColumnValueDirect("AssignedEarningsAmount", tempAmount);

                // Revenue columns are re-announced on every leaf cost item with force set to true,
                // even when their values did not change.
                foreach (CostItem costItem in costItems)
                {
                    costItem.OnBusinessObjectUpdated("RevenueTotal", costItem.RevenueTotal, costItem.RevenueTotal, true);
                    costItem.OnBusinessObjectUpdated("RevenueTimingUID", costItem.RevenueTimingUID, costItem.RevenueTimingUID, true);
                    costItem.OnBusinessObjectUpdated("RevenuePercent", costItem.RevenuePercent, costItem.RevenuePercent, true);
                }
            }
        }

        public ArrayList GetRevenueDrivingCostItems(bool includeParents)
        {
            // Works on a copy, so the filtering below never changes the list CostItems returned.
            var list = new ArrayList(CostItems);

            if (!includeParents)
            {
                return RemoveParentCostItems(list);
            }

            return list;
        }

        private ArrayList RemoveParentCostItems(ArrayList costItems)
        {
            // Stepping the index back after RemoveAt keeps it on the element that moved into the
            // removed slot.
            for (int i = 0; i < costItems.Count; ++i)
            {
                if (!((CostItem)costItems[i]).IsLeaf)
                    costItems.RemoveAt(i--);
            }

            return costItems;
        }

        /// <summary>
        /// Returns the mIsValidated field as it is.
        /// </summary>
        public override bool IsValidated
        {
            get { return mIsValidated; }
        }

        /// <summary>
        /// Pre-processes a change to a data column.
        /// </summary>
        /// <param name="columnName">The name of the column.</param>
        /// <param name="inputSource">The input source.</param>
        /// <param name="proposedValue">The proposed value.</param>
        /// <param name="validationResult">The reference to fill with the validation results. No validation when null.</param>
        /// <returns>
        /// True to allow the data set personality to continue processing the
        /// field change event. False to abort any action and prevent the
        /// change from taking place.
        /// </returns>
        public override bool PreProcessDataColumnEvent(string columnName, InputSource inputSource, ref object proposedValue, ref ValidationResult validationResult)
        {
            // Each listed column has a validator. A failure adds an error to validationResult and
            // returns false, which cancels the change before base processing runs. Other columns
            // go straight to the base.
            if (columnName.Equals("OriginalPayQuantity"))
            {
                if (!ValidateOriginalPayQuantity(proposedValue as Quantity, validationResult))
                    return false;
            }
            else if (columnName.Equals("OriginalForecastQuantity"))
            {
                if (!ValidateOriginalForecastQuantity(proposedValue as Quantity, validationResult))
                    return false;
            }
            else if (columnName.Equals("AlertJobMin"))
            {
                if (!ValidateAlertJobMin((double)proposedValue, validationResult))
                    return false;
            }
            else if (columnName.Equals("AlertJobMax"))
            {
                if (!ValidateAlertJobMax((double)proposedValue, validationResult))
                    return false;
            }
            else if (columnName.Equals("AlertPriceMin"))
            {
                if (!ValidateAlertPriceMin(proposedValue as UnitQuantity, validationResult))
                    return false;
            }
            else if (columnName.Equals("AlertPriceMax"))
            {
                if (!ValidateAlertPriceMax(proposedValue as UnitQuantity, validationResult))
                    return false;
            }
            else if (columnName.Equals("RoundingPrecision"))
            {
                if (!ValidateRoundingPrecision( (int)proposedValue, validationResult))
                    return false;
            }
            else if (columnName.Equals("Margin"))
            {
                if (!ValidateMarginPercentage((double) proposedValue, validationResult))
                    return false;
            }

            return base.PreProcessDataColumnEvent(columnName, inputSource, ref proposedValue, ref validationResult);
        }

        /// <summary>
        /// Validates this BusinessObject based upon what fields are set
        /// </summary>
        /// <param name="result">The reference to fill with the validation results</param>
        public override void Validate(ValidationResult result)
        {
            // The quantities are checked only while price-contributing columns may still change.
            // The alert, precision and margin checks always run.
            base.Validate(result);

            if (CanChangePriceContributingColumns)
            {
                ValidateOriginalPayQuantity(OriginalPayQuantity, result);
                ValidateOriginalForecastQuantity(OriginalForecastQuantity, result);
            }

            ValidateAlertJobMin(AlertJobMin, result);
            ValidateAlertJobMax(AlertJobMax, result);
            ValidateAlertPriceMin(AlertPriceMin, result);
            ValidateAlertPriceMax(AlertPriceMax, result);
            ValidateRoundingPrecision(RoundingPrecision, result);
            ValidateMarginPercentage(Margin, result);
        }

        /// <summary>
        /// Zero passes. Only negative values are rejected.
        /// </summary>
        private bool ValidateOriginalPayQuantity(Quantity newValue, ValidationResult result)
        {
            string error = ValidateNegativeValue(newValue.Value);
            
            if (error != null)
            {
                result.AddError("OriginalPayQuantity", ToString(), mFactory.GetColumnInfo("OriginalPayQuantity").CleanCaption, error);
                return false;
            }

            return true;
        }

        private bool ValidateOriginalForecastQuantity(Quantity newValue, ValidationResult result)
        {
            string error = ValidateNegativeValue(newValue.Value);

            if (error != null)
            {
                // This is the only validator that accepts a null result, which
                // UpdateCostItemQuantities callers use to test the value without recording an
                // error.
                if (result != null)
                    result.AddError("OriginalForecastQuantity", ToString(), mFactory.GetColumnInfo("OriginalForecastQuantity").CleanCaption, error);

                return false;
            }

            return true;
        }

        private bool ValidateAlertJobMin(double newValue, ValidationResult result)
        {
            string error = ValidateNegativeValue(newValue);

            if (error != null)
            {
                result.AddError("AlertJobMin", ToString(), mFactory.GetColumnInfo("AlertJobMin").CleanCaption, error);
                return false;
            }

            return true;
        }

        private bool ValidateAlertJobMax(double newValue, ValidationResult result)
        {
            string error = ValidateNegativeValue(newValue);

            // The maximum must not be below the stored minimum. Example: a minimum of 10 and a
            // maximum of 5 is rejected.
            if (error == null)
                error = ValidateDoubleInterval(mFactory.GetColumnInfo("AlertJobMin").CleanCaption, AlertJobMin, mFactory.GetColumnInfo("AlertJobMax").CleanCaption, newValue);

            if (error != null)
            {
                result.AddError("AlertJobMax", ToString(), mFactory.GetColumnInfo("AlertJobMax").CleanCaption, error);
                return false;
            }

            return true;
        }

        private bool ValidateAlertPriceMin(UnitQuantity newValue, ValidationResult result)
        {
            string error = ValidateNegativeValue(newValue.Value);

            if (error != null)
            {
                result.AddError("AlertPriceMin", ToString(), mFactory.GetColumnInfo("AlertPriceMin").CleanCaption, error);
                return false;
            }

            return true;
        }

        private bool ValidateAlertPriceMax(UnitQuantity newValue, ValidationResult result)
        {
            string error = ValidateNegativeValue(newValue.Value);

            // The same interval rule, applied to the unit price values.
            if (error == null)
                error = ValidateDoubleInterval(mFactory.GetColumnInfo("AlertPriceMin").CleanCaption, AlertPriceMin.Value, mFactory.GetColumnInfo("AlertPriceMax").CleanCaption, newValue.Value);

            if (error != null)
            {
                result.AddError("AlertPriceMax", ToString(), mFactory.GetColumnInfo("AlertPriceMax").CleanCaption, error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Treats both null and "" as empty.
        /// </summary>
        private string ValidateEmptyValue(string newValue)
        {
            if (newValue == null || newValue.Length == 0)
                return UIContent.ValidateStringEmpty;

            return null;
        }

        private string ValidateZeroNegativeValue(double newValue)
        {
            // Zero is checked before negatives, so zero reports the zero message.
            string error = ValidateZeroValue(newValue);

            if (error == null)
                error = ValidateNegativeValue(newValue);

            return error;
        }

        private string ValidateNegativeValue(double newValue)
        {
            if (newValue < 0.0)
                return UIContent.ValidateNumericNegative;

            return null;
        }

        private string ValidateZeroValue(double newValue)
        {
            if (newValue == 0)
                return UIContent.ValidateNumericZero;

            return null;
        }

        private string ValidateDoubleInterval(string minColumnName, double minValue, string maxColumnName, double maxValue)
        {
            // Equal bounds are accepted.
            if (maxValue < minValue)
                return string.Format(UIContent.ValidateNumericComparitive, maxColumnName, minColumnName);

            return null;
        }


        /// <summary>
        /// The rounding precision may not exceed the job's price precision nor go below -15
        /// </summary>
        private bool ValidateRoundingPrecision(int newValue, ValidationResult result)
        {
            string error = null;

            // Example: with a job precision of 2, the value 3 is rejected, -15 passes, and -16 is
            // rejected.
            if (newValue > mJob.PricePrecision)
                error = string.Format(UIContent.PayItemValidatePricePrecisionJobMax, mJob.PricePrecision);
            else if (newValue < -15)
                error = string.Format(UIContent.ValidateNumericMin, -15);

            if (error != null)
            {
                result.AddError("RoundingPrecision", ToString(), mFactory.GetColumnInfo("RoundingPrecision").CleanCaption, error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Max allowed Margin percentage is 93
        /// </summary>
        private bool ValidateMarginPercentage(double newValue, ValidationResult result)
        {
            // Margins above 93 are rejected unless they equal the margin implied by the current
            // price and cost. This lets a high margin produced by pricing, rather than typed in,
            // pass.
            if (newValue > ValidateMarginMax)
            {
                if (newValue != DeriveMargin())
                {
                    string columnName = mFactory.GetColumnInfo("Margin").CleanCaption;
                    result.AddError("Margin", ToString(), columnName, string.Format(UIContent.PayItemValidateMarginMax, columnName, (ValidateMarginMax / 100)));
                    return false;
                }
            }

            return true;
        }

        internal void UpdatePrices(string fieldName, object newValue, bool setAlternateScenarioPrice = true)
        {
            // The setters called below lead back into this method. The flag makes those nested
            // calls return at once, and the finally block always clears it.
            if (!mUpdatePricesMode)
            {
                try
                {
                    mUpdatePricesMode = true;

                    using (new BatchHelper(mJob, mFactory))
                    {
                        if (fieldName.Equals("OriginalPayQuantity"))
                        {
                            // Competitor bids use this item's quantity, so they are recalculated
                            // as well.
                            CompetitorPayItemFactory.GetFactory().RecalcBidAmount(mJob);
                            // Example: a quantity of 20 times a unit price of 5 sets TotalPrice to
                            // 100.
                            TotalPrice = (Quantity)newValue * UnitPrice;
                        }
                        else if (fieldName.Equals("UnitPrice"))
                        {
                            // Reached from RoundUnitPrice. It uses the new price before that price
                            // is stored.
                            TotalPrice = OriginalPayQuantity * (UnitQuantity)newValue;
                        }
                        else if (fieldName.Equals("TotalPrice"))
                        {
                            // GetGoodValue handles a zero quantity. The UnitPrice setter rounds
                            // the value, and the total is then rebuilt from the rounded price so
                            // that total equals unit price times quantity.
                            UnitPrice = mFactory.GetGoodValue((double)newValue / OriginalPayQuantity);
                            TotalPrice = UnitPrice * OriginalPayQuantity;
                        }

                        RequestEarningsCalculation();

                        // With this flag set, the active alternate scenario row gets the new
                        // total.
                        if (setAlternateScenarioPrice)
                        {
                            SetAlternateScenarioPrice();
                        }
                        // The category split of the current price is rebuilt after every price
                        // change.
                        UpdateTopLevelCurrent();
                    }
                }
                finally
                {
                    mUpdatePricesMode = false;
                }
            }
        }

        internal void UpdateTopLevelCurrent()
        {
            // A fresh ten-slot array is built on each call. A zero total price leaves all slots at
            // zero.
            TopLevelCurrent = new double[10];

            double totalPrice = TotalPrice;

            if (totalPrice != 0)
            {
                // A parent adds up its children's arrays as they are now. It does not ask the
                // children to recompute first.
                if (HasChildren)
                {
                    foreach (PayItem child in ChildPayItems)
                    {
                        if (child.TopLevelCurrent != null)
                        {
                            for (int i = 0; i < 10; ++i)
                            {
                                TopLevelCurrent[i] += child.TopLevelCurrent[i];
                            }
                        }
                    }
                }
                else
                {
                    // If any of the three arrays is null, the whole sum is null and counts as 0,
                    // which leads to an even split.
                    double totalAssignedDistributedAndMarkup = (TopLevelAssigned?.Sum() + TopLevelDistributed?.Sum() + TopLevelMarkup?.Sum()) ?? 0;

                    if (totalAssignedDistributedAndMarkup == 0)
                    {
                        // With no breakdown, the price is split evenly over up to ten categories.
                        // Example: 900 over three categories gives 300 each in slots 0 to 2. With
                        // no categories at all, no slot is written.
                        int catCount = Math.Min(PriceCategoryFactory.GetFactory().GetBusinessObjectsCount(mJob), 10);

                        for (int i = 0; i < catCount; ++i)
                        {
                            TopLevelCurrent[i] = totalPrice / catCount;
                        }
                    }
                    else
                    {
                        // Example: category amounts totalling 800 with a price of 1000 give a
                        // ratio of 1.25, so a category of 400 becomes 500.
                        double currentMarkupRatio = totalPrice / totalAssignedDistributedAndMarkup;

                        for (int i = 0; i < 10; ++i)
                        {
                            TopLevelCurrent[i] = currentMarkupRatio * (TopLevelAssigned[i] + TopLevelDistributed[i] + TopLevelMarkup[i]);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Forecast quantity times unit price. Earnings amounts are based on this value.
        /// </summary>
        public double GetForecastTotalPrice()
        {
            return OriginalForecastQuantity * UnitPrice;
        }

        /// <summary>
        /// Verifies that this object can be deleted
        /// </summary>
        public override void VerifyCanBeDeleted()
        {
            // The public check includes the budget rules.
            VerifyCanBeDeleted(false);
        }

        internal void VerifyCanBeDeleted(bool ignoreBudget)
        {
            // Checks run in a fixed order, and the first failure throws
            // BusinessObjectDeleteException. The first check: in a pay-item locked job, an
            // attached cost item sourced from a quote blocks deletion.
            if (mJob.PayItemLocked && CostItems.OfType<CostItem>().Any(ci => ci.CostSource.IsQuote))
                throw new BusinessObjectDeleteException(UIContent.JobPropertiesValidation, UIContent.PayItemDeleteJobLockedCostItemQuoted);

            if (!ignoreBudget && mJob.IsOriginalBudgetEstablished)
            {
                // Once the original budget is established, an item with an original budget cannot
                // be deleted.
                if (HasOriginalBudget)
                    throw new BusinessObjectDeleteException(UIContent.JobPropertiesValidation, string.Format(UIContent.PayItemDeleteOriginalBudgetExists, CustomTitlesManager.OriginalBudgetTitle));

                // A current budget blocks deletion unless the item is owned by a contract change
                // that has no approved changes, which is the same rule as
                // CanChangePriceContributingColumns.
                if (HasCurrentBudget && (HasApprovedContractChanges || !IsOwnedByContractChange))
                    throw new BusinessObjectDeleteException(UIContent.JobPropertiesValidation, string.Format(UIContent.PayItemDeleteCurrentBudgetExists, CustomTitlesManager.OriginalBudgetTitle));
            }


            BusinessObject paymentStatus = BusinessObjectManager.Instance.GetFactory("PaymentStatuses").GetBusinessObject(mJob, "PayItemUID", UID);                       
            
            // A payment status with any detail records blocks deletion.
            if (paymentStatus != null && BusinessObjectManager.Instance.GetFactory("PaymentStatusDetails").GetBusinessObjectsCount(mJob, "PaymentStatusUID", paymentStatus.UID) > 0)
                throw new BusinessObjectDeleteException(UIContent.JobPropertiesValidation, UIContent.PayItemDeletePaymentStatusDetailsExist);

            base.VerifyCanBeDeleted();
        }


        /// <summary>
        /// Called by the factory when DataLink.Delete() is called. Override of the method is required if any related objects
        /// need to be deleted 
        /// </summary>
        /// <param name="caller">The object that initiated the call</param>
        /// <returns>An array containing any objects that should be passed to the PostDelete event</returns>
        protected override object[] DeleteEx(object caller)
        {
            // Child pay items are deleted first. Then the locked cost item is deleted, and the
            // remaining cost items are detached from this pay item.
            using (new BatchHelper(mJob, CostItemFactory.GetFactory()))
            {
                foreach (PayItem payItem in ChildPayItems)
                {
                    payItem.Delete(this, true);
                }

                // delete the created CostItem
                CostItem co = LockedCostItem;

                if (co != null)
                {
                    // The creator link is cleared before the locked cost item is deleted.
                    co.PayItemCreatorUID = Guid.Empty;
                    co.Delete(this);
                }

                // disassociate any CostItems from this PayItem
                ArrayList children = CostItems;

                // The loop never removes entries itself. It ends only if clearing PayItemUID drops
                // each cost item from the list CostItems returned.
                while (children.Count > 0)
                {
                    CostItem costItem = (CostItem)children[0];
                    costItem.PayItemUID = Guid.Empty;
                    // A detached cost item falls back to its default quantity driver.
                    costItem.QuantityDriver = costItem.GetDefaultQuantityDriver();
                }
            }

            // Nothing is handed on to PostDelete.
            return null;
        }

        internal bool IsDeletingRecursive()
        {
            // True if this item or any ancestor is being deleted.
            if (IsDeleting)
                return true;

            return ParentPayItem?.IsDeletingRecursive() ?? false;
        }

        /// <summary>
        /// Called after the delete process has completed
        /// </summary>
        /// <param name="caller">The object that initiated the call</param>
        /// <param name="args">An array containing any objects retrieved from DeleteEx()</param>
        protected override void PostDelete(object caller, object[] args)
        {
            ((PayItemFactory)mFactory).SetPayItemOrderDirty(mJob);

            // The account's utilization is refreshed because this item no longer uses it.
            Guid accountUID = AccountUID;

            if (accountUID != Guid.Empty)
                AccountFactory.GetFactory().GetAccount(mJob, accountUID).OnUtilizationUpdated(false, true);
        }

        /// <summary>
        /// Attaches the specified <see cref="CostItem"/> to this payitem
        /// </summary>
        /// <param name="costItem">The CostItem to attach</param>
        protected internal void AttachCostItem(CostItem costItem)
        {
            // The second argument (true) is passed on to the recursive assignment.
            costItem.AssignToPayItemRecursively(UID, true);
        }


        /// <summary>
        /// Gets the locked CostItem of this PayItem, if any
        /// </summary>
        public CostItem LockedCostItem
        {
            get
            {
                // Not locked means no locked cost item. Otherwise the result is the first cost
                // item whose PayItemCreatorUID is this item's UID.
                if (!mJob.PayItemLocked)
                    return null;

                return CostItemFactory.GetFactory().GetBusinessObjects(mJob, "PayItemCreatorUID", UID).OfType<CostItem>().FirstOrDefault();
            }
        }

        /// <summary>
        /// Gets all CostItems of this PayItem
        /// </summary>
        public ArrayList CostItems
        {
            get
            {
                // A deleted item returns the shared empty list, so callers must not add to it.
                if (IsDeleted)
                    return BusinessObjectFactory.mEmptyArrayList;

                return CostItemFactory.GetFactory().GetBusinessObjects(mJob, "PayItemUID", UID);
            }
        }

        internal void ClearAssignedCostItems()
        {
            // Iterates over a copy, since clearing an assignment changes the set CostItems
            // returns. The locked cost item keeps its assignment.
            foreach (CostItem costItem in new ArrayList(CostItems))
            {
                if (costItem != LockedCostItem)
                    costItem.ClearPayItemAssignment(true);
            }
        }

        /// <summary>
        /// Gets all CostItems of this PayItem that are at level 1.
        /// </summary>
        public ArrayList LevelOneCostItems
        {
            get
            {
                // Filters a copy of the cost items down to those at level one, using the same
                // back-step removal as RemoveParentCostItems.
                ArrayList list = new ArrayList(CostItems);

                for (int i = 0; i < list.Count; ++i)
                {
                    if (!((CostItem)list[i]).IsLevelOne)
                        list.RemoveAt(i--);
                }

                return list;
            }
        }

        private void RoundUnitPrice(UnitQuantity tempUnitPrice)
        {
            // Only leaves are rounded. A parent stores the price as given.
            if (IsLeaf)
            {
                tempUnitPrice = ((PayItemFactory)mFactory).Round(tempUnitPrice, RoundingPrecision);
            }

            // must call this regardless of RoundingPrecision changes because of UnitPriceVariance
            UpdatePrices("UnitPrice", tempUnitPrice);

            // The price is stored only after UpdatePrices has already used it to set TotalPrice.
            SetColumnValueDirect("UnitPrice", tempUnitPrice);
        }

        internal static bool SkipPayItemReordering = false;
        /// <summary>
        /// This switch is static, so setting it stops CurrentMarkup updates for all pay items
        /// unless a caller passes force.
        /// </summary>
        internal static bool SuppressPriceComponentRecalc = false;

        internal void UpdatePriceComponents(bool force)
        {
            if (force || !SuppressPriceComponentRecalc)
            {
                // Example: a total price of 1000 and a total cost of 900 give a markup of 100.
                CurrentMarkup = TotalPrice - TotalCost;
            }
        }

        public bool HasPriceComponentError
        {
            get
            {
                // Rebuilds the unit price from cost plus markup and compares it with the stored
                // price. Example: cost 900, markup 100 and quantity 4 give 250, so a stored 250.05
                // differs by 0.05, which exceeds 0.02 and reports an error.
                UnitQuantity roundedUnitPrice = (TotalCost + CurrentMarkup) / OriginalPayQuantity;
                roundedUnitPrice = PayItemFactory.GetFactory().Round(roundedUnitPrice, RoundingPrecision);
                return Math.Abs(UnitPrice.Value - roundedUnitPrice.Value) > 0.02;
            }
        }

        internal void UpdateMargin()
        {
            // DeriveMargin returns a percentage, and SetMargin expects a fraction, hence the
            // division by 100.
            SetMargin(DeriveMargin() / 100.0);
        }

        private double DeriveMargin()
        {
            // Example: a price of 1000 and a cost of 900 give 10.0. A zero price gives a margin of
            // zero.
            if (TotalPrice != 0)
                return Math.Round((TotalPrice - TotalCost) / TotalPrice * 100.0, 3);

            return 0;
        }

        private void SetMargin(double marginValue)
        {
            // Takes a fraction. Example: 0.1 is stored as 10.
            SetColumnValueDirect("Margin", Math.Round(marginValue * 100.0, 3));
        }

        #region Qty Variance

        private void UpdateQtyVariance()
        {
            // Example: a pay quantity of 100 and a forecast of 90 give a variance of -10, group
            // "Under Run" and -10%. A parent always lands in "Even Run".
            QtyVariance = OriginalForecastQuantity - OriginalPayQuantity;

            if (IsUnderRun)
            {
                QtyVarianceGroup = QuantityVarianceUnder;
            }
            else if (IsOverRun)
            {
                QtyVarianceGroup = QuantityVarianceOver;
            }
            else
            {
                QtyVarianceGroup = QuantityVarianceEven;
            }

            // A zero pay quantity gives 0% instead of dividing by zero.
            if (IsZero(OriginalPayQuantity.Value))
            {
                QtyVariancePercentage = 0;
            }
            else
            {
                QtyVariancePercentage = QtyVariance / OriginalPayQuantity * 100;
            }
        }

        #endregion

        private bool CanChangePriceContributingColumns
        {
            get
            {
                // Price-contributing columns may change while no original budget is established,
                // while there is no current budget, or while the item is owned by a contract
                // change with no approved changes.
                return !mJob.IsOriginalBudgetEstablished || !HasCurrentBudget || (!HasApprovedContractChanges && IsOwnedByContractChange);
            }
        }

        public override bool IsColumnReadOnly(string columnName, InputSource inputSource)
        {
            // With a budget in place, only columns the factory allows, plus the competitor
            // columns, stay editable.
            if (!CanChangePriceContributingColumns)
            {
                if (!((PayItemFactory)mFactory).IsColumnNameEditableWhenBudgetExists(columnName) &&
                    !IsCompetitorPayItemColumn(columnName))
                {
                    return true;
                }
            }

            // Columns hidden on parent rows are also read-only there.
            if (HasChildren && !IsColumnVisibleForSuperior(columnName))
                return true;

            // A price lock or children freeze price, total, margin, both quantities and precision.
            if (PriceLocked || HasChildren)
            {
                // can't allow setting numbers that will contradict the price
                if (columnName == "UnitPrice" || columnName == "TotalPrice" || columnName == "Margin" ||
                    columnName == "OriginalPayQuantity" || columnName == "OriginalForecastQuantity" || columnName == "RoundingPrecision")
                {
                    return true;
                }
            }

            // A quantity lock freezes only the two quantities.
            if (QuantityLocked)
            {
                if (columnName == "OriginalPayQuantity" || columnName == "OriginalForecastQuantity")
                {
                    return true;
                }
            }

            // The subtotal description can be edited only when the item is a subtotal.
            if (columnName == "ProposalSubtotalDescription" && !ProposalSubtotal)
                return true;

            return base.IsColumnReadOnly(columnName, inputSource);
        }

        public override bool IsOkToAskWhenChangingUnitOfMeasure
        {
            // The user is asked about unit or currency changes only when a non-zero price would be
            // affected.
            get { return !IsZero(UnitPrice); }
        }

        public override bool IsOkToAskWhenChangingCurrency
        {
            get { return !IsZero(UnitPrice); }
        }

        protected override bool IsConvertCurrencyValueRequiredInternal(ColumnInfo info, BusinessObject currencyProvider)
        {
            // Only these four columns hold money amounts that must be converted on a currency
            // change.
            return info.mColumnName == "TotalPrice" || info.mColumnName == "UnitPrice" ||
                info.mColumnName == "AlertPriceMin" || info.mColumnName == "AlertPriceMax";
        }

        protected override void PostConvertCurrencyDependentColumnValues(BusinessObject currencyProvider)
        {
            // Re-applies the converted price so it is rounded again and the total is recomputed.
            UnitPrice = UnitPrice;
        }

        public bool HasOriginalBudget
        {
            get { return BudgetItem != null && BudgetItem.IsOriginal; }
        }

        public bool HasCurrentBudget
        {
            // A current budget exists once there is an original budget or any recorded change.
            get { return BudgetItem != null && (BudgetItem.IsOriginal || BudgetItem.HasChangesRecorded); }
        }

        public bool IsOwnedByContractChange
        {
            get { return BudgetItem != null && BudgetItem.IsPayItemOwnedByContractChange; }
        }

        public bool HasApprovedContractChanges
        {
            get
            {
                if (BudgetItem != null)
                    return BudgetItem.Details.Any(d => d.IsApproved);

                return false;
            }
        }

        public bool HasRejectedContractChanges
        {
            get
            {
                if (BudgetItem != null)
                    return BudgetItem.Details.Any(d => d.IsRejected);

                return false;
            }
        }

        /// <summary>
        /// The re-entry guard for UpdatePrices.
        /// </summary>
        private bool mUpdatePricesMode;
        /// <summary>
        /// While this is set, SetAlternateScenarioPrice returns at once, so restoring a scenario
        /// price does not write it back.
        /// </summary>
        private bool mIsRestoringScenarioPrice;

        /// <summary>
        /// A cached budget item, checked against BudgetItemUID on each read.
        /// </summary>
        private PayItemBudgetItem mBudgetItem;

        public PayItemBudgetItem BudgetItem
        {
            get
            {
                // The item is fetched again when nothing is cached or the cached UID differs from
                // the column. A deleted budget item is dropped and returns null.
                if (mBudgetItem == null || !mBudgetItem.UID.Equals(BudgetItemUID))
                    mBudgetItem = PayItemBudgetItemFactory.GetFactory().GetBudgetItem(mJob, this);

                if (mBudgetItem != null && mBudgetItem.IsDeleted)
                    mBudgetItem = null;

                return mBudgetItem;
            }
            set
            {
                // Clears the cache so the next read fetches the item for the new UID.
                mBudgetItem = null;
                BudgetItemUID = value != null ? value.UID : Guid.Empty;
            }
        }

        [DatabaseColumn("BudgetItemUID", SqlDbType.UniqueIdentifier, 16, IsDatabaseColumn = false, FactoryName = "TalvoNix.PayItemServices.Budget.PayItemBudgetItemFactory", IsOwner = true)]
        public Guid BudgetItemUID
        {
            get { return GetColumnGuid("BudgetItemUID"); }
            set { SetColumnValueDirect("BudgetItemUID", value); }
        }

        [DatabaseColumn("OriginalBudgetQuantity", SqlDbType.Float, 8, HumanReadableIndex = 2000, IsDatabaseColumn = false, IsReadOnly = true,
                        DecimalPrecision = DecimalPrecision.Two, IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("OriginalBudgetQuantity", ViewDependency.UnitOfMeasure)]
        public Quantity OriginalBudgetQuantity
        {
            get { return HasOriginalBudget ? BudgetItem.OriginalQuantity : ZeroQuantityObject; }
        }

        [DatabaseColumn("OriginalBudgetUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 2000.10f, IsDatabaseColumn = false, IsReadOnly = true,
                        DisplayColumnName = "UnitOfMeasureUID", FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", IsDisplayedInLookUpEdit = false)]
        public Guid OriginalBudgetUnitOfMeasureUID
        {
            // Falls back to the pay item's own unit when there is no original budget.
            get { return HasOriginalBudget ? BudgetItem.UnitOfMeasureUID : UnitOfMeasureUID; }
        }

        [DatabaseColumn("OriginalBudgetTotalPrice", SqlDbType.Float, 8, HumanReadableIndex = 2000.4f, IsDatabaseColumn = false, IsReadOnly = true,
                        DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true, IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("OriginalBudgetTotalPrice", ViewDependency.Currency)]
        public double OriginalBudgetTotalPrice
        {
            get { return HasOriginalBudget ? BudgetItem.OriginalTotalPrice : 0.0; }
        }

        [DatabaseColumn("OriginalBudgetCurrencyUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 2000.5f, IsDatabaseColumn = false, IsReadOnly = true,
                        DisplayColumnName = "CurrencyUID", FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", IsDisplayedInLookUpEdit = false)]
        public Guid OriginalBudgetCurrencyUID
        {
            get { return CurrencyUID; }
        }

        [DatabaseColumn("CurrentBudgetQuantity", SqlDbType.Float, 8, HumanReadableIndex = 2000.6f, IsDatabaseColumn = false, IsReadOnly = true,
                        DecimalPrecision = DecimalPrecision.Two, IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("CurrentBudgetQuantity", ViewDependency.UnitOfMeasure)]
        public Quantity CurrentBudgetQuantity
        {
            get { return BudgetItem != null ? BudgetItem.CurrentQuantity : ZeroQuantityObject; }
        }

        [DatabaseColumn("CurrentBudgetUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 2000.7f, IsDatabaseColumn = false, IsReadOnly = true,
                        DisplayColumnName = "UnitOfMeasureUID", FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory", IsDisplayedInLookUpEdit = false)]
        public Guid CurrentBudgetUnitOfMeasureUID
        {
            get { return UnitOfMeasureUID; }
        }

        [DatabaseColumn("CurrentBudgetTotalPrice", SqlDbType.Float, 8, HumanReadableIndex = 2000.10f, IsDatabaseColumn = false, IsReadOnly = true,
                        DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}", IsCustomSummary = true, IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("CurrentBudgetTotalPrice", ViewDependency.Currency)]
        public double CurrentBudgetTotalPrice
        {
            get { return BudgetItem?.CurrentTotalPrice ?? 0.0; }
        }

        [DatabaseColumn("CurrentBudgetCurrencyUID", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = 2000.11f, IsDatabaseColumn = false, IsReadOnly = true,
                        DisplayColumnName = "CurrencyUID", FactoryName = "TalvoNix.UnitConversionServices.CurrencyFactory", IsDisplayedInLookUpEdit = false)]
        public Guid CurrentBudgetCurrencyUID
        {
            get { return CurrencyUID; }
        }

        public void OnBudgetUpdated(bool original, bool current)
        {
            // Re-announces only the budget columns for the requested parts.
            if (original || current)
            {
                if (original)
                {
                    OnBusinessObjectUpdated("OriginalBudgetQuantity", OriginalBudgetQuantity);
                    OnBusinessObjectUpdated("OriginalBudgetTotalPrice", OriginalBudgetTotalPrice);
                }

                if (current)
                {
                    OnBusinessObjectUpdated("CurrentBudgetQuantity", CurrentBudgetQuantity);
                    OnBusinessObjectUpdated("CurrentBudgetTotalPrice", CurrentBudgetTotalPrice);
                }
            }
        }

        [DatabaseColumn("AlternateUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.PayItemServices.Alternates.AlternateFactory", IsNullAllowed = false, HumanReadableIndex = 3005, IsDisplayedInLookUpEdit = false)]
        public Guid AlternateUID
        {
            get { return GetColumnGuid("AlternateUID"); }
            set
            {
                // A changed alternate re-derives suspension, which depends on whether the
                // alternate is active.
                if (SetColumnValueDirect("AlternateUID", value))
                {
                    SetAlternateStatusDirty();
                }
            }
        }

        [DatabaseColumn("AlternateDescription", SqlDbType.NVarChar, 1000, IsReadOnly = true, IsDatabaseColumn = false, HumanReadableIndex = 3006, IsDisplayedInLookUpEdit = false, UseMemoEditor = false)]
        public string AlternateDescription
        {
            get
            {
                Alternate alternate = Alternate;
                return alternate?.Description;
            }
        }

        [DatabaseColumn("IsOverriddenByAlternate", SqlDbType.Bit, 1, IsReadOnly = true, IsDatabaseColumn = false, HumanReadableIndex = 3007, IsDisplayedInLookUpEdit = false)]
        public bool IsOverriddenByAlternate
        {
            // Overridden when any override record for this item has an active alternate.
            get { return AlternateOverridePayItemFactory.GetFactory().GetAlternateOverrideItems(this).Any(x => x.Alternate.IsActive); }
        }

        public bool IsAlternateOverride
        {
            get
            {
                Guid uid = AlternateUID;
                // True when this item's alternate is used by any override cost item or override
                // pay item record. An empty alternate UID gives false.
                return !Guid.Empty.Equals(uid) && (AlternateOverrideCostItemFactory.GetFactory().GetBusinessObjectsCount(mJob, "AlternateUID", uid) > 0 ||
                       AlternateOverridePayItemFactory.GetFactory().GetBusinessObjectsCount(mJob, "AlternateUID", uid) > 0);
            }
        }

        public Alternate Alternate
        {
            get { return AlternateFactory.GetFactory().GetAlternate(mJob, AlternateUID); }
            set { AlternateUID = value.UID; }
        }

        public void SetAlternateStatusDirty()
        {
            // Alternate status changes are handled by re-deriving suspension.
            SetIsSuspendedDirty();
        }

        #region AlternateScenarioItem
        /// <summary>
        /// The prefix matches both the unit and total price scenario columns. Example: index 3
        /// gives "_AlternateScenarioTotalPrice@3".
        /// </summary>
        private static readonly string AlternateScenarioPriceColumnPrefix = "_AlternateScenario";
        private static readonly string AlternateScenarioPriceColumnFormatStringUnit = "_AlternateScenarioUnitPrice@{0}";
        private static readonly string AlternateScenarioPriceColumnFormatStringTotal = "_AlternateScenarioTotalPrice@{0}";

        public static string GetAlternateScenarioTotalPriceColumnName(int index)
        {
            return string.Format(AlternateScenarioPriceColumnFormatStringTotal, index);
        }

        public static string GetAlternateScenarioUnitPriceColumnName(int index)
        {
            return string.Format(AlternateScenarioPriceColumnFormatStringUnit, index);
        }

        public static bool IsAlternateScenarioPriceColumn(string columnName)
        {
            return columnName.StartsWith(AlternateScenarioPriceColumnPrefix);
        }

        public static AlternateScenario GetAlternateScenarioFromColumnIndex(Job job, int index)
        {
            AlternateScenario scenario = null;

            // The column index is a position in the list of priced scenarios. A missing list or an
            // index past its end gives null.
            var list = AlternateScenarioFactory.GetFactory().GetPricedAlternateScenarios(job);

            if (list != null && index < list.Count)
                scenario = list[index];

            return scenario;
        }

        private AlternateScenarioPayItem GetAlternateScenarioPayItemFromColumnIndex(int index)
        {
            AlternateScenario scenario = GetAlternateScenarioFromColumnIndex(mJob, index);

            // Returns null when there is no scenario for this column.
            if (scenario != null)
                return AlternateScenarioPayItemFactory.GetFactory().GetAlternateScenarioPayItem(mJob, scenario, this);

            return null;
        }

        private AlternateScenarioPayItem GetBaseScenarioPayItem()
        {
            return AlternateScenarioPayItemFactory.GetFactory().GetBaseScenarioPayItem(mJob, this);
        }

        [DatabaseColumn("_AlternateScenarioTotalPrice@", SqlDbType.Float, 8, IsDatabaseColumn = false, NumberOfIndices = MaxNumberOfAlternatesToCompare, IsReadOnly = true,
                        HumanReadableIndex = 8.102f, IsDisplayedInLookUpEdit = false,
                        DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}")]
        [ViewDependentColumn("_AlternateScenarioTotalPrice@", ViewDependency.Currency, NumberOfIndices = MaxNumberOfAlternatesToCompare)]
        public double GetAlternateScenarioTotalPrice(int index)
        {
            // Falls back to the base scenario row when there is no scenario for the column or no
            // row for this item in it.
            var sli = GetAlternateScenarioPayItemFromColumnIndex(index) ?? GetBaseScenarioPayItem();

            if (sli != null)
                return sli.TotalPrice;

            return 0;
        }

        [DatabaseColumn("_AlternateScenarioUnitPrice@", SqlDbType.Float, 8, IsDatabaseColumn = false, NumberOfIndices = MaxNumberOfAlternatesToCompare, IsReadOnly = true,
                        HumanReadableIndex = 8.101f, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("_AlternateScenarioUnitPrice@", ViewDependency.Unit, IsUnitValue = true, NumberOfIndices = MaxNumberOfAlternatesToCompare)]
        public UnitQuantity GetAlternateScenarioUnitPrice(int index)
        {
            var sli = GetAlternateScenarioPayItemFromColumnIndex(index) ?? GetBaseScenarioPayItem();

            double total = sli?.TotalPrice ?? 0;

            // The scenario total divided by the pay quantity. GetGoodValue handles a zero
            // quantity.
            return GetGoodValue(total / OriginalPayQuantity);
        }

        internal void SetAlternateScenarioPrice()
        {
            // Skipped while RestoreAlternateScenarioPrice is pushing a stored price back into
            // TotalPrice.
            if (mIsRestoringScenarioPrice)
                return;

            AlternateScenarioPayItem aspi = AlternateScenarioPayItemFactory.GetFactory().GetActiveScenarioPayItem(mJob, this);

            // Creates the active scenario row if it is missing.
            if (aspi == null)
                aspi = AlternateScenarioPayItemFactory.GetFactory().GetOrCreateActiveScenarioPayItem(mJob, this);

            // Writes only when the totals differ by more than 1e-08, to avoid needless updates.
            if (aspi != null && Math.Abs(aspi.TotalPrice - TotalPrice) > 1e-08)
                aspi.TotalPrice = TotalPrice;
        }

        internal void RestoreAlternateScenarioPrice()
        {
            // The price comes from the active scenario row when there is one, otherwise from the
            // base scenario row, otherwise 0.
            double totalPrice = GetBaseScenarioPayItem()?.TotalPrice ?? 0;

            AlternateScenarioPayItem activeScenarioPayItem = AlternateScenarioPayItemFactory.GetFactory().GetActiveScenarioPayItem(mJob, this);

            if (activeScenarioPayItem != null)
                totalPrice = activeScenarioPayItem.TotalPrice;

            if (Math.Abs(totalPrice - TotalPrice) > 1e-08)
            {
                // The flag makes the UpdatePrices run triggered by the TotalPrice setter leave the
                // scenario row alone.
                mIsRestoringScenarioPrice = true;
                TotalPrice = totalPrice;
                mIsRestoringScenarioPrice = false;
            }
        }
        #endregion

        #region CompetitorPayItem
        /// <summary>
        /// Example: index 2 gives "_CompetitorPayItemVariance@2". The prefix matches all three
        /// indexed competitor columns.
        /// </summary>
        private static readonly string CompetitorPayItemColumnPrefix = "_CompetitorPayItem";
        private static readonly string CompetitorPayItemColumnFormatStringUnit = "_CompetitorPayItemUnitPrice@{0}";
        private static readonly string CompetitorPayItemColumnFormatStringTotal = "_CompetitorPayItemTotalPrice@{0}";
        private static readonly string CompetitorPayItemColumnFormatStringVariance = "_CompetitorPayItemVariance@{0}";

        private HashSet<string> mCompetitorPayItemColumns = new HashSet<string>
                                                              {
                                                                  "CompetitorPayItemUnitPrice",
                                                                  "CompetitorPayItemTotalPrice"
                                                              };

        public static bool IsCompetitorPayItemColumn(string columnName)
        {
            return columnName.StartsWith(CompetitorPayItemColumnPrefix);
        }
        public static string GetCompetitorPayItemTotalPriceColumnName(int index)
        {
            return string.Format(CompetitorPayItemColumnFormatStringTotal, index);
        }
        public static string GetCompetitorPayItemUnitPriceColumnName(int index)
        {
            return string.Format(CompetitorPayItemColumnFormatStringUnit, index);
        }
        public static string GetCompetitorPayItemVarianceColumnName(int index)
        {
            return string.Format(CompetitorPayItemColumnFormatStringVariance, index);
        }

        private CompetitorPayItem CreateNewCompetitorPayItem(int competitorIndex)
        {
            ArrayList competitors = CompetitorFactory.GetFactory().GetBusinessObjects(mJob);
            // An item is created only for an index that maps to an existing competitor. Otherwise
            // null is returned.
            if (competitorIndex < competitors.Count)
            {
                return CompetitorPayItemFactory.GetFactory().CreateCompetitorPayItem(mJob, this, ((Competitor)competitors[competitorIndex]));
            }
            return null;
        }


        private CompetitorPayItem GetCompetitorPayItemFromColumnIndex(Job job, int index)
        {
            Competitor competitor = null;
            // The column index is a position in the job's competitor list. An index past the end
            // gives null.
            ArrayList competitors = CompetitorFactory.GetFactory().GetBusinessObjects(job);
            if (competitors != null && index < competitors.Count)
                competitor = (Competitor)competitors[index];

            if (competitor != null)
                return CompetitorPayItemFactory.GetFactory().GetCompetitorPayItem(job, this, competitor);

            return null;
        }

        [DatabaseColumn("_CompetitorPayItemUnitPrice@", SqlDbType.Float, 8, IsDatabaseColumn = false, NumberOfIndices = MaxNumberOfCompetitors, HumanReadableIndex = 9.101f, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn("_CompetitorPayItemUnitPrice@", ViewDependency.Unit, IsUnitValue = true, NumberOfIndices = MaxNumberOfCompetitors)]
        public UnitQuantity GetCompetitorPayItemUnitPrice(int index)
        {
            CompetitorPayItem cpi = GetCompetitorPayItemFromColumnIndex(mJob, index);

            if (cpi != null)
            {
                // Multiplying and then dividing by the pay quantity returns the competitor's unit
                // price. Example: 12.5 × 4 / 4 = 12.5. With a zero quantity, GetGoodValue handles
                // the 0/0 result.
                return mFactory.GetGoodValue(cpi.UnitPrice*OriginalPayQuantity / OriginalPayQuantity);
            }
            return UnitQuantity.Zero;
        }
        public void SetCompetitorPayItemUnitPrice(int index, UnitQuantity unitPrice)
        {
            CompetitorPayItem cpi = GetCompetitorPayItemFromColumnIndex(mJob, index);
            // Creates the competitor pay item when missing, if the competitor exists.
            if (cpi == null)
                cpi = CreateNewCompetitorPayItem(index);

            if (cpi != null)
            {
                // Rounds to this pay item's precision, recalculates that competitor's bid, and
                // then re-announces the column with the unrounded value that was passed in.
                cpi.UnitPrice = ((PayItemFactory)mFactory).Round(unitPrice, RoundingPrecision);
                RecalcCompetitorBidAmount(index, cpi.CompetitorUID);
                OnBusinessObjectUpdated(string.Format("_CompetitorPayItemUnitPrice@{0}", index), unitPrice);
            }
        }

        [DatabaseColumn("_CompetitorPayItemTotalPrice@", SqlDbType.Float, 8, IsDatabaseColumn = false, NumberOfIndices = MaxNumberOfCompetitors, HumanReadableIndex = 9.102f,
                        IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}")]
        [ViewDependentColumn("_CompetitorPayItemTotalPrice@", ViewDependency.Currency, NumberOfIndices = MaxNumberOfCompetitors)]
        public double GetCompetitorPayItemTotalPrice(int index)
        {
            CompetitorPayItem cpi = GetCompetitorPayItemFromColumnIndex(mJob, index);
            if (cpi != null)
            {
                // The competitor's unit price times this item's pay quantity.
                return cpi.UnitPrice * OriginalPayQuantity;
            }
            return 0;
        }
        public void SetCompetitorPayItemTotalPrice(int index, double totalPrice)
        {
            CompetitorPayItem cpi = GetCompetitorPayItemFromColumnIndex(mJob, index);
            if (cpi == null)
                cpi = CreateNewCompetitorPayItem(index);

            if (cpi != null)
            {
                // Converts the total to a unit price. Example: 1000 over a quantity of 3 gives
                // 333.33… before rounding.
                UnitQuantity unitQuantity = mFactory.GetGoodValue(totalPrice / OriginalPayQuantity);
                cpi.UnitPrice = ((PayItemFactory)mFactory).Round(unitQuantity, RoundingPrecision);
                RecalcCompetitorBidAmount(index, cpi.CompetitorUID);
                OnBusinessObjectUpdated(string.Format("_CompetitorPayItemTotalPrice@{0}", index), totalPrice);
            }
        }

        [DatabaseColumn("_CompetitorPayItemVariance@", SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, NumberOfIndices = MaxNumberOfCompetitors,
                        HumanReadableIndex = 9.103f, IsDisplayedInLookUpEdit = false,
                        DecimalPrecision = DecimalPrecision.Four, FieldFormat = FieldFormat.Percent)]
        [ViewDependentColumn("_CompetitorPayItemVariance@", ViewDependency.None, NumberOfIndices = MaxNumberOfCompetitors)]
        public double GetCompetitorPayItemVariance(int index)
        {
            CompetitorPayItem cpi = GetCompetitorPayItemFromColumnIndex(mJob, index);
            if (cpi != null)
            {
                // The difference from this item's own total, in percent. Example: a competitor
                // total of 1100 against 1000 gives 10. GetGoodValue handles an own total of zero.
                return GetGoodValue((cpi.UnitPrice * OriginalPayQuantity - TotalPrice) / TotalPrice * 100);
            }
            return 0;
        }


        private void RecalcCompetitorBidAmount(int index, Guid competitorUID)
        {
            CompetitorPayItemFactory.GetFactory().CalculateBidAmount(mJob, index, competitorUID);
        }
        #endregion
        public bool IsPending
        {
            // Always false.
            get { return false; }
        }
        public override BusinessObject CloneTo(Job job, bool isMove, out bool cloned, string parentColumnName, BusinessObject newParent)
        {
            var clone = (PayItem)base.CloneTo(job, isMove, out cloned, parentColumnName, newParent);

            // Only real clones are adjusted. A cross-job clone also copies this item's override
            // records.
            if (clone != null && cloned)
            {
                if (job != mJob)
                {
                    AlternateOverridePayItemFactory.GetFactory().CloneOverrideItems(this, clone);
                }

                // The clone writes its price to its active scenario row and re-derives its
                // suspension.
                clone.SetAlternateScenarioPrice();
                clone.SetIsSuspendedDirty();
            }

            return clone;
        }

        public void CopyValuesFrom(IPayItem source)
        {
            // Only PayItemCandidate sources are copied. Any other IPayItem leaves this item
            // unchanged.
            if (source is PayItemCandidate)
            {
                using (new BatchHelper(mJob, mFactory, CostItemFactory.GetFactory()))
                {
                    PayItemID = source.PayItemID;
                    LineID = source.LineID;
                    Description = source.Description;
                    Notes = source.Notes;
                    UnitOfMeasureUID = source.UnitOfMeasureUID;
                    AlternateUnitOfMeasureUID = source.AlternateUnitOfMeasureUID;
                    CurrencyUID = source.CurrencyUID;
                    // The precision is set before the price, so the final UnitPrice assignment
                    // rounds with the copied precision.
                    RoundingPrecision = source.RoundingPrecision;
                    PriceLocked = source.PriceLocked;
                    QuantityLocked = source.QuantityLocked;
                    PaymentMethodUID = source.PaymentMethodUID;
                    // The margin is applied against the current cost and quantity. The UnitPrice
                    // assignment at the end recomputes it through UpdateMargin.
                    Margin = source.Margin;
                    AlertJobMin = source.AlertJobMin;
                    AlertJobMax = source.AlertJobMax;
                    // Zero alert prices use the shared zero object. Other values are wrapped in a
                    // UnitQuantity owned by this item.
                    AlertPriceMin = IsZero(source.AlertPriceMin) ? ZeroUnitQuantityObject : new UnitQuantity(this, source.AlertPriceMin);
                    AlertPriceMax = IsZero(source.AlertPriceMax) ? ZeroUnitQuantityObject : new UnitQuantity(this, source.AlertPriceMax);
                    AccountUID = source.AccountUID;
                    UserTag1UID = source.UserTag1UID;
                    UserTag2UID = source.UserTag2UID;
                    UserTag3UID = source.UserTag3UID;
                    UserTag4UID = source.UserTag4UID;
                    UserTag5UID = source.UserTag5UID;
                    UserTag6UID = source.UserTag6UID;
                    UserTag7UID = source.UserTag7UID;
                    UserTag8UID = source.UserTag8UID;
                    UserTag9UID = source.UserTag9UID;
                    UserTag10UID = source.UserTag10UID;
                    UserDefined1 = source.UserDefined1;
                    UserDefined2 = source.UserDefined2;
                    UserDefined3 = source.UserDefined3;
                    UserDefined4 = source.UserDefined4;
                    UserDefined5 = source.UserDefined5;
                    UserDefined6 = source.UserDefined6;
                    UserDefined7 = source.UserDefined7;
                    UserDefined8 = source.UserDefined8;
                    UserDefined9 = source.UserDefined9;
                    UserDefined10 = source.UserDefined10;
                    ProposalSubtotal = source.ProposalSubtotal;
                    ProposalSubtotalDescription = source.ProposalSubtotalDescription;
                    // The quantities are written directly, so the pay quantity cascade does not
                    // run. The following steps do its work here.
                    SetColumnValueDirect("OriginalPayQuantity", new Quantity(this, source.OriginalPayQuantity));
                    SetColumnValueDirect("OriginalForecastQuantity", new Quantity(this, source.OriginalForecastQuantity));

                    if (mJob.PayItemLocked)
                    {
                        CostItem lockedCostItem = LockedCostItem;
                        if (lockedCostItem != null)
                            lockedCostItem.PayQuantity = new Quantity(lockedCostItem, OriginalPayQuantity);
                    }

                    // A negative forecast leaves the cost item quantities unchanged.
                    if (ValidateOriginalForecastQuantity(OriginalForecastQuantity, null))
                        UpdateCostItemQuantities(true);

                    UpdateQtyVariance();
                    // The price is set last, so its total uses the copied quantity.
                    UnitPrice = new UnitQuantity(this, source.UnitPrice);

                    // A copied item never keeps its forecast linked to its pay quantity.
                    mAreQuantitiesLinked = false;
                }
            }
        }

        public bool HasChildren
        {
            get { return ChildCount > 0; }
        }

        public int ChildCount
        {
            // Counts the pay items whose ParentUID is this item's UID, with a factory query on
            // every call.
            get { return Factory.GetBusinessObjectsCount(mJob, "ParentUID", UID); }
        }
        
        public ArrayList Children
        {
            get { return Factory.GetBusinessObjects(mJob, "ParentUID", UID); }
        }

        public PayItem[] ChildPayItems
        {
            // Children come back in HiddenSort order, which PositionCode keeps up to date.
            get { return Children.Cast<PayItem>().OrderBy(p => p.HiddenSort).ToArray(); }
        }

        [DatabaseColumn("IsLeaf", SqlDbType.Bit, 1, HumanReadableIndex = 3008.5f, IsReadOnly = true, IsDatabaseColumn = false)]
        public bool IsLeaf
        {
            // An item with no children is a leaf. Many price and display rules depend on this.
            get { return !HasChildren; }
        }

        [DatabaseColumn("ParentUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.PayItemServices.PayItemFactory", IsOwner = true)]
        public Guid ParentUID
        {
            get { return GetColumnGuid("ParentUID"); }
            set
            {
                // A new parent can change the inherited suspension, so suspension is re-derived.
                if (SetColumnValueDirect("ParentUID", value))
                {
                    SetIsSuspendedDirty();
                }
            }
        }

        public override BusinessObject Parent
        {
            get { return Factory.GetBusinessObject(mJob, ParentUID); }
        }

        public ICollapsibleItem ParentCollapsibleItem
        {
            get { return Parent as ICollapsibleItem; }
        }

        /// <summary>
        /// An auto-property that starts true.
        /// </summary>
        public bool IsVisible { get; set; } = true;

        public PayItem ParentPayItem
        {
            get { return Parent as PayItem; }
        }

        bool ICollapsibleItem.IsDeleted { get { return IsDeleted; } }

        public int HierarchyLevel
        {
            get
            {
                // Walks up the Parent chain. A top-level item is level 1 and its child is level 2.
                int count = 1;

                BusinessObject temp = Parent;

                while (temp != null)
                {
                    temp = temp.Parent;
                    ++count;
                }

                return count;
            }
        }

        [DatabaseColumn("HiddenSort", SqlDbType.NVarChar, 100)]
        public string HiddenSort
        {
            get { return GetColumnString("HiddenSort"); }
            set { SetColumnValueDirect("HiddenSort", value); }
        }

        [DatabaseColumn("PositionCode", SqlDbType.NVarChar, 100,
                        HumanReadableIndex = 0, IsUnique = true, IsReadOnly = true, Fixed = FixedColumn.Left)]
        public string PositionCode
        {
            get { return GetColumnString("PositionCode"); }
            set
            {
                // A changed position code recomputes HiddenSort, which drives both ChildPayItems
                // order and CompareTo.
                if (SetColumnValueDirect("PositionCode", value))
                {
                    HiddenSort = HiddenSortHelper.GetSortableCode(value);
                }
            }
        }

        public bool CanInsertSubordinate
        {
            get
            {
                // Subordinates can be added only before the original budget is established.
                if (!mJob.IsOriginalBudgetEstablished)
                {
                    // In a locked job, a leaf that has a locked cost item accepts subordinates
                    // only if that cost item has no children and its cost source is detail.
                    if (mJob.PayItemLocked && !HasChildren)
                    {
                        CostItem lockedCostItem = LockedCostItem;

                        if (lockedCostItem != null)
                            return !lockedCostItem.HasChildren && lockedCostItem.CostSource.IsDetail;
                    }

                    return true;
                }

                return false;
            }
        }

        internal bool CanInsertCostItem
        {
            // Cost items attach only to leaf pay items.
            get { return !HasChildren; }
        }

        public override int CompareTo(object obj)
        {
            int result = -1;

            PayItem payItem = obj as PayItem;

            // Orders pay items by HiddenSort. Anything that is not a PayItem compares as smaller,
            // returning -1.
            if (payItem != null)
                result = HiddenSort.CompareTo(payItem.HiddenSort);

            return result;
        }
    }
}
