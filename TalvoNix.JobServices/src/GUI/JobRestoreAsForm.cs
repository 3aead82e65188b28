namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the restore-as dialog: the new job code, what to copy, the analytics option and
	/// the auto-archive path below the "show" link, with OK and Cancel.
	/// </summary>
	public partial class JobRestoreAsForm : HDBaseForm, ICaptionController {
		public JobRestoreAsForm() {
			InitializeComponent();
		}

		public CaptionController CaptionController {
			get { return mCaptionController; }
		}
	}
}
