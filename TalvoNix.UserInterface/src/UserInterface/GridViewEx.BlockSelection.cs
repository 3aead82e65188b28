using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DevExpress.Utils;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// A rectangle of cells of a view: columns by visible index (X), rows by row handle (Y), in
	/// the order the user dragged (so X1 may be greater than X2).
	/// </summary>
	public class GridBlock
	{
		public int X1 { get; set; }
		public int Y1 { get; set; }
		public int X2 { get; set; }
		public int Y2 { get; set; }

		public int MinX { get { return Math.Min(X1, X2); } }
		public int MaxX { get { return Math.Max(X1, X2); } }
		public int MinY { get { return Math.Min(Y1, Y2); } }
		public int MaxY { get { return Math.Max(Y1, Y2); } }

		public bool Contains(int x, int y)
		{
			return x >= MinX && x <= MaxX && y >= MinY && y <= MaxY;
		}
	}

	/// <summary>
	/// The block of cells selected in a view (block selection, as in a spreadsheet). With no
	/// block chosen the block is the focused cell.
	/// </summary>
	public class GridBlockSelector
	{
		private readonly GridViewEx mView;
		private GridBlock mBlock;

		internal GridBlockSelector(GridViewEx view)
		{
			mView = view;
		}

		/// <summary>Set while the user drags out a block.</summary>
		public bool IsSelecting { get; set; }

		/// <summary>Set when the style of the last row's cells comes from the block (it is being drawn).</summary>
		public bool IsLastRowCellStyleActive { get; set; }

		public GridBlock Block
		{
			get
			{
				if (mBlock != null)
					return mBlock;
				int x = mView.FocusedColumn != null ? mView.FocusedColumn.VisibleIndex : 0;
				return new GridBlock { X1 = x, X2 = x, Y1 = mView.FocusedRowHandle, Y2 = mView.FocusedRowHandle };
			}
		}

		public void SetBlock(int x1, int y1, int x2, int y2)
		{
			mBlock = new GridBlock { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2 };
		}

		public void Clear()
		{
			mBlock = null;
			IsSelecting = false;
		}

		/// <summary>The field names of the block's columns, left to right (one array per column).</summary>
		public List<string[]> GetColumns()
		{
			return mView.GetBlockColumns(Block.MinX, Block.MaxX);
		}

		/// <summary>The block's rows (data objects), top to bottom.</summary>
		public ArrayList GetRows()
		{
			return mView.GetBlockRows(Block.MinY, Block.MaxY);
		}
	}

	public partial class GridViewEx
	{
		/// <summary>The arguments of <see cref="GroupLevelStyleEx"/>: the appearance of a group level of a row.</summary>
		public class GroupLevelStyleExEventArgs : EventArgs
		{
			public GroupLevelStyleExEventArgs(int rowHandle, int subLevel, GridRowCellState state, AppearanceObject levelAppearance)
			{
				RowHandle = rowHandle;
				SubLevel = subLevel;
				State = state;
				LevelAppearance = levelAppearance;
			}

			public int RowHandle { get; }
			public int SubLevel { get; }
			public GridRowCellState State { get; }
			public AppearanceObject LevelAppearance { get; }
		}

		public delegate void GroupLevelStyleExEventHandler(object sender, GroupLevelStyleExEventArgs e);

		public event GroupLevelStyleExEventHandler GroupLevelStyleEx;

		private GridBlockSelector mBlockSelector;
		private GridBlock mHighlightBlock;

		public GridBlockSelector BlockSelector
		{
			get { return mBlockSelector ?? (mBlockSelector = new GridBlockSelector(this)); }
		}

		public bool IsBlockSelectEnabled
		{
			get { return GridControlEx != null && GridControlEx.IsBlockSelectEnabled; }
		}

		/// <summary>The cells marked as a drop target (drawn highlighted); null when none are.</summary>
		public GridBlock HighlightBlock
		{
			get { return mHighlightBlock; }
		}

		/// <summary>How many rows a detail view shows at most.</summary>
		public int DetailViewVisibleRowCount { get; set; }

		private TalvoNix.DataAccess.Filter mHiddenFilter;

		/// <summary>
		/// A filter the user does not see: given to the view's business object data source as
		/// its row filter, so the rows outside it are not listed; the raw filter stays the
		/// window's own (a register's SetRawFilter).
		/// </summary>
		public TalvoNix.DataAccess.Filter HiddenFilter
		{
			get { return mHiddenFilter; }
			set
			{
				mHiddenFilter = value;
				TalvoNix.DataAccess.IBusinessObjectDataSource dataSource = DataSource as TalvoNix.DataAccess.IBusinessObjectDataSource;
				if (dataSource != null && !TalvoNix.DataAccess.Filter.SameFilter(value, dataSource.RowFilter))
				{
					dataSource.RowFilter = value;
					RefreshData();
				}
			}
		}

		/// <summary>The invisible columns that keep rows in order (see EnableHiddenSortColumn).</summary>
		public ArrayList HiddenSortColumns
		{
			get { return new ArrayList(Columns.Cast<GridColumn>().Where(c => !c.Visible && c.Tag is string && c.SortOrder != DevExpress.Data.ColumnSortOrder.None).ToList()); }
		}

		/// <summary>The hidden sort columns of the master view this view is a detail of.</summary>
		public IEnumerable<GridColumn> HiddenSortParentColumns
		{
			get
			{
				GridControlEx grid = GridControlEx;
				return grid == null || grid.PrimaryView == this ? new List<GridColumn>() : grid.PrimaryView.HiddenSortColumns.Cast<GridColumn>();
			}
		}

		/// <summary>The rows (data objects) the view shows, top to bottom.</summary>
		public IEnumerable GetVisibleRows()
		{
			ArrayList rows = new ArrayList();
			for (int rowHandle = 0; rowHandle < RowCount; rowHandle++)
				rows.Add(GetRow(rowHandle));
			return rows;
		}

		public List<string[]> GetBlockColumns(int firstVisibleIndex, int lastVisibleIndex)
		{
			List<string[]> columns = new List<string[]>();
			List<GridColumn> visible = VisibleColumnsOrdered.ToList();
			for (int i = Math.Max(0, firstVisibleIndex); i <= lastVisibleIndex && i < visible.Count; i++)
				columns.Add(new[] { visible[i].FieldName });
			return columns;
		}

		public ArrayList GetBlockRows(int firstRowHandle, int lastRowHandle)
		{
			ArrayList rows = new ArrayList();
			for (int rowHandle = Math.Max(0, firstRowHandle); rowHandle <= lastRowHandle && rowHandle < RowCount; rowHandle++)
			{
				object row = GetRow(rowHandle);
				if (row != null)
					rows.Add(row);
			}
			return rows;
		}

		public void SetHighlightBlock(int firstVisibleIndex, int lastVisibleIndex, int firstRowHandle, int lastRowHandle)
		{
			mHighlightBlock = new GridBlock { X1 = firstVisibleIndex, X2 = lastVisibleIndex, Y1 = firstRowHandle, Y2 = lastRowHandle };
			LayoutChanged();
		}

		public void ClearHighlightBlock()
		{
			if (mHighlightBlock == null)
				return;
			mHighlightBlock = null;
			LayoutChanged();
		}

		public void HideColumn(string fieldName)
		{
			GridColumn column = Columns[fieldName];
			if (column != null)
				column.Visible = false;
		}

		public void ShowColumn(string fieldName)
		{
			GridColumn column = Columns[fieldName];
			if (column != null)
				column.Visible = true;
		}

		/// <summary>The field names of the visible columns, left to right.</summary>
		public string[] GetVisibleColumnNames()
		{
			return VisibleColumnsOrdered.Select(c => c.FieldName).ToArray();
		}

		/// <summary>Reads the rows again from the data source.</summary>
		public void DoRefreshRows()
		{
			RefreshData();
		}

		/// <summary>Focuses the row that shows the object; false when it is not shown.</summary>
		public bool FocusRowByKey(object row, bool makeVisible)
		{
			IList list = DataSource as IList;
			int index = list == null ? -1 : list.IndexOf(row);
			if (index < 0)
				return false;
			int rowHandle = GetRowHandle(index);
			if (rowHandle == DevExpress.XtraGrid.GridControl.InvalidRowHandle)
				return false;
			FocusedRowHandle = rowHandle;
			if (makeVisible)
				MakeRowVisible(rowHandle);
			return true;
		}

		/// <summary>Lets the handlers style the group level of a row.</summary>
		public void RaiseGroupLevelStyleEx(int rowHandle, int subLevel, GridRowCellState state, AppearanceObject levelAppearance)
		{
			GroupLevelStyleEx?.Invoke(this, new GroupLevelStyleExEventArgs(rowHandle, subLevel, state, levelAppearance));
		}
	}
}
