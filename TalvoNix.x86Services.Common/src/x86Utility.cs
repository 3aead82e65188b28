using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace TalvoNix.x86Services.Common
{
    /// <summary>
    /// Serialization of the calls and results exchanged over the pipe between a process and its
    /// x86 helper process (TalvoNix.x86Services.Server).
    /// </summary>
    public static class x86Utility
    {
        public static byte[] SerializeObject(object value)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, value);
                return stream.ToArray();
            }
        }

        public static object DeserializeObject(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
