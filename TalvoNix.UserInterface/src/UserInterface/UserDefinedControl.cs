using System.Windows.Forms;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer user control (user defined control): the controls the windows that hold it fill and read.
	/// </summary>
	public partial class UserDefinedControl : UserControl {
		public UserDefinedControl() {
			InitializeComponent();
		}
	}
}
