using System.Windows.Forms;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer user control (dependent cost item header control): the controls the windows that hold it fill and read.
	/// </summary>
	public partial class DependentCostItemHeaderControl : UserControl {
		public DependentCostItemHeaderControl() {
			InitializeComponent();
		}

		/// <summary>
		/// Hides the pay item of the header (for items that take no pay item).
		/// </summary>
		public void HidePayItemPanel() {
			lblPayItemDescription.Visible = false;
			lblPayItemLineNumber.Visible = false;
			lblPayQuantity.Visible = false;
			lkupPayItem.Visible = false;
		}
	}
}
