using System.Globalization;
using System.Resources;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Country and state names kept in GeographicCaptions.resx: the key of a country is its
	/// two-letter code ("US"), the key of a state is the country code followed by the state code
	/// ("USTX"). See <see cref="GeographicName"/>.
	/// </summary>
	internal static class GeographicCaptions
	{
		public static ResourceManager ResourceManager { get; } = new ResourceManager("TalvoNix.JobServices.GeographicCaptions", typeof(GeographicCaptions).Assembly);

		public static CultureInfo Culture { get; set; }
	}
}
