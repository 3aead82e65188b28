using TalvoNix.JobServices.GUI;

namespace TalvoNix.CostItemServices.GUI
{
	/// <summary>
	/// The register of the job's account utilizations (the quantities and costs the cost items
	/// and employments put on each account): the standard register of their factory.
	/// </summary>
	public class AccountUtilizationRegisterDialog : StandardRegisterDialog
	{
		/// <summary>
		/// Reloads the rows, so utilizations added under a shown account appear.
		/// </summary>
		public void RefreshData()
		{
			mRegisterController.View.ResetItems();
		}
	}
}
