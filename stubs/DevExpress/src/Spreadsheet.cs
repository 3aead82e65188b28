// Stand-in for the DevExpress library, written for this project: DevExpress.Spreadsheet (a workbook
// with worksheets, cell ranges and defined names, read and written with ClosedXML) and
// DevExpress.XtraSpreadsheet (a control showing the active worksheet in a DataGridView, with its
// commands and command factory service).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ClosedXML.Excel;

namespace DevExpress.Spreadsheet
{
    public enum DocumentFormat { Undefined, Xlsx, Xlsm, Xls, Csv, Text, OpenXml = Xlsx }

    /// <summary>A cell's value (text, number, date or bool).</summary>
    public class CellValue
    {
        internal CellValue(object v) { Value = v; }
        internal object Value { get; }
        public bool IsEmpty => Value == null || (Value is string s && s.Length == 0);
        public bool IsNumeric => Value is double;
        public bool IsText => Value is string;
        public double NumericValue => Value is double d ? d : 0;
        public string TextValue => Value as string;
        public DateTime DateTimeValue => Value is DateTime d ? d : DateTime.MinValue;
        public override string ToString() => Convert.ToString(Value, System.Globalization.CultureInfo.CurrentCulture);
    }

    public interface IRangeProvider { CellRange this[string reference] { get; } }

    /// <summary>A range of cells of a worksheet.</summary>
    public class CellRange : IConvertible
    {
        internal readonly IXLRange Range;
        internal CellRange(Worksheet sheet, IXLRange range) { Worksheet = sheet; Range = range; }
        public Worksheet Worksheet { get; }
        public object Value
        {
            get { var c = Range.FirstCell(); return c.IsEmpty() ? null : c.Value; }
            set => SetValue(value);
        }
        /// <summary>
        /// In this stub only the first cell of the range takes the value, while DevExpress assigns
        /// it to every cell of the range.
        /// </summary>
        public void SetValue(object value)
        {
            var c = Range.FirstCell();
            switch (value)
            {
                case null: c.Value = ""; break;
                case double d: c.SetValue(d); break;
                case float f: c.SetValue((double)f); break;
                case decimal m: c.SetValue((double)m); break;
                case int i: c.SetValue((double)i); break;
                case long l: c.SetValue((double)l); break;
                case DateTime t: c.SetValue(t); break;
                case bool b: c.SetValue(b); break;
                default: c.SetValue(Convert.ToString(value, System.Globalization.CultureInfo.CurrentCulture)); break;
            }
            Worksheet.Workbook.Modified = true;
            Worksheet.Workbook.RaiseCellChanged();
        }
        public string Name => Range.RangeAddress.ToStringRelative(false);
        public string GetReferenceA1() => Range.RangeAddress.ToStringFixed(XLReferenceStyle.A1, true);
        public int TopRowIndex => Range.RangeAddress.FirstAddress.RowNumber - 1;
        public int LeftColumnIndex => Range.RangeAddress.FirstAddress.ColumnNumber - 1;
        public string DisplayText => Range.FirstCell().GetFormattedString();
        public override string ToString() => Convert.ToString(Value);
        TypeCode IConvertible.GetTypeCode() => TypeCode.Object;
        bool IConvertible.ToBoolean(IFormatProvider p) => Convert.ToBoolean(Value, p);
        byte IConvertible.ToByte(IFormatProvider p) => Convert.ToByte(Value, p);
        char IConvertible.ToChar(IFormatProvider p) => Convert.ToChar(Value, p);
        DateTime IConvertible.ToDateTime(IFormatProvider p) => Convert.ToDateTime(Value, p);
        decimal IConvertible.ToDecimal(IFormatProvider p) => Convert.ToDecimal(Value, p);
        double IConvertible.ToDouble(IFormatProvider p) => Convert.ToDouble(Value, p);
        short IConvertible.ToInt16(IFormatProvider p) => Convert.ToInt16(Value, p);
        int IConvertible.ToInt32(IFormatProvider p) => Convert.ToInt32(Value, p);
        long IConvertible.ToInt64(IFormatProvider p) => Convert.ToInt64(Value, p);
        sbyte IConvertible.ToSByte(IFormatProvider p) => Convert.ToSByte(Value, p);
        float IConvertible.ToSingle(IFormatProvider p) => Convert.ToSingle(Value, p);
        string IConvertible.ToString(IFormatProvider p) => Convert.ToString(Value, p);
        object IConvertible.ToType(Type t, IFormatProvider p) => Convert.ChangeType(Value, t, p);
        ushort IConvertible.ToUInt16(IFormatProvider p) => Convert.ToUInt16(Value, p);
        uint IConvertible.ToUInt32(IFormatProvider p) => Convert.ToUInt32(Value, p);
        ulong IConvertible.ToUInt64(IFormatProvider p) => Convert.ToUInt64(Value, p);
    }

