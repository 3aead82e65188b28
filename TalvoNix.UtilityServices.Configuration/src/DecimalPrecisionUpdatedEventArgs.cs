using System;

namespace TalvoNix.UtilityServices.Configuration
{
	/// <summary>
	/// Tells which precisions changed in one update of AppConfiguration.DecimalPrecision.
	/// </summary>
	public class DecimalPrecisionUpdatedEventArgs : EventArgs
	{
		private DecimalPrecisionSettings mSettings = DecimalPrecisionSettings.None;

		public void Set(DecimalPrecisionSettings setting)
		{
			mSettings |= setting;
		}

		/// <summary>True when any of the given flags changed.</summary>
		public bool IsSet(DecimalPrecisionSettings setting)
		{
			return (mSettings & setting) != DecimalPrecisionSettings.None;
		}
	}
}
