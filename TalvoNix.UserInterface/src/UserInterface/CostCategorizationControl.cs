using System.Windows.Forms;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer user control (cost categorization control): the controls the windows that hold it fill and read.
	/// </summary>
	public partial class CostCategorizationControl : UserControl {
		public CostCategorizationControl() {
			InitializeComponent();
		}
	}
}
