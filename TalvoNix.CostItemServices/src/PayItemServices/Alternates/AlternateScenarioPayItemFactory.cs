/*
 * Single factory for AlternateScenarioPayItem rows, keyed by (scenario, pay item). Callers create
 * or fetch the row for a pair, or fetch one by UID. Lookups go through GetCommand's two-UID key,
 * and creation goes through CreateCommand. When a batch of changes ends, the pay item factory is
 * told that its scenario-priced pay items are dirty.
 */
using System;


using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.PayItemServices.Alternates
{
    public class AlternateScenarioPayItemFactory : BusinessObjectFactory
    {
        #region Singleton Methods

        public static void Initialize()
        {
            mInstance.Init(new AlternateScenarioPayItem(), "AlternateScenarioPayItems");
        }

        public override Type GetRegisterDialogType()
        {
            return typeof(StandardRegisterDialog);
        }

        protected AlternateScenarioPayItemFactory()
        {
        }

        public static AlternateScenarioPayItemFactory GetFactory()
        {
            return mInstance;
        }

        /// <summary>
        /// No default object exists, and PersistDefaultBusinessObject below stores none.
        /// </summary>
        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            return null;
        }

        protected override bool PersistDefaultBusinessObject()
        {
            return false;
        }

        /// <summary>
        /// Passes a lookup for the same pair along with the create command.
        /// </summary>
        public AlternateScenarioPayItem CreateAlternateScenarioPayItem(Job job, AlternateScenario scenario, PayItem payItem)
        {
            return (AlternateScenarioPayItem)CreateBusinessObject(job,
                    new CreateCommand(job, scenario, payItem),
                    new GetCommand(scenario, payItem));
        }

        public AlternateScenarioPayItem GetAlternateScenarioPayItem(Job job, AlternateScenario scenario, PayItem payItem)
        {
            return (AlternateScenarioPayItem)GetBusinessObject(job, new GetCommand(scenario, payItem));
        }

        public AlternateScenarioPayItem GetAlternateScenarioPayItem(Job job, Guid UID)
        {
            return (AlternateScenarioPayItem)GetBusinessObject(job, UID);
        }

        protected override BusinessObject CreateExistingBusinessObject(Job job, Object[] columnValues)
        {
            return new AlternateScenarioPayItem(job, columnValues, this);
        }

        protected override void BeginBatchOperationEx(Job job)
        {
            // Don't need changed events at this time
        }

        /// <summary>
        /// Runs at the end of each batch and marks PayItemFactory's scenario-priced pay items dirty
        /// for the job.
        /// </summary>
        protected override void EndBatchOperationEx(Job job)
        {
            PayItemFactory.GetFactory().SetScenarioPricedPayItemsDirty(job);
        }

        protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
        {
            public GetCommand(AlternateScenario scenario, PayItem payItem)
            {
                // Key values for the lookup: the scenario's UID and the pay item's UID.
                mColumnValues[AlternateScenarioPayItem.kAlternateScenarioUID] = scenario.UID;
                mColumnValues[AlternateScenarioPayItem.kPayItemUID] = payItem.UID;
            }
        }

        protected class CreateCommand : CreateBusinessObjectCommand
        {
            private Job mJob;
            private AlternateScenario mScenario;
            private PayItem mPayItem;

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

            /// <summary>
            /// The cast requires the factory to be an AlternateScenarioPayItemFactory.
            /// </summary>
            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new AlternateScenarioPayItem(mJob, mScenario, mPayItem,
                                                    (AlternateScenarioPayItemFactory)factory);
            }
        }

        /// <summary>
        /// Eager singleton; Initialize registers its table.
        /// </summary>
        private readonly static AlternateScenarioPayItemFactory mInstance = new AlternateScenarioPayItemFactory();
        #endregion
    }
}
