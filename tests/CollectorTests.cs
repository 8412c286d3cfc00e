/*
 * Runs the Collector in process with different command-line switches against a freshly emptied
 * database, then checks what each run leaves behind: service state and console output, user roles,
 * options, full names, maintenance logs and exported report files. Each test opens a context from
 * TestDatabase.Reset, seeds rows or options, calls RunCollector and reads the results back. Reads
 * of rows the context may already hold use AsNoTracking so they see the Collector's writes.
 * Process and Counter build seed rows for the export test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ServiceControllerStatus = System.ServiceProcess.ServiceControllerStatus;
using Garrivo.Reporting.Base;
using Garrivo.Reporting.Business;
using Garrivo.Reporting.Business.Data.TerminalServicesLog;
using Garrivo.Reporting.Business.Installation;
using Garrivo.Reporting.Model;
using Garrivo.Reporting.Model.Enumerations;
using Microsoft.EntityFrameworkCore;
using MiniExcelLibs;
using Xunit;

namespace Garrivo.Reporting.Tests
{
    public class CollectorTests
    {
        [Fact]
        public void CheckServiceRestartsAStoppedServiceAndStampsTheAgentEvenWhenRunning()
        {
            using (var context = TestDatabase.Reset())
            {
                // Stopping the service first gives the first run a stopped service to restart.
                new ServiceController(AppProperties.ServiceName).Stop();
                var output = new StringWriter();
                // Captures console output so each run's messages can be checked for "Starting".
                Console.SetOut(output);
                TestDatabase.RunCollector("/cs");
                Assert.Contains("Starting", output.ToString());
                Assert.Equal(ServiceControllerStatus.Running, new Install(true).ServiceStatus);
                // AsNoTracking makes each read query the database, so the later read is not served
                // from an entity this context already holds.
                var firstStamp = context.AgentServers.AsNoTracking().Single(a => a.ServerName == Environment.MachineName).ServiceLastRecycled;
                Assert.InRange(firstStamp.Value, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);

                // Empties the captured output so the next check sees only the second run. That run
                // must stamp the agent again without printing "Starting", because the service is
                // already running.
                output.GetStringBuilder().Clear();
                TestDatabase.RunCollector("/cs");
                Assert.DoesNotContain("Starting", output.ToString());
                Assert.True(context.AgentServers.AsNoTracking().Single().ServiceLastRecycled > firstStamp);
            }
        }

        [Fact]
        public void UpdateMakesTheCurrentUserAnAdministrator()
        {
            using (var context = TestDatabase.Reset())
            {
                TestDatabase.RunCollector("/u");
                Assert.Equal((int)RolesEnum.Administrator, context.Users.AsNoTracking().Single(u => u.Username == Environment.UserName).RoleID);

                // Demotes every user, so the second run must promote an existing row rather than
                // only set the role on insert; {0} is sent as a parameter.
                context.Database.ExecuteSqlRaw("UPDATE \"Users\" SET \"RoleID\" = {0}", (int)RolesEnum.User);
                TestDatabase.RunCollector("/u");
                Assert.Equal((int)RolesEnum.Administrator, context.Users.AsNoTracking().Single(u => u.Username == Environment.UserName).RoleID);
            }
        }

        [Fact]
        public void MergeClearsTheMergeOptions()
        {
            using (TestDatabase.Reset())
            {
                Option.UpdateOption(OptionEnum.ForceServiceToMergeData, "True");
                Option.UpdateOption(OptionEnum.MergeSqlCeDatabase, "/tmp/old.sdf");
                TestDatabase.RunCollector("/e");
                // Reloads options from the table before reading them back.
                Option.LoadOptions();
                Assert.Equal("False", Option.GetOption(OptionEnum.ForceServiceToMergeData));
                Assert.Equal("", Option.GetOption(OptionEnum.MergeSqlCeDatabase));
            }
        }

        [Fact]
        public void UpdateADSetsFullNamesOfUpdatableUsersKnownToTheDirectory()
        {
            using (var context = TestDatabase.Reset())
            {
                var users = new Users();
                // root and nosuchuser differ only in name, so nosuchuser keeping "old" shows that
                // unknown accounts are skipped. daemon differs from root in the sixth argument,
                // false, and also keeps "old".
                users.Insert("root", "", "", "old", true, true, "", "", (int)RolesEnum.User);
                users.Insert("nosuchuser", "", "", "old", true, true, "", "", (int)RolesEnum.User);
                users.Insert("daemon", "", "", "old", true, false, "", "", (int)RolesEnum.User);
                TestDatabase.RunCollector("/ad");
                var fullNames = context.Users.AsNoTracking().ToDictionary(u => u.Username, u => u.FullName);
                Assert.Equal("root", fullNames["root"]);
                Assert.Equal("old", fullNames["nosuchuser"]);
                Assert.Equal("old", fullNames["daemon"]);
            }
        }

        [Fact]
        public void DaemonWithSingleRunDoesOnePassAndReturns()
        {
            using (var context = TestDatabase.Reset())
            {
                // A two-second interval keeps the single pass short. stale was last seen an hour
                // ago, so the pass should mark it offline.
                Option.UpdateOption(OptionEnum.CollectingInterval, "2");
                context.TerminalServers.Add(new TerminalServer { ServerName = "stale", IsOnline = true, LastSeenOn = DateTime.Now.AddHours(-1) });
                context.SaveChanges();

                // Wait returns false if the run has not finished within 60 seconds, so a daemon
                // that keeps looping instead of returning fails here.
                Assert.True(Task.Run(() => TestDatabase.RunCollector("/d", "/s")).Wait(TimeSpan.FromSeconds(60)));
                Assert.NotNull(context.AgentServers.Single(a => a.ServerName == Environment.MachineName).LastMaintenance);
                // stale was added through this context and is tracked. Without AsNoTracking the
                // query would return that instance with IsOnline still true.
                Assert.False(context.TerminalServers.AsNoTracking().Single().IsOnline);
                // These three messages must be the only log rows.
                Assert.Equal(new[] { "Analyzer2 running.", "ServerStatusCollector running.", "stale is offline" }, context.ServiceLogs.Select(l => l.Message).OrderBy(m => m));
            }
        }

        [Fact]
        public void PrintExportsTheReportsOfServer1AndUser1ForTheLast30Days()
        {
            using (var context = TestDatabase.Reset())
            {
                var now = DateTime.Now;
                // Identities restart at 1 on each reset, so ts1 and ts2 get IDs 1 and 2, which the
                // seed rows refer to.
                context.TerminalServers.AddRange(new TerminalServer { ServerName = "ts1" }, new TerminalServer { ServerName = "ts2" });
                // Only the first three rows are server 1, user 1 and within 30 days. App A totals
                // 3600 + 1800 = 5400 seconds, shown as 1.5 in the table, and App B 7200, shown as
                // 2. The server 2 row, the user 2 row and the 40-day-old row are left out.
                context.RunningProcesses.AddRange(
                    Process(1, 1, "App A", now.AddDays(-2), 3600),
                    Process(1, 1, "App A", now.AddDays(-2), 1800),
                    Process(1, 1, "App B", now.AddDays(-1), 7200),
                    Process(2, 1, "App B", now.AddDays(-1), 7200),
                    Process(1, 2, "App B", now.AddDays(-1), 7200),
                    Process(1, 1, "App B", now.AddDays(-40), 7200));
                // Server 1 counters within 30 days average (10 + 20) / 2 = 15. The server 2 value
                // and the 50-day-old 90 are left out.
                context.PerformanceCounterValues.AddRange(
                    Counter(1, 10, now.AddDays(-1)), Counter(1, 20, now.AddDays(-1)), Counter(2, 50, now.AddDays(-1)), Counter(1, 90, now.AddDays(-50)));
                context.SaveChanges();
                var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
                // The export is written under the current directory, so a fresh temporary folder
                // lets the test find it as the folder's only subdirectory.
                Directory.SetCurrentDirectory(folder.FullName);

                TestDatabase.RunCollector("/p");

                var root = folder.GetDirectories().Single();
                Assert.Equal(new[] { "Application Usage", "Performance Counters" }, root.GetDirectories().Select(d => d.Name).OrderBy(n => n));
                Assert.Equal(new Dictionary<string, double> { { "App A", 1.5 }, { "App B", 2 } }, Values(root, "Application Usage"));
                Assert.Equal(new Dictionary<string, double> { { "cpu", 15 } }, Values(root, "Performance Counters"));
                var pivot = MiniExcel.Query(Path.Combine(root.FullName, "Application Usage", "Application Usage-Pivot.xlsx"), useHeaderRow: true).Cast<IDictionary<string, object>>().ToList();
                // The pivot has a Group column plus one column per day with data, which here means
                // only days -2 and -1.
                Assert.Equal(new[] { "Group", now.AddDays(-2).ToString("yyyy-MM-dd"), now.AddDays(-1).ToString("yyyy-MM-dd") }, pivot[0].Keys);
                // A PDF file begins with the "%PDF" header.
                Assert.StartsWith("%PDF", File.ReadAllText(Path.Combine(root.FullName, "Application Usage", "Application Usage.PDF")));
            }
        }

        private static Dictionary<string, double> Values(DirectoryInfo root, string report)
        {
            return MiniExcel.Query(Path.Combine(root.FullName, report, report + "-Table.xlsx"), useHeaderRow: true).Cast<IDictionary<string, object>>()
                .ToDictionary(row => (string)row["Group"], row => Convert.ToDouble(row["Value"]));
        }

        /// <summary>
        /// Builds a process row whose ProcessName and ApplicationName are both the given
        /// application and whose EndedOn is timeSpent seconds after startedOn.
        /// </summary>
        internal static RunningProcess Process(int serverId, int userId, string application, DateTime startedOn, int timeSpent)
        {
            return new RunningProcess { TerminalServerID = serverId, UserID = userId, ProcessName = application, ApplicationName = application, StartedOn = startedOn, EndedOn = startedOn.AddSeconds(timeSpent), TimeSpent = timeSpent };
        }

        /// <summary>
        /// Builds a counter value that is always named cpu.
        /// </summary>
        private static PerformanceCounterValue Counter(int serverId, double value, DateTime collectedOn)
        {
            return new PerformanceCounterValue { TerminalServerID = serverId, CounterName = "cpu", Value = value, CollectedOn = collectedOn };
        }
    }
}
