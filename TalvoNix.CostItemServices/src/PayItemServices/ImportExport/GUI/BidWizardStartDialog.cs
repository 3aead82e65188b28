/*
 * Runs the first page of the bid wizard. It presets its controls from the shared
 * BidWizard.Instance.Options, keeps them enabled or disabled as the user edits, and writes the
 * choices back on the way out. HandleUpdate and txtJobCode_TextChanged decide together which
 * inputs are live and whether Next is allowed. ValidateEntries checks the job code and archive
 * path before StoreEntries copies everything into the options. StoreEntries also picks a default
 * WizardSubType when none is set yet.
 */
using System;
using System.Windows.Forms;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using UIContent = TalvoNix.UserInterface.UIContent;

namespace TalvoNix.PayItemServices.ImportExport.GUI
{
	public class BidWizardStartDialog : BidWizardStartForm
	{
		/// <summary>
		/// Set once in the constructor. It is true only when the server reports more than zero
		/// connected consumers. It controls whether the analytics checkbox can be used and whether
		/// the saved user preference is read or written.
		/// </summary>
		private bool EnableAutoIncludeJobToConnectedAnalytics { get; }

		public BidWizardStartDialog()
		{
			AddRadioButtonCheckedHandlers(this, HandleUpdate, true);
			BidWizard.Instance.SetupJobLookUpEdit(lkupDestinationJob, HandleUpdate, BidWizard.Instance.Options.DestinationJobCode, false);
			
			// Any other WizardType leaves both radio buttons as the designer set them.
			switch (BidWizard.Instance.Options.WizardType)
			{
				case BidWizard.WizardType.NewJob:
					optNewJob.Checked = true;
					break;
				case BidWizard.WizardType.ExistingJob:
					optExistingJob.Checked = true;
					break;
			}

			// The handler is attached before Text is assigned, so the assignment can refresh Next.
			// The explicit call below covers the case where the text does not change, because
			// TextChanged does not fire then.
			txtJobCode.TextChanged += txtJobCode_TextChanged;
			txtJobCode.Text = BidWizard.Instance.Options.NewJobCode;
			txtDescription.Text = BidWizard.Instance.Options.NewJobDescription;
			txtJobCode_TextChanged(null, null);

			bool automatic = false;

			// On network deployments the path link is hidden and the link and Browse handlers are
			// never attached. automatic then stays false, so the custom path box and Browse button
			// stay hidden.
			if (AppConfiguration.Instance.IsNetworkDeployment)
			{
				linkLabelJobPath.Visible = false;
			}
			else
			{
				linkLabelJobPath.Click += HandleJobPathClicked;
				btnBrowse.Click += HandleBrowseButtonClicked;
				// Only a non-empty stored folder turns custom archiving on. For example, null or
				// "" gives false.
				automatic = BidWizard.Instance.Options.CustomJobFolder != null && BidWizard.Instance.Options.CustomJobFolder.Length > 0;
			}

			EnableAutoIncludeJobToConnectedAnalytics = JobServices.BusinessObjectFactory.ServerProxy.CheckForConnectedConsumers("JobConsolidationServerRequest") > 0;
			var datawarehouse = AppConfiguration.Instance.IsCloudDeployment ? UIContent.AccessibleObjectConnectedAnalytics : UIContent.DataWarehouse;
			chkAutoIncludeJobToConnectedAnalytics.Text = string.Format(UIContent.AutoupdateJobInConnectedAnalytics, datawarehouse);
			chkAutoIncludeJobToConnectedAnalytics.Enabled = EnableAutoIncludeJobToConnectedAnalytics;

			// When the checkbox is unusable it keeps its designer state instead of the saved
			// preference.
			if (EnableAutoIncludeJobToConnectedAnalytics)
			{
				chkAutoIncludeJobToConnectedAnalytics.Checked = UserPreferences.AutoIncludeJobInConnectedAnalytics; 
			}

			// The link text also serves as toggle state, and HandleJobPathClicked reads it back.
			// With a custom folder stored, the link offers to turn custom archiving off.
			linkLabelJobPath.Text = (automatic) ? UIContent.BidWizardButtonTextDoNotAutoArchive : UIContent.BidWizardButtonTextAutoArchive;

			txtCustomPath.Visible = btnBrowse.Visible = automatic;
			txtCustomPath.Text = BidWizard.Instance.Options.CustomJobFolder;
	
			btnBack.Visible = false;
		}

		/// <summary>
		/// Handle control updates.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event parameter.</param>
		private void HandleUpdate(object sender, EventArgs e)
		{
			// A lookup change is applied only if VerifyJobLookUpEditValue accepts the value.
			// Events from any other sender always refresh.
			if (sender != lkupDestinationJob || BidWizard.Instance.VerifyJobLookUpEditValue((DevExpress.XtraEditors.LookUpEdit)sender))
			{
				lkupDestinationJob.Enabled = !optNewJob.Checked;
				txtJobCode.Enabled = txtDescription.Enabled = linkLabelJobPath.Enabled = txtCustomPath.Enabled = btnBrowse.Enabled = optNewJob.Checked;
				chkAutoIncludeJobToConnectedAnalytics.Enabled = optNewJob.Checked && EnableAutoIncludeJobToConnectedAnalytics;

				// Switching between new and existing job changes which input Next depends on, so
				// it is recomputed here.
				txtJobCode_TextChanged(null, null);
			}
		}

