/*
 * Names of the main Windows service and of its maintenance service, whose name appends Maintenance
 * to the main one.
 */
namespace Garrivo.Reporting.Base
{
    public static class AppProperties
    {
        public const string ServiceName = "GarrivoReporting";
        public const string ServiceDisplayName = "Garrivo Reporting";
        public const string MaintenanceServiceName = ServiceName + "Maintenance";
    }
}
