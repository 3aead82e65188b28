namespace TalvoNix.UtilityServices.Configuration
{
    /// <summary>
    /// Stored as int; keep the numeric values fixed.
    /// </summary>
    public enum UnitOfMeasureViewMode : int
    {
        Normal = 0,
        Alternate = 1,
        English = 2,
        Metric = 3,
        Dual,
        Converted
    }
}
