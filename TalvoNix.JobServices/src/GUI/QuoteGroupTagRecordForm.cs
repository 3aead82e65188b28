namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the quote group record dialog: description, award and review state, three user
	/// defined fields and the grid of the group's scope items, with OK and Cancel.
	/// </summary>
	public partial class QuoteGroupTagRecordForm : HDBaseForm {
		public QuoteGroupTagRecordForm() {
			InitializeComponent();
		}
	}
}
