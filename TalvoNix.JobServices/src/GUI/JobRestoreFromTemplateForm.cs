namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the new-job-from-template dialog: code and description of the new job, the
	/// quote option and the analytics option, with OK and Cancel.
	/// </summary>
	public partial class JobRestoreFromTemplateForm : HDBaseForm, ICaptionController {
		public JobRestoreFromTemplateForm() {
			InitializeComponent();
		}

		public CaptionController CaptionController {
			get { return mCaptionController; }
		}
	}
}
