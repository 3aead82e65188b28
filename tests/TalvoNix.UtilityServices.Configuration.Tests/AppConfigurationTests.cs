/*
 * Tests AppConfiguration, LanguageUtility and ConfigUtils. Each AppConfigurationTests instance
 * creates a new temp install folder holding a copy of the schema file from beside the test
 * assembly. Initialize points the process-wide singleton at that folder through the install-path
 * option and reports whether the configuration file was new. Dispose closes LogManager before
 * deleting the folder. ConfigUtilsTests checks password encryption and its marker prefix.
 */
using System;
using System.IO;
using System.Threading;
using TalvoNix.UtilityServices.Configuration;
using Xunit;

namespace TalvoNix.UtilityServices.Configuration.Tests
{
    /// <summary>
    /// AppConfiguration is a process-wide singleton, so everything that initializes it lives in this one class.
    /// Each test gets its own install folder (Configuration.xml and ConfigurationSchema.xsd live there).
    /// </summary>
    public class AppConfigurationTests : IDisposable
    {
        /// <summary>
        /// A Guid in "N" form gives each test instance its own folder name, with no dashes.
        /// </summary>
        private readonly string mInstallPath = Path.Combine(Path.GetTempPath(), "cfg" + Guid.NewGuid().ToString("N"));

