/*
 * Writes one ServiceLogs row per call, in its own context, stamped with this machine's name and
 * the current UTC time.
 */
using System;
using Garrivo.Reporting.Base.Enums;
using Garrivo.Reporting.Model;

namespace Garrivo.Reporting.Business.Utilities
{
    public static class ServiceLogger
    {
        public static void LogOperation(ServiceLogSourceEnum source, ServiceLogTypeEnum type, string message)
        {
            using (var context = new TSLDbContext())
            {
                context.ServiceLogs.Add(new ServiceLog { Source = source, Type = type, Message = message, ServerName = Environment.MachineName, LoggedOn = DateTime.UtcNow });
                context.SaveChanges();
            }
        }
    }
}
