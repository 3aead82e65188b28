namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of PBSDialog: the controls its code fills and reads.
	/// </summary>
	public partial class PBSForm : HDBaseForm, ICaptionController {
		public PBSForm() {
			InitializeComponent();
		}

		public CaptionController CaptionController {
			get { return mCaptionController; }
		}
	}
}
