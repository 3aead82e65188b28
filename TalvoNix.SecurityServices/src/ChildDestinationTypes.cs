namespace TalvoNix.SecurityServices
{
    /// <summary>Kind of a child destination inside a form.</summary>
    public enum ChildDestinationTypes
    {
        Tab,
        TreeNode,
    }
}
