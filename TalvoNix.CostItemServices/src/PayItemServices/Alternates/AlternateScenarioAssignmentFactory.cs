/*
 * Single factory for AlternateScenarioAssignment rows. Callers find or create the row for an
 * (alternate, scenario) pair, or fetch one by UID. Pair lookups use GetCommand, which is keyed on
 * the pair's two UIDs, and CreateCommand builds a new row from the job, alternate and scenario it
 * holds. Initialize must run once to register the table name.
 */
using System;


using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.PayItemServices.Alternates
{
    public class AlternateScenarioAssignmentFactory : BusinessObjectFactory
    {
        #region Singleton Methods

        public static void Initialize()
        {
            mInstance.Init(new AlternateScenarioAssignment(), "AlternateScenarioAssignments");
        }

        public override Type GetRegisterDialogType()
        {
            return typeof(StandardRegisterDialog);
        }

        protected AlternateScenarioAssignmentFactory()
        {
        }

        public static AlternateScenarioAssignmentFactory GetFactory()
        {
            return mInstance;
        }

        /// <summary>
        /// No default object exists, because an assignment needs both an alternate and a scenario.
        /// </summary>
        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            return null;
        }

        protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
        {
            /// <summary>
            /// Sets the two column values that the lookup is keyed on.
            /// </summary>
            public GetCommand(Alternate alternate, AlternateScenario scenario)
            {
                mColumnValues[AlternateScenarioAssignment.kAlternateUID] = alternate.UID;
                mColumnValues[AlternateScenarioAssignment.kAlternateScenarioUID] = scenario.UID;
            }
        }

        /// <summary>
        /// Passes a lookup for the same pair along with the create command.
        /// AlternateScenarioFactory.CreateAlternateScenario calls this once for each alternate of a
        /// new scenario.
        /// </summary>
        public AlternateScenarioAssignment CreateAlternateScenarioAssignment(Job job, Alternate alternate, AlternateScenario scenario)
        {
            return (AlternateScenarioAssignment)CreateBusinessObject(job,
                    new CreateCommand(job, alternate, scenario),
                    new GetCommand(alternate, scenario));
        }

        /// <summary>
        /// AlternateScenarioFactory's scenario matching treats a null result here as the alternate
        /// not being part of the scenario.
        /// </summary>
        public AlternateScenarioAssignment GetAlternateScenarioAssignment(Job job, Alternate alternate, AlternateScenario scenario)
        {
            return (AlternateScenarioAssignment)GetBusinessObject(job, new GetCommand(alternate, scenario));
        }

        public AlternateScenarioAssignment GetAlternateScenarioAssignment(Job job, Guid UID)
        {
            return (AlternateScenarioAssignment)GetBusinessObject(job, UID);
        }

        /// <summary>
        /// Rebuilds a stored row from its column values.
        /// </summary>
        protected override BusinessObject CreateExistingBusinessObject(Job job, Object[] columnValues)
        {
            return new AlternateScenarioAssignment(job, columnValues, this);
        }

        protected class CreateCommand : CreateBusinessObjectCommand
        {
            private Job mJob;
            private Alternate mAlternate;
            private AlternateScenario mScenario;

            public CreateCommand(Job job, Alternate alternate, AlternateScenario scenario)
            {
                mJob = job;
                mAlternate = alternate;
                mScenario = scenario;
            }

            protected Job GetJob()
            {
                return mJob;
            }

            /// <summary>
            /// The factory argument is cast, so it must be an AlternateScenarioAssignmentFactory.
            /// </summary>
            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new AlternateScenarioAssignment(mJob, mAlternate, mScenario,
                                                        (AlternateScenarioAssignmentFactory)factory);
            }
        }

        private readonly static AlternateScenarioAssignmentFactory mInstance = new AlternateScenarioAssignmentFactory();
        #endregion
    }
}
