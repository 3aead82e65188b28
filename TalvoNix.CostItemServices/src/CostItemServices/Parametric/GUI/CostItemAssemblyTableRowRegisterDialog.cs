/*
 * Register of cost item assembly table rows, used in selection mode. Its grid columns are rebuilt
 * from the column definitions of the table named by the selection filter. Unlike the record
 * dialog, it applies each column's IsVisible setting. Column-definition changes queue a single
 * deferred rebuild on the GUI thread, but only while the dialog is visible.
 */
using System;
using DevExpress.Data;
using DevExpress.XtraGrid.Views.Base;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices.Parametric.GUI
{
    public class CostItemAssemblyTableRowRegisterDialog : StandardRegisterDialog
    {
        /// <summary>
        /// Stays set while a rebuild is queued, so repeated change events queue only one rebuild.
        /// </summary>
        private bool mIsRefreshGridColumnsInvoked;
        /// <summary>
        /// The table whose columns shape the grid. It stays null unless the selection filter names
        /// one table.
        /// </summary>
        private CostItemAssemblyTable mTable;

        public CostItemAssemblyTableRowRegisterDialog()
        {
            // The saved view manager is hidden in this grid.
            this.gridControl.SetSavedViewManagerVisible(false);
        }

        public override bool CanShowMenu
        {
            get
            {
                // This register never shows its menu.
                return false;
            }
        }

        public override void Init(Job job, BusinessObjectFactory factory)
        {
            mJob = job;
            mFactory = factory;
            // The register filters on CostItemAssemblyTableUID, starting from Guid.Empty.
            mRegisterController = new RegisterController(mJob, this, mFactory, gridControl, null, IsRegisterReadOnly, "CostItemAssemblyTableUID", Guid.Empty);

            // Add event binding for updating register dialog grid columns when a column changes.
            CostItemAssemblyTableColumnFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, HandleColumnsChanged);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CostItemAssemblyTableColumnFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, HandleColumnsChanged);
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// mTable is resolved only when the filter has exactly one condition, on
        /// CostItemAssemblyTableUID, and that condition's value is a Guid. Any other filter leaves
        /// mTable null, and the columns are then not rebuilt.
        /// </summary>
        public override void ActivateSelectionMode(bool allowMultiSelect, Filter filter)
        {
            base.ActivateSelectionMode(allowMultiSelect, filter);

            mTable = null;
            if (filter != null && filter.Conditions.Count == 1)
            {
                Condition condition = filter.Conditions[0] as Condition;
                if (condition.FieldName == "CostItemAssemblyTableUID" && condition.FilterValue is Guid)
                {
                    mTable = CostItemAssemblyTableFactory.GetFactory().GetCostItemAssemblyTable(mJob, (Guid)condition.FilterValue);
                }
            }

            // Set those bindings that are otherwise set by the base method, SetRegisterControllerParentObjects.
            mRegisterController.View.SetDefaultFilter(null, null);
            // The view's items are reset after its default filter is cleared, before the columns
            // are rebuilt.
            mRegisterController.View.ResetItems();

            RefreshGridColumns();
        }

        private void HandleColumnsChanged(BusinessObjectsChangedEventArgs e)
        {
            // force the register to make sure the grid columns match the business objects parent column objects.

            if (mIsRefreshGridColumnsInvoked || !Visible)
            {
                // Events are ignored while a rebuild is already queued or while the dialog is
                // hidden.
                return;
            }

            mIsRefreshGridColumnsInvoked = true;
            GuiThreadInvoker.BeginInvoke(new System.Action(RefreshGridColumns));
        }

        private void RefreshGridColumns()
        {
            // The flag is cleared before the table check, so later change events can queue a new
            // rebuild even when there is no table.
            mIsRefreshGridColumnsInvoked = false;

            if (mTable == null)
            {
                return;
            }

            // Passing true makes the grid follow each column's IsVisible setting.
            CostItemAssemblyTableRecordDialog.RefreshGridColumns(gridControl, mTable, true);
        }
    }
}
