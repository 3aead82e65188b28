namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of AddCutLogRegisterDialog: the controls its code fills and reads.
	/// </summary>
	public partial class AddCutLogRegisterForm : SelectionRegister {
		public AddCutLogRegisterForm() {
			InitializeComponent();
		}
	}
}
