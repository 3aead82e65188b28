/*
 * Provides the single factory that creates, finds, copies and moves quote group tags for each job.
 * It also keeps their computed award status in step with the quote cost and resource items. After
 * a job loads, PostJobLoaded computes the award status of every tag and subscribes
 * HandleQuoteItemsChanged to both item factories for that job; HandleJobClosing removes those
 * subscriptions. The handler turns each batch of item changes into a deduplicated list of affected
 * tags and hands it to CalculateQuoteGroupTagsAwardStatus, which recalculates them inside one
 * batch. Initialize must run before the factory is used, because it registers the prototype tag
 * and the table name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TalvoNix.JobServices.GUI;

namespace TalvoNix.JobServices
{
    public class QuoteGroupTagFactory : BusinessObjectFactory, IMergeableFactory
    {
        /// <summary>
        /// Looked up lazily in PostJobLoaded and shared by all jobs, so HandleJobClosing
        /// unsubscribes from the same instances that were subscribed.
        /// </summary>
        private BusinessObjectFactory mQuoteCostItemFactory;
        private BusinessObjectFactory mQuoteResourceItemFactory;
        /// <summary>
        /// The only instance; the constructor is private and callers reach it through GetFactory.
        /// </summary>
        private static readonly QuoteGroupTagFactory mInstance = new QuoteGroupTagFactory();

        public static void Initialize()
        {
            // Registers a blank tag, built with the parameterless constructor, as the prototype,
            // under the QuoteGroupTags table name.
            mInstance.Init(new QuoteGroupTag(), "QuoteGroupTags");
        }

        private QuoteGroupTagFactory()
        {
        }

        public static QuoteGroupTagFactory GetFactory()
        {
            return mInstance;
        }

        #region BusinessObjectFactory Overrides
        public override Type GetRegisterDialogType()
        {
            return typeof(QuoteGroupTagRegisterDialog);
        }

        public override bool IsDataCopiedToNewJobs
        {
            // True unless this factory also implements IStaticFactory.
            get { return !(this is IStaticFactory); }
        }

        public override bool IsAccessControlAllowed
        {
            get { return false; }
        }

        protected override BusinessObject CreateDefaultBusinessObject(Job job)
        {
            // A default tag goes through the same create path as any other tag, with an empty
            // description.
            return CreateQuoteGroupTag(job, string.Empty);
        }

        public QuoteGroupTag CreateQuoteGroupTag(Job job, string description)
        {
            // The create command builds the new tag object, and the get command carries the
            // Description value alongside it into the base factory's create path.
            return (QuoteGroupTag)CreateBusinessObject(job,
                new CreateCommand(job,
                    description),
                new GetCommand(description));
        }


        public QuoteGroupTag GetQuoteGroupTag(Job job, string description)
        {
            // Searches by the unique Description column of the given job and casts the base result
            // to a tag.
            return (QuoteGroupTag)GetBusinessObject(job, "Description", description);
        }


        public QuoteGroupTag GetQuoteGroupTag(Job job, Guid UID)
        {
            return (QuoteGroupTag)GetBusinessObject(job, UID);
        }

        /// <summary>
        /// Holds the job and description until the base factory calls NewBusinessObject and
        /// supplies the factory instance.
        /// </summary>
        private class CreateCommand : CreateBusinessObjectCommand
        {
            private Job mJob;
            private string mDescription;

            public CreateCommand(Job job, string description)
            {
                mJob = job;
                mDescription = description;
            }

            protected Job GetJob()
            {
                return mJob;
            }

            protected string GetDescription()
            {
                return mDescription;
            }

            public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
            {
                return new QuoteGroupTag(GetJob(), GetDescription(), (QuoteGroupTagFactory)factory);
            }
        }

        private class GetCommand : GetBusinessObjectCommand
        {
            public GetCommand(string description)
            {
                // Description is filled in only if the inherited column-value table already has
                // that key; otherwise the command is left as it was built.
                if (mColumnValues.Contains("Description"))
                {
                    mColumnValues["Description"] = description;
                }
            }

            public GetCommand(string Description, string AwardStatus, string Review)
            {
                if (mColumnValues.Contains("Description"))
                {
                    mColumnValues["Description"] = Description;
                }
                if (mColumnValues.Contains("AwardStatus"))
                {
                    mColumnValues["AwardStatus"] = AwardStatus;
                }
                if (mColumnValues.Contains("Review"))
                {
                    mColumnValues["Review"] = Review;
                }
            }
        }

        protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
        {
            // Wraps a row of stored column values in a tag owned by this factory.
            return new QuoteGroupTag(job, columnValues, this);
        }

        /// <summary>
        /// A tag dragged within its own job is copied, and a tag dragged from another job is moved.
        /// Scope items follow the scope item factory's own rules, and any other source gets None.
        /// </summary>
        public override InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
        {
            InsertActionFlags result = InsertActionFlags.None;
            if (source is QuoteGroupTag)
            {
                if (((QuoteGroupTag)source).JobAttachedTo == job) // dragging within the same Job
                {
                    result = InsertActionFlags.Copy;
                }
                else
                {
                    result = InsertActionFlags.Move;
                }
            }
            else if (source is QuoteGroupScopeItem)
            {
                result = QuoteGroupScopeItemFactory.GetFactory().GetAllowedInsertAction(job, source, dest);
            }

            return result;
        }

        protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects,
            InsertActionFlags action, Hashtable userResponses)
        {
            // Each tag is cloned into the target job, passing true for the move flag when the
            // action includes Move. Each scope item is handed to the scope item factory one at a
            // time with the same parents. Null results are dropped, and the list holds only the
            // new objects.
            object obj = null;

            ArrayList list = new ArrayList();

            BeginBatchOperation(job);
            foreach (object item in objects)
            {
                if (item is QuoteGroupTag)
                {
                    obj = ((QuoteGroupTag)item).CloneTo(job, (action & InsertActionFlags.Move) > 0);
                    if (obj != null)
                    {
                        list.Add(obj);
                    }
                }
                else if (item is QuoteGroupScopeItem)
                {
                    ArrayList arg = new ArrayList();
                    arg.Add(item);

                    ArrayList args = QuoteGroupScopeItemFactory.GetFactory().InsertBusinessObjects(
                        job, parentObjects, arg, action, false);

                    if (args != null)
                    {
                        list.AddRange(args);
                    }
                }
            }
            EndBatchOperation(job);

            return list;
        }

        /// <summary>
        /// Refreshes the utilization flag of the tag an item left and of the tag it joined. The new
        /// tag is skipped when both job and UID are unchanged, so it is not notified twice.
        /// Example: an item moved from tag A to tag B in one job refreshes A and B, while an item
        /// saved again under A refreshes A once. A null job or empty UID skips that side.
        /// </summary>
        public void UpdateUtilization(BusinessObjectFactory childFactory, Job oldJob, Guid oldQuoteGroupUid, Job newJob, Guid newQuoteGroupUid)
        {
            if (oldJob != null && oldQuoteGroupUid != Guid.Empty)
            {
                QuoteGroupTag oldQuoteGroupTag = GetQuoteGroupTag(oldJob, oldQuoteGroupUid);
                if (oldQuoteGroupTag != null)
                {
                    oldQuoteGroupTag.OnUtilizationUpdated(childFactory);
                }
            }

            if (newJob != null && newQuoteGroupUid != Guid.Empty)
            {
                if (newJob != oldJob || newQuoteGroupUid != oldQuoteGroupUid)
                {
                    QuoteGroupTag newQuoteGroupTag = GetQuoteGroupTag(newJob, newQuoteGroupUid);
                    if (newQuoteGroupTag != null)
                    {
                        newQuoteGroupTag.OnUtilizationUpdated(childFactory);
                    }
                }
            }
        }

        #region Update QuoteGroupTags with the Quote Award States....

        private void HandleQuoteItemsChanged(BusinessObjectsChangedEventArgs arg)
        {
            // Collects each affected tag once, because Contains is checked before every Add, so a
            // tag touched by many events is recalculated only once per batch.
            List<QuoteGroupTag> potentiallyUpdatedQuotes = new List<QuoteGroupTag>();

            // NOTE - IN THIS EVENT...  SOME EVENTS CAN BE PROCESSED REPEATEDLY.. DUPLICATE. DEDUP AS NECESSARY
            foreach (BusinessObjectUpdatedEventArgs nextEvent in arg.UpdatedArgsList)
            {
                // A QuoteGroupUID change affects both the tag the item left and the tag it joined;
                // null or empty UIDs on either side are skipped.
                if (nextEvent.IsChanged("QuoteGroupUID"))
                {
                    object oldValue = nextEvent.GetOldValue("QuoteGroupUID");

                    if (oldValue != null)
                    {
                        Guid oldQuoteGroupUid = (Guid)oldValue;
                        if (oldQuoteGroupUid != Guid.Empty)
                        {
                            QuoteGroupTag quoteGroupTag = GetQuoteGroupTag(arg.Job, oldQuoteGroupUid);
                            if (quoteGroupTag != null && !potentiallyUpdatedQuotes.Contains(quoteGroupTag))
                            {
                                potentiallyUpdatedQuotes.Add(quoteGroupTag);
                            }
                        }
                    }

                    object newValue = nextEvent.GetNewValue("QuoteGroupUID");

                    if (newValue != null)
                    {
                        Guid newQuoteGroupUid = (Guid)newValue;
                        if (newQuoteGroupUid != Guid.Empty)
                        {
                            QuoteGroupTag quoteGroupTag = GetQuoteGroupTag(arg.Job, newQuoteGroupUid);
                            if (quoteGroupTag != null && !potentiallyUpdatedQuotes.Contains(quoteGroupTag))
                            {
                                potentiallyUpdatedQuotes.Add(quoteGroupTag);
                            }
                        }
                    }
                }
                else if (nextEvent.IsChanged("Awarded") ||
                         nextEvent.IsChanged("Free") ||
                         nextEvent.IsChanged("TotalPrice"))
                {
                    // Only award, free-flag and price changes alter award status. An event that
                    // also changed QuoteGroupUID was already handled by the first branch, which
                    // covers the item's new tag.
                    Guid quoteGroupUID = nextEvent.AffectedBusinessObject.GetColumnGuid("QuoteGroupUID");
                    if (quoteGroupUID != Guid.Empty)
                    {
                        QuoteGroupTag quoteGroupTag = GetQuoteGroupTag(arg.Job, quoteGroupUID);
                        if (quoteGroupTag != null && !potentiallyUpdatedQuotes.Contains(quoteGroupTag))
                        {
                            potentiallyUpdatedQuotes.Add(quoteGroupTag);
                        }
                    }
                }
            }

            // A deleted or created item affects the tag named by its current QuoteGroupUID.
            foreach (BusinessObjectDeletedEventArgs nextEvent in arg.DeletedArgsList)
            {
                Guid quoteGroupUID = nextEvent.AffectedBusinessObject.GetColumnGuid("QuoteGroupUID");
                if (quoteGroupUID != Guid.Empty)
                {
                    QuoteGroupTag quoteGroupTag = GetQuoteGroupTag(arg.Job, quoteGroupUID);
                    if (quoteGroupTag != null && !potentiallyUpdatedQuotes.Contains(quoteGroupTag))
                    {
                        potentiallyUpdatedQuotes.Add(quoteGroupTag);
                    }
                }
            }

            foreach (BusinessObjectCreatedEventArgs newEvent in arg.CreatedArgsList)
            {
                Guid quoteGroupUID = newEvent.AffectedBusinessObject.GetColumnGuid("QuoteGroupUID");
                if (quoteGroupUID != Guid.Empty)
                {
                    QuoteGroupTag quoteGroupTag = GetQuoteGroupTag(arg.Job, quoteGroupUID);
                    if (quoteGroupTag != null && !potentiallyUpdatedQuotes.Contains(quoteGroupTag))
                    {
                        potentiallyUpdatedQuotes.Add(quoteGroupTag);
                    }
                }
            }

            CalculateQuoteGroupTagsAwardStatus(arg.Job, potentiallyUpdatedQuotes);
        }

        /// <summary>
        /// Sets IsReviewed on every tag inside one batch, and through that setter true also stamps
        /// LastReviewed. A null or empty list does nothing, and any element that is not a
        /// QuoteGroupTag throws an InvalidCastException in the foreach.
        /// </summary>
        public void SetQuoteGroupTagReviewStatus(Job job, ArrayList quoteGroupTags, bool isReviewed)
        {
            if (quoteGroupTags != null)
            {
                if (quoteGroupTags.Count > 0)
                {
                    using (new BatchHelper(job, this))
                    {
                        foreach (QuoteGroupTag qgTag in quoteGroupTags)
                        {
                            qgTag.IsReviewed = isReviewed;
                        }
                    }
                }
            }
        }

        public void SetQuoteGroupTagsQuoteLastChanged(Job job, ArrayList quoteGroupTags, DateTime quoteLastChanged)
        {
            if (quoteGroupTags != null)
            {
                if (quoteGroupTags.Count > 0)
                {
                    // OfType drops entries that are not tags, rather than throwing as the
                    // review-status loop does.
                    SetQuoteGroupTagsQuoteLastChanged(job, quoteGroupTags.OfType<QuoteGroupTag>().ToList(), quoteLastChanged);
                }
            }
        }

        /// <summary>
        /// Stamps every tag of the quote, and the quote's own LastChanged, with the same current
        /// request time. A quote with no tags keeps its LastChanged unchanged.
        /// </summary>
        public void SetQuoteGroupTagsQuoteLastChanged(Job job, IQuote quote)
        {
            if (quote.QuoteGroupTags != null)
            {
                if (quote.QuoteGroupTags.Count > 0)
                {
                    SetQuoteGroupTagsQuoteLastChanged(job, quote.QuoteGroupTags.OfType<QuoteGroupTag>().ToList(), BusinessObjectRequestProcessor.CurrentRequest.Time);
                    quote.LastChanged = BusinessObjectRequestProcessor.CurrentRequest.Time;
                }
            }
        }

        public void SetQuoteGroupTagsQuoteLastChanged(Job job, List<QuoteGroupTag> quoteGroupTags, DateTime quoteLastChanged)
        {
            if (quoteGroupTags != null)
            {
                if (quoteGroupTags.Count > 0)
                {
                    using (new BatchHelper(job, this))
                    {
                        foreach (QuoteGroupTag qgTag in quoteGroupTags)
                        {
                            qgTag.QuoteLastChanged = quoteLastChanged;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Recalculates each listed tag inside one batch on this factory; a null or empty list does
        /// nothing.
        /// </summary>
        public void CalculateQuoteGroupTagsAwardStatus(Job job, List<QuoteGroupTag> quoteGroupTags)
        {
            if (quoteGroupTags != null)
            {
                if (quoteGroupTags.Count > 0)
                {
                    using (new BatchHelper(job, this))
                    {
                        foreach (QuoteGroupTag qgTag in quoteGroupTags)
                        {
                            qgTag.CalculateAwardStatus();
                        }
                    }
                }
            }
        }
        #endregion

        #endregion  // BusinessObjectFactory Overrides

        #region Cross Child Factory Receiving

        public override bool HasSecurityFields
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Award status is calculated for every loaded tag before the item handlers are attached.
        /// The item factories are then fetched once and subscribed for this job.
        /// </summary>
        public override void PostJobLoaded(Job job)
        {
            base.PostJobLoaded(job);

            using (new BatchHelper(job, this))
            {
                foreach (QuoteGroupTag quoteGroupTag in GetBusinessObjects(job))
                {
                    quoteGroupTag.CalculateAwardStatus();
                }
            }

            if (mQuoteCostItemFactory == null)
            {
                mQuoteCostItemFactory = BusinessObjectManager.Instance.GetFactory("QuoteCostItems");
            }

            if (mQuoteResourceItemFactory == null)
            {
                mQuoteResourceItemFactory = BusinessObjectManager.Instance.GetFactory("QuoteResourceItems");
            }

            mQuoteCostItemFactory.AddBusinessObjectsChangedEventHandler(job, HandleQuoteItemsChanged);
            mQuoteResourceItemFactory.AddBusinessObjectsChangedEventHandler(job, HandleQuoteItemsChanged);
        }

        public override void HandleJobClosing(Job job)
        {
            // The null checks cover a job that closes before PostJobLoaded has ever run, when the
            // factories were never fetched.
            if (mQuoteCostItemFactory != null)
            {
                mQuoteCostItemFactory.RemoveBusinessObjectsChangedEventHandler(job, HandleQuoteItemsChanged);
            }

            if (mQuoteResourceItemFactory != null)
            {
                mQuoteResourceItemFactory.RemoveBusinessObjectsChangedEventHandler(job, HandleQuoteItemsChanged);
            }

            base.HandleJobClosing(job);
        }

        #endregion  // Cross Factory Receiving
    }
}
