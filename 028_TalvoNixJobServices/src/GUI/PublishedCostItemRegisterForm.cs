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
	}
}
