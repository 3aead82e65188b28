namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of PeriodQuantityDialog: the controls its code fills and reads.
	/// </summary>
	public partial class PeriodQuantityForm : HDBaseForm {
		public PeriodQuantityForm() {
			InitializeComponent();
		}
	}
}
