// Stand-in for the DevExpress library, written for this project: DevExpress.XtraEditors.Repository —
// the editor settings ("repository items") shared by stand-alone editors and grid/tree cells.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>Settings and events of an editor; a grid column's ColumnEdit shares one item among its cells.</summary>
    public class RepositoryItem : Component, ISupportInitialize
    {
        string nullText = "";
        bool readOnly;
        int updating;

        public string Name { get; set; } = "";
        public virtual string NullText { get => nullText; set { nullText = value ?? ""; OnPropertiesChanged(); } }
        public bool ReadOnly { get => readOnly; set { readOnly = value; OnPropertiesChanged(); } }
        public bool Enabled { get; set; } = true;
        public bool AllowFocused { get; set; } = true;
        public bool AutoHeight { get; set; } = true;
        public DefaultBoolean AllowNullInput { get; set; } = DefaultBoolean.Default;
        public BorderStyles BorderStyle { get; set; }
        public object Tag { get; set; }
        public AppearanceObject Appearance { get; } = new AppearanceObject();
        public AppearanceObject AppearanceDisabled { get; } = new AppearanceObject();
        public AppearanceObject AppearanceReadOnly { get; } = new AppearanceObject();
        public AppearanceObject AppearanceFocused { get; } = new AppearanceObject();
        public FormatInfo DisplayFormat { get; } = new FormatInfo();
        public FormatInfo EditFormat { get; } = new FormatInfo();
        public bool Editable => !ReadOnly;
        public string EditorTypeName => GetType().Name.Replace("RepositoryItem", "");

        /// <summary>The stand-alone editor that owns these settings; null for a grid/tree item.</summary>
        public BaseEdit OwnerEdit { get; internal set; }
        public bool IsLoading => updating > 0;

        public event EventHandler EditValueChanged;
        public event ChangingEventHandler EditValueChanging;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;
        public event KeyPressEventHandler KeyPress;
        public event EventHandler Leave;
        public event EventHandler Enter;
        public event EventHandler Click;
        public event EventHandler DoubleClick;
        public event MouseEventHandler MouseUp;
        public event CancelEventHandler Validating;
        public event CustomDisplayTextEventHandler CustomDisplayText;
        internal event EventHandler PropertiesChanged;

        public virtual void BeginUpdate() => updating++;
        public virtual void EndUpdate() { if (updating > 0) updating--; OnPropertiesChanged(); }
        public void BeginInit() => BeginUpdate();
        public void EndInit() => EndUpdate();

        protected internal void OnPropertiesChanged() { if (updating == 0) PropertiesChanged?.Invoke(this, EventArgs.Empty); }

        public virtual void Assign(RepositoryItem item)
        {
            if (item == null) return;
            BeginUpdate();
            Name = item.Name; nullText = item.nullText; readOnly = item.readOnly; Enabled = item.Enabled;
            AllowFocused = item.AllowFocused; AutoHeight = item.AutoHeight; AllowNullInput = item.AllowNullInput;
            BorderStyle = item.BorderStyle; Tag = item.Tag;
            Appearance.Assign(item.Appearance); AppearanceDisabled.Assign(item.AppearanceDisabled);
            AppearanceReadOnly.Assign(item.AppearanceReadOnly); AppearanceFocused.Assign(item.AppearanceFocused);
            DisplayFormat.Assign(item.DisplayFormat); EditFormat.Assign(item.EditFormat);
            EditValueChanged = item.EditValueChanged; EditValueChanging = item.EditValueChanging;
            KeyDown = item.KeyDown; KeyUp = item.KeyUp; KeyPress = item.KeyPress; Leave = item.Leave; Enter = item.Enter;
            Click = item.Click; DoubleClick = item.DoubleClick; MouseUp = item.MouseUp; Validating = item.Validating; CustomDisplayText = item.CustomDisplayText;
            EndUpdate();
        }

        /// <summary>Text shown for a value: DisplayFormat, NullText, then the CustomDisplayText handlers.</summary>
        public virtual string GetDisplayText(object editValue) => GetDisplayText(DisplayFormat, editValue);
        public virtual string GetDisplayText(FormatInfo format, object editValue)
        {
            string text = editValue == null || editValue is DBNull ? NullText : (format ?? DisplayFormat).GetDisplayText(editValue);
            return RaiseCustomDisplayText(editValue, text);
        }

        internal string RaiseCustomDisplayText(object value, string text)
        {
            if (CustomDisplayText == null) return text;
            var e = new CustomDisplayTextEventArgs(value, text);
            CustomDisplayText(OwnerEdit ?? (object)this, e);
            return e.DisplayText;
        }

        protected internal virtual void RaiseEditValueChanged(object sender, EventArgs e) => EditValueChanged?.Invoke(sender, e);
        protected internal virtual void RaiseEditValueChanging(object sender, ChangingEventArgs e) => EditValueChanging?.Invoke(sender, e);
        protected internal virtual void RaiseKeyDown(object sender, KeyEventArgs e) => KeyDown?.Invoke(sender, e);
        protected internal virtual void RaiseKeyUp(object sender, KeyEventArgs e) => KeyUp?.Invoke(sender, e);
        protected internal virtual void RaiseKeyPress(object sender, KeyPressEventArgs e) => KeyPress?.Invoke(sender, e);
        protected internal virtual void RaiseLeave(object sender, EventArgs e) => Leave?.Invoke(sender, e);
        protected internal virtual void RaiseEnter(object sender, EventArgs e) => Enter?.Invoke(sender, e);
        protected internal virtual void RaiseClick(object sender, EventArgs e) => Click?.Invoke(sender, e);
        protected internal virtual void RaiseDoubleClick(object sender, EventArgs e) => DoubleClick?.Invoke(sender, e);
        protected internal virtual void RaiseMouseUp(object sender, MouseEventArgs e) => MouseUp?.Invoke(sender, e);
        protected internal virtual void RaiseValidating(object sender, CancelEventArgs e) => Validating?.Invoke(sender, e);

        /// <summary>Makes the stand-alone editor for these settings (used for grid cells and by CreateEditor).</summary>
        public virtual BaseEdit CreateEditor() => new TextEdit();

        /// <summary>The DataGridView column kind that edits cells with these settings.</summary>
        internal virtual DataGridViewColumn CreateGridColumn() => new DataGridViewTextBoxColumn();

        internal virtual object ParseText(string text, Type valueType)
        {
            if (text == null) return null;
            if (valueType == null || valueType == typeof(object) || valueType == typeof(string)) return text;
            if (text.Length == 0) return null;
            var t = Nullable.GetUnderlyingType(valueType) ?? valueType;
            return TypeDescriptor.GetConverter(t).ConvertFromString(null, System.Globalization.CultureInfo.CurrentCulture, text);
        }
    }

    /// <summary>Input mask of a text editor (EditMask applied as the display format when asked).</summary>
    public class MaskProperties
    {
        public string EditMask { get; set; } = "";
        public Mask.MaskType MaskType { get; set; }
        public bool UseMaskAsDisplayFormat { get; set; }
        public bool IgnoreMaskBlank { get; set; } = true;
        public bool SaveLiteral { get; set; } = true;
        public bool ShowPlaceHolders { get; set; } = true;
        public bool BeepOnError { get; set; }
    }

    public class RepositoryItemCollection : CollectionBase
    {
        public RepositoryItem this[int index] => (RepositoryItem)List[index];
        public RepositoryItem this[string name] { get { foreach (RepositoryItem r in List) if (r.Name == name) return r; return null; } }
        public int Add(RepositoryItem item) => List.Contains(item) ? List.IndexOf(item) : List.Add(item);
        public RepositoryItem Add(string editorName)
        {
            var t = typeof(RepositoryItem).Assembly.GetType("DevExpress.XtraEditors.Repository.RepositoryItem" + editorName);
            var r = t != null ? (RepositoryItem)Activator.CreateInstance(t) : new RepositoryItemTextEdit();
            Add(r);
            return r;
        }
        public void AddRange(RepositoryItem[] items) { foreach (var i in items) Add(i); }
        public void Remove(RepositoryItem item) => List.Remove(item);
        public bool Contains(RepositoryItem item) => List.Contains(item);
    }

    public class RepositoryItemTextEdit : RepositoryItem
    {
        int maxLength;
        public int MaxLength { get => maxLength; set { maxLength = value; OnPropertiesChanged(); } }
        public CharacterCasing CharacterCasing { get; set; }
        public char PasswordChar { get; set; }
        public bool UseSystemPasswordChar { get; set; }
        public HorzAlignment HAlignment { get; set; }
        public MaskProperties Mask { get; } = new MaskProperties();
        public bool ValidateOnEnterKey { get; set; }
        public ContextImageOptions ContextImageOptions { get; } = new ContextImageOptions();
        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            if (item is RepositoryItemTextEdit t) { maxLength = t.maxLength; CharacterCasing = t.CharacterCasing; PasswordChar = t.PasswordChar; Mask.EditMask = t.Mask.EditMask; Mask.MaskType = t.Mask.MaskType; Mask.UseMaskAsDisplayFormat = t.Mask.UseMaskAsDisplayFormat; }
        }
        public override BaseEdit CreateEditor() => new TextEdit();
    }

    public class ContextImageOptions { public Image Image { get; set; } public Utils.Svg.SvgImage SvgImage { get; set; } public ContextImageAlignment Alignment { get; set; } }
    public enum ContextImageAlignment { Near, Far }

    /// <summary>
    /// This stub gives the memo settings no Assign override, so Assign leaves ScrollBars, WordWrap,
    /// LinesCount, AcceptsReturn and AcceptsTab at their own values; DevExpress's Assign copies
    /// these from the source item as well.
    /// </summary>
    public class RepositoryItemMemoEdit : RepositoryItemTextEdit
    {
        public ScrollBars ScrollBars { get; set; } = ScrollBars.Vertical;
        public bool WordWrap { get; set; } = true;
        public int LinesCount { get; set; }
        public bool AcceptsReturn { get; set; } = true;
        public bool AcceptsTab { get; set; }
        public override BaseEdit CreateEditor() => new MemoEdit();
    }

    public class RepositoryItemButtonEdit : RepositoryItemTextEdit
    {
        TextEditStyles textEditStyle;
        public RepositoryItemButtonEdit()
        {
            Buttons.Changed += (s, e) => OnPropertiesChanged();
            CreateDefaultButton();
        }
        protected virtual void CreateDefaultButton() => Buttons.Add(new EditorButton(ButtonPredefines.Ellipsis));
        public EditorButtonCollection Buttons { get; } = new EditorButtonCollection();
        public TextEditStyles TextEditStyle { get => textEditStyle; set { textEditStyle = value; OnPropertiesChanged(); } }
        public int ActionButtonIndex { get; set; }
        public event ButtonPressedEventHandler ButtonClick;
        public event ButtonPressedEventHandler ButtonPressed;
        protected internal void RaiseButtonClick(object sender, ButtonPressedEventArgs e) => ButtonClick?.Invoke(sender, e);
        protected internal void RaiseButtonPressed(object sender, ButtonPressedEventArgs e) => ButtonPressed?.Invoke(sender, e);
        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            if (item is RepositoryItemButtonEdit b) { Buttons.Assign(b.Buttons); textEditStyle = b.textEditStyle; ActionButtonIndex = b.ActionButtonIndex; ButtonClick = b.ButtonClick; ButtonPressed = b.ButtonPressed; }
        }
        public override BaseEdit CreateEditor() => new ButtonEdit();
    }

    public class RepositoryItemPopupBase : RepositoryItemButtonEdit
    {
        protected override void CreateDefaultButton() => Buttons.Add(new EditorButton(ButtonPredefines.Combo));
        public new PopupBaseEdit OwnerEdit => base.OwnerEdit as PopupBaseEdit;
        public bool PopupSizeable { get; set; } = true;
        public bool ShowDropDown { get; set; } = true;
        public bool ShowPopupShadow { get; set; } = true;
        public Size PopupFormMinSize { get; set; }
        public Size PopupFormSize { get; set; }
        public ResizeMode PopupResizeMode { get; set; }
        public KeyShortcut CloseUpKey { get; set; } = new KeyShortcut(Keys.F4);
        public event CancelEventHandler QueryPopUp;
        public event CloseUpEventHandler CloseUp;
        public event EventHandler Popup;
        public event EventHandler Closed;
        protected internal void RaiseQueryPopUp(object sender, CancelEventArgs e) => QueryPopUp?.Invoke(sender, e);
        protected internal void RaiseCloseUp(object sender, CloseUpEventArgs e) => CloseUp?.Invoke(sender, e);
        protected internal void RaisePopup(object sender, EventArgs e) => Popup?.Invoke(sender, e);
        protected internal void RaiseClosed(object sender, EventArgs e) => Closed?.Invoke(sender, e);
        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            // Of the pop-up settings, only PopupSizeable and the four pop-up events are copied
            // here. ShowDropDown, PopupFormSize, PopupFormMinSize, CloseUpKey and the rest keep
            // their own values, unlike DevExpress, whose Assign copies every setting of the source
            // item.
            if (item is RepositoryItemPopupBase p) { PopupSizeable = p.PopupSizeable; QueryPopUp = p.QueryPopUp; CloseUp = p.CloseUp; Popup = p.Popup; Closed = p.Closed; }
        }
    }

    public class RepositoryItemComboBox : RepositoryItemPopupBase
    {
        public RepositoryItemComboBox() { Items.CollectionChanged += (s, e) => OnPropertiesChanged(); }
        public ComboBoxItemCollection Items { get; } = new ComboBoxItemCollection();
        public int DropDownRows { get; set; } = 7;
        public bool Sorted { get; set; }
        public bool CycleOnDblClick { get; set; } = true;
        public bool AutoComplete { get; set; } = true;
        public event EventHandler SelectedIndexChanged;
        public event EventHandler SelectedValueChanged;
        protected internal void RaiseSelectedIndexChanged(object sender, EventArgs e) { SelectedIndexChanged?.Invoke(sender, e); SelectedValueChanged?.Invoke(sender, e); }
        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            if (item is RepositoryItemComboBox c) { Items.Clear(); foreach (var i in c.Items) Items.Add(i); DropDownRows = c.DropDownRows; Sorted = c.Sorted; SelectedIndexChanged = c.SelectedIndexChanged; }
        }
        public override BaseEdit CreateEditor() => new ComboBoxEdit();
        internal override DataGridViewColumn CreateGridColumn()
        {
            var col = new DataGridViewComboBoxColumn { DisplayStyle = DataGridViewComboBoxDisplayStyle.Nothing, FlatStyle = FlatStyle.Flat };
            foreach (var i in Items) col.Items.Add(i);
            return col;
        }
    }

    public class RepositoryItemMRUEdit : RepositoryItemComboBox
    {
        public int MaxItemCount { get; set; } = 7;
        public override BaseEdit CreateEditor() => new MRUEdit();
    }

    public class RepositoryItemDateEdit : RepositoryItemPopupBase
    {
        public DateTime MinValue { get; set; } = DateTime.MinValue;
        public DateTime MaxValue { get; set; } = DateTime.MinValue;
        public DateTime NullDate { get; set; } = DateTime.MinValue;
        public string EditMask { get => Mask.EditMask; set => Mask.EditMask = value; }
        public bool ShowClear { get; set; } = true;
        public bool ShowToday { get; set; } = true;
        public override BaseEdit CreateEditor() => new DateEdit();
    }

    public class RepositoryItemSpinEdit : RepositoryItemButtonEdit
    {
        protected override void CreateDefaultButton() { }
        public decimal MinValue { get; set; }
        public decimal MaxValue { get; set; }
        public decimal Increment { get; set; } = 1;
        public bool IsFloatValue { get; set; } = true;
        public string EditMask { get => Mask.EditMask; set => Mask.EditMask = value; }
        public override BaseEdit CreateEditor() => new SpinEdit();
    }

    public class RepositoryItemCheckEdit : RepositoryItem
    {
        public object ValueChecked { get; set; } = true;
        public object ValueUnchecked { get; set; } = false;
        public object ValueGrayed { get; set; }
        public string Caption { get; set; } = "";
        public bool AllowGrayed { get; set; }
        public CheckBoxStyle CheckStyle { get; set; }
        public HorzAlignment GlyphAlignment { get; set; }
        public VertAlignment GlyphVAlignment { get; set; }
        public CheckBoxOptions CheckBoxOptions { get; } = new CheckBoxOptions();
        public StyleIndeterminate NullStyle { get; set; }
        public CheckEditImageOptions ImageOptions { get; } = new CheckEditImageOptions();
        public event EventHandler CheckedChanged;
        public event EventHandler CheckStateChanged;
        protected internal void RaiseCheckedChanged(object sender, EventArgs e) { CheckedChanged?.Invoke(sender, e); CheckStateChanged?.Invoke(sender, e); }
        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            // Only these check settings and CheckedChanged are copied here. GlyphAlignment,
            // GlyphVAlignment, NullStyle and the CheckStateChanged handlers stay as they were,
            // unlike DevExpress, whose Assign copies them too.
            if (item is RepositoryItemCheckEdit c) { ValueChecked = c.ValueChecked; ValueUnchecked = c.ValueUnchecked; ValueGrayed = c.ValueGrayed; Caption = c.Caption; AllowGrayed = c.AllowGrayed; CheckStyle = c.CheckStyle; CheckedChanged = c.CheckedChanged; }
        }
        public override BaseEdit CreateEditor() => new CheckEdit();
        internal override DataGridViewColumn CreateGridColumn() => new DataGridViewCheckBoxColumn { ThreeState = AllowGrayed, TrueValue = ValueChecked, FalseValue = ValueUnchecked, IndeterminateValue = ValueGrayed };
        internal bool IsChecked(object value) => value != null && (Equals(value, ValueChecked) || (value is bool b && b && Equals(ValueChecked, true)));
    }

    /// <summary>The glyphs a check editor shows for its checked, unchecked and grayed states.</summary>
    public class CheckEditImageOptions
    {
        public System.Drawing.Image ImageChecked { get; set; }
        public System.Drawing.Image ImageUnchecked { get; set; }
        public System.Drawing.Image ImageGrayed { get; set; }
    }

    public class CheckBoxOptions { public CheckBoxStyle Style { get; set; } public Utils.Svg.SvgImage SvgImageChecked { get; set; } public Utils.Svg.SvgImage SvgImageUnchecked { get; set; } }

    public enum StyleIndeterminate { Unchecked, Checked, Inactive, InactiveChecked }

    /// <summary>Settings of a LookUpEdit: a list (DataSource) whose ValueMember is stored and DisplayMember shown.</summary>
    public class RepositoryItemLookUpEditBase : RepositoryItemPopupBase
    {
        object dataSource;
        string displayMember = "", valueMember = "";

        public object DataSource { get => dataSource; set { dataSource = value; OnDataSourceChanged(); OnPropertiesChanged(); } }
        public string DisplayMember { get => displayMember; set { displayMember = value ?? ""; OnPropertiesChanged(); } }
        public string ValueMember { get => valueMember; set { valueMember = value ?? ""; OnPropertiesChanged(); } }
        public bool ImmediatePopup { get; set; }
        public SearchMode SearchMode { get; set; }
        public bool CaseSensitiveSearch { get; set; }
        public int AutoSearchColumnIndex { get; set; }
        public int PopupWidth { get; set; }
        public int DropDownRows { get; set; } = 7;
        public BestFitMode BestFitMode { get; set; }
        public bool ShowHeader { get; set; } = true;
        public bool ShowFooter { get; set; } = true;
        public bool ShowLines { get; set; } = true;
        public bool ThrowExceptionOnInvalidLookUpEditValueType { get; set; }
        public bool AutoComplete { get; set; } = true;
        public event ProcessNewValueEventHandler ProcessNewValue;
        protected internal bool RaiseProcessNewValue(object sender, ProcessNewValueEventArgs e) { ProcessNewValue?.Invoke(sender, e); return e.Handled; }

        protected virtual void OnDataSourceChanged() { }

        /// <summary>The rows of the data source as a list.</summary>
        internal IList GetRows()
        {
            if (dataSource == null) return new object[0];
            return ListBindingHelper.GetList(dataSource) as IList ?? new ArrayList(ListBindingHelper.GetList(dataSource) is IEnumerable e ? new ArrayList(Enumerate(e)) : new ArrayList());
        }
        static ICollection Enumerate(IEnumerable e) { var l = new ArrayList(); foreach (var o in e) l.Add(o); return l; }

        internal PropertyDescriptorCollection GetRowProperties() => ListBindingHelper.GetListItemProperties(dataSource);

        internal static object GetMemberValue(object row, string member, PropertyDescriptorCollection props)
        {
            if (row == null) return null;
            if (string.IsNullOrEmpty(member)) return row;
            var pd = props?.Find(member, true) ?? TypeDescriptor.GetProperties(row).Find(member, true);
            return pd?.GetValue(row);
        }

        public object GetKeyValue(int rowIndex)
        {
            var rows = GetRows();
            return rowIndex >= 0 && rowIndex < rows.Count ? GetMemberValue(rows[rowIndex], ValueMember, GetRowProperties()) : null;
        }

        public int GetDataSourceRowIndexByKeyValue(object keyValue)
        {
            if (keyValue == null || keyValue is DBNull) return -1;
            var rows = GetRows(); var props = GetRowProperties();
            for (int i = 0; i < rows.Count; i++)
            {
                var v = GetMemberValue(rows[i], ValueMember, props);
                if (Equals(v, keyValue) || (v != null && keyValue != null && v.ToString() == keyValue.ToString() && v.GetType() == keyValue.GetType())) return i;
            }
            return -1;
        }

        public object GetDataSourceRowByKeyValue(object keyValue)
        {
            int i = GetDataSourceRowIndexByKeyValue(keyValue);
            return i < 0 ? null : GetRows()[i];
        }

        public object GetDataSourceValue(string fieldName, int rowIndex)
        {
            var rows = GetRows();
            return rowIndex >= 0 && rowIndex < rows.Count ? GetMemberValue(rows[rowIndex], fieldName, GetRowProperties()) : null;
        }

        public virtual object GetDisplayValueByKeyValue(object keyValue)
        {
            int i = GetDataSourceRowIndexByKeyValue(keyValue);
            return i < 0 ? null : GetMemberValue(GetRows()[i], DisplayMember, GetRowProperties());
        }

        public virtual object GetKeyValueByDisplayText(string displayText)
        {
            var rows = GetRows(); var props = GetRowProperties();
            foreach (var r in rows)
                if (string.Equals(Convert.ToString(GetMemberValue(r, DisplayMember, props)), displayText, CaseSensitiveSearch ? StringComparison.CurrentCulture : StringComparison.CurrentCultureIgnoreCase))
                    return GetMemberValue(r, ValueMember, props);
            return null;
        }

        public override string GetDisplayText(FormatInfo format, object editValue)
        {
            string text;
            if (editValue == null || editValue is DBNull) text = NullText;
            else
            {
                var dv = GetDataSourceRowIndexByKeyValue(editValue) >= 0 ? GetDisplayValueByKeyValue(editValue) : (dataSource == null ? editValue : null);
                text = dv == null ? NullText : (format ?? DisplayFormat).GetDisplayText(dv);
            }
            return RaiseCustomDisplayText(editValue, text);
        }

        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            if (item is RepositoryItemLookUpEditBase l)
            {
                dataSource = l.dataSource; displayMember = l.displayMember; valueMember = l.valueMember; ImmediatePopup = l.ImmediatePopup;
                SearchMode = l.SearchMode; CaseSensitiveSearch = l.CaseSensitiveSearch; PopupWidth = l.PopupWidth; DropDownRows = l.DropDownRows;
                ProcessNewValue = l.ProcessNewValue;
            }
        }

        internal override DataGridViewColumn CreateGridColumn() => new DataGridViewTextBoxColumn();
    }

    public delegate void ProcessNewValueEventHandler(object sender, ProcessNewValueEventArgs e);
    public class ProcessNewValueEventArgs : EventArgs
    {
        public ProcessNewValueEventArgs(object displayValue) { DisplayValue = displayValue; }
        public object DisplayValue { get; set; }
        public bool Handled { get; set; }
    }

    public class RepositoryItemLookUpEdit : RepositoryItemLookUpEditBase
    {
        public LookUpColumnInfoCollection Columns { get; } = new LookUpColumnInfoCollection();
        public new LookUpEdit OwnerEdit => base.OwnerEdit as LookUpEdit;
        public int BestFitRowCount { get; set; }
        public HeaderClickMode HeaderClickMode { get; set; }
        public event DevExpress.XtraEditors.Popup.LookUpCustomDrawCellArgsHandler CustomDrawCell;
        protected internal bool HasCustomDrawCell => CustomDrawCell != null;
        protected internal void RaiseCustomDrawCell(object sender, DevExpress.XtraEditors.Popup.LookUpCustomDrawCellArgs e) => CustomDrawCell?.Invoke(sender, e);

        /// <summary>Makes a column per public property of the data source rows.</summary>
        public void PopulateColumns()
        {
            Columns.Clear();
            var props = GetRowProperties();
            if (props == null) return;
            foreach (PropertyDescriptor pd in props) Columns.Add(new LookUpColumnInfo(pd.Name, pd.DisplayName));
        }
        public void ForceInitialize() { if (Columns.Count == 0 && DataSource != null) PopulateColumns(); }
        /// <summary>
        /// BestFit has an empty body in this stub, so column widths never change; in DevExpress it
        /// resizes the drop-down's columns to fit their content.
        /// </summary>
        public void BestFit() { }

        public override void Assign(RepositoryItem item)
        {
            base.Assign(item);
            if (item is RepositoryItemLookUpEdit l)
            {
                Columns.Clear();
                foreach (LookUpColumnInfo c in l.Columns) Columns.Add(new LookUpColumnInfo(c.FieldName, c.Width, c.Caption) { Visible = c.Visible, FormatString = c.FormatString, FormatType = c.FormatType });
                BestFitRowCount = l.BestFitRowCount; CustomDrawCell = l.CustomDrawCell;
            }
        }
        public override BaseEdit CreateEditor() => new LookUpEdit();
    }

    public class RepositoryItemMemoExEdit : RepositoryItemPopupBase
    {
        public ScrollBars ScrollBars { get; set; } = ScrollBars.Vertical;
        public bool WordWrap { get; set; } = true;
        public bool ShowIcon { get; set; } = true;
        public int MaxLength { get; set; }
        public object Images { get; set; }
        public override BaseEdit CreateEditor() => new MemoExEdit();
    }

    /// <summary>Settings of a CheckedComboBoxEdit: the value is the checked items joined by SeparatorChar.</summary>
    public class RepositoryItemCheckedComboBoxEdit : RepositoryItemPopupBase
    {
        public CheckedListBoxItemCollection Items { get; } = new CheckedListBoxItemCollection();
        public char SeparatorChar { get; set; } = ',';
        public string SelectAllItemCaption { get; set; } = "(Select All)";
        public bool SelectAllItemVisible { get; set; } = true;
        public object DataSource { get; set; }
        public string DisplayMember { get; set; } = "";
        public string ValueMember { get; set; } = "";
        public int DropDownRows { get; set; } = 7;
        public bool ShowButtons { get; set; } = true;
        public bool IncrementalSearch { get; set; }
        public bool SynchronizeEditValueWithCheckedItems { get; set; } = true;
        public bool ForceUpdateEditValue { get; set; }

        /// <summary>The checked values, separated by SeparatorChar and a space.</summary>
        public object GetCheckedItems()
        {
            var sb = new System.Text.StringBuilder();
            foreach (CheckedListBoxItem i in Items)
                if (i.CheckState == CheckState.Checked) { if (sb.Length > 0) sb.Append(SeparatorChar).Append(' '); sb.Append(Convert.ToString(i.Value)); }
            return sb.ToString();
        }

        internal void SetCheckedFromValue(object editValue)
        {
            var parts = Convert.ToString(editValue ?? "").Split(SeparatorChar);
            var set = new System.Collections.Generic.HashSet<string>();
            foreach (var p in parts) if (p.Trim().Length > 0) set.Add(p.Trim());
            foreach (CheckedListBoxItem i in Items) i.CheckState = set.Contains(Convert.ToString(i.Value).Trim()) ? CheckState.Checked : CheckState.Unchecked;
        }

        public override string GetDisplayText(FormatInfo format, object editValue)
        {
            if (editValue == null || editValue is DBNull || Convert.ToString(editValue).Length == 0) return RaiseCustomDisplayText(editValue, NullText);
            var parts = Convert.ToString(editValue).Split(SeparatorChar);
            var texts = new System.Collections.Generic.List<string>();
            foreach (var p in parts)
            {
                var it = Items[(object)p.Trim()];
                texts.Add(it != null ? it.ToString() : p.Trim());
            }
            return RaiseCustomDisplayText(editValue, string.Join(SeparatorChar + " ", texts));
        }
        public override BaseEdit CreateEditor() => new CheckedComboBoxEdit();
    }

    /// <summary>Settings of a rich-text cell editor: the value is RTF text, shown as plain text.</summary>
    public class RepositoryItemRichTextEdit : RepositoryItem
    {
        public override string GetDisplayText(FormatInfo format, object editValue)
        {
            string s = Convert.ToString(editValue ?? "");
            if (s.StartsWith("{\\rtf"))
                using (var rtb = new RichTextBox()) { try { rtb.Rtf = s; s = rtb.Text; } catch (ArgumentException) { } }
            return RaiseCustomDisplayText(editValue, s);
        }
    }
}

namespace DevExpress.XtraEditors.Popup
{
    public delegate void LookUpCustomDrawCellArgsHandler(object sender, LookUpCustomDrawCellArgs e);
    /// <summary>Drawing of one cell of a LookUpEdit drop-down row.</summary>
    public class LookUpCustomDrawCellArgs : XtraGrid.Views.Base.CustomDrawEventArgs
    {
        public LookUpCustomDrawCellArgs(DevExpress.Utils.GraphicsCache cache, System.Drawing.Rectangle bounds, DevExpress.Utils.AppearanceObject appearance, object row, DevExpress.XtraEditors.Controls.LookUpColumnInfo column, string displayText)
            : base(cache, bounds, appearance) { Row = row; Column = column; DisplayText = displayText; }
        public object Row { get; }
        public int RowIndex { get; set; }
        public DevExpress.XtraEditors.Controls.LookUpColumnInfo Column { get; }
        public string DisplayText { get; set; }
    }
}

namespace DevExpress.XtraEditors.Mask
{
    public enum MaskType { None, DateTime, DateTimeAdvancingCaret, Numeric, RegEx, Regular, Simple, Custom, TimeSpan }
}
