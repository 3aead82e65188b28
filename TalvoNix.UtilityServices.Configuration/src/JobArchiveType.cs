/*
 * Enumerates archive formats with fixed integer values from 0 to 3.
 */
namespace TalvoNix.UtilityServices.Configuration
{
	public enum JobArchiveType : int
	{
		MDF = 0,
		Script = 1,
		Bacpac = 2,
		Gzip = 3
	}
}
