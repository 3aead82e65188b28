namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of PayItemExportDialog: the controls its code fills and reads.
	/// </summary>
	public partial class PayItemExportForm : HDBaseForm {
		public PayItemExportForm() {
			InitializeComponent();
		}
	}
}
