/*
 * Exception for a WBS code that goes deeper than the allowed number of tree levels. It reuses the
 * length-limit base fields to hold the level limit, the original code and the replacement code.
 */
#region NameSpaces

using System;
using TalvoNix.UserInterface;

#endregion NameSpaces


namespace TalvoNix.DrarotroIntegration.Common
{
    [Serializable]
    public class DrarotroWbsTreeLevelsExceededException : DrarotroFieldLengthExceededException
    {
        /// <summary>
        /// The level limit is stored as the field limit, the original code as the proposed value
        /// and the new code as the truncated value.
        /// </summary>
        public DrarotroWbsTreeLevelsExceededException(int wbsTreeLevelLimit, string wbsCode, string newWbsCode) :
            base(wbsTreeLevelLimit, wbsCode, newWbsCode)
        {
        }
        public override string Message
        {
            get
            {
                return string.Format(UIContent.DrarotroWbsTreeLevelsExceededException, mProposedValue, mFieldLengthLimit, mTruncatedValue);
            }
        }
    }
}
