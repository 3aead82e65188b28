/*
 * Hosts a DevExpress expression editor in a modal form so the user can edit one cost item assembly
 * formula. ShowEditorDialog builds the editor's field list from the evaluator's table, plus
 * unbound formula columns when formulas may reference formulas, leaving out the named input or
 * formula. It then constructs the dialog, which sets up the validator, the allowed functions and
 * sorted columns. When the embedded view loads, text, key and click events on its rich edit box
 * call UpdateNavigationStatus, which finds the caret's row and column and shows them with the
 * formula length. The editor control, view and status label live in static fields, so these static
 * methods reach the most recently constructed dialog.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Data.Controls.ExpressionEditor;
using DevExpress.Data.Filtering;
using DevExpress.DataAccess.ExpressionEditor;
using DevExpress.DataAccess.UI.ExpressionEditor;
using DevExpress.DataAccess.UI.Native.ExpressionEditor;
using DevExpress.LookAndFeel;
using DevExpress.XtraBars;
using DevExpress.XtraEditors;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Layout;
using DevExpress.XtraRichEdit.API.Native;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.Parametric.GUI
{
  public class CostItemAssemblyExpressionEditorDialog : XtraForm
  {
    #region Event Handlers

    /// <summary>
    /// Setting DialogResult closes the modal form; ShowEditorDialog reads the expression only when
    /// the result is OK.
    /// </summary>
    private void HandleOkButton(object sender, EventArgs e)
    {
      DialogResult = DialogResult.OK;
    }

    private void HandleCancelButton(object sender, EventArgs e)
    {
      DialogResult = DialogResult.Cancel;
    }

    private void View_Load(object sender, EventArgs e)
    {
      // The sender is the embedded view; the first RichEditControl found in its control tree gets
      // the three handlers that keep the status label current.
      ExpressionEditorView view = (ExpressionEditorView)sender;
      Control richEditControl = this.FindControl<RichEditControl>(view);
      richEditControl.TextChanged += RichControl_TextChanged;
      richEditControl.KeyUp += RichControl_KeyUp;
      richEditControl.Click += RichControl_Click;
    }

    /// <summary>
    /// Depth-first search that checks the control itself before its children, returns the first
    /// match and returns null when nothing in the tree is a T.
    /// </summary>
    private T FindControl<T>(Control control) where T : Control
    {
      if (control is T)
      {
        return (T)control;
      }

      foreach (Control c in control.Controls)
      {
        T found = FindControl<T>(c);
        if (found != null)
        {
          return found;
        }
      }

      return default(T);
    }

    public static void UpdateNavigationStatus(RichEditControl richEdit)
    {
      // Before layout formatting finishes there are no rows to walk, so the label keeps its
      // previous text.
      if (richEdit.DocumentLayout.IsDocumentFormattingCompleted)
      {
        CustomLayoutVisitor visitor = new CustomLayoutVisitor(richEdit.Document);

        for (int i = 0; i < richEdit.DocumentLayout.GetPageCount(); i++)
        {
          // Reset zeroes the counters on each page, so RowIndex counts rows within the page that
          // holds the caret; the loop stops at the first such page.
          visitor.Reset();
          LayoutPage page = richEdit.DocumentLayout.GetPage(i);
          visitor.Visit(page);

          if (visitor.IsFound)
          {
            break;
          }
        }

        if (visitor.IsFound)
        {
          // The length comes from the view's expression string. Example: with a limit of 100 and a
          // 30-character expression, the message reports 70 remaining.
          int currentExpressionLength = mExpEditorView.ExpressionString.Length;
          string formulaLengthMessage = string.Format(UIContent.FormulaEditorNavigationRemaining, FormulaLengthLimit - currentExpressionLength);

          // An empty expression uses the format without a length value.
          if (currentExpressionLength > 0)
          {
            mNavigationStatusLabel.Text = string.Format(UIContent.FormulaEditorNavigationStatus3, visitor.RowIndex, visitor.ColIndex, currentExpressionLength, formulaLengthMessage);
          }
          else
          {
            mNavigationStatusLabel.Text = string.Format(UIContent.FormulaEditorNavigationStatus2, visitor.RowIndex, visitor.ColIndex, formulaLengthMessage);
          }
        }
      }
    }

    private void RichControl_Click(object sender, EventArgs e)
    {
      UpdateNavigationStatus((RichEditControl)sender);
    }

    private void RichControl_KeyUp(object sender, KeyEventArgs e)
    {
      RichEditControl richEdit = (RichEditControl)sender;

      // Only caret-moving keys refresh here; typed characters already refresh through TextChanged.
      switch (e.KeyCode)
      {
        case Keys.Right:
        case Keys.Left:
        case Keys.Up:
        case Keys.Down:
        case Keys.Home:
        case Keys.End:
        case Keys.PageDown:
        case Keys.PageUp:
          UpdateNavigationStatus(richEdit);
          break;
      }
    }

    private void RichControl_TextChanged(object sender, EventArgs e)
    {
      UpdateNavigationStatus(sender as RichEditControl);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// Only ShowEditorDialog calls this constructor, and each call replaces the static control,
    /// view and label. The context must exist before the validator provider is set and functions
    /// are removed.
    /// </summary>
    private CostItemAssemblyExpressionEditorDialog(List<IDataColumnInfo> columnInfos, string formulaName, string formulaExpression)
    {
      mExpEditorControl = new ExpressionEditorControl();
      mExpEditorControl.Context = ExpressionEditorContextHelper.CreateContext(true, true, new ExpressionEditorColorProvider(UserLookAndFeel.Default));
      mExpEditorControl.Context.CriteriaOperatorValidatorProvider = new ValidatorProvider(formulaName);

      RemoveProhibitedFunctions();

      // Each entry is cast to CostItemAssemblyExpressionEditorColumn, which is the only type
      // ShowEditorDialog puts in the list. The editor column's Name is the field name rather than
      // the caption.
      foreach (CostItemAssemblyExpressionEditorColumn column in columnInfos)
      {
        var columnToAdd = new ColumnInfo();
        columnToAdd.Type = column.FieldType;
        columnToAdd.Name = column.FieldName;

        // The layout of the hints in the tooltips is not under our control.
        // Therefore we use \n instead of tabs in the descriptions.
        var showResultDescription = UIContent.ExpressionEditorFieldInformation_1 + Environment.NewLine +
                                    UIContent.ExpressionEditorFieldInformation_2 + " " + column.FieldName + Environment.NewLine +
                                    UIContent.ExpressionEditorFieldInformation_3 + " " + column.FieldType + Environment.NewLine + Environment.NewLine +
                                    column.Description;

        columnToAdd.Description = showResultDescription;
        mExpEditorControl.Context.Columns.Add(columnToAdd);
      }

      // Categories affect sorting in the treeview, so we set them all to the same value, then sort by name.
      foreach (ColumnInfo c in mExpEditorControl.Context.Columns)
      {
        c.Category = UIContent.ExpressionEditorColumnCaption;
      }
      mExpEditorControl.Context.Columns.Sort(new ColumnsComparerByName());

      // Like categories, the names affect sorting in the treeview, so we replace them with their display names before that happens.
      foreach (FunctionInfo f in mExpEditorControl.Context.Functions)
      {
        f.Name = f.DisplayName;
      }

      // The expression is set on the control before the view is built around it.
      mExpEditorControl.Expression = formulaExpression;

      mExpEditorView = new ExpressionEditorView(mExpEditorControl.LookAndFeel, mExpEditorControl);
      mExpEditorView.Load += View_Load;
      mExpEditorView.Dock = DockStyle.Fill;
      // A form that is not top-level can be added to this form's Controls as a borderless child
      // that fills the client area.
      mExpEditorView.TopLevel = false;
      mExpEditorView.FormBorderStyle = FormBorderStyle.None;
      mExpEditorView.Visible = true;
      mExpEditorView.Ok += HandleOkButton;
      mExpEditorView.Cancel += HandleCancelButton;
      ClientSize = new Size(705, 501);
      Text = DefaultFormCaptions.CostItemAssemblyExpressionEditorDialog;
      ShowIcon = false;
      StartPosition = FormStartPosition.CenterParent;
      Controls.Add(mExpEditorView);

      mNavigationStatusLabel = new LabelControl();
      // Anchored bottom-left, 10 pixels in from the view's left edge and 35 pixels above its
      // bottom. The label is added to the view itself and brought to the front so it draws over
      // the view's own controls.
      mNavigationStatusLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      mNavigationStatusLabel.Location = new Point(mExpEditorView.Left + 10, mExpEditorView.Bottom - 35);
      mExpEditorView.Controls.Add(mNavigationStatusLabel);
      mNavigationStatusLabel.BringToFront();
    }

    /// <summary>
    /// The Aggregate and DateTime categories are removed first. Each name in
    /// ProhibitedMathFunctions is then matched case-insensitively against DisplayName; only the
    /// first match is removed, and names with no match are ignored.
    /// </summary>
    private void RemoveProhibitedFunctions()
    {
      // Remove prohibited function categories in one fell swoop...
      mExpEditorControl.Context.Functions.RemoveAll((fi) =>
      {
        return fi.FunctionCategory == "Aggregate" || fi.FunctionCategory == "DateTime";
      });

      // ...then remove specific function strings.
      foreach (string functionToRemove in ProhibitedMathFunctions)
      {
        var functionInfo = mExpEditorControl.Context.Functions.FirstOrDefault((fi) =>
        {
          return string.Equals(fi.DisplayName, functionToRemove, StringComparison.OrdinalIgnoreCase);
        });

        if (functionInfo != null)
        {
          mExpEditorControl.Context.Functions.Remove(functionInfo);
        }
      }
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Returns false and leaves expression null when the container or formula is null or the dialog
    /// is cancelled. The table and controller stay alive only while the dialog runs.
    /// </summary>
    public static bool ShowEditorDialog(ExpressionContainer expressionContainer, ExpressionFormula formula, string exceptInputOrFormulaName, out string expression)
    {
      expression = null;
      bool isOKPressed = false;
      Dictionary<string, string> fieldDescriptions;

      if (expressionContainer != null && formula != null)
      {
        using (DataTable dataTable = CostItemAssemblyExpressionEvaluator.CreateTable(expressionContainer, false, out fieldDescriptions))
        using (ListSourceDataController gridDataController = CostItemAssemblyExpressionEvaluator.CreateController(expressionContainer, dataTable, ref fieldDescriptions))
        {
          IEnumerable list = dataTable.Columns;
          // Each table column except exceptInputOrFormulaName becomes an editor column with the
          // DataColumn caption. Its description stays null when fieldDescriptions has no entry for
          // the column.
          List<IDataColumnInfo> columnsInfo = list.OfType<DataColumn>().Where(
            (DataColumn dataColumn) =>
            {
              return dataColumn.ColumnName != exceptInputOrFormulaName;
            }).Select(((DataColumn dataColumn) =>
            {
              fieldDescriptions.TryGetValue(dataColumn.ColumnName, out string description);
              return new CostItemAssemblyExpressionEditorColumn(dataColumn.DataType, dataColumn.ColumnName, dataColumn.Caption, description);
            })).ToList<IDataColumnInfo>();

          // Unbound columns from the controller are offered only when formulas may reference other
          // formulas, and they use their name as the caption.
          if (expressionContainer.CanFormulasReferenceFormulas)
          {
            IEnumerable unboundColumnsInfoList = gridDataController.DataClient.GetUnboundColumns();

            columnsInfo.AddRange(
              unboundColumnsInfoList.OfType<UnboundColumnInfo>().Where(
                (UnboundColumnInfo columnInfo) =>
                {
                  return columnInfo.Name != exceptInputOrFormulaName;
                }).Select(((UnboundColumnInfo columnInfo) =>
                {
                  fieldDescriptions.TryGetValue(columnInfo.Name, out string description);
                  return new CostItemAssemblyExpressionEditorColumn(columnInfo.DataType, columnInfo.Name, columnInfo.Name, description);
                })));
          }

          using (CostItemAssemblyExpressionEditorDialog expressionEditorDialog = new CostItemAssemblyExpressionEditorDialog(columnsInfo, formula.Name, formula.Expression))
          {
            if (expressionEditorDialog.ShowDialog() == DialogResult.OK)
            {
              // The expression is read from the static view inside the using block, before the
              // dialog is disposed.
              expression = mExpEditorView.ExpressionString;
              isOKPressed = true;
            }
          }
        }
      }

      return isOKPressed;
    }

    #endregion

    #region Properties

    /// <summary>
    /// A new array is built on each access. Entries include parentheses because they are compared
    /// against function display names.
    /// </summary>
    private string[] ProhibitedMathFunctions => new string[] { "BigMul(, )", "ToDecimal()", "ToInt()", "ToLong()", "ToFloat()" };

    #endregion

    #region Class Level Members
    /// <summary>
    /// Read once, when the type is initialized, from the length of the factory's "Formula" column.
    /// Both the status message and the validator use it.
    /// </summary>
    public static readonly int FormulaLengthLimit = CostItemAssemblyCalculationFactory.GetFactory().GetColumnInfo("Formula").Length;

    private static LabelControl mNavigationStatusLabel;
    private static ExpressionEditorControl mExpEditorControl;
    private static ExpressionEditorView mExpEditorView;
    #endregion
  }

  /// <summary>
  /// Gives the editor a Validator for each context it validates, carrying the name of the formula
  /// being edited.
  /// </summary>
  class ValidatorProvider : ICriteriaOperatorValidatorProvider
  {
    #region ICriteriaOperatorValidatorProvider Members

    ErrorsEvaluatorCriteriaValidator ICriteriaOperatorValidatorProvider.GetCriteriaOperatorValidator(ExpressionEditorContext context)
    {
      return new Validator(context, mFormulaName);
    }

    #endregion

    #region Private Methods

    public ValidatorProvider(string formulaName)
    {
      mFormulaName = formulaName;
    }

    #endregion

    #region Class Level Members

    private string mFormulaName;

    #endregion
  }

  class Validator : CriteriaOperatorValidator
  {
    #region Public Methods

    public Validator(ExpressionEditorContext context, string formulaName)
      : base(context, true)
    {
      mFormulaName = formulaName;
    }

    /// <summary>
    /// The length check runs only when no self-reference is found, so at most one custom error is
    /// added. Base validation always runs after it.
    /// </summary>
    public override void Validate(CriteriaOperator criteria)
    {
      // Test for basic failures:
      if (DoesFormulaHaveSelfReference(criteria.ToString()))
      {
        errors.Add(new CriteriaValidatorError(UIContent.ErrorFunctionCannotReferToSelf));
      }
      else if (IsNormalizedFormulaTooLong(criteria.ToString()))
      {
        errors.Add(new CriteriaValidatorError(UIContent.ErrorExpressionEditorFormulaTooLong));
      }

      // Validate the normal way as well
      base.Validate(criteria);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// A plain text search on the criteria string. Example: for a formula named Cost, "[Cost] * 2"
    /// matches, but "[CostRate]" does not, because the closing bracket must follow the name.
    /// </summary>
    private bool DoesFormulaHaveSelfReference(string expression)
    {
      // There doesn't seem to be a method to determine the difference
      // between an EvaluatedParameterOperator and an OperandParameter.
      // They both are of type OperandParameter, and the string
      // representation of them just has brackets around them...
      // Look for the brackets and see if the name is a match
      if (expression.Contains(string.Format("[{0}]", mFormulaName)))
      {
        return true;
      }

      return false;
    }

    private bool IsNormalizedFormulaTooLong(string expression)
    {
      // The database wants us to be concerned about the non-normalized
      // version, but using the brute-force approach it's tidier and faster
      // to check the normalized length in the UI (we don't want to prompt for
      // anything we don't have to)

      if (expression.Length > CostItemAssemblyExpressionEditorDialog.FormulaLengthLimit)
      {
        return true;
      }

      return false;
    }

    #endregion

    string mFormulaName;
  }

  /// <summary>
  /// Compares names with string.CompareTo, which orders by the current culture.
  /// </summary>
  class ColumnsComparerByName : IComparer<ColumnInfo>
  {
    public int Compare(ColumnInfo x, ColumnInfo y)
    {
      return x.Name.CompareTo(y.Name);
    }
  }

  /// <summary>
  /// Adapts one table or unbound column to the editor's column interface. Name returns Caption, and
  /// the grid-related members return constants.
  /// </summary>
  public class CostItemAssemblyExpressionEditorColumn : IDataColumnInfo, IDisposable
  {
    #region Public Methods

    /// <summary>
    /// Data column to be used in the expression editor
    /// </summary>
    /// <param name="fieldType">value type</param>
    /// <param name="fieldName">column (field) that used as an alias in the formula result</param>
    /// <param name="caption">How the column is shown in the expressions tree</param>
    /// <param name="description">Column's description</param>
    public CostItemAssemblyExpressionEditorColumn(Type fieldType, string fieldName, string caption, string description)
    {
      Caption = caption;
      FieldType = fieldType;
      FieldName = fieldName;
      Description = description;
    }

    public void Dispose()
    {
      Controller?.Dispose();
    }

    #endregion

    #region IDataColumnInfo Members

    public string Caption { get; private set; }

    public string FieldName { get; private set; }

    public Type FieldType { get; private set; }

    public string Name { get { return Caption; } }

    public string Description { get; private set; }

    #endregion

    #region Grid.IDataColumnInfo Members

    public DataControllerBase Controller { get { return null; } }

    public List<IDataColumnInfo> Columns { get { return null; } }

    public string UnboundExpression { get { return String.Empty; } }

    #endregion
  }

  /// <summary>
  /// Walks the layout rows of one page and counts them until it reaches the row that contains the
  /// caret. RowIndex is 1-based, and ColIndex is the caret's offset from that row's start.
  /// </summary>
  public class CustomLayoutVisitor : LayoutVisitor
  {
    #region Protected Methods

    protected override void VisitRow(LayoutRow row)
    {
      // After the caret row is found, later rows no longer change the counters. Reset clears the
      // counters but not IsFound.
      if (!IsFound)
      {
        RowIndex++;

        if (row.Range.Contains(document.CaretPosition.ToInt()))
        {
          IsFound = true;
          // Example: with the caret at document position 12 in a row that starts at 9, ColIndex is
          // 3.
          ColIndex = document.CaretPosition.ToInt() - row.Range.Start;
        }
      }

      base.VisitRow(row);
    }

    #endregion

    #region Public Methods

    public CustomLayoutVisitor(Document doc)
    {
      document = doc;
      RowIndex = 0;
      ColIndex = 0;
      IsFound = false;
    }

    public void Reset()
    {
      RowIndex = 0;
      ColIndex = 0;
    }

    #endregion

    #region Properties

    public int ColIndex { get; private set; }
    public int RowIndex { get; private set; }
    public bool IsFound { get; private set; }

    #endregion

    #region Class Level Members

    private Document document;

    #endregion
  }
}
