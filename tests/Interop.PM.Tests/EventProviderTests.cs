using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using PM;
using Xunit;

#pragma warning disable 618 // UCOMI* are the interfaces the event provider is written against.

namespace Interop.PM.Tests
{
	/// <summary>
	/// The scheduling program's COM server (PM.Application) runs on Windows only. These tests hand the
	/// event provider a connection point container that keeps the advised sinks, and raise the
	/// application's events on them as the server would.
	/// </summary>
	public class EventProviderTests
	{
		private class ConnectionPoint : UCOMIConnectionPoint, UCOMIConnectionPointContainer
		{
			public Guid RequestedIid;
			public readonly Dictionary<int, IApplicationEvents> Sinks = new Dictionary<int, IApplicationEvents>();
			private int mNextCookie = 100;

			public void FindConnectionPoint(ref Guid riid, out UCOMIConnectionPoint ppCP) { RequestedIid = riid; ppCP = this; }
			public void Advise(object pUnkSink, out int pdwCookie) { pdwCookie = mNextCookie++; Sinks.Add(pdwCookie, (IApplicationEvents)pUnkSink); }
			public void Unadvise(int dwCookie) { Sinks.Remove(dwCookie); }
			public void EnumConnectionPoints(out UCOMIEnumConnectionPoints ppEnum) => throw new NotSupportedException();
			public void GetConnectionInterface(out Guid pIID) => throw new NotSupportedException();
			public void GetConnectionPointContainer(out UCOMIConnectionPointContainer ppCPC) => throw new NotSupportedException();
			public void EnumConnections(out UCOMIEnumConnections ppEnum) => throw new NotSupportedException();
		}

		private static IApplicationEvents_Event NewProvider(ConnectionPoint server)
		{
			Type providerType = typeof(IApplicationEvents_Event).Assembly.GetType("PM.IApplicationEvents_EventProvider");
			return (IApplicationEvents_Event)Activator.CreateInstance(providerType, server);
		}

		[Fact]
		public void Events_ReachTheirHandlersThroughOneSinkEach_AndRefValuesGoBack()
		{
			var server = new ConnectionPoint();
			IApplicationEvents_Event events = NewProvider(server);
			string seenTab = null;
			IApplicationEvents_OnTabChangeEventHandler onTabChange = (ref string tab) => { seenTab = tab; tab = "Activities"; };
			int rowChanges = 0;
			IApplicationEvents_OnRowChangeEventHandler onRowChange = () => rowChanges++;

			events.OnTabChange += onTabChange;
			events.OnRowChange += onRowChange;
			events.OnRowDeleteRequest += (ref bool cancel, ref object table) => cancel = "TASK".Equals(table);

			Assert.Equal(typeof(IApplicationEvents).GUID, server.RequestedIid);
			Assert.Equal(3, server.Sinks.Count);
			string newTab = "WBS";
			bool cancelDelete = false;
			object tableName = "TASK";
			foreach (IApplicationEvents sink in server.Sinks.Values)
			{
				sink.OnTabChange(ref newTab);
				sink.OnRowChange();
				sink.OnRowDeleteRequest(ref cancelDelete, ref tableName);
				sink.OnTerminate();
			}
			Assert.Equal("WBS", seenTab);
			Assert.Equal("Activities", newTab);
			Assert.Equal(1, rowChanges);
			Assert.True(cancelDelete);

			// Removing one handler disconnects only its own sink.
			events.OnTabChange -= onTabChange;
			Assert.Equal(2, server.Sinks.Count);
			events.OnTabChange -= onTabChange;
			Assert.Equal(2, server.Sinks.Count);
			foreach (IApplicationEvents sink in server.Sinks.Values)
				sink.OnRowChange();
			Assert.Equal(2, rowChanges);
		}

		[Fact]
		public void RemovingAHandlerBeforeAnyAddIsIgnored()
		{
			var server = new ConnectionPoint();
			IApplicationEvents_Event events = NewProvider(server);

			events.OnRowChange -= () => { };

			Assert.Empty(server.Sinks);
		}
	}
}
