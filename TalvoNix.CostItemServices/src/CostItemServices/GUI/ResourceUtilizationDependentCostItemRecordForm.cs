namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of UtilizationDependentCostItemDialog: the controls its code fills and reads.
	/// </summary>
	public partial class ResourceUtilizationDependentCostItemRecordForm : HDBaseForm, ICaptionController {
		public ResourceUtilizationDependentCostItemRecordForm() {
			InitializeComponent();
		}

		public CaptionController CaptionController {
			get { return mCaptionController; }
		}
	}
}
