namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the Excel link window: push the linked values to Excel, pull them from Excel, or
	/// cancel.
	/// </summary>
	public partial class ExcelLinkForm : HDBaseForm {
		public ExcelLinkForm() {
			InitializeComponent();
		}
	}
}