    public class Worksheet : IRangeProvider
    {
        internal readonly IXLWorksheet Sheet;
        internal Worksheet(Workbook wb, IXLWorksheet ws) { Workbook = wb; Sheet = ws; SelectedCell = new CellRange(this, ws.Range("A1")); }
        public Workbook Workbook { get; }
        public string Name { get => Sheet.Name; set => Sheet.Name = value; }
        public bool IsProtected => Sheet.IsProtected;
        public CellRange SelectedCell { get; set; }
        public CellRange this[string reference] => get_Range(reference);
        public CellRange get_Range(string reference) => new CellRange(this, Sheet.Range(reference));
        /// <summary>
        /// This stub gives only the used range, or A1 on an empty sheet, while DevExpress returns
        /// every cell of the worksheet.
        /// </summary>
        public CellRange Cells => new CellRange(this, Sheet.RangeUsed() ?? Sheet.Range("A1"));
        public CellRange GetUsedRange() => Cells;
        public void Protect(string password) => Sheet.Protect(password ?? "");
        public void Unprotect(string password) => Sheet.Unprotect(password ?? "");
        /// <summary>
        /// This stub pastes only the clipboard's plain text, split on line breaks and tabs and
        /// written as strings from the selected cell onward, while DevExpress pastes copied cells
        /// with their formats.
        /// </summary>
        public void Paste() { var text = Clipboard.GetText(); if (string.IsNullOrEmpty(text) || SelectedCell == null) return; var lines = text.Replace("\r", "").TrimEnd('\n').Split('\n'); for (int r = 0; r < lines.Length; r++) { var cells = lines[r].Split('\t'); for (int c = 0; c < cells.Length; c++) Sheet.Cell(SelectedCell.TopRowIndex + 1 + r, SelectedCell.LeftColumnIndex + 1 + c).Value = cells[c]; } Workbook.Modified = true; Workbook.RaiseCellChanged(); }
    }

    public class WorksheetCollection : IEnumerable<Worksheet>, IEnumerable
    {
        readonly Workbook wb;
        internal WorksheetCollection(Workbook wb) { this.wb = wb; }
        public int Count => wb.Sheets.Count;
        public Worksheet this[int index] => wb.Sheets[index];
        public Worksheet this[string name] => wb.Sheets.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
        public Worksheet ActiveWorksheet { get => wb.Active ?? wb.Sheets.FirstOrDefault(); set { wb.Active = value; wb.RaiseActiveSheetChanged(); } }
        public Worksheet Add(string name) { var s = new Worksheet(wb, wb.Book.Worksheets.Add(name)); wb.Sheets.Add(s); return s; }
        public IEnumerator<Worksheet> GetEnumerator() => wb.Sheets.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>A workbook-level name for a cell or range.</summary>
    public class DefinedName
    {
        internal DefinedName(IXLNamedRange n) { Named = n; }
        internal readonly IXLNamedRange Named;
        public string Name => Named.Name;
        public string RefersTo { get => Named.RefersTo?.TrimStart('='); set => Named.RefersTo = value; }
        public string Comment { get => Named.Comment; set => Named.Comment = value; }
    }

