using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using EvleRen.OpenXml;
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
            try
            {
                var columns = new[] { "Accession", "Q-value" }.Select(s => new ExportColumn(s)).ToList();
                // The second row's null stands for an empty cell.
                string[][] values = { new[] { "P01234", "0.001" }, new[] { "Q99999", null } };

                new OpenXmlExport().CreatePackage(file, columns, values);

                var rows = ReadRows(file);
                Assert.Equal(new[] { "Accession", "Q-value" }, rows[0]);
                Assert.Equal(new[] { "P01234", "0.001" }, rows[1]);
                // The null writes no cell at all. Row 3 has one cell element, not a second one
                // without a value.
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
                // A long and a double, the types raw SQL rows bring.
                var data = new System.Collections.Generic.List<System.Collections.Generic.IList<object>> { new object[] { 17L, 2.5 } };

                new OpenXmlExport().CreatePackage(file, columns, data);

                using var document = SpreadsheetDocument.Open(file, false);
                var sheet = document.WorkbookPart.WorksheetParts.Single().Worksheet;
                var cells = sheet.Descendants<Row>().ElementAt(1).Elements<Cell>().ToList();
                // Row index 1 is the first data row after the header row, and its cells carry
                // explicit references.
                Assert.Equal(new[] { "A2", "B2" }, cells.Select(c => c.CellReference.Value));
                // Numbers must be written as numeric cells, not as text.
                Assert.All(cells, c => Assert.Equal(CellValues.Number, c.DataType.Value));
                Assert.Equal(new[] { "17", "2.5" }, cells.Select(c => c.CellValue.Text));
            }
            finally
            {
                File.Delete(file);
            }
        }

        private static string[][] ReadRows(string file)
        {
            // The workbook is opened read-only.
            using var document = SpreadsheetDocument.Open(file, false);
            var sheet = document.WorkbookPart.WorksheetParts.Single().Worksheet;
            return sheet.Descendants<Row>()
                .Select(r => r.Elements<Cell>().Select(c => c.CellValue?.Text ?? c.InlineString?.InnerText).ToArray())
                .ToArray();
        }
    }
}
