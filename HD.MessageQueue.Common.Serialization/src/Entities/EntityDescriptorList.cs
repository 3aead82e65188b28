// HD.MessageQueue.Common.Serialization.Entities: the list of entities a data provider offers (answer to
// GetData/EntityList; its XSD answers GetSchema/EntityList), written from its caller (023 MiteTecWorker.CreateEntityList).
using System.Collections.Generic;

namespace HD.MessageQueue.Common.Serialization.Entities
{
    public class EntityDescriptorList
    {
        public List<EntityDescriptor> EntityDescriptors { get; set; }
    }
}
