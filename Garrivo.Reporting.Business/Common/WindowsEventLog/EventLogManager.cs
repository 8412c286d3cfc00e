/*
 * Writes messages to the Windows Application log under one source, creating the source when it is
 * first needed, and drops messages whose level is above TracingLevel.
 */
using System;
using System.Diagnostics;
using Garrivo.Common.Enums;

namespace Garrivo.Common.WindowsEventLog
{
    public static class EventLogManager
    {
        public const string Source = "Garrivo Reporting";

        /// <summary>
        /// Entries of a higher level than this are not written.
        /// </summary>
        public static TracingLevelEnum TracingLevel { get; set; } = TracingLevelEnum.Basic;

        public static void WriteEntry(string message, EventLogEntryType type)
        {
            // Messages without a level count as Basic, so they are written unless TracingLevel is
            // None.
            WriteEntry(message, type, TracingLevelEnum.Basic);
        }

        public static void WriteEntry(string message, EventLogEntryType type, TracingLevelEnum level)
        {
            if (level > TracingLevel)
            {
                return;
            }
            try
            {
                // Checking for or creating a source can throw without enough rights; the catch
                // below swallows that and any failure to write.
                if (!EventLog.SourceExists(Source))
                {
                    EventLog.CreateEventSource(Source, "Application");
                }
                EventLog.WriteEntry(Source, message, type);
            }
            catch (Exception)
            {
                // Logging never throws to its caller.
            }
        }
    }
}
