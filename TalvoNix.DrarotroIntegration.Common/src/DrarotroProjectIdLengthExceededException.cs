/*
 * Reports a project id that exceeds its length limit.
 */
#region NameSpaces

using System;
using TalvoNix.UserInterface;

#endregion NameSpaces


namespace TalvoNix.DrarotroIntegration.Common
{
    [Serializable]
	public class DrarotroProjectIdLengthExceededException : DrarotroFieldLengthExceededException
	{
		/// <summary>
		/// No truncated value is passed, so the message can only show the limit ({0}) and the
		/// proposed id ({1}).
		/// </summary>
		public DrarotroProjectIdLengthExceededException(int fieldLengthLimit, string proposedValue) :
			base(fieldLengthLimit, proposedValue)
		{
		}
		public override string Message
		{
			get
			{
				return string.Format(UIContent.DrarotroProjectIdLengthExceededException, mFieldLengthLimit, mProposedValue);
            }
		}	
	}
}
