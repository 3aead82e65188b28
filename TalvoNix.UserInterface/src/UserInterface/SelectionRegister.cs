using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using TalvoNix.DataAccess;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Base of the register windows that can also be opened to pick rows: ActivateSelectionMode
	/// turns the register into a picker (one or several rows); closing it with OK, or a double
	/// click on a row, gives SelectedRows/SelectedRow, any other close leaves Cancelled set.
	/// Menus are not shown while picking.
	/// </summary>
	public class SelectionRegister : HDBaseForm
	{
		private GridViewEx mGridView;

		public SelectionRegister()
		{
			Cancelled = true;
		}

		public GridViewEx GridView
		{
			get { return mGridView; }
		}

		public void SetGridView(GridViewEx gridView)
		{
			if (mGridView != null)
				mGridView.DoubleClick -= HandleGridDoubleClick;
			mGridView = gridView;
			if (mGridView != null)
				mGridView.DoubleClick += HandleGridDoubleClick;
		}

		public bool IsSelectionModeActive { get; private set; }

		public bool Cancelled { get; protected set; }

		/// <summary>
		/// The filter the rows to pick from are limited to, as given to ActivateSelectionMode.
		/// </summary>
		public Filter SelectionFilter { get; private set; }

		public override bool CanShowMenu
		{
			get { return !IsSelectionModeActive; }
		}

		public virtual void ActivateSelectionMode(bool allowMultiSelect, Filter filter)
		{
			IsSelectionModeActive = true;
			SelectionFilter = filter;
			Cancelled = true;
			if (mGridView != null)
				mGridView.OptionsSelection.MultiSelect = allowMultiSelect;
		}

		/// <summary>
		/// The rows selected in the grid; empty without a grid.
		/// </summary>
		public virtual IEditableObject[] SelectedRows
		{
			get
			{
				if (mGridView == null)
					return new IEditableObject[0];
				IEditableObject[] rows = mGridView.GetSelectedRows().Select(handle => mGridView.GetRow(handle)).OfType<IEditableObject>().ToArray();
				if (IsSelectionModeActive && ShowSelectionModeInvalidChoices && SelectionFilter != null)
					rows = rows.Where(row => !(row is IColumnDataContainer) || SelectionFilter.Evaluate((IColumnDataContainer)row)).ToArray();
				return rows;
			}
		}

		/// <summary>
		/// Whether a register opened to pick rows also lists the rows outside the selection
		/// filter; they are shown but cannot be picked.
		/// </summary>
		protected virtual bool ShowSelectionModeInvalidChoices
		{
			get { return false; }
		}

		public virtual IEditableObject SelectedRow
		{
			get { return SelectedRows.FirstOrDefault(); }
		}

		private void HandleGridDoubleClick(object sender, System.EventArgs e)
		{
			if (IsSelectionModeActive && SelectedRows.Length > 0)
			{
				DialogResult = DialogResult.OK;
				if (!Modal)
					Close();
			}
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			if (IsSelectionModeActive)
				Cancelled = DialogResult != DialogResult.OK;
			base.OnFormClosing(e);
		}
	}
}
