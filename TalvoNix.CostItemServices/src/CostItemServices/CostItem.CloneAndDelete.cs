/*
 * Copies cost items within a job or into another job, finds matching items in a target job, and
 * checks and carries out cost item deletion. CloneTo wraps the base clone in a batch and adjusts
 * the copy for allocation distributions, assembly employments and the target job. When dependants
 * are cloned, it also copies employments, notes, trench calculations, WBS detail assignments,
 * plugs and adjustments onto the copy. CopyChildren calls CloneTo for each child and recurses, so
 * a whole subtree is rebuilt under a new parent. GetLikeInstance and GetLikeCostItem look for an
 * existing counterpart in a target job. DeleteEx removes dependants and returns an array of
 * parent, index, predefined flag and pay item, which PostDelete reads by position to refresh the
 * objects left behind.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.JobServices.BenchmarkServices;
using TalvoNix.PayItemServices;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.DataFoundationServices;
using TalvoNix.UserInterface;
using TalvoNix.CostItemServices.Parametric;

namespace TalvoNix.CostItemServices
{

    /// <summary>
    /// Provides cost item access, storage and update capabilities.
    /// </summary>
    public partial class CostItem : BusinessObject, ICostItem, IQuoteable, ITrackable, IComparable, ICollapsibleItem, IBenchmarkedObject, IBenchmarkObjectSettings, IAlternateItem, IAccountUtilizationCostItem, ICostItemAssemblyComponent, ICostItemAssemblyEmploymentComponent, IQuantityRollUpItem
    {
        #region Cloning

        /// <summary>
        /// Returns the base clone as a CostItem and then rewrites it for its new place. The base
        /// call sets cloneDependants, and that value decides whether the large block that copies
        /// costs, employments and other dependants runs. All work happens inside a batch over the
        /// cost item and employment factories. FactoryLoadSubjectItems runs only after that batch
        /// has been disposed.
        /// </summary>
        public override BusinessObject CloneTo(Job job, bool isMove, out bool cloneDependants, string parentColumnName, BusinessObject newParent)
        {
            CostItem clonedItem = null;
            // The cost item and employment factories are grouped into one batch until the using
            // block ends, so the clone and its employments are handled together.
            using (new BatchHelper(job, CostItemFactory.GetFactory(), EmploymentFactory.GetFactory()))
            {
                // cache away the phase code before cloning...
                string preservedPhaseCode = null;
                if (CurrentAllocationAssignment != null)
                {
                    // For an allocation clone, a matching distribution item that already exists is
                    // found through GetLikeInstance. Its phase code is applied to the clone near
                    // the end instead of generating a new one.
                    CostItem instance = GetLikeInstance(job, newParent) as CostItem;
                    if(instance != null)
                    {
                        preservedPhaseCode = instance.PhaseCode;
                    }
                }

                // A progress step is shown only when the factory's clone counter asks for one, so
                // large copies do not step the dialog for every item.
                if (CostItemFactory.GetFactory().IncrementCloneToProgress())
                {
                    ProgressBarDialog.Instance.Step(string.Format(UIContent.Reproducing, this.ReadableWbsCode));
                }

                // The base may hand back this same object; the suppression check below uses
                // ReferenceEquals so that it never suspends the source item itself.
                clonedItem = base.CloneTo(job, isMove, out cloneDependants, parentColumnName, newParent) as CostItem;

                // certain calculations do not occur until a cost item belongs to a hierarchy
                // with job cost items as the roots, so do these now...
                if (CurrentAllocationAssignment != null)
                {
                    // An allocation clone becomes a plain, non-predefined, non-PBS cost item.
                    // SetCoreDistributionProperties records the assignment and this item's UID as
                    // the source of the distribution.
                    clonedItem.CostItemType = (int)CostItemTypes.CostItem;
                    clonedItem.PredefinedID = (int)PredefinedItemIds.None;
                    SetCoreDistributionProperties(CurrentAllocationAssignment, this.UID, clonedItem);
                    clonedItem.IsPBSItem = false;
                }

                // suppress cloned item if original cost item was enabled (and allocated) while using
                // allocation distributions
                if (!ReferenceEquals(clonedItem, this) &&
                    CurrentAllocationAssignment == null &&
                    IsAllocationEnabled &&
                    IsAllocated)
                {
                    // Only a distinct copy is suspended. This applies when the source was copied
                    // outside an allocation assignment while allocation was enabled and the source
                    // was allocated.
                    clonedItem.IsSuspendedByUser = true;
                }

                // maintain cross-job references for cost item assembly employments
                if (CurrentCostItemAssemblyEmployment != null)
                {
                    // These links let the clone point back across jobs to the source item, the
                    // employment and, when there is one, the sub-assembly relationship. The
                    // clone's own assembly UID is cleared.
                    clonedItem.CostItemAssemblySourceCostItemUID = this.UID;
                    clonedItem.CostItemAssemblyEmploymentUID = CurrentCostItemAssemblyEmployment.UID;
                    clonedItem.CostItemSubAssemblyRelationshipUID = CurrentCostItemSubAssemblyRelationship == null ? Guid.Empty : CurrentCostItemSubAssemblyRelationship.UID;
                    clonedItem.CostItemAssemblyUID = Guid.Empty;

                    // A clone made during a preview is marked with the preview predefined ID. A
                    // clone from an employment with no sub-assembly becomes an ordinary CBS item.
                    // Otherwise the copied predefined ID is kept.
                    if(CurrentCostItemAssemblyEmployment.IsPreviewInProgress)
                    {
                        clonedItem.PredefinedID = (int)CostItem.PredefinedItemIds.AssemblyEmploymentPreview;
                    }
                    else if (CurrentCostItemAssemblyEmployment.GetCostItemSubAssembly() == null)
                    {
                        clonedItem.PredefinedID = (int)PredefinedItemIds.None;
                        clonedItem.IsCBSItem = true;
                    }
                }

                // These cached child objects belong to the source item, so they are nulled on the
                // clone rather than shared with it.
                clonedItem.mCostItemPlug = null;
                clonedItem.mCostItemNotes = null;

                clonedItem.mPayItem = null;
                clonedItem.mBudgetItem = null;

                // clear the following reference cached values...
                clonedItem.mQuantityDriver = null;
                // The cached references are also nulled; QuantityDriver is reassigned further down
                // when the copy goes to another job.
                clonedItem.mCostSource = null;
                clonedItem.mCostSegment = null;
                clonedItem.mDefaultAccount = null;

                // if mIsMaintainingCBSStructure is true, assign UniqueIdentifier map to all cost
                // items created except when cost items created from a job item whose level is <=
                // mMaintainCBSLevel...
                if (!job.IsMaintainingCBSStructure ||
                     clonedItem.UniqueIdentifier == Guid.Empty ||
                    (job == mJob && clonedItem.Level > job.MaintainCBSLevel))
                {
                    // The clone gets its own UID as UniqueIdentifier when the job does not
                    // maintain CBS structure, when the copied identifier is empty, or when a
                    // same-job copy sits deeper than MaintainCBSLevel. For example, with
                    // MaintainCBSLevel 2 in the same job, a level-3 clone gets a new identifier
                    // while a level-2 clone keeps the copied one. GetLikeCostItem can later match
                    // the kept identifier.
                    clonedItem.SetColumnValueDirect("UniqueIdentifier", clonedItem.UID);
                }

                // copy costs down to this item, but do NOT compute cached values...
                if (cloneDependants)
                {
                    // Man and equipment count change handling stays off while dependants are
                    // copied and is switched back on after UpdateIsDelta.
                    clonedItem.IgnoreManEquipCountChanged = true;
                    // This is the out target for the nested CloneTo calls, whose own
                    // cloneDependants result is not used.
                    bool ignore;

                    // handle copying to another job...
                    if (job != mJob) 
                    {
                        // The target job's quantity driver is chosen by kind. A roll-up driver
                        // stays roll-up. A superior-CI or pay-item driver becomes superior-CI
                        // unless the unit is lump sum; a null unit counts as not lump sum.
                        // Anything else becomes fixed. For example, a pay-item-driven item with a
                        // lump-sum unit arrives in the other job with a fixed driver.
                        if (QuantityDriver.IsRollUp == true)
                        {
                            clonedItem.QuantityDriver = QuantityDriverFactory.GetFactory().GetRollUpQuantityDriver(job);
                        }
                        else if ((QuantityDriver.IsSuperiorCI == true || QuantityDriver.IsPayItem == true) && 
                                  UnitOfMeasure?.IsLumpSum != true)
                        {
                            clonedItem.QuantityDriver = QuantityDriverFactory.GetFactory().GetSuperiorCIQuantityDriver(job);
                        }
                        else
                        {
                            clonedItem.QuantityDriver = QuantityDriverFactory.GetFactory().GetFixedQuantityDriver(job);
                        }

                        // the job's policy decides whether the original data source is preserved
                        if (job.PreserveOriginalDataSource == true)
                        {
                            // The source's DataSource is kept only when the target job's policy
                            // asks for it and the value is not blank. A whitespace-only value
                            // falls back to the readable code of the source job, which is also the
                            // default when the policy is off.
                            string source = this.DataSource;

                            if (!string.IsNullOrWhiteSpace(source))
                            {
                                clonedItem.SetColumnValueDirect("DataSource", source);
                            }
                            else
                            {
                                clonedItem.SetColumnValueDirect("DataSource", Job.GetReadableCode(mJob));
                            }
                        }
                        else // default to the source job as the datasource
                        {
                            clonedItem.SetColumnValueDirect("DataSource", Job.GetReadableCode(mJob));
                        }

                        // ReferenceNumber records the source item's WBS code so the copy in the
                        // other job points back to where it came from.
                        clonedItem.SetColumnValueDirect("ReferenceNumber", WbsCode);

                        if (job != mJob)
                        {
                            // Alternate override items of the source are copied onto the clone.
                            AlternateOverrideCostItemFactory.GetFactory().CloneOverrideItems(this, clonedItem);
                        }
                    }

                    // Every copy that gets dependants starts with no as-built choice.
                    clonedItem.AllowAsBuiltChoiceId = (int)AllowAsBuiltChoices.None;

                    // mCloningQuantityRatio holds the takeoff quantity relative to the quantity
                    // that drives it, and GetGoodValue is passed 1 as its fallback. The branches
                    // are checked in order: first a pay-item-driven source under a non-root
                    // parent, then superior-CI on both sides, then a clone driven by a pay item
                    // that exists. For example, a takeoff of 50 against a converted pay item
                    // quantity of 100 gives 0.5.
                    if (this.QuantityDriver.IsPayItem == true && 
                        newParent != null && 
                        newParent.Parent != null)
                    {
                        // cost items have their own unit of measure and convert during clone operations.
                        clonedItem.mCloningQuantityRatio = GetGoodValue(TakeOffQuantity / ConvertPayItemQuantity(), 1);
                    }
                    else if (this.QuantityDriver.IsSuperiorCI == true &&
                            clonedItem.QuantityDriver.IsSuperiorCI == true &&
                            newParent != null)
                    {
                        // don't do unneccesary UOM conversions; 0 rel. error = 100% accuracy...
                        if (newParent.Parent != null)
                        {
                            // roll-up the root cost item...
                            if (Parent?.Parent == null)
                            {
                                // A source directly under a root item is given a ratio of 1.
                                clonedItem.mCloningQuantityRatio = 1;
                            }
                            // pull down the rolled-up quantity driver...
                            // when cloning roll-up controlling cost items, do not clone the quantity ratio of their parents.
                            else if (HasSavedQuantityRatio && 
                                     IsTakeOffQuantityZero && 
                                     ParentCostItem.IsTakeOffQuantityZero)
                            {
                                // When this item and its parent both have zero takeoff, the
                                // quotient cannot be used. Instead the saved ratio is scaled by
                                // the parent's unit factor, so the rolled-up quantity can still
                                // flow down to the clone.
                                clonedItem.mCloningQuantityRatio = SavedQuantityRatio.StoredValue * ParentCostItem.UnitOfMeasure.Factor;
                            }
                            else
                            {
                                // For example, a takeoff of 20 against a converted parent quantity
                                // of 4 gives a ratio of 5.
                                clonedItem.mCloningQuantityRatio = GetGoodValue(TakeOffQuantity / ConvertParentQuantity(), 1);
                            }
                        }
                        else
                        {
                            // A clone placed directly under a root parent is marked with positive
                            // infinity instead of a finite ratio.
                            clonedItem.mCloningQuantityRatio = double.PositiveInfinity;
                        }
                    }
                    else if (clonedItem.QuantityDriver.IsPayItem == true && clonedItem.PayItem != null)
                    {
                        // cost items have their own unit of measure and convert during clone operations.
                        clonedItem.mCloningQuantityRatio = GetGoodValue(TakeOffQuantity / ConvertPayItemQuantity(), 1);
                    }


                    // keep the saved quantity ratio relative to the unit of measure of the new parent
                    if (HasSavedQuantityRatio && newParent != null)
                    {
                        // The saved ratio is rescaled from the old parent's unit to the new
                        // parent's unit. For example, a stored 2 with an old factor of 1 and a new
                        // factor of 10 becomes 0.2.
                        clonedItem.SavedQuantityRatio = new Quantity(clonedItem, SavedQuantityRatio.StoredValue * Parent.UnitOfMeasure.Factor / newParent.UnitOfMeasure.Factor, ViewDependentValueType.Stored);
                    }

                    // Clearing PayItemCreatorUID means the clone has no creating pay item.
                    // VerifyCanBeDeleted looks up a pay item by this UID, so the pay-item-locked
                    // rule never blocks deleting the clone.
                    clonedItem.SetColumnValueDirect("PayItemCreatorUID", Guid.Empty);
                    
                    ((CostItemFactory)mFactory).SetCostItemCloned(clonedItem);

                    // Each immediate visible employment is cloned with its CostItemUID column
                    // pointing at the clone.
                    List<Employment> employments = GetImmediateVisibleEmployments(true);
                    foreach (Employment employment in employments)
                    {
                        employment.CloneTo(job, isMove, out ignore, "CostItemUID", clonedItem);
                    }

                    // When overwriting, the clone may already carry dependants. Employments whose
                    // UID matches none of the source's employments are deleted. Plugs, adjustments
                    // and trench calculations the source lacks are deleted too. ToList takes a
                    // snapshot first, so the deletions do not change the sequence being looped
                    // over.
                    if (AllowCloneOverwrite == true)
                    {
                        // remove employments not found in the source item...
                        var allowedSourceEmploymentUids =
                            new HashSet<Guid>(Employments.OfType<Employment>().Select(x => x.UID));
                        foreach (Employment employment in clonedItem.Employments.OfType<Employment>()
                            .Where(e => !allowedSourceEmploymentUids.Contains(e.UID)).ToList())
                        {
                            employment.Delete(clonedItem, true);
                        }

                        // Delete inappropriate plugs/adjustments/trenches
                        if (CostItemPlug == null)
                        {
                            clonedItem.DeletePlug();
                        }

                        if (Adjustment == null)
                        {
                            clonedItem.DeleteAdjustment();
                        }

                        if (GetTrenchCalc() == null)
                        {
                            clonedItem.GetTrenchCalc()?.Delete(this);
                        }
                    }

                    // The notes are cloned through the ParentUID column, after CloneTo cleared the
                    // clone's cached notes above.
                    CostItemNotes.CloneTo(job, isMove, out ignore, "ParentUID", clonedItem);

                    var trenchCalc = GetTrenchCalc();
                    // A trench calculation, if the source has one, is cloned onto the clone
                    // through CostItemUID.
                    trenchCalc?.CloneTo(job, isMove, out ignore, "CostItemUID", clonedItem);

                    using (new BatchHelper(job, WbsDetailAssignmentFactory.GetFactory()))
                    {
                        // The set starts with the clone's existing assignments. Any assignment
                        // that CloneTo returns is taken out of the set. What remains had no
                        // counterpart on the source and is deleted, editable ones first, because
                        // OrderByDescending on a bool puts true before false.
                        var wbsDetailCache = new HashSet<WbsDetailAssignment>(clonedItem.GetWbsDetailAssignments());
                        foreach (WbsDetailAssignment wbsDetailAssignment in GetWbsDetailAssignments())
                        {
                            var wbsDetailClone = (WbsDetailAssignment)wbsDetailAssignment.CloneTo(job, isMove, out ignore, "CostItemUID", clonedItem);
                            if (wbsDetailClone != null)
                            {
                                wbsDetailCache.Remove(wbsDetailClone);
                            }
                        }

                        wbsDetailCache.OrderByDescending(w => w.AllowEditing).ToList().ForEach(w => w.Delete(null, false));
                    }

                    CostItemPlug costItemPlug = CostItemPlug;
                    if (costItemPlug != null)
                    {
                        // The plug is cloned inside its own batch over the plug factory.
                        using (new BatchHelper(job, CostItemPlugFactory.GetFactory()))
                        {
                            costItemPlug.CloneTo(job, isMove, out ignore, "CostItemUID", clonedItem);
                        }
                    }

                    CostItemAdjustment costItemAdjustment = Adjustment;
                    if (costItemAdjustment != null)
                    {
                        costItemAdjustment.CloneTo(job, isMove, out ignore, "CostItemUID", clonedItem);
                        // Cached values are recalculated on the clone only when an adjustment was
                        // copied.
                        clonedItem.CacheValues();
                    }

                    if (newParent != null)
                    {
                        if (!ReferenceEquals(CurrentAllocationAssignment, null) && newParent.UID != clonedItem.ParentUID)
                        {
                            // For an allocation clone whose ParentUID does not match the new
                            // parent's UID, ParentUID is cleared.
                            clonedItem.SetColumnValueDirect("ParentUID", Guid.Empty);
                        }
                    }

                    if (!ReferenceEquals(newParent, null) && ((CostItem)newParent).PredefinedID == (int)CostItem.PredefinedItemIds.RequiredEmploymentRuleGroup)
                    {
                        // A clone placed under a required-employment rule group takes that group's
                        // predefined ID. It also gets an explicit parent, is not a CBS item and
                        // has no assembly.
                        clonedItem.Parent = (CostItem)newParent;
                        clonedItem.PredefinedID = (int)CostItem.PredefinedItemIds.RequiredEmploymentRuleGroup;
                        clonedItem.IsCBSItem = false;
                        clonedItem.CostItemAssemblyUID = Guid.Empty;
                    }

                    // quote cost items are turned into plugged cost items in the target job.
                    if (clonedItem.CostSource.IsQuote)
                    {
                        // A quote cost item becomes plugged in the target job. The plug cost
                        // source is set, then SetPluggedValue(0, 0) is called. The quoted price,
                        // bond, conditions and taxes are then written to the subcontract
                        // categories looked up by name. For example, a quoted price of 1200
                        // becomes a 1200 plug under Subcontract Price.
                        clonedItem.SetCostSource(CostSourceFactory.GetFactory().GetPlugCostSource(job), false);
                        clonedItem.SetPluggedValue(0, 0); 
                        CostCategory subcontractPriceCostCategory = CostCategoryManager.GetCostCategory("Subcontract Price");
                        CostCategory subcontractBondCostCategory = CostCategoryManager.GetCostCategory("Subcontract Bond");
                        CostCategory subcontractConditionCostCategory = CostCategoryManager.GetCostCategory("Subcontract Conditions");
                        CostCategory subcontractTaxesCostCategory = CostCategoryManager.GetCostCategory("Subcontract Taxes");
                        // subcontractor cost categories are carried over as plugged values.
                        clonedItem.SetPluggedValue(subcontractPriceCostCategory.Index, QuotedPrice.StoredValue); 
                        clonedItem.SetPluggedValue(subcontractBondCostCategory.Index, QuotedBond.StoredValue);
                        clonedItem.SetPluggedValue(subcontractConditionCostCategory.Index, QuotedConditions.StoredValue);
                        clonedItem.SetPluggedValue(subcontractTaxesCostCategory.Index, QuotedTaxes.StoredValue);
                    }

                    // These recalculations run only after every dependant has been attached, since
                    // they read the clone's employments and costs.
                    clonedItem.CalculateCanHaveHours();
                    clonedItem.UpdateIsDelta();

                    clonedItem.IgnoreManEquipCountChanged = false;

                    // Only a clone with no phase code taken from an existing allocation instance
                    // gets an automatically assigned one.
                    if (preservedPhaseCode == null)
                    {
                        clonedItem.AssignAutoPhaseCode();
                    }
                    else
                    {
                        clonedItem.PhaseCode = preservedPhaseCode;
                    }

                    if (clonedItem.IsPredefined)
                    {
                        // refresh the cost items stored by the price calculator
                        var priceCalculator = PayItemFactory.GetFactory().GetPriceCalculatorRedux(job);
                        // A predefined clone changes what the target job's price calculator holds,
                        // so its stored cost items are refreshed.
                        priceCalculator.RefreshStoredCostItems();
                    }

                    QuoteGroupTagFactory quoteGroupFactory = QuoteGroupTagFactory.GetFactory();
                    // Quote group utilization is updated from the source job's group to the
                    // clone's group in the target job.
                    quoteGroupFactory.UpdateUtilization(mFactory, mJob, this.QuoteGroupUID, job, clonedItem.QuoteGroupUID);

                    clonedItem.UpdateAccountQuantity(true);
                }
            }

            // Subject items are loaded only once the batch has been disposed.
            clonedItem?.FactoryLoadSubjectItems();

            return clonedItem;
        }
        #endregion


        #region CopyChildren
        /// <summary>
        /// Rebuilds this item's descendants under copyTo. Each eligible child is cloned into
        /// copyTo's job, parented to copyTo, and then copies its own children under its clone. The
        /// children array is read once at the start, so clones added during the loop are not
        /// iterated.
        /// </summary>
        internal void CopyChildren(CostItem copyTo)
        {
            bool ignore;
            CostItem[] children = this.ChildCostItems;
            ArrayList clones = new ArrayList();
            // When a library job is being imported, only auto-include children are copied; the
            // others are skipped together with their subtrees.
            bool isLibraryImport = JobFactory.GetFactory().IsImporting && mJob.IsLibraryJob;

            // Progress is shown only for a plain copy: not inside a CloneTo that already shows
            // insert progress, not an allocation copy, not an assembly component, and not a merge
            // preview.
            bool initProgress = !CostItemFactory.GetFactory().IsCloneToUsingInsertBusinessObjectsProgress &&
                                CurrentAllocationAssignment == null &&
                                !IsCostItemAssemblyComponent &&
                                !copyTo.IsMergePreview;

            // The finally block completes the progress dialog even if cloning throws.
            try
            {
                if (initProgress)
                {
                    ProgressBarDialog.Instance.Init(children.Length, UIContent.CostItemProgressTitleReproduceSubordinate);
                }

                foreach (CostItem child in children)
                {
                    // && binds tighter than ||. A child that is not an assembly employment is
                    // always taken. An assembly-employment child is taken only when there is no
                    // current assembly employment and the child is not an assembly component.
                    if (!child.IsCostItemAssemblyEmployment ||
                         CurrentCostItemAssemblyEmployment == null && !child.IsCostItemAssemblyComponent)
                    {
                        if (initProgress)
                        {
                            ProgressBarDialog.Instance.Step(string.Format(UIContent.CostItemProgressStepReproduceSubordinate, child.ReadableWbsCode));
                        }
                      
                        // A child is skipped when it is this item, when it equals copyTo, or when
                        // the factory counts it as already cloned. CloneTo reports copies to the
                        // factory through SetCostItemCloned. This keeps copying into this item's
                        // own subtree from copying the new copies again.
                        if (!ReferenceEquals(child, this) && !child.Equals(copyTo) && !((CostItemFactory)mFactory).IsCostAlreadyCloned(child))
                        {
                            if (isLibraryImport && !child.IsAutoInclude)
                            {
                                continue;
                            }
                            
                            CostItem clone = (CostItem)child.CloneTo(copyTo.JobAttachedTo, false, out ignore, "ParentUID", copyTo);
                            // IsScheduled updates stay suppressed on each clone until the whole
                            // level has been copied. After the loop they are re-enabled and copyTo
                            // updates once.
                            clone.mIsUpdateIsScheduledSuppressed = true;

                            if (copyTo.IsMergePreview)
                            {
                                // Clones made for a merge preview are marked as assembly
                                // employment previews and are not CBS items.
                                clone.PredefinedID = (int)PredefinedItemIds.AssemblyEmploymentPreview;
                                clone.IsCBSItem = false;
                            }

                            if (!ReferenceEquals(CurrentAllocationAssignment, null))
                            {
                                // Allocation copies are placed with MoveTo relative to the source
                                // child; other copies simply get copyTo as their parent.
                                clone.MoveTo(copyTo, child);
                            }
                            else
                            {
                                clone.Parent = copyTo;
                            }

                            clones.Add(clone);
                            // Recursion goes depth-first. Each call handles its own list of clones
                            // and its own UpdateIsScheduled on the clone it was given.
                            child.CopyChildren(clone);
                        }
                    }
                }

                // Everything has been cloned, so we can now update IsScheduled for all our clones...
                foreach (CostItem clone in clones)
                {
                    clone.mIsUpdateIsScheduledSuppressed = false;
                }

                copyTo.UpdateIsScheduled();
            }
            finally
            {
                if (initProgress)
                {
                    ProgressBarDialog.Instance.WorkCompleted();
                }
            }
        }
        #endregion

        #region GetLikeInstance Methods

        /// <summary>
        /// Finds the item in the target job that a clone of this item should reuse. With an
        /// allocation assignment, it returns the first item in this item's job whose
        /// DistributionSourceCostItemUID is this UID and whose allocation target matches the
        /// assignment's target. A predefined, unique dependent item is looked up by predefined ID
        /// in the target job. With ForceLikeInstance and a different job, the match is by WBS code.
        /// Otherwise it returns null.
        /// </summary>
        public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
        {
            CostItem retVal = null;
            if (CurrentAllocationAssignment != null)
            {
                var al = mFactory.GetBusinessObjects(mJob, "DistributionSourceCostItemUID", UID);
                retVal = al.OfType<CostItem>().FirstOrDefault(x => x.AllocationTargetCostItemUID == CurrentAllocationAssignment.TargetCostItemUID);
            }
            else if (PredefinedID > 0 && !IsCostItemAssemblyComponent && ((CostItemFactory)mFactory).IsUniqueDependentCostItem(job, (CostItem.PredefinedItemIds)PredefinedID))
            {
                retVal = ((CostItemFactory)mFactory).GetCostItemFromPredefinedId(job, (CostItem.PredefinedItemIds)PredefinedID);
                // A predefined lookup counts only if the item found is still predefined.
                if (retVal != null && retVal.PredefinedID == (int)PredefinedItemIds.None) { retVal = null; }
            }
            else if (mFactory.ForceLikeInstance == true)
            {
                // cost items cannot be retrieved by UID across jobs, so attempt to locate
                // a cost item with the same WBS code.
                CostItem ci = null;
                // Cost items cannot be fetched by UID across jobs, so a different job is searched
                // by WBS code. Any exception from the lookup is swallowed and leaves the result
                // null.
                if (job != mJob)
                {
                    // On a secured system, this may throw a SecurityException
                    try { ci = (CostItem)mFactory.GetBusinessObject(job, "WbsCode", WbsCode);}
                    catch(Exception) { }
                    
                    if (ci != null) { retVal = ci; }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Matches this item in the target job. When that job maintains CBS structure, a
        /// non-predefined item is matched by the UniqueIdentifier that CloneTo keeps. A predefined,
        /// unique dependent item is matched by its predefined ID. There is no WBS code fallback, so
        /// anything else returns null.
        /// </summary>
        internal CostItem GetLikeCostItem(Job job)
        {
            CostItem retVal = null;
            if (job.IsMaintainingCBSStructure && PredefinedID == (int)PredefinedItemIds.None)
            {
                retVal = (CostItem)mFactory.GetBusinessObject(job, "UniqueIdentifier", UniqueIdentifier);
            }
            else if (PredefinedID > 0 && !IsCostItemAssemblyComponent && ((CostItemFactory)mFactory).IsUniqueDependentCostItem(job, (CostItem.PredefinedItemIds)PredefinedID))
            {
                retVal = ((CostItemFactory)mFactory).GetCostItemFromPredefinedId(job, (CostItem.PredefinedItemIds)PredefinedID);
                if (retVal != null && retVal.PredefinedID == (int)PredefinedItemIds.None) { retVal = null; }
            }

            return retVal;
        }
        #endregion

        #region Delete Methods

        /// <summary>
        /// Runs the checks in order and throws BusinessObjectDeleteException at the first that
        /// fails: pay item lock, budgets, tracking, allocation distribution, then assembly
        /// employment. After that, either the quote verification or the base verification runs,
        /// never both.
        /// </summary>
        public override void VerifyCanBeDeleted()
        {
            bool shouldPerformQuotableObjectUtilsDeleteVerification = true;

            if (mJob.PayItemLocked)
            {
                // With pay items locked, an item created by an existing pay item can be deleted
                // only while that pay item is being deleted recursively. In that case the quote
                // check is skipped and the base verification runs instead.
                PayItem payItemMatch = PayItemFactory.GetFactory().GetPayItem(mJob, PayItemCreatorUID);
                if (payItemMatch != null)
                {
                    if (payItemMatch.IsDeletingRecursive() == false)
                    {
                        throw new BusinessObjectDeleteException(UIContent.JobPropertiesValidation, UIContent.CostItemDeleteJobPayItemLocked);
                    }
                    shouldPerformQuotableObjectUtilsDeleteVerification = false;
                }
            }

            // Once the original budget is established, an item with either an original or a
            // current budget cannot be deleted.
            if (mJob.IsOriginalBudgetEstablished)
            {
                if (HasOriginalBudget)
                {
                    throw new BusinessObjectDeleteException(UIContent.JobPropertiesValidation, string.Format(UIContent.CostItemDeleteOriginalBudgetExists, CustomTitlesManager.OriginalBudgetTitle));
                }

                if (HasCurrentBudget)
                {
                    throw new BusinessObjectDeleteException(UIContent.JobPropertiesValidation, string.Format(UIContent.CostItemDeleteCurrentBudgetExists, CustomTitlesManager.OriginalBudgetTitle));
                }
            }

            if (IsBeingTracked)
            {
                throw new BusinessObjectDeleteException(UIContent.JobPropertiesValidation, UIContent.CostItemDeleteJobTrackingDetailsExist);
            }

            if (IsAllocationDistribution)
            {
                // Deleting a distribution item directly is refused. It may go only when its target
                // is missing, when its target or source is being deleted, when an ancestor
                // starting at the distribution source item is being deleted, or when running on
                // the business object thread.
                if (AllocationTargetCostItem != null && !AllocationTargetCostItem.IsDeleting && !AllocationSourceCostItem.IsDeleting)
                {
                    // this CI could be the DistributionSourceCostItem 
                    // or any child down from it if we're at detail level,
                    // so test agaist all parents
                    if (!AnyParentInclusive(DistributionSourceCostItem,
                            (ci) => ci.IsDeleting) && !BusinessObjectRequestProcessor.IsBusinessObjectThread)
                    {
                        throw new BusinessObjectDeleteException(UIContent.JobPropertiesValidation,
                            UIContent.CostItemDeleteAllocationDistribution);
                    }
                }
            }

            if (IsCostItemAssemblyEmployment && !IsCostItemAssemblyEmploymentPreview)
            {
                // the assembly employment is being deleted directly by a user action in the UI... 
                // AMD employment is deleted first causing the employment to be deleted by delete propagation on the cost item
                // CI is deleted and causes the employment to be deleted by delete propagation (DeleteEx)

                if (((CostItem)Parent).IsCostItemAssemblyEmployment && !Parent.IsDeleting)
                {
                    if (PayItem?.IsDeleting != true)
                    {
                        if (GetCostItemAssemblySourceCostItem()?.IsDeleting != true && !BusinessObjectRequestProcessor.IsBusinessObjectThread)
                        {
                            throw new BusinessObjectDeleteException(UIContent.JobPropertiesValidation,
                                UIContent.CostItemDeleteCostItemAssemblyEmployment);
                        }
                    }
                }
            }

            // Quote verification runs only when the pay-item exemption did not apply and the item
            // can be quoted. It checks the quote and RFQ cost item factories.
            if (shouldPerformQuotableObjectUtilsDeleteVerification && IsQuoteable == true)
            {
                QuotableObjectUtils.VerifyCanBeDeleted(this,
                    BusinessObjectManager.Instance.GetFactory("QuoteCostItems"),
                    BusinessObjectManager.Instance.GetFactory("RFQCostItems"),
                    "ConfirmDeleteCostItemQuoteItems");
            }
            else
            {
                base.VerifyCanBeDeleted();
            }
        }

        /// <summary>
        /// Queries the progress factories each time it is read. It is true only when the first
        /// progress item for this cost item has at least one detail; further progress items are not
        /// inspected.
        /// </summary>
        public bool IsBeingTracked
        {
            get
            {
                ArrayList progressObjects = BusinessObjectManager.Instance.GetFactory("ProgressItems").GetBusinessObjects(mJob, "CostItemUID", UID);
                if (progressObjects.Count > 0)
                {
                    BusinessObjectFactory detailFactory = BusinessObjectManager.Instance.GetFactory("ProgressItemDetails");
                    BusinessObject progressObject = (BusinessObject)progressObjects[0];

                    if (detailFactory.GetBusinessObjectsCount(mJob, "ProgressItemUID", progressObject.UID) > 0)
                    {
                      return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Removes everything that belongs to this item before it goes. It returns parent, index,
        /// predefined flag and pay item in that order, and PostDelete reads them by those
        /// positions. Totals are stored into fields before any dependant is removed.
        /// </summary>
        protected override object[] DeleteEx(object caller)
        {
            this.mTotalCost = TotalCost;
            mPayCost = PayCost;

            // Cache away the stuff we need for post-delete
            object[] args = new object[]{ Parent, Index, IsPredefined, PayItem };

            List<Employment> employments;

            // Assembly cleanup is skipped while the factory is deleting a duplicate sub-assembly
            // employment.
            if (!CostItemFactory.GetFactory().mIsDeletingDuplicateSubAssemblyEmployment)
            {
                // detach the cost item assembly employment first
                if (IsCostItemAssemblyEmployment && !IsCostItemAssemblyEmploymentPreview)
                {
                    // Only the top item of an assembly employment, whose employment UID differs
                    // from its parent's, deletes the employment, and only when that employment is
                    // not in the middle of being employed.
                    if (CostItemAssemblyEmploymentUID != ((CostItem)Parent).CostItemAssemblyEmploymentUID)
                    {
                        CostItemAssemblyEmployment assemblyEmployment = GetCostItemAssemblyEmployment();
                        if (assemblyEmployment != null && !assemblyEmployment.IsEmploymentInProgress)
                        {
                            assemblyEmployment.Delete(this, true);
                        }
                    }
                }

                // Sub-assemblies whose ParentCostItemUID is this item have their parent assembly
                // employments deleted inside one batch.
                List<CostItemSubAssembly> subAssemblies = CostItemSubAssemblyFactory.GetFactory().GetBusinessObjects(mJob, "ParentCostItemUID", UID).OfType<CostItemSubAssembly>().ToList();
                if (subAssemblies.Any())
                {
                    using (new BatchHelper(mJob, CostItemAssemblyEmploymentFactory.GetFactory(), CostItemSubAssemblyFactory.GetFactory()))
                    {
                        foreach (var subAssembly in subAssemblies)
                        {
                            subAssembly.GetParentCostItemAssemblyEmployment()?.Delete(this, true);
                        }
                    }
                }
            }

            employments = GetImmediateVisibleEmployments(false);

            // Employments are deleted one at a time from the front of the list taken above.
            while (employments.Count > 0)
            {
                employments[0].Delete(this, true);
                employments.RemoveAt(0);
            }

            // ToList snapshots each query before deleting, so the deletions cannot change the
            // sequence being looped over.
            foreach (ShiftRateCalculator calc in ShiftRateCalculatorFactory.GetFactory().GetBusinessObjects(mJob,
                    "CostItemUID", this.UID).OfType<ShiftRateCalculator>().ToList())
            {
                calc.Delete(this, true);
            }

            if (this.CostItemPlug != null)
            {
                this.CostItemPlug.Delete(this, true);
            }

            if (Adjustment != null)
            {
                Adjustment.Delete(this, true);
            }

            CostItemNotes.Delete(this, true);

            using (new BatchHelper(mJob, WbsDetailAssignmentFactory.GetFactory()))
            {
                foreach (WbsDetailAssignment wbsDetailAssignment in GetWbsDetailAssignments().ToList())
                {
                    wbsDetailAssignment.Delete(this, true);
                }
            }

            // Child cost items are deleted through Delete, which takes each child through this
            // same path recursively.
            foreach (CostItem ci in ChildCostItems)
            {
                ci.Delete(this, true);
            }

            if (mParent == null)
            {
                // The parent is loaded from ParentUID when not cached, because
                // UpdateQuantityFlagWarning is called on it below.
                mParent = CostItemFactory.GetFactory().GetCostItem(mJob, ParentUID);
            }

            // Every schedule relation that has a component pointing at this item is deleted as a
            // whole relation.
            foreach (ScheduleRelation relation in ScheduleRelationComponentFactory.GetFactory().GetBusinessObjects(mJob, "CostItemUID", this.UID).OfType<ScheduleRelationComponent>().Select(x => x.Relation).ToList())
            {
                relation.Delete(this, true);
            }
            mSecondaryUmProvider.Delete();

            mParent.UpdateQuantityFlagWarning();

            ((CostItemFactory)mFactory).OnSubjectItemDeleted(this);

            // Quote and RFQ items that refer to this item are removed.
            QuotableObjectUtils.Delete(this,
                BusinessObjectManager.Instance.GetFactory("QuoteCostItems"),
                BusinessObjectManager.Instance.GetFactory("RFQCostItems"));

            // since we are pulling ALL children, the relative order of clean up between
            // allocation business objects and the CIs is irrelevant between parents and
            // children
            using (new BatchHelper(mJob, AllocationAssignmentFactory.GetFactory()))
            {
                // Assignments are removed before distributions, all within one allocation batch.
                GetAllocationSourceAssignments().ForEach(x => x.Delete(this, true));
                GetAllocationTargetAssignments().ForEach(x => x.Delete(this, true));

                GetAllocationSourceDistributions().ForEach(x => x.Delete(this, true));
                GetAllocationDetailDistributions().ForEach(x => x.Delete(this, true));
            }

            // Calculation links that refer to this item are deleted last.
            CostItemAssemblyCalculationLinkFactory.GetFactory().DeleteLinks(this);
            
            return args;
        }

        /// <summary>
        /// Unpacks the array built by DeleteEx by position. A surviving parent gets its costs
        /// marked dirty, its child WBS codes renumbered from the old index, its leaf state
        /// recalculated, and its plug days reset when they are auto-calculated. A parent that is
        /// already deleted is skipped.
        /// </summary>
        protected override void PostDelete(object caller, object[] args)
        {
            CostItem parent = (CostItem)args[0];
            int costItemWasIndex = (int)args[1];
            if (parent != null && parent.IsDeleted == false)
            {
                parent.SetCostsDirty();
                parent.UpdateChildWbsCodes(IsPredefinedOnTop, costItemWasIndex);
                parent.CalculateIsLeaf();
                parent.SetDBECostsDirty();
                if (parent.IsPlugDaysAutoCalculated)
                {
                    parent.ResetPlugDays();
                }
            }

            // Deleting a predefined item changes what the price calculator holds, so its stored
            // cost items are refreshed.
            if ((bool)args[2])
            {
                var priceCalculator = PayItemFactory.GetFactory().GetPriceCalculatorRedux(mJob);
                priceCalculator.RefreshStoredCostItems();
            }

            PayItem deletedPayItem = args[3] as PayItem;
            // The pay item this cost item belonged to recalculates its earnings only if the pay
            // item still exists.
            if (deletedPayItem != null && !deletedPayItem.IsDeleted)
            {
                // recalculate the earnings of the pay item this cost item belonged to.
                deletedPayItem.RequestEarningsCalculation();
            }

            UpdateAccountQuantity(true);

            // update the quote group utilization for the deleted cost item
            QuoteGroupTagFactory quoteGroupFactory = QuoteGroupTagFactory.GetFactory();
            // The same call as in CloneTo, with no target job and Guid.Empty, releases this item's
            // quote group utilization.
            quoteGroupFactory.UpdateUtilization(mFactory, mJob, this.QuoteGroupUID, null, Guid.Empty);

            if (IsCostItemAssemblyComponent)
            {
                CostItemSubAssemblyFactory subAssemblyFactory = CostItemSubAssemblyFactory.GetFactory();

                // Items cloned from this assembly component carry its UID as
                // CostItemAssemblySourceCostItemUID, which CloneTo sets. They lose that link and
                // their sub-assembly relationship.
                foreach (CostItem child in
                    mFactory.GetBusinessObjects(mJob, "CostItemAssemblySourceCostItemUID", UID).OfType<CostItem>().ToArray())
                {
                    child.CostItemAssemblySourceCostItemUID = Guid.Empty;
                    child.CostItemSubAssemblyRelationshipUID = Guid.Empty;
                }

                subAssemblyFactory.UpdateSubAssemblyPositionReferences(this);

                CostItemAssembly assembly = GetCostItemAssembly();

                // Security fields are updated only on an assembly that is not itself being
                // deleted.
                if (assembly != null && !assembly.IsDeleting)
                {
                    assembly.UpdateSecurityFields();
                }
            }

        }
        /// <summary>
        /// Does nothing when there is no default account. Otherwise it tells that account its
        /// utilization changed, passing recalcIsUtilized through. Both CloneTo and PostDelete pass
        /// true.
        /// </summary>
        private void UpdateAccountQuantity(bool recalcIsUtilized)
        {
            //roll down (from the quantity account attached to this cost item on deletion)
            if (DefaultAccount != null)
            {
                DefaultAccount.OnUtilizationUpdated(true, recalcIsUtilized);
            }
        }

 
        #endregion

        /// <summary>
        /// Every newly created item gets its notes object here. CloneTo copies the source's notes
        /// onto a clone, and DeleteEx deletes them through CostItemNotes.
        /// </summary>
        protected override void CreateChildren()
        {
            mCostItemNotes = CostItemNotesFactory.GetFactory().CreateCostItemNotes(mJob, this);
        }
    }
}
