/*
 * Length-limit exception for activity ids. It reports the proposed id, the limit and the truncated
 * id that is used instead.
 */
#region NameSpaces

using System;
using TalvoNix.UserInterface;

#endregion NameSpaces


namespace TalvoNix.DrarotroIntegration.Common
{
    [Serializable]
    public class DrarotroActivityIdLengthExceededException : DrarotroFieldLengthExceededException
    {
        public DrarotroActivityIdLengthExceededException(int fieldLengthLimit, string proposedValue, string truncatedValue) :
            base(fieldLengthLimit, proposedValue, truncatedValue)
        {
        }
        public override string Message
        {
            get
            {
                // The order here is proposed value, then limit, then truncated value. The
                // project-id exception puts the limit first, so each format string must match its
                // own class.
                return string.Format(UIContent.DrarotroActivityIdLengthExceededException, mProposedValue, mFieldLengthLimit, mTruncatedValue);
            }
        }
    }
}
