/*
 * Restarts the main Windows service. It stops the service unless it is already stopped, waits up
 * to 30 seconds for each of the stopped and running states, and reports progress on the console
 * unless silent. Any failure, including a wait that times out, is written to the console and the
 * event log and returns false instead of throwing. ServiceStatus opens a fresh controller on each
 * read.
 */
using System;
using System.Diagnostics;
using System.ServiceProcess;
using Garrivo.Common.WindowsEventLog;
using Garrivo.Reporting.Base;

namespace Garrivo.Reporting.Business.Installation
{
    /// <summary>
    /// Controls the main service.
    /// </summary>
    public class Install
    {
        private static readonly TimeSpan _waitTimeout = TimeSpan.FromSeconds(30);
        private readonly bool _silent;

        public Install(bool silent)
        {
            _silent = silent;
        }

        /// <summary>
        /// Reading Status throws when the service is not installed.
        /// </summary>
        public ServiceControllerStatus ServiceStatus
        {
            get
            {
                using (var serviceController = new ServiceController(AppProperties.ServiceName))
                {
                    return serviceController.Status;
                }
            }
        }

        public bool RestartService()
        {
            try
            {
                using (var serviceController = new ServiceController(AppProperties.ServiceName))
                {
                    // When the service is already stopped, Stop is skipped and the wait below
                    // returns at once.
                    if (serviceController.Status != ServiceControllerStatus.Stopped)
                    {
                        Say($"Stopping {AppProperties.ServiceDisplayName}...");
                        serviceController.Stop();
                    }
                    // WaitForStatus throws a timeout exception after 30 seconds, which lands in
                    // the catch and gives false.
                    serviceController.WaitForStatus(ServiceControllerStatus.Stopped, _waitTimeout);
                    Say($"Starting {AppProperties.ServiceDisplayName}...");
                    serviceController.Start();
                    serviceController.WaitForStatus(ServiceControllerStatus.Running, _waitTimeout);
                }
                Say($"{AppProperties.ServiceDisplayName} is running.");
                return true;
            }
            catch (Exception ex)
            {
                // The console gets only the message, while the event log gets the full exception.
                Say($"{AppProperties.ServiceDisplayName} could not be restarted: {ex.Message}");
                EventLogManager.WriteEntry($"{AppProperties.ServiceDisplayName} could not be restarted: {ex}", EventLogEntryType.Error);
                return false;
            }
        }

        private void Say(string message)
        {
            if (!_silent)
            {
                Console.WriteLine(message);
            }
        }
    }
}
