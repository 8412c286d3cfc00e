/*
 * An immutable pair of the grouping and the chart type that a report is shown with, both fixed
 * when it is made.
 */
using Garrivo.Reporting.Model.Enumerations;

namespace Garrivo.Reporting.Business.Reports.Settings
{
    public class ReportVisualSettings
    {
        public ReportVisualSettings(GroupByEnum groupBy, ChartTypeEnum chartType)
        {
            GroupBy = groupBy;
            ChartType = chartType;
        }

        public GroupByEnum GroupBy { get; }
        public ChartTypeEnum ChartType { get; }
    }
}
