// Stand-in for the DevExpress library, written for this project: DevExpress.XtraBars.Docking. A dock
// panel is a Windows Forms Panel docked to a side of its form (or shown in a floating window); the
// dock manager holds the panels and raises their events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;

namespace DevExpress.XtraBars.Docking
{
    /// <summary>
    /// Docking stub over plain Windows Forms: each DockPanel is a Panel with a title label whose
    /// DockingStyle maps to the control's Dock, MakeFloat moves it into its own FloatForm and
    /// Restore puts it back on the manager's form. The DockManager keeps the panel lists and the
    /// active panel and raises the panels' events.
    /// </summary>
    public enum DockVisibility { Visible, Hidden, AutoHide }
    public enum DockingStyle { Float, Top, Bottom, Left, Right, Fill }
    public enum DockPanelState { Regular, Docking, Floating, Sizing, Tabbed }

    public delegate void ActivePanelChangedEventHandler(object sender, ActivePanelChangedEventArgs e);
    public class ActivePanelChangedEventArgs : DockPanelEventArgs { public ActivePanelChangedEventArgs(DockPanel panel, DockPanel oldPanel) : base(panel) { OldPanel = oldPanel; } public DockPanel OldPanel { get; } }
    public delegate void VisibilityChangedEventHandler(object sender, VisibilityChangedEventArgs e);
    public class VisibilityChangedEventArgs : DockPanelEventArgs { public VisibilityChangedEventArgs(DockPanel panel, DockVisibility visibility, DockVisibility old) : base(panel) { Visibility = visibility; OldVisibility = old; } public DockVisibility Visibility { get; } public DockVisibility OldVisibility { get; } }
    public delegate void EndDockingEventHandler(object sender, EndDockingEventArgs e);
    public class EndDockingEventArgs : DockPanelEventArgs { public EndDockingEventArgs(DockPanel panel, bool canceled) : base(panel) { Canceled = canceled; } public bool Canceled { get; } }
    public delegate void DockPanelEventHandler(object sender, DockPanelEventArgs e);
    public class DockPanelEventArgs : EventArgs { public DockPanelEventArgs(DockPanel panel) { Panel = panel; } public DockPanel Panel { get; } }
    public delegate void DockPanelCancelEventHandler(object sender, DockPanelCancelEventArgs e);
    public class DockPanelCancelEventArgs : DockPanelEventArgs { public DockPanelCancelEventArgs(DockPanel panel) : base(panel) { } public bool Cancel { get; set; } }

    /// <summary>The client area of a dock panel (holds the panel's controls).</summary>
    public class ControlContainer : Panel { public ControlContainer() { Dock = DockStyle.Fill; } }

    /// <summary>The window of a floating panel.</summary>
    public class FloatForm : Form
    {
        public FloatForm() { FormBorderStyle = FormBorderStyle.SizableToolWindow; ShowInTaskbar = false; }
        public DockPanel Panel { get; internal set; }
    }

    public class DockPanelOptions { public bool ShowCloseButton { get; set; } = true; public bool AllowFloating { get; set; } = true; public bool ShowAutoHideButton { get; set; } = true; public bool ShowMaximizeButton { get; set; } = true; public bool AllowDockFill { get; set; } = true; public bool FloatOnDblClick { get; set; } = true; }

    /// <summary>A titled panel docked to a side of the form.</summary>
    public class DockPanel : Panel
    {
        DockVisibility visibility = DockVisibility.Visible;
        DockingStyle dock = DockingStyle.Left;
        readonly Label title = new Label { Dock = DockStyle.Top, Height = 20, TextAlign = ContentAlignment.MiddleLeft, BackColor = SystemColors.ActiveCaption, ForeColor = SystemColors.ActiveCaptionText };
        FloatForm floatForm;

