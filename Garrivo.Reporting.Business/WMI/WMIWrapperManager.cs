/*
 * Runs a WQL query against root\cimv2 on a named computer and returns each result. Disposing the
 * manager disposes its searcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;

namespace Garrivo.Reporting.Business.WMI
{
    public class WMIWrapperManager : IDisposable
    {
        private readonly ManagementObjectSearcher _searcher;

        public WMIWrapperManager(string computerName, string wqlQuery)
        {
            _searcher = new ManagementObjectSearcher(new ManagementScope($@"\\{computerName}\root\cimv2"), new ObjectQuery(wqlQuery));
        }

        public IEnumerable<ManagementBaseObject> Get()
        {
            // Each call to Get runs the query again.
            return _searcher.Get().Cast<ManagementBaseObject>();
        }

        public void Dispose()
        {
            _searcher.Dispose();
        }
    }
}
