// Stand-in for the DevExpress library, written for this project: DevExpress.Export.Xl — a streaming
// spreadsheet writer (sheet → rows → cells with formatting, outline groups, auto filter). The
// document is written as .xlsx with ClosedXML when it is disposed.
using System;
using System.Globalization;
using System.IO;
using ClosedXML.Excel;

namespace DevExpress.Export.Xl
{
    /// <summary>
    /// Writes spreadsheets through ClosedXML. The exporter makes a document that holds one
    /// XLWorkbook. Each sheet hands out rows, columns and cells in sequence, mapping ClosedXML's
    /// 1-based positions to 0-based indexes. Formatting objects are copied onto ClosedXML styles by
    /// one shared helper.
    /// </summary>
    public enum XlDocumentFormat { Xlsx, Xls, Csv }
    public enum XlThemeColor { None, Dark1, Light1, Dark2, Light2, Accent1, Accent2, Accent3, Accent4, Accent5, Accent6, Hyperlink, FollowedHyperlink }
    public enum XlHorizontalAlignment { General, Left, Center, Right, Fill, Justify, CenterContinuous, Distributed }
    public enum XlVerticalAlignment { Top, Center, Bottom, Justify, Distributed }

    public static class XlExport
    {
        /// <summary>
        /// The format argument is ignored in this stub, so every exporter writes .xlsx. DevExpress
        /// instead creates an exporter for the requested format, including Xls and Csv.
        /// </summary>
        public static IXlExporter CreateExporter(XlDocumentFormat format) => new ClosedXmlExporter();
    }

    public interface IXlExporter { IXlDocument CreateDocument(Stream stream); }
    public class XlDocumentOptions { public CultureInfo Culture { get; set; } = CultureInfo.CurrentCulture; }

    public interface IXlDocument : IDisposable
    {
        XlDocumentOptions Options { get; }
        IXlSheet CreateSheet();
    }

    public class XlOutlineProperties { public bool SummaryBelow { get; set; } = true; public bool SummaryRight { get; set; } = true; }

    public interface IXlSheet : IDisposable
    {
        string Name { get; set; }
        IXlRow CreateRow();
        IXlColumn CreateColumn();
        void BeginGroup(bool collapsed);
        void EndGroup();
        XlOutlineProperties OutlineProperties { get; }
        XlCellRange AutoFilterRange { get; set; }
        XlCellRange DataRange { get; }
        int CurrentRowIndex { get; }
    }

    public interface IXlRow : IDisposable
    {
        IXlCell CreateCell();
        int RowIndex { get; }
        int HeightInPixels { get; set; }
        void SkipCells(int count);
    }

    public interface IXlColumn : IDisposable
    {
        float WidthInCharacters { get; set; }
        int WidthInPixels { get; set; }
        bool IsHidden { get; set; }
        void ApplyFormatting(XlCellFormatting formatting);
    }

    public interface IXlCell : IDisposable
    {
        XlVariantValue Value { get; set; }
        XlCellFormatting Formatting { get; set; }
        void ApplyFormatting(XlCellFormatting formatting);
        int RowIndex { get; }
        int ColumnIndex { get; }
    }

    /// <summary>A cell value: text, number, date or bool (converts implicitly from each).</summary>
    public struct XlVariantValue
    {
        internal object Value;
        public static readonly XlVariantValue Empty = default;
        public bool IsEmpty => Value == null;
        public static implicit operator XlVariantValue(string s) => new XlVariantValue { Value = s };
        public static implicit operator XlVariantValue(double d) => new XlVariantValue { Value = d };
        public static implicit operator XlVariantValue(int i) => new XlVariantValue { Value = (double)i };
        public static implicit operator XlVariantValue(long i) => new XlVariantValue { Value = (double)i };
        public static implicit operator XlVariantValue(decimal d) => new XlVariantValue { Value = (double)d };
        public static implicit operator XlVariantValue(DateTime d) => new XlVariantValue { Value = d };
        public static implicit operator XlVariantValue(bool b) => new XlVariantValue { Value = b };
        public override string ToString() => Convert.ToString(Value, CultureInfo.CurrentCulture);
    }

