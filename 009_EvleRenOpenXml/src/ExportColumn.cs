/*
 * Mutable holder of a column header, format string and width; the parameterless constructor leaves
 * Header null.
 */
namespace EvleRen.OpenXml;

public class ExportColumn
{
    public ExportColumn()
    {
    }

    public ExportColumn(string header)
    {
        Header = header;
    }

    public string Header { get; set; }
    public string DataFormat { get; set; }
    public double Width { get; set; }
}
