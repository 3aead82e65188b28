/*
 * Declares how hours and duration follow from take-off quantities, and extends CostItem with delta
 * detection against job defaults, navigation through a tree addressed by dotted WBS codes, and the
 * dirty flags behind its cost totals. CalculateIsDelta rebuilds mDeltaFields and mIsDeltaText, and
 * UpdateIsDelta stores its result in IsDelta before cascading to employments. Sibling position is
 * read back from the last segment of WbsCode, and UpdateChildWbsCodes rewrites those codes after
 * sorting the children, deferring while a batch operation is open. Cost changes set flags through
 * SetCostsDirtyCommon and either cache a factory state change or recalculate at once, walking up
 * the parents. CalculateTotalCosts and UpdateTopLevelCategoryCosts then turn cached or immediate
 * costs into totals and per-category columns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TalvoNix.CostItemServices.Parametric;
using TalvoNix.JobServices;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.ResourceServices;

namespace TalvoNix.CostItemServices
{
    #region CostItemHoursAndDurationFromQuantities (enum)

    /// <summary>
    /// Selects how hours and duration are derived from take-off quantities; the members take the
    /// implicit values 0, 1 and 2 in declaration order, so reordering them changes what any stored
    /// numeric value means.
    /// </summary>
    public enum CostItemHoursAndDurationFromQuantities
    {
        /// <summary>
        /// Hours and Duration are calculated individually for each resource from its TakeOffQuantity
        /// </summary>
        // ReSharper disable once UnusedMember.Global
        CalculateForEachResource,
        /// <summary>
        /// Hours and Duration are calculated from the total TakeOffQuantity
        /// </summary>
        CalculateFromTotalTakeOffQuantity,

        Ignore
    }

    #endregion

    public partial class CostItem : BusinessObject, ICostItem, IQuoteable, ITrackable, IComparable, ICollapsibleItem, IBenchmarkedObject, IBenchmarkObjectSettings, IAlternateItem, IAccountUtilizationCostItem, ICostItemAssemblyComponent, ICostItemAssemblyEmploymentComponent, DataFoundationServices.IQuantityRollUpItem
    {
        #region Available Properties

        /// <summary>
        /// Stored read-only bit read through a cached column index; the setter's follow-up work
        /// runs only when SetColumnValueDirect returns true.
        /// </summary>
        [DatabaseColumn("IsLeaf", SqlDbType.Bit, 1, IsDisplayedInLookUpEdit = false, HumanReadableIndex = 100, IsReadOnly = true)]
        public bool IsLeaf
        {
            get { return GetColumnBool(mIsLeafColumnIndex); }
            // Changing leaf status reloads subject items, refreshes the account quantity and
            // recalculates the schedule WBS flag; with a pay item, an item that is no longer a
            // leaf has its revenue percent zeroed before earnings are recalculated.
            set
            {
                if (SetColumnValueDirect("IsLeaf", value))
                {
                    FactoryLoadSubjectItems();
                    UpdateAccountQuantity(false);

                    if (PayItem != null)
                    {
                        if (!IsLeaf)
                            SetRevenuePercent(0, true);

                        PayItem.RequestEarningsCalculation();
                    }

                    CalcIsScheduleWBS();
                }
            }
        }

        /// <summary>
        /// Plain stored bit with no side effects on set, unlike IsLeaf.
        /// </summary>
        [DatabaseColumn("IsDependentSubjectItemLeaf", SqlDbType.Bit, 1)]
        public bool IsDependentSubjectItemLeaf
        {
            get { return GetColumnBool("IsDependentSubjectItemLeaf"); }
            set { SetColumnValueDirect("IsDependentSubjectItemLeaf", value); }
        }

        /// <summary>
        /// Picks the icon by combining the two delta reasons: both flags give the multiple-reasons
        /// icon, only the assembly-employment flag gives the assembly icon, and a plain IsDelta
        /// alone gives null here.
        /// </summary>
        public override Image CustomDeltaIndicator
        {
            get
            {
                if (IsDelta && IsDeltaCostItemAssemblyEmployment)
                    return DeltaMultipleReasonsIndicator;
                else if (IsDeltaCostItemAssemblyEmployment)
                    return DeltaCostItemAssemblyIndicator;
                return null;
            }
        }

        public override bool HasDeltaIndicator
        {
            get { return IsDelta || IsDeltaCostItemAssemblyEmployment; }
        }

        /// <summary>
        /// True only for a non-preview assembly employment whose employment UID differs from its
        /// parent's and whose employment is itself marked delta, so children that share their
        /// parent's employment UID do not report it again; a null parent compares against null.
        /// </summary>
        private bool IsDeltaCostItemAssemblyEmployment
        {
            get
            {
                return
                    IsCostItemAssemblyEmployment &&
                    !IsCostItemAssemblyEmploymentPreview &&
                    CostItemAssemblyEmploymentUID != ((CostItem)Parent)?.CostItemAssemblyEmploymentUID &&
                    GetCostItemAssemblyEmployment()?.IsDelta == true;
            }
        }

        /// <summary>
        /// Stored flag; its value comes from CalculateIsDelta through UpdateIsDelta rather than
        /// being computed on read.
        /// </summary>
        [DatabaseColumn("IsDelta", SqlDbType.Bit, 1, IsDelta = true)]
        public override bool IsDelta
        {
            get { return GetColumnBool("IsDelta"); }
            set { SetColumnValueDirect("IsDelta", value); }
        }

        #region CalculateIsDelta

        /// <summary>
        /// Rebuilds the set of fields that differ from the job's defaults and returns true if any
        /// do. For example, DaysPerPeriod 6 against a job DaysPerWeek of 5 adds "DaysPerPeriod".
        /// Fields that were delta before but no longer are get an update notification so their
        /// display can clear.
        /// </summary>
        public virtual bool CalculateIsDelta()
        {
            // Snapshot is copied before the set is replaced, and left null when there were no
            // earlier delta fields, which skips the notification pass below.
            HashSet<string> oldDeltaFields = mDeltaFields?.Count > 0 ? new HashSet<string>(mDeltaFields) : null;
            mDeltaFields = new HashSet<string>();

            AddIsDelta("DaysPerPeriod", !IsZero(DaysPerPeriod - mJob.DaysPerWeek));
            AddIsDelta("HoursPerShift", !IsZero(HoursPerShift - mJob.WorkHoursPerShift));
            // DefaultWorkHours is compared against the job's WorkHoursPerShift, the same job value
            // HoursPerShift is checked against.
            AddIsDelta("DefaultWorkHours", !IsZero(DefaultWorkHours - mJob.WorkHoursPerShift));
            AddIsDelta("ShiftsPerDay", !IsZero(ShiftsPerDay - mJob.ShiftsPerDay));
            AddIsDelta("DefaultScale1Composite", !IsZero(DefaultScale1Composite - mJob.WageScale1));
            AddIsDelta("DefaultScale2Composite", !IsZero(DefaultScale2Composite - mJob.WageScale2));
            AddIsDelta("DefaultScale3Composite", !IsZero(DefaultScale3Composite - mJob.WageScale3));
            AddIsDelta("DefaultPayHours", !IsZero(DefaultPayHours - mJob.PayHoursPerShift));

            // Builds the tooltip text with one column caption per line; the order follows the hash
            // set's enumeration.
            StringBuilder sb = new StringBuilder();
            foreach (string fieldName in mDeltaFields)
                sb.AppendLine(mFactory.GetColumnInfo(fieldName).CleanCaption);
            mIsDeltaText = sb.ToString();

            if (oldDeltaFields != null)
            {
                // Set difference gives the fields that were delta last time but not now; for
                // example old {DaysPerPeriod, ShiftsPerDay} and new {ShiftsPerDay} yield
                // [DaysPerPeriod].
                List<string> deltaFieldsThatNoLongerExist = oldDeltaFields.Except(mDeltaFields)?.ToList();
                if (deltaFieldsThatNoLongerExist?.Count > 0)
                {
                    // Sorting gives the notifications a stable alphabetical order, and the
                    // BeginEdit/EndEdit pair groups them, with finally ensuring EndEdit runs even
                    // if a notification throws.
                    deltaFieldsThatNoLongerExist.Sort();
                    BeginEdit();
                    try
                    {
                        foreach (string fieldName in deltaFieldsThatNoLongerExist)
                        {
                            OnBusinessObjectUpdated(fieldName, true);
                        }
                    }
                    finally
                    {
                        EndEdit();
                    }
                }
            }
            return mDeltaFields.Count > 0;
        }

        /// <summary>
        /// Depth-first search that stops at the first item with IsDelta set, checking this item
        /// before its descendants.
        /// </summary>
        public bool GetIsDeltaRecursively()
        {
            bool isDelta = IsDelta;
            if (!isDelta)
            {
                ArrayList children = Children;
                // The loop's increment clause does the work: it evaluates child i and advances,
                // and the condition ends the loop as soon as a delta child is found.
                for (int i = 0; i < children.Count && !isDelta; isDelta = ((CostItem)children[i]).GetIsDeltaRecursively(), ++i)
                {
                }
            }
            return isDelta;
        }

        /// <summary>
        /// Only adds; mDeltaFields must already have been replaced by CalculateIsDelta before the
        /// checks run.
        /// </summary>
        protected void AddIsDelta(string fieldName, bool fieldIsDelta)
        {
            if (fieldIsDelta)
                mDeltaFields.Add(fieldName);
        }

        /// <summary>
        /// mIsDeltaText already ends with a line break from AppendLine, so the assembly employment
        /// caption lands on its own line.
        /// </summary>
        public override string GetIsDeltaText()
        {
            string s = mIsDeltaText;

            if (IsDeltaCostItemAssemblyEmployment)
                s += mFactory.GetColumnInfo("CostItemAssemblyEmploymentUID").CleanCaption;

            return s;
        }

        /// <summary>
        /// Returns false for every field until CalculateIsDelta has run at least once and created
        /// the set.
        /// </summary>
        public override bool GetFieldIsDelta(string fieldName)
        {
            return mDeltaFields != null && mDeltaFields.Contains(fieldName);
        }

        /// <summary>
        /// When set, UpdateIsDelta does nothing, neither for this item nor for its employments.
        /// </summary>
        internal bool IgnoreUpdateIsDelta { get; set; }

        /// <summary>
        /// Stores the freshly calculated flag first, then asks each employment to refresh its own
        /// delta state.
        /// </summary>
        public void UpdateIsDelta()
        {
            if (!IgnoreUpdateIsDelta)
            {
                IsDelta = CalculateIsDelta();

                foreach (Employment employment in Employments)
                    employment.UpdateIsDelta();
            }
        }

        #endregion

        #region CostItem Relations

        /// <summary>
        /// The 'previous' sibling CostItem. Returns null if this is the first child CostItem.
        /// </summary>
        public CostItem Previous
        {
            // Uses Index, which is derived from WbsCode, so the result is only correct while
            // WbsCode matches the item's position among Siblings.
            get
            {
                CostItem siblingAbove = null;
                int nextOrd = Index - 1;

                if (nextOrd > -1)
                {
                    // Bounds check guards against an Index beyond the sibling list, for instance
                    // when the codes are stale during a batch.
                    CostItem[] siblings = Siblings;
                    if (nextOrd < siblings.Length)
                        siblingAbove = siblings[nextOrd];
                }
                return siblingAbove;
            }
        }

        /// <summary>
        /// The 'next' sibling CostItem. Returns null if this is the last child CostItem.
        /// </summary>
        public CostItem Next
        {
            get
            {
                CostItem siblingBelow = null;
                // No lower bound check is needed: Index is at least -1, so nextIndex is at least
                // 0.
                CostItem[] siblings = Siblings;
                int nextIndex = Index + 1;

                if (nextIndex < siblings.Length)
                    siblingBelow = siblings[nextIndex];

                return siblingBelow;
            }
        }

        /// <summary>
        /// A collection of the current CostItems siblings, including itself
        /// </summary>
        public CostItem[] Siblings
        {
            get
            {
                // Siblings are the parent's indexed children in the ordering chosen by
                // IsPredefinedOnTop, filtered to CostItem instances; this requires a non-null
                // parent.
                return ((CostItem)Parent).GetIndexedChildCostItems(IsPredefinedOnTop).OfType<CostItem>().ToArray();
            }
        }

        /// <summary>
        /// Copies the tail after this item; with 5 siblings and Index 1 the result has 5 - 1 - 1 =
        /// 3 items taken from positions 2 to 4.
        /// </summary>
        public CostItem[] SiblingsAfterSelf
        {
            get
            {
                CostItem[] siblings = Siblings;
                int idx = Index;

                // The last sibling, or an Index past the end, gives an empty array rather than
                // null.
                if (idx < siblings.Length - 1)
                {
                    CostItem[] siblingsBeneath = new CostItem[siblings.Length - idx - 1];
                    Array.Copy(siblings, idx + 1, siblingsBeneath, 0, siblingsBeneath.Length);
                    return siblingsBeneath;
                }
                else
                    return new CostItem[0];
            }
        }

        /// <summary>
        /// Copies the first Index entries; with Index 3 the result holds positions 0, 1 and 2, and
        /// Index 0 or -1 gives an empty array.
        /// </summary>
        public CostItem[] SiblingsBeforeSelf
        {
            get
            {
                CostItem[] siblings = Siblings;
                int idx = Index;

                if (idx > 0)
                {
                    CostItem[] siblingsAbove = new CostItem[idx];
                    Array.Copy(siblings, 0, siblingsAbove, 0, siblingsAbove.Length);
                    return siblingsAbove;
                }
                else
                    return new CostItem[0];
            }
        }

        /// <summary>
        /// First and Last read ChildCostItems, not the ordered Siblings list, and return null when
        /// there are no children.
        /// </summary>
        public CostItem First
        {
            get
            {
                CostItem firstChild = null;
                if (ChildCostItems.Length > 0)
                    firstChild = ChildCostItems[0];

                return firstChild;
            }
        }

        public CostItem Last
        {
            get
            {
                CostItem lastChild = null;
                int lastIndex = ChildCostItems.Length - 1;
                if (lastIndex > -1)
                    lastChild = ChildCostItems[lastIndex];

                return lastChild;
            }
        }

        /// <summary>
        /// Two distinct codes are on the same leg when one is a dotted prefix of the other. For
        /// example "3.2" and "3.2.1" match, while "3.2" and "3.21" do not because the character
        /// after the prefix is '1', not '.'. Identical codes and a null second code return false.
        /// </summary>
        public static bool IsSameLeg(string wbsCode, string otherWbsCode)
        {
            if (otherWbsCode == null || wbsCode == otherWbsCode)
                return false;

            // A root code "0" shares a leg with any code.
            if (wbsCode == "0" || otherWbsCode == "0")
                return true; // CostCodes can have more than one root node

            if (wbsCode.Length < otherWbsCode.Length)
            {
                if (otherWbsCode[wbsCode.Length] == '.' &&
                    otherWbsCode.Substring(0, wbsCode.Length) == wbsCode)
                {
                    return true;
                }
            }
            else if (wbsCode.Length > otherWbsCode.Length)
            {
                if (wbsCode[otherWbsCode.Length] == '.' &&
                    wbsCode.Substring(0, otherWbsCode.Length) == otherWbsCode)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike the static overload, this treats the item itself as part of its own leg.
        /// </summary>
        public bool IsSameLeg(ITrackable other)
        {
            return other == this || IsAbove(other) || IsBelow(other);
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, a job item is above every other cost item in
        /// the same job regardless of codes; otherwise the other code must extend this code at a
        /// '.' boundary, such as "4.1" under "4".
        /// </summary>
        public bool IsAbove(ITrackable other)
        {
            CostItem otherCostItem = other as CostItem;

            return
                otherCostItem != null
                && otherCostItem != this                 // don't show the same leg for ourselves
                && otherCostItem.mJob == mJob
                && (IsJobItem || otherCostItem.WbsCode.StartsWith(WbsCode)
                && otherCostItem.WbsCode.Length > WbsCode.Length
                && otherCostItem.WbsCode[WbsCode.Length] == '.');
        }

        /// <summary>
        /// Reverses the test, so an item is below another exactly when the other is above it.
        /// </summary>
        public bool IsBelow(ITrackable other)
        {
            return other is CostItem && ((CostItem)other).IsAbove(this);
        }

        /// <summary>
        /// Lazily yields the items of the same job that are ancestors or descendants by
        /// dotted-prefix match, plus this item when includeSelf is set. Items with a null code are
        /// skipped, and a null code on this item yields nothing at all.
        /// </summary>
        public IEnumerable<CostItem> GetSameLeg(IEnumerable<CostItem> costItems, bool includeSelf)
        {
            string wbsCode = WbsCode;

            if (wbsCode != null)
            {
                foreach (CostItem fci in costItems)
                {
                    if (fci != this)
                    {
                        if (fci.mJob != mJob)
                            continue;
                        string fciWbsCode = fci.WbsCode;
                        if (fciWbsCode == null)
                            continue;
                        // Either side being the root "0" counts as the same leg, mirroring the
                        // static IsSameLeg.
                        if (wbsCode == "0" || fciWbsCode == "0")
                            yield return fci; // CostCodes can have more than one root node
                        else if (wbsCode.StartsWith(fciWbsCode) && wbsCode.Length > fciWbsCode.Length && wbsCode[fciWbsCode.Length] == '.')
                            yield return fci;
                        else if (fciWbsCode.StartsWith(wbsCode) && fciWbsCode.Length > wbsCode.Length && fciWbsCode[wbsCode.Length] == '.')
                            yield return fci;
                    }
                    else if (includeSelf)
                        yield return fci;
                }
            }
            yield break;
        }

        /// <summary>
        /// Outside a batch operation this throws; inside one it records a CBSCodeObsolete state
        /// change on the factory instead of renumbering now.
        /// </summary>
        protected void SetChildWbsCodesDirty()
        {
            if (!mFactory.IsBatchOperationInProgress(mJob))
                throw new ApplicationException("CacheUpdateChildWbsCodes must be called from within a batch operation.");

            ((CostItemFactory)mFactory).CacheStateChange(this, CostItemFactory.StateChange.CBSCodeObsolete);
        }

        /// <summary>
        /// Updates the child cost item WBS codes recursively
        /// </summary>
        protected internal void UpdateChildWbsCodes(bool isOnTop, int startIndex)
        {
            // During a batch the renumbering is deferred through the factory cache and this call
            // returns without touching any codes.
            if (mFactory.IsBatchOperationInProgress(mJob))
            {
                SetChildWbsCodesDirty();
                return;
            }

            string parentCode = WbsCode;
            // Renumbering from startIndex leaves earlier children's codes as they are, so callers
            // pass the first position that may have moved.
            ArrayList children = GetIndexedChildCostItems(isOnTop);

            // we use a helper index inside GetScheduledIndex to avoid having to get the index from our wbscode
            mUseHelperIndex = true; // ok to cache Index property
            try
            {
                // Sorting while mUseHelperIndex is set lets comparisons use cached indices; the
                // finally block makes sure the flag is cleared even if the sort throws.
                children.Sort();
            }
            finally
            {
                mUseHelperIndex = false;
            }

            for (int i = startIndex; i < children.Count; ++i)
            {
                int index = i;
                CostItem child = (CostItem)children[i];
                // A child whose code changes gets its new code and records its new position in
                // mTempHelperIndex, while a child whose code is already right has its own children
                // checked recursively, since its subtree may still be out of date.
                string wbsCode = child.GetWbsCode(parentCode, index, isOnTop);
                if (child.WbsCode != wbsCode)
                {
                    child.SetWbsCode(wbsCode, false, false);

                    child.mTempHelperIndex = index;
                }
                else
                {
                    child.UpdateChildWbsCodes(false, 0);
                }
            }
            // Every child's helper index is reset to MaxTempHelperIndex once the pass is done, so
            // no stale position outlives this call.
            foreach (CostItem child in children)
                child.mTempHelperIndex = MaxTempHelperIndex;
        }

        // Handles the specific case for the root cost code "0"
        private string GetWbsCode(string parentCode, int index, bool isOnTop)
        {
            // Codes are the parent code plus a one-based position, so parent "3.2" at index 0
            // gives "3.2.1". Under root "0" without on-top ordering the prefix is dropped, so
            // index 4 gives "5", while the on-top case gives "0.5".
            if (isOnTop || !parentCode.Equals("0"))
                return string.Format("{0}.{1}", parentCode, index + 1);
            else
                return string.Format("{0}", index + 1);
        }

        /// <summary>The index in the array of Siblings</summary>
        public int Index
        {
            // Parses the last dotted segment as a one-based position and subtracts one; "3.2.5"
            // gives 4 and "7" gives 6. An empty or null code, or a segment that is not a number,
            // leaves index at 0 and so gives -1.
            get
            {
                int index = 0;
                try
                {
                    string wbsCode = WbsCode;

                    if (!string.IsNullOrEmpty(wbsCode))
                    {
                        int dotIndex = wbsCode.LastIndexOf('.');
                        if (dotIndex > -1)
                            index = int.Parse(wbsCode.Substring(dotIndex + 1));
                        else
                            index = int.Parse(wbsCode);
                    }
                }
                catch (FormatException) { }

                return index - 1;
            }
        }

        /// <summary>The index in the list of cost items that have IsScheduled set to true</summary>
        public int ScheduledIndex
        {
            // Counts the scheduled children up to and including this one, giving a zero-based
            // position among them; an unscheduled item returns -1. With children [scheduled, not,
            // scheduled(this)] the result is 1.
            get
            {
                int idx = -1;
                if (IsScheduled)
                {
                    foreach (CostItem ci in ((CostItem)Parent).ChildCostItems)
                    {
                        if (ci.IsScheduled)
                            ++idx;

                        if (ci == this)
                            break;
                    }
                }
                return idx;
            }
        }

        public ArrayList ScheduledChildCostItems
        {
            get
            {
                // Works on a copy of Children, so removing entries does not alter the item's own
                // child list; the i-- steps back so the element shifted into slot i is not
                // skipped.
                ArrayList result = new ArrayList(Children);
                for (int i = 0; i < result.Count; i++)
                {
                    if (!((CostItem)result[i]).IsScheduled)
                        result.RemoveAt(i--);
                }
                return result;
            }
        }

        /// <summary>
        /// Both neighbour lookups use ArrayList.BinarySearch, which compares through CostItem's
        /// IComparable, so they rely on the scheduled list being in that comparison order.
        /// </summary>
        public CostItem ScheduledPrevious
        {
            get
            {
                CostItem ci = null;
                if (IsScheduled)
                {
                    ArrayList scheduledCIs = ((CostItem)Parent).ScheduledChildCostItems;
                    int index = scheduledCIs.BinarySearch(this);
                    // Position 0 has no previous item; only positions above 0 return one.
                    if (index > 0)
                        ci = (CostItem)scheduledCIs[index - 1];
                }
                return ci;
            }
        }

        public CostItem ScheduledNext
        {
            get
            {
                CostItem ci = null;
                if (IsScheduled)
                {
                    ArrayList scheduledCIs = ((CostItem)Parent).ScheduledChildCostItems;
                    int index = scheduledCIs.BinarySearch(this);
                    if (index < scheduledCIs.Count - 1)
                        ci = (CostItem)scheduledCIs[index + 1];
                }
                return ci;
            }
        }

        [DatabaseColumn("HasScheduleRelations", SqlDbType.Bit, 1, IsDatabaseColumn = false)]
        public bool HasScheduleRelations
        {
            get
            {
                // Counts the schedule relation components whose CostItemUID equals this item's
                // UID; the column is marked non-database, so it is computed on every read.
                return ScheduleRelationComponentFactory.GetFactory().GetBusinessObjectsCount(mJob, "CostItemUID", UID) > 0;
            }
        }

        // Used as a way to handle a filter condition in a logical filter, but don't save it to the DB.
        [DatabaseColumn("FilterByScheduleRelation", SqlDbType.NVarChar, 100, IsDatabaseColumn = false,
                        HumanReadableIndex = 99999,
                        IsDisplayedInLookUpEdit = false)]
        public string FilterByScheduleRelation
        {
            // Always empty; only the column's presence in the attribute matters for filtering.
            get { return string.Empty; }
        }

        /// <summary>
        /// Items predefined on top show their normal text, while all other items show their WBS
        /// code.
        /// </summary>
        public string ScheduledToString()
        {
            if (IsPredefinedOnTop)
                return ToString();

            return WbsCode;
        }

        #endregion

        #region ICollapsibleItem Members

        /// <summary>
        /// Counts the steps up the Parent chain, so a top item with no parent has level 0 and its
        /// children level 1.
        /// </summary>
        public int Level
        {
            get
            {
                int level = 0;
                BusinessObject parent = Parent;

                while (parent != null)
                {
                    parent = parent.Parent;
                    ++level;
                }

                return level;
            }
        }

        /// <summary>
        /// Assembly components and assembly employment previews show one level shallower than their
        /// real depth.
        /// </summary>
        int ICollapsibleItem.HierarchyLevel => Level - (IsCostItemAssemblyComponent || IsCostItemAssemblyEmploymentPreview ? 1 : 0);

        #endregion

        public static int GetLevel(string wbsCode)
        {
            int level = 0;
            if (!string.IsNullOrEmpty(wbsCode))
            {
                string[] wbsArray = wbsCode.Split('.');
                for (int index = 0; index < wbsArray.Length; ++index)
                {
                    if (wbsArray[index] != "0")
                    {
                        level = wbsArray.Length - index;
                        break;
                    }
                }
            }
            return level;
        }
        #endregion

        #region Private Variables


        #endregion

        #region Costs Calculations (Private)

        /// <summary>
        /// Lazily computed; on the business-object thread it calculates inline, otherwise it queues
        /// the calculation for the job and returns whatever the field holds after the request.
        /// </summary>
        double[] ImmediateUnadjustedCosts
        {
            get
            {
                if (mImmediateUnadjustedCosts == null)
                {
                    if (BusinessObjectRequestProcessor.IsBusinessObjectThread)
                        CalculateImmediateUnadjustedCosts();
                    else
                        BusinessObjectRequestManager.RequestWork(new Job[] { mJob }, this, "CalculateImmediateUnadjustedCosts", null);
                }
                return mImmediateUnadjustedCosts;
            }
        }

        /// <summary>
        /// Allocates the cost array only once and refills it in place on later calls.
        /// </summary>
        protected virtual void CalculateImmediateUnadjustedCosts()
        {
            if (mImmediateUnadjustedCosts == null)
                mImmediateUnadjustedCosts = CostCategoryManager.CreateCostsArray();

            CalculateImmediateUnadjustedCosts(mImmediateUnadjustedCosts, CostSource, true, null);
        }

        private void CalculateImmediateUnadjustedCosts(double[] immediateUnadjustedCosts, CostSource costSource,
            bool updateEmploymentTotalCosts, int[] resourceTypesToExclude)
        {
            // For detail items the array is zeroed and rebuilt from each immediate employment's
            // contribution; for other sources it is only filled when the source is a quote.
            if (costSource.IsDetail)
            {
                Array.Clear(immediateUnadjustedCosts, 0, immediateUnadjustedCosts.Length);

                // With a zero take-off quantity the local reference becomes null, so employments
                // still refresh their totals but add nothing, and the fuel removal below is
                // skipped; the caller's array stays all zeros.
                if (IsTakeOffQuantityZero)
                    immediateUnadjustedCosts = null;

                foreach (Employment employment in ImmediateEmployments)
                    employment.GetCostContribution(immediateUnadjustedCosts, updateEmploymentTotalCosts, false, resourceTypesToExclude);

                if (updateEmploymentTotalCosts)
                    UpdateMaintenanceLaborEmploymentCosts();

                if (immediateUnadjustedCosts != null)
                    RemoveForecastItemFuelCosts(immediateUnadjustedCosts);
            }
            else
            {
                if (costSource.IsQuote)
                    CalculateImmediateQuotedCosts(immediateUnadjustedCosts, costSource);

                foreach (Employment employment in ImmediateEmployments)
                    employment.GetCostContribution(null, updateEmploymentTotalCosts, false, resourceTypesToExclude);

                if (updateEmploymentTotalCosts)
                    UpdateMaintenanceLaborEmploymentCosts();
            }
        }

        /// <summary>
        /// Applies only when the job excludes forecast fuel costs, the item is the predefined
        /// forecast detail item, the job tracks by account and the source is detail. Each equipment
        /// employment whose fuel account is not the default account has its full FuelTotalCost
        /// subtracted from every category listed in FuelCategories.
        /// </summary>
        private void RemoveForecastItemFuelCosts(double[] costs)
        {
            if (mJob.ExcludeForecastItemFuelAccountCost)
            {
                // Check Cost Item is Forecast Item & Job is Tracking By Account & Source is Detail.
                if (PredefinedID == (int)PredefinedItemIds.ForecastDetail
                    && mJob.IsTrackingByAccount
                    && CostSource.IsDetail)
                {
                    var equipmentEmployments = Employments.OfType<ResourceEmployment>()
                        .Where(e => e.Resource is IEquipmentResource && e.GetFuelAccountUID() != DefaultAccountUID);
                    foreach (var equipmentEmployment in equipmentEmployments)
                    {
                        var fuelCost = equipmentEmployment.FuelTotalCost;
                        foreach (var fuelCategoryIndex in equipmentEmployment.FuelCategories)
                        {
                            costs[fuelCategoryIndex] -= fuelCost;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Marks immediate costs dirty and propagates to the parent chain.
        /// </summary>
        public void SetCostsDirty()
        {
            SetCostsDirty(true);
        }

        public void SetCostsDirty(bool updateParent)
        {
            mImmediateUnadjustedCostsAreDirty = true;
            SetCostsDirtyCommon(updateParent);
        }

        /// <summary>
        /// Sets mImmediateCostIsDirty rather than mImmediateUnadjustedCostsAreDirty, then takes the
        /// same shared path and always propagates to the parent.
        /// </summary>
        public void SetImmediateCostDirty()
        {
            mImmediateCostIsDirty = true;
            SetCostsDirtyCommon(true);
        }

        /// <summary>
        /// Nothing is flagged here: disconnected items do nothing, and otherwise the factory
        /// recalculates the job's DBE totals right away.
        /// </summary>
        public void SetDBECostsDirty()
        {
            if (IsDisconnected == false)
            {
                ((CostItemFactory)Factory).CalculateDBETotalCosts(mJob);
            }
        }

        private void SetCostsDirtyCommon(bool updateParent)
        {
            // Changes on the predefined Disconnected item, or on its direct children, do not
            // propagate upward.
            if (updateParent
                && (PredefinedID == (int)PredefinedItemIds.Disconnected
                    || ParentCostItem?.PredefinedID == (int)PredefinedItemIds.Disconnected))
            {
                updateParent = false;
            }

            // Already-dirty items inside a batch skip the work; outside a batch the work runs
            // every time. The batch check keeps repeated changes from re-walking the parent chain.
            if (!mIsCostDirty || !mFactory.IsBatchOperationInProgress(mJob))
            {
                mPayCostsAreDirty = true;
                mIsCostDirty = true;
                mTotalCostsIsDirty = true;

                // While the factory is caching dirty state, the recalculation is recorded for
                // later; otherwise costs and pay costs are recalculated immediately.
                if (((CostItemFactory)mFactory).IsCachingCostsDirty(mJob))
                {
                    ((CostItemFactory)mFactory).CacheStateChange(this, CostItemFactory.StateChange.CostsDirty);
                }
                else
                {
                    CalculateCosts();
                    CalculatePayCosts(true);
                }

                if (updateParent)
                {
                    if (Parent != null)
                        ((CostItem)Parent).SetCostsDirty();
                }
            }
            else if (updateParent && Parent != null && !((CostItem)Parent).mIsCostDirty)
            {
                ((CostItem)Parent).SetCostsDirty();
            }
        }

        #endregion

        #region Production Calculations (Private)

        /// <summary>
        /// Same dirty-flag pattern as SetCostsDirtyCommon: inside a batch the update is cached on
        /// the factory, otherwise UpdateProduction runs now. Only parents whose cost source is
        /// detail are asked to update, so propagation stops at the first non-detail parent.
        /// </summary>
        public void RequestUpdateProduction(bool updateParent)
        {
            if (!mIsUpdateProductionRequested || !mFactory.IsBatchOperationInProgress(mJob))
            {
                mIsUpdateProductionRequested = true;
                // Clearing the pending flag alongside setting the requested flag records that the
                // request has been taken on.
                mIsUpdateProductionPending = false;

                if (mFactory.IsBatchOperationInProgress(mJob))
                {
                    ((CostItemFactory)mFactory).CacheStateChange(this, CostItemFactory.StateChange.UpdateProduction);
                }
                else
                    UpdateProduction();

                if (updateParent)
                {
                    if (Parent != null && ((CostItem)Parent).CostSource.IsDetail)
                        ((CostItem)Parent).RequestUpdateProduction(true);
                }
            }
            else if (updateParent && Parent != null && ((CostItem)Parent).CostSource.IsDetail
                 && !((CostItem)Parent).mIsUpdateProductionRequested)
            {
                ((CostItem)Parent).RequestUpdateProduction(true);
            }
        }

        #endregion

        #region Calculators (Private)

        public void SetCostCalculatorsDirty()
        {
            SetCostCalculatorsDirty(true);
        }

        /// <summary>
        /// Each ancestor's calculator map is locked on its own SyncRoot while its calculators are
        /// flagged dirty, and then this item's own calculators are flagged under its lock.
        /// </summary>
        private void SetCostCalculatorsDirty(bool updateParent)
        {
            if (updateParent)
            {
                for (CostItem parent = (CostItem)Parent; parent != null; parent = (CostItem)parent.Parent)
                {
                    lock (parent.mCostCalculators.SyncRoot)
                    {
                        foreach (CostCalculator calculator in parent.mCostCalculators.Values)
                            calculator.IsDirty = true;
                    }
                }
            }

            lock (mCostCalculators.SyncRoot)
            {
                foreach (CostCalculator calculator in mCostCalculators.Values)
                    calculator.IsDirty = true;
            }
        }

        #endregion

        #region Accumulated Costs

        public double GetTotalCost(CostCategory cat)
        {
            return GetTotalCost(cat.Index);
        }

        /// <summary>
        /// Reads from the uncloned cached array, which is fine for a single-value read.
        /// </summary>
        public double GetTotalCost(int costCategoryIndex)
        {
            return GetTotalCosts(false)[costCategoryIndex];
        }

        /// <summary>
        /// Get the Total costs for this CI in all of the CostCategories.
        /// </summary>
        /// <returns>Full array of CostCategories.MaxNumberOfCategories, containing 
        /// Total Cost values per category.</returns>
        public double[] GetTotalCosts()
        {
            return GetTotalCosts(true);
        }

        /// <summary>
        /// On the business-object thread the totals are recalculated when dirty; on other threads
        /// work is requested only if no totals exist yet, so a dirty but existing array may be
        /// returned as it is. Cloning, the default, keeps callers from changing the cache.
        /// </summary>
        public double[] GetTotalCosts(bool clone)
        {
            if (BusinessObjectRequestProcessor.IsBusinessObjectThread)
                CalculateTotalCosts();
            else if (mTotalCosts == null)
                BusinessObjectRequestManager.RequestLocalWork(null, this, true, "CalculateTotalCosts", null);

            return clone ? (double[])mTotalCosts.Clone() : mTotalCosts;
        }

        /// <summary>
        /// Reuses the cached array, clearing it before recomputing. A zero take-off quantity leaves
        /// all categories at zero.
        /// </summary>
        internal void CalculateTotalCosts()
        {
            if (!mTotalCostsIsDirty)
                return;

            if (mTotalCosts == null)
            {
                mTotalCosts = CostCategoryManager.CreateCostsArray();
            }
            else
                Array.Clear(mTotalCosts, 0, mTotalCosts.Length);

            double[] totalCosts = mTotalCosts;
            if (!IsTakeOffQuantityZero)
            {
                // Detail items without immediate costs sum their summarized children's cached
                // totals directly without recalculating them, so children must have been
                // calculated first; a child with no array yet contributes nothing.
                if (CostSource.IsDetail && !HasImmediateCosts)
                {
                    foreach (CostItem child in ChildCostItemsToSummarize)
                    {
                        if (child.mTotalCosts != null)
                        {
                            for (int i = 0; i < child.mTotalCosts.Length; ++i)
                                totalCosts[i] += child.mTotalCosts[i];
                        }
                    }
                }
                else
                {
                    double[] costs = GetImmediateCosts();

                    if (HasAdjustments)
                    {
                        // Adjustment values are summarized inside a batch spanning both the cost
                        // item and adjustment factories, so the changes they cause are cached
                        // rather than recalculated one by one.
                        using (BatchHelper batch = new BatchHelper(mJob, mFactory, CostItemAdjustmentFactory.GetFactory()))
                        {
                            SummarizeAdjustmentValues(costs);
                        }
                    }

                    double[] amounts = GetAdjustmentAmounts(costs);

                    for (int i = 0; i < MaxNumberOfCategories; ++i)
                    {
                        totalCosts[i] += costs[i];
                        totalCosts[i] += amounts[i];
                    }
                }
            }

            mTotalCostsIsDirty = false;
        }

        /// <summary>
        /// Projects the totals onto the top-level categories, one value per entry of
        /// TopLevelCategoryIndices.
        /// </summary>
        public double[] GetTopLevelTotalCosts()
        {
            return GetTotalCosts(CostCategoryManager.TopLevelCategoryIndices);
        }

        /// <summary>
        /// Picks values by category index into a compact array; with TopLevelCategoryIndices [0, 3,
        /// 5], values at positions 0, 3 and 5 land at positions 0, 1 and 2.
        /// </summary>
        public static double[] GetTopLevelCategoryValues(double[] categoryValues)
        {
            double[] topLevelCategoryValues =
                new double[CostCategoryManager.TopLevelCategoryIndices.Length];
            for (int i = 0; i < CostCategoryManager.TopLevelCategoryIndices.Length; ++i)
            {
                int categoryIndex = CostCategoryManager.TopLevelCategoryIndices[i];
                topLevelCategoryValues[i] = categoryValues[categoryIndex];
            }

            return topLevelCategoryValues;
        }

        /// <summary>
        /// Get the Total costs for this CI in the given CostCategories.
        /// </summary>
        /// <param name="categoryIndices">Array of CostCategoryIndix values, one per CostCategory</param>
        /// <returns>One-dimensional array of Costs, 1 per specified CostCategory.</returns>
        public double[] GetTotalCosts(int[] categoryIndices)
        {
            return GetTotalCosts(categoryIndices, null);
        }

        /// <summary>
        /// Returns one value per requested category. When totals are clean and nothing is excluded
        /// it reads the cache; otherwise it recomputes from the cost source and adds adjustment
        /// amounts.
        /// </summary>
        public double[] GetTotalCosts(int[] categoryIndices, int[] resourceTypesToExclude)
        {
            double[] totalCosts = new double[categoryIndices.Length];
            if (!mTotalCostsIsDirty && ((resourceTypesToExclude == null || resourceTypesToExclude.Length == 0)))
            {
                for (int i = 0; i < totalCosts.Length; ++i)
                {
                    int categoryIndex = categoryIndices[i];
                    totalCosts[i] = mTotalCosts[categoryIndex];
                }
            }
            else
            {
                double[] adjustedCosts = null;
                CostSource costSource = CostSource;

                if (costSource.IsDetail)
                {
                    if (HasImmediateCosts)
                    {
                        adjustedCosts = GetAdjustmentAmounts();

                        // get employment immediate costs grouped
                        double[] costs = null;
                        if (resourceTypesToExclude == null || resourceTypesToExclude.Length == 0 || ImmediateEmployments.Count == 0)
                        {
                            // Without exclusions the shared immediate cost cache is used; with
                            // exclusions a fresh array is filled, passing false so employment
                            // totals are not updated by this partial view.
                            costs = ImmediateUnadjustedCosts;
                        }
                        else
                        {
                            costs = CostCategoryManager.CreateCostsArray();
                            CalculateImmediateUnadjustedCosts(costs, costSource, false, resourceTypesToExclude);
                        }

                        for (int i = 0; i < totalCosts.Length; ++i)
                        {
                            int categoryIndex = categoryIndices[i];
                            totalCosts[i] = costs[categoryIndex];
                        }
                    }
                    else
                    {
                        // add up from child cost items
                        foreach (CostItem child in ChildCostItemsToSummarize)
                        {
                            double[] childCosts = child.GetTotalCosts(categoryIndices, resourceTypesToExclude);

                            for (int i = 0; i < totalCosts.Length; ++i)
                                totalCosts[i] += childCosts[i];
                        }
                    }
                }
                else if (costSource.IsPlug)
                {
                    adjustedCosts = GetAdjustmentAmounts();

                    // Plug values come back already aligned with categoryIndices and are read by
                    // position, while quoted values below are a full category array read by
                    // category index.
                    double[] plugValues = GetPluggedValues(categoryIndices, TakeOffQuantity.StoredValue);
                    if (plugValues != null)
                    {
                        for (int i = 0; i < totalCosts.Length; ++i)
                        {
                            totalCosts[i] = plugValues[i];
                        }
                    }
                }
                else if (costSource.IsQuote)
                {
                    adjustedCosts = GetAdjustmentAmounts();

                    double[] quotedValues = GetQuotedValues(TakeOffQuantity.StoredValue);
                    if (quotedValues != null)
                    {
                        for (int i = 0; i < totalCosts.Length; ++i)
                        {
                            int categoryIndex = categoryIndices[i];
                            totalCosts[i] = quotedValues[categoryIndex];
                        }
                    }
                }

                // Adjustments are full category arrays, so they are read by category index for
                // each requested position.
                if (adjustedCosts != null)
                {
                    for (int i = 0; i < totalCosts.Length; ++i)
                    {
                        int categoryIndex = categoryIndices[i];
                        totalCosts[i] += adjustedCosts[categoryIndex];
                    }
                }
            }

            return totalCosts;
        }

        /// <summary>
        /// Writes each top-level category's total and unit cost, plus adjustment amounts and rates
        /// when present, into columns while events are suppressed. It then writes the labor and
        /// equipment sum and the overall adjustment values with events on.
        /// </summary>
        protected internal void UpdateTopLevelCategoryCosts()
        {
            mSuppressEvents = true;

            double laborEquipmentTotalCost = 0;
            double[] totalCosts = GetTopLevelTotalCosts();

            double[] adjustmentAmount = null;
            double[] adjustmentAmountBilling = null;
            double[] rate = null;
            double[] rateBilling = null;
            double[] adjustmentAmountComponent = null;
            double[] adjustmentAmountBillingComponent = null;
            double[] rateComponent = null;
            double[] rateBillingComponent = null;
            bool haveJobCostAdjustment = false;
            bool haveJobCostAdjustmentBilling = false;

            if (CanHaveAdjustments)
            {
                // Adjustments exist if the total amount is non-zero or leaf adjustment values
                // exist; otherwise the first 10 top-level category percents are scanned, stopping
                // once both kinds are found.
                haveJobCostAdjustment = !IsZero(TotalAdjustmentAmount) || HasLeafAdjustmentValues;
                haveJobCostAdjustmentBilling = !IsZero(TotalAdjustmentAmountBilling) || HasLeafAdjustmentValuesBilling;

                for (int i = 0; i < 10 && !(haveJobCostAdjustment && haveJobCostAdjustmentBilling); ++i)
                {
                    if (!haveJobCostAdjustment && !IsZero(GetTopLevelCategoryAdjustmentPercent(i)))
                        haveJobCostAdjustment = true;

                    if (!haveJobCostAdjustmentBilling && !IsZero(GetTopLevelCategoryAdjustmentPercentBilling(i)))
                        haveJobCostAdjustmentBilling = true;
                }

                if (haveJobCostAdjustment)
                {
                    adjustmentAmount = GetAdjustmentAmounts();
                    rate = GetAdjustmentRates();
                    adjustmentAmountComponent = GetTopLevelCategoryValues(adjustmentAmount);
                    rateComponent = GetTopLevelCategoryValues(rate);
                }

                if (haveJobCostAdjustmentBilling)
                {
                    adjustmentAmountBilling = GetAdjustmentAmountsBilling();
                    rateBilling = GetAdjustmentRatesBilling();
                    adjustmentAmountBillingComponent = GetTopLevelCategoryValues(adjustmentAmountBilling);
                    rateBillingComponent = GetTopLevelCategoryValues(rateBilling);
                }
            }

            for (int i = 0; i < CostCategoryManager.TopLevelCategoryIndices.Length; ++i)
            {
                int categoryIndex = CostCategoryManager.TopLevelCategoryIndices[i];

                // Unit cost is total divided by take-off quantity, stored through Quantity; a
                // total of 1200 over a quantity of 400 gives 3. A zero quantity or zero total
                // gives 0 for both, so there is no division by zero.
                double totalCost = IsTakeOffQuantityZero ? 0 : totalCosts[i];
                double unitCost = totalCost != 0 && !IsTakeOffQuantityZero ? ((Quantity)(totalCost / TakeOffQuantity)).StoredValue : 0;

                if (totalCost != 0)
                {
                    string categoryName = CostCategoryManager.GetCostCategory(categoryIndex).Name;
                    // The labor and equipment total is picked by category name, so renaming those
                    // categories would drop them from the sum.
                    if (categoryName == "Labor"
                        || categoryName == "Owned Equipment"
                        || categoryName == "Rented Equipment")
                    {
                        laborEquipmentTotalCost += totalCost;
                    }
                }

                SetColumnValueDirect(mTopLevelUnitCostNames[i], unitCost);
                SetColumnValueDirect(mTopLevelTotalCostNames[i], totalCost);

                if (haveJobCostAdjustment)
                {
                    SetColumnValueDirect(mTopLevelAdjustmentAmountsNames[i], adjustmentAmountComponent[i]);
                    SetColumnValueDirect(mTopLevelAdjustmentRatesNames[i], rateComponent[i]);
                }

                if (haveJobCostAdjustmentBilling)
                {
                    SetColumnValueDirect(mTopLevelAdjustmentAmountsBillingNames[i], adjustmentAmountBillingComponent[i]);
                    SetColumnValueDirect(mTopLevelAdjustmentRatesBillingNames[i], rateBillingComponent[i]);
                }
            }

            // Events are re-enabled before the summary columns are written, so these writes raise
            // change events while the per-category ones did not; the overall adjustment amount and
            // rate are taken from element 0 of the full arrays.
            mSuppressEvents = false;

            SetColumnValueDirect("LaborEquipmentTotalCost", laborEquipmentTotalCost);
            if (haveJobCostAdjustment)
            {
                SetColumnValueDirect("TotalAdjustmentAmount", adjustmentAmount[0]);
                SetColumnValueDirect("TotalAdjustmentPercent", rate[0]);
            }

            if (haveJobCostAdjustmentBilling)
            {
                SetColumnValueDirect("TotalAdjustmentAmountBilling", adjustmentAmountBilling[0]);
                SetColumnValueDirect("TotalAdjustmentPercentBilling", rateBilling[0]);
            }
        }
        #endregion
    }
}
