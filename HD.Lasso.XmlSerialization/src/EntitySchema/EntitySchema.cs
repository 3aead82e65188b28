// HD.Lasso.XmlSerialization.EntitySchema: the tables and fields a data provider describes for an entity,
// written from its caller (023 MiteTecWorker.CreateEntitySchema / CreateAndDenormalizeFields).
using System.Collections.Generic;

namespace HD.Lasso.XmlSerialization.EntitySchema
{
    public class EntitySchema
    {
        public List<Table> Tables { get; set; }
    }
}
