/*
 * Tests the SimpleServer base through ReversingServer, which answers each request with its UTF-8
 * text reversed. Each server runs in its own application domain, whose generated .config supplies
 * the http and tcpip ports. ServerHost is a MarshalByRefObject, so the test domain can call Start,
 * Stop and Listens across the domain boundary. A separate test uses a raw TcpListener peer that
 * sends only four bytes, and checks that Helper.SendXmlTcp throws EndOfStreamException on the
 * cut-short answer.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using TalvoNix.MiteTec.SimpleServer;
using Xunit;

namespace TalvoNix.MiteTec.SimpleServer.Tests
{
	/// <summary>Answers every request with its text reversed.</summary>
	class ReversingServer : SimpleServer
	{
		protected override byte[] ProcessData(byte[] input)
		{
			// Reverses by UTF-16 char: "hello<a/>" becomes ">/a<olleh".
			char[] text = Encoding.UTF8.GetString(input).ToCharArray();
			Array.Reverse(text);
			return Encoding.UTF8.GetBytes(new string(text));
		}

		protected override string ConfigurationSectionGroupName => "Listeners";

		/// <summary>
		/// The tests rely on GetListener giving null for a protocol that has no configured port.
		/// </summary>
		public bool Listens(Protocol protocol) => GetListener(protocol) != null;
	}

	/// <summary>Starts and stops a ReversingServer in the application domain it lives in.</summary>
	public class ServerHost : MarshalByRefObject
	{
		/// <summary>
		/// Set only by Start, so Stop and Listens must come after it.
		/// </summary>
		private ReversingServer mServer;

		public void Start()
		{
			mServer = new ReversingServer();
			mServer.Start();
		}

		public void Stop()
		{
			mServer.Stop();
		}

		public bool Listens(Protocol protocol) => mServer.Listens(protocol);
	}

	public class SimpleServerTests
	{
		static int FreePort()
		{
			// Port 0 lets the system pick a free port; the listener is stopped at once so the
			// server can bind that port.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>
		/// Runs a server in its own application domain whose configuration file sets the listener
		/// ports (appSettings http and tcpip), as a deployed service's .config does.
		/// </summary>
		static ServerHost StartServer(int http, int tcpip)
		{
			// A unique name per server, so servers started by parallel tests do not share
			// settings.
			string config = Path.Combine(Path.GetTempPath(), "SimpleServerTests-" + Guid.NewGuid().ToString("N") + ".config");
			// The http key is left out when http is 0, which OnlyTheConfiguredListenersStart uses;
			// tcpip is always written.
			File.WriteAllText(config, "<?xml version=\"1.0\"?><configuration><appSettings>" +
				(http > 0 ? "<add key=\"http\" value=\"" + http + "\"/>" : "") +
				"<add key=\"tcpip\" value=\"" + tcpip + "\"/></appSettings></configuration>");

			// The same ApplicationBase lets the new domain load this test assembly;
			// ConfigurationFile makes it read the generated settings.
			var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
			AppDomain domain = AppDomain.CreateDomain("SimpleServer" + tcpip, null, setup);
			// Gives a proxy to the ServerHost that lives in the new domain.
			var host = (ServerHost)domain.CreateInstanceAndUnwrap(typeof(ServerHost).Assembly.FullName, typeof(ServerHost).FullName);
			host.Start();
			// The file is deleted only after Start has read the ports from it.
			File.Delete(config);
			return host;
		}

		[Fact]
		public void TheServerAnswersHttpAndTcpRequestsOnThePortsOfItsSettings()
		{
			int http = FreePort();
			int tcpip = FreePort();
			var server = StartServer(http, tcpip);
			try
			{
				Assert.Equal(">/a<olleh", Helper.SendXmlHttp("http://127.0.0.1:" + http + "/", "hello<a/>"));
				// "tcp" reversed gives "pct".
				Assert.Equal("pct", Helper.SendXmlTcp("127.0.0.1", tcpip, "tcp"));
			}
			finally
			{
				server.Stop();
			}
		}

		[Fact]
		public void AnAnswerCutShortInItsHeaderEndsInAnError()
		{
			var peer = new TcpListener(IPAddress.Loopback, 0);
			peer.Start();
			int port = ((IPEndPoint)peer.LocalEndpoint).Port;
			var answer = System.Threading.Tasks.Task.Run(() =>
			{
				using (Socket socket = peer.AcceptSocket())
				{
					// Reads up to 64 bytes of the request, then sends four zero bytes and closes,
					// so the answer's header is cut short.
					socket.Receive(new byte[64]);
					socket.Send(new byte[4]);
				}
			});
			try
			{
				// Runs on a task so that a hang shows up as Wait returning false after 10 seconds
				// instead of blocking the test.
				var ask = System.Threading.Tasks.Task.Run(() => Assert.Throws<EndOfStreamException>(() => Helper.SendXmlTcp("127.0.0.1", port, "tcp")));
				Assert.True(ask.Wait(10000));
			}
			finally
			{
				peer.Stop();
			}
		}

		[Fact]
		public void OnlyTheConfiguredListenersStart()
		{
			int tcpip = FreePort();
			var server = StartServer(0, tcpip);
			try
			{
				Assert.False(server.Listens(Protocol.Http));
				Assert.True(server.Listens(Protocol.Tcp));
			}
			finally
			{
				server.Stop();
			}
		}
	}
}
