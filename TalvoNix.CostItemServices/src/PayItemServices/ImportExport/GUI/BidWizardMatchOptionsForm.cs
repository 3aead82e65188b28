namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of BidWizardMatchOptionsDialog: the controls its code fills and reads.
	/// </summary>
	public partial class BidWizardMatchOptionsForm : BidWizardForm {
		public BidWizardMatchOptionsForm() {
			InitializeComponent();
		}
	}
}
