/*
 * Plugs the controller into the job module's schedule-integrator interface, using the
 * MicrosoftProject constant as its product ID and reporting it as the default, non-manual
 * scheduler with no extended options. Activation and the two update commands go through the outer
 * class's static helpers. Each update first closes open editors and activates the job's project
 * without forcing focus. It then asks the arbitrator singleton to move dates or costs only if the
 * controller reports itself initialized. Export copies the job's local project file to a path the
 * user picks. The two estimate/schedule sync commands have empty bodies, and their capability
 * flags return false.
 */
using System;
using System.Windows.Forms;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.JobServices.GUI;

namespace TalvoNix.MsProjectIntegration.GUI
{
	public partial class MsProjectUIController
	{
		private class Scheduler : IScheduleIntegrator
		{
			#region IScheduleIntegrator Members

			string IScheduleIntegrator.ProductID
			{
				get { return MicrosoftProject; }
			}

			bool IScheduleIntegrator.IsDefault
			{
				get { return true; }
			}

			bool IScheduleIntegrator.IsManual
			{
				get { return false; }
			}

			bool IScheduleIntegrator.HasExtendedOptions
			{
				get { return false; }
			}

			void IScheduleIntegrator.ActivateScheduleApplication(Form mainForm)
			{
				HandleActivateProject(mainForm, true);
			}

			void IScheduleIntegrator.ExportScheduleFile(Form mainForm)
			{
				try 
				{
					Job currentJob = ((IMainDialog) mainForm).CheckCurrentOpenJob();
					// Jobs that are snapshots or that use a different scheduler are ignored
					// without a message.
					if (!ValidActionEvent(currentJob)) 
						return;
					string fileNameDefault = @currentJob.Code + ".mpp";
					string fileNameSelected;

					using (var saveDialog = new System.Windows.Forms.SaveFileDialog())
					{
						saveDialog.Filter = "Microsoft Project (*.mpp)|*.mpp";
						saveDialog.Title = DefaultRibbonCaptions.frmMainDialog_MsProjectMenuExportProjectFile;
						saveDialog.FileName = @fileNameDefault;

						if (DialogResult.OK != saveDialog.ShowDialog(mainForm)) 
							return;
						
						fileNameSelected = saveDialog.FileName;
					}

					// The server lookup uses the default name (job code plus .mpp), not the name
					// the user chose; for job code A1 it checks A1.mpp even if the user saved as
					// B.mpp.
					if(BusinessObjectFactory.JobFileExists(currentJob.Code, fileNameDefault))
					{
						// Download Latest Version
						BusinessObjectFactory.DownloadJobFile(currentJob.Code, fileNameDefault);
					}

					FileReference localFileRef = MsProjectAppController.GetProjectLocalFileReference(currentJob.Code);

					if(!localFileRef.Exists) 
					{
						Utility.MessageBoxShow(mainForm, UIContent.ErrorMicrosoftProjectFileNotFound, UIContent.Error, MessageBoxButtons.OK);
						return;
					}

					// Overwrite is allowed because the save dialog is where an existing target is
					// handled.
					System.IO.File.Copy(localFileRef.PhysicalPath, @fileNameSelected, true);
				}
				catch(Exception ex)
				{
					// Any failure, including the copy, is logged and shown to the user instead of
					// being rethrown.
					LogManager.Log(ex);
					ErrorHandler.Instance.ShowError(ex.Message, null);
				}
			}

			void IScheduleIntegrator.UpdateEstimateDatesFromSchedule(Form mainForm)
			{
				if(ActivateSchedule(mainForm))
				{
					MsProjectArbitrator.Instance.MoveDates();
				}
			}

			void IScheduleIntegrator.UpdateScheduleCostsFromEstimate(Form mainForm)
			{
				if(ActivateSchedule(mainForm))
				{
					MsProjectArbitrator.Instance.MoveCosts();
				}
			}

			void IScheduleIntegrator.UpdateEstimateFromSchedule(Form mainForm)
			{
				// Not Supported for now
			}

			void IScheduleIntegrator.UpdateScheduleFromEstimate(Form mainForm)
			{
				// Not Supported for now
			}

			bool IScheduleIntegrator.CanActivateScheduleApplication
			{
				get { return true; }
			}

			bool IScheduleIntegrator.CanExportScheduleFile
			{
				get { return true; }
			}

			bool IScheduleIntegrator.CanUpdateEstimateDatesFromSchedule
			{
				get { return true; }
			}

			bool IScheduleIntegrator.CanUpdateScheduleCostsFromEstimate
			{
				get { return true; }
			}

			bool IScheduleIntegrator.CanUpdateEstimateFromSchedule
			{
				get { return false; }
			}

			bool IScheduleIntegrator.CanUpdateScheduleFromEstimate
			{
				get { return false; }
			}
			#endregion

			/// <summary>
			/// Returns true only when every open editor closed and the controller is initialized
			/// after activation; a false result makes the update commands do nothing.
			/// </summary>
			public bool ActivateSchedule(System.Windows.Forms.Form mainForm)
			{
				bool result = false;
				if ( DialogManager.Instance.RecurseCloseEditors())
				{
					HandleActivateProject(mainForm, false);
					if(IsInitialized)
					{
						result = true;
					}
				}
				return result;
			}


		}
	}
}
