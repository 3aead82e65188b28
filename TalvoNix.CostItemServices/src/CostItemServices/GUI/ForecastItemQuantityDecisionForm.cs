namespace TalvoNix.UserInterface {
	/// <summary>
	/// Asks whether a change of a forecast item's quantity changes its total cost (the unit cost
	/// stays) or keeps it (the unit cost follows).
	/// </summary>
	public partial class ForecastItemQuantityDecisionForm : HDBaseForm {
		public ForecastItemQuantityDecisionForm() {
			InitializeComponent();
		}

		public bool ChangeTotal {
			get { return rbChangeTotal.Checked; }
		}
	}
}
