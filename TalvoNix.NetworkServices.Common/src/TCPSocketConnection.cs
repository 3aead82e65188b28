/*
 * Implements a TCP transport that can listen for clients, connect out to a server, or wrap a
 * socket that a listener accepted, exchanging fixed 16-byte GUID frames. Each received frame is a
 * marker GUID: a keep-alive marker is only logged, and any other marker is followed by a second
 * GUID, and both are passed to OnReceiveData. Connections are kept in a static list that two
 * static background threads scan. The send thread writes keep-alive frames on connections that
 * have sent nothing lately, and the receive thread drops connections that have received nothing
 * lately. Callers must wrap sends in BeginSendTransaction/EndSendTransaction, and Disconnect waits
 * for any send or accept callback in progress before closing the socket.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Resources;
using System.Threading;

namespace TalvoNix.NetworkServices.Common
{
    /// <summary>
    /// The connection list and both keep-alive threads are static, so a process that both listens
    /// and connects out runs both threads over the same list of incoming and outgoing connections.
    /// </summary>
    public class TCPSocketConnection : ITransport
    {
        /// <summary>
        /// Value names read from the company subkey under HKLM by GetKeepAliveRegistryValue; each
        /// one overrides the matching default below.
        /// </summary>
        private const string KeepAliveRegistryInitialSend = "KeepAliveInitialSend";
        private const string KeepAliveRegistryPulseInterval = "KeepAlivePulseInterval";
        private const string KeepAliveRegistrySendInterval = "KeepAliveSendInterval";
        private const string KeepAliveRegistryCheckInterval = "KeepAliveCheckInterval";

        /// <summary>
        /// Chunk size that Receive(Stream) uses for each socket read; it can be changed per
        /// connection through PacketSize.
        /// </summary>
        private static int DefaultPacketSize = 1460;

        /// <summary>
        /// Milliseconds a blocking Socket.Receive may wait before it throws; SetSocketOptions
        /// applies it to outgoing and accepted sockets.
        /// </summary>
        private static int ReceiveTimeout = 30 * 1000; // 30 seconds
        /// <summary>
        /// LingerOption counts seconds, so Close may block this long while unsent data drains.
        /// </summary>
        private static int LingerTimeout = 10; // 10 seconds

        /// <summary>
        /// Sent as a complete 16-byte frame by KeepAliveSendCallback; ReceiveCallback compares
        /// every incoming marker against it.
        /// </summary>
        private static readonly Guid KEEPALIVE_SIGNATURE = new Guid("{6CB6B3A9-929D-4eba-8452-30F8AFFA63F5}");

        /// <summary>
        /// All four are milliseconds. InitialSend and PulseInterval feed the TCP-level keep-alive
        /// option, while SendInterval and CheckInterval time the two application threads.
        /// </summary>
        private static uint DefaultKeepAliveInitialSend = 60000; // 60 seconds
        private static uint DefaultKeepAlivePulseInterval = 3000; // 3 seconds
        private static uint DefaultKeepAliveSendInterval = 25000; // 25 seconds
        private static uint DefaultKeepAliveCheckInterval = 60000; // 60 seconds

        /// <summary>
        /// Outgoing connections are added once they connect and incoming ones once they are
        /// accepted; Disconnect removes them. Any access must hold mConnectionsLock.
        /// </summary>
        private static List<TCPSocketConnection> mConnections = new List<TCPSocketConnection>();

        private static object mConnectionsLock = new object();
        /// <summary>
        /// Null while not running; the Start methods create the thread only if this is null, so at
        /// most one runs per process.
        /// </summary>
        private static Thread mKeepAliveSendThread;
        private static Thread mKeepAliveReceiveThread;
        /// <summary>
        /// Both start signalled; Start resets them before launching the thread, and Stop sets them
        /// so the thread's wait returns true and its loop ends.
        /// </summary>
        private static ManualResetEvent mKeepAliveSendEvent = new ManualResetEvent(true);
        private static ManualResetEvent mKeepAliveReceiveEvent = new ManualResetEvent(true);

        /// <summary>
        /// Set on traffic and cleared by the keep-alive threads on each tick; a flag that is still
        /// clear at the next tick marks the connection as idle.
        /// </summary>
        private bool mHasSentData;
        private bool mHasReceivedData;
        Guid mUID = Guid.Empty;
        int mPacketSize;
        string mHostName;
        int mPort;
        /// <summary>
        /// Holds the last successful resolution, so a later DNS failure falls back to the previous
        /// list.
        /// </summary>
        IPAddress[] mServerIPs;
        TransportConnectionType mConnectionType;
        Socket mSocket;
        /// <summary>
        /// Taken only by StartListening and ConnectToServer; Disconnect does not take it.
        /// </summary>
        object mSocketLock = new object();
        /// <summary>
        /// Signalled means idle. mDisconnectEvent is reset for the whole of Disconnect so Connected
        /// reads false, and mSendEvent and mAcceptEvent are reset while a send or accept callback
        /// runs so Disconnect can wait them out.
        /// </summary>
        ManualResetEvent mDisconnectEvent = new ManualResetEvent(true);
        ManualResetEvent mSendEvent = new ManualResetEvent(true);
        ManualResetEvent mReceiveEvent = new ManualResetEvent(true);
        ManualResetEvent mAcceptEvent = new ManualResetEvent(true);
        /// <summary>
        /// Exactly one GUID (16 bytes); every frame is read into it, which keeps new Guid(byte[])
        /// valid.
        /// </summary>
        byte[] mReadBuffer;
        object mSendTransactionLock = new object();
        /// <summary>
        /// A per-connection flag that SendOverSocket checks; it does not record which thread holds
        /// the lock.
        /// </summary>
        bool mSendLockActive;

        /// <summary>
        /// Raised from ReceiveCallback on a socket callback thread with the marker GUID and the
        /// following GUID.
        /// </summary>
        public event TransportConnectionReceiveDataDelegate OnReceiveData;
        public event TransportConnectionLostDelegate OnConnectionLost;
        /// <summary>
        /// Raised by the listening instance with the new Incoming connection as the second
        /// argument.
        /// </summary>
        public event TransportConnectionCreatedDelegate OnConnectionCreated;
        public event TransportConnectionCreatedDelegate OnConnectionCreatedFailed;

        /// <summary>
        /// No I/O happens here. A Listening connection uses only the port, an Outgoing connection
        /// uses host and port, and an Incoming connection is given its already accepted socket with
        /// a null host and port 0.
        /// </summary>
        public TCPSocketConnection(TransportConnectionType connectionType, string host, int port, Socket socket)
        {
            mConnectionType = connectionType;

            mHostName = host;
            mPort = port;

            mSocket = socket;

            mReadBuffer = new byte[16];
            mPacketSize = DefaultPacketSize;
        }

        public Guid UID
        {
            get { return mUID; }
            set { mUID = value; }
        }

        public int PacketSize
        {
            get { return mPacketSize; }
            set { mPacketSize = value; }
        }

        public TransportConnectionType ConnectionType
        {
            get { return mConnectionType; }
        }

        /// <summary>
        /// Holds the monitor until EndSendTransaction, so other transactions, including keep-alive
        /// sends, block and cannot interleave bytes into a multi-part message.
        /// </summary>
        public void BeginSendTransaction()
        {
            Monitor.Enter(mSendTransactionLock);
            mSendLockActive = true;
        }

        /// <summary>
        /// Must run on the thread that called BeginSendTransaction, because Monitor.Exit throws
        /// SynchronizationLockException on any other thread.
        /// </summary>
        public void EndSendTransaction()
        {
            mSendLockActive = false;
            Monitor.Exit(mSendTransactionLock);
        }

        /// <summary>
        /// Listening and Outgoing do real work; Incoming only reports whether the accepted socket
        /// is still connected, and any other type returns false.
        /// </summary>
        public bool Connect(bool logError)
        {
            switch (mConnectionType)
            {
                case TransportConnectionType.Listening:
                    return StartListening();

                case TransportConnectionType.Outgoing:
                    return ConnectToServer(logError);

                case TransportConnectionType.Incoming:
                    return mSocket != null && mSocket.Connected;
            }

            return false;
        }

        /// <summary>
        /// Accepted sockets are passed setKeepAlive false, so only outgoing sockets get the TCP
        /// keep-alive option here.
        /// </summary>
        private void SetSocketOptions(Socket socket, bool setKeepAlive)
        {
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveTimeout, ReceiveTimeout);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Linger, new LingerOption(true, LingerTimeout));
            if (setKeepAlive) SetKeepAlive(socket);
        }

        private IPAddress[] ResolveIPAddress()
        {
            IPAddress address;

            if (IPAddress.TryParse(mHostName, out address))
            {
                mServerIPs = new[] { address };
            }
            else
            {
                try
                {
                    var entry = Dns.GetHostEntry(mHostName);

                    mServerIPs = entry.AddressList;
                }
                catch (Exception ex)
                {
                    if (mServerIPs == null || mServerIPs.Length == 0)
                    {
                        Utils.Log(false, "Failed to resolve IP address for host name '{0}'.", mHostName);

                        Utils.Log(false, ex.ToString());
                    }
                }
            }

            return mServerIPs;
        }

        /// <summary>
        /// Binds IPAddress.Any on mPort with the largest backlog and arms the first accept. Bind or
        /// Listen errors propagate to the caller rather than returning false.
        /// </summary>
        private bool StartListening()
        {
            lock (mSocketLock)
            {
                var endpoint = new IPEndPoint(IPAddress.Any, mPort);

                mSocket = new Socket(endpoint.Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                mSocket.Bind(endpoint);

                mSocket.Listen(int.MaxValue);

                // AcceptCallback re-arms the accept after each client, so only this first call is
                // made here.
                mSocket.BeginAccept(AcceptCallback, mSocket);

                // Start the Keep-Alive thread
                StartKeepAliveReceiveThread();

                Utils.Log(false, "Server listening on port {0}", mPort);
            }

            return true;
        }

        /// <summary>
        /// Disconnects before raising the event so handlers already see Connected as false; an
        /// exception from a handler is logged, not rethrown.
        /// </summary>
        private void RaiseConnectionLost(string message)
        {
            Disconnect();

            try
            {
                if (OnConnectionLost != null)
                    OnConnectionLost(this, message);
            }
            catch (Exception ex)
            {
                Utils.Log(false, ex.ToString());
            }
        }

        /// <summary>
        /// Does nothing when already connected and simply reports that state. Otherwise it tries
        /// each resolved address in order and keeps the first socket that connects; if none
        /// connect, the result is false.
        /// </summary>
        private bool ConnectToServer(bool logError)
        {
            lock (mSocketLock)
            {
                if (mSocket == null || !mSocket.Connected)
                {
                    // Drops a stale socket first; for an Outgoing connection this also stops the
                    // shared send thread, which is started again below.
                    if (mSocket != null) Disconnect();

                    IPAddress[] addressArr = ResolveIPAddress();

                    if (addressArr != null)
                    {
                        // Attempt to connect to all IP addresses that resolved from DNS
                        foreach (IPAddress ipAddress in addressArr)
                        {
                            var endpoint = new IPEndPoint(ipAddress, mPort);

                            var socket = new Socket(endpoint.Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);

                            // Options are applied before Connect so the keep-alive values are in
                            // force from the handshake onward.
                            SetSocketOptions(socket, true);

                            try
                            {
                                socket.Connect(endpoint);
                            }
                            catch (SocketException ex)
                            {
                                if (logError) Utils.Log(false, ex.Message);

                                continue;
                            }

                            mSocket = socket;

                            // Arms the first 16-byte read only after mSocket is assigned, because
                            // ReceiveCallback reads mSocket and Connected.
                            mSocket.BeginReceive(mReadBuffer, 0, mReadBuffer.Length, SocketFlags.None, ReceiveCallback, this);

                            // Maintain a list of client connections to the service
                            lock (mConnectionsLock)
                            {
                                mConnections.Add(this);
                            }

                            // Start the Keep-Alive thread
                            StartKeepAliveSendThread();

                            break;
                        }
                    }
                }

                return mSocket != null && mSocket.Connected;
            }
        }

        /// <summary>
        /// The reset comes first so Connected turns false and callbacks that start now return
        /// early. The method then waits for a running send or accept to finish, shuts down and
        /// closes the socket, unregisters the connection and stops the matching static thread. It
        /// returns true in every path, and a second call finds mSocket null and only toggles the
        /// event.
        /// </summary>
        public bool Disconnect()
        {
            mDisconnectEvent.Reset();

            try
            {
                // Called from AcceptCallback only after it sets mAcceptEvent, otherwise this wait
                // would block that same thread forever.
                mSendEvent.WaitOne();
                mAcceptEvent.WaitOne();

                if (mSocket != null)
                {
                    try
                    {
                        if (mSocket.Connected)
                        {
                            mSocket.Shutdown(SocketShutdown.Both);
                        }
                    }
                    catch (SocketException ex)
                    {
                        Utils.Log(false, "Exception raised by Socket.Shutdown(). ErrorCode={0}: {1}", ex.ErrorCode, ex.ToString());
                    }
                    catch (Exception ex)
                    {
                        Utils.Log(false, "Exception raised by Socket.Shutdown(): {0}", ex.ToString());
                    }
                    finally
                    {
                        mSocket.Close();

                        // if this is a client connection to the service, remove it from the list
                        if (mConnectionType != TransportConnectionType.Listening)
                        {
                            lock (mConnectionsLock)
                            {
                                mConnections.Remove(this);
                            }
                        }

                        // If this is the outgoing connection, signal the background thread to go away
                        if (mConnectionType == TransportConnectionType.Outgoing)
                        {
                            // The thread is static, so closing any one Outgoing connection stops
                            // keep-alive sends for every registered connection until another
                            // connect starts it again.
                            StopKeepAliveSendThread();
                        }

                        // If this is the listening connection, signal the read background thread to go away
                        if (mConnectionType == TransportConnectionType.Listening)
                        {
                            StopKeepAliveReceiveThread();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Log(false, "Exception raised by Disconnect(): {0}", ex.ToString());
            }
            finally
            {
                mSocket = null;
                mDisconnectEvent.Set();
            }

            return true;
        }

        public bool Connected
        {
            get
            {
                // Also false while a Disconnect is running, because the reset event makes
                // IsDisconnectPending true.
                return !IsDisconnectPending() && mSocket != null && mSocket.Connected;
            }
        }

        private bool IsDisconnectPending()
        {
            // A zero timeout polls the event without blocking; unsignalled means a Disconnect is
            // in progress.
            return !mDisconnectEvent.WaitOne(0);
        }

        public int Send(byte[] buffer, int offset, int count)
        {
            return SendOverSocket(buffer, offset, count);
        }

        /// <summary>
        /// Reads in chunks of at most mPacketSize and appends them to the stream; with count 4000
        /// and 1460 the reads ask for 1460, 1460 and 1080. It stops early if the connection drops
        /// and returns the bytes actually written.
        /// </summary>
        public int Receive(Stream stream, int count)
        {
            var buffer = new byte[mPacketSize];

            int totalBytesRead = 0;

            while (totalBytesRead < count && Connected)
            {
                int bytesToRead = count - totalBytesRead > mPacketSize ? mPacketSize : count - totalBytesRead;

                int bytesRead = ReceiveFromSocket(buffer, 0, bytesToRead);

                totalBytesRead += bytesRead;

                stream.Write(buffer, 0, bytesRead);
            }

            return totalBytesRead;
        }

        /// <summary>
        /// Blocks until count bytes arrive or the peer closes; a ReceiveTimeout SocketException
        /// propagates to the caller.
        /// </summary>
        public int Receive(byte[] buffer, int offset, int count)
        {
            return ReceiveFromSocket(buffer, offset, count);
        }

        /// <summary>
        /// For each accepted socket it builds an Incoming connection, announces it, registers it
        /// and starts its first read. Errors for one client undo the registration and raise
        /// OnConnectionCreatedFailed, and the finally block re-arms the accept. An error in
        /// re-arming is caught outside and disconnects the listener, while an early return during
        /// disconnect leaves the accept un-armed.
        /// </summary>
        void AcceptCallback(IAsyncResult result)
        {
            bool disconnect = false;

            mAcceptEvent.Reset();

            try
            {
                if (IsDisconnectPending()) return;

                if (mSocket == null) return;

                TCPSocketConnection clientConnection = null;

                bool connectionCreated = false;
                bool connectionAdded = false;

                try
                {
                    // The listener is taken from mSocket rather than result.AsyncState, which
                    // differs between the first BeginAccept and later ones.
                    var clientSocket = mSocket.EndAccept(result);

                    if (Utils.IsRequestLoggingEnabled) Utils.Log(false, "Incoming connection from {0}.", clientSocket.RemoteEndPoint.ToString());

                    SetSocketOptions(clientSocket, false);

                    clientConnection = new TCPSocketConnection(TransportConnectionType.Incoming, null, 0, clientSocket);

                    if (OnConnectionCreated != null) OnConnectionCreated(this, clientConnection);

                    connectionCreated = true;

                    // Maintain a list of client connections
                    lock (mConnectionsLock)
                    {
                        mConnections.Add(clientConnection);
                    }

                    connectionAdded = true;

                    clientSocket.BeginReceive(clientConnection.mReadBuffer, 0, clientConnection.mReadBuffer.Length, SocketFlags.None, clientConnection.ReceiveCallback, clientConnection);
                }
                catch (Exception ex)
                {
                    Utils.Log(false, "Exception: {0} raised by AcceptCallback.  Ignoring incoming connection.", ex);

                    if (connectionAdded)
                    {
                        // Maintain a list of client connections
                        lock (mConnectionsLock)
                        {
                            mConnections.Remove(clientConnection);
                        }
                    }

                    // Raised only when OnConnectionCreated already ran for this client, so
                    // handlers only hear of failures for connections they were told about.
                    if (connectionCreated && OnConnectionCreatedFailed != null) OnConnectionCreatedFailed(this, clientConnection);
                }
                finally
                {
                    // Re-armed even after a client error so one bad client does not stop the
                    // listener; if this throws, the outer catch disconnects.
                    mSocket.BeginAccept(AcceptCallback, this);
                }
            }
            catch (Exception ex)
            {
                disconnect = true;
                Utils.Log(false, "Exception: {0} raised by AcceptCallback.  Disconnecting.", ex);
            }
            finally
            {
                mAcceptEvent.Set();

                // Runs after mAcceptEvent.Set, because Disconnect waits on that event.
                if (disconnect) Disconnect();
            }
        }

        /// <summary>
        /// Frames are 16 bytes, but EndReceive may return fewer, so blocking Receive calls complete
        /// each frame. A non-keep-alive marker is followed by a second 16-byte GUID read into the
        /// same buffer, which is safe because the marker was already copied into a Guid. The next
        /// read is re-armed at the end, and any error ends in RaiseConnectionLost after
        /// mReceiveEvent is set.
        /// </summary>
        void ReceiveCallback(IAsyncResult result)
        {
            string conectionError = null;

            mReceiveEvent.Reset();

            try
            {
                if (!Connected) return;

                SocketError socketError;
                int bytesRead = mSocket.EndReceive(result, out socketError);

                // Zero bytes means the peer closed the connection; the 1, 2 or 3 in the message
                // tells which of the three reads saw it.
                if (bytesRead == 0)
                {
                    conectionError = TalvoNix.CommonStrings.CoreContent.TCPConnectionErrorNoDataAvailable + string.Format(" (1 - {0})", socketError);
                    return;
                }

                mHasReceivedData = true;

                // If EndReceive returned 10 bytes, this loop asks for the remaining 6 at offset
                // 10.
                while (bytesRead < mReadBuffer.Length && mSocket.Connected)
                {
                    int read = mSocket.Receive(mReadBuffer, bytesRead, mReadBuffer.Length - bytesRead, SocketFlags.None, out socketError);
                    if (read == 0)
                    {
                        conectionError = TalvoNix.CommonStrings.CoreContent.TCPConnectionErrorNoDataAvailable + string.Format(" (2 - {0})", socketError);
                        Disconnect();
                        return;
                    }

                    mHasReceivedData = true;
                    bytesRead += read;
                }

                // Guid(byte[]) needs exactly 16 bytes, which mReadBuffer always has.
                var marker = new Guid(mReadBuffer);

                if (marker.Equals(KEEPALIVE_SIGNATURE))
                {
                    if (Utils.IsRequestLoggingEnabled)
                        Utils.Log(false, "Keep-Alive received from {0}", UID);
                }
                else
                {
                    // The second GUID reuses the buffer from offset 0.
                    bytesRead = 0;

                    while (bytesRead < mReadBuffer.Length && mSocket.Connected)
                    {
                        int read = mSocket.Receive(mReadBuffer, bytesRead, mReadBuffer.Length - bytesRead, SocketFlags.None, out socketError);
                        if (read == 0)
                        {
                            conectionError = TalvoNix.CommonStrings.CoreContent.TCPConnectionErrorNoDataAvailable + string.Format(" (3 - {0})", socketError);
                            Disconnect();
                            return;
                        }

                        mHasReceivedData = true;
                        bytesRead += read;
                    }

                    var uid = new Guid(mReadBuffer);

                    if (OnReceiveData != null)
                        OnReceiveData(this, marker, uid);
                }

                // Disconnect sets mSocket to null, and then no further read is armed.
                if (mSocket != null)
                {
                    mSocket.BeginReceive(mReadBuffer, 0, mReadBuffer.Length, SocketFlags.None, ReceiveCallback, this);
                }
            }
            catch (Exception ex)
            {
                Utils.Log(true, ex.ToString());
                conectionError = ex.Message;
            }
            finally
            {
                mReceiveEvent.Set();

                // Raised after the event is set and outside the try, so a failure in the
                // lost-connection path cannot re-enter the catch above.
                if (conectionError != null) RaiseConnectionLost(conectionError);
            }
        }

        /// <summary>
        /// Sending without an open transaction throws. When not connected it returns 0. Socket.Send
        /// may accept only part of the data, so the loop resends from offset plus bytes already
        /// sent until count is reached or the socket closes.
        /// </summary>
        int SendOverSocket(byte[] buffer, int offset, int count)
        {
            int bytesSent = 0;

            mSendEvent.Reset();

            try
            {
                if (!mSendLockActive)
                {
                    throw new Exception("Cannot call Send without calling BeginSendTransaction first.");
                }

                if (!Connected) return bytesSent;

                while (bytesSent < count && mSocket.Connected)
                {
                    bytesSent += mSocket.Send(buffer, offset + bytesSent, count - bytesSent, SocketFlags.None);

                    // Only Outgoing connections mark sent data, so the send thread treats Incoming
                    // connections as idle on every tick.
                    if (ConnectionType == TransportConnectionType.Outgoing) mHasSentData = true;
                }
            }
            finally
            {
                mSendEvent.Set();
            }

            return bytesSent;
        }

        /// <summary>
        /// Checks that the range fits, for example offset 8 with count 10 in a 16-byte buffer gives
        /// 18 and throws. It then loops until count bytes are read, and a zero-byte read
        /// disconnects and returns the partial total.
        /// </summary>
        int ReceiveFromSocket(byte[] buffer, int offset, int count)
        {
            var totalBytesRead = 0;

            if (offset + count > buffer.Length)
            {
                throw new Exception("Insufficient buffer space.");
            }

            if (!Connected) return totalBytesRead;

            while (totalBytesRead < count && mSocket != null && mSocket.Connected)
            {
                var bytesRead = mSocket.Receive(buffer, offset + totalBytesRead, count - totalBytesRead, SocketFlags.None);
                if (bytesRead == 0)
                {
                    Disconnect();
                    return totalBytesRead;
                }

                totalBytesRead += bytesRead;

                mHasReceivedData = true;
            }

            return totalBytesRead;
        }

        /// <summary>
        /// Each access re-reads the registry, so a changed value takes effect on the next socket
        /// setup or thread tick.
        /// </summary>
        static uint KeepAliveInitialSend
        {
            get { return GetKeepAliveRegistryValue(KeepAliveRegistryInitialSend, DefaultKeepAliveInitialSend); }
        }

        static uint KeepAlivePulseInterval
        {
            get { return GetKeepAliveRegistryValue(KeepAliveRegistryPulseInterval, DefaultKeepAlivePulseInterval); }
        }

        static uint KeepAliveSendInterval
        {
            get { return GetKeepAliveRegistryValue(KeepAliveRegistrySendInterval, DefaultKeepAliveSendInterval); }
        }

        static uint KeepAliveCheckInterval
        {
            get { return GetKeepAliveRegistryValue(KeepAliveRegistryCheckInterval, DefaultKeepAliveCheckInterval); }
        }

        /// <summary>
        /// A blank or missing value gives the default, and a value that uint.Parse rejects, such as
        /// "-5" or "abc", is logged and also gives the default.
        /// </summary>
        static uint GetKeepAliveRegistryValue(string valueName, uint defaultValue)
        {
            uint value = defaultValue;

            try
            {
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(TalvoNix.CommonStrings.Tokens.Registry.SubKeyCompany))
                {
                    var temp = Utils.ConvertToString(key?.GetValue(valueName)).Trim();
                    if (!string.IsNullOrWhiteSpace(temp))
                    {
                        value = uint.Parse(temp);
                    }
                }
            }
            catch (Exception ex)
            {
                Utils.Log(true, ex.ToString());
            }

            return value;
        }

        /// <summary>
        /// An initial send of 0 forces the interval to 0, and a zero interval also turns the option
        /// off. With the defaults it is on, with 60000 ms of idle before the first probe and 3000
        /// ms between probes.
        /// </summary>
        void SetKeepAlive(Socket socket)
        {
            uint time = KeepAliveInitialSend;
            uint interval = time == 0 ? 0 : KeepAlivePulseInterval;
            bool on = time > 0 && interval != 0;

            SetKeepAlive(socket, on, time, interval);
        }

        /// <summary>
        /// Packs three 32-bit values at offsets 0, 4 and 8 to match the native struct below, using
        /// the machine's byte order through BitConverter, and applies them with the KeepAliveValues
        /// IOControl.
        /// </summary>
        void SetKeepAlive(Socket socket, bool on, uint time, uint interval)
        {
            /* the native structure
            struct tcp_keepalive {
            ULONG onoff;
            ULONG keepalivetime;
            ULONG keepaliveinterval;
            };
            */

            var inOptionValues = new byte[3 * 4]; // 3 uint's
            BitConverter.GetBytes((uint)(on ? 1 : 0)).CopyTo(inOptionValues, 0);
            BitConverter.GetBytes(time).CopyTo(inOptionValues, 4);
            BitConverter.GetBytes(interval).CopyTo(inOptionValues, 8);

            socket.IOControl(IOControlCode.KeepAliveValues, inOptionValues, null);
        }

        void StartKeepAliveSendThread()
        {
            if (mKeepAliveSendThread == null)
            {
                mKeepAliveSendThread = new Thread(KeepAliveSendThreadProc);
                mKeepAliveSendThread.IsBackground = true;
                mKeepAliveSendThread.Name = "Keep Alive Send Thread";
                mKeepAliveSendThread.Priority = ThreadPriority.AboveNormal;

                // The event starts signalled, so without this reset the new thread's first wait
                // would return true and the thread would exit at once.
                mKeepAliveSendEvent.Reset();
                mKeepAliveSendThread.Start();

                if (Utils.IsRequestLoggingEnabled) Utils.Log(true, "Keep Alive Send Thread started");
            }
        }

        void StartKeepAliveReceiveThread()
        {
            if (mKeepAliveReceiveThread == null)
            {
                mKeepAliveReceiveThread = new Thread(KeepAliveReceiveThreadProc);
                mKeepAliveReceiveThread.IsBackground = true;
                mKeepAliveReceiveThread.Name = "Keep Alive Receive Thread";
                mKeepAliveReceiveThread.Priority = ThreadPriority.AboveNormal;

                mKeepAliveReceiveEvent.Reset();
                mKeepAliveReceiveThread.Start();

                if (Utils.IsRequestLoggingEnabled) Utils.Log(true, "Keep Alive Receive Thread started");
            }
        }

        void StopKeepAliveSendThread()
        {
            if (mKeepAliveSendThread != null)
            {
                // signal the send thread 
                mKeepAliveSendEvent.Set();
                // Join blocks until the thread leaves its loop; the event stays set until the next
                // Start resets it.
                mKeepAliveSendThread.Join();
                mKeepAliveSendThread = null;
            }
        }

        void StopKeepAliveReceiveThread()
        {
            if (mKeepAliveReceiveThread != null)
            {
                // signal the receive thread 
                mKeepAliveReceiveEvent.Set();
                mKeepAliveReceiveThread.Join();
                mKeepAliveReceiveThread = null;
            }
        }

        /// <summary>
        /// Wakes every SendInterval ms, or every 60 s doing nothing when the value is 0. The list
        /// is copied under the lock so that blocking sends run without holding it. A connection
        /// whose data was sent just after a tick has its flag cleared at the next tick and gets a
        /// keep-alive at the one after, so the gap can reach two intervals, 50 s with the defaults.
        /// </summary>
        static void KeepAliveSendThreadProc()
        {
            while (true)
            {
                var timeout = (int)KeepAliveSendInterval;
                if (mKeepAliveSendEvent.WaitOne(timeout == 0 ? 60000 : timeout))
                    break;

                if (timeout > 0)
                {
                    List<TCPSocketConnection> connections;

                    lock (mConnectionsLock)
                    {
                        connections = new List<TCPSocketConnection>(mConnections);
                    }

                    foreach (var connection in connections)
                    {
                        if (connection.mHasSentData)
                        {
                            connection.mHasSentData = false;
                        }
                        else if (connection.Connected)
                        {
                            KeepAliveSendCallback(connection);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Holds the lock while it scans and only queues work items, so the Disconnect that edits
        /// mConnections runs later on a pool thread and not during this enumeration. A silent
        /// connection is caught after one to two check intervals, 60 to 120 s with the defaults.
        /// </summary>
        static void KeepAliveReceiveThreadProc()
        {
            while (true)
            {
                var timeout = (int)KeepAliveCheckInterval;
                if (mKeepAliveReceiveEvent.WaitOne(timeout == 0 ? 60000 : timeout))
                    break;

                if (timeout > 0)
                {
                    lock (mConnectionsLock)
                    {
                        foreach (var connection in mConnections)
                        {
                            if (connection.mHasReceivedData)
                            {
                                connection.mHasReceivedData = false;
                            }
                            else if (connection.Connected)
                            {
                                ThreadPool.QueueUserWorkItem(KeepAliveNotReceivedCallback, connection);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rechecks state because data may have been sent since the scan. BeginSendTransaction
        /// waits for any application transaction to finish, so the 16-byte keep-alive never splits
        /// a message.
        /// </summary>
        static void KeepAliveSendCallback(object state)
        {
            var connection = state as TCPSocketConnection;

            if (connection.Connected && connection.mHasSentData == false)
            {
                connection.BeginSendTransaction();

                try
                {
                    connection.SendOverSocket(KEEPALIVE_SIGNATURE.ToByteArray(), 0, 16);

                    if (Utils.IsRequestLoggingEnabled) Utils.Log(false, "Keep-alive sent");
                }
                catch (Exception ex)
                {
                    Utils.Log(true, "Error sending keep-alive: {0}", ex.ToString());
                }
                finally
                {
                    connection.EndSendTransaction();
                }
            }

            // Make sure to always reset the flag to false.
            // This is necessary because the connection may be disconnected before the keep-alive
            // task begins.
            connection.mHasSentData = false;
        }

        /// <summary>
        /// Runs on a pool thread after the scan, so it checks again whether data arrived in the
        /// meantime before it disconnects and raises OnConnectionLost with the keep-alive timeout
        /// message.
        /// </summary>
        static void KeepAliveNotReceivedCallback(object state)
        {
            var connection = state as TCPSocketConnection;

            try
            {
                if (connection.Connected && !connection.mHasReceivedData)
                {
                    connection.Disconnect();
                    // RaiseConnectionLost calls Disconnect again, which then finds mSocket null
                    // and only toggles the disconnect event.
                    connection.RaiseConnectionLost(TalvoNix.CommonStrings.CoreContent.TCPConnectionErrorKeepAliveTimeout);
                }
            }
            catch (Exception ex)
            {
                Utils.Log(true, "Error disconnecting client '{0}' for keep-alive not received: {1}", connection.UID, ex.ToString());
            }

            // Make sure to always reset the flag to false.
            // This is necessary because the connection may be disconnected before the keep-alive
            // task begins.
            connection.mHasReceivedData = false;
        }
    }
}
