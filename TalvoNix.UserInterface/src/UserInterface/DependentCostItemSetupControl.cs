using System.Windows.Forms;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer user control (dependent cost item setup control): the controls the windows that hold it fill and read.
	/// </summary>
	public partial class DependentCostItemSetupControl : UserControl {
		public DependentCostItemSetupControl() {
			InitializeComponent();
		}
	}
}
