/*
 * Creates, loads and restores assembly input business objects through one shared factory instance,
 * identifying each input by its owning assembly and its name. Initialize registers the prototype
 * object and the "CostItemAssemblyInputs" table, and maps enum names to localized text for the two
 * display columns. Creation passes the base CreateBusinessObject both a create command and a get
 * command built from the same assembly and name. The remaining overrides validate new names, hide
 * the editor actions, build pick lists, renumber display order, fall back to calculation names
 * when matching, and fill a visibility default when upgrading older data.
 */
using System;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TalvoNix.SecurityServices;
using TalvoNix.JobServices;
using TalvoNix.DataFoundationServices;
using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using TalvoNix.CostItemServices;
using TalvoNix.ResourceServices;
using TalvoNix.ActiveDirectoryServices;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.CostItemServices.Parametric
{
  public class CostItemAssemblyInputFactory : BusinessObjectFactory
  {
    public static void Initialize()
    {
      mInstance.Init(new CostItemAssemblyInput(), "CostItemAssemblyInputs");
      // The array is read as flat pairs: each enum name is followed by its localized text, so
      // "Value" maps to CostItemAssemblyInputTypeValue. Adding an enum member means appending a
      // new name and text pair in that order.
      mInstance.AddLocalizedColumnValues("InputTypeText", new string[] { CostItemAssemblyInput.InputType.Value.ToString(),
      UIContent.CostItemAssemblyInputTypeValue, CostItemAssemblyInput.InputType.Table.ToString(), UIContent.CostItemAssemblyInputTypeTable });
      mInstance.AddLocalizedColumnValues("ValidationText", new string[] { CostItemAssemblyInput.ValidationOption.None.ToString(),
        UIContent.CostItemAssemblyInputRangeCheckCriteriaNone,
        CostItemAssemblyInput.ValidationOption.Equal.ToString(),
        UIContent.CostItemAssemblyInputRangeCheckCriteriaEqual,
        CostItemAssemblyInput.ValidationOption.GreaterThan.ToString(),
        UIContent.CostItemAssemblyInputRangeCheckCriteriaGreaterThan,
        CostItemAssemblyInput.ValidationOption.GreaterThanOrEqual.ToString(),
        UIContent.CostItemAssemblyInputRangeCheckCriteriaGreaterThanOrEqual,
        CostItemAssemblyInput.ValidationOption.LessThan.ToString(),
        UIContent.CostItemAssemblyInputRangeCheckCriteriaLessThan,
        CostItemAssemblyInput.ValidationOption.LessThanOrEqual.ToString(),
        UIContent.CostItemAssemblyInputRangeCheckCriteriaLessThanOrEqual,
        CostItemAssemblyInput.ValidationOption.NotEqual.ToString(),
        UIContent.CostItemAssemblyInputRangeCheckCriteriaNotEqual,
        CostItemAssemblyInput.ValidationOption.Between.ToString(),
        UIContent.CostItemAssemblyInputRangeCheckCriteriaBetween,
        CostItemAssemblyInput.ValidationOption.NotBetween.ToString(),
        UIContent.CostItemAssemblyInputRangeCheckCriteriaNotBetween });

    }

    /// <summary>
    /// This is the only instance, because the constructor is private, and Initialize and GetFactory
    /// both work on it.
    /// </summary>
    private static readonly CostItemAssemblyInputFactory mInstance = new CostItemAssemblyInputFactory();

    private CostItemAssemblyInputFactory()
    { }

    public static CostItemAssemblyInputFactory GetFactory()
    {
      return mInstance;
    }

    /// <summary>
    /// Inputs can only be made for a given assembly and name, so no default object is offered.
    /// </summary>
    protected override BusinessObject CreateDefaultBusinessObject(Job job)
    {
      // There isn't any real default object.
      return null;
    }

    /// <summary>
    /// Identifies an existing input by its assembly UID and name, which are the same keys
    /// CreateCommand uses.
    /// </summary>
    protected class GetCommand : GetBusinessObjectCommand
    {
      public GetCommand(CostItemAssembly assembly, string name)
      {
        mColumnValues["CostItemAssemblyUID"] = assembly.UID;
        mColumnValues["Name"] = name;
      }
    }

    /// <summary>
    /// Holds the job, assembly and name until the base factory asks for the new object.
    /// </summary>
    protected class CreateCommand : CreateBusinessObjectCommand
    {
      private Job mJob;
      private CostItemAssembly mAssembly;
      private string mName;

      public CreateCommand(Job job, CostItemAssembly assembly, string name)
      {
        mJob = job;
        mAssembly = assembly;
        mName = name;
      }

      public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
      {
        return new CostItemAssemblyInput(mJob, mAssembly, mName, (CostItemAssemblyInputFactory)factory);
      }

      /// <summary>
      /// Returning false keeps creation from being forced, so the paired get command's lookup still
      /// applies.
      /// </summary>
      public override bool IsAlwaysCreateNew
      {
        get
        {
          return false;
        }
      }
    }
    
    public CostItemAssemblyInput CreateCostItemAssemblyInput(Job job,
      CostItemAssembly assembly,
      string name)
    {
      return (CostItemAssemblyInput)CreateBusinessObject(job,
        new CreateCommand(job, assembly, name), new GetCommand(assembly, name));
    }

    protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
    {
      return new CostItemAssemblyInput(job, columnValues, this);
    }

    public CostItemAssemblyInput GetCostItemAssemblyInput(Job job, Guid UID)
    {
      return (CostItemAssemblyInput)GetBusinessObject(job, UID);
    }

    /// <summary>
    /// Only the Name column is checked, using the assembly factory's variable-name rule, which may
    /// set aborted. Any other column passes with aborted left false.
    /// </summary>
    protected override List<BusinessObject> PreCreateBusinessObjects(Job job,
                                                                     ArrayList defaultParents,
                                                                     string columnName,
                                                                     ref object proposedValue,
                                                                     out bool aborted)
    {
      aborted = false;
      if (columnName == "Name")
      {
        CostItemAssemblyFactory.ValidateVariableNameForCreation(
          proposedValue as string, GetColumnInfo(columnName), ref aborted);
      }
      return null;
    }

    protected override void VerifyIsActionVisible(TalvoNix.SecurityServices.Action action,
                                                  bool isDetail,
                                                  InterfaceFlags chosenInterface,
                                                  ref bool isVisible)
    {
      // These two actions are hidden for every interface and for both detail and list views; all
      // other actions keep the visibility passed in.
      if (action.Identifier == "EditNew" ||
        action.Identifier == "EditOpen")
      {
        isVisible = false;
      }
    }

    protected override void RestoreDeletedObjects(ArrayList undeleteInfos)
    {
      // The job is taken from the first entry and used for the whole batch.
      Job job = ((UndeleteInfo)undeleteInfos[0]).Job;

      using (BatchHelper helper = new BatchHelper(job, this))
      {
        foreach (UndeleteInfo undeleteInfo in undeleteInfos)
        {
          object[] columnValues = undeleteInfo.ColumnValues;
          string inputName = (string)columnValues[GetColumnInfo("Name").mColumnIndex];
          Guid assemblyUID = (Guid)columnValues[GetColumnInfo("CostItemAssemblyUID").mColumnIndex];
          // If the assembly no longer exists, the entry is skipped and the input is not restored.
          CostItemAssembly assembly = CostItemAssemblyFactory.GetFactory().GetCostItemAssembly(job, assemblyUID);

          if (assembly != null)
          {
            // The input is re-created under its original assembly and name first, and then the
            // remaining saved values are restored onto it.
            CostItemAssemblyInput input = CreateCostItemAssemblyInput(job, assembly, inputName);
            this.RestoreDeletedObjectCore(input, undeleteInfo, false);
          }
        }
      }
    }

    protected override bool IsRestorableColumn(ColumnInfo columnInfo)
    {
      // The input type text and the default value are left out of the restore, on top of the
      // columns the base class already excludes.
      return (base.IsRestorableColumn(columnInfo) &&
        columnInfo.mColumnName != "InputTypeText" &&
        columnInfo.mColumnName != "DefaultValue");
    }

    internal void UpdateDisplayOrders(IEnumerable<CostItemAssemblyInput> orderedInputs)
    {
      // This early return is needed because First() below needs an element to supply the job.
      if (!orderedInputs.Any())
      {
        // nothing to do
        return;
      }

      int currentDisplayOrder = 0;
      using (BatchHelper helper = new BatchHelper(orderedInputs.First().JobAttachedTo, this))
      {
        foreach (CostItemAssemblyInput input in orderedInputs)
        {
          // Numbering starts at 1 and follows the order of enumeration, so inputs A, B and C get
          // 1, 2 and 3.
          input.SetColumnValueDirect("DisplayOrder", ++currentDisplayOrder);
        }
      }
    }

    protected override object[] GetPredefinedValuesInternal(string columnName)
    {
      if (columnName == "InputTypeText")
      {
        // The pick list shows the raw enum names, for example "Value" and "Table".
        return Enum.GetNames(typeof(CostItemAssemblyInput.InputType));
      }
      else if (columnName == "ValidationText")
      {
        return Enum.GetNames(typeof(CostItemAssemblyInput.ValidationOption));
      }

      return base.GetPredefinedValuesInternal(columnName);
    }

    protected override object[] GetPredefinedValuesInternal(string columnName, ArrayList businessObjects)
    {
      
      // The job comes from the first input in the selection. With no input or no job, the base
      // list is used instead.
      if (columnName == "TableReference")
      {
        CostItemAssemblyInput input = businessObjects.OfType<CostItemAssemblyInput>().FirstOrDefault();
        Job job = input?.JobAttachedTo;
        if (job != null)
        {
          // Table codes are gathered from tables whose assembly UID is Guid.Empty and from tables
          // of this input's own assembly. The codes are upper-cased and sorted.
          var allTableNames = CostItemAssemblyTableFactory.GetFactory().GetBusinessObjects(job, 
              "CostItemAssemblyUID", Guid.Empty)
            .OfType<CostItemAssemblyTable>()
            .Concat(
              CostItemAssemblyTableFactory.GetFactory().GetBusinessObjects(job, "CostItemAssemblyUID", input.CostItemAssemblyUID)
              .OfType<CostItemAssemblyTable>()
            )
            .Select(x => x.Code.ToUpper())
            .OrderBy(x => x);

          // Duplicate codes are removed only in library jobs. Elsewhere a code present in both
          // sets appears twice.
          var allLocalTableNames = job.IsLibraryJob ? allTableNames.Distinct().ToList() : allTableNames.ToList();

          // Only value-type inputs whose display order is lower than this one's are used, taken in
          // name order. References to their columns are appended after the sorted table codes and
          // are not sorted again.
          foreach (CostItemAssemblyInput otherInput in input.GetCostItemAssembly().GetInputs()
            .Where(x => x.InputTypeID == (int)CostItemAssemblyInput.InputType.Value &&
              x.DisplayOrder < input.DisplayOrder)
            .OrderBy(x => x.Name))
          {
            CostItemAssemblyTable defaultTable = otherInput.GetDefaultTable();

            if (defaultTable != null)
            {
              // Each numeric column of the earlier input's default table adds one reference
              // string, built from the input name and the column name.
              foreach (CostItemAssemblyTableColumn column in defaultTable.GetColumns()
                .Where(x => x.ColumnTypeID == (int)CostItemAssemblyTableColumn.ColumnType.Numeric)
                .OrderBy(x => x.Name))
              {
                // it's okay if we're not on the local job, the Dialog/Navigation refresh logic will filter the results
                allLocalTableNames.Add(CostItemAssemblyInput.GetTableReferenceString(otherInput.Name, column.Name));
              }
            }
          }

          return allLocalTableNames.ToArray();
        }
      }

      return base.GetPredefinedValuesInternal(columnName, businessObjects);
    }

    protected override BusinessObject GetPotentialMatchEx(BusinessObject bo, ColumnInfo info, object newValue)
    {
      // The base match runs first, so a matching input is preferred over a matching calculation.
      BusinessObject result = base.GetPotentialMatchEx(bo, info, newValue);

      if (result == null && info.mColumnName == "Name")
      {
        // If we didn't find a match for the input, see if the value is the name of a calculation
        CostItemAssembly assembly = ((CostItemAssemblyInput)bo).GetCostItemAssembly();

        if (assembly != null)
        {
          // Names are compared without regard to case, so "Area" matches "AREA". The object
          // returned here is a calculation, not an input.
          result = assembly.GetCalculations().FirstOrDefault(x => String.Compare(x.Name, newValue as string, true) == 0);
        }
      }

      return result;
    }

    public override bool HasSecurityFields
    {
      get
      {
        return true;  // depends on the CostItemAssembly's security fields
      }
    }

    protected override void UpgradeData(Job job, string originalVersionNumber, bool isInternalRelease, DataTable table)
    {
      if (BidBuildVersion.IsVersionOlder(originalVersionNumber, "18.0.0.0"))
      {
        foreach (DataRow row in table.Rows)
        {
          // Deleted and detached rows are skipped, because DataRow does not allow their current
          // values to be written. Rows that already hold a value keep it.
          if (row.RowState != DataRowState.Deleted
            && row.RowState != DataRowState.Detached
            && row.IsNull("DefaultIsVisible"))
          {
            row["DefaultIsVisible"] = true;
          }
        }
      }
    }
  }
}
