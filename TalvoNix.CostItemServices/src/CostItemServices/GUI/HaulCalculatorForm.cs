namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of HaulCalculatorDialog: the controls its code fills and reads.
	/// </summary>
	public partial class HaulCalculatorForm : HDBaseForm {
		public HaulCalculatorForm() {
			InitializeComponent();
		}
	}
}
