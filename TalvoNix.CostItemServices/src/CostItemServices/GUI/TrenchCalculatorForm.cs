namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of TrenchCalculatorDialog: the controls its code fills and reads.
	/// </summary>
	public partial class TrenchCalculatorForm : HDBaseForm {
		public TrenchCalculatorForm() {
			InitializeComponent();
		}
	}
}
