namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of BondRateNewTableDialog: the controls its code fills and reads.
	/// </summary>
	public partial class BondRateNewTableForm : HDBaseForm {
		public BondRateNewTableForm() {
			InitializeComponent();
		}
	}
}