        public DockPanel() : this(true) { }
        internal DockPanel(bool createContainer)
        {
            ControlContainer = new ControlContainer();
            Controls.Add(ControlContainer);
            Controls.Add(title);
            title.MouseDown += (s, e) => { Activate(); if (e.Clicks == 2 && Options.FloatOnDblClick && Options.AllowFloating) { if (State == DockPanelState.Floating) Restore(); else MakeFloat(); } };
            base.Dock = DockStyle.Left;
            Width = 200; Height = 200;
        }

        public DockManager DockManager { get; internal set; }
        public Guid ID { get; set; } = Guid.NewGuid();
        public ControlContainer ControlContainer { get; }
        public FloatForm FloatForm => floatForm;
        public DockPanelOptions Options { get; } = new DockPanelOptions();
        public DockPanelState State { get; internal set; } = DockPanelState.Regular;
        public DockPanel ParentPanel { get; internal set; }
        public string TabText { get; set; } = "";
        public string Hint { get; set; } = "";
        public Size FloatSize { get; set; } = new Size(250, 300);
        public Point FloatLocation { get; set; }
        public Size OriginalSize { get; set; }
        public DockingStyle SavedDock { get; private set; }
        public bool IsActive => DockManager?.ActivePanel == this;
        public Image Image { get; set; }
        public int Index { get; set; }
        /// <summary>True when the panel is a page of a tabbed container.</summary>
        public bool IsTab => ParentPanel != null && ParentPanel.Tabbed;
        /// <summary>
        /// Setting Tabbed here only stores the flag; DevExpress arranges the child panels as tab
        /// pages.
        /// </summary>
        public bool Tabbed { get; set; }

        public override string Text { get => base.Text; set { base.Text = value; title.Text = value; if (floatForm != null) floatForm.Text = value; } }

        public new DockingStyle Dock
        {
            get => dock;
            set
            {
                dock = value;
                switch (value)
                {
                    case DockingStyle.Top: base.Dock = DockStyle.Top; break;
                    case DockingStyle.Bottom: base.Dock = DockStyle.Bottom; break;
                    case DockingStyle.Right: base.Dock = DockStyle.Right; break;
                    case DockingStyle.Fill: base.Dock = DockStyle.Fill; break;
                    case DockingStyle.Float: MakeFloat(); break;
                    default: base.Dock = DockStyle.Left; break;
                }
            }
        }

        /// <summary>
        /// AutoHide here just leaves the panel shown, where DevExpress collapses it to a tab on the
        /// form's edge.
        /// </summary>
        public DockVisibility Visibility
        {
            get => visibility;
            set
            {
                if (visibility == value) return;
                var old = visibility;
                visibility = value;
                if (floatForm != null) floatForm.Visible = value != DockVisibility.Hidden; else base.Visible = value != DockVisibility.Hidden;
                DockManager?.RaiseVisibilityChanged(this, value, old);
            }
        }

        public new void Show() => Visibility = DockVisibility.Visible;
        public new void Hide() => Visibility = DockVisibility.Hidden;
        public void Close()
        {
            var e = new DockPanelCancelEventArgs(this);
            DockManager?.RaiseClosingPanel(e);
            if (e.Cancel) return;
            Visibility = DockVisibility.Hidden;
            DockManager?.RaiseClosedPanel(this);
        }
        public void Activate() => DockManager?.SetActive(this);

        /// <summary>Moves the panel into its own tool window.</summary>
        public void MakeFloat()
        {
            if (floatForm != null) return;
            SavedDock = dock == DockingStyle.Float ? DockingStyle.Left : dock;
            State = DockPanelState.Floating;
            var owner = FindForm();
            floatForm = new FloatForm { Panel = this, Text = Text, Size = FloatSize };
            if (!FloatLocation.IsEmpty) { floatForm.StartPosition = FormStartPosition.Manual; floatForm.Location = FloatLocation; }
            floatForm.FormClosing += (s, e) => { if (e.CloseReason == CloseReason.UserClosing) { e.Cancel = true; Close(); } };
            Parent?.Controls.Remove(this);
            base.Dock = DockStyle.Fill;
            floatForm.Controls.Add(this);
            dock = DockingStyle.Float;
            if (visibility != DockVisibility.Hidden) { if (owner != null) floatForm.Show(owner); else floatForm.Show(); }
            DockManager?.RaiseEndDocking(this);
        }

