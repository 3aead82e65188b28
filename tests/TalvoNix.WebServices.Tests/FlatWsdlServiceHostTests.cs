/*
 * Runs FlatWsdlServiceHost with a test OutputService on a free local port and calls it through a
 * BasicHttpBinding channel. It then exports the endpoint's WSDL. The test needs one WSDL document
 * in WSNamespaces.HDNamespace whose schemas carry no xs:import and whose Contact type documents
 * CompanyName as "Company Name". The host is closed in finally even when an assert fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml.Schema;
using System.Xml.Linq;
using Xunit;

namespace TalvoNix.WebServices.Tests
{
    /// <summary>Test service: hands back one contact for the asked job.</summary>
    public class OutputService : IOutputDataTransferService
    {
        /// <summary>
        /// Returns a fixed job carrying the asked code and one contact; the other arguments are not
        /// used.
        /// </summary>
        public JobData GetObjectsByKey(string jobCode, string objectTypeName, ObjectReference matchingKeys,
                                       ref List<NameValuePair> transactionMetadata, NameValuePair[] options)
        {
            return new JobData { JobCode = jobCode, Contacts = new List<ContactData> { new ContactData { CompanyName = "Acme" } } };
        }
    }

    public class FlatWsdlServiceHostTests
    {
        static readonly XNamespace Xsd = "http://www.w3.org/2001/XMLSchema";

        /// <summary>
        /// Binding to port 0 lets the OS pick an unused port, and the listener is stopped at once
        /// so the service host can bind to that port.
        /// </summary>
        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void HostAnswersAndItsEndpointsExportOneWsdlWithSchemasAndPropertyDescriptions()
        {
            var address = new Uri("http://127.0.0.1:" + FreePort() + "/out");
            var host = new FlatWsdlServiceHost(typeof(OutputService), address);
            host.Open();
            try
            {
                var factory = new ChannelFactory<IOutputDataTransferService>(new BasicHttpBinding(), new EndpointAddress(address));
                var metadata = new List<NameValuePair>();
                // The ref metadata list and an empty options array are passed, as the contract's
                // signature requires.
                JobData job = factory.CreateChannel().GetObjectsByKey("J100", "Contact", null, ref metadata, new NameValuePair[0]);
                factory.Close();
                Assert.Equal("J100", job.JobCode);
                Assert.Equal("Acme", job.Contacts.Single().CompanyName);

                // Mono's WsdlExporter asks only contract, operation and binding parts for WSDL
                // extensions; the .NET one also asks the endpoint behaviors, as done here after it.
                var endpoint = host.Description.Endpoints.Single();
                var exporter = new WsdlExporter();
                exporter.ExportEndpoint(endpoint);
                foreach (var extension in endpoint.Behaviors.OfType<IWsdlExportExtension>())
                    extension.ExportEndpoint(exporter, null);

                // Only the document in the service's own namespace is checked; any other generated
                // documents are passed over.
                var wsdl = exporter.GeneratedWsdlDocuments.Cast<System.Web.Services.Description.ServiceDescription>()
                                   .Single(d => d.TargetNamespace == WSNamespaces.HDNamespace);
                var schemas = wsdl.Types.Schemas.Cast<XmlSchema>().ToList();
                Assert.Contains(schemas, s => s.TargetNamespace.StartsWith("http://schemas.datacontract.org/"));
                // No schema include may be an xs:import, so every schema has to sit inside this
                // one document.
                Assert.DoesNotContain(schemas.SelectMany(s => s.Includes.Cast<XmlSchemaObject>()), i => i is XmlSchemaImport);

                var text = new StringWriter();
                wsdl.Write(text);
                // The WSDL is written to text and parsed with LINQ to XML so the Contact complex
                // type can be found by name.
                var contact = XDocument.Parse(text.ToString()).Descendants(Xsd + "complexType").Single(t => (string)t.Attribute("name") == "Contact");
                var companyName = contact.Descendants(Xsd + "element").Single(e => (string)e.Attribute("name") == "CompanyName");
                // The property's description is expected in the element's
                // xs:annotation/xs:documentation.
                Assert.Equal("Company Name", companyName.Element(Xsd + "annotation").Element(Xsd + "documentation").Value);
            }
            finally
            {
                host.Close();
            }
        }
    }
}
