/*
 * Runs one bid wizard page where the user picks where pay items come from and, optionally, an
 * ordered list of jobs whose cost items are reproduced. Pay items come either from a source job or
 * from an import file in a chosen format. The constructor wires handlers and loads the shared
 * BidWizard options into the controls. Only then does it set mIsReady, so the Next-button logic
 * and the job-lookup handler stay inert during loading. Most handlers end in UpdateNextButton;
 * ValidateEntries checks the import file exists, and StoreEntries writes the controls back,
 * clearing cached pay items or cost items when their sources change.
 */
#region Namespaces
using DevExpress.XtraEditors;

using TalvoNix.CommonStrings;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.UserInterface;

using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
#endregion

namespace TalvoNix.PayItemServices.ImportExport.GUI
{
	public class BidWizardPayAndCostItemDialog : BidWizardPayAndCostItemForm
	{
		#region Constants

		/// <summary>
		/// Preference key passed to the confirmation prompt that warns about loading several
		/// cost-item jobs.
		/// </summary>
		private const string LoadJobWarningPreferenceCode = "BWSourceCostItemJobsWarning";
		/// <summary>
		/// The warning fires when the list grows from at most this many jobs to more than this
		/// many.
		/// </summary>
		private const int LoadJobWarningThreshold = 1;
		#endregion

		#region Fields

		/// <summary>
		/// False while the constructor loads saved options. It suppresses Next-button updates, the
		/// lookup handler's list reset and the multiple-job warning until loading ends.
		/// </summary>
		private bool mIsReady;
		#endregion

		#region Constructors

		public BidWizardPayAndCostItemDialog()
		{
			AddEventHandlers();
			LoadPayItemOptions();
			LoadCostItemOptions();

			// Set only after every control is loaded, so the single UpdateNextButton call sees the
			// complete state.
			mIsReady = true;
			UpdateNextButton();
		}
		#endregion

		#region Methods

		private void AddEventHandlers()
		{
			AddRadioButtonCheckedHandlers(grpPayItems, new EventHandler(HandlePayItemsCheckedChanged), false);

			cboPayItemImportFormat.SelectedIndexChanged += new EventHandler(cboPayItemImportFormat_SelectedIndexChanged);

			btnBrowsePayItem.Click += new EventHandler(btnBrowsePayItem_Click);
			chkReproduceCostItems.CheckedChanged += new EventHandler(chkReproduceCostItems_CheckedChanged);
			btnAddJob.Click += new EventHandler(btnAddJob_Click);
			btnRemoveJob.Click += new EventHandler(btnRemoveJob_Click);
			btnMoveUp.Click += new EventHandler(btnMoveUp_Click);
			btnMoveDown.Click += new EventHandler(btnMoveDown_Click);
		}

		private void LoadPayItemOptions()
		{
			if (BidWizard.Instance.Options.ImportPayItemsFromFile)
			{
				optImportPayItems.Checked = true;
			}
			else
			{
				optSourceJobPayItems.Checked = true;
			}
			chkCopyPayItemSubtotals.Checked = BidWizard.Instance.Options.CopyPayItemSubtotals;

			// Items are added before SelectedItem is assigned so the saved format can match an
			// entry in the list.
			cboPayItemImportFormat.Properties.Items.AddRange(ImportExportFormat.GetImportFormats());
			cboPayItemImportFormat.SelectedItem = BidWizard.Instance.Options.PayItemImportFormat;
			txtPayItemImportPath.Text = BidWizard.Instance.Options.PayItemImportPath;

			BidWizard.Instance.SetupJobLookUpEdit(
				lkupPayItemSourceJob,
				new EventHandler(lkupPayItemSourceJob_EditValueChanged),
				BidWizard.Instance.Options.SourceJobCodePayItems,
				BidWizard.Instance.Options.WizardType == BidWizard.WizardType.NewJob);
		}

