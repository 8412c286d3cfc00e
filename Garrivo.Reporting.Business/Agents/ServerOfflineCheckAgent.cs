/*
 * Marks offline the online servers whose LastSeenOn is older than the configured number of
 * minutes, saving and logging a warning for each one; the context lives as long as the agent and
 * is released by Dispose.
 */
using System;
using System.Linq;
using Garrivo.Reporting.Base.Enums;
using Garrivo.Reporting.Business.Utilities;
using Garrivo.Reporting.Model;
using Garrivo.Reporting.Model.Enumerations;

namespace Garrivo.Reporting.Business.Agents
{
    /// <summary>
    /// Marks offline the servers not seen for ServerOfflineMinutes (10 when missing).
    /// </summary>
    public class ServerOfflineCheckAgent : IDisposable
    {
        private readonly TSLDbContext _context = new TSLDbContext();

        public void Execute()
        {
            // With the default 10 and now 12:00, servers last seen before 11:50 are marked
            // offline; a null LastSeenOn never compares as older, so such a server stays online.
            var seenBefore = DateTime.Now.AddMinutes(-Option.GetOption_Int(OptionEnum.ServerOfflineMinutes, 10));
            foreach (var server in _context.TerminalServers.Where(s => s.IsOnline && s.LastSeenOn < seenBefore).ToList())
            {
                server.IsOnline = false;
                _context.SaveChanges();
                ServiceLogger.LogOperation(ServiceLogSourceEnum.Collector, ServiceLogTypeEnum.Warning, $"{server.ServerName} is offline");
            }
        }

        public void Dispose()
        {
            _context.Dispose();
        }
    }
}
