namespace TalvoNix.JobServices
{
	/// <summary>
	/// Marks a record dialog that steps through the records of its register (previous/next).
	/// </summary>
	public interface INavigableRecord
	{
	}
}
