using System;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// One scope item of a quote (table QuoteScopeItems): the quote that owns it (the 028 upgrade deletes rows whose QuoteUID
	/// names no quote), its quote group scope item (QuoteGroupScopeItemUID, looked up by QuoteGroupScopeItem) and whether it
	/// counts in the quote total. QuoteGroupScopeItem reads them through IQuoteScopeItem before it lets itself be deleted.
	/// </summary>
	[Serializable]
	public class QuoteScopeItem : BusinessObject, IQuoteScopeItem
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

		[DatabaseColumn("ContributesToQuoteTotal", SqlDbType.Bit, 1)]
		public bool ContributesToQuoteTotal
		{
			get { return GetColumnBool("ContributesToQuoteTotal"); }
			set { SetColumnValueDirect("ContributesToQuoteTotal", value); }
		}

		public bool QuoteHasCommitments
		{
			get
			{
				Quote quote = QuoteFactory.GetFactory().GetQuote(JobAttachedTo, QuoteUID);
				return quote != null && quote.HasCommitments;
			}
		}

		public IQuote GetQuote()
		{
			return QuoteFactory.GetFactory().GetQuote(JobAttachedTo, QuoteUID);
		}
	}
}
