namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of BondCostItemDialog: the controls its code fills and reads.
	/// </summary>
	public partial class BondCostItemRecordForm : HDBaseForm {
		public BondCostItemRecordForm() {
			InitializeComponent();
		}
	}
}
