namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of MergeResultsDialog: the controls its code fills and reads.
	/// </summary>
	public partial class MergeResultsForm : HDBaseForm {
		public MergeResultsForm() {
			InitializeComponent();
		}
	}
}
