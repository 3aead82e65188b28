/*
 * Connects the grids of a cost item assembly record dialog to expression editing and to
 * table-driven input values. The outer class listens to the expression editor button of the inputs
 * grid, the calculations grid and the optional sub-assemblies grid. On each click it posts the
 * open cell edit, reads the focused row, builds a formula container and shows the editor dialog;
 * an accepted expression is written back through the factory as verified input. The nested helper
 * is created once for the inputs master view and once for the sub-assembly detail level, and it
 * shows a lookup in the value cell of table inputs that stores the chosen table row's UID. Dispose
 * detaches the handlers that the constructor and the helpers attach.
 */
using DevExpress.Data;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace TalvoNix.CostItemServices.Parametric.GUI
{
    /// <summary>
    /// Keeps references to the dialog's controllers, their grids and two input grid helpers. The
    /// sub-assembly fields stay null when no sub-assemblies controller is passed, and each later
    /// use of them checks for that case.
    /// </summary>
    internal class CostItemAssemblyDialogUtility : IDisposable
    {
        private RecordDialogController mController;
        private RegisterController mInputsRegisterController;
        private RegisterController mCalculationsRegisterController;
        private RegisterController mSubAssembliesRegisterController;
        private GridControlEx gridInputs;
        private GridControlEx gridCalculations;
        private GridControlEx gridSubAssemblies;
        private CostItemAssemblyInputGridHelper mInputGridHelper;
        private CostItemAssemblyInputGridHelper mSubAssemblyInputGridHelper;

        /// <summary>
        /// The inputs and calculations controllers must be non-null because their grids are
        /// dereferenced directly; only the sub-assemblies controller may be null. The last two
        /// arguments name the inputs grid's value column and its table-row link column, while the
        /// sub-assembly helper uses the fixed names "Value" and "TableRowUID".
        /// </summary>
        internal CostItemAssemblyDialogUtility(RecordDialogController recordDialogController, RegisterController inputsRegisterController, RegisterController calculationsRegisterController, RegisterController subAssembliesRegisterController, string inputValueFieldName, string inputTableRowFieldName)
        {
            mController = recordDialogController;
            mInputsRegisterController = inputsRegisterController;
            mCalculationsRegisterController = calculationsRegisterController;
            mSubAssembliesRegisterController = subAssembliesRegisterController;

            gridInputs = mInputsRegisterController.GridControl;
            gridCalculations = mCalculationsRegisterController.GridControl;
            gridSubAssemblies = mSubAssembliesRegisterController?.GridControl;

            mInputGridHelper = new CostItemAssemblyInputGridHelper(mInputsRegisterController, gridInputs.PrimaryView, inputValueFieldName, inputTableRowFieldName);

            if (mSubAssembliesRegisterController != null)
            {
                // The helper receives a detail view, so it attaches to each actual detail view as
                // the grid control registers it rather than to one fixed view.
                mSubAssemblyInputGridHelper = new CostItemAssemblyInputGridHelper(mSubAssembliesRegisterController, gridSubAssemblies.GetDetailView(0), "Value", "TableRowUID");

                // Sorts the display-after-input lookup by display order and hides its new button,
                // so only existing inputs can be picked; this is skipped when the controller
                // returns no lookup for that column.
                var dai = CostItemSubAssemblyFactory.GetFactory().GetColumnInfo("DisplayAfterInputUID");
                var boluc = mSubAssembliesRegisterController.GetBoluc((GridView) gridSubAssemblies.PrimaryView, dai);
                if (boluc != null)
                {
                    boluc.Sort = "DisplayOrder";
                    boluc.CanDisplayNewButton = false;
                }
            }

            // Each handler reads the focused row at click time, so no row state is kept between
            // clicks; all three are detached again in Dispose.
            gridInputs.ExpressionEditor.ButtonClick += HandleInputExpressionEditorButtonClick;
            gridCalculations.ExpressionEditor.ButtonClick += HandleCalculationExpressionEditorButtonClick;
            if (gridSubAssemblies != null)
            {
                gridSubAssemblies.ExpressionEditor.ButtonClick += HandleSubAssembliesExpressionEditorButtonClick;
            }
        }

        /// <summary>
        /// Disposes the helpers first, which releases their lookup data view and grid hooks, and
        /// then removes the button handlers attached in the constructor.
        /// </summary>
        public void Dispose()
        {
            mInputGridHelper.Dispose();
            mSubAssemblyInputGridHelper?.Dispose();

            gridInputs.ExpressionEditor.ButtonClick -= HandleInputExpressionEditorButtonClick;
            gridCalculations.ExpressionEditor.ButtonClick -= HandleCalculationExpressionEditorButtonClick;
            if (gridSubAssemblies != null)
            {
                gridSubAssemblies.ExpressionEditor.ButtonClick -= HandleSubAssembliesExpressionEditorButtonClick;
            }
        }

        /// <summary>
        /// CloseEditor posts any pending cell edit so the focused input's values are current before
        /// the container is built from the first CostItemAssembly among the dialog's business
        /// objects. The existing visibility formula is found under the temporary name derived from
        /// the input name, and a null formula is passed when none matches. Cancelling the dialog
        /// leaves the input unchanged, and the write's result flag is not inspected.
        /// </summary>
        private void HandleInputExpressionEditorButtonClick(object sender, ButtonPressedEventArgs e)
        {
            gridInputs.PrimaryView.CloseEditor();

            if (!(gridInputs.PrimaryView.GetRow(gridInputs.PrimaryView.FocusedRowHandle) is CostItemAssemblyInput bo))
            {
                return;
            }

            var container = ExpressionContainerHelper.CreateCostItemAssemblyInputVisibilityContainer(mController.GetBusinessObjects().OfType<CostItemAssembly>().FirstOrDefault());
            var formula = container.Formulas.FirstOrDefault(x => x.Name == ExpressionContainerHelper.GetTemporaryFormulaName(bo.Name));

            if (CostItemAssemblyExpressionEditorDialog.ShowEditorDialog(container, formula, bo.Name, out string expression))
            {
                mInputsRegisterController.Factory.ProcessDataColumnEvent(bo, "VisibilityCondition", expression, InputSource.Verified, out bool result);
            }
        }

        /// <summary>
        /// Follows the same flow for a calculation row, except that the formula is matched by the
        /// calculation's own name rather than by a temporary name, and the accepted text goes into
        /// the Formula column.
        /// </summary>
        private void HandleCalculationExpressionEditorButtonClick(object sender, ButtonPressedEventArgs e)
        {
            gridCalculations.PrimaryView.CloseEditor();

            if (!(gridCalculations.PrimaryView.GetRow(gridCalculations.PrimaryView.FocusedRowHandle) is CostItemAssemblyCalculation bo))
            {
                return;
            }

            var container = ExpressionContainerHelper.CreateCostItemAssemblyCalculationFormulaContainer(mController.GetBusinessObjects().OfType<CostItemAssembly>().FirstOrDefault());
            var formula = container.Formulas.FirstOrDefault(x => x.Name == bo.Name);
            if (CostItemAssemblyExpressionEditorDialog.ShowEditorDialog(container, formula, bo.Name, out string expression))
            {
                mCalculationsRegisterController.Factory.ProcessDataColumnEvent(bo, "Formula", expression, InputSource.Verified, out bool result);
            }
        }

        /// <summary>
        /// Chooses the action from the view that has focus: the master view holds sub-assembly
        /// rows, whose employment condition is edited, and any other focused view is treated as a
        /// detail view of employment inputs, whose formula is edited. Nothing happens when no view
        /// has focus.
        /// </summary>
        private void HandleSubAssembliesExpressionEditorButtonClick(object sender, ButtonPressedEventArgs e)
        {
            if (gridSubAssemblies.FocusedView == null)
            {
                return;
            }

            if (gridSubAssemblies.FocusedView == gridSubAssemblies.PrimaryView)
            {
                HandleSubAssemblyEmploymentConditionExpressionEditorButtonClick();
            }
            else
            {
                HandleSubAssemblyInputFormulaExpressionEditorButtonClick();
            }
        }

        /// <summary>
        /// The container is built from the sub-assembly alone, its formula is keyed by the
        /// sub-assembly UID converted to text rather than by a name, and null is passed as the
        /// dialog's name.
        /// </summary>
        private void HandleSubAssemblyEmploymentConditionExpressionEditorButtonClick()
        {
            gridSubAssemblies.PrimaryView.CloseEditor();

            if (!(gridSubAssemblies.PrimaryView.GetRow(gridSubAssemblies.PrimaryView.FocusedRowHandle) is CostItemSubAssembly subAssembly))
            {
                return;
            }

            var container = ExpressionContainerHelper.CreateCostItemSubAssemblyConditionContainer(subAssembly);
            var formula = container.Formulas.FirstOrDefault(x => x.Name == ExpressionContainerHelper.GetTemporaryFormulaName(subAssembly.UID.ToString()));
            if (CostItemAssemblyExpressionEditorDialog.ShowEditorDialog(container, formula, null, out string expression))
            {
                mSubAssembliesRegisterController.Factory.ProcessDataColumnEvent(subAssembly, "EmploymentCondition", expression, InputSource.Verified, out bool result);
            }
        }

        /// <summary>
        /// The owning sub-assembly is found by mapping the detail view's SourceRowHandle back to a
        /// master row; if that row is not a sub-assembly, null reaches the container builder.
        /// Unlike the other handlers, this one writes through the input's own factory.
        /// </summary>
        private void HandleSubAssemblyInputFormulaExpressionEditorButtonClick()
        {
            gridSubAssemblies.FocusedView.CloseEditor();

            var focusedDetailView = (GridViewEx) gridSubAssemblies.FocusedView;
            if (!(focusedDetailView.GetRow(focusedDetailView.FocusedRowHandle) is CostItemAssemblyEmploymentInput bo))
            {
                return;
            }

            var container = ExpressionContainerHelper.CreateCostItemSubAssemblyInputDefaultValueContainer(gridSubAssemblies.PrimaryView.GetRow(focusedDetailView.SourceRowHandle) as CostItemSubAssembly, bo);
            var formula = container.Formulas.FirstOrDefault(x => x.Name == ExpressionContainerHelper.GetTemporaryFormulaName(bo.Name));

            if (CostItemAssemblyExpressionEditorDialog.ShowEditorDialog(container, formula, null, out string expression))
            {
                bo.Factory.ProcessDataColumnEvent(bo, "Formula", expression, InputSource.Verified, out bool result);
            }
        }

        /// <summary>
        /// Turns the value cell of table inputs into a lookup over table rows. The cell shows the
        /// linked row's key, and typing a key or picking a row from the selection register stores
        /// that row's UID in the table-row field. Back or Delete clears the link. Rows that are not
        /// table inputs keep their default editor and drawing.
        /// </summary>
        private class CostItemAssemblyInputGridHelper : IDisposable
        {
            private RegisterController mRegisterController;
            private GridViewEx mGridView;
            /// <summary>
            /// The lookup and its data view are created on the first edit of a table input and
            /// shared by all rows afterward; the filter, sort and members are reset for each edited
            /// row.
            /// </summary>
            private RepositoryItemLookUpEditEx mInputValueLookUpEdit;
            private BusinessObjectView mTableInputRowView;
            private string mInputValueFieldName;
            private string mInputTableRowFieldName;

            /// <summary>
            /// For a master view, CancelSetRowValue is attached later, when the lookup is first
            /// created. For a detail view it is attached to each detail view as the grid control
            /// registers it and detached as the view is removed, because DevExpress creates detail
            /// views when rows expand.
            /// </summary>
            public CostItemAssemblyInputGridHelper(RegisterController registerController, GridViewEx gridView, string inputValueFieldName, string inputTableRowFieldName)
            {
                mRegisterController = registerController;
                mGridView = gridView;
                mInputValueFieldName = inputValueFieldName;
                mInputTableRowFieldName = inputTableRowFieldName;
                mGridView.CustomRowCellEditForEditing += HandleGridInputsCustomRowCellEditForEditing;
                mGridView.CustomDrawCell += HandleGridInputsCustomDrawCell;
                mGridView.KeyDown += HandleGridInputsKeyDown;

                if (mGridView.IsDetailView)
                {
                    mGridView.GridControlEx.ViewRegistered += HandleGridViewRegistered;
                    mGridView.GridControlEx.ViewRemoved += HandleGridViewRemoved;
                }
            }

            /// <summary>
            /// For a detail helper this walks the control's current views so that detail views
            /// still registered lose their CancelSetRowValue handler too.
            /// </summary>
            public void Dispose()
            {
                mTableInputRowView?.Dispose();
                mGridView.CustomRowCellEditForEditing -= HandleGridInputsCustomRowCellEditForEditing;
                mGridView.CustomDrawCell -= HandleGridInputsCustomDrawCell;
                mGridView.KeyDown -= HandleGridInputsKeyDown;
                if (mGridView.IsDetailView == false)
                {
                    ((IHDObjectView) mGridView.DataSource).CancelSetRowValue -= HandleInputsViewCancelSetRowValue;
                }
                else
                {
                    mGridView.GridControlEx.ViewRegistered -= HandleGridViewRegistered;
                    mGridView.GridControlEx.ViewRemoved -= HandleGridViewRemoved;
                    foreach (GridViewEx gridView in mGridView.GridControlEx.Views)
                    {
                        if (gridView.IsDetailView)
                        {
                            ((IHDObjectView) gridView.DataSource).CancelSetRowValue -= HandleInputsViewCancelSetRowValue;
                        }
                    }
                }
                if (mInputValueLookUpEdit != null)
                {
                    mInputValueLookUpEdit.ButtonClick -= HandleInputValueButtonClick;
                    mInputValueLookUpEdit.KeyDown -= HandleInputValueKeyDown;
                }
            }

            /// <summary>
            /// Only detail views are attached, and the cast requires each one's data source to
            /// implement IHDObjectView.
            /// </summary>
            private void HandleGridViewRegistered(object sender, ViewOperationEventArgs e)
            {
                if (e.View.IsDetailView == false)
                {
                    return;
                }
                ((IHDObjectView) e.View.DataSource).CancelSetRowValue += HandleInputsViewCancelSetRowValue;
            }

            private void HandleGridViewRemoved(object sender, ViewOperationEventArgs e)
            {
                if (e.View.IsDetailView == false)
                {
                    return;
                }
                ((IHDObjectView) e.View.DataSource).CancelSetRowValue -= HandleInputsViewCancelSetRowValue;
            }

            /// <summary>
            /// Supplies the editor when a cell starts editing. The key column is taken from the
            /// table of the currently linked row and falls back to the input's own table; without a
            /// key column the default editor stays in place.
            /// </summary>
            private void HandleGridInputsCustomRowCellEditForEditing(object sender, CustomRowCellEditEventArgs e)
            {
                if (e.Column?.FieldName != mInputValueFieldName)
                {
                    return;
                }

                var parent = sender as GridViewEx;
                if (!(parent?.GetRow(e.RowHandle) is ICostItemAssemblyInput bo) || bo.IsTableInput == false)
                {
                    return;
                }

                var keyColumn = bo.GetTableRow()?.GetTable()?.GetKeyColumn();
                if (keyColumn == null)
                {
                    keyColumn = bo.GetTable()?.GetKeyColumn();
                }

                var column = keyColumn;
                if (column == null)
                {
                    return;
                }

                RepositoryItemLookUpEditEx inputValueLookUpEdit;
                // The popup is always cancelled, so choosing a row goes through the ellipsis
                // button or F4 into the selection register. Typed text autocompletes
                // case-insensitively against the key column, and null input is not allowed.
                if (mInputValueLookUpEdit == null)
                {
                    inputValueLookUpEdit = parent.GridControlEx.GetLookUpEdit();
                    inputValueLookUpEdit.QueryPopUp += delegate (object obj, CancelEventArgs args) { args.Cancel = true; };
                    inputValueLookUpEdit.ButtonClick += HandleInputValueButtonClick;
                    inputValueLookUpEdit.KeyDown += HandleInputValueKeyDown;
                    inputValueLookUpEdit.CaseSensitiveSearch = false;
                    inputValueLookUpEdit.ImmediatePopup = false;
                    inputValueLookUpEdit.AllowNullInput = DefaultBoolean.False;
                    inputValueLookUpEdit.NullText = string.Empty;
                    inputValueLookUpEdit.SearchMode = DevExpress.XtraEditors.Controls.SearchMode.AutoComplete;

                    var browseButton = inputValueLookUpEdit.Buttons.FirstOrDefault();
                    if (browseButton != null)
                    {
                        browseButton.Kind = ButtonPredefines.Ellipsis;
                    }

                    mTableInputRowView = new BusinessObjectView(mRegisterController.Job, CostItemAssemblyTableRowFactory.GetFactory(), true);

                    inputValueLookUpEdit.DataSource = mTableInputRowView;
                    mInputValueLookUpEdit = inputValueLookUpEdit;

                    // A master view's data source is attached only here, once, so a value written
                    // before the lookup exists is not intercepted.
                    if (mGridView.IsDetailView == false)
                    {
                        ((IHDObjectView) mGridView.DataSource).CancelSetRowValue += HandleInputsViewCancelSetRowValue;
                    }
                }

                var businessObject = (BusinessObject) bo;
                // The table UID is the value of the first Condition in the valid-choices filter on
                // the table-row field, or Guid.Empty when there is no filter or no such condition.
                // For example, a first condition holding table T's UID limits the lookup to T's
                // rows.
                var rowFilter = businessObject.GetValidChoicesFilter(businessObject.Factory.GetColumnInfo(mInputTableRowFieldName));
                Guid tableRowUid = rowFilter?.Conditions.OfType<Condition>().FirstOrDefault()?.FilterValue as Guid? ?? Guid.Empty;
                string keyColumnName = column.GetColumnName();
                // Both members are the key column, so the editor's value is the key itself;
                // HandleInputsViewCancelSetRowValue later turns that key into a row UID.
                mInputValueLookUpEdit.DisplayMember = keyColumnName;
                mInputValueLookUpEdit.ValueMember = keyColumnName;
                mInputValueLookUpEdit.Appearance.TextOptions.HAlignment = column == null || !column.IsNumericColumn ? HorzAlignment.Near : HorzAlignment.Far;

                var view = (BusinessObjectView) mInputValueLookUpEdit.DataSource;
                view.SetDefaultFilter("CostItemAssemblyTableUID", tableRowUid);
                view.Sort = keyColumnName;
                // ResetItems reloads the view after the filter and sort change, so the lookup
                // lists only this row's table.
                view.ResetItems();

                e.Column.UnboundType = UnboundColumnType.String;
                e.RepositoryItem = mInputValueLookUpEdit;
            }

            /// <summary>
            /// Intercepts cell writes on an input data view. Non-table inputs and other columns
            /// return false. For the value column of a table input, it finds the row whose key
            /// equals the new value, stores that row's UID through the register controller and
            /// returns true. An unmatched key and an out-of-range column handle also return true,
            /// storing nothing. Example: typing 40 into a table with keys 20, 40 and 60 links the
            /// input to the 40 row.
            /// </summary>
            private bool HandleInputsViewCancelSetRowValue(IHDObjectView sender, int rowHandle, int columnHandle, object newValue)
            {
                var parent = (BusinessObjectView) sender;
                if (columnHandle >= parent.GetColumns().Count)
                {
                    return true;
                }

                if (parent.GetColumns()[columnHandle].Name == mInputValueFieldName)
                {
                    if (!(parent.GetRow(rowHandle) is ICostItemAssemblyInput bo) || bo.IsTableInput == false)
                    {
                        return false;
                    }

                    var businessObject = (BusinessObject) bo;
                    ColumnInfo column = businessObject.Factory.GetColumnInfo(mInputTableRowFieldName);
                    var tableRow = bo.GetTable()?.GetRowByKey(newValue);
                    if (tableRow == null)
                    {
                        return true;
                    }
                    mRegisterController.SetColumnValue(businessObject, column, tableRow.UID);
                    return true;
                }
                return false;
            }

            /// <summary>
            /// F4 on the value column outside edit mode opens the selection register directly;
            /// inside an editor, the lookup's own KeyDown handles F4. The event argument passed on
            /// is null, which the target does not read.
            /// </summary>
            private void HandleGridInputsKeyDown(object sender, KeyEventArgs e)
            {
                var focusedView = sender as GridViewEx;
                if (focusedView.FocusedColumn?.FieldName == mInputValueFieldName && focusedView.ActiveEditor == null && e.KeyCode == Keys.F4)
                {
                    HandleInputValueButtonClick(sender, null);
                }
            }

            /// <summary>
            /// Back or Delete clears the link by writing Guid.Empty to the table-row field. A
            /// detail view is redrawn through LayoutChanged, and Handled stops the key from also
            /// editing the text.
            /// </summary>
            private void HandleInputValueKeyDown(object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.F4)
                {
                    HandleInputValueButtonClick(sender, null);
                }
                else if (e.KeyCode == Keys.Back || e.KeyCode == Keys.Delete)
                {
                    var focusedView = mGridView.GridControlEx.FocusedView as GridViewEx;
                    if (focusedView == null)
                    {
                        return;
                    }

                    if (!(focusedView.GetRow(focusedView.FocusedRowHandle) is ICostItemAssemblyInput bo) || bo.IsTableInput == false)
                    {
                        return;
                    }

                    var businessObject = (BusinessObject) bo;
                    ColumnInfo column = businessObject.Factory.GetColumnInfo(mInputTableRowFieldName);
                    mRegisterController.SetColumnValue(businessObject, column, Guid.Empty);
                    if (focusedView.IsDetailView)
                    {
                        focusedView.LayoutChanged();
                    }
                    e.Handled = true;
                }
            }

            /// <summary>
            /// Acts on whichever view of the grid control has focus, so one detail helper serves
            /// every expanded detail view. It does nothing when the focused field is read-only for
            /// verified input, and it shows GetTable's message when the input has no table.
            /// </summary>
            private void HandleInputValueButtonClick(object sender, ButtonPressedEventArgs e)
            {
                var focusedView = mGridView.GridControlEx.FocusedView as GridViewEx;
                if (focusedView == null)
                {
                    return;
                }

                if (!(focusedView.GetRow(focusedView.FocusedRowHandle) is ICostItemAssemblyInput bo) || bo.IsTableInput == false)
                {
                    return;
                }

                var businessObject = (BusinessObject) bo;
                string fieldName = focusedView.FocusedColumn?.FieldName;

                if (fieldName != null && businessObject.IsColumnReadOnly(fieldName, InputSource.Verified))
                {
                    return;
                }

                if (bo.GetTable(out string message) == null)
                {
                    ErrorHandler.Instance.ShowError(UIContent.Attention, message, null);
                    return;
                }

                // The dialog's owner form comes from the sender when the sender is a control and
                // otherwise from the grid control, which covers calls made from the KeyDown
                // handlers.
                SelectionRegister selectionRegister = ShowValueSelectionRegisterDialog((sender as Control ?? mGridView.GridControlEx).FindForm(), mInputTableRowFieldName, businessObject);
                // A missing choices filter, a cancelled dialog or an empty selection leaves the
                // link unchanged.
                if (selectionRegister == null || selectionRegister.Cancelled || selectionRegister.SelectedRow == null)
                {
                    return;
                }

                var tableRow = selectionRegister.SelectedRow as CostItemAssemblyTableRow;
                ColumnInfo column = businessObject.Factory.GetColumnInfo(mInputTableRowFieldName);
                // HideEditor closes the lookup without posting its text, so the editor does not
                // write its key over the UID that is stored next.
                focusedView.HideEditor();
                mRegisterController.SetColumnValue(businessObject, column, tableRow.UID);
            }

            /// <summary>
            /// Shows the linked table row's key instead of the stored value, and shows no text when
            /// no row is linked. Left alignment is forced only when a key exists and its column is
            /// not known to be numeric. DefaultDraw paints with these settings, and Handled stops
            /// the grid from drawing the cell again.
            /// </summary>
            private void HandleGridInputsCustomDrawCell(object sender, RowCellCustomDrawEventArgs e)
            {
                if (e.Column == null || e.Column.FieldName != mInputValueFieldName)
                {
                    return;
                }

                var parent = sender as GridViewEx;
                if (!(parent?.GetRow(e.RowHandle) is ICostItemAssemblyInput bo) || bo.IsTableInput == false)
                {
                    return;
                }

                object keyCellValue = bo.GetTableRow()?.GetKeyCellValue();
                if (keyCellValue != null)
                {
                    if (true.Equals(bo.GetTableRow()?.GetTable()?.GetKeyColumn()?.IsNumericColumn) == false)
                    {
                        e.Appearance.TextOptions.HAlignment = HorzAlignment.Near;
                    }
                }

                e.DisplayText = keyCellValue != null ? keyCellValue.ToString() : null;
                e.DefaultDraw();
                e.Handled = true;
            }

            /// <summary>
            /// Returns null when the input gives no valid-choices filter for the field, and the
            /// caller treats that as cancellation. Otherwise it opens the table-row selection
            /// register for the input's job, restricted by that filter.
            /// </summary>
            private SelectionRegister ShowValueSelectionRegisterDialog(Form parent, string tableRowUidFieldName, BusinessObject inputBo)
            {
                var rowFilter = inputBo.GetValidChoicesFilter(inputBo.Factory.GetColumnInfo(tableRowUidFieldName));
                if (rowFilter == null)
                {
                    return null;
                }
                var tableRowFactory = CostItemAssemblyTableRowFactory.GetFactory();
                return DialogManager.Instance.ShowSelectionRegisterDialog(inputBo.JobAttachedTo, tableRowFactory, false, parent, rowFilter);
            }
        }
    }
}
