namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the report options dialog: the print options (each check box named after the
	/// option it stores), the font, a preview grid, Defaults, OK and Cancel.
	/// </summary>
	public partial class ReportOptionsForm : HDBaseForm {
		public ReportOptionsForm() {
			InitializeComponent();
		}
	}
}
