// Stand-in for the DevExpress library, written for this project: the grid views. BaseView/ColumnView
// hold the rows of the data source (sorted and filtered, addressed by row handle) and the columns;
// GridView shows them in the GridControl's DataGridView, edits cells with the column editors and
// raises the view events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;

namespace DevExpress.XtraGrid.Views.Base
{
    [ToolboxItem(false), DesignTimeVisible(false)]
    public abstract class BaseView : Component, ISupportInitialize
    {
        GridControl gridControl;
        int lockUpdate, initCount;

        public GridControl GridControl
        {
            get => gridControl;
            set { if (gridControl == value) return; var old = gridControl; gridControl = value; OnGridControlChanged(old); }
        }
        protected virtual void OnGridControlChanged(GridControl old) { old?.UnregisterView(this); gridControl?.RegisterView(this); }

        public string Name { get; set; } = "";
        public string LevelName { get; set; } = "";
        public string ViewCaption { get; set; } = "";
        public object Tag { get; set; }
        public BaseView ParentView { get; internal set; }
        public bool IsDetailView => ParentView != null;
        public int SourceRowHandle { get; internal set; } = GridControl.InvalidRowHandle;
        public bool IsLoading => initCount > 0;
        public bool IsPrinting { get; internal set; }
        public bool IsLockUpdate => lockUpdate > 0;
        public bool IsFocusedView => gridControl != null && gridControl.FocusedView == this;
        public bool IsVisible => gridControl != null && gridControl.Visible && (gridControl.MainView == this);
        public virtual bool Editable => true;
        public virtual object DataSource => null;
        public virtual BaseEdit ActiveEditor => null;
        public virtual void CloseEditor() { }
        public virtual bool PostEditor() => true;
        public virtual void ShowEditor() { }
        public virtual void HideEditor() { }
        public BaseView SourceView => ParentView;
        public object SourceRow => (ParentView as ColumnView)?.GetRow(SourceRowHandle);

        public virtual void BeginUpdate() => lockUpdate++;
        public virtual void EndUpdate() { if (lockUpdate > 0) lockUpdate--; if (lockUpdate == 0) LayoutChanged(); }
        public void CancelUpdate() { if (lockUpdate > 0) lockUpdate--; }
        public virtual void BeginDataUpdate() => BeginUpdate();
        public virtual void EndDataUpdate() { EndUpdate(); RefreshData(); }
        public void BeginInit() => initCount++;
        public void EndInit() { if (initCount > 0) initCount--; if (initCount == 0) LayoutChanged(); }
        public virtual void LayoutChanged() { }
        public virtual void RefreshData() { }
        public virtual void Invalidate() => gridControl?.Invalidate(true);
        public void Focus() => gridControl?.Focus();

        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event KeyPressEventHandler KeyPress;
        public event MouseEventHandler MouseDown;
        public event MouseEventHandler MouseUp;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseWheel;
        public event EventHandler MouseEnter;
        public event EventHandler MouseLeave;
        public event EventHandler Click;
        public event EventHandler DoubleClick;
        public event EventHandler GotFocus;
        public event EventHandler LostFocus;
        public event EventHandler DataSourceChanged;
        public event EventHandler Layout;

        protected internal void RaiseKeyDown(KeyEventArgs e) => KeyDown?.Invoke(this, e);
        protected internal void RaiseKeyUp(KeyEventArgs e) => KeyUp?.Invoke(this, e);
        protected internal void RaiseKeyPress(KeyPressEventArgs e) => KeyPress?.Invoke(this, e);
        protected internal void RaiseMouseDown(MouseEventArgs e) => MouseDown?.Invoke(this, e);
        protected internal void RaiseMouseUp(MouseEventArgs e) => MouseUp?.Invoke(this, e);
        protected internal void RaiseMouseMove(MouseEventArgs e) => MouseMove?.Invoke(this, e);
        protected internal void RaiseMouseWheel(MouseEventArgs e) => MouseWheel?.Invoke(this, e);
        protected internal void RaiseMouseEnter(EventArgs e) => MouseEnter?.Invoke(this, e);
        protected internal void RaiseMouseLeave(EventArgs e) => MouseLeave?.Invoke(this, e);
        protected internal void RaiseClick(EventArgs e) => Click?.Invoke(this, e);
        protected internal void RaiseDoubleClick(EventArgs e) => DoubleClick?.Invoke(this, e);
        protected internal void RaiseGotFocus(EventArgs e) => GotFocus?.Invoke(this, e);
        protected internal void RaiseLostFocus(EventArgs e) => LostFocus?.Invoke(this, e);
        protected internal void RaiseDataSourceChanged(EventArgs e) => DataSourceChanged?.Invoke(this, e);
        protected internal void RaiseLayout(EventArgs e) => Layout?.Invoke(this, e);

        /// <summary>Writes the column layout (order, width, sort, group) as XML.</summary>
        public virtual void SaveLayoutToStream(Stream stream) { }
        public virtual void RestoreLayoutFromStream(Stream stream) { }
        public void SaveLayoutToXml(string path) { using (var f = File.Create(path)) SaveLayoutToStream(f); }
        public void RestoreLayoutFromXml(string path) { using (var f = File.OpenRead(path)) RestoreLayoutFromStream(f); }

        public void ShowPrintPreview() => gridControl?.ShowPrintPreview();
        public void Print() => gridControl?.Print();
        public void ExportToXlsx(string path) => gridControl?.ExportToXlsx(path);

        protected override void Dispose(bool disposing)
        {
            if (disposing) GridControl = null;
            base.Dispose(disposing);
        }
    }

    /// <summary>A view with columns over the rows of a list; row handles are positions in the sorted, filtered rows.</summary>
    public abstract class ColumnView : BaseView
    {
        object dataSource;
        IList list = new object[0];
        PropertyDescriptorCollection props = new PropertyDescriptorCollection(null);
        List<int> rows = new List<int>();
        string activeFilterString = "";
        bool activeFilterEnabled = true;
        internal int focusedRowHandle = GridControl.InvalidRowHandle;
        internal GridColumn focusedColumn;
        readonly HashSet<int> selected = new HashSet<int>();

        protected ColumnView() { Columns = new GridColumnCollection(this); DataController = new ViewDataController(this); }

