/*
 * Dialog form with a name box and OK and Cancel buttons, all built by InitializeComponent.
 */
using System.Windows.Forms;

namespace TalvoNix.UserInterface {
	public partial class ShiftRateNameForm : HDBaseForm {
		public ShiftRateNameForm() {
			InitializeComponent();
		}
	}
}
