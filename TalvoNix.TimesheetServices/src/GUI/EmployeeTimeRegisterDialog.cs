/*
 * Shows the employee time records of one job in a grid and ties that grid to the timesheet
 * factories. Init stores the job, builds a RegisterController over gridEmployeeTime with the
 * EmployeeTimeFactory, hooks ViewLoaded and sets up the current view at once.
 * ActivateSelectionMode, RefreshList and closing in selection mode all use that controller, so
 * Init must run first. OnLoad and OnFormClosed raise and lower TimesheetFactory's open forms
 * count. Selection mode marks the register's data source alive, and closing clears that flag.
 */
using System;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.TimesheetServices.GUI;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.TimesheetServices.GUI
{
    public class EmployeeTimeRegisterDialog : EmployeeTimeRegisterForm, IRegisterDialog, ITimesheetRegisterDialog
    {
        private Job mJob;
        private RegisterController mRegisterController;
        private GridControlEx.ViewLoadedHandler mViewLoadedHandler;

        public EmployeeTimeRegisterDialog()
            : base()
        {
            // The handler delegate is kept in a field, and Init attaches this same instance.
            mViewLoadedHandler = HandleViewLoaded;

            btnTimesheetFilter.Click += HandleTimesheetFilter;
        }

        #region IRegisterDialog Members

        public void Init(Job job, BusinessObjectFactory factory)
        {
            mJob = job;

            mRegisterController = new RegisterController(mJob, this, EmployeeTimeFactory.GetFactory(), gridEmployeeTime, null, true);
            gridEmployeeTime.ViewLoaded += mViewLoadedHandler;
            // Called directly so that the view present at Init gets the same column setup as views
            // that arrive later through the event.
            HandleViewLoaded(gridEmployeeTime.PrimaryView);
        }

        #endregion

        #region ISelection Methods

        public override void ActivateSelectionMode(bool allowMultiSelect, Filter filter)
        {
            base.ActivateSelectionMode(allowMultiSelect, filter);

            ((IBusinessObjectDataSource)mRegisterController.View).IsAlive = true;

            // Selection mode calls ChangeFilterSettings with true, while the filter button handler
            // passes false.
            TimesheetRegisterDialog.ChangeFilterSettings(true);
        }

        #endregion

        #region Overrides

        protected override void OnFormClosed(System.Windows.Forms.FormClosedEventArgs e)
        {
            // The alive flag is reset only when selection mode, which set it, is active.
            if (IsSelectionModeActive)
            {
                ((IBusinessObjectDataSource)mRegisterController.View).IsAlive = false;
            }
            TimesheetFactory.DecrementOpenFormsCount();
            base.OnFormClosed(e);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            TimesheetFactory.IncrementOpenFormsCount();

            // Any unit-of-measure view mode other than Normal shows the TimesheetUnitOfMeasure
            // bubble help over this form.
            if (AppConfiguration.Instance.UMViewMode != UnitOfMeasureViewMode.Normal)
            {
                BubbleHelp.Show("TimesheetUnitOfMeasure", 
                    UIContent.TimesheetFormUnitOfMeasureIgnore, this);
            }
        }

        #endregion

        #region Event Handlers

        private void HandleTimesheetFilter(object sender, EventArgs e)
        {
            TimesheetRegisterDialog.ChangeFilterSettings(false);
        }

        private void HandleViewLoaded(GridViewEx gridView)
        {
            // BeginUpdate and EndUpdate wrap the column removal and format changes so the grid
            // applies them as one batch.
            gridEmployeeTime.BeginUpdate();

            // remove group column if no groups are defined
            if (GroupFactory.GetFactory().GetBusinessObjectsCount(mJob) == 0)
            {
                // The GroupCode column is dropped when the job has zero groups; a view without
                // that column is left as it is.
                GridColumn column = gridView.Columns.ColumnByFieldName("GroupCode");
                if (column != null)
                {
                    gridView.Columns.Remove(column);
                }
            }

            foreach (string columnName in new string[] { "PeriodStart", "PeriodEnd" })
            {
                // format timeperiod columns
                GridColumn column = gridView.Columns.ColumnByFieldName(columnName);
                if (column != null)
                {
                    // Display and edit formats both take the configured timesheet date format, so
                    // shown and typed dates agree.
                    string tsDateFormat = AppConfiguration.Instance.TimesheetsDateFormat;
                    column.ColumnEdit.DisplayFormat.FormatString = tsDateFormat;
                    column.ColumnEdit.EditFormat.FormatString = tsDateFormat;
                }
            }

            gridEmployeeTime.EndUpdate();
        }

        #endregion

        #region Public Methods

        public void RefreshList()
        {
            // Skips the reload once the form is disposed; otherwise the controller's view items
            // are reset inside an update block.
            if (!IsDisposed && !IsHDDisposed)
            {
                gridEmployeeTime.BeginUpdate();
                mRegisterController.View.ResetItems();
                gridEmployeeTime.EndUpdate();
            }
        }

        #endregion
    }
}
