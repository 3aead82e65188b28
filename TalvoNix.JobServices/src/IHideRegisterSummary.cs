namespace TalvoNix.JobServices
{
	public interface IHideRegisterSummary
	{
		// In:
		// 	job
		// 	info - The ColumnInfo that represents the calculation column.
		// Out: True to hide the summary
		bool IsSummaryHidden(Job job, ColumnInfo info);
	}
}
