namespace TopDown.Cadmium.Transients;

/// <summary>
/// Scan numbers whose transients are left out of processing.
/// </summary>
public class ScanFilter
{
    private readonly HashSet<int> _excludedScans;

    public ScanFilter(IEnumerable<int> excludedScans)
    {
        _excludedScans = new HashSet<int>(excludedScans);
    }

    public bool Exclude(int scanNumber)
    {
        return _excludedScans.Contains(scanNumber);
    }
}
