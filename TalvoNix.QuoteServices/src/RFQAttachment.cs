using System;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// One attached file sent with a request for quotes (table RFQAttachments). Written for 015's start-up from the tree's lookups of it by name; it holds
	/// only the columns those lookups use.
	/// </summary>
	[Serializable]
	public class RFQAttachment : BusinessObject
	{
		protected internal RFQAttachment()
		{
		}

		protected internal RFQAttachment(Job job, RFQAttachmentFactory factory) : base(job, factory)
		{
		}

		protected internal RFQAttachment(Job job, object[] columnValues, RFQAttachmentFactory factory) : base(job, columnValues, factory)
		{
		}

		[DatabaseColumn("RFQUID", SqlDbType.UniqueIdentifier, 16, FactoryName = RFQFactory.ASSEMBLY_AND_CLASS_NAME, IsOwner = true, IsMainRelation = true)]
		public Guid RFQUID
		{
			get { return GetColumnGuid("RFQUID"); }
			set { SetColumnValueDirect("RFQUID", value); }
		}

		/// <summary>The attached file; Guid.Empty once the file is deleted from a published request.</summary>
		[DatabaseColumn("AttachmentUID", SqlDbType.UniqueIdentifier, 16, FactoryName = "TalvoNix.JobServices.AttachedFileFactory")]
		public Guid AttachmentUID
		{
			get { return GetColumnGuid("AttachmentUID"); }
			set { SetColumnValueDirect("AttachmentUID", value); }
		}
	}
}
