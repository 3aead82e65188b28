using System.Xml.Linq;

namespace TalvoNix.ServiceProviders.Api
{
    /// <summary>
    /// Written for this build from its caller (TalvoNix.API.Server.ApiRequest): an incoming API
    /// document. Load reads the whole document first, so a malformed request fails here (with an
    /// XmlException) before any part of it is processed.
    /// </summary>
    public class DocumentData
    {
        private readonly XDocument mDocument;

        private DocumentData(XDocument document)
        {
            mDocument = document;
        }

        public static DocumentData Load(string xml)
        {
            return new DocumentData(XDocument.Parse(xml));
        }
    }
}
