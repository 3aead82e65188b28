namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The manager of a form's commands (menus, tool bar, ribbon), as the form and its controllers
	/// see it.
	/// </summary>
	public interface IActionManager
	{
		void UpdateActionAvailability();

		/// <summary>
		/// Raised before a command runs, so that pending edits are committed first.
		/// </summary>
		event System.EventHandler RequestCommitChanges;
	}
}
