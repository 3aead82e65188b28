using System.Windows.Forms;

using TalvoNix.SecurityServices;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// The commands of a window's action manager as its windows call them through
	/// HDBaseForm.ActionManager: the window layer knows the manager only as IActionManager, and
	/// the manager of every window is an ActionManager.
	/// </summary>
	public static class ActionManagerExtensions
	{
		public static void AddActionConsumer(this IActionManager actionManager, IActionConsumer consumer)
		{
			((ActionManager)actionManager).AddActionConsumer(consumer);
		}

		public static ActionManager.ManagedConsumer AddActionConsumer(this IActionManager actionManager, IActionConsumer consumer, GridViewEx view, RegisterController controller)
		{
			return ((ActionManager)actionManager).AddActionConsumer(consumer, view, controller);
		}

		/// <summary>
		/// A consumer of the commands of a grid view that has no register controller.
		/// </summary>
		public static ActionManager.ManagedConsumer AddActionConsumer(this IActionManager actionManager, IActionConsumer consumer, GridViewEx view)
		{
			return ((ActionManager)actionManager).AddActionConsumer(consumer, view, null);
		}

		public static void RemoveActionConsumer(this IActionManager actionManager, IActionConsumer consumer)
		{
			((ActionManager)actionManager).RemoveActionConsumer(consumer);
		}

		public static void SetCheckStatus(this IActionManager actionManager, string actionID, bool isChecked)
		{
			((ActionManager)actionManager).SetCheckStatus(actionID, isChecked);
		}

		public static ToolStripItem GetMenuCommand(this IActionManager actionManager, string id)
		{
			return ((ActionManager)actionManager).GetMenuCommand(id);
		}

		public static ToolStripItem GetToolBarButton(this IActionManager actionManager, string id)
		{
			return ((ActionManager)actionManager).GetToolBarButton(id);
		}

		public static object GetControl(this IActionManager actionManager, string identifier, InterfaceFlags chosenInterface)
		{
			return ((ActionManager)actionManager).GetControl(identifier, chosenInterface);
		}

		public static void DoAction(this IActionManager actionManager, string identifier, InterfaceFlags chosenInterface)
		{
			((ActionManager)actionManager).DoAction(identifier, chosenInterface);
		}

		/// <summary>
		/// Runs the command as if chosen from no particular control.
		/// </summary>
		public static void DoAction(this IActionManager actionManager, string identifier)
		{
			((ActionManager)actionManager).DoAction(identifier, InterfaceFlags.Default);
		}

		public static void CreateInterface(this IActionManager actionManager)
		{
			((ActionManager)actionManager).CreateInterface();
		}
	}
}
