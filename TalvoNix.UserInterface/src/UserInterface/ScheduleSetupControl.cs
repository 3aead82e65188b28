using System.Windows.Forms;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer user control (schedule setup control): the controls the windows that hold it fill and read.
	/// </summary>
	public partial class ScheduleSetupControl : UserControl {
		public ScheduleSetupControl() {
			InitializeComponent();
		}
	}
}
