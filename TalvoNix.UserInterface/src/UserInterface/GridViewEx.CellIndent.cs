using System;
using DevExpress.XtraGrid.Columns;

namespace TalvoNix.UserInterface
{
	public partial class GridViewEx
	{
		public delegate void CellIndentEventHandler(GridViewEx sender, CellIndentEventArgs e);

		/// <summary>
		/// Asks by how many pixels the text of a data cell is moved right.
		/// </summary>
		public class CellIndentEventArgs : EventArgs
		{
			public CellIndentEventArgs(int rowHandle, string fieldName)
			{
				RowHandle = rowHandle;
				FieldName = fieldName;
			}

			public int RowHandle { get; }

			public string FieldName { get; }

			public int IndentPoints { get; set; }
		}

		/// <summary>
		/// Raised for each data cell drawn; the handler sets the indent of its text.
		/// </summary>
		public event CellIndentEventHandler CellIndent;

		protected override int GetCellIndent(int rowHandle, GridColumn column)
		{
			if (CellIndent == null)
				return 0;
			CellIndentEventArgs args = new CellIndentEventArgs(rowHandle, column.FieldName);
			CellIndent(this, args);
			return args.IndentPoints;
		}
	}
}
