using System;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// One cost item a request for quotes asks prices for (table RFQCostItems). Written for 015's start-up from the tree's lookups of it by name; it holds
	/// only the columns those lookups use.
	/// </summary>
	[Serializable]
	public class RFQCostItem : BusinessObject, IRFQItem
	{
		protected internal RFQCostItem()
		{
		}

		protected internal RFQCostItem(Job job, RFQCostItemFactory factory) : base(job, factory)
		{
		}

		protected internal RFQCostItem(Job job, object[] columnValues, RFQCostItemFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>The request; its children are linked by RFQUID like its attachments.</summary>
		[DatabaseColumn("RFQUID", SqlDbType.UniqueIdentifier, 16, FactoryName = RFQFactory.ASSEMBLY_AND_CLASS_NAME, IsOwner = true, IsMainRelation = true)]
		public Guid RFQUID
		{
			get { return GetColumnGuid("RFQUID"); }
			set { SetColumnValueDirect("RFQUID", value); }
		}

		/// <summary>True when the request has been published (its RFQStatus is "Published").</summary>
		public bool IsPublished
		{
			get
			{
				RFQ rfq = RFQFactory.GetFactory().GetBusinessObject(mJob, RFQUID) as RFQ;
				return rfq != null && rfq.RFQStatus == "Published";
			}
		}

		/// <summary>The cost item asked for (CostItem.VerifyCanBeDeleted looks these up by ItemUID).</summary>
		[DatabaseColumn("ItemUID", SqlDbType.UniqueIdentifier, 16)]
		public Guid ItemUID
		{
			get { return GetColumnGuid("ItemUID"); }
			set { SetColumnValueDirect("ItemUID", value); }
		}
	}
}
