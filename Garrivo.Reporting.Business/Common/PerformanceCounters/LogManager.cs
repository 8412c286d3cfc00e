/*
 * Carries timing messages from counter collection to whoever subscribes to OnLogDebugMessage, but
 * only while DetailedDebugLoggingEnabled is set; with it off or with no subscriber, messages are
 * dropped.
 */
using System;
using System.Collections.Generic;

namespace Garrivo.Common.PerformanceCounters
{
    public class DebugPCData
    {
        public string ServerName { get; set; }
        public string Step { get; set; }
        public long TimeElapsedMiliseconds { get; set; }
        public string Message { get; set; }
    }

    public static class LogManager
    {
        /// <summary>
        /// The event is raised on the caller's thread, so a slow handler delays collection.
        /// </summary>
        public static event EventHandler<DebugPCData> OnLogDebugMessage;

        /// <summary>
        /// Lower-cased names of the only servers whose performance counters are collected; empty for all.
        /// </summary>
        public static List<string> PerformanceCountersFQDNFilter { get; } = new List<string>();

        /// <summary>
        /// This is off by default, so LogDebugMessage does nothing until a host turns it on.
        /// </summary>
        public static bool DetailedDebugLoggingEnabled { get; set; }

        public static void LogDebugMessage(object sender, string serverName, string step, long timeElapsedMiliseconds, string message)
        {
            if (DetailedDebugLoggingEnabled)
            {
                OnLogDebugMessage?.Invoke(sender, new DebugPCData { ServerName = serverName, Step = step, TimeElapsedMiliseconds = timeElapsedMiliseconds, Message = message });
            }
        }
    }
}
