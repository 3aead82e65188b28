using System;
using System.Collections;

using TalvoNix.SecurityServices;

using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Every window is a consumer of its own commands (its action manager adds it first): by
	/// default each command of the window is available, visible and enabled, and opens the
	/// command's own destination; windows narrow this down by overriding.
	/// </summary>
	public partial class HDBaseForm : IActionConsumer
	{
		/// <summary>
		/// Makes the action manager of each new window; the command layer sets it before windows
		/// are made.
		/// </summary>
		public static Func<HDBaseForm, IActionManager> ActionManagerCreator { get; set; }

		public virtual bool IsFocusRequired
		{
			get { return true; }
		}

		public virtual bool IsActionAvailable(Action action)
		{
			return true;
		}

		public virtual bool IsActionVisible(Action action, ActionEventArgs e)
		{
			return true;
		}

		public virtual bool IsActionEnabled(Action action, ActionEventArgs e)
		{
			return true;
		}

		public virtual Type GetDestinationDialogType(Action action, ArrayList selectedObjects, ArrayList selectedColumnNames)
		{
			return action.DestinationDialogType;
		}
	}
}
