using System.Windows.Forms;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer user control (cost item setup control): the controls the windows that hold it fill and read.
	/// </summary>
	public partial class CostItemSetupControl : UserControl {
		public CostItemSetupControl() {
			InitializeComponent();
		}
	}
}
