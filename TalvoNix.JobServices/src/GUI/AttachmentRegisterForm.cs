namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the attachment register: the grid of attachments and a hidden panel with OK and
	/// Cancel.
	/// </summary>
	public partial class AttachmentRegisterForm : SelectionRegister {
		public AttachmentRegisterForm() {
			InitializeComponent();
			SetGridView(grid.PrimaryView);
		}
	}
}
