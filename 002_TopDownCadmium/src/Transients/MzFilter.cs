namespace TopDown.Cadmium.Transients;

/// <summary>
/// m/z ranges that peaks are kept in (an include filter) or dropped from (an exclude filter).
/// </summary>
public class MzFilter
{
    public MzFilter(bool isIncludeFilter, IEnumerable<Range> ranges)
    {
        IsIncludeFilter = isIncludeFilter;
        Ranges = ranges.ToList();
    }

    public bool IsIncludeFilter { get; }
    public IReadOnlyList<Range> Ranges { get; }
}
