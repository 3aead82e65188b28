using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.JobProgressServices.GUI
{
	/// <summary>
	/// The job tracking record of a progress item (of a cost item or of an account): the quantities done and
	/// left and the man hours spent, with OK and Cancel. Opened from the cost item and account utilization
	/// registers (OpenJobTrackingRecord).
	/// </summary>
	public partial class CostItemTrackingRecordDialog : HDBaseForm, IRecordDialog
	{
		private RecordDialogController mController;

		public CostItemTrackingRecordDialog()
		{
			InitializeComponent();
		}

		/// <summary>Binds the controls on the first call; later calls only swap the controller.</summary>
		public void Init(RecordDialogController controller)
		{
			if (mController == null)
			{
				controller.BindControlToProperty(txtQuantityComplete, nameof(ProgressItem.QuantityComplete));
				controller.BindControlToProperty(txtQuantityRemaining, nameof(ProgressItem.QuantityRemaining));
				controller.BindControlToProperty(txtManHoursComplete, nameof(ProgressItem.ManHoursComplete));
			}
			mController = controller;
		}
	}
}
