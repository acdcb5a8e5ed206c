/*
 * Writes workbooks through OpenXmlExport.CreatePackage and reads them back with the Open XML SDK.
 * The first two tests use the two row shapes callers pass: string arrays with nulls, and object
 * lists of numbers. The third runs ProteoformReport against a DispatchProxy-backed provider and
 * checks its last column. ReadRows flattens the only worksheet into string arrays, taking each
 * cell's value text or else its inline-string text.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using EvleRen.OpenXml;
using TopDown.ResultReport;
using TopDown.Viewer.Shared.Providers;
using TopDown.Viewer.Shared.Reports;
using Xunit;

namespace TopDown.Viewer.Tests
{
    /// <summary>
    /// The Compare pane's grid (012 AdvancedDataGrid.CreateExcel) and the viewer's reports (019 ReportBase)
    /// hand their rows to OpenXmlExport.CreatePackage; the workbook it writes is read back here.
    /// </summary>
    public class ExcelExportTests
    {
        [Fact]
        public void GridExportWritesWorkbookThatOpens()
        {
            // The grid's shape: headers from ExportColumn(header), text cells as string[][], a null for an empty cell.
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
            // try/finally removes the temp workbook even when an assertion fails.
            try
            {
                var columns = new[] { "Accession", "Q-value" }.Select(s => new ExportColumn(s)).ToList();
                string[][] values = { new[] { "P01234", "0.001" }, new[] { "Q99999", null } };

                new OpenXmlExport().CreatePackage(file, columns, values);

                var rows = ReadRows(file);
                Assert.Equal(new[] { "Accession", "Q-value" }, rows[0]);
                Assert.Equal(new[] { "P01234", "0.001" }, rows[1]);
                // The null cell is not written at all: the second data row reads back as one
                // value, not as a value and a null.
                Assert.Equal(new[] { "Q99999" }, rows[2]);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ReportRowsKeepNumbersAsNumericCells()
        {
            // The reports' shape: ExportColumn { Header = ... } and rows of objects from raw SQL.
            var file = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
            try
            {
                var columns = new System.Collections.Generic.List<ExportColumn> { new ExportColumn { Header = "PFR" }, new ExportColumn { Header = "Score" } };
                // One row holding a long and a double, to check both stay numeric.
                var data = new System.Collections.Generic.List<System.Collections.Generic.IList<object>> { new object[] { 17L, 2.5 } };

                new OpenXmlExport().CreatePackage(file, columns, data);

                using var document = SpreadsheetDocument.Open(file, false);
                var sheet = document.WorkbookPart.WorksheetParts.Single().Worksheet;
                var cells = sheet.Descendants<Row>().ElementAt(1).Elements<Cell>().ToList();
                // The data row is the second sheet row, after the header row. Its cells carry
                // explicit references A2 and B2.
                Assert.Equal(new[] { "A2", "B2" }, cells.Select(c => c.CellReference.Value));
                Assert.All(cells, c => Assert.Equal(CellValues.Number, c.DataType.Value));
                // 17L and 2.5 are written as the texts "17" and "2.5".
                Assert.Equal(new[] { "17", "2.5" }, cells.Select(c => c.CellValue.Text));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ProteoformReportGivesTheBestScoreOfEachType()
        {
            // one proteoform whose hits have C-scores from 10 to 30, where higher C-scores are better
            var file = new ProteoformReport(DispatchProxy.Create<IReadOnlyDataSetProvider, ReportProvider>()).Run(0.05);
            try
            {
                var rows = ReadRows(file);
                // The header row ends with "Best C-score" and the data row with 30, the higher of
                // 10.0 and 30.0, as the type is higher-is-better.
                Assert.Equal(("Best C-score", "30"), (rows[0].Last(), rows[1].Last()));
            }
            finally
            {
                File.Delete(file);
            }
        }

        public class ReportProvider : DispatchProxy
        {
            /// <summary>
            /// GetResultSets yields one set with one C-score type. Every other call gets one
            /// 19-value raw row.
            /// </summary>
            protected override object Invoke(MethodInfo method, object[] args) => method.Name == "GetResultSets"
                ? new List<IResultSetSummary> { new ResultSetSummary(1, "Set", true, new List<IScoreType> { new ScoreType("C-score", "", "", "g4", 0, 40, false, ScoreDirection.HigherIsBetter, 4) }, 0, 0, new[] { true }) }
                : new List<IList<object>> { new object[] { 7L, "P01234", "P01234-1", "", "PEPTIDE", 0L, 6L, 7L, null, null, null, null, 799.4, 799.9, 0.0, 4L, 10.0, 30.0, 1L } };
        }

        private static string[][] ReadRows(string file)
        {
            // The document is opened read-only and disposed on return; ToArray materializes the
            // rows before that.
            using var document = SpreadsheetDocument.Open(file, false);
            var sheet = document.WorkbookPart.WorksheetParts.Single().Worksheet;
            return sheet.Descendants<Row>()
                .Select(r => r.Elements<Cell>().Select(c => c.CellValue?.Text ?? c.InlineString?.InnerText).ToArray())
                .ToArray();
        }
    }
}
