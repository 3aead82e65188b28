using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;

using DevExpress.XtraBars.Ribbon;
using DevExpress.XtraBars;
using DevExpress.Utils;
using DevExpress.Utils.Svg;

using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.JobServices.CustomMenuItems.GUI;

namespace TalvoNix.JobServices.CustomMenuItems
{
	/// <summary>
	/// This class is used to load and save the Custom Menu Items and insert
	/// them into the Reports / Custom Reports menu.
	/// </summary>
	public class CustomMenuController
	{
		/// <summary>
		/// What action / menu item are we adding these to?
		/// </summary>
		private const string PreferenceName = "CustomReportsMenuPreferences";
        /// <summary>
        /// Commands registered under this ID own the Reports menu entry and the ribbon buttons that
        /// the custom items are merged into.
        /// </summary>
        private const string MenuItemID = "ReportExternal";
        /// <summary>
        /// Shared by every open main window and loaded lazily on the first refresh; the click
        /// handlers look up command lines here, so it must hold the same rows that the menus were
        /// built from.
        /// </summary>
        private static DataTable mTable;
        /// <summary>
        /// Guards against re-entry while the menu is being rebuilt. It is only touched on the GUI
        /// thread, so a plain bool is enough.
        /// </summary>
        private static bool mInRefreshCustomMenuItems;

		/// <summary>
		/// This method will insert into the Reports / Custom Reports menu the items
		/// that the user has customized.
		/// </summary>
		/// <param name="mainDialog"></param>
        public static void RefreshCustomMenuItems(HDBaseForm mainDialog)
        {
            try
            {
                if (GuiThreadInvoker.InvokeRequired)
                {
                    // Menus may only be changed on the GUI thread, so the same call is re-queued
                    // there and this call returns at once without waiting.
                    GuiThreadInvoker.BeginInvoke(new Action<HDBaseForm>(RefreshCustomMenuItems), mainDialog);
                    return;
                }

                if (!UIHelper.IsUserInteractionAllowed)
                {
                    return;
                }

                // A refresh that arrives while one is already running is dropped rather than
                // queued, so the running rebuild must leave the menu complete.
                if (mInRefreshCustomMenuItems)
                {
                    return;
                }

                var reportMenu = mainDialog.ActionManager.GetMenuCommand(MenuItemID) as ToolStripMenuItem;
                if (reportMenu == null)
                {
                    return;
                }

                if (mTable == null)
                {
                    mTable = LoadDataTable();
                    // Renumbers SortOrder to 1..n, so items load in a stable order even when the
                    // stored values have gaps or duplicates.
                    ReOrder(mTable);
                }

                // Set only after the early returns and the load, so none of them can leave the
                // flag stuck; the finally below clears it.
                mInRefreshCustomMenuItems = true;

                try
                {
                    //  first remove all custom menu items and separator
                    //  from the menu
                    for (int i = 0; i < reportMenu.DropDownItems.Count; i++)
                    {
                        string tag = reportMenu.DropDownItems[i].GetTag() as string;

                        if (tag != null
                            && tag.StartsWith("CustomMenuItems"))
                        {
                            // The index is decremented after each removal so the item that shifts
                            // into slot i is still checked. Every tag starting with
                            // "CustomMenuItems" goes, including the separator and the Customize
                            // entry, so repeated refreshes never duplicate them.
                            reportMenu.DropDownItems.RemoveAt(i--);
                        }
                    }

                    // build valid items list for use by caller
                    List<Tuple<string, string>> validItems = new List<Tuple<string, string>>();

                    //  insert all custom menu items into the menu
                    if (mTable.Rows.Count > 0)
                    {
                        var itemClickEvent = new EventHandler(HandleCustomMenuItem);
                        DataView view = new DataView(mTable);
                        view.Sort = "SortOrder";

                        int insertIndex = 0;
                        foreach (DataRowView row in view)
                        {
                            // Rows the dialog deleted stay in the table until changes are
                            // accepted, and reading their fields would throw, so they are skipped.
                            if (row.Row.RowState != DataRowState.Deleted)
                            {
                                string menuText = Convert.ToString(row["MenuText"]);
                                // The tag is "CustomMenuItems|" plus the UID, 16 characters of
                                // prefix that HandleCommon strips off to find the row again.
                                string tag = "CustomMenuItems|" + (row["UID"] ?.ToString());

                                //  insert item created based on this record
                                var menuItem = new ToolStripMenuItem(menuText);
                                menuItem.Click += itemClickEvent;
                                menuItem.SetTag(tag);
                                menuItem.SetVisible(true);
                                // Custom items go at the top of the dropdown in SortOrder order,
                                // ahead of any fixed entries.
                                reportMenu.DropDownItems.Insert(insertIndex++, menuItem);

                                // add to valid items
                                validItems.Add(new Tuple<string, string>(menuText, tag));
                            }
                        }

                        //  insert the separator if necessary
                        if (insertIndex > 0)
                        {
                            ToolStripSeparator sep = new ToolStripSeparator();
                            sep.SetTag("CustomMenuItemsBreaker1");
                            // The separator sits right after the last custom item, splitting it
                            // from the built-in entries. With no visible rows, no separator is
                            // added.
                            reportMenu.DropDownItems.Insert(insertIndex, sep);
                        }
                    }

                    EventHandler editItemsEvent = new EventHandler(HandleEditCustomMenuItems);
                    ToolStripMenuItem editMenu = new ToolStripMenuItem(UIContent.CustomMenuControllerMenuCustomize);
                    editMenu.Click += editItemsEvent;
                    editMenu.SetTag("CustomMenuItems|Edit");
                    editMenu.SetVisible(true);
                    // The Customize entry is always appended last, even when the list is empty, so
                    // users can still add the first item.
                    reportMenu.DropDownItems.Add(editMenu);

                    SyncWithRibbon(mainDialog, validItems, MenuItemID);
                }
                finally
                {
                    mInRefreshCustomMenuItems = false;
                }
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
                ErrorHandler.Instance.HandleException(ex);
            }
        }

