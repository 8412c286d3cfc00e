/*
 * Enumerations for options, roles, report types, export formats, report states, grouping and chart
 * types. RolesEnum and ReportTypeEnum values are stored as integers, as a role id and as the
 * Reports key.
 */
namespace Garrivo.Reporting.Model.Enumerations
{
    public enum OptionEnum
    {
        ForceServiceToMergeData = 1,
        MergeSqlCeDatabase = 2,
        ServerStatusCollectorEnabled = 3,
        /// <summary>
        /// LastDailyPopulate and LastConcurrentUsagePopulateTime hold the last day summarized by
        /// AggregationAgent and ConcurrentUsageSummaryAgent.
        /// </summary>
        LastDailyPopulate = 4,
        LastConcurrentUsagePopulateTime = 5,
        CollectingInterval = 6,
        DataRetentionDays = 7,
        ServerOfflineMinutes = 8,
        SendServiceStoppedEmail = 9,
        AlertEmailRecipients = 10
    }

    public enum RolesEnum
    {
        Administrator = 1,
        User = 2
    }

    public enum ReportTypeEnum
    {
        /// <summary>
        /// Zero has no seeded Reports row.
        /// </summary>
        UnknownPlaceholder = 0,
        Administrative = 1,
        ApplicationActivity = 2,
        ApplicationUsage = 3,
        PerformanceCounters = 4
    }

    public enum DateFilterOptionEnum
    {
        CustomInterval = 0
    }

    public enum ExportFormatEnum
    {
        PDF,
        HTM,
        MHT,
        Image,
        PivotXLS,
        TableXLS
    }

    public enum ReportStateEnum
    {
        /// <summary>
        /// NotLoaded is the default value, so it is the state of a ReportContainer before any
        /// reload.
        /// </summary>
        NotLoaded,
        Loaded,
        NoData,
        Error
    }

    public enum GroupByEnum
    {
        Server,
        User,
        Application,
        Counter
    }

    public enum ChartTypeEnum
    {
        Bar,
        Line
    }
}
