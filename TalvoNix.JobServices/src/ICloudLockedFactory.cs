namespace TalvoNix.JobServices
{
	/// <summary>
	/// Marks a factory whose objects are read-only in a cloud deployment (see BusinessObjectFactory.IsCloudLockedFactory).
	/// </summary>
	public interface ICloudLockedFactory
	{
	}
}
