using System;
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
	public class Quote : BusinessObject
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

		/// <summary>The items of this quote, in code order.</summary>
		public IEnumerable<QuoteItem> QuoteItems
		{
			get { return QuoteItemFactory.GetFactory().GetQuoteItems(JobAttachedTo, this).OrderBy(i => i.Code); }
		}
	}
}
