namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of CostItemAssemblyEmploymentRecordDialog: the controls its code fills and reads.
	/// </summary>
	public partial class CostItemAssemblyEmploymentRecordForm : HDBaseForm {
		public CostItemAssemblyEmploymentRecordForm() {
			InitializeComponent();
		}
	}
}
