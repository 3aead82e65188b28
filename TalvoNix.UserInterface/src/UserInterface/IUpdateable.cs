namespace TalvoNix.UserInterface
{
	/// <summary>
	/// A control that shows a factory's objects and registers with the factory
	/// (BusinessObjectFactory.AddUpdateable) so that it is refreshed when the captions change.
	/// Added by J for 028.
	/// </summary>
	public interface IUpdateable
	{
	}
}
