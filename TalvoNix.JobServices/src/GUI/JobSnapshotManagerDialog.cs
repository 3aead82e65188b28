/*
 * Shows a master-detail grid of regular jobs, with each job's snapshots nested beneath it, and
 * routes grid actions (create, open, edit, delete, print, create a job from a snapshot) to
 * JobSnapshotManager. RefreshGrid loads job report rows and JobSnapshots rows, swaps geographic
 * ids for captions and converts stored dates to local time. On the first load it builds a DataSet
 * whose relation links job Code to snapshot JobCode; on later loads it merges fresh rows into the
 * same tables, so the grid binding stays in place. Job change notifications, snapshot actions and
 * the refresh action all lead back into RefreshGrid. Sorting events save and then restore which
 * master rows are expanded, keyed by job code, and a loaded saved layout is reconciled by
 * rebuilding columns against the current tables.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Utils;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using TalvoNix.ActiveDirectoryServices;
using TalvoNix.DataAccess;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.JobServices.GUI
{
    /// <summary>
    /// Fills the inherited GridControl with two levels: the primary view holds one row per job, and
    /// detail view 0 holds that job's snapshot rows.
    /// </summary>
    public class JobSnapshotManagerDialog : JobSnapshotManagerForm
    {
        /// <summary>
        /// Ordered field names of the job report table that become primary view columns. It is
        /// filled once by InitColumnNames and read by AddColumns, so it must be set before
        /// PrepareGrid runs.
        /// </summary>
        private IReadOnlyCollection<string> mColumnNames;
        private DataSet mDataSet;  // dataset that groups jobs and snapshot tables, for nesting/master-detail grid
        /// <summary>
        /// Created as a copy of the first loaded report table and kept for the dialog's lifetime.
        /// Later refreshes update its rows in place through Rows.Find by UID, and
        /// DataRowCollection.Find needs the table to have a primary key.
        /// </summary>
        private DataTable mJobsTable;  // holds the Job data of the DataSet
        /// <summary>
        /// This is the JobSnapshots table object from the first load itself. Later loads only copy
        /// their rows into it, so the relation and the grid binding keep pointing at the same
        /// table.
        /// </summary>
        private DataTable mJobSnapshotsTable;  // holds the Snapshot of the Jobs in the DataSet
        /// <summary>
        /// Created in PrepareGrid. It is kept in a field so HDDispose can unhook its
        /// CustomDisplayStyle handler.
        /// </summary>
        private GridCellStyleController mStyleController;

        /// <summary>
        /// Key under which SavedViewManager is initialized and under which OnVisibleChanged saves
        /// the layout when the dialog is hidden.
        /// </summary>
        private const string SAVED_VIEW_TABLE_NAME = "JobSnapshotManager";

        // Holds the expanded state of the rows of the main grid before sorting/grouping starts, and after sorting/grouping ends
        // We use this information to expand the same rows in that grid again after the sorting/grouping ends
        private Dictionary<string, bool> mExpandedRowsState;
        
        /// <summary>
        /// InitColumnNames runs first because PrepareGrid, through AddColumns, iterates
        /// mColumnNames. Data is loaded inside PrepareGrid before the detail view options are set
        /// further down.
        /// </summary>
        public JobSnapshotManagerDialog()
        {
            InitColumnNames();

            // Registers the dialog and the shared clipboard helper as action consumers of the
            // primary view, so ActionManager can ask this class about enabling and visibility and
            // can dispatch DoAction identifiers.
            ActionManager.AddActionConsumer(this, GridControl.PrimaryView);
            ActionManager.AddActionConsumer(GridClipboardHelper.Instance, GridControl.PrimaryView);

            PrepareGrid();

            SetupButtons();

            // The tab caption is always the dialog title. The form caption switches to the
            // create-job text while selection mode is active.
            mCaptionController.CustomizeTabCaption += HandleCustomizeTabCaption;
            mCaptionController.CustomizeFormCaption += HandleCustomizeFormCaption;

            // Update grid when a job is created, deleted or updated (affects grid caption and InUse column)
            JobFactory.GetFactory().AddBusinessObjectsChangedEventHandler(BidMaster.Instance,
                HandleJobUpdated);

            // Listen to events related to sorting and grouping in the grid, so we can expand the same master rows
            // after the sort/group operation finishes
            GridControl.PrimaryView.StartSorting += HandleViewOnStartSorting;
            GridControl.PrimaryView.EndSorting += HandleViewOnEndSorting;
            // EndGrouping does not restore expansion. It only discards the recorded state and
            // collapses all details; restoring happens after sorting.
            GridControl.PrimaryView.EndGrouping += HandleViewEndGrouping;

            // A double-click on a data row in either level fires FileLoad through
            // HandleDoubleClick.
            GridControl.DoubleClick += HandleDoubleClick;

            // Detail rows open inline beneath their master row instead of being zoomed into a view
            // of their own.
            GridControl.PrimaryView.OptionsDetail.AllowZoomDetail = false;

            // One job at a time in the primary view; the job-level actions read only the focused
            // row.
            GridControl.PrimaryView.OptionsSelection.MultiSelect = false;

            // Row multi-select on the detail level lets HandleDeleteSnapshot collect several
            // snapshots from GetSelectedRows in one request.
            GridViewEx detailView = GridControl.GetDetailView(0);
            if (detailView != null)
            {
                detailView.OptionsSelection.MultiSelectMode = GridMultiSelectMode.RowSelect;
                detailView.OptionsSelection.MultiSelect = true;
            }

            // Insert and Delete keys are mapped to FileCreate and FileDelete in
            // HandleGridControlOnProcessGridKey.
            GridControl.ProcessGridKey += HandleGridControlOnProcessGridKey;
        }

        public override void ActivateSelectionMode(bool allowMultiSelect, Filter filter)
        {
            // Force GridView to be a Detail in Selection Mode
            // The user should select jobs when creating a new job from snapshot (not snapshots)
            SetGridView(GridControl.GetDetailView(0));

            // Runs after SetGridView, so the base selection setup works on the detail view chosen
            // just above.
            base.ActivateSelectionMode(allowMultiSelect, filter);
        }

        /// <summary>
        /// The order of this array is the order in which AddColumns adds primary view columns. Each
        /// name is looked up both in the factory's column info and in mJobsTable's columns.
        /// </summary>
        private void InitColumnNames()
        {
            // we use an explicit list instead of ColumnDefaultOrder since ColumnDefaultOrder is incomplete and inconsistent with works
            mColumnNames = new[]
            {
                "Code", "IsInUse", "Description", "LastSaved", "AppVersion", "StatusUID", "Schedule",
                "Location", "City", "County", "State", "Country", "Latitude", "Longitude", "Type",
                "EngineerUID", "OwnerUID", "ArchitectUID", "ContractDuration", "TimeMeasure",
                "FcastStart", "FcastFinish", "Duration", "BidDate", "BidTime", "EstimatorUID",
                "BidLocation", "OwnersEstimate", "OpeningType", "ProposalType", "PlanHolders",
                "LiquidDamages", "UMUID", "RFQContactUID", "DefaultCurrencyName", "CertificationAuthorityUID",
                "MBE", "WBE", "DBE", "OBE1", "OBE2", "OBE3", "OBE4", "OBE5", "OBE6", "OBE7",
                "OptCustomerTagUID", "OptPlant", "OptCity", "OptState", "OptOldContract", "OptNewContract",
                "OptSWO", "OptEstimatorTagUID", "OptDistrictOfficeTagUID", "OptSalesOfficeTagUID",
                "OptJobStatusTagUID", "OptNew2TagUID", "OptBidTypeTagUID", "OptBidDueDate", "OptProposalExpirationDate",
                "OptMobilizationStartDate", "OptOutageStartDate", "OptOutageFinishDate", "OptDemobilizationEndDate",
                "OptPrepareDate", "OptNew3Date", "OptNew4Date", "OptWorkDays", "OptNew5",
                "Notes"
            };
        }

        /// <summary>
        /// Leaves a single close button: OK is hidden, and Cancel gets the close text and closes
        /// the form through HandleCancel.
        /// </summary>
        private void SetupButtons()
        {
            ShowButtons();
            btnOk.Visible = false;

            btnCancel.Click += HandleCancel;
            btnCancel.Text = UIContent.JobSnapshotRegisterDialogButtonOkCloseText;
        }

        /// <summary>
        /// RefreshGrid must run before AddColumns, because AddColumns reads column captions from
        /// mJobsTable, which RefreshGrid creates on its first call. All of this happens inside one
        /// BeginUpdate/EndUpdate pair, so the grid redraws once at the end.
        /// </summary>
        private void PrepareGrid()
        {
            GridControl.BeginUpdate();

            RefreshGrid();

            AddColumns(false);

            // The style controller is bound to the job factory. Its display-style callback makes
            // every cell read-only through HandleGridCustomDisplayStyle.
            mStyleController = new GridCellStyleController(GridControl, new object[] {JobFactory.GetFactory()});
            mStyleController.CustomDisplayStyle += HandleGridCustomDisplayStyle;

            // After a saved layout is applied, HandleSavedViewLoaded rebuilds the columns and
            // drops those with no backing field.
            GridControl.ViewLoaded += HandleSavedViewLoaded;

            // remove blank row from primary view
            GridControl.PrimaryView.OptionsView.NewItemRowPosition = NewItemRowPosition.None;

            // Called after the columns and the ViewLoaded handler are in place, so any view loaded
            // from here reaches HandleSavedViewLoaded.
            GridControl.SavedViewManager.Init(SAVED_VIEW_TABLE_NAME, GridControl);

            GridControl.EndUpdate();
        }

        /// <summary>
        /// Builds the primary columns from mColumnNames plus a hidden HasSnapshots column, then the
        /// detail columns. With rebuild false (the first build), the existing columns are cleared
        /// and the default Code and ID sorts are set. With rebuild true (after a saved layout),
        /// existing columns are kept, only their captions are refreshed, and the layout's sorting
        /// is left as it is.
        /// </summary>
        private void AddColumns(bool rebuild)
        {
            if (!rebuild)
            {
                GridControl.PrimaryView.Columns.Clear();
            }

            var factory = JobFactory.GetFactory();

            foreach (var columnName in mColumnNames)
            {
                var primaryColumnName = columnName;
                // Column info and the table column are both looked up with the original name,
                // before any renaming below.
                var primaryColumnInfo = factory.GetColumnInfo(primaryColumnName);
                var primaryColumn = mJobsTable.Columns[primaryColumnName];

                // A UniqueIdentifier foreign key is shown through its display column instead of
                // the raw Guid: the field becomes the name plus
                // ReportDataTableForeignKeyDisplayColumnSuffix. For example, OwnerUID is bound to
                // OwnerUID followed by that suffix.
                if (primaryColumnInfo?.Type == SqlDbType.UniqueIdentifier)
                {
                    // rename to code/description columns
                    primaryColumnName += BusinessObjectFactory.ReportDataTableForeignKeyDisplayColumnSuffix;
                }

                // The caption comes from the factory's column info first, then from the report
                // column's caption, then an empty string.
                var caption = primaryColumnInfo?.mCaption ?? primaryColumn.Caption ?? ""; 
                // Bit columns get a check editor and all others a text editor, unless the column
                // info marks them as date-only or time-only just below.
                var editor = primaryColumnInfo?.Type == SqlDbType.Bit ? (RepositoryItem)GridControl.CheckEditor : GridControl.TextEditor;

                if (primaryColumnInfo != null)
                {
                    if (primaryColumnInfo.IsDateOnly)
                    {
                        editor = GridControl.DateOnlyEditor;
                    }
                    else if (primaryColumnInfo.IsTimeOnly)
                    {
                        editor = GridControl.TimeOnlyEditor;
                    }
                }

                // AddColumn reuses a column of the same field name if one exists, so a rebuild
                // refreshes the caption instead of adding a duplicate.
                var gridColumn = AddColumn(GridControl.PrimaryView, primaryColumnName, caption, editor);

                //  if column is formatable then enable column for apply decimal format rule

                if (primaryColumnInfo?.IsFormatable == true)
                {
                    // Formatable columns are registered with the decimal precision controller,
                    // using the precision and field format from their column info.
                    DecimalPrecisionController.AddGridColumn(gridColumn, primaryColumnInfo.DecimalPrecision, primaryColumnInfo.FieldFormat);
                }
            }

            // Add extra columns
            var hasSnapshots = AddColumn(GridControl.PrimaryView, "HasSnapshots", UIContent.JobSnapshotManagerDialogHasSnapshotsCaption, GridControl.CheckEditor);

            // HasSnapshots stays hidden and out of the customization form. It exists as the target
            // of HandleFilterJobsWithSnapshots.
            hasSnapshots.OptionsColumn.ShowInCustomizationForm = false;
            hasSnapshots.Visible = false;

            var codeColumn = GridControl.PrimaryView.Columns.ColumnByFieldName("Code");
            // The default ascending sort by Code applies only on the first build. On a rebuild the
            // saved layout's sort order stays.
            if (codeColumn != null && !rebuild)
            {
                codeColumn.SortIndex = 0;
                codeColumn.SortOrder = ColumnSortOrder.Ascending;
            }

            // Recalculates the header height because the captions set above may differ in length.
            GridControl.PrimaryView.RefreshColumnHeaderHeight();

            PrepareDetailGrid(rebuild);
        }

        /// <summary>
        /// Adds four read-only columns to detail view 0, bound to the JobSnapshots fields ID,
        /// Comment, CreateDate and AppVersion. AddColumn is called with isDetail true so an
        /// existing detail column is found and reused.
        /// </summary>
        private void PrepareDetailGrid(bool rebuild)
        {
            var detailView = GridControl.GetDetailView(0);

            if (!rebuild)
            {
                detailView.Columns.Clear();
            }

            var idColumn = AddColumn(detailView, "ID", UIContent.JobSnapshotManagerDialogDetailGridSnapshotIDCaption,
                GridControl.TextEditor, true, true);
            AddColumn(detailView, "Comment", UIContent.JobSnapshotManagerDialogDetailGridCommentCaption,
                GridControl.TextEditor, true, true);
            AddColumn(detailView, "CreateDate", UIContent.JobSnapshotManagerDialogDetailGridCreateDateCaption,
                GridControl.DateTimeEditor, true, true);
            AddColumn(detailView, "AppVersion", UIContent.JobSnapshotManagerDialogDetailGridAppVersionCaption,
                GridControl.TextEditor, true, true);

            // The ascending sort by snapshot ID is set only on the first build, so a saved
            // layout's detail sort survives a rebuild.
            if (!rebuild)
            {
                idColumn.SortIndex = 0;
                idColumn.SortOrder = ColumnSortOrder.Ascending;
            }
        }
        
        /// <summary>
        /// Returns ReadOnly for every column and row, so no cell in either level can be edited.
        /// </summary>
        private DisplayStyle HandleGridCustomDisplayStyle(DevExpress.XtraGrid.Columns.GridColumn column, object row)
        {
            return DisplayStyle.ReadOnly;
        }

        /// <summary>
        /// Looks up columnName in the primary view or, when isDetail is true, in detail view 0 of
        /// the same control, whichever gridView is passed. A found column only gets the new
        /// caption, and repositoryItem and readOnly are then ignored. Otherwise a new column is
        /// created on gridView with those arguments.
        /// </summary>
        private GridColumn AddColumn(GridViewEx gridView, string columnName, string caption, RepositoryItem repositoryItem, bool readOnly = true, bool isDetail = false)
        {
            // try to see if the column already exist in the grid view
            var column = !isDetail ? gridView.GridControlEx.PrimaryView.Columns[columnName] : gridView.GridControlEx.GetDetailView(0).Columns[columnName];
            if (column == null)
            {
                // the column doesn't exist, add a new one
                column = gridView.GridControlEx.AddColumn(gridView, columnName, caption, -1, repositoryItem, readOnly);
            }
            else
            {
                // set properties of existing column
                column.Caption = caption;
            }

            return column;
        }

        /// <summary>
        /// Sends an action identifier to the ActionManager as if it came from the grid interface.
        /// When no ActionManager is set it does nothing. Key presses and double-clicks use it.
        /// </summary>
        private void DoAction(string identifier)
        {
            if (ActionManager != null)
            {
                ActionManager.DoAction(identifier, InterfaceFlags.Grid);
            }
        }

        /// <summary>
        /// True only for jobs that are none of library, snapshot, temp or template, the same kinds
        /// RefreshGrid's main filter leaves out.
        /// </summary>
        private bool IsRegularJob(Job job)
        {
            return (!job.IsLibraryJob && !job.IsSnapshot && !job.IsTempJob && !job.IsTemplate);
        }

        /// <summary>
        /// With job null, reloads every regular job and all snapshots, replaces all snapshot rows
        /// and drops jobs the factory no longer resolves. With a job, it loads only that job's row
        /// by UID and its snapshots by JobCode, adds or overwrites that row, and replaces only that
        /// job's snapshot rows. It returns without work once the form is disposed, because it can
        /// still run later through BeginInvoke.
        /// </summary>
        private void RefreshGrid(Job job = null)
        {
            if (IsDisposed)
                return;

            try
            {
                // Filter for the full load: it excludes the HDLibrary code and snapshot, temp and
                // template jobs. The code literal is passed through PrepForSql.
                var mainJobFilter = "Code <> " + DataAccessManager.PrepForSql("HDLibrary") + " AND IsSnapshot = 0 AND IsTempJob = 0 AND IsTemplate = 0";
                Filter mainJobSubFilter = null;
                string jobSnapshotsFilter = null;
                // retainRows marks a single-job refresh. Only in that case are the other jobs'
                // snapshot rows kept.
                bool retainRows = (job != null);

                if (job != null)
                {
                    // Single quotes in the code are doubled so the filter string stays valid. For
                    // example, code AB'C gives JobCode='AB''C'. The same string later selects the
                    // rows to remove from mJobSnapshotsTable.
                    jobSnapshotsFilter = "JobCode='" + job.Code?.Replace("'", "''") + "'";
                    mainJobSubFilter = new Filter();
                    mainJobSubFilter.AddCondition(
                        "UID",
                        Condition.OperatorType.EQUAL,
                        job.UID);
                }

                var jobSnapshots = DataAccessManager.LoadTable(BidMaster.Instance.Code, "JobSnapshots",
                    jobSnapshotsFilter);
                DataTable mainJob = null;
                // A full refresh uses the string filter. A single-job refresh uses the UID
                // condition through the pre-filter overload.
                if (mainJobSubFilter == null)
                {
                    mainJob = JobFactory.GetFactory().GetReportDataTable(BidMaster.Instance.Code, null, mainJobFilter);
                }
                else
                {
                    mainJob = JobFactory.GetFactory()
                        .GetReportDataTableWithPreFilter(BidMaster.Instance.Code, null, mainJobSubFilter);
                }

                // DateTime columns are collected once, before the row loop, so every row converts
                // the same set of columns.
                var dateColumns = mainJob.Columns.Cast<DataColumn>().Where(col => col.DataType == typeof(DateTime))
                    .ToList();

                // HasSnapshots is computed, not loaded, and is appended as the last column. The
                // first load's copy has it in the same position, which the positional ItemArray
                // copy into mJobsTable relies on.
                mainJob.Columns.Add("HasSnapshots", typeof(bool));
                // BeginLoadData suspends notifications, index maintenance and constraints while
                // each row is rewritten, and EndLoadData turns them back on.
                mainJob.BeginLoadData();
                
                foreach (DataRow dataRow in mainJob.Rows)
                {
                    var uid = (Guid) dataRow["UID"];
                    var jobCode = (string) dataRow["Code"];

                    // True when at least one loaded snapshot row carries this job's code. In a
                    // single-job refresh both tables hold only that job's data, so the result is
                    // still correct for the one row.
                    dataRow["HasSnapshots"] = jobSnapshots.Select("JobCode = '" + jobCode.Replace("'", "''") + "'")?.Any() == true;

                    // Swap Library Id with its corresponding Caption value so that it gets displayed in the report
                    var country = dataRow["Country"] as string;
                    if (!string.IsNullOrWhiteSpace(country) && country.StartsWith(GeographicName.GeographicIdPrefix))
                    {
                        dataRow["Country"] = GeographicName.GetCaption(country);
                    }

                    // The same swap is done for State and OptState. DBNull read with 'as string'
                    // gives null, so null, empty and blank values are skipped, and text without
                    // the prefix stays as it is.
                    var state = dataRow["State"] as string;
                    if (!string.IsNullOrWhiteSpace(state) && state.StartsWith(GeographicName.GeographicIdPrefix))
                    {
                        dataRow["State"] = GeographicName.GetCaption(state);
                    }

                    var optState = dataRow["OptState"] as string;
                    if (!string.IsNullOrWhiteSpace(optState) && optState.StartsWith(GeographicName.GeographicIdPrefix))
                    {
                        dataRow["OptState"] = GeographicName.GetCaption(optState);
                    }

                    // convert datetime values using local time for display
                    foreach (var dateColumn in dateColumns)
                    {
                        ConvertDateTimeValueForDisplay(dataRow, dateColumn.ColumnName);
                    }
                }

                mainJob.EndLoadData();

                // Snapshot dates get the same treatment, so CreateDate in the detail view is shown
                // in local time.
                jobSnapshots.BeginLoadData();

                // convert datetime values using local time for display
                var snapDateColumns = jobSnapshots.Columns.Cast<DataColumn>()
                    .Where(col => col.DataType == typeof(DateTime)).ToList();
                foreach (DataRow dataRow in jobSnapshots.Rows)
                {
                    foreach (var dateColumn in snapDateColumns)
                    {
                        ConvertDateTimeValueForDisplay(dataRow, dateColumn.ColumnName);
                    }
                }

                jobSnapshots.EndLoadData();

                // First load: mJobsTable is a copy of the factory's report table, while the
                // snapshot table is used as loaded. The relation links Code to JobCode with
                // createConstraints false, so no unique or foreign key constraint is added and
                // snapshot rows without a shown job are accepted.
                if (mDataSet == null)
                {
                    mJobsTable = mainJob.Copy();
                    mJobSnapshotsTable = jobSnapshots;

                    mDataSet = new DataSet("JobSnapshotDataset");
                    mDataSet.Tables.Add(mJobsTable);
                    mDataSet.Tables.Add(mJobSnapshotsTable);
                    mDataSet.Relations.Add("MainRelation", mJobsTable.Columns["Code"], mJobSnapshotsTable.Columns["JobCode"], false);

                    // Binding the DataSet with MainRelation gives the primary view the jobs table
                    // and the detail level each job's related snapshot rows.
                    GridControl.SetDataSource(mDataSet, "MainRelation");
                }
                else
                {
                    // Later loads merge into the already bound tables instead of rebinding, so the
                    // grid keeps its binding, columns, filters and focus where possible.
                    mJobsTable.BeginLoadData();
                    try
                    {
                        foreach (DataRow mainRow in mainJob.Rows)
                        {
                            var mainUID = (Guid) mainRow["UID"];
                            // A row not found by UID is appended, and a found one is overwritten
                            // field by field through ItemArray. Both assignments are by position,
                            // so the fresh table must have the same column order as mJobsTable.
                            var orgRow = mJobsTable.Rows.Find(mainUID);
                            if (orgRow == null)
                            {
                                mJobsTable.Rows.Add(mainRow.ItemArray);
                            }
                            else
                            {
                                orgRow.ItemArray = mainRow.ItemArray;
                            }
                        }

                        // Get rid of Jobs that no longer exist
                        if (job == null)
                        {
                            // ToArray takes the matching rows first, so rows are not removed from
                            // the collection while it is being enumerated. Every remaining row's
                            // UID is checked against the factory.
                            foreach (var dataRow in mJobsTable.Rows.Cast<DataRow>()
                                .Where(dataRow => JobFactory.GetFactory().GetJob((Guid)dataRow["UID"]) == null).ToArray())
                            {
                                mJobsTable.Rows.Remove(dataRow);
                            }
                        }
                    }
                    finally
                    {
                        mJobsTable.EndLoadData();
                    }

                    mJobSnapshotsTable.BeginLoadData();
                    try
                    {
                        // In a single-job refresh only rows matching that job's JobCode filter are
                        // removed. Select returns an array, so removing inside the loop does not
                        // disturb the iteration.
                        if (retainRows)
                        {
                            // Remove old rows
                            DataRow[] rowsToRemove = mJobSnapshotsTable.Select(jobSnapshotsFilter);

                            foreach (var rowToRemove in rowsToRemove)
                            {
                                mJobSnapshotsTable.Rows.Remove(rowToRemove);
                            }
                        }
                        else
                        {
                            // In a full refresh all snapshot rows are cleared and then replaced by
                            // the freshly loaded set.
                            mJobSnapshotsTable.Rows.Clear();
                        }

                        foreach (DataRow dataRow in jobSnapshots.Rows)
                        {
                            // Fresh rows are appended by position through ItemArray. Both tables
                            // come from the same JobSnapshots load, so their column layout
                            // matches.
                            mJobSnapshotsTable.Rows.Add(dataRow.ItemArray);
                        }
                    }
                    finally
                    {
                        mJobSnapshotsTable.EndLoadData();
                    }
                }
            }
            finally
            {
                // This runs even if loading throws. Master rows with no detail rows are collapsed,
                // the grid rereads its source, and the factory's report data tables are cleared.
                CollapseEmptyDetailRows();
                GridControl.RefreshDataSource();
                BusinessObjectFactory.ClearReportDataTables(BidMaster.Instance.Code);
            }
        }

        /// <summary>
        /// Writes DBNull for the empty-date value and leaves alone columns whose job column info
        /// says date-only or not DateTime. Every other value is replaced with its local time.
        /// Column info always comes from the job factory, even for snapshot columns, and a name it
        /// does not know is converted. ToLocalTime treats a value whose Kind is not Local as UTC:
        /// 12:00 becomes 14:00 at a +02:00 offset.
        /// </summary>
        private static void ConvertDateTimeValueForDisplay(DataRow row, string columnName)
        {
            // convert datetime values using local time for display
            var val = DataAccessManager.GetSafeDbDateTime(row[columnName], true);

            if (val == DataAccessManager.EmptyDateTime)
            {
                // Empty DB dates should be shown as empty
                // Note: This is eg important for Status/AcceptStatusChangeDate
                row[columnName] = DBNull.Value;
                return;
            }

            var profileInfo = JobFactory.GetFactory().GetColumnInfo(columnName);
            if (profileInfo != null)
            {
                if (profileInfo.mDotNetType != typeof(DateTime) || profileInfo.IsDateOnly)
                {
                    return; // Don't convert Date-Only values since they are based on Midnight and the conversion will shift the date
                }
            }

            row[columnName] = val.ToLocalTime();
        }

        /// <summary>
        /// Walks the visible primary row handles from 0 up to RowCount - 1 and collapses each
        /// master row whose detail is empty, so a job without snapshots shows no open, empty
        /// detail.
        /// </summary>
        private void CollapseEmptyDetailRows()
        {
            for (var i = 0; i < GridControl.PrimaryView.RowCount; ++i)
            {
                if (GridControl.PrimaryView.IsMasterRowEmpty(i))
                {
                    GridControl.PrimaryView.CollapseMasterRow(i);
                }
            }
        }

        #region Event handlers

        private void HandleGridControlOnProcessGridKey(object sender, KeyEventArgs keyEventArgs)
        {
            // Check if filter popup is opened/visible or if is editing any cell, in such cases we should ignore keyboard shortcut!
            if (((GridViewEx)GridControl.FocusedView).IsFilterPopupVisible || GridControl.FocusedView.ActiveEditor != null ) 
            {
                return;
            }

            // Insert creates and Delete deletes through the action manager. Setting Handled keeps
            // the grid from also processing these keys; all other keys pass through untouched.
            switch (keyEventArgs.KeyCode)
            {
                case Keys.Insert:
                    DoAction("FileCreate");
                    keyEventArgs.Handled = true;
                    break;
                case Keys.Delete:
                    DoAction("FileDelete");
                    keyEventArgs.Handled = true;
                    break;
            }
        }

        private void HandleCancel(Object sender, EventArgs eventArgs)
        {
            Close();
        }

        /// <summary>
        /// Converts the screen mouse position to grid coordinates and finds the view under it,
        /// master or detail. Only a hit inside a row fires FileLoad; headers, empty space or a
        /// non-GridView view do nothing.
        /// </summary>
        private void HandleDoubleClick(object sender, EventArgs e)
        {
            var clientPoint = GridControl.PointToClient(MousePosition);
            var grid = GridControl.GetViewAt(clientPoint) as GridView;
            if (grid == null)
                return;

            var hitInfo = grid.CalcHitInfo(clientPoint);
            if (hitInfo.InRow)
            {
                DoAction("FileLoad");
                var dxEventArgs = e as DXMouseEventArgs;
                // Marks the DX mouse event handled so the grid does not also act on the
                // double-click.
                if (dxEventArgs != null) dxEventArgs.Handled = true;
            }
        }

        /// <summary>
        /// Grouped columns are ungrouped and their group indexes remembered. The columns are then
        /// rebuilt in rebuild mode, and grouping is put back with the saved indexes. Finally,
        /// columns whose field is not in the current jobs or snapshots table are removed, so a
        /// layout naming fields the tables lack leaves no unbound columns.
        /// </summary>
        private void HandleSavedViewLoaded(GridViewEx gridView)
        {
            var groupedGridColumns = new Dictionary<GridColumn, int>();
            foreach (GridColumn groupedColumn in GridControl.PrimaryView.GroupedColumns)
            {
                groupedGridColumns.Add(groupedColumn, groupedColumn.GroupIndex);
                groupedColumn.UnGroup();
            }

            // rebuild true keeps the layout's existing columns and sort order and only refreshes
            // captions and adds missing columns.
            AddColumns(true);

            foreach (var groupedGridColumn in groupedGridColumns)
            {
                groupedGridColumn.Key.GroupIndex = groupedGridColumn.Value;
            }

            // ToList copies the matches before removal, so each column collection is not changed
            // while it is being enumerated.
            GridControl.PrimaryView.Columns.Where(primaryViewColumn => !mJobsTable.Columns.Contains(primaryViewColumn.FieldName)).ToList().ForEach(RemoveColumnFromPrimaryView);
            GridControl.GetDetailView(0).Columns.Where(primaryViewColumn => !mJobSnapshotsTable.Columns.Contains(primaryViewColumn.FieldName)).ToList().ForEach(RemoveColumnFromDetailView);
        }

        private void RemoveColumnFromPrimaryView(GridColumn gridColumn)
        {
            if (gridColumn != null)
            {
                GridControl.PrimaryView.Columns.Remove(gridColumn);
            }
        }

        private void RemoveColumnFromDetailView(GridColumn gridColumn)
        {
            if (gridColumn != null)
            {
                GridControl.GetDetailView(0).Columns.Remove(gridColumn);
            }
        }

        /// <summary>
        /// Saves the grid layout under SAVED_VIEW_TABLE_NAME every time the dialog becomes hidden,
        /// after the base handling has run.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            if (!Visible)
            {
                Utility.SaveGridLayout(null, SAVED_VIEW_TABLE_NAME, GridControl);
            }
        }

        private string HandleCustomizeTabCaption(CaptionController sender, Form form, string proposedCaption)
        {
            return UIContent.JobSnapshotManagerDialogTitle;
        }

        /// <summary>
        /// Uses the create-job caption while the dialog is in selection mode and the normal title
        /// otherwise.
        /// </summary>
        private string HandleCustomizeFormCaption(CaptionController sender, Form form, string proposedCaption)
        {
            if (IsSelectionModeActive)
            {
                return UIContent.JobSnapshotManagerDialogCreateJobText;
            }

            return UIContent.JobSnapshotManagerDialogTitle;
        }

        /// <summary>
        /// A change to exactly one object with no deletions becomes a single-job refresh, unless
        /// that job is not regular, in which case nothing is refreshed. Any other change, including
        /// deletions, several objects or none, passes null for a full refresh. The refresh is
        /// posted to the GUI thread through BeginInvoke instead of running inline.
        /// </summary>
        private void HandleJobUpdated(BusinessObjectsChangedEventArgs arg)
        {
            Job job = null;
            if (arg.DeletedArgsList.Count == 0 && arg.GetAffectedBusinessObjects(null).Count() == 1)
            {
                job = arg.GetAffectedBusinessObjects(null).Cast<Job>().First();
                if (!IsRegularJob(job))
                {
                    return; // Ignore Library/Temp/Template/Wrong Snapshot Jobs etc
                }
            }

            GuiThreadInvoker.BeginInvoke(new Action<Job>(RefreshGrid), job);
        }

        /// <summary>
        /// Records whether each visible master row is expanded, keyed by job Code. The code is read
        /// from the data row so the key survives the new row handles a sort assigns. Rows without a
        /// data row, such as group rows, are skipped.
        /// </summary>
        private void HandleViewOnStartSorting(object sender, EventArgs eventArgs)
        {
            if (mExpandedRowsState == null)
            {
                mExpandedRowsState = new Dictionary<string, bool>();
            }

            // Store which rows are expanded
            // so we can restore the same state after sorting/grouping is done
            for (var i = 0; i < GridControl.PrimaryView.RowCount; i++)
            {
                var dataRow = ((ColumnView)GridControl.PrimaryView).GetDataRow(i);
                if (dataRow != null)
                {
                    // The key is the job Code, the same field HandleViewOnEndSorting uses to find
                    // rows again after the sort.
                    mExpandedRowsState.Add(dataRow["Code"].ToString(), GridControl.PrimaryView.GetMasterRowExpanded(i));
                }
            }
        }

        /// <summary>
        /// Collapses every detail first, then expands only the rows whose code was recorded as
        /// expanded; unrecorded codes stay collapsed. For example, if jobs A and C were open before
        /// a sort by description, the rows that hold A and C after the sort are expanded. The state
        /// is then discarded so the next sort records afresh.
        /// </summary>
        private void HandleViewOnEndSorting(object sender, EventArgs e)
        {
            if (mExpandedRowsState == null)
            {
                return;
            }

            GridControl.PrimaryView.CollapseAllDetails();

            // Expand rows that were expanded before sorting/grouping started
            for (var i = 0; i < GridControl.PrimaryView.RowCount; i++)
            {
                var dataRow = ((ColumnView)GridControl.PrimaryView).GetDataRow(i);
                if (dataRow == null)
                {
                    continue;
                }
                bool expanded;
                if (mExpandedRowsState.TryGetValue(dataRow["Code"].ToString(), out expanded) && expanded)
                {
                    GridControl.PrimaryView.ExpandMasterRow(i);
                }
            }

            mExpandedRowsState.Clear();
            mExpandedRowsState = null;
        }

        /// <summary>
        /// Drops any recorded state without restoring it and collapses all details, so after
        /// grouping every master row starts collapsed.
        /// </summary>
        private void HandleViewEndGrouping(object sender, EventArgs e)
        {
            if (mExpandedRowsState != null)
            {
                mExpandedRowsState.Clear();
            }

            mExpandedRowsState = null;

            GridControl.PrimaryView.CollapseAllDetails();
        }

        /// <summary>
        /// Acts only when a snapshot (detail) view has focus. It resolves the focused snapshot row
        /// and passes it, with the main dialog, to CreateNewJobFromSnapshot.
        /// </summary>
        void HandleNewJobFromSnapshot(object sender, BusinessObjectActionEventArgs e)
        {
            var focusedView = GridControl.FocusedView; // detail view
            if (!focusedView.IsDetailView)
                return;

            // data row is targetted correctly even if grid is sorted/grouped
            var focusedRowHandle = ((ColumnView)focusedView).FocusedRowHandle;
            var selectedRow = ((ColumnView)focusedView).GetDataRow(focusedRowHandle);
            CreateNewJobFromSnapshot(selectedRow, (IManagedMainDialog)FindMainDialog());
        }

        /// <summary>
        /// Asks JobSnapshotManager to build a job from the snapshot row. If a job comes back, the
        /// main dialog makes it visible and, when that call returns a dialog, opens the job's
        /// default form. A null job ends here with no message.
        /// </summary>
        public void CreateNewJobFromSnapshot(DataRow selectedRow, IManagedMainDialog dlg)
        {
            Job job = JobSnapshotManager.Instance.CreateNewJobFromSnapshot(selectedRow);

            if (job != null)
            {
                var mainDialog = dlg.MakeJobVisible(job);
                if (mainDialog != null)
                {
                    mainDialog.ShowDefaultForm(job);
                }
            }
        }
        
        /// <summary>
        /// Acts only in the primary view. When the focused handle has no data row, the row at
        /// handle 0 is used instead. The job is then looked up by code, a snapshot is created, and
        /// only that job is refreshed; an unknown code shows an error instead.
        /// </summary>
        private void HandleNewSnapshot(object sender, BusinessObjectActionEventArgs e)
        {
            var focusedView = GridControl.FocusedView; // primary/detail view
            if (focusedView.IsDetailView)
                return;

            // data row is targetted correctly even if grid is sorted/grouped, for primary view it's always the data row
            var focusedRowHandle = ((ColumnView)focusedView).FocusedRowHandle;
            var selectedRow = ((ColumnView)focusedView).GetDataRow(focusedRowHandle) ?? ((ColumnView)focusedView).GetDataRow(0);
            var jobCode = selectedRow["Code"].ToString();

            var job = JobFactory.GetFactory().GetJob(jobCode);

            if (job != null)
            {
                JobSnapshotManager.Instance.CreateJobSnapshot(job);
                RefreshGrid(job);
            }
            else
            {
                // this should not happen!
                ErrorHandler.Instance.ShowError(UIContent.Error, string.Format(UIContent.JobSnapshotManagerDialogHandleNewSnapshotErrorTextFormat, jobCode), UIContent.JobSnapshotManagerDialog_HandleNewSnapshotErrorDetailsText);
            }
        }

        /// <summary>
        /// FilePrint prints and FilePrintPreview previews the whole grid under the title Job
        /// Snapshots; any other identifier does nothing.
        /// </summary>
        private void HandlePrintAction(object sender, BusinessObjectActionEventArgs e)
        {
            if (e.Action.Identifier == "FilePrint")
            {
                DirectReportPrintManager.Instance.PrintReport(GridControl,
                    string.Empty, string.Empty, "Job Snapshots");
            }
            else if (e.Action.Identifier == "FilePrintPreview")
            {
                DirectReportPrintManager.Instance.PreviewReport(GridControl,
                    string.Empty, string.Empty, "Job Snapshots");
            }
        }

        /// <summary>
        /// Reads the snapshot's fields from the focused detail row.
        /// IsUsingSnapshotAccessRestrictions stays null when the stored value is null, so
        /// LoadAndOpenSnapshot receives an unset value distinct from false. After a job comes back,
        /// it is made visible and the owning job is looked up by code and refreshed alone; if the
        /// factory returns null, RefreshGrid does a full refresh instead.
        /// </summary>
        private void HandleOpenSnapshot(object sender, BusinessObjectActionEventArgs e)
        {
            var focusedView = GridControl.FocusedView; // detail view
            if (!focusedView.IsDetailView)
                return;

            // data row is targetted correctly even if grid is sorted/grouped
            var focusedRowHandle = ((ColumnView)focusedView).FocusedRowHandle;
            var selectedRow = ((ColumnView)focusedView).GetDataRow(focusedRowHandle);

            var snapshotId = (string)selectedRow["ID"];
            var jobCode = (string)selectedRow["JobCode"];
            var comment = (string)selectedRow["Comment"];
            var uid = (Guid)selectedRow["UID"];
            var createDate = (DateTime)selectedRow["CreateDate"];
            var isAccessListJobValue = selectedRow["IsUsingSnapshotAccessRestrictions"];
            bool? isUsingAccessList = null;
            if (!DataAccessManager.IsNullValue(isAccessListJobValue))
                isUsingAccessList = (bool) isAccessListJobValue;

            var job = JobSnapshotManager.Instance.LoadAndOpenSnapshot(snapshotId, jobCode, comment, createDate, uid, isUsingAccessList);

            if (job != null)
            {
                (e.GetMainDialog() as IManagedMainDialog)?.MakeJobVisible(job);

                var jobFromFactory = JobFactory.GetFactory().GetJob(jobCode);
                RefreshGrid(jobFromFactory);
            }
        }

        /// <summary>
        /// Passes the snapshot's UID, comment, access flag and user list to EditJobSnapshot, and
        /// refreshes the owning job only when that call returns true. A snapshot whose job code the
        /// factory cannot resolve is left alone.
        /// </summary>
        private void HandleEditSnapshot(object sender, BusinessObjectActionEventArgs e)
        {
            var focusedView = GridControl.FocusedView; // detail view
            if (!focusedView.IsDetailView)
                return;

            // data row is targetted correctly even if grid is sorted/grouped
            var focusedRowHandle = ((ColumnView)focusedView).FocusedRowHandle;
            var selectedRow = ((ColumnView)focusedView).GetDataRow(focusedRowHandle);

            var jobCode = (string)selectedRow["JobCode"];
            var job = JobFactory.GetFactory().GetJob(jobCode);
            if (job == null)
            {
                return;
            }
            var jobSnapshotUid = (Guid)selectedRow["UID"];
            var comment = (string)selectedRow["Comment"];
            var isUsingAccessList = DataAccessManager.GetSafeDbBool(selectedRow["IsUsingSnapshotAccessRestrictions"]);

            var users = JobSnapshotManager.Instance.GetSnapshotUsers(jobSnapshotUid);

            if (JobSnapshotManager.Instance.EditJobSnapshot(job, jobSnapshotUid, comment, isUsingAccessList, users.ToArray()))
            {
                RefreshGrid(job);
            }
        }

        /// <summary>
        /// Builds a map keyed by snapshot ID, each entry holding JobCode and Comment, from every
        /// selected row of the focused detail view, and hands it to RequestDeleteJobSnapshots. For
        /// example, two selected snapshots give two entries.
        /// </summary>
        private void HandleDeleteSnapshot(object sender, BusinessObjectActionEventArgs e)
        {
            var focusedView = (GridViewEx)GridControl.FocusedView; // detail view
            if (!focusedView.IsDetailView)
                return;

            var selectedRowHandles = focusedView.GetSelectedRows();

            var jobSnapshots = new Dictionary<string, string[]>();
            foreach (var selectedRowHandle in selectedRowHandles)
            {
                // data row is targetted correctly even if grid is sorted/grouped
                var selectedRow = focusedView.GetDataRow(selectedRowHandle);

                var snapshotId = selectedRow["ID"].ToString();
                var jobCode = selectedRow["JobCode"].ToString();
                var comment = selectedRow["Comment"].ToString();

                jobSnapshots.Add(snapshotId, new[] {jobCode, comment});
            }

            RequestDeleteJobSnapshots(jobSnapshots);
        }

        /// <summary>
        /// Deletes every snapshot of the focused job, falling back to handle 0 as HandleNewSnapshot
        /// does. It shows an error and stops when the code resolves to no job or GetJobSnapshots
        /// returns none. Otherwise the snapshots take the same RequestDeleteJobSnapshots path as a
        /// single delete.
        /// </summary>
        private void HandleDeleteAllSnapshots(object sender, BusinessObjectActionEventArgs e)
        {
            var focusedView = (GridViewEx)GridControl.FocusedView; // primary view
            if (focusedView.IsDetailView)
                return;

            // data row is targetted correctly even if grid is sorted/grouped, for primary view it's always the data row
            var focusedRowHandle = ((ColumnView)focusedView).FocusedRowHandle;
            var selectedRow = ((ColumnView)focusedView).GetDataRow(focusedRowHandle) ?? ((ColumnView)focusedView).GetDataRow(0);
            var jobCode = selectedRow["Code"].ToString();

            var job = JobFactory.GetFactory().GetJob(jobCode);
            if (job == null)
            {
                ErrorHandler.Instance.ShowError(UIContent.Error, string.Format(UIContent.JobSnapshotManagerDialog_HandleDeleteSnapshotJobNullErrorTextFormat, jobCode), UIContent.JobSnapshotManagerDialog_HandleDeleteSnapshotJobNullErrorDetailsText);
                return; // this should not happen!
            }

            var jobSnapshots = JobSnapshotManager.GetJobSnapshots(jobCode);
            if (!jobSnapshots.Any())
            {
                ErrorHandler.Instance.ShowError(UIContent.Error, string.Format(UIContent.JobSnapshotManagerDialog_HandleDeleteSnapshotNoSnapshotsFoundErrorTextFormat, jobCode), UIContent.JobSnapshotManagerDialog_HandleDeleteSnapshotNoSnapshotsFoundErrorDetailsText);
                return; // this should not happen!
            }

            RequestDeleteJobSnapshots(jobSnapshots);
        }

        /// <summary>
        /// A null result from DeleteJobSnapshots ends here with no refresh and no message.
        /// Otherwise the whole grid is refreshed and a message reports none, one, or the plural
        /// count; for example, 3 deleted uses the plural format with 3.
        /// </summary>
        private void RequestDeleteJobSnapshots(IDictionary<string, string[]> jobSnapshots)
        {
            var deletedSnapshots = JobSnapshotManager.Instance.DeleteJobSnapshots(jobSnapshots)?.ToList();
            if (deletedSnapshots == null)
                return;

            RefreshGrid(null);

            if (!deletedSnapshots.Any())
            {
                ErrorHandler.Instance.ShowMessage(UIContent.JobSnapshotManagerDialog_HandleDeleteSnapshotNothingDeletedText);
            }
            else if (deletedSnapshots.Count() == 1)
            {
                ErrorHandler.Instance.ShowMessage(string.Format(UIContent.JobSnapshotManagerDialog_HandleDeleteSnapshotSuccessSingleTextFormat, deletedSnapshots.Count));
            }
            else
            {
                // More than one deleted
                ErrorHandler.Instance.ShowMessage(string.Format(UIContent.JobSnapshotManagerDialog_HandleDeleteSnapshotSuccessPluralTextFormat, deletedSnapshots.Count));
            }
        }

        /// <summary>
        /// Column filters of the primary view are recorded by field name before RefreshGrid and put
        /// back afterwards on columns that still exist. Only ColumnFilterInfoEx filters with a
        /// non-null Filter are recorded.
        /// </summary>
        private void HandleRefresh(object sender, BusinessObjectActionEventArgs e)
        {
            using (new WaitCursor())
            {
                // Store filters
                // This is important if we are refreshing the grid because new snapshot data has come in
                var columnFilterHash = new Hashtable();
                for (var index = 0; index < GridControl.PrimaryView.Columns.Count; index++)
                {
                    var fi = GridControl.PrimaryView.Columns[index].FilterInfo as ColumnFilterInfoEx;
                    if (fi?.Filter != null)
                    {
                        columnFilterHash[GridControl.PrimaryView.Columns[index].FieldName] = fi;
                    }
                }

                // Refresh Grid - this is necessary if any snapshot action is performed so that
                // new data can be displayed
                RefreshGrid();

                // Restore filters
                foreach (var key in columnFilterHash.Keys)
                {
                    var column = GridControl.PrimaryView.Columns[(string)key];
                    if (column != null)
                    {
                        column.FilterInfo = (ColumnFilterInfoEx)columnFilterHash[key];
                    }
                }
            }
        }

        /// <summary>
        /// Expands every detail, but only when the control has any detail views.
        /// </summary>
        private void HandleViewOpenAllLevels(object sender, EventArgs eventArgs)
        {
            if (GridControl.DetailViewCount > 0)
            {
                GridControl.ExpandAllDetails();
            }
        }

        /// <summary>
        /// Collapses every detail, again only when the control has any detail views.
        /// </summary>
        private void HandleViewCloseAllLevels(object sender, EventArgs e)
        {
            if (GridControl.DetailViewCount > 0)
            {
                GridControl.CollapseAllDetails();
            }
        }

        /// <summary>
        /// Filters the primary view to rows whose hidden HasSnapshots column is true, using the
        /// value RefreshGrid computed for each job.
        /// </summary>
        private void HandleFilterJobsWithSnapshots(object sender, EventArgs e)
        {
            const string columnName = "HasSnapshots";
            var filter = new Filter();
            filter.AddCondition(columnName, Condition.OperatorType.EQUAL, true);
            ApplyFilter(GridControl.PrimaryView, columnName, filter);
        }

        private void HandleFilterClear(object sender, EventArgs e)
        {
            ClearFilter(GridControl.PrimaryView);
        }

        /// <summary>
        /// Applies a Filter on a GridView Column
        /// </summary>
        /// <param name="view">The GridView Object to Apply the Filter to</param>
        /// <param name="columnName">The Name of the Column in the GridView Dataset To Apply the Filter to</param>
        /// <param name="filter">The Filter to Apply to the GridView Column</param>
        public void ApplyFilter(GridViewEx view, string columnName, Filter filter)
        {
            // Does nothing when the view is null or lacks the column. The new filter replaces any
            // filter already on that column, and ShowFilterHelp is then called for this dialog.
            if (view?.Columns[columnName] == null)
                return;

            using (new WaitCursor())
            {
                view.Columns[columnName].FilterInfo = new ColumnFilterInfoEx(filter, null);
            }

            ShowFilterHelp(this);
        }

        /// <summary>
        /// Clears the Fitler On a GridView Object
        /// </summary>
        /// <param name="view">The GridView Object To Clear the Filter On</param>
        public void ClearFilter(GridViewEx view)
        {
            // Clears through GridControl, passing along the view to clear.
            GridControl.ClearUserFilter(view);
        }

        #endregion

        #region CommandConsumer Methods

        /// <summary>
        /// Specifies Whether to Enable an Action
        /// </summary>
        /// <param name="action">The command/action to define whether to enable or not</param>
        /// <param name="e">The BusinessObjectActionEventArgs event args</param>
        /// <returns>True If Enabled, False if Disabled</returns>
        public override bool IsActionEnabled(Action action, ActionEventArgs e)
        {
            // e must be a BusinessObjectActionEventArgs, because the direct cast throws for any
            // other type. For the grid and the main menu the rules are the same: with the detail
            // view focused, FileCreate and FileDeleteAll are disabled; with the primary view
            // focused, FileEdit, FileLoad, FileDelete and ToolsCreateNewJobFromSnapshot are
            // disabled. For the ribbon, only FileDelete in the primary view and FileCreate in the
            // detail view are disabled.
            var args = (BusinessObjectActionEventArgs)e;

            if (args.ChosenInterface == InterfaceFlags.Grid && GridControl.FocusedView.IsDetailView)
            {
                if (action.Identifier == "FileCreate")
                {
                    return false;
                }
            }

            if (args.ChosenInterface == InterfaceFlags.Grid && !GridControl.FocusedView.IsDetailView)
            {
                if (action.Identifier == "FileEdit")
                {
                    return false;
                }
            }

            if (args.ChosenInterface == InterfaceFlags.Grid && !GridControl.FocusedView.IsDetailView)
            {
                if (action.Identifier == "FileLoad")
                {
                    return false;
                }
            }

            if (args.ChosenInterface == InterfaceFlags.Grid && !GridControl.FocusedView.IsDetailView)
            {
                if (action.Identifier == "FileDelete")
                {
                    return false;
                }
            }

            if (args.ChosenInterface == InterfaceFlags.Grid && GridControl.FocusedView.IsDetailView)
            {
                if (action.Identifier == "FileDeleteAll")
                {
                    return false;
                }
            }

            if (args.ChosenInterface == InterfaceFlags.Grid && !GridControl.FocusedView.IsDetailView)
            {
                if (action.Identifier == "ToolsCreateNewJobFromSnapshot")
                {
                    return false;
                }
            }

            if (args.ChosenInterface == InterfaceFlags.MainMenu && GridControl.FocusedView.IsDetailView)
            {
                if (action.Identifier == "FileCreate")
                {
                    return false;
                }
            }

            if (args.ChosenInterface == InterfaceFlags.MainMenu && !GridControl.FocusedView.IsDetailView)
            {
                if (action.Identifier == "FileEdit")
                {
                    return false;
                }
            }

            if (args.ChosenInterface == InterfaceFlags.MainMenu && !GridControl.FocusedView.IsDetailView)
            {
                if (action.Identifier == "FileLoad")
                {
                    return false;
                }
            }

            if (args.ChosenInterface == InterfaceFlags.MainMenu && !GridControl.FocusedView.IsDetailView)
            {
                if (action.Identifier == "FileDelete")
                {
                    return false;
                }
            }

            if (args.ChosenInterface == InterfaceFlags.MainMenu && GridControl.FocusedView.IsDetailView)
            {
                if (action.Identifier == "FileDeleteAll")
                {
                    return false;
                }
            }

            if (args.ChosenInterface == InterfaceFlags.MainMenu && !GridControl.FocusedView.IsDetailView)
            {
                if (action.Identifier == "ToolsCreateNewJobFromSnapshot")
                {
                    return false;
                }
            }

            if (args.ChosenInterface == InterfaceFlags.Ribbon && !GridControl.FocusedView.IsDetailView)
            {
                if (action.Identifier == "FileDelete")
                {
                    return false;
                }
            }

            if (args.ChosenInterface == InterfaceFlags.Ribbon && GridControl.FocusedView.IsDetailView)
            {
                if (action.Identifier == "FileCreate")
                {
                    return false;
                }
            }

            // Any other interface or identifier is enabled.
            return true;
        }

        /// <summary>
        /// Specifies Whether to Display an Action
        /// </summary>
        /// <param name="action">The command/action to define whether to display or not</param>
        /// <param name="e">The BusinessObjectActionEventArgs event args</param>
        /// <returns>True If Display, False if Not</returns>
        public override bool IsActionVisible(Action action, ActionEventArgs e)
        {
            // In selection mode no action is shown. For the grid, the detail view hides FileCreate
            // and FileDeleteAll, and the primary view hides FileEdit, FileDelete, FileLoad and
            // ToolsCreateNewJobFromSnapshot. Everything else defers to the base class.
            if (IsSelectionModeActive)
            {
                return false;
            }

            if (e.ChosenInterface == InterfaceFlags.Grid)
            {
                if (GridControl.FocusedView.IsDetailView)
                {
                    if (e.Action.Identifier == "FileCreate" || e.Action.Identifier == "FileDeleteAll")
                    {
                        return false;
                    }
                }

                if (!GridControl.FocusedView.IsDetailView)
                {
                    if (e.Action.Identifier == "FileEdit" || e.Action.Identifier == "FileDelete" ||
                        e.Action.Identifier == "FileLoad" || action.Identifier == "ToolsCreateNewJobFromSnapshot")
                    {
                        return false;
                    }
                }
            }

            return base.IsActionVisible(action, e);
        }

        /// <summary>
        /// Gets the destination of the type of Dialog an Action should display in
        /// </summary>
        /// <param name="action">The command/action to determine its destination dialog type</param>
        /// <param name="selectedObjects">The ArrayList of Selected Objects</param>
        /// <param name="selectedColumnNames">The ArrayList of Selected Column Names</param>
        /// <returns>The Type of the action's destination dialog type</returns>
        public override Type GetDestinationDialogType(Action action, ArrayList selectedObjects, ArrayList selectedColumnNames)
        {
            // Uses the destination declared on the action itself; the selected objects and column
            // names are not consulted.
            return action.DestinationDialogType;
        }

        /// <summary>
        /// Disposes Object Resources
        /// </summary>
        public override void HDDispose()
        {
            // Relations are cleared before the DataSet is disposed, and then both tables are
            // disposed through DataAccessManager.
            mDataSet?.Relations.Clear();
            mDataSet?.Dispose();
            DataAccessManager.DisposeDataSource(mJobsTable);
            DataAccessManager.DisposeDataSource(mJobSnapshotsTable);
            // Stops job change notifications from reaching HandleJobUpdated. After this, each
            // event handler subscribed in the constructor, SetupButtons and PrepareGrid is
            // unhooked before base disposal.
            JobFactory.GetFactory()
                .RemoveBusinessObjectsChangedEventHandler(BidMaster.Instance, HandleJobUpdated);
            GridControl.DoubleClick -= HandleDoubleClick;
            GridControl.ViewLoaded -= HandleSavedViewLoaded;
            GridControl.ProcessGridKey -= HandleGridControlOnProcessGridKey;
            mCaptionController.CustomizeTabCaption -= HandleCustomizeTabCaption;
            mCaptionController.CustomizeFormCaption -= HandleCustomizeFormCaption;
            btnCancel.Click -= HandleCancel;
            mStyleController.CustomDisplayStyle -= HandleGridCustomDisplayStyle;
            GridControl.PrimaryView.StartSorting -= HandleViewOnStartSorting;
            GridControl.PrimaryView.EndSorting -= HandleViewOnEndSorting;
            GridControl.PrimaryView.EndGrouping -= HandleViewEndGrouping;

            base.HDDispose();
        }

        #endregion
    }
}
