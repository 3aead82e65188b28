// Stand-in for the DevExpress library, written for this project: GridView shows the rows of its
// ColumnView in the GridControl's DataGridView (virtual mode), edits a cell with the column's
// editor placed over the cell, sorts on header clicks, filters from the header menu, and raises
// the DevExpress view events (RowCellStyle, CustomDrawCell, FocusedRowChanged, ...).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace DevExpress.XtraGrid.Views.Grid
{
    public enum RowVisibleState { Hidden, Visible, Partially }

    public class GridOptionsView
    {
        internal Action Changed;
        bool showFooter, showGroupPanel = true, showIndicator = true, columnAutoWidth = true, showColumnHeaders = true, rowAutoHeight;
        DefaultBoolean showHorz = DefaultBoolean.Default, showVert = DefaultBoolean.Default;
        NewItemRowPosition newItemRowPosition;
        public bool ShowGroupPanel { get => showGroupPanel; set { showGroupPanel = value; Changed?.Invoke(); } }
        public bool ShowFooter { get => showFooter; set { showFooter = value; Changed?.Invoke(); } }
        public bool ShowIndicator { get => showIndicator; set { showIndicator = value; Changed?.Invoke(); } }
        public bool ColumnAutoWidth { get => columnAutoWidth; set { columnAutoWidth = value; Changed?.Invoke(); } }
        public bool AutoWidth { get => ColumnAutoWidth; set => ColumnAutoWidth = value; }
        public bool ShowColumnHeaders { get => showColumnHeaders; set { showColumnHeaders = value; Changed?.Invoke(); } }
        public bool ShowColumns { get => showColumnHeaders; set => ShowColumnHeaders = value; }
        public DefaultBoolean ShowHorizontalLines { get => showHorz; set { showHorz = value; Changed?.Invoke(); } }
        public DefaultBoolean ShowVerticalLines { get => showVert; set { showVert = value; Changed?.Invoke(); } }
        public bool RowAutoHeight { get => rowAutoHeight; set { rowAutoHeight = value; Changed?.Invoke(); } }
        public DefaultBoolean ColumnHeaderAutoHeight { get; set; } = DefaultBoolean.Default;
        public NewItemRowPosition NewItemRowPosition { get => newItemRowPosition; set { newItemRowPosition = value; Changed?.Invoke(); } }
        public GroupFooterShowMode GroupFooterShowMode { get; set; }
        public ShowFilterPanelMode ShowFilterPanelMode { get; set; }
        public bool ShowAutoFilterRow { get; set; }
        public bool ShowDetailButtons { get; set; } = true;
        public bool EnableAppearanceEvenRow { get; set; }
        public bool EnableAppearanceOddRow { get; set; }
        public bool ShowGroupedColumns { get; set; }
    }

    public class GridOptionsBehavior : ColumnViewOptionsBehavior
    {
        public DefaultBoolean AlignGroupSummaryInGroupRow { get; set; } = DefaultBoolean.Default;
        public bool AllowAddRows { get; set; } = true;
        public bool AllowDeleteRows { get; set; } = true;
        public bool AutoExpandAllGroups { get; set; }
        public bool CopyToClipboardWithColumnHeaders { get; set; } = true;
    }

    public class GridOptionsCustomization
    {
        public bool AllowGroup { get; set; } = true;
        public bool AllowSort { get; set; } = true;
        public bool AllowFilter { get; set; } = true;
        public bool AllowColumnMoving { get; set; } = true;
        public bool AllowColumnResizing { get; set; } = true;
        public bool AllowQuickHideColumns { get; set; } = true;
        public bool AllowRowSizing { get; set; }
    }

    public class GridOptionsSelection
    {
        internal Action Changed;
        bool multiSelect; GridMultiSelectMode mode;
        public bool MultiSelect { get => multiSelect; set { multiSelect = value; Changed?.Invoke(); } }
        public GridMultiSelectMode MultiSelectMode { get => mode; set { mode = value; Changed?.Invoke(); } }
        public bool EnableAppearanceFocusedRow { get; set; } = true;
        public bool EnableAppearanceFocusedCell { get; set; } = true;
        public bool EnableAppearanceHideSelection { get; set; } = true;
        public bool InvertSelection { get; set; }
    }

    public class GridOptionsPrint
    {
        public bool AutoWidth { get; set; } = true;
        public bool PrintHeader { get; set; } = true;
        public bool PrintFooter { get; set; } = true;
        public bool PrintGroupFooter { get; set; } = true;
        public bool PrintHorzLines { get; set; } = true;
        public bool PrintVertLines { get; set; } = true;
        public bool PrintDetails { get; set; }
        public bool ExpandAllDetails { get; set; }
        public bool ExpandAllGroups { get; set; } = true;
        public bool AllowMultilineHeaders { get; set; }
        public bool UsePrintStyles { get; set; } = true;
        public bool PrintSelectedRowsOnly { get; set; }
    }

    public class GridOptionsMenu { public bool EnableColumnMenu { get; set; } = true; public bool EnableFooterMenu { get; set; } = true; public bool EnableGroupPanelMenu { get; set; } = true; public bool ShowGroupSummaryEditorItem { get; set; } }
    public class GridOptionsDetail { public bool AllowZoomDetail { get; set; } = true; public bool EnableMasterViewMode { get; set; } = true; public bool ShowDetailTabs { get; set; } = true; public bool AllowExpandEmptyDetails { get; set; } }
    public class GridOptionsClipboard { public DevExpress.Export.PasteMode PasteMode { get; set; } public DefaultBoolean AllowCopy { get; set; } public DefaultBoolean CopyColumnHeaders { get; set; } }
    public class GridOptionsFilter { public bool AllowFilterEditor { get; set; } = true; public bool AllowColumnMRUFilterList { get; set; } = true; public bool AllowMRUFilterList { get; set; } = true; }

    /// <summary>The view's appearances by element name (Row, FocusedRow, HeaderPanel, ...).</summary>
    public class GridViewAppearances : IEnumerable<AppearanceObject>
    {
        readonly Dictionary<string, AppearanceObject> items = new Dictionary<string, AppearanceObject>();
        AppearanceObject Get(string name) { if (!items.TryGetValue(name, out var a)) items[name] = a = new AppearanceObject(name); return a; }
        public AppearanceObject GetAppearance(string name) => Get(name);
        public AppearanceObject Row => Get("Row");
        public AppearanceObject FocusedRow => Get("FocusedRow");
        public AppearanceObject FocusedCell => Get("FocusedCell");
        public AppearanceObject SelectedRow => Get("SelectedRow");
        public AppearanceObject HideSelectionRow => Get("HideSelectionRow");
        public AppearanceObject HeaderPanel => Get("HeaderPanel");
        public AppearanceObject FooterPanel => Get("FooterPanel");
        public AppearanceObject GroupRow => Get("GroupRow");
        public AppearanceObject GroupFooter => Get("GroupFooter");
        public AppearanceObject EvenRow => Get("EvenRow");
        public AppearanceObject OddRow => Get("OddRow");
        public AppearanceObject Empty => Get("Empty");
        public AppearanceObject Preview => Get("Preview");
        public AppearanceObject ViewCaption => Get("ViewCaption");
        public AppearanceObject GroupPanel => Get("GroupPanel");
        public AppearanceObject Lines => Get("HorzLine");
        public AppearanceObject HorzLine => Get("HorzLine");
        public AppearanceObject VertLine => Get("VertLine");
        public AppearanceObject EvenRowPrint => Get("EvenRow");
        public void Assign(GridViewAppearances other) { foreach (var kv in other.items) Get(kv.Key).Assign(kv.Value); }
        public IEnumerator<AppearanceObject> GetEnumerator()
        {
            foreach (var n in new[] { "Row", "FocusedRow", "FocusedCell", "SelectedRow", "HeaderPanel", "FooterPanel", "GroupRow", "GroupFooter", "EvenRow", "OddRow", "Preview" }) Get(n);
            return items.Values.ToList().GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The table view of the grid.</summary>
    public class GridView : ColumnView
    {
        DataGridView dgv;
        BaseEdit activeEditor;
        int editorRow = GridControl.InvalidRowHandle;
        GridColumn editorColumn;
        bool syncing;
        int lastTop = -1, lastLeft = -1;

        public GridView() { Init(); }
        public GridView(GridControl ownerGrid) { Init(); GridControl = ownerGrid; }
        void Init()
        {
            OptionsView.Changed = () => { ApplyOptions(); if (dgv != null && !IsLockUpdate && !IsLoading) OnRowsChanged(true); };
            OptionsSelection.Changed = () => ApplyOptions();
        }

        public GridOptionsView OptionsView { get; } = new GridOptionsView();
        public GridOptionsBehavior OptionsBehavior { get; } = new GridOptionsBehavior();
        internal override ColumnViewOptionsBehavior OptionsBehaviorBase => OptionsBehavior;
        public GridOptionsCustomization OptionsCustomization { get; } = new GridOptionsCustomization();
        public GridOptionsSelection OptionsSelection { get; } = new GridOptionsSelection();
        public GridOptionsPrint OptionsPrint { get; } = new GridOptionsPrint();
        public GridOptionsMenu OptionsMenu { get; } = new GridOptionsMenu();
        public GridOptionsDetail OptionsDetail { get; } = new GridOptionsDetail();
        public GridOptionsClipboard OptionsClipboard { get; } = new GridOptionsClipboard();
        public GridOptionsFilter OptionsFilter { get; } = new GridOptionsFilter();
        public GridViewAppearances Appearance { get; } = new GridViewAppearances();
        public GridViewAppearances AppearancePrint { get; } = new GridViewAppearances();
        public GridGroupSummaryItemCollection GroupSummary { get; } = new GridGroupSummaryItemCollection();
        internal override bool MultiSelect => OptionsSelection.MultiSelect;
        internal override bool AutoPopulateColumns => OptionsBehavior.AutoPopulateColumns;

        public int GroupCount => Columns.Count(c => c.GroupIndex >= 0);
        public GridColumnReadOnlyCollection GroupedColumns => new GridColumnReadOnlyCollection(Columns.Where(c => c.GroupIndex >= 0).OrderBy(c => c.GroupIndex));
        public GridColumnReadOnlyCollection VisibleColumns => new GridColumnReadOnlyCollection(VisibleColumnsOrdered);
        /// <summary>
        /// RowHeight and ColumnPanelRowHeight reach the DataGridView only when ApplyOptions runs,
        /// from LayoutChanged or from a change to OptionsView or OptionsSelection; setting either
        /// one alone does not re-lay the rows as it does in DevExpress.
        /// </summary>
        public int RowHeight { get; set; } = -1;
        public int ColumnPanelRowHeight { get; set; } = -1;
        public int FooterPanelHeight { get; set; } = -1;
        public int FixedLineWidth { get; set; } = 2;
        public int GroupRowHeight { get; set; } = -1;
        public int HorzScrollStep { get; set; } = 3;
        public ScrollVisibility VertScrollVisibility { get; set; } = ScrollVisibility.Auto;
        public ScrollVisibility HorzScrollVisibility { get; set; } = ScrollVisibility.Auto;
        public string VertScrollTipFieldName { get; set; } = "";
        public int BestFitMaxRowCount { get; set; } = -1;
        public Control.ControlCollection EditorContainer => EditorHost?.Controls;

        // ---------------------------------------------------------------- DataGridView plumbing
        protected override void OnGridControlChanged(GridControl old)
        {
            base.OnGridControlChanged(old);
            if (GridControl != null && GridControl.MainView == this) Attach(GridControl.InnerGrid);
        }

        /// <summary>Binds the view to the DataGridView of its grid control.</summary>
        internal void Attach(DataGridView grid)
        {
            if (dgv == grid) return;
            Detach();
            dgv = grid;
            if (dgv == null) return;
            dgv.VirtualMode = true;
            dgv.ReadOnly = true;
            dgv.EditMode = DataGridViewEditMode.EditProgrammatically;
            dgv.AllowUserToAddRows = false;
            dgv.AllowUserToDeleteRows = false;
            dgv.AutoGenerateColumns = false;
            dgv.CellValueNeeded += HandleCellValueNeeded;
            dgv.CellFormatting += HandleCellFormatting;
            dgv.CellPainting += HandleCellPainting;
            dgv.RowPostPaint += HandleRowPostPaint;
            dgv.CurrentCellChanged += HandleCurrentCellChanged;
            dgv.SelectionChanged += HandleSelectionChanged;
            dgv.ColumnHeaderMouseClick += HandleHeaderClick;
            dgv.CellMouseClick += HandleCellMouseClick;
            dgv.CellDoubleClick += HandleCellDoubleClick;
            dgv.KeyDown += HandleKeyDown;
            dgv.KeyPress += HandleKeyPress;
            dgv.KeyUp += HandleKeyUp;
            dgv.Scroll += HandleScroll;
            dgv.ColumnWidthChanged += HandleColumnWidthChanged;
            dgv.ColumnDisplayIndexChanged += HandleColumnDisplayIndexChanged;
            dgv.MouseDown += HandleMouseDown;
            dgv.MouseUp += HandleMouseUp;
            dgv.MouseMove += HandleMouseMove;
            dgv.MouseEnter += HandleMouseEnter;
            dgv.MouseLeave += HandleMouseLeave;
            dgv.Click += HandleClick;
            dgv.DoubleClick += HandleDoubleClick;
            dgv.GotFocus += HandleGotFocus;
            dgv.LostFocus += HandleLostFocus;
            dgv.DataError += (s, e) => e.ThrowException = false;
            dgv.Resize += (s, e) => PositionEditor();
            LayoutChanged();
        }

        internal void Detach()
        {
            if (dgv == null) return;
            HideEditor();
            dgv.CellValueNeeded -= HandleCellValueNeeded;
            dgv.CellFormatting -= HandleCellFormatting;
            dgv.CellPainting -= HandleCellPainting;
            dgv.RowPostPaint -= HandleRowPostPaint;
            dgv.CurrentCellChanged -= HandleCurrentCellChanged;
            dgv.SelectionChanged -= HandleSelectionChanged;
            dgv.ColumnHeaderMouseClick -= HandleHeaderClick;
            dgv.CellMouseClick -= HandleCellMouseClick;
            dgv.CellDoubleClick -= HandleCellDoubleClick;
            dgv.KeyDown -= HandleKeyDown;
            dgv.KeyPress -= HandleKeyPress;
            dgv.KeyUp -= HandleKeyUp;
            dgv.Scroll -= HandleScroll;
            dgv.ColumnWidthChanged -= HandleColumnWidthChanged;
            dgv.ColumnDisplayIndexChanged -= HandleColumnDisplayIndexChanged;
            dgv.MouseDown -= HandleMouseDown;
            dgv.MouseUp -= HandleMouseUp;
            dgv.MouseMove -= HandleMouseMove;
            dgv.MouseEnter -= HandleMouseEnter;
            dgv.MouseLeave -= HandleMouseLeave;
            dgv.Click -= HandleClick;
            dgv.DoubleClick -= HandleDoubleClick;
            dgv.GotFocus -= HandleGotFocus;
            dgv.LostFocus -= HandleLostFocus;
            dgv = null;
        }

        internal DataGridView InnerGrid => dgv;
        /// <summary>The editor is placed on the grid control, over the cell.</summary>
        Control EditorHost => (Control)dgv?.Parent ?? dgv;
        bool HasNewItemRow => OptionsView.NewItemRowPosition != NewItemRowPosition.None && Editable && DataList is IBindingList bl && bl.AllowNew;
        int ShownCount => Display?.Count ?? RowCount;
        int DgvIndexToHandle(int index) => index < 0 ? GridControl.InvalidRowHandle : index < ShownCount ? (Display != null ? Display[index] : index) : (HasNewItemRow ? GridControl.NewItemRowHandle : GridControl.InvalidRowHandle);
        int HandleToDgvIndex(int handle) => handle == GridControl.NewItemRowHandle ? (HasNewItemRow ? ShownCount : -1) : !IsValidRowHandle(handle) ? -1 : Display != null ? Display.IndexOf(handle) : handle;
        internal override IEnumerable<GridSummaryItem> GroupSummaryItems => GroupSummary;
        internal override bool AutoExpandGroups => OptionsBehavior.AutoExpandAllGroups;
        GridColumn ColumnOf(int dgvColumnIndex) => dgv != null && dgvColumnIndex >= 0 && dgvColumnIndex < dgv.Columns.Count ? dgv.Columns[dgvColumnIndex].Tag as GridColumn : null;
        int DgvColumnIndex(GridColumn c) { if (dgv == null || c == null) return -1; foreach (DataGridViewColumn dc in dgv.Columns) if (dc.Tag == c) return dc.Index; return -1; }

        /// <summary>Rebuilds the DataGridView columns from the visible GridColumns.</summary>
        public override void LayoutChanged()
        {
            if (dgv == null || IsLockUpdate || IsLoading) return;
            HideEditor();
            syncing = true;
            try
            {
                dgv.SuspendLayout();
                dgv.Columns.Clear();
                foreach (var c in VisibleColumnsOrdered)
                {
                    var ri = c.ColumnEdit;
                    var t = Nullable.GetUnderlyingType(GetColumnType(c)) ?? GetColumnType(c);
                    DataGridViewColumn dc = ri is RepositoryItemCheckEdit || (ri == null && t == typeof(bool)) ? (DataGridViewColumn)new DataGridViewCheckBoxColumn { ThreeState = (ri as RepositoryItemCheckEdit)?.AllowGrayed ?? false } : new DataGridViewTextBoxColumn();
                    dc.Name = string.IsNullOrEmpty(c.Name) ? c.FieldName : c.Name;
                    dc.HeaderText = c.GetCaption();
                    dc.Tag = c;
                    dc.Width = Math.Max(c.Width, 5);
                    dc.SortMode = DataGridViewColumnSortMode.Programmatic;
                    dc.Frozen = c.Fixed == FixedStyle.Left;
                    dc.Resizable = c.OptionsColumn.FixedWidth || !OptionsCustomization.AllowColumnResizing ? DataGridViewTriState.False : DataGridViewTriState.True;
                    dc.HeaderCell.SortGlyphDirection = c.SortOrder == ColumnSortOrder.Ascending ? SortOrder.Ascending : c.SortOrder == ColumnSortOrder.Descending ? SortOrder.Descending : SortOrder.None;
                    dc.ToolTipText = c.ToolTip;
                    c.AppearanceCell.ApplyTo(dc.DefaultCellStyle);
                    dgv.Columns.Add(dc);
                }
                ApplyOptions();
                dgv.ResumeLayout();
            }
            finally { syncing = false; }
            OnRowsChanged(true);
            RaiseLayout(EventArgs.Empty);
        }

        void ApplyOptions()
        {
            if (dgv == null) return;
            dgv.RowHeadersVisible = OptionsView.ShowIndicator;
            dgv.ColumnHeadersVisible = OptionsView.ShowColumnHeaders;
            // The DataGridView takes no Fill while a column is frozen (a fixed GridColumn).
            dgv.AutoSizeColumnsMode = OptionsView.ColumnAutoWidth && !dgv.Columns.Cast<DataGridViewColumn>().Any(x => x.Frozen) ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None;
            dgv.AllowUserToOrderColumns = OptionsCustomization.AllowColumnMoving;
            dgv.AllowUserToResizeRows = OptionsCustomization.AllowRowSizing;
            dgv.MultiSelect = OptionsSelection.MultiSelect;
            // Only CellSelect gives cell selection. Any other MultiSelectMode, CheckBoxRowSelect
            // included, becomes whole-row selection in this stub, with none of the check-box
            // column that DevExpress shows for CheckBoxRowSelect.
            dgv.SelectionMode = OptionsSelection.MultiSelect && OptionsSelection.MultiSelectMode == GridMultiSelectMode.CellSelect ? DataGridViewSelectionMode.CellSelect : DataGridViewSelectionMode.FullRowSelect;
            dgv.CellBorderStyle = (bool)OptionsView.ShowHorizontalLines && (bool)OptionsView.ShowVerticalLines ? DataGridViewCellBorderStyle.Single
                : (bool)OptionsView.ShowHorizontalLines ? DataGridViewCellBorderStyle.SingleHorizontal : (bool)OptionsView.ShowVerticalLines ? DataGridViewCellBorderStyle.SingleVertical : DataGridViewCellBorderStyle.None;
            if (RowHeight > 0) dgv.RowTemplate.Height = RowHeight;
            if (OptionsView.RowAutoHeight) dgv.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.DisplayedCells;
            if (ColumnPanelRowHeight > 0) { dgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.EnableResizing; dgv.ColumnHeadersHeight = ColumnPanelRowHeight; }
            Appearance.HeaderPanel.ApplyTo(dgv.ColumnHeadersDefaultCellStyle);
            Appearance.Row.ApplyTo(dgv.DefaultCellStyle);
            GridControl?.UpdateFooter();
        }

        /// <summary>Sets the DataGridView row count and repaints after the rows changed.</summary>
        internal override void OnRowsChanged(bool structure)
        {
            if (dgv == null) return;
            if (structure)
            {
                HideEditor();
                syncing = true;
                try
                {
                    int n = ShownCount + (HasNewItemRow ? 1 : 0);
                    // Rows need columns (Mono's DataGridView fails on rows without any); LayoutChanged comes back here once they exist.
                    if (dgv.RowCount != n && (n == 0 || dgv.Columns.Count > 0)) { if (n == 0) dgv.Rows.Clear(); else dgv.RowCount = n; RaiseRowCountChanged(); }
                    foreach (DataGridViewColumn dc in dgv.Columns)
                        if (dc.Tag is GridColumn c) dc.HeaderCell.SortGlyphDirection = c.SortOrder == ColumnSortOrder.Ascending ? SortOrder.Ascending : c.SortOrder == ColumnSortOrder.Descending ? SortOrder.Descending : SortOrder.None;
                    ApplyFocusToGrid();
                }
                finally { syncing = false; }
            }
            dgv.Invalidate();
            GridControl?.UpdateFooter();
        }

        void ApplyFocusToGrid()
        {
            if (dgv == null || dgv.Columns.Count == 0) return;
            int r = HandleToDgvIndex(FocusedRowHandle);
            int ci = DgvColumnIndex(FocusedColumn);
            if (ci < 0) ci = dgv.CurrentCell?.ColumnIndex ?? (dgv.Columns.Count > 0 ? 0 : -1);
            if (r < 0 || ci < 0 || r >= dgv.RowCount) return;
            if (dgv.CurrentCell != null && dgv.CurrentCell.RowIndex == r && dgv.CurrentCell.ColumnIndex == ci) return;
            bool old = syncing; syncing = true;
            try { dgv.CurrentCell = dgv.Rows[r].Cells[ci]; } catch (InvalidOperationException) { } finally { syncing = old; }
        }

        internal override void OnFocusedRowMoved() { if (!syncing) { HideEditorWithPost(); syncing = true; try { ApplyFocusToGrid(); } finally { syncing = false; } } }

        void HandleCellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            int h = DgvIndexToHandle(e.RowIndex);
            var c = ColumnOf(e.ColumnIndex);
            if (c == null || !IsDataHandle(h)) { e.Value = null; return; }
            object v = GetRowCellValue(h, c);
            if (dgv.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn)
            {
                var ri = GetRowCellRepositoryItem(h, c, false) as RepositoryItemCheckEdit;
                e.Value = ri != null ? ri.IsChecked(v) : v is bool b && b;
                return;
            }
            e.Value = v;
        }

        void HandleCellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            int h = DgvIndexToHandle(e.RowIndex);
            var c = ColumnOf(e.ColumnIndex);
            if (c == null) return;
            if (!IsDataHandle(h)) { if (!(dgv.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn)) { e.Value = ""; e.FormattingApplied = true; } if (IsGroupRow(h)) { var ga = new AppearanceObject(); ga.BackColor = SystemColors.Control; ga.Assign(Appearance.GroupRow); ga.ApplyTo(e.CellStyle); if (!ga.Options.UseBackColor) e.CellStyle.BackColor = SystemColors.Control; } return; }
            object raw = GetRowCellValue(h, c);
            if (!(dgv.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn))
            {
                e.Value = GetDisplayText(h, c, raw);
                e.FormattingApplied = true;
            }
            int indent = GetCellIndent(h, c);
            if (indent > 0) e.CellStyle.Padding = new Padding(indent, 0, 0, 0);
            var state = GetState(h, c);
            var app = new AppearanceObject();
            if ((h & 1) == 0 && OptionsView.EnableAppearanceEvenRow) app.Assign(Appearance.EvenRow);
            if ((h & 1) == 1 && OptionsView.EnableAppearanceOddRow) app.Assign(Appearance.OddRow);
            if (c.AppearanceCell.Options.UseBackColor || c.AppearanceCell.Options.UseForeColor || c.AppearanceCell.HasFont || c.AppearanceCell.TextOptions.HAlignment != HorzAlignment.Default) app.Assign(c.AppearanceCell);
            var ri = GetRowCellRepositoryItem(h, c, false);
            if (ri != null && (ri.Appearance.Options.UseBackColor || ri.Appearance.Options.UseForeColor)) app.Assign(ri.Appearance);
            if (RowStyle != null) { var rs = new RowStyleEventArgs(h, state, app); RowStyle(this, rs); }
            if (RowCellStyle != null) { var ev = new RowCellStyleEventArgs(h, c, state, app) { CellValue = raw }; RowCellStyle(this, ev); }
            app.ApplyTo(e.CellStyle);
            if (app.Options.UseBackColor && !app.BackColor.IsEmpty) e.CellStyle.SelectionBackColor = Blend(app.BackColor, SystemColors.Highlight);
            if (app.Options.UseForeColor && !app.ForeColor.IsEmpty) e.CellStyle.SelectionForeColor = SystemColors.HighlightText;
            if (c.ColumnEdit == null && IsNumeric(GetColumnType(c)) && c.AppearanceCell.TextOptions.HAlignment == HorzAlignment.Default && app.TextOptions.HAlignment == HorzAlignment.Default)
                e.CellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
        }
        static Color Blend(Color a, Color b) => Color.FromArgb((a.R + b.R) / 2, (a.G + b.G) / 2, (a.B + b.B) / 2);
        static bool IsNumeric(Type t) { t = Nullable.GetUnderlyingType(t) ?? t; return t == typeof(int) || t == typeof(long) || t == typeof(short) || t == typeof(double) || t == typeof(float) || t == typeof(decimal); }

        GridRowCellState GetState(int h, GridColumn c)
        {
            var s = GridRowCellState.Default;
            if (h == FocusedRowHandle) s |= GridRowCellState.Focused;
            if (h == FocusedRowHandle && c == FocusedColumn) s |= GridRowCellState.FocusedCell;
            if (IsRowSelected(h)) s |= GridRowCellState.Selected;
            if (dgv != null && dgv.ContainsFocus) s |= GridRowCellState.GridFocused;
            s |= (h & 1) == 0 ? GridRowCellState.Even : GridRowCellState.Odd;
            return s;
        }

        void HandleCellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            var c = ColumnOf(e.ColumnIndex);
            if (c == null) return;
            var cache = new GraphicsCache(e.Graphics);
            if (e.RowIndex < 0)
            {
                if (CustomDrawColumnHeader == null) return;
                var app = new AppearanceObject("HeaderPanel"); app.Assign(Appearance.HeaderPanel);
                var info = new Drawing.GridColumnInfoArgs(c, e.CellBounds, app);
                var args = new ColumnHeaderCustomDrawEventArgs(cache, c, info) { DefaultDrawAction = () => e.Paint(e.ClipBounds, DataGridViewPaintParts.All) };
                CustomDrawColumnHeader(this, args);
                e.Handled = args.Handled;
                return;
            }
            int h = DgvIndexToHandle(e.RowIndex);
            if (IsGroupRow(h)) { e.PaintBackground(e.ClipBounds, false); e.Handled = true; return; }
            if (!IsDataHandle(h)) return;
            if (CustomDrawCell == null) { PostDrawCell(e, cache, new GridCellInfo(c, h, e.CellBounds)); return; }
            var ca = new AppearanceObject();
            ca.BackColor = e.CellStyle.BackColor; ca.ForeColor = e.CellStyle.ForeColor; ca.Font = e.CellStyle.Font;
            ca.Options.UseBackColor = ca.Options.UseForeColor = false;
            string text = Convert.ToString(e.FormattedValue);
            var a = new RowCellCustomDrawEventArgs(cache, e.CellBounds, ca, h, c, GetRowCellValue(h, c), text)
            {
                DefaultDrawAction = () => e.Paint(e.ClipBounds, DataGridViewPaintParts.All),
                Cell = new GridCellInfo(c, h, e.CellBounds)
            };
            CustomDrawCell(this, a);
            if (a.Handled) { e.Handled = true; PostDrawCell(e, cache, a.Cell); return; }
            if (a.DisplayText != text || ca.Options.UseBackColor || ca.Options.UseForeColor)
            {
                bool sel = (e.State & DataGridViewElementStates.Selected) != 0;
                e.PaintBackground(e.ClipBounds, sel);
                if (!sel && ca.Options.UseBackColor) using (var b = new SolidBrush(ca.BackColor)) e.Graphics.FillRectangle(b, Rectangle.Inflate(e.CellBounds, -1, -1));
                var flags = TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | (e.CellStyle.Alignment.ToString().EndsWith("Right") ? TextFormatFlags.Right : e.CellStyle.Alignment.ToString().EndsWith("Center") ? TextFormatFlags.HorizontalCenter : TextFormatFlags.Left);
                TextRenderer.DrawText(e.Graphics, a.DisplayText, ca.Font, Rectangle.Inflate(e.CellBounds, -2, 0), sel ? e.CellStyle.SelectionForeColor : ca.ForeColor, flags);
                e.Handled = true;
            }
            PostDrawCell(e, cache, a.Cell);
        }

        /// <summary>Lets a derived view draw over a data cell once it is drawn.</summary>
        void PostDrawCell(DataGridViewCellPaintingEventArgs e, GraphicsCache cache, GridCellInfo cell)
        {
            if (!HasCellPostDraw) return;
            if (!e.Handled) { e.Paint(e.ClipBounds, DataGridViewPaintParts.All); e.Handled = true; }
            OnCellPostDraw(cache, cell);
        }
        protected virtual bool HasCellPostDraw => false;
        /// <summary>Lets a derived view move the text of a data cell right by some pixels.</summary>
        protected virtual int GetCellIndent(int rowHandle, GridColumn column) => 0;
        protected virtual void OnCellPostDraw(GraphicsCache cache, GridCellInfo cell) { }

        /// <summary>Writes a group row's text across the row, indented by its level, with its expand sign.</summary>
        void HandleRowPostPaint(object sender, DataGridViewRowPostPaintEventArgs e)
        {
            int h = DgvIndexToHandle(e.RowIndex);
            if (!IsGroupRow(h)) return;
            var g = GetGroup(h);
            int x = e.RowBounds.Left + (dgv.RowHeadersVisible ? dgv.RowHeadersWidth : 0) + 4 + g.Level * 16 - dgv.HorizontalScrollingOffset;
            var r = new Rectangle(x, e.RowBounds.Top, Math.Max(0, e.RowBounds.Right - x), e.RowBounds.Height);
            TextRenderer.DrawText(e.Graphics, (GetRowExpanded(h) ? "\u2212 " : "+ ") + GetGroupRowDisplayText(h), dgv.Font, r, SystemColors.ControlText, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }

        void HandleCurrentCellChanged(object sender, EventArgs e)
        {
            if (syncing || dgv.CurrentCell == null) return;
            int h = DgvIndexToHandle(dgv.CurrentCell.RowIndex);
            var c = ColumnOf(dgv.CurrentCell.ColumnIndex);
            if (activeEditor != null && ((h == editorRow && c == editorColumn) || activeEditor.ContainsFocus)) return;
            HideEditorWithPost();
            syncing = true;
            try
            {
                if (c != FocusedColumn) SetFocusedColumnSilently(c);
                if (h != FocusedRowHandle) { int prev = FocusedRowHandle; SetFocusedRowSilently(h); RaiseFocusedRowChanged(prev, h); }
            }
            finally { syncing = false; }
        }

        void HandleSelectionChanged(object sender, EventArgs e)
        {
            if (syncing) return;
            SyncSelectionFromUi();
            RaiseSelectionChanged();
        }

        internal override void SyncSelectionFromUi()
        {
            if (dgv == null || !MultiSelect) return;
            SelectedSet.Clear();
            if (dgv.SelectionMode == DataGridViewSelectionMode.FullRowSelect) { foreach (DataGridViewRow r in dgv.SelectedRows) { int h = DgvIndexToHandle(r.Index); if (IsValidRowHandle(h)) SelectedSet.Add(h); } }
            else foreach (DataGridViewCell cell in dgv.SelectedCells) { int h = DgvIndexToHandle(cell.RowIndex); if (IsValidRowHandle(h)) SelectedSet.Add(h); }
        }
        internal override bool HasUiSelection => dgv != null && dgv.SelectedCells.Count > 0;
        internal override void OnSelectionChangedByCode()
        {
            if (dgv != null && MultiSelect)
            {
                syncing = true;
                try { dgv.ClearSelection(); foreach (var h in SelectedSet) { int r = HandleToDgvIndex(h); if (r >= 0 && r < dgv.RowCount) dgv.Rows[r].Selected = true; } }
                finally { syncing = false; }
            }
            base.OnSelectionChangedByCode();
        }
        public override void SelectAll() { if (dgv != null && MultiSelect) { dgv.SelectAll(); SyncSelectionFromUi(); RaiseSelectionChanged(); } else base.SelectAll(); }

        void HandleHeaderClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            var c = ColumnOf(e.ColumnIndex);
            if (c == null) return;
            if (e.Button == MouseButtons.Right) { ShowColumnMenu(c, e.Location, e.ColumnIndex); return; }
            if (e.Button != MouseButtons.Left || !OptionsCustomization.AllowSort || !c.OptionsColumn.AllowSort) return;
            var order = c.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
            if ((Control.ModifierKeys & Keys.Control) != 0) order = ColumnSortOrder.None;
            if ((Control.ModifierKeys & (Keys.Shift | Keys.Control)) == 0) foreach (var o in Columns) if (o != c && o.GroupIndex < 0) o.SetSortDirect(ColumnSortOrder.None, -1);
            c.SetSortDirect(order, c.SortIndex >= 0 ? c.SortIndex : Columns.Count(x => x.SortIndex >= 0));
            OnSortChanged();
        }

        /// <summary>Header menu: sort, filter by one of the column's values, clear the filter.</summary>
        void ShowColumnMenu(GridColumn c, Point location, int dgvColumn)
        {
            var hit = CalcHitInfo(dgv.PointToClient(Control.MousePosition));
            var menu = new Utils.Menu.DXPopupMenu();
            if (OptionsMenu.EnableColumnMenu)
            {
                if (c.OptionsColumn.AllowSort && OptionsCustomization.AllowSort)
                {
                    menu.Items.Add(new Utils.Menu.DXMenuItem("Sort Ascending", (s, e) => { foreach (var o in Columns) o.SetSortDirect(ColumnSortOrder.None, -1); c.SetSortDirect(ColumnSortOrder.Ascending, 0); OnSortChanged(); }));
                    menu.Items.Add(new Utils.Menu.DXMenuItem("Sort Descending", (s, e) => { foreach (var o in Columns) o.SetSortDirect(ColumnSortOrder.None, -1); c.SetSortDirect(ColumnSortOrder.Descending, 0); OnSortChanged(); }));
                    menu.Items.Add(new Utils.Menu.DXMenuItem("Clear Sorting", (s, e) => ClearSorting()));
                }
                if (c.OptionsColumn.AllowGroup && OptionsCustomization.AllowGroup)
                {
                    if (c.GroupIndex < 0) menu.Items.Add(new Utils.Menu.DXMenuItem("Group By This Column", (s, e) => c.GroupIndex = Columns.Count(x => x.GroupIndex >= 0)));
                    else menu.Items.Add(new Utils.Menu.DXMenuItem("Ungroup", (s, e) => c.UnGroup()));
                }
                if (c.OptionsFilter.AllowFilter && OptionsCustomization.AllowFilter)
                {
                    var values = new List<object>();
                    var items = new ArrayList();
                    // The filter values are capped at the first 50 distinct values in sort order.
                    // They are offered inside the header's right-click menu, and
                    // ShowFilterPopupListBox is raised there. DevExpress lists the values in the
                    // dropdown of the header's filter button instead.
                    foreach (var v in Enumerable.Range(0, DataList.Count).Select(i => GetListValue(i, c)).Distinct().OrderBy(v => v, Comparer<object>.Create(CompareValues)).Take(50)) items.Add(v);
                    ShowFilterPopupListBox?.Invoke(this, new FilterPopupListBoxEventArgs(c, items));
                    var sub = new Utils.Menu.DXSubMenuItem("Filter");
                    sub.Items.Add(new Utils.Menu.DXMenuItem("(All)", (s, e) => c.FilterInfo = ColumnFilterInfo.Empty));
                    foreach (var v in items)
                    {
                        var val = v;
                        { var mi = new Utils.Menu.DXMenuCheckItem(GetDisplayText(0, c, v), !c.FilterInfo.IsEmpty && c.FilterInfo.Fits(val)); mi.Click += (s, e) => c.FilterInfo = new ColumnFilterInfo(val); sub.Items.Add(mi); }
                    }
                    menu.Items.Add(sub);
                }
            }
            var args = new PopupMenuShowingEventArgs(GridMenuType.Column, hit, location) { Menu = menu };
            PopupMenuShowing?.Invoke(this, args);
            if (args.Allow && args.Menu != null && args.Menu.Items.Count > 0) args.Menu.ShowPopup(dgv, dgv.PointToClient(Control.MousePosition));
        }

        void HandleCellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex < 0) return;
            int h = DgvIndexToHandle(e.RowIndex);
            var c = ColumnOf(e.ColumnIndex);
            if (IsGroupRow(h) && e.Button == MouseButtons.Left) { SetRowExpanded(h, !GetRowExpanded(h)); return; }
            if (e.Button == MouseButtons.Right)
            {
                var args = new PopupMenuShowingEventArgs(GridMenuType.Row, CalcHitInfo(dgv.PointToClient(Control.MousePosition)), dgv.PointToClient(Control.MousePosition)) { Menu = new Utils.Menu.DXPopupMenu() };
                PopupMenuShowing?.Invoke(this, args);
                if (args.Allow && args.Menu != null && args.Menu.Items.Count > 0) args.Menu.ShowPopup(dgv, args.Point);
                return;
            }
            if (c == null || e.Button != MouseButtons.Left) return;
            if (dgv.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn) { ToggleCheck(h, c); return; }
            if (OptionsBehavior.EditorShowMode == EditorShowMode.MouseDown || OptionsBehavior.EditorShowMode == EditorShowMode.Click || OptionsBehavior.EditorShowMode == EditorShowMode.MouseUp) ShowEditor();
        }

        void ToggleCheck(int h, GridColumn c)
        {
            if (!CanEdit(h, c) || !RaiseShowingEditor()) return;
            var ri = GetRowCellRepositoryItem(h, c, true) as RepositoryItemCheckEdit ?? new RepositoryItemCheckEdit();
            object v = ri.IsChecked(GetRowCellValue(h, c)) ? ri.ValueUnchecked : ri.ValueChecked;
            var ve = RaiseValidatingEditor(v);
            if (!ve.Valid) { if (RaiseInvalidValue(ve.ErrorText, v)) MessageBox.Show(dgv, ve.ErrorText); return; }
            SetRowCellValue(h, c, ve.Value);
            ri.RaiseCheckedChanged(this, EventArgs.Empty);
        }

        void HandleCellDoubleClick(object sender, DataGridViewCellEventArgs e) { if (e.RowIndex >= 0 && !(dgv.Columns[e.ColumnIndex] is DataGridViewCheckBoxColumn)) ShowEditor(); }

        void HandleKeyDown(object sender, KeyEventArgs e)
        {
            RaiseKeyDown(e);
            if (e.Handled) return;
            if (IsGroupRow(FocusedRowHandle) && (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Add || e.KeyCode == Keys.Subtract || e.KeyCode == Keys.Right || e.KeyCode == Keys.Left))
            { SetRowExpanded(FocusedRowHandle, e.KeyCode == Keys.Enter ? !GetRowExpanded(FocusedRowHandle) : e.KeyCode == Keys.Add || e.KeyCode == Keys.Right); e.Handled = true; }
            else if (e.KeyCode == Keys.F2 || (e.KeyCode == Keys.Enter && activeEditor == null && Editable)) { ShowEditor(); e.Handled = true; }
            else if (e.KeyCode == Keys.Space && FocusedColumn != null && dgv.CurrentCell?.OwningColumn is DataGridViewCheckBoxColumn) { ToggleCheck(FocusedRowHandle, FocusedColumn); e.Handled = true; }
            else if (e.KeyCode == Keys.Delete && e.Control && OptionsBehavior.AllowDeleteRows && Editable) { DeleteSelectedRows(); e.Handled = true; }
        }

        void HandleKeyPress(object sender, KeyPressEventArgs e)
        {
            RaiseKeyPress(e);
            if (e.Handled || char.IsControl(e.KeyChar) || activeEditor != null) return;
            if (dgv.CurrentCell?.OwningColumn is DataGridViewCheckBoxColumn) return;
            ShowEditor();
            if (activeEditor is TextEdit te && te.TextBox != null && !te.Properties.ReadOnly && te.Properties.TextEditStyle() == XtraEditors.Controls.TextEditStyles.Standard)
            {
                te.TextBox.Text = e.KeyChar.ToString();
                te.TextBox.SelectionStart = 1;
                e.Handled = true;
            }
        }
        void HandleKeyUp(object sender, KeyEventArgs e) => RaiseKeyUp(e);

        void HandleScroll(object sender, ScrollEventArgs e)
        {
            PositionEditor();
            if (dgv.FirstDisplayedScrollingRowIndex != lastTop) { lastTop = dgv.FirstDisplayedScrollingRowIndex; TopRowChanged?.Invoke(this, EventArgs.Empty); }
            if (dgv.HorizontalScrollingOffset != lastLeft) { lastLeft = dgv.HorizontalScrollingOffset; LeftCoordChanged?.Invoke(this, EventArgs.Empty); GridControl?.UpdateFooter(); }
        }

        void HandleColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            if (syncing || !(e.Column.Tag is GridColumn c)) return;
            syncing = true;
            try { c.Width = e.Column.Width; } finally { syncing = false; }
            RaiseColumnWidthChanged(c);
            GridControl?.UpdateFooter();
        }

        void HandleColumnDisplayIndexChanged(object sender, DataGridViewColumnEventArgs e)
        {
            if (syncing || !(e.Column.Tag is GridColumn c)) return;
            syncing = true;
            try
            {
                foreach (DataGridViewColumn dc in dgv.Columns) if (dc.Tag is GridColumn gc) gc.SetVisibleIndexDirect(dc.DisplayIndex);
            }
            finally { syncing = false; }
            GridControl?.UpdateFooter();
        }

        MouseEventArgs ToGrid(MouseEventArgs e) => GridControl == null ? e : new MouseEventArgs(e.Button, e.Clicks, e.X + dgv.Left, e.Y + dgv.Top, e.Delta);
        void HandleMouseDown(object sender, MouseEventArgs e) => RaiseMouseDown(Utils.DXMouseEventArgs.GetMouseArgs(ToGrid(e)));
        void HandleMouseUp(object sender, MouseEventArgs e) => RaiseMouseUp(Utils.DXMouseEventArgs.GetMouseArgs(ToGrid(e)));
        void HandleMouseMove(object sender, MouseEventArgs e) => RaiseMouseMove(ToGrid(e));
        void HandleMouseEnter(object sender, EventArgs e) => RaiseMouseEnter(e);
        void HandleMouseLeave(object sender, EventArgs e) => RaiseMouseLeave(e);
        void HandleClick(object sender, EventArgs e) => RaiseClick(e);
        void HandleDoubleClick(object sender, EventArgs e) => RaiseDoubleClick(Utils.DXMouseEventArgs.GetMouseArgs(ToGrid(dgv.PointToClient(Control.MousePosition) is Point p ? new MouseEventArgs(MouseButtons.Left, 2, p.X, p.Y, 0) : null)));
        void HandleGotFocus(object sender, EventArgs e) { if (GridControl != null) GridControl.FocusedView = this; RaiseGotFocus(e); }
        void HandleLostFocus(object sender, EventArgs e) => RaiseLostFocus(e);

        // ---------------------------------------------------------------- in-place editing
        public override BaseEdit ActiveEditor => activeEditor;

        bool CanEdit(int h, GridColumn c)
        {
            if (c == null || !Editable || !c.OptionsColumn.AllowEdit || c.OptionsColumn.ReadOnly) return false;
            if (h == GridControl.NewItemRowHandle) return true;
            if (!IsDataHandle(h)) return false;
            var pd = GetProperty(c.FieldName);
            return pd == null ? c.IsUnbound : !pd.IsReadOnly;
        }

        internal override RepositoryItem GetRowCellRepositoryItem(int rowHandle, GridColumn column, bool forEditing)
        {
            var ri = base.GetRowCellRepositoryItem(rowHandle, column, forEditing);
            if (CustomRowCellEdit != null)
            {
                var e = new CustomRowCellEditEventArgs(rowHandle, column, ri) { CellValue = IsDataHandle(rowHandle) ? GetRowCellValue(rowHandle, column) : null };
                CustomRowCellEdit(this, e);
                ri = e.RepositoryItem;
            }
            if (forEditing && CustomRowCellEditForEditing != null)
            {
                var e = new CustomRowCellEditEventArgs(rowHandle, column, ri);
                CustomRowCellEditForEditing(this, e);
                ri = e.RepositoryItem;
            }
            return ri;
        }

        /// <summary>Opens the cell's editor (a copy of its repository item) over the focused cell.</summary>
        public override void ShowEditor()
        {
            if (dgv == null || activeEditor != null) return;
            int h = FocusedRowHandle;
            var c = FocusedColumn ?? ColumnOf(dgv.CurrentCell?.ColumnIndex ?? -1);
            if (!CanEdit(h, c) || !RaiseShowingEditor()) return;
            var ri = GetRowCellRepositoryItem(h, c, true);
            BaseEdit editor = ri != null ? ri.CreateEditor() : new TextEdit();
            if (ri != null) editor.Properties.Assign(ri);
            if (ri == null && c.DisplayFormat.FormatType != FormatType.None) editor.Properties.DisplayFormat.Assign(c.DisplayFormat);
            editor.Syncing = true;
            try { editor.EditValue = IsDataHandle(h) ? GetRowCellValue(h, c) : null; } finally { editor.Syncing = false; }
            editor.UpdateInner();
            editor.IsModified = false;
            activeEditor = editor; editorRow = h; editorColumn = c;
            editor.KeyDown += HandleEditorKeyDown;
            editor.Leave += HandleEditorLeave;
            if (editor is PopupBaseEdit pe) pe.CloseUp += (s, e) => { if (e.AcceptValue) dgv.BeginInvoke((MethodInvoker)(() => { if (activeEditor == editor) PostEditor(); })); };
            EditorHost.Controls.Add(editor);
            editor.BringToFront();
            PositionEditor();
            editor.Visible = true;
            editor.Focus();
            RaiseShownEditor();
        }

        void PositionEditor()
        {
            if (activeEditor == null || dgv == null) return;
            int r = HandleToDgvIndex(editorRow), ci = DgvColumnIndex(editorColumn);
            if (r < 0 || ci < 0) { HideEditor(); return; }
            var rect = dgv.GetCellDisplayRectangle(ci, r, false);
            if (rect.IsEmpty) { activeEditor.Visible = false; return; }
            if (EditorHost != dgv) rect.Offset(dgv.Left, dgv.Top);
            activeEditor.Bounds = rect;
            activeEditor.Visible = true;
        }

        void HandleEditorKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape) { HideEditor(); dgv.Focus(); e.Handled = true; }
            else if (e.KeyCode == Keys.Enter && !(sender is MemoEdit) && !((sender as PopupBaseEdit)?.IsPopupOpen ?? false))
            {
                if (PostEditor()) { HideEditor(); dgv.Focus(); }
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Tab)
            {
                if (PostEditor()) { HideEditor(); dgv.Focus(); SendKeys.Send(e.Shift ? "+{TAB}" : "{TAB}"); }
                e.Handled = true;
            }
        }

        void HandleEditorLeave(object sender, EventArgs e)
        {
            if (activeEditor != sender) return;
            if (OptionsBehavior.CloseEditorOnLostFocus) HideEditorWithPost();
        }

        void HideEditorWithPost() { if (activeEditor != null && PostEditor()) HideEditor(); }

        /// <summary>Validates the editor value (ValidatingEditor) and writes it into the row.</summary>
        public override bool PostEditor()
        {
            var editor = activeEditor;
            if (editor == null || !editor.IsModified) return true;
            var ve = RaiseValidatingEditor(editor.EditValue);
            if (!ve.Valid)
            {
                editor.ErrorText = ve.ErrorText;
                if (RaiseInvalidValue(ve.ErrorText, ve.Value) && !string.IsNullOrEmpty(ve.ErrorText)) MessageBox.Show(dgv, ve.ErrorText);
                return false;
            }
            object value = ve.Value;
            var t = GetColumnType(editorColumn);
            if (value is string s && t != typeof(string) && t != typeof(object))
            {
                try { value = editor.Properties.ParseText(s, t); }
                catch (Exception ex) when (ex is FormatException || ex is NotSupportedException || ex is ArgumentException || ex is OverflowException || (ex.InnerException is FormatException))
                {
                    if (RaiseInvalidValue(ex.Message, s)) MessageBox.Show(dgv, "Invalid value: " + s);
                    return false;
                }
            }
            editor.IsModified = false;
            int h = editorRow;
            if (h == GridControl.NewItemRowHandle) { h = AddNewRowInternal(); editorRow = h; }
            try { SetRowCellValue(h, editorColumn, value); }
            catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is InvalidCastException || ex is System.Reflection.TargetInvocationException)
            {
                var msg = (ex.InnerException ?? ex).Message;
                if (RaiseInvalidValue(msg, value)) MessageBox.Show(dgv, msg);
                return false;
            }
            if (RaiseValidateRow(h)) RaiseRowUpdated(h);
            return true;
        }

        public override void HideEditor()
        {
            var editor = activeEditor;
            if (editor == null) return;
            activeEditor = null;
            editor.KeyDown -= HandleEditorKeyDown;
            editor.Leave -= HandleEditorLeave;
            bool hadFocus = editor.ContainsFocus;
            editor.Parent?.Controls.Remove(editor);
            editor.Dispose();
            editorRow = GridControl.InvalidRowHandle; editorColumn = null;
            RaiseHiddenEditor();
            if (hadFocus) dgv?.Focus();
            dgv?.InvalidateRow(Math.Max(0, HandleToDgvIndex(FocusedRowHandle)));
        }

        public override void RefreshRow(int rowHandle)
        {
            int r = HandleToDgvIndex(rowHandle);
            if (dgv != null && r >= 0 && r < dgv.RowCount) dgv.InvalidateRow(r); else dgv?.Invalidate();
            GridControl?.UpdateFooter();
        }

        // ---------------------------------------------------------------- geometry & misc
        public GridHitInfo CalcHitInfo(Point pt) => CalcHitInfo(pt.X, pt.Y);
        public GridHitInfo CalcHitInfo(int x, int y)
        {
            var hi = new GridHitInfo { HitPoint = new Point(x, y), View = this };
            if (dgv == null) return hi;
            var p = new Point(x - dgv.Left, y - dgv.Top);
            var t = dgv.HitTest(p.X, p.Y);
            switch (t.Type)
            {
                case DataGridViewHitTestType.Cell:
                    hi.HitTest = GridHitTest.RowCell; hi.RowHandle = DgvIndexToHandle(t.RowIndex); hi.Column = ColumnOf(t.ColumnIndex); break;
                case DataGridViewHitTestType.ColumnHeader:
                    hi.HitTest = GridHitTest.Column; hi.Column = ColumnOf(t.ColumnIndex); break;
                case DataGridViewHitTestType.RowHeader:
                    hi.HitTest = GridHitTest.RowIndicator; hi.RowHandle = DgvIndexToHandle(t.RowIndex); break;
                case DataGridViewHitTestType.TopLeftHeader:
                    hi.HitTest = GridHitTest.ColumnPanel; break;
                case DataGridViewHitTestType.HorizontalScrollBar:
                    hi.HitTest = GridHitTest.HScrollBar; break;
                case DataGridViewHitTestType.VerticalScrollBar:
                    hi.HitTest = GridHitTest.VScrollBar; break;
                default:
                    hi.HitTest = p.Y >= 0 && p.Y < dgv.Height ? GridHitTest.EmptyRow : GridHitTest.None; break;
            }
            if (GridControl != null && GridControl.FooterBounds.Contains(x, y)) hi.HitTest = GridHitTest.Footer;
            return hi;
        }

        public int TopRowIndex
        {
            get => dgv == null || dgv.RowCount == 0 ? 0 : Math.Max(0, dgv.FirstDisplayedScrollingRowIndex);
            set { if (dgv != null && value >= 0 && value < dgv.RowCount) { dgv.FirstDisplayedScrollingRowIndex = value; TopRowChanged?.Invoke(this, EventArgs.Empty); } }
        }
        public int LeftCoord
        {
            get => dgv?.HorizontalScrollingOffset ?? 0;
            set { if (dgv != null) { dgv.HorizontalScrollingOffset = Math.Max(0, value); LeftCoordChanged?.Invoke(this, EventArgs.Empty); } }
        }
        public void MakeRowVisible(int rowHandle) { int r = HandleToDgvIndex(rowHandle); if (dgv != null && r >= 0 && r < dgv.RowCount && !dgv.Rows[r].Displayed) dgv.FirstDisplayedScrollingRowIndex = r; }
        /// <summary>
        /// The invalidate argument is ignored in this stub, whereas DevExpress uses it to decide
        /// whether the view is repainted after scrolling.
        /// </summary>
        public void MakeRowVisible(int rowHandle, bool invalidate) => MakeRowVisible(rowHandle);
        public void MakeColumnVisible(GridColumn column) { int ci = DgvColumnIndex(column); if (dgv != null && ci >= 0 && !dgv.Columns[ci].Frozen && !dgv.Columns[ci].Displayed) dgv.FirstDisplayedScrollingColumnIndex = ci; }
        /// <summary>Whether the row is scrolled into the grid's client area, wholly or in part.</summary>
        public RowVisibleState IsRowVisible(int rowHandle)
        {
            int r = HandleToDgvIndex(rowHandle);
            if (dgv == null || r < 0 || r >= dgv.RowCount || !dgv.Rows[r].Displayed) return RowVisibleState.Hidden;
            return dgv.GetRowDisplayRectangle(r, true).Height < dgv.GetRowDisplayRectangle(r, false).Height ? RowVisibleState.Partially : RowVisibleState.Visible;
        }
        public void BestFitColumns() { foreach (var c in VisibleColumnsOrdered.ToList()) BestFitColumn(c); }
        internal override void BestFitColumn(GridColumn c) { c.Width = CalcBestWidth(c); }
        internal override int CalcBestWidth(GridColumn c)
        {
            var font = dgv?.Font ?? Control.DefaultFont;
            int w = TextRenderer.MeasureText(c.GetCaption(), font).Width + 24;
            // A BestFitMaxRowCount of zero or below measures at most 1000 rows here; in DevExpress
            // -1 means every row is measured. For example, with 5000 rows and the default -1, only
            // handles 0 to 999 are measured.
            int n = BestFitMaxRowCount > 0 ? Math.Min(BestFitMaxRowCount, RowCount) : Math.Min(RowCount, 1000);
            for (int h = 0; h < n; h++) w = Math.Max(w, TextRenderer.MeasureText(GetRowCellDisplayText(h, c), font).Width + 10);
            return w;
        }
        /// <summary>
        /// Master-detail is not shown in this stub. CollapseAllDetails, ExpandMasterRow,
        /// CollapseMasterRow and SetMasterRowExpanded do nothing, while DevExpress opens and closes
        /// the detail views of master rows.
        /// </summary>
        public void CollapseAllDetails() { }
        public void ExpandMasterRow(int rowHandle) { }
        public void CollapseMasterRow(int rowHandle) { }
        public void SetMasterRowExpanded(int rowHandle, bool expand) { }
        public bool GetMasterRowExpandedEx(int rowHandle, int relationIndex) => GetMasterRowExpanded(rowHandle);
        /// <summary>Whether the focused row is the last row shown.</summary>
        public bool IsLastVisibleRow => RowCount > 0 && FocusedRowHandle == GetVisibleRowHandle(RowCount - 1);
        /// <summary>Recalculates the footer summaries.</summary>
        public void UpdateSummary() => GridControl?.UpdateFooter();
        /// <summary>The layout of the view as drawn: the header cell of each column.</summary>
        public ViewInfo.GridViewInfo GetViewInfo() => new ViewInfo.GridViewInfo(this);
        internal System.Drawing.Rectangle GetColumnHeaderBounds(GridColumn c) { int i = DgvColumnIndex(c); return dgv == null || i < 0 ? System.Drawing.Rectangle.Empty : dgv.GetCellDisplayRectangle(i, -1, false); }
        /// <summary>
        /// Always false in this stub, whatever the row; DevExpress reports whether the master row's
        /// details are open.
        /// </summary>
        public bool GetMasterRowExpanded(int rowHandle) => false;

        /// <summary>True for a row whose data source row has detail lists (IRelationList) that are not empty.</summary>
        public bool IsMasterRow(int rowHandle) => DataList is IRelationList rl && rl.RelationCount > 0 && IsDataHandle(rowHandle);
        public bool IsMasterRowEmpty(int rowHandle)
        {
            if (!(DataList is IRelationList rl) || !IsDataHandle(rowHandle)) return true;
            for (int i = 0; i < rl.RelationCount; i++) if (!rl.IsMasterRowEmpty(GetDataSourceRowIndex(rowHandle), i)) return false;
            return true;
        }
        /// <summary>
        /// Both give null for every row in this stub, while DevExpress returns the detail view of
        /// an expanded master row.
        /// </summary>
        public BaseView GetDetailView(int rowHandle, int relationIndex) => null;
        public BaseView GetVisibleDetailView(int rowHandle) => null;

        /// <summary>
        /// The group summary shown for the column in a group row (Key: the summary item, Value:
        /// its value for the group's rows); an empty entry when there is none.
        /// </summary>
        public DictionaryEntry GetRowSummaryItem(int rowHandle, GridColumn column)
        {
            var g = GetGroup(rowHandle);
            if (g == null || column == null) return new DictionaryEntry();
            var item = GroupSummary.OfType<GridGroupSummaryItem>().FirstOrDefault(i => i.ShowInGroupColumnFooter == column)
                ?? GroupSummary.OfType<GridGroupSummaryItem>().FirstOrDefault(i => i.ShowInGroupColumnFooter == null && i.FieldName == column.FieldName);
            return item == null ? new DictionaryEntry() : new DictionaryEntry(item, CalcSummary(item, g.DataRows));
        }

        public void CopyToClipboard()
        {
            var sb = new System.Text.StringBuilder();
            var cols = VisibleColumnsOrdered.ToList();
            if (OptionsBehavior.CopyToClipboardWithColumnHeaders) sb.AppendLine(string.Join("\t", cols.Select(c => c.GetCaption())));
            foreach (var h in GetSelectedRows()) sb.AppendLine(string.Join("\t", cols.Select(c => GetRowCellDisplayText(h, c))));
            if (sb.Length > 0) Clipboard.SetText(sb.ToString());
        }

        /// <summary>The footer text of a column's summary.</summary>
        internal string GetFooterText(GridColumn c)
        {
            if (c.SummaryItem.SummaryType == SummaryItemType.None) return "";
            return c.SummaryItem.GetDisplayText(CalcSummary(c.SummaryItem, null), false);
        }
        internal bool RaiseCustomDrawFooterCell(Graphics g, GridColumn c, Rectangle bounds, string text)
        {
            if (CustomDrawFooterCell == null) return false;
            var app = new AppearanceObject("FooterPanel"); app.Assign(Appearance.FooterPanel);
            var e = new FooterCellCustomDrawEventArgs(new GraphicsCache(g), GridControl.InvalidRowHandle, c, bounds, app, text);
            CustomDrawFooterCell(this, e);
            return e.Handled;
        }
        internal IEnumerable<Tuple<GridColumn, Rectangle>> GetColumnRects()
        {
            if (dgv == null) yield break;
            foreach (DataGridViewColumn dc in dgv.Columns)
            {
                if (!(dc.Tag is GridColumn c) || !dc.Displayed) continue;
                var r = dgv.GetColumnDisplayRectangle(dc.Index, false);
                yield return Tuple.Create(c, new Rectangle(r.X + dgv.Left, 0, r.Width, 0));
            }
        }

        // ---------------------------------------------------------------- events
        public event RowCellStyleEventHandler RowCellStyle;
        public event RowStyleEventHandler RowStyle;
        public event RowCellCustomDrawEventHandler CustomDrawCell;
        public event ColumnHeaderCustomDrawEventHandler CustomDrawColumnHeader;
        public event FooterCellCustomDrawEventHandler CustomDrawFooterCell;
        public event CustomRowCellEditEventHandler CustomRowCellEdit;
        public event CustomRowCellEditEventHandler CustomRowCellEditForEditing;
        public event EventHandler TopRowChanged;
        /// <summary>
        /// StartGrouping, EndGrouping and ColumnPanelRowHeightChanged are field-like events of this
        /// class, so only this class can raise them, and none of its code does. DevExpress raises
        /// the first two around grouping changes and the last when the header panel height is set.
        /// </summary>
        public event EventHandler EndGrouping;
        public event EventHandler StartGrouping;
        public event EventHandler LeftCoordChanged;
        public event EventHandler ColumnPanelRowHeightChanged;
        public event PopupMenuShowingEventHandler PopupMenuShowing;
        public event FilterPopupListBoxEventHandler ShowFilterPopupListBox;
    }

    public class GridColumnReadOnlyCollection : ReadOnlyCollectionBase, IEnumerable<GridColumn>
    {
        internal GridColumnReadOnlyCollection(IEnumerable<GridColumn> columns) { foreach (var c in columns) InnerList.Add(c); }
        public GridColumn this[int index] => (GridColumn)InnerList[index];
        public bool Contains(GridColumn c) => InnerList.Contains(c);
        public int IndexOf(GridColumn c) => InnerList.IndexOf(c);
        public new IEnumerator<GridColumn> GetEnumerator() { foreach (GridColumn c in InnerList) yield return c; }
        IEnumerator<GridColumn> IEnumerable<GridColumn>.GetEnumerator() => GetEnumerator();
    }

    static class RepositoryExt
    {
        internal static XtraEditors.Controls.TextEditStyles TextEditStyle(this RepositoryItemTextEdit r) => (r as RepositoryItemButtonEdit)?.TextEditStyle ?? XtraEditors.Controls.TextEditStyles.Standard;
    }
}

