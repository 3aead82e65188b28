// Stand-in for the DevExpress library, written for this project: grid columns, their options,
// filters and summaries (DevExpress.XtraGrid.Columns, DevExpress.XtraGrid).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;

namespace DevExpress.XtraGrid.Columns
{
    public enum FixedStyle { None, Left, Right }

    public class OptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
        public bool ReadOnly { get; set; }
        public bool AllowFocus { get; set; } = true;
        public DefaultBoolean AllowSort { get; set; } = DefaultBoolean.Default;
        public bool AllowMove { get; set; } = true;
        public bool AllowSize { get; set; } = true;
        public DefaultBoolean AllowGroup { get; set; } = DefaultBoolean.Default;
        public bool AllowShowHide { get; set; } = true;
        public bool ShowInCustomizationForm { get; set; } = true;
        public bool AllowMoveToCustomizationForm { get; set; } = true;
        public bool FixedWidth { get; set; }
        public bool TabStop { get; set; } = true;
        public bool ShowCaption { get; set; } = true;
        public bool AllowIncrementalSearch { get; set; } = true;
    }

    public class OptionsColumnFilter
    {
        public bool AllowFilter { get; set; } = true;
        public bool AllowAutoFilter { get; set; } = true;
        public bool ImmediateUpdateAutoFilter { get; set; } = true;
        public bool FilterBySortField { get; set; }
    }

    /// <summary>A column's filter: rows pass when the column value equals Value (or the FilterString holds).</summary>
    public class ColumnFilterInfo
    {
        public static readonly ColumnFilterInfo Empty = new ColumnFilterInfo();
        public ColumnFilterInfo() { }
        public ColumnFilterInfo(object value) { Value = value; Type = ColumnFilterType.Value; FilterString = value == null ? "" : value.ToString(); }
        public ColumnFilterInfo(string filterString) { FilterString = filterString ?? ""; Type = ColumnFilterType.Custom; }
        public ColumnFilterInfo(string filterString, string displayText) : this(filterString) { DisplayText = displayText; }
        public ColumnFilterInfo(ColumnFilterType type, object value, string filterString, string displayText) { Type = type; Value = value; FilterString = filterString ?? ""; DisplayText = displayText; }
        public ColumnFilterType Type { get; protected set; }
        public object Value { get; protected set; }
        public string FilterString { get; protected set; } = "";
        public string DisplayText { get; protected set; }
        public bool IsEmpty => Type == ColumnFilterType.None;
        public virtual bool Fits(object cellValue)
        {
            if (Type == ColumnFilterType.Value) return Equals(cellValue, Value) || (cellValue != null && Value != null && cellValue.ToString() == Value.ToString());
            return true;
        }
        public void Assign(ColumnFilterInfo info) { Type = info.Type; Value = info.Value; FilterString = info.FilterString; DisplayText = info.DisplayText; }
        public override string ToString() => DisplayText ?? FilterString;
    }
    public enum ColumnFilterType { None, Value, Custom, AutoFilter }

    /// <summary>A grid column: the field it shows (FieldName), its caption, place, editor, format, sort and summary.</summary>
    [ToolboxItem(false), DesignTimeVisible(false)]
    public class GridColumn : Component
    {
        string fieldName = "", caption = "";
        int visibleIndex = -1, width = 75, sortIndex = -1, groupIndex = -1;
        ColumnSortOrder sortOrder;
        FixedStyle fix;
        RepositoryItem columnEdit;
        ColumnFilterInfo filterInfo = ColumnFilterInfo.Empty;

        public GridColumn() { SummaryItem = new GridColumnSummaryItem { Column = this }; }

        internal GridColumnCollection Collection;
        public ColumnView View => Collection?.View;

        public string Name { get; set; } = "";
        public string FieldName { get => fieldName; set { fieldName = value ?? ""; Changed(true); } }
        public string Caption { get => caption; set { if (caption == (value ?? "")) return; caption = value ?? ""; Changed(false); } }
        public string CustomizationCaption { get; set; } = "";
        public string ToolTip { get; set; } = "";
        public object Tag { get; set; }
        public bool ReadOnly { get => OptionsColumn.ReadOnly; set => OptionsColumn.ReadOnly = value; }
        /// <summary>
        /// Only MinWidth is applied here: a value of 10 becomes 20 with the default MinWidth, but a
        /// nonzero MaxWidth never caps the width in this stub, unlike DevExpress, which also limits
        /// Width to a nonzero MaxWidth.
        /// </summary>
        public int Width { get => width; set { width = Math.Max(MinWidth, value); Changed(false); } }
        public int MinWidth { get; set; } = 20;
        public int MaxWidth { get; set; }
        public int VisibleWidth => Visible ? Width : 0;
        public int AbsoluteIndex => Collection == null ? -1 : Collection.IndexOf(this);
        public int ColumnHandle => AbsoluteIndex;
        public Type ColumnType => Collection?.View?.GetColumnType(this) ?? (UnboundType == UnboundColumnType.Bound ? typeof(object) : UnboundTypeToType(UnboundType));
        public UnboundColumnType UnboundType { get; set; }
        public string UnboundExpression { get; set; } = "";
        public bool IsUnbound => UnboundType != UnboundColumnType.Bound;

        /// <summary>Position among the shown columns; -1 hides the column.</summary>
        public int VisibleIndex
        {
            get => visibleIndex;
            set
            {
                if (Collection == null) { visibleIndex = value < 0 ? -1 : value; return; }
                Collection.SetVisibleIndex(this, value);
            }
        }
        internal void SetVisibleIndexDirect(int i) => visibleIndex = i;

        public bool Visible { get => visibleIndex >= 0; set { if (value != Visible) VisibleIndex = value ? (Collection == null ? 0 : Collection.VisibleCount) : -1; } }

        public RepositoryItem ColumnEdit { get => columnEdit; set { columnEdit = value; Changed(true); } }
        /// <summary>
        /// This stub returns ColumnEdit as it is, so the result is null when no editor was
        /// assigned, unlike DevExpress, which returns the default editor the view uses for the
        /// column in that case.
        /// </summary>
        public RepositoryItem RealColumnEdit => columnEdit;
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public OptionsColumn OptionsColumn { get; } = new OptionsColumn();
        public OptionsColumnFilter OptionsFilter { get; } = new OptionsColumnFilter();
        public AppearanceObject AppearanceCell { get; } = new AppearanceObject("Cell");
        public AppearanceObject AppearanceHeader { get; } = new AppearanceObject("Header");
        public FixedStyle Fixed { get => fix; set { fix = value; Changed(true); } }
        public GridColumnSummaryItem SummaryItem { get; }
        public ColumnFilterInfo FilterInfo { get => filterInfo; set { filterInfo = value ?? ColumnFilterInfo.Empty; Collection?.View?.OnColumnFilterChanged(this); } }
        public ColumnSortOrder SortOrder { get => sortOrder; set { sortOrder = value; if (value == ColumnSortOrder.None) sortIndex = -1; else if (sortIndex < 0) sortIndex = Collection?.NextSortIndex() ?? 0; Collection?.View?.OnSortChanged(); } }
        public int SortIndex { get => sortIndex; set { sortIndex = value; if (value < 0) sortOrder = ColumnSortOrder.None; else if (sortOrder == ColumnSortOrder.None) sortOrder = ColumnSortOrder.Ascending; Collection?.View?.OnSortChanged(); } }
        public int GroupIndex { get => groupIndex; set { groupIndex = value; Collection?.View?.OnSortChanged(); } }
        public ColumnSortMode SortMode { get; set; }

        internal void SetSortDirect(ColumnSortOrder order, int index) { sortOrder = order; sortIndex = order == ColumnSortOrder.None ? -1 : index; }

        public string GetCaption() => !string.IsNullOrEmpty(caption) ? caption : Collection?.View?.GetDefaultCaption(fieldName) ?? fieldName;
        public string GetTextCaption() => GetCaption();
        public void BestFit() => Collection?.View?.BestFitColumn(this);
        public void UnGroup() => GroupIndex = -1;
        public void Group() { if (groupIndex < 0) GroupIndex = Collection?.GroupCount ?? 0; }
        public void ClearFilter() => FilterInfo = ColumnFilterInfo.Empty;
        public int GetBestWidth() => Collection?.View?.CalcBestWidth(this) ?? Width;

        void Changed(bool structural) => Collection?.View?.OnColumnChanged(this, structural);

        static Type UnboundTypeToType(UnboundColumnType t)
        {
            switch (t)
            {
                case UnboundColumnType.Integer: return typeof(int);
                case UnboundColumnType.Decimal: return typeof(decimal);
                case UnboundColumnType.DateTime: return typeof(DateTime);
                case UnboundColumnType.String: return typeof(string);
                case UnboundColumnType.Boolean: return typeof(bool);
                default: return typeof(object);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Collection != null) Collection.Remove(this);
            base.Dispose(disposing);
        }
        public override string ToString() => GetCaption();
    }

    public enum ColumnSortMode { Default, Value, DisplayText, Custom }

    public class GridColumnCollection : CollectionBase, IEnumerable<GridColumn>
    {
        public GridColumnCollection(ColumnView view) { View = view; }
        public ColumnView View { get; }
        public GridColumn this[int index] => (GridColumn)List[index];
        public GridColumn this[string fieldName] => ColumnByFieldName(fieldName);

        public GridColumn ColumnByFieldName(string fieldName) { foreach (GridColumn c in List) if (c.FieldName == fieldName) return c; return null; }
        public GridColumn ColumnByName(string name) { foreach (GridColumn c in List) if (c.Name == name) return c; return null; }

        public int Add(GridColumn column) => List.Add(column);
        public GridColumn Add() { var c = View?.CreateColumn() ?? new GridColumn(); Add(c); return c; }
        public GridColumn AddField(string fieldName) { var c = View?.CreateColumn() ?? new GridColumn(); c.FieldName = fieldName; Add(c); return c; }
        public GridColumn AddVisible(string fieldName) { var c = AddField(fieldName); c.Visible = true; return c; }
        public GridColumn AddVisible(string fieldName, string caption) { var c = AddVisible(fieldName); c.Caption = caption; return c; }
        /// <summary>Adds columns keeping the VisibleIndex each was given (designer code sets them before adding).</summary>
        public void AddRange(GridColumn[] columns)
        {
            View?.BeginUpdate();
            try
            {
                var wanted = columns.ToDictionary(c => c, c => c.VisibleIndex);
                foreach (var c in columns) { c.SetVisibleIndexDirect(-1); Add(c); }
                var order = this.Where(c => c.Visible).Select(c => Tuple.Create(c, c.VisibleIndex))
                    .Concat(columns.Where(c => wanted[c] >= 0).Select(c => Tuple.Create(c, wanted[c])))
                    .OrderBy(t => t.Item2).Select(t => t.Item1).ToList();
                for (int i = 0; i < order.Count; i++) order[i].SetVisibleIndexDirect(i);
            }
            finally { View?.EndUpdate(); }
        }
        public void Insert(int index, GridColumn column) => List.Insert(index, column);
        public void Remove(GridColumn column) { if (List.Contains(column)) List.Remove(column); }
        public bool Contains(GridColumn column) => List.Contains(column);
        public int IndexOf(GridColumn column) => List.IndexOf(column);
        public int VisibleCount => this.Count(c => c.Visible);
        internal int GroupCount => this.Count(c => c.GroupIndex >= 0);
        internal int NextSortIndex() => this.Count(c => c.SortIndex >= 0);

        internal void SetVisibleIndex(GridColumn column, int index)
        {
            var visible = this.Where(c => c.Visible && c != column).OrderBy(c => c.VisibleIndex).ToList();
            if (index >= 0) visible.Insert(Math.Min(index, visible.Count), column);
            else column.SetVisibleIndexDirect(-1);
            for (int i = 0; i < visible.Count; i++) visible[i].SetVisibleIndexDirect(i);
            View?.OnColumnChanged(column, true);
        }

        protected override void OnInsertComplete(int index, object value)
        {
            var c = (GridColumn)value;
            c.Collection = this;
            int vi = c.VisibleIndex;
            if (vi >= 0) { c.SetVisibleIndexDirect(-1); SetVisibleIndex(c, vi); }
            else View?.OnColumnChanged(c, true);
            View?.RaiseColumnAdded(c);
        }
        protected override void OnRemoveComplete(int index, object value)
        {
            var c = (GridColumn)value;
            if (c.Visible) SetVisibleIndex(c, -1);
            c.Collection = null;
            View?.OnColumnChanged(c, true);
        }
        protected override void OnClearComplete() => View?.OnColumnChanged(null, true);

        public new IEnumerator<GridColumn> GetEnumerator() { foreach (GridColumn c in List) yield return c; }
        IEnumerator<GridColumn> IEnumerable<GridColumn>.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The column's footer summary.</summary>
    public class GridColumnSummaryItem : GridSummaryItem
    {
        public GridColumnSummaryItem() { }
        public GridColumnSummaryItem(SummaryItemType type, string fieldName, string displayFormat) : base(type, fieldName, displayFormat) { }
        public GridColumn Column { get; internal set; }
        public override string FieldName { get => string.IsNullOrEmpty(base.FieldName) ? Column?.FieldName ?? "" : base.FieldName; set => base.FieldName = value; }
        public override object SummaryValue => Column?.View?.CalcSummary(this, null);
    }
}

