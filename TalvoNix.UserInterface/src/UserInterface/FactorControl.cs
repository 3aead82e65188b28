using System.Windows.Forms;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer user control (factor control): the controls the windows that hold it fill and read.
	/// </summary>
	public partial class FactorControl : UserControl {
		public FactorControl() {
			InitializeComponent();
		}
	}
}
