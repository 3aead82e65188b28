/*
 * Dialog for editing benchmark settings on one or more selected benchmarked objects. Labels, axis
 * combos and the include-all checkbox are bound to properties through the record dialog
 * controller, and a grid lists the data points of a single selected object. Init has to run before
 * Initialize, because Initialize uses the job and controller that Init stored to build the
 * register controller, hook events and fill the grid. Changes to data point inclusion and to job
 * filter overrides become undo requests. On a new selection, the grid and the inherited filter
 * labels are rebuilt.
 */
namespace TalvoNix.CostItemServices.BenchmarkServices.GUI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Forms;

    using DataAccess;
    using JobServices;
    using JobServices.BenchmarkServices;
    using JobServices.GUI;
    using UserInterface;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraGrid.Columns;
    using DevExpress.XtraGrid.Views.Base;
    using DevExpress.XtraGrid.Views.Grid;

    public class BenchmarkSettingsDialog :
        BenchmarkSettingsForm,
        IRecordDialog,
        ICustomRegisterDialog
    {
        /// <summary>
        /// Job of the controller passed to Init; used for captions, benchmark data sources and undo
        /// requests.
        /// </summary>
        private Job mJob;
        private RecordDialogController mRecordDialogController;
        private RegisterController mRegisterController;
        /// <summary>
        /// Set in Initialize; supplies the data point factory and resolves the benchmarked object
        /// named in the caption.
        /// </summary>
        private BenchmarkFactory mBenchmarkFactory;

        public void Init(RecordDialogController controller)
        {
            // Bindings are made only on the first call. A later Init swaps the job and controller
            // but leaves the bindings made on the first controller.
            var newInit = mRecordDialogController == null;

            mJob = controller.Job;
            mRecordDialogController = controller;

            if (newInit)
            {
                mRecordDialogController.BindControlToProperty(this.lblBenchmarkJobFilterAsEstimated, "BenchmarkJobFilterInheritedAsEstimatedText");
                mRecordDialogController.BindControlToProperty(this.lblBenchmarkOverrideJobFilterAsEstimated, "BenchmarkJobFilterOverrideAsEstimatedText");
                mRecordDialogController.BindControlToProperty(this.lblBenchmarkItemFilterAsEstimated, "BenchmarkItemFilterAsEstimatedText");

                mRecordDialogController.BindControlToProperty(this.lblBenchmarkJobFilterAsBuilt, "BenchmarkJobFilterInheritedAsBuiltText");
                mRecordDialogController.BindControlToProperty(this.lblBenchmarkOverrideJobFilterAsBuilt, "BenchmarkJobFilterOverrideAsBuiltText");
                mRecordDialogController.BindControlToProperty(this.lblBenchmarkItemFilterAsBuilt, "BenchmarkItemFilterAsBuiltText");
                mRecordDialogController.BindControlToProperty(this.cboXAxisField, "BenchmarkXAxisField");
                mRecordDialogController.BindControlToProperty(this.cboYAxisField, "BenchmarkYAxisField");
                mRecordDialogController.BindControlToProperty(this.chkIncludeAll, "IsBenchmarkAllDataPoints");
            }
        }

        public void Initialize(BenchmarkFactory benchmarkFactory)
        {
            mBenchmarkFactory = benchmarkFactory;

            // Each time the grid loads a view, its Job_ columns are adjusted to the current
            // selection.
            this.gridDataPoints.ViewLoaded += HandleGridViewLoaded;

            this.mRegisterController = new RegisterController(
                mJob,
                this,
                mBenchmarkFactory.GetDataPointFactory(),
                this.gridDataPoints,
                this.mRecordDialogController.GetBusinessObjects(), false);

            // No new-item row is offered. ListChanged reapplies the Job_ columns, and
            // CancelSetRowValue turns IsIncluded edits into undo requests.
            this.mRegisterController.AllowNewItemRow = false;
            this.mRegisterController.View.ListChanged += View_ListChanged;
            this.mRegisterController.View.CancelSetRowValue += View_CancelSetRowValue;

            // Links the grid's undo handling to the dialog's undo controller.
            this.mRecordDialogController.UndoController.AddChildController(mRegisterController);

            // Hides data points whose DataPointType is 0 or 1. The two NOT_EQUAL conditions are
            // ANDed, so only other types remain.
            var filter = new Filter();
            filter.AddCondition("DataPointType", Condition.OperatorType.NOT_EQUAL, Condition.BooleanType.AND, 0);
            filter.AddCondition("DataPointType", Condition.OperatorType.NOT_EQUAL, Condition.BooleanType.AND, 1);
            this.mRegisterController.View.SetRawFilter(filter);

            this.btnEditOverrideJobFilterAsEstimated.Click += btnEditOverrideJobFilterAsEstimated_Click;

            this.btnEditOverrideJobFilterAsBuilt.Click += btnEditOverrideJobFilterAsBuilt_Click;

            this.mRecordDialogController.BusinessObjectsSet += HandleBusinessObjectsSet;
            this.mCaptionController.CustomizeFormCaption += HandleCustomizeFormCaption;

            // The grid is set up first, then both inherited labels, then the buttons.
            // UpdateButtonsStatus reads element 0 of the selection, so at least one business
            // object is needed here.
            ResetGrid();

            UpdateInheritedFilterLabelAsEstimated();
            UpdateInheritedFilterLabelAsBuilt();
            UpdateButtonsStatus();

            this.ActionManager.CreateInterface();
        }

        /// <summary>
        /// Data points are shown only when exactly one object is selected. With none or several,
        /// the default filter is set to Guid.Empty and the grid is disabled.
        /// </summary>
        private void ResetGrid()
        {
            var benchmarks = this.mRecordDialogController.GetBusinessObjects();

            if (benchmarks == null || benchmarks.Count != 1)
            {
                this.mRegisterController.View.SetDefaultFilter("BenchmarkedObjectUID", Guid.Empty);
                this.mRegisterController.View.ResetItems();
                // ResetItems reloads the view, so the Job_ columns are reapplied by calling the
                // load handler directly.
                HandleGridViewLoaded(this.gridDataPoints.PrimaryView);
                this.gridDataPoints.Enabled = false;
                return;
            }

            var benchmark = benchmarks[0] as IBenchmarkedObject;

            // Restricts the grid to data points whose BenchmarkedObjectUID matches the single
            // selected object.
            this.mRegisterController.View.SetDefaultFilter("BenchmarkedObjectUID", benchmark.BenchmarkedObjectUID);
            this.mRegisterController.View.ResetItems();
            HandleGridViewLoaded(this.gridDataPoints.PrimaryView);
            this.gridDataPoints.Enabled = true;
        }

        public override void HDDispose()
        {
            // Detaches the caption handler that Initialize attached.
            this.mCaptionController.CustomizeFormCaption -= HandleCustomizeFormCaption;
            base.HDDispose();
        }

        /// <summary>
        /// When something is selected, the caption names the benchmarked object of the first
        /// selected item using the caption format. With no selection, or if the factory finds no
        /// such object, the proposed caption is kept. The job code and description are appended in
        /// every case.
        /// </summary>
        private string HandleCustomizeFormCaption(CaptionController sender, Form form, string proposedCaption)
        {
            var benchmarks = this.mRecordDialogController.GetBusinessObjects();

            if ((benchmarks != null) && (benchmarks.Count > 0))
            {
                var benchmark = (IBenchmarkedObject)benchmarks[0];
                var benchmarkedObject = this.mBenchmarkFactory.GetBenchmarkedObject(this.mJob, benchmark.BenchmarkedObjectUID);

                if (benchmarkedObject != null)
                {
                    proposedCaption = string.Format(UIContent.BenchmarkSettingsDialogCaptionFormat, benchmarkedObject.ToString());
                }
            }

            return CaptionController.AddJobInfoToCaption(proposedCaption, this.mJob.ReadableCode, this.mJob.Description);
        }

        private void View_ListChanged(object sender, ListChangedEventArgs e)
        {
            HandleGridViewLoaded(this.gridDataPoints.PrimaryView);
        }

        /// <summary>
        /// Acts only on edits to the IsIncluded column of a BenchmarkDataPoint row. The new value
        /// is converted to bool through the column info and sent to the data point factory, and the
        /// resulting request goes to the register controller's undo handling. The method returns
        /// true for every cell, including cells it ignores.
        /// </summary>
        private bool View_CancelSetRowValue(IHDObjectView sender, int rowHandle, int columnHandle, object newValue)
        {
            var view = (BusinessObjectView)sender;
            var dataPoint = view.GetRow(rowHandle) as BenchmarkDataPoint;
            // Checks columnHandle against the column count before indexing into the columns.
            if ((dataPoint != null) &&
                (columnHandle < view.GetColumns().Count) &&
                (view.GetColumns()[columnHandle].Name == "IsIncluded"))
            {
                // The conversion's out message is discarded.
                string _;
                var included = (bool)dataPoint.Factory.GetColumnInfo("IsIncluded").ConvertColumnValue(null, newValue, out _);
                var request = this.mBenchmarkFactory.GetDataPointFactory().SetDataPointIncluded(dataPoint, included);
                this.mRegisterController.HandleUndoRequest(request);
            }

            return true;
        }

        /// <summary>
        /// A new selection rebuilds the grid and both labels. Button states are not refreshed here.
        /// </summary>
        private void HandleBusinessObjectsSet(object sender, EventArgs e)
        {
            ResetGrid();
            UpdateInheritedFilterLabelAsEstimated();
            UpdateInheritedFilterLabelAsBuilt();
        }

        private void UpdateInheritedFilterLabelAsEstimated()
        {
            // The as-estimated label draws on each ancestor's
            // BenchmarkJobFilterOverrideAsEstimated.
            this.UpdateInheritedFilterLabel(
                this.lblInheritedJobsFilterAsEstimated,
                item => { return item.BenchmarkJobFilterOverrideAsEstimated; });
        }
        private void UpdateInheritedFilterLabelAsBuilt()
        {
            // The as-built label draws on each ancestor's BenchmarkJobFilterOverrideAsBuilt.
            this.UpdateInheritedFilterLabel(
                this.lblInheritedJobsFilterAsBuilt,
                item => { return item.BenchmarkJobFilterOverrideAsBuilt; });
        }

        /// <summary>
        /// For each selected object, walks up the Parent chain, starting at the parent rather than
        /// the object itself, until some ancestor yields a non-null filter, and records that
        /// ancestor's name. Once a non-null filter is held, any later object whose filter differs
        /// switches the label to the variation text and ends the loop. Objects that find no filter
        /// before the first hit are passed over. For example, if A finds nothing and B finds F, the
        /// label names B's ancestor.
        /// </summary>
        private void UpdateInheritedFilterLabel(Label label, Func<IBenchmarkedObject, Filter> getFilterFunction)
        {
            string inheritedFrom = null;
            Filter inheritedFilter = null;
            var businessObjects = this.mRecordDialogController.GetBusinessObjects();

            if ((businessObjects != null) && (businessObjects.Count > 0))
            {
                foreach (BusinessObject businessObject in businessObjects)
                {
                    Filter filter = null;
                    // The walk ends when Parent is null.
                    IBenchmarkedObject benchmarkedObject = (IBenchmarkedObject)businessObject.Parent;
                    while ((filter == null) && (benchmarkedObject != null))
                    {
                        filter = getFilterFunction(benchmarkedObject);
                        if (filter != null)
                        {
                            inheritedFrom = ((BusinessObject)benchmarkedObject).ToString();
                        }
                        else
                        {
                            benchmarkedObject = (IBenchmarkedObject)((BusinessObject)benchmarkedObject).Parent;
                        }
                    }

                    if (inheritedFilter == null)
                    {
                        inheritedFilter = filter;
                    }
                    else
                    {
                        // Uses Equals here, whereas EditOverrideJobsFilter compares filters with
                        // Filter.SameFilter.
                        if (!inheritedFilter.Equals(filter))
                        {
                            inheritedFrom = UIContent.VariationText;
                            break;
                        }
                    }
                }
            }
            // When no ancestor of any selected object carries a filter, the label names the job
            // properties dialog caption as the source.
            if (inheritedFilter == null)
            {
                inheritedFrom = DefaultFormCaptions.JobPropertiesDialog;
            }

            label.Text = string.Format(UIContent.BenchmarkSettingsDialogLabelTextInheritedFilter, inheritedFrom);
        }

        /// <summary>
        /// Both edit buttons share EditOverrideJobsFilter. They differ only in the property name,
        /// data source, filter getter and value-choice handler.
        /// </summary>
        private void btnEditOverrideJobFilterAsEstimated_Click(object sender, EventArgs e)
        {
            this.EditOverrideJobsFilter(
                "BenchmarkJobFilterOverrideAsEstimated", 
                this.mJob.GetBenchmarkDataSourceAsEstimated(),
                item =>
                {
                    return item.BenchmarkJobFilterOverrideAsEstimated;
                },
                this.HandleGetBenchmarkFilterColumnValuesAsEstimated);
        }

        private void btnEditOverrideJobFilterAsBuilt_Click(object sender, EventArgs e)
        {
            this.EditOverrideJobsFilter(
                "BenchmarkJobFilterOverrideAsBuilt",
                this.mJob.GetBenchmarkDataSourceAsBuilt(),
                item =>
                {
                    return item.BenchmarkJobFilterOverrideAsBuilt;
                },
                this.HandleGetBenchmarkFilterColumnValuesAsBuilt);
        }

        /// <summary>
        /// Opens the filter editor on the selection's common override filter: it starts from the
        /// first object's filter and drops to null as soon as another object's filter is not the
        /// same. On OK, the chosen filter is written to columnName on every selected object.
        /// Element 0 is read first, so a selection is required. Nothing opens when the data source
        /// is null or returns no filter columns.
        /// </summary>
        private void EditOverrideJobsFilter(
            string columnName,
            IBenchmarkDataSource benchmarkDataSource,
            Func<IBenchmarkedObject, Filter> getFilterFunction,
            FilterForm.GetColumnValueChoicesHandler getColumnValueChoicesHandler)
        {
            var businessObjects = this.mRecordDialogController.GetBusinessObjects();
            var benchmark = businessObjects[0] as IBenchmarkedObject;
            var filter = getFilterFunction(benchmark);

            if (businessObjects.Count > 1)
            {
                for (int i = 1; i < businessObjects.Count; ++i)
                {
                    var b = getFilterFunction((IBenchmarkedObject)businessObjects[i]);
                    if (!Filter.SameFilter(filter, b))
                    {
                        filter = null;
                        break;
                    }
                }
            }

            var columns = benchmarkDataSource?.GetJobFilterColumns();
            if (columns != null)
            {
                using (var dialog = new FilterForm(filter, columns, false))
                {
                    // Errors from Authenticate are shown, not thrown, and the dialog still opens.
                    // If Authenticate throws, the value-choice handler is never attached.
                    try
                    {
                        benchmarkDataSource?.Authenticate();

                        dialog.GetColumnValueChoices += getColumnValueChoicesHandler;
                    }
                    catch (Exception ex)
                    {
                        ErrorHandler.Instance.ShowError(ex.Message, ex.InnerException?.Message);
                    }

                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        // Each selected object gets its own request, pushed separately onto the
                        // undo controller.
                        foreach (IBenchmarkedObject b in businessObjects)
                        {
                            var request = BusinessObjectRequestManager.RequestWorkOnProperty(
                                new[] { this.mJob },
                                b,
                                columnName,
                                dialog.GetFilter());

                            this.mRecordDialogController.UndoController.Push(request);
                        }
                    }
                    // Detaches the handler before the using block disposes the dialog.
                    dialog.GetColumnValueChoices -= getColumnValueChoicesHandler;
                }
            }
        }

        /// <summary>
        /// Each button is enabled only if its data source exists and reports filter columns. The
        /// job used is the first selected object's JobAttachedTo, not mJob.
        /// </summary>
        private void UpdateButtonsStatus()
        {
            var benchmark = this.mRecordDialogController.GetBusinessObjects()[0] as IBenchmarkedObject;
            var columnsEstimated = ((BusinessObject)benchmark).JobAttachedTo.GetBenchmarkDataSourceAsEstimated()?.GetJobFilterColumns();
            this.btnEditOverrideJobFilterAsEstimated.Enabled = (columnsEstimated != null);
            var columnsBuilt = ((BusinessObject)benchmark).JobAttachedTo.GetBenchmarkDataSourceAsBuilt()?.GetJobFilterColumns();
            this.btnEditOverrideJobFilterAsBuilt.Enabled = (columnsBuilt != null);
        }

        /// <summary>
        /// Supplies value choices for an as-built filter column. It returns null when there is no
        /// data source. An ApplicationException is shown and null is returned; other exceptions
        /// propagate.
        /// </summary>
        private object[] HandleGetBenchmarkFilterColumnValuesAsBuilt(string columnName)
        {
            var dataSource = mJob.GetBenchmarkDataSourceAsBuilt();
            try
            {
                return (object[])(dataSource?.GetJobFilterChoices(columnName));
            }
            catch (ApplicationException ex)
            {
                ErrorHandler.Instance.ShowError(ex.Message, ex.InnerException?.Message);
                return null;
            }
        }

        /// <summary>
        /// Same as the as-built handler, but reads the as-estimated data source.
        /// </summary>
        private object[] HandleGetBenchmarkFilterColumnValuesAsEstimated(string columnName)
        {
            var dataSource = mJob.GetBenchmarkDataSourceAsEstimated();
            try
            {
                return (object[])(dataSource?.GetJobFilterChoices(columnName));
            }
            catch (ApplicationException ex)
            {
                ErrorHandler.Instance.ShowError(ex.Message, ex.InnerException?.Message);
                return null;
            }
        }

        /// <summary>
        /// Only the primary view is adjusted. The Job_ columns to show come from the first selected
        /// object's as-estimated override filter, one per condition field, plus Job_Code and
        /// Job_Description. For example, a filter on Region gives [Job_Region]; inserting Job_Code
        /// at 0 gives [Job_Code, Job_Region], and then Job_Description at 0 gives [Job_Description,
        /// Job_Code, Job_Region].
        /// </summary>
        private void HandleGridViewLoaded(GridViewEx gridView)
        {
            if (gridView.IsDetailView)
                return;

            var businessObjects = this.mRecordDialogController.GetBusinessObjects();
            var benchmark = ((businessObjects != null) && (businessObjects.Count > 0)) ? businessObjects[0] as IBenchmarkedObject : null;
            if (benchmark == null)
                return;

            var filter = benchmark.BenchmarkJobFilterOverrideAsEstimated;
            var columnNames = new List<string>();
            if (filter != null)
            {
                foreach (Condition condition in filter.Conditions)
                {
                    columnNames.Add("Job_" + condition.FieldName);
                }
            }

            if (!columnNames.Contains("Job_Code"))
                columnNames.Insert(0, "Job_Code");
            if (!columnNames.Contains("Job_Description"))
                columnNames.Insert(0, "Job_Description");

            // Job_ columns not in the list are hidden, not removed; columns without the Job_
            // prefix are untouched.
            foreach (GridColumn column in gridDataPoints.PrimaryView.Columns)
            {
                if (column.FieldName.StartsWith("Job_") && (!columnNames.Contains(column.FieldName)))
                    column.Visible = false;
            }

            foreach (var columnName in columnNames)
            {
                // Names with no property descriptor on the data point factory are skipped.
                // DateTime properties get the date-only editor, and everything else gets the text
                // editor.
                var info = mBenchmarkFactory.GetDataPointFactory().PropertyDescriptors[columnName];
                if (info != null)
                {
                    var editor = gridDataPoints.TextEditor;
                    if (info.PropertyType == typeof(DateTime))
                        editor = gridDataPoints.DateOnlyEditor;

                    AddColumnIfMissing(columnName, editor);
                }
            }

            gridView.RefreshColumnHeaderHeight();
        }

        /// <summary>
        /// Job_Code is put back at visible index 0 on every call. A new column is fixed to the
        /// left, placed right after Job_Code (or at 0 if Job_Code is absent) and sized to fit. An
        /// existing column only gets its caption and editor refreshed. In both cases the column
        /// ends visible.
        /// </summary>
        private GridColumn AddColumnIfMissing(string columnName, RepositoryItem editor)
        {
            // The caption is looked up case-insensitively. Callers pass only names whose
            // descriptor HandleGridViewLoaded has already found.
            var caption = mBenchmarkFactory.GetDataPointFactory().PropertyDescriptors.Find(columnName, true).DisplayName;
            var column = this.gridDataPoints.PrimaryView.Columns.ColumnByFieldName(columnName);
            var codeColumn = this.gridDataPoints.PrimaryView.Columns.ColumnByFieldName("Job_Code");
            if (codeColumn != null)
                codeColumn.VisibleIndex = 0;

            if (column == null)
            {
                column = this.gridDataPoints.AddColumn(this.gridDataPoints.PrimaryView, columnName, caption, editor);
                column.Fixed = FixedStyle.Left;
                column.VisibleIndex = (codeColumn == null) ? 0 : codeColumn.VisibleIndex + 1;
                column.BestFit();
            }
            else
            {
                column.Caption = caption;
                column.ColumnEdit = editor;
            }

            column.Visible = true;
            return column;
        }


        // ICustomRegisterDialog
        bool ICustomRegisterDialog.IsCustomColumn(BusinessObjectFactory factory, string columnName)
        {
            // Job_ columns, the ones HandleGridViewLoaded adds and hides, are treated as custom. A
            // null name is not.
            return ((columnName != null) && (columnName.StartsWith("Job_")));
        }
    }
}