		private void LoadCostItemOptions()
		{
			lvwCostItemJobs.Columns.Add(UIContent.BidWizardColumnCaptionJobCode, 180, HorizontalAlignment.Left);
			lvwCostItemJobs.Columns.Add(UIContent.BidWizardColumnCaptionJobDescription, 240, HorizontalAlignment.Left);

			chkReproduceCostItems.Checked = BidWizard.Instance.Options.ReproduceCostItems;
			if (BidWizard.Instance.Options.KeepCostItemPayRules)
			{
				optKeepRules.Checked = true;
			}
			else
			{
				optAdjustRules.Checked = true;
			}
			// Called directly because setting Checked to its existing value raises no event, so a
			// saved false would otherwise leave the dependent controls' enabled state unapplied.
			chkReproduceCostItems_CheckedChanged(null, null);

			// Runs while mIsReady is still false, so restoring saved jobs never shows the
			// multiple-job warning.
			AddJobs(BidWizard.Instance.Options.SourceJobCodesCostItems);
		}

		private void HandlePayItemsCheckedChanged(object sender, EventArgs e)
		{
			// Controls tagged "Import" are enabled when importing; every other non-label,
			// non-radio control is enabled when copying from a source job. For example, with
			// import checked, an "Import"-tagged control gets true == true, so it is enabled,
			// while an untagged lookup gets false == true, so it is disabled.
			foreach (Control control in grpPayItems.Controls)
			{
				if (!(control is Label || control is RadioButton))
				{
					control.Enabled = "Import".Equals(control.Tag) == optImportPayItems.Checked;
				}
			}
			// Re-applies the browse button and path box state, which also needs a selected format
			// and so overrides the broader setting made by the loop.
			cboPayItemImportFormat_SelectedIndexChanged(null, null);
			lblSourceCostItemJobs.Text = optImportPayItems.Checked ? UIContent.BidWizardLabelTextImport : UIContent.BidWizardLabelTextCopyFromSourceJob;

			UpdateNextButton();
		}

		private void lkupPayItemSourceJob_EditValueChanged(object sender, EventArgs e)
		{
			if (mIsReady)
			{
				// A valid new pay-item source job replaces the whole cost-item list with that one
				// job. The list is cleared first, so AddJobs sees a count of 0 and a total of 1
				// and shows no warning.
				if (BidWizard.Instance.VerifyJobLookUpEditValue((LookUpEdit)sender))
				{
					lvwCostItemJobs.Items.Clear();
					AddJobs(new string[] { (string)lkupPayItemSourceJob.EditValue });
				}
				UpdateNextButton();
			}
		}

		private void cboPayItemImportFormat_SelectedIndexChanged(object sender, EventArgs e)
		{
			btnBrowsePayItem.Enabled =
				txtPayItemImportPath.Enabled =
				optImportPayItems.Checked && cboPayItemImportFormat.SelectedItem != null;
			UpdateNextButton();
		}

		private void chkReproduceCostItems_CheckedChanged(object sender, EventArgs e)
		{
			// Enables or disables every sibling in the checkbox's container except labels and the
			// checkbox itself.
			foreach (Control control in chkReproduceCostItems.Parent.Controls)
			{
				if (control != chkReproduceCostItems &&
					!(control is Label))
				{
					control.Enabled = chkReproduceCostItems.Checked;
				}
			}
			UpdateNextButton();
		}

		private void lkupCostItemSourceJob_EditValueChanged(object sender, EventArgs e)
		{
			BidWizard.Instance.VerifyJobLookUpEditValue((LookUpEdit)sender);
			UpdateNextButton();
		}

		/// <summary>
		/// Next is enabled when the chosen pay-item source is filled in. For a source job,
		/// EditValue must be non-null and non-empty; for an import, a format must be selected. When
		/// reproducing cost items, at least one job must also be listed. The import path is not
		/// checked here; ValidateEntries does that.
		/// </summary>
		private void UpdateNextButton()
		{
			if (mIsReady)
			{
				bool isReady = false;
				if (optSourceJobPayItems.Checked)
				{
					if (lkupPayItemSourceJob.EditValue != null &&
					   !string.Empty.Equals(lkupPayItemSourceJob.EditValue))
					{
						isReady = true;
					}
				}
				else if (cboPayItemImportFormat.SelectedItem != null)
				{
					isReady = true;
				}
				if ((chkReproduceCostItems.Checked) && (lvwCostItemJobs.Items.Count == 0))
				{
					isReady = false;
				}
				btnNext.Enabled = isReady;
			}
		}

