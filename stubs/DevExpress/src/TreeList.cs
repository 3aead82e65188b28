// Stand-in for the DevExpress library, written for this project: DevExpress.XtraTreeList. The tree
// list shows its nodes in a Windows Forms TreeView (each node's text is the display text of the
// visible columns), builds nodes from a data source (KeyFieldName / ParentFieldName / RootValue) or
// from AppendNode, edits the focused cell with the column's editor placed over the node, and raises
// the tree list events.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;

namespace DevExpress.XtraTreeList.Columns
{
    public class TreeListOptionsColumn
    {
        public bool AllowEdit { get; set; } = true;
        public bool ReadOnly { get; set; }
        public bool AllowFocus { get; set; } = true;
        public bool AllowSort { get; set; } = true;
        public bool AllowMove { get; set; } = true;
        public bool AllowSize { get; set; } = true;
        public bool ShowInCustomizationForm { get; set; } = true;
        public bool AllowMoveToCustomizationForm { get; set; } = true;
        public bool FixedWidth { get; set; }
    }

    public class TreeListColumnImageOptions { public Image Image { get; set; } public StringAlignment Alignment { get; set; } public int ImageIndex { get; set; } = -1; }

    public class TreeListColumn : Component
    {
        int visibleIndex = -1;
        internal TreeListColumnCollection Collection;
        public TreeList TreeList => Collection?.TreeList;
        public string Name { get; set; } = "";
        public string FieldName { get; set; } = "";
        public string Caption { get; set; } = "";
        public int Width { get; set; } = 75;
        public int VisibleWidth => Visible ? Width : 0;
        public int MinWidth { get; set; } = 20;
        public object Tag { get; set; }
        public RepositoryItem ColumnEdit { get; set; }
        public FormatInfo Format { get; } = new FormatInfo();
        public TreeListOptionsColumn OptionsColumn { get; } = new TreeListOptionsColumn();
        public AppearanceObject AppearanceCell { get; } = new AppearanceObject("Cell");
        public AppearanceObject AppearanceHeader { get; } = new AppearanceObject("Header");
        public TreeListColumnImageOptions ImageOptions { get; } = new TreeListColumnImageOptions();
        /// <summary>
        /// Sort order is only stored in this stub. Nodes stay in data-source or append order
        /// whatever its value, unlike DevExpress, which sorts sibling nodes by the column.
        /// </summary>
        public Data.ColumnSortOrder SortOrder { get; set; }
        public Data.UnboundColumnType UnboundType { get; set; }
        public int AbsoluteIndex => Collection?.IndexOf(this) ?? -1;
        public bool ReadOnly { get => OptionsColumn.ReadOnly; set => OptionsColumn.ReadOnly = value; }
        public int VisibleIndex { get => visibleIndex; set { visibleIndex = value; TreeList?.RefreshTexts(); } }
        public bool Visible { get => visibleIndex >= 0; set { if (value == Visible) return; VisibleIndex = value ? (Collection?.Count(c => c.Visible) ?? 0) : -1; } }
        public string GetCaption() => !string.IsNullOrEmpty(Caption) ? Caption : FieldName;
        public void BestFit() { Width = TreeList?.CalcBestWidth(this) ?? Width; }
        public override string ToString() => GetCaption();
    }

    public class TreeListColumnCollection : CollectionBase, IEnumerable<TreeListColumn>
    {
        internal TreeListColumnCollection(TreeList owner) { TreeList = owner; }
        public TreeList TreeList { get; }
        public TreeListColumn this[int index] => (TreeListColumn)List[index];
        public TreeListColumn this[string fieldName] => ColumnByFieldName(fieldName);
        public TreeListColumn ColumnByFieldName(string fieldName) { foreach (TreeListColumn c in List) if (c.FieldName == fieldName) return c; return null; }
        public TreeListColumn ColumnByName(string name) { foreach (TreeListColumn c in List) if (c.Name == name) return c; return null; }
        public int Add(TreeListColumn c) => List.Add(c);
        public TreeListColumn Add() { var c = new TreeListColumn(); Add(c); return c; }
        public TreeListColumn AddField(string fieldName) { var c = new TreeListColumn { FieldName = fieldName }; Add(c); return c; }
        public TreeListColumn AddVisible(string fieldName) { var c = AddField(fieldName); c.Visible = true; return c; }
        public void AddRange(TreeListColumn[] columns) { foreach (var c in columns) Add(c); }
        public void Remove(TreeListColumn c) => List.Remove(c);
        public int IndexOf(TreeListColumn c) => List.IndexOf(c);
        public int VisibleCount => this.Count(c => c.Visible);
        protected override void OnInsertComplete(int index, object value) { ((TreeListColumn)value).Collection = this; TreeList?.RefreshTexts(); }
        protected override void OnRemoveComplete(int index, object value) { ((TreeListColumn)value).Collection = null; TreeList?.RefreshTexts(); }
        public new IEnumerator<TreeListColumn> GetEnumerator() { foreach (TreeListColumn c in List) yield return c; }
        IEnumerator<TreeListColumn> IEnumerable<TreeListColumn>.GetEnumerator() => GetEnumerator();
    }
}

namespace DevExpress.XtraTreeList.Nodes
{
    /// <summary>A node: a data record (or a values array) with child nodes.</summary>
    public class TreeListNode
    {
        internal readonly TreeNode View;
        internal object Record;
        internal object[] Values;
        bool visible = true;
        static int nextId;

        internal TreeListNode(TreeList owner, TreeListNode parent)
        {
            TreeList = owner; ParentNode = parent; Id = nextId++;
            Nodes = new TreeListNodes(owner, this);
            View = new TreeNode { Tag = this };
        }

