namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the default currency dialog: the base currency, a library currency or a new
	/// currency with its formats, and whether to remember the choice, with OK and Cancel.
	/// </summary>
	public partial class JobDefaultCurrencySelectionForm : HDBaseForm {
		public JobDefaultCurrencySelectionForm() {
			InitializeComponent();
		}

		/// <summary>
		/// Enables or disables the fields that define a new currency.
		/// </summary>
		protected void EnableNewCurrencyControls(bool enabled) {
			pnlNewCurrency.Enabled = enabled;
		}
	}
}
