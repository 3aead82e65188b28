// Stand-in for the DevExpress library, written for this project: DevExpress.Utils types the code uses,
// built on System.Drawing / Windows Forms.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    /// <summary>True, False or Default (inherit). Converts to and from bool (Default reads as true),
    /// since the callers use both spellings for the same options.</summary>
    public struct DefaultBoolean : IEquatable<DefaultBoolean>
    {
        readonly int value;
        DefaultBoolean(int v) { value = v; }
        public static readonly DefaultBoolean True = new DefaultBoolean(0);
        public static readonly DefaultBoolean False = new DefaultBoolean(1);
        public static readonly DefaultBoolean Default = new DefaultBoolean(2);
        public static implicit operator DefaultBoolean(bool b) => b ? True : False;
        /// <summary>
        /// DevExpress declares DefaultBoolean as an enum with no bool conversions; this stub makes
        /// it a struct so that bool values can be assigned and read directly.
        /// </summary>
        public static implicit operator bool(DefaultBoolean d) => d.value != 1;
        public static bool operator ==(DefaultBoolean a, DefaultBoolean b) => a.value == b.value;
        public static bool operator !=(DefaultBoolean a, DefaultBoolean b) => a.value != b.value;
        public bool Equals(DefaultBoolean other) => value == other.value;
        public override bool Equals(object obj) => obj is DefaultBoolean d && d.value == value;
        public override int GetHashCode() => value;
        public override string ToString() => value == 0 ? "True" : value == 1 ? "False" : "Default";
    }
    public enum HorzAlignment { Default, Near, Center, Far }
    public enum VertAlignment { Default, Top, Center, Bottom }
    public enum WordWrap { Default, Wrap, NoWrap }
    public enum Trimming { Default, None, Character, Word, EllipsisCharacter, EllipsisWord, EllipsisPath }
    public enum FormatType { None, Numeric, DateTime, Custom }

    /// <summary>Format of a displayed value: a .NET format string applied by type.</summary>
    public class FormatInfo
    {
        public FormatType FormatType { get; set; }
        public string FormatString { get; set; } = "";
        public IFormatProvider Format { get; set; }

        public string GetDisplayText(object val)
        {
            if (val == null || val is DBNull) return "";
            if (FormatType == FormatType.None || string.IsNullOrEmpty(FormatString)) return Convert.ToString(val);
            try
            {
                if (val is IFormattable f)
                {
                    string fs = FormatString;
                    if (fs.Contains("{")) return string.Format(Format, fs, val);
                    return f.ToString(fs, Format);
                }
                return string.Format(Format, FormatString.Contains("{") ? FormatString : "{0:" + FormatString + "}", val);
            }
            catch (FormatException) { return Convert.ToString(val); }
        }

        public void Assign(FormatInfo info)
        {
            if (info == null) return;
            FormatType = info.FormatType; FormatString = info.FormatString; Format = info.Format;
        }
    }

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseForeColor { get; set; }
        public bool UseFont { get; set; }
        public bool UseTextOptions { get; set; }
        public bool UseBorderColor { get; set; }
        public bool UseImage { get; set; }
        public void Assign(AppearanceOptions o)
        {
            UseBackColor = o.UseBackColor; UseForeColor = o.UseForeColor; UseFont = o.UseFont;
            UseTextOptions = o.UseTextOptions; UseBorderColor = o.UseBorderColor; UseImage = o.UseImage;
        }
    }

    public class TextOptions
    {
        public HorzAlignment HAlignment { get; set; }
        public VertAlignment VAlignment { get; set; }
        public WordWrap WordWrap { get; set; }
        public Trimming Trimming { get; set; }
        public void Assign(TextOptions t) { HAlignment = t.HAlignment; VAlignment = t.VAlignment; WordWrap = t.WordWrap; Trimming = t.Trimming; }

        public StringFormat GetStringFormat()
        {
            var sf = new StringFormat();
            sf.Alignment = HAlignment == HorzAlignment.Center ? StringAlignment.Center : HAlignment == HorzAlignment.Far ? StringAlignment.Far : StringAlignment.Near;
            sf.LineAlignment = VAlignment == VertAlignment.Top ? StringAlignment.Near : VAlignment == VertAlignment.Bottom ? StringAlignment.Far : StringAlignment.Center;
            if (WordWrap != WordWrap.Wrap) sf.FormatFlags |= StringFormatFlags.NoWrap;
            // Trimming is always EllipsisCharacter in this stub, whatever the Trimming property
            // holds, whereas DevExpress applies the Trimming setting.
            sf.Trimming = StringTrimming.EllipsisCharacter;
            return sf;
        }
    }

    /// <summary>Colours, font and text alignment of a painted element; setting a value turns its Use flag on.</summary>
    public class AppearanceObject : IDisposable
    {
        Color backColor = Color.Empty, backColor2 = Color.Empty, foreColor = Color.Empty, borderColor = Color.Empty;
        Font font;

        public AppearanceObject() { }
        public AppearanceObject(string name) { Name = name; }

        public string Name { get; set; }
        public AppearanceOptions Options { get; } = new AppearanceOptions();
        public TextOptions TextOptions { get; } = new TextOptions();
        public Color BackColor { get => backColor; set { backColor = value; Options.UseBackColor = !value.IsEmpty; Changed?.Invoke(this, EventArgs.Empty); } }
        public Color BackColor2 { get => backColor2; set { backColor2 = value; Changed?.Invoke(this, EventArgs.Empty); } }
        public Color ForeColor { get => foreColor; set { foreColor = value; Options.UseForeColor = !value.IsEmpty; Changed?.Invoke(this, EventArgs.Empty); } }
        public Color BorderColor { get => borderColor; set { borderColor = value; Options.UseBorderColor = !value.IsEmpty; Changed?.Invoke(this, EventArgs.Empty); } }
        public Font Font { get => font ?? Control.DefaultFont; set { font = value; Options.UseFont = value != null; Changed?.Invoke(this, EventArgs.Empty); } }
        public Image Image { get; set; }
        public System.Drawing.Drawing2D.LinearGradientMode GradientMode { get; set; }
        /// <summary>Styles added to the font (bold, italic, ...) when it is drawn.</summary>
        public FontStyle FontStyleDelta { get => fontStyleDelta; set { fontStyleDelta = value; Changed?.Invoke(this, EventArgs.Empty); } }
        FontStyle fontStyleDelta = FontStyle.Regular;

        internal bool HasFont => font != null;
        public event EventHandler Changed;

        public virtual void Assign(AppearanceObject source)
        {
            if (source == null) return;
            backColor = source.backColor; backColor2 = source.backColor2; foreColor = source.foreColor;
            borderColor = source.borderColor; font = source.font; Image = source.Image; fontStyleDelta = source.fontStyleDelta;
            Options.Assign(source.Options); TextOptions.Assign(source.TextOptions);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public void Reset()
        {
            backColor = backColor2 = foreColor = borderColor = Color.Empty; font = null;
            Options.Assign(new AppearanceOptions());
        }

        public StringFormat GetStringFormat() => TextOptions.GetStringFormat();
        /// <summary>
        /// The defaultOptions argument is ignored in this stub, whereas DevExpress uses it for any
        /// text option that is left at Default.
        /// </summary>
        public StringFormat GetStringFormat(TextOptions defaultOptions) => TextOptions.GetStringFormat();
        public Font GetFont() => Font;
        public Color GetBackColor() => BackColor;
        public Color GetForeColor() => ForeColor;
        public Brush GetBackBrush(GraphicsCache cache) => new SolidBrush(BackColor.IsEmpty ? SystemColors.Window : BackColor);
        /// <summary>
        /// The rectangle and BackColor2 are ignored in this stub, so the result is always a solid
        /// brush, whereas DevExpress returns a gradient brush over the rectangle when a second
        /// colour is set. The brush is also new on each call.
        /// </summary>
        public Brush GetBackBrush(GraphicsCache cache, Rectangle rect) => GetBackBrush(cache);
        public Brush GetForeBrush(GraphicsCache cache) => new SolidBrush(ForeColor.IsEmpty ? SystemColors.WindowText : ForeColor);
        public Pen GetBackPen(GraphicsCache cache) => new Pen(BackColor.IsEmpty ? SystemColors.Window : BackColor);
        public void FillRectangle(GraphicsCache cache, Rectangle bounds) { using (var b = GetBackBrush(cache)) cache.Graphics.FillRectangle(b, bounds); }
        public void DrawString(GraphicsCache cache, string text, Rectangle bounds)
        {
            using (var b = GetForeBrush(cache)) using (var sf = GetStringFormat()) cache.Graphics.DrawString(text ?? "", Font, b, bounds, sf);
        }
        public void DrawBackground(GraphicsCache cache, Rectangle bounds) => FillRectangle(cache, bounds);

        /// <summary>Copies the colours and font into a DataGridView cell style.</summary>
        internal void ApplyTo(DataGridViewCellStyle style)
        {
            if (Options.UseBackColor && !backColor.IsEmpty) style.BackColor = backColor;
            if (Options.UseForeColor && !foreColor.IsEmpty) style.ForeColor = foreColor;
            if (font != null) style.Font = font;
            if (fontStyleDelta != FontStyle.Regular) { var f = style.Font ?? Control.DefaultFont; style.Font = new Font(f, f.Style | fontStyleDelta); }
            switch (TextOptions.HAlignment)
            {
                case HorzAlignment.Near: style.Alignment = DataGridViewContentAlignment.MiddleLeft; break;
                case HorzAlignment.Center: style.Alignment = DataGridViewContentAlignment.MiddleCenter; break;
                case HorzAlignment.Far: style.Alignment = DataGridViewContentAlignment.MiddleRight; break;
            }
            if (TextOptions.WordWrap == WordWrap.Wrap) style.WrapMode = DataGridViewTriState.True;
        }

        public void Dispose() { }
        public object Clone() { var a = new AppearanceObject(Name); a.Assign(this); return a; }
    }

    /// <summary>Draws through a Graphics object (GDI+ cache of pens and brushes).</summary>
    public class GraphicsCache : IDisposable
    {
        public GraphicsCache(Graphics g) { Graphics = g; }
        public GraphicsCache(PaintEventArgs e) { Graphics = e.Graphics; }
        public Graphics Graphics { get; }
        /// <summary>
        /// Each call creates a new brush, pen or font, and Dispose below releases none of them,
        /// whereas DevExpress's GraphicsCache reuses these objects and owns them.
        /// </summary>
        public Brush GetSolidBrush(Color c) => new SolidBrush(c);
        public Pen GetPen(Color c) => new Pen(c);
        public Pen GetPen(Color c, int width) => new Pen(c, width);
        public Font GetFont(Font f, FontStyle style) => new Font(f, style);
        public void FillRectangle(Brush b, Rectangle r) => Graphics.FillRectangle(b, r);
        public void FillRectangle(Color c, Rectangle r) { using (var b = new SolidBrush(c)) Graphics.FillRectangle(b, r); }
        public void DrawRectangle(Pen p, Rectangle r) => Graphics.DrawRectangle(p, r);
        public void DrawLine(Pen p, Point a, Point b) => Graphics.DrawLine(p, a, b);
        public void DrawString(string s, Font f, Brush b, Rectangle r, StringFormat sf) => Graphics.DrawString(s, f, b, r, sf);
        public void DrawImage(Image img, Rectangle r) => Graphics.DrawImage(img, r);
        public SizeF CalcTextSize(string s, Font f) => Graphics.MeasureString(s, f);
        public void Dispose() { }
    }

    public class DXMouseEventArgs : MouseEventArgs
    {
        public DXMouseEventArgs(MouseButtons buttons, int clicks, int x, int y, int delta) : base(buttons, clicks, x, y, delta) { }
        public bool Handled { get; set; }
        public static DXMouseEventArgs GetMouseArgs(MouseEventArgs e) => e as DXMouseEventArgs ?? new DXMouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta);
    }

    public class ToolTipItem { public string Text { get; set; } }
    public class ToolTipTitleItem : ToolTipItem { }
    public class ToolTipItemCollection : System.Collections.Generic.List<ToolTipItem>
    {
        public ToolTipItem Add(string text) { var i = new ToolTipItem { Text = text }; Add(i); return i; }
    }

    /// <summary>A tool tip made of items; shown as plain text.</summary>
    public class SuperToolTip
    {
        public ToolTipItemCollection Items { get; } = new ToolTipItemCollection();
        public override string ToString() => string.Join(Environment.NewLine, Items.ConvertAll(i => i.Text));
    }
}

namespace DevExpress.Utils
{
    /// <summary>A key combination (e.g. the key that closes a popup).</summary>
    public class KeyShortcut
    {
        public static readonly KeyShortcut Empty = new KeyShortcut(System.Windows.Forms.Keys.None);
        public KeyShortcut(System.Windows.Forms.Keys key) { Key = key; }
        public System.Windows.Forms.Keys Key { get; }
        public bool IsExist => Key != System.Windows.Forms.Keys.None;
    }
}
