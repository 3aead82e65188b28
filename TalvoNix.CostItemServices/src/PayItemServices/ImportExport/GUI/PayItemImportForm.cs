namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of PayItemImportDialog: the controls its code fills and reads.
	/// </summary>
	public partial class PayItemImportForm : HDBaseForm {
		public PayItemImportForm() {
			InitializeComponent();
		}
	}
}
