/*
 * Collects the outcome of a server operation: an optional failure, lists of cost items and cost
 * item relations, and any warnings. A failure is recorded as an exception instance, and so is each
 * warning. Results can be merged, copied or reset for reuse.
 */
#region NameSpaces

using TalvoNix.UserInterface;
using System;
using System.Collections;
using System.Collections.Generic;

#endregion NameSpaces


namespace TalvoNix.DrarotroIntegration.Common
{
    [Serializable]
    public class DrarotroServerResult : ICloneable
	{
        /// <summary>
        /// A null value means success, and IsFailure is derived only from this field.
        /// </summary>
        private DrarotroServerException mReasonForFailure;
        public bool IsFailure { get { return mReasonForFailure != null; } }
        public DrarotroServerException ReasonForFailure { get { return mReasonForFailure; } set { mReasonForFailure = value; } }

		/// <summary>
		/// Both lists are created with the object, so they are never null. The getters return the
		/// live lists, so callers add items directly.
		/// </summary>
		private ArrayList mDrarotroCostItemDataList = new ArrayList();
		public ArrayList DrarotroCostItemDataList
		{
			get
			{
				return mDrarotroCostItemDataList;
			}
		}

        private ArrayList mDrarotroCostItemRelationDataList = new ArrayList();
		public ArrayList DrarotroCostItemRelationDataList
		{
			get
			{
				return mDrarotroCostItemRelationDataList;
			}
		}

        /// <summary>
        /// Stays null until the first warning is added. Warnings then returns null rather than an
        /// empty array.
        /// </summary>
        private List<DrarotroServerException> mWarnings;
        public bool HasWarnings { get { return mWarnings != null && mWarnings.Count > 0; } }
        /// <summary>
        /// Returns a new array on each read, so changing it does not affect the stored list.
        /// </summary>
        public DrarotroServerException[] Warnings
        {
            get
            {
                if (mWarnings == null)
                {
                    return null;
                }
                return mWarnings.ToArray();

            }
        }
        /// <summary>
        /// Joins the warning messages with a blank line between them. For example, warnings "A" and
        /// "B" give "A\n\nB", and no warnings give null.
        /// </summary>
        public string WarningsText
        {
            get
            {
                if (mWarnings == null || mWarnings.Count == 0)
                {
                    return null;
                }

                List<string> warnings = new List<string>();

                foreach (DrarotroServerException item in mWarnings)
                {
                    warnings.Add(item.Message);
                }

                return string.Join("\n\n", warnings.ToArray());
            }
        }
        /// <summary>
        /// A null warning is ignored, and the list is created on first use.
        /// </summary>
        public void AddWarning(DrarotroServerException warning)
        {
            if (warning != null)
            {
                if (mWarnings == null)
                {
                    mWarnings = new List<DrarotroServerException>();
                }
                mWarnings.Add(warning);
            }
        }
        /// <summary>
        /// Warnings go back to null, so HasWarnings is false and Warnings returns null afterwards.
        /// </summary>
        public void Clear()
        {
            // The relation list is emptied along with the cost item list.
            mReasonForFailure = null;
            mDrarotroCostItemDataList.Clear();
            mDrarotroCostItemRelationDataList.Clear();
            mWarnings = null;
        }
        /// <summary>
        /// An existing failure is kept, and the other result's failure is adopted only when this
        /// one has none. Warnings are appended, but the cost item and relation lists are not
        /// merged. The other result must not be null.
        /// </summary>
        public void Merge(DrarotroServerResult other)
        {
            if (ReasonForFailure == null)
            {
                ReasonForFailure = other.ReasonForFailure;
            }
            if (other.mWarnings != null)
            {
                if (mWarnings == null)
                {
                    mWarnings = new List<DrarotroServerException>(other.mWarnings);
                }
                else
                {
                    mWarnings.AddRange(other.mWarnings);
                }
            }
        }
        /// <summary>
        /// A shallow copy: the lists are new, but they hold the same items, and the failure and
        /// warning exceptions are the same instances.
        /// </summary>
        public object Clone()
        {
            DrarotroServerResult clonedResults = new DrarotroServerResult();
            clonedResults.ReasonForFailure = this.ReasonForFailure;
            clonedResults.DrarotroCostItemDataList.AddRange(this.DrarotroCostItemDataList);
            clonedResults.DrarotroCostItemRelationDataList.AddRange(this.DrarotroCostItemRelationDataList);
            if (this.HasWarnings)
            {
                clonedResults.mWarnings = new List<DrarotroServerException>(this.mWarnings);
            }
            return clonedResults;
        }
    }
}
