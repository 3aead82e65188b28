using System.ServiceProcess;

namespace TalvoNix.MiteTec.Service
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main()
        {
            // Hands the service to the service control manager and blocks until it stops.
            ServiceBase.Run(new DataProviderService());
        }
    }
}
