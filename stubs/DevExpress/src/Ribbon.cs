// Stand-in for the DevExpress library, written for this project: DevExpress.XtraBars.Ribbon. The
// ribbon shows one tab per page; each page is a ToolStrip with its groups' items (separated per
// group). The application button opens the backstage view items as a menu.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace DevExpress.XtraBars.Ribbon
{
    [Flags] public enum RibbonItemStyles { Default = 0, Large = 1, SmallWithText = 2, SmallWithoutText = 4, All = 7 }
    public enum RibbonQuickAccessToolbarLocation { Default, Above, Below, Hidden }
    public enum GroupLayoutOption { Default, OneRow, TwoRows, ThreeRows }

    public class RibbonPageGroup : BarLinksHolder
    {
        public RibbonPageGroup() { ToolbarContentButtonLink = new BarItemLink(new BarButtonItem(), this); }
        public RibbonPageGroup(string text) : this() { Text = text; }
        public string Name { get; set; } = "";
        /// <summary>
        /// Group captions are never drawn in this stub. Groups only add a separator between their
        /// items, whereas DevExpress shows the caption under each group.
        /// </summary>
        public string Text { get; set; } = "";
        public bool Visible { get; set; } = true;
        /// <summary>
        /// Stored but ignored here, whereas DevExpress draws a caption button in the group when
        /// this is true.
        /// </summary>
        public bool ShowCaptionButton { get; set; } = true;
        public bool AllowMinimize { get; set; } = true;
        public bool AllowTextClipping { get; set; } = true;
        public GroupLayoutOption ItemsLayout { get; set; }
        /// <summary>The link of the button that stands for the group when the ribbon is too narrow for its items.</summary>
        public BarItemLink ToolbarContentButtonLink { get; }
        public RibbonPage Page { get; internal set; }
    }

    public class RibbonPageGroupCollection : IEnumerable<RibbonPageGroup>, IEnumerable
    {
        readonly List<RibbonPageGroup> list = new List<RibbonPageGroup>();
        readonly RibbonPage page;
        internal RibbonPageGroupCollection(RibbonPage page) { this.page = page; }
        public int Count => list.Count;
        public RibbonPageGroup this[int index] => list[index];
        public RibbonPageGroup this[string name] => GetGroupByName(name);
        public RibbonPageGroup GetGroupByName(string name) => list.FirstOrDefault(g => g.Name == name);
        /// <summary>
        /// Group changes raise no event here, so groups added or removed after the ribbon is built
        /// appear only after the next Rebuild, unlike DevExpress, which updates the ribbon by
        /// itself.
        /// </summary>
        public int Add(RibbonPageGroup g) { g.Page = page; list.Add(g); return list.Count - 1; }
        public void AddRange(RibbonPageGroup[] groups) { foreach (var g in groups) Add(g); }
        public void Insert(int index, RibbonPageGroup g) { g.Page = page; list.Insert(index, g); }
        public void Remove(RibbonPageGroup g) => list.Remove(g);
        public IEnumerator<RibbonPageGroup> GetEnumerator() => list.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RibbonPage : Component
    {
        public RibbonPage() { Groups = new RibbonPageGroupCollection(this); }
        public RibbonPage(string text) : this() { Text = text; }
        public string Name { get; set; } = "";
        public string Text { get; set; } = "";
        public string KeyTip { get; set; } = "";
        public bool Visible { get; set; } = true;
        public object Tag { get; set; }
        public RibbonPageGroupCollection Groups { get; }
        public RibbonPageCategory Category { get; internal set; }
    }

    public class RibbonPageCollection : IEnumerable<RibbonPage>, IEnumerable
    {
        readonly List<RibbonPage> list = new List<RibbonPage>();
        readonly RibbonPageCategory category;
        internal event EventHandler Changed;
        internal RibbonPageCollection(RibbonPageCategory category) { this.category = category; }
        public int Count => list.Count;
        public RibbonPage this[int index] => list[index];
        public RibbonPage this[string text] => list.FirstOrDefault(p => p.Text == text);
        public RibbonPage GetPageByName(string name) => list.FirstOrDefault(p => p.Name == name);
        public RibbonPage GetPageByText(string text) => list.FirstOrDefault(p => p.Text == text);
        public int Add(RibbonPage p) { p.Category = category; list.Add(p); Changed?.Invoke(this, EventArgs.Empty); return list.Count - 1; }
        public void AddRange(RibbonPage[] pages) { foreach (var p in pages) Add(p); }
        public void Insert(int index, RibbonPage p) { p.Category = category; list.Insert(index, p); Changed?.Invoke(this, EventArgs.Empty); }
        public void Remove(RibbonPage p) { list.Remove(p); Changed?.Invoke(this, EventArgs.Empty); }
        public int IndexOf(RibbonPage p) => list.IndexOf(p);
        public IEnumerator<RibbonPage> GetEnumerator() => list.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class RibbonPageCategory : Component
    {
        public RibbonPageCategory() { Pages = new RibbonPageCollection(this); }
        public RibbonPageCategory(string text, Color color) : this() { Text = text; Color = color; }
        public string Name { get; set; } = "";
        public string Text { get; set; } = "";
        /// <summary>
        /// The color is stored but never used in this stub, whereas DevExpress tints the contextual
        /// category header with it.
        /// </summary>
        public Color Color { get; set; }
        /// <summary>
        /// Rebuild ignores this and shows the pages of every category, whereas in DevExpress a
        /// hidden category hides its pages.
        /// </summary>
        public bool Visible { get; set; } = true;
        public RibbonPageCollection Pages { get; }
    }

    public class RibbonPageCategoryCollection : IEnumerable<RibbonPageCategory>, IEnumerable
    {
        readonly List<RibbonPageCategory> list = new List<RibbonPageCategory>();
        public int Count => list.Count;
        public RibbonPageCategory this[int index] => list[index];
        public RibbonPageCategory this[string name] => list.FirstOrDefault(c => c.Name == name);
        public int Add(RibbonPageCategory c) { list.Add(c); return list.Count - 1; }
        public void Remove(RibbonPageCategory c) => list.Remove(c);
        public IEnumerator<RibbonPageCategory> GetEnumerator() => list.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Item links shown in the quick access toolbar or the page header.</summary>
    public class RibbonQuickToolbarItemLinkCollection : BarLinksHolder { }

    /// <summary>The ribbon: pages of command groups over a TabControl of ToolStrips, plus an application (File) menu.</summary>
    public class RibbonControl : Control, ISupportInitialize
    {
        readonly ToolStrip quickBar = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden };
        readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };
        int initCount;
        bool rebuildQueued;

        public RibbonControl()
        {
            Dock = DockStyle.Top;
            Height = 110;
            Controls.Add(tabs);
            Controls.Add(quickBar);
            Pages = new RibbonPageCollection(null);
            Pages.Changed += (s, e) => QueueRebuild();
            Items.Changed += (s, e) => QueueRebuild();
            Manager = new BarManager { Form = this };
            Manager.Items.Linked = LinkedItems;
        }

        /// <summary>The items linked on the pages (with the categories' pages), the toolbars and their drop-downs.</summary>
        IEnumerable<BarItem> LinkedItems()
        {
            var holders = new Stack<BarLinksHolder>(Pages.Concat(PageCategories.SelectMany(c => c.Pages)).SelectMany(p => p.Groups)
                .Concat(new BarLinksHolder[] { QuickToolbarItemLinks, PageHeaderItemLinks }));
            while (holders.Count > 0)
            {
                foreach (var l in holders.Pop().ItemLinks)
                {
                    yield return l.Item;
                    if (l.Item is BarLinkContainerItem container) holders.Push(container.ItemLinks);
                    if ((l.Item as BarButtonItem)?.DropDownControl is BarLinksHolder dropDown) holders.Push(dropDown);
                }
            }
        }

        public BarManagerItems Items => Manager?.Items ?? items;
        readonly BarManagerItems items = new BarManagerItems();
        public BarManager Manager { get; }
        public RibbonPageCollection Pages { get; }
        public RibbonPageCategoryCollection PageCategories { get; } = new RibbonPageCategoryCollection();
        public RibbonQuickToolbarItemLinkCollection QuickToolbarItemLinks { get; } = new RibbonQuickToolbarItemLinkCollection();
        public RibbonQuickToolbarItemLinkCollection PageHeaderItemLinks { get; } = new RibbonQuickToolbarItemLinkCollection();
        public object ApplicationButtonDropDownControl { get; set; }
        public string ApplicationButtonText { get; set; } = "File";
        /// <summary>
        /// Only Hidden has an effect here, by hiding the quick bar, and Above and Below both dock
        /// it at the top, whereas DevExpress places the toolbar above or below the ribbon.
        /// </summary>
        public RibbonQuickAccessToolbarLocation ToolbarLocation { get; set; }
        /// <summary>
        /// Stored and never read in this stub, whereas DevExpress shows key tips when Alt is
        /// pressed.
        /// </summary>
        public DevExpress.Utils.DefaultBoolean AllowKeyTips { get; set; } = true;
        public bool ShowApplicationButton { get; set; } = true;
        /// <summary>
        /// Stored only, whereas setting it in DevExpress collapses the ribbon to its tab headers.
        /// </summary>
        public bool Minimized { get; set; }
        /// <summary>
        /// Neither image list is used by this stub, unlike DevExpress, where items can take their
        /// images by index from them.
        /// </summary>
        public ImageList Images { get; set; }
        public ImageList LargeImages { get; set; }
        public RibbonPage SelectedPage
        {
            get => tabs.SelectedTab?.Tag as RibbonPage;
            set { foreach (TabPage t in tabs.TabPages) if (t.Tag == value) tabs.SelectedTab = t; }
        }
        public event EventHandler SelectedPageChanged { add => tabs.SelectedIndexChanged += value; remove => tabs.SelectedIndexChanged -= value; }
        public event ItemClickEventHandler ItemClick { add => Manager.ItemClick += value; remove => Manager.ItemClick -= value; }

        public void BeginInit() => initCount++;
        public void EndInit() { if (initCount > 0) initCount--; if (initCount == 0) Rebuild(); }
        public void ForceInitialize() => Rebuild();

        void QueueRebuild()
        {
            if (initCount > 0 || rebuildQueued) return;
            if (!IsHandleCreated) return;
            rebuildQueued = true;
            BeginInvoke((MethodInvoker)(() => { rebuildQueued = false; Rebuild(); }));
        }
        protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); Rebuild(); }

        /// <summary>Recreates the tabs and toolbars from the pages, groups and item links.</summary>
        public void Rebuild()
        {
            if (initCount > 0) return;
            var selected = SelectedPage;
            tabs.SuspendLayout();
            tabs.TabPages.Clear();
            var all = Pages.Concat(PageCategories.SelectMany(c => c.Pages)).Where(p => p.Visible);
            foreach (var page in all)
            {
                var tp = new TabPage(page.Text) { Tag = page, Name = page.Name };
                var strip = new ToolStrip { Dock = DockStyle.Fill, GripStyle = ToolStripGripStyle.Hidden, ImageScalingSize = new Size(24, 24) };
                foreach (var g in page.Groups.Where(g => g.Visible))
                {
                    if (strip.Items.Count > 0) strip.Items.Add(new ToolStripSeparator());
                    foreach (var l in g.ItemLinks)
                    {
                        if (!l.Visible) continue;
                        if (l.Item is BarLinkContainerItem container)
                            foreach (var cl in container.ItemLinks) { if (cl.Visible) strip.Items.Add(Hook(cl.Item.CreateToolStripItem(cl), cl)); }
                        else
                        {
                            if (l.BeginGroup && strip.Items.Count > 0) strip.Items.Add(new ToolStripSeparator());
                            strip.Items.Add(Hook(l.Item.CreateToolStripItem(l), l));
                        }
                    }
                }
                tp.Controls.Add(strip);
                tabs.TabPages.Add(tp);
            }
            if (selected != null) SelectedPage = selected;
            tabs.ResumeLayout();
            quickBar.Items.Clear();
            if (ShowApplicationButton && ApplicationButtonDropDownControl is BackstageViewControl bsv)
            {
                var file = new ToolStripDropDownButton(ApplicationButtonText) { ShowDropDownArrow = false };
                file.DropDownOpening += (s, e) => { file.DropDownItems.Clear(); bsv.Fill(file.DropDownItems, this); };
                file.DropDownItems.Add("...");
                quickBar.Items.Add(file);
            }
            QuickToolbarItemLinks.Fill(quickBar.Items);
            PageHeaderItemLinks.Fill(quickBar.Items);
            quickBar.Visible = quickBar.Items.Count > 0 && ToolbarLocation != RibbonQuickAccessToolbarLocation.Hidden;
        }

        ToolStripItem Hook(ToolStripItem ti, BarItemLink l)
        {
            EventHandler h = null;
            h = (s, e) =>
            {
                if (ti.IsDisposed || ti.Owner == null) { l.Item.StateChanged -= h; return; }
                ti.Enabled = l.Item.Enabled; ti.Visible = l.Visible; ti.Text = l.Item.Caption;
                if (ti is ToolStripButton b) b.Checked = (l.Item as BarButtonItem)?.Down ?? (l.Item as BarCheckItem)?.Checked ?? false;
            };
            l.Item.StateChanged += h;
            return ti;
        }

        public void ShowApplicationButtonContentControl() { (ApplicationButtonDropDownControl as BackstageViewControl)?.ShowView(this); }
        public void HideApplicationButtonContentControl() { (ApplicationButtonDropDownControl as BackstageViewControl)?.HideView(); }
        public void Refresh(bool rebuild) { if (rebuild) Rebuild(); else Refresh(); }
    }

    public delegate void BackstageViewItemEventHandler(object sender, BackstageViewItemEventArgs e);
    public class BackstageViewItemEventArgs : EventArgs
    {
        public BackstageViewItemEventArgs(BackstageViewItemBase item) { Item = item; }
        public BackstageViewItemBase Item { get; }
    }

    public class BackstageViewItemBase : Component
    {
        public string Name { get; set; } = "";
        public string Caption { get; set; } = "";
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public object Tag { get; set; }
        public BackstageViewControl Control { get; internal set; }
        internal virtual ToolStripItem CreateMenuItem(RibbonControl ribbon) => null;
    }

    public class BackstageViewItem : BackstageViewItemBase
    {
        public BarItemImageOptions ImageOptions { get; } = new BarItemImageOptions();
        public Image Glyph { get => ImageOptions.Image; set => ImageOptions.Image = value; }
        public string SuperTip { get; set; }
    }

    public class BackstageViewItemSeparator : BackstageViewItemBase
    {
        internal override ToolStripItem CreateMenuItem(RibbonControl ribbon) => new ToolStripSeparator();
    }

    public class BackstageViewButtonItem : BackstageViewItem
    {
        public event BackstageViewItemEventHandler ItemPressed;
        public void PerformClick() { if (Enabled) ItemPressed?.Invoke(this, new BackstageViewItemEventArgs(this)); }
        internal override ToolStripItem CreateMenuItem(RibbonControl ribbon)
        {
            var mi = new ToolStripMenuItem(Caption, ImageOptions.GetImage()) { Enabled = Enabled, Visible = Visible, Tag = this };
            mi.Click += (s, e) => PerformClick();
            return mi;
        }
    }

    /// <summary>A backstage page: its ContentControl is shown in a window when the item is chosen.</summary>
    public class BackstageViewTabItem : BackstageViewItem
    {
        public BackstageViewClientControl ContentControl { get; set; }
        public bool Selected { get; set; }
        public event BackstageViewItemEventHandler SelectedChanged;
        internal override ToolStripItem CreateMenuItem(RibbonControl ribbon)
        {
            var mi = new ToolStripMenuItem(Caption, ImageOptions.GetImage()) { Enabled = Enabled, Visible = Visible, Tag = this };
            mi.Click += (s, e) => { if (Control != null) Control.SelectedTab = this; Control?.ShowView(ribbon); };
            return mi;
        }
        internal void RaiseSelectedChanged() => SelectedChanged?.Invoke(this, new BackstageViewItemEventArgs(this));
    }

    public class BackstageViewClientControl : Panel
    {
        public BackstageViewClientControl() { Dock = DockStyle.Fill; }
    }

    public class BackstageViewItemCollection : IEnumerable<BackstageViewItemBase>, IEnumerable
    {
        readonly List<BackstageViewItemBase> list = new List<BackstageViewItemBase>();
        readonly BackstageViewControl owner;
        internal BackstageViewItemCollection(BackstageViewControl owner) { this.owner = owner; }
        public int Count => list.Count;
        public BackstageViewItemBase this[int index] => list[index];
        public int Add(BackstageViewItemBase item) { item.Control = owner; list.Add(item); return list.Count - 1; }
        public void AddRange(BackstageViewItemBase[] items) { foreach (var i in items) Add(i); }
        public void Insert(int index, BackstageViewItemBase item) { item.Control = owner; list.Insert(index, item); }
        public void Remove(BackstageViewItemBase item) => list.Remove(item);
        public void Clear() => list.Clear();
        public IEnumerator<BackstageViewItemBase> GetEnumerator() => list.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The File (application button) view: buttons and tab pages.</summary>
    public class BackstageViewControl : Control, ISupportInitialize
    {
        Form window;
        BackstageViewTabItem selectedTab;
        public BackstageViewControl() { Items = new BackstageViewItemCollection(this); Visible = false; }
        public BackstageViewItemCollection Items { get; }
        public RibbonControl Ribbon { get; set; }
        public object OwnerControl { get; set; }
        public BackstageViewTabItem SelectedTab
        {
            get => selectedTab;
            set { if (selectedTab == value) return; if (selectedTab != null) selectedTab.Selected = false; selectedTab = value; if (value != null) { value.Selected = true; value.RaiseSelectedChanged(); } SelectedTabChanged?.Invoke(this, new BackstageViewItemEventArgs(value)); }
        }
        public int SelectedTabIndex { get => Items.OfType<BackstageViewTabItem>().ToList().IndexOf(selectedTab); set => SelectedTab = Items.OfType<BackstageViewTabItem>().ElementAtOrDefault(value); }
        public event BackstageViewItemEventHandler SelectedTabChanged;
        public event EventHandler Shown;
        public event EventHandler Hidden;
        public void BeginInit() { }
        public void EndInit() { }

        internal void Fill(ToolStripItemCollection target, RibbonControl ribbon)
        {
            foreach (var i in Items) { if (!i.Visible) continue; var mi = i.CreateMenuItem(ribbon); if (mi != null) target.Add(mi); }
        }

        /// <summary>Shows the selected tab's content in a window (a tool window over the ribbon's form).</summary>
        internal void ShowView(RibbonControl ribbon)
        {
            if (selectedTab == null) selectedTab = Items.OfType<BackstageViewTabItem>().FirstOrDefault();
            var content = selectedTab?.ContentControl;
            if (content == null) return;
            if (window == null || window.IsDisposed)
            {
                // Unlike DevExpress, which fills the form with the backstage view, this stub shows
                // the content in a separate 800 by 560 window owned by the ribbon's form.
                window = new Form { Text = selectedTab.Caption, Size = new Size(800, 560), StartPosition = FormStartPosition.CenterParent, ShowInTaskbar = false };
                window.FormClosing += (s, e) => { if (e.CloseReason == CloseReason.UserClosing) { e.Cancel = true; HideView(); } };
            }
            window.Controls.Clear();
            window.Text = selectedTab.Caption;
            content.Dock = DockStyle.Fill;
            window.Controls.Add(content);
            var owner = ribbon?.FindForm();
            if (!window.Visible) { if (owner != null) window.Show(owner); else window.Show(); }
            Shown?.Invoke(this, EventArgs.Empty);
        }
        internal void HideView() { if (window != null && window.Visible) { window.Hide(); Hidden?.Invoke(this, EventArgs.Empty); } }
        public void Close() => HideView();
    }

}
