namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the description record dialogs: one description box, with New, OK and Cancel.
	/// </summary>
	public partial class BareDescriptionRecordForm : HDBaseForm {
		public BareDescriptionRecordForm() {
			InitializeComponent();
		}
	}
}
