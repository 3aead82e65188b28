/*
 * Collects the comment, attachment choice and access list for a job snapshot, either for a new
 * snapshot or for editing an existing one. Both constructors funnel into Init, which fills the
 * fields from the job, picks an access option, wires the control handlers and then runs the
 * specify-access handler once to fill the user list. Callers read the results through the
 * properties once the dialog is done.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;
using TalvoNix.ActiveDirectoryServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices.GUI
{
	/// <summary>
	/// Summary description for JobSnapshotDialog.
	/// </summary>
	public class JobSnapshotDialog : JobSnapshotForm
	{
		#region ' Fields '

		private bool mIsNew;

		private Job mJob;
		private string mJobCode;

		private DirectoryEntryInfo mCurrentUser;
		private DirectoryEntryInfo[] mUsers;

		#endregion

		#region ' Properties '

		public string SnapshotComment
		{
			get { return txtSnapshotComment.Text; }
		}

		public bool IsUsingSnapshotAccessRestrictions
		{
			// Both the all-access and the specify-access options count as snapshot restrictions;
			// only the job-access option turns them off.
			get { return !rbJobAccess.Checked; }
		}

		public DirectoryEntryInfo[] SnapshotUsers
		{
			get 
			{ 
				// Listed users are returned only when specify-access is chosen; otherwise the
				// result is empty even if the list box still holds entries.
				if (!rbSpecifyAccess.Checked)
				{
					return new DirectoryEntryInfo[0];
				}

				return lbUsers.Items.OfType<DirectoryEntryInfo>().ToArray(); 
			}
		}

		public bool IncludeAttachments
		{
			get { return cbIncludeAttachments.Checked; }
		}

		#endregion

		#region ' Constructors '

		/// <summary>
		/// Default constructor.
		/// </summary>
		public JobSnapshotDialog(Job job, string snapshotComment, bool isUsingSnapshotSecurity, DirectoryEntryInfo[] users)
		{
			Init(false, job, snapshotComment, isUsingSnapshotSecurity, users);
		}

		public JobSnapshotDialog(Job job)
		{
			// A new snapshot starts with an empty comment and no users; Init then picks the
			// default access option from the job's authorization.
			Init(true, job, string.Empty, true, null);
		}

		/// <summary>
		/// Initializes the form for operation.
		/// </summary>
		private void Init(bool isNew, Job job, string snapshotComment, bool isUsingSnapshotSecurity, DirectoryEntryInfo[] users)
		{
			mIsNew = isNew;

			mJob = job;
			mJobCode = job.Code;

			mCurrentUser = DirectoryEntryInfo.GetCurrentUser();
			mUsers = users;

			this.mCaptionController.CustomizeFormCaption += CaptionControllerOnCustomizeFormCaption;

			this.txtJobCode.Text = mJobCode;
			this.txtJobDescription.Text = job.Description;
			this.txtSnapshotComment.Text = snapshotComment;

			if (mIsNew)
			{
				cbIncludeAttachments.Checked = true;
				if (job.IsUserAuthorized)
				{
					rbSpecifyAccess.Checked = true;
				}
				else
				{
					rbJobAccess.Checked = true;
				}
			}
			else
			{
				// When editing, the attachment box shows as indeterminate and is disabled below,
				// so the attachment choice is not offered for change.
				cbIncludeAttachments.CheckState = CheckState.Indeterminate;

				if (!isUsingSnapshotSecurity)
				{
					rbJobAccess.Checked = true;
				}
				else if (mUsers == null || mUsers.Length == 0)
				{
					// Snapshot security with no stored users is shown as all access.
					rbAllAccess.Checked = true;
				}
				else
				{
					rbSpecifyAccess.Checked = true;
					lbUsers.Items.AddRange(mUsers);
				}
			}

			SetControlEnabled(cbIncludeAttachments, mIsNew);
			SetControlEnabled(grpUserAccess, job.IsUserAuthorized);

			rbSpecifyAccess.CheckedChanged += HandleSpecifyAccessCheckedChanged;
			lbUsers.SelectedIndexChanged += HandleUsersSelectedIndexChanged;
			btnAddUser.Click += HandleAddUserClick;
			btnRemoveUser.Click += HandleRemoveUserClick;

			// Called directly so the list is filled and enabled states are set for the option
			// chosen above, which was set before this handler was attached.
			HandleSpecifyAccessCheckedChanged(null, null);

			// Cloud deployments force all access and hide the group, overriding the choice made
			// above.
			if (AppConfiguration.Instance.IsCloudDeployment)
			{
				rbAllAccess.Checked = true;
				grpUserAccess.Visible = false;
			}
		}

		#endregion

		#region ' Event Handlers '

		#region ' Form Event Handlers '

		private string CaptionControllerOnCustomizeFormCaption(CaptionController sender, System.Windows.Forms.Form form, string proposedCaption)
		{
			return string.Format(mIsNew ? UIContent.JobSnapshotDialogTitleCreate : UIContent.JobSnapshotDialogTitleEdit, mJobCode);
		}

		#endregion

		#region ' Control Event Handlers '

		private void HandleSpecifyAccessCheckedChanged(object sender, EventArgs e)
		{
			// The list is filled only while empty, so later toggles keep its contents. Example:
			// job users A and B without current user C give the list C, A, B; if specify-access is
			// off, only C is added.
			if (lbUsers.Items.Count == 0)
			{
				var users = new List<DirectoryEntryInfo>();
				if (rbSpecifyAccess.Checked)
				{
					users = JobSnapshotManager.Instance.GetJobUsers(mJobCode);
				}

				// See if the list contains the current user in it.
				if (!users.Any(x => x.ObjectSID == mCurrentUser.ObjectSID))
				{
					users.Insert(0, mCurrentUser);
				}

				lbUsers.Items.AddRange(users.ToArray());
			}

			SetControlsEnabled(rbSpecifyAccess.Checked, lbUsers, btnAddUser, btnRemoveUser);

			HandleUsersSelectedIndexChanged(null, null);
		}

		private void HandleUsersSelectedIndexChanged(object sender, EventArgs e)
		{
			// Removal is blocked while the current user is among the selected items.
			btnRemoveUser.Enabled = 
				lbUsers.SelectedItems.Count > 0 &&
				!lbUsers.SelectedItems.OfType<DirectoryEntryInfo>().Any(x => x.ObjectSID == mCurrentUser.ObjectSID);
		}

		private void HandleAddUserClick(object sender, EventArgs e)
		{
			try
			{
				DirectoryEntryInfo[] users = ActiveDirectoryUtility.PromptForDirectoryObjects(this, true, false, true);
				
				if (users != null)
				{
					// Entries whose SID is already listed are skipped, so picking the same user
					// twice adds no duplicate.
					var usersToAdd = users.Where(entry =>
						!lbUsers.Items.OfType<DirectoryEntryInfo>().Any(existing => entry.ObjectSID == existing.ObjectSID)).ToArray();

					lbUsers.Items.AddRange(usersToAdd);
				}
			}
			catch (Exception x)
			{
				// Failures from the directory prompt are shown to the user rather than thrown out
				// of the click handler.
				ErrorHandler.Instance.ShowError(x.Message, null);
			}
		}

		private void HandleRemoveUserClick(object sender, EventArgs e)
		{
			// Each removal shrinks SelectedItems, so the first selected item is removed until none
			// remain.
			while (lbUsers.SelectedItems.Count > 0)
			{
				lbUsers.Items.Remove(lbUsers.SelectedItems[0]);
			}
		}

		#endregion

		#endregion

	}
}