        public TreeList TreeList { get; }
        public TreeListNode ParentNode { get; internal set; }
        public TreeListNodes Nodes { get; }
        public TreeListNodes Owner => ParentNode?.Nodes ?? TreeList.Nodes;
        public int Id { get; }
        public object Tag { get; set; }
        public int Level => ParentNode == null ? 0 : ParentNode.Level + 1;
        bool hasChildren;
        /// <summary>Whether the node shows as having children; set it to offer expanding a node whose children are loaded later.</summary>
        public bool HasChildren { get => hasChildren || Nodes.Count > 0; set => hasChildren = value; }
        public bool HasAsParent(TreeListNode node) { for (var p = ParentNode; p != null; p = p.ParentNode) if (p == node) return true; return false; }
        public TreeListNode FirstNode => Nodes.FirstNode;
        public TreeListNode LastNode => Nodes.LastNode;
        public TreeListNode NextNode { get { var o = Owner; int i = o.IndexOf(this); return i >= 0 && i + 1 < o.Count ? o[i + 1] : null; } }
        public TreeListNode PrevNode { get { var o = Owner; int i = o.IndexOf(this); return i > 0 ? o[i - 1] : null; } }
        public TreeListNode RootNode { get { var n = this; while (n.ParentNode != null) n = n.ParentNode; return n; } }
        public int ImageIndex { get => View.ImageIndex; set => View.ImageIndex = value; }
        public int SelectImageIndex { get => View.SelectedImageIndex; set => View.SelectedImageIndex = value; }
        public int StateImageIndex { get; set; } = -1;
        /// <summary>
        /// This reads and writes the TreeView node's check state. ShowCheckBoxes is never passed to
        /// the TreeView, so no check boxes are drawn in this stub, unlike DevExpress, which shows
        /// them when that option is on.
        /// </summary>
        public bool Checked { get => View.Checked; set => View.Checked = value; }
        /// <summary>
        /// Only two states exist here. Reading never gives Indeterminate, and setting Indeterminate
        /// gives Unchecked, unlike DevExpress, which keeps a node's indeterminate state.
        /// </summary>
        public CheckState CheckState { get => Checked ? CheckState.Checked : CheckState.Unchecked; set => Checked = value == CheckState.Checked; }
        public bool Focused { get => TreeList.FocusedNode == this; set { if (value) TreeList.FocusedNode = this; } }
        public bool Selected { get => TreeList.Selection.Contains(this); set { if (value) TreeList.Selection.Add(this); else TreeList.Selection.Remove(this); } }
        public bool Expanded
        {
            get => View.IsExpanded;
            set { if (value) View.Expand(); else View.Collapse(); }
        }
        public bool Visible { get => visible; set { visible = value; TreeList.RebuildView(); } }
        public void ExpandAll() => View.ExpandAll();
        public void Collapse() => View.Collapse();
        public void Expand() => View.Expand();

        public object GetValue(TreeListColumn column) => column == null ? null : TreeList.GetNodeValue(this, column.FieldName, column.AbsoluteIndex);
        public object GetValue(string fieldName) { var c = TreeList.Columns.ColumnByFieldName(fieldName); return TreeList.GetNodeValue(this, fieldName, c?.AbsoluteIndex ?? -1); }
        public object GetValue(int columnIndex) => columnIndex >= 0 && columnIndex < TreeList.Columns.Count ? GetValue(TreeList.Columns[columnIndex]) : null;
        public void SetValue(TreeListColumn column, object value) => TreeList.SetNodeValue(this, column, value);
        public void SetValue(string fieldName, object value) => TreeList.SetNodeValue(this, TreeList.Columns.ColumnByFieldName(fieldName) ?? new TreeListColumn { FieldName = fieldName }, value);
        public void SetValue(int columnIndex, object value) => SetValue(TreeList.Columns[columnIndex], value);
        public object this[object column] { get => column is TreeListColumn c ? GetValue(c) : column is int i ? GetValue(i) : GetValue(Convert.ToString(column)); set { if (column is TreeListColumn c) SetValue(c, value); else if (column is int i) SetValue(i, value); else SetValue(Convert.ToString(column), value); } }
        public string GetDisplayText(TreeListColumn column) => TreeList.GetDisplayText(this, column);
        public string GetDisplayText(string fieldName) => GetDisplayText(TreeList.Columns.ColumnByFieldName(fieldName));
    }

    public class TreeListNodes : IEnumerable<TreeListNode>, IEnumerable
    {
        readonly List<TreeListNode> list = new List<TreeListNode>();
        internal TreeListNodes(TreeList owner, TreeListNode parent) { TreeList = owner; ParentNode = parent; }
        public TreeList TreeList { get; }
        public TreeListNode ParentNode { get; }
        public int Count => list.Count;
        public TreeListNode this[int index] => list[index];
        public TreeListNode FirstNode => list.Count > 0 ? list[0] : null;
        public TreeListNode LastNode => list.Count > 0 ? list[list.Count - 1] : null;
        public int IndexOf(TreeListNode n) => list.IndexOf(n);
        public bool Contains(TreeListNode n) => list.Contains(n);
        internal void AddInternal(TreeListNode n) => list.Add(n);
        internal void ClearInternal() => list.Clear();
        internal void RemoveInternal(TreeListNode n) => list.Remove(n);
        public TreeListNode Add(object nodeData) => TreeList.AppendNode(nodeData, ParentNode);
        public void Remove(TreeListNode node) => TreeList.DeleteNode(node);
        public void Clear() => TreeList.ClearNodesOf(this);
        public IEnumerator<TreeListNode> GetEnumerator() => list.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace DevExpress.XtraTreeList.Nodes.Operations
{
    /// <summary>An operation run on every node (TreeList.NodesIterator.DoOperation).</summary>
    public abstract class TreeListOperation
    {
        public abstract void Execute(TreeListNode node);
        public virtual bool NeedsVisitChildren(TreeListNode node) => true;
        public virtual bool CanContinueIteration(TreeListNode node) => true;
    }
}

namespace DevExpress.XtraTreeList
{
    public enum HitInfoType { None, Empty, EmptyRow, Cell, Node, Button, StateImage, SelectImage, Column, ColumnPanel, RowIndicator, HScrollBar, VScrollBar, ColumnEdge, CheckBox }

    public class TreeListHitInfo
    {
        public HitInfoType HitInfoType { get; set; }
        public TreeListNode Node { get; set; }
        public TreeListColumn Column { get; set; }
        public Point MousePoint { get; set; }
    }

    /// <summary>
    /// None of these view options is read in this stub. Column headers, the row indicator, grid
    /// lines, root lines, expand buttons, check boxes and even/odd row appearances are not drawn or
    /// changed by them, unlike DevExpress.
    /// </summary>
    public class TreeListOptionsView { public bool ShowColumns { get; set; } = true; public bool ShowIndicator { get; set; } = true; public bool ShowHorzLines { get; set; } = true; public bool ShowVertLines { get; set; } = true; public bool ShowRoot { get; set; } = true; public bool ShowButtons { get; set; } = true; public bool ShowCheckBoxes { get; set; } public bool AutoWidth { get; set; } = true; public bool ShowSummaryFooter { get; set; } public bool ShowFocusedFrame { get; set; } = true; public bool EnableAppearanceEvenRow { get; set; } public bool EnableAppearanceOddRow { get; set; } }
    /// <summary>
    /// Of these, the stub reads only Editable, ReadOnly, AutoPopulateColumns and
    /// CloseEditorOnLostFocus. PopulateServiceColumns, EnableFiltering, ImmediateEditor,
    /// AllowExpandOnDblClick, DragNodes and AutoNodeHeight are stored and ignored, unlike
    /// DevExpress, which acts on each of them.
    /// </summary>
    public class TreeListOptionsBehavior { public bool Editable { get; set; } = true; public bool ReadOnly { get; set; } public bool AutoPopulateColumns { get; set; } = true; public bool PopulateServiceColumns { get; set; } public bool EnableFiltering { get; set; } public bool ImmediateEditor { get; set; } = true; public bool AllowExpandOnDblClick { get; set; } = true; public bool DragNodes { get; set; } public bool CloseEditorOnLostFocus { get; set; } = true; public bool AutoNodeHeight { get; set; } = true; }
    public class TreeListOptionsSelection { public bool MultiSelect { get; set; } public bool EnableAppearanceFocusedCell { get; set; } = true; public bool EnableAppearanceFocusedRow { get; set; } = true; public bool InvertSelection { get; set; } }

