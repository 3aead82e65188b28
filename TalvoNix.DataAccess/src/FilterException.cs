using System;

namespace TalvoNix.DataAccess
{
	/// <summary>
	/// Thrown when a filter condition cannot be evaluated: its value does not convert to the
	/// column's type, or its pattern is no valid regular expression.
	/// </summary>
	[Serializable]
	public class FilterException : Exception
	{
		public FilterException(string message) : base(message)
		{
		}

		public FilterException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}
}
