using System;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// The notes of one request for quotes (table RFQNotes), on the pattern of the job's other notes (JobNotes,
	/// CostItemNotes): the Text of Notes and the ParentUID of the request for quotes. Written for 015's start-up.
	/// </summary>
	[Serializable]
	public class RFQNote : Notes
	{
		protected internal RFQNote()
		{
		}

		protected internal RFQNote(Job job, RFQNoteFactory factory) : base(job, factory)
		{
		}

		protected internal RFQNote(Job job, RFQ parent, RFQNoteFactory factory) : base(job, factory)
		{
			ParentUID = parent.UID;
		}

		protected internal RFQNote(Job job, object[] columnValues, RFQNoteFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>The UID of the request for quotes; one set of notes each.</summary>
		[DatabaseColumn("ParentUID", SqlDbType.UniqueIdentifier, 16, IsUnique = true, IsOwner = true, FactoryName = RFQFactory.ASSEMBLY_AND_CLASS_NAME)]
		public override Guid ParentUID
		{
			get { return GetColumnGuid("ParentUID"); }
			set { SetColumnValueDirect("ParentUID", value); }
		}
	}
}
