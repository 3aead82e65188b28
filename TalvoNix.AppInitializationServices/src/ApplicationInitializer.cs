/*
 * Sets up a desktop application in two phases that must run in order. Configure or
 * ConfigureAndLoadPlugins runs once: it fixes thread culture, the Windows principal policy and the
 * app configuration, installs a last-chance exception handler, logs the launch, and loads service
 * providers and, if asked, plugins and menus. Initialize then runs on the main form's thread: it
 * prepares UI helpers, starts every business object factory in a fixed order, loads the bid master
 * database and gives the database server the lists of table names. Static flags carry state
 * between the two phases, so there is one configuration per process.
 */
using System;
using System.Collections;
using System.Security.Principal;
using TalvoNix.CashFlowServices;
using TalvoNix.CommonLogging;
using TalvoNix.CommonStrings;
using TalvoNix.CostItemServices;
using TalvoNix.DataAccess;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobProgressServices;
using TalvoNix.JobServices;
using TalvoNix.MsProjectIntegration.GUI;
using TalvoNix.NetworkServices.Common;
using TalvoNix.PayItemServices;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.PayItemServices.Budget;
using TalvoNix.PayItemServices.ImportExport;
using TalvoNix.PluginServices;
using TalvoNix.QuoteServices;
using TalvoNix.ResourceServices;
using TalvoNix.SecurityServices;
using TalvoNix.ServiceProviders.Api;
using TalvoNix.ServiceProviders.BidBuild;
using TalvoNix.TimesheetServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.AppInitializationServices
{
    // Static, should only be used by one app at once
    public class ApplicationInitializer
    {
        /// <summary>
        /// Set to true near the end of ConfigureInternal and checked by both ConfigureInternal and
        /// Initialize. If ConfigureInternal throws before that point, the flag stays false, so a
        /// later call is not blocked, but the event handlers attached earlier stay attached.
        /// </summary>
        private static bool mIsConfigured;
        /// <summary>
        /// Keeps the loadPlugins choice made in ConfigureInternal so that Initialize rebuilds the
        /// menu structure only when plugins were loaded.
        /// </summary>
        private static bool mArePluginsLoaded;

        /// <summary>
        /// Takes the ConfigureInternal path with loadPlugins false, where the return value is
        /// always null, so nothing is returned. isNewVersion is the value reported by
        /// AppConfiguration.Initialize.
        /// </summary>
        public static void Configure(string applicationName, string logFileName, LicenseUsage licenseUsage,
            bool isWatchingRegistryLogOptions, IActionInitializer actionInitializer, out bool isNewVersion)
        {
            ConfigureInternal(applicationName, logFileName, licenseUsage, isWatchingRegistryLogOptions,
                false, actionInitializer, out isNewVersion);
        }

        /// <summary>
        /// Same startup as Configure, but also builds menus and the ribbon and returns the request
        /// consumers that PluginManager.LoadPlugins produces.
        /// </summary>
        public static IRequestConsumer[] ConfigureAndLoadPlugins(string applicationName, string logFileName,
            LicenseUsage licenseUsage, bool isWatchingRegistryLogOptions, IActionInitializer actionInitializer,
            out bool isNewVersion)
        {
            return ConfigureInternal(applicationName, logFileName, licenseUsage, isWatchingRegistryLogOptions, 
                true, actionInitializer, out isNewVersion);
        }

        /// <summary>
        /// Shared body of both Configure entry points. The order matters: culture and principal
        /// policy come before any database or message call, configuration comes before the UI
        /// culture and the cloud check, and providers are loaded before the context manager, menus
        /// and plugins.
        /// </summary>
        private static IRequestConsumer[] ConfigureInternal(string applicationName, string logFileName,
            LicenseUsage licenseUsage, bool isWatchingRegistryLogOptions, bool loadPlugins,
            IActionInitializer actionInitializer, out bool isNewVersion)
        {
            // The dependency logger spans the whole method and is disposed on normal return and on
            // exceptions. A null applicationName is passed to it as an empty string, but it is
            // still concatenated into the launch log line as is.
            using (new HDMethodDependencyLogger("ApplicationInitializer.ConfigureInternal", "Code", applicationName ?? "", null))
            {
                // Rejects any call after a successful one, whether made through Configure or
                // through ConfigureAndLoadPlugins.
                if (mIsConfigured)
                {
                    throw new InvalidOperationException("This method has already been called and cannot be called again.");
                }
                // Stored before any of the steps that can fail, so the value remains even if
                // configuration throws later.
                mArePluginsLoaded = loadPlugins;

                // Assign the thread culture before any database or message calls are made
                ThreadCultureHelper.AssignCultureToCurrentThread();

                // Register for any new threads that are created to have the culture assigned
                ThreadHelper.ThreadCreated += HandleThreadCreated;

                // This allows NT Authentication with SQL Server to work
                AppDomain.CurrentDomain.SetPrincipalPolicy(System.Security.Principal.PrincipalPolicy.WindowsPrincipal);

                // Register for any events that might require the localInfo.txt to be
                // recached.
                AppConfiguration.LicenseConfigurationChanged += AppConfigurationEx.Initialize;

                // Initialize the configuration of the app before anything else
                DbAppConfigProvider configProvider = new DbAppConfigProvider();
                // Assigns isNewVersion. Everything below that reads AppConfiguration.Instance or
                // the configured language depends on this call succeeding first.
                AppConfiguration.Initialize(configProvider, licenseUsage, isWatchingRegistryLogOptions, logFileName, out isNewVersion);

                // Records a timing step labelled with the call that just finished; a second step
                // follows the action initializer.
                SharedTimer.Step("AppConfiguration.Initialize");
                
                // Set the user interface culture, so that all UI messages come from
                // the appropriate DLL.
                LanguageUtility.SetUICultureFromConfig();

                // This is a final backup to save ourselves from an unhandled exception
                AppDomain.CurrentDomain.UnhandledException += HandleUnhandledException;

                // Marked configured before the cloud launch check and the logging. If the check
                // throws, any repeated call is still rejected.
                mIsConfigured = true;

                // Runs the launcher check only for client license usage in a cloud deployment;
                // server or other usages and non-cloud clients skip it.
                if (licenseUsage == LicenseUsage.Client && AppConfiguration.Instance.IsCloudDeployment)
                {
                    ValidateCloudClientLaunchedViaElraLiaSuite();
                }

                // The text shows UTC time followed by the local offset. For example, a local time
                // of 14:30:00 at offset +02:00 gives "12:30:00" in the time part and "UTC+02:00"
                // as the suffix.
                DateTime dtNow = DateTime.Now;
                string pszLocalOffset = string.Format("{0:yyyy-MM-dd HH:mm:ss} UTC{1:zzz}",
                    dtNow.ToUniversalTime(), dtNow);

                // Written at PluginInfo level with the application name, the extended display
                // version and the local user name.
                LogManager.Log(Level.PluginInfo, "Launching " + applicationName + " " + AppConfiguration.DisplayVersionExtended +
                    " (User=" + UserInfo.LocalUserInfo.UserName + ", " + pszLocalOffset + ")");
                
                // Logged only when the process runs with the server garbage collector.
                if (System.Runtime.GCSettings.IsServerGC)
                {
                    LogManager.Log(Level.DatabaseInfo, "Server Garbage Collection Enabled");
                }

                // The action initializer is optional; when it is null, the step is skipped but the
                // timing step is still recorded.
                if (actionInitializer != null)
                    actionInitializer.Initialize();

                SharedTimer.Step("ActionInitializer.Initialize");
                
                // Load all the providers and consumers so we can write navigation items in the config file
                HDServiceProviderLoader.LoadProvidersAndConsumers(loadPlugins);

                // Create a Context Manager based on an xml file so we can support quick launching using the arguments
                HDServiceContextManager.CreateContextManager(typeof(ApiXmlServiceContextManager));

                // Menus are created before the ribbon so that the plugin items loaded with the
                // ribbon can attach to existing menu positions.
                if (loadPlugins)
                {
                    // It is best to create the menu structure before loading the plugins so the plugins
                    // have a chance to place their menu items in right position
                    HDServiceProviderLoader.CreateMenuStructure();

                    // Load the assemblies defining the Ribbon with plugins context menus & tool strips
                    HDServiceProviderLoader.LoadRibbonWithPlugins();
                }

                // Configure's path returns null without touching PluginManager.
                return loadPlugins ? PluginManager.LoadPlugins() : null;
            }
        }

        /// <summary>
        /// Opens or creates a named system-wide manual-reset event. If this process is the one that
        /// created it, no other process was holding the event, and launching is refused with an
        /// exception. Otherwise the event is signalled so the process holding it can see the
        /// launch. In both cases the local handle is released by the using block.
        /// </summary>
        private static void ValidateCloudClientLaunchedViaElraLiaSuite()
        {
            // Stays null if building the access rule fails; the event is then created with default
            // security instead of aborting startup.
            System.Security.AccessControl.EventWaitHandleSecurity eventWaitHandleSecurity = null;
            try
            {
                // The world SID grants every user full control, so processes running under
                // different accounts can open and signal the same event.
                SecurityIdentifier securityIdentifier = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                eventWaitHandleSecurity = new System.Security.AccessControl.EventWaitHandleSecurity();
                eventWaitHandleSecurity.SetAccessRule(new System.Security.AccessControl.EventWaitHandleAccessRule(
                    securityIdentifier, System.Security.AccessControl.EventWaitHandleRights.FullControl,
                    System.Security.AccessControl.AccessControlType.Allow));
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
                eventWaitHandleSecurity = null;
            }

            // The name is shared with the launching process; both sides must use the same token
            // for the handle to be found.
            string strSharedMailSlotName = Tokens.InterprocessSynchronization.LauncherEventWaitHandleName;
            bool createdNew;
            using (System.Threading.EventWaitHandle waitHandle = new System.Threading.EventWaitHandle(false,
                System.Threading.EventResetMode.ManualReset, strSharedMailSlotName, out createdNew, eventWaitHandleSecurity))
            {
                // createdNew being true means the event did not exist before this call. The
                // exception leaves the using block, and the handle this process created is
                // disposed.
                if (createdNew)
                {
                    throw new Exception(CoreContent.ErrorLaunchViaElraLiaSuite);
                }
                else
                {
                    // Because the event is manual-reset, it stays signalled until some holder
                    // resets it.
                    waitHandle.Set();
                }
            }
        }

        /// <summary>
        /// Second phase of startup. It requires a completed Configure, a non-null form, and a call
        /// on the thread that created that form. If the bid master database cannot be loaded, it
        /// returns without error and leaves IsInitialized false and the table name lists unset.
        /// </summary>
        public static void Initialize(System.Windows.Forms.Form mainDialog)
        {
            if (mIsConfigured == false)
            {
                throw new InvalidOperationException("ApplicationInitializer.Configure() must be called before this method.");
            }

            if (mainDialog == null)
            {
                throw new InvalidOperationException("mainDialog cannot be null.");
            }

            // InvokeRequired is true when the calling thread is not the one that owns the form's
            // handle; all the UI set-up below must run on that owning thread.
            if (mainDialog.InvokeRequired == true)
            {
                throw new InvalidOperationException("ApplicationInitializer.Initialize() must be called from the thread which created mainDialog.");
            }

            //This constructor caches the ProgressBar form right now
            ProgressBarForm progress = new ProgressBarForm();
            // Only the constructor's side effect is needed; the instance itself is disposed right
            // away and not kept.
            progress.Dispose();

            //Set the Error for column names
            DataAccessManager.InvalidColumnValueError = UIContent.InvalidColumnValue;

            //Set the display text for the variation factor values in the Decimal Precision Controller
            DecimalPrecisionController.VariationText = Variation.VariationText;

            // These UI and cost controllers are set up before the factories and before any
            // database is loaded.
            MsProjectUIController.Initialize();
            CashFlowController.Initialize();

            ColumnCaptionManager.Init();

            CostCategoryManager.Initialize();
            CurrencyUtils.Initialize();
            // Factories must exist before BusinessObjectManager and BidMaster initialize, and
            // before the loop below lists them through GetAllFactories.
            InitializeFactories();
            
            // Intialize the expirare dates before workspace creation will occur
            BusinessObjectManager.Instance.Initialize();

            // Creates or connects to the bid master database; failure is reported through IsLoaded
            // rather than by an exception.
            BidMaster.Initialize();
            // On failure the method returns before IsInitialized is set, so callers can test that
            // property to learn the outcome.
            if (BidMaster.Instance.IsLoaded == false)
            {
                // We couldn't create or connect to the database.  A dialog box was already shown.
                return;
            }

            // Holds every non bid master table that is active for the library job. The second list
            // holds timesheet tables together with their two prefixed companion tables.
            ArrayList dbTables = new ArrayList();
            ArrayList dbTablesTimesheet = new ArrayList();
            // The library job is fetched by name once and passed to every factory's IsActive
            // check.
            Job HDLibraryJob = JobFactory.GetFactory().GetJob("HDLibrary");

            // Factories whose table prefix matches the bid master prefix are skipped for both
            // lists.
            foreach (BusinessObjectFactory factory in BusinessObjectManager.Instance.GetAllFactories())
            {
                //all non-bidmaster tables
                if (factory.TablePrefix != DataAccessManager.BidMasterTablePrefix)
                {
                    // The active check governs only the general list; timesheet factories are
                    // added to the timesheet list even when inactive for the library job.
                    if (factory.IsActive(HDLibraryJob))
                        dbTables.Add(factory.TableName);

                    // A factory that is a timesheet factory or a timesheet child factory
                    // contributes three names.
                    if (factory is ITimesheetFactory || factory is ITimesheetChildFactory)
                    {
                        dbTablesTimesheet.Add(factory.TableName);
                        // For a table named Abc, the list gets "Abc", "_TW_D_Abc" and "_TW_I_Abc",
                        // in that order.
                        dbTablesTimesheet.Add(string.Format("_TW_D_{0}", factory.TableName));
                        dbTablesTimesheet.Add(string.Format("_TW_I_{0}", factory.TableName));
                    }
                }
            }

            // This table is used by many single user not to be included above because of the length of its table
            // name, but TracWorks uses it to sync timesheets.
            dbTablesTimesheet.Add("MaxTimesheetNumber");

            // ToArray with typeof(string) returns a string array that the cast exposes as
            // string[]. Empty lists give empty arrays, not null.
            DatabaseServer.TableNames = (string[]) dbTables.ToArray(typeof(string));
            DatabaseServer.TimesheetRelatedTableNames = (string[]) dbTablesTimesheet.ToArray(typeof(string));

            // The menu structure is rebuilt only when Configure loaded plugins.
            if (mArePluginsLoaded == true)
            {
                // We need to call this now not knowing if any new plugins have been loaded since the
                // last time a database was loaded.
                HDServiceProviderLoader.CreateMenuStructure();
            }

            // Reached only after the database loaded and both table lists were published.
            IsInitialized = true;
        }

        /// <summary>
        /// Starts each business object factory in a fixed sequence; several calls must come before
        /// others, as the inline notes explain. The cost item factory follows the payroll code,
        /// quote group tag, fuel cost, resource, employment cost and employment factories.
        /// Deleted-object tracking is initialized first, and the parametric assembly factories are
        /// initialized last.
        /// </summary>
        private static void InitializeFactories()
        {
            DeletedObjectFactory.Initialize();

            // Initialize all system factories
            SecondaryUnitFactory.Initialize();
            JobFactory.Initialize();
            JobNotesFactory.Initialize();
            JobStatusFactory.Initialize();
            BareDescriptionFactory.Initialize();
            RevenueTimingFactory.Initialize();
            ExcelLinkFactory.Initialize();
            PublishedJobFactory.Initialize();
            PublishedCostItemFactory.Initialize();
            PublishedCurrencyFactory.Initialize();
            TrenchCalcFactory.Initialize();
            AlternateFactory.Initialize();
            QuantityDriverFactory.Initialize();
            CostCurveFactory.Initialize();
            CostCurvePointFactory.Initialize();
            CostDriverFactory.Initialize();
            CostSourceFactory.Initialize();
            CostSegmentFactory.Initialize();
            MeasurementTypeFactory.Initialize();
            MeasurementSystemFactory.Initialize();
            ScheduleLoginFactory.Initialize();
            UserFactory.Initialize();
            UserTagFactory.Initialize();
            UnitOfMeasureFactory.Initialize();
            CurrencyFactory.Initialize();
            EmployeeRoleFactory.Initialize();
            ActualResourceFactory.Initialize();
            PublishedJobActualResourceAssignmentFactory.Initialize();
            GroupFactory.Initialize();
            GroupMemberFactory.Initialize();
            QuantityRollUpFactory.Initialize();
            AccountFactory.Initialize();
            WbsFactory.Initialize();
            WbsDetailFactory.Initialize();
            WbsDetailAssignmentFactory.Initialize();
            PriceCategoryFactory.Initialize();
            PriceCategoryAssignmentFactory.Initialize();

            //These two factories need to be initialized before CostItemFactory for whatever reason
            PayrollCodeFactory.Initialize();
            QuoteGroupTagFactory.Initialize();
            QuoteGroupScopeItemFactory.Initialize();
            ContactFactory.Initialize();
            LaborBurdenClassFactory.Initialize();

            // Moved before Resource factory because of Workers Comp issue
            FuelCostFactory.Initialize();

            CompetitorFactory.Initialize();
            ResourceFactory.Initialize();
            ResourceCostFactory.Initialize();
            ResourceAssemblyFactory.Initialize();
            ResourceAssemblyMemberFactory.Initialize();

            GeographicAreaFactory.Initialize();
            WeatherTagFactory.Initialize();
            OrganizationalCategoryFactory.Initialize();
            ResourceFileFactory.Initialize();
            WageZoneFactory.Initialize();
            ResourceFilterFactory.Initialize();
            
            //This has to before the cost item factory because the employment factory
            //needs an entry of 0 in it to create new employment items.
            EmploymentCostFactory.Initialize();
            // Comes right after EmploymentCostFactory, whose entries it needs, and before
            // CostItemFactory.
            EmploymentFactory.Initialize();

            CostItemAdjustmentFactory.Initialize();
            DependentCostItemFilterFactory.Initialize();

            // Every factory that the notes above require to precede the cost item factory has
            // already been initialized at this point.
            CostItemFactory.Initialize();
            RateMasterFactory.Initialize();
            RateRangeFactory.Initialize();
            PayItemFactory.Initialize();
            PayItemCandidateFactory.Initialize();
            CompetitorPayItemFactory.Initialize();
            PaymentMethodFactory.Initialize();
            CostItemPlugFactory.Initialize();
            DependentAssignmentFactory.Initialize();
            AllocationAssignmentFactory.Initialize();
            CostItemNotesFactory.Initialize();
            CostItemAddOnFactory.Initialize();
            AddOnCostFactory.Initialize();

            PBSItemFactory.Initialize();

            TaxAddOnFactory.Initialize();
            ProposalSettingFactory.Initialize();
            InputControlFactory.Initialize();
            TimesheetStatusFactory.Initialize();
            TimesheetAddOnFactory.Initialize();

            PaymentStatusFactory.Initialize();
            PaymentStatusDetailFactory.Initialize();

            PaymentApprovalDetailFactory.Initialize();
            PaymentApprovalFactory.Initialize();

            // Alternate Factories
            AlternateOverridePayItemFactory.Initialize();
            AlternateOverrideCostItemFactory.Initialize();

            AlternateScenarioFactory.Initialize();
            AlternateScenarioPayItemFactory.Initialize();
            AlternateScenarioAssignmentFactory.Initialize();

            ScheduleRelationFactory.Initialize();
            ScheduleRelationComponentFactory.Initialize();

            //These two factories are used by the BenchmarkFactory
            CostItemServices.BenchmarkServices.CostItemBenchmarkFactory.Initialize();
            CostItemServices.BenchmarkServices.CostItemDataPointFactory.Initialize();
            CostItemServices.BenchmarkServices.CostItemDataPointAssignmentFactory.Initialize();

            AttachedFileFactory.Initialize();
            AttachmentFactory.Initialize();

            // Quote/RFQ
            QuoteFactory.Initialize();
            QuoteItemPackageFactory.Initialize();
            QuoteResourceItemFactory.Initialize();
            QuoteCostItemFactory.Initialize();
            QuoteNoteFactory.Initialize();
            QuoteScopeItemFactory.Initialize();
            QuoteIgnoreReasonFactory.Initialize();
            
            RFQFactory.Initialize();
            RFQResourceFactory.Initialize();
            RFQCostItemFactory.Initialize();
            RFQNoteFactory.Initialize();
            RFQSellerFactory.Initialize();
            RFQAttachmentFactory.Initialize();

            CommitmentFactory.Initialize();
            CommitmentDetailFactory.Initialize();

            AddCutLogFactory.Initialize();
            AddCutLogCostFactory.Initialize();
            AutoPriceCustomPreferencesFactory.Initialize();

            HaulCalculatorFactory.Initialize();
            ShiftRateCalculatorFactory.Initialize();
            ForecastMethodFactory.Initialize();

            ProgressItemFactory.Initialize();
            ProgressItemDetailFactory.Initialize();
            ProgressItemDetailExpenseFactory.Initialize();

            ForecastHistoryItemFactory.Initialize();

            ProgressItemPlugForecastFactory.Initialize();

            TimesheetItemCurrencyFactory.Initialize();
            TimesheetFactory.Initialize();
            TimesheetDetailFactory.Initialize();
            TimesheetExpenseFactory.Initialize();
            TimesheetExpenseDetailFactory.Initialize();
            EmployeeTimeFactory.Initialize();
            CostItemProgressFactory.Initialize();

            // These factories start after all the cost, quote, timesheet and progress factories
            // above.
            FactoryFactory.Initialize();
            FieldFactory.Initialize();
            UserAccountFactory.Initialize();
            RoleFactory.Initialize();
            UserAccountRoleAssignmentFactory.Initialize();
            AccessibleObjectFactory.Initialize();
            RoleAccessibleObjectAssignmentFactory.Initialize();
            WorkersCompOverrideFactory.Initialize();
            WorkersCompValueFactory.Initialize();
            DefaultQuotedPriceTypeFactory.Initialize();
            DefaultSellerSettingFactory.Initialize();
            AccountUtilizationFactory.Initialize();
            AccountCostItemUtilizationFactory.Initialize();
            AccountEmploymentUtilizationFactory.Initialize();

            CostItemServices.BenchmarkServices.AccountBenchmarkFactory.Initialize();
            CostItemServices.BenchmarkServices.AccountDataPointFactory.Initialize();
            CostItemServices.BenchmarkServices.AccountDataPointAssignmentFactory.Initialize();
            // The budget factories are initialized item factories first, then the change factory
            // and its detail factories.
            PayItemServices.Budget.CostItemBudgetItemFactory.Initialize();
            PayItemServices.Budget.AccountBudgetItemFactory.Initialize();
            PayItemServices.Budget.PayItemBudgetItemFactory.Initialize();
            PayItemServices.Budget.BudgetItemFactory.Initialize();
            PayItemServices.Budget.ChangeFactory.Initialize();
            PayItemServices.Budget.BudgetChangeDetailFactory.Initialize();
            PayItemServices.Budget.ContractChangeDetailFactory.Initialize();
            PayItemServices.Budget.CompositeChangeDetailFactory.Initialize();
            JobSettingFactory.Initialize();

            // The parametric assembly factories are initialized last, parent assembly before its
            // inputs, calculations, tables and sub-assemblies.
            CostItemServices.Parametric.CostItemAssemblyFactory.Initialize();
            CostItemServices.Parametric.CostItemAssemblyInputFactory.Initialize();
            CostItemServices.Parametric.CostItemAssemblyCalculationFactory.Initialize();
            CostItemServices.Parametric.CostItemAssemblyCalculationLinkFactory.Initialize();
            CostItemServices.Parametric.CostItemAssemblyTableFactory.Initialize();
            CostItemServices.Parametric.CostItemAssemblyTableRowFactory.Initialize();
            CostItemServices.Parametric.CostItemAssemblyTableColumnFactory.Initialize();
            CostItemServices.Parametric.CostItemAssemblyTableCellFactory.Initialize();
            CostItemServices.Parametric.CostItemAssemblyEmploymentFactory.Initialize();
            CostItemServices.Parametric.CostItemAssemblyEmploymentInputFactory.Initialize();
            CostItemServices.Parametric.CostItemAssemblyEmploymentCalculationFactory.Initialize();
            CostItemServices.Parametric.CostItemSubAssemblyFactory.Initialize();
            CostItemServices.Parametric.CostItemSubAssemblyRelationshipFactory.Initialize();
        }

        /// <summary>
        /// True only after Initialize has fully succeeded; it can only be set from inside this
        /// class.
        /// </summary>
        public static bool IsInitialized
        {
            get;
            private set;
        }

        /// <summary>
        /// Subscribed during configuration so that each thread reported by ThreadHelper gets the
        /// same culture as the startup thread. Threads created without ThreadHelper are not
        /// covered.
        /// </summary>
        private static void HandleThreadCreated(object sender, System.Threading.Thread thread)
        {
            // Assign the new thread the proper culture
            ThreadCultureHelper.AssignCulture(thread);
        }

        /// <summary>
        /// This is a safety net.  Assume that the customer will not see the error (if possible).
        /// </summary>
        private static void HandleUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // In the worst case, assume we will not have UI and just write to a log
            try
            {
                // Each log call sits in its own try block, so a failure in one does not skip the
                // ones after it or the attempt to show UI.
                LogManager.Log(Level.SystemError, UIContent.ErrorUnhandledException);
            }
            catch
            {
            }

            try
            {
                // IsTerminating tells whether the runtime will end the process after this handler
                // returns.
                LogManager.Log(Level.SystemError, "Terminating={0}", e.IsTerminating);
            }
            catch
            {
            }

            try
            {
                // The name of the current thread may be null if it was never named; formatting
                // still produces a line.
                LogManager.Log(Level.SystemError, "Current Thread={0}",
                    System.Threading.Thread.CurrentThread.Name);
            }
            catch
            {
            }

            try
            {
                // ExceptionObject is of type object and may not be an Exception; it is logged
                // through the format string as is.
                LogManager.Log(Level.SystemError, "Thread Exception={0}", e.ExceptionObject);
            }
            catch
            {
            }

            try
            {
                // Shows the error UI only when user interaction is allowed; otherwise the log
                // entries above are the only record.
                if (JobServices.UIHelper.IsUserInteractionAllowed)
                {
                    ErrorHandler.Instance.ShowError(UIContent.ErrorUnhandledException, e.ExceptionObject.ToString());
                }
            }
            catch
            {
                // We were unable to show nice UI, show a simple message box
                try
                {
                    // Fallback used when the error handler throws. It checks the interaction flag
                    // again before showing a plain message box, and any failure here is ignored.
                    if (JobServices.UIHelper.IsUserInteractionAllowed)
                    {
                        System.Windows.Forms.MessageBox.Show(string.Format(
                            UIContent.ErrorUnhandledException + "\n{0}", e.ExceptionObject.ToString()));
                    }
                }
                catch
                {
                    // Cannot do anything else...
                }
            }
        }
    }
}
