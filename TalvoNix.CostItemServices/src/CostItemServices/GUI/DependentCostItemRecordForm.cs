namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of DependentCostItemDialog: the controls its code fills and reads.
	/// </summary>
	public partial class DependentCostItemRecordForm : HDBaseForm, ICaptionController {
		public DependentCostItemRecordForm() {
			InitializeComponent();
		}

		public CaptionController CaptionController {
			get { return mCaptionController; }
		}
	}
}
