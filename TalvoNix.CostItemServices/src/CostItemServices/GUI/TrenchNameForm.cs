namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of TrenchNameDialog: the controls its code fills and reads.
	/// </summary>
	public partial class TrenchNameForm : HDBaseForm {
		public TrenchNameForm() {
			InitializeComponent();
		}
	}
}