    public class DefinedNameCollection : IEnumerable<DefinedName>, IEnumerable
    {
        readonly Workbook wb;
        internal DefinedNameCollection(Workbook wb) { this.wb = wb; }
        public int Count => wb.Book.NamedRanges.Count();
        public DefinedName this[int index] => new DefinedName(wb.Book.NamedRanges.ElementAt(index));
        public DefinedName GetDefinedName(string name) { var n = wb.Book.NamedRanges.NamedRange(name); return n == null ? null : new DefinedName(n); }
        public bool Contains(string name) => wb.Book.NamedRanges.Contains(name);
        public DefinedName Add(string name, string refersTo) { wb.Book.NamedRanges.Add(name, refersTo.StartsWith("=") ? refersTo.Substring(1) : refersTo); wb.Modified = true; return GetDefinedName(name); }
        public bool Remove(string name) { if (!Contains(name)) return false; wb.Book.NamedRanges.Delete(name); wb.Modified = true; return true; }
        public IEnumerator<DefinedName> GetEnumerator() => wb.Book.NamedRanges.Select(n => new DefinedName(n)).ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public interface IWorkbook : IDisposable
    {
        WorksheetCollection Worksheets { get; }
        DefinedNameCollection DefinedNames { get; }
        IRangeProvider Range { get; }
        bool Modified { get; set; }
        object Tag { get; set; }
        bool LoadDocument(string fileName);
        bool LoadDocument(string fileName, DocumentFormat format);
        bool LoadDocument(Stream stream, DocumentFormat format);
        void SaveDocument(string fileName);
        void SaveDocument(string fileName, DocumentFormat format);
        void SaveDocument(Stream stream, DocumentFormat format);
        event EventHandler DocumentSaved;
        event EventHandler DocumentLoaded;
        event EventHandler ModifiedChanged;
    }

    /// <summary>A workbook read and written with ClosedXML.</summary>
    public class Workbook : IWorkbook, IRangeProvider
    {
        internal XLWorkbook Book = new XLWorkbook();
        internal readonly List<Worksheet> Sheets = new List<Worksheet>();
        internal Worksheet Active;
        bool modified;

        public Workbook() { Book.Worksheets.Add("Sheet1"); Reload(); Worksheets = new WorksheetCollection(this); DefinedNames = new DefinedNameCollection(this); }
        public WorksheetCollection Worksheets { get; }
        public DefinedNameCollection DefinedNames { get; }
        public IRangeProvider Range => this;
        public object Tag { get; set; }
        public string FileName { get; private set; } = "";
        public bool Modified { get => modified; set { if (modified == value) return; modified = value; ModifiedChanged?.Invoke(this, EventArgs.Empty); } }

        /// <summary>A reference: "Sheet!A1", "A1" (active sheet) or a defined name.</summary>
        public CellRange this[string reference]
        {
            get
            {
                if (string.IsNullOrEmpty(reference)) return null;
                reference = reference.TrimStart('=');
                var named = Book.NamedRanges.NamedRange(reference);
                if (named != null) { var r = named.Ranges.FirstOrDefault(); return r == null ? null : new CellRange(SheetOf(r.Worksheet), r); }
                int bang = reference.LastIndexOf('!');
                if (bang > 0)
                {
                    var sheet = Worksheets[reference.Substring(0, bang).Trim('\'')];
                    return sheet?.get_Range(reference.Substring(bang + 1).Replace("$", ""));
                }
                return Worksheets.ActiveWorksheet?.get_Range(reference.Replace("$", ""));
            }
        }
        internal Worksheet SheetOf(IXLWorksheet ws) => Sheets.FirstOrDefault(s => s.Sheet == ws);

        void Reload() { Sheets.Clear(); foreach (var ws in Book.Worksheets) Sheets.Add(new Worksheet(this, ws)); Active = Sheets.FirstOrDefault(); }

