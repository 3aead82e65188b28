/*
 * Collapses a preview cost item's child cost items into the preview item itself, using either a
 * plug strategy (child costs become per-unit plugged rates) or a detail strategy (child
 * employments are cloned onto, or combined with, employments on the preview item). Both strategies
 * read the options in the preview item's MergeCostItemInfo. Both sort the preview children and the
 * source item's children by HiddenSort, so that the child at each position in one list is paired
 * with the child at the same position in the other when discrepancy notes are built. Both then
 * delete the preview children and call SetPreviewItemProperties to write quantities, units, notes
 * and schedule dates. IsDifferent and GetDouble compare column values with a zero tolerance for
 * floating values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;


using DevExpress.Data;

namespace TalvoNix.CostItemServices
{
    /// <summary>
    /// Declaration of the CostItemFactory, which is a BusinessObject factory
    /// for the CostItem class. A factory creates instances of a business object
    /// and gives some methods for manipulating multiple instances of a class at once.
    /// </summary>
    public partial class CostItemFactory : BusinessObjectFactory, IQuoteableFactory, IDirtyManager, IBareBonesFactory
    {
        #region Private Methods

        // This method merges costItem into previewItem using a Plug strategy
        private void MergePreviewPlug(CostItem previewItem, CostItem costItem, List<string> columnFieldsToCompare)
        {
            // The job is shared by the batch, the cost source lookups and the deletion of the
            // children below.
            Job job = previewItem.JobAttachedTo;          

            // The preview children are summed and then deleted, while the source item's children
            // are only read to build discrepancy notes.
            ArrayList previewChildren = GetAllChildCostItems(previewItem, false, false);
            ArrayList costItemChildren = GetAllChildCostItems(costItem, false, false); 

            // These merge options drive every branch below: keeping the superior quantity or unit,
            // and which notes are produced.
            MergeCostItemInfo mergeInfo = previewItem.MergeCostItemInfo;          

            // The accumulated quantities are written to the preview item only when KeepSuperiorQty
            // is off, because SetPreviewItemProperties checks the same flag.
            double takeOffQty = 0.0;
            double secondaryQty = 0.0;
            // The unit starts as the preview item's own and is replaced by the first child's unit
            // only when KeepSuperiorUM is off.
            UnitOfMeasure takeOffUM = previewItem.UnitOfMeasure;
            Guid secondaryUMUID = previewItem.SecondaryUnitOfMeasureUID;

            // There is one slot per cost category, holding unadjusted cost, adjustment, billing
            // cost and billing adjustment, all indexed the same way.
            double[] costs = CostCategoryManager.CreateCostsArray();
            double[] adjustedCosts = CostCategoryManager.CreateCostsArray();
            double[] costsContractor = CostCategoryManager.CreateCostsArray();
            double[] adjustedCostsContractor = CostCategoryManager.CreateCostsArray();

            // Parent notes, per-child discrepancies and alerts collect here and become the preview
            // item's Notes in SetPreviewItemProperties.
            StringBuilder notes = new StringBuilder();

            // This is read before the children are deleted and is passed unchanged to every
            // CreateNotes call.
            IEnumerable<WbsDetailAssignment> parentWbsDetailAssignments = previewItem.GetWbsDetailAssignments();

            // Every change below happens inside this BatchHelper scope, which is disposed when the
            // merge returns or throws.
            using (BatchHelper batchHelper = new BatchHelper(job, EmploymentFactory.GetFactory()))
            {
                // The loop reads costItemChildren at the same index as the current preview child,
                // so both lists are sorted by the same field to line matching children up.
                previewChildren.Sort(new BusinessObjectFieldComparer(new string[] { "HiddenSort" }));
                costItemChildren.Sort(new BusinessObjectFieldComparer(new string[] { "HiddenSort" }));

                int counter = 0;                

                // Parent notes are appended before any child discrepancy, so they lead the final
                // notes text.
                AddParentNotes(costItem, notes, mergeInfo);

                foreach (CostItem subordinateCostItem in previewChildren)
                {
                    // These four arrays are indexed like costs, so one child's category slot adds
                    // into the same category slot of the totals.
                    double[] immediateCosts = subordinateCostItem.GetImmediateCosts();
                    double[] immediateAdjustedCosts = subordinateCostItem.GetAdjustmentAmounts();
                    double[] immediateCostsContractor = subordinateCostItem.GetUnadjustedTotalCostsBilling();
                    double[] immediateAdjustedCostsContractor = subordinateCostItem.GetAdjustmentAmountsBilling();

                    // The arrays are summed element by element, so two children with 300 and 500
                    // in one category leave 800 in that slot.
                    for (int i = 0; i < costs.Length; ++i)
                    {
                        costs[i] += immediateCosts[i];
                        adjustedCosts[i] += immediateAdjustedCosts[i];

                        costsContractor[i] += immediateCostsContractor[i];
                        adjustedCostsContractor[i] += immediateAdjustedCostsContractor[i];
                    }

                    // A child adds quantity only if its unit can contribute to the source item's
                    // unit; children in other units still add their costs.
                    if (!mergeInfo.KeepSuperiorQty && Account.CanContributeQuantity(subordinateCostItem.UnitOfMeasure, costItem.UnitOfMeasure))
                    {
                        takeOffQty += subordinateCostItem.TakeOffQuantity.StoredValue;
                        secondaryQty += subordinateCostItem.SecondaryQuantity.StoredValue;
                    }

                    // The preview item is compared against the source child at the matching sorted
                    // position, not against the preview child being summed.
                    CreateNotes(job, notes, previewItem, (CostItem)costItemChildren[counter], mergeInfo, parentWbsDetailAssignments, columnFieldsToCompare, null, null);

                    ++counter;
                }

                // After sorting, this is the child with the lowest HiddenSort.
                CostItem firstSubordinate = previewChildren.OfType<CostItem>().FirstOrDefault();
                if (!mergeInfo.KeepSuperiorUM)
                {
                    takeOffUM = firstSubordinate.UnitOfMeasure;
                    secondaryUMUID = firstSubordinate.SecondaryUnitOfMeasureUID;
                }         

                // The children are deleted only after every value needed from them has been read.
                DeleteBusinessObjects(job, previewChildren);

                // The new take-off quantity must be set before the loop below, because every
                // plugged rate divides by it.
                SetPreviewItemProperties(job, previewItem, costItem, notes, takeOffQty, secondaryQty, takeOffUM, secondaryUMUID, mergeInfo);

                previewItem.CostSource = CostSourceFactory.GetFactory().GetPlugCostSource(job);                

                // Each category's plugged value is its total cost over the new quantity, so 800
                // over 40 units gives 20. Adjustments are copied as totals and are not divided.
                for (int scale = 0; scale < costs.Length; ++scale)
                {
                    double cost = costs[scale];
                    double goodValue = GetGoodValue(cost / previewItem.TakeOffQuantity.StoredValue);

                    previewItem.SetPluggedValue(scale, goodValue);
                    previewItem.SetAdjustmentAmount(scale, adjustedCosts[scale]);
                    previewItem.SetAdjustmentAmountBilling(scale, adjustedCostsContractor[scale]);
                }                
                
                // Index 0 is used as the total slot. The billing markup is the billing total minus
                // the cost total, spread over the quantity. For example, billing 15,000 against
                // cost 12,000 over 400 units gives a markup of 7.5.
                double plugTotalBilling = costsContractor[0];
                double adjustedTotalBilling = plugTotalBilling - costs[0];
                double plugTotalRateBilling = GetGoodValue(adjustedTotalBilling / previewItem.TakeOffQuantity.StoredValue);
                previewItem.SetPlugBillingRate(BillingInfoDrivers.Total, plugTotalRateBilling); 
            }
        }

        // This method merges costItem into previewItem using a Detail strategy
        private void MergePreviewDetail(CostItem previewItem, CostItem costItem, List<string> columnFieldsToCompare, List<string> manHourFactorsToCompare, List<string> payRulesToCompare)
        {
            // The job is shared by the batch, the cost source lookup, the clones and the deletion.
            Job job = previewItem.JobAttachedTo;

            ArrayList previewChildren = GetAllChildCostItems(previewItem, false, false);
            ArrayList costItemChildren = GetAllChildCostItems(costItem, false, false); 

            MergeCostItemInfo mergeInfo = previewItem.MergeCostItemInfo;

            double takeOffQty = 0.0;
            double secondaryQty = 0.0;
            UnitOfMeasure takeOffUM = previewItem.UnitOfMeasure;
            Guid secondaryUMUID = previewItem.SecondaryUnitOfMeasureUID;          

            StringBuilder notes = new StringBuilder();

            IEnumerable<WbsDetailAssignment> parentWbsDetailAssignments = previewItem.GetWbsDetailAssignments();

            // These totals are keyed by assembly and resource UID, so the same resource inside
            // different assemblies is tracked separately. SaveEmploymentPayHoursQuantities fills
            // them, and GetEmploymentToCombine and CombineEmploymentPayHoursQuantities read them.
            Dictionary<(Guid? RessourceAssemblyUID, Guid ResourceUID), double> totalPayHoursRatio = new Dictionary<(Guid? RessourceAssemblyUID, Guid ResourceUID), double> { };
            Dictionary<(Guid? RessourceAssemblyUID, Guid ResourceUID), double> totalActualManPayHours = new Dictionary<(Guid? RessourceAssemblyUID, Guid ResourceUID), double> { };
            Dictionary<(Guid? RessourceAssemblyUID, Guid ResourceUID), double> totalActualEquipmentPayHours = new Dictionary<(Guid? RessourceAssemblyUID, Guid ResourceUID), double> { };
            
            // These per-employment totals are filled while combining and applied to the
            // employments only after the children are deleted. They use the default comparer for
            // Employment.
            SortedDictionary<Employment, double> employmentActualWorkHours = new SortedDictionary<Employment, double>();
            SortedDictionary<Employment, double> manActualWorkHours = new SortedDictionary<Employment, double>();
            SortedDictionary<Employment, double> equipmentActualWorkHours = new SortedDictionary<Employment, double>();

            // In each array, index 0 holds quantity and index 1 holds quantity less waste, as they
            // are read back near the end.
            Dictionary<(Guid? RessourceAssemblyUID, Guid ResourceUID), double[]> totalQuantityAndQuantityLessWastePair = new Dictionary<(Guid? RessourceAssemblyUID, Guid ResourceUID), double[]> { };
            SortedDictionary<Employment, double[]> employmentQuantityAndQuantityLessWastePair = new SortedDictionary<Employment, double[]>();
          
            // This list holds the assembly UIDs whose first non-delta occurrence has been cloned
            // onto the preview item, so later occurrences of the same assembly are combined into
            // that clone.
            List<Guid> assemblyEmployments = new List<Guid>();
            // This list holds clones that SetEmploymentQtyDriverScales found newly delta, so later
            // employments may still combine into them even though delta employments are otherwise
            // excluded.
            List<Employment> employmentsSetToDelta = new List<Employment>();

            // Only adjustments are summed here, because in detail mode the costs come from the
            // employments moved onto the preview item.
            double[] adjustedCosts = CostCategoryManager.CreateCostsArray();
            double[] adjustedCostsContractor = CostCategoryManager.CreateCostsArray();

            using (BatchHelper batchHelper = new BatchHelper(job, EmploymentFactory.GetFactory()))
            {
                // The preview item is switched to the detail cost source before any employment is
                // cloned onto it.
                previewItem.CostSource = CostSourceFactory.GetFactory().GetDetailCostSource(job);

                previewChildren.Sort(new BusinessObjectFieldComparer(new string[] { "HiddenSort" }));
                costItemChildren.Sort(new BusinessObjectFieldComparer(new string[] { "HiddenSort" }));

                int counter = 0;
                
                AddParentNotes(costItem, notes, mergeInfo);

                foreach (CostItem subordinateCostItem in previewChildren)
                {
                    List<Employment> employmentsContained = new List<Employment>();                    

                    double[] immediateAdjustedCosts = subordinateCostItem.GetAdjustmentAmounts();
                    double[] immediateAdjustedCostsContractor = subordinateCostItem.GetAdjustmentAmountsBilling();

                    for (int i = 0; i < adjustedCosts.Length; ++i)
                    {
                        adjustedCosts[i] += immediateAdjustedCosts[i];
                        adjustedCostsContractor[i] += immediateAdjustedCostsContractor[i];
                    }

                    // A child adds quantity only if its unit can contribute to the source item's
                    // unit.
                    if (!mergeInfo.KeepSuperiorQty && Account.CanContributeQuantity(subordinateCostItem.UnitOfMeasure, costItem.UnitOfMeasure))
                    {
                        takeOffQty += subordinateCostItem.TakeOffQuantity.StoredValue;
                        secondaryQty += subordinateCostItem.SecondaryQuantity.StoredValue;
                    } 

                    // The ratio scales duration-driven quantities. A child with 30 hours in a
                    // merged duration of 120 gives 0.25, so a duration quantity of 4 becomes 1.
                    // When cost drivers are being changed to fixed, the ratio stays 1.
                    double ratio;
                    if (mergeInfo.ChangeEmploymentCostDriverToFixed)
                    {
                        ratio = 1.0;
                    }
                    else
                    {
                        ratio = GetGoodValue(subordinateCostItem.Hours / mergeInfo.Duration);
                    }                   

                    // add all the subordinate's employments that need to be unassembled
                    employmentsContained.AddRange(subordinateCostItem.Employments.OfType<Employment>().Where(emp => emp.Resource == null && emp.ResourceAssembly != null && emp.EmploymentType != (int)Employment.EmploymentTypes.EquipmentCommitment).ToList());
                    // Assembly employments with no resource, other than equipment commitments, are
                    // exploded only when ExplodeResourceAssemblies is set and at least one exists.
                    if (mergeInfo.ExplodeResourceAssemblies && employmentsContained.Count > 0)
                    {
                        MoveEmploymentsWork(job, new ArrayList(employmentsContained));
                    }

                    // The visible employments are read after MoveEmploymentsWork, so they reflect
                    // any work just moved.
                    List<Employment> subordinateEmployments = subordinateCostItem.GetImmediateVisibleEmployments(true);

                    // The child's three default scale composites are handed to
                    // SetEmploymentQtyDriverScales for clones whose child has delta wage scales.
                    double[] wageScales = new double[] { subordinateCostItem.DefaultScale1Composite, subordinateCostItem.DefaultScale2Composite, subordinateCostItem.DefaultScale3Composite };

                    foreach (Employment subordinateEmployment in subordinateEmployments)
                    {
                        List<Employment> existingEmploymentsCombination = null;
                        Employment employmentToCombine = null;

                        bool containsEmployment = false;

                        // This is true only when some wage scale field on the child is delta and
                        // cost drivers are being changed to fixed.
                        bool isSubScaleCompositeDelta = MergeUtil.WageScalesFields.Any(x => subordinateCostItem.GetFieldIsDelta(x)) && mergeInfo.ChangeEmploymentCostDriverToFixed;

                        // An employment is cloned as it is, never combined, when it is delta,
                        // period-driven, a man count contributor or assembly on a delta child with
                        // delta scales, or has neither a resource nor an assembly.
                        if    (
                               subordinateEmployment.IsDelta 
                            || subordinateEmployment.CostDriver.IsPeriods 
                            || (
                                  subordinateCostItem.IsDelta
                                && isSubScaleCompositeDelta
                                && (subordinateEmployment.IsManCountContributor || subordinateEmployment is AssemblyEmployment)
                               ) 
                            || subordinateEmployment.ResourceAssemblyUID == Guid.Empty && subordinateEmployment.ResourceUID == Guid.Empty
                              )
                        {
                            containsEmployment = true;                           
                        }
                        else
                        {                            
                            // SAVING THE QUANTITIES AND PAY HOURS FOR EACH RESOURCE

                            // assemblies

                            if (subordinateEmployment is AssemblyEmployment)
                            {
                                // An assembly is cloned when its UID is not recorded yet or when
                                // any of its resource members is delta.
                                if  (!assemblyEmployments.Contains(subordinateEmployment.ResourceAssemblyUID) 
                                  || ((AssemblyEmployment)subordinateEmployment).MemberEmployments.OfType<ResourceEmployment>().Any(x => x.IsDelta)
                                    )
                                {
                                    containsEmployment = true;
                                }

                                // Only the first non-delta occurrence of an assembly records its
                                // UID and saves its members' totals. A later occurrence with the
                                // same UID then skips cloning and combines into the first clone.
                                if(!assemblyEmployments.Contains(subordinateEmployment.ResourceAssemblyUID))
                                {
                                    if (!((AssemblyEmployment)subordinateEmployment).MemberEmployments.OfType<ResourceEmployment>().Any(x => x.IsDelta)
                                    )
                                    {
                                        assemblyEmployments.Add(subordinateEmployment.ResourceAssemblyUID);                                        

                                        foreach (var memberEmployment in ((AssemblyEmployment)subordinateEmployment).MemberEmployments)
                                        {
                                            SaveEmploymentPayHoursQuantities((Employment)memberEmployment, totalPayHoursRatio, totalActualManPayHours, totalActualEquipmentPayHours, ratio, totalQuantityAndQuantityLessWastePair, mergeInfo.ChangeEmploymentCostDriverToFixed);
                                        }
                                    }
                                }
                            }

                            // resources

                            else
                            {
                                // For a plain resource, the return value of
                                // SaveEmploymentPayHoursQuantities decides whether it is cloned.
                                containsEmployment = SaveEmploymentPayHoursQuantities(subordinateEmployment, totalPayHoursRatio, totalActualManPayHours, totalActualEquipmentPayHours, ratio, totalQuantityAndQuantityLessWastePair, mergeInfo.ChangeEmploymentCostDriverToFixed);
                            }

                            // FINDING EXISTING EMPLOYMENTS THAT CAN BE COMBINED WITH THE SUBORDINATE'S EMPLOYMENTS 

                            existingEmploymentsCombination = previewItem.GetImmediateVisibleEmployments(true).Where(x => x.ResourceUID == subordinateEmployment.ResourceUID
                                                                                                                      && x.ResourceAssemblyUID == subordinateEmployment.ResourceAssemblyUID).ToList();
                            
                            // If subordinateEmployment is an assembly w/o resources, we need to map the preview item's employment to combine w/ the resource assembly subordinateEmployment passed in
                           
                            if (subordinateEmployment.ResourceUID == Guid.Empty)
                            {
                                // For an assembly, only a recorded assembly whose members are all
                                // non-delta or were made delta during this merge can receive the
                                // work.
                                employmentToCombine = existingEmploymentsCombination.Where(x => assemblyEmployments.Contains(x.ResourceAssemblyUID))                                                                                    
                                                                                    .Where(x => ((AssemblyEmployment)x).MemberEmployments.OfType<ResourceEmployment>().All(y => !y.IsDelta || (y.IsDelta && employmentsSetToDelta.Contains(y)))).FirstOrDefault();
                            }

                            // If subordinateEmployment is a resource, we need to map the preview item's employment to combine w/ the resource subordinateEmployment passed in

                            else
                            {
                                // Delta candidates qualify only if this merge made them delta.
                                existingEmploymentsCombination = existingEmploymentsCombination.Where(x => !x.IsDelta || (x.IsDelta && employmentsSetToDelta.Contains(x))).ToList();
                                employmentToCombine = GetEmploymentToCombine(existingEmploymentsCombination, subordinateEmployment, totalPayHoursRatio, totalQuantityAndQuantityLessWastePair);
                            }                            
                        }

                        if (containsEmployment)
                        {
                            // The clone is attached to the preview item and then adjusted for
                            // ratio, cost driver and scales.
                            Employment newEmployment = subordinateEmployment.CloneTo(job, false, out bool unusedFlag, previewItem, true, false);                          

                            SetEmploymentQtyDriverScales(job, subordinateEmployment, newEmployment, employmentsSetToDelta, ratio, mergeInfo.ChangeEmploymentCostDriverToFixed, isSubScaleCompositeDelta, wageScales);

                            // unassemble resource

                            if (subordinateEmployment is AssemblyEmployment)
                            {
                                // Original and cloned members are both ordered by ResourceUID and
                                // paired by position, so the clone is expected to hold the same
                                // members.
                                var originalMembers = ((AssemblyEmployment)subordinateEmployment).MemberEmployments.OfType<Employment>().OrderBy(x => x.ResourceUID).ToList();
                                var newMembers = ((AssemblyEmployment)newEmployment).MemberEmployments.OfType<Employment>().OrderBy(x => x.ResourceUID).ToList();

                                int i = 0;
                                foreach (var resMem in newMembers)
                                {
                                    SetEmploymentQtyDriverScales(job, originalMembers[i], resMem, employmentsSetToDelta, ratio, mergeInfo.ChangeEmploymentCostDriverToFixed, isSubScaleCompositeDelta, wageScales);
                                    i ++;
                                }
                            }
                        }


                        // SAVING THE QUANTITIES AND PAY HOURS FOR EACH RESOURCE

                        // combines the new employment if there's an existing employment to combine it with

                        if (!containsEmployment && employmentToCombine != null) 
                        {
                            // here, we know that we're unassembling a resource assembly subordinateEmployment (see where assemblyEmployments are added to the list)

                            if (employmentToCombine.ResourceAssemblyUID != Guid.Empty && employmentToCombine.ResourceUID == Guid.Empty)
                            {
                                // Each member of the incoming assembly is matched by ResourceUID
                                // against the members of the assembly already on the preview item.
                                foreach (Employment member in ((AssemblyEmployment)subordinateEmployment).MemberEmployments)
                                {
                                    List<Employment> existingResourceCombination = ((AssemblyEmployment)employmentToCombine).MemberEmployments.Cast<Employment>().Where(x => x.ResourceUID == member.ResourceUID).ToList();

                                    Employment resMemberToCombine = null;
                                    
                                    // If there are no members with the same resource uid w/in the assembly that's gonna receive this work, we clone

                                    if (!member.IsDelta || (member.IsDelta && employmentsSetToDelta.Contains(member)))
                                    {
                                        // A delta member not made delta here gets no candidate, so
                                        // it falls through to cloning.
                                        resMemberToCombine = GetEmploymentToCombine(existingResourceCombination, member, totalPayHoursRatio, totalQuantityAndQuantityLessWastePair);
                                    }

                                    // clones new employment when there's no existing employment

                                    if (resMemberToCombine == null)
                                    {
                                        // The new member is cloned with employmentToCombine as its
                                        // ParentUID, placing it inside the receiving assembly.
                                        BusinessObject newMember = ((ResourceEmployment)member).CloneTo(job, false, out bool otherUnusedFlag, "ParentUID", employmentToCombine);

                                        SetEmploymentQtyDriverScales(job, member, (Employment)newMember, employmentsSetToDelta, ratio, mergeInfo.ChangeEmploymentCostDriverToFixed, isSubScaleCompositeDelta, wageScales);
                                    }

                                    // combines current new employment with existing employment
                                    else
                                    {
                                        // The member's pay hours and quantities are added into the
                                        // accumulators for the matched member, to be applied after
                                        // the children are deleted.
                                        CombineEmploymentPayHoursQuantities(member, resMemberToCombine, totalPayHoursRatio, totalActualManPayHours, totalActualEquipmentPayHours, ratio, totalQuantityAndQuantityLessWastePair, employmentActualWorkHours, manActualWorkHours, equipmentActualWorkHours, employmentQuantityAndQuantityLessWastePair, mergeInfo.ChangeEmploymentCostDriverToFixed);
                                    }

                                    // finish saving attributes

                                    if (mergeInfo.ChangeEmploymentCostDriverToFixed && member.CostDriver.IsDuration && !member.IsHourly)
                                    {
                                        // When converting to fixed, each non-hourly duration
                                        // member adds a note built from the localized Code and
                                        // Description captions.
                                        string nonDurationEmploymentAlertMessage = string.Format(UIContent.MergeNonHourlyDurationEmployment,
                                            EmploymentFactory.GetFactory().GetColumnInfo("Code").CleanCaption, member.Code, EmploymentFactory.GetFactory().GetColumnInfo("Description").CleanCaption, member.Description);

                                        notes.AppendLine(nonDurationEmploymentAlertMessage);
                                    }
                                }
                            }
                            // in this case, employmentToCombine is a resource
                            else
                            {
                                // A resource is combined with the matching resource employment
                                // already on the preview item.
                                CombineEmploymentPayHoursQuantities(subordinateEmployment, employmentToCombine, totalPayHoursRatio, totalActualManPayHours, totalActualEquipmentPayHours, ratio, totalQuantityAndQuantityLessWastePair, employmentActualWorkHours, manActualWorkHours, equipmentActualWorkHours, employmentQuantityAndQuantityLessWastePair, mergeInfo.ChangeEmploymentCostDriverToFixed);
                            }
                        }

                        // This alert is for the employment itself, so an assembly's member and the
                        // assembly can each add a note.
                        if (mergeInfo.ChangeEmploymentCostDriverToFixed && subordinateEmployment.CostDriver.IsDuration && !subordinateEmployment.IsHourly)
                        {
                            string nonDurationEmploymentAlertMessage = string.Format(UIContent.MergeNonHourlyDurationEmployment,
                                EmploymentFactory.GetFactory().GetColumnInfo("Code").CleanCaption, subordinateEmployment.Code, EmploymentFactory.GetFactory().GetColumnInfo("Description").CleanCaption, subordinateEmployment.Description);

                            notes.AppendLine(nonDurationEmploymentAlertMessage);
                        }
                    }

                    // The source child at the matching sorted position is checked, this time also
                    // against pay rules and man hour factors.
                    CreateNotes(job, notes, previewItem, (CostItem)costItemChildren[counter], mergeInfo, parentWbsDetailAssignments, columnFieldsToCompare, payRulesToCompare, manHourFactorsToCompare);

                    ++counter;
                }
                
                // The first sorted child supplies the merged units when KeepSuperiorUM is off.
                CostItem firstSubordinate = previewChildren.OfType<CostItem>().FirstOrDefault();
                if (!mergeInfo.KeepSuperiorUM)
                {
                    takeOffUM = firstSubordinate.UnitOfMeasure;                    
                    secondaryUMUID = firstSubordinate.SecondaryUnitOfMeasureUID;
                }

                // The children are deleted after all their employments have been cloned or
                // combined.
                DeleteBusinessObjects(job, previewChildren);                

                // save attributes if the merge options have it true

                if (mergeInfo.CopyProduction && !mergeInfo.ChangeEmploymentCostDriverToFixed)
                {
                    // Production settings are copied only when cost drivers are kept, because
                    // converting to fixed rebuilds the hours directly.
                    mergeInfo.SetSuperiorFields(previewItem, payRulesToCompare);

                    previewItem.ProductionDriver = mergeInfo.ProductionDriver;
                    // Hours capability is recalculated right after the production driver changes,
                    // before the superior production values are applied.
                    previewItem.CalculateCanHaveHours();

                    mergeInfo.SetSuperirorProduction(previewItem);

                    if (mergeInfo.CopyManHourFactors)
                    {
                        mergeInfo.SetSuperiorFields(previewItem, manHourFactorsToCompare);
                    }
                }
                
                // add up the actual work hours and atually save the quantities to the combined employments

                foreach (var pair in employmentActualWorkHours)
                {
                    // Count contributors keep their quantity-less-waste, while all other
                    // employments get both values set to the accumulated total.
                    if (!pair.Key.IsManOrEquipmentCountContributor)
                    {
                        pair.Key.QuantityLessWaste = new Quantity(pair.Key, pair.Value, ViewDependentValueType.Stored);
                    }

                    pair.Key.Quantity = new Quantity(pair.Key, pair.Value, ViewDependentValueType.Stored);

                    if (mergeInfo.ChangeEmploymentCostDriverToFixed)
                    {
                        // When converting to fixed, actual work hours come from the accumulated
                        // hours divided by the employment's pay hours ratio.
                        pair.Key.ActualWorkHours = GetGoodValue(equipmentActualWorkHours[pair.Key] / pair.Key.PayHoursRatio);
                    }
                }
                
                // set the merged quantites

                SetPreviewItemProperties(job, previewItem, costItem, notes, takeOffQty, secondaryQty, takeOffUM, secondaryUMUID, mergeInfo);

                // Employments that are not count contributors get quantity-less-waste and a waste
                // percent derived from the two values, while count contributors get quantity.
                foreach (var pair in employmentQuantityAndQuantityLessWastePair)
                {
                    double[] arr = pair.Value;

                    if (!pair.Key.IsManOrEquipmentCountContributor)
                    {
                        pair.Key.QuantityLessWaste = new Quantity(pair.Key, arr[1], ViewDependentValueType.Stored);
                        // The waste percent is 100 × (quantity / less-waste − 1), so 110 against
                        // 100 gives 10.
                        pair.Key.WastePercent = GetGoodValue(100 * ((arr[0] / arr[1]) - 1));
                    }
                    else
                    {
                        pair.Key.Quantity = new Quantity(pair.Key, arr[0], ViewDependentValueType.Stored); 
                    }

                    if (pair.Key.IsHourly)
                    {
                        pair.Key.ActualWorkHours = GetGoodValue(equipmentActualWorkHours[pair.Key] / pair.Key.PayHoursRatio);
                    }
                }            

                // A non-duration production driver shared by all children replaces the one set
                // above.
                if (mergeInfo.HasSameNonDurationProductionDriver)
                {
                    previewItem.ProductionDriver = mergeInfo.NonDurationProductionDriver;
                }

                // The summed child adjustments are written last, one slot per cost category.
                for (int i = 0; i < adjustedCosts.Length; ++i)
                {
                    previewItem.SetAdjustmentAmount(i, adjustedCosts[i]);
                    previewItem.SetAdjustmentAmountBilling(i, adjustedCostsContractor[i]);
                }
            }
        }

        /// <summary>
        /// This adjusts a cloned employment against its source: it applies child scales, scales
        /// duration quantities by the ratio, rebuilds hours when converting to fixed, and records
        /// clones that became delta.
        /// </summary>
        private void SetEmploymentQtyDriverScales(Job job, Employment employment, Employment newEmployment, List<Employment> employmentsSetToDelta, 
            double ratio, bool changeEmploymentCostDriverToFixed, bool isSubScaleCompositeDelta, double[] wageScales)
        {
            // The child's composites are applied only when the child's scales are delta and the
            // employment's own wage scale fields are not.
            if (isSubScaleCompositeDelta && !EmploymentWageScalesFields.Any(x => employment.GetFieldIsDelta(x)))
            {
                newEmployment.SetScaleComposites(-1, wageScales);
            }
            
            if (employment.CostDriver.IsDuration)
            {
                // Only duration-driven quantities are scaled, so with a ratio of 0.25 a quantity
                // of 8 becomes 2.
                newEmployment.Quantity = employment.Quantity * ratio;
            }            
            
            // Because && binds tighter than ||, this reads as (converting to fixed and the clone
            // is duration-driven) or (the source is not duration-driven and is hourly).
            if (changeEmploymentCostDriverToFixed && newEmployment.CostDriver.IsDuration || (!employment.CostDriver.IsDuration && employment.IsHourly))
            {
                // Work hours are pay hours over the pay hours ratio, so 45 pay hours at a ratio of
                // 1.5 give 30.
                newEmployment.ActualWorkHours = GetGoodValue(employment.ActualPayHours / newEmployment.PayHoursRatio);

                if (newEmployment.CostDriver.IsDuration && newEmployment.IsHourly)
                {
                    // Only hourly duration clones are switched to the Fixed cost driver, while
                    // non-hourly ones keep their driver and get a note from the caller.
                    newEmployment.CostDriver = CostDriverFactory.GetFactory().GetCostDriver(job, "Fixed");
                }
            }

            if (!employment.IsDelta && newEmployment.IsDelta)
            {                               
                // Clones of count contributors made delta by delta child scales are not recorded,
                // so they never receive combined work.
                if (!employment.IsManCountContributor || !isSubScaleCompositeDelta)
                {
                    employmentsSetToDelta.Add(newEmployment);   
                }                
            }           
        }

        #endregion
        #region IQuoteableFactory Members

        /// <summary>
        /// Returns whether two values are different.
        /// </summary>
        /// <param name="sourceObject"></param>
        /// <param name="destinationObject"></param>
        /// <param name="columnName"></param>
        public bool IsDifferent(BusinessObject sourceObject, BusinessObject destinationObject, string columnName, bool ignoreZero)
        {
            // The column metadata comes from the source object's factory and decides which
            // comparison is used.
            ColumnInfo column = sourceObject.Factory.GetColumnInfo(columnName);

            object sourceValue = sourceObject.GetColumnValue(columnName);
            object destinationValue = destinationObject.GetColumnValue(columnName);

            if (column.IsFloat && (sourceValue is double || sourceValue is Quantity || sourceValue is UnitQuantity))
            {
                // Two double values are going to have rounding errors. In some cases, they
                // will differ in the last digit, which is unimportant. We are using the
                // BusinessObject's IsZero method to determine whether the two are different.
                double sourceDouble = GetDouble(sourceValue);
                double destinationDouble = GetDouble(destinationValue);

                // Values within IsZero tolerance are equal. With ignoreZero set, a zero on either
                // side also counts as no difference, so 0 against 5 returns false.
                return !BusinessObject.IsZero(sourceDouble - destinationDouble) && (!ignoreZero || (!BusinessObject.IsZero(sourceDouble) && !BusinessObject.IsZero(destinationDouble)));
            }
            else if (column.Factory != null && sourceValue is string && destinationValue is string)
            {
                // For BusinessObject types, we do a case-insensitive comparison because we
                // don't care about things like 'BraCe' and 'braCE' being different.
                return string.Compare(sourceValue.ToString(), destinationValue.ToString(), true) != 0;
            }

            // Otherwise, just do a regular compare.
            return !object.Equals(sourceValue, destinationValue);
        }

        public double GetDouble(object sourceValue)
        {
            if (sourceValue is Quantity || sourceValue is UnitQuantity) { return ((IViewDependentValue)sourceValue).StoredValue; }

            return Convert.ToDouble(sourceValue);
        }

        /// <summary>
        /// Checks for and logs any discrepancies between the superior and the
        /// subordinate item and also merges specific values of the subordinate
        /// into the superior if the superior doesn't yet have values saved.
        /// </summary>
        private void CreateNotes(Job job, StringBuilder notes, CostItem costItem, CostItem sub, MergeCostItemInfo info, IEnumerable<WbsDetailAssignment> parentWbsDetailAssignments, List<string> columnFieldsToCompare, List<string> payRules, List<string> manHourFactors) 
        {
            // The header and the child's WbsCode are added only when discrepancies were found, so
            // children that match add nothing.
            StringBuilder discrepanciesBuilder = EvaluateSubordinateAttributes(job, costItem, sub, info, parentWbsDetailAssignments, columnFieldsToCompare, payRules, manHourFactors);
            if (discrepanciesBuilder.Length > 0)
            {
                notes.AppendLine(UIContent.MergeDiscrepancy);
                notes.AppendLine(UIContent.ReadableNameCostItem + ": " + sub.WbsCode);

                notes.AppendLine(discrepanciesBuilder.ToString());
            }
        }

        // sets the preview item's properties based on the merge item info object settings
        private void SetPreviewItemProperties(Job job, CostItem previewItem, CostItem costItem, StringBuilder notes, double takeOffQty, double secondaryQty, UnitOfMeasure takeOffUM, Guid secondaryUMUID, MergeCostItemInfo info)
        {         
            // When the superior quantity is kept, the preview item's quantities are left as they
            // were, and the passed totals are ignored.
            if (!info.KeepSuperiorQty)
            {
                // Both quantities are built from stored values.
                Quantity takeOff = new Quantity(previewItem, takeOffQty, ViewDependentValueType.Stored);
                SecondaryQuantity secondaryQuantity = new SecondaryQuantity(previewItem, secondaryQty, ViewDependentValueType.Stored, "SecondaryQuantity");

                previewItem.SetTakeOffQuantity(takeOff, false);
                previewItem.SecondaryQuantity = secondaryQuantity;
            }

            if (!info.KeepSuperiorUM)
            {
                // Both the take-off unit and the secondary unit UID come from the caller's choice.
                SetUnitOfMeasure(previewItem, info.KeepSuperiorUM, takeOffUM, secondaryUMUID);
            }

            // The collected notes replace the preview item's notes entirely.
            previewItem.Notes = notes.ToString();

            // Plug days and every schedule date are copied from the source item, whatever the
            // merge options say.
            previewItem.SchedulePlugDays = costItem.SchedulePlugDays;
            previewItem.PlugDays = costItem.PlugDays;

            previewItem.Start = costItem.Start;
            previewItem.Finish = costItem.Finish;
            previewItem.EarlyStart = costItem.EarlyStart;
            previewItem.EarlyFinish = costItem.EarlyFinish;
            previewItem.LateStart = costItem.LateStart;
            previewItem.LateFinish = costItem.LateFinish;
            previewItem.ActualStart = costItem.ActualStart;
            previewItem.ActualFinish = costItem.ActualFinish;
        }

        // set preview item's UOM

        private void SetUnitOfMeasure(CostItem costItem, bool keepSuperiorUM, UnitOfMeasure takeOffUM, Guid secondaryUMUID)
        {                        
            costItem.UnitOfMeasure = takeOffUM;
            costItem.SecondaryUnitOfMeasureUID = secondaryUMUID;            
        }

    #endregion
}
}
