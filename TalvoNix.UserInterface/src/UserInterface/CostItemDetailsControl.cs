using System.Windows.Forms;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer user control (cost item details control): the controls the windows that hold it fill and read.
	/// </summary>
	public partial class CostItemDetailsControl : UserControl {
		public CostItemDetailsControl() {
			InitializeComponent();
		}
	}
}
