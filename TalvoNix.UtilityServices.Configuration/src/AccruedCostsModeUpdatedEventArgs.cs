/*
 * Two flags for one accrued-costs update: whether the display mode changed and whether any
 * category changed.
 */
using System;

namespace TalvoNix.UtilityServices.Configuration
{
	public class AccruedCostsModeUpdatedEventArgs : EventArgs
	{
		public bool IsDisplayModeChanged { get; set; }
		public bool IsAnyCategoryChanged { get; set; }
	}
}
