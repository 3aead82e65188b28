/*
 * Manages AlternateScenario objects, each defined by the exact set of alternates assigned to it.
 * It keeps two per-job caches: the scenario for the currently active alternates, and the list of
 * other scenarios that carry nonzero prices. Both caches are filled lazily on the business-object
 * thread under one lock; other threads either read a cached value or forward the call. Once a job
 * loads, alternate changes refresh the active scenario, clear the priced list and raise
 * ActiveScenarioChanged or PricedScenariosChanged. Closing the job removes the handler and both
 * cache entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;

using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.PayItemServices.Alternates
{
    public class AlternateScenarioFactory : BusinessObjectFactory
    {
        #region Local Variables

        /// <summary>
        /// Per-job priced scenario lists; a missing entry means the list is rebuilt on the next
        /// request.
        /// </summary>
        private Dictionary<Job, List<AlternateScenario>> mPricedScenarios = new Dictionary<Job, List<AlternateScenario>>();
        /// <summary>
        /// Per-job active scenario; a cached value may be null.
        /// </summary>
        private Dictionary<Job, AlternateScenario> mActiveScenarios = new Dictionary<Job, AlternateScenario>();
        /// <summary>
        /// Guards both dictionaries.
        /// </summary>
        private Object mScenariosLock = new Object();

        #endregion

        #region Singleton Methods

        public static void Initialize()
        {
            mInstance.Init(new AlternateScenario(), "AlternateScenarios");
        }

        public override Type GetRegisterDialogType()
        {
            return typeof(StandardRegisterDialog);
        }

        /// <summary>
        /// Raised after the active scenario cache is replaced and PayItem prices are restored.
        /// </summary>
        public event JobEventHandler ActiveScenarioChanged;

        /// <summary>
        /// Raised after the priced list is discarded; handlers that ask for it get a fresh rebuild.
        /// </summary>
        public event JobEventHandler PricedScenariosChanged;

        protected AlternateScenarioFactory()
        {
        }

        public static AlternateScenarioFactory GetFactory()
        {
            return mInstance;
        }

        protected override void HandleJobLoadedEx(Job job, CompleteJobState jobState)
        {
            base.HandleJobLoadedEx(job, jobState);

            // Subscribes once per job; HandleJobClosing removes the same handler.
            AlternateFactory.GetFactory().AddBusinessObjectsChangedEventHandler(job, HandleAlternatesChanged);
        }

        public override void HandleJobClosing(Job job)
        {
            AlternateFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(job, HandleAlternatesChanged);

            // Drops the job's entries so the closed job is no longer held by either dictionary.
            lock (mScenariosLock)
            {
                mPricedScenarios.Remove(job);
                mActiveScenarios.Remove(job);
            }

            base.HandleJobClosing(job);
        }

        private void HandleAlternatesChanged(BusinessObjectsChangedEventArgs e)
        {
            // The active set changed if a created or deleted alternate is active, or if an update
            // touched IsActive. Example: deleting an inactive alternate leaves this false, but the
            // deletion still marks the priced list dirty below.
            bool activeAlternateChanged = e.DeletedArgsList.OfType<BusinessObjectEventArgs>().Concat(e.CreatedArgsList.OfType<BusinessObjectEventArgs>()).Select(x => (Alternate)x.AffectedBusinessObject).Any(x => x.IsActive) ||
                                            e.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Any(x => x.IsChanged("IsActive"));

            bool pricedChanges = activeAlternateChanged ||
                                    e.DeletedArgsList.Count > 0 ||
                                    e.CreatedArgsList.Count > 0;

            // Reports Code as updated on every scenario that holds an alternate whose Code
            // changed, all inside one batch for this factory.
            if (e.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Any(x => x.IsChanged("Code")))
            {
                using (new BatchHelper(e.Job, this))
                {
                    foreach (BusinessObject bo in e.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Where(x => x.IsChanged("Code")).Select(x => x.AffectedBusinessObject))
                    {
                        foreach (BusinessObject scenarioAssignment in AlternateScenarioAssignmentFactory.GetFactory().GetBusinessObjects(e.Job, AlternateScenarioAssignment.kAlternateUID, bo.UID))
                        {
                            AlternateScenario scenario = ((AlternateScenarioAssignment)scenarioAssignment).Scenario;
                            if (scenario != null)
                            {
                                scenario.OnBusinessObjectUpdated("Code", scenario.Code);
                            }
                        }
                    }
                }
            }

            // Handled before the priced cache is cleared, so PricedScenariosChanged handlers that
            // rebuild the list exclude the new active scenario.
            if (activeAlternateChanged)
            {
                OnActiveScenarioChanged(e.Job);
            }

            if (pricedChanges)
            {
                SetPricedScenariosDirty(e.Job);
            }
        }

        private void OnActiveScenarioChanged(Job job)
        {
            // Unlike the lookup in GetActiveAlternateScenario, this creates the scenario and its
            // assignments if the new active combination has none.
            AlternateScenario newScenario = GetOrCreateActiveAlternateScenario(job);
            lock (mScenariosLock)
            {
                // The cache is updated before the price restore and the event, so anything calling
                // GetActiveAlternateScenario from there gets the new scenario.
                mActiveScenarios[job] = newScenario;
            }

            PayItemFactory.GetFactory().RestoreActiveScenarioPrices(job);

            if (ActiveScenarioChanged != null)
            {
                ActiveScenarioChanged.Invoke(job);
            }
        }

        /// <summary>
        /// Only discards the cached list; GetPricedAlternateScenarios rebuilds it on its next call.
        /// </summary>
        internal void SetPricedScenariosDirty(Job job)
        {
            lock (mScenariosLock)
            {
                mPricedScenarios.Remove(job);
            }

            if (PricedScenariosChanged != null)
            {
                PricedScenariosChanged.Invoke(job);
            }
        }

        /// <summary>
        /// Off the business-object thread, returns a cached value or forwards the call by name to
        /// RequestLocalWork. On that thread, a cache miss looks up the scenario for the active
        /// alternates without creating it and caches the result, null included. Later calls
        /// therefore return that null until OnActiveScenarioChanged replaces it or the job closes.
        /// </summary>
        public AlternateScenario GetActiveAlternateScenario(Job job)
        {
            AlternateScenario scenario;
            if (!IsBusinessObjectThread)
            {
                lock (mScenariosLock)
                {
                    if (mActiveScenarios.TryGetValue(job, out scenario)) return scenario;
                }

                return (AlternateScenario)BusinessObjectRequestManager.RequestLocalWork(null, this, false, "GetActiveAlternateScenario", null, job);
            }

            lock (mScenariosLock)
            {
                if (!mActiveScenarios.TryGetValue(job, out scenario))
                {
                    scenario = GetAlternateScenario(job, AlternateFactory.GetFactory().GetActiveAlternates(job));
                    mActiveScenarios[job] = scenario;
                }
            }

            if (scenario == null)
            {
                LogManager.Log(Level.Warning, "GetActiveAlternateScenario() == null for job '{0}'", job.Code);
            }

            return scenario;
        }

        public List<AlternateScenario> GetPricedAlternateScenarios(Job job)
        {
            List<AlternateScenario> scenarios;
            if (!IsBusinessObjectThread)
            {
                lock (mScenariosLock)
                {
                    if (mPricedScenarios.TryGetValue(job, out scenarios))
                    {
                        return new List<AlternateScenario>(scenarios);
                    }
                }

                // Forwards the rebuild to the business-object thread by method name.
                return (List<AlternateScenario>)BusinessObjectRequestManager.RequestLocalWork(null, this, false, "GetPricedAlternateScenarios", null, job);
            }

            lock (mScenariosLock)
            {
                if (!mPricedScenarios.TryGetValue(job, out scenarios))
                {
                    // Called while the lock is held; C# locks are reentrant on the same thread, so
                    // the nested lock inside does not block.
                    AlternateScenario activeScenario = GetActiveAlternateScenario(job);
                    // Keeps scenarios other than the active one that have at least one pay item
                    // with a nonzero TotalPrice. They are ordered by UID, so repeated rebuilds
                    // give the same order.
                    scenarios = GetBusinessObjects(job).OfType<AlternateScenario>().Where(scenario => scenario != activeScenario && (scenario.GetAlternateScenarioPayItems().Any(item => (!BusinessObject.IsZero(item.TotalPrice))))).OrderBy(x => x.UID).ToList();
                    mPricedScenarios.Add(job, scenarios);
                }
                // Callers get a copy, so changing the returned list never alters the cache.
                scenarios = new List<AlternateScenario>(scenarios);
            }

            return scenarios;
        }

        #endregion

        #region Public Methods / Properties

        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            return null;
        }

        /// <summary>
        /// Looks up the scenario holding only the base alternate; it never creates one.
        /// </summary>
        public AlternateScenario GetBaseAlternateScenario(Job job)
        {
            Alternate baseAlternate = AlternateFactory.GetFactory().GetBaseAlternate(job);
            return GetAlternateScenario(job, new Alternate[] { baseAlternate });
        }

        public AlternateScenario GetOrCreateActiveAlternateScenario(Job job)
        {
            return CreateAlternateScenario(job, AlternateFactory.GetFactory().GetActiveAlternates(job));
        }

        /// <summary>
        /// Returns the existing scenario for exactly this set. Otherwise it creates a scenario with
        /// no lookup, since matching already failed, then adds one assignment per alternate in
        /// sorted order.
        /// </summary>
        public AlternateScenario CreateAlternateScenario(Job job, ICollection<Alternate> alternates)
        {
            AlternateScenario scenario = GetAlternateScenario(job, alternates);
            if (scenario == null)
            {
                scenario = (AlternateScenario)CreateBusinessObject(job,
                                                        new CreateCommand(job, alternates),
                                                        null);

                foreach (Alternate alternate in alternates.OrderBy(x => x))
                {
                    AlternateScenarioAssignmentFactory.GetFactory().CreateAlternateScenarioAssignment(job, alternate, scenario);
                }
            }

            return scenario;
        }

        public AlternateScenario GetAlternateScenario(Job job, ICollection<Alternate> alternates)
        {
            return (AlternateScenario)GetBusinessObject(job, new GetCommand(alternates));
        }

        public AlternateScenario GetAlternateScenario(Job job, Guid UID)
        {
            return (AlternateScenario)GetBusinessObject(job, UID);
        }

        #endregion

        #region Protected Methods / Properties

        protected override BusinessObject CreateExistingBusinessObject(Job job, Object[] columnValues)
        {
            return new AlternateScenario(job, columnValues, this);
        }

        protected override void BeginBatchOperationEx(Job job)
        {
            // Don't need changed events at this time
        }

        protected override void EndBatchOperationEx(Job job)
        {
        }

        protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
        {
            private ICollection<Alternate> mAlternates;

            public GetCommand(ICollection<Alternate> alternates)
            {
                mAlternates = alternates;
            }

            public override BusinessObject GetBusinessObject(Job job)
            {
                // Every scenario must include the base alternate, so a set without it throws.
                if (!mAlternates.Any(x => x.IsBase))
                {
                    throw new InvalidOperationException(String.Format("AlternateScenarios must contain the '{0}' Alternate.", "BASE"));
                }

                // The search starts from a non-base alternate, because the base one sits in every
                // scenario; a one-alternate set can only be the base itself.
                Alternate firstAlternate = mAlternates.Count == 1 ? mAlternates.First() : mAlternates.First(x => !x.IsBase);

                foreach (Guid alternateScenarioUID in AlternateScenarioAssignmentFactory.GetFactory().GetBusinessObjects(job, AlternateScenarioAssignment.kAlternateUID, firstAlternate.UID).OfType<AlternateScenarioAssignment>().Select(x => x.AlternateScenarioUID))
                {
                    // Exact-set match: the candidate's assignment count must equal the set size,
                    // and every other alternate must have an assignment in it. Example: for the
                    // set {BASE, A}, scenario S with BASE and A has count 2 and passes; T with
                    // BASE, A and B has count 3 and is skipped.
                    if (AlternateScenarioAssignmentFactory.GetFactory().GetBusinessObjectsCount(job, AlternateScenarioAssignment.kAlternateScenarioUID, alternateScenarioUID) == mAlternates.Count)
                    {
                        AlternateScenario matchingScenario = AlternateScenarioFactory.GetFactory().GetAlternateScenario(job, alternateScenarioUID);
                        if (mAlternates.All(x => x == firstAlternate || AlternateScenarioAssignmentFactory.GetFactory().GetAlternateScenarioAssignment(job, x, matchingScenario) != null))
                        {
                            return matchingScenario;
                        }
                    }
                }

                // No scenario has exactly this set of alternates.
                return null;
            }
        }

        protected class CreateCommand : CreateBusinessObjectCommand
        {
            private Job mJob;
            private ICollection<Alternate> mAlternates;

            public CreateCommand(Job job, ICollection<Alternate> alternates)
            {
                mJob = job;
                mAlternates = alternates;
            }

            protected Job GetJob()
            {
                return mJob;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                // The new scenario has no alternates yet; CreateAlternateScenario adds its
                // assignments afterwards.
                return new AlternateScenario(mJob, (AlternateScenarioFactory)factory);
            }
        }

        private readonly static AlternateScenarioFactory mInstance = new AlternateScenarioFactory();

        #endregion
    }
}
