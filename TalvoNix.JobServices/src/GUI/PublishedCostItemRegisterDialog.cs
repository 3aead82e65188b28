/*
 * Shows a job's published cost items in two grids, one for cost items and one for accounts, each
 * driven by its own RegisterController over the same published cost item factory and split by an
 * IsCostItem filter. A combo box lists published jobs after two fixed entries, select job and all
 * jobs, and the chosen entry sets each controller's default filter before both grids reload. The
 * choice is saved as a user preference on dispose and restored whenever the list is rebuilt, which
 * also happens when published jobs change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using TalvoNix.DataAccess;
using static TalvoNix.DataAccess.Condition;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

using DevExpress.Data;
using DevExpress.XtraGrid.Views.Base;


namespace TalvoNix.JobServices.GUI
{
	public class PublishedCostItemRegisterDialog : PublishedCostItemRegisterForm, IRegisterDialog
	{
		public PublishedCostItemRegisterDialog()
		{
		}

		/// <summary>
		/// The register is opened for a job (DialogManager); the factory is always the published cost items'.
		/// </summary>
		void IRegisterDialog.Init(Job job, BusinessObjectFactory factory)
		{
			Init(job);
		}

		public void Init(Job job)
		{
			mJob = job;

			// Both controllers start filtered on PublishedJobCode equal to a freshly generated
			// GUID, the same placeholder used later when no job is chosen.
			mRegisterControllerCostItems = new RegisterController(mJob, this, PublishedCostItemFactory.GetFactory(), gridPublishedCostItems, null, false, "PublishedJobCode", Guid.NewGuid().ToString());
			gridPublishedCostItems.ViewLoaded += HandleViewLoaded;

			mRegisterControllerAccounts = new RegisterController(mJob, this, PublishedCostItemFactory.GetFactory(), gridPublishedAccounts, null, false, "PublishedJobCode", Guid.NewGuid().ToString());
			gridPublishedAccounts.ViewLoaded += HandleViewLoaded;

			this.tabControl1.SelectedPageChanged += new DevExpress.XtraTab.TabPageChangedEventHandler(HandleSelectedTabChanged);
			PublishedJobFactory.GetFactory().AddBusinessObjectsChangedEventHandler(mJob, new BusinessObjectFactory.BusinessObjectsChangedEventHandler(HandlePublishedJobsChanged));
			this.cboPublishedJob.SelectedIndexChanged += new EventHandler(HandleSelectedJobChanged);
			this.cboPublishedJob.Properties.DropDownRows = 20;

			// Rebuilding the combo selects the saved choice, which raises SelectedIndexChanged
			// when the index changes and sets the real filters; the direct HandleViewLoaded calls
			// apply sort and column settings to views already loaded before the handlers were
			// attached.
			RefreshComboBox();
			HandleViewLoaded(gridPublishedCostItems.PrimaryView);
			HandleViewLoaded(gridPublishedAccounts.PrimaryView);
		}


		public override void HDDispose()
		{
			// Saves the choice before unhooking; removal uses a newly built delegate, which
			// matches the added one by delegate equality of target and method.
			UserPreferences.SaveUserPreference(JobPreferenceKey, GetJobChoicePreference());

			PublishedJobFactory.GetFactory().RemoveBusinessObjectsChangedEventHandler(mJob, new BusinessObjectFactory.BusinessObjectsChangedEventHandler(HandlePublishedJobsChanged));

			base.HDDispose();
		}

		private void HandleViewLoaded(GridViewEx gridView)
		{
			// Cost items sort by phase then WBS code; accounts sort by phase only and hide the
			// WBS, account and pay item columns, each only when the view has that column.
			if (ReferenceEquals(gridView, gridPublishedCostItems.PrimaryView))
			{
				gridView.EnableHiddenSortColumn("HiddenSortNoJob", "PhaseCode", ColumnSortOrder.Ascending, true);
				gridView.EnableHiddenSortColumn("HiddenSort2NoJob", "WbsCode", ColumnSortOrder.Ascending, true);
			}
			else if (ReferenceEquals(gridView, gridPublishedAccounts.PrimaryView))
			{
				gridView.EnableHiddenSortColumn("HiddenSortNoJob", "PhaseCode", ColumnSortOrder.Ascending, true);
				foreach (var column in new[] { "WbsCode", "AccountCode", "PayItemNumber" })
				{
					if (gridView.Columns[column] != null)
					{
						gridView.HideColumn(column);
					}
				}
			}
		}

		private void HandleSelectedTabChanged(object sender, EventArgs e)
		{
			// Any page other than the cost item page is treated as the accounts page.
			var gridView = ReferenceEquals(this.tabControl1.SelectedTabPage, tabPageCostItems) ? gridPublishedCostItems.PrimaryView : gridPublishedAccounts.PrimaryView;

			SetGridView(gridView);
		}

		/// <summary>
		/// The override does nothing; within this class the hidden filters are set only in
		/// HandleSelectedJobChanged.
		/// </summary>
		protected override void SetSelectionHiddenFilter()
		{
		}

		private void HandleSelectedJobChanged(object sender, EventArgs e)
		{
			var selection = this.cboPublishedJob.SelectedItem;
			// A real job: both grids filter on its code, and the hidden IsCostItem filters split
			// the same rows between them.
			if (selection is PublishedJobComboBoxItem)
			{
				var selectedJobCode = ((PublishedJobComboBoxItem)selection).mJobCode;
				var accountFilter = new Filter();
				accountFilter.AddCondition("IsCostItem", OperatorType.EQUAL, false);
				mRegisterControllerAccounts.View.SetDefaultFilter("PublishedJobCode", selectedJobCode);
				mRegisterControllerAccounts.GridControl.PrimaryView.HiddenFilter = accountFilter;

				var costItemFilter = new Filter();
				costItemFilter.AddCondition("IsCostItem", OperatorType.EQUAL, true);
				mRegisterControllerCostItems.View.SetDefaultFilter("PublishedJobCode", selectedJobCode);
				mRegisterControllerCostItems.GridControl.PrimaryView.HiddenFilter = costItemFilter;
			}
			else
			{
				mRegisterControllerAccounts.GridControl.PrimaryView.HiddenFilter = null;
				mRegisterControllerCostItems.GridControl.PrimaryView.HiddenFilter = null;
				// All jobs clears the hidden filters and instead splits rows by an IsCostItem
				// default filter, after confirmation when there are many; declining, or the
				// select-job entry, filters on a new GUID as the job code.
				if (Equals(selection, AllJobs) && PromptToShowAllJobs())
				{
					mRegisterControllerAccounts.View.SetDefaultFilter("IsCostItem", false);
					mRegisterControllerCostItems.View.SetDefaultFilter("IsCostItem", true);
				}
				else
				{
					mRegisterControllerAccounts.View.SetDefaultFilter("PublishedJobCode", Guid.NewGuid().ToString());
					mRegisterControllerCostItems.View.SetDefaultFilter("PublishedJobCode", Guid.NewGuid().ToString());
				}
			}

			// Both grids reload with the new filters whichever branch ran.
			mRegisterControllerAccounts.View.ResetItems();
			mRegisterControllerCostItems.View.ResetItems();
		}

		private bool PromptToShowAllJobs()
		{
			// Warns only above 10000 published cost items for the job, e.g. 10001 prompts and
			// 10000 does not.
			if (PublishedCostItemFactory.GetFactory().GetBusinessObjectsCount(mJob) > ThresholdWarnAllJobs)
			{
				// Uses the main dialog as owner while this one is not yet visible.
				var owner = Visible ? (Form)this : FindMainDialog();
				
				var message = UIContent.PublishedCostItemRegisterDialogPromptAllJobsText;
				var answer = DialogResult.None;

				try
				{
					// Shutdown requests arriving while the message box is open are ignored; the
					// finally block restores normal handling even if showing the box throws.
					mIgnoreShutdown = true;
					answer = Utility.MessageBoxShow(owner, message,
						UIContent.PublishedCostItemRegisterDialogPromptAllJobsTitle,
						MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
				}
				finally
				{
					mIgnoreShutdown = false;
				}
				
				if (answer == DialogResult.No)
				{
					// The handler is unhooked while resetting to the select-job entry so the reset
					// does not re-enter this method and prompt again.
					this.cboPublishedJob.SelectedIndexChanged -= HandleSelectedJobChanged;
					this.cboPublishedJob.SelectedIndex = 0;
					this.cboPublishedJob.SelectedIndexChanged += HandleSelectedJobChanged;
					return false;
				}
			}

			return true;
		}

		/// <override/>
		public override void Shutdown()
		{
			if (!mIgnoreShutdown)
			{
				base.Shutdown();
			}
		}

		/// <override/>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Attaches the grid view for the tab shown at load; the handler ignores its sender and
			// arguments, so passing nulls works.
			HandleSelectedTabChanged(null, null);
		}

		private void HandlePublishedJobsChanged(BusinessObjectsChangedEventArgs arg)
		{
			// The combo rebuild is marshalled to the GUI thread instead of running on the
			// notifying thread.
			GuiThreadInvoker.BeginInvoke(new MethodInvoker(RefreshComboBox));
		}

		private void RefreshComboBox()
		{
			// A queued rebuild can run after the dialog closes, so a disposed dialog is skipped.
			if (!IsDisposed && !IsHDDisposed)
			{
				// Captures the current choice before the list is cleared so it can be reselected;
				// with nothing selected the saved preference is used.
				string selectedJob = GetJobChoicePreference();
				PopulateComboBox();
				SelectJobChoice(selectedJob);
			}
		}

		private void PopulateComboBox()
		{
			var publishedJobs = PublishedJobFactory.GetFactory().GetBusinessObjects(mJob);
			var items = new ArrayList();
			foreach (PublishedJob pj in publishedJobs)
			{
				items.Add(new PublishedJobComboBoxItem(pj));
			}
			// Jobs sort by code through CompareTo, then the two fixed entries go first, so index 0
			// is select job and index 1 is all jobs.
			items.Sort();
			items.InsertRange(0, DefaultSelections);

			this.cboPublishedJob.Properties.Items.Clear();
			this.cboPublishedJob.Properties.Items.AddRange(items.ToArray());
		}

		private string GetJobChoicePreference()
		{
			if (this.cboPublishedJob.SelectedIndex < 0)
			{
				return null;
			}

			if (this.cboPublishedJob.SelectedIndex < DefaultSelections.Length)
			{
				// Fixed entries are stored as the prefix plus their index, e.g. all jobs at index
				// 1 becomes "!1"; real jobs are stored by code.
				return DefaultSelectionPrefix + this.cboPublishedJob.SelectedIndex.ToString();
			}

			var selectedjob = (PublishedJobComboBoxItem)this.cboPublishedJob.SelectedItem;
			return selectedjob.mJobCode;
		}

		private void SelectJobChoice(string preference)
		{
			int index = 0;
			try
			{
				// No preference passed in, check the preference file
				if (preference == null)
				{
					preference = UserPreferences.GetUserPreference(JobPreferenceKey);
				}

				if (preference != null)
				{
					if (preference.StartsWith(DefaultSelectionPrefix))
					{
						// Reads the index after the one-character prefix; a malformed value throws
						// and ends in the catch with index 0.
						index = int.Parse(preference.Substring(1));
					}
					else
					{
						bool found = false;
						for (; index < this.cboPublishedJob.Properties.Items.Count; index++)
						{
							var item = this.cboPublishedJob.Properties.Items[index] as PublishedJobComboBoxItem;
							// Job codes match case-insensitively; a code no longer listed falls
							// back to index 0.
							if (item != null && string.Compare(item.mJobCode, preference, true) == 0)
							{
								found = true;
								break;
							}
						}

						if (!found)
						{
							index = 0;
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any failure while reading or matching the preference selects the first entry and
				// is logged.
				index = 0;
				LogManager.Log(e);
			}

			this.cboPublishedJob.SelectedIndex = index;
		}

		// Memebers
		private static readonly string SelectJob = string.Format("< {0} >", UIContent.PublishedCostItemRegisterDialogSelectJob);
		private static readonly string AllJobs = string.Format("< {0} >", UIContent.PublishedCostItemRegisterDialogAllJobs);
		/// <summary>
		/// Order matters: GetJobChoicePreference and SelectJobChoice use these positions as
		/// indices, and index 0 is the reset target when the all-jobs prompt is declined.
		/// </summary>
		private static readonly string[] DefaultSelections = new string[] { SelectJob, AllJobs };

		/// <summary>
		/// Combo entry for a published job, shown as code and description or just the code when
		/// there is no description, and sorted by code.
		/// </summary>
		private class PublishedJobComboBoxItem : IComparable
		{
			public string mDisplayText;
			public string mJobCode;

			public PublishedJobComboBoxItem(PublishedJob job)
			{
				mJobCode = job.Code;
				if (!string.IsNullOrEmpty(job.Description))
				{
					mDisplayText = string.Format("{0} - {1}", mJobCode, job.Description);
				}
				else
				{
					mDisplayText = mJobCode;
				}

			}

			public override string ToString()
			{
				return mDisplayText;
			}

			public int CompareTo(object obj)
			{
				return string.Compare(mJobCode, ((PublishedJobComboBoxItem)obj).mJobCode);
			}
		}

		private RegisterController mRegisterControllerCostItems;
		private RegisterController mRegisterControllerAccounts;
		private Job mJob;

		/// <summary>
		/// True only while the all-jobs confirmation is showing, making Shutdown do nothing during
		/// that time.
		/// </summary>
		private bool mIgnoreShutdown;
		private const int ThresholdWarnAllJobs = 10000;

		/// <summary>
		/// Preference key under which the job choice is saved on dispose and read when no choice is
		/// passed in.
		/// </summary>
		private const string JobPreferenceKey = "PublishedCostItemJobFilter";
		private const string DefaultSelectionPrefix = "!";
	}
}
