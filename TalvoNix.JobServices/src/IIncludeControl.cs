using System;

using DevExpress.XtraEditors;

using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// A control that lists the objects to include (IncludeController fills and drives it): the
	/// grid of objects with their include check, the job selector the objects are taken from, and
	/// the "include all" toggle.
	/// </summary>
	public interface IIncludeControl
	{
		/// <summary>The grid listing the objects.</summary>
		GridControlEx GridControl { get; }

		/// <summary>The look-up that picks the job the objects are taken from.</summary>
		LookUpEdit LookUpSelector { get; }

		/// <summary>Raised when the user toggles "include all".</summary>
		event EventHandler ToggleIncludeAll;

		/// <summary>Hides the job selector when the objects come from the current job only.</summary>
		void HideSourceJob();

		/// <summary>Hides the "include all" toggle when the list is single-select.</summary>
		void HideToggleAll();

		bool IsDisposed { get; }
	}
}
