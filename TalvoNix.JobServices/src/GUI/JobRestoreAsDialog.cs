/*
 * Collects the options for restoring a job under a new code: the job code, an optional custom
 * archive path, which related data to copy, and whether to include the job in connected analytics.
 * The constructor wires the handlers, sets the defaults and hides controls depending on deployment
 * mode and the template flag. On OK, both the code and the path are validated, and any failure
 * sets mCancelClosing so the Closing handler keeps the dialog open. Only a fully valid submission
 * copies control values into the fields that the public properties return.
 */
using System;
using System.Windows.Forms;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices.GUI
{
	public class JobRestoreAsDialog : TalvoNix.UserInterface.JobRestoreAsForm
	{
		/// <summary>
		/// HandleJobPathClicked tells which layout is showing by comparing the current height with
		/// SimpleHeight, so any other height counts as expanded.
		/// </summary>
		private const int SimpleHeight = 200;
		private const int AdvancedHeight = 285;

		/// <summary>
		/// The link reads "&gt;&gt;" while the path section is hidden and "&lt;&lt;" while it is
		/// shown.
		/// </summary>
		private static readonly string SimpleText = String.Format("{0} >>", UIContent.JobRecordDialogAutoArchiveShow);
		private static readonly string AdvancedText = String.Format("{0} <<", UIContent.JobRecordDialogAutoArchiveHide);

		/// <summary>
		/// Shows the Restore As dialog in a mode where it lets the user specify all
		/// its options.
		/// </summary>
		public JobRestoreAsDialog(String customCaption)
			: this(customCaption, false)
		{
		}

		/// <summary>
		/// isTemplate hides both the job path option and the analytics checkbox.
		/// </summary>
		public JobRestoreAsDialog(string customCaption, bool isTemplate)
		{
			btnOk.Click += new System.EventHandler(this.btnOk_Click);
			btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.JobRestoreAsDialog_Closing);

			// check all options
			chkCopyCostDetails.Checked = true;
			chkCopyPBSChangesLog.Checked = true;
			chkCopyQuoteRelated.Checked = true;

			chkCopyCostDetails.Visible = true;
			chkCopyPBSChangesLog.Visible = true;
			chkCopyQuoteRelated.Visible = true;

			// hide the JobPath option in network version of product
			// since the path will allways link back to the parent job
			// in the network share folder
			if(AppConfiguration.Instance.IsNetworkDeployment || isTemplate)
			{
				// When hidden, the toggle and browse handlers are never attached, so the path
				// section cannot be expanded.
				linkLabelJobPath.Visible = false;
			}
			else
			{
				this.linkLabelJobPath.Click += new EventHandler(this.HandleJobPathClicked);
				this.btnBrowse.Click += new EventHandler(this.HandleBrowseButtonClicked);
			}

			if(isTemplate || AppConfiguration.Instance.IsStandaloneDeployment)
			{
				chkAutoIncludeJobToConnectedAnalytics.Visible = false;
			}
			else
			{
				var consumerType = AppConfiguration.Instance.IsCloudDeployment ? UIContent.AccessibleObjectConnectedAnalytics : UIContent.DataWarehouse;
				chkAutoIncludeJobToConnectedAnalytics.Text = string.Format(UIContent.AutoupdateJobInConnectedAnalytics, consumerType);
				// The checkbox is enabled only when the server reports at least one connected
				// consumer for this request name, and only then is the saved preference applied
				// and tracked.
				chkAutoIncludeJobToConnectedAnalytics.Enabled = BusinessObjectFactory.ServerProxy.CheckForConnectedConsumers("JobConsolidationServerRequest") > 0;
				if(chkAutoIncludeJobToConnectedAnalytics.Enabled)
				{
					chkAutoIncludeJobToConnectedAnalytics.Checked = UserPreferences.AutoIncludeJobInConnectedAnalytics;
					chkAutoIncludeJobToConnectedAnalytics.CheckedChanged += this.HandleCheckAutoUpdateInConnectedAnalytics;
				}
			}
			// The dialog always opens collapsed, with the path controls hidden.
			this.Height = SimpleHeight;
			this.linkLabelJobPath.Text = SimpleText;
			this.label1.Visible = this.txtCustomPath.Visible = this.btnBrowse.Visible = false;

			this.mCustomCaption = customCaption;
			this.mCaptionController.CustomizeFormCaption += new CustomizeCaptionEventHandler(this.mCaptionController_CustomizeFormCaption);
		}

		/// <summary>
		/// The preference is written on every toggle, so pressing Cancel afterwards does not undo
		/// it.
		/// </summary>
		private void HandleCheckAutoUpdateInConnectedAnalytics(object sender, EventArgs e)
		{
			UserPreferences.AutoIncludeJobInConnectedAnalytics = this.chkAutoIncludeJobToConnectedAnalytics.Checked;
		}


		public string JobCode
		{
			get
			{
				return this.mJobCode;
			}
		}

		public string CustomPath
		{
			get
			{
				return this.mCustomPath;
			}
		}

		public bool CopyCostDetails
		{
			get
			{
				return this.mCopyCostDetails;
			}
		}

		public bool CopyPriceChanges
		{
			get
			{
				return this.mCopyPriceChanges;
			}
		}

		public bool CopyQuoteRelated
		{
			get
			{
				return this.mCopyQuoteRelated;
			}
		}

		/// <summary>
		/// Assigned only by a successful OK.
		/// </summary>
		public bool AutoIncludeJobToConnectedAnalytics { get; set; }


		/// <summary>
		/// Always returns the caption given to the constructor and ignores proposedCaption.
		/// </summary>
		private String mCaptionController_CustomizeFormCaption(CaptionController sender,
			System.Windows.Forms.Form form, String proposedCaption)
		{
			return this.mCustomCaption;
		}

		private void btnOk_Click(object sender, System.EventArgs e)
		{
			// The flag is reset first so a failed earlier attempt does not block this one. Both
			// checks run even if the code fails, so a bad path is reported as well. For example, a
			// valid code with an invalid path nulls the path, shows the error, sets the flag and
			// stores nothing.
			mCancelClosing = false;
			string jobCode = this.txtCode.Text.Trim();

			if(!JobValidationUtilities.ValidateJobCode(jobCode, true) )
			{
				this.txtCode.Focus();
				mCancelClosing = true;
			}

			string path = this.txtCustomPath.Text.Trim();
			ValidationResult shellResult = new ValidationResult();
			if(!Utility.ValidateAutoArchiveFilename(null, ref path, shellResult, false))
			{
				path = null;
				ErrorHandler.Instance.ShowAttentionValidationError(UIContent.Attention,
					UIContent.JobRestoreAsDialogInvalidFileNameText, shellResult);
				mCancelClosing = true;
			}

			if(!mCancelClosing)
			{
				mJobCode = jobCode;
				// An empty path means no custom path and is stored as null.
				mCustomPath = (path == String.Empty) ? null : path;
				mCopyCostDetails = this.chkCopyCostDetails.Checked;
				mCopyPriceChanges = this.chkCopyPBSChangesLog.Checked;
				mCopyQuoteRelated = this.chkCopyQuoteRelated.Checked;
				this.AutoIncludeJobToConnectedAnalytics = this.chkAutoIncludeJobToConnectedAnalytics.Checked;
			}
		}

		private void HandleJobPathClicked(object sender, EventArgs e)
		{
			// At 200 the dialog grows to 285 and shows the path controls. Otherwise it collapses
			// and clears the path, so a hidden value is never submitted.
			if (this.Size.Height == SimpleHeight)
			{
				this.Size = new System.Drawing.Size(this.Size.Width, AdvancedHeight);
				this.linkLabelJobPath.Text = AdvancedText;
				this.label1.Visible = this.txtCustomPath.Visible = this.btnBrowse.Visible = true;
			}
			else
			{
				this.Size = new System.Drawing.Size(this.Size.Width, SimpleHeight);
				this.linkLabelJobPath.Text = SimpleText;
				this.txtCustomPath.Text = "";
				this.label1.Visible = this.txtCustomPath.Visible = this.btnBrowse.Visible = false;
			}
		}

		private void HandleBrowseButtonClicked(object sender, EventArgs e)
		{
			string filePath = Utility.PromptForAutoArchivePath(this, this.txtCustomPath.Text);

			// A null result leaves the current text unchanged.
			if(filePath != null)
			{
				this.txtCustomPath.Text = filePath;
			}
		}

		private void btnCancel_Click(object sender, System.EventArgs e)
		{
			// Clearing the flag lets Cancel close the dialog even after a failed OK.
			mCancelClosing = false;
		}

		private void JobRestoreAsDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = mCancelClosing;
		}

		/// <summary>
		/// Set by the button handlers and read in the Closing handler.
		/// </summary>
		private bool mCancelClosing;
		private string mJobCode;
		private string mCustomPath;
		private string mCustomCaption;
		/// <summary>
		/// The copy flags default to true, matching the checkboxes ticked in the constructor.
		/// </summary>
		private bool mCopyCostDetails = true;
		private bool mCopyPriceChanges = true;
		private bool mCopyQuoteRelated = true;
	}
}
