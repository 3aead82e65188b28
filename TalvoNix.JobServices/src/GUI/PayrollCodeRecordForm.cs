namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the payroll code record dialog: the description, with OK and Cancel.
	/// </summary>
	public partial class PayrollCodeRecordForm : HDBaseForm {
		public PayrollCodeRecordForm() {
			InitializeComponent();
		}
	}
}
