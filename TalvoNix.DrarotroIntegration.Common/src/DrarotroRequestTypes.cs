/*
 * Names, as string constants, the request and response kinds exchanged between clients, the server
 * and server plugins.
 */
namespace TalvoNix.DrarotroIntegration.Common
{
	public class DrarotroRequestTypes
	{
		public const string ServerRequest = "DrarotroServerRequest";
		public const string ServerResponse = "DrarotroServerResponse";
		public const string ClientRequest = "DrarotroClientRequest";
		public const string ServerPluginRequest = "DrarotroServerPluginRequest";
		public const string ServerPluginResponse = "DrarotroServerPluginResponse";
	}
}
