using System.Windows.Forms;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of BondTableControlPanel: the controls its code fills and reads.
	/// </summary>
	public partial class BondTableControl : UserControl {
		public BondTableControl() {
			InitializeComponent();
		}
	}
}
