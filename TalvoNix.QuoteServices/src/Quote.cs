/*
 * Maps one Quotes row to typed properties and adds read-only views built from other factories.
 * QuoteGroupTags gathers the group tags of the quote's cost and resource lines. QuoteItems lists
 * the quote's items sorted by code. The contact members read the seller's contact through a
 * factory found by name at run time, and HasCommitments asks about that contact rather than about
 * the quote itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// A seller's quote for items of the job (table Quotes).
	/// </summary>
	[Serializable]
	public class Quote : BusinessObject, IQuote
	{
		protected internal Quote()
		{
		}

		protected internal Quote(Job job, object[] columnValues, QuoteFactory factory) : base(job, columnValues, factory)
		{
		}

		[DatabaseColumn("Seller", SqlDbType.NVarChar, 100, HumanReadableIndex = 0)]
		public string Seller
		{
			get { return GetColumnString("Seller"); }
			set { SetColumnValueDirect("Seller", value); }
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 255, HumanReadableIndex = 1)]
		public string Description
		{
			get { return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}

		[DatabaseColumn("ContactUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.ResourceServices.ContactFactory")]
		public Guid ContactUID
		{
			get { return GetColumnGuid("ContactUID"); }
			set { SetColumnValueDirect("ContactUID", value); }
		}

		[DatabaseColumn("RFQUID", SqlDbType.UniqueIdentifier, 16)]
		public Guid RFQUID
		{
			get { return GetColumnGuid("RFQUID"); }
			set { SetColumnValueDirect("RFQUID", value); }
		}

		[DatabaseColumn("Tag1UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid Tag1UID
		{
			get { return GetColumnGuid("Tag1UID"); }
			set { SetColumnValueDirect("Tag1UID", value); }
		}

		[DatabaseColumn("Tag2UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid Tag2UID
		{
			get { return GetColumnGuid("Tag2UID"); }
			set { SetColumnValueDirect("Tag2UID", value); }
		}

		[DatabaseColumn("Tag3UID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.UserTagFactory")]
		public Guid Tag3UID
		{
			get { return GetColumnGuid("Tag3UID"); }
			set { SetColumnValueDirect("Tag3UID", value); }
		}

		[DatabaseColumn("LastChanged", SqlDbType.DateTime, 8, IsReadOnly = true)]
		public DateTime LastChanged
		{
			get { return GetColumnDateTime("LastChanged"); }
			set { SetColumnValueDirect("LastChanged", value); }
		}

		/// <summary>The quote group tags of the quote's cost item and resource lines.</summary>
		public ArrayList QuoteGroupTags
		{
			get
			{
				// Cost lines come first, then resource lines; both are looked up by QuoteUID
				// against this quote's UID and are viewed through their shared QuoteLineItem base.
				IEnumerable<QuoteLineItem> lines = QuoteCostItemFactory.GetFactory().GetBusinessObjects(JobAttachedTo, "QuoteUID", UID).OfType<QuoteLineItem>()
					.Concat(QuoteResourceItemFactory.GetFactory().GetBusinessObjects(JobAttachedTo, "QuoteUID", UID).OfType<QuoteLineItem>());
				// Each line's group UID becomes a tag, and lookups that give null are dropped.
				// Distinct then keeps the first of any equal tags: lines in groups A, A and B
				// yield A then B. A new ArrayList is built on every read.
				return new ArrayList(lines.Select(l => QuoteGroupTagFactory.GetFactory().GetQuoteGroupTag(JobAttachedTo, l.QuoteGroupUID))
					.Where(t => t != null).Distinct().ToArray());
			}
		}

		/// <summary>Commitments have been made to the seller's contact.</summary>
		public bool HasCommitments
		{
			// An empty ContactUID short-circuits to false without a query. Any commitment to the
			// same contact counts, including one that has nothing to do with this quote.
			get { return ContactUID != Guid.Empty && CommitmentFactory.GetFactory().GetBusinessObjectsCount(JobAttachedTo, "ContactUID", ContactUID) > 0; }
		}

		public string ContactName
		{
			// A null value adds nothing when concatenated. With no contact the result is " ",
			// which trims to an empty string. A first name "A" with no last name gives "A ", which
			// trims to "A".
			get { return (GetContactValue("FirstName") + " " + GetContactValue("LastName")).Trim(); }
		}

		/// <summary>A column of the seller's contact (a ResourceServices Contact); null without a contact.</summary>
		internal object GetContactValue(string columnName)
		{
			// The result is null if the contact factory is not registered under this name, if
			// ContactUID is empty, or if the lookup gives no contact. The factory null check comes
			// first, so GetColumnInfo is reached only with a factory.
			BusinessObjectFactory factory = BusinessObjectManager.Instance.GetFactoryByTypeName("TalvoNix.ResourceServices.ContactFactory");
			BusinessObject contact = factory == null || ContactUID == Guid.Empty ? null : factory.GetBusinessObject(JobAttachedTo, ContactUID);
			return contact == null ? null : contact.GetPropertyValue(factory.GetColumnInfo(columnName));
		}

		/// <summary>The items of this quote, in code order.</summary>
		public IEnumerable<QuoteItem> QuoteItems
		{
			// The items are sorted with the default string comparer, so items with a null Code
			// come first. The sort is redone each time the result is enumerated.
			get { return QuoteItemFactory.GetFactory().GetQuoteItems(JobAttachedTo, this).OrderBy(i => i.Code); }
		}
	}
}
