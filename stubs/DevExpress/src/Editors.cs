// Stand-in for the DevExpress library, written for this project: DevExpress.XtraEditors editors, each
// hosting the Windows Forms control that does the same work (TextBox, ComboBox, DateTimePicker, ...).
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>Base of the editors: an EditValue, its Properties (repository item) and an inner WinForms control.</summary>
    [DefaultEvent("EditValueChanged")]
    public class BaseEdit : Control, ISupportInitialize
    {
        readonly RepositoryItem properties;
        object editValue;
        internal bool Syncing;
        internal Control Inner;
        static ErrorProvider errorProvider;
        string errorText = "";

        public BaseEdit()
        {
            properties = CreateRepositoryItem();
            properties.OwnerEdit = this;
            properties.PropertiesChanged += (s, e) => OnPropertiesChanged();
            Inner = CreateInnerControl();
            if (Inner != null)
            {
                Inner.Dock = DockStyle.Fill;
                Inner.KeyDown += (s, e) => OnKeyDown(e);
                Inner.KeyUp += (s, e) => OnKeyUp(e);
                Inner.KeyPress += (s, e) => OnKeyPress(e);
                Inner.Click += (s, e) => OnClick(e);
                Inner.DoubleClick += (s, e) => OnDoubleClick(e);
                Inner.MouseDown += (s, e) => OnMouseDown(e);
                Inner.MouseUp += (s, e) => OnMouseUp(e);
                Controls.Add(Inner);
            }
            Size = DefaultSize;
        }

        protected override Size DefaultSize => new Size(100, 20);
        protected virtual RepositoryItem CreateRepositoryItem() => new RepositoryItem();
        internal virtual Control CreateInnerControl() => null;

        public RepositoryItem Properties => properties;
        public virtual string EditorTypeName => GetType().Name;

        public virtual object EditValue
        {
            get => editValue;
            set => SetEditValue(value, false);
        }

        public object OldEditValue { get; private set; }
        public bool IsModified { get; set; }
        /// <summary>
        /// A bool fixed at false in this stub. In DevExpress, InplaceType is an enum value telling
        /// whether the editor stands alone or is hosted inside a container such as a grid.
        /// </summary>
        public bool InplaceType => false;
        public bool EditorContainsFocus => ContainsFocus;
        public bool IsEditorActive => ContainsFocus;

        /// <summary>Sets the value; fromUser = typed into the inner control (which then is not rewritten).</summary>
        internal bool SetEditValue(object value, bool fromUser)
        {
            if (Equals(value, editValue) && !(value is DBNull)) { if (!fromUser) UpdateInner(); return true; }
            var ch = new ChangingEventArgs(editValue, value);
            OnEditValueChanging(ch);
            if (ch.Cancel) { UpdateInner(); return false; }
            OldEditValue = editValue;
            editValue = ch.NewValue;
            if (fromUser) IsModified = true;
            if (!fromUser || !Equals(ch.NewValue, value)) UpdateInner();
            OnEditValueChanged();
            return true;
        }

        /// <summary>Shows EditValue in the inner control.</summary>
        internal void UpdateInner()
        {
            if (Syncing) return;
            Syncing = true;
            try { ShowValue(editValue); } finally { Syncing = false; }
        }
        internal virtual void ShowValue(object value) { if (Inner != null) Inner.Text = Properties.GetDisplayText(value); }

        protected virtual void OnEditValueChanging(ChangingEventArgs e)
        {
            EditValueChanging?.Invoke(this, e);
            properties.RaiseEditValueChanging(this, e);
        }

        protected virtual void OnEditValueChanged()
        {
            EditValueChanged?.Invoke(this, EventArgs.Empty);
            properties.RaiseEditValueChanged(this, EventArgs.Empty);
            OnTextChanged(EventArgs.Empty);
        }

        /// <summary>Re-reads Properties (read-only state, lists, buttons) into the inner control.</summary>
        protected internal virtual void OnPropertiesChanged()
        {
            if (Inner is TextBoxBase tb) tb.ReadOnly = properties.ReadOnly;
            else if (Inner != null) Inner.Enabled = !properties.ReadOnly && Enabled;
            ApplyAppearance();
            UpdateInner();
        }

        void ApplyAppearance()
        {
            if (Inner == null) return;
            var a = Enabled ? properties.Appearance : properties.AppearanceDisabled;
            if (a.Options.UseBackColor && !a.BackColor.IsEmpty) Inner.BackColor = a.BackColor;
            if (a.Options.UseForeColor && !a.ForeColor.IsEmpty) Inner.ForeColor = a.ForeColor;
            if (a.HasFont) Inner.Font = a.Font;
        }

        protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); OnPropertiesChanged(); BeginInvoke((MethodInvoker)(() => PerformLayout())); }
        protected override void OnSizeChanged(EventArgs e) { base.OnSizeChanged(e); PerformLayout(); }
        protected override void OnEnabledChanged(EventArgs e) { base.OnEnabledChanged(e); ApplyAppearance(); }
        protected override void OnKeyDown(KeyEventArgs e) { base.OnKeyDown(e); properties.RaiseKeyDown(this, e); }
        protected override void OnKeyUp(KeyEventArgs e) { base.OnKeyUp(e); properties.RaiseKeyUp(this, e); }
        protected override void OnKeyPress(KeyPressEventArgs e) { base.OnKeyPress(e); properties.RaiseKeyPress(this, e); }
        protected override void OnEnter(EventArgs e) { base.OnEnter(e); properties.RaiseEnter(this, e); }
        protected override void OnLeave(EventArgs e) { base.OnLeave(e); properties.RaiseLeave(this, e); }
        protected override void OnClick(EventArgs e) { base.OnClick(e); properties.RaiseClick(this, e); }
        protected override void OnDoubleClick(EventArgs e) { base.OnDoubleClick(e); properties.RaiseDoubleClick(this, e); }
        protected override void OnMouseUp(MouseEventArgs e) { base.OnMouseUp(e); properties.RaiseMouseUp(this, e); }
        protected override void OnValidating(CancelEventArgs e) { base.OnValidating(e); if (!e.Cancel) properties.RaiseValidating(this, e); }
        protected override void OnGotFocus(EventArgs e) { base.OnGotFocus(e); Inner?.Focus(); }

        public override string Text
        {
            get => Inner != null ? Inner.Text : Properties.GetDisplayText(editValue);
            set => EditValue = value;
        }

        public new bool Focus() => Inner != null ? Inner.Focus() : base.Focus();

        public string ErrorText
        {
            get => errorText;
            set
            {
                errorText = value ?? "";
                // Uses one WinForms ErrorProvider shared by all editors, so the icon appears
                // beside the control and ErrorIcon is never used. DevExpress editors draw their
                // error icon inside the editor's own box.
                if (errorProvider == null) errorProvider = new ErrorProvider { BlinkStyle = ErrorBlinkStyle.NeverBlink };
                errorProvider.SetError(this, errorText);
            }
        }
        public Image ErrorIcon { get; set; }
        /// <summary>
        /// ToolTip, ToolTipIconType, SuperTip and StyleController are only stored here. This stub
        /// shows no tooltip and applies no style from them, unlike DevExpress editors.
        /// </summary>
        public string ToolTip { get; set; } = "";
        public ToolTipIconType ToolTipIconType { get; set; }
        public SuperToolTip SuperTip { get; set; }
        public object StyleController { get; set; }
        public bool CausesValidationOnInner { get; set; }
        public BorderStyles BorderStyle { get => properties.BorderStyle; set => properties.BorderStyle = value; }

        public virtual bool DoValidate()
        {
            var e = new CancelEventArgs();
            OnValidating(e);
            if (!e.Cancel) OnValidated(EventArgs.Empty);
            return !e.Cancel;
        }

        public virtual void Reset() => EditValue = null;
        public virtual void SelectAll() { if (Inner is TextBoxBase tb) tb.SelectAll(); else if (Inner is ComboBox cb) cb.SelectAll(); }
        public virtual Size CalcBestSize() => Inner != null ? Inner.GetPreferredSize(Size.Empty) : Size;
        /// <summary>
        /// The message argument is ignored, and the key only runs through OnKeyDown and the
        /// Properties KeyDown event. Nothing is typed into the inner control, unlike the DevExpress
        /// method, which has the editor process the key.
        /// </summary>
        public void SendKey(object message, KeyEventArgs e) => OnKeyDown(e);
        public void BeginInit() => properties.BeginUpdate();
        public void EndInit() => properties.EndUpdate();
        public void Refresh(bool full) => Refresh();

        public event EventHandler EditValueChanged;
        public event ChangingEventHandler EditValueChanging;
        public event CustomDisplayTextEventHandler CustomDisplayText { add => properties.CustomDisplayText += value; remove => properties.CustomDisplayText -= value; }
    }

    public enum ToolTipIconType { None, Application, Asterisk, Error, Exclamation, Hand, Information, Question, Warning, WindLogo }

    /// <summary>Single-line text editor over a TextBox; the value is the typed string.</summary>
    public class TextEdit : BaseEdit
    {
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemTextEdit();
        public new RepositoryItemTextEdit Properties => (RepositoryItemTextEdit)base.Properties;

        internal TextBox TextBox => Inner as TextBox ?? (Inner as Panel)?.Controls.OfType<TextBox>();
        internal override Control CreateInnerControl()
        {
            var tb = new TextBox { BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle };
            tb.TextChanged += (s, e) => { if (!Syncing) { Syncing = true; try { SetEditValue(tb.Text, true); } finally { Syncing = false; } } };
            return tb;
        }

        internal override void ShowValue(object value)
        {
            var tb = TextBox;
            if (tb == null) return;
            tb.Text = value is string s ? s : Properties.GetDisplayText(value);
        }

        protected internal override void OnPropertiesChanged()
        {
            var tb = TextBox;
            if (tb != null)
            {
                // DevExpress treats a MaxLength of 0 as no limit. Here it falls back to the
                // TextBox limit of 32767 characters, so longer text is cut.
                tb.MaxLength = Properties.MaxLength > 0 ? Properties.MaxLength : 32767;
                tb.CharacterCasing = Properties.CharacterCasing;
                if (Properties.PasswordChar != '\0') tb.PasswordChar = Properties.PasswordChar;
                tb.UseSystemPasswordChar = Properties.UseSystemPasswordChar;
                tb.ReadOnly = Properties.ReadOnly;
                if (Properties.HAlignment == HorzAlignment.Far) tb.TextAlign = HorizontalAlignment.Right;
                else if (Properties.HAlignment == HorzAlignment.Center) tb.TextAlign = HorizontalAlignment.Center;
            }
            base.OnPropertiesChanged();
        }

        public int SelectionStart { get => TextBox?.SelectionStart ?? 0; set { if (TextBox != null) TextBox.SelectionStart = value; } }
        public int SelectionLength { get => TextBox?.SelectionLength ?? 0; set { if (TextBox != null) TextBox.SelectionLength = value; } }
        public string SelectedText { get => TextBox?.SelectedText ?? ""; set { if (TextBox != null) TextBox.SelectedText = value; } }
        public void Select(int start, int length) => TextBox?.Select(start, length);
        public void DeselectAll() => TextBox?.DeselectAll();
        public void ScrollToCaret() => TextBox?.ScrollToCaret();
        public bool CanUndo => TextBox?.CanUndo ?? false;
        public void Undo() => TextBox?.Undo();
        public void Cut() => TextBox?.Cut();
        public void Copy() => TextBox?.Copy();
        public void Paste() => TextBox?.Paste();
        /// <summary>
        /// Always null in this stub. In DevExpress, MaskBox returns the inner TextBoxMaskBox that
        /// does the actual text editing, so code reaching through it gets null here.
        /// </summary>
        public TextBoxMaskBox MaskBox => null;
    }

    static class ControlListExt
    {
        internal static T OfType<T>(this Control.ControlCollection c) where T : Control { foreach (Control x in c) if (x is T t) return t; return null; }
    }

    /// <summary>The text box inside a TextEdit (in this stand-in the editor's own TextBox).</summary>
    public class TextBoxMaskBox : TextBox { }

    /// <summary>Multi-line text editor.</summary>
    public class MemoEdit : TextEdit
    {
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemMemoEdit();
        public new RepositoryItemMemoEdit Properties => (RepositoryItemMemoEdit)base.Properties;
        internal override Control CreateInnerControl()
        {
            var tb = (TextBox)base.CreateInnerControl();
            tb.Multiline = true; tb.AutoSize = false; tb.AcceptsReturn = true; tb.ScrollBars = ScrollBars.Vertical; tb.WordWrap = true;
            return tb;
        }
        protected internal override void OnPropertiesChanged()
        {
            if (TextBox != null) { TextBox.ScrollBars = Properties.ScrollBars; TextBox.WordWrap = Properties.WordWrap; TextBox.AcceptsTab = Properties.AcceptsTab; }
            base.OnPropertiesChanged();
        }
        protected override Size DefaultSize => new Size(100, 96);
        public string[] Lines { get => TextBox.Lines; set => TextBox.Lines = value; }
    }

    /// <summary>Text editor with buttons at its right side (raise ButtonClick / ButtonPressed).</summary>
    public class ButtonEdit : TextEdit
    {
        readonly FlowLayoutPanel buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Right, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false, Margin = Padding.Empty, Padding = Padding.Empty };

        public ButtonEdit()
        {
            Controls.Add(buttonPanel);
            Inner.BringToFront();
            SyncButtons();
        }

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemButtonEdit();
        public new RepositoryItemButtonEdit Properties => (RepositoryItemButtonEdit)base.Properties;

        /// <summary>Buttons the inner control already draws itself (the drop-down arrow of a list).</summary>
        internal virtual bool IsBuiltInButton(EditorButton b) => false;

        internal void SyncButtons()
        {
            if (buttonPanel == null) return;
            buttonPanel.Controls.Clear();
            foreach (EditorButton b in Properties.Buttons)
            {
                if (!b.Visible || IsBuiltInButton(b)) continue;
                var btn = new Button { Text = b.Image == null ? b.ToString() : "", Image = b.Image, Width = 22, Height = Math.Max(18, Height), Margin = Padding.Empty, Enabled = b.Enabled, Tag = b, TabStop = false, FlatStyle = FlatStyle.Flat };
                btn.MouseDown += (s, e) => Properties.RaiseButtonPressed(this, new ButtonPressedEventArgs(b));
                btn.Click += (s, e) => PerformClick(b);
                buttonPanel.Controls.Add(btn);
            }
            buttonPanel.Visible = buttonPanel.Controls.Count > 0;
        }

        public void PerformClick(EditorButton button)
        {
            if (button == null) return;
            Properties.RaiseButtonClick(this, new ButtonPressedEventArgs(button));
            ButtonClick?.Invoke(this, new ButtonPressedEventArgs(button));
        }

        protected internal override void OnPropertiesChanged()
        {
            SyncButtons();
            if (TextBox != null) TextBox.ReadOnly = Properties.ReadOnly || Properties.TextEditStyle != TextEditStyles.Standard;
            base.OnPropertiesChanged();
            if (TextBox != null && Properties.TextEditStyle != TextEditStyles.Standard) TextBox.ReadOnly = true;
        }

        public event ButtonPressedEventHandler ButtonClick;
        public event ButtonPressedEventHandler ButtonPressed { add => Properties.ButtonPressed += value; remove => Properties.ButtonPressed -= value; }
    }

    /// <summary>Editor with a drop-down part; ShowPopup / ClosePopup open and close it.</summary>
    public class PopupBaseEdit : ButtonEdit
    {
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemPopupBase();
        public new RepositoryItemPopupBase Properties => (RepositoryItemPopupBase)base.Properties;
        internal override bool IsBuiltInButton(EditorButton b) => b.Kind == ButtonPredefines.Combo || b.Kind == ButtonPredefines.DropDown;

        public virtual bool IsPopupOpen => (Inner as ComboBox)?.DroppedDown ?? false;
        public virtual void ShowPopup() { if (Inner is ComboBox cb && !Properties.ReadOnly) cb.DroppedDown = true; }
        public virtual void ClosePopup() { if (Inner is ComboBox cb) cb.DroppedDown = false; }
        /// <summary>
        /// The same as ClosePopup in this stub. For a combo, closing still raises CloseUp with
        /// AcceptValue true; for a CheckedComboBoxEdit, ApplyChecks still stores the checks.
        /// DevExpress CancelPopup discards the popup's changes instead.
        /// </summary>
        public void CancelPopup() => ClosePopup();

        /// <summary>Raises QueryPopUp; true = the popup may open.</summary>
        internal bool RaiseQueryPopUp()
        {
            var e = new CancelEventArgs();
            Properties.RaiseQueryPopUp(this, e);
            QueryPopUpEvent?.Invoke(this, e);
            if (!e.Cancel) { Properties.RaisePopup(this, EventArgs.Empty); Popup?.Invoke(this, EventArgs.Empty); }
            return !e.Cancel;
        }

        internal bool RaiseCloseUp(object value)
        {
            var e = new CloseUpEventArgs(value, true);
            Properties.RaiseCloseUp(this, e);
            CloseUpEvent?.Invoke(this, e);
            Properties.RaiseClosed(this, EventArgs.Empty);
            Closed?.Invoke(this, EventArgs.Empty);
            return e.AcceptValue;
        }

        event CancelEventHandler QueryPopUpEvent;
        event CloseUpEventHandler CloseUpEvent;
        public event CancelEventHandler QueryPopUp { add => QueryPopUpEvent += value; remove => QueryPopUpEvent -= value; }
        public event CloseUpEventHandler CloseUp { add => CloseUpEvent += value; remove => CloseUpEvent -= value; }
        public event EventHandler Popup;
        public event EventHandler Closed;
    }

    /// <summary>A ComboBox-based popup editor: the list items are shown in the drop-down.</summary>
    public abstract class ComboPopupEdit : PopupBaseEdit
    {
        internal ComboBox Combo => (ComboBox)Inner;
        internal override Control CreateInnerControl()
        {
            var cb = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, FlatStyle = FlatStyle.Flat, DrawMode = DrawMode.OwnerDrawFixed };
            cb.DrawItem += DrawComboItem;
            cb.DropDown += (s, e) =>
            {
                if (Properties.ReadOnly || !RaiseQueryPopUp()) { BeginInvokeClose(cb); return; }
                RefreshItems();
            };
            cb.DropDownClosed += (s, e) => OnComboClosed();
            cb.SelectionChangeCommitted += (s, e) => { if (!Syncing) { Syncing = true; try { SetEditValue(ValueFromIndex(cb.SelectedIndex), true); } finally { Syncing = false; } } };
            cb.TextUpdate += (s, e) => { if (!Syncing && cb.DropDownStyle == ComboBoxStyle.DropDown) { Syncing = true; try { SetEditValue(ValueFromText(cb.Text), true); } finally { Syncing = false; } } };
            return cb;
        }

        void BeginInvokeClose(ComboBox cb) { if (cb.IsHandleCreated) cb.BeginInvoke((MethodInvoker)(() => cb.DroppedDown = false)); }

        void DrawComboItem(object sender, DrawItemEventArgs e)
        {
            var cb = (ComboBox)sender;
            e.DrawBackground();
            string text = e.Index >= 0 && e.Index < cb.Items.Count ? ItemText(cb.Items[e.Index]) : (e.State & DrawItemState.ComboBoxEdit) != 0 ? Properties.GetDisplayText(EditValue) : "";
            var color = (e.State & DrawItemState.Selected) != 0 ? SystemColors.HighlightText : e.Index < 0 && EditValue == null ? SystemColors.GrayText : ForeColor;
            TextRenderer.DrawText(e.Graphics, text, e.Font, e.Bounds, color, TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
        }

        internal virtual string ItemText(object item) => Convert.ToString(item);
        internal abstract void RefreshItems();
        internal abstract object ValueFromIndex(int index);
        internal virtual object ValueFromText(string text) => text;
        internal abstract int IndexFromValue(object value);
        internal virtual void OnComboClosed() => RaiseCloseUp(EditValue);

        internal override void ShowValue(object value)
        {
            if (Combo.Items.Count == 0) RefreshItems();
            int i = IndexFromValue(value);
            if (Combo.DropDownStyle == ComboBoxStyle.DropDown) { Combo.SelectedIndex = i; if (i < 0) Combo.Text = value == null ? "" : Properties.GetDisplayText(value); }
            else Combo.SelectedIndex = i;
            Combo.Invalidate();
        }

        protected internal override void OnPropertiesChanged()
        {
            if (Combo != null)
            {
                Combo.Enabled = Enabled && !Properties.ReadOnly;
                if (Combo.Items.Count > 0 || IsHandleCreated) RefreshItems();
            }
            base.OnPropertiesChanged();
        }
    }

    /// <summary>Picks one row of Properties.DataSource; EditValue is that row's ValueMember.</summary>
    public class LookUpEditBase : ComboPopupEdit
    {
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemLookUpEditBase();
        public new RepositoryItemLookUpEditBase Properties => (RepositoryItemLookUpEditBase)base.Properties;
        IList rows = new object[0];

        internal override void RefreshItems()
        {
            var cb = Combo;
            rows = Properties.GetRows();
            cb.BeginUpdate();
            try { cb.Items.Clear(); foreach (var r in rows) cb.Items.Add(new ComboItem(r, RowText(r))); }
            finally { cb.EndUpdate(); }
            int i = IndexFromValue(EditValue);
            if (cb.SelectedIndex != i) { Syncing = true; try { cb.SelectedIndex = i; } finally { Syncing = false; } }
        }

        sealed class ComboItem
        {
            public ComboItem(object row, string text) { Row = row; Text = text; }
            public readonly object Row; public readonly string Text;
            public override string ToString() => Text;
        }

        internal override string ItemText(object item) => item is ComboItem ci ? ci.Text : RowText(item);

        string RowText(object row)
        {
            var props = Properties.GetRowProperties();
            // With more than one visible column, the popup shows each row as a single line of
            // values joined by " | ", and FormatString, Alignment, Width and SortOrder are
            // ignored. The DevExpress LookUpEdit popup shows each visible column in its own cell
            // under a header.
            if (Properties is RepositoryItemLookUpEdit lu && lu.Columns.VisibleCount > 1)
            {
                var parts = new System.Collections.Generic.List<string>();
                foreach (LookUpColumnInfo c in lu.Columns) if (c.Visible) parts.Add(Convert.ToString(RepositoryItemLookUpEditBase.GetMemberValue(row, c.FieldName, props)));
                return string.Join("  |  ", parts);
            }
            return Convert.ToString(RepositoryItemLookUpEditBase.GetMemberValue(row, Properties.DisplayMember, props));
        }

        internal override object ValueFromIndex(int index) => index >= 0 && index < rows.Count ? RepositoryItemLookUpEditBase.GetMemberValue(rows[index], Properties.ValueMember, Properties.GetRowProperties()) : null;
        internal override int IndexFromValue(object value) => Properties.GetDataSourceRowIndexByKeyValue(value);

        public object GetSelectedDataRow() => Properties.GetDataSourceRowByKeyValue(EditValue);
        public int ItemIndex { get => IndexFromValue(EditValue); set => EditValue = ValueFromIndex(value); }
        public object GetColumnValue(string fieldName) => RepositoryItemLookUpEditBase.GetMemberValue(GetSelectedDataRow(), fieldName, Properties.GetRowProperties());
    }

    public class LookUpEdit : LookUpEditBase
    {
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemLookUpEdit();
        public new RepositoryItemLookUpEdit Properties => (RepositoryItemLookUpEdit)base.Properties;
    }

    /// <summary>Editor with a list of items (Properties.Items); EditValue is the selected item or typed text.</summary>
    public class ComboBoxEdit : ComboPopupEdit
    {
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemComboBox();
        public new RepositoryItemComboBox Properties => (RepositoryItemComboBox)base.Properties;

        internal override void RefreshItems()
        {
            var cb = Combo;
            cb.DropDownStyle = Properties.TextEditStyle == TextEditStyles.Standard ? ComboBoxStyle.DropDown : ComboBoxStyle.DropDownList;
            cb.DrawMode = cb.DropDownStyle == ComboBoxStyle.DropDown ? DrawMode.Normal : DrawMode.OwnerDrawFixed;
            cb.MaxDropDownItems = Math.Max(1, Properties.DropDownRows);
            cb.BeginUpdate();
            try { cb.Items.Clear(); foreach (var i in Properties.Items) cb.Items.Add(i); }
            finally { cb.EndUpdate(); }
            Syncing = true;
            try { cb.SelectedIndex = IndexFromValue(EditValue); if (cb.SelectedIndex < 0 && cb.DropDownStyle == ComboBoxStyle.DropDown) cb.Text = Convert.ToString(EditValue); }
            finally { Syncing = false; }
        }

        internal override object ValueFromIndex(int index) => index >= 0 && index < Properties.Items.Count ? Properties.Items[index] : null;
        internal override int IndexFromValue(object value) { if (value == null) return -1; int i = Properties.Items.IndexOf(value); if (i < 0) for (int k = 0; k < Properties.Items.Count; k++) if (Convert.ToString(Properties.Items[k]) == Convert.ToString(value)) return k; return i; }

        protected override void OnEditValueChanged()
        {
            base.OnEditValueChanged();
            Properties.RaiseSelectedIndexChanged(this, EventArgs.Empty);
            SelectedIndexChanged?.Invoke(this, EventArgs.Empty);
            SelectedValueChanged?.Invoke(this, EventArgs.Empty);
        }

        public object SelectedItem { get => ValueFromIndex(SelectedIndex); set => EditValue = value; }
        public int SelectedIndex { get => IndexFromValue(EditValue); set => EditValue = ValueFromIndex(value); }
        public event EventHandler SelectedIndexChanged;
        public event EventHandler SelectedValueChanged;
    }

    /// <summary>Combo box that remembers entered texts at the top of its list.</summary>
    public class MRUEdit : ComboBoxEdit
    {
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemMRUEdit();
        public new RepositoryItemMRUEdit Properties => (RepositoryItemMRUEdit)base.Properties;
        protected override void OnValidated(EventArgs e)
        {
            base.OnValidated(e);
            string s = Text;
            if (string.IsNullOrEmpty(s)) return;
            Properties.Items.Remove(s);
            Properties.Items.Insert(0, s);
            while (Properties.Items.Count > Properties.MaxItemCount && Properties.MaxItemCount > 0) Properties.Items.Remove(Properties.Items[Properties.Items.Count - 1]);
        }
    }

    /// <summary>Date editor over a DateTimePicker; an empty value shows blank.</summary>
    public class DateEdit : PopupBaseEdit
    {
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemDateEdit();
        public new RepositoryItemDateEdit Properties => (RepositoryItemDateEdit)base.Properties;
        DateTimePicker Picker => (DateTimePicker)Inner;

        internal override Control CreateInnerControl()
        {
            var p = new DateTimePicker { Format = DateTimePickerFormat.Short };
            p.ValueChanged += (s, e) => { if (!Syncing) { Syncing = true; try { SetEditValue(p.Value.Date, true); ShowValue(EditValue); } finally { Syncing = false; } } };
            p.KeyDown += (s, e) => { if ((e.KeyData == Keys.Delete || e.KeyData == (Keys.Control | Keys.D0)) && !Properties.ReadOnly && Properties.AllowNullInput != DefaultBoolean.False) EditValue = null; };
            p.DropDown += (s, e) => RaiseQueryPopUp();
            p.CloseUp += (s, e) => RaiseCloseUp(EditValue);
            return p;
        }

        internal override void ShowValue(object value)
        {
            var p = Picker;
            if (value is DateTime d && d != DateTime.MinValue)
            {
                string fmt = !string.IsNullOrEmpty(Properties.DisplayFormat.FormatString) ? Properties.DisplayFormat.FormatString : !string.IsNullOrEmpty(Properties.EditMask) ? Properties.EditMask : null;
                if (fmt != null && fmt.Length > 1) { p.Format = DateTimePickerFormat.Custom; p.CustomFormat = fmt; }
                else if (fmt == "g" || fmt == "G") { p.Format = DateTimePickerFormat.Custom; p.CustomFormat = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern; }
                else p.Format = DateTimePickerFormat.Short;
                // Dates outside the DateTimePicker's MinDate to MaxDate range are shown as the
                // nearest bound, though EditValue keeps the real date. The DevExpress DateEdit
                // displays any DateTime.
                if (d < p.MinDate) d = p.MinDate; if (d > p.MaxDate) d = p.MaxDate;
                p.Value = d;
            }
            else { p.Format = DateTimePickerFormat.Custom; p.CustomFormat = " "; }
        }

        protected internal override void OnPropertiesChanged()
        {
            var p = Picker;
            if (p != null)
            {
                p.Enabled = Enabled && !Properties.ReadOnly;
                if (Properties.MinValue != DateTime.MinValue) p.MinDate = Properties.MinValue;
                if (Properties.MaxValue != DateTime.MinValue && Properties.MaxValue > p.MinDate) p.MaxDate = Properties.MaxValue;
            }
            base.OnPropertiesChanged();
        }

        public override object EditValue
        {
            get => base.EditValue;
            set => base.EditValue = value is string s ? (DateTime.TryParse(s, out var d) ? (object)d : null) : value is DBNull ? null : value;
        }

        /// <summary>The date; DateTime.MinValue when empty.</summary>
        public DateTime DateTime
        {
            get => EditValue is DateTime d ? d : DateTime.MinValue;
            set => EditValue = value == DateTime.MinValue ? null : (object)value;
        }
        public DateTime? DateTimeOffset => EditValue as DateTime?;
    }

    /// <summary>Number editor over a NumericUpDown; EditValue is a decimal.</summary>
    public class SpinEdit : ButtonEdit
    {
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemSpinEdit();
        public new RepositoryItemSpinEdit Properties => (RepositoryItemSpinEdit)base.Properties;
        NumericUpDown Spin => (NumericUpDown)Inner;

        internal override Control CreateInnerControl()
        {
            var n = new NumericUpDown { Minimum = decimal.MinValue, Maximum = decimal.MaxValue, DecimalPlaces = 0 };
            n.ValueChanged += (s, e) => { if (!Syncing) { Syncing = true; try { SetEditValue(n.Value, true); } finally { Syncing = false; } } };
            return n;
        }

        internal override void ShowValue(object value)
        {
            var n = Spin;
            if (n == null) return;
            decimal v = 0;
            if (value != null && !(value is DBNull)) try { v = Convert.ToDecimal(value); } catch (FormatException) { } catch (InvalidCastException) { }
            n.Value = Math.Max(n.Minimum, Math.Min(n.Maximum, v));
        }

        protected internal override void OnPropertiesChanged()
        {
            var n = Spin;
            if (n != null)
            {
                bool bounded = Properties.MinValue != 0 || Properties.MaxValue != 0;
                n.Minimum = bounded ? Properties.MinValue : decimal.MinValue;
                n.Maximum = bounded ? Properties.MaxValue : decimal.MaxValue;
                n.Increment = Properties.Increment;
                n.DecimalPlaces = Properties.IsFloatValue ? 2 : 0;
                n.ReadOnly = Properties.ReadOnly;
            }
            base.OnPropertiesChanged();
        }

        public decimal Value { get => EditValue == null ? 0 : Convert.ToDecimal(EditValue); set => EditValue = value; }
    }

    /// <summary>Check box editor; EditValue is ValueChecked / ValueUnchecked of its Properties.</summary>
    public class CheckEdit : BaseEdit
    {
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemCheckEdit();
        public new RepositoryItemCheckEdit Properties => (RepositoryItemCheckEdit)base.Properties;
        CheckBox Box => (CheckBox)Inner;

        public CheckEdit() { EditValueSilently(Properties.ValueUnchecked); }
        void EditValueSilently(object v) { Syncing = true; try { base.EditValue = v; } finally { Syncing = false; } }

        internal override Control CreateInnerControl()
        {
            var c = new CheckBox { AutoSize = false, Text = "" };
            c.CheckStateChanged += (s, e) =>
            {
                if (Syncing) return;
                Syncing = true;
                try
                {
                    object v = c.CheckState == CheckState.Checked ? Properties.ValueChecked : c.CheckState == CheckState.Unchecked ? Properties.ValueUnchecked : Properties.ValueGrayed;
                    SetEditValue(v, true);
                }
                finally { Syncing = false; }
            };
            return c;
        }

        internal override void ShowValue(object value)
        {
            var c = Box;
            if (c == null) return;
            c.CheckState = Properties.IsChecked(value) ? CheckState.Checked : Equals(value, Properties.ValueUnchecked) || !Properties.AllowGrayed ? CheckState.Unchecked : CheckState.Indeterminate;
        }

        protected internal override void OnPropertiesChanged()
        {
            if (Box != null) { Box.ThreeState = Properties.AllowGrayed; Box.AutoCheck = !Properties.ReadOnly; if (!string.IsNullOrEmpty(Properties.Caption)) Box.Text = Properties.Caption; }
            base.OnPropertiesChanged();
        }

        protected override void OnEditValueChanged()
        {
            base.OnEditValueChanged();
            Properties.RaiseCheckedChanged(this, EventArgs.Empty);
            CheckedChanged?.Invoke(this, EventArgs.Empty);
            CheckStateChanged?.Invoke(this, EventArgs.Empty);
        }

        public bool Checked { get => Properties.IsChecked(EditValue); set => EditValue = value ? Properties.ValueChecked : Properties.ValueUnchecked; }
        public CheckState CheckState
        {
            get => Checked ? CheckState.Checked : Equals(EditValue, Properties.ValueUnchecked) ? CheckState.Unchecked : CheckState.Indeterminate;
            set => EditValue = value == CheckState.Checked ? Properties.ValueChecked : value == CheckState.Unchecked ? Properties.ValueUnchecked : Properties.ValueGrayed;
        }
        public override string Text { get => Box?.Text ?? ""; set { if (Box != null) Box.Text = value; Properties.Caption = value; } }
        public event EventHandler CheckedChanged;
        public event EventHandler CheckStateChanged;
    }

    /// <summary>Memo editor shown in one line (the full text is edited in the box itself).</summary>
    public class MemoExEdit : PopupBaseEdit
    {
        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemMemoExEdit();
        public new RepositoryItemMemoExEdit Properties => (RepositoryItemMemoExEdit)base.Properties;
        internal override Control CreateInnerControl()
        {
            var tb = (TextBox)base.CreateInnerControl();
            tb.Multiline = true; tb.AutoSize = false; tb.AcceptsReturn = true;
            return tb;
        }
    }

    /// <summary>A drop-down list of check boxes; EditValue is the checked values joined by SeparatorChar.</summary>
    public class CheckedComboBoxEdit : PopupBaseEdit
    {
        ToolStripDropDown dropDown;
        CheckedListBox list;
        readonly Button arrow;

        public CheckedComboBoxEdit()
        {
            arrow = new Button { Text = "\u25BE", Dock = DockStyle.Right, Width = 20, FlatStyle = FlatStyle.Flat, TabStop = false };
            arrow.Click += (s, e) => ShowPopup();
            Controls.Add(arrow);
            Inner.BringToFront();
            Inner.Click += (s, e) => ShowPopup();
        }

        protected override RepositoryItem CreateRepositoryItem() => new RepositoryItemCheckedComboBoxEdit();
        public new RepositoryItemCheckedComboBoxEdit Properties => (RepositoryItemCheckedComboBoxEdit)base.Properties;

        internal override Control CreateInnerControl()
        {
            var tb = (TextBox)base.CreateInnerControl();
            tb.ReadOnly = true; tb.BackColor = SystemColors.Window;
            return tb;
        }

        internal override void ShowValue(object value) { if (TextBox != null) TextBox.Text = Properties.GetDisplayText(value); }

        void FillItemsFromDataSource()
        {
            if (Properties.DataSource == null || Properties.Items.Count > 0) return;
            var props = ListBindingHelper.GetListItemProperties(Properties.DataSource);
            foreach (var row in (IEnumerable)ListBindingHelper.GetList(Properties.DataSource))
                Properties.Items.Add(RepositoryItemLookUpEditBase.GetMemberValue(row, Properties.ValueMember, props),
                    Convert.ToString(RepositoryItemLookUpEditBase.GetMemberValue(row, Properties.DisplayMember, props)));
        }

        public override bool IsPopupOpen => dropDown != null && dropDown.Visible;

        public override void ShowPopup()
        {
            if (Properties.ReadOnly || !Enabled || IsPopupOpen || !RaiseQueryPopUp()) return;
            FillItemsFromDataSource();
            Properties.SetCheckedFromValue(EditValue);
            list = new CheckedListBox { CheckOnClick = true, BorderStyle = System.Windows.Forms.BorderStyle.None, IntegralHeight = false };
            bool selectAll = Properties.SelectAllItemVisible && Properties.Items.Count > 1;
            if (selectAll) list.Items.Add(Properties.SelectAllItemCaption);
            foreach (CheckedListBoxItem i in Properties.Items) list.Items.Add(i, i.CheckState == CheckState.Checked);
            list.ItemCheck += (s, e) =>
            {
                if (selectAll && e.Index == 0)
                    BeginInvoke((MethodInvoker)(() => { for (int k = 1; k < list.Items.Count; k++) list.SetItemChecked(k, e.NewValue == CheckState.Checked); }));
            };
            list.Size = new Size(Math.Max(Width, 120), Math.Min(Math.Max(Properties.DropDownRows, 1), list.Items.Count + 1) * list.ItemHeight + 6);
            var host = new ToolStripControlHost(list) { Margin = Padding.Empty, Padding = Padding.Empty, AutoSize = false, Size = list.Size };
            dropDown = new ToolStripDropDown { Padding = Padding.Empty };
            dropDown.Items.Add(host);
            dropDown.Closed += (s, e) => ApplyChecks(selectAll);
            dropDown.Show(this, new Point(0, Height));
        }

        void ApplyChecks(bool selectAll)
        {
            int offset = selectAll ? 1 : 0;
            for (int k = offset; k < list.Items.Count; k++)
                ((CheckedListBoxItem)list.Items[k]).CheckState = list.GetItemChecked(k) ? CheckState.Checked : CheckState.Unchecked;
            object value = Properties.GetCheckedItems();
            if (RaiseCloseUp(value)) SetEditValue(value, true);
            dropDown = null;
        }

        public override void ClosePopup() => dropDown?.Close();
        public void CheckAll() { foreach (CheckedListBoxItem i in Properties.Items) i.CheckState = CheckState.Checked; EditValue = Properties.GetCheckedItems(); }
        public void SetEditValue(object value) => EditValue = value;
        public void RefreshEditValue() => EditValue = Properties.GetCheckedItems();
    }

    /// <summary>On/off switch (a check box).</summary>
    public class ToggleSwitch : CheckEdit
    {
        public bool IsOn { get => Checked; set => Checked = value; }
        public event EventHandler Toggled { add => CheckedChanged += value; remove => CheckedChanged -= value; }
    }
}
