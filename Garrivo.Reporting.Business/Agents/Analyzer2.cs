/*
 * Polls every terminal server in the database on a background loop, lists its processes and keeps
 * one RunningProcesses row per process. The row's EndedOn and TimeSpent are extended while the
 * same server, process id and name keep showing up in consecutive passes. The rows seen in a pass
 * are carried to the next pass in a static dictionary, so a process that is missing from one pass
 * gets a new row if it appears again. Users seen for the first time are inserted with logging
 * enabled, and processes of users with logging turned off are skipped. A failure on one server is
 * written to the event log, and the loop moves on to the next server.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Garrivo.Common.WindowsEventLog;
using Garrivo.Reporting.Business.Data.TerminalServicesLog;
using Garrivo.Reporting.Business.Utilities;
using Garrivo.Reporting.Model;
using Garrivo.Reporting.Model.Enumerations;
using Garrivo.Stubs;

namespace Garrivo.Reporting.Business.Agents
{
    /// <summary>
    /// Records the processes that run on the terminal servers.
    /// </summary>
    public static class Analyzer2
    {
        /// <summary>
        /// The rows of the processes seen in the last pass, by server, process id and name.
        /// </summary>
        private static Dictionary<(int, int, string), RunningProcess> _running = new Dictionary<(int, int, string), RunningProcess>();

        /// <summary>
        /// Starts an endless collect-then-sleep loop on a long-running task; nothing stops it, and
        /// an exception thrown outside the per-server try, such as while loading users, ends the
        /// task.
        /// </summary>
        public static void StartCollecting()
        {
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    Collect();
                    Thread.Sleep(Option.GetInterval());
                }
            }, TaskCreationOptions.LongRunning);
        }

        private static void Collect()
        {
            // A new dictionary is built each pass and swapped into _running only after all servers
            // are done, so any key absent from this pass starts a new row next time.
            var running = new Dictionary<(int, int, string), RunningProcess>();
            using (var context = new TSLDbContext())
            {
                // Users are loaded once per pass; GetOrAddUser appends newcomers to this list, so
                // later processes of the same user find them without another insert.
                var users = context.Users.ToList();
                foreach (var server in context.TerminalServers.ToList())
                {
                    try
                    {
                        // One timestamp per server is shared by its new rows' StartedOn, its
                        // updated EndedOn and the server's LastSeenOn.
                        var now = DateTime.Now;
                        foreach (var process in LocalAccounts.GetProcesses(server.ServerName))
                        {
                            var user = GetOrAddUser(users, process.UserName);
                            if (!user.LoggingEnabled)
                            {
                                continue;
                            }
                            var key = (server.TerminalServerID, process.ProcessId, process.ProcessName);
                            if (_running.TryGetValue(key, out var row))
                            {
                                // The row came from the previous pass's context, which is already
                                // disposed, so it is attached here; changing its properties
                                // afterwards makes SaveChanges update them.
                                context.RunningProcesses.Attach(row);
                                row.EndedOn = now;
                                // StartedOn 10:00:00 and now 10:05:30 give 330 seconds; the cast
                                // drops any fraction of a second.
                                row.TimeSpent = (int)(now - row.StartedOn).TotalSeconds;
                            }
                            else
                            {
                                // A first sighting starts with StartedOn equal to EndedOn, so
                                // TimeSpent stays 0 until a later pass sees the process again.
                                row = new RunningProcess
                                {
                                    TerminalServerID = server.TerminalServerID,
                                    UserID = user.UserID,
                                    ProcessID = process.ProcessId,
                                    ProcessName = process.ProcessName,
                                    ApplicationName = ApplicationUtilities.ResolveApplicationName(process.ProcessName),
                                    StartedOn = now,
                                    EndedOn = now
                                };
                                context.RunningProcesses.Add(row);
                            }
                            running[key] = row;
                        }
                        server.IsOnline = true;
                        server.LastSeenOn = now;
                        // Saving per server keeps the rows of servers handled before a later
                        // server fails.
                        context.SaveChanges();
                    }
                    catch (Exception ex)
                    {
                        EventLogManager.WriteEntry($"Collecting from {server.ServerName} failed: {ex.Message}", EventLogEntryType.Error);
                    }
                }
            }
            _running = running;
        }

        /// <summary>
        /// Inserts an unknown username through Users, which saves in its own context, then reads
        /// the row back to get its generated UserID; the new user has logging and updates enabled
        /// and the User role.
        /// </summary>
        private static UsersRow GetOrAddUser(List<UsersRow> users, string username)
        {
            var user = users.FirstOrDefault(u => u.Username == username);
            if (user == null)
            {
                var table = new Users();
                table.Insert(username, "", "", "", true, true, "", "", (int)RolesEnum.User);
                user = table.GetByUsername(username);
                users.Add(user);
            }
            return user;
        }
    }
}
