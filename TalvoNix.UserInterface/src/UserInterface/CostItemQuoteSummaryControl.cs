using System.Windows.Forms;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer user control (cost item quote summary control): the controls the windows that hold it fill and read.
	/// </summary>
	public partial class CostItemQuoteSummaryControl : UserControl {
		public CostItemQuoteSummaryControl() {
			InitializeComponent();
		}
	}
}
