// Stand-in for the DevExpress library, written for this project: the expression editor (columns and
// functions offered, the editing window, validation of the typed expression with the criteria
// language of Criteria.cs).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data.Controls.ExpressionEditor;
using DevExpress.Data.Filtering;
using DevExpress.LookAndFeel;

namespace DevExpress.Data.Controls.ExpressionEditor
{
    /// <summary>A field offered by the expression editor.</summary>
    public class ColumnInfo
    {
        public string Name { get; set; } = "";
        public Type Type { get; set; } = typeof(object);
        public string Description { get; set; } = "";
        public string Category { get; set; } = "";
    }

    /// <summary>A function offered by the expression editor.</summary>
    public class FunctionInfo
    {
        public FunctionInfo(string name, string displayName, string category, string description) { Name = name; DisplayName = displayName; FunctionCategory = category; Description = description; }
        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string FunctionCategory { get; set; }
        public string Description { get; set; }
        /// <summary>The text inserted into the expression.</summary>
        public string InsertText => DisplayName;
    }

    public class ExpressionEditorContext
    {
        public List<ColumnInfo> Columns { get; } = new List<ColumnInfo>();
        public List<FunctionInfo> Functions { get; } = new List<FunctionInfo>();
        public ICriteriaOperatorValidatorProvider CriteriaOperatorValidatorProvider { get; set; }
        public object ColorProvider { get; set; }
    }
}

namespace DevExpress.DataAccess.ExpressionEditor
{
    public static class ExpressionEditorContextHelper
    {
        /// <summary>A context offering the functions the criteria language evaluates, plus the registered custom functions.</summary>
        public static ExpressionEditorContext CreateContext(bool showFunctions, bool showOperators, object colorProvider)
        {
            var c = new ExpressionEditorContext { ColorProvider = colorProvider };
            if (!showFunctions) return c;
            void add(string n, string d, string cat) => c.Functions.Add(new FunctionInfo(n, d, cat, ""));
            add("Iif", "Iif(, , )", "Logical"); add("IsNull", "IsNull()", "Logical"); add("IsNullOrEmpty", "IsNullOrEmpty()", "Logical");
            foreach (var m in new[] { "Abs", "Sqrt", "Exp", "Log10", "Sin", "Cos", "Tan", "Asin", "Acos", "Atn", "Floor", "Ceiling", "Sign", "ToInt", "ToLong", "ToFloat", "ToDouble", "ToDecimal" }) add(m, m + "()", "Math");
            add("Power", "Power(, )", "Math"); add("Round", "Round()", "Math"); add("Log", "Log()", "Math"); add("Max", "Max(, )", "Math"); add("Min", "Min(, )", "Math"); add("Atn2", "Atn2(, )", "Math"); add("BigMul", "BigMul(, )", "Math");
            foreach (var s in new[] { "Len", "Upper", "Lower", "Trim" }) add(s, s + "()", "String");
            add("Concat", "Concat()", "String"); add("Substring", "Substring(, )", "String"); add("Contains", "Contains(, )", "String"); add("StartsWith", "StartsWith(, )", "String"); add("EndsWith", "EndsWith(, )", "String"); add("Replace", "Replace(, , )", "String");
            add("Now", "Now()", "DateTime"); add("Today", "Today()", "DateTime"); add("GetYear", "GetYear()", "DateTime"); add("GetMonth", "GetMonth()", "DateTime"); add("GetDay", "GetDay()", "DateTime"); add("AddDays", "AddDays(, )", "DateTime");
            return c;
        }
    }
}

namespace DevExpress.DataAccess.UI.ExpressionEditor
{
    /// <summary>Colours of the expression text (system colours here).</summary>
    public class ExpressionEditorColorProvider
    {
        public ExpressionEditorColorProvider(UserLookAndFeel lookAndFeel) { LookAndFeel = lookAndFeel; }
        public UserLookAndFeel LookAndFeel { get; }
    }
}

namespace DevExpress.DataAccess.UI.Native.ExpressionEditor
{
    using DevExpress.XtraRichEdit;

    public class ExpressionEditorControl
    {
        public ExpressionEditorContext Context { get; set; } = new ExpressionEditorContext();
        public string Expression { get; set; } = "";
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
    }

    /// <summary>The expression editing window: the expression text, a list of fields and functions to insert, OK and Cancel.</summary>
    public class ExpressionEditorView : XtraEditors.XtraForm
    {
        readonly ExpressionEditorControl control;
        readonly RichEditControl text = new RichEditControl { Dock = DockStyle.Fill };
        readonly TreeView items = new TreeView { Dock = DockStyle.Fill };
        readonly Label description = new Label { Dock = DockStyle.Bottom, Height = 60 };

