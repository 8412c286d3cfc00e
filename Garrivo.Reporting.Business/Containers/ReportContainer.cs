/*
 * Holds one loaded report. ReloadReport builds the report from its type and filters, runs its
 * command against PostgreSQL into a fresh DataTable, and records the SQL text and whether any rows
 * came back. Errors are caught, logged and turned into the Error state rather than thrown. Print
 * hands the container to the export factory in ContainerFactory, which must be registered before
 * any print.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using Garrivo.Common.WindowsEventLog;
using Garrivo.Reporting.Base;
using Garrivo.Reporting.Business.Reports;
using Garrivo.Reporting.Business.Reports.Settings;
using Garrivo.Reporting.Model.Enumerations;
using Npgsql;

namespace Garrivo.Reporting.Business.Containers
{
    public class ReportContainer
    {
        public ReportBase Report { get; private set; }
        public DataTable Data { get; private set; }
        public string DynamicSQLCommand { get; private set; }
        public ReportStateEnum ReportState { get; private set; }

        public void ReloadReport(ReportTypeEnum type, Filters filters, ReportVisualSettings visualSettings, bool isPrinting)
        {
            Report = ReportBase.Factory(type, filters, isCloned: false);
            // A new table is created on each reload, so a failed load leaves an empty table rather
            // than the previous data.
            Data = new DataTable();
            try
            {
                using (var connection = new NpgsqlConnection(TSLProperties.ConnectionString))
                using (var command = Report.CreateCommand(visualSettings.GroupBy))
                {
                    DynamicSQLCommand = command.CommandText;
                    command.Connection = connection;
                    // Fill opens and closes the connection itself, so it is never opened
                    // explicitly.
                    new NpgsqlDataAdapter(command).Fill(Data);
                }
                // For example, 0 rows gives NoData and 12 rows gives Loaded.
                ReportState = Data.Rows.Count > 0 ? ReportStateEnum.Loaded : ReportStateEnum.NoData;
            }
            catch (Exception ex)
            {
                ReportState = ReportStateEnum.Error;
                // The whole exception, stack trace included, goes to the event log.
                EventLogManager.WriteEntry($"{Report.Name} could not be loaded: {ex}", EventLogEntryType.Error);
            }
        }

        public void Print(ExportFormatEnum format, string fileName)
        {
            // FileMode.Create overwrites any existing file with the same name.
            using (var stream = new FileStream(fileName, FileMode.Create))
            {
                Print(format, stream);
            }
        }

        public void Print(ExportFormatEnum format, Stream stream)
        {
            ContainerFactory.Current.Export(this, format, stream);
        }
    }
}
