/*
 * Entity Framework Core context over the PostgreSQL database named by the TSL connection string.
 * The first context built in a process calls EnsureCreated under a lock, and later ones skip it;
 * EnsureCreated does nothing to a database that already exists, so tables added to the model later
 * are not created by it. The model sets the keys that conventions cannot find and seeds one
 * Reports row per report type.
 */
using Garrivo.Reporting.Base;
using Garrivo.Reporting.Business.Data.TerminalServicesLog;
using Garrivo.Reporting.Model.Enumerations;
using Microsoft.EntityFrameworkCore;

namespace Garrivo.Reporting.Model
{
    public class TSLDbContext : DbContext
    {
        private static readonly object _createLock = new object();
        private static bool _created;

        /// <summary>
        /// The first context of a process creates the schema when it is missing.
        /// </summary>
        public TSLDbContext()
        {
            // The lock keeps two threads, such as the collector loops, from running EnsureCreated
            // at once; the flag is set only after it succeeds, so a failed attempt is retried by
            // the next context.
            lock (_createLock)
            {
                if (!_created)
                {
                    Database.EnsureCreated();
                    _created = true;
                }
            }
        }

        public DbSet<OptionRow> Options { get; set; }
        public DbSet<UsersRow> Users { get; set; }
        public DbSet<AgentServer> AgentServers { get; set; }
        public DbSet<TerminalServer> TerminalServers { get; set; }
        public DbSet<RunningProcess> RunningProcesses { get; set; }
        public DbSet<PerformanceCounterValue> PerformanceCounterValues { get; set; }
        public DbSet<ServiceLog> ServiceLogs { get; set; }
        public DbSet<Report> Reports { get; set; }
        public DbSet<DailyUsage> DailyUsages { get; set; }
        public DbSet<ConcurrentUsage> ConcurrentUsages { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The string is null when the TSL entry is missing; TSLProperties.Configured tells
            // whether it is present.
            optionsBuilder.UseNpgsql(TSLProperties.ConnectionString);
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<OptionRow>().HasKey(o => o.OptionID);
            modelBuilder.Entity<UsersRow>().HasKey(u => u.UserID);
            // One row per day, server, user and application, matching AggregationAgent's grouping.
            modelBuilder.Entity<DailyUsage>().HasKey(d => new { d.Day, d.TerminalServerID, d.UserID, d.ApplicationName });
            // One row per day and server, matching ConcurrentUsageSummaryAgent's grouping.
            modelBuilder.Entity<ConcurrentUsage>().HasKey(c => new { c.Day, c.TerminalServerID });
            // EnsureCreated inserts these rows; their ids follow ReportTypeEnum, skipping
            // UnknownPlaceholder.
            modelBuilder.Entity<Report>().HasData(
                new Report { ReportID = (int)ReportTypeEnum.Administrative, ReportName = "Administrative" },
                new Report { ReportID = (int)ReportTypeEnum.ApplicationActivity, ReportName = "Application Activity" },
                new Report { ReportID = (int)ReportTypeEnum.ApplicationUsage, ReportName = "Application Usage" },
                new Report { ReportID = (int)ReportTypeEnum.PerformanceCounters, ReportName = "Performance Counters" });
        }
    }
}
