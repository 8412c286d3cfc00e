/*
 * Entity classes that TSLDbContext maps to the reporting tables: options, agent and terminal
 * servers, collected processes and counter values, service logs, report names, and the two daily
 * summaries. Keys that conventions cannot find are set in OnModelCreating.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using Garrivo.Reporting.Base.Enums;

namespace Garrivo.Reporting.Model
{
    public class OptionRow
    {
        /// <summary>
        /// The id is set by the code and is not generated by the database.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int OptionID { get; set; }
        public string OptionValue { get; set; }
    }

    public class AgentServer
    {
        public int AgentServerID { get; set; }
        public string ServerName { get; set; }
        public DateTime? ServiceLastRecycled { get; set; }
        /// <summary>
        /// Null until the first maintenance; MaintenanceManager treats null as due.
        /// </summary>
        public DateTime? LastMaintenance { get; set; }
    }

    public class TerminalServer
    {
        public int TerminalServerID { get; set; }
        public string ServerName { get; set; }
        public bool UseInReports { get; set; }
        public bool IsOnline { get; set; }
        /// <summary>
        /// Set by ServerStatusCollector and Analyzer2; a null value never counts as stale in
        /// ServerOfflineCheckAgent.
        /// </summary>
        public DateTime? LastSeenOn { get; set; }
    }

    public class RunningProcess
    {
        public int RunningProcessID { get; set; }
        public int TerminalServerID { get; set; }
        public int UserID { get; set; }
        public int ProcessID { get; set; }
        public string ProcessName { get; set; }
        public string ApplicationName { get; set; }
        /// <summary>
        /// Both StartedOn and EndedOn start at the pass time of the first sighting, and EndedOn
        /// then moves to each later pass that sees the process.
        /// </summary>
        public DateTime StartedOn { get; set; }
        public DateTime EndedOn { get; set; }
        /// <summary>Seconds between StartedOn and EndedOn.</summary>
        public int TimeSpent { get; set; }
    }

    public class PerformanceCounterValue
    {
        public int PerformanceCounterValueID { get; set; }
        public int TerminalServerID { get; set; }
        public string CounterName { get; set; }
        /// <summary>
        /// Holds the float from PerformanceCounter.NextValue, widened to double.
        /// </summary>
        public double Value { get; set; }
        public DateTime CollectedOn { get; set; }
    }

    public class ServiceLog
    {
        public int ServiceLogID { get; set; }
        public ServiceLogSourceEnum Source { get; set; }
        public ServiceLogTypeEnum Type { get; set; }
        public string Message { get; set; }
        public string ServerName { get; set; }
        public DateTime LoggedOn { get; set; }
    }

    public class Report
    {
        /// <summary>
        /// Report ids are the ReportTypeEnum values seeded in TSLDbContext.
        /// </summary>
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int ReportID { get; set; }
        public string ReportName { get; set; }
    }

    public class DailyUsage
    {
        /// <summary>
        /// The date at midnight of the summarized day, set by DailySummaryAgent.
        /// </summary>
        public DateTime Day { get; set; }
        public int TerminalServerID { get; set; }
        public int UserID { get; set; }
        public string ApplicationName { get; set; }
        /// <summary>
        /// Sum of the TimeSpent seconds of the day's processes, where a process counts on the day
        /// it started.
        /// </summary>
        public int TimeSpent { get; set; }
    }

    public class ConcurrentUsage
    {
        public DateTime Day { get; set; }
        public int TerminalServerID { get; set; }
        /// <summary>
        /// The most distinct users whose processes were running at the start of any one process
        /// that day.
        /// </summary>
        public int PeakUsers { get; set; }
    }
}
