using System;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// A request for quotes sent to sellers; AttachedFile keeps its links to published ones (table RFQs). Written for 015's start-up from the tree's lookups of it by name; it holds
	/// only the columns those lookups use.
	/// </summary>
	[Serializable]
	public class RFQ : BusinessObject
	{
		protected internal RFQ()
		{
		}

		protected internal RFQ(Job job, RFQFactory factory) : base(job, factory)
		{
		}

		protected internal RFQ(Job job, object[] columnValues, RFQFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>"Published" once the request has gone out (AttachedFile.DeleteEx).</summary>
		[DatabaseColumn("RFQStatus", SqlDbType.NVarChar, 50, HumanReadableIndex = 0)]
		public string RFQStatus
		{
			get { return GetColumnString("RFQStatus"); }
			set { SetColumnValueDirect("RFQStatus", value); }
		}
	}
}
