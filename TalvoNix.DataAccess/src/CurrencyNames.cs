using System.Resources;

namespace TalvoNix.DataAccess
{
	/// <summary>
	/// The display names of the currencies by code, from the CurrencyNames resources.
	/// </summary>
	internal static class CurrencyNames
	{
		private static ResourceManager mResourceManager;

		public static ResourceManager ResourceManager =>
			mResourceManager ?? (mResourceManager = new ResourceManager("TalvoNix.DataAccess.CurrencyNames", typeof(CurrencyNames).Assembly));
	}
}
