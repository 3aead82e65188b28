namespace TalvoNix.JobServices
{
	// IAccountUtilizationCostItem
	//
	// Implement this interface to indicate that your type is an object that has the
	// capability of linking to a Utilization Account.
	public interface IAccountUtilizationCostItem
	{
		/// <summary>
		/// True when the item is no longer linked to its utilization account.
		/// </summary>
		bool IsDisconnected {get;}
	}	// interface IAccountUtilizationCostItem
}
