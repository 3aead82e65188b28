/*
 * Forwards each IApplicationEvents callback to the matching public delegate field, so outside code
 * receives an event by assigning a handler to that field. Each callback checks only its own
 * delegate for null and otherwise does nothing. The internal constructor clears every delegate and
 * the cookie, so a new instance ignores all events until a handler is assigned.
 */
namespace PM {
    using System.Runtime.InteropServices;
    /// <summary>
    /// With ClassInterfaceType.None no class interface is exposed to COM, so callers reach this
    /// object only through the interfaces it implements.
    /// </summary>
    [System.Runtime.InteropServices.ClassInterfaceAttribute(ClassInterfaceType.None)]
    public sealed class IApplicationEvents_SinkHelper : IApplicationEvents {
        /// <summary>
        /// Each field holds one delegate, which may be multicast; assigning a field replaces any
        /// earlier handler for that event.
        /// </summary>
        public IApplicationEvents_OnTabChangeEventHandler m_OnTabChangeDelegate;
        public IApplicationEvents_OnTerminateEventHandler m_OnTerminateDelegate;
        public IApplicationEvents_OnTabExitEventHandler m_OnTabExitDelegate;
        public IApplicationEvents_OnTabEnterEventHandler m_OnTabEnterDelegate;
        public IApplicationEvents_OnSchedulingEndEventHandler m_OnSchedulingEndDelegate;
        public IApplicationEvents_OnSchedulingStartEventHandler m_OnSchedulingStartDelegate;
        public IApplicationEvents_OnRowDeleteRequestEventHandler m_OnRowDeleteRequestDelegate;
        public IApplicationEvents_OnRowChangeEventHandler m_OnRowChangeDelegate;
        /// <summary>
        /// No method of this class reads the cookie; it only starts at zero.
        /// </summary>
        public int m_dwCookie;
        /// <summary>
        /// The argument is passed by reference, so a handler can replace the string and the caller
        /// sees the new value.
        /// </summary>
        public void OnTabChange(ref string a) {
            if ((m_OnTabChangeDelegate != null)) {
                m_OnTabChangeDelegate(ref a);
                return;
            }
        }
        public void OnTerminate() {
            if ((m_OnTerminateDelegate != null)) {
                m_OnTerminateDelegate();
                return;
            }
        }
        public void OnTabExit() {
            if ((m_OnTabExitDelegate != null)) {
                m_OnTabExitDelegate();
                return;
            }
        }
        public void OnTabEnter() {
            if ((m_OnTabEnterDelegate != null)) {
                m_OnTabEnterDelegate();
                return;
            }
        }
        public void OnSchedulingEnd() {
            if ((m_OnSchedulingEndDelegate != null)) {
                m_OnSchedulingEndDelegate();
                return;
            }
        }
        public void OnSchedulingStart() {
            if ((m_OnSchedulingStartDelegate != null)) {
                m_OnSchedulingStartDelegate();
                return;
            }
        }
        /// <summary>
        /// Both arguments are by reference, so values a handler writes into a and b go back to the
        /// caller; with no handler both stay unchanged.
        /// </summary>
        public void OnRowDeleteRequest(ref bool a, ref object b) {
            if ((m_OnRowDeleteRequestDelegate != null)) {
                m_OnRowDeleteRequestDelegate(ref a, ref b);
                return;
            }
        }
        public void OnRowChange() {
            if ((m_OnRowChangeDelegate != null)) {
                m_OnRowChangeDelegate();
                return;
            }
        }
        /// <summary>
        /// Internal, so only code in this assembly can create the helper.
        /// </summary>
        internal IApplicationEvents_SinkHelper() {
            this.m_dwCookie = 0;
            this.m_OnTabChangeDelegate = null;
            this.m_OnTerminateDelegate = null;
            this.m_OnTabExitDelegate = null;
            this.m_OnTabEnterDelegate = null;
            this.m_OnSchedulingEndDelegate = null;
            this.m_OnSchedulingStartDelegate = null;
            this.m_OnRowDeleteRequestDelegate = null;
            this.m_OnRowChangeDelegate = null;
        }
    }
}
