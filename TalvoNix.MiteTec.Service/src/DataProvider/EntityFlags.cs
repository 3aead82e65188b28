namespace TalvoNix.DataProvider
{
    using System;

    /// <summary>
    /// Provides a list of bit flags that can be used to request specific entities over the wire.
    /// </summary>
    [Flags]
    public enum EntityFlags : ulong
    {
        /// <summary>
        /// No entities specified.
        /// </summary>
        None = 0,

        /// <summary>
        /// Project current estimate.
        /// </summary>
        CurrentEstimate = 1 << 0,

        /// <summary>
        /// Project current budget.
        /// </summary>
        CurrentBudget = 1 << 1,

        /// <summary>
        /// Project original budget.
        /// </summary>
        OriginalBudget = 1 << 2,

        /// <summary>
        /// Project current forecast.
        /// </summary>
        Forecast = 1 << 3,

        /// <summary>
        /// Project preliminary actuals.
        /// </summary>
        PreliminaryActuals = 1 << 4,

        /// <summary>
        /// Project approved/pending/processed changes.
        /// </summary>
        Changes = 1 << 5,

        /// <summary>
        /// Project earned value metrics.
        /// </summary>
        EarnedValue = 1 << 6,

        /// <summary>
        /// Project properties, such as hours per day and normalizers.
        /// </summary>
        ProjectProperties = 1 << 7,

        /// <summary>
        /// Project schedule.
        /// </summary>
        Schedule = 1 << 8,

        /// <summary>
        /// All project level entities.
        /// </summary>
        Project = CurrentEstimate | CurrentBudget | OriginalBudget | Forecast | PreliminaryActuals | Changes | EarnedValue | ProjectProperties | Schedule,

        /// <summary>
        /// Cost category provider.
        /// </summary>
        CostCategories = 1 << 16,

        /// <summary>
        /// Field document type provider.
        /// </summary>
        FieldDocumentTypes = 1 << 17,

        /// <summary>
        /// Resource type provider.
        /// </summary>
        ResourceTypes = 1 << 18,

        /// <summary>
        /// Actual resource provider.
        /// </summary>
        ActualResources = 1 << 19,

        /// <summary>
        /// All global.
        /// </summary>
        Global = CostCategories | FieldDocumentTypes | ResourceTypes | ActualResources,

        /// <summary>
        /// The account utilizations
        /// </summary>
        AccountUtilizations = 1 << 24,

        /// <summary>
        /// Project list (projects the user has at least read-only permission).
        /// </summary>
        ProjectList = 1L << 32,

        /// <summary>
        /// Project list (projects that are active).
        /// </summary>
        ActiveProjectsList = 1L << 33,

        /// <summary>
        /// The requested project list
        /// </summary>
        RequestedProjectList = 1L << 34,

        /// <summary>
        /// List Property Configuration.
        /// </summary>
        Configuration = 1L << 35,

        /// <summary>
        /// Health check
        /// </summary>
        HealthCheck = 1L << 36,

        /// <summary>
        /// The entity list
        /// </summary>
        EntityList = 1L << 37
    }
}
