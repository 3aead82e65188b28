using System.IO;

namespace ElraLia.Core
{
    /// <summary>
    /// A file to promote: src is placed onto dst in the given order.
    /// </summary>
    public class PromoteFileState
    {
        public FileInfo src;
        public FileInfo dst;
        public CycleOrder order;
    }
}
