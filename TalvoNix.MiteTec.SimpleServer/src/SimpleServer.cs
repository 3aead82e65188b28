/*
 * Abstract base for a server that receives XML over HTTP/HTTPS and framed TCP, processes each
 * message on one worker thread and sends the result back through the listener that received it.
 * Start creates the worker thread and queue, builds listeners from the ports in appSettings,
 * subscribes to their events and starts them; Stop undoes these steps. Listener callbacks only
 * clone the data into a Request and enqueue it. The worker runs the derived class's ProcessData
 * and then calls the listener's Send with the original handler and context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using TalvoNix.NetworkServices.Common;
using System.Threading;
using System.Configuration;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.MiteTec.SimpleServer
{
    public abstract class SimpleServer
    {
        /// <summary>
        /// Holds everything needed to reply later: the protocol picks the listener, and handler and
        /// context are passed back to its Send unchanged.
        /// </summary>
        private class Request
        {
            public Protocol ProtocolType { get; set; }
            public object Handler { get; set; }
            public object Context { get; set; }
            public byte[] XmlIn { get; set; }

            public Request(Protocol protocolType, object handler, object context, byte[] xmlIn)
            {
                this.ProtocolType = protocolType;
                this.Handler = handler;
                this.Context = context;
                // The received bytes are cloned so the queued request does not share the array
                // passed to the event.
                this.XmlIn = (byte[])xmlIn.Clone();
            }
        }

        public const int PortDefault = 8006;

        /// <summary>
        /// Pause in milliseconds after each processed request.
        /// </summary>
        private const int SleepBetween = 100;

        private Thread mWorkerThread;
        private WaitQueue mWorkerQueue;
        private bool mIsWorkerThreadShutDown;

        /// <summary>
        /// At most one listener per protocol; SetListener replaces an existing entry.
        /// </summary>
        private Dictionary<Protocol, IListener> mListenersByProtocol = new Dictionary<Protocol, IListener>();

        private object mWorkerQueueLock = new object();

        protected SimpleServer()
        {
        }

        public void Start()
        {
            // need to start the background worker thread first
            StartWorkerThread();

            // The worker queue must exist before the listeners start, because their callbacks
            // enqueue into it.
            ConfigureListeners();
            StartListening();
        }

        public void Stop()
        {
            // Listeners stop first so that no new requests are enqueued while the worker shuts
            // down.
            StopListening();
            ShutdownWorkerThread();
        }

        protected void ConfigureListeners()
        {
            // http and https
            string[] prefixes = new string[] { "http", "https" }
                .Select(protocol => new { Protocol = protocol, Port = GetPort(protocol) })
                .Where(x => x.Port > 0)
                .Select(x => string.Format("{0}://+:{1}/", x.Protocol, x.Port))
                .ToArray();

            if (prefixes.Length > 0)
            {
                // One HDHttpListener serves every HTTP and HTTPS prefix.
                SetListener(new HDHttpListener(prefixes));
            }

            int port = GetPort("tcpip");

            if (port > 0)
            {
                SetListener(new HDSocketListener(port));
            }
        }

        private void StartListening()
        {
            foreach (IListener listener in mListenersByProtocol.Values)
            {
                // Handlers are attached before StartListening so that the first request already
                // has a subscriber.
                listener.ReceiveComplete += new ReceiveCompleteHandler(HandleReceiveComplete);
                listener.LoggingRequested += new LoggingRequestedHandler(HandleLoggingRequested);
                listener.StartListening();
            }
        }

        private void StopListening()
        {
            foreach (IListener listener in mListenersByProtocol.Values)
            {
                listener.StopListening();
                listener.ReceiveComplete -= new ReceiveCompleteHandler(HandleReceiveComplete);
                listener.LoggingRequested -= new LoggingRequestedHandler(HandleLoggingRequested);
            }

            // Clearing the map lets the next Start rebuild the listeners from configuration.
            mListenersByProtocol.Clear();
        }

        private void WorkerThreadProc()
        {
            // Looping until draining is requested by the ending-thread
            Request request = mWorkerQueue.WaitPeek() as Request;
            // Runs until a null item is returned or the shutdown flag is set; each request is
            // peeked, handled, and only then dequeued.
            while ((request != null) && (!mIsWorkerThreadShutDown))
            {
                try
                {
                    // process
                    HandleRequest(request);
                    mWorkerQueue.Dequeue();
                }
                catch (Exception ex)
                {
                    // Logging thread's exception and continues
                    LogManager.Log(ex); 
                }
                finally
                {
                    // select next node
                    request = null;
                    request = mWorkerQueue.WaitPeek() as Request;
                }
                // sleeping
                Thread.Sleep(SleepBetween);
            }
        }

        private void StartWorkerThread()
        {
            if (mWorkerThread == null)
            {
                // A new queue is created on every start, so a restart after Stop does not reuse
                // the disposed one.
                mWorkerQueue = new WaitQueue();
                
                mIsWorkerThreadShutDown = false;
                mWorkerThread = new Thread(WorkerThreadProc);
                mWorkerThread.IsBackground = true;
                mWorkerThread.Name = "LassoMiteTecWorkerThread";
                ThreadCultureHelper.AssignCulture(mWorkerThread);
                mWorkerThread.Start();
            }
        }

        private void ShutdownWorkerThread()
        {
            if (mWorkerThread != null)
            {
                // The queue is disposed before the join, and the thread then gets up to 500 ms to
                // finish.
                mWorkerQueue.Dispose();
                mWorkerThread.Join(500);
                mIsWorkerThreadShutDown = true;
                mWorkerThread = null;
            }
        }

        private void HandleRequest(Request request)
        {
            byte[] result = null;
            // get data from request
            try
            {
                // A ProcessData failure is logged and the reply becomes an empty byte array, so
                // the client still gets an answer; over TCP that is a 20-byte frame with length 0.
                result = ProcessData(request.XmlIn);
            }
            catch (Exception ex)
            {
                // empty data as output
                LogManager.Log(ex);
            }

            // send back data
            try
            {
                // get listener
                IListener listener = GetListener(request.ProtocolType);

                if (listener != null)
                {
                    listener.Send(request.Handler, request.Context, result ?? new byte[] { });
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
            }
        }

        private void HandleReceiveComplete(IListener listener, object handler, object context, byte[] data)
        {
            // enque the request data
            mWorkerQueue.Enqueue(new Request(listener.SupportedProtocol, handler, context, data));
        }

        private void HandleLoggingRequested(bool isDebug, string message, params object[] stringParams)
        {
            if (isDebug)
            {
                LogManager.Log(Level.Debug, message, stringParams);
            }
            else
            {
                // Non-debug messages, including listener exceptions, are logged at Level.Custom.
                LogManager.Log(Level.Custom, message, stringParams);
            }
        }

        protected IListener GetListener(Protocol protocol)
        {
            IListener ret;
            if (!mListenersByProtocol.TryGetValue(protocol, out ret))
            {
                return null;
            }

            return ret;
        }

        protected void SetListener(IListener listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException("listener");
            }

            mListenersByProtocol[listener.SupportedProtocol] = listener;
        }

        protected int GetPort(string key)
        {
            if (key != null)
            {
                // Get the appSetting value
                string val = ConfigurationManager.AppSettings[key];

                // Check if the appSetting value exists and can be converted to a port
                int port;
                // Values outside 0 to 65535, or non-numeric text, count as not configured; for
                // example "70000" or "abc" returns -1.
                if (!string.IsNullOrEmpty(val) && int.TryParse(val, out port)
                    && (port >= ushort.MinValue) && (port <= ushort.MaxValue))
                {
                    return port;
                }
            }
            return -1;
        }

        /// <summary>
        /// Called on the worker thread with a copy of the received bytes; the returned bytes are
        /// sent as the reply, and a null result is sent as empty.
        /// </summary>
        protected abstract byte[] ProcessData(byte[] input);

        protected abstract string ConfigurationSectionGroupName { get; }
    }
}
