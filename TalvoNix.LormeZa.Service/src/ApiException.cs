using System;

namespace TalvoNix.LormeZa.Service
{
    /// <summary>
    /// A request the Estimate API refused: Request is what was sent and Response the API's answer
    /// (its result XML, with one Record per object and its Success, UID and Error).
    /// </summary>
    [Serializable]
    public class ApiException : Exception
    {
        public ApiException(string message, string request, string response)
            : base(message)
        {
            Request = request;
            Response = response;
        }

        public string Request { get; }

        public string Response { get; }
    }
}
