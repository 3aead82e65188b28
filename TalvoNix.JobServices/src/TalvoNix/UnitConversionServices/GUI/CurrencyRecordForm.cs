namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the currency record dialog: name, code, rate and number formats of a currency,
	/// who changed it and when, with OK and Cancel.
	/// </summary>
	public partial class CurrencyRecordForm : HDBaseForm {
		public CurrencyRecordForm() {
			InitializeComponent();
		}
	}
}
