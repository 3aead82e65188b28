/*
 * Exception for a relation whose predecessor or successor activity is missing. It keeps both ends
 * of the relation and the missing activity for the message.
 */
#region NameSpaces

using System;
using TalvoNix.UserInterface;

#endregion NameSpaces


namespace TalvoNix.DrarotroIntegration.Common
{
    [Serializable]
    public class DrarotroRelationMissingActivityException : DrarotroServerException
	{
		private string mPredecessor;
		private string mSuccessor;
		private string mActivityNotFound;

		public DrarotroRelationMissingActivityException(string predecessor, string successor, string activityNotFound)
		{
			mPredecessor = predecessor;
			mSuccessor = successor;
			mActivityNotFound = activityNotFound;
		}

		public override string Message
		{
			get
			{
                // The placeholders are predecessor {0}, successor {1} and the missing activity
                // {2}.
                return string.Format(UIContent.DrarotroRelationMissingActivityException, mPredecessor, mSuccessor, mActivityNotFound);
            }
		}
	}
}