        public bool LoadDocument(string fileName) => LoadDocument(fileName, DocumentFormat.Undefined);
        /// <summary>
        /// The format is ignored and ClosedXML always opens the file, so Xls, Csv and text files
        /// are not read as DevExpress reads them; true is returned whenever no exception is thrown.
        /// </summary>
        public bool LoadDocument(string fileName, DocumentFormat format)
        {
            Book.Dispose();
            Book = new XLWorkbook(fileName);
            FileName = fileName;
            Reload();
            modified = false;
            DocumentLoaded?.Invoke(this, EventArgs.Empty);
            return true;
        }
        public bool LoadDocument(Stream stream, DocumentFormat format)
        {
            Book.Dispose();
            Book = new XLWorkbook(stream);
            Reload();
            modified = false;
            DocumentLoaded?.Invoke(this, EventArgs.Empty);
            return true;
        }
        public void SaveDocument(string fileName) => SaveDocument(fileName, DocumentFormat.Undefined);
        /// <summary>
        /// The format is ignored here and ClosedXML writes the workbook, while DevExpress saves in
        /// the requested format.
        /// </summary>
        public void SaveDocument(string fileName, DocumentFormat format)
        {
            Book.SaveAs(fileName);
            FileName = fileName;
            Modified = false;
            DocumentSaved?.Invoke(this, EventArgs.Empty);
        }
        public void SaveDocument(Stream stream, DocumentFormat format) { Book.SaveAs(stream); Modified = false; DocumentSaved?.Invoke(this, EventArgs.Empty); }
        public void Dispose() => Book.Dispose();

        internal void RaiseCellChanged() => CellValueChanged?.Invoke(this, EventArgs.Empty);
        internal void RaiseActiveSheetChanged() => ActiveSheetChanged?.Invoke(this, EventArgs.Empty);
        internal event EventHandler CellValueChanged;
        internal event EventHandler ActiveSheetChanged;
        public event EventHandler DocumentSaved;
        public event EventHandler DocumentLoaded;
        public event EventHandler ModifiedChanged;
    }
}

namespace DevExpress.XtraSpreadsheet
{
    using DevExpress.Spreadsheet;
    using DevExpress.XtraSpreadsheet.Commands;
    using DevExpress.XtraSpreadsheet.Services;

    public interface ISpreadsheetControl
    {
        IWorkbook Document { get; }
        Worksheet ActiveWorksheet { get; }
        CellRange SelectedCell { get; }
        bool ReadOnly { get; }
    }

    /// <summary>Shows the active worksheet in a DataGridView (cells editable unless ReadOnly) with sheet tabs.</summary>
    public class SpreadsheetControl : Control, ISpreadsheetControl, IServiceProvider
    {
        readonly DataGridView grid = new DataGridView { Dock = DockStyle.Fill, VirtualMode = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false, RowHeadersWidth = 50, SelectionMode = DataGridViewSelectionMode.CellSelect };
        readonly TabControl tabs = new TabControl { Dock = DockStyle.Bottom, Height = 24 };
        readonly Dictionary<Type, object> services = new Dictionary<Type, object>();
        Workbook workbook = new Workbook();
        bool readOnly;

        public SpreadsheetControl()
        {
            Controls.Add(grid); Controls.Add(tabs);
            grid.CellValueNeeded += (s, e) => { var ws = ActiveWorksheet; if (ws != null) e.Value = ws.Sheet.Cell(e.RowIndex + 1, e.ColumnIndex + 1).GetFormattedString(); };
            grid.CellValuePushed += (s, e) => { var ws = ActiveWorksheet; if (ws != null && !readOnly && !ws.IsProtected) { var r = new CellRange(ws, ws.Sheet.Range(e.RowIndex + 1, e.ColumnIndex + 1, e.RowIndex + 1, e.ColumnIndex + 1)); r.SetValue(double.TryParse(Convert.ToString(e.Value), out var d) ? (object)d : e.Value); } };
            grid.CurrentCellChanged += (s, e) => { var ws = ActiveWorksheet; if (ws != null && grid.CurrentCell != null) ws.SelectedCell = new CellRange(ws, ws.Sheet.Range(grid.CurrentCell.RowIndex + 1, grid.CurrentCell.ColumnIndex + 1, grid.CurrentCell.RowIndex + 1, grid.CurrentCell.ColumnIndex + 1)); };
            grid.KeyDown += (s, e) => { if (e.Control && e.KeyCode == Keys.S) { CreateCommand(SpreadsheetCommandId.FileSave).Execute(); e.Handled = true; } };
            tabs.SelectedIndexChanged += (s, e) => { if (tabs.SelectedIndex >= 0 && tabs.SelectedIndex < workbook.Worksheets.Count) { workbook.Active = workbook.Worksheets[tabs.SelectedIndex]; ShowSheet(); } };
            services[typeof(ISpreadsheetCommandFactoryService)] = new DefaultCommandFactory(this);
            Attach(workbook);
        }

