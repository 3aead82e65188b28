/*
 * ExportEndpoint runs once for each endpoint being exported. For each generated WSDL document it
 * follows the imports in the document's schemas, recursively, to every schema they reach in the
 * exporter's schema set. It then replaces the document's types section with the schemas it
 * collected and strips the import elements from them. A document whose schemas import nothing is
 * left unchanged.
 */
using System.Collections.Generic;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Xml.Schema;

namespace WebServices.Common
{
    /// <summary>
    /// Written for this build from its caller (TalvoNix.WebServices.FlatWsdlServiceHost): moves the
    /// schemas that the generated WSDL only imports into the WSDL's own types section, so the WSDL
    /// stands alone (no ?xsd= imports). The endpoint hooks are empty; only WSDL export does anything.
    /// </summary>
    public class FlatWsdlBehavior : IWsdlExportExtension, IEndpointBehavior
    {
        public void ExportContract(WsdlExporter exporter, WsdlContractConversionContext context) {}

        public void ExportEndpoint(WsdlExporter exporter, WsdlEndpointConversionContext context)
        {
            // This holds every schema the exporter generated; an imported schema is looked up here
            // by its namespace.
            XmlSchemaSet schemaSet = exporter.GeneratedXmlSchemas;

            foreach (System.Web.Services.Description.ServiceDescription wsdl in exporter.GeneratedWsdlDocuments)
            {
                // This list is both the result and the record of schemas already visited during
                // the recursive walk.
                var inlined = new List<XmlSchema>();
                foreach (XmlSchema schema in wsdl.Types.Schemas)
                    AddImportedSchemas(schema, schemaSet, inlined);

                if (inlined.Count == 0) continue;

                // Afterwards the types section holds only the collected schemas, in the order in
                // which they were first reached.
                wsdl.Types.Schemas.Clear();
                foreach (XmlSchema schema in inlined)
                {
                    // The imports are removed because every schema they pointed to now sits in the
                    // same types section.
                    RemoveXsdImports(schema);
                    wsdl.Types.Schemas.Add(schema);
                }
            }
        }

        private static void AddImportedSchemas(XmlSchema schema, XmlSchemaSet schemaSet, List<XmlSchema> inlined)
        {
            foreach (XmlSchemaObject include in schema.Includes)
            {
                var import = include as XmlSchemaImport;
                if (import == null) continue;

                // One namespace can map to several schemas in the set, and each of them is taken.
                foreach (XmlSchema imported in schemaSet.Schemas(import.Namespace))
                {
                    // This check ends the recursion on cyclic imports: if A imports B and B
                    // imports A, then A is skipped when it is reached again from B.
                    if (inlined.Contains(imported)) continue;
                    inlined.Add(imported);
                    AddImportedSchemas(imported, schemaSet, inlined);
                }
            }
        }

        private static void RemoveXsdImports(XmlSchema schema)
        {
            // The loop runs backwards so that RemoveAt does not shift the items it has not checked
            // yet.
            for (int i = schema.Includes.Count - 1; i >= 0; i--)
            {
                if (schema.Includes[i] is XmlSchemaImport) schema.Includes.RemoveAt(i);
            }
        }

        public void Validate(ServiceEndpoint endpoint) {}
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) {}
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) {}
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) {}
    }
}
