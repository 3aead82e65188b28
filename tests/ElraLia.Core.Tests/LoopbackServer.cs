/*
 * One-shot HTTP server for tests. The constructor starts listening and at once starts Serve, whose
 * task is exposed as Received, so a test reads Port, sends one request and then awaits Received.
 * Serve accepts a single client, optionally wraps it in TLS, reads the head byte by byte up to the
 * blank line, and answers an interim 100 Continue when the head asks for it. It then reads exactly
 * Content-Length body bytes, replies 200 with the given answer, and returns the head and body.
 * Dispose stops the listener, so no further client is accepted.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace ElraLia.Core.Tests
{
	/// <summary>
	/// A web server on 127.0.0.1 that takes one request, plain or over TLS with the test certificate
	/// localhost.pfx (made for 127.0.0.1 only), and answers 200 with the given body.
	/// </summary>
	internal sealed class LoopbackServer : IDisposable
	{
		public static readonly X509Certificate2 Certificate = new X509Certificate2(
			Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "localhost.pfx"), "");

		/// <summary>
		/// Port 0 lets the operating system pick a free loopback port, which Port reads back after
		/// Start.
		/// </summary>
		private readonly TcpListener mListener = new TcpListener(IPAddress.Loopback, 0);

		public LoopbackServer(bool tls, byte[] answer)
		{
			mListener.Start();
			Received = Serve(tls, answer);
		}

		public int Port => ((IPEndPoint)mListener.LocalEndpoint).Port;

		/// <summary>The request line and headers, and the body.</summary>
		public Task<Tuple<string, byte[]>> Received { get; }

		private async Task<Tuple<string, byte[]>> Serve(bool tls, byte[] answer)
		{
			using (TcpClient client = await mListener.AcceptTcpClientAsync())
			{
				Stream stream = client.GetStream();
				if (tls)
				{
					SslStream ssl = new SslStream(stream);
					// Only TLS 1.2 is offered, no client certificate is asked for, and revocation
					// is not checked.
					await ssl.AuthenticateAsServerAsync(Certificate, false, SslProtocols.Tls12, false);
					stream = ssl;
				}

				StringBuilder head = new StringBuilder();
				while (!head.ToString().EndsWith("\r\n\r\n"))
					head.Append((char)stream.ReadByte());
				if (head.ToString().IndexOf("Expect: 100-continue", StringComparison.OrdinalIgnoreCase) >= 0)
					Write(stream, "HTTP/1.1 100 Continue\r\n\r\n");

				// Without a Content-Length header the length stays 0 and the body is returned
				// empty; for example, "Content-Length: 5" gives a 5-byte body.
				int length = 0;
				foreach (string line in head.ToString().Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
					if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
						length = int.Parse(line.Substring("Content-Length:".Length).Trim());
				byte[] body = new byte[length];
				// ReadAsync may return fewer bytes than asked, so the loop runs until all length
				// bytes are in.
				for (int read = 0; read < length; )
					read += await stream.ReadAsync(body, read, length - read);

				Write(stream, "HTTP/1.1 200 OK\r\nContent-Length: " + answer.Length + "\r\nConnection: close\r\n\r\n");
				stream.Write(answer, 0, answer.Length);
				stream.Flush();
				return Tuple.Create(head.ToString(), body);
			}
		}

		private static void Write(Stream stream, string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
			stream.Flush();
		}

		public void Dispose()
		{
			mListener.Stop();
		}
	}
}
