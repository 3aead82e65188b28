using System;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// The question whether a budget uses a business object; a handler that finds a use sets
	/// <see cref="IsUsed"/>.
	/// </summary>
	public class IsUsedInBudgetEventArgs : EventArgs
	{
		public IsUsedInBudgetEventArgs(BusinessObject businessObject)
		{
			BusinessObject = businessObject;
		}

		public BusinessObject BusinessObject { get; private set; }

		public bool IsUsed { get; set; }
	}
}