        void Attach(Workbook wb)
        {
            workbook = wb;
            wb.ActiveSheetChanged += (s, e) => ShowSheet();
            wb.CellValueChanged += (s, e) => grid.Invalidate();
            wb.DocumentLoaded += (s, e) => ShowSheet();
            ShowSheet();
        }

        void ShowSheet()
        {
            tabs.TabPages.Clear();
            foreach (var ws in workbook.Worksheets) tabs.TabPages.Add(ws.Name);
            var a = ActiveWorksheet;
            if (a == null) return;
            tabs.SelectedIndex = workbook.Sheets.IndexOf(a);
            var used = a.Sheet.RangeUsed();
            // Unlike the DevExpress control, which spans the whole sheet, this grid shows at least
            // 100 rows and 26 columns, or 20 rows and 5 columns past the used range, and it
            // numbers only the first 2000 row headers. For example, data ending at C150 gives 170
            // rows and 26 columns.
            int rows = Math.Max(100, (used?.RangeAddress.LastAddress.RowNumber ?? 0) + 20), cols = Math.Max(26, (used?.RangeAddress.LastAddress.ColumnNumber ?? 0) + 5);
            grid.Columns.Clear();
            for (int c = 1; c <= cols; c++) grid.Columns.Add(XLHelper.GetColumnLetterFromNumber(c), XLHelper.GetColumnLetterFromNumber(c));
            grid.RowCount = rows;
            for (int r = 0; r < Math.Min(rows, 2000); r++) grid.Rows[r].HeaderCell.Value = (r + 1).ToString();
            grid.ReadOnly = readOnly || a.IsProtected;
        }

        public IWorkbook Document => workbook;
        public Worksheet ActiveWorksheet => workbook.Worksheets.ActiveWorksheet;
        public CellRange SelectedCell => ActiveWorksheet?.SelectedCell;
        public bool ReadOnly { get => readOnly; set { readOnly = value; grid.ReadOnly = value; } }
        public bool Modified => workbook.Modified;
        public bool LoadDocument(string fileName) => workbook.LoadDocument(fileName);
        public void SaveDocument(string fileName) => workbook.SaveDocument(fileName);

        public new object GetService(Type serviceType) => services.TryGetValue(serviceType, out var s) ? s : null;
        object IServiceProvider.GetService(Type serviceType) => GetService(serviceType);
        public void ReplaceService<T>(T service) => services[typeof(T)] = service;
        internal SpreadsheetCommand CreateCommand(SpreadsheetCommandId id) => (GetService(typeof(ISpreadsheetCommandFactoryService)) as ISpreadsheetCommandFactoryService)?.CreateCommand(id);

        sealed class DefaultCommandFactory : ISpreadsheetCommandFactoryService
        {
            readonly SpreadsheetControl c;
            public DefaultCommandFactory(SpreadsheetControl c) { this.c = c; }
            public SpreadsheetCommand CreateCommand(SpreadsheetCommandId id)
            {
                // This stub makes commands only for saving, protecting and unprotecting a sheet
                // and defining a name, and it gives null for any other id, while DevExpress
                // creates a command for each id.
                switch (id)
                {
                    case SpreadsheetCommandId.FileSave: return new SaveDocumentCommand(c);
                    case SpreadsheetCommandId.ReviewProtectSheet: case SpreadsheetCommandId.ReviewProtectSheetContextMenuItem: return new ProtectSheetCommand(c);
                    case SpreadsheetCommandId.ReviewUnprotectSheet: case SpreadsheetCommandId.ReviewUnprotectSheetContextMenuItem: return new UnprotectSheetCommand(c);
                    case SpreadsheetCommandId.FormulasDefineNameCommand: return new DefineNameCommand(c);
                }
                return null;
            }
        }
    }
}

namespace DevExpress.XtraSpreadsheet.Services
{
    using DevExpress.XtraSpreadsheet.Commands;

