/*
 * Records a copy or cut of business objects by job code, table name and uids, so it can be
 * serialized. The live objects are resolved lazily: BusinessObjects looks up the job and the
 * table's factory on each read, builds its list once from the uids, and on later reads empties it
 * if the job is missing or unloaded.
 */
using System;
using System.Collections;

namespace TalvoNix.JobServices
{
	[Serializable]
	public class ClipboardInfo
	{
		private string mJobCode;
		private string mTableName;
		private ArrayList mBusinessObjectUids;
		private bool mIsCut;
        private bool mIsBlock;
		/// <summary>
		/// Not serialized, so after deserialization this is null and the list is rebuilt from the
		/// uids on the next read.
		/// </summary>
		[NonSerialized] private ArrayList mBusinessObjects;
		
		public ClipboardInfo(string jobCode, string tableName, ArrayList businessObjectUids, bool isCut, bool isBlock)
		{
			mJobCode = jobCode;
			mTableName = tableName;
			mBusinessObjectUids = businessObjectUids;
			mIsCut = isCut;
            mIsBlock = isBlock;
		}

		public Job Job
		{
			get
			{
				return JobFactory.GetFactory().GetJob(mJobCode);
			}
		}

		public string JobCode { get { return mJobCode; } }

		public BusinessObjectFactory Factory
		{
			get
			{
				return BusinessObjectManager.Instance.GetFactory(mTableName);
			}
		}

		public ArrayList BusinessObjectUids
		{
			get
			{
				return mBusinessObjectUids;
			}
		}

		public ArrayList BusinessObjects
		{
			get
			{
				if (mBusinessObjects == null)
				{
					mBusinessObjects = new ArrayList();

					Job job = Job;
					if (job != null && job.IsLoaded)
					{
						mBusinessObjects.Capacity = mBusinessObjectUids.Count;

						BusinessObjectFactory factory = Factory;
						// Uids the factory cannot resolve are skipped, so the list may be shorter
						// than the uid list.
						foreach (Guid uid in mBusinessObjectUids)
						{
							object bo = factory.GetBusinessObject(job, uid);
							if (bo != null) mBusinessObjects.Add(bo);
						}
					}
				}
				else
				{
					Job job = Job;
					if (job == null || !job.IsLoaded)
					{
						mBusinessObjects.Clear();
					}
					else
					{
						for (int i = 0; i < mBusinessObjects.Count; i++)
						{
							BusinessObject bo = (BusinessObject)mBusinessObjects[i];
							if (bo.IsDeleted || bo.IsDisposed)
							{
								// i-- keeps the index on the item that slid into the removed slot;
								// without it that item would be skipped.
								mBusinessObjects.RemoveAt(i--);
							}
						}
					}
				}
				return mBusinessObjects;
			}
		}

		public bool IsCut { get { return mIsCut; } }
        public bool IsBlock { get { return mIsBlock; } }
	}
}
