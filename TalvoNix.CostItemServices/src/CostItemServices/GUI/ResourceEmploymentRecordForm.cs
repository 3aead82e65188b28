namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of ResourceEmploymentRecordDialog: the controls its code fills and reads.
	/// </summary>
	public partial class ResourceEmploymentRecordForm : HDBaseForm {
		public ResourceEmploymentRecordForm() {
			InitializeComponent();
		}
	}
}
