/*
 * A persisted link row that places one Alternate in one AlternateScenario and stores only the two
 * UIDs. A scenario's set of alternates is the set of these rows that carry its UID.
 * AlternateScenarioFactory matches that set exactly when it looks up or creates a scenario.
 */
using System;

using TalvoNix.JobServices;

namespace TalvoNix.PayItemServices.Alternates
{
    [Serializable]
    public class AlternateScenarioAssignment : BusinessObject
    {
        #region Column Names

        public const String kAlternateUID = "AlternateUID";
        public const String kAlternateScenarioUID = "AlternateScenarioUID";

        #endregion

        #region Constructors

        protected internal AlternateScenarioAssignment()
        {
        }

        /// <summary>
        /// Used by the assignment factory's create command; it copies only the UIDs, so the
        /// alternate and scenario objects are not kept.
        /// </summary>
        protected internal AlternateScenarioAssignment(Job job, Alternate alternate, AlternateScenario scenario, AlternateScenarioAssignmentFactory factory)
            : base(job, factory)
        {
            SetColumnValueDirect(kAlternateUID, alternate.UID);
            SetColumnValueDirect(kAlternateScenarioUID, scenario.UID);
        }

        protected internal AlternateScenarioAssignment(Job job, Object[] columnValues, AlternateScenarioAssignmentFactory factory)
            : base(job, columnValues, factory)
        {
        }

        #endregion

        #region DB Columns/Properties

        /// <summary>
        /// Both UID columns are marked IsOwner and name the factory of the type they refer to.
        /// </summary>
        [DatabaseColumn(kAlternateUID, System.Data.SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.PayItemServices.Alternates.AlternateFactory", IsOwner = true)]
        public Guid AlternateUID
        {
            get { return GetColumnGuid(kAlternateUID); }
            set { SetColumnValueDirect(kAlternateUID, value); }
        }

        [DatabaseColumn(kAlternateScenarioUID, System.Data.SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.PayItemServices.Alternates.AlternateScenarioFactory", IsOwner = true)]
        public Guid AlternateScenarioUID
        {
            get { return GetColumnGuid(kAlternateScenarioUID); }
            set { SetColumnValueDirect(kAlternateScenarioUID, value); }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Resolved through the owning job's factory on every read, not cached here; Scenario below
        /// works the same way.
        /// </summary>
        public Alternate Alternate
        {
            get { return AlternateFactory.GetFactory().GetAlternate(mJob, AlternateUID); }
        }

        public AlternateScenario Scenario
        {
            get { return AlternateScenarioFactory.GetFactory().GetAlternateScenario(mJob, AlternateScenarioUID); }
        }

        #endregion
    }
}
