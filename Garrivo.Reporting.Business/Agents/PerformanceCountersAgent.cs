/*
 * Reads the next value of every cached performance counter, grouped by server name, and stores the
 * values one server at a time with a SaveChanges per server. The cache is filled from settings
 * only when it is empty. Read and store times per server go to LogManager, which passes them on
 * only when detailed debug logging is on.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Garrivo.Common.PerformanceCounters;
using Garrivo.Reporting.Business.Utilities;
using Garrivo.Reporting.Model;

namespace Garrivo.Reporting.Business.Agents
{
    /// <summary>
    /// Stores one value of every cached performance counter.
    /// </summary>
    public class PerformanceCountersAgent
    {
        public void Execute()
        {
            if (!PerformanceCountersUtilities.Cache.Any())
            {
                PerformanceCountersUtilities.InitPerformanceCountersSettings();
            }
            using (var context = new TSLDbContext())
            {
                foreach (var server in PerformanceCountersUtilities.Cache.GroupBy(c => c.ServerName))
                {
                    var watch = Stopwatch.StartNew();
                    // CounterName joins category and counter with a backslash, so category
                    // Processor and counter % Processor Time give Processor\% Processor Time;
                    // ToList forces all reads before the read time is logged.
                    var values = server.Select(c => new PerformanceCounterValue
                    {
                        TerminalServerID = c.TerminalServerID,
                        CounterName = $@"{c.Counter.CategoryName}\{c.Counter.CounterName}",
                        Value = c.Counter.NextValue(),
                        CollectedOn = DateTime.Now
                    }).ToList();
                    LogManager.LogDebugMessage(this, server.Key, "Read", watch.ElapsedMilliseconds, $"{values.Count} counters read");
                    // The watch is restarted so that the store time excludes the reading.
                    watch.Restart();
                    context.PerformanceCounterValues.AddRange(values);
                    context.SaveChanges();
                    LogManager.LogDebugMessage(this, server.Key, "Store", watch.ElapsedMilliseconds, $"{values.Count} values stored");
                }
            }
        }
    }
}
