using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid.ViewInfo;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The arguments of <see cref="GridControlEx.GetCustomToolTip"/>: what the mouse is over; a
	/// handler that shows a tool tip sets IsHandled.
	/// </summary>
	public class GetCustomToolTipEventArgs : EventArgs
	{
		public GetCustomToolTipEventArgs(GridHitInfo hoverInfo)
		{
			HoverInfo = hoverInfo;
		}

		public GridHitInfo HoverInfo { get; }
		public bool IsHandled { get; set; }

		/// <summary>The tool tip to show; with OverwriteDefault it replaces the cell's own text.</summary>
		public string ToolTipText { get; set; }
		public bool OverwriteDefault { get; set; }
	}

	/// <summary>
	/// The master-detail relations of the grid's data source (set with the data source), as the
	/// job services read them to find the tables shown in the detail views; the shared editors
	/// of its columns; the cursors of row drag and drop; the view being block-selected; and the
	/// rows under points of the grid.
	/// </summary>
	public partial class GridControlEx
	{
		public delegate void GetCustomToolTipHandler(GridControlEx sender, GetCustomToolTipEventArgs e);

		public event GetCustomToolTipHandler GetCustomToolTip;
		public event EventHandler PrintOptionsExChanged;
		public event KeyEventHandler ProcessGridKey;

		private readonly List<IRelation> mDataSourceRelations = new List<IRelation>();
		private readonly Dictionary<string, RepositoryItem> mEditors = new Dictionary<string, RepositoryItem>();

		/// <summary>Whether the user may save and load views (layouts) of this grid.</summary>
		public bool AllowSavedViews { get; set; }

		/// <summary>The saved view of the grid.</summary>
		public GridSavedViewManager SavedViewManager { get; } = new GridSavedViewManager();

		/// <summary>Whether detail views take the primary view's column layout.</summary>
		public bool KeepDetailsInSync { get; set; }

		/// <summary>Whether the grid disposes the data view / table it shows when it is disposed.</summary>
		public bool OwnsDataView { get; set; }
		public bool OwnsDataTable { get; set; }

		/// <summary>The field names of the columns that stay editable on a new row although read-only otherwise.</summary>
		public string[] WriteWhenInsertColumns { get; set; }

		/// <summary>The view in which a block of cells is being selected; null when none is.</summary>
		public GridViewEx BlockSelectView
		{
			get { return Views.OfType<GridViewEx>().FirstOrDefault(v => v.BlockSelector.IsSelecting); }
		}

		/// <summary>What was under the mouse at the last right click.</summary>
		public GridHitInfo RightMouseHitInfo { get; private set; }

		/// <summary>Whether the grid is between BeginUpdate and EndUpdate.</summary>
		public bool IsUpdateInProgress
		{
			get { return MainView != null && MainView.IsLockUpdate; }
		}

		public Cursor MoveInsert { get { return Cursors.HSplit; } }
		public Cursor MoveSubordinate { get { return Cursors.PanEast; } }
		public Cursor CopyInsert { get { return Cursors.UpArrow; } }
		public Cursor CopySubordinate { get { return Cursors.PanSE; } }

		private T GetEditor<T>(string key, Action<T> setUp) where T : RepositoryItem, new()
		{
			RepositoryItem editor;
			if (!mEditors.TryGetValue(key, out editor))
			{
				T item = new T();
				setUp?.Invoke(item);
				RepositoryItems.Add(item);
				mEditors[key] = editor = item;
			}
			return (T)editor;
		}

		public RepositoryItemTextEdit AllCapsTextEditor
		{
			get { return GetEditor<RepositoryItemTextEdit>("AllCaps", e => e.CharacterCasing = CharacterCasing.Upper); }
		}

		public RepositoryItemMemoEdit MemoEditor
		{
			get { return GetEditor<RepositoryItemMemoEdit>("Memo", null); }
		}

		public RepositoryItemRichTextEdit RichTextEditor
		{
			get { return GetEditor<RepositoryItemRichTextEdit>("RichText", null); }
		}

		public RepositoryItemDateEdit DateTimeEditor
		{
			get { return GetEditor<RepositoryItemDateEdit>("DateTime", e => { e.DisplayFormat.FormatString = "g"; e.EditFormat.FormatString = "g"; e.EditMask = "g"; }); }
		}

		public RepositoryItemDateEdit DateOnlyEditor
		{
			get { return GetEditor<RepositoryItemDateEdit>("DateOnly", e => { e.DisplayFormat.FormatString = "d"; e.EditFormat.FormatString = "d"; e.EditMask = "d"; }); }
		}

		public RepositoryItemDateEdit TimeOnlyEditor
		{
			get { return GetEditor<RepositoryItemDateEdit>("TimeOnly", e => { e.DisplayFormat.FormatString = "t"; e.EditFormat.FormatString = "t"; e.EditMask = "t"; }); }
		}

		public RepositoryItemLookUpEditEx GetLookUpEdit()
		{
			RepositoryItemLookUpEditEx edit = new RepositoryItemLookUpEditEx();
			RepositoryItems.Add(edit);
			return edit;
		}

		public bool IsColumnReadOnlyWhenInsert(string fieldName)
		{
			return ReadOnlyWhenInsertColumns != null && ReadOnlyWhenInsertColumns.Contains(fieldName);
		}

		public bool IsColumnWriteWhenInsert(string fieldName)
		{
			return WriteWhenInsertColumns != null && WriteWhenInsertColumns.Contains(fieldName);
		}

		public void OnPrintOptionsExChanged()
		{
			PrintOptionsExChanged?.Invoke(this, EventArgs.Empty);
		}

		public void RefreshLayout()
		{
			foreach (GridViewEx view in Views.OfType<GridViewEx>())
				view.LayoutChanged();
		}

		/// <summary>Recomputes the views' rows (their summaries with them) and, when asked, their layout.</summary>
		public void Recalc(bool refreshLayout)
		{
			foreach (GridViewEx view in Views.OfType<GridViewEx>())
			{
				view.RefreshData();
				if (refreshLayout)
					view.LayoutChanged();
			}
		}

		public void ExpandAllDetails()
		{
			SetAllDetailsExpanded(true);
		}

		public void CollapseAllDetails()
		{
			SetAllDetailsExpanded(false);
		}

		private void SetAllDetailsExpanded(bool expanded)
		{
			GridViewEx view = PrimaryView;
			for (int rowHandle = 0; rowHandle < view.RowCount; rowHandle++)
				view.SetMasterRowExpanded(rowHandle, expanded);
		}

		/// <summary>The row (data object) at a point of the grid; null when no row is there.</summary>
		public object GetRowAt(Point point)
		{
			GridHitInfo hitInfo = PrimaryView.CalcHitInfo(point);
			return hitInfo.InRow ? PrimaryView.GetRow(hitInfo.RowHandle) : null;
		}

		/// <summary>Whether the point lies on the border between two rows (within 3 pixels).</summary>
		public bool IsOnRowEdge(Point point)
		{
			int above = PrimaryView.CalcHitInfo(new Point(point.X, point.Y - 3)).RowHandle;
			int below = PrimaryView.CalcHitInfo(new Point(point.X, point.Y + 3)).RowHandle;
			return above != below;
		}

		/// <summary>The handle of the row that shows the object in the view; invalid when it is not shown.</summary>
		public int GetRowHandleByKey(DevExpress.XtraGrid.Views.Grid.GridView view, object row)
		{
			IList list = view.DataSource as IList;
			int index = list == null ? -1 : list.IndexOf(row);
			// A DataView lists the views of its table's rows: a row is found through its view.
			if (index < 0 && list is System.Data.DataView dataView && row is System.Data.DataRow)
				index = dataView.Cast<System.Data.DataRowView>().ToList().FindIndex(x => x.Row == row);
			return index < 0 ? DevExpress.XtraGrid.GridControl.InvalidRowHandle : view.GetRowHandle(index);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
				RightMouseHitInfo = PrimaryView.CalcHitInfo(e.Location);
			base.OnMouseDown(e);
		}

		private readonly ToolTip mToolTip = new ToolTip();

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (GetCustomToolTip == null)
				return;
			GetCustomToolTipEventArgs args = new GetCustomToolTipEventArgs(PrimaryView.CalcHitInfo(e.Location));
			GetCustomToolTip(this, args);
			string text = args.IsHandled || args.OverwriteDefault ? args.ToolTipText : null;
			if (mToolTip.GetToolTip(this) != (text ?? string.Empty))
				mToolTip.SetToolTip(this, text);
		}

		/// <summary>The view at a point of the grid; null when the point is outside it.</summary>
		public new GridViewEx GetViewAt(Point point)
		{
			return base.GetViewAt(point) as GridViewEx;
		}

		/// <summary>The level of the view at a point: 0 primary, 1 detail, -1 none.</summary>
		public int GetDetailViewLevel(Point point)
		{
			GridViewEx view = GetViewAt(point);
			return view == null ? -1 : GetDetailViewLevel(view);
		}

		/// <summary>Adds a column at the end of the view, with an editor and read-only when asked.</summary>
		public GridColumn AddColumn(DevExpress.XtraGrid.Views.Grid.GridView view, string fieldName, string caption, RepositoryItem editor, bool readOnly)
		{
			return AddColumn(view, fieldName, caption, view.VisibleColumns.Count, editor, readOnly);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			ProcessGridKey?.Invoke(this, e);
			if (!e.Handled)
				base.OnKeyDown(e);
		}

		/// <summary>
		/// Shows the rows of a data source whose detail rows follow the given relations.
		/// </summary>
		public void SetDataSource(object dataSource, IRelation[] relations)
		{
			mDataSourceRelations.Clear();
			if (relations != null)
				mDataSourceRelations.AddRange(relations);
			SetDataSource(dataSource);
		}

		public int DataSourceRelationCount
		{
			get { return mDataSourceRelations.Count; }
		}

		public IRelation GetDataSourceRelation(int index)
		{
			return mDataSourceRelations[index];
		}
	}
}
