namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of AutoPriceCustomDialog: the controls its code fills and reads.
	/// </summary>
	public partial class AutoPriceCustomForm : HDBaseForm {
		public AutoPriceCustomForm() {
			InitializeComponent();
		}
	}
}
