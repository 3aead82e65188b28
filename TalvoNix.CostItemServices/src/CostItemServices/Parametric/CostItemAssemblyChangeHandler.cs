/*
 * Watches change, update and batch-finished events from the factories of one job's parametric cost
 * item assembly parts, and turns each event into flags recorded per assembly or assembly
 * employment. Each handler works out which assemblies, parent assemblies and employments an edit
 * reaches. It merges the matching flags into one shared dictionary through SetStateChanges and
 * then calls ProcessStateChanges. ProcessStateChanges drains that dictionary in passes and runs
 * the refresh and evaluation steps in a fixed order. It defers the work while processing is
 * suspended, already running, or blocked by a batch in progress on any related factory. The
 * constructor subscribes every handler for the job and Dispose removes the same set, so the
 * instance keeps reacting to that job until it is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TalvoNix.JobServices;

namespace TalvoNix.CostItemServices.Parametric
{
    /// <summary>
    /// Implements IDisposable only to undo the event subscriptions made in the constructor; its
    /// fields are the job, two flags and the pending-change dictionary.
    /// </summary>
    internal class CostItemAssemblyChangeHandler : IDisposable
    {
        /// <summary>
        /// Pairs one assembly or employment with the flags accumulated for it since the last
        /// processing pass; the entry lives in mCachedStateChanges until ProcessStateChanges takes
        /// its snapshot and clears the dictionary.
        /// </summary>
        private class CachedCostItemAssemblyStateChange
        {
            /// <summary>
            /// Accumulated flags; bits are only ever added to an entry, never removed, so an entry
            /// can only grow until it is processed.
            /// </summary>
            private StateChanges mStateChanges;

            public ICostItemAssembly Assembly { get; private set; }

            public CachedCostItemAssemblyStateChange(ICostItemAssembly assembly, StateChanges stateChanges)
            {
                Assembly = assembly;
                mStateChanges = stateChanges;
            }

            /// <summary>
            /// ORs the new flags in, so repeated events for the same object collapse into one
            /// entry, e.g. SubAssemblyInputValues (0x4) and then CalculationResults (0x20) leave
            /// 0x24.
            /// </summary>
            public void SetStateChanged(StateChanges stateChange)
            {
                mStateChanges |= stateChange;
            }

            /// <summary>
            /// True only when every bit of the argument is set. With 0x24 stored,
            /// CalculationResults gives 0x24 &amp; 0x20 = 0x20, which is true; InputVisibility
            /// gives 0x24 &amp; 0x8 = 0, which is not 0x8, so false. ProcessStateChanges only asks
            /// about single flags.
            /// </summary>
            public bool IsStateChanged(StateChanges stateChange)
            {
                return (mStateChanges & stateChange) == stateChange;
            }
        }

        /// <summary>
        /// Each flag selects one refresh step in ProcessStateChanges. The values are distinct
        /// powers of two so they combine with | and test with &amp;. The order of the declarations
        /// does not set the order of processing; the sequence of steps in ProcessStateChanges does.
        /// </summary>
        [Flags]
        private enum StateChanges
        {
            None = 0,
            EmploymentChildren = 0x1,
            EmploymentDelta = 0x2,
            SubAssemblyInputValues = 0x4,
            InputVisibility = 0x8,
            SubAssemblyEmploymentCondition = 0x10,
            CalculationResults = 0x20,
            PreviewAndSubAssemblies = 0x40
        }

        /// <summary>
        /// The job the handlers are registered for; also scopes the batch-in-progress check, so
        /// batches on other jobs don't hold back processing.
        /// </summary>
        private Job mJob;
        /// <summary>
        /// True for the whole of a processing run. It makes nested ProcessStateChanges calls,
        /// raised by the run's own updates, return at once. It also makes the cost item handler
        /// skip employment cost items.
        /// </summary>
        private bool mIsProcessingChanges;
        /// <summary>
        /// A plain flag, not a counter: two SuspendProcessing calls followed by one
        /// ResumeProcessing already resume processing.
        /// </summary>
        private bool mIsProcessingSuspended;

        /// <summary>
        /// Pending work keyed by the assembly or employment object, holding at most one entry per
        /// key with its flags merged on repeat; assemblies and employments share this map as
        /// ICostItemAssembly.
        /// </summary>
        private Dictionary<ICostItemAssembly, CachedCostItemAssemblyStateChange> mCachedStateChanges = new Dictionary<ICostItemAssembly, CachedCostItemAssemblyStateChange>();

        /// <summary>
        /// Several factories get more than one handler here. For example, the calculation factory's
        /// change event reaches three handlers, each with its own column filter and flags. Every
        /// handler ends with ProcessStateChanges, so the first to run may process its share before
        /// the others have queued theirs; the later ones then trigger their own pass.
        /// </summary>
        internal CostItemAssemblyChangeHandler(Job job)
        {
            mJob = job;

            CostItemAssemblyTableFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyTableComponentsChanged);
            CostItemAssemblyTableCellFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyTableComponentsChanged);
            CostItemAssemblyTableColumnFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyTableComponentsChanged);

            CostItemAssemblyInputFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChanged);
            CostItemAssemblyCalculationFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChanged);
            CostItemSubAssemblyFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChanged);

            CostItemAssemblyEmploymentInputFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyEmploymentInputsChanged);

            CostItemAssemblyCalculationFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChangedForEmploymentsRefresh);
            CostItemAssemblyInputFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChangedForEmploymentsRefresh);
            CostItemSubAssemblyFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChangedForEmploymentsRefresh);

            CostItemAssemblyEmploymentInputFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(mJob, HandleCostItemAssemblyEmploymentInputsUpdatedForEmploymentsRefresh);

            CostItemAssemblyCalculationFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChangedForEmployments);
            CostItemAssemblyInputFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChangedForEmployments);
            CostItemAssemblyTableFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChangedForEmployments);
            CostItemAssemblyTableColumnFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChangedForEmployments);
            CostItemAssemblyTableCellFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChangedForEmployments);
            CostItemSubAssemblyFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChangedForEmployments);
            CostItemFactory.GetFactory().AddBusinessObjectsChangedEventHandler( mJob, HandleCostItemAssemblyComponentsChangedForEmployments );
            CostItemAssemblyCalculationLinkFactory.GetFactory().AddBusinessObjectsChangedEventHandler( mJob, HandleCostItemAssemblyComponentsChangedForEmployments );

            // BatchOperationFinished is attached to the shared factory instance without a job, so
            // a batch ending for any job reaches HandleBatchOperationFinished.
            foreach( BusinessObjectFactory factory in RelatedFactories )
            {
                factory.BatchOperationFinished += HandleBatchOperationFinished;
            }
        }

        /// <summary>
        /// Removes exactly the handlers the constructor added, using the same method groups so the
        /// removed delegates match. Entries still queued in mCachedStateChanges are left there and
        /// are not processed here.
        /// </summary>
        public void Dispose()
        {
            CostItemAssemblyTableFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyTableComponentsChanged);
            CostItemAssemblyTableCellFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyTableComponentsChanged);
            CostItemAssemblyTableColumnFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyTableComponentsChanged);
            
            CostItemAssemblyInputFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChanged);
            CostItemAssemblyCalculationFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChanged);
            CostItemSubAssemblyFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChanged);

            CostItemAssemblyEmploymentInputFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyEmploymentInputsChanged);

            CostItemAssemblyCalculationFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChangedForEmploymentsRefresh);
            CostItemAssemblyInputFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChangedForEmploymentsRefresh);
            CostItemSubAssemblyFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChangedForEmploymentsRefresh);
            
            CostItemAssemblyEmploymentInputFactory.GetFactory().RemoveBusinessObjectsUpdatedEventHandler(mJob, HandleCostItemAssemblyEmploymentInputsUpdatedForEmploymentsRefresh);

            CostItemAssemblyCalculationFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChangedForEmployments);
            CostItemAssemblyInputFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChangedForEmployments);
            CostItemAssemblyTableFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChangedForEmployments);
            CostItemAssemblyTableColumnFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChangedForEmployments);
            CostItemAssemblyTableCellFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChangedForEmployments);
            CostItemSubAssemblyFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChangedForEmployments);
            CostItemFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChangedForEmployments );
            CostItemAssemblyCalculationLinkFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleCostItemAssemblyComponentsChangedForEmployments );

            foreach( BusinessObjectFactory factory in RelatedFactories )
            {
                factory.BatchOperationFinished -= HandleBatchOperationFinished;
            }
        }

        /// <summary>
        /// Builds a new array of ten factories on every read. It covers each factory subscribed in
        /// the constructor plus EmploymentFactory, which is watched only for batches, so the
        /// constructor's subscribe loop and Dispose's unsubscribe loop see the same list.
        /// </summary>
        private BusinessObjectFactory[] RelatedFactories
        {
            get
            {
                return new BusinessObjectFactory[]
                    {
                        CostItemAssemblyTableFactory.GetFactory(),
                        CostItemAssemblyTableCellFactory.GetFactory(),
                        CostItemAssemblyTableColumnFactory.GetFactory(),
                        CostItemAssemblyInputFactory.GetFactory(),
                        CostItemAssemblyCalculationFactory.GetFactory(),
                        CostItemSubAssemblyFactory.GetFactory(),
                        CostItemAssemblyCalculationLinkFactory.GetFactory(),
                        CostItemAssemblyEmploymentInputFactory.GetFactory(),
                        CostItemFactory.GetFactory(),
                        EmploymentFactory.GetFactory()
                    };
            }
        }


        /// <summary>
        /// True when any related factory reports either kind of batch for this job.
        /// ProcessStateChanges then leaves the queue alone, so a batch yields one pass when it ends
        /// instead of one per changed object.
        /// </summary>
        private bool IsRelatedBatchInProgress()
        {
            return RelatedFactories.Any( factory => factory.IsBatchOperationInProgress( mJob ) || factory.IsBatchOperationExInProgress( mJob ) );
        }

        /// <summary>
        /// Queues only PreviewAndSubAssemblies and does not call ProcessStateChanges, so the work
        /// runs on the next trigger, such as ResumeProcessing, a finished batch or any handled
        /// event.
        /// </summary>
        internal void RefreshSubAssembliesForUpgrade(IEnumerable<CostItemAssemblyEmployment> ciaEmploymentsToRefresh)
        {
            SetStateChanges(ciaEmploymentsToRefresh, StateChanges.PreviewAndSubAssemblies);
        }

        /// <summary>
        /// Assemblies that may depend on the touched tables get four evaluation flags, and their
        /// employments get the same four plus PreviewAndSubAssemblies.
        /// </summary>
        private void HandleCostItemAssemblyTableComponentsChanged(BusinessObjectsChangedEventArgs args)
        {
            HashSet<CostItemAssemblyTable> affectedTables;

            // A table counts only when its Code changes and a column only when Name or IsUniqueKey
            // changes; for cell events no column filter is passed.
            string[] columnNames = null;

            if (args.Factory == CostItemAssemblyTableFactory.GetFactory())
            {
                columnNames = new[] { "Code" };
            }
            else if (args.Factory == CostItemAssemblyTableColumnFactory.GetFactory())
            {
                columnNames = new[] { "Name", "IsUniqueKey" };
            }

            var affectedComponents = args.GetAffectedBusinessObjects(columnNames).OfType<ICostItemAssemblyTableComponent>();

            // Components without a table are dropped first. The query is lazy and is evaluated
            // again by each later use (Select, Any and the final Select).
            affectedComponents = affectedComponents.Where(x => x.GetTable() != null);

            // This little evil conditional thing is just an optimization so that we can work with the table CIAs first.
            if (args.Factory != CostItemAssemblyTableFactory.GetFactory())
            {
                // For column and cell events, the distinct tables of the changed components become
                // the set handed to HasPossibleTableDependency; for table events the set stays
                // null.
                affectedTables = new HashSet<CostItemAssemblyTable>(affectedComponents.Select(x => x.GetTable()).Distinct());
            }
            else
            {
                affectedTables = null;
            }

            IEnumerable<CostItemAssembly> affectedCostItemAssemblies;

            // This is a special case for when a table component is renamed but no related column or table name changes are involved.
            // When this occurs, we need to look at all CIAs to see if they have anything that included this table/column name
            // in a UDF expression.  In newer versions, every time you change the name of something you'll get the table/column
            // change events as well.
            if (affectedComponents.Any(component => component.CostItemAssemblyUID == Guid.Empty))
            {
                // A single component with an empty assembly UID is enough to switch from the
                // owning assemblies to every assembly in the job.
                affectedCostItemAssemblies =
                    CostItemAssemblyFactory.GetFactory().GetBusinessObjects(args.Job).OfType<CostItemAssembly>().Where(assembly => assembly.HasPossibleTableDependency(affectedTables)).ToList();
            }
            else
            {
                // The test assembly?.IsDeleting == false drops null assemblies, since null ==
                // false is false, as well as assemblies being deleted. UID order and ToList give a
                // fixed order and one evaluation for both later uses.
                affectedCostItemAssemblies =
                    affectedComponents.Select(component => component.GetCostItemAssembly())
                                      .Distinct()
                                      .Where(assembly => assembly?.IsDeleting == false && assembly.HasPossibleTableDependency(affectedTables))
                                      .OrderBy(assembly => assembly.UID)
                                      .ToList();
            }

            // Assemblies get 0x4 | 0x8 | 0x10 | 0x20 = 0x3C.
            StateChanges stateChanges = StateChanges.SubAssemblyInputValues |
                                        StateChanges.InputVisibility |
                                        StateChanges.SubAssemblyEmploymentCondition |
                                        StateChanges.CalculationResults;

            SetStateChanges(affectedCostItemAssemblies, stateChanges);

            // Employments of every affected assembly, in UID order; materialized so the assemblies
            // are walked once.
            var affectedEmployments =
                affectedCostItemAssemblies.SelectMany(assembly => assembly.GetEmployments())
                                          .OrderBy(employment => employment.UID)
                                          .ToArray();

            // Employments also rebuild previews and sub-assemblies, so they get 0x3C | 0x40 =
            // 0x7C.
            stateChanges |= StateChanges.PreviewAndSubAssemblies;

            SetStateChanges(affectedEmployments, stateChanges);

            ProcessStateChanges();
        }

        /// <summary>
        /// Registered only on the input, calculation and sub-assembly factories. Each branch picks
        /// the columns that count and the flags for the owning assembly.
        /// </summary>
        private void HandleCostItemAssemblyComponentsChanged(BusinessObjectsChangedEventArgs args)
        {
            StateChanges stateChanges = StateChanges.None;

            IEnumerable<ICostItemAssemblyComponent> affectedComponents = null;

            if (args.Factory == CostItemAssemblyInputFactory.GetFactory())
            {
                // An input edit to its name, default value, default row or visibility condition
                // can affect everything the input feeds, so the assembly gets all four evaluation
                // flags.
                stateChanges = StateChanges.SubAssemblyInputValues | StateChanges.InputVisibility | StateChanges.SubAssemblyEmploymentCondition | StateChanges.CalculationResults;

                string[] columnNames = new[] { "Name", "DefaultNumericValue", "DefaultTableRowUID", "VisibilityCondition" };

                affectedComponents = args.GetAffectedBusinessObjects(columnNames).OfType<ICostItemAssemblyComponent>();
            }
            else if (args.Factory == CostItemAssemblyCalculationFactory.GetFactory())
            {
                // A calculation name or formula edit only re-runs calculation results on its own
                // assembly.
                stateChanges = StateChanges.CalculationResults;

                string[] columnNames = new[] { "Name", "Formula" };

                affectedComponents = args.GetAffectedBusinessObjects(columnNames).OfType<ICostItemAssemblyComponent>();
            }
            else if (args.Factory == CostItemSubAssemblyFactory.GetFactory())
            {
                // For sub-assemblies only an EmploymentCondition change counts, read through
                // GetUpdatedBusinessObjects instead of GetAffectedBusinessObjects.
                stateChanges = StateChanges.SubAssemblyEmploymentCondition;

                string[] columnNames = new[] { "EmploymentCondition" };

                affectedComponents = args.GetUpdatedBusinessObjects(columnNames).OfType<ICostItemAssemblyComponent>();
            }

            // Owning assemblies, deduplicated, excluding null and deleting ones.
            var affectedAssemblies = affectedComponents.Select(component => component.GetCostItemAssembly())
                                                       .Distinct()
                                                       .Where(component => component != null && !component.IsDeleting);

            // Still lazy; it is enumerated here, again by the parent lookup, and again by the
            // Union below.
            IOrderedEnumerable<CostItemAssembly> orderedAffectedAssemblies = affectedAssemblies.OrderBy(assembly => assembly.UID);

            SetStateChanges(orderedAffectedAssemblies, stateChanges);


            // Every assembly returned by GetUniqueParentCostItemAssembliesRecursively for each
            // affected assembly; overlaps between assemblies are removed by the Union and Distinct
            // below.
            var parentAssemblies = orderedAffectedAssemblies.SelectMany(affectedAssembly => affectedAssembly.GetUniqueParentCostItemAssembliesRecursively());

            var affectedEmployments =
                orderedAffectedAssemblies.Union(parentAssemblies)
                                         .Distinct()
                                         .OrderBy(assembly => assembly.UID)
                                         .SelectMany(assembly => assembly.GetEmployments())
                                         .OrderBy(employment => employment.UID)
                                         .ToArray();

            // Employments get the same 0x6C (0x4 | 0x8 | 0x20 | 0x40) whichever factory fired;
            // SubAssemblyEmploymentCondition is set only on assemblies. Example: a Formula edit in
            // assembly A queues 0x20 on A and 0x6C on each employment of A and of its parents.
            stateChanges = StateChanges.SubAssemblyInputValues | StateChanges.InputVisibility | StateChanges.CalculationResults | StateChanges.PreviewAndSubAssemblies;

            SetStateChanges(affectedEmployments, stateChanges);

            ProcessStateChanges();
        }

        /// <summary>
        /// Runs two independent passes over the same event, one per column group, and processes
        /// once at the end.
        /// </summary>
        private void HandleCostItemAssemblyEmploymentInputsChanged(BusinessObjectsChangedEventArgs args)
        {
            // A value edit on an employment input flags the owning employment with 0x6C; null and
            // deleting employments are removed before Distinct.
            string[] columnNames = new[] { "NumericValue", "TableRowUID" };

            var affectedEmployments =
                args.GetAffectedBusinessObjects(columnNames)
                    .OfType<CostItemAssemblyEmploymentInput>()
                    .Select(input => input.GetCostItemAssemblyEmployment())
                    .Where(employment => employment != null && !employment.IsDeleting)
                    .Distinct()
                    .OrderBy(employment => employment.UID);

            SetStateChanges(affectedEmployments, StateChanges.SubAssemblyInputValues | StateChanges.InputVisibility | StateChanges.CalculationResults | StateChanges.PreviewAndSubAssemblies);

            // A Formula edit reaches the assembly through employment, then sub-assembly, then
            // parent assembly; a null at any link drops that input. That assembly and its parents
            // get only SubAssemblyInputValues.
            columnNames = new[] { "Formula" };

            var affectedAssemblies = args.GetAffectedBusinessObjects(columnNames)
                                         .OfType<CostItemAssemblyEmploymentInput>()
                                         .Select(component => component.GetCostItemAssemblyEmployment()?.GetCostItemSubAssembly()?.GetParentCostItemAssembly())
                                         .Distinct()
                                         .Where(assembly => assembly != null);

            var parentAssemblies = affectedAssemblies.SelectMany(affectedAssembly => affectedAssembly.GetUniqueParentCostItemAssembliesRecursively());

            var orderedParentIncludedAssemblies =
                affectedAssemblies.Union(parentAssemblies)
                                  .Distinct()
                                  .OrderBy(component => component.UID);

            SetStateChanges(orderedParentIncludedAssemblies, StateChanges.SubAssemblyInputValues);

            ProcessStateChanges();
        }

        /// <summary>
        /// Collects UIDs of assemblies whose employment totals or sub-assembly chain may be
        /// affected, with one branch per subscribed factory, then queues EmploymentDelta and the
        /// evaluation flags.
        /// </summary>
        private void HandleCostItemAssemblyComponentsChangedForEmployments(BusinessObjectsChangedEventArgs args)
        {
            IEnumerable<Guid> affectedCostItemAssemblyUIDs = null;

            if (args.Factory == CostItemFactory.GetFactory())
            {
                string[] columnNames = new[] { "LastChanged" };

                // A cost item counts when LastChanged is reported and it has an assembly UID.
                // During a processing run, employment cost items are skipped, so cost item updates
                // made by the run itself do not queue more work for their assemblies.
                affectedCostItemAssemblyUIDs = args.GetAffectedBusinessObjects(columnNames)
                    .OfType<CostItem>()
                    .Where(x => x.CostItemAssemblyUID != Guid.Empty && (!mIsProcessingChanges || !x.IsCostItemAssemblyEmployment))
                    .Select(x => x.CostItemAssemblyUID);
            }
            else if (args.Factory == CostItemAssemblyCalculationFactory.GetFactory())
            {
                string[] columnNames = new[] {"Description", "DefaultResultText"};

                // Here and for inputs the column names go in the second argument with null in the
                // first, the position where
                // HandleCostItemAssemblyComponentsChangedForEmploymentsRefresh passes its
                // ignoreIfUpdated list.
                affectedCostItemAssemblyUIDs = args.GetAffectedBusinessObjects(null, columnNames).OfType<ICostItemAssemblyComponent>().Select(x => x.CostItemAssemblyUID);
            }
            else if (args.Factory == CostItemAssemblyInputFactory.GetFactory())
            {
                string[] columnNames = new[] {"Description", "DefaultIsVisible"};

                affectedCostItemAssemblyUIDs = args.GetAffectedBusinessObjects(null, columnNames).OfType<ICostItemAssemblyComponent>().Select(x => x.CostItemAssemblyUID);
            }
            else if (args.Factory == CostItemAssemblyTableFactory.GetFactory())
            {
                string[] columnNames = new[] {"Code"};

                // Only Code changes count for tables, and components whose assembly UID equals
                // Guid.Empty are dropped by comparing against a local empty Guid.
                affectedCostItemAssemblyUIDs =
                    args.GetAffectedBusinessObjects(columnNames)
                        .OfType<ICostItemAssemblyComponent>()
                        .Where(x =>
                               {
                                   Guid unusedGuid = Guid.Empty;

                                   // There is an odd scenario we need to handle where a table is renamed and has no column or cell changes.
                                   return !unusedGuid.Equals(x.CostItemAssemblyUID);
                               })
                        .Select(x => x.CostItemAssemblyUID);
            }
            else if (args.Factory == CostItemAssemblyTableColumnFactory.GetFactory())
            {
                string[] columnNames = new[] {"Description", "DisplayOrder", "IsSort"};

                // Columns, and the cells below, reach their assembly UID through their table; a
                // null table gives a null UID, which HasValue filters out.
                affectedCostItemAssemblyUIDs = args.GetAffectedBusinessObjects(null, columnNames).OfType<CostItemAssemblyTableColumn>().Select(x => x.GetTable()?.CostItemAssemblyUID).Where(x => x.HasValue).Select(x => x.Value);
            }
            else if (args.Factory == CostItemAssemblyTableCellFactory.GetFactory())
            {
                affectedCostItemAssemblyUIDs = args.GetAffectedBusinessObjects().OfType<CostItemAssemblyTableCell>().Select(x => x.GetTable()?.CostItemAssemblyUID).Where(x => x.HasValue).Select(x => x.Value);
            }
            else if (args.Factory == CostItemSubAssemblyFactory.GetFactory())
            {
                string[] columnNames = new[] {"EmploymentCondition"};

                affectedCostItemAssemblyUIDs = args.GetUpdatedBusinessObjects(columnNames).OfType<ICostItemAssemblyComponent>().Select(x => x.CostItemAssemblyUID);
            }
            else if ( args.Factory == CostItemAssemblyCalculationLinkFactory.GetFactory() )
            {
                // The linked object decides the UID: a cost item gives its own, an employment
                // gives its cost item's, and any other object or a missing cost item gives null,
                // which is dropped.
                affectedCostItemAssemblyUIDs = args.GetAffectedBusinessObjects().OfType<CostItemAssemblyCalculationLink>().Select(x => x.GetLinkedBusinessObject() ).Select( x =>
                                                                                                                                                                  {
                                                                                                                                                                      if ( x is CostItem costItem )
                                                                                                                                                                      {
                                                                                                                                                                          return costItem.CostItemAssemblyUID;
                                                                                                                                                                      }
                                                                                                                                                                      else if( x is Employment employment )
                                                                                                                                                                      {
                                                                                                                                                                          return employment.CostItem?.CostItemAssemblyUID;
                                                                                                                                                                      }

                                                                                                                                                                      return null;
                                                                                                                                                                  } )
                                                    .Where( x => x.HasValue )
                                                    .Select( x => x.Value );
            }

            // Null when the factory matched no branch, and then nothing is queued or processed.
            // Distinct stops the same assembly from being looked up twice.
            List<Guid> costItemGuids = affectedCostItemAssemblyUIDs?.Distinct().ToList();

            if ( costItemGuids != null && costItemGuids.Any() )
            {
                // Holds the assemblies found for the collected UIDs, with unknown UIDs dropped. It
                // is lazy, so the lookups run again for each of the uses below.
                IEnumerable<CostItemAssembly> affectedTableEmployments = costItemGuids.Select( uid => CostItemAssemblyFactory.GetFactory().GetCostItemAssembly( args.Job, uid ) ).Where( x => x != null );

                IEnumerable<CostItemAssembly> parentAssemblies = affectedTableEmployments.SelectMany(affectedAssembly => affectedAssembly.GetUniqueParentCostItemAssembliesRecursively());

                // Employments of these assemblies and their parents, restricted to those with no
                // sub-assembly, get EmploymentDelta.
                IEnumerable<CostItemAssemblyEmployment> parentIncludedEmployments =
                    affectedTableEmployments.Union(parentAssemblies)
                                            .Distinct()
                                            .OrderBy(assembly => assembly.UID)
                                            .SelectMany(assembly => assembly.GetEmployments())
                                            .Where(employment => employment.GetCostItemSubAssembly() == null);

                SetStateChanges(parentIncludedEmployments, StateChanges.EmploymentDelta);

                // Sub-assemblies found in both directions from the affected assemblies, through
                // the two recursive and subordinate lookups.
                IEnumerable<CostItemSubAssembly> subAssembliesHierarchical = affectedTableEmployments.SelectMany(assembly => assembly.GetParentCostItemSubAssembliesRecursively());
                IEnumerable<CostItemSubAssembly> subAssembliesDownstream = affectedTableEmployments.SelectMany(assembly => assembly.GetSubordinateCostItemSubAssemblies());

                // Each sub-assembly's parent employment then gets the 0x6C evaluation flags.
                IEnumerable<CostItemAssemblyEmployment> employments =
                    subAssembliesHierarchical.Union(subAssembliesDownstream)
                                             .Distinct()
                                             .Select(subAssembly => subAssembly.GetParentCostItemAssemblyEmployment());

                SetStateChanges(employments, StateChanges.SubAssemblyInputValues | StateChanges.InputVisibility | StateChanges.CalculationResults | StateChanges.PreviewAndSubAssemblies);

                ProcessStateChanges();
            }
        }

        /// <summary>
        /// Registered on the calculation, input and sub-assembly factories; only EmploymentChildren
        /// is queued, for employments of affected assemblies and their parents.
        /// </summary>
        private void HandleCostItemAssemblyComponentsChangedForEmploymentsRefresh(BusinessObjectsChangedEventArgs args)
        {
            string[] includeIfUpdated = null;
            string[] ignoreIfUpdated = null;

            // Updates that touch only DefaultResultText are ignored for calculations.
            // Sub-assemblies pass an empty include list, and inputs pass neither list.
            if (args.Factory == CostItemAssemblyCalculationFactory.GetFactory())
            {
                ignoreIfUpdated = new[] { "DefaultResultText" };
            }
            else if (args.Factory == CostItemSubAssemblyFactory.GetFactory())
            {
                includeIfUpdated = new string[] { };
            }

            var affectedAssemblies =
                args.GetAffectedBusinessObjects(includeIfUpdated, ignoreIfUpdated)
                    .OfType<ICostItemAssemblyComponent>()
                    .Select(component => component.GetCostItemAssembly())
                    .Distinct()
                    .Where(component => component != null && !component.IsDeleting);

            // Parents get the same null and deleting filter as the affected assemblies.
            var parentAssemblies = affectedAssemblies.SelectMany(affectedAssembly => affectedAssembly.GetUniqueParentCostItemAssembliesRecursively()).Distinct().Where(component => component != null && !component.IsDeleting);

            var affectedEmployments =
                affectedAssemblies.Union(parentAssemblies)
                                  .SelectMany(assembly => assembly.GetEmployments())
                                  .OrderBy(employment => employment.UID);

            SetStateChanges(affectedEmployments, StateChanges.EmploymentChildren);

            ProcessStateChanges();
        }

        /// <summary>
        /// Subscribed to the updated event of employment inputs, not their changed event. A value
        /// edit reaches the parent assembly of the employment's sub-assembly, and every employment
        /// of that parent gets EmploymentChildren.
        /// </summary>
        private void HandleCostItemAssemblyEmploymentInputsUpdatedForEmploymentsRefresh(BusinessObjectsUpdatedEventArgs args)
        {
            string[] columnNames = new[] { "NumericValue", "TableRowUID" };

            var affectedAssemblies =
                args.GetAffectedBusinessObjects(columnNames)
                    .OfType<CostItemAssemblyEmploymentInput>()
                    .Select(component => component.GetCostItemAssemblyEmployment()?.GetCostItemSubAssembly()?.GetParentCostItemAssembly())
                    .Where(assembly => assembly != null)
                    .Distinct();

            var affectedEmployments =
                affectedAssemblies.SelectMany(parentAssembly => parentAssembly.GetEmployments())
                                  .Where(employment => employment != null && !employment.IsDeleting)
                                  .Distinct()
                                  .OrderBy(employment => employment.UID);

            SetStateChanges(affectedEmployments, StateChanges.EmploymentChildren);

            ProcessStateChanges();
        }

        /// <summary>
        /// Enumerating the argument here is what runs the callers' lazy queries. Passing None
        /// returns before enumerating, so no entry ever holds zero flags.
        /// </summary>
        private void SetStateChanges(IEnumerable<ICostItemAssembly> assemblies, StateChanges stateChanges)
        {
            if (stateChanges == StateChanges.None)
            {
                return;
            }

            foreach (ICostItemAssembly assembly in assemblies)
            {
                CachedCostItemAssemblyStateChange stateChange;

                if (mCachedStateChanges.TryGetValue(assembly, out stateChange))
                {
                    stateChange.SetStateChanged(stateChanges);
                }
                else
                {
                    stateChange = new CachedCostItemAssemblyStateChange(assembly, stateChanges);

                    mCachedStateChanges.Add(assembly, stateChange);
                }
            }
        }

        /// <summary>
        /// Filters the snapshot list, not the dictionary, so clearing mCachedStateChanges after the
        /// snapshot does not empty the result. It is lazy and evaluated by the step that consumes
        /// it.
        /// </summary>
        private IEnumerable<ICostItemAssembly> GetCachedStateChanges(StateChanges stateChange, List<CachedCostItemAssemblyStateChange> cachedStateChanges)
        {
            return cachedStateChanges.Where(change => change.IsStateChanged(stateChange)).Select(change => change.Assembly);
        }

        /// <summary>
        /// Events keep queuing while suspended; only the processing is held back.
        /// </summary>
        internal void SuspendProcessing()
        {
            mIsProcessingSuspended = true;
        }

        /// <summary>
        /// Clears the flag unconditionally, then processes whatever queued in the meantime, subject
        /// to the other guards.
        /// </summary>
        internal void ResumeProcessing()
        {
            mIsProcessingSuspended = false;

            ProcessStateChanges();
        }

        /// <summary>
        /// Ignores both arguments; ProcessStateChanges checks again, for this job, whether any
        /// related batch is still open and returns early if one is.
        /// </summary>
        private void HandleBatchOperationFinished(Job job, BusinessObjectFactory factory)
        {
            ProcessStateChanges();
        }

        /// <summary>
        /// Returns without work when already running, suspended, empty, or blocked by a related
        /// batch; queued entries stay for the next trigger.
        /// </summary>
        private void ProcessStateChanges()
        {
            if (mIsProcessingChanges || mIsProcessingSuspended || !mCachedStateChanges.Any() || IsRelatedBatchInProgress())
            {
                return;
            }

            // Set before any step runs, so handlers raised by the steps only queue entries and
            // leave the processing to this loop.
            mIsProcessingChanges = true;

            try
            {
                // The evaluation caches span every pass of the loop and are disposed in finally,
                // even when a step throws.
                CostItemAssemblyTable.InitializeEvaluationCaches();

                do
                {
                    // Takes a UID-sorted snapshot and empties the dictionary. Entries queued by
                    // handlers during the steps then land in the empty dictionary and are picked
                    // up by the next iteration. The loop ends after a pass that queues nothing
                    // new.
                    List<CachedCostItemAssemblyStateChange> cachedStateChanges =
                        mCachedStateChanges.Values.OrderBy(change => change.Assembly.UID).ToList();

                    mCachedStateChanges.Clear();

                    // Refresh CIA Employment children first since their PreviewAssembly may be altered.
                    var employmentChildrenRefresh = GetCachedStateChanges(StateChanges.EmploymentChildren, cachedStateChanges);

                    // OfType keeps only employments, so an assembly entry with this flag is
                    // skipped by this step.
                    CostItemAssemblyEmploymentFactory.GetFactory().RefreshChildren(employmentChildrenRefresh.OfType<CostItemAssemblyEmployment>());

                    //refresh the CostItemAssemblyEmployment total delta against the working totals
                    var employmentDeltaRefresh = GetCachedStateChanges(StateChanges.EmploymentDelta, cachedStateChanges);

                    CostItemAssemblyEmploymentFactory.GetFactory().SetDelta(employmentDeltaRefresh.OfType<CostItemAssemblyEmployment>());

                    var subAssemblyInputValuesToUpdate = GetCachedStateChanges(StateChanges.SubAssemblyInputValues, cachedStateChanges);

                    // Both assemblies and employments flagged with SubAssemblyInputValues go to
                    // the evaluator.
                    CostItemAssemblyExpressionEvaluator.UpdateSubAssemblyInputValues(subAssemblyInputValuesToUpdate);

                    var inputVisibilityToUpdate = GetCachedStateChanges(StateChanges.InputVisibility, cachedStateChanges);

                    CostItemAssemblyExpressionEvaluator.UpdateInputVisibility(inputVisibilityToUpdate);

                    var subAssemblyEmploymentConditionToUpdate = GetCachedStateChanges(StateChanges.SubAssemblyEmploymentCondition, cachedStateChanges);

                    // Only assemblies are passed; employments carrying this flag are dropped by
                    // OfType.
                    CostItemAssemblyExpressionEvaluator.UpdateSubAssemblyEmploymentConditionResult(subAssemblyEmploymentConditionToUpdate.OfType<CostItemAssembly>());

                    var calculationResultsToUpdate = GetCachedStateChanges(StateChanges.CalculationResults, cachedStateChanges);

                    CostItemAssemblyExpressionEvaluator.UpdateCalculationResults(calculationResultsToUpdate);

                    var previewAndSubAssemblyRefresh = GetCachedStateChanges(StateChanges.PreviewAndSubAssemblies, cachedStateChanges);

                    // Last step, after the evaluation steps above have run for this pass; only
                    // employments are refreshed.
                    CostItemAssemblyEmploymentFactory.GetFactory().UpdateCalculationResultsExistingPreviewAndSubAssemblies(previewAndSubAssemblyRefresh.OfType<CostItemAssemblyEmployment>());
                } while (mCachedStateChanges.Any());
            }
            finally
            {
                CostItemAssemblyTable.DisposeEvaluationCaches();
                // Reset in finally so an exception in a step does not leave every later
                // ProcessStateChanges call returning early.
                mIsProcessingChanges = false;
            }
        }
    }
}
