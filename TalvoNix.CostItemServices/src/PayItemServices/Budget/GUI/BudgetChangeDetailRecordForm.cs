namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of BudgetChangeDetailRecordDialog: the controls its code fills and reads.
	/// </summary>
	public partial class BudgetChangeDetailRecordForm : HDBaseForm {
		public BudgetChangeDetailRecordForm() {
			InitializeComponent();
		}
	}
}
