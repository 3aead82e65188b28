/*
 * Receives HTTP request bodies through HttpListener and hands each one, together with its listener
 * and response, to the ReceiveComplete event; Send later writes the reply into that same response.
 * StartListening builds and starts the HttpListener once, then launches a background thread that
 * posts one BeginGetContext at a time and waits on mAllDone until AcceptCallback signals.
 * AcceptCallback releases that wait before reading the body, so the next connection can be
 * accepted while the current one is still being read. Failures are reported through
 * LoggingRequested and abort the response.
 */
using System;
using System.Linq;
using System.Threading;
using System.Net;
using System.IO;

namespace TalvoNix.MiteTec.SimpleServer
{
    public class HDHttpListener : IListener
    {
        /// <summary>
        /// Upper bound on the read chunk; smaller bodies get a chunk exactly their size.
        /// </summary>
        private const int ReadBufferSize = 8192;

        /// <summary>
        /// Reset by the worker thread before each BeginGetContext and set by AcceptCallback, so at
        /// most one accept is pending at a time.
        /// </summary>
        private ManualResetEvent mAllDone = new ManualResetEvent(false);

        private Thread mWorkerThread;
        private bool mIsWorkerThreadShutDown;

        private HttpListener mListener;
        private string[] mPrefixes;

        public event LoggingRequestedHandler LoggingRequested;
        public event ReceiveCompleteHandler ReceiveComplete;

        public HDHttpListener(params string[] prefixes)
        {
            if (prefixes == null)
            {
                throw new ArgumentNullException("prefixes");
            }

            if (prefixes.Length == 0)
            {
                throw new ArgumentException("empty array", "prefixes");
            }

            // Each prefix is later passed to HttpListener.Prefixes.Add, so null or empty entries
            // are rejected here rather than at StartListening.
            if (prefixes.Any(p => string.IsNullOrEmpty(p)))
            {
                throw new ArgumentException("one of the prefixes is either null or empty string", "prefixes");
            }

            mPrefixes = prefixes;
        }

        private void StartWorkerThread()
        {
            if (mWorkerThread == null)
            {
                mIsWorkerThreadShutDown = false;
                mWorkerThread = new Thread(WorkerThreadProc);
                mWorkerThread.IsBackground = true;
                mWorkerThread.Name = "HttpListenerThread";
                mWorkerThread.Start();
            }
        }

        private void ShutdownWorkerThread()
        {
            if (mWorkerThread != null)
            {
                mWorkerThread.Join(500);
                mIsWorkerThreadShutDown = true;
                mWorkerThread = null;
            }
        }

        private void WorkerThreadProc()
        {
            // Looping until draining is requested by the ending-thread
            while (!mIsWorkerThreadShutDown)
            {
                // Set the event to nonsignaled state.
                mAllDone.Reset();

                //Start listening for connections.
                mListener.BeginGetContext(AcceptCallback, mListener);

                // wait until AcceptCallback signals the event
                mAllDone.WaitOne();
            }
        }

        private void AcceptCallback(IAsyncResult ar)
        {
            // set the event to signal state
            mAllDone.Set();

            HttpListenerResponse response = null;
            try
            {
                // AsyncState carries the listener passed to BeginGetContext; it is also handed to
                // ReceiveComplete so Send can recognise it.
                HttpListener listener = (HttpListener)ar.AsyncState;

                // Call EndGetContext to complete the asynchronous operation.
                HttpListenerContext context = listener.EndGetContext(ar);

                HttpListenerRequest request = context.Request;
                response = context.Response;

                int contentLength = 0;
                string headerSignature = request.Headers[Constants.REQUEST_SIGNATURE_STR];
                contentLength = (int)request.ContentLength64;

                // ContentLength64 is -1 when the request declares no length, for example a chunked
                // body, and such a request is rejected here.
                if (contentLength < 0)
                {
                    throw new ProtocolViolationException("Request: Invalid content length.");
                }

                // read data from request
                byte[] buffer;
                using (MemoryStream data = new MemoryStream())
                {
                    // Example: a 20000-byte body gets an 8192-byte chunk and is read in calls of
                    // at most 8192, 8192 and 3616 bytes; a 0-byte body gets an empty chunk and
                    // skips the loop.
                    byte[] chunk = new byte[Math.Min(contentLength, ReadBufferSize)];
                    int totalRead = 0;
                    while (totalRead < contentLength)
                    {
                        int read = request.InputStream.Read(chunk, 0, Math.Min(chunk.Length, contentLength - totalRead));
                        // Read returning 0 before contentLength bytes have arrived means the
                        // client ended the body early.
                        if (read <= 0)
                        {
                            throw new EndOfStreamException("Request: Unexpected end of data.");
                        }
                        data.Write(chunk, 0, read);
                        totalRead += read;
                    }
                    buffer = data.ToArray();
                }

                // With no subscriber the response is closed at once with no body, so the client is
                // not left waiting.
                if (ReceiveComplete != null)
                {
                    ReceiveComplete(this, listener, response, buffer);
                }
                else
                {
                    response.Close();
                }
            }
            catch (Exception ex)
            {
                Log(ex);
                // response is still null if EndGetContext itself failed; otherwise the connection
                // is aborted instead of answered.
                if (response != null)
                {
                    response.Abort();
                }
            }
        }

        #region IListener Members

        public Protocol SupportedProtocol
        {
            get { return Protocol.Http; }
        }

        public void StartListening()
        {
            if (mListener == null)
            {
                mListener = new HttpListener();

                foreach (string prefix in mPrefixes)
                {
                    mListener.Prefixes.Add(prefix);
                }

                // Digest authentication is required only on TLS connections; plain HTTP requests
                // are accepted anonymously.
                mListener.AuthenticationSchemeSelectorDelegate =
                    request => (request.IsSecureConnection) ? AuthenticationSchemes.Digest : AuthenticationSchemes.Anonymous;
                mListener.Start();
            }

            // Called even when the listener already exists; StartWorkerThread does nothing while a
            // thread is running.
            StartWorkerThread();
        }

        public void StopListening()
        {
            ShutdownWorkerThread();

            try
            {
                // Exceptions from Close are swallowed; when Close succeeds mListener is cleared so
                // StartListening creates a new HttpListener.
                if (mListener != null)
                {
                    mListener.Close();
                }

                mListener = null;
            }
            catch
            { }
        }

        public void Send(object handler, object context, byte[] buffer)
        {
            // handler and context are the listener and response that AcceptCallback passed to
            // ReceiveComplete; anything else makes the call a no-op.
            HttpListener listener = handler as HttpListener;
            HttpListenerResponse response = context as HttpListenerResponse;

            if (listener != null && response != null)
            {
                try
                {
                    // The content length is declared before the body is written; closing the
                    // output stream finishes the response.
                    response.ContentLength64 = buffer.LongLength;
                    response.ContentType = "application/xml";
                    var output = response.OutputStream;
                    output.Write(buffer, 0, buffer.Length);
                    output.Close();
                }
                catch (Exception ex)
                {
                    Log(ex);
                }
            }
        }
        #endregion

        private void Log(Exception ex)
        {
            if (LoggingRequested != null)
            {
                // Every exception is reported as non-debug, with its full ToString text.
                LoggingRequested(false, ex.ToString());
            }
        }
    }
}
