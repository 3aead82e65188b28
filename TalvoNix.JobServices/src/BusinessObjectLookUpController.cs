/*
 * Binds a DevExpress lookup editor to a live BusinessObjectView of one factory's objects, with
 * each object's UID as the edit value. The editor can be a standalone LookUpEdit or a repository
 * item used in grid or tree-list cells. The private constructor sets up columns, search and null
 * text and builds the data source. The public constructors then add wiring for their host, and
 * HDDispose removes those subscriptions. A selection can come from CloseUp, the Delete key or the
 * pick register; it is stored in mBusinessObject and published through BusinessObjectChanged.
 * During in-cell editing, ShownEditor and HiddenEditor attach and detach handlers on the active
 * editor's properties through mTempLookUp, and ActualPersistentLookUp prefers that over the shared
 * repository item.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Popup;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTreeList;
using System.Collections.Generic;
using System.Linq;

namespace TalvoNix.JobServices {
 /// <summary>
 /// Controller that owns one lookup editor's data source, selection state and optional new-record
 /// button for the lifetime of its host; HDDispose must run to detach it from the factory, the host
 /// and the static visual-style event.
 /// </summary>
 public class BusinessObjectLookUpController : DisposableBaseController {
  private const int GroupLevelWidth = 20;
  private const int ButtonWidth = 13;
  private const int ExtraPopupWidth = 10;
  private const int BestFitRowCount = 100;
  /// <summary>
  /// NullText of a freshly created LookUpEditEx. The private constructor compares against it to
  /// tell whether a caller has already put custom null text on the editor.
  /// </summary>
  private static readonly string DefaultNullString;
 
  /// <summary>
  /// Runs once per type, so the display-value hook is added a single time and serves every
  /// RepositoryItemLookUpEditEx, not just those this controller owns.
  /// </summary>
  static BusinessObjectLookUpController() {
   {
    LookUpEdit lkup = new LookUpEditEx();
    DefaultNullString = lkup.Properties.NullText;
   }
 
   RepositoryItemLookUpEditEx.CustomGetDisplayValueByKeyValue +=
    HandleGetDisplayValueByKeyValue;
  }

  /// <summary>
  /// Uses the factory's display column and an empty null string.
  /// </summary>
  public BusinessObjectLookUpController(Job j, 
                                        BusinessObjectFactory bof, 
                                        BusinessObject bo, 
                                        LookUpEdit lkup, 
                                        bool allowDelete) : 
   this(j, bof, bo, lkup, allowDelete, null, null) {
  }

  /// <summary>
  /// Standalone-editor constructor. The private constructor runs first with lkup.Properties, so
  /// mPLookUpEdit is already set up and its data source built before the initial value and handlers
  /// are applied here.
  /// </summary>
  public BusinessObjectLookUpController(Job j, 
                                        BusinessObjectFactory bof, 
                                        BusinessObject bo, 
                                        LookUpEdit lkup, 
                                        bool allowDelete, 
                                        string displayMember, 
                                        string nullString) : 
   this(j, bof, lkup.Properties, allowDelete, displayMember, nullString) {
   mLookUpEdit = lkup;
   if (bo != null) {
    // Only EditValue is set. mBusinessObject stays null until SelectedValue or CloseUp resolves it
    // from this UID.
    lkup.EditValue = bo.UID;
   }
   // Keeps the popup at least as wide as the editor. For example, with a 150 popup and a 220
   // editor the popup becomes 220.
   if (lkup.Properties.PopupWidth < lkup.Width) {
    lkup.Properties.PopupWidth = lkup.Width;
   }
   // Restores the text chosen in the private constructor, which keeps caller-set null text unless
   // an explicit nullString was given.
   mLookUpEdit.Properties.NullText = mOldNullString;
 
   // Removal in HDDispose uses a new delegate of the same method and target, which compares equal,
   // so this subscription is matched.
   mBusinessObjectFactory.AddBusinessObjectsDeletedEventHandler(
    mJob,
    new BusinessObjectFactory.BusinessObjectsDeletedEventHandler(
    HandleBusinessObjectsDeleted));
   mPLookUpEdit.Leave += HandleLookUpLeave;
   mPLookUpEdit.ButtonClick += HandleButtonClick;
   mPLookUpEdit.QueryPopUp += HandleQueryPopUp;
   RepositoryItemLookUpEditEx rex = mPLookUpEdit as RepositoryItemLookUpEditEx;
   if (rex != null) {
    rex.FindEnter += HandleFindEnter;
    rex.FindLeave += HandleFindLeave;
   }
  }

  public BusinessObjectLookUpController(Job j, 
                                        BusinessObjectFactory bof, 
                                        GridView v, 
                                        RegisterController registerController,
                                        RepositoryItemLookUpEdit rilkup,
                                        bool allowDelete) : 
   this(j, bof, v, registerController, rilkup, allowDelete, null, null) {}

  /// <summary>
  /// Grid-cell constructor. No LookUpEdit exists here, so handlers go on the shared repository item
  /// and on the active cell editor once ShownEditor fires.
  /// </summary>
  public BusinessObjectLookUpController(Job j, 
                                        BusinessObjectFactory bof, 
                                        GridView v,
                                        RegisterController registerController,
                                        RepositoryItemLookUpEdit rilkup, 
                                        bool allowDelete,
                                        string displayMember, 
                                        string nullString) : 
   this(j, bof, rilkup, allowDelete, displayMember, nullString) {
   mGridView = v;
   // Supplies the records used for new-object insertion and undo in ShowNewRecordDialog; it may be
   // null.
   mRegisterController = registerController;
 
   mGridView.ShownEditor += HandleShownEditor;
   mGridView.HiddenEditor += HandleHiddenEditor;
   // Stays false until an in-cell editor sharing this data source is shown.
   mPopupHandlerEnabled = false;
 
   // PMSMetas no longer allow new records on grids to prevent previously
   // created records from getting overwritten.
   RemoveNewButton();
  }

  /// <summary>
  /// Tree-list constructor. It follows the grid path but has no register controller, so new objects
  /// are inserted without register records.
  /// </summary>
  public BusinessObjectLookUpController(Job j, 
                                        BusinessObjectFactory bof, 
                                        TreeListEx treeList,
                                        RepositoryItemLookUpEdit rilkup,
                                        bool allowDelete,
                                        string displayMember, 
                                        string nullString) : 
   this(j, bof, rilkup, allowDelete, displayMember, nullString) {
   mTreeList = treeList;
   mTreeList.ShownEditor += HandleShownEditor;
   mTreeList.HiddenEditor += HandleHiddenEditor;
   mPopupHandlerEnabled = false;
 
   // PMSMetas no longer allow new records on grids to prevent previously
   // created records from getting overwritten.
   RemoveNewButton();
  }

  /// <summary>
  /// Shared setup for every host. BeginUpdate/EndUpdate batch the property changes, and the finally
  /// makes sure EndUpdate runs even if column creation or the data-source build throws.
  /// </summary>
  private BusinessObjectLookUpController(Job j, 
                                         BusinessObjectFactory bof, 
                                         RepositoryItemLookUpEdit rilkup,
                                         bool allowDelete,
                                         string displayMember, 
                                         string nullString) {
   mPLookUpEdit = rilkup;
   mPLookUpEdit.BeginUpdate();
   try {
    mJob = j;
    mBusinessObjectFactory = bof;
    mAllowDelete = allowDelete;
    if (string.IsNullOrEmpty(displayMember)) {
     mDisplayMember = mBusinessObjectFactory.ColumnNameToDisplay;
    }
    else {
     mDisplayMember = displayMember;
    }
    if (nullString == null) {
     mNullString = String.Empty;
    }
    else {
     mNullString = nullString;
    }
    PopulateLookupColumns();
 
    mPLookUpEdit.DisplayMember = mDisplayMember;
    // EditValue therefore always holds a Guid UID (or DBNull), which the display-value hook and
    // SelectedValue rely on.
    mPLookUpEdit.ValueMember = "UID";
 
    // Example: caller text is the default and nullString is "None", giving "None". Caller text is
    // "(pick)" and nullString is null, so mNullString is empty and "(pick)" is kept. If both are
    // set, nullString wins.
    mOldNullString = mPLookUpEdit.NullText == DefaultNullString || mNullString.Length > 0 ? mNullString : mPLookUpEdit.NullText;
 
    mPLookUpEdit.NullText = mNullString;
    if (mPLookUpEdit is RepositoryItemLookUpEditEx) {
     ((RepositoryItemLookUpEditEx) mPLookUpEdit).OriginalNullText =
      mNullString;
    }
    // Locked factories never get the new-record button. Here mGridView is still null, so the
    // permission check in the setter gets no parent form.
    CanDisplayNewButton = !(mBusinessObjectFactory is ILockedFactory);
    mPLookUpEdit.CaseSensitiveSearch = false;
    mPLookUpEdit.ImmediatePopup = true;
    mPLookUpEdit.SearchMode = SearchMode.AutoComplete;
    mPLookUpEdit.HeaderClickMode = HeaderClickMode.AutoSearch;
    mPLookUpEdit.BestFitMode = BestFitMode.BestFitResizePopup;
    mPLookUpEdit.BestFitRowCount = BestFitRowCount;
    mPLookUpEdit.PopupResizeMode = ResizeMode.LiveResize;
    mPLookUpEdit.CloseUp += HandleCloseUp;
    mPLookUpEdit.KeyPress += HandleLookUpKeyPress;
    mPLookUpEdit.KeyDown += HandleLookUpKeyDown;
    mPLookUpEdit.EditValueChanged += HandleEditValueChanged;
    mPLookUpEdit.CustomDrawCell += HandleCustomDrawCell;
    VisualStyleHelper.VisualStyleChanged += HandleVisualStyleChanged;
 
    // Does nothing when the job is null, leaving the editor without a data source until the Job
    // setter supplies one.
    RefreshDataSource();
   }
   finally {
    mPLookUpEdit.EndUpdate();
   }
  }

  /// <summary>
  /// Reloads the new-button glyph for the current visual style. The old image is disposed first so
  /// repeated style changes don't keep stale images alive. CanDisplayNewButton also calls this with
  /// null arguments to set the first image.
  /// </summary>
  private void HandleVisualStyleChanged(object sender, EventArgs e) {
   if (mNewButton != null) {
    if (mNewButton.Image != null) {
     mNewButton.Image.Dispose();
    }
    mNewButton.Image = (Image) ImageUtility.GetImage(
     "EditNew.svg", ImageUtility.PickerIconSize, true);
   }
  }

  /// <summary>
  /// Rebuilds the columns and records in mAutoSearchIndex the position of the factory's display
  /// column, which HandleQueryPopUp applies each time the popup opens.
  /// </summary>
  private void PopulateLookupColumns() {
   mPLookUpEdit.Columns.Clear();
   mPLookUpEdit.Columns.AddRange(CreateLookupColumns(mBusinessObjectFactory, DPController, out mAutoSearchIndex).ToArray());
  }

  public static List<LookUpColumnInfo> CreateLookupColumns(BusinessObjectFactory factory, DecimalPrecisionController dpController) {
   int holder;
   return CreateLookupColumns(factory, dpController, out holder);
  }

  /// <summary>
  /// Lists the displayed readable columns in factory order. A column with
  /// LookUpEditDisplayColumnName shows that other field, with the other field's formatting but the
  /// original caption. Example: readable columns Code (hidden), Name (display column) and Qty
  /// (displayed, formatable) give [Name, Qty] with autoSearchIndex 0. If no displayed column
  /// matches ColumnNameToDisplay, the index stays 0.
  /// </summary>
  public static List<LookUpColumnInfo> CreateLookupColumns(BusinessObjectFactory factory, DecimalPrecisionController dpController, out int autoSearchIndex) {
   autoSearchIndex = 0;
   List<LookUpColumnInfo> list = new List<LookUpColumnInfo>();
   foreach (ColumnInfo info in factory.ReadableColumns) {
    if (info.IsDisplayedInLookUpEdit) {
     string fieldName = info.mColumnName;
     ColumnInfo fieldInfo = info;
     if (!String.IsNullOrEmpty(info.LookUpEditDisplayColumnName)) {
      fieldName = info.LookUpEditDisplayColumnName;
      fieldInfo = factory.GetColumnInfo(fieldName);
     }
     LookUpColumnInfo lookUpColumn = new LookUpColumnInfo(fieldName, GroupLevelWidth, info.CleanCaption);
     // With a precision controller, formatting follows the substituted field. Without one, the
     // original column decides whether a plain numeric format is set.
     if (dpController != null && fieldInfo.IsFormatable) {
      dpController.AddLookUpColumn(lookUpColumn, fieldInfo.DecimalPrecision, fieldInfo.FieldFormat);
     }
     else if (info.IsFormatable) {
      lookUpColumn.FormatType = FormatType.Numeric;
     }
     if (info.mColumnName == factory.ColumnNameToDisplay) {
      autoSearchIndex = list.Count;
     }
     list.Add(lookUpColumn);
    }
   }
   return list;
  }

  /// <summary>
  /// Static hook that turns a Guid edit value into display text by asking the factory directly, so
  /// a selected object that the view's filter hides still shows its text. Handled is set whenever
  /// the source is a live BusinessObjectView, even when the key is Guid.Empty or the object is
  /// gone; null text then results. Non-Guid keys and other sources fall through to the default
  /// lookup.
  /// </summary>
  private static object HandleGetDisplayValueByKeyValue(
   object sender, object keyValue, ref bool handled) {
   object displayValue = null;
   RepositoryItemLookUpEditEx repItem = sender as
    RepositoryItemLookUpEditEx;
   if (repItem != null && keyValue is Guid) {
    BusinessObjectView view = repItem.DataSource as BusinessObjectView;
    if (view != null && !view.IsDisposed) {
     if (Guid.Empty.Equals(keyValue) == false) {
      BusinessObject bo = view.Factory.GetBusinessObject(view.Job,
       (Guid) keyValue);
      if (bo != null && !bo.IsDisposed) {
       displayValue = bo.GetDisplayColumnValue(repItem.DisplayMember);
      }
     }
     handled = true;
    }
   }
   return displayValue;
  }

  /// <summary>
  /// Turns find mode off on the current view, if any, when the editor leaves find mode.
  /// </summary>
  private void HandleFindLeave(object sender, EventArgs e) {
   BusinessObjectView ds = View;
   if (ds != null) {
    ds.IsFindMode = false;
   }
  }

  /// <summary>
  /// Turns find mode on for the view while the editor's find mode is active.
  /// </summary>
  private void HandleFindEnter(object sender, EventArgs e) {
   BusinessObjectView ds = View;
   if (ds != null) {
    ds.IsFindMode = true;
   }
  }

  /// <summary>
  /// Created on first use so hosts without formatable columns don't need a controller.
  /// CreateLookupColumns and RefreshColumns share this instance.
  /// </summary>
  private DecimalPrecisionController DPController {
   get {
    if (mDpController == null)
    {
     mDpController = new DecimalPrecisionController();
    }
    return mDpController;
   }
  }


  /// <summary>
  /// For a detail view, the row being edited belongs to the grid control's focused view, not the
  /// pattern view passed in, so row checks must use that view. Returns null for standalone and
  /// tree-list hosts.
  /// </summary>
  private GridView GetFocusedView()
  {
   if ( mGridView == null) return null;
   
   if (mGridView.IsDetailView)
   {
    return (GridView)mGridView.GridControl.FocusedView;
   }
   return mGridView;
  }

  /// <summary>
  /// Claims only the active editor whose data source is this controller's view; other lookup
  /// columns in the same grid share the events but are ignored. It then attaches popup, button and
  /// find handlers to that editor's properties and reapplies the owner's valid-choices filter.
  /// </summary>
  private void HandleShownEditor(object sender, EventArgs e) {
   BaseEdit ae;
   GridView view = sender as GridView;
   if (view != null) {
    ae = view.ActiveEditor;
   }
   else {
    TreeListEx tv = sender as TreeListEx;
    if (tv != null) {
     ae = tv.ActiveEditor;
    }
    else {
     ae = null;
    }
   }
   LookUpEdit le = ae as LookUpEdit;
   if (le != null && mPLookUpEdit.DataSource.Equals(le.Properties.DataSource)) {
    mTempLookUp = le.Properties;
    mTempLookUp.QueryPopUp += HandleQueryPopUp;
    mTempLookUp.ButtonClick += HandleButtonClick;
    RepositoryItemLookUpEditEx rex = mTempLookUp as RepositoryItemLookUpEditEx;
    if (rex != null) {
     rex.FindEnter += HandleFindEnter;
     rex.FindLeave += HandleFindLeave;
    }
    RefreshValidChoicesFilter();
    mPopupHandlerEnabled = true;
   }
  }

  private bool mIsPickRegister;
  /// <summary>
  /// In pick mode the dropdown button is hidden and searching happens only inside the popup, while
  /// popup requests go to the selection dialog (see HandleQueryPopUp and HandlePopupRequest).
  /// </summary>
  public bool IsPickRegister {
   get {
    return mIsPickRegister;
   }
   set {
    mIsPickRegister = value;
    if (mIsPickRegister) {
     RepositoryItemLookUp.ActionButtonIndex = -1; // Remove the dropdown button
     RepositoryItemLookUp.SearchMode = SearchMode.OnlyInPopup;
    }
    else {
     RepositoryItemLookUp.ActionButtonIndex = 0;
     RepositoryItemLookUp.SearchMode = SearchMode.AutoComplete;
    }
   }
  }

  /// <summary>
  /// Reverses HandleShownEditor. Clearing mTempLookUp makes ActualPersistentLookUp fall back to the
  /// shared repository item.
  /// </summary>
  private void HandleHiddenEditor(object sender, EventArgs e) {
   if (mPopupHandlerEnabled && mTempLookUp != null) {
    mTempLookUp.QueryPopUp -= HandleQueryPopUp;
    mTempLookUp.ButtonClick -= HandleButtonClick;
    RepositoryItemLookUpEditEx rex = mTempLookUp as RepositoryItemLookUpEditEx;
    if (rex != null) {
     rex.FindEnter -= HandleFindEnter;
     rex.FindLeave -= HandleFindLeave;
    }
    mPopupHandlerEnabled = false;
    mTempLookUp = null;
   }
  }

  /// <summary>
  /// Raises DisplayStyleChanged only when the selected object's UID is among the deleted ones.
  /// BinarySearch needs DeletedArgsList sorted by UID. If the search throws, the exception is
  /// swallowed and the event is still raised.
  /// </summary>
  private void HandleBusinessObjectsDeleted(BusinessObjectsDeletedEventArgs
   arg) {
   if (IsHDDisposed || mBusinessObject == null ||
    DisplayStyleChanged == null) {
    return;
   }
   try {
    if (arg.DeletedArgsList.BinarySearch(mBusinessObject.UID) < 0) {
     return;
    }
   }
   catch {
   }
   GuiThreadInvoker.BeginInvoke(
    (MethodInvoker) OnDisplayStyleChanged);
  }

  /// <summary>
  /// Posted call, so disposal and subscribers are checked again at the time it runs.
  /// </summary>
  private void OnDisplayStyleChanged() {
   if (IsHDDisposed || DisplayStyleChanged == null) {
    return;
   }
   DisplayStyleChanged.Invoke(this, EventArgs.Empty);
  }

  /// <summary>
  /// Reapplies decimal precision and formats to the existing columns without rebuilding them. A
  /// field with no matching column is skipped.
  /// </summary>
  public void RefreshColumns() {
   foreach (ColumnInfo column in mBusinessObjectFactory.ReadableColumns) {
    if (column.IsDisplayedInLookUpEdit) {
     string fieldName = column.mColumnName;
     ColumnInfo fieldInfo = column;
     if (!String.IsNullOrEmpty(column.LookUpEditDisplayColumnName)) {
      fieldName = column.LookUpEditDisplayColumnName;
      fieldInfo = mBusinessObjectFactory.GetColumnInfo(fieldName);
     }
     if (fieldInfo.IsFormatable) {
      LookUpColumnInfo lookUpInfo = mPLookUpEdit.Columns[fieldName];
      if (lookUpInfo != null) {
       DPController.AddLookUpColumn(lookUpInfo,
        fieldInfo.DecimalPrecision, fieldInfo.FieldFormat);
      }
     }
    }
   }
  }

  public string DisplayMember {
   get {
    return mDisplayMember;
   }
  }

  internal Filter FilterToApply {
   get {
    return mFilterToApply;
   }
  }

  /// <summary>
  /// The getter reports whether the button object exists, not whether it is in the editor's button
  /// list right now; AddNewButton inserts it only while a popup is shown.
  /// </summary>
  public bool CanDisplayNewButton {
   get {
    return (mNewButton != null);
   }
   set {
    if (value) {
     if (!(mBusinessObjectFactory is IStaticFactory) &&
      mNewButton == null) {
      HDBaseForm parent = null;
      if (mGridView != null) {
       parent = mGridView.GridControl.FindForm() as HDBaseForm;
      }
      // Asks the factory's action consumer whether new objects may be created. A standalone editor
      // passes a null form and view.
      if (mBusinessObjectFactory.ActionConsumer.IsEditNewAllowed(mJob,
       parent, mGridView as GridViewEx)) {
       mNewButton = new EditorButton(ButtonPredefines.Glyph);
       mNewButton.ImageLocation = ImageLocation.MiddleCenter;
       HandleVisualStyleChanged(null, null);
       mPopupHandlerEnabled = true;
      }
     }
    }
    else if (mNewButton != null) {
     RemoveNewButton();
     mPopupHandlerEnabled = false;
     mNewButton = null;
    }
   }
  }

  /// <summary>
  /// Compared by reference, so assigning a new Filter with the same content still rebuilds the data
  /// source.
  /// </summary>
  public Filter RowFilter {
   get {
    return mFilter;
   }
   set {
    if (!ReferenceEquals(mFilter, value)) {
     mFilter = value;
     RefreshDataSource();
    }
   }
  }

  public string Sort {
   get {
    return mSort;
   }
   set {
    if (mSort != value) {
     mSort = value;
     RefreshDataSource();
    }
   }
  }

  /// <summary>
  /// Changes filter and sort with one rebuild. Column widths are re-fitted only when the sort
  /// changed.
  /// </summary>
  public void SetFilterAndSort(Filter filter, string sort) {
   if (!ReferenceEquals(filter, mFilter) || sort != mSort) {
    bool sortChanged = sort != mSort;
 
    mFilter = filter;
    mSort = sort;
    RefreshDataSource();
 
    if (sortChanged) {
     PrepareColumnWidths();
    }
   }
  }

  /// <summary>
  /// Builds a new view for the current job, filter and sort and puts it on ActualPersistentLookUp,
  /// so during in-cell editing the active editor's properties receive it. The old source is
  /// detached before it is disposed, so the editor never points at a disposed view.
  /// </summary>
  public void RefreshDataSource() {
   if (mJob == null) {
    return;
   }
 
   RepositoryItemLookUpEdit edit = ActualPersistentLookUp;
   edit.DataSource = null;
   DisposeDataSource();
   mBusinessObjectView = new BusinessObjectView(
    mJob, mBusinessObjectFactory, true);
   if (mFilter != null) {
    mBusinessObjectView.RowFilter = mFilter;
   }
   if (mSort != null) {
    mBusinessObjectView.Sort = mSort;
   }
   else {
    // With no explicit sort, rows are ordered by the display column.
    mBusinessObjectView.Sort = mDisplayMember;
   }
   // The forwarder is only attached when external handlers already exist; otherwise
   // AddFilterFitHandler attaches it later.
   if (BusinessObjectViewFilterFit != null) {
    mBusinessObjectView.FilterFit += HandleBusinessObjectViewFilterFit;
   }
   mBusinessObjectView.ResetItems();
   mBusinessObjectView.BusinessObjectViewUpdated +=
    HandleBusinessObjectViewUpdated;
   edit.DataSource = mBusinessObjectView;

  }

  /// <summary>
  /// Attaches the forwarder to the current view only for the first handler, to avoid double
  /// forwarding. It needs a built view, which requires a non-null job.
  /// </summary>
  public void AddFilterFitHandler(FilterFitEventHandler handler) {
   if (BusinessObjectViewFilterFit == null) {
    mBusinessObjectView.FilterFit += HandleBusinessObjectViewFilterFit;
   }
   BusinessObjectViewFilterFit += handler;
  }

  /// <summary>
  /// Detaches the forwarder once the last handler is gone, so unfiltered rows again default to
  /// fitting.
  /// </summary>
  public void RemoveFilterFitHandler(FilterFitEventHandler handler) {
   BusinessObjectViewFilterFit -= handler;
   if (BusinessObjectViewFilterFit == null) {
    mBusinessObjectView.FilterFit -= HandleBusinessObjectViewFilterFit;
   }
  }

  /// <summary>
  /// Without external handlers every row fits.
  /// </summary>
  private void HandleBusinessObjectViewFilterFit(object sender,
   FilterFitEventArgs e) {
   if (BusinessObjectViewFilterFit != null) {
    BusinessObjectViewFilterFit(sender, e);
   }
   else {
    e.IsFilterFit = true;
   }
  }

  private void DisposeDataSource() {
   if (mBusinessObjectView != null) {
    mBusinessObjectView.FilterFit -= HandleBusinessObjectViewFilterFit;
    mBusinessObjectView.BusinessObjectViewUpdated -=
     HandleBusinessObjectViewUpdated;
    mBusinessObjectView.Dispose();
   }
  }

  /// <summary>
  /// Mirrors the constructors' subscriptions, including the static visual-style event, which would
  /// otherwise keep this controller reachable, then disposes the view.
  /// </summary>
  public override void HDDispose() {
   VisualStyleHelper.VisualStyleChanged -= HandleVisualStyleChanged;
   mBusinessObjectFactory.RemoveBusinessObjectsDeletedEventHandler(
    mJob,
    new BusinessObjectFactory.BusinessObjectsDeletedEventHandler(
    HandleBusinessObjectsDeleted));
   if (mGridView != null) {
    mGridView.ShownEditor -= HandleShownEditor;
    mGridView.HiddenEditor -= HandleHiddenEditor;
   }
   if (mTreeList != null) {
    mTreeList.ShownEditor -= HandleShownEditor;
    mTreeList.HiddenEditor -= HandleHiddenEditor;
   }
   mPLookUpEdit.CloseUp -= HandleCloseUp;
   mPLookUpEdit.KeyDown -= HandleLookUpKeyDown;
   mPLookUpEdit.KeyPress -= HandleLookUpKeyPress;
   mPLookUpEdit.Leave -= HandleLookUpLeave;
   mPLookUpEdit.ButtonClick -= HandleButtonClick;
   mPLookUpEdit.QueryPopUp -= HandleQueryPopUp;
   RepositoryItemLookUpEditEx rex = mPLookUpEdit as RepositoryItemLookUpEditEx;
   if (rex != null) {
    rex.FindEnter -= HandleFindEnter;
    rex.FindLeave -= HandleFindLeave;
   }
   mPLookUpEdit.CustomDrawCell -= HandleCustomDrawCell;
   DisposeDataSource();
   base.HDDispose();
  }

  /// <summary>
  /// Runs before a popup opens. It restores the auto-search column saved at CloseUp and decides
  /// whether to show the new-record button. Exceptions are logged and rethrown.
  /// </summary>
  private void HandleQueryPopUp(object sender, CancelEventArgs e) {
   try {
    // If were a picker, cancel the dropdown so the picker comes up.
    if (mIsPickRegister) {
     e.Cancel = true;
    }
    else {
     if (mTempLookUp != null) {
      mTempLookUp.AutoSearchColumnIndex = mAutoSearchIndex;
     }
     else if (mPLookUpEdit != null) {
      mPLookUpEdit.AutoSearchColumnIndex = mAutoSearchIndex;
     }
     if (mTempLookUp == null) {
      // A standalone editor gets the button only when wider than 36.
      if (mLookUpEdit.Width > 36) {
       AddNewButton();
      }
     }
     else {
      GridView focusedView = GetFocusedView();
      if (focusedView != null) {
       // In grids the button appears only for an existing row, not the new-item row and not an
       // empty handle.
       if (focusedView.IsNewItemRow(focusedView.FocusedRowHandle) == false &&
        focusedView.GetRow(focusedView.FocusedRowHandle) != null) {
        AddNewButton();
       }
      }
      else if (mTreeList != null &&
       mTreeList.GetDataRecordByNode(mTreeList.FocusedNode) != null) {
       AddNewButton();
      }
     }
    }
   }
   catch (Exception ex) {
    LogManager.Log(ex);
    throw;
   }
  }

  /// <summary>
  /// Example: after BestFit, columns of 80 and 120 give a popup width of 210. BestFit failures are
  /// ignored, and the current widths are summed instead.
  /// </summary>
  private void PrepareColumnWidths()
  {
   if (IsHDDisposed || IsHDDisposing)
   {
    return;
   }
   try
   {
    mPLookUpEdit.BestFit();
   }
   catch {}
   int width = 0;
   foreach (LookUpColumnInfo column in mPLookUpEdit.Columns)
   {
    width += column.Width;
   }
   mPLookUpEdit.PopupWidth = width + ExtraPopupWidth;
  }

  /// <summary>
  /// Delete or Backspace clears the selection when deletion is allowed and the focused grid column
  /// is writable. Standalone and tree-list hosts have no focused grid view, so the check always
  /// passes for them. Exceptions are logged and rethrown.
  /// </summary>
  private void HandleLookUpKeyDown(object sender, KeyEventArgs e) {
   try {
    // If we've been marked as handled already, skip entire contents of this
    // handler.
    if (e.Handled == false) {
     // In pick mode the close-up key opens the selection dialog instead of the dropdown.
     if (mIsPickRegister && e.KeyCode == mPLookUpEdit.CloseUpKey.Key) {  
      HandlePopupRequest();
     }
 
     if (mAllowDelete) {
      if (e.KeyCode == Keys.Delete || e.KeyCode == Keys.Back) {
       GridView focusedView = GetFocusedView();
       if (focusedView == null || !focusedView.FocusedColumn.ReadOnly) {
        SetEditAndKeyValues(null);
        mBusinessObject = null;
        FireBusinessObjectChanged();
       }
      }
     }
    }
   }
   catch (Exception ex)  {
    LogManager.Log(ex);
    throw;
   }
  }

  /// <summary>
  /// Swallows the backspace character after KeyDown has cleared the value, so it doesn't also reach
  /// the editor's text.
  /// </summary>
  private void HandleLookUpKeyPress(object sender, KeyPressEventArgs e) {
   if (mAllowDelete && e.KeyChar == '\b') {
    e.Handled = true;
   }
  }

  /// <summary>
  /// Takes the new-record button off when there is nothing to pick from.
  /// </summary>
  private void HandleLookUpLeave(object sender, EventArgs e) {
   if (mPLookUpEdit.DataSource is ICollection
    && ((ICollection) mPLookUpEdit.DataSource).Count == 0) {
    RemoveNewButton();
   }
  }

  /// <summary>
  /// The active cell editor's properties while one is shown, otherwise the shared repository item.
  /// </summary>
  public RepositoryItemLookUpEdit ActualPersistentLookUp {
   get {
    return mTempLookUp ?? mPLookUpEdit;
   }
  }

  /// <summary>
  /// A DateTime tick is 100 ns, so dividing by 10000 gives milliseconds. A click within 350 ms of
  /// AddNewButton is ignored; for example, a click 200 ms after insertion does nothing.
  /// </summary>
  private void HandleButtonClick(object sender, ButtonPressedEventArgs e) {
   if (mNewButton != null && e.Button == mNewButton) {
    // ensure that the load event from the PickRegister doesn't fire this
    if ((DateTime.Now.Ticks - mNewButtonTicks)/10000 > 350) {
     ShowNewRecordDialog(null);
    }
   }
   else if (mIsPickRegister) {
    HandlePopupRequest();
   }
  }

  /// <summary>
  /// Inserts one new object through the factory, shows its record dialog and selects it if the
  /// dialog returns a value. Returns the new object, or null when nothing was inserted, a
  /// uniqueness error was shown, or the object was deleted before return.
  /// </summary>
  public BusinessObject ShowNewRecordDialog(Form parent) {
   BusinessObject newBo = null;
 
   try {
    if (mJob != null) {
     ArrayList recordBusinessObjects = mRegisterController
      ?.RecordBusinessObjects;
     List<BusinessObject> insertedBusinessObjects = mBusinessObjectFactory
      .InsertNewObjects(mJob, recordBusinessObjects, null, null, false);
     if (insertedBusinessObjects != null && insertedBusinessObjects.Count > 0) {
      newBo = insertedBusinessObjects[0];
      if (recordBusinessObjects != null && recordBusinessObjects
       .OfType<BusinessObject>().Any(potentialOwner => newBo.IsOwner(potentialOwner) == true)) {
       // Undo is prepared only when one of the register's current records owns the new object.
       mRegisterController?.PrepareUndoInsertionRequest(
        new ArrayList(insertedBusinessObjects),
        "Undo creation of " + newBo);
      }

      // A new UserTag with an owner is bound to the owner's user-tag register and to the field
      // named by the owner column, so it fits the column it was created from.
      if (mOwnerObject is BusinessObject || (mOwnerObject is ArrayList && ((ArrayList)mOwnerObject).Count > 0 || mOwnerObject is BusinessObjectFactory)) {
       if (newBo is UserTag) {
        UserTag tag = (UserTag)newBo;
        BusinessObjectFactory factoryForUserTags = null;
        if (mOwnerObject is BusinessObject) {
         factoryForUserTags = ((BusinessObject)mOwnerObject).Factory.FactoryForUserTags;
        }
        else if (mOwnerObject is ArrayList && ((ArrayList)mOwnerObject).Count > 0) {
         factoryForUserTags = ((BusinessObject)((ArrayList)mOwnerObject)[0]).Factory.FactoryForUserTags;
        }
        else if (mOwnerObject is BusinessObjectFactory) {
         factoryForUserTags = ((BusinessObjectFactory)mOwnerObject).FactoryForUserTags;
        }
        
        if (factoryForUserTags != null) {
         Factory registerFactory = FactoryFactory.GetFactory().GetFactory(mJob, factoryForUserTags.TableName);
         if (registerFactory != null && mOwnerColumnInfo != null) {
          Field f = FieldFactory.GetFactory().GetField(mJob, registerFactory.UID, mOwnerColumnInfo.mColumnName);
          if (f != null) {
           Job[] jobs = new Job[] { mJob };
           BusinessObjectFactory.RequestWorkOnProperty(jobs, tag, "RegisterUID", true, registerFactory.UID);
           BusinessObjectFactory.RequestWorkOnProperty(jobs, tag, "FieldUID", true, f.UID);
          }
         }
        }
       }
      }
      // Closes any open dropdown before the modal record dialog appears.
      ActualPersistentLookUp?.OwnerEdit?.CancelPopup();
      var hackedSelectedRows = new ArrayList(new object[] {newBo});
      object returnValue = DialogManager.Instance.
       ShowRecordDialog(mJob, hackedSelectedRows,
       null, true, true, true);
 
      if (returnValue != null) {
       ValidateNewBusinessObject(newBo);
      }
     }
    }
   }
   catch (BusinessObjectUniqueException ex) {
    ErrorHandler.Instance.ShowError(
     ex.Message, "");
   }
   catch (BusinessObjectAlreadyExistsException ex) {
    ErrorHandler.Instance.ShowError(
     ex.Message, "");
   }
   finally {
    if (newBo != null && newBo.IsDeleted) {
     newBo = null;
    }
   }
   return newBo;
  }

  /// <summary>
  /// Selects the newly created object. A UserTag whose register table or field name doesn't match
  /// the owner column is replaced by null, which clears the selection instead.
  /// </summary>
  private void ValidateNewBusinessObject(BusinessObject newBo) {
   if (newBo != null && newBo.IsDeleted == false) {
    if (newBo is UserTag && mOwnerColumnInfo != null) {
     UserTag newTag = (UserTag) newBo;
     if (newTag.RegisterUID != Guid.Empty && newTag.FieldUID != Guid.Empty) {
      Factory f = FactoryFactory.GetFactory().GetFactory(mJob, newTag.RegisterUID);
      Field fld = FieldFactory.GetFactory().GetField(mJob,
       newTag.FieldUID);
      string tableName = mOwnerColumnInfo.mChildFactory == null ?
       null : mOwnerColumnInfo.mChildFactory.FactoryForUserTags.TableName;
      if (mOwnerColumnInfo.mColumnName != fld.FieldName ||
       tableName != f.TableName) {
       newBo = null;
      }
     }
    }
    SelectedValue = newBo;
   }
  }

  /// <summary>
  /// The getter resolves the selection from the active editor's EditValue each time. The cached
  /// object is reused only while its UID matches and it isn't deleted. With no editor, no value or
  /// DBNull, it returns null and clears the cache.
  /// </summary>
  public BusinessObject SelectedValue {
   get {
    if (mJob == null || mPLookUpEdit.OwnerEdit == null || mPLookUpEdit.OwnerEdit.EditValue == null || Convert.IsDBNull(mPLookUpEdit.OwnerEdit.EditValue)) {
     mBusinessObject = null;
    }
    else if (mBusinessObject == null || mBusinessObject.IsDeleted == true || mBusinessObject.UID.Equals(mPLookUpEdit.OwnerEdit.EditValue) == false) {
     mBusinessObject = mBusinessObjectFactory.GetBusinessObject(mJob, (Guid)mPLookUpEdit.OwnerEdit.EditValue);
    }
    return mBusinessObject;
   }
   set {
    // The setter clears the editor first, then writes the new UID, and raises
    // BusinessObjectChanged once, only when the value actually changed.
    if (!Equals(mBusinessObject, value)) {
     SetEditAndKeyValues(null);
     mBusinessObject = value;
     if (mBusinessObject != null) {
      SetEditAndKeyValues(mBusinessObject.UID);
     }
     FireBusinessObjectChanged();
    }
   }
  }

  public LookUpEdit LookUp {
   get {
    return mLookUpEdit;
   }
  }

  public RepositoryItemLookUpEdit RepositoryItemLookUp {
   get {
    return mPLookUpEdit;
   }
  }

  public Job Job {
   get {
    return mJob;
   }
   set {
    // A different job means a different set of objects, so the data source is rebuilt.
    if (!ReferenceEquals(mJob, value)) {
     mJob = value;
     RefreshDataSource();
    }
   }
  }

  public BusinessObjectFactory Factory {
   get {
    return mBusinessObjectFactory;
   }
  }

  /// <summary>
  /// Returns the view behind the active lookup. When there is no lookup, it logs the factory,
  /// disposal state and a stack trace and returns null, and callers skip their work.
  /// </summary>
  private BusinessObjectView View {
   get {
    if (ActualPersistentLookUp == null) {

     LogManager.Log(Level.Default, "ActualPersistentLookUp=null, mBusinessObjectFactory={0}, IsHDDisposed={1}", (mBusinessObjectFactory == null) ? "null" : mBusinessObjectFactory.TableName, IsHDDisposed);
     LogManager.Log(Level.Default, new StackTrace(true).ToString());

     return null;
    }
    return ActualPersistentLookUp.DataSource as BusinessObjectView;
   }
  }

  /// <summary>
  /// Stores the record or records and the column being edited. Nothing is refiltered here;
  /// RefreshValidChoicesFilter applies it when a cell editor is shown.
  /// </summary>
  public void SetOwner(object ownerObject, ColumnInfo info) {
   mOwnerObject = ownerObject;
   mOwnerColumnInfo = info;
  }

  /// <summary>
  /// Recomputes the owner's filter and resets the items only when SetRawFilter reports that the
  /// view's filter changed.
  /// </summary>
  internal void RefreshValidChoicesFilter() {
   mFilterToApply = GetValidChoicesFilter();
   BusinessObjectView view = View;
   if (view != null && view.SetRawFilter(mFilterToApply)) {
    view.ResetItems();
   }
  }

  /// <summary>
  /// The owner may be one object, a list of objects or a factory. For a list of several, each
  /// non-null filter becomes a part of one combined Filter. An empty list, or an owner column
  /// without a factory, gives null, meaning no restriction.
  /// </summary>
  private Filter GetValidChoicesFilter() {
   Filter result = null;
   if (mOwnerColumnInfo != null && mOwnerColumnInfo.Factory != null) {
    if (mOwnerObject is BusinessObject) {
     result = ((BusinessObject)mOwnerObject).GetValidChoicesFilter(
      mOwnerColumnInfo);
    }
    else if (mOwnerObject is ArrayList) {
     ArrayList recordBusinessObjects = (ArrayList) mOwnerObject;
     if (recordBusinessObjects.Count == 1) {
      result = ((BusinessObject)recordBusinessObjects[0])
       .GetValidChoicesFilter(mOwnerColumnInfo);
     }
     else {
      foreach (BusinessObject bo in recordBusinessObjects) {
       Filter subFilter = bo.GetValidChoicesFilter(mOwnerColumnInfo);
       if (subFilter != null) {
        if (result == null) {
         result = new Filter();
        }
        result.AddFilter(subFilter);
       }
      }
     }
    }
    else if (mOwnerObject is BusinessObjectFactory) {
     result = ((BusinessObjectFactory)mOwnerObject).GetValidChoicesFilter(
      mJob, mOwnerColumnInfo);
    }
   }
   return result;
  }

  /// <summary>
  /// Writes the value to whichever editor is in use; null becomes DBNull and restores the null
  /// text. mIgnoreEditValueChanged keeps HandleEditValueChanged from raising the event during this
  /// write, so callers raise it once themselves.
  /// </summary>
  private void SetEditAndKeyValues(object newValue) {
   if (mIsPickRegister && (mLookUpEdit != null)) {
    mPLookUpEdit.EditValueChanged -= HandleEditValueChanged;
   }

   if (newValue == null) {
    newValue = Convert.DBNull;
    if (mLookUpEdit != null) {
     mLookUpEdit.Properties.NullText = mNullString;
    }
    else {
     ActualPersistentLookUp.NullText = mNullString;
    }
   }
   mIgnoreEditValueChanged = true;
   if (mLookUpEdit != null) {
    mLookUpEdit.EditValue = newValue;
   }
   else if (ActualPersistentLookUp != null && ActualPersistentLookUp.OwnerEdit != null) {
    ActualPersistentLookUp.OwnerEdit.EditValue = newValue;
   }
   mIgnoreEditValueChanged = false;
 
   if (mIsPickRegister && (mLookUpEdit != null)) {
    mPLookUpEdit.EditValueChanged += HandleEditValueChanged;
   }
  }

  /// <summary>
  /// Saves the user's auto-search column, removes the new button and resolves the committed
  /// selection. Standalone editors read e.Value, and in-cell editors read the owner editor's value.
  /// Guid.Empty and DBNull both give null.
  /// </summary>
  private void HandleCloseUp(object sender, CloseUpEventArgs e) {
   try {
    if (mTempLookUp != null) {
     mAutoSearchIndex = mTempLookUp.AutoSearchColumnIndex;
    }
    else if (mPLookUpEdit != null) {
     mAutoSearchIndex = mPLookUpEdit.AutoSearchColumnIndex;
    }
    if (mNewButton != null) {
     RemoveNewButton();
    }

    BusinessObject oldBo = mBusinessObject;
    if (mLookUpEdit != null) {
     if (e.Value != null && !Convert.IsDBNull(e.Value)) {
      if (Guid.Empty.Equals(e.Value) == false && mJob != null) {
       mBusinessObject = mBusinessObjectFactory.GetBusinessObject(
        mJob, (Guid) e.Value);
      }
      else {
       mBusinessObject = null;
      }
     }
     else {
      mBusinessObject = null;
     }
    }
    else {
     RepositoryItemLookUpEdit lookUpEdit = ActualPersistentLookUp;

     if (mJob != null && lookUpEdit != null && lookUpEdit.OwnerEdit != null && lookUpEdit.OwnerEdit.EditValue != null && Convert.IsDBNull(lookUpEdit.OwnerEdit.EditValue) == false) {
      if (Guid.Empty.Equals(lookUpEdit.OwnerEdit.EditValue) == false) {
       mBusinessObject = mBusinessObjectFactory.GetBusinessObject(mJob, (Guid)lookUpEdit.OwnerEdit.EditValue);
      }
      else {
       mBusinessObject = null;
      }
     }
     else {
      mBusinessObject = null;
     }
    }

    // The change event is posted with invoked = true. If a direct FireBusinessObjectChanged runs
    // first, it clears mFireBusinessObjectChangedInvoked, and the posted call then does nothing,
    // so subscribers see one event.
    if (!Equals(oldBo, mBusinessObject)) {
     if (mFireBusinessObjectChangedHandler == null) {
      mFireBusinessObjectChangedHandler = FireBusinessObjectChanged;
     }
     mFireBusinessObjectChangedInvoked = true;
     GuiThreadInvoker.BeginInvoke(mFireBusinessObjectChangedHandler, new object[] { true });
    }
   } catch (Exception ex) {
    LogManager.Log(ex);
    throw;
   }
  }

  /// <summary>
  /// Due to PMSMetas being edited in centralized record databases (previously
  /// local record databases), grid views that allowed new items to be added
  /// became risky. Someone could add a new record, which would come in
  /// at a later date than someone else's new record, and overwrite that
  /// record that had the same name.
  /// </summary>
  public void AddNewButton() {
   // Inserting at position 0 puts the button before the dropdown button, which moves to index 1,
   // hence the action index. The timestamp feeds the click delay in HandleButtonClick. Read-only
   // editors never get the button.
   if (mNewButton != null && ActualPersistentLookUp.ReadOnly == false) {
    ActualPersistentLookUp.Buttons.Insert(0, mNewButton);
    ActualPersistentLookUp.ActionButtonIndex = 1;
    mNewButtonTicks = DateTime.Now.Ticks;
   }
  }
  /// <summary>
  /// Finds the button by reference and restores the dropdown as the action button. The index is
  /// reset even when the button wasn't in the list.
  /// </summary>
  private void RemoveNewButton() {
   if (mNewButton != null) {
    int index = ActualPersistentLookUp.Buttons.IndexOf(mNewButton);
    if (index >= 0) {
     ActualPersistentLookUp.Buttons.RemoveAt(index);
    }
    ActualPersistentLookUp.ActionButtonIndex = 0;
   }
  }

  /// <summary>
  /// Only edits made by the user reach subscribers; writes from SetEditAndKeyValues are skipped.
  /// </summary>
  private void HandleEditValueChanged(object sender, EventArgs e) {
   if (!mIgnoreEditValueChanged) {
    FireBusinessObjectChanged();
   }
  }

  /// <summary>
  /// When no cell editor is active in a GridViewEx with a live control, rows are redrawn so cells
  /// show the updated display values.
  /// </summary>
  private void HandleBusinessObjectViewUpdated(IHDObjectView view) {
   if (IsHDDisposed) return;
   if (mPLookUpEdit?.OwnerEdit == null && mGridView is GridViewEx gridViewEx && gridViewEx.GridControl?.IsDisposed == false)
   {
    gridViewEx.DoRefreshRows();
   }
  }

  /// <summary>
  /// Replaces the invariant True/False text of bit columns with the UI's boolean strings.
  /// </summary>
  private void HandleCustomDrawCell(object sender, LookUpCustomDrawCellArgs e) {
   if (e.Column == null) return;
   ColumnInfo ci = Factory.GetColumnInfo(e.Column.FieldName);
   if (ci == null || ci.Type != SqlDbType.Bit) return;
   if (e.DisplayText == bool.TrueString) {
    e.DisplayText = UIContent.BooleanTrue;
   }
   else if (e.DisplayText == bool.FalseString) {
    e.DisplayText = UIContent.BooleanFalse;
   }
  }

  /// <summary>
  /// BusinessObjectChanged carries the current SelectedValue. DisplayStyleChanged is raised when
  /// the selected object is deleted.
  /// </summary>
  public event BusinessObjectChangedEventHandler BusinessObjectChanged;
  public event EventHandler DisplayStyleChanged;
  /// <summary>
  /// Holds the external filter-fit handlers that HandleBusinessObjectViewFilterFit forwards to.
  /// </summary>
  private event FilterFitEventHandler BusinessObjectViewFilterFit;

  private void FireBusinessObjectChanged() {
   FireBusinessObjectChanged(false);
  }

  /// <summary>
  /// A direct call always proceeds. A posted call (invoked = true) proceeds only if no direct call
  /// has cleared the flag in the meantime. Nothing is raised once the host control is disposed.
  /// </summary>
  private void FireBusinessObjectChanged(bool invoked) {
   if (!invoked || mFireBusinessObjectChangedInvoked) {
    mFireBusinessObjectChangedInvoked = false;
    if (mGridView != null && (mGridView.GridControl == null || mGridView.GridControl.IsDisposed)) return;
    if (mGridView == null && (mLookUpEdit == null || mLookUpEdit.IsDisposed)) return;
    if (BusinessObjectChanged != null) {
     BusinessObjectChanged(this, SelectedValue);
    }
   }
  }

  /// <summary>
  /// mIgnoreEditValueChanged is set only while SetEditAndKeyValues writes.
  /// mFireBusinessObjectChangedInvoked marks a change event posted from CloseUp that hasn't run
  /// yet.
  /// </summary>
  private bool mIgnoreEditValueChanged;
  private bool mFireBusinessObjectChangedInvoked;

  public event CustomPopupRequestHandler CustomPopupRequest;

  /// <summary>
  /// A CustomPopupRequest subscriber replaces the default selection dialog. Otherwise
  /// ShowPickRegister is posted through GuiThreadInvoker, with the delegate cached for reuse.
  /// </summary>
  private void HandlePopupRequest() {
   if (CustomPopupRequest != null) {
    CustomPopupRequest(this);
   }
   else {
    if (mInvokePickRegisterDelegate == null) {
     mInvokePickRegisterDelegate = ShowPickRegister;
    }
    GuiThreadInvoker.BeginInvoke(mInvokePickRegisterDelegate);
   }
  }

  public delegate void CustomPopupRequestHandler(
   BusinessObjectLookUpController sender);

  private delegate void FireBusinessObjectChangedHandler(bool invoked);
  private string mDisplayMember;
  private string mNullString;
  private DecimalPrecisionController mDpController;

  /// <summary>
  /// Opens the selection dialog limited by the current RowFilter. The parent form comes from the
  /// grid when there is one, otherwise from the standalone editor.
  /// </summary>
  private void ShowPickRegister() {
   SelectionRegister selReg = DialogManager.Instance.ShowSelectionRegisterDialog(mJob, Factory, false,
    mGridView?.GridControl.FindForm() ?? mLookUpEdit?.FindForm(), RowFilter);

   HandleSelectionFinished(selReg, selReg.SelectedRows, selReg.Cancelled);
  }

  /// <summary>
  /// Does nothing when the dialog was cancelled or returned no rows; otherwise the choice goes
  /// through SelectedValue so the change event fires.
  /// </summary>
  private void HandleSelectionFinished(SelectionRegister register, System.ComponentModel.IEditableObject[] selectedRows, bool cancelled)
  {
   //  Select only the first row that's chosen.
   if (!cancelled && selectedRows != null && selectedRows.Length > 0)
   {
    BusinessObject returnedBo = (BusinessObject)register.SelectedRows[0];
    SelectedValue = returnedBo;
   }
  }

  private delegate void InvokePickRegisterDelegate();
  [NonDisposable]
  private BusinessObject mBusinessObject;
  private LookUpEdit mLookUpEdit;
  private RepositoryItemLookUpEdit mPLookUpEdit;
  private EditorButton mNewButton;
  /// <summary>
  /// DateTime ticks at the last AddNewButton, used to ignore clicks that arrive too soon.
  /// </summary>
  private long mNewButtonTicks;
  /// <summary>
  /// Null text applied to a standalone editor at construction; see the private constructor for how
  /// it is chosen.
  /// </summary>
  private string mOldNullString;
  private bool mAllowDelete;
  private IHDObjectView mBusinessObjectView;
  private Filter mFilter;
  private string mSort;
  /// <summary>
  /// Auto-search column index carried from one popup to the next, first set to the display column.
  /// </summary>
  private int mAutoSearchIndex;

  private Job mJob;
  private BusinessObjectFactory mBusinessObjectFactory;

  [NonDisposable]
  private RegisterController mRegisterController;
  private GridView mGridView;
  private TreeListEx mTreeList;
  /// <summary>
  /// Set when handlers are attached to a cell editor; HandleHiddenEditor detaches them only while
  /// it is true.
  /// </summary>
  private bool mPopupHandlerEnabled;
  /// <summary>
  /// Properties of the currently shown cell editor that shares this data source, or null when none
  /// is shown.
  /// </summary>
  private RepositoryItemLookUpEdit mTempLookUp;
  /// <summary>
  /// Last valid-choices filter computed for the owner, exposed internally.
  /// </summary>
  private Filter mFilterToApply;
  private object mOwnerObject;
  private ColumnInfo mOwnerColumnInfo;
  private FireBusinessObjectChangedHandler mFireBusinessObjectChangedHandler;
  private InvokePickRegisterDelegate mInvokePickRegisterDelegate;
 }
}