    public class TreeListAppearanceCollection
    {
        public AppearanceObject Row { get; } = new AppearanceObject("Row");
        public AppearanceObject FocusedNode { get; } = new AppearanceObject("FocusedNode");
        public AppearanceObject FocusedCell { get; } = new AppearanceObject("FocusedCell");
        public AppearanceObject SelectedRow { get; } = new AppearanceObject("SelectedRow");
        public AppearanceObject HideSelectionRow { get; } = new AppearanceObject("HideSelectionRow");
        public AppearanceObject HeaderPanel { get; } = new AppearanceObject("HeaderPanel");
        public AppearanceObject Empty { get; } = new AppearanceObject("Empty");
    }

    public class TreeListMultiSelection : IEnumerable<TreeListNode>, IEnumerable
    {
        readonly List<TreeListNode> nodes = new List<TreeListNode>();
        readonly TreeList owner;
        internal TreeListMultiSelection(TreeList owner) { this.owner = owner; }
        public int Count => nodes.Count;
        public TreeListNode this[int index] => nodes[index];
        public bool Contains(TreeListNode n) => nodes.Contains(n);
        public void Add(TreeListNode n) { if (n != null && !nodes.Contains(n)) { nodes.Add(n); owner.RaiseSelectionChanged(); } }
        public void Remove(TreeListNode n) { if (nodes.Remove(n)) owner.RaiseSelectionChanged(); }
        public void Clear() { if (nodes.Count == 0) return; nodes.Clear(); owner.RaiseSelectionChanged(); }
        public void Set(TreeListNode n) { nodes.Clear(); if (n != null) nodes.Add(n); owner.RaiseSelectionChanged(); }
        public IEnumerator<TreeListNode> GetEnumerator() => nodes.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>Visits all nodes (TreeList.NodesIterator).</summary>
    public class TreeListNodesIterator
    {
        readonly TreeList owner;
        internal TreeListNodesIterator(TreeList owner) { this.owner = owner; }
        public void DoOperation(Nodes.Operations.TreeListOperation op) => Visit(owner.Nodes, op);
        public void DoLocalOperation(Nodes.Operations.TreeListOperation op, TreeListNodes nodes) => Visit(nodes, op);
        public void DoOperation(Action<TreeListNode> action) { foreach (var n in owner.GetNodeList()) action(n); }
        static bool Visit(TreeListNodes nodes, Nodes.Operations.TreeListOperation op)
        {
            foreach (var n in nodes)
            {
                if (!op.CanContinueIteration(n)) return false;
                op.Execute(n);
                if (op.NeedsVisitChildren(n) && !Visit(n.Nodes, op)) return false;
            }
            return true;
        }
    }

    [DefaultEvent("FocusedNodeChanged")]
    public class TreeList : Control, ISupportInitialize, XtraPrinting.IPrintable
    {
        readonly TreeView tree;
        object dataSource;
        IList list = new object[0];
        PropertyDescriptorCollection props = new PropertyDescriptorCollection(null);
        TreeListNode focusedNode;
        TreeListColumn focusedColumn;
        BaseEdit activeEditor;
        TreeListNode editorNode; TreeListColumn editorColumn;
        int updateCount, initCount;
        bool syncing;

        public TreeList()
        {
            tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false, FullRowSelect = true, BorderStyle = BorderStyle.None, DrawMode = TreeViewDrawMode.OwnerDrawText };
            tree.AfterSelect += (s, e) => { if (!syncing) SetFocusedNodeCore(e.Node?.Tag as TreeListNode); };
            tree.DrawNode += HandleDrawNode;
            tree.NodeMouseDoubleClick += (s, e) => ShowEditor();
            tree.KeyDown += HandleKeyDown;
            tree.KeyPress += (s, e) => OnKeyPress(e);
            tree.KeyUp += (s, e) => OnKeyUp(e);
            tree.MouseDown += (s, e) => OnMouseDown(e);
            tree.MouseUp += (s, e) => OnMouseUp(e);
            tree.MouseMove += (s, e) => OnMouseMove(e);
            tree.DoubleClick += (s, e) => OnDoubleClick(e);
            tree.Click += (s, e) => OnClick(e);
            tree.BeforeExpand += (s, e) => { var a = new BeforeExpandEventArgs(e.Node.Tag as TreeListNode); BeforeExpand?.Invoke(this, a); e.Cancel = !a.CanExpand; };
            tree.AfterExpand += (s, e) => AfterExpand?.Invoke(this, new NodeEventArgs(e.Node.Tag as TreeListNode));
            tree.AfterCollapse += (s, e) => AfterCollapse?.Invoke(this, new NodeEventArgs(e.Node.Tag as TreeListNode));
            tree.AfterCheck += (s, e) => AfterCheckNode?.Invoke(this, new NodeEventArgs(e.Node.Tag as TreeListNode));
            Controls.Add(tree);
            Columns = new TreeListColumnCollection(this);
            Nodes = new TreeListNodes(this, null);
            Selection = new TreeListMultiSelection(this);
            NodesIterator = new TreeListNodesIterator(this);
            Size = new Size(300, 200);
        }

