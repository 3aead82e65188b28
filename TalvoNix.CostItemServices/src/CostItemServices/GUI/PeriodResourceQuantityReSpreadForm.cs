namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of PeriodResourceQuantityReSpreadDialog: the controls its code fills and reads.
	/// </summary>
	public partial class PeriodResourceQuantityReSpreadForm : HDBaseForm {
		public PeriodResourceQuantityReSpreadForm() {
			InitializeComponent();
		}
	}
}
