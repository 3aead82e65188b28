namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the custom menu items dialog: the explanation given by the caller, the panel
	/// that holds the items' grid, Add, Edit, Remove and Help, with OK and Cancel.
	/// </summary>
	public partial class CustomMenuItemForm : HDBaseForm {
		public CustomMenuItemForm(string text) {
			InitializeComponent();
			lblExplanation.Text = text;
		}
	}
}
