/*
 * Registers each command with the shared ActionRepository on the consumer type that handles it,
 * using text entries of the form Parent|SubMenu|Identifier=Method. Initialize lists these entries
 * in groups by consumer type, and the same type may appear in several groups. The shorter Register
 * overloads supply defaults: Menu and ContextMenu, and no required modules. The fullest overload
 * then parses each entry. Parent segments become menu header actions through GetMenu, which stores
 * them in mMenus so that every later entry for the same consumer type and parent reuses the same
 * header. Each entry is then added under its innermost header with a caption built from its
 * identifier.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using TalvoNix.CostItemServices.GUI;
using TalvoNix.CostItemServices.Parametric;
using TalvoNix.CostItemServices.Parametric.GUI;
using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.MainInterface.GUI;
using TalvoNix.PayItemServices.Budget.GUI;
using TalvoNix.PayItemServices.GUI;
using TalvoNix.SecurityServices;
using TalvoNix.TimesheetServices.GUI;
using TalvoNix.UserInterface;
using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.MainInterface
{
    /// <summary>
    /// Registers the program's actions with the ActionRepository at start-up: each command that an
    /// action consumer handles, on the consumer type that holds the handler. An action runs the
    /// consumer's method "Handle" + identifier unless another method is named after '='; "Edit|"
    /// places it under the menu that the consumers' checks name (ParentIdentifier "Edit"), and
    /// "Tools|AutoPrice|" under a sub-menu of that menu. Captions are the identifier's words, as
    /// the ribbon makes them.
    /// </summary>
    public class ActionInitializer : IActionInitializer
    {
        // the menu headers registered so far, by consumer type and identifier.
        private readonly Dictionary<string, Action> mMenus = new Dictionary<string, Action>();

        /// <summary>
        /// Each Register call applies one interface setting and one module list to all of its
        /// entries. Entries that need a different setting, such as Schedule below or the toolbar
        /// toggle, get a call of their own, even when the consumer type is the same.
        /// </summary>
        public void Initialize()
        {
            // JobServices (028)
            Register(typeof(BusinessObjectFactoryActionConsumer), "Edit|EditNew=HandleActionNew", "Edit|EditOpen=HandleActionOpen",
                "Edit|EditDelete=HandleActionDelete", "Edit|EditCut=HandleActionCut", "Edit|EditCopy=HandleActionCopy",
                "Edit|EditPaste=HandleActionPaste", "Edit|EditFillDown=HandleActionFillDown");
            // UpgradeJobs has no '=' part, so it is added with a null method name. The consumer's
            // later call adds UpgradeAllJobs and ShowJobStatusDialog to this same type.
            Register(typeof(JobFactoryActionConsumer), "File|FileLoad=HandleActionLoad", "File|FileClose=HandleActionClose", "UpgradeJobs");
            // These are the same identifiers and methods as the factory consumer's entries, but on
            // another type. Because GetMenu keys headers by the consumer type's full name, this
            // dialog gets its own Edit and File headers.
            Register(typeof(TemplateJobRegisterDialog), "Edit|EditNew=HandleActionNew", "Edit|EditOpen=HandleActionOpen",
                "Edit|EditDelete=HandleActionDelete", "File|FileLoad=HandleActionLoad", "File|FileClose=HandleActionClose",
                "CreateTemplateFromJob=HandleActionCreateTemplateFromJob");
            // FilePrint and FilePrintPreview name the same handler, so both identifiers run
            // HandlePrintAction. Refresh has no '|', so it stays top-level on this type.
            Register(typeof(JobSnapshotManagerDialog), "File|FileCreate=HandleNewSnapshot", "File|FileEdit=HandleEditSnapshot",
                "File|FileLoad=HandleOpenSnapshot", "File|FileDelete=HandleDeleteSnapshot", "File|FileDeleteAll=HandleDeleteAllSnapshots",
                "File|FilePrint=HandlePrintAction", "File|FilePrintPreview=HandlePrintAction",
                "Tools|ToolsCreateNewJobFromSnapshot=HandleNewJobFromSnapshot", "Refresh");
            // Two identifiers share one handler, and neither has a parent menu.
            Register(typeof(DirectReportPrintManager), "PrintReport=HandlePrintAction", "PreviewReport=HandlePrintAction");
            // This Edit header belongs to GridClipboardHelper and is separate from the Edit header
            // of BusinessObjectFactoryActionConsumer above.
            Register(typeof(GridClipboardHelper), "Edit|EditCopy=HandleActionCopy");
            Register(typeof(ExcelRegisterExport), "Export");
            // Entries with neither '|' nor '=' become top-level actions with a null method name.
            Register(typeof(ExpandCollapseController), "Expand", "Collapse");
            Register(typeof(RoleFactoryActionConsumer), "AddUsersOrGroups", "ViewUsers");
            Register(typeof(AccessibleObjectFactoryActionConsumer), "UpdateAccessControl");
            Register(typeof(PublishedJobFactoryActionConsumer), "AddActualResources");
            // The SpreadsheetLink module is required by every entry in this call. LinkToExcel and
            // LinkToExcelMany both run HandleMenuItemExcelLink_Click.
            Register(typeof(ExcelGuiHelper), new[] { ModuleFlags.SpreadsheetLink }, "LinkToExcel=HandleMenuItemExcelLink_Click",
                "LinkToExcelMany=HandleMenuItemExcelLink_Click", "UnlinkFromExcel=HandleMenuItemExcelUnLink_Click");

            // CostItemServices and PayItemServices (031)
            Register(typeof(CostItemFactoryActionConsumer), "Insert", "NavigateToAllocationItem", "AddQuote", "RollUpQuantities", "Split",
                "SplitByCostType", "MergeCostItems", "EditCostItemAssemblyEmployment", "BreakCostItemAssemblyLink=HandleBreakCostItemAssemblyEmploymentLink",
                "InsertResource", "InsertAssembly", "UpdateAssemblies", "UpdateUniqueAssemblies");
            // This is a separate call on the same consumer type because the Schedule module list
            // must apply only to these two entries. Splitting the call leaves the earlier entries
            // without any module requirement.
            Register(typeof(CostItemFactoryActionConsumer), new[] { ModuleFlags.Schedule }, "Schedule", "Unschedule");
            // This register dialog also carries the assembly update commands that the cost item
            // consumer registers. These entries are added on the dialog's own type.
            Register(typeof(CostItemRegisterDialog), "UpdateAssemblies", "UpdateUniqueAssemblies");
            // CostItemDialog's Tools and View headers are created later, by the record tools
            // group, through GetMenu.
            Register(typeof(CostItemDialog), "CostItemRecShowBilling=HandleToggleShowBilling",
                "CostItemRecShowEmploymentDeltaInfo=HandleToggleShowEmploymentDeltaInfo",
                "CostItemRecShowCostItemDeltaInfo=HandleToggleShowCostItemDeltaInfo", "EditResourcePeriods",
                "ViewParentData=HandleViewParentDataClicked");
            Register(typeof(EmploymentFactoryActionConsumer), "EditCostItem", "EditResourceRate", "ExplodeResourceAssembly",
                "InsertResource", "InsertAssembly", "OpenHaulCalculator", "EditResourcePeriods");
            // The identifier here differs from the consumer's OpenHaulCalculator, and the '=' part
            // points it at HandleOpenHaulCalculator.
            Register(typeof(ResourceEmploymentRecordDialog), "EmploymentRecToolsOpenHaulCalculator=HandleOpenHaulCalculator",
                "CostItemRecShowEmploymentDeltaInfo=HandleToggleShowEmploymentDeltaInfo");
            // FilterEmploymentIsDelta is also registered later on CostItemRegisterDialog. That is
            // a separate type, so the two entries do not share a registration.
            Register(typeof(ResourceEmploymentRegisterDialog), "FilterEmploymentIsDelta", "UpdateAssemblies", "UpdateUniqueAssemblies");
            Register(typeof(ResourceUtilizationRegisterDialog), "PrintReport=HandlePrintAction", "PreviewReport=HandlePrintAction");
            Register(typeof(CostItemAllocationController), "ToggleIncluded");
            Register(typeof(AccountCostItemUtilizationFactoryConsumer), "Insert", "InsertSubordinate", "OpenJobTrackingRecord");
            // The identifier and the method name differ, so the '=' part maps this account variant
            // to HandleOpenJobTrackingRecord.
            Register(typeof(AccountUtilizationFactoryConsumer), "OpenJobTrackingRecordAccount=HandleOpenJobTrackingRecord");
            Register(typeof(CostItemAssemblyRecordDialog), "UpdateAssemblies", "UpdateUniqueAssemblies");
            Register(typeof(CostItemAssemblyCalculationLinkActionConsumer), "LinkToAssemblyCalculation", "UnlinkFromAssemblyCalculation");
            Register(typeof(PayItemFactoryActionConsumer), "ToggleSuspended", "Insert", "InsertSubordinate");
            Register(typeof(PayItemDialog), "ConfigurePriceCategories");
            Register(typeof(AddCutLogRegisterDialog), "ActivateChangesLog", "DeactivateChangesLog", "ActivateChangeRecordPrompt");

            // TimesheetServices (013)
            Register(typeof(TimesheetFactoryActionConsumer), "PublishNow=HandlePublish",
                "Data|PublishFromCurrentlyLoadedTimesheets|DataPublishAllApproved=HandlePublish",
                "Data|PublishFromCurrentlyLoadedTimesheets|DataPublishAllFlagged=HandlePublish",
                "Data|PublishFromCurrentlyLoadedTimesheets|DataPublishAllSelected=HandlePublish",
                "Data|PublishFromCurrentlyLoadedTimesheets|DataPublishApproved=HandlePublish",
                "Data|PublishFromCurrentlyLoadedTimesheets|DataPublishSelected=HandlePublish", "RetreiveHistoricTimesheets",
                "SetStatus|SetStatusSubmit=HandleSetStatus", "SetStatus|SetStatusApprove=HandleSetStatus",
                "SetStatus|SetStatusReject=HandleSetStatus", "CreateRevision", "ApproveAndPublish", "NewFromAssignments", "Print");
            // View|Refresh has no '=' part, so it is added under this dialog's View header with a
            // null method name.
            Register(typeof(TimesheetRegisterDialog), "FilterTimesheets", "View|EmployeeTime=menuItemEmployeeTime_Click",
                "View|TimesheetExpenses=menuItemTimesheetExpenses_Click", "View|Refresh");
            // Three toggle identifiers share HandleToggleColumnView. Print also appears on
            // TimesheetFactoryActionConsumer, which is a different type.
            Register(typeof(TimesheetRecordDialog), "ToggleOvertimeColumn=HandleToggleColumnView", "ToggleDoubleTimeColumn=HandleToggleColumnView",
                "ToggleBillableColumn=HandleToggleColumnView", "Print");

            // The main window (frmMainDialog)
            Register(typeof(frmMainDialog), InterfaceFlags.Menu, "FileNew|FileNewJob", "FileNew|FileNewJobFromTemplate", "FileNew|FileNewCopyAll",
                "FileNew|FileNewBidWizard", "OpenJob", "SaveJob", "CloseJob",
                "CloseAllJobs", "OpenLibrary", "FileTemplateJobsRegister", "CreateJobSnapshot", "FileSnapshotManager", "Settings",
                "ToolsMenu|Options=HandleSettings", "Exit", "Forms|FormCompetitors=HandleForm", "Forms|FormTimesheets=HandleForm",
                "Forms|FormContacts=HandleForm", "Forms|FormResourceEmployments=HandleForm", "Forms|FormResourceUtilization=HandleForm",
                "Forms|FormAccessControl=HandleForm", "Forms|FormUserRoles=HandleForm", "Forms|FormAttachments=HandleForm",
                "Forms|FormBudgetAndContractChanges=HandleForm", "Forms|FormPayItemBudgetItems=HandleForm",
                "Forms|FormShiftRateCalculators=HandleForm", "Forms|FormCostItemAssemblyTables=HandleForm", "Forms|FormQuoteGroups=HandleForm");

            // The pay item window (031)
            Register(typeof(PayItemDialog), "Tools|AutoPrice|DirectCost=mnuDirectCost_Click", "Tools|AutoPrice|BalancedUnitPrice=mnuBalancedUnitPrice_Click",
                "Tools|AutoPrice|BalancedHitTarget=mnuBalancedHitTarget_Click", "Tools|AutoPrice|UnBalancedHitTarget=mnuUnBalancedHitTarget_Click",
                "Tools|AutoPrice|Custom=menuItemCustom_Click", "Tools|AutoPrice|OverwriteLockedPrices=mnuItemOverwriteLockedPrices_Click",
                "Tools|BidWizard=mnuItemBidWizard_Click", "Tools|ResetRoundingPrecision=mnuRoundingPrecision_Click",
                "Tools|TogglePriceLocks=TogglePriceLocks_Click", "Tools|ToggleQuantityLocks=ToggleQuantityLocks_Click",
                "Data|DataImportDotPayItem=mnuImport_Click", "View|HDSupportLayout=mnuResetLayout_Click");
            // Only InterfaceFlags.Toolbar is passed here, not the default Menu and ContextMenu.
            // The main window's group above likewise passes Menu alone, so its entries get no
            // context menu flag.
            Register(typeof(PayItemDialog), InterfaceFlags.Toolbar, "ToggleViewAlternateScenarios=mnuToggleViewAlternateScenarios_Click");

            // The cost item commands (031)
            Register(typeof(CostItemFactoryActionConsumer), "Indent=IndentSelection", "Outdent=OutdentSelection",
                "InsertSubordinate=InsertSubordinate", "InsertDependentCostItem=InsertDependentCostItem",
                "InsertCostItemAssembly=InsertCostItemAssembly", "InsertCostItemAssemblySubordinate=InsertCostItemAssembly",
                "Unassign=RemovePayItemAssignment", "ToggleSuspended=ToggleSuspended", "Calculate Plug Days...=CalculatePlugDays",
                "ShowSubtotalCalculator=ShowSubtotalCalculator", "Tools|SwapResource=SwapResource", "Tools|SwapAssembly=SwapAssembly",
                "Tools|RemoveResource=RemoveResource", "Tools|RemoveAssembly=RemoveAssembly");
            // The same four Tools entries are repeated for three more types. Each type gets its
            // own Tools header, and this dialog's header is reused by its later Tools|BidWizard
            // and Tools|EnableCostQuestion entries.
            Register(typeof(CostItemRegisterDialog), "Tools|SwapResource=SwapResource", "Tools|SwapAssembly=SwapAssembly",
                "Tools|RemoveResource=RemoveResource", "Tools|RemoveAssembly=RemoveAssembly");
            Register(typeof(ResourceEmploymentRegisterDialog), "Tools|SwapResource=SwapResource", "Tools|SwapAssembly=SwapAssembly",
                "Tools|RemoveResource=RemoveResource", "Tools|RemoveAssembly=RemoveAssembly");
            Register(typeof(CostItemAssemblyRecordDialog), "Tools|SwapResource=SwapResource", "Tools|SwapAssembly=SwapAssembly",
                "Tools|RemoveResource=RemoveResource", "Tools|RemoveAssembly=RemoveAssembly");

            // The cost item and resource registers' views and filters (031)
            Register(typeof(CostItemRegisterDialog), "Tools|BidWizard=mnuItemBidWizard_Click", "Tools|EnableCostQuestion",
                "View|DefaultTreeLayout=menuItemDefaultTreeLayout_Click", "View|ExpandTreeToLeaves=menuItemExpandTreeToLeaves_Click",
                "View|FilterAssembly=menuItemFilterAssembly_Click", "View|FilterCBSLevel=menuItemFilterCBSLevel_Click",
                "View|FilterClear=menuItemFilterClear_Click", "View|FilterDetails=menuItemFilterDetails_Click",
                "View|FilterDirect=menuItemFilterDirect_Click", "View|FilterIndirect=menuItemFilterIndirect_Click",
                "View|FilterLeaves=menuItemFilterLeaves_Click", "View|FilterPlugs=menuItemFilterPlugs_Click",
                "View|FilterQuotes=menuItemFilterQuotes_Click", "View|FilterResource=menuItemFilterResource_Click",
                "FilterRelations=menuItemFilterRelations_Click", "FilterResourceAccount=menuItemFilterResourceAccount_Click",
                "FilterResourceType=menuItemFilterResourceType_Click", "FilterEmploymentIsDelta=menuItemFilterEmploymentIsDelta_Click",
                "FilterCostItemIsDelta=menuItemFilterCostItemIsDelta_Click", "FilterFilterHasExcelLink=menuItemFilterFilterHasExcelLink_Click",
                "ResourcesWithWastePercentage=menuResourcesWithWastePercentage_Click",
                "FilterAllocationDistributionsSubordinates=mnuItemFilterAllocationDistributionsSubordinates_Click",
                "OpenAccountUtilization", "OpenWbsView", "RefreshBenchmarks");
            // ResetLayout is top-level here, unlike the View|HDSupportLayout entries on the pay
            // item and cost item dialogs.
            Register(typeof(WbsViewRegisterDialog), "ResetLayout=mnuResetLayout_Click", "FilterWBSLevel");
            Register(typeof(ResourceEmploymentRegisterDialog), "FilterClear");
            // This call creates a Tools header for ResourceUtilizationRegisterDialog, which so far
            // has only its top-level print entries.
            Register(typeof(ResourceUtilizationRegisterDialog), "Tools|Refresh");
            Register(typeof(CostItemAssemblyTableRegisterDialog), "CopyToLibrary=mnuItemCopyToLibrary_Click",
                "CopyFromJob=mnuItemCopyFromJob_Click");

            // The record windows' tools (028, 031)
            Register(typeof(CostItemDialog), "Tools|ToolsBreakCostAllocationLink=HandleBreakAllocationLink",
                "Tools|CostItemRecToolsTrenchCalculator=HandleTrenchCalculator",
                "Tools|CostItemRecToolsShiftRateCalculator=HandleShiftRateCalculator", "View|HDSupportLayout=HandleHDSupportItemSelected");
            // The same HDSupportLayout handler name is registered on several dialog types, each
            // under its own View header.
            Register(typeof(DependentCostItemDialog), "Tools|ToolsBreakCostAllocationLink=HandleBreakAllocationLink", "DefaultDependencies",
                "View|HDSupportLayout=HandleHDSupportItemSelected");
            Register(typeof(UtilizationDependentCostItemDialog), "DefaultDependencies", "View|HDSupportLayout=HandleHDSupportItemSelected");
            Register(typeof(ForecastItemRecordDialog), "Tools|CostItemRecToolsTrenchCalculator=HandleTrenchCalculator",
                "Tools|CostItemRecToolsShiftRateCalculator=HandleShiftRateCalculator", "View|HDSupportLayout=HandleHDSupportItemSelected");
            Register(typeof(BondCostItemDialog), "View|HDSupportLayout=HandleHDSupportItemSelected");
            Register(typeof(BusinessTaxDialog), "View|HDSupportLayout=HandleHDSupportItemSelected");
            // ViewHiddenInputs runs HandleViewHiddenInputsAndCalculations, while
            // ViewDefaultDataBlocks sits under View with a null method name.
            Register(typeof(CostItemAssemblyEmploymentRecordDialog), "ViewHiddenInputs=HandleViewHiddenInputsAndCalculations",
                "View|ViewDefaultDataBlocks");
            Register(typeof(ResourceEmploymentRecordDialog), "Tools|ShiftRateCalculator", "View|ViewDefaultDataBlocks");
            Register(typeof(CostItemAssemblyRecordDialog), "View|ViewDefaultDataBlocks");
            Register(typeof(CostItemAssemblyTableRecordDialog), "View|ViewDefaultDataBlocks");

            // Changes, jobs and snapshots (028, 031)
            Register(typeof(BudgetAndContractChangesRecordDialog), "Edit|EditApprove=HandleApprove", "Edit|EditRevise=HandleRevise",
                "Edit|EditReject=HandleReject", "Edit|EditNewPayItem=HandleNewPayItem");
            // These are further entries on the JobFactoryActionConsumer type that the first group
            // registered. They have no parent, so no File header is involved.
            Register(typeof(JobFactoryActionConsumer), "UpgradeAllJobs", "ShowJobStatusDialog=ShowJobStatusDialog");
            // JobSnapshotManagerDialog already has a File header from its first group. This call
            // adds a View header beside it.
            Register(typeof(JobSnapshotManagerDialog), "View|ViewOpenAllLevels", "View|ViewCloseAllLevels", "View|FilterJobsWithSnapshots",
                "View|FilterClear");
            Register(typeof(AccessibleObjectRegisterDialog), "View|ViewClassicMenuObjects");
            // The identifier is AttachmentNew, but the handler named after '=' is
            // HandleNewAttachment.
            Register(typeof(RecordDialogController), "AttachmentNew=HandleNewAttachment");

            // The timesheet record's tools (013)
            Register(typeof(TimesheetRecordDialog), "AddEmployeesMachines", "ToggleBillable", "CopyTimesheet", "ClearTrackingCodes",
                "ClearQuantitiesComplete", "ClearEmployeesMachines", "ClearHours", "ClearExpenses",
                "ViewUnitCosts=mnuToggleUnitTotal_Click", "ViewTotalCosts=mnuToggleUnitTotal_Click",
                "ToggleExpenses=mnuToggleExpensesView_Click", "ToggleTotals=mnuToggleTotalsView_Click",
                "UseColumnView=mnuToggleTrackingCodeView_Click", "UseTabView=mnuToggleTrackingCodeView_Click", "RestoreDefaultLayout",
                "AddExpense", "AddItems");
        }

        /// <summary>
        /// Defaults to no required modules and to both Menu and ContextMenu, through the
        /// ModuleFlags overload.
        /// </summary>
        private void Register(Type typeOfConsumer, params string[] actions)
        {
            // An empty module array is passed instead of null, so the fullest overload always
            // receives an array.
            Register(typeOfConsumer, new ModuleFlags[0], actions);
        }

        private void Register(Type typeOfConsumer, ModuleFlags[] requiredModules, params string[] actions)
        {
            // Supplies the default interface, Menu together with ContextMenu.
            Register(typeOfConsumer, InterfaceFlags.Menu | InterfaceFlags.ContextMenu, requiredModules, actions);
        }

        /// <summary>
        /// Registers the entries on the controls given (a handler that reads its toolbar button
        /// needs InterfaceFlags.Toolbar).
        /// </summary>
        private void Register(Type typeOfConsumer, InterfaceFlags autoInterface, params string[] actions)
        {
            // Passes the caller's interface flags with an empty module array.
            Register(typeOfConsumer, autoInterface, new ModuleFlags[0], actions);
        }

        /// <summary>
        /// Registers "[Parent|[SubMenu|]]Identifier[=Method]" entries on the consumer type; each
        /// needs the given modules.
        /// </summary>
        private void Register(Type typeOfConsumer, InterfaceFlags autoInterface, ModuleFlags[] requiredModules, params string[] actions)
        {
            // Entries are parsed independently. A header that one entry creates is shared with the
            // others only through GetMenu's cache.
            foreach (string entry in actions)
            {
                // For example, "Tools|AutoPrice|DirectCost=mnuDirectCost_Click" splits into Tools,
                // AutoPrice and "DirectCost=mnuDirectCost_Click". An entry without '|' yields one
                // element, so the parent loop below does not run.
                string[] parentAndAction = entry.Split('|');
                // Only the last segment is split on '=', so a method name can follow only the
                // identifier. The identifier may contain spaces and dots, as "Calculate Plug
                // Days..." does, since only '|' and '=' separate parts.
                string[] identifierAndMethod = parentAndAction[parentAndAction.Length - 1].Split('=');
                string identifier = identifierAndMethod[0];
                // Parent stays null for top-level entries. Otherwise it ends as the innermost
                // header.
                Action parent = null;
                // Each segment before the last is looked up or created under the header from the
                // previous step. For the AutoPrice example this gives Tools, then AutoPrice under
                // Tools.
                for (int index = 0; index < parentAndAction.Length - 1; index++)
                {
                    parent = GetMenu(typeOfConsumer, parent, parentAndAction[index]);
                }
                // The method name is the text after the first '=' when present, and null
                // otherwise. Any text after a second '=' is dropped. The caption comes from
                // Utility.FormatWord applied to the identifier alone.
                ActionRepository.Instance.Add(typeOfConsumer, identifier, parent, autoInterface,
                    InterfacePriority.None, Utility.FormatWord(identifier), Keys.None, null, false, null,
                    identifierAndMethod.Length > 1 ? identifierAndMethod[1] : null, requiredModules);
            }
        }

        /// <summary>
        /// Returns the single header action for this consumer type, parent header and identifier,
        /// adding it to the repository the first time it is asked for.
        /// </summary>
        private Action GetMenu(Type typeOfConsumer, Action parent, string identifier)
        {
            // With no parent, the null-conditional yields null, which concatenates as empty. For a
            // top-level File header the key is therefore the type's full name followed by
            // "||File".
            string key = typeOfConsumer.FullName + "|" + parent?.FullIdentifier + "|" + identifier;
            Action menu;
            // A header found in the cache is returned as it is. This is what lets PayItemDialog's
            // many Tools entries share one Tools header, even when they come from separate
            // Register calls.
            if (!mMenus.TryGetValue(key, out menu))
            {
                // Top-level headers use the shorter Add overload, which has no parent or interface
                // flags. Nested headers are always added with InterfaceFlags.Menu alone, whatever
                // flags the entry that needs them carries.
                menu = parent == null
                    ? ActionRepository.Instance.Add(typeOfConsumer, identifier, Utility.FormatWord(identifier), InterfacePriority.None)
                    : ActionRepository.Instance.Add(typeOfConsumer, identifier, parent, InterfaceFlags.Menu, InterfacePriority.None,
                        Utility.FormatWord(identifier), null);
                // The cache belongs to this initializer instance, so headers are shared only among
                // entries registered through the same instance.
                mMenus.Add(key, menu);
            }

            // The returned header becomes the parent for the next segment, or for the entry itself
            // after the last segment.
            return menu;
        }
    }
}
