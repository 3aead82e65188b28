using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Elralia.Logger.Tests
{
	public class LogTests
	{
		/// <summary>
		/// The message goes to the log service's Logs address as a post of its own. The test's
		/// App.config turns the local file log off (its folder is made from a Windows code base).
		/// </summary>
		[Fact]
		public async Task AMessageIsPostedToTheLogService()
		{
			HttpListener service = new HttpListener();
			int port = FreePort();
			service.Prefixes.Add("http://127.0.0.1:" + port + "/");
			service.Start();
			try
			{
				Guid logUid = Guid.NewGuid();
				Task<HttpListenerContext> received = service.GetContextAsync();

				Log.LogMessageAsync("http://127.0.0.1:" + port, "Estimate", @"ELRA\anna", logUid, "Error", @"C:\Jobs\Road-1 is locked");

				Assert.True(received.Wait(10000));
				HttpListenerContext context = received.Result;
				string body = new System.IO.StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
				context.Response.Close();
				Assert.Equal("POST", context.Request.HttpMethod);
				Assert.Equal("/Logs", context.Request.Url.AbsolutePath);
				Assert.Contains("'UserId'          : 'ELRA\\\\anna'", body);
				Assert.Contains("'LogUid'          : '" + logUid + "'", body);
				Assert.Contains("'Message'         : 'C:\\\\Jobs\\\\Road-1 is locked'", body);
			}
			finally
			{
				service.Stop();
			}
		}

		private static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}
	}
}
