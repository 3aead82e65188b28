using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace TalvoNix.UtilityServices.Configuration
{
    /// <summary>
    /// Language ids are culture names, and each non-default language is a subfolder of the install
    /// path named after that culture.
    /// </summary>
    [ComVisible(true)]
    public class LanguageUtility
    {
        public const string DefaultId = "en-US";

        /// <summary>
        /// The file name we search for when looking for culture-specific subfolders.
        /// </summary>
        private const string QualifyingFileName = "UserInterface.resources.dll";

        /// <summary>
        /// Returns a LanguageInfo object for the given language id, if possible. Otherwise returns null.
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public static LanguageInfo GetLanguageInfo(string id)
        {
            // Any lookup failure, such as an unknown culture name, is swallowed and reported as a
            // null result.
            LanguageInfo info = null;
            try
            {
                // A null id falls back to the default language, but an unknown id does not; it
                // yields null.
                if (id == null)
                    id = DefaultId;

                CultureInfo culture = CultureInfo.GetCultureInfo(id);
                info = new LanguageInfo(id, culture.DisplayName);
            }
            catch
            {
            }

            return info;
        }

        /// <summary>
        /// Returns an array of LangageInfo items that have language resources.
        /// </summary>
        /// <returns></returns>
        public static LanguageInfo[] GetLanguageChoices()
        {
            List<LanguageInfo> langInfoList = new List<LanguageInfo>();
            try
            {
                //Add the default
                CultureInfo culture = CultureInfo.GetCultureInfo(DefaultId);
                LanguageInfo info = new LanguageInfo(DefaultId, culture.DisplayName);
                langInfoList.Add(info);

                // look for subdirectories that hold language resources
                DirectoryInfo installDir = new DirectoryInfo(AppConfiguration.Instance.InstallPath);
				
                foreach (DirectoryInfo directory in installDir.GetDirectories())
                {
                    try
                    {
                        // Only folders that contain the UI resource assembly count as installed
                        // languages.
                        if (directory.GetFiles(QualifyingFileName).Length == 0)
                            continue;

                        // Appending a separator and taking the directory name yields the folder
                        // name itself, for example "de-DE\" becomes "de-DE".
                        string candidate = Path.GetDirectoryName(directory.Name + Path.DirectorySeparatorChar);

                        // exclude the default
                        if (string.Compare(candidate, DefaultId, true) == 0)
                            continue;

                        // A folder whose name is not a valid culture throws here and is logged,
                        // and the scan continues with the next folder.
                        culture = CultureInfo.GetCultureInfo(candidate);
                        info = new LanguageInfo(candidate, culture.DisplayName);
                        langInfoList.Add(info);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Log(ex);
                    }
                }
                
            }
            catch (Exception ex)
            {
                // If the install folder cannot be read, the list returned still holds the default
                // entry added before the failure.
                LogManager.Log(ex);
            }
            return langInfoList.ToArray();
        }

        /// <summary>
        /// Sets the UI culture for the current thread to the default.
        /// </summary>
        public static void SetUICultureDefault()
        {
            SetUICultureDefault(Thread.CurrentThread);
        }

        /// <summary>
        /// Sets the UI culture for the specified thread to the default.
        /// </summary>
        /// <param name="thread"></param>
        public static void SetUICultureDefault(Thread thread)
        {
            SetUICulture(thread, DefaultId);
        }

        /// <summary>
        /// Sets the UI culture for the current thread using the selected bid configuration.
        /// </summary>
        public static void SetUICultureFromConfig()
        {
            SetUICultureFromConfig(Thread.CurrentThread);
        }

        /// <summary>
        /// Sets the UI culture for the specified thread using the selected bid configuration.
        /// </summary>
        public static void SetUICultureFromConfig(Thread thread)
        {
            // Before configuration is initialized this does nothing, and the thread keeps its
            // current UI culture.
            if (AppConfiguration.IsInitialized)
                SetUICulture(thread, AppConfiguration.Instance.Language);
        }

        /// <summary>
        /// Sets the UICulture for the current thread to the specified configured language.
        /// </summary>
        /// <param name="language"></param>
        public static void SetUICulture(string language)
        {
            SetUICulture(Thread.CurrentThread, language);
        }

        /// <summary>
        /// Sets the UICulture for the specified thread to the specified language.
        /// </summary>
        /// <param name="language"></param>
        public static void SetUICulture(Thread thread, string language)
        {
            try
            {
                // An empty or null language makes the UI culture follow the thread's formatting
                // culture.
                CultureInfo culture = thread.CurrentCulture;
                if (!string.IsNullOrEmpty(language))
                    culture = new CultureInfo(language);

                thread.CurrentUICulture = culture;
            }
            catch (Exception ex)
            {
                LogManager.Log(ex);
            }
        }

        /// <summary>
        /// Provides language id & name
        /// </summary>
        public class LanguageInfo
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="id"></param>
            /// <param name="name"></param>
            public LanguageInfo(string id, string name)
            {
                this.Id = id;
                this.Name = name;
            }

            /// <summary>
            /// The language id.
            /// </summary>
            public string Id { get; set; }

            /// <summary>
            /// The language name.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Display string.
            /// </summary>
            /// <returns></returns>
            public override string ToString()
            {
                return Name;
            }
        }
    }
}