        public GridColumnCollection Columns { get; }
        public ViewDataController DataController { get; }
        public virtual GridColumn CreateColumn() => new GridColumn();
        public override object DataSource => dataSource;
        public IList DataList => list;
        public override bool Editable => OptionsBehaviorBase.Editable && !OptionsBehaviorBase.ReadOnly;
        internal abstract ColumnViewOptionsBehavior OptionsBehaviorBase { get; }

        public IEnumerable<GridColumn> VisibleColumnsOrdered => Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex);

        // ---------------------------------------------------------------- data
        internal void SetDataSource(object source, string member)
        {
            if (list is IBindingList old) old.ListChanged -= HandleListChanged;
            dataSource = source;
            list = source == null ? new object[0] : (ListBindingHelper.GetList(source, member) as IList ?? ToList(ListBindingHelper.GetList(source, member)));
            props = source == null ? new PropertyDescriptorCollection(null) : ListBindingHelper.GetListItemProperties(ListBindingHelper.GetList(source, member), null);
            if (list is IBindingList bl) bl.ListChanged += HandleListChanged;
            if (Columns.Count == 0 && AutoPopulateColumns && source != null) PopulateColumns();
            RaiseDataSourceChanged(EventArgs.Empty);
            RebuildRows(true);
            LayoutChanged();
        }

        static IList ToList(object o) { var a = new ArrayList(); if (o is IEnumerable e) foreach (var x in e) a.Add(x); return a; }
        internal virtual bool AutoPopulateColumns => true;

