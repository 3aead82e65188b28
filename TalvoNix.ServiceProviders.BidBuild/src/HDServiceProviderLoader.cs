using System;
using System.Collections.Generic;
using TalvoNix.CommonStrings;
using TalvoNix.CostItemServices.GUI;
using TalvoNix.JobServices;
using TalvoNix.PayItemServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.ServiceProviders.BidBuild
{
	/// <summary>
	/// Start-up steps ApplicationInitializer runs for the service providers and consumers and for
	/// the menu and ribbon. The tree holds no providers, consumers or menu definitions for these
	/// steps to load, so each one records that it ran (and whether plugins take part) and logs it;
	/// the ribbon holds the items that the windows' code binds by ID and the main window's commands.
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

		/// <summary>
		/// Registers the windows' ribbon layouts (RibbonUtil), from which their action managers build
		/// their ribbons: the items that each window binds on Load, on one page, and the main window's commands.
		/// </summary>
		public static void LoadRibbonWithPlugins()
		{
			RibbonGroupInfo viewOptions = new RibbonGroupInfo { ID = "ViewOptions", PageInfo = new RibbonPageInfo { ID = "View" } };
			// The job's quantity flags and the tree's filter mode (CostItemRegisterDialog.HandleFormLoaded).
			RibbonUtil.SetRibbonLayout(typeof(CostItemRegisterDialog), new List<RibbonLayoutInfo>
			{
				new RibbonActionInfo { ID = RibbonPropertyBindingController.RibbonID_IsQuantityFlagActive, GroupInfo = viewOptions, ControlOption = ControlType.CheckBox },
				new RibbonActionInfo { ID = RibbonPropertyBindingController.RibbonID_IsTreeFilterActive, GroupInfo = viewOptions, ControlOption = ControlType.Editor },
			});
			// The cost, billing or both view of the price breakdown (PBSDialog.InitBillingViewModeControl).
			RibbonUtil.SetRibbonLayout(typeof(PBSDialog), new List<RibbonLayoutInfo>
			{
				new RibbonActionInfo { ID = PBSDialog.RibbonID_ViewOptionsList, GroupInfo = viewOptions, ControlOption = ControlType.Editor },
			});
			// The main window's File (backstage) view, Forms and Tools pages: its commands where the access-control
			// captions place them (AccessibleObject.Customize). The window is the estimating program's, which this
			// step cannot reference; other programs run the step without it.
			Type mainDialog = Type.GetType("TalvoNix.MainInterface.GUI.frmMainDialog, " + Tokens.FoldersAndFiles.EstimateAssemblyName);
			if (mainDialog != null)
			{
				RibbonPageInfo file = new RibbonPageInfo { ID = "rpFile", PageType = RibbonPageType.File };
				RibbonGroupInfo others = new RibbonGroupInfo { ID = "grpOthers", PageInfo = file };
				RibbonGroupInfo templates = new RibbonGroupInfo { ID = "templatesManage", PageInfo = file };
				RibbonGroupInfo snapshots = new RibbonGroupInfo { ID = "snapshotsManage", PageInfo = file };
				RibbonGroupInfo forms = new RibbonGroupInfo { ID = "Forms", PageInfo = new RibbonPageInfo { ID = "Forms" } };
				RibbonGroupInfo tools = new RibbonGroupInfo { ID = "ToolsMenu", PageInfo = new RibbonPageInfo { ID = "rpTools" } };
				RibbonActionInfo fileNew = Button("FileNew", others);
				List<RibbonLayoutInfo> layout = new List<RibbonLayoutInfo>
				{
					fileNew, Button("FileNewJob", others, fileNew), Button("FileNewJobFromTemplate", others, fileNew),
					Button("FileNewCopyAll", others, fileNew), Button("FileNewBidWizard", others, fileNew), Button("OpenJob", others),
					Button("SaveJob", others), Button("CloseJob", others), Button("CloseAllJobs", others), Button("OpenLibrary", others),
					Button("FileTemplateJobsRegister", templates), Button("CreateJobSnapshot", snapshots),
					Button("FileSnapshotManager", snapshots), Button("Settings", others), Button("Exit", others),
				};
				foreach (string form in new[] { "FormCompetitors", "FormTimesheets", "FormContacts", "FormResourceEmployments",
					"FormResourceUtilization", "FormAccessControl", "FormUserRoles", "FormAttachments", "FormBudgetAndContractChanges",
					"FormPayItemBudgetItems", "FormShiftRateCalculators", "FormCostItemAssemblyTables", "FormQuoteGroups" })
				{
					layout.Add(Button(form, forms));
				}
				layout.Add(Button("Options", tools));
				RibbonUtil.SetRibbonLayout(mainDialog, layout);
			}
			IsRibbonLoaded = true;
			LogManager.Log(Level.Debug, "Ribbon loaded with plugins.");
		}

		/// <summary>A button of the action of the same ID, in the group (or dropping down from the parent).</summary>
		private static RibbonActionInfo Button(string id, RibbonGroupInfo group, RibbonActionInfo parent = null)
		{
			return new RibbonActionInfo { ID = id, ActionID = id, GroupInfo = group, ParentItemInfo = parent };
		}
	}
}
