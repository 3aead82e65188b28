/*
 * Lets the user maintain a table of custom menu entries, shown in a read-only grid sorted by
 * SortOrder; each row holds a UID, menu text, command line and sort order. Add and edit go through
 * CustomMenuItemDetailDialog, while remove, the Delete key and drag-and-drop change rows directly.
 * Changes go into the DataTable passed to the constructor, which callers read back through the
 * DataTable property. Removal and drag moves both finish by passing the table to
 * CustomMenuController.ReOrder. The Edit and Remove buttons are kept in step with the grid
 * selection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices.CustomMenuItems.GUI
{
    public class CustomMenuItemDialog : CustomMenuItemForm
	{
		private GridControlEx mGrid;
		private DataTable mTable;
        private GridCellStyleController mStyleController;

		public CustomMenuItemDialog(string text, DataTable table) : base(text)
		{
			mTable = table;
			// The grid must exist before any handler runs, since all of them use mGrid.
			AddGrid();

			btnAdd.Click += btnAdd_Click;
			btnEdit.Click += btnEdit_Click;
			btnRemove.Click += btnRemove_Click;
			btnHelp.Click += btnHelp_Click;
			// Sets the initial Edit/Remove enabled state; the handler ignores its arguments, so
			// nulls are fine.
			PrimaryView_SelectionChanged(null, null);
		}

		public DataTable DataTable
		{
			get { return mTable; }
		}

		private void btnHelp_Click(object sender, EventArgs e)
		{
			HelpManager.Show(HelpIdentifier.CustomMenuItemManagement, false);
		}

		private void btnAdd_Click(object sender, EventArgs e)
		{
			using (CustomMenuItemDetailDialog dlg = new CustomMenuItemDetailDialog())
			{
                dlg.Text = UIContent.CustomMenuItemDetailDialogTitleNew;
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    mGrid.BeginUpdate();
                    DataRow row = mTable.NewRow();
                    row["UID"] = Guid.NewGuid().ToString();
                    row["MenuText"] = dlg.MenuText;
                    row["CommandLine"] = dlg.CommandLine;
                    // Appends at the end: with 3 rows, the new item gets SortOrder 4.
                    row["SortOrder"] = (mTable.Rows.Count + 1);
                    mTable.Rows.Add(row);
                    // Accepting changes at once leaves the new row in the Unchanged state rather
                    // than Added.
                    mTable.AcceptChanges();
                    mGrid.EndUpdate();
                }
			}
		}

		private void btnEdit_Click(object sender, EventArgs e)
		{
			int[] selectedRows = mGrid.PrimaryView.GetSelectedRows();
			// Edit works only on exactly one selected row; with no selection or several selected
			// rows it does nothing.
			if (selectedRows != null && selectedRows.Length == 1)
			{
				DataRow row = mGrid.PrimaryView.GetDataRow(selectedRows[0]);

				using (CustomMenuItemDetailDialog dlg = new CustomMenuItemDetailDialog())
				{
                    dlg.Text = UIContent.CustomMenuItemDetailDialogTitleEdit;
                    dlg.MenuText = Convert.ToString(row["MenuText"]);
					dlg.CommandLine = Convert.ToString(row["CommandLine"]);

					if (dlg.ShowDialog() == DialogResult.OK)
					{
						mGrid.BeginUpdate();
                        // The row is edited in place and AcceptChanges is not called here, so the
                        // row keeps a Modified state.
                        row["MenuText"] = dlg.MenuText;
                        row["CommandLine"] = dlg.CommandLine;
						mGrid.EndUpdate();
					}
				}
			}
		}

        private void mGrid_DoubleClick(object sender, EventArgs e)
        {
            // MousePosition is in screen coordinates and must be converted before hit-testing.
            // Only double-clicks on a row open the editor; clicks on headers or empty space do
            // not.
            Point pt = mGrid.PointToClient(Control.MousePosition);
            GridView view = mGrid.GetViewAt(pt) as GridView;

            if (view != null)
            {
                GridHitInfo info = view.CalcHitInfo(pt);

                if (info.InRow)
                {
                    btnEdit_Click(sender, e);
                }
            }
        }
		
		private void btnRemove_Click(object sender, EventArgs e)
		{
			int[] selectedRows = mGrid.PrimaryView.GetSelectedRows();
			if (selectedRows != null && selectedRows.Length != 0)
			{
                mGrid.BeginUpdate();

                // Rows are gathered before any deletion because deleting a row changes which row a
                // handle refers to.
                List<DataRow> rows = new List<DataRow>();
                foreach (int handle in selectedRows)
                {
                    rows.Add(mGrid.PrimaryView.GetDataRow(handle));
                }
                foreach (DataRow row in rows)
                {
                    row.Delete();
                }
                // AcceptChanges removes the deleted rows from the table, so ReOrder sees only the
                // remaining ones.
                mTable.AcceptChanges();

                CustomMenuController.ReOrder(mTable);
                mGrid.EndUpdate();
			}
		}

        private void mGrid_ProcessGridKey(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                // The Delete key reuses the Remove logic, which ignores its arguments.
                btnRemove_Click(null, null);
            }
        }

		private void AddGrid()
		{
			mGrid = new GridControlEx();
			
			//Format grid.
			mGrid.PrimaryView.OptionsView.ShowGroupPanel = false;
			mGrid.PrimaryView.OptionsView.ColumnAutoWidth = true;
            mGrid.PrimaryView.OptionsView.NewItemRowPosition = NewItemRowPosition.None;
			mGrid.PrimaryView.OptionsCustomization.AllowFilter = false;
			mGrid.PrimaryView.OptionsCustomization.AllowGroup = false;
            mGrid.PrimaryView.OptionsCustomization.AllowSort = false;
            // User sorting, grouping and filtering are off and the view is read-only, so rows
            // change only through the buttons and drag-and-drop, and the displayed order follows
            // SortOrder alone.
            mGrid.PrimaryView.ReadOnly = true;

            mGrid.DoubleClick += mGrid_DoubleClick;
            mGrid.ProcessGridKey += mGrid_ProcessGridKey;

			// A visible index of -1 keeps the UID column hidden.
			AddColumn(mGrid.PrimaryView, "UID", "UID", 40, -1);
			AddColumn(mGrid.PrimaryView, "SortOrder", UIContent.CustomMenuItemDialogGridColumnMenuOrder, 70, 0);
			AddColumn(mGrid.PrimaryView, "MenuText", UIContent.CustomMenuItemDialogGridColumnMenuText, 80, 1);
			AddColumn(mGrid.PrimaryView, "CommandLine", UIContent.CustomMenuItemDialogGridColumnOpen, 250, 2);

            mGrid.AllowDrop = true;
            mGrid.PrimaryView.MouseDown += mGrid_MouseDown;
            mGrid.PrimaryView.MouseMove += mGrid_MouseMove;
            mGrid.DragOver += mGrid_DragOver;
            mGrid.DragDrop += mGrid_DragDrop;
            mGrid.GiveFeedback += Grid_GiveFeedback;

			mGrid.SetDataSource(mTable);

			mGrid.PrimaryView.SelectionChanged += PrimaryView_SelectionChanged;

            mGrid.Dock = DockStyle.Fill;

			panel1.Controls.Add(mGrid);

			mStyleController = new GridCellStyleController(mGrid);
		}
		
		private void PrimaryView_SelectionChanged(object sender, DevExpress.Data.SelectionChangedEventArgs e)
		{
			btnEdit.Enabled = mGrid.PrimaryView.SelectedRowsCount == 1;
			btnRemove.Enabled = mGrid.PrimaryView.SelectedRowsCount >= 1;
		}

		private GridColumn AddColumn(GridViewEx view, string fieldName, string caption, int width, int visibleIndex)
		{
			GridColumn column = view.Columns.AddField(fieldName);
			column.Name = "col" + fieldName;
			column.Caption = caption;
			column.VisibleIndex = column.AbsoluteIndex;
			column.Width = width;
			column.VisibleIndex = visibleIndex;

			// Hidden columns are also kept out of the customization form, so users cannot show
			// them.
			if (column.VisibleIndex < 0)
			{
				column.OptionsColumn.ShowInCustomizationForm = false;
			}

            if (fieldName == "SortOrder")
            {
                // The fixed ascending sort on SortOrder defines the displayed order that
                // drag-and-drop relies on.
                column.SortIndex = 0;
                column.SortOrder = DevExpress.Data.ColumnSortOrder.Ascending;
            }
			
			return column;
		}

        #region Drag-n-Drop Related Code

        /// <summary>
        /// Holds the row under the left button at mouse down; a non-null value means a drag may
        /// start once the pointer moves far enough.
        /// </summary>
        GridHitInfo downHitInfo = null;

        private void mGrid_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            GridView view = sender as GridView;

            downHitInfo = null;
            GridHitInfo hitInfo = view.CalcHitInfo(new Point(e.X, e.Y));

            // Holding any modifier key leaves downHitInfo null, so Ctrl- or Shift-clicks select
            // rows without starting a drag.
            if (ModifierKeys != Keys.None)
            {
                return;
            }
            else if (e.Button == MouseButtons.Left && hitInfo.InRow)
            {
                downHitInfo = hitInfo;
            }
        }

        private void mGrid_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            GridView view = sender as GridView;

            if (e.Button == MouseButtons.Left && downHitInfo != null)
            {
                // A drag starts once the pointer leaves a DragSize rectangle centred on the press
                // point. With a 4x4 size and a press at (100,50), the rectangle covers x 98–101
                // and y 48–51, so moving to (102,50) starts the drag.
                Size dragSize = SystemInformation.DragSize;
                Rectangle dragRect = new Rectangle(new Point(
                    downHitInfo.HitPoint.X - dragSize.Width / 2, downHitInfo.HitPoint.Y - dragSize.Height / 2), dragSize);

                if (!dragRect.Contains(new Point(e.X, e.Y)))
                {
                    // DoDragDrop returns only when the drop ends; the hit info passed here is the
                    // drag data that DragOver and DragDrop read back.
                    view.GridControl.DoDragDrop(downHitInfo, DragDropEffects.All);
                    downHitInfo = null;
                }
            }
        }

        private void mGrid_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
            GridHitInfo hitInfo = e.Data.GetData(typeof(GridHitInfo)) as GridHitInfo;

            if (hitInfo != null)
            {
                GridView view = mGrid.PrimaryView as GridView;

                Point pt = mGrid.PointToClient(new Point(e.X, e.Y));

                GridHitInfo hI = view.CalcHitInfo(pt);
                // A move is allowed only over a data row other than the dragged one; anywhere else
                // the effect stays None.
                if (hI.InRow && hI.RowHandle != hitInfo.RowHandle)
                {
                    e.Effect = DragDropEffects.Move;
                }
            }

            if (e.Effect == DragDropEffects.Move)
            {
                Cursor.Current = mGrid.MoveInsert;
            }
            else
            {
                Cursor.Current = Cursors.Default;
            }

        }

        private void Grid_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            // Turning off the default cursors keeps the Cursor.Current set in DragOver visible.
            e.UseDefaultCursors = false;
        }

        private void mGrid_DragDrop(object sender, DragEventArgs e)
        {
            GridViewEx view = this.mGrid.PrimaryView;

            GridHitInfo pointHit = e.Data.GetData(typeof(GridHitInfo)) as GridHitInfo;

            Point clientPt = mGrid.PointToClient(new Point(e.X, e.Y));

            GridHitInfo targetHit = view.CalcHitInfo(clientPt);

            int draggedRowHandle = pointHit.RowHandle;
            int targetRowHandle = targetHit.RowHandle;

            // Dropping a row onto itself, or onto the row directly above it (which it already
            // follows), changes nothing.
            if (draggedRowHandle == targetRowHandle || draggedRowHandle == targetRowHandle + 1)
            {
                return;
            }

            DataRow dataRow = mGrid.PrimaryView.GetDataRow(targetRowHandle);

            // Dropping where there is no data row leaves nothing to place the row after, so the
            // drop is ignored.
            if (dataRow == null)
            {
                return;
            }

            mGrid.BeginUpdate();

            try
            {
                // Gives the dragged row a value just above the target's. A target SortOrder of 2
                // gives the dragged row 2.001, which sorts between 2 and 3, right after the
                // target.
                double newSortOrder = Convert.ToDouble(dataRow["SortOrder"]) + 0.001;

                view.GetDataRow(draggedRowHandle)["SortOrder"] = newSortOrder;

                CustomMenuController.ReOrder(mTable);
            }
            catch (Exception ex)
            {
                // Failures are logged, and the finally block always ends the grid update.
                LogManager.Log(ex);
            }
            finally
            {
                mGrid.EndUpdate();
            }
        }

        #endregion
	}
}
