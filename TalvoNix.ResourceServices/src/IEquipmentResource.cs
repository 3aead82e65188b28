namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// Marks the equipment resources (owned and rented): they use fuel, maintenance labor and
	/// period charge rates.
	/// </summary>
	public interface IEquipmentResource
	{
	}
}
