/*
 * Holds the XML namespace both service contracts use; editing it changes their wire names.
 */
namespace TalvoNix.WebServices
{
    public static class WSNamespaces
    {
        public const string HDNamespace = "http://www.TalvoNix.com/webservices";
    }
}
