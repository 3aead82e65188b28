namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of AlternateRecordDialog: the controls its code fills and reads.
	/// </summary>
	public partial class AlternateRecordForm : HDBaseForm {
		public AlternateRecordForm() {
			InitializeComponent();
		}
	}
}
