/*
 * Gives a cost item a cost that follows how much of it a set of subject items of type T uses. The
 * subject items sit in one list, kept sorted by ItemComparer and guarded by one lock object, so
 * lookups and removals can use binary search. LoadSubjectItems rebuilds that list from dependence
 * filters or static assignments and then requests a cost recalculation.
 * CalculateSubjectUtilization folds the items into a total utilization with a function from the
 * subclass. GetCostsForPayItems then splits the cost item's total costs among pay items by each
 * one's share of that total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;

namespace TalvoNix.CostItemServices
{
    public abstract class UtilizationDependentCostItem<T> : UtilizationDependentCostItemBase where T : BusinessObject
    {
        #region Fields

        /// <summary>
        /// Every read or write of mSubjectItems takes this lock, including writes from subclasses,
        /// which can reach both fields.
        /// </summary>
        protected object mSubjectItemsLock = new object();
        /// <summary>
        /// Must stay sorted by ItemComparer, because HasSubjectItem, RemoveSubjectItem and
        /// LoadSubjectItems find positions with BinarySearch, which gives undefined results on an
        /// unsorted list.
        /// </summary>
        protected List<BusinessObject> mSubjectItems = new List<BusinessObject>();

        #endregion

        #region Protected

        protected internal UtilizationDependentCostItem()
            : base()
        {

        }

        protected internal UtilizationDependentCostItem(Job job, object[] columnValues, CostItemFactory factory)
            : base(job, columnValues, factory)
        {
        }

        protected internal UtilizationDependentCostItem(Job job, string wbsCode, CostItemFactory factory)
            : base(job, wbsCode, factory)
        {
        }

        protected override void Dispose()
        {
            lock (mSubjectItemsLock)
            {
                // Setting the list to null under the lock means no other member is halfway through
                // using it when it is released.
                mSubjectItems = null;
            }
            base.Dispose();
        }

        #endregion

        #region Abstract

        /// <summary>
        /// Return function to calculate subject item utilization.
        /// </summary>
        /// <returns></returns>
        protected abstract Func<double, T, double> GetUtilizationValue();

        /// <summary>
        /// Function that determines whether a subject item is utilized by its dependents.
        /// </summary>
        /// <param name="subjectItem">The subject item.</param>
        /// <returns></returns>
        protected abstract bool GetIsUtilizedByDependent(T subjectItem);

        /// <summary>
        /// Get utilization for each pay item based on subject item UIDs.
        /// </summary>
        /// <param name="subjectItemUIDs">The subject item UIDs.</param>
        /// <returns></returns>
        protected abstract Dictionary<Guid, double> GetUtilizationForPayItems(HashSet<Guid> subjectItemUIDs);

        #endregion

        #region Overrides

        /// <summary>
        /// Subject items.
        /// </summary>
        public override IEnumerable<BusinessObject> SubjectItems
        {
            get
            {
                lock (mSubjectItemsLock)
                {
                    // OfType is deferred, so on its own this is only a query over the live list,
                    // not a copy.
                    IEnumerable<BusinessObject> items = mSubjectItems.OfType<BusinessObject>();
                    // Off the business-object thread the query is run with ToList while the lock
                    // is held, so the caller gets a snapshot. On that thread the lazy sequence is
                    // returned and is enumerated later, outside the lock.
                    if (!BusinessObjectRequestProcessor.IsBusinessObjectThread)
                    {
                        items = items.ToList();
                    }
                    return items;
                }
            }
        }

        /// <summary>
        /// Determines whether the cost item is dependent on the specified business object.
        /// </summary>
        /// <param name="bo">The business object.</param>
        /// <returns></returns>
        public override bool IsDependentOn(BusinessObject bo)
        {
            return HasSubjectItem(bo);
        }

        /// <summary>
        /// Determines whether the specified subject item is a subject item of the cost item.
        /// </summary>
        /// <param name="subjectItem">The subject item.</param>
        /// <returns></returns>
        public override bool HasSubjectItem(BusinessObject subjectItem)
        {
            // An object that is not a T is answered false without searching the list.
            if (!(subjectItem is T))
            {
                return false;
            }

            lock (mSubjectItemsLock)
            {
                // BinarySearch returns the index when the item is found and a negative bitwise
                // complement when it is not, so any value above -1 means present.
                return mSubjectItems.BinarySearch(subjectItem, ItemComparer) > -1;
            }
        }

        /// <summary>
        /// Removes the subject item.
        /// </summary>
        /// <param name="subjectItem">The subject item.</param>
        public override void RemoveSubjectItem(BusinessObject subjectItem)
        {
            if (subjectItem is T)
            {
                lock (mSubjectItemsLock)
                {
                    // A negative index means the item is absent, and nothing is removed.
                    int index = mSubjectItems.BinarySearch(subjectItem, ItemComparer);
                    if (index > -1)
                    {
                        mSubjectItems.RemoveAt(index);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the subject items.
        /// </summary>
        protected override void LoadSubjectItems(DependentCostItemFilter filter, bool keepExisting)
        {
            IEnumerable<DependentCostItemFilter> filters;
            // A filter passed in limits the load to that one filter; null loads through every
            // filter from GetFilters.
            if (filter != null)
            {
                filters = new DependentCostItemFilter[] { filter };
            }
            else
            {
                filters = GetFilters();
            }

            lock (mSubjectItemsLock)
            {
                // The list is cleared once, before the loop, so items found through every filter
                // build up in it across the passes.
                mSubjectItems.Clear();
            }

            foreach (DependentCostItemFilter fil in filters)
            {
                BusinessObjectFactory factory = JobServices.BusinessObjectManager.Instance.GetFactory(fil.TableName);

                List<BusinessObject> list = new List<BusinessObject>();
                // Items are chosen by evaluating the dependence filter only when filtering is on
                // and the filter has one; otherwise the static assignments are used.
                if (UseFilter && fil.DependenceFilter != null)
                {
                    // With keepExisting, an item that is already assigned stays even if the filter
                    // no longer matches it. A matching unassigned item is newly assigned, and an
                    // item that is not allowed is unassigned.
                    if (keepExisting)
                    {
                        foreach (BusinessObject subjectItem in factory.GetBusinessObjects(mJob).OfType<BusinessObject>())
                        {
                            if (IsAssignmentAllowed(subjectItem))
                            {
                                bool isAssigned = IsAssigned(subjectItem, false);
                                if (isAssigned) // is already assigned, mark canidate to remain assigned
                                {
                                    list.Add(subjectItem);
                                }
                                else if (fil.DependenceFilter.Evaluate(subjectItem)) // else, set candidate to be assigned if filter matches
                                {
                                    list.Add(subjectItem);
                                    SetIsAssigned(subjectItem, true, false);
                                }
                            }
                            else
                            {
                                SetIsAssigned(subjectItem, false, false);
                            }
                        }
                    }
                    else
                    {
                        foreach (BusinessObject subjectItem in factory.GetBusinessObjects(mJob).OfType<BusinessObject>())
                        {
                            // Without keepExisting every item is unassigned first and reassigned
                            // only if it is allowed and matches, so earlier assignments that no
                            // longer match are dropped.
                            SetIsAssigned(subjectItem, false, false);
                            if (IsAssignmentAllowed(subjectItem) && fil.DependenceFilter.Evaluate(subjectItem))
                            {
                                list.Add(subjectItem);
                                SetIsAssigned(subjectItem, true, false);
                            }
                        }
                    }
                }
                else
                {
                    // Only static assignments whose subject item comes from this filter's table
                    // factory are taken.
                    foreach (DependentAssignment assignment in GetDependentAssignments().Where(da => da.IsStatic))
                    {
                        BusinessObject subjectItem = assignment.SubjectItem;
                        if (subjectItem != null && subjectItem.Factory == factory)
                        {
                            list.Add(subjectItem);
                        }
                    }
                }

                // Each pass adds its items to the list, so the items of all filters remain. Items
                // are inserted at their sorted position, keeping the order that binary search needs.
                lock (mSubjectItemsLock)
                {
                    foreach (BusinessObject item in list)
                    {
                        int index = mSubjectItems.BinarySearch(item, ItemComparer);
                        if (index < 0)
                        {
                            // ~index turns BinarySearch's negative result into the insertion
                            // point. Items that are already present are skipped, so the list holds
                            // no duplicates.
                            mSubjectItems.Insert(~index, item);
                        }
                    }
                }
            }

            // Runs once, after all filters have been processed, so the cost is recalculated
            // against the full list.
            RequestRecalcCost();
        }

        /// <summary>
        /// Determines whether [is assignment allowed] [the specified bo].
        /// </summary>
        /// <param name="bo">The bo.</param>
        /// <returns></returns>
        public override bool IsAssignmentAllowed(BusinessObject bo)
        {
            // Adds the type check to the base rule, so only T objects can be assigned.
            return
              base.IsAssignmentAllowed(bo) &&
              bo is T;
        }

        /// <summary>
        /// Calculates the subject item utilization.
        /// </summary>
        protected internal override void CalculateSubjectUtilization()
        {
            lock (mSubjectItemsLock)
            {
                // Aggregate starts at 0.0 and passes the running total and each T to the subclass
                // function. For instance, a function that adds an item value gives 5 for values 2
                // and 3. An empty list gives 0.0.
                mSubjectUtilization = mSubjectItems.OfType<T>().Aggregate(0.0, GetUtilizationValue());
                
                // True as soon as any one subject item is utilized by its dependents.
                HasSubjectUtilizationFromDependents = mSubjectItems.OfType<T>().Any(x => GetIsUtilizedByDependent(x));
            }
        }

        public override Dictionary<Guid, double[]> GetCostsForPayItems(bool isBilling)
        {
            HashSet<Guid> subjectItemUIDs;
            lock (mSubjectItemsLock)
            {
                // Only the UIDs are copied under the lock; the per-pay-item work that follows runs
                // without holding it.
                subjectItemUIDs = new HashSet<Guid>(mSubjectItems.OfType<BusinessObject>().Select(bo => bo.UID));
            }

            Dictionary<Guid, double[]> retVal = new Dictionary<Guid, double[]>();

            foreach (KeyValuePair<Guid, double> pair in GetUtilizationForPayItems(subjectItemUIDs))
            {
                double[] costs = null;
                // The share is pay-item utilization over total utilization, and 0.0 when the total
                // is missing or zero. For example, 25 out of 100 gives 0.25.
                double ratio = (mSubjectUtilization.HasValue && mSubjectUtilization.Value != 0.0) ? pair.Value / mSubjectUtilization.Value : 0.0;
                // A share of exactly 1.0 takes the total costs with true as the argument, instead
                // of scaling the totals fetched with false.
                if (ratio == 1.0)
                {
                    costs = isBilling ? GetTotalCostsBilling(true) : GetTotalCosts(true);
                }
                else if (ratio != 0.0)
                {
                    // create new
                    costs = CostCategoryManager.CreateCostsArray();
                    double[] current = isBilling ? GetTotalCostsBilling(false) : GetTotalCosts(false);
                    for (int i = 0; i < current.Length; i++)
                    {
                        // Each cost category is scaled by the share. With a share of 0.25, a
                        // category total of 400 becomes 100.
                        costs[i] = ratio * current[i];
                    }
                }

                // A zero share leaves costs null, so that pay item is left out of the result.
                if (costs != null)
                {
                    retVal[pair.Key] = costs;
                }
            }
            return retVal;
        }

        #endregion
    }
}
