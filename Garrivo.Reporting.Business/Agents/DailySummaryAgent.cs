using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Garrivo.Reporting.Model;
using Garrivo.Reporting.Model.Enumerations;

namespace Garrivo.Reporting.Business.Agents
{
    /// <summary>
    /// Summarizes the running processes one day at a time: the day after the one in its option,
    /// or the day of the oldest process when the option is missing.
    /// </summary>
    public abstract class DailySummaryAgent
    {
        private readonly OptionEnum _lastDayOption;

        protected DailySummaryAgent(OptionEnum lastDayOption)
        {
            _lastDayOption = lastDayOption;
        }

        /// <summary>
        /// Writes the next day when it is over and moves the option to it; false when there is none.
        /// </summary>
        public bool Execute()
        {
            DateTime day;
            using (var context = new TSLDbContext())
            {
                var lastDay = Option.GetOption_DateTime(_lastDayOption);
                var firstDay = lastDay != DateTime.MinValue ? lastDay.Date.AddDays(1) : context.RunningProcesses.Min(p => (DateTime?)p.StartedOn);
                if (!firstDay.HasValue)
                {
                    return false;
                }
                day = firstDay.Value.Date;
                if (day >= DateTime.Now.Date)
                {
                    return false;
                }
                var nextDay = day.AddDays(1);
                Summarize(context, day, context.RunningProcesses.Where(p => p.StartedOn >= day && p.StartedOn < nextDay).ToList());
                context.SaveChanges();
            }
            Option.UpdateOption(_lastDayOption, day.ToString(CultureInfo.InvariantCulture));
            return true;
        }

        protected abstract void Summarize(TSLDbContext context, DateTime day, List<RunningProcess> processes);
    }

    /// <summary>
    /// Time spent per day, server, user and application.
    /// </summary>
    public class AggregationAgent : DailySummaryAgent
    {
        public AggregationAgent() : base(OptionEnum.LastDailyPopulate)
        {
        }

        protected override void Summarize(TSLDbContext context, DateTime day, List<RunningProcess> processes)
        {
            context.DailyUsages.AddRange(processes.GroupBy(p => new { p.TerminalServerID, p.UserID, p.ApplicationName })
                .Select(g => new DailyUsage { Day = day, TerminalServerID = g.Key.TerminalServerID, UserID = g.Key.UserID, ApplicationName = g.Key.ApplicationName, TimeSpent = g.Sum(p => p.TimeSpent) }));
        }
    }

    /// <summary>
    /// Per day and server, the most distinct users with processes running at one moment.
    /// </summary>
    public class ConcurrentUsageSummaryAgent : DailySummaryAgent
    {
        public ConcurrentUsageSummaryAgent() : base(OptionEnum.LastConcurrentUsagePopulateTime)
        {
        }

        protected override void Summarize(TSLDbContext context, DateTime day, List<RunningProcess> processes)
        {
            context.ConcurrentUsages.AddRange(processes.GroupBy(p => p.TerminalServerID)
                .Select(g => new ConcurrentUsage
                {
                    Day = day,
                    TerminalServerID = g.Key,
                    PeakUsers = g.Max(p => g.Where(o => o.StartedOn <= p.StartedOn && o.EndedOn >= p.StartedOn).Select(o => o.UserID).Distinct().Count())
                }));
        }
    }
}
