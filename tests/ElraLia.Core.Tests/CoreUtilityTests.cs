using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Win32;
using Xunit;

namespace ElraLia.Core.Tests
{
	public class CoreUtilityTests
	{
		/// <summary>
		/// Each call makes a new GUID directory, so two calls with the same name give different
		/// paths. For example, source and destination in AMovedFileStaysAtItsDestination are both
		/// estimate.dat but in separate folders. The directory is not created here.
		/// </summary>
		private static string TempPath(string name)
		{
			return Path.Combine(Path.GetTempPath(), "ElraLia.Core.Tests-" + Guid.NewGuid().ToString("N"), name);
		}

		/// <summary>
		/// Runs the work as a window's thread runs it (ProgressFormDownUp reports to one): each await
		/// comes back to the thread that began.
		/// </summary>
		private sealed class OneThreadContext : SynchronizationContext
		{
			/// <summary>
			/// Holds each posted callback with its state until Run's loop takes it.
			/// </summary>
			private readonly BlockingCollection<Tuple<SendOrPostCallback, object>> mQueue = new BlockingCollection<Tuple<SendOrPostCallback, object>>();

			/// <summary>
			/// Queues the callback instead of running it, so a continuation waits until the thread
			/// inside Run picks it up.
			/// </summary>
			public override void Post(SendOrPostCallback d, object state) => mQueue.Add(Tuple.Create(d, state));

			public static void Run(Func<Task> work)
			{
				SynchronizationContext previous = Current;
				OneThreadContext context = new OneThreadContext();
				SetSynchronizationContext(context);
				try
				{
					Task task = work();
					// The continuation runs on the default scheduler rather than this context,
					// because the loop below is blocked waiting. Completing the queue ends the
					// consuming enumeration, and without it the foreach would never return.
					task.ContinueWith(done => context.mQueue.CompleteAdding(), TaskScheduler.Default);
					// Runs callbacks in the order they were posted, blocking while the queue is
					// empty.
					foreach (Tuple<SendOrPostCallback, object> item in context.mQueue.GetConsumingEnumerable())
						item.Item1(item.Item2);
					// Rethrows the task's own exception rather than an AggregateException, so
					// Assert.Throws sees HttpRequestException directly.
					task.GetAwaiter().GetResult();
				}
				finally
				{
					// Restores the caller's context even when the work throws.
					SetSynchronizationContext(previous);
				}
			}
		}

