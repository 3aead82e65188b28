using TalvoNix.JobServices;

namespace TalvoNix.DataFoundationServices
{
	/// <summary>
	/// The budget item of an account, as the account sees it (the pay item services hold the
	/// budget items).
	/// </summary>
	public interface IAccountBudgetItem
	{
		/// <summary>The change details of the budget item.</summary>
		BusinessObject[] GetDetails();

		bool IsDeleted { get; }
	}
}
