namespace TalvoNix.JobServices
{
	/// <summary>
	/// Marks a factory that is not used in a cloud deployment (see BusinessObjectFactory.IsCloudObsoleteFactory).
	/// </summary>
	public interface ICloudObsoleteFactory
	{
	}
}
