// Stand-in for the DevExpress library, written for this project: DevExpress.XtraRichEdit — a rich
// text editor over the Windows Forms RichTextBox, a document server that converts RTF to plain
// text, and the layout API (rows of the laid-out text).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraRichEdit.API.Layout;
using DevExpress.XtraRichEdit.API.Native;

namespace DevExpress.XtraRichEdit
{
    /// <summary>Converts between RTF and plain text without a window.</summary>
    public class RichEditDocumentServer : IDisposable
    {
        readonly RichTextBox box = new RichTextBox();
        /// <summary>Sets RTF; text that is not RTF is taken as plain text and InvalidFormatException is raised.</summary>
        public string RtfText
        {
            get => box.Rtf;
            set { try { box.Rtf = value ?? ""; } catch (ArgumentException ex) { box.Text = value ?? ""; InvalidFormatException?.Invoke(this, new RichEditInvalidFormatExceptionEventArgs(ex)); } }
        }
        public event RichEditInvalidFormatExceptionEventHandler InvalidFormatException;
        public string Text { get => box.Text; set => box.Text = value ?? ""; }
        public bool Modified { get => box.Modified; set => box.Modified = value; }
        public void Dispose() => box.Dispose();
    }

    public delegate void RichEditInvalidFormatExceptionEventHandler(object sender, RichEditInvalidFormatExceptionEventArgs e);
    public class RichEditInvalidFormatExceptionEventArgs : EventArgs { public RichEditInvalidFormatExceptionEventArgs(Exception ex) { Exception = ex; } public Exception Exception { get; } }

    public class SimpleView { readonly RichTextBox box; internal SimpleView(RichTextBox b) { box = b; } public Color BackColor { get => box.BackColor; set => box.BackColor = value; } public Padding Padding { get; set; } }
    public class RichEditViews { internal RichEditViews(RichTextBox b) { SimpleView = new SimpleView(b); } public SimpleView SimpleView { get; } }
    public enum RichEditViewType { Simple, Draft, PrintLayout }

    /// <summary>The laid-out document: one page holding the text box's lines.</summary>
    public class DocumentLayout
    {
        readonly RichEditControl owner;
        internal DocumentLayout(RichEditControl o) { owner = o; }
        public bool IsDocumentFormattingCompleted => true;
        /// <summary>
        /// This stub always reports one page and completed formatting, and it returns the same
        /// single page for any index. DevExpress lays the document out into as many pages as the
        /// view produces.
        /// </summary>
        public int GetPageCount() => 1;
        public LayoutPage GetPage(int index) => new LayoutPage(owner);
    }

    /// <summary>A rich text editor (RichTextBox); RtfText holds the formatted text.</summary>
    public class RichEditControl : Control
    {
        internal readonly RichTextBox Box = new RichTextBox { Dock = DockStyle.Fill, BorderStyle = BorderStyle.None };
        public RichEditControl()
        {
            Controls.Add(Box);
            Views = new RichEditViews(Box);
            Document = new Document(this);
            DocumentLayout = new DocumentLayout(this);
            Box.TextChanged += (s, e) => { OnTextChanged(e); ContentChanged?.Invoke(this, EventArgs.Empty); };
            Box.KeyUp += (s, e) => OnKeyUp(e);
            Box.KeyDown += (s, e) => OnKeyDown(e);
            Box.Click += (s, e) => OnClick(e);
            Box.SelectionChanged += (s, e) => SelectionChanged?.Invoke(this, EventArgs.Empty);
            Box.ModifiedChanged += (s, e) => ModifiedChanged?.Invoke(this, EventArgs.Empty);
            Size = new Size(200, 100);
        }
        public RichEditViews Views { get; }
        public Document Document { get; }
        public DocumentLayout DocumentLayout { get; }
        /// <summary>
        /// The view type is only stored here and does not change how the text box shows the text,
        /// unlike DevExpress, which switches between the simple, draft and print layout views.
        /// </summary>
        public RichEditViewType ActiveViewType { get; set; }
        public string RtfText { get => Box.Rtf; set { try { Box.Rtf = value ?? ""; } catch (ArgumentException) { Box.Text = value ?? ""; } } }
        public override string Text { get => Box.Text; set => Box.Text = value ?? ""; }
        public bool Modified { get => Box.Modified; set => Box.Modified = value; }
        public bool ReadOnly { get => Box.ReadOnly; set => Box.ReadOnly = value; }
        public override Color BackColor { get => Box.BackColor; set { base.BackColor = value; Box.BackColor = value; } }
        public new bool Focus() => Box.Focus();
        public event EventHandler ContentChanged;
        public event EventHandler SelectionChanged;
        public event EventHandler ModifiedChanged;
    }
}

namespace DevExpress.XtraRichEdit.API.Native
{
    public class DocumentPosition
    {
        readonly int pos;
        internal DocumentPosition(int p) { pos = p; }
        public int ToInt() => pos;
    }

    /// <summary>The text of a rich edit control and its caret position.</summary>
    public class Document
    {
        readonly RichEditControl owner;
        internal Document(RichEditControl o) { owner = o; }
        public string Text { get => owner.Box.Text; set => owner.Box.Text = value; }
        public string RtfText { get => owner.RtfText; set => owner.RtfText = value; }
        public DocumentPosition CaretPosition => new DocumentPosition(owner.Box.SelectionStart);
    }
}

namespace DevExpress.XtraRichEdit.API.Layout
{
    public class LayoutRange
    {
        public LayoutRange(int start, int length) { Start = start; Length = length; }
        public int Start { get; } public int Length { get; }
        public bool Contains(int pos) => pos >= Start && pos <= Start + Length;
    }

    /// <summary>A laid-out line of text.</summary>
    public class LayoutRow
    {
        internal LayoutRow(int start, int length) { Range = new LayoutRange(start, length); }
        public LayoutRange Range { get; }
    }

    public class LayoutPage
    {
        readonly RichEditControl owner;
        internal LayoutPage(RichEditControl o) { owner = o; }
        /// <summary>The text box's lines (as shown, with wrapping) as rows.</summary>
        internal IEnumerable<LayoutRow> Rows()
        {
            var box = owner.Box;
            int n = box.TextLength;
            if (n == 0) { yield return new LayoutRow(0, 0); yield break; }
            int line = 0, start = 0;
            while (start <= n)
            {
                int next = box.GetFirstCharIndexFromLine(line + 1);
                int end = next < 0 ? n : next;
                yield return new LayoutRow(start, Math.Max(0, end - start - (next < 0 ? 0 : 1)));
                if (next < 0) break;
                start = next; line++;
            }
        }
    }

    /// <summary>Walks the layout; override VisitRow to see each row.</summary>
    public abstract class LayoutVisitor
    {
        /// <summary>
        /// This stub walks only the rows of its one page, one row per shown text box line, while
        /// the DevExpress visitor also reaches pages, page areas, columns and the boxes within
        /// rows.
        /// </summary>
        public virtual void Visit(LayoutPage page) { foreach (var r in page.Rows()) VisitRow(r); }
        protected virtual void VisitRow(LayoutRow row) { }
    }
}
