namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of AddCutLogRecordDialog: the controls its code fills and reads.
	/// </summary>
	public partial class AddCutLogRecordForm : HDBaseForm {
		public AddCutLogRecordForm() {
			InitializeComponent();
		}
	}
}
