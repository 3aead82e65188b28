/*
 * Edit form for Alternate records: it binds code, description, active flag and two total labels to
 * the RecordDialogController and shows four child grids, for pay items and cost items assigned to
 * the alternate and for those suspended through override records. Init subscribes once, and each
 * time the controller's objects change HandleBusinessObjectsSet creates or re-points the four
 * RegisterControllers. Suspended grids get their columns from the override factory's
 * CustomPropertyDescriptors, which mirror source item columns; the register interfaces below treat
 * those columns as custom and format them in the source item's currency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.UserInterface;
using TalvoNix.CostItemServices;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.CostItemServices.GUI;

namespace TalvoNix.PayItemServices.Alternates.GUI
{
    public class AlternateRecordDialog : AlternateRecordForm, IRecordDialog, ICustomRegisterDialog, ICustomCurrencyColumnRegisterDialog
        ,IHideRegisterColumns, IHideRegisterSummary
    {
        #region Private Members

        private RecordDialogController mDialogController;
        /// <summary>
        /// One register controller per grid; each is created on the first single-selection load and
        /// afterwards only re-filtered and given the new records.
        /// </summary>
        private RegisterController mAssignedPayItemsController;
        private RegisterController mSuspendedPayItemsController;

        private RegisterController mAssignedCostItemsController;
        private RegisterController mSuspendedCostItemsController;

        /// <summary>
        /// Copied from the dialog controller on every object change; when true,
        /// InitRegisterController skips all controller setup.
        /// </summary>
        private bool mIsMultiSelect;

        #endregion

        #region Constructors

        public AlternateRecordDialog()
        {
        }

        #endregion

        #region IRecordDialog Members

        public void Init(RecordDialogController controller)
        {
            // Binding and subscription happen only on the first call, so calling Init again does
            // not attach the handler twice.
            if (mDialogController == null)
            {
                mDialogController = controller;

                mDialogController.BindControlToProperty(txtCode, Alternate.ColumnName_Code);
                mDialogController.BindControlToProperty(txtDescription, Alternate.ColumnName_Description);
                mDialogController.BindControlToProperty(chkActive, Alternate.ColumnName_IsActive);

                mDialogController.BindControlToProperty(lblTotalCostAdded, "AlternateTotalCost");
                mDialogController.BindControlToProperty(lblTotalCostSuspended, Alternate.ColumnName_OverrideTotalCost);
                
                mDialogController.BusinessObjectsSet += HandleBusinessObjectsSet;
            }

            // Direct call so the grids reflect the current objects without waiting for the next
            // BusinessObjectsSet event; the handler ignores its arguments.
            HandleBusinessObjectsSet(null, null);
        }

        private void HandleBusinessObjectsSet(object sender, EventArgs e)
        {
            mIsMultiSelect = mDialogController.IsMultiEdit;

            if (mDialogController.HasAnyObjects)
            {
                PayItemFactory factory = PayItemFactory.GetFactory();
            
                // True marks assigned-item grids, which skip the ViewLoaded column setup, undo
                // registration and insert-column rules applied to the suspended grids.
                InitRegisterController(factory, gridAssignedPayItems, PayItem.ColumnName_AlternateUID, true, ref mAssignedPayItemsController);

                CostItemFactory costItemFactory = CostItemFactory.GetFactory();

                InitRegisterController(costItemFactory, gridAssignedCostItems, CostItem.ColumnName_AlternateUID, true, ref mAssignedCostItemsController);
                InitRegisterController(AlternateOverridePayItemFactory.GetFactory(), gridSuspendedPayItems, AlternateOverridePayItem.ColumnName_AlternateUID, false,
                    ref mSuspendedPayItemsController);

                InitRegisterController(AlternateOverrideCostItemFactory.GetFactory(), gridSuspendedCostItems, AlternateOverridePayItem.ColumnName_AlternateUID, false,
                    ref mSuspendedCostItemsController);

                // Hidden sort columns order the grids: suspended cost items by item UID, assigned
                // cost items by WBS code ascending, and both pay-item grids by position code.
                this.gridSuspendedCostItems.PrimaryView.EnableHiddenSortColumn("HiddenSort", AlternateOverrideCostItem.ColumnName_ItemUID);
                this.gridAssignedCostItems.PrimaryView.EnableHiddenSortColumn("HiddenSort", CostItem.ColumnName_WbsCode, ColumnSortOrder.Ascending, false);

                this.gridSuspendedPayItems.PrimaryView.EnableHiddenSortColumn("HiddenSort", AlternateOverridePayItem.ColumnName_PositionCode);
                this.gridAssignedPayItems.PrimaryView.EnableHiddenSortColumn("HiddenSort", AlternateOverridePayItem.ColumnName_PositionCode, ColumnSortOrder.Ascending, false);

                var overrideCostItemFactory = AlternateOverrideCostItemFactory.GetFactory();
                // The null-conditional covers multi-select, where the suspended cost controller
                // may never have been created; then no row filter is set.
                var itemUIDColumn = mSuspendedCostItemsController?.GetBoluc(this.gridSuspendedCostItems.PrimaryView, overrideCostItemFactory, AlternateOverrideCostItem.ColumnName_ItemUID);
                if (itemUIDColumn != null)
                {
                    // Limits the item picker in the suspended cost grid to the choices the
                    // override factory allows for that column in this job.
                    itemUIDColumn.RowFilter = overrideCostItemFactory.GetValidChoicesFilter(mDialogController.Job, overrideCostItemFactory.GetColumnInfo(AlternateOverrideCostItem.ColumnName_ItemUID));
                }
            }
        }

        private void InitRegisterController(BusinessObjectFactory factory, GridControlEx grid, string parentColumnName, bool isAssignedItems, ref RegisterController controller)
        {
            // Child grids hang off one parent: the first selected alternate supplies the UID used
            // as the parent filter.
            if (!mIsMultiSelect)
            {
                var bos = mDialogController.GetBusinessObjects();
                BusinessObject parent = (BusinessObject)bos[0];

                if (controller == null)
                {
                    if(!isAssignedItems)
                    {
                        // Hooked before the controller is built so later view loads run
                        // HandleViewLoaded; if no saved view was loaded, the call further down
                        // adds the columns directly.
                        grid.ViewLoaded += HandleViewLoaded;
                    }
                    controller = new RegisterController(mDialogController.Job, this, factory, grid, bos, isAssignedItems, parentColumnName, parent.UID);

                    if (!isAssignedItems)
                    {
                        // Edits to override records join the dialog's undo history.
                        mDialogController.UndoController.AddChildController(controller);

                        // When inserting a new override row only ItemUID is writable; every column
                        // present in the view at this point is marked read-only for insert.
                        grid.WriteWhenInsertColumns = new[] {
                                                                "ItemUID"
                                                            };

                        List<string> readOnlyColumns = new List<string>();

                        foreach (GridColumn col in grid.PrimaryView.Columns)
                        {
                            if (!grid.WriteWhenInsertColumns.Contains(col.FieldName))
                            {
                                readOnlyColumns.Add(col.FieldName);
                            }
                        }

                        grid.ReadOnlyWhenInsertColumns = readOnlyColumns.ToArray();
                    }

                    if (!isAssignedItems && !controller.IsSavedViewLoaded)
                    {
                        HandleViewLoaded(grid.PrimaryView);
                    }
                }
                else
                {
                    // An existing controller is re-pointed to the new parent and record list
                    // instead of being rebuilt.
                    controller.SetDefaultFilter(parentColumnName, parent);
                    controller.RecordBusinessObjects = bos;
                }
            }

            // Runs in both modes, passing the factory's readable name for the grid's multi-select
            // display.
            grid.SetVisibleForMultiSelect(mIsMultiSelect, factory.HumanReadableName);
        }

        /// <summary>
        /// This function assures that the view contains the necessary columns for this dialog.
        /// If they are not found in the view, they are added.
        /// </summary>
        /// <param name="gridView"></param>
        private void HandleViewLoaded(GridViewEx gridView)
        {
            // Only the suspended cost grid maps to cost items; any other view is treated as the
            // suspended pay-item grid.
            var sourceFactory = gridView == gridSuspendedCostItems.PrimaryView ? (BusinessObjectFactory)CostItemFactory.GetFactory() : PayItemFactory.GetFactory();
            BusinessObjectFactory factory = gridView == gridSuspendedCostItems.PrimaryView
                                                ? (BusinessObjectFactory)AlternateOverrideCostItemFactory.GetFactory()
                                                : AlternateOverridePayItemFactory.GetFactory();

            ICurrency currency = ((BusinessObject) this.mDialogController.Job).DisplayedCurrency;

            // Each override property that mirrors a human-readable source column gets a grid
            // column, in the source factory's HumanReadableIndex order; properties whose source
            // column is unknown or not readable are skipped.
            foreach (var c in factory.PropertyDescriptors
                .OfType<CustomPropertyDescriptor>()
                .Select(property => new {
                    Info = sourceFactory.GetColumnInfo(property.SourcePropertyName), Name = property.Name })
                .Where(x => x.Info != null && x.Info.IsHumanReadable)
                .OrderBy(x => x.Info.HumanReadableIndex))
            {
                // Caption and editor come from the source column, so the mirrored column displays
                // and edits like the original.
                AddColumnIfMissing(gridView, c.Name, c.Info, RegisterController.GetDefaultEditor(gridView.GridControlEx, c.Info), currency);
            }
            
            gridView.RefreshColumnHeaderHeight();
        }

        private GridColumn AddColumnIfMissing(GridViewEx view, string columnName, ColumnInfo info, RepositoryItem editor, ICurrency currency)
        {
            GridColumn col = view.Columns.ColumnByFieldName(columnName);

            // New columns are best-fitted; columns already in a saved view keep their width but
            // get caption and editor refreshed.
            if (col == null)
            {
                col = view.GridControlEx.AddColumn(view, columnName, info.mCaption, editor);
                col.BestFit();
            }
            else
            {
                col.Caption = info.mCaption;
                col.ColumnEdit = editor;
            }

            if (info.IsFormatable)
            {
                // Formatable columns are registered with the precision controller, passing the
                // job's displayed currency for both currency arguments.
                this.mDpController.AddGridColumn(col, info.DecimalPrecision, info.FieldFormat, currency, currency);
            }

            return col;
        }
        #endregion

        #region Implementation of ICustomRegisterDialog

        bool ICustomRegisterDialog.IsCustomColumn(BusinessObjectFactory factory, string columnName)
        {
            // A column counts as custom when the factory exposes a CustomPropertyDescriptor of
            // that name.
            return factory.PropertyDescriptors.OfType<CustomPropertyDescriptor>().Any(x => x.Name == columnName);
        }

        #endregion

        #region Implementation of ICustomCurrencyColumnRegisterDialog

        bool ICustomCurrencyColumnRegisterDialog.IsCurrencyFormatColumn(BusinessObjectFactory factory, BusinessObject bo, string columnName, out ICurrency currency, out DecimalPrecision precision, out FieldFormat format)
        {
            Boolean ret = false;
            // Defaults left in the out values when the column is not a currency column: no
            // currency, two decimals, currency format.
            currency = null; precision = DecimalPrecision.Two;
            format = FieldFormat.Currency;
            
            BusinessObjectFactory bof = null;
            BusinessObject bObject = null;
            
            // Non-custom columns return false at once; otherwise the descriptor resolves the row's
            // source object, whose factory decides whether the mirrored column is a currency
            // column.
            CustomPropertyDescriptor pDescriptor = factory.PropertyDescriptors[columnName] as CustomPropertyDescriptor;
            if (pDescriptor == null) return false;
            bObject= pDescriptor.GetSourceObject(bo) as BusinessObject;
            bof = bObject == null ? null : bObject.Factory;
            
            if (bof != null)
            {
                ColumnInfo info = bof.GetColumnInfo(pDescriptor.SourcePropertyName);
                
                if (bof.IsCurrencyFormatColumn(info))
                {
                    ret = true;
                    precision = info.DecimalPrecision;
                    format = info.FieldFormat;

                    if (bObject != null)
                    {
                        // The currency is the source object's displayed currency for that
                        // property, so it is resolved per row.
                        currency = bObject.GetDisplayedCurrency(pDescriptor.SourcePropertyName);
                    }
                }
            }
            
            return ret;
        }
        #endregion

        #region IHideRegisterColumns Members

        bool IHideRegisterColumns.IsColumnHidden(Job job, ColumnInfo info)
        {
            // Hides pay-item child-factory columns with an index of zero or more, and the
            // filter-by and WBS columns recognised by CostItemGUIUtils.
            if (info != null &&
                info.mChildFactory == PayItemFactory.GetFactory() &&
                info.mIndex > -1)
            {
                return true;
            }

            if (info != null && 
                CostItemGUIUtils.IsFilterByColumn(info.mColumnName))
            {
                return true;
            }
            
            if (info != null &&
                CostItemGUIUtils.IsWbsColumn(info.mColumnName))
            {
               return true;
            }

            return false;
        }

        #endregion

        #region IHideRegisterSummary Members

        bool IHideRegisterSummary.IsSummaryHidden(Job job, ColumnInfo info)
        {
            // Summaries are hidden for every column.
            return true;
        }

        #endregion

    }
}