        /// <summary>
        /// Handle event when the job code textbox text changes.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event parameter.</param>
        private void txtJobCode_TextChanged(object sender, EventArgs e)
		{
			string code = (string)lkupDestinationJob.EditValue;
			// For a new job, Next needs non-empty job code text; the text is untrimmed, so spaces
			// alone enable it, and ValidateEntries checks the trimmed code later. For an existing
			// job, Next needs a non-null lookup value.
			btnNext.Enabled = (optNewJob.Checked && txtJobCode.TextLength > 0 || !optNewJob.Checked && code != null);
		}

		/// <summary>
		/// Handles the event when the jobpath link is cliked.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event parameter.</param>
		private void HandleJobPathClicked(object sender, EventArgs e)
		{
			// The current link text decides which way the toggle flips.
			if (linkLabelJobPath.Text == UIContent.BidWizardButtonTextAutoArchive)
			{
				linkLabelJobPath.Text = UIContent.BidWizardButtonTextDoNotAutoArchive;
				txtCustomPath.Visible = btnBrowse.Visible = true;
			}
			else
			{
				linkLabelJobPath.Text = UIContent.BidWizardButtonTextAutoArchive;
				// Clearing the text makes StoreEntries save CustomJobFolder as null.
				txtCustomPath.Text = "";
				txtCustomPath.Visible = btnBrowse.Visible = false;
			}
		}

		/// <summary>
		/// Pick a folder to auto-archive the job in.
		/// </summary>
		/// <param name="sender">Event sender.</param>
		/// <param name="e">Event parameter.</param>
		private void HandleBrowseButtonClicked(object sender, EventArgs e)
		{
			string path = Utility.PromptForAutoArchivePath(this, txtCustomPath.Text.Trim());
			// A null result leaves the current path unchanged.
			if (path != null)
			{
				txtCustomPath.Text = path;
			}
		}

		/// <summary>
		/// Validate all user input.
		/// </summary>
		/// <returns>True if validation succeeded, false otherwise.</returns>
		public override bool ValidateEntries()
		{
			// The job code is validated only when New Job is selected. The archive path below is
			// checked in both modes.
			bool success = !optNewJob.Checked || JobServices.JobValidationUtilities.ValidateJobCode(txtJobCode.Text.Trim(), true);
			if (success)
			{
				ValidationResult vResult = new ValidationResult();
				string path = txtCustomPath.Text.Trim();
				// The path is passed by ref, so the validator may rewrite it. The rewritten value
				// is put back into the textbox.
				if (Utility.ValidateAutoArchiveFilename(null, ref path, vResult, false))
				{
					txtCustomPath.Text = path;
				}
				else
				{
					success = false;
					ErrorHandler.Instance.ShowAttentionValidationError(UIContent.Attention, UIContent.BidWizardErrorInvalidAutoArchiveFileName, vResult);
				}
			}

			return success;
		}

		/// <summary>
		/// Store user input in the BidWizard options.
		/// </summary>
		public override void StoreEntries()
		{
			if (optNewJob.Checked)
			{
				BidWizard.Instance.Options.WizardType = BidWizard.WizardType.NewJob;
			}
			else
			{
				BidWizard.Instance.Options.WizardType = BidWizard.WizardType.ExistingJob;
			}

			// Both the lookup value and the new job code are stored whatever the mode.
			BidWizard.Instance.Options.DestinationJobCode = (string)lkupDestinationJob.EditValue;
			BidWizard.Instance.Options.NewJobCode = txtJobCode.Text.Trim();
			// A zero subtype gets a default. An existing job with an established original budget
			// gets CopyCostItems, and every other case gets CopyPayItems.
			if (BidWizard.Instance.Options.WizardSubType == 0)
			{
				// If we are going into PayItem pathway, we need to have a default subtype.
				BidWizard.Instance.Options.WizardSubType = (BidWizard.Instance.Options.WizardType == BidWizard.WizardType.ExistingJob && JobServices.Job.GetIsOriginalBudgetEstablished(BidWizard.Instance.Options.DestinationJobCode)) ? BidWizard.WizardSubType.CopyCostItems : BidWizard.WizardSubType.CopyPayItems;
			}
			else if (BidWizard.Instance.Options.WizardSubType == BidWizard.WizardSubType.AddCostItems &&
				BidWizard.Instance.Options.WizardType == BidWizard.WizardType.NewJob)
			{
				// The next page offers AddCostItems only for existing jobs, so a new-job run falls
				// back to CopyCostItems.
				BidWizard.Instance.Options.WizardSubType = BidWizard.WizardSubType.CopyCostItems;
			}

			string desc = txtDescription.Text.Trim();
			// An empty or whitespace-only description is stored as null.
			if (desc.Length > 0)
			{
				BidWizard.Instance.Options.NewJobDescription = desc;
			}
			else
			{
				BidWizard.Instance.Options.NewJobDescription = null;
			}

			string customJobPath = txtCustomPath.Text.Trim();
			// A blank folder is stored as null, so reopening the page shows auto-archive mode.
			if (customJobPath.Length > 0)
			{
				BidWizard.Instance.Options.CustomJobFolder = customJobPath;
			}
			else
			{
				BidWizard.Instance.Options.CustomJobFolder = null;
			}

			BidWizard.Instance.Options.AutoUpdateJobToConnectedAnalytics = chkAutoIncludeJobToConnectedAnalytics.Checked;

			// The preference is saved only when the checkbox was usable, so a disabled checkbox
			// never overwrites it.
			if (EnableAutoIncludeJobToConnectedAnalytics)
			{
				UserPreferences.AutoIncludeJobInConnectedAnalytics = chkAutoIncludeJobToConnectedAnalytics.Checked;
			}
		}
	}
}
