namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of PayItemDialog: the controls its code fills and reads.
	/// </summary>
	public partial class PayItemForm : SelectionRegister {
		public PayItemForm() {
			InitializeComponent();
		}
	}
}
