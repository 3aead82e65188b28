namespace TalvoNix.DataAccess
{
	/// <summary>
	/// The context (current user, job, effective date) a filter is evaluated in. Business objects
	/// serve as their own context; conditions only hand it on to the data container.
	/// </summary>
	public interface IViewContext
	{
	}
}
