namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of CostItemIncludeDialog: the controls its code fills and reads.
	/// </summary>
	public partial class CostItemIncludeForm : HDBaseForm {
		public CostItemIncludeForm() {
			InitializeComponent();
		}
	}
}
