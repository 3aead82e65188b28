/*
 * Builds a JobResponse for the job held by this context by gathering each kind of job data through
 * its factory and converting it to a data object. Each section is gated by the requested entity
 * flags. A section that is switched off or has nothing in it is returned as null rather than as an
 * empty list. The cost breakdown and pay items are built as trees by recursive methods. A shared
 * per-category cost buffer is refilled for each resource employment as leaf cost items are
 * converted. Job must be set before CreateResponse is called, and Dispose clears it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TalvoNix.DataProvider;
using TalvoNix.MiteTec.Service;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.CostItemServices;
using TalvoNix.QuoteServices;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobProgressServices;
using TalvoNix.PayItemServices;


namespace TalvoNix.MiteTec.Service
{
    public class JobContext : ContextBase
    {
        /// <summary>
        /// Scratch buffer with one slot per cost category, allocated once in the constructor and
        /// overwritten by each employment in CreateResourceEmployments.
        /// </summary>
        private readonly double[] mCategoryCosts;
        private Job mJob;

        public JobContext() : base()
        {
            mCategoryCosts = new double[CostCategoryManager.NumberOfCostCategories];
        }

        /// <summary>
        /// Backing store for the job every builder method reads through mJob; it must hold a job
        /// before CreateResponse runs.
        /// </summary>
        public override Job Job
        {
            get { return mJob; }
            set { mJob = value; }
        }







        /// <summary>
        /// Checks the server version first, so nothing is built when the proxy reports a null or
        /// empty version. The initializer then runs its members in written order: for example, the
        /// cost breakdown is built before the pay items, and the account utilization refresh
        /// happens after accounts are read. libraryJob is used only for the job properties; every
        /// other section depends only on mJob and the flags.
        /// </summary>
        public JobResponse CreateResponse(Job libraryJob, EntityFlags entities)
        {

            if (string.IsNullOrEmpty(BusinessObjectFactory.ServerProxy.GetVersion()))
            {
                throw new ArgumentNullException("Server version number is null or empty");
            }

            return new JobResponse
            {
                Code = mJob.Code,
                SaveId = mJob.SaveID,
                JobProperties = mJob.CreateJobData(libraryJob, entities),
                RootCostItem = BuildCbs(entities),
                PayItems = CreatePayItems(entities),
                Fuels = CreateFuels(entities),
                Resources = CreateResources(entities),
                Assemblies = CreateResourceAssemblies(entities),
                UnitsOfMeasure = CreateUnitsOfMeasure(entities),
                Currencies = CreateCurrencies(entities),
                CostCurves = CreateCostCurves(entities),
                Accounts = CreateAccounts(entities),
                AccountUtilizations = CreateAccountUtilizations(entities),
                ProgressItems = CreateProgressItems(entities),
                Quotes = CreateQuotes(entities),
                Changes = CreateChanges(entities),
                UserTags = CreateUserTags(),
                Commitments = CreateCommitments(entities)

            };
        }


        /// <summary>
        /// Unlike the other sections, user tags are not gated by entity flags and are kept in
        /// factory order without sorting; an empty result still becomes null.
        /// </summary>
        private List<UserTagData> CreateUserTags()
        {
            var userTags =
                UserTagFactory.GetFactory().GetBusinessObjects(mJob).OfType<UserTag>().Select(
                    c => c.CreateUserTagData());
            // The projected query is materialized once, so Any and the returned list do not each
            // run the conversion again; the same pattern recurs in the other builders.
            var userTagList = userTags as IList<UserTagData> ?? userTags.ToList();
            if (!userTagList.Any())
            {
                return null;
            }
            return userTagList.ToList();
        }

        /// <summary>
        /// Fuel costs are sorted by their Type before conversion; returns null when the fuel flag
        /// is off or the job has none.
        /// </summary>
        private List<FuelData> CreateFuels(EntityFlags entities)
        {
            if (IsActiveType<FuelData>(entities))
            {
                var fuels =
                    FuelCostFactory.GetFactory().GetBusinessObjects(mJob).OfType<FuelCost>().OrderBy(fc => fc.Type).Select(
                        fc => fc.CreateFuelData(entities));
                var fuelList = fuels as IList<FuelData> ?? fuels.ToList();
                if (!fuelList.Any())
                {
                    return null;
                }
                return fuelList.ToList();
            }
            return null;
        }

        /// <summary>
        /// Units are sorted by Name; the list variable holds units of measure despite its name.
        /// </summary>
        private List<UnitOfMeasureData> CreateUnitsOfMeasure(EntityFlags entities)
        {
            if (IsActiveType<UnitOfMeasureData>(entities))
            {
                var unitsOfMeasure =
                    UnitOfMeasureFactory.GetFactory().GetBusinessObjects(mJob).OfType<UnitConversionServices.UnitOfMeasure
                        >().OrderBy(um => um.Name).Select(um => um.CreateUnitOfMeasureData(entities));
                var durationsList = unitsOfMeasure as IList<UnitOfMeasureData> ?? unitsOfMeasure.ToList();
                if (!durationsList.Any())
                {
                    return null;
                }
                return durationsList.ToList();
            }
            return null;
        }


        /// <summary>
        /// Currencies are sorted by Name, and null stands for both a disabled section and an empty
        /// one.
        /// </summary>
        private List<CurrencyData> CreateCurrencies(EntityFlags entities)
        {
            if (IsActiveType<CurrencyData>(entities))
            {
                var currencies =
                    CurrencyFactory.GetFactory().GetBusinessObjects(mJob).OfType<UnitConversionServices.Currency>().
                        OrderBy(c => c.Name).Select(c => c.CreateCurrencyData(entities));
                var currencyDataList = currencies as IList<CurrencyData> ?? currencies.ToList();
                if (!currencyDataList.Any())
                {
                    return null;
                }
                return currencyDataList.ToList();
            }
            return null;
        }

        /// <summary>
        /// Resources are grouped by ResourceType and then ordered by Code within each type, so two
        /// resources of the same type appear in code order.
        /// </summary>
        private List<ResourceData> CreateResources(EntityFlags entities)
        {
            if (IsActiveType<ResourceData>(entities))
            {
                var resources =
                    ResourceFactory.GetFactory().GetBusinessObjects(mJob).
                        OfType<ResourceServices.Resource>().OrderBy(r => r.ResourceType).ThenBy(
                            r => r.Code).Select(r => r.CreateResourceData(entities));
                var resourceList = resources as IList<ResourceData> ?? resources.ToList();
                if (!resourceList.Any())
                {
                    return null;
                }
                return resourceList.ToList();
            }
            return null;
        }

        /// <summary>
        /// Assemblies are sorted by Code; falling through the Any check and a disabled flag both
        /// end at the single null return.
        /// </summary>
        private List<ResourceAssemblyData> CreateResourceAssemblies(EntityFlags entities)
        {
            if (IsActiveType<ResourceAssemblyData>(entities))
            {
                var assemblies =
                    ResourceAssemblyFactory.GetFactory().GetBusinessObjects(mJob).OfType<ResourceServices.ResourceAssembly
                        >().OrderBy(a => a.Code).Select(a => a.CreateResourceAssemblyData(entities));
                var assemblyList = assemblies as IList<ResourceAssemblyData> ?? assemblies.ToList();
                if (assemblyList.Any())
                {
                    return assemblyList.ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// Named cost curves sorted by Description come first, followed by curves derived from cost
        /// items that use period quantities. The section is null only when both parts are empty.
        /// </summary>
        private List<CostCurveData> CreateCostCurves(EntityFlags entities)
        {
            if (IsActiveType<CostCurveData>(entities))
            {
                var curves =
                    CostCurveFactory.GetFactory().GetBusinessObjects(mJob).OfType<CostCurve>().OrderBy(
                        c => c.Description).Select(c => c.CreateCostCurveData(entities)).Concat(
                            CreatePeriodQuantityCostCurves(entities));
                var curveList = curves as IList<CostCurveData> ?? curves.ToList();
                if (curveList.Any())
                {
                    return curveList.ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// Each cost item maps to the schedule parent it rolls up to when that parent uses period
        /// quantities, otherwise to itself when it does, otherwise to null. For example, leaves A
        /// and B rolled up to parent P with period quantities both map to P, and Distinct collapses
        /// them to one curve. A lone item C with period quantities and no such parent yields its
        /// own curve. The results are ordered by HiddenSort.
        /// </summary>
        private IEnumerable<CostCurveData> CreatePeriodQuantityCostCurves(EntityFlags entities)
        {
            return CostItemFactory.GetFactory().GetBusinessObjects(mJob).OfType<CostItemServices.CostItem>().
                Select(ci =>
                {
                    var parent = ci.GetParentScheduleRolledUpTo();
                    return (parent != null && parent.UsePeriodQuantities) ? parent : (ci.UsePeriodQuantities ? ci : null);
                }).
                Where(ci => ci != null).
                Distinct().OrderBy(ci => ci.HiddenSort).Select(ci => ci.CreateCostCurveData(entities));
        }

        /// <summary>
        /// Commitments are sorted by Code before conversion.
        /// </summary>
        private List<CommitmentData> CreateCommitments(EntityFlags entities)
        {
            if (IsActiveType<CommitmentData>(entities))
            {
                var commitments =
                    CommitmentFactory.GetFactory().GetBusinessObjects(mJob).OfType
                        <QuoteServices.Commitment>().OrderBy(c => c.Code).Select(c => c.CreateCommitmentData(entities));
                var commitmentList = commitments as IList<CommitmentData> ?? commitments.ToList();
                if (!commitmentList.Any())
                {
                    return null;
                }
                return commitmentList.ToList();
            }
            return null;
        }

        private List<ContactData> CreateContacts(EntityFlags entities)
        {
            if (IsActiveType<ContactData>(entities))
            {
                var contacts =
                    ContactFactory.GetFactory().GetBusinessObjects(mJob).OfType<ResourceServices.Contact>()
                        .Where(c => c.IsActive)
                        .OrderBy(c => c.ContactDescriptor).Select(c => c.CreateContactData(entities));
                var contactList = contacts as IList<ContactData> ?? contacts.ToList();
                if (contactList.Any())
                {
                    return contactList.ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// Accounts are sorted by Code; null when the flag is off or there are none.
        /// </summary>
        private List<AccountData> CreateAccounts(EntityFlags entities)
        {
            if (IsActiveType<AccountData>(entities))
            {
                var accounts =
                    AccountFactory.GetFactory().GetBusinessObjects(mJob).OfType<DataFoundationServices.Account>()
                        .OrderBy(a => a.Code).Select(a => a.CreateAccountData(entities));
                var accountList = accounts as IList<AccountData> ?? accounts.ToList();
                if (accountList.Any())
                {
                    return accountList.ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// For a job that is not a bid master, the utilization factory is refreshed for the job
        /// before its objects are read. The read therefore sees refreshed data, and the results are
        /// sorted by Account.
        /// </summary>
        private List<AccountUtilizationData> CreateAccountUtilizations(EntityFlags entities)
        {
            if (IsActiveType<AccountUtilizationData>(entities))
            {
                if (!mJob.IsBidMaster)
                {
                    AccountUtilizationFactory.GetFactory().Refresh(mJob, true);
                }
                var utilizations =
                    AccountUtilizationFactory.GetFactory().GetBusinessObjects(mJob).OfType<CostItemServices.
                        AccountUtilization>().OrderBy(acu => acu.Account).Select(
                            acu => acu.CreateAccountUtilizationData(entities));
                var utilizationList = utilizations as IList<AccountUtilizationData> ?? utilizations.ToList();
                if (utilizationList.Any())
                {
                    return utilizationList.ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// Suspended progress items are excluded, and the rest are ordered by the items' own
        /// comparison, since the key selector returns the item itself.
        /// </summary>
        private List<ProgressItemData> CreateProgressItems(EntityFlags entities)
        {
            if (IsActiveType<ProgressItemData>(entities))
            {
                var progressItems =
                    ProgressItemFactory.GetFactory().GetBusinessObjects(mJob).OfType<JobProgressServices.ProgressItem>()
                        .Where(p => !p.IsSuspended).OrderBy(p => p).Select(p => p.CreateProgressItemData(entities));
                var progressItemList = progressItems as IList<ProgressItemData> ?? progressItems.ToList();
                if (progressItemList.Any())
                {
                    return progressItemList.ToList();
                }
            }
            return null;
        }

        /// <summary>
        /// Changes keep the order GetChanges returns; no sort is applied here.
        /// </summary>
        private List<ChangeData> CreateChanges(EntityFlags entities)
        {
            if (IsActiveType<ChangeData>(entities))
            {
                var changes =
                    PayItemServices.Budget.ChangeFactory.GetFactory().GetChanges(mJob, true).Select(
                        c => c.CreateChangeData(entities));
                var changeList = changes as IList<ChangeData> ?? changes.ToList();
                if (!changeList.Any())
                {
                    return null;
                }
                return changeList.ToList();
            }
            return null;
        }

        /// <summary>
        /// Starts the cost breakdown at the job's root cost item, which is always included because
        /// the filter is applied only to descendants. The filter drops null, non-CBS and
        /// disconnected items and those with PredefinedID 8, 9 or 10. A rejected item's whole
        /// subtree is skipped, because recursion only continues through accepted children.
        /// </summary>
        private CostItemData BuildCbs(EntityFlags entities)
        {
            if (IsActiveType<CostItemData>(entities))
            {
                return CreateCostItem(CostItemFactory.GetFactory().GetRootCostItem(mJob),
                    ci => ci != null && ci.IsCBSItem && !ci.IsDisconnected && ci.PredefinedID != 8 && ci.PredefinedID != 9 && ci.PredefinedID != 10, entities);
            }
            return null;
        }


        /// <summary>
        /// Recursive step for the cost tree, which converts one item and then either its children
        /// or its employments, never both. An item with children gets a child list only if at least
        /// one child passes the filter, so a parent whose children are all filtered out gets
        /// neither children nor employments. A leaf gets resource employments only when the
        /// CurrentEstimate flag is set.
        /// </summary>
        private CostItemData CreateCostItem(CostItemServices.CostItem costItem, Func<CostItemServices.CostItem, bool> filter, EntityFlags entities)
        {
            var costItemData = costItem.CreateCostItemData(entities);
            if (costItem.Children.Count > 0)
            {
                var costItems = CreateChildCostItems(costItemData, costItem, filter, entities);
                var costItemList = costItems as IList<CostItemData> ?? costItems.ToList();
                if (costItemList.Any())
                {
                    costItemData.CostItems = costItemList.ToList();
                }
            }
            else if (entities.IsSet(EntityFlags.CurrentEstimate))
            {
                IEnumerable<ResourceEmploymentData> employments = CreateResourceEmployments(costItem, entities);
                IList<ResourceEmploymentData> employmentList = employments as IList<ResourceEmploymentData> ?? employments.ToList();
                if (employmentList.Any())
                {
                    costItemData.ResourceEmployments = employmentList.ToList();
                }
            }
            return costItemData;
        }


        /// <summary>
        /// Lazily yields converted children that pass the filter. Each yielded child recurses
        /// through CreateCostItem, so the whole subtree is built when the caller materializes the
        /// list.
        /// </summary>
        private IEnumerable<CostItemData> CreateChildCostItems(CostItemData parentData, CostItemServices.CostItem parent, Func<CostItemServices.CostItem, bool> filter, EntityFlags entities)
        {
            foreach (var child in parent.GetChildren(ci => ci != null))
            {
                if (filter(child))
                {
                    yield return CreateCostItem(child, filter, entities);
                }
            }
        }

        /// <summary>
        /// Produces the employment entries of a leaf cost item and yields nothing for a null item
        /// or one with children. An Adjustment entry comes first when the item has adjustment
        /// values. Dependent, business tax, finance and bond items then give one Ad-Hoc entry from
        /// their immediate costs, while all other items give one entry per resource employment. For
        /// example, a bond leaf with adjustments yields exactly two entries: Adjustment, then
        /// Ad-Hoc.
        /// </summary>
        private IEnumerable<ResourceEmploymentData> CreateResourceEmployments(CostItemServices.CostItem costItem, EntityFlags entities)
        {
            if (costItem != null && costItem.Children.Count == 0)
            {
                if (costItem.HasAdjustmentValues)
                {
                    yield return costItem.CreateResourceEmploymentData("Adjustment", costItem.GetAdjustmentAmounts(), entities, false);
                }
                if (costItem is CostItemServices.DependentCostItem || costItem is CostItemServices.BusinessTaxCostItem ||
                    costItem is CostItemServices.FinanceCostItem || costItem is CostItemServices.BondCostItem)
                {
                    yield return costItem.CreateResourceEmploymentData("Ad-Hoc", costItem.GetImmediateCosts(), entities, false);
                }
                else
                {
                    foreach (var employment in costItem.Employments.OfType<CostItemServices.ResourceEmployment>())
                    {
                        // The shared mCategoryCosts array is refilled for this employment and
                        // consumed by the next line within the same iteration, before the next
                        // employment overwrites it.
                        employment.GetEmployedCosts(mCategoryCosts);
                        yield return employment.CreateResourceEmploymentData(mCategoryCosts, entities, true);
                    }
                }
            }
        }

        /// <summary>
        /// Delegates to the IsActiveType extension on Type, so every section decides its inclusion
        /// by the same rule on the data type and flags.
        /// </summary>
        private bool IsActiveType<T>(EntityFlags entities) where T : BusinessObjectData
        {
            return typeof(T).IsActiveType(entities);
        }


        /// <summary>
        /// Only top-level pay items (no parent) are taken here, sorted by HiddenSort, and each is
        /// expanded into its full subtree. The list is null when the flag is off or there are no
        /// top-level items.
        /// </summary>
        private List<PayItemData> CreatePayItems(EntityFlags entities)
        {
            if (IsActiveType<PayItemData>(entities))
            {
                var items = new List<PayItemData>();
                var payItems =
                    PayItemFactory.GetFactory().GetBusinessObjects(mJob).OfType<PayItemServices.PayItem>().Where(
                        pi => pi.Parent == null).
                        OrderBy(piSort => piSort.HiddenSort);
                foreach (PayItemServices.PayItem payItem in payItems)
                {

                    PayItemData payItemData = CreatePayItem(payItem, entities);
                    items.Add(payItemData);
                }
                if (items.Any())
                {
                    return items;
                }
            }
            return null;
        }


        /// <summary>
        /// Recursive step for pay items. A child list is attached only when HasChildren is true and
        /// the expansion actually yields items.
        /// </summary>
        private PayItemData CreatePayItem(PayItemServices.PayItem payItem, EntityFlags entities)
        {
            var payItemData = payItem.CreatePayItemData(entities);
            if (payItem.HasChildren)
            {
                IEnumerable<PayItemData> payItems = CreateChildPayItems(payItemData, payItem, entities);
                IList<PayItemData> payItemList = payItems as IList<PayItemData> ?? payItems.ToList();
                if (payItemList.Any())
                {
                    payItemData.PayItems = payItemList.ToList();
                }
            }
            return payItemData;
        }


        /// <summary>
        /// Children are yielded in ChildPayItems order with no sorting, unlike the top level, and
        /// each recurses into its own children.
        /// </summary>
        private IEnumerable<PayItemData> CreateChildPayItems(PayItemData parentData, PayItemServices.PayItem parent, EntityFlags entities)
        {
            foreach (PayItemServices.PayItem payItem in parent.ChildPayItems)
            {
                yield return CreatePayItem(payItem, entities);
            }
        }

        /// <summary>
        /// Quotes are sorted by Seller before conversion.
        /// </summary>
        private List<QuoteData> CreateQuotes(EntityFlags entities)
        {
            if (IsActiveType<QuoteData>(entities))
            {
                var quotes = QuoteServices.QuoteFactory.GetFactory().GetBusinessObjects(mJob).OfType<QuoteServices.Quote>()
                    .OrderBy(bo => bo.Seller).Select(bo => bo.CreateQuoteData(entities));
                var quoteList = quotes as IList<QuoteData> ?? quotes.ToList();
                if (!quoteList.Any())
                {
                    return null;
                }
                return quoteList.ToList();
            }
            return null;
        }


        /// <summary>
        /// Releases only the job reference; the category buffer stays allocated, and CreateResponse
        /// needs a new Job assigned before it can be used again.
        /// </summary>
        public override void Dispose()
        {
            mJob = null;
        }
    }
}
