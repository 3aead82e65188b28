// Stand-in for the DevExpress library, written for this project: forms, panels, buttons and labels
// of DevExpress.XtraEditors, each derived from the Windows Forms control that does the same work;
// DevExpress.LookAndFeel and DevExpress.XtraLayout.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.LookAndFeel;
using DevExpress.Utils;

namespace DevExpress.LookAndFeel
{
    public interface ISupportLookAndFeel
    {
        UserLookAndFeel LookAndFeel { get; }
        bool IgnoreChildren { get; }
    }

    /// <summary>Skin settings (the stand-in paints with the system look).</summary>
    public class UserLookAndFeel
    {
        public static UserLookAndFeel Default { get; } = new UserLookAndFeel(null);
        public UserLookAndFeel(object owner) { Owner = owner; }
        public object Owner { get; }
        public UserLookAndFeel ParentLookAndFeel { get; set; }
        public string SkinName { get; set; } = "";
        public bool UseDefaultLookAndFeel { get; set; } = true;
        public bool UseWindowsXPTheme { get; set; }
        public LookAndFeelStyle Style { get; set; }
        public string ActiveSkinName => string.IsNullOrEmpty(SkinName) ? (ParentLookAndFeel?.ActiveSkinName ?? "") : SkinName;
        public void SetSkinStyle(string skinName) { SkinName = skinName; StyleChanged?.Invoke(this, EventArgs.Empty); }
        public event EventHandler StyleChanged;
    }
    public enum LookAndFeelStyle { Flat, UltraFlat, Style3D, Office2003, Skin }
}

namespace DevExpress.XtraEditors
{
    /// <summary>A form (Windows Forms Form) with a LookAndFeel.</summary>
    public class XtraForm : Form, ISupportLookAndFeel
    {
        public XtraForm() { LookAndFeel = new UserLookAndFeel(this); }
        public UserLookAndFeel LookAndFeel { get; }
        bool ISupportLookAndFeel.IgnoreChildren => false;
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public bool AllowFormSkin { get; set; }
        public Image IconOptionsImage { get; set; }
    }

    public class XtraUserControl : UserControl, ISupportLookAndFeel
    {
        public XtraUserControl() { LookAndFeel = new UserLookAndFeel(this); }
        public UserLookAndFeel LookAndFeel { get; }
        bool ISupportLookAndFeel.IgnoreChildren => false;
        public AppearanceObject Appearance { get; } = new AppearanceObject();
    }

    /// <summary>Shared appearance of several editors.</summary>
    public class StyleController : Component
    {
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
        public XtraEditors.Controls.BorderStyles BorderStyle { get; set; }
    }

    public class ImageOptions
    {
        internal Action Changed;
        Image image; ImageLocation location;
        public Image Image { get => image; set { image = value; Changed?.Invoke(); } }
        public Utils.Svg.SvgImage SvgImage { get; set; }
        public Size SvgImageSize { get; set; }
        public ImageLocation Location { get => location; set { location = value; Changed?.Invoke(); } }
        public ImageList ImageList { get; set; }
        public int ImageIndex { get; set; } = -1;
    }