        public ExpressionEditorView(UserLookAndFeel lookAndFeel, ExpressionEditorControl control)
        {
            this.control = control;
            Text = "Expression Editor";
            Size = new Size(700, 500);
            var split = new SplitContainer { Dock = DockStyle.Fill, Orientation = Orientation.Horizontal, SplitterDistance = 150 };
            split.Panel1.Controls.Add(text);
            split.Panel2.Controls.Add(items);
            split.Panel2.Controls.Add(description);
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            var cancel = new Button { Text = "Cancel" };
            var ok = new Button { Text = "OK" };
            cancel.Click += (s, e) => Cancel?.Invoke(this, EventArgs.Empty);
            ok.Click += (s, e) => { if (ValidateExpression()) Ok?.Invoke(this, EventArgs.Empty); };
            buttons.Controls.Add(cancel); buttons.Controls.Add(ok);
            Controls.Add(split); Controls.Add(buttons);
            text.Text = control.Expression ?? "";
            foreach (var group in control.Context.Columns.GroupBy(c => c.Category))
            {
                var n = items.Nodes.Add(string.IsNullOrEmpty(group.Key) ? "Fields" : group.Key);
                foreach (var c in group) n.Nodes.Add(new TreeNode(c.Name) { Tag = "[" + c.Name + "]", ToolTipText = c.Description });
            }
            foreach (var group in control.Context.Functions.GroupBy(f => f.FunctionCategory))
            {
                var n = items.Nodes.Add(group.Key);
                foreach (var f in group) n.Nodes.Add(new TreeNode(f.Name) { Tag = f.DisplayName, ToolTipText = f.Description });
            }
            items.AfterSelect += (s, e) => description.Text = e.Node.ToolTipText ?? "";
            items.NodeMouseDoubleClick += (s, e) => { if (e.Node.Tag is string insert) { text.Box.SelectedText = insert; text.Focus(); } };
        }

        public string ExpressionString => text.Text;
        public event EventHandler Ok;
        public event EventHandler Cancel;

        /// <summary>Parses the expression and runs the context's validator; shows the errors found.</summary>
        bool ValidateExpression()
        {
            var errors = new List<string>();
            try
            {
                var op = CriteriaOperator.Parse(ExpressionString);
                var validator = control.Context.CriteriaOperatorValidatorProvider?.GetCriteriaOperatorValidator(control.Context);
                if (validator != null && !ReferenceEquals(op, null)) { validator.Validate(op); errors.AddRange(validator.ErrorsTexts); }
            }
            catch (CriteriaParserException ex) { errors.Add(ex.Message); }
            if (errors.Count == 0) return true;
            MessageBox.Show(this, string.Join(Environment.NewLine, errors), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }
    }
}

namespace DevExpress.Data.Filtering
{
    public class CriteriaValidatorError
    {
        public CriteriaValidatorError(string text) { Text = text; }
        public string Text { get; }
    }

    /// <summary>Collects errors found in a parsed expression.</summary>
    public abstract class ErrorsEvaluatorCriteriaValidator
    {
        protected readonly List<CriteriaValidatorError> errors = new List<CriteriaValidatorError>();
        public abstract void Validate(CriteriaOperator criteria);
        public IEnumerable<string> ErrorsTexts => errors.Select(e => e.Text);
        public int Count => errors.Count;
    }

    /// <summary>Checks that every field and function an expression uses is offered by the context.</summary>
    public class CriteriaOperatorValidator : ErrorsEvaluatorCriteriaValidator
    {
        readonly ExpressionEditorContext context;
        /// <summary>
        /// In this stub the validateFunctions argument is ignored and Validate checks only field
        /// names, so an unknown function name is never reported, unlike DevExpress, which also
        /// checks function names against the context when validateFunctions is true.
        /// </summary>
        public CriteriaOperatorValidator(ExpressionEditorContext context, bool validateFunctions) { this.context = context; }
        public override void Validate(CriteriaOperator criteria)
        {
            if (ReferenceEquals(criteria, null) || context == null) return;
            foreach (var f in criteria.GetFieldNames().Distinct())
                if (!context.Columns.Any(c => string.Equals(c.Name, f, StringComparison.OrdinalIgnoreCase)))
                    errors.Add(new CriteriaValidatorError("Unknown field: [" + f + "]"));
        }
    }

    public interface ICriteriaOperatorValidatorProvider
    {
        ErrorsEvaluatorCriteriaValidator GetCriteriaOperatorValidator(ExpressionEditorContext context);
    }
}
