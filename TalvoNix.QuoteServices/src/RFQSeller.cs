using System;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// One seller a request for quotes is sent to (table RFQSellers, owned by its RFQ like the RFQ's other items).
	/// Written for 015's start-up, which only initializes its factory; it holds only the columns the tree shows.
	/// </summary>
	[Serializable]
	public class RFQSeller : BusinessObject
	{
		protected internal RFQSeller()
		{
		}

		protected internal RFQSeller(Job job, RFQSellerFactory factory) : base(job, factory)
		{
		}

		protected internal RFQSeller(Job job, object[] columnValues, RFQSellerFactory factory) : base(job, columnValues, factory)
		{
		}

		[DatabaseColumn("RFQUID", SqlDbType.UniqueIdentifier, 16, FactoryName = RFQFactory.ASSEMBLY_AND_CLASS_NAME, IsOwner = true, IsMainRelation = true)]
		public Guid RFQUID
		{
			get { return GetColumnGuid("RFQUID"); }
			set { SetColumnValueDirect("RFQUID", value); }
		}
	}
}
