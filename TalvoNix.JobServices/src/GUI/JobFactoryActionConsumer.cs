/*
 * Action consumer for the job factory. It adjusts when job actions are enabled or visible, and
 * carries out loading, closing, deleting, creating and upgrading jobs. Enable and visibility
 * checks first defer to the base consumer and only ever narrow its answer. Loading and closing
 * walk the selected jobs one at a time, and after a failure the user can stop the rest. Deletion
 * and creation go through the nested helper classes, which can also be called statically from
 * elsewhere. Upgrade selection temporarily sets static flags on JobRegisterDialog and resets them
 * afterward.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Linq;
using TalvoNix.DataAccess;
using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;
using Action = TalvoNix.SecurityServices.Action;
using AppConfiguration = TalvoNix.UtilityServices.Configuration.AppConfiguration;

namespace TalvoNix.JobServices.GUI
{
	public class JobFactoryActionConsumer : BusinessObjectFactoryActionConsumer
	{
		/// <summary>
		/// Loading more than this many selected jobs at once asks for confirmation first.
		/// </summary>
		private const int LoadJobWarningThreshold = 5;

		public JobFactoryActionConsumer( JobFactory factory ) : base( factory )
		{
		}

        #region IActionHandler Members

        public override bool IsActionEnabled( Action action, TalvoNix.SecurityServices.ActionEventArgs e )
        {
			BusinessObjectActionEventArgs args = ( BusinessObjectActionEventArgs ) e;
			bool isEnabled = base.IsActionEnabled( action, e );
            return IsActionEnabledByActionIdentifier(action.Identifier, isEnabled, args);
        }

        /// <summary>
        /// A base result of false always wins; this method can only turn an enabled action off.
        /// FileLoad needs at least one unloaded selected job, and FileClose at least one loaded
        /// one.
        /// </summary>
        internal bool IsActionEnabledByActionIdentifier(string actionIdentifier, bool defaultIsEnabled, BusinessObjectActionEventArgs args)
        {
            if (!defaultIsEnabled)
                return false;

            bool isEnabled = defaultIsEnabled;

            if (actionIdentifier == "FileLoad")
            {
                isEnabled = IsAnyLoadedOrUnloaded(args, false);
            }
            else if (actionIdentifier == "FileClose")
            {
                isEnabled = IsAnyLoadedOrUnloaded(args, true);
            }
            else if (actionIdentifier == "EditCut" || actionIdentifier == "EditCopy")
            {
                // Default to false since some of these conditions won't exist on all
                // form views.  To be specific, there must be a view that
                // - Does not support the cell block select feature
                // OR
                // - Has an edit control that does not implement the Cut/Copy actions
                isEnabled = false;
				// Cut and copy are allowed when the view supports block selection, or when the
				// active editor is an editable TextEdit holding text. Without a view they stay
				// disabled.
				var activeEditor = args.View != null ? args.View.ActiveEditor as DevExpress.XtraEditors.TextEdit : null;
                if (args.View != null)
                {
                    if (args.View.GridControlEx.IsBlockSelectEnabled)
                    {
                        isEnabled = true;
                    }
                    else if (activeEditor != null && activeEditor.Properties.Editable && !string.IsNullOrEmpty(activeEditor.Text) && !string.IsNullOrEmpty(activeEditor.Text))
                    {
                        isEnabled = true;
                    }
                }
            }
            return isEnabled;
        }

        /// <summary>
        /// Returns true as soon as one selected job's IsLoaded equals isSeekingLoaded. An empty
        /// selection gives false.
        /// </summary>
        private bool IsAnyLoadedOrUnloaded( BusinessObjectActionEventArgs args, bool isSeekingLoaded )
        {
            bool retVal = false;
            if ( !args.IsEmptySelection )
            {
				foreach ( Job job in args.SelectedObjects )
				{
					if ( job.IsLoaded == isSeekingLoaded )
					{
						retVal = true;
						break;
					}
				}
            }
            return retVal;
        }

		public override bool IsActionVisible( Action action, TalvoNix.SecurityServices.ActionEventArgs e )
		{
			bool isVisible = base.IsActionVisible( action, e );

			if ( isVisible )
			{
				// UpgradeAllJobs hides when the factory reports nothing to upgrade. UpgradeJobs
				// must also pass the stricter HasAnyJobsToUpgrade check.
				if ( ( ( e.Action.Identifier == "UpgradeAllJobs" || e.Action.Identifier == "UpgradeJobs" ) && JobFactory.GetFactory().HasJobsToUpgrade() == false ) ||
					 ( ( e.Action.Identifier == "UpgradeJobs" ) && HasAnyJobsToUpgrade() == false ) )
				{
					isVisible = false;
				}
			}
			return isVisible;
		}

		public bool HasAnyJobsToUpgrade()
		{
			// Looks only at jobs returned for the IsTemplate=false query, and is true if any of
			// them needs an upgrade.
			return JobFactory.GetFactory().GetBusinessObjects( BidMaster.Instance, "IsTemplate", false ).OfType<Job>().Any( x => x.IsUpgradeNeeded );
		}
		#endregion

		/// <summary>
		/// Loads one job and opens its default form in the dialog that MakeJobVisible returns. It
		/// returns true when Load produced a job, even if no main dialog was given and so no form
		/// opened. A null job returns false.
		/// </summary>
		public static bool LoadJobWithDefaultForm( Job job, IManagedMainDialog mainDialog )
		{
			if ( job == null )
			{
				return false;
			}

			bool loaded = false;

			try
			{
				// When loading a job by using this, this method needs to send
				// notifications after the job is finished loading and the main
				// dialog has been switched to the new job.  So, suppress the
				// load-finish notification and do it manually.  This prevents
				// multiple identical network notifications from going out to the
				// notification server (one for load finished and another for
				// switching jobs), too.
				job.SuppressLoadFinishNotification = true;
				Job loadedJob = job.Load();
				if ( loadedJob != null )
				{
					loaded = true;
					// Make the loaded job visible.
					IManagedMainDialog mainDialogToUse = mainDialog == null ? null : mainDialog.MakeJobVisible( loadedJob );

					if ( mainDialogToUse != null )
					{
						// Now launch the job's default form.
						mainDialogToUse.ShowDefaultForm( job );
					}
				}
			}
			finally
			{
				// Always cleared, even if Load throws, so later loads notify normally. The single
				// finish notification is sent only for a successful load.
				job.SuppressLoadFinishNotification = false;
				if ( loaded )
				{
					// Since this method MUST be called from the UI layer, using a
					// static BusinessObjectRequestManager method is safe.
					BusinessObjectRequestManager.SendLocalJobOperationStatusNotification( true, job.UID, JobOperationStatus.OperationFlags.IsLoadFinished, true );
				}
			}

			return loaded;
		}

		internal void HandleActionLoad( object sender, BusinessObjectActionEventArgs e )
		{
			
			int cnt = e.SelectedObjectCount;
			// With the threshold of 5, selecting 6 jobs prompts and selecting 5 does not. No is
			// the default button, so pressing Enter cancels the whole load.
			if ( cnt > LoadJobWarningThreshold )
			{
				string messageTitle = string.Format( UIContent.JobFactoryActionConsumerPromptLoadMultipleJobsTitle, cnt );
				string messageText = string.Format( UIContent.JobFactoryActionConsumerPromptLoadMultipleJobsText,
					cnt );

				MessageBoxIcon msgBoxIcon = MessageBoxIcon.Exclamation;
				DialogResult result = Utility.MessageBoxShow( e.ParentForm, messageText, messageTitle, MessageBoxButtons.YesNo, msgBoxIcon, MessageBoxDefaultButton.Button2 );
				if ( DialogResult.No == result )
				{
					return;
				}
			}

			for ( int i = 0; i < cnt; ++i )
			{
				Job job = (Job)e.SelectedObjects[ i ];

				// Jobs already loaded are skipped. After a failed load the user is asked whether
				// to continue, except on the last job. For example, with 3 jobs a failure on the
				// second prompts, but a failure on the third does not.
				if ( job.IsLoaded == false )
				{
					if ( !LoadJobWithDefaultForm( job, e.GetMainDialog() as IManagedMainDialog ) )
					{
						if ( i < ( cnt - 1 ) )
						{
							string messageTitle = UIContent.JobFactoryActionConsumerPromptLoadRemainingTitle;

							string messageText = string.Format( UIContent.JobFactoryActionConsumerPromptLoadRemainingText, job.Code );

							DialogResult result = Utility.MessageBoxShow( e.ParentForm, messageText, messageTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2 );
							if ( DialogResult.No == result )
							{
								return;
							}
						}
					}
				}
			}
		}

		internal void HandleActionClose( object sender, BusinessObjectActionEventArgs e )
		{
			ArrayList jobsToBeSaved = new ArrayList();

			foreach ( Job job in e.SelectedObjects )
			{
				// Only loaded jobs whose forms all closed take part; a job whose forms could not
				// be closed is skipped entirely.
				if ( job.IsLoaded == true && DialogManager.Instance.CloseAllForms( job ) )
				{
					jobsToBeSaved.Add( job );
				}
			}

			// The chosen jobs are saved together first; if that save does not report success, none
			// of them is closed.
			if ( jobsToBeSaved.Count > 0 && CheckListBoxController.Instance.SaveJob( ( Job[] ) jobsToBeSaved.ToArray( typeof( Job ) ), null, false ) )
			{
				for ( int i = 0; i < jobsToBeSaved.Count; ++i )
				{
					Job job = (Job)jobsToBeSaved[i];

					// A failed close prompts to continue only when more jobs remain, and No stops
					// the remaining closes.
					if ( !job.Close() && ( i < ( jobsToBeSaved.Count - 1 ) ) )
					{
						string messageTitle = UIContent.JobFactoryActionConsumerPromptCloseRemainingTitle;
						string messageText = string.Format( UIContent.JobFactoryActionConsumerPromptCloseRemainingText, job.Code );

						DialogResult result = Utility.MessageBoxShow( e.ParentForm, messageText, messageTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2 );
						if ( DialogResult.No == result )
						{
							break;
						}
					}
				}
			}
		}

		protected override void HandleActionDelete( object sender, BusinessObjectActionEventArgs e )
		{
			JobDeleteHelper.PromptDeleteJobs( e.SelectedObjects );
		}

		protected override void HandleActionNew( object sender, BusinessObjectActionEventArgs e )
		{
			JobCreationHelper.CreateNewJob();
		}

		private void ShowJobStatusDialog(object sender, EventArgs e)
		{
			DialogManager.Instance.ShowRegisterDialog( BidMaster.Instance, JobStatusFactory.GetFactory() );
		}

		private void HandleUpgradeAllJobs( object sender, EventArgs e )
		{
			JobFactory.GetFactory().UpgradeAllJobs( true );
		}

		private void HandleUpgradeJobs( object sender, ActionEventArgs e )
		{
			if ( JobFactory.GetFactory().HasJobsToUpgrade() )
			{
				try
				{
					// The register dialog is limited to jobs whose AppVersion is below the current
					// version. The static flags switch that dialog into upgrade-selection mode
					// while it is shown.
					Filter selectionFilter = new Filter();
					selectionFilter.AddCondition( "AppVersion", Condition.OperatorType.LESS_THAN, AppConfiguration.CurrentVersion );
					JobRegisterDialog.SummaryOfPurpose = UIContent.PromptUpgradeJobs;
					JobRegisterDialog.IsJobUpgradeSelectionDialog = true;
					SelectionRegister sr = DialogManager.Instance.ShowSelectionRegisterDialog( BidMaster.Instance, JobFactory.GetFactory(), true, e.ParentForm, selectionFilter );
					if ( sr != null && !sr.Cancelled )
					{
						// Only rows that are Job instances are used, and they are passed on by
						// code.
						ArrayList selectedJobCodes = new ArrayList( sr.SelectedRows.OfType<Job>().Select( x => x.Code ).ToList() );
						JobFactory.GetFactory().UpgradeSpecificJobs( selectedJobCodes );
					}
				}
				finally
				{
					// Reset in finally, so the next register dialog opens in normal mode even if
					// the selection or upgrade throws.
					JobRegisterDialog.SummaryOfPurpose = string.Empty;
					JobRegisterDialog.IsJobUpgradeSelectionDialog = false;
				}
			}
			else
			{
				Utility.MessageBoxShow( UIContent.JobFactoryUpgradeJobsCompleteText, UIContent.JobFactoryUpgradeJobsCompleteTitle, MessageBoxButtons.OK, MessageBoxIcon.None );
			}
		}

		public class JobCreationHelper
		{
			public static void CreateNewJob()
			{
				const bool throwOnError = true;
				// The new-job dialog opens only when loading the HDLibrary job returns a job; the
				// using block disposes the dialog after it closes.
				if ( Job.LoadJob( "HDLibrary", throwOnError ) != null )
				{
					using ( JobRecordDialog newDialog = new JobRecordDialog() )
					{
						newDialog.ShowDialog();
					}
				}
			}

			public static void CreateTemplateJob()
			{
				const bool throwOnError = true;
				if ( Job.LoadJob( "HDLibrary", throwOnError ) != null )
				{
					using ( TemplateJobRecordDialog newDialog = new TemplateJobRecordDialog() )
					{
						newDialog.ShowDialog();
					}
				}
			}
		}

		/// <summary>
		/// Helper class to control deleting jobs (both template & non-template) from
		/// the factory.
		/// </summary>
		public class JobDeleteHelper
		{
			public static void PromptDeleteTemplateJobs( ArrayList templateJobs )
			{
				string msg = UIContent.JobFactoryActionConsumerPromptDeleteTemplateJobsText;
				PromptDeleteJobs( templateJobs, msg );
			}

			public static void PromptDeleteJobs( ArrayList jobs )
			{
				string msg = UIContent.JobFactoryActionConsumerPromptDeleteText;
				PromptDeleteJobs( jobs, msg );
			}

			/// <summary>
			/// With several jobs, a checklist with every code preselected lets the user untick some
			/// before deleting. A single job is deleted directly, and an empty list does nothing.
			/// </summary>
			private static void PromptDeleteJobs( ArrayList jobs, string message )
			{
				int cnt = jobs.Count;
				if ( cnt > 1 )
				{
					List<string> codesWithSnapshots = jobs.Cast<Job>().Where( job => JobSnapshotManager.Instance.HasJobSnapshots( job.Code )).Select( job => job.Code ).ToList();

					// Only the first job decides the title, so a mixed selection is titled by
					// whatever comes first.
					bool hasTemplateSelected = ((Job)jobs[0]).IsTemplate;

					CheckListBoxDialog form = new CheckListBoxDialog( false, hasTemplateSelected ? UIContent.JobFactoryActionConsumerPromptDeleteTemplatesTitle : UIContent.JobFactoryActionConsumerPromptDeleteTitle );
					// When any selected job has snapshots, the snapshot warning replaces the
					// caller's message rather than adding to it.
					if ( codesWithSnapshots.Count > 0 )
					{
						// If one or more of them has snapshots, include that information
						// so the user will know what the consequences will be.
						StringBuilder text = new StringBuilder();
						text.AppendLine( UIContent.JobFactoryActionConsumerPromptDeleteWithSnapshotsText );
						form.lblMessage.Text = text.ToString();
					}
					else
					{
						// Else, use the default message.
						form.lblMessage.Text = message;
					}

					foreach ( Job job in jobs )
					{
						form.chkListJob.Items.Add( job.Code );
					}
					form.SelectAll();
					if ( form.ShowDialog() == DialogResult.OK )
					{
						foreach ( string code in form.chkListJob.CheckedItems )
						{
							// Checked entries are codes, so each job is looked up again; a code
							// the factory no longer knows is skipped.
							Job job = JobFactory.GetFactory().GetJob( code );
							if ( job != null )
							{
                                job.DeleteFromGUI(false);
							}
						}
					}
				}
				else if ( cnt == 1 )
				{
                    Job job = (Job)jobs[0];
                    // The single-job path passes true to DeleteFromGUI, while the checklist path
                    // passes false.
                    job.DeleteFromGUI(true);
				}
			}
		}
	}
}
