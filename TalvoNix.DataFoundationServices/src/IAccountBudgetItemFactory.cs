using TalvoNix.JobServices;

namespace TalvoNix.DataFoundationServices
{
	/// <summary>
	/// The factory of the AccountBudgetItems table, through which an account finds its budget item.
	/// </summary>
	public interface IAccountBudgetItemFactory
	{
		IAccountBudgetItem GetIAccountBudgetItem(Job job, Account account);
	}
}
