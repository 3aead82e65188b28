/*
 * Maps one QuoteItems row: its owning quote, a code and description for display, and ItemUID for
 * the job item it prices. Quote.QuoteItems reads these rows through QuoteItemFactory and orders
 * them by Code.
 */
using System;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// One priced item of a quote (table QuoteItems); ItemUID is the job item it prices.
	/// </summary>
	[Serializable]
	public class QuoteItem : BusinessObject
	{
		protected internal QuoteItem()
		{
		}

		protected internal QuoteItem(Job job, object[] columnValues, QuoteItemFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>
		/// QuoteUID is the owning and main relation, named through QuoteFactory's constant.
		/// QuoteItemFactory.GetQuoteItems filters on this column.
		/// </summary>
		[DatabaseColumn("QuoteUID", SqlDbType.UniqueIdentifier, 16, FactoryName = QuoteFactory.ASSEMBLY_AND_CLASS_NAME, IsOwner = true, IsMainRelation = true)]
		public Guid QuoteUID
		{
			get { return GetColumnGuid("QuoteUID"); }
			set { SetColumnValueDirect("QuoteUID", value); }
		}

		[DatabaseColumn("Code", SqlDbType.NVarChar, 50, HumanReadableIndex = 0)]
		public string Code
		{
			get { return GetColumnString("Code"); }
			set { SetColumnValueDirect("Code", value); }
		}

		[DatabaseColumn("Description", SqlDbType.NVarChar, 255, HumanReadableIndex = 1)]
		public string Description
		{
			get { return GetColumnString("Description"); }
			set { SetColumnValueDirect("Description", value); }
		}

		/// <summary>
		/// Unlike QuoteUID, ItemUID carries no factory name, so the attribute says nothing about
		/// which kind of record it points to.
		/// </summary>
		[DatabaseColumn("ItemUID", SqlDbType.UniqueIdentifier, 16)]
		public Guid ItemUID
		{
			get { return GetColumnGuid("ItemUID"); }
			set { SetColumnValueDirect("ItemUID", value); }
		}
	}
}
