/*
 * Plugin contracts: run-once plugins and plugins that supply request consumers.
 */
using TalvoNix.NetworkServices.Common;

namespace TalvoNix.PluginServices
{
    public interface IPlugin
    {
        void Load();
    }

    public interface IPluginRequestConsumer
    {
        IRequestConsumer[] Load();
    }
}
