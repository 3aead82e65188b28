namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of BudgetAndContractChangesRecordDialog: the controls its code fills and reads.
	/// </summary>
	public partial class BudgetAndContractChangesRecordForm : HDBaseForm, ICaptionController {
		public BudgetAndContractChangesRecordForm() {
			InitializeComponent();
		}

		public CaptionController CaptionController {
			get { return mCaptionController; }
		}
	}
}
