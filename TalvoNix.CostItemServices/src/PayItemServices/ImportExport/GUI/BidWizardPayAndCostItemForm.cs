namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of BidWizardPayAndCostItemDialog: the controls its code fills and reads.
	/// </summary>
	public partial class BidWizardPayAndCostItemForm : BidWizardForm {
		public BidWizardPayAndCostItemForm() {
			InitializeComponent();
		}
	}
}
