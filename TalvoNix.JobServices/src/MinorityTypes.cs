/*
 * Flag set where None is zero and every other member takes one bit, so several can combine with
 * OR.
 */
using System;

namespace TalvoNix.JobServices
{
	[Flags]
	public enum MinorityTypes
	{
		None	= 0x00000000,
		MBE		= 0x00000001,
		WBE		= 0x00000002,
		DBE		= 0x00000004,
		OBE1	= 0x00000008,
		OBE2	= 0x00000010,
		OBE3	= 0x00000020,
		OBE4	= 0x00000040,
		OBE5	= 0x00000080,
		OBE6	= 0x00000100,
		OBE7	= 0x00000200,
	}
}
