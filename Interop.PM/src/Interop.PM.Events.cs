/*
 * Exposes the PM application's COM connection-point events as .NET events.
 * IApplicationEvents_Event declares them, and Application combines that interface with
 * IApplication as the coclass interface. IApplicationEvents_EventProvider implements each event by
 * forwarding add and remove to its add_ and remove_ methods. ReleaseConnection is run from the
 * provider's finalizer. Under a lock on the provider, it unadvises each sink still listed and
 * releases the connection point.
 */
namespace PM
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;

    /// <summary>
    /// Managed event view of IApplicationEvents: the runtime hands each add/remove to
    /// IApplicationEvents_EventProvider, which connects a sink to the application's connection point.
    /// </summary>
    [ComEventInterface(typeof(IApplicationEvents), typeof(IApplicationEvents_EventProvider))]
    [ComVisible(false)]
    [TypeLibType((short)16)]
    public interface IApplicationEvents_Event
    {
        event IApplicationEvents_OnRowChangeEventHandler OnRowChange;
        event IApplicationEvents_OnRowDeleteRequestEventHandler OnRowDeleteRequest;
        event IApplicationEvents_OnSchedulingStartEventHandler OnSchedulingStart;
        event IApplicationEvents_OnSchedulingEndEventHandler OnSchedulingEnd;
        event IApplicationEvents_OnTabEnterEventHandler OnTabEnter;
        event IApplicationEvents_OnTabExitEventHandler OnTabExit;
        event IApplicationEvents_OnTerminateEventHandler OnTerminate;
        event IApplicationEvents_OnTabChangeEventHandler OnTabChange;
    }

    /// <summary>
    /// Coclass interface of "PM.Application": it carries the default interface's GUID, and
    /// "new Application()" creates an ApplicationClass.
    /// </summary>
    [ComImport]
    [Guid("D437E217-24B7-11D4-B7D5-00104B873249")]
    [CoClass(typeof(ApplicationClass))]
    public interface Application : IApplication, IApplicationEvents_Event
    {
    }

    internal sealed partial class IApplicationEvents_EventProvider
    {
        /// <summary>
        /// These are explicit implementations, so the events are reachable only through
        /// IApplicationEvents_Event. Each accessor only delegates to the matching add_ or remove_
        /// method.
        /// </summary>
        event IApplicationEvents_OnRowChangeEventHandler IApplicationEvents_Event.OnRowChange { add { add_OnRowChange(value); } remove { remove_OnRowChange(value); } }
        event IApplicationEvents_OnRowDeleteRequestEventHandler IApplicationEvents_Event.OnRowDeleteRequest { add { add_OnRowDeleteRequest(value); } remove { remove_OnRowDeleteRequest(value); } }
        event IApplicationEvents_OnSchedulingStartEventHandler IApplicationEvents_Event.OnSchedulingStart { add { add_OnSchedulingStart(value); } remove { remove_OnSchedulingStart(value); } }
        event IApplicationEvents_OnSchedulingEndEventHandler IApplicationEvents_Event.OnSchedulingEnd { add { add_OnSchedulingEnd(value); } remove { remove_OnSchedulingEnd(value); } }
        event IApplicationEvents_OnTabEnterEventHandler IApplicationEvents_Event.OnTabEnter { add { add_OnTabEnter(value); } remove { remove_OnTabEnter(value); } }
        event IApplicationEvents_OnTabExitEventHandler IApplicationEvents_Event.OnTabExit { add { add_OnTabExit(value); } remove { remove_OnTabExit(value); } }
        event IApplicationEvents_OnTerminateEventHandler IApplicationEvents_Event.OnTerminate { add { add_OnTerminate(value); } remove { remove_OnTerminate(value); } }
        event IApplicationEvents_OnTabChangeEventHandler IApplicationEvents_Event.OnTabChange { add { add_OnTabChange(value); } remove { remove_OnTabChange(value); } }

        /// <summary>
        /// Disconnects every sink still advised and releases the connection point.
        /// </summary>
        void ReleaseConnection() {
            // Enter comes before try, so finally calls Exit only when the lock was taken.
            Monitor.Enter(this);
            // The empty catch swallows any exception from Unadvise or the release, so none escapes
            // the finalizer.
            try {
                // The field is set to null once released, so a later call does nothing.
                if (this.m_ConnectionPoint != null) {
                    foreach (IApplicationEvents_SinkHelper sinkHelper in this.m_aEventSinkHelpers) {
                        // Each sink helper keeps the cookie from its advise, and Unadvise needs
                        // that cookie to detach the sink.
                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    }
                    // Drops the runtime callable wrapper's reference now instead of waiting for
                    // garbage collection.
                    Marshal.ReleaseComObject(this.m_ConnectionPoint);
                    this.m_ConnectionPoint = null;
                    // Clearing both fields marks the provider as released.
                    this.m_aEventSinkHelpers = null;
                }
            }
            catch (Exception) {
            }
            finally {
                Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Runs ReleaseConnection when the provider is collected, unadvising any sinks whose
        /// handlers were never removed.
        /// </summary>
        ~IApplicationEvents_EventProvider() {
            ReleaseConnection();
        }
    }
}
