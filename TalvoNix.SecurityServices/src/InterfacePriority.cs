namespace TalvoNix.SecurityServices
{
    /// <summary>
    /// Position of an action among its siblings: a higher priority is placed before a lower one,
    /// and <see cref="None"/> places the action at the end.
    /// </summary>
    public enum InterfacePriority
    {
        None = 0,
    }
}
