namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the new job dialog: code and description of the job, the analytics option, and
	/// the auto-archive path below the "show" link, with OK and Cancel.
	/// </summary>
	public partial class JobRecordForm : HDBaseForm {
		public JobRecordForm() {
			InitializeComponent();
		}
	}
}
