/*
 * Stores a competitor's unit price for one pay item, as one row per pair of pay item and
 * competitor, and keeps each competitor's calculated bid amount in step with those rows. The
 * singleton factory creates and looks up rows by the pair of UIDs. After a job loads, it
 * subscribes to deletions of pay items and competitors, removes rows that point at deleted
 * records, and recalculates the bids; on job closing it unsubscribes. A bid is the sum, over
 * non-suspended pay items, of the total price at the competitor's position in the competitor list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;

namespace TalvoNix.PayItemServices
{
    public class CompetitorPayItem : BusinessObject
    {
        protected internal CompetitorPayItem()
        {
        }

        /// <summary>
        /// Ties the new row to both parents by copying their UIDs; the unit price is not set here.
        /// </summary>
        protected internal CompetitorPayItem(Job job, PayItem payItem, Competitor competitor, CompetitorPayItemFactory factory)
            : base(job, factory)
        {
            SetColumnValueDirect(nameof(PayItemUID), payItem.UID);
            SetColumnValueDirect(nameof(CompetitorUID), competitor.UID);
        }

        protected internal CompetitorPayItem(Job job, object[] columnValues, CompetitorPayItemFactory factory)
            : base(job, columnValues, factory)
        {
        }

        /// <summary>
        /// Not nullable and marked as owner, linking each row to its record in PayItemFactory.
        /// </summary>
        [DatabaseColumn("PayItemUID", SqlDbType.UniqueIdentifier, 16, IsNullAllowed = false, FactoryName = "TalvoNix.PayItemServices.PayItemFactory", IsOwner = true)]
        public Guid PayItemUID
        {
            get { return GetColumnGuid("PayItemUID"); }
            set { SetSafeDbGuidDirect("PayItemUID", value); }
        }

        [DatabaseColumn("CompetitorUID", SqlDbType.UniqueIdentifier, 16, IsNullAllowed = false, FactoryName = "TalvoNix.ResourceServices.CompetitorFactory")]
        public Guid CompetitorUID
        {
            get { return GetColumnGuid("CompetitorUID"); }
            set { SetSafeDbGuidDirect("CompetitorUID", value); }
        }

        /// <summary>
        /// Stored as an 8-byte float and shown as currency with four decimals. As a unit value, it
        /// depends on the unit of measure and currency in view.
        /// </summary>
        [DatabaseColumn("UnitPrice", SqlDbType.Float, 8, DecimalPrecision = UserInterface.DecimalPrecision.Four, FieldFormat = UserInterface.FieldFormat.Currency)]
        [ViewDependentColumn("UnitPrice", ViewDependency.UnitOfMeasure | ViewDependency.Currency, IsUnitValue = true)]
        public UnitQuantity UnitPrice
        {
            get { return GetColumnUnitQuantity("UnitPrice"); }
            set { SetColumnValueDirect("UnitPrice", value); }
        }
    }

    public class CompetitorPayItemFactory : BusinessObjectFactory
    {
        private static readonly CompetitorPayItemFactory mInstance = new CompetitorPayItemFactory();

        public static void Initialize()
        {
            mInstance.Init(new CompetitorPayItem(), "CompetitorPayItems");
        }

        public override Type GetRegisterDialogType()
        {
            return typeof(JobServices.GUI.StandardRegisterDialog);
        }

        private CompetitorPayItemFactory()
        {
        }

        public static CompetitorPayItemFactory GetFactory()
        {
            return mInstance;
        }

        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            return null;
        }

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            return new CompetitorPayItem(job, columnValues, this);
        }

        public CompetitorPayItem CreateCompetitorPayItem(Job job, PayItem payItem, Competitor competitor)
        {
            return (CompetitorPayItem)CreateBusinessObject(job, new CreateCommand(job, payItem, competitor), new GetCommand(payItem, competitor));
        }

        public CompetitorPayItem GetCompetitorPayItem(Job job, PayItem payItem, Competitor competitor)
        {
            return (CompetitorPayItem)GetBusinessObject(job, new GetCommand(payItem, competitor));
        }

        public CompetitorPayItem GetCompetitorPayItem(Job job, Guid UID)
        {
            return (CompetitorPayItem)GetBusinessObject(job, UID);
        }

        public System.Collections.ArrayList GetCompetitorPayItems(Job job)
        {
            return GetBusinessObjects(job);
        }

        /// <summary>
        /// Deletes every row whose columnName column holds the UID of a deleted record, all inside
        /// one BatchHelper. A batch operation is begun only for deleted records that have matching
        /// rows. While deleting, it collects the UIDs of the affected competitors. Bids are
        /// recalculated only when pay items were deleted; when competitors were deleted, the
        /// collected UIDs are those of the deleted competitors.
        /// </summary>
        private void DeleteCompetitorPayItem(Job job, string columnName, System.Collections.ArrayList deletedArgs)
        {
            var competitorsOfDeletedItems = new HashSet<Guid>();

            using (BatchHelper helper = new BatchHelper(job, true, this))
            {
                foreach (BusinessObjectDeletedEventArgs arg in deletedArgs)
                {
                    var competitorPayItems = GetBusinessObjects(job, columnName, arg.UID).OfType<CompetitorPayItem>().ToList();
                    if (competitorPayItems.Any())
                    {
                        helper.BeginBatchOperation();
                        foreach (var payIitem in competitorPayItems)
                        {
                            competitorsOfDeletedItems.Add(payIitem.CompetitorUID);
                            payIitem.Delete(this, true);
                        }
                    }
                }

                if (columnName == nameof(CompetitorPayItem.PayItemUID))
                {
                    // Sorting by Guid gives a fixed recalculation order regardless of hash-set
                    // order.
                    RecalcBidAmount(job, competitorsOfDeletedItems.OrderBy(x => x).ToList());
                }
            }
        }

        /// <summary>
        /// Recalculates bids only for competitors that have at least one row; competitors with no
        /// rows are not touched here.
        /// </summary>
        public void RecalcBidAmount(Job job)
        {
            var competitors = new HashSet<Guid>(GetBusinessObjects(job).OfType<CompetitorPayItem>().Select(x => x.CompetitorUID).Distinct());
            RecalcBidAmount(job, competitors.OrderBy(x => x).ToList());
        }

        private void RecalcBidAmount(Job job, List<Guid> competitors)
        {
            // Each competitor is fetched and updated inside one BatchHelper on the competitor
            // factory.
            using (new BatchHelper(job, CompetitorFactory.GetFactory()))
            {
                foreach (var competitorUID in competitors)
                {
                    // The competitor's position in the competitor list is the index passed to each
                    // pay item's total-price lookup. For the list [A, B, C], competitor B gets 1,
                    // and a UID not in the list gives -1.
                    int index = GetCompetitorColumnIndex(job, competitorUID);
                    CalculateBidAmount(job, index, competitorUID);
                }
            }
        }

        public void CalculateBidAmount(Job job, int index, Guid competitorUID)
        {
            var competitorFactory = CompetitorFactory.GetFactory();
            var competitor = competitorFactory.GetCompetitor(job, competitorUID);

            // Sums GetCompetitorPayItemTotalPrice(index) over pay items that are not suspended.
            // For example, totals of 100 and 250 on two active items and 80 on a suspended one
            // give a bid of 350.
            competitor.CalculatedBidAmount = PayItemFactory.GetFactory().GetPayItems(job, true).OfType<PayItem>().Where(payItem => !payItem.IsSuspended).Sum(x => x.GetCompetitorPayItemTotalPrice(index));
        }

        private int GetCompetitorColumnIndex(Job job, Guid competitorUID)
        {
            var al = ((BusinessObjectFactory)CompetitorFactory.GetFactory()).GetBusinessObjects(job);
            for (int i = 0; i < al.Count; i++)
            {
                if (competitorUID == ((Competitor)al[i]).UID)
                    return i;
            }

            return -1;
        }

        private void HandlePayItemsDeleted(BusinessObjectsDeletedEventArgs arg)
        {
            DeleteCompetitorPayItem(arg.Job, nameof(CompetitorPayItem.PayItemUID), arg.DeletedArgsList);
        }

        private void HandleCompetitorsDeleted(BusinessObjectsDeletedEventArgs arg)
        {
            DeleteCompetitorPayItem(arg.Job, nameof(CompetitorPayItem.CompetitorUID), arg.DeletedArgsList);
        }

        /// <summary>
        /// Handlers are registered before the initial recalculation, and HandleJobClosing removes
        /// the same two handlers.
        /// </summary>
        public override void PostJobLoaded(Job job)
        {
            PayItemFactory.GetFactory().AddBusinessObjectsDeletedEventHandler(job, HandlePayItemsDeleted);
            CompetitorFactory.GetFactory().AddBusinessObjectsDeletedEventHandler(job, HandleCompetitorsDeleted);
            RecalcBidAmount(job);
            base.PostJobLoaded(job);
        }

        public override void HandleJobClosing(Job job)
        {
            PayItemFactory.GetFactory().RemoveBusinessObjectsDeletedEventHandler(job, HandlePayItemsDeleted);
            CompetitorFactory.GetFactory().RemoveBusinessObjectsDeletedEventHandler(job, HandleCompetitorsDeleted);
            base.HandleJobClosing(job);
        }

        /// <summary>
        /// Captures the job and both parents so that NewBusinessObject can build a row tied to
        /// them.
        /// </summary>
        protected class CreateCommand : CreateBusinessObjectCommand
        {
            private Job mJob;
            private Competitor mCompetitor;
            private PayItem mPayItem;

            public CreateCommand(Job job, PayItem payItem, Competitor competitor)
            {
                mJob = job;
                mPayItem = payItem;
                mCompetitor = competitor;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new CompetitorPayItem(mJob, mPayItem, mCompetitor, (CompetitorPayItemFactory)factory);
            }
        }

        /// <summary>
        /// Matches a row on the pair of PayItemUID and CompetitorUID. It is used both for direct
        /// lookup and when creating through CreateCompetitorPayItem.
        /// </summary>
        protected class GetCommand : GetBusinessObjectCommand
        {
            public GetCommand(PayItem payItem,Competitor competitor)
            {
                mColumnValues["PayItemUID"] = payItem.UID;
                mColumnValues["CompetitorUID"] = competitor.UID;
            }
        }
    }
}
