/*
 * Serves a framed TCP protocol: each connection sends a 20-byte header (a 16-byte signature Guid,
 * then a little-endian Int32 length) followed by that many bytes, and gets back one frame with the
 * response signature before the socket is closed. A background thread posts one BeginAccept at a
 * time and waits on mAllDone, which AcceptCallback sets before it starts a header receive.
 * ReadCallback runs twice per connection, first for the header and then for the body, and uses
 * StateObject to tell the phases apart. The complete body goes to ReceiveComplete with the
 * accepted socket as handler, and Send frames the reply, after which SendCallback shuts the socket
 * down and closes it.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Net;
using System.IO;

namespace TalvoNix.MiteTec.SimpleServer
{
    public class HDSocketListener : IListener
    {
        /// <summary>
        /// Per-connection receive state; Signature stays Guid.Empty until the header has been
        /// parsed, which is how ReadCallback knows which phase it is in.
        /// </summary>
        private class StateObject
        {
            public Socket WorkSocket { get; set; }

            public byte[] Buffer { get; set; }

            public Guid Signature { get; set; }

            public int DataLength { get; set; }

            public StateObject(Socket socket)
            {
                this.WorkSocket = socket;
                // The first receive fills exactly one header.
                this.Buffer = new byte[Constants.HeaderSize];
                this.Signature = Guid.Empty;
                // -1 marks a length that has not been read yet.
                this.DataLength = -1;
            }
        }

        private const int ReceiveBufferSize = 8192;

        private Socket mListener;

        private Thread mWorkerThread;
        private bool mIsWorkerThreadShutDown;

        public event ReceiveCompleteHandler ReceiveComplete;
        public event LoggingRequestedHandler LoggingRequested;

        public ManualResetEvent mAllDone = new ManualResetEvent(false);

        private int mPort = -1;

        public HDSocketListener(int port)
        {
            mPort = port;
        }

        public Protocol SupportedProtocol
        {
            get { return Protocol.Tcp; }
        }

        public void StartListening()
        {
            if (mListener == null)
            {
                // Binds to every IPv4 interface on the configured port.
                IPEndPoint localEP = new IPEndPoint(IPAddress.Any, mPort);

                mListener = new Socket(localEP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
                mListener.Bind(localEP);
                // int.MaxValue asks for the largest backlog the operating system allows.
                mListener.Listen(int.MaxValue);
            }

            StartWorkerThread();
        }

        public void StopListening()
        {
            ShutdownWorkerThread();

            if (mListener != null)
            {
                try
                {
                    // Any exception from Shutdown is ignored; Close runs regardless.
                    mListener.Shutdown(SocketShutdown.Both);
                }
                catch
                {
                }
                finally
                {
                    mListener.Close();
                }
            }
        }

        private void StartWorkerThread()
        {
            if (mWorkerThread == null)
            {
                mIsWorkerThreadShutDown = false;
                mWorkerThread = new Thread(WorkerThreadProc);
                mWorkerThread.IsBackground = true;
                mWorkerThread.Name = "SocketListenerThread";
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

                // Start an asynchronous socket to listen for connections.
                mListener.BeginAccept(
                    new AsyncCallback(AcceptCallback),
                    mListener);

                // wait until AcceptCallback signals the event
                mAllDone.WaitOne();
            }
        }

        private void AcceptCallback(IAsyncResult ar)
        {
            // set the event to signal state
            mAllDone.Set();

            try
            {
                Socket listener = (Socket)ar.AsyncState;

                // An incoming connection needs to be processed.
                Socket handler = listener.EndAccept(ar);

                // to implement protocol
                // 1) Receive guid signature (in little-endian)
                // 2) Receive 4 bytes (int) integer length (in little-endian)

                StateObject stateObject = new StateObject(handler);
                
                // Begin reading the data from the client socket.
                handler.BeginReceive(stateObject.Buffer, 0, Constants.HeaderSize, SocketFlags.None, ReadCallback, stateObject);

            }
            catch (Exception ex)
            {
                Log(ex);
            }
        }

        private void ReadCallback(IAsyncResult ar)
        {
            string content = String.Empty;

            StateObject state = (StateObject)ar.AsyncState;
            Socket handler = state.WorkSocket;

            try
            {
                // Read data from the client socket. 
                int bytesRead = handler.EndReceive(ar);

                // Zero bytes means the peer closed the connection; the else branch then closes
                // this side.
                if (bytesRead > 0)
                {
                    if (state.Signature.Equals(Guid.Empty))
                    {
                        // get guid
                        while (bytesRead < Constants.HeaderSize)
                        {
                            // The async receive may return only part of the header; the rest is
                            // read synchronously on this callback thread until all 20 bytes are
                            // in.
                            int received = handler.Receive(state.Buffer, bytesRead, Constants.HeaderSize - bytesRead, SocketFlags.None);
                            if (received <= 0)
                            {
                                // Connection closed mid-header: the socket is dropped without
                                // logging or replying.
                                handler.Close();
                                return;
                            }
                            bytesRead += received;
                        }

                        using (MemoryStream stream = new MemoryStream(state.Buffer))
                        {
                            using (BinaryReader reader = new BinaryReader(stream))
                            {
                                // BinaryReader reads the Int32 little-endian, matching how
                                // Helper.SendXmlTcp writes it.
                                state.Signature = new Guid(reader.ReadBytes(16));
                                state.DataLength = reader.ReadInt32();
                            }
                        }

                        // A negative length or a foreign signature is turned into a zero-length
                        // body instead of an error.
                        if (state.DataLength < 0 || (!state.Signature.Equals(Constants.REQUEST_SIGNATURE)))
                        {
                            state.DataLength = 0;
                        }

                        // Example: a length of 10000 gives an 8192-byte buffer, and a length of
                        // 300 gives a 300-byte buffer; the body is collected in the next
                        // ReadCallback.
                        state.Buffer = new byte[Math.Min(state.DataLength, ReceiveBufferSize)];
                        handler.BeginReceive(state.Buffer, 0, state.Buffer.Length,
                            SocketFlags.None, ReadCallback, state);
                    }
                    else
                    {
                        byte[] data;
                        using (MemoryStream stream = new MemoryStream())
                        {
                            // bytesRead counts the bytes from the async receive, and the loop
                            // fetches the rest synchronously, reusing Buffer. Continuing the
                            // example, 8192 bytes arrive first and one further Receive asks for
                            // min(8192, 1808) = 1808.
                            stream.Write(state.Buffer, 0, bytesRead);
                            while (bytesRead < state.DataLength)
                            {
                                int received = handler.Receive(state.Buffer, 0, Math.Min(state.Buffer.Length, state.DataLength - bytesRead), SocketFlags.None);
                                if (received <= 0)
                                {
                                    // A short body closes the connection without calling
                                    // ReceiveComplete.
                                    handler.Close();
                                    return;
                                }
                                stream.Write(state.Buffer, 0, received);
                                bytesRead += received;
                            }
                            data = stream.ToArray();
                        }

                        if (ReceiveComplete != null)
                        {
                            // context is null for TCP; the socket alone identifies where Send must
                            // reply.
                            ReceiveComplete(this, handler, null, data);
                        }
                    }
                }
                else
                {
                    handler.Close();
                }
            }
            catch (Exception ex)
            {
                Log(ex);
                // Any failure in either phase drops the connection.
                handler.Close();
            }
        }

        public void Send(object handler, object context, byte[] byteData)
        {
            // Only the socket matters here; context is ignored.
            Socket listener = handler as Socket;

            if (listener != null)
            {
                // Example: a 100-byte reply becomes a 120-byte frame: 16 signature bytes, a 4-byte
                // length of 100, then the payload.
                byte[] outData = new byte[Constants.HeaderSize + byteData.Length];
                using (MemoryStream stream = new MemoryStream(outData))
                {
                    using (BinaryWriter writer = new BinaryWriter(stream))
                    {
                        writer.Write(Constants.RESPONSE_SIGNATURE.ToByteArray());
                        writer.Write(byteData.Length);
                        writer.Write(byteData);
                    }
                }

                // release memory
                byteData = null;

                // The socket is passed as state so SendCallback can end the send and close it.
                listener.BeginSend(outData, 0, outData.Length, SocketFlags.None, new AsyncCallback(SendCallback), handler);
            }
        }

        private void SendCallback(IAsyncResult ar)
        {
            Socket handler = (Socket)ar.AsyncState;
            try
            {
                handler.EndSend(ar);

                // One reply per connection: once the frame is sent, both directions are shut down,
                // and the finally block closes the socket even if sending failed.
                handler.Shutdown(SocketShutdown.Both);
            }
            catch (Exception ex)
            {
                Log(ex);
            }
            finally
            {
                handler.Close();
            }
        }

        private void Log(Exception ex)
        {
            if (LoggingRequested != null)
            {
                LoggingRequested(false, ex.ToString());
            }
        }
    }
}
