/*
 * Keeps one shared master job in a static field. On the first call, Initialize creates it through
 * a factory work request and loads it. Later calls close it and, only if Close succeeds, reset its
 * application version through a second work request and load it again. Cached job state is cleaned
 * up after each load. The overrides turn column-set and accept-changes hooks into no-ops, and
 * saved job properties are always empty.
 */
using System;
using System.Collections;

namespace TalvoNix.JobServices
{
	public class BidMaster : Job
	{
		public static readonly string StaticCode = CommonStrings.Tokens.Database.DatabaseNameBidMaster;
		public static readonly Guid StaticUID = new Guid("A7AE5D74-3DD7-4380-96D3-FB98BF5A4B55");

		private static BidMaster mInstance = null;

		#region Constructors

        /// <summary>
        /// The job argument is not used; the base constructor receives null in its place.
        /// </summary>
        internal BidMaster(Job job, object[] columnValues, JobFactory factory) : base(null, columnValues, factory)
		{
        }
		#endregion

		#region Methods
        public static void Initialize()
        {
            if (mInstance == null)
            {
                mInstance = (BidMaster)BusinessObjectFactory.RequestWork(null, JobFactory.GetFactory(), "CreateBidMaster", true, true);
                mInstance.Load(false, false);
                CachedJobStateManager.Instance.CleanUp();
            }
            else
            {
                // When Close returns false, the existing instance is left as it is and is not
                // reloaded.
                if (mInstance.Close())
                {
                    // The string matches the private static ResetVersion method below, which is
                    // requested on the BidMaster type.
                    BusinessObjectFactory.RequestWork(null, typeof(BidMaster), "ResetVersion", true, true);
                    mInstance.Load(false, false);
                    CachedJobStateManager.Instance.CleanUp();
                }
            }
        }

        private static void ResetVersion()
        {
            // Stamps the master with the library's app version, then accepts the change.
            mInstance.AppVersion = JobFactory.GetFactory().GetLibraryAppVersion();
            mInstance.AcceptChanges();
        }
		#endregion

		#region Properties
        public static BidMaster Instance
        {
            get
            {
                // Null until Initialize has run.
                return mInstance;
            }
        }

        public static Job[] JobArray
        {
            get
            {
                // Builds a new one-element array on each call; before Initialize its only entry is
                // null.
                return new Job[] {mInstance};
            }
        }
		#endregion

        #region User Code Region
		protected override void PreSetColumnValueDirect(string columnName, object newValue)
		{
		}

        protected override void AcceptChangesEx()
        {
        }

        protected internal override Hashtable GetLastSavedJobPropertiesData()
        {
            return new Hashtable(); //return empty for master copy
        }
        #endregion
	}
}
