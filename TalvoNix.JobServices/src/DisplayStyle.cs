/*
 * Bit flags on a 64-bit unsigned base. Each member from ReadOnly to Colored takes one bit of its
 * own, and styles combine with bitwise OR. NonContributingStyle sets a higher bit together with
 * Negative, so any test for the Negative bit also matches it, while testing for
 * NonContributingStyle needs both bits.
 */
using System;

namespace TalvoNix.JobServices
{
	// Flags enum that identifies how a data value should be displayed, in terms of color, text, font, etc.
	[Flags]
	public enum DisplayStyle : ulong
	{
		/// <summary>
		/// Normal is zero, so HasFlag(Normal) is true for every value. Test for it with equality
		/// instead.
		/// </summary>
		Normal						= 0x0000000000000000,
		ReadOnly					= 0x0000000000000001,
		Protected					= 0x0000000000000002,
		Negative					= 0x0000000000000004,
		Disabled					= 0x0000000000000008,
		ExcelLinked					= 0x0000000000000010,
		ExcelLinkBroken				= 0x0000000000000020,
		Warning						= 0x0000000000000040,
		Attention					= 0x0000000000000080,
		Predefined					= 0x0000000000000100,
		Level1						= 0x0000000000000200,
		Level2						= 0x0000000000000400,
		Level3						= 0x0000000000000800,
		Level4						= 0x0000000000001000,
		Level5						= 0x0000000000002000,
		Varies						= 0x0000000000004000,
		Italic						= 0x0000000000008000,
		Conflict					= 0x0000000000010000,
		Adjustment					= 0x0000000000020000,
		ExcelLinkedPush				= 0x0000000000040000,
		QuantityFlag				= 0x0000000000080000,
		HyperLinked					= 0x0000000000100000,
		/// <summary>
		/// The three benchmark classes sit on adjacent bits; more than one can be set at once, so
		/// the reader must choose between them.
		/// </summary>
		BenchmarkClassLow			= 0x0000000000200000,
		BenchmarkClassMedium		= 0x0000000000400000,
		BenchmarkClassHigh			= 0x0000000000800000,
		AutoQuantityWarning			= 0x0000000001000000,
		AccountLevel1				= 0x0000000002000000,
		AccountLevel2				= 0x0000000004000000,
		AccountLevel3				= 0x0000000008000000,
		AccountLevel4				= 0x0000000010000000,
		AccountLevel5				= 0x0000000020000000,
		Allocated					= 0x0000000040000000,
		Distribution				= 0x0000000080000000,
		/// <summary>
		/// Snapshot is the first member above 32 bits, which is why the base type is ulong; a
		/// 32-bit int could not hold it.
		/// </summary>
		Snapshot					= 0x0000000100000000,
		Overrun						= 0x0000000200000000,
		Underrun					= 0x0000000400000000,
		CostItemAssembly			= 0x0000000800000000,
		Bold = 0x0000001000000000,
		Strikeout = 0x0000002000000000,
		NotHyperLinkable = 0x0000004000000000,
		NoChange = 0x0000008000000000,
		FilterListByPresence = 0x0000010000000000,
		OnlyRecord = 0x0000020000000000,
		Editable = 0x0000040000000000,
		BackColor = 0x0000080000000000,
		CostItemDelta = 0x0000100000000000,
		IsSuspendedByUser = 0x0000200000000000,
		Checked = 0x0000400000000000,
		Colored = 0x0000800000000000,
		// A value that does not contribute to the rolled-up costs: shown in red, as a negative.
		NonContributingStyle = 0x0001000000000000 | Negative,
	}
}
