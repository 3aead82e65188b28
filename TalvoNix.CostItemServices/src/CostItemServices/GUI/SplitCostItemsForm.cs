namespace TalvoNix.UserInterface {
	/// <summary>
	/// Asks into how many equal parts the selected cost item is split.
	/// </summary>
	public partial class SplitCostItemsForm : HDBaseForm {
		public SplitCostItemsForm() {
			InitializeComponent();
		}

		public int NumberOfParts {
			get { return (int)numNumberOfParts.Value; }
		}
	}
}
