/*
 * Decides which edit actions appear and are enabled for budget change details. Only open, delete,
 * cut, copy and paste stay visible, and delete, cut and paste are disabled for an empty selection
 * or when any selected detail is approved or rejected. No action is available by default until the
 * job's original budget is established.
 */
namespace TalvoNix.PayItemServices.Budget.GUI
{
	using System.Linq;

	using TalvoNix.JobServices;
	using TalvoNix.JobServices.GUI;
	using TalvoNix.SecurityServices;

	public class BudgetChangeDetailFactoryActionConsumer : BusinessObjectFactoryActionConsumer
	{
		public BudgetChangeDetailFactoryActionConsumer(BudgetChangeDetailFactory factory)
			: base(factory)
		{
		}

		#region BusinessObjectFactoryActionConsumer Members

		public override bool IsActionVisible(Action action, ActionEventArgs e)
		{
			bool visible = base.IsActionVisible(action, e);
			if (visible) {
				switch (action.Identifier) {
					case "EditOpen":
					case "EditDelete":
					case "EditCut":
					case "EditCopy":
					case "EditPaste":
						break;

					default:
						visible = false;
						break;
				}
			}
			return visible;
		}

		public override bool IsActionEnabled(Action action, ActionEventArgs e)
		{
			bool enabled = base.IsActionEnabled(action, e);
			if (enabled) {
				BusinessObjectActionEventArgs boae = (BusinessObjectActionEventArgs)e;
				switch (action.Identifier) {
					case "EditDelete":
					case "EditCut":
					case "EditPaste":
						// One approved or rejected detail in the selection disables the action for
						// the whole selection.
						if (boae.IsEmptySelection || boae.SelectedObjects.OfType<BudgetChangeDetail>().Any(d => d.IsApproved || d.IsRejected)) {
							enabled = false;
						}
						break;
				}
			}
			return enabled;
		}

		protected override bool IsActionAvailableByDefault(Action action, BusinessObjectActionEventArgs args)
		{
			// Adds to the base rule, which still has to allow the action.
			return base.IsActionAvailableByDefault(action, args)
					&& args.Job.IsOriginalBudgetEstablished;
		}

		#endregion
	}
}