        /// <summary>
        /// Rebuilds the dropdown of every ribbon button bound to actionID from the given (caption,
        /// tag) pairs, with a Customize entry at the end.
        /// </summary>
        internal static void SyncWithRibbon(HDBaseForm mainDialog, List<Tuple<string, string>> items, string actionID)
        {
            // add new items
            BarItem[] buttonItems = ((ActionManager)(object)mainDialog.ActionManager).GetRibbonButtons(actionID);
            foreach (BarButtonItem buttonItem in buttonItems)
            {
                // get menu for this item
                BarLinksHolder itemMenu;
                if (buttonItem.DropDownControl != null)
                {
                    itemMenu = (BarLinksHolder)buttonItem.DropDownControl;

                    // remove existing custom items
                    for (int i = 0; i < itemMenu.ItemLinks.Count; i++)
                    {
                        // The link is captured before removal so its BarItem can also be dropped
                        // from the ribbon's item collection; otherwise items from earlier
                        // refreshes would pile up there.
                        BarItemLink itemLink = itemMenu.ItemLinks[i];
                        // Every link is removed here, not just the custom ones, so this dropdown
                        // holds only the items added below.
                        itemMenu.ItemLinks.RemoveAt(i--);
                        mainDialog.Ribbon.Items.Remove(itemLink.Item);
                    }
                }
                else
                {
                    // A button with no dropdown yet is turned into a dropdown button with its own
                    // popup menu, so later refreshes take the branch above.
                    buttonItem.ButtonStyle = BarButtonStyle.DropDown;
                    buttonItem.ActAsDropDown = true;
                    buttonItem.PaintStyle = BarItemPaintStyle.CaptionGlyph;

                    var popupMenu = new PopupMenu();
                    popupMenu.Ribbon = mainDialog.Ribbon;
                    buttonItem.DropDownControl = popupMenu;

                    itemMenu = popupMenu;
                }

                // insert new items
                foreach (Tuple<string, string> item in items)
                {
                    BarButtonItem newButtonItem = new BarButtonItem();
                    // Names are numbered by the link count at insert time, e.g. ExternalReport0,
                    // ExternalReport1, so they stay unique within one rebuild.
                    newButtonItem.Name = "ExternalReport" + itemMenu.ItemLinks.Count.ToString();
                    newButtonItem.Caption = item.Item1;
                    newButtonItem.Tag = item.Item2;
                    newButtonItem.ItemClick += new ItemClickEventHandler(HandleCustomRibbonItem);
                    itemMenu.ItemLinks.Add(newButtonItem);
                }

                // add edit menu item
                BarButtonItem editItem = new BarButtonItem();
                editItem.Name = "ReportExternalCustomize";
                editItem.Caption = DefaultRibbonCaptions.frmMainDialog_ReportExternalCustomize;
                editItem.ItemClick += new ItemClickEventHandler(HandleEditCustomMenuItems);
                // BeginGroup draws a divider between the custom items and Customize.
                itemMenu.ItemLinks.Add(editItem).BeginGroup = true;
            }
        }

		/// <summary>
		/// Called when a custom menu item is clicked.  This will extract the process
		/// that was entered and execute it.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private static void HandleCustomMenuItem(object sender, EventArgs e)
		{
            ToolStripItem item = (ToolStripItem)sender;
            HandleCommon(item.GetTag() as string);
		}

