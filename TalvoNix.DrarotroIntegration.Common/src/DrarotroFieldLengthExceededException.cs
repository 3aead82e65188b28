/*
 * Abstract base for the exceptions that report a value too long for its target. It holds the
 * limit, the proposed value and, optionally, the truncated replacement, which subclasses format
 * into their messages.
 */
#region NameSpaces

using System;
using TalvoNix.UserInterface;

#endregion (NameSpaces)


namespace TalvoNix.DrarotroIntegration.Common
{
    [Serializable]
	public abstract class DrarotroFieldLengthExceededException : DrarotroServerException
	{
		protected int mFieldLengthLimit;
		protected string mProposedValue;
		protected string mTruncatedValue;

		/// <summary>
		/// This constructor leaves mTruncatedValue null. That suits subclasses such as the
		/// project-id exception, which reports no replacement value.
		/// </summary>
		protected DrarotroFieldLengthExceededException(int fieldLengthLimit, string proposedValue)
		{
			mFieldLengthLimit = fieldLengthLimit;
			mProposedValue = proposedValue;
		}

		protected DrarotroFieldLengthExceededException(int fieldLengthLimit, string proposedValue, string truncatedValue) :
			this(fieldLengthLimit, proposedValue)
		{
			mTruncatedValue = truncatedValue;
		}
	}
}
