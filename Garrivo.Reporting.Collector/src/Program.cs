/*
 * Runs the reporting collector as a console program whose command-line switches pick one mode:
 * checking or restarting the Windows service, running the collection loop, exporting available
 * reports to files, or polling performance counters every ten seconds. Performance-counter debug
 * events raised through LogManager are written to the console and queued, and a background loop
 * drains that queue into pc_output.txt. Server names listed in pc_servers.txt narrow which servers
 * have counters collected and turn on detailed debug logging. Service tasks run before options are
 * loaded, while every other mode first needs Option.LoadOptions and a configured TSLProperties.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using Garrivo.Common.Enums;
using Garrivo.Common.PerformanceCounters;
using Garrivo.Common.WindowsEventLog;
using Garrivo.Reporting.Business;
using Garrivo.Reporting.Business.AdvancedFind;
using Garrivo.Reporting.Business.Agents;
using Garrivo.Reporting.Business.Containers;
using Garrivo.Reporting.Business.Data.Commands;
using Garrivo.Reporting.Business.Data.TerminalServicesLog;
using Garrivo.Reporting.Business.Installation;
using Garrivo.Reporting.Business.Maintenance;
using Garrivo.Reporting.Business.Reports;
using Garrivo.Reporting.Business.Reports.Settings;
using Garrivo.Reporting.Business.UserControls;
using Garrivo.Reporting.Business.UserControls.Popups;
using Garrivo.Reporting.Business.Utilities;
using Garrivo.Reporting.Business.Utilities.AD;
using Garrivo.Reporting.Base;
using Garrivo.Reporting.Base.Enums;
using Garrivo.Reporting.Model;
using Garrivo.Reporting.Model.Enumerations;
using Garrivo.Common.Time;

namespace Garrivo.Reporting.Collector
{
    class Program
    {
        /// <summary>
        /// Command timeout for the direct SqlCommand calls, counted in seconds as
        /// SqlCommand.CommandTimeout counts it, so 900 allows fifteen minutes per statement.
        /// </summary>
        private static int _TIMEOUT = 900;
        /// <summary>
        /// Shared between the debug-event handler, which runs on whatever thread raises the event,
        /// and the periodic file writer; the concurrent queue lets one enqueue while the other
        /// drains without a lock.
        /// </summary>
        private static ConcurrentQueue<string> _debugMessages = new ConcurrentQueue<string>();
        /// <summary>
        /// Set by the aggregation worker's completion handler once its DoWork loop ends;
        /// isCCUFinished plays the same role for the concurrent-usage worker.
        /// </summary>
        private static bool isAggregationFinished = false;
        private static bool isCCUFinished = false;
        private static bool isPerfCountFinished = false;
        private static bool _firstRun = true;

        static void Main(string[] args)
        {
            // Mode flags filled from the switches below; Warmup starts true and /w is the only
            // switch that clears it.
            bool SingleRun = false;
            bool Run = false;
            bool Warmup = true;
            bool Print = false;
            bool Merge = false;
            bool Create = false;
            bool Update = false;
            bool UpdateAD = false;
            bool CheckService = false;
            bool RestartService = false;
            bool cachingPC = false;

            //Loading the resolved applications in the background.
            Task.Factory.StartNew(() => ApplicationUtilities.DeserializeResolvedApplications());

            // Subscribed before any switch is read, so debug events are captured in every mode,
            // and the writer loop started next keeps flushing them for the life of the process.
            LogManager.OnLogDebugMessage += PerformanceCountersOnLogDebugMessage;
            WriteDebugMessagesPeriodically();

            // A relative name, so it resolves against the current working directory, as
            // pc_output.txt does.
            var performanceCountersCollectorEnabledFileName = "pc_servers.txt";
            if (File.Exists(performanceCountersCollectorEnabledFileName))
            {
                var lines = File.ReadAllLines(performanceCountersCollectorEnabledFileName);

                // An existing but empty file leaves the filter untouched; any line, even a blank
                // one, counts and turns filtering on.
                if (lines.Any())
                {
                    Console.WriteLine($"PC collecting is done only for the following servers (as defined in {performanceCountersCollectorEnabledFileName}): {String.Join(", ", lines)}");

                    // Names are lower-cased before they join the filter, so the casing used in the
                    // file does not carry over.
                    LogManager.PerformanceCountersFQDNFilter.AddRange(lines.Select(x => x.ToLower()).ToList());

                    LogManager.DetailedDebugLoggingEnabled = true;
                    PerformanceCountersUtilities.InitPerformanceCountersSettings();
                }
            }

            // Advanced find and the container factory are set up before switches are parsed, so
            // every mode has them.
            AdvancedFindManager.Init();
            ContainerFactory.RegisterContainersFactory(new DXContainerFactory());

            // Each argument is compared lower-cased against the known switches; unknown arguments,
            // such as the file path given with /c, fall through here, and repeating a switch
            // changes nothing.
            foreach (string s in args)
            {
                if (s.ToLower() == "/s")
                {
                    SingleRun = true;
                }
                else if (s.ToLower() == "/d")
                {
                    Run = true;
                }
                else if (s.ToLower() == "/w")
                {
                    Warmup = false;
                }
                else if (s.ToLower() == "/p")
                {
                    Print = true;
                }
                else if (s.ToLower() == "/e")
                {
                    Merge = true;
                }
                else if (s.ToLower() == "/c")
                {
                    Create = true;
                }
                else if (s.ToLower() == "/u")
                {
                    Update = true;
                }
                else if (s.ToLower() == "/ad")
                {
                    UpdateAD = true;
                }
                else if (s.ToLower() == "/cs")
                {
                    CheckService = true;
                }
                else if (s.ToLower() == "/rs")
                {
                    RestartService = true;
                }
                else if (s.ToLower() == "/pc")
                {
                    cachingPC = true;
                }

            }

            // Service tasks return before options load; if both /cs and /rs are given, only the
            // check runs.
            if (CheckService)
            {
                PerformScheduledTask(TaskTypeEnum.CheckService);
                return;
            }

            if (RestartService)
            {
                PerformScheduledTask(TaskTypeEnum.RestartService);
                return;
            }

            Option.LoadOptions();

            // Nothing below runs unless the product is configured; /u and /e then act first and
            // can combine with any later mode.
            if (TSLProperties.Configured())
            {
                if (Update)
                {
                    AddUserPermission();
                }
                if (Merge)
                {
                    // Clears the merge request: the force flag is stored as False and the saved
                    // SqlCe database path is emptied.
                    Option.UpdateOption(OptionEnum.ForceServiceToMergeData, false.ToString());
                    Option.UpdateOption(OptionEnum.MergeSqlCeDatabase, "");
                }

                // The performance-counter mode excludes the others: its loop has no exit, so Wait
                // blocks the main thread and the agent runs once every ten seconds until the
                // process is stopped.
                if (cachingPC)
                {
                    Console.WriteLine("Running PC only.");
                    Console.WriteLine("Please wait while cache is being initialized.");
                    Task.Run(async () =>
                    {
                        while (true)
                        {
                            new PerformanceCountersAgent().Execute();
                            await Task.Delay(10 * 1000);
                        }
                    }).Wait();
                    return;
                }
                else
                {
                    // Only one mode runs, in this order of precedence: /d, then /p, then /c, then
                    // /ad.
                    if (Run)
                    {
                        Execute(SingleRun, Warmup);
                    }
                    else if (Print)
                    {
                        Program.Print();
                    }
                    else if (Create)
                    {
                        // The database file is read from args[1], so /c takes effect only as one
                        // of exactly two arguments, with the path second.
                        if (args.Length == 2)
                        {
                            var sqlCEFile = args[1];
                            MergeData(sqlCEFile);
                        }
                    }
                    else if (UpdateAD)
                    {
                        using (var updateManager = new UpdateManager())
                        {

                        }
                    }
                }
            }
        }

        /// <summary>
        /// Formats each debug event as one comma-separated line: the sender's type name, a local
        /// timestamp with milliseconds in invariant culture, then server name, step, elapsed
        /// milliseconds and message. The line goes to the console at once and to the file on the
        /// writer's next flush.
        /// </summary>
        private static void PerformanceCountersOnLogDebugMessage(object sender, DebugPCData debugPcData)
        {
            var line = String.Format("{0},{1},{2},{3},{4},{5}",
                sender.GetType().Name,
                DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                debugPcData.ServerName, debugPcData.Step, debugPcData.TimeElapsedMiliseconds, debugPcData.Message);

            Console.WriteLine(line);
            _debugMessages.Enqueue(line);
        }

        /// <summary>
        /// Starts an unawaited background loop that every ten seconds moves all queued lines into a
        /// local list and appends them to pc_output.txt in one write, each followed by a newline;
        /// when nothing was queued the file is not touched.
        /// </summary>
        private static void WriteDebugMessagesPeriodically()
        {
            Task.Run(async () =>
            {
                while (true)
                {
                    List<string> messages = new List<string>();
                    while (_debugMessages.TryDequeue(out string message))
                    {
                        messages.Add(message);
                    }

                    if (messages.Any())
                    {
                        File.AppendAllText($"pc_output.txt", String.Join(Environment.NewLine, messages) + Environment.NewLine);
                    }
                    await Task.Delay(10 * 1000);
                }
            });
        }

        /// <summary>
        /// Restarts the service when asked, or when a check finds it not running, and on success
        /// stamps this server's agent record with the current UTC time as ServiceLastRecycled. A
        /// check that finds the service already running counts as success and is stamped too.
        /// </summary>
        private static void PerformScheduledTask(TaskTypeEnum type)
        {
            bool executed = false;

            if (type == TaskTypeEnum.CheckService)
            {
                var manager = new Install(false);
                if (manager.ServiceStatus != ServiceControllerStatus.Running)
                {
                    //Restarting the service
                    executed = manager.RestartService();
                }
                else
                {
                    executed = true;
                }
            }
            else if (type == TaskTypeEnum.RestartService)
            {
                executed = new Install(false).RestartService();
            }

            // Nothing is saved when the restart reported failure.
            if (executed)
            {
                using (TSLDbContext context = new TSLDbContext())
                {
                    AgentServerManager.GetOrCreateAgentForThisServer(context, true).ServiceLastRecycled = DateTime.UtcNow;
                    context.SaveChanges();
                }
            }
        }

        #region Unused

        /// <summary>
        /// Works directly against the SQL Server connection string. It makes sure the current
        /// Windows user exists as an administrator, trims or fixes rows that cross midnight,
        /// rebuilds session and group parent links and assigns server groups at random, then sets
        /// flags and empty-string defaults, resets several options and jobs, and starts the
        /// aggregation and concurrent-usage workers.
        /// </summary>
        private static void FalseDatabaseUpdate()
        {
            SqlConnection sqlConn = new SqlConnection();
            sqlConn.ConnectionString = TSLProperties.ConnectionString;
            sqlConn.Open();

            //adding the current user with logging enabled if missing
            string sql = "Insert into [Users]([Username], [LoggingEnabled], [UpdateEnabled], [Domain], [FullName], [FullUsername], [RoleID]) values (@userName, 1, 1, @domain, '', @fullUsername, " + (int)RolesEnum.Administrator + ")";
            SqlCommand s = new SqlCommand(@"SELECT * FROM [Users] WHERE [Username]=@userName", sqlConn) { CommandTimeout = _TIMEOUT };
            s.Parameters.AddWithValue("@userName", Environment.UserName);
            // ExecuteScalar returns null when the query yields no row, so res is true only when
            // the user is missing.
            bool res = s.ExecuteScalar() == null;
            if (res)
            {
                var insertCommand = new SqlCommand(sql, sqlConn);
                insertCommand.Parameters.AddWithValue("@userName", Environment.UserName);
                insertCommand.Parameters.AddWithValue("@domain", Environment.UserDomainName);
                insertCommand.Parameters.AddWithValue("@fullUsername", Environment.UserDomainName.ToUpper() + @"\" + Environment.UserName);
                insertCommand.ExecuteNonQuery();
            }

            //>>>>>>DELETE CROSS DAY ACTIVITIES
            sql = "DELETE TOP (10000) FROM [Activities] WHERE DAY([StartedOn])<>DAY([EndedOn]) OR MONTH([StartedOn])<>MONTH([EndedOn]) OR YEAR([StartedOn])<>YEAR([EndedOn])";
            ExecuteBatchCommand(sql, sqlConn);

            //>>>>>>UPDATE CROSS DAY ACTIVITIES
            sql = @"UPDATE TOP (10000) [Activities]
                        SET [Activities].[TimeSpent]= DATEDIFF(s,[StartedOn],[EndedOn])
                        WHERE [Activities].[TimeSpent]<> DATEDIFF(s,[StartedOn],[EndedOn])";
            ExecuteBatchCommand(sql, sqlConn);

            //>>>>>>DELETE CROSS DAY RUNNING PROCESSES
            sql = "DELETE TOP (10000) FROM [RunningProcesses] WHERE DAY([StartedOn])<>DAY([EndedOn]) OR MONTH([StartedOn])<>MONTH([EndedOn]) OR YEAR([StartedOn])<>YEAR([EndedOn])";
            ExecuteBatchCommand(sql, sqlConn);

            //>>>>>>UPDATE CROSS DAY RUNNING PROCESSES
            sql = @"UPDATE TOP (10000) [RunningProcesses]
                        SET [RunningProcesses].[TimeSpent]= DATEDIFF(s,[StartedOn],[EndedOn])
                        WHERE [RunningProcesses].[TimeSpent]<> DATEDIFF(s,[StartedOn],[EndedOn])";
            ExecuteBatchCommand(sql, sqlConn);

            //>>>>>>UPDATE CROSS DAY SESSIONS
            sql = "UPDATE TOP (10000) [Sessions] " +
    "SET [Sessions].[EndedOn] = convert(datetime, convert(varchar," + "YEAR([StartedOn]))" + @"+'-'+ convert(varchar," + "MONTH([StartedOn]))" + "+'-'+convert(varchar," + "DAY([StartedOn]))" + "+" + "' 23:59:58', 121) " +
    "WHERE DAY([StartedOn])<>DAY([EndedOn]) OR MONTH([StartedOn])<>MONTH([EndedOn]) OR YEAR([StartedOn])<>YEAR([EndedOn])";
            // Sessions that end on another day are cut to end at 23:59:58 on their start day,
            // using a style 121 (yyyy-mm-dd hh:mi:ss) string built from the parts of the start
            // date.
            ExecuteBatchCommand(sql, sqlConn);

            //>>>>>>RESET MIGRATED SESSIONS COLUMN PREVIOUSSESSIONID
            sql = @"UPDATE TOP (10000) [Sessions] set [PreviousSessionID]= Null WHERE [PreviousSessionID] is not Null";
            ExecuteBatchCommand(sql, sqlConn);

            //>>>>>>CORRECT MIGRATED SESSIONS COLUMN PREVIOUSSESSIONID
            DataTable dt = new DataTable();
            SqlDataAdapter da = new SqlDataAdapter();
            da.SelectCommand = new SqlCommand(@"SELECT [SessionID], [PreviousSessionID] FROM [Sessions]", sqlConn);
            da.Fill(dt);
            DataView dw = dt.DefaultView;
            // Sorting ascending by the first column, the ID, means CorrectHierarchy only points a
            // row at a row with a smaller ID, so no row can become its own ancestor.
            dw.Sort = dt.Columns[0].ToString() + " asc";
            dt = dw.ToTable();
            CorrectHierarchy(ref dt);
            foreach (DataRow r in dt.Rows)
            {
                sql = @"UPDATE [Sessions] SET [Sessions].[PreviousSessionID]=@parentId WHERE [Sessions].[SessionID]=@id";
                ExecuteIdUpdate(sql, r, sqlConn);
            }

            //>>>>>>UPDATE GROUPS SET EXISTING GROUPS TO TYPE USER
            sql = @"UPDATE TOP (10000) [Groups] SET [GroupTypeID]= 4 WHERE [GroupTypeID]=1";
            ExecuteBatchCommand(sql, sqlConn);

            //>>>>>>RESET GROUPS COLUMN PARENTGROUPID
            sql = @"UPDATE [Groups] SET [ParentGroupID]= null WHERE [GroupTypeID]=4";
            ExecuteBatchCommand(sql, sqlConn);

            //>>>>>CORRECT GROUPS COLUMN PARENTGROUPID
            DataTable dt1 = new DataTable();
            SqlDataAdapter da1 = new SqlDataAdapter();
            da1.SelectCommand = new SqlCommand(@"SELECT [GroupID], [ParentGroupID] FROM [Groups] WHERE [GroupTypeID]=2", sqlConn);
            da1.Fill(dt1);
            DataView dw1 = dt1.DefaultView;
            dw1.Sort = dt1.Columns[0].ToString() + " asc";
            dt1 = dw1.ToTable();
            CorrectHierarchy(ref dt1);
            foreach (DataRow r in dt1.Rows)
            {
                sql = @"UPDATE [Groups] SET [Groups].[ParentGroupID]=@parentId WHERE [Groups].[GroupID]=@id";
                ExecuteIdUpdate(sql, r, sqlConn);
            }

            //>>>>>>CORRECT SERVERSGROUPS COLUMN GROUPID
            DataTable dt2 = new DataTable();
            SqlDataAdapter da2 = new SqlDataAdapter(@"SELECT * FROM [ServersGroups]", sqlConn);
            da2.Fill(dt2);
            Random r1 = new Random();
            foreach (DataRow r in dt2.Rows)
            {
                r[1] = dt1.Rows[r1.Next(0, dt1.Rows.Count)][0];
            }
            foreach (DataRow r in dt2.Rows)
            {
                sql = @"UPDATE [ServersGroups] SET [ServersGroups].[GroupID]=@parentId WHERE [ServersGroups].[TerminalServerID]=@id";
                ExecuteIdUpdate(sql, r, sqlConn);
            }

            //>>>>>>UPDATE USEINREPORTS COLUMN ON GROUPS
            sql = "UPDATE TOP (10000) [Groups] SET [Groups].[UseInReports]=1 WHERE [Groups].[UseInReports]<>1";
            ExecuteBatchCommand(sql, sqlConn);

            //>>>>>>UPDATE USEINREPORTS COLUMN ON TERMINALSERVERS
            sql = "UPDATE TOP (10000) [TerminalServers] SET [TerminalServers].[UseInReports]=1 WHERE [TerminalServers].[UseInReports]<>1";
            ExecuteBatchCommand(sql, sqlConn);

            //>>>>>>UPDATE LOGGINGENABLED COLUMN ON USERS
            sql = "UPDATE TOP (10000) [Users] SET [Users].[LoggingEnabled]=1 WHERE [Users].[LoggingEnabled]<>1";
            ExecuteBatchCommand(sql, sqlConn);

            //>>>>>>ENABLE CUA AGGREGATION CCU JOBS
            new SqlCommand("UPDATE [SystemJobs] SET [SystemJobs].[ForceStart]=1, [SystemJobs].[Enabled]=1, [SystemJobs].[JobStepID]=1 " +
                " WHERE [SystemJobs].[Name]='Concurrent Usage' OR [SystemJobs].[Name]='Aggregation' OR [SystemJobs].[Name]='Extract Performance Counters'", sqlConn) { CommandTimeout = _TIMEOUT }.ExecuteNonQuery();

            //>>>>>>RESET OPTION FOR NEW COLLECT SPEED
            new SqlCommand("DELETE FROM [Options] WHERE [Options].[OptionID] IN (16,37,112)", sqlConn) { CommandTimeout = _TIMEOUT }.ExecuteNonQuery();

            //>>>>>>SETTING EMPTY VALUES FOR NEW FIELDS
            new SqlCommand("UPDATE [Activities] SET [Activities].[SourceNetworkAddress]='' WHERE [SourceNetworkAddress] is null", sqlConn) { CommandTimeout = _TIMEOUT }.ExecuteNonQuery();
            new SqlCommand("UPDATE [Activities] SET [Activities].[IPAddress]='' WHERE [IPAddress] is null", sqlConn) { CommandTimeout = _TIMEOUT }.ExecuteNonQuery();
            new SqlCommand("UPDATE [Groups] SET [Groups].[Description]='' WHERE [Description] is null", sqlConn) { CommandTimeout = _TIMEOUT }.ExecuteNonQuery();

            //>>>>>>INSERTING PC CONFIG FORM
            if (new SqlCommand("SELECT * FROM [Options] WHERE [Options].[OptionID]=114", sqlConn).ExecuteScalar() == null)
            {
                new SqlCommand("INSERT INTO [Options]([OptionID], [OptionValue]) VALUES(114, 'True')", sqlConn) { CommandTimeout = _TIMEOUT }.ExecuteNonQuery();
            }
            else
            {
                new SqlCommand("UPDATE [Options] SET [Options].[OptionValue]='True' WHERE [Options].[OptionID]=114", sqlConn) { CommandTimeout = _TIMEOUT }.ExecuteNonQuery();
            }

            sqlConn.Close();

            // Both workers run in the background and set their finished flags on completion;
            // nothing in this method waits for them.
            BackgroundWorker worker = new BackgroundWorker();
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
            worker.RunWorkerAsync(new AggregationAgent());
            BackgroundWorker CCUworker = new BackgroundWorker();
            CCUworker.DoWork += CCUworker_DoWork;
            CCUworker.RunWorkerCompleted += CCUworker_RunWorkerCompleted;
            CCUworker.RunWorkerAsync(new ConcurrentUsageSummaryAgent());
        }

        private static void ExecuteIdUpdate(string sqlString, DataRow row, SqlConnection sqlConn)
        {
            var command = new SqlCommand(sqlString, sqlConn) { CommandTimeout = _TIMEOUT };
            command.Parameters.AddWithValue("@parentId", row[1].ToString().Length == 0 ? DBNull.Value : row[1]);
            command.Parameters.AddWithValue("@id", row[0]);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Repeats the statement while it reports exactly 10000 affected rows, matching the TOP
        /// (10000) batches the callers use. For 25000 matching rows the passes affect 10000, 10000
        /// and 5000, and the third pass ends the loop.
        /// </summary>
        private static void ExecuteBatchCommand(string sqlString, SqlConnection sqlConn)
        {
            int Rows = 0;
            var command = new SqlCommand(sqlString, sqlConn);
            command.CommandTimeout = _TIMEOUT;
            do
            {
                Rows = command.ExecuteNonQuery();
            }
            while (Rows == 10000);
        }

        private static void CCUworker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            isCCUFinished = true;
        }

        /// <summary>
        /// Runs the concurrent-usage agent again whenever a pass moves
        /// LastConcurrentUsagePopulateTime to a different calendar day, so a backlog spanning
        /// several days is worked off. A pass that leaves the date on the same day ends the loop,
        /// and that last pass's result becomes the worker result.
        /// </summary>
        private static void CCUworker_DoWork(object sender, DoWorkEventArgs e)
        {
            DateTime dtBefore, dtAfter;
            do
            {
                dtBefore = Option.GetOption_DateTime(OptionEnum.LastConcurrentUsagePopulateTime);
                ConcurrentUsageSummaryAgent agent = (ConcurrentUsageSummaryAgent)e.Argument;
                e.Result = agent.Execute();
                dtAfter = Option.GetOption_DateTime(OptionEnum.LastConcurrentUsagePopulateTime);
            }
            while (dtAfter.Date != dtBefore.Date);
        }

        private static void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            isAggregationFinished = true;
        }

        /// <summary>
        /// The same catch-up loop for the aggregation agent, keyed on the date part of
        /// LastDailyPopulate. If a pass advances it from day 1 to day 2 of a month another pass
        /// runs, and a pass that leaves it on day 2 stops.
        /// </summary>
        private static void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            DateTime dtBefore, dtAfter;
            do
            {
                dtBefore = Option.GetOption_DateTime(OptionEnum.LastDailyPopulate).Date;
                AggregationAgent agent = (AggregationAgent)e.Argument;
                e.Result = agent.Execute();
                dtAfter = Option.GetOption_DateTime(OptionEnum.LastDailyPopulate).Date;
            }
            while (dtAfter.Date != dtBefore.Date);
        }

        /// <summary>
        /// Gives each row a random earlier row as parent: row 0 gets NULL, row 1 gets row 0, and
        /// row i gets one of rows 0 to i/2 - 1 because Random.Next excludes its upper bound. For i
        /// = 2 or 3 that is row 0, and for i = 5 it is row 0 or 1. Rows 0 and 1 are indexed
        /// directly, so the table needs at least two rows.
        /// </summary>
        private static void CorrectHierarchy(ref DataTable dataTableIDs)
        {
            dataTableIDs.Rows[0][1] = DBNull.Value;
            dataTableIDs.Rows[1][1] = dataTableIDs.Rows[0].ItemArray[0];
            Random r = new Random();
            for (int i = 2; i < dataTableIDs.Rows.Count; i++)
            {
                dataTableIDs.Rows[i][1] = dataTableIDs.Rows[r.Next(0, i / 2)].ItemArray[0];
            }
        }
        #endregion

        /// <summary>
        /// Ensures the current Windows user has the administrator role: a missing user is inserted
        /// with that role and two true flags, and an existing one is promoted and saved.
        /// </summary>
        private static void AddUserPermission()
        {
            Users users = new Users();
            UsersRow user = users.GetByUsername(System.Environment.UserName);
            if (user == null)
            {
                users.Insert(Environment.UserName, "", "", "", true, true, Environment.UserDomainName, "", (int)RolesEnum.Administrator);
            }
            else
            {
                user.RoleID = (int)RolesEnum.Administrator;
                users.Update(user);
            }
        }

        private static void MergeData(string SqlCeDatabase)
        {
            bool SqlCeExists = File.Exists(SqlCeDatabase);
        }

        /// <summary>
        /// Exports available reports into a new folder named from the local time in the sortable u
        /// format, with the space replaced by T and colons by hyphens so the name is valid on
        /// Windows. Each exported report gets its own subfolder.
        /// </summary>
        private static void Print()
        {
            DirectoryInfo root = Directory.CreateDirectory(DateTime.Now.ToString("u").Replace(' ', 'T').Replace(':', '-'));
            ReportContainer rc = new ReportContainer();

            // One shared filter for every export: the last 30 days up to now as a custom interval,
            // restricted to server ID 1 and user ID 1.
            Filters f = new Filters();
            f.StartDate = DateTime.Now.AddDays(-30);
            f.EndDate = DateTime.Now;
            f.DateFilterOption = DateFilterOptionEnum.CustomInterval;
            f.SetSingleSelectionServer(new int[] { 1 });
            f.SetSingleSelectionUser(new int[] { 1 });
            f.SetSingleSelectionServer(new int[] { 1 });

            foreach (Report report in ReportUtilities.GetAvailableReports())
            {
                ReportTypeEnum rt = (ReportTypeEnum)report.ReportID;

                switch (rt)
                {
                    // These three report types are skipped and get no folder.
                    case ReportTypeEnum.UnknownPlaceholder:
                    case ReportTypeEnum.Administrative:
                    case ReportTypeEnum.ApplicationActivity:
                        break;
                    default:
                        var dirToSaveFile = root.CreateSubdirectory(report.ReportName);

                        // This instance is built with empty filters and only supplies the default
                        // grouping and chart type for the visual settings used to load the report
                        // into the container.
                        ReportBase r = ReportBase.Factory(rt, new Filters(), isCloned: false);
                        ReportVisualSettings vs = new ReportVisualSettings(r.DefaultGroupBy, r.DefaultChartType);
                        rc.ReloadReport(rt, f, vs, isPrinting: true);

                        foreach (ExportFormatEnum exportFormat in Enum.GetValues(typeof(ExportFormatEnum)))
                        {
                            // A format is tried when the report loaded, and the two Excel formats
                            // are tried even when it did not.
                            if (rc.ReportState == ReportStateEnum.Loaded || exportFormat == ExportFormatEnum.PivotXLS || exportFormat == ExportFormatEnum.TableXLS)
                            {
                                try
                                {
                                    var fileToSave = "";
                                    switch (exportFormat)
                                    {
                                        // HTM, MHT and Image are never exported; fileToSave stays
                                        // empty, so the existence check below is skipped for them.
                                        case ExportFormatEnum.HTM:
                                        case ExportFormatEnum.MHT:
                                        case ExportFormatEnum.Image:
                                            break;
                                        default:
                                            // Both Excel exports are written only when the
                                            // container holds a non-empty DynamicSQLCommand, and
                                            // they are passed a path rather than a stream, naming
                                            // the files ReportName-Pivot.xlsx or
                                            // ReportName-Table.xlsx.
                                            if (exportFormat == ExportFormatEnum.PivotXLS)
                                            {
                                                //Check if this needs "pivoting"
                                                if (!String.IsNullOrEmpty(rc.DynamicSQLCommand))
                                                {
                                                    fileToSave = Path.Combine(dirToSaveFile.FullName,
                                                    report.ReportName + "-Pivot.xlsx");
                                                    rc.Print(exportFormat, fileToSave);
                                                }
                                            }
                                            else if (exportFormat == ExportFormatEnum.TableXLS)
                                            {
                                                //Check if this needs "pivoting"
                                                if (!String.IsNullOrEmpty(rc.DynamicSQLCommand))
                                                {
                                                    fileToSave = Path.Combine(dirToSaveFile.FullName,
                                                    report.ReportName + "-Table.xlsx");
                                                    rc.Print(exportFormat, fileToSave);
                                                }
                                            }
                                            else
                                            {
                                                // Other formats are streamed into a file named after
                                                // the report with the enum member's name as
                                                // extension, so a member named Xyz yields
                                                // ReportName.Xyz; FileMode.Create overwrites any
                                                // existing file.
                                                fileToSave = Path.Combine(dirToSaveFile.FullName,
                                                    report.ReportName + "." + exportFormat.ToString());

                                                using (var stream = new FileStream(fileToSave, System.IO.FileMode.Create))
                                                {
                                                    rc.Print(exportFormat, stream);
                                                }
                                            } 

                                            // A path was chosen but no file appeared, so the
                                            // export is logged as failed. An exception from any
                                            // export is logged with the same message, and the loop
                                            // moves on to the next format.
                                            if (!String.IsNullOrEmpty(fileToSave) && !File.Exists(fileToSave))
                                            {
                                                EventLogManager.WriteEntry($"Export failed for {rt}, format: {exportFormat}", EventLogEntryType.Error, TracingLevelEnum.Basic);
                                            }
                                            break;
                                    }
                                }
                                catch (Exception)
                                {
                                    EventLogManager.WriteEntry($"Export failed for {rt}, format: {exportFormat}", EventLogEntryType.Error, TracingLevelEnum.Basic);
                                }
                            }
                        }

                        break;
                }
            }
        }

        /// <summary>
        /// Each pass runs maintenance and then the offline check, each with a new instance that is
        /// disposed, and then waits the configured interval. With SingleRun it returns after one
        /// pass, so the collectors started above get their first pass in; otherwise it never returns.
        /// </summary>
        public static void Execute(bool SingleRun, bool Warmup)
        {
            ServiceLogger.LogOperation(ServiceLogSourceEnum.Collector, ServiceLogTypeEnum.Info, $"ServerStatusCollector running.");
            // The server status collector starts only when its option is on, while Analyzer2
            // starts on every call; both start once, before the loop.
            if (Option.GetOption_Bool(OptionEnum.ServerStatusCollectorEnabled))
            {
                ServerStatusCollector.StartCollecting();
            }

            ServiceLogger.LogOperation(ServiceLogSourceEnum.Collector, ServiceLogTypeEnum.Info, $"Analyzer2 running.");
            Analyzer2.StartCollecting();
            do
            {
                using (MaintenanceManager maintenanceManager = new MaintenanceManager(Environment.MachineName))
                {
                    maintenanceManager.PerformMaintenance();
                }

                using (ServerOfflineCheckAgent serverOfflineCheckAgent = new ServerOfflineCheckAgent())
                {
                    serverOfflineCheckAgent.Execute();
                }
                // The wait comes after each pass, so a single run also waits one interval before
                // returning.
                Thread.Sleep(Option.GetInterval());
            }
            while (!SingleRun);
        }

        /// <summary>
        /// Selects which service action PerformScheduledTask takes; only /cs and /rs produce these
        /// values.
        /// </summary>
        private enum TaskTypeEnum
        {
            CheckService = 0,
            RestartService = 1
        }
    }
}
