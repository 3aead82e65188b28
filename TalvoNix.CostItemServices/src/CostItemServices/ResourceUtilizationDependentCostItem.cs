using System;
using System.Collections.Generic;
using System.Linq;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;

namespace TalvoNix.CostItemServices
{
    /// <summary>
    /// Resource Utilization that depends on the Employment of the parent.
    /// </summary>
    public class ResourceUtilizationDependentCostItem : UtilizationDependentCostItem<Resource>
    {
        private static FastBusinessObjectFieldComparer<BusinessObject> mResourceComparer;

        #region Construction

        /// <summary>
        /// For NHibernate use.
        /// </summary>
        protected internal ResourceUtilizationDependentCostItem() { } // For nHibernate

        /// <summary>
        /// For NHibernate use.
        /// </summary>
        protected internal ResourceUtilizationDependentCostItem(Job job, object[] columnValues, CostItemFactory factory) : base(job, columnValues, factory) { }

        /// <summary>
        /// Creation constructor. This can only get called within the CreateExistingBusinessObject method of the appropriate factory.
        /// </summary>
        protected internal ResourceUtilizationDependentCostItem(Job job, string wbsCode, CostItemFactory factory) : base(job, wbsCode, factory) { }

        #endregion

        /// <summary>
        /// The type of this cost item.
        /// </summary>
        protected override CostItemTypes DependentCostItemType
        {
            get { return CostItemTypes.DependentResourceUtilization; }
        }

        /// <summary>
        /// The predefinded ID of this cost item. For user created cost items this will return PredefinedItemIds.None.
        /// </summary>
        public override PredefinedItemIds PredefinedItemId
        {
            get { return PredefinedItemIds.DependentResourceUtilization; }
        }

        /// <summary>
        /// Indicates if the given resource can be assigned to this cost item.
        /// </summary>
        public override bool IsAssignmentAllowed(BusinessObject bo)
        {
            bool allowed = base.IsAssignmentAllowed(bo);
            // A resource already employed directly on this item is rejected even when the base
            // rules allow it, so the same resource is never counted both as a direct employment
            // and as a dependent one.
            if (allowed && Employments.OfType<ResourceEmployment>().Where(e => e.ResourceUID == bo.UID).Any())
                allowed = false;
            return allowed;
        }

        /// <summary>
        /// Compares resoures by UID.
        /// </summary>
        protected override FastBusinessObjectFieldComparer<BusinessObject> ItemComparer
        {
            get
            {
                // The comparer is built lazily once and shared by every instance, because it
                // depends only on the resource factory and the UID field.
                if (mResourceComparer == null)
                    mResourceComparer = new FastBusinessObjectFieldComparer<BusinessObject>(ResourceFactory.GetFactory(), new string[] { "UID" });
                return mResourceComparer;
            }
        }

        /// <summary>
        /// Create the filters.
        /// </summary>
        protected override void CreateFilters()
        {
            DependentCostItemFilterFactory.GetFactory().CreateDependentCostItemFilter(mJob, this, ResourceFactory.GetFactory());
        }

        /// <summary>
        /// Return a function to calculate total utilization.
        /// </summary>
        protected override Func<double, Resource, double> GetUtilizationValue()
        {
            return delegate(double total, Resource r)
            {
                // Utilization already coming from dependents is subtracted so a dependent item
                // does not count itself. For example a resource with a count of 5, of which 2
                // comes from dependents, adds 3 to the running total.
                return total + r.UtilizationCount.Value - r.UtilizationCountFromDependents.Value;
            };
        }

        /// <summary>
        /// Indicates if the given resource is used by a dependent cost item.
        /// </summary>
        protected override bool GetIsUtilizedByDependent(Resource subjectItem)
        {
            // IsZero is used instead of an exact comparison, so a tiny leftover from
            // floating-point arithmetic does not mark the resource as utilized.
            return !BusinessObject.IsZero(subjectItem.UtilizationCountFromDependents);
        }

        /// <summary>
        /// Returns the utilization of pay item that have resource assigned.
        /// </summary>
        protected override Dictionary<Guid, double> GetUtilizationForPayItems(HashSet<Guid> subjectItemUIDs)
        {
            var dict = new Dictionary<Guid, double>();

            var query = EmploymentFactory.GetFactory().GetBusinessObjects(mJob).OfType<ResourceEmployment>()
                .Where(employment =>
                {
                    if (subjectItemUIDs.Contains(employment.ResourceUID))
                    {
                        var costItem = employment.CostItem;
                        // Employments on other dependent items are skipped so dependents are never
                        // summed into each other. Suspended items and items outside the CBS are
                        // skipped as well, and only detail cost sources count.
                        if (costItem != null && !(costItem is UtilizationDependentCostItemBase) && !costItem.IsSuspended && costItem.IsCBSItem)
                            return costItem.CostSource.IsDetail;
                    }
                    return false;
                });

            // Grouping by the cost item's pay item is possible because the filter above only lets
            // through employments whose cost item is non-null. A pay item with no qualifying
            // employment gets no entry, not a zero.
            foreach (IGrouping<Guid, ResourceEmployment> payItemEmployments in query.GroupBy(employment => employment.CostItem.PayItemUID))
            {
                dict[payItemEmployments.Key] = payItemEmployments.Sum(employment => employment.GetEmployedQuantity(false).StoredValue);
            }
            return dict;
        }
    }
}
