/*
 * How a quote was received, from email to hard copy.
 */
namespace TalvoNix.JobServices
{
	public enum QuoteSourceEnum
	{
		None,
		Email,
		Phone,
		Fax,
		HardCopy,
		Other
	}
}
