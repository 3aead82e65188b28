using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.PayItemServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices
{
    public partial class CostItem : BusinessObject, ICostItem, IComparable, IQuoteable, ITrackable,
        ICollapsibleItem, TalvoNix.JobServices.BenchmarkServices.IBenchmarkedObject, TalvoNix.JobServices.BenchmarkServices.IBenchmarkObjectSettings,
        PayItemServices.Alternates.IAlternateItem, IAccountUtilizationCostItem,
        CostItemServices.Parametric.ICostItemAssemblyComponent, CostItemServices.Parametric.ICostItemAssemblyEmploymentComponent,
        TalvoNix.DataFoundationServices.IQuantityRollUpItem
    {
        public void SetQuantityDriverUID(Guid value, bool ignoreRules)
        {
            // The old UID is read before anything changes so it can be written back if the new
            // driver is turned down.
            Guid existing = (Guid) GetColumnValue(mQuantityDriverUIDPropertyName);

            QuantityDriver existingQuantityDriver = QuantityDriverFactory.GetFactory().GetQuantityDriver(mJob, existing);

            //NULL quantity drivers to fully respect new Guid value
            mQuantityDriver = null;

            QuantityDriver newQuantityDriver = QuantityDriverFactory.GetFactory().GetQuantityDriver(mJob, value);

            // ignore rules on EQPROD copy

            bool canHaveQD = ignoreRules || this.CanHaveQuantityDriver(newQuantityDriver);

            //NULL quantity drivers again (since we have used the new QuantityDriverUID) and reset when we use remaining property code
            mQuantityDriver = null;

            if (canHaveQD)
            {
                //----- Setter code before rule enforcement

                SetColumnValueDirect(mQuantityDriverUIDPropertyName, ConvertGuid(value));

                // Pay quantity and costs hang on the driver, so they are recomputed only once the
                // new UID has been stored.
                SetPayQuantity();
                SetCostsDirty();
                base.OnBusinessObjectUpdated(mTakeOffQuantityPropertyName, TakeOffQuantity);
            }
            else
            {
                // When the driver is turned down the old UID is written back with the extra flag,
                // so bound editors show the value that was kept.
                SetColumnValueDirect(mQuantityDriverUIDPropertyName, ConvertGuid(existing), true);
            }

            // Employments are told in both branches, since a rejected edit must still refresh any
            // view that showed the attempted value.
            OnEmploymentsUpdated();
        }

        /// <summary>
        /// The Uid of the Quantity Rollup of the CostItem.
        /// </summary>
        [DatabaseColumn(mQuantityRollUpUIDPropertyName, System.Data.SqlDbType.UniqueIdentifier, 16,
        FactoryName = "TalvoNix.DataFoundationServices.QuantityRollUpFactory",
        HumanReadableIndex = 39.1F, PickRegisterImageName = "Rollup.svg", IsPickSettingColumnValue = true, IsDisplayedInLookUpEdit = false)]
        public System.Guid QuantityRollUpUID
        {
            get
            {
                return base.GetColumnGuid(mQuantityRollUpUIDColumnIndex);
            }
            set
            {
                if (base.SetColumnValueDirect(mQuantityRollUpUIDPropertyName,
                    base.ConvertGuid(value)))
                {
                    //----- Setter code before rule enforcement
                    SetCostsDirty();
                    OnEmploymentsUpdated();
                    //----- Setter code after rule enforcement
                }
            }
        }

        /// <summary>
        /// Gets the Quantity Rollup of the CostItem.
        /// </summary>
        /// <returns>The CostItem's Quantity Rollup.</returns>
        public TalvoNix.DataFoundationServices.QuantityRollUp QuantityRollUp
        {
            get
            {
                return DataFoundationServices.QuantityRollUpFactory.GetFactory().GetQuantityRollUp(mJob, QuantityRollUpUID);
            }
        }

        [DatabaseColumn(mQuantityRollUpDescriptionPropertyName, System.Data.SqlDbType.NVarChar, 300, HumanReadableIndex = 39.11F, IsReadOnly = true, IsDatabaseColumn = false, UseMemoEditor = false, IsDisplayedInLookUpEdit = false)]
        public string QuantityRollUpDescription
        {
            get
            {
                return QuantityRollUp?.Description;
            }
        }

        [DatabaseColumn(mCanBeDeletedPropertyName, System.Data.SqlDbType.Bit, 1)]
        public override bool CanBeDeleted
        {
            get
            {
                bool canBeDeleted = false;

                // On library jobs the stored CanBeDeleted flag is not used; only the listed
                // predefined kinds, non-root assembly components and dependent items can be
                // deleted there.
                if (!mJob.IsLibraryJob) //There is no point to check cost items if it is a library job because alloace and base rates can always be deleted on libraries.
                {
                    // A root assembly component can never be deleted, whatever the stored flag
                    // says.
                    canBeDeleted = this.GetColumnBool(mCanBeDeletedPropertyName) && !IsRootCostItemAssemblyComponent;
                }
                else
                {
                    canBeDeleted = (PredefinedID == (int)(PredefinedItemIds.Quantity)
                        || PredefinedID == (int)(PredefinedItemIds.Loss)
                        || PredefinedID == (int)PredefinedItemIds.MergePreview
                        || (PredefinedID == (int)PredefinedItemIds.AssemblyComponent && !IsRootCostItemAssemblyComponent)
                        || ((CostItemFactory)mFactory).IsCustomDependentCostItem(this) || ((CostItemFactory)mFactory).IsPredefinedDependentCostItem(this) || PredefinedID == (int)PredefinedItemIds.JobSupport || PredefinedID == (int)PredefinedItemIds.ContingencyContributor);
                }

                return canBeDeleted;
            }
        }

        public override bool CanBeDisplayedInRecord
        {
            get
            {
                // The item with WBS code "0" is treated as the root and is never shown as a
                // record.
                return base.CanBeDisplayedInRecord && WbsCode != "0";
            }
        }

        [DatabaseColumn(mScheduleIDPropertyName, System.Data.SqlDbType.NVarChar, 20,
            IsDisplayedInLookUpEdit = false, HumanReadableIndex = 44.06f)]
        public string ScheduleID
        {
            get
            {
                return GetColumnString(mScheduleIDPropertyName);
            }

            set
            {
                if (SetColumnValueDirect(mScheduleIDPropertyName, value))
                {
                    ValidateScheduleID();
                }
            }
        }
        [DatabaseColumn(mIsScheduleWbsByUserPropertyName, System.Data.SqlDbType.Bit, 1,
            HumanReadableIndex = 44.05f, IsDisplayedInLookUpEdit = false,
            DisplayColumnName = mIsScheduleWbsPropertyName,
            EnablingProperty = mIsScheduleTerminalPropertyName)]
        public bool IsScheduleWbsByUser
        {
            get
            {
                return GetColumnBool(mIsScheduleWbsByUserPropertyName);
            }
            set
            {
                if (SetColumnValueDirect(mIsScheduleWbsByUserPropertyName, value))
                {
                    CalcIsScheduleWBS();
                }
            }
        }

        public bool IsScheduleTerminal
        {
            get
            {
                // clix preview merge
                // must check mJob.GetIsScheduleSuspendedItems() here 
                // because scrubbing code syncs IsSuspended with IsScheduleTerminal, so that if ShowSuspendedWBSItems is false,
                // we always treat the scheduling as in a Rolled-up state, becaue all the suspended items are rolled up. 
                // otherwise, we'd the terminals and superiors both having ScheduleID, which is not the behavior when we rolled up

                return IsLeaf || IsScheduleRolledUp || (IsSuspended && mJob.GetIsScheduleSuspendedItems() && GetIsLeaf());
            }
        }
        internal void CalcIsScheduleWBS()
        {
            // An item is a schedule WBS when the user marked it so or when it has terminal
            // children below it; the setter revalidates the schedule ID whenever this changes.
            IsScheduleWBS = IsScheduleWbsByUser || !IsScheduleTerminal;
        }
        [DatabaseColumn(mIsScheduleWbsPropertyName, System.Data.SqlDbType.Bit, 1,
             IsDatabaseColumn = false, IsDisplayedInLookUpEdit = false)]
        public bool IsScheduleWBS
        {
            get
            {
                return GetColumnBool(mIsScheduleWbsPropertyName);
            }
            set
            {
                //---- Setter code before rule enforcement
                if (SetColumnValueDirect(mIsScheduleWbsPropertyName, value) && !mJob.IsLoading)
                {
                    ValidateScheduleID();
                }
                //---- Setter code after rule enforement
            }
        }

        void ValidateScheduleID()
        {
            // just to be safe, we'll create the batch program... the batch program is 
            // used for the purposes of determining whether we should blow away the scheduleID, 
            // as called out by the IsCBSItem condition

            // the concern to blow it away is that when we are creating a new item 
            // we hit the setter code a few times without an actual CBS... this fix 
            // results in the truth that the schedule ID is cleared/requeried until parentage is properly determined
            // during task creation

            using (BatchHelper helper = new BatchHelper(mJob, mFactory))
            {
                // Items that are not CBS items drop their schedule ID, so one assigned while
                // parentage is still unsettled during creation is cleared and requeried later.
                if (IsCBSItem == false)
                {
                    SetColumnValueDirect(mScheduleIDPropertyName, (string)null);
                }
                else if (string.IsNullOrEmpty(ScheduleID) == true)
                {
                    SetColumnValueDirect(mScheduleIDPropertyName, ((CostItemFactory)mFactory).GetNextDefaultScheduleID(mJob, this));
                }
                else
                {
                    bool isSuperior = IsScheduleWBS;
                    // A superior's schedule ID only has to be unique among its siblings, so its
                    // parent validates it; a terminal's must be unique across the job, so the root
                    // item collects it.
                    CostItem parent = isSuperior ? (CostItem)Parent : ((CostItemFactory)mFactory).GetRootCostItem(mJob);
                    if (parent != null) parent.ValidateChildScheduleIDs(this, isSuperior);
                }
            }
        }
        void ValidateChildScheduleIDs(CostItem childToValidate, bool isSuperior)
        {
            int index = -1;
            // Superior and terminal children are queued apart because they are checked against
            // different peer sets: superiors against the WBS children of this item, terminals
            // against every non-WBS item in the job.
            ArrayList children = isSuperior ? mSuperiorChildrenPendingScheduleIdValidation : mTerminalChildrenPendingScheduleIdValidation;
            
            if (children != null)
            {
                index = children.BinarySearch(childToValidate, mFactory.mUidComparer);
            }
            else if (isSuperior)
            {
                children = mSuperiorChildrenPendingScheduleIdValidation = new ArrayList();
            }
            else
            {
                children = mTerminalChildrenPendingScheduleIdValidation = new ArrayList();
            }
            if (index < 0)
            {
                // A miss from BinarySearch returns the bitwise complement of the insertion point,
                // so ~index keeps the pending list sorted by UID and a child queued twice is
                // stored once.
                children.Insert(~index, childToValidate);
            }

            // Only the first child queued starts the check; later children join the pending lists
            // and are handled in the same pass, or when the factory replays the cached ScheduleID
            // state change at the end of a batch.
            if (mIsPendingChildScheduleIdValidation == false)
            {
                mIsPendingChildScheduleIdValidation = true;

                if (mFactory.IsBatchOperationInProgress(mJob))
                {
                    ((CostItemFactory)mFactory).CacheStateChange(this, CostItemFactory.StateChange.ScheduleID);
                }
                else
                {
                    MakeChildScheduleIdsUnique();
                }
            }
        }
        internal void MakeChildScheduleIdsUnique()
        {
            if (mIsPendingChildScheduleIdValidation == true)
            {
                mIsPendingChildScheduleIdValidation = false;

                if (mSuperiorChildrenPendingScheduleIdValidation != null)
                {
                    ArrayList peers = new ArrayList(this.Children);
                    for (int index = 0; index < peers.Count; ++index)
                    {
                        if (((CostItem)peers[index]).IsScheduleWBS == false)
                        {
                            // The index is stepped back after RemoveAt so the element that slid
                            // into this slot is checked on the next pass.
                            peers.RemoveAt(index--);
                        }
                    }
                    MakeChildScheduleIdsUnique(peers, mSuperiorChildrenPendingScheduleIdValidation);
                    mSuperiorChildrenPendingScheduleIdValidation = null;
                }
                if (mTerminalChildrenPendingScheduleIdValidation != null)
                {
                    ArrayList peers = new ArrayList(mFactory.GetBusinessObjects(mJob, mIsScheduleWbsPropertyName, false));
                    MakeChildScheduleIdsUnique(peers, mTerminalChildrenPendingScheduleIdValidation);
                    mTerminalChildrenPendingScheduleIdValidation = null;
                }
            }
        }
        void MakeChildScheduleIdsUnique(ArrayList peers, ArrayList costItemsToValidate)
        {
            // With no pending items, or with only a single peer, there is nothing that could
            // collide, so the sort is skipped.
            if (costItemsToValidate.Count == 0 || peers.Count == 1)
            {
                return;
            }
            if (mScheduleIdComparer == null)
            {
                mScheduleIdComparer = new FastBusinessObjectFieldComparer(mFactory, mScheduleIDPropertyName);
            }
            // Peers are sorted by schedule ID so that any duplicate of a child sits right beside
            // it, which lets a check of the previous and next entries find collisions.
            peers.Sort(mScheduleIdComparer);
            foreach (CostItem child in costItemsToValidate)
            {
                int index = peers.BinarySearch(child, mScheduleIdComparer);
                // The raw BinarySearch hit may land on a peer that has the same schedule ID;
                // FinalizeBinarySearchResults is relied on to settle the search on this child's
                // own entry.
                index = BusinessObjectFactory.FinalizeBinarySearchResults(peers, index, child, mScheduleIdComparer);

                if (index >= 0)
                {
                    CostItem prev = index > 0 ? (CostItem)peers[index - 1] : null;
                    CostItem next = index < (peers.Count - 1) ? (CostItem)peers[index + 1] : null;
                    string scheduleId = child.ScheduleID;
                    bool isScheduleIdUnique = true;

                    // The comparison ignores case, so "A1" and "a1" count as the same schedule ID.
                    if (prev != null && String.Compare(prev.ScheduleID, scheduleId, true) == 0)
                    {
                        isScheduleIdUnique = false;
                    }
                    else if (next != null && String.Compare(next.ScheduleID, scheduleId, true) == 0)
                    {
                        isScheduleIdUnique = false;
                    }
                    if (isScheduleIdUnique == false)
                    {
                        // The child is taken out before it is renamed so that it cannot match
                        // itself while a free suffix is searched for, and it is then put back at
                        // its new sorted position to keep later lookups valid.
                        peers.RemoveAt(index);
                        child.MakeScheduleIdUnique(peers);
                        index = peers.BinarySearch(child, mScheduleIdComparer);

                        // After renaming the child is absent from the list, so the search gives a
                        // complement, and ~index turns it into the insertion point.
                        if (index < 0) index = ~index;

                        peers.Insert(index, child);
                    }
                }
            }
        }

        void MakeScheduleIdUnique(ArrayList sortedPeers)
        {
            string scheduleId = ScheduleID;
            // A null schedule ID is never made unique.
            if (scheduleId == null)
            {
                return;
            }
            //when schedule ID starts with HD, there is no hope of making it unique, so we invoke MakeScheduleID
            if (scheduleId.StartsWith(CostItemFactory.ScheduleIdPrefix))
            {
                SetColumnValueDirect(mScheduleIDPropertyName, ((CostItemFactory)mFactory).GetNextDefaultScheduleID(mJob, this));
                return;
            }
            // The edit stays open for the whole loop so that each suffix tried only writes a
            // tentative value until EndEdit.
            BeginEdit();

            int index = 0;
            System.Text.StringBuilder value = new System.Text.StringBuilder();
            System.Text.StringBuilder uiidSuffix = new System.Text.StringBuilder();

            int scheduleIdAllowedLength = this.mFactory.GetColumnInfo(mScheduleIDPropertyName).Length;

            //need to trunate the existing value before making again unique
            string truncatedValue = scheduleId;
            // The suffix counts up from "-1" until no sorted peer has the same ID. Example with a
            // limit of 20 and ID "ABCDEFGHIJKLMNOPQRST": "-1" needs 2 characters, so the tries are
            // "ABCDEFGHIJKLMNOPQR-1", then "-2" and so on; at "-10" the base is cut again to 17
            // characters.
            do
            {
                ++index;

                uiidSuffix.Remove(0, uiidSuffix.Length);
                uiidSuffix.AppendFormat("-{0}", index);

                // The base text is only ever shortened, and it is cut from the truncated value so
                // that the column length is never exceeded as the suffix grows longer.
                if (truncatedValue.Length + uiidSuffix.Length > scheduleIdAllowedLength)
                {
                    truncatedValue = truncatedValue.Substring(0, scheduleIdAllowedLength - uiidSuffix.Length);
                }

                value.Remove(0, value.Length);
                value.Append(truncatedValue);
                value.Append(uiidSuffix);

                SetColumnValueDirect(mScheduleIDPropertyName, value.ToString());

            } while (sortedPeers.BinarySearch(this, mScheduleIdComparer) > -1);

            EndEdit();
        }
        #region ICostItem Members

        /// <summary>
        /// Gets the excel value.
        /// </summary>
        /// <param name="excelLink">The excel link.</param>
        /// <param name="rawValue">The raw value.</param>
        /// <param name="info">The info.</param>
        /// <returns></returns>
        public override object GetExcelValue(ExcelLink excelLink, string rawValue, ColumnInfo info)
        {
            object value = base.GetExcelValue(excelLink, rawValue, info);

            if (excelLink.Prorate && this.IsExcelProrateAllowed(excelLink.FieldName) && value is double
                && Parent != null)
            {
                // A prorated take-off value from Excel is a per-unit figure and is scaled by the
                // parent's take-off quantity. Example: 0.25 with a parent quantity of 400 gives
                // 100.
                value = ((double)value) * ((CostItem)Parent).TakeOffQuantity.DisplayValue;
            }

            return value;
        }

        /// <summary>
        /// Determines whether [is excel prorate allowed] [the specified field name].
        /// </summary>
        /// <param name="fieldName">Name of the field.</param>
        /// <returns></returns>
        public override bool IsExcelProrateAllowed(string fieldName)
        {
            return fieldName == mTakeOffQuantityPropertyName;
        }

        /// <summary>
        /// Shows the excel link deleted message.
        /// </summary>
        /// <param name="columnName">Name of the column.</param>
        public override void ShowExcelLinkDeletedMessage(string columnName)
        {
            // Assembly employment previews show no message and queue nothing.
            if (IsCostItemAssemblyEmploymentPreview)
            {
                return;
            }

            // During a batch the deleted column names are collected by the factory instead of
            // showing one message per item.
            if (mFactory.IsBatchOperationInProgress(mJob))
            {
                ((CostItemFactory)mFactory).AddDeletedExcelLinkColumnName(this, columnName);
            }
            else
            {
                base.ShowExcelLinkDeletedMessage(columnName);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is job item.
        /// </summary>
        /// <value><c>true</c> if this instance is job item; otherwise, <c>false</c>.</value>
        public bool IsJobItem
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the WBS code.
        /// </summary>
        /// <value>The WBS code.</value>
        [DatabaseColumn(mWbsCodePropertyName, System.Data.SqlDbType.NVarChar, 100,
             HumanReadableIndex = 0.0F, IsDisplayField = true,
             IsUnique = true, IsReadOnly = true, DisplayColumnName = mReadableWbsCodePropertyName)]
        public string WbsCode
        {
            get
            {
                return (string)((object[])mCurrentColumnValues)[mWbsCodeColumnIndex];
            }
            set
            {
                SetWbsCode(value, false, true);
            }
        }

        [DatabaseColumn(mReadableWbsCodePropertyName, System.Data.SqlDbType.NVarChar, 100, IsDatabaseColumn = false)]
        public string ReadableWbsCode
        {
            get
            {
                //need to be 1 for readable
                if (IsJobItem)
                {
                    return JobTotalCbsCode;
                }
                else if (IsMergePreview)
                {
                    return "";
                }
                else if (IsRootCostItemAssemblyComponent || IsRootCostItemAssemblyEmploymentPreview)
                {
                    return "1";
                }
                else if (IsCostItemAssemblyComponent || IsCostItemAssemblyEmploymentPreview)
                {
                    string wbsCode = WbsCode;

                    if (wbsCode != null)
                    {
                        CostItem subAssembly = Parent as CostItem; ;
                        //Locate the highest level sub assembly
                        while (true)
                        {
                            CostItem currentItem = subAssembly.Parent as CostItem; ;
                            if (currentItem == null || currentItem.PredefinedID != PredefinedID)
                                break;
                            subAssembly = currentItem;
                        }

                        string subAssemblyWbsCode = subAssembly?.WbsCode;

                        if (subAssemblyWbsCode != null && wbsCode.Length > subAssemblyWbsCode.Length)
                        {
                            // Example: with sub-assembly code "3.2" and item code "3.2.4" the
                            // readable code is "1.4".
                            return "1" + WbsCode.Substring(subAssemblyWbsCode.Length); //replace root wbs code with '1'
                        }
                    }
                }

                return WbsCode;
            }
        }

        private static CostItem GetParentByChildWbsCode(Job job, string wbsCode)
        {
            CostItem parent = null;

            if (wbsCode != null)
            {
                string parentWbsCode = TalvoNix.CostItemServices.CostItemFactory.GetFactory().GetParentWbsCode(job, wbsCode);

                if (parentWbsCode != null)
                {
                    parent = TalvoNix.CostItemServices.CostItemFactory.GetFactory().GetCostItem(job, parentWbsCode);
                }
            }

            return parent;
        }

        public void SetWbsCode(string newValue, bool recalc, bool validate)
        {
            // When a recalc is asked for, when the item has no parent, or when it would be a
            // second "0" while a root exists, the code is not stored. The parent is instead
            // resolved from the code and set, and the parent assignment is relied on to derive the
            // code.
            if (recalc || Parent == null || (newValue == "0" && ((CostItemFactory)mFactory).GetRootCostItem(mJob) != null))
            {
                CostItem parent = GetParentByChildWbsCode(mJob, newValue);

                // If the resolved parent is this item, nothing is stored at all.
                if (parent != this)
                {
                    Parent = parent;
                    return;
                }
            }
            else
            {
                // The code is written before validation because ValidateWbsCode compares the
                // stored code with the one worked out from the parent and index.
                SetColumnValueDirect(mWbsCodePropertyName, newValue);

                if (validate == false || ValidateWbsCode())
                {
                    // HiddenSort and the child codes follow the new code only when it matches the
                    // item's position; on a mismatch ValidateWbsCode has already reset the parent.
                    HiddenSort = HiddenSortHelper.GetSortableCode(WbsCode);

                    UpdateChildWbsCodes(IsPredefinedOnTop, 0);

                    if (IsCostItemAssemblyComponent && IsRootCostItemAssemblyEmployment)
                    {
                        Parametric.CostItemSubAssembly costItemSubAssembly = GetCostItemAssemblyEmployment()?.GetCostItemSubAssembly();
                        if (costItemSubAssembly != null)
                        {
                            costItemSubAssembly.OnBusinessObjectUpdated(mWbsCodePropertyName, costItemSubAssembly.WbsCode);
                        }
                    }
                }
            }
        }

        private bool ValidateWbsCode()
        {
            bool valid = true;
            CostItem parent = (CostItem)Parent;

            // A missing parent, an index out of range or a code that differs from the one derived
            // from the parent's code and index all count as invalid and trigger a reparent from
            // the code.
            if (parent == null || Index < 0 || Index >= parent.GetIndexedChildCostItems(IsPredefinedOnTop).Count
                || !Object.Equals(GetWbsCode(parent.WbsCode, Index, IsPredefinedOnTop), WbsCode))
            {
                SetWbsCode(WbsCode, true, true);
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Gets or sets the UID.
        /// </summary>
        /// <value>The UID.</value>
        [DatabaseColumn(mUniqueIdentifierPropertyName, System.Data.SqlDbType.UniqueIdentifier, 16,
        IsUnique = true, IsNullAllowed = false)]
        public Guid UniqueIdentifier
        {
            get
            {
                return GetColumnGuid(mUniqueIdentifierPropertyName);
            }
            set
            {
                SetColumnValueDirect(mUniqueIdentifierPropertyName, ConvertGuid(value));
            }
        }

        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>The code.</value>
        [DatabaseColumn(mCodePropertyName, System.Data.SqlDbType.NVarChar, 100, HumanReadableIndex = 1.0F,
        IsAllCaps = true)]
        public string Code
        {
            get
            {
                return GetColumnString(mCodePropertyName);
            }
            set
            {
                SetColumnValueDirect(mCodePropertyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the description.
        /// </summary>
        /// <value>The description.</value>
        [DatabaseColumn(mDescriptionPropertyName, System.Data.SqlDbType.NVarChar, 5000,
        HumanReadableIndex = 2.0F, Fixed = FixedColumn.PrintAndExport, UseMemoEditor = false)]
        public string Description
        {
            get
            {
                return GetColumnString(mDescriptionPropertyName);
            }
            set
            {
                SetColumnValueDirect(mDescriptionPropertyName, value);

                if (IsOwnedByPayItem)
                {
                    //----- Setter code before rule enforcement
                    PayItem.Description = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the hours.
        /// </summary>
        /// <value>The hours.</value>
        [DatabaseColumn(mHoursPropertyName, System.Data.SqlDbType.Float, 8, HumanReadableIndex = 7.0f,
        DecimalPrecision = DecimalPrecision.Hours, SummaryFormat = "{0:n}", IsCustomSummary = true,
        EnablingProperty = mCanHaveHoursPropertyName, IsDisplayedInLookUpEdit = false)]
        public double Hours
        {
            get
            {
                // GetGoodValue is applied on read as well as write, so a stored invalid value
                // never reaches callers.
                return GetGoodValue(GetColumnDouble(mHoursPropertyName));
            }
            set
            {
                SetHours(value);
                //reset production drivers to default Qty because of update from takeoff dialog
                ProductionDriver = (int)ProductionDrivers.TakeoffDriven;
            }
        }

        internal void SetHours(double hours)
        {
            SetHours(hours, CanHaveHours);
        }

        private void SetHours(double hours, bool canHaveHours)
        {
            SetHours(hours, canHaveHours, false);
        }

        private void SetHours(double hours, bool canHaveHours, bool alwaysUpdateEmployments)
        {
            double wrappedHours = GetActualHourlyValue(hours, canHaveHours);

            // The non-short-circuit | is used so the column is always written even when
            // alwaysUpdateEmployments is true; when the item cannot have hours the value is
            // written with the extra flag.
            if (SetColumnValueDirect(mHoursPropertyName, wrappedHours, !canHaveHours) | alwaysUpdateEmployments)
            {
                // Employment work hours and costs are updated inside one employment batch so that
                // each employment does not recalculate on its own.
                using (new BatchHelper(mJob, EmploymentFactory.GetFactory()))
                {
                    //----- Setter code before rule enforcement
                    UpdateEmploymentHours();
                    SetCostsDirty();
                }
                // Plug-day resets and negative duration warnings apply only when the schedule does
                // not use plug days.
                if (SchedulePlugDays == false)
                {
                    ResetPlugDaysOnParentIfNeeded();
                    ShowNegativeDurationScheduleWarningIfNeeded();
                }
            }
        }

        private void UpdateEmploymentHours()
        {
            EmploymentFactory efactory = EmploymentFactory.GetFactory();

            ArrayList emps = efactory.GetBusinessObjects(mJob, mCostItemUIDPropertyName, UID);

            // Only resource employments get their work hours recomputed; other employment kinds
            // are skipped.
            foreach (ResourceEmployment ce in emps.OfType<ResourceEmployment>()) //Allow to update HoursDriven Custom Cost items
            {
                //----- Setter code before rule enforcement : set work hours on employment, too

                // if takeoff qty is changed, must force the recalc hours so that equipment cost drivers can see this
                // also changing throughput can affect pay and work hours

                ce.SetActualWorkHours();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance can have hours.
        /// </summary>
        /// <value><c>true</c> if this instance can have hours; otherwise, <c>false</c>.</value>
        [DatabaseColumn(mCanHaveHoursPropertyName, System.Data.SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool CanHaveHours
        {
            get
            {
                return GetColumnBool(mCanHaveHoursPropertyName);
            }
            set
            {
                SetColumnValueDirect(mCanHaveHoursPropertyName, value);
            }
        }

        /// <summary>
        /// Calculates whether this instance can have hours.
        /// </summary>
        /// <returns></returns>
        public void CalculateCanHaveHours()
        {
            bool canHaveHours = false;

            // Hours are possible only with a nonzero take-off and at least one employment with
            // nonzero quantity whose cost driver is duration based.
            if (TakeOffQuantity.Value != 0)
            {
                ArrayList employments = Employments;
                for (int i = 0; i < employments.Count && !canHaveHours; ++i)
                {
                    Employment employment = (Employment)employments[i];
                    if (employment.Quantity.StoredValue != 0 && employment.CostDriver != null && employment.CostDriver.IsDuration)
                    {
                        canHaveHours = true;
                    }
                }
            }

            CanHaveHours = canHaveHours;
        }

        /// <summary>
        /// Gets the hours quantity.
        /// </summary>
        /// <value>The hours quantity.</value>
        [DatabaseColumn(mHoursQuantityPropertyName, System.Data.SqlDbType.Float, 8,
        HumanReadableIndex = 7.01f, DecimalPrecision = DecimalPrecision.Hours, SummaryFormat = "{0:n}",
        IsCustomSummary = true, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
        public double HoursQuantity
        {
            get
            {
                return GetColumnDouble(mHoursQuantityPropertyName);
            }
            set
            {
                SetColumnValueDirect(mHoursQuantityPropertyName, GetGoodValue(value));
            }
        }

        /// <summary>
        /// Gets the hours summary.
        /// </summary>
        /// <value>The hours summary.</value>
        [DatabaseColumn(mHoursSummaryPropertyName, System.Data.SqlDbType.Float, 8,
        HumanReadableIndex = 7.02f, DecimalPrecision = DecimalPrecision.Hours, SummaryFormat = "{0:n}",
        IsCustomSummary = true, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
        public double HoursSummary
        {
            get
            {
                return GetColumnDouble(mHoursSummaryPropertyName);
            }
            set
            {
                SetColumnValueDirect(mHoursSummaryPropertyName, GetGoodValue(value));
            }
        }

        /// <summary>
        /// Gets the hours factored.
        /// </summary>
        /// <value>The hours factored.</value>
        [DatabaseColumn(mHoursFactoredPropertyName, System.Data.SqlDbType.Float, 8,
        DecimalPrecision = DecimalPrecision.Hours, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
        public double HoursFactored
        {
            get
            {
                return GetColumnDouble(mHoursFactoredPropertyName);
            }
            set
            {
                SetColumnValueDirect(mHoursFactoredPropertyName, GetGoodValue(value));
            }
        }

        /// <summary>
        /// Gets or sets the default work hours.
        /// </summary>
        /// <value>The default work hours.</value>
        [DatabaseColumn(mDefaultWorkHoursPropertyName, System.Data.SqlDbType.Float, 8,
        HumanReadableIndex = 29.0F, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Hours)]
        public double DefaultWorkHours
        {
            get
            {
                return GetColumnDouble(mDefaultWorkHoursPropertyName);
            }
            set
            {
                // The employment list is taken before the set, since the set itself can change
                // which employments count as delta.
                List<Employment> employmentList = Employments.OfType<Employment>().Where(e => !e.IsDelta && e.IsPayRulesFromCostItem).ToList();
                //When we changing the default hours, we need to warn the user about the consequestions. 
                //This has to happen before the property set.
                //Once we have set the default hours, the work hours of the related employment items will be change and this will skip the
                //existing logics to present a warning bubble.We cost item for work hours and pay hours as they are equal by default.
                //Hence in onversion, only DeafaultWorkHours conversion will provide warning bubble. Hence for phase I we will just present DefaultWorkHours(i.e work hours) warning bubble
                if (SetColumnValueDirect(mDefaultWorkHoursPropertyName, value))
                {
                    ShowWorkPayHoursBubbleHelp(isWorkHours: true, value);
                }

                foreach (Employment employment in employmentList)
                {
                    // Equipment count contributors get the new default as pay hours too, so their
                    // pay hours follow work hours.
                    employment.WorkHours = value;
                    if (employment.IsEquipmentCountContributor)
                    {
                        employment.PayHours = value;
                    }
                }

                if (mJob.IsMaintenanceShiftArrangementsCostItem)
                {
                    foreach (var item in ImmediateEmployments)
                    {
                        ((Employment)item).UpdateMaintenanceLaborSetup();
                    }
                }

                UpdateIsDelta();
            }
        }

        /// <summary>
        /// Gets or sets the default pay hours.
        /// </summary>
        /// <value>The default pay hours.</value>
        [DatabaseColumn(mDefaultPayHoursPropertyName, System.Data.SqlDbType.Float, 8,
        HumanReadableIndex = 30.0F, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Hours)]
        public double DefaultPayHours
        {
            get
            {
                return GetColumnDouble(mDefaultPayHoursPropertyName);
            }
            set
            {
                //When we changing the default hours, we need to warn the user about the consequestions. 
                //This has to happen before the property set.
                //Once we have set the default hours, the work hours of the related employment items will be change and this will skip the
                //existing logics to present a warning bubble.We cost item for work hours and pay hours as they are equal by default.
                //Hence in onversion, only DeafaultWorkHours conversion will provide warning bubble. Hence for phase I we will just present DefaultWorkHours(i.e work hours) warning bubble

                //Get only non-delta employments as we need to update all employments with default hours and Delta employments will be handled through conversion
                IEnumerable<Employment> nonDeltaEmployments = GetNonDeltaEmployments();

                if (SetColumnValueDirect(mDefaultPayHoursPropertyName, value))
                {
                    ShowWorkPayHoursBubbleHelp(isWorkHours: false, value);
                }

                // Equipment count contributors are skipped here because their pay hours follow
                // DefaultWorkHours.
                foreach (Employment employment in nonDeltaEmployments.Where(e => !e.IsEquipmentCountContributor))
                {
                    employment.PayHours = value;
                }

                if (mJob.IsMaintenanceShiftArrangementsCostItem)
                {
                    foreach (var item in ImmediateEmployments)
                    {
                        ((Employment)item).UpdateMaintenanceLaborSetup();
                    }
                }

                UpdateIsDelta();
            }
        }

        private void ShowWorkPayHoursBubbleHelp(bool isWorkHours, double value)
        {
            // The bubble only appears on the business object thread, when pay item locked rules
            // are not being enforced and there is no allocation assignment.
            if (BusinessObjectFactory.IsBusinessObjectThread == true && !PayItemFactory.GetFactory().IsEnforcingPayItemLockedJobRules(mJob)
                && CurrentAllocationAssignment == null) //allow dialog for the base rate in assembly to be edited in PC
            {
                mJob.ShowWorkPayHoursBubbleHelp(isWorkHours, value);
            }
        }

        /// <summary>
        /// Gets or sets the default scale1 composite.
        /// </summary>
        /// <value>The default scale1 composite.</value>
        [DatabaseColumn(mDefaultScale1CompositePropertyName, System.Data.SqlDbType.Float, 8,
        HumanReadableIndex = 26.0F, DecimalPrecision = DecimalPrecision.UnitCost,
        FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
        public double DefaultScale1Composite
        {
            get
            {
                return GetColumnDouble(mDefaultScale1CompositePropertyName);
            }
            set
            {
                // Composites 1 to 3 map to wage scale indexes 0 to 2.
                SetWageScale(0, value);
                UpdateIsDelta();
            }
        }

        /// <summary>
        /// Gets or sets the default scale2 composite.
        /// </summary>
        /// <value>The default scale2 composite.</value>
        [DatabaseColumn(mDefaultScale2CompositePropertyName, System.Data.SqlDbType.Float, 8,
        HumanReadableIndex = 27.0F, DecimalPrecision = DecimalPrecision.UnitCost,
        FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
        public double DefaultScale2Composite
        {
            get
            {
                return GetColumnDouble(mDefaultScale2CompositePropertyName);
            }
            set
            {
                SetWageScale(1, value);
                UpdateIsDelta();
            }
        }

        /// <summary>
        /// Gets or sets the default scale3 composite.
        /// </summary>
        /// <value>The default scale3 composite.</value>
        [DatabaseColumn(mDefaultScale3CompositePropertyName, System.Data.SqlDbType.Float, 8,
        HumanReadableIndex = 28.0F, DecimalPrecision = DecimalPrecision.UnitCost,
        FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
        public double DefaultScale3Composite
        {
            get
            {
                return GetColumnDouble(mDefaultScale3CompositePropertyName);
            }
            set
            {
                SetWageScale(2, value);
                UpdateIsDelta();
            }
        }

        /// <summary>
        /// Gets or sets the production driver.
        /// </summary>
        /// <value>The production driver.</value>
        [DatabaseColumn(mProductionDriverPropertyName, System.Data.SqlDbType.Int, 4, IsEnumeration = true)]
        public int ProductionDriver
        {
            get
            {
                return GetColumnInt(mProductionDriverPropertyName);
            }
            set
            {
                SetColumnValueDirect(mProductionDriverPropertyName, value);
            }
        }

        /// <summary>
        /// Gets or sets the last changed.
        /// </summary>
        /// <value>The last changed.</value>
        [DatabaseColumn(mLastChangedPropertyName, System.Data.SqlDbType.DateTime, 8,
        HumanReadableIndex = 40.98F, IsDateDefaultNow = true, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
        public DateTime LastChanged
        {
            get
            {
                return GetColumnDateTime(mLastChangedPropertyName);
            }
            set
            {
                // Stored as UTC; callers should pass a local or UTC time with its Kind set, since
                // an unspecified Kind is treated as local.
                SetColumnValueDirect(mLastChangedPropertyName, value.ToUniversalTime());
            }
        }

        /// <summary>
        /// Gets or sets the last changed by.
        /// </summary>
        /// <value>The last changed by.</value>
        [DatabaseColumn(mLastChangedByPropertyName, System.Data.SqlDbType.NVarChar, 50,
        HumanReadableIndex = 40.99F, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
        public string LastChangedBy
        {
            get
            {
                return GetColumnString(mLastChangedByPropertyName);
            }
            set
            {
                SetColumnValueDirect(mLastChangedByPropertyName, value);
            }
        }

        [DatabaseColumn(mDefaultAccountDescriptionPropertyName, System.Data.SqlDbType.NVarChar, 300, IsDatabaseColumn = false,
            HumanReadableIndex = 34.01F, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
        public string DefaultAccountDescription
        {
            get
            {
                return DefaultAccount?.Description;
            }
        }
        /// <summary>
        /// Gets or sets the default account UID.
        /// </summary>
        /// <value>The default account UID.</value>
        [DatabaseColumn(mDefaultAccountUIDPropertyName, System.Data.SqlDbType.UniqueIdentifier, 16,
            FactoryName = "TalvoNix.DataFoundationServices.AccountFactory",
            PickRegisterImageName = "FoundationSetupData.svg", IsPickSettingColumnValue = true,
            HumanReadableIndex = 34F, IsDisplayedInLookUpEdit = false)]
        public System.Guid DefaultAccountUID
        {
            get
            {
                // This getter would be a good candidate for caching, but we don't have a snappy way to tell if account was deleted in quote options

                return GetColumnGuid(mDefaultAccountUIDPropertyName);
            }
            set
            {
                // The old UID and account are captured before the write so that employments and
                // add-ons still on the old account can be found and the old account can refresh
                // its utilization.
                Guid originalValue = DefaultAccountUID;
                TalvoNix.DataFoundationServices.Account originalAccount = this.DefaultAccount;

                // The cached account is cleared so DefaultAccount reloads for the new UID.
                mDefaultAccount = null;

                using (new BatchHelper(mJob, TalvoNix.DataFoundationServices.AccountFactory.GetFactory(),
                    EmploymentFactory.GetFactory(), CostItemAddOnFactory.GetFactory()))
                {
                    ArrayList deltaEmployments = new ArrayList();

                    //-----Setter code before rule enforcement
                    // If employment was delta condition, reset to default.
                    //Must make copy of employment collection to prevent collection being updated by GetDefaultWorkHoursDelta()
                    //risk is too esoteric and the xds needed regressions - avoid the delta employment copy and 
                    // the switch to skip when this uid & resource uid match
                    foreach (Employment employment in Employments)
                    {
                        // An employment follows the new default if it is not delta or if it was
                        // using the old default account, but not when it already has its
                        // resource's own nonempty account.
                        if (!employment.IsDelta || employment.AccountUID == originalValue)
                        {
                            if (employment.Resource == null || employment.Resource.AccountUID == Guid.Empty || employment.AccountUID != employment.Resource.AccountUID)
                            {
                                deltaEmployments.Add(employment);
                            }
                        }
                    }
                    // The candidates are collected before the column is written, because the write
                    // can change which employments read as delta.
                    SetColumnValueDirect(mDefaultAccountUIDPropertyName, ConvertGuid(value));
                    foreach (Employment employment in deltaEmployments)
                    {
                        employment.AccountUID = value;
                    }
                    if (this is DependentCostItem)
                    {
                        foreach (CostItemAddOn addon in ((DependentCostItem)this).AddOns)
                        {
                            if (addon.AccountUID == originalValue)
                            {
                                addon.AccountUID = value;
                            }
                        }
                    }

                    UpdateIsDelta();

                    if (originalAccount != null)
                    {
                        originalAccount.OnUtilizationUpdated(true, true);
                    }

                    // The account quantity is updated last, after employments and add-ons have
                    // moved to the new account.
                    UpdateAccountQuantity(true);
                }
            }
        }

        /// <summary>
        /// Gets or sets the default account2 UID.
        /// </summary>
        /// <value>The default account2 UID.</value>
        [DatabaseColumn(mDefaultAccount2UIDPropertyName, System.Data.SqlDbType.UniqueIdentifier, 16,
            FactoryName = "TalvoNix.DataFoundationServices.AccountFactory",
            PickRegisterImageName = "FoundationSetupData.svg",
        IsPickSettingColumnValue = true, IsDisplayedInLookUpEdit = false)]
        public System.Guid DefaultAccount2UID
        {
            get
            {
                return GetColumnGuid(mDefaultAccount2UIDPropertyName);
            }
            set
            {
                SetColumnValueDirect(mDefaultAccount2UIDPropertyName, ConvertGuid(value));
            }
        }

        /// <summary>
        /// Gets or sets the default account3 UID.
        /// </summary>
        /// <value>The default account3 UID.</value>
        [DatabaseColumn(mDefaultAccount3UIDPropertyName, System.Data.SqlDbType.UniqueIdentifier, 16,
            FactoryName = "TalvoNix.DataFoundationServices.AccountFactory",
            PickRegisterImageName = "FoundationSetupData.svg",
        IsPickSettingColumnValue = true, IsDisplayedInLookUpEdit = false)]
        public System.Guid DefaultAccount3UID
        {
            get
            {
                return GetColumnGuid(mDefaultAccount3UIDPropertyName);
            }
            set
            {
                SetColumnValueDirect(mDefaultAccount3UIDPropertyName, ConvertGuid(value));
            }
        }

        /// <summary>
        /// Gets or sets the default account.
        /// </summary>
        /// <value>The default account.</value>
        public TalvoNix.DataFoundationServices.Account DefaultAccount
        {
            get
            {
                // The account is reloaded when nothing is cached but a UID is set, or when the
                // cached account no longer matches the UID; an empty UID with no cache gives null.
                if (mDefaultAccount == null && DefaultAccountUID != System.Guid.Empty || mDefaultAccount != null
                    && mDefaultAccount.UID != DefaultAccountUID)
                {
                    mDefaultAccount = TalvoNix.DataFoundationServices.AccountFactory.GetFactory()
                        .GetAccount(mJob, DefaultAccountUID);
                }

                return mDefaultAccount;
            }
            set
            {
                // Assigning null clears the account by storing Guid.Empty.
                if (value == null)
                {
                    DefaultAccountUID = Guid.Empty;
                }
                else
                {
                    DefaultAccountUID = value.UID;
                }
            }
        }
        #endregion
    }
}
