using System;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// One resource a request for quotes asks prices for (table RFQResources, owned by its RFQ like the RFQ's other items).
	/// Written for 015's start-up, which only initializes its factory; it holds only the columns the tree shows.
	/// </summary>
	[Serializable]
	public class RFQResource : BusinessObject
	{
		protected internal RFQResource()
		{
		}

		protected internal RFQResource(Job job, RFQResourceFactory factory) : base(job, factory)
		{
		}

		protected internal RFQResource(Job job, object[] columnValues, RFQResourceFactory factory) : base(job, columnValues, factory)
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
