using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;

using DevExpress.Data;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The grid view of a GridControlEx: knows its grid, keeps the columns listed in the grid's
	/// ReadOnlyWhenInsertColumns from being edited on a new row, can keep rows ordered by a hidden
	/// sort column, and raises CellValueChangedEx with the old value of a changed cell.
	/// </summary>
	public partial class GridViewEx : GridView
	{
		public class CellValueChangedExEventArgs : EventArgs
		{
			public CellValueChangedExEventArgs(int rowHandle, GridColumn column, object oldValue, object value)
			{
				RowHandle = rowHandle;
				Column = column;
				OldValue = oldValue;
				Value = value;
			}

			public int RowHandle { get; }
			public GridColumn Column { get; }
			public object OldValue { get; }
			public object Value { get; }
		}

		public delegate void CellValueChangedExEventHandler(GridViewEx sender, CellValueChangedExEventArgs e);

		public event CellValueChangedExEventHandler CellValueChangedEx;

		private object mEditingOldValue;
		private int mEditingRowHandle = DevExpress.XtraGrid.GridControl.InvalidRowHandle;
		private GridColumn mEditingColumn;

		public GridViewEx()
		{
			ShowingEditor += HandleShowingEditor;
			PopupMenuShowing += HandleColumnMenuShowing;
			CellValueChanging += HandleCellValueChanging;
			CellValueChanged += HandleCellValueChanged;
		}

		public GridControlEx GridControlEx
		{
			get { return GridControl as GridControlEx; }
		}

		/// <summary>
		/// When set, no cell of the view can be edited.
		/// </summary>
		public bool ReadOnly
		{
			get { return !OptionsBehavior.Editable; }
			set { OptionsBehavior.Editable = !value; }
		}

		/// <summary>
		/// Set when a detail view must take the primary view's options again before it is shown
		/// or printed.
		/// </summary>
		public bool NeedsDetailSync { get; set; }

		/// <summary>
		/// Keeps rows ordered by an invisible column holding the value of another column, so
		/// the order stays while the user sorts nothing else.
		/// </summary>
		public GridColumn EnableHiddenSortColumn(string hiddenColumnName, string sortColumnName)
		{
			return EnableHiddenSortColumn(hiddenColumnName, sortColumnName, ColumnSortOrder.Ascending, false);
		}

		public GridColumn EnableHiddenSortColumn(string hiddenColumnName, string sortColumnName, ColumnSortOrder sortOrder, bool isCaseSensitive)
		{
			GridColumn hidden = Columns[hiddenColumnName];
			if (hidden == null)
			{
				hidden = Columns.AddField(hiddenColumnName);
				hidden.UnboundType = UnboundColumnType.Object;
				hidden.Visible = false;
				hidden.OptionsColumn.ShowInCustomizationForm = false;
			}
			hidden.Tag = sortColumnName;
			CustomUnboundColumnData -= HandleHiddenSortColumnData;
			CustomUnboundColumnData += HandleHiddenSortColumnData;
			hidden.SortOrder = sortOrder;
			return hidden;
		}

		private void HandleHiddenSortColumnData(object sender, CustomColumnDataEventArgs e)
		{
			string sortColumnName = e.Column.Tag as string;
			if (e.IsGetData && sortColumnName != null && Columns[sortColumnName] != null)
				e.Value = GetListSourceRowCellValue(e.ListSourceRowIndex, sortColumnName);
		}

		/// <summary>
		/// Fits the header row to the tallest caption, wrapping at the column widths.
		/// </summary>
		public void RefreshColumnHeaderHeight()
		{
			if (GridControl == null)
				return;
			int height = 0;
			using (Graphics graphics = GridControl.CreateGraphics())
			{
				Font font = Appearance.HeaderPanel.Font ?? GridControl.Font;
				foreach (GridColumn column in VisibleColumnsOrdered)
				{
					SizeF size = graphics.MeasureString(column.GetCaption(), font, Math.Max(1, column.Width - 6));
					height = Math.Max(height, (int)Math.Ceiling(size.Height) + 6);
				}
			}
			ColumnPanelRowHeight = height;
			LayoutChanged();
		}

		private void HandleShowingEditor(object sender, CancelEventArgs e)
		{
			GridControlEx grid = GridControlEx;
			if (grid == null || grid.ReadOnlyWhenInsertColumns == null || FocusedColumn == null)
				return;
			if (IsNewItemRow(FocusedRowHandle) && grid.ReadOnlyWhenInsertColumns.Contains(FocusedColumn.FieldName))
				e.Cancel = true;
		}

		private void HandleCellValueChanging(object sender, CellValueChangedEventArgs e)
		{
			mEditingRowHandle = e.RowHandle;
			mEditingColumn = e.Column;
			mEditingOldValue = GetRowCellValue(e.RowHandle, e.Column);
		}

		private void HandleCellValueChanged(object sender, CellValueChangedEventArgs e)
		{
			object oldValue = e.RowHandle == mEditingRowHandle && e.Column == mEditingColumn ? mEditingOldValue : null;
			mEditingColumn = null;
			mEditingOldValue = null;
			CellValueChangedEx?.Invoke(this, new CellValueChangedExEventArgs(e.RowHandle, e.Column, oldValue, e.Value));
		}
	}
}
