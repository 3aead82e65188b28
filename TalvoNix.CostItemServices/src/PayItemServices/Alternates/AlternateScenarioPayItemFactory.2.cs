using System.Collections.Generic;
using System.Linq;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;

namespace TalvoNix.PayItemServices.Alternates
{
    /// <summary>
    /// Factory for the per-scenario records that tie a pay item to an alternate scenario; one
    /// instance serves the whole application through GetFactory.
    /// </summary>
    public class AlternateScenarioPayItemFactory : BusinessObjectFactory
    {
        private static readonly AlternateScenarioPayItemFactory mInstance = new AlternateScenarioPayItemFactory();

        protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
        {
            public GetCommand(AlternateScenario scenario, PayItem payItem)
            {
                mColumnValues["AlternateScenarioUID"] = scenario.UID;
                mColumnValues[PayItem.ColumnName_PayItemUID] = payItem.UID;
            }
        }

        protected class CreateCommand : BusinessObjectFactory.CreateBusinessObjectCommand
        {
            #region Private Data

            private Job mJob;
            private AlternateScenario mScenario;
            private PayItem mPayItem;

            #endregion


            public CreateCommand(Job job, AlternateScenario scenario, PayItem payItem)
            {
                mJob = job;
                mScenario = scenario;
                mPayItem = payItem;
            }

            protected Job GetJob()
            {
                return mJob;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new AlternateScenarioPayItem(mJob, mScenario, mPayItem, (AlternateScenarioPayItemFactory)factory);
            }
        }

        #region Overrides of BusinessObjectFactory

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        /// <remarks>
        /// This method HAS to be called after creation by the FactoryManager.
        /// Derived clases should overwrite this method to call Init with the Business Object they are managing,
        /// the name of the table connected to their mBoType and to add listeners that need to be connected
        /// right after creation.
        /// </remarks>
        public static new void Initialize()
        {
            mInstance.Init(new AlternateScenarioPayItem(), "AlternateScenarioPayItems");
            // Subscribing here keeps scenario records in step with pay item deletes; without it,
            // records for deleted pay items would stay behind in every scenario.
            PayItemFactory.GetFactory().BusinessObjectsDeleted += mInstance.HandlePayItemsDeleted;
        }

        private void HandlePayItemsDeleted(BusinessObjectsDeletedEventArgs arg)
        {
            // The batch covers this factory and the scenario factory, so the record deletes and
            // the scenario dirty flags are written as one operation.
            using (var helper = new BatchHelper(arg.Job, true, this, AlternateScenarioFactory.GetFactory()))
            {
                foreach (BusinessObjectDeletedEventArgs delete in arg.DeletedArgsList)
                {
                    // Each deleted pay item may have one record per scenario; a pay item with no
                    // scenario records starts no batch operation.
                    List<AlternateScenarioPayItem> scenarioPayItems = GetBusinessObjects(arg.Job, PayItem.ColumnName_PayItemUID, delete.UID).OfType<AlternateScenarioPayItem>().ToList();
                    if (scenarioPayItems.Any())
                    {
                        helper.BeginBatchOperation();

                        foreach (AlternateScenarioPayItem spi in scenarioPayItems)
                        {
                            //Pass in "this" instead of null.
                            spi.Delete(this, true);
                        }

                        //updates Scenario's IsPriced and IsScenarioDirty columns
                        List<AlternateScenario> pricedScenarios = AlternateScenarioFactory.GetFactory().GetPricedAlternateScenarios(arg.Job);                        
                        // Scenarios are only marked dirty when a deleted record carried a nonzero
                        // price and its scenario either is not among the priced scenarios or now
                        // has only zero-priced records left.
                        if (scenarioPayItems.Any(item => !BusinessObject.IsZero(item.TotalPrice) && (!pricedScenarios.Contains(item.Scenario) || GetBusinessObjects(arg.Job, "AlternateScenarioUID", item.AlternateScenarioUID).OfType<AlternateScenarioPayItem>().All(x => BusinessObject.IsZero(x.TotalPrice)))))
                        {
                            // This marks every priced scenario dirty, not just the scenario of the
                            // deleted record.
                            AlternateScenarioFactory.GetFactory().SetPricedScenariosDirty(arg.Job);
                        }
                    }
                }
            }
        }

