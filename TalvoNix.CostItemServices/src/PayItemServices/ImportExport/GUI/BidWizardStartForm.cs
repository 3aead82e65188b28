namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of BidWizardStartDialog: the controls its code fills and reads.
	/// </summary>
	public partial class BidWizardStartForm : BidWizardForm {
		public BidWizardStartForm() {
			InitializeComponent();
		}
	}
}
