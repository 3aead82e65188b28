using System;
using System.Collections;
using System.Windows.Forms;
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraLayout;
using TalvoNix.JobServices;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.PayItemServices.GUI
{
    ///<summary>
    /// Provides Windows GUI for interface <see cref="IRegisterDialog"/>
    ///</summary>
    public class AddCutLogRegisterDialog : AddCutLogRegisterForm, IRegisterDialog
    {
        private Job mJob;
        private RegisterController mRegisterController;

        #region Initialization

        ///<summary>
        /// Constructor
        ///</summary>
        public AddCutLogRegisterDialog()
        {}

        #endregion

        /// <summary>
        /// The factory argument is not used here; the grid gets its factory from AddCutLogFactory
        /// inside PrepareAndLoadGrid.
        /// </summary>
        public void Init(Job job, BusinessObjectFactory factory)
        {
            mJob = job;
            PrepareAndLoadGrid();
        }
        
        #region event handlers

        #region grid events

        private void PrepareAndLoadGrid()
        {
            #region configure the register controller

            // the register controller will handle loading and managing grid layouts
            mRegisterController = new RegisterController(mJob, this, AddCutLogFactory.GetFactory(),
                                                         gridAddCutLogs);

            #endregion

            #region bind sorting for Change Log Specific layout

            // if we are not manipulating a saved layout, make Changed At date column sorted on load, by loading the information 
            // below into the load layout data
            if (!mRegisterController.IsSavedViewLoaded)
            {
                // Applies the default ascending sort on ChangedAt only when no saved layout was
                // loaded, so a user's saved sort order is never overridden.
                gridAddCutLogs.PrimaryView.Columns["ChangedAt"].SortIndex = 0;
                gridAddCutLogs.PrimaryView.Columns["ChangedAt"].SortOrder = ColumnSortOrder.Ascending;
                gridAddCutLogs.PrimaryView.Columns["ChangedAt"].BestFit();
            }

            // The date display format is set every time, saved layout or not, so ChangedAt always
            // shows month, day, year and a 12-hour time with seconds.
            gridAddCutLogs.PrimaryView.Columns["ChangedAt"].DisplayFormat.FormatType = FormatType.DateTime;
            gridAddCutLogs.PrimaryView.Columns["ChangedAt"].DisplayFormat.FormatString = "MM/dd/yyyy h:mm:ss tt";

            // Registers HiddenSort as a column sorted on behind the scenes for ChangedAt; such
            // columns are skipped below when columns are exposed in the field chooser.
            gridAddCutLogs.PrimaryView.EnableHiddenSortColumn("HiddenSort", "ChangedAt");

            #endregion

            // subscribe to layout loaded event
            gridAddCutLogs.ViewLoaded +=
                new GridControlEx.ViewLoadedHandler(this.HandleSavedViewLoaded);

            // ugly manual firing of the event, but now we are done with pre intialization, but still need to deal
            // with any columns added to a saved layout in an earlier release version;
            HandleSavedViewLoaded(gridAddCutLogs.PrimaryView);
        }

        ///<summary>
        /// Respond to change of Primary View of the grid control
        ///</summary>
        void HandleSavedViewLoaded(GridViewEx gridView)
        {
            // BeginUpdate and EndUpdate wrap all column changes so the grid redraws once instead
            // of once per column.
            gridAddCutLogs.BeginUpdate();

            // those columns are not part of the Change Management Infrastructure
            GridViewEx view = gridView;

            if (view.OptionsBehavior.Editable != true)
            {
                view.OptionsBehavior.Editable = true;
            }

            // BinarySearch below only gives correct answers if this list is sorted in the same
            // order the search compares with; an unsorted list can miss names and expose columns
            // that should stay hidden.
            var nonChangedColumnNames = new ArrayList(AddCutLogFactory.NonChangeManagementColumnNames);

            ArrayList hiddenSortedColumnsArrayList = gridAddCutLogs.PrimaryView.HiddenSortColumns;
            // if any new columns where added in the current release, make them available for display per the tester
            // request for editability vs. logic defined in CostItemAttribute 
            foreach (GridColumn column in gridAddCutLogs.PrimaryView.Columns)
            {
                // A column is offered in the field chooser only when it is neither a
                // non-change-management column nor a hidden sort column; a negative result from
                // BinarySearch or IndexOf means not found.
                if ((nonChangedColumnNames.BinarySearch(column.FieldName) < 0) &&   // not a non-shared column
                    (hiddenSortedColumnsArrayList.IndexOf(column) < 0))             // not a column sorted on behind the scenes
                {
                    // this will guarantee that the control will present as checked in the Field Chooser.
                    column.OptionsColumn.ShowInCustomizationForm = true;
                }
            }

            gridAddCutLogs.EndUpdate();
        }

        #endregion

        #region action handlers

        /// <summary>
        /// After the tracking flag changes, action availability is refreshed so that
        /// IsActionEnabled swaps which of the two actions is enabled.
        /// </summary>
        private void HandleActivateChangesLog(object sender, ActionEventArgs e)
        {
            // change the property on the factory            
            AddCutLogFactory.GetFactory().SetTrackingChanges(mJob, true);

            // update the commands available           
            ActionManager.UpdateActionAvailability();
        }

        private void HandleDeactivateChangesLog(object sender, ActionEventArgs e)
        {
            // change the property on the factory            
            AddCutLogFactory.GetFactory().SetTrackingChanges(mJob, false);

            // update the commands available           
            ActionManager.UpdateActionAvailability();
        }

        private void HandleActivateChangeRecordPrompt(object sender, ActionEventArgs e)
        {
            // Clearing the stored response makes the change-record prompt appear again after the
            // user had suppressed it.
            UserPreferences.ClearUserResponse("PromptToDisplayChangeRecord");
        }

        #endregion

        #region UI control of action state

        /// <summary>
        /// ActivateChangesLog is disabled when the job cannot track changes or already tracks them;
        /// DeactivateChangesLog is disabled unless tracking is on. Other actions keep the base
        /// result.
        /// </summary>
        public override bool IsActionEnabled (Action action, ActionEventArgs e)
        {
            bool enabled = base.IsActionEnabled(action, e);

            if (action.Identifier == "ActivateChangesLog")
            {
                if (!(mJob.CanTrackChanges) || mJob.IsTrackingChanges )
                {
                    enabled = false;
                }
            }

            if  (action.Identifier == "DeactivateChangesLog")
            {
                if (!(mJob.IsTrackingChanges))
                {
                    enabled = false;
                }
            }

            return enabled;
        }
        #endregion

        #endregion
    }
}
