namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of NewDependentCostItemDialog: the controls its code fills and reads.
	/// </summary>
	public partial class NewDependentCostItemForm : HDBaseForm {
		public NewDependentCostItemForm() {
			InitializeComponent();
		}
	}
}
