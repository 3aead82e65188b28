/*
 * Builds evaluation contexts for the expression editor. An ExpressionContainer pairs the named
 * values formulas can read with the formulas to evaluate, plus a context assembly and a flag
 * saying whether formulas may refer to other formulas. ExpressionInput flattens assembly inputs
 * into name/value pairs; a table input yields one pair per column. ExpressionFormula carries an
 * expression and a ResultSetter callback, and SetResult formats the result as an invariant-culture
 * string before handing it back. The helper's factory methods differ in which inputs they expose
 * (relationship-scoped, parent-scoped, or those with a Guid.Empty relationship UID) and in where
 * each result is written.
 */
using DevExpress.Data.Filtering;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TalvoNix.CostItemServices.Parametric
{
    public class ExpressionContainer
    {
        public ICostItemAssembly Assembly { get; private set; }
        public ExpressionInput[] Inputs { get; private set; }
        public ExpressionFormula[] Formulas { get; private set; }
        /// <summary>
        /// Set to true only by the two calculation container methods. The input-value, visibility,
        /// default-value and condition containers pass false.
        /// </summary>
        public bool CanFormulasReferenceFormulas { get; private set; }

        public ExpressionContainer(ICostItemAssembly contextAssembly, ExpressionInput[] inputs, ExpressionFormula[] formulas, bool canFormulasReferenceFormulas)
        {
            this.Assembly = contextAssembly;
            this.Inputs = inputs;
            this.Formulas = formulas;
            this.CanFormulasReferenceFormulas = canFormulasReferenceFormulas;
        }
    }

    public class ExpressionInput
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public object Value { get; set; }

        public ExpressionInput()
        { }

        /// <summary>
        /// Scalar input: Value is the input's NumericValue.
        /// </summary>
        public ExpressionInput(ICostItemAssemblyInput valueInput)
        {
            InitializeNumericInput(valueInput);
        }

        /// <summary>
        /// One entry per table column, holding the value of the cell in the input's selected row
        /// for that column.
        /// </summary>
        public ExpressionInput(ICostItemAssemblyInput tableInput, CostItemAssemblyTableColumn column)
        {
            InitializeTableInput(tableInput, column);
        }

        private void InitializeNumericInput(ICostItemAssemblyInput input)
        {
            this.Name = input.Name;
            this.Description = input.Description;
            this.Value = input.NumericValue;
        }

        private void InitializeTableInput(ICostItemAssemblyInput input, CostItemAssemblyTableColumn column)
        {
            // A missing row or cell gives 0 for numeric columns and an empty string for text
            // columns.
            var cell = input.GetTableRow()?.GetCell(column);
            object value = null;
            // Any column type other than Numeric or Text leaves Value null.
            switch ((CostItemAssemblyTableColumn.ColumnType)column.ColumnTypeID)
            {
                case CostItemAssemblyTableColumn.ColumnType.Numeric:
                    value = (cell == null) ? 0 : cell.NumericValue;
                    break;
                case CostItemAssemblyTableColumn.ColumnType.Text:
                    value = cell?.TextValue ?? string.Empty;
                    break;
            }

            // For example, input "Size" and column "Width" give the name "Size.Width";
            // descriptions combine the same way, as "Size description (Width description)".
            this.Name = string.Format("{0}.{1}", input.Name, column.Name);
            this.Description = string.Format("{0} ({1})", input.Description, column.Description);
            this.Value = value;
        }
    }

    public class ExpressionFormula
    {
        public const string ResultErrorString = "?";
        /// <summary>
        /// A string result that matches this display text, ignoring case, is reported as
        /// ResultErrorString.
        /// </summary>
        private static readonly string DevExpressErrorString = DevExpress.Data.UnboundErrorObject.DisplayText;

        public string Name { get; set; }
        public string Description { get; set; }
        public string Expression { get; set; }
        public Action<string> ResultSetter { get; set; }

        public ExpressionFormula()
        { }

        /// <summary>
        /// Does nothing without a setter. A null result and an empty string are both passed on as
        /// null.
        /// </summary>
        public void SetResult(object result)
        {
            if (this.ResultSetter == null)
            {
                return;
            }
            string resultString = FormatResultString(result);
            if (resultString == string.Empty)
            {
                resultString = null;
            }
            this.ResultSetter(resultString);
        }

        /// <summary>
        /// Switches on the runtime type name. Floating-point values use "R", so 0.1 is written as
        /// "0.1". Integer values use "D". Any type not listed becomes "?", while null stays null.
        /// </summary>
        private static string FormatResultString(object formulaResult)
        {
            if (formulaResult == null)
            {
                return null;
            }
            var cultureInfo = UtilityServices.Configuration.ThreadCultureHelper.InvariantCulture;
            var type = formulaResult.GetType().FullName;
            switch (type)
            {
                case "System.Single":
                    return ((Single)formulaResult).ToString("R", cultureInfo);
                case "System.Double":
                    return ((Double)formulaResult).ToString("R", cultureInfo);
                case "System.Int16":
                case "System.UInt16":
                case "System.Int32":
                    // Int16 and UInt16 values are widened to Int32; every value of either type
                    // fits.
                    return Convert.ToInt32(formulaResult).ToString("D", cultureInfo); // can't cast Int16s properly, so just convert to Int32s
                case "System.UInt32":
                    return ((UInt32)formulaResult).ToString("D", cultureInfo);
                case "System.Int64":
                    return Convert.ToInt64(formulaResult).ToString("D", cultureInfo);
                case "System.UInt64":
                    return Convert.ToUInt64(formulaResult).ToString("D", cultureInfo);
                case "System.String":
                    if (string.Equals((string)formulaResult, DevExpressErrorString, StringComparison.OrdinalIgnoreCase))
                    {
                        return ResultErrorString;
                    }
                    return formulaResult.ToString();
                case "System.Decimal":
                    return ((Decimal)formulaResult).ToString(cultureInfo);
                case "System.Boolean":
                    return ((Boolean)formulaResult).ToString(cultureInfo);
                case "System.DateTime":
                    // Converted to UTC first, so "O" gives an ISO 8601 string with a trailing Z,
                    // whatever the source time zone.
                    return ((DateTime)formulaResult).ToUniversalTime().ToString("O", cultureInfo);
                default:
                    return ResultErrorString;
            }
        }
    }

    /// <summary>
    /// Define everything that can possibly go into the Expression Editor here.
    /// </summary>
    internal class ExpressionContainerHelper
    {
        /// <summary>
        /// With a relationship, the inputs and calculations scoped to that relationship are used.
        /// Without one, only the assembly's inputs and calculations whose
        /// CostItemSubAssemblyRelationshipUID is Guid.Empty are used, which are the top-level ones.
        /// </summary>
        internal static ExpressionContainer CreateCostItemAssemblyCalculationFormulaContainer(ICostItemAssembly assembly, CostItemSubAssemblyRelationship relationship, bool isCostItemAssemblyDefinition)
        {
            // Inputs can come from any CostItemAssemblyInput with the same CostItemSubAssemblyRelationshipUID, or environment singleton inputs
            var inputs = relationship?.GetInputs().Cast<ICostItemAssemblyInput>()
                ?? (isCostItemAssemblyDefinition && relationship != null
                    ? relationship.GetCostItemSubAssembly().GetSubordinateCostItemAssembly().GetInputs()
                    : assembly.GetInputs().Where(input => input.CostItemSubAssemblyRelationshipUID == Guid.Empty));

            var calculations = relationship?.GetCalculations().Cast<ICostItemAssemblyCalculation>()
                ?? (isCostItemAssemblyDefinition && relationship != null
                    ? relationship.GetCostItemSubAssembly().GetSubordinateCostItemAssembly().GetCalculations()
                    : assembly.GetCalculations().Where(calculation => calculation.CostItemSubAssemblyRelationshipUID == Guid.Empty));

            var expressionInputArr = CreateExpressionInputs(inputs);
            // Results go to calculation.ResultText. The definition overload below writes
            // DefaultResultText instead.
            var formulaArr = calculations
                .Select(calculation => new ExpressionFormula
                {
                    Name = calculation.Name,
                    Description = calculation.Description,
                    Expression = calculation.Formula,
                    ResultSetter = (result) => { calculation.ResultText = result; }
                })
                .ToArray();

            // The context is the subordinate assembly of the relationship's sub-assembly; without
            // a relationship it falls back to the assembly passed in.
            var contextAssembly = relationship?.GetCostItemSubAssembly().GetSubordinateCostItemAssembly();

            return new ExpressionContainer(contextAssembly ?? assembly, expressionInputArr, formulaArr, true);
        }

        /// <summary>
        /// Uses every input and calculation of the assembly, with no filter by relationship.
        /// </summary>
        internal static ExpressionContainer CreateCostItemAssemblyCalculationFormulaContainer(CostItemAssembly assembly)
        {
            var expressionInputArr = CreateExpressionInputs(assembly.GetInputs());
            var formulaArr = assembly.GetCalculations()
                .Select(calculation => new ExpressionFormula
                {
                    Name = calculation.Name,
                    Description = calculation.Description,
                    Expression = calculation.Formula,
                    ResultSetter = (result) => { calculation.DefaultResultText = result; }
                })
                .ToArray();

            return new ExpressionContainer(assembly, expressionInputArr, formulaArr, true);
        }

        /// <summary>
        /// Evaluates the Formula of each input of this relationship against its parent's input
        /// values. At a root, a definition uses the parent assembly's inputs, and otherwise the
        /// assembly's Guid.Empty-scoped inputs are used. The relationship must be non-null.
        /// </summary>
        internal static ExpressionContainer CreateCostItemAssemblyEmploymentInputValueFormulaContainer(ICostItemAssembly assembly, CostItemSubAssemblyRelationship relationship, bool isCostItemAssemblyDefinition)
        {
            var inputs = relationship.GetParentSubAssemblyRelationship()?.GetInputs().Cast<ICostItemAssemblyInput>()
                ?? (isCostItemAssemblyDefinition
                    ? relationship.GetCostItemSubAssembly().GetParentCostItemAssembly().GetInputs()
                    : assembly.GetInputs().Where(input => input.CostItemSubAssemblyRelationshipUID == Guid.Empty));

            var expressionInputArr = CreateExpressionInputs(inputs);
            var formulaArr = relationship.GetInputs()
                .Select(input => new ExpressionFormula
                {
                    Name = GetTemporaryFormulaName(input.Name),
                    Description = input.Description,
                    Expression = input.Formula,
                    ResultSetter = (result) => { input.FormulaResultText = result; }
                })
                .ToArray();

            return new ExpressionContainer(relationship.GetCostItemSubAssembly().GetParentCostItemAssembly(), expressionInputArr, formulaArr, false);
        }

        internal static ExpressionContainer CreateCostItemAssemblyInputVisibilityContainer(CostItemAssembly assembly)
        {
            var inputs = assembly.GetInputs();
            return CreateCostItemAssemblyInputVisibilityContainer(assembly, inputs, inputs);
        }

        /// <summary>
        /// Groups inputs by relationship UID, giving one container per scope, so a visibility
        /// condition only sees inputs of its own scope. Top-level inputs form the Guid.Empty group.
        /// </summary>
        internal static IEnumerable<ExpressionContainer> CreateCostItemAssemblyInputVisibilityContainers(ICostItemAssembly assembly)
        {
            return assembly.GetInputs().GroupBy(input => input.CostItemSubAssemblyRelationshipUID)
                .Select(inputs => CreateCostItemAssemblyInputVisibilityContainer(assembly, inputs, inputs));
        }

        /// <summary>
        /// The visibility methods pass the same sequence as both the inputs and the formulas, so
        /// every input is readable by every condition. The "^Formula" suffix keeps the formula
        /// names apart from the input names.
        /// </summary>
        private static ExpressionContainer CreateCostItemAssemblyInputVisibilityContainer(ICostItemAssembly assembly, IEnumerable<ICostItemAssemblyInput> visibilityInputs, IEnumerable<ICostItemAssemblyInput> visibilityFormulas)
        {
            var expressionInputArr = CreateExpressionInputs(visibilityInputs);
            var formulaArr = visibilityFormulas
                .Select(input => new ExpressionFormula
                {
                    Name = GetTemporaryFormulaName(input.Name),
                    Description = input.Description,
                    Expression = input.VisibilityCondition,
                    ResultSetter = (result) => { CostItemAssemblyInput.SetVisibilityFromConditionResult(input, result); }
                })
                .ToArray();

            return new ExpressionContainer(assembly, expressionInputArr, formulaArr, false);
        }

        internal static ExpressionContainer CreateCostItemSubAssemblyInputDefaultValueContainer(CostItemSubAssembly subAssembly, CostItemAssemblyEmploymentInput subAssemblyInput)
        {
            // Uses the parent sub-assembly's subordinate assembly when a parent relationship
            // exists, and otherwise the sub-assembly's own parent assembly.
            var assembly = subAssembly.GetParentCostItemAssembly();
            var parentSubAssembly = subAssemblyInput.GetCostItemSubAssemblyRelationship().GetParentSubAssemblyRelationship()?.GetCostItemSubAssembly();
            if (parentSubAssembly != null)
            {
                assembly = parentSubAssembly.GetSubordinateCostItemAssembly();
            }

            var expressionInputArr = CreateExpressionInputs(assembly.GetInputs());
            var formulaArr = new[]
            {
                new ExpressionFormula
                {
                    Name = GetTemporaryFormulaName(subAssemblyInput.Name),
                    Description = subAssemblyInput.Description,
                    Expression = subAssemblyInput.Formula,
                    ResultSetter = (result) => { subAssemblyInput.FormulaResultText = result; }
                }
            };

            return new ExpressionContainer(assembly, expressionInputArr, formulaArr, false);
        }

        /// <summary>
        /// Computes the default employment flag for a sub-assembly from its EmploymentCondition,
        /// reading the parent assembly's inputs.
        /// </summary>
        internal static ExpressionContainer CreateCostItemSubAssemblyConditionContainer(CostItemSubAssembly subAssembly)
        {
            var assembly = subAssembly.GetParentCostItemAssembly();

            var expressionInputArr = CreateExpressionInputs(assembly.GetInputs());
            var formulaArr = new[]
            {
                new ExpressionFormula
                {
                    Name = GetTemporaryFormulaName(subAssembly.UID.ToString()),
                    Description = null,
                    Expression = subAssembly.EmploymentCondition,
                    ResultSetter = (result) =>
                    {
                        bool success;
                        // TryParse accepts "True" or "False" in any case. Null, "?" or any other
                        // text fails and leaves the flag true, so a condition that cannot be
                        // parsed counts as employed.
                        if (!Boolean.TryParse(result, out success))
                        {
                            success = true;
                        }
                        subAssembly.DefaultIsEmployed = success;
                    }
                }
            };

            return new ExpressionContainer(assembly, expressionInputArr, formulaArr, false);
        }

        /// <summary>
        /// Runtime version: the parsed flag goes to resultCallback rather than being stored on the
        /// sub-assembly.
        /// </summary>
        internal static ExpressionContainer CreateCostItemSubAssemblyConditionContainer(CostItemSubAssemblyRelationship relationship, Action<bool> resultCallback)
        {
            var assembly = relationship.GetCostItemSubAssembly().GetParentCostItemAssembly();
            var parentRelationship = relationship.GetParentSubAssemblyRelationship();
            var topLevelEmployment = relationship.GetTopLevelCostItemAssemblyEmployment();
            // The tree counts as an assembly definition when its top-level employment itself has a
            // sub-assembly.
            var isCostItemAssemblyDefinition = topLevelEmployment.GetCostItemSubAssembly() != null;

            // Inputs come from the parent relationship when one exists. At a root, a definition
            // uses the parent assembly's inputs; otherwise the employment's inputs with a
            // Guid.Empty relationship UID are used.
            var inputs = parentRelationship?.GetInputs().Cast<ICostItemAssemblyInput>()
                ?? (isCostItemAssemblyDefinition
                    ? assembly.GetInputs()
                    : topLevelEmployment.GetInputs().Where(input => input.CostItemSubAssemblyRelationshipUID == Guid.Empty));

            var expressionInputArr = CreateExpressionInputs(inputs);
            var formulaArr = new[]
            {
                new ExpressionFormula
                {
                    Name = GetTemporaryFormulaName(relationship.UID.ToString()),
                    Description = null,
                    Expression = relationship.GetCostItemSubAssembly().EmploymentCondition,
                    ResultSetter = (result) =>
                    {
                        bool success;
                        if (!Boolean.TryParse(result, out success))
                        {
                            success = true;
                        }
                        resultCallback(success);
                    }
                }
            };

            return new ExpressionContainer(assembly, expressionInputArr, formulaArr, false);
        }

        internal static string GetTemporaryFormulaName(string objectName)
        {
            // For example, "Length" becomes "Length^Formula".
            return objectName + "^Formula";
        }

        /// <summary>
        /// Create our ExpressionInput class for each Cost Item Assembly Input, including each column of its table.
        /// </summary>
        /// <param name="inputs">The inputs to convert.</param>
        /// <returns>The input expressions.</returns>
        private static ExpressionInput[] CreateExpressionInputs(IEnumerable<ICostItemAssemblyInput> inputs)
        {
            // A table input whose table is null adds nothing. A table with three columns adds
            // three entries, so the result can be longer or shorter than the input sequence.
            var inputList = new List<ExpressionInput>();
            foreach (var input in inputs)
            {
                if (input.IsTableInput)
                {
                    var table = input.GetTable();
                    if (table != null)
                    {
                        foreach (var column in table.GetColumns())
                        {
                            inputList.Add(new ExpressionInput(input, column));
                        }
                    }
                }
                else
                {
                    inputList.Add(new ExpressionInput(input));
                }
            }
            return inputList.ToArray();
        }
    }
}
