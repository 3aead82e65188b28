/*
 * Exposes localized column captions as static properties, each of which looks up the resource
 * whose key equals the property name (a table and a column joined by an underscore) in the
 * embedded DefaultColumnCaptions resources of this assembly. All properties share one
 * ResourceManager and one Culture, so setting Culture changes what every later read returns.
 * Nothing is cached in this class: each read calls GetString again.
 */
using System.Globalization;
using System.Resources;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The default column captions, by table and column, kept in DefaultColumnCaptions.resx and read for the current UI culture.
	/// </summary>
	public static class DefaultColumnCaptions
	{
		/// <summary>
		/// The base name must match the namespace-qualified name of the embedded .resources file.
		/// If no resource set can be found for the culture or any of its fallbacks, GetString
		/// throws MissingManifestResourceException.
		/// </summary>
		public static ResourceManager ResourceManager { get; } = new ResourceManager("TalvoNix.UserInterface.DefaultColumnCaptions", typeof(DefaultColumnCaptions).Assembly);

		/// <summary>
		/// This is null by default, and then GetString uses the calling thread's CurrentUICulture
		/// at the moment of each read.
		/// </summary>
		public static CultureInfo Culture { get; set; }

		/// <summary>
		/// A key missing from the resources makes GetString return null rather than throw, so
		/// callers can get a null caption.
		/// </summary>
		public static string Contacts_MinorityCertificationNumber => ResourceManager.GetString("Contacts_MinorityCertificationNumber", Culture);
		public static string CostItems_AllocationQuantity => ResourceManager.GetString("CostItems_AllocationQuantity", Culture);
		public static string CostItems_Description => ResourceManager.GetString("CostItems_Description", Culture);
		public static string CostItems_TakeOffQuantity => ResourceManager.GetString("CostItems_TakeOffQuantity", Culture);
		public static string CostItems_UnitOfMeasureUID => ResourceManager.GetString("CostItems_UnitOfMeasureUID", Culture);
		public static string CostItems_WbsCode => ResourceManager.GetString("CostItems_WbsCode", Culture);
		public static string PayItems_AlternateScenarioTotalPrice => ResourceManager.GetString("PayItems_AlternateScenarioTotalPrice", Culture);
		public static string PayItems_AlternateScenarioUnitPrice => ResourceManager.GetString("PayItems_AlternateScenarioUnitPrice", Culture);
		public static string PayItems_BalancedTotalPrice => ResourceManager.GetString("PayItems_BalancedTotalPrice", Culture);
		public static string PayItems_BalancedUnitPrice => ResourceManager.GetString("PayItems_BalancedUnitPrice", Culture);
		public static string PayItems_Description => ResourceManager.GetString("PayItems_Description", Culture);
		public static string PayItems_TotalPrice => ResourceManager.GetString("PayItems_TotalPrice", Culture);
		public static string PayItems_UnitPrice => ResourceManager.GetString("PayItems_UnitPrice", Culture);
		public static string ResourceEmployments_Code => ResourceManager.GetString("ResourceEmployments_Code", Culture);
		public static string ResourceEmployments_Description => ResourceManager.GetString("ResourceEmployments_Description", Culture);
		public static string ResourceEmployments_QuantityLessWaste => ResourceManager.GetString("ResourceEmployments_QuantityLessWaste", Culture);
		public static string ResourceEmployments_RowNumber => ResourceManager.GetString("ResourceEmployments_RowNumber", Culture);
		public static string ResourceEmployments_UnitOfMeasureUID => ResourceManager.GetString("ResourceEmployments_UnitOfMeasureUID", Culture);
	}
}