    /// <summary>A push button (Windows Forms Button) with DevExpress appearance settings.</summary>
    public class SimpleButton : Button
    {
        public SimpleButton()
        {
            ImageOptions.Changed = () => { Image = ImageOptions.Image; ImageAlign = ToContentAlignment(ImageOptions.Location); if (ImageOptions.Location == ImageLocation.MiddleLeft) TextImageRelation = TextImageRelation.ImageBeforeText; };
            Appearance.Changed += (s, e) => ApplyAppearance();
        }
        void ApplyAppearance()
        {
            if (Appearance.Options.UseBackColor && !Appearance.BackColor.IsEmpty) BackColor = Appearance.BackColor;
            if (Appearance.Options.UseForeColor && !Appearance.ForeColor.IsEmpty) ForeColor = Appearance.ForeColor;
            if (Appearance.HasFont) Font = Appearance.Font;
        }
        internal static ContentAlignment ToContentAlignment(ImageLocation l)
        {
            switch (l)
            {
                case ImageLocation.TopLeft: return ContentAlignment.TopLeft;
                case ImageLocation.TopCenter: return ContentAlignment.TopCenter;
                case ImageLocation.TopRight: return ContentAlignment.TopRight;
                case ImageLocation.MiddleLeft: return ContentAlignment.MiddleLeft;
                case ImageLocation.MiddleRight: return ContentAlignment.MiddleRight;
                case ImageLocation.BottomLeft: return ContentAlignment.BottomLeft;
                case ImageLocation.BottomCenter: return ContentAlignment.BottomCenter;
                case ImageLocation.BottomRight: return ContentAlignment.BottomRight;
                default: return ContentAlignment.MiddleCenter;
            }
        }
        public new AppearanceObject Appearance { get; } = new AppearanceObject();
        public ImageOptions ImageOptions { get; } = new ImageOptions();
        public ImageLocation ImageLocation { get => ImageOptions.Location; set => ImageOptions.Location = value; }
        /// <summary>
        /// StyleController is only stored here: its appearance and border style are never applied
        /// to the button, unlike DevExpress, where the controller's settings take over the button's
        /// own.
        /// </summary>
        public StyleController StyleController { get; set; }
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
        public bool AllowFocus { get => TabStop; set => TabStop = value; }
        public bool ShowFocus { get; set; } = true;
        public XtraEditors.Controls.BorderStyles ButtonStyle { get; set; }
        /// <summary>
        /// SuperTip and ToolTip are only stored and never shown in this stub, unlike DevExpress,
        /// which shows them when the pointer rests on the button.
        /// </summary>
        public SuperToolTip SuperTip { get; set; }
        public string ToolTip { get; set; } = "";
        public bool AutoWidthInLayoutControl { get; set; }
    }

    /// <summary>A button with a drop-down arrow that opens its DropDownControl (a pop-up menu).</summary>
    public class DropDownButton : SimpleButton
    {
        object dropDownControl;
        public object DropDownControl { get => dropDownControl; set => dropDownControl = value; }
        public DropDownArrowStyle DropDownArrowStyle { get; set; }
        public bool ShowArrowButton { get; set; } = true;
        public bool ActAsDropDown { get; set; }
        public event EventHandler ArrowButtonClick;
        public event EventHandler ShowDropDownControl;

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (DropDownArrowStyle == DropDownArrowStyle.Hide || dropDownControl == null) return;
            int x = Width - 14, y = Height / 2 - 2;
            e.Graphics.FillPolygon(SystemBrushes.ControlText, new[] { new Point(x, y), new Point(x + 7, y), new Point(x + 3, y + 4) });
        }

        protected override void OnClick(EventArgs e)
        {
            var p = PointToClient(MousePosition);
            bool onArrow = p.X >= Width - 18 && DropDownArrowStyle != DropDownArrowStyle.Hide;
            if ((ActAsDropDown || onArrow) && dropDownControl != null) { ArrowButtonClick?.Invoke(this, EventArgs.Empty); ShowDropDown(); return; }
            base.OnClick(e);
        }

