// Stand-in for the DevExpress library, written for this project: printing (DevExpress.XtraPrinting,
// .XtraPrintingLinks, .Preview, .Native.WinControls, .Drawing). A PrintableComponentLink turns its
// component (a grid or tree list) into pages of a System.Drawing.Printing.PrintDocument, with the
// page header/footer texts; previews use the Windows Forms PrintPreviewControl.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.XtraPrinting
{
    /// <summary>A component that can be printed by a PrintableComponentLink.</summary>
    public interface IPrintable
    {
        bool HasPropertyEditor();
    }

    public interface IPrintControl { }

    public enum PrintingSystemCommand { None, DocumentMap, Background, EditPageHF, ExportFile, ClosePreview, PropertyEditor, Print, PrintDirect, PageSetup, Find, Scale, Open, Save, SendFile, Watermark, Customize, ZoomIn, ZoomOut }
    public enum CommandVisibility { None, Toolbar, Menu, All }
    public enum BrickAlignment { None, Near, Center, Far }

    public delegate void PrintDocumentEventHandler(object sender, PrintDocumentEventArgs e);
    public class PrintDocumentEventArgs : EventArgs
    {
        public PrintDocumentEventArgs(PrintDocument document) { PrintDocument = document; }
        public PrintDocument PrintDocument { get; }
    }

    /// <summary>Paper, orientation and margins of the printed pages.</summary>
    public class XtraPageSettings
    {
        internal event EventHandler Changed;
        PaperKind paperKind = PaperKind.Letter; bool landscape; Margins margins = new Margins(100, 100, 100, 100);
        public PaperKind PaperKind { get => paperKind; set { if (paperKind == value) return; paperKind = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public bool Landscape { get => landscape; set { if (landscape == value) return; landscape = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public Margins Margins { get => margins; set { margins = value ?? new Margins(); Changed?.Invoke(this, EventArgs.Empty); } }
        public Margins MinMargins { get; set; } = new Margins(0, 0, 0, 0);
        public string PrinterName { get; set; } = "";
        internal void ApplyTo(PageSettings ps)
        {
            ps.Landscape = landscape;
            ps.Margins = (Margins)margins.Clone();
            try { foreach (PaperSize size in ps.PrinterSettings.PaperSizes) if (size.Kind == paperKind) { ps.PaperSize = size; break; } }
            catch (InvalidPrinterException) { var s = PaperSizeOf(paperKind); ps.PaperSize = new PaperSize(paperKind.ToString(), s.Width, s.Height); }
        }

        /// <summary>Paper size in hundredths of an inch (portrait).</summary>
        internal static Size PaperSizeOf(PaperKind kind)
        {
            switch (kind)
            {
                case PaperKind.A4: return new Size(827, 1169);
                case PaperKind.A3: return new Size(1169, 1654);
                case PaperKind.Legal: return new Size(850, 1400);
                case PaperKind.Tabloid: return new Size(1100, 1700);
                default: return new Size(850, 1100);
            }
        }
        /// <summary>The page in hundredths of an inch, with orientation applied.</summary>
        internal Rectangle PageBounds { get { var s = PaperSizeOf(paperKind); return landscape ? new Rectangle(0, 0, s.Height, s.Width) : new Rectangle(0, 0, s.Width, s.Height); } }
        internal void ReadFrom(PageSettings ps)
        {
            landscape = ps.Landscape; margins = (Margins)ps.Margins.Clone(); paperKind = ps.PaperSize?.Kind ?? paperKind;
            Changed?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Header or footer texts: Content holds left, middle and right text.</summary>
    public class PageArea
    {
        public StringCollection Content { get; } = new StringCollection();
        public Font Font { get; set; } = new Font("Tahoma", 8f);
        public BrickAlignment LineAlignment { get; set; }
    }

    public class PageHeaderFooter
    {
        public PageHeaderFooter() { }
        public PageHeaderFooter(PageHeaderArea header, PageFooterArea footer) { Header = header; Footer = footer; }
        public PageArea Header { get; } = new PageHeaderArea();
        public PageArea Footer { get; } = new PageFooterArea();
        /// <summary>
        /// IncreaseMarginsByContent is never read in this stub, and header and footer are drawn in
        /// the page margins whatever it holds; DevExpress widens the margins to fit them when it is
        /// true.
        /// </summary>
        public bool IncreaseMarginsByContent { get; set; }
    }
    public class PageHeaderArea : PageArea { }
    public class PageFooterArea : PageArea { }

    /// <summary>Builds and prints the pages of a link's document.</summary>
    public class PrintingSystem : Component
    {
        readonly Dictionary<PrintingSystemCommand, CommandVisibility> visibility = new Dictionary<PrintingSystemCommand, CommandVisibility>();
        Preview.PrintPreviewFormEx previewForm;

        public PrintingSystem() { PageSettings.Changed += (s, e) => PageSettingsChanged?.Invoke(this, EventArgs.Empty); }

        public XtraPageSettings PageSettings { get; } = new XtraPageSettings();
        public Drawing.Watermark Watermark { get; } = new Drawing.Watermark();
        public PrintDocument Document { get; private set; }
        public int PageCount => Pages.Count;
        internal List<PageContent> Pages { get; } = new List<PageContent>();
        internal PrintableComponentLink Link { get; set; }
        public Preview.PrintPreviewFormEx PreviewFormEx { get { if (previewForm == null || previewForm.IsDisposed) previewForm = new Preview.PrintPreviewFormEx(this); return previewForm; } }

        public event EventHandler PageSettingsChanged;
        public event PrintDocumentEventHandler StartPrint;
        public event EventHandler AfterBuildPages;

        public void SetCommandVisibility(PrintingSystemCommand command, CommandVisibility v) => visibility[command] = v;
        public void SetCommandVisibility(PrintingSystemCommand[] commands, CommandVisibility v) { foreach (var c in commands) visibility[c] = v; }
        public CommandVisibility GetCommandVisibility(PrintingSystemCommand command) => visibility.TryGetValue(command, out var v) ? v : CommandVisibility.All;
        public void ClearContent() { Pages.Clear(); Document = null; }

        internal void SetPages(IEnumerable<PageContent> pages) { Pages.Clear(); Pages.AddRange(pages); Document = CreatePrintDocument(); AfterBuildPages?.Invoke(this, EventArgs.Empty); }

        internal PrintDocument CreatePrintDocument()
        {
            var doc = new PrintDocument();
            PageSettings.ApplyTo(doc.DefaultPageSettings);
            int page = 0;
            doc.BeginPrint += (s, e) => page = 0;
            doc.PrintPage += (s, e) =>
            {
                if (page < Pages.Count) Pages[page].Draw(e.Graphics, e.MarginBounds, page + 1, Pages.Count);
                page++;
                e.HasMorePages = page < Pages.Count;
            };
            doc.PrinterSettings.FromPage = 1;
            doc.PrinterSettings.ToPage = Math.Max(1, Pages.Count);
            return doc;
        }

        /// <summary>Prints to the given printer (or the default one).</summary>
        public void Print(string printerName)
        {
            var doc = CreatePrintDocument();
            if (!string.IsNullOrEmpty(printerName)) doc.PrinterSettings.PrinterName = printerName;
            StartPrint?.Invoke(this, new PrintDocumentEventArgs(doc));
            doc.Print();
        }
        public void Print() => Print(null);

        /// <summary>Asks for a printer with the print dialog, then prints.</summary>
        public DialogResult PrintDlg()
        {
            var doc = CreatePrintDocument();
            using (var dlg = new PrintDialog { Document = doc, AllowSomePages = true, UseEXDialog = true })
            {
                var r = dlg.ShowDialog();
                if (r == DialogResult.OK) { StartPrint?.Invoke(this, new PrintDocumentEventArgs(doc)); doc.Print(); }
                return r;
            }
        }

        public bool PageSetup()
        {
            var doc = CreatePrintDocument();
            using (var dlg = new PageSetupDialog { Document = doc, EnableMetric = true })
            {
                if (dlg.ShowDialog() != DialogResult.OK) return false;
                PageSettings.ReadFrom(doc.DefaultPageSettings);
                return true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && previewForm != null && !previewForm.IsDisposed && !previewForm.Visible) previewForm.Dispose();
            base.Dispose(disposing);
        }
    }

    /// <summary>One printed page: header/footer texts and a slice of the table.</summary>
    internal class PageContent
    {
        public string[] Header = new string[3], Footer = new string[3];
        public Font HeaderFont, FooterFont, Font, HeaderRowFont;
        public string[] ColumnCaptions;
        public float[] ColumnWidths;
        public List<string[]> Rows = new List<string[]>();
        public bool[] RightAligned;
        public bool HorzLines = true, VertLines = true, PrintHeader = true;
        public string WatermarkText;

        /// <summary>
        /// Only these five placeholders are expanded in this stub, and others that DevExpress
        /// supports, such as [User Name], are printed as typed.
        /// </summary>
        static string Fill(string s, int page, int pages) => (s ?? "").Replace("[Page # of Pages #]", page + " of " + pages).Replace("[Page #]", page.ToString()).Replace("[Pages #]", pages.ToString())
            .Replace("[Date Printed]", DateTime.Now.ToShortDateString()).Replace("[Time Printed]", DateTime.Now.ToShortTimeString());

        public void Draw(Graphics g, Rectangle bounds, int page, int pages)
        {
            float y = bounds.Top;
            var hf = HeaderFont ?? Control.DefaultFont;
            DrawThree(g, Header, hf, new RectangleF(bounds.Left, bounds.Top - hf.GetHeight(g) * 2, bounds.Width, hf.GetHeight(g) * 2), page, pages);
            var ff = FooterFont ?? Control.DefaultFont;
            DrawThree(g, Footer, ff, new RectangleF(bounds.Left, bounds.Bottom + 2, bounds.Width, ff.GetHeight(g) * 2), page, pages);
            // Only the watermark text is drawn here, horizontal and centred, in a fixed 48-point
            // gray of fixed transparency; Font, ForeColor, TextTransparency, TextDirection,
            // ShowBehind, Image and PageRange are ignored, though DevExpress honours them.
            if (!string.IsNullOrEmpty(WatermarkText))
                using (var wf = new Font(FontFamily.GenericSansSerif, 48f)) using (var b = new SolidBrush(Color.FromArgb(40, Color.Gray)))
                    g.DrawString(WatermarkText, wf, b, bounds, new StringFormat { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center });
            if (ColumnCaptions == null) return;
            var font = Font ?? Control.DefaultFont;
            float rowH = font.GetHeight(g) + 4;
            if (PrintHeader)
            {
                float x = bounds.Left;
                using (var hfnt = new Font(HeaderRowFont ?? font, FontStyle.Bold))
                    for (int i = 0; i < ColumnCaptions.Length; i++)
                    {
                        var r = new RectangleF(x, y, ColumnWidths[i], rowH);
                        g.FillRectangle(Brushes.Gainsboro, r);
                        g.DrawRectangle(Pens.Gray, r.X, r.Y, r.Width, r.Height);
                        g.DrawString(ColumnCaptions[i], hfnt, Brushes.Black, RectangleF.Inflate(r, -2, -1), new StringFormat { Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap });
                        x += ColumnWidths[i];
                    }
                y += rowH;
            }
            foreach (var row in Rows)
            {
                float x = bounds.Left;
                for (int i = 0; i < row.Length && i < ColumnWidths.Length; i++)
                {
                    var r = new RectangleF(x, y, ColumnWidths[i], rowH);
                    if (VertLines) g.DrawLine(Pens.LightGray, r.Left, r.Top, r.Left, r.Bottom);
                    var sf = new StringFormat { Trimming = StringTrimming.EllipsisCharacter, FormatFlags = StringFormatFlags.NoWrap, Alignment = RightAligned != null && RightAligned[i] ? StringAlignment.Far : StringAlignment.Near };
                    g.DrawString(row[i], font, Brushes.Black, RectangleF.Inflate(r, -2, -1), sf);
                    x += ColumnWidths[i];
                }
                if (VertLines) g.DrawLine(Pens.LightGray, x, y, x, y + rowH);
                y += rowH;
                if (HorzLines) g.DrawLine(Pens.LightGray, bounds.Left, y, x, y);
            }
        }

        void DrawThree(Graphics g, string[] texts, Font f, RectangleF r, int page, int pages)
        {
            var aligns = new[] { StringAlignment.Near, StringAlignment.Center, StringAlignment.Far };
            for (int i = 0; i < 3 && i < texts.Length; i++)
                if (!string.IsNullOrEmpty(texts[i])) g.DrawString(Fill(texts[i], page, pages), f, Brushes.Black, r, new StringFormat { Alignment = aligns[i], LineAlignment = StringAlignment.Center });
        }
    }
}

namespace DevExpress.XtraPrinting.Drawing
{
    public enum DirectionMode { Horizontal, ForwardDiagonal, Vertical, BackwardDiagonal }
    /// <summary>Text printed across each page.</summary>
    public class Watermark
    {
        public string Text { get; set; } = "";
        public Font Font { get; set; } = new Font(FontFamily.GenericSansSerif, 48f);
        public Color ForeColor { get; set; } = Color.Gray;
        public int TextTransparency { get; set; } = 50;
        public DirectionMode TextDirection { get; set; } = DirectionMode.ForwardDiagonal;
        public bool ShowBehind { get; set; } = true;
        public Image Image { get; set; }
        public string PageRange { get; set; } = "";
        public void CopyFrom(Watermark w) { Text = w.Text; Font = w.Font; ForeColor = w.ForeColor; TextTransparency = w.TextTransparency; TextDirection = w.TextDirection; ShowBehind = w.ShowBehind; Image = w.Image; PageRange = w.PageRange; }
    }
}

namespace DevExpress.XtraPrinting
{

    /// <summary>Prints a component (grid / tree list): CreateDocument lays out its rows into pages.</summary>
    public class PrintableComponentLink : Component
    {
        protected PrintingSystem ps;
        protected PageHeaderFooter pageHF = new PageHeaderFooter();
        IPrintable component;

        public PrintableComponentLink() { }
        public PrintableComponentLink(PrintingSystem ps) { PrintingSystem = ps; }
        public PrintableComponentLink(IContainer container) { container?.Add(this); }

        public PrintingSystem PrintingSystem { get => ps; set { ps = value; if (ps != null) ps.Link = this; } }
        public IPrintable Component { get => component; set => component = value; }
        public PaperKind PaperKind { get => PrintingSystem?.PageSettings.PaperKind ?? PaperKind.Letter; set { EnsureSystem().PageSettings.PaperKind = value; } }
        public bool Landscape { get => PrintingSystem?.PageSettings.Landscape ?? false; set { EnsureSystem().PageSettings.Landscape = value; } }
        public Margins Margins { get => EnsureSystem().PageSettings.Margins; set { EnsureSystem().PageSettings.Margins = value; } }
        public object PageHeaderFooter { get => pageHF; set => pageHF = value as PageHeaderFooter ?? pageHF; }
        public ImageList Images { get; } = new ImageList();
        public bool EnablePageDialog { get; set; } = true;

        PrintingSystem EnsureSystem() { if (ps == null) PrintingSystem = new PrintingSystem(); return ps; }

        /// <summary>Lays the component's rows out on pages.</summary>
        public virtual void CreateDocument()
        {
            var system = EnsureSystem();
            var pages = new List<PageContent>();
            var bounds = system.PageSettings.PageBounds;
            var m = system.PageSettings.Margins;
            float width = bounds.Width - m.Left - m.Right, height = bounds.Height - m.Top - m.Bottom;
            List<string[]> table = null; bool[] right = null; float[] widths = null; Font font = null;
            bool printHeader = true, horz = true, vert = true;
            if (component is XtraGrid.GridControl grid)
            {
                table = grid.GetTable(out var cols);
                right = cols.Select(c => c.View != null && IsNumeric(c.ColumnType)).ToArray();
                widths = cols.Select(c => (float)Math.Max(20, c.Width)).ToArray();
                if (grid.MainView is XtraGrid.Views.Grid.GridView gv)
                {
                    printHeader = gv.OptionsPrint.PrintHeader; horz = gv.OptionsPrint.PrintHorzLines; vert = gv.OptionsPrint.PrintVertLines;
                    font = gv.Appearance.Row.HasFont ? gv.Appearance.Row.Font : null;
                    if (gv.OptionsPrint.AutoWidth) widths = Scale(widths, width);
                }
            }
            else if (component is XtraTreeList.TreeList tree)
            {
                table = tree.GetTable(out widths);
                right = new bool[widths.Length];
            }
            // In this stub, columns too wide for the printable width are always shrunk to fit one
            // page, rather than continued on further pages as DevExpress prints them.
            if (table != null && widths != null && widths.Sum() > width) widths = Scale(widths, width);
            float rowH = (font ?? Control.DefaultFont).GetHeight(96) + 4;
            int perPage = Math.Max(1, (int)(height / rowH) - (printHeader ? 1 : 0));
            var rows = table == null ? new List<string[]>() : table.Skip(1).ToList();
            int index = 0;
            do
            {
                var p = new PageContent
                {
                    Header = Three(pageHF.Header.Content), Footer = Three(pageHF.Footer.Content), HeaderFont = pageHF.Header.Font, FooterFont = pageHF.Footer.Font,
                    Font = font, ColumnCaptions = table != null && table.Count > 0 ? table[0] : null, ColumnWidths = widths, RightAligned = right, HorzLines = horz, VertLines = vert, PrintHeader = printHeader,
                    WatermarkText = system.Watermark.Text,
                };
                p.Rows.AddRange(rows.Skip(index).Take(perPage));
                pages.Add(p);
                index += perPage;
            } while (index < rows.Count);
            system.SetPages(pages);
        }

        static bool IsNumeric(Type t) { t = Nullable.GetUnderlyingType(t) ?? t; return t == typeof(int) || t == typeof(long) || t == typeof(double) || t == typeof(decimal) || t == typeof(float) || t == typeof(short); }
        static float[] Scale(float[] w, float total) { float sum = w.Sum(); return sum <= 0 ? w : w.Select(x => x * total / sum).ToArray(); }
        static string[] Three(StringCollection c) => new[] { c.Count > 0 ? c[0] : "", c.Count > 1 ? c[1] : "", c.Count > 2 ? c[2] : "" };

        public void Print(string printerName) { if (EnsureSystem().PageCount == 0) CreateDocument(); ps.Print(printerName); }
        public void Print() => Print(null);
        public DialogResult PrintDlg() { if (EnsureSystem().PageCount == 0) CreateDocument(); return ps.PrintDlg(); }

        /// <summary>
        /// The lookAndFeel argument is ignored here and in the other preview methods, so the
        /// preview window keeps its default look, whereas DevExpress applies it to the preview.
        /// </summary>
        public virtual void ShowPreview(LookAndFeel.UserLookAndFeel lookAndFeel) { if (EnsureSystem().PageCount == 0) CreateDocument(); ps.PreviewFormEx.Show(); }
        public void ShowPreview() => ShowPreview(LookAndFeel.UserLookAndFeel.Default);
        public virtual void ShowPreviewDialog(IWin32Window owner, LookAndFeel.UserLookAndFeel lookAndFeel) { if (EnsureSystem().PageCount == 0) CreateDocument(); ps.PreviewFormEx.ShowDialog(owner); }
        public void ShowPreviewDialog() => ShowPreviewDialog(null, LookAndFeel.UserLookAndFeel.Default);
        public void ShowRibbonPreview(LookAndFeel.UserLookAndFeel lookAndFeel) => ShowPreview(lookAndFeel);
        public void ShowRibbonPreviewDialog(LookAndFeel.UserLookAndFeel lookAndFeel) => ShowPreviewDialog(null, lookAndFeel);

        /// <summary>Runs a preview command (page setup, header/footer, print, ...).</summary>
        public virtual void HandleCommand(PrintingSystemCommand command, object[] args, IPrintControl printControl, ref bool handled)
        {
            // Only these five commands do anything in this stub. For the rest, including
            // PropertyEditor behind the Options button, handled stays false and nothing happens,
            // and IPrintable.HasPropertyEditor is never consulted, whereas the DevExpress preview
            // opens the component's property editor.
            switch (command)
            {
                case PrintingSystemCommand.Print: handled = true; ps.PrintDlg(); break;
                case PrintingSystemCommand.PrintDirect: handled = true; ps.Print(); break;
                case PrintingSystemCommand.PageSetup: handled = true; if (ps.PageSetup()) CreateDocument(); break;
                case PrintingSystemCommand.EditPageHF:
                    handled = true;
                    using (var f = DevExpress.XtraPrinting.Native.WinControls.HeaderFooterForm.CreateForm(pageHF, Images, LookAndFeel.UserLookAndFeel.Default))
                        if (f.ShowDialog() == DialogResult.OK) CreateDocument();
                    break;
                case PrintingSystemCommand.ClosePreview: handled = true; ps.PreviewFormEx.Close(); break;
            }
        }

        protected override void Dispose(bool disposing) => base.Dispose(disposing);
    }
}

namespace DevExpress.XtraPrinting.Preview
{
    using DevExpress.XtraPrinting;

    /// <summary>Print preview window: a PrintPreviewControl with Print, Page Setup, Header/Footer, Options and Close buttons.</summary>
    public class PrintPreviewFormEx : XtraEditors.XtraForm
    {
        readonly PrintingSystem system;
        readonly PagesView preview;
        readonly PrintControl printControl = new PrintControl();

        public PrintPreviewFormEx() : this(new PrintingSystem()) { }
        internal PrintPreviewFormEx(PrintingSystem system)
        {
            this.system = system;
            preview = new PagesView(system) { Dock = DockStyle.Fill };
            Text = "Print Preview";
            Size = new Size(900, 700);
            var bar = new ToolStrip();
            Add(bar, "Print...", PrintingSystemCommand.Print);
            Add(bar, "Page Setup...", PrintingSystemCommand.PageSetup);
            Add(bar, "Header/Footer...", PrintingSystemCommand.EditPageHF);
            Add(bar, "Options...", PrintingSystemCommand.PropertyEditor);
            bar.Items.Add(new ToolStripSeparator());
            // The zoom buttons are added whatever SetCommandVisibility says for ZoomIn and
            // ZoomOut, unlike DevExpress, which hides a command set to None.
            bar.Items.Add("Zoom In", null, (s, e) => { preview.Zoom *= 1.25; preview.Invalidate(); });
            bar.Items.Add("Zoom Out", null, (s, e) => { preview.Zoom /= 1.25; preview.Invalidate(); });
            Add(bar, "Close", PrintingSystemCommand.ClosePreview);
            Controls.Add(preview);
            Controls.Add(bar);
            system.AfterBuildPages += (s, e) => preview.Invalidate();
            printControl.PrintingSystem = system;
            Controls.Add(printControl);
        }

        void Add(ToolStrip bar, string text, PrintingSystemCommand cmd)
        {
            if (system.GetCommandVisibility(cmd) == CommandVisibility.None) return;
            bar.Items.Add(text, null, (s, e) =>
            {
                bool handled = false;
                if (system.Link != null) system.Link.HandleCommand(cmd, new object[0], printControl, ref handled);
                preview.Invalidate();
            });
        }

        protected override void OnShown(EventArgs e) { base.OnShown(e); preview.Invalidate(); }

        /// <summary>Draws the built pages one under the other (no printer needed).</summary>
        sealed class PagesView : Panel
        {
            readonly PrintingSystem system;
            public double Zoom { get; set; } = 1.0;
            public PagesView(PrintingSystem s) { system = s; AutoScroll = true; DoubleBuffered = true; BackColor = SystemColors.AppWorkspace; }
            Size PageSize => new Size((int)(system.PageSettings.PageBounds.Width * 0.96 * Zoom), (int)(system.PageSettings.PageBounds.Height * 0.96 * Zoom));
            public new void Invalidate() { var ps = PageSize; AutoScrollMinSize = new Size(ps.Width + 40, (ps.Height + 20) * Math.Max(1, system.PageCount) + 20); base.Invalidate(); }
            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                var ps = PageSize;
                var b = system.PageSettings.PageBounds; var m = system.PageSettings.Margins;
                for (int i = 0; i < system.Pages.Count; i++)
                {
                    int x = 20 + AutoScrollPosition.X, y = 20 + i * (ps.Height + 20) + AutoScrollPosition.Y;
                    if (y > ClientSize.Height || y + ps.Height < 0) continue;
                    e.Graphics.FillRectangle(Brushes.White, x, y, ps.Width, ps.Height);
                    e.Graphics.DrawRectangle(Pens.Black, x, y, ps.Width, ps.Height);
                    var state = e.Graphics.Save();
                    e.Graphics.TranslateTransform(x, y);
                    e.Graphics.ScaleTransform((float)(0.96 * Zoom), (float)(0.96 * Zoom));
                    system.Pages[i].Draw(e.Graphics, new Rectangle(m.Left, m.Top, b.Width - m.Left - m.Right, b.Height - m.Top - m.Bottom), i + 1, system.Pages.Count);
                    e.Graphics.Restore(state);
                }
            }
        }
        public PrintingSystem PrintingSystem => system;
        public PrintControl PrintControl => printControl;
    }

    public class PrintControl : XtraEditors.XtraUserControl, IPrintControl
    {
        /// <summary>
        /// In this stub, PrintControl is a hidden, empty control that only carries the
        /// PrintingSystem. The pages are drawn by the preview form's own panel, not by this control
        /// as in DevExpress.
        /// </summary>
        public PrintControl() { Visible = false; }
        public PrintingSystem PrintingSystem { get; set; }
    }
}

namespace DevExpress.XtraPrinting.Native.WinControls
{
    using DevExpress.XtraPrinting;
    using DevExpress.XtraLayout;

    /// <summary>Edits the left/middle/right texts of the page header and footer.</summary>
    public class HeaderFooterForm : XtraEditors.XtraForm
    {
        readonly TextBox[] header = new TextBox[3], footer = new TextBox[3];
        PageHeaderFooter value;

        public static Form CreateForm(object pageHeaderFooter, ImageList images, LookAndFeel.UserLookAndFeel lookAndFeel)
        {
            var f = new HeaderFooterForm();
            f.EditValue = pageHeaderFooter as PageHeaderFooter;
            return f;
        }

        public HeaderFooterForm()
        {
            Text = "Header and Footer";
            ClientSize = new Size(560, 200);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            var layout = new LayoutControl { Dock = DockStyle.Fill };
            Controls.Add(layout);
            string[] captions = { "Left", "Center", "Right" };
            for (int i = 0; i < 3; i++)
            {
                layout.Controls.Add(new Label { Text = "Header " + captions[i], Location = new Point(10 + i * 180, 8), AutoSize = true });
                header[i] = new TextBox { Location = new Point(10 + i * 180, 26), Width = 170 };
                layout.Controls.Add(header[i]);
                layout.Controls.Add(new Label { Text = "Footer " + captions[i], Location = new Point(10 + i * 180, 60), AutoSize = true });
                footer[i] = new TextBox { Location = new Point(10 + i * 180, 78), Width = 170 };
                layout.Controls.Add(footer[i]);
            }
            var ok = new XtraEditors.SimpleButton { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(380, 160), Size = new Size(80, 26) };
            var cancel = new XtraEditors.SimpleButton { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(468, 160), Size = new Size(80, 26) };
            layout.Controls.Add(ok); layout.Controls.Add(cancel);
            layout.AddItem(new LayoutControlItem { Control = ok, Location = ok.Location, Size = ok.Size });
            layout.AddItem(new LayoutControlItem { Control = cancel, Location = cancel.Location, Size = cancel.Size });
            AcceptButton = ok; CancelButton = cancel;
        }

        /// <summary>The header/footer edited; OK writes the texts back into it.</summary>
        public PageHeaderFooter EditValue
        {
            get => value;
            set
            {
                this.value = value;
                if (value == null) return;
                for (int i = 0; i < 3; i++)
                {
                    header[i].Text = i < value.Header.Content.Count ? value.Header.Content[i] : "";
                    footer[i].Text = i < value.Footer.Content.Count ? value.Footer.Content[i] : "";
                }
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (DialogResult != DialogResult.OK || value == null) return;
            value.Header.Content.Clear(); value.Footer.Content.Clear();
            for (int i = 0; i < 3; i++) { value.Header.Content.Add(header[i].Text); value.Footer.Content.Add(footer[i].Text); }
        }
    }
}