        public TreeListColumnCollection Columns { get; }
        public TreeListNodes Nodes { get; }
        public TreeListMultiSelection Selection { get; }
        public TreeListNodesIterator NodesIterator { get; }
        public TreeListOptionsView OptionsView { get; } = new TreeListOptionsView();
        public TreeListOptionsBehavior OptionsBehavior { get; } = new TreeListOptionsBehavior();
        public TreeListOptionsSelection OptionsSelection { get; } = new TreeListOptionsSelection();
        public TreeListAppearanceCollection Appearance { get; } = new TreeListAppearanceCollection();
        public RepositoryItemCollection RepositoryItems { get; } = new RepositoryItemCollection();
        public string KeyFieldName { get; set; } = "ID";
        public string ParentFieldName { get; set; } = "ParentID";
        public object RootValue { get; set; } = 0;
        /// <summary>
        /// This field name is never read here. Node images come only from GetSelectImage or
        /// ImageIndex, unlike DevExpress, which takes a bound node's image index from this data
        /// field.
        /// </summary>
        public string ImageIndexFieldName { get; set; } = "ImageIndex";
        /// <summary>
        /// The state image list is only stored. An index set through GetStateImage lands in
        /// StateImageIndex and is never drawn, unlike DevExpress, which paints the state image
        /// beside the node.
        /// </summary>
        public object StateImageList { get; set; }
        /// <summary>
        /// Only a Windows Forms ImageList reaches the TreeView. Any other object, such as an image
        /// collection, leaves the tree with no images, whereas DevExpress also accepts its image
        /// collections here.
        /// </summary>
        public object SelectImageList { get => tree.ImageList; set => tree.ImageList = value as ImageList; }
        public bool IsLoading => initCount > 0;
        public bool IsUpdateLocked => updateCount > 0;
        public LookAndFeel.UserLookAndFeel LookAndFeel { get; } = new LookAndFeel.UserLookAndFeel(null);
        public int AllNodesCount => GetNodeList().Count;

        // ---------------------------------------------------------------- data
        public object DataSource { get => dataSource; set { dataSource = value; RefreshDataSource(); } }
        public string DataMember { get; set; } = "";

        /// <summary>Rebuilds the nodes from the data source: a record is the child of the record whose key equals its parent value.</summary>
        public void RefreshDataSource()
        {
            if (list is IBindingList old) old.ListChanged -= HandleListChanged;
            list = dataSource == null ? new object[0] : ListBindingHelper.GetList(dataSource, DataMember) as IList ?? new object[0];
            props = dataSource == null ? new PropertyDescriptorCollection(null) : ListBindingHelper.GetListItemProperties(ListBindingHelper.GetList(dataSource, DataMember), null);
            if (list is IBindingList bl) bl.ListChanged += HandleListChanged;
            if (Columns.Count == 0 && OptionsBehavior.AutoPopulateColumns && dataSource != null) PopulateColumns();
            BuildNodesFromList();
        }

        void HandleListChanged(object sender, ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged) { RefreshTexts(); return; }
            BuildNodesFromList();
        }

        void BuildNodesFromList()
        {
            if (dataSource == null) return;
            object focusedRecord = focusedNode?.Record;
            var expanded = new HashSet<object>(GetNodeList().Where(n => n.Expanded && n.Record != null).Select(n => KeyOf(n.Record) ?? n.Record));
            ClearNodesCore();
            var keyPd = props.Find(KeyFieldName, true);
            var parentPd = props.Find(ParentFieldName, true);
            var byKey = new Dictionary<object, TreeListNode>();
            var all = new List<TreeListNode>();
            foreach (var rec in list)
            {
                var n = new TreeListNode(this, null) { Record = rec };
                all.Add(n);
                var key = keyPd?.GetValue(rec);
                if (key != null && !(key is DBNull) && !byKey.ContainsKey(key)) byKey[key] = n;
            }
            foreach (var n in all)
            {
                var pv = parentPd?.GetValue(n.Record);
                TreeListNode parent = null;
                if (pv != null && !(pv is DBNull) && !Equals(pv, RootValue) && byKey.TryGetValue(pv, out var p) && p != n) parent = p;
                n.ParentNode = parent;
                (parent?.Nodes ?? Nodes).AddInternal(n);
            }
            RebuildView();
            foreach (var n in GetNodeList()) if (n.Record != null && expanded.Contains(KeyOf(n.Record) ?? n.Record)) n.View.Expand();
            var again = focusedRecord == null ? null : GetNodeList().FirstOrDefault(n => n.Record == focusedRecord);
            SetFocusedNodeCore(again ?? (Nodes.Count > 0 ? Nodes[0] : null));
        }
        object KeyOf(object rec) { var pd = props.Find(KeyFieldName, true); return pd?.GetValue(rec); }

        public void PopulateColumns()
        {
            Columns.Clear();
            foreach (PropertyDescriptor pd in props)
            {
                // Key and parent fields are always skipped because PopulateServiceColumns is not
                // consulted. DevExpress adds them as columns when that option is on.
                if (pd.Name == KeyFieldName || pd.Name == ParentFieldName) continue;
                var c = new TreeListColumn { FieldName = pd.Name, Caption = pd.DisplayName, Name = "col" + pd.Name };
                Columns.Add(c);
                c.Visible = pd.IsBrowsable;
            }
        }

        /// <summary>Adds an unbound node holding the given values (one per column) or a data object.</summary>
        public TreeListNode AppendNode(object nodeData, TreeListNode parentNode)
        {
            var n = new TreeListNode(this, parentNode);
            if (nodeData is object[] values) n.Values = (object[])values.Clone(); else n.Tag = nodeData;
            if (n.Values == null) n.Values = new object[Columns.Count];
            (parentNode?.Nodes ?? Nodes).AddInternal(n);
            if (!IsUpdateLocked) { AddView(n, parentNode?.View.Nodes ?? tree.Nodes); }
            return n;
        }
        public TreeListNode AppendNode(object nodeData, int parentNodeId) => AppendNode(nodeData, FindNodeByID(parentNodeId));
        public TreeListNode AppendNode(object nodeData, TreeListNode parentNode, object tag) { var n = AppendNode(nodeData, parentNode); n.Tag = tag; return n; }

        public void DeleteNode(TreeListNode node)
        {
            if (node == null) return;
            (node.ParentNode?.Nodes ?? Nodes).RemoveInternal(node);
            node.View.Remove();
            if (focusedNode == node || (focusedNode != null && focusedNode.HasAsParent(node))) SetFocusedNodeCore(tree.SelectedNode?.Tag as TreeListNode);
        }
        public void DeleteSelectedNodes() { foreach (var n in Selection.ToList()) DeleteNode(n); }
        public void ClearNodes() => ClearNodesCore();
        internal void ClearNodesOf(TreeListNodes nodes) { foreach (var n in nodes.ToList()) DeleteNode(n); }
        void ClearNodesCore() { HideEditor(); Nodes.ClearInternal(); tree.Nodes.Clear(); Selection.Clear(); focusedNode = null; }

        internal object GetNodeValue(TreeListNode n, string fieldName, int columnIndex)
        {
            object v;
            if (n.Record != null)
            {
                var pd = props.Find(fieldName ?? "", true) ?? (string.IsNullOrEmpty(fieldName) ? null : TypeDescriptor.GetProperties(n.Record).Find(fieldName, true));
                v = pd?.GetValue(n.Record);
            }
            else v = n.Values != null && columnIndex >= 0 && columnIndex < n.Values.Length ? n.Values[columnIndex] : null;
            return v;
        }

