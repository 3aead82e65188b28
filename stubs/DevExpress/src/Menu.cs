// Stand-in for the DevExpress library, written for this project: DevExpress.Utils.Menu pop-up menus,
// shown as a Windows Forms ContextMenuStrip.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils.Menu
{
    public class DXMenuItem
    {
        public DXMenuItem() { }
        public DXMenuItem(string caption) { Caption = caption; }
        public DXMenuItem(string caption, EventHandler click) { Caption = caption; Click += click; }
        public string Caption { get; set; } = "";
        public object Tag { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public bool BeginGroup { get; set; }
        public Image Image { get; set; }
        public event EventHandler Click;
        internal void RaiseClick() => Click?.Invoke(this, EventArgs.Empty);

        internal virtual ToolStripItem CreateToolStripItem(DXPopupMenu root)
        {
            var t = new ToolStripMenuItem(Caption, Image) { Enabled = Enabled, Visible = Visible, Tag = this };
            t.Click += (s, e) => { RaiseClick(); root.RaiseItemClick(this); };
            return t;
        }
    }

    public class DXMenuCheckItem : DXMenuItem
    {
        public DXMenuCheckItem() { }
        public DXMenuCheckItem(string caption) : base(caption) { }
        public DXMenuCheckItem(string caption, bool isChecked) : base(caption) { Checked = isChecked; }
        public bool Checked { get; set; }
        public event EventHandler CheckedChanged;
        internal override ToolStripItem CreateToolStripItem(DXPopupMenu root)
        {
            var t = new ToolStripMenuItem(Caption, Image) { Enabled = Enabled, Visible = Visible, Tag = this, Checked = Checked };
            t.Click += (s, e) => { Checked = !Checked; CheckedChanged?.Invoke(this, EventArgs.Empty); RaiseClick(); root.RaiseItemClick(this); };
            return t;
        }
    }

    public class DXSubMenuItem : DXMenuItem
    {
        public DXSubMenuItem() { }
        public DXSubMenuItem(string caption) : base(caption) { }
        public DXMenuItemCollection Items { get; } = new DXMenuItemCollection();
        public event EventHandler BeforePopup;
        internal void RaiseBeforePopup() => BeforePopup?.Invoke(this, EventArgs.Empty);
        /// <summary>
        /// A submenu's BeforePopup is never raised in this stub, and its items are already built
        /// when the root menu opens, whereas DevExpress raises it just before the submenu itself
        /// opens.
        /// </summary>
        internal override ToolStripItem CreateToolStripItem(DXPopupMenu root)
        {
            var t = new ToolStripMenuItem(Caption, Image) { Enabled = Enabled, Visible = Visible, Tag = this };
            DXPopupMenu.Fill(t.DropDownItems, Items, root);
            return t;
        }
    }

    /// <summary>A pop-up menu; ShowPopup shows it as a ContextMenuStrip.</summary>
    public class DXPopupMenu : DXSubMenuItem
    {
        public DXPopupMenu() { }
        public DXPopupMenu(EventHandler beforePopup) { BeforePopup += beforePopup; }
        public event EventHandler<DXMenuItemEventArgs> ItemClick;
        public event EventHandler CloseUp;
        internal void RaiseItemClick(DXMenuItem item) => ItemClick?.Invoke(this, new DXMenuItemEventArgs(item));

        internal static void Fill(ToolStripItemCollection target, DXMenuItemCollection items, DXPopupMenu root)
        {
            foreach (DXMenuItem i in items)
            {
                if (i.BeginGroup && target.Count > 0) target.Add(new ToolStripSeparator());
                target.Add(i.CreateToolStripItem(root));
            }
        }

        internal ContextMenuStrip CreateStrip()
        {
            RaiseBeforePopup();
            var strip = new ContextMenuStrip();
            Fill(strip.Items, Items, this);
            strip.Closed += (s, e) => { CloseUp?.Invoke(this, EventArgs.Empty); strip.BeginInvoke((MethodInvoker)strip.Dispose); };
            return strip;
        }

        public void ShowPopup(Control control, Point pt) { if (Items.Count > 0 || true) CreateStrip().Show(control, pt); }
    }

    public class DXMenuItemCollection : CollectionBase
    {
        public DXMenuItem this[int index] => (DXMenuItem)List[index];
        public int Add(DXMenuItem item) => List.Add(item);
        public void Insert(int index, DXMenuItem item) => List.Insert(index, item);
        public void Remove(DXMenuItem item) => List.Remove(item);
        public int IndexOf(DXMenuItem item) => List.IndexOf(item);
    }

    public class DXMenuItemEventArgs : EventArgs
    {
        public DXMenuItemEventArgs(DXMenuItem item) { Item = item; }
        public DXMenuItem Item { get; }
    }
}

namespace DevExpress.Export
{
    public enum PasteMode { Default, None, Append, Update }
}
