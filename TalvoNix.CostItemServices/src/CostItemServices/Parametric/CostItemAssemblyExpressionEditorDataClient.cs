/*
 * Evaluates the formulas of parametric expression containers with DevExpress's
 * ListSourceDataController. Each container input becomes a typed column of a one-row DataTable.
 * Each formula becomes an unbound expression column, which the controller computes against that
 * row. The result is then written back through formula.SetResult. The Update methods open a
 * BatchHelper over the relevant factories and call UpdateFormulaResults for each container. That
 * method requires the business-object thread and points LookupFunction at the container's
 * assembly, clearing it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using TalvoNix.JobServices;

namespace TalvoNix.CostItemServices.Parametric
{
  /// <summary>
  /// Supplies unbound formula columns to the controller and keeps them both in order and by name.
  /// GetUnboundData returns the incoming value unchanged, and SetUnboundData discards writes.
  /// </summary>
  public class CostItemAssemblyExpressionEditorDataClient : IDataControllerData
  {
    private UnboundColumnInfoCollection mCollection = new UnboundColumnInfoCollection();

    /// <summary>
    /// Adding a second column with the same name replaces this entry, but the collection keeps both
    /// columns. GetInfo(name) then returns the later one.
    /// </summary>
    private Dictionary<string, UnboundColumnInfo> mColumnInfoByName = new Dictionary<string, UnboundColumnInfo>();

    public UnboundColumnInfoCollection GetUnboundColumns()
    {
      return mCollection;
    }

    public object GetUnboundData(int listSourceRow1, DataColumnInfo column, object value)
    {
      return value;
    }

    public void SetUnboundData(int listSourceRow1, DataColumnInfo column, object value)
    {
    }

    internal UnboundColumnInfo GetInfo(string fieldName)
    {
      UnboundColumnInfo result;
      mColumnInfoByName.TryGetValue(fieldName, out result);
      return result;
    }

    internal UnboundColumnInfo GetInfo(int fieldIndex)
    {
      // Looks a column up by its position in the order the columns were added.
      return mCollection[fieldIndex];
    }

    public void Add(UnboundColumnInfo info)
    {
      mCollection.Add(info);
      mColumnInfoByName[info.Name] = info;
    }
  }

  internal static class CostItemAssemblyExpressionEvaluator
  {
    /// <summary>
    /// Registers LookupFunction's shared instance and a new PiFunction globally with
    /// CriteriaOperator. Expressions that call them can only be evaluated after this.
    /// </summary>
    internal static void RegisterCustomFunctions()
    {
      CriteriaOperator.RegisterCustomFunction(LookupFunction.Instance);
      CriteriaOperator.RegisterCustomFunction(new PiFunction());
    }

    /// <summary>
    /// Builds one column per input, named by InputName and typed by ValueDotNetType. A repeated
    /// input name throws, either from Columns.Add or from the dictionary.
    /// </summary>
    internal static System.Data.DataTable CreateTable(ExpressionContainer container,
      bool insertValues, out Dictionary<string, string> fieldDescriptions)
    {
      System.Data.DataTable table = new System.Data.DataTable();
      fieldDescriptions = new Dictionary<string, string>();

      var inputItems = GetInputItems(container);
      foreach (ExpressionInputItem item in inputItems)
      {
        table.Columns.Add(item.InputName, item.ValueDotNetType);
        fieldDescriptions.Add(item.InputName, item.InputDescription);
      }

      if (insertValues)
      {
        // Exactly one row is added. Inputs whose data type is neither Decimal nor String are left
        // as DBNull in it.
        System.Data.DataRow row = table.NewRow();
        foreach (ExpressionInputItem item in inputItems)
        {
          switch (item.ValueDataType)
          {
            case ExpressionInputItem.DataTypeOption.Decimal:
              row[item.InputName] = item.ValueDecimal;
              break;
            case ExpressionInputItem.DataTypeOption.String:
              row[item.InputName] = item.ValueString;
              break;

          }
        }
        table.Rows.Add(row);
      }

      return table;
    }

    internal static ListSourceDataController CreateController(ExpressionContainer container,
      System.Data.DataTable table, ref Dictionary<string, string> fieldDescriptions)
    {
      CostItemAssemblyExpressionEditorDataClient dataClient = new CostItemAssemblyExpressionEditorDataClient();
      // Each formula becomes an Object-typed unbound column holding its expression. Its
      // description is added to the same dictionary as the inputs, so a formula named like an
      // input throws ArgumentException.
      foreach (ExpressionFormula formula in container.Formulas)
      {
        var column = new UnboundColumnInfo(formula.Name,
          UnboundColumnType.Object, true, formula.Expression);
        dataClient.Add(column);
        fieldDescriptions.Add(formula.Name, formula.Description);
      }

      ListSourceDataController controller = new ListSourceDataController();
      controller.DataClient = dataClient;
      // DefaultView exposes the table's rows to the controller, so the single value row is row 0.
      controller.ListSource = table.DefaultView;
      return controller;
    }

    private static void UpdateFormulaResults(ExpressionContainer container)
    {
      if (!BusinessObjectRequestProcessor.IsBusinessObjectThread)
      {
        throw BusinessObjectFactory.CreateBOThreadException(
          "Attempt to CalculateFormulaResults from non-BO thread.", null, null, null);
      }

      var formulas = container.Formulas;
      // With no formulas, the method returns before LookupFunction is pointed at the assembly, so
      // nothing needs clearing.
      if (formulas == null || !formulas.Any())
        return;

      try
      {
        // The finally block clears this even when building the table or the controller throws.
        LookupFunction.Instance.SetAssemblyToEvaluate(container.Assembly);

        Dictionary<string, string> fieldDescriptions = null;
        using (System.Data.DataTable table = CreateTable(container, true, out fieldDescriptions))
        using (ListSourceDataController controller = CreateController(container, table, ref fieldDescriptions))
        {
          CostItemAssemblyExpressionEditorDataClient dataClient
            = (CostItemAssemblyExpressionEditorDataClient)controller.DataClient;

          foreach (ExpressionFormula formula in formulas)
          {
            // Each formula is evaluated on its own. A failure sets "?" and the loop goes on. A
            // formula with no matching column keeps its previous result.
            try
            {
              UnboundColumnInfo info = dataClient.GetInfo(formula.Name);
              if (info != null && controller.ContainsColumn(info.Name))
              {
                // Row 0 is the only row, added by CreateTable because insertValues is true.
                object result = controller.GetRowValue(0, info.Name);
                formula.SetResult(result);
              }
            }
            catch 
            {
              formula.SetResult("?");
            }
          }
        }
      }
      finally
      {
        LookupFunction.Instance.ClearAssemblyToEvaluate();
      }
    }

    internal static void UpdateInputVisibility(IEnumerable<ICostItemAssembly> assemblies)
    {
      // An empty sequence returns early, since First below needs an element. The batch is opened
      // on the first assembly's job.
      if (!assemblies.Any())
        return;

      // SelectMany is lazy, so the containers are only built as the loop inside the batch
      // enumerates them.
      var visibilityContainers
        = assemblies.SelectMany(assembly => ExpressionContainerHelper
          .CreateCostItemAssemblyInputVisibilityContainers(assembly));

      using (new BatchHelper(assemblies.First().JobAttachedTo, new BusinessObjectFactory[] {
        CostItemAssemblyInputFactory.GetFactory(),
        CostItemAssemblyEmploymentInputFactory.GetFactory() }))
      {
        foreach (ExpressionContainer container in visibilityContainers)
        {
          UpdateFormulaResults(container);
        }
      }
    }

    internal static void UpdateSubAssemblyInputValues(IEnumerable<ICostItemAssembly> assemblies)
    {
      if (!assemblies.Any())
        return;

      using (new BatchHelper(assemblies.First().JobAttachedTo, new BusinessObjectFactory[] {
        CostItemAssemblyEmploymentInputFactory.GetFactory() }))
      {
        foreach (ICostItemAssembly assembly in assemblies)
        {
          bool isTopLevelAssembly;
          List<CostItemSubAssemblyRelationship> relationships
            = assembly.GetSortedCostItemSubAssemblyRelationships(out isTopLevelAssembly);
          // Relationships are visited in the sorted order. Each container is built for that
          // relationship's top-level employment.
          foreach (CostItemSubAssemblyRelationship relation in relationships)
          {
            UpdateFormulaResults(ExpressionContainerHelper
              .CreateCostItemAssemblyEmploymentInputValueFormulaContainer(
              relation.GetTopLevelCostItemAssemblyEmployment(), relation,
              isTopLevelAssembly));
          }
        }
      }
    }

    internal static void UpdateSubAssemblyEmploymentConditionResult(
      IEnumerable<CostItemAssembly> assemblies)
    {
      if (!assemblies.Any())
        return;

      using (new BatchHelper(assemblies.First().JobAttachedTo, new BusinessObjectFactory[] {
        CostItemSubAssemblyFactory.GetFactory() }))
      {
        foreach (CostItemAssembly assembly in assemblies)
        {
          var allSubAssemblys = assembly.GetSubordinateCostItemSubAssemblies();
          foreach (var subAssembly in allSubAssemblys)
          {
            UpdateFormulaResults(ExpressionContainerHelper
              .CreateCostItemSubAssemblyConditionContainer(subAssembly));
          }
        }
      }
    }

    internal static bool GetSubAssemblyEmploymentConditionResult(
      CostItemSubAssemblyRelationship relationship)
    {
      // An empty employment condition counts as true with no evaluation. Otherwise the callback
      // sets the result. If the formula fails or the callback never runs, the result stays false.
      bool result = false;

      if (String.IsNullOrEmpty(relationship.GetCostItemSubAssembly().EmploymentCondition))
        result = true;
      else
      {
        Action<bool> operation = (r) => result = r;
        UpdateFormulaResults(
          ExpressionContainerHelper
          .CreateCostItemSubAssemblyConditionContainer(relationship, operation));
      }

      return result;
    }

    internal static void UpdateCalculationResults(IEnumerable<ICostItemAssembly> assemblies)
    {
      if (!assemblies.Any())
        return;

      using (new BatchHelper(assemblies.First().JobAttachedTo, new BusinessObjectFactory[] {
        CostItemAssemblyCalculationFactory.GetFactory(),
        CostItemAssemblyEmploymentCalculationFactory.GetFactory() }))
      {
        foreach (ICostItemAssembly assembly in assemblies)
        {
          bool isTopLevelAssembly;
          var relationships = assembly.GetSortedCostItemSubAssemblyRelationships(out isTopLevelAssembly);

          // Relationships are evaluated in the reverse of the sorted order. The top-level
          // assembly's own container is evaluated last, after every relationship.
          relationships.Reverse();
          foreach (CostItemSubAssemblyRelationship relation in relationships)
          {
            UpdateFormulaResults(ExpressionContainerHelper
              .CreateCostItemAssemblyCalculationFormulaContainer(
              assembly, relation, isTopLevelAssembly));
          }

          //  In case top-level one is a sub-assembly !!
          var topLevelAssembly = assembly;
          // When the top-level assembly is an employment, its container is built for the parent
          // assembly of the employment's sub-assembly instead.
          if (isTopLevelAssembly && assembly is CostItemAssemblyEmployment)
            topLevelAssembly = ((CostItemAssemblyEmployment)assembly)
              .GetCostItemSubAssembly().GetParentCostItemAssembly();

          UpdateFormulaResults(ExpressionContainerHelper
            .CreateCostItemAssemblyCalculationFormulaContainer(topLevelAssembly,
            null, isTopLevelAssembly));
        }
      }
    }

    private static List<ExpressionInputItem> GetInputItems(ExpressionContainer container)
    {
      // Copies only the name, description and value of each input. Each item's type properties
      // read by CreateTable are worked out from that value.
      return container.Inputs.Select(input => new ExpressionInputItem()
      {
        InputName = input.Name,
        InputDescription = input.Description,
        Value = input.Value
      }).ToList();
    }
  }
}
