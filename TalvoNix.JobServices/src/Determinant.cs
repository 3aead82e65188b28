using System;

namespace TalvoNix.JobServices
{
	/// A determinant that is evaluated to determine what quantity value is required for estimation
	/// of a corresponding cost category.
	[Serializable]
	public class Determinant
	{
        private string mName;
        private int mIndex;
        private DataType mDataType;
        private int mUID;
        private CostCategory mParent;

		/// Initializes an instance of the Determinant class.
		public Determinant(string name, CostCategory parent, DataType type, int uid)
		{
			// Name is trimmed on construction, so " Area " is stored as "Area"; a null name throws
			// here.
			mName = name.Trim();
			mDataType = type;
			mUID = uid;
			mParent = parent;
		}

		/// The name of this determinant.
		public string Name
		{
			get { return mName; }
		}

		/// The index of this determinant in the set of determinants that the parent cost category
		/// has.
		public int Index
		{
			get { return mIndex; }
			set { mIndex = value; }
		}

		/// The data value type of this determinant.
		public DataType DataValueType
		{
			get { return mDataType; }
		}

        /// The UID of this determinant, for use in databases.
        public int UID
        {
            get { return mUID; }
        }

		/// The <see cref="CostCategory"/> that owns this determinant.
		public CostCategory Parent 
		{
			get { return mParent; }
		}

		/// Defines the types of data that quantity values can store.
		public enum DataType
		{
			/// Double data type.
			Double = 2,
			
			/// Boolean/True-False data type.
			Boolean = 3,

			/// GUID data type.
			Guid = 4
		}
	}
}