        public void ShowDropDown()
        {
            ShowDropDownControl?.Invoke(this, EventArgs.Empty);
            var pt = new Point(0, Height);
            if (dropDownControl is Utils.Menu.DXPopupMenu dx) dx.ShowPopup(this, pt);
            else if (dropDownControl is XtraBars.PopupMenu pm) pm.ShowPopup(PointToScreen(pt));
            else if (dropDownControl is ContextMenuStrip cms) cms.Show(this, pt);
        }
        /// <summary>
        /// Only a ContextMenuStrip is closed; a DXPopupMenu or PopupMenu drop-down stays open,
        /// unlike DevExpress, where HideDropDown hides whatever drop-down is showing.
        /// </summary>
        public void HideDropDown() { if (dropDownControl is ContextMenuStrip cms) cms.Close(); }
    }

    public enum LabelAutoSizeMode { Default, None, Horizontal, Vertical }

    /// <summary>A label (Windows Forms Label) whose Appearance sets colour, font and alignment.</summary>
    public class LabelControl : Label
    {
        public LabelControl() { AutoSize = true; Appearance.Changed += (s, e) => ApplyAppearance(); }
        void ApplyAppearance()
        {
            if (Appearance.Options.UseBackColor && !Appearance.BackColor.IsEmpty) BackColor = Appearance.BackColor;
            if (Appearance.Options.UseForeColor && !Appearance.ForeColor.IsEmpty) ForeColor = Appearance.ForeColor;
            if (Appearance.HasFont) Font = Appearance.Font;
            switch (Appearance.TextOptions.HAlignment)
            {
                case HorzAlignment.Center: TextAlign = ContentAlignment.MiddleCenter; break;
                case HorzAlignment.Far: TextAlign = ContentAlignment.MiddleRight; break;
                case HorzAlignment.Near: TextAlign = ContentAlignment.MiddleLeft; break;
            }
        }
        public new AppearanceObject Appearance { get; } = new AppearanceObject();
        /// <summary>
        /// Vertical just turns AutoSize off, so text neither wraps nor grows the height, and the
        /// getter never gives Horizontal or Vertical back; in DevExpress, Vertical wraps the text
        /// at the set width and grows the label's height.
        /// </summary>
        public LabelAutoSizeMode AutoSizeMode { get => AutoSize ? LabelAutoSizeMode.Default : LabelAutoSizeMode.None; set => AutoSize = value != LabelAutoSizeMode.None && value != LabelAutoSizeMode.Vertical; }
        /// <summary>
        /// AllowHtmlString is only stored, so markup in Text shows as plain characters, unlike
        /// DevExpress, which formats the tags.
        /// </summary>
        public bool AllowHtmlString { get; set; }
        public XtraEditors.Controls.BorderStyles BorderStyle { get; set; }
        public StyleController StyleController { get; set; }
        public ImageOptions ImageOptions { get; } = new ImageOptions();
        public LabelControlAppearanceObject AppearanceHovered { get; } = new LabelControlAppearanceObject();
    }
    public class LabelControlAppearanceObject : AppearanceObject { }

    /// <summary>A panel (Windows Forms Panel) with DevExpress border and appearance settings.</summary>
    public class PanelControl : Panel, ISupportInitialize
    {
        public void BeginInit() => SuspendLayout();
        public void EndInit() => ResumeLayout();
        XtraEditors.Controls.BorderStyles border;
        public PanelControl() { base.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle; Appearance.Changed += (s, e) => { if (Appearance.Options.UseBackColor) BackColor = Appearance.BackColor; }; }
        public new XtraEditors.Controls.BorderStyles BorderStyle
        {
            get => border;
            set { border = value; base.BorderStyle = value == XtraEditors.Controls.BorderStyles.NoBorder ? System.Windows.Forms.BorderStyle.None : value == XtraEditors.Controls.BorderStyles.Style3D ? System.Windows.Forms.BorderStyle.Fixed3D : System.Windows.Forms.BorderStyle.FixedSingle; }
        }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
    }

    /// <summary>A captioned group box (Windows Forms GroupBox).</summary>
    public class GroupControl : GroupBox, ISupportInitialize
    {
        public void BeginInit() => SuspendLayout();
        public void EndInit() => ResumeLayout();
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public AppearanceObject AppearanceCaption { get; } = new AppearanceObject();
        /// <summary>
        /// ShowCaption is only stored and the GroupBox caption always stays, unlike DevExpress,
        /// which hides the caption when it is false.
        /// </summary>
        public bool ShowCaption { get; set; } = true;
        public UserLookAndFeel LookAndFeel { get; } = new UserLookAndFeel(null);
    }

    public enum SplitFixedPanel { None, Panel1, Panel2 }

    /// <summary>Two panels with a movable splitter (Windows Forms SplitContainer).</summary>
    public class SplitContainerControl : SplitContainer
    {
        public bool Horizontal { get => Orientation == Orientation.Vertical; set => Orientation = value ? Orientation.Vertical : Orientation.Horizontal; }
        public int SplitterPosition { get => SplitterDistance; set { if (value > 0) SplitterDistance = value; } }
        public SplitFixedPanel FixedPanel2 { get => FixedPanel == System.Windows.Forms.FixedPanel.Panel1 ? SplitFixedPanel.Panel1 : FixedPanel == System.Windows.Forms.FixedPanel.Panel2 ? SplitFixedPanel.Panel2 : SplitFixedPanel.None; set => FixedPanel = value == SplitFixedPanel.Panel1 ? System.Windows.Forms.FixedPanel.Panel1 : value == SplitFixedPanel.Panel2 ? System.Windows.Forms.FixedPanel.Panel2 : System.Windows.Forms.FixedPanel.None; }
        public bool Collapsed { get => Panel1Collapsed || Panel2Collapsed; set => Panel2Collapsed = value; }
    }

}

