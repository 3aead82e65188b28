/*
 * Creates, looks up, updates and removes assembly employments for a job through one singleton
 * factory. Creation first rejects placements that would make an assembly contain itself and
 * reports the conflict to the user when interaction is allowed. Link breaking is queued as request
 * work: it first disconnects the employed cost items and then deletes the employments. The bulk
 * helpers wrap per-employment calls in BatchHelper scopes over the factories they touch. The
 * result update orders employments so that children come before the assemblies that contain them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.Parametric {
    public class CostItemAssemblyEmploymentFactory : BusinessObjectFactory {
        private static readonly CostItemAssemblyEmploymentFactory mInstance = new CostItemAssemblyEmploymentFactory();

        /// <summary>
        /// Holds the placement arguments until the base factory asks for the new object.
        /// </summary>
        protected class CreateCommand : CreateBusinessObjectCommand {
            private readonly Job mJob;
            private readonly CostItemAssembly mAssembly;
            private CostItem mParentOrSibling;
            private bool mInsertBefore;

            public CreateCommand(Job job, CostItemAssembly assembly, CostItem parentOrSibling, bool insertBefore) {
                mJob = job;
                mAssembly = assembly;
                mParentOrSibling = parentOrSibling;
                mInsertBefore = insertBefore;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory) {
                return new CostItemAssemblyEmployment(mJob, (CostItemAssemblyEmploymentFactory)factory,
                    mAssembly, mParentOrSibling, mInsertBefore);
            }

            /// <summary>
            /// Every call makes a new employment; no GetCommand is passed on creation, so no
            /// existing row is matched.
            /// </summary>
            public override bool IsAlwaysCreateNew => true;
        }

        public static void Initialize() {
            mInstance.Init(new CostItemAssemblyEmployment(), "CostItemAssemblyEmployments");
        }

        private CostItemAssemblyEmploymentFactory() {
            // Set once at construction, so it applies to every delete through this singleton.
            ShowDeleteProgress = false;
        }

        public static CostItemAssemblyEmploymentFactory GetFactory() => mInstance;

        /// <summary>
        /// Queues the work by method name; BreakEmploymentLinksWork takes (Job, ArrayList, bool),
        /// matching the arguments passed here.
        /// </summary>
        internal void RequestBreakEmploymentLinks(Job job, CostItemAssemblyEmployment[] employments,
                bool setRootCostItemsToSuperiorQuantityDriver) {
            BusinessObjectRequestManager.RequestWork(new [] { job }, this, nameof(BreakEmploymentLinksWork),
                "Break Cost Item Assembly Link", job, new ArrayList(employments), setRootCostItemsToSuperiorQuantityDriver);
        }

        private void BreakEmploymentLinksWork(Job job, ArrayList employments, bool setRootCostItemsToSuperiorQuantityDriver) {
            // Batches the disconnects against the employment factory while each employment still
            // exists.
            using (new BatchHelper(job, EmploymentFactory.GetFactory())) {
                foreach (CostItemAssemblyEmployment employment in employments) {
                    employment.DisconnectEmployedCostItems(setRootCostItemsToSuperiorQuantityDriver);
                }
            }

            // Deletion happens after the batch closes, so employments are removed only once their
            // cost items have been disconnected.
            DeleteBusinessObjects(job, employments);
        }

        protected override BusinessObject CreateDefaultBusinessObject(Job job) {
            return null;
        }

        /// <summary>
        /// Returns null without creating anything when validation finds a circular reference.
        /// </summary>
        public CostItemAssemblyEmployment CreateCostItemAssemblyEmployment(Job job,
                CostItemAssembly costItemAssembly, CostItem parentOrSibling, bool insertBefore) =>
            ValidateCircularReferences(costItemAssembly, parentOrSibling) ? (CostItemAssemblyEmployment)
            CreateBusinessObject(job, new CreateCommand(job, costItemAssembly, parentOrSibling, insertBefore), null) : null;

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues) {
            return new CostItemAssemblyEmployment(job, columnValues, this);
        }

        public CostItemAssemblyEmployment GetCostItemAssemblyEmployment(Job job, Guid UID) {
            return (CostItemAssemblyEmployment)GetBusinessObject(job, UID);
        }

        public IEnumerable<CostItemAssemblyEmployment> GetCostItemAssemblyEmployments(Job job) =>
            GetBusinessObjects(job).OfType<CostItemAssemblyEmployment>();

        public IEnumerable<CostItemAssemblyEmployment> GetCostItemAssemblyEmployments(Job job,
            CostItemAssembly assembly) =>
                GetBusinessObjects(job, "CostItemAssemblyUID", assembly.UID).OfType<CostItemAssemblyEmployment>();

        internal static bool ValidateCircularReferences(CostItemAssembly costItemAssembly, CostItem parentOrSibling) {
            CostItemAssembly parentAssembly = null;
            // Only a parent or sibling that belongs to an assembly gives a containing assembly;
            // otherwise parentAssembly stays null and the check passes.
            if (parentOrSibling != null && parentOrSibling.IsCostItemAssemblyComponent) {
                parentAssembly = parentOrSibling.GetCostItemAssembly();
            }
            return ValidateCircularReferences(costItemAssembly, parentAssembly);
        }

        internal static bool ValidateCircularReferences(CostItemAssembly childAssembly, CostItemAssembly parentAssembly) {
            var hasCircularReference = false;
            
            if (parentAssembly != null) {
                // Placing an assembly inside itself is the direct case.
                hasCircularReference = parentAssembly == childAssembly;

                if (!hasCircularReference) {
                    // Otherwise flags a cycle when any of the child's sorted sub-assembly
                    // relationships points to the parent as its subordinate assembly.
                    hasCircularReference = ((ICostItemAssembly)childAssembly).GetSortedCostItemSubAssemblyRelationships(out _).Any(relationship =>
                        relationship.GetCostItemSubAssembly().SubordinateCostItemAssemblyUID == parentAssembly.UID);
                }

                // The message is shown only when user interaction is allowed, but the result is
                // returned either way.
                if (hasCircularReference && UIHelper.IsUserInteractionAllowed) {
                    var message = string.Format(UIContent.CostItemAssemblyEmploymentErrorSubAssemblyCircularReference,
                        UIContent.ReadableNameCostItemAssembly);
                    ErrorHandler.Instance.ShowError(message);
                }
            }

            return !hasCircularReference;
        }

        internal void RefreshChildren(IEnumerable<CostItemAssemblyEmployment> employments) {
            if (!employments.Any()) {
                return;
            }

            // The job is taken from the first employment, so all employments are expected to
            // belong to that job; the batch spans every factory that a refresh can touch.
            using (new BatchHelper(employments.First().JobAttachedTo, GetFactory(),
                    CostItemSubAssemblyRelationshipFactory.GetFactory(),
                    CostItemAssemblyEmploymentInputFactory.GetFactory(),
                    CostItemAssemblyEmploymentCalculationFactory.GetFactory())) {
                foreach (var employment in employments) {
                    employment.RefreshChildren();
                }
            }
        }

        internal void SetDelta(IEnumerable<CostItemAssemblyEmployment> employments) {
            if (!employments.Any()) {
                return;
            }

            // Same job rule as RefreshChildren; the sub-assembly relationship factory is not part
            // of this batch.
            using (new BatchHelper(employments.First().JobAttachedTo, GetFactory(),
                    CostItemAssemblyEmploymentInputFactory.GetFactory(),
                    CostItemAssemblyEmploymentCalculationFactory.GetFactory())) {
                foreach (var employment in employments) {
                    employment.IsDelta = true;
                }
            }
        }

        internal void UpdateCalculationResultsExistingPreviewAndSubAssemblies(IEnumerable<CostItemAssemblyEmployment> employments) {
            if (!employments.Any()) {
                return;
            }

            // Sorting comes first so the pending position update and the per-employment updates
            // see children before parents.
            var sortedEmployments = SortCostItemAssemblyEmploymentsForUpdate(employments);

            // Runs once for the job before any employment is updated.
            CostItemSubAssemblyFactory.GetFactory().UpdatePendingSubAssemblyPositionReferences(
                sortedEmployments.First().JobAttachedTo);

            foreach (var employment in sortedEmployments) {
                employment?.UpdateCalculationResultsExistingPreviewAndSubAssemblies();
            }
        }

        private List<CostItemAssemblyEmployment> SortCostItemAssemblyEmploymentsForUpdate(
            IEnumerable<CostItemAssemblyEmployment> employments) {
            // Hidden sort is the base order; the reordering below then moves only those entries
            // that must follow a child.
            var sortedEmployments = employments.OrderBy(employment => employment.GetHiddenSort()).ToList();
            SortParentsAfterChildren(sortedEmployments);
            return sortedEmployments;
        }

        /// <summary>
        /// Example: [A, B, C] where A contains C. At i=0, j scans 2 down and finds C, whose parents
        /// include A. RemoveAt(0) gives [B, C] and Insert(2, A) gives [B, C, A].
        /// </summary>
        private void SortParentsAfterChildren(List<CostItemAssemblyEmployment> sortedEmployments) {
            // Maps each distinct assembly to the set of all assemblies above it, computed once so
            // the inner loop does only set lookups.
            var parentAssemblies = sortedEmployments
                .Select(x => x.GetCostItemAssembly())
                .Where(x => x != null)
                .Distinct()
                .ToDictionary(
                    x => x,
                    x => new HashSet<CostItemAssembly>(x.GetUniqueParentCostItemAssembliesRecursively()));

            for (var i = 0; i < sortedEmployments.Count; i++) {
                var employment = sortedEmployments[i];
                var assembly = employment.GetCostItemAssembly();

                // Scans from the end, so the furthest child found moves the entry past all of its
                // children at once.
                for (var j = sortedEmployments.Count - 1; j > i; j--) {
                    var candidateParentEmploymentAssembly = sortedEmployments[j].GetCostItemAssembly();
                    // Skips a candidate whose assembly is null or whose ancestors do not include
                    // this entry's assembly.
                    if (candidateParentEmploymentAssembly == null || !parentAssemblies[candidateParentEmploymentAssembly].Contains(assembly)) {
                        continue;
                    }

                    sortedEmployments.RemoveAt(i);
                    sortedEmployments.Insert(j, employment);
                    // A different employment now sits at index i, so i is stepped back to examine
                    // that entry too.
                    i--;
                    break;
                }
            }
        }
    }
}
