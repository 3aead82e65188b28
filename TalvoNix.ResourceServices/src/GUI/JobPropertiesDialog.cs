using System;
using System.Windows.Forms;
using TalvoNix.JobServices;
using TalvoNix.UserInterface;

namespace TalvoNix.ResourceServices.GUI
{
	/// <summary>
	/// The job properties window, in the form that its callers use: the job's schedule logins
	/// (ScheduleLoginFactory opens this window to edit them), in a register grid whose edits reach
	/// the logins as they are made. Closing it with OK after the schedule logins changed raises
	/// RecalculatePlugDays, so that the plug days of the job's rolled-up cost items are calculated
	/// again against the schedule (the cost item actions listen to it).
	/// </summary>
	public partial class JobPropertiesDialog : HDBaseForm, IRegisterDialog
	{
		public static event Action<Job> RecalculatePlugDays;

		private Job mJob;
		private BusinessObjectFactory mFactory;
		private RegisterController mRegisterController;
		private bool mIsScheduleChanged;

		public JobPropertiesDialog()
		{
			InitializeComponent();
		}

		public void Init(Job job, BusinessObjectFactory factory)
		{
			mJob = job;
			mFactory = factory;
			mRegisterController = new RegisterController(mJob, this, mFactory, gridScheduleLogins);
			mFactory.AddBusinessObjectsChangedEventHandler(mJob, HandleScheduleLoginsChanged);
		}

		private void HandleScheduleLoginsChanged(BusinessObjectsChangedEventArgs args)
		{
			mIsScheduleChanged = true;
		}

		/// <summary>OK and Cancel close the window also when it is shown modeless.</summary>
		private void HandleButtonClick(object sender, EventArgs e)
		{
			DialogResult = ((Button)sender).DialogResult;
			Close();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (mFactory != null)
			{
				mFactory.RemoveBusinessObjectsChangedEventHandler(mJob, HandleScheduleLoginsChanged);
			}
			base.OnFormClosed(e);

			if (DialogResult == DialogResult.OK && mIsScheduleChanged)
			{
				RecalculatePlugDays?.Invoke(mJob);
			}
		}
	}
}
