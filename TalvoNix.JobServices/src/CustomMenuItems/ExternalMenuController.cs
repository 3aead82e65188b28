using System;
using System.Data;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Ribbon;

using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;
using TalvoNix.ActiveDirectoryServices;
using TalvoNix.UtilityServices;

namespace TalvoNix.JobServices.CustomMenuItems
{
    /// <summary>
    /// This class is used to load and save the External Menu Items and insert
    /// them into the Reports / External menu and ribbon.  This is a modified
    /// version of CustomMenuController.cs.  Compared to CustomMenuController,
    /// ExternalMenuController stores the items in an application setting and
    /// hard codes the Reports / External menu/ribbon.
    /// </summary>
    public class ExternalMenuController
    {
        /// <summary>
        /// What action / menu item are we adding these to?
        /// </summary>
        private const string PreferenceName = "ExternalReferencesMenuController";
        /// <summary>
        /// This ID is hard-wired to the Reports / External menu and ribbon, whose ribbon buttons
        /// must already have a dropdown.
        /// </summary>
        private const string MenuItemID = "ExternalReferences";

        /// <summary>
        /// Application setting the external menu items are stored in
        /// </summary>
        private static ApplicationSetting mSetting;
        /// <summary>
        /// Holds the table that the menus were last built from; HandleCommon resolves clicks
        /// against it.
        /// </summary>
        private static DataTable mTable;
        private static bool mInRefreshCustomMenuItems;

        private delegate void DataTableEventHandler(DataTable table);

        /// <summary>
        /// This method will insert into the Report / External menu and ribbon items
        /// that the user has customized, using the currently loaded table.
        /// </summary>
        /// <param name="mainDialog"></param>
        public static void RefreshCustomMenuItems(HDBaseForm mainDialog)
        {
            // Passes the cached table. While that is null, the internal method loads the setting,
            // so the first call needs no table.
            RefreshCustomMenuItemsInternal(mainDialog, mTable);
        }

