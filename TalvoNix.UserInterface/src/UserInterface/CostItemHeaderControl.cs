using System.Windows.Forms;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer user control (cost item header control): the controls the windows that hold it fill and read.
	/// </summary>
	public partial class CostItemHeaderControl : UserControl {
		public CostItemHeaderControl() {
			InitializeComponent();
		}

		private bool mParentsVisible = true;

		/// <summary>
		/// Whether the rows of the parent and the top item are shown above the item's own row.
		/// </summary>
		public bool GetParentsVisible() {
			return mParentsVisible;
		}

		public void SetParentsVisible(bool visible) {
			mParentsVisible = visible;
			foreach (Control control in Controls) {
				if (control.Name.EndsWith("Parent") || control.Name.EndsWith("Top"))
					control.Visible = visible;
			}
		}
	}
}
