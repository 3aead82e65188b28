using System;

namespace TalvoNix.JobServices
{
	[Flags]
	public enum ViewDependency
	{
		/// <summary>
		/// Flags telling what a value depends on; Currency with UnitOfMeasure gives 0x03.
		/// </summary>
		None = 0x00,
		UnitOfMeasure = 0x01,
		Currency = 0x02,
		/// <summary>
		/// The members below each take a bit of their own and carry the bits of what they
		/// depend on: a value per unit (Unit, a price or cost per unit of measure) and Both follow
		/// unit of measure and currency; a total (Total) follows the unit of measure; a cost kept in the standard and alternate
		/// currency (StandardAndAlternate) follows the currency; a value on the unit and its unit
		/// of measure (OnUnitAndUnitOfMeasure) follows the unit of measure; an unconverted value
		/// (UnconvertedValue) follows neither.
		/// </summary>
		Unit = 0x04 | UnitOfMeasure | Currency,
		Both = 0x08 | UnitOfMeasure | Currency,
		StandardAndAlternate = 0x10 | Currency,
		OnUnitAndUnitOfMeasure = 0x20 | UnitOfMeasure,
		UnconvertedValue = 0x40,
		Total = 0x80 | UnitOfMeasure,
	}
}
