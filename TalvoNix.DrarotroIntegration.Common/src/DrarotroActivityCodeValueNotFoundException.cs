/*
 * Narrows the activity-code failure to a single value that is missing under an existing code. It
 * adds the value and the cost item to the inherited code and field name.
 */
#region NameSpaces

using System;
using TalvoNix.UserInterface;

#endregion NameSpaces


namespace TalvoNix.DrarotroIntegration.Common
{
    [Serializable]
    public class DrarotroActivityCodeValueNotFoundException : DrarotroActivityCodeNotFoundException
	{
		private string mActivityCodeValue;
        private string mCostItem;

		public DrarotroActivityCodeValueNotFoundException(string activityCode, string fieldName, string activityCodeValue, string costItem) :
			base(activityCode, fieldName)
		{
			mActivityCodeValue = activityCodeValue;
            mCostItem = costItem;
		}

		public override string Message
		{
			get
			{
                // The placeholders are filled in this order: the value as {0}, the code as {1},
                // the field as {2} and the cost item as {3}.
                return string.Format(UIContent.DrarotroActivityCodeValueNotFoundException, mActivityCodeValue, mActivityCode, mFieldName, mCostItem);
            }
		}
	}
}
