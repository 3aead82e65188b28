namespace TalvoNix.JobServices
{
	/// <summary>
	/// Marks a factory that keeps dirty state of its own for the job.
	/// </summary>
	public interface IDirtyManager
	{
	}
}