        internal void SetNodeValue(TreeListNode n, TreeListColumn column, object value)
        {
            if (n == null || column == null) return;
            CellValueChanging?.Invoke(this, new CellValueChangedEventArgs(column, n, value));
            if (n.Record != null)
            {
                var pd = props.Find(column.FieldName, true) ?? TypeDescriptor.GetProperties(n.Record).Find(column.FieldName, true);
                if (pd != null && !pd.IsReadOnly)
                {
                    var t = Nullable.GetUnderlyingType(pd.PropertyType) ?? pd.PropertyType;
                    if (value is string s && t != typeof(string) && t != typeof(object)) value = s.Length == 0 ? null : TypeDescriptor.GetConverter(t).ConvertFromString(s);
                    pd.SetValue(n.Record, value);
                }
            }
            else
            {
                int i = column.AbsoluteIndex;
                if (i >= 0) { if (n.Values == null || n.Values.Length <= i) { var a = new object[Math.Max(Columns.Count, i + 1)]; n.Values?.CopyTo(a, 0); n.Values = a; } n.Values[i] = value; }
            }
            UpdateNodeText(n);
            CellValueChanged?.Invoke(this, new CellValueChangedEventArgs(column, n, value));
        }

        public object GetDataRecordByNode(TreeListNode node) => node?.Record ?? (node?.Values != null && node.Tag == null ? null : node?.Tag);
        public TreeListNode GetNodeByVisibleIndex(int index) { var v = GetVisibleNodes(); return index >= 0 && index < v.Count ? v[index] : null; }
        public int GetVisibleIndexByNode(TreeListNode node) => GetVisibleNodes().IndexOf(node);
        public TreeListNode FindNodeByID(int id) => GetNodeList().FirstOrDefault(n => n.Id == id);
        public TreeListNode FindNodeByKeyID(object keyId) => GetNodeList().FirstOrDefault(n => Equals(GetNodeValue(n, KeyFieldName, -1), keyId));
        public TreeListNode FindNodeByFieldValue(string fieldName, object value) => GetNodeList().FirstOrDefault(n => Equals(n.GetValue(fieldName), value) || (value != null && Equals(Convert.ToString(n.GetValue(fieldName)), Convert.ToString(value))));
        public List<TreeListNode> GetNodeList() { var l = new List<TreeListNode>(); Collect(Nodes, l); return l; }
        static void Collect(TreeListNodes nodes, List<TreeListNode> l) { foreach (var n in nodes) { l.Add(n); Collect(n.Nodes, l); } }
        List<TreeListNode> GetVisibleNodes() { var l = new List<TreeListNode>(); for (var v = tree.Nodes.Count > 0 ? tree.Nodes[0] : null; v != null; v = v.NextVisibleNode) l.Add((TreeListNode)v.Tag); return l; }

        // ---------------------------------------------------------------- view
        internal void RebuildView()
        {
            if (IsUpdateLocked || IsLoading) return;
            syncing = true;
            try
            {
                tree.BeginUpdate();
                tree.Nodes.Clear();
                foreach (var n in Nodes) AddView(n, tree.Nodes);
                tree.EndUpdate();
                if (focusedNode != null && focusedNode.View.TreeView == tree) tree.SelectedNode = focusedNode.View;
            }
            finally { syncing = false; }
        }

        void AddView(TreeListNode n, TreeNodeCollection target)
        {
            n.View.Nodes.Clear();
            if (!n.Visible) return;
            n.View.Text = NodeText(n);
            ApplyImages(n);
            if (n.View.TreeView == null) target.Add(n.View);
            foreach (var c in n.Nodes) AddView(c, n.View.Nodes);
        }

        void ApplyImages(TreeListNode n)
        {
            if (GetSelectImage != null) { var e = new GetSelectImageEventArgs(n, focusedNode == n); GetSelectImage(this, e); n.View.ImageIndex = e.NodeImageIndex; n.View.SelectedImageIndex = e.NodeImageIndex; }
            if (GetStateImage != null) { var e = new GetStateImageEventArgs(n); GetStateImage(this, e); n.StateImageIndex = e.NodeImageIndex; }
        }

        internal IEnumerable<TreeListColumn> VisibleColumns => Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex);

        /// <summary>
        /// The whole row is one TreeView label. The display texts of the visible columns are taken
        /// in VisibleIndex order and empty texts are dropped, so texts "A", "" and "B" give "A   |
        /// B". Column Width plays no part here, unlike DevExpress, which draws each column as a
        /// separate cell of its own width.
        /// </summary>
        string NodeText(TreeListNode n) => string.Join("   |   ", VisibleColumns.Select(c => GetDisplayText(n, c)).Where(t => t.Length > 0));

        void UpdateNodeText(TreeListNode n) { if (n.View.TreeView != null) n.View.Text = NodeText(n); }
        internal void RefreshTexts() { if (IsUpdateLocked || IsLoading) return; foreach (var n in GetNodeList()) UpdateNodeText(n); }

        /// <summary>A cell's text: GetNodeDisplayValue, the column editor / format, then CustomColumnDisplayText.</summary>
        internal string GetDisplayText(TreeListNode n, TreeListColumn c)
        {
            if (n == null || c == null) return "";
            object v = n.GetValue(c);
            if (GetNodeDisplayValue != null) { var e = new GetNodeDisplayValueEventArgs(c, n) { Value = v }; GetNodeDisplayValue(this, e); v = e.Value; }
            var ri = GetCellRepositoryItem(n, c);
            // A check-edit column shows as a ballot-box character inside the row text, unlike
            // DevExpress, which paints a real check box in the cell.
            string text = ri is RepositoryItemCheckEdit ce ? (ce.IsChecked(v) ? "\u2611" : "\u2610") : ri != null ? ri.GetDisplayText(c.Format.FormatType != FormatType.None ? c.Format : ri.DisplayFormat, v) : c.Format.GetDisplayText(v);
            if (CustomColumnDisplayText != null) { var e = new CustomColumnDisplayTextEventArgs(c, n, v, text); CustomColumnDisplayText(this, e); text = e.DisplayText; }
            return text ?? "";
        }

        RepositoryItem GetCellRepositoryItem(TreeListNode n, TreeListColumn c)
        {
            var ri = c.ColumnEdit;
            if (CustomNodeCellEdit != null) { var e = new GetCustomNodeCellEditEventArgs(c, n, ri); CustomNodeCellEdit(this, e); ri = e.RepositoryItem; }
            return ri;
        }

