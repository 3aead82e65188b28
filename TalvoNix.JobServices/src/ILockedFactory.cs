namespace TalvoNix.JobServices
{
	/// <summary>
	/// Marks a factory whose objects the user cannot insert or paste (see BusinessObjectFactory.IsLockedFactory).
	/// </summary>
	public interface ILockedFactory
	{
	}
}
