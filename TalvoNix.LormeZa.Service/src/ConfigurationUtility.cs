/*
 * Reads application settings from the executable's configuration and returns each as a string or a
 * number. When a key is absent, the property writes a default into the settings, saves the file
 * and logs an information message, so later reads find the key. Every property follows the same
 * path: open the configuration, check AppSettings.AllKeys for its key, add, save and log if it is
 * missing, then return the stored value. The two status-id properties and MaxIterationsPlans also
 * convert the text to a number and fall back to a default when conversion fails. The class keeps
 * no state between calls, and each read opens the configuration again.
 */
using System;
using System.Configuration;
using System.Linq;
using TalvoNix.CommonStrings;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.LormeZa.Service
{
    /// <summary>
    /// Callers only read properties, but any read can rewrite the config file as a side effect, so
    /// a getter is not a pure lookup.
    /// </summary>
    internal static class ConfigurationUtility
    {
        #region private variables
        /// <summary>
        /// Key names as they appear in appSettings. The log messages below spell these names out as
        /// literal text, so renaming a key here also means editing its message. This first key has
        /// no hds: prefix and must match the file exactly.
        /// </summary>
        private const string DATA_PROVIDER_URL_KEY = "MiteTecURL";
        private const string UPLOAD_TO_CORE_URL_KEY = "hds:UploadToCoreApiUrl";
        private const string DOWNLOAD_INVOICES_URL_KEY = "hds:DownloadInvoiceApiUrl";
        private const string CALLBACK_INVOICES_URL_KEY = "hds:CallbackInvoiceApiUrl";
        private const string DOWNLOAD_PLANS_URL_KEY = "hds:DownloadPlansApiUrl";
        private const string CALLBACK_PLANS_URL_KEY = "hds:CallbackPlansApiUrl";
        private const string MAX_ITERATION_PLANS_KEY = "hds:MaxIterationsPlans";
        private const string DOWNLOAD_CLAIMED_QUANTITIES_URL_KEY = "hds:DownloadClaimedQuantitiesApiUrl";
        private const string GET_PROJECTS_URL_KEY = "hds:GetProjectsUrl";
        private const string ACTIVE_PROJECT_STATUS_ID_KEY = "hds:ActiveProjectStatusId";
        private const string CLOSED_PROJECT_STATUS_ID_KEY = "hds:ClosedProjectStatusId";
        private const string UPLOAD_TO_CONTROL_URL_KEY = "hds:UploadToControlApiUrl";
        private const string DOWNLOAD_ACTUALS_CONTROL_URL_KEY = "hds:ControlBenchmarkUrl";
        private const string AUTH_CONTEXT_KEY = "hds:AuthContext";
        private const string RESOURCE_ID_KEY = "hds:ResourceId";
        private const string CLIENT_ID_KEY = "hds:ClientId";
        private const string TENANT_ID_KEY = "hds:TenantId";
        private const string REDIRECT_URI_KEY = "hds:RedirectUri";
        #endregion

        #region internal properties
        internal static string DataProviderUrl
        {
            get
            {
                // A configuration object is obtained for this read alone. The Add and Save below
                // act on it, not on any object shared with other getters.
                var configData = Configuration;
                var appSettings = configData.AppSettings.Settings;
                // Presence is tested by key only. A key that exists with an empty value counts as
                // present, and its empty value is returned without the default.
                if (!appSettings.AllKeys.Contains(DATA_PROVIDER_URL_KEY))
                {
                    const string defaultValue = "http://localhost:8009";
                    appSettings.Add(DATA_PROVIDER_URL_KEY, defaultValue);
                    // Save persists the added entry, so the default is written once and the next
                    // read takes the normal path. If Save throws, the exception leaves the getter
                    // and the log line is not reached.
                    configData.Save();
                    LogManager.Log(Level.Information, @Tokens.Components.ProductNameCloudIntegration + " - MiteTecURL was not present in the .config file. Added default value: " + defaultValue);
                }

                // Reads through the same collection the default was added to, so even the first
                // call, which created the key, returns the default.
                return appSettings[DATA_PROVIDER_URL_KEY].Value;
            }
        }

        internal static string AuthContextString
        {
            get
            {
                var configData = Configuration;
                var appSettings = configData.AppSettings.Settings;
                if (!appSettings.AllKeys.Contains(AUTH_CONTEXT_KEY))
                {
                    // The default authority address is stored and returned as plain text. Nothing
                    // here checks that the value is a well-formed URI.
                    const string defaultValue = "https://login.microsoftonline.com/";
                    appSettings.Add(AUTH_CONTEXT_KEY, defaultValue);
                    configData.Save();
                    LogManager.Log(Level.Information, @Tokens.Components.ProductNameCloudIntegration + " - hds:AuthContext was not present in the .config file. Added default value: " + defaultValue);
                }

                return appSettings[AUTH_CONTEXT_KEY].Value;
            }
        }

        internal static string RedirectUri
        {
            get
            {
                var configData = Configuration;
                var appSettings = configData.AppSettings.Settings;
                if (!appSettings.AllKeys.Contains(REDIRECT_URI_KEY))
                {
                    // The default is placeholder text rather than a usable value. It is saved and
                    // returned like any other value, so callers receive this text until someone
                    // edits the file.
                    const string defaultValue = "PROJECT_SUITE_REDIRECT_URI_GOES_HERE";
                    appSettings.Add(REDIRECT_URI_KEY, defaultValue);
                    configData.Save();
                    LogManager.Log(Level.Information, @Tokens.Components.ProductNameCloudIntegration + " - hds:RedirectUri was not found in the .config file. Added default value: " + defaultValue);
                }

                return appSettings[REDIRECT_URI_KEY].Value;
            }
        }

        internal static string ResourceId
        {
            get
            {
                var configData = Configuration;
                var appSettings = configData.AppSettings.Settings;
                if (!appSettings.AllKeys.Contains(RESOURCE_ID_KEY))
                {
                    // The default resource address is written and returned as text; no
                    // trailing-slash handling is done here.
                    const string defaultValue = "https://graph.windows.net/";
                    appSettings.Add(RESOURCE_ID_KEY, defaultValue);
                    configData.Save();
                    LogManager.Log(Level.Information, @Tokens.Components.ProductNameCloudIntegration + " - hds:ResourceId was not present in the .config file. Added default value: " + defaultValue);
                }

                return appSettings[RESOURCE_ID_KEY].Value;
            }
        }

        internal static string ClientId
        {
            get
            {
                var configData = Configuration;
                var appSettings = configData.AppSettings.Settings;
                if (!appSettings.AllKeys.Contains(CLIENT_ID_KEY))
                {
                    // Same placeholder pattern as RedirectUri. The text is saved and handed to
                    // callers unchanged.
                    const string defaultValue = "PROJECT_SUITE_CLIENT_ID_GOES_HERE";
                    appSettings.Add(CLIENT_ID_KEY, defaultValue);
                    configData.Save();
                    LogManager.Log(Level.Information,
                        @Tokens.Components.ProductNameCloudIntegration + " - hds:ClientId was not present in the .config file. Added default value: " +
                        defaultValue);
                }

                return appSettings[CLIENT_ID_KEY].Value;
            }
        }

        internal static string TenantId
        {
            get
            {
                var configData = Configuration;
                var appSettings = configData.AppSettings.Settings;
                if (!appSettings.AllKeys.Contains(TENANT_ID_KEY))
                {
                    // Placeholder default again; the getter does not distinguish it from a real
                    // tenant value.
                    const string defaultValue = "PROJECT_SUITE_TENANT_ID_GOES_HERE";
                    appSettings.Add(TENANT_ID_KEY, defaultValue);
                    configData.Save();
                    LogManager.Log(Level.Information, @Tokens.Components.ProductNameCloudIntegration + " - hds:TenantId was not present in the .config file. Added default value: " + defaultValue);
                }

                return appSettings[TENANT_ID_KEY].Value;
            }
        }

        internal static string SuiteUploadFileToCoreUrl
        {
            get
            {
                var configData = Configuration;
                var appSettings = configData.AppSettings.Settings;
                if (!appSettings.AllKeys.Contains(UPLOAD_TO_CORE_URL_KEY))
                {
                    const string defaultValue = "http://UPLOAD_ESTIMATE_TO_CORE_URL_GOES_HERE";
                    appSettings.Add(UPLOAD_TO_CORE_URL_KEY, defaultValue);
                    configData.Save();
                    LogManager.Log(Level.Information, @Tokens.Components.ProductNameCloudIntegration + " - hds:UploadToCoreApiUrl was not present in the .config file. Added default value: " + defaultValue);
                }

                return appSettings[UPLOAD_TO_CORE_URL_KEY].Value;
            }
        }

        internal static string SuiteCallbackPlansUrl
        {
            get
            {
                var configData = Configuration;
                var appSettings = configData.AppSettings.Settings;
                if (!appSettings.AllKeys.Contains(CALLBACK_PLANS_URL_KEY))
                {
                    // Follows the same missing-key flow as the other URL getters, with its own
                    // placeholder default.
                    const string defaultValue = "http://CALLBACK_PLANS_URL_GOES_HERE";
                    appSettings.Add(CALLBACK_PLANS_URL_KEY, defaultValue);
                    configData.Save();
                    LogManager.Log(Level.Information, @Tokens.Components.ProductNameCloudIntegration + " - hds:CallbackPlansApiUrl was not present in the .config file. Added default value: " + defaultValue);
                }

                return appSettings[CALLBACK_PLANS_URL_KEY].Value;
            }
        }

        internal static string SuiteDownloadPlansUrl
        {
            get
            {
                var configData = Configuration;
                var appSettings = configData.AppSettings.Settings;
                if (!appSettings.AllKeys.Contains(DOWNLOAD_PLANS_URL_KEY))
                {
                    // Same flow; the placeholder default is returned until the file is edited.
                    const string defaultValue = "http://DOWNLOAD_PLANS_URL_GOES_HERE";
                    appSettings.Add(DOWNLOAD_PLANS_URL_KEY, defaultValue);
                    configData.Save();
                    LogManager.Log(Level.Information, @Tokens.Components.ProductNameCloudIntegration + " - hds:DownloadPlansApiUrl was not present in the .config file. Added default value: " + defaultValue);
                }

                return appSettings[DOWNLOAD_PLANS_URL_KEY].Value;
            }
        }

        internal static string SuiteDownloadClaimedQuantitiesUrl
        {
            get
            {
                var configData = Configuration;
                var appSettings = configData.AppSettings.Settings;
                // Presence check for the claimed-quantities key; an existing empty entry is
                // returned as an empty string.
                if (!appSettings.AllKeys.Contains(DOWNLOAD_CLAIMED_QUANTITIES_URL_KEY))
                {
                    const string defaultValue = "http://DOWNLOAD_CLAIMED_QUANTITIES_URL_GOES_HERE";
                    appSettings.Add(DOWNLOAD_CLAIMED_QUANTITIES_URL_KEY, defaultValue);
                    configData.Save();
                    LogManager.Log(Level.Information, @Tokens.Components.ProductNameCloudIntegration + " - hds:DownloadClaimedQuantitiesApiUrl was not present in the .config file. Added default value: " + defaultValue);
                }
                return appSettings[DOWNLOAD_CLAIMED_QUANTITIES_URL_KEY].Value;
            }
        }

        internal static string SuiteCallbackInvoiceUrl
        {
            get
            {
                var configData = Configuration;
                var appSettings = configData.AppSettings.Settings;
                if (!appSettings.AllKeys.Contains(CALLBACK_INVOICES_URL_KEY))
                {
                    // Same missing-key flow with a placeholder default for the invoice callback
                    // key.
                    const string defaultValue = "http://CALLBACK_INVOICES_URL_GOES_HERE";
                    appSettings.Add(CALLBACK_INVOICES_URL_KEY, defaultValue);
                    configData.Save();
                    LogManager.Log(Level.Information, @Tokens.Components.ProductNameCloudIntegration + " - hds:CallbackInvoiceApiUrl was not present in the .config file. Added default value: " + defaultValue);
                }

                return appSettings[CALLBACK_INVOICES_URL_KEY].Value;
            }
        }

        internal static string SuiteDownloadInvoicesUrl
        {
            get
            {
                var configData = Configuration;
                var appSettings = configData.AppSettings.Settings;
                if (!appSettings.AllKeys.Contains(DOWNLOAD_INVOICES_URL_KEY))
                {
                    // Same missing-key flow with a placeholder default for the invoice download
                    // key.
                    const string defaultValue = "http://DOWNLOAD_INVOICES_URL_GOES_HERE";
                    appSettings.Add(DOWNLOAD_INVOICES_URL_KEY, defaultValue);
                    configData.Save();
                    LogManager.Log(Level.Information, @Tokens.Components.ProductNameCloudIntegration + " - hds:DownloadInvoiceApiUrl was not present in the .config file. Added default value: " + defaultValue);
                }

                return appSettings[DOWNLOAD_INVOICES_URL_KEY].Value;
            }
        }

        internal static string SuiteProjectsApiUrl
        {
            get
            {
                var configData = Configuration;
                var appSettings = configData.AppSettings.Settings;
                if (!appSettings.AllKeys.Contains(GET_PROJECTS_URL_KEY))
                {
                    // Same missing-key flow; the key name GetProjectsUrl differs from the property
                    // name.
                    const string defaultValue = "http://PROJECTS_API_URL_GOES_HERE";
                    appSettings.Add(GET_PROJECTS_URL_KEY, defaultValue);
                    configData.Save();
                    LogManager.Log(Level.Information, @Tokens.Components.ProductNameCloudIntegration + " - hds:GetProjectsUrl was not present in the .config file. Added default value: " + defaultValue);
                }

                return appSettings[GET_PROJECTS_URL_KEY].Value;
            }
        }

        /// <summary>
        /// Returns the configured status id as a long. Unlike the string getters, it also repairs a
        /// value that cannot be converted.
        /// </summary>
        internal static long SuiteActiveProjectStatusId
        {
            get
            {
                var configData = Configuration;
                var appSettings = configData.AppSettings.Settings;
                // Declared outside the if block so the catch block below can reuse it to overwrite
                // a bad value.
                const string defaultValue = "1002";
                if (!appSettings.AllKeys.Contains(ACTIVE_PROJECT_STATUS_ID_KEY))
                {
                    appSettings.Add(ACTIVE_PROJECT_STATUS_ID_KEY, defaultValue);
                    configData.Save();
                    LogManager.Log(Level.Information, @Tokens.Components.ProductNameCloudIntegration + " - hds:ActiveProjectStatusId was not present in the .config file. Added default value: " + defaultValue);
                }

                try
                {
                    // Convert.ToInt64 returns 0 for a null string. It throws FormatException for
                    // text such as "" or "abc" and OverflowException for numbers beyond the long
                    // range, and each of those exceptions reaches the catch.
                    return Convert.ToInt64(appSettings[ACTIVE_PROJECT_STATUS_ID_KEY].Value);
                }
                catch(Exception ex)
                {
                    // Logged before the value is overwritten, so the message shows the text that
                    // failed to convert.
                    LogManager.Log(Level.Information, @Tokens.Components.ProductNameCloudIntegration + " - hds:ActiveProjectStatusId could not be load value: " + appSettings[ACTIVE_PROJECT_STATUS_ID_KEY].Value + ". using default value: " + defaultValue);
                    LogManager.Log(ex);
                    // Replaces the bad entry so the next read converts cleanly. Example: the
                    // stored value "active" is logged, rewritten to "1002" and saved, and 1002 is
                    // returned; the next call returns 1002 without logging.
                    appSettings[ACTIVE_PROJECT_STATUS_ID_KEY].Value = defaultValue;
                    configData.Save();
                    // Converts the constant default, which is valid numeric text, so this
                    // conversion does not throw. A failure in Save above would still propagate.
                    return Convert.ToInt64(appSettings[ACTIVE_PROJECT_STATUS_ID_KEY].Value);
                }
            }
        }

        /// <summary>
        /// Mirrors SuiteActiveProjectStatusId with the default 1003 and its own key.
        /// </summary>
        internal static long SuiteClosedProjectStatusId
        {
            get
            {
                var configData = Configuration;
                var appSettings = configData.AppSettings.Settings;
                // Kept outside the if block for the catch block's rewrite, as in the active-status
                // getter.
                const string defaultValue = "1003";
                if (!appSettings.AllKeys.Contains(CLOSED_PROJECT_STATUS_ID_KEY))
                {
                    appSettings.Add(CLOSED_PROJECT_STATUS_ID_KEY, defaultValue);
                    configData.Save();
                    LogManager.Log(Level.Information, @Tokens.Components.ProductNameCloudIntegration + " - hds:ClosedProjectStatusId was not present in the .config file. Added default value: " + defaultValue);
                }

                try
                {
                    // The same conversion rules apply: null gives 0, while non-numeric or
                    // out-of-range text goes to the catch.
                    return Convert.ToInt64(appSettings[CLOSED_PROJECT_STATUS_ID_KEY].Value);
                }
                catch (Exception ex)
                {
                    LogManager.Log(Level.Information, @Tokens.Components.ProductNameCloudIntegration + " - hds:ClosedProjectStatusId could not be load value: " + appSettings[CLOSED_PROJECT_STATUS_ID_KEY].Value + ". using default value: " + defaultValue);
                    LogManager.Log(ex);
                    // Overwrites the bad entry with "1003" and saves it, so the fallback is
                    // applied and logged only once per bad value.
                    appSettings[CLOSED_PROJECT_STATUS_ID_KEY].Value = defaultValue;
                    configData.Save();
                    return Convert.ToInt64(appSettings[CLOSED_PROJECT_STATUS_ID_KEY].Value);
                }
            }
        }

        internal static string SuiteUploadFileToControlUrl
        {
            get
            {
                var configData = Configuration;
                var appSettings = configData.AppSettings.Settings;
                if (!appSettings.AllKeys.Contains(UPLOAD_TO_CONTROL_URL_KEY))
                {
                    // Placeholder default for the control upload key, in the same missing-key flow
                    // as the other URL getters.
                    const string defaultValue = "http://UPLOAD_ESTIMATE_TO_CONTROL_URL_GOES_HERE";
                    appSettings.Add(UPLOAD_TO_CONTROL_URL_KEY, defaultValue);
                    configData.Save();
                    LogManager.Log(Level.Information, @Tokens.Components.ProductNameCloudIntegration + " - hds:UploadToControlApiUrl was not present in the .config file. Added default value: " + defaultValue);
                }

                return appSettings[UPLOAD_TO_CONTROL_URL_KEY].Value;
            }
        }

        /// <summary>
        /// The property name differs from its key, ControlBenchmarkUrl, and the log message uses
        /// the key name.
        /// </summary>
        internal static string SuiteDownloadActualsFromControlUrl
        {
            get
            {
                var configData = Configuration;
                var appSettings = configData.AppSettings.Settings;
                if (!appSettings.AllKeys.Contains(DOWNLOAD_ACTUALS_CONTROL_URL_KEY))
                {
                    const string defaultValue = "http://DOWNLOAD_ACTUALS_FROM_CONTROL_URL_GOES_HERE";
                    appSettings.Add(DOWNLOAD_ACTUALS_CONTROL_URL_KEY, defaultValue);
                    configData.Save();
                    LogManager.Log(Level.Information, Tokens.Components.ProductNameCloudIntegration + " - hds:ControlBenchmarkUrl was not present in the .config file. Added default value: " + defaultValue);
                }

                // Returns whatever text is stored, with no URL check.
                return appSettings[DOWNLOAD_ACTUALS_CONTROL_URL_KEY].Value;
            }
        }

        /// <summary>
        /// Returns the plans iteration limit as an int. Conversion failures are handled differently
        /// from the status-id getters.
        /// </summary>
        internal static int MaxIterationsPlans
        {
            get
            {
                var configData = Configuration;
                var appSettings = configData.AppSettings.Settings;
                if (!appSettings.AllKeys.Contains(MAX_ITERATION_PLANS_KEY))
                {
                    // Scoped to this if block, so the catch below cannot see it and repeats the
                    // number as a literal.
                    const string defaultValue = "20";
                    appSettings.Add(MAX_ITERATION_PLANS_KEY, defaultValue);
                    configData.Save();
                    LogManager.Log(Level.Information, @Tokens.Components.ProductNameCloudIntegration + " - hds:MaxIterationsPlans was not present in the .config file. Added default value: " + defaultValue);
                }

                try
                {
                    // Convert.ToInt32 accepts any int, including 0 and negative values; no range
                    // check is applied here.
                    return Convert.ToInt32(appSettings[MAX_ITERATION_PLANS_KEY].Value);
                }
                catch (FormatException)
                {
                    // Only FormatException is caught. Text beyond the int range, such as
                    // "3000000000", raises OverflowException, which reaches the caller. The bad
                    // text also stays in the file, so every later read logs this message again and
                    // returns 20.
                    LogManager.Log(Level.Information, string.Format("{0} - {1} does not contain an integer value. set default value: {2}", Tokens.Components.ProductNameCloudIntegration, MAX_ITERATION_PLANS_KEY, 20));
                    // This literal must match the defaultValue string above; change both together.
                    return 20;
                }
            }
        }
        #endregion

        #region private properties
        /// <summary>
        /// Calls AssemblyHelper.OpenExeConfiguration on every access and caches nothing in this
        /// class, so each getter works on whatever object that call returns.
        /// </summary>
        private static Configuration Configuration
        {
            get
            {
                return AssemblyHelper.OpenExeConfiguration();
            }
        }
        #endregion
    }
}
