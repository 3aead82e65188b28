// Stand-in for the DevExpress library, written for this project: DevExpress.XtraEditors.Controls types
// (editor buttons, lookup columns, list items, editor event arguments).
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines { Ellipsis, Delete, OK, Plus, Minus, Redo, Undo, Down, Up, Left, Right, Combo, Close, Separator, Clear, Search, DropDown, SpinUp, SpinDown, SpinLeft, SpinRight, Glyph }
    public enum SearchMode { AutoFilter, AutoComplete, OnlyInPopup, AutoSearch }
    public enum TextEditStyles { Standard, DisableTextEditor, HideTextEditor }
    public enum BorderStyles { Default, NoBorder, Simple, Flat, HotFlat, UltraFlat, Style3D, Office2003 }
    public enum BestFitMode { None, BestFit, BestFitResizePopup }
    public enum CheckBoxStyle { Default, Standard, Radio, Custom, SvgToggle, SvgToggle1, SvgCheckBox1, SvgRadio1 }
    public enum HeaderClickMode { Sorting, AutoSearch }
    public enum ResizeMode { Default, FrameResize, LiveResize }
    public enum PopupFilterMode { Default, StartsWith, Contains }

    /// <summary>A button at the side of a ButtonEdit / LookUpEdit.</summary>
    public class EditorButton
    {
        public EditorButton() : this(ButtonPredefines.Ellipsis) { }
        public EditorButton(ButtonPredefines kind) { Kind = kind; }
        public EditorButton(ButtonPredefines kind, string caption) { Kind = kind; Caption = caption; }
        public ButtonPredefines Kind { get; set; }
        public string Caption { get; set; } = "";
        public Image Image { get; set; }
        public ImageLocation ImageLocation { get; set; }
        public bool Enabled { get; set; } = true;
        public bool Visible { get; set; } = true;
        public string ToolTip { get; set; } = "";
        public object Tag { get; set; }
        public int Index { get; internal set; }
        internal EditorButtonCollection Collection;
        public override string ToString() => Caption.Length > 0 ? Caption : Kind == ButtonPredefines.Ellipsis ? "..." : Kind == ButtonPredefines.Combo || Kind == ButtonPredefines.DropDown ? "\u25BE" : Kind.ToString();
    }

    public class EditorButtonCollection : CollectionBase, IEnumerable<EditorButton>
    {
        public void Insert(int index, EditorButton button) { button.Collection = this; List.Insert(index, button); for (int i = 0; i < List.Count; i++) this[i].Index = i; Changed?.Invoke(this, EventArgs.Empty); }
        public new IEnumerator<EditorButton> GetEnumerator() { foreach (EditorButton b in List) yield return b; }
        IEnumerator<EditorButton> IEnumerable<EditorButton>.GetEnumerator() => GetEnumerator();
        public EditorButton this[int index] => (EditorButton)List[index];
        internal event EventHandler Changed;
        public int Add(EditorButton button) { button.Collection = this; button.Index = List.Count; int i = List.Add(button); Changed?.Invoke(this, EventArgs.Empty); return i; }
        public void AddRange(EditorButton[] buttons) { foreach (var b in buttons) Add(b); }
        public int IndexOf(EditorButton b) => List.IndexOf(b);
        public int VisibleCount { get { int n = 0; foreach (EditorButton b in List) if (b.Visible) n++; return n; } }
        protected override void OnRemoveComplete(int index, object value) { for (int i = 0; i < List.Count; i++) this[i].Index = i; Changed?.Invoke(this, EventArgs.Empty); }
        protected override void OnClearComplete() => Changed?.Invoke(this, EventArgs.Empty);
        internal void Assign(EditorButtonCollection source)
        {
            Clear();
            foreach (EditorButton b in source) Add(new EditorButton(b.Kind, b.Caption) { Image = b.Image, ImageLocation = b.ImageLocation, Enabled = b.Enabled, Visible = b.Visible, ToolTip = b.ToolTip, Tag = b.Tag });
        }
    }

    public delegate void ButtonPressedEventHandler(object sender, ButtonPressedEventArgs e);
    public class ButtonPressedEventArgs : EventArgs
    {
        public ButtonPressedEventArgs(EditorButton button) { Button = button; }
        public EditorButton Button { get; }
    }

    /// <summary>A column of a LookUpEdit's drop-down list.</summary>
    public class LookUpColumnInfo
    {
        public LookUpColumnInfo() { }
        public LookUpColumnInfo(string fieldName) { FieldName = fieldName; Caption = fieldName; }
        public LookUpColumnInfo(string fieldName, int width) : this(fieldName) { Width = width; }
        public LookUpColumnInfo(string fieldName, string caption) : this(fieldName) { Caption = caption; }
        public LookUpColumnInfo(string fieldName, int width, string caption) : this(fieldName) { Width = width; Caption = caption; }
        public LookUpColumnInfo(string fieldName, string caption, int width) : this(fieldName) { Width = width; Caption = caption; }
        public string FieldName { get; set; } = "";
        public string Caption { get; set; } = "";
        public int Width { get; set; } = 20;
        public bool Visible { get; set; } = true;
        public Utils.FormatType FormatType { get; set; }
        public string FormatString { get; set; } = "";
        public Utils.HorzAlignment Alignment { get; set; }
        public Data.ColumnSortOrder SortOrder { get; set; }
    }

    public class LookUpColumnInfoCollection : CollectionBase
    {
        public LookUpColumnInfo this[int index] => (LookUpColumnInfo)List[index];
        public LookUpColumnInfo this[string fieldName] { get { foreach (LookUpColumnInfo c in List) if (c.FieldName == fieldName) return c; return null; } }
        public int Add(LookUpColumnInfo column) => List.Add(column);
        public void AddRange(LookUpColumnInfo[] columns) { foreach (var c in columns) Add(c); }
        public void Remove(LookUpColumnInfo column) => List.Remove(column);
        public int VisibleCount { get { int n = 0; foreach (LookUpColumnInfo c in List) if (c.Visible) n++; return n; } }
    }

    /// <summary>Items of a ComboBoxEdit.</summary>
    public class ComboBoxItemCollection : CollectionBase
    {
        public event CollectionChangeEventHandler CollectionChanged;
        public object this[int index] { get => List[index]; set => List[index] = value; }
        public int Add(object item) => List.Add(item);
        public void AddRange(object[] items) { BeginUpdate(); foreach (var i in items) List.Add(i); EndUpdate(); }
        public void AddRange(ICollection items) { BeginUpdate(); foreach (var i in items) List.Add(i); EndUpdate(); }
        public void Insert(int index, object item) => List.Insert(index, item);
        public void Remove(object item) => List.Remove(item);
        public bool Contains(object item) => List.Contains(item);
        public int IndexOf(object item) => List.IndexOf(item);
        int updating;
        public void BeginUpdate() => updating++;
        public void EndUpdate() { if (--updating <= 0) { updating = 0; Changed(); } }
        void Changed() { if (updating == 0) CollectionChanged?.Invoke(this, new CollectionChangeEventArgs(CollectionChangeAction.Refresh, null)); }
        protected override void OnInsertComplete(int index, object value) => Changed();
        protected override void OnRemoveComplete(int index, object value) => Changed();
        protected override void OnClearComplete() => Changed();
        protected override void OnSetComplete(int index, object oldValue, object newValue) => Changed();
    }

    /// <summary>An item of a checked list (CheckedComboBoxEdit).</summary>
    public class CheckedListBoxItem
    {
        public CheckedListBoxItem() { }
        public CheckedListBoxItem(object value) { Value = value; }
        public CheckedListBoxItem(object value, bool isChecked) { Value = value; CheckState = isChecked ? System.Windows.Forms.CheckState.Checked : System.Windows.Forms.CheckState.Unchecked; }
        public CheckedListBoxItem(object value, string description) { Value = value; Description = description; }
        public CheckedListBoxItem(object value, string description, System.Windows.Forms.CheckState state) { Value = value; Description = description; CheckState = state; }
        public CheckedListBoxItem(object value, string description, System.Windows.Forms.CheckState state, bool enabled) : this(value, description, state) { Enabled = enabled; }
        public object Value { get; set; }
        public string Description { get; set; }
        public System.Windows.Forms.CheckState CheckState { get; set; }
        public bool Enabled { get; set; } = true;
        public object Tag { get; set; }
        public override string ToString() => !string.IsNullOrEmpty(Description) ? Description : Convert.ToString(Value);
    }

    public class CheckedListBoxItemCollection : CollectionBase
    {
        public CheckedListBoxItem this[int index] => (CheckedListBoxItem)List[index];
        public CheckedListBoxItem this[object value] { get { foreach (CheckedListBoxItem i in List) if (Equals(i.Value, value)) return i; return null; } }
        public int Add(CheckedListBoxItem item) => List.Add(item);
        public int Add(object value) => List.Add(value as CheckedListBoxItem ?? new CheckedListBoxItem(value));
        public int Add(object value, bool isChecked) => List.Add(new CheckedListBoxItem(value, isChecked));
        public int Add(object value, string description) => List.Add(new CheckedListBoxItem(value, description));
        public int Add(object value, string description, System.Windows.Forms.CheckState state, bool enabled) => List.Add(new CheckedListBoxItem(value, description, state, enabled));
        public void AddRange(CheckedListBoxItem[] items) { foreach (var i in items) List.Add(i); }
        public void Remove(CheckedListBoxItem item) => List.Remove(item);
        /// <summary>
        /// BeginUpdate and EndUpdate have empty bodies in this stub, and the collection raises no
        /// change event for them to hold back. The DevExpress collection uses the pair to batch its
        /// change notifications until EndUpdate.
        /// </summary>
        public void BeginUpdate() { }
        public void EndUpdate() { }
        /// <summary>
        /// Yields the checked CheckedListBoxItem objects themselves, whereas the DevExpress method
        /// returns a list of their Value objects.
        /// </summary>
        public IEnumerable<CheckedListBoxItem> GetCheckedValues() { foreach (CheckedListBoxItem i in List) if (i.CheckState == System.Windows.Forms.CheckState.Checked) yield return i; }
    }

    public delegate void ChangingEventHandler(object sender, ChangingEventArgs e);
    public class ChangingEventArgs : CancelEventArgs
    {
        public ChangingEventArgs(object oldValue, object newValue) { OldValue = oldValue; NewValue = newValue; }
        public ChangingEventArgs(object oldValue, object newValue, bool cancel) : base(cancel) { OldValue = oldValue; NewValue = newValue; }
        public object OldValue { get; }
        public object NewValue { get; set; }
    }

    public delegate void CloseUpEventHandler(object sender, CloseUpEventArgs e);
    public class CloseUpEventArgs : EventArgs
    {
        public CloseUpEventArgs(bool acceptValue) { AcceptValue = acceptValue; }
        public CloseUpEventArgs(object value, bool acceptValue) { Value = value; AcceptValue = acceptValue; }
        public object Value { get; set; }
        public bool AcceptValue { get; set; }
        /// <summary>
        /// The stub editors never set CloseMode, so it stays Normal. DevExpress editors fill it
        /// with the actual cause of the close, such as Cancel or ButtonClick.
        /// </summary>
        public PopupCloseMode CloseMode { get; set; }
    }
    public enum PopupCloseMode { Normal, Cancel, Immediate, ButtonClick, CloseUpKey }

    public delegate void CustomDisplayTextEventHandler(object sender, CustomDisplayTextEventArgs e);
    public class CustomDisplayTextEventArgs : EventArgs
    {
        public CustomDisplayTextEventArgs(object value, string displayText) { Value = value; DisplayText = displayText; }
        public object Value { get; }
        public string DisplayText { get; set; }
    }
}

namespace DevExpress.XtraEditors
{
    public enum ImageLocation { Default, TopCenter, TopLeft, TopRight, MiddleCenter, MiddleLeft, MiddleRight, BottomCenter, BottomLeft, BottomRight }
    public enum DropDownArrowStyle { Default, SplitButton, Show, Hide }
}
