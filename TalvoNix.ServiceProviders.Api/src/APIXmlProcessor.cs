using System;

namespace TalvoNix.ServiceProviders.Api
{
    /// <summary>
    /// Written for this build from its caller (TalvoNix.API.Server.ApiRequest): turns a failure met
    /// while reading an API document into the validation message returned to the client.
    /// </summary>
    public static class APIXmlProcessor
    {
        /// <summary>
        /// The message of the innermost exception: the one that names what is wrong in the document
        /// (an XmlException's message carries its line and position).
        /// </summary>
        public static string GetValidationMessageFromException(Exception ex, string xml)
        {
            Exception inner = ex;
            while (inner.InnerException != null) inner = inner.InnerException;
            return inner.Message;
        }
    }
}
