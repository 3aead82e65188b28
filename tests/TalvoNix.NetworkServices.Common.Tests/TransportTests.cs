/*
 * Exercises TCPSocketConnection and RequestSerializer over loopback, along with how Request builds
 * responses. The first test joins a listening and an outgoing connection and pushes each side's
 * received requests into a queue. It then checks a request and its answer round-trip with every
 * field, each preceded by a raw keep-alive frame. The remaining tests check that Send needs an
 * open send transaction and how ResponseUID carries through a chain of responses.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using TalvoNix.NetworkServices.Common;
using Xunit;

namespace TalvoNix.NetworkServices.Common.Tests
{
	public class TransportTests
	{
		/// <summary>
		/// Sent as one raw 16-byte frame; the receiver is expected to raise OnReceiveData for it
		/// with nothing added to the queue.
		/// </summary>
		static readonly byte[] KeepAlive = new Guid("{6CB6B3A9-929D-4eba-8452-30F8AFFA63F5}").ToByteArray();

		[Fact]
		public void TwoConnectionsOnLoopbackExchangeFramedRequestsAndKeepAlives()
		{
			int port = Ports.Free();
			var toServer = new BlockingCollection<IRequest>();
			var toClient = new BlockingCollection<IRequest>();
			ITransport accepted = null;

			var listener = new TCPSocketConnection(TransportConnectionType.Listening, null, port, null);
			listener.OnConnectionCreated += (l, connection) =>
			{
				accepted = connection;
				connection.OnReceiveData += (c, marker, uid) => toServer.Add(RequestSerializer.Receive(c, marker, uid));
			};
			Assert.True(listener.Connect(true));

			var client = new TCPSocketConnection(TransportConnectionType.Outgoing, "127.0.0.1", port, null);
			client.OnReceiveData += (c, marker, uid) => toClient.Add(RequestSerializer.Receive(c, marker, uid));
			try
			{
				Assert.True(client.Connect(true));

				// A keep-alive is a whole message: it raises nothing and the next frame still reads.
				client.BeginSendTransaction();
				client.Send(KeepAlive, 0, 16);
				client.EndSendTransaction();

				var request = new Request(Guid.NewGuid(), "LoadJobRequest", false, null, new[] { Guid.NewGuid() }, new[] { Guid.NewGuid() }, null);
				request.Data = new PointData(7, "seven");
				request.AppendDataValue("Table", new Hashtable { { "a", 1 } });
				// A null value is sent as well; the checks below show the rest of the frame still
				// decodes.
				request.AppendDataValue("Nothing", null);
				RequestSerializer.Send(client, request);

				Assert.True(toServer.TryTake(out var got, 5000));
				Assert.Equal(request.UID, got.UID);
				Assert.Equal("LoadJobRequest", got.Type);
				// RecipientUIDs was null when built and comes back null; the other UID arrays come
				// back equal.
				Assert.Null(got.RecipientUIDs);
				Assert.Equal(request.ResponseRecipientUIDs, got.ResponseRecipientUIDs);
				Assert.Equal(request.JobsRequired, got.JobsRequired);
				Assert.Equal(7, ((PointData)got.Data).X);
				Assert.Equal("seven", ((PointData)got.Data).Name);
				Assert.Equal(1, ((Hashtable)got.GetDataValue("Table"))["a"]);
				// Only the request arrived, so the keep-alive frame produced nothing.
				Assert.Equal(0, toServer.Count);

				// The answer goes back the other way, after a keep-alive from the server side.
				accepted.BeginSendTransaction();
				accepted.Send(KeepAlive, 0, 16);
				accepted.EndSendTransaction();
				IRequest answer = got.CreateResponse("LoadJobResponse");
				answer.Data = 42;
				RequestSerializer.Send(accepted, answer);

				Assert.True(toClient.TryTake(out var reply, 5000));
				Assert.Equal("LoadJobResponse", reply.Type);
				Assert.Equal(request.UID, reply.ResponseUID);
				Assert.Equal(42, reply.Data);
			}
			finally
			{
				client.Disconnect();
				listener.Disconnect();
			}
		}

		[Fact]
		public void SendOutsideASendTransactionIsRefused()
		{
			var client = new TCPSocketConnection(TransportConnectionType.Outgoing, "127.0.0.1", Ports.Free(), null);
			// Assert.Throws matches the exact type, so this requires a plain Exception, not a
			// subclass.
			Assert.Throws<Exception>(() => client.Send(KeepAlive, 0, 16));
		}

		[Fact]
		public void AResponseKeepsTheResponseUidOfTheRequestItAnswers()
		{
			var requestor = Guid.NewGuid();
			var client = Guid.NewGuid();
			var save = new Request(requestor, "SaveJobRequest", false, null, new[] { client }, new[] { Guid.NewGuid() }, null);
			// A fresh request's ResponseUID is its own UID.
			Assert.Equal(save.UID, save.ResponseUID);

			IRequest store = save.CreateResponse("StoreJobStateRequest");
			IRequest saved = store.CreateResponse("SaveJobResponse");

			// A response to a response keeps the first request's UID, its requestor and its jobs,
			// and goes to the first request's response recipients.
			Assert.Equal(save.UID, store.ResponseUID);
			Assert.Equal(save.UID, saved.ResponseUID);
			Assert.Equal(new[] { client }, saved.RecipientUIDs);
			Assert.Equal(save.JobsRequired, saved.JobsRequired);
			Assert.Equal(requestor, saved.RequestorUID);
		}
	}
}