        /// <summary>Docks a floating panel back where it was.</summary>
        public void Restore()
        {
            if (floatForm == null) return;
            var ff = floatForm; floatForm = null;
            ff.Controls.Remove(this);
            ff.Dispose();
            State = DockPanelState.Regular;
            DockManager?.Form?.Controls.Add(this);
            Dock = SavedDock;
            DockManager?.RaiseEndDocking(this);
        }

        public void DockTo(DockingStyle style) { if (floatForm != null) { SavedDock = style; Restore(); } else Dock = style; DockManager?.RaiseEndDocking(this); }
        /// <summary>
        /// The manager argument is ignored; the panel keeps the manager it already has.
        /// </summary>
        public void DockTo(DockManager manager, DockingStyle style) => DockTo(style);
        /// <summary>
        /// Adds a new root panel on the same side through the manager, not a panel docked inside
        /// this one as DevExpress does.
        /// </summary>
        public DockPanel AddPanel() { var p = DockManager?.AddPanel(dock) ?? new DockPanel(); return p; }

        protected override void OnEnter(EventArgs e) { base.OnEnter(e); Activate(); }
        protected override void Dispose(bool disposing)
        {
            if (disposing) { DockManager?.RemovePanel(this); if (floatForm != null) { var f = floatForm; floatForm = null; f.Dispose(); } }
            base.Dispose(disposing);
        }
    }

    public class DockPanelCollection : IEnumerable<DockPanel>, IEnumerable
    {
        readonly List<DockPanel> list = new List<DockPanel>();
        public int Count => list.Count;
        public DockPanel this[int index] => list[index];
        public DockPanel this[string name] => list.FirstOrDefault(p => p.Name == name) ?? list.FirstOrDefault(p => p.Text == name);
        public DockPanel this[Guid id] => list.FirstOrDefault(p => p.ID == id);
        internal void Add(DockPanel p) { if (!list.Contains(p)) list.Add(p); }
        internal void Remove(DockPanel p) => list.Remove(p);
        public bool Contains(DockPanel p) => list.Contains(p);
        public void AddRange(DockPanel[] panels) { foreach (var p in panels) Add(p); }
        public IEnumerator<DockPanel> GetEnumerator() => list.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Holds the dock panels of a form.</summary>
    public class DockManager : Component, ISupportInitialize
    {
        Control form;
        DockPanel active;
        public DockManager() { }
        public DockManager(IContainer container) { container?.Add(this); }

        public Control Form { get => form; set { form = value; foreach (var p in RootPanels) if (p.Parent == null && p.State != DockPanelState.Floating) form?.Controls.Add(p); } }
        public ContainerControl Container { get => form as ContainerControl; set => Form = value; }
        public DockPanelCollection Panels { get; } = new DockPanelCollection();
        public DockPanelCollection RootPanels { get; } = new DockPanelCollection();
        public DockPanelCollection HiddenPanels { get { var c = new DockPanelCollection(); foreach (var p in Panels) if (p.Visibility == DockVisibility.Hidden) c.Add(p); return c; } }
        public DockPanel ActivePanel { get => active; set => SetActive(value); }
        public object Images { get; set; }
        /// <summary>
        /// Stored only; nothing here uses it to keep controls above the dock panels as DevExpress
        /// does.
        /// </summary>
        public string[] TopZIndexControls { get; set; } = new string[0];
        public bool IsInitializing { get; private set; }