    public interface ISpreadsheetCommandFactoryService { SpreadsheetCommand CreateCommand(SpreadsheetCommandId id); }

    /// <summary>Wraps a command factory so some commands can be replaced.</summary>
    public class SpreadsheetCommandFactoryServiceWrapper : ISpreadsheetCommandFactoryService
    {
        readonly ISpreadsheetCommandFactoryService service;
        public SpreadsheetCommandFactoryServiceWrapper(ISpreadsheetCommandFactoryService service) { this.service = service; }
        public virtual SpreadsheetCommand CreateCommand(SpreadsheetCommandId id) => service?.CreateCommand(id);
    }
}

namespace DevExpress.XtraSpreadsheet.Commands
{
    using DevExpress.Spreadsheet;

    public enum SpreadsheetCommandId { None, FileSave, FileSaveAs, FileOpen, ReviewProtectSheet, ReviewUnprotectSheet, ReviewProtectSheetContextMenuItem, ReviewUnprotectSheetContextMenuItem, FormulasDefineNameCommand }

    public abstract class SpreadsheetCommand
    {
        protected SpreadsheetCommand(ISpreadsheetControl control) { Control = control; }
        public ISpreadsheetControl Control { get; }
        public abstract void Execute();
    }

    /// <summary>Saves the workbook to its file.</summary>
    public class SaveDocumentCommand : SpreadsheetCommand
    {
        public SaveDocumentCommand(ISpreadsheetControl control) : base(control) { }
        /// <summary>
        /// When there is no file name yet, this stub does nothing, while the DevExpress FileSave
        /// command then asks for a file as Save As does.
        /// </summary>
        public override void Execute() { if (Control.Document is Workbook wb && wb.FileName.Length > 0) wb.SaveDocument(wb.FileName); }
    }

    public class ProtectSheetCommand : SpreadsheetCommand
    {
        public ProtectSheetCommand(ISpreadsheetControl control) : base(control) { }
        /// <summary>
        /// This stub protects with an empty password and no dialog, while the DevExpress command
        /// opens a dialog asking for a password and the allowed actions.
        /// </summary>
        public override void Execute() => Control.ActiveWorksheet?.Protect("");
    }

    public class UnprotectSheetCommand : SpreadsheetCommand
    {
        public UnprotectSheetCommand(ISpreadsheetControl control) : base(control) { }
        /// <summary>
        /// This stub unprotects with an empty password and no dialog, while DevExpress asks for the
        /// password in a dialog when one was set.
        /// </summary>
        public override void Execute() => Control.ActiveWorksheet?.Unprotect("");
    }

    /// <summary>Asks for a name and defines it for the selected cell.</summary>
    public class DefineNameCommand : SpreadsheetCommand
    {
        public DefineNameCommand(ISpreadsheetControl control) : base(control) { }
        public override void Execute()
        {
            var cell = Control.SelectedCell;
            if (cell == null || Control.ReadOnly) return;
            // This stub asks only for the name and always refers it to the selected cell, while
            // the DevExpress Define Name dialog also lets the range, scope and comment be chosen.
            using (var f = new Form { Text = "New Name", ClientSize = new Size(300, 90), FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false })
            {
                var tb = new TextBox { Location = new Point(10, 12), Width = 280 };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(130, 50) };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(210, 50) };
                f.Controls.AddRange(new Control[] { tb, ok, cancel });
                f.AcceptButton = ok; f.CancelButton = cancel;
                if (f.ShowDialog() != DialogResult.OK || tb.Text.Trim().Length == 0) return;
                Control.Document.DefinedNames.Add(tb.Text.Trim(), "'" + cell.Worksheet.Name + "'!" + cell.GetReferenceA1());
            }
        }
    }
}
