namespace TalvoNix.JobServices
{
	/// <summary>
	/// Marks a factory whose set of objects is fixed by the program.
	/// </summary>
	public interface IStaticFactory
	{
	}
}
