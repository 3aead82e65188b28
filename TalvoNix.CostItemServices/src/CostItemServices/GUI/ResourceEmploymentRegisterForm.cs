namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of ResourceEmploymentRegisterDialog: the controls its code fills and reads.
	/// </summary>
	public partial class ResourceEmploymentRegisterForm : SelectionRegister {
		public ResourceEmploymentRegisterForm() {
			InitializeComponent();
		}
	}
}
