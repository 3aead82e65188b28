// Stand-in for the DevExpress library, written for this project: tab control (DevExpress.XtraTab over
// the Windows Forms TabControl), unbound expression columns and the list data controller that
// evaluates them (DevExpress.Data), grid localizer strings, the lookup popup's filter.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.XtraTab
{
    public delegate void TabPageChangedEventHandler(object sender, TabPageChangedEventArgs e);
    public class TabPageChangedEventArgs : EventArgs
    {
        public TabPageChangedEventArgs(XtraTabPage prevPage, XtraTabPage page) { PrevPage = prevPage; Page = page; }
        public XtraTabPage PrevPage { get; }
        public XtraTabPage Page { get; }
    }
    public delegate void TabPageChangingEventHandler(object sender, TabPageChangingEventArgs e);
    public class TabPageChangingEventArgs : TabPageChangedEventArgs { public TabPageChangingEventArgs(XtraTabPage prev, XtraTabPage page) : base(prev, page) { } public bool Cancel { get; set; } }

    public class XtraTabPage : TabPage
    {
        public XtraTabPage() { }
        public XtraTabPage(string text) : base(text) { }
        /// <summary>
        /// Setting PageVisible does nothing in this stub, and the getter only tells whether the
        /// page has a parent; in DevExpress, false hides the page's tab.
        /// </summary>
        public bool PageVisible { get => Parent != null; set { } }
        public bool PageEnabled { get => Enabled; set => Enabled = value; }
        public Utils.AppearanceObject Appearance { get; } = new Utils.AppearanceObject();
        public string Tooltip { get => ToolTipText; set => ToolTipText = value; }
    }

    /// <summary>Tab pages (Windows Forms TabControl) with SelectedTabPage / SelectedPageChanged.</summary>
    public class XtraTabControl : TabControl, ISupportInitialize
    {
        public void BeginInit() => SuspendLayout();
        public void EndInit() => ResumeLayout();
        TabPage last;
        public XtraTabPage SelectedTabPage { get => SelectedTab as XtraTabPage; set => SelectedTab = value; }
        public int SelectedTabPageIndex { get => SelectedIndex; set => SelectedIndex = value; }
        /// <summary>
        /// Only an ImageList is kept here, and any other object, such as a DevExpress image
        /// collection, becomes null, while DevExpress accepts both.
        /// </summary>
        public object Images { get => ImageList; set => ImageList = value as ImageList; }
        /// <summary>
        /// ShowTabHeader is stored but never read in this stub, so the tab headers always show; in
        /// DevExpress, False hides them.
        /// </summary>
        public Utils.DefaultBoolean ShowTabHeader { get; set; } = Utils.DefaultBoolean.Default;
        public event TabPageChangedEventHandler SelectedPageChanged;
        public event TabPageChangingEventHandler SelectedPageChanging;
        protected override void OnSelecting(TabControlCancelEventArgs e)
        {
            base.OnSelecting(e);
            var a = new TabPageChangingEventArgs(SelectedTab as XtraTabPage, e.TabPage as XtraTabPage);
            SelectedPageChanging?.Invoke(this, a);
            e.Cancel = a.Cancel;
        }
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            base.OnSelectedIndexChanged(e);
            var prev = last; last = SelectedTab;
            SelectedPageChanged?.Invoke(this, new TabPageChangedEventArgs(prev as XtraTabPage, SelectedTab as XtraTabPage));
        }
    }
}

namespace DevExpress.Data
{
    using DevExpress.Data.Filtering;

    /// <summary>A computed column: its Expression is evaluated per row.</summary>
    public class UnboundColumnInfo
    {
        public UnboundColumnInfo() { }
        public UnboundColumnInfo(string name, UnboundColumnType type, bool readOnly) { Name = name; UnboundType = type; ReadOnly = readOnly; }
        public UnboundColumnInfo(string name, UnboundColumnType type, bool readOnly, string expression) : this(name, type, readOnly) { Expression = expression; }
        public string Name { get; set; } = "";
        public UnboundColumnType UnboundType { get; set; }
        public bool ReadOnly { get; set; }
        public string Expression { get; set; } = "";
        public bool RequireValueConversion { get; set; }
        public Type DataType
        {
            get
            {
                switch (UnboundType)
                {
                    case UnboundColumnType.Integer: return typeof(int);
                    case UnboundColumnType.Decimal: return typeof(decimal);
                    case UnboundColumnType.DateTime: return typeof(DateTime);
                    case UnboundColumnType.String: return typeof(string);
                    case UnboundColumnType.Boolean: return typeof(bool);
                    default: return typeof(object);
                }
            }
        }
    }

    public class UnboundColumnInfoCollection : CollectionBase
    {
        public UnboundColumnInfo this[int index] => (UnboundColumnInfo)List[index];
        public int Add(UnboundColumnInfo info) => List.Add(info);
        public UnboundColumnInfo this[string name] { get { foreach (UnboundColumnInfo i in List) if (i.Name == name) return i; return null; } }
    }

