#region File Information

// Project:   TalvoNix
// Package:   TalvoNix.JobServices
// Workfile:  ColumnChangeInfo.cs
//
// Summary:   Defines the ColumnChangeInfo class.

#endregion

#region TalvoNix.JobServices Namespace

namespace TalvoNix.JobServices
{
	#region ColumnChangeInfo Class

	/// <summary>
	/// Change information for a given column in a given business object.
	/// </summary>
	[System.Serializable]
	public class ColumnChangeInfo
	{
		public System.Guid mBusinessObjectUID;

		public string mColumnName;

		public object mCurrentValue;
		public object mProposedValue;

		public ColumnChangeInfo(System.Guid businessObjectUID, object currentValue, object proposedValue)
		{
			mBusinessObjectUID = businessObjectUID;

			mCurrentValue = (currentValue is IViewDependentValue)
				? ((IViewDependentValue)currentValue).Clone()
				: currentValue;

			mProposedValue = (proposedValue is IViewDependentValue)
				? ((IViewDependentValue)proposedValue).Clone()
				: proposedValue;
		}
	}

	#endregion
}
#endregion
