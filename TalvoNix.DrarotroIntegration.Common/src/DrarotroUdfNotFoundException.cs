/*
 * Exception raised when a user-defined field value cannot be found. It keeps the value and the
 * field name, which fill {0} and {1} of the UIContent message.
 */
#region NameSpaces

using System;
using TalvoNix.UserInterface;

#endregion NameSpaces


namespace TalvoNix.DrarotroIntegration.Common
{
    [Serializable]
    public class DrarotroUdfNotFoundException : DrarotroServerException
	{
		private string mUdfValue;
        private string mFieldName;

		public DrarotroUdfNotFoundException(string udfValue, string fieldName)
		{
			mUdfValue = udfValue;
            mFieldName = fieldName;
		}

		public override string Message
		{
			get
			{
                return string.Format(UIContent.DrarotroUdfNotFoundException, mUdfValue, mFieldName);
            }
		}
	}
}
