namespace TalvoNix.UserInterface {
	/// <summary>
	/// Asks how allocations end when job tracking is activated on a job with allocated cost
	/// items: break the allocation links or unallocate.
	/// </summary>
	public partial class AllocationActivateJobTrackingPromptForm : HDBaseForm {
		public AllocationActivateJobTrackingPromptForm() {
			InitializeComponent();
		}

		public bool IsBreakAllocationLinkSelected {
			get { return rbBreakAllocationLink.Checked; }
		}
	}
}
