/*
 * Record dialog for one cost item assembly table. Besides the bound header fields, it hosts two
 * register grids, one for the table's column definitions and one for its rows. Init wires the
 * controllers and events once. Each BusinessObjectsSet event then points both grids at the
 * dialog's current object and rebuilds the row grid's columns from the table's column definitions.
 * Column-definition changes schedule a single deferred rebuild on the GUI thread. The static
 * RefreshGridColumns is shared with CostItemAssemblyTableRowRegisterDialog, which also honours
 * each column's IsVisible setting.
 */
using System;
using System.Collections;
using System.Linq;
using DevExpress.Data;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.Parametric.GUI
{
    public class CostItemAssemblyTableRecordDialog : CostItemAssemblyTableRecordForm, IRecordDialog, INavigableRecord
    {
        private Job mJob;
        private RecordDialogController mController;
        private RegisterController mColumnRegisterController;
        private RegisterController mRowRegisterController;
        /// <summary>
        /// Set when a column rebuild has been queued on the GUI thread, so further change events
        /// before it runs do not queue more rebuilds. RefreshGridColumns clears it.
        /// </summary>
        private bool mIsRefreshGridColumnsInvoked;

        public CostItemAssemblyTableRecordDialog()
        { }

        public void Init(RecordDialogController controller)
        {
            // Controllers, bindings and event subscriptions are created only on the first call.
            // Later calls only rerun HandleBusinessObjectsSet.
            if (mController == null)
            {
                mJob = controller.Job;
                mController = controller;
                BindControls(controller);
                // The column register edits the table's column definitions in gridColumns.
                mColumnRegisterController = new RegisterController(mJob, this, CostItemAssemblyTableColumnFactory.GetFactory(), gridColumns);
                gridColumns.ReadOnlyWhenInsertColumns = new[] { "IsUniqueKey", "IsSort" };
                // The row register shows rows in gridTable, filtered by CostItemAssemblyTableUID.
                // The filter is pointed at the actual table later, in
                // SetRegisterControllerParentObjects.
                mRowRegisterController = new RegisterController(mJob, this, new BusinessObjectFactory[] { CostItemAssemblyTableRowFactory.GetFactory() }, (IRelation[])null, gridTable, (ArrayList)null, false, "CostItemAssemblyTableUID", Guid.Empty, false);
                // Both grids are registered as children of the dialog's undo controller.
                mController.UndoController.AddChildController(mColumnRegisterController);
                mController.UndoController.AddChildController(mRowRegisterController);

                RefreshGridColumns();

                mController.BusinessObjectsSet += HandleBusinessObjectsSet;
                mController.NewBusinessObjectRequest += HandleNewBusinessObjectRequest;

                // Column-definition changes for this job trigger HandleColumnsChanged until
                // Dispose removes the handler.
                CostItemAssemblyTableColumnFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleColumnsChanged);
            }

            // This also runs on the first call, with null arguments, to bind the grids to the
            // objects the controller already holds.
            HandleBusinessObjectsSet(null, null);
        }

        protected override void Dispose(bool disposing)
        {
            // The unsubscriptions use mController, so they depend on Init having run before a
            // disposing call.
            if (disposing)
            {
                mController.BusinessObjectsSet -= HandleBusinessObjectsSet;
                mController.NewBusinessObjectRequest -= HandleNewBusinessObjectRequest;

                CostItemAssemblyTableColumnFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleColumnsChanged);
            }

            base.Dispose(disposing);
        }

        private void BindControls(RecordDialogController controller)
        {
            controller.BindControlToProperty(txtCode, "Code");
            controller.BindControlToProperty(txtDescription, "Description");
            controller.BindControlToProperty(lkupResourceFile, "ResourceFileUID");
            controller.BindControlToProperty(lkupGeographicArea, "GeographicAreaUID");
            controller.BindControlToProperty(lkupWageZone, "WageZoneUID");
            controller.BindControlToProperty(lkupOrgCategory, "OrganizationalCategoryUID");
            // The user tag and user field bindings also pass their label controls along with the
            // editors.
            controller.BindControlToProperty(lkupTag1, "UserTag1UID", lblTag1);
            controller.BindControlToProperty(lkupTag2, "UserTag2UID", lblTag2);
            controller.BindControlToProperty(lkupTag3, "UserTag3UID", lblTag3);
            controller.BindControlToProperty(lkupTag4, "UserTag4UID", lblTag4);
            controller.BindControlToProperty(lkupTag5, "UserTag5UID", lblTag5);
            controller.BindControlToProperty(lkupTag6, "UserTag6UID", lblTag6);
            controller.BindControlToProperty(lkupTag7, "UserTag7UID", lblTag7);
            controller.BindControlToProperty(lkupTag8, "UserTag8UID", lblTag8);
            controller.BindControlToProperty(lkupTag9, "UserTag9UID", lblTag9);
            controller.BindControlToProperty(lkupTag10, "UserTag10UID", lblTag10);
            controller.BindControlToProperty(txtUserField1, "UserDefined1", lblUserField1);
            controller.BindControlToProperty(txtUserField2, "UserDefined2", lblUserField2);
            controller.BindControlToProperty(txtUserField3, "UserDefined3", lblUserField3);
            controller.BindControlToProperty(txtUserField4, "UserDefined4", lblUserField4);
            controller.BindControlToProperty(txtUserField5, "UserDefined5", lblUserField5);
            controller.BindControlToProperty(txtUserField6, "UserDefined6", lblUserField6);
            controller.BindControlToProperty(txtUserField7, "UserDefined7", lblUserField7);
            controller.BindControlToProperty(txtUserField8, "UserDefined8", lblUserField8);
            controller.BindControlToProperty(txtUserField9, "UserDefined9", lblUserField9);
            controller.BindControlToProperty(txtUserField10, "UserDefined10", lblUserField10);
            controller.BindControlToProperty(lblLastChangedBy, "LastChangedBy");
            controller.BindControlToProperty(lblLastChangedOn, "LastChanged");
        }

        /// <summary>
        /// Creates the new table under the same assembly as the table the dialog currently shows.
        /// </summary>
        private BusinessObject HandleNewBusinessObjectRequest(RecordDialogController sender)
        {
            // pass the existing assembly on to the new table
            ArrayList existingItems = mController.GetBusinessObjects();
            // This yields null when there are no objects, no table among them, or the table has no
            // assembly. In that case a null parent list is passed to the insert.
            CostItemAssembly existingItem = existingItems?.OfType<CostItemAssemblyTable>().FirstOrDefault()?.GetCostItemAssembly();
            ArrayList newList = existingItem == null ? null : new ArrayList() { existingItem };

            // now insert the table as usual
            var tables = CostItemAssemblyTableFactory.GetFactory().InsertNewObjects(mController.Job, newList, null, null, false);
            // When the factory returns no list, the request returns null. An empty list gives null
            // through FirstOrDefault.
            if (tables == null)
            {
                return null;
            }
            return tables.FirstOrDefault();
        }

        private void HandleBusinessObjectsSet(object sender, EventArgs e)
        {
            ArrayList dialogObjects = mController.GetBusinessObjects();
            SetRegisterControllerParentObjects(mColumnRegisterController, dialogObjects);
            SetRegisterControllerParentObjects(mRowRegisterController, dialogObjects);

            RefreshGridColumns();
        }

        /// <summary>
        /// With exactly one dialog object, that object becomes the grid's default filter value and
        /// its record object. For zero or several objects, both are set to null and the grid is
        /// switched into its multi-select state under the factory's readable name.
        /// </summary>
        private void SetRegisterControllerParentObjects(RegisterController controller, ArrayList dialogObjects)
        {
            bool isSingle = dialogObjects.Count == 1;
            BusinessObject bo = null;
            if (!isSingle)
            {
                dialogObjects = null;
            }
            else
            {
                bo = (BusinessObject)dialogObjects[0];
            }

            controller.SetDefaultFilter("CostItemAssemblyTableUID", bo);
            controller.RecordBusinessObjects = dialogObjects;

            controller.GridControl.SetVisibleForMultiSelect(!isSingle, controller.Factory.HumanReadableName);
        }

        private void HandleColumnsChanged(BusinessObjectsChangedEventArgs e)
        {
            // Coalesces bursts of change events: only the first one queues a rebuild until that
            // rebuild runs.
            if (mIsRefreshGridColumnsInvoked)
            {
                return;
            }

            mIsRefreshGridColumnsInvoked = true;
            GuiThreadInvoker.BeginInvoke(new System.Action(RefreshGridColumns));
        }

        /// <summary>
        /// Rebuilds the row grid's columns only when the dialog is alive and shows exactly one
        /// table.
        /// </summary>
        private void RefreshGridColumns()
        {
            if (!IsAlive)
            {
                return;
            }

            // The flag is cleared only after the alive check, so once the dialog is no longer
            // alive it stays set and later change events queue nothing.
            mIsRefreshGridColumnsInvoked = false;

            ArrayList dialogObjects = mController.GetBusinessObjects();
            if (dialogObjects.Count != 1)
            {
                return;
            }

            // First throws if the single dialog object is not a CostItemAssemblyTable.
            CostItemAssemblyTable table = dialogObjects.OfType<CostItemAssemblyTable>().First();
            RefreshGridColumns(gridTable, table, false);
        }

        /// <summary>
        /// Clears all grid columns and adds one text column for each definition in
        /// table.GetColumns(). EndUpdate sits in a finally block so the BeginUpdate/EndUpdate pair
        /// stays balanced even if building a column throws.
        /// </summary>
        internal static void RefreshGridColumns(GridControlEx grid, CostItemAssemblyTable table, bool useColumnIsVisibleSetting)
        {
            grid.BeginUpdate();

            try
            {
                // Added recreating the grid columns as a more reliable way of updating the display order and IsVisible settings
                grid.PrimaryView.Columns.Clear();

                foreach (CostItemAssemblyTableColumn column in table.GetColumns())
                {
                    GridColumn gridColumn = grid.AddColumn((GridView)grid.PrimaryView, column.GetColumnName(), column.GetColumnCaption(), grid.TextEditor);

                    // The column with DisplayOrder 1 is pinned to the left edge.
                    if (column.DisplayOrder == 1)
                    {
                        gridColumn.Fixed = FixedStyle.Left;
                    }

                    // Every IsSort column gets an ascending sort, so several flagged columns all
                    // take part in sorting.
                    if (column.IsSort)
                    {
                        gridColumn.SortOrder = ColumnSortOrder.Ascending;
                    }

                    // When false, as this dialog passes, the column's Visible keeps whatever
                    // AddColumn gave it.
                    if (useColumnIsVisibleSetting)
                    {
                        gridColumn.Visible = column.IsVisible;
                    }

                    // set up the column summary style
                    if (column.IsUniqueKey)
                    {
                        // Only IsUniqueKey columns get a count summary, and every other column has
                        // its summary cleared.
                        SetupSummaryItem(gridColumn);
                    }
                    else
                    {
                        // no summary
                        gridColumn.SummaryItem.SummaryType = SummaryItemType.None;
                    }
                }

                // chop off column widths at 75 characters
                grid.PrimaryView.BestFitColumnsUpToMaxChars(75);
            }
            finally
            {
                grid.EndUpdate();
            }
        }

        /// <summary>
        /// Gives a column a row-count footer. Any earlier group summary for the same field is
        /// removed first, so repeated rebuilds do not stack duplicate entries.
        /// </summary>
        private static void SetupSummaryItem(GridColumn gridColumn)
        {
            GridViewEx gridView = (GridViewEx)gridColumn.View;

            // remove any registered summary items for the group footing with this column
            var groupSummaryItem = gridView.GroupSummary.FirstOrDefault(x => x.FieldName == gridColumn.FieldName);
            if (groupSummaryItem != null)
            {
                gridView.GroupSummary.Remove(groupSummaryItem);
            }

            //Note:  GridSummaryItem is for the grid columns and SummaryItem object is for footer columns in view.
            //The user configuration of IsUniqueKey is intended to display the count of rows in the footer.

            // add back in a unique key summary item and set it to be the count for the footer display
            string displayFormat = "{0:n0}"; // no decimals for count
            var summaryItemType = SummaryItemType.Count;
            gridView.GroupSummary.Add(summaryItemType, gridColumn.FieldName, gridColumn, displayFormat);

            // The footer is switched on so the count is visible, and group footers are always
            // shown.
            gridView.OptionsView.ShowFooter = true;
            gridView.OptionsView.GroupFooterShowMode = GroupFooterShowMode.VisibleAlways;

            gridColumn.SummaryItem.FieldName = gridColumn.FieldName;
            gridColumn.SummaryItem.SummaryType = summaryItemType;
        }

        private void HandleViewDefaultDataBlocks(object sender, EventArgs e)
        {
            // Resets the grid layout to its default.
            RestoreDefaultLayout();
        }
    }
}
