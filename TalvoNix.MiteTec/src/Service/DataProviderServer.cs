/*
 * Singleton server whose configuration section group is named "Listeners". ProcessData passes each
 * input byte array to one shared static MiteTecWorker and returns the worker's result as is.
 */
using TalvoNix.MiteTec.SimpleServer;

namespace TalvoNix.MiteTec.Service
{
    public class DataProviderServer : SimpleServer.SimpleServer
    {
        public static readonly DataProviderServer Instance = new DataProviderServer();
        public static readonly MiteTecWorker Worker = new MiteTecWorker();

        private DataProviderServer()
        {
        }

        protected override string ConfigurationSectionGroupName
        {
            get { return "Listeners"; }
        }

        protected override byte[] ProcessData(byte[] input)
        {
            return DataProviderServer.Worker.ProcessData(input);
        }
    }
}