		public override bool ValidateEntries()
		{
			// Only import mode needs a file; copying from a source job always passes.
			if (optImportPayItems.Checked && !File.Exists(txtPayItemImportPath.Text))
			{
				ErrorHandler.Instance.ShowError(UIContent.FileNotFoundTitle,
					String.Format(UIContent.BidWizardErrorPayItemImportFileNotFound, txtPayItemImportPath.Text), String.Empty);
				return false;
			}

			return true;
		}

		public override void StoreEntries()
		{
			// Compared before the new values are written below. A change in mode, source job or
			// import path discards PayItemsToImport so the pay items are gathered again.
			if (BidWizard.Instance.Options.ImportPayItemsFromFile != optImportPayItems.Checked ||
			 BidWizard.Instance.Options.SourceJobCodePayItems != (string)lkupPayItemSourceJob.EditValue ||
			    BidWizard.Instance.Options.PayItemImportPath != txtPayItemImportPath.Text)
			{
				BidWizard.Instance.Options.PayItemsToImport = null;
			}
			BidWizard.Instance.Options.SourceJobCodePayItems = (string)lkupPayItemSourceJob.EditValue;
			BidWizard.Instance.Options.CopyPayItemSubtotals = chkCopyPayItemSubtotals.Checked;

			BidWizard.Instance.Options.ImportPayItemsFromFile = optImportPayItems.Checked;
			BidWizard.Instance.Options.PayItemImportFormat = (ImportExportFormat)cboPayItemImportFormat.SelectedItem;
			BidWizard.Instance.Options.PayItemImportPath = txtPayItemImportPath.Text;

			BidWizard.Instance.Options.ReproduceCostItems = chkReproduceCostItems.Checked;
			// The cached cost items are dropped only when the set of job codes differs. A reorder
			// alone keeps the cache, because CompareStrings ignores order.
			if (BidWizard.Instance.Options.CostItemsToImportByJobCode != null &&
				!CompareStrings(BidWizard.Instance.Options.SourceJobCodesCostItems, GetCostItemJobCodes()))
			{
				BidWizardPayItemDialog.mRebuildIncludedCostItems = true;
				BidWizard.Instance.Options.CostItemsToImportByJobCode = null;
			}

			string[] sourceJobs = GetCostItemJobCodes();
			// An empty list is stored as null rather than as an empty array.
			BidWizard.Instance.Options.SourceJobCodesCostItems = sourceJobs.Length == 0 ? null : sourceJobs;
			BidWizard.Instance.Options.KeepCostItemPayRules = optKeepRules.Checked;
		}

		private void btnBrowsePayItem_Click(object sender, EventArgs e)
		{
			// The browse button is enabled only while a format is selected (see
			// cboPayItemImportFormat_SelectedIndexChanged), so the cast has an item.
			string filter = ((ImportExportFormat)cboPayItemImportFormat.SelectedItem).FileFilter;
			if (filter != string.Empty)
			{
				OpenFileDialog dialog = new OpenFileDialog();
				dialog.Title = UIContent.PromptImportFileTitle;
				// Puts the format's own filter first and appends an all-files entry; FilterIndex
				// is 1-based, so 1 preselects the format filter.
				dialog.Filter = String.Format("{0}|{1} (*.*)|*.*", filter, UIContent.FileDescriptionAllFiles);
				dialog.FilterIndex = 1;

				if (dialog.ShowDialog() == DialogResult.OK)
				{
					txtPayItemImportPath.Text = dialog.FileName;
				}
			}
		}

