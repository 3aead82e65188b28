// HD.Lasso.XmlSerialization.EntitySchema: one table of an entity schema, written from its caller (023 MiteTecWorker).
using System.Collections.Generic;

namespace HD.Lasso.XmlSerialization.EntitySchema
{
    public class Table
    {
        public string Name { get; set; }

        public string Caption { get; set; }

        public bool IsHierarchical { get; set; }

        public List<Field> Fields { get; set; }
    }
}
