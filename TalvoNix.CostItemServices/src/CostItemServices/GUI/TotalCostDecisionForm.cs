namespace TalvoNix.UserInterface {
	/// <summary>
	/// Asks what a change of a cost item's take-off quantity does: change the total cost (the unit
	/// cost stays) or keep it (the unit cost follows), and whether the subordinates keep their
	/// quantities. For a completion estimate (an item with no costs of its own over subordinates)
	/// only the subordinates question is asked. "Always" stops the question being asked again.
	/// </summary>
	public partial class TotalCostDecisionForm : HDBaseForm {
		public TotalCostDecisionForm(bool isEstimateCompletion) {
			InitializeComponent();
			rbChangeTotal.Visible = !isEstimateCompletion;
			rbKeepTotal.Visible = !isEstimateCompletion;
		}

		public bool ChangeTotal {
			get { return rbChangeTotal.Checked; }
		}

		public bool KeepSubordinates {
			get { return chkKeepSubordinates.Checked; }
		}

		public bool AlwaysChange {
			get { return chkAlwaysChange.Checked; }
		}
	}
}
