using System;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace TalvoNix.UserInterface
{
	public partial class GridControlEx
	{
		private RepositoryItemButtonEdit mExpressionEditor;
		private Label mMultiSelectLabel;

		/// <summary>Raised when the last EndUpdate of an update has run.</summary>
		public event EventHandler EndUpdateCompleted;

		/// <summary>Whether the find panel of the grid is kept off.</summary>
		public bool DisableFindControl { get; set; }

		/// <summary>Whether the column menu offers fixing (freezing) columns.</summary>
		public bool AllowFixMenus { get; set; } = true;

		/// <summary>Whether the user may change the captions of the columns.</summary>
		public bool AllowChangeCaptions { get; set; } = true;

		/// <summary>
		/// The shared editor of formula cells: a text box with a button that opens the
		/// expression editor (the owner handles ButtonClick).
		/// </summary>
		public RepositoryItemButtonEdit ExpressionEditor
		{
			get
			{
				if (mExpressionEditor == null)
				{
					mExpressionEditor = new RepositoryItemButtonEdit();
					RepositoryItems.Add(mExpressionEditor);
				}
				return mExpressionEditor;
			}
		}

		protected override void OnEndUpdateCompleted()
		{
			base.OnEndUpdateCompleted();
			EndUpdateCompleted?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>Whether the saved view choice (and saving views) is offered for the grid.</summary>
		public void SetSavedViewManagerVisible(bool visible)
		{
			AllowSavedViews = visible;
		}

		/// <summary>Focuses and selects the row that shows the object in the view; false when the view does not show it.</summary>
		public bool SelectRowByKey(GridView view, object row)
		{
			int rowHandle = GetRowHandleByKey(view, row);
			if (!view.IsValidRowHandle(rowHandle))
				return false;
			view.ClearSelection();
			view.FocusedRowHandle = rowHandle;
			view.SelectRow(rowHandle);
			return true;
		}

		/// <summary>Focuses and selects the row of the primary view.</summary>
		public void SelectRow(int rowHandle)
		{
			if (!PrimaryView.IsValidRowHandle(rowHandle))
				return;
			PrimaryView.ClearSelection();
			PrimaryView.FocusedRowHandle = rowHandle;
			PrimaryView.SelectRow(rowHandle);
		}

		/// <summary>The objects of the rows selected in the primary view.</summary>
		public object[] GetSelectedRows()
		{
			return PrimaryView.GetSelectedRows().Select(rowHandle => PrimaryView.GetRow(rowHandle)).Where(row => row != null).ToArray();
		}

		/// <summary>
		/// Expands the row's details and those of the rows above it (in the parent views), so
		/// that the row is shown.
		/// </summary>
		public void ExpandRecursively(GridView view, int rowHandle)
		{
			BaseView current = view;
			int handle = rowHandle;
			while (current is GridView gridView)
			{
				gridView.SetMasterRowExpanded(handle, true);
				handle = gridView.SourceRowHandle;
				current = gridView.ParentView;
			}
		}

		/// <summary>
		/// With several records picked, the grid shows a note instead of its rows (it can show
		/// the rows of one record only).
		/// </summary>
		public void SetVisibleForMultiSelect(bool isMultiSelect, string objectName)
		{
			if (mMultiSelectLabel == null)
			{
				mMultiSelectLabel = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter, Visible = false };
				Controls.Add(mMultiSelectLabel);
			}
			mMultiSelectLabel.Text = isMultiSelect ? string.Format("{0}: shown for one record at a time.", objectName) : string.Empty;
			mMultiSelectLabel.Visible = isMultiSelect;
			if (isMultiSelect)
				mMultiSelectLabel.BringToFront();
		}
	}
}
