namespace TalvoNix.SecurityServices
{
    /// <summary>Registers the actions and destinations of an application at start-up.</summary>
    public interface IActionInitializer
    {
        void Initialize();
    }
}
