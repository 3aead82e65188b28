using TalvoNix.DataAccess;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the published cost items register: the published job to show, and a tab each
	/// for its cost items and its accounts, with OK and Cancel shown in selection mode.
	/// </summary>
	public partial class PublishedCostItemRegisterForm : SelectionRegister {
		public PublishedCostItemRegisterForm() {
			InitializeComponent();
			SetGridView(gridPublishedCostItems.PrimaryView);
		}

		/// <summary>
		/// Picking rows shows OK and Cancel and limits the rows to the filter given.
		/// </summary>
		public override void ActivateSelectionMode(bool allowMultiSelect, Filter filter) {
			base.ActivateSelectionMode(allowMultiSelect, filter);
			SetSelectionHiddenFilter();
			ShowButtons();
		}

		/// <summary>
		/// Hides the rows of the grid picked from that do not pass the selection filter.
		/// </summary>
		protected virtual void SetSelectionHiddenFilter() {
			if (GridView != null) {
				GridView.HiddenFilter = SelectionFilter;
			}
		}

		/// <summary>
		/// Shows the OK and Cancel buttons under the grid.
		/// </summary>
		public void ShowButtons() {
			pnlButtons.Visible = true;
		}

		/// <summary>
		/// Closes the register.
		/// </summary>
		public virtual void Shutdown() {
			Close();
		}
	}
}
