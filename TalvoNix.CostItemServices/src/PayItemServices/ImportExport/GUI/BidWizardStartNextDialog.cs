/*
 * Runs the second bid wizard page, where the user chooses to copy pay items, copy cost items or
 * add cost items. The choices it offers depend on the job kind and destination job stored by the
 * first page. The constructor hides or disables options that do not apply and maps the stored
 * WizardSubType to a radio button. It falls back to cost items when the stored choice is
 * unavailable. StoreEntries writes the selection back.
 */
using System.Windows.Forms;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using UIContent = TalvoNix.UserInterface.UIContent;

namespace TalvoNix.PayItemServices.ImportExport.GUI
{
	public class BidWizardStartNextDialog : BidWizardStartNextForm
	{
		#region Construction

		public BidWizardStartNextDialog()
		{
			// Add Cost Items appears only for existing jobs that are not maintaining CBS
			// structure.
			bool canAddCostItems = (BidWizard.Instance.Options.WizardType == BidWizard.WizardType.ExistingJob) && !Job.GetIsMaintainingCBSStructure(BidWizard.Instance.Options.DestinationJobCode);
			optAddCostItems.Visible = canAddCostItems;
			lblAddCostItems1.Visible = canAddCostItems;

			// Pay item selection is allowed for new jobs. For existing jobs it is allowed only
			// when the code is not "HDLibrary" (compared case-insensitively) and no original
			// budget is established.
			bool noBidItems = (BidWizard.Instance.Options.WizardType == BidWizard.WizardType.NewJob) ||
				(BidWizard.Instance.Options.WizardType == BidWizard.WizardType.ExistingJob &&
					string.Compare("HDLibrary", BidWizard.Instance.Options.DestinationJobCode, true) != 0 &&
					!Job.GetIsOriginalBudgetEstablished(BidWizard.Instance.Options.DestinationJobCode));
			optSelectPayItems.Enabled = noBidItems;

			// Example: a stored CopyPayItems for an existing job with an established budget
			// selects the cost items option instead.
			switch (BidWizard.Instance.Options.WizardSubType)
			{
				case BidWizard.WizardSubType.CopyPayItems:
					if (noBidItems)
					{
						optSelectPayItems.Checked = true;
					}
					else
					{
						optSelectCostItems.Checked = true;
					}
					break;
				case BidWizard.WizardSubType.CopyCostItems:
					optSelectCostItems.Checked = true;
					break;
				case BidWizard.WizardSubType.AddCostItems:
					if (canAddCostItems)
					{
						optAddCostItems.Checked = true;
					}
					else
					{
						optSelectCostItems.Checked = true;
					}
					break;
				default:
					if (noBidItems)
					{
						optSelectPayItems.Checked = true;
					}
					else
					{
						optSelectCostItems.Checked = true;
					}
					break;
			}
		}

		#endregion

		public override void StoreEntries()
		{
			if (optSelectPayItems.Checked)
			{
				BidWizard.Instance.Options.WizardSubType = BidWizard.WizardSubType.CopyPayItems;
			}
			else if (optSelectCostItems.Checked)
			{
				BidWizard.Instance.Options.WizardSubType = BidWizard.WizardSubType.CopyCostItems;
				// Only the copy cost items choice sets ReproduceCostItems. The other choices leave
				// it as it was.
				BidWizard.Instance.Options.ReproduceCostItems = true;
			}
			else if (optAddCostItems.Checked)
			{
				BidWizard.Instance.Options.WizardSubType = BidWizard.WizardSubType.AddCostItems;
			}
		}
	}
}
