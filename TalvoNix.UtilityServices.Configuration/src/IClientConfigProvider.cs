/*
 * Contract for checking whether a ClientConfig exists, reading it (optionally given a default
 * config) and storing it.
 */
namespace TalvoNix.UtilityServices.Configuration
{
	public interface IClientConfigProvider
	{
		bool IsClientConfigExists();
		ClientConfig GetClientConfig();
		ClientConfig GetClientConfig(ClientConfig defaultConfig);
		void SetClientConfig(ClientConfig config);
	}
}
