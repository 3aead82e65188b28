// Stand-in for the DevExpress library, written for this project: GridControl, a control that holds
// a DataGridView (and a summary footer) shown by its MainView.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    [DefaultEvent("Click")]
    public class GridControl : Control, ISupportInitialize, XtraPrinting.IPrintable
    {
        public const int InvalidRowHandle = -2147483648;
        public const int NewItemRowHandle = -2147483647;
        public const int AutoFilterRowHandle = -2147483646;

        readonly DataGridView grid;
        readonly Panel footer;
        BaseView mainView, focusedView;
        object dataSource;
        string dataMember = "";
        int initCount, updateCount;

        public GridControl()
        {
            grid = new DataGridView
            {
                Dock = DockStyle.Fill, BorderStyle = BorderStyle.None, BackgroundColor = SystemColors.Window,
                AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersWidth = 24, StandardTab = false,
            };
            grid.RowTemplate.Height = 20;
            // Own binding context: otherwise a binding context created later on the form (e.g. when an
            // in-place editor with a list is added) re-binds the grid and moves its current cell.
            grid.BindingContext = new BindingContext();
            footer = new FooterPanel(this) { Dock = DockStyle.Bottom, Height = 22, Visible = false };
            Controls.Add(grid);
            Controls.Add(footer);
            grid.BringToFront();
            ViewCollection = new ViewRepositoryCollection(this);
            Size = new Size(400, 200);
        }

        /// <summary>The DataGridView that shows the main view's rows.</summary>
        internal DataGridView InnerGrid => grid;
        internal Rectangle FooterBounds => footer.Visible ? footer.Bounds : Rectangle.Empty;

        public object DataSource
        {
            get => dataSource;
            set { dataSource = value; BindViews(); DataSourceChanged?.Invoke(this, EventArgs.Empty); }
        }
        public string DataMember { get => dataMember; set { dataMember = value ?? ""; BindViews(); } }

        /// <summary>The view shown; a new GridView is made when none is set.</summary>
        public BaseView MainView
        {
            get { if (mainView == null && initCount == 0) MainView = CreateDefaultView(); return mainView; }
            set
            {
                if (mainView == value) return;
                (mainView as GridView)?.Detach();
                mainView = value;
                if (value != null)
                {
                    if (!ViewCollection.Contains(value)) ViewCollection.Add(value);
                    if (value.GridControl != this) value.GridControl = this;
                    (value as GridView)?.Attach(grid);
                    BindViews();
                }
                focusedView = value;
            }
        }
        protected virtual BaseView CreateDefaultView() => new GridView();
        public BaseView DefaultView => MainView;
        public BaseView FocusedView { get => focusedView ?? MainView; set => focusedView = value; }
        public ViewRepositoryCollection ViewCollection { get; }
        /// <summary>The grid's views; the main view is among them (made when none is set yet).</summary>
        public BaseViewCollection Views { get { _ = MainView; return new BaseViewCollection(ViewCollection.Cast<BaseView>()); } }
        public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();
        public RepositoryItemCollection ExternalRepository { get; set; }
        public GridLevelNode LevelTree { get; } = new GridLevelNode();
        /// <summary>
        /// This stub only stores this flag and creates no navigator, whereas DevExpress shows an
        /// embedded record navigator at the bottom of the grid when it is true.
        /// </summary>
        public bool UseEmbeddedNavigator { get; set; }
        public bool UseDisabledStatePainter { get; set; } = true;
        public bool ShowOnlyPredefinedDetails { get; set; }
        public bool IsLoading => initCount > 0;

        internal void RegisterView(BaseView view)
        {
            if (!ViewCollection.Contains(view)) ViewCollection.Add(view);
            if (mainView == null && initCount == 0 && view is GridView) MainView = view;
            else if (view == mainView) (view as GridView)?.Attach(grid);
            ViewRegistered?.Invoke(this, new ViewOperationEventArgs(view));
        }
        internal void UnregisterView(BaseView view)
        {
            if (view == mainView) { (view as GridView)?.Detach(); mainView = null; }
            ViewCollection.Remove(view);
            ViewRemoved?.Invoke(this, new ViewOperationEventArgs(view));
        }

        void BindViews()
        {
            if (initCount > 0) return;
            if (MainView is ColumnView cv) cv.SetDataSource(dataSource, dataMember);
            UpdateFooter();
        }

        public void RefreshDataSource() { (mainView as ColumnView)?.RefreshData(); }
        public void ForceInitialize() { if (initCount == 0) BindViews(); }
        public void BeginInit() => initCount++;
        public void EndInit()
        {
            if (initCount > 0) initCount--;
            if (initCount == 0)
            {
                if (mainView == null) { var first = ViewCollection.Cast<BaseView>().FirstOrDefault(); MainView = first ?? CreateDefaultView(); }
                (mainView as GridView)?.Attach(grid);
                BindViews();
                mainView?.LayoutChanged();
            }
        }
        public void BeginUpdate() { updateCount++; mainView?.BeginUpdate(); }
        public void EndUpdate() { if (updateCount > 0) updateCount--; mainView?.EndUpdate(); if (updateCount == 0) OnEndUpdateCompleted(); }
        /// <summary>Called when the last EndUpdate of a BeginUpdate/EndUpdate pair has run.</summary>
        protected virtual void OnEndUpdateCompleted() { }

        public bool IsFocused => ContainsFocus;
        /// <summary>
        /// This stub returns the main view for any point inside the client area and null outside
        /// it; DevExpress returns the view under the point, which can be a detail view.
        /// </summary>
        public BaseView GetViewAt(Point pt) => ClientRectangle.Contains(pt) ? MainView : null;

        /// <summary>Shows the footer strip with the column summaries when the view asks for it.</summary>
        internal void UpdateFooter()
        {
            bool show = mainView is GridView gv && gv.OptionsView.ShowFooter;
            if (footer.Visible != show) footer.Visible = show;
            if (show) footer.Invalidate();
        }

        sealed class FooterPanel : Panel
        {
            readonly GridControl owner;
            public FooterPanel(GridControl owner) { this.owner = owner; DoubleBuffered = true; BackColor = SystemColors.Control; }
            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                if (!(owner.mainView is GridView gv)) return;
                foreach (var t in gv.GetColumnRects())
                {
                    var r = new Rectangle(t.Item2.X, 1, t.Item2.Width, Height - 2);
                    string text = gv.GetFooterText(t.Item1);
                    if (gv.RaiseCustomDrawFooterCell(e.Graphics, t.Item1, r, text)) continue;
                    if (text.Length == 0) continue;
                    ControlPaint.DrawBorder3D(e.Graphics, r, Border3DStyle.SunkenOuter);
                    TextRenderer.DrawText(e.Graphics, text, Font, Rectangle.Inflate(r, -3, 0), ForeColor, TextFormatFlags.Right | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                }
            }
        }

        // ---------------------------------------------------------------- printing and export
        /// <summary>The shown columns and rows as text, for printing and export.</summary>
        internal List<string[]> GetTable(out List<Columns.GridColumn> columns)
        {
            var table = new List<string[]>();
            columns = new List<Columns.GridColumn>();
            if (!(MainView is ColumnView cv)) return table;
            columns = cv.VisibleColumnsOrdered.ToList();
            var cols = columns;
            table.Add(cols.Select(c => c.GetCaption()).ToArray());
            for (int h = 0; h < cv.RowCount; h++) table.Add(cols.Select(c => cv.GetRowCellDisplayText(h, c)).ToArray());
            return table;
        }

        public void ShowPrintPreview() { using (var link = new XtraPrinting.PrintableComponentLink(new XtraPrinting.PrintingSystem()) { Component = this }) { link.CreateDocument(); link.ShowPreviewDialog(); } }
        /// <summary>
        /// In this stub this opens the same plain preview as ShowPrintPreview; DevExpress shows a
        /// preview window with a ribbon toolbar.
        /// </summary>
        public void ShowRibbonPrintPreview() => ShowPrintPreview();
        public void Print() { using (var link = new XtraPrinting.PrintableComponentLink(new XtraPrinting.PrintingSystem()) { Component = this }) { link.CreateDocument(); link.Print(); } }

        /// <summary>Writes the shown rows (with their raw values where they are numbers or dates) to an .xlsx file.</summary>
        public void ExportToXlsx(string path)
        {
            using (var wb = new ClosedXML.Excel.XLWorkbook())
            {
                var ws = wb.Worksheets.Add(string.IsNullOrEmpty(Name) ? "Sheet1" : Name.Length > 31 ? Name.Substring(0, 31) : Name);
                if (mainView is ColumnView cv)
                {
                    var cols = cv.VisibleColumnsOrdered.ToList();
                    for (int i = 0; i < cols.Count; i++) ws.Cell(1, i + 1).Value = cols[i].GetCaption();
                    for (int h = 0; h < cv.RowCount; h++)
                        for (int i = 0; i < cols.Count; i++)
                        {
                            object v = cv.GetRowCellValue(h, cols[i]);
                            var cell = ws.Cell(h + 2, i + 1);
                            if (v is DateTime d) cell.Value = d;
                            else if (v is double || v is float || v is decimal || v is int || v is long || v is short) cell.Value = Convert.ToDouble(v);
                            else cell.Value = cv.GetRowCellDisplayText(h, cols[i]);
                        }
                    ws.Row(1).Style.Font.Bold = true;
                    ws.Columns().AdjustToContents();
                }
                wb.SaveAs(path);
            }
        }

        bool XtraPrinting.IPrintable.HasPropertyEditor() => false;
        internal IEnumerable<Columns.GridColumn> PrintColumns => (mainView as ColumnView)?.VisibleColumnsOrdered ?? Enumerable.Empty<Columns.GridColumn>();

        protected override void Dispose(bool disposing)
        {
            if (disposing) { (mainView as GridView)?.Detach(); }
            base.Dispose(disposing);
        }

        public event EventHandler DataSourceChanged;
        public event ViewOperationEventHandler ViewRegistered;
        public event ViewOperationEventHandler ViewRemoved;
    }

    /// <summary>The views a grid owns (designer: ViewCollection.AddRange).</summary>
    public class ViewRepositoryCollection : CollectionBase
    {
        readonly GridControl owner;
        internal ViewRepositoryCollection(GridControl owner) { this.owner = owner; }
        public BaseView this[int index] => (BaseView)List[index];
        public int Add(BaseView view) { if (List.Contains(view)) return List.IndexOf(view); int i = List.Add(view); if (view.GridControl != owner) view.GridControl = owner; return i; }
        public void AddRange(BaseView[] views) { foreach (var v in views) Add(v); }
        public void Remove(BaseView view) { if (List.Contains(view)) List.Remove(view); }
        public bool Contains(BaseView view) => List.Contains(view);
    }

    public class BaseViewCollection : ReadOnlyCollectionBase, IEnumerable<BaseView>
    {
        internal BaseViewCollection(IEnumerable<BaseView> views) { foreach (var v in views) InnerList.Add(v); }
        public BaseView this[int index] => (BaseView)InnerList[index];
        public new IEnumerator<BaseView> GetEnumerator() { foreach (BaseView v in InnerList) yield return v; }
        IEnumerator<BaseView> IEnumerable<BaseView>.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Detail levels of a grid (relation name → view).</summary>
    public class GridLevelNode
    {
        public string RelationName { get; set; } = "";
        public BaseView LevelTemplate { get; set; }
        public GridLevelNodeCollection Nodes { get; } = new GridLevelNodeCollection();
    }
    public class GridLevelNodeCollection : CollectionBase
    {
        public GridLevelNode this[int index] => (GridLevelNode)List[index];
        public GridLevelNode Add(string relationName, BaseView template) { var n = new GridLevelNode { RelationName = relationName, LevelTemplate = template }; List.Add(n); return n; }
        public void AddRange(GridLevelNode[] nodes) { foreach (var n in nodes) List.Add(n); }
    }
}
