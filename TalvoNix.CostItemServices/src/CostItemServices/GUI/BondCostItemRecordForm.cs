namespace TalvoNix.UserInterface {
	/// <summary>
	/// Designer base of BondCostItemDialog: the controls its code fills and reads.
	/// </summary>
	public partial class BondCostItemRecordForm : HDBaseForm {
		public BondCostItemRecordForm() {
			InitializeComponent();
		}

		/// <summary>
		/// Puts the bond table panel (created by the dialog) on the window, under the header.
		/// </summary>
		protected void InitializeDockManager() {
			mBondTableControl.Name = "mBondTableControl";
			mBondTableControl.Dock = System.Windows.Forms.DockStyle.Bottom;
			Controls.Add(mBondTableControl);
		}
	}
}
