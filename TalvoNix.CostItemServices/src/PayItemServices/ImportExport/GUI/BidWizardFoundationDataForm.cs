namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of BidWizardFoundationDataDialog: the controls its code fills and reads.
	/// </summary>
	public partial class BidWizardFoundationDataForm : BidWizardForm {
		public BidWizardFoundationDataForm() {
			InitializeComponent();
		}
	}
}
