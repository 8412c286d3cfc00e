/*
 * Builds a process-wide list that pairs each chosen terminal server with a
 * System.Diagnostics.PerformanceCounter for each entry of _counters.
 * InitPerformanceCountersSettings replaces the whole list on every call. It reads LogManager's
 * FQDN filter as it stands at that moment, so the filter must be set before the call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Garrivo.Common.PerformanceCounters;
using Garrivo.Reporting.Model;

namespace Garrivo.Reporting.Business.Utilities
{
    public class CachedPerformanceCounter
    {
        public int TerminalServerID { get; set; }
        public string ServerName { get; set; }
        public PerformanceCounter Counter { get; set; }
    }

    public static class PerformanceCountersUtilities
    {
        /// <summary>
        /// Category, counter and instance of each counter collected.
        /// </summary>
        private static readonly string[][] _counters =
        {
            new[] { "Processor", "% Processor Time", "_Total" }
        };

        public static List<CachedPerformanceCounter> Cache { get; private set; } = new List<CachedPerformanceCounter>();

        /// <summary>
        /// Builds the counter cache for the terminal servers, only those in LogManager.PerformanceCountersFQDNFilter when it has entries.
        /// </summary>
        public static void InitPerformanceCountersSettings()
        {
            var filter = LogManager.PerformanceCountersFQDNFilter;
            using (var context = new TSLDbContext())
            {
                // A server is chosen when its lower-cased ServerName is in the filter, so the
                // filter must hold lower-case names. An empty filter chooses every server.
                Cache = context.TerminalServers.ToList()
                    .Where(server => !filter.Any() || filter.Contains(server.ServerName.ToLower()))
                    .SelectMany(server => _counters.Select(counter => new CachedPerformanceCounter
                    {
                        TerminalServerID = server.TerminalServerID,
                        ServerName = server.ServerName,
                        Counter = new PerformanceCounter(counter[0], counter[1], counter[2],
                            string.Equals(server.ServerName, Environment.MachineName, StringComparison.OrdinalIgnoreCase) ? "." : server.ServerName)
                    }))
                    .ToList();
            }
        }
    }
}
