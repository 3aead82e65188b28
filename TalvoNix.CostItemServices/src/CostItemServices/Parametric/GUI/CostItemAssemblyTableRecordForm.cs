namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of CostItemAssemblyTableRecordDialog: the controls its code fills and reads.
	/// </summary>
	public partial class CostItemAssemblyTableRecordForm : HDBaseForm {
		public CostItemAssemblyTableRecordForm() {
			InitializeComponent();
		}
	}
}
