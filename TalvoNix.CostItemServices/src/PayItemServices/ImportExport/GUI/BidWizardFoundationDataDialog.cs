/*
 * Wizard page that presents library-versus-source-job choices as radio pairs and check boxes,
 * loads them from BidWizard.Instance.Options, and writes them back in StoreEntries. In the
 * constructor, UpdateRadioGroup checks a button for each pair and then adjusts the job button's
 * text. Depending on the wizard mode, it can also disable the job button and force the library
 * choice. The workbook choice comes from a saved user preference rather than from Options. Copy
 * markup is enabled only while the source-job CBS button is checked.
 */
using System;
using System.Windows.Forms;
using TalvoNix.UserInterface;

namespace TalvoNix.PayItemServices.ImportExport.GUI
{
	public class BidWizardFoundationDataDialog : BidWizardFoundationDataForm
	{
		public BidWizardFoundationDataDialog()
		{
			// HandleCheckedChanged re-enables or disables copy markup whenever a radio button in
			// grpStandardCostItems changes.
			AddRadioButtonCheckedHandlers(grpStandardCostItems, HandleCheckedChanged, true);

			UpdateRadioGroup(optMasterJobProperties, optSourceJobJobProperties, BidWizard.Instance.Options.IsJobPropertiesUsingLibrary);
			UpdateRadioGroup(optMasterFoundationData, optSourceJobFoundationData, BidWizard.Instance.Options.IsFoundationDataUsingLibrary);
			UpdateRadioGroup(optMasterCBS, optSourceJobCBS, BidWizard.Instance.Options.IsUnassignedCostItemsUsingLibrary);

			UpdateResourceGroup();

			chkCopyMarkup.Checked = BidWizard.Instance.Options.CopyMarkup;
			SetControlEnabled(chkCopyMarkup, optSourceJobCBS.Checked);

			// If the saved value is true (the source-job workbook was checked last time),
			// copySourceJob becomes false and UpdateRadioGroup checks chkCopySourceJobWorkbook
			// again. With no saved response, chkCopyLibraryWorkbook is checked.
			bool[] resp = UserPreferences.GetUserResponse("BidWizardCopySourceJobWorksheet");
			bool copySourceJob = true;
			if (resp is not null && resp.Length > 0)
			{
				copySourceJob = !resp[0];
			}

			UpdateRadioGroup(chkCopyLibraryWorkbook, chkCopySourceJobWorkbook, copySourceJob);
		}

		/// <summary>
		/// The checked state set first can be overridden below. When pay items are imported from a
		/// file without reproducing cost items, the job button is disabled and the master button is
		/// forced on. The job code shown comes from the cost-item source when reproducing and from
		/// the pay-item source otherwise, with the generic text used for a null or empty code.
		/// </summary>
		private void UpdateRadioGroup(RadioButton masterButton, RadioButton jobButton, bool isLibrary)
		{
			if (isLibrary)
			{
				masterButton.Checked = true;
			}
			else
			{
				jobButton.Checked = true;
			}

			if (BidWizard.Instance.Options.WizardSubType == BidWizard.WizardSubType.CopyCostItems)
			{
				jobButton.Text = UIContent.BidWizardRadioButtonTextCopyFromSourceJob;
			}
			else if (BidWizard.Instance.Options.ImportPayItemsFromFile && !BidWizard.Instance.Options.ReproduceCostItems)
			{
				jobButton.Text = UIContent.BidWizardRadioButtonTextCopyFromSourceJobUnavailable;
				jobButton.Enabled = false;
				masterButton.Checked = true;
			}
			else
			{
				string jobCode = BidWizard.Instance.Options.ReproduceCostItems ? BidWizard.Instance.Options.SourceJobCodeCostItems : BidWizard.Instance.Options.SourceJobCodePayItems;
				jobButton.Text = jobCode is not null && jobCode.Length > 0 ? string.Format(UIContent.BidWizardRadioButtonTextCopyFromJob, jobCode) : UIContent.BidWizardRadioButtonTextCopyFromSourceJob;
			}
		}

		private void UpdateResourceGroup()
		{
			chkCopyAllResources.Checked = BidWizard.Instance.Options.IsImportingNonUtilizedResources;

			// One source job is shown quoted, for example 'J100'. Several jobs get the plural
			// text, and a null list keeps the generic label.
			if (BidWizard.Instance.Options.ReproduceCostItems)
			{
				string sourceJobs = UIContent.BidWizardLabelTextSourceJob;
				if (BidWizard.Instance.Options.SourceJobCodesCostItems is not null)
				{
					if (BidWizard.Instance.Options.SourceJobCodesCostItems.Length == 1)
					{
						sourceJobs = $"'{BidWizard.Instance.Options.SourceJobCodeCostItems}'";
					}
					else
					{
						sourceJobs = UIContent.BidWizardLabelTextSourceJobs;
					}
				}

				lblCopyUtilizedResources.Text = string.Format(UIContent.BidWizardLabelTextCopyResourcesFromSourceJob, sourceJobs);
			}
			else if (BidWizard.Instance.Options.ImportPayItemsFromFile)
			{
				lblCopyUtilizedResources.Text = UIContent.BidWizardLabelTextCopyResources;
				chkCopyAllResources.Checked = false;
				grpResources.Enabled = false;
			}
			else
			{
				string jobCode = BidWizard.Instance.Options.SourceJobCodePayItems;
				lblCopyUtilizedResources.Text = string.Format(UIContent.BidWizardLabelTextCopyResourceFromJob, jobCode);
				// Only the label is disabled here; the check box stays usable.
				lblCopyUtilizedResources.Enabled = false;
			}
		}

		private void HandleCheckedChanged(object sender, EventArgs e)
		{
			SetControlEnabled(chkCopyMarkup, optSourceJobCBS.Checked);
		}

		public override void StoreEntries()
		{
			BidWizard.Instance.Options.IsJobPropertiesUsingLibrary = optMasterJobProperties.Checked;
			BidWizard.Instance.Options.IsFoundationDataUsingLibrary = optMasterFoundationData.Checked;
			BidWizard.Instance.Options.IsUnassignedCostItemsUsingLibrary = optMasterCBS.Checked;
			// Stores false whenever the resources group is disabled, whatever the check box shows.
			BidWizard.Instance.Options.IsImportingNonUtilizedResources = grpResources.Enabled && chkCopyAllResources.Checked;
			BidWizard.Instance.Options.CopyMarkup = chkCopyMarkup.Checked;
			BidWizard.Instance.Options.CopySourceJobWorkbook = chkCopySourceJobWorkbook.Checked;

			// Saved under the same key the constructor reads, so the workbook choice carries over
			// to the next run.
			UserPreferences.SaveUserResponse("BidWizardCopySourceJobWorksheet", chkCopySourceJobWorkbook.Checked);
		}
	}
}
