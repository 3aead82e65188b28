using System;
using System.IO;

namespace TalvoNix.NetworkServices.Common
{
	/// <summary>
	/// The role of a transport connection: a listener that accepts, a connection accepted by a
	/// listener, or a connection this process opened to a server.
	/// </summary>
	public enum TransportConnectionType
	{
		Listening,
		Incoming,
		Outgoing,
	}

	/// <summary>
	/// Raised when a message header (marker and uid) has been read. The handler reads the rest of
	/// the message from the connection before returning.
	/// </summary>
	public delegate void TransportConnectionReceiveDataDelegate(ITransport connection, Guid marker, Guid uid);

	public delegate void TransportConnectionLostDelegate(ITransport connection, string message);

	public delegate void TransportConnectionCreatedDelegate(ITransport listener, ITransport connection);

	/// <summary>
	/// A message transport: every message starts with two 16-byte GUIDs (marker and uid), and all
	/// writes of one message happen between BeginSendTransaction and EndSendTransaction.
	/// </summary>
	public interface ITransport
	{
		event TransportConnectionReceiveDataDelegate OnReceiveData;
		event TransportConnectionLostDelegate OnConnectionLost;
		event TransportConnectionCreatedDelegate OnConnectionCreated;
		event TransportConnectionCreatedDelegate OnConnectionCreatedFailed;

		Guid UID { get; set; }
		int PacketSize { get; set; }
		TransportConnectionType ConnectionType { get; }
		bool Connected { get; }

		bool Connect(bool logError);
		bool Disconnect();

		void BeginSendTransaction();
		void EndSendTransaction();
		int Send(byte[] buffer, int offset, int count);
		int Receive(Stream stream, int count);
		int Receive(byte[] buffer, int offset, int count);
	}
}