        void HandleDrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            var n = e.Node.Tag as TreeListNode;
            if (n == null || e.Bounds.IsEmpty) { e.DrawDefault = true; return; }
            bool selected = (e.State & TreeNodeStates.Selected) != 0;
            var col = VisibleColumns.FirstOrDefault();
            var app = new AppearanceObject();
            app.Assign(Appearance.Row);
            // NodeCellStyle is raised once per node, always with the first visible column, and the
            // appearance it sets colours the whole row. DevExpress raises it for each cell with
            // that cell's column.
            if (col != null && NodeCellStyle != null) NodeCellStyle(this, new GetCustomNodeCellStyleEventArgs(col, n, app));
            var bounds = new Rectangle(e.Bounds.X, e.Bounds.Y, Math.Max(e.Bounds.Width, tree.ClientSize.Width - e.Bounds.X), e.Bounds.Height);
            // CustomDrawNodeCell is raised once per node, for the first visible column only, with
            // bounds spanning the whole row and the joined row text as CellText. DevExpress raises
            // it per cell with that cell's own bounds and text. Setting Handled skips the default
            // drawing below.
            if (col != null && CustomDrawNodeCell != null)
            {
                var cd = new CustomDrawNodeCellEventArgs(new GraphicsCache(e.Graphics), bounds, app, n, col, n.GetValue(col), e.Node.Text) { DefaultDrawAction = () => e.DrawDefault = true };
                CustomDrawNodeCell(this, cd);
                if (cd.Handled) return;
            }
            // Selected rows take system highlight colours. Appearance.FocusedNode, FocusedCell,
            // SelectedRow and HideSelectionRow are never applied, unlike DevExpress, where these
            // appearances style the focused and selected rows.
            var back = selected ? (tree.Focused ? SystemColors.Highlight : SystemColors.ControlLight) : app.Options.UseBackColor && !app.BackColor.IsEmpty ? app.BackColor : tree.BackColor;
            var fore = selected && tree.Focused ? SystemColors.HighlightText : app.Options.UseForeColor && !app.ForeColor.IsEmpty ? app.ForeColor : tree.ForeColor;
            using (var b = new SolidBrush(back)) e.Graphics.FillRectangle(b, bounds);
            TextRenderer.DrawText(e.Graphics, e.Node.Text, app.HasFont ? app.Font : tree.Font, bounds, fore, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }

        // ---------------------------------------------------------------- focus
        public TreeListNode FocusedNode
        {
            get => focusedNode;
            set { SetFocusedNodeCore(value); if (value != null && value.View.TreeView == tree) { syncing = true; try { tree.SelectedNode = value.View; } finally { syncing = false; } } }
        }
        void SetFocusedNodeCore(TreeListNode node)
        {
            if (node == focusedNode) return;
            if (activeEditor != null && !PostEditor()) return;
            HideEditor();
            var old = focusedNode;
            focusedNode = node;
            if (!OptionsSelection.MultiSelect) Selection.Set(node);
            FocusedNodeChanged?.Invoke(this, new FocusedNodeChangedEventArgs(old, node));
        }
        public TreeListColumn FocusedColumn
        {
            get => focusedColumn ?? VisibleColumns.FirstOrDefault(c => c.OptionsColumn.AllowEdit && !c.ReadOnly) ?? VisibleColumns.FirstOrDefault();
            set { if (value == focusedColumn) return; var old = focusedColumn; focusedColumn = value; FocusedColumnChanged?.Invoke(this, new FocusedColumnChangedEventArgs(value, old)); }
        }
        public void SetFocusedNode(TreeListNode node) => FocusedNode = node;
        public void MakeNodeVisible(TreeListNode node) { node?.View.EnsureVisible(); }
        public int TopVisibleNodeIndex { get => tree.TopNode == null ? 0 : GetVisibleIndexByNode(tree.TopNode.Tag as TreeListNode); set { var n = GetNodeByVisibleIndex(value); if (n != null) tree.TopNode = n.View; } }
        public void ExpandAll() => tree.ExpandAll();
        public void CollapseAll() => tree.CollapseAll();
        public void MoveFirst() => FocusedNode = Nodes.FirstNode;
        public void MoveNext() { var n = focusedNode?.View.NextVisibleNode?.Tag as TreeListNode; if (n != null) FocusedNode = n; }
        public void MovePrev() { var n = focusedNode?.View.PrevVisibleNode?.Tag as TreeListNode; if (n != null) FocusedNode = n; }
        internal void RaiseSelectionChanged() => SelectionChanged?.Invoke(this, EventArgs.Empty);

        public TreeListHitInfo CalcHitInfo(Point pt)
        {
            var h = new TreeListHitInfo { MousePoint = pt };
            var p = new Point(pt.X - tree.Left, pt.Y - tree.Top);
            var info = tree.HitTest(p);
            h.Node = info.Node?.Tag as TreeListNode;
            // Column is always the first visible column wherever the point falls. Because no
            // header is drawn, Column, ColumnPanel and RowIndicator are never reported. DevExpress
            // reports the column under the point and the header areas.
            h.Column = h.Node != null ? VisibleColumns.FirstOrDefault() : null;
            switch (info.Location)
            {
                case TreeViewHitTestLocations.Label: case TreeViewHitTestLocations.RightOfLabel: h.HitInfoType = HitInfoType.Cell; break;
                case TreeViewHitTestLocations.Image: h.HitInfoType = HitInfoType.SelectImage; break;
                case TreeViewHitTestLocations.StateImage: h.HitInfoType = HitInfoType.StateImage; break;
                case TreeViewHitTestLocations.PlusMinus: h.HitInfoType = HitInfoType.Button; break;
                case TreeViewHitTestLocations.Indent: h.HitInfoType = HitInfoType.Node; break;
                default: h.HitInfoType = h.Node == null ? (p.Y >= 0 && p.Y < tree.Height ? HitInfoType.EmptyRow : HitInfoType.None) : HitInfoType.Node; break;
            }
            return h;
        }

        // ---------------------------------------------------------------- editing
        public BaseEdit ActiveEditor => activeEditor;
        public object EditingValue { get => activeEditor?.EditValue; set { if (activeEditor != null) activeEditor.EditValue = value; } }

        void HandleKeyDown(object sender, KeyEventArgs e)
        {
            OnKeyDown(e);
            if (e.Handled) return;
            if (e.KeyCode == Keys.F2 || e.KeyCode == Keys.Enter) { ShowEditor(); e.Handled = true; }
        }

        /// <summary>Lets a derived tree choose another editor for editing a cell than for showing it.</summary>
        protected virtual RepositoryItem GetEditingRepositoryItem(TreeListNode node, TreeListColumn column, RepositoryItem repositoryItem) => repositoryItem;

        /// <summary>The height of the rows.</summary>
        public int RowHeight { get => tree.ItemHeight; set => tree.ItemHeight = Math.Max(1, value); }

