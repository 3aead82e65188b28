using System;
using System.Threading;
using TalvoNix.NetworkServices.Common;

namespace TalvoNix.NetworkServices.Client
{
	/// <summary>
	/// Raised on each failed reconnect attempt; the handler decides whether to go on trying and how
	/// long the next attempt may take.
	/// </summary>
	public delegate void ServerConnectionLostHandler(string message, int disconnectedTimeMilliseconds, ref bool retry, ref int timeoutMilliseconds);

	/// <summary>
	/// Raised once the connection is back.
	/// </summary>
	public delegate void ServerConnectionReconnectCompleteHandler(bool isReconnectAllowed);

	/// <summary>
	/// A server proxy that talks to the server over a TCP connection. Requests go out framed by
	/// RequestSerializer; on connecting, after each reconnect and whenever consumers are
	/// registered, the proxy sends a RegisterConsumersRequest naming the request types its
	/// consumers take.
	/// </summary>
	public class NetworkServerProxy : BaseServerProxy
	{
		public const string RegisterConsumersRequestType = "RegisterConsumersRequest";

		private const int DefaultReconnectTimeout = 5000;

		private readonly ConnectionString mConnectionString;
		private readonly object mConnectionLock = new object();
		private TCPSocketConnection mConnection;
		private Thread mReconnectThread;

		public event ServerConnectionLostHandler ServerConnectionLost;
		public event ServerConnectionReconnectCompleteHandler ServerConnectionReconnectComplete;

		public NetworkServerProxy(ConnectionString connectionString)
		{
			mConnectionString = connectionString;

			if (!Connect())
			{
				throw new InvalidOperationException(string.Format("Could not connect to the server at {0}.", connectionString));
			}

			// The server learns this client at once, so answers to requests sent before any
			// consumer is registered find their way back.
			SendRegistration();
		}

		public ConnectionString ConnectionString
		{
			get { return mConnectionString; }
		}

		public bool Connected
		{
			get
			{
				TCPSocketConnection connection = mConnection;
				return connection != null && connection.Connected;
			}
		}

		public override void RegisterConsumers(params IRequestConsumer[] consumers)
		{
			base.RegisterConsumers(consumers);

			SendRegistration();
		}

		public override void Shutdown(int timeout)
		{
			base.Shutdown(timeout);

			TCPSocketConnection connection;
			lock (mConnectionLock)
			{
				connection = mConnection;
				mConnection = null;
			}

			if (connection != null)
			{
				connection.Disconnect();
			}
		}

		protected override void EnqueueOutgoing(IRequest request, bool isLocal)
		{
			if (!Connected)
			{
				Reconnect("Not connected.");
			}

			TCPSocketConnection connection = mConnection;
			if (connection == null)
			{
				throw new InvalidOperationException("The connection to the server is closed.");
			}

			if (Utils.IsRequestLoggingEnabled)
			{
				Utils.Log(true, "EnqueueOutgoing {0}", request);
			}

			RequestSerializer.Send(connection, request);
		}

		private bool Connect()
		{
			lock (mConnectionLock)
			{
				TCPSocketConnection connection = new TCPSocketConnection(TransportConnectionType.Outgoing, mConnectionString.Host,
					mConnectionString.Port, null);
				connection.UID = ClientUID;
				connection.OnReceiveData += HandleReceiveData;
				connection.OnConnectionLost += HandleConnectionLost;

				if (!connection.Connect(true))
				{
					return false;
				}

				mConnection = connection;
				return true;
			}
		}

		private void SendRegistration()
		{
			Request request = new Request(ClientUID, RegisterConsumersRequestType, false, null, null, null, null);
			request.Data = RequestTypesConsumed;
			request.AppendDataValue("NetworkUserInfo", NetworkUserInfo.GetNetworkUserInfo(this));

			EnqueueOutgoing(request, false);
		}

		private void HandleReceiveData(ITransport connection, Guid marker, Guid uid)
		{
			IRequest request = RequestSerializer.Receive(connection, marker, uid);
			if (request != null)
			{
				ReceiveInbound(request);
			}
		}

		private void HandleConnectionLost(ITransport connection, string message)
		{
			if (IsShutDown || connection != mConnection)
			{
				return;
			}

			lock (mConnectionLock)
			{
				if (mReconnectThread != null)
				{
					return;
				}

				mReconnectThread = new Thread(() => Reconnect(message));
				mReconnectThread.IsBackground = true;
				mReconnectThread.Name = "Server Reconnect Thread";
				mReconnectThread.Start();
			}
		}

		/// <summary>
		/// Tries to connect again until it works or the ServerConnectionLost handlers stop it.
		/// </summary>
		private void Reconnect(string message)
		{
			int startTicks = Environment.TickCount;
			bool retry = true;
			int timeoutMilliseconds = DefaultReconnectTimeout;

			try
			{
				while (retry && !IsShutDown)
				{
					int attemptStart = Environment.TickCount;
					do
					{
						if (Connect())
						{
							Utils.Log(false, "Reconnected to the server at {0}.", mConnectionString);

							SendRegistration();

							if (ServerConnectionReconnectComplete != null)
							{
								ServerConnectionReconnectComplete(true);
							}

							return;
						}

						Thread.Sleep(250);
					}
					while (!IsShutDown && Environment.TickCount - attemptStart < timeoutMilliseconds);

					if (ServerConnectionLost == null)
					{
						retry = false;
					}
					else
					{
						ServerConnectionLost(message, Environment.TickCount - startTicks, ref retry, ref timeoutMilliseconds);
					}
				}
			}
			finally
			{
				lock (mConnectionLock)
				{
					if (mReconnectThread == Thread.CurrentThread)
					{
						mReconnectThread = null;
					}
				}
			}
		}
	}
}
