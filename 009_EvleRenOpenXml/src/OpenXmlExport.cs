/*
 * Writes an .xlsx file with the Open XML SDK in one pass. A workbook part and one worksheet part
 * are created, and optional column widths go in ahead of SheetData. CreateRow then turns the
 * header texts and each item's values into rows, naming cells with GetColumnName and letting
 * CreateCell choose a numeric or inline-string cell by the value's runtime type. The sheet is
 * registered in the workbook last, just before saving.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace EvleRen.OpenXml;

/// <summary>
/// Writes a table as a one-sheet Excel workbook: a header row from the columns, then one row per
/// item. Numbers go in as numeric cells, everything else as text; a null leaves the cell out.
/// </summary>
public class OpenXmlExport
{
    public void CreatePackage(string fileName, IEnumerable<ExportColumn> columns, IEnumerable<IEnumerable<object>> rows)
    {
        // The using declaration disposes the package when the method returns, after the workbook
        // has been saved.
        using var document = SpreadsheetDocument.Create(fileName, SpreadsheetDocumentType.Workbook);
        var workbookPart = document.AddWorkbookPart();
        workbookPart.Workbook = new Workbook();

        var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
        var sheetData = new SheetData();
        var worksheet = new Worksheet();

        // The columns are materialized once because they are read twice, first for the widths and
        // then for the header row.
        var columnList = columns.ToList();
        // Columns with a width set get it; the others keep Excel's default.
        if (columnList.Any(c => c.Width > 0))
        {
            var cols = new Columns();
            for (int i = 0; i < columnList.Count; i++)
            {
                // Min and Max are one-based and equal, so the column at index 2 gets Min = Max =
                // 3.
                if (columnList[i].Width > 0)
                    cols.Append(new Column { Min = (uint)(i + 1), Max = (uint)(i + 1), Width = columnList[i].Width, CustomWidth = true });
            }

            // Columns must come before SheetData in a worksheet, which is why it is appended
            // before sheetData.
            worksheet.Append(cols);
        }

        worksheet.Append(sheetData);
        worksheetPart.Worksheet = worksheet;

        // Row 1 holds the headers, so data rows start at 2 through the post-increment.
        uint rowIndex = 1;
        sheetData.Append(CreateRow(rowIndex++, columnList.Select(c => (object)c.Header)));
        foreach (var values in rows)
        {
            sheetData.Append(CreateRow(rowIndex++, values));
        }

        var sheets = workbookPart.Workbook.AppendChild(new Sheets());
        // The Id is the worksheet part's relationship id, which ties this sheet entry to its data.
        sheets.Append(new Sheet { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = 1, Name = "Sheet1" });
        workbookPart.Workbook.Save();
    }

    private static Row CreateRow(uint rowIndex, IEnumerable<object> values)
    {
        var row = new Row { RowIndex = rowIndex };
        int columnIndex = 0;
        foreach (var value in values)
        {
            // The reference is built before the null check, so a skipped value still uses up its
            // column: the values 1, null, "x" in row 2 fill A2 and C2.
            var reference = GetColumnName(columnIndex++) + rowIndex;
            if (value == null || value is DBNull)
                continue;

            row.Append(CreateCell(reference, value));
        }

        return row;
    }

    private static Cell CreateCell(string reference, object value)
    {
        switch (value)
        {
            case double d when !double.IsNaN(d) && !double.IsInfinity(d):
                return new Cell { CellReference = reference, DataType = CellValues.Number, CellValue = new CellValue(d) };
            case float f when !float.IsNaN(f) && !float.IsInfinity(f):
                return new Cell { CellReference = reference, DataType = CellValues.Number, CellValue = new CellValue((double)f) };
            case decimal m:
                return new Cell { CellReference = reference, DataType = CellValues.Number, CellValue = new CellValue(m) };
            case int or long or short or byte or uint or ulong or ushort or sbyte:
                return new Cell { CellReference = reference, DataType = CellValues.Number, CellValue = new CellValue(Convert.ToDouble(value)) };
            default:
                // Anything not matched, including NaN or infinite doubles and floats, is written
                // as its ToString text, and a null ToString result becomes an empty string.
                return new Cell { CellReference = reference, DataType = CellValues.InlineString, InlineString = new InlineString(new Text(value.ToString() ?? string.Empty)) };
        }
    }

    /// <summary>
    /// 0 gives "A", 25 "Z", 26 "AA".
    /// </summary>
    private static string GetColumnName(int index)
    {
        string name = string.Empty;
        // This is bijective base 26: the index is made one-based, and each pass takes the last
        // letter and drops it. For 27, the value 28 gives 'B' and leaves 1, which gives 'A', so
        // the result is "AB".
        for (index++; index > 0; index = (index - 1) / 26)
        {
            name = (char)('A' + (index - 1) % 26) + name;
        }

        return name;
    }
}
