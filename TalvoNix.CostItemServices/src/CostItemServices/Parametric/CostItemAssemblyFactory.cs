/*
 * Registers cost item assemblies as a job business-object type through a single shared factory,
 * and tidies assembly-related data when an older job is upgraded on load. On load the factory
 * creates one change handler per job and keeps it until the job closes; other code reaches it
 * through GetCostItemAssemblyChangeHandler. Upgrades create missing root cost items, drop
 * duplicate sub-assembly root cost items, and delete cost items and employments left without a
 * parent or cost item. Inserting assemblies from another job first checks whether overwriting is
 * allowed, then clones them. It also validates assembly variable names against the identifier rule
 * in IsCharacterValidForName.
 */
using TalvoNix.UserInterface;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Collections;
using TalvoNix.CostItemServices.Parametric.GUI;
using TalvoNix.JobServices.GUI;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using Level = TalvoNix.UtilityServices.Configuration.Level;

namespace TalvoNix.CostItemServices.Parametric
{
    public class CostItemAssemblyFactory : BusinessObjectFactory, IFilterableFactory
    {
        public const string FactoryName = "TalvoNix.CostItemServices.Parametric.CostItemAssemblyFactory";
        #region Instance

        /// <summary>
        /// The only instance; the constructor is private, so every caller goes through GetFactory.
        /// </summary>
        private static readonly CostItemAssemblyFactory mInstance = new CostItemAssemblyFactory();

        /// <summary>
        /// Must run before the factory is used, since Init supplies the prototype object and the
        /// "CostItemAssemblies" table name; custom expression functions are registered at the same
        /// time.
        /// </summary>
        public static void Initialize()
        {
            mInstance.Init(new CostItemAssembly(), "CostItemAssemblies");
            CostItemAssemblyExpressionEvaluator.RegisterCustomFunctions();
        }

        public override Type GetRegisterDialogType()
        {
            return typeof(CostItemAssemblyRegisterDialog);
        }

        #endregion

        private CostItemAssemblyFactory()
        {
        }

        public static CostItemAssemblyFactory GetFactory()
        {
            return mInstance;
        }

        #region ActionConsumer

        protected override BusinessObjectFactoryActionConsumer CreateActionConsumer()
        {
            return new CostItemAssemblyFactoryActionConsumer(this);
        }

        #endregion

        private readonly Dictionary<Job, CostItemAssemblyChangeHandler> mAssemblyChangeHandlers = new Dictionary<Job, CostItemAssemblyChangeHandler>();

        #region Support Methods

