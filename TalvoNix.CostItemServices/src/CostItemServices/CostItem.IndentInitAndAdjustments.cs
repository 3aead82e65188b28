using System;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TalvoNix.CommonStrings;
using TalvoNix.CostItemServices.Parametric;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.PayItemServices;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.ResourceServices;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using BindingFlags = System.Reflection.BindingFlags;

namespace TalvoNix.CostItemServices
{
    /// <summary>
    /// Represents a node in the available collection of Cost Items resource
    /// </summary>
    public partial class CostItem : BusinessObject, ICostItem, IQuoteable, ITrackable, IComparable, ICollapsibleItem, IBenchmarkedObject, IBenchmarkObjectSettings, IAlternateItem, IAccountUtilizationCostItem, ICostItemAssemblyComponent, ICostItemAssemblyEmploymentComponent, IQuantityRollUpItem
    {
        #region UMPerShift
        /// <summary>
        /// Get/Set the UMPerShift.  This is similar to ManHoursPerShift, but has the specialized unit of measure which is defined by the UM column.
        /// </summary>
        [DatabaseColumn("UMPerShift", SqlDbType.Float, 8, HumanReadableIndex = 13, EnablingProperty = nameof(CanHaveHours), IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Two)]
        [ViewDependentColumn(nameof(UMPerShift), ViewDependency.UnitOfMeasure)]
        public Quantity UMPerShift
        {

            get { return GetGoodValue(GetColumnQuantity("UMPerShift")); }
            set
            {
                bool isUpdatedValue;
                // The stored rate comes back from the setter and drives Shifts, so Shifts =
                // TakeOffQuantity / UMPerShift; e.g. 1200 units at 150 per shift gives 8 shifts.
                // GetGoodValue keeps a zero rate from leaving a non-finite shift count.
                var umPerShift = SetHourlyColumnValueDirect(nameof(UMPerShift), value, out isUpdatedValue);
                Shifts = GetGoodValue(TakeOffQuantity / umPerShift);
                // Records UMPerShift as the last entered production input, so recalculation keeps
                // this rate and derives the others from it.
                ProductionDriver = (int)ProductionDrivers.UMPerShift;
            }
        }

        /// <summary>
        /// Get/Set the Quantity in terms of UMS
        /// </summary>
        [DatabaseColumn("UMPerShiftQuantity", SqlDbType.Float, 8)]
        [ViewDependentColumn(nameof(UMPerShiftQuantity), ViewDependency.UnitOfMeasure)]
        public Quantity UMPerShiftQuantity
        {
            get { return GetGoodValue(GetColumnQuantity("UMPerShiftQuantity")); }
            set
            {
                SetColumnValueDirect("UMPerShiftQuantity", GetGoodValue(value));
            }
        }
        /// <summary>
        /// Get/Set the Quantity in terms of UMS, summarized for the entire tree
        /// </summary>
        [DatabaseColumn("UMPerShiftSummary", SqlDbType.Float, 8)]
        [ViewDependentColumn(nameof(UMPerShiftSummary), ViewDependency.UnitOfMeasure)]
        public Quantity UMPerShiftSummary
        {
            get { return GetGoodValue(GetColumnQuantity("UMPerShiftSummary")); }
            set
            {
                SetColumnValueDirect("UMPerShiftSummary", GetGoodValue(value));
            }
        }


        #endregion

        #region RevenuePercent
        /// <summary>
        /// Get/Set the percentage of the Pay Item's revenue assigned to this Cost Item
        /// </summary>
        [DatabaseColumn("RevenuePercent", SqlDbType.Float, 8, HumanReadableIndex = 200, IsCloneable = false, IsDisplayedInLookUpEdit = false, DecimalPrecision = DecimalPrecision.Three, FieldFormat = FieldFormat.Percent)]
        public double RevenuePercent
        {
            get { return GetGoodValue(GetColumnDouble("RevenuePercent")); }
            set
            {
                SetRevenuePercent(value, false);
                // The pay item recomputes earnings after every assignment, even when the value
                // does not change.
                if (PayItem is not null) PayItem.RequestEarningsCalculation();
            }
        }
        #endregion

        #region RevenueTimingUID
        /// <summary>
        /// Get/Set the RevenueTimingUID
        /// </summary>
        [DatabaseColumn("RevenueTimingUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.CostItemServices.RevenueTimingFactory", HumanReadableIndex = 201, IsDisplayedInLookUpEdit = false, IsNullAllowed = false)]
        public Guid RevenueTimingUID
        {
            get { return GetColumnGuid("RevenueTimingUID"); }
            set
            {
                // Earnings are requested only when the stored value actually changes and a pay
                // item exists.
                if (SetColumnValueDirect(nameof(RevenueTimingUID), ConvertGuid(value)) && PayItem is not null)
                    PayItem.RequestEarningsCalculation();
            }
        }
        #endregion

        #region RevenueTotal
        /// <summary>
        /// Gets the revenue total as a dollar amount
        /// </summary>
        [DatabaseColumn("RevenueTotal", SqlDbType.Float, 8, HumanReadableIndex = 202, IsDatabaseColumn = false, IsDisplayedInLookUpEdit = false, IsReadOnly = true, DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, IsCustomSummary = true, SummaryFormat = "{0:C}")]
        [ViewDependentColumn(nameof(RevenueTotal), ViewDependency.Currency)]
        public double RevenueTotal
        {
            get
            {
                if (PayItem is null)
                {
                    return 0;
                }
                else
                {

                    // ValidateMaxRevenuePercent is the divisor that turns RevenuePercent into a
                    // fraction; if it is 100, a 25 percent share of a 400,000 forecast price gives
                    // 100,000. Without a pay item the revenue is 0.
                    return (PayItem.GetForecastTotalPrice() * RevenuePercent) / ValidateMaxRevenuePercent;
                }
            }
        }
        #endregion

