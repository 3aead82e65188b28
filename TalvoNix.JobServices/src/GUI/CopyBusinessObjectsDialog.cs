/*
 * Shows a tabbed dialog that lists, for each business-object factory, the objects of a source job
 * that are missing from a destination job or differ from their counterpart there, and copies the
 * ones the user ticks. The constructor builds one tab, one CopyObjectsControl and one
 * CopyBusinessObjectsHelper per factory. Each helper fills a DataTable grid whose rows are grouped
 * by a New or Modified status and carry an Include check box. Subclasses supply the compared
 * fields, the difference test and any extra UI, while the helpers call back into the dialog for
 * cell values, column types and the source filter. Helpers report count changes to the dialog,
 * which enables OK only while some helper lists rows; OK runs every helper's copy, and closing
 * saves every grid layout.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using TalvoNix.DataAccess;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices.GUI
{
    public abstract partial class CopyBusinessObjectsDialog : CopyObjectsForm
    {
        #region Fields

        /// <summary>
        /// Text written into each row's Status column; it is also how ToggleInclude and
        /// HandleIncludeChanged tell new rows from modified ones.
        /// </summary>
        private static readonly string StatusNew = UIContent.CopyBusinessObjectsDialogStatusNew;
        private static readonly string StatusModified = UIContent.CopyBusinessObjectsDialogStatusModified;

        private Job mSourceJob;
        private Job mDestinationJob;

        /// <summary>
        /// BusinessObjectFactory Type --> CopyBusinessObjectsHelper
        /// </summary>
        private Dictionary<BusinessObjectFactory, CopyBusinessObjectsHelper> mHelpers = new Dictionary<BusinessObjectFactory, CopyBusinessObjectsHelper>();

        #endregion

        #region Constructor

        /// <summary>
        /// For each factory, in the order given, this adds a tab captioned with the factory's
        /// readable name, fills it with a docked CopyObjectsControl, and creates, initialises and
        /// loads that factory's helper. Init must run before LoadGrid because the grid and labels
        /// come from the control that Init stores.
        /// </summary>
        public CopyBusinessObjectsDialog(Job sourceJob, Job destinationJob, params BusinessObjectFactory[] factories)
        {
            mSourceJob = sourceJob;
            mDestinationJob = destinationJob;

            foreach (BusinessObjectFactory factory in factories)
            {
                tabObjectTypes.TabPages.Add(factory.HumanReadableName);
                // The page just added is the last one, and it is cast to TabPageEx so its size can
                // match the tab control's client area.
                TabPageEx tabPage = (TabPageEx)tabObjectTypes.TabPages[tabObjectTypes.TabPages.Count - 1];
                tabPage.Size = tabObjectTypes.ClientSize;

                CopyObjectsControl control = new CopyObjectsControl();
                control.Dock = DockStyle.Fill;
                tabPage.Controls.Add(control);

                CopyBusinessObjectsHelper helper = CreateHelper(factory);
                helper.Init(this, sourceJob, destinationJob, control);
                // Subclasses add their extra controls here, after Init has given the helper its
                // control but before the grid is loaded.
                AddOptionalUI(helper);

                mHelpers.Add(factory, helper);

                helper.LoadGrid();
            }

            btnOK.Click += HandleOK;
            btnCancel.Click += HandleCancel;

            mCaptionController.CustomizeFormCaption += mCaptionController_CustomizeFormCaption;
        }

        private string mCaptionController_CustomizeFormCaption(CaptionController sender, Form form, string proposedCaption)
        {
            // The title names both jobs by readable code; when either job is missing, null is
            // returned instead of a formatted title.
            if (mSourceJob != null && mDestinationJob != null)
            {
                return string.Format(UIContent.CopyBusinessObjectsDialogTitle, mSourceJob.ReadableCode, mDestinationJob.ReadableCode);
            }
            else
            {
                return null;
            }
        }

        #endregion

        #region Methods

        protected abstract void AddOptionalUI(CopyBusinessObjectsHelper helper);

        protected virtual CopyBusinessObjectsHelper CreateHelper(BusinessObjectFactory factory)
        {
            return new CopyBusinessObjectsHelper(factory);
        }

        /// <summary>
        /// Returns null when no helper was registered for the factory.
        /// </summary>
        protected CopyBusinessObjectsHelper GetHelper(BusinessObjectFactory factory)
        {
            CopyBusinessObjectsHelper helper;
            mHelpers.TryGetValue(factory, out helper);
            return helper;
        }

        protected abstract string[] GetFieldsToAutoCompareAndDisplay(BusinessObjectFactory factory);

        protected virtual Filter GetSourceObjectsFilter()
        {
            return null;
        }

        protected virtual Hashtable GetUserResponses(CopyBusinessObjectsHelper helper)
        {
            return null;
        }

        protected virtual RepositoryItem GetColumnEditor(CopyBusinessObjectsHelper helper, string columnName)
        {
            return null;
        }

        protected virtual Type GetColumnType(CopyBusinessObjectsHelper helper, string columnName)
        {
            return typeof(string);
        }

        protected abstract string GetNonHumanReadableColumnCaption(BusinessObjectFactory factory, string columnName);

        /// <summary>
        /// Foreign-key columns show the referenced object's readable value; other columns show the
        /// display value, unwrapped from IViewDependentValue to the text currently on screen.
        /// </summary>
        protected virtual object GetCellValue(BusinessObject businessObject, ColumnInfo info)
        {
            object cellValue;
            if (info.Factory != null)
            {
                cellValue = businessObject.GetHumanReadableForeignKeyColumnValue(info.mColumnName);
            }
            else
            {
                cellValue = businessObject.GetDisplayColumnValue(info.mColumnName);
                if (cellValue is IViewDependentValue)
                {
                    cellValue = ((IViewDependentValue)cellValue).DisplayValue;
                }
            }

            return cellValue;
        }

        /// <summary>
        /// Supplies values for fields the factory has no ColumnInfo for; the base version leaves
        /// those cells empty (DBNull).
        /// </summary>
        protected virtual object GetCellValue(BusinessObject businessObject, DataRow row, string columnName)
        {
            return null;
        }

        /// <summary>
        /// The subclass override gets the first say through handled; only when it leaves handled
        /// false does the generic comparison run.
        /// </summary>
        internal bool IsDifferent(BusinessObject sourceObject, BusinessObject destinationObject, string columnName)
        {
            bool handled;
            bool different = IsDifferent(sourceObject, destinationObject, columnName, out handled);
            if (!handled)
            {
                different = IsDifferentInternal(sourceObject, destinationObject, columnName);
            }

            return different;
        }

        protected abstract bool IsDifferent(BusinessObject sourceObject, BusinessObject destinationObject, string columnName, out bool handled);

        /// <summary>
        /// Both objects are read through the same ColumnInfo from the source factory, so the
        /// destination object is assumed to expose the same column.
        /// </summary>
        protected bool IsDifferentInternal(BusinessObject sourceObject, BusinessObject destinationObject, string columnName)
        {
            ColumnInfo info = sourceObject.Factory.GetColumnInfo(columnName);

            object sourceValue = GetCellValue(sourceObject, info);
            object destinationValue = GetCellValue(destinationObject, info);

            // Doubles count as equal when BusinessObject.IsZero accepts their difference, so
            // rounding noise does not mark a row as modified.
            if (info.IsFloat && sourceValue is double && destinationValue is double)
            {
                return !BusinessObject.IsZero((double)sourceValue - (double)destinationValue);
            }
            else if (info.Factory != null && sourceValue is string && destinationValue is string)
            {
                return string.Compare(sourceValue.ToString(), destinationValue.ToString(), true) != 0;
            }
            else
            {
                return !Equals(sourceValue, destinationValue);
            }
        }

        /// <summary>
        /// OK depends on the total new and modified counts of all tabs, not on how many rows are
        /// ticked.
        /// </summary>
        internal void HandleCountsChanged()
        {
            bool enableOK = false;
            foreach (CopyBusinessObjectsHelper helper in mHelpers.Values)
            {
                if (helper.mNewCount > 0 || helper.mModifiedCount > 0)
                {
                    enableOK = true;
                    break;
                }
            }

            btnOK.Enabled = enableOK;
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            // Rows are grouped by Status, so the groups are opened again every time the dialog
            // becomes visible.
            if (Visible)
            {
                foreach (CopyBusinessObjectsHelper helper in mHelpers.Values)
                {
                    helper.mControl.gridObjects.PrimaryView.ExpandAllGroups();
                }
            }
        }

        /// <summary>
        /// Every helper copies its own ticked objects before the dialog closes; a helper with
        /// nothing ticked passes an empty list.
        /// </summary>
        private void HandleOK(object sender, EventArgs e)
        {
            foreach (CopyBusinessObjectsHelper helper in mHelpers.Values)
            {
                helper.DoCopy();
            }

            Close();
        }

        private void HandleCancel(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Layouts are saved on every close, whether through OK or otherwise, under the same key
        /// the saved-view manager was given in BuildGrid.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            foreach (CopyBusinessObjectsHelper helper in mHelpers.Values)
            {
                helper.SaveGridLayout();
            }
        }

        #endregion

        #region Static Method

        /// <summary>
        /// Shows the job register so the user can pick a source job, then makes sure that job is
        /// loaded. The prompt only appears when JobFactory.LibraryJob is set; otherwise, or when
        /// the user cancels, null is returned. wasSourceJobLoaded tells the caller whether the job
        /// was already loaded before this call.
        /// </summary>
        public static Job PromptForAndLoadSourceJob(Form parent, Job destinationJob, out bool wasSourceJobLoaded)
        {
            Job sourceJob = null;
            wasSourceJobLoaded = false;

            if (JobFactory.LibraryJob != null)
            {
                try
                {
                    JobRegisterDialog.SummaryOfPurpose = UIContent.PromptSelectSourceJob;
                    // The destination job is hidden from the list, so it cannot be picked as its
                    // own source.
                    JobRegisterDialog.OtherJobsToHide = new string[] { destinationJob.Code };

                    SelectionRegister selectionRegister = DialogManager.Instance.ShowSelectionRegisterDialog(BidMaster.Instance, JobFactory.GetFactory(), false, parent);
                    if (selectionRegister != null && !selectionRegister.Cancelled)
                    {
                        sourceJob = (Job)selectionRegister.SelectedRow;
                    }
                }
                finally
                {
                    // These register settings are static, so they are reset in finally; without
                    // this, later uses of the register would keep this purpose text and hidden
                    // job.
                    JobRegisterDialog.SummaryOfPurpose = string.Empty;
                    JobRegisterDialog.OtherJobsToHide = null;
                }
            }

            if (sourceJob != null)
            {
                wasSourceJobLoaded = sourceJob.IsLoaded;
                if (!wasSourceJobLoaded)
                {
                    // The loaded job returned by Load replaces the registry row that was selected.
                    sourceJob = sourceJob.Load(false, true);
                }
            }

            return sourceJob;
        }

        #endregion

        #region Helper

        protected partial class CopyBusinessObjectsHelper
        {
            #region Fields

            public Job mSourceJob;
            public Job mDestinationJob;
            public BusinessObjectFactory mFactory;
            public CopyObjectsControl mControl;

            /// <summary>
            /// Totals of new and modified rows in the grid, rebuilt by RefreshData and read by the
            /// dialog to enable OK.
            /// </summary>
            protected internal int mNewCount;
            protected internal int mModifiedCount;
            /// <summary>
            /// How many of those rows are ticked; RefreshData, ToggleInclude and
            /// HandleIncludeChanged each keep these counts in step with mIncludedUids.
            /// </summary>
            private int mSelectedNewCount;
            private int mSelectedModifiedCount;

            private CopyBusinessObjectsDialog mParent;
            private GridCellStyleController mStyleController;

            protected GridControlEx mGridObjects;
            private DataTable mTable;
            /// <summary>
            /// UIDs of the ticked source objects. DoCopy copies from this set, and RefreshData uses
            /// it to restore the ticks in a rebuilt table.
            /// </summary>
            protected HashSet<System.Guid> mIncludedUids = new HashSet<System.Guid>();

            #endregion

            #region Constructor

            public CopyBusinessObjectsHelper(BusinessObjectFactory factory)
            {
                mFactory = factory;
            }

            /// <summary>
            /// Wires the helper to its dialog, jobs and control. It must run before LoadGrid,
            /// because every grid and label call goes through mControl and mGridObjects.
            /// </summary>
            internal void Init(CopyBusinessObjectsDialog parent, Job sourceJob, Job destinationJob, CopyObjectsControl control)
            {
                mParent = parent;
                mSourceJob = sourceJob;
                mDestinationJob = destinationJob;
                mControl = control;
                mGridObjects = control.gridObjects;

                mControl.grpSelectedObjects.Text = string.Format(UIContent.CopyBusinessObjectsDialogSelectedObjects, mFactory.HumanReadableName, sourceJob.ReadableCode);
                mControl.lblNewObjectsLabel.Text = string.Format(UIContent.CopyBusinessObjectsDialogLabelNewObjects, mFactory.HumanReadableName);
                mControl.lblModifiedObjectsLabel.Text = string.Format(UIContent.CopyBusinessObjectsDialogLabelModifiedObjects, mFactory.HumanReadableName);

                mControl.btnToggleNew.Click += HandleToggleInclude;
                mControl.btnToggleModified.Click += HandleToggleInclude;
            }

            internal void LoadGrid()
            {
                BuildGrid();
                RefreshData();
            }

            #endregion

            #region Grid

            /// <summary>
            /// Between BeginUpdate and EndUpdate this prepares the saved-view manager, sets up the
            /// columns, fills the data and hooks the style and display handlers. EndUpdate sits in
            /// finally so the grid does not stay frozen if a step throws.
            /// </summary>
            private void BuildGrid()
            {
                try
                {
                    mGridObjects.BeginUpdate();

                    mGridObjects.SavedViewManager.Init("Copy" + mFactory.TableName, mGridObjects, false, null, true);

                    SetupGridColumns();
                    RefreshData();

                    // The null check keeps the style controller, and its handler, from being
                    // created more than once for the same grid.
                    if (mStyleController == null)
                    {
                        mStyleController = new GridCellStyleController(mGridObjects);
                        mStyleController.CustomDisplayStyle += HandleCustomDisplayStyle;
                    }

                    mGridObjects.ViewLoaded += HandleSavedViewLoaded;

                    // The display-text handler is hooked only for currency-aware factories.
                    if (mFactory.IsCurrencyAware)
                    {
                        ((GridViewEx)mGridObjects.PrimaryView).CustomColumnDisplayText += HandleCustomColumnDisplayText;
                    }
                }
                finally
                {
                    mGridObjects.EndUpdate();
                }
            }

            /// <summary>
            /// Reformats double values in currency-dependent columns with the currency shown for
            /// that row's source object. Rows whose object cannot be found, or has no currency,
            /// keep the grid's default text.
            /// </summary>
            private void HandleCustomColumnDisplayText(object sender, DevExpress.XtraGrid.Views.Base.CustomColumnDisplayTextEventArgs e)
            {
                GridViewEx gridView = (GridViewEx)sender;
                if (e.Column != null && e.Value is double)
                {
                    ColumnInfo info = mFactory.GetColumnInfo(e.Column.FieldName);
                    if (info != null && info.mIsCurrencyDependentColumn)
                    {
                        int rowHandle = gridView.GetRowHandle(e.ListSourceRowIndex);
                        BusinessObject businessObject = this.GetBusinessObjectFromRowHandle(gridView, rowHandle);
                        if (businessObject != null)
                        {
                            TalvoNix.UtilityServices.Configuration.ICurrency currency = businessObject.GetDisplayedCurrency(info.mColumnName);
                            if (currency != null)
                            {
                                e.DisplayText = DecimalPrecisionController.FormatValue(info.DecimalPrecision, info.FieldFormat, currency, e.Value);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Looks up the row's source object by its UID column in the source job; deleted
            /// objects and invalid row handles give null.
            /// </summary>
            private BusinessObject GetBusinessObjectFromRowHandle(GridViewEx view, int rowHandle)
            {
                BusinessObject businessObject = null;
                if (GridControlEx.IsValidRow(view, rowHandle))
                {
                    DataRowView drv = view.GetRow(rowHandle) as DataRowView;
                    if (drv != null)
                    {
                        businessObject = mFactory.GetBusinessObject(mSourceJob, (Guid)drv["UID"]);
                    }

                    if (businessObject != null && businessObject.IsDeleted)
                    {
                        businessObject = null;
                    }
                }

                return businessObject;
            }

            /// <summary>
            /// Applies SetupGridColumns again after a saved view is loaded, so the hidden, grouped
            /// and editable columns stay as that method arranges them.
            /// </summary>
            private void HandleSavedViewLoaded(GridViewEx grid)
            {
                SetupGridColumns();
            }

            /// <summary>
            /// Captions the factory's columns and makes them read-only, hides the bookkeeping
            /// columns, groups the rows by status and puts the editable Include check box first.
            /// </summary>
            private void SetupGridColumns()
            {
                GridViewEx view = mGridObjects.PrimaryView;
                foreach (DevExpress.XtraGrid.Columns.GridColumn column in view.Columns)
                {
                    switch (column.FieldName)
                    {
                        case "UID":
                        case "ModifiedFields":
                        case "DestinationUID":
                            column.Visible = false;
                            break;
                        case "Status":
                            column.GroupIndex = 0;
                            column.OptionsColumn.AllowEdit = false;
                            break;
                        case "Include":
                            column.ColumnEdit = mGridObjects.CheckEditor;
                            column.OptionsColumn.AllowEdit = true;
                            column.VisibleIndex = 0;
                            break;
                        default:
                            ColumnInfo info = mFactory.GetColumnInfo(column.FieldName);
                            if (info != null)
                                column.Caption = info.CleanCaption;
                            column.OptionsColumn.AllowEdit = false;
                            break;
                    }
                }
            }

            internal void SaveGridLayout()
            {
                Utility.SaveGridLayout(null, "Copy" + mFactory.TableName, mGridObjects);
            }

            /// <summary>
            /// Rebuilds the table from scratch: it picks the columns, keeps only source objects
            /// that are new or differ from their destination counterpart, and restores the ticks of
            /// the previous table by source UID. It then binds the grid and reports the counts.
            /// </summary>
            public void RefreshData()
            {
                using (new WaitCursor())
                {
                    HashSet<Guid> previousIncludedUids = null;
                    if (mTable != null)
                    {
                        mTable.Dispose();
                        // The ticks are copied before the set is cleared, so rows that still
                        // appear after the rebuild keep their Include value.
                        previousIncludedUids = new HashSet<Guid>(mIncludedUids);
                        mIncludedUids.Clear();
                    }

                    ArrayList allFieldNames = new ArrayList(mParent.GetFieldsToAutoCompareAndDisplay(mFactory));
                    ArrayList fieldNamesNotPresentOnFactory = new ArrayList();

                    // Names the factory does not know are moved to a separate list; i-- makes the
                    // next name, which slides into slot i, get checked. For example, with A, X, B
                    // and X unknown, X moves out and B is checked next at index 1.
                    for (int i = 0; i < allFieldNames.Count; i++)
                    {
                        if (mFactory.GetColumnInfo((string)allFieldNames[i]) == null)
                        {
                            fieldNamesNotPresentOnFactory.Add(allFieldNames[i]);
                            allFieldNames.RemoveAt(i--);
                        }
                    }

                    // UID goes first so the Guid-column sweep below, which starts at index 1,
                    // keeps it.
                    allFieldNames.Insert(0, "UID");

                    mTable = this.mFactory.CreateEmptyReportTable((string[])allFieldNames.ToArray(typeof(string)));
                    // Every other Guid column the report table creates is dropped, with i-- again
                    // compensating for the removal.
                    for (int i = 1; i < mTable.Columns.Count; i++)
                    {
                        if (mTable.Columns[i].DataType == typeof(Guid))
                        {
                            mTable.Columns.RemoveAt(i--);
                        }
                    }

                    foreach (string columnName in fieldNamesNotPresentOnFactory)
                    {
                        // Columns without ColumnInfo take their type from the dialog, which
                        // defaults to string.
                        mTable.Columns.Add(columnName, mParent.GetColumnType(this, columnName));
                    }

                    mTable.Columns.Add("ModifiedFields", typeof(string));
                    mTable.Columns.Add("DestinationUID", typeof(Guid));
                    mTable.Columns.Add("Status", typeof(string));
                    mTable.Columns.Add("Include", typeof(bool));

                    mNewCount = 0;
                    mModifiedCount = 0;
                    mSelectedNewCount = 0;
                    mSelectedModifiedCount = 0;

                    foreach (BusinessObject sourceObject in mFactory.GetBusinessObjects(mSourceJob, mParent.GetSourceObjectsFilter()))
                    {
                        // The matching object in the destination job; null marks the source object
                        // as new.
                        BusinessObject destinationObject = sourceObject.GetLikeInstance(mDestinationJob, null);

                        string modifiedFields = this.GetModifiedFields(sourceObject, destinationObject);
                        // Objects that exist in both jobs with no field differences get no row and
                        // are not counted.
                        if (destinationObject == null || modifiedFields != null)
                        {
                            if (destinationObject == null)
                            {
                                mNewCount++;
                            }
                            else
                            {
                                mModifiedCount++;
                            }

                            DataRow row = CreateRow(sourceObject, destinationObject, modifiedFields);

                            // On the first load previousIncludedUids is null, so every row starts
                            // unticked.
                            bool include = previousIncludedUids != null && previousIncludedUids.Contains(sourceObject.UID);
                            row["Include"] = include;
                            if (include)
                            {
                                mIncludedUids.Add(sourceObject.UID);
                                if (destinationObject == null)
                                {
                                    mSelectedNewCount++;
                                }
                                else
                                {
                                    mSelectedModifiedCount++;
                                }
                            }
                        }
                    }

                    // The handler is hooked only after the rows are filled, so setting Include
                    // above does not count a tick twice.
                    this.mTable.ColumnChanged += HandleColumnChanged;

                    this.mGridObjects.SetDataSource(this.mTable);
                    this.mGridObjects.PrimaryView.ExpandAllGroups();
                    this.mGridObjects.PrimaryView.BestFitColumns();

                    HandleCountsChanged();
                }
            }

            /// <summary>
            /// Updates the four count labels, enables each toggle button only when its status has
            /// rows, and passes the change on to the dialog.
            /// </summary>
            private void HandleCountsChanged()
            {
                mControl.lblTotalNew.Text = mNewCount.ToString();
                mControl.lblTotalModified.Text = mModifiedCount.ToString();
                mControl.lblSelectedNew.Text = mSelectedNewCount.ToString();
                mControl.lblSelectedModified.Text = mSelectedModifiedCount.ToString();

                mControl.btnToggleNew.Enabled = mNewCount > 0;
                mControl.btnToggleModified.Enabled = mModifiedCount > 0;

                mParent.HandleCountsChanged();
            }

            /// <summary>
            /// Fills and adds one row. New rows get an empty ModifiedFields and Guid.Empty as
            /// DestinationUID; modified rows get the joined list of differing fields and the
            /// destination object's UID.
            /// </summary>
            private DataRow CreateRow(BusinessObject sourceObject, BusinessObject destinationObject, string modifiedFields)
            {
                DataRow row = mTable.NewRow();
                row["UID"] = sourceObject.UID;

                if (destinationObject == null)
                {
                    row["ModifiedFields"] = string.Empty;
                    row["DestinationUID"] = Guid.Empty;
                    row["Status"] = StatusNew;
                }
                else
                {
                    row["ModifiedFields"] = modifiedFields;
                    row["DestinationUID"] = destinationObject.UID;
                    row["Status"] = StatusModified;
                }

                foreach (string name in mParent.GetFieldsToAutoCompareAndDisplay(mFactory))
                {
                    string columnName = name;
                    ColumnInfo info = mFactory.GetColumnInfo(columnName);

                    object cellValue = null;

                    if (info == null)
                    {
                        cellValue = mParent.GetCellValue(sourceObject, row, columnName);
                    }
                    else
                    {
                        cellValue = mParent.GetCellValue(sourceObject, info);
                        if (info.Factory != null)
                        {
                            //set column to -D
                            columnName = columnName + "-D";
                        }
                    }

                    // Null values are stored as DBNull, as the DataRow requires.
                    row[columnName] = cellValue == null ? Convert.DBNull : cellValue;
                }

                mTable.Rows.Add(row);
                return row;
            }

            /// <summary>
            /// Returns null when there is no destination object or no compared field differs;
            /// otherwise it returns the differing names joined by "|", for example "Name|Cost".
            /// </summary>
            private string GetModifiedFields(BusinessObject sourceObject, BusinessObject destinationObject)
            {
                string modifiedFields = null;

                if (destinationObject != null)
                {
                    ArrayList fields = new ArrayList();
                    foreach (string columnName in mParent.GetFieldsToAutoCompareAndDisplay(mFactory))
                    {
                        if (mParent.IsDifferent(sourceObject, destinationObject, columnName))
                        {
                            fields.Add(columnName);
                        }
                    }

                    if (fields.Count > 0)
                    {
                        modifiedFields = string.Join("|", (string[])fields.ToArray(typeof(string)));
                    }
                }

                return modifiedFields;
            }

            /// <summary>
            /// All columns except Include are drawn read-only, and a cell is highlighted when its
            /// column name, with any -D suffix removed, appears in the row's ModifiedFields text.
            /// </summary>
            private DisplayStyle HandleCustomDisplayStyle(GridColumn column, object row)
            {
                DisplayStyle ds = DisplayStyle.Normal;
                if (column.FieldName != "Include")
                {
                    ds |= DisplayStyle.ReadOnly;
                }
                if (((string)((DataRowView)row).Row["ModifiedFields"]).IndexOf(column.FieldName.Replace("-D", "")) > -1)
                {
                    //if ModifiedFields contains the column name, highlight that cell.
                    ds |= DisplayStyle.Negative | DisplayStyle.Attention;
                }

                return ds;
            }

            private void HandleToggleInclude(object sender, EventArgs e)
            {
                ToggleInclude(sender == mControl.btnToggleNew);
            }

            /// <summary>
            /// Works on the visible rows of one status. If any of them is ticked, all of them are
            /// unticked; if none is ticked, all are ticked. For example, with three visible new
            /// rows of which one is ticked, include is false, only that row changes and
            /// mSelectedNewCount drops by one.
            /// </summary>
            protected virtual void ToggleInclude(bool isNew)
            {
                string status = isNew ? StatusNew : StatusModified;

                List<DataRowView> rows = new List<DataRowView>(mGridObjects.PrimaryView.GetVisibleRows().OfType<DataRowView>().Where(delegate(DataRowView row) { return row["Status"] as string == status; }));
                bool include = !rows.Any(delegate(DataRowView row) { return (bool)row["Include"]; });

                mGridObjects.BeginUpdate();
                // The ColumnChanged handler is unhooked while rows are set, because this loop
                // updates the set and counts itself; left hooked, every change would be counted
                // twice.
                mTable.ColumnChanged -= HandleColumnChanged;

                foreach (DataRowView row in rows)
                {
                    // Rows already at the target value are skipped, so the counts change only for
                    // rows that really flip.
                    if ((bool)row["Include"] != include)
                    {
                        row["Include"] = include;

                        Guid uid = DataAccessManager.GetSafeDbGuid(row["UID"]);
                        if (include)
                        {
                            mIncludedUids.Add(uid);
                        }
                        else
                        {
                            mIncludedUids.Remove(uid);
                        }

                        if (isNew)
                        {
                            mSelectedNewCount += include ? 1 : -1;
                        }
                        else
                        {
                            mSelectedModifiedCount += include ? 1 : -1;
                        }
                    }
                }

                mTable.ColumnChanged += HandleColumnChanged;
                mGridObjects.EndUpdate();

                HandleCountsChanged();
            }

            /// <summary>
            /// Changes to the Include column, whether made by the user in the grid or by code while
            /// the handler is hooked, go through HandleIncludeChanged with the value about to be
            /// stored.
            /// </summary>
            private void HandleColumnChanged(object sender, DataColumnChangeEventArgs e)
            {
                if (e.Column.ColumnName == "Include")
                {
                    HandleIncludeChanged(e.Row, (bool)e.ProposedValue);
                }
            }

            protected virtual void HandleIncludeChanged(DataRow row, bool include)
            {
                Guid uid = DataAccessManager.GetSafeDbGuid(row["UID"]);
                if (include)
                {
                    mIncludedUids.Add(uid);
                }
                else
                {
                    mIncludedUids.Remove(uid);
                }

                // Any status other than the new-status text is counted as modified.
                if (StatusNew.Equals(row["Status"]))
                {
                    mSelectedNewCount += include ? 1 : -1;
                }
                else
                {
                    mSelectedModifiedCount += include ? 1 : -1;
                }

                HandleCountsChanged();
            }

            /// <summary>
            /// Fetches each ticked UID from the source job, skips UIDs that no longer resolve, and
            /// inserts the rest into the destination job in one copy-flagged call, passing along
            /// any user responses the dialog supplies.
            /// </summary>
            protected internal virtual void DoCopy()
            {
                ArrayList objects = new ArrayList();

                foreach (Guid uid in mIncludedUids)
                {
                    BusinessObject sourceObject = mFactory.GetBusinessObject(mSourceJob, uid);
                    if (sourceObject != null)
                    {
                        objects.Add(sourceObject);
                    }
                }

                mFactory.InsertBusinessObjectsEx(mDestinationJob, null, objects, BusinessObjectFactory.InsertActionFlags.Copy, mParent.GetUserResponses(this), false);
            }

            #endregion
        }

        #endregion
    }
}
