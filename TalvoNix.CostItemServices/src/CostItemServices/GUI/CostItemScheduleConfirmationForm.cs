namespace TalvoNix.UserInterface {
	/// <summary>
	/// Asks how the selected cost items are scheduled: each item on its own (level -1), or rolled
	/// up at a level of the cost breakdown (1 = the items directly under the job).
	/// </summary>
	public partial class CostItemScheduleConfirmationForm : HDBaseForm {
		public CostItemScheduleConfirmationForm() {
			InitializeComponent();
			rbScheduleAtLevel.CheckedChanged += delegate { numLevel.Enabled = rbScheduleAtLevel.Checked; };
		}

		public int ScheduleAtLevel {
			get { return rbScheduleAtLevel.Checked ? (int)numLevel.Value : -1; }
		}
	}
}
