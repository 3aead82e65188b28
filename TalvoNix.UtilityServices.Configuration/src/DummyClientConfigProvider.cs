namespace TalvoNix.UtilityServices.Configuration
{
	/// <summary>
	/// Client config provider for programs without a client config store: the client settings are
	/// the defaults AppConfiguration reads from (and saves to) Configuration.xml.
	/// </summary>
	public class DummyClientConfigProvider : IClientConfigProvider
	{
		private ClientConfig mConfig;

		public bool IsClientConfigExists()
		{
			return mConfig != null;
		}

		public ClientConfig GetClientConfig()
		{
			return GetClientConfig(new ClientConfig());
		}

		public ClientConfig GetClientConfig(ClientConfig defaultConfig)
		{
			if (mConfig == null)
				mConfig = defaultConfig;
			return mConfig;
		}

		public void SetClientConfig(ClientConfig config)
		{
			mConfig = config;
		}
	}
}
