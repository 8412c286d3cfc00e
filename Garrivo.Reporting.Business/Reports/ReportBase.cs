/*
 * Builds, for one report type, a PostgreSQL command that groups one table by a chosen column and
 * by calendar day, with one aggregate value per pair. Factory picks the subclass. Each subclass
 * fixes the table, its entity type, the time column and the value expression, and names a default
 * grouping and chart. CreateCommand turns the date range and each usable selection into
 * parameters, and orders the rows by group and then by day.
 */
using System;
using System.Collections.Generic;
using Garrivo.Reporting.Business.AdvancedFind;
using Garrivo.Reporting.Model;
using Garrivo.Reporting.Model.Enumerations;
using Npgsql;

namespace Garrivo.Reporting.Business.Reports
{
    /// <summary>
    /// A report of one value per group and day from one table, within the filters.
    /// </summary>
    public abstract class ReportBase
    {
        /// <summary>
        /// Maps each grouping to the column it groups by. A GroupByEnum missing here makes
        /// CreateCommand throw KeyNotFoundException. These columns are not checked against the
        /// entity, so they must exist in the report's table.
        /// </summary>
        private static readonly Dictionary<GroupByEnum, string> _groupColumns = new Dictionary<GroupByEnum, string>
        {
            { GroupByEnum.Server, "TerminalServerID" },
            { GroupByEnum.User, "UserID" },
            { GroupByEnum.Application, "ApplicationName" },
            { GroupByEnum.Counter, "CounterName" }
        };

        private readonly string _table;
        private readonly Type _entity;
        private readonly string _timeColumn;
        private readonly string _valueExpression;

        protected ReportBase(Filters filters, string name, string table, Type entity, string timeColumn, string valueExpression)
        {
            Filters = filters;
            Name = name;
            _table = table;
            _entity = entity;
            _timeColumn = timeColumn;
            _valueExpression = valueExpression;
        }

        public Filters Filters { get; }
        public string Name { get; }
        public abstract GroupByEnum DefaultGroupBy { get; }
        public abstract ChartTypeEnum DefaultChartType { get; }

        public static ReportBase Factory(ReportTypeEnum type, Filters filters, bool isCloned)
        {
            switch (type)
            {
                case ReportTypeEnum.ApplicationUsage:
                    return new ApplicationUsageReport(filters);
                case ReportTypeEnum.PerformanceCounters:
                    return new PerformanceCountersReport(filters);
                default:
                    // Any report type other than the two shown throws here.
                    throw new NotSupportedException($"The report {type} is not supported.");
            }
        }

        /// <summary>
        /// The query of the columns Group, Day and Value. A selection whose column the table lacks is left out.
        /// </summary>
        public NpgsqlCommand CreateCommand(GroupByEnum groupBy)
        {
            var command = new NpgsqlCommand();
            // BETWEEN includes both ends. The identifiers are quoted so that PostgreSQL keeps
            // their mixed case, as in RunningProcesses.
            var where = $"\"{_timeColumn}\" BETWEEN @StartDate AND @EndDate";
            command.Parameters.AddWithValue("StartDate", Filters.StartDate);
            command.Parameters.AddWithValue("EndDate", Filters.EndDate);
            foreach (var selection in Filters.Selections)
            {
                // A selection is used only when AdvancedFindManager.FieldColumns maps its key to a
                // column and the entity type has a property of that name. The same Filters can
                // therefore serve reports over tables with different columns.
                if (AdvancedFindManager.FieldColumns.TryGetValue(selection.Key, out var column) && _entity.GetProperty(column) != null)
                {
                    where += $" AND \"{column}\" = ANY(@{selection.Key})";
                    // The int[] is sent as a PostgreSQL array, and ANY compares the column with
                    // each element. The selection key also serves as the parameter name.
                    command.Parameters.AddWithValue(selection.Key, selection.Value);
                }
            }
            // GROUP BY 1, 2 refers to the Group and Day columns, so the value expression must be
            // an aggregate.
            command.CommandText = $"SELECT \"{_groupColumns[groupBy]}\" AS \"Group\", CAST(\"{_timeColumn}\" AS date) AS \"Day\", {_valueExpression} AS \"Value\" " +
                $"FROM \"{_table}\" WHERE {where} GROUP BY 1, 2 ORDER BY 1, 2";
            return command;
        }
    }

    public class ApplicationUsageReport : ReportBase
    {
        /// <summary>
        /// Hours per group and day: TimeSpent is summed and divided by 3600, so 5400 gives 1.5. The
        /// float8 literal keeps the division from being an integer division.
        /// </summary>
        public ApplicationUsageReport(Filters filters)
            : base(filters, "Application Usage", nameof(TSLDbContext.RunningProcesses), typeof(RunningProcess), nameof(RunningProcess.StartedOn), "SUM(\"TimeSpent\") / 3600.0::float8")
        {
        }

        public override GroupByEnum DefaultGroupBy => GroupByEnum.Application;
        public override ChartTypeEnum DefaultChartType => ChartTypeEnum.Bar;
    }

    public class PerformanceCountersReport : ReportBase
    {
        /// <summary>
        /// The mean Value per group and day, so samples of 10 and 30 give 20.
        /// </summary>
        public PerformanceCountersReport(Filters filters)
            : base(filters, "Performance Counters", nameof(TSLDbContext.PerformanceCounterValues), typeof(PerformanceCounterValue), nameof(PerformanceCounterValue.CollectedOn), "AVG(\"Value\")")
        {
        }

        public override GroupByEnum DefaultGroupBy => GroupByEnum.Counter;
        public override ChartTypeEnum DefaultChartType => ChartTypeEnum.Line;
    }
}
