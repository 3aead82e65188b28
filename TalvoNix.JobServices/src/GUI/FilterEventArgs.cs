/*
 * Event data that carries one settable Filter for handlers to read; the Filter may be null.
 */
using System;
using TalvoNix.DataAccess;

namespace TalvoNix.JobServices.GUI
{
    /// <summary>
    /// Usefull for events that pass Filters.
    /// </summary>
    [Serializable]
    public class FilterEventArgs : EventArgs
    {
        public Filter Filter { get; set; }

        /// <summary>
        /// Chains to the other constructor with null, so Filter starts unset.
        /// </summary>
        public FilterEventArgs()
            : this(null)
        { }

        public FilterEventArgs(Filter filter)
        {
            Filter = filter;
        }
    }
}
