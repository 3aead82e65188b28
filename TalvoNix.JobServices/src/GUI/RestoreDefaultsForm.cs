namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the restore defaults dialog: a checked list of what to restore, with OK and
	/// Cancel.
	/// </summary>
	public partial class RestoreDefaultsForm : HDBaseForm {
		public RestoreDefaultsForm() {
			InitializeComponent();
		}
	}
}
