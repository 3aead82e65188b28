namespace TalvoNix.API.Common
{
    /// <summary>
    /// Written for this build from its callers (TalvoNix.API.Server.ApiRequest, ResponseClientInfo):
    /// the protocol an API request arrives on, or the one its response is sent back over.
    /// </summary>
    public enum Protocol
    {
        HttpWebServices,
        NetTcp
    }
}
