/*
 * Integration tests of the collecting, offline-check, maintenance, aggregation and
 * performance-counter agents, each run on a database reset by TestDatabase.Reset. Results are read
 * with AsNoTracking, so values written through the agents' own contexts are seen rather than
 * cached entities. The tests use this machine's real processes and accounts, so they need a local
 * postgres process and the current user in the account list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Garrivo.Common.PerformanceCounters;
using Garrivo.Reporting.Base.Enums;
using Garrivo.Reporting.Business;
using Garrivo.Reporting.Business.Agents;
using Garrivo.Reporting.Business.Maintenance;
using Garrivo.Reporting.Business.Utilities;
using Garrivo.Reporting.Model;
using Garrivo.Reporting.Model.Enumerations;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace Garrivo.Reporting.Tests
{
    public class AgentTests
    {
        [Fact]
        public void Analyzer2RecordsThisMachinesProcessesWithTheirOwners()
        {
            using (var context = TestDatabase.Reset())
            {
                // The asserts below take this machine as server id 1 and offline.invalid as server
                // id 2.
                context.TerminalServers.AddRange(new TerminalServer { ServerName = Environment.MachineName }, new TerminalServer { ServerName = "offline.invalid" });
                context.SaveChanges();
                // Loads the process-to-application map that gives postgres its application name
                // below.
                ApplicationUtilities.DeserializeResolvedApplications();

                Analyzer2.StartCollecting();
                var watch = Stopwatch.StartNew();
                // Polls for up to 30 seconds until server 1 is marked online, before reading what
                // was collected.
                while (!context.TerminalServers.AsNoTracking().Single(s => s.TerminalServerID == 1).IsOnline && watch.Elapsed < TimeSpan.FromSeconds(30))
                {
                    Thread.Sleep(200);
                }

                var processes = context.RunningProcesses.AsNoTracking().ToList();
                // The test process itself must be recorded, owned by the user running the tests.
                var mine = processes.Single(p => p.ProcessID == Process.GetCurrentProcess().Id);
                Assert.Equal(Environment.UserName, context.Users.AsNoTracking().Single(u => u.UserID == mine.UserID).Username);
                var postgres = processes.First(p => p.ProcessName == "postgres");
                Assert.Equal("PostgreSQL Server", postgres.ApplicationName);
                Assert.Equal("postgres", context.Users.AsNoTracking().Single(u => u.UserID == postgres.UserID).Username);
                // Only server 1 answers, so no process is stored for offline.invalid and it stays
                // offline.
                Assert.All(processes, p => Assert.Equal(1, p.TerminalServerID));
                Assert.False(context.TerminalServers.AsNoTracking().Single(s => s.TerminalServerID == 2).IsOnline);
            }
        }

        [Fact]
        public void OfflineCheckMarksOnlyServersUnseenForTenMinutes()
        {
            using (var context = TestDatabase.Reset())
            {
                // 11 and 9 minutes lie on either side of the ten-minute limit.
                context.TerminalServers.AddRange(
                    new TerminalServer { ServerName = "stale", IsOnline = true, LastSeenOn = DateTime.Now.AddMinutes(-11) },
                    new TerminalServer { ServerName = "fresh", IsOnline = true, LastSeenOn = DateTime.Now.AddMinutes(-9) });
                context.SaveChanges();
                using (var agent = new ServerOfflineCheckAgent())
                {
                    agent.Execute();
                }
                Assert.Equal(new[] { "fresh" }, context.TerminalServers.AsNoTracking().Where(s => s.IsOnline).Select(s => s.ServerName));
                // Exactly one Warning is logged, and it names only the stale server.
                Assert.Equal("stale is offline", context.ServiceLogs.Single(l => l.Type == ServiceLogTypeEnum.Warning).Message);
            }
        }

        [Fact]
        public void MaintenanceDeletesDataPastTheRetentionOnceADay()
        {
            using (var context = TestDatabase.Reset())
            {
                // The rows are 91 and 89 days old, one on each side of the 90-day retention. The
                // second run on the same day keeps the re-added old row, which shows that
                // maintenance runs once a day.
                context.RunningProcesses.AddRange(CollectorTests.Process(1, 1, "old", DateTime.Now.AddDays(-91), 1), CollectorTests.Process(1, 1, "new", DateTime.Now.AddDays(-89), 1));
                context.SaveChanges();
                using (var manager = new MaintenanceManager("agent"))
                {
                    manager.PerformMaintenance();
                }
                Assert.Equal(new[] { "new" }, context.RunningProcesses.Select(p => p.ProcessName));

                context.RunningProcesses.Add(CollectorTests.Process(1, 1, "old", DateTime.Now.AddDays(-91), 1));
                context.SaveChanges();
                using (var manager = new MaintenanceManager("agent"))
                {
                    manager.PerformMaintenance();
                }
                Assert.Equal(2, context.RunningProcesses.Count());
            }
        }

        [Fact]
        public void AggregationWritesEachPastDayAndStopsBeforeToday()
        {
            using (var context = TestDatabase.Reset())
            {
                var firstDay = DateTime.Today.AddDays(-2);
                // Two rows on firstDay add up to 60 + 30 = 90, and a third row falls at today's
                // midnight.
                context.RunningProcesses.AddRange(
                    CollectorTests.Process(1, 1, "App", firstDay.AddHours(1), 60), CollectorTests.Process(1, 1, "App", firstDay.AddHours(2), 30),
                    CollectorTests.Process(1, 1, "App", DateTime.Today, 10));
                context.SaveChanges();
                var agent = new AggregationAgent();

                // The first run aggregates firstDay and records it. The second aggregates the next
                // day, which has no rows. The third returns false because the next day would be
                // today.
                Assert.True(agent.Execute());
                Assert.Equal(firstDay, Option.GetOption_DateTime(OptionEnum.LastDailyPopulate));
                Assert.Equal(90, context.DailyUsages.Single().TimeSpent);
                Assert.True(agent.Execute());
                Assert.False(agent.Execute());
                Assert.Equal(firstDay.AddDays(1), Option.GetOption_DateTime(OptionEnum.LastDailyPopulate));
                Assert.Single(context.DailyUsages);
            }
        }

        [Fact]
        public void PerformanceCountersAreStoredForFilteredServersAndDebugMessagesOnlyWithDetailedLogging()
        {
            using (var context = TestDatabase.Reset())
            {
                context.TerminalServers.AddRange(new TerminalServer { ServerName = Environment.MachineName }, new TerminalServer { ServerName = "other" });
                context.SaveChanges();
                var messages = new List<DebugPCData>();
                LogManager.OnLogDebugMessage += (sender, data) => messages.Add(data);
                // The filter keeps only this machine, so "other" gets no counters.
                LogManager.PerformanceCountersFQDNFilter.Add(Environment.MachineName.ToLower());
                PerformanceCountersUtilities.InitPerformanceCountersSettings();

                new PerformanceCountersAgent().Execute();
                // Without detailed logging the agent raises no debug message.
                Assert.Empty(messages);
                LogManager.DetailedDebugLoggingEnabled = true;
                new PerformanceCountersAgent().Execute();
                // LogManager is static and shared with other tests, so its settings are restored
                // here.
                LogManager.DetailedDebugLoggingEnabled = false;
                LogManager.PerformanceCountersFQDNFilter.Clear();

                // Two runs of one counter on one server give two values.
                Assert.All(context.PerformanceCounterValues, v => Assert.Equal(1, v.TerminalServerID));
                Assert.Equal(2, context.PerformanceCounterValues.Count());
                // The one run with detailed logging gives a Read message and then a Store message.
                Assert.Equal(new[] { "Read", "Store" }, messages.Select(m => m.Step));
                Assert.All(messages, m => Assert.Equal(Environment.MachineName, m.ServerName));
            }
        }
    }
}
