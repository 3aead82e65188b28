namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of BidWizardCostItemSelectionDialog: the controls its code fills and reads.
	/// </summary>
	public partial class BidWizardCostItemSelectionForm : BidWizardForm {
		public BidWizardCostItemSelectionForm() {
			InitializeComponent();
		}
	}
}
