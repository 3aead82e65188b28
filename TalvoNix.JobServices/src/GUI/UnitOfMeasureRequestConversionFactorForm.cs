namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the conversion factor prompt: the explanation, the factor from the old unit to the
	/// new one, and "do not ask again", with OK and Cancel.
	/// </summary>
	public partial class UnitOfMeasureRequestConversionFactorForm : HDBaseForm {
		public UnitOfMeasureRequestConversionFactorForm() {
			InitializeComponent();
		}
	}
}
