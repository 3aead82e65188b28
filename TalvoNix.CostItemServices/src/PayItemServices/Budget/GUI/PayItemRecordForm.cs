namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of PayItemCandidateRecordDialog, PayItemRecordDialog: the controls its code fills and reads.
	/// </summary>
	public partial class PayItemRecordForm : HDBaseForm {
		public PayItemRecordForm() {
			InitializeComponent();
		}
	}
}
