using System.Windows.Forms;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer user control (cost item allocation control): the controls the windows that hold it fill and read.
	/// </summary>
	public partial class CostItemAllocationControl : UserControl {
		public CostItemAllocationControl() {
			InitializeComponent();
		}
	}
}
