// HD.Lasso.XmlSerialization.WorkOrder: the request a data provider receives, written from its caller
// (023 MiteTecWorker.ProcessData). Its XML is the one the integration service sends (018's IntegrationWorkOrder):
// <IntegrationWorkOrder RequestType=".." EntityName=".."><Parameters><Parameter Name=".."><Value>..</Value></Parameter></Parameters></IntegrationWorkOrder>
using System.Collections.Generic;
using System.Xml.Serialization;

namespace HD.Lasso.XmlSerialization.WorkOrder
{
    public class IntegrationWorkOrder
    {
        [XmlAttribute]
        public string RequestType { get; set; }

        [XmlAttribute]
        public string EntityName { get; set; }

        [XmlArray(ElementName = "Parameters")]
        [XmlArrayItem(ElementName = "Parameter")]
        public List<EntityParameter> EntityParameters { get; set; }
    }

    public class EntityParameter
    {
        [XmlAttribute]
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
