using System.Windows.Forms;

namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer user control of the production grid of cost item windows: the grid (with its view), the explanation of the
	/// productivity factor asterisk and the layout row the helper adds its buttons to.
	/// </summary>
	public partial class ProductionControl : UserControl {
		public ProductionControl() {
			InitializeComponent();
		}
	}
}
