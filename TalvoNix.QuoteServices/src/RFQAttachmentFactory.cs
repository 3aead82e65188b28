/*
 * Holds the single RFQAttachmentFactory, created when the type loads and bound by Initialize to a
 * prototype RFQAttachment and the RFQAttachments table. CreateDefaultBusinessObject builds new
 * attachments, and CreateExistingBusinessObject wraps the column values of a stored row.
 */
using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// Factory of the attached files of requests for quotes (table RFQAttachments).
	/// </summary>
	public class RFQAttachmentFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.QuoteServices.RFQAttachmentFactory";

		private static readonly RFQAttachmentFactory mInstance = new RFQAttachmentFactory();

		public static void Initialize()
		{
			mInstance.Init(new RFQAttachment(), "RFQAttachments");
		}

		protected RFQAttachmentFactory()
		{
		}

		public static RFQAttachmentFactory GetFactory()
		{
			return mInstance;
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return new RFQAttachment(job, this);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new RFQAttachment(job, columnValues, this);
		}
	}
}
