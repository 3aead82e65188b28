namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of RollUpDialog: the controls its code fills and reads.
	/// </summary>
	public partial class RollUpForm : HDBaseForm {
		public RollUpForm() {
			InitializeComponent();
		}
	}
}
