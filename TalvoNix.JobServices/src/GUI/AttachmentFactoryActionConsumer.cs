using System.Collections;
using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices;

namespace TalvoNix.JobServices.GUI
{
	/// <summary>
	/// Manages GUI processing in response to business object factory action events.
	/// </summary>
	public class AttachmentFactoryActionConsumer : BusinessObjectFactoryActionConsumer
	{
		/// <summary>
		/// Creates a new action consumer instance registered to the specified factory.
		/// </summary>
		/// <param name="factory">The factory to listen for action events.</param>
		public AttachmentFactoryActionConsumer(AttachmentFactory factory)
			: base(factory)
		{
		}

		public override bool IsActionVisible(Action action, ActionEventArgs e)
		{
			bool isVisible = base.IsActionVisible(action, e);

			// The direct cast throws if the actions are raised with arguments of another type.
			BusinessObjectActionEventArgs args = (BusinessObjectActionEventArgs) e;
			// Cut and paste are always hidden, and New is always shown whatever the base class
			// decides. Open and delete are hidden in selection mode.
			if (action.Identifier == "EditCut" || action.Identifier == "EditPaste")
			{
				isVisible = false;
			}
			else if (action.Identifier == "EditOpen" || action.Identifier == "EditDelete")
			{
				isVisible = !args.IsSelectionMode;
			}
			else if (action.Identifier == "EditNew")
			{
				isVisible = true;
			}

			return isVisible;
		}

		/// <summary>
		/// Handles the open action.
		/// </summary>
		/// <param name="sender">The object initiating the event.</param>
		/// <param name="e">The action event arguments passed in the event.</param>
		protected override void HandleActionOpen(object sender, BusinessObjectActionEventArgs e)
		{
			if (e.SelectedObjects != null)
			{
				AttachmentFactory.GetFactory().OpenAttachments(e.Job, e.SelectedObjects);
			}
		}

		/// <summary>
		/// Handles the new action.
		/// </summary>
		/// <param name="sender">The object initiating the event.</param>
		/// <param name="e">The action event arguments passed in the event.</param>
		protected override void HandleActionNew(object sender, BusinessObjectActionEventArgs e)
		{
			// The job itself is passed as the owner of the new attachments.
			ArrayList newObjects = AttachmentFactory.GetFactory().ProcessNewAttachments(e.Job, new BusinessObject[] { e.Job });
			if (newObjects != null && newObjects.Count > 0)
				e.Controller.SelectBusinessObjects(newObjects, true, true);
		}

		/// <summary>
		/// Handles the Delete action.
		/// </summary>
		/// <param name="sender">The object initiating the event.</param>
		/// <param name="e">The action event arguments passed in the event.</param>
		protected override void HandleActionDelete(object sender, BusinessObjectActionEventArgs e)
		{
			if (e.SelectedObjects != null)
			{
				AttachmentFactory.GetFactory().DeleteAttachments(e.Job, e.SelectedObjects);
			}
		}
	}
}
