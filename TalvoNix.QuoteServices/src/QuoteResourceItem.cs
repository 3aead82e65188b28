using System;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// One resource of a quote (table QuoteResourceItems): the quote that owns it, the resource it prices (ItemUID, looked up
	/// by Resource) and its quote group (QuoteGroupUID, looked up by QuoteGroupTag). The tree shows no other columns, so it
	/// does not implement IQuoteItem (price, seller, award ...), which QuoteGroupTag.GetQuoteItems casts these rows to.
	/// Written for 015's start-up, which only initializes its factory.
	/// </summary>
	[Serializable]
	public class QuoteResourceItem : BusinessObject
	{
		protected internal QuoteResourceItem()
		{
		}

		protected internal QuoteResourceItem(Job job, QuoteResourceItemFactory factory) : base(job, factory)
		{
		}

		protected internal QuoteResourceItem(Job job, object[] columnValues, QuoteResourceItemFactory factory) : base(job, columnValues, factory)
		{
		}

		[DatabaseColumn("QuoteUID", SqlDbType.UniqueIdentifier, 16, FactoryName = QuoteFactory.ASSEMBLY_AND_CLASS_NAME, IsOwner = true, IsMainRelation = true)]
		public Guid QuoteUID
		{
			get { return GetColumnGuid("QuoteUID"); }
			set { SetColumnValueDirect("QuoteUID", value); }
		}

		[DatabaseColumn("ItemUID", SqlDbType.UniqueIdentifier, 16)]
		public Guid ItemUID
		{
			get { return GetColumnGuid("ItemUID"); }
			set { SetColumnValueDirect("ItemUID", value); }
		}

		[DatabaseColumn("QuoteGroupUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.QuoteGroupTagFactory")]
		public Guid QuoteGroupUID
		{
			get { return GetColumnGuid("QuoteGroupUID"); }
			set { SetColumnValueDirect("QuoteGroupUID", value); }
		}
	}
}
