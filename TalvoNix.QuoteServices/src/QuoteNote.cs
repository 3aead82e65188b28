using System;
using System.Data;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// The notes of one quote (table QuoteNotes), on the pattern of the job's other notes (JobNotes,
	/// CostItemNotes): the Text of Notes and the ParentUID of the quote. Written for 015's start-up.
	/// </summary>
	[Serializable]
	public class QuoteNote : Notes
	{
		protected internal QuoteNote()
		{
		}

		protected internal QuoteNote(Job job, QuoteNoteFactory factory) : base(job, factory)
		{
		}

		protected internal QuoteNote(Job job, Quote parent, QuoteNoteFactory factory) : base(job, factory)
		{
			ParentUID = parent.UID;
		}

		protected internal QuoteNote(Job job, object[] columnValues, QuoteNoteFactory factory) : base(job, columnValues, factory)
		{
		}

		/// <summary>The UID of the quote; one set of notes each.</summary>
		[DatabaseColumn("ParentUID", SqlDbType.UniqueIdentifier, 16, IsUnique = true, IsOwner = true, FactoryName = QuoteFactory.ASSEMBLY_AND_CLASS_NAME)]
		public override Guid ParentUID
		{
			get { return GetColumnGuid("ParentUID"); }
			set { SetColumnValueDirect("ParentUID", value); }
		}
	}
}