        /// <summary>
        /// Creates the per-job change handler, then runs upgrade repairs that depend on the version
        /// the job was saved with. Dictionary.Add throws if the job already has a handler, so each
        /// load must be matched by HandleJobClosing.
        /// </summary>
        public override void PostJobLoaded(Job job)
        {
            base.PostJobLoaded(job);

            var changeHandler = new CostItemAssemblyChangeHandler(job);
            mAssemblyChangeHandlers.Add(job, changeHandler);

            // Jobs saved by an older version than the one given may have assemblies with no root
            // cost item, so one is created for each.
            if (BusinessObjectManager.Instance.IsJobUpgrading(job.Code) && BidBuildVersion.IsVersionOlder(job.OriginalVersionNumber, "16.0.0.27")) {
                CreateRootCostItemsForAllCostItemAssembliesInJob(job);
            }

            // For jobs older than this second version, the batch covers every factory whose
            // objects may be deleted or refreshed below.
            if (BusinessObjectManager.Instance.IsJobUpgrading(job.Code) && BidBuildVersion.IsVersionOlder(job.OriginalVersionNumber, "21.10.0.9"))
            {
                using (var batch = new BatchHelper(job, true, CostItemFactory.GetFactory(), EmploymentFactory.GetFactory(), CostItemAssemblyEmploymentFactory.GetFactory(), CostItemSubAssemblyFactory.GetFactory()))
                {
                    var caes = CostItemAssemblyEmploymentFactory.GetFactory().GetBusinessObjects(job).Cast<CostItemAssemblyEmployment>();
                    if (caes.Any())
                    {
                        var caesNeedUpdate = default(List<CostItemAssemblyEmployment>);
                        var dupCostItems = default(List<(Guid UID, string WbsCode)>);
                        batch.BeginBatchOperation();
                        // This CostItemFactory flag is set only while the duplicate root cost
                        // items are being deleted and is cleared straight after the loop.
                        CostItemFactory.GetFactory().mIsDeletingDuplicateSubAssemblyEmployment = true;

                        // delete duplicate cost items
                        foreach (var cae in caes)
                        {
                            // An employment should have one root cost item; the first is kept and
                            // every later one is deleted. For example, with roots A, B and C, B
                            // and C are deleted and logged as "UID:WbsCode".
                            var rootCostItems = cae.GetRootEmployedCostItemArrayList(false);
                            if (rootCostItems.Count > 1)
                            {
                                // Both lists are created only on the first duplicate found, so a
                                // null list later means nothing was deleted.
                                if (caesNeedUpdate == null)
                                {
                                    caesNeedUpdate = new List<CostItemAssemblyEmployment>();
                                }
                                if (dupCostItems == null)
                                {
                                    dupCostItems = new List<(Guid UID, string WbsCode)>();
                                }
                                caesNeedUpdate.Add(cae);
                                // ToArray copies the list before any deletion, so the loop does
                                // not walk a collection that Delete may change.
                                foreach (var ci in rootCostItems.ToArray().Skip(1).Cast<CostItem>())
                                {
                                    dupCostItems.Add((ci.UID, ci.WbsCode));
                                    ci.Delete();
                                }
                            }
                        }

                        CostItemFactory.GetFactory().mIsDeletingDuplicateSubAssemblyEmployment = false;

                        if (dupCostItems != null)
                        {
                            LogManager.LogImportant(Level.Administrative, "Deleted duplicate sub-assembly root cost items: " + string.Join(", ",
                                dupCostItems.Select(x => $"{x.UID}:{x.WbsCode}")));
                        }

                        if (caesNeedUpdate != null)
                        {
                            // Only the employments that lost duplicates are refreshed, after all
                            // deletions are done.
                            changeHandler.RefreshSubAssembliesForUpgrade(caesNeedUpdate);
                        }
                    }

                    // A cost item counts as orphaned when it has no parent; each is logged before
                    // it is deleted.
                    var orphanedCostItems = CostItemFactory.GetFactory().GetBusinessObjects(job).OfType<CostItem>().Where(costItem =>
                        {
                            var cae = costItem.CostItemAssemblyEmploymentUID;
                            return costItem.Parent == null;
                        }).ToList();
                    if (orphanedCostItems.Any())
                    {
                        LogManager.LogImportant(Level.Administrative, "Deleting orphaned cost items: " + string.Join(", ",
                            orphanedCostItems.Select(x => $"{x.UID}:{x.WbsCode}")));

                        batch.BeginBatchOperation();
                        orphanedCostItems.ForEach(costItem => costItem.Delete());
                    }

                    // Employments whose CostItem is null are collected after the orphaned cost
                    // items are deleted.
                    var orphanedEmployments = EmploymentFactory.GetFactory().GetBusinessObjects(job).OfType<Employment>().Where(employment => employment.CostItem == null).ToList();
                    if (orphanedEmployments.Any())
                    {
                        LogManager.LogImportant(Level.Administrative, "Deleting orphaned employments: " + string.Join(", ",
                            orphanedEmployments.Select(x => $"{x.UID}:{x.Code}")));

                        batch.BeginBatchOperation();
                        orphanedEmployments.ForEach(employment => employment.Delete());
                    }
                }
            }
        }

        /// <summary>
        /// Disposes the job's change handler and removes it from the map, so the map holds no
        /// closed jobs and the job can be loaded again later.
        /// </summary>
        public override void HandleJobClosing(Job job)
        {
            base.HandleJobClosing(job);

            CostItemAssemblyChangeHandler handler;
            if (mAssemblyChangeHandlers.TryGetValue(job, out handler))
            {
                handler.Dispose();
                mAssemblyChangeHandlers.Remove(job);
            }
        }

