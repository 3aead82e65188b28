namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of PriceCategoryDialog: the controls its code fills and reads.
	/// </summary>
	public partial class PriceCategoryForm : HDBaseForm {
		public PriceCategoryForm() {
			InitializeComponent();
		}
	}
}