		/// <summary>An authorization holding the token that AcquireAuthorization keeps, as a full header value.</summary>
		private static HTTPSAuthorization Authorized()
		{
			HTTPSAuthorization auth = new HTTPSAuthorization();
			// The stored value carries the Bearer scheme, matching the exact header line the tests
			// look for.
			typeof(HTTPSAuthorization).GetField("mToken", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(auth, "Bearer estimate-token");
			return auth;
		}

		[Fact]
		public async Task PersistedCacheKeepsTheValueEncryptedOnDiskAndReadsItBack()
		{
			DirectoryInfo directory = new DirectoryInfo(TempPath("cache"));
			PersistedMemCache cache = new PersistedMemCache(directory, null, null);
			// A 32-byte key holding bytes 1 to 32.
			byte[] key = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
			string name = "estimate" + Guid.NewGuid().ToString("N");

			await cache.Add(name, "Bridge over the Elra", null, key);
			cache.Remove(name); // the value is now only in its file

			Assert.Equal("Bridge over the Elra", await cache.Get<string>(name, key));
			// Single fails unless exactly one name.gz exists anywhere under the cache directory.
			FileInfo file = directory.GetFiles(name + ".gz", SearchOption.AllDirectories).Single();
			// Decompresses the file and checks that the plain text is absent, showing the value
			// was encrypted with the key.
			using (GZipStream gzip = new GZipStream(file.OpenRead(), CompressionMode.Decompress))
			using (MemoryStream stored = new MemoryStream())
			{
				gzip.CopyTo(stored);
				Assert.DoesNotContain("Bridge over the Elra", Encoding.UTF8.GetString(stored.ToArray()));
			}
		}

		[Fact]
		public async Task AValueAddedAgainReplacesTheOldOne()
		{
			PersistedMemCache cache = new PersistedMemCache(new DirectoryInfo(TempPath("cache")), null, null);
			string name = "estimate" + Guid.NewGuid().ToString("N");

			await cache.Add(name, "Rev 1", null);
			await cache.Add(name, "Rev 2", null);

			// Get returns the later value after the name was added twice.
			Assert.Equal("Rev 2", await cache.Get<string>(name));
		}

		[Fact]
		public void AMovedFileStaysAtItsDestination()
		{
			FileInfo source = new FileInfo(TempPath("estimate.dat"));
			source.Directory.Create();
			File.WriteAllText(source.FullName, "job data");
			FileInfo destination = new FileInfo(TempPath("estimate.dat"));

			FileSystem.MoveFile(new PromoteFileState { src = source, dst = destination });

			Assert.Equal("job data", File.ReadAllText(destination.FullName));
		}

		/// <summary>
		/// True exactly when the shortcut file is written under the Programs folder; every failure
		/// (here, under Mono: no Programs folder and no Windows Script Host) is returned as false.
		/// </summary>
		[Fact]
		public void AShortcutIsReportedMadeOnlyWhenItsFileIsWritten()
		{
			FileInfo exe = new FileInfo(TempPath("Estimate.exe"));
			string group = "ElraLia.Core.Tests-" + Guid.NewGuid().ToString("N");
			string programs = Environment.GetFolderPath(Environment.SpecialFolder.Programs);

			bool made = StartMenuServices.AddShortcut(group, "Estimate", exe, exe);

			// GetFolderPath returns an empty string when the folder does not exist, so the length
			// check keeps the expected path from being built on nothing. Made must match whether
			// programs\group\Estimate\Shortcut to Estimate.lnk exists.
			Assert.Equal(made, programs.Length > 0 && File.Exists(Path.Combine(programs, group, "Estimate", "Shortcut to Estimate.lnk")));
			// Removes the whole test group only when a shortcut was made.
			if (made)
				Directory.Delete(Path.Combine(programs, group), true);
		}

		[Fact]
		public void AKeyValueIsAddedThenUpdated()
		{
			// A fresh subkey per run, so earlier runs cannot affect the result.
			string subKey = @"Software\ElraLia.Core.Tests\" + Guid.NewGuid().ToString("N");
			try
			{
				Assert.True(RegistryServices.AddUpdateKeyValueName(RegistryView.Default, RegistryHive.CurrentUser, subKey, "Version", "12.1"));
				Assert.True(RegistryServices.AddUpdateKeyValueName(RegistryView.Default, RegistryHive.CurrentUser, subKey, "Version", "12.2"));
				Assert.True(RegistryServices.AddUpdateKeyValueName(RegistryView.Default, RegistryHive.CurrentUser, subKey, "Rate", 2.5));
				Assert.True(RegistryServices.AddUpdateKeyValueName(RegistryView.Default, RegistryHive.CurrentUser, subKey, "Rate", 3.75));

				using (RegistryKey key = Registry.CurrentUser.OpenSubKey(subKey))
				{
					Assert.Equal("12.2", key.GetValue("Version"));
					Assert.Equal(3.75, Convert.ToDouble(key.GetValue("Rate")));
				}
			}
			finally
			{
				// Passing false means no exception if the key was never created.
				Registry.CurrentUser.DeleteSubKeyTree(subKey, false);
			}
		}

		[Fact]
		public void AFileIsDownloadedFromTheServer()
		{
			// Bytes wrap modulo 256: for i = 20, 20 × 13 = 260, which is stored as 4.
			byte[] content = Enumerable.Range(0, 300000).Select(i => (byte)(i * 13)).ToArray();
			FileInfo destination = new FileInfo(TempPath("setup.exe"));
			using (LoopbackServer server = new LoopbackServer(false, content))
			using (HTTPSDownload download = new HTTPSDownload(Authorized(), CancellationToken.None))
			{
				// Awaits inside DownloadFile resume on this thread, as they would under a window.
				OneThreadContext.Run(() => download.DownloadFile(new DownloadInfo { Source = new Uri("http://127.0.0.1:" + server.Port + "/setup.exe"), Destination = destination }));

				// Result blocks until the server has recorded the request.
				Assert.StartsWith("GET /setup.exe ", server.Received.Result.Item1);
				Assert.Contains("\r\nAuthorization: Bearer estimate-token\r\n", server.Received.Result.Item1);
			}
			Assert.Equal(content, File.ReadAllBytes(destination.FullName));
		}

		[Fact]
		public void AFileIsDownloadedWhenItsAwaitsComeBackOnOtherThreads()
		{
			byte[] content = Enumerable.Range(0, 300000).Select(i => (byte)(i * 7)).ToArray();
			FileInfo destination = new FileInfo(TempPath("setup.exe"));
			using (LoopbackServer server = new LoopbackServer(false, content))
			using (HTTPSDownload download = new HTTPSDownload(new HTTPSAuthorization(), CancellationToken.None))
			{
				// The thread that began waits for the download, so every await comes back on another one.
				Task run = Task.Run(() => download.DownloadFile(new DownloadInfo { Source = new Uri("http://127.0.0.1:" + server.Port + "/setup.exe"), Destination = destination }).Wait());

				// A 30-second limit turns a deadlock into a test failure instead of a hang.
				Assert.True(run.Wait(30000), "the download did not end");
			}
			Assert.Equal(content, File.ReadAllBytes(destination.FullName));
		}

		/// <summary>
		/// The upload goes over https whatever address it is given: the server's certificate (the
		/// test's own, which nothing here trusts) is checked and refused, and the error reaches the
		/// caller.
		/// </summary>
		[Fact]
		public void AnUploadGoesOverHttpsAndIsRefusedByAServerNotTrusted()
		{
			FileInfo source = new FileInfo(TempPath("estimate.zip"));
			source.Directory.Create();
			File.WriteAllBytes(source.FullName, new byte[1000]);
			// The true flag gives the https server that nothing here trusts.
			using (LoopbackServer server = new LoopbackServer(true, new byte[0]))
			using (HTTPSUpload upload = new HTTPSUpload(new HTTPSAuthorization(), null, new Progress<ProgressState>()))
			{
				UploadInfo info = new UploadInfo { Source = source, Destination = new Uri("http://127.0.0.1:" + server.Port + "/httpdocs/uploads") };

				// Run rethrows the task's exception unwrapped, so the HttpRequestException is
				// caught here.
				HttpRequestException refused = Assert.Throws<HttpRequestException>(() => OneThreadContext.Run(() => upload.UploadFile(info)));

				Assert.IsType<AuthenticationException>(refused.InnerException);
				// The UploadInfo passed in now holds the https form of the address, with the same
				// port and path.
				Assert.Equal("https://127.0.0.1:" + server.Port + "/httpdocs/uploads", info.Destination.AbsoluteUri);
			}
		}

		/// <summary>
		/// With a token, the upload (given no progress sink) and the hash look-up send it to a server
		/// trusted here as their Authorization header.
		/// </summary>
		[Fact]
		public void ATokenGoesWithTheUploadAndTheHashLookUp()
		{
			FileInfo source = new FileInfo(TempPath("estimate.zip"));
			source.Directory.Create();
			File.WriteAllBytes(source.FullName, new byte[1000]);
			using (LoopbackServer server = new LoopbackServer(true, new byte[0]))
			using (HTTPSUpload upload = new HTTPSUpload(Authorized(), null))
			{
				// Must come before the upload so the handler accepts this server's certificate.
				TrustTheTestCertificate(upload);
				OneThreadContext.Run(() => upload.UploadFile(new UploadInfo { Source = source, Destination = new Uri("https://127.0.0.1:" + server.Port + "/uploads") }));
				Assert.Contains("\r\nAuthorization: Bearer estimate-token\r\n", server.Received.Result.Item1);
			}
			using (LoopbackServer server = new LoopbackServer(true, Encoding.ASCII.GetBytes("ab12")))
			using (HTTPSDownload download = new HTTPSDownload(Authorized(), CancellationToken.None))
			{
				TrustTheTestCertificate(download);
				// Even given an http address, the look-up reaches the server started with true,
				// just as the upload did. Result blocks until the returned text arrives.
				Assert.Equal("ab12", download.GetComponentHash(new Uri("http://127.0.0.1:" + server.Port + "/httpdocs/setup.sha1")).Result);
				Assert.StartsWith("GET /httpdocs/setup.sha1 ", server.Received.Result.Item1);
				Assert.Contains("\r\nAuthorization: Bearer estimate-token\r\n", server.Received.Result.Item1);
			}
		}

		/// <summary>Lets the client of an upload or download trust localhost.pfx alone.</summary>
		private static void TrustTheTestCertificate(object owner)
		{
			// Reads the private mClient field of whichever upload or download object is passed in.
			HttpClient client = (HttpClient)owner.GetType().GetField("mClient", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
			// _handler is HttpMessageInvoker's private field; the cast assumes the client was
			// built on an HttpClientHandler.
			HttpClientHandler handler = (HttpClientHandler)typeof(HttpMessageInvoker).GetField("_handler", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
			// Trust rests on equality with the test certificate alone, whatever chain errors are
			// reported; any other certificate is refused.
			handler.ServerCertificateCustomValidationCallback = (request, certificate, chain, errors) => certificate.Equals(LoopbackServer.Certificate);
		}
	}
}
