/*
 * Exposes localized window captions as static properties keyed by dialog type name, read from the
 * embedded DefaultFormCaptions resources through one shared ResourceManager and Culture. Keys with
 * no property here, such as CostItemRegisterDialog, are read by calling ResourceManager.GetString
 * directly, as DefaultFormPreference does.
 */
using System.Globalization;
using System.Resources;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The default window captions, by dialog type name, kept in DefaultFormCaptions.resx.
	/// </summary>
	public static class DefaultFormCaptions
	{
		public static ResourceManager ResourceManager { get; } = new ResourceManager("TalvoNix.UserInterface.DefaultFormCaptions", typeof(DefaultFormCaptions).Assembly);

		/// <summary>
		/// Left null, lookups follow the calling thread's current UI culture; a value set here
		/// applies to every property at once.
		/// </summary>
		public static CultureInfo Culture { get; set; }

		public static string AddCutLogRecordDialog => ResourceManager.GetString("AddCutLogRecordDialog", Culture);
		public static string AddCutLogRegisterDialog => ResourceManager.GetString("AddCutLogRegisterDialog", Culture);
		public static string BudgetAndContractChangesRecordDialog => ResourceManager.GetString("BudgetAndContractChangesRecordDialog", Culture);
		public static string CostItemAssemblyExpressionEditorDialog => ResourceManager.GetString("CostItemAssemblyExpressionEditorDialog", Culture);
		public static string JobPropertiesDialog => ResourceManager.GetString("JobPropertiesDialog", Culture);
		public static string JobRegisterDialog => ResourceManager.GetString("JobRegisterDialog", Culture);
		public static string PBSDialog => ResourceManager.GetString("PBSDialog", Culture);
		public static string PayItemDialog => ResourceManager.GetString("PayItemDialog", Culture);
	}
}
