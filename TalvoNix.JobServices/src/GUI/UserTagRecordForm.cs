namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the user tag record dialog: code, description, register and field, with New,
	/// OK and Cancel.
	/// </summary>
	public partial class UserTagRecordForm : HDBaseForm {
		public UserTagRecordForm() {
			InitializeComponent();
		}
	}
}
