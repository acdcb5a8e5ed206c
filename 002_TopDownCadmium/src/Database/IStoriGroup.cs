/*
 * A group of scans from one file, with a scan count and an offset.
 */
namespace TopDown.Cadmium.Database;

public interface IStoriGroup
{
    string FilePath { get; }
    int ScanCount { get; }
    int Offset { get; }
}
