using System;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Guid view over an Indexer. Reads map the index to a column name through mColumnIndexMap, and
	/// writes go to the base indexer.
	/// </summary>
	public class GuidIndexer : Indexer
	{
		public GuidIndexer(BusinessObject businessObject, string fieldName, int numberOfIndices) : base(businessObject, fieldName, numberOfIndices)
		{
		}

		/// <summary>
		/// Gets an indexed guid field on the supplied BusinessObject.
		/// </summary>
		public Guid this[int index]
		{
			get
			{
				return mBusinessObject.GetColumnGuid(mColumnIndexMap[index]);
			}
			set
			{
				// A plain assignment passes direct = false, so the base setter keeps its usual
				// deleted-object check.
				this[index, false] = value;
			}
		}

		/// <summary>
		/// Sets the indexed field on the supplied BusinessObject directly bypasing deleted business object validation.
		/// </summary>
		public Guid this[int index, bool direct]
		{
			get
			{
				return this[index];
			}
			set
			{
				base[index, direct] = value;
			}
		}
	}
}
