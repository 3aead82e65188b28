namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the job status record dialog: the status description and its type, with OK
	/// and Cancel; its caption is kept by a caption controller.
	/// </summary>
	public partial class JobStatusForm : HDBaseForm, ICaptionController {
		public JobStatusForm() {
			InitializeComponent();
		}

		public CaptionController CaptionController {
			get { return mCaptionController; }
		}
	}
}
