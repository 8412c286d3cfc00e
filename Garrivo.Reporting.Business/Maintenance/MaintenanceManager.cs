/*
 * Deletes old running processes, counter values and service logs, at most once per 24 hours for
 * the named agent server, judged by its LastMaintenance in UTC. The agent row is created when
 * missing and is saved together with its new LastMaintenance after the deletes.
 */
using System;
using Garrivo.Reporting.Business.Agents;
using Garrivo.Reporting.Model;
using Garrivo.Reporting.Model.Enumerations;
using Microsoft.EntityFrameworkCore;

namespace Garrivo.Reporting.Business.Maintenance
{
    /// <summary>
    /// Once a day for each agent server, deletes the data older than DataRetentionDays (90 when missing).
    /// </summary>
    public class MaintenanceManager : IDisposable
    {
        private readonly TSLDbContext _context = new TSLDbContext();
        private readonly string _machineName;

        public MaintenanceManager(string machineName)
        {
            _machineName = machineName;
        }

        public void PerformMaintenance()
        {
            var agent = AgentServerManager.GetOrCreateAgent(_context, _machineName, true);
            // A null LastMaintenance compares false, so a new agent is maintained at once; if the
            // last run was at 08:00 UTC yesterday and it is now 07:00 UTC, this returns.
            if (agent.LastMaintenance > DateTime.UtcNow.AddDays(-1))
            {
                return;
            }
            // The cutoff uses local time while LastMaintenance uses UTC; with the default 90, rows
            // older than 90 days before now are deleted.
            var keepFrom = DateTime.Now.AddDays(-Option.GetOption_Int(OptionEnum.DataRetentionDays, 90));
            // The raw deletes run at once, outside SaveChanges, so they stay done even if the save
            // below fails; {0} is sent as a query parameter.
            _context.Database.ExecuteSqlRaw("DELETE FROM \"RunningProcesses\" WHERE \"StartedOn\" < {0}", keepFrom);
            _context.Database.ExecuteSqlRaw("DELETE FROM \"PerformanceCounterValues\" WHERE \"CollectedOn\" < {0}", keepFrom);
            _context.Database.ExecuteSqlRaw("DELETE FROM \"ServiceLogs\" WHERE \"LoggedOn\" < {0}", keepFrom);
            agent.LastMaintenance = DateTime.UtcNow;
            _context.SaveChanges();
        }

        public void Dispose()
        {
            _context.Dispose();
        }
    }
}
