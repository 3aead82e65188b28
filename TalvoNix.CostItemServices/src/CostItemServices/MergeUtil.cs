/*
 * Validates, builds and evaluates a merge of a cost item's subordinates into one preview item. The
 * create, update, populate, apply and delete steps are handed to the cost item factory held in
 * mFactory. ValidateMergeSubordinates rejects a merge at the first failing rule and reports it
 * through DisplayError, either as a dialog or as a logged warning. EvaluatePreviewItemSettings
 * inspects the parent's subordinates and fills the preview's MergeCostItemInfo flags, cost source,
 * quantity driver and warning text. EvaluateMerge runs it before the factory populates the
 * preview, using the field-name lists defined at the top of the class, two of them cached in
 * static fields after first use.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices
{
    public static class MergeUtil
    {
        /// <summary>
        /// Builds a new list on every read, so a caller can change it without affecting later
        /// reads; the same three names also end PayRulesShiftWageScaleFieldsToCompare.
        /// </summary>
        public static List<string> WageScalesFields => new List<string> {"DefaultScale1Composite" , "DefaultScale2Composite", "DefaultScale3Composite"};
        
        private static List<string> PayRulesFields => new List<string> {"DefaultWorkHours", "DefaultPayHours"};

        private static List<string> ShiftArrangementsFields => new List<string> {"ShiftsPerDay", "DaysPerPeriod", "HoursPerShift"};
        
        /// <summary>
        /// Unlike the cached lists, this one re-filters the factory's column names on every read,
        /// keeping every column whose name starts with ManHourFactor.
        /// </summary>
        private static List<string> ManHourFactorsToCompare =>                    
            CostItemFactory.GetFactory().ColumnNames.Where(x => x.StartsWith("ManHourFactor")).ToList();

        /// <summary>
        /// Built on first read and then cached in mAttributeFieldsToCompare: five fixed names
        /// first, then every UserTag column, then every UserDefined column, in the factory's column
        /// order. Every caller receives the same list instance, so a change made through one caller
        /// is seen by all later ones.
        /// </summary>
        public static List<string> AttributeFieldsToCompare
        {
            get
            {
                if (mAttributeFieldsToCompare == null)
                {
                    var baseAttributeFields = new List<string> {"Description", "PayItemUID", "CostSegmentUID", "QuoteGroupUID", "DefaultAccountUID"};

                    var userTagAttributeFields =
                        CostItemFactory.GetFactory().ColumnNames.Where(x => x.StartsWith("UserTag")).ToList();

                    var userDefinedAttributeFields =
                        CostItemFactory.GetFactory().ColumnNames.Where(x => x.StartsWith("UserDefined")).ToList();
                    
                    mAttributeFieldsToCompare = new List<string>();
                    mAttributeFieldsToCompare.AddRange(baseAttributeFields);
                    mAttributeFieldsToCompare.AddRange(userTagAttributeFields);
                    mAttributeFieldsToCompare.AddRange(userDefinedAttributeFields);
                }
                return mAttributeFieldsToCompare;
            }
        }

        /// <summary>
        /// Cached on first read as eight names in a fixed order: the two pay-rule fields, the three
        /// shift-arrangement fields, then the three wage-scale fields; EvaluatePreviewItemSettings
        /// copies exactly these from the first subordinate when all three groups match.
        /// </summary>
        private static List<string> PayRulesShiftWageScaleFieldsToCompare
        {
            get
            {
                if (mPayRulesShiftWageScaleFieldsToCompare == null)
                {
                    mPayRulesShiftWageScaleFieldsToCompare = new List<string>();
                    mPayRulesShiftWageScaleFieldsToCompare.AddRange(PayRulesFields);
                    mPayRulesShiftWageScaleFieldsToCompare.AddRange(ShiftArrangementsFields);
                    mPayRulesShiftWageScaleFieldsToCompare.AddRange(WageScalesFields);
                }
                return mPayRulesShiftWageScaleFieldsToCompare;
            }
        }

        /// <summary>
        /// Factory captured when the class is initialized; every merge request below goes through
        /// this instance.
        /// </summary>
        private static CostItemFactory mFactory = CostItemFactory.GetFactory();

        private static List<string> mPayRulesShiftWageScaleFieldsToCompare;

        private static List<string> mAttributeFieldsToCompare;

        /// <summary>
        /// Returns false at the first failing rule, after showing or logging its message.
        /// Allocation targets or distributions under the preview item are checked first, then an
        /// empty subordinate list. Then, for each subordinate in order: a pay item that differs
        /// while the job locks pay items, tracking, assembly employment, suspension and an
        /// alternate override. The out flag turns true when a subordinate has a non-indirect
        /// employment with a resource assembly but no resource; it is complete only when true is
        /// returned, since an early return stops the scan.
        /// </summary>
        public static bool ValidateMergeSubordinates(CostItem previewItem, out bool assemblyEmploymentsPresent)
        {
            assemblyEmploymentsPresent = false;
            
            Job job = previewItem.JobAttachedTo;
            bool payItemLocked = job.PayItemLocked;
            Guid initPayItemUID = previewItem.PayItemUID;

            var initAlternateUID = previewItem.AlternateUID;
            
            ArrayList subCostItems = mFactory.GetAllChildCostItems(previewItem, false, false);

            if (previewItem.HasAllocationTargetsRecursive || previewItem.HasAllocationDistributionsRecursive)
            {
                DisplayError(UIContent.CostItemAllocation_ErrorMergeCostItems);
                return false;
            }

            if (subCostItems == null || subCostItems.Count == 0)
            {
                DisplayError(UIContent.CostItemFactoryWarningMergeNoSubordinates);
                return false;
            }

            foreach (CostItem subCI in subCostItems)
            {
                // A differing pay item blocks the merge only when the job has pay items locked;
                // otherwise EvaluatePreviewItemSettings only adds a warning for it.
                if (payItemLocked && subCI.PayItemUID != initPayItemUID)
                {
                    DisplayError(UIContent.CostItemFactoryWarningMergePayItemAssignment);
                    return false;
                }

                if (subCI.IsBeingTracked)
                {
                    DisplayError(UIContent.CostItemFactoryWarningMergeJobTracking);
                    return false;
                }

                if (subCI.IsCostItemAssemblyEmployment)
                {
                    DisplayError(UIContent.CostItemFactoryWarningMergeCostItemAssemblyEmployment);
                    return false;
                }

                if (subCI.IsSuspended)
                {
                    DisplayError(UIContent.CostItemFactoryWarningMergeSuspended);
                    return false;
                }

                if (subCI.IsAlternateOverride)
                {
                    DisplayError(UIContent.CostItemFactoryWarningMergeAssignedAlternate);
                    return false;
                }

                // Once a qualifying employment is found, later subordinates' employments are not
                // scanned, but every other rule still runs for them.
                if (!assemblyEmploymentsPresent)
                {
                    if (subCI.Employments.OfType<Employment>().Any(emp => emp.Resource == null && emp.ResourceAssembly != null && emp.EmploymentType != (int)Employment.EmploymentTypes.Indirect))
                    {
                        assemblyEmploymentsPresent = true;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Shows the message in a dialog when user interaction is allowed and otherwise writes it
        /// to the log at warning level; the early return keeps a shown error from also being
        /// logged.
        /// </summary>
        private static void DisplayError(string error)
        {
            if (JobServices.UIHelper.IsUserInteractionAllowed)
            {
                ErrorHandler.Instance.ShowError(UIContent.Attention, error);
                return;
            }

            UtilityServices.Configuration.LogManager.Log(UtilityServices.Configuration.Level.Warning, error);
        }

        /// <summary>
        /// True when the factory reports no difference for any listed field, so an empty list gives
        /// true; ignoreZero is passed straight to IsDifferent.
        /// </summary>
        internal static bool CompareFields(BusinessObject costItem, BusinessObject subCostItem,
                                           List <string> fieldsToCompare, bool ignoreZero)
        {
            return fieldsToCompare.All(fieldName => !mFactory.IsDifferent(costItem, subCostItem, fieldName, ignoreZero));
        }

        public static CostItem CreateMergePreview(Job job, CostItem costItem, CostItemFactory.MergeCostItemInfo info)
        {
            CostItem returnValue = mFactory.RequestCreateMergePreview(job, costItem, info);

            return returnValue;
        }

        public static void DeleteMergePreview(Job job, CostItem costItem, CostItem previewItem)
        {
            // A null preview means nothing was created, so there is nothing to delete.
            if (previewItem != null)
            {
                mFactory.RequestDeleteMergePreview(job, previewItem);    
            }
        }

        public static void UpdateMergePreview(Job job, CostItem costItem, CostItem previewItem)
        {
            // Lists go in the order attribute, pay-rule/shift/wage-scale, man-hour; MergeCostItems
            // passes the last two in the opposite order to its factory call.
            mFactory.RequestUpdateMergePreview(job, costItem, previewItem, AttributeFieldsToCompare,
                                               PayRulesShiftWageScaleFieldsToCompare, ManHourFactorsToCompare);
        }

        public static void MergeCostItems(CostItem previewItem, CostItem costItem)
        {
            mFactory.RequestPopulateMergePreview(previewItem, costItem, AttributeFieldsToCompare, ManHourFactorsToCompare, PayRulesShiftWageScaleFieldsToCompare);
        }

        public static void ApplyMergePreview(Job job, CostItem costItem, CostItem previewItem)
        {
            mFactory.RequestApplyMergePreview(job, costItem, previewItem);
        }

        /// <summary>
        /// Settings are evaluated from the subordinates first, so MergeCostItemInfo, cost source
        /// and quantity driver are already set when the factory populates the preview.
        /// </summary>
        public static void EvaluateMerge(Job job, CostItem previewItem, CostItem costItem)
        {
            EvaluatePreviewItemSettings(job, previewItem, costItem);
            MergeCostItems(previewItem, costItem);
        }
        
        //Using the subordinate cost items, configure the settings of the Merge Parent for the Merge Preview Item
        public static void EvaluatePreviewItemSettings(Job job, CostItem previewItem, CostItem costItem)
        {
            // Subordinates are read from the merge parent costItem, not from the preview item.
            ArrayList subCostItems = mFactory.GetAllChildCostItems(costItem, false, false);
            StringBuilder warning = new StringBuilder();

            List<CostItem> subCIs = subCostItems.Cast<CostItem>().ToList();
            // The first subordinate is the reference that every subordinate is compared against,
            // and several checks below read from it, so at least one subordinate is expected.
            CostItem subCI = subCIs.FirstOrDefault();

            CostSource costsource;
            // A detail cost source is chosen only when every subordinate uses one; a single
            // non-detail subordinate switches the preview to the plug cost source and skips all
            // production evaluation.
            if (subCIs.All(x => x.CostSource.IsDetail))
            {
                costsource = CostSourceFactory.GetFactory().GetDetailCostSource(job);
                previewItem.MergeCostItemInfo.CostSourceUID = costsource.UID;
                // Both driver flags start false and are set below only when the subordinates agree
                // on a driver.
                previewItem.MergeCostItemInfo.HasSameProductionDriver = false;
                previewItem.MergeCostItemInfo.HasSameNonDurationProductionDriver = false;

                string currentDriver;

                // Each group compares every subordinate with the first, exact values only
                // (ignoreZero false); the three results are used again after the production block
                // to decide ChangeEmploymentCostDriverToFixed.
                bool hasSameWageScales = subCIs.All(ci => CompareFields(ci, subCI, WageScalesFields, false));
                bool hasSamePayRules   = subCIs.All(ci => CompareFields(ci, subCI, PayRulesFields  , false));
                bool hasSameShiftArrgs = subCIs.All(ci => CompareFields(ci, subCI, ShiftArrangementsFields, false));

                // Production is copied when at least one subordinate can have hours; otherwise
                // none of the wage, driver or man-hour settings are evaluated.
                previewItem.MergeCostItemInfo.CopyProduction = subCIs.Any(ci => ci.CanHaveHours);
                
                if (previewItem.MergeCostItemInfo.CopyProduction)
                {
                    // Wage scales, pay rules and shift arrangements are copied as one unit, and
                    // only when all three groups match.
                    previewItem.MergeCostItemInfo.CopyWageShiftArrangements = hasSameWageScales && hasSamePayRules && hasSameShiftArrgs;
                    
                    if (previewItem.MergeCostItemInfo.CopyWageShiftArrangements)
                    {
                        previewItem.MergeCostItemInfo.CopyFieldsInfo(subCI, PayRulesShiftWageScaleFieldsToCompare);    
                    }

                    if (previewItem.MergeCostItemInfo.CopyWageShiftArrangements)
                    {
                        // Compared against subCIs.First(), which is the same item as subCI.
                        bool hasSameProductionDriver = subCIs.All(x => x.ProductionDriver == subCIs.First().ProductionDriver);

                        if (hasSameProductionDriver)
                        {
                            int prodDriver = subCI.ProductionDriver;
                            currentDriver = Enum.GetName(typeof(CostItem.ProductionDrivers), prodDriver);
                            // A driver whose enum name contains UM, or a fixed duration or fixed
                            // production driver, is recorded as the common non-duration driver;
                            // the local flag is cleared so the preview driver falls back to Days
                            // below.
                            if (currentDriver.Contains("UM") || prodDriver == (int)CostItem.ProductionDrivers.FixedDuration ||
                                prodDriver == (int)CostItem.ProductionDrivers.FixedProduction)
                            {
                                hasSameProductionDriver = false;
                                previewItem.MergeCostItemInfo.HasSameNonDurationProductionDriver = true;
                                previewItem.MergeCostItemInfo.NonDurationProductionDriver = prodDriver;
                            }
                            else
                            {
                                previewItem.MergeCostItemInfo.ProductionDriver = subCI.ProductionDriver;
                                previewItem.MergeCostItemInfo.ProductionDriverName = currentDriver;
                                previewItem.MergeCostItemInfo.HasSameProductionDriver = true;
                            }
                        }

                        // Days is used whenever the subordinates disagree on the driver or share
                        // one of the non-duration drivers.
                        if (!hasSameProductionDriver)
                        {
                            previewItem.MergeCostItemInfo.ProductionDriver = (int) CostItem.ProductionDrivers.Days;
                            previewItem.MergeCostItemInfo.ProductionDriverName = Enum.GetName(typeof(CostItem.ProductionDrivers), (int) CostItem.ProductionDrivers.Days);
                        }

                        // Runs with every subordinate, and only when the wage, pay-rule and shift
                        // settings were copied.
                        previewItem.MergeCostItemInfo.CopyProductionInfo(subCIs);    
                    }

                    // Man-hour factors are compared and copied independently of the wage and shift
                    // settings, but only inside the production branch.
                    previewItem.MergeCostItemInfo.CopyManHourFactors = subCIs.All(ci => CompareFields(ci, subCI, ManHourFactorsToCompare, false));

                    if (previewItem.MergeCostItemInfo.CopyManHourFactors)
                    {
                        previewItem.MergeCostItemInfo.CopyFieldsInfo(subCI, ManHourFactorsToCompare);   
                    }
                }

                //  if wagescales, shiftarrgs, paylrues, manhourfactors or production dont match, then that means erase the production on the new item
                previewItem.MergeCostItemInfo.ChangeEmploymentCostDriverToFixed = previewItem.MergeCostItemInfo.CopyProduction &&
                          (!hasSameWageScales || !hasSamePayRules || !hasSameShiftArrgs || !previewItem.MergeCostItemInfo.CopyManHourFactors);
                
                // Example: two subordinates that can both have hours but have different
                // DefaultPayHours give CopyProduction true and hasSamePayRules false, so the flag
                // is set and the fixed cost driver warning is added. Each warning ends with a
                // newline, so the combined text has one warning per line.
                if (previewItem.MergeCostItemInfo.ChangeEmploymentCostDriverToFixed)
                {
                    warning.AppendFormat(UIContent.CostItemFactoryMergeFixedCostDriver + Environment.NewLine);
                }
            }
            else
            {
                // In the plug branch the production flags of MergeCostItemInfo are left as they
                // were.
                costsource = CostSourceFactory.GetFactory().GetPlugCostSource(job);
                previewItem.MergeCostItemInfo.CostSourceUID = costsource.UID;
            }

            // A roll-up parent gives the preview the Superior CI driver; any other parent driver
            // is copied as is.
            if (costItem.QuantityDriver.IsRollUp)
            {
                previewItem.QuantityDriver = QuantityDriverFactory.GetFactory().GetSuperiorCIQuantityDriver(job);
            }
            else
            {
                previewItem.QuantityDriver = costItem.QuantityDriver;
            }

            //if any subordinate or subordinate of subordinate is the subjectitem of another dependentitem
            List<DependentCostItemBase> dependents = mFactory.GetDependentCostItems(job).ToList();

            // Warns when any dependent item has the parent assigned (IsAssigned with true) or has
            // one of the subordinates as its subject item.
            bool hasSubjectItemDependents = dependents.Any(dependent => dependent.IsAssigned(costItem, true) ||
                subCIs.Any(sub => dependent.HasSubjectItem(sub)));

            if (hasSubjectItemDependents)
            {
                warning.AppendFormat(UIContent.CostItemFactoryMergeSubIsSubjectItem + Environment.NewLine);
            }


            //if any subordinate or subordinate of subordinate has a pay item different than parent
            bool subHasDifferentPayItem = subCIs.Any(x => x.PayItemUID != costItem.PayItemUID);

            // Warns when at least one subordinate's pay item differs from the parent's.
            if (subHasDifferentPayItem)
            {
                warning.AppendFormat(UIContent.CostItemFactoryMergePayItemImpacted + Environment.NewLine );
            }

            //if any subordinate or subordinate of subordinate has employments
            if (costsource.IsPlug)
            {
                // The employment deletion warning applies only when the plug cost source was
                // chosen above.
                bool subHasEmployments = subCIs.Any(x => x.HasEmployments);

                if (subHasEmployments)
                {
                    warning.AppendFormat(UIContent.CostItemFactoryMergeDeleteEmployments + Environment.NewLine);
                }
            }

            // Empty when no warning applied.
            previewItem.MergeCostItemInfo.Warning = warning.ToString();

            // True when every subordinate's unit can contribute quantity to the parent's unit;
            // HasAnySubSameMeasurementType below needs just one such subordinate.
            previewItem.MergeCostItemInfo.HasSameMeasurementType = 
                subCIs.All(x => Account.CanContributeQuantity(x.UnitOfMeasure, costItem.UnitOfMeasure));

            previewItem.MergeCostItemInfo.HasAnySubSameMeasurementType =
                subCIs.Any(x => Account.CanContributeQuantity(x.UnitOfMeasure, costItem.UnitOfMeasure));

            CostItem subCI_1 = subCIs.FirstOrDefault();

            // Set when all subordinates can contribute to the parent, share one unit among
            // themselves, and that unit differs from the parent's. Example: subordinates all in
            // unit A under a parent in unit B, with A able to contribute to B, give true; a single
            // subordinate in B gives false.
            previewItem.MergeCostItemInfo.HasSameUMSubsDiffParent = previewItem.MergeCostItemInfo.HasSameMeasurementType
                                                                 && costItem.UnitOfMeasure != subCI_1.UnitOfMeasure
                                                                 && subCIs.All(x => x.UnitOfMeasure == subCI_1.UnitOfMeasure);
        }
    }
}
