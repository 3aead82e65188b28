namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of BusinessTaxDialog: the controls its code fills and reads.
	/// </summary>
	public partial class BusinessTaxCostItemRecordForm : HDBaseForm {
		public BusinessTaxCostItemRecordForm() {
			InitializeComponent();
		}
	}
}
