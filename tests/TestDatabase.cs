/*
 * Gives each test an empty shared database and runs the Collector's entry point inside the test
 * process.
 */
using System.Reflection;
using Garrivo.Reporting.Business;
using Garrivo.Reporting.Model;
using Microsoft.EntityFrameworkCore;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Garrivo.Reporting.Tests
{
    /// <summary>
    /// The test database, emptied before each test, and the Collector's entry point.
    /// </summary>
    public static class TestDatabase
    {
        public static TSLDbContext Reset()
        {
            var context = new TSLDbContext();
            // RESTART IDENTITY makes IDs start at 1 again, and the options are then reloaded to
            // match the empty table.
            context.Database.ExecuteSqlRaw("TRUNCATE \"Options\", \"Users\", \"AgentServers\", \"TerminalServers\", \"RunningProcesses\", \"PerformanceCounterValues\", " +
                "\"ServiceLogs\", \"DailyUsages\", \"ConcurrentUsages\" RESTART IDENTITY");
            Option.LoadOptions();
            return context;
        }

        public static void RunCollector(params string[] args)
        {
            Assembly.Load("Garrivo.Reporting.Collector").EntryPoint.Invoke(null, new object[] { args });
        }
    }
}
