// HD.MessageQueue.Common.Serialization.Entities: one parameter an entity request takes, written from its
// caller (023 MiteTecWorker's entity table).
namespace HD.MessageQueue.Common.Serialization.Entities
{
    public class ParameterMetadata
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string DataType { get; set; }

        public bool IsRequired { get; set; }
    }
}