        #region UMPerShiftFactored
        /// <summary>
        /// Get/Set the UMsPerShift, factored by the UtilizationFactor
        /// </summary>
        [DatabaseColumn("UMPerShiftFactored", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Two, IsReadOnly = true, IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn(nameof(UMPerShiftFactored), ViewDependency.UnitOfMeasure)]
        public Quantity UMPerShiftFactored
        {
            get { return GetColumnQuantity("UMPerShiftFactored"); }
            set
            {
                SetColumnValueDirect("UMPerShiftFactored", GetGoodValue(value));
            }
        }
        #endregion

        #region CostPerManHour
        /// <summary>
        /// Gets the total cost per summarized Man Hour (this category only, lump-sum categories do not apply)
        /// </summary>
        [DatabaseColumn("TotalCostPerManHour", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 21.1f, IsReadOnly = true, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn(nameof(TotalCostPerManHour), ViewDependency.Currency)]
        public double TotalCostPerManHour => GetGoodValue((IsJobItem ? GetJobItemTotalWithoutMarkup(nameof(TotalCost)) : TotalCost) / ManHoursSummary);

        /// <summary>
        /// Gets the Labor category cost per summarized Man Hour (this category only, lump-sum categories do not apply)
        /// </summary>
        [DatabaseColumn("LaborCostPerManHour", SqlDbType.Float, 8, IsDatabaseColumn = false, HumanReadableIndex = 21.2f, IsReadOnly = true, DecimalPrecision = DecimalPrecision.One, FieldFormat = FieldFormat.Currency, IsDisplayedInLookUpEdit = false)]
        [ViewDependentColumn(nameof(LaborCostPerManHour), ViewDependency.Currency)]
        public double LaborCostPerManHour => GetGoodValue((IsJobItem ? GetJobItemTotalWithoutMarkup("_TopLevelCategoryTotalCost@0") : GetTopLevelCategoryTotalCost(0)) / ManHoursSummary);

        #endregion

        #region DefaultBondRateTable
        /// <summary>
        /// Get/Set the bond rate table selected in the Job Level Options.
        /// </summary>
        [DatabaseColumn("DefaultBondRateTable", SqlDbType.UniqueIdentifier, 16, HumanReadableIndex = -1, FactoryName = "TalvoNix.CostItemServices.RateMasterFactory", IsDisplayedInLookUpEdit = false)]
        public Guid DefaultBondRateTable
        {
            get { return GetColumnGuid("DefaultBondRateTable"); }
            set
            {
                SetColumnValueDirect(nameof(DefaultBondRateTable), ConvertGuid(value));
                // The job level bond cost item is refreshed after every assignment, whether or not
                // the table changed.
                PBSItemFactory.GetFactory().UpdateBond(mJob); //update JobLevel Bond Cost Item
            }
        }
        #endregion

        #region Predefined Logic

        /// <summary>
        /// Gets a value indicating whether or not this NCI's predefined status is user-changeable.
        /// </summary>
        public bool IsUniqueIdentifierPredefined => PredefinedItemId != PredefinedItemIds.None && PredefinedItemId != PredefinedItemIds.Bond;

        /// <summary>
        /// Gets a value indicating whether or not this cost item is the bond cost item.
        /// </summary>
        private bool IsBondCostItem => PredefinedItemId == PredefinedItemIds.Bond;

        #endregion
        #region BondAdjustmentAmount
        /// <summary>
        /// Applies a bond adjustment to the total bond cost.
        /// </summary>
        [DatabaseColumn(nameof(BondAdjustmentAmount), SqlDbType.Float, 8, EnablingProperty = nameof(IsBondCostItem), DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}")]
        [ViewDependentColumn(nameof(BondAdjustmentAmount), ViewDependency.Currency)]
        public virtual double BondAdjustmentAmount { get; set; }
        #endregion
        #region BondCostWithoutAdjustment
        /// <summary>
        /// Gets the bond cost without the bond adjustment amount applied
        /// </summary>
        [DatabaseColumn(nameof(BondCostWithoutAdjustment), SqlDbType.Float, 8, IsDatabaseColumn = false, IsReadOnly = true, EnablingProperty = nameof(IsBondCostItem), DecimalPrecision = DecimalPrecision.Zero, FieldFormat = FieldFormat.Currency, SummaryFormat = "{0:C}")]
        [ViewDependentColumn(nameof(BondCostWithoutAdjustment), ViewDependency.Currency)]
        public virtual double BondCostWithoutAdjustment => 0;

        #endregion

        #region ImmediateUnadjustedCost (Not exposed directly to the GUI)
        /// <summary>
        /// Gets the unadjusted costs
        /// </summary>
        public double ImmediateUnadjustedCost
        {
            get
            {
                double result = 0;

                foreach (int childCostCategoryIndex in CostCategoryManager.ChildCostCategoryIndices)
                {
                    result += ImmediateUnadjustedCosts[childCostCategoryIndex];
                }
                return result;
            }
        }
        #endregion

        #region CanBeMoved
        /// <summary>
        /// Gets a value indicating whether this CI can be moved (indent/outdent/insert).
        /// Used by the tree-control's UI to show enabled or disabled controls.
        /// </summary>
        public bool CanBeMoved => !(mJob.PayItemLocked && PayItemCreatorUID != Guid.Empty)
                                  && (!IsAllocationDistribution || IsRootAllocationDistribution)
                                  && (!IsCostItemAssemblyEmployment || !((CostItem)Parent).IsCostItemAssemblyEmployment)
                                  && !IsRootCostItemAssemblyComponent;

        /// <summary>
        /// Gets a value indicating whether the cost item can be inserted as the direct previous sibling.
        /// This tells whether the parent is correct and it isn't predefined on top.
        /// </summary>
        public bool CanInsertBefore => CanBeMoved && !IsPredefinedOnTop && Parent is CostItem ci && ci.CanInsertSubordinate && (!mJob.IsMaintainingCBSStructure || Level > mJob.MaintainCBSLevel);

        /// <summary>
        /// Gets a value indicating whether or not a predefined cost item can be placed before this selected cost item.
        /// This is similar to CanInsertBefore, but you have to be at level 1 instead of any level for insert before.
        /// </summary>
        public bool CanInsertPredefinedBefore => (CanBeMoved || WbsCode == "1") && IsLevelOne;

        /// <summary>
        /// Gets a value indicating whether this cost item can be a parent of another cost item.
        /// </summary>
        public bool CanInsertSubordinate
        {
            get
            {
                // Every term must hold: under a kept CBS structure only items at or below the kept
                // level take children; a predefined non-root, a merge preview, an allocation
                // distribution or an assembly employment never does; a leaf with current budget
                // needs a non-zero take-off quantity; a locked pay item with its own children
                // refuses.
                return (!mJob.IsMaintainingCBSStructure || Level >= mJob.MaintainCBSLevel)
                       && !(IsPredefined && Parent is not null)
                       && !IsMergePreview
                       && !HasBudgetChangeDetailsThatAreNotQuantityChanges
                       && !IsAllocationDistribution
                       && !IsCostItemAssemblyEmployment
                       && (TakeOffQuantity.Value != 0 || !(IsLeaf && HasCurrentBudget))
                       && !(mJob.PayItemLocked && PayItemCreatorUID != Guid.Empty && PayItem?.ChildCount > 0);
            }
        }
        #endregion

        #region CanSplit
        /// <summary>
        /// Gets a value indicating whether this CI can be split into multiple instances.
        /// </summary>
        public bool CanSplit => CanInsertSubordinate && Parent is not null;

        /// <summary>
        /// Gets a value indicating whether this CI can be split into multiple instances by Cost Type.
        /// </summary>
        public bool CanSplitByCostType => !JobAttachedTo.IsOriginalBudgetEstablished && CanSplit;
        #endregion
        #region CanBeMerged

        /// <summary>
        /// Gets a value indicating whether this CI can be merged.
        /// The Original Budget must not be established yet, and all children of this CI must be leaf CIs.
        /// </summary>
        public bool CanBeMerged => !JobAttachedTo.IsOriginalBudgetEstablished &&
            !IsCostItemAssemblyEmployment && HasChildren &&
            Children.OfType<CostItem>().All(x => !x.HasChildren);

        /// <summary>
        /// Gets a value indicating whether this CI can contain additional resources.
        /// </summary>
        public virtual bool CanInsertResource => ChildCostItems.Length == 0 && !IsAllocationDistribution && !IsCostItemAssemblyEmployment
            && (!IsPredefined || PredefinedID == (int)PredefinedItemIds.JobManagement || PredefinedID == (int)PredefinedItemIds.GeneralExpense ||
                                 PredefinedID == (int)PredefinedItemIds.ForecastDetail || PredefinedID == (int)PredefinedItemIds.MergePreview);

        #endregion

        #region CanOutdent/CanIndent
        /// <summary>
        /// Gets a value indicating whether this cost item can be outdented.
        /// Outdent means moving the cost item up to the parent level, and each sibling after's parent level to below.
        /// </summary>
        protected internal bool CanOutdent
        {
            get
            {
                //If this is deleted or predefined, or we can not move, we can not indent/outdent.
                if (IsDeleted || IsPredefined || !CanBeMoved)
                {
                    return false;
                }

                //Get the grandparent
                var topmostParent = Parent?.Parent as CostItem;

                // With no grandparent the item is already at the top level. Allocation on this
                // item, its subtree or any later sibling blocks the move, because those siblings
                // would become its children.
                if (topmostParent is null || //If the top most parent is null we can never outdent
                    IsAllocationEnabled || HasAllocationDistributionsRecursive || //If we are allocation enabled then we can not outdent
                    (IsCostItemAssemblyEmployment && Next is not null) ||
                    (IsCostItemAssemblyComponent && ((CostItem)Parent).IsRootCostItemAssemblyComponent) ||
                    SiblingsAfterSelf.Any(x => x.HasAllocationDistributionsRecursive) //If we have allocation this nor the siblings below can be outdented
                )
                {
                    return false;
                }

                //With locked pay items, a level two item can only be outdented if the parent's next sibling can be moved
                if (Level <= 2 && PayItemUID != Guid.Empty && mJob.PayItemLocked && !ParentCostItem.Next?.CanBeMoved == true)
                {
                    return false;
                }

                // Under a kept CBS structure the item must end up deeper than the kept level after
                // rising one, so anything at MaintainCBSLevel + 1 or above stays put.
                if ((mJob.IsMaintainingCBSStructure && (Level <= mJob.MaintainCBSLevel + 1)))
                {
                    return false;
                }

                // The grandparent becomes the new parent, so its own insert rules decide last.
                return topmostParent.CanInsertSubordinate;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this cost item can be indented.
        /// Indent means that this cost item's parent will become the previous sibling item, other then itself.
        /// </summary>
        protected internal bool CanIndent
        {
            get
            {
                //Get the previous sibling
                var previous = Previous;

                //If this is deleted or predefined, or we can not move, we can not indent/outdent.
                //A different rule applies to CostItems with allocation or allocation original budget (this lets those behaviors live)
                if (IsDeleted || IsPredefined || !CanBeMoved || IsAllocationEnabled || HasAllocationDistributionsRecursive
                    || previous is null || (previous.CausesChildSuspension(this) && HasOriginalBudget) || !previous.CanInsertSubordinate)
                {
                    return false;
                }

                //Make sure that we have not indented into the last column of a CBS Structure
                return !mJob.IsMaintainingCBSStructure || Level > mJob.MaintainCBSLevel;

            }
        }
        #endregion

        #region Outdent/indent
        /// <summary>
        /// Outdents the cost item to be on the same level as its current parent.
        /// Outdent means moving this cost item's parent to next sibling of this cost item's parent.
        /// </summary>
        public void Outdent()
        {
            if (!CanOutdent)
                return;

            // The factory's reproduction info is snapshotted, widened with KeepAll and flagged in
            // progress for the whole move, then restored from the snapshot after the batch closes,
            // so the move's own changes do not replace the caller's settings.
            var saved = ((CostItemFactory)mFactory).SavedReproductionInfo.Clone();
            ((CostItemFactory)mFactory).SavedReproductionInfo.KeepAll();
            ((CostItemFactory)mFactory).SavedReproductionInfo.IsInProgress = true;
            using (var helper = new BatchHelper(mJob, true, mFactory))
            {
                // Constraints are off and the batch is open so the intermediate tree, with
                // siblings re-parented before this item moves, is not validated or recalculated
                // halfway.
                helper.DisableConstraints(mFactory);
                helper.BeginBatchOperation();

                //Get a reference to all siblings after, before we do a move,
                //else GetCopyTarget() will get the direct next sibling after the move and reomve it from this list
                //Causing said CI to be marked for deletion (even though it was just structurally moved to be under this CostItem)
                var newChildren = SiblingsAfterSelf;

                //Outdent will move this CI under its GrandParent (removing it from its Parent).  A Copy needs to exist already to support pipes of allocation.
                //calling GetCopyTarget must occur after instead of before Outdent
                var copyTarget = ((CostItemFactory)mFactory).GetCopyTarget(this);

                //Move all siblings after to be under this cost item
                foreach (var sibling in newChildren)
                {
                    //The following line causes a crash just after
                    //we entered the OnStringsChanged event void with
                    //New CostItems. Copy all Cost Items before the Parent setter call
                    //to fix this problem.
                    sibling.Parent = copyTarget;
                }
                //Move this cost item to be under the parent of its parent
                copyTarget.MoveTo(copyTarget.ParentCostItem.ParentCostItem, copyTarget.ParentCostItem.Index + 1, copyTarget.ParentCostItem.IsPredefinedOnTop);


                ((CostItemFactory)mFactory).RaiseLevelChanged(copyTarget, false);
            }
            ((CostItemFactory)mFactory).SavedReproductionInfo.SetFromOther(saved);
        }

        /// <summary>
        /// Indents the cost item by one level.
        /// Indent the cost item to be a child of the cost item above it at the same level.
        /// </summary>
        public void Indent()
        {
            if (!CanIndent)
            {
                return;
            }
            // Same snapshot, KeepAll and restore sequence as Outdent, kept around the batch so
            // reproduction settings return to what they were before the indent.
            var saved = ((CostItemFactory)mFactory).SavedReproductionInfo.Clone();
            ((CostItemFactory)mFactory).SavedReproductionInfo.KeepAll();
            ((CostItemFactory)mFactory).SavedReproductionInfo.IsInProgress = true;
            using (var helper = new BatchHelper(mJob, true, mFactory))
            {
                helper.DisableConstraints(mFactory);
                helper.BeginBatchOperation();
                // The previous sibling becomes the parent, taken through GetCopyTarget as Outdent
                // does, so allocation pipes see a copy that already exists.
                Parent = ((CostItemFactory)mFactory).GetCopyTarget(Previous);
                ((CostItemFactory)mFactory).RaiseLevelChanged(this, true);
            }
            ((CostItemFactory)mFactory).SavedReproductionInfo.SetFromOther(saved);
        }
        #endregion

        #region Init
        /// <summary>
        /// Called the first time a CostItem is used
        /// </summary>
        protected override void Init()
        {
            if (mInitialized == false)
            {
                Include = true;

                /**************************
                * Initialize predefined
                * *************************/
                //Have to predefine before Payers are created and before PayerPropertyChanged is set
                if (!mFactory.IsLoadingBusinessObjects)
                {
                    var parentByChildWbsCode = GetParentByChildWbsCode(mJob, WbsCode);
                    // Only while creating new items, not loading: a child under a disconnected
                    // predefined parent (other than ID 20) inherits its predefined ID and CBS
                    // flag. This must precede payer setup.
                    if (parentByChildWbsCode?.IsDisconnected == true && parentByChildWbsCode.PredefinedID != (int)PredefinedItemIds.Disconnected)
                    {
                        PredefinedID = parentByChildWbsCode.PredefinedID;
                        IsCBSItem = parentByChildWbsCode.IsCBSItem;
                    }
                }

                //Have to do this before the rollup properties are initialized for infinite recursion
                if (HiddenSort is null)
                    HiddenSort = HiddenSortHelper.GetSortableCode(WbsCode);

                //Set the default (base alternate)
                if (Alternate is null)
                    Alternate = AlternateFactory.GetFactory().GetBaseAlternate(mJob);

                //Set the cost source to detail to start
                //Have to do this before the rollup properties are initialized for infinite recursion
                if (CostSource is null)
                {
                    SetCostSource(CostSourceFactory.GetFactory().GetDetailCostSource(mJob), false);
                }

                //Set the Quantity Driver, if none was found
                if (QuantityDriver is null)
                {
                    QuantityDriver = QuantityDriverFactory.GetFactory().GetFixedQuantityDriver(mJob);
                }

                if (DefaultCostCurveUID == Guid.Empty)
                    DefaultCostCurveUID = CostCurveFactory.GetFactory().GetLinearCostCurve(mJob).UID;

                //Specify the job overhead segment for this cost item
                if (CostSegment is null)
                {
                    CostSegmentUID = CostSegmentFactory.GetFactory().GetJobOverheadSegment(mJob).UID;
                }

                //if unit cost indexers haven't yet been created, create them
                InitIndexers();

                // Quoted costs come last, once cost source, quantity driver and segment all have
                // defaults.
                CalculateQuotedCosts();

                mInitialized = true;
            }
        }

        /// <summary>
        /// initializes the names of each of the indexers based on category index
        /// </summary>
        private void InitIndexers()
        {
            // Built once per instance: ten names per array, for categories 0 to 9, e.g.
            // "_TopLevelCategoryTotalCost@3". The names feed indexed columns such as the labor
            // cost lookup.
            if (mTopLevelUnitCostNames is null)
            {
                mTopLevelUnitCostNames = new string[10];
                mTopLevelTotalCostNames = new string[10];
                mTopLevelTotalCostBillingNames = new string[10];
                mTopLevelAdjustmentAmountsNames = new string[10];
                mTopLevelAdjustmentAmountsBillingNames = new string[10];
                mTopLevelAdjustmentRatesNames = new string[10];
                mTopLevelAdjustmentRatesBillingNames = new string[10];
                for (int i = 0; i < 10; i++)
                {
                    mTopLevelUnitCostNames[i] = "_TopLevelCategoryUnitCost@" + i.ToString();
                    mTopLevelTotalCostNames[i] = "_TopLevelCategoryTotalCost@" + i.ToString();
                    mTopLevelTotalCostBillingNames[i] = "_TopLevelCategoryTotalCostBilling@" + i.ToString();
                    mTopLevelAdjustmentAmountsNames[i] = "_TopLevelCategoryAdjustmentAmount@" + i.ToString();
                    mTopLevelAdjustmentAmountsBillingNames[i] = "_TopLevelCategoryAdjustmentAmountBilling@" + i.ToString();
                    mTopLevelAdjustmentRatesNames[i] = "_TopLevelCategoryAdjustmentPercent@" + i.ToString();
                    mTopLevelAdjustmentRatesBillingNames[i] = "_TopLevelCategoryAdjustmentPercentBilling@" + i.ToString();
                }
            }
        }
        #endregion
        #region Adjustments

        /// <summary>
        /// Accessor to the adjustment object
        /// </summary>
        /// <remarks>
        /// Does not initialize the adjustment value
        /// </remarks>
        private CostItemAdjustment Adjustment
        {
            get
            {
                if (mAdjustment is null)
                {
                    mAdjustment = CostItemAdjustmentFactory.GetFactory().GetCostItemAdjustment(mJob, this);
                }

                //If the adjustment was deleted after having been created, drop the stale reference so the UI doesn't break
                if (mAdjustment is not null && mAdjustment.IsDeleted)
                    mAdjustment = null;
                return mAdjustment;
            }
        }




        /// <summary>
        /// Gets a value indicating whether or not the UI should allow adjustment
        /// entry based on the state of the view.
        /// Works the same as the item is shaded = not editable.
        /// </summary>
        private bool CanViewAdjustments
        {
            get
            {
                return !HasChildren;
            }
        }

        /// <summary>
        /// Checks <see cref="CanViewAdjustments"/> and whether the object is an allocation parent
        /// </summary>
        public bool CanEditAdjustmentRates => !IsAllocationDistribution && CanViewAdjustments;


        /// <summary>
        /// Amounts need a non-zero take-off quantity, as well as the conditions for rates.
        /// </summary>
        public bool CanEditAdjustmentAmounts => CanEditAdjustmentRates && !IsTakeOffQuantityZero;

        /// <summary>
        /// Gets a value indicating whether this object can have adjustments.
        /// </summary>
        /// <remarks>
        /// Returns true for all objects derived via CostItem, but
        /// CostItemAssemblyComponents are the exception.
        /// </remarks>
        protected virtual bool CanHaveAdjustments => true;

        /// <summary>
        /// Gets a value indicating whether or not this cost item has adjustment values.
        /// Returns true if any Leaf CIs have adjustments.
        /// For Parent CIs, returns true if any children CIs have adjustments
        /// </summary>
        [DatabaseColumn("HasAdjustmentValues", SqlDbType.Bit, 1, IsReadOnly = true, HumanReadableIndex = 6.8f, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false)]
        public bool HasAdjustmentValues
        {
            // The setter is empty; the value is computed and the column is read-only.
            get { return HasLeafAdjustmentValues || SubsHaveAdjustmentValues; }
            set { }
        }

        /// <summary>
        /// Gets a value indicating whether or not this cost item has adjustment values.
        /// </summary>
        internal bool HasLeafAdjustmentValues
        {
            get
            {
                CostItemAdjustment adjToCheck = Adjustment;
                if (adjToCheck is not null)
                {
                    foreach (int childCostCategoryIndex in CostCategoryManager.ChildCostCategoryIndices)
                    {
                        if (adjToCheck.GetAdjustmentValue(childCostCategoryIndex) != 0)
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not the object has children and any of the children have adjustment values.
        /// </summary>
        private bool SubsHaveAdjustmentValues
        {
            get
            {
                // Children suspended by the user are left out of the rollup.
                return !IsLeaf && ChildCostItems.Any(c => c.IsSuspendedByUser is false && c.HasAdjustmentValues);
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not this cost item has adjustment values for billing.
        /// </summary>
        [DatabaseColumn("HasAdjustmentValuesBilling", SqlDbType.Bit, 1, IsReadOnly = true, HumanReadableIndex = 40.615f, IsDisplayedInLookUpEdit = false, IsDatabaseColumn = false)]
        public bool HasAdjustmentValuesBilling
        {
            get { return HasLeafAdjustmentValuesBilling || SubsHaveAdjustmentValuesBilling; }
            set { }
        }

        /// <summary>
        /// Gets a value indicating whether or not this cost item has adjustment values for billing.
        /// </summary>
        internal bool HasLeafAdjustmentValuesBilling
        {
            get
            {
                // Unlike the non-billing check, this goes through HasAdjustments, so the
                // adjustment is fetched more than once.
                if (HasAdjustments)
                {
                    foreach (int childCostCategoryIndex in CostCategoryManager.ChildCostCategoryIndices)
                    {
                        if (Adjustment.GetAdjustmentValueBilling(childCostCategoryIndex) != 0)
                            return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not the object has children and any of the children have adjustment values.
        /// </summary>
        private bool SubsHaveAdjustmentValuesBilling
        {
            get
            {
                return !IsLeaf && ChildCostItems.Any(c => c.IsSuspendedByUser is false && c.HasAdjustmentValuesBilling);
            }
        }

        /// <summary>
        /// Gets a value indicating whether or not this cost item has adjustments
        /// </summary>
        private bool HasAdjustments => Adjustment is not null;

        /// <summary>
        /// Creates an empty adjustment (internal)
        /// </summary>
        private void InitAdjustments()
        {
            if (Adjustment is null)
                mAdjustment = CostItemAdjustmentFactory.GetFactory().CreateCostItemAdjustment(mJob, this);
        }

        /// <summary>
        /// Gets a value indicating whether or not the specified cost category is adjusted
        /// </summary>
        public bool IsCategoryAdjusted(CostCategory category)
        {
            if (CanHaveAdjustments)
            {
                if (Adjustment is { } adj)
                    return IsCategoryAdjustedInternal(adj, category);
            }
            return false;
        }

        /// <summary>
        /// Checks if a category or any of its children are adjusted
        /// </summary>
        /// <param name="adj">Adjustment to check</param>
        /// <param name="category">Category to recursively check</param>
        private static bool IsCategoryAdjustedInternal(CostItemAdjustment adj, CostCategory category)
        {
            // A category counts as adjusted when it or any descendant has a non-zero value,
            // billing or not.
            if (adj.GetAdjustmentValue(category.Index) != 0 || adj.GetAdjustmentValueBilling(category.Index) != 0)
                return true;

            foreach (CostCategory child in category.Children)
            {
                if (IsCategoryAdjustedInternal(adj, child))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the adjusted amount (dollar amount) of the category at the specified index
        /// </summary>
        public double GetAdjustmentAmount(int index)
        {
            if (Adjustment is { } adj)
            {
                double val = adj.GetAdjustmentValue(index);
                if (adj.GetAdjustmentIsPercent(index))
                {
                    // A percent value is applied to the immediate unadjusted cost; e.g. 5 on a
                    // 2,000 cost with a divisor of 100 gives 100.
                    return (GetImmediateCost(index) * val) / ValidateMaxRevenuePercent;
                }
                return val;
            }
            return 0;
        }

        /// <summary>
        /// Gets an array of the adjusted amounts (dollar amounts) of the categories at the specified index
        /// </summary>
        /// <returns>A double array containing a resized array of adjustments</returns>
        public double[] GetAdjustmentAmounts()
        {
            return GetAdjustmentAmounts(GetImmediateCosts());
        }

        /// <summary>
        /// Gets the calculation for the adjustment amounts
        /// </summary>
        /// <param name="unadjustedCosts">Unadjusted base cost of the CostItem (excluding boxed in children)</param>
        private double[] GetAdjustmentAmounts(double[] unadjustedCosts)
        {
            double[] adjustments = CostCategoryManager.CreateCostsArray();
            if (Adjustment is { } adj)
            {
                for (int i = 0; i < MaxNumberOfCategories; i++)
                {
                    double val = adj.GetAdjustmentValue(i);
                    if (adj.GetAdjustmentIsPercent(i))
                    {
                        adjustments[i] = (unadjustedCosts[i] * val) / ValidateMaxRevenuePercent;
                    }
                    else
                    {
                        adjustments[i] = val;
                    }
                }
            }
            return adjustments;
        }

        /// <summary>
        /// Sets the adjusted amount for the specified category
        /// </summary>
        public void SetAdjustmentAmount(int categoryIndex, double val)
        {
            if (CanHaveAdjustments)
            {
                // A zero set on an item with no adjustment creates nothing, so clearing an
                // unadjusted item leaves no empty record.
                if (HasAdjustments || val != 0)
                {
                    using (new BatchHelper(mJob, mFactory,
                        CostItemAdjustmentFactory.GetFactory()))
                    {
                        BeginEdit();

                        InitAdjustments();

                        CostCategory category = CostCategoryManager.GetCostCategory(categoryIndex);
                        SetAdjustmentAmountInternal(category, val);
                        // Parent category amounts are recomputed from the immediate costs after
                        // each change so stored parent values match their children.
                        SummarizeAdjustmentValues(GetImmediateCosts());

                        EndEdit();
                    }
                }
            }
        }

        /// <summary>
        /// Sets the amount adjustment for the category, or for its Other category if it has one
        /// </summary>
        private void SetAdjustmentAmountInternal(CostCategory category, double val)
        {
            if (Adjustment is { } adj)
            {
                //Clear the category and put the value on its Other category
                CostCategory otherCategory = category.Other;
                // When the category has an Other category, the entry is cleared from the category
                // and the amount goes on Other; an amount always clears the percent flag.
                if (otherCategory is not null)
                {
                    adj.ClearAdjustmentValues(category);
                    category = otherCategory;
                }

                adj.SetAdjustmentIsPercent(category.Index, false);
                adj.SetAdjustmentValue(category.Index, val);
            }
        }

        /// <summary>
        /// Returns the adjusted rate (percent) of the category at the specified index
        /// </summary>
        public double GetAdjustmentRate(int index)
        {
            if (Adjustment is { } adj)
            {
                if (adj.GetAdjustmentIsPercent(index))
                {
                    return adj.GetAdjustmentValue(index);
                }
                else
                {
                    // An amount is given back as a rate of the immediate cost; e.g. 100 on 2,000
                    // is 5 with a divisor of 100. A zero cost gives a non-finite value that
                    // GetGoodValue screens.
                    return GetGoodValue((ValidateMaxRevenuePercent * GetAdjustmentAmount(index)) / GetImmediateCost(index));
                }
            }
            return 0;
        }

        /// <summary>
        /// Gets an array of the adjusted rates (percents) of the categories at the specified indexes
        /// </summary>
        /// <returns>A double array containing a resized array of adjustments</returns>
        public double[] GetAdjustmentRates()
        {
            //Get the unadjusted costs
            double[] immediateCosts = GetImmediateCosts();

            return GetAdjustmentRates(immediateCosts);
        }

        /// <summary>
        /// Gets the calculation for the adjustment rates
        /// </summary>
        /// <param name="unadjustedCosts">Unadjusted base cost of the CostItem (excluding boxed in children)</param>
        private double[] GetAdjustmentRates(double[] unadjustedCosts)
        {
            double[] adjustments = CostCategoryManager.CreateCostsArray();
            if (Adjustment is { } adj)
            {
                double[] unadjustedAmounts = GetAdjustmentAmounts(unadjustedCosts);

                for (int i = 0; i < MaxNumberOfCategories; i++)
                {
                    if (adj.GetAdjustmentIsPercent(i))
                    {
                        adjustments[i] = adj.GetAdjustmentValue(i);
                    }
                    else
                    {
                        // A zero base cost gives rate 0 instead of dividing by zero.
                        adjustments[i] = unadjustedCosts[i] == 0 ? 0 : (ValidateMaxRevenuePercent * unadjustedAmounts[i]) / unadjustedCosts[i];
                    }
                }
            }
            return adjustments;
        }

        /// <summary>
        /// Sets the adjusted rate for the specified category
        /// </summary>
        public void SetAdjustmentRate(int categoryIndex, double val)
        {
            if (CanHaveAdjustments)
            {
                if (HasAdjustments || val != 0)
                {
                    using (new BatchHelper(mJob, mFactory,
                        CostItemAdjustmentFactory.GetFactory()))
                    {
                        BeginEdit();

                        InitAdjustments();

                        CostCategory category = CostCategoryManager.GetCostCategory(categoryIndex);
                        SetAdjustmentRateInternal(category, val);
                        SummarizeAdjustmentValues(GetImmediateCosts());

                        EndEdit();
                    }
                }
            }
        }

        /// <summary>
        /// Recursively sets the percent adjustment on the leaf categories of the given category
        /// </summary>
        private void SetAdjustmentRateInternal(CostCategory category, double val)
        {
            // A rate is applied to every leaf under the category; parent categories keep no
            // percent of their own.
            if (category.HasChildren)
            {
                foreach (CostCategory subcategory in category.Children)
                {
                    SetAdjustmentRateInternal(subcategory, val);
                }
            }
            else
            {
                Adjustment.SetAdjustmentIsPercent(category.Index, true);
                Adjustment.SetAdjustmentValue(category.Index, val);
            }
        }

        /// <summary>
        /// Deletes only the adjustments.
        /// </summary>
        private void DeleteAdjustments()
        {
            if (HasAdjustments)
            {
                Adjustment.Delete(this);
                mAdjustment = null;
                // Costs are marked dirty so totals drop the removed adjustments.
                SetCostsDirty();
            }
        }

        /// <summary>
        /// Gets the unadjusted immediate costs by category from the current cost source
        /// </summary>
        public double[] GetImmediateCosts()
        {
            if (CostSource.IsDetail)
            {
                // Detail costs are cloned so callers can change the array without touching stored
                // costs.
                return (double[])ImmediateUnadjustedCosts.Clone();
            }
            if (CostSource.IsPlug && CostItemPlug is not null)
            {
                return CostItemPlug.GetPlugValues(TakeOffQuantity.StoredValue);
            }
            if (CostSource.IsQuote && mQuotedCosts is not null)
            {
                return GetQuotedValues(TakeOffQuantity.StoredValue);
            }
            // With no usable source data, the shared dummy array is returned; callers should not
            // write to it.
            return mDummyCostArray;
        }

        public double GetImmediateCost(int costCategoryIndex)
        {
            return GetImmediateCost(costCategoryIndex, CostSource);
        }

        private double GetImmediateCost(int costCategoryIndex, CostSource costSource)
        {
            if (costSource.IsDetail)
            {
                //Calc the unadjusted dollar amount
                return ImmediateUnadjustedCosts[costCategoryIndex];
            }
            else if (costSource.IsPlug)
            {
                double val = GetPluggedValue(costCategoryIndex);
                // Plug and quote values are per unit, so they scale with the stored take-off
                // quantity.
                return val * TakeOffQuantity.StoredValue;
            }
            else if (costSource.IsQuote)
            {
                double val = GetQuotedValue(costCategoryIndex);
                return val * TakeOffQuantity.StoredValue;

            }
            return 0;
        }

        /// <summary>
        /// Checks to see if the Values total up correctly.  If not, redo.
        /// </summary>
        /// <param name="unadjustedCosts">Unadjusted base cost of the CostItem.</param>
        private void SummarizeAdjustmentValues(double[] unadjustedCosts)
        {
            if (HasAdjustments)
            {
                double[] adjustments = GetAdjustmentAmounts(unadjustedCosts);

                CostCategoryManager.Summarize(adjustments);

                //Update non-percent adjustments in CItemAdjustment with new calculated amounts from above
                foreach (int parentCategoryIndex in CostCategoryManager.ParentCategories)
                {
                    //if amounts don't match then fix them
                    if (Adjustment.GetAdjustmentValue(parentCategoryIndex) != adjustments[parentCategoryIndex])
                        Adjustment.SetAdjustmentValue(parentCategoryIndex, adjustments[parentCategoryIndex]);
                }
            }
        }

        /// <summary>
        /// Gets the stored adjustment value of the category at the specified index
        /// </summary>
        public double GetAdjustmentValue(int index)
        {
            if (Adjustment is not null)
                return Adjustment.GetAdjustmentValue(index);
            return 0;
        }


        /// <summary>
        /// Gets the adjustment types array (percent or amount)
        /// </summary>
        public bool[] GetAdjustmentIsPercents()
        {
            if (CanHaveAdjustments && HasAdjustments)
                return Adjustment.GetAdjustmentIsPercents();

            return mDummyFlagArray;
        }

        /// <summary>
        /// Gets the adjustment type (percent or amount)
        /// </summary>
        public bool GetAdjustmentIsPercent(int index)
        {
            if (!CanHaveAdjustments || !HasAdjustments)
                return false;

            return Adjustment.GetAdjustmentIsPercent(index);
        }

        /// <summary>
        /// True if the leaf children have underlying adjustments
        /// </summary>
        public bool HasChildAdjustments(int categoryIndex, bool isBilling)
        {
            if (!CanHaveAdjustments || !HasAdjustments)
                return false;

            CostCategory category = CostCategoryManager.GetCostCategory(categoryIndex);

            return RecurseHasChildAdjustments(category, isBilling, Adjustment);
        }

        /// <summary>
        /// True if the leaf children have underlying adjustments
        /// </summary>
        private bool RecurseHasChildAdjustments(CostCategory category, bool isBilling, CostItemAdjustment adjustment)
        {
            if (!category.HasChildren)
            {
                return isBilling ? !IsZero(adjustment.GetAdjustmentValueBilling(category.Index)) : !IsZero(adjustment.GetAdjustmentValue(category.Index));
            }
            else
            {
                return category.Children.OfType<CostCategory>().Any(childCategory => RecurseHasChildAdjustments(childCategory, isBilling, adjustment));
            }
        }

        /// <summary>
        /// Sets the specified adjustment IsPercent
        /// </summary>
        public void SetAdjustmentIsPercent(int index, bool newIsPercent)
        {
            if (CanHaveAdjustments && HasAdjustments)
            {
                // The item is marked dirty only when the flag really changes; the stored value is
                // kept as is under the new meaning.
                if (Adjustment.GetAdjustmentIsPercent(index) != newIsPercent)
                {
                    mIsDirty = true;
                    Adjustment.SetAdjustmentIsPercent(index, newIsPercent);
                }
            }
        }
        #endregion
    }
}
