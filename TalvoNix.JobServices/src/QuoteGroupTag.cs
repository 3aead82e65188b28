/*
 * Represents a quote group tag. It is a job-owned business object with a unique localized
 * description, review flags and timestamps, user-defined text fields, and computed read-only
 * status columns that are never stored. CalculateAwardStatus gathers the cost and resource quote
 * items that point at this tag through QuoteGroupUID and sets two in-memory flags: whether any
 * items exist, and whether every qualifying item group has an awarded item. It raises update
 * events only once the job is ready. Scope items hang off the tag by QuoteGroupUID, are read in
 * RowNumber order and are cloned along with the tag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	[Serializable]
    public class QuoteGroupTag : BusinessObject
    {
		#region Constants
		public const string CheckboxCheckedCharacter =  "☑";  //"\u2611";
		public const string CheckboxUnCheckedCharacter = "☐";  //"\u2610";
		#endregion Constants

        #region Member Variables

        /// <summary>
        /// Computed, never read from the database: stays false until CalculateAwardStatus finds at
        /// least one quote item for this tag.
        /// </summary>
        private bool mIsUtilizedInQuotes = false;
		/// <summary>
		/// Starts true, so a tag shows as complete before its first calculation, and it is reset to
		/// true whenever the tag has no quote items.
		/// </summary>
		private bool mIsAwarded = true;

		#endregion

		#region Constructors
		protected internal QuoteGroupTag() {}	// needed for cloning

		/// <summary>
		/// Builds a brand-new tag with the given description, while the column-values constructor
		/// below wraps a row that already exists.
		/// </summary>
		protected internal QuoteGroupTag(Job job, string description, QuoteGroupTagFactory factory) :
			base(job, factory)
		{
			SetColumnValueDirect("Description", description);

		}

		protected internal QuoteGroupTag(Job job, object[] columnValues, QuoteGroupTagFactory factory) :
            base(job, columnValues, factory)
			{

			}
		#endregion

		#region BusinessObject Overrides
        public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
        {
            // Finds the tag with the same Description in the target job; Description is the unique
            // descriptor column, so at most one match is expected.
            return ((QuoteGroupTagFactory)mFactory).GetQuoteGroupTag(job, Description);
        }

		[DatabaseColumn("Description", SqlDbType.NVarChar,	50,			
			HumanReadableIndex = 0.0f, 
			IsDisplayField = true, 
			IsUnique = true, 
			IsUniqueDescriptor = true,
			IsLocalized = true)]
		public virtual string Description
		{
			get { return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}

		[DatabaseColumn("IsUtilizedByResources", SqlDbType.Bit, 1,
			HumanReadableIndex = 8.51f,
			IsReadOnly = true,
			IsDatabaseColumn = false,
			IsDisplayedInLookUpEdit = false)]
		public bool IsUtilizedByResources
		{
			// Counts the Resources rows referencing this tag each time it is read, rather than
			// caching a value.
			get { return IsUtilized("Resources"); }
		}

		[DatabaseColumn("IsUtilizedByCostItems", SqlDbType.Bit, 1,
			HumanReadableIndex = 8.52f,
			IsReadOnly = true,
			IsDatabaseColumn = false,
			IsDisplayedInLookUpEdit = false)]
		public bool IsUtilizedByCostItems
		{
			get { return IsUtilized("CostItems"); }
		}

		[DatabaseColumn("AwardStatus", SqlDbType.NVarChar, 50,
			HumanReadableIndex = 8.0f,
			IsReadOnly = true,
			IsDatabaseColumn = false)]
		public string AwardStatus
		{
			// Derived from the cached mIsAwarded flag, so it reflects the last
			// CalculateAwardStatus run rather than the current items.
			get { return (!IsAwarded) ? UIContent.QuoteGroupTag_AwardStatus_Incomplete : UIContent.QuoteGroupTag_AwardStatus_Complete; }
        }

		[DatabaseColumn("IsUtilizedInQuotes", SqlDbType.Bit, 1, 
			HumanReadableIndex = 8.5f, 
			IsReadOnly = true, 
			IsDatabaseColumn = false,
			IsCloneable = false)]
		public bool IsUtilizedInQuotes
		{
			get { return mIsUtilizedInQuotes; }
		}

		[DatabaseColumn("IsAwarded", SqlDbType.Bit, 1,
			IsReadOnly = true,
			IsDatabaseColumn = false,
			IsCloneable = false)]
		public bool IsAwarded
		{
			get { return mIsAwarded; }
		}

		[DatabaseColumn("IsReviewed", SqlDbType.Bit, 1, HumanReadableIndex=9.0f, IsCloneable=false)]
		public bool IsReviewed
        {
			get { return GetColumnBool("IsReviewed"); }
			set
			{
				SetColumnValueDirect("IsReviewed", value);
				// Setting true stamps LastReviewed with the current request's time, while setting
				// false leaves the previous LastReviewed value in place.
				if (value == true)
				{
					LastReviewed = BusinessObjectRequestProcessor.CurrentRequest.Time;
				}
			}
		}

		[DatabaseColumn("LastReviewed", SqlDbType.DateTime, 8, HumanReadableIndex=10.0f, IsReadOnly=true, IsCloneable=false)]
		public DateTime LastReviewed
		{
			get { return GetColumnDateTime("LastReviewed"); }
			set { SetColumnValueDirect("LastReviewed", value); }
		}

		[DatabaseColumn("QuoteLastChanged", SqlDbType.DateTime, 8, HumanReadableIndex = 11.0f, IsReadOnly = true, IsCloneable = false)]
		public DateTime QuoteLastChanged
		{
			get { return GetColumnDateTime("QuoteLastChanged"); }
			set { SetColumnValueDirect("QuoteLastChanged", value); }
		}

		[DatabaseColumn("UserDefined1", SqlDbType.NVarChar, 250, 
			HumanReadableIndex=20.0f,
			IsVisibleByDefault=false, 
			IsHyperlinkingAllowed = true, 
			IsDisplayedInLookUpEdit = false)]
		public string UserDefined1
		{
			get { return GetColumnString("UserDefined1"); }
			set { SetColumnValueDirect("UserDefined1", value); }
		}

		[DatabaseColumn("UserDefined2", SqlDbType.NVarChar, 250, 
			HumanReadableIndex=20.1f,
			IsVisibleByDefault=false, 
			IsHyperlinkingAllowed = true, 
			IsDisplayedInLookUpEdit = false)]
		public string UserDefined2
		{
			get { return GetColumnString("UserDefined2"); }
			set { SetColumnValueDirect("UserDefined2", value); }
		}

		[DatabaseColumn("UserDefined3", SqlDbType.NVarChar, 250, 
			HumanReadableIndex=20.2f,
			IsVisibleByDefault=false, 
			IsHyperlinkingAllowed = true,
			IsDisplayedInLookUpEdit = false)]
		public string UserDefined3
		{
			get { return GetColumnString("UserDefined3"); }
			set { SetColumnValueDirect("UserDefined3", value); }
		}

		[DatabaseColumn("LastChangedBy", SqlDbType.NVarChar, 50)]
		public string LastChangedBy
		{
			get { return GetColumnString("LastChangedBy"); }
			set { SetColumnValueDirect("LastChangedBy", value); }
		}

		[DatabaseColumn("LastChanged", SqlDbType.DateTime, 8, IsReadOnly = true, IsDateDefaultNow=true)]
		public DateTime LastChanged
		{
			get { return GetColumnDateTime("LastChanged"); }
			// Stored in UTC, so a local time passed in is converted before it is written.
			set { SetColumnValueDirect("LastChanged", value.ToUniversalTime()); }
		}
		#endregion

		#region Get Custom Editor

		public override Type GetRecordDialogType()
		{
			return typeof(QuoteGroupTagRecordDialog);
		}

		#endregion

		/// <summary>
		/// Collects cost items first, then resource items, matching QuoteGroupUID to this tag's
		/// UID; every returned object must implement IQuoteItem or Cast throws while the list is
		/// filled.
		/// </summary>
		internal List<IQuoteItem> GetQuoteItems()
		{
			var costItemFactory = BusinessObjectManager.Instance.GetFactory("QuoteCostItems");
			var resourceItemFactory = BusinessObjectManager.Instance.GetFactory("QuoteResourceItems");

			ArrayList quoteCostItems = costItemFactory.GetBusinessObjects(this.JobAttachedTo, "QuoteGroupUID", UID);
			ArrayList quoteResourceItems = resourceItemFactory.GetBusinessObjects(this.JobAttachedTo, "QuoteGroupUID", UID);
			List<IQuoteItem> quoteItems = new List<IQuoteItem>();
			quoteItems.AddRange(quoteCostItems.Cast<IQuoteItem>());
			quoteItems.AddRange(quoteResourceItems.Cast<IQuoteItem>());

			return quoteItems;
		}

		/// <summary>
		/// Sets the values of mIsUtilizedInQuotes and mIsAwarded to indicate if the quote has had any items and if they have been significantly awarded
		/// Items are grouped by ItemUID
		/// </summary>
		public void CalculateAwardStatus()
		{
			// Starts as complete; only a qualifying group with no awarded item turns it false.
			bool newAwardedStatus = true;

			List<IQuoteItem> items = GetQuoteItems();

			bool oldUtilizedInQuotes = mIsUtilizedInQuotes;
			if (items.Count > 0)
			{ 
				mIsUtilizedInQuotes = true;

				var groupedQuoteItems = new Dictionary<Guid, List<IQuoteItem>>();
				foreach (var item in items)
				{
					var key = item.ItemUID;

					//don't show itemless items as incomplete because they will never be complete
					if (key == Guid.Empty)
					{
						continue;
					}

					if (!groupedQuoteItems.Keys.Contains(key))
					{
						groupedQuoteItems[key] = new List<IQuoteItem>();
					}
						
					groupedQuoteItems[key].Add(item);
				}

				foreach (var itemGroup in groupedQuoteItems.Values)
				{
					// A group qualifies when any of its items is awarded, is a package, is free or
					// has a total price whose magnitude exceeds ZeroEpsilon. Example: two bids for
					// one ItemUID at 0 and 120, neither awarded, qualify through the 120 price and
					// have no award, so the tag becomes incomplete. Two unpriced, non-free,
					// non-package bids do not qualify and leave it complete.
					if (itemGroup.Where(quoteItem => quoteItem.Awarded ||
						!quoteItem.IsNotPackage ||
						quoteItem.Free ||
						Math.Abs(quoteItem.TotalPrice) > ZeroEpsilon).Count() > 0)
					{
						//No one has been awarded, has to be at least one item awarded
						if (!itemGroup.Any(quoteItem => quoteItem.Awarded))
						{
							newAwardedStatus = false;
							// One unawarded group is enough to make the tag incomplete, so the
							// remaining groups are not checked.
							break;
						}
					}
				}
			}
			else
			{
				mIsUtilizedInQuotes = false;
				newAwardedStatus = true;
			}

			// IsAwarded is raised only on an actual change, and since it is a bool the old value
			// is the opposite of the new one.
			if (mIsAwarded != newAwardedStatus)
			{
				mIsAwarded = newAwardedStatus;
				
				//no need to trigger change events at load time
				if (mJob.IsJobReady)
				{
					this.OnBusinessObjectUpdated("IsAwarded", !mIsAwarded, mIsAwarded);
				}
			}

			//no need to trigger change events at load time
			if (mJob.IsJobReady)
			{
				// Unlike IsAwarded, this event fires after every calculation once the job is
				// ready, even when the value did not change.
				this.OnBusinessObjectUpdated("IsUtilizedInQuotes", oldUtilizedInQuotes, mIsUtilizedInQuotes);
			}
		}

		#region Static Helper Methods

		/// <summary>
		/// Requests an update of the review status of the quote group tag on the business object thread.
		/// Must not be called from the business object thread itself.
		/// </summary>
		public static void UpdateReviewStatus(Job job, QuoteGroupTagFactory quoteGroupTagFactory, QuoteGroupTag quoteGroupTag, bool locked, string ReviewStatus)
		{
			if (BusinessObjectFactory.IsBusinessObjectThread)
			{
				throw new ApplicationException("Attempt to call QuoteGroupTag.UpdateReviewStatus() from the Business Object Thread");
			}

			// A null tag is ignored without queuing any work.
			if (quoteGroupTag == null)
				return;



			// Hands the ReviewStatus change, together with the lock flag and the requested value,
			// to the factory's work request for this single job.
			BusinessObjectFactory.RequestWorkOnProperty(new[] { job }, quoteGroupTag, "ReviewStatus", locked,false, ReviewStatus);


		}
		#endregion


		private bool IsUtilized(string tableName)
		{
			BusinessObjectFactory factory = BusinessObjectManager.Instance.GetFactory(tableName);

			// A table with no registered factory counts as not utilized.
			return factory != null && factory.GetBusinessObjectsCount(mJob, "QuoteGroupUID", UID) > 0;
		}

		public void OnUtilizationUpdated(BusinessObjectFactory factory)
		{
			bool newState = IsUtilized(factory.TableName);
			// The property name is built from the table name, for example IsUtilizedByResources or
			// IsUtilizedByCostItems, and the previous value is taken as the opposite of the new
			// state.
			this.OnBusinessObjectUpdated("IsUtilizedBy" + factory.TableName, !newState, newState, true);
		}

		public override BusinessObject CloneTo(Job job, bool isMove)
		{
			QuoteGroupTag newQuoteGroupTag = (QuoteGroupTag) base.CloneTo(job, false);
	

			BusinessObjectFactory qgsiFactory = QuoteGroupScopeItemFactory.GetFactory();


			// Scope items are cloned inside one batch on the scope item factory, in RowNumber
			// order, and each clone is pointed through QuoteGroupUID at the new tag.
			using (new BatchHelper(job, qgsiFactory))
			{
				foreach (QuoteGroupScopeItem item in this.GetScopeItems())
				{
					bool isNull;
					item.CloneTo(job, false, out isNull, "QuoteGroupUID", newQuoteGroupTag);
				}
			}
			return newQuoteGroupTag;
		}

        public List<QuoteGroupScopeItem> GetScopeItems()
        {
            // Returns a fresh list sorted ascending by RowNumber, so callers can reorder it
            // without affecting stored data.
            return  QuoteGroupScopeItemFactory.GetFactory().GetBusinessObjects(mJob, "QuoteGroupUID", UID)
                .Cast<QuoteGroupScopeItem>().OrderBy(s => s.RowNumber).ToList();
        }

		/// <summary>
		/// Renumbers from 1 in list order, so children passed as [C, A, B] get RowNumber 1, 2 and 3
		/// respectively; all writes are grouped in one batch on the tag's factory.
		/// </summary>
		internal void UpdateRowNumbers(IList<QuoteGroupScopeItem> orderedChildren)
		{
			this.mFactory.BeginBatchOperation(mJob);
			for (int i = 0; i < orderedChildren.Count; i++)
			{
				orderedChildren[i].SetColumnValueDirect("RowNumber", i + 1);
			}
			this.mFactory.EndBatchOperation(mJob);
		}

		public override string ToString()
		{
			return Description;
		}
    }
}
