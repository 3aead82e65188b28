namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of BenchmarkSettingsDialog: the controls its code fills and reads.
	/// </summary>
	public partial class BenchmarkSettingsForm : HDBaseForm, ICaptionController {
		public BenchmarkSettingsForm() {
			InitializeComponent();
		}

		public CaptionController CaptionController {
			get { return mCaptionController; }
		}
	}
}
