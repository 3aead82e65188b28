namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of BidWizardStartNextDialog: the controls its code fills and reads.
	/// </summary>
	public partial class BidWizardStartNextForm : BidWizardForm {
		public BidWizardStartNextForm() {
			InitializeComponent();
		}
	}
}
