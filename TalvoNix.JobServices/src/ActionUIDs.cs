namespace TalvoNix.JobServices
{
	/// <summary>
	/// Identifiers of actions that windows check or uncheck themselves (see
	/// ActionManager.SetCheckStatus).
	/// </summary>
	public static class ActionUIDs
	{
		/// <summary>The toggle of the accessible object register between classic menu and ribbon names.</summary>
		public const string ViewClassicMenuObjects = "ViewClassicMenuObjects";
	}
}
