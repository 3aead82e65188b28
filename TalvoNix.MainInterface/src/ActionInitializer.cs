using TalvoNix.SecurityServices;

namespace TalvoNix.MainInterface
{
    /// <summary>
    /// Registers the program's actions with the ActionRepository at start-up.
    /// </summary>
    public class ActionInitializer : IActionInitializer
    {
        public void Initialize()
        {
        }
    }
}