        private static void HandleCustomRibbonItem(object sender, ItemClickEventArgs e)
        {
            HandleCommon(e.Item.Tag as string);
        }

        private static void HandleCommon(string tag)
        {
            if (tag != null
                && tag.StartsWith("CustomMenuItems|"))
            {
                // Skips the 16-character "CustomMenuItems|" prefix, leaving the UID.
                string uid = tag.Substring(16);

                // Single quotes are doubled so a UID holding an apostrophe still forms a valid
                // filter expression.
                DataRow[] rows = mTable.Select(string.Format("UID = '{0}'", uid.Replace("'", "''")));
                try
                {
                    // rows[0] throws if no row matches, and the catch only logs it. The text is
                    // used whole as the file name, so it names one program or document and carries
                    // no separate arguments.
                    ProcessStartInfo procCommand = new ProcessStartInfo(Convert.ToString(rows[0]["CommandLine"]));
                    // With ErrorDialog set, Windows shows its own message when the file cannot be
                    // opened.
                    procCommand.ErrorDialog = true;
                    Process.Start(procCommand);
                }
                catch (System.Exception ex)
                {
                    LogManager.Log(ex);
                }
            }
        }

		/// <summary>
		/// Called when the user wishes to edit the custom menu items.  This will
		/// show the user a dialog with the current items and they can add, delete
		/// and edit them.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private static void HandleEditCustomMenuItems(object sender, EventArgs e)
		{
			string reportsMenuName = DefaultActionCaptions.frmMainDialog_ReportExternal.Replace("&", "");

			using (CustomMenuItemDialog dialog = new CustomMenuItemDialog(
				string.Format(UIContent.LabelCustomReportMenuItemsExplanation, reportsMenuName),
				mTable.Copy()))
			{
				if (dialog.ShowDialog() == DialogResult.OK)
				{
                    // The edited table replaces the shared one before the save and refresh, so
                    // clicks in every window resolve against the new rows.
                    mTable = dialog.DataTable;

					//  save the changes
					SaveDataTable(mTable);

					//  refresh all applications with new menu items
					foreach (Form mainDialog in GuiThreadInvoker.GetMainDialogs())
					{
						RefreshCustomMenuItems((HDBaseForm)mainDialog);
					}
				}
			}
		}

        /// <summary>
        /// Rewrites SortOrder as 1, 2, 3… in the current sort order. For example, 2.5, 1, 7 become
        /// 2, 1, 3. This leaves room for moving a row by giving it an in-between value.
        /// </summary>
        internal static void ReOrder(DataTable table)
        {
            DataView view = new DataView(table);
            view.Sort = "SortOrder";

            List<DataRow> rows = new List<DataRow>();
            foreach (DataRowView view1 in view)
            {
                rows.Add(view1.Row);
            }

            for (int i = 0; i < rows.Count; i++)
            {
                rows[i]["SortOrder"] = Convert.ToDouble(i + 1);
            }
        }

		/// <summary>
		/// Loads the data table that represents the custom menu items.  This table
		/// is stored as a XML binary field in the user's preferences.
		/// </summary>
		/// <returns></returns>
		private static DataTable LoadDataTable()
		{
			byte[] loadedData = UserPreferences.GetBinaryUserPreference(PreferenceName);

			DataTable table = new DataTable();
			table.TableName = "CustomReportsMenuTable";
			table.Columns.Add("UID");
			table.Columns.Add("SortOrder", typeof(double));
			table.Columns.Add("MenuText");
			table.Columns.Add("CommandLine");

			// A missing or empty preference produces an empty table with the schema, so callers
			// never see null.
			if (loadedData != null 
				&& loadedData.Length != 0)
			{
				MemoryStream stream = new MemoryStream(loadedData);
				// ReadXml fills the columns defined above, which keeps SortOrder a double after
				// loading.
				table.ReadXml(stream);
			}

			return table;
		}

		/// <summary>
		/// Saves the data table containing the custom menu items data into the
		/// user's preferences.
		/// </summary>
		/// <param name="table"></param>
		private static void SaveDataTable(DataTable table)
		{
			byte[] binaryData = new byte[0];

			// An empty table is saved as a zero-length array, which LoadDataTable reads back as no
			// items.
			if (table.Rows.Count > 0)
			{
				MemoryStream stream = new MemoryStream();
				table.WriteXml(stream);
				binaryData = stream.ToArray();
			}

			UserPreferences.SaveBinaryUserPreference(PreferenceName, binaryData);
		}
	}
}