        public AppConfigurationTests()
        {
            Directory.CreateDirectory(mInstallPath);
            // The schema file has to be in the install folder next to the configuration file it
            // describes.
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(AppConfigurationTests).Assembly.Location), AppConfiguration.ConfigurationSchemaFileName),
                Path.Combine(mInstallPath, AppConfiguration.ConfigurationSchemaFileName));
        }

        public void Dispose()
        {
            // LogManager is closed before the delete, and an IOException from the delete is
            // ignored.
            LogManager.Close();
            try { Directory.Delete(mInstallPath, true); } catch (IOException) { }
        }

        private bool Initialize()
        {
            // The argument has the form option=path and is set before every Initialize, so the
            // singleton reads this test's folder.
            AppConfiguration.SetCommandLineOptions(new[] { AppConfiguration.CmdLineArgInstallPath + "=" + mInstallPath });
            // isNewVersion is true when the configuration file has just been created and false
            // when an existing one is read, as the first test asserts.
            AppConfiguration.Initialize(LicenseUsage.None, false, "ConfigTests", out bool isNewVersion);
            return isNewVersion;
        }

        [Fact]
        public void ConfigurationXml_IsCreatedThenReadBackWithEncryptedPassword()
        {
            Assert.True(Initialize());
            string file = Path.Combine(mInstallPath, AppConfiguration.ConfigurationNetworkFileName);
            Assert.True(File.Exists(file));

            AppConfiguration.Instance.DBHost = "127.0.0.1";
            AppConfiguration.Instance.DatabaseUser = "sa";
            // The file read right after these setters holds DBHost and the version but not the
            // plain password, so the setters write the file at once.
            AppConfiguration.Instance.DatabasePassword = "Secret1";

            string xml = File.ReadAllText(file);
            Assert.Contains("<DBHost>127.0.0.1</DBHost>", xml);
            Assert.DoesNotContain("Secret1", xml);
            Assert.Contains("<Version>" + AppConfiguration.CurrentVersion + "</Version>", xml);

            // A second initialization reads the existing file and gives the password back
            // decrypted.
            Assert.False(Initialize());
            Assert.Equal("127.0.0.1", AppConfiguration.Instance.DBHost);
            Assert.Equal("sa", AppConfiguration.Instance.DatabaseUser);
            Assert.Equal("Secret1", AppConfiguration.Instance.DatabasePassword);
        }

        [Fact]
        public void DecimalPrecision_RaisesOneEventNamingOnlyTheChangedPrecisions()
        {
            Initialize();
            DecimalPrecisionValues before = AppConfiguration.Instance.DecimalPrecision;
            int raised = 0;
            DecimalPrecisionUpdatedEventArgs args = null;
            AppConfiguration.Instance.DecimalPrecisionUpdated += (s, e) => { raised++; args = e; };

            // Two of the six precisions go up by one, and a single event is expected to name both.
            AppConfiguration.Instance.SetDecimalPrecision(before.CostSummaryPrecision + 1, before.UnitCostPrecision,
                before.QuantityPrecision + 1, before.ShortPercentPrecision, before.LongPercentPrecision, before.CurrencyRatePrecision);

            Assert.Equal(1, raised);
            Assert.True(args.IsSet(DecimalPrecisionSettings.CostSummary));
            Assert.True(args.IsSet(DecimalPrecisionSettings.Quantity));
            // The unchanged UnitCost and CurrencyRate are not reported as set.
            Assert.False(args.IsSet(DecimalPrecisionSettings.UnitCost | DecimalPrecisionSettings.CurrencyRate));
            Assert.Equal(before.QuantityPrecision + 1, AppConfiguration.Instance.QuantityPrecision);

            // Setting the same values again changes nothing, so no second event is raised.
            AppConfiguration.Instance.SetDecimalPrecision(before.CostSummaryPrecision + 1, before.UnitCostPrecision,
                before.QuantityPrecision + 1, before.ShortPercentPrecision, before.LongPercentPrecision, before.CurrencyRatePrecision);
            Assert.Equal(1, raised);
        }

        [Fact]
        public void LanguageChoices_AreTheDefaultPlusFoldersHoldingUserInterfaceResources()
        {
            foreach (string folder in new[] { "de-DE", "fr-FR", "en-US" })
                Directory.CreateDirectory(Path.Combine(mInstallPath, folder));
            // en-US also has the file but appears once, as the default at the head of the list;
            // fr-FR lacks it and is left out.
            File.WriteAllText(Path.Combine(mInstallPath, "de-DE", "UserInterface.resources.dll"), "");
            File.WriteAllText(Path.Combine(mInstallPath, "en-US", "UserInterface.resources.dll"), "");
            Initialize();

            var ids = Array.ConvertAll(LanguageUtility.GetLanguageChoices(), l => l.Id);

            Assert.Equal(new[] { "en-US", "de-DE" }, ids);
            // An unknown culture id gives null, and a null id gives the default language.
            Assert.Null(LanguageUtility.GetLanguageInfo("no-such-culture-xx"));
            Assert.Equal(LanguageUtility.DefaultId, LanguageUtility.GetLanguageInfo(null).Id);
        }
    }

    public class ConfigUtilsTests
    {
        [Fact]
        public void EncryptDecrypt_RoundTripsAndKeepsMarkedOrPlainValues()
        {
            // Encrypt marks the cipher text with EncrypedPasswordPrefix, and the same key is
            // needed to decrypt it.
            string cipher = ConfigUtils.Encrypt("Secret1", "key");
            Assert.StartsWith(ConfigUtils.EncrypedPasswordPrefix, cipher);
            Assert.NotEqual(ConfigUtils.EncrypedPasswordPrefix + "Secret1", cipher);
            Assert.Equal("Secret1", ConfigUtils.Decrypt(cipher, "key"));

            // Already encrypted values are not encrypted twice; unmarked values are plain text.
            Assert.Equal(cipher, ConfigUtils.Encrypt(cipher, "key"));
            // Text without the prefix is returned as it is, and an empty value stays empty.
            Assert.Equal("plain", ConfigUtils.Decrypt("plain", "key"));
            Assert.Equal("", ConfigUtils.Encrypt("", "key"));

            // A wrong key gives back the cipher text without its marker, never the password.
            Assert.Equal(cipher.Substring(ConfigUtils.EncrypedPasswordPrefix.Length), ConfigUtils.Decrypt(cipher, "other"));
        }
    }
}