        /// <summary>Whether the vertical scroll bar shows (the rows do not fit).</summary>
        public bool IsVScrollVisible() { int shown = 0; CountShownNodes(tree.Nodes, ref shown); return shown > tree.VisibleCount; }
        static void CountShownNodes(TreeNodeCollection nodes, ref int count) { foreach (TreeNode t in nodes) { count++; if (t.IsExpanded) CountShownNodes(t.Nodes, ref count); } }

        /// <summary>Opens the focused column's editor over the focused node.</summary>
        public void ShowEditor()
        {
            var n = focusedNode; var c = FocusedColumn;
            if (n == null || c == null || activeEditor != null || !OptionsBehavior.Editable || OptionsBehavior.ReadOnly || !c.OptionsColumn.AllowEdit || c.ReadOnly) return;
            var se = new CancelEventArgs(); ShowingEditor?.Invoke(this, se); if (se.Cancel) return;
            var ri = GetEditingRepositoryItem(n, c, GetCellRepositoryItem(n, c));
            var editor = ri != null ? ri.CreateEditor() : new TextEdit();
            if (ri != null) editor.Properties.Assign(ri);
            editor.Syncing = true; try { editor.EditValue = n.GetValue(c); } finally { editor.Syncing = false; }
            editor.UpdateInner(); editor.IsModified = false;
            activeEditor = editor; editorNode = n; editorColumn = c;
            var r = n.View.Bounds;
            // The editor covers the row from the label's left edge to the tree's right edge, and
            // is at least 120 wide and 20 high. DevExpress places it over the focused column's
            // cell only.
            editor.Bounds = new Rectangle(r.X, r.Y, Math.Max(120, tree.ClientSize.Width - r.X), Math.Max(r.Height, 20));
            editor.KeyDown += (s, e) =>
            {
                if (e.KeyCode == Keys.Escape) { HideEditor(); e.Handled = true; }
                else if (e.KeyCode == Keys.Enter && !((s as PopupBaseEdit)?.IsPopupOpen ?? false)) { CloseEditor(); e.Handled = true; }
            };
            editor.Leave += (s, e) => { if (activeEditor == editor && OptionsBehavior.CloseEditorOnLostFocus) CloseEditor(); };
            tree.Controls.Add(editor);
            editor.Focus();
            ShownEditor?.Invoke(this, EventArgs.Empty);
        }

        public bool PostEditor()
        {
            var editor = activeEditor;
            if (editor == null || !editor.IsModified) return true;
            var ve = new BaseContainerValidateEditorEventArgs(editor.EditValue);
            ValidatingEditor?.Invoke(this, ve);
            if (!ve.Valid) { editor.ErrorText = ve.ErrorText; if (!string.IsNullOrEmpty(ve.ErrorText)) MessageBox.Show(this, ve.ErrorText); return false; }
            editor.IsModified = false;
            try { SetNodeValue(editorNode, editorColumn, ve.Value); }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is NotSupportedException || ex.InnerException is FormatException) { MessageBox.Show(this, (ex.InnerException ?? ex).Message); return false; }
            return true;
        }
        public void CloseEditor() { if (PostEditor()) HideEditor(); }
        public void HideEditor()
        {
            var editor = activeEditor;
            if (editor == null) return;
            activeEditor = null;
            tree.Controls.Remove(editor);
            editor.Dispose();
            HiddenEditor?.Invoke(this, EventArgs.Empty);
            tree.Focus();
        }
        public void RefreshNode(TreeListNode node) { if (node != null) UpdateNodeText(node); }
        public void RefreshCell(TreeListNode node, TreeListColumn column) => RefreshNode(node);
        public void InvalidateNode(TreeListNode node) => tree.Invalidate();
        public void InvalidateNodes() => tree.Invalidate();
        public void LayoutChanged() => RefreshTexts();

        // ---------------------------------------------------------------- misc
        public void BeginUpdate() { updateCount++; tree.BeginUpdate(); }
        public void EndUpdate() { if (updateCount > 0) { updateCount--; tree.EndUpdate(); } if (updateCount == 0) RebuildView(); }
        public void BeginUnboundLoad() => BeginUpdate();
        public void EndUnboundLoad() => EndUpdate();
        public void BeginInit() => initCount++;
        public void EndInit() { if (initCount > 0) initCount--; if (initCount == 0) RebuildView(); }
        public void BestFitColumns() { foreach (var c in VisibleColumns.ToList()) c.BestFit(); }
        internal int CalcBestWidth(TreeListColumn c) { int w = TextRenderer.MeasureText(c.GetCaption(), Font).Width + 20; foreach (var n in GetNodeList().Take(500)) w = Math.Max(w, TextRenderer.MeasureText(GetDisplayText(n, c), Font).Width + 10); return w; }
        public void ShowPrintPreview() { using (var link = new XtraPrinting.PrintableComponentLink(new XtraPrinting.PrintingSystem()) { Component = this }) { link.CreateDocument(); link.ShowPreviewDialog(); } }
        public void Print() { using (var link = new XtraPrinting.PrintableComponentLink(new XtraPrinting.PrintingSystem()) { Component = this }) { link.CreateDocument(); link.Print(); } }
        bool XtraPrinting.IPrintable.HasPropertyEditor() => false;

        /// <summary>Captions and the rows of all nodes (indented by level), for printing.</summary>
        internal List<string[]> GetTable(out float[] widths)
        {
            var cols = VisibleColumns.ToList();
            widths = cols.Select(c => (float)c.Width).ToArray();
            var t = new List<string[]> { cols.Select(c => c.GetCaption()).ToArray() };
            foreach (var n in GetNodeList()) t.Add(cols.Select((c, i) => (i == 0 ? new string(' ', n.Level * 4) : "") + GetDisplayText(n, c)).ToArray());
            return t;
        }