        /// <summary>
        /// Returns null when the job has no handler, for example when it was never loaded through
        /// PostJobLoaded or is already closed.
        /// </summary>
        internal CostItemAssemblyChangeHandler GetCostItemAssemblyChangeHandler(Job job)
        {
            CostItemAssemblyChangeHandler changeHandler;
            mAssemblyChangeHandlers.TryGetValue(job, out changeHandler);
            return changeHandler;
        }

        /// <summary>
        /// Starts batches on the dependent factories together with this one; EndBatchOperationEx
        /// ends them in the reverse order.
        /// </summary>
        protected override void BeginBatchOperationEx(Job job)
        {
            CostItemAssemblyInputFactory.GetFactory().BeginBatchOperation(job);
            CostItemAssemblyCalculationFactory.GetFactory().BeginBatchOperation(job);
            CostItemAssemblyCalculationLinkFactory.GetFactory().BeginBatchOperation(job);
            CostItemAssemblyTableFactory.GetFactory().BeginBatchOperation(job);
            EmploymentFactory.GetFactory().BeginBatchOperation(job);
        }

        /// <summary>
        /// Unwinds in the reverse of BeginBatchOperationEx, ending the last-started batch first.
        /// </summary>
        protected override void EndBatchOperationEx(Job job)
        {
            EmploymentFactory.GetFactory().EndBatchOperation(job);
            CostItemAssemblyTableFactory.GetFactory().EndBatchOperation(job);
            CostItemAssemblyCalculationLinkFactory.GetFactory().EndBatchOperation(job);
            CostItemAssemblyCalculationFactory.GetFactory().EndBatchOperation(job);
            CostItemAssemblyInputFactory.GetFactory().EndBatchOperation(job);
        }

        #endregion

        #region Creation & Retrieval

        /// <summary>
        /// The default object is an assembly with an empty code.
        /// </summary>
        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            return CreateCostItemAssembly(job, string.Empty);
        }

        // Create Cost Item Assembly (given data)
        protected class CreateCommand : CreateBusinessObjectCommand
        {
            private readonly Job mJob;
            private readonly string mCode;

            public CreateCommand(Job job, string code)
            {
                mJob = job;
                mCode = code;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new CostItemAssembly(mJob, mCode, (CostItemAssemblyFactory)factory);
            }

            /// <summary>
            /// Returns false, and the create call is paired with a GetCommand that looks the
            /// assembly up by Code.
            /// </summary>
            public override bool IsAlwaysCreateNew => false;
        }

        protected class GetCommand : GetBusinessObjectCommand
        {
            public GetCommand(string code)
            {
                mColumnValues["Code"] = code;
            }
        }

        // Create a Cost Item Assembly
        public CostItemAssembly CreateCostItemAssembly(Job job, string code)
        {
            // The CreateCommand builds the assembly, and the GetCommand identifies it by code.
            return (CostItemAssembly)CreateBusinessObject(job, new CreateCommand(job, code), new GetCommand(code));
        }