namespace DevExpress.XtraGrid
{
    using DevExpress.XtraGrid.Columns;

    /// <summary>A summary (sum, count, ...) over the rows of a view.</summary>
    public class GridSummaryItem
    {
        public GridSummaryItem() { }
        public GridSummaryItem(SummaryItemType type, string fieldName, string displayFormat) { SummaryType = type; FieldName = fieldName; DisplayFormat = displayFormat; }
        public SummaryItemType SummaryType { get; set; } = SummaryItemType.None;
        public virtual string FieldName { get; set; } = "";
        public string DisplayFormat { get; set; } = "";
        public object Tag { get; set; }
        public int Index { get; internal set; }
        public virtual object SummaryValue => null;
        public string GetDisplayText(object value, bool isExport)
        {
            if (value == null) return "";
            try { return string.IsNullOrEmpty(DisplayFormat) ? Convert.ToString(value) : string.Format(DisplayFormat, value); }
            catch (FormatException) { return Convert.ToString(value); }
        }
        public void Assign(GridSummaryItem s) { SummaryType = s.SummaryType; FieldName = s.FieldName; DisplayFormat = s.DisplayFormat; Tag = s.Tag; }
    }

    public class GridGroupSummaryItem : GridSummaryItem
    {
        public GridGroupSummaryItem() { }
        public GridGroupSummaryItem(SummaryItemType type, string fieldName, GridColumn showInColumn, string displayFormat) : base(type, fieldName, displayFormat) { ShowInGroupColumnFooter = showInColumn; }
        public GridColumn ShowInGroupColumnFooter { get; set; }
        public string ShowInGroupColumnFooterName => ShowInGroupColumnFooter?.Name ?? "";
    }

    public class GridGroupSummaryItemCollection : CollectionBase, IEnumerable<GridGroupSummaryItem>
    {
        public GridGroupSummaryItem this[int index] => (GridGroupSummaryItem)List[index];
        public int Add(GridGroupSummaryItem item) { item.Index = List.Count; return List.Add(item); }
        public GridGroupSummaryItem Add(SummaryItemType type, string fieldName, GridColumn showInColumn, string displayFormat)
        {
            var i = new GridGroupSummaryItem(type, fieldName, showInColumn, displayFormat);
            Add(i);
            return i;
        }
        public GridGroupSummaryItem Add(SummaryItemType type, string fieldName, GridColumn showInColumn) => Add(type, fieldName, showInColumn, "");
        public void AddRange(GridSummaryItem[] items) { foreach (var i in items) List.Add(i); }
        public void Remove(GridSummaryItem item) => List.Remove(item);
        public new IEnumerator<GridGroupSummaryItem> GetEnumerator() { foreach (GridGroupSummaryItem i in List) yield return i; }
        IEnumerator<GridGroupSummaryItem> IEnumerable<GridGroupSummaryItem>.GetEnumerator() => GetEnumerator();
    }
}
