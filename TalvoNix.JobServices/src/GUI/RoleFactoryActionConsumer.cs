/*
 * Adds role-specific rules to the generic factory action consumer. The AddUsersOrGroups action is
 * enabled only when objects are selected. Its handler asks the user to pick directory users or
 * groups, then queues AddUsersOrGroupsWork on the role factory. Another handler opens the user
 * account register for the job.
 */
using System;
using TalvoNix.UserInterface;
using TalvoNix.ActiveDirectoryServices;
using TalvoNix.SecurityServices;
using Action = TalvoNix.SecurityServices.Action;
namespace TalvoNix.JobServices.GUI
{
	public class RoleFactoryActionConsumer : BusinessObjectFactoryActionConsumer
	{
		#region Constructors
		public RoleFactoryActionConsumer(RoleFactory factory) : base(factory)
		{
		}
		#endregion

		#region Methods
		public override bool IsActionEnabled(Action action, ActionEventArgs e)
		{
			// A false result from the base is kept as it is; only the AddUsersOrGroups case can
			// turn true into false.
			bool enabled = base.IsActionEnabled (action, e);

			if ((enabled) && (action.Identifier == "AddUsersOrGroups"))
			{
				// The cast assumes e is a BusinessObjectActionEventArgs and throws
				// InvalidCastException otherwise.
				BusinessObjectActionEventArgs args = ((BusinessObjectActionEventArgs)e);
				if (args.SelectedObjects == null || args.SelectedObjects.Count == 0) 
				{
					enabled = false;
				}
			}
			return enabled;
		}

		private void HandleAddUsersOrGroups(object sender, BusinessObjectActionEventArgs args)
		{
			if (args.SelectedObjects == null || args.SelectedObjects.Count == 0)
			{
				return;
			}
			DirectoryEntryInfo[] directoryObjects = null;
			try
			{
				directoryObjects = ActiveDirectoryUtility.PromptForDirectoryObjects(args.ParentForm, true, 
					false, true);
			}
			catch(Exception exception)
			{
				// A failed prompt is reported and leaves directoryObjects null, so the check below
				// returns without queuing any work.
				ErrorHandler.Instance.ShowError(exception.Message, null);
			}
			if (directoryObjects == null || directoryObjects.Length == 0)
			{
				return;
			}

			// The work receives its arguments in this order: job, selected objects, chosen
			// directory entries.
			BusinessObjectRequestManager.RequestWork(args.JobArray, RoleFactory.GetFactory(), "AddUsersOrGroupsWork", 
				null, new object[]{args.Job, args.SelectedObjects, directoryObjects});
		}

		private void HandleViewUsers(object sender, BusinessObjectActionEventArgs e)
		{
			DialogManager.Instance.ShowRegisterDialog(e.Job, UserAccountFactory.GetFactory());
		}
		#endregion

	}
}
