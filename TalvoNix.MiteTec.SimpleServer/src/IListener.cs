using System;

namespace TalvoNix.MiteTec.SimpleServer
{
    public enum Protocol
    {
        /// <summary>
        /// Tcp starts at 1, so Http is 2 and the default value 0 matches no member.
        /// </summary>
        Tcp = 1,
        Http,
    }

    public delegate void ReceiveCompleteHandler(IListener listener, object handler, object context, byte[] data);

    public delegate void LoggingRequestedHandler(bool isDebug, string message, params object[] stringParams);

    /// <summary>
    /// 
    /// for tcp, the data is preceded by a 20 byte header: the 16 byte signature Guid followed by the 4 byte data length
    /// 
    /// for http, the client sends the "REQUEST_SIGNATURE_STR" http request header
    /// </summary>
    public interface IListener
    {
        event LoggingRequestedHandler LoggingRequested;

        event ReceiveCompleteHandler ReceiveComplete;

        Protocol SupportedProtocol { get; }

        void StartListening();

        void StopListening();

        /// <summary>
        /// The handler and context parameters match those passed to ReceiveComplete.
        /// </summary>
        void Send(object handler, object context, byte[] data);
    }
}
