/*
 * Compares scan filter rules through their own Equals and hashes them on level alone.
 */
using System.Diagnostics.CodeAnalysis;

namespace TopDown.SpectralProcessing;

public class ScanFilterEqualityComparer : IEqualityComparer<IScanFilterRules>
{
    public bool Equals(IScanFilterRules? x, IScanFilterRules? y)
    {
        // Null on either side, even on both, counts as unequal.
        if (x == null || y == null) return false;

        return x.Equals(y);
    }

    public int GetHashCode([DisallowNull] IScanFilterRules obj)
    {
        return obj.Level;
    }
}
