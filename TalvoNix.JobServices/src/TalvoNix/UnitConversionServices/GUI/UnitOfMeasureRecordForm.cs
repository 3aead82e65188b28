namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of the unit of measure record dialog: name, type, system, conversion factor to
	/// the base unit, alternate unit, agency and three user defined fields, with OK and Cancel.
	/// </summary>
	public partial class UnitOfMeasureRecordForm : HDBaseForm {
		public UnitOfMeasureRecordForm() {
			InitializeComponent();
		}
	}
}
