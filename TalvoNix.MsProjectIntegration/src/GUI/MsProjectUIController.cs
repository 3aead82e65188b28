/*
 * Keeps a lazily created singleton that holds the Schedule module license and the link to the
 * Project application controller, and routes schedule requests to it. Initialize registers the
 * nested scheduler with the job factory and hooks the cost item Schedule action. Main-form
 * commands and that action both reach the static ActivateProject, which checks the job, tracks the
 * last active job and, unless the call is silent, asks the user before calling the instance
 * ActivateProject. A failed activation checks the license back in, shows the stored error and
 * drops the singleton, so the next Instance access builds a new one. SaveFromProject keeps at most
 * one save queued on the GUI thread.
 */
using System.Windows.Forms;

using TalvoNix.CostItemServices.GUI;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;				
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.MsProjectIntegration.GUI
{
	public partial class MsProjectUIController
	{
		private static readonly Scheduler mScheduler = new Scheduler();
		public const string MicrosoftProject = "Microsoft Project";

		private static MsProjectUIController mInstance = null;
		/// <summary>
		/// Last job passed to the static ActivateProject; switching to a different job forces
		/// activation.
		/// </summary>
		private static Job mActiveJob;

		private bool mInitialized = false;
		/// <summary>
		/// True while a save is queued, so repeated SaveFromProject calls before SaveJob runs queue
		/// only one save.
		/// </summary>
		private bool mSaveInvoked;

		private MsProjectUIController()
		{
			// Without the Schedule module, no license is checked out and mInitialized stays false;
			// the purchase prompt is stored as the error to show when activation later fails.
			if(SecurityManager.Instance.HasModule(ModuleFlags.Schedule))
			{
				if(CheckOutSchedulingLicense())
				{
					mInitialized = MsProjectAppController.Instance.Init();
				}
			}
			else
			{
				MsProjectAppController.mCouldNotInitializeError=UIContent.ScheduleProjectModulePurchasePrompt;
			}

		}
		
		public static void Initialize()
		{
			// Register Scheduler
			JobFactory.GetFactory().AddScheduler(mScheduler);

			InitializeMSProjectActions();
		}

		/// <summary>
		/// On success marks the schedule as in use in the dialog manager; on failure shows the
		/// license message and returns false.
		/// </summary>
		private bool CheckOutSchedulingLicense()
		{
			string message;

			if(SecurityManager.Instance.CheckOut(out message, ModuleFlags.Schedule))
			{
				DialogManager.Instance.mIsProjectScheduleInUse = true;
				return true;
			}

			ErrorHandler.Instance.ShowError(UIContent.Attention, UIContent.LicenseNotAvailableForm, message);
			return false;
		}
		
		private void CheckInSchedulingLicense()
		{
			SecurityManager.Instance.CheckIn(ModuleFlags.Schedule);
			DialogManager.Instance.mIsProjectScheduleInUse = false;
			string message;
			SecurityManager.Instance.CheckOutFeaturesAlreadyInUse(out message);
		}

		protected internal void SaveFromProject()
		{
			if(!mSaveInvoked)
			{
				mSaveInvoked = true;
				GuiThreadInvoker.BeginInvoke(new System.Windows.Forms.MethodInvoker(SaveJob));
			}
		}
		
		private void SaveJob()
		{
			try
			{
				((IMainDialog)(object)GuiThreadInvoker.ActiveMainDialog).SaveViaGUI(false);
			}
			finally
			{
				// Cleared in finally so that a save that throws does not block later saves from
				// being queued.
				mSaveInvoked = false;
			}
		}

		#region Public Properties
		public static MsProjectUIController Instance
		{
			get
			{
				if(mInstance == null)
				{
					// The first access runs the constructor, which may check out a license and
					// initialize the application controller.
					mInstance = new MsProjectUIController();
				}

				return mInstance;
			}
		}
		#endregion

		#region Action Handling

		public static void InitializeMSProjectActions()
		{
			// CostItem Actions
			Action action = ActionRepository.Instance.GetAction(typeof(CostItemFactoryActionConsumer),
				"Schedule");

			if(action != null)
			{
				action.ExecuteHandler += HandleSchedule;
			}
		}
		
		private static void HandleActivateProject(Form mainDialog, bool focusSchedule)
		{
			ActivateProject(((IMainDialog) mainDialog).CheckCurrentOpenJob(), focusSchedule, true);
		}
		#endregion

		#region Action Event Handlers

		public static void HandleSchedule(object sender, ActionEventArgs e)
		{
			ActivateProject(((BusinessObjectActionEventArgs)e).Job, false, false);
		}
		#endregion

		#region Handle Action Events

		private static void ActivateProject(Job job, bool focusSchedule, bool silent)
		{
			if(ValidActionEvent(job))
			{
				bool requestFocus = false;
				// A job that differs from the stored one (by !=) sets requestFocus, so the first
				// request for a new job always activates.
				if(mActiveJob != job)
				{
					mActiveJob = job;
					requestFocus = true;
				}

				// Activate Project if:
				//	  The project editor system is not activated.
				//	  The view schedule link is clicked.
				//	  We have changed the active job.
				if(requestFocus || focusSchedule ||
					!MsProjectAppController.IsInitialized || !MsProjectAppController.Instance.Visible)
				{
					// Silent calls come from the main-form commands; the cost item action asks for
					// confirmation first.
					if(silent)
					{
						Instance.ActivateProject(job);
					}
					else if(BusinessObjectManager.Instance.GetConfirmationFromUser("ViewScheduleForCostItem", UIContent.ScheduleViewQuestion, (BusinessObject)null, true, true))
					{
						Instance.ActivateProject(job);
					}
				}
			}
		}

		private static bool ValidActionEvent(Job job)
		{
			// Callers must pass a non-null job, because the job is dereferenced here.
			return job.IsActiveScheduler(MicrosoftProject) && !job.IsSnapshot;
		}
		#endregion

		#region Logic Methods
		public static bool IsInitialized
		{
			get
			{
				// False before the first Instance access and after Dispose or a failed activation
				// has cleared mInstance.
				return mInstance != null && mInstance.mInitialized;
			}
		}

		internal void Dispose()
		{
			// Checks the license in and clears the singleton; any exception is swallowed so
			// shutdown continues.
			try
			{
				this.CheckInSchedulingLicense();
				
				mInstance = null;
				mInitialized = false;
			}
			catch
			{}
		}

		private void ActivateProject(Job job)
		{
			var bAppActivated = false;
			try
			{
				if(mInitialized)
				{
					// A license is checked out again on each activation attempt, not just in the
					// constructor.
					if (this.CheckOutSchedulingLicense())
					{
						if ( MsProjectArbitrator.Instance.ActivateProject(job) )
						{
							bAppActivated = true;
						}
					}
				}
			}
			catch(System.Exception ex)
			{
				LogManager.Log(ex);
			}
			finally {
				// Reached when the controller is uninitialized, the checkout fails, the arbitrator
				// returns false or an exception was logged; each case checks the license in, shows
				// the stored error and discards this instance.
				if(!bAppActivated)
				{
					this.CheckInSchedulingLicense();
					ErrorHandler.Instance.ShowError(UIContent.Attention, UIContent.MsProjectErrorCouldNotInitialize, MsProjectAppController.mCouldNotInitializeError);
					this.Dispose();
					mInstance = null;
				}
			}
		}
		#endregion

	}
}
