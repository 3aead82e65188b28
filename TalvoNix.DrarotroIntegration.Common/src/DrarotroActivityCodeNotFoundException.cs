/*
 * Exception raised when an activity code named by a field cannot be found. It stores the code and
 * field name, and builds its message on each read from a UIContent format string.
 */
#region NameSpaces

using System;
using TalvoNix.UserInterface;

#endregion NameSpaces


namespace TalvoNix.DrarotroIntegration.Common
{
    [Serializable]
    public class DrarotroActivityCodeNotFoundException : DrarotroServerException
    {
        /// <summary>
        /// Protected so that derived exceptions can put these values into their own message
        /// formats.
        /// </summary>
        protected string mActivityCode;
        protected string mFieldName;

        public DrarotroActivityCodeNotFoundException(string activityCode, string fieldName)
        {
            mActivityCode = activityCode;
            mFieldName = fieldName;
        }

        public override string Message
        {
            get
            {
                return string.Format(UIContent.DrarotroActivityCodeNotFoundException, mActivityCode, mFieldName);
            }
        }
    }
}
