/*
 * Activity-code-not-found exception with its own message text. It reuses the stored code and field
 * name and changes only the format string.
 */
#region NameSpaces

using System;
using TalvoNix.UserInterface;

#endregion NameSpaces


namespace TalvoNix.DrarotroIntegration.Common
{
    [Serializable]
    public class DrarotroProjectActivityCodeNotFoundException : DrarotroActivityCodeNotFoundException
    {
        public DrarotroProjectActivityCodeNotFoundException(string activityCode, string fieldName) : base(activityCode, fieldName)
        {
        }
        public override string Message
        {
            get
            {
                return string.Format(UIContent.DrarotroProjectActivityCodeNotFoundException, mActivityCode, mFieldName);
            }
        }
    }
}
