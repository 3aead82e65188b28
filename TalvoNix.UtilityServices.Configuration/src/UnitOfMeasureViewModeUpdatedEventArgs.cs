/*
 * Event data holding the unit-of-measure view mode before and after a change. Both values are
 * fixed when the object is built.
 */
using System;

namespace TalvoNix.UtilityServices.Configuration
{
	public class UnitOfMeasureViewModeUpdatedEventArgs : EventArgs
	{
		public UnitOfMeasureViewModeUpdatedEventArgs(UnitOfMeasureViewMode oldMode, UnitOfMeasureViewMode newMode)
		{
			OldMode = oldMode;
			NewMode = newMode;
		}

		public UnitOfMeasureViewMode OldMode { get; }
		public UnitOfMeasureViewMode NewMode { get; }
	}
}
