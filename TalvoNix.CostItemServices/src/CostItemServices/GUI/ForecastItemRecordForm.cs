namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of ForecastItemRecordDialog: the controls its code fills and reads.
	/// </summary>
	public partial class ForecastItemRecordForm : HDBaseForm {
		protected const string TabTitleDetail = "Detail";

		public ForecastItemRecordForm() {
			InitializeComponent();
		}
	}
}
