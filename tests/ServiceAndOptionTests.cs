/*
 * Checks option defaults and parsing, the hourly limit on the service-stopped mail, and how a
 * report container reports empty and failing queries, each against a freshly emptied database.
 */
using System;
using System.Globalization;
using System.IO;
using Garrivo.Reporting.Business;
using Garrivo.Reporting.Business.Containers;
using Garrivo.Reporting.Business.Reports;
using Garrivo.Reporting.Business.Reports.Settings;
using Garrivo.Reporting.Model.Enumerations;
using Garrivo.Reporting.Service.Maintenance;
using Xunit;

namespace Garrivo.Reporting.Tests
{
    public class ServiceAndOptionTests
    {
        [Fact]
        public void OptionsGiveDefaultsWhenMissingAndParseStoredValues()
        {
            using (TestDatabase.Reset())
            {
                // With no stored rows, the getters fall back to false, DateTime.MinValue and a
                // 60-second interval.
                Assert.False(Option.GetOption_Bool(OptionEnum.ServerStatusCollectorEnabled));
                Assert.Equal(DateTime.MinValue, Option.GetOption_DateTime(OptionEnum.LastDailyPopulate));
                Assert.Equal(TimeSpan.FromSeconds(60), Option.GetInterval());

                Option.UpdateOption(OptionEnum.ServerStatusCollectorEnabled, "True");
                // The date is stored in invariant form. The interval is stored as "5" and reads
                // back as five seconds.
                Option.UpdateOption(OptionEnum.LastDailyPopulate, new DateTime(2026, 3, 4).ToString(CultureInfo.InvariantCulture));
                Option.UpdateOption(OptionEnum.CollectingInterval, "5");
                // Reloads so the getters see the stored values.
                Option.LoadOptions();
                Assert.True(Option.GetOption_Bool(OptionEnum.ServerStatusCollectorEnabled));
                Assert.Equal(new DateTime(2026, 3, 4), Option.GetOption_DateTime(OptionEnum.LastDailyPopulate));
                Assert.Equal(TimeSpan.FromSeconds(5), Option.GetInterval());
            }
        }

        [Fact]
        public void ServiceStoppedMailIsSentOnceAnHour()
        {
            using (TestDatabase.Reset())
            {
                var pickup = Directory.CreateDirectory("/tmp/garrivo-test-mail");
                // Emptying the folder first lets Assert.Single count only this test's mail.
                Array.ForEach(pickup.GetFiles(), f => f.Delete());
                Option.UpdateOption(OptionEnum.SendServiceStoppedEmail, "True");
                Option.UpdateOption(OptionEnum.AlertEmailRecipients, "a@example.com; b@example.com");

                // The second call falls within the same hour, so only one .eml file may appear.
                // The test checks for the second address of the semicolon-separated list in it.
                MaintenanceService.SendServiceStoppedEmailIfRequired();
                MaintenanceService.SendServiceStoppedEmailIfRequired();

                var mail = Assert.Single(pickup.GetFiles("*.eml"));
                var text = File.ReadAllText(mail.FullName);
                Assert.Contains("b@example.com", text);
                Assert.Contains($"Garrivo Reporting is stopped on {Environment.MachineName}", text);
            }
        }

        [Fact]
        public void ReportStateIsNoDataWithoutRowsAndErrorWhenTheQueryFails()
        {
            using (TestDatabase.Reset())
            {
                var container = new ReportContainer();
                var filters = new Filters { StartDate = DateTime.Now.AddDays(-30), EndDate = DateTime.Now };
                // The empty database gives NoData.
                container.ReloadReport(ReportTypeEnum.ApplicationUsage, filters, new ReportVisualSettings(GroupByEnum.Application, ChartTypeEnum.Bar), isPrinting: true);
                Assert.Equal(ReportStateEnum.NoData, container.ReportState);

                // Grouping application usage by counter makes the query fail, and ReloadReport
                // reports this as Error instead of throwing.
                container.ReloadReport(ReportTypeEnum.ApplicationUsage, filters, new ReportVisualSettings(GroupByEnum.Counter, ChartTypeEnum.Bar), isPrinting: true);
                Assert.Equal(ReportStateEnum.Error, container.ReportState);
            }
        }
    }
}
