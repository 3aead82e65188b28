using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace TalvoNix.ServiceProviders.Api
{
    /// <summary>
    /// Written for this build from its caller (TalvoNix.LormeZa.Service.DataAdapter): turns an
    /// object graph into bytes with the framework's BinaryFormatter, so it can travel as a result.
    /// </summary>
    public static class BinarySerializationUtility
    {
        public static byte[] Serialize(object value)
        {
            using (var stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, value);
                return stream.ToArray();
            }
        }
    }
}
