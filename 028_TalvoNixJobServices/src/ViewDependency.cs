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
	}
}
