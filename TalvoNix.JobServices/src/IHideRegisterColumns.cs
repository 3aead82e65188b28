/*
 * Lets a type hide a register column for a given job.
 */
namespace TalvoNix.JobServices
{
	public interface IHideRegisterColumns
	{
		bool IsColumnHidden(Job job, ColumnInfo info);
	}
}
