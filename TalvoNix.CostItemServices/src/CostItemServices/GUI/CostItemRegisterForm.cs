namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of CostItemRegisterDialog: the controls its code fills and reads.
	/// </summary>
	public partial class CostItemRegisterForm : SelectionRegister {
		public CostItemRegisterForm() {
			InitializeComponent();
		}

		/// <summary>
		/// Gives the header of the cost item tree the height of the grid's header, so the rows
		/// of both line up.
		/// </summary>
		protected void AlignTreeColumnHeader() {
			treeCostItems.ColumnPanelRowHeight = gridCostItems.PrimaryView.ColumnPanelRowHeight;
		}
	}
}
