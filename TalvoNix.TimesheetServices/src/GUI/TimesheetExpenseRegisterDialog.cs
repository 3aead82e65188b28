/*
 * Lists timesheet expenses in a grid through a RegisterController that follows both the expense
 * factory and the expense detail factory for one job. The open-forms count on TimesheetFactory is
 * raised on load and lowered on closing.
 */
using System.ComponentModel;
using System.Windows.Forms;

using TalvoNix.JobServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;


namespace TalvoNix.TimesheetServices.GUI
{
	public class TimesheetExpenseRegisterDialog :
		TimesheetExpenseRegisterForm,
		IRegisterDialog,
		IRegisterForm,
		ITimesheetRegisterDialog
	{
		private Job mJob;
		private RegisterController mRegisterController;

		public TimesheetExpenseRegisterDialog()
			: base()
		{
		}

		public void Init(Job job, BusinessObjectFactory factory)
		{
			mJob = job;

			mRegisterController = new RegisterController(mJob, this,
				new BusinessObjectFactory[] { TimesheetExpenseFactory.GetFactory(), TimesheetExpenseDetailFactory.GetFactory() },
				gridTimesheetExpenses);
		}

		/// <summary>
		/// Lowers the count raised in OnLoad.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			TimesheetFactory.DecrementOpenFormsCount();
			base.OnClosing(e);
		}

		protected override void OnLoad(System.EventArgs e)
		{
			base.OnLoad(e);

			TimesheetFactory.IncrementOpenFormsCount();

			if (AppConfiguration.Instance.UMViewMode != 0)
			{
				BubbleHelp.Show("TimesheetUnitOfMeasure",
					UIContent.TimesheetFormUnitOfMeasureIgnore, this);
			}
		}

		/// <summary>
		/// Skipped once the form has been disposed. The item reset is wrapped in BeginUpdate and
		/// EndUpdate, so the grid updates in a single pass.
		/// </summary>
		public void RefreshList()
		{
			if (IsDisposed || IsHDDisposed)
			{
				return;
			}

			gridTimesheetExpenses.BeginUpdate();
			mRegisterController.View.ResetItems();
			gridTimesheetExpenses.EndUpdate();
		}
	}
}
