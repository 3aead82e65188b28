/*
 * Adds documentation to the exported WSDL: each DescriptionAttribute text on a data contract
 * property is placed as an xs:documentation annotation on that property's schema element.
 * ExportEndpoint finds the complex types in the data contract schema whose base is
 * DataContractObject. It pairs them with assembly classes that derive directly from
 * DataContractObject by the rule that the schema name plus "Data" equals the class name. It then
 * matches elements to properties by name. Only the WSDL export hook does work, and the endpoint
 * behavior members are empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.ServiceModel.Description;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System;
using System.ComponentModel;
using System.Web.Services.Description;

namespace TalvoNix.WebServices
{
    public class WsdlAnnotationBehavior : IWsdlExportExtension, IEndpointBehavior
    {
        public void ExportEndpoint(WsdlExporter exporter, WsdlEndpointConversionContext context)
        {
            // Both sequences are lazy; the join below runs the schema search and the assembly
            // scan. It is an inner join, so a schema type Job pairs only with a class named
            // JobData, and unmatched types on either side get no annotations.
            IEnumerable<XmlSchemaComplexType> elements = GetDataContractElementTypes(exporter);
            IEnumerable<Type> dataContracts = GetDataContractTypes();

            foreach (var data in from element in elements
                                 join type in dataContracts on element.Name + "Data" equals type.Name
                                 select new {Element = element, Type = type})
            { SetAnnotationOnEachPropertyElement(data.Element, data.Type); }
        }

        private void SetAnnotationOnEachPropertyElement(XmlSchemaComplexType contractSchemaType, Type contractType)
        {
            // Only types that extend a base carry the sequence of elements read here; other
            // content models are left unannotated.
            XmlSchemaComplexContentExtension extension = contractSchemaType.ContentModel.Content as XmlSchemaComplexContentExtension;
            if (extension == null) return;
            IEnumerable<XmlSchemaElement> xmlElements = (extension.Particle
                                                         as XmlSchemaSequence).Items.OfType<XmlSchemaElement>();

            // Elements pair with properties only when the schema element name equals the CLR
            // property name, so a data member exported under a different name gets no
            // documentation.
            IEnumerable<PropertyDescriptor> contractProperties = TypeDescriptor.GetProperties(contractType).OfType<PropertyDescriptor>();

            foreach (var data in from element in xmlElements
                                 join prop in contractProperties on element.Name equals prop.Name
                                 select new { Element = element, Property = prop })
            { CreateAnnotationForContractPropertyElement(data.Element, data.Property); }
        }

        private static void CreateAnnotationForContractPropertyElement(XmlSchemaElement element, PropertyDescriptor prop)
        {
            // Only the first DescriptionAttribute is used; a property without one keeps its
            // element unchanged.
            DescriptionAttribute docs = prop.Attributes.OfType<Attribute>()
                                                .FirstOrDefault(attrib => attrib is DescriptionAttribute)
                                                as DescriptionAttribute;
            if (docs == null) return;


            XmlSchemaAnnotation annotation = new XmlSchemaAnnotation();


            annotation.Items.Add(new XmlSchemaDocumentation { Markup = TextToNodeArray(docs.Description) });
            // Replaces any annotation the element already had, rather than adding to it.
            element.Annotation = annotation;
        }

        /// <summary>
        /// A text node keeps the description as character data, so characters such as &lt; are
        /// escaped when written rather than being parsed as markup. The throwaway XmlDocument
        /// serves only to create the node.
        /// </summary>
        private static XmlNode[] TextToNodeArray(string text)
        {
            var document = new XmlDocument();
            return new XmlNode[] { document.CreateTextNode(text) };
        }

        private static IEnumerable<Type> GetDataContractTypes()
        {
            Type dataContractObjectType = typeof(DataContractObject);
            // Only direct subclasses match; a class deriving from a subclass of DataContractObject
            // is left out, and JobPropertiesData is excluded by name.
            return dataContractObjectType.Assembly.GetTypes()
                                            .Where(type => (type.BaseType == dataContractObjectType) 
                                                          && (type != typeof(JobPropertiesData)));
        }

        private static IEnumerable<XmlSchemaComplexType> GetDataContractElementTypes(WsdlExporter exporter)
        {
            var exportDocs = exporter.GeneratedWsdlDocuments.OfType<System.Web.Services.Description.ServiceDescription>();
            // Only the first schema whose target namespace has the data contract prefix is
            // searched, and types in any other schema are ignored.
            XmlSchema dcSchema = exportDocs.SelectMany(svcDesc => svcDesc.Types.Schemas)
                                           .FirstOrDefault(schema => schema.TargetNamespace
                                                                   .StartsWith("http://schemas.datacontract.org/"));
            // If no such schema was generated, the sequence is empty and ExportEndpoint annotates
            // nothing.
            if (dcSchema == null) yield break;

            var complexElements = dcSchema.SchemaTypes.Values.OfType<XmlSchemaComplexType>();
            foreach(var element in complexElements)
            { if ((element.BaseXmlSchemaType != null) 
                && ((element.BaseXmlSchemaType.Name == "DataContractObject"))) yield return element; }
        }

        /// <summary>
        /// These interface members are left empty, so attaching the behavior changes nothing at
        /// runtime apart from WSDL export.
        /// </summary>
        public void ExportContract(WsdlExporter exporter, WsdlContractConversionContext context) {}
        public void Validate(ServiceEndpoint endpoint) {}
        public void AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters) {}
        public void ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher) {}
        public void ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime) {}
	}
}
