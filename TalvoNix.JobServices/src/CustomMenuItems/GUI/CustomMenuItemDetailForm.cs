namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the custom menu item dialog: the menu text and the command line it opens, with
	/// OK and Cancel.
	/// </summary>
	public partial class CustomMenuItemDetailForm : HDBaseForm {
		public CustomMenuItemDetailForm() {
			InitializeComponent();
		}
	}
}
