namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of CostItemAssemblyRecordDialog: the controls its code fills and reads.
	/// </summary>
	public partial class CostItemAssemblyRecordForm : HDBaseForm {
		public CostItemAssemblyRecordForm() {
			InitializeComponent();
		}
	}
}
