using System;

namespace TalvoNix.DataAccess
{
	/// <summary>
	/// Represents an object whose underlying filter value can change.
	/// </summary>
	public interface IFilterChangedProvider
	{
		/// <summary>
		/// Occurs when the underlying filter value changes.
		/// </summary>
		event EventHandler FilterChanged;
	}
}
