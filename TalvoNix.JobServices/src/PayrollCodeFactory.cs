/*
 * The single factory for PayrollCode objects, registered under "PayrollCodes" by Initialize, which
 * must run before the instance is used. Codes are created through a CreateCommand paired with a
 * description lookup, and found by description or UID. For inserts it allows copying codes within
 * a job or moving them from another job, and clones each one inside a single batch operation.
 */
using System;
using System.Collections;

namespace TalvoNix.JobServices
{
  public class PayrollCodeFactory : BareDescriptionFactory, IMergeableFactory
  {
    public static void Initialize()
    {
      mInstance.Init(new PayrollCode(), "PayrollCodes");
    }

    private PayrollCodeFactory()
    {
    }

    public static PayrollCodeFactory GetFactory()
    {
      return mInstance;
    }

    /// <summary>
    /// The default object has an empty description.
    /// </summary>
    protected override BusinessObject CreateDefaultBusinessObject(Job job)
    {
      return CreatePayrollCode(job, "");
    }

    public PayrollCode CreatePayrollCode(Job job, string description)
    {
      return (PayrollCode)CreateBusinessObject(job, new PayrollCodeFactory.CreateCommand(job, description), new BareDescriptionFactory.GetCommand(description));
    }

    public PayrollCode GetPayrollCode(Job job, string description)
    {
      return (PayrollCode)GetBusinessObject(job, "Description", description);
    }

    public PayrollCode GetPayrollCode(Job job, Guid UID)
    {
      return (PayrollCode)GetBusinessObject(job, UID);
    }

    protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
    {
      return new PayrollCode(job, columnValues, this);
    }

    /// <summary>
    /// Copy when the source code already belongs to the target job, Move when it belongs to another
    /// job, and None for anything that is not a PayrollCode.
    /// </summary>
    public override BusinessObjectFactory.InsertActionFlags GetAllowedInsertAction(Job job, object source, object dest)
    {
      BusinessObjectFactory.InsertActionFlags action = BusinessObjectFactory.InsertActionFlags.None;
      if (source is PayrollCode)
      {
        if (((BusinessObject)source).JobAttachedTo == job)
        {
          action = BusinessObjectFactory.InsertActionFlags.Copy;
        }
        else
        {
          action = BusinessObjectFactory.InsertActionFlags.Move;
        }
      }
      return action;
    }

    /// <summary>
    /// Skips items that are not PayrollCode and clones that return null, and tells CloneTo whether
    /// the Move flag is set.
    /// </summary>
    protected override ArrayList InsertBusinessObjects(Job job, ArrayList parentObjects, ArrayList objects, BusinessObjectFactory.InsertActionFlags action, Hashtable userResponses)
    {
      object newObject = null;
      ArrayList insertedObjects = new ArrayList();
      BeginBatchOperation(job);
      foreach (object obj in objects)
      {
        if (obj is PayrollCode)
        {
          newObject = ((PayrollCode)obj).CloneTo(job, (action & BusinessObjectFactory.InsertActionFlags.Move) == BusinessObjectFactory.InsertActionFlags.Move);
          if (newObject != null)
          {
            insertedObjects.Add(newObject);
          }
        }
      }
      EndBatchOperation(job);
      return insertedObjects;
    }

    private static readonly PayrollCodeFactory mInstance = new PayrollCodeFactory();

    private class CreateCommand : BareDescriptionFactory.CreateCommand
    {
      public CreateCommand(Job job, string description)
        : base(job, description)
      {
      }

      /// <summary>
      /// Builds the new code from the job and description given to the constructor.
      /// </summary>
      public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
      {
        return new PayrollCode(GetJob(), GetDescription(), (PayrollCodeFactory)factory);
      }
    }
  }
}
