using System;
using System.Data;
using System.Windows.Forms;
using DevExpress.XtraGrid.Views.Grid;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// One cell of a grid (a column of a data row the grid shows), as a control a record dialog
	/// can bind to a property: its Text is the cell's value, CellValueChanged tells when the
	/// owner reports a change of the cell, and SetFocus moves the grid's focus to it.
	/// </summary>
	public class GridCellControl : Control
	{
		private readonly GridView mView;
		private readonly int mColumnIndex;
		private readonly DataRow mRow;

		public GridCellControl(GridView view, int columnIndex, DataRow row)
		{
			mView = view;
			mColumnIndex = columnIndex;
			mRow = row;
			Visible = false;
		}

		public event EventHandler CellValueChanged;

		public DataRow Row
		{
			get { return mRow; }
		}

		public int ColumnIndex
		{
			get { return mColumnIndex; }
		}

		public object Value
		{
			get { return mRow[mColumnIndex]; }
			set { mRow[mColumnIndex] = value ?? DBNull.Value; }
		}

		public override string Text
		{
			get { return Convert.ToString(mRow[mColumnIndex]); }
			set { Value = value; }
		}

		public void SetFocus()
		{
			int rowIndex = mRow.Table.Rows.IndexOf(mRow);
			mView.FocusedRowHandle = mView.GetRowHandle(rowIndex);
			if (mColumnIndex < mView.Columns.Count)
				mView.FocusedColumn = mView.Columns[mColumnIndex];
			mView.GridControl?.Focus();
		}

		/// <summary>
		/// Called by the owner of the grid when the value of this cell changed; raises
		/// CellValueChanged.
		/// </summary>
		public void HandleCellValueChanged()
		{
			CellValueChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