    public class XlCellRange
    {
        public XlCellRange(int firstRow, int firstColumn, int lastRow, int lastColumn) { FirstRow = firstRow; FirstColumn = firstColumn; LastRow = lastRow; LastColumn = lastColumn; }
        public int FirstRow { get; } public int FirstColumn { get; } public int LastRow { get; } public int LastColumn { get; }
    }

    /// <summary>A colour: RGB or a theme colour with a tint.</summary>
    public class XlColor
    {
        internal System.Drawing.Color Rgb; internal XlThemeColor Theme; internal double Tint;
        public static XlColor FromArgb(int r, int g, int b) => new XlColor { Rgb = System.Drawing.Color.FromArgb(r, g, b) };
        public static XlColor FromArgb(int argb) => new XlColor { Rgb = System.Drawing.Color.FromArgb(argb) };
        public static XlColor FromTheme(XlThemeColor theme, double tint) => new XlColor { Theme = theme, Tint = tint };
        public static implicit operator XlColor(System.Drawing.Color c) => new XlColor { Rgb = c };
        internal XLColor ToXL() => Theme != XlThemeColor.None ? XLColor.FromTheme((XLThemeColor)Enum.Parse(typeof(XLThemeColor), Theme.ToString()), Tint) : XLColor.FromColor(Rgb);
    }

    public class XlFont
    {
        public string Name { get; set; } = "Calibri";
        public double Size { get; set; } = 11;
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public XlColor Color { get; set; }
        public static XlFont BodyFont() => new XlFont();
        public static XlFont HeadingsFont() => new XlFont { Name = "Calibri Light" };
        public static XlFont CustomFont(string name, double size) => new XlFont { Name = name, Size = size };
    }

    public class XlFill
    {
        internal XlColor Color;
        public static XlFill SolidFill(XlColor color) => new XlFill { Color = color };
        public static XlFill NoFill() => new XlFill();
    }

    public class XlCellAlignment
    {
        public bool WrapText { get; set; }
        public XlHorizontalAlignment HorizontalAlignment { get; set; }
        public XlVerticalAlignment VerticalAlignment { get; set; } = XlVerticalAlignment.Bottom;
        public int Indent { get; set; }
    }

    /// <summary>An Excel number format (converts implicitly from its format code).</summary>
    public class XlNumberFormat
    {
        public XlNumberFormat(string code) { FormatCode = code ?? ""; }
        public string FormatCode { get; }
        public static implicit operator XlNumberFormat(string code) => new XlNumberFormat(code);
        public static implicit operator string(XlNumberFormat f) => f?.FormatCode;
        public static readonly XlNumberFormat General = new XlNumberFormat("General");
        public override string ToString() => FormatCode;
    }

    public class XlCellFormatting
    {
        public XlFont Font { get; set; }
        public XlFill Fill { get; set; }
        public XlNumberFormat NumberFormat { get; set; }
        public XlCellAlignment Alignment { get; set; }
        public string NetFormatString { get; set; }
        public bool IsDateTimeFormatString { get; set; }

        /// <summary>Turns a .NET format string ("n2", "c", "0.00%", "d") into an Excel number format.</summary>
        public static XlCellFormatting FromNetFormat(string formatString, bool isDateTimeFormatString)
        {
            var f = new XlCellFormatting { NetFormatString = formatString, IsDateTimeFormatString = isDateTimeFormatString, Font = XlFont.BodyFont() };
            f.NumberFormat = ToExcel(formatString, isDateTimeFormatString);
            return f;
        }

