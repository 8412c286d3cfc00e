/*
 * Runs an endless background loop that pings each terminal server by name with a five-second
 * timeout. Each server that answers is marked online with the current time as LastSeenOn and saved
 * at once. Servers that give no answer are left unchanged here; it is ServerOfflineCheckAgent that
 * later marks a server with a stale LastSeenOn as offline.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Garrivo.Reporting.Model;

namespace Garrivo.Reporting.Business.Agents
{
    /// <summary>
    /// Pings the terminal servers and marks those that answer online.
    /// </summary>
    public static class ServerStatusCollector
    {
        public static void StartCollecting()
        {
            Task.Factory.StartNew(() =>
            {
                while (true)
                {
                    using (var context = new TSLDbContext())
                    using (var ping = new Ping())
                    {
                        foreach (var server in context.TerminalServers.ToList())
                        {
                            try
                            {
                                // A timeout or other failed status leaves the server untouched;
                                // only PingException is caught, and any other exception ends the
                                // loop.
                                if (ping.Send(server.ServerName, 5000).Status == IPStatus.Success)
                                {
                                    server.IsOnline = true;
                                    server.LastSeenOn = DateTime.Now;
                                    context.SaveChanges();
                                }
                            }
                            catch (PingException)
                            {
                                // An unknown name gives no answer.
                            }
                        }
                    }
                    // The sleep comes after the whole pass, so the time between passes is the
                    // interval plus the time spent pinging.
                    Thread.Sleep(Option.GetInterval());
                }
            }, TaskCreationOptions.LongRunning);
        }
    }
}
