namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the copy-between-jobs dialog: one tab per kind of object, with OK and Cancel.
	/// </summary>
	public partial class CopyObjectsForm : HDBaseForm, ICaptionController {
		public CopyObjectsForm() {
			InitializeComponent();
		}

		public CaptionController CaptionController {
			get { return mCaptionController; }
		}
	}
}
