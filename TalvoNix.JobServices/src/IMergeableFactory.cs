namespace TalvoNix.JobServices
{
	/// <summary>
	/// Marks a factory whose objects are merged into the destination job when jobs are merged.
	/// </summary>
	public interface IMergeableFactory
	{
	}
}
