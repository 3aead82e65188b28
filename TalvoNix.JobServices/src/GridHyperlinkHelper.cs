using System;
using System.Windows.Forms;

using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;

using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// For each grid view, show a hand cursor when the cursor hovers over a value 
	/// that is a valid hyperlink, and execute the hyperlink when a user clicks 
	/// on a hyperlinking-capable cell.
	/// </summary>
	public class GridHyperlinkHelper : IDisposable
	{
		private GridControlEx mGrid;
		private BusinessObjectFactory[] mFactories;

		/// <summary> Constructor. </summary>
		/// <param name="grid">The grid</param>
		/// <param name="factories">Factories filling the levels of the grid</param>
		public GridHyperlinkHelper(GridControlEx grid, params BusinessObjectFactory[] factories)
		{
			mGrid = grid;
			mFactories = factories;
			mGrid.ViewRegistered += new DevExpress.XtraGrid.ViewOperationEventHandler(HandleGridViewRegistered);
			mGrid.ViewRemoved += new DevExpress.XtraGrid.ViewOperationEventHandler(HandleGridViewRemoved);
			mGrid.GetCustomToolTip += new GridControlEx.GetCustomToolTipHandler(HandleGetCustomToolTip);
			// Only the primary view gets handlers here; detail views get theirs as they are
			// registered.
			AddViewHandlers(mGrid.PrimaryView);
		}
		
		public void Dispose()
		{
			if (mGrid == null)
			{
				return;
			}

			// Grid events subscribed in the constructor and handlers of all registered views are
			// detached here.
			mGrid.ViewRegistered -= new DevExpress.XtraGrid.ViewOperationEventHandler(HandleGridViewRegistered);
			mGrid.ViewRemoved -= new DevExpress.XtraGrid.ViewOperationEventHandler(HandleGridViewRemoved);
			mGrid.GetCustomToolTip -= new GridControlEx.GetCustomToolTipHandler(HandleGetCustomToolTip);
			foreach (DevExpress.XtraGrid.Views.Base.BaseView registeredView in mGrid.Views)
			{
				if (registeredView.IsDetailView)
				{
					RemoveViewHandlers((GridViewEx)registeredView);
				}
			}
			RemoveViewHandlers(mGrid.PrimaryView);
			mGrid = null;
		}

		private void HandleGridViewRegistered(object sender, DevExpress.XtraGrid.ViewOperationEventArgs e)
		{
			if (e.View.IsDetailView)
			{
				AddViewHandlers((GridViewEx)e.View);
			}
		}

		private void HandleGridViewRemoved(object sender, DevExpress.XtraGrid.ViewOperationEventArgs e)
		{
			if (e.View.IsDetailView)
			{
				RemoveViewHandlers((GridViewEx)e.View);
			}
		}

		private void AddViewHandlers(GridViewEx view)
		{
			view.MouseDown += new MouseEventHandler(HandleViewMouseDown);
		}

		private void RemoveViewHandlers(GridViewEx view)
		{
			view.MouseDown -= new MouseEventHandler(HandleViewMouseDown);
		}
		
		private void HandleViewMouseDown(object sender, MouseEventArgs e)
		{
			DXMouseEventArgs ex = e as DXMouseEventArgs;
			// Only a plain left click follows a link; holding Alt lets the user click into the
			// cell without opening it.
			if (ex == null || e.Button != MouseButtons.Left || Control.ModifierKeys == Keys.Alt)
			{
				return;
			}

			GridViewEx view = (GridViewEx)sender;
			//Don't support hyperlinking when block selecting
			if (view.GridControlEx.IsBlockSelectEnabled)
			{
				return;
			}
			// The hit test uses the current mouse position converted to grid coordinates, not the
			// event's coordinates.
			DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo info = view.CalcHitInfo(view.GridControl.PointToClient(Control.MousePosition));
			if (!info.InRowCell)
			{
				return;
			}

			//when a footer is clicked, we will be taken to the parent
			//so if the user wants to hyperlink the child, he will be taken to the parent again
			// As of June 21, 2005, we agreed that this should not be a problem.
			if (info.HitTest == DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitTest.Footer)
			{
				return;
			}

			if (info.Column == null && view.FocusedColumn == null)
			{
				return;
			}

			// Falls back to the focused column when the click hit no column.
			string fieldName = info.Column == null ? view.FocusedColumn.FieldName : info.Column.FieldName;			
			int level = mGrid.GetDetailViewLevel(view); 
			// Factories are indexed one above the detail level, so the level is shifted by one
			// before lookup; a level past the array end means no hyperlink.
			level++;

			ColumnInfo ci = level < mFactories.Length ? mFactories[level].GetColumnInfo(fieldName) : null;
			if(ci == null || !ci.IsHyperlinkingAllowed)
			{
				return;
			}
		
			object cellValueObj = view.GetRowCellValue(info.RowHandle, info.Column);
			string cellValue = cellValueObj == null ? null : cellValueObj.ToString();
			
			if (ci.IsCustomHyperlink)
			{
				bool isValidHyperlink = ci.mChildFactory.IsValidCustomHyperlink(ci, cellValue);
				if (isValidHyperlink)
				{
					// The owning form comes from the business object view when there is one, else
					// from the grid's own form.
					Form parentForm = null;
					if (view.DataSource is BusinessObjectView)
					{
						parentForm = ((BusinessObjectView)view.DataSource).ParentForm;
					}

					if (parentForm == null)
					{
						parentForm = mGrid.FindForm();
					}
					
					BusinessObject bo = view.GetRow(info.RowHandle) as BusinessObject;
					ci.mChildFactory.ExecuteCustomHyperlink(parentForm, bo, ci, cellValue);
					// Marking the click handled stops the grid from also treating it as a normal
					// cell click.
					ex.Handled = true;
				}
			}
			else
			{
				// A URL is tried before an e-mail address; the boolean tells the executor which
				// kind it is.
				if (Utility.IsValidUrl(cellValue))
				{
					Utility.ExecuteHyperlink(cellValue, false);
				}
				else
				{
					if (Utility.IsValidEmail(cellValue))
					{
						Utility.ExecuteHyperlink(cellValue, true);
					}
				}
			}
		}

		/// <summary> Handle custom tooltip request on gridControl. </summary>
		private void HandleGetCustomToolTip(GridControlEx sender, GetCustomToolTipEventArgs e)
		{
			if (e.IsHandled)
			{
				return;
			}

			bool handled = false;
			try
			{
				DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitInfo info = e.HoverInfo;
				if (info.Column != null)
				{
					GridViewEx view = (GridViewEx)info.Column.View;
					if (info.Column == null)
					{
						return;
					}
					if (info.HitTest == DevExpress.XtraGrid.Views.Grid.ViewInfo.GridHitTest.Footer)
					{
						return;
					}
	
					int level = mGrid.GetDetailViewLevel(view); 
					level++;
	
					ColumnInfo ci = level < mFactories.Length ? mFactories[level].GetColumnInfo(info.Column.FieldName) : null;
					if(ci == null || !ci.IsHyperlinkingAllowed)
					{
						return;
					}
					if (!(view.GetRow(info.RowHandle) is BusinessObject))
					{
						return;
					}
					
					object cellValueObj = view.GetRowCellValue(info.RowHandle, info.Column);
					string cellValue = cellValueObj == null ? null : cellValueObj.ToString();

					handled = ci.mChildFactory.IsValidHyperlink(ci, cellValue);
					if (handled)
					{
						e.IsHandled = true;
					}
				}
			}
			finally
			{
				// The cursor is only switched between Default and Hand, so a wait or other cursor
				// set elsewhere is left alone; this runs even on early return.
				if (Cursor.Current == Cursors.Default || Cursor.Current == Cursors.Hand)
				{
					// Show the hand cursor iff the value under the cursor is a valid hyperlink.
					sender.Cursor = handled ? Cursors.Hand : Cursors.Default;
				}
			}
		}
		void HandleViewShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}
	}
}
