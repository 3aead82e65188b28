/*
 * Declares an internal set of named selection values; Unknown is listed first, so it holds zero
 * and is what a default or unassigned value reads as.
 */
namespace ElraLia.Estimate.Launcher
{
    internal enum InstallSelections
    {
        Unknown,
        ClientStandalone,
        ClientNetwork,
        ServerService,
        SqlServerExpress,
        LicenseServer,
        NetworkClientPortal,
        InfoMine,
        OnCenter,
        Drarotro,
        Richardson,
        RSMeans,
        APIService,
        DataProviderService,
        SAPIntegration,
        TimesheetCollector,
        TimesheetSyncHandler,
    }
}
