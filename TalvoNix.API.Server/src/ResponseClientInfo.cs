using TalvoNix.API.Common;

namespace TalvoNix.API.Server
{
    /// <summary>
    /// Provides all the information needed to send a response back to whatever client was stipulated in the incoming request.
    /// </summary>
    /// <remarks>
    /// Stores data parsed from ReturnURI from initiating client.
    /// </remarks>
    internal class ResponseClientInfo
    {
        /// <summary>
        /// This is the domain of the response client if set, Otherwise the property is null.
        /// </summary>
        public string Domain { get; set; }

        /// <summary>
        /// This is the hostname of the response client.
        /// </summary>
        public string Hostname { get; set; }

        /// <summary>
        /// This is the port of the response client.
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// This is the full ReturnURI for the response client.
        /// </summary>
        public string ResponseURI { get; set; }

        /// <summary>
        /// This is the protocol that was specified by the initiating client for sending use a response.
        /// </summary>
        public Protocol? ResponseProtocol { get; set; }

        /// <summary>
        /// This is the user name of the response client.
        /// </summary>
        /// <value>May be null</value>
        public string Username { get; set; }

        /// <summary>
        /// This is the password of the response client.
        /// </summary>
        /// <value>May be null</value>
        public string Password { get; set; }
    }
}
