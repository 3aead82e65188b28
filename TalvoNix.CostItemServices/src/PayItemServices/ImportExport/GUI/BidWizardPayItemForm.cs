namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of BidWizardPayItemDialog: the controls its code fills and reads.
	/// </summary>
	public partial class BidWizardPayItemForm : BidWizardForm {
		public BidWizardPayItemForm() {
			InitializeComponent();
		}
	}
}