        internal static string ToExcel(string net, bool isDate)
        {
            if (string.IsNullOrEmpty(net)) return "General";
            string s = net.Trim();
            if (s.StartsWith("{0:") && s.EndsWith("}")) s = s.Substring(3, s.Length - 4);
            if (isDate)
            {
                var dtf = CultureInfo.CurrentCulture.DateTimeFormat;
                switch (s) { case "d": return dtf.ShortDatePattern.Replace("tt", "AM/PM"); case "D": return dtf.LongDatePattern; case "g": return dtf.ShortDatePattern + " " + dtf.ShortTimePattern.Replace("tt", "AM/PM"); case "t": return dtf.ShortTimePattern.Replace("tt", "AM/PM"); }
                return s.Replace("tt", "AM/PM");
            }
            char k = char.ToLowerInvariant(s[0]);
            int digits = s.Length > 1 && int.TryParse(s.Substring(1), out var d) ? d : -1;
            string dec(int n) => n > 0 ? "." + new string('0', n) : "";
            var nfi = CultureInfo.CurrentCulture.NumberFormat;
            switch (k)
            {
                case 'n': return "#,##0" + dec(digits < 0 ? nfi.NumberDecimalDigits : digits);
                case 'f': return "0" + dec(digits < 0 ? nfi.NumberDecimalDigits : digits);
                case 'c': return "\"" + nfi.CurrencySymbol + "\"#,##0" + dec(digits < 0 ? nfi.CurrencyDecimalDigits : digits) + ";-\"" + nfi.CurrencySymbol + "\"#,##0" + dec(digits < 0 ? nfi.CurrencyDecimalDigits : digits);
                case 'p': return "0" + dec(digits < 0 ? nfi.PercentDecimalDigits : digits) + "%";
                case 'd': return digits > 0 ? new string('0', digits) : "0";
                case 'e': return "0" + dec(digits < 0 ? 6 : digits) + "E+00";
            }
            return s;
        }
    }

    // ------------------------------------------------------------------ ClosedXML writer
    sealed class ClosedXmlExporter : IXlExporter
    {
        public IXlDocument CreateDocument(Stream stream) => new Document(stream);

        sealed class Document : IXlDocument
        {
            readonly Stream stream;
            internal readonly XLWorkbook Book = new XLWorkbook();
            public Document(Stream s) { stream = s; }
            public XlDocumentOptions Options { get; } = new XlDocumentOptions();
            public IXlSheet CreateSheet() => new Sheet(Book.Worksheets.Add("Sheet" + (Book.Worksheets.Count + 1)));
            public void Dispose() { Book.SaveAs(stream); Book.Dispose(); }
        }

        sealed class Sheet : IXlSheet
        {
            internal readonly IXLWorksheet Ws;
            int nextRow = 1, nextColumn = 1, maxColumn;
            readonly System.Collections.Generic.Stack<int> groups = new System.Collections.Generic.Stack<int>();
            readonly System.Collections.Generic.Stack<bool> collapsed = new System.Collections.Generic.Stack<bool>();
            public Sheet(IXLWorksheet ws) { Ws = ws; }
            public string Name { get => Ws.Name; set => Ws.Name = value.Length > 31 ? value.Substring(0, 31) : value; }
            public int CurrentRowIndex => nextRow - 1;
            public XlOutlineProperties OutlineProperties { get; } = new XlOutlineProperties();
            public IXlRow CreateRow() { var r = new Row(this, nextRow++); return r; }
            public IXlColumn CreateColumn() => new Column(Ws.Column(nextColumn++));
            internal void NoteColumn(int c) { if (c > maxColumn) maxColumn = c; }
            public void BeginGroup(bool isCollapsed) { groups.Push(nextRow); collapsed.Push(isCollapsed); }
            public void EndGroup()
            {
                if (groups.Count == 0) return;
                int start = groups.Pop(); bool c = collapsed.Pop();
                if (nextRow - 1 >= start) { Ws.Rows(start, nextRow - 1).Group(c); }
            }
            public XlCellRange DataRange => new XlCellRange(0, 0, Math.Max(0, nextRow - 2), Math.Max(0, maxColumn - 1));
            XlCellRange filter;
            public XlCellRange AutoFilterRange { get => filter; set { filter = value; if (value != null && value.LastColumn >= value.FirstColumn) Ws.Range(value.FirstRow + 1, value.FirstColumn + 1, value.LastRow + 1, value.LastColumn + 1).SetAutoFilter(); } }
            /// <summary>
            /// Only SummaryBelow is applied here, and SummaryRight is ignored in this stub, while
            /// DevExpress writes both outline summary settings.
            /// </summary>
            public void Dispose() { Ws.Outline.SummaryVLocation = OutlineProperties.SummaryBelow ? XLOutlineSummaryVLocation.Bottom : XLOutlineSummaryVLocation.Top; }
        }

