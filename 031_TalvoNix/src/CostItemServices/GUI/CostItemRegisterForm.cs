namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of CostItemRegisterDialog: the controls its code fills and reads.
	/// </summary>
	public partial class CostItemRegisterForm : SelectionRegister {
		public CostItemRegisterForm() {
			InitializeComponent();
		}
	}
}
