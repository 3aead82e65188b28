using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using TalvoNix.MainInterface.GUI;
using TalvoNix.ServiceProviders.BidBuild;
using TalvoNix.UserInterface;
using Xunit;

namespace TalvoNix.MainInterface.Tests
{
	/// <summary>
	/// Runs the program's start in an application domain of its own (the start-up configures a
	/// process once) and tells what it reached.
	/// </summary>
	public class ProgramHost : MarshalByRefObject
	{
		public string Start(string[] args)
		{
			try
			{
				Program.Start(args);
				return "started";
			}
			catch (Exception ex)
			{
				Exception error = ex.GetBaseException();
				return string.Join("|", HDServiceProviderLoader.IsRibbonLoaded,
					GuiThreadInvoker.GetMainDialogs().OfType<frmMainDialog>().Count(), error.Message, ex.ToString());
			}
		}
	}

	public class ProgramTests
	{
		/// <summary>
		/// The start configures the program and loads its plug-ins (menu structure and ribbon), makes
		/// the main window and creates the server proxy of the deployment mode, where it stops: no
		/// BID-BUILD server listens at the configured address, and the standalone server's database
		/// layer (SMO) cannot start under Mono.
		/// </summary>
		[Theory]
		[InlineData("LocalAreaNetwork", "NetworkBidBuildServerProxy..ctor")]
		[InlineData("Standalone", "StandaloneBidBuildServerProxy..ctor")]
		public void StartRunsToTheMainWindowAndTheServerProxyOfTheDeploymentMode(string deploymentMode, string proxyConstructor)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			// The domain stays until the process ends: unloading it waits on the finalizers of the
			// standalone server's database layer, which failed to start.
			AppDomain domain = AppDomain.CreateDomain("Estimate " + deploymentMode, null,
				new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory });
			ProgramHost host = (ProgramHost)domain.CreateInstanceAndUnwrap(typeof(ProgramHost).Assembly.FullName, typeof(ProgramHost).FullName);
			string[] reached = host.Start(new[] { "UseConfigFile=false", "DeploymentMode=" + deploymentMode,
				"Host=127.0.0.1", "Port=" + port }).Split(new[] { '|' }, 4);

			Assert.Equal("True", reached[0]);
			Assert.Equal("1", reached[1]);
			Assert.Contains("TalvoNix.NetworkServices.BidBuild.Client." + proxyConstructor, reached[3]);
			if (deploymentMode == "LocalAreaNetwork")
				Assert.Equal("Could not connect to the server at Host=127.0.0.1;Port=" + port + ".", reached[2]);
		}
	}
}