        //Create a Cost Item Assembly from DataTable row
        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new CostItemAssembly(job, columnValues, this);
        }

        #endregion

        #region Search Methods

        public CostItemAssembly GetCostItemAssembly(Job job, Guid UID)
        {
            return (CostItemAssembly)GetBusinessObject(job, UID);
        }

        /// <summary>
        /// Returns every assembly in the job; the type argument does not narrow the result.
        /// </summary>
        public ArrayList GetBusinessObjects(Job job, FilterableObjectTypes resourceType)
        {
            return GetBusinessObjects(job);
        }

        #endregion

        // Any local cost item assemblies need root cost items
        private void CreateRootCostItemsForAllCostItemAssembliesInJob(Job job)
        {
            // Assemblies whose RootCostItemUID is Guid.Empty get a new disconnected cost item as
            // their root, and its UID is stored back on the assembly.
            using (new BatchHelper(job, CostItemFactory.GetFactory(), this))
            {
                foreach (CostItemAssembly cia in GetBusinessObjects(job))
                {
                    if (cia.RootCostItemUID == Guid.Empty)
                    {
                        CostItem costItem = CostItemFactory.GetFactory().CreateDisconnectedAssemblyComponentCostItem(job, cia);

                        // Need to set the currencies, since this didn't get set when the job was loaded, and won't get set otherwise.
                        costItem.CurrencyUID = job.DefaultCurrencyUID;
                        // The parent takes the job default only when it has no currency, so a
                        // currency that is already set is kept.
                        if (costItem.Parent.CurrencyUID == Guid.Empty)
                        {
                            costItem.Parent.CurrencyUID = job.DefaultCurrencyUID;
                        }

                        cia.RootCostItemUID = costItem.UID;
                    }
                }
            }
        }

        #region Special overrides

        /// <summary>
        /// An assembly from the same job can only be moved; one from another job is inserted with
        /// its dependent data. Any other source gives None.
        /// </summary>
        public override InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
        {
            var insertAction = InsertActionFlags.None;
            var sourceCIA = source as CostItemAssembly;
            if (sourceCIA != null)
            {
                if (ReferenceEquals(sourceCIA.JobAttachedTo, job))
                {
                    insertAction = InsertActionFlags.Move;
                }
                else
                {
                    insertAction = InsertActionFlags.InsertWithDependentData;
                }
            }

            return insertAction;
        }

        #endregion

        public override bool HasSecurityFields
        {
            get { return true; }
        }

        /// <summary>
        /// Runs only if the base checks pass. Each assembly from another job is matched with an
        /// existing assembly in the target job that it would overwrite.
        /// </summary>
        protected override bool PreInsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
        {
            var couldInsert = base.PreInsertBusinessObjects(job, parentObjects, objects, action, userResponses);
            if (couldInsert)
            {
                var hasEmployments = false;
                foreach (CostItemAssembly cia in objects.OfType<CostItemAssembly>())
                {
                    if (job != cia.JobAttachedTo)
                    {
                        var overwrite = cia.GetLikeInstance(job, null) as CostItemAssembly;
                        if (overwrite != null)
                        {
                            // If this would require deleting an employed assembly with used cost items, then we can't allow it.
                            var costItem = overwrite.GetRootCostItem();
                            try
                            {
                                // The overwritten assembly's root cost item must be deletable. If
                                // it is not, the error is shown, with a pointer to the details
                                // when any exist, and the whole insert is refused at the first
                                // failure.
                                if (costItem != null)
                                {
                                    costItem.VerifyCanBeDeleted();
                                }
                            }
                            catch (BusinessObjectDeleteException ex)
                            {
                                var message = UIContent.CostItemAssemblyErrorCannotOverwrite;
                                if (ex.DetailedMessage != null)
                                {
                                    message = message + "  " + UIContent.ErrorShowDetails;
                                }
                                ErrorHandler.Instance.ShowError(message, ex.DetailedMessage);
                                couldInsert = false;
                                break;
                            }

                            // Employments are only noted here, so the user is asked once after the
                            // loop rather than once per assembly.
                            if (overwrite.GetEmployments().Any())
                            {
                                hasEmployments = true;
                            }
                        }
                    }
                }

                if (hasEmployments)
                {
                    var message = String.Format(UIContent.CostItemAssemblyWarningOverwriteEmployed, UIContent.HumanReadableNameCostItemAssemblyFactory, UIContent.ReadableNameCostItemSubAssembly, UIContent.HumanReadableNameCostItemSubAssemblyFactory, DefaultRibbonCaptions.CostItemRegisterDialog_EditCostItemAssemblyEmployment);
                    bool dummy;
                    // Declining the confirmation cancels the whole insert.
                    var proceed = BusinessObjectManager.Instance.GetConfirmationFromUser(message, null, null, false, out dummy, out _);
                    if (!proceed)
                    {
                        couldInsert = false;
                    }
                }
            }

            return couldInsert;
        }

        /// <summary>
        /// Clones each assembly into the target job with a progress bar and returns only the clones
        /// that were created. Dependent data is included only when the action has the
        /// InsertWithDependentData flag.
        /// </summary>
        protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, InsertActionFlags action, Hashtable userResponses)
        {
            var reproducedObjects = new ArrayList();

            ProgressBarDialog.Instance.Init(objects.Count, string.Format(UIContent.Reproducing, HumanReadableName));
            using (new BatchHelper(job, new[] { this }))
            {
                // Make sure the employments are not yet in the job when this occurs
                EmploymentFactory.GetFactory().EndBatchOperation(job);

                foreach (CostItemAssembly cia in objects.OfType<CostItemAssembly>())
                {
                    ProgressBarDialog.Instance.Step(String.Format(UIContent.Reproducing, cia.ToString()));
                    var retVal = cia.CloneTo(job, (action & InsertActionFlags.InsertWithDependentData) > 0);
                    if (retVal != null)
                    {
                        reproducedObjects.Add(retVal);
                    }
                }

                // Restarts the employment batch that was ended above, so the batch nesting is
                // balanced when BatchHelper is disposed.
                EmploymentFactory.GetFactory().BeginBatchOperation(job);
            }
            ProgressBarDialog.Instance.WorkCompleted();

            return reproducedObjects;
        }

        /// <summary>
        /// Returns true, telling the base factory to track the objects cloned within a batch.
        /// </summary>
        protected override bool IsTrackingObjectsClonedInBatch
        {
            get { return true; }
        }

        /// <summary>
        /// Wraps ValidateVariableName for creation. It always resets aborted first, and shows the
        /// error only when user interaction is allowed, so no dialog appears in non-interactive
        /// runs.
        /// </summary>
        internal static void ValidateVariableNameForCreation(string variableName, ColumnInfo columnInfo, ref bool aborted)
        {
            aborted = false;
            ValidationResult validationResult = null;
            if (!ValidateVariableName(variableName, columnInfo, ref validationResult))
            {
                aborted = true;
                if (UIHelper.IsUserInteractionAllowed)
                {
                    ErrorHandler.Instance.ShowValidationError(validationResult);
                }
            }
        }

        /// <summary>
        /// A null name passes. Otherwise each distinct invalid character is listed once. For
        /// example, "Wall-Height#2" fails and the message lists "-, #". The ValidationResult is
        /// created only when needed, so a caller can pass one in to collect errors from several
        /// calls.
        /// </summary>
        internal static bool ValidateVariableName(string variableName, ColumnInfo columnInfo, ref ValidationResult  validationResult)
        {
            if (variableName != null)
            {
                var invalidChars = variableName.Where(x => !IsCharacterValidForName(x)).Distinct();
                if (invalidChars.Any())
                {
                    if (validationResult == null) validationResult = new ValidationResult();
                    var message = string.Format(UIContent.CostItemAssemblyErrorInvalidName, variableName, string.Join(", ", invalidChars));
                    validationResult.AddError(columnInfo.mColumnName, columnInfo.CleanCaption, message);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Drops every character that fails IsCharacterValidForName. For example, "Wall-Height#2"
        /// becomes "WallHeight2", and null stays null.
        /// </summary>
        internal static string CleanVariableName(string variableName)
        {
            if (variableName == null) return null;
            return new string(variableName?.Where(x => IsCharacterValidForName(x)).ToArray());
        }

        // This logic exists in ExpressionInputProcessing.QuotedIdentifierLexer.m_availableIdCharacterMap.
        // However, it is difficult to share that code here.
        private static bool IsCharacterValidForName(char c)
        {
            // Accepts Unicode letters and digits, a space and an underscore; every other character
            // makes a name invalid.
            return char.IsLetterOrDigit(c) || c == ' ' || c == '_';
        }
    }
}
