/*
 * Keeps fields on cost items, employments and other business objects in step with assembly
 * calculation results, through link objects that each name a calculation, a factory type, a field
 * and an object UID. After a job loads, handlers are attached for new links, for calculations
 * whose DefaultResultText changes, and for deleted calculations; they are removed when the job
 * closes. New or affected links go through UpdateLinkedBusinessObjects, which orders them, turns
 * each calculation's text into a column value or referenced UID with ConvertLinkValue, writes it
 * as calculation input, and gathers links to delete from the results. CalculationLinkCheck goes
 * the other way, deleting a link once the field stops matching its calculation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices.Parametric
{
    /// <summary>
    /// Singleton factory for calculation links; Initialize must run before use so the shared
    /// instance is bound to its prototype object and table.
    /// </summary>
    public class CostItemAssemblyCalculationLinkFactory : BusinessObjectFactory
    {
        /// <summary>
        /// Tolerance for comparing floating field values with calculation results, e.g. 12.35 and
        /// 12.34999 differ by 0.00001 and still count as a match.
        /// </summary>
        private const double CalculationLinkCheckEpsilon = 0.0001;
        /// <summary>
        /// The one shared instance, returned by GetFactory and used by the static GetLink.
        /// </summary>
        private static readonly CostItemAssemblyCalculationLinkFactory mInstance = new CostItemAssemblyCalculationLinkFactory();

        public static void Initialize()
        {
            // Registers a prototype link and the "CostItemAssemblyCalculationLinks" table name
            // with the base factory.
            mInstance.Init(new CostItemAssemblyCalculationLink(), "CostItemAssemblyCalculationLinks");
        }

        /// <summary>
        /// Private so that mInstance stays the only instance.
        /// </summary>
        private CostItemAssemblyCalculationLinkFactory()
        { 
        }

        public static CostItemAssemblyCalculationLinkFactory GetFactory()
        {
            return mInstance;
        }

        public override void PostJobLoaded(Job job)
        {
            base.PostJobLoaded(job);
            // New links are pushed to their target fields right away; the calculation factory's
            // update and delete events drive the other two handlers.
            AddBusinessObjectsCreatedEventHandler(job, new BusinessObjectsCreatedEventHandler(HandleCalculationLinksCreated));
            CostItemAssemblyCalculationFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(job, new BusinessObjectsUpdatedEventHandler(HandleCostItemAssemblyCalculationsUpdated));
            CostItemAssemblyCalculationFactory.GetFactory().AddBusinessObjectsDeletedEventHandler(job, new BusinessObjectsDeletedEventHandler(HandleCostItemAssemblyCalculationsDeleted));
        }

        public override void HandleJobClosing(Job job)
        {
            // Detaches the same three handlers that PostJobLoaded attached, before the base class
            // closes the job.
            RemoveBusinessObjectsCreatedEventHandler(job, new BusinessObjectsCreatedEventHandler(HandleCalculationLinksCreated));
            CostItemAssemblyCalculationFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(job, new BusinessObjectsUpdatedEventHandler(HandleCostItemAssemblyCalculationsUpdated));
            CostItemAssemblyCalculationFactory.GetFactory().RemoveBusinessObjectsDeletedEventHandler(job, new BusinessObjectsDeletedEventHandler(HandleCostItemAssemblyCalculationsDeleted));
            base.HandleJobClosing(job);
        }

        private void HandleCalculationLinksCreated(BusinessObjectsCreatedEventArgs e)
        {
            // Only created objects that are calculation links are passed on; other created objects
            // are dropped by the OfType filters.
            UpdateLinkedBusinessObjects(e.CreatedArgsList.OfType<BusinessObjectCreatedEventArgs>().Select(x => x.CreatedObject).OfType<CostItemAssemblyCalculationLink>());
        }

        private void HandleCostItemAssemblyCalculationsUpdated(BusinessObjectsUpdatedEventArgs e)
        {
            // Only calculation updates that changed DefaultResultText matter; each one is expanded
            // into every link stored under that calculation's UID.
            var links = e.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Where(x => x.IsChanged("DefaultResultText")).Select(x => x.UpdatedObject).OfType<CostItemAssemblyCalculation>()
                .SelectMany(x => GetBusinessObjects(e.Job, "CostItemAssemblyCalculationUID", x.UID).OfType<CostItemAssemblyCalculationLink>());
            UpdateLinkedBusinessObjects(links);
        }

        private void HandleCostItemAssemblyCalculationsDeleted(BusinessObjectsDeletedEventArgs e)
        {
            // Finds every link that references a deleted calculation by its UID.
            IEnumerable<CostItemAssemblyCalculationLink> links = e.DeletedArgsList.OfType<BusinessObjectDeletedEventArgs>().SelectMany(x => GetBusinessObjects(e.Job, "CostItemAssemblyCalculationUID", x.UID).OfType<CostItemAssemblyCalculationLink>());

            using (new BatchHelper(e.Job, this))
            {
                // The lazy query is turned into an array before deletion starts, and the batch
                // groups all the deletions into one operation.
                DeleteBusinessObjects(e.Job, new ArrayList(links.ToArray()));
            }
        }

        private void UpdateLinkedBusinessObjects(IEnumerable<CostItemAssemblyCalculationLink> links)
        {
            // Plain update: each target is the link's own object and each value is its
            // calculation's DefaultResultText, with no employment and no preview.
            UpdateLinkedBusinessObjects(links, null, null, false, null);
        }

        /// <summary>
        /// With an employment, targets come from the employment and values from
        /// employmentLinkValues; failed links are then kept, and empty quantity values delete
        /// employed objects instead. With isPreview true, the validation and error display at the
        /// end is skipped.
        /// </summary>
        internal void UpdateLinkedBusinessObjects(IEnumerable<CostItemAssemblyCalculationLink> links, Dictionary<CostItemAssemblyCalculationLink, string> employmentLinkValues, CostItemAssemblyEmployment employment, bool isPreview, CostItem rootEmployedCostItem)
        {
            // Nothing to do for an empty sequence; later code also relies on links.First()
            // existing.
            if (!links.Any())
            {
                return;
            }

            List<CostItemAssemblyCalculationLink> linksToDelete = new List<CostItemAssemblyCalculationLink>();
            List<BusinessObject> employmentsToDelete = new List<BusinessObject>();
            ValidationResult allValidationResults = new ValidationResult();
            List<string> conversionErrorMessages = new List<string>();
            bool isCurrentRequestUsingDisplaySettings = BusinessObjectRequestProcessor.IsCurrentRequestUsingDisplaySettings;
            try
            {
                // The display-settings flag is cleared while links are applied and restored in the
                // outer finally block, even if an exception escapes.
                BusinessObjectRequestProcessor.IsCurrentRequestUsingDisplaySettings = false;
                var quantityFieldNames = new HashSet<string>() { "TakeOffQuantity", "Quantity", "QuantityLessWaste" };
                // Sort key groups cost items ("0_" plus HiddenSort), then employments ("1_" plus
                // ParentUID), then anything else ("9"). In ordinal character order '!' precedes
                // '*' precedes '.', so the prefix places UnitCost apart from the quantity fields
                // and other fields. Example: a UnitCost link on a cost item with HiddenSort "A01"
                // sorts by "0_A01! UnitCost".
                var orderedLinks = links.OrderBy(x =>
                {
                    string by;
                    if (string.Equals(x.FieldName, "UnitCost"))
                    {
                        by = "! " + x.FieldName;
                    }
                    else if (quantityFieldNames.Contains(x.FieldName))
                    {
                        by = "* " + x.FieldName;
                    }
                    else
                    {
                        by = ". " + x.FieldName;
                    }

                    var bo = x.GetLinkedBusinessObject();
                    if (bo is CostItem)
                    {
                        return "0_" + ((CostItem)bo).HiddenSort + by;
                    }
                    else if (bo is Employment)
                    {
                        return string.Format("1_{0}{1}", ((Employment)bo).ParentUID, by);
                    }
                    else
                    {
                        // Targets that are neither cost items nor employments share one key, so
                        // their field order is not set here.
                        return "9";
                    }
                });

                // One batch over the pay item and employment factories wraps the whole loop and is
                // disposed in the inner finally block.
                BatchHelper batchHelper = new BatchHelper(links.First().JobAttachedTo, PayItemFactory.GetFactory(), EmploymentFactory.GetFactory());
                try
                {
                    // Remembers the type of the last target so the batch can be closed and
                    // reopened at each change of type. Sorting keeps same-type targets together,
                    // which keeps these restarts few.
                    var previousfactoryType = default(Type);
                    foreach (var link in orderedLinks)
                    {
                        // A link deleted earlier in this run is skipped.
                        if (link.IsDeleted)
                        {
                            continue;
                        }

                        BusinessObject linkedBusinessObject = null;
                        if (employment == null)
                        {
                            linkedBusinessObject = link.GetLinkedBusinessObject();
                        }
                        else
                        {
                            // Under an employment the link may resolve to an employed copy of the
                            // target, chosen with isPreview and rootEmployedCostItem.
                            linkedBusinessObject = employment.GetEmployedCalculationLinkedBusinessObject(link, isPreview, rootEmployedCostItem);
                        }

                        // Links whose target cannot be resolved are skipped, not deleted.
                        if (linkedBusinessObject == null)
                        {
                            continue;
                        }

                        if (previousfactoryType != linkedBusinessObject.GetType())
                        {
                            if (previousfactoryType != null)
                            {
                                batchHelper.EndBatchOperation();
                                batchHelper.BeginBatchOperation();
                            }

                            previousfactoryType = linkedBusinessObject.GetType();
                        }

                        string linkValueText;
                        // Without supplied values the calculation's current DefaultResultText is
                        // used; a link with no calculation is skipped.
                        if (employmentLinkValues == null)
                        {
                            var calculation = link.GetCalculation();
                            if (calculation == null)
                            {
                                continue;
                            }

                            linkValueText = calculation.DefaultResultText;
                        }
                        else
                        {
                            // With supplied values, a link missing from the dictionary is skipped.
                            if (!employmentLinkValues.TryGetValue(link, out linkValueText))
                            {
                                continue;
                            }
                        }

                        var linkedColumnInfo = linkedBusinessObject.Factory.GetColumnInfo(link.FieldName);

                        // Under an employment, an empty value for TakeOffQuantity, Quantity or
                        // QuantityLessWaste marks the employed object for deletion, except for the
                        // root cost item itself, and the field is not written.
                        if (employment != null && quantityFieldNames.Contains(linkedColumnInfo.mColumnName) && string.IsNullOrEmpty(linkValueText))
                        {
                            if (!Object.ReferenceEquals(linkedBusinessObject, rootEmployedCostItem))
                            {
                                employmentsToDelete.Add(linkedBusinessObject);
                            }

                            continue;
                        }

                        string conversionError;
                        // Yields a plain value or, for columns that reference another factory, the
                        // UID of the matching object, along with any error text.
                        var newLinkValue = ConvertLinkValue(linkedBusinessObject, linkedColumnInfo, linkValueText, out conversionError);
                        if (conversionError != null)
                        {
                            // Only plain updates delete the link on a conversion error; every
                            // error is still collected for the report shown at the end.
                            if (employment == null)
                            {
                                linksToDelete.Add(link);
                            }
                            // Message reads as the object's text, the column caption and the
                            // conversion error, e.g. "Item 3 - Unit Cost: <error>".
                            string errorMessage = linkedBusinessObject.ToString() + " - " + linkedColumnInfo.CleanCaption + ": " + conversionError;
                            conversionErrorMessages.Add(errorMessage);
                        }
                        else
                        {
                            bool isValid;
                            bool isModified;
                            // Writes the value through the target factory as calculation input;
                            // validation results gather in allValidationResults across all links.
                            var request = linkedBusinessObject.Factory.ProcessDataColumnEventOnBusinessObjectThread(linkedBusinessObject, link.FieldName,
                                newLinkValue, InputSource.Calculation, out isModified, out isValid, ref allValidationResults);

                            // A valid write that returns no request makes a plain update delete
                            // the link; a modified object is told it was updated from a link.
                            if (isValid && request == null)
                            {
                                if (employment == null)
                                {
                                    linksToDelete.Add(link);
                                }
                            }
                            else if (isModified)
                            {
                                linkedBusinessObject.OnUpdatedFromLink();
                            }
                        }
                    }
                }
                finally
                {
                    // Ends the last open batch before the collected deletions in the outer finally
                    // block run.
                    batchHelper.Dispose();
                }
            }
            finally
            {
                // Runs even if the loop threw, so links and employed objects marked so far are
                // still deleted.
                if (linksToDelete.Any())
                {
                    DeleteBusinessObjects(linksToDelete.First().JobAttachedTo, new ArrayList(linksToDelete));
                }

                if (employmentsToDelete.Any())
                {
                    // Employed objects may belong to different factories, so each factory deletes
                    // its own group.
                    foreach (var group in employmentsToDelete.GroupBy(x => x.Factory))
                    {
                        group.Key.DeleteBusinessObjects(group.First().JobAttachedTo, new ArrayList(group.ToArray()));
                    }
                }

                BusinessObjectRequestProcessor.IsCurrentRequestUsingDisplaySettings = isCurrentRequestUsingDisplaySettings;

                // Validation results and conversion errors are only shown outside preview; the
                // error dialog also needs user interaction to be allowed.
                if (!true.Equals(isPreview))
                {
                    DisplayColumnChangeValidationResult(allValidationResults);
                    if (conversionErrorMessages.Any() && UIHelper.IsUserInteractionAllowed)
                    {
                        // The brief message differs depending on whether any link was deleted
                        // during this run.
                        string brief = linksToDelete.Any() ? UIContent.CalculationLinkedValueInvalidDeleted : UIContent.CalculationLinkedValueInvalid;

                        // Report error
                        ErrorHandler.Instance.ShowError(UIContent.Attention, brief, string.Join(Environment.NewLine, conversionErrorMessages.ToArray()));
                    }
                }
            }
        }

        /// <summary>
        /// Converts calculation text to the value stored in the target column, parsing with the
        /// invariant culture. On failure conversionError is set and the return value may be null or
        /// zero.
        /// </summary>
        private object ConvertLinkValue(BusinessObject businessObject, ColumnInfo info, string linkValueText, out string conversionError)
        {
            object value = null;
            conversionError = null;
            // A column with no factory holds a plain value, converted directly.
            if (info.Factory == null)
            {
                value = info.ConvertColumnValue(ThreadCultureHelper.InvariantCulture, linkValueText, out conversionError);

                if (value is double)
                {
                    var doubleValue = (double)value;

                    // Infinite or NaN results are reported as not numeric and replaced by zero, so
                    // the later write does not throw and validation can report the issue.
                    if (double.IsInfinity(doubleValue) || double.IsNaN(doubleValue))
                    {
                        conversionError = String.Format(UIContent.InvalidColumnValue, linkValueText, UIContent.ColumnInfoValidationDescriptionNumeric);
                        // Use Zero value to avoid Set exceptions, validation will display possible error.
                        value = (double)0;
                    }
                }
            }
            else
            {
                BusinessObject value2 = null;
                // A reference column: the text is parsed as the referenced factory's unique
                // descriptor. If that parse fails, value2 stays null and the error is replaced
                // below with the InvalidColumnValue message.
                object valueStringAsUID = info.Factory.UniqueDescriptorColumnInfo.ConvertColumnValue(ThreadCultureHelper.InvariantCulture, linkValueText, out conversionError);

                if (conversionError == null)
                {
                    var validChoicesFilterForColumn = businessObject.GetValidChoicesFilter(info);
                    // When the descriptor is unique in the job, a single lookup is enough; the
                    // match is accepted if there is no valid-choices filter or the filter passes
                    // it.
                    if (info.Factory.UniqueDescriptorColumnInfo.GetIsUnique(businessObject.JobAttachedTo))
                    {
                        var otherBusinessObject = info.Factory.GetBusinessObject(businessObject.JobAttachedTo, info.Factory.UniqueDescriptorColumnInfo.mColumnName, valueStringAsUID);
                        if (otherBusinessObject != null)
                        {
                            if (validChoicesFilterForColumn?.Evaluate(otherBusinessObject) ?? true)
                            {
                                value2 = otherBusinessObject;
                            }
                        }
                    }
                    else
                    {
                        // Otherwise the first object with that descriptor that passes the filter
                        // is taken, if one exists.
                        value2 = info.Factory.GetBusinessObjects(businessObject.JobAttachedTo, info.Factory.UniqueDescriptorColumnInfo.mColumnName, valueStringAsUID).OfType<BusinessObject>().FirstOrDefault(bo => validChoicesFilterForColumn == null || validChoicesFilterForColumn.Evaluate(bo));
                    }
                }

                if (value2 != null)
                {
                    value = value2.UID;
                }
                else
                {
                    // No acceptable referenced object: the value stays null and the error names
                    // the text and the column caption.
                    conversionError = String.Format(UIContent.InvalidColumnValue, linkValueText, info.CleanCaption);
                }
            }

            return value;
        }

        /// <summary>
        /// Called for a column on a business object; if the column allows calculation links and one
        /// exists, the link is deleted unless the field still holds the calculation's result.
        /// </summary>
        internal void CalculationLinkCheck(BusinessObject businessObject, string columnName)
        {
            if (!businessObject.Factory.GetColumnInfo(columnName).IsCalculationLinkingAllowed)
            { return; }

            var link = GetLink(businessObject, columnName);
            if (link == null)
            { return; }

            // Stays false when the link has no calculation, so such a link is always deleted.
            bool isCalculationExpectedToMatch = false;
            var linkedColumnInfo = businessObject.Factory.GetColumnInfo(columnName);    // Used for number comparison
            if (link.GetCalculation() != null)
            {
                if (businessObject.Factory.IsCurrencyFormatColumn(linkedColumnInfo))
                {
                    var currencyIsoType = businessObject.DisplayedCurrency;
                    var currencyProvider = CurrencyUtils.CreateCurrencyFormatProvider(currencyIsoType);
                }

                string ignored;
                // The calculation text is converted just as an update would write it, so the two
                // values can be compared directly; conversion errors are ignored here.
                var calculationValue = ConvertLinkValue(businessObject, linkedColumnInfo, link.GetCalculation().DefaultResultText, out ignored);
                var boolValue = businessObject.GetDisplayColumnValue(columnName);
                // Exact equality first; float columns holding doubles also pass if they differ by
                // less than CalculationLinkCheckEpsilon.
                if (object.Equals(calculationValue, boolValue))
                {
                    isCalculationExpectedToMatch = true;
                }
                else if (linkedColumnInfo.IsFloat && calculationValue is double && boolValue is double)
                {
                    // Set UnitResults can do some conversions which can cause MinDecimalResolution difference.
                    var calculationValue2 = (double)calculationValue;
                    var boolValue2 = (double)boolValue;

                    if (Math.Abs(calculationValue2 - boolValue2) < CalculationLinkCheckEpsilon)
                    {
                        isCalculationExpectedToMatch = true;
                    }
                }
            }

            if (!isCalculationExpectedToMatch)
            {
                // The field no longer follows its calculation, so the link is removed.
                link.Delete();

                if (UIHelper.IsUserInteractionAllowed)
                {
                    // Details text is built only when the callback runs, as the object's text plus
                    // the column alias with line breaks removed.
                    Func<string> detailsCallback = () =>
                    {
                        string path = businessObject.ToString();
                        string columnHeader = Utility.RemoveLineFeedCarriageReturn(businessObject.GetHumanReadableColumnAlias(businessObject.Factory.GetColumnInfo(columnName)));
                        return path + " - " + columnHeader;
                    };
                    // Adds to a message accumulated under the key
                    // "NeverDisplayBubbleHelpForExcelLinkDeleted" instead of showing a dialog for
                    // each link.
                    ErrorHandler.Instance.AccumulateMessage("NeverDisplayBubbleHelpForExcelLinkDeleted", UIContent.Attention, UIContent.CalculationLinkedValueModified, detailsCallback);
                }
            }
        }

        /// <summary>
        /// Deletes every link whose BusinessObjectUID is the given object's UID, whatever field or
        /// factory it names.
        /// </summary>
        internal void DeleteLinks(BusinessObject linkedBusinessObject)
        {
            var businessObjects = GetBusinessObjects(linkedBusinessObject.JobAttachedTo, "BusinessObjectUID", linkedBusinessObject.UID);
            if (businessObjects.Count > 0)
            {
                // Passes a copy, so deletion works on a list separate from the one the lookup
                // returned.
                DeleteBusinessObjects(linkedBusinessObject.JobAttachedTo, ((ArrayList)businessObjects.Clone()));
            }
        }

        /// <summary>
        /// Returns null, so the factory supplies no default link; links come from the create
        /// methods below.
        /// </summary>
        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            return null;
        }

        /// <summary>
        /// Pairs a CreateCommand that builds the link with a GetCommand holding the same factory
        /// name, field and object UID, the triple GetCostItemAssemblyCalculationLink matches on.
        /// </summary>
        public CostItemAssemblyCalculationLink CreateCostItemAssemblyCalculationLink(Job job, CostItemAssemblyCalculation calculation, string linkFactoryFullName, string linkFieldName, Guid linkBusinessObjectUID)
        {
            return (CostItemAssemblyCalculationLink)CreateBusinessObject(job, new CreateCommand(job, calculation, linkFactoryFullName, linkFieldName, linkBusinessObjectUID), new GetCommand(linkFactoryFullName, linkFieldName, linkBusinessObjectUID));
        }

        /// <summary>
        /// Creates one link per UID inside a single batch; an empty array creates none.
        /// </summary>
        public void CreateCostItemAssemblyCalculationLinks(Job job, CostItemAssemblyCalculation calculation, string linkFactoryFullName, string linkFieldName, Guid[] linkBusinessObjectUIDs)
        {
            using (new BatchHelper(job, this))
            {
                foreach (Guid linkBusinessObjectUID in linkBusinessObjectUIDs)
                {
                    CreateCostItemAssemblyCalculationLink(job, calculation, linkFactoryFullName, linkFieldName, linkBusinessObjectUID);
                }
            }
        }

        /// <summary>
        /// Rebuilds a link from stored column values.
        /// </summary>
        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new CostItemAssemblyCalculationLink(job, columnValues, this);
        }

        public CostItemAssemblyCalculationLink GetCostItemAssemblyCalculationLink(Job job, Guid UID)
        {
            return (CostItemAssemblyCalculationLink)GetBusinessObject(job, UID);
        }

        /// <summary>
        /// Links are looked up by calculation UID; an employment calculation resolves through its
        /// CostItemAssemblyCalculationUID.
        /// </summary>
        public IEnumerable<CostItemAssemblyCalculationLink> GetCostItemAssemblyCalculationLinks(Job job, CostItemAssemblyCalculation calculation)
        {
            return GetBusinessObjects(job, "CostItemAssemblyCalculationUID", calculation.UID).OfType<CostItemAssemblyCalculationLink>();
        }

        public IEnumerable<CostItemAssemblyCalculationLink> GetCostItemAssemblyCalculationLinks(Job job, CostItemAssemblyEmploymentCalculation calculation)
        {
            return GetBusinessObjects(job, "CostItemAssemblyCalculationUID", calculation.CostItemAssemblyCalculationUID).OfType<CostItemAssemblyCalculationLink>();
        }

        /// <summary>
        /// Searches the links on the object's UID and returns the first whose factory name and
        /// field both match, or null.
        /// </summary>
        public CostItemAssemblyCalculationLink GetCostItemAssemblyCalculationLink(Job job, string linkFactoryFullName, string linkFieldName, Guid linkBusinessObjectUID)
        {
            return GetBusinessObjects(job, "BusinessObjectUID", linkBusinessObjectUID).OfType<CostItemAssemblyCalculationLink>().FirstOrDefault(x => x.FactoryFullName == linkFactoryFullName && x.FieldName == linkFieldName);
        }

        /// <summary>
        /// Null-safe shortcut that takes the factory name from the object's factory type;
        /// CalculationLinkCheck uses it.
        /// </summary>
        public static CostItemAssemblyCalculationLink GetLink(BusinessObject businessObject, string linkFieldName)
        {
            if (businessObject == null)
            {
                return null;
            }

            return mInstance.GetCostItemAssemblyCalculationLink(businessObject.JobAttachedTo, businessObject.Factory.GetType().FullName, linkFieldName, businessObject.UID);
        }

        /// <summary>
        /// Holds the three column values that identify a link.
        /// </summary>
        protected class GetCommand : GetBusinessObjectCommand
        {
            public GetCommand(string linkFactoryFullName, string linkFieldName, Guid linkBusinessObjectUID)
            {
                mColumnValues["FactoryFullName"] = linkFactoryFullName;
                mColumnValues["FieldName"] = linkFieldName;
                mColumnValues["BusinessObjectUID"] = linkBusinessObjectUID;
            }
        }

        /// <summary>
        /// Holds the creation arguments until the factory asks for the new link.
        /// </summary>
        protected class CreateCommand : CreateBusinessObjectCommand
        {
            private Job mJob;
            private CostItemAssemblyCalculation mCalculation;
            private string mLinkFactoryFullName;
            private string mLinkFieldName;
            private Guid mLinkBusinessObjectUID;

            public CreateCommand(Job job, CostItemAssemblyCalculation calculation, string linkFactoryFullName, string linkFieldName, Guid linkBusinessObjectUID)
            {
                mJob = job;
                mCalculation = calculation;
                mLinkFactoryFullName = linkFactoryFullName;
                mLinkFieldName = linkFieldName;
                mLinkBusinessObjectUID = linkBusinessObjectUID;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new CostItemAssemblyCalculationLink(
                    mJob,
                    (CostItemAssemblyCalculationLinkFactory)factory,
                    mCalculation,
                    mLinkFactoryFullName,
                    mLinkFieldName,
                    mLinkBusinessObjectUID);
            }

            /// <summary>
            /// Returns false, so the command is not marked as one that must always make a new
            /// object.
            /// </summary>
            public override bool IsAlwaysCreateNew
            {
                get
                {
                    return false;
                }
            }
        }
    }
}