        /// <summary>
        /// This method will insert into the Report / External menu and ribbon items
        /// that the user has customized. This method can be called with or without a 
        /// DataTable. If one is not passed in it will load the stored one from the
        /// application settings. An empty table removes all the menu items.
        /// </summary>
        /// <param name="mainDialog, dataTable"></param>
        private static void RefreshCustomMenuItemsInternal(HDBaseForm mainDialog, DataTable table)
        {
            try
            {
                if (GuiThreadInvoker.InvokeRequired)
                {
                    // Both arguments are re-queued to the GUI thread, so a table passed from
                    // SaveDataTable reaches the real refresh.
                    GuiThreadInvoker.BeginInvoke(new Action<HDBaseForm, DataTable>(RefreshCustomMenuItemsInternal), mainDialog, table);
                    return;
                }

                if (!UIHelper.IsUserInteractionAllowed)
                {
                    return;
                }

                // Re-entrant calls are dropped rather than queued, so a table passed in during a
                // running refresh is lost.
                if (mInRefreshCustomMenuItems)
                {
                    return;
                }
                
                // Add them to the External menu and ribbon
                var reportMenu = mainDialog.ActionManager.GetMenuCommand(MenuItemID) as ToolStripMenuItem;
                if (reportMenu == null)
                {
                    return;
                }

                if (table == null)
                {
                    table = LoadDataTable();
                    // Only a freshly loaded table is renumbered; a table passed in keeps the
                    // SortOrder values it has.
                    ReOrder(table);
                }

                mInRefreshCustomMenuItems = true;

                try
                {
                    //  first remove all custom menu items
                    //  from the menu.
                    for (int i = 0; i < reportMenu.DropDownItems.Count; i++)
                    {
                        string tag = reportMenu.DropDownItems[i].GetTag() as string;

                        if (tag != null
                            && tag.StartsWith("CustomMenuItems"))
                        {
                            // Only tagged items are removed, so the menu's built-in entries stay.
                            // With the index decremented, the shifted item is still checked.
                            reportMenu.DropDownItems.RemoveAt(i--);
                        }
                    }

                    // build valid items list for use by caller
                    List<Tuple<string, string>> validItems = new List<Tuple<string, string>>();

                    //  insert all custom menu items into the menu
                    if (table.Rows.Count > 0)
                    {
                        var itemClickEvent = new EventHandler(HandleCustomMenuItem);
                        DataView view = new DataView(table);
                        view.Sort = "SortOrder";

                        int insertIndex = 0;
                        foreach (DataRowView row in view)
                        {
                            if (row.Row.RowState != DataRowState.Deleted)
                            {
                                string menuText = Convert.ToString(row["MenuText"]);
                                string tag = "CustomMenuItems|" + (row["UID"]?.ToString());

                                //  insert item created based on this record
                                var menuItem = new ToolStripMenuItem(menuText);
                                menuItem.Click += itemClickEvent;                                
                                menuItem.SetTag(tag);
                                menuItem.SetVisible(true);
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
                            reportMenu.DropDownItems.Insert(insertIndex, sep);
                        }
                    }

                    SyncWithRibbon(mainDialog, validItems, MenuItemID);
                }
                finally
                {
                    // Done in finally so the cache matches the table that was used, even when
                    // building the menu throws.
                    mTable = table;                    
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
        /// This method will insert into the Report / External ribbon items
        /// that the user has customized. This is a simplified version of
        /// SyncWithRibbon taken from CustomMenuController.cs
        /// </summary>
        /// <param name="mainDialog, items, actionID"></param>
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
                        BarItemLink itemLink = itemMenu.ItemLinks[i];
                        string tag = itemLink.Item.Tag as string;

                        // Unlike CustomMenuController, only links tagged as custom are removed, so
                        // the button's own built-in entries survive every refresh.
                        if (tag != null && tag.StartsWith("CustomMenuItems"))
                        {
                            itemMenu.ItemLinks.RemoveAt(i--);
                            mainDialog.Ribbon.Items.Remove(itemLink.Item); 
                        }
                    }                    

                }
                else
                {
                    // This menu relies on the ribbon button already having a dropdown, and no
                    // popup is created here. The exception is logged and handled by the caller's
                    // catch.
                    throw new System.Exception("ExternalMenuController:  buttonItem.DropDownControl is unexpectedly null");
                }

                // remove the svg image and build separator if it has a separator
                if (itemMenu.ItemLinks.Count>0)
                {
                    // The first remaining built-in link, which sits below the custom items once
                    // they are inserted, gets a divider above it and loses its SVG image.
                    itemMenu.ItemLinks[0].BeginGroup = true;
                    itemMenu.ItemLinks[0].ImageOptions.SvgImage = null;                    
                }

                // insert new items
                int count = 0;
                foreach (Tuple<string, string> item in items)                
                {
                    BarButtonItem newButtonItem = new BarButtonItem();
                    // Names restart at ExternalReference0 on every refresh; the old items were
                    // removed from the ribbon first, so the names do not clash.
                    newButtonItem.Name = "ExternalReference" + count.ToString();
                    newButtonItem.Caption = item.Item1;
                    newButtonItem.Tag = item.Item2;
                    newButtonItem.ItemClick += new ItemClickEventHandler(HandleCustomRibbonItem);
                    
                    // this is necessary to preserve the sequence for all items
                    itemMenu.ItemLinks.Insert(count++, newButtonItem);
                }
            }
        }

        /// <summary>
        /// Called when a custom menu item is clicked. This will extract the 
        /// process that was entered and execute it.  This is a simplified 
        /// version of HandleCustomMenuItem from CustomMenuController.cs
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void HandleCustomMenuItem(object sender, EventArgs e)
        {
            ToolStripItem item = (ToolStripItem)sender;
            HandleCommon(item.GetTag() as string);         
        }

