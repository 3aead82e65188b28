using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.Text;
using System.Threading;
using TalvoNix.LormeZa.Service;
using TalvoNix.NetworkServices.Common;
using TalvoNix.WebServices;
using Xunit;

namespace TalvoNix.LormeZa.Service.Tests
{
	/// <summary>One HTTP request the fake cloud received.</summary>
	public class Hit
	{
		public string Method, Path, Query;
		public NameValueCollection Headers;
		public byte[] Body;
		/// <summary>
		/// Decodes Body as UTF-8 on every read; WaitFor searches this text.
		/// </summary>
		public string Text => Encoding.UTF8.GetString(Body);
	}

	/// <summary>
	/// The cloud platform, the data provider and the Estimate API as the App.config names them, all
	/// on 127.0.0.1: an HttpListener that answers each path from Routes, and a WCF host of
	/// IInputDataTransferService that records each call and answers through Answer.
	/// </summary>
	public sealed class FakeCloud : IDisposable
	{
		public readonly ConcurrentQueue<Hit> Hits = new ConcurrentQueue<Hit>();
		/// <summary>
		/// Keys are paths without a trailing slash, as Listen trims them; a path with no route is
		/// answered 500 with the text "failed".
		/// </summary>
		public readonly ConcurrentDictionary<string, Func<Hit, string>> Routes = new ConcurrentDictionary<string, Func<Hit, string>>();
		public readonly FakeApi Api = new FakeApi();
		/// <summary>Answers with chunked transfer, without a Content-Length.</summary>
		public bool Chunked;
		private readonly HttpListener mListener = new HttpListener();
		private readonly ServiceHost mHost;

		public FakeCloud()
		{
			// The ports are fixed so the service's configured addresses reach these fakes; a
			// second FakeCloud in the same process could not take the same prefix while this one
			// listens.
			mListener.Prefixes.Add("http://127.0.0.1:48731/");
			mListener.Start();
			// A background thread, so it does not keep the test process alive; Listen ends once
			// Dispose closes the listener.
			new Thread(Listen) { IsBackground = true }.Start();

			// Passing an instance rather than a type makes WCF require InstanceContextMode.Single,
			// which FakeApi declares.
			mHost = new ServiceHost(Api, new Uri("http://127.0.0.1:48732/DataTransfer"));
			mHost.AddServiceEndpoint(typeof(IInputDataTransferService), new BasicHttpBinding(), "");
			mHost.Open();
		}

		public void Reset()
		{
			while (Hits.TryDequeue(out _)) { }
			Routes.Clear();
			Chunked = false;
			// Answer is only set by FakeApi.Reset, so Reset must run before the service calls the
			// API.
			Api.Reset();
		}

		/// <summary>
		/// Hits are kept in arrival order, so the result lists the matching requests oldest first.
		/// </summary>
		public Hit[] HitsOn(string path) => Hits.Where(h => h.Path == path).ToArray();

		/// <summary>
		/// Polls up to 100 times at 50 ms, about 5 seconds; the default empty text matches any
		/// body, because Contains("") is true.
		/// </summary>
		public Hit WaitFor(string path, string containing = "")
		{
			for (int i = 0; i < 100; i++)
			{
				Hit hit = HitsOn(path).FirstOrDefault(h => h.Text.Contains(containing));
				if (hit != null)
					return hit;
				Thread.Sleep(50);
			}
			throw new TimeoutException("nothing posted to " + path);
		}

		private void Listen()
		{
			while (mListener.IsListening)
			{
				HttpListenerContext context;
				// GetContext throws once Dispose closes the listener, and returning ends the loop.
				try { context = mListener.GetContext(); }
				catch (Exception) { return; }

				var body = new MemoryStream();
				context.Request.InputStream.CopyTo(body);
				var hit = new Hit
				{
					Method = context.Request.HttpMethod,
					Path = context.Request.Url.AbsolutePath.TrimEnd('/'),
					Query = Uri.UnescapeDataString(context.Request.Url.Query),
					Headers = context.Request.Headers,
					Body = body.ToArray()
				};
				Hits.Enqueue(hit);

				string answer = Routes.TryGetValue(hit.Path, out var route) ? route(hit) : null;
				// No route, or a route returning null, gives status 500 and the body "failed".
				context.Response.StatusCode = answer == null ? 500 : 200;
				byte[] bytes = Encoding.UTF8.GetBytes(answer ?? "failed");
				// Chunked answers carry no Content-Length, so clients must read to the end of the
				// stream.
				if (Chunked)
					context.Response.SendChunked = true;
				else
					context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
				context.Response.Close();
			}
		}

