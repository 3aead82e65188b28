using System.Windows.Forms;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer user control (proposal recap control): the controls the windows that hold it fill and read.
	/// </summary>
	public partial class ProposalRecapControl : UserControl {
		public ProposalRecapControl() {
			InitializeComponent();
		}

		/// <summary>
		/// Shows or hides the button that refreshes the recap.
		/// </summary>
		public void SetRefreshVisible(bool visible) {
			btnRefresh.Visible = visible;
		}
	}
}
