using System;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The answer a user gave to a confirmation (added by J for 028's
	/// BusinessObjectManager.GetConfirmationFromUser and Job's upgrade prompt; callers combine
	/// and cast the values, so they are flags).
	/// </summary>
	[Flags]
	public enum ConfirmationCode
	{
		None = 0,
		Yes = 1,
		No = 2,
		Cancel = 4,
		Ok = 8,
		UpgradeJob = 16,
		UpgradeCancelled = 32,
	}
}
