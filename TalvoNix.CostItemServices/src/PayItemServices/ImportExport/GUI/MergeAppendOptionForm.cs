namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of MergeAppendOptionDialog: the controls its code fills and reads.
	/// </summary>
	public partial class MergeAppendOptionForm : HDBaseForm {
		public MergeAppendOptionForm() {
			InitializeComponent();
		}
	}
}
