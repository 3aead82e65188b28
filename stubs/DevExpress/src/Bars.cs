// Stand-in for the DevExpress library, written for this project: DevExpress.XtraBars — bar items
// (commands), links, pop-up menus and the bar manager. Items are shown as Windows Forms ToolStrip
// items by the RibbonControl (Ribbon.cs) and PopupMenu.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraBars
{
    public enum BarItemVisibility { Always, Never, OnlyInCustomizing, OnlyInRuntime }
    public enum BarButtonStyle { Default, Check, DropDown, CheckDropDown }
    public enum CheckBoxVisibility { None, BeforeText, AfterText }
    public enum BarItemPaintStyle { Standard, Caption, CaptionInMenu, CaptionGlyph }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);
    public class ItemClickEventArgs : EventArgs
    {
        public ItemClickEventArgs(BarItem item, BarItemLink link) { Item = item; Link = link; }
        public BarItem Item { get; }
        public BarItemLink Link { get; }
    }

    public class BarItemImageOptions
    {
        public Image Image { get; set; }
        public Image LargeImage { get; set; }
        public Utils.Svg.SvgImage SvgImage { get; set; }
        public Size SvgImageSize { get; set; }
        /// <summary>
        /// In this stub the indexes are only stored, and GetImage never uses them. In DevExpress,
        /// the image is taken at that index from the manager's Images or LargeImages list.
        /// </summary>
        public int ImageIndex { get; set; } = -1;
        public int LargeImageIndex { get; set; } = -1;
        public Image GetImage() => Image ?? LargeImage ?? SvgImage?.Image;
    }

    /// <summary>A command: caption, image, enabled/visible state and ItemClick.</summary>
    public class BarItem : Component
    {
        string caption = ""; bool enabled = true; BarItemVisibility visibility;
        internal readonly List<BarItemLink> links = new List<BarItemLink>();
        public string Name { get; set; } = "";
        public string Caption { get => caption; set { caption = value ?? ""; Changed(); } }
        public bool Enabled { get => enabled; set { enabled = value; Changed(); } }
        public BarItemVisibility Visibility { get => visibility; set { visibility = value; Changed(); } }
        public object Tag { get; set; }
        public string Hint { get; set; } = "";
        public SuperToolTip SuperTip { get; set; }
        public BarItemImageOptions ImageOptions { get; } = new BarItemImageOptions();
        public Image Glyph { get => ImageOptions.Image; set => ImageOptions.Image = value; }
        public Image LargeGlyph { get => ImageOptions.LargeImage; set => ImageOptions.LargeImage = value; }
        public int ImageIndex { get => ImageOptions.ImageIndex; set => ImageOptions.ImageIndex = value; }
        public Ribbon.RibbonItemStyles RibbonStyle { get; set; } = Ribbon.RibbonItemStyles.All;
        public BarItemPaintStyle PaintStyle { get; set; }
        public string AccessibleName { get; set; } = "";
        public string AccessibleDescription { get; set; } = "";
        public BarManager Manager { get; set; }
        public int Id { get; set; }
        public BarItemLinkReadOnlyCollection Links => new BarItemLinkReadOnlyCollection(links);
        public bool IsVisible => visibility == BarItemVisibility.Always || visibility == BarItemVisibility.OnlyInRuntime;

        public event ItemClickEventHandler ItemClick;
        public event ItemClickEventHandler ItemPress;
        internal event EventHandler StateChanged;
        protected void Changed() => StateChanged?.Invoke(this, EventArgs.Empty);

        public void PerformClick() => PerformClick(links.FirstOrDefault());
        public virtual void PerformClick(BarItemLink link)
        {
            if (!enabled) return;
            OnClick(link);
            var e = new ItemClickEventArgs(this, link);
            ItemPress?.Invoke(this, e);
            ItemClick?.Invoke(this, e);
            Manager?.RaiseItemClick(e);
        }
        protected virtual void OnClick(BarItemLink link) { }

        /// <summary>Makes the ToolStrip item that shows this command.</summary>
        internal virtual ToolStripItem CreateToolStripItem(BarItemLink link)
        {
            var b = new ToolStripButton(caption, ImageOptions.GetImage()) { Enabled = enabled, ToolTipText = Hint, Tag = link, DisplayStyle = ToolStripItemDisplayStyle.ImageAndText };
            b.Click += (s, e) => PerformClick(link);
            return b;
        }
    }

    public class BarButtonItem : BarItem
    {
        BarButtonStyle buttonStyle; bool down;
        public BarButtonItem() { }
        public BarButtonItem(BarManager manager, string caption) { Manager = manager; Caption = caption; manager?.Items.Add(this); }
        public BarButtonStyle ButtonStyle { get => buttonStyle; set { buttonStyle = value; Changed(); } }
        public bool Down { get => down; set { if (down == value) return; down = value; Changed(); DownChanged?.Invoke(this, new ItemClickEventArgs(this, null)); } }
        public object DropDownControl { get; set; }
        public bool ActAsDropDown { get; set; }
        /// <summary>
        /// DropDownEnabled is only stored here; in DevExpress, setting it to false stops the
        /// drop-down from opening.
        /// </summary>
        public bool DropDownEnabled { get; set; } = true;
        public bool AllowAllUp { get; set; }
        /// <summary>
        /// In this stub GroupIndex and AllowAllUp are only stored, and each check button toggles
        /// Down on its own. In DevExpress, check buttons that share a nonzero GroupIndex act as a
        /// radio group, and AllowAllUp decides whether the pressed one can be released.
        /// </summary>
        public int GroupIndex { get; set; }
        public event ItemClickEventHandler DownChanged;
        protected override void OnClick(BarItemLink link) { if (buttonStyle == BarButtonStyle.Check || buttonStyle == BarButtonStyle.CheckDropDown) Down = !Down; }

        internal override ToolStripItem CreateToolStripItem(BarItemLink link)
        {
            // Only a PopupMenu is shown as a drop-down here; any other DropDownControl falls back
            // to a plain button. DevExpress can also drop down a PopupControlContainer.
            if (DropDownControl is PopupMenu pm && (ButtonStyle == BarButtonStyle.DropDown || ActAsDropDown))
            {
                var split = ActAsDropDown ? (ToolStripDropDownItem)new ToolStripDropDownButton(Caption, ImageOptions.GetImage()) : new ToolStripSplitButton(Caption, ImageOptions.GetImage());
                split.Enabled = Enabled; split.Tag = link; split.ToolTipText = Hint;
                split.DropDownOpening += (s, e) => { split.DropDownItems.Clear(); pm.Fill(split.DropDownItems); };
                split.DropDownItems.Add(new ToolStripMenuItem("..."));
                if (split is ToolStripSplitButton sb) sb.ButtonClick += (s, e) => PerformClick(link);
                return split;
            }
            var b = (ToolStripButton)base.CreateToolStripItem(link);
            b.Checked = down;
            return b;
        }
    }

    public class BarCheckItem : BarItem
    {
        bool isChecked;
        public bool Checked { get => isChecked; set { if (isChecked == value) return; isChecked = value; Changed(); CheckedChanged?.Invoke(this, new ItemClickEventArgs(this, null)); } }
        public CheckBoxVisibility CheckBoxVisibility { get; set; }
        public event ItemClickEventHandler CheckedChanged;
        protected override void OnClick(BarItemLink link) => Checked = !Checked;
        internal override ToolStripItem CreateToolStripItem(BarItemLink link) { var b = (ToolStripButton)base.CreateToolStripItem(link); b.Checked = isChecked; return b; }
    }

    public class BarToggleSwitchItem : BarCheckItem { }

    public class BarStaticItem : BarItem
    {
        internal override ToolStripItem CreateToolStripItem(BarItemLink link) => new ToolStripLabel(Caption, ImageOptions.GetImage()) { Tag = link, Enabled = Enabled };
    }

    /// <summary>A bar item holding an editor (its Edit repository item) with an EditValue.</summary>
    public class BarEditItem : BarItem
    {
        object editValue;
        public RepositoryItem Edit { get; set; }
        public int EditWidth { get; set; } = 100;
        public int EditHeight { get; set; }
        public object EditValue { get => editValue; set { if (Equals(editValue, value)) return; editValue = value; Changed(); EditValueChanged?.Invoke(this, EventArgs.Empty); } }
        public event EventHandler EditValueChanged;
        public event EventHandler ShownEditor;
        public event EventHandler HiddenEditor;

        internal override ToolStripItem CreateToolStripItem(BarItemLink link)
        {
            XtraEditors.BaseEdit editor = Edit != null ? Edit.CreateEditor() : new XtraEditors.TextEdit();
            // The value is set before the editor takes on the item's handlers: showing it is no change.
            editor.EditValue = editValue;
            if (Edit != null) editor.Properties.Assign(Edit);
            editor.Width = EditWidth;
            editor.EditValueChanged += (s, e) => EditValue = editor.EditValue;
            editor.Enter += (s, e) => ShownEditor?.Invoke(this, EventArgs.Empty);
            editor.Leave += (s, e) => HiddenEditor?.Invoke(this, EventArgs.Empty);
            var panel = new FlowLayoutPanel { AutoSize = true, WrapContents = false, BackColor = Color.Transparent, Margin = Padding.Empty };
            if (Caption.Length > 0) panel.Controls.Add(new Label { Text = Caption, AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(0, 5, 2, 0) });
            panel.Controls.Add(editor);
            return new ToolStripControlHost(panel) { Tag = link, Enabled = Enabled };
        }
    }

    /// <summary>An item that shows the links it holds (a group of buttons).</summary>
    public class BarLinkContainerItem : BarItem
    {
        public BarItemLinkCollection ItemLinks { get; }
        public BarLinkContainerItem() { ItemLinks = new BarItemLinkCollection(this); }
        public BarItemLink AddItem(BarItem item) => ItemLinks.Add(item);
        public void AddItems(BarItem[] items) { foreach (var i in items) AddItem(i); }
    }

    public class BarButtonGroup : BarLinkContainerItem { }

    /// <summary>One appearance of an item in a bar, page group or menu.</summary>
    public class BarItemLink
    {
        bool visible = true;
        internal BarItemLink(BarItem item, object holder) { Item = item; Holder = holder; }
        public BarItem Item { get; }
        public object Holder { get; }
        public bool BeginGroup { get; set; }
        public bool Visible { get => visible && Item.IsVisible; set => visible = value; }
        public bool Enabled => Item.Enabled;
        public string Caption { get => Item.Caption; set => Item.Caption = value; }
        public object Data { get; set; }
        public int Width { get; set; }
        public BarItemImageOptions ImageOptions => Item.ImageOptions;
        internal bool OwnVisible => visible;
    }

    /// <summary>The links of a holder; it is itself a holder (its ItemLinks is itself), as callers treat it as one.</summary>
    public class BarItemLinkCollection : BarLinksHolder, IEnumerable<BarItemLink>, IEnumerable
    {
        readonly List<BarItemLink> links = new List<BarItemLink>();
        readonly object holder;
        internal event EventHandler Changed;
        internal BarItemLinkCollection(object holder) { this.holder = holder; }
        public override BarItemLinkCollection ItemLinks => this;
        public int Count => links.Count;
        public BarItemLink this[int index] => links[index];
        public BarItemLink Add(BarItem item) { var l = new BarItemLink(item, holder); item.links.Add(l); links.Add(l); Changed?.Invoke(this, EventArgs.Empty); return l; }
        public BarItemLink Add(BarItem item, bool beginGroup) { var l = Add(item); l.BeginGroup = beginGroup; return l; }
        public BarItemLink Insert(int index, BarItem item) { var l = new BarItemLink(item, holder); item.links.Add(l); links.Insert(index, l); Changed?.Invoke(this, EventArgs.Empty); return l; }
        public void AddRange(BarItem[] items) { foreach (var i in items) Add(i); }
        public void RemoveAt(int index) => Remove(links[index]);
        public void Remove(BarItemLink link) { if (links.Remove(link)) { link.Item.links.Remove(link); Changed?.Invoke(this, EventArgs.Empty); } }
        public void Remove(BarItem item) { foreach (var l in links.Where(l => l.Item == item).ToList()) Remove(l); }
        public void Clear() { foreach (var l in links.ToList()) Remove(l); }
        public bool Contains(BarItem item) => links.Any(l => l.Item == item);
        public IEnumerator<BarItemLink> GetEnumerator() => links.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class BarItemLinkReadOnlyCollection : ReadOnlyCollectionBase, IEnumerable<BarItemLink>
    {
        internal BarItemLinkReadOnlyCollection(IEnumerable<BarItemLink> links) { foreach (var l in links) InnerList.Add(l); }
        public BarItemLink this[int index] => (BarItemLink)InnerList[index];
        public new IEnumerator<BarItemLink> GetEnumerator() { foreach (BarItemLink l in InnerList) yield return l; }
        IEnumerator<BarItemLink> IEnumerable<BarItemLink>.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Something that holds item links (page group, pop-up menu, quick access toolbar).</summary>
    public class BarLinksHolder : Component
    {
        BarItemLinkCollection itemLinks;
        public virtual BarItemLinkCollection ItemLinks => itemLinks ?? (itemLinks = new BarItemLinkCollection(this));
        public BarItemLink AddItem(BarItem item) => ItemLinks.Add(item);
        public void AddItems(BarItem[] items) { foreach (var i in items) ItemLinks.Add(i); }

        /// <summary>Adds the visible links as ToolStrip items.</summary>
        internal void Fill(ToolStripItemCollection target)
        {
            foreach (var l in ItemLinks)
            {
                if (!l.Visible) continue;
                if (l.BeginGroup && target.Count > 0) target.Add(new ToolStripSeparator());
                var ti = l.Item.CreateToolStripItem(l);
                if (ti is ToolStripButton b) { var mi = new ToolStripMenuItem(b.Text, b.Image) { Enabled = b.Enabled, Checked = b.Checked, Tag = l }; mi.Click += (s, e) => l.Item.PerformClick(l); target.Add(mi); }
                else target.Add(ti);
            }
        }
    }

    /// <summary>A pop-up menu of bar items, shown as a ContextMenuStrip.</summary>
    public class PopupMenu : BarLinksHolder
    {
        public PopupMenu() { }
        public PopupMenu(BarManager manager) { Manager = manager; }
        public PopupMenu(IContainer container) { container?.Add(this); }
        public BarManager Manager { get; set; }
        public Ribbon.RibbonControl Ribbon { get; set; }
        public bool Visible { get; private set; }
        public event CancelEventHandler BeforePopup;
        public event EventHandler CloseUp;

        public void ShowPopup(Point screenPoint)
        {
            var e = new CancelEventArgs();
            BeforePopup?.Invoke(this, e);
            if (e.Cancel) return;
            var strip = new ContextMenuStrip();
            Fill(strip.Items);
            strip.Closed += (s, a) => { Visible = false; CloseUp?.Invoke(this, EventArgs.Empty); };
            Visible = true;
            strip.Show(screenPoint);
        }
        /// <summary>
        /// The manager argument is ignored in this stub, whereas DevExpress shows the menu through
        /// that manager.
        /// </summary>
        public void ShowPopup(BarManager manager, Point screenPoint) => ShowPopup(screenPoint);
        /// <summary>
        /// This stub keeps no reference to the ContextMenuStrip, so HidePopup does nothing. In
        /// DevExpress it closes the open menu.
        /// </summary>
        public void HidePopup() { }
    }

    /// <summary>Owns the bar items of a form.</summary>
    public class BarManager : Component, ISupportInitialize
    {
        public BarManager() { }
        public BarManager(IContainer container) { container?.Add(this); }
        public Control Form { get; set; }
        public BarManagerItems Items { get; } = new BarManagerItems();
        public ImageList Images { get; set; }
        public ImageList LargeImages { get; set; }
        /// <summary>
        /// AllowCustomization and UseAltKeyForMenu are only stored in this stub; in DevExpress they
        /// turn on runtime customization and Alt-key menu access.
        /// </summary>
        public bool AllowCustomization { get; set; }
        /// <summary>Whether pressing Alt alone moves the focus to the menu (key tips).</summary>
        public bool UseAltKeyForMenu { get; set; }
        public event ItemClickEventHandler ItemClick;
        internal void RaiseItemClick(ItemClickEventArgs e) => ItemClick?.Invoke(this, e);
        /// <summary>
        /// These do nothing in this stub, so each change takes effect at once. In DevExpress,
        /// layout updates wait until EndInit or EndUpdate.
        /// </summary>
        public void BeginInit() { }
        public void EndInit() { }
        public void BeginUpdate() { }
        public void EndUpdate() { }
    }

    /// <summary>
    /// The items of a bar manager or ribbon, found by name: those added to it and those whose links
    /// are on its owner (a ribbon's pages and toolbars), which DevExpress adds to the items when the
    /// link is made.
    /// </summary>
    public class BarManagerItems : IEnumerable<BarItem>, IEnumerable
    {
        readonly List<BarItem> items = new List<BarItem>();
        internal event EventHandler Changed;
        internal Func<IEnumerable<BarItem>> Linked { get; set; }
        List<BarItem> All => (Linked == null ? items : items.Union(Linked())).ToList();
        public int Count => All.Count;
        public BarItem this[int index] => All[index];
        public BarItem this[string name] => All.FirstOrDefault(i => i.Name == name);
        public int Add(BarItem item) { if (!items.Contains(item)) { item.Id = items.Count; items.Add(item); Changed?.Invoke(this, EventArgs.Empty); } return items.IndexOf(item); }
        public void AddRange(BarItem[] list) { foreach (var i in list) Add(i); }
        public void Remove(BarItem item) { if (items.Remove(item)) { foreach (var l in item.Links.ToList()) (l.Holder as BarLinksHolder)?.ItemLinks.Remove(l); Changed?.Invoke(this, EventArgs.Empty); } }
        public bool Contains(BarItem item) => All.Contains(item);
        public IEnumerator<BarItem> GetEnumerator() => All.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
