// HD.MessageQueue.Common.Serialization.Entities: one entity a data provider offers, with the parameters a
// request for it takes and the schema of its data; written from its caller (023 MiteTecWorker.CreateEntityList).
using System.Collections.Generic;
using HD.Lasso.XmlSerialization.EntitySchema;

namespace HD.MessageQueue.Common.Serialization.Entities
{
    public class EntityDescriptor
    {
        public string Name { get; set; }

        public bool IsStandalone { get; set; }

        public string Caption { get; set; }

        public string Description { get; set; }

        public List<ParameterMetadata> ExecutionParameters { get; set; }

        public EntitySchema Schema { get; set; }
    }
}
