using System;

namespace TalvoNix.JobServices
{
    /// <summary>
    /// A helper class that is used in using blocks across the code base, in order
    /// to wrap COM interop calls to Excel.
    /// 
    /// It provides convenience methods to determine if Excel has invoked a callback
    /// event that suspends pending COM interop calls.
    /// 
    /// COM interop calls must never be executed within a callback from a COM event.
    /// Patterns like Excel.RangeClass.set_Value() may call into an Excel event
    /// handler on our side (such as the range changed event), and the event
    /// handler on our side may attempt to modify some instance data or
    /// mis-handle the execution thread.
    /// 
    /// Usage Pattern: use nested calls to interop method calls
    /// using (new SafeComInteropHelper())
    /// {
    ///     // Interop call
    /// }
    /// 
    /// For the particular relevant Excel event suspending case where the Excel
    /// status bar text is being rendered while a cell edit is pending, calls to
    /// the  IsProcessing static method should be used to determine if corrective measures
    /// should be taken so as to avoid the need to revert a pending change while Excel
    /// is rendering its status bar text.
    /// </summary>
    public class SafeComInteropHelper : IDisposable
    {
        #region Static Methods

        /// <summary>
        /// Static accessor method to determine if we have an active interop call on
        /// the stack.  This indicates that an Excel/COM event triggered our
        /// event handler, the execution stack remains at the point of interop,
        /// and so operations performed within our current event handler should
        /// be kept minimal to avoid misbehavior of the Excel/COM interop system.
        /// </summary>
        public static bool IsProcessing
        {
            get
            {
                // The counter is shared by all threads. The lock keeps its increments, decrements
                // and reads consistent.
                lock (mLockObject)
                {
                    // True while any helper is undisposed. For example, two nested helpers make
                    // the count 2, disposing one leaves 1, and the result stays true.
                    return mCounter > 0;
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// On creation of this helper, mark that an interop call is on the stack.
        /// </summary>
        public SafeComInteropHelper()
        {
            lock (mLockObject)
            {
                // Each instance adds one, so every construction must be paired with exactly one
                // Dispose, normally through using.
                mCounter++;
            }
        }

        #endregion

        #region Disposal

        /// <summary>
        /// When this helper goes away, mark that a pending interop call has
        /// returned.
        /// </summary>
        public void Dispose()
        {
            lock (mLockObject)
            {
                // Dispose is not guarded against a repeated call, so disposing twice lowers the
                // count twice and can end the processing state early.
                mCounter--;
            }
        }

        #endregion

        #region Static Data

        private static object mLockObject = new object();
        private static int mCounter = 0;

        #endregion
    }
}
