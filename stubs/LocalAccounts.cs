// Stand-in for the Windows account services (Terminal Services process list and Active
// Directory): both answer from this machine's processes and its account database, /etc/passwd.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Garrivo.Stubs
{
    public class TerminalServicesProcess
    {
        public int ProcessId { get; set; }
        public string ProcessName { get; set; }
        public string UserName { get; set; }
    }

    public static class LocalAccounts
    {
        private static string[][] Accounts()
        {
            return File.ReadAllLines("/etc/passwd").Select(line => line.Split(':')).Where(fields => fields.Length > 4).ToArray();
        }

        /// <summary>
        /// The processes of a terminal server with their owners' user names. Only this machine answers.
        /// </summary>
        public static List<TerminalServicesProcess> GetProcesses(string serverName)
        {
            if (!string.Equals(serverName, Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                throw new Win32Exception(1722, $"The RPC server {serverName} is unavailable.");
            }
            var names = Accounts().GroupBy(fields => fields[2]).ToDictionary(group => group.Key, group => group.First()[0]);
            var processes = new List<TerminalServicesProcess>();
            foreach (var process in Process.GetProcesses())
            {
                try
                {
                    var uid = File.ReadLines($"/proc/{process.Id}/status").First(line => line.StartsWith("Uid:")).Split('\t')[1];
                    processes.Add(new TerminalServicesProcess { ProcessId = process.Id, ProcessName = process.ProcessName, UserName = names.TryGetValue(uid, out var name) ? name : uid });
                }
                catch (Exception)
                {
                    // The process ended while it was read.
                }
            }
            return processes;
        }

        /// <summary>
        /// The directory's full name of a user (the first GECOS field), or null when the user is unknown.
        /// </summary>
        public static string FindFullName(string username)
        {
            return Accounts().Where(fields => fields[0] == username).Select(fields => fields[4].Split(',')[0]).FirstOrDefault();
        }
    }
}
