namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of RemoveResourceDialog: the controls its code fills and reads.
	/// </summary>
	public partial class RemoveResourceForm : HDBaseForm {
		public RemoveResourceForm() {
			InitializeComponent();
		}
	}
}
