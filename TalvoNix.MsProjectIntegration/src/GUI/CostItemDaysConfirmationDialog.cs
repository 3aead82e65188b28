/*
 * Exposes the checked state of the inherited form's two radio buttons and its never-ask-again
 * checkbox as read-only booleans.
 */
using System.Windows.Forms;

namespace TalvoNix.MsProjectIntegration.GUI
{
	public class CostItemDaysConfirmationDialog : UserInterface.CostItemDaysConfirmationForm
	{
		public CostItemDaysConfirmationDialog()
		{
		}

		public bool UseEstimateDays { get { return rbUseEstimateDays.Checked; } }

		public bool UsePlugDays { get { return rbUsePlugDays.Checked; } }

		public bool NeverAskAgain { get { return chkNeverAskAgain.Checked; } }
	}
}