    /// <summary>Supplies the unbound columns (and their stored values) of a data controller.</summary>
    public interface IDataControllerData
    {
        UnboundColumnInfoCollection GetUnboundColumns();
        object GetUnboundData(int listSourceRow1, DataColumnInfo column, object value);
        void SetUnboundData(int listSourceRow1, DataColumnInfo column, object value);
    }

    /// <summary>A column an expression editor offers.</summary>
    public interface IDataColumnInfo
    {
        string Caption { get; }
        string FieldName { get; }
        Type FieldType { get; }
        string Name { get; }
        string UnboundExpression { get; }
        DataControllerBase Controller { get; }
        List<IDataColumnInfo> Columns { get; }
    }

    public abstract class DataControllerBase : IDisposable
    {
        public virtual void Dispose() { }
    }

    /// <summary>Rows of a list plus unbound columns whose expressions (criteria language) are computed from the row's fields.</summary>
    public class ListSourceDataController : DataControllerBase
    {
        IList list = new object[0];
        object listSource;
        PropertyDescriptorCollection props = new PropertyDescriptorCollection(null);

        public IDataControllerData DataClient { get; set; }
        public object ListSource
        {
            get => listSource;
            set { listSource = value; list = value == null ? new object[0] : ListBindingHelper.GetList(value) as IList ?? new object[0]; props = value == null ? new PropertyDescriptorCollection(null) : ListBindingHelper.GetListItemProperties(value); }
        }
        public int ListSourceRowCount => list.Count;

        UnboundColumnInfo Unbound(string name) { var cols = DataClient?.GetUnboundColumns(); if (cols == null) return null; foreach (UnboundColumnInfo c in cols) if (c.Name == name) return c; return null; }

        public bool ContainsColumn(string name) => props.Find(name, false) != null || Unbound(name) != null;

        /// <summary>The value of a bound field or of an unbound column's expression (which may use other columns).</summary>
        public object GetRowValue(int row, string name) => GetRowValue(row, name, new HashSet<string>());

        object GetRowValue(int row, string name, HashSet<string> evaluating)
        {
            var pd = props.Find(name, false) ?? props.Find(name, true);
            if (pd != null) { var v = row >= 0 && row < list.Count ? pd.GetValue(list[row]) : null; return v is DBNull ? null : v; }
            var info = Unbound(name);
            if (info == null) throw new ArgumentException("Column not found: " + name);
            if (!evaluating.Add(name)) return UnboundErrorObject.Value;
            try
            {
                object value;
                try
                {
                    var op = CriteriaOperator.Parse(info.Expression);
                    value = ReferenceEquals(op, null) ? null : op.Evaluate(f => GetRowValue(row, f, evaluating));
                }
                catch (Exception ex) when (!(ex is OutOfMemoryException)) { value = UnboundErrorObject.Value; }
                return DataClient.GetUnboundData(row, new DataColumnInfo(name), value);
            }
            finally { evaluating.Remove(name); }
        }

        public override void Dispose() { list = new object[0]; }
    }
}

namespace DevExpress.XtraGrid.Localization
{
    public enum GridStringId { FindControlFindButton, FindControlClearButton, FindControlFindIncrementalText, FindNullPrompt, MenuColumnSortAscending, MenuColumnSortDescending, MenuColumnClearSorting }

    /// <summary>The grid's UI strings.</summary>
    public class GridLocalizer
    {
        public static GridLocalizer Active { get; set; } = new GridLocalizer();
        public virtual string GetLocalizedString(GridStringId id)
        {
            switch (id)
            {
                case GridStringId.FindControlFindButton: return "Find";
                case GridStringId.FindControlClearButton: return "Clear";
                case GridStringId.FindControlFindIncrementalText: return "Enter text to search...";
                case GridStringId.FindNullPrompt: return "Enter text to search...";
                case GridStringId.MenuColumnSortAscending: return "Sort Ascending";
                case GridStringId.MenuColumnSortDescending: return "Sort Descending";
                default: return "Clear Sorting";
            }
        }
    }
}

namespace DevExpress.XtraEditors.ListControls
{
    /// <summary>The text typed to filter a lookup's drop-down list.</summary>
    public interface ILookUpDataFilter { string FilterPrefix { get; set; } }
}

namespace DevExpress.XtraEditors.Popup
{
    /// <summary>The drop-down of a lookup editor, with its typed-text filter.</summary>
    public class PopupLookUpEditForm : Form
    {
        sealed class PrefixFilter : ListControls.ILookUpDataFilter { public string FilterPrefix { get; set; } }
        public ListControls.ILookUpDataFilter Filter { get; } = new PrefixFilter();
    }
}
