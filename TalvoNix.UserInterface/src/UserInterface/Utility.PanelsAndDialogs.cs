using System;
using System.Collections;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars.Docking;

namespace TalvoNix.UserInterface
{
	public static partial class Utility
	{
		/// <summary>
		/// Raised (by OnHideAllSelectionRegisters) when the open pick windows are to be closed,
		/// for example because the data they pick from changes under them.
		/// </summary>
		public static event EventHandler HideAllSelectionRegisters;

		public static void OnHideAllSelectionRegisters()
		{
			HideAllSelectionRegisters?.Invoke(null, EventArgs.Empty);
		}

		/// <summary>
		/// The views the grid of the table can show: the standard view, and the previous view
		/// when a layout was saved for the table.
		/// </summary>
		public static ArrayList GetViewNames(string tableName, GridControlEx grid)
		{
			ArrayList viewNames = new ArrayList { PreDefinedSpecialView.Instance.DisplayStandardView };
			if (!string.IsNullOrEmpty(UserPreferences.GetUserPreference(GridLayoutPreferencePrefix + tableName)))
				viewNames.Add(PreDefinedSpecialView.Instance.PreviousView);
			return viewNames;
		}

		public static void HideAllPanels(DockManager dockManager)
		{
			foreach (DockPanel panel in dockManager.Panels.Cast<DockPanel>().ToList())
				panel.Hide();
		}

		/// <summary>
		/// Shows the dock panel with the caption and makes it the active one.
		/// </summary>
		public static void ActivatePanelByName(DockManager dockManager, string panelText)
		{
			DockPanel panel = dockManager.Panels.Cast<DockPanel>().FirstOrDefault(p => p.Text == panelText);
			if (panel == null)
				return;
			panel.Show();
			dockManager.ActivePanel = panel;
		}

		/// <summary>
		/// Sets up a print dialog the program's way: the newer dialog, with the page range
		/// choice.
		/// </summary>
		public static void ConfigurePrintDialog(PrintDialog printDialog)
		{
			printDialog.UseEXDialog = true;
			printDialog.AllowSomePages = true;
		}
	}
}