        /// <summary>
        /// Called when a custom ribbon menu item is clicked. This will extract the 
        /// process that was entered and execute it.  This is a simplified 
        /// version of HandleCustomRibbonItem from CustomMenuController.cs
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void HandleCustomRibbonItem(object sender, ItemClickEventArgs e)
        {
            HandleCommon(e.Item.Tag as string);
        }

        /// <summary>
        /// Called to extract and execute the custom menu item stored location.
        /// It only supports a single file location, as opposed to multiple paths.
        /// </summary>
        /// <param name="tag"></param>
        private static void HandleCommon(string tag)
        {
            if (tag != null
                && tag.StartsWith("CustomMenuItems|"))
            {
                string uid = tag.Substring(16);

                // Doubling single quotes keeps the Select filter valid when a UID contains an
                // apostrophe.
                DataRow[] rows = mTable.Select(string.Format("UID = '{0}'", uid.Replace("'", "''")));
                try
                {
                    // A missing row makes rows[0] throw, and the catch below only logs it, so the
                    // click does nothing visible.
                    ProcessStartInfo procCommand = new ProcessStartInfo(Convert.ToString(rows[0]["CommandLine"]));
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
        /// This renumbers the sort order of the table rows.  This is copied from 
        /// CustomMenuController.cs.
        /// </summary>
        /// <param name="table">The dataTable to reoder</param>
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
                rows[i]["SortOrder"] = Convert.ToDouble(i+ 1);
            }
        }

        /// <summary>
        /// Loads the data table that represents the external menu items.  This
        /// table is stored as XML in the binary field of an application setting.
        /// </summary>
        /// <returns></returns>
        public static DataTable LoadDataTable()
        {
            // The loaded setting is kept so SaveDataTable updates the same setting instead of
            // creating a second one.
            mSetting = TalvoNix.UserInterface.Utility.GetApplicationSetting(PreferenceName);
            // A missing setting is treated like an empty one and yields an empty table with the
            // schema.
            byte[] loadedData = mSetting == null ? null : mSetting.SettingBinary;

            DataTable table = new DataTable();
            table.TableName = "ExternalMenuTable";
            table.Columns.Add("UID");
            table.Columns.Add("SortOrder", typeof(double));
            table.Columns.Add("MenuText");
            table.Columns.Add("CommandLine");

            if (loadedData != null
                && loadedData.Length != 0)
            {
                MemoryStream stream = new MemoryStream(loadedData);
                table.ReadXml(stream);
            }

            return table;
        }

        /// <summary>
        /// Saves the data table containing the external menu items data into the
        /// application setting.  It also refreshes the menus so the table is
        /// dynamically updated in the UI.
        /// </summary>
        /// <param name="table"></param>
        public static void SaveDataTable(DataTable table)
        {
            byte[] binaryData = new byte[0];

            if (table.Rows.Count > 0)
            {
                MemoryStream stream = new MemoryStream();
                table.WriteXml(stream);
                binaryData = stream.ToArray();
            }

            // A new setting is created only when none was loaded. LastChanged and LastChangedBy
            // are set only at creation, so later saves here leave them unchanged.
            if (mSetting == null)
            {
                mSetting = new ApplicationSetting();
                mSetting.Category = "ExternalMenus";
                mSetting.Name = PreferenceName;
                mSetting.LastChanged = BusinessObjectFactory.GetUTCTime();
                mSetting.LastChangedBy = DirectoryEntryInfo.CurrentUserNameForDisplay;                
            }

            mSetting.SettingBinary = binaryData;
            TalvoNix.UserInterface.Utility.SaveApplicationSetting(mSetting);

            //  refresh all applications with new menu items
            foreach (Form mainDialog in GuiThreadInvoker.GetMainDialogs())
            {
                    // The table is passed explicitly so each window rebuilds from it. The first
                    // refresh also stores it in mTable for click lookups.
                    RefreshCustomMenuItemsInternal((HDBaseForm)mainDialog, table);
            }
        }
    }
}
