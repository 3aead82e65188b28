using TalvoNix.MiteTec.SimpleServer;

namespace TalvoNix.MiteTec.Service
{
    public class IxnoMex : SimpleServer.SimpleServer
    {
        /// <summary>
        /// Single shared listener and worker; every request goes through the same worker instance.
        /// </summary>
        public static readonly IxnoMex Instance = new IxnoMex();
        public static readonly MiteTecWorker Worker = new MiteTecWorker();

        private IxnoMex()
        {
        }

        /// <summary>
        /// Names the configuration section group the listener reads its settings from.
        /// </summary>
        protected override string ConfigurationSectionGroupName
        {
            get { return "Listeners"; }
        }

        protected override byte[] ProcessData(byte[] input)
        {
            return IxnoMex.Worker.ProcessData(input);
        }
    }
}
