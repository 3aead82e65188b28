// HD.Lasso.XmlSerialization.EntitySchema: one field of a schema table, written from its caller (023 MiteTecWorker).
// A nested field is carried as the ChildField of its parent; MaxLength is written only when MaxLengthSpecified
// (the XmlSerializer "Specified" convention).
using System.Xml.Serialization;

namespace HD.Lasso.XmlSerialization.EntitySchema
{
    public class Field
    {
        public string Name { get; set; }

        public string Caption { get; set; }

        public string DataType { get; set; }

        public bool IsRequired { get; set; }

        public bool IsCustom { get; set; }

        public int MaxLength { get; set; }

        [XmlIgnore]
        public bool MaxLengthSpecified { get; set; }

        public Field ChildField { get; set; }
    }
}
