/*
 * Length-limit exception for WBS codes. The message shows the proposed code, the limit and the
 * truncated code, in that order.
 */
#region NameSpaces

using System;
using TalvoNix.UserInterface;

#endregion (NameSpaces)


namespace TalvoNix.DrarotroIntegration.Common
{
    [Serializable]
    public class DrarotroWbsCodeLengthExceededException : DrarotroFieldLengthExceededException
    {
        public DrarotroWbsCodeLengthExceededException(int fieldLengthLimit, string proposedValue, string truncatedValue) :
            base(fieldLengthLimit, proposedValue, truncatedValue)
        {
        }
        public override string Message
        {
            get
            {
                return string.Format(UIContent.DrarotroWbsCodeLengthExceededException, mProposedValue, mFieldLengthLimit, mTruncatedValue);
            }
        }
    }
}
