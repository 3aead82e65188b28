using System;
using System.Collections;
using TalvoNix.SecurityServices;
using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.JobServices.GUI
{
	/// <summary>
	/// The consumer of the grid column caption commands (the actions the action repository
	/// lists for this type). They act on the grid itself and open no dialog.
	/// </summary>
	public class GridColumnCaptionController : IActionConsumer
	{
		public bool IsFocusRequired
		{
			get { return true; }
		}

		public bool IsActionAvailable(Action action)
		{
			return true;
		}

		public bool IsActionVisible(Action action, ActionEventArgs e)
		{
			return true;
		}

		public bool IsActionEnabled(Action action, ActionEventArgs e)
		{
			return true;
		}

		public Type GetDestinationDialogType(Action action, ArrayList selectedObjects, ArrayList selectedColumnNames)
		{
			return null;
		}
	}
}
