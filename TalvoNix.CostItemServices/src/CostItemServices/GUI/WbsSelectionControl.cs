using System.Windows.Forms;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer user control of the WBS register: the choice of the WBS whose details are shown.
	/// </summary>
	public partial class WbsSelectionControl : UserControl {
		public WbsSelectionControl() {
			InitializeComponent();
		}
	}
}
