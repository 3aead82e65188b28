namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of BidWizardCopyCostItemDialog: the controls its code fills and reads.
	/// </summary>
	public partial class BidWizardCopyCostItemForm : BidWizardForm {
		public BidWizardCopyCostItemForm() {
			InitializeComponent();
		}
	}
}
