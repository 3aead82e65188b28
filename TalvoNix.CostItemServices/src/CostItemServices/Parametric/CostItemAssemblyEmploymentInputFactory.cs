/*
 * Looks up, creates or refreshes the per-employment records that hold one assembly input's value,
 * using a single shared factory instance. A record is identified by three keys: the employment,
 * the input, and an optional sub-assembly relationship.
 * CreateOrUpdateCostItemAssemblyEmploymentInput first searches on those keys through GetCommand.
 * It builds a new record through CreateCommand only when the search finds nothing. Otherwise it
 * resets the defaults of a record that is not employed. UpgradeData fills missing IsVisible flags
 * in rows saved by versions older than 18.0.0.0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TalvoNix.JobServices;
using TalvoNix.UtilityServices.Configuration;


namespace TalvoNix.CostItemServices.Parametric
{
  public class CostItemAssemblyEmploymentInputFactory : BusinessObjectFactory, ILockedFactory
  {
    /// <summary>
    /// Binds the shared instance to a prototype object and the CostItemAssemblyEmploymentInputs
    /// table through Init.
    /// </summary>
    public static void Initialize()
    {
      mInstance.Init(new CostItemAssemblyEmploymentInput(), "CostItemAssemblyEmploymentInputs");
    }

    //________________________________________________________________________________
    private CostItemAssemblyEmploymentInputFactory()
    {
    }

    //________________________________________________________________________________
    public static CostItemAssemblyEmploymentInputFactory GetFactory()
    {
      return mInstance;
    }

    /// <summary>
    /// The constructor is private, so this field holds the only instance, and GetFactory hands it
    /// out.
    /// </summary>
    private static readonly CostItemAssemblyEmploymentInputFactory mInstance
      = new CostItemAssemblyEmploymentInputFactory();

    //________________________________________________________________________________
    protected class GetCommand : GetBusinessObjectCommand
    {
      /// <summary>
      /// The three UIDs form the lookup key. A missing relationship is stored as Guid.Empty rather
      /// than null, so records with no relationship match each other on the empty GUID.
      /// </summary>
      public GetCommand(CostItemAssemblyEmployment employment, CostItemAssemblyInput input,
        CostItemSubAssemblyRelationship subAssemblyRelationship)
      {
        mColumnValues["CostItemAssemblyEmploymentUID"] = employment.UID;
        mColumnValues["CostItemAssemblyInputUID"] = input.UID;
        mColumnValues["CostItemSubAssemblyRelationshipUID"] 
          = subAssemblyRelationship != null ? subAssemblyRelationship.UID : Guid.Empty;
      }
    }

    //________________________________________________________________________________
    protected class CreateCommand : CreateBusinessObjectCommand
    {
      private Job mJob;
      private CostItemAssemblyEmployment mEmployment;
      private CostItemAssemblyInput mInput;
      private CostItemSubAssemblyRelationship mSubAssemblyRelationship;
      private CostItemAssemblyEmploymentInput mSubAssemblyEmploymentInput;

      /// <summary>
      /// Keeps every argument until NewBusinessObject builds the object. The factory passed there
      /// is cast back to this type for the constructor.
      /// </summary>
      public CreateCommand(Job job, CostItemAssemblyEmployment employment,
        CostItemAssemblyInput input, CostItemSubAssemblyRelationship subAssemblyRelationship,
        CostItemAssemblyEmploymentInput subAssemblyEmploymentInput)
      {
        mJob = job;
        mEmployment = employment;
        mInput = input;
        mSubAssemblyRelationship = subAssemblyRelationship;
        mSubAssemblyEmploymentInput = subAssemblyEmploymentInput;
      }

      public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
      {
        return new CostItemAssemblyEmploymentInput(mJob, mEmployment, mInput,
          mSubAssemblyRelationship, mSubAssemblyEmploymentInput,
          (CostItemAssemblyEmploymentInputFactory)factory);
      }

      public override bool IsAlwaysCreateNew
      {
        get { return false; }
      }

      public override string AlreadyExistsExceptionMessage(BusinessObject businessObject)
      {
        return null;
      }
    }

    //________________________________________________________________________________
    public CostItemAssemblyEmploymentInput CreateOrUpdateCostItemAssemblyEmploymentInput(Job job,
      CostItemAssemblyEmployment employment, CostItemAssemblyInput input,
      CostItemSubAssemblyRelationship subAssemblyRelationship,
      CostItemAssemblyEmploymentInput subAssemblyEmploymentInput)
    {
      // For example, a search that finds nothing leads to a create. A match whose IsEmployed is
      // false gets SetDefaultValue from the input and the parent employment input. A match that is
      // employed is returned as it is. So subAssemblyEmploymentInput is used only when creating or
      // resetting.
      GetCommand getCommand = new GetCommand(employment, input, subAssemblyRelationship);
      CostItemAssemblyEmploymentInput employmentInput = (CostItemAssemblyEmploymentInput)GetBusinessObject(job, getCommand);
      if (employmentInput == null)
      {
        CreateCommand createCommand = new CreateCommand(job, employment, input,
          subAssemblyRelationship, subAssemblyEmploymentInput);
        employmentInput = (CostItemAssemblyEmploymentInput)CreateBusinessObject(job, createCommand, null);
      }
      else if (!employmentInput.IsEmployed)
      {
        employmentInput.SetDefaultValue(input, subAssemblyEmploymentInput);
      }
      return employmentInput;
    }
    //________________________________________________________________________________
    protected override BusinessObject CreateExistingBusinessObject(
      Job job, object[] columnValues)
    {
      // Rebuilds an existing record from the raw column values of its stored row.
      return new CostItemAssemblyEmploymentInput(job, columnValues, this);
    }

    //________________________________________________________________________________
    protected override BusinessObject CreateDefaultBusinessObject(Job job)
    {
      // This type has no default object, so null is returned.
      return null;
    }

    //________________________________________________________________________________
    public CostItemAssemblyEmploymentInput GetCostItemAssemblyEmploymentInput(Job job, Guid UID)
    {
      return (CostItemAssemblyEmploymentInput)GetBusinessObject(job, UID);
    }

    //________________________________________________________________________________
    public IEnumerable<CostItemAssemblyEmploymentInput> GetCostItemAssemblyEmploymentInputs(
      Job job, CostItemAssemblyInput input)
    {
      // Selects every record whose CostItemAssemblyInputUID equals the input's UID. OfType drops
      // any object that is not of this type.
      return GetBusinessObjects(job, "CostItemAssemblyInputUID", input.UID)
        .OfType<CostItemAssemblyEmploymentInput>();
    }

    protected override void UpgradeData(Job job, string originalVersionNumber,
      bool isInternalRelease, DataTable table)
    {
      // Runs only for data saved by a version older than 18.0.0.0. Null IsVisible values become
      // true, so those inputs stay visible.
      if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "18.0.0.0"))
      {
        foreach (DataRow row in table.Rows)
        {
          // Deleted rows are skipped because their current values cannot be read or written.
          // Detached rows are skipped as well.
          if (row.RowState != DataRowState.Deleted && row.RowState != DataRowState.Detached)
          {
            if (row.IsNull("IsVisible"))
              row["IsVisible"] = true;
          }
        }
      }
    }
  }
}
