/*
 * Exposes localized ribbon captions as static properties whose names are the resource keys, built
 * from the form name, an underscore and the item name. Each property calls GetString on the shared
 * ResourceManager with the shared Culture on every read. A change to Culture or to the current UI
 * culture therefore shows on the next read.
 */
using System.Globalization;
using System.Resources;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The captions of ribbon pages, groups and commands, by form and item, kept in DefaultRibbonCaptions.resx and read for the current UI culture.
	/// </summary>
	public static class DefaultRibbonCaptions
	{
		/// <summary>
		/// Reads the embedded DefaultRibbonCaptions resources of the assembly that holds this
		/// class. Because the base name is a fixed string, moving the class to another namespace or
		/// renaming the resource file without updating it breaks every lookup.
		/// </summary>
		public static ResourceManager ResourceManager { get; } = new ResourceManager("TalvoNix.UserInterface.DefaultRibbonCaptions", typeof(DefaultRibbonCaptions).Assembly);

		public static CultureInfo Culture { get; set; }

		/// <summary>
		/// Keys are matched as written, so renaming a property without renaming its resource entry
		/// makes it return null.
		/// </summary>
		public static string CostItemRegisterDialog_EditCostItemAssemblyEmployment => ResourceManager.GetString("CostItemRegisterDialog_EditCostItemAssemblyEmployment", Culture);
		public static string frmMainDialog_FileArchiveRestore => ResourceManager.GetString("frmMainDialog_FileArchiveRestore", Culture);
		public static string frmMainDialog_FileNew => ResourceManager.GetString("frmMainDialog_FileNew", Culture);
		public static string frmMainDialog_ManageSavedViews => ResourceManager.GetString("frmMainDialog_ManageSavedViews", Culture);
		public static string frmMainDialog_MsProjectMenuExportProjectFile => ResourceManager.GetString("frmMainDialog_MsProjectMenuExportProjectFile", Culture);
		public static string frmMainDialog_OpenLibrary => ResourceManager.GetString("frmMainDialog_OpenLibrary", Culture);
		public static string frmMainDialog_ReportExternalCustomize => ResourceManager.GetString("frmMainDialog_ReportExternalCustomize", Culture);
		public static string frmMainDialog_SaveJob => ResourceManager.GetString("frmMainDialog_SaveJob", Culture);
		public static string frmMainDialog_grpEstimateReports => ResourceManager.GetString("frmMainDialog_grpEstimateReports", Culture);
		public static string frmMainDialog_grpOthers => ResourceManager.GetString("frmMainDialog_grpOthers", Culture);
		public static string frmMainDialog_rpFile => ResourceManager.GetString("frmMainDialog_rpFile", Culture);
		public static string frmMainDialog_rpTools => ResourceManager.GetString("frmMainDialog_rpTools", Culture);
		public static string frmMainDialog_snapshotsManage => ResourceManager.GetString("frmMainDialog_snapshotsManage", Culture);
		public static string frmMainDialog_templatesManage => ResourceManager.GetString("frmMainDialog_templatesManage", Culture);
	}
}
