using System;

using TalvoNix.UnitConversionServices;

namespace TalvoNix.DataFoundationServices
{
	/// <summary>
	/// Something whose quantity can roll up into a quantity roll-up (cost items, employments).
	/// </summary>
	public interface IQuantityRollUpItem
	{
		Guid QuantityRollUpUID { get; set; }

		QuantityRollUp QuantityRollUp { get; }

		UnitOfMeasure UnitOfMeasure { get; }
	}
}
