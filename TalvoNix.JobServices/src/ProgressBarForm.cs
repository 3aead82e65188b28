namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the progress window: a message over the main task's bar and a sub-task's bar.
	/// </summary>
	public partial class ProgressBarForm : HDBaseForm {
		public ProgressBarForm() {
			InitializeComponent();
		}
	}
}
