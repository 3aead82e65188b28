using System;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Summary description for Snapshot.
	/// </summary>
	[Serializable()]
    public class Snapshot
    {
        /// <summary>
        /// Public fields keep a row's column values and extra data in a form that can be
        /// serialized.
        /// </summary>
        public object[] mColumnValues;
        public object mExtraInfo;

        public Snapshot()
        {
        }
    }
}
