// Stand-in for the DevExpress library, written for this project: event arguments and delegates of
// the XtraGrid views (DevExpress.XtraGrid, .Views.Base, .Views.Grid).
using System;
using System.ComponentModel;
using System.Drawing;
using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraGrid
{
    public delegate void ViewOperationEventHandler(object sender, ViewOperationEventArgs e);
    public class ViewOperationEventArgs : EventArgs
    {
        public ViewOperationEventArgs(BaseView view) { View = view; }
        public BaseView View { get; }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public delegate void BaseContainerValidateEditorEventHandler(object sender, BaseContainerValidateEditorEventArgs e);
    public class BaseContainerValidateEditorEventArgs : EventArgs
    {
        public BaseContainerValidateEditorEventArgs(object value) { Value = value; }
        public object Value { get; set; }
        public bool Valid { get; set; } = true;
        public string ErrorText { get; set; } = "";
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public delegate void FocusedRowChangedEventHandler(object sender, FocusedRowChangedEventArgs e);
    public class FocusedRowChangedEventArgs : EventArgs
    {
        public FocusedRowChangedEventArgs(int prevFocusedRowHandle, int focusedRowHandle) { PrevFocusedRowHandle = prevFocusedRowHandle; FocusedRowHandle = focusedRowHandle; }
        public int PrevFocusedRowHandle { get; }
        public int FocusedRowHandle { get; }
    }

    public delegate void FocusedColumnChangedEventHandler(object sender, FocusedColumnChangedEventArgs e);
    public class FocusedColumnChangedEventArgs : EventArgs
    {
        public FocusedColumnChangedEventArgs(GridColumn prev, GridColumn focused) { PrevFocusedColumn = prev; FocusedColumn = focused; }
        public GridColumn PrevFocusedColumn { get; }
        public GridColumn FocusedColumn { get; }
    }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);
    public class CellValueChangedEventArgs : EventArgs
    {
        public CellValueChangedEventArgs(int rowHandle, GridColumn column, object value) { RowHandle = rowHandle; Column = column; Value = value; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
        public object Value { get; }
    }

    public delegate void ColumnEventHandler(object sender, ColumnEventArgs e);
    public class ColumnEventArgs : EventArgs
    {
        public ColumnEventArgs(GridColumn column) { Column = column; }
        public GridColumn Column { get; }
    }

    public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);
    public class CustomColumnDisplayTextEventArgs : EventArgs
    {
        public CustomColumnDisplayTextEventArgs(int groupRowHandle, GridColumn column, object value, string displayText, int listSourceRowIndex)
        { GroupRowHandle = groupRowHandle; Column = column; Value = value; DisplayText = displayText; ListSourceRowIndex = listSourceRowIndex; }
        public GridColumn Column { get; }
        public object Value { get; }
        public string DisplayText { get; set; }
        public int ListSourceRowIndex { get; }
        public int GroupRowHandle { get; }
        public bool IsForGroupRow => GroupRowHandle < 0;
    }

    public delegate void RowCellCustomDrawEventHandler(object sender, RowCellCustomDrawEventArgs e);
    public class RowCellCustomDrawEventArgs : CustomDrawEventArgs
    {
        public RowCellCustomDrawEventArgs(GraphicsCache cache, Rectangle bounds, AppearanceObject appearance, int rowHandle, GridColumn column, object cellValue, string displayText)
            : base(cache, bounds, appearance) { RowHandle = rowHandle; Column = column; CellValue = cellValue; DisplayText = displayText; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
        public object CellValue { get; }
        public string DisplayText { get; set; }
        public Grid.ViewInfo.GridCellInfo Cell { get; internal set; }
    }

    /// <summary>Common part of the custom-draw arguments: where to paint and how; DefaultDraw paints the standard look.</summary>
    public class CustomDrawEventArgs : EventArgs
    {
        public CustomDrawEventArgs(GraphicsCache cache, Rectangle bounds, AppearanceObject appearance) { Cache = cache; Bounds = bounds; Appearance = appearance; }
        public GraphicsCache Cache { get; }
        public Graphics Graphics => Cache.Graphics;
        public Rectangle Bounds { get; }
        public AppearanceObject Appearance { get; }
        public bool Handled { get; set; }
        internal Action DefaultDrawAction;
        public void DefaultDraw() { DefaultDrawAction?.Invoke(); Handled = true; }
    }

    public delegate void CustomColumnDataEventHandler(object sender, CustomColumnDataEventArgs e);
    public class CustomColumnDataEventArgs : EventArgs
    {
        public CustomColumnDataEventArgs(GridColumn column, int listSourceRowIndex, object row, object value, bool isGetData)
        { Column = column; ListSourceRowIndex = listSourceRowIndex; Row = row; Value = value; IsGetData = isGetData; }
        public GridColumn Column { get; }
        public int ListSourceRowIndex { get; }
        public object Row { get; }
        public object Value { get; set; }
        public bool IsGetData { get; }
        public bool IsSetData => !IsGetData;
    }

    public delegate void ValidateRowEventHandler(object sender, ValidateRowEventArgs e);
    public class ValidateRowEventArgs : EventArgs
    {
        public ValidateRowEventArgs(int rowHandle, object row) { RowHandle = rowHandle; Row = row; }
        public int RowHandle { get; }
        public object Row { get; }
        public bool Valid { get; set; } = true;
        public string ErrorText { get; set; } = "";
    }

    public delegate void RowObjectEventHandler(object sender, RowObjectEventArgs e);
    public class RowObjectEventArgs : EventArgs
    {
        public RowObjectEventArgs(int rowHandle, object row) { RowHandle = rowHandle; Row = row; }
        public int RowHandle { get; }
        public object Row { get; }
    }

    public enum ShowFilterPanelMode { Default, ShowAlways, Never }
    public enum ScrollVisibility { Never, Always, Auto }
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum NewItemRowPosition { None, Top, Bottom }
    public enum GroupFooterShowMode { Hidden, VisibleIfExpanded, VisibleAlways }
    public enum GridMultiSelectMode { RowSelect, CellSelect, CheckBoxRowSelect }
    [Flags] public enum GridRowCellState { Default = 0, Focused = 1, Selected = 2, GridFocused = 4, FocusedCell = 8, FocusedAndGridFocused = Focused | GridFocused, Dirty = 16, Even = 32, Odd = 64, Pressed = 128, Hot = 256, FocusedRow = 512 }
    public enum GridMenuType { User, Summary, Column, Group, Row }

    public delegate void RowCellStyleEventHandler(object sender, RowCellStyleEventArgs e);
    public class RowCellStyleEventArgs : EventArgs
    {
        public RowCellStyleEventArgs(int rowHandle, GridColumn column, GridRowCellState state, AppearanceObject appearance) { RowHandle = rowHandle; Column = column; State = state; Appearance = appearance; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
        public GridRowCellState State { get; }
        public AppearanceObject Appearance { get; }
        public object CellValue { get; internal set; }
    }

    public delegate void RowStyleEventHandler(object sender, RowStyleEventArgs e);
    public class RowStyleEventArgs : EventArgs
    {
        public RowStyleEventArgs(int rowHandle, GridRowCellState state, AppearanceObject appearance) { RowHandle = rowHandle; State = state; Appearance = appearance; }
        public int RowHandle { get; }
        public GridRowCellState State { get; }
        public AppearanceObject Appearance { get; }
        public bool HighPriority { get; set; }
    }

    public delegate void CustomRowCellEditEventHandler(object sender, CustomRowCellEditEventArgs e);
    public class CustomRowCellEditEventArgs : EventArgs
    {
        public CustomRowCellEditEventArgs(int rowHandle, GridColumn column, RepositoryItem repositoryItem) { RowHandle = rowHandle; Column = column; RepositoryItem = repositoryItem; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
        public RepositoryItem RepositoryItem { get; set; }
        public object CellValue { get; internal set; }
    }

    public delegate void ColumnHeaderCustomDrawEventHandler(object sender, ColumnHeaderCustomDrawEventArgs e);
    public class ColumnHeaderCustomDrawEventArgs : CustomDrawEventArgs
    {
        public ColumnHeaderCustomDrawEventArgs(GraphicsCache cache, GridColumn column, Drawing.GridColumnInfoArgs info) : base(cache, info.Bounds, info.Appearance) { Column = column; Info = info; }
        public GridColumn Column { get; }
        public Drawing.GridColumnInfoArgs Info { get; }
        /// <summary>Paints the header the standard way.</summary>
        public Drawing.HeaderObjectPainter Painter => new Drawing.HeaderObjectPainter(this);
    }

    public delegate void FooterCellCustomDrawEventHandler(object sender, FooterCellCustomDrawEventArgs e);
    public class FooterCellCustomDrawEventArgs : CustomDrawEventArgs
    {
        public FooterCellCustomDrawEventArgs(GraphicsCache cache, int rowHandle, GridColumn column, Rectangle bounds, AppearanceObject appearance, string displayText)
            : base(cache, bounds, appearance) { RowHandle = rowHandle; Column = column; Info = new FooterCellInfoArgs { DisplayText = displayText, Bounds = bounds }; }
        public int RowHandle { get; }
        public GridColumn Column { get; }
        public FooterCellInfoArgs Info { get; }
    }
    public class FooterCellInfoArgs
    {
        public string DisplayText { get; set; }
        public Rectangle Bounds { get; set; }
        public object Value { get; set; }
    }

    public delegate void InitNewRowEventHandler(object sender, InitNewRowEventArgs e);
    public class InitNewRowEventArgs : EventArgs
    {
        public InitNewRowEventArgs(int rowHandle) { RowHandle = rowHandle; }
        public int RowHandle { get; }
    }

    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);
    public class PopupMenuShowingEventArgs : EventArgs
    {
        public PopupMenuShowingEventArgs(GridMenuType menuType, ViewInfo.GridHitInfo hitInfo, Point point) { MenuType = menuType; HitInfo = hitInfo; Point = point; }
        public GridMenuType MenuType { get; }
        public ViewInfo.GridHitInfo HitInfo { get; }
        public Point Point { get; }
        public Utils.Menu.DXPopupMenu Menu { get; set; }
        public bool Allow { get; set; } = true;
    }

    public delegate void FilterPopupListBoxEventHandler(object sender, FilterPopupListBoxEventArgs e);
    public class FilterPopupListBoxEventArgs : EventArgs
    {
        public FilterPopupListBoxEventArgs(GridColumn column, System.Collections.IList items) { Column = column; ComboBox = new FilterPopupItems(items); }
        public GridColumn Column { get; }
        public FilterPopupItems ComboBox { get; }
    }
    public class FilterPopupItems
    {
        public FilterPopupItems(System.Collections.IList items) { Items = items; }
        public System.Collections.IList Items { get; }
    }
}

namespace DevExpress.XtraGrid.Drawing
{
    public class HeaderObjectPainter
    {
        readonly CustomDrawEventArgs args;
        internal HeaderObjectPainter(CustomDrawEventArgs a) { args = a; }
        /// <summary>
        /// The info argument is ignored in this stub, which runs the default header drawing
        /// attached to the event arguments; DevExpress paints the header from the info object it is
        /// given.
        /// </summary>
        public void DrawObject(GridColumnInfoArgs info) => args.DefaultDrawAction?.Invoke();
    }

    /// <summary>Where and how a column header is painted.</summary>
    public class GridColumnInfoArgs
    {
        public GridColumnInfoArgs(GridColumn column, Rectangle bounds, AppearanceObject appearance) { Column = column; Bounds = bounds; Appearance = appearance; Caption = column?.GetCaption() ?? ""; }
        public GridColumn Column { get; }
        public Rectangle Bounds { get; set; }
        public AppearanceObject Appearance { get; }
        public string Caption { get; set; }
        /// <summary>
        /// In this stub the caption area is the whole header bounds; in DevExpress it is the text
        /// area inside the header, which leaves out room for glyphs such as the sort indicator.
        /// </summary>
        public Rectangle CaptionRect => Bounds;
    }
}
