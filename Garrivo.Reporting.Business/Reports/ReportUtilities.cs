/*
 * Reads every row of the Reports table in ReportID order into a list that outlives the context it
 * was read with.
 */
using System.Collections.Generic;
using System.Linq;
using Garrivo.Reporting.Model;

namespace Garrivo.Reporting.Business.Reports
{
    public static class ReportUtilities
    {
        public static List<Report> GetAvailableReports()
        {
            using (var context = new TSLDbContext())
            {
                return context.Reports.OrderBy(r => r.ReportID).ToList();
            }
        }
    }
}
