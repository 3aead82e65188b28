namespace TalvoNix.SecurityServices
{
    /// <summary>
    /// Role-based authorization of actions and destinations, set on <see cref="Action"/> and
    /// <see cref="ActionDestination"/> with their SetActionAuthorizationManager methods.
    /// </summary>
    public interface IActionAuthorizationManager
    {
        bool IsRestricted(Action action, string identifierPrefix);

        bool IsRestricted(ActionDestination destination);

        bool IsGranted(Action action, string identifierPrefix);

        bool IsGranted(ActionDestination destination);

        bool IsFeatureAvailable(string featureFlagName);
    }
}
