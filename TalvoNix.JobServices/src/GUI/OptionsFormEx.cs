namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the options dialog: the tree of option pages on the left, the page chosen on the
	/// right, Restore All Defaults, OK and Cancel.
	/// </summary>
	public partial class OptionsFormEx : HDBaseForm {
		public OptionsFormEx() {
			InitializeComponent();
		}
	}
}
