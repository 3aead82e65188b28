/*
 * Inserts cost items, employments, resources and assemblies into a job by employ, clone or move,
 * copies cost items within or between jobs, and builds, applies and removes merge previews.
 * InsertBusinessObjects is the central path. It opens batch operations on several factories and
 * sets the reproduction options from the user responses. It then dispatches each object by its
 * action flags. In nested finally blocks it reproduces dependent assignments, restores the saved
 * state, ends the batches in reverse order and may raise the cost-items-moved event. The
 * CopyCostItem overloads all funnel into the seven-argument version. Each merge operation is a
 * Request method that hands a Work method, named by string, to RequestWork.
 */
using System;
using System.Text;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices;
using TalvoNix.ResourceServices;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices
{
    /// <summary>
    /// Summary description for CostItemFactory.
    /// </summary>
    public partial class CostItemFactory :
        BusinessObjectFactory, IDirtyManager, IBareBonesFactory, IQuoteableFactory
    {
        /// <summary>
        /// Throws a BusinessObjectException for the first cost item that breaks a pay-item lock
        /// rule, and does nothing when the job is not pay-item locked. Objects must hold only
        /// CostItem instances, because the foreach loops cast each element.
        /// </summary>
        private void ValidatePayItemLocked(Job job, CostItem parentCostItem, ArrayList objects, InsertActionFlags action)
        {
            if (!job.PayItemLocked) return;

            // The InsertBefore bit means the items go beside the parent item rather than under it,
            // which is why the container checked later is the parent's own parent.
            bool isMoveOrCopy = (action & InsertActionFlags.InsertBefore) > 0;
            bool isMove = (action & InsertActionFlags.MoveBusinessObjects) > 0;

            if (isMoveOrCopy)
            {
                //  make sure that item has already been assigned to a logical place
                foreach (CostItem costItem in objects)
                {
                    // The test on the parent's pay item and level one does not depend on the loop
                    // item, so it gives the same answer on every pass. Only the
                    // predefined-item-under-WBS-"1" exemption differs per item, and the first
                    // non-exempt item throws.
                    Guid parentUID = parentCostItem.PayItemUID;
                    if (!parentUID.Equals(Guid.Empty) && parentCostItem.IsLevelOne)
                    {
                        if (!(costItem.IsPredefined && (parentCostItem.WbsCode == "1")))
                            throw new BusinessObjectException(costItem, this, string.Format(UIContent.CostItemPayItemLockedJobCopyOrMoveBeforeAssignedLevelOne, 
                                job.Code, costItem.ReadableName, costItem.ReadableWbsCode, GetInsertActionVerb(action), parentCostItem.ReadableName, parentCostItem.WbsCode));
                    }
                }
            }

            // Only the move bit is tested here, so a plain copy into a locked job may still carry
            // items that a pay item created.
            if (isMove)
            {
                //  CostItem created by PayItems can't be moved
                foreach (CostItem costItem in objects)
                {
                    if (costItem.PayItemCreatorUID != Guid.Empty)
                        throw new BusinessObjectException(costItem, this, string.Format(UIContent.CostItemPayItemLockedJobMoveCreatedByPayItem, job.Code,
                            costItem.ReadableName , costItem.ReadableWbsCode));
                }
            }

            //  when inserting into a PayItem you can have at most 1 child cost item
            CostItem insertIntoCostItem = isMoveOrCopy ? parentCostItem.ParentCostItem : parentCostItem;
            // For a before-insert next to a top item, the parent's parent can be null, and then
            // this rule is skipped.
            if (insertIntoCostItem != null && insertIntoCostItem.PayItemCreatorUID != Guid.Empty)
            {
                // A container whose PayItem is null counts as having no children and passes.
                int childCount = insertIntoCostItem.PayItem == null ? 0 : insertIntoCostItem.PayItem.ChildCount;
                if (childCount > 0)
                {
                    // OfType skips non-CostItem entries, so if no cost item is present nothing is
                    // thrown even when the container already has a child.
                    CostItem costItem = objects.OfType<CostItem>().FirstOrDefault();
                    if (costItem != null)
                    {
                        throw new BusinessObjectException(costItem, this, string.Format(UIContent.CostItemPayItemLockedJobCopyOrMoveToSubordinateOfAssigned, 
                            job.Code, costItem.ReadableName, costItem.ReadableWbsCode, 
                                GetInsertActionVerb(action), insertIntoCostItem.ReadableName, insertIntoCostItem.WbsCode));
                    }
                }
            }
        }

        #region CloneToProgressBar

        /// <summary>
        /// Clone mode is on whenever the interval is positive.
        /// SetInsertBusinessObjectsProgressInterval turns it on, and the end of
        /// InsertBusinessObjects turns it off again by zeroing the interval.
        /// </summary>
        internal bool IsCloneToUsingInsertBusinessObjectsProgress
        {
            get { return InsertBusinessObjectsProgressInterval > 0; }
        }

        int InsertBusinessObjectsProgressInterval { get; set; }
        int InsertBusinessObjectsProgressCount { get; set; }

        /// <summary>
        /// Returns true on the first call and on every call whose count is a multiple of the
        /// interval. With interval 5 that is counts 1, 5, 10, 15 and so on, so the caller steps the
        /// bar only on those calls.
        /// </summary>
        internal bool IncrementCloneToProgress()
        {
            if (!IsCloneToUsingInsertBusinessObjectsProgress)
                return false;

            InsertBusinessObjectsProgressCount++;
            return InsertBusinessObjectsProgressCount == 1 || (InsertBusinessObjectsProgressCount % InsertBusinessObjectsProgressInterval == 0);
        }

        /// <summary>
        /// Returns the number of steps the progress bar is initialised with. When no subordinate
        /// cost items exist, the interval stays 0 and one step per object is returned, and the main
        /// insert loop does the stepping. Otherwise the count of cost items drives the interval.
        /// </summary>
        private int SetInsertBusinessObjectsProgressInterval(ArrayList objects)
        {
            int loopCount = objects.Count;

            //  this is WAY too slow to be used every time a clone to occurs
            int subordinateCostItemCount = objects.OfType<CostItem>().Sum(x => x.GetAllChildCostItemsInclusive().Count());
            if (subordinateCostItemCount == 0)
                InsertBusinessObjectsProgressInterval = 0;
            else
            {
                int maxSteps = 98;  //  1 for begin + 98 for work + 1 for complete;
                loopCount = subordinateCostItemCount;
                InsertBusinessObjectsProgressCount = 0;

                // Example: 50 subordinates give interval 1 and 50 + 1 = 51 steps. 500 subordinates
                // give 98 work steps, interval 500 / 98 = 5 by integer division, plus 1 for
                // complete and 1 for first, so 100 steps.
                if (loopCount <= maxSteps)
                    InsertBusinessObjectsProgressInterval = 1;
                else
                {
                    loopCount = maxSteps;
                    InsertBusinessObjectsProgressInterval = subordinateCostItemCount / loopCount;
                    loopCount += 1; //  for complete
                }

                loopCount += 1;     //  for first
            }

            return loopCount;
        }

        #endregion

        //  Used for reproduction, move, placing a CostItem in an new CBSID, placing a CostItem in a different job after an git
        protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
        {
            // Collects every object this call creates or relocates. It is both the return value
            // and the payload of the cost-items-moved event.
            ArrayList insertedObjects = new ArrayList();

            //  custom user responses and config options
            bool useProgress = true.Equals(userResponses["UseProgress"]);
            // Each option is on only when its response is a boxed true. A missing key gives null,
            // which compares false.
            bool keepTakeOffQuantity = true.Equals(userResponses["KeepTakeOffQuantity"]);
            bool keepPayRules = true.Equals(userResponses["KeepPayRules"]);
            bool keepDefaultProperties = true.Equals(userResponses["KeepDefaultProperties"]);
            bool adjustEmployedQty = true.Equals(userResponses[CostItem.AdjustEmployedAssemblyMemberQuantityCode]);
            
            // The employment factory's flag is saved so the innermost finally can put it back,
            // whatever happens in between.
            bool originalAdjustEmployedQty = EmploymentFactory.GetFactory().mAdjustAssemblyMemberQuantities;

            bool anySibling = false;
            bool flag;

            // This is the starting index for the temporary ordering of items placed before a
            // sibling. It is taken from the target the first time a before-insert happens.
            double siblingIndex = 0;

            object inserted = null;

            // Set when a move puts an item under a parent attached to the same job as the item. It
            // gates the moved event in the finally block.
            bool isParentJob = false;

            // Gathers both the old and the new parents of moved employments, so their employment
            // sort order can be rebuilt once after the loop.
            LinkedHashSet<CostItem> parentsToReorder = new LinkedHashSet<CostItem>();    // for Employments
            // Caches the result of GetCopyTarget for each target cost item, so several objects
            // sent to the same target share one copy target within this call.
            Dictionary<CostItem, CostItem> copyTargetMap = new Dictionary<CostItem, CostItem>();
            List<CostItem> costItemsSiblingSetWithIndex = null;
            // Maps each source dependent to its copied or moved result. The pairs are used after
            // suppression is lifted to reproduce dependent assignments in one pass.
            Dictionary<DependentCostItemBase, DependentCostItemBase> dependentsToReproduceAnyAssignments = new Dictionary<DependentCostItemBase, DependentCostItemBase>();

            CostItem rootCostItem = GetRootCostItem(job);
            // Before-insert and move use only the first parent object as the target. Employ and
            // clone iterate every entry of parentObjects.
            CostItem realTargetCostItem = parentObjects != null && parentObjects.Count > 0 ? (CostItem)parentObjects[0] : null;

            //  if the target is null, default to the root cost item
            if (realTargetCostItem == null)
            {
                // Replacing parentObjects as well makes the employ and clone loops see the root as
                // their single target.
                realTargetCostItem = rootCostItem;
                parentObjects = new ArrayList(new object[] { realTargetCostItem });
            }
            
            // These batches open before the try block and close in the innermost finally, in the
            // reverse of this order.
            WbsDetailAssignmentFactory.GetFactory().BeginBatchOperation(job);
            ResourceFactory.GetFactory().BeginBatchOperation(job);
            DependentAssignmentFactory.GetFactory().BeginBatchOperation(job);
            EmploymentFactory.GetFactory().BeginBatchOperation(job);

            BeginBatchOperation(job, true);

            // The caller's suppression state is saved and suppression is forced on, so no item
            // reproduces its assignments during the loop. The finally block restores the saved
            // state first, then reproduces all collected pairs at once.
            bool suppressed = IsDependentAssignmentReproductionSuppressed(job);
            IsDependentAssignmentReproductionSuppressed(job, true);

            try
            {
                EmploymentFactory.GetFactory().mAdjustAssemblyMemberQuantities = adjustEmployedQty;

                mReproductionInfo.KeepPayRules = keepPayRules;
                mReproductionInfo.KeepQuantity = keepTakeOffQuantity;
                mReproductionInfo.KeepDefaultProperties = keepDefaultProperties;

                // This stays true only for the duration of the loop. The finally block resets it
                // together with KeepAll.
                mReproductionInfo.IsInProgress = true;

                // custom progress bar
                if (useProgress)
                {
                    // This call also switches on clone mode when the objects have subordinate cost
                    // items, which changes who steps the bar.
                    int loopCount = SetInsertBusinessObjectsProgressInterval(objects);

                    ProgressBarDialog.Instance.Init(loopCount, string.Format(UIContent.Reproducing, this.HumanReadableName));
                }
                
                foreach (object businessObj in objects)
                {
                    // Cleared for each object so a result from an earlier object is never recorded
                    // again. In clone mode the loop below does not step the bar, and that is left
                    // to calls of IncrementCloneToProgress.
                    inserted = null;

                    //  update progress bar
                    if (useProgress && !IsCloneToUsingInsertBusinessObjectsProgress)
                        ProgressBarDialog.Instance.Step(string.Format(UIContent.Reproducing, businessObj.ToString()));

                    // The target starts non-null. Once a before-move onto a job item clears it,
                    // every later object in the loop is skipped.
                    if (realTargetCostItem != null)
                    {

                        //  EMPLOY action
                        if ((action & InsertActionFlags.EmployResourceAndAssembly) > 0)
                        {
                            // Each resource or assembly is employed under every target in
                            // parentObjects, and all returned cost items are appended.
                            foreach (CostItem costItem in parentObjects)
                            {
                                if (businessObj is Resource)
                                {
                                    ArrayList costItems = costItem.EmployResource((Resource)businessObj);
                                    if (costItems != null)
                                        insertedObjects.AddRange(costItems);
                                }
                                else if (businessObj is ResourceAssembly)
                                {
                                    ArrayList costItems = costItem.EmployAssembly((ResourceAssembly)businessObj);
                                    if (costItems != null)
                                        insertedObjects.AddRange(costItems);
                                }
                            }

                            // Continue keeps an object from also going through the clone or move
                            // branches when several action bits are set.
                            continue;
                        }


                        //  CLONE action
                        if ((action & InsertActionFlags.CloneBusinessObjects) > 0)
                        {
                            foreach (CostItem costItem in parentObjects)
                            {
                                // An employment is cloned only under targets that accept it.
                                // Objects that are neither employments nor cost items are ignored
                                // here.
                                if (businessObj is Employment && costItem.VerifyEmployability((Employment)businessObj))
                                {
                                    Employment clone = ((Employment)businessObj).CloneTo(job, false, 
                                        out flag, costItem, keepTakeOffQuantity, true);

                                    if (clone != null)
                                        insertedObjects.Add(clone);
                                }
                                else if (businessObj is CostItem)
                                {
                                    if ((action & InsertActionFlags.InsertBefore) > 0)
                                    {
                                        if (!anySibling)
                                        {
                                            // The sibling index is read once, from the target the
                                            // items are placed before.
                                            siblingIndex = realTargetCostItem.Index;

                                            //  remember that after copy, for backing out in preview
                                            anySibling = true;
                                            if (costItemsSiblingSetWithIndex == null)
                                                costItemsSiblingSetWithIndex = new List<CostItem>();
                                        }

                                        // The copy always goes before the first target, whichever
                                        // parent object the loop is on.
                                        inserted = CopyCostItem(job, (CostItem)businessObj, true, true, realTargetCostItem);
                                    }
                                    else
                                    {
                                        CostItem target;
                                        // The cache key is the loop's parent object, so
                                        // GetCopyTarget runs once per distinct parent within this
                                        // call.
                                        if (!copyTargetMap.TryGetValue(costItem, out target))
                                        {
                                            target = GetCopyTarget(costItem, ref insertedObjects);
                                            copyTargetMap[costItem] = target;
                                        }
                                        
                                        inserted = CopyCostItem(job, (CostItem)businessObj, true, false, target);
                                    }

                                    if (inserted != null)
                                    {
                                        // Only dependent-to-dependent pairs are recorded. A later
                                        // copy of the same source replaces the earlier pair.
                                        if (inserted is DependentCostItemBase && businessObj is DependentCostItemBase)
                                            dependentsToReproduceAnyAssignments[(DependentCostItemBase)businessObj] = (DependentCostItemBase)inserted;

                                        insertedObjects.Add(inserted);
                                    }
                                }
                            }  //  end foreach

                            continue;
                        }

                        //  MOVE
                        if ((action & InsertActionFlags.MoveBusinessObjects) > 0)
                        {
                            //  pre-check
                            if (businessObj is Employment && realTargetCostItem.VerifyEmployability((Employment)businessObj))
                            {
                                // The old parent is recorded before the clone and the new target
                                // after it, so both parents get their employment order rebuilt.
                                Employment employment = (Employment)businessObj;

                                //  to reset employment sort order...
                                parentsToReorder.Add(employment.CostItem);

                                Employment newEmployment = employment.CloneTo(job, true, out flag, realTargetCostItem, keepTakeOffQuantity, true);
                                if (newEmployment != null)
                                    insertedObjects.Add(newEmployment);

                                // for l0/insert record
                                parentsToReorder.Add(realTargetCostItem);
                            }
                            else if (businessObj is CostItem)
                            {
                                CostItem costItem = businessObj as CostItem;

                                if (costItem != null)
                                {
                                    if ((action & InsertActionFlags.InsertBefore) > 0)
                                    {
                                        CostItem moveFromCostItem;
                                        // When the target is a job item, that item becomes the
                                        // move source's parent and the target becomes null. MoveTo
                                        // then gets no sibling, and the rest of the loop is
                                        // skipped.
                                        if (realTargetCostItem.IsJobItem)
                                        {
                                            moveFromCostItem = realTargetCostItem;
                                            realTargetCostItem = null;
                                        }
                                        else
                                        // Otherwise the item moves under the target's parent.
                                        moveFromCostItem = realTargetCostItem.ParentCostItem;

                                        // The sibling index comes only from a real, non-job-item
                                        // target.
                                        if (!anySibling && realTargetCostItem != null)
                                        {
                                            siblingIndex = realTargetCostItem.Index;

                                            //  remember that after move, for backing out in preview
                                            anySibling = true;
                                        }

                                        inserted = costItem.MoveTo(moveFromCostItem, realTargetCostItem);
                                        if (inserted != null)
                                        {
                                            if (inserted is DependentCostItemBase && businessObj is DependentCostItemBase)
                                                dependentsToReproduceAnyAssignments[(DependentCostItemBase)businessObj] = (DependentCostItemBase)inserted;

                                            insertedObjects.Add(inserted);

                                            // After a before-move onto a job item,
                                            // moveFromCostItem is that job item, so its job is
                                            // compared here.
                                            if (moveFromCostItem.JobAttachedTo == costItem.JobAttachedTo)
                                                isParentJob = true;
                                        }
                                    }
                                    else if (!job.IsMaintainingCBSStructure || (costItem.Level > job.MaintainCBSLevel && realTargetCostItem.Level >= job.MaintainCBSLevel))
                                    {
                                        // This branch runs only when the job does not keep its CBS
                                        // structure, or when the item sits below the kept level
                                        // and the target is at or below it. With MaintainCBSLevel
                                        // 2, a level-3 item moving into a level-2 target passes,
                                        // while a level-2 item is silently left in place.
                                        // Predefined items always go under the root, whatever the
                                        // target.
                                        if (costItem.IsPredefined)
                                        {
                                            costItem.Parent = rootCostItem;

                                            // Parent is read back to confirm the setter took the
                                            // new parent. An item the setter refused is neither
                                            // reported nor counted for the event.
                                            if (costItem.Parent == rootCostItem)
                                            {
                                                insertedObjects.Add(costItem);

                                                if (rootCostItem.JobAttachedTo == costItem.JobAttachedTo)
                                                    isParentJob = true;
                                            }
                                        }
                                        else
                                        {
                                            CostItem target;
                                            // The cache here is keyed by the shared target, so all
                                            // moved items under one target reuse one copy target.
                                            if (!copyTargetMap.TryGetValue(realTargetCostItem, out target))
                                            {
                                                target = GetCopyTarget(realTargetCostItem, ref insertedObjects);
                                                copyTargetMap[realTargetCostItem] = target;
                                            }

                                            costItem.Parent = target;

                                            if (costItem.Parent == target)
                                            {
                                                insertedObjects.Add(costItem);

                                                if (target.JobAttachedTo == costItem.JobAttachedTo)
                                                    isParentJob = true;
                                            }
                                        }
                                    }

                                }  //  end if (costitem != null)
                                
                            }  //  end if (businessObj is CostItem)
                        }  //  end if (move action)

                    }  //  end if (targetCostItem != null)

                }  //  end foreach

                //  for quick reorder the cost item that the move was made on
                if (anySibling)
                {
                    // Items placed before a sibling get evenly spaced fractional indices after the
                    // target's index. With index 4 and three objects, the step is 1 / (3 + 1) =
                    // 0.25, giving 4, 4.25 and 4.5.
                    if (costItemsSiblingSetWithIndex != null)
                    {
                        foreach (CostItem ci in costItemsSiblingSetWithIndex)
                        {
                            ci.mTempHelperIndex = siblingIndex;
                            siblingIndex += 1F / (costItemsSiblingSetWithIndex.Count + 1);
                        }
                    }
                    else
                    {
                        // Every entry of objects is cast to CostItem here, so this path expects
                        // cost items only.
                        foreach (CostItem ci in objects)
                        {
                            ci.mTempHelperIndex = siblingIndex;
                            siblingIndex += 1F / (objects.Count + 1);
                        }
                    }
                }

                //  reorder Employments, if needed
                if (parentsToReorder.Any())
                    EmploymentFactory.GetFactory().ReorderEmployments(job, parentsToReorder);
            }
            finally
            {
                // The caller's suppression state is restored before reproducing, so a caller that
                // had suppression on gets no reproduction at all.
                IsDependentAssignmentReproductionSuppressed(job, suppressed);

                try
                {
                    if (!IsDependentAssignmentReproductionSuppressed(job))
                    {
                        bool messageShown = false;
                        // Pairs are processed in the ordering of the dependent type itself. The
                        // attention message appears at most once: after the first successful
                        // reproduction whose template comes from another job, and only when user
                        // interaction is allowed.
                        foreach (DependentCostItemBase templateDependent in dependentsToReproduceAnyAssignments.Keys.OrderBy(ci => ci))
                        {
                            DependentCostItemBase targetDependent = dependentsToReproduceAnyAssignments[templateDependent];

                            if (DependentAssignmentFactory.GetFactory().ReproduceDependentAssignments(templateDependent, targetDependent) && !messageShown)
                            {
                                if (job != templateDependent.JobAttachedTo && UIHelper.IsUserInteractionAllowed)
                                {
                                    ErrorHandler.Instance.ShowError(UIContent.Attention, GetCopyDependentCustomMessage(job));
                                    messageShown = true;
                                }
                            }
                        }
                    }
                    // The nested finally below still runs if reproduction throws, so the batches,
                    // flags and progress bar are always wound down.
                    dependentsToReproduceAnyAssignments = null;
                }
                finally
                {
                    // In clone mode, this final step moves the bar to the calculating message
                    // before it completes.
                    if (IsCloneToUsingInsertBusinessObjectsProgress)
                        ProgressBarDialog.Instance.Step(UIContent.ProgressBarCalculating);

                    mReproductionInfo.KeepAll();
                    mReproductionInfo.IsInProgress = false;

                    EndBatchOperation(job);
                    EmploymentFactory.GetFactory().EndBatchOperation(job);
                    DependentAssignmentFactory.GetFactory().EndBatchOperation(job);
                    ResourceFactory.GetFactory().EndBatchOperation(job);
                    WbsDetailAssignmentFactory.GetFactory().EndBatchOperation(job);
                    EmploymentFactory.GetFactory().mAdjustAssemblyMemberQuantities = originalAdjustEmployedQty;

                    if (useProgress)
                    {
                        ProgressBarDialog.Instance.WorkCompleted();
                        // Zeroing both values turns off clone mode, so the next call starts
                        // without a stale interval.
                        InsertBusinessObjectsProgressCount = 0;
                        InsertBusinessObjectsProgressInterval = 0;
                    }

                    //  only fire the event if we moved a CostItem from one job to another
                    if (isParentJob)
                    {
                        // The handler receives every inserted object, not only the ones that were
                        // moved.
                        CostItemsMovedEventHandler evt = GetCostItemsMovedEventHandler(job);
                        if (evt != null)
                            evt(job, insertedObjects);
                    }
                }

            }

            return insertedObjects;
        }


        /// <summary>
        /// Copies under the job's root without a before-insert, by passing null as the parent.
        /// </summary>
        public CostItem CopyCostItem(Job job, CostItem srcCostItem, bool copyChildren)
        {
            return CopyCostItem(job, srcCostItem, copyChildren, false, null);
        }

        /// <summary>
        /// Supplies throwaway lists, so callers that do not need the source/created pairing can
        /// omit them.
        /// </summary>
        public CostItem CopyCostItem(Job job, CostItem srcCostItem, bool copyChildren,
            bool insert, CostItem parentCostItem)
        {
            ArrayList sourceCostItems = null;
            ArrayList createdCostItems = null;

            return CopyCostItem(job, srcCostItem, copyChildren, insert, parentCostItem, ref sourceCostItems, ref createdCostItems);
        }


        /// <summary>
        /// Used for job-to-job move/copy
        /// </summary>
        public CostItem CopyCostItem(Job job, CostItem srcCostItem, bool copyChildren,
            bool insert, CostItem parentCostItem, ref ArrayList sourceCostItems, ref ArrayList createdCostItems)
        {
            // Stays null when the source is null, when the CBS rules block the copy, when no
            // ancestor has a counterpart in the job, or when a like item already exists and is
            // merged into.
            CostItem createdItem = null;

            // Lists passed in by the caller are cleared and refilled, so earlier contents are
            // lost.
            if (sourceCostItems == null)
                sourceCostItems = new ArrayList();
            else
                sourceCostItems.Clear();

            if (createdCostItems == null)
                createdCostItems = new ArrayList();
            else
                createdCostItems.Clear();

            if (srcCostItem != null)
            {
                if (parentCostItem == null)
                    parentCostItem = GetRootCostItem(job);

                // A cross-job copy into a job that keeps its CBS structure first looks for an
                // existing like item, then builds missing ancestors.
                if (job.IsMaintainingCBSStructure && srcCostItem.JobAttachedTo != job)
                {
                    //  for job-to-job move/copy we need to account that fact that the
                    //  job's UseCBSStructure may be differnt than the srcCostItem's job,
                    //  so we'll need to add "skeleton" CostItems where missing
                    //  do an existence check based on CBSID + pay item elements first

                    CostItem likeCostItem = srcCostItem.GetLikeCostItem(job);
                    // The walk goes up the source's parents until one has a like item in the job.
                    // The missing ancestors are stacked outermost first. Example: the source sits
                    // under C, which is under B, which is under A, and only A has a like item;
                    // this gives the sources [B, C] and an existing parent of like(A).
                    if (likeCostItem == null)
                    {
                        CostItem nextItem = (CostItem)srcCostItem.Parent;
                        CostItem existingParent = null;

                        while (nextItem != null && existingParent == null)
                        {
                            existingParent = nextItem.GetLikeCostItem(job);
                            if (existingParent == null)
                                sourceCostItems.Insert(0, nextItem);

                            nextItem = (CostItem)nextItem.Parent;
                        }

                        //  basically this loop takes care of making sure we're being properly supervised
                        if (existingParent != null)
                        {
                            // Each skeleton is copied without children under the one before it,
                            // and the created list ends up innermost first. The return value is
                            // the outermost new skeleton, not the copy of the source.
                            for (int i = 0; i < sourceCostItems.Count; i++)
                            {
                                //  ancestor level of: cost items, wbs immediately preceeding, wbs to link the
                                //  likeCostItem back to its level 1 ancestor
                                nextItem = (CostItem)sourceCostItems[i];

                                existingParent = nextItem.CopyToWithoutChildren(existingParent);
                                
                                //  track the cost items we created to act as the middleman between two or offset supervision paths
                                createdCostItems.Insert(0, existingParent);

                                if (createdItem == null)
                                    createdItem = existingParent;
                            }

                            //  finally put the likeCostItem in its proper place
                            if (copyChildren)
                            {
                                // With no skeletons needed, the copy of the source itself becomes
                                // the return value.
                                likeCostItem = srcCostItem.CopyTo(existingParent);
                                if (createdItem == null)
                                    createdItem = likeCostItem;
                            }
                            else
                            {
                                likeCostItem = srcCostItem.CopyToWithoutChildren(existingParent);
                                if (createdItem == null)
                                    createdItem = likeCostItem;
                            }
                        }
                    }
                    else
                    {
                        //  if the likecostitem does exist then just move the merge or update its properties
                        if  (copyChildren)
                            srcCostItem.CopyChildren(likeCostItem);
                        else if (srcCostItem.IsLeaf)
                            likeCostItem.CopyDetailsFromAnotherCostItem(srcCostItem);
                    }

                    // In every cross-job case the source and its counterpart head the two lists,
                    // so index 0 pairs them.
                    sourceCostItems.Insert(0, srcCostItem);
                    createdCostItems.Insert(0, likeCostItem);
                }
                else if (!job.IsMaintainingCBSStructure
                            || (srcCostItem.Level > job.MaintainCBSLevel 
                                && parentCostItem.Level >= job.MaintainCBSLevel))
                {
                    // Here parentCostItem is a sibling for the before-insert. The root has no
                    // parent, so a before-insert at the root falls back to copying under it.
                    if (insert && parentCostItem.Parent != null)
                        createdItem = srcCostItem.CopyBefore(parentCostItem);
                    else if (copyChildren)
                        createdItem = srcCostItem.CopyTo(parentCostItem);
                    else
                        createdItem = srcCostItem.CopyToWithoutChildren(parentCostItem);
                }
            }

            return createdItem;
        }

        #region Merge

        /// <summary>
        /// The work runs through RequestWork by method name, and its result is cast back to
        /// CostItem.
        /// </summary>
        public CostItem RequestCreateMergePreview(Job job, CostItem costItem, MergeCostItemInfo info)
        {
            return (CostItem)RequestWork(new Job[] { job }, this, "CreateMergePreviewWork", true, job, costItem, info);
        }
        public CostItem CreateMergePreviewWork(Job job, CostItem costItem, MergeCostItemInfo info)
        {
            CostItem mergePreviewCostItem = null;
            // The pay item and employment factories stay batched while the preview tree is cloned.
            using (new BatchHelper(job, PayItemFactory.GetFactory(), EmploymentFactory.GetFactory()))
            {
                CostItem disconnectedMergePreviewCostItem = CreateDisconnectedMergePreviewCostItem(job, costItem);

                // The saved reproduction settings are copied, switched to keep everything for the
                // clone, and restored in the finally block even if cloning throws.
                ReproductionInfo savedReproductionInfo = SavedReproductionInfo.Clone();
                try
                {
                    SavedReproductionInfo.KeepAll();
                    SavedReproductionInfo.IsInProgress = true;

                    // The item is cloned under a disconnected parent, and then its children are
                    // copied under the clone, giving a full preview tree outside the job's
                    // structure.
                    mergePreviewCostItem = (CostItem) costItem.CloneTo(job, false, out bool cloned, "ParentUID", disconnectedMergePreviewCostItem);
                    costItem.CopyChildren(mergePreviewCostItem);
                }
                finally
                {
                    SavedReproductionInfo.SetFromOther(savedReproductionInfo);
                }
            }

            // The merge info is attached after the batch ends, so EvaluateMerge sees the finished
            // tree.
            mergePreviewCostItem.MergeCostItemInfo = info;

            MergeUtil.EvaluateMerge(job, mergePreviewCostItem, costItem);

            return mergePreviewCostItem;
        }

        /// <summary>
        /// A null list is sent as the Type object for List&lt;string&gt; rather than as null.
        /// </summary>
        public void RequestPopulateMergePreview(CostItem previewItem, CostItem costItem, List<string> columnFieldsToCompare, List<string> manHourFactorsToCompare, List<string> payRulesToCompare)
        {
            //  Note:  this is a void request!
            RequestWork(new Job[] { costItem.JobAttachedTo }, this,
                                        "PopulateMergePreviewWork", true, false, null, new object[] { previewItem, costItem, columnFieldsToCompare, 
                                        (object)manHourFactorsToCompare ?? typeof(List<string>), 
                                        (object)payRulesToCompare ?? typeof(List<string>) });
        }
        public void PopulateMergePreviewWork(CostItem previewItem, CostItem costItem, List<string> columnFieldsToCompare, List<string> manHourFactorsToCompare, List<string> payRulesToCompare)
        {
            // The cost source is looked up from the merge info's UID, and a plug source takes the
            // plug comparison path.
            if (CostSourceFactory.GetFactory().GetCostSource(previewItem.JobAttachedTo, previewItem.MergeCostItemInfo.CostSourceUID).IsPlug)
                MergePreviewPlug(previewItem, costItem, columnFieldsToCompare);
            else
                MergePreviewDetail(previewItem, costItem, columnFieldsToCompare, manHourFactorsToCompare, payRulesToCompare);
        }

        public void RequestUpdateMergePreview(Job job, CostItem costItem, CostItem previewItem, List<string> columnFieldsToCompare, List<string> payRules, List<string> manHourFactors)
        {
            RequestWork(new Job[] { job }, this, "UpdateMergePreviewWork", true, job, 
                                            costItem, previewItem, columnFieldsToCompare, 
                                            (object)payRules ?? typeof(List<string>), 
                                            (object)manHourFactors ?? typeof(List<string>));
        }
        /// <summary>
        /// Notes are built as the parent's notes followed by one entry per child, then shortened
        /// with ellipses to the Notes column length. The unit of measure comes from the first child
        /// unless KeepSuperiorUM is set, in which case the merged item keeps its own.
        /// </summary>
        private void UpdateMergePreviewWork(Job job, CostItem costItem, CostItem previewItem, List<string> columnFieldsToCompare, List<string> payRules, List<string> manHourFactors)
        {
            IEnumerable<WbsDetailAssignment> wdas = costItem.GetWbsDetailAssignments();
            ArrayList childCostItems = GetAllChildCostItems(costItem, false, false);

            StringBuilder sb = new StringBuilder();
            MergeCostItemInfo mergeCostItemInfo = previewItem.MergeCostItemInfo;

            // Man-hour factors are not compared for plug sources.
            if (previewItem.CostSource.IsPlug)
                manHourFactors = null;
            
            AddParentNotes(costItem, sb, mergeCostItemInfo);
            foreach (CostItem childCostItem in childCostItems)
            {
                CreateNotes(
                    job, 
                    sb, 
                    costItem,
                    childCostItem, 
                    mergeCostItemInfo, 
                    wdas,
                    columnFieldsToCompare, 
                    payRules,
                    manHourFactors);
            }
            previewItem.Notes = TalvoNix.UserInterface.Utility.AddEllipses(sb.ToString(), GetColumnInfo("Notes").Length);

            // set unit of measures
            var firstChildCostItem = childCostItems.OfType<CostItem>().FirstOrDefault();

            if (!previewItem.MergeCostItemInfo.KeepSuperiorUM)
                SetUnitOfMeasure(previewItem, previewItem.MergeCostItemInfo.KeepSuperiorUM, firstChildCostItem.UnitOfMeasure, firstChildCostItem.SecondaryUnitOfMeasureUID);
            else
                SetUnitOfMeasure(previewItem, previewItem.MergeCostItemInfo.KeepSuperiorUM, costItem.UnitOfMeasure, costItem.SecondaryUnitOfMeasureUID);
        }

        /// <summary>
        /// Deletion targets the preview's parent cost item rather than the preview itself.
        /// </summary>
        public void RequestDeleteMergePreview(Job job, CostItem previewItem)
        {
            RequestWork(new Job[] { job }, this, "DeleteBusinessObjects", true, job, new ArrayList { previewItem.ParentCostItem });
        }

        public void RequestApplyMergePreview(Job job, CostItem costItem, CostItem previewItem)
        {
            // The log entry names the merged item and is written without delay.
            string actionString = string.Format("Merged Cost Item {0}", ConstructLogDescriptor(costItem));

            bool delayLog = false;
            string logEntry = ConstructFormattedLogEntry(ToString(), actionString, null, null, null, null);
            RequestWork(new Job[] { job }, this, "ApplyMergePreviewWork", true, delayLog, logEntry, new object[] { job, costItem, previewItem });
        }
        public void ApplyMergePreviewWork(Job job, CostItem costItem, CostItem previewItem)
        {
            // validate that merge target has note children and if no, confirm with user a them being removed. 
            bool subordinateMergedCostItemIsLikeCostItem;
            // When the subordinates fail validation, the method returns before any change is made.
            if (!MergeUtil.ValidateMergeSubordinates(costItem, out subordinateMergedCostItemIsLikeCostItem))
                return;

            using (new BatchHelper(job, this, CostItemAdjustmentFactory.GetFactory(), PayItemFactory.GetFactory(), EmploymentFactory.GetFactory()))
            {
                // unaward all mapped cost items
                List<Guid> mappedCostItemsUid = costItem.ChildCostItems.Where(x => x.IsAwarded).Select(i => i.UID).ToList();
                // ToList never returns null. UIDs are gathered first and each item is fetched
                // again by UID to be unawarded before the children are deleted.
                if (mappedCostItemsUid != null)
                    foreach (Guid guid in mappedCostItemsUid)
                        QuotableObjectUtils.Unaward(GetCostItem(job, guid));

                // The children are copied into a new ArrayList, so deleting them does not alter
                // the collection being handed over.
                DeleteBusinessObjects(job, new ArrayList(costItem.ChildCostItems));
                
                costItem.QuantityDriver = previewItem.QuantityDriver;
                costItem.SetTakeOffQuantity(previewItem.TakeOffQuantity, false);
                costItem.SecondaryQuantity = previewItem.SecondaryQuantity;
                costItem.UnitOfMeasure = previewItem.UnitOfMeasure;
                // The secondary unit takes the preview's secondary unit UID.
                costItem.SecondaryUnitOfMeasureUID = previewItem.SecondaryUnitOfMeasureUID;

                costItem.CopyDetailsFromAnotherCostItem(previewItem);

                if (previewItem.CostSource.IsPlug)
                    costItem.SetPlugBillingRate(BillingInfoDrivers.StoredValue, ((Quantity)previewItem.CostItemPlug.BillingRateMarkup).StoredValue);

                // Passing the preview makes its notes and attribute values win, and a null preview
                // value falls back to the empty attributes table.
                UpdateDescriptiveAttributesWork(costItem, null, previewItem);
                double[] adjustmentAmounts = previewItem.GetAdjustmentAmounts();
                double[] adjustmentAmountsBilling = previewItem.GetAdjustmentAmountsBilling();

                // The billing array is indexed by the same positions, so both arrays must be at
                // least as long as the cost array.
                for (int i = 0; i < adjustmentAmounts.Length; i++)
                {
                    costItem.SetAdjustmentAmount(i, adjustmentAmounts[i]);
                    costItem.SetAdjustmentAmountBilling(i, adjustmentAmountsBilling[i]);
                }
                
                costItem.SetCostsDirty();

                costItem.Currency = previewItem.Currency;

                costItem.UpdateSecurityFields();
            }
        }

        /// <summary>
        /// Hashtable.Add throws on a repeated key, so the compared field list must not repeat a
        /// name or include Notes.
        /// </summary>
        public Hashtable BackupDescriptiveAttributes(CostItem costItem)
        {
            Hashtable attributes = new Hashtable();
            attributes.Add("Notes", costItem.Notes);
            foreach (string columnFieldToMerge in MergeUtil.AttributeFieldsToCompare)
                attributes.Add(columnFieldToMerge, costItem.GetColumnValue(columnFieldToMerge));

            return attributes;
        }

        public void RequestUpdateDescriptiveAttributes(Job job, CostItem costItem, Hashtable attributes)
        {
            // The Type object for CostItem fills the previewItem position of the work method.
            RequestWork(new Job[] { job }, this, "UpdateDescriptiveAttributesWork", true, costItem, attributes, typeof(CostItem));
        }
        /// <summary>
        /// For each field, a non-null preview value is used and otherwise the backed-up attribute.
        /// PayItemUID is never restored this way.
        /// </summary>
        private void UpdateDescriptiveAttributesWork(CostItem costItem, Hashtable attributes, CostItem previewItem)
        {
            costItem.Notes = previewItem?.Notes ?? attributes?["Notes"] as string;
            foreach (string columnFieldToMerge in MergeUtil.AttributeFieldsToCompare)
            {
                if (columnFieldToMerge != "PayItemUID")
                    GetColumnInfo(columnFieldToMerge).SetPropertyOnBusinessObject(costItem, previewItem?.GetColumnValue(columnFieldToMerge) ?? attributes?[columnFieldToMerge]);
            }
        }

        #endregion
    }
}