		public void Dispose()
		{
			// Closing the listener stops Listen; closing the host ends the WCF endpoint.
			mListener.Close();
			mHost.Close();
		}
	}

	public class ApiCall
	{
		public string Operation, JobCode;
		public DataContractObject[] Objects;
	}

	/// <summary>
	/// ConcurrencyMode.Multiple lets calls run at once, hence the concurrent queue;
	/// IncludeExceptionDetailInFaults returns exception details to the caller.
	/// </summary>
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
	public class FakeApi : IInputDataTransferService
	{
		public readonly ConcurrentQueue<ApiCall> Calls = new ConcurrentQueue<ApiCall>();
		/// <summary>Answers an operation; throwing a FaultException refuses it.</summary>
		public Func<ApiCall, string> Answer;

		public void Reset()
		{
			while (Calls.TryDequeue(out _)) { }
			Answer = call => "<Result />";
		}

		private string Record(string operation, string jobCode, DataContractObject[] objects)
		{
			// A null object array is recorded as empty, so tests can check Objects.Length.
			var call = new ApiCall { Operation = operation, JobCode = jobCode, Objects = objects ?? new DataContractObject[0] };
			Calls.Enqueue(call);
			return Answer(call);
		}

		/// <summary>
		/// Only the operation name, job code and objects are recorded; referenced data, transaction
		/// metadata and options are ignored.
		/// </summary>
		public string InsertObjects(string jobCode, DataContractObject[] objects, List<DataContractObject> referencedData, ref List<NameValuePair> transactionMetadata, NameValuePair[] options)
			=> Record("Insert", jobCode, objects);

		public string UpdateObjects(string jobCode, DataContractObject[] objects, List<DataContractObject> referencedData, ref List<NameValuePair> transactionMetadata, NameValuePair[] options)
			=> Record("Update", jobCode, objects);

		public string InsertOrUpdateObjects(string jobCode, DataContractObject[] objects, List<DataContractObject> referencedData, ref List<NameValuePair> transactionMetadata, NameValuePair[] options)
			=> Record("InsertOrUpdate", jobCode, objects);

		public string DeleteObjects(string jobCode, DataContractObject[] objects, ref List<NameValuePair> transactionMetadata, NameValuePair[] options)
			=> Record("Delete", jobCode, objects);
	}

	/// <summary>A server proxy that hands requests straight to its registered consumers.</summary>
	class LoopProxy : BaseServerProxy
	{
		/// <summary>
		/// Outgoing requests are dropped.
		/// </summary>
		protected override void EnqueueOutgoing(IRequest request, bool isLocal) { }
	}

	/// <summary>
	/// xUnit creates one FakeCloud for every class marked [Collection("Cloud")] and disposes it
	/// after the last of them.
	/// </summary>
	[CollectionDefinition("Cloud")]
	public class CloudCollection : ICollectionFixture<FakeCloud> { }

	static class Service
	{
		/// <summary>Sends one request to the LormeZa consumer, as a client of the request bus does, and gives its answer.</summary>
		public static object Call(string method, params object[] args)
		{
			// A new proxy for each call, so no consumer state carries over between calls.
			var proxy = new LoopProxy();
			proxy.RegisterConsumers(new HdWebServerBootstrapRequestConsumer());
			try
			{
				// The WorkRequest names the consumer method and carries its arguments.
				var request = new Request(proxy.ClientUID, typeof(HdWebServerBootstrapRequestConsumer).FullName, false, null, null, null, null)
				{
					Data = new WorkRequest(null, method, null, null, args)
				};
				return proxy.Send(request, true);
			}
			finally
			{
				// Runs even when Send throws, with a 1000 ms timeout.
				proxy.Shutdown(1000);
			}
		}
	}
}
