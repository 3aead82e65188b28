using System.Drawing;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace TalvoNix.UserInterface
{
	public partial class GridControlEx
	{
		/// <summary>
		/// Focuses and selects the row of the given view of this grid.
		/// </summary>
		public void SelectRow(GridView view, int rowHandle)
		{
			if (view == null || !view.IsValidRowHandle(rowHandle))
				return;
			view.ClearSelection();
			view.FocusedRowHandle = rowHandle;
			view.SelectRow(rowHandle);
		}

		/// <summary>
		/// Greys the cells of the read-only columns of one view again.
		/// </summary>
		public void UpdateReadOnlyColumns(GridView view)
		{
			foreach (GridColumn column in view.Columns)
				column.AppearanceCell.BackColor = column.OptionsColumn.ReadOnly ? ReadOnlyColumnBackColor : Color.Empty;
		}
	}
}
