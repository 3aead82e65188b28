namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of NewChangeDialog: the controls its code fills and reads.
	/// </summary>
	public partial class NewChangeForm : HDBaseForm {
		public NewChangeForm() {
			InitializeComponent();
		}
	}
}
