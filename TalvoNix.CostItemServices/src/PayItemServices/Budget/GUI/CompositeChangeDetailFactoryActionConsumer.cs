/*
 * Filters edit actions for composite change details. Only Edit, EditNew, EditDelete, EditOpen and
 * EditCopy can be visible, and then only when the base also shows them, and every action depends
 * on the job's original budget being established.
 */
namespace TalvoNix.PayItemServices.Budget.GUI
{
	using System.Linq;

	using TalvoNix.JobServices;
	using TalvoNix.JobServices.GUI;
	using TalvoNix.SecurityServices;

	public class CompositeChangeDetailFactoryActionConsumer : BusinessObjectFactoryActionConsumer
	{
		public CompositeChangeDetailFactoryActionConsumer(CompositeChangeDetailFactory factory)
			: base(factory)
		{
		}

		public override bool IsActionVisible(Action action, ActionEventArgs e)
		{
			return base.IsActionVisible(action, e)
					&& (action.Identifier == "Edit" || action.Identifier == "EditNew" || action.Identifier == "EditDelete" || action.Identifier == "EditOpen" || action.Identifier == "EditCopy");
		}

		public override bool IsActionEnabled(Action action, ActionEventArgs e)
		{
			bool enabled = base.IsActionEnabled(action, e);
			if (enabled) {
				if (action.Identifier == "EditDelete") {
					BusinessObjectActionEventArgs boae = (BusinessObjectActionEventArgs)e;
					// Delete needs a non-empty selection with no approved or rejected detail;
					// other actions keep the base result.
					enabled = !boae.IsEmptySelection && !boae.SelectedObjects.OfType<CompositeChangeDetail>().Any(d => d.IsApproved || d.IsRejected);
				}
			}
			return enabled;
		}

		protected override bool IsActionAvailableByDefault(Action action, BusinessObjectActionEventArgs args)
		{
			// Until IsOriginalBudgetEstablished is true, no action is available by default.
			return base.IsActionAvailableByDefault(action, args)
					&& args.Job.IsOriginalBudgetEstablished;
		}
	}
}
