using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.ServiceProviders.BidBuild
{
	/// <summary>
	/// Start-up steps ApplicationInitializer runs for the service providers and consumers and for
	/// the menu and ribbon. The tree holds no providers, consumers, menu or ribbon definitions for
	/// these steps to load, so each one records that it ran (and whether plugins take part) and
	/// logs it.
	/// </summary>
	public static class HDServiceProviderLoader
	{
		/// <summary>True once LoadProvidersAndConsumers has run.</summary>
		public static bool AreProvidersAndConsumersLoaded { get; private set; }

		/// <summary>Whether the last LoadProvidersAndConsumers call included plugins.</summary>
		public static bool ArePluginsIncluded { get; private set; }

		/// <summary>How many times the menu structure has been built.</summary>
		public static int MenuStructureCreatedCount { get; private set; }

		/// <summary>True once the ribbon has been loaded with the plugins' menus and tool strips.</summary>
		public static bool IsRibbonLoaded { get; private set; }

		public static void LoadProvidersAndConsumers(bool includePlugins)
		{
			ArePluginsIncluded = includePlugins;
			AreProvidersAndConsumersLoaded = true;
			LogManager.Log(Level.Debug, "Service providers and consumers loaded (plugins included={0}).", includePlugins);
		}

		public static void CreateMenuStructure()
		{
			MenuStructureCreatedCount++;
			LogManager.Log(Level.Debug, "Menu structure created.");
		}

		public static void LoadRibbonWithPlugins()
		{
			IsRibbonLoaded = true;
			LogManager.Log(Level.Debug, "Ribbon loaded with plugins.");
		}
	}
}
