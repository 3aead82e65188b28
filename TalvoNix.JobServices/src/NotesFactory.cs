/*
 * Base factory for Notes business objects, each tied to a parent object through its ParentUID
 * column. Subclasses supply CreateNotes, which the default-object hook calls with no parent, and a
 * CreateCommand built on the job and parent kept here. GetNotes finds notes by parent or by UID,
 * and GetCommand keys on the parent's UID, using Guid.Empty when there is no parent.
 */
using System;

namespace TalvoNix.JobServices
{
  public abstract class NotesFactory : BusinessObjectFactory
  {
    protected abstract Notes CreateNotes(Job job, BusinessObject parent);

    protected NotesFactory()
    {
    }

    protected override BusinessObject CreateDefaultBusinessObject(Job job)
    {
      return CreateNotes(job, null);
    }

    protected Notes GetNotes(Job job, BusinessObject parent)
    {
      // A null parent searches for a null ParentUID.
      return (Notes)GetBusinessObject(job, "ParentUID", parent == null ? null : (object)parent.UID);
    }

    protected Notes GetNotes(Job job, Guid UID)
    {
      return (Notes)GetBusinessObject(job, UID);
    }

    protected class GetCommand : BusinessObjectFactory.GetBusinessObjectCommand
    {
      public GetCommand(BusinessObject parent)
      {
        mColumnValues["ParentUID"] = parent == null ? Guid.Empty : parent.UID;
      }
    }

    protected abstract class CreateCommand : BusinessObjectFactory.CreateBusinessObjectCommand
    {
      private Job mJob;
      private BusinessObject mParent;

      protected CreateCommand(Job job, BusinessObject parent)
      {
        mJob = job;
        mParent = parent;
      }

      protected Job Job
      {
        get
        {
          return mJob;
        }
      }

      protected BusinessObject Parent
      {
        get
        {
          return mParent;
        }
      }

      public override string AlreadyExistsExceptionMessage(BusinessObject businessObject)
      {
        return null;
      }
    }
  }
}
