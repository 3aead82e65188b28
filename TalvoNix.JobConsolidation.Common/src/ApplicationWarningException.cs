/*
 * Defines a serializable exception that carries only a message; its protected constructor rebuilds
 * it from serialized data.
 */
using System;

namespace TalvoNix.JobConsolidation.Common
{
	[Serializable()]
	public class ApplicationWarningException : Exception
	{
		protected ApplicationWarningException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }

		public ApplicationWarningException(string message) : base(message) { }
	}
}
