using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Data;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.Utils;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace TalvoNix.UserInterface
{
	public partial class GridViewEx
	{
		/// <summary>
		/// A custom summary step (start, one call per row, finalize) with the row's object and the
		/// summary's column; the handler sets TotalValue.
		/// </summary>
		public class CustomSummaryValueEventArgs : CustomSummaryEventArgs
		{
			public CustomSummaryValueEventArgs(CustomSummaryEventArgs e, GridColumn column)
				: base(e.RowHandle, e.FieldValue, e.SummaryProcess, e.Item, e.GroupLevel)
			{
				TotalValue = e.TotalValue;
				TotalValueReady = e.TotalValueReady;
				GroupRowHandle = e.GroupRowHandle;
				Row = e.Row;
				Column = column;
			}

			/// <summary>The object of the row being summed (a DataRowView for a table).</summary>
			public object DataObject { get { return Row; } }

			public GridColumn Column { get; }
		}

		public delegate void CustomSummaryValueEventHandler(GridViewEx sender, CustomSummaryValueEventArgs e);

		/// <summary>
		/// A cell that has been drawn: its cell info and the graphics to draw more on it.
		/// </summary>
		public class PostDrawRowCellEventArgs : EventArgs
		{
			public PostDrawRowCellEventArgs(GridCellInfo cellInfo, GraphicsCache drawArgs)
			{
				CellInfo = cellInfo;
				DrawArgs = drawArgs;
			}

			public GridCellInfo CellInfo { get; }
			public GraphicsCache DrawArgs { get; }
		}

		public delegate void PostDrawRowCellEventHandler(GridViewEx sender, PostDrawRowCellEventArgs e);

		private CustomSummaryValueEventHandler mCustomSummaryValue;
		private PostDrawRowCellEventHandler mPostDrawRowCell;

		/// <summary>Raised for each step of the view's custom summaries.</summary>
		public event CustomSummaryValueEventHandler CustomSummaryValue
		{
			add
			{
				if (mCustomSummaryValue == null)
					CustomSummaryCalculate += HandleCustomSummaryCalculate;
				mCustomSummaryValue += value;
			}
			remove
			{
				mCustomSummaryValue -= value;
				if (mCustomSummaryValue == null)
					CustomSummaryCalculate -= HandleCustomSummaryCalculate;
			}
		}

		/// <summary>Raised after a data cell is drawn, to draw over it.</summary>
		public event PostDrawRowCellEventHandler PostDrawRowCell
		{
			add { mPostDrawRowCell += value; }
			remove { mPostDrawRowCell -= value; }
		}

		private void HandleCustomSummaryCalculate(object sender, CustomSummaryEventArgs e)
		{
			GridSummaryItem item = e.Item as GridSummaryItem;
			GridColumn column = item != null ? Columns.ColumnByFieldName(item.FieldName) : null;
			CustomSummaryValueEventArgs args = new CustomSummaryValueEventArgs(e, column);
			mCustomSummaryValue?.Invoke(this, args);
			e.TotalValue = args.TotalValue;
			e.TotalValueReady = args.TotalValueReady;
		}

		private DXPopupMenu mOpenColumnMenu;

		/// <summary>
		/// The object that works out the view's custom summaries (set by the calculator when it
		/// takes the view on).
		/// </summary>
		public object CustomSummaryCalculator { get; set; }

		/// <summary>Set while the filter menu of a column header is open.</summary>
		public bool IsFilterPopupVisible
		{
			get { return mOpenColumnMenu != null; }
		}

		/// <summary>
		/// The editor of the find panel while it has the focus; this grid shows no find panel,
		/// so there is none.
		/// </summary>
		public MRUEdit GetActiveFindMRUEdit()
		{
			return null;
		}

		private void HandleColumnMenuShowing(object sender, PopupMenuShowingEventArgs e)
		{
			if (e.MenuType != GridMenuType.Column || e.Menu == null)
				return;
			DXPopupMenu menu = e.Menu;
			mOpenColumnMenu = menu;
			menu.CloseUp += delegate { if (mOpenColumnMenu == menu) mOpenColumnMenu = null; };
		}

		protected override bool HasCellPostDraw
		{
			get { return mPostDrawRowCell != null; }
		}

		protected override void OnCellPostDraw(GraphicsCache cache, GridCellInfo cell)
		{
			mPostDrawRowCell?.Invoke(this, new PostDrawRowCellEventArgs(cell, cache));
		}
	}
}
