namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the snapshot dialog: the job, the snapshot comment, whether attachments are
	/// included and who may open the snapshot, with OK and Cancel.
	/// </summary>
	public partial class JobSnapshotForm : HDBaseForm, ICaptionController {
		public JobSnapshotForm() {
			InitializeComponent();
		}

		public CaptionController CaptionController {
			get { return mCaptionController; }
		}
	}
}
