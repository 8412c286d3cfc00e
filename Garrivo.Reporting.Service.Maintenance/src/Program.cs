/*
 * Hands one MaintenanceService to the Service Control Manager; ServiceBase.Run blocks until the
 * service stops.
 */
using System.ServiceProcess;

namespace Garrivo.Reporting.Service.Maintenance
{
   internal static class Program
   {
      private static void Main()
      { 
         var servicesToRun = new ServiceBase[] 
                                {
                                   new MaintenanceService()
                                }; 
         ServiceBase.Run(servicesToRun);
      }
   }
}
