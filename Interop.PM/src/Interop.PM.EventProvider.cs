/*
 * Connects .NET event handlers to a COM source object through its connection point. The
 * constructor takes the source as a connection point container, and the first add_ call looks up
 * one connection point and opens it. Each add_ method wraps its handler in a new sink helper,
 * advises that helper on the shared connection point, and keeps it with its cookie in one list
 * that all event kinds share. Each remove_ method finds the first helper holding an equal delegate
 * for its event and unadvises it by cookie. When that was the last helper, it releases the
 * connection point and drops the list, so the next add_ starts over.
 */
namespace PM
{
    using System;
    using System.Collections;
    using System.Runtime.InteropServices;
    using System.Threading;
    internal sealed partial class IApplicationEvents_EventProvider: 
            IApplicationEvents_Event, 
            IDisposable
    {
        /// <summary>
        /// Set once by the constructor; Init asks it for the connection point each time the
        /// connection is opened, including after an earlier one was released.
        /// </summary>
        private UCOMIConnectionPointContainer m_ConnectionPointContainer;

        /// <summary>
        /// Holds one sink helper per successful add_ call, across every event kind. It is null
        /// before the first add and after the last remove, which is why the remove_ methods count a
        /// null list as zero entries.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;

        /// <summary>
        /// Null means no connection is open. The add_ methods test this to decide whether to call
        /// Init, and the remove_ methods set it back to null after releasing the COM object.
        /// </summary>
        private UCOMIConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Opens the connection by looking up the connection point for a fixed interface ID and
        /// starting an empty helper list. Callers hold the lock and have seen m_ConnectionPoint as
        /// null, because this replaces the list without unadvising anything in it.
        /// </summary>
        void Init() {
            UCOMIConnectionPoint connectionPoint = null;
            // The Guid(byte[]) constructor needs exactly 16 bytes. It reads the first eight as
            // little-endian Data1, Data2 and Data3 fields, so the array is not in the order of the
            // GUID's usual text form.
            Guid iIDApplicationEvents = new Guid(new byte[] {
                        35, 
                        137, 
                        242, 
                        29, 
                        237, 
                        58, 
                        212, 
                        17, 
                        178, 
                        169, 
                        0, 
                        192, 
                        79, 
                        107, 
                        193, 
                        179});
            // The point is stored only after this call returns, so a failed lookup leaves
            // m_ConnectionPoint null and a later add_ call tries again.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref iIDApplicationEvents, out connectionPoint);
            this.m_ConnectionPoint = connectionPoint;
            // A new list replaces any earlier one. That is sound only because the remove_ methods
            // null the list in the same step that releases the previous connection point.
            this.m_aEventSinkHelpers = new ArrayList();
            return;
        }
        /// <summary>
        /// Calls Init if needed, then creates a helper, advises it, stores the cookie and delegate,
        /// and finally lists the helper. The helper joins the list only after Advise has succeeded,
        /// so a failed Advise leaves no entry for a remove_ method to unadvise later.
        /// </summary>
        public void add_OnTabChange(IApplicationEvents_OnTabChangeEventHandler handler) {
            // Enter is called before the try so that the Exit in the finally runs only once the
            // lock is held. The same lock on the instance guards every add_ and remove_ method
            // here, keeping the list and the connection point in step.
            Monitor.Enter(this);
            try {
                if (this.m_ConnectionPoint == null) {
                    this.Init();
                }
                // A fresh helper is made on every call, even for a handler already added. Adding
                // the same delegate twice advises two sinks, and it takes two removes to detach
                // both.
                IApplicationEvents_SinkHelper iApplicationEvents_SinkHelper = new IApplicationEvents_SinkHelper();
                int pdwCookie = 0;
                this.m_ConnectionPoint.Advise(iApplicationEvents_SinkHelper, out pdwCookie);
                // The cookie is what the matching remove_ method later passes to Unadvise to
                // detach this exact sink.
                iApplicationEvents_SinkHelper.m_dwCookie = pdwCookie;
                iApplicationEvents_SinkHelper.m_OnTabChangeDelegate = handler;
                this.m_aEventSinkHelpers.Add(iApplicationEvents_SinkHelper);
            }
            finally {
                Monitor.Exit(this);
            }
            return;
        }
        /// <summary>
        /// Unsubscribes the first helper whose tab-change delegate equals the handler. A handler
        /// never added, or a null list, leaves everything unchanged. Delegate Equals compares
        /// target and method, so a new delegate built from the same method and object also matches.
        /// </summary>
        public void remove_OnTabChange(IApplicationEvents_OnTabChangeEventHandler handler) {
            Monitor.Enter(this);
            try {
                // count is read once, before the loop. This works because the loop breaks right
                // after its only RemoveAt, so the shifted indexes are never visited.
                int count = (this.m_aEventSinkHelpers == null) ? 0 : this.m_aEventSinkHelpers.Count;
                for (int index = 0; index < count; index++) {
                    IApplicationEvents_SinkHelper iApplicationEvents_SinkHelper = ((IApplicationEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                    // The null test skips helpers made for other event kinds, since each helper
                    // carries only the one delegate its add_ method set.
                    if ((iApplicationEvents_SinkHelper.m_OnTabChangeDelegate != null) && 
                        iApplicationEvents_SinkHelper.m_OnTabChangeDelegate.Equals(handler)) {
                        this.m_aEventSinkHelpers.RemoveAt(index);
                        this.m_ConnectionPoint.Unadvise(iApplicationEvents_SinkHelper.m_dwCookie);
                        // count is the size before the removal, so count <= 1 means the list is
                        // now empty. Example: with a tab-change handler and a terminate handler
                        // added, removing the tab-change one sees count 2 and the connection stays
                        // open. Removing the terminate one next sees count 1 and tears the
                        // connection down.
                        if (count <= 1) {
                            // Both fields are nulled after the release so that the next add_ call
                            // finds no connection and calls Init to look up a fresh one.
                            Marshal.ReleaseComObject(this.m_ConnectionPoint);
                            this.m_ConnectionPoint = null;
                            this.m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
            return;
        }
        /// <summary>
        /// Follows the same steps as add_OnTabChange for the terminate event. Only the delegate
        /// field set on the helper differs, and it shares the one connection point and list with
        /// every other event kind.
        /// </summary>
        public void add_OnTerminate(IApplicationEvents_OnTerminateEventHandler handler) {
            Monitor.Enter(this);
            try {
                if (this.m_ConnectionPoint == null) {
                    this.Init();
                }
                IApplicationEvents_SinkHelper iApplicationEvents_SinkHelper = new IApplicationEvents_SinkHelper();
                int pdwCookie = 0;
                this.m_ConnectionPoint.Advise(iApplicationEvents_SinkHelper, out pdwCookie);
                iApplicationEvents_SinkHelper.m_dwCookie = pdwCookie;
                iApplicationEvents_SinkHelper.m_OnTerminateDelegate = handler;
                this.m_aEventSinkHelpers.Add(iApplicationEvents_SinkHelper);
            }
            finally {
                Monitor.Exit(this);
            }
            return;
        }
        /// <summary>
        /// Like every remove_ method here, it detaches at most one helper per call, so a terminate
        /// handler added three times needs three removes.
        /// </summary>
        public void remove_OnTerminate(IApplicationEvents_OnTerminateEventHandler handler) {
            Monitor.Enter(this);
            try {
                int count = (this.m_aEventSinkHelpers == null) ? 0 : this.m_aEventSinkHelpers.Count;
                for (int index = 0; index < count; index++) {
                    IApplicationEvents_SinkHelper iApplicationEvents_SinkHelper = ((IApplicationEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                    if ((iApplicationEvents_SinkHelper.m_OnTerminateDelegate != null) && 
                        iApplicationEvents_SinkHelper.m_OnTerminateDelegate.Equals(handler)) {
                        this.m_aEventSinkHelpers.RemoveAt(index);
                        this.m_ConnectionPoint.Unadvise(iApplicationEvents_SinkHelper.m_dwCookie);
                        if (count <= 1) {
                            Marshal.ReleaseComObject(this.m_ConnectionPoint);
                            this.m_ConnectionPoint = null;
                            this.m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
            return;
        }
        /// <summary>
        /// If another add_ call already opened the connection point, this call skips Init and
        /// advises one more sink on the same point, which gets its own cookie.
        /// </summary>
        public void add_OnTabExit(IApplicationEvents_OnTabExitEventHandler handler) {
            Monitor.Enter(this);
            try {
                if (this.m_ConnectionPoint == null) {
                    this.Init();
                }
                IApplicationEvents_SinkHelper iApplicationEvents_SinkHelper = new IApplicationEvents_SinkHelper();
                int pdwCookie = 0;
                this.m_ConnectionPoint.Advise(iApplicationEvents_SinkHelper, out pdwCookie);
                iApplicationEvents_SinkHelper.m_dwCookie = pdwCookie;
                iApplicationEvents_SinkHelper.m_OnTabExitDelegate = handler;
                this.m_aEventSinkHelpers.Add(iApplicationEvents_SinkHelper);
            }
            finally {
                Monitor.Exit(this);
            }
            return;
        }
        /// <summary>
        /// The search starts at index 0, so the earliest-added matching tab-exit subscription is
        /// the one removed.
        /// </summary>
        public void remove_OnTabExit(IApplicationEvents_OnTabExitEventHandler handler) {
            Monitor.Enter(this);
            try {
                int count = (this.m_aEventSinkHelpers == null) ? 0 : this.m_aEventSinkHelpers.Count;
                for (int index = 0; index < count; index++) {
                    IApplicationEvents_SinkHelper iApplicationEvents_SinkHelper = ((IApplicationEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                    if ((iApplicationEvents_SinkHelper.m_OnTabExitDelegate != null) && 
                        iApplicationEvents_SinkHelper.m_OnTabExitDelegate.Equals(handler)) {
                        this.m_aEventSinkHelpers.RemoveAt(index);
                        this.m_ConnectionPoint.Unadvise(iApplicationEvents_SinkHelper.m_dwCookie);
                        if (count <= 1) {
                            Marshal.ReleaseComObject(this.m_ConnectionPoint);
                            this.m_ConnectionPoint = null;
                            this.m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
            return;
        }
        /// <summary>
        /// Each Advise gives the source one more sink to call. With N helpers in the list, N
        /// separate sinks are advised, one per handler.
        /// </summary>
        public void add_OnTabEnter(IApplicationEvents_OnTabEnterEventHandler handler) {
            Monitor.Enter(this);
            try {
                if (this.m_ConnectionPoint == null) {
                    this.Init();
                }
                IApplicationEvents_SinkHelper iApplicationEvents_SinkHelper = new IApplicationEvents_SinkHelper();
                int pdwCookie = 0;
                this.m_ConnectionPoint.Advise(iApplicationEvents_SinkHelper, out pdwCookie);
                iApplicationEvents_SinkHelper.m_dwCookie = pdwCookie;
                iApplicationEvents_SinkHelper.m_OnTabEnterDelegate = handler;
                this.m_aEventSinkHelpers.Add(iApplicationEvents_SinkHelper);
            }
            finally {
                Monitor.Exit(this);
            }
            return;
        }
        /// <summary>
        /// The teardown test counts helpers of every kind, not only tab-enter ones. The connection
        /// point is released only when no subscription of any kind remains.
        /// </summary>
        public void remove_OnTabEnter(IApplicationEvents_OnTabEnterEventHandler handler) {
            Monitor.Enter(this);
            try {
                int count = (this.m_aEventSinkHelpers == null) ? 0 : this.m_aEventSinkHelpers.Count;
                for (int index = 0; index < count; index++) {
                    IApplicationEvents_SinkHelper iApplicationEvents_SinkHelper = ((IApplicationEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                    if ((iApplicationEvents_SinkHelper.m_OnTabEnterDelegate != null) && 
                        iApplicationEvents_SinkHelper.m_OnTabEnterDelegate.Equals(handler)) {
                        this.m_aEventSinkHelpers.RemoveAt(index);
                        this.m_ConnectionPoint.Unadvise(iApplicationEvents_SinkHelper.m_dwCookie);
                        if (count <= 1) {
                            Marshal.ReleaseComObject(this.m_ConnectionPoint);
                            this.m_ConnectionPoint = null;
                            this.m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
            return;
        }
        /// <summary>
        /// Same steps as the other add_ methods; the scheduling-end delegate is the only field set
        /// on the new helper besides its cookie.
        /// </summary>
        public void add_OnSchedulingEnd(IApplicationEvents_OnSchedulingEndEventHandler handler) {
            Monitor.Enter(this);
            try {
                if (this.m_ConnectionPoint == null) {
                    this.Init();
                }
                IApplicationEvents_SinkHelper iApplicationEvents_SinkHelper = new IApplicationEvents_SinkHelper();
                int pdwCookie = 0;
                this.m_ConnectionPoint.Advise(iApplicationEvents_SinkHelper, out pdwCookie);
                iApplicationEvents_SinkHelper.m_dwCookie = pdwCookie;
                iApplicationEvents_SinkHelper.m_OnSchedulingEndDelegate = handler;
                this.m_aEventSinkHelpers.Add(iApplicationEvents_SinkHelper);
            }
            finally {
                Monitor.Exit(this);
            }
            return;
        }
        /// <summary>
        /// Delegate Equals returns false for a null argument, so passing a null handler matches no
        /// helper and changes nothing.
        /// </summary>
        public void remove_OnSchedulingEnd(IApplicationEvents_OnSchedulingEndEventHandler handler) {
            Monitor.Enter(this);
            try {
                int count = (this.m_aEventSinkHelpers == null) ? 0 : this.m_aEventSinkHelpers.Count;
                for (int index = 0; index < count; index++) {
                    IApplicationEvents_SinkHelper iApplicationEvents_SinkHelper = ((IApplicationEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                    if ((iApplicationEvents_SinkHelper.m_OnSchedulingEndDelegate != null) && 
                        iApplicationEvents_SinkHelper.m_OnSchedulingEndDelegate.Equals(handler)) {
                        this.m_aEventSinkHelpers.RemoveAt(index);
                        this.m_ConnectionPoint.Unadvise(iApplicationEvents_SinkHelper.m_dwCookie);
                        if (count <= 1) {
                            Marshal.ReleaseComObject(this.m_ConnectionPoint);
                            this.m_ConnectionPoint = null;
                            this.m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
            return;
        }
        /// <summary>
        /// A null handler still goes through Advise. A sink is registered and kept with a null
        /// delegate, and no remove_ method can match it afterward.
        /// </summary>
        public void add_OnSchedulingStart(IApplicationEvents_OnSchedulingStartEventHandler handler) {
            Monitor.Enter(this);
            try {
                if (this.m_ConnectionPoint == null) {
                    this.Init();
                }
                IApplicationEvents_SinkHelper iApplicationEvents_SinkHelper = new IApplicationEvents_SinkHelper();
                int pdwCookie = 0;
                this.m_ConnectionPoint.Advise(iApplicationEvents_SinkHelper, out pdwCookie);
                iApplicationEvents_SinkHelper.m_dwCookie = pdwCookie;
                iApplicationEvents_SinkHelper.m_OnSchedulingStartDelegate = handler;
                this.m_aEventSinkHelpers.Add(iApplicationEvents_SinkHelper);
            }
            finally {
                Monitor.Exit(this);
            }
            return;
        }
        /// <summary>
        /// A helper made by add_OnSchedulingEnd holds the same-shaped slot for a different event,
        /// but only m_OnSchedulingStartDelegate is tested here, so it is never matched by this
        /// method.
        /// </summary>
        public void remove_OnSchedulingStart(IApplicationEvents_OnSchedulingStartEventHandler handler) {
            Monitor.Enter(this);
            try {
                int count = (this.m_aEventSinkHelpers == null) ? 0 : this.m_aEventSinkHelpers.Count;
                for (int index = 0; index < count; index++) {
                    IApplicationEvents_SinkHelper iApplicationEvents_SinkHelper = ((IApplicationEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                    if ((iApplicationEvents_SinkHelper.m_OnSchedulingStartDelegate != null) && 
                        iApplicationEvents_SinkHelper.m_OnSchedulingStartDelegate.Equals(handler)) {
                        this.m_aEventSinkHelpers.RemoveAt(index);
                        this.m_ConnectionPoint.Unadvise(iApplicationEvents_SinkHelper.m_dwCookie);
                        if (count <= 1) {
                            Marshal.ReleaseComObject(this.m_ConnectionPoint);
                            this.m_ConnectionPoint = null;
                            this.m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
            return;
        }
        /// <summary>
        /// Same steps as the other add_ methods, setting only the row-delete-request delegate on
        /// its helper.
        /// </summary>
        public void add_OnRowDeleteRequest(IApplicationEvents_OnRowDeleteRequestEventHandler handler) {
            Monitor.Enter(this);
            try {
                if (this.m_ConnectionPoint == null) {
                    this.Init();
                }
                IApplicationEvents_SinkHelper iApplicationEvents_SinkHelper = new IApplicationEvents_SinkHelper();
                int pdwCookie = 0;
                this.m_ConnectionPoint.Advise(iApplicationEvents_SinkHelper, out pdwCookie);
                iApplicationEvents_SinkHelper.m_dwCookie = pdwCookie;
                iApplicationEvents_SinkHelper.m_OnRowDeleteRequestDelegate = handler;
                this.m_aEventSinkHelpers.Add(iApplicationEvents_SinkHelper);
            }
            finally {
                Monitor.Exit(this);
            }
            return;
        }
        /// <summary>
        /// Removing a row-delete-request handler while other kinds stay subscribed keeps the
        /// connection open, because count then exceeds 1.
        /// </summary>
        public void remove_OnRowDeleteRequest(IApplicationEvents_OnRowDeleteRequestEventHandler handler) {
            Monitor.Enter(this);
            try {
                int count = (this.m_aEventSinkHelpers == null) ? 0 : this.m_aEventSinkHelpers.Count;
                for (int index = 0; index < count; index++) {
                    IApplicationEvents_SinkHelper iApplicationEvents_SinkHelper = ((IApplicationEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                    if ((iApplicationEvents_SinkHelper.m_OnRowDeleteRequestDelegate != null) && 
                        iApplicationEvents_SinkHelper.m_OnRowDeleteRequestDelegate.Equals(handler)) {
                        this.m_aEventSinkHelpers.RemoveAt(index);
                        this.m_ConnectionPoint.Unadvise(iApplicationEvents_SinkHelper.m_dwCookie);
                        if (count <= 1) {
                            Marshal.ReleaseComObject(this.m_ConnectionPoint);
                            this.m_ConnectionPoint = null;
                            this.m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
            return;
        }
        /// <summary>
        /// Same steps as the other add_ methods, setting only the row-change delegate on its
        /// helper.
        /// </summary>
        public void add_OnRowChange(IApplicationEvents_OnRowChangeEventHandler handler) {
            Monitor.Enter(this);
            try {
                if (this.m_ConnectionPoint == null) {
                    this.Init();
                }
                IApplicationEvents_SinkHelper iApplicationEvents_SinkHelper = new IApplicationEvents_SinkHelper();
                int pdwCookie = 0;
                this.m_ConnectionPoint.Advise(iApplicationEvents_SinkHelper, out pdwCookie);
                iApplicationEvents_SinkHelper.m_dwCookie = pdwCookie;
                iApplicationEvents_SinkHelper.m_OnRowChangeDelegate = handler;
                this.m_aEventSinkHelpers.Add(iApplicationEvents_SinkHelper);
            }
            finally {
                Monitor.Exit(this);
            }
            return;
        }
        /// <summary>
        /// Same search as the other remove_ methods, matching only on the row-change delegate; the
        /// first equal one found is unadvised and dropped.
        /// </summary>
        public void remove_OnRowChange(IApplicationEvents_OnRowChangeEventHandler handler) {
            Monitor.Enter(this);
            try {
                int count = (this.m_aEventSinkHelpers == null) ? 0 : this.m_aEventSinkHelpers.Count;
                for (int index = 0; index < count; index++) {
                    IApplicationEvents_SinkHelper iApplicationEvents_SinkHelper = ((IApplicationEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                    if ((iApplicationEvents_SinkHelper.m_OnRowChangeDelegate != null) && 
                        iApplicationEvents_SinkHelper.m_OnRowChangeDelegate.Equals(handler)) {
                        this.m_aEventSinkHelpers.RemoveAt(index);
                        this.m_ConnectionPoint.Unadvise(iApplicationEvents_SinkHelper.m_dwCookie);
                        if (count <= 1) {
                            Marshal.ReleaseComObject(this.m_ConnectionPoint);
                            this.m_ConnectionPoint = null;
                            this.m_aEventSinkHelpers = null;
                        }
                        break;
                    }
                }
            }
            finally {
                Monitor.Exit(this);
            }
            return;
        }
        /// <summary>
        /// The cast throws InvalidCastException when the object does not expose the connection
        /// point container interface. No connection point is looked up here; that waits for the
        /// first add_ call.
        /// </summary>
        public IApplicationEvents_EventProvider(object container) {
            this.m_ConnectionPointContainer = ((UCOMIConnectionPointContainer)(container));
        }
        public void Dispose() {
            this.ReleaseConnection();
            // The finalizer's work has already run on the line above, so suppressing finalization
            // stops the runtime from running it a second time.
            GC.SuppressFinalize(this);
        }
    }
}
