/*
 * Checks PluginManager.LoadPlugins against a plug-in folder built at run time. C# source is
 * compiled with CodeDOM into a uniquely named folder beside the test's binaries, next to a file
 * that is not an assembly. The test expects one consumer, one Load call on the IPlugin, and one
 * PostLoadPlugins event per LoadPlugins call, even for a missing folder. Finally blocks restore
 * the static folder name and event handler, then delete the folder.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using Microsoft.CSharp;
using TalvoNix.NetworkServices.Common;
using TalvoNix.UtilityServices.Configuration;
using Xunit;

namespace TalvoNix.PluginServices.Tests
{
    public class PluginManagerTests
    {
        // A plug-in assembly as a third party would ship it: one IPlugin and one IPluginRequestConsumer.
        private const string PluginSource = @"
using System;
using TalvoNix.NetworkServices.Common;
using TalvoNix.PluginServices;

public class StartPlugin : IPlugin
{
    public static int LoadCount;
    public void Load() { LoadCount++; }
}

public class ConsumerPlugin : IPluginRequestConsumer
{
    public IRequestConsumer[] Load() { return new IRequestConsumer[] { new PluginConsumer() }; }
}

public abstract class AbstractPlugin : IPluginRequestConsumer
{
    public IRequestConsumer[] Load() { throw new InvalidOperationException(); }
}

public class PluginConsumer : IRequestConsumer
{
    private readonly Guid mUid = Guid.NewGuid();
    public Guid UID { get { return mUid; } }
    public bool IsConnected { get { return true; } }
    public string[] GetTypesConsumed() { return new[] { ""PluginRequest"" }; }
    public void Shutdown(int timeout) { }
    public void Enqueue(IRequest request) { }
    public void ReleaseWait(IRequest request) { }
    public void PulseQueue() { }
}";

        /// <summary>
        /// The directory of the PluginManager assembly, against which the references and the
        /// temporary folder are resolved.
        /// </summary>
        private static string BinFolder
        {
            get { return Path.GetDirectoryName(typeof(PluginManager).Assembly.Location); }
        }

        private static void Compile(string source, string outputPath)
        {
            // References the built PluginServices and Common DLLs, so the compiled types implement
            // the same interfaces the loader looks for.
            var options = new CompilerParameters(new[]
            {
                "System.dll",
                Path.Combine(BinFolder, "TalvoNix.PluginServices.dll"),
                Path.Combine(BinFolder, "TalvoNix.NetworkServices.Common.dll"),
            }, outputPath);
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options, source);
            // Joins the compiler errors into the assertion message, so a failed build shows why.
            Assert.False(results.Errors.HasErrors, string.Join(Environment.NewLine, results.Errors.Cast<CompilerError>()));
        }

        [Fact]
        public void LoadPluginsLoadsTheAssembliesOfThePluginFolderAndReturnsTheirConsumers()
        {
            bool isNewVersion;
            AppConfiguration.Initialize(LicenseUsage.None, false, "PluginServicesTests", out isNewVersion);

            // A fresh GUID name each run keeps this folder apart from others.
            string folderName = "Plugins" + Guid.NewGuid().ToString("N");
            string folder = Path.Combine(BinFolder, folderName);
            Directory.CreateDirectory(folder);
            try
            {
                Compile(PluginSource, Path.Combine(folder, "SamplePlugin.dll"));
                // a file that is no assembly is skipped, and the others still load
                File.WriteAllText(Path.Combine(folder, "Broken.dll"), "not an assembly");
                int postLoadCount = 0;
                EventHandler postLoad = (sender, e) => postLoadCount++;
                PluginManager.PostLoadPlugins += postLoad;
                // Only the folder name is set; the folder itself was created under BinFolder.
                PluginManager.PluginFolder = folderName;
                try
                {
                    IRequestConsumer[] consumers = PluginManager.LoadPlugins();

                    IRequestConsumer consumer = Assert.Single(consumers);
                    Assert.Equal("PluginConsumer", consumer.GetType().Name);
                    Assert.Equal(new[] { "PluginRequest" }, consumer.GetTypesConsumed());
                    // LoadCount is read by reflection from the loaded assembly; 1 means the
                    // IPlugin's Load ran exactly once.
                    Assert.Equal(1, (int)consumer.GetType().Assembly.GetType("StartPlugin").GetField("LoadCount").GetValue(null));
                    Assert.Equal(1, postLoadCount);

                    // a missing folder loads nothing but still announces the end of loading
                    PluginManager.PluginFolder = folderName + "Missing";
                    Assert.Empty(PluginManager.LoadPlugins());
                    // The event count rises to 2 even though nothing was loaded.
                    Assert.Equal(2, postLoadCount);
                }
                finally
                {
                    PluginManager.PostLoadPlugins -= postLoad;
                    // Puts the static setting back to "Plugins" for later tests.
                    PluginManager.PluginFolder = "Plugins";
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