		private void btnAddJob_Click(object sender, EventArgs e)
		{
			Filter filter = new Filter();
			// Excludes a fixed code, the destination job when editing an existing job, and every
			// job already listed, so the register offers only new choices.
			filter.AddCondition("Code", Condition.OperatorType.NOT_EQUAL, "HDLibrary");

			if (BidWizard.Instance.Options.WizardType != BidWizard.WizardType.NewJob)
			{
				filter.AddCondition("Code", Condition.OperatorType.NOT_EQUAL, BidWizard.Instance.Options.DestinationJobCode);
			}
			foreach (string jobCode in GetCostItemJobCodes())
			{
				filter.AddCondition("Code", Condition.OperatorType.NOT_EQUAL, jobCode);
			}
			// ShowTemplateJobs is static, so its prior value is saved and restored in finally even
			// if the dialog throws.
			bool showTemplate = JobRegisterDialog.ShowTemplateJobs;
			try
			{
				JobRegisterDialog.ShowTemplateJobs = true;
				SelectionRegister dialog = DialogManager.Instance.ShowSelectionRegisterDialog(BidMaster.Instance, JobFactory.GetFactory(), true, this, filter);
				if (!dialog.Cancelled)
				{
					IEditableObject[] jobs = dialog.SelectedRows;
					if (jobs != null)
					{
						ArrayList jobCodes = new ArrayList();

						foreach (Job job in jobs)
						{
							jobCodes.Add(job.Code);
						}
						AddJobs((string[])jobCodes.ToArray(typeof(string)));
						// Selects the last list entry, which is the newest added job when any
						// passed VerifyJob.
						if (lvwCostItemJobs.Items.Count > 0)
						{
							SelectCostItemSourceJob(lvwCostItemJobs.Items[lvwCostItemJobs.Items.Count - 1]);
						}
						UpdateNextButton();
					}
				}
			}
			finally
			{
				JobRegisterDialog.ShowTemplateJobs = showTemplate;
			}
		}

		private void btnRemoveJob_Click(object sender, EventArgs e)
		{
			JobListViewItem item = GetSelectedCostItemSourceJob();
			if (item != null)
			{
				// Keeps a neighbour selected after removal. Removing index 2 of 3 leaves a count
				// of 2, so the index drops to 1, the new last item. Removing the only item gives
				// -1, and nothing is selected.
				int index = item.Index;
				lvwCostItemJobs.Items.Remove(item);
				if (index > lvwCostItemJobs.Items.Count - 1)
				{
					index--;
				}
				if ((index > -1) && (index < lvwCostItemJobs.Items.Count))
				{
					SelectCostItemSourceJob(lvwCostItemJobs.Items[index]);
				}
				UpdateNextButton();
			}
		}

		private void btnMoveUp_Click(object sender, EventArgs e)
		{
			JobListViewItem item = GetSelectedCostItemSourceJob();
			if (item != null)
			{
				int index = item.Index;
				// Swaps the item with its upper neighbour by removing and reinserting it, then
				// reselects it so repeated clicks keep moving the same job.
				if (index > 0)
				{
					lvwCostItemJobs.Items.RemoveAt(index);
					index--;
					lvwCostItemJobs.Items.Insert(index, item);
					SelectCostItemSourceJob(item);
					UpdateNextButton();
				}
			}
		}

		private void btnMoveDown_Click(object sender, EventArgs e)
		{
			JobListViewItem item = GetSelectedCostItemSourceJob();
			if (item != null)
			{
				int index = item.Index;
				// Mirror of the move-up case; the last item cannot move further down.
				if (index < lvwCostItemJobs.Items.Count - 1)
				{
					lvwCostItemJobs.Items.RemoveAt(index);
					index++;
					lvwCostItemJobs.Items.Insert(index, item);
					SelectCostItemSourceJob(item);
					UpdateNextButton();
				}
			}
		}

