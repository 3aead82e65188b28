/*
 * Holds the process-wide application settings in one instance that Initialize builds and Instance
 * returns. Each machine-level setting is taken first from a parsed command-line argument, then
 * from the first row of its table in an XML file in the install folder (loaded against an XSD
 * schema), then from a coded default. SetValue rewrites the whole XML file after every real
 * change. Per-user preferences go elsewhere: a ClientConfig obtained from an
 * IClientConfigProvider, and a UserConfig file under AppResources. Values pushed by
 * SetServerSettings take precedence over the local fields, and a few flags and thresholds are read
 * from the registry on demand. SetCommandLineOptions or ForceNetworkMode must run before
 * Initialize, and Instance throws until Initialize has run.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using TalvoNix.CommonStrings;
using Microsoft.Win32;
using Tokens = TalvoNix.CommonStrings.Tokens;

#endregion

namespace TalvoNix.UtilityServices.Configuration
{
    /// <summary>
    /// Normally only one instance is used: the private constructor is reached through Initialize,
    /// which stores the result for Instance. ComVisible exposes the type to COM clients. Properties
    /// mix XML-persisted fields, provider-backed client settings and server overrides, so check
    /// which store a property uses before changing its setter.
    /// </summary>
    [System.Runtime.InteropServices.ComVisibleAttribute(true)]
    public class AppConfiguration
    {
        /// <summary>
        /// Persisted by name. CurrentDeploymentMode and CreateDefaultConfig store Enum.GetName, and
        /// DeploymentModeString parses the name back case-sensitively. Renaming a member therefore
        /// leaves the mode unchanged when an existing file is loaded. Standalone is the only value
        /// for which IsNetworkDeployment is false.
        /// </summary>
        public enum DeploymentMode
        {
            Standalone = 0,
            LocalAreaNetwork = 1,
            Internet = 2
        }

        /// <summary>
        /// sets deployment mode, how mode is set depends on command line args passed to application
        ///   DeploymentMode=Standalone or DeploymentMode=LocalAreaNetwork or DeploymentMode=Interenet
        ///  if not set DeploymentMode will be in config file or in registry entries
        /// </summary>
        private DeploymentMode mCurrentDeploymentMode = DeploymentMode.LocalAreaNetwork;

        #region Public Methods

        /// <summary>
        /// Signature of LicenseConfigurationChanged. Handlers receive the install path, whether
        /// this process reads licenses, and the license server host and port as strings, exactly as
        /// InitAppConfigurationEx passes them.
        /// </summary>
        public delegate void LicenseConfigurationChangedEventHandler(String installPath,
                                                                     bool isLicenseReader,
                                                                     string licenseServerHost,
                                                                     string licenseServerPort);

        //Set release version
        public static readonly string CurrentVersion = "21.10.0.1";

        public static readonly string DisplayVersion = "21.10.1";

        /// <summary>
        /// The display version followed by the full version in parentheses, built once from the two
        /// fields above when the type is initialized.
        /// </summary>
        public static readonly string DisplayVersionExtended = DisplayVersion + " (" + CurrentVersion + ")";

        /// <summary>
        /// Used by SupportPhoneNumber when neither the server nor the local configuration supplies
        /// a custom number.
        /// </summary>
        private static readonly string DefaultSupportPhoneNumber = "+1-555-555-0100";

        /// <summary>
        /// Appended directly to InstallPath, which ends in a backslash, to form
        /// ConfigurationFilePath.
        /// </summary>
        public const string ConfigurationNetworkFileName = "Configuration.xml";
        /// <summary>
        /// Read before the XML in the constructor. Save reads it alone to build an empty typed
        /// DataSet.
        /// </summary>
        public const string ConfigurationSchemaFileName = "ConfigurationSchema.xsd";

        public const string DefaultCurrency = "U.S. Dollars";
        public const string DatabaseOwnerName = "dbo";

        /// <summary>
        /// Folder under InstallPath that AppResourcesPath combines; UserConfig.xml is loaded from
        /// and saved to it.
        /// </summary>
        public const string AppResourcesFolderName = "AppResources";

        /// <summary>
        /// File name of the per-user window and language settings, combined with AppResourcesPath
        /// by UserConfig and SaveAll.
        /// </summary>
        public const string UserConfigFileName = "UserConfig.xml";

        public const int NetworkTimeoutShort = 5;
        public const int NetworkTimeoutLong = 30;
        public const int SleepBetweenReconnects = 1;

        /// <summary>
        /// Depth passed to FolderPermissionValidator when the constructor checks full control of
        /// the install folder.
        /// </summary>
        public const int DirectoryDepthForPermissionCheck = 1;

        /// <summary>
        /// Command-line key matched exactly, as in DeploymentMode=Standalone. GetSetting in the
        /// constructor parses its value ignoring case.
        /// </summary>
        public static String CmdLineArgDeploymentMode = "DeploymentMode";
        /// <summary>
        /// Command-line key for the install folder. A value naming a directory that does not exist
        /// is ignored in favour of the executing assembly's folder.
        /// </summary>
        public static String CmdLineArgInstallPath = "InstallPath";

        /// <summary>
        /// Subfolder of InstallPath used when the XML gives no LocalDatabasesPath or
        /// DatabaseServerDatabasesPath.
        /// </summary>
        private const String DefaultJobsFolderName = "Jobs";

        #endregion Public Methods

        #region Public Events

        /// <summary>
        /// Turns name=value strings into a dictionary by splitting on '='. A bare name maps to an
        /// empty string, and an argument containing more than one '=' is dropped. Examples:
        /// InstallPath=C:\App gives InstallPath to C:\App, Verbose gives Verbose to empty, and
        /// a=b=c splits into three parts and is skipped. Keys are compared case-sensitively, and a
        /// name given twice makes ToDictionary throw ArgumentException.
        /// </summary>
        public static IDictionary<string, string> ParseCommandLineArgs(IEnumerable<string> args)
        {
            // A null sequence yields an empty dictionary, never null, so
            // SetCommandLineOptions(null) still marks the process as launched with options.
            if (args == null)
            {
                return new Dictionary<string, string>();
            }

            return (from s in args
                    select s.Split('=')
                        into a
                        where a.Length == 1 || a.Length == 2
                        select a.Length == 1 ? new { Arg = a[0], Value = string.Empty } : new { Arg = a[0], Value = a[1] })
                        .ToDictionary(x => x.Arg, x => x.Value);
        }

        public static void ForceNetworkMode(IEnumerable<string> args)
        {
            // Copied into a list so the default argument can be appended without changing the
            // caller's sequence.
            var argsList = args == null ? new List<string>() : new List<string>(args);
            
            // Adds the mode only when the caller did not choose one, so an explicit
            // DeploymentMode=Standalone is kept.
            if (!ParseCommandLineArgs(argsList).ContainsKey(CmdLineArgDeploymentMode))
            {
                // Formats the enum by name, producing DeploymentMode=LocalAreaNetwork, which the
                // constructor later parses back.
                argsList.Add(string.Format("{0}={1}", CmdLineArgDeploymentMode, DeploymentMode.LocalAreaNetwork));
            }

            SetCommandLineOptions(argsList);
        }

        /// <summary>
        /// Must run before Initialize. The constructor, InstallPath and every GetSetting call read
        /// mCommandLineArgs, so arguments set afterwards do not reach settings that were already
        /// read.
        /// </summary>
        public static void SetCommandLineOptions(IEnumerable<string> args)
        {
            mCommandLineArgs = ParseCommandLineArgs(args);
        }

        /// <summary>
        /// True after any call to SetCommandLineOptions or ForceNetworkMode, even with no
        /// arguments, because ParseCommandLineArgs never returns null.
        /// </summary>
        public static bool IsLaunchedWithCommandLineOptions
        {
            get { return mCommandLineArgs != null; }
        }

        /// <summary>
        /// Initialize AppConfiguration class by setting installation path and reading XML file.
        /// </summary>
        public static void Initialize(LicenseUsage licenseUsage, bool isWatchingRegistryLogOptions, string logFileName, out bool isNewVersion)
        {
            // Overload for callers without their own client config provider; the overload below
            // does all the work.
            Initialize(new DummyClientConfigProvider(), licenseUsage, isWatchingRegistryLogOptions, logFileName, out isNewVersion);
        }

        /// <summary>
        /// Order matters here. The static flags are set first. The encryption init values must
        /// exist before the constructor runs, the LogManager starts after construction, and the
        /// license event is raised only once the license host and port have been read. isNewVersion
        /// is true only when the XML file is in use and its stored Version differs from
        /// CurrentVersion.
        /// </summary>
        public static void Initialize(IClientConfigProvider configProvider, LicenseUsage licenseUsage, bool isWatchingRegistryLogOptions, string logFileName, out bool isNewVersion)
        {
            // Any usage other than None makes this process a license reader; only Server also
            // makes it a license server.
            mIsLicenseReader = (licenseUsage != LicenseUsage.None);
            mIsLicenseServer = (licenseUsage == LicenseUsage.Server);
            mIsWatchingRegistryLogOptions = isWatchingRegistryLogOptions;
            mLogFileName = logFileName;

            // global init values used by encryption functions
            ConfigUtilsEx.Init = new ulong[] { 156, 9, 30201516, 65535, 4365, 498, 4294967295, 60709584, 389164 };

            // Created after ConfigUtilsEx.Init is assigned because the constructor calls
            // SetDatabasePassword, which reads Init[1] and Init[2] to build its arguments.
            // Assigning mInstance here is also what lets the ClientConfig property work from now
            // on.
            mInstance = new AppConfiguration(configProvider);

            // The LogManager is used by AppConfiguration to log version
            LogManager.Initialize();

            // Errors from the version fix-up are logged and swallowed, so a failed fix-up does not
            // stop startup.
            try
            {
                if (mInstance.mUseXmlFile)
                {
                    BidBuildVersion.FixVersions(mInstance);
                }
            }
            catch (Exception exc)
            {
                LogManager.Log(exc);
            }

            // Raises LicenseConfigurationChanged with the values the constructor read. Handlers
            // attached before Initialize receive this first notification.
            InitAppConfigurationEx(mInstance.InstallPath, mIsLicenseReader, mInstance.LicenseServerHost, mInstance.LicenseServerPort);

            // Compared before the overwrite below. For example, a file saved with an empty Version
            // gives true; when the XML file is not in use the result is always false.
            isNewVersion = mInstance.mUseXmlFile && mInstance.Version != CurrentVersion;
            // Goes through SetValue, so when the stored version differs the XML file is rewritten
            // with the current version.
            mInstance.Version = CurrentVersion;
        }

        #endregion Public Events

        #region public static

        #region Static Properties

        /// <summary>
        /// Throws ApplicationException until Initialize has assigned the instance; use
        /// IsInitialized to test without an exception.
        /// </summary>
        public static AppConfiguration Instance
        {
            get
            {
                if (mInstance == null)
                {
                    throw new ApplicationException(
                        "AppConfiguration.Initialize() must be called before AppConfiguration.Instance can be used.");
                }
                return mInstance;
            }
        }

        public static bool IsInitialized
        {
            get { return mInstance != null; }
        }

        #endregion

        #endregion public static

        /// <summary>
        /// Set only from an EnvironmentName command-line argument, after trimming; stays null
        /// otherwise.
        /// </summary>
        public string EnvironmentName { get; private set; }

        #region Properties

        /// <summary>
        /// Reflects the LicenseUsage passed to Initialize; before Initialize it is true because of
        /// the field initializer.
        /// </summary>
        public static bool IsLicenseReader
        {
            get { return mIsLicenseReader; }
        }

        public static bool IsWatchingRegistryLogOptions
        {
            get { return mIsWatchingRegistryLogOptions; }
        }

        /// <summary>
        /// The log file name given to Initialize; before that call it is the value from the field
        /// initializer.
        /// </summary>
        public static string LogFileName
        {
            get { return mLogFileName; }
        }

        // Multi-Currency
        public string GetDisplayCurrencyName(string jobCode)
        {
            string currencyName;
            // Null or empty job codes, unknown codes, and codes stored with a null or empty name
            // all return null, so callers see a single 'no name' value.
            if (!string.IsNullOrEmpty(jobCode) && mDisplayCurrencyNamesByJobCode.TryGetValue(jobCode, out currencyName) && currencyName != string.Empty)
            {
                return currencyName;
            }

            return null;
        }

        /// <summary>
        /// Empty values are normalized to null before comparing, so setting empty over a stored
        /// null is not a change. The entry is kept with a null value rather than removed. The
        /// change is only raised as CurrentDisplayCurrencyChanged; nothing here writes to the XML
        /// file or the client config provider.
        /// </summary>
        public void SetDisplayCurrencyName(string jobCode, string value)
        {
            if (!string.IsNullOrEmpty(jobCode))
            {
                if (value == string.Empty)
                {
                    value = null;
                }

                string currencyName;
                // A missing key or a different stored value counts as a change; setting the same
                // value again raises no event.
                if (!mDisplayCurrencyNamesByJobCode.TryGetValue(jobCode, out currencyName) || currencyName != value)
                {
                    mDisplayCurrencyNamesByJobCode[jobCode] = value;

                    if (CurrentDisplayCurrencyChanged != null)
                    {
                        CurrentDisplayCurrencyChanged(this, new CurrentDisplayCurrencyChangedEventArgs(jobCode, value));
                    }
                }
            }
        }

        /// <summary>
        /// Returns the live sorted dictionary, so edits made through it bypass
        /// SetDisplayCurrencyName and raise no event.
        /// </summary>
        public IDictionary<string, string> DisplayCurrencyNamesByJobCode
        {
            get
            {
                return mDisplayCurrencyNamesByJobCode;
            }
        }

        /**
         Database Connections
         */

        // Database server instance name
        public string DBInstanceName
        {
            get { return mDBInstanceName; }
            // SetValue saves the XML file on each real change. The constructor upper-cases the
            // value it reads from the file, but this setter stores the value as given.
            set { SetValue(ref mDBInstanceName, value); }
        }

        // Database server service name
        public string DBServiceName
        {
            get { return mDBServiceName; }
            set { SetValue(ref mDBServiceName, value); }
        }

        // Host, obviously necessary for making a database connection
        public string DBHost
        {
            get { return GetDBHost(IsStandaloneDeployment); }
            // A literal localhost is replaced with Tokens.Database.DefaultHostNameEstimate before
            // storing. BidServerHost and LicenseServerHost map in the opposite direction.
            set { SetValue(ref mDBHost, value == "localhost" ? Tokens.Database.DefaultHostNameEstimate : value); }
        }

        // backward compatibility with existing code!!!
        public string GetDBHost(bool isStandalone)
        {
            // Returns the field set by the DBHost setter, the constructor or CreateDefaultConfig.
            return mDBHost;
        }

        // Handy for Database object to use
        public string DatabaseServer
        {
            get
            {
                // Without an instance name the plain host is the server. Otherwise the instance is
                // upper-cased and appended after a backslash, so host srv1 with instance
                // sqlexpress gives srv1\SQLEXPRESS.
                if (string.IsNullOrEmpty(mDBInstanceName))
                {
                    return DBHost;
                }

                return DBHost + @"\" + DBInstanceName.ToUpper();
            }
        }

        // Database user account (not Windows account)
        public string DatabaseUser
        {
            get { return mDatabaseUser; }
            set { SetValue(ref mDatabaseUser, value); }
        }

        // Database login user account
        public string DatabasePassword
        {
            get
            {
                // Decrypted on first read and cached in mDatabasePasswordInternal.
                // SetDatabasePassword clears the cache when the stored value changes, so the next
                // read decrypts again.
                if (mDatabasePasswordInternal == null)
                {
                    // The key, passphrase, count and GUID arguments are built from
                    // ConfigUtilsEx.Init, so Initialize must have run. SetDatabasePassword and
                    // Save build identical arguments, and all three must be changed together
                    // because the getter decrypts with the same values.
                    mDatabasePasswordInternal =
                        ConfigUtilsEx.Decrypt(mDatabasePassword,
                               new Guid(string.Format("00000{0}00-0000-0000-0000-000000{1}00000",
                                                       ConfigUtilsEx.Init[1], ConfigUtilsEx.Init[1] - 3)).ToByteArray(),
                                                       string.Format("ENCRYPTION_PASSPHRASE_PLACEHOLDER_{0}", ConfigUtilsEx.Init[2]),
                                                       7,
                                                       new Guid(string.Format("00000000-000{0}-0000-{0}000-000000000000",
                                                                              ConfigUtilsEx.Init[1])));
                    if (mDatabasePasswordInternal == null)
                    {
                        // A null decryption result is cached as empty, so callers never get null
                        // and decryption is not retried on every read.
                        mDatabasePasswordInternal = string.Empty;
                    }
                }
                return mDatabasePasswordInternal;
            }
            // Unlike the other setters, this one calls Save itself, because SetDatabasePassword
            // only updates the fields.
            set { if (SetDatabasePassword(value)) Save(); }
        }

        /// <summary>
        /// Encrypts the given text and stores it only when the result differs from the stored
        /// value, returning whether it changed. It does not save, which lets the constructor and
        /// CreateDefaultConfig set the password without writing the file.
        /// </summary>
        private bool SetDatabasePassword(string password)
        {
            password = ConfigUtilsEx.Encrypt(password,
                               new Guid(string.Format("00000{0}00-0000-0000-0000-000000{1}00000",
                                                       ConfigUtilsEx.Init[1], ConfigUtilsEx.Init[1] - 3)).ToByteArray(),
                                                       string.Format("ENCRYPTION_PASSPHRASE_PLACEHOLDER_{0}", ConfigUtilsEx.Init[2]),
                                                       7,
                                                       new Guid(string.Format("00000000-000{0}-0000-{0}000-000000000000",
                                                                              ConfigUtilsEx.Init[1])));
            // Compares the encrypted form. A change also clears the cached plaintext so that the
            // getter decrypts the new value.
            if (mDatabasePassword != password)
            {
                mDatabasePassword = password;
                mDatabasePasswordInternal = null;
                return true;
            }

            return false;
        }

        public string Version
        {
            get { return mVersion; }
            // Initialize writes CurrentVersion here after the new-version check; SetValue saves
            // the file when the value changes.
            set { SetValue(ref mVersion, value); }
        }

        public string WorkstationName
        {
            // Constant text rather than the machine name.
            get { return "(local)"; }
        }

        // NOTE: InstallPath ends with a '\' (fully qualifed dir name)
        public string InstallPath
        {
            get
            {
                // Resolved once and cached. If the resolved folder does not exist, nothing is
                // cached and the getter returns the field unchanged, so the lookup is retried on
                // the next call.
                if (string.IsNullOrWhiteSpace(mInstallPath))
                {
                    string installPath;

                    //if install path was defined on command line, try to use it if it is valid:

                    if (mCommandLineArgs == null || !mCommandLineArgs.TryGetValue(CmdLineArgInstallPath, out installPath) || 
                        string.IsNullOrWhiteSpace(installPath) || !Directory.Exists(installPath))
                    {
                        // When the command-line value is missing, blank or not an existing
                        // directory, the folder of the executing assembly is used instead.
                        installPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    }

                    if (!string.IsNullOrWhiteSpace(installPath))
                    {
                        // make sure full path specified
                        if (!Path.IsPathRooted(installPath))
                        {
                            // A relative path is resolved against the current working directory;
                            // for example, InstallPath=bin with working directory C:\Work gives
                            // C:\Work\bin.
                            installPath = Path.GetFullPath(installPath);
                        }

                        // end path with a backslash
                        if (!installPath.EndsWith("\\"))
                        {
                            // Callers build file paths by plain concatenation, as
                            // ConfigurationFilePath does, so the trailing backslash is required.
                            installPath = installPath + "\\";
                        }
                    }

                    //only save a valid install path:
                    if (Directory.Exists(installPath))
                    {
                        // Checked again after normalization; a path that does not exist is never
                        // cached.
                        mInstallPath = installPath;
                    }
                }

                return mInstallPath;
            }
        }

        // NOTE: AppResourcesPath ends with a '\' (fully qualifed dir name)
        public string AppResourcesPath
        {
            get
            {
                // Computed once from InstallPath and never recomputed; for example, C:\App\ gives
                // C:\App\AppResources\.
                if (mAppResourcesPath == null)
                {
                    mAppResourcesPath = Path.Combine(InstallPath, AppResourcesFolderName);
                    if (!mAppResourcesPath.EndsWith("\\"))
                    {
                        mAppResourcesPath = mAppResourcesPath + "\\";
                    }
                }

                return mAppResourcesPath;
            }
        }

        /// <summary>
        /// The QA and demo flags are read from the registry on every access and are not cached.
        /// </summary>
        public bool QAControlAllowed
        {
            get { return CheckValueSafely("QAControlAllowed"); }
        }

        public bool IsDemo
        {
            get { return CheckValueSafely("DemoMode"); }
        }

        public bool QAVerbose
        {
            get { return CheckValueSafely("QAVerbose"); }
        }

        /// <summary>
        /// Reads a value under HKLM at Tokens.Registry.SubKeyFramework and returns true only when
        /// its trimmed text converts to the integer 1. Any exception, including one from
        /// non-numeric text such as yes, yields false, and 0 or 2 also give false.
        /// </summary>
        private bool CheckValueSafely(string keyName)
        {
            var result = false;
            try
            {
                // The using block disposes the subkey handle. The null-conditional GetValue covers
                // the case where OpenSubKey returns null.
                using (var subkey = Registry.LocalMachine.OpenSubKey(Tokens.Registry.SubKeyFramework))
                {
                    var value = ConfigUtils.ConvertToString(subkey?.GetValue(keyName)).Trim();
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        result = Convert.ToInt32(value) == 1;
                    }
                }
            }
            catch
            {
                // do nothing, false by default
            }
            return result;
        }

        public DeploymentMode CurrentDeploymentMode
        {
            get { return mCurrentDeploymentMode; }
            // Keeps mDeploymentModeString in step with the enum but, unlike DeploymentModeString,
            // does not call Save, so the change reaches the file only with a later save. It also
            // applies when the mode came from the command line.
            set
            {
                mCurrentDeploymentMode = value;
                mDeploymentModeString = Enum.GetName(typeof (DeploymentMode), value);
            }
        }

        public bool IsStandaloneDeployment
        {
            get { return CurrentDeploymentMode == DeploymentMode.Standalone; }
        }

        /// <summary>
        /// True for both LocalAreaNetwork and Internet, so cloud deployments also count as network
        /// deployments.
        /// </summary>
        public bool IsNetworkDeployment
        {
            get { return CurrentDeploymentMode != DeploymentMode.Standalone; }
        }

        public bool IsCloudDeployment
        {
            get { return CurrentDeploymentMode == DeploymentMode.Internet; }
        }

        /// <summary>
        /// True when the path is a blob storage URL (http or https) rather than a file system path.
        /// </summary>
        public static bool IsAzureBlobStorage(string path)
        {
            Uri uri;
            return Uri.TryCreate(path, UriKind.Absolute, out uri) && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);
        }

        /// <summary>
        /// The BidBuild server address as connection-string parts; "Endpoint" is its URI.
        /// </summary>
        public IDictionary<string, string> BidServerConnectionString
        {
            get { return new Dictionary<string, string> { { "Endpoint", string.Format("tcp://{0}:{1}/", BidServerHost, BidServerPort) } }; }
        }

        public string Language
        {
            // Do not register for changes of language.  We need to know the language earlier than any view or feature of Bid.Build
            get { return UserConfig.Language; }
            // UserConfig is loaded from AppResources on first access. These setters change it in
            // memory only; SaveAll writes it to disk.
            set { UserConfig.Language = value; }
        }

        public bool IsMaximized
        {
            get { return UserConfig.IsMaximized; }
            set { UserConfig.IsMaximized = value; }
        }

        public Rectangle WindowPosition
        {
            get { return UserConfig.WindowPosition; }
            set { UserConfig.WindowPosition = value; }
        }

        /// <summary>
        /// Each client setting below reads the provider-backed ClientConfig and writes through
        /// SetClientConfigValue. That method ignores unchanged values and persists through the
        /// provider unless saving is suspended.
        /// </summary>
        public string LastClientAppVersion
        {
            get { return ClientConfig.LastClientAppVersion; }
            set
            {
                SetClientConfigValue(x => x.LastClientAppVersion, (x, v) => x.LastClientAppVersion = v, value);
            }
        }

        public string TimesheetsDateFormat
        {
            get { return ClientConfig.TimesheetsDateFormat; }
            set
            {
                SetClientConfigValue(x => x.TimesheetsDateFormat, (x, v) => x.TimesheetsDateFormat = v, value);
            }
        }

        public bool LiveScrolling
        {
            get { return ClientConfig.LiveScrolling; }
            set
            {
                SetClientConfigValue(x => x.LiveScrolling, (x, v) => x.LiveScrolling = v, value);
            }
        }

        public bool AlignColumns
        {
            get { return ClientConfig.AlignColumns; }
            set
            {
                SetClientConfigValue(x => x.AlignColumns, (x, v) => x.AlignColumns = v, value);
            }
        }

        public int DetailViewRowCount
        {
            get { return ClientConfig.DetailViewRowCount; }
            set
            {
                SetClientConfigValue(x => x.DetailViewRowCount, (x, v) => x.DetailViewRowCount = v, value);
            }
        }

        public bool EmployedAssembliesCollapsed
        {
            get { return ClientConfig.EmployedAssembliesCollapsed; }
            set
            {
                SetClientConfigValue(x => x.EmployedAssembliesCollapsed, (x, v) => x.EmployedAssembliesCollapsed = v, value);
            }
        }

        public string PathToEos
        {
            get { return ClientConfig.PathToEos; }
            set
            {
                SetClientConfigValue(x => x.PathToEos, (x, v) => x.PathToEos = v, value);
            }
        }

        /// <summary>
        /// For precision and accrued costs, each handler call gets one args object that describes
        /// every flag changed by a single assignment.
        /// </summary>
        public event EventHandler<DecimalPrecisionUpdatedEventArgs> DecimalPrecisionUpdated;
        public event EventHandler<UnitOfMeasureViewModeUpdatedEventArgs> UnitOfMeasureViewModeUpdated;
        public event EventHandler<AccruedCostsModeUpdatedEventArgs> AccruedCostsModeUpdated;
        /// <summary>
        /// Raised by SetDisplayCurrencyName with the job code and the normalized name, which is
        /// null when the name is cleared.
        /// </summary>
        public event EventHandler<CurrentDisplayCurrencyChangedEventArgs> CurrentDisplayCurrencyChanged;

        /// <summary>
        /// The getter returns a new DecimalPrecisionValues each time, so changing the returned
        /// object has no effect until it is assigned back.
        /// </summary>
        public DecimalPrecisionValues DecimalPrecision
        {
            get
            {
                return new DecimalPrecisionValues
                    {
                        CostSummaryPrecision = ClientConfig.DecimalPrecision.CostSummaryPrecision,
                        UnitCostPrecision = ClientConfig.DecimalPrecision.UnitCostPrecision,
                        QuantityPrecision = ClientConfig.DecimalPrecision.QuantityPrecision,
                        ShortPercentPrecision = ClientConfig.DecimalPrecision.ShortPercentPrecision,
                        LongPercentPrecision = ClientConfig.DecimalPrecision.LongPercentPrecision,
                        IntegerPrecision = ClientConfig.DecimalPrecision.IntegerPrecision,
                        CurrencyRatePrecision = ClientConfig.DecimalPrecision.CurrencyRatePrecision
                    };
            }

            set
            {
                // Pending args are cleared first so that the event reports only this assignment.
                mDecimalPrecisionUpdatedEventArgs = null;

                // Table of field accessors, each paired with the flag reported in the event. Each
                // entry compares the incoming value with ClientConfig and copies it across when
                // they differ.
                foreach (var setterInfo in new[]
                    {
                        new {
                            Getter = new Func<DecimalPrecisionValues, int>(y => y.CostSummaryPrecision),
                            Setter = new Action<DecimalPrecisionValues, int>((y, v) => y.CostSummaryPrecision = v),
                            Flag = DecimalPrecisionSettings.CostSummary
                        },
                        new {
                            Getter = new Func<DecimalPrecisionValues, int>(y => y.UnitCostPrecision),
                            Setter = new Action<DecimalPrecisionValues, int>((y, v) => y.UnitCostPrecision = v),
                            Flag = DecimalPrecisionSettings.UnitCost
                        },
                        new {
                            Getter = new Func<DecimalPrecisionValues, int>(y => y.QuantityPrecision),
                            Setter = new Action<DecimalPrecisionValues, int>((y, v) => y.QuantityPrecision = v),
                            Flag = DecimalPrecisionSettings.Quantity
                        },
                        new {
                            Getter = new Func<DecimalPrecisionValues, int>(y => y.ShortPercentPrecision),
                            Setter = new Action<DecimalPrecisionValues, int>((y, v) => y.ShortPercentPrecision = v),
                            Flag = DecimalPrecisionSettings.ShortPercent
                        },
                        new {
                            Getter = new Func<DecimalPrecisionValues, int>(y => y.LongPercentPrecision),
                            Setter = new Action<DecimalPrecisionValues, int>((y, v) => y.LongPercentPrecision = v),
                            Flag = DecimalPrecisionSettings.LongPercent
                        },
                        new {
                            Getter = new Func<DecimalPrecisionValues, int>(y => y.CurrencyRatePrecision),
                            Setter = new Action<DecimalPrecisionValues, int>((y, v) => y.CurrencyRatePrecision = v),
                            Flag = DecimalPrecisionSettings.CurrencyRate
                        }
                    })
                {
                    int val = setterInfo.Getter(value);
                    // Only changed fields are copied and flagged. For example, changing
                    // UnitCostPrecision from 2 to 4 while the rest stay equal flags only UnitCost.
                    if (setterInfo.Getter(ClientConfig.DecimalPrecision) != val)
                    {
                        setterInfo.Setter(ClientConfig.DecimalPrecision, val);

                        // Args are created on the first difference only, so an assignment with no
                        // differences neither persists nor raises an event.
                        if (mDecimalPrecisionUpdatedEventArgs == null)
                        {
                            mDecimalPrecisionUpdatedEventArgs = new DecimalPrecisionUpdatedEventArgs();
                        }
                        mDecimalPrecisionUpdatedEventArgs.Set(setterInfo.Flag);
                    }
                }

                if (mDecimalPrecisionUpdatedEventArgs != null)
                {
                    // Persisted once for the whole batch, not once per field. While SuspendSave is
                    // active the write is left to ResumeSave, but the event still fires.
                    if (mIsSaveSuspendedCount <= 0)
                    {
                        mAppConfigProvider.SetClientConfig(ClientConfig);
                    }
                    OnDecimalPrecisionUpdated();
                }
            }
        }

        /// <summary>
        /// Sets six precisions in one assignment, so listeners get a single DecimalPrecisionUpdated
        /// and the provider is written at most once.
        /// </summary>
        public void SetDecimalPrecision(
            int costSummaryPrecision,
            int unitCostPrecision,
            int quantityPrecision,
            int shortPercentPrecision,
            int longPercentPrecision,
            int currencyRatePrecision)
        {
            // A copy from the getter; assigning it back at the end runs the change detection of
            // the DecimalPrecision setter.
            DecimalPrecisionValues copy = DecimalPrecision;

            copy.CostSummaryPrecision = costSummaryPrecision;
            copy.UnitCostPrecision = unitCostPrecision;
            copy.QuantityPrecision = quantityPrecision;
            copy.ShortPercentPrecision = shortPercentPrecision;
            copy.LongPercentPrecision = longPercentPrecision;
            copy.CurrencyRatePrecision = currencyRatePrecision;

            DecimalPrecision = copy;
        }

        public int CostSummaryPrecision
        {
            get { return ClientConfig.DecimalPrecision.CostSummaryPrecision; }
            set
            {
                SetPrecisionValueInternal((x, v) => x.CostSummaryPrecision = v, value);
            }
        }

        public int UnitCostPrecision
        {
            get { return ClientConfig.DecimalPrecision.UnitCostPrecision; }
            set
            {
                SetPrecisionValueInternal((x, v) => x.UnitCostPrecision = v, value);
            }
        }

        public int QuantityPrecision
        {
            get { return ClientConfig.DecimalPrecision.QuantityPrecision; }
            set
            {
                SetPrecisionValueInternal((x, v) => x.QuantityPrecision = v, value);
            }
        }

        public int ShortPercentPrecision
        {
            get { return ClientConfig.DecimalPrecision.ShortPercentPrecision; }
            set
            {
                SetPrecisionValueInternal((x, v) => x.ShortPercentPrecision = v, value);
            }
        }

        public int LongPercentPrecision
        {
            get { return ClientConfig.DecimalPrecision.LongPercentPrecision; }
            set
            {
                SetPrecisionValueInternal((x, v) => x.LongPercentPrecision = v, value);
            }
        }

        public int IntegerPrecision
        {
            get { return ClientConfig.DecimalPrecision.IntegerPrecision; }
            set
            {
                SetPrecisionValueInternal((x, v) => x.IntegerPrecision = v, value);
            }
        }

        public int CurrencyRatePrecision
        {
            get { return ClientConfig.DecimalPrecision.CurrencyRatePrecision; }
            set
            {
                SetPrecisionValueInternal((x, v) => x.CurrencyRatePrecision = v, value);
            }
        }

        protected void OnDecimalPrecisionUpdated()
        {
            // Fires at most once per pending args object and then clears it, so a later call with
            // nothing pending does nothing.
            if (mDecimalPrecisionUpdatedEventArgs != null)
            {
                if (DecimalPrecisionUpdated != null)
                {
                    DecimalPrecisionUpdated(this, mDecimalPrecisionUpdatedEventArgs);
                }

                mDecimalPrecisionUpdatedEventArgs = null;
            }
        }

        /// <summary>
        /// Copy, change one field, assign back. This lets the single-field setters reuse the
        /// batching and persistence of the DecimalPrecision setter.
        /// </summary>
        private void SetPrecisionValueInternal(Action<DecimalPrecisionValues, int> setter, int value)
        {
            DecimalPrecisionValues copy = DecimalPrecision;

            setter(copy, value);

            DecimalPrecision = copy;
        }

        /// <summary>
        /// The auto-save and fax-mail preferences follow the same change-only, suspend-aware
        /// pattern through SetClientConfigValue.
        /// </summary>
        public bool IsAutoSave
        {
            get { return ClientConfig.IsAutoSave; }
            set
            {
                SetClientConfigValue(x => x.IsAutoSave, (x, v) => x.IsAutoSave = v, value);
            }
        }

        public int AutoSaveIntervalMinutes
        {
            get { return ClientConfig.AutoSaveIntervalMinutes; }
            set
            {
                SetClientConfigValue(x => x.AutoSaveIntervalMinutes, (x, v) => x.AutoSaveIntervalMinutes = v, value);
            }
        }

        public bool IsFaxMail
        {
            get { return ClientConfig.IsFaxMail; }
            set
            {
                SetClientConfigValue(x => x.IsFaxMail, (x, v) => x.IsFaxMail = v, value);
            }
        }

        public string FaxMailPrefix
        {
            get { return ClientConfig.FaxMailPrefix; }
            set
            {
                SetClientConfigValue(x => x.FaxMailPrefix, (x, v) => x.FaxMailPrefix = v, value);
            }
        }

        /// <summary>
        /// As with DecimalPrecision, the getter returns a new object. The setter compares field by
        /// field against ClientConfig, then persists and raises AccruedCostsModeUpdated once.
        /// </summary>
        public AccruedCostsSettings AccruedCosts
        {
            get
            {
                return new AccruedCostsSettings()
                {
                    IsDisplay = ClientConfig.AccruedCosts.IsDisplay,
                    IsCategory1 = ClientConfig.AccruedCosts.IsCategory1,
                    IsCategory2 = ClientConfig.AccruedCosts.IsCategory2,
                    IsCategory3 = ClientConfig.AccruedCosts.IsCategory3,
                    IsCategory4 = ClientConfig.AccruedCosts.IsCategory4,
                    IsCategory5 = ClientConfig.AccruedCosts.IsCategory5,
                    IsCategory6 = ClientConfig.AccruedCosts.IsCategory6,
                    IsCategory7 = ClientConfig.AccruedCosts.IsCategory7,
                    IsCategory8 = ClientConfig.AccruedCosts.IsCategory8,
                    IsCategory9 = ClientConfig.AccruedCosts.IsCategory9,
                    IsCategory10 = ClientConfig.AccruedCosts.IsCategory10,
                    IsCategory11 = ClientConfig.AccruedCosts.IsCategory11,
                    IsCategory12 = ClientConfig.AccruedCosts.IsCategory12
                };
            }

            set
            {
                mAccruedCostsModeUpdatedEventArgs = null;

                // The display flag is handled apart from the categories so that the event can
                // report it separately through IsDisplayModeChanged.
                if (ClientConfig.AccruedCosts.IsDisplay != value.IsDisplay)
                {
                    ClientConfig.AccruedCosts.IsDisplay = value.IsDisplay;

                    if (mAccruedCostsModeUpdatedEventArgs == null)
                    {
                        mAccruedCostsModeUpdatedEventArgs = new AccruedCostsModeUpdatedEventArgs();
                    }
                    mAccruedCostsModeUpdatedEventArgs.IsDisplayModeChanged = true;
                }

                // Twelve category accessors. Any difference copies the value and sets
                // IsAnyCategoryChanged, without saying which category changed. For example,
                // switching IsDisplay off and category 3 on sets both flags in one event.
                foreach (var setterInfo in new[]
                {
                    new
                    {
                        Getter = new Func<AccruedCostsSettings, bool>(y => y.IsCategory1),
                        Setter = new Action<AccruedCostsSettings, bool>((y, v) => y.IsCategory1 = v)
                    },
                    new
                    {
                        Getter = new Func<AccruedCostsSettings, bool>(y => y.IsCategory2),
                        Setter = new Action<AccruedCostsSettings, bool>((y, v) => y.IsCategory2 = v)
                    },
                    new
                    {
                        Getter = new Func<AccruedCostsSettings, bool>(y => y.IsCategory3),
                        Setter = new Action<AccruedCostsSettings, bool>((y, v) => y.IsCategory3 = v)
                    },
                    new
                    {
                        Getter = new Func<AccruedCostsSettings, bool>(y => y.IsCategory4),
                        Setter = new Action<AccruedCostsSettings, bool>((y, v) => y.IsCategory4 = v)
                    },
                    new
                    {
                        Getter = new Func<AccruedCostsSettings, bool>(y => y.IsCategory5),
                        Setter = new Action<AccruedCostsSettings, bool>((y, v) => y.IsCategory5 = v)
                    },
                    new
                    {
                        Getter = new Func<AccruedCostsSettings, bool>(y => y.IsCategory6),
                        Setter = new Action<AccruedCostsSettings, bool>((y, v) => y.IsCategory6 = v)
                    },
                    new
                    {
                        Getter = new Func<AccruedCostsSettings, bool>(y => y.IsCategory7),
                        Setter = new Action<AccruedCostsSettings, bool>((y, v) => y.IsCategory7 = v)
                    },
                    new
                    {
                        Getter = new Func<AccruedCostsSettings, bool>(y => y.IsCategory8),
                        Setter = new Action<AccruedCostsSettings, bool>((y, v) => y.IsCategory8 = v)
                    },
                    new
                    {
                        Getter = new Func<AccruedCostsSettings, bool>(y => y.IsCategory9),
                        Setter = new Action<AccruedCostsSettings, bool>((y, v) => y.IsCategory9 = v)
                    },
                    new
                    {
                        Getter = new Func<AccruedCostsSettings, bool>(y => y.IsCategory10),
                        Setter = new Action<AccruedCostsSettings, bool>((y, v) => y.IsCategory10 = v)
                    },
                    new
                    {
                        Getter = new Func<AccruedCostsSettings, bool>(y => y.IsCategory11),
                        Setter = new Action<AccruedCostsSettings, bool>((y, v) => y.IsCategory11 = v)
                    },
                    new
                    {
                        Getter = new Func<AccruedCostsSettings, bool>(y => y.IsCategory12),
                        Setter = new Action<AccruedCostsSettings, bool>((y, v) => y.IsCategory12 = v)
                    }
                    })
                {
                    bool val = setterInfo.Getter(value);
                    if (setterInfo.Getter(ClientConfig.AccruedCosts) != val)
                    {
                        setterInfo.Setter(ClientConfig.AccruedCosts, val);

                        if (mAccruedCostsModeUpdatedEventArgs == null)
                        {
                            mAccruedCostsModeUpdatedEventArgs = new AccruedCostsModeUpdatedEventArgs();
                        }
                        mAccruedCostsModeUpdatedEventArgs.IsAnyCategoryChanged = true;
                    }
                }

                // With no differences there is no persistence and no event.
                if (mAccruedCostsModeUpdatedEventArgs != null)
                {
                    if (mIsSaveSuspendedCount <= 0)
                    {
                        mAppConfigProvider.SetClientConfig(ClientConfig);
                    }
                    OnAccruedCostsModeUpdated();
                }
            }
        }

        public bool IsDisplayAccruedCosts
        {
            get { return ClientConfig.AccruedCosts.IsDisplay; }
            set
            {
                SetAccruedCostFlagInternal((x, v) => x.IsDisplay = v, value);
            }
        }

        public bool IsAccruedCostsCategory1
        {
            get { return ClientConfig.AccruedCosts.IsCategory1; }
            set
            {
                SetAccruedCostFlagInternal((x, v) => x.IsCategory1 = v, value);
            }
        }

        public bool IsAccruedCostsCategory2
        {
            get { return ClientConfig.AccruedCosts.IsCategory2; }
            set
            {
                SetAccruedCostFlagInternal((x, v) => x.IsCategory2 = v, value);
            }
        }

        public bool IsAccruedCostsCategory3
        {
            get { return ClientConfig.AccruedCosts.IsCategory3; }
            set
            {
                SetAccruedCostFlagInternal((x, v) => x.IsCategory3 = v, value);
            }
        }

        public bool IsAccruedCostsCategory4
        {
            get { return ClientConfig.AccruedCosts.IsCategory4; }
            set
            {
                SetAccruedCostFlagInternal((x, v) => x.IsCategory4 = v, value);
            }
        }

        public bool IsAccruedCostsCategory5
        {
            get { return ClientConfig.AccruedCosts.IsCategory5; }
            set
            {
                SetAccruedCostFlagInternal((x, v) => x.IsCategory5 = v, value);
            }
        }

        public bool IsAccruedCostsCategory6
        {
            get { return ClientConfig.AccruedCosts.IsCategory6; }
            set
            {
                SetAccruedCostFlagInternal((x, v) => x.IsCategory6 = v, value);
            }
        }

        public bool IsAccruedCostsCategory7
        {
            get { return ClientConfig.AccruedCosts.IsCategory7; }
            set
            {
                SetAccruedCostFlagInternal((x, v) => x.IsCategory7 = v, value);
            }
        }

        public bool IsAccruedCostsCategory8
        {
            get { return ClientConfig.AccruedCosts.IsCategory8; }
            set
            {
                SetAccruedCostFlagInternal((x, v) => x.IsCategory8 = v, value);
            }
        }

        public bool IsAccruedCostsCategory9
        {
            get { return ClientConfig.AccruedCosts.IsCategory9; }
            set
            {
                SetAccruedCostFlagInternal((x, v) => x.IsCategory9 = v, value);
            }
        }

        public bool IsAccruedCostsCategory10
        {
            get { return ClientConfig.AccruedCosts.IsCategory10; }
            set
            {
                SetAccruedCostFlagInternal((x, v) => x.IsCategory10 = v, value);
            }
        }

        public bool IsAccruedCostsCategory11
        {
            get { return ClientConfig.AccruedCosts.IsCategory11; }
            set
            {
                SetAccruedCostFlagInternal((x, v) => x.IsCategory11 = v, value);
            }
        }

        public bool IsAccruedCostsCategory12
        {
            get { return ClientConfig.AccruedCosts.IsCategory12; }
            set
            {
                SetAccruedCostFlagInternal((x, v) => x.IsCategory12 = v, value);
            }
        }

        /// <summary>
        /// Reads each category property in turn and stops at the first one that is true.
        /// </summary>
        public bool IsAccruedCostsAny
        {
            get
            {
                return
                    IsAccruedCostsCategory1 ||
                    IsAccruedCostsCategory2 ||
                    IsAccruedCostsCategory3 ||
                    IsAccruedCostsCategory4 ||
                    IsAccruedCostsCategory5 ||
                    IsAccruedCostsCategory6 ||
                    IsAccruedCostsCategory7 ||
                    IsAccruedCostsCategory8 ||
                    IsAccruedCostsCategory9 ||
                    IsAccruedCostsCategory10 ||
                    IsAccruedCostsCategory11 ||
                    IsAccruedCostsCategory12;
            }
        }

        /// <summary>
        /// Takes a zero-based index: 0 reads IsAccruedCostsCategory1 and 11 reads
        /// IsAccruedCostsCategory12. Property lookups are cached by name. An index outside 0 to 11,
        /// such as 12, finds no property, caches null and returns false without throwing.
        /// </summary>
        public bool IsAccruedCostCategory(int index)
        {
            // The cache is static, created on first use and shared by every instance.
            if (mIsAccruedCostsPropertiesbyName == null)
            {
                mIsAccruedCostsPropertiesbyName = new Dictionary<string, PropertyInfo>();
            }

            string name = "IsAccruedCostsCategory" + (index + 1); // name suffix ranged from 1 to 12

            PropertyInfo prop;
            if (!mIsAccruedCostsPropertiesbyName.TryGetValue(name, out prop))
            {
                // Reflection runs only on the first request for a name, including names for which
                // no property is found.
                prop = this.GetType().GetProperty(name);
                mIsAccruedCostsPropertiesbyName[name] = prop;
            }

            // The cast to bool relies on the matched property being a bool, which holds for all
            // twelve category properties.
            return prop != null && (bool)prop.GetValue(this, null);
        }

        /// <summary>
        /// Keeps the current IsDisplay and sets all twelve categories in one assignment, so at most
        /// one AccruedCostsModeUpdated is raised.
        /// </summary>
        public void SetAllAccruedCostCategories(bool value)
        {
            this.AccruedCosts = new AccruedCostsSettings()
                {
                    IsDisplay = ClientConfig.AccruedCosts.IsDisplay,
                    IsCategory1 = value,
                    IsCategory2 = value,
                    IsCategory3 = value,
                    IsCategory4 = value,
                    IsCategory5 = value,
                    IsCategory6 = value,
                    IsCategory7 = value,
                    IsCategory8 = value,
                    IsCategory9 = value,
                    IsCategory10 = value,
                    IsCategory11 = value,
                    IsCategory12 = value,
                };
        }

        /// <summary>
        /// Works like OnDecimalPrecisionUpdated: it raises at most once per pending args object and
        /// then clears it.
        /// </summary>
        protected void OnAccruedCostsModeUpdated()
        {
            if (mAccruedCostsModeUpdatedEventArgs != null)
            {
                if (AccruedCostsModeUpdated != null)
                {
                    AccruedCostsModeUpdated(this, mAccruedCostsModeUpdatedEventArgs);
                }

                mAccruedCostsModeUpdatedEventArgs = null;
            }
        }

        /// <summary>
        /// Each single-flag setter copies the settings, changes one flag and assigns them back, so
        /// the AccruedCosts setter does the comparison, the persistence and the event.
        /// </summary>
        private void SetAccruedCostFlagInternal(Action<AccruedCostsSettings, bool> setter, bool value)
        {
            AccruedCostsSettings copy = this.AccruedCosts;
            setter(copy, value);
            this.AccruedCosts = copy;
        }

        /*
         Job management settings
         */

        public string LocalDatabasesPath
        {
            get { return mLocalDatabasesPath; }
            // Null becomes empty and whitespace is trimmed. Unlike the constructor, the setter
            // neither roots the path nor adds a trailing backslash.
            set
            {
                SetValue(ref mLocalDatabasesPath, value == null ? string.Empty : value.Trim());
            }
        }

        public string DatabaseServerDatabasesPath
        {
            get { return mDatabaseServerDatabasesPath; }
            set
            {
                SetValue(ref mDatabaseServerDatabasesPath, value == null ? string.Empty : value.Trim());
            }
        }

        public string LocalDatabaseLogsPath
        {
            get { return mLocalDatabaseLogsPath; }
            set
            {
                SetValue(ref mLocalDatabaseLogsPath, value == null ? string.Empty : value.Trim());
            }
        }

        public string DatabaseServerDatabaseLogsPath
        {
            get { return mDatabaseServerDatabaseLogsPath; }
            set
            {
                SetValue(ref mDatabaseServerDatabaseLogsPath, value == null ? string.Empty : value.Trim());
            }
        }

        /// <summary>
        /// Defaults to true both in CreateDefaultConfig and when the XML lacks the value.
        /// </summary>
        public bool IsDatabaseServerOwnedByBidBuild
        {
            get { return mIsDatabaseServerOwnedByBidBuild; }
            set { SetValue(ref mIsDatabaseServerOwnedByBidBuild, value); }
        }

        /// <summary>
        /// Copies server-side values into the mServer fields, which the properties below prefer
        /// over the local settings. Assigning null removes an override so the local value shows
        /// again, except for IsolateUserCaches, which is only ever switched on here.
        /// </summary>
        public void SetServerSettings(ServerConfiguration serverConfig)
        {
            mServerSecurityDomain = serverConfig.SecurityDomain;
            mServerUseRoles = serverConfig.UseRoles;
            mServerUsersGroup = serverConfig.UsersGroupPath;
            mServerAdminsGroup = serverConfig.AdminsGroupPath;
            mServerJobDeletersGroup = serverConfig.JobDeletersGroupPath;
            mServerForceSaveIntervalMinutes = serverConfig.ForceSaveInterval;
            mServerLongRunningRequestLogThresholdSeconds = serverConfig.LongRunningRequestLogThreshold;
            mServerCustomSupportPhoneNumber = serverConfig.CustomSupportPhoneNumber;
            if (serverConfig.IsolateUserCaches) // do not reset mServerIsolateUserCaches if it is false, login(s) can be locked to it
            {
                mServerIsolateUserCaches = serverConfig.IsolateUserCaches;
            }
            mServerDefaultArchiveFormat = serverConfig.DefaultArchiveFormat;
            mServerSpreadsheetApplication = serverConfig.SpreadsheetApplication;
        }

        #region server overrides

        public string SecurityDomain
        {
            // The server value wins whenever it is non-null, even if empty. The setter always
            // writes the local field, so a local change stays invisible while a server override
            // exists.
            get { return mServerSecurityDomain ?? mSecurityDomain; }
            set { SetValue(ref mSecurityDomain, value); }
        }

        // NOTE: "UseRoles" actually means "use roles and privileges instead of groups".
        // Currently this feature must be disabled ("UseRoles" = false).  
        // The roles code is experimental and unsupported (partially implemented).
        // If and when we go back to using the "UseRoles", it may be more appropriate to rename
        // this preference to something like "UseRolesAndPrivileges".
        public bool UseRoles
        {
            // mServerUseRoles holds a boxed bool or null; null means there is no server override.
            get { return mServerUseRoles == null ? mUseRoles : (bool)mServerUseRoles; }
            set { SetValue(ref mUseRoles, value); }
        }

        public string UsersGroup
        {
            get { return mServerUsersGroup ?? mUsersGroup; }
            set { SetValue(ref mUsersGroup, value); }
        }

        public string AdminsGroup
        {
            get { return mServerAdminsGroup ?? mAdminsGroup; }
            set { SetValue(ref mAdminsGroup, value); }
        }

        public string JobDeletersGroup
        {
            get { return mServerJobDeletersGroup ?? mJobDeletersGroup; }
            set { SetValue(ref mJobDeletersGroup, value); }
        }

        public int ForceSaveIntervalMinutes
        {
            // Null means no server override; otherwise the boxed server int is unboxed.
            get { return mServerForceSaveIntervalMinutes == null ? mForceSaveIntervalMinutes : (int)mServerForceSaveIntervalMinutes; }
            set { SetValue(ref mForceSaveIntervalMinutes, value); }
        }

        /// <summary>
        /// There is no local field. Without a server override the value is read from the registry
        /// under Tokens.Registry.SubKeyCompany on every call, falling back to 300 seconds.
        /// </summary>
        public int LongRunningRequestLogThresholdSeconds
        {
            get
            {
                if (mServerLongRunningRequestLogThresholdSeconds != null)
                {
                    return (int)mServerLongRunningRequestLogThresholdSeconds;
                }

                // -1 marks a value that was not found, so the finally block can substitute the
                // default.
                var value = -1;
                try
                {
                    const string KeyName = "LongRunningRequestLogThreshold";
                    using (var subkey = Registry.LocalMachine.OpenSubKey(Tokens.Registry.SubKeyCompany))
                    {
                        var text = ConfigUtils.ConvertToString(subkey?.GetValue(KeyName)).Trim();

                        if (!string.IsNullOrWhiteSpace(text))
                        {
                            // Non-numeric text throws FormatException, which is logged, and the
                            // value stays -1.
                            value = Convert.ToInt32(text);
                        }
                    }
                }
                catch (Exception exc)
                {
                    LogManager.Log(exc);
                }
                finally
                {
                    // Runs after the catch as well, so a missing, empty, negative or unreadable
                    // value all end as 300. For example, registry text 45 gives 45, while -5 and
                    // abc both give 300.
                    if (value < 0)
                    {
                        value = 300; // 300 sec = 5 min
                    }
                }
                return value;
            }
        }

        /// <summary>
        /// Static and usable before Initialize: with no instance the null-conditional yields null
        /// and the default number is returned. An empty custom number also falls through to the
        /// default.
        /// </summary>
        public static string SupportPhoneNumber
        {
            get
            {
                if (!string.IsNullOrEmpty(mInstance?.CustomSupportPhoneNumber))
                {
                    return mInstance.CustomSupportPhoneNumber;
                }
                
                return DefaultSupportPhoneNumber;
            }
        }

        public string CustomSupportPhoneNumber
        {
            get { return mServerCustomSupportPhoneNumber ?? mCustomSupportPhoneNumber; }
            set { SetValue(ref mCustomSupportPhoneNumber, value); }
        }

        public bool IsolateUserCaches
        {
            // SetServerSettings only ever sets the server override to true, so once on it cannot
            // be turned off by a later server configuration.
            get { return mServerIsolateUserCaches == null ? mIsolateUserCaches : (bool)mServerIsolateUserCaches; }
            set { SetValue(ref mIsolateUserCaches, value); }
        }

        public JobArchiveType DefaultArchiveFormat
        {
            // Nullable enum: null means there is no server override.
            get { return mServerDefaultArchiveFormat ?? mDefaultArchiveFormat; }
            set { SetValue(ref mDefaultArchiveFormat, value); }
        }

        public SpreadsheetApplication SpreadsheetApplication
        {
            get { return mServerSpreadsheetApplication ?? mSpreadsheetApplication; }
            set { SetValue(ref mSpreadsheetApplication, value); }
        }

        #endregion

        // NOTE: AttachmentsPath ends with a '\' (fully qualifed dir name)
        public string AttachmentsPath
        {
            // Appends the backslash on read when it is missing, so a stored D:\Att gives D:\Att\.
            // The field keeps whatever the setter received.
            get { return mAttachmentsPath.EndsWith("\\") ? mAttachmentsPath : mAttachmentsPath + "\\"; }
            set { SetValue(ref mAttachmentsPath, value); }
        }

        public bool AttachmentsEnabled
        {
            get { return mAttachmentsEnabled; }
            set { SetValue(ref mAttachmentsEnabled, value); }
        }

        public string BidServerHost
        {
            // In standalone deployment the host is always localhost, whatever is stored.
            get { return GetBidServerHost(IsStandaloneDeployment); }
            // Tokens.Database.DefaultHostNameEstimate is stored as localhost, the reverse of the
            // DBHost setter's mapping.
            set { SetValue(ref mBidServerHost, (value == Tokens.Database.DefaultHostNameEstimate) ? "localhost" : value); }
        }

        // backward compatibility with existing code!!!
        public string GetBidServerHost(bool isStandalone)
        {
            return isStandalone ? "localhost" : mBidServerHost;
        }

        public string BidServerPort
        {
            get { return mBidServerPort; }
            set { SetValue(ref mBidServerPort, value); }
        }

        public string LicenseServerHost
        {
            get { return mLicenseServerHost; }
            set
            {
                // Only a real change, which SetValue has already saved, raises
                // LicenseConfigurationChanged again with the new host and the current port.
                // Listeners therefore see values that are already written to the file.
                if (SetValue(ref mLicenseServerHost, (value == Tokens.Database.DefaultHostNameEstimate) ? "localhost" : value))
                {
                    InitAppConfigurationEx(InstallPath,
                                           mIsLicenseReader,
                                           LicenseServerHost,
                                           LicenseServerPort);
                }
            }
        }

        public string LicenseServerPort
        {
            get { return mLicenseServerPort; }
            set
            {
                // Same as LicenseServerHost: save first, then notify with the current host and the
                // new port.
                if (SetValue(ref mLicenseServerPort, value))
                {
                    InitAppConfigurationEx(InstallPath,
                                           mIsLicenseReader,
                                           LicenseServerHost,
                                           LicenseServerPort);
                }
            }
        }

        /// <summary>
        /// Private because assigning it has two side effects. SetValue saves the XML file, and
        /// unless the mode came from the command line the text is parsed into
        /// mCurrentDeploymentMode.
        /// </summary>
        private string DeploymentModeString
        {
            get { return mDeploymentModeString; }
            set
            {
                if (SetValue(ref mDeploymentModeString, value))
                {
                    if (!mIsDeploymentModeSetFromCommmandLine)
                    {
                        try
                        {
                            DeploymentMode mode;
                            // Parsing is case-sensitive. Internet gives the Internet mode,
                            // internet fails and leaves the mode unchanged, and a numeric string
                            // such as 2 also parses to Internet.
                            if (Enum.TryParse(value, false, out mode))
                            {
                                mCurrentDeploymentMode = mode;
                            }
                        }
                        catch
                        {
                            mCurrentDeploymentMode = DeploymentMode.Standalone;
                        }
                    }
                }
            }
        }

        #endregion Properties

        #region functions

        /// <summary>
        /// Increments a nesting counter, first lifting a negative count back to 0. While the count
        /// is above 0, client-setting changes are kept in memory; XML saves through SetValue are
        /// not affected.
        /// </summary>
        public void SuspendSave()
        {
            if (mIsSaveSuspendedCount < 0)
            {
                mIsSaveSuspendedCount = 0;
            }
            ++mIsSaveSuspendedCount;
        }

        /// <summary>
        /// Only the call that brings the count to exactly 0 writes ClientConfig. For example, call
        /// SuspendSave twice, change IsAutoSave, then call ResumeSave twice: the first resume
        /// leaves 1 and writes nothing, and the second writes once.
        /// </summary>
        public void ResumeSave()
        {
            if (--mIsSaveSuspendedCount == 0)
            {
                mAppConfigProvider.SetClientConfig(ClientConfig);
            }
        }

        /// <summary>
        /// Not persisted by this class; a change only raises UnitOfMeasureViewModeUpdated with the
        /// old and new modes.
        /// </summary>
        public UnitOfMeasureViewMode UMViewMode
        {
            get { return mUnitOfMeasureViewMode; }
            set
            {
                if (!mUnitOfMeasureViewMode.Equals(value))
                {
                    // Args are created with the old value before the field is overwritten, so
                    // handlers receive both modes.
                    if (mUnitOfMeasureViewModeUpdatedEventArgs == null)
                    {
                        mUnitOfMeasureViewModeUpdatedEventArgs = new UnitOfMeasureViewModeUpdatedEventArgs(mUnitOfMeasureViewMode, value);
                    }

                    mUnitOfMeasureViewMode = value;
                    OnUnitOfMeasureViewModeUpdated();
                }
            }
        }

        #endregion

        #region Private variables for Network properties

        /// <summary>
        /// Receives the values read from the XML file and seeds the provider's ClientConfig. Save
        /// writes these startup values, not the user's current ClientConfig.
        /// </summary>
        private ClientConfig mDefaultClientConfig = new ClientConfig();

        /// <summary>
        /// Held in memory only; nothing in this class saves it.
        /// </summary>
        private SortedDictionary<string, string> mDisplayCurrencyNamesByJobCode = new SortedDictionary<string, string>();

        /**
         Init from AppConfiguration.xml
         */

        private AppConfiguration(IClientConfigProvider configProvider)
        {
            // The constructor runs in stages: command-line deployment mode, install-folder
            // permission check, the choice of XML use, default file creation, schema and XML load,
            // then field-by-field reading through GetSetting. Each stage depends on InstallPath,
            // so the command line must already be set.
            if (configProvider == null)
            {
                throw new ArgumentNullException("configProvider");
            }

            string val;
            // Recorded so that the DeploymentModeString assignment at the end of construction does
            // not replace a mode chosen on the command line.
            mIsDeploymentModeSetFromCommmandLine = (mCommandLineArgs != null &&
                mCommandLineArgs.TryGetValue(CmdLineArgDeploymentMode, out val) && !string.IsNullOrEmpty(val));

            if (mIsDeploymentModeSetFromCommmandLine)
            {
                // Passing a null table and field means only the command line is consulted. The
                // value is parsed ignoring case, and text that does not parse, such as
                // DeploymentMode=Cloud, falls back to LocalAreaNetwork.
                mCurrentDeploymentMode = GetSetting(CmdLineArgDeploymentMode, null, null, DeploymentMode.LocalAreaNetwork);
            }

            mAppConfigProvider = configProvider;
            
            // check write permissions on installation folder
            FolderPermissionValidator.CheckFolderFullControl(InstallPath, true, DirectoryDepthForPermissionCheck);

            // UseConfigFile=false turns off all XML reading and writing. Boolean.TryParse sets its
            // out value to false on failure, and the else branch then sets true, so
            // UseConfigFile=no keeps the file in use.
            if (mCommandLineArgs != null && mCommandLineArgs.TryGetValue("UseConfigFile", out val) && 
                !string.IsNullOrEmpty(val) && Boolean.TryParse(val, out mUseXmlFile))
            {
                //set by command line parameter
            }
            else
            {
                //set by default to true
                mUseXmlFile = true;
            }

            //set the environment name.  This is bascally the what the today's and yesterday's databases are suffixed with.
            if (mCommandLineArgs != null && mCommandLineArgs.TryGetValue("EnvironmentName", out val) && !string.IsNullOrEmpty(val))
            {
                EnvironmentName = val.Trim();
            }


            // copy network mode XML file to config
            if (mUseXmlFile && IsStandaloneDeployment && !File.Exists(ConfigurationFilePath))
            {
                // The XML has not been read yet, so at this point the mode can only be Standalone
                // when it came from the command line; otherwise the field initializer keeps
                // LocalAreaNetwork.
                string cnfgFrom = GetConfigurationFilePath(DeploymentMode.LocalAreaNetwork);

                if (File.Exists(cnfgFrom))
                {
                    System.IO.File.Copy(cnfgFrom, ConfigurationFilePath);
                }
            }

            // Defaults are applied before reading, and written out when the XML is in use, so
            // ReadXml below finds a file even on first run.
            if (!mUseXmlFile || !File.Exists(ConfigurationFilePath))
            {
                CreateDefaultConfig(); // when configuration file does not exist, use default values
            }

            if (mUseXmlFile)
            {
                // The schema is read first, so columns read from the XML take the schema's types,
                // which GetSetting later checks with 'is T'.
                DataSet ds = new DataSet();

                try
                {
                    // read the XML schemas into the AppConfiguration file
                    ds.ReadXmlSchema(ConfigurationSchemaFilePath);

                    // read the actual XML
                    ds.ReadXml(ConfigurationFilePath);
                }
                catch (Exception ex)
                {
                    // Logged as a warning and rethrown with both paths. There is no fallback to
                    // defaults when an existing file fails to load.
                    LogManager.Log(Level.Warning, "Attempt to load XSD {0} and XML {1} failed ",
                        ConfigurationSchemaFilePath, ConfigurationFilePath);

                    throw new ApplicationException(string.Format("Attempt to load XSD {0} and XML {1} failed ",
                        ConfigurationSchemaFilePath, ConfigurationFilePath), ex);
                }

                // Assigned only after a successful load. While it is null, GetSetting uses
                // command-line values and defaults only.
                mDataSet = ds;
            }

            // Each setting is read through GetSetting, so a command-line argument named like the
            // field, such as DBHost=srv2, overrides the file. When the XML is not used, the
            // defaults passed in these calls become the values, not those set by
            // CreateDefaultConfig.
            try
            {
                /**
                 Database Connections, probably only important in network mode
                 */

                mDBInstanceName = GetSetting("Application", "DBInstanceName", Tokens.Database.DefaultInstanceNameEstimate).ToUpper();
                mDBServiceName = GetSetting("Application", "DBServiceName", Tokens.Database.DefaultServiceNameEstimate);
                mDBHost = GetSetting("Application", "DBHost", Tokens.Database.DefaultHostNameEstimate);
                mDatabaseUser = GetSetting("Application", "DatabaseUser", Tokens.Database.DefaultUserNameEstimate);
                // The text read is handed to SetDatabasePassword, which encrypts it into the field
                // without saving.
                SetDatabasePassword(GetSetting("Application", "DatabasePassword", Tokens.Database.DefaultPasswordEstimate));
                // Empty when missing, which Initialize then reports as a new version.
                mVersion = GetSetting("Application", "Version", "");

                /**
                 Preferences, for to all types of users
                 */

                mDefaultClientConfig.TimesheetsDateFormat = GetSetting("Application", "TimesheetsDateFormat", mDefaultClientConfig.TimesheetsDateFormat);
                // Client preferences go into mDefaultClientConfig, which the provider later uses
                // as the starting point for ClientConfig. Each default argument is the object's
                // current value, so a missing value leaves that value unchanged.
                mDefaultClientConfig.LiveScrolling = GetSetting("Preferences", "LiveScrolling", mDefaultClientConfig.LiveScrolling);
                mDefaultClientConfig.AlignColumns = GetSetting("Preferences", "AlignColumns", mDefaultClientConfig.AlignColumns);
                mDefaultClientConfig.DetailViewRowCount = GetSetting("Preferences", "DetailViewRowCount", mDefaultClientConfig.DetailViewRowCount);
                mDefaultClientConfig.EmployedAssembliesCollapsed = GetSetting("Preferences", "EmployedAssembliesCollapsed", mDefaultClientConfig.EmployedAssembliesCollapsed);
                mDefaultClientConfig.PathToEos = GetSetting("Preferences", "PathToEos", mDefaultClientConfig.PathToEos);
                mDefaultClientConfig.IsFaxMail = GetSetting("Preferences", "IsFaxMail", mDefaultClientConfig.IsFaxMail);
                mDefaultClientConfig.FaxMailPrefix = GetSetting("Preferences", "FaxMailPrefix", mDefaultClientConfig.FaxMailPrefix);

                mDefaultClientConfig.DecimalPrecision.CostSummaryPrecision =
                    GetSetting("DecimalPrecision", "CostSummaryPrecision", mDefaultClientConfig.DecimalPrecision.CostSummaryPrecision);
                mDefaultClientConfig.DecimalPrecision.UnitCostPrecision =
                    GetSetting("DecimalPrecision", "UnitCostPrecision", mDefaultClientConfig.DecimalPrecision.UnitCostPrecision);
                mDefaultClientConfig.DecimalPrecision.QuantityPrecision =
                    GetSetting("DecimalPrecision", "QuantityPrecision", mDefaultClientConfig.DecimalPrecision.QuantityPrecision);
                mDefaultClientConfig.DecimalPrecision.ShortPercentPrecision =
                    GetSetting("DecimalPrecision", "ShortPercentPrecision", mDefaultClientConfig.DecimalPrecision.ShortPercentPrecision);
                mDefaultClientConfig.DecimalPrecision.LongPercentPrecision =
                    GetSetting("DecimalPrecision", "LongPercentPrecision", mDefaultClientConfig.DecimalPrecision.LongPercentPrecision);
                mDefaultClientConfig.DecimalPrecision.IntegerPrecision =
                    GetSetting("DecimalPrecision", "IntegerPrecision", mDefaultClientConfig.DecimalPrecision.IntegerPrecision);
                mDefaultClientConfig.DecimalPrecision.CurrencyRatePrecision =
                    GetSetting("DecimalPrecision", "CurrencyRatePrecision", mDefaultClientConfig.DecimalPrecision.CurrencyRatePrecision);

                mDefaultClientConfig.IsAutoSave =
                    GetSetting("AutoSaveOptionsTypeConfig", "IsAutoSave", mDefaultClientConfig.IsAutoSave);
                mDefaultClientConfig.AutoSaveIntervalMinutes =
                    GetSetting("AutoSaveOptionsTypeConfig", "AutoSaveIntervalMinutes", mDefaultClientConfig.AutoSaveIntervalMinutes);

                mDefaultClientConfig.AccruedCosts.IsDisplay =
                    GetSetting("AccruedCostsOptions", "IsDisplayAccruedCosts", mDefaultClientConfig.AccruedCosts.IsDisplay);

                mDefaultClientConfig.AccruedCosts.IsCategory1 =
                    GetSetting("AccruedCostsOptions", "IsCategory1", mDefaultClientConfig.AccruedCosts.IsCategory1);
                mDefaultClientConfig.AccruedCosts.IsCategory2 =
                    GetSetting("AccruedCostsOptions", "IsCategory2", mDefaultClientConfig.AccruedCosts.IsCategory2);
                mDefaultClientConfig.AccruedCosts.IsCategory3 =
                    GetSetting("AccruedCostsOptions", "IsCategory3", mDefaultClientConfig.AccruedCosts.IsCategory3);
                mDefaultClientConfig.AccruedCosts.IsCategory4 =
                    GetSetting("AccruedCostsOptions", "IsCategory4", mDefaultClientConfig.AccruedCosts.IsCategory4);
                mDefaultClientConfig.AccruedCosts.IsCategory5 =
                    GetSetting("AccruedCostsOptions", "IsCategory5", mDefaultClientConfig.AccruedCosts.IsCategory5);
                mDefaultClientConfig.AccruedCosts.IsCategory6 =
                    GetSetting("AccruedCostsOptions", "IsCategory6", mDefaultClientConfig.AccruedCosts.IsCategory6);
                mDefaultClientConfig.AccruedCosts.IsCategory7 =
                    GetSetting("AccruedCostsOptions", "IsCategory7", mDefaultClientConfig.AccruedCosts.IsCategory7);
                mDefaultClientConfig.AccruedCosts.IsCategory8 =
                    GetSetting("AccruedCostsOptions", "IsCategory8", mDefaultClientConfig.AccruedCosts.IsCategory8);
                mDefaultClientConfig.AccruedCosts.IsCategory9 =
                    GetSetting("AccruedCostsOptions", "IsCategory9", mDefaultClientConfig.AccruedCosts.IsCategory9);
                mDefaultClientConfig.AccruedCosts.IsCategory10 =
                    GetSetting("AccruedCostsOptions", "IsCategory10", mDefaultClientConfig.AccruedCosts.IsCategory10);
                mDefaultClientConfig.AccruedCosts.IsCategory11 =
                    GetSetting("AccruedCostsOptions", "IsCategory11", mDefaultClientConfig.AccruedCosts.IsCategory11);
                mDefaultClientConfig.AccruedCosts.IsCategory12 =
                  GetSetting("AccruedCostsOptions", "IsCategory12", mDefaultClientConfig.AccruedCosts.IsCategory12);

                /**
                 Job Management Folders
                 */

                mLocalDatabasesPath = GetSetting("Application", "LocalDatabasesPath", "").Trim();

                // An empty setting means the Jobs folder under the install path, which becomes
                // C:\App\Jobs\ after the steps below when InstallPath is C:\App\.
                if (String.IsNullOrEmpty(mLocalDatabasesPath))
                {
                    mLocalDatabasesPath = Path.Combine(InstallPath, DefaultJobsFolderName);
                }

                // make sure full path specified
                if (!Path.IsPathRooted(mLocalDatabasesPath))
                {
                    // A relative path is resolved against the current working directory.
                    mLocalDatabasesPath = Path.GetFullPath(mLocalDatabasesPath);
                }

                // The trailing backslash lets callers append file names directly.
                if (!mLocalDatabasesPath.EndsWith("\\"))
                {
                    mLocalDatabasesPath = mLocalDatabasesPath + "\\";
                }

                mDatabaseServerDatabasesPath = GetSetting("Application", "DatabaseServerDatabasesPath", "").Trim();

                if (String.IsNullOrEmpty(mDatabaseServerDatabasesPath))
                {
                    mDatabaseServerDatabasesPath = Path.Combine(InstallPath, DefaultJobsFolderName);
                }

                // make sure full path specified
                if (!Path.IsPathRooted(mDatabaseServerDatabasesPath))
                {
                    mDatabaseServerDatabasesPath = Path.GetFullPath(mDatabaseServerDatabasesPath);
                }

                if (!mDatabaseServerDatabasesPath.EndsWith("\\"))
                {
                    mDatabaseServerDatabasesPath = mDatabaseServerDatabasesPath + "\\";
                }

                mLocalDatabaseLogsPath = GetSetting("Application", "LocalDatabaseLogsPath", "").Trim();

                if (String.IsNullOrEmpty(mLocalDatabaseLogsPath))
                {
                    // Logs default to the databases folder. Save writes an empty value while the
                    // two are equal, so the file keeps that link rather than a copied path.
                    mLocalDatabaseLogsPath = mLocalDatabasesPath;
                }

                // make sure full path specified
                if (!Path.IsPathRooted(mLocalDatabaseLogsPath))
                {
                    mLocalDatabaseLogsPath = Path.GetFullPath(mLocalDatabaseLogsPath);
                }

                if (!mLocalDatabaseLogsPath.EndsWith("\\"))
                {
                    mLocalDatabaseLogsPath = mLocalDatabaseLogsPath + "\\";
                }

                mDatabaseServerDatabaseLogsPath = GetSetting("Application", "DatabaseServerDatabaseLogsPath", "").Trim();

                if (String.IsNullOrEmpty(mDatabaseServerDatabaseLogsPath))
                {
                    // Same rule for the server-side logs folder.
                    mDatabaseServerDatabaseLogsPath = mDatabaseServerDatabasesPath;
                }

                // make sure full path specified
                if (!Path.IsPathRooted(mDatabaseServerDatabaseLogsPath))
                {
                    mDatabaseServerDatabaseLogsPath = Path.GetFullPath(mDatabaseServerDatabaseLogsPath);
                }

                if (!mDatabaseServerDatabaseLogsPath.EndsWith("\\"))
                {
                    mDatabaseServerDatabaseLogsPath = mDatabaseServerDatabaseLogsPath + "\\";
                }

                mIsDatabaseServerOwnedByBidBuild = GetSetting("Application", "IsDatabaseServerOwnedByBidBuild", true);

                /**
                 Security Protection / Login Properties
                 */

                mSecurityDomain = GetSetting("Application", "SecurityDomain", "");
                mUseRoles = GetSetting("Application", "UseRoles", false);

                mUsersGroup = GetSetting("Application", "UsersGroup", "");
                mAdminsGroup = GetSetting("Application", "AdminsGroup", "");
                mJobDeletersGroup = GetSetting("Application", "JobDeletersGroup", "");
                // Everyone, in any letter case, is stored as empty for the admin and job-deleter
                // groups.
                if (string.Compare(mAdminsGroup, "Everyone", true) == 0)
                {
                    mAdminsGroup = string.Empty;
                }
                if (string.Compare(mJobDeletersGroup, "Everyone", true) == 0)
                {
                    mJobDeletersGroup = string.Empty;
                }

                // Zero when the value is missing.
                mForceSaveIntervalMinutes = GetSetting("Application", "ForceSaveIntervalMinutes", 0);


                /**
                 Attachments
                 */

                mAttachmentsPath = GetSetting("Application", "AttachmentsPath", Path.Combine(InstallPath, "Attachments"));

                // AttachmentsEnabled is read only when a path exists; otherwise it keeps the field
                // default of false.
                if (!String.IsNullOrEmpty(mAttachmentsPath))
                {
                    // make sure full path specified
                    if (!Path.IsPathRooted(mAttachmentsPath))
                    {
                        mAttachmentsPath = Path.GetFullPath(mAttachmentsPath);
                    }

                    if (!mAttachmentsPath.EndsWith("\\"))
                    {
                        mAttachmentsPath = mAttachmentsPath + "\\";
                    }

                    mAttachmentsEnabled = GetSetting("Application", "AttachmentsEnabled", true);
                }

                /**
                 Server and User Settings / Hottest Preferences Only !!!!
                 */

                mCustomSupportPhoneNumber = GetSetting("Application", "CustomSupportPhoneNumber", "");
                mIsolateUserCaches = GetSetting("Application", "IsolateUserCaches", false);

                // Stored as the enum name; text that does not name a member falls back to Bacpac.
                if (!Enum.TryParse(GetSetting("Application", "DefaultArchiveFormat", JobArchiveType.Bacpac.ToString()), out mDefaultArchiveFormat))
                {
                    mDefaultArchiveFormat = JobArchiveType.Bacpac;
                }

                // Text that does not name a member falls back to MSExcel.
                if (!Enum.TryParse(GetSetting("Application", "SpreadsheetApplication", SpreadsheetApplication.MSExcel.ToString()), out mSpreadsheetApplication))
                {
                    mSpreadsheetApplication = SpreadsheetApplication.MSExcel;
                }

                /**
                 Server Host and Information...
                 */

                mLicenseServerHost = GetSetting("LicenseServerHost", "BidServerRemoteObjConfig", "LicenseServerHost", "");
                // These use the four-argument GetSetting, so the command-line key differs from the
                // table name; for example, Port=9000 sets the bid server port. Port defaults are
                // given as strings.
                mLicenseServerPort = GetSetting("LicenseServerPort", "BidServerRemoteObjConfig", "LicenseServerPort", "8010");
                mBidServerHost = GetSetting("Host", "BidServerRemoteObjConfig", "Host", "");
                mBidServerPort = GetSetting("Port", "BidServerRemoteObjConfig", "Port", "8004");
                // Assigned through the property, after all the fields, so that the mode text is
                // parsed into mCurrentDeploymentMode. If the text differs from the current string,
                // SetValue also rewrites the XML file with the values just read.
                DeploymentModeString = GetSetting("DeploymentConfig", "ApplicationDeploymentMode", Enum.GetName(typeof(DeploymentMode), DeploymentMode.Standalone));
            }
            catch (Exception exc)
            {
                // Any failure above, including a missing table or column, is rethrown as
                // XmlException with the inner message and stack trace in its text.
                throw new XmlException("Attempt to read XML file failed: " + exc.Message + exc.StackTrace, exc);
            }
        }

        // use only when reading network values in network mode
        private T GetSetting<T>(string tableName, string fieldName, T defaultValue)
        {
            // Uses the field name as the command-line key, so every setting read this way can be
            // overridden on the command line.
            return GetSetting(fieldName, tableName, fieldName, defaultValue);
        }

        // use only when reading network values in network mode
        private T GetSetting<T>(string commandLineKey, string tableName, string fieldName, T defaultValue)
        {
            // Lookup order is the command line, then the first row of the named XML table, then
            // defaultValue.
            object value = null;
            
            string tmp;
            // Empty command-line values are ignored, so DBHost= does not blank the host.
            if (mCommandLineArgs != null && !string.IsNullOrEmpty(commandLineKey) &&
                mCommandLineArgs.TryGetValue(commandLineKey, out tmp) && !string.IsNullOrEmpty(tmp))
            {
                try
                {
                    if (typeof(T).IsEnum)
                    {
                        // Enum names from the command line are matched ignoring case.
                        value = Enum.Parse(typeof(T), tmp, true);
                    }
                    else
                    {
                        // Other types go through Convert.ChangeType; for example,
                        // DetailViewRowCount=25 becomes the int 25. Conversion errors are
                        // swallowed and the lookup falls through to the XML.
                        value = Convert.ChangeType(tmp, typeof(T));
                    }
                }
                catch
                {
                }
            }

            if (value == null && mUseXmlFile && mDataSet != null && !String.IsNullOrEmpty(tableName) && !String.IsNullOrEmpty(fieldName))
            {
                // A table name that is not in the DataSet makes Tables[...] return null and the
                // next line throw, which the constructor reports as an XmlException.
                DataRowCollection rows = mDataSet.Tables[tableName].Rows;

                // Only the first row is read; Save writes exactly one row per table.
                if (rows.Count > 0)
                {
                    value = rows[0][fieldName];
                }
            }

            // A DBNull cell, or a value of a type other than T, gives the default. For example, a
            // column typed as string and read with an int default returns the default even for
            // numeric text.
            return ((value == null) || Convert.IsDBNull(value) || !(value is T)) ? defaultValue : (T)value;
        }

        /// <summary>
        /// Sets every XML-backed field to its built-in default and, when the XML file is in use,
        /// writes them through Save. The deployment mode string assignment may save once more
        /// before the final Save.
        /// </summary>
        public void CreateDefaultConfig()
        {
            mDBInstanceName = Tokens.Database.DefaultInstanceNameEstimate;
            mDBServiceName = Tokens.Database.DefaultServiceNameEstimate;
            mDBHost = Tokens.Database.DefaultHostNameEstimate;
            mDatabaseUser = Tokens.Database.DefaultUserNameEstimate;
            // Sets the encrypted field without saving; the final Save writes it.
            SetDatabasePassword(Tokens.Database.DefaultPasswordEstimate);
            mVersion = "";

            // Empty job paths are stored as empty; the constructor turns them into the Jobs folder
            // when it reads them back.
            mLocalDatabasesPath = "";
            mDatabaseServerDatabasesPath = "";
            mLocalDatabaseLogsPath = "";
            mDatabaseServerDatabaseLogsPath = "";
            mIsDatabaseServerOwnedByBidBuild = true;

            mSecurityDomain = "";
            mUseRoles = false;
            mUsersGroup = "";
            mAdminsGroup = "";
            mJobDeletersGroup = "";

            // Unlike the job paths, the default attachments folder is a full path ending in a
            // backslash, derived from InstallPath.
            mAttachmentsPath = Path.Combine(InstallPath, "Attachments");
            // make sure full path specified
            if (!Path.IsPathRooted(mAttachmentsPath))
            {
                mAttachmentsPath = Path.GetFullPath(mAttachmentsPath);
            }
            if (!mAttachmentsPath.EndsWith("\\"))
            {
                mAttachmentsPath = mAttachmentsPath + "\\";
            }
            mAttachmentsEnabled = true;

            mBidServerHost = String.Empty;
            mBidServerPort = Tokens.Services.DefaultBIDServerPort;
            mLicenseServerHost = String.Empty;
            mLicenseServerPort = Tokens.Services.DefaultLicenseServerPort;

            // Goes through the property, so unless the mode came from the command line the current
            // mode becomes Standalone.
            DeploymentModeString = Enum.GetName(typeof (DeploymentMode), DeploymentMode.Standalone);

            mIsolateUserCaches = false;
            mDefaultArchiveFormat = JobArchiveType.Bacpac;
            mSpreadsheetApplication = SpreadsheetApplication.BuiltinSpreadsheet;

            // this must happen always at the end, other values above are the defaults
            Save();
        }

        /// <summary>
        /// Writes all three stores: the XML file, the UserConfig file under AppResources, and
        /// ClientConfig through the provider. The provider write here does not check SuspendSave.
        /// </summary>
        public void SaveAll()
        {
            Save();
            UserConfig.Save(Path.Combine(AppResourcesPath, UserConfigFileName));

            mAppConfigProvider.SetClientConfig(ClientConfig);
        }

        /// <summary>
        /// Rebuilds the whole file from memory rather than editing it: a fresh DataSet from the
        /// schema, one new row per table, then XML with explanatory comments saved over
        /// ConfigurationFilePath. Nothing is written when the XML file is not in use.
        /// </summary>
        public void Save()
        {
            // Save all in-memory property values to the XML file located in the program install folder.
            if (mUseXmlFile)
            {
                var dataSet = new DataSet();
                // Only the schema is read, so the new DataSet has the expected tables and columns
                // but no data.
                dataSet.ReadXmlSchema(Path.Combine(InstallPath, ConfigurationSchemaFileName));

                #region Application

                DataRow dr;
                // Each table is filled in its own try block. A failure throws through
                // HandleSaveXmlException, naming that table, before anything is written to disk.
                try
                {
                    dr = dataSet.Tables["Application"].NewRow();

                    // The raw field is written rather than the DBHost property.
                    dr["DBHost"] = mDBHost;
                    dr["DBInstanceName"] = DBInstanceName;
                    dr["DBServiceName"] = DBServiceName;
                    dr["DatabaseUser"] = DatabaseUser;
                    // The decrypted password is encrypted again with the same arguments that
                    // SetDatabasePassword and the getter use.
                    dr["DatabasePassword"] = ConfigUtilsEx.Encrypt(DatabasePassword,
                                                                   new Guid(string.Format(
                                                                       "00000{0}00-0000-0000-0000-000000{1}00000",
                                                                       ConfigUtilsEx.Init[1],
                                                                       ConfigUtilsEx.Init[1] - 3)).ToByteArray(),
                                                                   string.Format("ENCRYPTION_PASSPHRASE_PLACEHOLDER_{0}",
                                                                                 ConfigUtilsEx.Init[2]), 7,
                                                                   new Guid(string.Format(
                                                                       "00000000-000{0}-0000-{0}000-000000000000",
                                                                       ConfigUtilsEx.Init[1])));

                    dr["LocalDatabasesPath"] = LocalDatabasesPath;
                    dr["DatabaseServerDatabasesPath"] = DatabaseServerDatabasesPath;

                    // A logs path equal to its databases path is written as empty so the
                    // constructor derives it again. The local comparison ignores case.
                    dr["LocalDatabaseLogsPath"] = String.Compare(LocalDatabaseLogsPath, LocalDatabasesPath, true) == 0
                                                      ? string.Empty
                                                      : LocalDatabaseLogsPath;
                    dr["DatabaseServerDatabaseLogsPath"] =
                        String.Compare(DatabaseServerDatabaseLogsPath, DatabaseServerDatabasesPath) == 0
                            ? string.Empty
                            : DatabaseServerDatabaseLogsPath;
                    dr["IsDatabaseServerOwnedByBidBuild"] = IsDatabaseServerOwnedByBidBuild;

                    // Security, group, interval, cache, archive and spreadsheet settings are
                    // written from the local fields, so values supplied by SetServerSettings do
                    // not replace them in the file.
                    dr["SecurityDomain"] = mSecurityDomain;
                    dr["UseRoles"] = mUseRoles;
                    dr["UsersGroup"] = mUsersGroup;
                    dr["AdminsGroup"] = mAdminsGroup;
                    dr["JobDeletersGroup"] = mJobDeletersGroup;
                    dr["ForceSaveIntervalMinutes"] = mForceSaveIntervalMinutes;

                    dr["AttachmentsPath"] = mAttachmentsPath;
                    dr["AttachmentsEnabled"] = AttachmentsEnabled;

                    dr["DefaultArchiveFormat"] = mDefaultArchiveFormat.ToString();
                    dr["CustomSupportPhoneNumber"] = CustomSupportPhoneNumber;
                    dr["IsolateUserCaches"] = mIsolateUserCaches;
                    dr["SpreadsheetApplication"] = mSpreadsheetApplication;
                    dr["Version"] = Version;
                    // Client preferences are written from mDefaultClientConfig, which holds the
                    // values read at startup, not from the provider's ClientConfig.
                    dr["TimesheetsDateFormat"] = mDefaultClientConfig.TimesheetsDateFormat;

                    dataSet.Tables["Application"].Rows.Add(dr);
                }
                catch (Exception ex)
                {
                    HandleSaveXmlException("Application", ex);
                }

                #endregion // Application

                #region Preferences

                try
                {
                    dr = dataSet.Tables["Preferences"].NewRow();

                    dr["LiveScrolling"] = mDefaultClientConfig.LiveScrolling;
                    dr["AlignColumns"] = mDefaultClientConfig.AlignColumns;
                    dr["EmployedAssembliesCollapsed"] = mDefaultClientConfig.EmployedAssembliesCollapsed;
                    dr["DetailViewRowCount"] = mDefaultClientConfig.DetailViewRowCount;
                    dr["PathToEos"] = mDefaultClientConfig.PathToEos;
                    dr["IsFaxMail"] = mDefaultClientConfig.IsFaxMail;
                    dr["FaxMailPrefix"] = mDefaultClientConfig.FaxMailPrefix;

                    dataSet.Tables["Preferences"].Rows.Add(dr);
                }
                catch (Exception ex)
                {
                    HandleSaveXmlException("Preferences", ex);
                }

                #endregion // Preferences

                #region BidServerRemoteObjConfig

                try
                {
                    dr = dataSet.Tables["BidServerRemoteObjConfig"].NewRow();

                    // The stored host is written, not BidServerHost, which reports localhost in
                    // standalone mode.
                    dr["Host"] = mBidServerHost;
                    dr["Port"] = BidServerPort;
                    dr["LicenseServerHost"] = LicenseServerHost;
                    dr["LicenseServerPort"] = LicenseServerPort;

                    dataSet.Tables["BidServerRemoteObjConfig"].Rows.Add(dr);
                }
                catch (Exception ex)
                {
                    HandleSaveXmlException("BidServerRemoteObjConfig", ex);
                }

                #endregion // BidServerRemoteObjConfig

                #region DeploymentConfig

                try
                {
                    dr = dataSet.Tables["DeploymentConfig"].NewRow();

                    // The text form kept by CurrentDeploymentMode and DeploymentModeString.
                    dr["ApplicationDeploymentMode"] = DeploymentModeString;

                    dataSet.Tables["DeploymentConfig"].Rows.Add(dr);
                }
                catch (Exception ex)
                {
                    HandleSaveXmlException("DeploymentConfig", ex);
                }

                #endregion // DeploymentConfig

                #region DecimalPrecision

                try
                {
                    dr = dataSet.Tables["DecimalPrecision"].NewRow();

                    dr["CostSummaryPrecision"] = mDefaultClientConfig.DecimalPrecision.CostSummaryPrecision;
                    dr["UnitCostPrecision"] = mDefaultClientConfig.DecimalPrecision.UnitCostPrecision;
                    dr["QuantityPrecision"] = mDefaultClientConfig.DecimalPrecision.QuantityPrecision;
                    dr["ShortPercentPrecision"] = mDefaultClientConfig.DecimalPrecision.ShortPercentPrecision;
                    dr["LongPercentPrecision"] = mDefaultClientConfig.DecimalPrecision.LongPercentPrecision;
                    dr["IntegerPrecision"] = mDefaultClientConfig.DecimalPrecision.IntegerPrecision;
                    dr["CurrencyRatePrecision"] = mDefaultClientConfig.DecimalPrecision.CurrencyRatePrecision;

                    dataSet.Tables["DecimalPrecision"].Rows.Add(dr);
                }
                catch (Exception ex)
                {
                    HandleSaveXmlException("DecimalPrecision", ex);
                }

                #endregion // DecimalPrecision

                #region AutoSaveOptionsTypeConfig

                try
                {
                    dr = dataSet.Tables["AutoSaveOptionsTypeConfig"].NewRow();

                    dr["IsAutoSave"] = mDefaultClientConfig.IsAutoSave;
                    dr["AutoSaveIntervalMinutes"] = mDefaultClientConfig.AutoSaveIntervalMinutes;

                    dataSet.Tables["AutoSaveOptionsTypeConfig"].Rows.Add(dr);
                }
                catch (Exception ex)
                {
                    HandleSaveXmlException("AutoSaveOptionsTypeConfig", ex);
                }

                #endregion // AutoSaveOptionsTypeConfig

                #region AccruedCostsOptions

                try
                {
                    dr = dataSet.Tables["AccruedCostsOptions"].NewRow();

                    dr["IsDisplayAccruedCosts"] = mDefaultClientConfig.AccruedCosts.IsDisplay;
                    dr["IsCategory1"] = mDefaultClientConfig.AccruedCosts.IsCategory1;
                    dr["IsCategory2"] = mDefaultClientConfig.AccruedCosts.IsCategory2;
                    dr["IsCategory3"] = mDefaultClientConfig.AccruedCosts.IsCategory3;
                    dr["IsCategory4"] = mDefaultClientConfig.AccruedCosts.IsCategory4;
                    dr["IsCategory5"] = mDefaultClientConfig.AccruedCosts.IsCategory5;
                    dr["IsCategory6"] = mDefaultClientConfig.AccruedCosts.IsCategory6;
                    dr["IsCategory7"] = mDefaultClientConfig.AccruedCosts.IsCategory7;
                    dr["IsCategory8"] = mDefaultClientConfig.AccruedCosts.IsCategory8;
                    dr["IsCategory9"] = mDefaultClientConfig.AccruedCosts.IsCategory9;
                    dr["IsCategory10"] = mDefaultClientConfig.AccruedCosts.IsCategory10;
                    dr["IsCategory11"] = mDefaultClientConfig.AccruedCosts.IsCategory11;
                    dr["IsCategory12"] = mDefaultClientConfig.AccruedCosts.IsCategory12;

                    dataSet.Tables["AccruedCostsOptions"].Rows.Add(dr);
                }
                catch (Exception ex)
                {
                    HandleSaveXmlException("AccruedCostsOptions", ex);
                }

                #endregion // AccruedCostsOptions

                // Reloaded as an XmlDocument only so that comments can be inserted before saving.
                var doc = new XmlDocument();
                doc.LoadXml(dataSet.GetXml());

                // Comments placed before the same element appear in call order, because each one
                // is inserted directly in front of that element.
                AddComments(ref doc, "DeploymentConfig",
                    "DeploymentConfig is used to define application deployment mode and if debug server should be used");

                AddComments(ref doc, "DeploymentConfig",
                    "ApplicationDeploymentMode value should be only of {0}",
                    string.Join(",", Enum.GetNames(typeof(DeploymentMode))));

                // Each list becomes a block of four comments: a separator line, a fixed notice,
                // the names joined by commas, and another separator.
                AddBackwardCompatibilityComments(ref doc, "Preferences", new[] {
                    "TimesheetsDateFormat",
                    "LiveScrolling",
                    "AlignColumns",
                    "XPMenus",
                    "EmployedAssembliesCollapsed",
                    "DetailViewRowCount",
                    "PathToEos",
                    "IsFaxMail",
                    "FaxMailPrefix"
                });

                AddBackwardCompatibilityComments(ref doc, "AutoSaveOptionsTypeConfig", new[] { 
                    "IsAutoSave", 
                    "AutoSaveIntervalMinutes"
                });

                AddBackwardCompatibilityComments(ref doc, "DecimalPrecision", new[] {
                    "CostSummaryPrecision", 
                    "UnitCostPrecision",
                    "QuantityPrecision", 
                    "ShortPercentPrecision", 
                    "LongPercentPrecision", 
                    "IntegerPrecision", 
                    "CurrencyRatePrecision"
                });
                AddBackwardCompatibilityComments(ref doc, "AccruedCostsOptions", new[] { 
                    "IsDisplayAccruedCosts",
                    "IsCategory1",
                    "IsCategory2",
                    "IsCategory3",
                    "IsCategory4",
                    "IsCategory5",
                    "IsCategory6",
                    "IsCategory7",
                    "IsCategory8",
                    "IsCategory9",
                    "IsCategory10",
                    "IsCategory11",
                    "IsCategory12"
                });

                // Overwrites the existing file.
                doc.Save(ConfigurationFilePath);
            }
        }

        private string ConfigurationFilePath
        {
            // For every mode the path is InstallPath followed by Configuration.xml, for example
            // C:\App\Configuration.xml.
            get { return GetConfigurationFilePath(CurrentDeploymentMode); }
        }

        private string GetConfigurationFilePath(DeploymentMode mode)
        {
            return string.Format("{0}{1}", InstallPath, ConfigurationNetworkFileName);
        }

        /// <summary>
        /// Also joined by plain concatenation, which relies on InstallPath's trailing backslash.
        /// </summary>
        private string ConfigurationSchemaFilePath
        {
            get { return string.Format("{0}{1}", InstallPath, ConfigurationSchemaFileName); }
        }

        /// <summary>
        /// Always throws. The message names the table and the schema path, and the original
        /// exception is kept as the inner exception.
        /// </summary>
        private void HandleSaveXmlException(string tableName, Exception ex)
        {
            throw new System.Xml.Schema.XmlSchemaValidationException(
				string.Format("Please check the '{0}' element in the XML file located at {1}.", tableName, ConfigurationSchemaFilePath), ex);
        }

        /// <summary>
        /// Adds nothing for an empty list; otherwise it adds four comments before beforeElement.
        /// </summary>
        private void AddBackwardCompatibilityComments(ref XmlDocument doc, string beforeElement, string[] elementNames)
        {
            if (elementNames.Any())
            {
                AddComments(ref doc, beforeElement, "******");
                AddComments(ref doc, beforeElement, "The following elements exist for backward compatibility. They should NOT be changed or removed:");
                AddComments(ref doc, beforeElement, string.Join(", ", elementNames));
                AddComments(ref doc, beforeElement, "******");
            }
        }

        /// <summary>
        /// Inserts one comment under the document's first node, before the first child named
        /// beforeElement, or before the last child when none matches. Any failure, such as a root
        /// with no children, is swallowed so that comments never stop a save.
        /// </summary>
        private void AddComments(ref XmlDocument doc, string beforeElement, string strComments)
        {
            try
            {
                var docComment = doc.CreateComment(strComments);
                var root = doc.ChildNodes[0];

                // Only direct children of the root are searched; these are the table elements
                // written by the DataSet.
                XmlNode node = root.ChildNodes.OfType<XmlNode>().FirstOrDefault(x => x.Name == beforeElement);
                if (node == null)
                {
                    node = root.LastChild;
                }

                root.InsertBefore(docComment, node);
            }
            catch { }
        }

        /// <summary>
        /// Formats the text first, for example the list of deployment mode names joined by commas.
        /// </summary>
        private void AddComments(ref XmlDocument doc, string beforeElement, string format, params object[] args)
        {
            AddComments(ref doc, beforeElement, string.Format(format, args));
        }

        /// <summary>
        /// Raises at most once per pending args object and clears it afterwards.
        /// </summary>
        protected void OnUnitOfMeasureViewModeUpdated()
        {
            if (mUnitOfMeasureViewModeUpdatedEventArgs != null)
            {
                if (UnitOfMeasureViewModeUpdated != null)
                {
                    UnitOfMeasureViewModeUpdated(this, mUnitOfMeasureViewModeUpdatedEventArgs);
                }

                mUnitOfMeasureViewModeUpdatedEventArgs = null;
            }
        }

        /// <summary>
        /// Central setter for XML-backed fields. It compares with object.Equals, so nulls and boxed
        /// values compare by value, and only a real change stores the value and rewrites the whole
        /// file. The return value lets callers react only to changes, as the license and
        /// deployment-mode setters do; for example, setting DBServiceName to its current value
        /// writes nothing.
        /// </summary>
        private bool SetValue<T>(ref T member, T value)
        {
            if (!Equals(member, value))
            {
                member = value;
                Save();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Client-setting counterpart of SetValue. An unchanged value returns false. A change is
        /// applied to ClientConfig at once and sent to the provider unless SuspendSave is active,
        /// in which case ResumeSave sends it later.
        /// </summary>
        private bool SetClientConfigValue<T>(Func<ClientConfig, T> getter, Action<ClientConfig, T> setter, T value)
        {
            if (!Equals(getter(ClientConfig), value))
            {
                setter(ClientConfig, value);
                if (mIsSaveSuspendedCount <= 0)
                {
                    mAppConfigProvider.SetClientConfig(ClientConfig);
                }
                return true;
            }

            return false;
        }

        /// <summary>
        /// Plain storage that is not saved anywhere.
        /// </summary>
        public Type MainFormType
        {
            get { return mMainFormType; }
            set { mMainFormType = value; }
        }

        /// <summary>
        /// Fills the CoreContent.ErrorNetworkModeRequired format with the application name and
        /// Tokens.Components.ProductNameEstimate.
        /// </summary>
        public static string GetNetworkModeRequiredMessage(string applicationName)
        {
            return string.Format(CoreContent.ErrorNetworkModeRequired, applicationName,
                                 Tokens.Components.ProductNameEstimate);
        }

        #endregion functions

        /// <summary>
        /// Obtained from the provider on first use, seeded with mDefaultClientConfig, and cached
        /// for the instance. Both checks throw InvalidOperationException. Because mInstance is
        /// assigned only after the constructor returns, the constructor itself cannot use this
        /// property.
        /// </summary>
        private ClientConfig ClientConfig
        {
            get
            {
                if (mClientConfig == null)
                {
                    if (mAppConfigProvider == null)
                    {
                        throw new InvalidOperationException("Attempt to get ClientConfig when mAppConfigProvider is null.");
                    }

                    if (mInstance == null)
                    {
                        throw new InvalidOperationException("Attempt to get ClientConfig before AppConfiguration.Initialize() has been called.");
                    }

                    mClientConfig = mAppConfigProvider.GetClientConfig(mDefaultClientConfig);
                }

                return mClientConfig;
            }
        }

        private UserConfig UserConfig
        {
            get
            {
                if (mUserConfig == null)
                {
                    // Loaded on first access from UserConfig.xml in the AppResources folder and
                    // then cached, so later changes to the file are not picked up.
                    mUserConfig = UserConfig.Load(Path.Combine(AppResourcesPath, UserConfigFileName));
                }

                return mUserConfig;
            }
        }

        /// <summary>
        /// Relays license settings to handlers in other assemblies through the static event;
        /// nothing happens when no handler is attached.
        /// </summary>
        private static void InitAppConfigurationEx(string installPath,
                                                   bool isLicenseReader,
                                                   string licenseServerHost,
                                                   string licenseServerPort)
        {
            // call back for assemblies that are part of this solution but whose classes are not known in this assembly
            if (LicenseConfigurationChanged != null)
            {
                LicenseConfigurationChanged(installPath, isLicenseReader, licenseServerHost, licenseServerPort);
            }
        }

        #region private variables

        // is AppConfiguration used by a license reader
        private static bool mIsLicenseReader = true;

        // is a license server
        private static bool mIsLicenseServer = false;

        // some applications will be configured with the registry watcher.  These applications are Bid.Build and the services.
        private static bool mIsWatchingRegistryLogOptions = false;


        // All exes that use AppConfiguration will have one global thread safe log, this is its file name
        private static string mLogFileName = "TalvoNix";

        // command line args
        private static IDictionary<string, string> mCommandLineArgs = null;

        /**
         !~!~!~ There is nothing that should be changed after Initialize method completes, it HAS to be threadsafe
         since it will be accessed by many threads (use read-only Properties, no Fields) !~!~!~
         */

        #endregion // private variables

        #region Main functions and properties

        private static AppConfiguration mInstance = null;

        #endregion Main functions and properties

        #region WORKAROUND: CSLA AuthorizationRules class using AppConfiguration class assembly

        /// <summary>
        /// Static, so handlers can be attached before Initialize and receive its first
        /// notification.
        /// </summary>
        public static event LicenseConfigurationChangedEventHandler LicenseConfigurationChanged;

        #region Network Mode

        #region Instance Variable

        /**
         Important: under all circumstances field that has any logic behind it should be private
                    instead give it Property without get and set accessors so this property won't
                    get into the code inadvertently
         */

        private string mDBInstanceName;
        // SQL Server Database Instance Name when logging into DBMS
        private string mDBServiceName; // SQL Server Service Instance Name when logging into DBMS
        private string mDBHost; // Computer Host Name when logging into a DBMS

        private string mDatabaseUser; // Database Login Name when logging into DBMS

        private string mDatabasePassword; // Database Login Password when logging into DBMS
        private string mDatabasePasswordInternal; // computed value

        private string mVersion; // Preserves Software Version from any upgrades

        /**
         Config Paths
         */

        private string mInstallPath; // Path to compiled executables and system database
        private string mAppResourcesPath; // Path to common User Application Configuration

        /**
         Bid Server
         */

        private string mBidServerHost; // Host name for Bid Server

        private string mBidServerPort; // Port number for Bid Server

        /**
         License Server
         */

        private string mLicenseServerHost; // Host name for License Server

        private string mLicenseServerPort; // Port number for License Server

        /**
         Job Management
         */

        private string mLocalDatabasesPath; // Path to Local Job Databases
        private string mDatabaseServerDatabasesPath; // Path to Job Databases on Database Server

        /// <summary>
        /// An empty value in the file means the matching databases folder.
        /// </summary>
        private string mLocalDatabaseLogsPath;
        private string mDatabaseServerDatabaseLogsPath;

        private bool mIsDatabaseServerOwnedByBidBuild;

        /**
         Security Properties
         */

        // NOTE: "UseRoles" actually means "use roles and privileges instead of groups".
        // Currently this feature must be disabled ("UseRoles" = false).  
        // The roles code is experimental and unsupported (partially implemented).
        // If and when we go back to using the "UseRoles", it may be more appropriate to rename
        // this preference to something like "UseRolesAndPrivileges".
        private string mSecurityDomain;
        private bool mUseRoles;
        private string mUsersGroup;
        private string mAdminsGroup;
        private string mJobDeletersGroup;
        private int mForceSaveIntervalMinutes;

        private string mCustomSupportPhoneNumber;

        /// <summary>
        /// The mServer fields hold values from SetServerSettings, and null means no override. The
        /// object-typed fields hold boxed values that their properties unbox.
        /// </summary>
        private string mServerSecurityDomain;
        private object mServerUseRoles;
        private string mServerUsersGroup;
        private string mServerAdminsGroup;
        private string mServerJobDeletersGroup;
        private object mServerForceSaveIntervalMinutes;
        private object mServerLongRunningRequestLogThresholdSeconds;
        private string mServerCustomSupportPhoneNumber;
        private object mServerIsolateUserCaches;

        // Attachment folder and settings
        private string mAttachmentsPath;
        private bool mAttachmentsEnabled;

        #endregion // Instance Variable

        /// <summary>
        /// Text form of the mode, written to the DeploymentConfig table; CurrentDeploymentMode and
        /// DeploymentModeString keep it in step.
        /// </summary>
        private string mDeploymentModeString;

        // must be in separate var, has side effect to change current deployment mode unlike other properties
        private bool mIsDeploymentModeSetFromCommmandLine = false;

        private bool mIsolateUserCaches;

        /// <summary>
        /// Nullable so that null can mean there is no server override.
        /// </summary>
        private JobArchiveType? mServerDefaultArchiveFormat;
        private JobArchiveType mDefaultArchiveFormat;

        private SpreadsheetApplication? mServerSpreadsheetApplication;
        private SpreadsheetApplication mSpreadsheetApplication;

        /// <summary>
        /// Cache for the ClientConfig property; null until first use.
        /// </summary>
        private ClientConfig mClientConfig;

        private UserConfig mUserConfig;

        #region private variables

        /// <summary>
        /// Not loaded or saved by this class; starts at the enum's default value.
        /// </summary>
        private UnitOfMeasureViewMode mUnitOfMeasureViewMode;

        // do save only once
        private DecimalPrecisionUpdatedEventArgs mDecimalPrecisionUpdatedEventArgs;

        /// <summary>
        /// Args pending between a change and its On method call; null when nothing is pending.
        /// </summary>
        private UnitOfMeasureViewModeUpdatedEventArgs mUnitOfMeasureViewModeUpdatedEventArgs;
        private AccruedCostsModeUpdatedEventArgs mAccruedCostsModeUpdatedEventArgs;

        #endregion // end private variables

        private DataSet mDataSet; // Used for reading and writing application settings from persistent storage

        private Type mMainFormType; // Needed to restart the UI after it exits

        /// <summary>
        /// Source and destination of ClientConfig; the constructor sets it once and rejects null.
        /// </summary>
        private IClientConfigProvider mAppConfigProvider;

        // initially it is zero, each SuspendSave call increments it, each ResumeSave decrements it.
        // client config is saved when it drops back to 0; SuspendSave resets a negative value to 0.
        private int mIsSaveSuspendedCount;

        #endregion

        #endregion
        /// <summary>
        /// Static cache for IsAccruedCostCategory, keyed by property name; lookups that found
        /// nothing are cached as null too.
        /// </summary>
        private static Dictionary<String, PropertyInfo> mIsAccruedCostsPropertiesbyName;

        /// <summary>
        /// Set only in the constructor from UseConfigFile. When false, Save writes nothing and
        /// GetSetting skips the XML.
        /// </summary>
        private bool mUseXmlFile;
    }
}
