using TalvoNix.JobServices;

namespace TalvoNix.CashFlowServices
{
	/// <summary>
	/// The controller of the cash flow subsystem: ApplicationInitializer.Initialize registers it with
	/// the job factory, where the finance cost item and the register menus find it.
	/// </summary>
	public class CashFlowController : ICashFlowController
	{
		public static void Initialize()
		{
			JobFactory.GetFactory().SetCashFlowController(new CashFlowController());
		}

		public ICashFlowCalculator CreateCashFlowCalculator(Job job)
		{
			return new CashFlowCalculator(job);
		}

		public void ShowDialogFromRegister(Job job)
		{
			ShowDialog(job);
		}

		public void ShowDialogFromMain(Job job)
		{
			ShowDialog(job);
		}

		private static void ShowDialog(Job job)
		{
			if (job == null)
				return;

			using (CashFlowDialog dialog = new CashFlowDialog(new CashFlowCalculator(job)))
			{
				dialog.ShowDialog();
			}
		}
	}
}
