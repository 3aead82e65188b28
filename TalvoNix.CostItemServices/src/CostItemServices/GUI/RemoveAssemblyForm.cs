namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of RemoveAssemblyDialog: the controls its code fills and reads.
	/// </summary>
	public partial class RemoveAssemblyForm : HDBaseForm {
		public RemoveAssemblyForm() {
			InitializeComponent();
		}
	}
}
