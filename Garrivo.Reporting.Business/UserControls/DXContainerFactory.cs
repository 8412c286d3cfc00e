/*
 * Writes a report container's data to a stream as a PDF listing, as an Excel sheet of the table as
 * it is, or as an Excel sheet pivoted to groups by days. The pivot and the PDF expect the Group,
 * Day and Value columns that ReportBase queries return. Both print values through Format, which
 * writes dates as yyyy-MM-dd and everything else in the invariant culture.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using Garrivo.Reporting.Business.Containers;
using Garrivo.Reporting.Model.Enumerations;
using MiniExcelLibs;
using PdfSharpCore.Drawing;
using PdfSharpCore.Pdf;

namespace Garrivo.Reporting.Business.UserControls
{
    /// <summary>
    /// Exports reports as PDF (PdfSharpCore) and .xlsx (MiniExcel).
    /// </summary>
    public class DXContainerFactory : IContainersFactory
    {
        private const double Margin = 40;
        private const double LineHeight = 14;

        public void Export(ReportContainer container, ExportFormatEnum format, Stream stream)
        {
            switch (format)
            {
                case ExportFormatEnum.PDF:
                    WritePdf(container, stream);
                    break;
                case ExportFormatEnum.PivotXLS:
                    MiniExcel.SaveAs(stream, Pivot(container.Data));
                    break;
                case ExportFormatEnum.TableXLS:
                    MiniExcel.SaveAs(stream, container.Data);
                    break;
                default:
                    throw new NotSupportedException($"{format} is not exported.");
            }
        }

        /// <summary>
        /// One row a group and one column a day.
        /// </summary>
        private static DataTable Pivot(DataTable data)
        {
            var pivot = new DataTable();
            pivot.Columns.Add("Group");
            var rows = data.Rows.Cast<DataRow>().ToList();
            // Day columns are sorted as yyyy-MM-dd text, which is also date order. Each day
            // becomes a double column.
            foreach (var day in rows.Select(r => Format(r["Day"])).Distinct().OrderBy(d => d))
            {
                pivot.Columns.Add(day, typeof(double));
            }
            // Groups are keyed by their formatted text. A group with rows on three days fills
            // three cells and leaves its other day cells DBNull.
            foreach (var group in rows.GroupBy(r => Format(r["Group"])))
            {
                var pivotRow = pivot.Rows.Add(group.Key);
                foreach (var row in group)
                {
                    // A second row for the same group and day overwrites the first.
                    pivotRow[Format(row["Day"])] = row["Value"];
                }
            }
            return pivot;
        }

        private static void WritePdf(ReportContainer container, Stream stream)
        {
            var document = new PdfDocument();
            var font = new XFont("DejaVu Sans", 10);
            var filters = container.Report.Filters;
            // The lines are a title with the filter dates, a blank line, the column names joined
            // by four spaces, and then one line per data row.
            var lines = new[] { $"{container.Report.Name} {Format(filters.StartDate)} - {Format(filters.EndDate)}", "", string.Join("    ", container.Data.Columns.Cast<DataColumn>()) }
                .Concat(container.Data.Rows.Cast<DataRow>().Select(row => string.Join("    ", row.ItemArray.Select(Format))));
            XGraphics graphics = null;
            double y = 0;
            foreach (var line in lines)
            {
                // A page is opened before the first line and whenever y passes the page height
                // less the margin. Lines are drawn at 40, 54, 68 and so on down the page.
                if (graphics == null || y > graphics.PageSize.Height - Margin)
                {
                    graphics?.Dispose();
                    graphics = XGraphics.FromPdfPage(document.AddPage());
                    y = Margin;
                }
                graphics.DrawString(line, font, XBrushes.Black, Margin, y);
                y += LineHeight;
            }
            // There are always at least the three header lines, so graphics has been set here even
            // when there are no data rows.
            graphics.Dispose();
            document.Save(stream, false);
        }

        private static string Format(object value)
        {
            // null and DBNull both come out as an empty string through Convert.ToString.
            return value is DateTime date ? date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