namespace DevExpress.XtraGrid.Views.Grid.ViewInfo
{
    public enum GridHitTest { None, GroupRowIndent, Column, ColumnEdge, ColumnFilterButton, ColumnPanel, RowCell, RowIndicator, RowGroupButton, Row, RowPreview, RowDetail, RowDetailIndicator, EmptyRow, GroupPanel, GroupPanelColumn, Footer, CellButton, CustomizationForm, FilterPanel, VScrollBar, HScrollBar, MasterTabPageHeader, RowEdge, ColumnButton, FixedLeftDiv, FixedRightDiv }

    /// <summary>What lies under a point of the grid (CalcHitInfo).</summary>
    public class GridHitInfo
    {
        public GridHitTest HitTest { get; set; }
        public int RowHandle { get; set; } = GridControl.InvalidRowHandle;
        public GridColumn Column { get; set; }
        public Point HitPoint { get; set; }
        public GridView View { get; set; }
        public bool InRow => HitTest == GridHitTest.RowCell || HitTest == GridHitTest.RowIndicator || HitTest == GridHitTest.Row;
        public bool InRowCell => HitTest == GridHitTest.RowCell;
        public bool InColumn => HitTest == GridHitTest.Column || HitTest == GridHitTest.ColumnEdge || HitTest == GridHitTest.ColumnFilterButton;
        public bool InColumnPanel => InColumn || HitTest == GridHitTest.ColumnPanel;
        /// <summary>
        /// Always false here, since CalcHitInfo reports a group row's cells as RowCell; in
        /// DevExpress it is true over a group row.
        /// </summary>
        public bool InGroupRow => false;
        public bool InFooter => HitTest == GridHitTest.Footer;
        public bool IsValid => HitTest != GridHitTest.None;
    }

