using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using TalvoNix.AppInitializationServices;
using TalvoNix.UtilityServices.Configuration;
using Xunit;

namespace TalvoNix.AppInitializationServices.Tests
{
    public class StartUpTests
    {
        private class FakeHost : IHost
        {
            public int StopCount;
            public IServiceProvider Services => null;
            public Task StartAsync(CancellationToken cancellationToken = default(CancellationToken)) => Task.CompletedTask;
            public Task StopAsync(CancellationToken cancellationToken = default(CancellationToken))
            {
                Interlocked.Increment(ref StopCount);
                return Task.CompletedTask;
            }
            public void Dispose() { }
        }

        [Fact]
        public void ShutdownFileRunsTheHandlersThenStopsTheHost()
        {
            string folder = Path.Combine(Path.GetTempPath(), "webjobs-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("WEBJOBS_SHUTDOWN_FILE", Path.Combine(folder, "shutdown"));
            FakeHost host = new FakeHost();
            int handlerRuns = 0;
            host.RegisterWebJobsShutdownNotificationHandler(() => { throw new InvalidOperationException(); });
            host.RegisterWebJobsShutdownNotificationHandler(() => Interlocked.Increment(ref handlerRuns));

            // Another file in the folder changes nothing; the shutdown file (any case) runs the handlers.
            File.WriteAllText(Path.Combine(folder, "other"), "");
            Thread.Sleep(1000);
            Assert.Equal(0, handlerRuns);
            File.WriteAllText(Path.Combine(folder, "SHUTDOWN"), "");
            for (int i = 0; i < 50 && host.StopCount == 0; i++)
                Thread.Sleep(100);

            Assert.Equal(1, handlerRuns);
            Assert.Equal(1, host.StopCount);
        }

        private class RecordingActionInitializer : TalvoNix.SecurityServices.IActionInitializer
        {
            public int Runs;
            public void Initialize() { Runs++; }
        }

        [Fact]
        public void ConfigureRunsOnceWithTheClientConfigurationOfTheDatabaseOrTheDefaults()
        {
            RecordingActionInitializer actions = new RecordingActionInitializer();
            bool isNewVersion;
            var consumers = ApplicationInitializer.ConfigureAndLoadPlugins("AppInitTests", "AppInitTests.log", LicenseUsage.None, false,
                actions, out isNewVersion);

            // No plugin folder: no request consumers; the application's actions were registered and
            // the launch context manager made.
            Assert.Empty(consumers);
            Assert.Equal(1, actions.Runs);
            Assert.IsType<TalvoNix.ServiceProviders.Api.ApiXmlServiceContextManager>(
                TalvoNix.ServiceProviders.BidBuild.HDServiceContextManager.Current);
            Assert.Throws<InvalidOperationException>(() => ApplicationInitializer.Configure("AppInitTests", "AppInitTests.log",
                LicenseUsage.None, false, null, out isNewVersion));

            // No SQL Server here: the client configuration reads as not stored and the defaults serve.
            DbAppConfigProvider provider = new DbAppConfigProvider();
            ClientConfig defaults = new ClientConfig();
            Assert.False(provider.IsClientConfigExists());
            Assert.Same(defaults, provider.GetClientConfig(defaults));
            ClientConfig changed = new ClientConfig();
            provider.SetClientConfig(changed);
            Assert.Same(changed, provider.GetClientConfig(new ClientConfig()));
        }
    }
}