		private void AddJobs(params string[] jobCodes)
		{
			if (jobCodes != null)
			{
				// The total counts requested codes before duplicates or rejected jobs are filtered
				// out. With one job listed, adding one more gives 2 > 1 and prompts; with two
				// listed, no prompt appears.
				int totalJobCount = jobCodes.Length + lvwCostItemJobs.Items.Count;
				if (mIsReady &&
					(lvwCostItemJobs.Items.Count <= LoadJobWarningThreshold) && 
					(totalJobCount > LoadJobWarningThreshold))
				{
					string preferenceMessage = UIContent.BidWizardMessageWarnMultipleJobPerformance;
					BusinessObjectManager.Instance.GetConfirmationFromUser(LoadJobWarningPreferenceCode, 
						preferenceMessage, (BusinessObject)null, true, true, true);
				}

				foreach (string jobCode in jobCodes)
				{
					Job job = VerifyJob(jobCode);
					if (job != null)
					{
						lvwCostItemJobs.Items.Add(new JobListViewItem(job));
					}
				}
			}
		}

		/// <summary>
		/// Returns null when the code is already listed (matched on item text), the job is not
		/// found, access permission is refused, or the job needs an upgrade; the upgrade case also
		/// shows an error.
		/// </summary>
		private Job VerifyJob(string jobCode)
		{
			Job job = null;
			foreach (ListViewItem item in lvwCostItemJobs.Items)
			{
				if (item.Text == jobCode)
				{
					return null;
				}
			}

			job = JobFactory.GetFactory().GetJob(jobCode);
			if (job != null)
			{
				if (!job.AskPermissionToOpenJob(job.RestrictAccessBidWizard))
				{
					job = null;
				}
				else if (job.IsUpgradeNeeded)
				{
					ErrorHandler.Instance.ShowError(UIContent.JobUpgradeRequiredTitle,
						String.Format(UIContent.JobUpgradeRequired, job.Code, Tokens.Components.ProductNameEstimate), null);
					job = null;
				}
			}

			return job;
		}

		/// <summary>
		/// Codes are returned in list order, which StoreEntries saves as the cost-item source
		/// order.
		/// </summary>
		private string[] GetCostItemJobCodes()
		{
			ArrayList jobCodes = new ArrayList();
			foreach (ListViewItem item in lvwCostItemJobs.Items)
			{
				jobCodes.Add(item.Text);
			}

			return (string[])jobCodes.ToArray(typeof(string));
		}

		/// <summary>
		/// Compares as multisets: counts must match, then each element of a removes one equal
		/// element from b. [A,B] against [B,A] is equal, while [A,A] against [A,B] leaves [B] and
		/// is not equal.
		/// </summary>
		private bool CompareStrings(ICollection listA, ICollection listB)
		{
			bool equal = false;

			ArrayList a = new ArrayList(listA);
			ArrayList b = new ArrayList(listB);

			if (a.Count == b.Count)
			{
				// A simple comparison of values

				foreach (string s in a)
				{
					b.Remove(s);
				}
				equal = (b.Count == 0);
			}

			return equal;
		}

		private JobListViewItem GetSelectedCostItemSourceJob()
		{
			if (lvwCostItemJobs.SelectedItems.Count > 0)
			{
				return (JobListViewItem)lvwCostItemJobs.SelectedItems[0];
			}

			return null;
		}

		/// <summary>
		/// Clears every selection first, so only the given item ends up selected and focused;
		/// passing null just clears.
		/// </summary>
		private void SelectCostItemSourceJob(ListViewItem item)
		{
			foreach (ListViewItem listItem in lvwCostItemJobs.Items)
			{
				listItem.Selected = false;
			}
			if (item != null)
			{
				item.Selected = true;
				item.Focused = true;
			}
		}
		#endregion

		#region Nested Types

		/// <summary>
		/// Text holds the job code, which VerifyJob and GetCostItemJobCodes read back. The
		/// description is a sub-item, matching the two columns added in LoadCostItemOptions.
		/// </summary>
		private class JobListViewItem : ListViewItem
		{
			#region Constructors

			public JobListViewItem(Job job)
				: base(job.Code)
			{
				SubItems.Add(job.Description);
			}
			#endregion
		}
		#endregion
	}
}
