/*
 * Builds and finds the QuoteNote records of the QuoteNotes table through one shared instance,
 * which Initialize must bind to a prototype note and the table name before use. The typed Get and
 * Create methods cast what the NotesFactory base returns. Creation passes a MyCreateCommand, which
 * ties a new note to its quote when one is given.
 */
using System;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// Factory of the notes of each quote (table QuoteNotes).
	/// </summary>
	public class QuoteNoteFactory : NotesFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.QuoteServices.QuoteNoteFactory";

		private static readonly QuoteNoteFactory mInstance = new QuoteNoteFactory();

		public static void Initialize()
		{
			mInstance.Init(new QuoteNote(), "QuoteNotes");
		}

		private QuoteNoteFactory()
		{
		}

		public static QuoteNoteFactory GetFactory()
		{
			return mInstance;
		}

		public QuoteNote GetQuoteNote(Job job, Quote parent)
		{
			// The cast holds because both object-building overrides here return QuoteNote.
			return (QuoteNote)GetNotes(job, parent);
		}

		public QuoteNote CreateQuoteNote(Job job, Quote parent)
		{
			return (QuoteNote)CreateNotes(job, parent);
		}

		protected override Notes CreateNotes(Job job, BusinessObject parent)
		{
			return (Notes)CreateBusinessObject(job, new MyCreateCommand(job, parent), new NotesFactory.GetCommand(parent));
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new QuoteNote(job, columnValues, this);
		}

		protected class MyCreateCommand : CreateCommand
		{
			public MyCreateCommand(Job job, BusinessObject parent) : base(job, parent)
			{
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				// A null parent yields a note with no ParentUID set. A non-null parent is cast to
				// Quote, so a parent of any other type throws InvalidCastException.
				if (Parent == null)
					return new QuoteNote(Job, (QuoteNoteFactory)factory);

				return new QuoteNote(Job, (Quote)Parent, (QuoteNoteFactory)factory);
			}
		}
	}
}
