using System;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// One scope item of a quote (table QuoteScopeItems): the quote that owns it (the 028 upgrade deletes rows whose QuoteUID
	/// names no quote) and its quote group scope item (QuoteGroupScopeItemUID, looked up by QuoteGroupScopeItem). The tree
	/// shows no other columns, so it does not implement IQuoteScopeItem, which QuoteGroupScopeItem casts these rows to.
	/// Written for 015's start-up, which only initializes its factory.
	/// </summary>
	[Serializable]
	public class QuoteScopeItem : BusinessObject
	{
		protected internal QuoteScopeItem()
		{
		}

		protected internal QuoteScopeItem(Job job, QuoteScopeItemFactory factory) : base(job, factory)
		{
		}

		protected internal QuoteScopeItem(Job job, object[] columnValues, QuoteScopeItemFactory factory) : base(job, columnValues, factory)
		{
		}

		[DatabaseColumn("QuoteUID", SqlDbType.UniqueIdentifier, 16, FactoryName = QuoteFactory.ASSEMBLY_AND_CLASS_NAME, IsOwner = true, IsMainRelation = true)]
		public Guid QuoteUID
		{
			get { return GetColumnGuid("QuoteUID"); }
			set { SetColumnValueDirect("QuoteUID", value); }
		}

		[DatabaseColumn("QuoteGroupScopeItemUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.QuoteGroupScopeItemFactory")]
		public Guid QuoteGroupScopeItemUID
		{
			get { return GetColumnGuid("QuoteGroupScopeItemUID"); }
			set { SetColumnValueDirect("QuoteGroupScopeItemUID", value); }
		}
	}
}
