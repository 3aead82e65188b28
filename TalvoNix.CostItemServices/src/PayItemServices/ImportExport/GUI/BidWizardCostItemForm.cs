namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of BidWizardCostItemDialog: the controls its code fills and reads.
	/// </summary>
	public partial class BidWizardCostItemForm : BidWizardForm {
		public BidWizardCostItemForm() {
			InitializeComponent();
		}
	}
}
