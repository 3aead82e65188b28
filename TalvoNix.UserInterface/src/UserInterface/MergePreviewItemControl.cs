using System.Windows.Forms;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer user control (merge preview item control): the controls the windows that hold it fill and read.
	/// </summary>
	public partial class MergePreviewItemControl : UserControl {
		public MergePreviewItemControl() {
			InitializeComponent();
		}
	}
}