        /// <summary>Adds a panel docked at the given side of the form.</summary>
        public DockPanel AddPanel(DockingStyle dock)
        {
            var p = new DockPanel { DockManager = this };
            Panels.Add(p); RootPanels.Add(p);
            form?.Controls.Add(p);
            p.Dock = dock;
            return p;
        }
        public DockPanel AddPanel(DockingStyle dock, DockPanel panel) { panel.DockManager = this; Panels.Add(panel); RootPanels.Add(panel); form?.Controls.Add(panel); panel.Dock = dock; return panel; }
        public DockPanel AddPanel(Point floatLocation) { var p = AddPanel(DockingStyle.Left); p.FloatLocation = floatLocation; p.MakeFloat(); return p; }
        public void RemovePanel(DockPanel panel) { Panels.Remove(panel); RootPanels.Remove(panel); if (active == panel) active = null; }
        /// <summary>Registers panels made by the designer.</summary>
        public void RegisterPanels(params DockPanel[] panels) { foreach (var p in panels) { p.DockManager = this; Panels.Add(p); RootPanels.Add(p); } }

        internal void SetActive(DockPanel p)
        {
            if (active == p) return;
            var old = active; active = p;
            ActivePanelChanged?.Invoke(this, new ActivePanelChangedEventArgs(p, old));
        }
        internal void RaiseVisibilityChanged(DockPanel p, DockVisibility v, DockVisibility old) => VisibilityChanged?.Invoke(this, new VisibilityChangedEventArgs(p, v, old));
        internal void RaiseEndDocking(DockPanel p) => EndDocking?.Invoke(this, new EndDockingEventArgs(p, false));
        internal void RaiseClosingPanel(DockPanelCancelEventArgs e) => ClosingPanel?.Invoke(this, e);
        internal void RaiseClosedPanel(DockPanel p) => ClosedPanel?.Invoke(this, new DockPanelEventArgs(p));

        public void BeginInit() => IsInitializing = true;
        public void EndInit()
        {
            IsInitializing = false;
            if (form == null) return;
            foreach (Control c in form.Controls) if (c is DockPanel p && !Panels.Contains(p)) RegisterPanels(p);
        }
        public void BeginUpdate() { form?.SuspendLayout(); }
        public void EndUpdate() { form?.ResumeLayout(); }

        /// <summary>Saves each panel's side, size and visibility.</summary>
        public void SaveLayoutToStream(Stream stream)
        {
            new XElement("DockLayout", Panels.Select(p => new XElement("Panel", new XAttribute("ID", p.ID), new XAttribute("Name", p.Name ?? ""), new XAttribute("Dock", p.Dock),
                new XAttribute("Width", p.Width), new XAttribute("Height", p.Height), new XAttribute("Visibility", p.Visibility)))).Save(stream);
        }
        public void RestoreLayoutFromStream(Stream stream)
        {
            var doc = XElement.Load(stream);
            foreach (var x in doc.Elements("Panel"))
            {
                var p = Panels[(Guid)Guid.Parse((string)x.Attribute("ID"))] ?? Panels[(string)x.Attribute("Name")];
                if (p == null) continue;
                p.Dock = (DockingStyle)Enum.Parse(typeof(DockingStyle), (string)x.Attribute("Dock"));
                p.Width = (int)x.Attribute("Width"); p.Height = (int)x.Attribute("Height");
                p.Visibility = (DockVisibility)Enum.Parse(typeof(DockVisibility), (string)x.Attribute("Visibility"));
            }
        }
        public void SaveLayoutToXml(string path) { using (var f = File.Create(path)) SaveLayoutToStream(f); }
        public void RestoreLayoutFromXml(string path) { using (var f = File.OpenRead(path)) RestoreLayoutFromStream(f); }

        public event ActivePanelChangedEventHandler ActivePanelChanged;
        public event VisibilityChangedEventHandler VisibilityChanged;
        public event EndDockingEventHandler EndDocking;
        public event DockPanelCancelEventHandler ClosingPanel;
        public event DockPanelEventHandler ClosedPanel;

        protected override void Dispose(bool disposing)
        {
            if (disposing) foreach (var p in Panels) if (p.FloatForm != null) p.FloatForm.Dispose();
            base.Dispose(disposing);
        }
    }
}
