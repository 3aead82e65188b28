namespace TalvoNix.JobServices
{
	/// <summary>
	/// Marks a factory whose data is copied to a new job even when only the bare bones of the source job are copied.
	/// </summary>
	public interface IBareBonesFactory
	{
	}
}
