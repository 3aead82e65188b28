namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Names of the saved user responses (see <see cref="UserPreferences.GetUserResponse"/>).
	/// </summary>
	public static class PreferenceKeys
	{
		/// <summary>The answer to "upgrade the job now?" when opening an older job.</summary>
		public const string Upgrade = "Upgrade";
	}
}
