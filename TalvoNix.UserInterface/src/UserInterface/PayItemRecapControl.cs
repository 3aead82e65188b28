using System.Windows.Forms;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer user control of the pay item recap: the tree the recap controller fills.
	/// </summary>
	public partial class PayItemRecapControl : UserControl {
		public PayItemRecapControl() {
			InitializeComponent();
		}

		public TreeListEx TreeList {
			get { return treeList; }
		}
	}
}