        void HandleListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged && e.NewIndex >= 0) { OnRowsChanged(false); return; }
            if (e.ListChangedType == ListChangedType.PropertyDescriptorAdded || e.ListChangedType == ListChangedType.PropertyDescriptorDeleted || e.ListChangedType == ListChangedType.PropertyDescriptorChanged)
                props = ListBindingHelper.GetListItemProperties(dataSource);
            RebuildRows(false);
        }

        public void PopulateColumns()
        {
            BeginUpdate();
            try
            {
                Columns.Clear();
                foreach (PropertyDescriptor pd in props)
                {
                    if (typeof(IList).IsAssignableFrom(pd.PropertyType) && pd.PropertyType != typeof(string) && pd.PropertyType != typeof(byte[])) continue;
                    var c = CreateColumn();
                    c.FieldName = pd.Name; c.Name = "col" + pd.Name; c.Caption = pd.DisplayName;
                    Columns.Add(c);
                    c.Visible = pd.IsBrowsable;
                }
            }
            finally { EndUpdate(); }
        }
        public void PopulateColumns(object dataSource) { SetDataSource(dataSource, ""); PopulateColumns(); }

        internal PropertyDescriptor GetProperty(string fieldName) => string.IsNullOrEmpty(fieldName) ? null : props.Find(fieldName, false) ?? props.Find(fieldName, true);
        internal Type GetColumnType(GridColumn c) => c.IsUnbound ? typeof(object) : GetProperty(c.FieldName)?.PropertyType ?? typeof(object);
        internal string GetDefaultCaption(string fieldName) { var pd = GetProperty(fieldName); return pd?.DisplayName ?? SplitCaption(fieldName); }
        static string SplitCaption(string s) { if (string.IsNullOrEmpty(s)) return ""; var sb = new System.Text.StringBuilder(); for (int i = 0; i < s.Length; i++) { if (i > 0 && char.IsUpper(s[i]) && char.IsLower(s[i - 1])) sb.Append(' '); sb.Append(s[i]); } return sb.ToString(); }

        internal object GetListValue(int listIndex, GridColumn column)
        {
            if (listIndex < 0 || listIndex >= list.Count || column == null) return null;
            object row = list[listIndex];
            var pd = GetProperty(column.FieldName);
            if (pd != null && !column.IsUnbound) return pd.GetValue(row);
            var e = new CustomColumnDataEventArgs(column, listIndex, row, null, true);
            CustomUnboundColumnData?.Invoke(this, e);
            return e.Value;
        }

        /// <summary>Recomputes the shown rows (filter, then sort) keeping the focused list row.</summary>
        internal void RebuildRows(bool resetFocus)
        {
            int prevHandle = focusedRowHandle;
            int focusedListIndex = IsDataHandle(focusedRowHandle) ? rows[focusedRowHandle] : -1;
            var filters = Columns.Where(c => !c.FilterInfo.IsEmpty).ToList();
            var crit = activeFilterEnabled && !string.IsNullOrEmpty(activeFilterString) ? Data.Filtering.CriteriaOperator.Parse(activeFilterString) : null;
            var result = new List<int>(list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                bool fits = true;
                foreach (var c in filters)
                {
                    var fi = c.FilterInfo;
                    bool ok = fi.Type == ColumnFilterType.Custom
                        ? (Data.Filtering.CriteriaOperator.Parse(fi.FilterString)?.Fits(f => { var col = Columns.ColumnByFieldName(f); return col != null ? GetListValue(i, col) : GetProperty(f)?.GetValue(list[i]); }) ?? true)
                        : fi.Fits(GetListValue(i, c));
                    if (!ok) { fits = false; break; }
                }
                if (fits && !ReferenceEquals(crit, null)) fits = crit.Fits(f => { var col = Columns.ColumnByFieldName(f); return col != null ? GetListValue(i, col) : GetProperty(f)?.GetValue(list[i]); });
                if (CustomRowFilter != null) { var rf = new RowFilterEventArgs(i, fits); CustomRowFilter(this, rf); if (rf.Handled) fits = rf.Visible; }
                if (fits) result.Add(i);
            }
            var sortCols = Columns.Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex)
                .Concat(Columns.Where(c => c.GroupIndex < 0 && c.SortOrder != ColumnSortOrder.None).OrderBy(c => c.SortIndex)).ToList();
            if (sortCols.Count > 0)
            {
                var keys = sortCols.Select(c => result.ToDictionary(i => i, i => GetListValue(i, c))).ToList();
                var cmp = Comparer.Default;
                result.Sort((a, b) =>
                {
                    for (int k = 0; k < sortCols.Count; k++)
                    {
                        int r = CompareValues(keys[k][a], keys[k][b]);
                        if (r != 0) return sortCols[k].SortOrder == ColumnSortOrder.Descending ? -r : r;
                    }
                    return a.CompareTo(b);
                });
            }
            rows = result;
            BuildGroups();
            selected.RemoveWhere(h => !IsValidRowHandle(h));
            int newHandle = resetFocus || focusedListIndex < 0 ? (rows.Count > 0 ? 0 : GridControl.InvalidRowHandle) : rows.IndexOf(focusedListIndex);
            if (newHandle < 0 && rows.Count > 0) newHandle = Math.Min(Math.Max(prevHandle, 0), rows.Count - 1);
            if (newHandle < 0) newHandle = GridControl.InvalidRowHandle;
            focusedRowHandle = newHandle;
            OnRowsChanged(true);
            if (prevHandle != newHandle) RaiseFocusedRowChanged(prevHandle, newHandle);
        }

        internal static int CompareValues(object a, object b)
        {
            if (a is DBNull) a = null; if (b is DBNull) b = null;
            if (a == null) return b == null ? 0 : -1;
            if (b == null) return 1;
            if (a is string sa && b is string sb) return string.Compare(sa, sb, StringComparison.CurrentCultureIgnoreCase);
            try { if (a.GetType() == b.GetType() && a is IComparable ca) return ca.CompareTo(b); if (IsNumber(a) && IsNumber(b)) return Convert.ToDecimal(a).CompareTo(Convert.ToDecimal(b)); }
            catch (ArgumentException) { } catch (OverflowException) { }
            return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCultureIgnoreCase);
        }
        static bool IsNumber(object o) => o is int || o is long || o is short || o is double || o is float || o is decimal || o is byte;

        /// <summary>Called when rows were added/removed (structure) or only values changed.</summary>
        internal virtual void OnRowsChanged(bool structure) { }
        internal virtual void OnSortChanged() { if (!IsLoading) { StartSorting?.Invoke(this, EventArgs.Empty); RebuildRows(false); EndSorting?.Invoke(this, EventArgs.Empty); } }
        internal void OnColumnFilterChanged(GridColumn c) { RebuildRows(false); ColumnFilterChanged?.Invoke(this, EventArgs.Empty); }
        /// <summary>Lays the columns out again when needed; ColumnChanged's sender is the column that changed.</summary>
        internal virtual void OnColumnChanged(GridColumn c, bool structural) { if (structural && !IsLoading && !IsLockUpdate) LayoutChanged(); ColumnChanged?.Invoke((object)c ?? this, new ColumnEventArgs(c)); }
        internal void RaiseColumnAdded(GridColumn c) { }
        internal virtual void BestFitColumn(GridColumn c) { }
        internal virtual int CalcBestWidth(GridColumn c) => c.Width;
        public override void RefreshData() => RebuildRows(false);

        // ---------------------------------------------------------------- rows
        public int RowCount => rows.Count;
        /// <summary>
        /// DataRowCount and RowCount both give only the number of data rows that pass the filter.
        /// In DevExpress, RowCount also counts the visible group rows.
        /// </summary>
        public int DataRowCount => rows.Count;
        internal bool IsDataHandle(int rowHandle) => rowHandle >= 0 && rowHandle < rows.Count;
        /// <summary>A data row (0..) or a group row (-1, -2, ...).</summary>
        public bool IsValidRowHandle(int rowHandle) => IsDataHandle(rowHandle) || IsGroupRow(rowHandle);
        public bool IsDataRow(int rowHandle) => IsDataHandle(rowHandle);
        public bool IsGroupRow(int rowHandle) => rowHandle < 0 && rowHandle > -1000000 && -rowHandle - 1 < groups.Count;
        public bool IsNewItemRow(int rowHandle) => rowHandle == GridControl.NewItemRowHandle;
        public bool IsFilterRow(int rowHandle) => rowHandle == GridControl.AutoFilterRowHandle;
        public int GetDataSourceRowIndex(int rowHandle) => IsDataHandle(rowHandle) ? rows[rowHandle] : -1;
        public int GetRowHandle(int dataSourceIndex) { int h = rows.IndexOf(dataSourceIndex); return h < 0 ? GridControl.InvalidRowHandle : h; }
        /// <summary>
        /// Here the visible index and the row handle are the same number, and a group row gets -1.
        /// In DevExpress, group rows have their own visible indexes, so once rows are grouped a
        /// data row's visible index differs from its handle.
        /// </summary>
        public int GetVisibleIndex(int rowHandle) => IsDataHandle(rowHandle) ? rowHandle : -1;
        public int GetVisibleRowHandle(int visibleIndex) => IsDataHandle(visibleIndex) ? visibleIndex : GridControl.InvalidRowHandle;
        public object GetRow(int rowHandle) => IsDataHandle(rowHandle) ? list[rows[rowHandle]] : null;
        public DataRow GetDataRow(int rowHandle) => (GetRow(rowHandle) as DataRowView)?.Row ?? GetRow(rowHandle) as DataRow;
        public object GetFocusedRow() => GetRow(FocusedRowHandle);
        public DataRow GetFocusedDataRow() => GetDataRow(FocusedRowHandle);
        public int LocateByValue(string fieldName, object value) { var c = Columns.ColumnByFieldName(fieldName); for (int h = 0; h < rows.Count; h++) if (Equals(c != null ? GetRowCellValue(h, c) : GetProperty(fieldName)?.GetValue(list[rows[h]]), value)) return h; return GridControl.InvalidRowHandle; }

        public object GetRowCellValue(int rowHandle, GridColumn column)
        {
            if (IsGroupRow(rowHandle)) { var g = groups[-rowHandle - 1]; return g.Column == column ? g.Value : null; }
            return IsDataHandle(rowHandle) ? GetListValue(rows[rowHandle], column) : null;
        }
        public object GetRowCellValue(int rowHandle, string fieldName)
        {
            var c = Columns.ColumnByFieldName(fieldName);
            if (c != null) return GetRowCellValue(rowHandle, c);
            return IsDataHandle(rowHandle) ? GetProperty(fieldName)?.GetValue(list[rows[rowHandle]]) : null;
        }
        public object GetListSourceRowCellValue(int listSourceRowIndex, GridColumn column) => GetListValue(listSourceRowIndex, column);
        public object GetListSourceRowCellValue(int listSourceRowIndex, string fieldName) => GetListValue(listSourceRowIndex, Columns.ColumnByFieldName(fieldName) ?? new GridColumn { FieldName = fieldName });
        public object GetFocusedRowCellValue(GridColumn column) => GetRowCellValue(FocusedRowHandle, column);
        public object GetFocusedRowCellValue(string fieldName) => GetRowCellValue(FocusedRowHandle, fieldName);
        public object FocusedValue => GetRowCellValue(FocusedRowHandle, FocusedColumn);

        /// <summary>Writes a value into the row object (through its property) and raises CellValueChanging/CellValueChanged.</summary>
        public void SetRowCellValue(int rowHandle, GridColumn column, object value)
        {
            if (column == null) return;
            if (rowHandle == GridControl.NewItemRowHandle) rowHandle = AddNewRowInternal();
            if (!IsDataHandle(rowHandle)) return;
            // CellValueChanging is raised here for every value set through code. DevExpress raises
            // it only while the user edits a cell in the active editor.
            CellValueChanging?.Invoke(this, new CellValueChangedEventArgs(rowHandle, column, value));
            int listIndex = rows[rowHandle];
            object row = list[listIndex];
            var pd = GetProperty(column.FieldName);
            if (pd != null && !column.IsUnbound)
            {
                if (value is DBNull && pd.PropertyType != typeof(object) && !(row is DataRowView)) value = null;
                value = ConvertTo(value, pd.PropertyType);
                if (row is IEditableObject eo && !(row is DataRowView)) { pd.SetValue(row, value); }
                else pd.SetValue(row, value);
                if (row is DataRowView drv) drv.EndEdit();
            }
            else
            {
                CustomUnboundColumnData?.Invoke(this, new CustomColumnDataEventArgs(column, listIndex, row, value, false));
            }
            CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(rowHandle, column, value));
            OnRowsChanged(false);
        }
        public void SetRowCellValue(int rowHandle, string fieldName, object value) => SetRowCellValue(rowHandle, Columns.ColumnByFieldName(fieldName) ?? new GridColumn { FieldName = fieldName }, value);
        public void SetFocusedRowCellValue(GridColumn column, object value) => SetRowCellValue(FocusedRowHandle, column, value);
        public void SetFocusedRowCellValue(string fieldName, object value) => SetRowCellValue(FocusedRowHandle, fieldName, value);
        public void SetFocusedValue(object value) => SetRowCellValue(FocusedRowHandle, FocusedColumn, value);

        static object ConvertTo(object value, Type t)
        {
            if (value == null || value is DBNull) return t.IsValueType && Nullable.GetUnderlyingType(t) == null ? (value is DBNull ? value : Activator.CreateInstance(t)) : (value is DBNull && t == typeof(object) ? value : null);
            var u = Nullable.GetUnderlyingType(t) ?? t;
            if (u.IsInstanceOfType(value) || u == typeof(object)) return value;
            if (value is string s)
            {
                if (s.Length == 0 && (u.IsValueType)) return Nullable.GetUnderlyingType(t) != null ? null : Activator.CreateInstance(u);
                var conv = TypeDescriptor.GetConverter(u);
                if (conv.CanConvertFrom(typeof(string))) return conv.ConvertFromString(null, System.Globalization.CultureInfo.CurrentCulture, s);
            }
            if (u.IsEnum) return Enum.ToObject(u, value);
            if (value is IConvertible) return Convert.ChangeType(value, u, System.Globalization.CultureInfo.CurrentCulture);
            return value;
        }

        /// <summary>The text a cell shows: its editor's / column's format, then CustomColumnDisplayText.</summary>
        public string GetRowCellDisplayText(int rowHandle, GridColumn column)
        {
            if (column == null) return "";
            object value = GetRowCellValue(rowHandle, column);
            return GetDisplayText(rowHandle, column, value);
        }
        public string GetRowCellDisplayText(int rowHandle, string fieldName) => GetRowCellDisplayText(rowHandle, Columns.ColumnByFieldName(fieldName));
        public string GetRowCellDisplayText(int rowHandle, GridColumn column, object value) => GetDisplayText(rowHandle, column, value);

        internal string GetDisplayText(int rowHandle, GridColumn column, object value)
        {
            var ri = GetRowCellRepositoryItem(rowHandle, column, false);
            string text;
            if (ri is RepositoryItemCheckEdit) text = Convert.ToString(value);
            else if (ri != null) text = ri.GetDisplayText(column.DisplayFormat.FormatType != FormatType.None ? column.DisplayFormat : ri.DisplayFormat, value);
            else text = column.DisplayFormat.GetDisplayText(value);
            if (CustomColumnDisplayText != null)
            {
                var e = new CustomColumnDisplayTextEventArgs(0, column, value, text, GetDataSourceRowIndex(rowHandle));
                CustomColumnDisplayText(this, e);
                text = e.DisplayText;
            }
            return text ?? "";
        }

        /// <summary>The editor settings used for one cell (column editor, else one chosen by the value type).</summary>
        internal virtual RepositoryItem GetRowCellRepositoryItem(int rowHandle, GridColumn column, bool forEditing)
        {
            if (column.ColumnEdit != null) return column.ColumnEdit;
            var t = Nullable.GetUnderlyingType(GetColumnType(column)) ?? GetColumnType(column);
            if (t == typeof(bool)) return DefaultCheck;
            if (forEditing && t == typeof(DateTime)) return new RepositoryItemDateEdit();
            return null;
        }
        static readonly RepositoryItemCheckEdit DefaultCheck = new RepositoryItemCheckEdit();

        // ---------------------------------------------------------------- groups
        /// <summary>A group row: the rows sharing a value of a grouped column (handle -1, -2, ...).</summary>
        internal sealed class GroupInfo
        {
            public int Handle, Level, Parent = GridControl.InvalidRowHandle;
            public GridColumn Column;
            public object Value;
            public string Key;
            public readonly List<int> Children = new List<int>();
            public readonly List<int> DataRows = new List<int>();
        }
        readonly List<GroupInfo> groups = new List<GroupInfo>();
        readonly List<int> topLevel = new List<int>();
        readonly Dictionary<string, bool> expanded = new Dictionary<string, bool>();
        internal List<int> Display { get; private set; }
        internal bool HasGroups => groups.Count > 0;
        internal virtual bool AutoExpandGroups => false;

        void BuildGroups()
        {
            groups.Clear(); topLevel.Clear();
            var groupCols = Columns.Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex).ToList();
            if (groupCols.Count > 0) Build(Enumerable.Range(0, rows.Count).ToList(), 0, null, groupCols, "");
            RebuildDisplay();
        }

        void Build(List<int> handles, int level, GroupInfo parent, List<GridColumn> groupCols, string keyPrefix)
        {
            var target = parent?.Children ?? topLevel;
            if (level == groupCols.Count) { target.AddRange(handles); return; }
            var col = groupCols[level];
            int i = 0;
            while (i < handles.Count)
            {
                object v = GetListValue(rows[handles[i]], col);
                int j = i + 1;
                while (j < handles.Count && CompareValues(GetListValue(rows[handles[j]], col), v) == 0) j++;
                var g = new GroupInfo { Handle = -(groups.Count + 1), Level = level, Column = col, Value = v, Parent = parent?.Handle ?? GridControl.InvalidRowHandle, Key = keyPrefix + "|" + col.FieldName + "=" + Convert.ToString(v) };
                groups.Add(g);
                target.Add(g.Handle);
                var run = handles.GetRange(i, j - i);
                g.DataRows.AddRange(run);
                Build(run, level + 1, g, groupCols, g.Key);
                i = j;
            }
        }

        /// <summary>The shown sequence of rows: group rows, and the children of expanded groups.</summary>
        internal void RebuildDisplay()
        {
            if (groups.Count == 0) { Display = null; return; }
            var d = new List<int>();
            void add(List<int> hs) { foreach (var h in hs) { d.Add(h); if (h < 0 && GetRowExpanded(h)) add(groups[-h - 1].Children); } }
            add(topLevel);
            Display = d;
        }

        public bool GetRowExpanded(int rowHandle) => IsGroupRow(rowHandle) && (expanded.TryGetValue(groups[-rowHandle - 1].Key, out var e) ? e : AutoExpandGroups);
        public void SetRowExpanded(int rowHandle, bool expand) => SetRowExpanded(rowHandle, expand, false);
        public void SetRowExpanded(int rowHandle, bool expand, bool recursive)
        {
            if (!IsGroupRow(rowHandle)) return;
            var g = groups[-rowHandle - 1];
            expanded[g.Key] = expand;
            if (recursive) foreach (var c in g.Children) if (c < 0) SetRowExpanded(c, expand, true);
            RebuildDisplay();
            OnRowsChanged(true);
        }
        public void ExpandAllGroups() { foreach (var g in groups) expanded[g.Key] = true; RebuildDisplay(); OnRowsChanged(true); }
        public void CollapseAllGroups() { foreach (var g in groups) expanded[g.Key] = false; RebuildDisplay(); OnRowsChanged(true); }
        public int GetRowLevel(int rowHandle) => IsGroupRow(rowHandle) ? groups[-rowHandle - 1].Level : Columns.Count(c => c.GroupIndex >= 0);
        public int GetChildRowCount(int rowHandle) => IsGroupRow(rowHandle) ? groups[-rowHandle - 1].Children.Count : 0;
        public int GetChildRowHandle(int rowHandle, int childIndex) => IsGroupRow(rowHandle) && childIndex >= 0 && childIndex < groups[-rowHandle - 1].Children.Count ? groups[-rowHandle - 1].Children[childIndex] : GridControl.InvalidRowHandle;
        public int GetParentRowHandle(int rowHandle)
        {
            if (IsGroupRow(rowHandle)) return groups[-rowHandle - 1].Parent;
            foreach (var g in groups) if (g.Children.Contains(rowHandle)) return g.Handle;
            return GridControl.InvalidRowHandle;
        }
        internal GroupInfo GetGroup(int rowHandle) => IsGroupRow(rowHandle) ? groups[-rowHandle - 1] : null;
        internal object GetGroupRowValue(int rowHandle) => GetGroup(rowHandle)?.Value;

        /// <summary>"Caption: value (count)" and the group summaries.</summary>
        public string GetGroupRowDisplayText(int rowHandle)
        {
            var g = GetGroup(rowHandle);
            if (g == null) return "";
            var text = g.Column.GetCaption() + ": " + GetDisplayText(g.DataRows.FirstOrDefault(), g.Column, g.Value) + " (" + g.DataRows.Count + ")";
            foreach (var item in GroupSummaryItems) text += "  " + item.GetDisplayText(CalcSummary(item, g.DataRows), false);
            return text;
        }
        internal virtual IEnumerable<GridSummaryItem> GroupSummaryItems => Enumerable.Empty<GridSummaryItem>();

        // ---------------------------------------------------------------- focus & selection
        public virtual int FocusedRowHandle
        {
            get => focusedRowHandle;
            set
            {
                if (value != GridControl.NewItemRowHandle && !IsValidRowHandle(value)) value = rows.Count == 0 ? GridControl.InvalidRowHandle : Math.Max(0, Math.Min(rows.Count - 1, value));
                if (value == focusedRowHandle) return;
                int prev = focusedRowHandle;
                focusedRowHandle = value;
                OnFocusedRowMoved();
                RaiseFocusedRowChanged(prev, value);
            }
        }
        internal virtual void OnFocusedRowMoved() { }
        internal void SetFocusedRowSilently(int handle) => focusedRowHandle = handle;
        internal void RaiseFocusedRowChanged(int prev, int now)
        {
            FocusedRowChanged?.Invoke(this, new FocusedRowChangedEventArgs(prev, now));
        }

        public virtual GridColumn FocusedColumn
        {
            get => focusedColumn;
            set { if (value == focusedColumn) return; var prev = focusedColumn; focusedColumn = value; OnFocusedRowMoved(); FocusedColumnChanged?.Invoke(this, new FocusedColumnChangedEventArgs(prev, value)); }
        }
        internal void SetFocusedColumnSilently(GridColumn c) { var prev = focusedColumn; focusedColumn = c; if (prev != c) FocusedColumnChanged?.Invoke(this, new FocusedColumnChangedEventArgs(prev, c)); }

        public void MoveFirst() => FocusedRowHandle = 0;
        public void MoveLast() => FocusedRowHandle = rows.Count - 1;
        public void MoveNext() => FocusedRowHandle = focusedRowHandle + 1;
        public void MovePrev() => FocusedRowHandle = focusedRowHandle - 1;
        public void MoveBy(int delta) => FocusedRowHandle = focusedRowHandle + delta;
        public bool IsFirstRow => focusedRowHandle == 0;
        public bool IsLastRow => focusedRowHandle == rows.Count - 1;

        internal abstract bool MultiSelect { get; }
        public virtual int[] GetSelectedRows()
        {
            if (!MultiSelect) return IsValidRowHandle(focusedRowHandle) ? new[] { focusedRowHandle } : new int[0];
            SyncSelectionFromUi();
            return selected.Where(IsValidRowHandle).OrderBy(h => h).ToArray();
        }
        public int SelectedRowsCount => GetSelectedRows().Length;
        public bool IsRowSelected(int rowHandle) => MultiSelect ? GetSelectedRows().Contains(rowHandle) : rowHandle == focusedRowHandle;
        public void SelectRow(int rowHandle) { if (!IsValidRowHandle(rowHandle)) return; SyncSelectionFromUi(); if (selected.Add(rowHandle)) OnSelectionChangedByCode(); }
        public void UnselectRow(int rowHandle) { SyncSelectionFromUi(); if (selected.Remove(rowHandle)) OnSelectionChangedByCode(); }
        public void SelectRange(int start, int end) { SyncSelectionFromUi(); for (int h = Math.Min(start, end); h <= Math.Max(start, end); h++) if (IsDataHandle(h)) selected.Add(h); OnSelectionChangedByCode(); }
        public virtual void SelectAll() { for (int h = 0; h < rows.Count; h++) selected.Add(h); OnSelectionChangedByCode(); }
        public void ClearSelection() { if (selected.Count == 0 && !HasUiSelection) return; selected.Clear(); OnSelectionChangedByCode(); }
        internal HashSet<int> SelectedSet => selected;
        internal virtual void SyncSelectionFromUi() { }
        internal virtual bool HasUiSelection => false;
        internal virtual void OnSelectionChangedByCode() => RaiseSelectionChanged();
        internal void RaiseSelectionChanged() => SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());

        // ---------------------------------------------------------------- filter & sort
        /// <summary>The filters of the view: the column filters and the filter string.</summary>
        public ViewFilter ActiveFilter => new ViewFilter(this);
        public string ActiveFilterString { get => activeFilterString; set { activeFilterString = value ?? ""; RebuildRows(false); ColumnFilterChanged?.Invoke(this, EventArgs.Empty); } }
        public bool ActiveFilterEnabled { get => activeFilterEnabled; set { activeFilterEnabled = value; RebuildRows(false); } }
        public Data.Filtering.CriteriaOperator ActiveFilterCriteria { get => Data.Filtering.CriteriaOperator.Parse(activeFilterString); set => ActiveFilterString = value?.ToString() ?? ""; }
        public void ClearColumnsFilter() { BeginUpdate(); foreach (var c in Columns) c.FilterInfo = ColumnFilterInfo.Empty; activeFilterString = ""; EndUpdate(); RebuildRows(false); ColumnFilterChanged?.Invoke(this, EventArgs.Empty); }
        public Grid.GridColumnReadOnlyCollection SortedColumns => new Grid.GridColumnReadOnlyCollection(Columns.Where(c => c.SortOrder != ColumnSortOrder.None).OrderBy(c => c.SortIndex));
        public void ClearSorting() { foreach (var c in Columns) c.SetSortDirect(ColumnSortOrder.None, -1); OnSortChanged(); }

        // ---------------------------------------------------------------- rows add/delete
        internal int AddNewRowInternal()
        {
            if (!(list is IBindingList bl) || !bl.AllowNew) return GridControl.InvalidRowHandle;
            // The new item is committed at once through EndEdit and then focused as an ordinary
            // data row. DevExpress keeps a new row pending until the row is updated or the edit is
            // cancelled.
            object row = bl.AddNew();
            (row as IEditableObject)?.EndEdit();
            RebuildRows(false);
            int h = GetRowHandle(list.IndexOf(row));
            if (h >= 0) { FocusedRowHandle = h; InitNewRow?.Invoke(this, new Grid.InitNewRowEventArgs(h)); }
            return h;
        }
        public void AddNewRow() => AddNewRowInternal();
        public void DeleteRow(int rowHandle)
        {
            if (!IsDataHandle(rowHandle)) return;
            int i = rows[rowHandle];
            if (list is IBindingList bl && !bl.AllowRemove) return;
            list.RemoveAt(i);
            if (!(list is IBindingList)) RebuildRows(false);
        }
        public void DeleteSelectedRows() { foreach (var h in GetSelectedRows().OrderByDescending(h => h).Select(h => rows[h]).ToList()) list.RemoveAt(h); if (!(list is IBindingList)) RebuildRows(false); }

        // ---------------------------------------------------------------- editing (implemented by GridView)
        public object EditingValue { get => ActiveEditor?.EditValue; set { if (ActiveEditor != null) ActiveEditor.EditValue = value; } }
        public bool IsEditing => ActiveEditor != null;
        public override bool PostEditor() => true;
        public override void CloseEditor() { if (PostEditor()) HideEditor(); }
        public virtual bool UpdateCurrentRow() { if (!PostEditor()) return false; var row = GetFocusedRow(); (row as IEditableObject)?.EndEdit(); return true; }
        public void CancelUpdateCurrentRow() { HideEditor(); (GetFocusedRow() as IEditableObject)?.CancelEdit(); }
        /// <summary>
        /// Both methods ignore their key argument and only open the editor. DevExpress passes that
        /// key or key press on to the editor it opens, so the typed character is not lost.
        /// </summary>
        public void ShowEditorByKey(KeyEventArgs e) => ShowEditor();
        public void ShowEditorByKeyPress(KeyPressEventArgs e) => ShowEditor();
        public void RefreshEditor(bool updateEditorValue) { if (ActiveEditor != null && updateEditorValue) ActiveEditor.EditValue = FocusedValue; }

        /// <summary>
        /// The row handle is ignored, and every row is refreshed through OnRowsChanged(false). In
        /// DevExpress, only the given row is redrawn.
        /// </summary>
        public virtual void RefreshRow(int rowHandle) => OnRowsChanged(false);
        public void RefreshRowCell(int rowHandle, GridColumn column) => RefreshRow(rowHandle);
        public void InvalidateRow(int rowHandle) => RefreshRow(rowHandle);
        public void InvalidateRows() => OnRowsChanged(false);
        public void InvalidateRowCell(int rowHandle, GridColumn column) => RefreshRow(rowHandle);
        public void InvalidateColumnHeader(GridColumn column) => Invalidate();

        // ---------------------------------------------------------------- summaries
        /// <summary>Computes a summary over the shown rows (or the given rows).</summary>
        internal object CalcSummary(GridSummaryItem item, IEnumerable<int> handles)
        {
            var hs = (handles ?? Enumerable.Range(0, rows.Count)).ToList();
            var col = Columns.ColumnByFieldName(item.FieldName);
            Func<int, object> val = h => col != null ? GetRowCellValue(h, col) : GetRowCellValue(h, item.FieldName);
            switch (item.SummaryType)
            {
                case SummaryItemType.None: return null;
                case SummaryItemType.Count: return hs.Count;
                case SummaryItemType.Custom:
                    {
                        var e = new CustomSummaryEventArgs(0, null, CustomSummaryProcess.Start, item, -1);
                        CustomSummaryCalculate?.Invoke(this, e);
                        foreach (var h in hs)
                        {
                            var ec = new CustomSummaryEventArgs(h, val(h), CustomSummaryProcess.Calculate, item, -1) { TotalValue = e.TotalValue, Row = GetRow(h) };
                            ec.ValueGetter = f => GetRowCellValue(h, f);
                            CustomSummaryCalculate?.Invoke(this, ec);
                            e.TotalValue = ec.TotalValue;
                        }
                        var ef = new CustomSummaryEventArgs(0, null, CustomSummaryProcess.Finalize, item, -1) { TotalValue = e.TotalValue };
                        CustomSummaryCalculate?.Invoke(this, ef);
                        return ef.TotalValue;
                    }
            }
            var nums = hs.Select(val).Where(v => v != null && !(v is DBNull)).ToList();
            switch (item.SummaryType)
            {
                case SummaryItemType.Sum: return nums.Sum(v => ToDecimal(v));
                case SummaryItemType.Average: return nums.Count == 0 ? (object)null : nums.Average(v => ToDecimal(v));
                case SummaryItemType.Min: return nums.Count == 0 ? null : nums.OrderBy(v => v, Comparer<object>.Create(CompareValues)).First();
                case SummaryItemType.Max: return nums.Count == 0 ? null : nums.OrderBy(v => v, Comparer<object>.Create(CompareValues)).Last();
            }
            return null;
        }
        static decimal ToDecimal(object v) { try { return Convert.ToDecimal(v); } catch (FormatException) { return 0; } catch (InvalidCastException) { return 0; } catch (OverflowException) { return 0; } }

        // ---------------------------------------------------------------- layout persistence
        public override void SaveLayoutToStream(Stream stream)
        {
            var doc = new XElement("Layout", Columns.Select(c => new XElement("Column",
                new XAttribute("Name", c.Name ?? ""), new XAttribute("FieldName", c.FieldName), new XAttribute("VisibleIndex", c.VisibleIndex),
                new XAttribute("Width", c.Width), new XAttribute("SortOrder", c.SortOrder), new XAttribute("SortIndex", c.SortIndex), new XAttribute("GroupIndex", c.GroupIndex))));
            doc.Save(stream);
        }
        public override void RestoreLayoutFromStream(Stream stream)
        {
            var doc = XElement.Load(stream);
            BeginUpdate();
            try
            {
                foreach (var x in doc.Elements("Column"))
                {
                    var c = Columns.ColumnByName((string)x.Attribute("Name")) ?? Columns.ColumnByFieldName((string)x.Attribute("FieldName"));
                    if (c == null) continue;
                    c.Width = (int)x.Attribute("Width");
                    c.SetSortDirect((ColumnSortOrder)Enum.Parse(typeof(ColumnSortOrder), (string)x.Attribute("SortOrder")), (int)x.Attribute("SortIndex"));
                    c.GroupIndex = (int)x.Attribute("GroupIndex");
                }
                foreach (var x in doc.Elements("Column").OrderBy(x => (int)x.Attribute("VisibleIndex")))
                {
                    var c = Columns.ColumnByName((string)x.Attribute("Name")) ?? Columns.ColumnByFieldName((string)x.Attribute("FieldName"));
                    if (c != null) c.VisibleIndex = (int)x.Attribute("VisibleIndex");
                }
            }
            finally { EndUpdate(); }
            RebuildRows(false);
        }

        // ---------------------------------------------------------------- events
        public event FocusedRowChangedEventHandler FocusedRowChanged;
        public event FocusedColumnChangedEventHandler FocusedColumnChanged;
        public event CellValueChangedEventHandler CellValueChanged;
        public event CellValueChangedEventHandler CellValueChanging;
        public event SelectionChangedEventHandler SelectionChanged;
        public event CancelEventHandler ShowingEditor;
        public event EventHandler ShownEditor;
        public event EventHandler HiddenEditor;
        public event BaseContainerValidateEditorEventHandler ValidatingEditor;
        public event InvalidValueExceptionEventHandler InvalidValueException;
        public event ValidateRowEventHandler ValidateRow;
        public event RowObjectEventHandler RowUpdated;
        public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;
        public event CustomColumnDataEventHandler CustomUnboundColumnData;
        /// <summary>Decides, row by row, whether a row of the data source is shown (set Handled to override the filters).</summary>
        public event RowFilterEventHandler CustomRowFilter;
        public event EventHandler ColumnFilterChanged;
        public event Grid.InitNewRowEventHandler InitNewRow;
        public event ColumnEventHandler ColumnChanged;
        public event ColumnEventHandler ColumnWidthChanged;
        public event EventHandler StartSorting;
        public event EventHandler EndSorting;
        public event EventHandler RowCountChanged;
        public event CustomSummaryEventHandler CustomSummaryCalculate;

        internal bool RaiseShowingEditor() { var e = new CancelEventArgs(); ShowingEditor?.Invoke(this, e); return !e.Cancel; }
        internal void RaiseShownEditor() => ShownEditor?.Invoke(this, EventArgs.Empty);
        internal void RaiseHiddenEditor() => HiddenEditor?.Invoke(this, EventArgs.Empty);
        internal BaseContainerValidateEditorEventArgs RaiseValidatingEditor(object value) { var e = new BaseContainerValidateEditorEventArgs(value); ValidatingEditor?.Invoke(this, e); return e; }
        internal bool RaiseInvalidValue(string errorText, object value)
        {
            var e = new InvalidValueExceptionEventArgs(errorText, value);
            InvalidValueException?.Invoke(this, e);
            return e.ExceptionMode == ExceptionMode.DisplayError;
        }
        internal bool RaiseValidateRow(int h) { if (ValidateRow == null) return true; var e = new ValidateRowEventArgs(h, GetRow(h)); ValidateRow(this, e); if (!e.Valid && !string.IsNullOrEmpty(e.ErrorText)) MessageBox.Show(e.ErrorText); return e.Valid; }
        internal void RaiseRowUpdated(int h) => RowUpdated?.Invoke(this, new RowObjectEventArgs(h, GetRow(h)));
        internal void RaiseColumnWidthChanged(GridColumn c) => ColumnWidthChanged?.Invoke(this, new ColumnEventArgs(c));
        internal void RaiseRowCountChanged() => RowCountChanged?.Invoke(this, EventArgs.Empty);
        internal bool HasCustomColumnDisplayText => CustomColumnDisplayText != null;
    }

    public enum ExceptionMode { DisplayError, ThrowException, NoAction, Ignore }
    public delegate void InvalidValueExceptionEventHandler(object sender, InvalidValueExceptionEventArgs e);
    public class InvalidValueExceptionEventArgs : EventArgs
    {
        public InvalidValueExceptionEventArgs(string errorText, object value) { ErrorText = errorText; Value = value; }
        public string ErrorText { get; set; }
        public object Value { get; }
        public ExceptionMode ExceptionMode { get; set; } = ExceptionMode.DisplayError;
        public string WindowCaption { get; set; } = "";
    }

    public class ColumnViewOptionsBehavior
    {
        public bool Editable { get; set; } = true;
        public bool ReadOnly { get; set; }
        public bool AutoPopulateColumns { get; set; } = true;
        public bool AllowIncrementalSearch { get; set; }
        public bool FocusLeaveOnTab { get; set; }
        public bool CacheValuesOnRowUpdating { get; set; }
        public EditorShowMode EditorShowMode { get; set; }
        public bool AutoUpdateTotalSummary { get; set; } = true;
        public bool CloseEditorOnLostFocus { get; set; } = true;
        public bool ImmediateUpdateRowPosition { get; set; } = true;
    }
    public enum EditorShowMode { Default, MouseDown, MouseUp, Click, MouseDownFocused, DoubleClick }

    /// <summary>The view's data access: sorted rows, group values and the list source.</summary>
    public class ViewDataController
    {
        readonly ColumnView view;
        internal ViewDataController(ColumnView view) { this.view = view; }
        public IList ListSource => view.DataList;
        public int VisibleCount => view.RowCount;
        public int ListSourceRowCount => view.DataList.Count;
        public DataColumnSortInfoCollection SortInfo => new DataColumnSortInfoCollection(view);
        public object GetGroupRowValue(int rowHandle) => view.GetGroupRowValue(rowHandle);
        public object GetRow(int rowHandle) => view.GetRow(rowHandle);
        public object GetRowValue(int rowHandle, string fieldName) => view.GetRowCellValue(rowHandle, fieldName);
        public int GetListSourceRowIndex(int rowHandle) => view.GetDataSourceRowIndex(rowHandle);
        public void RefreshData() => view.RefreshData();
    }

    public class DataColumnSortInfoCollection : ReadOnlyCollectionBase
    {
        internal DataColumnSortInfoCollection(ColumnView view)
        {
            foreach (var c in view.Columns.Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex).Concat(view.Columns.Where(c => c.GroupIndex < 0 && c.SortOrder != ColumnSortOrder.None).OrderBy(c => c.SortIndex)))
                InnerList.Add(new DataColumnSortInfo(new DataColumnInfo(c.FieldName), c.SortOrder));
        }
        public DataColumnSortInfo this[int index] => (DataColumnSortInfo)InnerList[index];
        /// <summary>
        /// This counts every entry built above: the grouped columns and also the columns that are
        /// only sorted. DevExpress's GroupCount gives only the number of grouped columns.
        /// </summary>
        public int GroupCount => InnerList.Count;
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    using DevExpress.XtraGrid.Columns;

    public delegate void RowFilterEventHandler(object sender, RowFilterEventArgs e);
    public class RowFilterEventArgs : System.ComponentModel.HandledEventArgs
    {
        public RowFilterEventArgs(int listSourceRow, bool visible) { ListSourceRow = listSourceRow; Visible = visible; }
        public int ListSourceRow { get; }
        public bool Visible { get; set; }
    }

    /// <summary>The filters set on a view; Clear removes them all.</summary>
    public class ViewFilter
    {
        readonly ColumnView view;
        public ViewFilter(ColumnView view) { this.view = view; }
        public int Count => view.Columns.Count(c => c.FilterInfo != null && !c.FilterInfo.IsEmpty) + (string.IsNullOrEmpty(view.ActiveFilterString) ? 0 : 1);
        public void Clear()
        {
            foreach (GridColumn c in view.Columns) if (c.FilterInfo != null && !c.FilterInfo.IsEmpty) c.FilterInfo = ColumnFilterInfo.Empty;
            view.ActiveFilterString = "";
        }
    }
}

namespace DevExpress.Data
{
    public class DataColumnInfo
    {
        public DataColumnInfo(string name) { Name = name; }
        public string Name { get; }
        public string Caption => Name;
    }
    public class DataColumnSortInfo
    {
        public DataColumnSortInfo(DataColumnInfo info, ColumnSortOrder order) { ColumnInfo = info; SortOrder = order; }
        public DataColumnInfo ColumnInfo { get; }
        public ColumnSortOrder SortOrder { get; }
    }
}
