/*
 * Builds and finds the RFQNote records of the RFQNotes table through one shared instance, which
 * Initialize must bind to a prototype note and the table name before use. The typed Get and Create
 * methods cast what the NotesFactory base returns. Creation passes a MyCreateCommand, which ties a
 * new note to its request when one is given.
 */
using System;

using TalvoNix.JobServices;

namespace TalvoNix.QuoteServices
{
	/// <summary>
	/// Factory of the notes of each request for quotes (table RFQNotes).
	/// </summary>
	public class RFQNoteFactory : NotesFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.QuoteServices.RFQNoteFactory";

		private static readonly RFQNoteFactory mInstance = new RFQNoteFactory();

		public static void Initialize()
		{
			mInstance.Init(new RFQNote(), "RFQNotes");
		}

		private RFQNoteFactory()
		{
		}

		public static RFQNoteFactory GetFactory()
		{
			return mInstance;
		}

		public RFQNote GetRFQNote(Job job, RFQ parent)
		{
			// The cast holds because both object-building overrides here return RFQNote.
			return (RFQNote)GetNotes(job, parent);
		}

		public RFQNote CreateRFQNote(Job job, RFQ parent)
		{
			return (RFQNote)CreateNotes(job, parent);
		}

		protected override Notes CreateNotes(Job job, BusinessObject parent)
		{
			return (Notes)CreateBusinessObject(job, new MyCreateCommand(job, parent), new NotesFactory.GetCommand(parent));
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new RFQNote(job, columnValues, this);
		}

		protected class MyCreateCommand : CreateCommand
		{
			public MyCreateCommand(Job job, BusinessObject parent) : base(job, parent)
			{
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				// A null parent yields a note with no ParentUID set. A non-null parent is cast to
				// RFQ, so any other parent type throws InvalidCastException.
				if (Parent == null)
					return new RFQNote(Job, (RFQNoteFactory)factory);

				return new RFQNote(Job, (RFQ)Parent, (RFQNoteFactory)factory);
			}
		}
	}
}
