namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of WbsViewRegisterDialog: the controls its code fills and reads.
	/// </summary>
	public partial class WbsViewRegisterForm : SelectionRegister {
		public WbsViewRegisterForm() {
			InitializeComponent();
		}
	}
}