        #endregion

        #region Overrides of BusinessObjectFactory

        public override System.Type GetRegisterDialogType()
        {
            return typeof(StandardRegisterDialog);
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Protected default constructor.
        /// </summary>
        protected AlternateScenarioPayItemFactory()
        {
        }

        #endregion

        #region public methods

        /// <summary>
        /// The singleton factory instance.
        /// </summary>
        /// <returns></returns>
        public static AlternateScenarioPayItemFactory GetFactory()
        {
            return mInstance;
        }

        #endregion

        #region Overridden Methods

        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            // Returning null means this factory makes no default object; records are only made
            // through CreateCommand with a scenario and a pay item.
            return null;
        }

        /// <summary>
        /// Gets an ADP for the CURRENTLY ACTIVE Scenario, or null if none exists.
        /// </summary>
        /// <param name="job"></param>
        /// <param name="payItem"></param>
        /// <returns></returns>
        public AlternateScenarioPayItem GetActiveScenarioPayItem(Job job, PayItem payItem)
        {
            AlternateScenario activeScenario = AlternateScenarioFactory.GetFactory().GetActiveAlternateScenario(job);
            // With no active scenario this returns null instead of creating one;
            // GetOrCreateActiveScenarioPayItem is the creating form.
            return activeScenario == null ? null : GetAlternateScenarioPayItem(job, activeScenario, payItem);
        }

        /// <summary>
        /// Gets an ADP for the CURRENTLY ACTIVE Scenario, and creates one if it does not exist.
        /// </summary>
        /// <param name="job"></param>
        /// <param name="payItem"></param>
        /// <returns></returns>
        public AlternateScenarioPayItem GetOrCreateActiveScenarioPayItem(Job job, PayItem payItem)
        {
            // The active scenario is created here if needed, so the lookup below always has a
            // scenario to match against.
            AlternateScenario activeScenario = AlternateScenarioFactory.GetFactory().GetOrCreateActiveAlternateScenario(job);
            AlternateScenarioPayItem ret = GetAlternateScenarioPayItem(job, activeScenario, payItem);

            if (ret == null)
            {
                // A record is created only when none exists for this scenario and pay item, so
                // repeated calls give the same record.
                ret = (AlternateScenarioPayItem)CreateBusinessObject(job, new AlternateScenarioPayItemFactory.CreateCommand(job, activeScenario, payItem), null);
            }
            return ret;
        }

        /// <summary>
        /// Gets an ADP for the BASE Scenario, or null if none exists.
        /// </summary>
        /// <param name="job"></param>
        /// <param name="payItem"></param>
        /// <returns></returns>
        public AlternateScenarioPayItem GetBaseScenarioPayItem(Job job, PayItem payItem)
        {
            AlternateScenario baseScenario = AlternateScenarioFactory.GetFactory().GetBaseAlternateScenario(job);
            return GetAlternateScenarioPayItem(job, baseScenario, payItem);
        }

        public AlternateScenarioPayItem GetAlternateScenarioPayItem(Job job, AlternateScenario scenario, PayItem payItem)
        {
            // Looks up by pay item first, then picks the record whose scenario matches; gives null
            // when the pay item has no record in that scenario.
            return GetBusinessObjects(job, PayItem.ColumnName_PayItemUID, payItem.UID).Cast<AlternateScenarioPayItem>().FirstOrDefault(b => b.AlternateScenarioUID == scenario.UID);
        }

        public AlternateScenarioPayItem GetAlternateScenarioPayItem(Job job, System.Guid UID)
        {
            return (AlternateScenarioPayItem)GetBusinessObject(job, UID);
        }

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new AlternateScenarioPayItem(job, columnValues, this);
        }

        #endregion
    }
}
