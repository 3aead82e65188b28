namespace TalvoNix.SecurityServices
{
	/// <summary>
	/// Identifiers of the standard actions, as the action consumers compare them (Action.Identifier).
	/// </summary>
	public static class TalvoNixActionIdentifierConstants
	{
		public const string EDIT_NEW = "EditNew";
		public const string EDIT_OPEN = "EditOpen";
	}
}