        sealed class Row : IXlRow
        {
            readonly Sheet sheet; int nextCell = 1;
            public Row(Sheet s, int index) { sheet = s; RowIndex = index - 1; }
            public int RowIndex { get; }
            public int HeightInPixels { get => (int)(sheet.Ws.Row(RowIndex + 1).Height * 96 / 72); set => sheet.Ws.Row(RowIndex + 1).Height = value * 72.0 / 96; }
            public void SkipCells(int count) => nextCell += count;
            public IXlCell CreateCell() { sheet.NoteColumn(nextCell); return new Cell(sheet.Ws.Cell(RowIndex + 1, nextCell++)); }
            public void Dispose() { }
        }

        sealed class Column : IXlColumn
        {
            readonly IXLColumn col;
            public Column(IXLColumn c) { col = c; }
            public float WidthInCharacters { get => (float)col.Width; set => col.Width = value; }
            public int WidthInPixels { get => (int)(col.Width * 7); set => col.Width = value / 7.0; }
            public bool IsHidden { get => col.IsHidden; set { if (value) col.Hide(); else col.Unhide(); } }
            public void ApplyFormatting(XlCellFormatting f) => Apply(col.Style, f);
            public void Dispose() { }
        }

        sealed class Cell : IXlCell
        {
            readonly IXLCell cell; XlVariantValue value; XlCellFormatting formatting;
            public Cell(IXLCell c) { cell = c; }
            public int RowIndex => cell.Address.RowNumber - 1;
            public int ColumnIndex => cell.Address.ColumnNumber - 1;
            public XlVariantValue Value
            {
                get => value;
                set
                {
                    this.value = value;
                    switch (value.Value)
                    {
                        case null: cell.Value = ""; break;
                        case string s: cell.SetValue(s); break;
                        case double d: cell.SetValue(d); break;
                        case DateTime t: cell.SetValue(t); break;
                        case bool b: cell.SetValue(b); break;
                    }
                }
            }
            public XlCellFormatting Formatting { get => formatting; set { formatting = value; if (value != null) Apply(cell.Style, value); } }
            public void ApplyFormatting(XlCellFormatting f) { if (f != null) Apply(cell.Style, f); }
            public void Dispose() { }
        }

        static void Apply(IXLStyle style, XlCellFormatting f)
        {
            if (f.Font != null)
            {
                style.Font.FontName = f.Font.Name; style.Font.FontSize = f.Font.Size; style.Font.Bold = f.Font.Bold; style.Font.Italic = f.Font.Italic;
                if (f.Font.Color != null) style.Font.FontColor = f.Font.Color.ToXL();
            }
            if (f.Fill?.Color != null) { style.Fill.PatternType = XLFillPatternValues.Solid; style.Fill.BackgroundColor = f.Fill.Color.ToXL(); }
            if (f.NumberFormat != null && f.NumberFormat.FormatCode.Length > 0) style.NumberFormat.Format = f.NumberFormat.FormatCode;
            if (f.Alignment != null)
            {
                style.Alignment.WrapText = f.Alignment.WrapText;
                if (f.Alignment.Indent > 0) style.Alignment.Indent = f.Alignment.Indent;
                // Only Left, Center and Right are mapped, and VerticalAlignment is never applied
                // in this stub. DevExpress also writes the other horizontal alignments and the
                // vertical alignment.
                switch (f.Alignment.HorizontalAlignment)
                {
                    case XlHorizontalAlignment.Left: style.Alignment.Horizontal = XLAlignmentHorizontalValues.Left; break;
                    case XlHorizontalAlignment.Center: style.Alignment.Horizontal = XLAlignmentHorizontalValues.Center; break;
                    case XlHorizontalAlignment.Right: style.Alignment.Horizontal = XLAlignmentHorizontalValues.Right; break;
                }
            }
        }
    }
}
