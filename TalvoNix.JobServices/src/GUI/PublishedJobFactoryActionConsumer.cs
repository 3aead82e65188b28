/*
 * Adjusts action state for the published job factory: AddActualResources is disabled when no
 * object is selected, and other actions follow the base class.
 */
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;

using DevExpress.XtraGrid.Views.Grid;


namespace TalvoNix.JobServices.GUI
{
	public class PublishedJobFactoryActionConsumer : BusinessObjectFactoryActionConsumer
	{
		public PublishedJobFactoryActionConsumer(PublishedJobFactory factory)
			: base(factory)
		{
		}

		/// <override></override>
		public override bool IsActionEnabled(Action action, ActionEventArgs e)
		{
			var businessobjectEvent = (BusinessObjectActionEventArgs)e;
			var isEnabled = base.IsActionEnabled(action, e);

			if (isEnabled && e.Action.Identifier == "AddActualResources" && businessobjectEvent.SelectedObjectCount == 0)
			{
				isEnabled = false;
			}

			return isEnabled;
		}

		/// <override></override>
		public override bool IsActionVisible(Action action, ActionEventArgs e)
		{
			return base.IsActionVisible(action, e);
		}

		/// <summary>
		/// Opens a pick register on the ActualResources factory for the event's job, over the
		/// event's current grid view.
		/// </summary>
		private void HandleAddActualResources(object sender, BusinessObjectActionEventArgs e)
		{
			e.Controller.ShowPickRegister(e.Job, BusinessObjectManager.Instance.GetFactory("ActualResources"), (GridView)e.ActualView, false, false);
		}
	}
}
