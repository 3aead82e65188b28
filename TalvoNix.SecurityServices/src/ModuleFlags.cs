namespace TalvoNix.SecurityServices
{
    /// <summary>
    /// The licensed modules of the product. An action or destination that requires a module is
    /// available only while the licence holds that module.
    /// </summary>
    public enum ModuleFlags
    {
        Estimating,
        Enterprise,
        ProjectControls,
        Schedule,
        SpreadsheetLink,
        Takeoff,
        TimesheetCollector,
        Language,
    }
}
