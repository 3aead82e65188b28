using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;


namespace TalvoNix.TimesheetServices
{
    /// <summary>
    /// Event arguments for a cancelable timesheet action.
    /// </summary>
    [Serializable]
    public class TimesheetValidatingEventArgs : EventArgs
    {
        /// <summary>
        /// Represents information about a timesheet that is
        /// in an invalid state with respect to a given
        /// action.
        /// </summary>
        public class TimesheetInfo
        {
            /// <summary>
            /// The unique identifier of the
            /// timesheet.
            /// </summary>
            public Guid UID { get; set; }


            /// <summary>
            /// Related error messages.
            /// </summary>
            public string[] ErrorMessages
            {
                // This returns a copy, so callers cannot add to or remove from the stored messages
                // through this property.
                get { return mErrorMessages.ToArray(); }
            }


            /// <summary>
            /// Add a related error message.
            /// </summary>
            /// <param name="message">An error message.</param>
            public void AddErrorMessage(string message)
            {
                // Null and empty messages are ignored, so the array never contains blank entries.
                if (!String.IsNullOrEmpty(message))
                {
                    mErrorMessages.Add(message);
                }
            }


            List<string> mErrorMessages = new List<string>();
        }


        /// <summary>
        /// Create an instance that identifies a
        /// known set of timesheets to further
        /// validate.
        /// </summary>
        /// <param name="timesheetUids">
        /// The set of timesheet unique identifiers to validate.
        /// </param>
        public TimesheetValidatingEventArgs(IEnumerable<Guid> timesheetUids)
        {
            // The UIDs are copied once at construction. Duplicates are kept as given, and a null
            // sequence causes AddRange to throw.
            mTimesheetUids.AddRange(timesheetUids);
        }


        /// <summary>
        /// Indicates if the associated action should
        /// be cancelled.
        /// </summary>
        /// <remarks>
        /// This property defaults to <b>false</b> and
        /// can only be set to <b>true</b>.  Once set
        /// to <b>true</b> the underlying action will
        /// be cancelled.
        /// </remarks>
        public bool Cancel
        {
            get { return mCancel; }
            set
            {
                // Cancel is one-way. Once any handler sets it to true, a later handler that
                // assigns false cannot undo it.
                if (value == true)
                {
                    mCancel = true;
                }
                // cannot uncancel an existing cancellation
            }
        }


        /// <summary>
        /// The unique identifiers of the timesheets
        /// being validated.
        /// </summary>
        public Guid[] TimesheetUids
        {
            // A new array is created on each read, so changes to it do not affect the validated
            // set.
            get { return mTimesheetUids.ToArray(); }
        }


        /// <summary>
        /// Error messages relating to the validation.
        /// </summary>
        /// <remarks>
        /// <para>
        /// Messages added after validation completes
        /// may not be reported to the user.
        /// </para>
        /// </remarks>
        public string[] ErrorMessages
        {
            get { return mErrorMessages.ToArray(); }
        }


        /// <summary>
        /// Add a new error message.
        /// </summary>
        /// <param name="message">The error message.</param>
        public void AddErrorMessage(string message)
        {
            if (!String.IsNullOrEmpty(message))
            {
                mErrorMessages.Add(message);
            }
        }


        /// <summary>
        /// Invalidate the timesheet with the given unique identifier.
        /// </summary>
        /// <param name="timesheetUid">A timesheet unique identifier.</param>
        public void InvalidateTimesheet(Guid timesheetUid)
        {
            InvalidateTimesheet(timesheetUid, null);
        }


        /// <summary>
        /// Invalidate the timesheet with the given unique identifier
        /// and provide an explanation as to why it's invalid.
        /// </summary>
        /// <param name="timesheetUid">A timesheet unique identifier.</param>
        /// <param name="errorMessage">Related error message.</param>
        public void InvalidateTimesheet(Guid timesheetUid, string errorMessage)
        {
            // A key stored with a null value is treated the same as a missing key and is replaced.
            // That guarantees a non-null TimesheetInfo below.
            if (!mInvalidTimesheets.TryGetValue(timesheetUid, out TimesheetInfo timesheetInfo) || timesheetInfo == null)
            {
                // The first invalidation creates the entry. Later calls for the same UID only add
                // messages, so each timesheet appears once in InvalidTimesheetUids.
                mInvalidTimesheets[timesheetUid] = timesheetInfo = new TimesheetInfo { UID = timesheetUid };
            }

            // A null message, as passed from the single-argument overload, is dropped by
            // AddErrorMessage. The timesheet is still marked invalid, just with no message.
            timesheetInfo.AddErrorMessage(errorMessage);
        }


        /// <summary>
        /// The unique identifiers of the timesheets
        /// that are invalid.
        /// </summary>
        public Guid[] InvalidTimesheetUids
        {
            // The order of these keys is not guaranteed to match the order of invalidation.
            get { return mInvalidTimesheets.Keys.ToArray(); }
        }


        /// <summary>
        /// Get related error message for the given
        /// timesheet identifier.
        /// </summary>
        /// <param name="timesheetUid">A timesheet unique identifier.</param>
        /// <returns>Related error messages or <see langword="null"/>.</returns>
        public string[] GetErrorMessages(Guid timesheetUid)
        {
            // This returns null rather than an empty array for a timesheet that was never
            // invalidated. An invalidated timesheet with no messages gets an empty array instead.
            if (mInvalidTimesheets.TryGetValue(timesheetUid, out TimesheetInfo timesheetInfo) && timesheetInfo != null)
            {
                return timesheetInfo.ErrorMessages;
            }

            return null;
        }


        private bool mCancel;
        private List<Guid> mTimesheetUids = new List<Guid>();
        private List<string> mErrorMessages = new List<string>();

        private Dictionary<Guid, TimesheetInfo> mInvalidTimesheets
            = new Dictionary<Guid, TimesheetInfo>();
    }
}
