using System;
using System.ComponentModel;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices.GUI
{
	/// <summary>
	/// Summary description for JobRestoreFromTemplateDialog.
	/// </summary>
	public class JobRestoreFromTemplateDialog : JobRestoreFromTemplateForm
	{
		#region ' Fields '

			private bool mCancelClosing;

			private string mJobCode;
			private string mJobDescription;
			private string mCustomCaption;
			private bool mCopyCostDetails;
			private bool mCopyPriceChanges;
			private bool mCopyQuoteRelated;
			private bool mAutoUpdateJobInConnectedAnalytics;

			private static readonly string SimpleText = string.Format("{0} >>", UIContent.JobRecordDialogAutoArchiveShow);
			private static readonly string AdvancedText = string.Format("{0} <<", UIContent.JobRecordDialogAutoArchiveHide);

		#endregion

		#region ' Public Properties '

			/// <summary>
			/// Obtains the new job code specified for the template job.
			/// </summary>
			/// <returns>The job code to assign to the template job.</returns>
			public string JobCode
			{
				get
				{
					return mJobCode;
				}
			}

			/// <summary>
			/// Obtains the job description specified for the template job.
			/// </summary>
			/// <returns>The job description to assign to the template job.</returns>
			public string JobDescription
			{
				get
				{
					return mJobDescription;
				}
			}

			/// <summary>
			/// Determines if cost details from the job template should be copied to the new job record.
			/// </summary>
			public bool CopyCostDetails
			{
				get
				{
					return mCopyCostDetails;
				}
			}

			/// <summary>
			/// Determines if price changes from the job template should be copied to the new job record.
			/// </summary>
			public bool CopyPriceChanges
			{
				get
				{
					return mCopyPriceChanges;
				}
			}

			/// <summary>
			/// Determines if quote related cost details from the job template should be copied to the new job record.
			/// </summary>
			public bool CopyQuoteRelated
			{
				get
				{
					return mCopyQuoteRelated;
				}
			}

			/// <summary>
			/// Determines if job is to be automatically included in consolidation subscription.
			/// </summary>
			public bool AutoUpdateJobInConnectedAnalytics
			{
				get
				{
					return mAutoUpdateJobInConnectedAnalytics;
				}
			}

		#endregion

		#region ' Constructors '

			/// <summary>
			/// Default constructor.
			/// </summary>
			public JobRestoreFromTemplateDialog(string customCaption, string jobDescription)
			{
				// Cost details and quote-related items start selected; OK always sets cost details
				// to true and takes the quote-related value from the checkbox.
				mCopyCostDetails = true;
				mCopyQuoteRelated = true;
				btnOk.Click += new System.EventHandler(btnOk_Click);
				btnCancel.Click += new System.EventHandler(btnCancel_Click);
				// Closing is cancelled or allowed based on mCancelClosing, which the OK and Cancel
				// click handlers set before the form closes.
				this.Closing += new CancelEventHandler(JobRestoreAsTemplate_Closing);

				mJobDescription = txtDescription.Text = jobDescription;

				chkCopyQuoteRelated.Checked = true;
				chkCopyQuoteRelated.Visible = true;

				// A standalone deployment has no connected analytics, so the auto-include option
				// is hidden and stays unchecked.
				if (AppConfiguration.Instance.IsStandaloneDeployment)
				{
					chkAutoIncludeJobToConnectedAnalytics.Visible = false;
				}
				else
				{
					string analyticsName = AppConfiguration.Instance.IsCloudDeployment ? UIContent.AccessibleObjectConnectedAnalytics : UIContent.DataWarehouse;
					chkAutoIncludeJobToConnectedAnalytics.Text = string.Format(UIContent.AutoupdateJobInConnectedAnalytics, analyticsName);
					// The option can only be used when the server reports at least one connected
					// consumer for job consolidation requests.
					chkAutoIncludeJobToConnectedAnalytics.Enabled = BusinessObjectFactory.ServerProxy.CheckForConnectedConsumers("JobConsolidationServerRequest") > 0;

					if (chkAutoIncludeJobToConnectedAnalytics.Enabled)
					{
						chkAutoIncludeJobToConnectedAnalytics.Checked = UserPreferences.AutoIncludeJobInConnectedAnalytics;
						// The handler is attached after the saved preference is loaded, so loading
						// it does not write the preference back.
						chkAutoIncludeJobToConnectedAnalytics.CheckedChanged += new System.EventHandler(HandleCheckAutoUpdateInConnectedAnalytics);
					}
				}

				mCustomCaption = customCaption;
				mCaptionController.CustomizeFormCaption += new CustomizeCaptionEventHandler(mCaptionController_CustomizeFormCaption);
			}
		#endregion

		#region ' Methods '

			private void HandleCheckAutoUpdateInConnectedAnalytics(object sender, System.EventArgs e)
			{
				// Changing the checkbox saves the preference right away, even if the dialog is
				// then cancelled.
				UserPreferences.AutoIncludeJobInConnectedAnalytics = chkAutoIncludeJobToConnectedAnalytics.Checked;
			}

			private string mCaptionController_CustomizeFormCaption(CaptionController sender, System.Windows.Forms.Form form, string proposedCaption)
			{
				// The caption passed to the constructor always replaces the proposed caption.
				return mCustomCaption;
			}

			private void btnOk_Click(object sender, System.EventArgs e)
			{
				// This is reset first so that an earlier failed attempt does not block closing
				// after a valid entry.
				this.mCancelClosing = false;
				string code = txtCode.Text.Trim();

				if (!JobValidationUtilities.ValidateJobCode(code, true))
				{
					txtCode.Focus();
					// An invalid code keeps the dialog open with focus on the code box. The values
					// below are still stored, but the dialog stays open.
					mCancelClosing = true;
				}

				this.mJobCode = code;
				this.mCopyCostDetails = true;
				this.mCopyPriceChanges = false;
				this.mCopyQuoteRelated = false;
				this.mJobDescription = this.txtDescription.Text.Trim();
				// This overrides the false set above, so the checkbox decides the final value.
				this.mCopyQuoteRelated = chkCopyQuoteRelated.Checked;
				this.mAutoUpdateJobInConnectedAnalytics = chkAutoIncludeJobToConnectedAnalytics.Checked;
			}

			private void btnCancel_Click(object sender, System.EventArgs e)
			{
				this.mCancelClosing = false;
			}

			private void JobRestoreAsTemplate_Closing(object sender, CancelEventArgs e)
			{
				e.Cancel = mCancelClosing;
			}

		#endregion

	}
}
