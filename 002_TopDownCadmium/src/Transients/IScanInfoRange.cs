/*
 * A start–end scan range tagged with a scan filter string.
 */
namespace TopDown.Cadmium.Transients;

public interface IScanInfoRange
{
    string ScanFilter { get; }
    int Start { get; }
    int End { get; }
}
