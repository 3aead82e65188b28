namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of CostItemSubtotalCalculatorDialog: the controls its code fills and reads.
	/// </summary>
	public partial class CostItemSubtotalCalculatorForm : HDBaseForm {
		public CostItemSubtotalCalculatorForm() {
			InitializeComponent();
		}
	}
}