        public event FocusedNodeChangedEventHandler FocusedNodeChanged;
        public event FocusedColumnChangedEventHandler FocusedColumnChanged;
        public event CellValueChangedEventHandler CellValueChanged;
        public event CellValueChangedEventHandler CellValueChanging;
        public event CustomColumnDisplayTextEventHandler CustomColumnDisplayText;
        public event GetNodeDisplayValueEventHandler GetNodeDisplayValue;
        public event GetCustomNodeCellStyleEventHandler NodeCellStyle;
        public event GetCustomNodeCellEditEventHandler CustomNodeCellEdit;
        public event CustomDrawNodeCellEventHandler CustomDrawNodeCell;
        public event GetStateImageEventHandler GetStateImage;
        public event GetSelectImageEventHandler GetSelectImage;
        public event CancelEventHandler ShowingEditor;
        public event EventHandler ShownEditor;
        public event EventHandler HiddenEditor;
        public event BaseContainerValidateEditorEventHandler ValidatingEditor;
        public event BeforeExpandEventHandler BeforeExpand;
        public event NodeEventHandler AfterExpand;
        public event NodeEventHandler AfterCollapse;
        public event NodeEventHandler AfterCheckNode;
        public event EventHandler SelectionChanged;
    }


    public delegate void FocusedNodeChangedEventHandler(object sender, FocusedNodeChangedEventArgs e);
    public class NodeEventArgs : EventArgs { public NodeEventArgs(TreeListNode node) { Node = node; } public TreeListNode Node { get; } }
    public delegate void NodeEventHandler(object sender, NodeEventArgs e);
    public class FocusedNodeChangedEventArgs : NodeEventArgs { public FocusedNodeChangedEventArgs(TreeListNode oldNode, TreeListNode node) : base(node) { OldNode = oldNode; } public TreeListNode OldNode { get; } }
    public delegate void BeforeExpandEventHandler(object sender, BeforeExpandEventArgs e);
    public class BeforeExpandEventArgs : NodeEventArgs { public BeforeExpandEventArgs(TreeListNode node) : base(node) { } public bool CanExpand { get; set; } = true; }
    public delegate void FocusedColumnChangedEventHandler(object sender, FocusedColumnChangedEventArgs e);
    public class FocusedColumnChangedEventArgs : EventArgs { public FocusedColumnChangedEventArgs(TreeListColumn column, TreeListColumn oldColumn) { Column = column; OldColumn = oldColumn; } public TreeListColumn Column { get; } public TreeListColumn OldColumn { get; } }

    public delegate void CellValueChangedEventHandler(object sender, CellValueChangedEventArgs e);
    public class CellValueChangedEventArgs : NodeEventArgs
    {
        public CellValueChangedEventArgs(TreeListColumn column, TreeListNode node, object value) : base(node) { Column = column; Value = value; }
        public TreeListColumn Column { get; }
        public object Value { get; }
    }
    public class ColumnChangedEventArgs : EventArgs { public ColumnChangedEventArgs(TreeListColumn column) { Column = column; } public TreeListColumn Column { get; } }

    public delegate void CustomColumnDisplayTextEventHandler(object sender, CustomColumnDisplayTextEventArgs e);
    public class CustomColumnDisplayTextEventArgs : EventArgs
    {
        public CustomColumnDisplayTextEventArgs(TreeListColumn column, TreeListNode node, object value, string displayText) { Column = column; Node = node; Value = value; DisplayText = displayText; }
        public TreeListColumn Column { get; }
        public TreeListNode Node { get; }
        public object Value { get; }
        public string DisplayText { get; set; }
    }

    public delegate void GetNodeDisplayValueEventHandler(object sender, GetNodeDisplayValueEventArgs e);
    public class GetNodeDisplayValueEventArgs : NodeEventArgs
    {
        public GetNodeDisplayValueEventArgs(TreeListColumn column, TreeListNode node) : base(node) { Column = column; }
        public TreeListColumn Column { get; }
        public object Value { get; set; }
    }

    public delegate void GetCustomNodeCellStyleEventHandler(object sender, GetCustomNodeCellStyleEventArgs e);
    public class GetCustomNodeCellStyleEventArgs : NodeEventArgs
    {
        public GetCustomNodeCellStyleEventArgs(TreeListColumn column, TreeListNode node, AppearanceObject appearance) : base(node) { Column = column; Appearance = appearance; }
        public TreeListColumn Column { get; }
        public AppearanceObject Appearance { get; }
    }

    public delegate void GetCustomNodeCellEditEventHandler(object sender, GetCustomNodeCellEditEventArgs e);
    public class GetCustomNodeCellEditEventArgs : NodeEventArgs
    {
        public GetCustomNodeCellEditEventArgs(TreeListColumn column, TreeListNode node, RepositoryItem item) : base(node) { Column = column; RepositoryItem = item; }
        public TreeListColumn Column { get; }
        public RepositoryItem RepositoryItem { get; set; }
    }

    public delegate void CustomDrawNodeCellEventHandler(object sender, CustomDrawNodeCellEventArgs e);
    public class CustomDrawNodeCellEventArgs : XtraGrid.Views.Base.CustomDrawEventArgs
    {
        public CustomDrawNodeCellEventArgs(GraphicsCache cache, Rectangle bounds, AppearanceObject appearance, TreeListNode node, TreeListColumn column, object cellValue, string text)
            : base(cache, bounds, appearance) { Node = node; Column = column; CellValue = cellValue; CellText = text; }
        public TreeListNode Node { get; }
        public TreeListColumn Column { get; }
        public object CellValue { get; }
        public string CellText { get; set; }
        /// <summary>
        /// This is a fresh, empty view info: its bounds, value and display text are not filled from
        /// the cell being drawn. DevExpress fills the view info for the cell.
        /// </summary>
        public XtraEditors.ViewInfo.TextEditViewInfo EditViewInfo { get; } = new XtraEditors.ViewInfo.TextEditViewInfo();
    }

    public delegate void GetStateImageEventHandler(object sender, GetStateImageEventArgs e);
    public class GetStateImageEventArgs : NodeEventArgs { public GetStateImageEventArgs(TreeListNode node) : base(node) { NodeImageIndex = node.StateImageIndex; } public int NodeImageIndex { get; set; } }
    public delegate void GetSelectImageEventHandler(object sender, GetSelectImageEventArgs e);
    public class GetSelectImageEventArgs : GetStateImageEventArgs { public GetSelectImageEventArgs(TreeListNode node, bool focused) : base(node) { FocusedNode = focused; NodeImageIndex = node.ImageIndex; } public bool FocusedNode { get; } }
}

namespace DevExpress.XtraEditors.ViewInfo
{
    /// <summary>Drawing information of a text cell.</summary>
    public class BaseEditViewInfo
    {
        public Rectangle Bounds { get; set; }
        public object EditValue { get; set; }
        public AppearanceObject PaintAppearance { get; } = new AppearanceObject();
        /// <summary>
        /// Both CalcViewInfo overloads do nothing in this stub, so Bounds and the other values stay
        /// as the caller set them. DevExpress computes the editor's layout here.
        /// </summary>
        public virtual void CalcViewInfo() { }
        public virtual void CalcViewInfo(Graphics g) { }
    }

    public class TextEditViewInfo : BaseEditViewInfo
    {
        /// <summary>Image drawn at the left of the text.</summary>
        public Image ContextImage { get; set; }
        /// <summary>The rectangle the text is drawn in (right of the context image).</summary>
        public Rectangle GetTextBounds() => ContextImage == null ? Bounds : new Rectangle(Bounds.X + ContextImage.Width + 2, Bounds.Y, Math.Max(0, Bounds.Width - ContextImage.Width - 2), Bounds.Height);
        public string DisplayText { get; set; } = "";
    }
}
