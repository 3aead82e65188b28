using System;

namespace TalvoNix.UtilityServices.ExtensionMethods
{
	/// <summary>
	/// Thrown to stop an action quietly because its window is being hidden; callers catch it
	/// and do nothing more.
	/// </summary>
	[Serializable]
	public class HideException : Exception
	{
		public HideException()
		{
		}

		public HideException(string message)
			: base(message)
		{
		}
	}
}
