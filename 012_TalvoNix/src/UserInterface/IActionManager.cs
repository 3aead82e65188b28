namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The manager of a form's commands (menus, tool bar, ribbon), as the form and its controllers
	/// see it.
	/// </summary>
	public interface IActionManager
	{
		void UpdateActionAvailability();
	}
}
