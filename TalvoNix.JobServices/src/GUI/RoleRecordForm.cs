namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the role record dialog: the role name and description, with OK and Cancel.
	/// </summary>
	public partial class RoleRecordForm : HDBaseForm {
		public RoleRecordForm() {
			InitializeComponent();
		}
	}
}
