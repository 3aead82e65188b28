using System.Windows.Forms;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer user control (employment setup control): the controls the windows that hold it fill and read.
	/// </summary>
	public partial class EmploymentSetupControl : UserControl {
		public EmploymentSetupControl() {
			InitializeComponent();
		}
	}
}
