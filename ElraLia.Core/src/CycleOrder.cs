namespace ElraLia.Core
{
    /// <summary>
    /// How FileSystem.PromoteFile places a new file over an existing one (see the cases there).
    /// AppendMoveAndDelete is the default, used when a PromoteFileState names no order.
    /// </summary>
    public enum CycleOrder
    {
        AppendMoveAndDelete,
        Append,
        ParallelAppendMoveAndDelete,
        ParallelAppendMoveParallelAppendMoveAndDelete,
        GetSha1ThenWrite,
    }
}