    public class GridCellInfo
    {
        /// <summary>
        /// ViewInfo is always a TextEditViewInfo carrying only the bounds, whatever editor the cell
        /// uses; DevExpress supplies the view info of the cell's own editor type, such as a check
        /// editor's.
        /// </summary>
        public GridCellInfo(GridColumn column, int rowHandle, Rectangle bounds) { Column = column; RowHandle = rowHandle; Bounds = bounds; ViewInfo = new XtraEditors.ViewInfo.TextEditViewInfo { Bounds = bounds }; }
        /// <summary>Drawing information of the cell's editor.</summary>
        public XtraEditors.ViewInfo.BaseEditViewInfo ViewInfo { get; }
        public GridColumn Column { get; }
        public int RowHandle { get; }
        public Rectangle Bounds { get; }
        public object CellValue { get; set; }
    }

    public class GridViewInfo
    {
        public GridViewInfo(GridView view) { View = view; }
        public GridView View { get; }
        /// <summary>The header cells of the columns (their bounds on the grid).</summary>
        public GridColumnsInfo ColumnsInfo => new GridColumnsInfo(View);
    }

    public class GridColumnsInfo
    {
        readonly GridView view;
        public GridColumnsInfo(GridView view) { this.view = view; }
        public Drawing.GridColumnInfoArgs this[GridColumn column] => column == null ? null : new Drawing.GridColumnInfoArgs(column, view.GetColumnHeaderBounds(column), new Utils.AppearanceObject());
    }
}
