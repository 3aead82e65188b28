/*
 * Runs the data provider server in its own application domain and sends it XML work orders over
 * HTTP. DataProviderFixture picks a free loopback port, writes a configuration file naming it and
 * creates the domain with that file. It then asks DataProviderHost, marshalled by reference into
 * that domain, to start the configuration, the local request bus, the factories and the server.
 * xUnit builds one fixture for DataProviderServiceTests and shares it across all its tests, whose
 * Ask calls go to that one server. Dispose stops the server and then unloads the domain.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using System.Xml.Linq;
using TalvoNix.CostItemServices;
using TalvoNix.DataFoundationServices;
using TalvoNix.JobProgressServices;
using TalvoNix.JobServices;
using TalvoNix.JobServices.Windows.Tests;
using TalvoNix.NetworkServices.BidBuild.Common;
using TalvoNix.UserInterface;
using TalvoNix.MiteTec.Service;
using TalvoNix.PayItemServices.Budget;
using TalvoNix.ResourceServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.MiteTec.SimpleServer;
using TalvoNix.UtilityServices.Configuration;
using Xunit;

namespace TalvoNix.MiteTec.Tests
{
	/// <summary>
	/// Starts the data provider (DataProviderServer) as its service does once the application is initialized, in an
	/// application domain whose configuration file sets its http port, as the service's .config does.
	/// Without a database the factories are started as the start-up (015 ApplicationInitializer) does, in its order.
	/// </summary>
	public class DataProviderHost : MarshalByRefObject
	{
		/// <summary>
		/// Runs inside the created domain, so its static configuration, factories and server are
		/// kept apart from the test domain's.
		/// </summary>
		public void Start()
		{
			AppConfiguration.SetCommandLineOptions(new[] { "UseConfigFile=false" });
			AppConfiguration.Initialize(LicenseUsage.None, false, "TalvoNix.MiteTec.Tests.log", out bool _);
			// The service's hidden main form, and its business object thread joined to a request bus whose
			// requests go to the local request processor (in place of the BID-BUILD server connection).
			Form mainDialog = new Form();
			// Reading Handle creates the window handle on this thread without showing the form, so
			// GuiThreadInvoker is given a form that already has a handle.
			IntPtr handle = mainDialog.Handle;
			GuiThreadInvoker.Initialize(mainDialog);
			BusinessObjectRequestProcessor.Initialize(null);
			IBidBuildServerProxy proxy = LocalServerProxy.Create();
			BusinessObjectRequestManager.Initialize(proxy);
			proxy.RegisterConsumers(BusinessObjectRequestProcessor.Instance);
			DeletedObjectFactory.Initialize();
			// The factories start in the start-up's order after the request bus is joined, and the
			// server starts only after all of them are in place.
			JobFactory.Initialize();
			CostCurveFactory.Initialize();
			CostCurvePointFactory.Initialize();
			UserTagFactory.Initialize();
			UnitOfMeasureFactory.Initialize();
			CurrencyFactory.Initialize();
			AccountFactory.Initialize();
			ContactFactory.Initialize();
			FuelCostFactory.Initialize();
			ResourceFactory.Initialize();
			ResourceAssemblyFactory.Initialize();
			ResourceAssemblyMemberFactory.Initialize();
			EmploymentFactory.Initialize();
			CostItemFactory.Initialize();
			ProgressItemFactory.Initialize();
			ProgressItemDetailFactory.Initialize();
			ProgressItemDetailExpenseFactory.Initialize();
			ChangeFactory.Initialize();
			BudgetChangeDetailFactory.Initialize();
			DataProviderServer.Instance.Start();
		}

		public void Stop()
		{
			DataProviderServer.Instance.Stop();
		}

		/// <summary>The element that the service's XmlUtility writes for a string attribute.</summary>
		public string WriteAttribute(string text)
		{
			// Runs in the host domain; the string result crosses back to the caller's domain.
			return new XElement("Item", text.AsXmlAttribute("Name")).ToString();
		}
	}

	public sealed class DataProviderFixture : IDisposable
	{
		public readonly string Url;
		private readonly AppDomain mDomain;
		private readonly DataProviderHost mHost;

		public DataProviderFixture()
		{
			// Port 0 lets the system choose a free loopback port. The listener is stopped at once
			// so the server can bind that port.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();

			string config = Path.Combine(Path.GetTempPath(), "MiteTecTests-" + Guid.NewGuid().ToString("N") + ".config");
			// The server reads its port from the http key in appSettings.
			File.WriteAllText(config, "<?xml version=\"1.0\"?><configuration><appSettings><add key=\"http\" value=\"" + port + "\"/></appSettings></configuration>");
			var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config };
			mDomain = AppDomain.CreateDomain("MiteTec", null, setup);
			// Creates the host in the new domain and returns a proxy to it, so Start and the later
			// calls run there.
			mHost = (DataProviderHost)mDomain.CreateInstanceAndUnwrap(typeof(DataProviderHost).Assembly.FullName, typeof(DataProviderHost).FullName);
			mHost.Start();
			// The file is deleted once Start has returned.
			File.Delete(config);
			Url = "http://127.0.0.1:" + port + "/";
		}

		public XElement Ask(string requestType, string entityName)
		{
			// The request is a bare work order with empty Parameters; the method returns the
			// answer's root element.
			string answer = Helper.SendXmlHttp(Url, "<IntegrationWorkOrder RequestType=\"" + requestType + "\" EntityName=\"" + entityName + "\"><Parameters /></IntegrationWorkOrder>");
			// The answer is UTF-8 with its byte order mark.
			return XDocument.Parse(answer.TrimStart('\uFEFF')).Root;
		}

		public string WriteAttribute(string text)
		{
			return mHost.WriteAttribute(text);
		}

		public void Dispose()
		{
			mHost.Stop();
			// Stops the server first, while its domain still exists.
			AppDomain.Unload(mDomain);
		}
	}

	public class DataProviderServiceTests : IClassFixture<DataProviderFixture>
	{
		private static readonly XNamespace Xs = "http://www.w3.org/2001/XMLSchema";
		private readonly DataProviderFixture mService;

		public DataProviderServiceTests(DataProviderFixture service)
		{
			mService = service;
		}

		[Fact]
		public void EntityListNamesEveryEntityWithTheSchemaOfItsTables()
		{
			XElement list = mService.Ask("GetData", "EntityList");

			var names = list.Descendants("EntityDescriptor").Select(d => (string)d.Element("Name")).ToList();
			// The entity list describes itself as its first entry.
			Assert.Equal("EntityList", names.First());
			Assert.Contains("Forecast", names);
			Assert.Contains("ActualResources", names);

			XElement projectTable = list.Descendants("EntityDescriptor").Single(d => (string)d.Element("Name") == "ProjectList").Descendants("Table").Single();
			Assert.Equal("Project", (string)projectTable.Element("Name"));
			XElement code = projectTable.Descendants("Field").Single(f => (string)f.Element("Name") == "Code");
			Assert.Equal("System.String", (string)code.Element("DataType"));
			// MaxLength is read as an int; a positive value shows the column's length is carried
			// into the schema.
			Assert.True((int)code.Element("MaxLength") > 0);
		}

		[Fact]
		public void AssemblyMembersAreListedWithTheirAssemblyInTheCurrentEstimate()
		{
			XElement list = mService.Ask("GetData", "EntityList");

			var tables = list.Descendants("EntityDescriptor").Single(d => (string)d.Element("Name") == "CurrentEstimate")
				.Descendants("Table").Select(t => (string)t.Element("Name")).ToList();
			Assert.Contains("ResourceAssembly", tables);
			Assert.Contains("ResourceAssemblyMember", tables);
		}

		[Fact]
		public void StringAttributesReadBackAsTheirText()
		{
			// The ampersand and angle brackets must be escaped when written and come back
			// unchanged when parsed.
			XElement item = XElement.Parse(mService.WriteAttribute("a & b <c>"));

			Assert.Equal("a & b <c>", (string)item.Attribute("Name"));
		}

		[Fact]
		public void SchemaRequestsAnswerWithTheXsdOfTheAnswer()
		{
			XElement entityList = mService.Ask("GetSchema", "EntityList");
			// GetSchema answers with an XML Schema document whose top-level elements name the
			// answer's root.
			Assert.Equal(Xs + "schema", entityList.Name);
			Assert.Contains(entityList.Elements(Xs + "element"), e => (string)e.Attribute("name") == "EntityDescriptorList");

			XElement projectList = mService.Ask("GetSchema", "ProjectList");
			Assert.Contains(projectList.Elements(Xs + "element"), e => (string)e.Attribute("name") == "root");
		}

		/// <summary>
		/// No BidMaster is loaded here, so listing the jobs fails: the answer still comes as the
		/// response document, with the error status and the error's message.
		/// </summary>
		[Fact]
		public void AProjectListThatFailsIsAnsweredWithTheErrorStatus()
		{
			XElement answer = mService.Ask("GetData", "ProjectList");

			// The error answer is still the usual root, with StatusCode 500 and a Message, and
			// without the ProjectList element.
			Assert.Equal("root", answer.Name.LocalName);
			Assert.Equal("500", (string)answer.Element("StatusCode"));
			Assert.NotEmpty(answer.Elements("Message"));
			Assert.Null(answer.Element("ProjectList"));
		}

		[Fact]
		public void UnknownRequestsAnswerWithAnEmptyRoot()
		{
			// Both an unknown request type and an unknown entity name get an empty root.
			Assert.Equal("<root />", mService.Ask("Delete", "EntityList").ToString());
			Assert.Equal("<root />", mService.Ask("GetData", "NoSuchEntity").ToString());
		}
	}
}