namespace DevExpress.XtraLayout
{
    public enum SizeConstraintsType { Default, SupportHorzAlignment, Custom }

    public class OptionsTableLayoutItem { public int ColumnIndex { get; set; } public int RowIndex { get; set; } public int ColumnSpan { get; set; } = 1; public int RowSpan { get; set; } = 1; }

    public class BaseLayoutItem : Component
    {
        public string Name { get; set; } = "";
        public string Text { get; set; } = "";
        public Point Location { get; set; }
        public Size Size { get; set; }
        public Size MaxSize { get; set; }
        public Size MinSize { get; set; }
        public bool TextVisible { get; set; } = true;
        public LayoutControlGroup Parent { get; internal set; }
        public OptionsTableLayoutItem OptionsTableLayoutItem { get; } = new OptionsTableLayoutItem();
    }

    /// <summary>Places one control in a layout control at Location/Size.</summary>
    public class LayoutControlItem : BaseLayoutItem
    {
        public LayoutControlItem() { }
        public LayoutControlItem(LayoutControl layout, Control control) { Control = control; layout?.AddItem(this); }
        public Control Control { get; set; }
        public SizeConstraintsType SizeConstraintsType { get; set; }
    }

    public class LayoutControlGroup : BaseLayoutItem
    {
        internal LayoutControl Owner;
        public List<BaseLayoutItem> Items { get; } = new List<BaseLayoutItem>();
        public bool GroupBordersVisible { get; set; } = true;
        public LayoutControlItem AddItem(LayoutControlItem item) { AddItem((BaseLayoutItem)item); return item; }
        public BaseLayoutItem AddItem(BaseLayoutItem item)
        {
            Items.Add(item);
            item.Parent = this;
            // No arranging is done here: a control lands only where the item's own Location and
            // Size put it, its Text is never drawn as a label, and items added to a group without
            // Owner, such as a nested group, never put their control on the panel. DevExpress
            // instead arranges items itself and shows their captions.
            if (item is LayoutControlItem ci && ci.Control != null && Owner != null)
            {
                if (!Owner.Controls.Contains(ci.Control)) Owner.Controls.Add(ci.Control);
                if (!ci.Location.IsEmpty) ci.Control.Location = ci.Location;
                if (!ci.Size.IsEmpty) ci.Control.Size = ci.Size;
            }
            return item;
        }
    }

    /// <summary>A panel whose controls are placed by layout items (each item sets its control's bounds).</summary>
    public class LayoutControl : Panel, ISupportInitialize
    {
        public LayoutControl() { Root = new LayoutControlGroup { Owner = this, Name = "Root" }; }
        public LayoutControlGroup Root { get; set; }
        public BaseLayoutItem AddItem(LayoutControlItem item) => Root.AddItem(item);
        public LayoutControlItem AddItem(string text, Control control) { var i = new LayoutControlItem { Text = text, Control = control }; Root.AddItem(i); return i; }
        public LayoutControlItem GetItemByControl(Control control) => Find(Root, control);
        static LayoutControlItem Find(LayoutControlGroup g, Control c)
        {
            foreach (var i in g.Items) { if (i is LayoutControlItem li && li.Control == c) return li; if (i is LayoutControlGroup sg) { var r = Find(sg, c); if (r != null) return r; } }
            return null;
        }
        public void BeginInit() => SuspendLayout();
        public void EndInit() => ResumeLayout();
        public void BeginUpdate() => SuspendLayout();
        public void EndUpdate() => ResumeLayout();
    }
}

